/*
 * Shows one table cell: assigning CellData at once sizes the object's UIWidget to the cell's width
 * and height, and sets the label's text and alignment.
 */
using UnityEngine;

/// <summary>
/// Cell that shows its text.
/// </summary>
public class SBTable_Cell_Text : MonoBehaviour, SBTable_ICell
{
	public UILabel m_Label;

	private SBTable_CellData m_CellData;
	public SBTable_CellData CellData
	{
		get
		{
			return m_CellData;
		}
		
		set
		{
			m_CellData = value;
			updateData();
		}
	}
	
	private void updateData()
	{
		UIWidget widget = GetComponent<UIWidget>();
		widget.width = m_CellData.Width;
		widget.height = m_CellData.Height;
		m_Label.text = m_CellData.Text;
		m_Label.alignment = m_CellData.Alignment;
	}
}
