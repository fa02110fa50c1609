using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One drawn row of a table: its cells by column, and the row's click and double click.
/// </summary>
public class SBTable_Row : MonoBehaviour
{
	public SBTable.SBTableRowDelegate onClick;
	public SBTable.SBTableRowDelegate onDoubleClick;

	private List<SBTable_ICell> m_CellList = new List<SBTable_ICell>();

	public List<SBTable_ICell> CellList
	{
		get
		{
			return m_CellList;
		}
	}

	private void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}

	private void OnDoubleClick()
	{
		if (onDoubleClick != null)
		{
			onDoubleClick(this);
		}
	}
}
