/*
 * Records every style property of one callout as it stood when the action was built, together with
 * the values the caller chose, so the change can be stepped back and forth. The constructor reads
 * the current values from the callout data and stores the new values beside them. Undo writes the
 * first set back onto the same data object, and redo writes the second. Both directions first call
 * the inherited ApplyCurrentSelectingItemMeta, then assign the properties in one fixed order that
 * ends with the global-style flag.
 */
using UnityEngine;

/// <summary>
/// Undo step for one change to a callout's properties. Each of its twenty-seven settings is held as
/// an old/new pair, and undo and redo write exactly the same twenty-seven properties.
/// </summary>
public class Change_Ins_PageDesign_StepItem_CallOutPropertiesAction : Ins_PageDesign_UndoAction
{
	/// <summary>
	/// Held by reference, so every undo and redo writes straight into this callout object rather
	/// than into a copy of it.
	/// </summary>
	Ins_CallOutItemData m_itemData;

	/// <summary>
	/// Each setting is stored as a pair. The old value is read from the callout in the constructor,
	/// and the new value is the one passed in by the caller.
	/// </summary>
	bool m_oldGlobalStyle;
	bool m_newGlobalStyle;
	bool m_oldShowAsRow;
	bool m_newShowAsRow;


	bool m_oldIsUsingBackground;
	bool m_newIsUsingBackground;
	/// <summary>
	/// Color, Vector2 and Vector4 are Unity value types, so these snapshots keep their values even
	/// if the callout's properties are changed again later.
	/// </summary>
	Color m_oldBgColor;
	Color m_newBgColor;

	bool m_oldIsUsingBorder;
	bool m_newIsUsingBorder;
	Color m_oldBorderColor;
	Color m_newBorderColor;
	int m_oldBorderThickness;
	int m_newBorderThickness;
	int m_oldBorderRadius;
	int m_newBorderRadius;

	bool m_oldIsShowDivider;
	bool m_newIsShowDivider;
	Color m_oldDividerColor;
	Color m_newDividerColor;
	int m_oldDividerThickness;
	int m_newDividerThickness;

	/// <summary>
	/// The step-number font settings are read from and written to the callout's CallOutFont
	/// properties, not to properties named after the step number.
	/// </summary>
	string m_oldStepNumberFontFamily;
	string m_newStepNumberFontFamily;
	FontStyle m_oldStepNumberFontStyle;
	FontStyle m_newStepNumberFontStyle;
	int m_oldStepNumberFontSize;
	int m_newStepNumberFontSize;
	Color m_oldStepNumberFontColor;
	Color m_newStepNumberFontColor;

	bool m_oldIsShowMultiplier;
	bool m_newIsShowMultiplier;
	Vector2 m_oldMultiplierPos;
	Vector2 m_newMultiplierPos;
	/// <summary>
	/// Font family names are plain strings; whatever the caller passes, null included, is stored
	/// and later written back unchanged.
	/// </summary>
	string m_oldMultiplierFontFamily;
	string m_newMultiplierFontFamily;
	FontStyle m_oldMultiplierFontStyle;
	FontStyle m_newMultiplierFontStyle;
	int m_oldMultiplierFontSize;
	int m_newMultiplierFontSize;
	Color m_oldMultiplierFontColor;
	Color m_newMultiplierFontColor;

	Ins_StyleHelper.ArrowStyleT m_oldArrowStyle;
	Ins_StyleHelper.ArrowStyleT m_newArrowStyle;
	int m_oldArrowThickness;
	int m_newArrowThickness;
	Color m_oldArrowColor;
	Color m_newArrowColor;

	/// <summary>
	/// Padding and margin each hold four components in one Vector4, and each is restored as a whole
	/// rather than side by side.
	/// </summary>
	Vector4 m_oldPaddingInMili;
	Vector4 m_newPaddingInMili;
	Vector4 m_oldMarginInMili;
	Vector4 m_newMarginInMili;

	/// <summary>
	/// Only the padding has a unit field; no unit is kept for the margin in this action.
	/// </summary>
	Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
	Ins_StyleHelper.LengthUnitT m_newPaddingUnit;




	/// <summary>
	/// Build the action before the new values are applied to the callout. The old values are read
	/// from it here, so an action built afterwards would hold identical old and new values and undo
	/// would change nothing.
	/// </summary>
	public Change_Ins_PageDesign_StepItem_CallOutPropertiesAction(Ins_CallOutItemData callOutItemData, bool newUseGlobalStyle, 
		bool newShowAsRow, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, 
		int newBorderRadius, bool newShowDivider, Color newDividerColor, int newDividerThickness, 
		string newStepNumberFontFamily, FontStyle newStepNumberFontStyle, int newStepNumberFontSize,Color newStepNumberFontColor,
		bool newIsShowMultiplier, Vector2 newMultiplierPos, string newMultiplierFontFamily, FontStyle newMultiplierFontStyle,
		int newMultiplierFontSize, Color newMultiplierFontColor, Ins_StyleHelper.ArrowStyleT newArrowStyle,int newArrowThickness, 
		Color newArrowColor,Vector4 newPadding,Vector4 newMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_itemData = callOutItemData;

		//old info
		m_oldGlobalStyle = callOutItemData.IsUseGlobalStyle;
		m_oldShowAsRow = callOutItemData.IsCalloutAsRows;
		m_oldIsUsingBackground = callOutItemData.IsUseBackground;
		m_oldBgColor = callOutItemData.BgColor;
		m_oldIsUsingBorder = callOutItemData.IsUseBorder;
		m_oldBorderColor = callOutItemData.BorderColor;
		m_oldBorderThickness = callOutItemData.BorderThickness;
		m_oldBorderRadius = callOutItemData.BorderRadius;
		m_oldIsShowDivider = callOutItemData.IsShowDivider;
		m_oldDividerColor = callOutItemData.DividerColor;
		m_oldDividerThickness = callOutItemData.DividerThickness;
		m_oldStepNumberFontFamily = callOutItemData.CallOutFontFamily;
		m_oldStepNumberFontStyle = callOutItemData.CallOutFontStyle;
		m_oldStepNumberFontSize = callOutItemData.CallOutFontSize;
		m_oldStepNumberFontColor = callOutItemData.CallOutFontColor;
		m_oldIsShowMultiplier = callOutItemData.IsShowMultiplier;
		m_oldMultiplierPos = callOutItemData.MultiplierPos;
		m_oldMultiplierFontFamily = callOutItemData.MultiplierFontFamily;
		m_oldMultiplierFontStyle = callOutItemData.MultiplierFontStyle;
		m_oldMultiplierFontSize = callOutItemData.MultiplierFontSize;
		m_oldMultiplierFontColor = callOutItemData.MultiplierFontColor;
		m_oldArrowStyle = callOutItemData.ArrowStyle;
		m_oldArrowThickness = callOutItemData.ArrowThickness;
		m_oldArrowColor = callOutItemData.ArrowColor;
		m_oldPaddingInMili = callOutItemData.PaddingInMili;
		m_oldMarginInMili = callOutItemData.MarginInMili;
		m_oldPaddingUnit = callOutItemData.PaddingUnit;

		//new info
		m_newGlobalStyle = newUseGlobalStyle;
		m_newShowAsRow = newShowAsRow;
		m_newIsUsingBackground = newUseBGColor;
		m_newBgColor = newBGColor;
		m_newIsUsingBorder = newUseBorder;
		m_newBorderColor = newBordercolor;
		m_newBorderThickness = newBorderThickness;
		m_newBorderRadius = newBorderRadius;
		m_newIsShowDivider = newShowDivider;
		m_newDividerColor = newDividerColor;
		m_newDividerThickness = newDividerThickness;
		m_newStepNumberFontFamily = newStepNumberFontFamily;
		m_newStepNumberFontStyle = newStepNumberFontStyle;
		m_newStepNumberFontSize = newStepNumberFontSize;
		m_newStepNumberFontColor = newStepNumberFontColor;
		m_newIsShowMultiplier = newIsShowMultiplier;
		m_newMultiplierPos = newMultiplierPos;
		m_newMultiplierFontFamily = newMultiplierFontFamily;
		m_newMultiplierFontStyle = newMultiplierFontStyle;
		m_newMultiplierFontSize = newMultiplierFontSize;
		m_newMultiplierFontColor = newMultiplierFontColor;
		m_newArrowStyle = newArrowStyle;
		m_newArrowThickness = newArrowThickness;
		m_newArrowColor = newArrowColor;
		m_newPaddingInMili = newPadding;
		m_newMarginInMili = newMargin;
		m_newPaddingUnit = newPaddingUnit;

	}

	/// <summary>
	/// Writes back the old values captured in the constructor.
	/// </summary>
	public override void undo()
	{
		// Runs before any property is written, in both undo and redo; keep it first when adding
		// properties.
		ApplyCurrentSelectingItemMeta();

		m_itemData.IsCalloutAsRows = m_oldShowAsRow;
		m_itemData.IsUseBackground = m_oldIsUsingBackground;
		m_itemData.BgColor = m_oldBgColor;
		m_itemData.IsUseBorder = m_oldIsUsingBorder;
		m_itemData.BorderColor = m_oldBorderColor;
		m_itemData.BorderThickness = m_oldBorderThickness;
		m_itemData.BorderRadius = m_oldBorderRadius;
		m_itemData.IsShowDivider = m_oldIsShowDivider;
		m_itemData.DividerColor = m_oldDividerColor;
		m_itemData.DividerThickness = m_oldDividerThickness;
		m_itemData.CallOutFontFamily = m_oldStepNumberFontFamily;
		m_itemData.CallOutFontStyle = m_oldStepNumberFontStyle;
		m_itemData.CallOutFontSize = m_oldStepNumberFontSize;
		m_itemData.CallOutFontColor = m_oldStepNumberFontColor;
		m_itemData.IsShowMultiplier = m_oldIsShowMultiplier;
		m_itemData.MultiplierPos = m_oldMultiplierPos;
		m_itemData.MultiplierFontFamily = m_oldMultiplierFontFamily;
		m_itemData.MultiplierFontStyle = m_oldMultiplierFontStyle;
		m_itemData.MultiplierFontSize = m_oldMultiplierFontSize;
		m_itemData.MultiplierFontColor = m_oldMultiplierFontColor;
		m_itemData.ArrowStyle = m_oldArrowStyle;
		m_itemData.ArrowThickness = m_oldArrowThickness;
		m_itemData.ArrowColor = m_oldArrowColor;
		m_itemData.PaddingInMili = m_oldPaddingInMili;
		m_itemData.MarginInMili = m_oldMarginInMili;
		m_itemData.PaddingUnit = m_oldPaddingUnit;
		// The global-style flag is written after every other property in both undo and redo. New
		// properties should be restored above this line to keep that order.
		m_itemData.IsUseGlobalStyle = m_oldGlobalStyle;
	}

	/// <summary>
	/// Mirror of undo, using the new values in the same order of assignments.
	/// </summary>
	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_itemData.IsCalloutAsRows = m_newShowAsRow;
		m_itemData.IsUseBackground = m_newIsUsingBackground;
		m_itemData.BgColor = m_newBgColor;
		m_itemData.IsUseBorder = m_newIsUsingBorder;
		m_itemData.BorderColor = m_newBorderColor;
		m_itemData.BorderThickness = m_newBorderThickness;
		m_itemData.BorderRadius = m_newBorderRadius;
		m_itemData.IsShowDivider = m_newIsShowDivider;
		m_itemData.DividerColor = m_newDividerColor;
		m_itemData.DividerThickness = m_newDividerThickness;
		m_itemData.CallOutFontFamily = m_newStepNumberFontFamily;
		m_itemData.CallOutFontStyle = m_newStepNumberFontStyle;
		m_itemData.CallOutFontSize = m_newStepNumberFontSize;
		m_itemData.CallOutFontColor = m_newStepNumberFontColor;
		m_itemData.IsShowMultiplier = m_newIsShowMultiplier;
		m_itemData.MultiplierPos = m_newMultiplierPos;
		m_itemData.MultiplierFontFamily = m_newMultiplierFontFamily;
		m_itemData.MultiplierFontStyle = m_newMultiplierFontStyle;
		m_itemData.MultiplierFontSize = m_newMultiplierFontSize;
		m_itemData.MultiplierFontColor = m_newMultiplierFontColor;
		m_itemData.ArrowStyle = m_newArrowStyle;
		m_itemData.ArrowThickness = m_newArrowThickness;
		m_itemData.ArrowColor = m_newArrowColor;
		m_itemData.PaddingInMili = m_newPaddingInMili;
		m_itemData.MarginInMili = m_newMarginInMili;
		m_itemData.PaddingUnit = m_newPaddingUnit;
		m_itemData.IsUseGlobalStyle = m_newGlobalStyle;
	}
}
