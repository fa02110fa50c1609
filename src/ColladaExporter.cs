/*
 * Writes the active model of an LDraw file as a COLLADA 1.4.1 document through one shared
 * StreamWriter field, one library at a time in a fixed order: asset, camera and lights, images,
 * effects and materials, geometries, nodes, optional animations, then the visual scene. Each
 * library walks the model tree breadth-first from the active model, and the GetIdFor* helpers
 * build the ids that later sections reference. Image and geometry output are coroutines that yield
 * per part, so a Unity caller can spread the work over frames. Parts listed in a JSON mesh-info
 * table are merged from prebuilt XML fragments. Animated exports first flatten the file into one
 * temporary model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using LitJson;
using UnityEngine;

/// <summary>
/// An instance is meant for one export: Instantiate configures it, one of the DoExport coroutines
/// runs it, and Destroy clears the static Current once that coroutine reaches its end.
/// </summary>
public class ColladaExporter
{
	/// <summary>
	/// Progress marker that DoExport sets as it enters each section, so other code can poll
	/// m_Status while the coroutine is suspended at a yield.
	/// </summary>
	public enum Status
	{
		None,
		Started,
		CreatingCameraLight,
		CreatingMaterialLib,
		CreatingGeometryLib,
		CreatingNodeLib,
		CreatingAnimLib,
		Finished,
		Canceled
	}

	/// <summary>
	/// Receives the complete output bytes when a caller wants the document in memory instead of
	/// written to m_fileName.
	/// </summary>
	public delegate void BytesDelegate(byte[] bytes);

	public Status m_Status;
	private string m_fileName;
	private LDrawFile m_ldrawFile;
	/// <summary>
	/// Material type names used in the mesh-info JSON; "Base" also serves as the triangle symbol
	/// for uncolored geometry and as the symbol bound to a part's own color.
	/// </summary>
	public const string MaterialTypeBase = "Base";
	public const string MaterialTypeSlope = "Slope";
	/// <summary>
	/// Part models already written as geometry, keyed by PartNameForDictionary;
	/// CreateGeometryLibrary checks it so each part geometry appears only once.
	/// </summary>
	private Dictionary<string, LDrawModel> m_partsDict = new Dictionary<string, LDrawModel>();
	/// <summary>
	/// Maps a part model's FileName to its image id once CreateImageLibrary has written that
	/// model's atlas PNG; it is filled with Add, so each FileName can be entered only once.
	/// </summary>
	private Dictionary<string, string> m_modelNameToTextureImageId = new Dictionary<string, string>();
	/// <summary>
	/// Cache from model FileName to the XML-safe id built by GetIdForModel; its values are also
	/// searched to keep every generated id unique.
	/// </summary>
	private Dictionary<string, string> m_modelNameToId = new Dictionary<string, string>();

	// for convert from IO to Part
	public Dictionary<string, LDrawModel> m_modelForRender = new Dictionary<string, LDrawModel>();

	/// <summary>
	/// Part names whose geometry came out empty; WriteInnerNode skips these so no node references a
	/// geometry that was never written.
	/// </summary>
	private HashSet<string> m_emptyPartsModelName = new HashSet<string>();

	// for outer part & submodel
	private Dictionary<LDrawPart, string> m_partToInnerNodeId = new Dictionary<LDrawPart, string>();

	/// <summary>
	/// When true, _WriteGeometryTriangles reverses each triangle's vertex order, flipping the
	/// winding of every generated face.
	/// </summary>
	public bool IsForEyeSight = true;
	private StreamWriter m_writer;
	/// <summary>
	/// Number of step intervals one falling brick spans; it starts at 3 and CreateAnimations
	/// recomputes it from the step count before any key times use it.
	/// </summary>
	private int m_brickFallingStepOverlap;
	/// <summary>
	/// Name of the prebuilt logo fragment read by CreateGeometryLibrary and the geometry url
	/// written by WriteStudLogoNodes; Instantiate switches it for catalog SOHO output.
	/// </summary>
	private string m_studLogoName = "logo-lego";
	/// <summary>
	/// Advanced by CreateGeometryLibrary once per visited part instance that is not a rendered
	/// submodel, measured against ProgressTotalNum set in Instantiate.
	/// </summary>
	public int ProgressNum { get; set; }
	public int ProgressTotalNum { get; set; }

	public ColladaExporter()
	{
		m_brickFallingStepOverlap = 3;
	}

	public bool IsShowLogoOnStud()
	{
		// With no renderer config (a plain export) logos are always shown; otherwise the config's
		// flag decides. Geometry and node output both consult this, so they agree on whether logo
		// geometry is written and referenced.
		return TELBEVEXConfig == null || TELBEVEXConfig.IsUsingLegoLogoOnStud;
	}
	public string StudLogoName
	{
		get { return m_studLogoName; }
		set { m_studLogoName = value; }
	}

	public TELBEVEXRendererConfig TELBEVEXConfig { get; set; }

	private bool m_isRunning;
	/// <summary>
	/// The single export visible to other code through Current and IsRunning; Instantiate sets it
	/// only when isImmediate is true.
	/// </summary>
	private static ColladaExporter s_current;
	public static ColladaExporter Current
	{
		get
		{
			if (s_current == null)
			{
				// Asking for Current with no registered export throws, so callers check IsRunning
				// first.
				throw new Exception();
			}
			return s_current;
		}
	}
	public static bool IsRunning()
	{
		return s_current != null && s_current.m_isRunning;
	}
	/// <summary>
	/// Clears the running flag before dropping the reference, so code still holding the old
	/// instance also sees it stopped; each DoExport variant calls this after delivering its bytes.
	/// </summary>
	public static void Destroy()
	{
		if (s_current != null)
		{
			s_current.m_isRunning = false;
			s_current = null;
		}
	}

	/// <summary>
	/// Catalog switches are process-wide static state: while set they change light sizes, light
	/// placement, the stud logo choice and logo rotation for every export.
	/// </summary>
	public static bool IS_FOR_CATALOG = false;
    public static bool IS_FOR_CATALOG_SOHO = false;
    public static float LOGO_ROTATION_FOR_SOHO_WEB = 0;


    /// <summary>
    /// Builds and configures an exporter without writing anything; the caller must then run
    /// DoExport or a variant as a coroutine. With isImmediate false the exporter is returned but
    /// not registered as Current.
    /// </summary>
    public static ColladaExporter Instantiate(string fileName, LDrawFile ldrawFile,
		bool isForTelbevex, TELBEVEXRendererConfig telbevexCongif = null, bool isImmediate = true)
	{
		// Returns null, leaving Current untouched, when the file name is empty or there is no file
		// or active model to export.
		if (string.IsNullOrEmpty(fileName) || ldrawFile == null || ldrawFile.ActiveModel == null)
		{
			return null;
		}
		ColladaExporter exporter = new ColladaExporter();
		if (isImmediate)
		{
			s_current = exporter;
		}

		// Properties //
		exporter.m_partsDict = new Dictionary<string, LDrawModel>();
		exporter.m_modelNameToId = new Dictionary<string, string>();
		exporter.m_emptyPartsModelName = new HashSet<string>();
		exporter.m_partToInnerNodeId = new Dictionary<LDrawPart, string>();
		exporter.ProgressNum = 0;
		// The progress total counts the parts listed by partsoutModel for the original active
		// model, before any animation flattening below replaces the file.
		exporter.ProgressTotalNum = ModelInfoWindow.partsoutModel(ldrawFile.ActiveModel).Count;
		// The SOHO logo applies only when both catalog flags are set.
		if (IS_FOR_CATALOG && IS_FOR_CATALOG_SOHO)
		{
			exporter.StudLogoName = "logo-soho";
		}

		// TELBEVEX Config //
		if (isForTelbevex)
		{
			// Without an explicit config, the stored preferences config is used after RenderPref
			// flushes its current values into it.
			if (telbevexCongif == null)
			{
				telbevexCongif = Preferences.Instance.TELBEVEXRendererConfig;
				RenderPref.Instance.FlushToTELBEVEXConfig(telbevexCongif);
			}
			exporter.TELBEVEXConfig = telbevexCongif;

			// For building-sequence animations the exported file is swapped for a flattened
			// one-model copy whose steps become the animated step nodes.
			if (exporter.TELBEVEXConfig.IsAnim)
			{
				if (exporter.TELBEVEXConfig.Anim_IsShowBuildingSeq)
				{
					ldrawFile = CreateLDrawFileForAnimation(ldrawFile, exporter.TELBEVEXConfig.Anim_BuildingSeqType);
				}
			}
		}
		else
		{
			// A null config means a plain export: camera resolution falls back to 1024x768,
			// materials get no renderer extras and no animation is written.
			exporter.TELBEVEXConfig = null;
		}

		// LDraw //
		exporter.m_fileName = fileName;
		exporter.m_ldrawFile = ldrawFile;
		return exporter;
	}

	/// <summary>
	/// Both lookups go against the mesh-info table loaded by the static constructor; keys are
	/// lowercase part names as PartNameForDictionary builds them.
	/// </summary>
	public static bool HasColladaMesh(string key)
	{
		return s_colladaMeshInfo.Keys.Contains(key);
	}

	public static JsonData GetColladaMeshInfo(string key)
	{
		if (s_colladaMeshInfo.Keys.Contains(key))
		{
			return s_colladaMeshInfo[key];
		}
		return null;
	}

	/// <summary>
	/// Reads a prebuilt COLLADA fragment stored as &lt;name&gt;.xml in the mesh directory; for a
	/// missing file value is null and false is returned.
	/// </summary>
	public static bool GetColladaMesh(string meshFileName, out string value)
	{
		string filePath = StudioPathInfoManager.ColladaMeshDirectory + meshFileName + ".xml";
		if (File.Exists(filePath))
		{
			value = File.ReadAllText(filePath);
			return true;
		}
		value = null;
		return false;
	}

	/// <summary>
	/// Writes the 16 elements row by row (m00 m01 m02 m03, then m10 onwards), the row-major order a
	/// COLLADA matrix element expects.
	/// </summary>
	public static string MatrixToString(Matrix4x4 matrix)
	{
		string str = string.Format("{0:G29} {1:G29} {2:G29} {3:G29} {4:G29} {5:G29} {6:G29} {7:G29} {8:G29} {9:G29} {10:G29} {11:G29} {12:G29} {13:G29} {14:G29} {15:G29}", matrix.m00, matrix.m01, matrix.m02, matrix.m03, matrix.m10, matrix.m11, matrix.m12, matrix.m13, matrix.m20, matrix.m21, matrix.m22, matrix.m23, matrix.m30, matrix.m31, matrix.m32, matrix.m33);
		return str;
	}

	public static string Vector3ToString(Vector3 vector)
	{
		string str = string.Format("{0:G29} {1:G29} {2:G29}", vector.x, vector.y, vector.z);
		return str;
	}

	/// <summary>
	/// Lowercases the part name and, for .dat names only, strips any directory, so the same part
	/// referenced through different paths or letter case shares one key; other names keep their
	/// full lowercase text.
	/// </summary>
	private string PartNameForDictionary(LDrawPart part)
	{
		string name = part.PartName.ToLower();
		if (name.EndsWith(".dat"))
		{
			name = LDrawPathLibrary.extractFileNameFromPath(name);
		}
		return name;
	}

	/// <summary>
	/// Derives an XML-safe id from the model FileName and caches it, so every section naming the
	/// same model gets the same string. Letters, digits and '-' pass through, '_', space and tab
	/// become '__', '.' becomes '_dot_', and any other character becomes '_' plus its hex code plus
	/// '_'. Example: '3001.dat' gives '3001_dot_dat' and 'a#b' gives 'a_23_b'.
	/// </summary>
	private string GetIdForModel(LDrawModel model)
	{
		string key = model.FileName;
		if (m_modelNameToId.ContainsKey(key))
		{
			return m_modelNameToId[key];
		}
		string id = string.Empty;
		for (int i = 0; i < key.Length; i++)
		{
			char c = key[i];
			string str;
			if (('0' <= c && c <= '9')
				|| ('a' <= c && c <= 'z')
				|| ('A' <= c && c <= 'Z')
				|| c == '-')
			{
				str = c.ToString();
			}
			else if (c == '_' || c == ' ' || c == '\t')
			{
				str = "__";
			}
			else if (c == '.')
			{
				str = "_dot_";
			}
			else
			{
				str = "_" + string.Format("{0:X}", (int)c) + "_";
			}
			id += str;
		}
		if (id.EndsWith(".ldr"))
		{
			id = id.Replace(".ldr", string.Empty);
		}
		// Different names can encode alike ('a_b' and 'a b' both give 'a__b'), so a counter is
		// appended until the id is unused: the second such name becomes 'a__b0', a third 'a__b1'.
		string vaildId = id;
		int n = 0;
		while (m_modelNameToId.ContainsValue(vaildId))
		{
			vaildId = id + n++;
		}
		m_modelNameToId[key] = vaildId;
		return vaildId;
	}

	/// <summary>
	/// Node ids must match between CreateNodeLibrary, the instance_node urls in WriteInnerNode, the
	/// visual scene and the animation channels. Rendered submodels get 'Node-' ids, with the color
	/// code included only for non user-level ones given a color; everything else gets
	/// 'Assem-&lt;color&gt;-', where a null color yields -1, as in 'Assem--1-top'.
	/// </summary>
	private string GetIdForNode(LDrawModel model, StudioColor studioColor = null)
	{
		int colorCode = studioColor != null ? studioColor.ColorCode : -1;
		if (model.IsRenderedAsSubModel)
		{
			if (colorCode < 0 || model.IsUserLevelSubModel)
			{
				return "Node-" + GetIdForModel(model);
			}
			else
			{
				return "Node-" + colorCode + "-" + GetIdForModel(model);
			}
		}
		else
		{
			return "Assem-" + colorCode + "-" + GetIdForModel(model);
		}
	}

	/// <summary>
	/// Inner node ids combine the parent node id and a running index, e.g. 'Inner-Node-x-0';
	/// WriteInnerNode records each one per part in m_partToInnerNodeId.
	/// </summary>
	private string GetIdForInnerNode(string nodeId, int index)
	{
		return "Inner-" + nodeId + "-" + index;
	}

	/// <summary>
	/// Step node ids are the targets of the visibility and brick-falling channels, so
	/// CreateNodeLibrary and the animation writers must build them from the same node id and step
	/// index.
	/// </summary>
	private string GetIdForStepNode(string nodeId, int index)
	{
		return "Step-" + nodeId + "-" + index;
	}

	/// <summary>
	/// The string overload expects an id already produced by GetIdForModel, which is what
	/// MergeColladaMeshXmls receives.
	/// </summary>
	private string GetIdForGeometry(LDrawModel model)
	{
		return "Part-" + GetIdForModel(model);
	}
	private string GetIdForGeometry(string key)
	{
		return "Part-" + key;
	}

	private string GetIdForImage(LDrawModel model)
	{
		return "Image-" + GetIdForModel(model);
	}
	private string GetIdForImage(string key)
	{
		return "Image-" + key;
	}
	/// <summary>
	/// Textures are written next to the output file under this prefix; for 'scene.dae' the first
	/// image is 'scene-Tex.png'.
	/// </summary>
	public static string GetFileNamePrefixForImage(string daeFileName)
	{
		return Path.GetFileNameWithoutExtension(daeFileName) + "-Tex";
	}

	/// <summary>
	/// Source ids for one geometry share its prefix with fixed suffixes, e.g.
	/// 'Part-3001_dot_dat-pos', '-norm', '-vert' and '-uvmap'.
	/// </summary>
	private string GetIdForPositions(string idPrefix)
	{
		return idPrefix + "-pos";
	}
	private string GetIdForPositions(LDrawModel model)
	{
		return GetIdForPositions(GetIdForGeometry(model));
	}

	private string GetIdForNormals(string idPrefix)
	{
		return idPrefix + "-norm";
	}
	private string GetIdForNormals(LDrawModel model)
	{
		return GetIdForNormals(GetIdForGeometry(model));
	}

	private string GetIdForVertices(string idPrefix)
	{
		return idPrefix + "-vert";
	}
	private string GetIdForVertices(LDrawModel model)
	{
		return GetIdForVertices(GetIdForGeometry(model));
	}

	private string GetIdForUVMap(string idPrefix)
	{
		return idPrefix + "-uvmap";
	}
	private string GetIdForUVMap(LDrawModel model)
	{
		return GetIdForUVMap(GetIdForGeometry(model));
	}

	/// <summary>
	/// Turns a studio color code into a readable material name: the color name is trimmed, '-' and
	/// space become '_', it is uppercased, and a prefix chosen by category replaces the category
	/// word. Input that does not parse as an integer, such as an 'RGBA-...' key, is returned
	/// unchanged. Example: 'Trans-Clear' in 'Transparent Colors' becomes 'TRANS_CLEAR', loses
	/// 'TRANS_' and yields 'TRANS-CLEAR'.
	/// </summary>
	private string GetNameForMaterial(string studioColorCodeStr)
	{
		string prefix = string.Empty;
		int studioColorCode;
		if (!int.TryParse(studioColorCodeStr, out studioColorCode))
		{
			return studioColorCodeStr;
		}
		StudioColor studioColor = ColorLibrary.Instance.GetStudioColor(studioColorCode);
		string colorName = studioColor.ColorName.Trim().Replace('-', '_').Replace(' ', '_').ToUpper();
		// Categories not listed keep an empty prefix and the bare uppercase name. Material extras
		// in CreateMaterialLibrary and the logo offset in WriteStudLogoNodes test these prefixes,
		// so changing one changes that output too.
		switch (studioColor.CategoryName)
		{
			case "Solid Colors":
				prefix = "SOLID-";
				break;
			case "Transparent Colors":
				prefix = "TRANS-";
				colorName = colorName.Replace("TRANS_", string.Empty);
				break;
			case "Chrome Colors":
				prefix = "CHROME-";
				colorName = colorName.Replace("CHROME_", string.Empty);
				break;
			case "Pearl Colors":
				prefix = "PEARL-";
				colorName = colorName.Replace("PEARL_", string.Empty);
				break;
			case "Metallic Colors":
				prefix = "METAL-";
				// Metallic names lose their category word only for these four exact names; any
				// other metallic name keeps 'METALLIC_' after the 'METAL-' prefix.
				if (colorName.Equals("METALLIC_GOLD"))
				{
					colorName = "GOLD";
				}
				else if (colorName.Equals("METALLIC_SILVER"))
				{
					colorName = "SILVER";
				}
				else if (colorName.Equals("METALLIC_GREEN"))
				{
					colorName = "GREEN";
				}
				else if (colorName.Equals("METALLIC_BLACK"))
				{
					colorName = "BLACK";
				}
				break;
			case "Milky Colors":
				prefix = "MILKY-";
				colorName = colorName.Replace("MILKY_", string.Empty);
				break;
			case "Glitter Colors":
				prefix = "GLITTER-";
				colorName = colorName.Replace("GLITTER_", string.Empty);
				break;
			case "Speckle Colors":
				prefix = "SPECKLE-";
				colorName = colorName.Replace("SPECKLE_", string.Empty);
				break;
            case "Rubber Colors":
                prefix = "RUBBER-";
                colorName = colorName.Replace("RUBBER_", string.Empty);
                break;
        }

		string materialName = prefix + colorName;

		if (materialName.Equals("TRANS-VERY_LT_BLUE"))
		{
			materialName = "TRANS-VERY_LIGHT_BLUE";
		}

		return materialName;
	}

	/// <summary>
	/// Material ids are 'material_id_' plus a color key: a studio code ('material_id_4'), a code
	/// joined with a model id for textured parts, or an RGBA string. Node bindings must build
	/// exactly the same key to hit the material.
	/// </summary>
	private string GetIdForMaterial(string studioColorCodeStr)
	{
		return "material_id_" + studioColorCodeStr;
	}
	private string GetIdForMaterial(int studioColorCode)
	{
		return GetIdForMaterial(studioColorCode.ToString());
	}
	private string GetIdForMaterial(Color color)
	{
		return GetIdForMaterial(_GetStringForColor(color));
	}

	/// <summary>
	/// Effect ids are 'effect_id_&lt;key&gt;-fx'; CreateMaterialLibrary writes one effect per key
	/// and every material's instance_effect points to the effect of its key.
	/// </summary>
	private string GetIdForEffect(string studioColorCodeStr)
	{
		return "effect_id_" + studioColorCodeStr + "-fx";
	}
	private string GetIdForEffect(Color color)
	{
		return GetIdForEffect(_GetStringForColor(color));
	}

	/// <summary>
	/// Symbols name triangle groups inside a geometry ('sym_&lt;key&gt;'); bind_material maps each
	/// symbol to a material id, so the geometry writers and WriteInnerNode must derive symbols from
	/// the same key.
	/// </summary>
	private string GetSymbol(Color color)
	{
		return "sym_" + _GetStringForColor(color);
	}

	private string GetSymbol(string studioColorCodeStr)
	{
		return "sym_" + studioColorCodeStr;
	}

	/// <summary>
	/// Fallback key for vertex colors with no LDraw code, two decimals per channel: (1, 0.5, 0, 1)
	/// gives 'RGBA-1.00-0.50-0.00-1.00'. Colors that differ only past the second decimal share one
	/// key.
	/// </summary>
	private string _GetStringForColor(Color color)
	{
		return string.Format("RGBA-{0:f2}-{1:f2}-{2:f2}-{3:f2}", color.r, color.g, color.b, color.a);
	}

	#region Do Export

	/// <summary>
	/// Main export coroutine. Everything goes to a MemoryStream first and is saved or handed to
	/// callback only after the closing tag, so nothing is delivered from an unfinished run. The
	/// section order matters: nodes refer to geometries and materials by id, and
	/// CreateGeometryLibrary fills m_emptyPartsModelName, which node writing reads.
	/// </summary>
	public IEnumerator DoExport(byte[] geometryData = null, TELBEVEXCameraInfo cameraInfo = null, BytesDelegate callback = null)
	{
		m_isRunning = true;
		MemoryStream ms = new MemoryStream();
		using (m_writer = new StreamWriter(ms))
		{
			m_Status = Status.Started;
			// 1. header //
			m_writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			// Root element in the COLLADA 1.4.1 namespace; its closing tag is written after the
			// scene section.
			m_writer.WriteLine("<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">");

			// 2. Asset //
			CreateAssetInfo();

			// 4. Cameras and Lights //
			m_Status = Status.CreatingCameraLight;
			CreateCameraLibrary(cameraInfo);
			CreateLightLibrary();

            // 5. Images //
            IEnumerator subCoroutineImg = this.CreateImageLibrary();
            // Sub-coroutines are stepped by hand and their yields passed up, so the caller's
            // scheduler resumes the export exactly where the sub-coroutine paused.
            while (subCoroutineImg.MoveNext())
            {
                yield return subCoroutineImg.Current;
            }

            // 6. Materials //
            m_Status = Status.CreatingMaterialLib;
			CreateMaterialLibrary();

			// 7. Geometries //
			m_Status = Status.CreatingGeometryLib;
			// Prebuilt geometry bytes, when given, are decoded as UTF-8 and written in place of
			// the generated library, skipping the per-part waits; m_emptyPartsModelName then stays
			// empty.
			if (geometryData == null)
			{
				IEnumerator subCoroutineGeo = this.CreateGeometryLibrary();
				while (subCoroutineGeo.MoveNext())
				{
					yield return subCoroutineGeo.Current;
				}
			}
			else
			{
				m_writer.WriteLine(Encoding.UTF8.GetString(geometryData));
			}

			// 8. Nodes //
			m_Status = Status.CreatingNodeLib;
			CreateNodeLibrary(cameraInfo);

			// 9. Animation //
			if (TELBEVEXConfig != null && TELBEVEXConfig.IsAnim)
			{
				m_Status = Status.CreatingAnimLib;
				CreateAnimations();
			}

			// 10. Scene //
			CreateVisualSceneLibrary(cameraInfo);

			// 10. Ending //
			m_writer.WriteLine("</COLLADA>");
			// Flushing pushes buffered text into the MemoryStream before the status becomes
			// Finished.
			m_writer.Flush();

			// finish writing data...
			m_Status = Status.Finished;
		}

		// The using block has closed the writer and its stream, but MemoryStream.ToArray still
		// returns the buffer after close. Without a callback the text is written to m_fileName,
		// replacing any existing file.
		if (callback == null)
		{
			using (m_writer = new StreamWriter(this.m_fileName, false))
			{
				m_writer.Write(Encoding.UTF8.GetString(ms.ToArray()));
			}
		}
		else
		{
			callback(ms.ToArray());
		}
		// Destroy runs only when the coroutine is driven to its end.
		ColladaExporter.Destroy();
	}

	/// <summary>
	/// Writes only the effects, materials and geometry libraries, with no header, camera or scene,
	/// and hands the bytes to callback.
	/// </summary>
	public IEnumerator DoExportMaterialAndGeometryOnly(BytesDelegate callback)
	{
		m_isRunning = true;
		MemoryStream ms = new MemoryStream();
		using (m_writer = new StreamWriter(ms))
		{
			CreateMaterialLibrary();
			yield return this.CreateGeometryLibrary();
			m_writer.Flush();
		}
		callback(ms.ToArray());
		ColladaExporter.Destroy();
	}

	/// <summary>
	/// Writes only the geometry library and hands its bytes to callback, which is invoked without a
	/// null check.
	/// </summary>
	public IEnumerator DoExportGeometryOnly(BytesDelegate callback)
	{
		m_isRunning = true;
		MemoryStream ms = new MemoryStream();
		using (m_writer = new StreamWriter(ms))
		{
			yield return this.CreateGeometryLibrary();
			m_writer.Flush();
		}
		callback(ms.ToArray());
		ColladaExporter.Destroy();
	}

	#endregion

	#region Export Components

	private void CreateAssetInfo()
	{
		m_writer.WriteLine("<asset>");
		// Creation and modification stamps both use the current UTC time in the default DateTime
		// text format.
		m_writer.WriteLine("\t<created>" + DateTime.UtcNow.ToString() + "</created>");
		m_writer.WriteLine("\t<modified>" + DateTime.UtcNow.ToString() + "</modified>");
		m_writer.WriteLine("\t<unit name=\"LDU\" meter=\"0.04\" />");
		m_writer.WriteLine("\t<up_axis>Y_UP</up_axis>");
		m_writer.WriteLine("</asset>");
	}

	/// <summary>
	/// Writes the single camera camera_id_main, instanced by CreateCamerasAndLights. With no
	/// cameraInfo the current viewport camera is captured; the resolution comes from the config or
	/// defaults to 1024x768.
	/// </summary>
	private void CreateCameraLibrary(TELBEVEXCameraInfo cameraInfo = null)
	{
		m_writer.WriteLine("<library_cameras>");
		m_writer.WriteLine("\t<camera id=\"camera_id_main\">");
		m_writer.WriteLine("\t\t<optics><technique_common>");

		if (cameraInfo == null)
		{
			Camera camera = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.GetComponent<Camera>();
			cameraInfo = new TELBEVEXCameraInfo(camera);
		}
		int width = TELBEVEXConfig == null ? 1024 : TELBEVEXConfig.ImageWidth;
		int height = TELBEVEXConfig == null ? 768 : TELBEVEXConfig.ImageHeight;
		// Horizontal field of view derived from the camera's fieldOfView and the output size; it
		// is written for both projection types.
		float xFov = RenderManager.GetHFov(cameraInfo.fieldOfView, width, height);
		if (cameraInfo.orthographic)
		{
			m_writer.WriteLine("\t\t\t<orthographic>");
			m_writer.WriteLine("\t\t\t\t<aspect_ratio> " + (float)width / (float)height + " </aspect_ratio>");
			// xmag scales the orthographic size by width / height: size 100 at 1024x768 gives 100
			// / 768 * 1024 ≈ 133.33, next to an aspect ratio of about 1.333.
			m_writer.WriteLine("\t\t\t\t<xmag>" + cameraInfo.orthographicSize / height * width + "</xmag> ");
			m_writer.WriteLine("\t\t\t\t<xfov>" + xFov + "</xfov>");
			m_writer.WriteLine("\t\t\t\t<znear>" + cameraInfo.nearClipPlane + "</znear>");
			m_writer.WriteLine("\t\t\t\t<zfar>" + cameraInfo.farClipPlane + "</zfar>");
			m_writer.WriteLine("\t\t\t</orthographic>");
		}
		else
		{
			m_writer.WriteLine("\t\t\t<perspective>");
			m_writer.WriteLine("\t\t\t\t<aspect_ratio> " + (float)width / (float)height + " </aspect_ratio>");
			m_writer.WriteLine("\t\t\t\t<xfov>" + xFov + "</xfov>");
			m_writer.WriteLine("\t\t\t\t<znear>" + cameraInfo.nearClipPlane + "</znear>");
			m_writer.WriteLine("\t\t\t\t<zfar>" + cameraInfo.farClipPlane + "</zfar>");
			m_writer.WriteLine("\t\t\t</perspective>");
		}
		m_writer.WriteLine("\t\t</technique_common></optics>");

		// Extra Settings //
		m_writer.WriteLine("\t\t<extra><technique profile = \"eyesight\">");
		// Resolution
		m_writer.WriteLine("\t\t\t<resolution_x type=\"int\">" + width + "</resolution_x>");
		m_writer.WriteLine("\t\t\t<resolution_y type=\"int\">" + height + "</resolution_y>");

		// Renderer extras under the eyesight profile: resolution always, lens, panorama and
		// depth-of-field values only with a config and only when their switches are on.
		if (TELBEVEXConfig != null)
		{
			// Lens Settings
			if (TELBEVEXConfig.LensLength > 0)
			{
				m_writer.WriteLine("\t\t\t<lens_mm>" + TELBEVEXConfig.LensLength + "</lens_mm>");
			}
			if (TELBEVEXConfig.LensType == TELBEVEXRendererConfig.LensTypeT.Fisheye)
			{
				m_writer.WriteLine("\t\t\t<panorama_type type=\"string\"> fisheye_equisolid </panorama_type>");
				m_writer.WriteLine("\t\t\t<panorama_fisheye_lens_mm>" + TELBEVEXConfig.FisheyeLensLength + "</panorama_fisheye_lens_mm>");
				m_writer.WriteLine("\t\t\t<panorama_fisheye_fov>" + TELBEVEXConfig.FisheyeFov + "</panorama_fisheye_fov>");
			}
			else if (TELBEVEXConfig.LensType == TELBEVEXRendererConfig.LensTypeT.Panorama)
			{
				m_writer.WriteLine("\t\t\t<panorama_type type=\"string\"> equirectangular </panorama_type>");
				m_writer.WriteLine("\t\t\t<panorama_latitude_min>" + TELBEVEXConfig.PanoLatMin + "</panorama_latitude_min>");
				m_writer.WriteLine("\t\t\t<panorama_latitude_max>" + TELBEVEXConfig.PanoLatMax + "</panorama_latitude_max>");
				m_writer.WriteLine("\t\t\t<panorama_longitude_min>" + TELBEVEXConfig.PanoLongMin + "</panorama_longitude_min>");
				m_writer.WriteLine("\t\t\t<panorama_longitude_max>" + TELBEVEXConfig.PanoLongMax + "</panorama_longitude_max>");
			}

			// DOF
			if (TELBEVEXConfig.IsUsingDOF)
			{
				m_writer.WriteLine("\t\t\t<dof_aperture_fstop>" + TELBEVEXConfig.DOF_Fstop + "</dof_aperture_fstop>");
				m_writer.WriteLine("\t\t\t<dof_aperture_radius>" + TELBEVEXConfig.DOF_Radius + "</dof_aperture_radius>");
				m_writer.WriteLine("\t\t\t<dof_distance>" + TELBEVEXConfig.DOF_Distance + "</dof_distance>");
				m_writer.WriteLine("\t\t\t<dof_aperture_blades>" + TELBEVEXConfig.DOF_Blades + "</dof_aperture_blades>");
				m_writer.WriteLine("\t\t\t<dof_aperture_rotation>" + TELBEVEXConfig.DOF_Rotation + "</dof_aperture_rotation>");
				m_writer.WriteLine("\t\t\t<dof_aperture_ratio>" + TELBEVEXConfig.DOF_Ratio + "</dof_aperture_ratio>");
			}
		}

		m_writer.WriteLine("\t\t</technique></extra>");

		m_writer.WriteLine("\t</camera>");
		m_writer.WriteLine("</library_cameras>");
	}

	/// <summary>
	/// Two lights, both placed at the camera transform by CreateCamerasAndLights: a white
	/// directional light and a white ambient fill. Catalog output uses a larger, brighter
	/// directional light (size 20, intensity 4 against 0.8 and 2) and a dimmer fill (0.075 against
	/// 0.2).
	/// </summary>
	private void CreateLightLibrary()
	{
		m_writer.WriteLine("<library_lights>");
		// point light
		m_writer.WriteLine("\t<light id=\"light_id_0\">");
		m_writer.WriteLine("\t\t<technique_common>");
		m_writer.WriteLine("\t\t\t<directional><color> 1 1 1 </color></directional>");
		m_writer.WriteLine("\t\t</technique_common>");
		m_writer.WriteLine("\t\t<extra><technique profile=\"eyesight\">");
        if (IS_FOR_CATALOG)
        {
            m_writer.WriteLine("\t\t\t<size> 20 </size>");
            m_writer.WriteLine("\t\t\t<intensity> 4 </intensity>");
        }
        else
        {
            m_writer.WriteLine("\t\t\t<size> 0.8 </size>");
            m_writer.WriteLine("\t\t\t<intensity> 2 </intensity>");
        }
		m_writer.WriteLine("\t\t</technique></extra>");
		m_writer.WriteLine("\t</light>");
		// constant light
		m_writer.WriteLine("\t<light id=\"light_id_1\">");
		m_writer.WriteLine("\t\t<technique_common>");
		m_writer.WriteLine("\t\t\t<ambient><color> 1 1 1 </color></ambient>");
		m_writer.WriteLine("\t\t</technique_common>");
		m_writer.WriteLine("\t\t<extra><technique profile=\"eyesight\">");		
        if (IS_FOR_CATALOG)
        {
            m_writer.WriteLine("\t\t\t<size> 1 </size>");
            m_writer.WriteLine("\t\t\t<intensity> 0.075 </intensity>");
        }
        else
        {
            m_writer.WriteLine("\t\t\t<size> 1 </size>");
            m_writer.WriteLine("\t\t\t<intensity> 0.2 </intensity>");
        }
        m_writer.WriteLine("\t\t</technique></extra>");
		m_writer.WriteLine("\t</light>");
		m_writer.WriteLine("</library_lights>");
	}

	/// <summary>
	/// Writes an image entry and a PNG file for every distinct visible part whose model has a
	/// texture atlas. The tree is walked breadth-first, descending into user-level submodels and
	/// assemblies, and each part name is handled once. The part's model is waited for and optimized
	/// if needed before its atlas is read.
	/// </summary>
	private IEnumerator CreateImageLibrary()
	{
		m_writer.WriteLine("<library_images>");

		HashSet<string> visitedModelName = new HashSet<string>();
		List<LDrawModel> waitingModelList = new List<LDrawModel>();
		waitingModelList.Add(m_ldrawFile.ActiveModel);
		while (waitingModelList.Count != 0)
		{
			LDrawModel model = waitingModelList[0];
			waitingModelList.RemoveAt(0);
			foreach (LDrawStep step in model.Steps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        if (part.IsHided)
						{
							continue;
                        }
						string modelName = this.PartNameForDictionary(part); // must not be identity-based name
						if (visitedModelName.Contains(modelName))
						{
							continue;
						}
						visitedModelName.Add(modelName);
						// Yields one frame at a time until the model library reports the part
						// loaded; a part that never loads holds the export here.
						while (ModelLibrary.Instance.isModelLoaded(part.PartName, false) == false)
						{
							yield return null;
						}
						if (part.Model.isOptimized == false)
						{
							part.Model.optimize(typeFor3D: false);
						}
						if (part.Model.IsUserLevelSubModelOrAssembly())
						{
							waitingModelList.Add(part.Model);
						}
						else
						{
							if (part.Model.Atlas == null)
							{
								continue;
							}
							byte[] textureData = part.Model.Atlas.AtlasTexture.EncodeToPNG();
							string imageId = this.GetIdForImage(part.Model);
							this.m_modelNameToTextureImageId.Add(part.Model.FileName, imageId);
							// The PNG goes beside the output file and an existing file is never
							// overwritten: the name advances from 'x-Tex.png' to 'x-Tex_2.png',
							// 'x-Tex_3.png' and so on until unused. init_from holds only that bare
							// file name, relative to the document's folder.
							string dir = Path.GetDirectoryName(this.m_fileName);
							string filePrefix = ColladaExporter.GetFileNamePrefixForImage(this.m_fileName);
							int fileIndex = 2;
							string imageFileName = filePrefix + ".png";
							string imageP = Path.Combine(dir, imageFileName);
							while (File.Exists(imageP))
							{
								imageFileName = filePrefix + "_" + (fileIndex++) + ".png";
								imageP = Path.Combine(dir, imageFileName);
							}

							FileStream imageFS = new FileStream(imageP, FileMode.Create);
							imageFS.Write(textureData, 0, textureData.Length);
							imageFS.Close();
							m_writer.WriteLine("\t<image id=\"{0}\" name=\"{0}\">", imageId);
							m_writer.WriteLine("\t\t<init_from>{0}</init_from>", imageFileName);
							m_writer.WriteLine("\t</image>");
						}
						// A yield follows each enqueued submodel or written image; parts without
						// an atlas continue to the next primitive without yielding.
						yield return null;
					}
				}
			}
		}
		m_writer.WriteLine("</library_images>");
    }

	/// <summary>
	/// Collects every color used by visible parts, walking submodels breadth-first with the color
	/// they inherit, and writes one effect per color key; then writes one material per (key,
	/// material type) pair plus a '-logo' twin. writtenIds maps each pair to the studio code used
	/// for the material's name, and visitedColorCode keeps effects unique.
	/// </summary>
	private void CreateMaterialLibrary()
	{
		m_writer.WriteLine("<library_effects>");

		HashSet<string> visitedColorCode = new HashSet<string>();
		Dictionary<KeyValuePair<string, string>, string> writtenIds = new Dictionary<KeyValuePair<string, string>, string>();

		List<KeyValuePair<LDrawModel, StudioColor>> waitingModelList = new List<KeyValuePair<LDrawModel, StudioColor>>();
		waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(m_ldrawFile.ActiveModel, null));
		while (waitingModelList.Count != 0)
		{
			KeyValuePair<LDrawModel, StudioColor> kvModel = waitingModelList[0];
			LDrawModel model = kvModel.Key;
			StudioColor parentColor = kvModel.Value;
			waitingModelList.RemoveAt(0);
            foreach (LDrawStep step in model.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        if (part.IsHided)
                        {
                            continue;
                        }
                        // User-level submodels pass down the parent's color unless there is none
                        // or it is itself inheriting, in which case the part's own color. They
                        // contribute no material of their own, hence the continue. Other rendered
                        // submodels are queued with their own color and still fall through, so
                        // that color is collected here too.
                        if (part.Model.IsUserLevelSubModel)
                        {
                            waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, (parentColor == null || parentColor.LDrawColorCode == (int)ColourCode.InheritingColor) ? part.LDrawColor : parentColor));
                            continue;
                        }
                        else if (part.Model.IsRenderedAsSubModel)
                        {
                            waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, part.LDrawColor));
                        }
                        // colors[0] is the part's effective color (inheriting resolves to the
                        // parent's color, else the LDraw code 0 color); later entries are the
                        // explicit colors of divided sub-parts, inheriting ones being covered by
                        // colors[0].
                        List<StudioColor> colors = new List<StudioColor>();
                        if (part.ColorCode == (int)ColourCode.InheritingColor)
                        {
                            colors.Add((parentColor != null && parentColor.LDrawColorCode != (int)ColourCode.InheritingColor)
                                ? parentColor
                                : this.GetDefaultPartColor());
                        }
                        else
                        {
                            colors.Add(part.LDrawColor);
                        }

                        if (part.Model.subPartsForDividingVertex != null)
                        {
                            foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
                            {
                                if (subPart.LDrawColor.ColorCode != (int)ColourCode.InheritingColor)
                                {
                                    colors.Add(subPart.LDrawColor);
                                }
                            }
                        }

                        for (int i = 0; i < colors.Count; i++)
                        {
                            StudioColor studioColor = colors[i];
                            string colorCodeStr = studioColor.ColorCode.ToString();
                            string colorCodeStrAll = colorCodeStr;
                            string imageId = null;
                            // A textured part's first color gets two effects: a plain one keyed by
                            // the code and a textured one keyed '<code>_<model id>' that
                            // references the atlas image. Example: code 4 on model id 'm' writes
                            // effect_id_4-fx and effect_id_4_m-fx, and materials material_id_4 and
                            // material_id_4_m, both named after code 4.
                            if (i == 0 && part.Model.Atlas != null)
                            {
                                string partModelName = GetIdForModel(part.Model);
                                imageId = GetIdForImage(partModelName);
                                colorCodeStrAll = colorCodeStrAll + "_" + partModelName;
                                if (!visitedColorCode.Contains(colorCodeStr))
                                {
                                    visitedColorCode.Add(colorCodeStr);
                                    this.WriteEffect(this.GetIdForEffect(colorCodeStr), studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha);
                                }
                                // The plain code is also registered with an empty type, so
                                // material_id_<code> exists for bindings that use the untextured
                                // color, such as sub-parts and logos.
                                KeyValuePair<string, string> kv = new KeyValuePair<string, string>(colorCodeStr, string.Empty);
                                if (!writtenIds.ContainsKey(kv))
                                {
                                    writtenIds.Add(kv, colorCodeStr);
                                }
                            }
                            if (!visitedColorCode.Contains(colorCodeStrAll))
                            {
                                visitedColorCode.Add(colorCodeStrAll);
                                this.WriteEffect(this.GetIdForEffect(colorCodeStrAll), studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2], studioColor.Alpha, imageId);
                            }
                            KeyValuePair<string, string> kv2 = new KeyValuePair<string, string>(colorCodeStrAll, string.Empty);
                            if (!writtenIds.ContainsKey(kv2))
                            {
                                writtenIds.Add(kv2, colorCodeStr);
                            }
                        }
                        // Parts without prebuilt mesh info take further colors from the per-vertex
                        // colors of their colored faces; parts with it take them from the JSON
                        // entries.
                        JsonData jsonColladaMeshInfo = GetColladaMeshInfo(this.PartNameForDictionary(part));
                        if (jsonColladaMeshInfo == null)
                        {
                            List<LDrawModel> submodels = new List<LDrawModel>();
                            submodels.Add(part.Model);
                            if (part.Model.subPartsForDividingVertex != null)
                            {
                                foreach (LDrawPart subPartRef in part.Model.subPartsForDividingVertex)
                                {
                                    submodels.Add(subPartRef.Model);
                                }
                            }
                            List<Color[]> meshForColoredFaceList = new List<Color[]>();
                            foreach (LDrawModel submodel in submodels)
                            {
                                if (submodel.MeshForColoredFace != null)
                                {
                                    meshForColoredFaceList.Add(submodel.MeshForColoredFace.colors);
                                }
                            }
                            for (int i = 0; i < meshForColoredFaceList.Count; i++)
                            {
                                Color[] faceColors = meshForColoredFaceList[i];
                                foreach (Color color in faceColors)
                                {
                                    // A vertex color matching an LDraw code is keyed by the studio
                                    // code for it; otherwise by its RGBA string, whose effect
                                    // keeps the vertex's own RGB values.
                                    int lDrawCode = ColorLibrary.Instance.GetLDrawCodeForColor(color);
                                    string studioColorCodeStr = lDrawCode < 0
                                                                ? this._GetStringForColor(color)
                                                                : ColorLibrary.Instance.GetStudioColorForLDrawCode(lDrawCode).ColorCode.ToString();
                                    if (!visitedColorCode.Contains(studioColorCodeStr))
                                    {
                                        visitedColorCode.Add(studioColorCodeStr);
                                        if (lDrawCode < 0)
                                        {
                                            this.WriteEffect(this.GetIdForEffect(color), color.r, color.g, color.b, color.a);
                                        }
                                        else
                                        {
                                            this.WriteEffect(this.GetIdForEffect(studioColorCodeStr), color.r, color.g, color.b, color.a);
                                        }
                                    }
                                    KeyValuePair<string, string> kv3 = new KeyValuePair<string, string>(studioColorCodeStr, string.Empty);
                                    if (!writtenIds.ContainsKey(kv3))
                                    {
                                        writtenIds.Add(kv3, studioColorCodeStr);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Each JSON entry lists a MaterialType and color codes. 'Base' becomes
                            // an empty type, so the material id stays plain; any other type, e.g.
                            // 'Slope', adds a separate material 'material_id_<code>-Slope'. A code
                            // of -1 stands for the part's own color, colors[0].
                            foreach (string key in jsonColladaMeshInfo.Keys)
                            {
                                JsonData info = jsonColladaMeshInfo[key];
                                string materials = info["MaterialType"].ToString();
                                if (materials.Equals(MaterialTypeBase))
                                {
                                    materials = string.Empty;
                                }
                                JsonData studioColors = info["Colors"];
                                for (int i = 0; i < studioColors.Count; i++)
                                {
                                    string studioColorCodeStr = studioColors[i].ToString();
                                    int studioColorCode = int.Parse(studioColorCodeStr);
                                    if (studioColorCode == -1)
                                    {
                                        studioColorCode = colors[0].ColorCode;
                                        studioColorCodeStr = studioColorCode.ToString();
                                    }
                                    StudioColor sc = ColorLibrary.Instance.GetStudioColor(studioColorCode);
                                    Color color = ColorLibrary.Instance.GetColorForLDrawCode(sc.LDrawColorCode);
                                    if (!visitedColorCode.Contains(studioColorCodeStr))
                                    {
                                        visitedColorCode.Add(studioColorCodeStr);
                                        this.WriteEffect(this.GetIdForEffect(studioColorCodeStr), color.r, color.g, color.b, color.a);
                                    }
                                    KeyValuePair<string, string> kv4 = new KeyValuePair<string, string>(studioColorCodeStr, materials);
                                    if (!writtenIds.ContainsKey(kv4))
                                    {
                                        writtenIds.Add(kv4, studioColorCodeStr);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        m_writer.WriteLine("</library_effects>");
        m_writer.WriteLine("<library_materials>");

		// Every collected (key, type) pair yields material_id_<key>[-<type>] pointing at the
		// effect of its key and named after the studio code stored as the value.
		foreach (KeyValuePair<KeyValuePair<string, string>, string> kv in writtenIds)
		{
			string colorCodeStr = kv.Key.Key;
			string materials = kv.Key.Value;
			string studioColorCodeStr = kv.Value;
			string id = GetIdForMaterial(colorCodeStr);
			if (!string.IsNullOrEmpty(materials))
			{
				id = id + "-" + materials;
			}
			string name = GetNameForMaterial(studioColorCodeStr);
			m_writer.WriteLine("\t<material id=\"{0}\" name=\"{1}\">", id, name);
			m_writer.WriteLine("\t\t<instance_effect url=\"#{0}\" />", GetIdForEffect(colorCodeStr));
			m_writer.WriteLine("\t\t<extra>");
			m_writer.WriteLine("\t\t\t<technique profile=\"eyesight\">");

			// Slope
			bool isSlope = materials.Equals(MaterialTypeSlope);
			// Slope materials get a rough-surface scale, 200 without a config, and unlike all
			// others no '-logo' twin.
			if (isSlope)
			{
				if (this.TELBEVEXConfig == null)
				{
					m_writer.WriteLine("\t\t\t\t<RoughSurface:Scale> 200 </RoughSurface:Scale>");
				}
				else
				{
					// Scale must not be 0
					m_writer.WriteLine("\t\t\t\t<RoughSurface:Scale>" + this.TELBEVEXConfig.SlopeBump + "</RoughSurface:Scale>");
				}
			}

			// Common settings
			if (this.TELBEVEXConfig != null)
			{
				// Rounding Edge
				if (this.TELBEVEXConfig.IsEnableRoundingEdge)
				{
					// This and every extra below need a renderer config; without one the technique
					// holds at most the slope scale.
					m_writer.WriteLine("\t\t\t\t<RoundingEdgeNormal:Size>" + this.TELBEVEXConfig.RoundingEdge + "</RoundingEdgeNormal:Size>");
				}

				// UV degradation
				if (this.TELBEVEXConfig.IsEnableUVDegradation)
				{
					// The roughness range is picked by the name prefix from GetNameForMaterial;
					// TRANS- and GLITTER- also get strength 0.1. Other prefixes, such as MILKY- or
					// none, get the ratio and noise values but no roughness range.
					m_writer.WriteLine("\t\t\t\t<UVDegradation:enable> true </UVDegradation:enable>");
					m_writer.WriteLine("\t\t\t\t<UVDegradation:MinColorRatio>" + this.TELBEVEXConfig.UV_MinColorRatio + " </UVDegradation:MinColorRatio>");
					m_writer.WriteLine("\t\t\t\t<UVDegradation:MaxColorRatio>" + this.TELBEVEXConfig.UV_MaxColorRatio + " </UVDegradation:MaxColorRatio>");
					if (name.StartsWith("SOLID-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Solid_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Solid_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("TRANS-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradation:Strength> 0.1 </UVDegradation:Strength>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Trans_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Trans_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("GLITTER-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradation:Strength> 0.1 </UVDegradation:Strength>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Glitter_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Glitter_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("CHROME-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Chrome_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Chrome_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("METAL-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Metal_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Metal_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("PEARL-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Pearl_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Pearl_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					else if (name.StartsWith("SPECKLE-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Speckle_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Speckle_Max_Roughness + " </UVDegradationMaxRoughness:value>");
                    }
                    else if (name.StartsWith("RUBBER-"))
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradationMinRoughness:value>" + this.TELBEVEXConfig.UV_Rubber_Min_Roughness + " </UVDegradationMinRoughness:value>");
						m_writer.WriteLine("\t\t\t\t<UVDegradationMaxRoughness:value>" + this.TELBEVEXConfig.UV_Rubber_Max_Roughness + " </UVDegradationMaxRoughness:value>");
					}
					m_writer.WriteLine("\t\t\t\t<UVDegradationNoiseStrength:value>" + this.TELBEVEXConfig.NoiseStrength + " </UVDegradationNoiseStrength:value>");
					m_writer.WriteLine("\t\t\t\t<UVDegradationNoise:Scale>" + this.TELBEVEXConfig.NoiseSize_Sacle + " </UVDegradationNoise:Scale>");
					m_writer.WriteLine("\t\t\t\t<UVDegradationNoise:Detail>" + this.TELBEVEXConfig.NoiseSize_Detail + " </UVDegradationNoise:Detail>");
				}

				// Scratch
				if (this.TELBEVEXConfig.IsEnableScratch)
				{
					// The scratch switches are independent; the big, small and dirt variants are
					// written even when the main scratch bump is off.
					m_writer.WriteLine("\t\t\t\t<ScratchBump:enable> true </ScratchBump:enable>");
					m_writer.WriteLine("\t\t\t\t<MinScratchStrength:value> " + this.TELBEVEXConfig.MinScratch + " </MinScratchStrength:value>");
					m_writer.WriteLine("\t\t\t\t<MaxScratchStrength:value> " + this.TELBEVEXConfig.MaxScratch + " </MaxScratchStrength:value>");
				}
				if (this.TELBEVEXConfig.IsEnableBigScratch)
				{
					m_writer.WriteLine("\t\t\t\t<BigScratch:enable> true </BigScratch:enable>");
				}
				if (this.TELBEVEXConfig.IsEnableSmallScratch)
				{
					m_writer.WriteLine("\t\t\t\t<SmallScratch:enable> true </SmallScratch:enable>");
				}
				if (this.TELBEVEXConfig.IsEnableScratchWithDirt)
				{
					m_writer.WriteLine("\t\t\t\t<ScratchWithDirt:enable> true </ScratchWithDirt:enable>");
				}

				// Speckle
				if (name.StartsWith("SPECKLE-"))
				{
					m_writer.WriteLine("\t\t\t\t<SpeckleNoise:Scale> " + this.TELBEVEXConfig.SpeckleNoiseSize + " </SpeckleNoise:Scale>");
				}
			}

            m_writer.WriteLine("\t\t\t</technique>");
			m_writer.WriteLine("\t\t</extra>");
			m_writer.WriteLine("\t</material>");
			// The '-logo' twin reuses the same effect but disables edge rounding;
			// WriteStudLogoNodes binds logo geometry to it. Milky and pearl names also get a
			// subsurface value, with 'MILKY-WHITE' addressed through a differently numbered shader
			// name.
			if (isSlope == false)
			{
				m_writer.WriteLine("\t<material id=\"{0}-logo\" name=\"{1}\">", id, name);
				m_writer.WriteLine("\t\t<instance_effect url=\"#{0}\" />", GetIdForEffect(colorCodeStr));
				m_writer.WriteLine("\t\t<extra>");
				m_writer.WriteLine("\t\t\t<technique profile=\"eyesight\">");
				m_writer.WriteLine("\t\t\t\t<RoundingEdgeNormal:enable> false </RoundingEdgeNormal:enable>");
				if (name.StartsWith("MILKY-"))
				{
					string shaderName = "PrincipledBSDF";
					if (name.Equals("MILKY-WHITE"))
					{
						shaderName += "1";
					}
					m_writer.WriteLine("\t\t\t\t<{0}:Subsurface> 0.25 </{0}:Subsurface>", shaderName);
				}
				else if (name.StartsWith("PEARL-"))
				{
					string shaderName = "PearlGroupPrincipledBSDF";
					m_writer.WriteLine("\t\t\t\t<{0}:Subsurface> 0.25 </{0}:Subsurface>", shaderName);
				}
				m_writer.WriteLine("\t\t\t</technique>");
				m_writer.WriteLine("\t\t</extra>");
				m_writer.WriteLine("\t</material>");
			}
		}
		m_writer.WriteLine("</library_materials>");
	}

	/// <summary>
	/// LDraw code 0 color, used wherever an inheriting part has no colored parent to inherit from.
	/// </summary>
	private StudioColor GetDefaultPartColor()
	{
		return ColorLibrary.Instance.GetStudioColorForLDrawCode(0);
	}

	/// <summary>
	/// Writes a phong effect whose diffuse is the given RGB and whose transparency value is the
	/// alpha, all other terms fixed. With an imageId a second profile_COMMON binds the image as
	/// emission texture through the StickerTexture sampler on texcoord 'UVMap', which
	/// WriteInnerNode maps to TEXCOORD set 0.
	/// </summary>
	private void WriteEffect(string id, float r, float g, float b, float a, string imageId = null)
	{
		m_writer.WriteLine("\t<effect id =\"{0}\">", id);
		m_writer.WriteLine("\t<profile_COMMON>");
		m_writer.WriteLine("\t\t<technique sid=\"common\">");
		m_writer.WriteLine("\t\t\t<phong>");
		m_writer.WriteLine("\t\t\t\t<emission><color sid=\"emission\"> 0 0 0 1</color></emission>");
		m_writer.WriteLine("\t\t\t\t<ambient><color sid=\"ambient\"> 0 0 0 1</color></ambient>");
		m_writer.WriteLine("\t\t\t\t<diffuse><color sid=\"diffuse\"> {0} {1} {2} 1 </color></diffuse>", r, g, b);
		m_writer.WriteLine("\t\t\t\t<specular><color sid=\"specular\"> 0.5 0.5 0.5 1 </color></specular>");
		m_writer.WriteLine("\t\t\t\t<shininess><float sid=\"shininess\"> 16 </float></shininess>");
		m_writer.WriteLine("\t\t\t\t<reflective><color sid=\"reflective\"> 0 0 0 1</color></reflective>");
		m_writer.WriteLine("\t\t\t\t<transparent><color sid=\"transparent\"> 0 0 0 1</color></transparent>");
		m_writer.WriteLine("\t\t\t\t<transparency><float sid=\"transparency\"> {0} </float></transparency>", a);
		m_writer.WriteLine("\t\t\t\t<index_of_refraction><float sid=\"index_of_refraction\"> 0 </float></index_of_refraction>");
		m_writer.WriteLine("\t\t\t</phong>");
		m_writer.WriteLine("\t\t</technique>");
		m_writer.WriteLine("\t</profile_COMMON>");
		if (string.IsNullOrEmpty(imageId) == false)
		{
			string surface = id + "-surface";
			m_writer.WriteLine("\t<profile_COMMON id=\"eyesight\">");
			// New Param
			m_writer.WriteLine("\t\t<newparam sid=\"" + surface + "\">");
			m_writer.WriteLine("\t\t\t<surface type=\"2D\">");
			m_writer.WriteLine("\t\t\t\t<init_from>" + imageId + "</init_from>");
			m_writer.WriteLine("\t\t\t</surface>");
			m_writer.WriteLine("\t\t</newparam>");
			m_writer.WriteLine("\t\t<newparam sid=\"StickerTexture\">");
			m_writer.WriteLine("\t\t\t<sampler2D>");
			m_writer.WriteLine("\t\t\t\t<source>" + surface + "</source>");
			m_writer.WriteLine("\t\t\t\t<minfilter>LINEAR_MIPMAP_LINEAR</minfilter>");
			m_writer.WriteLine("\t\t\t\t<magfilter>LINEAR</magfilter>");
			m_writer.WriteLine("\t\t\t\t<mipfilter>LINEAR_MIPMAP_LINEAR</mipfilter>");
			m_writer.WriteLine("\t\t\t\t<wrap_s>NONE</wrap_s>");
			m_writer.WriteLine("\t\t\t\t<wrap_t>NONE</wrap_t>");
			m_writer.WriteLine("\t\t\t</sampler2D>");
			m_writer.WriteLine("\t\t</newparam>");
			// Technique
			m_writer.WriteLine("\t\t<technique sid=\"common\">");
			m_writer.WriteLine("\t\t\t<phong>");
			m_writer.WriteLine("\t\t\t\t<emission>");
			m_writer.WriteLine("\t\t\t\t\t<texture texture=\"StickerTexture\" texcoord=\"UVMap\"/>");
			m_writer.WriteLine("\t\t\t\t</emission>");
			m_writer.WriteLine("\t\t\t</phong>");
			m_writer.WriteLine("\t\t\t</technique>");
			m_writer.WriteLine("\t\t</profile_COMMON>");
		}
		m_writer.WriteLine("\t</effect>");
	}

	/// <summary>
	/// Mesh-info table loaded once per process by the static constructor; it stays an empty
	/// JsonData when the file is missing or fails to parse, and then every lookup returns null and
	/// every part gets generated geometry.
	/// </summary>
	private static JsonData s_colladaMeshInfo = new JsonData();

	static ColladaExporter()
	{
		string metaFile = StudioPathInfoManager.ColladaMeshInfoFile;
		string meshDir = StudioPathInfoManager.ColladaMeshDirectory;
		if (File.Exists(metaFile))
		{
			try
			{
				JsonData metaInfo = JsonMapper.ToObject(File.ReadAllText(metaFile));
				s_colladaMeshInfo = metaInfo;
			}
			catch { }
		}
	}

	/// <summary>
	/// Coroutine writing one geometry per distinct visible part: it waits until render models
	/// finish loading, writes the logo fragment first when logos are on, then walks the tree
	/// breadth-first, enqueueing rendered submodels and writing each part from its mesh or by
	/// merging prebuilt fragments. Parts with empty output are recorded for WriteInnerNode.
	/// </summary>
	private IEnumerator CreateGeometryLibrary()
	{
		// wait until model is loaded //
		while (PovHelper.IsModelLoadingForRender())
		{
			yield return null;
		}

		// Meshes //
		m_writer.WriteLine("<library_geometries>");

		// Part names already handled; the first occurrence of a name decides whether it is written
		// or enqueued.
		HashSet<string> visitedModelName = new HashSet<string>();
		List<LDrawModel> waitingModelList = new List<LDrawModel>();
		waitingModelList.Add(m_ldrawFile.ActiveModel);
		string logo;
		// The logo fragment is copied verbatim at the start of the library so the logo geometry
		// that WriteStudLogoNodes instances is present; without the file none is written.
		if (IsShowLogoOnStud() && ColladaExporter.GetColladaMesh(StudLogoName, out logo))
		{
			m_writer.WriteLine(logo);
		}
		while (waitingModelList.Count != 0)
		{
			LDrawModel model = waitingModelList[0];
			waitingModelList.RemoveAt(0);
            foreach (LDrawStep step in model.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        // Progress advances for every non-submodel instance, including hidden and
                        // repeated ones, before those are skipped.
                        if (part.Model == null || !part.Model.IsRenderedAsSubModel)
                        {
                            this.ProgressNum++;
                        }
                        if (part.IsHided)
                        {
                            continue;
                        }
                        string modelName = this.PartNameForDictionary(part);
                        if (visitedModelName.Contains(modelName))
                        {
                            continue;
                        }
                        visitedModelName.Add(modelName);
                        if (part.Model.IsRenderedAsSubModel)
                        {
                            waitingModelList.Add(part.Model);
                        }
                        else
                        {
                            if (m_partsDict.ContainsKey(modelName))
                            {
                                continue;
                            }
                            m_partsDict[modelName] = part.Model;

                            JsonData jsonColladaMeshInfo = GetColladaMeshInfo(modelName);
                            if (jsonColladaMeshInfo == null)
                            {
                                bool hasContent = WriteGeometry(part.Model);
                                if (!hasContent)
                                {
                                    m_emptyPartsModelName.Add(modelName);
                                }
                            }
                            else
                            {
                                // The merged geometry is renamed 'Part-<model id>', the id
                                // WriteInnerNode instances; an empty merge is recorded like an
                                // empty mesh.
                                XmlDocument mergedXml = MergeColladaMeshXmls(this.GetIdForModel(part.Model), jsonColladaMeshInfo);
                                string mergedString = (mergedXml != null) ? mergedXml.OuterXml : string.Empty;
                                if (!string.IsNullOrEmpty(mergedString))
                                {
                                    m_writer.WriteLine(mergedString);
                                }
                                else
                                {
                                    m_emptyPartsModelName.Add(modelName); // fall back if empty
                                }
                            }
                        }
                        yield return null;
                    }
                }
            }
        }

        m_writer.WriteLine("</library_geometries>");
    }

    /// <summary>
    /// Combines the prebuilt fragments named by the mesh-info keys into one geometry. The first
    /// fragment's document is kept as the container; position and normal float arrays are
    /// concatenated, indices of later fragments are shifted past earlier vertices, and triangle
    /// lists are regrouped by material symbol and rebuilt at the end.
    /// </summary>
    private XmlDocument MergeColladaMeshXmls(string modelName, JsonData colladaMeshInfo)
    {
        XmlDocument xmlDoc = null;
        XmlNode meshNode = null;
        XmlElement positionAccessorContent = null;
        XmlElement positionTriangles = null;
        XmlElement normalAccessorContent = null;
        XmlElement normalTriangles = null;

        string verticesIdPrefix = string.Empty;
        string normalIdPrefix = string.Empty;

        string posData = string.Empty;
        string normalData = string.Empty;

        Dictionary<string, string> prepareTrianglesBody = new Dictionary<string, string>();
        Dictionary<string, int> prepareCounts = new Dictionary<string, int>();
        int totalCount = 0; // count for vertices and normals, count / 3 triangles count

        foreach (string key in colladaMeshInfo.Keys)
        {
            string body;
            ColladaExporter.GetColladaMesh(key, out body);
            // A fragment whose file text is blank is skipped together with its triangle lists.
            if (String.IsNullOrEmpty(body.Trim()))
            {
                continue;
            }
            XmlDocument curDoc = new XmlDocument();
            curDoc.LoadXml(body);

            // geometry //
            XmlElement curGeometry = curDoc.SelectSingleNode("geometry") as XmlElement;
            // -- id // the schema of id is uncertain.
            string curGeomId = curGeometry.GetAttribute("id");
            // mesh //
            XmlNode curMesh = curGeometry.SelectSingleNode("mesh");
            // -- source 1: vertice
            XmlNode verticeNode = curMesh.SelectSingleNode("source[@id = \"" + GetIdForPositions(curGeomId) + "\"]");
            XmlElement verticeArray = verticeNode.SelectSingleNode("float_array") as XmlElement;
            XmlElement verticeAccessorContent = verticeNode.SelectSingleNode("technique_common").SelectSingleNode("accessor") as XmlElement;
            // -- source 2: normal
            XmlNode normalNode = curMesh.SelectSingleNode("source[@id = \"" + GetIdForNormals(curGeomId) + "\"]");
            XmlElement normalArray = normalNode.SelectSingleNode("float_array") as XmlElement;
            XmlElement normalAccessor = normalNode.SelectSingleNode("technique_common").SelectSingleNode("accessor") as XmlElement;
            // -- material
            JsonData colladaMeshPartInfo = colladaMeshInfo[key];
            string studioColorCodeStr = colladaMeshPartInfo["MaterialType"].ToString();
            // -- styles
            XmlNodeList trianglesList = curMesh.SelectNodes("triangles");
            foreach (var trNode in trianglesList)
            {
                XmlElement triangles = trNode as XmlElement;
                string materialStr = triangles.GetAttribute("material");
                // Color symbols gain the entry's material type unless it is 'Base' ('sym_4'
                // becomes 'sym_4_Slope'); any other material name is replaced by the type itself.
                // WriteInnerNode builds its bind_material symbols by the same rule.
                if (materialStr.StartsWith("sym_")) // material is actually a color
                {
                    if (!studioColorCodeStr.Equals(ColladaExporter.MaterialTypeBase))
                    {
                        materialStr += "_" + studioColorCodeStr;
                    }
                }
                else // it's a material, like Bump?
                {
                    materialStr = studioColorCodeStr;
                }

                // The first fragment with triangles becomes the output document and its sources
                // keep their ids; later fragments contribute only their arrays and index lists.
                if (xmlDoc == null)
                {
                    xmlDoc = curDoc;
                    meshNode = curMesh;
                    positionAccessorContent = verticeArray;
                    positionTriangles = verticeAccessorContent;
                    normalAccessorContent = normalArray;
                    normalTriangles = normalAccessor;
                    verticesIdPrefix = GetIdForVertices(curGeomId);
                    normalIdPrefix = GetIdForNormals(curGeomId);

                    string outputGeomId = GetIdForGeometry(modelName);
                    curGeometry.SetAttribute("id", outputGeomId);
                    curGeometry.SetAttribute("name", outputGeomId);
                }
                // source 1
                posData += '\t' + verticeArray.InnerText;
                // source 2
                normalData += '\t' + normalArray.InnerText;
                // triangles
                int prevCount = totalCount;
                // The float_array count is a float count, so prevCount / 3 is the number of
                // vertices merged so far. Example: a first fragment with count 24 (8 vertices)
                // turns index 0 of the next fragment into 8 and index 5 into 13.
                totalCount += int.Parse(verticeArray.GetAttribute("count"));

                XmlNode pNode = triangles.SelectSingleNode("p");
                string pData = pNode.InnerText;
                string[] triIndexes = pData.Split(' ');
                if (prevCount > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach(var tIndex in triIndexes)
                    {
                        int tI = 0;
                        if (int.TryParse(tIndex, out tI))
                        {
                            sb.Append(((prevCount / 3 + tI).ToString()) + " ");
                        }
                    }
                    pData = sb.ToString();
                }
                // Lists sharing a symbol across fragments are appended into one group, and their
                // index counts summed.
                if (prepareTrianglesBody.ContainsKey(materialStr))
                {
                    prepareTrianglesBody[materialStr] += pData;
                    prepareCounts[materialStr] += triIndexes.Length;
                }
                else
                {
                    prepareTrianglesBody[materialStr] = pData;
                    prepareCounts[materialStr] = triIndexes.Length;
                }
            }
        }

        // vertice
        positionAccessorContent.SetAttribute("count", totalCount.ToString());
        positionAccessorContent.InnerText = posData;
        // The float_array element receives the total float count and the accessor the vertex count
        // (total / 3): fragments of 24 and 36 floats give 60 and 20.
        positionTriangles.SetAttribute("count", (totalCount / 3).ToString());
        // normal
        normalAccessorContent.SetAttribute("count", totalCount.ToString());
        normalAccessorContent.InnerText = normalData;
        normalTriangles.SetAttribute("count", (totalCount / 3).ToString());

        // remove triangles node
        XmlNodeList originalTrianglesNodeList = meshNode.SelectNodes("triangles");
        // The original triangle lists are removed so only the regrouped ones remain; each rebuilt
        // list reads the first fragment's vertex and normal sources at offset 0, with count =
        // collected indices / 3.
        foreach (XmlNode node in originalTrianglesNodeList)
        {
            meshNode.RemoveChild(node);
        }

        // merged triangles
        foreach (KeyValuePair<string, string> kv in prepareTrianglesBody)
        {
            string materialStr = kv.Key;
            string triOutput = kv.Value;
            var trianglesNode = xmlDoc.CreateElement("triangles");
            trianglesNode.SetAttribute("material", materialStr);
            trianglesNode.SetAttribute("count", (prepareCounts[materialStr] / 3).ToString());

            var verticesInput = xmlDoc.CreateElement("input");
            verticesInput.SetAttribute("semantic", "VERTEX");
            verticesInput.SetAttribute("source", ("#" + verticesIdPrefix));
            verticesInput.SetAttribute("offset", "0");
            trianglesNode.AppendChild(verticesInput);

            var normalsInput = xmlDoc.CreateElement("input");
            normalsInput.SetAttribute("semantic", "NORMAL");
            normalsInput.SetAttribute("source", ("#" + normalIdPrefix));
            normalsInput.SetAttribute("offset", "0");
            trianglesNode.AppendChild(normalsInput);

            var pNode = xmlDoc.CreateElement("p");
            pNode.InnerText = triOutput;
            trianglesNode.AppendChild(pNode);

            meshNode.AppendChild(trianglesNode);
        }

        return xmlDoc;
    }

    /// <summary>
    /// One triangle group awaiting output: indices local to its chunk, the offset where that chunk
    /// starts in the shared arrays, its material symbol and the source ids its inputs reference.
    /// Groups are collected first because all sources must be written before any triangles.
    /// </summary>
    private struct CollectedTriangles
    {
        public int offset;
        public List<int> triangles;
        public string materialSymbol;
        public string sourceNameForVertices;
        public string sourceNameForNormals;
        public CollectedTriangles(int offset, List<int> triangles, string materialSymbol, string sourceNameForVertices, string sourceNameForNormals)
        {
            this.offset = offset;
            this.triangles = triangles;
            this.materialSymbol = materialSymbol;
            this.sourceNameForVertices = sourceNameForVertices;
            this.sourceNameForNormals = sourceNameForNormals;
        }
    }

    // returns whether it has normal content
    private bool WriteGeometry(LDrawModel model)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        string sourceIdPrefix = this.GetIdForGeometry(model);
        List<CollectedTriangles> collectedTrianglesList = new List<CollectedTriangles>();
        // Collection may swap the model for its render copy; the returned copy is what the UV
        // check and ids below use.
        model = this.CollectVectorsAndWriteTriangles(model, ref vertices, ref normals,
                                                     Matrix4x4.identity, sourceIdPrefix, (int)ColourCode.InheritingColor, ref collectedTrianglesList);
        // A part with no face geometry at any level writes nothing and returns false, which
        // CreateGeometryLibrary records so no node instances it.
        if (vertices.Count == 0)
        {
            return false;
        }

        string data_source_name = this.GetIdForGeometry(model);
        m_writer.WriteLine("\t<geometry id=\"{0}\" name=\"{1}\">", data_source_name, data_source_name);
        m_writer.WriteLine("\t\t<mesh>");
        this._WriteGeometrySource(this.GetIdForPositions(model), ref vertices);
        this._WriteGeometrySource(this.GetIdForNormals(model), ref normals);

        string uvMapSource = null; 
        // UVs come from the model's uv2 channel and are written only when the model has an atlas;
        // every triangle group then gets a TEXCOORD input indexed like its vertices.
        if (model.Atlas != null && model.meshForFace != null && model.meshForFace.uv2 != null)
        {            
            var uv2s = new List<Vector2>(model.meshForFace.uv2);
            uvMapSource = this.GetIdForUVMap(model);
            this._WriteGeometrySourceForUV(uvMapSource, ref uv2s);
        }
        this._WriteGeometryVertices(GetIdForVertices(model), this.GetIdForPositions(model));
        for (int j = 0; j < collectedTrianglesList.Count; j++)
        {
            var ct = collectedTrianglesList[j];
            this._WriteGeometryTriangles(ct.offset, ct.triangles, ct.materialSymbol, ct.sourceNameForVertices, ct.sourceNameForNormals, uvMapSource);
        }

        m_writer.WriteLine("\t\t</mesh>");
        m_writer.WriteLine("\t</geometry>");

        return true;
    }



    /// <summary>
    /// Writes a float_array of x y z triples and an accessor with stride 3: the array count is 3
    /// per vector and the accessor count 1 per vector, so 10 vectors give 30 and 10.
    /// </summary>
    private void _WriteGeometrySource(string id, ref List<Vector3> vectors)
    {
        m_writer.WriteLine("\t\t\t<source id=\"{0}\" name=\"{1}\">", id, id);
        string arrayid = id + "-array";
        m_writer.WriteLine("\t\t\t\t<float_array id=\"{0}\" count=\"{1}\">", arrayid, vectors.Count * 3);
        m_writer.Write("\t\t\t\t\t");
        for (int i = 0; i < vectors.Count; i++)
        {
            m_writer.Write(vectors[i].x + " " + vectors[i].y + " " + vectors[i].z + " ");
        }
        m_writer.WriteLine("\n\t\t\t\t</float_array>");
        m_writer.WriteLine("\t\t\t\t<technique_common>");
        m_writer.WriteLine("\t\t\t\t\t<accessor count=\"{0}\" source=\"{1}\" stride=\"3\">", vectors.Count, "#" + arrayid);
        m_writer.WriteLine("\t\t\t\t\t\t<param name=\"X\" type=\"float\" /><param name=\"Y\" type=\"float\" /><param name=\"Z\" type=\"float\" />");
        m_writer.WriteLine("\t\t\t\t\t</accessor>");
        m_writer.WriteLine("\t\t\t\t</technique_common>");
        m_writer.WriteLine("\t\t\t</source>");
    }

    /// <summary>
    /// Same layout for two-component S T coordinates, stride 2: 10 vectors give counts 20 and 10.
    /// </summary>
    private void _WriteGeometrySourceForUV(string id, ref List<Vector2> vectors)
    {
        m_writer.WriteLine("\t\t\t<source id=\"{0}\" name=\"{1}\">", id, id);
        string arrayid = id + "-array";
        m_writer.WriteLine("\t\t\t\t<float_array id=\"{0}\" count=\"{1}\">", arrayid, vectors.Count * 2);
        m_writer.Write("\t\t\t\t\t");
        for (int i = 0; i < vectors.Count; i++)
        {
            m_writer.Write(vectors[i].x + " " + vectors[i].y + " ");
        }
        m_writer.WriteLine("\n\t\t\t\t</float_array>");
        m_writer.WriteLine("\t\t\t\t<technique_common>");
        m_writer.WriteLine("\t\t\t\t\t<accessor count=\"{0}\" source=\"{1}\" stride=\"2\">", vectors.Count, "#" + arrayid);
        m_writer.WriteLine("\t\t\t\t\t\t<param name=\"S\" type=\"float\" /><param name=\"T\" type=\"float\" />");
        m_writer.WriteLine("\t\t\t\t\t</accessor>");
        m_writer.WriteLine("\t\t\t\t</technique_common>");
        m_writer.WriteLine("\t\t\t</source>");
    }

    private void _WriteGeometryVertices(string id, string sourceId)
    {
        m_writer.WriteLine("\t\t\t<vertices id=\"{0}\">", id);
        m_writer.WriteLine("\t\t\t\t<input semantic=\"POSITION\" source=\"#{0}\" />", sourceId);
        m_writer.WriteLine("\t\t\t</vertices>");
    }

    /// <summary>
    /// Indices are written with the chunk's offset added; one index serves the position, normal and
    /// optional texcoord inputs (all at offset 0), so the normal list must parallel the vertex
    /// list. With IsForEyeSight, triangle (0, 1, 2) at offset 10 is written as '12 11 10'.
    /// </summary>
    private void _WriteGeometryTriangles(int offset, List<int> triangles, string materialSymbol, string sourceVertices, string sourceNormals, string sourceUVMap = null)
    {
        m_writer.WriteLine("\t\t\t<triangles count=\"{0}\" material=\"{1}\">", (triangles.Count / 3).ToString(), materialSymbol);
        m_writer.WriteLine("\t\t\t\t<input semantic=\"VERTEX\" source=\"#{0}\" offset=\"0\" />", sourceVertices);
        m_writer.WriteLine("\t\t\t\t<input semantic=\"NORMAL\" source=\"#{0}\" offset=\"0\" />", sourceNormals);
        if (!string.IsNullOrEmpty(sourceUVMap))
        {
            m_writer.WriteLine("\t\t\t\t<input semantic=\"TEXCOORD\" source=\"#{0}\" offset=\"0\" />", sourceUVMap);
        } 
        m_writer.WriteLine("\t\t\t\t<p>");
        m_writer.Write("\t\t\t\t\t");
        int triangleUnit = triangles.Count / 3;
        for (int i = 0; i < triangleUnit; i++)
        {
            // inverse winding for eyesight
            if (this.IsForEyeSight)
            {
                m_writer.Write(triangles[i * 3 + 2] + offset + " ");
                m_writer.Write(triangles[i * 3 + 1] + offset + " ");
                m_writer.Write(triangles[i * 3] + offset + " ");
            }
            else
            {
                m_writer.Write(triangles[i * 3] + offset + " ");
                m_writer.Write(triangles[i * 3 + 1] + offset + " ");
                m_writer.Write(triangles[i * 3 + 2] + offset + " ");
            }
        }
        m_writer.WriteLine("\n\t\t\t\t</p>");
        m_writer.WriteLine("\t\t\t</triangles>");
    }

    /// <summary>
    /// Appends a model's face geometry to the shared vertex and normal lists and queues its
    /// triangle groups, then recurses into divided sub-parts. vertices and normals grow together in
    /// every branch, so one index addresses both. The groups themselves are written later by
    /// _WriteGeometryTriangles.
    /// </summary>
    private LDrawModel CollectVectorsAndWriteTriangles(LDrawModel model, ref List<Vector3> vertices,
                                                        ref List<Vector3> normals,
                                          Matrix4x4 matrix, string sourceIdPrefix, int colorCode, ref List<CollectedTriangles> collectedTrianglesList)
    {
        model = this.GetPartModelForRender(model);

        // Normals use the matrix with its translation column zeroed, so they are rotated and
        // scaled but not moved.
        Matrix4x4 rotateMatrix = matrix;
        rotateMatrix[0, 3] = 0;
        rotateMatrix[1, 3] = 0;
        rotateMatrix[2, 3] = 0;

        // Mesh indices are local, so each group remembers where its vertices start: with 120
        // vertices already collected, local index 0 stands for 120.
        int offset = vertices.Count;

        int[] triangles = null;
        Vector3[] data_vertices = null;
        Vector3[] data_normals = null;
        if (model.MeshForFace != null)
        {
            data_vertices = model.MeshForFace.vertices;
            data_normals = model.MeshForFace.normals;
            triangles = model.MeshForFace.triangles;
        }
        if (data_vertices != null)
        {
            // Identity transforms copy the arrays as they are; otherwise each vertex is
            // transformed as a point with w = 1.
            if (matrix.Equals(Matrix4x4.identity))
            {
                vertices.AddRange(data_vertices);
                normals.AddRange(data_normals);
            }
            else
            {
                foreach (Vector3 v in data_vertices)
                {
                    Vector4 v4 = v;
                    v4.w = 1;
                    vertices.Add((Vector3)(matrix * v4));
                }
                foreach (Vector3 v in data_normals)
                {
                    Vector4 v4 = v;
                    v4.w = 1;
                    normals.Add((Vector3)(rotateMatrix * v4));
                }
            }
            
            // Uncolored face geometry uses the 'Base' symbol, bound to the part's own color; an
            // explicit color gives 'sym_<studio code>'.
            string materialSymbol = MaterialTypeBase;
            if (colorCode != (int)ColourCode.InheritingColor)
            {
                string studioColorCodeStr = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).ColorCode.ToString();
                materialSymbol = this.GetSymbol(studioColorCodeStr);
            }
            // ToList copies the indices, so the group holds its own list rather than the mesh
            // array.
            collectedTrianglesList.Add(new CollectedTriangles(offset, triangles.ToList(), materialSymbol, this.GetIdForVertices(sourceIdPrefix), this.GetIdForNormals(sourceIdPrefix)));
        }

        triangles = null;
        data_normals = null;
        data_vertices = null;
        Color[] data_colors = null;
        if (model.MeshForColoredFace != null)
        {
            data_vertices = model.MeshForColoredFace.vertices;
            data_normals = model.MeshForColoredFace.normals;
            triangles = model.MeshForColoredFace.triangles;
            data_colors = model.MeshForColoredFace.colors;
        }

        if (data_vertices != null)
        {
            Color[] colors = data_colors;
            Vector3[] toPutartices = data_vertices;
            Vector3[] toPutnormals = data_normals;

            // deal color chunk
            Dictionary<Color, List<int>> colorToOriginalVertexIndexes = new Dictionary<Color, List<int>>();
            for (int j = 0; j < triangles.Length / 3; j++)
            {
                int vIndex1 = triangles[j * 3];
                int vIndex2 = triangles[j * 3 + 1];
                int vIndex3 = triangles[j * 3 + 2];
                Color color = colors[vIndex1];
                List<int> buffer;
                if (!colorToOriginalVertexIndexes.TryGetValue(color, out buffer))
                {
                    buffer = new List<int>();
                    colorToOriginalVertexIndexes[color] = buffer;
                }
                buffer.Add(vIndex1);
                buffer.Add(vIndex2);
                buffer.Add(vIndex3);
            }

            foreach (var kv in colorToOriginalVertexIndexes)
            {
                Color color = kv.Key;
                List<int> ovis = kv.Value;

                // Each color group gets its own compact copy of the vertices it uses, renumbered
                // from 0 in first-use order. Example: triangles (0,1,2),(2,3,0) of one color give
                // local indices 0 1 2 2 3 0 over four copied vertices. A vertex used by two colors
                // is copied into both groups.
                Dictionary<int, int> modifiedVertexIndexMap = new Dictionary<int, int>();
                int offsetNewIndex = 0;
                List<Vector3> newVertices = new List<Vector3>();
                List<Vector3> newNormals = new List<Vector3>();
                List<int> trianglesListNew = new List<int>();

                offset = vertices.Count;
                foreach (int ovi in ovis)
                {
                    int newIndex;
                    if (!modifiedVertexIndexMap.TryGetValue(ovi, out newIndex))
                    {
                        newIndex = offsetNewIndex;
                        modifiedVertexIndexMap[ovi] = offsetNewIndex;
                        ++offsetNewIndex;

                        // not added, add it
                        if (matrix.Equals(Matrix4x4.identity))
                        {
                            newVertices.Add(toPutartices[ovi]);
                            newNormals.Add(toPutnormals[ovi]);
                        }
                        else
                        {
                            Vector4 v4 = toPutartices[ovi];
                            v4.w = 1;
                            newVertices.Add((Vector3)(matrix * v4));
                            Vector4 vn4 = toPutnormals[ovi];
                            vn4.w = 1;
                            newNormals.Add((Vector3)(rotateMatrix * vn4));
                        }
                    }
                    trianglesListNew.Add(newIndex);
                }

                // The group's offset was taken before this append, so local index 0 maps to its
                // first copied vertex.
                vertices.AddRange(newVertices);
                normals.AddRange(newNormals);

                string materialSymbol = string.Empty;
                int ldrawCode = ColorLibrary.Instance.GetLDrawCodeForColor(color);

                if (ldrawCode < 0)
                {
                    materialSymbol = GetSymbol(color);
                }
                else
                {
                    string studioColorCodeStr = ColorLibrary.Instance.GetStudioColorForLDrawCode(ldrawCode).ColorCode.ToString();
                    materialSymbol = GetSymbol(studioColorCodeStr);
                }

                collectedTrianglesList.Add(new CollectedTriangles(offset, trianglesListNew, materialSymbol, this.GetIdForVertices(sourceIdPrefix), this.GetIdForNormals(sourceIdPrefix)));
            }
        }

        // Each divided sub-part is collected with its own transform and color code, and the render
        // model actually used is stored back on the sub-part.
        if (model.subPartsForDividingVertex != null)
        {
            foreach (LDrawPart part in model.subPartsForDividingVertex)
            {
                part.Model = this.CollectVectorsAndWriteTriangles(part.Model, ref vertices, ref normals, part.TransformMatrix, sourceIdPrefix, part.ColorCode, ref collectedTrianglesList);
            }
        }
        return model;
    }

    private string GetDictKey(LDrawModel model)
    {
        string modelName = model.FileName.ToLower().Replace("\\", "/").Trim(); // ".../parts/4342.dat"
        modelName = LDrawPathLibrary.extractFileNameFromPath(modelName);
        return modelName;
    }

    /// <summary>
    /// Below DIRECT library mode, a separate render copy of each part is built once and cached in
    /// m_modelForRender by lowercase file name; in DIRECT mode or above the original model is used
    /// as it is.
    /// </summary>
    private LDrawModel GetPartModelForRender(LDrawModel orig)
    {
        if (LDrawPathLibrary.Instance.LibraryMode >= ModelLibrary.eLDrawLibraryMode.DIRECT)
        {
            return orig;
        }

        string modelName = GetDictKey(orig);
        LDrawModel modelForMerge;
        if (m_modelForRender.TryGetValue(modelName, out modelForMerge))
        {
            return modelForMerge;
        }

        modelForMerge = CreatePartModelForRender(orig);
        m_modelForRender[modelName] = modelForMerge;
        return modelForMerge;
    }

    /// <summary>
    /// '_divided' models and custom IO models are used as they are. Any other model is reloaded as
    /// a fresh copy, given a copy of the face mesh when it is a generated model, has its sub-parts
    /// swapped for render replacements, and is re-optimized with forced smoothing.
    /// </summary>
    private LDrawModel CreatePartModelForRender(LDrawModel original)
    {
        LDrawModel model;
        if (original.FileName.EndsWith("_divided")
            || original.IsCustomModelInIO)
        {
            model = original;
        }
        else
        {
            model = ModelLibrary.Instance.getModelForFileNameReload(original.FileName, false);
            if (original.IsModelForGeneratedMesh || original.IsModelForGeneratedString)
            {
                model.meshForFace = UnityEngine.Object.Instantiate(original.meshForFace);
            }
            ReplacePartModelForRender(model);
            ResetOptimize(model);
            model.optimize(typeFor3D: false);
        }

        return model;
    }

    /// <summary>
    /// Recursively replaces every visible sub-part's model with the one PovHelper supplies for that
    /// part name.
    /// </summary>
    private void ReplacePartModelForRender(LDrawModel model)
    {
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPrimitive subPrim in step.SubPrimitives)
            {
                if (subPrim.IsHided) {
                    continue;
                }
                if (subPrim is LDrawPart)
                {
                    LDrawPart part = (subPrim as LDrawPart);
                    LDrawModel modelNew = PovHelper.getModelToDraw_ForReplace(part.PartName);
                    part.Model = modelNew;
                    ReplacePartModelForRender(modelNew);
                }
            }
        }
    }

    /// <summary>
    /// Marks the model and its visible sub-models for a fresh optimize with forced smoothing. A
    /// model already in that state returns at once, which stops repeated visits to shared
    /// sub-models.
    /// </summary>
    private void ResetOptimize(LDrawModel model)
    {
        if (model.isOptimized == false && model.forcedMeshSmooth == true)
        {
            return;
        }
        model.isOptimized = false;
        model.forcedMeshSmooth = true;
        foreach (LDrawStep step in model.Steps)
        {
            foreach (LDrawPrimitive subPrim in step.SubPrimitives)
            {
                if (subPrim.IsHided) {
                    continue;
                }
                if (subPrim is LDrawPart)
                {
                    LDrawPart part = (subPrim as LDrawPart);
                    ResetOptimize(part.Model);
                }
            }
        }
    }

    /// <summary>
    /// Gathers every (model, color) needing its own node by a breadth-first walk, then writes the
    /// nodes in reverse discovery order so children are defined before the parents that instance
    /// them. User-level submodels are keyed with the inheriting code, giving one node whatever
    /// their color; other rendered submodels get one node per color.
    /// </summary>
    private void CreateNodeLibrary(TELBEVEXCameraInfo cameraInfo = null)
    {
        m_writer.WriteLine("<library_nodes>");

        HashSet<KeyValuePair<LDrawModel, int>> visitedPairName = new HashSet<KeyValuePair<LDrawModel, int>>();

        List<KeyValuePair<LDrawModel, StudioColor>> waitingModelList0 = new List<KeyValuePair<LDrawModel, StudioColor>>();
        waitingModelList0.Add(new KeyValuePair<LDrawModel, StudioColor>(m_ldrawFile.ActiveModel, null));
        List<KeyValuePair<LDrawModel, StudioColor>> waitingModelList = new List<KeyValuePair<LDrawModel, StudioColor>>();
        while (waitingModelList0.Count != 0)
        {
            KeyValuePair<LDrawModel, StudioColor> kvModel = waitingModelList0[0];
            LDrawModel model = kvModel.Key;
            waitingModelList0.RemoveAt(0);
            waitingModelList.Add(kvModel);
            foreach (LDrawStep step in model.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        if (part.IsHided)
                        {
                            continue;
                        }
                        KeyValuePair<LDrawModel, int> kv = new KeyValuePair<LDrawModel, int>(part.Model, part.Model.IsUserLevelSubModel ? (int)ColourCode.InheritingColor : part.ColorCode);
                        // A pair is enqueued only the first time it is seen and only for rendered
                        // submodels; plain parts are just recorded and become inner nodes of their
                        // parent.
                        if (part.Model.IsRenderedAsSubModel && !visitedPairName.Contains(kv))
                        {
                            waitingModelList0.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, part.LDrawColor));
                        }
                        visitedPairName.Add(kv);
                    }
                }
            }
        }

        // Animation flags apply only with a config whose IsAnim is set; otherwise both stay off.
        bool isForAnim = false;
        bool angleAnim = false;
        if (this.TELBEVEXConfig != null && this.TELBEVEXConfig.IsAnim)
        {
            isForAnim = this.TELBEVEXConfig.Anim_IsShowBuildingSeq;
            angleAnim = this.TELBEVEXConfig.Anim_IsShowRotation;
        }

        foreach (KeyValuePair<LDrawModel, StudioColor> kvModel in waitingModelList.Reverse<KeyValuePair<LDrawModel, StudioColor>>())
        {
            LDrawModel model = kvModel.Key;
            StudioColor modelColor = kvModel.Value;

            int innerNodeIndex = 0;
            string nodeId = this.GetIdForNode(model, modelColor);
            m_writer.WriteLine("\t<node id=\"{0}\">", nodeId);

            bool isTopModel = model == m_ldrawFile.ActiveModel;
            // For rotation animation the top node gets translate, rotateY, translate back, so it
            // turns about a pivot: where the camera's view ray meets the plane through the model's
            // bounds center facing the camera, or the origin if the ray misses.
            // _CreateAnimationRotation targets the rotateY sid.
            if (isTopModel && angleAnim)
            {
                Vector3 centerPoint = Vector3.zero;
                if (cameraInfo == null)
                {
                    Camera camera = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.GetComponent<Camera>();
                    cameraInfo = new TELBEVEXCameraInfo(camera);
                }
                Vector3 cameraForward = cameraInfo.rotation * Vector3.forward;
                Plane cameraPlane = new Plane(cameraForward, model.Bounds.center);
                Ray cameraRay = new Ray(cameraInfo.position, cameraForward);
                float cameraRayDist;
                if (cameraPlane.Raycast(cameraRay, out cameraRayDist))
                {
                    Vector3 pointNew = cameraInfo.position + cameraForward * cameraRayDist;
                    centerPoint = pointNew;
                }
                m_writer.WriteLine("\t\t<translate sid=\"trans-revert\">{0}</translate>", Vector3ToString(centerPoint));
                m_writer.WriteLine("\t\t<rotate sid=\"rotateY\">0 1 0 0</rotate>");
                m_writer.WriteLine("\t\t<translate sid=\"trans\">{0}</translate>", Vector3ToString(-centerPoint));
            }

            for (int i = 0; i < model.Steps.Count; i++)
            {
                LDrawStep step = model.Steps[i];

                string prefix = string.Empty;
                // For building-sequence animation each top-level step is wrapped in a step node
                // with a 'trans' translate and a 'visible' flag, which the falling and visibility
                // animations drive; its parts are indented one tab further.
                if (isTopModel && isForAnim)
                {
                    m_writer.WriteLine("\t\t<node id=\"{0}\">", GetIdForStepNode(nodeId, i));
                    m_writer.WriteLine("\t\t\t<translate sid=\"trans\">{0}</translate>", Vector3ToString(Vector3.zero));
                    m_writer.WriteLine("\t\t\t<extra><technique profile=\"eyesight\">");
                    m_writer.WriteLine("\t\t\t\t<visible sid=\"visible\" type=\"float\">1</visible>");
                    m_writer.WriteLine("\t\t\t</technique></extra>");
                    prefix = "\t";
                }

                foreach (LDrawPrimitive subPrim in step.SubPrimitives)
                {
                    if (subPrim is LDrawPart)
                    {
                        LDrawPart part = subPrim as LDrawPart;
                        if (part.IsHided)
                        {
                            continue;
                        }
                        // inPart is true inside top-level models, flexible bricks and models
                        // PovHelper treats as parts; otherwise WriteInnerNode shrinks each plain
                        // part by the seam matrix.
                        bool isPart = !model.IsSubModel || model.IsFlexibleBrick || PovHelper.isPart(model);

                        this.WriteInnerNode(nodeId, innerNodeIndex, part, modelColor, prefix, isPart);
                        ++innerNodeIndex;
                    }
                }
                if (isTopModel && isForAnim)
                {
                    m_writer.WriteLine("\t\t</node>");
                }
            }
            m_writer.WriteLine("\t</node>");
        }

        m_writer.WriteLine("</library_nodes>");
    }

    /// <summary>
    /// Writes one child node for a part. Rendered submodels become an instance_node of their
    /// colored node id. Other parts become an outer node holding an inner node with the transform,
    /// instance_geometry and bind_material, followed by logo nodes; parts recorded as empty are
    /// skipped, leaving a gap in inner node numbering.
    /// </summary>
    private void WriteInnerNode(string nodeId, int innerNodeIndex, LDrawPart part,
                                StudioColor parentColor, string prefix, bool inPart)
    {
        string id = this.GetIdForInnerNode(nodeId, innerNodeIndex);
        m_partToInnerNodeId[part] = id;

        StudioColor studioColor;
        // Inheriting parts take the parent's color unless it is missing or itself inheriting, then
        // the LDraw code 0 color, the same rule CreateMaterialLibrary used when it created the
        // materials referenced here.
        if (part.ColorCode == (int)ColourCode.InheritingColor)
        {
            studioColor = (parentColor != null && parentColor.LDrawColorCode != (int)ColourCode.InheritingColor)
                                ? parentColor
                                : this.GetDefaultPartColor();
        }
        else
        {
            studioColor = part.LDrawColor;
        }
        int colorCode = studioColor.ColorCode;
        Matrix4x4 matrix = part.TransformMatrix;
        if (part.Model.IsRenderedAsSubModel)
        {
            m_writer.WriteLine(prefix + "\t\t<node id=\"{0}\">", id);
            m_writer.WriteLine(prefix + "\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(part.TransformMatrix));
            m_writer.WriteLine(prefix + "\t\t\t<instance_node url=\"#{0}\"/>", this.GetIdForNode(part.Model, studioColor));
            m_writer.WriteLine(prefix + "\t\t</node>");
        }
        else
        {
            if (this.m_emptyPartsModelName.Contains(this.PartNameForDictionary(part)))
            {
                return;
            }
            if (!inPart)
            {
                // The seam matrix is applied in part space, then the product is rounded to 6
                // decimal places.
                matrix = Matrix4x4Utility.multiplyMatrixWithRound(part.TransformMatrix,
                                                           this.GetSeamMatrix(part.Model),
                                                           6);
            }

            m_writer.WriteLine(prefix + "\t\t<node id=\"{0}\">", id);
            m_writer.WriteLine(prefix + "\t\t\t<node>");
            m_writer.WriteLine(prefix + "\t\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(matrix));
            JsonData jsonColladaMeshInfo = GetColladaMeshInfo(this.PartNameForDictionary(part));
            if (jsonColladaMeshInfo == null)
            {
                m_writer.WriteLine("{0}\t\t\t\t<instance_geometry url=\"#{1}\">",
                                   prefix, this.GetIdForGeometry(part.Model));

                m_writer.WriteLine("{0}\t\t\t\t\t<bind_material>", prefix);

                m_writer.WriteLine("{0}\t\t\t\t\t\t<technique_common>", prefix);

                HashSet<string> visitedColorCode = new HashSet<string>();

                bool wroteDefaultMaterial = false;
                if (part.Model.IsOptimized == false)
                {
                    part.Model.optimize(typeFor3D: false);
                }
                // The Base symbol binds to the part color's material; a textured part binds to the
                // '<code>_<model id>' material instead and maps the UVMap semantic to TEXCOORD set
                // 0, which WriteEffect's texture reads.
                if (part.Model.m_vertexArray_face != null || part.Model.MeshForFace != null)
                {
                    if (part.Model.Atlas == null)
                    {
                        m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                               prefix, MaterialTypeBase, this.GetIdForMaterial(colorCode));
                    }
                    else
                    {
                        string materialSuffix = part.Model.Atlas == null ? colorCode.ToString() : (colorCode + "_" + GetIdForModel(part.Model));
                        m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\">",
                       prefix, MaterialTypeBase, this.GetIdForMaterial(materialSuffix));
                        m_writer.WriteLine("{0}\t\t\t\t\t\t\t\t<bind_vertex_input semantic=\"UVMap\" input_semantic=\"TEXCOORD\" input_set=\"0\"/>",
                                    prefix);
                        m_writer.WriteLine("{0}\t\t\t\t\t\t\t</instance_material>", prefix);
                    }
                    wroteDefaultMaterial = true;
                }

                if (part.Model.subPartsForDividingVertex != null)
                {
                    foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
                    {
                        if (subPart.Model.m_vertexArray_face != null || subPart.Model.MeshForFace != null)
                        {
                            // Inheriting sub-parts share the Base binding, written at most once;
                            // colored sub-parts bind 'sym_<code>' once per code.
                            if (subPart.ColorCode == (int)ColourCode.InheritingColor)
                            {
                                if (wroteDefaultMaterial)
                                {
                                    continue;
                                }
                                m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                                                    prefix, MaterialTypeBase, this.GetIdForMaterial(colorCode));
                                wroteDefaultMaterial = true;
                            }
                            else
                            {
                                string studioColorCodeStr = subPart.LDrawColor.ColorCode.ToString();
                                if (!visitedColorCode.Contains(studioColorCodeStr))
                                {
                                    visitedColorCode.Add(studioColorCodeStr);
                                    m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                                                        prefix, this.GetSymbol(studioColorCodeStr), this.GetIdForMaterial(studioColorCodeStr));
                                }
                            }
                        }
                    }
                }

                {
                    // for colored faces
                    List<LDrawModel> submodels = new List<LDrawModel>();
                    submodels.Add(part.Model);
                    if (part.Model.subPartsForDividingVertex != null)
                    {
                        foreach (LDrawPart subPartRef in part.Model.subPartsForDividingVertex)
                        {
                            submodels.Add(subPartRef.Model);
                        }
                    }
                    List<Color[]> meshForColoredFaceList = new List<Color[]>();
                    List<int[]> meshForColoredFaceTrianglesList = new List<int[]>();
                    foreach (LDrawModel submodel in submodels)
                    {
                        if (submodel.MeshForColoredFace != null)
                        {
                            meshForColoredFaceList.Add(submodel.MeshForColoredFace.colors);
                            meshForColoredFaceTrianglesList.Add(submodel.MeshForColoredFace.triangles);
                        }
                    }
                    // Colored faces bind one symbol per distinct face color, keyed as
                    // CollectVectorsAndWriteTriangles keys its groups: the first vertex of each
                    // triangle, by studio code or RGBA string.
                    for (int i = 0; i < meshForColoredFaceList.Count; i++)
                    {
                        Color[] colors = meshForColoredFaceList[i];
                        int[] trianglesArray = meshForColoredFaceTrianglesList[i];
                        for (int j = 0; j < trianglesArray.Length / 3; j++)
                        {
                            int triangleIndex = trianglesArray[j * 3];
                            Color color = colors[triangleIndex];
                            int ldrawCode = ColorLibrary.Instance.GetLDrawCodeForColor(color);
                            string studioColorCodeStr = ldrawCode < 0
                                                        ? this._GetStringForColor(color) 
                                                        : ColorLibrary.Instance.GetStudioColorForLDrawCode(ldrawCode).ColorCode.ToString();
                            if (!visitedColorCode.Contains(studioColorCodeStr))
                            {
                                visitedColorCode.Add(studioColorCodeStr);
                                if (ldrawCode < 0)
                                {
                                    m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                                                       prefix, this.GetSymbol(color), this.GetIdForMaterial(color));
                                }
                                else
                                {
                                    m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                                                       prefix, this.GetSymbol(studioColorCodeStr), this.GetIdForMaterial(studioColorCodeStr));
                                }
                            }
                        }
                    }
                }

                m_writer.WriteLine("{0}\t\t\t\t\t\t</technique_common>", prefix);
                m_writer.WriteLine("{0}\t\t\t\t\t</bind_material>", prefix);
                m_writer.WriteLine("{0}\t\t\t\t</instance_geometry>", prefix);
            }
            else
            {
                m_writer.WriteLine("{0}\t\t\t\t<instance_geometry url=\"#{1}\">",
                                                   prefix, this.GetIdForGeometry(part.Model));

                m_writer.WriteLine("{0}\t\t\t\t\t<bind_material>", prefix);

                m_writer.WriteLine("{0}\t\t\t\t\t\t<technique_common>", prefix);

                // Prebuilt meshes bind symbols the way MergeColladaMeshXmls named them: a -1 entry
                // binds the bare material type as symbol; other codes bind 'sym_<code>', plus
                // '_<type>' for non-Base types. Targets add '-<type>' for non-Base types, e.g.
                // 'material_id_4-Slope'.
                foreach (string key in jsonColladaMeshInfo.Keys)
                {
                    JsonData colladaMeshPartInfo = jsonColladaMeshInfo[key];
                    string materials = colladaMeshPartInfo["MaterialType"].ToString();
                    JsonData studioColors = colladaMeshPartInfo["Colors"];
                    string postfix = materials.Equals(ColladaExporter.MaterialTypeBase) ? string.Empty : ("-" + materials);
                    for (int i = 0; i < studioColors.Count; i++) {
                        string studioColorCodeStr = studioColors[i].ToString();
                        string symbol;
                        if (int.Parse(studioColorCodeStr) == -1)
                        {
                            // -1 resolves to this part's color code, the same substitution
                            // CreateMaterialLibrary made with colors[0].
                            studioColorCodeStr = colorCode.ToString();
                            symbol = materials;
                        }
                        else
                        {
                            symbol = GetSymbol(studioColorCodeStr);
                            if (!materials.Equals(ColladaExporter.MaterialTypeBase)) {
                                symbol = symbol + "_" + materials;
                            }
                        }
                        m_writer.WriteLine("{0}\t\t\t\t\t\t\t<instance_material symbol=\"{1}\" target=\"#{2}\"/>",
                                               prefix, symbol, (this.GetIdForMaterial(studioColorCodeStr) + postfix));
                    }
                }

                m_writer.WriteLine("{0}\t\t\t\t\t\t</technique_common>", prefix);
                m_writer.WriteLine("{0}\t\t\t\t\t</bind_material>", prefix);
                m_writer.WriteLine("{0}\t\t\t\t</instance_geometry>", prefix);
            }
            m_writer.WriteLine(prefix + "\t\t\t</node>");
            // Logo nodes are siblings of the inner node inside the outer node and use the same
            // matrix, seam shrink included.
            if (IsShowLogoOnStud())
            {
                this.WriteStudLogoNodes(part, colorCode, matrix, 0f, prefix);
            }
            m_writer.WriteLine(prefix + "\t\t</node>");
        }
    }

    /// <summary>
    /// Walks a part's sub-parts and places logo geometry on every stud primitive found, recursing
    /// through other sub-parts with combined transforms and inherited colors. Each logo binds to
    /// the '-logo' material of its stud's color.
    /// </summary>
    private void WriteStudLogoNodes(LDrawPart part, int studioColorCode, Matrix4x4 matrix, float angle, string prefix)
    {
        string logoName = string.Empty;
        float logoY = 0;
        float logoYOffsetMaterial = -0.05f;
        float logoYOffsetMaterialTrans = 0.05f;
        if (StudLogoName.Equals("logo-lego"))
        {
            logoName = "logo-lego";
            logoY = -0.155f;
        }
        else
        {
            logoName = "logo-soho";
            logoY = -3.85f;
        }
        // The logo height offset moves by +0.05 on TRANS- colors and by -0.05 otherwise, so the
        // default logo sits at -0.205 on an opaque stud and -0.105 on a transparent one.
        string materialName = GetNameForMaterial(studioColorCode.ToString());
        if (materialName.StartsWith("TRANS-"))
        {
            logoY += logoYOffsetMaterialTrans;
        }
        else
        {
            logoY += logoYOffsetMaterial;
        }

        // Studs are matched by exact, case-sensitive part name. The parallel arrays say whether a
        // stud keeps its own rotation (false means identity) and any extra yaw, 90 degrees for the
        // last name.
        string[] studNames = {
            "stud.dat",
            "studa.dat",
            "stud10.dat",
            "stud13.dat",
            "stud15.dat",
            "studel.dat"
        };
        bool[] rotation = {
            true, true, false, false, false, true
        };
        float[] additionalAngles = { 
            0f, 0f, 0f, 0f, 0f, 90f
        };
        // With no angle passed in, the model's PartInfo logoRotation is used; catalog output then
        // adds the static LOGO_ROTATION_FOR_SOHO_WEB.
        if (angle == 0 && part.Model.PartInfo != null && part.Model.PartInfo.logoRotation != 0)
        {
            angle = part.Model.PartInfo.logoRotation;
        }

        float logoAngle = angle;
		if (IS_FOR_CATALOG) {
            logoAngle += LOGO_ROTATION_FOR_SOHO_WEB;
        }

        foreach (LDrawStep step in part.Model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    if (primitive.IsHided)
                    {
                        continue;
                    }
                    LDrawPart part1Look = primitive as LDrawPart;
                    // Inheriting studs take the part's color; explicitly colored studs keep their
                    // own.
                    int studColor = part1Look.ColorCode == (int)ColourCode.InheritingColor ? studioColorCode : part1Look.LDrawColor.ColorCode;
                    int studIndex = -1;
                    for (int i = 0; i < studNames.Length; ++i)
                    {
                        if (part1Look.PartName.Equals(studNames[i])) {
                            studIndex = i;
                            break;
                        }
                    }
                    if (studIndex >= 0)
                    {
                        Matrix4x4 logoMatrix = Matrix4x4.identity;
                        logoMatrix.m13 = logoY;

                        Vector3 scale1Look = part1Look.Scale;
                        Vector3 position1Look = part1Look.Position;
                        Quaternion rotation1Look;
                        if (rotation[studIndex]) {
                            rotation1Look = part1Look.Rotation;
                        } else {
                            rotation1Look = Quaternion.identity;
                        }

                        // The yaw is multiplied on the left, so it turns the already rotated stud
                        // about the part's Y axis.
                        float aAngle = logoAngle + additionalAngles[studIndex];
                        if (aAngle != 0) {
                            rotation1Look = Quaternion.Euler(new Vector3(0, aAngle, 0)) * rotation1Look;
                        }
                        // The stud's TRS applies first, then the logo Y offset in the part's
                        // frame, then the part matrix.
                        Matrix4x4 matrix2 = matrix * logoMatrix * Matrix4x4.TRS(position1Look, rotation1Look, scale1Look);
                        m_writer.WriteLine(prefix + "\t\t\t<node>");
                        m_writer.WriteLine(prefix + "\t\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(matrix2));
                        m_writer.WriteLine(prefix + "\t\t\t\t<instance_geometry url=\"#" + logoName + "\">");
                        m_writer.WriteLine(prefix + "\t\t\t\t\t<bind_material>");
                        m_writer.WriteLine(prefix + "\t\t\t\t\t\t<technique_common>");
                        m_writer.WriteLine(prefix + "\t\t\t\t\t\t\t<instance_material symbol=\"{0}\" target=\"#{1}-logo\"/>",
                            ColladaExporter.MaterialTypeBase, GetIdForMaterial(studColor));
                        m_writer.WriteLine(prefix + "\t\t\t\t\t\t</technique_common>");
                        m_writer.WriteLine(prefix + "\t\t\t\t\t</bind_material>");
                        m_writer.WriteLine(prefix + "\t\t\t\t</instance_geometry>");
                        m_writer.WriteLine(prefix + "\t\t\t</node>");
                    }
                    else
                    {
                        // Non-stud sub-parts recurse with their transform appended and their
                        // resolved color, carrying the passed angle rather than the
                        // catalog-adjusted one.
                        WriteStudLogoNodes(part1Look, studColor, matrix * part1Look.TransformMatrix, angle, prefix);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shrinks a part about its bounds center by 0.25 units on each side: scale 1 - 0.25/span and
    /// translation 0.25 * center / span. Example: x from 0 to 20 gives scale 0.9875 and translation
    /// 0.125, mapping 0 to 0.125, 20 to 19.875 and keeping the center 10 in place.
    /// </summary>
    private Matrix4x4 GetSeamMatrix(LDrawModel model)
    {
        Vector3 minPoint = model.Bounds.min;
        Vector3 maxPoint = model.Bounds.max;
        Vector3 span = maxPoint - minPoint;
        Vector3 center = (minPoint + maxPoint) / 2f;
        float seamSizeInBabylon = 0.25f;
        float scaleX = 0f;
        float scaleY = 0f;
        float scaleZ = 0f;
        float transX = 0f;
        float transY = 0f;
        float transZ = 0f;
        float spanX = span[0];
        float spanY = span[1];
        float spanZ = span[2];
        float centerX = center[0];
        float centerY = center[1];
        float centerZ = center[2];

        if (spanX != 0)
        {
            scaleX = 1 - (seamSizeInBabylon / spanX);
        }
        if (spanY != 0)
        {
            scaleY = 1 - (seamSizeInBabylon / spanY);
        }
        if (spanZ != 0)
        {
            scaleZ = 1 - (seamSizeInBabylon / spanZ);
        }
        if (!(spanX == 0 || centerX == 0))
        {
            transX = seamSizeInBabylon / (spanX / centerX);
        }
        if (!(spanY == 0 || centerY == 0))
        {
            transY = seamSizeInBabylon / (spanY / centerY);
        }
        if (!(spanZ == 0 || centerZ == 0))
        {
            transZ = seamSizeInBabylon / (spanZ / centerZ);
        }
        // A span of 0.25 or less, flat axes included, gives a zero or negative scale, so such an
        // axis keeps scale 1 and no translation.
        if (scaleX <= 0)
        {
            scaleX = 1;
            transX = 0;
        }
        if (scaleY <= 0)
        {
            scaleY = 1;
            transY = 0;
        }
        if (scaleZ <= 0)
        {
            scaleZ = 1;
            transZ = 0;
        }

        Matrix4x4 matrixToRet = new Matrix4x4();
        matrixToRet.SetRow(0, new Vector4(scaleX, 0, 0, transX));
        matrixToRet.SetRow(1, new Vector4(0, scaleY, 0, transY));
        matrixToRet.SetRow(2, new Vector4(0, 0, scaleZ, transZ));
        matrixToRet.SetRow(3, new Vector4(0, 0, 0, 1));
        return matrixToRet;
    }

    /// <summary>
    /// Runs only from DoExport with an animated config. The falling overlap grows with log base 3
    /// of the step count / 10 (integer division): 90 steps give log3(9) = 2, times 3 = 6; 20 steps
    /// give about 1.9, rounded to 2 and raised to the minimum 3.
    /// </summary>
    private void CreateAnimations()
    {
        this.m_writer.WriteLine("<library_animations>");

        this.m_brickFallingStepOverlap = Mathf.Max(3, Mathf.RoundToInt(Mathf.Log(this.m_ldrawFile.ActiveModel.Steps.Count / 10, 3) * 3));

        this._CreateAnimationVisiblity();
        this._CreateAnimationBrickFalling();
        this._CreateAnimationRotation();

        this.m_writer.WriteLine("</library_animations>");

        // The clip gives the animation's whole time: without the rotation the keys end at the last
        // step's show time, before the clip ends.
        this.m_writer.WriteLine("<library_animation_clips>");
        // The clip spans 0 to Anim_Duration and lists only the animations actually written, under
        // the same conditions their writers check.
        this.m_writer.WriteLine("	<animation_clip id=\"Anim-Clip\" start=\"0\" end=\"" + this.TELBEVEXConfig.Anim_Duration + "\">");
        if (this.TELBEVEXConfig.Anim_IsShowBuildingSeq)
            this.m_writer.WriteLine("		<instance_animation url=\"#Anim-Visibility\"/>");
        if (this.TELBEVEXConfig.Anim_IsShowBuildingSeq && this.TELBEVEXConfig.Anim_BuildingSeqBrickFalling)
            this.m_writer.WriteLine("		<instance_animation url=\"#Anim-BrickFalling\"/>");
        if (this.TELBEVEXConfig.Anim_IsShowRotation)
            this.m_writer.WriteLine("		<instance_animation url=\"#Anim-RotationY\"/>");
        this.m_writer.WriteLine("	</animation_clip>");
        this.m_writer.WriteLine("</library_animation_clips>");
    }

    /// <summary>
    /// Each top-level step node switches 'visible' from 0 to 1 with STEP interpolation at time i *
    /// stepShowTime. The visible span is Anim_Duration * Anim_BuildingSeqRatio truncated to two
    /// decimals; with falling bricks it is divided by steps + overlap - 1 so the last brick lands
    /// within it.
    /// </summary>
    private void _CreateAnimationVisiblity()
    {
        if (!this.TELBEVEXConfig.Anim_IsShowBuildingSeq)
        {
            return;
        }
        this.m_writer.WriteLine("	<animation id=\"Anim-Visibility\">");
        this.m_writer.WriteLine("		<source id=\"Anim-Visibility-output\">\n\t\t\t<float_array id=\"Anim-Visibility-output-array\" count=\"2\">0 1</float_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Visibility-output-array\" count=\"2\" stride=\"1\">\n\t\t\t\t\t<param type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-Visibility-interpolation\">\n\t\t\t<Name_array id=\"Anim-Visibility-interpolation-array\" count=\"2\">STEP STEP</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Visibility-interpolation-array\" count=\"2\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");
        // Duration 10 and ratio 0.8 give 8.00; with 10 steps and overlap 3, stepShowTime = 8 / 12
        // ≈ 0.667, so step 3 appears at 2.0. Step 0 has both keys at time 0.
        float showAnimationDuration = (int)(this.TELBEVEXConfig.Anim_Duration * this.TELBEVEXConfig.Anim_BuildingSeqRatio * 100) / 100f;
        float stepShowTime;
        if (this.TELBEVEXConfig.Anim_BuildingSeqBrickFalling) {
            stepShowTime = showAnimationDuration / (this.m_ldrawFile.ActiveModel.Steps.Count + m_brickFallingStepOverlap - 1);
        } else {
            stepShowTime = showAnimationDuration / (this.m_ldrawFile.ActiveModel.Steps.Count);
        }
        for (int i = 0; i < this.m_ldrawFile.ActiveModel.Steps.Count; ++i)
        {
            LDrawStep step = this.m_ldrawFile.ActiveModel.Steps[i];
            // This must equal the top node id CreateNodeLibrary wrote; both call GetIdForNode on
            // the active model without a color.
            string topNodeId = GetIdForNode(this.m_ldrawFile.ActiveModel);
            string topStepNodeId = GetIdForStepNode(topNodeId, i);

            this.m_writer.WriteLine("		<source id=\"Anim-Visibility-input-{0}\">", i);
            this.m_writer.WriteLine("			<float_array id=\"Anim-Visibility-input-array-{0}\" count=\"2\">0 {1}</float_array>", i, i * stepShowTime);
            this.m_writer.WriteLine("			<technique_common>");
            this.m_writer.WriteLine("				<accessor source=\"#Anim-Visibility-input-array-{0}\" count=\"2\" stride=\"1\">", i);
            this.m_writer.WriteLine("					<param name=\"TIME\" type=\"float\"/>");
            this.m_writer.WriteLine("				</accessor>");
            this.m_writer.WriteLine("			</technique_common>", i);
            this.m_writer.WriteLine("		</source>");
            this.m_writer.WriteLine("		<sampler id=\"Anim-Visibility-sampler-{0}\">", i);
            this.m_writer.WriteLine("			<input semantic=\"INPUT\" source=\"#Anim-Visibility-input-{0}\"/>", i);
            this.m_writer.WriteLine("			<input semantic=\"OUTPUT\" source=\"#Anim-Visibility-output\"/>");
            this.m_writer.WriteLine("			<input semantic=\"INTERPOLATION\" source=\"#Anim-Visibility-interpolation\"/>");
            this.m_writer.WriteLine("		</sampler>");
            this.m_writer.WriteLine("		<channel source=\"#Anim-Visibility-sampler-{0}\" target=\"{1}/visible\"/>", i, topStepNodeId);
        }
        this.m_writer.WriteLine("	</animation>");
    }

    /// <summary>
    /// Turns the top node's rotateY linearly over the whole duration by duration /
    /// Anim_RotationSpeed turns, negative for clockwise. Example: duration 10 and speed 5 give 720
    /// degrees, or -720 when clockwise.
    /// </summary>
    private void _CreateAnimationRotation()
    {
        if (!this.TELBEVEXConfig.Anim_IsShowRotation)
        {
            return;
        }

		int dir = TELBEVEXConfig.Anim_IsRotateCW ? -1 : 1;

        this.m_writer.WriteLine("	<animation id=\"Anim-RotationY\">");
        this.m_writer.WriteLine("		<source id=\"Anim-RotationY-input\">");
        this.m_writer.WriteLine("			<float_array id=\"Anim-RotationY-input-array\" count=\"2\">0 " + this.TELBEVEXConfig.Anim_Duration + "</float_array>");
        this.m_writer.WriteLine("			<technique_common>");
        this.m_writer.WriteLine("				<accessor source=\"#Anim-RotationY-input-array\" count=\"2\" stride=\"1\">");
        this.m_writer.WriteLine("					<param name=\"TIME\" type=\"float\"/>");
        this.m_writer.WriteLine("				</accessor>");
        this.m_writer.WriteLine("			</technique_common>");
        this.m_writer.WriteLine("		</source>");
        this.m_writer.WriteLine("		<source id=\"Anim-RotationY-output\">");
        this.m_writer.WriteLine("			<float_array id=\"Anim-RotationY-output-array\" count=\"2\">0 " + dir * this.TELBEVEXConfig.Anim_Duration / this.TELBEVEXConfig.Anim_RotationSpeed * 360 + "</float_array>");
        this.m_writer.WriteLine("			<technique_common>");
        this.m_writer.WriteLine("				<accessor source=\"#Anim-RotationY-output-array\" count=\"2\" stride=\"1\">");
        this.m_writer.WriteLine("					<param name=\"ANGLE\" type=\"float\"/>");
        this.m_writer.WriteLine("				</accessor>");
        this.m_writer.WriteLine("			</technique_common>");
        this.m_writer.WriteLine("		</source>");
        this.m_writer.WriteLine("		<source id=\"Anim-RotationY-interpolation\">");
        this.m_writer.WriteLine("			<Name_array id=\"Anim-RotationY-interpolation-array\" count=\"2\">LINEAR LINEAR</Name_array>");
        this.m_writer.WriteLine("			<technique_common>");
        this.m_writer.WriteLine("				<accessor source=\"#Anim-RotationY-interpolation-array\" count=\"2\" stride=\"1\">");
        this.m_writer.WriteLine("					<param name=\"INTERPOLATION\" type=\"name\"/>");
        this.m_writer.WriteLine("				</accessor>");
        this.m_writer.WriteLine("			</technique_common>");
        this.m_writer.WriteLine("		</source>");
        this.m_writer.WriteLine("		<sampler id=\"Anim-RotationY-sampler\">");
        this.m_writer.WriteLine("			<input semantic=\"INPUT\" source=\"#Anim-RotationY-input\"/>");
        this.m_writer.WriteLine("			<input semantic=\"OUTPUT\" source=\"#Anim-RotationY-output\"/>");
        this.m_writer.WriteLine("			<input semantic=\"INTERPOLATION\" source=\"#Anim-RotationY-interpolation\"/>");
        this.m_writer.WriteLine("		</sampler>");
        this.m_writer.WriteLine("		<channel source=\"#Anim-RotationY-sampler\" target=\"" + this.GetIdForNode(this.m_ldrawFile.ActiveModel) + "/rotateY.ANGLE\"/>");
        this.m_writer.WriteLine("	</animation>");
    }

    /// <summary>
    /// Scale keys for each step node: 0 until shortly before the step's time, then 1 from that time
    /// to the end, the lead being min(10% of a step, 0.05). Example: stepShowTime 0.5 and step 2
    /// give keys at 0.95, 1.0 and Anim_Duration; step 0 starts at 0.
    /// </summary>
    private void _CreateAnimationScale()
    {
        this.m_writer.WriteLine("	<animation id=\"Anim-Scale\">");
        this.m_writer.WriteLine("		<source id=\"Anim-Scale-output\">\n\t\t\t<float_array id=\"Anim-Scale-output-array\" count=\"9\">0 0 0 1 1 1 1 1 1</float_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Scale-output-array\" count=\"3\" stride=\"3\">\n\t\t\t\t\t<param name= \"X\" type=\"float\"/><param name= \"Y\" type=\"float\"/><param name= \"Z\" type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-Scale-interpolation\">\n\t\t\t<Name_array id=\"Anim-Scale-interpolation-array\" count=\"3\">LINEAR LINEAR LINEAR</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Scale-interpolation-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");

        float showAnimationDuration = (int)(this.TELBEVEXConfig.Anim_Duration * this.TELBEVEXConfig.Anim_BuildingSeqRatio * 100) / 100f;
        float stepShowTime = showAnimationDuration / (this.m_ldrawFile.ActiveModel.Steps.Count);
        for (int i = 0; i < this.m_ldrawFile.ActiveModel.Steps.Count; ++i)
        {
            LDrawStep step = this.m_ldrawFile.ActiveModel.Steps[i];
            string topNodeId = GetIdForNode(this.m_ldrawFile.ActiveModel);
            string topStepNodeId = GetIdForStepNode(topNodeId, i);

            this.m_writer.WriteLine("		<source id=\"Anim-Scale-input-{0}\">", i);
            this.m_writer.WriteLine("			<float_array id=\"Anim-Scale-input-array-{0}\" count=\"3\">{1} {2} {3}</float_array>",
                                                i, i == 0 ? 0 : (i * stepShowTime - Mathf.Min(stepShowTime * 0.1f, 0.05f)), i * stepShowTime, this.TELBEVEXConfig.Anim_Duration);
            this.m_writer.WriteLine("			<technique_common>");
            this.m_writer.WriteLine("				<accessor source=\"#Anim-Scale-input-array-{0}\" count=\"3\" stride=\"1\">", i);
            this.m_writer.WriteLine("					<param name=\"TIME\" type=\"float\"/>");
            this.m_writer.WriteLine("				</accessor>");
            this.m_writer.WriteLine("			</technique_common>", i);
            this.m_writer.WriteLine("		</source>");
            this.m_writer.WriteLine("		<sampler id=\"Anim-Scale-sampler-{0}\">", i);
            this.m_writer.WriteLine("			<input semantic=\"INPUT\" source=\"#Anim-Scale-input-{0}\"/>", i);
            this.m_writer.WriteLine("			<input semantic=\"OUTPUT\" source=\"#Anim-Scale-output\"/>");
            this.m_writer.WriteLine("			<input semantic=\"INTERPOLATION\" source=\"#Anim-Scale-interpolation\"/>");
            this.m_writer.WriteLine("		</sampler>");
            this.m_writer.WriteLine("		<channel source=\"#Anim-Scale-sampler-{0}\" target=\"{1}/scale\"/>", i, topStepNodeId);
        }
        this.m_writer.WriteLine("	</animation>");
    }

    /// <summary>
    /// Each top-level step node's trans.Y goes from -fallingHeight to -vibrationHeight over 80% of
    /// its window, then to 0. Under the -1 Y scale of the scene's Model node these negative offsets
    /// lift the step above its final place. Windows start at i * stepShowTime and last overlap
    /// intervals, so consecutive bricks fall at once.
    /// </summary>
    private void _CreateAnimationBrickFalling()
    {
        if (!this.TELBEVEXConfig.Anim_IsShowBuildingSeq || !this.TELBEVEXConfig.Anim_BuildingSeqBrickFalling)
        {
            return;
        }

        float diagonalLength = this.m_ldrawFile.ActiveModel.Bounds.size.magnitude;
        // Heights grow with the natural log of the model diagonal, never below 200 and 5. Example:
        // a diagonal of 2000 gives ln(10) * 200 ≈ 460.5 and 11.5; a diagonal of 400 gives about
        // 138.6, raised to 200, with vibration 5.
        float fallingHeight = Mathf.Max(200, Mathf.Log(diagonalLength / 200f) * 200);
        float vibrationHeight = Mathf.Max(5, fallingHeight / 40f);

        this.m_writer.WriteLine("	<animation id=\"Anim-BrickFalling\">");
        this.m_writer.WriteLine("		<source id=\"Anim-BrickFalling-output\">");
        this.m_writer.WriteLine("			<float_array id=\"Anim-BrickFalling-output-array\" count=\"3\">" + (-fallingHeight) + " " + (-vibrationHeight) + " 0</float_array>");
        this.m_writer.WriteLine("			<technique_common>\n\t\t\t\t<accessor source=\"#Anim-BrickFalling-output-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name= \"Y\" type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-BrickFalling-interpolation\">\n\t\t\t<Name_array id=\"Anim-BrickFalling-interpolation-array\" count=\"3\">LINEAR LINEAR LINEAR</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-BrickFalling-interpolation-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");

        float showAnimationDuration = (int)(this.TELBEVEXConfig.Anim_Duration * this.TELBEVEXConfig.Anim_BuildingSeqRatio * 100) / 100f;
        // Same interval as the visibility keys when falling is on, so each brick starts falling
        // when its step becomes visible.
        float stepShowTime = showAnimationDuration / (this.m_ldrawFile.ActiveModel.Steps.Count + m_brickFallingStepOverlap - 1);
        for (int i = 0; i < this.m_ldrawFile.ActiveModel.Steps.Count; ++i)
        {
            LDrawStep step = this.m_ldrawFile.ActiveModel.Steps[i];
            string topNodeId = GetIdForNode(this.m_ldrawFile.ActiveModel);
            string topStepNodeId = GetIdForStepNode(topNodeId, i);

            // Example: stepShowTime 0.667 and overlap 3 make step 2 start at 1.333, reach the
            // vibration height at 2.933 and rest at 3.333.
            float start = i * stepShowTime;
            float end = (i + m_brickFallingStepOverlap) * stepShowTime;

            this.m_writer.WriteLine("		<source id=\"Anim-BrickFalling-input-{0}\">", i);
            this.m_writer.WriteLine("			<float_array id=\"Anim-BrickFalling-input-array-{0}\" count=\"3\">{1} {2} {3}</float_array>",
                                    i, start, start + (end - start) * 0.8f, end);
            this.m_writer.WriteLine("			<technique_common>");
            this.m_writer.WriteLine("				<accessor source=\"#Anim-BrickFalling-input-array-{0}\" count=\"3\" stride=\"1\">", i);
            this.m_writer.WriteLine("					<param name=\"TIME\" type=\"float\"/>");
            this.m_writer.WriteLine("				</accessor>");
            this.m_writer.WriteLine("			</technique_common>", i);
            this.m_writer.WriteLine("		</source>");
            this.m_writer.WriteLine("		<sampler id=\"Anim-BrickFalling-sampler-{0}\">", i);
            this.m_writer.WriteLine("			<input semantic=\"INPUT\" source=\"#Anim-BrickFalling-input-{0}\"/>", i);
            this.m_writer.WriteLine("			<input semantic=\"OUTPUT\" source=\"#Anim-BrickFalling-output\"/>");
            this.m_writer.WriteLine("			<input semantic=\"INTERPOLATION\" source=\"#Anim-BrickFalling-interpolation\"/>");
            this.m_writer.WriteLine("		</sampler>");
            this.m_writer.WriteLine("		<channel source=\"#Anim-BrickFalling-sampler-{0}\" target=\"{1}/trans.Y\"/>", i, topStepNodeId);
        }
        this.m_writer.WriteLine("	</animation>");
    }
    #endregion

    #region Visual Scene

    /// <summary>
    /// Places the top node under a 'Model' node whose matrix negates Y; the camera and light nodes
    /// sit beside it in the scene, and the scene element instances this visual scene.
    /// </summary>
    private void CreateVisualSceneLibrary(TELBEVEXCameraInfo cameraInfo = null)
    {
        string visualSceneId = "VisualScene1";
        m_writer.WriteLine("<library_visual_scenes>");
        m_writer.WriteLine("\t<visual_scene id=\"{0}\">", visualSceneId);

        Matrix4x4 flipMatrix = Matrix4x4.identity;
        flipMatrix[1, 1] = -1;

        m_writer.WriteLine("\t\t<node id=\"Model\" name=\"Model\">");
        m_writer.WriteLine("\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(flipMatrix));
        m_writer.WriteLine("\t\t\t<instance_node url=\"#{0}\"/>", GetIdForNode(m_ldrawFile.ActiveModel));
        m_writer.WriteLine("\t\t</node>");
        this.CreateCamerasAndLights(cameraInfo);
        m_writer.WriteLine("\t</visual_scene>");
        m_writer.WriteLine("</library_visual_scenes>");

        // scene
        m_writer.WriteLine("<scene>");
        m_writer.WriteLine("	<instance_visual_scene url=\"#{0}\" />", visualSceneId);
        m_writer.WriteLine("</scene>");
    }

    /// <summary>
    /// The camera transform is moved into the flipped scene: its Y position is negated, it is
    /// turned 180 degrees about Y, and its first two axes are negated. The same matrix places both
    /// lights, except that catalog output turns the directional light about -Y by 90 degrees for
    /// SOHO and 112 otherwise.
    /// </summary>
    private void CreateCamerasAndLights(TELBEVEXCameraInfo cameraInfo)
    {
        Matrix4x4 renderNodeMatrix;
        if (cameraInfo == null)
        {
            Camera camera = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.GetComponent<Camera>();
            cameraInfo = new TELBEVEXCameraInfo(camera);
        }

        Vector3 camPos = cameraInfo.position;
        camPos.y *= -1;
        Quaternion camRot = cameraInfo.rotation;
        camRot = Quaternion.AngleAxis(180, Vector3.up) * camRot;
        renderNodeMatrix = Matrix4x4.TRS(camPos, camRot, Vector3.one);

        // flip due to Y
        renderNodeMatrix.SetColumn(0, -renderNodeMatrix.GetColumn(0));
        renderNodeMatrix.SetColumn(1, -renderNodeMatrix.GetColumn(1));
        
        m_writer.WriteLine("\t\t<node id=\"Camera_Node\" name=\"Camera_Node\" type=\"NODE\">");
        m_writer.WriteLine("\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(renderNodeMatrix));
        m_writer.WriteLine("\t\t\t<instance_camera url=\"#camera_id_main\"/>");
        m_writer.WriteLine("\t\t</node>");

        Matrix4x4 renderNode2Matrix = renderNodeMatrix;
        m_writer.WriteLine("\t\t<node id=\"Light_Node_1\" name=\"Light_Node_1\" type=\"NODE\">");
        if (IS_FOR_CATALOG)
        {
			float angle = IS_FOR_CATALOG_SOHO ? 90 : 112;
			m_writer.WriteLine("\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(Matrix4x4Utility.rotate(renderNode2Matrix, new Vector3(0, -1, 0), angle)));
        } else
        {
            m_writer.WriteLine("\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(renderNode2Matrix));
        }
        m_writer.WriteLine("\t\t\t<instance_light url=\"#light_id_0\"/>");
        m_writer.WriteLine("\t\t\t<extra>");
        m_writer.WriteLine("\t\t\t\t<technique profile=\"eyesight\">");
        m_writer.WriteLine("\t\t\t\t\t<cast_shadow sid=\"cast_shadow\" type=\"bool\">1</cast_shadow>");
        m_writer.WriteLine("\t\t\t\t\t<use_mis sid=\"use_mis\" type=\"bool\">1</use_mis>");
        m_writer.WriteLine("\t\t\t\t\t<max_bounces sid=\"max_bounces\" type=\"int\">1024</max_bounces>");
        m_writer.WriteLine("\t\t\t\t\t<samples sid=\"samples\" type=\"int\">1</samples>");
        m_writer.WriteLine("\t\t\t\t</technique>");
        m_writer.WriteLine("\t\t\t</extra>");
        m_writer.WriteLine("\t\t</node>");

        m_writer.WriteLine("\t\t<node id=\"Light_Node_2\" name=\"Light_Node_2\" type=\"NODE\">");
        m_writer.WriteLine("\t\t\t<matrix>{0}</matrix>", ColladaExporter.MatrixToString(renderNode2Matrix));
        m_writer.WriteLine("\t\t\t<instance_light url=\"#light_id_1\"/>");
        m_writer.WriteLine("\t\t\t<extra>");
        m_writer.WriteLine("\t\t\t\t<technique profile=\"eyesight\">");
        m_writer.WriteLine("\t\t\t\t\t<cast_shadow sid=\"cast_shadow\" type=\"bool\">1</cast_shadow>");
        m_writer.WriteLine("\t\t\t\t\t<use_mis sid=\"use_mis\" type=\"bool\">1</use_mis>");
        m_writer.WriteLine("\t\t\t\t\t<max_bounces sid=\"max_bounces\" type=\"int\">1024</max_bounces>");
        m_writer.WriteLine("\t\t\t\t\t<samples sid=\"samples\" type=\"int\">1</samples>");
        m_writer.WriteLine("\t\t\t\t</technique>");
        m_writer.WriteLine("\t\t\t</extra>");
        m_writer.WriteLine("\t\t</node>");
    }
    #endregion

    #region Private Method
    /// <summary>
    /// Flattens a model into copies of its visible parts with world transforms (matrix times the
    /// part transform). With partsOutSubmodel, user-level submodels are expanded recursively;
    /// otherwise they stay single parts.
    /// </summary>
    public static List<LDrawPart> SerializeParts(LDrawModel model, Matrix4x4 matrix, bool partsOutSubmodel)
    {
        List<LDrawPart> parts = new List<LDrawPart>();
        for (int i = 0; i < model.Steps.Count; i++)
        {
            LDrawStep step = model.Steps[i];

            for (int j = 0; j < step.SubPrimitives.Count; j++)
            {
                LDrawPrimitive subPrim = step.SubPrimitives[j];
                if (subPrim.IsHided) {
                    continue;
                }
                if (subPrim is LDrawPart)
                {
                    LDrawPart part = subPrim as LDrawPart;
                    if (partsOutSubmodel && part.Model.IsUserLevelSubModel) {
                        parts.AddRange(SerializeParts(part.Model, matrix * part.TransformMatrix, partsOutSubmodel));
                    } else {
                        LDrawPart partCopy = new LDrawPart(part, false, null);
                        partCopy.TransformMatrix = matrix * partCopy.TransformMatrix;
                        parts.Add(partCopy);
                    }
                }
            }
        }
        return parts;
    }

    /// <summary>
    /// Builds one output step per source step holding its visible non-submodel parts with world
    /// transforms. A user-level submodel's steps are inserted, recursively, when it is met, before
    /// the step containing it is added; empty steps are dropped. Example: a step with part A and a
    /// two-step submodel S yields S1, S2, then a step with A.
    /// </summary>
    public static List<LDrawStep> SerializeSteps(LDrawModel model, Matrix4x4 matrix)
    {
        List<LDrawStep> steps = new List<LDrawStep>();
        for (int i = 0; i < model.Steps.Count; i++)
        {
            LDrawStep step = model.Steps[i];
            LDrawStep stepCopy = new LDrawStep();
            for (int j = 0; j < step.SubPrimitives.Count; j++)
            {
                LDrawPrimitive subPrim = step.SubPrimitives[j];
                if (subPrim.IsHided)
                {
                    continue;
                }
                if (subPrim is LDrawPart)
                {
                    LDrawPart part = subPrim as LDrawPart;
                    if (part.Model.IsUserLevelSubModel)
                    {
                        steps.AddRange(SerializeSteps(part.Model, matrix * part.TransformMatrix));
                    }
                    else
                    {
                        LDrawPart partCopy = new LDrawPart(part, false, null);
                        partCopy.TransformMatrix = matrix * partCopy.TransformMatrix;
                        stepCopy.addSubPrimitive(partCopy, true);
                    }
                }
            }
            if (stepCopy.SubPrimitives.Count > 0)
            {
                steps.Add(stepCopy);
            }
        }
        return steps;
    }

    public static LDrawFile CreateLDrawFileForAnimation(LDrawFile ldrawFile, RenderPrefAnim.BuildingSeqT type)
    {
        LDrawFile result = new LDrawFile();
        LDrawModel model = new LDrawModel();
        model.IsParsed = true;
        model.IsSubModel = true;
        model.ModelName = "Temp";
        model.FileName = "Temp.io";
        result.ActiveModel = model;
        result.SubModels.Add(model);

        if (type == RenderPrefAnim.BuildingSeqT.ShowBySteps)
        {
            List<LDrawStep> steps = SerializeSteps(ldrawFile.ActiveModel, Matrix4x4.identity);
            for (int i = 0; i < steps.Count; ++i)
            {
                model.addStep(steps[i]);
            }
        }
        else
        {
            List<LDrawStep> stepsNew = AutoGenerateSteps(ldrawFile.ActiveModel, Matrix4x4.identity);
            for (int i = 0; i < stepsNew.Count; ++i)
            {
                model.addStep(stepsNew[i]);
            }
        }
        return result;
    }


    /// <summary>
    /// Splits the model's visible parts, submodels kept whole, into chunks by downward connection,
    /// then makes one step from each chunk's plain parts, followed by steps generated recursively
    /// for any submodels in it. A null result from the division gives no steps. Part transforms
    /// already include matrix, so they are passed on as the submodel matrix.
    /// </summary>
    public static List<LDrawStep> AutoGenerateSteps(LDrawModel model, Matrix4x4 matrix)
    {
        List<LDrawStep> steps = new List<LDrawStep>();
        List<LDrawPart> parts = SerializeParts(model, matrix, false);
        List<List<LDrawPart>> newStepsA = Ins_StepEditor_Viewport_UI.DivideIntoSteps_ChunkByDownwardConnection(true, 5, false, parts);
        if (newStepsA == null)
        {
            return steps;
        }
        for (int i = 0; i < newStepsA.Count; ++i)
        {
            List<LDrawPart> partsA = newStepsA[i];
            LDrawStep step = new LDrawStep();
            List<LDrawStep> subSteps = new List<LDrawStep>();
            for (int j = 0; j < partsA.Count; ++j)
            {
                LDrawPart partInStep = partsA[j];

                if (partInStep.Model.IsUserLevelSubModel)
                {
                    foreach (var st in AutoGenerateSteps(partInStep.Model, partInStep.TransformMatrix))
                    {
                        subSteps.Add(st);
                    }
                }
                else
                {
                    step.addSubPrimitive(partInStep, true);
                }
            }
            if (step.SubPrimitives.Count > 0)
            {
                steps.Add(step);
            }
            if (subSteps.Count > 0)
            {
                foreach (var st in subSteps)
                {
                    steps.Add(st);
                }
            }
        }
        return steps;
    }
    #endregion
}
