/*
 * Records the parts-list style of one step as it was when the action was built, together with the
 * caller's chosen values. The constructor takes a snapshot of the step's parts-list properties and
 * stores the new values alongside it. Undo and redo each call the inherited
 * ApplyCurrentSelectingItemMeta, then write one set back onto the same step in the same order,
 * ending with the global-style flag.
 */
using UnityEngine;

/// <summary>
/// Undo step for one change to a step's parts-list style; each of its sixteen settings is held as
/// an old/new pair.
/// </summary>
public class Change_Ins_PageDesign_StepItem_PartListAction : Ins_PageDesign_UndoAction
{
	/// <summary>
	/// The step whose parts list is restyled; undo and redo write into this object directly.
	/// </summary>
	Ins_StepItemData m_StepData;

	bool m_oldGlobalStyle;
	bool m_newGlobalStyle;

	bool m_oldIsUsingBackground;
	bool m_newIsUsingBackground;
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

	float m_oldItemScale;
	float m_newItemScale;

	string m_oldFontFamily;
	string m_newFontFamily;
	FontStyle m_oldFontStyle;
	FontStyle m_newFontStyle;
	int m_oldFontSize;
	int m_newFontSize;
	Color m_oldFontColor;
	Color m_newFontColor;

	/// <summary>
	/// Colors and vectors are Unity value types, so these old values stay as captured even if the
	/// step is edited again later.
	/// </summary>
	Vector2 m_oldFontOffsetInMili;
	Vector2 m_newFontOffsetInMili;

	Vector4 m_oldPaddingInMili;
	Vector4 m_NewPaddingInMili;

	Vector2 m_oldSpacingInMili;
	Vector2 m_newSpacingInMili;

	Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
	Ins_StyleHelper.LengthUnitT m_newPaddingUnit;


	/// <summary>
	/// Must be constructed before the new values reach the step, because every old value is read
	/// from it here. If it were built afterwards, old and new would match and undo would change
	/// nothing.
	/// </summary>
	public Change_Ins_PageDesign_StepItem_PartListAction(Ins_StepItemData stepData,bool newUseGlobalStyle, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor
		,int newBorderThickness,int newBorderRadius, float newScale, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor
		,Vector2 newFontOffset,Vector4 newPadding, Vector2 newSpacing, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		m_StepData = stepData;

		m_oldGlobalStyle = stepData.IsPartsListUseGlobalStyle;
		m_oldIsUsingBackground = stepData.IsPartsListUseBackground;
		m_oldBgColor = stepData.PartsListBgColor;
		m_oldIsUsingBorder = stepData.IsPartsListUseBorder;
		m_oldBorderColor = stepData.PartsListBorderColor;
		m_oldBorderThickness = stepData.PartsListBorderThickness;
		m_oldBorderRadius = stepData.PartsListBorderRadius;

		m_oldItemScale = stepData.PartsListPartScale;

		m_oldFontFamily = stepData.PartsListFontFamily;
		m_oldFontStyle = stepData.PartsListFontStyle;
		m_oldFontSize = stepData.PartsListFontSize;
		m_oldFontColor = stepData.PartsListFontColor;

		m_oldFontOffsetInMili = stepData.PartsListFontOffsetInMili;

		m_oldPaddingInMili = stepData.PartsListPaddingInMili;
		m_oldSpacingInMili = stepData.PartsListSpacingInMili;

		// The padding unit is read from and written to the step's PaddingUnit property, which,
		// unlike the other settings here, has no PartsList prefix.
		m_oldPaddingUnit = stepData.PaddingUnit;

		m_newGlobalStyle = newUseGlobalStyle;
		m_newIsUsingBackground = newUseBGColor;
		m_newBgColor = newBGColor;
		m_newIsUsingBorder = newUseBorder;
		m_newBorderColor = newBordercolor;
		m_newBorderThickness = newBorderThickness;
		m_newBorderRadius = newBorderRadius;
		m_newItemScale = newScale;
		m_newFontFamily = newFontFamily;
		m_newFontStyle = newFontStyle;
		m_newFontSize = newFontSize;
		m_newFontColor = newFontColor;
		m_newFontOffsetInMili = newFontOffset;
		m_NewPaddingInMili = newPadding;
		m_newSpacingInMili = newSpacing;
		m_newPaddingUnit = newPaddingUnit;
	}

	public override void undo()
	{
		// Runs before any property is written, in both undo and redo.
		ApplyCurrentSelectingItemMeta();

		m_StepData.IsPartsListUseBackground = m_oldIsUsingBackground;
		m_StepData.PartsListBgColor = m_oldBgColor;
		m_StepData.IsPartsListUseBorder = m_oldIsUsingBorder;
		m_StepData.PartsListBorderColor = m_oldBorderColor;
		m_StepData.PartsListBorderThickness = m_oldBorderThickness;
		m_StepData.PartsListBorderRadius = m_oldBorderRadius;
		m_StepData.PartsListPartScale = m_oldItemScale;
		m_StepData.PartsListFontFamily = m_oldFontFamily;
		m_StepData.PartsListFontStyle = m_oldFontStyle;
		m_StepData.PartsListFontSize = m_oldFontSize;
		m_StepData.PartsListFontColor = m_oldFontColor;
		m_StepData.PartsListFontOffsetInMili = m_oldFontOffsetInMili;
		m_StepData.PartsListPaddingInMili = m_oldPaddingInMili;
		m_StepData.PartsListSpacingInMili = m_oldSpacingInMili;
		m_StepData.PaddingUnit = m_oldPaddingUnit;

		// The global-style flag is restored after all other settings in both directions; new
		// settings should go above it to keep that order.
		m_StepData.IsPartsListUseGlobalStyle = m_oldGlobalStyle;
	}

	/// <summary>
	/// Same sixteen assignments as undo, using the new values.
	/// </summary>
	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		m_StepData.IsPartsListUseBackground = m_newIsUsingBackground;
		m_StepData.PartsListBgColor = m_newBgColor;
		m_StepData.IsPartsListUseBorder = m_newIsUsingBorder;
		m_StepData.PartsListBorderColor = m_newBorderColor;
		m_StepData.PartsListBorderThickness = m_newBorderThickness;
		m_StepData.PartsListBorderRadius = m_newBorderRadius;
		m_StepData.PartsListPartScale = m_newItemScale;
		m_StepData.PartsListFontFamily = m_newFontFamily;
		m_StepData.PartsListFontStyle = m_newFontStyle;
		m_StepData.PartsListFontSize = m_newFontSize;
		m_StepData.PartsListFontColor = m_newFontColor;
		m_StepData.PartsListFontOffsetInMili = m_newFontOffsetInMili;
		m_StepData.PartsListPaddingInMili = m_NewPaddingInMili;
		m_StepData.PartsListSpacingInMili = m_newSpacingInMili;
		m_StepData.PaddingUnit = m_newPaddingUnit;

		m_StepData.IsPartsListUseGlobalStyle = m_newGlobalStyle;
	}
}
