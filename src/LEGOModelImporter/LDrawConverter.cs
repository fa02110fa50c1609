using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace LEGOModelImporter
{
	/// <summary>
	/// Stands in for the LEGOModelImporter library's LDraw to LXFML converter. It lives in src, not
	/// under stubs/, because it reads the program's own model (LDrawFile, LDrawModel, LDrawPart), its
	/// parts catalog (PartInfo) and the LDD to LDraw maps of LDDLDrawConverter, whose conversion it
	/// undoes: the LDD design id is the one whose LDraw part is this part (else the catalog's LDD
	/// number), the material the LDD one of the part's colour, and the transformation LDD's twelve
	/// numbers in LDD units, y up. Submodels are laid out flat: LXFML has one list of bricks.
	/// The five lists say, after each conversion, which parts were left out and why.
	/// </summary>
	public class LDrawConverter
	{
		/// <summary>Parts that the parts catalog does not know.</summary>
		public static List<PartInfo> NonExistingPartInfoList = new List<PartInfo>();
		/// <summary>Catalog parts with no LDD design.</summary>
		public static List<PartInfo> MissingPartInfoList = new List<PartInfo>();
		/// <summary>Assemblies with no LDD design.</summary>
		public static List<PartInfo> MissingAssemblyInfoList = new List<PartInfo>();
		/// <summary>Decorated parts: written as their plain LDD design, without the decoration.</summary>
		public static List<PartInfo> MissingDecorationsInfoList = new List<PartInfo>();
		/// <summary>Stickers, which LDD does not have.</summary>
		public static List<PartInfo> MissingStickersInfoList = new List<PartInfo>();

		const float LDUPerLDDUnit = 25f;
		// LDD's "Medium Stone Grey", for colours that have no LDD material.
		const string DefaultMaterial = "194";

		/// <summary>
		/// The model named modelName (with its submodels) as an LXFML document; Save writes the file.
		/// </summary>
		public static XmlDocument ConvertLDrawToLXFML(LDrawFile file, string modelName)
		{
			NonExistingPartInfoList.Clear();
			MissingPartInfoList.Clear();
			MissingAssemblyInfoList.Clear();
			MissingDecorationsInfoList.Clear();
			MissingStickersInfoList.Clear();

			LDrawModel model = file.SubModels.Find(m => m.ModelName == modelName);
			if (model == null)
				model = file.ActiveModel;

			LDDLDrawConverter maps = LDDLDrawConverter.Instacne;
			Dictionary<string, string> lddFromLDraw = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> pair in maps.brickMapFromLDD)
			{
				string ldraw = pair.Value.ToLower();
				if (!lddFromLDraw.ContainsKey(ldraw))
					lddFromLDraw.Add(ldraw, pair.Key);
			}
			Dictionary<int, string> materialFromLDraw = new Dictionary<int, string>();
			foreach (KeyValuePair<string, int> pair in maps.materialMapFromLDD)
			{
				if (!materialFromLDraw.ContainsKey(pair.Value))
					materialFromLDraw.Add(pair.Value, pair.Key);
			}

			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", "no"));
			XmlElement root = doc.CreateElement("LXFML");
			root.SetAttribute("versionMajor", "5");
			root.SetAttribute("versionMinor", "0");
			root.SetAttribute("name", modelName);
			doc.AppendChild(root);

			XmlElement meta = doc.CreateElement("Meta");
			XmlElement application = doc.CreateElement("Application");
			application.SetAttribute("name", "LEGO Digital Designer");
			application.SetAttribute("versionMajor", "4");
			application.SetAttribute("versionMinor", "3");
			meta.AppendChild(application);
			XmlElement brand = doc.CreateElement("Brand");
			brand.SetAttribute("name", "LDD");
			meta.AppendChild(brand);
			root.AppendChild(meta);

			XmlElement cameras = doc.CreateElement("Cameras");
			XmlElement camera = doc.CreateElement("Camera");
			camera.SetAttribute("refID", "0");
			cameras.AppendChild(camera);
			root.AppendChild(cameras);

			XmlElement bricks = doc.CreateElement("Bricks");
			bricks.SetAttribute("cameraRef", "0");
			root.AppendChild(bricks);

			int refID = 0;
			Bounds bounds = new Bounds();
			bool hasBounds = false;
			if (model != null)
			{
				addParts(doc, bricks, model, Matrix4x4.identity, 16, maps, lddFromLDraw, materialFromLDraw, ref refID, ref bounds, ref hasBounds, new HashSet<LDrawModel>());
			}

			// The camera looks at the model's middle from the front, far enough to see all of it.
			float distance = Mathf.Max(bounds.size.magnitude * 1.5f, 10f);
			camera.SetAttribute("fieldOfView", "80");
			camera.SetAttribute("distance", number(distance));
			Vector3 eye = bounds.center + new Vector3(0f, 0f, distance);
			camera.SetAttribute("transformation", string.Join(",", new string[] { "1", "0", "0", "0", "1", "0", "0", "0", "1", number(eye.x), number(eye.y), number(eye.z) }));

			root.AppendChild(doc.CreateElement("RigidSystems"));
			XmlElement groupSystems = doc.CreateElement("GroupSystems");
			groupSystems.AppendChild(doc.CreateElement("BrickGroupSystem"));
			root.AppendChild(groupSystems);
			root.AppendChild(doc.CreateElement("BuildingInstructions"));
			return doc;
		}

		static void addParts(XmlDocument doc, XmlElement bricks, LDrawModel model, Matrix4x4 parentMatrix, int parentColor,
			LDDLDrawConverter maps, Dictionary<string, string> lddFromLDraw, Dictionary<int, string> materialFromLDraw,
			ref int refID, ref Bounds bounds, ref bool hasBounds, HashSet<LDrawModel> path)
		{
			// A model that places itself (directly or not) is not followed round again.
			if (!path.Add(model))
				return;

			foreach (LDrawPart part in model.SubLDrawPartsList)
			{
				Matrix4x4 matrix = parentMatrix * part.TransformMatrix;
				int color = part.ColorCode == 16 ? parentColor : part.ColorCode;

				if (part.Model != null && part.Model.IsUserLevelSubModel)
				{
					addParts(doc, bricks, part.Model, matrix, color, maps, lddFromLDraw, materialFromLDraw, ref refID, ref bounds, ref hasBounds, path);
					continue;
				}

				// A bent flexible part or a changed assembly is the program's own copy of a catalog part.
				string ldrawName = part.Model != null && !string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.Model.OriginalFilename : part.PartName;
				ldrawName = ldrawName.ToLower();

				PartInfo info = part.Model != null ? part.Model.PartInfo : PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(ldrawName);
				if (info == null)
				{
					PartInfo unknown = new PartInfo();
					unknown.ldrawItemNo = ldrawName;
					unknown.description = part.Model != null ? part.Model.Description : string.Empty;
					NonExistingPartInfoList.Add(unknown);
					continue;
				}

				if (info.description != null && info.description.StartsWith("Sticker"))
				{
					MissingStickersInfoList.Add(info);
					continue;
				}

				string designID;
				if (!lddFromLDraw.TryGetValue(ldrawName, out designID))
				{
					designID = string.IsNullOrEmpty(info.lddItemNo) ? null : info.lddItemNo;
				}
				if (designID == null)
				{
					if (info.isAssembly)
						MissingAssemblyInfoList.Add(info);
					else
						MissingPartInfoList.Add(info);
					continue;
				}
				if (info.isDecorated)
				{
					MissingDecorationsInfoList.Add(info);
				}

				string material;
				if (!materialFromLDraw.TryGetValue(color, out material))
					material = DefaultMaterial;

				Matrix4x4 offset;
				if (!maps.transformaionMapFromLDD.TryGetValue(ldrawName, out offset))
					offset = Matrix4x4.identity;
				Matrix4x4 ldd = toLDD(matrix, offset);

				Vector3 position = new Vector3(ldd.m03, ldd.m13, ldd.m23);
				if (!hasBounds)
				{
					bounds = new Bounds(position, Vector3.zero);
					hasBounds = true;
				}
				else
				{
					bounds.Encapsulate(position);
				}

				string id = refID.ToString(CultureInfo.InvariantCulture);
				XmlElement brick = doc.CreateElement("Brick");
				brick.SetAttribute("refID", id);
				brick.SetAttribute("designID", designID);
				XmlElement partElem = doc.CreateElement("Part");
				partElem.SetAttribute("refID", id);
				partElem.SetAttribute("designID", designID);
				partElem.SetAttribute("materials", material);
				XmlElement bone = doc.CreateElement("Bone");
				bone.SetAttribute("refID", id);
				bone.SetAttribute("transformation", string.Join(",", new string[] {
					number(ldd.m00), number(ldd.m10), number(ldd.m20),
					number(ldd.m01), number(ldd.m11), number(ldd.m21),
					number(ldd.m02), number(ldd.m12), number(ldd.m22),
					number(ldd.m03), number(ldd.m13), number(ldd.m23) }));
				partElem.AppendChild(bone);
				brick.AppendChild(partElem);
				bricks.AppendChild(brick);
				refID++;
			}

			path.Remove(model);
		}

		/// <summary>
		/// The reverse of LDDLDrawConverter's part line: LDraw (LDU, y down) to LDD (LDD units, y
		/// up), then the part's offset taken off.
		/// </summary>
		static Matrix4x4 toLDD(Matrix4x4 ldraw, Matrix4x4 offset)
		{
			Matrix4x4 m = ldraw;
			m.m03 /= LDUPerLDDUnit;
			m.m13 /= LDUPerLDDUnit;
			m.m23 /= LDUPerLDDUnit;
			Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1, -1, -1));
			return flip * m * flip * offset.inverse;
		}

		static string number(float value)
		{
			float r = (float)System.Math.Round(value, 6);
			return (r == 0f ? 0f : r).ToString("0.######", CultureInfo.InvariantCulture);
		}
	}
}
