/*
 * Holds the content and formatting of one text item and reports changes through two delegates.
 * Each public setter ignores an unchanged value, stores a new one and raises onDataChanged, except
 * Depth, which raises onComponentDepthChanged, and ContentRectWONotification, which raises
 * nothing. InitWithXml and WriteToXML read and write a Text element whose attributes mirror these
 * properties, Pivot turns the two alignments into a UIWidget pivot, and Clone copies every stored
 * field into a new item one depth step higher.
 */
using System;
using System.Globalization;
using Ins_StyleHelper;
using System.Xml;
using UnityEngine;


public class Ins_TextItemData : Ins_IContentItemData
{
    public const string NodeName = "Text";
    public delegate void VoidDelegate();
    /// <summary>
    /// Both callbacks are plain delegate fields invoked synchronously from the setters; a null
    /// field means no listener and is skipped.
    /// </summary>
    public VoidDelegate onDataChanged;
    public VoidDelegate onComponentDepthChanged;

    private string m_textVaule;
    private Rect m_ContentRect;
    private float m_rotation;
    private int m_fontSize;
    private Color m_fontColor;
    private string m_fontFamily;
    private FontStyle m_fontStyle;
    private int m_letterSpacing;
    private int m_lineHeight;
    private HorizontalAlignmentT m_horizontalAlignment;
    private VerticalAlignmentT m_verticalAlignment;

    /// <summary>
    /// Border defaults; InitWithXml sets thickness back to 2 and radius to 0 when those attributes
    /// are missing or unparsable.
    /// </summary>
    private Color m_borderColor = Color.black;
    private bool m_showBorder;
    private int m_borderThickness = 2;
    private int m_borderRadius;
    /// <summary>
    /// Default depth for a new item; a clone of a default item gets -39.
    /// </summary>
    private int m_Depth = -40;

    /// <summary>
    /// Defaults go through the setters, but no callback can be attached before the constructor
    /// finishes, so none fires here.
    /// </summary>
    public Ins_TextItemData()
    {
        m_ContentRect = new Rect();
        FontColor = Color.black;
        FontFamily = "Arial";
        FontStyle = FontStyle.Normal;

        FontSize = 14;
        TextValue = string.Empty;
        HorizontalAlignment = HorizontalAlignmentT.Left;
        VerticalAlignment = VerticalAlignmentT.Top;
    }

    /// <summary>
    /// Starts from the parameterless constructor's defaults, then overrides them with whatever
    /// attributes the element carries.
    /// </summary>
    public Ins_TextItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        InitWithXml(insData, xmlElement);
    }

    /// <summary>
    /// Not written to XML and not copied by Clone.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }

    #region notification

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

    #endregion
    #region interface

    public int Depth
    {
        get => m_Depth;
	    set
        {
            // Depth changes call onComponentDepthChanged, not onDataChanged.
            if (m_Depth == value)
                return;

            m_Depth = value;
            NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    ///     the frame of TextCell: x,y is anchored at the center, width,height define the size of cell
    /// </summary>
    public Rect ContentRectWONotification
    {
        get => m_ContentRect;
        set
        {
            // Unlike ContentRect, a new value here does not call onDataChanged.
            if (m_ContentRect == value)
                return;
            m_ContentRect = value;
        }
    }

    /// <summary>
    ///     the frame of TextCell: x,y is anchored at the center, width,height define the size of cell
    /// </summary>
    public Rect ContentRect
    {
        get => m_ContentRect;
        set
        {
            if (m_ContentRect == value)
                return;
            m_ContentRect = value;
            NotifyDataChanged();
        }
    }

    public float Rotation
    {
        get => m_rotation;
        set
        {
            if (m_rotation == value)
                return;
            m_rotation = value;
            NotifyDataChanged();
        }
    }

    public string FontFamily
    {
        get => m_fontFamily;
        set
        {
            if (m_fontFamily == value)
                return;
            m_fontFamily = value;
            NotifyDataChanged();
        }
    }

    public FontStyle FontStyle
    {
        get => m_fontStyle;
        set
        {
            if (m_fontStyle == value)
                return;
            m_fontStyle = value;
            NotifyDataChanged();
        }
    }

    public int FontSize
    {
        get => m_fontSize;
        set
        {
            if (m_fontSize == value)
                return;
            m_fontSize = value;
            NotifyDataChanged();
        }
    }

    public string TextValue
    {
        get => m_textVaule;
        set
        {
            // String equality compares contents, so assigning equal text from another string
            // raises no notification.
            if (m_textVaule == value)
                return;
            m_textVaule = value;
            NotifyDataChanged();
        }
    }

    public Color FontColor
    {
        get => m_fontColor;
        set
        {
            if (m_fontColor == value)
                return;
            m_fontColor = value;
            NotifyDataChanged();
        }
    }

    public int LetterSpacing
    {
        get => m_letterSpacing;
        set
        {
            if (m_letterSpacing == value)
                return;
            m_letterSpacing = value;
            NotifyDataChanged();
        }
    }

    public int LineHeight
    {
        get => m_lineHeight;
        set
        {
            if (m_lineHeight == value)
                return;
            m_lineHeight = value;
            NotifyDataChanged();
        }
    }

    public HorizontalAlignmentT HorizontalAlignment
    {
        get => m_horizontalAlignment;
        set
        {
            if (m_horizontalAlignment == value)
                return;
            m_horizontalAlignment = value;
            NotifyDataChanged();
        }
    }

    public VerticalAlignmentT VerticalAlignment
    {
        get => m_verticalAlignment;
        set
        {
            if (m_verticalAlignment == value)
                return;
            m_verticalAlignment = value;
            NotifyDataChanged();
        }
    }

    public Color BorderColor
    {
        get => m_borderColor;
        set
        {
            if (m_borderColor == value)
                return;
            m_borderColor = value;
            NotifyDataChanged();
        }
    }

    public bool ShowBorder
    {
        get => m_showBorder;
        set
        {
            if (m_showBorder == value)
                return;
            m_showBorder = value;
            NotifyDataChanged();
        }
    }

    public int BorderThickness
    {
        get => m_borderThickness;
        set
        {
            if (m_borderThickness == value)
                return;
            m_borderThickness = value;
            NotifyDataChanged();
        }
    }

    public int BorderRadius
    {
        get => m_borderRadius;
        set
        {
            if (m_borderRadius == value)
                return;
            m_borderRadius = value;
            NotifyDataChanged();
        }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Most fields are assigned directly, so loading raises onDataChanged only through the
    /// VerticalAlignment and HorizontalAlignment setters and onComponentDepthChanged through Depth,
    /// and only when a value differs.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        string s;
        string[] split;
        int temp;
        if (int.TryParse(xmlElement.GetAttribute("Depth"), out temp))
            Depth = temp;

        // The Rect attribute holds x, y, width and height separated by single spaces; any other
        // number of parts keeps the current rect.
        s = xmlElement.GetAttribute("Rect");
        split = s.Split(' ');
        if (split.Length == 4)
        {
            m_ContentRect = new Rect(StringFormatter.ParseFloat(split[0]), StringFormatter.ParseFloat(split[1]), StringFormatter.ParseFloat(split[2]), StringFormatter.ParseFloat(split[3]));
        }

        s = xmlElement.GetAttribute("Rotation");
        float rotationTemp;
        if (StringFormatter.TryParseFloat(s, out rotationTemp))
        {
            m_rotation = rotationTemp;
        }

        // Saves older than 2.0.1_40 by Ins_VersionChecker.Compare hold the text as is and are read
        // raw; later saves hold the escaped form WriteToXML produces and are unescaped, as is the
        // text when insData or its SaveVersion is null.
        if (insData != null && insData.SaveVersion != null && Ins_VersionChecker.Compare(insData.SaveVersion, "2.0.1_40") < 0)
        {
            m_textVaule = xmlElement.GetAttribute("TextValue");
        }
        else
        {
            m_textVaule = Uri.UnescapeDataString(xmlElement.GetAttribute("TextValue"));
        }

        m_fontFamily = xmlElement.GetAttribute("FontFamily");

        // An empty or unknown FontStyle attribute makes Enum.Parse throw; the empty catch keeps
        // the current style, Normal after construction.
        try
        {
            m_fontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), xmlElement.GetAttribute("FontStyle"));
        }
        catch
        {
        }

        if (int.TryParse(xmlElement.GetAttribute("FontSize"), out temp))
        {
            m_fontSize = temp;
        }

        s = xmlElement.GetAttribute("FontColor");
        split = s.Split(' ');
        // Colors are stored as three components, so alpha comes from the three-argument Color
        // constructor, which sets it to 1.
        if (split.Length == 3)
            m_fontColor = new Color(StringFormatter.ParseFloat(split[0]), StringFormatter.ParseFloat(split[1]), StringFormatter.ParseFloat(split[2]));

        if (int.TryParse(xmlElement.GetAttribute("LetterSpacing"), out temp))
        {
            m_letterSpacing = temp;
        }

        if (int.TryParse(xmlElement.GetAttribute("LineHeight"), out temp))
        {
            m_lineHeight = temp;
        }

        VerticalAlignment = (VerticalAlignmentT)Enum.Parse(typeof(VerticalAlignmentT), xmlElement.GetAttribute("VAlign"));
        HorizontalAlignment = (HorizontalAlignmentT)Enum.Parse(typeof(HorizontalAlignmentT), xmlElement.GetAttribute("HAlign"));
        s = xmlElement.GetAttribute("BorderColor");
        split = s.Split(' ');
        if (split.Length == 3)
            m_borderColor = new Color(StringFormatter.ParseFloat(split[0]), StringFormatter.ParseFloat(split[1]), StringFormatter.ParseFloat(split[2]));
        s = xmlElement.GetAttribute("ShowBorder");

		bool temp2;
		// A missing or unparsable ShowBorder keeps the current value, whereas thickness and radius
		// below fall back to fixed defaults.
		if (Boolean.TryParse(s, out temp2)) {
            m_showBorder = temp2;
        }
        if (Int32.TryParse(xmlElement.GetAttribute("BorderThickness"), out temp))
            m_borderThickness = temp;
        else
            m_borderThickness = 2;
        if (Int32.TryParse(xmlElement.GetAttribute("BorderRadius"), out temp))
            m_borderRadius = temp;
        else
            m_borderRadius = 0;
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement textCellXmlElement;
        textCellXmlElement = xmlDoc.CreateElement(Ins_TextItemData.NodeName);
        parentNode.AppendChild(textCellXmlElement);

        // Attribute names here must match those InitWithXml reads; colors omit alpha, which loads
        // as 1.
        textCellXmlElement.SetAttribute("Depth", Depth.ToString());

        // Floats are written with the invariant culture, and InitWithXml reads them with the
        // invariant culture first and the current culture after.
        textCellXmlElement.SetAttribute("Rect", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", ContentRect.x, ContentRect.y, ContentRect.width, ContentRect.height));
        textCellXmlElement.SetAttribute("Rotation", Rotation.ToString(CultureInfo.InvariantCulture));
        // Escaping matches the unescape InitWithXml applies to saves from 2.0.1_40 on; for example
        // a space is written as %20.
        textCellXmlElement.SetAttribute("TextValue", Uri.EscapeDataString(TextValue));
        textCellXmlElement.SetAttribute("FontFamily", FontFamily);
        textCellXmlElement.SetAttribute("FontStyle", FontStyle.ToString());
        textCellXmlElement.SetAttribute("FontSize", FontSize.ToString());
        textCellXmlElement.SetAttribute("FontColor", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", FontColor.r, FontColor.g, FontColor.b));
        textCellXmlElement.SetAttribute("LetterSpacing", LetterSpacing.ToString());
        textCellXmlElement.SetAttribute("LineHeight", LineHeight.ToString());
        textCellXmlElement.SetAttribute("HAlign", HorizontalAlignment.ToString());
        textCellXmlElement.SetAttribute("VAlign", VerticalAlignment.ToString());
        textCellXmlElement.SetAttribute("ShowBorder", ShowBorder.ToString());
        textCellXmlElement.SetAttribute("BorderColor", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", BorderColor.r, BorderColor.g, BorderColor.b));
        textCellXmlElement.SetAttribute("BorderThickness", BorderThickness.ToString());
        textCellXmlElement.SetAttribute("BorderRadius", BorderRadius.ToString());
    }
    #endregion

    /// <summary>
    /// Maps the three-by-three alignment grid to the matching pivot, e.g. Center vertical with
    /// Right horizontal gives Pivot.Right. Justify has no inner case, so it breaks out and ends at
    /// TopLeft, as does any unlisted vertical value.
    /// </summary>
    public UIWidget.Pivot Pivot()
    {
        switch (m_verticalAlignment)
        {
            case VerticalAlignmentT.Top:
            {
                switch (m_horizontalAlignment)
                {
                    case HorizontalAlignmentT.Left:
                        return UIWidget.Pivot.TopLeft;
                    case HorizontalAlignmentT.Center:
                        return UIWidget.Pivot.Top;
                    case HorizontalAlignmentT.Right:
                        return UIWidget.Pivot.TopRight;
                }
            }
            break;
            case VerticalAlignmentT.Center:
            {
                switch (m_horizontalAlignment)
                {
                    case HorizontalAlignmentT.Left:
                        return UIWidget.Pivot.Left;
                    case HorizontalAlignmentT.Center:
                        return UIWidget.Pivot.Center;
                    case HorizontalAlignmentT.Right:
                        return UIWidget.Pivot.Right;
                }
            }
            break;
            case VerticalAlignmentT.Bottom:
            {
                switch (m_horizontalAlignment)
                {
                    case HorizontalAlignmentT.Left:
                        return UIWidget.Pivot.BottomLeft;
                    case HorizontalAlignmentT.Center:
                        return UIWidget.Pivot.Bottom;
                    case HorizontalAlignmentT.Right:
                        return UIWidget.Pivot.BottomRight;
                }
            }
            break;
            default:
                break;
        }

        return UIWidget.Pivot.TopLeft;
    }

    /// <summary>
    /// The constructor's defaults are overwritten field by field without setters, so no callbacks
    /// fire; the delegates and ParentSlotItemData are not copied, and Depth is one above the
    /// source, e.g. 5 becomes 6.
    /// </summary>
    public Ins_TextItemData Clone()
    {
        var clonedItem = new Ins_TextItemData() {
            m_textVaule = m_textVaule,
            m_ContentRect = m_ContentRect,
            m_rotation = m_rotation,
            m_fontSize = m_fontSize,
            m_fontColor = m_fontColor,
            m_fontFamily = m_fontFamily,
            m_fontStyle = m_fontStyle,
            m_letterSpacing = m_letterSpacing,
            m_lineHeight = m_lineHeight,
            m_horizontalAlignment = m_horizontalAlignment,
            m_verticalAlignment = m_verticalAlignment,
            m_borderColor = m_borderColor,
            m_showBorder = m_showBorder,
            m_borderThickness = m_borderThickness,
            m_borderRadius = m_borderRadius,
            m_Depth = m_Depth + 1
        };

        return clonedItem;
    }

    #region enum

    public enum HorizontalAlignmentT
    {
        Left,
        Center,
        Right,
        Justify,
    }

    public enum VerticalAlignmentT
    {
        Top,
        Center,
        Bottom,
    }
    #endregion
}
