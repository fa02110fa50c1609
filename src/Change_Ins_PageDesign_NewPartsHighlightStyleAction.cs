/*
 * Records a change to how newly added parts are highlighted on one style record: visibility,
 * thickness and color. The old values are snapshotted at construction, and undo and redo write one
 * set or the other back.
 */
using UnityEngine;

public class Change_Ins_PageDesign_NewPartsHighlightStyleAction : Ins_PageDesign_UndoAction
{
	private Ins_StyleData m_styleData;

	private bool m_oldVisible;
	private bool m_newVisible;
	private int m_oldThickness;
	private int m_newThickness;
	private Color m_oldColor;
	private Color m_newColor;
	public Change_Ins_PageDesign_NewPartsHighlightStyleAction(Ins_StyleData styleData, bool newVisible, int newThickness, Color newColor)
	{
		this.m_styleData = styleData;

		this.m_oldVisible = styleData.IsHighlightNewPart;
		this.m_oldThickness = styleData.HighlightNewPartThickness;
		this.m_oldColor = styleData.HighlightNewPartColor;

		this.m_newVisible = newVisible;
		this.m_newThickness = newThickness;
		this.m_newColor = newColor;
	}

	/// <summary>
	/// Unlike the item actions, neither undo nor redo calls ApplyCurrentSelectingItemMeta here;
	/// only style data is written.
	/// </summary>
	public override void undo()
    {
		m_styleData.IsHighlightNewPart = this.m_oldVisible;
		m_styleData.HighlightNewPartThickness = this.m_oldThickness;
		m_styleData.HighlightNewPartColor = this.m_oldColor;
	}

	public override void redo()
    {
		m_styleData.IsHighlightNewPart = this.m_newVisible;
		m_styleData.HighlightNewPartThickness = this.m_newThickness;
		m_styleData.HighlightNewPartColor = this.m_newColor;
	}
}
