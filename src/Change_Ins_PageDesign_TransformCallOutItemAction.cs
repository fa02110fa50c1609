/*
 * Keeps the callout's content rectangle from before and after a layout change, and optionally its
 * grid items-per-line count. Undo and redo first restore the page-design selection that the base
 * class captured, then write the matching snapshot back onto the shared callout data object.
 */
using UnityEngine;

/// <summary>
/// 改动callout的布局
/// </summary>
public class Change_Ins_PageDesign_TransformCallOutItemAction : Ins_PageDesign_UndoAction {
    private Ins_CallOutItemData m_itemData;
    private Rect m_oldContentRect;
    private Rect m_newContentRect;
    /// <summary>
    /// -1 means "not recorded". Only the second constructor sets real values, so actions built from
    /// a rectangle alone leave the grid count as it is on undo and redo.
    /// </summary>
    private int m_oldGridMaxPerLine = -1;
    private int m_newGridMaxPerLine = -1;

    public Change_Ins_PageDesign_TransformCallOutItemAction (Ins_CallOutItemData calloutData, Rect newRect) {
        m_itemData = calloutData;
        m_oldContentRect = calloutData.CalloutRect;
        m_newContentRect = newRect;
    }

    public Change_Ins_PageDesign_TransformCallOutItemAction (Ins_CallOutItemData calloutData, int gridMaxPerLine, Rect newRect) {
        m_itemData = calloutData;
        m_oldGridMaxPerLine = calloutData.CalloutGridMaxPerLine;
        m_oldContentRect = calloutData.CalloutRect;

        m_newGridMaxPerLine = gridMaxPerLine;
        m_newContentRect = newRect;
    }

    public override void undo () {
        ApplyCurrentSelectingItemMeta ();
        m_itemData.CalloutRect = m_oldContentRect;

        if (m_oldGridMaxPerLine != -1) {
            m_itemData.CalloutGridMaxPerLine = m_oldGridMaxPerLine;
        }
    }

    public override void redo () {
        ApplyCurrentSelectingItemMeta ();
        m_itemData.CalloutRect = m_newContentRect;

        if (m_newGridMaxPerLine != -1) {
            m_itemData.CalloutGridMaxPerLine = m_newGridMaxPerLine;
        }
    }
}
