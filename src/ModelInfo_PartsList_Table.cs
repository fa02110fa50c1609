/*
 * Renders a parts list into an SBTable. Start builds seven columns, and updateTable clears the
 * rows and adds one row for each part with a nonzero quantity. Each row's values come from
 * obtainPartInfoFromPart, which resolves the item number, name, color name, whether the color is
 * offered for that item, and a unit price already converted into the default currency.
 * addRowDataInTable turns these into seven cells in header order, with numeric sort values on the
 * quantity and price columns.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ModelInfo_PartsList_Table : MonoBehaviour
{
	private SBTable table;

	public void updateTable(LDrawModel selectedModel, Dictionary<LDrawPart, int> dictForPartQty)
	{
		// updateTable may be called before Start, so the SBTable is fetched on demand.
		if (table == null)
		{
			getComponents();
		}

		table.resetTableContents();

		foreach (LDrawPart part in dictForPartQty.Keys)
		{
			int partQty = dictForPartQty[part];

			// Zero-quantity entries produce no row.
			if (partQty == 0)
			{
				continue;
			}

			ColumnInfo columnInfo = obtainPartInfoFromPart(part, partQty);
			addRowDataInTable(columnInfo, partQty);
		}

		table.updateScrollPos();
	}

	private void addRowDataInTable(ColumnInfo columnInfo, int partQty)
	{
		// The unit price already includes the exchange rate from getPartPrice; for example, 4
		// pieces at 0.25 give 1.00.
		double partTotalPrice = partQty * columnInfo.partEachPrice;

		Texture texturePart = columnInfo.partTexture;

		List<SBTable_CellData> rowData = new List<SBTable_CellData>();
		SBTable_CellData cellData = new SBTable_CellData(texturePart);
		cellData.Part = columnInfo.part;
		rowData.Add(cellData);
		cellData = new SBTable_CellData(columnInfo.partNo); ;
		rowData.Add(cellData);
		cellData = new SBTable_CellData(columnInfo.partName);
		rowData.Add(cellData);
		cellData = new SBTable_CellData(columnInfo.partColor);
		// The unavailable-color flag travels with the color cell in IsBoolValue.
		cellData.IsBoolValue = columnInfo.isUnAvailableColor;
		cellData.CellType = SBTable.CellType.ForColorInModelInfo;
		rowData.Add(cellData);
		cellData = new SBTable_CellData("" + partQty);
		cellData.ValueForSorting = partQty;
		rowData.Add(cellData);

		// An unavailable color takes priority over a missing price. A price of zero or less means
		// no price info was found and shows as Updating; otherwise the price is shown with two
		// decimals.
		if (columnInfo.isUnAvailableColor)
		{
			cellData = new SBTable_CellData("Unavailable");
		}
		else if (columnInfo.partEachPrice <= 0)
		{
			cellData = new SBTable_CellData("Updating...");
		}
		else
		{
			cellData = new SBTable_CellData(String.Format("{0:#0.00}", columnInfo.partEachPrice));
		}
		// Sorting uses the numeric price even when the cell shows text, so Unavailable and
		// Updating rows sort by their raw numbers.
		cellData.ValueForSorting = columnInfo.partEachPrice;
		cellData.CellType = SBTable.CellType.Number;
		rowData.Add(cellData);

		if (columnInfo.isUnAvailableColor)
		{
			cellData = new SBTable_CellData("Unavailable");
		}
		else if (columnInfo.partEachPrice <= 0)
		{
			cellData = new SBTable_CellData("Updating...");
		}
		else
		{
			cellData = new SBTable_CellData(string.Format("{0:#0.00}", partTotalPrice));
		}
		cellData.CellType = SBTable.CellType.Number;
		cellData.ValueForSorting = partTotalPrice;
		rowData.Add(cellData);

		table.addRow(rowData);
	}

	private ColumnInfo obtainPartInfoFromPart(LDrawPart partInSelectedModel, int qty)
	{
		ColumnInfo columnInfo = new ColumnInfo();

		columnInfo.part = partInSelectedModel;
		// Without a model, the raw PartName is used for both the item number and the name.
		columnInfo.partName = partInSelectedModel.Model == null ? partInSelectedModel.PartName : partInSelectedModel.Model.Description;
		columnInfo.partColor = partInSelectedModel.LDrawColor.ColorName;
		bool isValidColor = true;
		// A color counts as unavailable when there is no model, when the model is not a BL item,
		// or when no BL color info exists for the model and the mapped BL color id.
		if (partInSelectedModel.Model == null || !partInSelectedModel.Model.IsBLItem)
		{
			isValidColor = false;
		}
		else if (BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(partInSelectedModel.Model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(partInSelectedModel.LDrawColor.LDrawColorCode)) == null)
		{
			isValidColor = false;
		}
		columnInfo.isUnAvailableColor = !isValidColor;
		columnInfo.partNo = partInSelectedModel.Model == null ? partInSelectedModel.PartName : partInSelectedModel.Model.ModelName;
		columnInfo.partEachPrice = getPartPrice(partInSelectedModel, qty);
		return columnInfo;

	}
	private double getPartPrice(LDrawPart part, int qty)
	{
		// Stays 0 for non-BL parts or when no price info exists. The currency rate is applied in
		// every case, so 0 stays 0.
		double partPrice = 0.0;
		if (part.Model != null && part.Model.IsBLItem)
		{
			string modelName = part.Model.ModelName;
			int colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);
			BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(modelName, colorId);
			
			if(priceInfo != null)
			{
				partPrice = priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock);
			}
		}

		CurrencyInfo info = Preferences.Instance.BelleMexConfig.DefaultCurrency;

		partPrice *= info.exRate;
		return partPrice;
	}

	private List<LDrawPart> partoutBricks(LDrawModel model)
	{
		List<LDrawPart> resultList = new List<LDrawPart>();
		List<LDrawPart> list = new List<LDrawPart>();

		foreach (LDrawStep step in model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					list.Add(primitive as LDrawPart);
				}
			}
		}

		List<LDrawPart> needToPartOutLists = new List<LDrawPart>();
		foreach (LDrawPart part in list)
		{

			if (part.Model == null)
				continue;
			if (part.Model.IsUserLevelSubModel)
			{
				needToPartOutLists.Add(part);
			}
			else
			{
				resultList.Add(part);
			}
		}

		while (needToPartOutLists.Count > 0)
		{
			LDrawPart partFirst = needToPartOutLists[0];
			needToPartOutLists.Remove(partFirst);

			List<LDrawPart> listPartedOut = partout(partFirst);
			if (listPartedOut == null)
				continue;
			foreach (LDrawPart part in listPartedOut)
			{

				if (part.Model.IsUserLevelSubModel)
				{
					needToPartOutLists.Add(part);
				}
				else
				{
					resultList.Add(part);
				}
			}
		}

		return resultList;
	}

	private List<LDrawPart> partout(LDrawPart part)
	{
		if (part.Model == null)
			return null;
		List<LDrawPart> newList = new List<LDrawPart>();

		foreach (LDrawStep step in part.Model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					newList.Add(primitive as LDrawPart);
				}
			}
		}

		return newList;

	}

	void getComponents()
	{
		table = GetComponent<SBTable>();
	}

	void Start()
	{

		getComponents();
		initTable();
	}

	void OnClickTableRow(SBTable_Row row)
	{
	}

	public void initTable()
	{
		// These four lists are matched by index, one entry per column. Adding a column means
		// extending all four, and addRowDataInTable, in the same order.
		List<int> widthOfHeaders = new List<int>() { 60, 80, 180, 140, 60, 90, 90};
		List<string> nameOfHeaders = new List<string>() { "Image", "Item no.", "Name", "Color", "Qty", "Price(each)", "Price(total)" };
		List<SBTable.CellType> columnTypes = new List<SBTable.CellType>() { SBTable.CellType.Image, SBTable.CellType.Text, SBTable.CellType.Text, SBTable.CellType.ForColorInModelInfo, SBTable.CellType.Number, SBTable.CellType.Number, SBTable.CellType.Number };
		List<NGUIText.Alignment> alignList = new List<NGUIText.Alignment> { NGUIText.Alignment.Center, NGUIText.Alignment.Left, NGUIText.Alignment.Left, NGUIText.Alignment.Center, NGUIText.Alignment.Center, NGUIText.Alignment.Center, NGUIText.Alignment.Center };
		int rowHeight = 60;
		bool hasCheckBox = true;
		table.createTable(nameOfHeaders, widthOfHeaders, columnTypes, alignList, rowHeight, hasCheckBox);
		table.onClickedRow = OnClickTableRow;
		table.onDoubleClickedRow = OnClickTableRow;

		// Each redraw of the contents re-syncs the scroll position.
		table.onCompleteDrawContents += resetScrollPosition;
	}

	private void resetScrollPosition()
	{
		table.updateScrollPos();
	}

	public class ColumnInfo
	{
		public Texture partTexture;
		public LDrawPart part;
		public string partNo;
		public string partName;
		public string partColor;
		public bool isUnAvailableColor;

		public int partQty;
		public double partEachPrice;
		public double partTotalPrice;
	}
}
