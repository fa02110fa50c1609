/*
 * Moves a BOM item between the content rectangle it had at construction and a new one; undo and
 * redo set ContentRect after applying the current selection's meta data.
 */
using UnityEngine;

public class Change_Ins_PageDesign_BOMItem_TranslationAction : Ins_PageDesign_UndoAction
{
    private Ins_BOMItemData m_itemData = null;

    private Rect m_oldRect;
    private Rect m_newRect;

    // 平移Bom数据文件
    public Change_Ins_PageDesign_BOMItem_TranslationAction(Ins_BOMItemData itemData, Rect newRect)
    {
        m_itemData = itemData;

        // The old rectangle is read here, so the action must be built before the item is moved.
        m_oldRect = itemData.ContentRect;
        m_newRect = newRect;
    }

    public override void undo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.ContentRect = m_oldRect;
    }

    public override void redo()
    {
        // 应用当前meta数据(epUI控件深度设置需要)
        this.ApplyCurrentSelectingItemMeta();

        m_itemData.ContentRect = m_newRect;
    }
}
