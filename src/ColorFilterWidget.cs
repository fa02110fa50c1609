/*
 * Lists one ColorFilterItem per colour-mode category inside a UIFlow, in a draggable, resizable
 * widget that is kept on screen. Update compares the panel size with the last seen size. Two dirty
 * flags let a size change or a palette change wait until the next Update. There, ReConfigTexture
 * first grows or trims the child list to the category count, and then UpdateList assigns each
 * child its category colour. The clear button empties the static set of filtered-out colour codes
 * and reloads the palette. Close records the widget as hidden in preferences before destroying it,
 * and OnDestroy drops the event hooks and the Current reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorFilterWidget : MonoBehaviour {
	/// <summary>
	/// Single live widget; Instance hands it out, and OnDestroy nulls it so the next Instance call
	/// builds a fresh one.
	/// </summary>
	public static ColorFilterWidget Current = null;
	public delegate void VoidDelegate();
	public static VoidDelegate onChangeFilteredOutColorCode;

	/// <summary>
	/// Static, so it outlives any widget; the clear button empties it and skips the palette reload
	/// when it is already empty.
	/// </summary>
	public static HashSet<int> s_filteredOutColorCodeSet = new HashSet<int>();

	public UIPanel m_ContainerPanel;
	public UIEventListener m_CloseListener;
	public UIFlow m_Flow;
	public UIButton m_ClearButton;

	/// <summary>
	/// Last panel size seen by Update; any difference marks the child list for rebuilding.
	/// </summary>
	int m_PrevPanelWidth,
		m_PrevPanelHeight;
	/// <summary>
	/// Both start true so the first Update builds and fills the list.
	/// </summary>
	bool m_IsNeedReConfigTexture = true,
		m_isNeedUpdateList = true;

	public static ColorFilterWidget Instance()
	{
		if (Current != null)
		{
			return Current;
		}
		
		// Current is set before Start runs, so a second call in the same frame returns this same
		// widget.
		GameObject obj = Instantiate(Resources.Load("Widgets/ColorFilterWidget")) as GameObject;
		obj.transform.SetParent(UIRoot.list[0].transform);
		obj.transform.localScale = Vector3.one;
		Current = obj.GetComponent<ColorFilterWidget>();
		return Current;
	}

	public static void NotifyChangeFilteredOutColorCode()
	{
		if (onChangeFilteredOutColorCode != null)
		{
			onChangeFilteredOutColorCode();
		}
	}

	/// <summary>
	/// Clamps the widget to the screen, then makes the child count equal the category count; when
	/// they already match it returns before flagging UpdateList or repositioning.
	/// </summary>
	void ReConfigTexture()
	{	
		HandleWidgetSizeChanged();

		int cnt = BucketLibrary.Instance.CategoriesForColorMode.Count;
		int currentCnt = this.m_Flow.GetChildList().Count;
		if (cnt == currentCnt)
		{
			return;
		}

		m_isNeedUpdateList = true;

		if (currentCnt > cnt)
		{
			for (int i = cnt; i < currentCnt; ++i)
			{
				// Index cnt stays fixed because each immediate destroy shifts the next surplus
				// child into that slot; e.g. cnt 3 with 5 children destroys index 3 twice.
				DestroyImmediate(this.m_Flow.GetChild(cnt).gameObject);
			}
		} else
		{
			for (int i = currentCnt; i < cnt; i++)
			{
				var obj = ColorFilterItem.Instantiate();
				obj.transform.SetParent(this.m_Flow.transform);
				obj.transform.localScale = Vector3.one;
				
				// Left and right anchors on the flow's parent make each new item stretch to that
				// width and follow it when the parent's anchors update.
				obj.GetComponent<UIWidget>().leftAnchor.target = this.m_Flow.transform.parent;
				obj.GetComponent<UIWidget>().rightAnchor.target = this.m_Flow.transform.parent;
				obj.GetComponent<UIWidget>().updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
			}
		}

		this.m_Flow.Reposition();
	}

	/// <summary>
	/// Pairs categories with children by position, so the child count must be at least the category
	/// count; Update runs ReConfigTexture first to make them equal.
	/// </summary>
	void UpdateList()
	{
		var childList = this.m_Flow.GetChildList();
		int index = 0;
		foreach (var cat in BucketLibrary.Instance.CategoriesForColorMode)
		{
			var colorItem = childList[index++].GetComponent<ColorFilterItem>();
			colorItem.StudioColor = cat.StudioColor;
		}
	}
	
	/// <summary>
	/// The order matters: the size check raises the rebuild flag, the rebuild may raise the fill
	/// flag, and both are handled in this same frame.
	/// </summary>
	void Update() {
		if (this.m_PrevPanelWidth != ((int)this.m_ContainerPanel.width) || 
			this.m_PrevPanelHeight != ((int)this.m_ContainerPanel.height)) {
			this.m_PrevPanelWidth = (int)this.m_ContainerPanel.width;
			this.m_PrevPanelHeight = (int)this.m_ContainerPanel.height;
			this.m_IsNeedReConfigTexture = true;
		}

		if (m_IsNeedReConfigTexture)
		{
			m_IsNeedReConfigTexture = false;
			ReConfigTexture();
		}

		if (m_isNeedUpdateList)
		{
			m_isNeedUpdateList = false;
			UpdateList();
		}
	}

	void HandleRecentPaletteChanged()
	{
		m_isNeedUpdateList = true;
	}
	
	/// <summary>
	/// Measures how far the widget pokes past the screen's half extents (the origin is the screen
	/// centre). It shrinks the widget by that amount and moves it by half, because shrinking keeps
	/// the centre. Example: screen 1000 wide, widget 400 wide at x 400: right edge 600 &gt; 500,
	/// shortfall -100, width 300, centre moves to 350, right edge lands on 500.
	/// </summary>
	void HandleWidgetSizeChanged()
	{
		var widget = transform.GetComponent<UIWidget>();
		int insuffWidgetWidth = 0, insuffWidgetHeight = 0;
		var widget_pos = transform.localPosition;
		if (widget_pos.x - widget.width / 2 < -Screen.width / 2)
		{
			insuffWidgetWidth = - Screen.width / 2 - (int)(widget_pos.x - widget.width / 2);
		} else if (widget_pos.x + widget.width / 2 > Screen.width / 2)
		{
			insuffWidgetWidth = Screen.width / 2 - (int)(widget_pos.x + widget.width / 2);
		}

		if (widget_pos.y - widget.height / 2 < -Screen.height / 2)
		{
			insuffWidgetHeight = - Screen.height / 2 - (int)(widget_pos.y - widget.height / 2);
		} else if (widget_pos.y + widget.height / 2 > Screen.height / 2)
		{
			insuffWidgetHeight = Screen.height / 2 - (int)(widget_pos.y + widget.height / 2);
		}

		int newWidth = widget.width - Mathf.Abs(insuffWidgetWidth);
		// Both sizes shrink by the magnitude of the shortfall, whichever edge overflowed.
		int newHeight = widget.height - Mathf.Abs(insuffWidgetHeight);
		widget.width = newWidth;
		widget.height = newHeight;
		widget.transform.localPosition += new Vector3(insuffWidgetWidth / 2, insuffWidgetHeight / 2, 0);
		// Children anchored inside "Panel" refresh so they follow the new size.
		transform.Find("Panel").BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Unlike the size-change path, the size is clamped to the screen first, so the whole shortfall
	/// is applied as a move. Example: screen 800 wide, widget 1000 wide at x 100: width 800, right
	/// edge 500 &gt; 400, moved by -100 to x 0. The drag-resize limits are then capped at the
	/// screen size.
	/// </summary>
	void HandleScreenSizeChanged()
	{
		var widget = transform.GetComponent<UIWidget>();
		int newWidth = Mathf.Min(Screen.width, widget.width);
		int newHeight = Mathf.Min(Screen.height, widget.height);

		widget.width = newWidth;
		widget.height = newHeight;

		int insuffWidgetWidth = 0, insuffWidgetHeight = 0;
		var widget_pos = transform.localPosition;
		if (widget_pos.x - newWidth / 2 < -Screen.width / 2)
		{
			insuffWidgetWidth = - Screen.width / 2 - (int)(widget_pos.x - newWidth / 2);
		} else if (widget_pos.x + newWidth/ 2 > Screen.width / 2)
		{
			insuffWidgetWidth = Screen.width / 2 - (int)(widget_pos.x + newWidth / 2);
		}

		if (widget_pos.y - newHeight / 2 < -Screen.height / 2)
		{
			insuffWidgetHeight = - Screen.height / 2 - (int)(widget_pos.y - newHeight / 2);
		} else if (widget_pos.y + newHeight / 2 > Screen.height / 2)
		{
			insuffWidgetHeight = Screen.height / 2 - (int)(widget_pos.y + newHeight / 2);
		}

		if (insuffWidgetWidth != 0 || insuffWidgetHeight != 0)
		{
			transform.localPosition += new Vector3(insuffWidgetWidth, insuffWidgetHeight, 0f);
		}

		var dragResizes = GetComponentsInChildren<UIDragResize>();
		foreach (var dr in dragResizes)
		{
			dr.maxHeight = Screen.height;
			dr.maxWidth = Screen.width;
		}

		transform.Find("Panel").BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// The hidden state is stored in preferences before the object goes.
	/// </summary>
	public void Close()
	{
		Preferences.Instance.RecentWidgetConfig.IsHide = true;
		Destroy(gameObject);
	}

	void initEventHandler()
	{
		m_CloseListener.onClick += (GameObject obj) => {
			Close();
		};

		EventDelegate.Add(m_ClearButton.onClick, delegate() {
			if (s_filteredOutColorCodeSet.Count == 0)
			{
				return;
			}
			s_filteredOutColorCodeSet.Clear();
			BucketLibrary.Instance.ReloadPalette();
			m_isNeedUpdateList = true;
		});

		Preferences.Instance.onScreenSizeChanged += HandleScreenSizeChanged;
		
		// Palette changes only mark the list for rebuilding; the work happens in the next Update.
		BucketLibrary.Instance.onCurrentPaletteChanged += new BucketLibrary.VoidDelegate(UpdateAnchors);		
	}
	
	/// <summary>
	/// Despite its name, this anchors nothing itself; it only raises the rebuild flag.
	/// </summary>
	void UpdateAnchors()
	{
		m_IsNeedReConfigTexture = true;
	}

	void init() {
		HandleScreenSizeChanged();
	}
	
	/// <summary>
	/// Unhooks the two long-lived sources so they never call into a destroyed widget.
	/// </summary>
	void OnDestroy() {
		Preferences.Instance.onScreenSizeChanged -= HandleScreenSizeChanged;
		BucketLibrary.Instance.onCurrentPaletteChanged -= UpdateAnchors;
		Current = null;
	}

	// Use this for initialization
	void Start () {
		// Hooks first, then the initial fit to the current screen.
		initEventHandler();
		init();
	}
}
