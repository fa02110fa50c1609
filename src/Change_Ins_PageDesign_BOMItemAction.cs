/*
 * Records one undoable edit to a bill-of-materials item's layout and styling: row or column
 * layout, ordering, background, border, scale, id style, font, padding with its unit, and margin.
 * The constructor reads every current setting off the item as the old snapshot and stores the
 * supplied values as the new one, so it has to run before the edit is applied; built afterwards,
 * both snapshots would match and undo would change nothing. undo and redo each restore the base
 * class's selection metadata, then pass one full snapshot to a single wrapper call that writes it
 * onto the item.
 */
using UnityEngine;

public class Change_Ins_PageDesign_BOMItemAction : Ins_PageDesign_UndoAction
{
    /// <summary>
    /// Held by reference, so undo and redo write back into the same live item object that was
    /// passed in, and into the other pages of its bill of materials.
    /// </summary>
    private Ins_BOMItemData m_itemData;

    private bool m_oldIsShowAsRows;
    private bool m_newIsShowAsRows;

    private Ins_BOMItemData.OrderT m_oldOrderType;
    private Ins_BOMItemData.OrderT m_newOrderType;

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

    private float m_oldItemScale;
    private float m_newItemScale;

    private Ins_BOMItemData.IdStyleT m_oldIdStyle;
    private Ins_BOMItemData.IdStyleT m_newIdStyle;

    private string m_oldFontFamily;
    private string m_newFontFamily;
    private FontStyle m_oldFontStyle;
    private FontStyle m_newFontStyle;
    private int m_oldFontSize;
    private int m_newFontSize;
    private Color m_oldFontColor;
    private Color m_newFontColor;

    private Vector4 m_oldPaddingInMili;
    private Vector4 m_newPaddingInMili;

    /// <summary>
    /// The padding unit is kept beside the padding vector so undo and redo restore the padding
    /// numbers and their unit as a pair.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    private Vector4 m_oldMarginInMili;
    private Vector4 m_newMarginInMili;
    public Change_Ins_PageDesign_BOMItemAction(Ins_BOMItemData bomData,
        bool newIsShowAsRows,
        Ins_BOMItemData.OrderT newOrder,
        bool newUseBGColor, Color newBGColor,
        bool newUseBorder, Color newBordercolor,
        int newBorderThickness, int newBorderRadius,
        float newScale, Ins_BOMItemData.IdStyleT newIdStyle,
        string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,
        Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit, Vector4 newMargin)
    {
        // Only the reference is kept; every old value below is a bool, enum, int, float, string or
        // Unity struct read right now, so later edits to the item cannot change what undo
        // restores.
        m_itemData = bomData;

        m_oldIsShowAsRows = bomData.IsShownAsRow;
        m_oldOrderType = bomData.OrderType;

        m_oldIsUsingBackground = bomData.IsUseBackground;
        m_oldBgColor = bomData.BackgroundColor;

        m_oldIsUsingBorder = bomData.IsUseBorder;
        m_oldBorderColor = bomData.BorderColor;
        m_oldBorderThickness = bomData.BorderThickness;
        m_oldBorderRadius = bomData.BorderRadius;

        m_oldItemScale = bomData.ItemScale;
        m_oldIdStyle = bomData.IdStyle;

        m_oldFontFamily = bomData.FontFamilty;
        m_oldFontStyle = bomData.FontStyle;
        m_oldFontSize = bomData.FontSize;
        m_oldFontColor = bomData.FontColor;

        m_oldPaddingInMili = bomData.PaddingInMili;

        m_oldPaddingUnit = bomData.PaddingUnit;

        m_oldMarginInMili = bomData.MarginInMili;

        // New values are stored as passed, with no checks or clamping here.
        m_newIsShowAsRows = newIsShowAsRows;
        m_newOrderType = newOrder;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newItemScale = newScale;

        m_newIdStyle = newIdStyle;

        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;

        m_newPaddingInMili = newPadding;

        m_newPaddingUnit = newPaddingUnit;

        m_newMarginInMili = newMargin;
    }

    public override void undo()
    {
        // Selection metadata is restored first, before the item changes, in both undo and redo.
        ApplyCurrentSelectingItemMeta();
        // Arguments are positional and must stay in the wrapper's parameter order; swapping two of
        // the same type, such as border thickness and radius or two of the colors, would still
        // compile but write values into each other's fields. The trailing false is the same in
        // redo.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(m_itemData, m_oldIsShowAsRows, m_oldOrderType, m_oldIsUsingBackground, m_oldBgColor, m_oldIsUsingBorder, m_oldBorderColor, m_oldBorderThickness, m_oldBorderRadius, m_oldItemScale, m_oldIdStyle, m_oldFontFamily, m_oldFontStyle, m_oldFontSize, m_oldFontColor, m_oldPaddingInMili, m_oldPaddingUnit, m_oldMarginInMili, false);
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        // Same call as undo with the new snapshot, so redo after undo returns the item to the
        // values the constructor was given.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(m_itemData, m_newIsShowAsRows, m_newOrderType, m_newIsUsingBackground, m_newBgColor, m_newIsUsingBorder, m_newBorderColor, m_newBorderThickness, m_newBorderRadius, m_newItemScale, m_newIdStyle, m_newFontFamily, m_newFontStyle, m_newFontSize, m_newFontColor, m_newPaddingInMili, m_newPaddingUnit, m_newMarginInMili, false);
    }
}
