/*
 * Adds or removes a batch of arrows on one callout as a single undo step. The isAdd flag picks the
 * direction: undo reverses the original operation and redo repeats it.
 */
using System.Collections.Generic;

public class Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction : Ins_PageDesign_UndoAction
{
	List<Ins_CalloutArrowItemData> m_itemDataList;
	Ins_CallOutItemData m_parentCallout;

	bool m_isAdd = false;

	public Change_Ins_PageDesign_StepItem_CallOutProperties_ChangeNumArrowsAction(Ins_CallOutItemData parentCallout,List<Ins_CalloutArrowItemData> arrowDataList,bool isAdd)
	{
		m_parentCallout = parentCallout;
		// The caller's list object itself is kept, not a copy, so it must stay unchanged after the
		// action is built.
		m_itemDataList = arrowDataList;
		m_isAdd = isAdd;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_isAdd)
		{
			m_parentCallout.RemoveArrowData(m_itemDataList);
		}
		else
		{
			m_parentCallout.AddArrowData(m_itemDataList);
		}

		m_parentCallout.NotifyCalloutDataChanged();
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_isAdd)
		{
			m_parentCallout.AddArrowData(m_itemDataList);
		}
		else
		{
			m_parentCallout.RemoveArrowData(m_itemDataList);
		}

		m_parentCallout.NotifyCalloutDataChanged();
	}
}
