/*
 * Moves a step's view by changing its target position offset, together with the flag that forces
 * that offset, as one undo step. Both old values are read from the step in the constructor, so
 * build the action before the move is applied.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_MoveStepViewAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_itemData;

	Vector3 m_oldPos;

	Vector3 m_newPos;

	bool m_oldIsForced;
	bool m_newIsForced;

	public Change_Ins_PageDesign_StepItem_MoveStepViewAction(Ins_StepItemData stepData, Vector3 newPos,bool newIsForced)
	{
		m_itemData = stepData;

		m_oldPos = stepData.TargetPosOffset;

		m_newPos = newPos;

		m_oldIsForced = stepData.IsForcedTargetPosOffset;
		m_newIsForced = newIsForced;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.TargetPosOffset = m_oldPos;
		m_itemData.IsForcedTargetPosOffset = m_oldIsForced;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.TargetPosOffset = m_newPos;
		m_itemData.IsForcedTargetPosOffset = m_newIsForced;
	}
}
