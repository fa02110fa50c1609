/*
 * Records a change to the shared color guide style in Ins_StyleData and, when an item is given,
 * switches that item between the shared style and its own copy of it. The constructor snapshots
 * the old values from the style data, not from the item, and takes the new ones from its
 * arguments. redo writes the new style to the style data and turns the item's global-style flag
 * on. undo writes the old style back to the style data and, for a non-null item, turns the flag
 * off and copies the old style values into the item's own properties. With a null item only the
 * style data changes and ApplyCurrentSelectingItemMeta is skipped.
 */
using UnityEngine;
public class Change_Ins_PageDesign_ColorGuideStyleAction : Ins_PageDesign_UndoAction
{

	/// <summary>
	/// Shared style record written by both undo and redo; the constructor reads from it, so it must
	/// not be null.
	/// </summary>
	private Ins_StyleData m_styleData;
	/// <summary>
	/// Optional item tied to this style change; it may be null, and every use below is guarded.
	/// </summary>
	private Ins_ColorGuideItemData m_ColorGuideItemData;

	/// <summary>
	/// These old/new pairs mirror the style data's color guide properties; unlike the per-item
	/// action there is no rect, color-name visibility or global-style pair here.
	/// </summary>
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
	private Vector2 m_oldAssemblyMarginInMili;
	private Vector2 m_NewAssemblyMarginInMili;
	private Ins_StyleHelper.LengthUnitT m_oldPaddingUnit;
	private Ins_StyleHelper.LengthUnitT m_newPaddingUnit;
	public Change_Ins_PageDesign_ColorGuideStyleAction(Ins_StyleData styleData, Ins_ColorGuideItemData sizeGuideItemData, bool newUseBGColor, Color newBGColor, bool newUseBorder, Color newBordercolor, int newBorderThickness, int newBorderRadius, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, Vector4 newPadding, Vector2 newAssemblyMargin, Ins_StyleHelper.LengthUnitT newPaddingUnit)
	{
		// Old values come only from styleData; the item's own properties at this moment are not
		// recorded.
		this.m_styleData = styleData;
		this.m_ColorGuideItemData = sizeGuideItemData;

		this.m_oldIsUsingBackground = styleData.IsPartColorGuideUseBgColor;
		this.m_oldBgColor = styleData.PartColorGuideBgColor;
		this.m_oldIsUsingBorder = styleData.IsPartColorGuideUseBorder;
		this.m_oldBorderColor = styleData.PartColorGuideBorderColor;
		this.m_oldBorderThickness = styleData.PartColorGuideBorderThickness;
		this.m_oldBorderRadius = styleData.PartColorGuideBorderRadius;
		this.m_oldFontFamily = styleData.PartColorGuideFontFamily;
		this.m_oldFontStyle = styleData.PartColorGuideFontStyle;
		this.m_oldFontSize = styleData.PartColorGuideFontSize;
		this.m_oldFontColor = styleData.PartColorGuideFontColor;
		this.m_oldPaddingInMili = styleData.PartColorGuidePaddingInMili;
		this.m_oldAssemblyMarginInMili = styleData.PartColorGuideAssemblyMarginInMili;
		this.m_oldPaddingUnit = styleData.PaddingUnit;

		this.m_newIsUsingBackground = newUseBGColor;
		this.m_newBgColor = newBGColor;
		this.m_newIsUsingBorder = newUseBorder;
		this.m_newBorderColor = newBordercolor;
		this.m_newBorderThickness = newBorderThickness;
		this.m_newBorderRadius = newBorderRadius;
		this.m_newFontFamily = newFontFamily;
		this.m_newFontStyle = newFontStyle;
		this.m_newFontSize = newFontSize;
		this.m_newFontColor = newFontColor;
		this.m_NewPaddingInMili = newPadding;
		this.m_NewAssemblyMarginInMili = newAssemblyMargin;
		this.m_newPaddingUnit = newPaddingUnit;
	}

	public override void undo()
    {
		// The inherited call runs only when an item is attached, in both undo and redo.
		if(this.m_ColorGuideItemData != null)
        {
			this.ApplyCurrentSelectingItemMeta();
		}

		m_styleData.IsPartColorGuideUseBgColor = this.m_oldIsUsingBackground;
		m_styleData.PartColorGuideBgColor = this.m_oldBgColor;
		m_styleData.IsPartColorGuideUseBorder = this.m_oldIsUsingBorder;
		m_styleData.PartColorGuideBorderColor = this.m_oldBorderColor;
		m_styleData.PartColorGuideBorderThickness = this.m_oldBorderThickness;
		m_styleData.PartColorGuideBorderRadius = this.m_oldBorderRadius;
		m_styleData.PartColorGuideFontFamily = this.m_oldFontFamily;
		m_styleData.PartColorGuideFontStyle = this.m_oldFontStyle;
		m_styleData.PartColorGuideFontSize = this.m_oldFontSize;
		m_styleData.PartColorGuideFontColor = this.m_oldFontColor;
		m_styleData.PartColorGuidePaddingInMili = this.m_oldPaddingInMili;
		m_styleData.PartColorGuideAssemblyMarginInMili = this.m_oldAssemblyMarginInMili;
		m_styleData.PaddingUnit = this.m_oldPaddingUnit;

		// After undo the item stops using the global style and instead holds, as its own
		// properties, the same old values that were just restored to the style data.
		if (this.m_ColorGuideItemData != null)
        {
			m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = false;
			m_ColorGuideItemData.IsPartColorGuideUseBackground = this.m_oldIsUsingBackground;
			m_ColorGuideItemData.PartColorGuideBgColor = this.m_oldBgColor;
			m_ColorGuideItemData.IsPartColorGuideUseBorder = this.m_oldIsUsingBorder;
			m_ColorGuideItemData.PartColorGuideBorderColor = this.m_oldBorderColor;
			m_ColorGuideItemData.PartColorGuideBorderThickness = this.m_oldBorderThickness;
			m_ColorGuideItemData.PartColorGuideBorderRadius = this.m_oldBorderRadius;
			m_ColorGuideItemData.PartColorGuideFontFamily = this.m_oldFontFamily;
			m_ColorGuideItemData.PartColorGuideFontStyle = this.m_oldFontStyle;
			m_ColorGuideItemData.PartColorGuideFontSize = this.m_oldFontSize;
			m_ColorGuideItemData.PartColorGuideFontColor = this.m_oldFontColor;
			m_ColorGuideItemData.PartColorGuidePaddingInMili = this.m_oldPaddingInMili;
			m_ColorGuideItemData.PartColorGuideAssemblyMarginInMili = this.m_oldAssemblyMarginInMili;
			m_ColorGuideItemData.PaddingUnit = this.m_oldPaddingUnit;
		}
	}

	public override void redo()
    {
		if (this.m_ColorGuideItemData != null)
		{
			this.ApplyCurrentSelectingItemMeta();
		}

		m_styleData.IsPartColorGuideUseBgColor = this.m_newIsUsingBackground;
		m_styleData.PartColorGuideBgColor = this.m_newBgColor;
		m_styleData.IsPartColorGuideUseBorder = this.m_newIsUsingBorder;
		m_styleData.PartColorGuideBorderColor = this.m_newBorderColor;
		m_styleData.PartColorGuideBorderThickness = this.m_newBorderThickness;
		m_styleData.PartColorGuideBorderRadius = this.m_newBorderRadius;
		m_styleData.PartColorGuideFontFamily = this.m_newFontFamily;
		m_styleData.PartColorGuideFontStyle = this.m_newFontStyle;
		m_styleData.PartColorGuideFontSize = this.m_newFontSize;
		m_styleData.PartColorGuideFontColor = this.m_newFontColor;
		m_styleData.PartColorGuidePaddingInMili = this.m_NewPaddingInMili;
		m_styleData.PartColorGuideAssemblyMarginInMili = this.m_NewAssemblyMarginInMili;
		m_styleData.PaddingUnit = this.m_newPaddingUnit;

		// redo changes only the flag; the item's own properties keep whatever an earlier undo
		// copied into them, and the item is marked as using the global style again.
		if (this.m_ColorGuideItemData != null)
		{
			m_ColorGuideItemData.IsPartColorGuideUseGlobalStyle = true;
		}
	}
}
