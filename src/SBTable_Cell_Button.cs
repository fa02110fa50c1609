/*
 * A table cell that sizes an SBButton from its cell data and shows the data's sprite. Clicks go
 * both to the data's own callback and, through onClick, to any listener, which receives the cell.
 */
using UnityEngine;

public class SBTable_Cell_Button : MonoBehaviour, SBTable_ICell
{
	public CellDelegate onClick;

	public SBButton m_Button;
	public UIWidget m_uiWidget;
	
	private SBTable_CellData m_CellData;
	public SBTable_CellData CellData
	{
		get
		{
			return m_CellData;
		}
		
		set
		{
			// Reads the outgoing data's handler, so this must run before m_CellData is replaced.
			if(m_CellData != null && m_CellData.onClickButton != null) {
				EventDelegate.Remove(m_Button.onClick, m_CellData.onClickButton);
			}
			m_CellData = value;
			updateData();
		}
	}
	
	private void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}
	
	private void updateData()
	{
		m_uiWidget.width = m_CellData.Width;
		m_uiWidget.height = m_CellData.Height;
		m_Button.normalSprite = m_CellData.SpriteName;
		
		// Each time CellData is set, the handler of the previous data is removed before this one
		// is added.
		if(m_CellData.onClickButton != null) {
			EventDelegate.Add(m_Button.onClick, m_CellData.onClickButton);
		}
	}
	
	private void initEventHandler()
	{
		// Registered once in Start, apart from the per-data callback, so it survives CellData
		// changes.
		EventDelegate.Add(m_Button.onClick, new EventDelegate.Callback(OnClick));
	}
	
	private void Start()
	{
		initEventHandler();

	}
	
	public delegate void CellDelegate(SBTable_Cell_Button cell);
}
