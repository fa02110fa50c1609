/// <summary>
/// Changes the depth of one component of a step as an undo step. Both depths come from the caller,
/// and the component type chooses which depth property is written: StepPreview, StepNumber,
/// SubModelPreview or PartsList.
/// </summary>
public class Change_Ins_PageDesign_StepItem_StepComponentDepthAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_itemData;

	Ins_StepItem_ComponentT m_componentType;

	int m_oldDepth;
	int m_newDepth;

	/// <summary>
	/// Because the old depth is passed in rather than read from the step, the action can be built
	/// after the depth has already been changed.
	/// </summary>
	public Change_Ins_PageDesign_StepItem_StepComponentDepthAction(Ins_StepItemData stepData,Ins_StepItem_ComponentT componentType, int oldDepth, int newDepth)
	{
		m_itemData = stepData;
		m_componentType = componentType;
		m_oldDepth = oldDepth;
		m_newDepth = newDepth;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		// Only the first matching branch runs; a component type other than these four changes
		// nothing, in undo or in redo.
		if (m_componentType == Ins_StepItem_ComponentT.StepPreview)
		{
			m_itemData.StepPreviewDepth = m_oldDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.StepNumber)
		{
			m_itemData.StepNumberDepth = m_oldDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.SubModelPreview)
		{
			m_itemData.SubModelPreviewDepth = m_oldDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.PartsList)
		{
			m_itemData.PartsListDepth = m_oldDepth;
		}

	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_componentType == Ins_StepItem_ComponentT.StepPreview)
		{
			m_itemData.StepPreviewDepth = m_newDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.StepNumber)
		{
			m_itemData.StepNumberDepth = m_newDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.SubModelPreview)
		{
			m_itemData.SubModelPreviewDepth = m_newDepth;
		}
		else if (m_componentType == Ins_StepItem_ComponentT.PartsList)
		{
			m_itemData.PartsListDepth = m_newDepth;
		}
	}

}
