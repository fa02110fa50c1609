/*
 * Holds the state of one placed image: its rectangle, rotation, horizontal and vertical flips,
 * opacity, draw depth, image id and the image bytes. Property setters store a value only when it
 * differs and then fire one of three callbacks: depth changes, appearance changes, or new image
 * bytes. InitWithXml loads the state from an element's attributes and looks the bytes up in the
 * resource dictionary of the passed Ins_InsData. WriteToXML writes the same attribute names back,
 * and Clone makes a copy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System;


public class Ins_ImageItemData : Ins_IContentItemData {
    public delegate void VoidDelegate();
    /// <summary>
    /// Listeners fire only when the cached image bytes change; onComponentDepthChanged fires on
    /// Depth and onStyleChanged on rect, rotation, flips or opacity.
    /// </summary>
    public Ins_ImageItemData.VoidDelegate onDataChanged;
    public Ins_ImageItemData.VoidDelegate onComponentDepthChanged;
    public Ins_ImageItemData.VoidDelegate onStyleChanged;

    Rect m_ContentRect;
	float m_opacity = 1f;
	float m_Rotation;
    bool m_isFliped_H;
	bool m_isFliped_V;
    /// <summary>
    /// Starts at -6 until the depth attribute or the setter replaces it; Clone adds one to it.
    /// </summary>
    int m_Depth = -6;

    /// <summary>
    /// Restores only appearance; Depth, ImageId and the cached bytes stay, and the style callback
    /// fires even if nothing changed.
    /// </summary>
    public void Reset()
    {
        m_opacity = 1f;
        m_isFliped_H = m_isFliped_V = false;
        m_Rotation = 0f;
        m_ContentRect = new Rect();
        NotifyStyleChanged();
    }

    public Ins_SlotItemData ParentSlotItemData
    {
        get;
        set;
    }

    public int Depth
    {
        set
        {
            // Skipping equal values keeps listeners from firing on no-op writes; the setters below
            // follow the same exact-equality rule.
            if (m_Depth == value)
                return;

            m_Depth = value;
            NotifyComponenetDepthChanged();
        }
        get
        {
            return m_Depth;
        }
    }

    public void NotifyDataChanged()
    {
        if (onDataChanged != null)
            onDataChanged();
    }

    public void NotifyComponenetDepthChanged()
    {
        if (onComponentDepthChanged != null)
            onComponentDepthChanged();
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
            onStyleChanged();
    }

    public Rect ContentRect
    {
        get
        {
            return m_ContentRect;
        }
        set
        {
            if (m_ContentRect == value)
                return;

            m_ContentRect = value;
            NotifyStyleChanged();
        }
    }
    public float Rotation
    {
        get
        {
            return m_Rotation;
        }
        set
        {
            if (m_Rotation == value)
                return;

            m_Rotation = value;
            NotifyStyleChanged();
        }
    }
    public bool IsFliped_H
    {
        get
        {
            return m_isFliped_H;
        }
        set
        {
            if (m_isFliped_H == value)
                return;

            m_isFliped_H = value;
            NotifyStyleChanged();
        }
    }
    public bool IsFliped_V
    {
        get
        {
            return m_isFliped_V;
        }
        set
        {
            if (m_isFliped_V == value)
                return;

            m_isFliped_V = value;
            NotifyStyleChanged();
        }
    }
    public string ImageId
    {
        get;
        set;
    }
    public float Opacity
    {
        get
        {
            return m_opacity;
        }
        set
        {
            if (m_opacity == value)
                return;

            m_opacity = value;
            NotifyStyleChanged();
        }
    }

    byte[] m_cachedImageData;
    public byte[] CachedImageData
    {
        get
        {
            return m_cachedImageData;
        }
        set
        {
            // This is a reference comparison, so a different array with identical bytes still
            // notifies.
            if (m_cachedImageData == value) return;
            m_cachedImageData = value;
            NotifyDataChanged();
        }
    }

    public Ins_ImageItemData()
    {
        m_ContentRect = new Rect();
    }

    public Ins_ImageItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        InitWithXml(insData, xmlElement);
    }

    /// <summary>
    /// Rect, rotation, flips and opacity go straight to the backing fields, so they raise no style
    /// callback; only Depth and CachedImageData use setters and may notify. A missing or unparsable
    /// attribute leaves the current value.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        string strMatch = xmlElement.GetAttribute("depth");
        int iDepth;
        if (int.TryParse(strMatch, out iDepth))
        {
            Depth = iDepth;
        }

        strMatch = xmlElement.GetAttribute("rect");
        // The rect needs exactly four space-separated numbers, e.g. "10 20 100 50" gives x 10, y
        // 20, width 100, height 50. Any other count is ignored, and float.Parse throws on a
        // non-numeric part.
        string[] rectsValue = strMatch.Split(' ');
        if (rectsValue.Length == 4)
        {
            m_ContentRect = new Rect(float.Parse(rectsValue[0]), float.Parse(rectsValue[1]), float.Parse(rectsValue[2]), float.Parse(rectsValue[3]));
        }

        strMatch = xmlElement.GetAttribute("rotation");
        float tmpR;
        if (float.TryParse(strMatch, out tmpR))
        {
            m_Rotation = tmpR;
        }

        strMatch = xmlElement.GetAttribute("fliped_H");
        bool tmpB;
        if (bool.TryParse(strMatch, out tmpB))
        {
            m_isFliped_H = tmpB;
        }

        strMatch = xmlElement.GetAttribute("fliped_V");
        if (bool.TryParse(strMatch, out tmpB))
        {
            m_isFliped_V = tmpB;
        }

        strMatch = xmlElement.GetAttribute("rotation");
        if (float.TryParse(strMatch, out tmpR))
        {
            m_Rotation = tmpR;
        }

        strMatch = xmlElement.GetAttribute("opacity");
        if (float.TryParse(strMatch, out tmpR))
        {
            m_opacity = tmpR;
        }

        // ImageId is set even when the lookup fails; the cached bytes then keep their earlier
        // value.
        ImageId = xmlElement.GetAttribute("imagePath");
        byte[] imageData;
        if (insData.ImageResourceDic.TryGetValue(ImageId, out imageData))
        {
            CachedImageData = imageData;
        }
    }

	/// <summary>
	/// Attribute names match InitWithXml so the element reloads; numbers are turned to text with
	/// the current culture, as the parse calls read them.
	/// </summary>
	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode){
        //如果这张图片根本不存在, 就不要写到xml文档里了 
        if (CachedImageData == null)
            return;

        XmlElement xmlElemHeader = xmlDoc.CreateElement("Image");
        parentNode.AppendChild(xmlElemHeader);

        xmlElemHeader.SetAttribute("depth", Depth + "");
        xmlElemHeader.SetAttribute("rect", ContentRect.x + " " + ContentRect.y +" " + ContentRect.width + " " + ContentRect.height);
        xmlElemHeader.SetAttribute("rotation", Rotation + "");
        xmlElemHeader.SetAttribute("fliped_H", IsFliped_H + "");
        xmlElemHeader.SetAttribute("fliped_V", IsFliped_V + "");
        xmlElemHeader.SetAttribute("opacity", Opacity + "");
        xmlElemHeader.SetAttribute("imagePath", ImageId);
	}

	/// <summary>
	/// Fields are copied directly, so no callbacks fire. Listeners and ParentSlotItemData are not
	/// carried over, the byte array reference is shared, and depth goes one higher, e.g. 3 becomes
	/// 4.
	/// </summary>
	public Ins_ImageItemData Clone(){
		Ins_ImageItemData newData = new Ins_ImageItemData ();
		newData.ImageId = ImageId;
		newData.m_cachedImageData = m_cachedImageData;
		newData.m_ContentRect = m_ContentRect;
		newData.m_Rotation = m_Rotation;
		newData.m_isFliped_H = m_isFliped_H;
		newData.m_isFliped_V = m_isFliped_V;
		newData.m_opacity = m_opacity;
		newData.m_Depth = m_Depth + 1;

		return newData;
	}
}
