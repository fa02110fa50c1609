/*
 * Holds one page of an Ins_InsData: its layout template, an optional custom layout id, the ordered
 * slots that fill the layout, the resize bars that divide them, and page style values that either
 * follow the parent's shared StyleData or override it. While IsUseGlobalStyle is true, style
 * getters read the parent's StyleData. Any style setter first switches the page to its own values,
 * and RevertToGlobal seeds those values from the parent, so one override leaves every other value
 * looking the same. UpdateSlotLayout pads the slot list to the template's count and wires each
 * slot's four edge references to indices in ResizebarList, creating the bars only on the
 * construction path. InitWithXml and WriteToXML load and save the same attributes, and setters
 * report changes through four parameterless callbacks.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class Ins_PageItemData
{
    /// <summary>
    /// Signature for every change callback below; handlers get no arguments and must read the new
    /// state back from this object.
    /// </summary>
    public delegate void VoidDelegate();

    #region Fields
    /// <summary>
    /// The OneByOne default matches the one-slot constructor, so its Template assignment is a no-op
    /// and raises nothing.
    /// </summary>
    private Ins_PageDesign_TemplateT m_template = Ins_PageDesign_TemplateT.OneByOne;
    /// <summary>
    /// Order matters: UpdateSlotLayout addresses slots by position when wiring edges, and
    /// WriteToXML saves them in this order.
    /// </summary>
    private List<Ins_SlotItemData> m_slotDataList;
    /// <summary>
    /// Each slot's RefResizebarIndex_* values are indices into this list, with -1 used for sides
    /// that touch no bar.
    /// </summary>
    private List<Ins_PageItemData_ResizeBar> m_resizeBarList;
    /// <summary>
    /// Written to XML only when the template is Custom; UpdateSlotLayout splits it on a space to
    /// find the stored layout.
    /// </summary>
    private string m_customLayoutId;

    // Page style
    private bool m_useGlobalStyle = true;
    /// <summary>
    /// These per-page values are read only while m_useGlobalStyle is false; while it is true every
    /// style getter returns the parent's StyleData value instead.
    /// </summary>
    private bool m_useBackground = true;
    private bool m_useBorder = true;
    private Color m_bgColor = Color.white;
    private string m_bgImageFileName = string.Empty;
    private Ins_ImageDisplayT m_bgImageDisplayType;
    private float m_bgImageScale = 1.0f;
    private Color m_borderColor = Color.black;
    private int m_borderThickness;
    private int m_borderRadius;
    private bool m_isUseLineSeparator_Columns;
    private bool m_isUseLineSeparator_Rows;
    public Color m_lineSepratorColor;
    private int m_lineSeparatorThickness;
    /// <summary>
    /// Holds one value per axis in x and y; a change to it raises onSlotSizeChanged rather than
    /// onBgChanged.
    /// </summary>
    private UnityEngine.Vector2 m_slotSpacingInMili;
    /// <summary>
    /// Not part of the style: IsLocked is independent of IsUseGlobalStyle and is always written to
    /// XML.
    /// </summary>
    private bool m_locked;
    #endregion

    #region Callbacks
    /// <summary>
    /// Raised by the Template and CustomLayoutId setters and by UpdateSlotLayout(true); the Notify
    /// methods skip a null delegate.
    /// </summary>
    public VoidDelegate onLayoutChanged;
    /// <summary>
    /// Raised when IsUseGlobalStyle flips or the slot spacing changes.
    /// </summary>
    public VoidDelegate onSlotSizeChanged;
    public VoidDelegate onBgChanged;
    /// <summary>
    /// Raised directly by the IsLocked setter, not through a Notify method.
    /// </summary>
    public VoidDelegate onLockChanged;
    #endregion

    #region Constructors
    /// <summary>
    /// Base constructor that all the others chain to: it only attaches the parent and creates empty
    /// lists, so no slots or resize bars exist yet.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData)
    {
        ParentInsData = parentInsData;
        m_slotDataList = new List<Ins_SlotItemData>();
        m_resizeBarList = new List<Ins_PageItemData_ResizeBar>();
    }

    // Init with one slot
    public Ins_PageItemData(Ins_InsData parentInsData, Ins_SlotItemData slotData) : this(parentInsData)
    {
        // Both assignments equal the field defaults, so neither setter fires. OneByOne needs no
        // resize bars, so UpdateSlotLayout is not called here.
        Template = Ins_PageDesign_TemplateT.OneByOne;
        CustomLayoutId = null;
        AddSlotData(slotData);
    }

    public Ins_PageItemData(Ins_InsData parentInsData, Ins_PageDesign_TemplateT template, string customLayoutId, List<Ins_SlotItemData> slotDataList) : this(parentInsData)
    {
        // No callback can have been assigned during construction, so the setter notifications here
        // reach no handler.
        Template = template;
        CustomLayoutId = customLayoutId;
        AddSlotData(slotDataList);
        // Pads the list up to the template's slot count and appends the template's resize bars
        // without raising onLayoutChanged.
        UpdateSlotLayout(false);
    }

    // Load page from xml
    public Ins_PageItemData(Ins_InsData parentInsData, XmlElement xmlElement) : this(parentInsData)
    {
        // Template, resize bars, style overrides and slots all come from the element;
        // UpdateSlotLayout is not called, so the bars are exactly those stored in the XML.
        InitWithXml(parentInsData, xmlElement);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Must be set before any style member is used, because they all read its StyleData.
    /// </summary>
    public Ins_InsData ParentInsData { get; set; }

    /// <summary>
    /// Changing the template only raises onLayoutChanged; slots and resize bars are not rebuilt
    /// until UpdateSlotLayout is called.
    /// </summary>
    public Ins_PageDesign_TemplateT Template
    {
        get {
            return m_template;
        }
        set {
            if (m_template == value)
                return;

            m_template = value;

            NotifyLayoutChanged();
        }
    }
    public string CustomLayoutId
    {
        get {
            return m_customLayoutId;
        }
        set {
            if (m_customLayoutId == value)
                return;
            
            m_customLayoutId = value;

            NotifyLayoutChanged();
        }
    }
    /// <summary>
    /// Copies the parent's style into this page's own fields through the property setters. If the
    /// page was following global style, the first setter switches IsUseGlobalStyle to false, which
    /// re-enters this method with setUseGlobal false and copies everything once; the remaining
    /// assignments then find equal values and return early. With setUseGlobal true the flag is set
    /// again at the end, so the page shows global values but keeps a local copy for the next
    /// override.
    /// </summary>
    public void RevertToGlobal(bool setUseGlobal = true)
    {
        IsPageUseBgColor = this.ParentInsData.StyleData.IsPageUseBgColor;
        // Background and border colors are read from the StyleData fields m_pageBgColor and
        // m_pageBorderColor, the other values through its properties.
        PageBgColor = this.ParentInsData.StyleData.m_pageBgColor;
        PageBgImage = this.ParentInsData.StyleData.PageBgImage;
        PageBgImageDisplayType = this.ParentInsData.StyleData.PageBgImageDisplayType;
        PageBgImageScale = this.ParentInsData.StyleData.PageBgImageScale;

        IsPageUseBorder = this.ParentInsData.StyleData.IsPageUseBorder;
        PageBorderColor = this.ParentInsData.StyleData.m_pageBorderColor;
        PageBorderThickness = this.ParentInsData.StyleData.PageBorderThickness;
        PageBorderRadius = this.ParentInsData.StyleData.PageBorderRadius;

        IsPageUseLineSeparator_Columns = this.ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
        IsPageUseLineSeparator_Rows = this.ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
        PageLineSeparatorColor = this.ParentInsData.StyleData.PageLineSeparatorColor;
        PageLineSeparatorThickness = this.ParentInsData.StyleData.PageLineSeparatorThickness;

        PageSlotSpacingInMili = this.ParentInsData.StyleData.PageSlotSpacingInMili;

        // Setting the flag to true does not call RevertToGlobal again; the setter reverts only
        // when switching to false.
        if(setUseGlobal)
            IsUseGlobalStyle = true;
    }

    /// <summary>
    /// Pushes this page's current style values up into the parent's StyleData, so every page that
    /// follows global style picks them up. The getters return local values only while
    /// IsUseGlobalStyle is false; if it is already true, this writes the global values back onto
    /// themselves.
    /// </summary>
    public void UpdateGlobal(bool setUseGlobal = true)
    {
        this.ParentInsData.StyleData.IsPageUseBgColor = IsPageUseBgColor;
        this.ParentInsData.StyleData.PageBgColor = PageBgColor;
        this.ParentInsData.StyleData.PageBgImage = PageBgImage;
        this.ParentInsData.StyleData.PageBgImageDisplayType = PageBgImageDisplayType;
        this.ParentInsData.StyleData.PageBgImageScale = PageBgImageScale;

        this.ParentInsData.StyleData.IsPageUseBorder = IsPageUseBorder;
        this.ParentInsData.StyleData.PageBorderColor = PageBorderColor;
        this.ParentInsData.StyleData.PageBorderThickness = PageBorderThickness;
        this.ParentInsData.StyleData.PageBorderRadius = PageBorderRadius;

        this.ParentInsData.StyleData.IsPageUseLineSeparator_Columns = IsPageUseLineSeparator_Columns;
        this.ParentInsData.StyleData.IsPageUseLineSeparator_Rows = IsPageUseLineSeparator_Rows;
        this.ParentInsData.StyleData.PageLineSeparatorColor = PageLineSeparatorColor;
        this.ParentInsData.StyleData.PageLineSeparatorThickness = PageLineSeparatorThickness;

        this.ParentInsData.StyleData.PageSlotSpacingInMili = PageSlotSpacingInMili;

        // Turning the flag on leaves the local fields as they are and raises onSlotSizeChanged
        // only if the flag actually changed.
        if(setUseGlobal)
            IsUseGlobalStyle = true;
    }

    /// <summary>
    /// Switching to false seeds the local fields from the parent before any getter reads them, so
    /// the page looks the same right after the switch; switching to true leaves the local fields
    /// untouched. Either change raises onSlotSizeChanged.
    /// </summary>
    public bool IsUseGlobalStyle
    {
        get {
            return m_useGlobalStyle;
        }
        set {
            if(m_useGlobalStyle == value)
                return;

            m_useGlobalStyle = value;

            if(!m_useGlobalStyle)
                RevertToGlobal(false);

            NotifySlotSizeChanged();
        }
    }

    public bool IsPageUseBgColor
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.IsPageUseBgColor;
            return m_useBackground;
        }
        set {
            // Every style setter follows this pattern: leave global style first, which copies the
            // global values into the fields, then compare with the now-local value and raise
            // onBgChanged only on a real change. Assigning a value equal to the global one
            // therefore still detaches the page from global style.
            this.IsUseGlobalStyle = false;
            // Compares through the getter, which already returns the local value because of the
            // line above.
            if(IsPageUseBgColor == value)
                return;
            m_useBackground = value;
            NotifyBGChanged();
        }
    }

    public bool IsPageUseBorder
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.IsPageUseBorder;
            return m_useBorder;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(IsPageUseBorder == value)
                return;
            m_useBorder = value;
            NotifyBGChanged();
        }
    }

    public Color PageBgColor
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBgColor;
            return m_bgColor;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_bgColor == value)
                return;
            m_bgColor = value;
            NotifyBGChanged();
        }
    }

    public string PageBgImage
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBgImage;
            // In local mode the file name is returned only while IsPageUseBgColor is true; with
            // the background off the getter gives null, and WriteToXML writes whatever this getter
            // returns.
            if(IsPageUseBgColor)
                return m_bgImageFileName;
            return null;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_bgImageFileName == value)
                return;
            m_bgImageFileName = value;
            NotifyBGChanged();
        }
    }

    public Ins_ImageDisplayT PageBgImageDisplayType
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBgImageDisplayType;
            return m_bgImageDisplayType;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_bgImageDisplayType == value)
                return;
            m_bgImageDisplayType = value;
            NotifyBGChanged();
        }
    }

    public float PageBgImageScale
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBgImageScale;
            return m_bgImageScale;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_bgImageScale == value)
                return;
            m_bgImageScale = value;
            NotifyBGChanged();
        }
    }

    public Color PageBorderColor
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBorderColor;
            return m_borderColor;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_borderColor == value)
                return;
            m_borderColor = value;
            NotifyBGChanged();
        }
    }

    public int PageBorderThickness
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBorderThickness;
            return m_borderThickness;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_borderThickness == value)
                return;
            m_borderThickness = value;
            NotifyBGChanged();
        }
    }

    public int PageBorderRadius
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageBorderRadius;
            return m_borderRadius;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_borderRadius == value)
                return;
            m_borderRadius = value;
            NotifyBGChanged();
        }
    }

    public bool IsPageUseLineSeparator_Columns
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
            return m_isUseLineSeparator_Columns;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_isUseLineSeparator_Columns == value)
                return;
            m_isUseLineSeparator_Columns = value;
            NotifyBGChanged();
        }
    }

    public bool IsPageUseLineSeparator_Rows
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
            return m_isUseLineSeparator_Rows;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_isUseLineSeparator_Rows == value)
                return;
            m_isUseLineSeparator_Rows = value;
            NotifyBGChanged();
        }
    }

    public Color PageLineSeparatorColor
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageLineSeparatorColor;
            return m_lineSepratorColor;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_lineSepratorColor == value)
                return;
            m_lineSepratorColor = value;
            NotifyBGChanged();
        }
    }

    public int PageLineSeparatorThickness
    {
        get {
            if(IsUseGlobalStyle)
                return ParentInsData.StyleData.PageLineSeparatorThickness;
            return m_lineSeparatorThickness;
        }
        set {
            this.IsUseGlobalStyle = false;
            if(m_lineSeparatorThickness == value)
                return;
            m_lineSeparatorThickness = value;
            NotifyBGChanged();
        }
    }

	public UnityEngine.Vector2 PageSlotSpacingInMili
	{
		get {
			if(IsUseGlobalStyle)
				return ParentInsData.StyleData.PageSlotSpacingInMili;
			return m_slotSpacingInMili;
		}
		set {
			this.IsUseGlobalStyle = false;
			if(m_slotSpacingInMili == value)
				return;
			m_slotSpacingInMili = value;
			// Spacing changes the slot geometry, so this setter raises onSlotSizeChanged instead
			// of onBgChanged.
			NotifySlotSizeChanged();
		}
	}

    /// <summary>
    /// Has no per-page value: both get and set go straight to the parent's StyleData.PaddingUnit,
    /// so a change affects every page, leaves IsUseGlobalStyle alone and raises no callback.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PageSlotSpacingUnit
    {
        get {
            return ParentInsData.StyleData.PaddingUnit;
        }
        set {
            if(ParentInsData.StyleData.PaddingUnit == value)
                return;
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }

    /// <summary>
    /// Independent of the style flag; CanApplyTemplate returns false while it is set.
    /// </summary>
    public bool IsLocked
    {
        get {
            return m_locked;
        }
        set {
            if(m_locked == value)
                return;
            m_locked = value;

            if(onLockChanged != null)
                onLockChanged();
        }
    }

    /// <summary>
    /// Returns the live list, so a caller that adds to it directly bypasses AddSlotData and does
    /// not set ParentPageItemData.
    /// </summary>
    public List<Ins_SlotItemData> SlotDataList
    {
        get {
            return m_slotDataList;
        }
    }

    public List<Ins_PageItemData_ResizeBar> ResizebarList
    {
        get {
            return m_resizeBarList;
        }
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Public so other code can raise the same callbacks; each Notify method checks for a null
    /// delegate first.
    /// </summary>
    public void NotifyLayoutChanged()
    {
        if(onLayoutChanged != null)
            onLayoutChanged();
    }

    public void NotifySlotSizeChanged()
    {
        if(onSlotSizeChanged != null)
            onSlotSizeChanged();
    }

    public void NotifyBGChanged()
    {
        if(onBgChanged != null)
            onBgChanged();
    }

    /// <summary>
    /// False only for a page with exactly one slot whose IsForStep is false. Example: one non-step
    /// slot gives false, while one step slot, two slots of any kind, or an empty list gives true.
    /// </summary>
    public bool CanHaveStep
    {
        get {
            return !(m_slotDataList.Count == 1 && !m_slotDataList[0].IsForStep);
        }
    }

    /// <summary>
    /// Both conditions must hold: the page is unlocked and CanHaveStep is true.
    /// </summary>
    public bool CanApplyTemplate
    {
        get {
            return !IsLocked && CanHaveStep;
        }
    }

    /// <summary>
    /// Reference lookup through List.IndexOf; returns -1 when the slot is not in this page's list.
    /// </summary>
    public int GetSlotIndex(Ins_SlotItemData slotData)
        => m_slotDataList.IndexOf(slotData);

    /// <summary>
    /// List.Insert throws ArgumentOutOfRangeException for an index below 0 or above Count; the
    /// back-reference is set only after a successful insert.
    /// </summary>
    public void InsertSlotData(int index, Ins_SlotItemData slotData)
    {
        m_slotDataList.Insert(index, slotData);
        slotData.ParentPageItemData = this;
    }

    public void AddSlotData(Ins_SlotItemData slotData)
    {
        m_slotDataList.Add(slotData);
        slotData.ParentPageItemData = this;
    }

    /// <summary>
    /// A null list is ignored; the slot objects themselves are added, not copies, and each gets
    /// this page as its parent.
    /// </summary>
    public void AddSlotData(List<Ins_SlotItemData> slotDataList)
    {
        if(slotDataList == null)
            return;
        m_slotDataList.AddRange(slotDataList);
        for(int i=0; i<slotDataList.Count; i++)
            slotDataList[i].ParentPageItemData = this;
    }

    /// <summary>
    /// This is the slot count the template expects, which can differ from SlotDataList.Count:
    /// UpdateSlotLayout adds slots to reach it but never removes surplus ones.
    /// </summary>
    public int GetNumSlotsOfTemplate => 
        ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(Template, CustomLayoutId);

    /// <summary>
    /// True when no slot has StepItemData, including for a page with no slots.
    /// </summary>
    public bool IsNonStepPage
    {
        get {
            foreach(var s in m_slotDataList)
                if(s.StepItemData != null)
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Counts slots whose IsEmptySlot is false; for three slots with one empty the result is 2.
    /// </summary>
    public int GetNumSlotsNonEmpty
    {
        get {
            int num = 0;
            foreach(var s in m_slotDataList)
                if(!s.IsEmptySlot)
                    num++;
            return num;
        }
    }

    /// <summary>
    /// Rebuilds how slots map onto resize bars for the current Template. Each slot gets four
    /// RefResizebarIndex values (Top, Bottom, Left, Right) that index into ResizebarList, with -1
    /// for sides that touch no bar. With isUpdate false the template's bars are appended and no
    /// callback fires. With isUpdate true the bars already in the list are reused with their
    /// current offsets, and onLayoutChanged is raised at the end.
    /// </summary>
    public void UpdateSlotLayout(bool isUpdate = true)
    {
        // Add slot if needed
        int max = ExtenstionsForIns_PageDegisn_TemplateT.NumSubItems(Template, CustomLayoutId);
        // Pads up to the template's count; surplus slots from a larger template stay in the list,
        // and the cases below leave their references unchanged.
        for(int i=m_slotDataList.Count; i<max; i++)
            AddSlotData(new Ins_SlotItemData());

        Ins_CustomLayoutData data = null;

        switch(Template) {
        case Ins_PageDesign_TemplateT.OneByOne:
            // A single slot touches no bar on any side.
            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Right = -1;
            break;
        case Ins_PageDesign_TemplateT.TwoByOne:
            // One horizontal bar (isVertical false) at offset 0.5; slot 0 has it as its bottom
            // edge and slot 1 as its top edge.
            if(!isUpdate) ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Right = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Bottom = 0;
            m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Right = m_slotDataList[1].RefResizebarIndex_Left = -1;
            m_slotDataList[1].RefResizebarIndex_Top = 0;
            break;
        case Ins_PageDesign_TemplateT.OneByTwo:
            // One vertical bar at 0.5, with slot 0 on its left and slot 1 on its right.
            if(!isUpdate) ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 0;
            m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Right = m_slotDataList[1].RefResizebarIndex_Top = -1;
            m_slotDataList[1].RefResizebarIndex_Left = 0;
            break;
        case Ins_PageDesign_TemplateT.ThreeByOne:
            if(!isUpdate) {
                // Bar 0 at 0.66 is slot 0's bottom and slot 1's top; bar 1 at 0.33 is slot 1's
                // bottom and slot 2's top, so the slots run in order of decreasing offset.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.66f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.33f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Right = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Bottom = 0;

            m_slotDataList[1].RefResizebarIndex_Right = m_slotDataList[1].RefResizebarIndex_Left = -1;
            m_slotDataList[1].RefResizebarIndex_Top = 0;
            m_slotDataList[1].RefResizebarIndex_Bottom = 1;

            m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Right = m_slotDataList[2].RefResizebarIndex_Left = -1;
            m_slotDataList[2].RefResizebarIndex_Top = 1;
            break;
        case Ins_PageDesign_TemplateT.OneByThree:
            if(!isUpdate) {
                // Vertical bars at 0.33 (bar 0) and 0.66 (bar 1); slots 0, 1 and 2 run left to
                // right in order of increasing offset.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.33f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.66f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 0;

            m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Top = -1;
            m_slotDataList[1].RefResizebarIndex_Left = 0;
            m_slotDataList[1].RefResizebarIndex_Right = 1;

            m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Right = -1;
            m_slotDataList[2].RefResizebarIndex_Left = 1;
            break;
        case Ins_PageDesign_TemplateT.TwoByTwo:
            if(!isUpdate) {
                // Bar 0 is the horizontal 0.5 split. Vertical bar 1 (refIndex1 0) separates slots
                // 0 and 1 above it, and vertical bar 2 (refIndex2 0) separates slots 2 and 3 below
                // it, so slots are numbered row by row.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.5f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 1;
            m_slotDataList[0].RefResizebarIndex_Bottom = 0;

            m_slotDataList[1].RefResizebarIndex_Top = m_slotDataList[1].RefResizebarIndex_Right = -1;
            m_slotDataList[1].RefResizebarIndex_Left = 1;
            m_slotDataList[1].RefResizebarIndex_Bottom = 0;

            m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Left = -1;
            m_slotDataList[2].RefResizebarIndex_Right = 2;
            m_slotDataList[2].RefResizebarIndex_Top = 0;

            m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
            m_slotDataList[3].RefResizebarIndex_Left = 2;
            m_slotDataList[3].RefResizebarIndex_Top = 0;
            break;
        case Ins_PageDesign_TemplateT.TwoByTwo_Col:
            if(!isUpdate) {
                // Transposed TwoByTwo: bar 0 is the vertical 0.5 split. Horizontal bar 1
                // (refIndex2 0) divides slots 0 and 1 on its left, and horizontal bar 2 (refIndex1
                // 0) divides slots 2 and 3 on its right, so slots are numbered column by column.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.5f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 0;
            m_slotDataList[0].RefResizebarIndex_Bottom = 1;

            m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Left = -1;
            m_slotDataList[1].RefResizebarIndex_Right = 0;
            m_slotDataList[1].RefResizebarIndex_Top = 1;

            m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Right = -1;
            m_slotDataList[2].RefResizebarIndex_Left = 0;
            m_slotDataList[2].RefResizebarIndex_Bottom = 2;

            m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
            m_slotDataList[3].RefResizebarIndex_Left = 0;
            m_slotDataList[3].RefResizebarIndex_Top = 2;
            break;
        case Ins_PageDesign_TemplateT.TwoByThree:
            if(!isUpdate) {
                // Horizontal bar 0 splits two rows. Bars 1 and 2 (refIndex1 0, offsets 0.33 and
                // 0.66) divide the upper row into slots 0 to 2, and bars 3 and 4 (refIndex2 0)
                // divide the lower row into slots 3 to 5.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.33f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.66f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.33f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.66f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 1;
            m_slotDataList[0].RefResizebarIndex_Bottom = 0;

            m_slotDataList[1].RefResizebarIndex_Top = -1;
            m_slotDataList[1].RefResizebarIndex_Left = 1;
            m_slotDataList[1].RefResizebarIndex_Right = 2;
            m_slotDataList[1].RefResizebarIndex_Bottom = 0;

            m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Right = -1;
            m_slotDataList[2].RefResizebarIndex_Left = 2;
            m_slotDataList[2].RefResizebarIndex_Bottom = 0;

            m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Left = -1;
            m_slotDataList[3].RefResizebarIndex_Right = 3;
            m_slotDataList[3].RefResizebarIndex_Top = 0;

            m_slotDataList[4].RefResizebarIndex_Bottom = -1;
            m_slotDataList[4].RefResizebarIndex_Left = 3;
            m_slotDataList[4].RefResizebarIndex_Right = 4;
            m_slotDataList[4].RefResizebarIndex_Top = 0;

            m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
            m_slotDataList[5].RefResizebarIndex_Left = 4;
            m_slotDataList[5].RefResizebarIndex_Top = 0;
            break;
        case Ins_PageDesign_TemplateT.ThreeByTwo:
            if(!isUpdate) {
                // Vertical bar 0 splits two columns. Horizontal bars 1 and 2 (refIndex2 0, offsets
                // 0.66 and 0.33) divide the left column into slots 0 to 2, and bars 3 and 4
                // (refIndex1 0) divide the right column into slots 3 to 5.
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.5f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.66f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.33f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.66f));
                ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.33f));
            }

            m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
            m_slotDataList[0].RefResizebarIndex_Right = 0;
            m_slotDataList[0].RefResizebarIndex_Bottom = 1;

            m_slotDataList[1].RefResizebarIndex_Left = -1;
            m_slotDataList[1].RefResizebarIndex_Right = 0;
            m_slotDataList[1].RefResizebarIndex_Top = 1;
            m_slotDataList[1].RefResizebarIndex_Bottom = 2;

            m_slotDataList[2].RefResizebarIndex_Left = -1;
            m_slotDataList[2].RefResizebarIndex_Right = 0;
            m_slotDataList[2].RefResizebarIndex_Top = 2;
            m_slotDataList[2].RefResizebarIndex_Bottom = -1;

            m_slotDataList[3].RefResizebarIndex_Top = m_slotDataList[3].RefResizebarIndex_Right = -1;
            m_slotDataList[3].RefResizebarIndex_Left = 0;
            m_slotDataList[3].RefResizebarIndex_Bottom = 3;

            m_slotDataList[4].RefResizebarIndex_Left = 0;
            m_slotDataList[4].RefResizebarIndex_Right = -1;
            m_slotDataList[4].RefResizebarIndex_Top = 3;
            m_slotDataList[4].RefResizebarIndex_Bottom = 4;

            m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
            m_slotDataList[5].RefResizebarIndex_Left = 0;
            m_slotDataList[5].RefResizebarIndex_Top = 4;
            break;
        case Ins_PageDesign_TemplateT.Custom:
            // Restore Custom cell layout
            string[] strTok = CustomLayoutId.Split(' ');
            // An id with a space holds two tokens. The stored layout is looked up only when the
            // first token equals this device's SystemInfo.deviceUniqueIdentifier, with the second
            // token as the key; on any other device data stays null. An id without a space is
            // itself the key.
            if(strTok.Length > 1) {
                if(SystemInfo.deviceUniqueIdentifier.Equals(strTok[0]))
                    data = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(strTok[1]);
            } else {
                data = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(CustomLayoutId);
            }
            // When no layout is found, the slots keep whatever references they had and no bars are
            // added; onLayoutChanged still fires for an update.
            if(data == null)
                break;

            if(!isUpdate) {
                // Bars are copied into new objects, so moving them on this page leaves the stored
                // layout's bar objects unchanged.
                for(int i=0; i< data.resizeBars.Count; i++) {
                    Ins_PageItemData_ResizeBar resizeBar = data.resizeBars[i];
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(resizeBar.isVertical, resizeBar.refIndex1, resizeBar.refIndex2, resizeBar.offset));
                }
            }

            // Each Vector4 packs one slot's references, cast to int: x is Left, y is Right, z is
            // Bottom and w is Top. Slot i is taken by position, so the slot list must hold at
            // least rectRefs.Count entries.
            for(int i=0; i<data.rectRefs.Count; i++) {
                Vector4 rectRef = data.rectRefs[i];
                m_slotDataList[i].RefResizebarIndex_Left = (int) rectRef.x;
                m_slotDataList[i].RefResizebarIndex_Right = (int) rectRef.y;
                m_slotDataList[i].RefResizebarIndex_Bottom = (int) rectRef.z;
                m_slotDataList[i].RefResizebarIndex_Top = (int) rectRef.w;
            }
            break;
        }

        // Construction (isUpdate false) stays silent; a later relayout tells listeners.
        if(isUpdate)
            NotifyLayoutChanged();
    }

    /// <summary>
    /// Reads the page back from the attributes WriteToXML produces. Template and id go straight
    /// into the fields, bypassing the setters, so no layout callback fires. A missing template
    /// attribute gives OneByOne with no custom id. customLayoutId is read only when a template is
    /// present, and XmlElement.GetAttribute returns an empty string for an absent attribute.
    /// </summary>
    private void InitWithXml(Ins_InsData parentInsData, XmlElement xmlElement)
    {
        this.ParentInsData = parentInsData;

        string strValue = xmlElement.GetAttribute("template");
        if(string.IsNullOrEmpty(strValue)) {
            m_template = Ins_PageDesign_TemplateT.OneByOne;
            m_customLayoutId = null;
        } else {
            m_template = (Ins_PageDesign_TemplateT) Enum.Parse(typeof(Ins_PageDesign_TemplateT), strValue);
            m_customLayoutId = xmlElement.GetAttribute("customLayoutId");
        }

        strValue = xmlElement.GetAttribute("resizeBars");
        // Tokens are read in groups of four (isVertical, refIndex1, refIndex2, offset). For "False
        // -1 -1 0.5 True 0 -1 0.5" the loop runs for i = 0 and 4 and adds two bars. An absent
        // attribute splits into one empty token, so the loop does not run, and trailing tokens
        // short of a full group are ignored.
        string[] strValues = strValue.Split(' ');

        for(int i=0; i<strValues.Length-3; i+=4) {
            ResizebarList.Add(new Ins_PageItemData_ResizeBar(bool.Parse(strValues[i]), int.Parse(strValues[i+1]), int.Parse(strValues[i+2]), float.Parse(strValues[i+3])));
        }

        // Override styles
        strValue = xmlElement.GetAttribute("IsLocked");
        bool isActive;
        if(bool.TryParse(strValue, out isActive))
            IsLocked = isActive;

		// Each style attribute below is applied through its property setter, which switches the
		// page off global style. The first one that parses triggers RevertToGlobal, so attributes
		// that are absent or fail to parse keep the parent's value. A page saved while following
		// global style has none of these attributes and stays global.
		strValue = xmlElement.GetAttribute("IsUseBgColor");
		if(bool.TryParse(strValue, out isActive))
			IsPageUseBgColor = isActive;

		Color color;
		if(MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("BgColor"), out color))
			this.PageBgColor = color;

		strValue = xmlElement.GetAttribute("BgImage");
		if(!string.IsNullOrEmpty(strValue))
			this.PageBgImage = strValue;

		strValue = xmlElement.GetAttribute("BgImageDisplayT");
		// Enum.Parse throws for an empty or unknown name, and the empty catch leaves the value
		// unchanged; the int.Parse blocks below behave the same way.
		try {
            Ins_ImageDisplayT imgDisplayT = (Ins_ImageDisplayT) Enum.Parse(typeof(Ins_ImageDisplayT), strValue);

			PageBgImageDisplayType = imgDisplayT;
		} catch { }

		strValue = xmlElement.GetAttribute("BgImageScale");
		float pageScale;
		if(float.TryParse(strValue, out pageScale))
			this.PageBgImageScale = pageScale;

		strValue = xmlElement.GetAttribute("IsUseBorder");
		if(bool.TryParse(strValue, out isActive))
			IsPageUseBorder = isActive;

		if(MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("BorderColor"), out color))
			this.PageBorderColor = color;

		strValue = xmlElement.GetAttribute("BorderThickness");
		try {
			int x = int.Parse(strValue);
			PageBorderThickness = x;
		} catch { }

		strValue = xmlElement.GetAttribute("BorderRadius");
		try {
			int x = int.Parse(strValue);
			PageBorderRadius = x;
		} catch { }

		strValue = xmlElement.GetAttribute("IsUseLineSeparatorColumns");
		if(bool.TryParse(strValue, out isActive))
			IsPageUseLineSeparator_Columns = isActive;

		strValue = xmlElement.GetAttribute("IsUseLineSeparatorRows");
		if(bool.TryParse(strValue, out isActive))
			IsPageUseLineSeparator_Rows = isActive;

		if(MyColorUtil.TryParseStringToColor(xmlElement.GetAttribute("LineSeperatorColor"), out color))
			this.PageLineSeparatorColor = color;

		strValue = xmlElement.GetAttribute("LineSeperatorThickness");
		try {
			int x = int.Parse(strValue);
			PageLineSeparatorThickness = x;
		} catch { }

		strValue = xmlElement.GetAttribute("SlotSpacing");
		// Written straight into the field: unlike the setters above, this neither leaves global
		// style nor raises a callback, and it is applied only when the attribute has exactly two
		// space-separated tokens.
		if(!string.IsNullOrEmpty(strValue)) {
			strValues = strValue.Split(' ');
			if(strValues.Length == 2) {
				m_slotSpacingInMili.x = float.Parse(strValues[0]);
				m_slotSpacingInMili.y = float.Parse(strValues[1]);
			}
		}

		// Load slot
		var slotNodes = xmlElement.SelectNodes("Slot");
        // Only direct child elements named Slot are read, in document order, which becomes the
        // slot index order used by the layout references.
        for(int i=0; i<slotNodes.Count; i++)  {
            var slotElement = slotNodes.Item(i) as XmlElement;
            var slotData = new Ins_SlotItemData(parentInsData, slotElement);
            slotData.ParentPageItemData = this;
            AddSlotData(slotData);
        }
    }

	/// <summary>
	/// Appends one Page element under parentNode holding the template, the layout, the lock state
	/// and, when the page has its own style, every style value. One child per slot follows, each
	/// written by the slot itself. The attribute names and resize bar token order are the ones
	/// InitWithXml reads.
	/// </summary>
	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement pageNode = xmlDoc.CreateElement("Page");
        parentNode.AppendChild(pageNode);

        pageNode.SetAttribute("template", m_template.ToString());
        if(m_template == Ins_PageDesign_TemplateT.Custom)
            pageNode.SetAttribute("customLayoutId", m_customLayoutId);

        string resizebarStr = string.Empty;
        for(int i=0; i<ResizebarList.Count; i++) {
            // The {3:0.##} format keeps at most two decimals, so 0.5 is written as 0.5 and 0.333
            // as 0.33; booleans come out as True or False, which bool.Parse accepts on load.
            resizebarStr += string.Format("{0} {1} {2} {3:0.##}", ResizebarList[i].isVertical, ResizebarList[i].refIndex1, ResizebarList[i].refIndex2, ResizebarList[i].offset);
            if(ResizebarList.Count-1 != i)
                resizebarStr += " ";
        }
        // With no bars the attribute is omitted, which InitWithXml reads as an empty list.
        if(!string.IsNullOrEmpty(resizebarStr))
            pageNode.SetAttribute("resizeBars", resizebarStr);

        pageNode.SetAttribute("IsLocked", IsLocked.ToString());

		// Style
		if(!m_useGlobalStyle) {
            // Style is saved only for a page with its own values; a global-style page writes none
            // of these attributes, so it loads as global again.
            pageNode.SetAttribute("IsUseBgColor", IsPageUseBgColor.ToString());
            pageNode.SetAttribute("BgColor", MyColorUtil.ColorToString(PageBgColor));
            pageNode.SetAttribute("BgImage", PageBgImage);
			pageNode.SetAttribute("BgImageDisplayT", PageBgImageDisplayType.ToString());
            pageNode.SetAttribute("BgImageScale", PageBgImageScale.ToString());

            pageNode.SetAttribute("IsUseBorder", IsPageUseBorder.ToString());
            pageNode.SetAttribute("BorderColor", MyColorUtil.ColorToString(PageBorderColor));
            pageNode.SetAttribute("BorderThickness", string.Empty + PageBorderThickness);
            pageNode.SetAttribute("BorderRadius", string.Empty + PageBorderRadius);

            pageNode.SetAttribute("IsUseLineSeparatorColumns", IsPageUseLineSeparator_Columns.ToString());
            pageNode.SetAttribute("IsUseLineSeparatorRows", IsPageUseLineSeparator_Rows.ToString());
            pageNode.SetAttribute("LineSeperatorColor", MyColorUtil.ColorToString(PageLineSeparatorColor));
            pageNode.SetAttribute("LineSeperatorThickness", string.Empty + PageLineSeparatorThickness);

            pageNode.SetAttribute("SlotSpacing", Ins_StyleHelper.StringFormatter.Vector2(PageSlotSpacingInMili));
		}

		// Slots
		for(int i=0; i<SlotDataList.Count; i++) 
			SlotDataList[i].WriteToXML(xmlDoc, pageNode);
	}
#endregion

#region Other private methods
    public void CompactContentsItem()
    {
        // Nothing to compact for now.
    }
#endregion
}
