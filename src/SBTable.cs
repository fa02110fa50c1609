/*
 * Builds a scrollable NGUI table: callers define columns with createTable and supply rows as lists
 * of cell data. The table draws header cells and only the rows that fit in the scroll view,
 * rounded up, plus two spares. Public data calls only raise flags, and Update handles them in a
 * fixed order: rebuild the header, recompute content height and scroll-bar size, then redraw the
 * visible rows. Dragging or moving the scroll bar changes the panel's clip offset and requests
 * another redraw, which places each row at its data index times the row height. Row clicks go to
 * the public delegates; with sorting enabled, a header click with no listener sorts by that
 * column.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SBTable : MonoBehaviour
{
//delegate,event
	public delegate void SBTableHeaderDelegate(SBTable_CellHeader cellHeader);
	public delegate void SBTableRowDelegate(SBTable_Row row);
	public delegate void VoidDelegate();

	/// <summary>
	/// Both are assigned to every row built in RedrawAll and invoked with that row when it reports
	/// a click or double click.
	/// </summary>
	public SBTableRowDelegate onClickedRow;
	public SBTableRowDelegate onDoubleClickedRow;

	/// <summary>
	/// When set, it replaces the built-in column sort on a header click; see OnClickHeader.
	/// </summary>
	public SBTableHeaderDelegate onClickHeaderCell;
	public VoidDelegate onCompleteDrawContents;

	//object
	public enum CellType {
		Text, 
		TextWithIcon,
		Image,
		Number,
		ForColorInModelInfo,
		Link,
		EditibleText,
		CheckBox,
		Button,
	};

//variable
	#region Public Variables
	//ui component
	public Transform trsHeader;
	public Transform trsScrollView; 
	public Transform trsFlowLayout;
	public UIScrollBar verticalScrollBar;
	#endregion


	#region Private Variables
	//ui component
	private int mLastColumnLeftAnchorOffset = 0;
	UIFlow bodyFlowLayout = null;
	UIScrollView uiScrollViewForBody = null;
	UIPanel uiPanel = null;
	UIWidget scrollViewWidget = null;

	//flags
	bool m_isNeedRedrawHeader = false;
	bool m_UseSorting = false;

	//setting value
	Dictionary<int, bool> sortingStateDic = new Dictionary<int, bool>();
	List<SBTable_CellHeaderData> headerDataList = new List<SBTable_CellHeaderData>();
	/// <summary>
	/// Each inner list is one row, holding one cell data per column in header order.
	/// </summary>
	public List<List<SBTable_CellData>> rowDataList = new List<List<SBTable_CellData>>();
	/// <summary>
	/// Rows built by the most recent RedrawAll; every redraw destroys and recreates them, so
	/// references kept from an earlier frame may point to destroyed rows.
	/// </summary>
	List<SBTable_Row> rowList = new List<SBTable_Row>();
	public	Color m_selectingColor;
	public	int m_rowHeight = 30;

	//for RedrawAll
	int m_scrollViewHeight = 0;
	List<SBTable_Row> currentVisibleRow = new List<SBTable_Row>();
	/// <summary>
	/// Row count times row height, set by CalculateIndexingOfItems and used for scroll-bar size and
	/// value.
	/// </summary>
	float m_totalHeight = 0f;
	/// <summary>
	/// Work flags consumed by Update; setters only raise them, so several changes in one frame cost
	/// one rebuild and one redraw.
	/// </summary>
	bool m_isNeedReDrawAll = false;
	bool m_isNeedRebuildAll = false;
	bool m_isNeedToRecalucateItemIndex = false;
	#endregion

	public List<SBTable_Row> RowList {
		get { return rowList; }
	}
	
	/// <summary>
	/// Returns null rather than throwing for an index outside the defined columns.
	/// </summary>
	public SBTable_CellHeaderData HeaderData(int index)
	{
		if(index < 0 || index >= headerDataList.Count) {
			return null;
		}
		return headerDataList[index];
	}

	/// <summary>
	/// False from any data change until the next Update has rebuilt the header and cleared the
	/// flag.
	/// </summary>
	public bool IsInitialized {
		get { return !m_isNeedRebuildAll; }
	}
	
//event handler
	private void OnClickRow(SBTable_Row row)
	{
		if(onClickedRow != null) {
			onClickedRow(row);
		}
	}
	private void OnDoubleClickRow(SBTable_Row row)
	{
		if(onDoubleClickedRow != null) {
			onDoubleClickedRow(row);
		}
	}
	
//api
	public void resetTable()
	{
		headerDataList.Clear();
		rowDataList.Clear();
		mLastColumnLeftAnchorOffset = 0;
		
		m_isNeedRedrawHeader = true;
		m_isNeedRebuildAll = true;
	}
	
	/// <summary>
	/// Keeps the column definitions and drops only the rows.
	/// </summary>
	public void resetTableContents()
	{
		rowDataList.Clear();
		
		m_isNeedRebuildAll = true;
	}
	
	public void addRow(List<SBTable_CellData> cellDataList)
	{
		rowDataList.Add(cellDataList);

		m_isNeedRebuildAll = true;
	}
	
	/// <summary>
	/// Indexes are turned into row objects before anything is removed, so earlier removals cannot
	/// shift later targets: indexes 1 and 3 on rows A, B, C, D remove B and D. Each index must be
	/// in range.
	/// </summary>
	public void removeRows(List<int> rowIndexes) 
	{
		List<List<SBTable_CellData>> listForRemoved = new List<List<SBTable_CellData>>();
		for(int i=0 ; i < rowIndexes.Count ; ++i) {
			listForRemoved.Add(rowDataList[rowIndexes[i]]);
		}
		for(int i=0 ; i < listForRemoved.Count ; ++i) {
			rowDataList.Remove(listForRemoved[i]);
		}
		m_isNeedRebuildAll = true;
	}
	
	/// <summary>
	/// Keeps the caller's list object itself, so later edits to it show up only after something
	/// raises a redraw flag.
	/// </summary>
	public void setRowDataList(List<List<SBTable_CellData>> newList)
	{
		rowDataList = newList;
		
		m_isNeedRebuildAll = true;
	}

	/// <summary>
	/// Rebuilds the visible rows from scratch: each slot destroys its old child and gets a freshly
	/// instantiated row, or is left empty when its index runs past the data.
	/// </summary>
	void RedrawAll()
	{
		currentVisibleRow.Clear();
		m_scrollViewHeight = scrollViewWidget.height;
		
		// With a 95-pixel view and 30-pixel rows, 3 rows fit fully and 4 partly; two spares make 6
		// slots to draw.
		int maxItemCountOnClip = Mathf.FloorToInt(m_scrollViewHeight * 1.0f / m_rowHeight);
		int maxItemCountForDraw = Mathf.CeilToInt(m_scrollViewHeight * 1.0f / m_rowHeight);
		if(maxItemCountForDraw < 1) {
			maxItemCountForDraw = 1;
		}
		maxItemCountForDraw += 2;
		
		
		//get min index of body index, max index of body index 
		int minVisibleBodyIndex = 0;//minVisibleBodyIndex<=currIndex<=(minVisibleBodyIndex+maxItemCountForDraw)
		int maxVisibleBodyIndex = 0;
		{
			// The first drawn row is one above the row at the clip offset: a clip offset y of -95
			// gives 95/30 - 1 = 2, and the result is clamped to 0 at the top.
			minVisibleBodyIndex = (int)(-uiPanel.clipOffset.y) / m_rowHeight - 1;
			minVisibleBodyIndex = Mathf.Max(minVisibleBodyIndex, 0);

			maxVisibleBodyIndex = (int)minVisibleBodyIndex + rowDataList.Count - 1;
			// The last drawn index is capped by the data size and by the slot count; with 20 rows
			// and start 2 this is min(21, 19, 7) = 7.
			maxVisibleBodyIndex = Mathf.Min(new int[]{maxVisibleBodyIndex, rowDataList.Count - 1, (int)minVisibleBodyIndex + maxItemCountForDraw - 1});
		}
		
		// Rounds the start down to a multiple of the slot count, so slot k shows the index
		// congruent to k modulo that count: for start 2 with 6 slots, slots 0 to 5 begin at
		// indexes 0 to 5.
		int tempMinVisibleBodyIndex = minVisibleBodyIndex / maxItemCountForDraw  * maxItemCountForDraw;
		
		int remainPixel = -m_rowHeight;
		List<Transform> childrenList = bodyFlowLayout.GetChildList();
		Transform makedOrReUsedChild = null;
		rowList.Clear();

		// Slots whose index falls before the window move forward by one slot count, and those past
		// it move back, so with start 2 and end 7 the slots show 6, 7, 2, 3, 4, 5.
		for(var maxIndex = 0 ; maxIndex <= maxItemCountForDraw-1 ; ++maxIndex) {
			int tempIndex = tempMinVisibleBodyIndex + maxIndex;
			if(tempIndex < minVisibleBodyIndex && tempIndex + maxItemCountForDraw < rowDataList.Count) { //해당 인덱스가 최초 보여줘야할 인덱스보다 작을 시.
				tempIndex += maxItemCountForDraw;
			}
			else if(tempIndex > maxVisibleBodyIndex && tempIndex - maxItemCountForDraw >= 0 ) { //해당 인덱스가 마지막으로 보여줘야할 인덱스보다 클 시.
				tempIndex -= maxItemCountForDraw;
			}
				
			// Slot k takes only the place of the k-th existing child, which is destroyed and
			// replaced below.
			if(maxIndex >= childrenList.Count)
				makedOrReUsedChild = null;
			else
				makedOrReUsedChild = childrenList[maxIndex];
			
			if(tempIndex < rowDataList.Count) {
				if(makedOrReUsedChild != null) {
					Object.DestroyImmediate(makedOrReUsedChild.gameObject);
				}
				
				// The row prefab is loaded from Resources on every draw; it needs a SBTable_Row, a
				// UIWidget, a child named SpriteForSelection and a child named Container for the
				// cells.
				GameObject rowObj = (Instantiate(Resources.Load("UI Elements/Table/Row")) as GameObject);
				SBTable_Row row = rowObj.GetComponent<SBTable_Row>();
				rowList.Add(row);
				
				row.onClick = this.OnClickRow;
				row.onDoubleClick = this.OnDoubleClickRow;
				
				UIWidget rowWidget = rowObj.GetComponent<UIWidget>();
				rowObj.transform.SetParent(trsFlowLayout);
				rowObj.transform.localScale = Vector3.one;
				rowObj.transform.localPosition = Vector3.zero;

				//widget
				rowWidget.height = m_rowHeight;
				//앵커를 설정 않하면 스크롤뷰 하단여백이 생겨버림.
				rowWidget.leftAnchor.target = trsScrollView;
				rowWidget.leftAnchor.absolute = 0;
				rowWidget.rightAnchor.target = trsScrollView;
				rowWidget.rightAnchor.absolute = 0;
				rowWidget.UpdateAnchors();

				//select
				Transform selIndicator = rowObj.transform.Find("SpriteForSelection");
				selIndicator.GetComponent<UISprite>().color = m_selectingColor;

				// Each cell reads the header at its column index, so a row with more cells than
				// headers throws.
				List<SBTable_CellData> datasForColumns = rowDataList[tempIndex];
				for(var column = 0 ; column < datasForColumns.Count ; ++column){
					GameObject cellObj = null;

					if(datasForColumns[column].CellType == CellType.Image) {
						cellObj = addCell_Image(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.TextWithIcon) {
						cellObj = addCell_TextWithIcon(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.ForColorInModelInfo) {
						cellObj = addCell_ForColorInModelInfo(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.Link) {
						cellObj = addCell_Link(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.EditibleText) {
						cellObj = addCell_EditibleText(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.CheckBox) {
						cellObj = addCell_CheckBox(rowObj, column, datasForColumns[column]);
					}
					else if(datasForColumns[column].CellType == CellType.Button) {
						cellObj = addCell_Button(rowObj, column, datasForColumns[column]);
					}
					else {
						cellObj = addCell_Text(rowObj, column, datasForColumns[column]);
					}
					
					// From here rowWidget refers to the cell's widget, not the row's.
					rowWidget = cellObj.GetComponent<UIWidget>();
					//마지막 column 일경우 오른쪽 여백주기.
					if(column == datasForColumns.Count - 1) {
						// The left offset equals the widths of all earlier columns, so with widths
						// 100, 80 and 120 the last cell starts at 180 and stretches to the row's
						// right edge.
						rowWidget.SetAnchor(rowObj);
						rowWidget.rightAnchor.absolute = 0;
						rowWidget.leftAnchor.absolute = mLastColumnLeftAnchorOffset;
						rowWidget.topAnchor.absolute = 0;
						rowWidget.bottomAnchor.absolute = 0;
					}
					rowWidget.UpdateAnchors();
					
					
					row.CellList.Add(cellObj.GetComponent<SBTable_ICell>());
				}
				
				makedOrReUsedChild = rowObj.transform;
				// The object name is the data index; updateScrollPosForRow parses it back with
				// int.Parse.
				makedOrReUsedChild.name = "" + tempIndex;
				// Keeps hierarchy order equal to slot order, so the next redraw's slot k finds
				// this row.
				makedOrReUsedChild.SetSiblingIndex(maxIndex);
				currentVisibleRow.Add(row);
			}
			else {
				if(makedOrReUsedChild != null) {
					Object.DestroyImmediate(makedOrReUsedChild.gameObject);
				}
			}
			
			if(makedOrReUsedChild != null) {
				//fake 오브젝트로 reposition 한 후 실제 위치값을 조정함.
				makedOrReUsedChild.GetComponent<UIWidget>().SetRect(0, -tempIndex * m_rowHeight + remainPixel, scrollViewWidget.width, m_rowHeight);	
			}
			
		}
		
		//Resize : scroll target.
		uiScrollViewForBody.InvalidateBounds();
		if(verticalScrollBar != null) {
			//update ui scroll bar
			verticalScrollBar.value = -(float)uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);
			if(verticalScrollBar.barSize > 0.999f) {
				verticalScrollBar.gameObject.SetActive(false);
			}
			else {
				verticalScrollBar.gameObject.SetActive(true);
			}
			
			//보여줄 수 있는 행보다 리스트 개수가 적으면,
			if(rowDataList.Count < maxItemCountOnClip) {
				uiPanel.clipOffset = Vector2.zero;
				uiPanel.transform.localPosition = Vector3.zero;
				verticalScrollBar.barSize = 1f;
				verticalScrollBar.value = 0f;
			}
		}
	}

	/// <summary>
	/// Each addCell method instantiates its prefab under the row's Container child, names it after
	/// the column header, and writes the header's width and alignment plus the row height into the
	/// cell data before passing it to the cell component. Here a missing texture is rendered from
	/// Part once and kept on the cell data, so later redraws reuse it.
	/// </summary>
	private GameObject addCell_Image(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_Image")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_Image cell = cellObj.GetComponent<SBTable_Cell_Image>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		if(cellData.Texture == null) {
			cellData.Texture = RenderTextureGenerator.makeTexture(cellData.Part, 96, 96, false, false, 1.5f, null, false);
		}
		cell.CellData = cellData;

		return cellObj;
	}
	
	/// <summary>
	/// Same steps as the other addCell methods, with the editable-text prefab.
	/// </summary>
	private GameObject addCell_EditibleText(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_EditibleText")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_EditibleText cell = cellObj.GetComponent<SBTable_Cell_EditibleText>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;

		cell.CellData = cellData;
		
		return cellObj;
	}
	
	private GameObject addCell_CheckBox(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_CheckBox")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_CheckBox cell = cellObj.GetComponent<SBTable_Cell_CheckBox>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;

		cell.CellData = cellData;
		
		return cellObj;
	}

	private GameObject addCell_Button(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_Button")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_Button cell = cellObj.GetComponent<SBTable_Cell_Button>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		
		cell.CellData = cellData;
		
		return cellObj;
	}

	/// <summary>
	/// Used for Text, Number and any type without a dedicated prefab.
	/// </summary>
	private GameObject addCell_Text(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_Text")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_Text cell = cellObj.GetComponent<SBTable_Cell_Text>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		
		cell.CellData = cellData;

		return cellObj;
	}
	
	private GameObject addCell_Link(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_Link")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;
		
		SBTable_Cell_Link cell = cellObj.GetComponent<SBTable_Cell_Link>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;
		
		cell.CellData = cellData;
		
		return cellObj;
	}

	private GameObject addCell_TextWithIcon(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_TextWithIcon")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;

		SBTable_Cell_TextWithIcon cell = cellObj.GetComponent<SBTable_Cell_TextWithIcon>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;

		cell.CellData = cellData;
		
		return cellObj;
	}
	
	private GameObject addCell_ForColorInModelInfo(GameObject goRowGO, int columnIndex, SBTable_CellData cellData)
	{
		GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_ForColorInModelInfo")) as GameObject);
		cellObj.transform.parent = goRowGO.transform.Find("Container");
		cellObj.transform.localScale = Vector3.one;
		cellObj.transform.localPosition = Vector3.zero;
		cellObj.transform.name = headerDataList[columnIndex].Text;

		SBTable_Cell_ForColorInModelInfo cell = cellObj.GetComponent<SBTable_Cell_ForColorInModelInfo>();
		cellData.Width = headerDataList[columnIndex].Width;
		cellData.Alignment = headerDataList[columnIndex].Alignment;
		cellData.Height = m_rowHeight;

		cell.CellData = cellData;
		
		return cellObj;
	}
	
	/// <summary>
	/// Only requests a rebuild; the work happens in the next Update.
	/// </summary>
	public void redrawTable()
	{
		m_isNeedRebuildAll = true;
	}
	
	private void removeHeader()
	{
		if (trsHeader.childCount == 0) return;

		NGUITools.DestroyChildren(trsHeader);
	}

	/// <summary>
	/// All lists are read by the same index, so each needs at least as many entries as
	/// listColumnName. Columns are appended to any existing ones and the offset keeps growing, so
	/// call resetTable first when replacing columns. Widths 100, 80 and 120 give an offset of 180.
	/// Header cells are built on the next rebuild, which addRow, setRowDataList or redrawTable
	/// request.
	/// </summary>
	public void createTable(List<string> listColumnName, List<int> listColumnWidth, List<CellType> listColumnType, List<NGUIText.Alignment> listColumnAlignment, int heightRow, bool useSorting)
	{
		
		m_UseSorting = useSorting;
		m_rowHeight = heightRow;
		
		SBTable_CellHeaderData cellHeader;
		for (int i = 0; i < listColumnName.Count; i++)
		{
			cellHeader = new SBTable_CellHeaderData();
			cellHeader.Text = listColumnName[i];
			cellHeader.Width = listColumnWidth[i];
			cellHeader.CellType = listColumnType[i];
			cellHeader.Alignment = listColumnAlignment[i];
			
			if(i != listColumnName.Count-1) {
				mLastColumnLeftAnchorOffset += listColumnWidth[i];
			}
			
			headerDataList.Add(cellHeader);
		}
		
		m_isNeedRedrawHeader = true;
	}

	/// <summary>
	/// Re-anchors the header cells and lets the header's UITable lay them out again.
	/// </summary>
	protected void repositionHeader()
	{
		(trsHeader as Transform).BroadcastMessage("UpdateAnchors");
		trsHeader.GetComponent<UITable>().Reposition();		
	}
	
	protected void resizeTableWidget()
	{
		this.transform.BroadcastMessage("UpdateAnchros");
	}
	
	/// <summary>
	/// Destroys and recreates every header cell; with sorting on, each cell becomes clickable and
	/// reports to OnClickHeader.
	/// </summary>
	protected void redrawHeader()
	{
		removeHeader();

		foreach (SBTable_CellHeaderData cellData in headerDataList)
		{
			GameObject cellObj = (Instantiate(Resources.Load("UI Elements/Table/Cell_Header")) as GameObject);
			cellObj.transform.parent = trsHeader;
			cellObj.transform.localScale = Vector3.one;
			cellObj.transform.localPosition = Vector3.zero;
			cellObj.transform.name = cellData.Text;
			
			SBTable_CellHeader cell = cellObj.GetComponent<SBTable_CellHeader>();
			cell.HeaderData = cellData;
			
			if (m_UseSorting)
			{
				cell.enableButton();
				cell.onClick += OnClickHeader;
			}

			// The last header stretches from the summed width of the earlier columns to the
			// header's right edge, matching the last body cell.
			if (cellData == headerDataList[headerDataList.Count-1])
			{
				UIWidget wdg = cellObj.GetComponent<UIWidget>();
				wdg.SetAnchor(this.trsHeader);
				wdg.rightAnchor.absolute = 0;
				wdg.leftAnchor.absolute = mLastColumnLeftAnchorOffset;
			}
		}
		
		repositionHeader();
	}
	
	private void OnClickHeader(SBTable_CellHeader cellHeader)
	{
		if(onClickHeaderCell == null) {
			sortTableBy(cellHeader);
		}
		else {
			onClickHeaderCell(cellHeader);
		}
	}
	
	public void updateScrollPos() 
	{
		if(uiScrollViewForBody != null) {
			uiScrollViewForBody.UpdatePosition();
		}
	}
	
	/// <summary>
	/// Scrolls just enough to bring a row into view. The visible row count is panel height over the
	/// first cell's height, so the row needs at least one cell. With 20 rows, a 100-pixel panel and
	/// 25-pixel cells, 4 rows fit, and at scroll value 0.5 the first visible index is 8. Row 5
	/// scrolls to 5/16 = 0.3125, at the top; row 14 is past 11, so it scrolls to 11/16 = 0.6875, at
	/// the bottom.
	/// </summary>
	public void updateScrollPosForRow(SBTable_Row table_row)
	{
		int rowIndex = int.Parse(table_row.name);
		float newScrollPos;

		int maxIndex = rowDataList.Count;
		float visibleRowPanelHeight = uiScrollViewForBody.panel.height;
		float visibleCount = visibleRowPanelHeight / table_row.CellList[0].CellData.Height;
		float currentScrollBarValue = uiScrollViewForBody.verticalScrollBar.value;//range : 0.0 ~ 1.0
		float currentlyVisibleIndex = currentScrollBarValue * (maxIndex - visibleCount);//range : (scrollValue * maxIndex) ~ (scrollValue * maxIndex + visibleCount)
		if(rowIndex < currentlyVisibleIndex) {//remind : rowIndex >= 0 //clickedRowIndex < currMinIndex
			newScrollPos = ((float)rowIndex) / (maxIndex - visibleCount);
			uiScrollViewForBody.SetDragAmount(0, newScrollPos, false);
		}
		else if(rowIndex > currentlyVisibleIndex + visibleCount - 1) {//remind : currMaxIndex = ceil(currMaxIndex)-1
			newScrollPos = (rowIndex-visibleCount+1) / (maxIndex - visibleCount);
			uiScrollViewForBody.SetDragAmount(0, newScrollPos, false);
		}
	}

	/// <summary>
	/// Each click on a column flips its stored direction, but the sort uses the value read before
	/// the flip: the first click sorts descending, the next ascending, and so on.
	/// </summary>
	void sortTableBy(SBTable_CellHeader cellHeader){
		int index = headerDataList.IndexOf(cellHeader.HeaderData);
		bool isSortedIncr = false;
		
		if(!sortingStateDic.TryGetValue(index, out isSortedIncr)) {
			isSortedIncr = false;
		}
		//for have to changing sorting state : false to true
		sortingStateDic[index] = !isSortedIncr;
		
		this.bodyFlowLayout.sorting = UIFlow.Sorting.Custom;
		// Number columns compare ValueForSorting; all other types compare Text with
		// string.Compare.
		if(cellHeader.CellType == CellType.Number) {
			rowDataList.Sort(
				delegate (List<SBTable_CellData> x, List<SBTable_CellData> y)
				{
					double valueX = x[index].ValueForSorting;
					double valueY = y[index].ValueForSorting;
					
					if(valueX > valueY)
						return (isSortedIncr) ? 1 : -1;
					else if(valueX == valueY)
						return 0;
					else
						return ((isSortedIncr) ? 1 : -1) * -1;
				}
			);
		}
		else {
			rowDataList.Sort(
				delegate (List<SBTable_CellData> x, List<SBTable_CellData> y)
				{
					return ((isSortedIncr) ? 1 : -1) * string.Compare(x[index].Text, y[index].Text);
				}
			);
		}
		// Recomputes height and bar size, which in turn triggers a redraw in the new order.
		m_isNeedToRecalucateItemIndex = true;
	}

	/// <summary>
	/// Destroys every row under the flow layout; Update calls this when the view height changes, so
	/// rows sized for the old height are removed.
	/// </summary>
	private void DestroyAllVisibleItem() 
	{
		List<Transform> childrenList = bodyFlowLayout.GetChildList();
		Transform child = null;

		for(var i=0 ; i < childrenList.Count ; ++i) {
			child = childrenList[i];
			Object.DestroyImmediate(child.gameObject);
		}		
	}

	/// <summary>
	/// The header is rebuilt at once; heights and rows follow through the flags within the same
	/// Update.
	/// </summary>
	private void ReBuildAll() 
	{
		redrawHeader();
		m_isNeedToRecalucateItemIndex = true;
	}

	private void CalculateIndexingOfItems()
	{
		// With 20 rows of 30 pixels the total is 600; in a 95-pixel view the bar size is about
		// 0.16, and it never drops below 0.05.
		m_totalHeight = (rowDataList.Count) * m_rowHeight;
		if(verticalScrollBar != null) {
			verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, 0.05f);
		}
		m_isNeedReDrawAll = true;
	}

	private void OnScrollViewMove() 
	{
		// When the content is shorter than the panel, pins it to the top so it cannot be dragged
		// away.
		if(uiScrollViewForBody.GetComponent<UIPanel>().height > m_totalHeight) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			if(verticalScrollBar != null) {
				verticalScrollBar.barSize = 1f;
				verticalScrollBar.value = 0f;
			}
		}
		m_isNeedReDrawAll = true;
	}
	
	private void OnHandleVerticalScrollBarValueChanged() 
	{
		if(verticalScrollBar == null) {
			return;
		}
		// Clip offset and panel position move in opposite directions, so the content appears
		// scrolled: value 0.5 with 600 pixels of content in a 100-pixel view gives clip y -250 and
		// panel y 250.
		uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (m_totalHeight-scrollViewWidget.height));	
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
		m_isNeedReDrawAll = true;	
	}

//init
	private void getChildComponents() {
		bodyFlowLayout = trsFlowLayout.GetComponent<UIFlow>();
		uiScrollViewForBody = trsScrollView.GetComponent<UIScrollView>();
		scrollViewWidget = trsScrollView.parent.GetComponent<UIWidget>();//root
		uiPanel = trsScrollView.GetComponent<UIPanel>();
	}

	/// <summary>
	/// The screen-size subscription is removed in OnDestroy.
	/// </summary>
	private void initEventHandler() {
		uiScrollViewForBody.onMomentumMove += this.OnScrollViewMove;
		if(verticalScrollBar != null) {
			EventDelegate.Add(verticalScrollBar.onChange, 
				this.OnHandleVerticalScrollBarValueChanged);	
		}
		Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
	}

//unity event function
	private void Start() {
		getChildComponents();
		initEventHandler();
	}
	private void OnDestroy() {
		Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
	}

	private void HandleScreenSizeChanged()
	{
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Runs pending work in dependency order: a size change clears the rows, a rebuild redraws the
	/// header and requests recalculation, recalculation sets the total height and requests a
	/// redraw, and the redraw builds the rows. Because each flag is checked after the one that
	/// raises it, a single data change finishes within one frame.
	/// </summary>
	private void Update(){
		//재생성 일 경우 기존 보여지는 놈들 destroy.
		if(m_scrollViewHeight != scrollViewWidget.height) {
			DestroyAllVisibleItem();
			m_isNeedReDrawAll = true;
		}
		
		if(m_isNeedRebuildAll) { //rowDataList ref changed
			m_isNeedRebuildAll = false;
			ReBuildAll();
			m_isNeedReDrawAll = true;
		}
		
		if(m_isNeedToRecalucateItemIndex) { //visibleRectHeight and row cell <> row count
			m_isNeedToRecalucateItemIndex = false;
			CalculateIndexingOfItems();
		}

		if(m_isNeedReDrawAll) {
			m_isNeedReDrawAll = false;
			RedrawAll ();
		}
	}
}
