using UnityEngine;

/// <summary>
/// Cell that shows its text after an icon (the sprite named by SpriteName; none when empty).
/// </summary>
public class SBTable_Cell_TextWithIcon : MonoBehaviour, SBTable_ICell
{
	public UILabel m_Label;
	public UISprite m_Icon;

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
		bool hasIcon = !string.IsNullOrEmpty(m_CellData.SpriteName);
		m_Icon.gameObject.SetActive(hasIcon);
		if (hasIcon)
		{
			m_Icon.spriteName = m_CellData.SpriteName;
		}
	}
}
