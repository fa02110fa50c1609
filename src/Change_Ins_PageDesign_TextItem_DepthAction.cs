/*
 * Records a text item's depth change; undo and redo set Depth and then call
 * NotifyComponenetDepthChanged.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TextItem_DepthAction : Ins_PageDesign_UndoAction {
	
	private Ins_TextItemData m_itemData;

	private int m_oldDepth;
	private int m_newDepth;

	public Change_Ins_PageDesign_TextItem_DepthAction(Ins_TextItemData textData, int oldDepth, int newDepth)
	{
		m_itemData = textData;

		m_oldDepth = oldDepth;
		m_newDepth = newDepth;
		// The two given depths are pushed one step apart in opposite directions. Old 3 and new 5
		// are stored as 2 and 6, and old 5 and new 3 as 6 and 2. Equal depths of 4 and 4 fall to
		// the else branch and become old 5 and new 3.
		if (m_newDepth > m_oldDepth) {
			m_newDepth++;
			m_oldDepth--;
		} else {
			m_newDepth--;
			m_oldDepth++;
		}
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta ();
		m_itemData.Depth = m_oldDepth;
		m_itemData.NotifyComponenetDepthChanged ();
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta ();
		m_itemData.Depth = m_newDepth;
		m_itemData.NotifyComponenetDepthChanged ();
	}

}
