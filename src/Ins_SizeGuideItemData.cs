/*
 * Holds one size-guide item: a list of parts with their color codes and texture sizes, a content
 * rectangle, a drawing depth, and a set of label, padding, margin, border and length-indicator
 * style values. Each style property reads either this item's own field or the shared value in
 * ParentInsData.StyleData, depending on IsPartSizeGuideUseGlobalStyle. Writing any style property
 * turns that flag off, which first copies the shared values into the own fields. Changes are
 * announced through three delegate fields: one for the rectangle, one for depth and one for style.
 * InitWithXml and WriteToXML read and write the same SizeGuide element layout, and
 * RevertToGlobal_PartSizeGuide and UpdateGlobal_PartSizeGuide copy style between the item and the
 * shared style data in either direction.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class Ins_SizeGuideItemData : Ins_IContentItemData
{
    /// <summary>
    /// ParentInsData, and through it the shared style data, is reached only through this. While
    /// IsPartSizeGuideUseGlobalStyle is true, every style getter and any style setter dereferences
    /// ParentInsData.StyleData, so this must be set and lead to a parent before those are used, or
    /// a NullReferenceException follows. Neither the copy constructor nor Clone carries it over.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public Ins_InsData ParentInsData
    {
        get
        {
            // Returns null rather than throwing when the item is not attached to a slot; the style
            // members still dereference the result without a check.
            if (ParentSlotItemData == null)
                return null;

            return ParentSlotItemData.ParentInsData;
        }
    }

    /// <summary>
    /// Handlers take no arguments, so a listener learns only which kind of change happened and must
    /// read the new values back from this object.
    /// </summary>
    public delegate void VoidDelegate();

    /// <summary>
    /// The three handlers are public fields, so several listeners can be chained with +=, and each
    /// Notify method checks for null before invoking. In this class onDataChanged is raised only by
    /// the ContentRect setter, onComponentDepthChanged only by the Depth setter, and onStyleChanged
    /// by the style setters and the global-style flag.
    /// </summary>
    public VoidDelegate onDataChanged;
    public VoidDelegate onComponentDepthChanged;
    public VoidDelegate onStyleChanged;

    #region data
    /// <summary>
    /// Starting depth for a new item. Clone places its copy at this value plus one, and InitWithXml
    /// replaces it when the depth attribute parses as an int.
    /// </summary>
    int m_Depth = -50;
    Rect m_ContentRect = new Rect();
    /// <summary>
    /// m_parts and m_textureSizeList are parallel: entry i of the size list belongs to part i.
    /// InitWithXml adds to both in step, and WriteToXML reads m_textureSizeList[i] for every part
    /// index, so the size list must be at least as long as the parts list when saving.
    /// </summary>
    List<LDrawPart> m_parts = new List<LDrawPart>();
    List<Vector2> m_textureSizeList = new List<Vector2>();
    #endregion

    #region 原信息板样式

    /// <summary>
    /// Defaults to true, so a fresh item shows the shared style until one of its style properties
    /// is written. The fields below hold this item's own values, and the getters return them only
    /// while this flag is false.
    /// </summary>
    bool m_IsPartSizeGuideUseGlobalStyle = true;
    bool m_isPartSizeGuideUseBackground = true;
    Color m_PartSizeGuideBgColor;
    bool m_PartSizeGuideUseBorder = true;
    int m_PartSizeGuideBorderThickness;
    Color m_PartSizeGuideBorderColor;
    int m_PartSizeGuideBorderRadius;
    /// <summary>
    /// Components x, y, z and w follow the order of the four values in the LRBT padding attribute.
    /// The older Horizontal attribute fills x and y, and Vertical fills z and w.
    /// </summary>
    Vector4 m_PartSizeGuidePaddingInMili = new Vector4();

    int m_PartSizeGuideFontSize;
    Color m_PartSizeGuideFontColor;
    string m_PartSizeGuideFontFamily;
    FontStyle m_PartSizeGuideFontStyle;

    Vector2 m_PartSizeGuideAssemblyMarginInMili = new Vector2();

    /// <summary>
    /// Unlike most flags here, this one starts false, and InitWithXml leaves it unchanged when the
    /// LengthIndicator element or its attribute is missing.
    /// </summary>
    bool m_isPartSizeGuideUseLengthIndicator;
    /// <summary>
    /// This flag and the length-border flag start true, so when a saved LengthIndicator element
    /// lacks their attributes, InitWithXml still goes on to read the matching color and thickness.
    /// </summary>
    bool m_isPartSizeGuideUseLengthBackground = true;
    Color m_PartSizeGuideLengthBgColor;
    bool m_PartSizeGuideUseLengthBorder = true;
    int m_PartSizeGuideLengthBorderThickness;
    Color m_PartSizeGuideLengthBorderColor;

    int m_PartSizeGuideLengthFontSize;
    Color m_PartSizeGuideLengthFontColor;
    string m_PartSizeGuideLengthFontFamily;
    FontStyle m_PartSizeGuideLengthFontStyle;
    #endregion

    #region Notify
    /// <summary>
    /// Each Notify method is called after the backing field already holds the new value, so a
    /// handler that reads the property sees the updated state.
    /// </summary>
    public void NotifyDataChanged()
    {
        if (null != onDataChanged)
        {
            onDataChanged();
        }
    }

    public void NotifyComponenetDepthChanged()
    {
        if (onComponentDepthChanged != null)
        {
            onComponentDepthChanged();
        }
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
        {
            onStyleChanged();
        }
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Only a real change stores the value and raises onComponentDepthChanged; assigning the
    /// current value does nothing. InitWithXml and the copy constructor also go through this
    /// setter, but a new object has no handlers attached at that point.
    /// </summary>
    public int Depth
    {
        get { return m_Depth; }
        set
        {
            if (m_Depth == value)
                return;

            m_Depth = value;
            NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    /// Has no field of its own. Both getter and setter work directly on the shared StyleData, so
    /// setting it changes the shared value rather than this item's, ignores
    /// IsPartSizeGuideUseGlobalStyle and raises no notification here. It also needs the parent
    /// chain to be set.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
        get { return this.ParentInsData.StyleData.PaddingUnit; }
        set
        {
            this.ParentInsData.StyleData.PaddingUnit = value;
        }
    }

    /// <summary>
    /// Rect equality gates both the store and the onDataChanged call. InitWithXml and both copy
    /// paths write m_ContentRect directly, so loading or copying a rectangle raises no event.
    /// </summary>
    public Rect ContentRect
    {
        get { return m_ContentRect; }
        set
        {
            if (m_ContentRect == value)
                return;

            m_ContentRect = value;
            NotifyDataChanged();
        }
    }

    /// <summary>
    /// Returns the live list, not a copy. Adding or removing parts through it raises no
    /// notification and must be mirrored in TextureSizeList to keep the two lists aligned.
    /// </summary>
    public List<LDrawPart> Parts
    {
        get
        {
            return m_parts;
        }
    }
    
    public List<Vector2> TextureSizeList
    {
        get
        {
            return m_textureSizeList;
        }
    }

    /// <summary>
    /// Turning the flag on copies nothing: the getters simply switch to the shared values, and the
    /// own fields keep whatever they held. Turning it off copies the shared values into the own
    /// fields, so the item looks the same until one of them is edited. Either change raises
    /// onStyleChanged once more at the end.
    /// </summary>
    public bool IsPartSizeGuideUseGlobalStyle
    {
        get
        {
            return m_IsPartSizeGuideUseGlobalStyle;
        }
        set
        {
            if (m_IsPartSizeGuideUseGlobalStyle == value)
                return;

            // The field must be false before RevertToGlobal_PartSizeGuide runs. That method
            // assigns through the style setters, and each of them sets this flag to false again.
            // With the field already false, those nested calls return at the equality check
            // instead of recursing back into the copy.
            m_IsPartSizeGuideUseGlobalStyle = value;

            if (!m_IsPartSizeGuideUseGlobalStyle)
            {
                // Passing false keeps the flag off after the copy. Every copied value that differs
                // from the old own value raises its own onStyleChanged, so one switch can notify
                // many times. Example: with a shared font size of 12 and an own field of 0, the
                // own field becomes 12 after the switch and the getter still returns 12.
                RevertToGlobal_PartSizeGuide(false);
            }

            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// Every style property below follows one pattern. The getter returns the shared StyleData
    /// value while the global flag is on, and the own field otherwise. The setter first turns the
    /// flag off, then stores and notifies only if the value differs from the own field.
    /// </summary>
    public bool IsPartSizeGuideUseBackground
    {
        get
        {
            if (this.IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.IsPartSizeGuideUseBgColor;
            }
            else
            {
                return m_isPartSizeGuideUseBackground;
            }
        }
        set
        {
            // The flag is written first so that, if it was on, the own fields are filled from the
            // shared style before the comparison below, and the check compares against what was
            // shown. Example: shared background on, own field false, caller sets true. The switch
            // copies true in, the comparison then finds no change, and no further notification
            // comes from this setter.
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_isPartSizeGuideUseBackground == value)
                return;

            m_isPartSizeGuideUseBackground = value;
            NotifyStyleChanged();
        }
    }

    public bool IsPartSizeGuideUseBorder
    {
        get
        {
            if (this.IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.IsPartSizeGuideUseBorder;
            }
            else
            {
                return m_PartSizeGuideUseBorder;
            }

        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideUseBorder == value)
                return;

            m_PartSizeGuideUseBorder = value;
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideBgColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideBgColor;
            }

            return m_PartSizeGuideBgColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideBgColor == value)
                return;

            m_PartSizeGuideBgColor = value;
            NotifyStyleChanged();
        }
    }

    public int PartSizeGuideBorderThickness
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideBorderThickness;
            }

            return m_PartSizeGuideBorderThickness;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideBorderThickness == value)
                return;

            m_PartSizeGuideBorderThickness = value;
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideBorderColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideBorderColor;
            }

            return m_PartSizeGuideBorderColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideBorderColor == value)
                return;

            m_PartSizeGuideBorderColor = value;
            NotifyStyleChanged();
        }
    }

    public int PartSizeGuideBorderRadius
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideBorderRadius;
            }

            return m_PartSizeGuideBorderRadius;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideBorderRadius == value)
                return;

            m_PartSizeGuideBorderRadius = value;
            NotifyStyleChanged();
        }
    }

    public int PartSizeGuideFontSize
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideFontSize;
            }

            return m_PartSizeGuideFontSize;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideFontSize == value)
                return;

            m_PartSizeGuideFontSize = value;

            // Font size, family and style change the measured size of the text, so each of these
            // setters clears the cached label size before notifying. The font color setters leave
            // the cache alone.
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideFontColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideFontColor;
            }

            return m_PartSizeGuideFontColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideFontColor == value)
                return;

            m_PartSizeGuideFontColor = value;
            NotifyStyleChanged();
        }
    }

    public string PartSizeGuideFontFamily
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideFontFamily;
            }

            return m_PartSizeGuideFontFamily;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            // String equality compares content here, so setting the same family name again does
            // nothing.
            if (m_PartSizeGuideFontFamily == value)
                return;

            m_PartSizeGuideFontFamily = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public FontStyle PartSizeGuideFontStyle
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideFontStyle;
            }

            return m_PartSizeGuideFontStyle;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideFontStyle == value)
                return;

            m_PartSizeGuideFontStyle = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// Vector4 is a struct, so the getter hands out a copy. Changing a component of the returned
    /// value does not reach the field; the whole vector must be assigned for the setter to store it
    /// and notify.
    /// </summary>
    public Vector4 PartSizeGuidePaddingInMili
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuidePaddingInMili;
            }

            return m_PartSizeGuidePaddingInMili;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuidePaddingInMili == value)
                return;

            m_PartSizeGuidePaddingInMili = value;
            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// As with padding, this returns a struct copy, so only assigning a whole Vector2 updates the
    /// margin and raises onStyleChanged.
    /// </summary>
    public Vector2 PartSizeGuideAssemblyMarginInMili
    {
        get
        {
            if (this.m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili;
            }

            return m_PartSizeGuideAssemblyMarginInMili;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideAssemblyMarginInMili == value)
                return;

            m_PartSizeGuideAssemblyMarginInMili = value;
            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// The length-indicator members mirror the label members above, with their own flag, colors,
    /// border and font. They follow the same global-or-own rule under the single
    /// IsPartSizeGuideUseGlobalStyle flag; there is no separate global switch for them.
    /// </summary>
    public bool IsPartSizeGuideUseLengthIndicator
    {
        get
        {
            if (this.IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator;
            }
            else
            {
                return m_isPartSizeGuideUseLengthIndicator;
            }
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_isPartSizeGuideUseLengthIndicator == value)
                return;

            m_isPartSizeGuideUseLengthIndicator = value;
            NotifyStyleChanged();
        }
    }

    public bool IsPartSizeGuideUseLengthBackground
    {
        get
        {
            if (this.IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor;
            }
            else
            {
                return m_isPartSizeGuideUseLengthBackground;
            }
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_isPartSizeGuideUseLengthBackground == value)
                return;

            m_isPartSizeGuideUseLengthBackground = value;
            NotifyStyleChanged();
        }
    }

    public bool IsPartSizeGuideUseLengthBorder
    {
        get
        {
            if (this.IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder;
            }
            else
            {
                return m_PartSizeGuideUseLengthBorder;
            }

        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideUseLengthBorder == value)
                return;

            m_PartSizeGuideUseLengthBorder = value;
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideLengthBgColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthBgColor;
            }

            return m_PartSizeGuideLengthBgColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideLengthBgColor == value)
                return;

            m_PartSizeGuideLengthBgColor = value;
            NotifyStyleChanged();
        }
    }

    public int PartSizeGuideLengthBorderThickness
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthBorderThickness;
            }

            return m_PartSizeGuideLengthBorderThickness;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;
            if (m_PartSizeGuideLengthBorderThickness == value)
                return;

            m_PartSizeGuideLengthBorderThickness = value;
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideLengthBorderColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthBorderColor;
            }

            return m_PartSizeGuideLengthBorderColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideLengthBorderColor == value)
                return;

            m_PartSizeGuideLengthBorderColor = value;
            NotifyStyleChanged();
        }
    }


    public int PartSizeGuideLengthFontSize
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthFontSize;
            }

            return m_PartSizeGuideLengthFontSize;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideLengthFontSize == value)
                return;

            m_PartSizeGuideLengthFontSize = value;
            // Like the main label font setters, this clears LabelSizeCached, so the one cache is
            // reset by font changes to either text.
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public Color PartSizeGuideLengthFontColor
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthFontColor;
            }

            return m_PartSizeGuideLengthFontColor;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideLengthFontColor == value)
                return;

            m_PartSizeGuideLengthFontColor = value;
            NotifyStyleChanged();
        }
    }

    public string PartSizeGuideLengthFontFamily
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthFontFamily;
            }

            return m_PartSizeGuideLengthFontFamily;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideLengthFontFamily == value)
                return;

            m_PartSizeGuideLengthFontFamily = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public FontStyle PartSizeGuideLengthFontStyle
    {
        get
        {
            if (m_IsPartSizeGuideUseGlobalStyle)
            {
                return this.ParentInsData.StyleData.PartSizeGuideLengthFontStyle;
            }

            return m_PartSizeGuideLengthFontStyle;
        }
        set
        {
            this.IsPartSizeGuideUseGlobalStyle = false;

            if (m_PartSizeGuideLengthFontStyle == value)
                return;

            m_PartSizeGuideLengthFontStyle = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    

    #endregion

    #region Construct & Clone
    /// <summary>
    /// Field initializers still run, so a default item has depth -50, an empty rect, empty part and
    /// size lists, and the global-style flag on.
    /// </summary>
    public Ins_SizeGuideItemData()
    {

    }

    /// <summary>
    /// Keeps the caller's list object itself, so later edits made through either reference are
    /// shared. TextureSizeList stays empty, so a size must be added for each part before WriteToXML
    /// is called.
    /// </summary>
    public Ins_SizeGuideItemData(List<LDrawPart> parts)
    {
        this.m_parts = parts;
    }

    /// <summary>
    /// Copies depth, rect, every style field and both lists, but not ParentSlotItemData, the
    /// delegates or the cached label size. Unlike Clone, the copy keeps the same depth.
    /// </summary>
    public Ins_SizeGuideItemData(Ins_SizeGuideItemData original)
    {          
        m_ContentRect = original.ContentRect;       
        Depth = original.Depth;

        // Own fields are copied directly rather than through the properties. This way the copy's
        // global flag and own values match the original exactly, without triggering
        // RevertToGlobal_PartSizeGuide or any notification.
        m_IsPartSizeGuideUseGlobalStyle = original.m_IsPartSizeGuideUseGlobalStyle;
        m_isPartSizeGuideUseBackground = original.m_isPartSizeGuideUseBackground;
        m_PartSizeGuideUseBorder = original.m_PartSizeGuideUseBorder;
        m_PartSizeGuideBgColor = original.m_PartSizeGuideBgColor;

        m_PartSizeGuideBorderThickness = original.m_PartSizeGuideBorderThickness;
        m_PartSizeGuideBorderColor = original.m_PartSizeGuideBorderColor;
        m_PartSizeGuideBorderRadius = original.m_PartSizeGuideBorderRadius;

        m_PartSizeGuideFontSize = original.m_PartSizeGuideFontSize;
        m_PartSizeGuideFontColor = original.m_PartSizeGuideFontColor;
        m_PartSizeGuideFontFamily = original.m_PartSizeGuideFontFamily;
        m_PartSizeGuideFontStyle = original.m_PartSizeGuideFontStyle;

        m_PartSizeGuidePaddingInMili = original.m_PartSizeGuidePaddingInMili;
        m_PartSizeGuideAssemblyMarginInMili = original.m_PartSizeGuideAssemblyMarginInMili;

        m_isPartSizeGuideUseLengthIndicator = original.m_isPartSizeGuideUseLengthIndicator;
        m_isPartSizeGuideUseLengthBackground = original.m_isPartSizeGuideUseLengthBackground;
        m_PartSizeGuideLengthBgColor = original.m_PartSizeGuideLengthBgColor;
        m_PartSizeGuideUseLengthBorder = original.m_PartSizeGuideUseLengthBorder;
        m_PartSizeGuideLengthBorderThickness = original.m_PartSizeGuideLengthBorderThickness;
        m_PartSizeGuideLengthBorderColor = original.m_PartSizeGuideLengthBorderColor;

        m_PartSizeGuideLengthFontFamily = original.m_PartSizeGuideLengthFontFamily;
        m_PartSizeGuideLengthFontColor = original.m_PartSizeGuideLengthFontColor;
        m_PartSizeGuideLengthFontSize = original.m_PartSizeGuideLengthFontSize;
        m_PartSizeGuideLengthFontStyle = original.m_PartSizeGuideLengthFontStyle;

        // New list objects, so adding or removing entries on one item leaves the other item's
        // lists unchanged.
        m_parts = new List<LDrawPart>(original.m_parts);
        m_textureSizeList = new List<Vector2>(original.m_textureSizeList);
    }
    #endregion


    /// <summary>
    /// Starts at Vector2.zero and is reset to it. OnChangeFontSize is the only place in this class
    /// that clears it, and the copy constructor and Clone leave the copy's cache at zero.
    /// </summary>
    Vector2 m_labelSizeCached = Vector2.zero;
    public Vector2 LabelSizeCached { get { return m_labelSizeCached; } set { m_labelSizeCached = value; } }
    /// <summary>
    /// Called by the font size, family and style setters of both the label and the length
    /// indicator. It only clears the cache and raises no event.
    /// </summary>
    public void OnChangeFontSize()
    {
        m_labelSizeCached = Vector2.zero;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the field defaults are in place before
    /// InitWithXml overwrites whatever the element provides.
    /// </summary>
    public Ins_SizeGuideItemData(Ins_InsData insData, System.Xml.XmlElement xmlElement)
        : this()
    {
        InitWithXml(insData, xmlElement);
    }

    /// <summary>
    /// Reads the layout written by WriteToXML. Attributes that are missing or do not parse leave
    /// the current field values, with some exceptions. Rect, padding and texture-size numbers use
    /// float.Parse and throw on bad text. The Colors, Label, Padding and AssemblyMargin children
    /// must exist when the global flag is off. Parts are appended rather than replaced, so calling
    /// this on an item that already has parts adds to them.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, System.Xml.XmlElement xmlElement)
    {
        string attrStr = xmlElement.GetAttribute("depth");
        int depth;
        // Assigned through the Depth setter, so a changed depth raises onComponentDepthChanged if
        // a handler is already attached.
        if (int.TryParse(attrStr, out depth))
        {
            this.Depth = depth;
        }

        attrStr = xmlElement.GetAttribute("rect");
        // Expects four space-separated numbers in x, y, width, height order, as WriteToXML formats
        // them. Any other piece count leaves the rect unchanged. The value is stored in the field
        // without raising onDataChanged. Example: "10 20 300 40" gives a rect at (10, 20) with
        // size 300 by 40.
        string[] subStrArray = attrStr.Split(' ');
        if (subStrArray.Length == 4)
        {
            m_ContentRect = new Rect(float.Parse(subStrArray[0]), float.Parse(subStrArray[1]), float.Parse(subStrArray[2]), float.Parse(subStrArray[3]));
        }

        attrStr = xmlElement.GetAttribute("Parts");
        Color parsedColor;
        float parsedFloat;
        bool parsedBool;
        int parsedInt;
        // The Parts attribute holds one line per part. Each line has tab-separated fields: name,
        // color code, and an optional texture size as two space-separated numbers. Example:
        // "partA\t4\t64 32" adds a part named partA with color code 4 and a texture size of (64,
        // 32).
        if(!string.IsNullOrEmpty(attrStr))
        {
            subStrArray = attrStr.Split('\n');
            foreach(string line in subStrArray)
            {
                // WriteToXML ends every line with a newline, so splitting leaves one empty
                // trailing piece, which this skips.
                if (string.IsNullOrEmpty(line))
                    continue;

                // Each non-empty line needs at least two tab-separated fields; a line with only a
                // name makes pieceInfos[1] throw. A color code that does not parse leaves the
                // part's ColorCode as the LDrawPart constructor set it.
                string[] pieceInfos = line.Split('\t');
                LDrawPart part = new LDrawPart(pieceInfos[0]);
                int colorCode = 0;
                if(int.TryParse(pieceInfos[1],out colorCode))
                {
                    part.ColorCode = colorCode;
                }
                m_parts.Add(part);

                // A size is added for every part, zero when the third field is absent, so
                // m_textureSizeList stays aligned with m_parts by index.
                Vector2 texSize = Vector2.zero;
                if(pieceInfos.Length >= 3)
                {
                    string[] texSizeStr = pieceInfos[2].Split(' ');
                    texSize =  new Vector2(float.Parse(texSizeStr[0]), float.Parse(texSizeStr[1]));
                }
                m_textureSizeList.Add(texSize);
            }
        }

        // bool.TryParse ignores case, so the True/False text written by WriteToXML reads back. A
        // missing attribute keeps the flag's current value, which is true on a fresh item.
        attrStr = xmlElement.GetAttribute("IsUseGlobalStyle");
        if (bool.TryParse(attrStr, out parsedBool))
        {
            this.m_IsPartSizeGuideUseGlobalStyle = parsedBool;
        }

        // The own style values are read only when the item does not use the global style. This
        // matches WriteToXML, which writes these children only in that case.
        if (!m_IsPartSizeGuideUseGlobalStyle)
        {
            // Colors, Label, Padding and AssemblyMargin are looked up without a null check, so an
            // element with IsUseGlobalStyle false must contain all four. Only LengthIndicator
            // below is optional.
            XmlElement sizeGuideColorsEle = xmlElement.SelectSingleNode("Colors") as XmlElement;

            
            attrStr = sizeGuideColorsEle.GetAttribute("IsUseBgColor");
            if (bool.TryParse(attrStr, out parsedBool))
            {
                m_isPartSizeGuideUseBackground = parsedBool;
            }
            // BgColor is read only when the background is on, mirroring WriteToXML, which omits it
            // otherwise. When the background is off, the own color keeps its previous value.
            if (m_isPartSizeGuideUseBackground)
            {
                attrStr = sizeGuideColorsEle.GetAttribute("BgColor");
                if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
                {
                    m_PartSizeGuideBgColor = parsedColor;
                }
            }

            attrStr = sizeGuideColorsEle.GetAttribute("IsUseBorder");
            if (bool.TryParse(attrStr, out parsedBool))
            {
                m_PartSizeGuideUseBorder = parsedBool;
            }
            // Border color, thickness and radius are read only when the border is on, for the same
            // reason as the background color.
            if (m_PartSizeGuideUseBorder)
            {
                attrStr = sizeGuideColorsEle.GetAttribute("BorderColor");
                if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
                {
                    m_PartSizeGuideBorderColor = parsedColor;
                }

                attrStr = sizeGuideColorsEle.GetAttribute("BorderThickness");
                if (int.TryParse(attrStr, out parsedInt))
                {
                    m_PartSizeGuideBorderThickness = parsedInt;
                }

                attrStr = sizeGuideColorsEle.GetAttribute("BorderRadius");
                if (int.TryParse(attrStr, out parsedInt))
                {
                    m_PartSizeGuideBorderRadius = parsedInt;
                }
            }

            XmlElement sizeGuideLabelEle = xmlElement.SelectSingleNode("Label") as XmlElement;

            attrStr = sizeGuideLabelEle.GetAttribute("FontFamily");
            if(!string.IsNullOrEmpty(attrStr))
            {
                m_PartSizeGuideFontFamily = attrStr;
            }
            attrStr = sizeGuideLabelEle.GetAttribute("FontStyle");
            // Enum.Parse throws on an empty or unknown name; the empty catch keeps the current
            // font style in that case.
            try
            {
                m_PartSizeGuideFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), attrStr);
            }
            catch
            {

            }
            attrStr = sizeGuideLabelEle.GetAttribute("FontSize");
            if(int.TryParse(attrStr,out parsedInt))
            {
                m_PartSizeGuideFontSize = parsedInt;
            }
            attrStr = sizeGuideLabelEle.GetAttribute("FontColor");
            if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
            {
                m_PartSizeGuideFontColor = parsedColor;
            }

            XmlElement sizeGuidePaddingEle = xmlElement.SelectSingleNode("Padding") as XmlElement;

            // The four values go to x, y, z and w in order. A count other than four leaves the
            // padding unchanged, and non-numeric text makes float.Parse throw.
            attrStr = sizeGuidePaddingEle.GetAttribute("LRBT");
            if(!string.IsNullOrEmpty(attrStr))
            {
                subStrArray = attrStr.Split(' ');
                if(subStrArray.Length == 4)
                {
                    this.m_PartSizeGuidePaddingInMili.x = float.Parse(subStrArray[0]);
                    this.m_PartSizeGuidePaddingInMili.y = float.Parse(subStrArray[1]);
                    this.m_PartSizeGuidePaddingInMili.z = float.Parse(subStrArray[2]);
                    this.m_PartSizeGuidePaddingInMili.w = float.Parse(subStrArray[3]);
                }
            }
            else
            {
                //兼容旧格式
                attrStr = sizeGuidePaddingEle.GetAttribute("Horizontal");
                // Each older value fills two components. Example: Horizontal 2 and Vertical 3 give
                // padding (2, 2, 3, 3).
                if (float.TryParse(attrStr, out parsedFloat))
                {
                    this.m_PartSizeGuidePaddingInMili.x = this.m_PartSizeGuidePaddingInMili.y = parsedFloat;
                }

                attrStr = sizeGuidePaddingEle.GetAttribute("Vertical");
                if (float.TryParse(attrStr, out parsedFloat))
                {
                    this.m_PartSizeGuidePaddingInMili.z = this.m_PartSizeGuidePaddingInMili.w = parsedFloat;
                }
            }
            

            XmlElement sizeGuideAssemblyMarginEle = xmlElement.SelectSingleNode("AssemblyMargin") as XmlElement;

            attrStr = sizeGuideAssemblyMarginEle.GetAttribute("Horizontal");
            if (float.TryParse(attrStr, out parsedFloat))
            {
                this.m_PartSizeGuideAssemblyMarginInMili.x = parsedFloat;
            }

            attrStr = sizeGuideAssemblyMarginEle.GetAttribute("Vertical");
            if (float.TryParse(attrStr, out parsedFloat))
            {
                this.m_PartSizeGuideAssemblyMarginInMili.y = parsedFloat;
            }

            // This is the only child checked for null. Without it, the own length-indicator fields
            // keep their previous values.
            XmlElement lengthIndicatorEle = xmlElement.SelectSingleNode("LengthIndicator") as XmlElement;

            if(lengthIndicatorEle !=null)
            {
                attrStr = lengthIndicatorEle.GetAttribute("IsUseLengthIndicator");
                if (bool.TryParse(attrStr, out parsedBool))
                {
                    m_isPartSizeGuideUseLengthIndicator = parsedBool;
                }

                attrStr = lengthIndicatorEle.GetAttribute("IsUseBgColor");
                if (bool.TryParse(attrStr, out parsedBool))
                {
                    m_isPartSizeGuideUseLengthBackground = parsedBool;
                }
                // When the saved indicator was off, WriteToXML wrote none of the attributes read
                // below. All of these reads then find nothing to apply, and the FontStyle parse
                // ends in its empty catch.
                if (m_isPartSizeGuideUseLengthBackground)
                {
                    attrStr = lengthIndicatorEle.GetAttribute("BgColor");
                    if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
                    {
                        m_PartSizeGuideLengthBgColor = parsedColor;
                    }
                }

                attrStr = lengthIndicatorEle.GetAttribute("IsUseBorder");
                if (bool.TryParse(attrStr, out parsedBool))
                {
                    m_PartSizeGuideUseLengthBorder = parsedBool;
                }
                if (m_PartSizeGuideUseLengthBorder)
                {
                    attrStr = lengthIndicatorEle.GetAttribute("BorderColor");
                    if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
                    {
                        m_PartSizeGuideLengthBorderColor = parsedColor;
                    }

                    attrStr = lengthIndicatorEle.GetAttribute("BorderThickness");
                    if (int.TryParse(attrStr, out parsedInt))
                    {
                        m_PartSizeGuideLengthBorderThickness = parsedInt;
                    }
                }

                attrStr = lengthIndicatorEle.GetAttribute("FontFamily");
                if (!string.IsNullOrEmpty(attrStr))
                {
                    m_PartSizeGuideLengthFontFamily = attrStr;
                }
                attrStr = lengthIndicatorEle.GetAttribute("FontStyle");
                try
                {
                    m_PartSizeGuideLengthFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), attrStr);
                }
                catch
                {

                }
                attrStr = lengthIndicatorEle.GetAttribute("FontSize");
                if (int.TryParse(attrStr, out parsedInt))
                {
                    m_PartSizeGuideLengthFontSize = parsedInt;
                }
                attrStr = lengthIndicatorEle.GetAttribute("FontColor");
                if (MyColorUtil.TryParseStringToColor(attrStr, out parsedColor))
                {
                    m_PartSizeGuideLengthFontColor = parsedColor;
                }

                
            }
        }
    }

    /// <summary>
    /// Appends a new SizeGuide element under parentNode and fills it in the layout that InitWithXml
    /// reads. The own style children are written only when the global flag is off. In that branch
    /// every property getter returns the own field, so the saved values are this item's rather than
    /// the shared ones.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement rootElement = xmlDoc.CreateElement("SizeGuide");
        parentNode.AppendChild(rootElement);

        rootElement.SetAttribute("depth", this.Depth.ToString());
        // The numbers are formatted with default ToString, and InitWithXml parses them back with
        // float.Parse; both follow the current culture.
        rootElement.SetAttribute("rect", string.Format("{0} {1} {2} {3}", this.ContentRect.x, this.ContentRect.y, this.ContentRect.width, this.ContentRect.height));

        // Builds one line per part: name, tab, color code, tab, size, newline.
        // m_textureSizeList[i] must exist for each part index, or this throws. Example: two parts
        // give two lines, with a trailing newline after the second.
        string partInfoStr = string.Empty;
        for(int i =0;i<m_parts.Count;++i)
        {
            LDrawPart part = m_parts[i];
            string size = Ins_StyleHelper.StringFormatter.Vector2(m_textureSizeList[i]);
            partInfoStr += part.PartName + "\t" + part.ColorCode.ToString() + "\t" + size + "\n";
        }

        rootElement.SetAttribute("Parts", partInfoStr);

        // Written on every save, even when true, so loading always restores the flag explicitly
        // instead of relying on the default.
        rootElement.SetAttribute("IsUseGlobalStyle", IsPartSizeGuideUseGlobalStyle.ToString());

        if (!this.m_IsPartSizeGuideUseGlobalStyle)
        {

            XmlElement colorsEle = xmlDoc.CreateElement("Colors");
            rootElement.AppendChild(colorsEle);
            

            colorsEle.SetAttribute("IsUseBgColor", IsPartSizeGuideUseBackground.ToString());
            // The background color and the border values are written only when enabled, and
            // InitWithXml applies the same conditions when reading.
            if (IsPartSizeGuideUseBackground)
            {
                colorsEle.SetAttribute("BgColor", MyColorUtil.ColorToString(PartSizeGuideBgColor));
            }

            colorsEle.SetAttribute("IsUseBorder", IsPartSizeGuideUseBorder.ToString());
            if (IsPartSizeGuideUseBorder)
            {
                colorsEle.SetAttribute("BorderColor", MyColorUtil.ColorToString(PartSizeGuideBorderColor));

                colorsEle.SetAttribute("BorderThickness", PartSizeGuideBorderThickness.ToString());
                colorsEle.SetAttribute("BorderRadius", PartSizeGuideBorderRadius.ToString());
            }

            XmlElement labelEle = xmlDoc.CreateElement("Label");
            rootElement.AppendChild(labelEle);
            labelEle.SetAttribute("FontSize", PartSizeGuideFontSize.ToString());
            labelEle.SetAttribute("FontColor", MyColorUtil.ColorToString(PartSizeGuideFontColor));
            labelEle.SetAttribute("FontFamily", PartSizeGuideFontFamily);
            labelEle.SetAttribute("FontStyle", PartSizeGuideFontStyle.ToString());

            XmlElement paddingEle = xmlDoc.CreateElement("Padding");
            rootElement.AppendChild(paddingEle);
            paddingEle.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(this.PartSizeGuidePaddingInMili));

            XmlElement partMarginEle = xmlDoc.CreateElement("AssemblyMargin");
            rootElement.AppendChild(partMarginEle);
            partMarginEle.SetAttribute("Horizontal", PartSizeGuideAssemblyMarginInMili.x.ToString());
            partMarginEle.SetAttribute("Vertical", PartSizeGuideAssemblyMarginInMili.y.ToString());

            // The LengthIndicator element is always written in this branch, but when the indicator
            // is off it carries only the IsUseLengthIndicator attribute.
            XmlElement lenIndicatorEle = xmlDoc.CreateElement("LengthIndicator");
            rootElement.AppendChild(lenIndicatorEle);
                        
            lenIndicatorEle.SetAttribute("IsUseLengthIndicator", IsPartSizeGuideUseLengthIndicator.ToString());
            if(IsPartSizeGuideUseLengthIndicator)
            {
                lenIndicatorEle.SetAttribute("IsUseBgColor", IsPartSizeGuideUseLengthBackground.ToString());
                if (IsPartSizeGuideUseLengthBackground)
                {
                    lenIndicatorEle.SetAttribute("BgColor", MyColorUtil.ColorToString(PartSizeGuideLengthBgColor));
                }

                lenIndicatorEle.SetAttribute("IsUseBorder", IsPartSizeGuideUseLengthBorder.ToString());
                if (IsPartSizeGuideUseLengthBorder)
                {
                    lenIndicatorEle.SetAttribute("BorderColor", MyColorUtil.ColorToString(PartSizeGuideLengthBorderColor));
                    lenIndicatorEle.SetAttribute("BorderThickness", PartSizeGuideLengthBorderThickness.ToString());                    
                }

                lenIndicatorEle.SetAttribute("FontSize", PartSizeGuideLengthFontSize.ToString());
                lenIndicatorEle.SetAttribute("FontColor", MyColorUtil.ColorToString(PartSizeGuideLengthFontColor));
                lenIndicatorEle.SetAttribute("FontFamily", PartSizeGuideLengthFontFamily);
                lenIndicatorEle.SetAttribute("FontStyle", PartSizeGuideLengthFontStyle.ToString());
            }
        }
    }


    /// <summary>
    /// Copies every shared style value into the own fields through the property setters. Each
    /// changed value raises onStyleChanged, and a changed font setting also clears the label cache.
    /// If the flag is on at the call, the first setter turns it off, and that nested switch
    /// performs the same copy before this method continues; the remaining assignments then find
    /// equal values. With setUseGlobal true, the default, the flag is turned on again at the end,
    /// leaving the own fields equal to the shared ones.
    /// </summary>
    public void RevertToGlobal_PartSizeGuide(bool setUseGlobal = true)
    {
        this.IsPartSizeGuideUseBackground = this.ParentInsData.StyleData.IsPartSizeGuideUseBgColor;
        this.PartSizeGuideBgColor = this.ParentInsData.StyleData.m_PartSizeGuideBgColor;
        this.IsPartSizeGuideUseBorder = this.ParentInsData.StyleData.IsPartSizeGuideUseBorder;
        this.PartSizeGuideBorderColor =  this.ParentInsData.StyleData.m_PartSizeGuideBorderColor;
        this.PartSizeGuideBorderThickness = this.ParentInsData.StyleData.PartSizeGuideBorderThickness;
        this.PartSizeGuideBorderRadius = this.ParentInsData.StyleData.PartSizeGuideBorderRadius;

        this.PartSizeGuideFontFamily = this.ParentInsData.StyleData.PartSizeGuideFontFamily;
        this.PartSizeGuideFontColor = this.ParentInsData.StyleData.PartSizeGuideFontColor;
        this.PartSizeGuideFontSize = this.ParentInsData.StyleData.PartSizeGuideFontSize;
        this.PartSizeGuideFontStyle = this.ParentInsData.StyleData.PartSizeGuideFontStyle;
        this.PartSizeGuidePaddingInMili = this.ParentInsData.StyleData.PartSizeGuidePaddingInMili;
        this.PartSizeGuideAssemblyMarginInMili = this.ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili;

        // The length-indicator flag and the length-background flag are copied here too, so they
        // match the shared values.
        this.IsPartSizeGuideUseLengthIndicator = this.ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator;
        this.IsPartSizeGuideUseLengthBackground = this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor;
        this.PartSizeGuideLengthBgColor = this.ParentInsData.StyleData.m_PartSizeGuideLengthBgColor;
        this.IsPartSizeGuideUseLengthBorder = this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder;
        this.PartSizeGuideLengthBorderColor = this.ParentInsData.StyleData.m_PartSizeGuideLengthBorderColor;
        this.PartSizeGuideLengthBorderThickness = this.ParentInsData.StyleData.PartSizeGuideLengthBorderThickness;
        this.PartSizeGuideLengthFontFamily = this.ParentInsData.StyleData.PartSizeGuideLengthFontFamily;
        this.PartSizeGuideLengthFontColor = this.ParentInsData.StyleData.PartSizeGuideLengthFontColor;
        this.PartSizeGuideLengthFontSize = this.ParentInsData.StyleData.PartSizeGuideLengthFontSize;
        this.PartSizeGuideLengthFontStyle = this.ParentInsData.StyleData.PartSizeGuideLengthFontStyle;

        // Passing false keeps the own values active. The global-flag setter calls this with false
        // after it has already cleared the flag.
        if (setUseGlobal)
        {
            this.IsPartSizeGuideUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// The reverse of RevertToGlobal_PartSizeGuide: it writes this item's current values into the
    /// shared StyleData, then by default switches the item back to the global style. The values are
    /// read through the getters, so if the flag is already on, each shared value is written back to
    /// itself.
    /// </summary>
    public void UpdateGlobal_PartSizeGuide(bool setUseGlobal = true)
    {
        this.ParentInsData.StyleData.IsPartSizeGuideUseBgColor = this.IsPartSizeGuideUseBackground;
        this.ParentInsData.StyleData.PartSizeGuideBgColor = this.PartSizeGuideBgColor;
        this.ParentInsData.StyleData.IsPartSizeGuideUseBorder = this.IsPartSizeGuideUseBorder;
        this.ParentInsData.StyleData.PartSizeGuideBorderColor = this.PartSizeGuideBorderColor;
        this.ParentInsData.StyleData.PartSizeGuideBorderThickness = this.PartSizeGuideBorderThickness;
        this.ParentInsData.StyleData.PartSizeGuideBorderRadius = this.PartSizeGuideBorderRadius;

        this.ParentInsData.StyleData.PartSizeGuideFontFamily = this.PartSizeGuideFontFamily;
        this.ParentInsData.StyleData.PartSizeGuideFontColor = this.PartSizeGuideFontColor;
        this.ParentInsData.StyleData.PartSizeGuideFontSize = this.PartSizeGuideFontSize;
        this.ParentInsData.StyleData.PartSizeGuideFontStyle = this.PartSizeGuideFontStyle;
        this.ParentInsData.StyleData.PartSizeGuidePaddingInMili = this.PartSizeGuidePaddingInMili;
        this.ParentInsData.StyleData.PartSizeGuideAssemblyMarginInMili = this.PartSizeGuideAssemblyMarginInMili;

        this.ParentInsData.StyleData.IsPartSizeGuideUseLengthIndicator = this.IsPartSizeGuideUseLengthIndicator;
        this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBgColor = this.IsPartSizeGuideUseLengthBackground;
        this.ParentInsData.StyleData.PartSizeGuideLengthBgColor = this.PartSizeGuideLengthBgColor;
        this.ParentInsData.StyleData.IsPartSizeGuideUseLengthBorder = this.IsPartSizeGuideUseLengthBorder;
        this.ParentInsData.StyleData.PartSizeGuideLengthBorderColor = this.PartSizeGuideLengthBorderColor;
        this.ParentInsData.StyleData.PartSizeGuideLengthBorderThickness = this.PartSizeGuideLengthBorderThickness;
        this.ParentInsData.StyleData.PartSizeGuideLengthFontFamily = this.PartSizeGuideLengthFontFamily;
        this.ParentInsData.StyleData.PartSizeGuideLengthFontColor = this.PartSizeGuideLengthFontColor;
        this.ParentInsData.StyleData.PartSizeGuideLengthFontSize = this.PartSizeGuideLengthFontSize;
        this.ParentInsData.StyleData.PartSizeGuideLengthFontStyle = this.PartSizeGuideLengthFontStyle;

        // The shared values now equal the own ones, so turning the flag on does not change what
        // this item shows. It raises onStyleChanged once if the flag was off.
        if (setUseGlobal)
        {
            this.IsPartSizeGuideUseGlobalStyle = true;
        }
    }

    /// <summary>
    /// Copies the parts and the style fields into a new item one depth step above this one, so the
    /// copy draws over the source. The texture sizes are copied with the parts, and the copy starts
    /// with no parent slot and no handlers.
    /// </summary>
    public Ins_SizeGuideItemData Clone()
    {
        // The object initializer sets private fields directly, so no setter runs. No notification
        // fires, RevertToGlobal_PartSizeGuide is not triggered, and the label cache stays at zero.
        // The default constructor's field initializers run first, and the new lists then replace
        // the empty ones.
        var ret = new Ins_SizeGuideItemData()
        {
            m_IsPartSizeGuideUseGlobalStyle = this.m_IsPartSizeGuideUseGlobalStyle,
            m_ContentRect = this.m_ContentRect,
            m_isPartSizeGuideUseBackground = this.m_isPartSizeGuideUseBackground,
            m_PartSizeGuideBgColor = this.m_PartSizeGuideBgColor,
            m_PartSizeGuideUseBorder = this.m_PartSizeGuideUseBorder,
            m_PartSizeGuideBorderThickness = this.m_PartSizeGuideBorderThickness,
            m_PartSizeGuideBorderColor = this.m_PartSizeGuideBorderColor,
            m_PartSizeGuideBorderRadius = this.m_PartSizeGuideBorderRadius,

            m_PartSizeGuideFontFamily = this.m_PartSizeGuideFontFamily,
            m_PartSizeGuideFontColor = this.m_PartSizeGuideFontColor,
            m_PartSizeGuideFontSize = this.m_PartSizeGuideFontSize,
            m_PartSizeGuideFontStyle = this.m_PartSizeGuideFontStyle,
            m_PartSizeGuidePaddingInMili = this.m_PartSizeGuidePaddingInMili,
            m_PartSizeGuideAssemblyMarginInMili = this.m_PartSizeGuideAssemblyMarginInMili,

            m_isPartSizeGuideUseLengthIndicator = this.m_isPartSizeGuideUseLengthIndicator,
            m_isPartSizeGuideUseLengthBackground = this.m_isPartSizeGuideUseLengthBackground,
            m_PartSizeGuideLengthBgColor = this.m_PartSizeGuideLengthBgColor,
            m_PartSizeGuideUseLengthBorder = this.m_PartSizeGuideUseLengthBorder,
            m_PartSizeGuideLengthBorderThickness = this.m_PartSizeGuideLengthBorderThickness,
            m_PartSizeGuideLengthBorderColor = this.m_PartSizeGuideLengthBorderColor,

            m_PartSizeGuideLengthFontFamily = this.m_PartSizeGuideLengthFontFamily,
            m_PartSizeGuideLengthFontColor = this.m_PartSizeGuideLengthFontColor,
            m_PartSizeGuideLengthFontSize = this.m_PartSizeGuideLengthFontSize,
            m_PartSizeGuideLengthFontStyle = this.m_PartSizeGuideLengthFontStyle,

            m_parts = new List<LDrawPart>(m_parts),
            m_textureSizeList = new List<Vector2>(m_textureSizeList),
            
            m_Depth = this.m_Depth + 1
        };

        return ret;
    }
}
