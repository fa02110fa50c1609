/*
 * Records a callout change as a replacement of pages in the loaded file's page list, starting at a
 * fixed index. Redo swaps the removed page items for the added ones through ChangePageDataList;
 * undo passes the two lists the other way round to put the removed pages back.
 */
using System.Collections.Generic;
using UnityEngine;

public class Change_Ins_PageDesign_ChangeCallOutAction : Ins_PageDesign_UndoAction
{
    private List<Ins_PageItemData> m_removedPageItemData;
    private List<Ins_PageItemData> m_addedPageItemData;

    private Ins_SerializedLDrawStep m_callOutRoot;

    private int m_startIndex;

    private bool m_toSteps;
    public Change_Ins_PageDesign_ChangeCallOutAction(
        int startIndex,
        List<Ins_PageItemData> removingPageItemData,
        List<Ins_PageItemData> addingPageItemData,
        Ins_SerializedLDrawStep callOutRoot,
        bool toSteps)
    {
        m_startIndex = startIndex;
        m_removedPageItemData = removingPageItemData;
        m_addedPageItemData = addingPageItemData;
        m_callOutRoot = callOutRoot;
        m_toSteps = toSteps;
    }

    public override void undo()
    {
        ApplyCurrentSelectingItemMeta();
        // Roles swap here: the added pages go in the removal slot and the removed ones in the
        // insertion slot, both at m_startIndex.
        BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_addedPageItemData, m_removedPageItemData, true);
    }

    public override void redo()
    {
        ApplyCurrentSelectingItemMeta();
        BelleMex.Instance.LoadedFile.InsData.ChangePageDataList(m_startIndex, m_removedPageItemData, m_addedPageItemData, true);
    }
}
