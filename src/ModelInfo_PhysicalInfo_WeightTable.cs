/*
 * Shows a model's total weight as a two-row table in ounces and grams. Start creates the column
 * layout. updateTable clears the rows and adds new ones from the gram total worked out by the
 * caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelInfo_PhysicalInfo_WeightTable : MonoBehaviour
{
	private const float GRAM2OUNCES = 0.035274f;

	private SBTable table = null;

	private Transform trsModelInfoWindow = null;

	public void updateTable(LDrawModel selectedModel, double totalGrams)
	{
		if (table == null)
			getComponents();

		// Clearing first means each update leaves exactly the two rows.
		table.resetTableContents();

		addRowDataInTable(totalGrams);
	}

	private void addRowDataInTable(double fGrams)
	{
		// 100 g gives 3.5274 oz, shown as "3.527", while the grams row shows "100.0".
		double ounces = fGrams * GRAM2OUNCES;

		// -----------
		System.Collections.Generic.List<SBTable_CellData> table_cellData_array = new System.Collections.Generic.List<SBTable_CellData>();

		SBTable_CellData cellData = new SBTable_CellData("Ounces(oz)");
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(string.Format("{0:#0.000}", ounces));
		table_cellData_array.Add(cellData);

		table.addRow(table_cellData_array);


		// -----------
		table_cellData_array = new System.Collections.Generic.List<SBTable_CellData>();

		cellData = new SBTable_CellData("Grams(g)");
		table_cellData_array.Add(cellData);

		cellData = new SBTable_CellData(string.Format("{0:#0.0}", fGrams));
		table_cellData_array.Add(cellData);

		table.addRow(table_cellData_array);
	}

	private void getComponents()
	{
		table = transform.GetComponent<SBTable>();
	}

	public void initTable()
	{
		// Two columns, the unit label and its weight; the lists line up by index.
		System.Collections.Generic.List<int> columnWidths = new System.Collections.Generic.List<int>()
		{
			450, 100
		};

		System.Collections.Generic.List<string> colNames = new System.Collections.Generic.List<string>()
		{
			"Units", "Weight"
		};

		System.Collections.Generic.List<SBTable.CellType> cellTypes = new System.Collections.Generic.List<SBTable.CellType>()
		{
			SBTable.CellType.Text,
			SBTable.CellType.Text
		};

		System.Collections.Generic.List<NGUIText.Alignment> cellAlignments = new System.Collections.Generic.List<NGUIText.Alignment>()
		{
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
