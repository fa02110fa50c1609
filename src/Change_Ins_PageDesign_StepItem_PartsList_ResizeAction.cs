/*
 * Undo step for resizing a step's parts list. Both rects come from the caller, so the action may
 * be built after PartListRect already holds the new size.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_PartsList_ResizeAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_itemData;

	Rect m_oldRect;
	Rect m_newRect;

	public Change_Ins_PageDesign_StepItem_PartsList_ResizeAction(Ins_StepItemData itemData, Rect oldRect,Rect newRect)
	{
		m_itemData = itemData;
		m_oldRect = oldRect;
		m_newRect = newRect;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.PartListRect = m_oldRect;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.PartListRect = m_newRect;
	}
}
