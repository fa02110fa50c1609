using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes the POV-Ray 3.7 scene for PovExporter, piece by piece as the exporter walks the model.
/// The scene keeps LDraw coordinates: POV-Ray and the viewport are both left-handed, so the
/// viewport's camera is written as it is and the model needs no flip (LDraw's up is -y).
/// Every part and submodel becomes a declared union referenced by matrix; colours are declared
/// once as LDXColor&lt;code&gt; textures, and geometry of colour 16 takes the colour of the line
/// that references it.
/// </summary>
public class PovWriter
{
	PovConfig m_conf;
	PovExporter m_exporter;

	public StreamWriter File { get; set; }

	// The fraction parsed from the file name of the primitive being substituted ("3-16cyli.dat").
	public int m_filenameNumerator;
	public int m_filenameDenom;
	// The file name of the primitive being substituted.
	public string m_modelName;

	HashSet<string> m_writtenIncludes = new HashSet<string>();
	HashSet<string> m_writtenCodes = new HashSet<string>();
	HashSet<string> m_writtenPrimitives = new HashSet<string>();
	bool m_edgesWritten = false;
	int m_objectsInDeclare = 0;

	public PovWriter(PovConfig conf, PovExporter exporter)
	{
		m_conf = conf;
		m_exporter = exporter;
	}

	#region number formatting

	static string F(float value)
	{
		if (float.IsNaN(value) || float.IsInfinity(value))
			return "0";
		if (Mathf.Abs(value) < 1e-6f)
			return "0";
		return value.ToString("0.######", CultureInfo.InvariantCulture);
	}

	static string V(Vector3 v)
	{
		return "<" + F(v.x) + "," + F(v.y) + "," + F(v.z) + ">";
	}

	static string V2(Vector2 v)
	{
		return "<" + F(v.x) + "," + F(v.y) + ">";
	}

	/// <summary>
	/// POV-Ray's matrix keyword takes the rows of the row-vector form: the transposed rotation
	/// columns followed by the translation.
	/// </summary>
	static string M(Matrix4x4 m)
	{
		return "matrix <" + F(m.m00) + "," + F(m.m10) + "," + F(m.m20) + ","
			+ F(m.m01) + "," + F(m.m11) + "," + F(m.m21) + ","
			+ F(m.m02) + "," + F(m.m12) + "," + F(m.m22) + ","
			+ F(m.m03) + "," + F(m.m13) + "," + F(m.m23) + ">";
	}

	static string ColorName(int colorNumber)
	{
		return "LDXColor" + (colorNumber < 0 ? "_" + (-colorNumber) : colorNumber.ToString());
	}

	void W(string line)
	{
		File.WriteLine(line);
	}

	#endregion

	#region scene

	public bool writeHeader()
	{
		if (File == null)
			return false;
		W("// POV-Ray 3.7 scene exported from an LDraw model");
		W("// Model: " + (m_exporter.m_pTopModel != null ? m_exporter.m_pTopModel.FileName : string.Empty));
		W("#version 3.7;");
		W("");
		W("#declare LDXQual = " + m_conf.m_quality + ";");
		W("#declare LDXSW = " + F(m_conf.m_seamWidth) + ";");
		W("#declare LDXStuds = " + (m_conf.m_hideStuds ? 0 : 1) + ";");
		W("#declare LDXRefls = " + (m_conf.m_refls ? 1 : 0) + ";");
		W("#declare LDXShads = " + (m_conf.m_shads ? 1 : 0) + ";");
		W("#declare LDXFloor = " + (m_conf.m_floor ? 1 : 0) + ";");
		W("#declare LDXEdgeRad = " + F(m_conf.m_edgeRadius) + ";");
		W("#declare LDXAmb = " + F(m_conf.m_ambient) + ";");
		W("#declare LDXDif = " + F(m_conf.m_diffuse) + ";");
		W("#declare LDXRefl = " + F(m_conf.m_refl) + ";");
		W("#declare LDXPhong = " + F(m_conf.m_phong) + ";");
		W("#declare LDXPhongS = " + F(m_conf.m_phongSize) + ";");
		W("#declare LDXTRefl = " + F(m_conf.m_transRefl) + ";");
		W("#declare LDXTFilt = " + F(m_conf.m_transFilter) + ";");
		W("#declare LDXTTrans = " + F(m_conf.m_transTransmit) + ";");
		W("#declare LDXIoR = " + F(m_conf.m_transIoR) + ";");
		W("#declare LDXRubberRefl = " + F(m_conf.m_rubberRefl) + ";");
		W("#declare LDXRubberPhong = " + F(m_conf.m_rubberPhong) + ";");
		W("#declare LDXRubberPhongS = " + F(m_conf.m_rubberPhongSize) + ";");
		W("#declare LDXChromeRefl = " + F(m_conf.m_chromeRefl) + ";");
		W("#declare LDXChromeAmb = " + F(m_conf.m_chromeAmbient) + ";");
		W("#declare LDXChromeDif = " + F(m_conf.m_chromeDiffuse) + ";");
		W("#declare LDXChromeBril = " + F(m_conf.m_chromeBril) + ";");
		W("#declare LDXChromeSpec = " + F(m_conf.m_chromeSpec) + ";");
		W("#declare LDXChromeRough = " + F(m_conf.m_chromeRough) + ";");
		W("");
		return true;
	}

	/// <summary>
	/// LGEO reads lg_quality: 3 draws the logo on studs.
	/// </summary>
	public void writeLgeoQuality(int quality)
	{
		W("#declare lg_quality = " + quality + ";");
		W("#if (lg_quality = 3)");
		W("\t#declare lg_studs = 1;");
		W("#end");
		W("");
	}

	public void writeGlobalSettings()
	{
		W("global_settings {");
		W("\tassumed_gamma 1.0");
		W("\tmax_trace_level " + Mathf.Max(1, m_conf.m_maxTraceLevel));
		W("}");
		W("");
	}

	/// <summary>
	/// The viewport camera: position, target and up as they are, the vertical field of view turned
	/// horizontal for POV-Ray's angle. An orthographic viewport gives an orthographic camera
	/// showing the same height.
	/// </summary>
	public void writeCamera(string aspectRatio)
	{
		CameraControlInfo cci = m_conf.cameraControlInfo;
		Vector3 up = m_conf.cameraUp.sqrMagnitude > 0 ? m_conf.cameraUp.normalized : Vector3.up;
		W("#declare LDXCamAspect = " + aspectRatio + ";");
		W("#declare LDXCamLoc = " + V(m_conf.cameraPosition) + ";");
		W("#declare LDXCamLookAt = " + V(m_conf.cameraTargetPos) + ";");
		W("#declare LDXCamSky = " + V(up) + ";");
		W("camera {");
		if (cci != null && cci.isOrthographicMode)
		{
			float height = 2f * cci.orthographicScale;
			W("\torthographic");
			W("\tlocation LDXCamLoc");
			W("\tsky LDXCamSky");
			W("\tright x * " + F(height) + " * LDXCamAspect");
			W("\tup y * " + F(height));
			W("\tlook_at LDXCamLookAt");
		}
		else
		{
			W("\tlocation LDXCamLoc");
			W("\tsky LDXCamSky");
			W("\tright x * LDXCamAspect");
			W("\tup y");
			W("\tlook_at LDXCamLookAt");
			W("\tangle " + F(m_conf.getHFov(m_conf.cameraFov)));
		}
		W("}");
		W("");
	}

	/// <summary>
	/// A key light on the side the setting names, seen from the camera and above the model, a
	/// second light on the other side for the "with sub" settings, and a faint light from the
	/// camera without shadows. Softness above zero makes the key light an area light.
	/// </summary>
	public void writeLights(CameraControlInfo cameraControlInfo)
	{
		Bounds bounds = m_exporter.m_pTopModel != null ? m_exporter.m_pTopModel.Bounds : new Bounds(Vector3.zero, Vector3.one * 100f);
		Vector3 center = bounds.center;
		float radius = Mathf.Max(m_conf.m_radius, bounds.size.magnitude, 10f);

		Vector3 forward = m_conf.cameraTargetPos - m_conf.cameraPosition;
		forward = forward.sqrMagnitude > 0 ? forward.normalized : Vector3.forward;
		Vector3 up = m_conf.cameraUp.sqrMagnitude > 0 ? m_conf.cameraUp.normalized : Vector3.up;
		Vector3 right = Vector3.Cross(up, forward).normalized;
		if (right.sqrMagnitude == 0)
			right = Vector3.right;

		float side = -1f, front = 1f;
		bool withSub = false;
		switch (m_conf.LightPositionType)
		{
			case PovrayPref.LightPositionT.LeftFrontWithSub: side = -1; front = 1; withSub = true; break;
			case PovrayPref.LightPositionT.LeftFront: side = -1; front = 1; break;
			case PovrayPref.LightPositionT.Left: side = -1; front = 0; break;
			case PovrayPref.LightPositionT.LeftBack: side = -1; front = -1; break;
			case PovrayPref.LightPositionT.RightFrontWithSub: side = 1; front = 1; withSub = true; break;
			case PovrayPref.LightPositionT.RightFront: side = 1; front = 1; break;
			case PovrayPref.LightPositionT.Right: side = 1; front = 0; break;
			case PovrayPref.LightPositionT.RightBack: side = 1; front = -1; break;
			case PovrayPref.LightPositionT.Front: side = 0; front = 1; break;
		}

		Vector3 keyDir = (right * side - forward * front + up * 1.2f).normalized;
		writeLight(center + keyDir * radius * 2.5f, new Color(1f, 1f, 1f), m_conf.m_shadowSoftness, radius);
		if (withSub)
		{
			Vector3 subDir = (-right * side - forward * front + up * 0.5f).normalized;
			writeLight(center + subDir * radius * 2.5f, new Color(0.45f, 0.45f, 0.45f), 0, radius);
		}
		W("light_source {");
		W("\t" + V(m_conf.cameraPosition));
		W("\tcolor rgb <0.25,0.25,0.25>");
		W("\tshadowless");
		W("}");
		W("");
	}

	void writeLight(Vector3 position, Color color, int softness, float radius)
	{
		W("light_source {");
		W("\t" + V(position));
		W("\tcolor rgb <" + F(color.r) + "," + F(color.g) + "," + F(color.b) + ">");
		if (softness > 0)
		{
			float size = radius * 0.1f * softness;
			W("\tarea_light <" + F(size) + ",0,0>, <0,0," + F(size) + ">, 5, 5");
			W("\tadaptive 1");
			W("\tjitter");
		}
		W("\t#if (!LDXShads) shadowless #end");
		W("}");
	}

	/// <summary>
	/// Shrinks a part around its centre by the seam width on each axis, so neighbouring bricks
	/// show a thin seam.
	/// </summary>
	public void writeSeamMacro()
	{
		W("#macro LDXSeamMatrix(Width, Height, Depth, CenterX, CenterY, CenterZ)");
		W("#local aw = 0;");
		W("#local ah = 0;");
		W("#local ad = 0;");
		W("#local ax = 0;");
		W("#local ay = 0;");
		W("#local az = 0;");
		W("#if (Width > LDXSW)");
		W("\t#local aw = 1 - LDXSW / Width;");
		W("#else");
		W("\t#local aw = 1;");
		W("#end");
		W("#if (Height > LDXSW)");
		W("\t#local ah = 1 - LDXSW / Height;");
		W("#else");
		W("\t#local ah = 1;");
		W("#end");
		W("#if (Depth > LDXSW)");
		W("\t#local ad = 1 - LDXSW / Depth;");
		W("#else");
		W("\t#local ad = 1;");
		W("#end");
		W("#local ax = CenterX - CenterX * aw;");
		W("#local ay = CenterY - CenterY * ah;");
		W("#local az = CenterZ - CenterZ * ad;");
		W("matrix <aw,0,0,0,ah,0,0,0,ad,ax,ay,az>");
		W("#end");
		W("");
	}

	/// <summary>
	/// Without a floor the background is transparent, for images with an alpha channel.
	/// </summary>
	public void writeBackgroundColor()
	{
		Color c = m_conf.m_backgroundColor;
		if (m_conf.m_floor)
			W("background { color srgb <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "> }");
		else
			W("background { color srgbt <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + ",1> }");
		W("");
	}

	public void writeEdgeLineMacro()
	{
		W("#macro LDXEdgePoint(Point)");
		W("\tsphere { Point, LDXEdgeRad }");
		W("#end");
		W("");
	}

	public void writeEdgeColor()
	{
		Color c = ColorLibrary.Instance.DefaultEdgeColor;
		W("#declare LDXEdgeColor = texture {");
		W("\tpigment { srgb <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "> }");
		W("\tfinish { ambient 1 diffuse 0 }");
		W("}");
		W("");
	}

	/// <summary>
	/// The scanned edge points, each once, as small spheres in one union; writeCommon puts them
	/// into the model.
	/// </summary>
	public void writeEdges(ref List<Vector3> edgePoints, ref List<Vector3> condEdgePoints)
	{
		if (!m_conf.m_edges)
			return;
		HashSet<Vector3> written = new HashSet<Vector3>();
		List<Vector3> points = new List<Vector3>();
		foreach (Vector3 p in edgePoints)
			if (written.Add(p)) points.Add(p);
		if (m_conf.m_conditionalEdges)
			foreach (Vector3 p in condEdgePoints)
				if (written.Add(p)) points.Add(p);
		if (points.Count == 0)
			return;

		W("#declare LDXEdges = union {");
		foreach (Vector3 p in points)
			W("\tLDXEdgePoint(" + V(p) + ")");
		if (points.Count == 1)
			W("\tLDXEdgePoint(" + V(points[0]) + ")");
		W("\ttexture { LDXEdgeColor }");
		W("\tno_shadow");
		W("}");
		W("");
		m_edgesWritten = true;
	}

	/// <summary>
	/// A floor under the model, at the bottom of its bounds (LDraw's down is +y).
	/// </summary>
	public void writeFloor()
	{
		if (!m_conf.m_floor)
			return;
		Bounds bounds = m_exporter.m_pTopModel != null ? m_exporter.m_pTopModel.Bounds : new Bounds();
		Color c = m_conf.m_floorColor;
		W("plane {");
		W("\ty, " + F(bounds.max.y));
		W("\thollow");
		W("\ttexture {");
		W("\t\tpigment { srgb <" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "> }");
		W("\t\tfinish { ambient 0.4 diffuse 0.4 }");
		W("\t}");
		W("}");
		W("");
	}

	public void writeMainModel()
	{
		string name = m_exporter.getDeclareName(m_exporter.m_pTopModel, false);
		W("object {");
		W("\t" + name);
		W("\ttexture { " + ColorName(7) + " }");
		W("}");
		W("");
	}

	public void flush()
	{
		File.Flush();
	}

	#endregion

	#region colours, includes, code

	/// <summary>
	/// LDXColor&lt;code&gt;: the LGEO colour of that code when LGEO colours are on and LGEO.xml maps
	/// it, else the colour library's colour with a finish for its kind (solid, transparent,
	/// chrome, metallic, pearl, rubber ...).
	/// </summary>
	public void writeColorDeclaration(int colorNumber)
	{
		PovMapping mapping;
		if (m_conf.IsUseLgeoColor() && m_exporter.m_xmlColors.TryGetValue(colorNumber, out mapping) && mapping.names.Count > 0)
		{
			foreach (string filename in mapping.povFilenames)
				writeInclude(filename, true, null);
			foreach (string code in mapping.povCodes)
				writeCode(code, true);
			W("#declare " + ColorName(colorNumber) + " = texture { " + mapping.names[0].name + " }");
			W("");
			return;
		}

		Color c = Color.gray;
		PovExporter.ColorType type = PovExporter.ColorType.Solid;
		try
		{
			c = ColorLibrary.Instance.GetColorForLDrawCode(colorNumber);
			type = PovHelper.getColorType(colorNumber);
		}
		catch (Exception e)
		{
			PovExporter.log(PovExporter.LogType.ColorCode, "colour " + colorNumber + ": " + e.Message);
		}
		string rgb = F(c.r) + "," + F(c.g) + "," + F(c.b);

		W("#declare " + ColorName(colorNumber) + " = texture {");
		switch (type)
		{
			case PovExporter.ColorType.Transparent:
				W("\tpigment { srgbft <" + rgb + ",LDXTFilt,LDXTTrans> }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif phong LDXPhong phong_size LDXPhongS #if (LDXRefls) reflection LDXTRefl #end }");
				break;
			case PovExporter.ColorType.Chrome:
				W("\tpigment { srgb <" + rgb + "> }");
				W("\tfinish { ambient LDXChromeAmb diffuse LDXChromeDif brilliance LDXChromeBril specular LDXChromeSpec roughness LDXChromeRough metallic #if (LDXRefls) reflection LDXChromeRefl #end }");
				break;
			case PovExporter.ColorType.Metallic:
			case PovExporter.ColorType.Pearl:
				W("\tpigment { srgb <" + rgb + "> }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif specular 0.6 roughness 0.02 metallic #if (LDXRefls) reflection LDXRefl * 4 #end }");
				break;
			case PovExporter.ColorType.Rubber:
				W("\tpigment { srgb <" + rgb + "> }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif phong LDXRubberPhong phong_size LDXRubberPhongS #if (LDXRefls) reflection LDXRubberRefl #end }");
				break;
			case PovExporter.ColorType.Milky:
				W("\tpigment { srgbf <" + rgb + ",0.3> }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif phong LDXPhong phong_size LDXPhongS #if (LDXRefls) reflection LDXTRefl #end }");
				break;
			case PovExporter.ColorType.Glitter:
			case PovExporter.ColorType.Speckle:
				W("\tpigment { srgb <" + rgb + "> }");
				W("\tnormal { granite 0.2 scale 2 }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif phong LDXPhong phong_size LDXPhongS #if (LDXRefls) reflection LDXRefl #end }");
				break;
			case PovExporter.ColorType.Solid:
			default:
				W("\tpigment { srgb <" + rgb + "> }");
				W("\tfinish { ambient LDXAmb diffuse LDXDif phong LDXPhong phong_size LDXPhongS #if (LDXRefls) reflection LDXRefl #end }");
				break;
		}
		W("}");
		W("");
	}

	/// <summary>
	/// Includes a file once when once is set. A model given with it is named in a comment, the
	/// file being that model's geometry.
	/// </summary>
	public void writeInclude(string filename, bool once, LDrawModel model)
	{
		if (string.IsNullOrEmpty(filename))
			return;
		if (once && !m_writtenIncludes.Add(filename.ToLower()))
			return;
		if (model != null)
			W("// " + model.FileName);
		string version;
		if (m_exporter.m_includeVersions.TryGetValue(filename, out version) && !string.IsNullOrEmpty(version))
		{
			W("#if (version >= " + version + ")");
			W("#include \"" + filename + "\"");
			W("#end");
		}
		else
		{
			W("#include \"" + filename + "\"");
		}
	}

	public void writeCode(string code, bool once)
	{
		if (string.IsNullOrEmpty(code))
			return;
		if (once && !m_writtenCodes.Add(code))
			return;
		W(code);
	}

	/// <summary>
	/// The name an LGEO element declares for itself: its first name without attributes (the
	/// plain variant), else its first name.
	/// </summary>
	public string findMainPovName(PovElement element)
	{
		foreach (PovName name in element.names)
		{
			if (name.attributes.Count == 0)
				return name.name;
		}
		return element.names.Count > 0 ? element.names[0].name : string.Empty;
	}

	#endregion

	#region declarations and references

	public void writeModelObjectDeclareBegin(string declareName, LDrawModel model)
	{
		W("// " + model.FileName);
		W("#declare " + declareName + " = union {");
		m_objectsInDeclare = 0;
	}

	/// <summary>
	/// Closes the union; an empty one gets an invisible point so the scene stays valid.
	/// </summary>
	public void writeModelObjectDeclareEnd(LDrawModel model)
	{
		if (m_objectsInDeclare == 0)
			W("\tsphere { <0,0,0>, 0.0001 no_image no_shadow no_reflection }");
		W("}");
		W("");
	}

	public void startStuds(ref bool studsStarted)
	{
		if (studsStarted)
			return;
		W("\t#if (LDXStuds)");
		studsStarted = true;
	}

	public void endStuds(ref bool studsStarted)
	{
		if (!studsStarted)
			return;
		W("\t#end");
		studsStarted = false;
	}

	/// <summary>
	/// One reference in a declaration: the declared object placed by the line's matrix (after the
	/// LGEO conversion matrix of an LGEO element, and the seam shrink of a part), with the line's
	/// colour unless that is 16. A slope texture line (LGEO) is placed the same way.
	/// </summary>
	public void writeInnerModelLine(string declareName, LDrawPart part, bool mirrored, bool slope, ref bool studsStarted, bool inPart)
	{
		LDrawModel model = part.Model;
		string filenameLower = m_exporter.getModelFilename(model).ToLower();
		Matrix4x4 xmlMatrix;
		bool isXml = m_exporter.m_matrices.TryGetValue(filenameLower, out xmlMatrix);

		W("\tobject {");
		W("\t\t" + declareName);
		if (isXml)
			W("\t\t" + M(xmlMatrix));
		if (!isXml && !slope && m_conf.m_seamWidth > 0 && PovHelper.isPart(model) && !PovHelper.isStud(model))
		{
			Bounds b = model.Bounds;
			W("\t\tLDXSeamMatrix(" + F(b.size.x) + "," + F(b.size.y) + "," + F(b.size.z) + "," + F(b.center.x) + "," + F(b.center.y) + "," + F(b.center.z) + ")");
		}
		W("\t\t" + M(part.TransformMatrix));
		if (part.ColorCode != 16)
			W("\t\ttexture { " + ColorName(part.ColorCode) + " }");
		W("\t}");
		m_objectsInDeclare++;
	}

	/// <summary>
	/// Inside the main model: the edge points, when edges were written.
	/// </summary>
	public void writeCommon()
	{
		if (!m_edgesWritten)
			return;
		W("\tobject { LDXEdges }");
		m_objectsInDeclare++;
	}

	#endregion

	#region geometry

	/// <summary>
	/// The triangles and quads of a declaration, one mesh per colour. With smooth curves the
	/// normals at each corner are averaged over the triangles around it that lie within 25
	/// degrees, skipping across the edges the model draws as lines.
	/// </summary>
	public void writeGeometry(ref Dictionary<int, List<PovShape>> colorGeometryMap)
	{
		foreach (KeyValuePair<int, List<PovShape>> entry in colorGeometryMap)
		{
			List<Vector3[]> triangles = new List<Vector3[]>();
			HashSet<PovLineKey> hardEdges = new HashSet<PovLineKey>();
			foreach (PovShape shape in entry.Value)
			{
				List<Vector3> p = shape.points;
				if (p.Count == 3)
				{
					triangles.Add(new Vector3[] { p[0], p[1], p[2] });
				}
				else if (p.Count == 4)
				{
					triangles.Add(new Vector3[] { p[0], p[1], p[2] });
					triangles.Add(new Vector3[] { p[0], p[2], p[3] });
				}
				else if (p.Count == 2)
				{
					try
					{
						hardEdges.Add(new PovLineKey(p[0], p[1], m_exporter.Epsilon, m_exporter.InvEpsilon));
					}
					catch (Exception)
					{
					}
				}
			}
			if (triangles.Count == 0)
				continue;

			if (m_conf.m_smoothCurves)
				writeSmoothMesh(triangles, hardEdges, entry.Key);
			else
				writeFlatMesh(triangles, entry.Key);
		}
	}

	void writeFlatMesh(List<Vector3[]> triangles, int colorNumber)
	{
		StringBuilder sb = new StringBuilder();
		int count = 0;
		foreach (Vector3[] t in triangles)
		{
			if (Vector3.Cross(t[1] - t[0], t[2] - t[0]).sqrMagnitude <= 0f)
				continue;
			sb.Append("\t\ttriangle { ").Append(V(t[0])).Append(", ").Append(V(t[1])).Append(", ").Append(V(t[2])).Append(" }\n");
			count++;
		}
		if (count == 0)
			return;
		W("\tmesh {");
		File.Write(sb.ToString());
		if (colorNumber != 16)
			W("\t\ttexture { " + ColorName(colorNumber) + " }");
		W("\t}");
		m_objectsInDeclare++;
	}

	void writeSmoothMesh(List<Vector3[]> triangles, HashSet<PovLineKey> hardEdges, int colorNumber)
	{
		float epsilon = m_exporter.Epsilon;
		float invEpsilon = m_exporter.InvEpsilon;

		Dictionary<Vector3, int> vertices = new Dictionary<Vector3, int>();
		Dictionary<int, Vector3> indexToVert = new Dictionary<int, Vector3>();
		Dictionary<Vector3, List<PovSmoothTriangle>> trianglePoints = new Dictionary<Vector3, List<PovSmoothTriangle>>();
		List<PovSmoothTriangle> smoothTriangles = new List<PovSmoothTriangle>();

		foreach (Vector3[] t in triangles)
		{
			if (Vector3.Cross(t[1] - t[0], t[2] - t[0]).sqrMagnitude <= 0f)
				continue;
			for (int i = 0; i < 3; i++)
			{
				if (!vertices.ContainsKey(t[i]))
				{
					indexToVert[vertices.Count] = t[i];
					vertices.Add(t[i], vertices.Count);
				}
			}
			PovSmoothTriangle triangle = new PovSmoothTriangle();
			try
			{
				if (PovSmoothTriangle.initSmoothTriangle(ref triangle, ref vertices, ref trianglePoints, ref indexToVert, t[0], t[1], t[2], epsilon, invEpsilon))
					smoothTriangles.Add(triangle);
			}
			catch (Exception)
			{
				// Two corners on one point: no triangle.
			}
		}
		if (smoothTriangles.Count == 0)
			return;

		// Corner normals.
		foreach (PovSmoothTriangle triangle in smoothTriangles)
		{
			Vector3 faceNormal = triangle.edgeNormals[0];
			for (int corner = 0; corner < 3; corner++)
			{
				Vector3 point = indexToVert[triangle.vertexIndices[corner]];
				Vector3 sum = faceNormal;
				foreach (PovSmoothTriangle other in trianglePoints[point])
				{
					if (other == triangle)
						continue;
					Vector3 otherNormal = other.edgeNormals[0];
					if (!PovHelper.shouldSmooth(faceNormal, otherNormal))
						continue;
					if (isSeparatedByHardEdge(triangle, other, point, hardEdges))
						continue;
					sum += PovHelper.shouldFlipNormal(faceNormal, otherNormal) ? -otherNormal : otherNormal;
				}
				triangle.setNormal(point, sum.sqrMagnitude > 0 ? sum.normalized : faceNormal);
			}
			triangle.smoothPass = 1;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append("\tmesh2 {\n");
		sb.Append("\t\tvertex_vectors {\n\t\t\t").Append(indexToVert.Count);
		for (int i = 0; i < indexToVert.Count; i++)
			sb.Append(",\n\t\t\t").Append(V(indexToVert[i]));
		sb.Append("\n\t\t}\n");
		sb.Append("\t\tnormal_vectors {\n\t\t\t").Append(smoothTriangles.Count * 3);
		foreach (PovSmoothTriangle triangle in smoothTriangles)
			for (int corner = 0; corner < 3; corner++)
				sb.Append(",\n\t\t\t").Append(V(triangle.normals[indexToVert[triangle.vertexIndices[corner]]]));
		sb.Append("\n\t\t}\n");
		sb.Append("\t\tface_indices {\n\t\t\t").Append(smoothTriangles.Count);
		foreach (PovSmoothTriangle triangle in smoothTriangles)
			sb.Append(",\n\t\t\t<").Append(triangle.vertexIndices[0]).Append(",").Append(triangle.vertexIndices[1]).Append(",").Append(triangle.vertexIndices[2]).Append(">");
		sb.Append("\n\t\t}\n");
		sb.Append("\t\tnormal_indices {\n\t\t\t").Append(smoothTriangles.Count);
		for (int i = 0; i < smoothTriangles.Count; i++)
			sb.Append(",\n\t\t\t<").Append(i * 3).Append(",").Append(i * 3 + 1).Append(",").Append(i * 3 + 2).Append(">");
		sb.Append("\n\t\t}\n");
		File.Write(sb.ToString());
		if (colorNumber != 16)
			W("\t\ttexture { " + ColorName(colorNumber) + " }");
		W("\t}");
		m_objectsInDeclare++;
	}

	/// <summary>
	/// True when the two triangles share an edge through point that the model draws as a line.
	/// </summary>
	bool isSeparatedByHardEdge(PovSmoothTriangle a, PovSmoothTriangle b, Vector3 point, HashSet<PovLineKey> hardEdges)
	{
		if (hardEdges.Count == 0)
			return false;
		for (int i = 0; i < 3; i++)
		{
			PovLineKey key = a.lineKeys[i];
			if (key == null || !hardEdges.Contains(key))
				continue;
			if (!key.point1.Equals(PovHelper.epRound(point, m_exporter.Epsilon, m_exporter.InvEpsilon)) && !key.point2.Equals(PovHelper.epRound(point, m_exporter.Epsilon, m_exporter.InvEpsilon)))
				continue;
			if (PovHelper.findEdge(b, key) >= 0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// A part drawn from its texture atlas: its face mesh with the sticker coordinates, painted
	/// with the atlas image the exporter saved beside the scene.
	/// </summary>
	public void writeGeometryForTexturePart(LDrawModel model)
	{
		Mesh mesh = model.meshForFace;
		string imagePath;
		if (mesh == null || !m_exporter.m_textureImage.TryGetValue(model.ModelName, out imagePath))
			return;
		Vector3[] meshVertices = mesh.vertices;
		int[] meshTriangles = mesh.triangles;
		Vector2[] uvs = mesh.uv2;
		if (meshVertices == null || meshVertices.Length == 0 || meshTriangles == null || meshTriangles.Length < 3)
			return;
		bool hasUV = uvs != null && uvs.Length == meshVertices.Length;

		StringBuilder sb = new StringBuilder();
		sb.Append("\tmesh2 {\n");
		sb.Append("\t\tvertex_vectors {\n\t\t\t").Append(meshVertices.Length);
		foreach (Vector3 v in meshVertices)
			sb.Append(",\n\t\t\t").Append(V(v));
		sb.Append("\n\t\t}\n");
		if (hasUV)
		{
			sb.Append("\t\tuv_vectors {\n\t\t\t").Append(uvs.Length);
			foreach (Vector2 uv in uvs)
				sb.Append(",\n\t\t\t").Append(V2(uv));
			sb.Append("\n\t\t}\n");
		}
		int faceCount = meshTriangles.Length / 3;
		sb.Append("\t\tface_indices {\n\t\t\t").Append(faceCount);
		for (int i = 0; i < faceCount; i++)
			sb.Append(",\n\t\t\t<").Append(meshTriangles[i * 3]).Append(",").Append(meshTriangles[i * 3 + 1]).Append(",").Append(meshTriangles[i * 3 + 2]).Append(">");
		sb.Append("\n\t\t}\n");
		if (hasUV)
			sb.Append("\t\tuv_mapping\n");
		File.Write(sb.ToString());
		W("\t\ttexture {");
		W("\t\t\tpigment { image_map { png \"" + imagePath.Replace("\\", "/") + "\" } }");
		W("\t\t\tfinish { ambient LDXAmb diffuse LDXDif phong LDXPhong phong_size LDXPhongS }");
		W("\t\t}");
		W("\t}");
		m_objectsInDeclare++;
	}

	#endregion

	#region primitive substitution

	/// <summary>
	/// Declares the exact shape of a round primitive once, in the primitive's own LDraw unit
	/// space, under every name the exporter may reference it by (plain, mirrored, in a part).
	/// </summary>
	bool writePrimitive(string body)
	{
		string baseName = m_exporter.getDeclareName(m_modelName, false, false, false);
		if (!m_writtenPrimitives.Add(baseName))
			return true;
		W("// " + m_modelName);
		W("#declare " + baseName + " =");
		W(body);
		foreach (bool mirrored in new bool[] { false, true })
		{
			foreach (bool inPart in new bool[] { false, true })
			{
				foreach (bool isPart in new bool[] { false, true })
				{
					string name = m_exporter.getDeclareName(m_modelName, mirrored, inPart, isPart);
					if (m_writtenPrimitives.Add(name))
						W("#declare " + name + " = object { " + baseName + " }");
				}
			}
		}
		W("");
		return true;
	}

	static float Angle(float fraction)
	{
		return 360f * fraction;
	}

	/// <summary>
	/// A slice of the unit circle in the x-z plane, from the +x axis to the fraction's angle:
	/// whole when the fraction is 1.
	/// </summary>
	static string Slice(float fraction)
	{
		if (fraction >= 0.9999f)
			return null;
		float angle = Angle(fraction);
		// The slice is the intersection of two half spaces for up to a half turn, else the union.
		string first = "plane { <0,0,-1>, 0 }";
		string second = "plane { <0,0,1>, 0 rotate <0," + F(-angle) + ",0> }";
		if (fraction <= 0.5f)
			return "intersection { " + first + " " + second + " }";
		return "union { " + first + " " + second + " }";
	}

	static string Clip(string shape, float fraction)
	{
		string slice = Slice(fraction);
		if (slice == null)
			return shape;
		return "intersection { " + shape + " " + slice + " }";
	}

	public bool substituteStud()
	{
		return writePrimitive("cylinder { <0,0,0>, <0,-4,0>, 6 }");
	}

	public bool substituteEighthSphere(bool bfc, bool is48)
	{
		return writePrimitive(
			"intersection {\n" +
			"\tsphere { <0,0,0>, 1 }\n" +
			"\tbox { <0,0,0>, <1,1,1> }\n" +
			"}");
	}

	public bool substituteEighthSphereCorner(bool bfc, bool is48)
	{
		return substituteEighthSphere(bfc, is48);
	}

	public bool substituteCylinder(float fraction, bool bfc, bool is48)
	{
		return writePrimitive(Clip("cylinder { <0,0,0>, <0,1,0>, 1 open }", fraction));
	}

	/// <summary>
	/// A cylinder cut by the sloped plane y = 1 - x ... along the slice (cyls).
	/// </summary>
	public bool substituteSlopedCylinder(float fraction, bool bfc, bool is48)
	{
		return writePrimitive(Clip("intersection { cylinder { <0,0,0>, <0,1,0>, 1 open } plane { <1,1,0>, 0.7071068 } }", fraction));
	}

	public bool substituteSlopedCylinder2(float fraction, bool bfc, bool is48)
	{
		return writePrimitive(Clip("intersection { cylinder { <0,0,0>, <0,1,0>, 1 open } plane { <-1,1,0>, 0 } }", fraction));
	}

	/// <summary>
	/// The part of the unit disc between the chord and the arc (chrd).
	/// </summary>
	public bool substituteChrd(float fraction, bool bfc, bool is48)
	{
		float angle = Angle(fraction) * Mathf.Deg2Rad;
		Vector3 end = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
		Vector3 chordNormal = Vector3.Cross(Vector3.up, end - Vector3.right).normalized;
		float d = Vector3.Dot(chordNormal, Vector3.right);
		// The chord cuts off the side away from the centre, the larger side past a half turn.
		return writePrimitive("intersection { disc { <0,0,0>, <0,1,0>, 1 } plane { " + V(chordNormal) + ", " + F(d) + (fraction <= 0.5f ? " inverse" : "") + " } }");
	}

	public bool substituteDisc(float fraction, bool bfc, bool is48)
	{
		return writePrimitive(Clip("disc { <0,0,0>, <0,1,0>, 1 }", fraction));
	}

	/// <summary>
	/// The square around the unit circle less the disc (ndis), as a thin box less a cylinder.
	/// </summary>
	public bool substituteNotDisc(float fraction, bool bfc, bool is48)
	{
		return writePrimitive(Clip("difference { box { <-1,-0.0001,-1>, <1,0.0001,1> } cylinder { <0,-0.001,0>, <0,0.001,0>, 1 } }", fraction));
	}

	/// <summary>
	/// The edge line of a circle: a thin torus of edge radius.
	/// </summary>
	public bool substituteCircularEdge(float fraction, bool is48)
	{
		if (!m_conf.m_edges)
			return writePrimitive("sphere { <0,0,0>, 0.0001 no_image no_shadow no_reflection }");
		return writePrimitive(Clip("torus { 1, LDXEdgeRad }", fraction));
	}

	/// <summary>
	/// A cone frustum from radius offset+1 at y=0 to offset at y=1 (conN).
	/// </summary>
	public bool substituteCone(float fraction, int size, bool bfc, bool is48)
	{
		return writePrimitive(Clip("cone { <0,0,0>, " + (size + 1) + ", <0,1,0>, " + size + " open }", fraction));
	}

	/// <summary>
	/// A ring in the y=0 plane from radius size to size+1 (ringN / rinN).
	/// </summary>
	public bool substituteRing(float fraction, int size, bool bfc, bool is48, bool isOld)
	{
		return writePrimitive(Clip("difference { disc { <0,0,0>, <0,1,0>, " + (size + 1) + " } cylinder { <0,-0.001,0>, <0,0.001,0>, " + size + " } }", fraction));
	}

	/// <summary>
	/// The inside or outside half of a torus slice (tori/toro), major radius 1 and minor radius
	/// the fraction's width, for the part of a revolution given.
	/// </summary>
	public bool substituteTorusIO(bool inner, float fraction, int size, bool bfc, bool is48)
	{
		float minor = PovHelper.getTorusFraction(Mathf.Abs(size));
		string half = inner
			? "cylinder { <0,-2,0>, <0,2,0>, 1 }"
			: "difference { cylinder { <0,-2,0>, <0,2,0>, " + F(1f + minor + 0.01f) + " } cylinder { <0,-3,0>, <0,3,0>, 1 } }";
		return writePrimitive(Clip("intersection { torus { 1, " + F(minor) + " } " + half + " }", fraction));
	}

	public bool substituteTorusQ(float fraction, int size, bool bfc, bool is48)
	{
		float minor = PovHelper.getTorusFraction(Mathf.Abs(size));
		return writePrimitive(Clip("torus { 1, " + F(minor) + " }", fraction));
	}

	#endregion
}
