/*
 * Holds one colour-guide item: its content rectangle, its depth, a list of ColorGuidePartInfo
 * parts and style values for those parts. While IsPartColorGuideUseGlobalStyle is true, each style
 * getter returns the parent's shared StyleData value; otherwise it returns its own field. Setting
 * any style property first switches the item to its own style, which seeds the fields from the
 * shared values. Changes are reported through three delegates, for data, depth and style, and only
 * when a value actually changes. InitWithXml and WriteToXML read and write the same ColorGuide
 * element layout.
 */
using System.Collections.Generic;
using System.Xml;
using LitJson;
using System;
using UnityEngine;


public class Ins_ColorGuideItemData : Ins_IContentItemData {
	/// <summary>
	/// Parameterless callback type used by all three change notifications below.
	/// </summary>
	public delegate void VoidDelegate ();

	/// <summary>
	/// Raised by NotifyDataChanged from the ContentRect setter; InitWithXml, the copy constructor
	/// and Clone assign m_ContentRect directly and raise nothing.
	/// </summary>
	public VoidDelegate onDataChanged;
	/// <summary>
	/// Raised when Depth takes a new value; InitWithXml sets depth through the property, while
	/// Clone writes the field and raises nothing.
	/// </summary>
	public VoidDelegate onComponentDepthChanged;
	/// <summary>
	/// Raised by every style setter after a real change, and by the IsPartColorGuideUseGlobalStyle
	/// setter whenever the flag flips in either direction.
	/// </summary>
	public VoidDelegate onStyleChanged;

    private Rect m_ContentRect = new Rect();
    /// <summary>
    /// An item from the parameterless constructor starts at -50; Clone gives its copy this value
    /// plus one, so -50 becomes -49.
    /// </summary>
    private int m_Depth = -50; //组件深度
    /// <summary>
    /// While this is true, the style getters ignore the fields below and read the parent's
    /// StyleData, so those fields only take effect once it is false.
    /// </summary>
    private bool m_IsPartColorGuideUseGlobalStyle = true;	//是否使用全局配色
    private bool m_isPartColorGuideUseBackground = true;	//组件配色是否有背景色
    private bool m_PartColorGuideUseBorder = true;	//组件配色是否有边框
    private Color m_PartColorGuideBgColor;		//组件配色背景色
    private int m_PartColorGuideBorderThickness;	//组件配色边框宽度
    private Color m_PartColorGuideBorderColor;	//组件配色边框颜色
    private int m_PartColorGuideBorderRadius;	//组件配色边框弧度    
    private bool m_IsShowColorName = true;  // 是否显示颜色名称    
    private int m_PartColorGuideFontSize;	//组件配色字号
    private Color m_PartColorGuideFontColor;	//组件配色字色
    private string m_PartColorGuideFontFamily;     //组件配色字体类型
    private FontStyle m_PartColorGuideFontStyle;	//组件配色字体样式    
    /// <summary>
    /// Saved as one four-value attribute; InitWithXml also accepts a Horizontal/Vertical pair
    /// instead, where Horizontal fills x and y and Vertical fills z and w.
    /// </summary>
    private Vector4 m_PartColorGuidePaddingInMili; //组件配色样式 内边距
    /// <summary>
    /// x is the horizontal and y the vertical spacing, stored in the AssemblyMargin element's
    /// Horizontal and Vertical attributes.
    /// </summary>
    private Vector2 m_PartColorGuideAssemblyMarginInMili;   //组件配色样式 色块直接间距

    /// <summary>
    /// Parts in saved order; InitWithXml appends to this list without clearing it, and the
    /// list-taking constructor stores the caller's list itself rather than a copy.
    /// </summary>
    private List<ColorGuidePartInfo> m_infoList = new List<ColorGuidePartInfo>();

    /// <summary>
    /// Must be set before a style getter runs in global mode, before PaddingUnit is used, and
    /// before either Revert or Update method is called, since all of them reach StyleData through
    /// ParentInsData.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get ; set ; }
    /// <summary>
    /// Returns null when no slot is attached, so any member that then reads ParentInsData.StyleData
    /// throws a NullReferenceException.
    /// </summary>
    public Ins_InsData ParentInsData {
        get{
            if (ParentSlotItemData == null)
            {
                return null;
            }
            return ParentSlotItemData.ParentInsData;
        }
    }
    /// <summary>
    /// Assigning the current value does nothing; a new value is stored before
    /// onComponentDepthChanged fires, so handlers already read the new depth.
    /// </summary>
    public int Depth {
        get { return m_Depth; }
        set {
            if (m_Depth == value){
                return;
            }
            m_Depth = value;
            NotifyComponenetDepthChanged ();
        }
    }
    /// <summary>
    /// Compared with Rect equality; only a different rectangle is stored and raises onDataChanged.
    /// </summary>
    public Rect ContentRect {
        get{
            return m_ContentRect;
        }
        set{
            if (m_ContentRect == value){
                return;
            }
            m_ContentRect = value;
            NotifyDataChanged();
        }
    }
    /// <summary>
    /// Returns the live list, so callers that add or remove parts change this item directly and
    /// raise no notification.
    /// </summary>
    public List<ColorGuidePartInfo> InfoList {
        get { return m_infoList; }
    }
    /// <summary>
    /// The null check lets the item run with no subscriber attached; the two methods below follow
    /// the same pattern.
    /// </summary>
    public void NotifyDataChanged () {
        if (onDataChanged != null) {
            onDataChanged ();
        }
    }
    public void NotifyComponenetDepthChanged () {
        if (onComponentDepthChanged != null) {
            onComponentDepthChanged ();
        }
    }
    public void NotifyStyleChanged () {
        if (onStyleChanged != null) {
            onStyleChanged ();
        }
    }
    // Style Attributes
    public Ins_StyleHelper.LengthUnitT PaddingUnit {
        // Not stored per item: both get and set go straight to the parent's StyleData, so setting
        // it changes the unit for every item that reads that parent's style.
        get {
            return ParentInsData.StyleData.PaddingUnit;
        }
        set {
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }
    /// <summary>
    /// Keeps the given list by reference; every style field starts at its default with global style
    /// on.
    /// </summary>
    public Ins_ColorGuideItemData (List<ColorGuidePartInfo> infoList)
    {
        m_infoList = infoList;
    }
    /// <summary>
    /// Used by the XML constructor and by Clone; leaves an empty part list, depth -50 and global
    /// style on.
    /// </summary>
    public Ins_ColorGuideItemData () {

    }
    /// <summary>
    /// Copies every field except ParentSlotItemData and the delegates, so the copy has no parent
    /// until one is assigned. The part list is new but holds the same elements, so adding or
    /// removing parts on one item does not affect the other.
    /// </summary>
    public Ins_ColorGuideItemData (Ins_ColorGuideItemData original) {
		m_ContentRect 						= original.ContentRect;
		Depth								= original.Depth;
		m_IsPartColorGuideUseGlobalStyle	= original.m_IsPartColorGuideUseGlobalStyle;
		m_isPartColorGuideUseBackground		= original.m_isPartColorGuideUseBackground;
		m_PartColorGuideUseBorder			= original.m_PartColorGuideUseBorder;
		m_PartColorGuideBgColor				= original.m_PartColorGuideBgColor;
		m_PartColorGuideBorderThickness		= original.m_PartColorGuideBorderThickness;
		m_PartColorGuideBorderColor			= original.m_PartColorGuideBorderColor;
		m_PartColorGuideBorderRadius		= original.m_PartColorGuideBorderRadius;
        m_IsShowColorName                   = original.m_IsShowColorName;
        m_PartColorGuideFontSize			= original.m_PartColorGuideFontSize;
        m_PartColorGuideFontColor			= original.m_PartColorGuideFontColor;
        m_PartColorGuideFontFamily          = original.m_PartColorGuideFontFamily;
        m_PartColorGuideFontStyle			= original.m_PartColorGuideFontStyle;
        m_PartColorGuidePaddingInMili       = original.m_PartColorGuidePaddingInMili;
        m_PartColorGuideAssemblyMarginInMili    = original.m_PartColorGuideAssemblyMarginInMili;
        m_infoList = new List<ColorGuidePartInfo>(original.m_infoList);
    }
	/// <summary>
	/// Builds the item from a ColorGuide element as WriteToXML writes it; ParentSlotItemData is not
	/// set here.
	/// </summary>
	public Ins_ColorGuideItemData (Ins_InsData insData, XmlElement xmlElement) : this()
    {
        InitWithXml(insData, xmlElement);
    }

    public bool IsPartColorGuideUseGlobalStyle {
		get{
            return m_IsPartColorGuideUseGlobalStyle;
        }
        set{
            if (m_IsPartColorGuideUseGlobalStyle == value) {
                return;
            }
            // The field is stored as false before the shared values are copied in, and the order
            // matters: each setter that RevertToGlobal_PartColorGuide calls sets this flag to
            // false again and returns early only because it already holds false. The copy keeps
            // the item looking the same right after the switch.
            m_IsPartColorGuideUseGlobalStyle = value;
            if (m_IsPartColorGuideUseGlobalStyle == false) {
                RevertToGlobal_PartColorGuide(setUseGlobal:false);
            }
            // Fires in both directions, so turning global style back on also raises onStyleChanged
            // even though no local field changed.
            NotifyStyleChanged();
        }
    }
    public bool IsPartColorGuideUseBackground
    {
        get
        {
            // Reads the shared value while global; if StyleData says false, this returns false
            // whatever m_isPartColorGuideUseBackground holds.
            if (IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsPartColorGuideUseBgColor;
            return m_isPartColorGuideUseBackground;
        }
        set
        {
            // Any assignment first leaves global mode, which copies every shared value into the
            // local fields; the given value is then stored over the copied one. If it equals the
            // copied value, only the notification from the flag change fires.
            IsPartColorGuideUseGlobalStyle = false;
            if (m_isPartColorGuideUseBackground == value) return;
            m_isPartColorGuideUseBackground = value;
            NotifyStyleChanged();
        }
    }
    public bool IsPartColorGuideUseBorder
    {
        get
        {
            if (IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsPartColorGuideUseBorder;
            return m_PartColorGuideUseBorder;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideUseBorder == value) return;
            m_PartColorGuideUseBorder = value;
            NotifyStyleChanged();
        }
    }
    public Color PartColorGuideBgColor
    {
        get
        {
            // Tests the field rather than the property, which gives the same result because that
            // property returns the field.
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBgColor;
            return m_PartColorGuideBgColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBgColor == value) return;
            m_PartColorGuideBgColor = value;
            NotifyStyleChanged();
        }
    }
    public int PartColorGuideBorderThickness
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderThickness;
            return m_PartColorGuideBorderThickness;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderThickness == value) return;
            m_PartColorGuideBorderThickness = value;
            NotifyStyleChanged();
        }
    }
    public Color PartColorGuideBorderColor
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderColor;
            return m_PartColorGuideBorderColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderColor == value) return;
            m_PartColorGuideBorderColor = value;
            NotifyStyleChanged();
        }
    }
    public int PartColorGuideBorderRadius
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderRadius;
            return m_PartColorGuideBorderRadius;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderRadius == value) return;
            m_PartColorGuideBorderRadius = value;
            NotifyStyleChanged();
        }
    }
    public bool IsShowColorName
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsVisiblePartColorGuideColorName;
            return m_IsShowColorName;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_IsShowColorName == value) return;
            m_IsShowColorName = value;

            // Only itemSize is zeroed here, whereas the font setters also zero labelSize.
            OnChangeItemSize();

            NotifyStyleChanged();
        }
    }
    /// <summary>
    /// Sets itemSize to Vector2.zero for each part, the same value InitWithXml stores for parts
    /// saved without size columns.
    /// </summary>
    public void OnChangeItemSize () {
        for (int i = 0; i < m_infoList.Count; i++) {
            ColorGuidePartInfo info = m_infoList[i];
            info.itemSize = Vector2.zero;
        }
    }
    /// <summary>
    /// Zeroes both labelSize and itemSize for each part; the font size, family and style setters
    /// call it, but the font colour setter does not.
    /// </summary>
    public void OnChangeFontSize () {
        for (int i = 0; i < m_infoList.Count; i++) {
            ColorGuidePartInfo info = m_infoList[i];
            info.labelSize = Vector2.zero;
            info.itemSize = Vector2.zero;
        }
    }
    public int PartColorGuideFontSize
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontSize;
            return m_PartColorGuideFontSize;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontSize == value) return;
            m_PartColorGuideFontSize = value;

            // A new font size resets both part sizes before onStyleChanged fires, so handlers
            // already see zeroed sizes.
            OnChangeFontSize();

            NotifyStyleChanged();
        }
    }
    public Color PartColorGuideFontColor
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontColor;
            return m_PartColorGuideFontColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontColor == value) return;
            m_PartColorGuideFontColor = value;
            NotifyStyleChanged();
        }
    }
    public string PartColorGuideFontFamily
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontFamily;
            return m_PartColorGuideFontFamily;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontFamily == value) return;
            m_PartColorGuideFontFamily = value;
            OnChangeFontSize();

            NotifyStyleChanged();
        }
    }
    public FontStyle PartColorGuideFontStyle
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontStyle;
            return m_PartColorGuideFontStyle;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontStyle == value) return;
            m_PartColorGuideFontStyle = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }
    public Vector4 PartColorGuidePaddingInMili
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuidePaddingInMili;
            return m_PartColorGuidePaddingInMili;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuidePaddingInMili == value) return;
            m_PartColorGuidePaddingInMili = value;
            NotifyStyleChanged();
        }
    }

  	public Vector2 PartColorGuideAssemblyMarginInMili
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili;
            return m_PartColorGuideAssemblyMarginInMili;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideAssemblyMarginInMili == value) return;
            m_PartColorGuideAssemblyMarginInMili = value;
            NotifyStyleChanged();
        }
    }
    
    /// <summary>
    /// Fills this item from a ColorGuide element laid out as WriteToXML writes it. Depth, rect and
    /// parts are always read; style fields are read only when IsUseGlobalStyle parses to false.
    /// Absent or unparsable attributes keep the current value, except rect, part sizes and padding
    /// values, which go through float.Parse and throw on bad text. Style fields are assigned
    /// directly, so among these values only a depth change raises a notification.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        string str;
        
        str = xmlElement.GetAttribute("depth");
        int depth;
        if (int.TryParse(str, out depth)) {
            this.Depth = depth;
        }
        str = xmlElement.GetAttribute("rect");
        
        // An absent attribute reads as an empty string, which splits into one element and is
        // skipped; "10 20 300 40" gives x 10, y 20, width 300, height 40.
        string[] rectValues = str.Split(' ');
        if (rectValues.Length == 4) {
            
            m_ContentRect = new Rect(float.Parse(rectValues[0]), float.Parse(rectValues[1]), float.Parse(rectValues[2]), float.Parse(rectValues[3]));
            
        }

        str = xmlElement.GetAttribute("Parts");
        if (!string.IsNullOrEmpty(str)) {
            // Each part is one line; WriteToXML ends every line with a newline, so the empty piece
            // after the last one is skipped below.
            string[] lines = str.Split('\n');
            
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                // Fields are tab-separated: name, colour code and active flag, then optionally
                // item, texture and label sizes; a line with fewer than three fields throws on the
                // indexing below.
                string[] splitedLines = line.Split('\t');
                int colorCode = 0;
                // A bad code leaves 0 and a bad flag leaves false; for example the line A, 7, True
                // with tabs between gives code 7, active true and all three sizes zero.
                int.TryParse(splitedLines[1], out colorCode);

                bool active;
                bool.TryParse(splitedLines[2], out active);

                Vector2 itemSize = Vector2.zero;
                Vector2 textureSize = Vector2.zero;
                Vector2 labelSize = Vector2.zero;
                // The sizes are read only when all six fields exist; each is an x y pair split on
                // a space, so "12 8" gives x 12 and y 8.
                if (splitedLines.Length >= 6) {
                    string[] splitedItemSize = splitedLines[3].Split(' ');
                    itemSize.x = float.Parse(splitedItemSize[0]);
                    itemSize.y = float.Parse(splitedItemSize[1]);

                    string[] splitedTextureSize = splitedLines[4].Split(' ');
                    textureSize.x = float.Parse(splitedTextureSize[0]);
                    textureSize.y = float.Parse(splitedTextureSize[1]);

                    string[] splitedlabelSize = splitedLines[5].Split(' ');
                    labelSize.x = float.Parse(splitedlabelSize[0]);
                    labelSize.y = float.Parse(splitedlabelSize[1]);
                }

                // Appended rather than replaced, so calling this on an item that already has parts
                // keeps the old ones and adds the new ones after them.
                m_infoList.Add(new ColorGuidePartInfo(splitedLines[0], colorCode, active,itemSize, textureSize, labelSize));
            }
        }

        // ===============================================================================================
        // Style
        str = xmlElement.GetAttribute("IsUseGlobalStyle");
        bool usingGlobalStyle;
        if (bool.TryParse(str, out usingGlobalStyle)) {
            // A missing or unparsable value keeps the current flag, true by default, and the style
            // children are then not read; usingGlobalStyle is reused below as a scratch bool for
            // the other flags.
            m_IsPartColorGuideUseGlobalStyle = usingGlobalStyle;
        }

        if (!m_IsPartColorGuideUseGlobalStyle) {
            // When local style is saved, the Colors, Label, Padding and AssemblyMargin children
            // must all exist; a missing one yields null from the as-cast, and the next
            // GetAttribute throws.
            XmlElement xmlColor = ((XmlNode)xmlElement).SelectSingleNode("Colors") as XmlElement;
            str = xmlColor.GetAttribute("IsUseBgColor");
            if (bool.TryParse(str, out usingGlobalStyle))
            {
                m_isPartColorGuideUseBackground = usingGlobalStyle;
            }
            // BgColor is read only when the background is on, matching WriteToXML, which writes it
            // only then; otherwise the field keeps its prior value.
            if (m_isPartColorGuideUseBackground)
            {
                str = xmlColor.GetAttribute("BgColor");
                Color colorParsed;
                if (MyColorUtil.TryParseStringToColor(str, out colorParsed))
                {
                    m_PartColorGuideBgColor = colorParsed;
                }
            }
            str = xmlColor.GetAttribute("IsUseBorder");
            if (bool.TryParse(str, out usingGlobalStyle))
            {
                m_PartColorGuideUseBorder = usingGlobalStyle;
            }
            // The border colour, thickness and radius are read only when the border is on, as
            // WriteToXML writes them only in that case.
            if (m_PartColorGuideUseBorder)
            {
                str = xmlColor.GetAttribute("BorderColor");
                Color colorParsed;
                if (MyColorUtil.TryParseStringToColor(str, out colorParsed))
                {
                    m_PartColorGuideBorderColor = colorParsed;
                }

                str = xmlColor.GetAttribute("BorderThickness");
                int intValue;
                if (int.TryParse(str, out intValue))
                {
                    m_PartColorGuideBorderThickness = intValue;
                }

                str = xmlColor.GetAttribute("BorderRadius");
                if (int.TryParse(str, out intValue))
                {
                    m_PartColorGuideBorderRadius = intValue;
                }

            }
            XmlElement xmlLabel = ((XmlNode)xmlElement).SelectSingleNode("Label") as XmlElement;
            str = xmlLabel.GetAttribute("IsVisible");
            if (bool.TryParse(str, out usingGlobalStyle))
            {
                m_IsShowColorName = usingGlobalStyle;
            }

            str = xmlLabel.GetAttribute("FontFamily");
            if (!string.IsNullOrEmpty(str))
            {
                m_PartColorGuideFontFamily = str;
            }
            str = xmlLabel.GetAttribute("FontStyle");
         
            // Enum.Parse throws on an empty or unknown name; the empty catch then keeps the
            // current font style.
            try
            {
                m_PartColorGuideFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), str);
            }
            catch{}
            str = xmlLabel.GetAttribute("FontSize");
            {
                int intParsed;
                if (int.TryParse(str, out intParsed))
                {
                    m_PartColorGuideFontSize = intParsed;
                }
            }
            str = xmlLabel.GetAttribute("FontColor");
            {
                Color colorParsed;
                if (MyColorUtil.TryParseStringToColor(str, out colorParsed))
                {
                    m_PartColorGuideFontColor = colorParsed;
                }
            }
            XmlElement xmlPadding = ((XmlNode)xmlElement).SelectSingleNode("Padding") as XmlElement;
            str = xmlPadding.GetAttribute("LRBT");
            // LRBT holds four space-separated floats stored in x, y, z, w order; with any other
            // count the padding is left unchanged.
            if (!string.IsNullOrEmpty(str))
            {
                string[] arrayLRBT = str.Split(' ');
                if (arrayLRBT.Length == 4)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        m_PartColorGuidePaddingInMili[j] = float.Parse(arrayLRBT[j]);
                    }
                }

            }
            else
            {
                // Without LRBT, Horizontal sets x and y and Vertical sets z and w; Horizontal 2
                // and Vertical 3 give (2, 2, 3, 3).
                str = xmlPadding.GetAttribute("Horizontal");
                float floatParsed;
                if (float.TryParse(str, out floatParsed))
                {
                    m_PartColorGuidePaddingInMili.x = m_PartColorGuidePaddingInMili.y = floatParsed;
                }
                str = xmlPadding.GetAttribute("Vertical");
                if (float.TryParse(str, out floatParsed))
                {
                    m_PartColorGuidePaddingInMili.z = m_PartColorGuidePaddingInMili.w = floatParsed;
                }
            }
            
            XmlElement xmlMargin = ((XmlNode)xmlElement).SelectSingleNode("AssemblyMargin") as XmlElement;
            str = xmlMargin.GetAttribute("Horizontal");
            {
                float floatParsed;
                if (float.TryParse(str, out floatParsed))
                {
                    m_PartColorGuideAssemblyMarginInMili.x = floatParsed;
                }
            }
            str = xmlMargin.GetAttribute("Vertical");
            {
                float floatParsed;
                if (float.TryParse(str, out floatParsed))
                {
                    m_PartColorGuideAssemblyMarginInMili.y = floatParsed;
                }
            }
            
        }
    }
    
    /// <summary>
    /// Appends one ColorGuide element under parentNode. Depth, rect, parts and the global flag are
    /// always written; the style children are added only when the item uses its own style, which is
    /// the case InitWithXml reads them in.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement colorIDNode = xmlDoc.CreateElement("ColorGuide");
        parentNode.AppendChild(colorIDNode);
        colorIDNode.SetAttribute("depth", Depth.ToString());
        // The rect values are joined with spaces in the current culture's number format, and
        // InitWithXml reads them back with float.Parse in the current culture.
        colorIDNode.SetAttribute("rect", string.Format("{0} {1} {2} {3}", ContentRect.x, ContentRect.y, ContentRect.width, ContentRect.height));
        string str = string.Empty;
        foreach (ColorGuidePartInfo info in m_infoList) {
            // Each part becomes six tab-separated fields and a newline, the full form InitWithXml
            // reads; the flag is written as True or False, which bool.TryParse accepts.
            str += info.partName
                + "\t" + info.colorCode.ToString()
                + "\t" + info.isForCurrentPage.ToString()
                + "\t" + Ins_StyleHelper.StringFormatter.Vector2(info.itemSize)
                + "\t" + Ins_StyleHelper.StringFormatter.Vector2(info.textureSize)
                + "\t" + Ins_StyleHelper.StringFormatter.Vector2(info.labelSize)
                + "\n";
        }
        colorIDNode.SetAttribute("Parts", str);
        
        // ===============================================================================================
        // Style
        colorIDNode.SetAttribute("IsUseGlobalStyle", IsPartColorGuideUseGlobalStyle.ToString());
        
        // Since the flag is false inside this block, every property read below returns the local
        // field and not the shared value.
        if (!m_IsPartColorGuideUseGlobalStyle)
        {
            XmlElement colorNode = xmlDoc.CreateElement("Colors");
            colorIDNode.AppendChild(colorNode);

            colorNode.SetAttribute("IsUseBgColor", IsPartColorGuideUseBackground.ToString());
            // BgColor and the border values are skipped when they are off, so a reload keeps
            // whatever those fields held before.
            if (IsPartColorGuideUseBackground)
            {
                colorNode.SetAttribute("BgColor", MyColorUtil.ColorToString(PartColorGuideBgColor));
            }
            colorNode.SetAttribute("IsUseBorder", IsPartColorGuideUseBorder.ToString());
            if (IsPartColorGuideUseBorder)
            {
                colorNode.SetAttribute("BorderColor", MyColorUtil.ColorToString(PartColorGuideBorderColor));
                colorNode.SetAttribute("BorderThickness", PartColorGuideBorderThickness.ToString());
                colorNode.SetAttribute("BorderRadius", PartColorGuideBorderRadius.ToString());
            }
            XmlElement ele = xmlDoc.CreateElement("Label");
            colorIDNode.AppendChild(ele);
            ele.SetAttribute("IsVisible", IsShowColorName.ToString());
            ele.SetAttribute("FontSize", PartColorGuideFontSize.ToString());
            ele.SetAttribute("FontColor", MyColorUtil.ColorToString(PartColorGuideFontColor));
            ele.SetAttribute("FontFamily", PartColorGuideFontFamily);
            ele.SetAttribute("FontStyle", PartColorGuideFontStyle.ToString());
            ele = xmlDoc.CreateElement("Padding");
            colorIDNode.AppendChild(ele);
            // Padding is always written as the single four-value attribute, so InitWithXml reaches
            // its Horizontal/Vertical branch only for elements that lack it.
            ele.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PartColorGuidePaddingInMili));

            ele = xmlDoc.CreateElement("AssemblyMargin");
            colorIDNode.AppendChild(ele);
            ele.SetAttribute("Horizontal", PartColorGuideAssemblyMarginInMili.x.ToString());
            ele.SetAttribute("Vertical", PartColorGuideAssemblyMarginInMili.y.ToString());
        }
    }
    /// <summary>
    /// Copies each shared style value into this item through its setter, and with setUseGlobal true
    /// ends by switching the item back to global style. If the item is global when called, the
    /// first setter turns the flag off, which runs this method again with false and copies
    /// everything once; the remaining setters then find equal values and return early. Each setter
    /// that changes a value raises onStyleChanged, so one call can fire it many times.
    /// </summary>
    public void RevertToGlobal_PartColorGuide(bool setUseGlobal = true)
    {
        
        IsPartColorGuideUseBackground = ParentInsData.StyleData.IsPartColorGuideUseBgColor;
        PartColorGuideBgColor = ParentInsData.StyleData.m_PartColorGuideBgColor;
        IsPartColorGuideUseBorder = ParentInsData.StyleData.IsPartColorGuideUseBorder;
        PartColorGuideBorderColor = ParentInsData.StyleData.m_PartColorGuideBorderColor;
        PartColorGuideBorderThickness = ParentInsData.StyleData.PartColorGuideBorderThickness;
        PartColorGuideBorderRadius = ParentInsData.StyleData.PartColorGuideBorderRadius;
		
        IsShowColorName = ParentInsData.StyleData.IsVisiblePartColorGuideColorName;
        PartColorGuideFontFamily = ParentInsData.StyleData.PartColorGuideFontFamily;
        PartColorGuideFontColor = ParentInsData.StyleData.PartColorGuideFontColor;
        PartColorGuideFontSize = ParentInsData.StyleData.PartColorGuideFontSize;
        PartColorGuideFontStyle = ParentInsData.StyleData.PartColorGuideFontStyle;
		
        PartColorGuidePaddingInMili = ParentInsData.StyleData.PartColorGuidePaddingInMili;
        PartColorGuideAssemblyMarginInMili = ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili;
        
		if (setUseGlobal)
        IsPartColorGuideUseGlobalStyle = true;
    }
    /// <summary>
    /// Writes this item's effective style into the shared StyleData, then by default switches the
    /// item to global style. While the item is global, its getters already return the shared
    /// values, so the call writes them back unchanged. Any item of this class under the same parent
    /// that is in global mode then reads the new values.
    /// </summary>
    public void UpdateGlobal_PartColorGuide(bool setUseGlobal = true)
    {
        ParentInsData.StyleData.IsPartColorGuideUseBgColor = IsPartColorGuideUseBackground;
        ParentInsData.StyleData.PartColorGuideBgColor = PartColorGuideBgColor;
        ParentInsData.StyleData.IsPartColorGuideUseBorder = IsPartColorGuideUseBorder;
        // Reads the local field rather than the getter, so the local border colour is written even
        // while the item is in global mode.
        ParentInsData.StyleData.PartColorGuideBorderColor = m_PartColorGuideBorderColor;
        ParentInsData.StyleData.PartColorGuideBorderThickness = PartColorGuideBorderThickness;
        ParentInsData.StyleData.PartColorGuideBorderRadius = PartColorGuideBorderRadius;
		
        ParentInsData.StyleData.IsVisiblePartColorGuideColorName = IsShowColorName;
        ParentInsData.StyleData.PartColorGuideFontFamily = PartColorGuideFontFamily;
        ParentInsData.StyleData.PartColorGuideFontColor = PartColorGuideFontColor;
        ParentInsData.StyleData.PartColorGuideFontSize = PartColorGuideFontSize;
        ParentInsData.StyleData.PartColorGuideFontStyle = PartColorGuideFontStyle;
		
        ParentInsData.StyleData.PartColorGuidePaddingInMili = PartColorGuidePaddingInMili;
        ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili = PartColorGuideAssemblyMarginInMili;
        
		if (setUseGlobal)
        IsPartColorGuideUseGlobalStyle = true;
    }
    /// <summary>
    /// Copies the same fields as the copy constructor but assigns them directly, so no notification
    /// fires, and gives the copy a depth one higher than this item's. The parent slot and delegates
    /// are not copied, and the new part list holds the same elements.
    /// </summary>
    public Ins_ColorGuideItemData Clone()
    {
        
        return new Ins_ColorGuideItemData(){
			m_IsPartColorGuideUseGlobalStyle = this.m_IsPartColorGuideUseGlobalStyle,
            m_ContentRect = this.m_ContentRect,	
            m_isPartColorGuideUseBackground = this.m_isPartColorGuideUseBackground,	
            m_PartColorGuideBgColor = this.m_PartColorGuideBgColor,	
            m_PartColorGuideUseBorder = this.m_PartColorGuideUseBorder,	
            m_PartColorGuideBorderThickness = this.m_PartColorGuideBorderThickness,	
            m_PartColorGuideBorderColor	= this.m_PartColorGuideBorderColor,
            m_PartColorGuideBorderRadius = this.m_PartColorGuideBorderRadius,
            m_IsShowColorName = this.m_IsShowColorName,
            
            m_PartColorGuideFontFamily	= this.m_PartColorGuideFontFamily,
            m_PartColorGuideFontColor	= this.m_PartColorGuideFontColor,
            m_PartColorGuideFontSize = this.m_PartColorGuideFontSize,
            m_PartColorGuideFontStyle = this.m_PartColorGuideFontStyle,
			
            m_PartColorGuidePaddingInMili = this.m_PartColorGuidePaddingInMili,
            m_PartColorGuideAssemblyMarginInMili = this.m_PartColorGuideAssemblyMarginInMili,
			
            m_infoList = new List<ColorGuidePartInfo>(this.m_infoList),
			
            m_Depth = this.m_Depth + 1,
            };
    }
}
