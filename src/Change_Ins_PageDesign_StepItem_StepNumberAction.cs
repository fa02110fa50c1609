/*
 * Records one edit to a single step's step-number text settings so it can be undone and redone.
 * The constructor reads the step's current font family, style, size, color, padding, padding unit
 * and global-style flag as the old state, and keeps the caller's values as the new state. Undo and
 * redo each call ApplyCurrentSelectingItemMeta and then write one of the two snapshots back onto
 * the same step object. Because the old state is read in the constructor, the action has to be
 * built before the step is changed.
 */
using UnityEngine;
public class Change_Ins_PageDesign_StepItem_StepNumberAction : Ins_PageDesign_UndoAction {
	private Ins_StepItemData m_itemData;

	private bool m_oldGlobalStyle;
	private bool m_newGlobalStyle;

	private string m_oldFontFamily;
	private string m_newFontFamily;
	private FontStyle m_oldFontStyle;
	private FontStyle m_newFontStyle;
	private int m_oldFontSize;
	private int m_newFontSize;
	private Color m_oldFontColor;
	private Color m_newFontColor;
	private Vector4 m_oldPaddingInMili;
	private Vector4 m_NewPaddingInMili;
	private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
	private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

	public Change_Ins_PageDesign_StepItem_StepNumberAction(Ins_StepItemData stepData, bool newUseGlobalStyle, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_itemData = stepData;

		m_oldGlobalStyle = stepData.IsStepNumberUseGlobalStyle;

		m_oldFontFamily = stepData.StepNumberFontFamily;
		m_oldFontStyle = stepData.StepNumberFontStyle;
		m_oldFontSize = stepData.StepNumberFontSize;
		m_oldFontColor = stepData.StepNumberFontColor;
		m_oldPaddingInMili = stepData.StepNumberPaddingInMili;
		// PaddingUnit is a single property on the step, not one specific to the step number. The
		// sub-model preview actions write the same property, so undoing either kind of action puts
		// back the unit that action captured, whatever the other one last wrote.
		m_oldPaddingUnit = stepData.PaddingUnit;

		m_newGlobalStyle = newUseGlobalStyle;

		m_newFontFamily = newFontFamily;
		m_newFontStyle = newFontStyle;
		m_newFontSize = newFontSize;
		m_newFontColor = newFontColor;
		m_NewPaddingInMili = newPadding;
		m_newPaddingUnit = newPaddingUnit;
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();
		m_itemData.StepNumberFontFamily = m_oldFontFamily;
		m_itemData.StepNumberFontStyle = m_oldFontStyle;
		m_itemData.StepNumberFontSize = m_oldFontSize;
		m_itemData.StepNumberFontColor = m_oldFontColor;
		m_itemData.StepNumberPaddingInMili = m_oldPaddingInMili;
		m_itemData.PaddingUnit = m_oldPaddingUnit;
		// The global-style flag is written after the individual values, in both undo and redo.
		m_itemData.IsStepNumberUseGlobalStyle = m_oldGlobalStyle;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();
		m_itemData.StepNumberFontFamily = m_newFontFamily;
		m_itemData.StepNumberFontStyle = m_newFontStyle;
		m_itemData.StepNumberFontSize = m_newFontSize;
		m_itemData.StepNumberFontColor = m_newFontColor;
		m_itemData.StepNumberPaddingInMili = m_NewPaddingInMili;
		m_itemData.PaddingUnit = m_newPaddingUnit;
		m_itemData.IsStepNumberUseGlobalStyle = m_newGlobalStyle;
	}
}
