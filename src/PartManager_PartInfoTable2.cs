using System.Collections.Generic;

/// <summary>
/// The part manager's second table: the same definition file, to copy a base number or categories
/// from; it shows every row that passes its own filter, new or not.
/// </summary>
public class PartManager_PartInfoTable2 : PartManager_PartInfoTable
{
	protected override bool isShown(List<SBTable_CellData> row)
	{
		return passesFilter(row);
	}
}
