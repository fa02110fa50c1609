/*
 * Records an edit to the global sub-model preview style in an Ins_StyleData, with an optional step
 * that follows it. The constructor snapshots the current style values from the style data as the
 * old state and keeps the caller's values as the new state. Redo writes the new values to the
 * style data and, if a step was given, only switches that step to the global style. Undo restores
 * the style data and, if a step was given, copies the old values into the step's own fields and
 * clears its global-style flag.
 */
using UnityEngine;

public class Change_Ins_PageDesign_SubModelPreviewStyleAction : Ins_PageDesign_UndoAction {

	private Ins_StyleData m_styleData;
	/// <summary>
	/// Optional; null means the action touches only the style data.
	/// </summary>
	private Ins_StepItemData m_StepData;

	private bool m_oldVisible;
	private bool m_newVisible;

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

	/// <summary>
	/// The global style records only whether the multiplier shows, not where. Neither undo nor redo
	/// touches the step's SubModelPreviewMultiplierPos.
	/// </summary>
	private bool m_oldIsShowMultiplier;
	private bool m_newIsShowMultiplier;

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
	/// Old values are read from the style data alone, never from the step, so the action must be
	/// created before the style data is modified.
	/// </summary>
	public Change_Ins_PageDesign_SubModelPreviewStyleAction (Ins_StyleData styleData, Ins_StepItemData stepData , bool newVisible, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newIsShowMultiplier, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_styleData = styleData;
		m_StepData = stepData;

		m_oldVisible = styleData.IsVisibleSubmodelPreview;

		// The style data calls these flags IsSubmodelPreviewUseBgColor and
		// IsSubmodelPreviewUseBorderColor, while the step calls them IsSubModelUseBackground and
		// IsSubModelUseBorder; undo maps one onto the other.
		m_oldIsUsingBackground = styleData.IsSubmodelPreviewUseBgColor;
		m_oldBgColor = styleData.SubmodelPreviewBgColor;
		m_oldIsUsingBorder = styleData.IsSubmodelPreviewUseBorderColor;
		m_oldBorderColor = styleData.SubmodelPreviewBorderColor;
		m_oldBorderThickness = styleData.SubmodelPreviewBorderThickness;
		m_oldBorderRadius = styleData.SubmodelPreviewBorderRadius;
		m_oldIsShowMultiplier = styleData.IsVisibleSubmodelPreviewMultiplier;

		m_oldFontFamily = styleData.SubModelPreviewFontFamily;
		m_oldFontStyle = styleData.SubModelPreviewFontStyle;
		m_oldFontSize = styleData.SubModelPreviewFontSize;
		m_oldFontColor = styleData.SubModelPreviewFontColor;
		m_oldPaddingInMili = styleData.SubmodelPreviewPaddingInMili;
		m_oldPaddingUnit = styleData.PaddingUnit;

		m_newVisible = newVisible;

		m_newIsUsingBackground = newUseBGColor;
		m_newBgColor = newBGColor;
		m_newIsUsingBorder = newUseBorder;
		m_newBorderColor = newBordercolor;
		m_newBorderThickness = newBorderThickness;
		m_newBorderRadius = newBorderRadius;
		m_newIsShowMultiplier = newIsShowMultiplier;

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
		m_styleData.IsVisibleSubmodelPreview = m_oldVisible;

		m_styleData.IsSubmodelPreviewUseBgColor = m_oldIsUsingBackground;
		m_styleData.SubmodelPreviewBgColor = m_oldBgColor;

		m_styleData.IsSubmodelPreviewUseBorderColor = m_oldIsUsingBorder;
		m_styleData.SubmodelPreviewBorderColor = m_oldBorderColor;
		m_styleData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
		m_styleData.SubmodelPreviewBorderRadius = m_oldBorderRadius;

		m_styleData.IsVisibleSubmodelPreviewMultiplier = m_oldIsShowMultiplier;

		m_styleData.SubModelPreviewFontFamily = m_oldFontFamily;
		m_styleData.SubModelPreviewFontStyle = m_oldFontStyle;
		m_styleData.SubModelPreviewFontSize = m_oldFontSize;
		m_styleData.SubModelPreviewFontColor = m_oldFontColor;
		m_styleData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;
		m_styleData.PaddingUnit = m_oldPaddingUnit;

		// With a step present, undo turns the old global style into that step's own style. It
		// clears the step's global-style flag first and then copies each old value across,
		// replacing the step's earlier values, which were never captured. Example: if the border
		// thickness was 2 before the edit and 4 after, undo sets both the style data and the step
		// to 2, and the step stops using the global style.
		if (m_StepData != null) {
			m_StepData.IsSubModelPreviewUseGlobalStyle = false;

			m_StepData.IsSubModelUseBackground = m_oldIsUsingBackground;
			m_StepData.SubmodelPreviewBgColor = m_oldBgColor;

			m_StepData.IsSubModelUseBorder = m_oldIsUsingBorder;
			m_StepData.SubmodelPreviewBorderColor = m_oldBorderColor;
			m_StepData.SubmodelPreviewBorderThickness = m_oldBorderThickness;
			m_StepData.SubmodelPreviewBorderRadius = m_oldBorderRadius;

			m_StepData.IsShowSubmodelPreviewMultiplier = m_oldIsShowMultiplier;

			m_StepData.SubModelPreviewFontFamily = m_oldFontFamily;
			m_StepData.SubModelPreviewFontStyle = m_oldFontStyle;
			m_StepData.SubModelPreviewFontSize = m_oldFontSize;
			m_StepData.SubModelPreviewFontColor = m_oldFontColor;
			m_StepData.SubmodelPreviewPaddingInMili = m_oldPaddingInMili;		
			m_StepData.PaddingUnit = m_oldPaddingUnit;
		}
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();
		m_styleData.IsVisibleSubmodelPreview = m_newVisible;

		m_styleData.IsSubmodelPreviewUseBgColor = m_newIsUsingBackground;
		m_styleData.SubmodelPreviewBgColor = m_newBgColor;

		m_styleData.IsSubmodelPreviewUseBorderColor = m_newIsUsingBorder;
		m_styleData.SubmodelPreviewBorderColor = m_newBorderColor;
		m_styleData.SubmodelPreviewBorderThickness = m_newBorderThickness;
		m_styleData.SubmodelPreviewBorderRadius = m_newBorderRadius;

		m_styleData.IsVisibleSubmodelPreviewMultiplier = m_newIsShowMultiplier;

		m_styleData.SubModelPreviewFontFamily = m_newFontFamily;
		m_styleData.SubModelPreviewFontStyle = m_newFontStyle;
		m_styleData.SubModelPreviewFontSize = m_newFontSize;
		m_styleData.SubModelPreviewFontColor = m_newFontColor;
		m_styleData.SubmodelPreviewPaddingInMili = m_NewPaddingInMili;
		m_styleData.PaddingUnit = m_newPaddingUnit;
		// Redo only re-attaches the step to the global style; its own fields keep the values the
		// last undo copied into them.
		if (m_StepData != null) {
			m_StepData.IsSubModelPreviewUseGlobalStyle = true;
		}
	}
}
