using UnityEngine;

/// <summary>
/// Title cell of a column; once enableButton is called, a click on it reports through onClick
/// (the table sorts by the column).
/// </summary>
public class SBTable_CellHeader : MonoBehaviour
{
	public SBTable.SBTableHeaderDelegate onClick;

	public UILabel m_Label;

	private SBTable_CellHeaderData m_HeaderData;
	private bool m_isButtonEnabled = false;

	public SBTable_CellHeaderData HeaderData
	{
		get
		{
			return m_HeaderData;
		}

		set
		{
			m_HeaderData = value;
			updateData();
		}
	}

	public SBTable.CellType CellType
	{
		get
		{
			return m_HeaderData.CellType;
		}
	}

	public void enableButton()
	{
		m_isButtonEnabled = true;
		Collider col = GetComponent<Collider>();
		if (col != null)
		{
			col.enabled = true;
		}
	}

	private void updateData()
	{
		GetComponent<UIWidget>().width = m_HeaderData.Width;
		m_Label.text = m_HeaderData.Text;
		m_Label.alignment = m_HeaderData.Alignment;
	}

	private void OnClick()
	{
		if (m_isButtonEnabled && onClick != null)
		{
			onClick(this);
		}
	}
}
