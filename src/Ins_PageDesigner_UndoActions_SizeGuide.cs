/*
 * Undo and redo actions for the page designer: each one stores the prior state of a size guide
 * item, a shared style, slot step layouts or step component visibility, along with the requested
 * new state, and writes one or the other back. The old state is either read from the target by the
 * constructor or passed in by the caller, so any action that reads its target has to be built
 * before that target is edited. Every undo and redo begins with ApplyCurrentSelectingItemMeta from
 * the Ins_PageDesign_UndoAction base. The one exception is the size guide style action, which
 * calls it only when an item is attached. The style-level actions also set an attached item's
 * use-global-style flag: undo turns it off and copies the restored values onto the item, and redo
 * turns it back on.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Change SizeGuide Setting
/// </summary>
public class Change_Ins_PageDesign_SizeGuideAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Target item, held by reference. Undo and redo both write into this same instance.
    /// </summary>
    Ins_SizeGuideItemData m_SizeGuideItemData;
    /// <summary>
    /// Old and new values of the item's use-global-style flag. Undo and redo write this flag after
    /// every other property.
    /// </summary>
    bool m_oldGlobalStyle;
    bool m_newGlobalStyle;
    
    // SizeBox
    Rect m_oldRect;
    /// <summary>
    /// Rect, Color, Vector, bool, int and FontStyle are value types and string is immutable, so
    /// once the constructor captures these snapshots, later edits made through the item's
    /// properties cannot alter them.
    /// </summary>
    Rect m_newRect;
    bool m_oldIsUsingBackground;
    bool m_newIsUsingBackground;
    Color m_oldBgColor;
    Color m_newBgColor;
    bool m_oldIsUsingBorder;
    bool m_newIsUsingBorder;
    Color m_oldBorderColor;
    Color m_newBorderColor;
    // Radius
    int m_oldBorderThickness;
    int m_newBorderThickness;
    int m_oldBorderRadius;
    int m_newBorderRadius;

    // Text
    string m_oldFontFamily;
    string m_newFontFamily;
    FontStyle m_oldFontStyle;
    FontStyle m_newFontStyle;
    int m_oldFontSize;
    int m_newFontSize;
    Color m_oldFontColor;
    Color m_newFontColor;

    // Padding & Margin & Unit
    Vector4 m_oldPaddingInMili;
    Vector4 m_NewPaddingInMili;
    Vector2 m_oldAssemblyMarginInMili;
    Vector2 m_NewAssemblyMarginInMili;
    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit, m_newPaddingUnit;

    // PartSizeBox Length Indicator
    bool m_oldIsUsingLengthIndicator;
    /// <summary>
    /// The length indicator settings mirror the size box settings above, except that there is no
    /// border radius pair.
    /// </summary>
    bool m_newIsUsingLengthIndicator;
    bool m_oldIsUsingLengthBackground;
    bool m_newIsUsingLengthBackground;
    Color m_oldLengthBgColor;
    Color m_newLengthBgColor;
    bool m_oldIsUsingLengthBorder;
    bool m_newIsUsingLengthBorder;
    Color m_oldLengthBorderColor;
    Color m_newLengthBorderColor;
    int m_oldLengthBorderThickness;
    int m_newLengthBorderThickness;
    string m_oldLengthFontFamily;
    string m_newLengthFontFamily;
    FontStyle m_oldLengthFontStyle;
    FontStyle m_newLengthFontStyle;
    int m_oldLengthFontSize;
    int m_newLengthFontSize;
    Color m_oldLengthFontColor;
    Color m_newLengthFontColor;

    /// <summary>
    /// Reads every current value from itemData before storing the arguments, so the action must be
    /// constructed while the item still holds its pre-edit state. If it is built after the edit,
    /// old and new are equal and undo changes nothing. itemData must not be null, because its
    /// properties are read immediately.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideAction(Ins_SizeGuideItemData itemData,
        bool newUseGlobalStyle,
        Rect newRect, bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit,
        bool newUseLengthIndicator, bool newUseLengthBGColor, Color newLengthBGColor,
        bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness,
        string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor)
    {
        m_SizeGuideItemData = itemData;
        m_oldGlobalStyle = itemData.IsPartSizeGuideUseGlobalStyle;

        m_oldRect = itemData.ContentRect;
        m_oldIsUsingBackground = itemData.IsPartSizeGuideUseBackground;
        m_oldBgColor = itemData.PartSizeGuideBgColor;
        m_oldIsUsingBorder = itemData.IsPartSizeGuideUseBorder;
        m_oldBorderColor = itemData.PartSizeGuideBorderColor;
        m_oldBorderThickness = itemData.PartSizeGuideBorderThickness;
        m_oldBorderRadius = itemData.PartSizeGuideBorderRadius;
        m_oldFontFamily = itemData.PartSizeGuideFontFamily;
        m_oldFontStyle = itemData.PartSizeGuideFontStyle;
        m_oldFontSize = itemData.PartSizeGuideFontSize;
        m_oldFontColor = itemData.PartSizeGuideFontColor;
        m_oldPaddingInMili = itemData.PartSizeGuidePaddingInMili;
        m_oldAssemblyMarginInMili = itemData.PartSizeGuideAssemblyMarginInMili;
        m_oldPaddingUnit = itemData.PaddingUnit;
        m_oldIsUsingLengthIndicator = itemData.IsPartSizeGuideUseLengthIndicator;
        m_oldIsUsingLengthBackground = itemData.IsPartSizeGuideUseLengthBackground;
        m_oldLengthBgColor = itemData.PartSizeGuideLengthBgColor;
        m_oldIsUsingLengthBorder = itemData.IsPartSizeGuideUseLengthBorder;
        m_oldLengthBorderColor = itemData.PartSizeGuideLengthBorderColor;
        m_oldLengthBorderThickness = itemData.PartSizeGuideLengthBorderThickness;
        m_oldLengthFontFamily = itemData.PartSizeGuideLengthFontFamily;
        m_oldLengthFontStyle = itemData.PartSizeGuideLengthFontStyle;
        m_oldLengthFontSize = itemData.PartSizeGuideLengthFontSize;
        m_oldLengthFontColor = itemData.PartSizeGuideLengthFontColor;

        // New values are stored exactly as given, with no range checks. A negative font size or
        // border thickness, for example, is replayed unchanged by redo.
        m_newGlobalStyle = newUseGlobalStyle;
        m_newRect = newRect;
        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_NewPaddingInMili = newPadding;
        m_NewAssemblyMarginInMili = newAssemblyMargin;
        m_newPaddingUnit = newPaddingUnit;
        m_newIsUsingLengthIndicator = newUseLengthIndicator;
        m_newIsUsingLengthBackground = newUseLengthBGColor;
        m_newLengthBgColor = newLengthBGColor;
        m_newIsUsingLengthBorder = newUseLengthBorder;
        m_newLengthBorderColor = newLengthBordercolor;
        m_newLengthBorderThickness = newLengthBorderThickness;
        m_newLengthFontFamily = newLengthFontFamily;
        m_newLengthFontStyle = newLengthFontStyle;
        m_newLengthFontSize = newLengthFontSize;
        m_newLengthFontColor = newLengthFontColor;
    }

    /// <summary>
    /// Restores every captured property, ContentRect included, and then the global-style flag, so
    /// the whole edit is reversed in one step. Redo and the constructor list the same properties,
    /// so a property added to one of the three must be added to the other two.
    /// </summary>
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_oldIsUsingBackground;
        m_SizeGuideItemData.ContentRect = m_oldRect;
        m_SizeGuideItemData.PartSizeGuideBgColor = m_oldBgColor;

        m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
        m_SizeGuideItemData.PartSizeGuideBorderColor = m_oldBorderColor;
        m_SizeGuideItemData.PartSizeGuideBorderThickness = m_oldBorderThickness;
        m_SizeGuideItemData.PartSizeGuideBorderRadius = m_oldBorderRadius;

        m_SizeGuideItemData.PartSizeGuideFontFamily = m_oldFontFamily;
        m_SizeGuideItemData.PartSizeGuideFontStyle = m_oldFontStyle;
        m_SizeGuideItemData.PartSizeGuideFontSize = m_oldFontSize;
        m_SizeGuideItemData.PartSizeGuideFontColor = m_oldFontColor;

        m_SizeGuideItemData.PartSizeGuidePaddingInMili = m_oldPaddingInMili;
        m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
        m_SizeGuideItemData.PaddingUnit = m_oldPaddingUnit;

        m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_oldIsUsingLengthBackground;
        m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
        m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
        m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
        m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
        m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
        m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
        m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;

        // Written last, in the same position as in redo.
        m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = m_oldGlobalStyle;
    }

    /// <summary>
    /// Reapplies the caller-supplied values in the same order as undo. Redo after undo leaves the
    /// item as the edit left it, provided nothing else changed the item in between.
    /// </summary>
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_newIsUsingBackground;
        m_SizeGuideItemData.ContentRect = m_newRect;
        m_SizeGuideItemData.PartSizeGuideBgColor = m_newBgColor;

        m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_newIsUsingBorder;
        m_SizeGuideItemData.PartSizeGuideBorderColor = m_newBorderColor;
        m_SizeGuideItemData.PartSizeGuideBorderThickness = m_newBorderThickness;
        m_SizeGuideItemData.PartSizeGuideBorderRadius = m_newBorderRadius;

        m_SizeGuideItemData.PartSizeGuideFontFamily = m_newFontFamily;
        m_SizeGuideItemData.PartSizeGuideFontStyle = m_newFontStyle;
        m_SizeGuideItemData.PartSizeGuideFontSize = m_newFontSize;
        m_SizeGuideItemData.PartSizeGuideFontColor = m_newFontColor;

        m_SizeGuideItemData.PartSizeGuidePaddingInMili = m_NewPaddingInMili;
        m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMili = m_NewAssemblyMarginInMili;
        m_SizeGuideItemData.PaddingUnit = m_newPaddingUnit;

        m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_newIsUsingLengthIndicator;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_newIsUsingLengthBackground;
        m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_newLengthBgColor;
        m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_newIsUsingLengthBorder;
        m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_newLengthBorderColor;
        m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_newLengthBorderThickness;
        m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_newLengthFontFamily;
        m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_newLengthFontStyle;
        m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_newLengthFontSize;
        m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_newLengthFontColor;

        m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = m_newGlobalStyle;
    }
}

/// <summary>
/// Change SizeGuideItem SortOrder
/// </summary>
public class Change_Ins_PageDesign_SizeGuideItem_DepthAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Item whose Depth is switched between the two adjusted values below.
    /// </summary>
    private Ins_SizeGuideItemData m_itemData;
    /// <summary>
    /// These hold the depths after the constructor's adjustment, not the raw arguments.
    /// </summary>
    private int m_oldDepth, m_newDepth;

    /// <summary>
    /// Unlike the other actions, this takes the old depth from the caller instead of reading
    /// itemData.Depth.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideItem_DepthAction(Ins_SizeGuideItemData itemData, int oldDepth, int newDepth)
    {
        m_itemData = itemData;

        m_oldDepth = oldDepth;
        m_newDepth = newDepth;

        // When the depth rises, new goes one higher and old one lower; otherwise both shift the
        // other way. Example: old 3, new 5 stores old 2, new 6; old 5, new 3 stores old 6, new 2.
        // Equal depths take the else branch, so old 4, new 4 stores old 5, new 3.
        if (m_newDepth > m_oldDepth)
        {
            m_newDepth++;
            m_oldDepth--;
        }
        else
        {
            m_newDepth--;
            m_oldDepth++;
        }
    }

    /// <summary>
    /// In both undo and redo the Depth assignment comes before the NotifyComponenetDepthChanged
    /// call.
    /// </summary>
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        m_itemData.Depth = m_oldDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        m_itemData.Depth = m_newDepth;
        m_itemData.NotifyComponenetDepthChanged();
    }
}

/// <summary>
/// Change Ins_StyleData size guide style
/// </summary>
public class Change_Ins_PageDesign_SizeGuideStyleAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Shared style whose size guide settings this action edits.
    /// </summary>
    Ins_StyleData m_styleData;
    /// <summary>
    /// Optional item. When it is null, ApplyCurrentSelectingItemMeta is skipped and no item flag or
    /// property is written; only the style changes.
    /// </summary>
    Ins_SizeGuideItemData m_SizeGuideItemData;
    
    // SizeBox
    bool m_oldIsUsingBackground;
    /// <summary>
    /// There is no rect or global-style pair here. The item's flag is set to fixed values in undo
    /// and redo instead of being restored from a snapshot.
    /// </summary>
    bool m_newIsUsingBackground;
    Color m_oldBgColor;
    Color m_newBgColor;
    bool m_oldIsUsingBorder;
    bool m_newIsUsingBorder;
    Color m_oldBorderColor;
    Color m_newBorderColor;
    // Radius
    int m_oldBorderThickness;
    int m_newBorderThickness;
    int m_oldBorderRadius;
    int m_newBorderRadius;

    // Text
    string m_oldFontFamily;
    string m_newFontFamily;
    FontStyle m_oldFontStyle;
    FontStyle m_newFontStyle;
    int m_oldFontSize;
    int m_newFontSize;
    Color m_oldFontColor;
    Color m_newFontColor;

    // Padding & Margin & Unit
    Vector4 m_oldPaddingInMili;
    Vector4 m_NewPaddingInMili;
    Vector2 m_oldAssemblyMarginInMili;
    Vector2 m_NewAssemblyMarginInMili;
    Ins_StyleHelper.LengthUnitT m_oldPaddingUnit, m_newPaddingUnit;

    // PartSizeBox Length Indicator
    bool m_oldIsUsingLengthIndicator;
    bool m_newIsUsingLengthIndicator;
    bool m_oldIsUsingLengthBackground;
    bool m_newIsUsingLengthBackground;
    Color m_oldLengthBgColor;
    Color m_newLengthBgColor;
    bool m_oldIsUsingLengthBorder;
    bool m_newIsUsingLengthBorder;
    Color m_oldLengthBorderColor;
    Color m_newLengthBorderColor;
    int m_oldLengthBorderThickness;
    int m_newLengthBorderThickness;
    string m_oldLengthFontFamily;
    string m_newLengthFontFamily;
    FontStyle m_oldLengthFontStyle;
    FontStyle m_newLengthFontStyle;
    int m_oldLengthFontSize;
    int m_newLengthFontSize;
    Color m_oldLengthFontColor;
    Color m_newLengthFontColor;

    /// <summary>
    /// Old values come from styleData, not from sizeGuideItemData, so undo gives an attached item
    /// the style's previous values rather than whatever the item held itself. styleData must not be
    /// null; sizeGuideItemData may be.
    /// </summary>
    public Change_Ins_PageDesign_SizeGuideStyleAction(Ins_StyleData styleData, Ins_SizeGuideItemData sizeGuideItemData,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit,
        bool newUseLengthIndicator, bool newUseLengthBGColor, Color newLengthBGColor,
        bool newUseLengthBorder, Color newLengthBordercolor, int newLengthBorderThickness,
        string newLengthFontFamily, FontStyle newLengthFontStyle, int newLengthFontSize, Color newLengthFontColor)
    {
        m_styleData = styleData;
        m_SizeGuideItemData = sizeGuideItemData;
        // The style exposes IsPartSizeGuideUseBgColor and IsPartSizeGuideUseLengthBgColor, while
        // the item exposes IsPartSizeGuideUseBackground and IsPartSizeGuideUseLengthBackground.
        // The same snapshot field feeds both names.
        m_oldIsUsingBackground = styleData.IsPartSizeGuideUseBgColor;
        m_oldBgColor = styleData.PartSizeGuideBgColor;
        m_oldIsUsingBorder = styleData.IsPartSizeGuideUseBorder;
        m_oldBorderColor = styleData.PartSizeGuideBorderColor;
        m_oldBorderThickness = styleData.PartSizeGuideBorderThickness;
        m_oldBorderRadius = styleData.PartSizeGuideBorderRadius;
        m_oldFontFamily = styleData.PartSizeGuideFontFamily;
        m_oldFontStyle = styleData.PartSizeGuideFontStyle;
        m_oldFontSize = styleData.PartSizeGuideFontSize;
        m_oldFontColor = styleData.PartSizeGuideFontColor;
        m_oldPaddingInMili = styleData.PartSizeGuidePaddingInMili;
        m_oldAssemblyMarginInMili = styleData.PartSizeGuideAssemblyMarginInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;
        m_oldIsUsingLengthIndicator = styleData.IsPartSizeGuideUseLengthIndicator;
        m_oldIsUsingLengthBackground = styleData.IsPartSizeGuideUseLengthBgColor;
        m_oldLengthBgColor = styleData.PartSizeGuideLengthBgColor;
        m_oldIsUsingLengthBorder = styleData.IsPartSizeGuideUseLengthBorder;
        m_oldLengthBorderColor = styleData.PartSizeGuideLengthBorderColor;
        m_oldLengthBorderThickness = styleData.PartSizeGuideLengthBorderThickness;
        m_oldLengthFontFamily = styleData.PartSizeGuideLengthFontFamily;
        m_oldLengthFontStyle = styleData.PartSizeGuideLengthFontStyle;
        m_oldLengthFontSize = styleData.PartSizeGuideLengthFontSize;
        m_oldLengthFontColor = styleData.PartSizeGuideLengthFontColor;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;
        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_NewPaddingInMili = newPadding;
        m_NewAssemblyMarginInMili = newAssemblyMargin;
        m_newPaddingUnit = newPaddingUnit;
        m_newIsUsingLengthIndicator = newUseLengthIndicator;
        m_newIsUsingLengthBackground = newUseLengthBGColor;
        m_newLengthBgColor = newLengthBGColor;
        m_newIsUsingLengthBorder = newUseLengthBorder;
        m_newLengthBorderColor = newLengthBordercolor;
        m_newLengthBorderThickness = newLengthBorderThickness;
        m_newLengthFontFamily = newLengthFontFamily;
        m_newLengthFontStyle = newLengthFontStyle;
        m_newLengthFontSize = newLengthFontSize;
        m_newLengthFontColor = newLengthFontColor;
    }

    /// <summary>
    /// Restores the style first. Then, if an item is attached, it turns the item's global-style
    /// flag off and copies the restored style values onto the item's own properties. Example: style
    /// font size changed from 12 to 14 with an item attached; undo sets the style back to 12, the
    /// item's flag to false and the item's font size to 12.
    /// </summary>
    public override void undo()
    {
        // Selection meta is applied only when an item is attached.
        if (m_SizeGuideItemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        m_styleData.IsPartSizeGuideUseBgColor = m_oldIsUsingBackground;
        m_styleData.PartSizeGuideBgColor = m_oldBgColor;

        m_styleData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
        m_styleData.PartSizeGuideBorderColor = m_oldBorderColor;
        m_styleData.PartSizeGuideBorderThickness = m_oldBorderThickness;
        m_styleData.PartSizeGuideBorderRadius = m_oldBorderRadius;

        m_styleData.PartSizeGuideFontFamily = m_oldFontFamily;
        m_styleData.PartSizeGuideFontStyle = m_oldFontStyle;
        m_styleData.PartSizeGuideFontSize = m_oldFontSize;
        m_styleData.PartSizeGuideFontColor = m_oldFontColor;

        m_styleData.PartSizeGuidePaddingInMili = m_oldPaddingInMili;
        m_styleData.PartSizeGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;

        m_styleData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
        m_styleData.IsPartSizeGuideUseLengthBgColor = m_oldIsUsingLengthBackground;
        m_styleData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
        m_styleData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
        m_styleData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
        m_styleData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
        m_styleData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
        m_styleData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
        m_styleData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
        m_styleData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;

        if (m_SizeGuideItemData != null)
        {
            // Here the flag is set before the item's properties, whereas the item action writes it
            // last.
            m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = false;

            m_SizeGuideItemData.IsPartSizeGuideUseBackground = m_oldIsUsingBackground;
            m_SizeGuideItemData.PartSizeGuideBgColor = m_oldBgColor;

            m_SizeGuideItemData.IsPartSizeGuideUseBorder = m_oldIsUsingBorder;
            m_SizeGuideItemData.PartSizeGuideBorderColor = m_oldBorderColor;
            m_SizeGuideItemData.PartSizeGuideBorderThickness = m_oldBorderThickness;
            m_SizeGuideItemData.PartSizeGuideBorderRadius = m_oldBorderRadius;

            m_SizeGuideItemData.PartSizeGuideFontFamily = m_oldFontFamily;
            m_SizeGuideItemData.PartSizeGuideFontStyle = m_oldFontStyle;
            m_SizeGuideItemData.PartSizeGuideFontSize = m_oldFontSize;
            m_SizeGuideItemData.PartSizeGuideFontColor = m_oldFontColor;

            m_SizeGuideItemData.PartSizeGuidePaddingInMili = m_oldPaddingInMili;
            m_SizeGuideItemData.PartSizeGuideAssemblyMarginInMili = m_oldAssemblyMarginInMili;
            m_SizeGuideItemData.PaddingUnit = m_oldPaddingUnit;

            m_SizeGuideItemData.IsPartSizeGuideUseLengthIndicator = m_oldIsUsingLengthIndicator;
            m_SizeGuideItemData.IsPartSizeGuideUseLengthBackground = m_oldIsUsingLengthBackground;
            m_SizeGuideItemData.PartSizeGuideLengthBgColor = m_oldLengthBgColor;
            m_SizeGuideItemData.IsPartSizeGuideUseLengthBorder = m_oldIsUsingLengthBorder;
            m_SizeGuideItemData.PartSizeGuideLengthBorderColor = m_oldLengthBorderColor;
            m_SizeGuideItemData.PartSizeGuideLengthBorderThickness = m_oldLengthBorderThickness;
            m_SizeGuideItemData.PartSizeGuideLengthFontFamily = m_oldLengthFontFamily;
            m_SizeGuideItemData.PartSizeGuideLengthFontStyle = m_oldLengthFontStyle;
            m_SizeGuideItemData.PartSizeGuideLengthFontSize = m_oldLengthFontSize;
            m_SizeGuideItemData.PartSizeGuideLengthFontColor = m_oldLengthFontColor;
        }
    }

    /// <summary>
    /// Writes the new values only to the style. For an attached item it just sets the global-style
    /// flag to true, leaving the item's own properties as the last undo wrote them.
    /// </summary>
    public override void redo()
    {
        if (m_SizeGuideItemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        m_styleData.IsPartSizeGuideUseBgColor = m_newIsUsingBackground;
        m_styleData.PartSizeGuideBgColor = m_newBgColor;

        m_styleData.IsPartSizeGuideUseBorder = m_newIsUsingBorder;
        m_styleData.PartSizeGuideBorderColor = m_newBorderColor;
        m_styleData.PartSizeGuideBorderThickness = m_newBorderThickness;
        m_styleData.PartSizeGuideBorderRadius = m_newBorderRadius;

        m_styleData.PartSizeGuideFontFamily = m_newFontFamily;
        m_styleData.PartSizeGuideFontStyle = m_newFontStyle;
        m_styleData.PartSizeGuideFontSize = m_newFontSize;
        m_styleData.PartSizeGuideFontColor = m_newFontColor;

        m_styleData.PartSizeGuidePaddingInMili = m_NewPaddingInMili;
        m_styleData.PartSizeGuideAssemblyMarginInMili = m_NewAssemblyMarginInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;

        m_styleData.IsPartSizeGuideUseLengthIndicator = m_newIsUsingLengthIndicator;
        m_styleData.IsPartSizeGuideUseLengthBgColor = m_newIsUsingLengthBackground;
        m_styleData.PartSizeGuideLengthBgColor = m_newLengthBgColor;
        m_styleData.IsPartSizeGuideUseLengthBorder = m_newIsUsingLengthBorder;
        m_styleData.PartSizeGuideLengthBorderColor = m_newLengthBorderColor;
        m_styleData.PartSizeGuideLengthBorderThickness = m_newLengthBorderThickness;
        m_styleData.PartSizeGuideLengthFontFamily = m_newLengthFontFamily;
        m_styleData.PartSizeGuideLengthFontStyle = m_newLengthFontStyle;
        m_styleData.PartSizeGuideLengthFontSize = m_newLengthFontSize;
        m_styleData.PartSizeGuideLengthFontColor = m_newLengthFontColor;

        if (m_SizeGuideItemData != null)
        {
            m_SizeGuideItemData.IsPartSizeGuideUseGlobalStyle = true;
        }
    }
}

/// <summary>
/// Change SlotItem Step Layout Setting
/// </summary>
public class Change_Ins_PageDesign_SlotItem_StepLayoutAction : Ins_PageDesign_UndoAction
{
    Ins_PageItemData m_pageData;

    /// <summary>
    /// isModified Default layout : nullable
    /// </summary>
    bool m_isModifiedDefaultStepLayoutData;
    /// <summary>
    /// Snapshot of the static Ins_StepItem_LayoutData.DefaultLayoutData, taken when the
    /// default-layout constructor runs. It is read only when m_isModifiedDefaultStepLayoutData is
    /// true.
    /// </summary>
    Ins_StepItem_LayoutData m_oldDefaultStepLayoutData;
    Ins_StepItem_LayoutData m_newDefaultStepLayoutData;

    /// <summary>
    /// List of change slot layout : nullable 
    /// </summary>
    Dictionary<Ins_SlotItemData, Ins_StepItem_LayoutData> m_oldSlotDataToLayoutDataDic;
    /// <summary>
    /// One layout that redo applies to every recorded slot, unlike the per-slot old layouts. Each
    /// Add call replaces it, so the last value given applies to all slots collected so far.
    /// </summary>
    Ins_StepItem_LayoutData m_newLayoutDataDic;

    /// <summary>
    /// Creates the empty dictionary that the other constructors and Add rely on. Used alone, it
    /// leaves the flag false and the dictionary empty, so undo and redo then only apply selection
    /// meta.
    /// </summary>
    public Change_Ins_PageDesign_SlotItem_StepLayoutAction()
    {
        m_oldSlotDataToLayoutDataDic = new Dictionary<Ins_SlotItemData, Ins_StepItem_LayoutData>();
    }

    /// <summary>
    /// Targets the default layout only. The slot dictionary stays empty, so the slot loops in undo
    /// and redo do nothing.
    /// </summary>
    public Change_Ins_PageDesign_SlotItem_StepLayoutAction(Ins_StepItem_LayoutData newDefaultStepLayoutData)
        :this()
    {
        m_isModifiedDefaultStepLayoutData = true;
        m_oldDefaultStepLayoutData = Ins_StepItem_LayoutData.DefaultLayoutData;
        m_newDefaultStepLayoutData = newDefaultStepLayoutData;
    }

    /// <summary>
    /// Records this slot's current layout as its old value, so it must be called before the slot is
    /// changed.
    /// </summary>
    public Change_Ins_PageDesign_SlotItem_StepLayoutAction(Ins_SlotItemData slotData, Ins_StepItem_LayoutData newStepLayoutData)
        :this()
    {
        m_oldSlotDataToLayoutDataDic.Add(slotData, slotData.StepItem_LayoutData);
        m_newLayoutDataDic = newStepLayoutData;
    }

    /// <summary>
    /// Adds more slots to the same action. Dictionary.Add throws ArgumentException for a slot
    /// already recorded, including the one passed to the constructor; slots added before the
    /// throwing entry stay recorded. A null slotDataList throws when enumerated.
    /// </summary>
    public void Add(List<Ins_SlotItemData> slotDataList, Ins_StepItem_LayoutData newStepLayoutData)
    {
        foreach (var slotData in slotDataList)
        {
            m_oldSlotDataToLayoutDataDic.Add(slotData, slotData.StepItem_LayoutData);
        }
        m_newLayoutDataDic = newStepLayoutData;
    }

    /// <summary>
    /// Restores the default layout if this action changed it, then gives each slot back its own
    /// recorded layout.
    /// </summary>
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        if (m_isModifiedDefaultStepLayoutData)
        {
            // This writes a static value, so it affects every user of DefaultLayoutData, not just
            // the recorded slots.
            Ins_StepItem_LayoutData.DefaultLayoutData = m_oldDefaultStepLayoutData;
        }

        foreach(var item in m_oldSlotDataToLayoutDataDic.Keys)
        {
            item.StepItem_LayoutData = m_oldSlotDataToLayoutDataDic[item];
        }
    }

    /// <summary>
    /// Every recorded slot receives the same new layout. Example: slots A and B recorded with L1
    /// and L2, new layout N; redo sets both to N, and undo sets A to L1 and B to L2.
    /// </summary>
    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();

        if (m_isModifiedDefaultStepLayoutData)
        {
            Ins_StepItem_LayoutData.DefaultLayoutData = m_newDefaultStepLayoutData;
        }

        foreach (var item in m_oldSlotDataToLayoutDataDic.Keys)
        {
            item.StepItem_LayoutData = m_newLayoutDataDic;
        }
    }
}

/// <summary>
/// Change StepData step component visibility
/// - StepNumber
/// - PartsList
/// - Submodel
/// </summary>
public class Change_Ins_PageDesign_StepComponentVisibilityAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Shared style whose three visibility flags are changed.
    /// </summary>
    Ins_StyleData m_styleData;
    /// <summary>
    /// Optional step. When it is null, only the style flags change.
    /// </summary>
    Ins_StepItemData m_stepData;
    bool m_oldStepNumber, m_newStepNumber;
    bool m_oldPartsList, m_newPartsList;
    bool m_oldSubModelPreview, m_newSubModelPreview;

    /// <summary>
    /// Old flags are read from styleData rather than stepData, so undo gives an attached step the
    /// style's previous visibility rather than its own.
    /// </summary>
    public Change_Ins_PageDesign_StepComponentVisibilityAction(Ins_StyleData styleData, Ins_StepItemData stepData, 
        bool newStepNumber, bool newPartsList, bool newSubModelPreview)
    {
        m_styleData = styleData;
        m_stepData = stepData;
        m_oldStepNumber = styleData.IsVisibleStepNumber;
        m_oldPartsList = styleData.IsVisiblePartsList;
        m_oldSubModelPreview = styleData.IsVisibleSubmodelPreview;
        m_newStepNumber = newStepNumber;
        m_newPartsList = newPartsList;
        m_newSubModelPreview = newSubModelPreview;
    }

    /// <summary>
    /// Restores the style flags. An attached step is detached from the global style and given the
    /// same restored flags. Example: the edit hid the parts list (true to false); undo sets the
    /// style and the step's IsShow_PartList back to true, with IsStepComponentsUseGlobalStyle
    /// false.
    /// </summary>
    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();

        m_styleData.IsVisibleStepNumber = m_oldStepNumber;
        m_styleData.IsVisiblePartsList = m_oldPartsList;
        m_styleData.IsVisibleSubmodelPreview = m_oldSubModelPreview;

        if(m_stepData != null)
        {
            m_stepData.IsStepComponentsUseGlobalStyle = false;

            m_stepData.IsShowStepNumber = m_oldStepNumber;
            m_stepData.IsShow_PartList = m_oldPartsList;
            m_stepData.IsShowSubmodelPreview = m_oldSubModelPreview;
            
        }
    }

    /// <summary>
    /// Writes only to the style and turns the step's global-style flag back on, leaving its own
    /// IsShow flags as undo last set them.
    /// </summary>
    public override void redo()
    {
        // Called even when no step is attached, unlike the size guide style action.
        ApplyCurrentSelectingItemMeta();

        m_styleData.IsVisibleStepNumber = m_newStepNumber;
        m_styleData.IsVisiblePartsList = m_newPartsList;
        m_styleData.IsVisibleSubmodelPreview = m_newSubModelPreview;

        if (m_stepData != null)
        {
            m_stepData.IsStepComponentsUseGlobalStyle = true;
        }
    }
}
