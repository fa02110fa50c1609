/*
 * Holds a set of offline data tools that run inside Unity as one MonoBehaviour. They merge and
 * regenerate the LDraw mapping XML, maintain the part-definition and element lists, build palette
 * (Bucket) files from inventory, sales and order exports, convert connectivity files between
 * formats, test part meshes for mirror symmetry, and export colour tables. Start runs only the
 * mosaic test, so every other tool has to be called on purpose. The tools read and write files
 * directly and draw on the PartIdInfoManager, ColorLibrary, BucketLibrary and ConnectivityLibrary
 * singletons. The only state the tools share is the colour-code generator and the connectivity
 * subtype counters and mapping. translateConnectivityInfo fills those counters and mapping through
 * convertConn, and it must run before translateConnectivityInfoIntoBinary, which reads its output
 * folder.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using LitJson;
using UnityEngine;


namespace TestScene
{
    /// <summary>
    /// Each tool is a private or public method that is started by hand. The fields below are the
    /// only state that outlives a single call, so running a tool twice on the same component
    /// continues from the counters the first run left behind.
    /// </summary>
    public class TestScene : MonoBehaviour
    {
        /// <summary>
        /// Result of checkSymetric. extractMirroredInfoFromMesh_CO turns it into a row label and
        /// rotation columns: Both writes "X&amp;Z Symetric", SymetricX writes a Y rotation of 180,
        /// SymetricZ and None write zero rotations.
        /// </summary>
        private enum SymetricT
        {
            None,
            Both,
            SymetricX,
            SymetricZ,
        }

        /// <summary>
        /// Next colour code handed out by generateStudioColorCode. The first call returns 1000 and
        /// the next returns 1001. The field is never reset, so a second generateColorDefinition run
        /// on the same component starts where the first one stopped.
        /// </summary>
        private int studioColorCodeGenerator = 1000;
        /// <summary>
        /// Base folder for both connectivity conversions. translateConnectivityInfo replaces it on
        /// the macOS editor, and the new value stays in the field, so a later
        /// translateConnectivityInfoIntoBinary reads from the same place.
        /// </summary>
        private string defaultConnectivityInfoDirectory = Environment.CurrentDirectory + "/";

        /// <summary>
        /// Per connectivity type (slider, hinge, ball, fixed), maps a source subtype to its
        /// renumbered subtype. translateConnectivityInfo loads it from the counter files,
        /// convertConn extends it, and translateConnectivityInfo writes it back.
        /// </summary>
        private Dictionary<PhysicalT, Dictionary<int, int>> subTypeMappingDic = new Dictionary<PhysicalT, Dictionary<int, int>>(); //logic 해석하려면 숫자변경 해주어야하므로필요
        /// <summary>
        /// Next free even subtype for each renumbered type. convertConn hands out a pair (n, n+1)
        /// and then adds 2. translateConnectivityInfo raises each counter above the largest value
        /// found in its counter file.
        /// </summary>
        private int sliderCounter = 2;
        private int hingeCounter = 2;
        private int ballCounter = 2;
        private int fixedCounter = 2;

        /// <summary>
        /// Unity calls Start once when the component is enabled. Only the mosaic test runs from
        /// here.
        /// </summary>
        void Start()
        {
            TestMethod_1();
        }

        /// <summary>
        /// Asks MosaicWindow to fill a width × 2 × height grid of BrickInfo for one size and logs
        /// layer 1 as rows of "YxX" cell sizes, one text row per z.
        /// </summary>
        private void TestMethod_1()
        {
            MosaicWindow ms = new MosaicWindow();

            MosaicConfig config = new MosaicConfig();

            // Each loop runs a single pass (i = 20, j = 23), so exactly one 20 × 23 mosaic is
            // built. Widening either bound sweeps more sizes, and each size logs its own block.
            for (int i = 20; i < 21; i++)
            {
                for (int j = 23; j < 24; j++)
                {
                    config.Width = i;
                    config.Height = j;

                    // The middle dimension has two layers. The k loop below starts at 1 and stops
                    // before 2, so only layer 1 is printed and layer 0 is ignored.
                    BrickInfo[,,] listOfSelectedItemPlane = new BrickInfo[config.Width, 2, config.Height];
                    ms.getPlateCombination(listOfSelectedItemPlane, config.Width, config.Height);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(i + ", " + j);
                    for (int k = 1; k < 2; k++)
                        for (int z = 0; z < config.Height; z++)
                        {
                            for (int x = 0; x < config.Width; x++)
                            {
                                // An empty cell passes the strings "0" and "0". A string ignores
                                // the "##" format spec, so the cell prints as "0x0 ".
                                if (listOfSelectedItemPlane[x, k, z] == null)
                                {
                                    sb.Append(string.Format("{0:##}x{1:##} ", "0", "0"));
                                }
                                else
                                {
                                    // SizeY is printed before SizeX. Under the custom "##" format
                                    // a numeric size of 0 prints as an empty string, unlike the
                                    // "0x0" used for a null cell.
                                    sb.Append(string.Format("{0:##}x{1:##} ", listOfSelectedItemPlane[x, k, z].SizeY, listOfSelectedItemPlane[x, k, z].SizeX));
                                }
                            }
                            sb.AppendLine();
                        }
                    Debug.Log(sb.ToString());
                }
            }
        }




        /// <summary>
        /// Merges two mapping XML files into one. The first file (the _Old dictionaries) is the
        /// base. Each entry of the second file is added when the base lacks the key or already
        /// agrees. When both files have the key with different values, the difference is logged and
        /// the base value is kept. The merged dictionaries are then written out through the
        /// overload below.
        /// </summary>
        private void GenerateLDrawXML()
        {
            Dictionary<string, string> LDrawToLEGOMaterial_Old, LDrawToLEGOBrick_Old, LEGOToLDrawMaterial_Old, LEGOToLDrawBrick_Old, LDrawToLegoAssembly_Old;
            Dictionary<string, Matrix4x4> LDrawBrickToTransformation_Old;
            LoadLdrawXML(StudioPathInfoManager.AppFolderPath + "data/ldraw_old.xml", out LDrawToLEGOMaterial_Old, out LDrawToLEGOBrick_Old, out LEGOToLDrawMaterial_Old, out LEGOToLDrawBrick_Old, out LDrawBrickToTransformation_Old, out LDrawToLegoAssembly_Old);


            Dictionary<string, string> LDrawToLEGOMaterial, LDrawToLEGOBrick, LEGOToLDrawMaterial, LEGOToLDrawBrick, LDrawToLegoAssembly;
            Dictionary<string, Matrix4x4> LDrawBrickToTransformation;
            LoadLdrawXML(StudioPathInfoManager.AppFolderPath + "data/ldraw_slswww.xml", out LDrawToLEGOMaterial, out LDrawToLEGOBrick, out LEGOToLDrawMaterial, out LEGOToLDrawBrick, out LDrawBrickToTransformation, out LDrawToLegoAssembly);

            string logFilePath = "/Users/devuser/Downloads/log.txt";
            // The log file is emptied first because every difference found below is appended to
            // it.
            File.WriteAllText(logFilePath, string.Empty);

            // Example: the base has ldraw "4" → lego "21" and the second file has "4" → "194". The
            // pair is logged with lego_1 = 194 and lego_2 = 21, and the base keeps 21. A key the
            // base lacks, such as "999", is copied in.
            foreach (var kv in LDrawToLEGOMaterial)
            {

                if (LDrawToLEGOMaterial_Old.ContainsKey(kv.Key) && LDrawToLEGOMaterial_Old[kv.Key] != kv.Value)
                {
                    string msg = string.Format("Diff ldraw to lego Material Mapping: ldraw: {0} lego_1: {1} lego_2: {2}\r\n", kv.Key, kv.Value, LDrawToLEGOMaterial_Old[kv.Key]);
                    Debug.Log(msg);
                    File.AppendAllText(logFilePath, msg);

                }
                else
                {
                    // This branch runs both when the key is missing and when the values match. In
                    // the second case the write changes nothing.
                    LDrawToLEGOMaterial_Old[kv.Key] = kv.Value;
                }
            }

            foreach (var kv in LEGOToLDrawMaterial)
            {

                if (LEGOToLDrawMaterial_Old.ContainsKey(kv.Key) && LEGOToLDrawMaterial_Old[kv.Key] != kv.Value)
                {
                    string msg = string.Format("Diff lego to ldraw Material Mapping: lego: {0} ldraw_1: {1} ldraw_2: {2}\r\n", kv.Key, kv.Value, LEGOToLDrawMaterial_Old[kv.Key]);
                    Debug.Log(msg);
                    File.AppendAllText(logFilePath, msg);

                }
                else
                {
                    LEGOToLDrawMaterial_Old[kv.Key] = kv.Value;
                }
            }


            foreach (var kv in LDrawToLEGOBrick)
            {

                if (LDrawToLEGOBrick_Old.ContainsKey(kv.Key) && LDrawToLEGOBrick_Old[kv.Key] != kv.Value)
                {
                    string msg = string.Format("Diff ldraw to lego Mapping: ldraw: {0} lego_1: {1} lego_2: {2}\r\n", kv.Key, kv.Value, LDrawToLEGOBrick_Old[kv.Key]);
                    Debug.Log(msg);
                    File.AppendAllText(logFilePath, msg);

                }
                else
                {
                    LDrawToLEGOBrick_Old[kv.Key] = kv.Value;
                }
            }
            foreach (var kv in LEGOToLDrawBrick)
            {

                if (LEGOToLDrawBrick_Old.ContainsKey(kv.Key) && LEGOToLDrawBrick_Old[kv.Key] != kv.Value)
                {
                    string msg = string.Format("Diff lego to ldraw Mapping: lego: {0} ldraw_1: {1} ldraw_2: {2}\r\n", kv.Key, kv.Value, LEGOToLDrawBrick_Old[kv.Key]);
                    Debug.Log(msg);
                    File.AppendAllText(logFilePath, msg);
                }
                else
                {
                    LEGOToLDrawBrick_Old[kv.Key] = kv.Value;
                }
            }
            foreach (var kv in LDrawToLegoAssembly)
            {

                if (LDrawToLegoAssembly_Old.ContainsKey(kv.Key) && LDrawToLegoAssembly_Old[kv.Key] != kv.Value)
                {
                    string msg = string.Format("Diff ldraw to lego assembly Mapping: lego: {0} ldraw_1: {1} ldraw_2: {2}\r\n", kv.Key, kv.Value, LDrawToLegoAssembly_Old[kv.Key]);
                    Debug.Log(msg);
                    File.AppendAllText(logFilePath, msg);
                }
                else
                {
                    LDrawToLegoAssembly_Old[kv.Key] = kv.Value;
                }
            }

            string outputFilePath = "/Users/devuser/Downloads/ldraw.xml";
            // Transformations come only from the first file's dictionary. The second file's
            // LDrawBrickToTransformation is loaded but not used here, so new bricks get identity
            // transforms in the output.
            XmlDocument result = GenerateLDrawXML(LDrawToLEGOMaterial_Old, LEGOToLDrawMaterial_Old, LDrawToLEGOBrick_Old, LEGOToLDrawBrick_Old, LDrawBrickToTransformation_Old, LDrawToLegoAssembly_Old);
            result.Save(outputFilePath);
        }

        /// <summary>
        /// Builds a mapping document whose "type" attributes let LoadLdrawXML rebuild both lookup
        /// directions exactly. A consistent pair (lego A ↔ ldraw p) becomes one row with an empty
        /// type. A one-way entry becomes a "from_lego" or "to_lego" row, which the loader applies
        /// to only one dictionary. Rows are written in this order: materials lego-side, materials
        /// ldraw-side, transformations lego-side, transformations ldraw-side, then assemblies.
        /// </summary>
        private XmlDocument GenerateLDrawXML(Dictionary<string, string> LDrawToLEGOMaterial, Dictionary<string, string> LEGOToLDrawMaterial, Dictionary<string, string> LDrawToLEGOBrick, Dictionary<string, string> LEGOToLDrawBrick, Dictionary<string, Matrix4x4> LDrawBrickToTransformation, Dictionary<string, string> LDrawAssembly)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement mappingElem = xmlDocument.CreateElement("LDrawMapping");
            xmlDocument.AppendChild(mappingElem);

            // The root carries fixed attributes. The loaders here read only the child elements and
            // ignore these.
            mappingElem.SetAttribute("comment", "Privinex Custom");
            mappingElem.SetAttribute("versionMajor", "1");
            mappingElem.SetAttribute("versionMinor", "0");

            // Every LEGO→LDraw entry is written. It is tagged "from_lego" when the LDraw side does
            // not map back to the same LEGO id, so the reverse lookup is not changed on load.
            foreach (var kv in LEGOToLDrawMaterial)
            {
                XmlElement materialItem = xmlDocument.CreateElement("Material");
                mappingElem.AppendChild(materialItem);
                string lego = kv.Key;
                string ldraw = kv.Value;

                materialItem.SetAttribute("ldraw", ldraw);
                materialItem.SetAttribute("lego", lego);

                string type = string.Empty;
                // Example: lego A → ldraw p while ldraw p → lego B. Row (p, A) is tagged from_lego
                // here, and the next loop adds (p, B) as to_lego unless lego B maps back to p.
                if (!LDrawToLEGOMaterial.ContainsKey(ldraw) || LDrawToLEGOMaterial[ldraw] != lego)
                {
                    type = "from_lego";
                }
                materialItem.SetAttribute("type", type);
            }

            // Writes only the ldraw→lego pairs the first loop did not already write as a
            // consistent pair, so a two-way pair never appears twice.
            foreach (var kv in LDrawToLEGOMaterial)
            {

                string lego = kv.Value;
                string ldraw = kv.Key;
                // Matches the first loop's empty-type case. Skipping here keeps the material list
                // free of duplicate rows.
                if (LEGOToLDrawMaterial.ContainsKey(lego) && LEGOToLDrawMaterial[lego] == ldraw)
                {
                    continue;
                }
                XmlElement materialItem = xmlDocument.CreateElement("Material");
                mappingElem.AppendChild(materialItem);

                materialItem.SetAttribute("ldraw", ldraw);
                materialItem.SetAttribute("lego", lego);

                string type = string.Empty;
                // If the LEGO id does not point back to this LDraw id, the row becomes "to_lego", so
                // loading it does not change the forward mapping.
                if (!LEGOToLDrawMaterial.ContainsKey(lego) || LEGOToLDrawMaterial[lego] != ldraw)
                {
                    type = "to_lego";
                }
                materialItem.SetAttribute("type", type);
            }
            // Transformation rows follow the same row typing as materials. In addition, each row
            // stores the brick's rotation and offset from LDrawBrickToTransformation, looked up by
            // the ldraw id.
            foreach (var kv in LEGOToLDrawBrick)
            {

                XmlElement transformationItem = xmlDocument.CreateElement("Transformation");
                mappingElem.AppendChild(transformationItem);
                string lego = kv.Key;
                string ldraw = kv.Value;

                transformationItem.SetAttribute("ldraw", ldraw);
                transformationItem.SetAttribute("lego", lego);

                string type = string.Empty;
                if (!LDrawToLEGOBrick.ContainsKey(ldraw) || LDrawToLEGOBrick[ldraw] != lego)
                {
                    type = "from_lego";
                }
                transformationItem.SetAttribute("type", type);

                Matrix4x4 mat;
                // A brick with no stored transform is logged as a lego/ldraw pair and written with
                // the identity matrix, which gives angle 0 and translation 0, 0, 0.
                if (!LDrawBrickToTransformation.TryGetValue(kv.Value, out mat))
                {
                    Debug.Log(string.Format("lego: {0}, ldraw: {1}", lego, ldraw));
                    mat = Matrix4x4.identity;
                }
                float angle = 0;
                Vector3 axis = Vector3.zero;
                // ToAngleAxis returns degrees, and the file stores radians. LoadLdrawXML
                // multiplies by Rad2Deg to undo this. A 90° turn is written as about 1.5708.
                mat.rotation.ToAngleAxis(out angle, out axis);
                // Column 3 of a TRS matrix is its translation. Scale is not written, and the
                // loaders rebuild every matrix with scale one.
                Vector3 pos = mat.GetColumn(3);

                // Invariant culture keeps '.' as the decimal mark whatever the machine's locale,
                // which matches the invariant float.Parse calls in LoadLdrawXML.
                transformationItem.SetAttribute("angle", (angle * Mathf.Deg2Rad).ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ax", axis.x.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ay", axis.y.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("az", axis.z.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("tx", pos.x.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ty", pos.y.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("tz", pos.z.ToString(CultureInfo.InvariantCulture));

            }

            // Writes the ldraw→lego brick pairs not already written as consistent pairs, except
            // ids that appear in the assembly dictionary.
            foreach (var kv in LDrawToLEGOBrick)
            {
                string lego = kv.Value;
                string ldraw = kv.Key;
                if (LEGOToLDrawBrick.ContainsKey(lego) && LEGOToLDrawBrick[lego] == ldraw)
                {
                    continue;
                }
                // An ldraw id listed as an assembly gets only the Assembly row below and never a
                // to_lego Transformation row, so on reload the assembly dictionary is its only
                // ldraw→lego entry.
                if (LDrawAssembly.ContainsKey(kv.Key))
                {
                    continue;
                }
                XmlElement transformationItem = xmlDocument.CreateElement("Transformation");
                mappingElem.AppendChild(transformationItem);

                transformationItem.SetAttribute("ldraw", ldraw);
                transformationItem.SetAttribute("lego", lego);

                string type = string.Empty;
                if (!LEGOToLDrawBrick.ContainsKey(lego) || LEGOToLDrawBrick[lego] != ldraw)
                {
                    type = "to_lego";
                }
                transformationItem.SetAttribute("type", type);

                Matrix4x4 mat;
                // Unlike the lego-side loop, a missing transform falls back to identity here
                // without a log line.
                if (!LDrawBrickToTransformation.TryGetValue(kv.Key, out mat))
                {
                    mat = Matrix4x4.identity;
                }
                float angle = 0;
                Vector3 axis = Vector3.zero;
                mat.rotation.ToAngleAxis(out angle, out axis);
                Vector3 pos = mat.GetColumn(3);

                transformationItem.SetAttribute("angle", (angle * Mathf.Deg2Rad).ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ax", axis.x.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ay", axis.y.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("az", axis.z.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("tx", pos.x.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("ty", pos.y.ToString(CultureInfo.InvariantCulture));
                transformationItem.SetAttribute("tz", pos.z.ToString(CultureInfo.InvariantCulture));
            }

            // Assembly rows always have an empty type. Both loaders read only their ldraw and lego
            // attributes.
            foreach (KeyValuePair<string, string> kv in LDrawAssembly)
            {
                XmlElement assemblyElem = xmlDocument.CreateElement("Assembly");
                mappingElem.AppendChild(assemblyElem);
                assemblyElem.SetAttribute("ldraw", kv.Key);
                assemblyElem.SetAttribute("lego", kv.Value);
                assemblyElem.SetAttribute("type", string.Empty);
            }
            return xmlDocument;
        }
        /// <summary>
        /// Returns the OuterXml of every Transformation element whose ldraw attribute is in the
        /// given list, each followed by CRLF, in document order. With no match the result is an
        /// empty string.
        /// </summary>
        private string GenerateNewLDrawBrick(string path, List<string> newLdrawBrickIDList)
        {
            StringBuilder result = new StringBuilder();
            string xmlString = File.ReadAllText(path);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlString);
            XmlElement mappingElem = xmlDocument.DocumentElement;
            XmlNodeList transformationNodeList = mappingElem.SelectNodes("Transformation");
            foreach (XmlNode transformationNode in transformationNodeList)
            {
                string ldrawItemNo = transformationNode.Attributes["ldraw"].Value;
                // List.Contains is an ordinal, case-sensitive linear search. A Transformation
                // element without an ldraw attribute makes Attributes["ldraw"] null and throws
                // here.
                if (newLdrawBrickIDList.Contains(ldrawItemNo))
                {
                    result.Append(transformationNode.OuterXml + "\r\n");
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Reads the layout GenerateLDrawXML writes and fills six new dictionaries. It reads
        /// Material rows into the two material maps, Transformation rows into the two brick maps
        /// plus one matrix per ldraw id, and Assembly rows into the assembly map. Any row missing
        /// type, lego or ldraw throws.
        /// </summary>
        private void LoadLdrawXML(string path, out Dictionary<string, string> LDrawToLEGOMaterial, out Dictionary<string, string> LDrawToLEGOBrick, out Dictionary<string, string> LEGOToLDrawMaterial, out Dictionary<string, string> LEGOToLDrawBrick, out Dictionary<string, Matrix4x4> LDrawBrickToTransformation, out Dictionary<string, string> LDrawToLegoAssembly)
        {
            string xmlString = File.ReadAllText(path);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlString);
            XmlElement mappingElem = xmlDocument.DocumentElement;
            LDrawToLEGOMaterial = new Dictionary<string, string>();
            LEGOToLDrawMaterial = new Dictionary<string, string>();
            XmlNodeList materialNodeList = mappingElem.SelectNodes("Material");
            foreach (XmlNode materialNode in materialNodeList)
            {
                // An empty type fills both directions. from_lego fills only lego→ldraw and to_lego
                // only ldraw→lego. Any other type value leaves both material maps unchanged.
                string type = materialNode.Attributes["type"].Value;
                string lego = materialNode.Attributes["lego"].Value;
                string ldraw = materialNode.Attributes["ldraw"].Value;
                // Later rows with the same key overwrite earlier ones in these maps.
                if (type == string.Empty)
                {
                    LDrawToLEGOMaterial[ldraw] = lego;
                    LEGOToLDrawMaterial[lego] = ldraw;
                }
                else if (type == "from_lego")
                {
                    LEGOToLDrawMaterial[lego] = ldraw;
                }
                else if (type == "to_lego")
                {
                    LDrawToLEGOMaterial[ldraw] = lego;
                }
            }

            LDrawToLEGOBrick = new Dictionary<string, string>();
            LEGOToLDrawBrick = new Dictionary<string, string>();
            LDrawBrickToTransformation = new Dictionary<string, Matrix4x4>();
            XmlNodeList transformationNodeList = mappingElem.SelectNodes("Transformation");
            foreach (XmlNode transformationNode in transformationNodeList)
            {
                string type = transformationNode.Attributes["type"].Value;
                string lego = transformationNode.Attributes["lego"].Value;
                string ldraw = transformationNode.Attributes["ldraw"].Value;
                // The brick maps follow the same type rules as materials. The transform below is
                // parsed and stored whatever the type is, even for an unknown type.
                if (type == string.Empty)
                {
                    LDrawToLEGOBrick[ldraw] = lego;
                    LEGOToLDrawBrick[lego] = ldraw;
                }
                else if (type == "from_lego")
                {
                    LEGOToLDrawBrick[lego] = ldraw;
                }
                else if (type == "to_lego")
                {
                    LDrawToLEGOBrick[ldraw] = lego;
                }
                // Rebuilds the matrix from translation (tx, ty, tz) and a rotation of angle
                // radians converted to degrees about (ax, ay, az), with scale one. An angle of
                // 3.1415927 about (0, 1, 0) gives a 180° turn around Y.
                Matrix4x4 mat = Matrix4x4.TRS(new Vector3(float.Parse(transformationNode.Attributes["tx"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ty"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["tz"].Value, CultureInfo.InvariantCulture)), Quaternion.AngleAxis(float.Parse(transformationNode.Attributes["angle"].Value, CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(transformationNode.Attributes["ax"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ay"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["az"].Value, CultureInfo.InvariantCulture))), Vector3.one);

                // The first transform seen for an ldraw id is kept. The from_lego and to_lego rows
                // of one brick share an ldraw id, so later rows are only compared entry by entry
                // with Mathf.Approximately and give a warning when any entry differs.
                if (!LDrawBrickToTransformation.ContainsKey(ldraw))
                {
                    LDrawBrickToTransformation.Add(ldraw, mat);
                }
                else
                {
                    Matrix4x4 org = LDrawBrickToTransformation[ldraw];
                    if (!Mathf.Approximately(org.m00, mat.m00)
                        || !Mathf.Approximately(org.m10, mat.m10)
                        || !Mathf.Approximately(org.m20, mat.m20)
                        || !Mathf.Approximately(org.m30, mat.m30)
                        || !Mathf.Approximately(org.m01, mat.m01)
                        || !Mathf.Approximately(org.m11, mat.m11)
                        || !Mathf.Approximately(org.m21, mat.m21)
                        || !Mathf.Approximately(org.m31, mat.m31)
                        || !Mathf.Approximately(org.m02, mat.m02)
                        || !Mathf.Approximately(org.m12, mat.m12)
                        || !Mathf.Approximately(org.m22, mat.m22)
                        || !Mathf.Approximately(org.m32, mat.m32)
                        || !Mathf.Approximately(org.m03, mat.m03)
                        || !Mathf.Approximately(org.m13, mat.m13)
                        || !Mathf.Approximately(org.m23, mat.m23)
                        || !Mathf.Approximately(org.m33, mat.m33))
                    {
                        Debug.LogWarning("Duplicate transformation");
                    }
                }
            }
            LDrawToLegoAssembly = new Dictionary<string, string>();
            XmlNodeList assemblyNodeList = mappingElem.SelectNodes("Assembly");

            foreach (XmlNode assemblyNode in assemblyNodeList)
            {
                // Dictionary.Add throws on a second Assembly row with the same ldraw id, which
                // stops the whole load.
                LDrawToLegoAssembly.Add(assemblyNode.Attributes["ldraw"].Value, assemblyNode.Attributes["lego"].Value);
            }
            Debug.Log("assemblyNodes: " + assemblyNodeList.Count);
        }
        /// <summary>
        /// Reads the same three element kinds from the older layout, which has no type attribute.
        /// Every Material and Transformation row fills both directions, and a later row overwrites
        /// an earlier one with the same key.
        /// </summary>
        private void LoadOldLdrawXML(string path, out Dictionary<string, string> LDrawToLEGOMaterial, out Dictionary<string, string> LDrawToLEGOBrick, out Dictionary<string, string> LEGOToLDrawMaterial, out Dictionary<string, string> LEGOToLDrawBrick, out Dictionary<string, Matrix4x4> LDrawBrickToTransformation, out Dictionary<string, string> LDrawToLegoAssembly)
        {
            string xmlString = File.ReadAllText(path);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlString);
            XmlElement mappingElem = xmlDocument.DocumentElement;
            LDrawToLEGOMaterial = new Dictionary<string, string>();
            LEGOToLDrawMaterial = new Dictionary<string, string>();
            XmlNodeList materialNodeList = mappingElem.SelectNodes("Material");
            foreach (XmlNode materialNode in materialNodeList)
            {
                string lego = materialNode.Attributes["lego"].Value;
                string ldraw = materialNode.Attributes["ldraw"].Value;
                LDrawToLEGOMaterial[ldraw] = lego;
                LEGOToLDrawMaterial[lego] = ldraw;
            }

            LDrawToLEGOBrick = new Dictionary<string, string>();
            LEGOToLDrawBrick = new Dictionary<string, string>();
            LDrawBrickToTransformation = new Dictionary<string, Matrix4x4>();
            XmlNodeList transformationNodeList = mappingElem.SelectNodes("Transformation");
            foreach (XmlNode transformationNode in transformationNodeList)
            {
                string ldraw = transformationNode.Attributes["ldraw"].Value;
                // Without a lego attribute, the lego id is the ldraw name minus its last four
                // characters, so "abc.dat" gives "abc". Substring runs before the attribute check,
                // so an ldraw name shorter than four characters throws even when a lego attribute
                // exists.
                string lego = ldraw.Substring(0, ldraw.Length - 4);
                if (transformationNode.Attributes["lego"] != null)
                {
                    lego = transformationNode.Attributes["lego"].Value;
                }
                LDrawToLEGOBrick[ldraw] = lego;
                LEGOToLDrawBrick[lego] = ldraw;

                Matrix4x4 mat = Matrix4x4.TRS(new Vector3(float.Parse(transformationNode.Attributes["tx"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ty"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["tz"].Value, CultureInfo.InvariantCulture)), Quaternion.AngleAxis(float.Parse(transformationNode.Attributes["angle"].Value, CultureInfo.InvariantCulture) * Mathf.Rad2Deg, new Vector3(float.Parse(transformationNode.Attributes["ax"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["ay"].Value, CultureInfo.InvariantCulture), float.Parse(transformationNode.Attributes["az"].Value, CultureInfo.InvariantCulture))), Vector3.one);

                if (!LDrawBrickToTransformation.ContainsKey(ldraw))
                {
                    LDrawBrickToTransformation.Add(ldraw, mat);
                }
                else
                {
                    Matrix4x4 org = LDrawBrickToTransformation[ldraw];
                    if (!Mathf.Approximately(org.m00, mat.m00)
                        || !Mathf.Approximately(org.m10, mat.m10)
                        || !Mathf.Approximately(org.m20, mat.m20)
                        || !Mathf.Approximately(org.m30, mat.m30)
                        || !Mathf.Approximately(org.m01, mat.m01)
                        || !Mathf.Approximately(org.m11, mat.m11)
                        || !Mathf.Approximately(org.m21, mat.m21)
                        || !Mathf.Approximately(org.m31, mat.m31)
                        || !Mathf.Approximately(org.m02, mat.m02)
                        || !Mathf.Approximately(org.m12, mat.m12)
                        || !Mathf.Approximately(org.m22, mat.m22)
                        || !Mathf.Approximately(org.m32, mat.m32)
                        || !Mathf.Approximately(org.m03, mat.m03)
                        || !Mathf.Approximately(org.m13, mat.m13)
                        || !Mathf.Approximately(org.m23, mat.m23)
                        || !Mathf.Approximately(org.m33, mat.m33))
                    {
                        Debug.LogWarning("Duplicate transformation");
                    }
                }
            }
            LDrawToLegoAssembly = new Dictionary<string, string>();
            XmlNodeList assemblyNodeList = mappingElem.SelectNodes("Assembly");

            foreach (XmlNode assemblyNode in assemblyNodeList)
            {
                LDrawToLegoAssembly.Add(assemblyNode.Attributes["ldraw"].Value, assemblyNode.Attributes["lego"].Value);
            }
            Debug.Log("assemblyNodes: " + assemblyNodeList.Count);
        }
        /// <summary>
        /// Coroutine, so it only runs through StartCoroutine. It registers a host handler, joins a
        /// member handler one second later, sends a leave message from the host twice, one second
        /// apart, then terminates both handlers.
        /// </summary>
        private IEnumerator TestGameServer_CO()
        {
            // Each handler gets two URIs built from CollaborationManager's server address and
            // port: the register or join request, then a host or client request. The host also
            // passes the server's own IP and port 6010.
            string uri = string.Format("http://{0}:{1}/register?hostname={2}&pwd={3}&ip={4}&port={5}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort, "devuser", "<password>", CollaborationManager.GameServerIP, 6010);
            string reqURI = string.Format("http://{0}:{1}/host?hostname={2}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort, "devuser");

            CollaborationWebClientHandler webClientHandlerForHost = new CollaborationWebClientHandler(uri, reqURI);
            // Each WaitForSeconds(1) suspends the coroutine for about one second of game time
            // before the next step starts.
            yield return new WaitForSeconds(1);

            string uri2 = string.Format("http://{0}:{1}/join?hostname={2}&pwd={3}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort, "devuser", "<password>");
            string reqURI2 = string.Format("http://{0}:{1}/client?hostname={2}", CollaborationManager.GameServerIP, CollaborationManager.GameServerPort, "devuser");
            CollaborationWebClientHandler webClientHandlerForMember = new CollaborationWebClientHandler(uri2, reqURI2);
            yield return new WaitForSeconds(1);
            // The message names the same id as both initiatorId and builderId. It is wrapped in a
            // list because sendImmediate takes a batch.
            Collaboration_LeaveABuilder msg = new Collaboration_LeaveABuilder();
            msg.initiatorId = msg.builderId = "PriviNexTest01";
            List<Collaboration_MessageA> msgList = new List<Collaboration_MessageA>();
            msgList.Add(msg);
            webClientHandlerForHost.sendImmediate(msgList);
            yield return new WaitForSeconds(1);
            webClientHandlerForHost.sendImmediate(msgList);
            yield return new WaitForSeconds(1);
            // Both handlers are terminated only after the second send's one-second wait.
            webClientHandlerForHost.terminate();
            webClientHandlerForMember.terminate();
            Debug.Log("Terminated.");
        }
        /// <summary>
        /// Builds a tab-separated table of part file name, design name, LDraw file and BL item
        /// number. First it collects the design name from each primitive XML file, then maps the
        /// file name to an LDraw name and a BL item number. Rows without a BL item number are left
        /// out.
        /// </summary>
        private void GenerateLddPartsList()
        {
            string filePath = "/Users/devuser/PriviNex Studio/Assets/db/Primitives";
            string[] xmlFilePathList = Directory.GetFiles(filePath);
            Dictionary<string, string> nameMap = new Dictionary<string, string>();
            foreach (string xmlFilePath in xmlFilePathList)
            {
                // Only files ending in ".xml" are parsed. The test is case-sensitive, so ".XML"
                // files are skipped.
                if (!xmlFilePath.EndsWith(".xml"))
                {
                    continue;
                }
                XmlDocument mDoc = new XmlDocument();
                // The file is read fully into memory and parsed from a MemoryStream, which the
                // using block disposes.
                using (MemoryStream mStream = new MemoryStream(File.ReadAllBytes(xmlFilePath)))
                {
                    try
                    {
                        mDoc.Load(mStream);
                        XmlElement rootElem = mDoc.SelectSingleNode("LEGOPrimitive") as XmlElement;
                        XmlElement annotElem = rootElem.SelectSingleNode("Annotations") as XmlElement;
                        // A missing LEGOPrimitive or Annotations element yields null and throws.
                        // The catch below logs it and moves on to the next file.
                        XmlNodeList annotNodeList = annotElem.SelectNodes("Annotation");
                        foreach (object annotObj in annotNodeList)
                        {
                            XmlElement annotationElem = annotObj as XmlElement;
                            string designname = annotationElem.GetAttribute("designname");
                            if (string.IsNullOrEmpty(designname))
                            {
                                continue;
                            }
                            // nameMap.Add throws when a second annotation in the same file has a
                            // design name. The catch then ends that file, so each file keeps its
                            // first design name.
                            nameMap.Add(Path.GetFileNameWithoutExtension(xmlFilePath), designname);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
                }
            }

            LDDLDrawConverter converter = LDDLDrawConverter.Instacne;
            string outputFilePath = "/Users/devuser/LegoIdToBLItem.tsv";
            File.WriteAllText(outputFilePath, "LEGO DesignID\tLEGO Name\tLDraw ID\tBL ID\r\n");
            foreach (var kv in nameMap)
            {
                string blItemNo = string.Empty;
                string ldrawName = null;
                // brickMapFromLDD is keyed by the primitive's file name. When it has no entry, the
                // file name plus ".dat" is used as the LDraw name.
                converter.brickMapFromLDD.TryGetValue(kv.Key, out ldrawName);
                if (string.IsNullOrEmpty(ldrawName))
                {
                    ldrawName = kv.Key + ".dat";
                }
                blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(ldrawName);
                if (string.IsNullOrEmpty(blItemNo))
                {
                    continue;
                }
                // Rows are appended one at a time under the header that WriteAllText wrote first.
                File.AppendAllText(outputFilePath, string.Format("{0}\t{1}\t{2}\t{3}\r\n", kv.Key, kv.Value, ldrawName, blItemNo));
            }
        }
        /// <summary>
        /// Logs 60 LDraw type-1 lines (colour 16, position, 3×3 matrix, file) that place pieces in
        /// a row along x, 6.25 apart and mirrored about x = 0. The loop from 29 down to 0 writes
        /// the negative side, giving x = −184.375, …, −9.375, −3.125. The second loop writes +3.125
        /// up to +184.375.
        /// </summary>
        private void generate43675()
        {
            string result = string.Empty;

            for (int i = 29; i >= 0; i--)
            {
                if (i == 29)
                {
                    // The outermost piece on each side uses 79.dat and every other piece uses
                    // 80.dat. On the negative end the first matrix entry is −1, which mirrors the
                    // piece in x. The number is formatted in the current culture, so a
                    // comma-decimal locale prints "3,125".
                    result += string.Format("1 16 {0} 0 0 0 -1 0 1 0 0 0 0 -1 79.dat\r\n", i * (-6.25f) - 3.125f);
                }
                else
                {
                    result += string.Format("1 16 {0} 0 0 0 1 0 1 0 0 0 0 -1 80.dat\r\n", i * (-6.25f) - 3.125f);
                }
            }
            for (int i = 0; i < 30; i++)
            {
                if (i == 29)
                {
                    result += string.Format("1 16 {0} 0 0 0 1 0 1 0 0 0 0 -1 79.dat\r\n", i * 6.25f + 3.125f);
                }
                else
                {
                    result += string.Format("1 16 {0} 0 0 0 1 0 1 0 0 0 0 -1 80.dat\r\n", i * 6.25f + 3.125f);
                }
            }
            Debug.Log(result);
        }

        /// <summary>
        /// Derives a BL catID → Studio category table. It loads the pcc JSON so each item key knows
        /// its catID, then walks the part definition file, and the first categorised part found in
        /// each catID supplies the index, sub index and easy index written out.
        /// </summary>
        void generateBLToStudioCategoryMap()
        {
            string pccFile = "/Users/devuser/Downloads/pcc20190217_181437.json";
            string partItemInfoFile = StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2_Ori.txt";
            string blToStudioCategoryFile = StudioPathInfoManager.MappingInfoDirectory + "BlToStudioCategoryMapping.txt";

            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(pccFile));
            Dictionary<string, PartInfo> itemKeyToPartInfo = new Dictionary<string, PartInfo>();
            Dictionary<string, PartInfo> catIDToPartDefinationDic = new Dictionary<string, PartInfo>();
            PartInfo partInfo;
            for (int i = 0; i < jsonData.Count; i++)
            {
                partInfo = new PartInfo();
                // Item numbers and keys are lowercased before use. The description field
                // temporarily holds the catID here. A repeated itemID makes Add throw.
                string blItemNo = jsonData[i]["itemNo"].ToString().ToLower();
                string itemKey = jsonData[i]["itemID"].ToString().ToLower();
                string ldrawItemNo = string.Empty;
                string catID = jsonData[i]["catID"].ToString();
                partInfo.blItemNo = blItemNo;
                partInfo.blItemKey = itemKey;
                partInfo.studioItemNo = itemKey;
                partInfo.baseStudioItemNo = itemKey;
                partInfo.description = catID;
                itemKeyToPartInfo.Add(itemKey, partInfo);
            }
            string[] partItemLines = File.ReadAllLines(partItemInfoFile);
            // Starts at 1 to skip the header line. Rows with blCategoryIndex 0 have no Studio
            // category and are skipped.
            for (int i = 1; i < partItemLines.Length; i++)
            {
                partInfo = new PartInfo();
                partInfo.initWithLine(partItemLines[i]);
                if (partInfo.blCategoryIndex == 0)
                {
                    continue;
                }
                PartInfo pccPartInfo = null;
                if (itemKeyToPartInfo.TryGetValue(partInfo.blItemKey, out pccPartInfo))
                {
                    string blCatID = pccPartInfo.description;
                    // The first part seen for a catID sets its mapping. Later parts in the same
                    // catID are ignored even if their indices differ.
                    if (!catIDToPartDefinationDic.ContainsKey(blCatID))
                    {
                        catIDToPartDefinationDic.Add(blCatID, partInfo);
                    }
                }
            }

            File.WriteAllText(blToStudioCategoryFile, "catId\tindex\tsubIndex\teasyIndex\r\n");
            foreach (var kv in catIDToPartDefinationDic)
            {
                // Each row ends with a tab before CRLF, after the fourth column.
                File.AppendAllText(blToStudioCategoryFile, string.Format("{0}\t{1}\t{2}\t{3}\t\r\n", kv.Key, kv.Value.blCategoryIndex, kv.Value.blCategorySubIndex, kv.Value.easyCategoryIndex));
            }
        }
        /// <summary>
        /// Merges a newer pcc JSON download into the part definition file and the element list. It
        /// takes Studio categories from the catID table, marks decorated categories, fills in
        /// missing descriptions, fixes BL item numbers, appends parts that were not there before,
        /// then merges elements with elementInfoList.json. Both files are rewritten in place.
        /// </summary>
        void addNewBLItemsToStudio()
        {
            string pccFile = "/Users/devuser/Downloads/pcc20190306_223347.json";
            string partItemInfoFile = StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2_Ori.txt";
            string blToStudioCategoryFile = StudioPathInfoManager.MappingInfoDirectory + "BlToStudioCategoryMapping.txt";

            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(pccFile));
            Dictionary<string, PartInfo> itemKeyToPartInfo = new Dictionary<string, PartInfo>();
            Dictionary<string, PartInfo> catIDToPartDefinationDic = new Dictionary<string, PartInfo>();
            ElementInfo elementInfo;

            Dictionary<string, ElementInfo> newElementInfoDic = new Dictionary<string, ElementInfo>();
            List<ElementInfo> newElementInfoList = new List<ElementInfo>();
            PartInfo partInfo;
            string[] blToStudioCategoryLines = File.ReadAllLines(blToStudioCategoryFile);
            // Reads the table generateBLToStudioCategoryMap writes, skipping the header line. The
            // columns are catId, index, subIndex and easyIndex, and an empty or non-numeric cell
            // makes int.Parse throw.
            for (int i = 1; i < blToStudioCategoryLines.Length; i++)
            {
                string[] tokens = blToStudioCategoryLines[i].Split('\t');
                partInfo = new PartInfo();
                partInfo.blCategoryIndex = int.Parse(tokens[1]);
                partInfo.blCategorySubIndex = int.Parse(tokens[2]);
                partInfo.easyCategoryIndex = int.Parse(tokens[3]);
                catIDToPartDefinationDic.Add(tokens[0], partInfo);
            }
            for (int i = 0; i < jsonData.Count; i++)
            {
                partInfo = new PartInfo();
                string blItemNo = jsonData[i]["itemNo"].ToString().ToLower();
                string itemKey = jsonData[i]["itemID"].ToString().ToLower();
                // Items without an itemName are skipped entirely, including their element rows.
                if (jsonData[i]["itemName"] == null)
                {
                    continue;
                }

                string description = jsonData[i]["itemName"].ToString();
                // Only these three numeric entity forms are decoded, and the text after them is
                // kept. "&#40;" becomes "(;". Any other "&#" form is logged and written unchanged.
                description = description.Replace("&#40", "(").Replace("&#41", ")").Replace("&#39", "'");
                if (description.Contains("&#"))
                {
                    Debug.Log(description);
                }
                string catID = jsonData[i]["catID"].ToString();
                for (int j = 0; j < jsonData[i]["pccInfoList"].Count; j++)
                {
                    if (jsonData[i]["pccInfoList"][j]["elementID"] == null)
                    {
                        continue;
                    }
                    elementInfo = new ElementInfo();
                    elementInfo.elementId = jsonData[i]["pccInfoList"][j]["elementID"].ToString().ToLower();
                    elementInfo.blItemNo = blItemNo;
                    elementInfo.blColorCode = jsonData[i]["pccInfoList"][j]["blColorCode"].ToString().ToLower();
                    elementInfo.weight = jsonData[i]["pccInfoList"][j]["weight"].ToString().ToLower();
                    // Elements are deduplicated on id_itemNo_colour. The first one is kept and
                    // each later duplicate is logged next to it.
                    string key = elementInfo.elementId + "_" + elementInfo.blItemNo + "_" + elementInfo.blColorCode;
                    if (newElementInfoDic.ContainsKey(key))
                    {
                        Debug.Log(elementInfo + "<!-!>" + newElementInfoDic[key]);
                    }
                    else
                    {
                        newElementInfoDic.Add(key, elementInfo);
                        newElementInfoList.Add(elementInfo);
                    }

                }

                partInfo.blItemNo = blItemNo;
                partInfo.blItemKey = itemKey;
                partInfo.studioItemNo = itemKey;
                partInfo.baseStudioItemNo = itemKey;
                partInfo.description = description;

                // An unknown catID leaves the category indices and isDecorated at whatever
                // PartInfo starts with.
                if (catIDToPartDefinationDic.ContainsKey(catID))
                {
                    partInfo.blCategoryIndex = catIDToPartDefinationDic[catID].blCategoryIndex;
                    partInfo.blCategorySubIndex = catIDToPartDefinationDic[catID].blCategorySubIndex;
                    partInfo.easyCategoryIndex = catIDToPartDefinationDic[catID].easyCategoryIndex;

                    //check if it is decorated
                    if ((partInfo.blCategoryIndex == 7 && partInfo.blCategorySubIndex == 3) //Stickers
                        || (partInfo.blCategoryIndex == 14 && partInfo.blCategorySubIndex == 1) //Plate Base Printed
                        || (partInfo.blCategoryIndex == 14 && partInfo.blCategorySubIndex == 2) //Tile Base Printed-SNOT
                        || (partInfo.blCategoryIndex == 14 && partInfo.blCategorySubIndex == 3) //Tile Base Printed-Standard
                        || partInfo.blCategoryIndex == 22 //Glass
                        || partInfo.blCategoryIndex == 27 //Mosaics
                        || partInfo.blCategoryIndex == 30 //Mosaics - Nano
                        || partInfo.blCategoryIndex == 39 //Other - Pattern
                        || partInfo.blCategoryIndex == 46 //Printing/Logo
                        || partInfo.blCategoryIndex == 49 //Modulex - Printed
                        || partInfo.blCategoryIndex == 66 //Vehicle - Motorcycle
                        || (partInfo.blCategoryIndex == 81 && partInfo.blCategorySubIndex == 3) //Minifigure - Wizard Robe/Cloth
                        || (partInfo.blCategoryIndex == 82 && partInfo.blCategorySubIndex == 2) //Minifigure - Head Printed - Special 1
                        || partInfo.blCategoryIndex == 92 //Vehicle - Car
                        || partInfo.blCategoryIndex == 95 //Slope - Curved
                        || partInfo.blCategoryIndex == 98 //Vehicle - Trailer
                        || partInfo.blCategoryIndex == 105 //Vehicle - Tire/Track
                        || (partInfo.blCategoryIndex == 107 && partInfo.blCategorySubIndex == 1) //Minifigure - Accessories - Hat
                        || partInfo.blCategoryIndex == 110 //Vehicle - Space
                        || partInfo.blCategoryIndex == 112 //Vehicle - Bus
                        )
                    {
                        partInfo.isDecorated = true;
                    }
                }

                // A second JSON item with the same itemID makes Add throw, which ends the method
                // before any file is written.
                itemKeyToPartInfo.Add(itemKey, partInfo);
            }


            // All lines are read into memory before the next line truncates the same file.
            // Swapping these two steps would empty the file before it was read.
            string[] partItemLines = File.ReadAllLines(partItemInfoFile);

            // The header line is written back unchanged, and every row below is appended after it.
            File.WriteAllText(partItemInfoFile, partItemLines[0] + "\r\n");

            for (int i = 1; i < partItemLines.Length; i++)
            {
                partInfo = new PartInfo();
                partInfo.initWithLine(partItemLines[i]);
                // Rows without a BL item key are kept, but each is rewritten through PartInfo's
                // string form rather than copied as the original text.
                if (string.IsNullOrEmpty(partInfo.blItemKey))
                {
                    File.AppendAllText(partItemInfoFile, partInfo + "\r\n");
                    continue;
                }
                PartInfo pccPartInfo = null;
                // For a matching row, an existing description is kept and only an empty one is
                // filled. The JSON BL item number replaces a different one, with a log line.
                // Removing the key stops the item from being appended again below.
                if (itemKeyToPartInfo.TryGetValue(partInfo.blItemKey, out pccPartInfo))
                {
                    if (string.IsNullOrEmpty(partInfo.description))
                    {
                        partInfo.description = pccPartInfo.description;
                    }
                    itemKeyToPartInfo.Remove(partInfo.blItemKey);
                    if (!partInfo.blItemNo.Equals(pccPartInfo.blItemNo))
                    {
                        Debug.Log("Worng!!: \r\n" + partInfo + "\r\n" + pccPartInfo);
                        partInfo.blItemNo = pccPartInfo.blItemNo;
                    }
                }
                File.AppendAllText(partItemInfoFile, partInfo + "\r\n");
            }
            // Items left in the dictionary were not in the file, so they are appended as new rows
            // in dictionary order.
            foreach (var kv in itemKeyToPartInfo)
            {
                File.AppendAllText(partItemInfoFile, kv.Value + "\r\n");
            }

            string elementInfoJsonPath = StudioPathInfoManager.MappingInfoDirectory + "elementInfoList.json";

            // Existing elements are added only when their key did not come from the new download,
            // so the new download wins on conflicts. The merged list then replaces
            // elementInfoList.json.
            JsonData jsonData2 = JsonMapper.ToObject(File.ReadAllText(elementInfoJsonPath));
            for (int i = 0; i < jsonData2.Count; i++)
            {
                elementInfo = new ElementInfo();
                elementInfo.elementId = jsonData2[i]["elementId"].ToString().ToLower();
                elementInfo.blItemNo = jsonData2[i]["blItemNo"].ToString().ToLower();
                elementInfo.blColorCode = jsonData2[i]["blColorCode"].ToString().ToLower();
                elementInfo.weight = jsonData2[i]["weight"].ToString().ToLower();
                string key = elementInfo.elementId + "_" + elementInfo.blItemNo + "_" + elementInfo.blColorCode;
                if (!newElementInfoDic.ContainsKey(key))
                {
                    newElementInfoDic.Add(key, elementInfo);
                    newElementInfoList.Add(elementInfo);
                }
            }
            File.WriteAllText(elementInfoJsonPath, JsonMapper.ToJson(newElementInfoList));
        }
        /// <summary>
        /// Compares render angles from a tab-separated review sheet with the offsets currently
        /// loaded. It logs each BL item whose first mapping differs and changes nothing.
        /// </summary>
        void checkRenderAngleForADP()
        {
            string contestAngleExcel = "/Users/devuser/LegoCollabo/Angle - ADP Parts - Angle - ADP Parts_Reviewer.tsv";
            string[] lines = File.ReadAllLines(contestAngleExcel);
            // Starts at 1 to skip the header. Columns 0, 1, 5, 6 and 7 are read, so a line with
            // fewer than eight fields throws.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split('\t');
                string blItemNo = tokens[0];
                string ldrawItemNo = tokens[1];
                string x = tokens[5];
                string y = tokens[6];
                string z = tokens[7];
                // A blank angle cell counts as 0.
                if (string.IsNullOrEmpty(x))
                {
                    x = "0";
                }
                if (string.IsNullOrEmpty(y))
                {
                    y = "0";
                }
                if (string.IsNullOrEmpty(z))
                {
                    z = "0";
                }
                float
                xf = 0, yf = 0, zf = 0;
                // float.Parse uses the current culture. If a value fails, the line is logged and
                // the values parsed before it are kept: x "12" with y "abc" gives (12, 0, 0).
                try
                {
                    xf = float.Parse(x);
                    yf = float.Parse(y);
                    zf = float.Parse(z);
                }
                catch
                {
                    Debug.Log(lines[i]);
                }
                // A BL item number with no mapping returns null, and the next line throws on it.
                PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                // This is an exact float comparison. Any difference, however small, logs the BL
                // item with its Studio item number in brackets.
                if (pInfo.renderAngleOffset.x != xf || pInfo.renderAngleOffset.y != yf || pInfo.renderAngleOffset.z != zf)
                {
                    Debug.Log(blItemNo + "(" + pInfo.studioItemNo + ")");
                }
            }
        }

        /// <summary>
        /// Writes the review sheet's render angles into the loaded mappings, then rebuilds
        /// renderRotationInfo.txt from every BL item whose first mapping has a large enough offset.
        /// </summary>
        void generateRenderAngleForADP()
        {
            string contestAngleExcel = "/Users/devuser/LegoCollabo/Angle - ADP Parts - Angle - ADP Parts_Reviewer.tsv";
            string partRenderAngleOffsetFilePath = StudioPathInfoManager.AppFolderPath + "data/renderRotationInfo.txt";
            string[] lines = File.ReadAllLines(contestAngleExcel);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split('\t');
                string blItemNo = tokens[0];
                string ldrawItemNo = tokens[1];
                string x = tokens[5];
                string y = tokens[6];
                string z = tokens[7];
                if (string.IsNullOrEmpty(x))
                {
                    x = "0";
                }
                if (string.IsNullOrEmpty(y))
                {
                    y = "0";
                }
                if (string.IsNullOrEmpty(z))
                {
                    z = "0";
                }
                float
                xf = 0, yf = 0, zf = 0;
                try
                {
                    xf = float.Parse(x);
                    yf = float.Parse(y);
                    zf = float.Parse(z);
                }
                catch
                {
                    Debug.Log(lines[i]);
                }
                // The PartInfo returned by the manager is edited directly, so the new offsets also
                // stay in memory for the rest of the session.
                PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                pInfo.renderAngleOffset.x = xf;
                pInfo.renderAngleOffset.y = yf;
                pInfo.renderAngleOffset.z = zf;
            }

            // The old file is deleted because the rows below are appended.
            if (File.Exists(partRenderAngleOffsetFilePath))
            {
                File.Delete(partRenderAngleOffsetFilePath);
            }
            foreach (var kv in PartIdInfoManager.Instance.mappingsMapFromBLItemNo)
            {
                if (kv.Value.Count == 0)
                {
                    continue;
                }
                // Only the first mapping of each BL item is used, and it is written only when its
                // offset length is at least 1. (0, 0, 0.5) is skipped, while (0, 90, 0) is written
                // as "studioNo ldrawNo 0 90 0".
                if (kv.Value[0].renderAngleOffset.magnitude < 1)
                {

                    continue;
                }
                File.AppendAllText(partRenderAngleOffsetFilePath, string.Format("{0} {1} {2} {3} {4}\r\n", kv.Value[0].studioItemNo, kv.Value[0].ldrawItemNo, kv.Value[0].renderAngleOffset.x, kv.Value[0].renderAngleOffset.y, kv.Value[0].renderAngleOffset.z));
            }
        }
        /// <summary>
        /// Lists parts in the definition file that have a BL item number but no LDraw file, with
        /// their item date from the pcc JSON. Rows without a description, and description families
        /// matched by prefix below, are left out.
        /// </summary>
        void extractMissingBlItemFromStudioPartDefinition_Ori()
        {
            string pccFile = "/Users/devuser/Downloads/pcc20190306_223347.json";

            Dictionary<string, string> blDateMap = new Dictionary<string, string>();

            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(pccFile));
            for (int i = 0; i < jsonData.Count; i++)
            {
                string blItemNo = jsonData[i]["itemNo"].ToString().ToLower();
                string itemDate = jsonData[i]["itemDate"].ToString();
                // When an item number repeats in the JSON, its last itemDate wins.
                blDateMap[blItemNo] = itemDate;
            }

            string partItemInfoFile = StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2_Ori.txt";
            string blMissingTable = StudioPathInfoManager.DefaultCachedAppDataDirectory + "MissingBLItems.txt";

            string[] partItemLines = File.ReadAllLines(partItemInfoFile);
            File.WriteAllText(blMissingTable, "BLItemNo\tDescription\tDate\r\n");
            for (int i = 1; i < partItemLines.Length; i++)
            {
                PartInfo partInfo = new PartInfo();
                partInfo.initWithLine(partItemLines[i]);
                if (string.IsNullOrEmpty(partInfo.blItemNo))
                {
                    continue;
                }
                // A row that already has an LDraw item number is not missing, so it is skipped.
                if (!string.IsNullOrEmpty(partInfo.ldrawItemNo))
                {
                    continue;
                }
                if (string.IsNullOrEmpty(partInfo.description))
                {
                    continue;
                }
                // These prefix tests are case-sensitive. string.StartsWith(string) also compares
                // in the current culture.
                if (partInfo.description.StartsWith("Sticker"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("String,"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("Modulex"))
                {
                    continue;
                }

                if (partInfo.description.StartsWith("Minifig, Cape Cloth"))
                {
                    continue;
                }

                if (partInfo.description.StartsWith("Hose, "))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("Duplo,"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("Storybuilder"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("Primo"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("HO Scale,"))
                {
                    continue;
                }
                if (partInfo.description.StartsWith("NULL"))
                {
                    continue;
                }
                string dateString;
                // For an item not in the JSON, TryGetValue leaves dateString null, and the Date
                // column is written empty.
                blDateMap.TryGetValue(partInfo.blItemNo, out dateString);
                File.AppendAllText(blMissingTable, partInfo.blItemNo + "\t" + partInfo.description + "\t" + dateString + "\r\n");
            }
        }

        /// <summary>
        /// Copies the definition file to a second file and adds a column for the decoration flag. A
        /// part counts as decorated when its Studio item number differs from its base item number
        /// and it is not an assembly.
        /// </summary>
        void addDocorationFieldtoStudioPartDefinition_Ori()
        {
            string inputFilePath = StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2_Ori.txt";
            string outputFilePath = StudioPathInfoManager.MappingInfoDirectory + "StudioPartDefinition2_Ori2.txt";

            string[] inputFileLines = File.ReadAllLines(inputFilePath);
            File.WriteAllText(outputFilePath, inputFileLines[0] + "\tisDecoration" + "\r\n");
            for (int i = 1; i < inputFileLines.Length; i++)
            {
                PartInfo partInfo = new PartInfo();
                partInfo.initWithLine(inputFileLines[i]);

                // Example: a row with studio item x, base item y and isAssembly false gives true.
                // A row whose studio item equals its base gives false.
                partInfo.isDecorated = (!partInfo.studioItemNo.Equals(partInfo.baseStudioItemNo)) && (!partInfo.isAssembly);
                File.AppendAllText(outputFilePath, partInfo.ToString() + "\r\n");
            }
        }
        /// <summary>
        /// Writes a repaired copy of an .ldr model. It drops embedded .dat sub-files, converts each
        /// type-1 line's colour from a BL id to an LDraw code, and swaps BL part names for LDraw
        /// names where a mapping exists.
        /// </summary>
        void recoverBrokenLdrFile()
        {
            //include file check
            //colorcode

            string inputFilePath = "/Users/devuser/Downloads/Bugatti Chiron/model2.ldr";
            string outputFilePath = inputFilePath.Replace("model2.ldr", "model2_recovery.ldr");
            // The old output is removed because every line is appended.
            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }
            string[] inputFileLines = File.ReadAllLines(inputFilePath);
            bool IsIncludeDoc = false;
            for (int i = 0; i < inputFileLines.Length; i++)
            {
                string line = inputFileLines[i];
                // Inside an embedded block every line is dropped, including its "0 FILE" and "0
                // NOFILE" lines. The state resets only at "0 NOFILE".
                if (IsIncludeDoc)
                {
                    if (line.StartsWith("0 NOFILE"))
                    {
                        IsIncludeDoc = false;
                    }
                }
                else
                {
                    // Only a "0 FILE" line ending in ".dat" starts a skipped block. A "0 FILE"
                    // line for any other name, and the lines after it, are kept.
                    if (line.StartsWith("0 FILE") && line.EndsWith(".dat"))
                    {
                        IsIncludeDoc = true;
                    }
                    else
                    {
                        if (line.StartsWith("1 "))
                        {
                            LDrawPart p = new LDrawPart();
                            // The line's current colour is treated as a BL id and replaced by the
                            // matching LDraw code. The part name without ".dat" is then looked up
                            // as a BL item number, and the LDraw name replaces it when a mapping
                            // exists.
                            p.initWithLine(line, true);
                            p.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(p.ColorCode);
                            PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(p.PartName.Replace(".dat", string.Empty));
                            if (partInfo != null)
                            {
                                p.PartName = partInfo.ldrawItemNo;
                            }

                            line = p.write(false);
                        }
                        // Every line is written with "\n", since ReadAllLines has already removed
                        // the original line endings.
                        File.AppendAllText(outputFilePath, line + "\n");
                    }
                }
            }

        }

        /// <summary>
        /// Exports each colour family as a JSON array entry holding the family name, its colour as
        /// "r g b a", and its members' BL colour ids as strings.
        /// </summary>
        void ExtractColorPalette()
        {
            List<FamilyColorInfo> result = new List<FamilyColorInfo>();
            foreach (var kv in ColorLibrary.Instance.ColorFamilyDic)
            {

                Color familyColor = ColorLibrary.Instance.GetColorForFamily(kv.Key);
                FamilyColorInfo info = new FamilyColorInfo();
                info.name = kv.Key.ToString();
                // The channels are Unity floats from 0 to 1, joined with spaces in the current
                // culture's number format.
                info.rgba = familyColor.r + " " + familyColor.g + " " + familyColor.b + " " + familyColor.a;
                info.colors = new List<string>();
                foreach (var color in kv.Value)
                {
                    info.colors.Add(string.Empty + color.BLColorID);
                }
                result.Add(info);
            }
            File.WriteAllText("/Users/devuser/Desktop/ColorFamilyInfo.json", JsonMapper.ToJson(result));
        }
        /// <summary>
        /// Summarises an order export into three outputs. The first is a per-part table of total
        /// quantity and number of order lines. The second is a palette of every ordered part. The
        /// third is a histogram of order sizes in steps of 100 pieces.
        /// </summary>
        void AnalyzeStudioGalleryPartOrder()
        {
            string inputFile = "/Users/devuser/Documents/Studio Gallery Part Order/Studio_Gallery_part_order_20180808.csv";
            string outputfile = "/Users/devuser/Documents/Studio Gallery Part Order/anaysis.tsv";
            string outputfile2 = "/Users/devuser/Documents/Studio Gallery Part Order/anaysis2.tsv";


            string[] lines = File.ReadAllLines(inputFile);
            Dictionary<string, List<StudioGalleryOrderInfo>> result = new Dictionary<string, List<StudioGalleryOrderInfo>>();

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                // This is a plain comma split with no handling of quoted fields. The columns are
                // order id, quantity, item id and BL colour, and a non-numeric quantity or colour
                // throws.
                string[] tokens = line.Split(',');
                StudioGalleryOrderInfo sgoInfo = new StudioGalleryOrderInfo();
                sgoInfo.orderId = tokens[0];
                sgoInfo.qty = int.Parse(tokens[1]);
                sgoInfo.itemId = tokens[2];
                sgoInfo.itemColorCode = int.Parse(tokens[3]);
                List<StudioGalleryOrderInfo> sgoList;
                // Groups lines by order id. The count of groups becomes "Total Order Count" in the
                // output.
                if (!result.TryGetValue(sgoInfo.orderId, out sgoList))
                {
                    sgoList = new List<StudioGalleryOrderInfo>();
                    result.Add(sgoInfo.orderId, sgoList);
                }
                sgoList.Add(sgoInfo);
            }
            Dictionary<BucketItem, int> analysisResult = new Dictionary<BucketItem, int>();
            Dictionary<BucketItem, int> analysisResult2 = new Dictionary<BucketItem, int>();

            Dictionary<string, PartInfo> itemKeyToPartInfoDic = new Dictionary<string, PartInfo>();
            Bucket bukcet = new Bucket();
            bukcet.IsHavingColoredBricks = true;
            bukcet.BucketName = "StudioGalleryOrder";

            BucketItem bucketItem;
            int qty = 0;
            foreach (var kv in result)
            {
                for (int i = 0; i < kv.Value.Count; i++)
                {
                    StudioGalleryOrderInfo sgoInfo = kv.Value[i];
                    bucketItem = new BucketItem();

                    bucketItem.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(sgoInfo.itemColorCode);
                    PartInfo pInfo;

                    // Lookups are cached per item id, and null results are cached too.
                    if (!itemKeyToPartInfoDic.TryGetValue(sgoInfo.itemId, out pInfo))
                    {
                        try
                        {
                            pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemKey(sgoInfo.itemId);
                            itemKeyToPartInfoDic[sgoInfo.itemId] = pInfo;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            Debug.Log(sgoInfo.itemId);
                            // Any exception from the lookup ends the whole method, and none of the
                            // outputs are written.
                            return;
                        }
                    }

                    // Parts without an LDraw name are still counted. They are named "blNo_" plus
                    // the BL item number, or "blKey_" plus the item id when there is no mapping at
                    // all.
                    if (pInfo != null)
                    {
                        if (!string.IsNullOrEmpty(pInfo.ldrawItemNo))
                        {
                            bucketItem.ModelFileName = pInfo.ldrawItemNo;
                        }
                        else
                        {
                            bucketItem.ModelFileName = "blNo_" + pInfo.blItemNo;
                        }
                    }
                    else
                    {
                        bucketItem.ModelFileName = "blKey_" + sgoInfo.itemId;
                    }

                    // analysisResult adds up quantities while analysisResult2 counts order lines.
                    // A part ordered as 5, 10 and 2 across three lines gets 17 and 3. Items that
                    // compare equal as BucketItem keys share one counter.
                    if (!analysisResult.TryGetValue(bucketItem, out qty))
                    {
                        qty = 0;
                    }
                    analysisResult[bucketItem] = qty + sgoInfo.qty;

                    if (!analysisResult2.TryGetValue(bucketItem, out qty))
                    {
                        qty = 0;
                    }
                    analysisResult2[bucketItem] = qty + 1;

                    bukcet.addItem(bucketItem, true, true);
                }
            }

            File.WriteAllText(outputfile, string.Empty);
            File.AppendAllText(outputfile, "Total Order Count" + "\t" + result.Count + "\r\n");
            File.AppendAllText(outputfile, "LOT" + "\t" + analysisResult.Count + "\r\n");
            File.AppendAllText(outputfile, "\r\n");
            File.AppendAllText(outputfile, "ItemFileName" + "\t" + "TotalQty" + "\t" + "TotalOrder" + "\r\n");
            int ccunt = 0;
            foreach (var kv in analysisResult)
            {
                // ccunt counts lots whose name begins with "bl", which covers both fallback forms
                // above.
                if (kv.Key.ModelFileName.StartsWith("bl"))
                {
                    ccunt++;
                }
                File.AppendAllText(outputfile, kv.Key.ModelFileName + "\t" + kv.Value + "\t" + analysisResult2[kv.Key] + "\r\n");
            }
            Debug.Log(ccunt);
            // The palette is written under its BucketName in a Buckets/Folders directory.
            File.WriteAllText("/Users/devuser/.local/share/stud.io/Buckets/Folders/" + bukcet.BucketName, bukcet.write());

            File.WriteAllText(outputfile2, string.Empty);
            Dictionary<int, int> resultMap = new Dictionary<int, int>();
            foreach (var kv in result)
            {
                qty = 0;
                for (int i = 0; i < kv.Value.Count; i++)
                {
                    qty += kv.Value[i].qty;
                }
                int cnt = 0;
                // Each order is placed by its total piece count divided by 100, so 0–99 pieces go
                // to key 0 and 250 pieces go to key 2.
                if (!resultMap.TryGetValue(qty / 100, out cnt))
                {
                    cnt = 0;
                }
                resultMap[qty / 100] = cnt + 1;
            }
            foreach (var kv in resultMap)
            {
                File.AppendAllText(outputfile2, string.Empty + kv.Key + "\t" + kv.Value + "\r\n");
            }
        }
        /// <summary>
        /// Finds an LDraw part for each active design id in an element sheet. It tries the
        /// converter map first, then a list of items missing on BL, then a JSON mapping, and writes
        /// separate known and unknown tables. Each pass works only on ids still unknown.
        /// </summary>
        void AnalyzeActiveElement()
        {
            string elementIdList = "/Users/devuser/LegoCollabo/Sep/Bricks for PriviNex.tsv";
            string blMissingList = "/Users/devuser/LegoCollabo/no_items_bl.tsv";
            string studiMissingList = "/Users/devuser/LegoCollabo/LegoPartData - no_items_studio.tsv";
            string yjMappingList = "/Users/devuser/LegoCollabo/_lego_mapping_1.json";
            string outputFilePath_Unknown = "/Users/devuser/LegoCollabo/Sep/unknownElementInfo.tsv";
            string outputFilePath_Known = "/Users/devuser/LegoCollabo/Sep/knownElementInfo.tsv";

            string[] lines = File.ReadAllLines(elementIdList);
            List<LegoActiveElementInfo> legoActiveElementList = new List<LegoActiveElementInfo>();
            Dictionary<string, LegoActiveElementInfo> designIdToInfoDic = new Dictionary<string, LegoActiveElementInfo>();

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                string[] tokens = line.Split('\t');
                // These filters read columns 13 and 14, and the record below reads up to column
                // 15. A line with fewer than 16 tab fields throws.
                if (tokens[13].Equals("001-DUPLO"))
                {
                    continue;
                }
                if (tokens[13].Equals("000-Unknown"))
                {
                    continue;
                }
                if (tokens[14].Equals("037-CARTOON, FOIL AND FOAM"))
                {
                    continue;
                }
                if (tokens[14].Equals("095-LABELS"))
                {
                    continue;
                }

                LegoActiveElementInfo info = new LegoActiveElementInfo();
                info.elementId = tokens[0];
                info.designId = tokens[1];
                info.description = tokens[2];
                info.previous = tokens[3];
                info.next = tokens[4];
                info.materialGroup = tokens[5];
                info.launchDate = tokens[6];
                info.exitDate = tokens[7];
                info.status = tokens[8];
                info.color = tokens[9];
                info.colorDesc = tokens[10];
                info.mainGroupTop = tokens[13];
                info.mainGroup = tokens[14];
                info.mainGroupSub = tokens[15];
                legoActiveElementList.Add(info);
                // The list keeps every row, but a later row with the same design id replaces the
                // earlier one in the dictionary. That is why the logged list and dictionary counts
                // can differ.
                designIdToInfoDic[info.designId] = info;
            }
            LDDLDrawConverter converter = LDDLDrawConverter.Instacne;
            Dictionary<string, LegoActiveElementInfo> knownInfoDic = new Dictionary<string, LegoActiveElementInfo>();
            Dictionary<string, LegoActiveElementInfo> unknownInfoDic = new Dictionary<string, LegoActiveElementInfo>();


            string ldrawName = null;
            foreach (var kv in designIdToInfoDic)
            {
                ldrawName = null;
                // First pass: a design id counts as known when the converter maps it to an LDraw
                // name and LDrawPathLibrary finds a path for that name.
                if (!converter.brickMapFromLDD.TryGetValue(kv.Key, out ldrawName))
                {
                    ldrawName = null;
                }

                if (ldrawName != null && (LDrawPathLibrary.Instance.getPartPath(ldrawName) != null))
                {
                    kv.Value.ldrawItemNo = ldrawName;
                    knownInfoDic[kv.Key] = kv.Value;
                }
                else
                {
                    unknownInfoDic[kv.Key] = kv.Value;
                }
            }
            Debug.Log("anayllize by ldraw.xml: legoActiveElementList: " + legoActiveElementList.Count + ", designIdToInfoDic: " + designIdToInfoDic.Count + ", knownInfoDic: " + knownInfoDic.Count + ", unknownInfoDic: " + unknownInfoDic.Count);

            // Second pass: columns 0, 2 and 4 are the design id, BL item number and a note. The
            // note is stored on every unknown match. The BL item number counts only if its mapping
            // has an LDraw file with a path, and otherwise it is just recorded.
            lines = File.ReadAllLines(blMissingList);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                string[] tokens = line.Split('\t');
                string designId = tokens[0];
                string blItemNo = tokens[2];
                string etc = tokens[4];
                PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                LegoActiveElementInfo info;
                if (unknownInfoDic.TryGetValue(designId, out info))
                {
                    info.etc = etc;
                    if (pInfo != null && (LDrawPathLibrary.Instance.getPartPath(pInfo.ldrawItemNo) != null))
                    {
                        info.ldrawItemNo = pInfo.ldrawItemNo;
                        info.blItemNo = pInfo.blItemNo;
                        knownInfoDic[designId] = info;
                        unknownInfoDic.Remove(designId);
                    }
                    else
                    {
                        info.blItemNo = blItemNo;
                    }
                }
            }

            Debug.Log("anayllize by studio mapping: legoActiveElementList: " + legoActiveElementList.Count + ", designIdToInfoDic: " + designIdToInfoDic.Count + ", knownInfoDic: " + knownInfoDic.Count + ", unknownInfoDic: " + unknownInfoDic.Count);

            // Third pass uses the same rule with the JSON's design_id and bl_item_no fields.
            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(yjMappingList));
            for (int i = 0; i < jsonData.Count; i++)
            {
                string designId = jsonData[i]["design_id"].ToString();
                string blItemNo = jsonData[i]["bl_item_no"].ToString();
                PartInfo pInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                LegoActiveElementInfo info;
                if (unknownInfoDic.TryGetValue(designId, out info))
                {
                    if (pInfo != null && (LDrawPathLibrary.Instance.getPartPath(pInfo.ldrawItemNo) != null))
                    {
                        info.ldrawItemNo = pInfo.ldrawItemNo;
                        info.blItemNo = pInfo.blItemNo;
                        knownInfoDic[designId] = info;
                        unknownInfoDic.Remove(designId);
                    }
                    else
                    {
                        info.blItemNo = blItemNo;
                    }
                }
            }

            Debug.Log("anayllize by yj2 legoActiveElementList: " + legoActiveElementList.Count + ", designIdToInfoDic: " + designIdToInfoDic.Count + ", knownInfoDic: " + knownInfoDic.Count + ", unknownInfoDic: " + unknownInfoDic.Count);

            // File.WriteAllText with Encoding.UTF8 writes a byte-order mark before the header. The
            // appended rows use UTF-8 without one.
            File.WriteAllText(outputFilePath_Unknown, "elementId\tdesignId\tdescription\tprev\tnext\tmaterialGroup\tlaunchDate\texitDate\tstatus\tcolor\tcolorDesc\tmainGroupTop\tmainGroup\tsubGroup\tetc\tblItemNo\tldrawItemNo\r\n", Encoding.UTF8);
            foreach (var kv in unknownInfoDic)
            {
                File.AppendAllText(outputFilePath_Unknown, kv.Value + "\r\n");
            }

            File.WriteAllText(outputFilePath_Known, "elementId\tdesignId\tdescription\tprev\tnext\tmaterialGroup\tlaunchDate\texitDate\tstatus\tcolor\tcolorDesc\tmainGroupTop\tmainGroup\tsubGroup\tetc\tblItemNo\tldrawItemNo\r\n", Encoding.UTF8);
            // Known rows are written in design-id dictionary order, skipping ids still unknown.
            // This gives the same set as knownInfoDic.
            foreach (var kv in designIdToInfoDic)
            {
                if (unknownInfoDic.ContainsKey(kv.Key))
                {
                    continue;
                }
                File.AppendAllText(outputFilePath_Known, kv.Value + "\r\n");
            }
        }
        /// <summary>
        /// Writes colour, BL item number and element id as tab-separated lines for every mapping
        /// entry with a BL item number.
        /// </summary>
        void GenerateElementIdWidthDate()
        {
            string yjMappingResult = "/Users/devuser/LegoCollabo/Palette/_lego_mapping_1017.json";

            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(yjMappingResult));
            List<ElementInfo> elementInfos = new List<ElementInfo>();
            File.WriteAllText(StudioPathInfoManager.MappingInfoDirectory + "elementInfoListWithDate.txt", string.Empty);

            for (int i = 0; i < jsonData.Count; i++)
            {
                ElementInfo elementInfo = new ElementInfo();
                elementInfo.blColorCode = jsonData[i]["bl_item_color"].ToString();
                elementInfo.blItemNo = jsonData[i]["bl_item_no"].ToString();
                elementInfo.elementId = jsonData[i]["element_id"].ToString();
                elementInfo.weight = jsonData[i]["item_weight"].ToString();
                if (!string.IsNullOrEmpty(elementInfo.blItemNo))
                {
                    // Each row takes two appends, the fields first and then CRLF.
                    File.AppendAllText(StudioPathInfoManager.MappingInfoDirectory + "elementInfoListWithDate.txt", elementInfo.blColorCode + "\t" + elementInfo.blItemNo + "\t" + elementInfo.elementId);
                    File.AppendAllText(StudioPathInfoManager.MappingInfoDirectory + "elementInfoListWithDate.txt", "\r\n");
                }
            }
        }
        /// <summary>
        /// Rewrites elementInfoList.json from the mapping JSON, dropping entries with an empty BL
        /// item number. addNewBLItemsToStudio later reads this file and merges newer downloads into
        /// it.
        /// </summary>
        void GenerateElementIdWithWeightList()
        {
            string yjMappingResult = "/Users/devuser/LegoCollabo/Palette/_lego_mapping_1017.json";

            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(yjMappingResult));
            List<ElementInfo> elementInfos = new List<ElementInfo>();

            for (int i = 0; i < jsonData.Count; i++)
            {
                ElementInfo elementInfo = new ElementInfo();
                elementInfo.blColorCode = jsonData[i]["bl_item_color"].ToString();
                elementInfo.blItemNo = jsonData[i]["bl_item_no"].ToString();
                elementInfo.elementId = jsonData[i]["element_id"].ToString();
                elementInfo.weight = jsonData[i]["item_weight"].ToString();
                if (!string.IsNullOrEmpty(elementInfo.blItemNo))
                {
                    elementInfos.Add(elementInfo);
                }
            }
            File.WriteAllText(StudioPathInfoManager.MappingInfoDirectory + "elementInfoList.json", JsonMapper.ToJson(elementInfos));
        }
        /// <summary>
        /// Starts the palette coroutine below, which yields to the frame loop while it works.
        /// </summary>
        void GenerateADPPalette()
        {
            StartCoroutine(GenerateADPPalette_CO());
        }
        /// <summary>
        /// Builds a contest palette from the mapping JSON. It keeps part/colour combinations that
        /// pass the exit-date rule and are neither deleted nor ignored, and whose BL item has an
        /// LDraw file. It logs how many were dropped for having no mapping or no LDraw file.
        /// </summary>
        IEnumerator GenerateADPPalette_CO()
        {
            string inputFilePath_Json = "/Users/devuser/LegoCollabo/Palette/_lego_mapping_1017.json";
            JsonData jsonData = JsonMapper.ToObject(File.ReadAllText(inputFilePath_Json));
            Bucket newBucket = new Bucket();
            newBucket.BucketName = "ADP palette_Problem_7_31";
            newBucket.IsHavingColoredBricks = true;
            newBucket.IsAContestPalette = true;
            newBucket.IsUsingGroupedBrick = true;
            int NoInfoCount = 0;
            int NoLdrawCount = 0;
            Dictionary<string, PartInfo> partInfoDicForBL = new Dictionary<string, PartInfo>();

            HashSet<string> passedSet = new HashSet<string>();
            for (int i = 0; i < jsonData.Count; i++)
            {
                // Yields one frame every 100 entries, so a 1050-entry file yields 10 times.
                if (i % 100 == 0 && i != 0)
                {
                    Debug.Log("Progress: " + i + "/" + jsonData.Count);
                    yield return null;
                }
                string blColor = jsonData[i]["bl_item_color"].ToString();
                string blItemNo = jsonData[i]["bl_item_no"].ToString();
                string elementId = jsonData[i]["element_id"].ToString();
                string description = jsonData[i]["descr"].ToString();
                string is_deleted = jsonData[i]["is_deleted"].ToString();
                string ignore = jsonData[i]["ignore"].ToString();
                string exit_date = jsonData[i]["exit_date"].ToString();

                // An exit date that does not split into exactly three '-' parts skips the row
                // before the key is recorded.
                string[] tokens = exit_date.Split(new char[] { '-' });
                if (tokens.LongLength != 3)
                {
                    continue;
                }
                // The first row of a part/colour key must have an exit date, read as year × 10000
                // + month × 100 + day, no later than the fixed cutoff. Once a key has passed,
                // later rows with that key skip the date test. A non-numeric date part makes
                // int.Parse throw and ends the coroutine.
                string key = blItemNo + "_" + blColor;
                if (!passedSet.Contains(key) && (int.Parse(tokens[0]) * 10000 + int.Parse(tokens[1]) * 100 + int.Parse(tokens[2]) > 20180731))
                {
                    continue;
                }
                passedSet.Add(key);

                // Deleted or ignored rows are dropped only after the key is recorded. Such a row
                // still lets later rows of the same key skip the date test.
                if (is_deleted.Equals("True") || ignore.Equals("True"))
                {
                    continue;
                }
                PartInfo partInfo;
                // The cache also stores null, so a BL item without a mapping is looked up only
                // once.
                if (!partInfoDicForBL.TryGetValue(blItemNo, out partInfo))
                {
                    partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo);
                    partInfoDicForBL[blItemNo] = partInfo;
                }
                if (partInfo == null)
                {
                    NoInfoCount++;
                    continue;
                }
                if (string.IsNullOrEmpty(partInfo.ldrawItemNo))
                {
                    NoLdrawCount++;
                    continue;
                }
                BucketItem bItem = new BucketItem();
                bItem.ModelFileName = partInfo.ldrawItemNo;
                bItem.Description = partInfo.description;
                try
                {
                    bItem.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(int.Parse(blColor));
                    // When the converted colour code is 0, descriptions starting with "tyre " or
                    // "motorcycle tyre " are given code 256 instead. Other parts keep 0.
                    if (bItem.ColorCode == 0)
                    {
                        if (description.ToLower().StartsWith("tyre ") || description.ToLower().StartsWith("motorcycle tyre "))
                        {
                            bItem.ColorCode = 256;
                        }
                    }
                    // An exception from the colour lookup or addItem is logged with the element,
                    // item and colour, and only that row is skipped.
                    newBucket.addItem(bItem, false, true);
                }
                catch (Exception e)
                {
                    Debug.Log("Exception In Color: " + elementId + ", " + blItemNo + ", bl color: " + blColor);
                    Debug.LogException(e);
                }
            }
            Debug.Log("# Items in ADP Palette: " + newBucket.AllBucketItemList.Count + ", NoInfo: " + NoInfoCount + ", NoLDraw: " + NoLdrawCount);
            File.WriteAllText(StudioPathInfoManager.ContestPaletteDirectory + newBucket.BucketName, newBucket.write());
        }
        /// <summary>
        /// Writes the lowercased file name of each primitive file that has no entry, a null entry,
        /// or an empty entry in mappingsMapFromLDD, one per line.
        /// </summary>
        void GenerateListForNewLDDBricks()
        {
            StringBuilder result = new StringBuilder();
            string[] fileList = Directory.GetFiles("/Users/devuser/Documents/LIF Extractor/Assets/db/Primitives");
            foreach (string file in fileList)
            {
                string lddId = Path.GetFileNameWithoutExtension(file).ToLower();
                List<PartInfo> partInfoList;
                if (!PartIdInfoManager.Instance.mappingsMapFromLDD.TryGetValue(lddId, out partInfoList))
                {
                    result.Append(lddId + "\r\n");
                }
                else if (partInfoList == null)
                {
                    result.Append(lddId + "\r\n");
                }
                else if (partInfoList.Count == 0)
                {
                    result.Append(lddId + "\r\n");
                }
            }
            File.WriteAllText("/Users/devuser/Documents/LIF Extractor/NewParts.txt", result.ToString());
        }
        /// <summary>
        /// Starts the coroutine that writes the inventory and trading-quantity lists.
        /// CreateHighlyAvailableBricks_CO and its numbered variants are separate coroutines that
        /// this method does not start.
        /// </summary>
        void CreateHighlyAvailableBricks()
        {
            StartCoroutine(CreateCSVForJordan_CO());
        }
        /// <summary>
        /// Reads a seller inventory CSV (store, item, colour, quantity). It fills ten cumulative
        /// palettes of parts stocked in lots of at least 10, 20, … 100, and writes two statistics
        /// files that the later variants read back: total quantity per part and store count per
        /// part and tier.
        /// </summary>
        IEnumerator CreateHighlyAvailableBricks_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117.csv";
            string[] lines = File.ReadAllLines(inputFilePath);
            // Palette j holds parts that some store has in a quantity of at least (j + 1) × 10,
            // and its name ends with that threshold.
            Bucket[] newPalettes = new Bucket[10];
            Dictionary<BucketItem, int> itemToTotalQty = new Dictionary<BucketItem, int>();
            Dictionary<string, int>[] itemToNumOfStores = new Dictionary<string, int>[10];
            for (int i = 0; i < 10; i++)
            {
                newPalettes[i] = new Bucket();
                newPalettes[i].IsHavingColoredBricks = true;
                newPalettes[i].BucketName = "AvailableBricks_" + ((i + 1) * 10);
                newPalettes[i].loadFromCode();
                itemToNumOfStores[i] = new Dictionary<string, int>();
            }
            Debug.Log("Total lines: " + lines.Length);
            yield return null;
            yield return null;
            DateTime startTime = DateTime.Now;
            // countUnit sets progress steps of about 0.1 %. For 50 000 lines it is 50, so the
            // progress and time estimate below are logged every 50 lines.
            int countUnit = Math.Max(1, lines.Length / 1000);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split(',');
                if (tokens.Length < 4)
                {
                    // Lines with fewer than four comma fields are skipped. The store id in field 0
                    // is not used beyond this point.
                    continue;
                }
                string storeId = tokens[0];
                string itemNo = tokens[1];
                int colorId = int.Parse(tokens[2]);
                int qty = int.Parse(tokens[3]);

                if (i % countUnit == 0)
                {
                    int currentProgress = i / countUnit;
                    // Example: at i = 5000 with countUnit 50, progress is 100, logged as 10 %. If
                    // 200 s have passed, each step takes 2 s and 900 steps remain, so it logs "0h
                    // 30m 0s". Each step's time is truncated to whole seconds, so under one second
                    // it shows zero.
                    int requiredSecondsForOnePercent = (int)((DateTime.Now - startTime).TotalSeconds / currentProgress);
                    int requiredSeconds = (1000 - currentProgress) * requiredSecondsForOnePercent;
                    int requiredMinute = requiredSeconds / 60;
                    int requiredHour = requiredMinute / 60;
                    requiredSeconds = requiredSeconds - (requiredMinute * 60);
                    requiredMinute = requiredMinute - (requiredHour * 60);
                    Debug.Log(((float)(currentProgress) * 0.1f) + "% : requires " + requiredHour + "h " + requiredMinute + "m " + requiredSeconds + "s");
                    yield return null;
                    yield return null;
                }
                BucketItem item = new BucketItem();
                // The BL item number is the default name. It is replaced by the LDraw name when a
                // mapping exists.
                item.ModelFileName = itemNo;
                item.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorId);
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(itemNo.ToLower());
                if (info != null && !string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    item.ModelFileName = info.ldrawItemNo;
                    item.Description = info.description;
                }

                // Quantity 35 adds the part to palettes 0–2 (10, 20, 30), quantity 250 adds it to
                // all ten, and quantity 9 adds it to none.
                for (int j = 0; j < qty / 10 && j < 10; j++)
                {
                    newPalettes[j].addItem(item, false, false);
                }

                int totalQty;
                if (!itemToTotalQty.TryGetValue(item, out totalQty))
                {
                    totalQty = 0;
                }
                // Totals add up every store's quantity for items that compare equal as BucketItem
                // keys.
                itemToTotalQty[item] = totalQty + qty;

                for (int j = 0; j < qty / 10 && j < 10; j++)
                {
                    // The key holds name, colour and tier j + 1. Its count is how many store lines
                    // reach that tier: "p.dat\t4\t3\t12" means 12 lines hold at least 30.
                    string key = item.ModelFileName + "\t" + item.ColorCode + "\t" + (j + 1);
                    int numOfStore;
                    if (!itemToNumOfStores[j].TryGetValue(key, out numOfStore))
                    {
                        numOfStore = 0;
                    }
                    itemToNumOfStores[j][key] = numOfStore + 1;
                }
            }
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";

            if (!Directory.Exists(bucketPath))
            {
                Directory.CreateDirectory(bucketPath);
            }

            for (int i = 0; i < 10; i++)
            {
                // '/' in a palette name would create a folder level, so it is written as '&'.
                File.WriteAllText(bucketPath + newPalettes[i].BucketName.Replace('/', '&'), newPalettes[i].write());
            }

            string statisticOutputPath = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToTotalQty.csv";
            File.WriteAllText(statisticOutputPath, "ItemName" + "\t" + "ColorCode" + "\t" + "TotalQty" + "\r\n");
            foreach (var kv in itemToTotalQty.Keys)
            {
                File.AppendAllText(statisticOutputPath, kv.ModelFileName + "\t" + kv.ColorCode + "\t" + itemToTotalQty[kv] + "\r\n");
            }

            string statisticOutputPath2 = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToNumOfStores.csv";
            // The third column here is the tier number (tens of pieces) taken from the key, not a
            // raw quantity.
            File.WriteAllText(statisticOutputPath2, "ItemName" + "\t" + "ColorCode" + "\t" + "Qty" + "\t" + "NumOfStore" + "\r\n");
            for (int i = 0; i < 10; i++)
            {
                foreach (var key in itemToNumOfStores[i].Keys)
                {
                    File.AppendAllText(statisticOutputPath2, key + "\t" + itemToNumOfStores[i][key] + "\r\n");
                }
            }
        }

        /// <summary>
        /// Reads back the two statistics files. For each store-count tier it builds ten palettes of
        /// parts whose total stock across all stores reaches 1000, 2000, … 10000 pieces.
        /// </summary>
        IEnumerator CreateHighlyAvailableBricks2_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToNumOfStores.csv";
            string inputFilePath2 = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToTotalQty.csv";
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";

            Dictionary<BucketItem, int> itemToTotalQty = new Dictionary<BucketItem, int>();
            string[] lines = File.ReadAllLines(inputFilePath2);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);
                BucketItem item = new BucketItem();
                item.ModelFileName = itemNo;
                item.ColorCode = colorId;
                // Add throws on a second row for the same name and colour.
                itemToTotalQty.Add(item, qty);
            }
            Debug.Log("Completed parsing item to qty: " + itemToTotalQty.Count);
            yield return null;
            yield return null;

            List<List<BucketItem>> itemList = new List<List<BucketItem>>();

            for (int i = 0; i < 10; i++)
            {
                itemList.Add(new List<BucketItem>());
            }

            lines = File.ReadAllLines(inputFilePath);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                if (tokens.Length < 4)
                {
                    // Lines with fewer than four tab fields are skipped, and field 2 is the tier
                    // written by CreateHighlyAvailableBricks_CO. A tier outside 1–10 indexes
                    // outside itemList and throws.
                    continue;
                }
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int storeNum = int.Parse(tokens[2]);

                // Parts must resolve as LDraw names. Rows whose name stayed a BL item number are
                // dropped unless that string also matches an LDraw mapping.
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(itemNo.ToLower());
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    continue;
                }

                BucketItem item = new BucketItem();
                item.ModelFileName = itemNo;
                item.ColorCode = colorId;
                item.Description = info.description;
                itemList[storeNum - 1].Add(item);
            }
            Debug.Log("Completed parsing item to NumOfStores");
            yield return null;
            yield return null;
            int cnt = 0;
            foreach (List<BucketItem> list in itemList)
            {
                Bucket[] newPalettes = new Bucket[10];
                cnt++;
                for (int i = 0; i < 10; i++)
                {
                    newPalettes[i] = new Bucket();
                    // Tier 3's second palette is named "AvailableBricks_30_2000".
                    newPalettes[i].BucketName = "AvailableBricks_" + cnt*10 +"_"+((i + 1) * 1000);
                    newPalettes[i].IsHavingColoredBricks = true;
                    newPalettes[i].loadFromCode();
                }
                foreach (BucketItem item in list)
                {
                    // A total of 3500 gives 3, so the part joins the 1000, 2000 and 3000 palettes.
                    // A part missing from the totals file makes the indexer throw.
                    int qty = itemToTotalQty[item] / 1000;
                    for (int i = 0; i < qty && i < 10; i++)
                    {
                        newPalettes[i].addItem(item, false, false);
                    }
                }
               
                for (int i = 0; i < 10; i++)
                {
                    File.WriteAllText(bucketPath + newPalettes[i].BucketName.Replace('/', '&'), newPalettes[i].write());
                }
                Debug.Log(cnt);
                yield return null;
                yield return null;
            }
            Debug.Log("Done");
        }

        /// <summary>
        /// Puts each part from the totals file into exactly one of ten palettes by total quantity
        /// in thousands, for parts that resolve to an LDraw mapping.
        /// </summary>
        IEnumerator CreateHighlyAvailableBricks3_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToNumOfStores.csv";
            string inputFilePath2 = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToTotalQty.csv";
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";
            Bucket[] newPalettes = new Bucket[10];
            for (int i = 0; i < 10; i++)
            {
                newPalettes[i] = new Bucket();
                newPalettes[i].IsHavingColoredBricks = true;
                newPalettes[i].BucketName = "BricksInAmount_" + i*1000;
                newPalettes[i].loadFromCode();
            }
            string[] lines = File.ReadAllLines(inputFilePath2);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);
                BucketItem item = new BucketItem();
                item.ModelFileName = itemNo;
                item.ColorCode = colorId;
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(itemNo.ToLower());
                if (info != null && !string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    item.Description = info.description;
                }
                else
                {
                    continue;
                }
                // Integer division, capped at 9: 2500 goes to palette 2 ("BricksInAmount_2000"),
                // 999 to palette 0, and 15000 to palette 9.
                qty = qty / 1000;
                if (qty > 9)
                {
                    qty = 9;
                }
                newPalettes[qty].addItem(item, false, false);
            }
            
            for (int i = 0; i < 10; i++)
            {
                File.WriteAllText(bucketPath + newPalettes[i].BucketName.Replace('/', '&'), newPalettes[i].write());
            }
            Debug.Log("Done");
            yield break;
        }
        /// <summary>
        /// Like CreateHighlyAvailableBricks2_CO, but with eleven palettes per tier, no LDraw
        /// filter, and no palettes saved. It only appends each palette's item count to Lots.csv.
        /// </summary>
        IEnumerator CreateHighlyAvailableBricks4_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToNumOfStores.csv";
            string inputFilePath2 = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToTotalQty.csv";
            Dictionary<BucketItem, int> itemToTotalQty = new Dictionary<BucketItem, int>();
            string[] lines = File.ReadAllLines(inputFilePath2);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);
                BucketItem item = new BucketItem();
                item.ModelFileName = itemNo;
                item.ColorCode = colorId;
                itemToTotalQty.Add(item, qty);
            }
            Debug.Log("Completed parsing item to qty: " + itemToTotalQty.Count);
            yield return null;
            yield return null;

            List<List<BucketItem>> itemList = new List<List<BucketItem>>();

            for (int i = 0; i < 10; i++)
            {
                itemList.Add(new List<BucketItem>());
            }

            lines = File.ReadAllLines(inputFilePath);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                if (tokens.Length < 4)
                {
                    continue;
                }
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int storeNum = int.Parse(tokens[2]);

              

                BucketItem item = new BucketItem();
                item.ModelFileName = itemNo;
                item.ColorCode = colorId;
              
                itemList[storeNum - 1].Add(item);
            }
            Debug.Log("Completed parsing item to NumPerStores");
            yield return null;
            yield return null;
            File.WriteAllText("/users/devuser/Documents/Highly Available Bricks/Lots.csv", "Stock" + "\t" + "TotalQty" + "\t" + "LOT" + "\r\n");
            int cnt = 0;
            foreach (List<BucketItem> list in itemList)
            {
                Bucket[] newPalettes = new Bucket[11];
                cnt++;
                for (int i = 0; i < 11; i++)
                {
                    newPalettes[i] = new Bucket();
                    newPalettes[i].BucketName = "AvailableBricks_" + cnt * 10 + "_" + ((i + 1) * 1000);
                    newPalettes[i].IsHavingColoredBricks = true;
                    newPalettes[i].loadFromCode();
                }
                foreach (BucketItem item in list)
                {
                    int qty = itemToTotalQty[item] / 1000;
                    // Palette i receives parts with at least i × 1000 total pieces. A total of
                    // 2500 gives 2, so the part enters palettes 0, 1 and 2. Palette 10 takes 10000
                    // or more.
                    for (int i = 0; i <= qty && i <= 10; i++)
                    {
                        newPalettes[i].addItem(item, false, false);
                    }
                }

                for (int i = 0; i < 11; i++)
                {
                    // Each Lots.csv row holds the store tier × 10, the threshold i × 1000 and the
                    // palette's item count. The row's threshold differs from the palette name,
                    // which uses (i + 1) × 1000.
                    File.AppendAllText("/users/devuser/Documents/Highly Available Bricks/Lots.csv", cnt*10 + "\t" + i *1000+ "\t" + newPalettes[i].AllBucketItemList.Count+"\r\n");
                }
                Debug.Log(cnt);
                yield return null;
                yield return null;
            }
            Debug.Log("Done");
        }
        /// <summary>
        /// Builds five cumulative palettes of parts sold at least 10, 100, 1000, 10000 or 100000
        /// times, from a 30-day sales CSV of item, colour and quantity.
        /// </summary>
        IEnumerator CreateHighlyTradedBricks_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/parts_sales_data_30_days.csv";
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";
            Bucket[] palettes = new Bucket[5];
            for (int i = 0; i < 5; i++)
            {
                palettes[i] = new Bucket();
                // The name's number is 10^i × 10, giving 10, 100, 1000, 10000 and 100000.
                palettes[i].BucketName = "TradedBricks_" + Mathf.Pow(10, i) * 10;
                palettes[i].loadFromCode();
                palettes[i].IsHavingColoredBricks = true;
            }
            string[] lines = File.ReadAllLines(inputFilePath);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split(',');
                if (tokens.Length < 3)
                {
                    continue;
                }
                string blItemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);

                BucketItem item = new BucketItem();
                item.ModelFileName = blItemNo;
                item.ColorCode = colorId;

                // qty / 10 is integer division before the log, so 250 gives log10(25) ≈ 1.4, cast
                // to 1, and the part enters palettes 0 and 1. Quantities from 10 to 99 give 0. Max
                // keeps the result at least 0.
                int categoryNum = (int)Mathf.Log10(qty / 10);
                categoryNum = Mathf.Max(0, categoryNum);
                for (int j = 0; j <= categoryNum && j < 5; j++)
                {
                    palettes[j].addItem(item, false, false);
                }
            }

            for (int i = 0; i < 5; i++)
            {
                Debug.Log(i+": "+palettes[i].AllBucketItemList.Count);
                // The first pass only logs per-palette counts using raw BL names and colours.
                // clear then empties the palettes before the mapped pass below.
                palettes[i].clear(true);
            }
            yield return null;
            yield return null;


            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split(',');
                if (tokens.Length < 3)
                {
                    continue;
                }
                string blItemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);

                // The second pass keeps only parts with an LDraw mapping, with their description
                // and converted colour, and these palettes are written out.
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo.ToLower());
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    continue;
                }


                BucketItem item = new BucketItem();
                item.Description = info.description;
                item.ModelFileName = info.ldrawItemNo;
                item.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorId);

                int categoryNum = (int)Mathf.Log10(qty / 10);
                categoryNum = Mathf.Max(0, categoryNum);
                for (int j = 0; j <= categoryNum && j < 5; j++)
                {
                    palettes[j].addItem(item, false, false);
                }
            }

            for (int i = 0; i < 5; i++)
            {
                File.WriteAllText(bucketPath + palettes[i].BucketName.Replace('/', '&'), palettes[i].write());
            }
            Debug.Log("Done");
        }

        /// <summary>
        /// Compares 30-day sales with inventory totals. It writes four tab-separated lists: parts
        /// stocked at 3000 or more and at 10000 or more with their sales, stocked parts that have
        /// no LDraw name, and every sold part that has an LDraw mapping.
        /// </summary>
        IEnumerator CreateCSVForJordan_CO()
        {
            string inputFilePath = "/users/devuser/Documents/Highly Available Bricks/parts_sales_data_30_days.csv";
            Dictionary<BucketItem, int> itemToTradingQtyDic = new Dictionary<BucketItem, int>();

            string[] lines = File.ReadAllLines(inputFilePath);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split(',');
                if (tokens.Length < 3)
                {
                    continue;
                }
                string blItemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);

                BucketItem item = new BucketItem();
                // Sales keys use the LDraw colour code and the LDraw name, or the raw BL item
                // number when unmapped. A later line with the same key overwrites the earlier
                // quantity.
                item.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorId);

                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo.ToLower());
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    item.ModelFileName = blItemNo;
                }
                else
                {
                    item.ModelFileName = info.ldrawItemNo;
                }

                itemToTradingQtyDic[item] = qty;
            }
            Debug.Log("Complete parsing trading qty: " + itemToTradingQtyDic.Count);
            yield return null;
            yield return null;

            Dictionary<BucketItem, int> itemToInventoryQtyDic = new Dictionary<BucketItem, int>();
            string inputFilePath2 = "/users/devuser/Documents/Highly Available Bricks/seller_inventory_more_than_10_20180117_ItemToTotalQty.csv";
            lines = File.ReadAllLines(inputFilePath2);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split('\t');
                string itemNo = tokens[0];
                int colorId = int.Parse(tokens[1]);
                int qty = int.Parse(tokens[2]);
                // Only inventory totals of 3000 or more are kept. The colour is used as stored,
                // which is the LDraw code written by CreateHighlyAvailableBricks_CO.
                if (qty < 3000)
                {
                    continue;
                }
                BucketItem item = new BucketItem();
                item.ColorCode = colorId;
                item.ModelFileName = itemNo;
                itemToInventoryQtyDic[item] = qty;
            }
            Debug.Log("Complete parsing inventory qty: " + itemToInventoryQtyDic.Count);
            yield return null;
            yield return null;
            string outputFilePath3k = "/users/devuser/Documents/Highly Available Bricks/Palette_3k.csv";
            string outputFilePath10k = "/users/devuser/Documents/Highly Available Bricks/Palette_10k.csv";
            string outputFilePathUrgentPartList = "/users/devuser/Documents/Highly Available Bricks/UrgentPartList.csv";
            string outputFilePathTradingQty = "/users/devuser/Documents/Highly Available Bricks/TradingQtyBasedList.csv";

            File.WriteAllText(outputFilePath3k, "ItemName" + "\t" + "ColorName" + "\t" + "Desc" + "\t" + "InventoryQty" + "\t" + "TradingQty" + "\r\n");
            File.WriteAllText(outputFilePath10k, "ItemName" + "\t" + "ColorName" + "\t" + "Desc" + "\t" + "InventoryQty" + "\t" + "TradingQty" + "\r\n");
            File.WriteAllText(outputFilePathTradingQty, "ItemName" + "\t" + "ColorName" + "\t" + "Desc" + "\t" + "InventoryQty" + "\t" + "TradingQty" + "\r\n");
            File.WriteAllText(outputFilePathUrgentPartList, "ItemName" +  "\t" + "InventoryQty" + "\t" + "TradingQty" + "\r\n");


            HashSet<string> isAlreadyDic = new HashSet<string>();
            foreach (var key in itemToInventoryQtyDic.Keys)
            {
                int inventoryQty = itemToInventoryQtyDic[key];
                int tradingQty = 0;
                if (!itemToTradingQtyDic.TryGetValue(key, out tradingQty))
                {
                    tradingQty = 0;
                }

                // Names not ending in ".dat" go only to the urgent list, once per name whatever
                // the colour, with the quantities of the first colour met.
                if (!key.ModelFileName.EndsWith(".dat"))
                {
                    if (!isAlreadyDic.Contains(key.ModelFileName))
                    {
                        File.AppendAllText(outputFilePathUrgentPartList, string.Empty + key.ModelFileName + "\t" + inventoryQty + "\t" + tradingQty + "\r\n");
                        isAlreadyDic.Add(key.ModelFileName);
                    }
                    continue;
                }


                // Parts with an LDraw name but no mapping are left out of both palette lists.
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(key.ModelFileName);
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    continue;
                }
                File.AppendAllText(outputFilePath3k, string.Empty + info.blItemNo + "\t" + ColorLibrary.Instance.GetStudioColorForLDrawCode(key.ColorCode).ColorName + "\t" + info.description + "\t" + inventoryQty + "\t" + tradingQty + "\r\n");
                // The 10k list is a subset of the 3k list with the same columns.
                if (inventoryQty >= 10000)
                {
                    File.AppendAllText(outputFilePath10k, string.Empty + info.blItemNo + "\t" + ColorLibrary.Instance.GetStudioColorForLDrawCode(key.ColorCode).ColorName + "\t" + info.description + "\t" + inventoryQty + "\t" + tradingQty + "\r\n");
                }
            }

            foreach (var key in itemToTradingQtyDic.Keys)
            {
                int tradingQty = itemToTradingQtyDic[key];

                int inventoryQty = 0;
                // A sold part below 3000 in stock, or not stocked, is listed with inventory 0.
                if (!itemToInventoryQtyDic.TryGetValue(key, out inventoryQty))
                {
                    inventoryQty = 0;
                }
                if (!key.ModelFileName.EndsWith(".dat"))
                {
                    continue;
                }
                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(key.ModelFileName);
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    continue;
                }
                File.AppendAllText(outputFilePathTradingQty, string.Empty + info.blItemNo + "\t" + ColorLibrary.Instance.GetStudioColorForLDrawCode(key.ColorCode).ColorName + "\t" + info.description + "\t" + inventoryQty + "\t" + tradingQty + "\r\n");
            }
            Debug.Log("Done");
        }

        /// <summary>
        /// Builds a palette of the chrome palette's items whose model file also appears in the
        /// "Building" palette, and saves it under Buckets/Folders.
        /// </summary>
        void CreateVehicleWithChromeBricks()
        {
            Bucket vehicleWithChromeBricks = new Bucket();
            vehicleWithChromeBricks.BucketName = "BuildingWithChromeBricks";
            vehicleWithChromeBricks.loadFromCode();

            Bucket building = BucketLibrary.Instance.getPalette("Building");
            Bucket chromeBrick = BucketLibrary.Instance.getPalette("ChromeBricks_All");

            Dictionary<string, bool> buildingItemDic = new Dictionary<string, bool>();
            foreach (BucketItem bItem in building.AllBucketItemList)
            {
                // Dictionary.Add throws when the Building palette lists the same model file twice.
                buildingItemDic.Add(bItem.ModelFileName, false);
            }
            foreach (BucketItem bItem in chromeBrick.AllBucketItemList)
            {
                // The match is by model file only. Each chrome item is added with its own colour.
                if (buildingItemDic.ContainsKey(bItem.ModelFileName))
                {
                    vehicleWithChromeBricks.addItem(bItem, true, true);
                }
            }
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";

            if (!Directory.Exists(bucketPath))
            {
                Directory.CreateDirectory(bucketPath);
            }
            File.WriteAllText(bucketPath + vehicleWithChromeBricks.BucketName.Replace('/', '&'), vehicleWithChromeBricks.write());
        }
        /// <summary>
        /// Turns an inventory CSV (field 1 item, 2 colour, 3 quantity) into a palette of mapped
        /// parts held in lots of 100 or more.
        /// </summary>
        void ConvertBLInventoryIntoPalette()
        {
            string inputFilePath = "/users/devuser/Documents/ChromeBricks_inventory_20180111.csv";


            string[] lines = File.ReadAllLines(inputFilePath);
            Bucket bucket = new Bucket();
            bucket.BucketName = "ChromeBricks_100";
            bucket.loadFromCode();
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] tokens = line.Split(',');
                if(tokens.Length<4)
                {
                    continue;
                }
                string blItemNo = tokens[1];
                int colorId = int.Parse(tokens[2]);
                int qty = int.Parse(tokens[3]);
                // Rows under 100 pieces are skipped before any lookup.
                if (qty < 100)
                {
                    continue;
                }

                PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo.ToLower());
                if (info == null || string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    continue;
                }

                BucketItem bItem = new BucketItem();
                bItem.ModelFileName = info.ldrawItemNo;
                bItem.Description = info.description;
                bItem.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(colorId);
                bucket.addItem(bItem, true, true);
            }
            string bucketPath = StudioPathInfoManager.BucketFolderDirectory + "Folders/";

            if(!Directory.Exists(bucketPath))
            {
                Directory.CreateDirectory(bucketPath);
            }
            File.WriteAllText(bucketPath + bucket.BucketName.Replace('/', '&'), bucket.write());
        }
        /// <summary>
        /// Starts the download timing coroutine below.
        /// </summary>
        private void TestAmazonServer()
        {
            StartCoroutine(TestAmazonServerCo());
        }

        /// <summary>
        /// Times three downloads of the same package per round, 288 rounds in all. Each round logs
        /// success and seconds since the round started and appends them as one line to a text file.
        /// The application quits after the last round.
        /// </summary>
        IEnumerator TestAmazonServerCo()
        {
            string awsURI = "http://storage.example/studio/Stud.io.pkg";
            string cdnURI = "http://cdn.example/Stud.io.pkg";
            string outputPath = "/Users/devuser/Document/amazonTest.txt";
            File.WriteAllText(outputPath, string.Empty);
            bool isComplete;
            bool isComplete_CDN;
            bool isComplete_CDN_NoCache;
            string str=string.Empty;
            // Each round ends with a 30-second wait, so 288 rounds take at least 8640 s, about 2.4
            // hours, plus download time.
            for (int i = 0; i < 288; i++)
            {
                DateTime startTime = DateTime.Now;
                isComplete = false;
                isComplete_CDN = false;
                isComplete_CDN_NoCache = false;
                str = "try "+i+": ";
                // The previous round's downloaded files are removed before the new downloads
                // start.
                if (File.Exists("/Users/devuser/Document/stud.io.pkg"))
                {
                    File.Delete("/Users/devuser/Document/stud.io.pkg");
                }
                if (File.Exists("/Users/devuser/Document/stud.io2.pkg"))
                {
                    File.Delete("/Users/devuser/Document/stud.io2.pkg");
                }
                if (File.Exists("/Users/devuser/Document/stud.io3.pkg"))
                {
                    File.Delete("/Users/devuser/Document/stud.io3.pkg");
                }

                // All three downloads run at once. Each completion callback sets its flag and
                // appends its label, result and elapsed time, so the parts of a line appear in the
                // order the downloads finish.
                NetworkRepository.DownloadFile(awsURI, "/Users/devuser/Document/stud.io.pkg", (float progress) =>
                {
                }, (bool success, string downloadFilePath) => 
                {
                    isComplete = true;
                    str = str + "S3:(" + success +", "+((DateTime.Now - startTime).TotalSeconds)+ ") ";
                });

                NetworkRepository.DownloadFile(cdnURI, "/Users/devuser/Document/stud.io2.pkg", (float progress) =>
                {
                }, (bool success, string downloadFilePath) =>
                {
                    isComplete_CDN = true;
                    str = str + "CDN:("+success + ", " + ((DateTime.Now - startTime).TotalSeconds)+") ";
                });

                // The "?{i}" query gives each round its own URL (round 5 adds "?{5}"). The second
                // download uses the same URL every round.
                NetworkRepository.DownloadFile(cdnURI+"?{"+i+"}", "/Users/devuser/Document/stud.io3.pkg", (float progress) =>
                {
                }, (bool success, string downloadFilePath) =>
                {
                    isComplete_CDN_NoCache = true;
                    str = str + "CDN_NC("+success + ", " + ((DateTime.Now - startTime).TotalSeconds) + ") ";
                });

                // Completion is checked every 5 s. The logged times are exact, but the next step
                // waits for the next check.
                while (!isComplete || !isComplete_CDN || !isComplete_CDN_NoCache)
                {
                    yield return new WaitForSeconds(5f);
                }
                str= str+"\r\n";
                File.AppendAllText(outputPath, str);
                Debug.Log(str);
                yield return new WaitForSeconds(30f);
            }
            Application.Quit();
        }
        /// <summary>
        /// Builds two palettes from text files of comma-separated BL item numbers, one for building
        /// and one for vehicle parts, and writes each to its own file.
        /// </summary>
        void GenerateFolder()
        {
            string inputFilePath = "/Users/devuser/Documents/building_src.txt";
            string outputFilePath = "/Users/devuser/Documents/Building.txt";
            Bucket bucket = new Bucket();
            string[] lines = File.ReadAllLines(inputFilePath);
            foreach (string blItemNos in lines)
            {
                string[] blItemNoArray = blItemNos.Split(',');
                foreach (string blItemNo in blItemNoArray)
                {
                    PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo.Trim().ToLower());
                    if (info != null)
                    {
                        BucketItem item = new BucketItem();
                        // Every item gets colour 16, the LDraw main colour, since the source lists
                        // have no colours.
                        item.ColorCode = 16;
                        item.ModelFileName = info.ldrawItemNo;
                        item.Description = info.description;
                        bucket.addItem(item, true, true);
                    }
                }
            }
            File.WriteAllText(outputFilePath, bucket.write());


            inputFilePath = "/Users/devuser/Documents/vehicle_src.txt";
            outputFilePath = "/Users/devuser/Documents/Vehicle.txt";
            bucket = new Bucket();
            lines = File.ReadAllLines(inputFilePath);
            foreach (string blItemNos in lines)
            {
                string[] blItemNoArray = blItemNos.Split(',');
                foreach (string blItemNo in blItemNoArray)
                {
                    PartInfo info = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(blItemNo.Trim().ToLower());
                    if (info != null)
                    {
                        BucketItem item = new BucketItem();
                        item.ColorCode = 16;
                        item.ModelFileName = info.ldrawItemNo;
                        item.Description = info.description;
                        bucket.addItem(item, true, true);
                    }
                }
            }
            File.WriteAllText(outputFilePath, bucket.write());

        }

        /// <summary>
        /// Logs the time for 100 000 matrix products using the * operator, then for 100 000 calls
        /// to Matrix4x4Utility.combineMatrix, using stopwatch slot 0. The result is logged after
        /// each run so the work is used.
        /// </summary>
        void PerformanceCheck()
        {
            Matrix4x4 a1 = Matrix4x4.TRS(new Vector3(100, 200, 100), Quaternion.Euler(new Vector3(10, 20, 30)), Vector3.one);
            Matrix4x4 a2 = a1;
            Matrix4x4 a3 = a1;
            StudioStopWatch.Reset(0, false);
            for (int i = 0; i < 100000; i++)
            {
                a1 = a2 * a3;
            }
            StudioStopWatch.Check(0);
            Debug.Log(a1);
            StudioStopWatch.Reset(0, false);
            for (int i = 0; i < 100000; i++)
            {
                Matrix4x4Utility.combineMatrix(ref a1, ref a2, ref a3);
            }
            StudioStopWatch.Check(0);
            Debug.Log(a1);
        }

        /// <summary>
        /// Writes a text file per easy-mode part describing each connectivity: stud and hole grids
        /// as named cells, axles with subtype, length and caps, sliders, and a short form for all
        /// other types.
        /// </summary>
        void ExtractConnInfo()
        {
            string rootDir = "/Users/devuser/ConnInfo";
            if (!Directory.Exists(rootDir))
            {
                Directory.CreateDirectory(rootDir);
            }

            List<BucketItem> itemList = new List<BucketItem>();
            string subFolderPath;
            string partName;
            // Each category's default items are read with IsCategory off. The flag is then set
            // back to true whatever it was before.
            foreach (Bucket category in BucketLibrary.Instance.CategoriesForEasyMode)
            {
                category.IsCategory = false;
                itemList.AddRange(category.DefaultBucketItemList);
                category.IsCategory = true;
            }
            LDrawPart sampleldrawPart = new LDrawPart();
            // The loop stays on the first item until its connectivity is loaded. Only then is it
            // removed and processed.
            while (itemList.Count != 0)
            {
                BucketItem currentItem = itemList[0];

                if (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(currentItem.ModelFileName))
                {
                    continue;
                }
                itemList.RemoveAt(0);
                partName = currentItem.ModelName;
                if (partName == null)
                {
                    continue;
                }
                List<IConnectivity> connList = ConnectivityLibrary.Instance.getConnectivityForName(currentItem.ModelFileName);
                if (connList == null)
                {
                    continue;
                }
                System.Text.StringBuilder outputBuilder = new System.Text.StringBuilder();

                // Each part's output is named after its ModelName plus ".txt", and an existing
                // file is overwritten.
                subFolderPath = System.IO.Path.Combine(rootDir, partName + ".txt");

                foreach (IConnectivity conn in connList)
                {
                    if (conn.ConnType == PhysicalT.Stud)
                    {
                        Stud studInfo = conn as Stud;
                        // Every connectivity is given the same blank LDrawPart as parent before
                        // its orientation is updated.
                        conn.ParentPart = sampleldrawPart;
                        studInfo.updateConnectivityOrientationInfo();
                        // Format: "Stud (h,w) position direction [cells]", with Height and Width
                        // halved by integer division.
                        outputBuilder.Append("Stud (" + (studInfo.Height / 2) + "," + (studInfo.Width / 2) + ")");
                        outputBuilder.Append(" ");
                        outputBuilder.Append(studInfo.MatrixItems[1, 1].Position);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(studInfo.DirectionVector);
                        outputBuilder.Append(" ");
                        outputBuilder.Append("[");
                        // Only odd-index cells are printed. For a 5 × 5 matrix that is (1,1),
                        // (1,3), (3,1), (3,3), printed as "[a,b;c,d]": commas between columns and
                        // semicolons between rows.
                        for (int i = 1; i < studInfo.MatrixItems.GetLength(0) - 1; i += 2)
                        {
                            for (int j = 1; j < studInfo.MatrixItems.GetLength(1) - 1; j += 2)
                            {
                                // These values are the ones convertConn assigns. Any other value
                                // prints as "Stud.<n>" and logs the part name.
                                switch (studInfo.MatrixItems[i, j].Altitude)
                                {
                                    case 10:
                                        outputBuilder.Append("Solid");
                                        break;
                                    case 20:
                                        outputBuilder.Append("Hollow");
                                        break;
                                    case -1:
                                    case 0:
                                    case 3:
                                        outputBuilder.Append("Empty");
                                        break;
                                    default:
                                        outputBuilder.Append("Stud." + studInfo.MatrixItems[i, j].Altitude);
                                        Debug.Log(partName);
                                        break;
                                }
                                if (j != studInfo.MatrixItems.GetLength(1) - 2)
                                {
                                    outputBuilder.Append(",");
                                }
                            }
                            if (i != studInfo.MatrixItems.GetLength(0) - 2)
                            {
                                outputBuilder.Append(";");
                            }
                        }
                        outputBuilder.Append("]\n");
                    }
                    else if (conn.ConnType == PhysicalT.Hole)
                    {
                        Hole holeInfo = conn as Hole;
                        conn.ParentPart = sampleldrawPart;
                        holeInfo.updateConnectivityOrientationInfo();
                        outputBuilder.Append("Bottom (" + (holeInfo.Height / 2) + "," + (holeInfo.Width / 2) + ")");
                        outputBuilder.Append(" ");
                        outputBuilder.Append(holeInfo.MatrixItems[1, 1].Position);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(holeInfo.DirectionVector);
                        outputBuilder.Append(" ");
                        outputBuilder.Append("[");
                        for (int i = 1; i < holeInfo.MatrixItems.GetLength(0) - 1; i += 2)
                        {
                            for (int j = 1; j < holeInfo.MatrixItems.GetLength(1) - 1; j += 2)
                            {
                                switch (holeInfo.MatrixItems[i, j].Altitude)
                                {
                                    case 10:
                                        // A cell of 10 is named by its neighbours. A 20 diagonally
                                        // after it gives Tube, 30 both below and right gives
                                        // Bar_Both, 30 on one side gives Bar_V or Bar_H, and a 10
                                        // on either side gives Tooth. Otherwise it is Basic.
                                        if (holeInfo.MatrixItems[i + 1, j + 1].Altitude == 20)
                                        {
                                            outputBuilder.Append("Tube");
                                        }
                                        else if (holeInfo.MatrixItems[i + 1, j].Altitude == 30 && holeInfo.MatrixItems[i, j + 1].Altitude == 30)
                                        {
                                            outputBuilder.Append("Bar_Both");
                                        }
                                        else if (holeInfo.MatrixItems[i + 1, j].Altitude == 30)
                                        {
                                            outputBuilder.Append("Bar_V");
                                        }
                                        else if (holeInfo.MatrixItems[i, j + 1].Altitude == 30)
                                        {
                                            outputBuilder.Append("Bar_H");
                                        }
                                        else if (holeInfo.MatrixItems[i + 1, j].Altitude == 10 || holeInfo.MatrixItems[i, j + 1].Altitude == 10)
                                        {
                                            outputBuilder.Append("Tooth");
                                        }
                                        else
                                        {
                                            outputBuilder.Append("Basic");
                                        }
                                        break;
                                    case 20:
                                        outputBuilder.Append("Round");
                                        break;
                                    case -1:
                                        outputBuilder.Append("Empty");
                                        break;
                                    case 0:
                                        outputBuilder.Append("None");
                                        break;
                                    // Cells of 21 or 30 print nothing but still get a separator,
                                    // which leaves an empty slot such as "a,,b".
                                    case 21:
                                    case 30:
                                        break;
                                    default:
                                        outputBuilder.Append("Bottom." + holeInfo.MatrixItems[i, j].Altitude);
                                        Debug.Log(partName);
                                        break;
                                }
                                if (j != holeInfo.MatrixItems.GetLength(1) - 2)
                                {
                                    outputBuilder.Append(",");
                                }
                            }
                            if (i != holeInfo.MatrixItems.GetLength(0) - 2)
                            {
                                outputBuilder.Append(";");
                            }
                        }
                        outputBuilder.Append("]\n");
                    }

                    else if (conn.ConnType == PhysicalT.Axle)
                    {
                        Axle axleInfo = conn as Axle;
                        conn.ParentPart = sampleldrawPart;
                        axleInfo.updateConnectivityOrientationInfo();
                        outputBuilder.Append("Axle");
                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.Position);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.DirectionVector);
                        outputBuilder.Append(" ");
                        // The subtype numbers are the ones convertConn produces. An unlisted value
                        // prints as "Axle.<n>" and logs the part name.
                        switch (axleInfo.SubType)
                        {
                            case 2:
                                outputBuilder.Append("TechnicPinSocket");
                                break;
                            case 3:
                                outputBuilder.Append("TechnicPin");
                                break;
                            case 5:
                                outputBuilder.Append("TechnicPinWOBarSocket");
                                break;
                            case 6:
                                outputBuilder.Append("CrossAxleSocket");
                                break;
                            case 7:
                            case 9:
                                outputBuilder.Append("CrossAxle");
                                break;
                            case 12:
                                outputBuilder.Append("BarSocket");
                                break;
                            case 13:
                            case 15:
                                outputBuilder.Append("Bar");
                                break;
                            case 10:
                                outputBuilder.Append("StudBarSocket");
                                break;
                            case 11:
                                outputBuilder.Append("StudBar");
                                break;
                            case 14:
                                outputBuilder.Append("PinSocket");
                                break;
                            case 17:
                                outputBuilder.Append("Pin");
                                break;
                            default:
                                outputBuilder.Append("Axle." + axleInfo.SubType);
                                Debug.Log(partName);
                                break;
                        }

                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.Length);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.IsStartCapped);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.IsEndCapped);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(axleInfo.IsGrabbing);
                        outputBuilder.Append("\n");
                    }
                    else if (conn.ConnType == PhysicalT.Slider)
                    {
                        Slider sliderInfo = conn as Slider;
                        conn.ParentPart = sampleldrawPart;
                        sliderInfo.updateConnectivityOrientationInfo();
                        outputBuilder.Append("Slider");
                        outputBuilder.Append(" ");
                        outputBuilder.Append(sliderInfo.Position);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(sliderInfo.DirectionVector);
                        outputBuilder.Append(" ");
                        outputBuilder.Append("Slider." + sliderInfo.SubType);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(sliderInfo.Length);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(sliderInfo.IsStartCapped);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(sliderInfo.IsEndCapped);
                        outputBuilder.Append("\n");
                    }
                    else
                    {
                        // Every other type prints its type, position, direction and "Type.subtype"
                        // only.
                        conn.ParentPart = sampleldrawPart;
                        conn.updateConnectivityOrientationInfo();
                        outputBuilder.Append(conn.ConnType);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(conn.Position);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(conn.DirectionVector);
                        outputBuilder.Append(" ");
                        outputBuilder.Append(conn.ConnType + "." + conn.SubType);

                        outputBuilder.Append("\n");
                    }

                }
                File.WriteAllText(subFolderPath, outputBuilder.ToString());
            }
        }
        /// <summary>
        /// Deletes connectivity and collider files for parts that no base mapping uses. The kept
        /// names are LDraw file names without extension, taken from mappings whose Studio item
        /// number equals the base number.
        /// </summary>
        void removeUnUsedConnNColliders()
        {
            List<string> usedPartList = new List<string>();
            foreach (PartInfo info in PartIdInfoManager.Instance.mappingMap.Values)
            {
                if (info.studioItemNo.Equals(info.baseStudioItemNo) && !string.IsNullOrEmpty(info.ldrawItemNo))
                {
                    usedPartList.Add(Path.GetFileNameWithoutExtension(info.ldrawItemNo));
                }
            }
            foreach (string file in Directory.GetFiles(StudioPathInfoManager.LDrawHomeDirectory + "connectivity"))
            {
                // File names are lowercased before the match, the stored names are not, and
                // List.Contains compares case-sensitively. Deletion is permanent.
                if (!usedPartList.Contains(Path.GetFileNameWithoutExtension(file).ToLower()))
                {
                    File.Delete(file);
                }

            }
            foreach (string file in Directory.GetFiles(StudioPathInfoManager.LDrawHomeDirectory + "collider"))
            {
                if (!usedPartList.Contains(Path.GetFileNameWithoutExtension(file).ToLower()))
                {
                    File.Delete(file);
                }

            }
        }
        /// <summary>
        /// Writes a palette-style list of every part that MirroringInfoManager marks as
        /// non-symmetric.
        /// </summary>
        void writeNonSymetricPartToFolder()
        {
            string outputFilePath = Environment.CurrentDirectory + "/DataForBuild/NonSymeticParts";

            Bucket output = new Bucket();
            output.IsCategory = false;

            File.WriteAllText(outputFilePath, "~ NonSymeticParts" + "\n" + "0" + "\n" + "-1" + "\n");
            foreach (MirroringInfo mInfo in MirroringInfoManager.Instacne.partNameToMirroringInfo.Values)
            {
                if (!mInfo.isNonSymetric)
                {
                    continue;
                }
                BucketItem bItem = new BucketItem();
                bItem.Description = mInfo.fromPartName + ": " + PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(mInfo.fromPartName).description;
                bItem.ModelFileName = mInfo.fromPartName;
                File.AppendAllText(outputFilePath, "0 " + bItem.ModelFileName + "\n" + "1 " + bItem.Description + "\n");
            }
        }

        /// <summary>
        /// Collects the distinct LDraw names of all mappings and drops those that already have
        /// mirroring info. It then starts the symmetry scan on the rest.
        /// </summary>
        void extractMirroredInfoFromMesh()
        {

            List<string> testModelNameList = new List<string>();

            foreach (PartInfo mInfo in PartIdInfoManager.Instance.mappingMap.Values)
            {
                if (!testModelNameList.Contains(mInfo.ldrawItemNo))
                {
                    testModelNameList.Add(mInfo.ldrawItemNo);
                }
            }
            List<string> tobeRemoved = new List<string>();
            foreach (string modelName in testModelNameList)
            {
                if (MirroringInfoManager.Instacne.GetMirroringInfo(modelName) != null)
                {
                    tobeRemoved.Add(modelName);
                }
            }
            foreach (string modelName in tobeRemoved)
            {
                testModelNameList.Remove(modelName);
            }
            StartCoroutine(extractMirroredInfoFromMesh_CO(testModelNameList));
        }
        /// <summary>
        /// Writes MirroredInfo.txt. Every known mirror pair is written first with a "Confirmed"
        /// label, then one self-mirror row per scanned model with the symmetry found by
        /// checkSymetric.
        /// </summary>
        IEnumerator extractMirroredInfoFromMesh_CO(List<string> testModelNameList)
        {
            string outputFile = Environment.CurrentDirectory + "/DataForBuild/MirroredInfo.txt";
            File.WriteAllText(outputFile, "PartNameA" + "\t"
                                                                            + "PartNameB" + "\t"
                                                                            + "PosDx" + "\t"
                                                                            + "PosDy" + "\t"
                                                                            + "PosDz" + "\t"
                                                                            + "RotX" + "\t"
                                                                            + "RotY" + "\t"
                                                                            + "RotZ" + "\n");
            foreach (MirroringInfo mInfo in MirroringInfoManager.Instacne.partNameToMirroringInfo.Values)
            {
                string newString = string.Empty;
                newString += mInfo.fromPartName + "\t";
                newString += mInfo.toPartName + "\t";
                newString += mInfo.posDelta.x + "\t";
                newString += mInfo.posDelta.y + "\t";
                newString += mInfo.posDelta.z + "\t";
                newString += mInfo.quaternion.eulerAngles.x + "\t";
                newString += mInfo.quaternion.eulerAngles.y + "\t";
                newString += mInfo.quaternion.eulerAngles.z + "\t";
                newString += "Confirmed";
                newString += "\n";
                File.AppendAllText(outputFile, newString);
            }
            for (int i = 0; i < testModelNameList.Count; i++)
            {
                bool isAllLoaded = true;
                // A model that is not yet loaded and optimized makes the loop yield a frame and
                // retry the same index. i-- cancels the loop's i++, so the scan waits on each name
                // in turn.
                if (!ModelLibrary.Instance.isModelLoaded(testModelNameList[i]) || !ModelLibrary.Instance.isModelOptimized(testModelNameList[i]))
                {
                    isAllLoaded = false;
                }
                if (!isAllLoaded)
                {
                    yield return null;
                    i--;
                    continue;
                }
                LDrawModel currentModel = ModelLibrary.Instance.getModelForFileName(testModelNameList[i]);
                // Models that come back with an empty file name are skipped without a row.
                if (string.IsNullOrEmpty(currentModel.FileName))
                {
                    continue;
                }

                SymetricT symetricType = checkSymetric(currentModel, outputFile);

                string newString = string.Empty;
                newString += currentModel.FileName + "\t";
                newString += currentModel.FileName + "\t";
                newString += 0 + "\t";
                newString += 0 + "\t";
                newString += 0 + "\t";
                // Rows always have zero position deltas. Only the X-symmetric case gets a Y
                // rotation of 180.
                if (symetricType == SymetricT.Both)
                {
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += "X&Z Symetric";
                }
                else if (symetricType == SymetricT.SymetricX)
                {
                    newString += 0 + "\t";
                    newString += 180 + "\t";
                    newString += 0 + "\t";
                    newString += "X Symetric";
                }
                else if (symetricType == SymetricT.SymetricZ)
                {
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += "Z Symetric";
                }
                else
                {
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += 0 + "\t";
                    newString += "None Symetric";
                }
                newString += "\n";
                File.AppendAllText(outputFile, newString);
            }
            Debug.Log("Done!!!");
        }
        /// <summary>
        /// Tests rough left/right and front/back balance of a model's edge vertices. It needs both
        /// the face and edge meshes and returns None when either is missing. It also logs per-bin
        /// counts and ratios.
        /// </summary>
        SymetricT checkSymetric(LDrawModel model, string outputFile)
        {
            if (model.MeshForFace == null)
            {
                return SymetricT.None;
            }
            if (model.MeshForEdge == null)
            {
                return SymetricT.None;
            }
            Bounds checkModelBoundary = model.MeshForFace.bounds;


            // Seven boundaries split the face mesh bounds into eight equal bins on each axis.
            int checkingCount = 7;

            int[] xCounting = new int[checkingCount + 1];
            int[] zCounting = new int[checkingCount + 1];

            float[] xIndexingBoundary = new float[checkingCount];
            float[] zIndexingBoundary = new float[checkingCount];

            for (int i = 1; i <= checkingCount; i++)
            {
                // Boundary k lies at min + k × size / 8. For x bounds from −20 to 20 that gives
                // −15, −10, … 15.
                xIndexingBoundary[i - 1] = checkModelBoundary.min.x + i * checkModelBoundary.extents.x * 2 / (checkingCount + 1);
                zIndexingBoundary[i - 1] = checkModelBoundary.min.z + i * checkModelBoundary.extents.z * 2 / (checkingCount + 1);
            }
            Vector3[] allEdgeVetex = model.MeshForEdge.vertices;

            for (int i = 0; i < allEdgeVetex.Length; i++)
            {
                for (int j = 0; j < checkingCount; j++)
                {
                    // A vertex strictly between two boundaries counts once. One exactly on a
                    // boundary counts in both neighbouring bins, and one past the last boundary
                    // counts in bin 7.
                    if (allEdgeVetex[i].x < xIndexingBoundary[j] && ((j == 0) || allEdgeVetex[i].x > xIndexingBoundary[j - 1]))
                    {
                        xCounting[j]++;
                    }
                    else if (allEdgeVetex[i].x == xIndexingBoundary[j])
                    {
                        xCounting[j]++;
                        xCounting[j + 1] += 1;
                    }
                    else if (j == checkingCount - 1 && allEdgeVetex[i].x > xIndexingBoundary[j])
                    {
                        xCounting[j + 1] += 1;
                    }
                }
                for (int j = 0; j < checkingCount; j++)
                {
                    if (allEdgeVetex[i].z < zIndexingBoundary[j] && ((j == 0) || allEdgeVetex[i].z > zIndexingBoundary[j - 1]))
                    {
                        zCounting[j]++;
                    }
                    else if (allEdgeVetex[i].z == zIndexingBoundary[j])
                    {
                        zCounting[j]++;
                        zCounting[j + 1] += 1;
                    }
                    else if (j == checkingCount - 1 && allEdgeVetex[i].z > zIndexingBoundary[j])
                    {
                        zCounting[j + 1] += 1;
                    }
                }
            }

            float delta = 0.01f;
            bool isSymetricX = true;
            bool isSymetricZ = true;
            // Ceil(7 / 2.0) = 4 mirror pairs are compared: bins 0 with 7, 1 with 6, 2 with 5 and 3
            // with 4.
            float[] xPositionRateArray = new float[(int)Mathf.Ceil(checkingCount / 2.0f)];
            float[] zPositionRateArray = new float[(int)Mathf.Ceil(checkingCount / 2.0f)];
            for (int j = 0; j < Mathf.Ceil(checkingCount / 2.0f); j++)
            {
                // The ratio is the left bin's share of the pair. With 52 and 48 it is 0.52,
                // outside 0.5 ± 0.01, so the test fails.
                xPositionRateArray[j] = ((float)xCounting[j]) / (xCounting[j] + xCounting[checkingCount - j]);
                // Pairs with fewer than 10 vertices in total count as balanced. This also replaces
                // the NaN an empty pair gives.
                if (xCounting[j] + xCounting[checkingCount - j] < 10)
                {
                    xPositionRateArray[j] = 0.5f;
                }
                // An imbalance in the x bins clears isSymetricZ, and an imbalance in the z bins
                // below clears isSymetricX. The log lines use the same pairing ("Z:" lists x
                // counts).
                if (xPositionRateArray[j] > delta + 0.5f || xPositionRateArray[j] < 0.5f - delta)
                {
                    isSymetricZ = false;
                }

                zPositionRateArray[j] = ((float)zCounting[j]) / (zCounting[j] + zCounting[checkingCount - j]);
                if (zCounting[j] + zCounting[checkingCount - j] < 10)
                {
                    zPositionRateArray[j] = 0.5f;
                }
                if (zPositionRateArray[j] > delta + 0.5f || zPositionRateArray[j] < 0.5f - delta)
                {
                    isSymetricX = false;
                }
            }
            SymetricT result;
            if (isSymetricX && isSymetricZ)
            {
                result = SymetricT.Both;
            }
            else if (isSymetricX)
            {
                result = SymetricT.SymetricX;
            }
            else if (isSymetricZ)
            {
                result = SymetricT.SymetricZ;
            }
            else
            {
                result = SymetricT.None;
            }


            string testResultString = string.Empty;

            if (isSymetricX && isSymetricZ)
            {
                testResultString = model.FileName + ": X&Z Symetric";
            }
            else if (isSymetricX)
            {
                testResultString = model.FileName + ": X Symetric";
            }
            else if (isSymetricZ)
            {
                testResultString = model.FileName + ": Z Symetric";
            }
            else
            {
                testResultString = model.FileName + ": Non Symetric";
            }

            testResultString += "\nZ: ";
            for (int j = 0; j <= checkingCount; j++)
            {
                testResultString += xCounting[j] + ", ";
            }
            testResultString += ": ";
            for (int j = 0; j < xPositionRateArray.Length; j++)
            {
                testResultString += xPositionRateArray[j] + ", ";
            }

            testResultString += "\nX: ";
            for (int j = 0; j <= checkingCount; j++)
            {
                testResultString += zCounting[j] + ", ";
            }
            testResultString += ": ";
            for (int j = 0; j < zPositionRateArray.Length; j++)
            {
                testResultString += zPositionRateArray[j] + ", ";
            }

            Debug.Log(testResultString);
            return result;
        }

        /// <summary>
        /// Writes a palette-style list of mapped parts whose BL item number is not used by any
        /// easy-mode category item. It draws on every mapping with an LDraw file plus every
        /// "fromldraw" LDraw mapping.
        /// </summary>
        void extractUnOfficialPartNotInBucket()
        {
            string outputFilePath = Environment.CurrentDirectory + "/DataForBuild/UnOfficialParts.txt";

            Bucket output = new Bucket();
            output.IsCategory = false;
            List<PartInfo> resultPartList = new List<PartInfo>();

            HashSet<string> blItemNoSet = new HashSet<string>();
            foreach (Bucket bucket in BucketLibrary.Instance.CategoriesForEasyMode)
            {
                foreach (BucketItem bItem in bucket.DefaultBucketItemList)
                {
                    string blItemNo = PartIdInfoManager.Instance.GetBLItemNoFromLDraw(bItem.ModelFileName.ToLower());
                    if (!string.IsNullOrEmpty(blItemNo))
                    {
                        blItemNoSet.Add(blItemNo);
                    }
                }
            }
            foreach (PartInfo pInfo in PartIdInfoManager.Instance.mappingMap.Values)
            {
                if (!blItemNoSet.Contains(pInfo.blItemNo))
                {
                    if (string.IsNullOrEmpty(pInfo.ldrawItemNo))
                    {
                        continue;
                    }
                    resultPartList.Add(pInfo);
                }
            }

            // A part can qualify in both loops, so the same part can be listed twice.
            foreach(List<PartInfo> fromLdrawList in PartIdInfoManager.Instance.mappingsMapFromLDraw.Values)
            {
                foreach (PartInfo pInfo in fromLdrawList)
                {
                    if(!pInfo.option.Equals("fromldraw"))
                    {
                        continue;
                    }
                    if (!blItemNoSet.Contains(pInfo.blItemNo))
                    {
                        resultPartList.Add(pInfo);
                    }
                }
            }
            

            File.WriteAllText(outputFilePath, "~ UnOfficialParts" + "\n" + "0" + "\n" + "-1" + "\n");
            foreach (PartInfo pInfo in resultPartList)
            {
                // These prefixes are matched case-sensitively, so "Sticker…" descriptions are
                // kept.
                if (pInfo.description.StartsWith("sticker"))
                {
                    continue;
                }
                if (pInfo.description.StartsWith("="))
                {
                    continue;
                }
                if (pInfo.description.StartsWith("~"))
                {
                    continue;
                }
                BucketItem bItem = new BucketItem();
                bItem.Description = pInfo.studioItemNo + ": " + pInfo.description;
                bItem.ModelFileName = pInfo.ldrawItemNo;
                File.AppendAllText(outputFilePath, "0 " + bItem.ModelFileName + "\n" + "1 " + bItem.Description + "\n");
            }
        }
        /// <summary>
        /// Writes the Studio colour table. Each BL colour keeps its BL id as its Studio code. An
        /// LDraw colour with no BL id, or whose BL id maps back to a different LDraw code, gets a
        /// new code from 1000 upwards.
        /// </summary>
        void generateColorDefinition()
        {
            Dictionary<int, ColorMappingInfo> studioColorMap = new Dictionary<int, ColorMappingInfo>();
            foreach (int key in ColorLibrary.Instance.m_colorMappingMapFromBL.Keys)
            {
                studioColorMap.Add(key, ColorLibrary.Instance.m_colorMappingMapFromBL[key]);
            }
            foreach (var kv in ColorLibrary.Instance.m_colorMappingMapFromLDraw)
            {
                ColorMappingInfo info = kv.Value;
                if (info.blColorId >= 0)
                {
                    // Example: LDraw entry 4 with BL id 5, where BL 5 maps to LDraw 4, is already
                    // covered and skipped. LDraw entry 9 with BL id 5 gets the next generated
                    // code. A BL id missing from the BL map throws.
                    if (studioColorMap[info.blColorId].ldrawColorCode != kv.Key)
                    {
                        studioColorMap.Add(generateStudioColorCode(), info);
                    }
                }
                else
                {
                    studioColorMap.Add(generateStudioColorCode(), info);
                }
            }
            string outputFilePath = StudioPathInfoManager.AppFolderPath + "StudioColorDefinition.txt";
            File.WriteAllText(outputFilePath, "Studio Color Code" + "\t" + "BL Color Code" + "\t" + "LDraw Color Code" + "\t" + "Studio Color Name" + "\t" + "BL Color Name" + "\t" + "LDraw Color Name" + "\t" + "RGB value" + "\t" + "Alpha" + "\t" + "CategoryName" + "\t" + "Color Group Index" + "\n");
            foreach (var kv in studioColorMap)
            {
                ColorMappingInfo info = kv.Value;

                // Both the Studio name and BL name columns are filled with blColorName.
                string newString = kv.Key + "\t";
                newString += info.blColorId + "\t";
                newString += info.ldrawColorCode + "\t";
                newString += info.blColorName + "\t";
                newString += info.blColorName + "\t";
                newString += info.ldrawColorName + "\t";
                // RGB is written as "#RRGGBB" and alpha goes in its own column as a float.
                newString += "#" + ColorToHex(ColorLibrary.Instance.GetColorForLDrawCode(info.ldrawColorCode)) + "\t";
                newString += ColorLibrary.Instance.GetColorForLDrawCode(info.ldrawColorCode).a + "\t";
                newString += ColorLibrary.Instance.GetStudioColorForLDrawCode(info.ldrawColorCode).CategoryName + "\t";
                newString += ColorLibrary.Instance.GetStudioColorForLDrawCode(info.ldrawColorCode).ColorGroupIndex;
                newString += "\n";
                File.AppendAllText(outputFilePath, newString);
            }
        }
        /// <summary>
        /// Post-increment, so the value returned comes before the field is advanced.
        /// </summary>
        int generateStudioColorCode()
        {
            return studioColorCodeGenerator++;
        }
        /// <summary>
        /// Converts each channel with ×255 truncated, so 0.5 becomes 127 ("7F") and 1.0 becomes 255
        /// ("FF"). Alpha is dropped. X2 is a minimum width, so a channel above 1 prints more than
        /// two digits.
        /// </summary>
        string ColorToHex(Color color)
        {
            var R = (Int32)(color.r * 255);
            var G = (Int32)(color.g * 255);
            var B = (Int32)(color.b * 255);
            var hex = R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
            return hex;
        }
        void generateArchive()
        {
            // A ZipFile opened on an existing archive reads its entries, so the last archive is
            // removed first.
            File.Delete(StudioPathInfoManager.AppFolderPath + "stud.io.dat");
            // Level0 stores the files without compressing them.
            Ionic.Zip.ZipFile file = new Ionic.Zip.ZipFile(StudioPathInfoManager.AppFolderPath + "stud.io.dat");
            file.CompressionLevel = Ionic.Zlib.CompressionLevel.Level0;

            // A queue walks the app folder breadth-first, adding each file of a folder before the
            // files of its subfolders.
            Queue<string> folderPathQueue = new Queue<string>();
            folderPathQueue.Enqueue(StudioPathInfoManager.AppFolderPath);
            while (folderPathQueue.Count != 0)
            {
                string currentFolderPath = folderPathQueue.Dequeue();


                foreach (string subFolderPath in Directory.GetDirectories(currentFolderPath))
                {
                    folderPathQueue.Enqueue(subFolderPath);
                }
                foreach (string subFilePath in Directory.GetFiles(currentFolderPath))
                {
                    // Entry names are taken from after the app folder prefix, so
                    // "<app>/data/x.txt" is stored as "data/x.txt". Each file is read fully into
                    // memory.
                    file.AddEntry(subFilePath.Substring(subFilePath.IndexOf(StudioPathInfoManager.AppFolderPath) + StudioPathInfoManager.AppFolderPath.Length), File.ReadAllBytes(subFilePath));
                }
            }
            file.Save();
        }
        /// <summary>
        /// Writes the BL-keyed colour mappings as a JSON object whose keys are the BL ids as
        /// strings.
        /// </summary>
        void generateBLToLdrawColorMap()
        {
            ColorLibrary lib = ColorLibrary.Instance;
            Dictionary<string, ColorMappingInfo> a = new Dictionary<string, ColorMappingInfo>();
            foreach (int key in lib.m_colorMappingMapFromBL.Keys)
            {
                a.Add(string.Empty + key, lib.m_colorMappingMapFromBL[key]);
            }
            string jsonstring = JsonMapper.ToJson(a);
            File.WriteAllText("/Users/otheruser/colorFromBL.json", jsonstring);
        }


        /// <summary>
        /// Sends one known-colours request for part "3005" through the API client singleton. The
        /// type is the lowercased enum name.
        /// </summary>
        void testPriviNexApiForStudio()
        {
            SimpleBLItemDT[] array = new SimpleBLItemDT[1];
            SimpleBLItemDT simpleItem = new SimpleBLItemDT();
            simpleItem.id = "3005";
            simpleItem.type = BLItemType.PART.ToString().ToLower();
            array[0] = simpleItem;
            PriviNexAPIForStudio.Instance.requestGetKnownColors(array);
        }



        /// <summary>
        /// Turns each text connectivity file in data/connectivity_ascii2 into a binary .conn file.
        /// Run it after translateConnectivityInfo, which writes that folder.
        /// </summary>
        public void translateConnectivityInfoIntoBinary()
        {
            string inputPath = defaultConnectivityInfoDirectory + "data/connectivity_ascii2";
            string outputPath = defaultConnectivityInfoDirectory + "connectivity";
            string[] fileList = Directory.GetFiles(inputPath);
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            foreach (string file in fileList)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                Debug.Log(fileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                string outputFile = outputPath + "/" + fileName + ".conn";
                // FileMode.Create replaces any existing output. The writer stays open for all of
                // the file's lines and is flushed and closed after the loop.
                var writer = new BinaryWriter(new FileStream(outputFile, FileMode.Create));
                string[] lines = File.ReadAllLines(file);
                foreach (string line in lines)
                {
                    try
                    {
                        // Lines that parse to null are skipped. A line that throws is logged and
                        // skipped, and the file carries on.
                        Connectivity conn = Connectivity.parseConnectivity(line) as Connectivity;
                        if (conn == null)
                        {
                            continue;
                        }

                        writer.Write(conn.writeBytes());
                    }
                    catch
                    {
                        Debug.Log(line);
                    }
                }
                writer.Flush();
                writer.Close();
            }
        }


        /// <summary>
        /// Converts the source connectivity text files into the renumbered text format. It loads
        /// each movable type's subtype mapping and counter from its counter file, converts every
        /// line through convertConn, and writes the updated mappings back.
        /// </summary>
        public void translateConnectivityInfo()
        {
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                defaultConnectivityInfoDirectory = "/Users/devuser/Connectivity_Data/";
            }

            string inputPath = defaultConnectivityInfoDirectory + "connectivity_ascii";
            string outputPath = defaultConnectivityInfoDirectory + "data/connectivity_ascii2";
            string sliderCounterPath = defaultConnectivityInfoDirectory + "data/slider.txt";
            string hingeCounterPath = defaultConnectivityInfoDirectory + "data/hinge.txt";
            string ballCounterPath = defaultConnectivityInfoDirectory + "data/Ball.txt";
            string fixedCounterPath = defaultConnectivityInfoDirectory + "data/fixed.txt";
            string[] fileList = Directory.GetFiles(inputPath);
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            // The folder is always deleted and recreated, so each run starts from an empty output
            // folder.
            if (Directory.Exists(outputPath))
            {
                Directory.Delete(outputPath, true);
                Directory.CreateDirectory(outputPath);
            }



            Dictionary<PhysicalT, string> counterPathDic = new Dictionary<PhysicalT, string>();
            Dictionary<PhysicalT, int> newCounterDic = new Dictionary<PhysicalT, int>();
            counterPathDic.Add(PhysicalT.Slider, sliderCounterPath);
            counterPathDic.Add(PhysicalT.Hinge, hingeCounterPath);
            counterPathDic.Add(PhysicalT.Ball, ballCounterPath);
            counterPathDic.Add(PhysicalT.Fixed, fixedCounterPath);

            foreach (PhysicalT type in counterPathDic.Keys)
            {
                string filePath = counterPathDic[type];
                if (File.Exists(filePath))
                {
                    string[] lines = File.ReadAllLines(filePath);
                    subTypeMappingDic[type] = new Dictionary<int, int>();
                    int maxCount = 0;
                    Dictionary<int, int> mapping = subTypeMappingDic[type];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        try
                        {
                            string line = lines[i];
                            string[] tokesn = line.Split(',');
                            if (tokesn.Length == 2)
                            {
                                // Each line is "source,new". Lines without exactly two fields are
                                // skipped, and parse errors or repeated source keys are swallowed.
                                mapping.Add(int.Parse(tokesn[0]), int.Parse(tokesn[1]));
                                maxCount = Math.Max(maxCount, int.Parse(tokesn[1]));
                            }
                        }
                        catch
                        {

                        }
                    }
                    // Rounds the largest mapped value down to even and adds 2: 7 gives 8 and 10
                    // gives 12. An existing but empty file gives 2.
                    maxCount = maxCount - maxCount % 2;
                    maxCount += 2;
                    newCounterDic[type] = maxCount;

                }
            }
            // A type whose counter file is missing has no entry in newCounterDic and keeps its
            // current counter.
            int savedCounter;
            if (newCounterDic.TryGetValue(PhysicalT.Slider, out savedCounter)) sliderCounter = savedCounter;
            if (newCounterDic.TryGetValue(PhysicalT.Hinge, out savedCounter)) hingeCounter = savedCounter;
            if (newCounterDic.TryGetValue(PhysicalT.Ball, out savedCounter)) ballCounter = savedCounter;
            if (newCounterDic.TryGetValue(PhysicalT.Fixed, out savedCounter)) fixedCounter = savedCounter;

            foreach (string file in fileList)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrEmpty(fileName))
                {
                    continue;
                }
                string outputFile = outputPath + "/" + fileName + ".conn";
                // Each output file is emptied first because the converted lines are appended.
                File.WriteAllText(outputFile, string.Empty);
                string[] lines = File.ReadAllLines(file);
                foreach (string line in lines)
                {
                    try
                    {
                        Connectivity conn = Connectivity.parseConnectivity(line) as Connectivity;
                        if (conn == null)
                        {
                            continue;
                        }

                        // convertConn returns null for types it drops. Those lines are left out.
                        conn = convertConn(conn);
                        if (conn != null)
                        {
                            File.AppendAllText(outputFile, conn.write() + "\n");
                        }

                    }
                    catch
                    {
                        Debug.Log(line);
                    }
                }
            }
            foreach (PhysicalT type in counterPathDic.Keys)
            {
                string filePath = counterPathDic[type];
                // Every counter file is emptied before the check. A type with no mapping this run
                // ends with an empty file.
                File.WriteAllText(filePath, string.Empty);
                if (!subTypeMappingDic.ContainsKey(type))
                {
                    continue;
                }
                foreach (int key in subTypeMappingDic[type].Keys)
                {
                    File.AppendAllText(filePath, key.ToString() + "," + subTypeMappingDic[type][key].ToString() + "\n");
                }
            }
        }
        /// <summary>
        /// Renumbers one connectivity in place and returns it, or returns null to drop it. Studs
        /// and holes have their grid altitudes remapped, axles their subtype, and slider, hinge,
        /// ball and fixed types get paired subtypes through subTypeMappingDic and the counters. Any
        /// other type is dropped.
        /// </summary>
        Connectivity convertConn(Connectivity conn)
        {
            switch (conn.ConnType)
            {
                case PhysicalT.Stud:

                    MatrixItem[,] studInfos = (conn as Stud).MatrixItems;
                    int spoutHeight = studInfos.GetLength(0);
                    int spoutWidth = studInfos.GetLength(1);
                    for (int i = 0; i < spoutHeight; i++)
                    {
                        for (int j = 0; j < spoutWidth; j++)
                        {
                            MatrixItem item = studInfos[i, j];
                            // Source codes are mapped into the values ExtractConnInfo reads: 10
                            // solid, 20 hollow, 3 and 0 empty, 40 and 50, and −1 none.
                            switch (item.Altitude)
                            {
                                case 0: //Solid
                                case 2:
                                    item.Altitude = 10;
                                    break;
                                case 1: //Hollow
                                case 3:
                                case 4:
                                    item.Altitude = 20;
                                    break;
                                case 18: //Empty
                                case 19:
                                    item.Altitude = 3;
                                    break;
                                case 23:
                                    item.Altitude = 0;
                                    break;
                                case 25: //invisible studConn
                                    item.Altitude = 40;
                                    break;
                                case 26:
                                    item.Altitude = 50;
                                    break;
                                case 29: //None
                                    item.Altitude = -1;
                                    break;
                                // An unknown altitude is logged with the whole connectivity and
                                // left as it is. The connectivity is still returned.
                                default:
                                    Debug.Log(conn.ConnType + ": " + item.Altitude);
                                    Debug.Log(conn.write());
                                    break;
                            }
                        }
                    }
                    break;
                case PhysicalT.Hole:

                    MatrixItem[,] bottomInfos = (conn as Hole).MatrixItems;
                    int bottomHeight = bottomInfos.GetLength(0);
                    int bottomWidth = bottomInfos.GetLength(1);
                    for (int i = 0; i < bottomHeight; i++)
                    {
                        for (int j = 0; j < bottomWidth; j++)
                        {
                            MatrixItem item = bottomInfos[i, j];
                            // Hole codes are grouped into 20, 10, 30, 0, 40, 50 and −1, which
                            // ExtractConnInfo prints as Round, the 10 family, bars and so on.
                            switch (item.Altitude)
                            {
                                case 5:
                                case 7:
                                case 8:
                                    item.Altitude = 20;
                                    break;
                                case 14:
                                case 15:
                                case 16:
                                case 17:
                                    item.Altitude = 10;
                                    break;
                                case 9:
                                case 10:
                                case 11:
                                case 12:
                                case 24:
                                    item.Altitude = 30;
                                    break;
                                case 22:
                                case 23:
                                    item.Altitude = 0;
                                    break;
                                case 27:
                                    item.Altitude = 40;
                                    break;
                                case 28:
                                    item.Altitude = 50;
                                    break;
                                case 29: //None
                                    item.Altitude = -1;
                                    break;
                                default:
                                    Debug.Log(conn.ConnType + ": " + item.Altitude);
                                    Debug.Log(conn.write());
                                    break;
                            }
                        }
                    }
                    break;
                case PhysicalT.Axle:
                    // Each source subtype is renumbered to the value named in its comment.
                    // Unlisted subtypes are logged and kept.
                    switch (conn.SubType)
                    {
                        case 2:
                            conn.SubType = 2;// "TechnicPinSocket";
                            break;
                        case 4:
                            conn.SubType = 6;// "CrossHoleSocket";
                            break;
                        case 6:
                            conn.SubType = 12;// "BarSocket";
                            break;
                        case 8:
                        case 12:
                            conn.SubType = 10;// "StudBarSocket";
                            break;
                        case 14:
                            conn.SubType = 14;// "PinSocket";
                            break;
                        case 3:
                        case 19:
                            conn.SubType = 3;// "TechnicPin";
                            break;
                        case 5:
                            conn.SubType = 7;// "CrossAxle";
                            break;
                        case 7:
                            conn.SubType = 13;// "Bar";
                            break;
                        case 13:
                            conn.SubType = 11;// "StudBar";
                            break;
                        case 15:
                            conn.SubType = 17;// "Pin";
                            break;
                        case 17:
                            conn.SubType = 9;// "TechnicPinORBarWOCross";
                            break;
                        case 21:
                            conn.SubType = 15;// "CrossAxleSolid";
                            break;
                        case 23:
                            conn.SubType = 5;// "TechnicPinWOBarSocket";
                            break;
                        default:
                            Debug.Log(conn.ConnType + ": " + conn.SubType);
                            Debug.Log(conn.write());
                            break;

                    }
                    break;
                case PhysicalT.Slider:
                case PhysicalT.Hinge:
                case PhysicalT.Ball:
                case PhysicalT.Fixed:
                    // Subtypes above 999 drop the whole connectivity.
                    if (conn.SubType > 999)
                    {
                        //invalid for slider
                        return null;
                    }
                    Dictionary<int, int> mapping;
                    if (!subTypeMappingDic.TryGetValue(conn.ConnType, out mapping))
                    {
                        mapping = new Dictionary<int, int>();
                        subTypeMappingDic.Add(conn.ConnType, mapping);
                    }
                    int newCounter = 0;
                    // Subtypes come in even/odd pairs. Example: hinge counter 8 and subtype 13
                    // give base 12, so 12→8 and 13→9 are stored, the counter becomes 10, and the
                    // result is 8 + 1 = 9. A later 12 becomes 8.
                    int correctSubType = conn.SubType - (conn.SubType % 2);
                    if (!mapping.TryGetValue(correctSubType, out newCounter))
                    {
                        if (conn.ConnType == PhysicalT.Slider)
                        {
                            newCounter = sliderCounter;
                            sliderCounter += 2;
                        }
                        else if (conn.ConnType == PhysicalT.Hinge)
                        {
                            newCounter = hingeCounter;
                            hingeCounter += 2;
                        }
                        else if (conn.ConnType == PhysicalT.Ball)
                        {
                            newCounter = ballCounter;
                            ballCounter += 2;
                        }
                        else if (conn.ConnType == PhysicalT.Fixed)
                        {
                            newCounter = fixedCounter;
                            fixedCounter += 2;
                        }
                        mapping.Add(correctSubType, newCounter);
                        mapping.Add(correctSubType + 1, newCounter + 1);
                    }
                    newCounter += conn.SubType % 2;
                    conn.SubType = newCounter;
                    break;
                // Types other than stud, hole, axle, slider, hinge, ball and fixed are dropped.
                default:
                    return null;
            }
            return conn;
        }
        /// <summary>
        /// Sends one price-guide request for part "3005" in colour id 1 through the API client
        /// singleton.
        /// </summary>
        public void testBLAPI()
        {
            BLColoredItemDT[] array = new BLColoredItemDT[1];
            array[0] = new BLColoredItemDT();
            array[0].color_id = 1;
            array[0].item = new BLSimpleItemDT();
            array[0].item.no = "3005";
            array[0].item.type = BLItemType.PART.ToString();
            PriviNexAPIClient.Instance.requestGetPriceGuides(array);
        }

        /// <summary>
        /// Logs each easy-mode part that has a pin or pin-socket axle (subtypes 2, 3 or 5) whose
        /// length is not 20, with the first such length found.
        /// </summary>
        public static void findShortTechPinNSocket()
        {
            List<BucketItem> itemList = new List<BucketItem>();
            foreach (Bucket category in BucketLibrary.Instance.CategoriesForEasyMode)
            {
                itemList.AddRange(category.DefaultBucketItemList);
            }
            // The loop stays on the first item until its connectivity is loaded.
            while (itemList.Count != 0)
            {
                BucketItem currentItem = itemList[0];

                if (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(currentItem.ModelFileName))
                {
                    continue;
                }
                itemList.RemoveAt(0);
                List<IConnectivity> connList = ConnectivityLibrary.Instance.getConnectivityForName(currentItem.ModelFileName);
                if (connList == null)
                {
                    continue;
                }
                bool isFat = false;
                float height = 0f;
                foreach (IConnectivity conn in connList)
                {
                    if (conn is Axle)
                    {
                        Axle axleInfo = conn as Axle;
                        if (axleInfo.SubType == 3 || axleInfo.SubType == 2 || axleInfo.SubType == 5)
                        {
                            if (axleInfo.Length != 20)
                            {
                                isFat = true;
                                height = axleInfo.Length;
                                break;
                            }
                        }
                    }
                }
                if (isFat)
                {
                    Debug.Log(currentItem.ModelFileName + ": " + height);
                }
            }
            Debug.Log("done");
        }



        /// <summary>
        /// Collects "All Bricks" parts with a 2×2 Hole whose centre altitude is not 5, 7, 8 or 9
        /// and whose eight surrounding cells are all 29, then logs those parts.
        /// </summary>
        public static void getConnTypeValueForEachItem()
        {
            StreamWriter hingeWriter = new StreamWriter("/Users/otheruser/ConnTableForHinge.txt");
            StreamWriter ballWriter = new StreamWriter("/Users/otheruser/ConnTableForBall.txt");
            StreamWriter fixedWriter = new StreamWriter("/Users/otheruser/ConnTableForFixed.txt");
            StreamWriter sliderWriter = new StreamWriter("/Users/otheruser/ConnTableForSlider.txt");
            StreamWriter axleWriter = new StreamWriter("/Users/otheruser/ConnTableForAxle.txt");

            List<BucketItem> itemList = new List<BucketItem>();
            itemList.AddRange(BucketLibrary.Instance.getPalette("All Bricks").DefaultBucketItemList);
            List<BucketItem> holedBricks = new List<BucketItem>();
            while (itemList.Count != 0)
            {
                BucketItem currentItem = itemList[0];

                if (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(currentItem.ModelFileName))
                {
                    continue;
                }
                itemList.RemoveAt(0);
                List<IConnectivity> connList = ConnectivityLibrary.Instance.getConnectivityForName(currentItem.ModelFileName);
                if (connList == null)
                {
                    continue;
                }

                foreach (IConnectivity conn in connList)
                {
                    if (conn.ConnType == PhysicalT.Hole)
                    {
                        if (((Hole)conn).Height == 2 && ((Hole)conn).Width == 2)
                        {
                            if (((Hole)conn).MatrixItems[1, 1].Altitude != 9 && ((Hole)conn).MatrixItems[1, 1].Altitude != 5 && ((Hole)conn).MatrixItems[1, 1].Altitude != 7 && ((Hole)conn).MatrixItems[1, 1].Altitude != 8)
                            {
                                Hole holeInfo = conn as Hole;
                                if (holeInfo.MatrixItems[0, 0].Altitude == 29
                                    && holeInfo.MatrixItems[0, 1].Altitude == 29
                                    && holeInfo.MatrixItems[0, 2].Altitude == 29
                                    && holeInfo.MatrixItems[1, 0].Altitude == 29
                                    && holeInfo.MatrixItems[1, 2].Altitude == 29
                                    && holeInfo.MatrixItems[2, 0].Altitude == 29
                                    && holeInfo.MatrixItems[2, 1].Altitude == 29
                                    && holeInfo.MatrixItems[2, 2].Altitude == 29
                                    )
                                {
                                    // A part with several matching holes is added only once.
                                    if (!holedBricks.Contains(currentItem))
                                    {
                                        holedBricks.Add(currentItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach (BucketItem item in holedBricks)
            {
                List<IConnectivity> connList = ConnectivityLibrary.Instance.getConnectivityForName(item.ModelFileName);
                if (connList == null)
                {
                    continue;
                }
                bool hasHole = false;
                foreach (IConnectivity conn in connList)
                {
                    if (conn.ConnType == PhysicalT.Hole)
                    {
                        hasHole = true;
                    }
                    if (hasHole)
                    {
                        break;
                    }
                }
                if (hasHole)
                {
                    Debug.Log(item.ModelFileName);
                }
            }

            ballWriter.Close();
            hingeWriter.Close();
            fixedWriter.Close();
            sliderWriter.Close();
            axleWriter.Close();

            Debug.Log("done");
        }

        /// <summary>
        /// Writes the model file name of every "All Bricks" item, one per line.
        /// </summary>
        public static void getRepresentativeNames()
        {
            StreamWriter writer = new StreamWriter("/Users/otheruser/BrickNoList.txt");
            foreach (BucketItem item in BucketLibrary.Instance.getPalette("All Bricks").DefaultBucketItemList)
            {
                writer.WriteLine(item.ModelFileName);
            }
            writer.Close();
            Debug.Log("done");
        }
        /// <summary>
        /// One colour family for ExtractColorPalette. JsonMapper.ToJson writes its public
        /// properties as name, rgba and colors.
        /// </summary>
        class FamilyColorInfo
        {
            public FamilyColorInfo()
            {
            }
            public string name { get; set; }
            public string rgba { get; set; }
            public List<string> colors { get; set; }
        }
    }
}
