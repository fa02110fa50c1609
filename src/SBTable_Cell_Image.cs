/*
 * Shows a cell's texture at the size its cell data gives. Each assignment of CellData resizes the
 * widget from the data's width and height and swaps in the data's texture at once.
 */
using UnityEngine;

/// <summary>
/// Cell that shows its texture (a part's picture).
/// </summary>
public class SBTable_Cell_Image : MonoBehaviour, SBTable_ICell
{
	public UITexture m_Texture;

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
		m_Texture.mainTexture = m_CellData.Texture;
	}
}
