/*
 * Records an edit to the global step-number style held in an Ins_StyleData, optionally tied to one
 * step. The constructor snapshots visibility, font settings, padding and padding unit from the
 * style data as the old state. Redo writes the new values to the style data and, when a step is
 * given, switches that step to the global style. Undo restores the style data and, when a step is
 * given, copies the old values into the step's own fields and turns its global-style flag off, so
 * the step holds the old settings as its own.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepNumberStyleAction : Ins_PageDesign_UndoAction {

	private Ins_StyleData m_styleData;
	/// <summary>
	/// May be null, in which case only the style data is changed. The style data itself is read in
	/// the constructor, so it must not be null.
	/// </summary>
	private Ins_StepItemData m_stepData;

	private bool m_oldVisible;
	private bool m_newVisible;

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

	public Change_Ins_PageDesign_StepNumberStyleAction(Ins_StyleData styleData, Ins_StepItemData stepData, bool newVisible, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor,Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_styleData = styleData;
		m_stepData = stepData;

		m_oldVisible = styleData.IsVisibleStepNumber;

		m_oldFontFamily = styleData.StepNumberFontFamily;
		m_oldFontStyle = styleData.StepNumberFontStyle;
		m_oldFontSize = styleData.StepNumberFontSize;
		m_oldFontColor = styleData.StepNumberFontColor;
		m_oldPaddingInMili = styleData.StepNumberPaddingInMili;
		m_oldPaddingUnit = styleData.PaddingUnit;	

		m_newVisible = newVisible;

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
		m_styleData.IsVisibleStepNumber = m_oldVisible;

		m_styleData.StepNumberFontFamily = m_oldFontFamily;
		m_styleData.StepNumberFontStyle = m_oldFontStyle;
		m_styleData.StepNumberFontSize = m_oldFontSize;
		m_styleData.StepNumberFontColor = m_oldFontColor;
		m_styleData.StepNumberPaddingInMili = m_oldPaddingInMili;
		m_styleData.PaddingUnit = m_oldPaddingUnit;

		// The step's previous per-step values are never recorded. Undo overwrites them with the
		// old global values, and visibility stays on the style data only.
		if (m_stepData != null) {
			m_stepData.IsStepNumberUseGlobalStyle = false;
			m_stepData.StepNumberFontFamily = m_oldFontFamily;
			m_stepData.StepNumberFontStyle = m_oldFontStyle;
			m_stepData.StepNumberFontSize = m_oldFontSize;
			m_stepData.StepNumberFontColor = m_oldFontColor;
			m_stepData.StepNumberPaddingInMili = m_oldPaddingInMili;
			m_stepData.PaddingUnit = m_oldPaddingUnit;
		}
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();
		m_styleData.IsVisibleStepNumber = m_newVisible;
		m_styleData.StepNumberFontFamily = m_newFontFamily;
		m_styleData.StepNumberFontStyle = m_newFontStyle;
		m_styleData.StepNumberFontSize = m_newFontSize;
		m_styleData.StepNumberFontColor = m_newFontColor;
		m_styleData.StepNumberPaddingInMili = m_NewPaddingInMili;
		m_styleData.PaddingUnit = m_newPaddingUnit;

		if (m_stepData != null) {
			// Only the flag is set here; the step's own fields keep whatever the last undo copied
			// into them.
			m_stepData.IsStepNumberUseGlobalStyle = true;
		}
	}
}
