/*
 * Displays one arrow of a page design as a chain of line segments between the points of its item
 * data. It lets the user move the whole arrow, drag single points with snapping, insert points by
 * double-clicking a line, and use a context menu. Meta events and user input only raise the
 * IsNeedUpdate flags; Update then rebuilds segments, selection overlays or depth once per frame.
 * Point and position edits are shown locally while dragging and are sent through BelleMexWrapper
 * only when a drag ends or a point is inserted. The end segment is kept last in the segment list
 * and also owns the controller for the final point.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class Ins_PageDesign_ArrowItem : MonoBehaviour
{
	#region Member Variables
	public UIWidget m_Rect;
	public UIEventListener m_EventListener_Rect;
	public UIPanel m_OverlayPanel_Rect;
	
	/// <summary>
	/// Local position of m_Rect when a drag of the rect or of a line began; the difference to the
	/// current position is the pending shift.
	/// </summary>
	private Vector2 m_RectDragStartPosition;
	/// <summary>
	/// True between rect drag start and end; while it is set, RefreshRect and UpdateContents draw
	/// with the pending shift added to the stored data.
	/// </summary>
	private bool m_isDraggingRect;
	
	/// <summary>
	/// Set when a start/end snap happens, and cleared once the mouse is more than 30 units from
	/// m_prevSnappedPoint.
	/// </summary>
	private bool m_prevSnapped;
	private Vector3 m_prevSnappedPoint;
	private float m_prevSnappedDetachDur;
	/// <summary>
	/// Segment indices whose snap guide line is shown during a point drag; -1 means none. Two are
	/// kept because a middle point has a segment on each side.
	/// </summary>
	private int m_SegmentIndexToShowGuide = -1;
	private int m_SegmentIndexToShowGuide2 = -1;
	
	/// <summary>
	/// Position of the selected point when its controller was selected; OnDragEndController writes
	/// it back before sending the edited list.
	/// </summary>
	private Vector2 m_Controller_DragStartPosition;
	
	/// <summary>
	/// One entry per pair of neighbouring points: prefab instances first, m_EndSegment last.
	/// </summary>
	private List<Ins_PageDesign_ArrowItem_Segment> m_SegmentList = new List<Ins_PageDesign_ArrowItem_Segment>();
	public Ins_PageDesign_ArrowItem_EndSegment m_EndSegment;
	public GameObject m_SegmentPrefab;
	
	public UIWidget m_SegmentContainer;
	public UIWidget m_MainWidget;
	
	public SBPopupListRoot	m_PopUpListRoot_ContextMenu;
	
	public Color COLOR_FOR_ARROW_CONTROLLER = new Color(0.0588f, 0.4941f, 1f);
	
	private Ins_PageDesign_ArrowItemMeta m_ItemMeta;
	private string prevStringValue;
	private float prevFloatValue;
	/// <summary>
	/// Starts true so the first Update builds the segments.
	/// </summary>
	private bool m_IsNeedUpdateAll = true;
	#endregion	// Member Variables
	
	#region Public Properties
	public Ins_PageDesign_ArrowItemMeta ItemMeta 
	{
		get 
		{
			return m_ItemMeta;
		}
		set
		{
			// Skipping the same value keeps the handlers from being subscribed twice.
			if (m_ItemMeta == value)
				return;
			
			// Unsubscribing from the old meta before switching stops its events from marking this
			// view dirty.
			RemoveEventHander();
			m_ItemMeta = value;
			AddEventHandler();
			
			IsNeedUpdateAll = true;
		}
	}
	
	private void AddEventHandler()
	{
		if (m_ItemMeta == null)
			return;

		m_ItemMeta.onChanged += HandleChanged;
		m_ItemMeta.onDepthChanged += HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
	}
	
	private void RemoveEventHander()
	{
		if (m_ItemMeta == null)
			return;
		
		m_ItemMeta.onChanged -= HandleChanged;
		m_ItemMeta.onDepthChanged -= HandleDepthChanged;
		m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
	}
	
	/// <summary>
	/// Handlers only set flags; the work happens once in the next Update, however many events
	/// arrive in a frame.
	/// </summary>
	private void HandleChanged()
	{
		IsNeedUpdateAll = true;
	}

	private void HandleDepthChanged()
	{
		IsNeedUpdateDepth = true;
	}

	private void HandleChangedSelectionState()
	{
		IsNeedUpdateSelectionState = true;
	}
	
	public Ins_PageDesign_SlotItem ParentSlot { get; set; }
	public bool IsForRendering { get; set; }
	public int ComponentScale { get; set; }
	
	public bool IsNeedUpdateAll { 
		get { return m_IsNeedUpdateAll; } 
		set { m_IsNeedUpdateAll = value; }
	}
	
	public bool IsNeedUpdateDepth { get; set; }
	public bool IsNeedUpdateSelectionState { get; set; }
	
	/// <summary>
	/// True while the pointer is over the line of any segment; the hover flags are set by the
	/// onHover handlers attached in UpdateContents.
	/// </summary>
	private bool IsHover()
	{
		for (int i=0; i<m_SegmentList.Count; i++)
		{
			if (m_SegmentList[i].IsHover)
				return true;
		}

		return false;
	}
	#endregion	// Public Properties
	
	#region Unity Messages
	/// <summary>
	/// Needs ItemMeta to be set already, since its depth is read here. The page view event is
	/// subscribed in initEventListner before HandleSelectingComponentChanged is called directly to
	/// pick up the current selection.
	/// </summary>
	void Start () 
	{
		initEventListner();
		
		GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
		IsNeedUpdateDepth = true;
		
		HandleSelectingComponentChanged();
		// The prefab is a template; hiding it keeps it from drawing, and its clones are activated
		// after being parented in UpdateContents.
		m_SegmentPrefab.SetActive(false);
		
		m_EndSegment.ParentArrow = this;

		// Every click is checked, so clicking anywhere except this arrow's controllers drops the
		// point selection.
		UICamera.onClick += CheckOnClickController;
	}
	
	/// <summary>
	/// The static and global events must be removed here, or they would keep calling into a
	/// destroyed object.
	/// </summary>
	void OnDestroy()
	{
		RemoveEventHander();
		Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
		UICamera.onClick -= CheckOnClickController;
	}
	
	void CheckOnClickController(GameObject go)
	{
		// The end segment is in the list, so its second controller, which stands for the last
		// point, is checked here too.
		foreach (Ins_PageDesign_ArrowItem_Segment segment in m_SegmentList)
		{
			if (segment.m_Sprite_Controller.gameObject == go || 
				(segment == m_EndSegment && m_EndSegment.m_Sprite_Controller2.gameObject == go))
			{
				return;
			}
		}
		
		ClearControllerSelection();
	}
	
	//////////////////////////////////////////////////////////////////////////
	/// Rect
	//////////////////////////////////////////////////////////////////////////
	
	void OnDragStart_Rect(GameObject obj)
	{
		m_RectDragStartPosition = m_Rect.transform.localPosition;
		m_isDraggingRect = true;
	}
	
	void OnDrag_Rect(GameObject obj, Vector2 delta)
	{
		IsNeedUpdateAll = true;
	}
	
	void OnDragEnd_Rect(GameObject obj)
	{
        // Shift the rect has moved since drag start; e.g. start (10,20) and now (40,25) give
        // (30,5), which CreateShiftedPointList applies to the points.
        Vector2 shifted = (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition;
        
        // sending drag start was heavy, just send end. 
        // So UI shows temporal shift until return response from server.
        BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(ItemMeta.ItemData, ItemMeta.ItemData.CreateShiftedPointList(shifted), true);
        
		// Cleared after sending, so the next refresh draws from the item data again without the
		// local shift.
		m_isDraggingRect = false;
	}
	
	#endregion	// Unity Messages


	private void initEventListner()
	{
		Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
		
		m_EventListener_Rect.onDragStart += OnDragStart_Rect;
		m_EventListener_Rect.onDrag += OnDrag_Rect;
		m_EventListener_Rect.onDragEnd += OnDragEnd_Rect;
		
		// Copy & Cut & Paste & Delete & Depth Control
		m_PopUpListRoot_ContextMenu.onPopup += () => {
			ClearControllerSelection();
			ClearSegmentSelection();
		};
		
		m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) => {
			// Edit commands go to the current menu handler, if there is one; every other item text
			// is passed to the DepthController as a depth command.
			switch (item.OriginalText)
			{
			case "Copy":
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleCopy(null);
				break;
				
			case "Cut":
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleCut(null);
				break;
				
			case "Paste":
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandlePaste(null);
				break;
				
			case "Delete":
				if (Ins_MenuHandler.Current != null)
					Ins_MenuHandler.Current.HandleDelete(null);
				break;

			default:
				// Depth is read before and after the command to tell whether the item moved up or
				// down, and the matching change is sent.
				int prevDepth = m_ItemMeta.ItemData.Depth;
				GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
				int currDepth = m_ItemMeta.ItemData.Depth;
				if (currDepth > prevDepth)
				{
					// Move up
					BelleMexWrapper.Instance.Ins_PageDesign_ArrowItem_ChangeDepth(m_ItemMeta.ItemData, prevDepth - 1, currDepth + 1, true);
				}
				else
				{
					// Move down
					BelleMexWrapper.Instance.Ins_PageDesign_ArrowItem_ChangeDepth(m_ItemMeta.ItemData, prevDepth + 1, currDepth - 1, true);
				}
				break;
			}
		};
	}
	
	
	/// <summary>
	/// UpdateAll also refreshes the selection state, so the separate selection update is skipped
	/// when a full update runs. Depth has its own flag.
	/// </summary>
	void Update()
	{
		if (m_ItemMeta == null)
			return;
		
		if (IsNeedUpdateAll)
		{
			UpdateAll();
		}
		else if (IsNeedUpdateSelectionState)
		{
			UpdateSelectionState();
		}
		
		if (IsNeedUpdateDepth)
		{
			IsNeedUpdateDepth = false;
			GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
			GetComponent<DepthController>().RecaulateDepth();
		}
	}

	
	/// <summary>
	/// Runs at start and whenever the page view changes its selected component. It is ignored for
	/// rendering-only copies.
	/// </summary>
	private void HandleSelectingComponentChanged()
	{
		if (IsForRendering)
			return;
		
		// In ImageItem PageView is handling  Depth Control Widget
		// Set corresponding DepthConroller of Arrow Items
		ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingArrowItemMeta;
		if (ItemMeta.IsSelected)
		{
			// The selected arrow hands its DepthController to the page view, which drives depth
			// control for the selection.
			Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
		}
		else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
		{
			// Cleared only if the page view still holds this arrow's controller, so another item's
			// controller is not removed.
			Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;	
		}
		
		IsNeedUpdateSelectionState = true;
	}
	
	
	private void UpdateSelectionState()
	{
		IsNeedUpdateSelectionState = false;
		
		// The overlay shows when the arrow is selected or hovered; the point controllers below
		// show only when it is selected.
		if (ItemMeta.IsSelected || IsHover())
        {
			m_OverlayPanel_Rect.gameObject.SetActive(true);
        }
		else
        {
            m_OverlayPanel_Rect.gameObject.SetActive(false);
        }

		bool isSelected = ItemMeta.IsSelected;

		for (int i=0; i < m_SegmentList.Count; i++)
        {
            m_SegmentList[i].SetActiveControllers(isSelected);
        }
	}
	
	
	private void RefreshRect()
	{
        Ins_ArrowItemData itemData = ItemMeta.ItemData;
		// Use cached data which is not sent to the server yet during dragging.
		Vector2 shifted = m_isDraggingRect ? (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition : Vector2.zero;
		// During a drag the rect keeps the offset it has moved, so it stays under the pointer
		// while the stored data is unchanged. Width and height are the content rect scaled by
		// ComponentScale and truncated to int.
		m_Rect.transform.localPosition = itemData.ContentRect.center + shifted;
		m_Rect.width = (int)(itemData.ContentRect.width * ComponentScale);
		m_Rect.height = (int)(itemData.ContentRect.height * ComponentScale);
	}
	
	
	/// <summary>
	/// Entry point for an immediate rebuild; Update calls it when IsNeedUpdateAll is set.
	/// </summary>
	public void UpdateAll()
	{
		UpdateContents();
		UpdateSelectionState();
	}
	
	
	private void UpdateContents()
	{
		// The flag is cleared first, so a change raised while redrawing is picked up in the next
		// frame.
		IsNeedUpdateAll = false;
		
		if (m_ItemMeta == null)
			return;
		
		Ins_ArrowItemData itemData = m_ItemMeta.ItemData;

		// Use cached data which is not sent to the server yet during dragging.
		Vector2 shifted = m_isDraggingRect ? (Vector2)m_Rect.transform.localPosition - m_RectDragStartPosition : Vector2.zero;

		int segmentCount = m_SegmentList.Count;
		// Number of segments needed, one fewer than the points; e.g. 4 points need 3 segments.
		int pointCount = itemData.PointList.Count - 1;
		
		// Segment objects are rebuilt only when the count differs; otherwise the existing ones are
		// reused and redrawn.
		if (segmentCount != pointCount)
		{
			List<GameObject> segmentTemp = new List<GameObject>();
			// Every child of the container except the end segment is gathered first and then
			// destroyed; the end segment is reused.
			for (int i=0; i < m_SegmentContainer.transform.childCount; i++)
			{
				GameObject seg = m_SegmentContainer.transform.GetChild(i).gameObject;
				if (seg == m_EndSegment.gameObject)
					continue;
				
				segmentTemp.Add(seg);
			}
			for (int i=0; i < segmentTemp.Count; i++)
			{
				Destroy(segmentTemp[i]);
			}
			m_SegmentList.Clear();
			
			// Creates pointCount - 1 prefab segments, and the end segment is appended below; e.g.
			// 3 segments are 2 clones plus the end segment.
			for (int i=0; i < pointCount-1; i++)
			{
				GameObject thisObj = (GameObject)Instantiate(m_SegmentPrefab);
				Transform thisTransform = thisObj.transform;

				Ins_PageDesign_ArrowItem_Segment segmentScript = thisObj.GetComponent<Ins_PageDesign_ArrowItem_Segment>();
				segmentScript.ParentArrow = this;
								
				thisObj.transform.SetParent(m_SegmentContainer.transform);
				thisTransform.localScale = Vector3.one;
				thisObj.SetActive(true);
				m_SegmentList.Add(thisObj.GetComponent<Ins_PageDesign_ArrowItem_Segment>());
			}
			
			m_SegmentList.Add(m_EndSegment);
		}
		
		GetComponent<DepthController>().Refesh();
		RefreshRect();
		
		for (int i=0; i < m_SegmentList.Count; i++)
		{
			// A per-iteration copy for the lambdas below; in C# a for loop variable is shared by
			// all closures created in the loop.
			int idx = i;
			Ins_PageDesign_ArrowItem_Segment segment = m_SegmentList[idx];
			
			// Segment idx runs from point idx to point idx+1, with the pending rect-drag shift
			// applied to both ends.
			Vector2 p1 = itemData.PointList[idx] + shifted;
			Vector2 p2 = itemData.PointList[idx + 1] + shifted;

			// Handlers are assigned with = rather than +=, so each redraw replaces them instead of
			// stacking copies.
			segment.m_EventListener_Line.onHover = (GameObject go, bool state) => {
				segment.IsHover = state;
				IsNeedUpdateSelectionState = true;
			};
			
			segment.m_EventListener_Line.onClick = (GameObject go) => {
				ClearSegmentSelection();
				ClearControllerSelection();
				
				// A segment can become selected only on an arrow that was already selected; the
				// click then selects the arrow in the page view.
				if (ItemMeta.IsSelected)
				{
					segment.IsSelected = true;
					ItemMeta.SelectedSegmentIndex = idx;
				}
				
				Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);

				// A right-button release on the line also opens the context menu.
				if (Input.GetMouseButtonUp(1))
				{
					m_PopUpListRoot_ContextMenu.Show();
				}
			};
			
			segment.m_EventListener_Line.onDoubleClick = (GameObject go) => {
				segment.IsSelected = false;
				OnDoubleClickLine(idx);
			};
			
			// Dragging a line moves the whole arrow, the same as dragging the rect.
			segment.m_EventListener_Line.onDragStart = OnDragStart_Rect;
			segment.m_EventListener_Line.onDrag = OnDrag_Rect;			
			segment.m_EventListener_Line.onDragEnd = OnDragEnd_Rect;
			
			// The first controller of segment idx stands for point idx.
			segment.m_EventListener_Controller.onClick = (GameObject go) => {
				OnSelectController(go, idx);
			};
			
			segment.m_EventListener_Controller.onDragStart = (GameObject go) => {
				OnSelectController(go, idx);
			};
			
			segment.m_EventListener_Controller.onDrag = (GameObject go, Vector2 delta) => {
				OnDragCotroller(idx);
			};
			
			segment.m_EventListener_Controller.onDragEnd = (GameObject go) => {
				OnDragEndController(idx);
			};
			
			segment.m_Sprite_Controller.color = (idx == ItemMeta.SelectedPointIndex) ? COLOR_FOR_ARROW_CONTROLLER : Color.gray;
			
			// Only the first segment carries the start head; inner segments have none, and the end
			// head is drawn by the end segment.
			Ins_StyleHelper.ArrowStyleT segmentHeadType = (idx == 0) ? itemData.StartStyle : Ins_StyleHelper.ArrowStyleT.NoHeads;
			// Every segment but the last is drawn plainly; the last is the end segment, which also
			// draws the end head and wires the controller for the final point.
			if (idx < m_SegmentList.Count - 1)
			{
				segment.Redraw(p1 * ComponentScale, p2 * ComponentScale, itemData.Color, itemData.Thickness * ComponentScale, segmentHeadType);
			}
			else
			{
				m_EndSegment.Redraw(p1 * ComponentScale, p2 * ComponentScale, itemData.Color, itemData.Thickness * ComponentScale, 
									segmentHeadType, itemData.EndStyle);	
				
				// The point after the last segment, i.e. the final point; e.g. 4 points give end
				// segment index 2 and endIndex 3.
				int endIndex = idx + 1;
				
				m_EndSegment.m_EventListener_Controller2.onClick = (GameObject go) => {
					OnSelectController(go, endIndex);
				};
				
				m_EndSegment.m_EventListener_Controller2.onDragStart = (GameObject go) => {
					OnSelectController(go, endIndex);
				};
				
				m_EndSegment.m_EventListener_Controller2.onDrag = (GameObject go, Vector2 delta) => {
					OnDragCotroller(endIndex);
				};
				
				m_EndSegment.m_EventListener_Controller2.onDragEnd = (GameObject go) => {
					OnDragEndController(endIndex);
				};
				
				m_EndSegment.m_Sprite_Controller2.color = (endIndex == ItemMeta.SelectedPointIndex) ? COLOR_FOR_ARROW_CONTROLLER : Color.gray;
			}
			
			// Guide lines show on the segments that a point drag is currently snapping along.
			segment.m_Sprite_SnapInGuideLine.gameObject.SetActive((idx == m_SegmentIndexToShowGuide || idx == m_SegmentIndexToShowGuide2));
		}
		
		// Hidden items keep their segments but show neither them nor the rect.
		m_SegmentContainer.gameObject.SetActive(m_ItemMeta.ItemData.IsVisible);
		m_Rect.gameObject.SetActive(m_ItemMeta.ItemData.IsVisible);
	}
	
	private void ClearSegmentSelection()
	{
		for (int i=0; i < m_SegmentList.Count; i++)
        {
            m_SegmentList[i].IsSelected = false;
        }
	}
	
	/// <summary>
	/// Undoes the sortingOrder and +2 depth raise done by OnSelectController, then resets the point
	/// and segment selection and the guides.
	/// </summary>
	private void ClearControllerSelection()
	{
		for (int i=0; i < m_SegmentList.Count; i++)
        {
            m_SegmentList[i].ClearControllerHighlight();
        }

		if (ItemMeta.SelectedPointIndex != -1)
		{
			// Maps a point to the segment that owns its controller: point i belongs to segment i,
			// except the final point, which belongs to the end segment; e.g. with 3 segments,
			// point 3 maps to segment 2.
			int segmentIndex = (ItemMeta.SelectedPointIndex < m_SegmentList.Count) ? ItemMeta.SelectedPointIndex : ItemMeta.SelectedPointIndex - 1;
			Ins_PageDesign_ArrowItem_Segment thisSegment = m_SegmentList[segmentIndex];
			thisSegment.m_OverlayPanel.sortingOrder = 0;
			
			// Points below the segment count use the first controller; the final point uses the
			// end segment's second controller.
			if (ItemMeta.SelectedPointIndex < m_SegmentList.Count)
            {
                thisSegment.m_Sprite_Controller.depth -= 2;
                thisSegment.m_Sprite_Controller.transform.Find("Sprite").GetComponent<UISprite>().depth -= 2;
            }
			else
            {
                m_EndSegment.m_Sprite_Controller2.depth -= 2;
                m_EndSegment.m_Sprite_Controller2.transform.Find("Sprite").GetComponent<UISprite>().depth -= 2;
            }
		}
		
		ItemMeta.SelectedPointIndex = -1;
		ItemMeta.SelectedSegmentIndex = -1;
		
		m_SegmentIndexToShowGuide = -1;
		m_SegmentIndexToShowGuide2 = -1;
	}
	
	/// <summary>
	/// Clears any previous selection, then highlights this controller and remembers the point's
	/// current position for the drag.
	/// </summary>
	private void OnSelectController(GameObject go, int pointIndex)
	{
		ClearSegmentSelection();
		ClearControllerSelection();
		
		UISprite thisSprite = go.GetComponent<UISprite>();
		thisSprite.color = COLOR_FOR_ARROW_CONTROLLER;
		
		m_Controller_DragStartPosition = m_ItemMeta.ItemData.PointList[pointIndex];
		
		// To make controller appears atop segment
		if (ItemMeta.SelectedPointIndex != pointIndex)
		{
			ItemMeta.SelectedPointIndex = pointIndex;
			
			// Same point-to-segment mapping as ClearControllerSelection; the segment's overlay
			// sorting order and the controller's depth are raised so it draws above the segments.
			int segmentIndex = (pointIndex < m_SegmentList.Count) ? pointIndex : pointIndex - 1;
			m_SegmentList[segmentIndex].m_OverlayPanel.sortingOrder = 1; 
			
			go.GetComponent<UIWidget>().depth += 2;				
			go.transform.Find("Sprite").GetComponent<UISprite>().depth += 2;
		}
	}
	
	/// <summary>
	/// Called on each drag step: converts the mouse to main-widget local coordinates, snaps it, and
	/// writes the point into the local item data only. Nothing is sent until the drag ends.
	/// </summary>
	private void OnDragCotroller(int index)
	{
		Ins_ArrowItemData itemData = m_ItemMeta.ItemData;
		
		Vector3 currentPosition = m_MainWidget.transform.worldToLocalMatrix.MultiplyPoint3x4 (
			UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition));

		// See if current is in range of snapping to others
		Vector3 snappedStartEnd;
		// Snapping onto an arrow's start or end point takes priority over angle snapping.
		if (GetNearestSnapInPoint_StartEnd(currentPosition, index, out snappedStartEnd))
		{
			currentPosition = snappedStartEnd;
		}
		else
		{
			// Iterate 2 segments (prev and next) of current
			List<int> segmentIndices = new List<int>();
			List<int> pointsIndices = new List<int>();
			// segmentIndices holds the neighbour point indices, index-1 and index+1 where they
			// exist, and pointsIndices holds the segment between the dragged point and each
			// neighbour, for the guides; e.g. dragging point 2 of 4 gives neighbours 1 and 3 and
			// segments 1 and 2.
			if (index > 0)
			{
				segmentIndices.Add(index - 1);
				pointsIndices.Add(index - 1);
			}
			if (index < itemData.PointList.Count - 1)
			{
				segmentIndices.Add(index + 1);
				pointsIndices.Add(index);
			}
			
			int segmentIndex = segmentIndices[0];
			int pointIndex = pointsIndices[0];
			
			Vector3 v1 = itemData.PointList[segmentIndex];
			Vector3 v2 = v1;
			
			Vector3 snappedPoint;
			// Positive only when the direction from the neighbour is within the snap tolerance of
			// a multiple of 45 degrees.
			float relativityFactor = GetNearestSnapInPoint(currentPosition, v1, out snappedPoint);
			
			m_SegmentIndexToShowGuide = -1;
			if (relativityFactor > 0)
			{
				currentPosition = snappedPoint;
				m_SegmentIndexToShowGuide = pointIndex;
			}
			
			m_SegmentIndexToShowGuide2 = -1;
			if (segmentIndices.Count > 1)
			{
				int segmentIndex2 = segmentIndices[1];
				int pointIndex2 = pointsIndices[1];
				
				v2 = itemData.PointList[segmentIndex2];			
				
				Vector3 snappedPoint2;
				relativityFactor = GetNearestSnapInPoint(currentPosition, v2, out snappedPoint2);
				if (relativityFactor > 0)
				{
					// If only the second neighbour snaps, its snapped point is used.
					if (m_SegmentIndexToShowGuide < 0)
					{
						currentPosition = snappedPoint2;
						m_SegmentIndexToShowGuide2 = pointIndex2;
					}
					else
					{
						// Check Intersection
						Vector2 intersection;
						// If both snap, the point moves to the intersection returned for the line
						// from v1 through the current position and the line from v2 through
						// snappedPoint2, when the call reports one.
						bool ret = GetIntersectionPointCoordinates(v1, currentPosition, v2, snappedPoint2, out intersection);
						if (ret == true)
						{
							// two segments are intersecting
							currentPosition = intersection;
							m_SegmentIndexToShowGuide2 = pointIndex2;
						}
					}
				}
			}
		}

		// This is a local change only; OnDragEndController sends the edit.
		itemData.ReplacePoint(index, currentPosition);
	}

	/// <summary>
	/// Projects pnt onto the infinite line through the two points; the factor is the signed
	/// distance along the line from linePnt.
	/// </summary>
	public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 linePnt2, Vector3 pnt)
	{
		Vector3 lineDir = linePnt2 - linePnt;
		lineDir.Normalize();
		Vector3 projectionStart = pnt - linePnt;
		float relativityFactor = Vector3.Dot(projectionStart, lineDir);
		
		return linePnt + lineDir * relativityFactor;
	}
	
	/// <summary>
	/// Finds the nearest start or end point of any arrow in the same slot within 10 units of the
	/// mouse; snapSenstivity shrinks to each closer hit, so the closest point wins.
	/// </summary>
	public bool GetNearestSnapInPoint_StartEnd(Vector3 mousePoint, int pointIndex, out Vector3 ret)
	{
		bool isSnapped = false;
		float snapSenstivity = 10;
		ret = mousePoint;
		
		// Is Snapped in prev
		if (m_prevSnapped && Vector2.Distance(m_prevSnappedPoint, mousePoint) > 30)
		{
			m_prevSnapped = false;
		}
		
		foreach (Ins_IPageDesign_ContentItemMeta item in ParentSlot.SlotMeta.Contents.ContentsList)
		{
			if ((item is Ins_PageDesign_ArrowItemMeta) == false)
				continue;
			
			Ins_PageDesign_ArrowItemMeta pointToPointItem = item as Ins_PageDesign_ArrowItemMeta;
			// Arrows with fewer than two points have no start and end to snap to.
			if (pointToPointItem.ItemData.PointList.Count < 2)
				continue;
			
			int lastIndex = pointToPointItem.ItemData.PointList.Count - 1;
			List<Vector2> comparePoints = new List<Vector2>();
			
			// For current item, don't snap same item's Start and End
			if (pointToPointItem == ItemMeta)
			{
				// On the arrow being edited, the dragged point itself is excluded, so one end can
				// snap to the other end but not to itself.
				if (pointIndex != 0)
					comparePoints.Add(pointToPointItem.ItemData.PointList[0]);
				if (pointIndex != lastIndex)
					comparePoints.Add(pointToPointItem.ItemData.PointList[lastIndex]);
			}
			else
			{
				comparePoints.Add(pointToPointItem.ItemData.PointList[0]);
				comparePoints.Add(pointToPointItem.ItemData.PointList[lastIndex]);
			}


			foreach (Vector2 comparePoint in comparePoints)
			{
				float distance = Vector2.Distance(mousePoint, comparePoint);
				if (distance < snapSenstivity)
				{
					snapSenstivity = distance;
					ret = comparePoint;
					isSnapped = true;
				}
			}
		}

		if (isSnapped)
		{
			m_prevSnapped = true;
			m_prevSnappedPoint = ret;
		}

		return isSnapped;
	}

	
	/// <summary>
	/// Tries the 8 directions at multiples of 45 degrees around refPoint at the current distance d.
	/// It returns the best dot product above 0.998 (about 3.6 degrees off), or -1 with ret left at
	/// point. E.g. ref (0,0) and point (100,3): angle 0 gives a dot of about 0.9996, so ret is
	/// about (100.04,0).
	/// </summary>
	public float GetNearestSnapInPoint(Vector3 point, Vector3 refPoint, out Vector3 ret)
	{
		float[] angleFactors = new float[]{0, 45};
		float maxFactor = -1;
		float d = Vector3.Distance(refPoint, point);
		Vector3 dir = (refPoint - point) / d;
		
		ret = point;
		
		for (int i=0; i < 4; i++)
		{
			// 90 deg and 45 deg
			for (int iFactor = 0; iFactor < angleFactors.Length; iFactor++)
			{
				float angle = i * 90 + angleFactors[iFactor];
				float radian = angle * Mathf.Deg2Rad;
				
				Vector3 newPoint = refPoint + d * new Vector3(Mathf.Cos(radian), Mathf.Sin(radian));
				Vector3 newDir = (refPoint - newPoint) / Vector3.Distance(refPoint, newPoint);
				
				float dot = Vector3.Dot(newDir, dir);
				if (dot > 0.998f && dot > maxFactor)
				{
					maxFactor = dot;
					ret = newPoint;
				}
			}
		}
		
		return maxFactor;
	}
	
	/// <summary>
	/// prevPoints is copied while the dragged position is still in place. The local list is then
	/// restored to the start position, and the copy is sent as the new point list.
	/// </summary>
	private void OnDragEndController(int index)
	{
		m_SegmentIndexToShowGuide = -1;
		m_SegmentIndexToShowGuide2 = -1;
		
		Ins_ArrowItemData itemData = m_ItemMeta.ItemData;
		
		List<Vector2> prevPoints = new List<Vector2>(itemData.PointList);
		
		itemData.PointList.RemoveAt(index);
		itemData.PointList.Insert(index, m_Controller_DragStartPosition);
		
		// Change List
		BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(itemData, prevPoints, true);
	}
	
	
	/// <summary>
	/// Inserts a point on segment index, after point index, at the mouse position; the local data
	/// is unchanged and only the extended copy is sent.
	/// </summary>
	private void OnDoubleClickLine(int index)
	{
		int newIndex = index + 1;
		
		Ins_ArrowItemData itemData = m_ItemMeta.ItemData;
		
		Vector3 newPoint = m_MainWidget.transform.worldToLocalMatrix.MultiplyPoint3x4 (
			UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition));

		Vector2 startPoint = itemData.PointList[index];
		Vector2 endPoint = itemData.PointList[index + 1];

		// For a vertical segment, x is taken from the segment so the new point lies on it.
		if (Vertex.FastApproximately(startPoint.x, endPoint.x, 0.001f))
		{
			// Keep Width
			newPoint = new Vector3(startPoint.x, newPoint.y);
		}
		else
		{
			// calculate y
			float newY = startPoint.y + (endPoint.y - startPoint.y) * ((newPoint.x - startPoint.x) / (endPoint.x - startPoint.x));
			// Otherwise y is interpolated at the mouse x; e.g. segment (0,0) to (100,50) with
			// mouse x 40 gives y 20.
			newPoint = new Vector3(newPoint.x, newY, 0);
		}

		List<Vector2> prevPoints = new List<Vector2>(itemData.PointList);
		prevPoints.Insert(newIndex, newPoint);
		
		// Change Point List
		BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(itemData, prevPoints, true);
	}
}
