/*
 * Stores a custom page layout: an id, a name, a list of slot rectangles and a list of resize bars.
 * It loads from an XML element or from raw bytes whose root is CustomLayout, and writes the same
 * element form back under a given parent node. Load errors are caught and ignored, which leaves
 * whatever was read before the failure.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LitJson;
using UnityEngine;
using System;


public class Ins_CustomLayoutData
{
    public string id;
    public string name;
    /// <summary>
    /// Each constructor points slotRectList and rectRefs at one shared list, so adding to either
    /// one adds to both.
    /// </summary>
    public List<Vector4> slotRectList;
    public List<Ins_PageItemData_ResizeBar> resizeBars;
    public List<Vector4> rectRefs;
    /// <summary>
    /// The rectangle list passed in is stored as slotRectList and is kept by reference; rectRefs is
    /// the same list (each slot's left, right, bottom and top bar indices), resizeBars the bars.
    /// </summary>
    public Ins_CustomLayoutData(string id, string name, List<Vector4> rectRefs)
    {
        this.id = id;
        this.name = name;
        this.slotRectList = this.rectRefs = rectRefs;
        resizeBars = new List<Ins_PageItemData_ResizeBar>();
    }
    public Ins_CustomLayoutData(byte[] bytes){
        slotRectList = rectRefs = new List<Vector4>();
        resizeBars = new List<Ins_PageItemData_ResizeBar>();
        InitWithByteArray (bytes);
    }

    public Ins_CustomLayoutData(XmlElement xmlElement){
        slotRectList = rectRefs = new List<Vector4>();
        resizeBars = new List<Ins_PageItemData_ResizeBar>();
        InitWithXml (xmlElement);
    }
    public void InitWithXml(XmlElement xmlElement){
        try {
            id = xmlElement.GetAttribute ("Id");
            name = xmlElement.GetAttribute ("Name");
            // The bars as a page writes them: isVertical, refIndex1, refIndex2 and offset for each.
            string[] bars = xmlElement.GetAttribute ("ResizeBars").Split (' ');
            // Reads whole groups of four; the bound i < Length - 3 keeps i + 3 in range and drops
            // a trailing partial group. A missing attribute splits to one empty string and adds no
            // bar, while a bad value throws to the outer catch and skips every rect as well.
            for (int i = 0; i < bars.Length - 3; i += 4)
                resizeBars.Add (new Ins_PageItemData_ResizeBar (bool.Parse (bars [i]), int.Parse (bars [i + 1]), int.Parse (bars [i + 2]), float.Parse (bars [i + 3], System.Globalization.CultureInfo.InvariantCulture)));
            XmlNodeList rectNodes = xmlElement.SelectNodes ("Rects/Rect");
            for (int i = 0; i < rectNodes.Count; i++) {
                XmlElement rectNode = rectNodes.Item (i) as XmlElement;
                if (!string.IsNullOrEmpty (rectNode.InnerText)) {
                    string[] str = rectNode.InnerText.Split (' ');
                    try {
                        // Values are parsed as integers, matching what WriteToXML writes; text
                        // such as "1.5 0 2 3" fails, and the inner catch skips only that rect.
                        slotRectList.Add (new Vector4 ((float)int.Parse (str [0]), (float)int.Parse (str [1]), (float)int.Parse (str [2]), (float)int.Parse (str [3])));
                    } catch {
                    }

                }
                
            }
        } catch  {
            
        }
    }
    public void InitWithByteArray (byte[] bytes) {
        XmlDocument xmlDoc = new XmlDocument(); 
        // A null resolver stops XmlDocument from fetching external entities or DTDs that the bytes
        // refer to.
        xmlDoc.XmlResolver = null;
        using (MemoryStream ms = new MemoryStream (bytes)) {
            try {
                xmlDoc.Load(ms);

                XmlNodeList customLayoutNodes = xmlDoc.SelectNodes ("CustomLayout");
                // Only a root element named CustomLayout is read; otherwise, or if loading fails,
                // the lists stay empty and id and name stay null.
                if (customLayoutNodes.Count == 1) {
                    XmlElement customLayoutElement = customLayoutNodes.Item (0) as XmlElement;
                    InitWithXml (customLayoutElement);
                }    
                
            } catch {
           
            }
            
        }
    }
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement customLayoutNode = xmlDoc.CreateElement("CustomLayout");
        parentNode.AppendChild(customLayoutNode);
        customLayoutNode.SetAttribute ("Id", id);
        customLayoutNode.SetAttribute ("Name", name);
        List<string> bars = new List<string> ();
        foreach (Ins_PageItemData_ResizeBar bar in resizeBars)
            bars.Add (string.Format (System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} {3}", bar.isVertical, bar.refIndex1, bar.refIndex2, bar.offset));
        if (bars.Count > 0)
            customLayoutNode.SetAttribute ("ResizeBars", string.Join (" ", bars.ToArray ()));
        XmlElement rectsNode = xmlDoc.CreateElement ("Rects");
        customLayoutNode.AppendChild (rectsNode);
        for (int i = 0; i < slotRectList.Count; i++) {
            Vector4 vec = slotRectList [i];
            XmlElement rectNode = xmlDoc.CreateElement ("Rect");
            // Each component is truncated toward zero, so 12.7 is written as 12 and a fractional
            // rectangle loses its fraction when saved.
            string str = string.Format("{0} {1} {2} {3}", (int)vec.x, (int)vec.y, (int)vec.z, (int)vec.w);
            rectNode.InnerText = str;
            rectsNode.AppendChild (rectNode);
        }
    }
    
}
