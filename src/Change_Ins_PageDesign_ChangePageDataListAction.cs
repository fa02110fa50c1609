/*
 * Records a replacement of pages in the loaded file's page list and reverses it by swapping the
 * removed and added lists in the same ChangePageDataList call, at the same start index.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_PageDesign_ChangePageDataListAction : Ins_PageDesign_UndoAction
{
    private List<Ins_PageItemData> m_removedPageItemData;
    private List<Ins_PageItemData> m_addedPageItemData;

    private int m_startIndex;

    public Change_Ins_PageDesign_ChangePageDataListAction(
        int startIndex,
        List<Ins_PageItemData> removingPageItemData,
        List<Ins_PageItemData> addingPageItemData)
    {
        m_startIndex = startIndex;
        // Both lists are held by reference, not copied, so a caller that edits them after
        // construction changes what undo and redo apply.
        m_removedPageItemData = removingPageItemData;
        m_addedPageItemData = addingPageItemData;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_addedPageItemData, m_removedPageItemData, true);
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_removedPageItemData, m_addedPageItemData, true);
    }
}
