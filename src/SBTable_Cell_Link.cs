using UnityEngine;

/// <summary>
/// Cell that shows its text as a link; a click opens it.
/// </summary>
public class SBTable_Cell_Link : MonoBehaviour, SBTable_ICell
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

	private void OnClick()
	{
		if (m_CellData != null && !string.IsNullOrEmpty(m_CellData.Text))
		{
			Application.OpenURL(m_CellData.Text);
		}
	}
}
