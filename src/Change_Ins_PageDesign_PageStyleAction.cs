/*
 * Records a change to the page-level fields of a shared Ins_StyleData so it can be undone and
 * redone, optionally tied to one Ins_PageItemData. The constructor only reads: it snapshots the
 * style's current values and stores the requested ones, and nothing is written until redo or undo
 * runs. redo writes the new values into the style and marks the page as using the global style.
 * undo writes the old values back into the style; when a page is given, it also detaches that page
 * and copies the new values onto it, so that page keeps the look the change gave it.
 */
using UnityEngine;

//--- ページ背景のスタイル変更アクションクラス ---
public class Change_Ins_PageDesign_PageStyleAction : Ins_PageDesign_UndoAction
{
    // 対象のスタイル
    private Ins_StyleData m_styleData;

    /// <summary>
    /// May be null. Every use in undo and redo is guarded, and without a page only the style is
    /// touched.
    /// </summary>
    private Ins_PageItemData m_pageData;


    // 古い値を保存
    private bool m_oldIsUsingBackground;
    /// <summary>
    /// Each old/new pair below holds one style property: the old value is read from the style in
    /// the constructor, the new one comes from the arguments.
    /// </summary>
    private bool m_newIsUsingBackground;
    private Color m_oldBgColor;
    private Color m_newBgColor;
    private string m_oldBgImageFileName;
    private string m_newBgImageFileName;
    private Ins_ImageDisplayT m_oldImageDisplayType;
    private Ins_ImageDisplayT m_newImageDisplayType;
    private float m_oldImageScale;
    private float m_newImageScale;

    // 古い値を保存
    private bool m_oldIsUsingBorder;
    private bool m_newIsUsingBorder;
    private Color m_oldBorderColor;
    private Color m_newBorderColor;
    private int m_oldBorderThickness;
    private int m_newBorderThickness;
    private int m_oldBorderRadius;
    private int m_newBorderRadius;

    private bool m_oldUseLineSeparator_Columns;
    private bool m_newUseLineSeparator_Columns;
    private bool m_oldUseLineSeparator_Rows;
    private bool m_newUseLineSeparator_Rows;
    private int m_oldLineSeparator_Thickness;
    private int m_newLineSeparator_Thickness;
    private Color m_oldLineSeparator_Color;
    private Color m_newLineSeparator_Color;

    private Vector2 m_oldSlotSpacing;
    private Vector2 m_newSlotSpacing;
    /// <summary>
    /// On the style these map to PaddingUnit, but on the page to PageSlotSpacingUnit.
    /// Change_Ins_PageDesign_PartsListStyleAction writes the same PaddingUnit style property.
    /// </summary>
    private Ins_StyleHelper.LengthUnitT m_oldUnit;
    private Ins_StyleHelper.LengthUnitT m_newUnit;

    /// <summary>
    /// styleData must be non-null, or the first read throws. The snapshot must be taken before the
    /// new values reach the style; if the action is built afterwards, old and new match and undo
    /// restores nothing. The page's own fields are not snapshotted, because neither undo nor redo
    /// restores them.
    /// </summary>
    public Change_Ins_PageDesign_PageStyleAction(
            Ins_StyleData styleData,
            Ins_PageItemData pageData,
            bool newUseColor, Color newColor,
            string newImage, Ins_ImageDisplayT newDisplayType, float newScale,
            bool newUseBorder, Color newBorderColor, int newBorderThickness, int newBorderRadius,
            bool newUseLineSeparator_Columns, bool newUseLineSeparator_Rows,
            int newLineSeparatorThickness, Color newLineSeparatorColor,
            Vector2 newSlotSpacing, Ins_StyleHelper.LengthUnitT newUnit
        )
    {
        // 現在の値を保存
        m_styleData = styleData;
        m_pageData = pageData;

        m_oldIsUsingBackground = styleData.IsPageUseBgColor;
        m_oldBgColor = styleData.PageBgColor;
        m_oldBgImageFileName = styleData.PageBgImage;
        m_oldImageDisplayType = styleData.PageBgImageDisplayType;
        m_oldImageScale = styleData.PageBgImageScale;

        m_oldIsUsingBorder = styleData.IsPageUseBorder;
        m_oldBorderColor = styleData.PageBorderColor;
        m_oldBorderThickness = styleData.PageBorderThickness;
        m_oldBorderRadius = styleData.PageBorderRadius;

        m_oldUseLineSeparator_Columns = styleData.IsPageUseLineSeparator_Columns;
        m_oldUseLineSeparator_Rows = styleData.IsPageUseLineSeparator_Rows;
        m_oldLineSeparator_Thickness = styleData.PageLineSeparatorThickness;
        m_oldLineSeparator_Color = styleData.PageLineSeparatorColor;

        m_oldSlotSpacing = styleData.PageSlotSpacingInMili;
        m_oldUnit = styleData.PaddingUnit;

        // 新しい値を保存
        m_newIsUsingBackground = newUseColor;
        m_newBgColor = newColor;
        m_newBgImageFileName = newImage;
        m_newImageDisplayType = newDisplayType;
        m_newImageScale = newScale;

        m_newIsUsingBorder = newUseBorder;
        m_newBorderColor = newBorderColor;
        m_newBorderThickness = newBorderThickness;
        m_newBorderRadius = newBorderRadius;

        m_newUseLineSeparator_Columns = newUseLineSeparator_Columns;
        m_newUseLineSeparator_Rows = newUseLineSeparator_Rows;
        m_newLineSeparator_Thickness = newLineSeparatorThickness;
        m_newLineSeparator_Color = newLineSeparatorColor;

        m_newSlotSpacing = newSlotSpacing;
        m_newUnit = newUnit;
    }


    // アンドゥ
    public override void undo()
    {
        // Runs only when a page is attached, and before any value is written.
        if (m_pageData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }

        // 古い値に戻す
        m_styleData.IsPageUseBgColor = m_oldIsUsingBackground;
        m_styleData.PageBgColor = m_oldBgColor;
        m_styleData.PageBgImage = m_oldBgImageFileName;
        m_styleData.PageBgImageDisplayType = m_oldImageDisplayType;
        m_styleData.PageBgImageScale = m_oldImageScale;

        m_styleData.IsPageUseBorder = m_oldIsUsingBorder;
        m_styleData.PageBorderColor = m_oldBorderColor;
        m_styleData.PageBorderThickness = m_oldBorderThickness;
        m_styleData.PageBorderRadius = m_oldBorderRadius;

        m_styleData.IsPageUseLineSeparator_Columns = m_oldUseLineSeparator_Columns;
        m_styleData.IsPageUseLineSeparator_Rows = m_oldUseLineSeparator_Rows;
        m_styleData.PageLineSeparatorThickness = m_oldLineSeparator_Thickness;
        m_styleData.PageLineSeparatorColor = m_oldLineSeparator_Color;

        m_styleData.PageSlotSpacingInMili = m_oldSlotSpacing;
        m_styleData.PaddingUnit = m_oldUnit;

        // The page is switched off the global style and given the new values. After undo, the
        // style has its old look while this page alone keeps the new one. The page's own earlier
        // values are not brought back.
        if (m_pageData != null)
        {
            m_pageData.IsUseGlobalStyle = false;
            m_pageData.IsPageUseBgColor = m_newIsUsingBackground;
            m_pageData.PageBgColor = m_newBgColor;
            m_pageData.PageBgImage = m_newBgImageFileName;
            m_pageData.PageBgImageDisplayType = m_newImageDisplayType;
            m_pageData.PageBgImageScale = m_newImageScale;

            m_pageData.IsPageUseBorder = m_newIsUsingBorder;
            m_pageData.PageBorderColor = m_newBorderColor;
            m_pageData.PageBorderThickness = m_newBorderThickness;
            m_pageData.PageBorderRadius = m_newBorderRadius;

            m_pageData.IsPageUseLineSeparator_Columns = m_newUseLineSeparator_Columns;
            m_pageData.IsPageUseLineSeparator_Rows = m_newUseLineSeparator_Rows;
            m_pageData.PageLineSeparatorThickness = m_newLineSeparator_Thickness;
            m_pageData.PageLineSeparatorColor = m_newLineSeparator_Color;

            m_pageData.PageSlotSpacingInMili = m_newSlotSpacing;
            // The page keeps its unit in PageSlotSpacingUnit, not in PaddingUnit as the style
            // does.
            m_pageData.PageSlotSpacingUnit = m_newUnit;
        }
    }

    // リドゥ
    public override void redo()
    {
        // Same guard and same order as undo: the call comes before any write.
        if (m_pageData != null)
        {
            ApplyCurrentSelectingItemMeta();
        }


        // 新しい値に戻す
        m_styleData.IsPageUseBgColor = m_newIsUsingBackground;
        m_styleData.PageBgColor = m_newBgColor;
        m_styleData.PageBgImage = m_newBgImageFileName;
        m_styleData.PageBgImageDisplayType = m_newImageDisplayType;
        m_styleData.PageBgImageScale = m_newImageScale;

        m_styleData.IsPageUseBorder = m_newIsUsingBorder;
        m_styleData.PageBorderColor = m_newBorderColor;
        m_styleData.PageBorderThickness = m_newBorderThickness;
        m_styleData.PageBorderRadius = m_newBorderRadius;

        m_styleData.IsPageUseLineSeparator_Columns = m_newUseLineSeparator_Columns;
        m_styleData.IsPageUseLineSeparator_Rows = m_newUseLineSeparator_Rows;
        m_styleData.PageLineSeparatorThickness = m_newLineSeparator_Thickness;
        m_styleData.PageLineSeparatorColor = m_newLineSeparator_Color;

        m_styleData.PageSlotSpacingInMili = m_newSlotSpacing;
        m_styleData.PaddingUnit = m_newUnit;

        // Redo sets the page back to the global style, no matter what IsUseGlobalStyle held before
        // the action. The page fields written by undo are left as they are.
        if (m_pageData != null)
        {
            m_pageData.IsUseGlobalStyle = true;
        }
    }

}
