/*
 * Records adding or removing one content item in a slot. m_isAdd picks the direction redo takes
 * and undo does the opposite. Both end by calling NotifySlotDataChanged on the slot.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ContentItem_AddDeleteAction : Ins_PageDesign_UndoAction
{

	private Ins_IContentItemData m_itemData;
	private Ins_SlotItemData m_parentSlot;
	private bool m_isAdd;

	public Change_Ins_PageDesign_ContentItem_AddDeleteAction(Ins_SlotItemData parentSlot, Ins_IContentItemData contentData, bool isAdd)
    {
		this.m_parentSlot = parentSlot;
		this.m_itemData = contentData;
		this.m_isAdd = isAdd;
    }

	public override void undo()
    {
		this.ApplyCurrentSelectingItemMeta();
		// For an add, undo removes the item; for a delete, undo re-adds the same object that was
		// stored at construction.
		if (this.m_isAdd)
        {
			this.m_parentSlot.RemoveContentData(this.m_itemData);
		}
		else
        {
			this.m_parentSlot.AddContentData(this.m_itemData);
		}
		this.m_parentSlot.NotifySlotDataChanged();
	}

	public override void redo()
    {
		this.ApplyCurrentSelectingItemMeta();
		if (this.m_isAdd)
        {
			this.m_parentSlot.AddContentData(this.m_itemData);
		}
		else
        {
			this.m_parentSlot.RemoveContentData(this.m_itemData);
		}
		this.m_parentSlot.NotifySlotDataChanged();
    }
}
