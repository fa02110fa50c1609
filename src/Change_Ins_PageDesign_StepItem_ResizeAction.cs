/*
 * Undo step for resizing a step item's content. It swaps ContentRectOffset between the value read
 * at construction and the new rect passed in, so build it before the new rect is applied.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_ResizeAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_itemData;

	Rect m_oldRectOffset;
	Rect m_newRectOffset;
	int m_newDepth;

	public Change_Ins_PageDesign_StepItem_ResizeAction(Ins_StepItemData itemData,Rect newRectOffset)
	{
		m_itemData = itemData;
		m_oldRectOffset = itemData.ContentRectOffset;
		m_newRectOffset = newRectOffset;

	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.ContentRectOffset = m_oldRectOffset;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.ContentRectOffset = m_newRectOffset;
	}
}
