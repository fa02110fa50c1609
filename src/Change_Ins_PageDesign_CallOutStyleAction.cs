/*
 * Records an undoable edit to the callout style: row layout, background, border, divider,
 * step-number font, multiplier visibility and font, arrow, padding, margin and padding unit. The
 * old snapshot is read only from the shared style record at construction, so the action has to be
 * created before the edit is applied. Redo writes the new snapshot into the style record and, when
 * a callout item was given, marks it as following the global style. Undo writes the old snapshot
 * into the style record and, with an item, also copies that snapshot into the item's own fields
 * and marks it as not following the global style. With no item, only the style record changes and
 * selection metadata is left alone.
 */
using UnityEngine;
public class Change_Ins_PageDesign_CallOutStyleAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Style record whose fields both undo and redo overwrite; it is also the only source of the
    /// old snapshot.
    /// </summary>
    private Ins_StyleData m_styleData;
    /// <summary>
    /// Optional; null means the edit touches only the style record.
    /// </summary>
    private Ins_CallOutItemData m_itemData;

    /// <summary>
    /// Maps to IsSubmodelCalloutAsRows on the style record and to IsCalloutAsRows on the item.
    /// </summary>
    private bool m_oldShowAsRow;
    private bool m_newShowAsRow;

    private bool m_oldIsUsingBackground;
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;

    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;

    private bool m_oldIsShowDivider;
    private bool m_newIsShowDivider;
    private Color m_oldDividerColor;
    private Color m_newDividerColor;
    private int m_oldDividerThickness;
    private int m_newDividerThickness;

    /// <summary>
    /// The step-number font fields read and write the CallOut font properties of both the style
    /// record and the item.
    /// </summary>
    private string m_oldStepNumberFontFamily;
    private string m_newStepNumberFontFamily;
    private FontStyle m_oldStepNumberFontStyle;
    private FontStyle m_newStepNumberFontStyle;
    private int m_oldStepNumberFontSize;
    private int m_newStepNumberFontSize;
    private Color m_oldStepNumberFontColor;
    private Color m_newStepNumberFontColor;

    private bool m_oldIsShowMultiplier;
    private bool m_newIsShowMultiplier;
    private string m_oldMultiplierFontFamily;
    private string m_newMultiplierFontFamily;
    private FontStyle m_oldMultiplierFontStyle;
    private FontStyle m_newMultiplierFontStyle;
    private int m_oldMultiplierFontSize;
    private int m_newMultiplierFontSize;
    private Color m_oldMultiplierFontColor;
    private Color m_newMultiplierFontColor;

    private Ins_StyleHelper.ArrowStyleT m_oldArrowStyle;
    private Ins_StyleHelper.ArrowStyleT m_newArrowStyle;

    private int m_oldArrowThickness;
    private int m_newArrowThickness;

    private Color m_oldArrowColor;
    private Color m_newArrowColor;

    /// <summary>
    /// Padding is a four-component vector while the margin below has only two, and the item's
    /// padding and margin properties take the same shapes.
    /// </summary>
    private Vector4 m_oldPaddingInMili;
    private Vector4 m_newPaddingInMili;

    private Vector2 m_oldMarginInMili;
    private Vector2 m_newMarginInMili;

    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
    /// <summary>
    /// styleData must be non-null, since every old value is read from it at once; callOutItemData
    /// may be null.
    /// </summary>
    public Change_Ins_PageDesign_CallOutStyleAction(Ins_StyleData styleData, Ins_CallOutItemData callOutItemData,
        bool newShowAsRow,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
        bool newShowDivider, Color newDividerColor, int newDividerThickness,
        string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize, Color newStepNumberFontColor,
        bool newIsShowMultiplier,
        string newMultiplierFontFamily, FontStyle newMultiplierFontStyle, int newMultiplierFontSize, Color newMultiplierFontColor,
        Ins_StyleHelper.ArrowStyleT newArrowStyle, int newArrowThickness, Color newArrowColor,
        Vector4 newPadding, Vector2 newMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
    {
        m_styleData = styleData;
        m_itemData = callOutItemData;

        // Every old value comes from the style record, not from the item, even when an item is
        // given; for example, an item whose own border thickness is 3 under a global thickness of
        // 1 records 1.
        m_oldShowAsRow = styleData.IsSubmodelCalloutAsRows;

        m_oldIsUsingBackground = styleData.IsCallOutUseBgColor;
        m_oldBgColor = styleData.CalloutBgColor;

        m_oldIsUsingBorder = styleData.IsCallOutUseBorder;
        m_oldBorderColor = styleData.CalloutBorderColor;
        m_oldBorderThickness = styleData.CalloutBorderThickness;
        m_oldBorderRadius = styleData.CalloutBorderRadius;

        m_oldIsShowDivider = styleData.IsCallOutShowDivider;
        m_oldDividerColor = styleData.CalloutDividerColor;
        m_oldDividerThickness = styleData.CalloutDividerThickness;

        m_oldStepNumberFontFamily = styleData.CallOutFontFamily;
        m_oldStepNumberFontStyle = styleData.CallOutFontStyle;
        m_oldStepNumberFontSize = styleData.CallOutFontSize;
        m_oldStepNumberFontColor = styleData.CallOutFontColor;

        m_oldIsShowMultiplier = styleData.IsVisibleCallOutMultiplier;
        m_oldMultiplierFontFamily = styleData.CallOutMultiplierFontFamily;
        m_oldMultiplierFontStyle = styleData.CallOutMultiplierFontStyle;
        m_oldMultiplierFontSize = styleData.CallOutMultiplierFontSize;
        m_oldMultiplierFontColor = styleData.CallOutMultiplierFontColor;

        m_oldArrowStyle = styleData.CalloutArrowStyle;
        m_oldArrowThickness = styleData.CalloutArrowThickness;
        m_oldArrowColor = styleData.CalloutArrowColor;

        m_oldPaddingInMili = styleData.CalloutPaddingInMili;

        m_oldMarginInMili = styleData.CalloutMarginInMili;

        m_oldPaddingUnit = styleData.PaddingUnit;

        // New values are stored as passed, with no checks here.
        m_newShowAsRow = newShowAsRow;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newIsShowDivider = newShowDivider;
        m_newDividerColor = newDividerColor;
        m_newDividerThickness = newDividerThickness;

        m_newStepNumberFontFamily = newStepNumberFontFamily;
        m_newStepNumberFontStyle = newStepNumberFontStyle;
        m_newStepNumberFontSize = newStepNumberFontSize;
        m_newStepNumberFontColor = newStepNumberFontColor;

        m_newIsShowMultiplier = newIsShowMultiplier;
        m_newMultiplierFontFamily = newMultiplierFontFamily;
        m_newMultiplierFontStyle = newMultiplierFontStyle;
        m_newMultiplierFontSize = newMultiplierFontSize;
        m_newMultiplierFontColor = newMultiplierFontColor;

        m_newArrowStyle = newArrowStyle;
        m_newArrowThickness = newArrowThickness;
        m_newArrowColor = newArrowColor;

        m_newPaddingInMili = newPadding;

        m_newMarginInMili = newMargin;

        m_newPaddingUnit = newPaddingUnit;
    }

    public override void undo()
    {
        // Selection metadata is restored only when an item is involved; a style-only edit leaves
        // it as is.
        if (m_itemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        // The style record is restored first, in the same groups the constructor read, whether or
        // not an item is present.
        m_styleData.IsSubmodelCalloutAsRows = m_oldShowAsRow;

        m_styleData.IsCallOutUseBgColor = m_oldIsUsingBackground;
        m_styleData.CalloutBgColor = m_oldBgColor;

        m_styleData.IsCallOutUseBorder = m_oldIsUsingBorder;
        m_styleData.CalloutBorderColor = m_oldBorderColor;
        m_styleData.CalloutBorderThickness = m_oldBorderThickness;
        m_styleData.CalloutBorderRadius = m_oldBorderRadius;

        m_styleData.IsCallOutShowDivider = m_oldIsShowDivider;
        m_styleData.CalloutDividerColor = m_oldDividerColor;
        m_styleData.CalloutDividerThickness = m_oldDividerThickness;

        m_styleData.CallOutFontFamily = m_oldStepNumberFontFamily;
        m_styleData.CallOutFontStyle = m_oldStepNumberFontStyle;
        m_styleData.CallOutFontSize = m_oldStepNumberFontSize;
        m_styleData.CallOutFontColor = m_oldStepNumberFontColor;

        m_styleData.IsVisibleCallOutMultiplier = m_oldIsShowMultiplier;
        m_styleData.CallOutMultiplierFontFamily = m_oldMultiplierFontFamily;
        m_styleData.CallOutMultiplierFontStyle = m_oldMultiplierFontStyle;
        m_styleData.CallOutMultiplierFontSize = m_oldMultiplierFontSize;
        m_styleData.CallOutMultiplierFontColor = m_oldMultiplierFontColor;

        m_styleData.CalloutArrowStyle = m_oldArrowStyle;
        m_styleData.CalloutArrowThickness = m_oldArrowThickness;
        m_styleData.CalloutArrowColor = m_oldArrowColor;

        m_styleData.CalloutPaddingInMili = m_oldPaddingInMili;

        m_styleData.CalloutMarginInMili = m_oldMarginInMili;

        m_styleData.PaddingUnit = m_oldPaddingUnit;

        // With an item, the same old snapshot is also copied into its own fields, so the item
        // keeps the pre-edit global values as its own settings.
        if (m_itemData != null)
        {
            // Cleared before the fields are filled, leaving the item on its own values after undo.
            // Trace: redo set it to true, undo sets it to false and then copies, for example, the
            // old border color into BorderColor.
            m_itemData.IsUseGlobalStyle = false;

            m_itemData.IsCalloutAsRows = m_oldShowAsRow;

            m_itemData.IsUseBackground = m_oldIsUsingBackground;
            m_itemData.BgColor = m_oldBgColor;

            m_itemData.IsUseBorder = m_oldIsUsingBorder;
            m_itemData.BorderColor = m_oldBorderColor;
            m_itemData.BorderThickness = m_oldBorderThickness;
            m_itemData.BorderRadius = m_oldBorderRadius;

            m_itemData.IsShowDivider = m_oldIsShowDivider;
            m_itemData.DividerColor = m_oldDividerColor;
            m_itemData.DividerThickness = m_oldDividerThickness;

            m_itemData.CallOutFontFamily = m_oldStepNumberFontFamily;
            m_itemData.CallOutFontStyle = m_oldStepNumberFontStyle;
            m_itemData.CallOutFontSize = m_oldStepNumberFontSize;
            m_itemData.CallOutFontColor = m_oldStepNumberFontColor;

            m_itemData.IsShowMultiplier = m_oldIsShowMultiplier;
            m_itemData.MultiplierFontFamily = m_oldMultiplierFontFamily;
            m_itemData.MultiplierFontStyle = m_oldMultiplierFontStyle;
            m_itemData.MultiplierFontSize = m_oldMultiplierFontSize;
            m_itemData.MultiplierFontColor = m_oldMultiplierFontColor;

            m_itemData.ArrowStyle = m_oldArrowStyle;
            m_itemData.ArrowThickness = m_oldArrowThickness;
            m_itemData.ArrowColor = m_oldArrowColor;

            m_itemData.PaddingInMili = m_oldPaddingInMili;

            m_itemData.MarginInMili = m_oldMarginInMili;

            // The item only ever receives the old snapshot; nothing in this class writes the new
            // snapshot into its fields.
            m_itemData.PaddingUnit = m_oldPaddingUnit;
        }
    }

    public override void redo()
    {
        if (m_itemData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }
        // Mirrors undo's style-record restore with the new snapshot.
        m_styleData.IsSubmodelCalloutAsRows = m_newShowAsRow;

        m_styleData.IsCallOutUseBgColor = m_newIsUsingBackground;
        m_styleData.CalloutBgColor = m_newBgColor;

        m_styleData.IsCallOutUseBorder = m_newIsUsingBorder;
        m_styleData.CalloutBorderColor = m_newBorderColor;
        m_styleData.CalloutBorderThickness = m_newBorderThickness;
        m_styleData.CalloutBorderRadius = m_newBorderRadius;

        m_styleData.IsCallOutShowDivider = m_newIsShowDivider;
        m_styleData.CalloutDividerColor = m_newDividerColor;
        m_styleData.CalloutDividerThickness = m_newDividerThickness;

        m_styleData.CallOutFontFamily = m_newStepNumberFontFamily;
        m_styleData.CallOutFontStyle = m_newStepNumberFontStyle;
        m_styleData.CallOutFontSize = m_newStepNumberFontSize;
        m_styleData.CallOutFontColor = m_newStepNumberFontColor;

        m_styleData.IsVisibleCallOutMultiplier = m_newIsShowMultiplier;
        m_styleData.CallOutMultiplierFontFamily = m_newMultiplierFontFamily;
        m_styleData.CallOutMultiplierFontStyle = m_newMultiplierFontStyle;
        m_styleData.CallOutMultiplierFontSize = m_newMultiplierFontSize;
        m_styleData.CallOutMultiplierFontColor = m_newMultiplierFontColor;

        m_styleData.CalloutArrowStyle = m_newArrowStyle;
        m_styleData.CalloutArrowThickness = m_newArrowThickness;
        m_styleData.CalloutArrowColor = m_newArrowColor;

        m_styleData.CalloutPaddingInMili = m_newPaddingInMili;

        m_styleData.CalloutMarginInMili = m_newMarginInMili;

        m_styleData.PaddingUnit = m_newPaddingUnit;

        // Redo only turns the global style back on for the item; its own fields still hold
        // whatever undo last copied into them, so after undo then redo they keep the old values
        // while the flag says to follow the style record.
        if (m_itemData != null)
        {
            m_itemData.IsUseGlobalStyle = true;
        }
    }
}
