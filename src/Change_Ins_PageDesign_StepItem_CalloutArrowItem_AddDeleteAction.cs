/// <summary>
/// Adds or deletes a single arrow on a callout as one undo step. The index is used only when
/// inserting: deleting the arrow at 2 and undoing puts it back at position 2. Removal always goes
/// by the arrow object itself.
/// </summary>
public class Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction : Ins_PageDesign_UndoAction
{
	Ins_CalloutArrowItemData m_itemData;
	Ins_CallOutItemData m_parentCallout;

	bool m_isAdd = false;
	int m_index = -1;

	public Change_Ins_PageDesign_StepItem_CalloutArrowItem_AddDeleteAction(Ins_CallOutItemData parentCallout,Ins_CalloutArrowItemData arrowData,int index,bool isAdd)
	{
		m_parentCallout = parentCallout;
		m_itemData = arrowData;
		m_index = index;
		m_isAdd = isAdd;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_isAdd)
		{
			m_parentCallout.RemoveArrowData(m_itemData);
		}
		else
		{
			m_parentCallout.AddArrowData(m_itemData, m_index);
		}

		m_parentCallout.NotifyCalloutDataChanged();
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_isAdd)
		{
			m_parentCallout.AddArrowData(m_itemData, m_index);
		}
		else
		{
			m_parentCallout.RemoveArrowData(m_itemData);
		}

		m_parentCallout.NotifyCalloutDataChanged();
	}
}
