/*
 * Undo step for the rotation indicator of one step, covering its visibility, its rect, or both.
 */
using UnityEngine;

public class Change_Ins_PageDesign_StepItem_RotationIndicatorAction : Ins_PageDesign_UndoAction
{
	Ins_StepItemData m_StepData;

	bool m_isModifiedVisible;
	bool m_isModifiedRect;

	bool m_oldIsVisible;
	bool m_newIsVisible;

	Rect m_oldRect;
	Rect m_newRect;

	public Change_Ins_PageDesign_StepItem_RotationIndicatorAction(Ins_StepItemData stepData)
	{
		m_StepData = stepData;
	}

	/// <summary>
	/// Each setter reads the step's current value as the old one and marks that property as
	/// changed, so it must be called before the step is modified. A property that is never set is
	/// left alone by undo and redo.
	/// </summary>
	public bool IsVisible
	{
		set
		{
			m_isModifiedVisible = true;
			m_oldIsVisible = m_StepData.IsShowRotationIndicator;
			m_newIsVisible = value;
		}
	}

	public Rect Rect
	{
		set
		{ 
			m_isModifiedRect = true;
			m_oldRect = m_StepData.RotationIndicationRect;
			m_newRect = value;
		}
	}

	public override void undo()
	{
		ApplyCurrentSelectingItemMeta();

		// For example, if only Rect was set, undo restores the rect and leaves the visibility as
		// it is.
		if (m_isModifiedVisible)
		{ 
			m_StepData.IsShowRotationIndicator = m_oldIsVisible;
		}

		if (m_isModifiedRect)
		{
			m_StepData.RotationIndicationRect = m_oldRect;
		}
	}

	public override void redo()
	{
		ApplyCurrentSelectingItemMeta();

		if (m_isModifiedVisible)
		{
			m_StepData.IsShowRotationIndicator = m_newIsVisible;
		}

		if (m_isModifiedRect)
		{
			m_StepData.RotationIndicationRect = m_newRect;
		}
	}
}
