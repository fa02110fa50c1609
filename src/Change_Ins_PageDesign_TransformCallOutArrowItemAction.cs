/*
 * Records a move of a callout arrow. It takes the arrow's current ArrowPosition as the old value
 * when constructed and the given Vector4 as the new one, and undo and redo set ArrowPosition after
 * calling ApplyCurrentSelectingItemMeta.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TransformCallOutArrowItemAction : Ins_PageDesign_UndoAction {
	
	private Ins_CalloutArrowItemData m_itemData;

	private Vector4 m_oldArrowPosition;
	private Vector4 m_newArrowPosition;

	public Change_Ins_PageDesign_TransformCallOutArrowItemAction(Ins_CalloutArrowItemData calloutArrowData, Vector4 newPosition)
	{
		m_itemData = calloutArrowData;

		m_oldArrowPosition = m_itemData.ArrowPosition;
		m_newArrowPosition = newPosition;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta ();
		m_itemData.ArrowPosition = m_oldArrowPosition;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta ();
		m_itemData.ArrowPosition = m_newArrowPosition;
	}

}
