/*
 * Records an empty page inserted at a given index. redo inserts the page into its parent at that
 * index and undo removes it again; each then refreshes both meta lists on the current
 * Ins_PageDesign_PageCardList.
 */
using UnityEngine;

public class Change_Ins_PageDesign_EmptyPageAction : Ins_PageDesign_UndoAction
{
	private Ins_PageItemData m_ItemData;
	private int m_index;

	public Change_Ins_PageDesign_EmptyPageAction(Ins_PageItemData itemData, int index)
	{
		this.m_ItemData = itemData;
		this.m_index = index;
	}

	public override void undo()
    {
		this.ApplyCurrentSelectingItemMeta();
		if (this.m_ItemData.ParentInsData != null)
        {
			this.m_ItemData.ParentInsData.RemoveEmptyPage(this.m_ItemData, true);
		}
		Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
		Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
	}

	public override void redo()
    {
		this.ApplyCurrentSelectingItemMeta();
		// Reinserts at the index recorded at construction, so the page returns to the same
		// position as long as the pages before it are unchanged.
		this.m_ItemData.ParentInsData.InsertEmptyPage(this.m_index, this.m_ItemData);
		Ins_PageDesign_PageCardList.Current.UpdatePageMetaList(false);
		Ins_PageDesign_PageCardList.Current.UpdatePageCardMetaList(false);
	}
}
