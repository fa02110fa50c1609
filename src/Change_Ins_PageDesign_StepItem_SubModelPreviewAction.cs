/*
 * Records an edit to everything that styles one step's sub-model preview, together with the step's
 * flag for using the global style instead. The constructor snapshots background, border,
 * multiplier, text and padding settings from the step as the old state, and keeps the caller's
 * arguments as the new state. Undo and redo mirror each other: each calls
 * ApplyCurrentSelectingItemMeta, writes one snapshot field by field onto the same step object, and
 * sets the global-style flag last.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_SubModelPreviewAction : Ins_PageDesign_UndoAction {
	
	/// <summary>
	/// The step whose per-step sub-model preview settings are changed; both undo and redo write to
	/// this same object.
	/// </summary>
	private Ins_StepItemData m_StepData;

	private bool m_oldGlobalStyle;
	private bool m_newGlobalStyle;

	private bool m_oldIsUsingBackground;
	private bool m_newIsUsingBackground;
	private Color m_oldBgColor;
	private Color m_newBgColor;

	private bool m_oldIsUsingBorder;
	private bool m_newIsUsingBorder;
	private Color m_oldBorderColor;
	private Color m_newBorderColor;
	private int m_oldBorderThickness;
	private int m_newBorderThickness;
	private int m_oldBorderRadius;
	private int m_newBorderRadius;

	private bool m_oldIsShowMultiplier;
	private bool m_newIsShowMultiplier;
	/// <summary>
	/// Only the per-step settings carry a multiplier position.
	/// Change_Ins_PageDesign_SubModelPreviewStyleAction records no such value for the global style.
	/// </summary>
	private Vector2 m_oldMultiplierPos;
	private Vector2 m_newMultiplierPos;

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

	/// <summary>
	/// Arguments follow the field groups: global flag, then background, border, multiplier, and
	/// text with padding. Each is stored as passed with no checks or clamping, so a negative
	/// thickness or radius is recorded as given.
	/// </summary>
	public Change_Ins_PageDesign_StepItem_SubModelPreviewAction(Ins_StepItemData stepData, bool newUseGlobalStyle, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newIsShowMultiplier, Vector2 newMultiplierPos, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_StepData = stepData;

		m_oldGlobalStyle = stepData.IsSubModelPreviewUseGlobalStyle;

		m_oldIsUsingBackground = stepData.IsSubModelUseBackground;
		m_oldBgColor = stepData.SubmodelPreviewBgColor;

		m_oldIsUsingBorder = stepData.IsSubModelUseBorder;
		m_oldBorderColor = stepData.SubmodelPreviewBorderColor;
		m_oldBorderThickness = stepData.SubmodelPreviewBorderThickness;
		m_oldBorderRadius = stepData.SubmodelPreviewBorderRadius;

		m_oldIsShowMultiplier = stepData.IsShowSubmodelPreviewMultiplier;
		m_oldMultiplierPos = stepData.SubModelPreviewMultiplierPos;

		m_oldFontFamily = stepData.SubModelPreviewFontFamily;
		m_oldFontStyle = stepData.SubModelPreviewFontStyle;
		m_oldFontSize = stepData.SubModelPreviewFontSize;
		m_oldFontColor = stepData.SubModelPreviewFontColor;
		m_oldPaddingInMili = stepData.SubmodelPreviewPaddingInMili;
		// The padding unit comes from the step's shared PaddingUnit property, the same one
		// Change_Ins_PageDesign_StepItem_StepNumberAction reads and restores.
		m_oldPaddingUnit = stepData.PaddingUnit;

		m_newGlobalStyle = newUseGlobalStyle;

		m_newIsUsingBackground = newUseBGColor;
		m_newBgColor = newBGColor;

		m_newIsUsingBorder = newUseBorder;
		m_newBorderColor = newBordercolor;
		m_newBorderThickness = newBorderThickness;
		m_newBorderRadius = newBorderRadius;

		m_newIsShowMultiplier = newIsShowMultiplier;
		m_newMultiplierPos = newMultiplierPos;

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

		m_StepData.IsSubModelUseBackground = m_oldIsUsingBackground;
		m_StepData.SubmodelPreviewBgColor = m_oldBgColor;

		m_StepData.IsSubModelUseBorder = m_oldIsUsingBorder;
		m_StepData.SubmodelPreviewBorderColor = m_oldBorderColor;
		m_StepData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
		m_StepData.SubmodelPreviewBorderRadius = m_oldBorderRadius;

		m_StepData.IsShowSubmodelPreviewMultiplier = m_oldIsShowMultiplier;
		m_StepData.SubModelPreviewMultiplierPos = m_oldMultiplierPos;

		m_StepData.SubModelPreviewFontFamily = m_oldFontFamily;
		m_StepData.SubModelPreviewFontStyle = m_oldFontStyle;
		m_StepData.SubModelPreviewFontSize = m_oldFontSize;
		m_StepData.SubModelPreviewFontColor = m_oldFontColor;
		m_StepData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;
		m_StepData.PaddingUnit = m_oldPaddingUnit;

		// The flag is restored after all the individual values, so it changes only once the old
		// settings are back in place.
		m_StepData.IsSubModelPreviewUseGlobalStyle = m_oldGlobalStyle;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();
		m_StepData.IsSubModelUseBackground = m_newIsUsingBackground;
		m_StepData.SubmodelPreviewBgColor = m_newBgColor;

		m_StepData.IsSubModelUseBorder = m_newIsUsingBorder;
		m_StepData.SubmodelPreviewBorderColor = m_newBorderColor;
		m_StepData.SubmodelPreviewBorderThickness = m_newBorderThickness;
		m_StepData.SubmodelPreviewBorderRadius = m_newBorderRadius;

		m_StepData.IsShowSubmodelPreviewMultiplier = m_newIsShowMultiplier;
		m_StepData.SubModelPreviewMultiplierPos = m_newMultiplierPos;

		m_StepData.SubModelPreviewFontFamily = m_newFontFamily;
		m_StepData.SubModelPreviewFontStyle = m_newFontStyle;
		m_StepData.SubModelPreviewFontSize = m_newFontSize;
		m_StepData.SubModelPreviewFontColor = m_newFontColor;

		// Padding and its unit are written together, so the stored numbers and the unit they are
		// measured in come from the same snapshot.
		m_StepData.SubmodelPreviewPaddingInMili = m_NewPaddingInMili;
		m_StepData.PaddingUnit = m_newPaddingUnit;

		m_StepData.IsSubModelPreviewUseGlobalStyle = m_newGlobalStyle;
	}
}
