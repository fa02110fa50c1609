using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The part manager's table of a parts definition file (StudioPartDefinition2.txt): one row a
/// line, cell 0 the row's index in rowDataList and then the line's tab-separated columns. The
/// table shows the rows that pass FilteringText (words every shown row contains, "exact:x" a cell
/// equal to x, "except:x" no cell containing x) and, while the part manager shows new parts only,
/// the rows whose catalogue number is a new part.
/// </summary>
public class PartManager_PartInfoTable : MonoBehaviour
{
	public SBTable table;
	public SBTable_Row m_SelectingRow;
	public List<List<SBTable_CellData>> rowDataList = new List<List<SBTable_CellData>>();

	const int ColumnCount = 16;
	const int BLItemNoColumn = 3;

	string filteringText = string.Empty;

	public string FilteringText
	{
		set
		{
			filteringText = value ?? string.Empty;
			updateContents();
		}
	}

	void Start()
	{
		table.onClickedRow += row => m_SelectingRow = row;
	}

	public void initContents(string filePath)
	{
		rowDataList = new List<List<SBTable_CellData>>();
		m_SelectingRow = null;
		if (File.Exists(filePath))
		{
			foreach (string line in File.ReadAllLines(filePath))
			{
				if (line.Length == 0)
					continue;
				List<SBTable_CellData> row = new List<SBTable_CellData>();
				row.Add(new SBTable_CellData(rowDataList.Count.ToString()));
				string[] columns = line.Split('\t');
				for (int i = 0; i < ColumnCount; i++)
					row.Add(new SBTable_CellData(i < columns.Length ? columns[i] : string.Empty));
				rowDataList.Add(row);
			}
		}

		if (table.HeaderData(0) == null)
			initTable();
		updateContents();
	}

	void initTable()
	{
		List<string> colNames = new List<string>() { "#", "Studio", "Base", "BL", "BL Key", "LDraw", "LDD", "Description", "Option",
			"BL Cat.", "BL Sub", "Easy Cat.", "Assembly", "Flexible", "Decorated", "XP Cat.", "XP Sub" };
		List<int> widths = new List<int>();
		List<SBTable.CellType> types = new List<SBTable.CellType>();
		List<NGUIText.Alignment> alignments = new List<NGUIText.Alignment>();
		foreach (string name in colNames)
		{
			widths.Add(name == "Description" ? 300 : 80);
			types.Add(SBTable.CellType.Text);
			alignments.Add(NGUIText.Alignment.Left);
		}
		table.createTable(colNames, widths, types, alignments, 24, false);
	}

	/// <summary>
	/// Shows the rows that pass the filters again, after rowDataList or the filters changed.
	/// </summary>
	public void updateContents()
	{
		List<List<SBTable_CellData>> shown = rowDataList.FindAll(isShown);
		table.setRowDataList(shown);
	}

	protected virtual bool isShown(List<SBTable_CellData> row)
	{
		PartManagerUI manager = PartManagerUI.Current;
		if (manager != null && manager.IsShowNewPartsOnly && manager.blItemNoToInfoDic != null
			&& !manager.blItemNoToInfoDic.ContainsKey(row[BLItemNoColumn].Text.Trim().ToLower()))
			return false;
		return passesFilter(row);
	}

	protected bool passesFilter(List<SBTable_CellData> row)
	{
		foreach (string term in filteringText.Split(' '))
		{
			if (term.Length == 0)
				continue;
			if (term.StartsWith("exact:"))
			{
				string exact = term.Substring("exact:".Length);
				if (!row.Exists(cell => cell.Text == exact))
					return false;
			}
			else if (term.StartsWith("except:"))
			{
				string except = term.Substring("except:".Length).ToLower();
				if (except.Length > 0 && row.Exists(cell => cell.Text.ToLower().Contains(except)))
					return false;
			}
			else if (!row.Exists(cell => cell.Text.ToLower().Contains(term.ToLower())))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The rows as the file's lines. For export, only the rows that read as parts, each written as
	/// the catalogue writes a part (PartInfo), so that the file loads as the parts definition.
	/// </summary>
	public StringBuilder writeToStringBuilder(bool forExport)
	{
		StringBuilder sb = new StringBuilder();
		foreach (List<SBTable_CellData> row in rowDataList)
		{
			string line = string.Join("\t", row.GetRange(1, ColumnCount).ConvertAll(cell => cell.Text).ToArray()).TrimEnd('\t');
			if (forExport)
			{
				PartInfo info = new PartInfo();
				if (!info.initWithLine(line))
					continue;
				line = info.ToString();
			}
			sb.Append(line).Append('\n');
		}
		return sb;
	}
}
