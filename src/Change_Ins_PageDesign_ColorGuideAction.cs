/*
 * Records one edit of a color guide item's own look so the page designer can undo and redo it. The
 * edit covers the content rect, background, border, color-name visibility, font, padding, assembly
 * margin, padding unit and the global-style flag. The constructor copies the item's current values
 * as the old state and takes the new state from its arguments, so it has to run before the new
 * values are written to the item. undo and redo each first call the inherited
 * ApplyCurrentSelectingItemMeta, then write one full set of values, old or new, back to the same
 * item.
 */
using UnityEngine;

public class Change_Ins_PageDesign_ColorGuideAction : Ins_PageDesign_UndoAction
{
	/// <summary>
	/// The item that both undo and redo write into; the constructor reads from it at once, so it
	/// must not be null.
	/// </summary>
	private Ins_ColorGuideItemData m_ColorGuideItemData;
	/// <summary>
	/// Each old/new pair below holds one item property before and after the edit; the Rect, Color
	/// and vector pairs are Unity structs, so they are independent copies of the values as they
	/// were at construction.
	/// </summary>
	private bool m_oldGlobalStyle;
	private bool m_newGlobalStyle;
	private Rect m_oldRect;
	private Rect m_newRect;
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
	private bool m_oldIsShowColorName;
	private bool m_newIsShowColorName;
	private string m_oldFontFamily;
	private string m_newFontFamily;
	private FontStyle m_oldFontStyle;
	private FontStyle m_newFontStyle;
	private int m_oldFontSize;
	private int m_newFontSize;
	private Color m_oldFontColor;
	private Color m_newFontColor;
	/// <summary>
	/// Padding and its length unit are restored together by undo and redo, so a padding value
	/// always comes back alongside the unit it was recorded with.
	/// </summary>
	private Vector4 m_oldPaddingInMili;
	private Vector4 m_NewPaddingInMili;
	private Vector2 m_oldAssemblyMarginInMili;
	private Vector2 m_NewAssemblyMarginInMili;
	private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
	private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;

	public Change_Ins_PageDesign_ColorGuideAction(Ins_ColorGuideItemData itemData,bool newUseGlobalStyle, Rect newRect, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, bool newIsShowColorName, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		// Every old value is read here from the item as it is now; building this action after the
		// item has already changed would record the new values as the old ones, and undo would
		// then change nothing.
		this.m_ColorGuideItemData = itemData;
		this.m_oldGlobalStyle = itemData.IsPartColorGuideUseGlobalStyle;
		this.m_oldRect = itemData.ContentRect;
		this.m_oldIsUsingBackground = itemData.IsPartColorGuideUseBackground;
		this.m_oldBgColor = itemData.PartColorGuideBgColor;
		this.m_oldIsUsingBorder = itemData.IsPartColorGuideUseBorder;
		this.m_oldBorderColor = itemData.PartColorGuideBorderColor;
		this.m_oldBorderThickness = itemData.PartColorGuideBorderThickness;
		this.m_oldBorderRadius = itemData.PartColorGuideBorderRadius;
		this.m_oldIsShowColorName = itemData.IsShowColorName;
		this.m_oldFontFamily = itemData.PartColorGuideFontFamily;
		this.m_oldFontStyle = itemData.PartColorGuideFontStyle;
		this.m_oldFontSize = itemData.PartColorGuideFontSize;
		this.m_oldFontColor = itemData.PartColorGuideFontColor;
		this.m_oldPaddingInMili = itemData.PartColorGuidePaddingInMili;
		this.m_oldAssemblyMarginInMili = itemData.PartColorGuideAssemblyMarginInMili;
		this.m_oldPaddingUnit = itemData.PaddingUnit;
		this.m_newGlobalStyle = newUseGlobalStyle;
		this.m_newRect = newRect;
		this.m_newIsUsingBackground = newUseBGColor;
		this.m_newBgColor = newBGColor;
		this.m_newIsUsingBorder = newUseBorder;
		this.m_newBorderColor = newBordercolor;
		this.m_newBorderThickness = newBorderThickness;
		this.m_newBorderRadius = newBorderRadius;
		this.m_newIsShowColorName = newIsShowColorName;
		this.m_newFontFamily = newFontFamily;
		this.m_newFontStyle = newFontStyle;
		this.m_newFontSize = newFontSize;
		this.m_newFontColor = newFontColor;
		this.m_NewPaddingInMili = newPadding;
		this.m_NewAssemblyMarginInMili = newAssemblyMargin;
		this.m_newPaddingUnit = newPaddingUnit;
	}

	/// <summary>
	/// Restores the recorded old values; undo, redo and the constructor share one property list, so
	/// a property added to one of them must be added to the other two.
	/// </summary>
	public override void undo()
    {
		// Runs before any property is written, in both undo and redo.
		this.ApplyCurrentSelectingItemMeta();

		m_ColorGuideItemData.IsPartColorGuideUseBackground = this.m_oldIsUsingBackground;
		m_ColorGuideItemData.ContentRect = this.m_oldRect;
		m_ColorGuideItemData.PartColorGuideBgColor = this.m_oldBgColor;
		m_ColorGuideItemData.IsPartColorGuideUseBorder = this.m_oldIsUsingBorder;
		m_ColorGuideItemData.PartColorGuideBorderColor = this.m_oldBorderColor;
		m_ColorGuideItemData.PartColorGuideBorderThickness = this.m_oldBorderThickness;
		m_ColorGuideItemData.PartColorGuideBorderRadius = this.m_oldBorderRadius;
		m_ColorGuideItemData.IsShowColorName = this.m_oldIsShowColorName;
		m_ColorGuideItemData.PartColorGuideFontFamily = this.m_oldFontFamily;
		m_ColorGuideItemData.PartColorGuideFontStyle = this.m_oldFontStyle;
		m_ColorGuideItemData.PartColorGuideFontSize = this.m_oldFontSize;
		m_ColorGuideItemData.PartColorGuideFontColor = this.m_oldFontColor;
		m_ColorGuideItemData.PartColorGuidePaddingInMili = this.m_oldPaddingInMili;
		m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = this.m_oldAssemblyMarginInMili;
		m_ColorGuideItemData.PaddingUnit = this.m_oldPaddingUnit;
		// In both undo and redo the global-style flag is written after every per-item value; keep
		// it last when adding properties so the two methods stay in the same order.
		m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = this.m_oldGlobalStyle;
	}

	/// <summary>
	/// Reapplies the values given to the constructor, whatever the item holds at the time.
	/// </summary>
	public override void redo()
    {
		this.ApplyCurrentSelectingItemMeta();

		m_ColorGuideItemData.IsPartColorGuideUseBackground = this.m_newIsUsingBackground;
		m_ColorGuideItemData.ContentRect = this.m_newRect;
		m_ColorGuideItemData.PartColorGuideBgColor = this.m_newBgColor;
		m_ColorGuideItemData.IsPartColorGuideUseBorder = this.m_newIsUsingBorder;
		m_ColorGuideItemData.PartColorGuideBorderColor = this.m_newBorderColor;
		m_ColorGuideItemData.PartColorGuideBorderThickness = this.m_newBorderThickness;
		m_ColorGuideItemData.PartColorGuideBorderRadius = this.m_newBorderRadius;
		m_ColorGuideItemData.IsShowColorName = this.m_newIsShowColorName;
		m_ColorGuideItemData.PartColorGuideFontFamily = this.m_newFontFamily;
		m_ColorGuideItemData.PartColorGuideFontStyle = this.m_newFontStyle;
		m_ColorGuideItemData.PartColorGuideFontSize = this.m_newFontSize;
		m_ColorGuideItemData.PartColorGuideFontColor = this.m_newFontColor;
		m_ColorGuideItemData.PartColorGuidePaddingInMili = this.m_NewPaddingInMili;
		m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = this.m_NewAssemblyMarginInMili;
		m_ColorGuideItemData.PaddingUnit = this.m_newPaddingUnit;
		m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = this.m_newGlobalStyle;
	}
}
