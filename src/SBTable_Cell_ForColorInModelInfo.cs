using UnityEngine;

/// <summary>
/// Colour name cell of the model's parts list: red when the colour is not available for the part
/// (IsBoolValue), the label's own colour otherwise.
/// </summary>
public class SBTable_Cell_ForColorInModelInfo : MonoBehaviour, SBTable_ICell
{
	public UILabel m_Label;
	public Color m_UnavailableColor = Color.red;

	private Color m_NormalColor;
	private bool m_isNormalColorKept = false;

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
		if (!m_isNormalColorKept)
		{
			m_NormalColor = m_Label.color;
			m_isNormalColorKept = true;
		}
		m_Label.text = m_CellData.Text;
		m_Label.alignment = m_CellData.Alignment;
		m_Label.color = m_CellData.IsBoolValue ? m_UnavailableColor : m_NormalColor;
	}
}
