/*
 * Shows a model's bounding-box size as a table with one row each for studs, inches and
 * centimetres, and columns for width, length and height. Start builds the empty table. updateTable
 * clears the old rows and adds three rows worked out from the model's Bounds.size.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelInfo_PhysicalInfo_DimensionTable : MonoBehaviour
{
	private const float CENTI2INCH = 0.393701f;
	private const float CENTI2STUD = 1.25f;

	private SBTable table = null;

	public void updateTable(LDrawModel selectedModel)
	{
		if (table == null)
			getComponents();

		// Old rows are cleared first, so repeated updates never stack rows.
		table.resetTableContents();

		addRowDataInTable(selectedModel.Bounds.size);
	}

	private void addRowDataInTable(Vector3 fBound)
	{
		// Bounds are divided by 25 to give the centimetre values. Inches and studs are then worked
		// out from these. Example: x = 100 gives 4.0 cm, 4 × 0.393701 = 1.57 in shown as "1.6",
		// and 4 × 1.25 = 5.0 studs.
		Vector3 wlh = new Vector3(fBound.x, fBound.y, fBound.z) / 25f;
		Vector3 iwlh = new Vector3(wlh.x, wlh.y, wlh.z) * CENTI2INCH;
		Vector3 studWLH = new Vector3(wlh.x, wlh.y, wlh.z) * CENTI2STUD;

		// ----------------
		System.Collections.Generic.List<SBTable_CellData> table_cellData_array = new System.Collections.Generic.List<SBTable_CellData>();

		SBTable_CellData cellData = new SBTable_CellData("Studs");
		table_cellData_array.Add(cellData);

		// Cells follow x, z, y so they match the Width, Length, Height headings; the y axis is
		// shown as height.
		cellData = new SBTable_CellData(convStr(studWLH.x));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(studWLH.z));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(studWLH.y));
		table_cellData_array.Add(cellData);


		table.addRow(table_cellData_array);

		// -----------------
		table_cellData_array = new System.Collections.Generic.List<SBTable_CellData>();

		cellData = new SBTable_CellData("Inches");
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(iwlh.x));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(iwlh.z));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(iwlh.y));
		table_cellData_array.Add(cellData);

		table.addRow(table_cellData_array);
		// Centi

		// -----------------
		table_cellData_array = new System.Collections.Generic.List<SBTable_CellData>();

		cellData = new SBTable_CellData("Centimeters");
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(wlh.x));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(wlh.z));
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(convStr(wlh.y));
		table_cellData_array.Add(cellData);

		table.addRow(table_cellData_array);
	}

	private string convStr(float fnum)
	{
		// Shows one decimal with at least one integer digit, so 0.04 becomes "0.0" and 12.345
		// becomes "12.3".
		return string.Format("{0:#0.0}", fnum);
	}

	private void getComponents()
	{
		table = transform.GetComponent<SBTable>();
	}

	public void initTable()
	{
		// The four lists line up by index, with one entry per column: the unit label, then the
		// three measurements.
		System.Collections.Generic.List<int> columnWidths = new System.Collections.Generic.List<int>()
		{
			250, 100, 100, 100
		};

		System.Collections.Generic.List<string> colNames = new System.Collections.Generic.List<string>()
		{
			"Units", "Width", "Length", "Height"
		};

		System.Collections.Generic.List<SBTable.CellType> cellTypes = new System.Collections.Generic.List<SBTable.CellType>()
		{
			SBTable.CellType.Text,
			SBTable.CellType.Text,
			SBTable.CellType.Text,
			SBTable.CellType.Text
		};

		System.Collections.Generic.List<NGUIText.Alignment> cellAlignments = new System.Collections.Generic.List<NGUIText.Alignment>()
		{
			NGUIText.Alignment.Left,
			NGUIText.Alignment.Left,
			NGUIText.Alignment.Left,
			NGUIText.Alignment.Left
		};

		int rowHeight = 24;

		bool changeByUser = false;

		table.createTable(colNames, columnWidths, cellTypes, cellAlignments, rowHeight, changeByUser);
	}

	// Use this for initialization
	private void Start()
	{
		getComponents();

		initTable();
	}
}
