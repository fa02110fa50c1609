/*
 * Plain data holders for POV-Ray export. PovMapping pairs lists of names with POV codes and file
 * names, and PovElement adds a transform. PovStat turns a finished job and its PovConfig into two
 * JSON summary strings. The constructors create the lists and attribute map empty, so callers can
 * add to them directly.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class PovName
{				//inner class, not xml
    public string name;
    public Dictionary<string, string> attributes;

    public PovName()
    {
        attributes = new Dictionary<string, string>(); ;
    }
}

public class PovMapping
{
    public List<PovName> names;
    public List<String> povCodes;
    public List<String> povFilenames;
    public string ior;

    public PovMapping()
    {
        names = new List<PovName>();
        povCodes = new List<String>();
        povFilenames = new List<String>();
    }
}

public class PovElement : PovMapping
{
    public Matrix4x4 matrix;

    public PovElement()
    {
    }
}
public class PovStat
{
    PovConfig conf;
    public bool isPov;
    public DateTime startedAt;
    public DateTime finishedAt;
    public PovExporter.PovStatus status;
    public int numParts;

    public PovStat(PovConfig conf)
    {
        this.conf = conf;
    }
    /// <summary>
    /// Returns job facts first and output settings second. The quality detail block appears only
    /// for Custom quality, and Size uses the ratio-aware ImageHeight. conf.ImageFormat must be set,
    /// since ToString is called on it.
    /// </summary>
    public string[] GetInfoStr()
    {
        JsonData data1 = new JsonData();
        data1["Activity"] = isPov ? "pov export" : "render image";
        data1["Renderer"] = "POV-Ray";
        data1["Status"] = status.ToString();
        // Subtracts the two timestamps as they stand, so the elapsed text is only meaningful once
        // both have been assigned.
        data1["Elapsed time"] = finishedAt.Subtract(startedAt).ToString();
        data1["NumParts"] = numParts;

        JsonData data2 = new JsonData();
        data2["Format"] = conf.ImageFormat.ToString();
        data2["Size"] = conf.ImageWidth + "x" + conf.ImageHeight;
        data2["Quality"] = conf.RenderQuality.ToString();
        if (conf.RenderQuality == PovrayPref.RenderQualityT.Custom)
        {
            JsonData temp = new JsonData();
            temp["UseLgeo"] = conf.m_useLgeo.ToString();
            temp["StudLogo"] = conf.m_quality.ToString();
            temp["ShadowSoftness"] = conf.m_shadowSoftness.ToString();
            temp["MaxTraceLv"] = conf.m_maxTraceLevel.ToString();
            data2["QualityDetail"] = temp;
        }
        data2["Ground"] = conf.m_floor.ToString();
        data2["Light"] = conf.LightPositionType.ToString();
        return new string[2] { data1.ToJson(), data2.ToJson() };
    }
}
