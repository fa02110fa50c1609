/// <summary>
/// Switches which parts of a step are shown (the step number, the parts list and the submodel
/// preview) plus the flag for using the global style, as one undo step. Old values are read from
/// the step in the constructor, so build the action before applying the change. Undo and redo each
/// call the inherited ApplyCurrentSelectingItemMeta and write the global-style flag after the three
/// visibility flags.
/// </summary>
public class Change_Ins_PageDesign_StepItem_StepComponentAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_itemData;

	bool m_oldGlobalStyle;
	bool m_newGlobalStyle;

	bool m_oldStepNumber;
	bool m_newStepNumber;
	bool m_oldPartsList;
	bool m_newPartsList;
	bool m_oldSubModelPreview;
	bool m_newSubModelPreview;

	public Change_Ins_PageDesign_StepItem_StepComponentAction(Ins_StepItemData currentStepData,bool useGlobalStyle,bool stepNumber, bool partsList, bool subModelPreview)
	{
		m_itemData = currentStepData;

		m_oldGlobalStyle = currentStepData.IsStepComponentsUseGlobalStyle;

		m_oldStepNumber = currentStepData.IsShowStepNumber;
		m_oldPartsList = currentStepData.IsShow_PartList;
		m_oldSubModelPreview = currentStepData.IsShowSubmodelPreview;

		m_newGlobalStyle = useGlobalStyle;

		m_newStepNumber = stepNumber;
		m_newPartsList = partsList;
		m_newSubModelPreview = subModelPreview;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.IsShowStepNumber = m_oldStepNumber;
		m_itemData.IsShow_PartList = m_oldPartsList;
		m_itemData.IsShowSubmodelPreview = m_oldSubModelPreview;

		m_itemData.IsStepComponentsUseGlobalStyle = m_oldGlobalStyle;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.IsShowStepNumber = m_newStepNumber;
		m_itemData.IsShow_PartList = m_newPartsList;
		m_itemData.IsShowSubmodelPreview = m_newSubModelPreview;

		m_itemData.IsStepComponentsUseGlobalStyle = m_newGlobalStyle;
	}
}
