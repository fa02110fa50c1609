/*
 * Shows the render queue from RenderManager as a scrollable, selectable list that reuses a small
 * pool of row objects. Only enough rows to fill the viewport plus a margin exist under the flow
 * layout, and they are repositioned as the panel scrolls. Queue events rebuild a meta list with
 * one entry per RenderQueueItem and set dirty flags, and Update then recalculates heights and
 * redraws once per frame. Selection is a list of indexes into the meta list, changed by clicks and
 * keys and handed to RenderManager for delete and move. Dragged rows call back into this class for
 * auto-scroll, the drop highlight line and the drag warning, and Update animates the auto-scroll
 * and the warning fade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Media;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class RenderImage_Queue : MonoBehaviour
{
	public RenderImage_Preview m_preview;
	public UILabel m_Label_NoItem;
	public UIButton m_renderButton;
	public UIButton m_pauseButton;
	public SBButton m_deleteButton;
	public SBButton m_deleteCompletedButton;
	public SBPopupListRoot m_deviceOccupation;
	public GameObject m_ItemPrefab;
	public UIWidget scrollViewWidget;
	public UIScrollView scrollView;
	public UIDragScrollViewModified dragScrollViewArea;
	public UIFlow flowlayout;
	public UIPanel uiPanel;
	public UIScrollBar verticalScrollBar;
	public UISprite m_highlightLine;

	public UIWidget m_dragWarning;
	/// <summary>
	/// Countdown for the drag warning fade. Zero means no fade is running, and FadeOutDragWarning
	/// starts it at DRAG_WARNING_SEC.
	/// </summary>
	private float m_dragWarningRemainingSec = 0;
	private const float DRAG_WARNING_SEC = 1.25f;

	/// <summary>
	/// Indexes into m_queueuItemMetaList in click order, not sorted. They stop matching once the
	/// list is rebuilt, so RecreateQueueMetaList clears them first.
	/// </summary>
	private List<int> m_selectedRowIndexes = new List<int>();

	/// <summary>
	/// Anchor for shift-click ranges, or -1 when there is none.
	/// </summary>
	private int m_lastSelectedRowIndex = -1;
	/// <summary>
	/// Far end of the current shift range, kept so the next shift-click can remove that range
	/// before adding the new one.
	/// </summary>
	private int m_lastShiftSelectedRowIndex = -1;

	private int m_totalHeight;
	/// <summary>
	/// Overwritten with the list count by CalculateHeightOfItems before it is used for layout.
	/// </summary>
	private int m_numOfItems = 3;
	private int m_itemHeight;
	/// <summary>
	/// Viewport height used in the last redraw. Update compares it with the widget to detect a
	/// resize.
	/// </summary>
	private int m_scrollViewHeight;
	
	public List<RenderImage_QueueItemMeta> m_queueuItemMetaList = new List<RenderImage_QueueItemMeta>();
	private List<RenderImage_QueueItemMeta> currentVisibleMetaList = new List<RenderImage_QueueItemMeta>();
	public List<Transform> currentVisibleTransformList = new List<Transform>();

	/// <summary>
	/// Set to +1 for up, -1 for down or 0 for none by CheckAutoScrollMove, and consumed each frame
	/// in Update.
	/// </summary>
	private int m_autoScrollDirection = 0;
	private float m_autoScrollSpeed = 1f;
	private float m_scrollPosition;

	/// <summary>
	/// Dirty flags handled in Update, so several changes in one frame cause a single recalculation
	/// and redraw.
	/// </summary>
	private bool m_isNeedToRecalucateItemsHeight = true;
	private bool m_isNeedReDrawAll = true;

	public delegate void FloatInpuDelegate(float y);

	static public RenderImage_Queue Current { get; set; }

	private bool m_IsDragging = false;
	public bool IsDragging {
		get {
			return m_IsDragging;
		}
		// Returns early when the value is unchanged, so drag shadows refresh only on a real
		// transition, and then for every row object the flow layout returns.
		set {
			if (m_IsDragging == value) {
				return;
			}
			m_IsDragging = value;
			// Update drag shadow
			var childList = flowlayout.GetChildList();
			foreach (var child in childList) {
				child.GetComponent<RenderImage_QueueItem>().UpdateDragShadow();
			}
		}
	}

	void Awake ()
	{
		// Every row is laid out with this single prefab height, which later divides scroll offsets
		// into row indexes.
		m_itemHeight = m_ItemPrefab.GetComponent<UIWidget>().height;

		// This one for just current scene view view
		RenderImage_Queue.Current = this;
	}

	void Start ()
	{
		// Hides the template so only instantiated copies, which are activated explicitly in
		// RedrawAll, show as rows.
		m_ItemPrefab.gameObject.SetActive(false);

		m_renderButton.gameObject.SetActive(RenderManager.Instance.IsPaused);
		m_pauseButton.gameObject.SetActive(!RenderManager.Instance.IsPaused);
		m_scrollPosition = scrollView.transform.localPosition.y;


		m_highlightLine.gameObject.SetActive(false);
		m_dragWarning.gameObject.SetActive(false);

		// Old and new values are equal here, so on Mac an unpaused queue takes the branch that
		// cancels and restarts the current item.
		ApplyDeviceOccupation(RenderPref.Instance.DeviceOccupation);

		initEventHandler ();
		RecreateQueueMetaList();

		IsDragging = false;

		UICamera.onKey += OnKey;
	}

	void OnDestroy() {
		// Undoes the RenderManager and UICamera subscriptions made in initEventHandler and Start,
		// which would otherwise keep calling a destroyed object.
		RenderManager.Instance.onChangeQueueList -= RecreateQueueMetaList;
		RenderManager.Instance.onChangeQueueProgress -= OnChangeQueueItem;
		RenderManager.Instance.onChangeQueuePaused -= OnChangePause;

		UICamera.onKey -= OnKey;

		// This one for just current scene view view
		Current = null;
	}

	/// <summary>
	/// On first activation Unity calls this before Start, so the RenderManager event subscriptions
	/// are not in place yet. The list is rebuilt and measured directly instead.
	/// </summary>
	void OnEnable() {
		OnChangeQueueItem();

		RecreateQueueMetaList();

		CalculateHeightOfItems();

		// A value of 1 scrolls to the end of the queue. The handler call below applies the value
		// to the panel, because setting it here alone may not move the content.
		if(IsVisibleScrollBar()) {
            verticalScrollBar.value = 1;
		} else {
            verticalScrollBar.value = 0;
		}
		OnHandleVerticalScrollBarValueChanged();

		foreach (var itemMeta in m_queueuItemMetaList) {
			// Chaeck whether project file is missing.(Any ldraw, dat, mpd files).
			itemMeta.IsDataFileMissing = (!File.Exists(itemMeta.RenderQueueItem.LDrawFilePath) || !File.Exists(Path.ChangeExtension(itemMeta.RenderQueueItem.LDrawFilePath, ".info")));
        }
		RenderManager.Instance.ShouldShowQueueDone = false;
	}

	void initEventHandler() {
		EventDelegate.Add(m_renderButton.onClick, OnClickRender);
		EventDelegate.Add(m_pauseButton.onClick, OnClickPause);

		EventDelegate.Add(m_deleteButton.onClick, OnClickDelete);
		EventDelegate.Add(m_deleteCompletedButton.onClick, OnClickDeleteCompleted);
	
		// Parses the menu item's value case-insensitively into the enum. Enum.Parse throws if the
		// value names no member.
		m_deviceOccupation.onSelectMenuItem = (SBMenuItem menuItem) =>
		{
			RenderPref.DeviceOccupationT newValue = (RenderPref.DeviceOccupationT) Enum.Parse(typeof(RenderPref.DeviceOccupationT), menuItem.mValue, true);
			ApplyDeviceOccupation(newValue);
		};

		RenderManager.Instance.onChangeQueueList += RecreateQueueMetaList;
		RenderManager.Instance.onChangeQueueProgress += OnChangeQueueItem;
		RenderManager.Instance.onChangeQueuePaused += OnChangePause;

		scrollView.onMomentumMove += OnScrollViewMove;
		EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
	}

	/// <summary>
	/// Order matters: resize detection and height recalculation both set the redraw flag, so they
	/// must run before RedrawAll in the same frame.
	/// </summary>
	void Update ()
	{
		if (m_scrollViewHeight != scrollViewWidget.height) {
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedToRecalucateItemsHeight) {
			CalculateHeightOfItems();
		}

		if (m_isNeedReDrawAll) {
			RedrawAll();
		}

		if (m_autoScrollDirection > 0) {
			var currentY = uiPanel.clipOffset.y;
			// Upward auto-scroll stops once the clip offset passes above zero, which is the top of
			// the content.
			if (currentY > 0) {
				m_autoScrollDirection = 0;
			} else {
				scrollView.Scroll(0.04f * m_autoScrollSpeed);
			}
		} else if (m_autoScrollDirection < 0) {
			// Distance from the content bottom to the viewport bottom. For example, total 500,
			// viewport 200 and clip -310 give -10, so scrolling down stops.
			var currentY = m_totalHeight + uiPanel.clipOffset.y - scrollViewWidget.height;
			if (currentY < 0) {
				m_autoScrollDirection = 0;
			} else {
				scrollView.Scroll(-0.04f * m_autoScrollSpeed);
			}
		}

		if(m_dragWarningRemainingSec > 0) {
			m_dragWarningRemainingSec -= Time.deltaTime;
			if(m_dragWarningRemainingSec <= 0) {
				m_dragWarning.gameObject.SetActive(false);
			} else {
				// Fades linearly, reaching about 0.5 alpha after 0.625 s and hiding at 1.25 s.
				m_dragWarning.alpha = m_dragWarningRemainingSec/DRAG_WARNING_SEC;
			}
		}
	}

    public bool IsVisibleScrollBar() {
		return m_totalHeight > scrollViewWidget.height;
	}

	public bool IsSelectedItem(RenderImage_QueueItemMeta itemMeta) {
		// IndexOf returns -1 for a meta not in the list, and -1 is never in the selection, so such
		// a meta reads as unselected.
		return m_selectedRowIndexes.Contains(m_queueuItemMetaList.IndexOf(itemMeta));
	}

	/// <summary>
	/// True only if every selected row still has status None. An empty selection also gives true.
	/// </summary>
	public bool IsSelectedDraggable() {
        bool isDraggable = true;
		foreach (int index in m_selectedRowIndexes) {
			if (m_queueuItemMetaList[index].RenderQueueItem.QueueItemStatus != RenderStatus.None) {
				isDraggable = false;
				break;
			}
		}
		return isDraggable;
	}

	public RenderImage_QueueItemMeta GetQueueItemMeta(int index) {
		// Returns null for an out-of-range index instead of throwing.
		if (index < 0 || index >= m_queueuItemMetaList.Count) {
			return null;
		}
		return m_queueuItemMetaList[index];
	}

	public int GetQueueItemIndex(RenderImage_QueueItemMeta itemMeta) {
		return m_queueuItemMetaList.IndexOf(itemMeta);
	}

	void CalculateHeightOfItems() {
		this.m_numOfItems = m_queueuItemMetaList.Count();
		

		m_totalHeight = m_numOfItems * m_itemHeight;

		if (m_totalHeight != 0) {
			// Bar size is the visible fraction with a floor of 0.05. For example, a viewport of
			// 200 over 10 rows of 40 (total 400) gives 0.5. An empty queue gives 1, which
			// RedrawAll treats as "hide the bar".
			verticalScrollBar.barSize = Mathf.Max((float)scrollViewWidget.height / m_totalHeight, 0.05f);
		} else {
            verticalScrollBar.barSize = 1;
		}
	
		m_isNeedToRecalucateItemsHeight = false;
		m_isNeedReDrawAll = true;
	}

	void OnChangeQueueItem ()
	{
		// Enables both buttons only while RenderManager reports work left. Which of the two is
		// visible is handled by the pause state elsewhere.
		var isExistQueueToDo = RenderManager.Instance.IsExistQueueToDo();
		m_renderButton.isEnabled = isExistQueueToDo;
		m_pauseButton.isEnabled = isExistQueueToDo;
	}

	void OnHandleVerticalScrollBarValueChanged() {
		// Maps a value from 0 to 1 onto clip offsets from 0 to -(total - viewport). For example,
		// total 800, viewport 200 and value 0.5 give -300. The panel is moved by the opposite
		// amount, the pairing NGUI scroll views keep so the clip region stays fixed on screen
		// while the content shifts.
		uiPanel.clipOffset = new Vector2(0f, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0f, -uiPanel.clipOffset.y, 0f);
		m_isNeedReDrawAll = true;
	}

	void DestroyAllVisibleItem() {
		var childList = flowlayout.GetChildList();
		Transform childTransform = null;
		for (int i = 0; i < childList.Count; i++) {
			childTransform = childList[i];
			DestroyImmediate(childTransform.gameObject);
		}
		currentVisibleTransformList.Clear();
		currentVisibleMetaList.Clear();
	}

	/// <summary>
	/// Pool size is ceil(viewport / row height), at least 1, plus 2 spare rows. Each pool slot i
	/// shows a row index congruent to firstIndex + i modulo the pool size, chosen inside [indexMin,
	/// indexMax], so a row keeps the same object while it stays in view.
	/// </summary>
	void RedrawAll() {
		currentVisibleMetaList.Clear();
		currentVisibleTransformList.Clear();
		m_Label_NoItem.gameObject.SetActive(m_queueuItemMetaList.Count == 0);

		m_scrollViewHeight = scrollViewWidget.height;
		int visibleItemCount = Mathf.FloorToInt(m_scrollViewHeight * 1f / m_itemHeight);
		int numOfBoundItem = (int)Mathf.CeilToInt(m_scrollViewHeight * 1f / m_itemHeight);
		if(numOfBoundItem < 1) {
			numOfBoundItem = 1;
		}
		numOfBoundItem+=2;
		
		int indexMin = 0;
		int indexMax = 0;
		// Starts one row above the first visible row. The cast truncates toward zero, so an
		// overscroll of -30 with rows of 40 gives 0 - 1 = -1, which is clamped to 0.
		indexMin = (int)((-uiPanel.clipOffset.y)/m_itemHeight) - 1;
		indexMin = Mathf.Max(indexMin, 0);
		indexMax = indexMin + m_numOfItems - 1;
		indexMax = Mathf.Min(indexMax, m_numOfItems-1, indexMin + numOfBoundItem - 1);


		// Rounds indexMin down to a multiple of the pool size. For example, viewport 200 and rows
		// of 40 give a pool of 7. Scrolling 130 gives indexMin 2, indexMax 8 and firstIndex 0;
		// slots 0 and 1 wrap to rows 7 and 8, and slots 2 to 6 show rows 2 to 6.
		int firstIndex = indexMin/numOfBoundItem*numOfBoundItem;

		int tableTopPosition = m_scrollViewHeight/2;

		var childList = flowlayout.GetChildList();
		Transform childTransform = null;

		for (int i = 0; i <= numOfBoundItem - 1; i++) {
			int currentIndex = firstIndex + i;

			// Wraps a slot by one pool length into the visible window, but only when the shifted
			// index stays inside the list.
			if (currentIndex < indexMin && currentIndex + numOfBoundItem < m_numOfItems) {
				currentIndex += numOfBoundItem;
            } else if (currentIndex > indexMax && currentIndex - numOfBoundItem >= 0) {
				currentIndex -= numOfBoundItem;
            }

			// Reuses the existing child at this sibling position, or leaves it null so a new row
			// is instantiated below.
			if (i < childList.Count) {
				childTransform = childList[i];
				childTransform.gameObject.SetActive(true);
			} else {
				childTransform = null;
			}

			RenderImage_QueueItemMeta itemMeta = null;
			if (m_queueuItemMetaList.Count > currentIndex) {
				itemMeta = m_queueuItemMetaList[currentIndex];
				if (childTransform == null) {
					childTransform = (Instantiate(m_ItemPrefab)).transform;
					childTransform.gameObject.SetActive(true);
					childTransform.SetParent(flowlayout.transform);
					childTransform.localScale = Vector3.one;
				}
				RenderImage_QueueItem queueItem = childTransform.GetComponent<RenderImage_QueueItem>();
				queueItem.ItemMeta = itemMeta;
				queueItem.m_queue = this;
				// The handlers are reassigned on every redraw and look up the index at click time,
				// so a reused row reports the meta it currently shows.
				queueItem.m_uiEventListener.onClick = (go) => {
					OnClickTableRow( m_queueuItemMetaList.IndexOf(queueItem.ItemMeta) );
				};
				queueItem.m_thumbnailUiEventListener.onClick = (go) => {
					OnClickTableRow( m_queueuItemMetaList.IndexOf(queueItem.ItemMeta) );
				};
				childTransform.SetSiblingIndex(i);
				currentVisibleMetaList.Add(itemMeta);
				currentVisibleTransformList.Add(childTransform);
				
				int newY = 0;
				// The left edge sits at -width/2, and y counts down from the viewport top. For
				// example, viewport 200, rows of 40 and index 3 give y = 100 - 120 = -20.
				childTransform.GetComponent<UIWidget>().transform.localPosition = new Vector3(-scrollViewWidget.width/2, (-currentIndex) * m_itemHeight + tableTopPosition + newY, 0);
			}


			// Slots with no row to show are destroyed, so the pool never holds more objects than
			// there are queue items.
			if(itemMeta == null && childTransform != null) {
				DestroyImmediate(childTransform.gameObject);
				childTransform = null;
			}
		}

		// Children beyond the pool size are hidden rather than destroyed, so they can be reused if
		// the viewport grows.
		for (int i = numOfBoundItem; i < childList.Count; i++) {
			childList[i].gameObject.SetActive(false);
		}

		scrollView.InvalidateBounds();

		// Inverse of the mapping in OnHandleVerticalScrollBarValueChanged, so the bar follows
		// drags and momentum scrolling.
		verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);

		// Hide scrollbar when barSize is 1.(ex: content all fits in in scroll view)
		if(verticalScrollBar.barSize > 0.999f) {
			verticalScrollBar.gameObject.SetActive(false);
		} else {
			verticalScrollBar.gameObject.SetActive(true);
		}

        // When every row fits in the viewport, the panel snaps back to the top and the bar resets.
        if (m_numOfItems <= visibleItemCount) {
        	uiPanel.clipOffset = Vector2.zero;
        	uiPanel.transform.localPosition = Vector3.zero;
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
        }

		// At the end of the list, the content bottom is pinned to the viewport bottom. This keeps
		// the last row in place after a resize or a change in item count.
		if(verticalScrollBar.value == 1) {
			Vector3 position = uiPanel.transform.localPosition;
			position.y = m_totalHeight - uiPanel.GetViewSize().y;
			uiPanel.transform.localPosition = position;
			Vector2 clipOffset = uiPanel.clipOffset;
			clipOffset.y = -position.y;
			uiPanel.clipOffset = clipOffset;
		}

		m_isNeedReDrawAll = false;
	}

	/// <summary>
	/// Scrolls by the smallest amount that brings the row fully into view. The bar's onChange
	/// handler then moves the panel.
	/// </summary>
	public void AdjustScrollBarPositionForItemMeta(RenderImage_QueueItemMeta itemMeta) {
		if (m_itemHeight == 0 || m_totalHeight == 0) {
			return;
		}
		int queueItemIndex = m_queueuItemMetaList.IndexOf(itemMeta);
		int visibleItemCount = (int)Mathf.CeilToInt(m_scrollViewHeight * 1f / m_itemHeight);
		if (visibleItemCount < 1) {
			visibleItemCount = 1;
		}
		float maxScrollCount = this.m_numOfItems - visibleItemCount;
		float firstVisibleIndex = (-uiPanel.clipOffset.y) / m_itemHeight;
		float lastVisibleIndex = firstVisibleIndex + (float)this.m_scrollViewHeight / m_itemHeight - 1f;

		int passedItemCount = Mathf.CeilToInt(firstVisibleIndex);
		int notPassedItemCount = Mathf.FloorToInt(lastVisibleIndex);

		if (queueItemIndex < passedItemCount) {
			// One row corresponds to 1/maxScrollCount of the bar value. For example, 20 rows of 40
			// in a viewport of 200 give 5 visible rows and a divisor of 15. With clip -120 the
			// visible rows are 3 through 7, so row 9 adds 2/15 and row 1 adds -2/15.
			verticalScrollBar.value += (queueItemIndex - firstVisibleIndex) / maxScrollCount;
		} else if (queueItemIndex > notPassedItemCount) {
			verticalScrollBar.value += (queueItemIndex - lastVisibleIndex) / maxScrollCount;
		}

		if (verticalScrollBar.barSize == 1f) {
			verticalScrollBar.value = 0;
		}
	}

	/// <summary>
	/// Called while NGUI momentum moves the scroll view. Content shorter than the panel is held at
	/// the top.
	/// </summary>
	void OnScrollViewMove() {
		m_scrollPosition = scrollView.transform.localPosition.y;
		
		if (uiPanel.height > m_totalHeight) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}

		m_isNeedReDrawAll = true;
	}

	public void ClearSelected()
	{
		m_selectedRowIndexes.Clear();
		m_lastSelectedRowIndex = -1;
		m_lastShiftSelectedRowIndex = -1;
		m_isNeedReDrawAll = true;
	}

	public void RecreateQueueMetaList()
	{
		// Cleared first because the rebuilt list can put different items at the old indexes.
		ClearSelected();

		m_queueuItemMetaList.Clear();
		List<RenderQueueItem> deviceQueueFullList = RenderManager.Instance.RenderQueueFullList();
		for(int i=0;i<deviceQueueFullList.Count;i++)
		{
			// Metas are created fresh, so per-row flags such as IsSelected and IsDataFileMissing
			// start from the constructor's values rather than carrying over.
			var itemMeta = new RenderImage_QueueItemMeta(deviceQueueFullList[i]);
			m_queueuItemMetaList.Add(itemMeta);
		}
		m_isNeedToRecalucateItemsHeight = true;

		// Hide drag warning when nothing in dragable queue list.
		if(m_queueuItemMetaList.Count == 0) {
			m_dragWarning.gameObject.SetActive(false);
			m_dragWarningRemainingSec = 0;
		}
	}

	bool IsHoverContainer(GameObject container_GO) {
		var worldPosition = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		var localPosition = container_GO.transform.worldToLocalMatrix.MultiplyPoint3x4(worldPosition);

		var widget = container_GO.GetComponent<UIWidget>();
		return widget.CalculateBounds(container_GO.transform).Contains(localPosition);
	}

	void OnClickResultOpen(RenderQueueItem queueItem) {
		if (queueItem.QueueItemStatus != RenderStatus.Finished) {
			return;
		}

		if(queueItem.RenderInfo != null) {
			var config = queueItem.RenderInfo.config;
			bool isExportable = (config.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || config.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA);
			if (config.IsAnim && isExportable) {
				string directory = Path.GetDirectoryName(queueItem.RenderInfo.targetFile);
				if (Directory.Exists(directory)) {
					Process.Start(directory);
				} else {
					OkayWindow.Instantiate("Failed to open the directory. The directory does not exist. (" + directory + ")", "Directory Open Failure");
				}
				return;
			} else {
				if (File.Exists(queueItem.RenderInfo.targetFile)) {
					Process.Start(queueItem.RenderInfo.targetFile);
				} else {
					OkayWindow.Instantiate("Failed to open the file. The file does not exist. (" + queueItem.RenderInfo.targetFile + ")", "Image Open Failure");
				}
				return;
			}
		} else {
			// For exporter
			if(File.Exists(queueItem.PovExporter.conf.filePath)) {
				Process.Start(queueItem.PovExporter.conf.filePath);
			} else {
				OkayWindow.Instantiate("Failed to open the file. The file does not exist. (" + queueItem.PovExporter.conf.filePath + ")", "Image Open Failure");
			}
			return;
		}
	}


	void OnClickPause() {
		// Swaps the buttons right away instead of waiting for onChangeQueuePaused.
		RenderManager.Instance.CancelCurrentQueueItem(true);
		m_renderButton.gameObject.SetActive(true);
		m_pauseButton.gameObject.SetActive(false);
	}

	void OnClickRender() {
		RenderManager.Instance.IsPaused = false;
		m_renderButton.gameObject.SetActive(false);
		m_pauseButton.gameObject.SetActive(true);
	}

	void OnChangePause() {
		// Driven by the RenderManager event, so the buttons follow pause changes made outside this
		// panel.
		bool isPaused = RenderManager.Instance.IsPaused;
		m_renderButton.gameObject.SetActive(isPaused);
		m_pauseButton.gameObject.SetActive(!isPaused);
	}

	void OnClickDeleteCompleted() {
		RenderManager.Instance.DeleteCompleted();
	}

	void OnClickDeleteAll() {
		RenderManager.Instance.DeleteAll();
	}

	void OnClickDelete() {
		// Passes the indexes in click order, unsorted.
		RenderManager.Instance.DeleteQueueItems(m_selectedRowIndexes);
	}

	void OnKey (GameObject go, KeyCode keyCode) {
		if(keyCode == KeyCode.Delete || keyCode == KeyCode.Backspace) {
			if (m_selectedRowIndexes.Count > 0) {
				OnClickDelete();
			}
		} else if(keyCode == KeyCode.A) {
			// Unlike row clicks, select-all accepts either Command or Ctrl on any platform. Both
			// anchors are reset, so a following shift-click ranges from row 0.
			if(KeyboardShortCut.IsCommand || KeyboardShortCut.IsCtrl) {
				m_selectedRowIndexes.Clear();
				for(int i=0;i<m_queueuItemMetaList.Count;i++) {
					m_selectedRowIndexes.Add(i);
				}
				m_lastSelectedRowIndex = -1;
				m_lastShiftSelectedRowIndex = -1;

	            for (int i = 0; i < m_queueuItemMetaList.Count; i++) {
	                m_queueuItemMetaList[i].IsSelected = true;
				}
			}
		}
	}

	public List<RenderQueueItem> SelectedRenderQueueItemList() {
		// Sorts a copy in ascending order, so the returned items keep queue order whatever the
		// click order was, and the selection list itself is left unchanged.
		var temp = new List<int>(m_selectedRowIndexes);
		temp.Sort((x, y)=> {
			if(x > y)
				return 1;
			else if (x == y)
				return 0;
			else
				return -1;
		});
		List<RenderQueueItem> queueItemList = new List<RenderQueueItem>();
		for(int i=0;i<temp.Count;i++) {
			queueItemList.Add(m_queueuItemMetaList[temp[i]].RenderQueueItem);
		}
		return queueItemList;
	}

    public void OnClickTableRow(int index) {
		// Shift selects from the anchor, or from row 0 if there is no anchor, to the clicked row.
		// The previous shift range is removed first, so repeated shift-clicks replace the range:
		// anchor 2 then shift 5 selects 2 to 5, and a following shift 3 leaves 2 to 3.
		// Ctrl-toggled rows inside the old range are dropped too.
		if (KeyboardShortCut.IsShift) {
			var hasLastSelected = m_lastSelectedRowIndex >= 0;
			var firstIndex = hasLastSelected ? m_lastSelectedRowIndex : 0;

			// Remove previous shift range
			if (m_lastShiftSelectedRowIndex >= 0) {
				int prevIndexMin = Mathf.Min(m_lastShiftSelectedRowIndex, firstIndex);
				int prevIndexMax = Mathf.Max(m_lastShiftSelectedRowIndex, firstIndex);
				for (int i=prevIndexMin;i<=prevIndexMax;i++) {
					m_selectedRowIndexes.Remove(i);
				}
			}

			// Add new shift range
			int indexMin = Mathf.Min(index, firstIndex);
			int indexMax = Mathf.Max(index, firstIndex);
			for (int i=indexMin;i<=indexMax;i++) {
				if (!m_selectedRowIndexes.Contains(i)) {
					m_selectedRowIndexes.Add(i);
				}
			}

			m_lastShiftSelectedRowIndex = index;
		} else if (BelleMex.IsMac && KeyboardShortCut.IsCommand || !BelleMex.IsMac && KeyboardShortCut.IsCtrl) {
			if (m_selectedRowIndexes.Contains(index)) {
				m_selectedRowIndexes.Remove(index);
				if (m_lastSelectedRowIndex == index) {
					if(m_selectedRowIndexes.Count > 0) {
						// When the anchor is deselected, the most recently added remaining index
						// becomes the anchor.
						m_lastSelectedRowIndex = m_selectedRowIndexes.Last();
					} else {
						m_lastSelectedRowIndex = -1;
					}
				}
			} else {
				m_selectedRowIndexes.Add(index);
				m_lastSelectedRowIndex = index;
			}
			
			m_lastShiftSelectedRowIndex = -1;
		} else {
			m_selectedRowIndexes.Clear();
			m_selectedRowIndexes.Add(index);
			m_lastSelectedRowIndex = index;
			m_lastShiftSelectedRowIndex = -1;
		}

		// For m_queueuItemMetaList[i].IsEnabledMoveToLast, all selected items should be canceled.
		bool hasUnCanceledInSelectedList = false;
		// Stays false for a single selection. It becomes true only when several rows are selected
		// and at least one is not Canceled.
		if(m_selectedRowIndexes.Count > 1) {
			for(int i=0;i<m_selectedRowIndexes.Count;i++) {
				if (m_queueuItemMetaList[m_selectedRowIndexes[i]].RenderQueueItem.QueueItemStatus != RenderStatus.Canceled) {
					hasUnCanceledInSelectedList = true;
					break;
				}
			}
		}

		// Update m_queueuItemMetaList
		for (int i = 0; i < m_queueuItemMetaList.Count; i++) {
			bool isSelected = m_selectedRowIndexes.Contains(i);
			m_queueuItemMetaList[i].IsSelected = isSelected;
			// Only canceled rows get IsEnabledMoveToLast, and they lose it whenever the selection
			// mixes in rows that are not canceled.
			if(m_queueuItemMetaList[i].RenderQueueItem.QueueItemStatus == RenderStatus.Canceled) {
				m_queueuItemMetaList[i].IsEnabledMoveToLast = !hasUnCanceledInSelectedList;
			}
		}
    }

    public void OnClickTableRow(RenderImage_QueueItemMeta itemMeta) {
        OnClickTableRow(m_queueuItemMetaList.IndexOf(itemMeta));
    }

	public float GetScrollViewTop() {
		// Viewport top and bottom in the clip-offset frame. For example, clip -100 and height 200
		// give a top of 0 and a bottom of -200.
		var result = uiPanel.clipOffset.y + scrollViewWidget.height * 0.5f;
		return result;
	}

	public float GetScrollViewBottom() {
		var result = uiPanel.clipOffset.y - scrollViewWidget.height * 0.5f;
		return result;
	}

	/// <summary>
	/// Scrolls when the pointer is within one row height of an edge. accel rises from 0 at one row
	/// inside the edge to 1 at the edge and is capped at 2, giving a speed from 1 to 9. For
	/// example, rows of 40 and a pointer 20 inside the top band give accel 0.5 and speed 3.
	/// </summary>
	public int CheckAutoScrollMove(float y, bool forceStop = false) {
		if (forceStop) {
			m_autoScrollDirection = 0;
			return m_autoScrollDirection;
		}
		// Shifts the pointer y by half the viewport height into the same frame as the clip offset.
		y -= scrollViewWidget.height * 0.5f;
		var topY = uiPanel.clipOffset.y;
		var bottomY = topY - scrollViewWidget.height;
		float autoScrollLineThresholdForItem = m_itemHeight;
		float accel;
		if (y - topY > -autoScrollLineThresholdForItem) {
			accel = (y - topY + autoScrollLineThresholdForItem) / autoScrollLineThresholdForItem;
			m_autoScrollDirection = 1;
		} else if (bottomY - y > -autoScrollLineThresholdForItem) {
			accel = (bottomY - y + autoScrollLineThresholdForItem) / autoScrollLineThresholdForItem;
			m_autoScrollDirection = -1;
		} else {
			accel = 0;
			m_autoScrollDirection = 0;
		}
		
		if (m_autoScrollDirection != 0) {
			m_autoScrollSpeed = Mathf.Min(accel, 2f) * 4f + 1f;
		}
		return m_autoScrollDirection;
	}

	public void highlightItem(float y) {
		// y is in the highlight line's parent space. Only the vertical position changes.
		var p = m_highlightLine.transform.localPosition;
		p.y = y;
		m_highlightLine.transform.localPosition = p;
		m_highlightLine.gameObject.SetActive(true);
	}

	public void unhighlightItem() {
		m_highlightLine.gameObject.SetActive(false);
	}

	public void OnMoveItems(RenderImage_QueueItemMeta itemMeta) {
		var selectedQueueItemList = SelectedRenderQueueItemList();
		// The selected items are passed in queue order, with the target meta marking where they
		// go.
		RenderManager.Instance.MoveQueueItems(selectedQueueItemList, itemMeta);
	}

	public void OnMoveCanceledItemsToLast() {
		var selectedQueueItemList = SelectedRenderQueueItemList();
		RenderManager.Instance.MoveQueueItemsToLast(selectedQueueItemList);
	}

	public void ShowDragWarning(Transform tr) {
		var bounds = tr.GetComponent<UIWidget>().CalculateBounds(scrollView.transform);
		var newPos = m_dragWarning.transform.localPosition;
		// Places the warning 20 units above the row's centre, measured in scroll view space.
		newPos.y = bounds.center.y + 20f;
		m_dragWarning.transform.localPosition = newPos;
		m_dragWarning.alpha = 1f;
		// A remaining time of zero keeps the warning fully visible until FadeOutDragWarning starts
		// the countdown.
		m_dragWarningRemainingSec = 0f;
		m_dragWarning.gameObject.SetActive(true);
	}

	public void FadeOutDragWarning() {
		// The fade starts only if the warning is showing, so a call with nothing visible does
		// nothing.
		if(m_dragWarning.gameObject.activeSelf) {
			m_dragWarningRemainingSec = DRAG_WARNING_SEC;
		}
	}

	private void ApplyDeviceOccupation( RenderPref.DeviceOccupationT newValue ) {

		// Read before the preference is overwritten, so the Mac branch can compare old and new
		// values in enum order.
		RenderPref.DeviceOccupationT oldValue = RenderPref.Instance.DeviceOccupation;

		RenderPref.Instance.DeviceOccupation = newValue;
		m_deviceOccupation.transform.Find("name").GetComponent<UILabel>().text = newValue.ToString();

		// While paused, only the preference and the label change. Processes are left alone.
		if(RenderManager.Instance.IsPaused) {
			return;
		}

		if(BelleMex.IsMac) {
			// If oldValue bigger, apply the new priority to running processes; otherwise restart the current item
			if(oldValue > newValue) {
				foreach(var renderQueueItem in RenderManager.Instance.RenderQueueFullList()) {
					Process process = null;
					// Renderer items use their own process, and exporter items ask BelleMex. Items
					// with no process are skipped.
					if (renderQueueItem.RenderInfo != null) {
						process = renderQueueItem.RenderInfo.rendererProcess;
					} else {
						process = BelleMex.Instance.GetPovrayProcess(renderQueueItem.PovExporter);
					}
					if(process == null) {
						continue;
					}
					process.PriorityClass = RenderPref.Instance.ProcessPriority;
					Debug.Log(newValue + ": " + process.PriorityClass);
				}
			} else {
				RenderManager.Instance.CancelCurrentQueueItem(true);
				RenderManager.Instance.IsPaused = false;
			}
		} else {
			foreach(var renderQueueItem in RenderManager.Instance.RenderQueueFullList()) {
				Process process = null;
				if (renderQueueItem.RenderInfo != null) {
					process = renderQueueItem.RenderInfo.rendererProcess;
				} else {
					process = BelleMex.Instance.GetPovrayProcess(renderQueueItem.PovExporter);
				}
				if(process == null) {
					continue;
				}
				process.PriorityClass = RenderPref.Instance.ProcessPriority;
				Debug.Log(newValue + ": " + process.PriorityClass);
			}
		}

	}
}
