using UnityEngine;

/// <summary>
/// Cell whose text can be edited; the edit is written back to the cell data, so it survives
/// redraws and sorting.
/// </summary>
public class SBTable_Cell_EditibleText : MonoBehaviour, SBTable_ICell
{
	public UIInput m_Input;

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
		m_Input.value = m_CellData.Text;
		m_Input.label.alignment = m_CellData.Alignment;
	}

	private void OnChangeText()
	{
		if (m_CellData != null)
		{
			m_CellData.Text = m_Input.value;
		}
	}

	private void Start()
	{
		EventDelegate.Add(m_Input.onChange, OnChangeText);
	}
}
