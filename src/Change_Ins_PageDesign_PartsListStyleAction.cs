/*
 * Records a change to the parts-list fields of a shared Ins_StyleData, optionally tied to one
 * Ins_StepItemData, so it can be undone and redone. The constructor reads the style's current
 * values and stores the requested ones without writing anything. redo writes the new values into
 * the style and marks the step as using the global parts-list style. undo writes the old values
 * back into the style; when a step is given, it also detaches the step and copies those same old
 * values onto the step's own fields. The style's PaddingUnit is the same property that the page
 * style action writes.
 */
using UnityEngine;

public class Change_Ins_PageDesign_PartsListStyleAction : Ins_PageDesign_UndoAction
{
    // 対象のスタイル
    private Ins_StyleData m_styleData;
    /// <summary>
    /// May be null. The step is written, and ApplyCurrentSelectingItemMeta is called, only when it
    /// is set.
    /// </summary>
    private Ins_StepItemData m_StepData;

    // 古い値を保存
    private bool m_oldVisible;
    /// <summary>
    /// Visibility is kept only on the style; undo never copies it to the step.
    /// </summary>
    private bool m_newVisible;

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
    private string m_oldFontFamily;
    private string m_newFontFamily;
    private FontStyle m_oldFontStyle;
    private FontStyle m_newFontStyle;
    private int m_oldFontSize;
    private int m_newFontSize;
    private Color m_oldFontColor;
    private Color m_newFontColor;
    private Vector2 m_oldFontOffsetInMili;
    private Vector2 m_newFontOffsetInMili;

    private Vector4 m_oldPaddingInMili;
    private Vector4 m_NewPaddingInMili;
    private Vector2 m_oldSpacingInMili;
    private Vector2 m_newSpacingInMili;
    /// <summary>
    /// Saved from and restored to styleData.PaddingUnit, which the page style action also writes
    /// for its slot spacing.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
    private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

    /// <summary>
    /// Snapshots come from styleData only; the step's own values are never read, so undo cannot
    /// return the step to its earlier per-step settings. styleData must be non-null, while stepData
    /// may be null. Build the action before applying the new values, or old equals new.
    /// </summary>
    public Change_Ins_PageDesign_PartsListStyleAction(
            Ins_StyleData styleData,
            Ins_StepItemData stepData,
            bool newVisible,
            bool newUseBGColor, Color newBGColor,
            bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius,
            float newScale,
            string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector2 newFontOffset,
            Vector4 newPadding, Vector2 newSpacing, Ins_StyleHelper.LengthUnitT newPaddingUnit
        )
    {
        // 現在の値を保存
        m_styleData = styleData;
        m_StepData = stepData;

        m_oldVisible = styleData.IsVisiblePartsList;

        m_oldIsUsingBackground = styleData.IsPartsListUseBgColor;
        m_oldBgColor = styleData.PartsListBgColor;

        m_oldIsUsingBorder = styleData.IsPartsListUseBorder;
        m_oldBorderColor = styleData.PartsListBorderColor;
        m_oldBorderThickness = styleData.PartsListBorderThickness;
        m_oldBorderRadius = styleData.PartsListBorderRadius;

        m_oldItemScale = styleData.PartsListPartScale;
        m_oldFontFamily = styleData.PartsListFontFamily;
        m_oldFontStyle = styleData.PartsListFontStyle;
        m_oldFontSize = styleData.PartsListFontSize;
        m_oldFontColor = styleData.PartsListFontColor;
        m_oldFontOffsetInMili = styleData.PartsListFontOffsetInMili;

        m_oldPaddingInMili = styleData.PartsListPaddingInMili;
        m_oldSpacingInMili = styleData.PartsListSpacingInMili;
        m_oldPaddingUnit = styleData.PaddingUnit;

        // 新しい値を保存
        m_newVisible = newVisible;

        m_newIsUsingBackground = newUseBGColor;
        m_newBgColor = newBGColor;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBordercolor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newItemScale = newScale;
        m_newFontFamily = newFontFamily;
        m_newFontStyle = newFontStyle;
        m_newFontSize = newFontSize;
        m_newFontColor = newFontColor;
        m_newFontOffsetInMili = newFontOffset;

        m_NewPaddingInMili = newPadding;
        m_newSpacingInMili = newSpacing;
        m_newPaddingUnit = newPaddingUnit;
    }


    // アンドゥ
    public override void undo()
    {
        // Runs only when a step is attached, and before any value changes.
        if (m_StepData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        // 古い値に戻す
        m_styleData.IsVisiblePartsList = m_oldVisible;

        m_styleData.IsPartsListUseBgColor = m_oldIsUsingBackground;
        m_styleData.PartsListBgColor = m_oldBgColor;

        m_styleData.IsPartsListUseBorder = m_oldIsUsingBorder;
        m_styleData.PartsListBorderColor = m_oldBorderColor;
        m_styleData.PartsListBorderThickness = m_oldBorderThickness;
        m_styleData.PartsListBorderRadius = m_oldBorderRadius;

        m_styleData.PartsListPartScale = m_oldItemScale;
        m_styleData.PartsListFontFamily = m_oldFontFamily;
        m_styleData.PartsListFontStyle = m_oldFontStyle;
        m_styleData.PartsListFontSize = m_oldFontSize;
        m_styleData.PartsListFontColor = m_oldFontColor;
        m_styleData.PartsListFontOffsetInMili = m_oldFontOffsetInMili;

        m_styleData.PartsListPaddingInMili = m_oldPaddingInMili;
        m_styleData.PartsListSpacingInMili = m_oldSpacingInMili;
        m_styleData.PaddingUnit = m_oldPaddingUnit;

        // The step is detached from the global parts-list style and given the old values just
        // restored to the style, so its own fields match the style's previous look. The step's
        // flag is IsPartsListUseBackground, while the style's is IsPartsListUseBgColor.
        if (m_StepData != null)
        {
            m_StepData.IsPartsListUseGlobalStyle = false;
            m_StepData.IsPartsListUseBackground = m_oldIsUsingBackground;
            m_StepData.PartsListBgColor = m_oldBgColor;
            m_StepData.IsPartsListUseBorder = m_oldIsUsingBorder;
            m_StepData.PartsListBorderColor = m_oldBorderColor;
            m_StepData.PartsListBorderThickness = m_oldBorderThickness;
            m_StepData.PartsListBorderRadius = m_oldBorderRadius;
            m_StepData.PartsListPartScale = m_oldItemScale;
            m_StepData.PartsListFontFamily = m_oldFontFamily;
            m_StepData.PartsListFontStyle = m_oldFontStyle;
            m_StepData.PartsListFontSize = m_oldFontSize;
            m_StepData.PartsListFontColor = m_oldFontColor;
            m_StepData.PartsListFontOffsetInMili = m_oldFontOffsetInMili;
            m_StepData.PartsListPaddingInMili = m_oldPaddingInMili;
            m_StepData.PartsListSpacingInMili = m_oldSpacingInMili;
            // The step has its own PaddingUnit, set here to the unit the style had before the
            // change.
            m_StepData.PaddingUnit = m_oldPaddingUnit;
        }
    }

    // リドゥ
    public override void redo()
    {
        // Same guard as undo, applied before the style is written.
        if (m_StepData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        // 新しい値に戻す
        m_styleData.IsVisiblePartsList = m_newVisible;

        m_styleData.IsPartsListUseBgColor = m_newIsUsingBackground;
        m_styleData.PartsListBgColor = m_newBgColor;

        m_styleData.IsPartsListUseBorder = m_newIsUsingBorder;
        m_styleData.PartsListBorderColor = m_newBorderColor;
        m_styleData.PartsListBorderThickness = m_newBorderThickness;
        m_styleData.PartsListBorderRadius = m_newBorderRadius;

        m_styleData.PartsListPartScale = m_newItemScale;
        m_styleData.PartsListFontFamily = m_newFontFamily;
        m_styleData.PartsListFontStyle = m_newFontStyle;
        m_styleData.PartsListFontSize = m_newFontSize;
        m_styleData.PartsListFontColor = m_newFontColor;
        m_styleData.PartsListFontOffsetInMili = m_newFontOffsetInMili;

        m_styleData.PartsListPaddingInMili = m_NewPaddingInMili;
        m_styleData.PartsListSpacingInMili = m_newSpacingInMili;
        m_styleData.PaddingUnit = m_newPaddingUnit;

        // The flag is always set to true, whatever it held before the action. The step fields
        // written by undo stay in place.
        if (m_StepData != null)
        {
            m_StepData.IsPartsListUseGlobalStyle = true;
        }
    }
}
