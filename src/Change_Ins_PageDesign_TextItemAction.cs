/*
 * Records an edit to a text item: its text, placement and rotation, font, spacing and alignment,
 * and border. The constructor reads all of these from the Ins_TextItemData as the old state and
 * takes the caller's values as the new state, so it must run before the item is changed. Undo and
 * redo call ApplyCurrentSelectingItemMeta and then write one snapshot back onto the same item,
 * field by field.
 */
using UnityEngine;

public class Change_Ins_PageDesign_TextItemAction : Ins_PageDesign_UndoAction {
	
	/// <summary>
	/// The item being edited; both snapshots are applied to this one object.
	/// </summary>
	private Ins_TextItemData m_itemData;

	private string m_oldTextVaule;
	private string m_newTextVaule;

	/// <summary>
	/// The content rectangle and rotation are restored together with everything else, so a move, a
	/// resize and a rotation in one edit are undone as a single action.
	/// </summary>
	private Rect m_oldContentRect;
	private Rect m_newContentRect;
	private float m_oldRotation;
	private float m_newRotation;

	private int m_oldFontSize;
	private int m_newFontSize;
	private Color m_oldFontColor;
	private Color m_newFontColor;

	private string m_oldFontFamily;
	private string m_newFontFamily;
	private FontStyle m_oldFontStyle;
	private FontStyle m_newFontStyle;
	/// <summary>
	/// Letter spacing and line height are integers, stored and restored exactly as given, including
	/// zero or negative values.
	/// </summary>
	private int m_oldLetterSpacing;
	private int m_newLetterSpacing;
	private int m_oldLineHeight;
	private int m_newLineHeight;
	private Ins_TextItemData.HorizontalAlignmentT m_oldHorizontalAlignment;
	private Ins_TextItemData.HorizontalAlignmentT m_newHorizontalAlignment;
	private Ins_TextItemData.VerticalAlignmentT m_oldVerticalAlignment;
	private Ins_TextItemData.VerticalAlignmentT m_newVerticalAlignment;

	private bool m_oldShowBorder;
	private bool m_newShowBorder;
	private int m_oldBorderThickness;
	private int m_newBorderThickness;
	private int m_oldBorderRadius;
	private int m_newBorderRadius;
	private Color m_oldBorderColor;
	private Color m_newBorderColor;

	/// <summary>
	/// The border arguments showBorder, borderThickness, borderRadius and borderColor lack the
	/// "new" prefix, but they are stored as new values like the rest. Redo writes every property,
	/// so a caller changing only one of them must pass the current values for all the others.
	/// </summary>
	public Change_Ins_PageDesign_TextItemAction (Ins_TextItemData textData, string newText, Rect newRect, float newRotation, string newFontFamily, FontStyle newFontStyle, int newFontSize, Color newFontColor, int newLetterSpacing, int newLineHeight,  Ins_TextItemData.HorizontalAlignmentT newHorizontalAlignment, Ins_TextItemData.VerticalAlignmentT newVerticalAlignment, bool showBorder, int borderThickness, int borderRadius, Color borderColor)
	{
		m_itemData = textData;

		m_oldTextVaule = textData.TextValue;
		m_oldContentRect = textData.ContentRect;
		m_oldRotation = textData.Rotation;
		m_oldFontFamily = textData.FontFamily;
		m_oldFontStyle = textData.FontStyle;
		m_oldFontSize = textData.FontSize;
		m_oldFontColor = textData.FontColor;
		m_oldLetterSpacing = textData.LetterSpacing;
		m_oldLineHeight = textData.LineHeight;
		m_oldHorizontalAlignment = textData.HorizontalAlignment;
		m_oldVerticalAlignment = textData.VerticalAlignment;
		m_oldShowBorder = textData.ShowBorder;
		m_oldBorderThickness = textData.BorderThickness;
		m_oldBorderRadius = textData.BorderRadius;
		m_oldBorderColor = textData.BorderColor;

		m_newTextVaule = newText;
		m_newContentRect = newRect;
		m_newRotation = newRotation;
		m_newFontFamily = newFontFamily;
		m_newFontStyle = newFontStyle;
		m_newFontSize = newFontSize;
		m_newFontColor = newFontColor;
		m_newLetterSpacing = newLetterSpacing;
		m_newLineHeight = newLineHeight;
		m_newHorizontalAlignment = newHorizontalAlignment;
		m_newVerticalAlignment = newVerticalAlignment;
		m_newShowBorder = showBorder;
		m_newBorderThickness = borderThickness;
		m_newBorderRadius = borderRadius;
		m_newBorderColor = borderColor;
	}
	public override void undo()
	{
		ApplyCurrentSelectingItemMeta ();
		// Undo restores all fifteen properties, whether or not the edit changed them.
		m_itemData.TextValue = m_oldTextVaule;
		m_itemData.ContentRect = m_oldContentRect;
		m_itemData.Rotation = m_oldRotation;	
		m_itemData.FontFamily = m_oldFontFamily;
		m_itemData.FontStyle = m_oldFontStyle;
		m_itemData.FontSize = m_oldFontSize;
		m_itemData.FontColor = m_oldFontColor;
		m_itemData.LetterSpacing = m_oldLetterSpacing;
		m_itemData.LineHeight = m_oldLineHeight;
		m_itemData.HorizontalAlignment = m_oldHorizontalAlignment;
		m_itemData.VerticalAlignment = m_oldVerticalAlignment;
		m_itemData.ShowBorder = m_oldShowBorder;
		m_itemData.BorderColor = m_oldBorderColor;
		m_itemData.BorderThickness = m_oldBorderThickness;
		m_itemData.BorderRadius = m_oldBorderRadius;
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta ();
		// Redo writes the full new snapshot in the same way.
		m_itemData.TextValue = m_newTextVaule;
		m_itemData.ContentRect = m_newContentRect;
		m_itemData.Rotation = m_newRotation;
		m_itemData.FontFamily = m_newFontFamily;
		m_itemData.FontStyle = m_newFontStyle;
		m_itemData.FontSize = m_newFontSize;
		m_itemData.FontColor = m_newFontColor;
		m_itemData.LetterSpacing = m_newLetterSpacing;
		m_itemData.LineHeight = m_newLineHeight;
		m_itemData.HorizontalAlignment = m_newHorizontalAlignment;
		m_itemData.VerticalAlignment = m_newVerticalAlignment;
		m_itemData.ShowBorder = m_newShowBorder;
		m_itemData.BorderColor = m_newBorderColor;
		m_itemData.BorderThickness = m_newBorderThickness;
		m_itemData.BorderRadius = m_newBorderRadius;
	}

}
