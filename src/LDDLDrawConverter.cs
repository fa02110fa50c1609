using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Ionic.Zip;

/// <summary>
/// Turns an LDD model (.lxf, a zip holding an .lxfml, or a bare .lxfml) into LDraw text, by the
/// mapping file data/ldraw.xml (LDrawMapping: Material, Transformation and Assembly rows, the form
/// that TestScene's LoadLdrawXML reads). LDD places parts in centimetre-like units with y up; LDraw
/// in LDU (one stud 20 LDU, 0.8 LDD units) with y down.
/// </summary>
public class LDDLDrawConverter
{
    public delegate void StringLongLongDelegate(string text, long current, long total);
    public StringLongLongDelegate onProgressChanged;

    /// <summary>LDD design id to LDraw part name.</summary>
    public Dictionary<string, string> brickMapFromLDD = new Dictionary<string, string>();
    /// <summary>LDraw part name to the part's offset from LDD's origin, in LDD units.</summary>
    public Dictionary<string, Matrix4x4> transformaionMapFromLDD = new Dictionary<string, Matrix4x4>();
    /// <summary>(LDD design id, LDraw part name or "" for the one it maps to) to the same offset.</summary>
    public Dictionary<KeyValuePair<string, string>, Matrix4x4> transformaionMapFromLDDToLDraw = new Dictionary<KeyValuePair<string, string>, Matrix4x4>();
    /// <summary>LDD material id to LDraw colour code.</summary>
    public Dictionary<string, int> materialMapFromLDD = new Dictionary<string, int>();

    const float LDUPerLDDUnit = 25f;

    static LDDLDrawConverter instance;
    bool isCanceled;

    public static LDDLDrawConverter Instacne
    {
        get
        {
            if (instance == null)
            {
                instance = new LDDLDrawConverter();
                instance.loadMapping(StudioPathInfoManager.MappingInfoDirectory + "ldraw.xml");
            }
            return instance;
        }
    }

    void loadMapping(string path)
    {
        if (!File.Exists(path))
            return;

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.Load(path);
        XmlElement mappingElem = xmlDocument.DocumentElement;

        foreach (XmlNode node in mappingElem.SelectNodes("Material"))
        {
            // "to_lego" rows map LDraw to LDD only.
            if (attribute(node, "type") == "to_lego")
                continue;
            materialMapFromLDD[attribute(node, "lego")] = int.Parse(attribute(node, "ldraw"), CultureInfo.InvariantCulture);
        }

        foreach (XmlNode node in mappingElem.SelectNodes("Transformation"))
        {
            string ldraw = attribute(node, "ldraw");
            string lego = attribute(node, "lego") ?? ldraw.Substring(0, ldraw.Length - 4);

            Matrix4x4 mat = Matrix4x4.TRS(new Vector3(number(node, "tx"), number(node, "ty"), number(node, "tz")),
                Quaternion.AngleAxis(number(node, "angle") * Mathf.Rad2Deg, new Vector3(number(node, "ax"), number(node, "ay"), number(node, "az"))), Vector3.one);

            if (!transformaionMapFromLDD.ContainsKey(ldraw))
                transformaionMapFromLDD.Add(ldraw, mat);
            transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(lego, ldraw)] = mat;

            if (attribute(node, "type") == "to_lego")
                continue;
            brickMapFromLDD[lego] = ldraw;
            transformaionMapFromLDDToLDraw[new KeyValuePair<string, string>(lego, string.Empty)] = mat;
        }

        foreach (XmlNode node in mappingElem.SelectNodes("Assembly"))
        {
            string lego = attribute(node, "lego");
            if (!brickMapFromLDD.ContainsKey(lego))
                brickMapFromLDD[lego] = attribute(node, "ldraw");
        }
    }

    static string attribute(XmlNode node, string name)
    {
        XmlAttribute attr = node.Attributes[name];
        return attr == null ? null : attr.Value;
    }

    static float number(XmlNode node, string name)
    {
        string value = attribute(node, name);
        return value == null ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
    }

    public void Cancel()
    {
        isCanceled = true;
    }

    /// <summary>
    /// The LDraw text of the model in an .lxf or .lxfml file: one type 1 line a part, in the order
    /// of the file; empty when canceled.
    /// </summary>
    public string convertLxfToLdr(string path)
    {
        isCanceled = false;

        XmlDocument lxfml = new XmlDocument();
        if (path.ToLower().EndsWith(".lxf"))
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (entry.FileName.ToLower().EndsWith(".lxfml"))
                    {
                        MemoryStream ms = new MemoryStream();
                        entry.Extract(ms);
                        ms.Position = 0;
                        lxfml.Load(ms);
                        break;
                    }
                }
            }
        }
        else
        {
            lxfml.Load(path);
        }

        string modelName = Path.GetFileNameWithoutExtension(path);
        StringBuilder sb = new StringBuilder();
        sb.Append("0 ").Append(modelName).Append('\n');
        sb.Append("0 Name: ").Append(modelName).Append(".ldr\n");
        sb.Append("0 Author: \n");

        XmlNodeList parts = lxfml.SelectNodes("//Bricks/Brick/Part");
        for (int i = 0; i < parts.Count; i++)
        {
            if (isCanceled)
                return string.Empty;

            if (onProgressChanged != null)
                onProgressChanged("Converting LDD model", i, parts.Count);

            XmlNode part = parts[i];
            XmlNode bone = part.SelectSingleNode("Bone");
            if (bone == null)
                continue;
            sb.Append(partLine(attribute(part, "designID"), attribute(part, "materials"), attribute(bone, "transformation"))).Append('\n');
        }
        sb.Append("0 STEP\n");
        return sb.ToString();
    }

    /// <summary>
    /// "1 colour x y z a b c d e f g h i part" for one LDD part; the transformation is LDD's twelve
    /// numbers, a 3x3 rotation applied to row vectors, then the position.
    /// </summary>
    string partLine(string designID, string materials, string transformation)
    {
        string partName;
        if (!brickMapFromLDD.TryGetValue(designID, out partName))
            partName = designID + ".dat";

        int colorCode;
        if (!materialMapFromLDD.TryGetValue((materials ?? "").Split(',')[0], out colorCode))
            colorCode = 16;

        float[] t = new float[12];
        string[] values = transformation.Split(',');
        for (int i = 0; i < 12; i++)
            t[i] = float.Parse(values[i], CultureInfo.InvariantCulture);

        Matrix4x4 ldd = Matrix4x4.identity;
        ldd.m00 = t[0]; ldd.m01 = t[3]; ldd.m02 = t[6]; ldd.m03 = t[9];
        ldd.m10 = t[1]; ldd.m11 = t[4]; ldd.m12 = t[7]; ldd.m13 = t[10];
        ldd.m20 = t[2]; ldd.m21 = t[5]; ldd.m22 = t[8]; ldd.m23 = t[11];

        Matrix4x4 offset;
        if (transformaionMapFromLDD.TryGetValue(partName, out offset))
            ldd = ldd * offset;

        // LDD to LDraw: y and z turned over, units scaled.
        Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1, -1, -1));
        Matrix4x4 m = flip * ldd * flip;
        Vector3 pos = new Vector3(m.m03, m.m13, m.m23) * LDUPerLDDUnit;

        CultureInfo c = CultureInfo.InvariantCulture;
        return string.Format(c, "1 {0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13}", colorCode,
            round(pos.x), round(pos.y), round(pos.z),
            round(m.m00), round(m.m01), round(m.m02),
            round(m.m10), round(m.m11), round(m.m12),
            round(m.m20), round(m.m21), round(m.m22), partName);
    }

    static string round(float value)
    {
        float r = (float)System.Math.Round(value, 4);
        return (r == 0f ? 0f : r).ToString("0.####", CultureInfo.InvariantCulture);
    }
}
