/*
 * Drives a building palette panel that switches between a collapsed layout, sized from layout
 * preferences, and an expanded layout that takes 70% of the screen height and the width left of
 * the right panel. Start looks up child transforms, wires the filter button, the category toggle
 * and the Tab key, and subscribes to preference and palette events. Layout events go through
 * OnLayoutChanged, which only sets a flag, so init runs once in the next Update. init sets anchors
 * and child visibility for a vertical or horizontal palette, broadcasts UpdateAnchors to the
 * children and raises onChangedPanelSize. Turning on the hide-unavailable-colours option may first
 * wait in a coroutine until brick meta info has loaded.
 */
using UnityEngine;

public class BuildingPalettePanel : MonoBehaviour {
	/// <summary>
	/// Raised at the end of init and of HandleOnScreenSizeChanged, so listeners can re-read the
	/// panel's geometry after it changes.
	/// </summary>
	public static BuildingPalettePanel.VoidDelegate onChangedPanelSize;

	/// <summary>
	/// Set in both OnEnable and Start, so it points at the most recently enabled or started
	/// instance.
	/// </summary>
	public static BuildingPalettePanel Current;

	Collider resizeBarCollider;
	Transform statusBarTrs;
	Transform containerTrs;
	Transform titleTrs;

	public UIWidget category_Widget;
	public UIWidget subTitle_Widget;
	public UIWidget galleryView_Widget;

	public UISprite collapsingCategory_Sprite;

	public SBButton m_Button_Filter;

	public delegate void VoidDelegate();

	/// <summary>
	/// Starts true, so the first expand goes through and a collapse before any expand returns
	/// early.
	/// </summary>
	bool isCollapsed = true;
	bool isStarted;
	/// <summary>
	/// In horizontal mode this is the base widget's top anchor offset, i.e. the panel height.
	/// mLeftWidth is the right anchor offset in vertical mode. Start overwrites both from
	/// preferences.
	/// </summary>
	int mBottomHeight = 32;
	int mLeftWidth = 2;

	/// <summary>
	/// Set by OnLayoutChanged and cleared in Update, so several layout events in one frame lead to
	/// a single init.
	/// </summary>
	bool m_isNeedtoUpdateLayout;

	public bool IsCollapsed {
		get { return isCollapsed; }
	}

	public void collapse() {
		// Returning early keeps the notification below from firing when nothing changed.
		if(isCollapsed == true) return;

		isCollapsed = true;

		mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
		mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;

		// init, resizeBarCollider and the other child lookups all need Start to have run first.
		init();

		// The resize bar can be dragged only while the panel is collapsed and not minimized.
		if(Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized) {
			resizeBarCollider.enabled = false;
		}
		else {
			resizeBarCollider.enabled = true;
		}

		SearchBox.Current.setFocus(false);
		
		Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
	}

	public void expand() {
		if(isCollapsed == false) return;

		isCollapsed = false;
		
		// For example, a 1080-pixel-high screen gives 756. A 1920-wide screen with RightWidth 300
		// gives mLeftWidth 1620.
		mBottomHeight = (int)(Screen.height * 0.7f);
		mLeftWidth = Screen.width - Preferences.Instance.LayoutInfo.RightWidth;
		init();
		// The expanded size is fixed, so drag resizing stays off until collapse turns it back on.
		resizeBarCollider.enabled = false;

		if(ActionPalette.IsInstantiated) {
			// The ActionPalette's parent object is destroyed when the panel expands.
			Destroy(ActionPalette.Instace.transform.parent.gameObject);
		}

		SearchBox.Current.setFocus(true);
		
		Preferences.Instance.LayoutInfo.NotifyBottomPanelExpandingStateChanged();
	}

	void OnKeyHandler(GameObject obj, KeyCode key) {
		if(isActiveAndEnabled == false) {
			return;
		}
		if(key != KeyCode.Tab) {
			return;
		}
		// Any active tag filter on UICamera events stops Tab from toggling the panel.
		if(UICamera.filterEventNotifyByTag.Count != 0) {
			return;
		}

		if(isCollapsed) {
			expand();
		}
		else {
			collapse();
		}
	}

	void OnClick(GameObject obj) {
		// Chooses by size rather than by isCollapsed. While collapsed, mBottomHeight equals the
		// preferred BottomHeight (say 200), so a click expands. Once expanded it is 70% of the
		// screen (say 756), so the next click collapses.
		if(mBottomHeight == Preferences.Instance.LayoutInfo.BottomHeight) {
			expand();
		}
		else {
			collapse();
		}
	}
	
	void OnLayoutChanged() {
		if(isActiveAndEnabled == false) {
			return;
		}
		// Minimized always disables the bar. Otherwise only the collapsed state enables it. An
		// expanded panel keeps the disabled state that expand set.
		if(Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized) {
			resizeBarCollider.enabled = false;
		}
		else if(isCollapsed) {
			resizeBarCollider.enabled = true;
		}
		
		// Only the collapsed layout follows the preferred sizes. The expanded layout keeps its
		// screen-derived sizes.
		if(isCollapsed) {
			mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
			mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;
		}
		if(Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette) {
			if(Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed == false) {
				category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-down";
			}
			else {
				category_Widget.transform.Find("Icon_Collapse").GetComponent<UISprite>().spriteName = "expand-collapsed";
			}
		}
		
		// Deferred to Update, so init runs at most once per frame however many events arrive.
		m_isNeedtoUpdateLayout = true;
	}

	void updateHideDecoratedNUnavailable() {
		// Mirrors the hide-decorated flag onto the filter button's checked state.
		if(Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette) {
			m_Button_Filter.IsChecked = true;
		}
		else {
			m_Button_Filter.IsChecked = false;
		}
	}

	public void HandleHideUnavailablePartsForCurrentColor() {
		int loadedCount = 0, totalCount = 0;

		// No waiting is needed when the palette already has coloured bricks, when the option is
		// being turned off from on, or when all meta info has loaded. In any other case the toggle
		// waits for loading to finish.
		bool isReadyForCurrrentColor = 
			BucketLibrary.Instance.CurrentPalette.IsHavingColoredBricks == true // no need to load for current model yet
			|| Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette == true // toggled to false. so no need to load.
			|| BLBrickMetaInfoManager.Instacne.isAllBrickMetaInfoLoaded(out loadedCount, out totalCount) == true; // all brickmetainfo loaded

		// When not ready, the option is flipped later by the coroutine, after loading finishes.
		// Until then a progress box shows the loaded and total counts.
		if(isReadyForCurrrentColor == false) {
			ProgressBox.Instance(false, true);
			ProgressBox.current.setProgressInfo(loadedCount, totalCount, "Preparing available colors info.");
			StartCoroutine("HandleOnClickHideUnavailablePartsForCurrentColor_CO");
		}
		else {
			// Ready, so the option is flipped at once.
			Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
			updateHideDecoratedNUnavailable();
		}
	}

	System.Collections.IEnumerator HandleOnClickHideUnavailablePartsForCurrentColor_CO() {
		// Waits two frames before the first poll.
		yield return null;
		yield return null;

		int prevLoadedCount = 0;
		int retryCnt = 0;
		while(true) {
			int loadedCount, totalCount;
			if(!BLBrickMetaInfoManager.Instacne.isAllBrickMetaInfoLoaded(out loadedCount, out totalCount)) {
				ProgressBox.current.setProgressInfo(loadedCount, totalCount);
			}
			else {
				break;
			}
			
			// retryCnt counts consecutive one-second polls with no new loads. After 11 stalled
			// polls, an offline connection ends the wait with an error window. While online,
			// polling continues with no limit.
			if(prevLoadedCount == loadedCount) {
				retryCnt++;
			}
			else {
				retryCnt = 0;
			}
			
			if(retryCnt > 10) {
				if(!NetworkConnectionCheck.IsConnectingToInternet()) {
					OkayWindow.Instantiate("Internet connection failed.", "Network Error", false, null, 0);
					break;
				}
			}
			prevLoadedCount = loadedCount;
			
			yield return new WaitForSeconds(1);
		}

		// Reached both after a full load and after the network error break, so the option is
		// flipped in either case.
		if(ProgressBox.current != null) ProgressBox.current.Complete();

		Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
		updateHideDecoratedNUnavailable();

		yield break;
	}

	void OnEnable() {
		// OnEnable runs before Start on the first enable. isStarted keeps OnLayoutChanged from
		// running before the child lookups exist.
		Current = this;
		if(isStarted)
			OnLayoutChanged();
	}

	//Occurs only once, right before the first frame update. e.g: GameObject instantiated after the start of the game
	void Start() {
		// Children are found by name. A missing child makes GetComponent or later accesses throw.
		resizeBarCollider = transform.Find("resizeBar").GetComponent<Collider>();
		statusBarTrs = transform.Find("StatusBar");
		containerTrs = transform.Find("Container");
		titleTrs = transform.Find("Title");
		
		// Must come after the lookups, because it reads resizeBarCollider.
		HandleOnScreenSizeChanged();
		// The filter button flips the hide-decorated preference and shows the new value.
		EventDelegate.Add(m_Button_Filter.onClick, ()=>{
			Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette = !Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette;
			m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette;
		});
		m_Button_Filter.IsChecked = Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette;
		updateHideDecoratedNUnavailable();

		// Each of these subscriptions is paired with a removal in OnDestroy.
		Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
		Preferences.Instance.onScreenSizeChanged += HandleOnScreenSizeChanged;
		Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged += OnLayoutChanged;
		BucketLibrary.Instance.onCurrentPaletteChanged += OnLayoutChanged;
		if(collapsingCategory_Sprite != null){
			collapsingCategory_Sprite.GetComponent<UIEventListener>().onClick += delegate (GameObject obj) {
				Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed = !Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed;
			};
		}
		
		UICamera.onKey += OnKeyHandler;
		
		// for first time initializing
		Current = this;
		// Seeds the collapsed sizes from preferences before the first queued init. isStarted is
		// set last, so a later OnEnable re-runs the layout.
		mBottomHeight = Preferences.Instance.LayoutInfo.BottomHeight;
		mLeftWidth = Preferences.Instance.LayoutInfo.LeftWidth;
		OnLayoutChanged();
		isStarted = true;
	}

	void HandleOnScreenSizeChanged() {
		if(isActiveAndEnabled == false) {
			return;
		}
		if(Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette) {
			// Caps drag resizing. For example, width 1920 with RightWidth 300 gives min(1520,
			// 1344) = 1344. Height 1080 gives min(980, 756) = 756.
			resizeBarCollider.GetComponent<UIDragResize>().maxWidth = (int)Mathf.Min(Screen.width - Preferences.Instance.LayoutInfo.RightWidth - 100, Screen.width * 0.7f);
		}
		else {
			resizeBarCollider.GetComponent<UIDragResize>().maxHeight = (int)Mathf.Min(Screen.height - 100, Screen.height * 0.7f);
		}
		if(onChangedPanelSize != null) {
			onChangedPanelSize();
		}
	}
	
	void OnDestroy() {
		// Removes the handlers from the long-lived Preferences, BucketLibrary and UICamera events,
		// so they no longer call into this destroyed panel.
		Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
		Preferences.Instance.onScreenSizeChanged -= HandleOnScreenSizeChanged;
		Preferences.Instance.LayoutInfo.onCategoryPanelCollapsingStateChanged -= OnLayoutChanged;
		BucketLibrary.Instance.onCurrentPaletteChanged -= OnLayoutChanged;
		UICamera.onKey -= OnKeyHandler;
	}

	void Update() {
		if(m_isNeedtoUpdateLayout == true) {
			m_isNeedtoUpdateLayout = false;
			init();
		}
	}

	// Initialize according to Layout preferences.
	void init(){
		
		Preferences pref = Preferences.Instance;
		LayoutInfo layoutInfo = pref.LayoutInfo;

		UIWidget baseWidget = transform.GetComponent<UIWidget>();
		
		if(isCollapsed) {
			// The status bar shows only in the collapsed state.
			statusBarTrs.gameObject.SetActive(true);
		}
		else {
			statusBarTrs.gameObject.SetActive(false);
		}
		
		// Collapsed and minimized hides the content and title. The anchors below then shrink the
		// panel to a 6-pixel strip.
		if(isCollapsed && layoutInfo.IsBuildingPalettePanelMinimized) {
			containerTrs.gameObject.SetActive(false);
			titleTrs.gameObject.SetActive(false);
		}
		else {
			containerTrs.gameObject.SetActive(true);
			titleTrs.gameObject.SetActive(true);
		}
		
		if(layoutInfo.IsUseVerticalBuildingPalette) {
			if(isCollapsed && layoutInfo.IsBuildingPalettePanelMinimized) {
				baseWidget.rightAnchor.absolute = 0;
				baseWidget.leftAnchor.absolute = -6;
				
			}
			else {
				// In vertical mode, a right anchor offset of mLeftWidth from a left offset of 0
				// makes the panel mLeftWidth wide.
				baseWidget.rightAnchor.absolute = mLeftWidth;
				baseWidget.leftAnchor.absolute = 0;
			}
			
			// A submodel palette has no category section, so the 48-pixel subtitle moves to the
			// top and the gallery starts right below it.
			if(BucketLibrary.Instance.CurrentPalette != null && BucketLibrary.Instance.CurrentPalette.IsASubmodelPalette) {
				category_Widget.gameObject.SetActive(false);
				subTitle_Widget.topAnchor.absolute = 0;
				subTitle_Widget.bottomAnchor.absolute = -48;
				galleryView_Widget.topAnchor.absolute = -48;
			}
			else {
				category_Widget.gameObject.SetActive(true);
				// The bands stack top-down. The category takes 32 pixels when collapsed or 210
				// when open, then the subtitle takes 48, then the gallery fills the rest.
				if(Preferences.Instance.LayoutInfo.IsCategoryPanelCollapsed) {
					category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(false);
					category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(false);
					category_Widget.bottomAnchor.absolute = -32;
					subTitle_Widget.topAnchor.absolute = -32;
					subTitle_Widget.bottomAnchor.absolute = -80;
					galleryView_Widget.topAnchor.absolute = -80;
				}
				else {
					category_Widget.transform.Find("CategoryPanel").gameObject.SetActive(true);
					category_Widget.transform.Find("OverlayPanelForScrollBar").gameObject.SetActive(true);
					category_Widget.bottomAnchor.absolute = -210;
					subTitle_Widget.topAnchor.absolute = -210;
					subTitle_Widget.bottomAnchor.absolute = -258;
					galleryView_Widget.topAnchor.absolute = -258;
				}
			}
		}
		else {
			if(isCollapsed && layoutInfo.IsBuildingPalettePanelMinimized) {
				baseWidget.topAnchor.absolute = 0;
				baseWidget.bottomAnchor.absolute = -6;
			}
			else {
				baseWidget.topAnchor.absolute = mBottomHeight;
				baseWidget.bottomAnchor.absolute = 0;
			}
			
			// Keeps the panel's right edge RightWidth pixels in from the right panel.
			baseWidget.rightAnchor.absolute = -layoutInfo.RightWidth;

			if(BucketLibrary.Instance.CurrentPalette != null && BucketLibrary.Instance.CurrentPalette.IsASubmodelPalette) {
				category_Widget.gameObject.SetActive(false);
				galleryView_Widget.leftAnchor.absolute = 0;
			}
			else {
				category_Widget.gameObject.SetActive(true);
				// Leaves 250 pixels on the left for the category column. A submodel palette has
				// none, so its gallery starts at 0.
				galleryView_Widget.leftAnchor.absolute = 250;
			}
		}
		
		baseWidget.UpdateAnchors();
		// Sends UpdateAnchors down each child's hierarchy. Children without the method are
		// ignored.
		for(int i = 0; i < transform.childCount; ++i) {
			transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
		}
		
		if(onChangedPanelSize != null) {
			onChangedPanelSize();
		}
	}

	/// <summary>
	/// When not minimized, rounds the widget's size on the palette's axis down to an even number
	/// and stores it as the preferred LeftWidth or BottomHeight. For example, width 301 becomes
	/// 300.
	/// </summary>
	void UpdateAnchors() {
		Preferences pref = Preferences.Instance;
		LayoutInfo layoutInfo = pref.LayoutInfo;

		UIWidget baseWidget = transform.GetComponent<UIWidget>();
		if(layoutInfo.IsBuildingPalettePanelMinimized == false) {
			if(layoutInfo.IsUseVerticalBuildingPalette){
				if(baseWidget.width % 2 == 1){
					baseWidget.width--;
				}
				layoutInfo.LeftWidth = baseWidget.width;
			}
			else {
				if(baseWidget.height % 2 == 1){
					baseWidget.height--;
				}
				layoutInfo.BottomHeight = baseWidget.height;
			}
		}
	}
}
