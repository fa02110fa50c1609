/*
 * Fills an SBTable on the same GameObject with the parts an LXF export could not write, one row
 * per dictionary entry across five problem groups. The columns are created on the first
 * updateTable call. Each call clears the rows, then adds the groups in a fixed order: not in the
 * library, then missing part, assembly, decoration and sticker.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The table of parts an LXF export could not write: one row a part, with what went wrong and how many.
/// </summary>
public class ExportAsLxfResult_ResultError : MonoBehaviour
{
	/// <summary>
	/// Stays null until the first updateTable call; initTable both fetches the table and builds its
	/// columns.
	/// </summary>
	private SBTable table = null;

	public void updateTable(Dictionary<PartInfo, int> nonexistingPartInfoDic, Dictionary<PartInfo, int> missingPartInfoDic,
		Dictionary<PartInfo, int> missingAssemblyInfoDic, Dictionary<PartInfo, int> missingDecorationsInfoDic, Dictionary<PartInfo, int> missingStickersInfoDic)
	{
		if (table == null)
			initTable();

		// Clearing first means repeated calls replace the rows instead of appending to them.
		table.resetTableContents();

		addRows("Not in the library", nonexistingPartInfoDic);
		addRows("No LDD part", missingPartInfoDic);
		addRows("No LDD assembly", missingAssemblyInfoDic);
		addRows("No LDD decoration", missingDecorationsInfoDic);
		addRows("No LDD sticker", missingStickersInfoDic);
	}

	private void addRows(string reason, Dictionary<PartInfo, int> partInfoDic)
	{
		// Rows follow each dictionary's enumeration order, and a part found in two dictionaries
		// gets one row per group.
		foreach (KeyValuePair<PartInfo, int> pair in partInfoDic)
		{
			List<SBTable_CellData> row = new List<SBTable_CellData>();
			row.Add(new SBTable_CellData(pair.Key.ldrawItemNo));
			row.Add(new SBTable_CellData(pair.Key.description));
			row.Add(new SBTable_CellData(reason));
			row.Add(new SBTable_CellData(pair.Value.ToString()));
			table.addRow(row);
		}
	}

	private void initTable()
	{
		table = transform.GetComponent<SBTable>();

		// The four lists are matched by position, and Qty is the only right-aligned column.
		List<string> colNames = new List<string>() { "Part", "Description", "Problem", "Qty" };
		List<int> columnWidths = new List<int>() { 100, 250, 150, 50 };
		List<SBTable.CellType> cellTypes = new List<SBTable.CellType>() { SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.Text };
		List<NGUIText.Alignment> cellAlignments = new List<NGUIText.Alignment>() { NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Right };

		table.createTable(colNames, columnWidths, cellTypes, cellAlignments, 30, false);
	}
}
