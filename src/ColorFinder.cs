/*
 * A hideable colour picker panel in which typed search text filters a palette scroll view.
 * Choosing a tile, or submitting a search whose results all share one colour code, raises
 * onColorSelected. Showing and hiding all go through the IsHide setter, which toggles the object
 * and applies any pending layout or redraw when showing. A redraw requested while hidden is
 * deferred by a flag until the next show. When the hide-unavailable-colours preference is on,
 * brick selection changes trigger redraws. A click outside the background, or a cleared selection,
 * hides the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorFinder : MonoBehaviour {
	/// <summary>
	/// Set both by Instantiate and by Start, and nulled in OnDestroy, so Instantiate reuses a live
	/// panel.
	/// </summary>
	public static ColorFinder current = null;

	[SerializeField] SBButton hideUnavailableColorCheckButton;

	public delegate void ColorTileDelegate(ColorTile colorTile);
	public ColorTileDelegate onColorSelected;

	public delegate void VoidDelegate();
	public VoidDelegate onShowStateChanged;

	ColorPaletteScrollViewPanel colorPaletteScrollView;

	/// <summary>
	/// Starts hidden; Start reapplies whatever value its creator set beforehand.
	/// </summary>
	bool mIsHide = true;
	/// <summary>
	/// Layout is applied once on the first show, and after that only on screen or right-panel size
	/// changes and on redraws.
	/// </summary>
	bool isNeedUpdateLayout = true;
	
	/// <summary>
	/// Records a redraw asked for while hidden so that IsHide applies it on the next show.
	/// </summary>
	bool isNeedRedrawColorTile = false;
	
	Transform tempTrForHide;
	
	UISprite background;

	/// <summary>
	/// Last search text; it is cleared on every show that finds it non-empty.
	/// </summary>
	public string mLastKeyword;

	public static ColorFinder Instantiate()
	{
		if (current != null)
		{
			return current;
		}
		// Unlike Start, no parent is set here; the panel keeps its prefab placement at the origin.
		GameObject obj = Instantiate(Resources.Load("ColorFinder")) as GameObject;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		var cmp = obj.GetComponent<ColorFinder>();
		current = cmp;
		return cmp;
	}
	
	/// <summary>
	/// On show the setter activates the object first, then applies pending layout, clears any old
	/// keyword, and forces a redraw so the reopened list is unfiltered. It fires onShowStateChanged
	/// on every assignment, even when the value has not changed.
	/// </summary>
	public bool IsHide {
		get {
			return mIsHide;
		} set {
			mIsHide = value;

			gameObject.SetActive(!mIsHide);
			
			if (isNeedUpdateLayout && !mIsHide)
			{
				isNeedUpdateLayout = false;
				updateLayout();
			}

			if (!mIsHide && !string.IsNullOrEmpty(mLastKeyword))
			{
				resetSearchKeyword();
				isNeedRedrawColorTile = true;
			}

			if (!mIsHide && isNeedRedrawColorTile)
			{
				isNeedRedrawColorTile = false; 
				redrawColorTile();
			}

			if (!mIsHide)
			{
				updateHideUnavailableColorCheckButton();

				transform.Find("CP_Filter").GetComponent<CPFilter>().SetFocus(true);
			}

			if (onShowStateChanged != null)
			{
				onShowStateChanged();
			}
		}
	}

	void resetSearchKeyword() {
		transform.Find("CP_Filter").GetComponent<CPFilter>().ResetText();
		mLastKeyword = null;
	}

	public Transform TempTrForHide {
		get {
			return tempTrForHide;
		}
	}

	void OnClickHideUnavailableColor()
	{
		Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor = !Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor;
		updateHideUnavailableColorCheckButton();
	}
	
	void updateHideUnavailableColorCheckButton()
	{
		if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor) {
			hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Pressed, false);
		} else {
			hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Normal, false);
		}
	}
	
	void OnColorSelected(ColorTile colorTile) {
		if (onColorSelected != null)
		{
			onColorSelected(colorTile);
		}
	}
	
	void OnChangeSearchText(GameObject label_go) {
		mLastKeyword = label_go.GetComponent<UILabel>().text;
		redrawColorTile();
		if (colorPaletteScrollView != null)
		{
			colorPaletteScrollView.resetScrollBarPosition();
		}
	}
	
	/// <summary>
	/// Selects only when every result shares one LDrawColorCode, with int.MinValue as the "none
	/// yet" marker. Results {a:[21], b:[21]} select 21, while {a:[21, 5]} returns without
	/// selecting.
	/// </summary>
	void OnSubmitSearchText() {
		if (colorPaletteScrollView.lastSearchResult.Count == 0) 
		{
			return;
		}

		//if item has only one item, submit it
		int colorcode = int.MinValue;
		foreach (var item in colorPaletteScrollView.lastSearchResult) {
			foreach (var s in item.Value) {
				if (colorcode == int.MinValue) {
					colorcode = s.LDrawColorCode;
				} else {
					if (colorcode != s.LDrawColorCode) {
						return;
					}
				}
			}
		}
		OnColorSelected(new ColorTile(colorcode));
	}
	
	/// <summary>
	/// While hidden this only raises the deferred flag; while shown it reapplies layout before
	/// drawing.
	/// </summary>
	void redrawColorTile() {
		if (!mIsHide) {
			if (colorPaletteScrollView != null) 
			{
				updateLayout();
				colorPaletteScrollView.drawColorTile(mLastKeyword);
				colorPaletteScrollView.resetScrollBarPosition();
			}
		} else {
			isNeedRedrawColorTile = true;
		}
	}
	
	void OnBrickSelectionChanged() {
		redrawColorTile();
	}

	void updateLayout()
	{
		// Offsets the left edge by the right panel's width, so this panel follows that panel's
		// size.
		GetComponent<UIPanel>().leftAnchor.absolute = -Preferences.Instance.LayoutInfo.RightWidth;
		BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	void getComponents() {
		colorPaletteScrollView = transform.Find("CP_Scroll View Parent").GetComponent<ColorPaletteScrollViewPanel>();
		hideUnavailableColorCheckButton = transform.Find("HideUnAvailableColor").Find("CheckBox").GetComponent<SBButton>();
		tempTrForHide = transform.Find("TempForHide");
		background = transform.Find("Background").GetComponent<UISprite>();
	}

	/// <summary>
	/// Keeps the selection subscription matching the preference, then redraws at once so the new
	/// filter shows.
	/// </summary>
	void HandleOnChangedHideUnAvailableColor()
	{
		if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor) {
			EventDelegate.Add(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);

		} else {

			EventDelegate.Remove(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
		}
		OnBrickSelectionChanged();
	}

	void HandleOnClearedSelectionManager()
	{
		if (!IsHide)
		{
			IsHide = true;
		}
	}
	
	void initEventHandler() {
		transform.Find("CP_Filter").GetComponent<UIEventListener>().onSubmit += OnChangeSearchText;
		transform.Find("CP_Filter").GetComponent<CPFilter>().onSubmit += OnSubmitSearchText;
		colorPaletteScrollView.onColorSelected += OnColorSelected;
	
		EventDelegate.Add(hideUnavailableColorCheckButton.onClick, OnClickHideUnavailableColor);
		Preferences.Instance.onScreenSizeChanged += updateLayout;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateLayout;

		// The same rule as HandleOnChangedHideUnAvailableColor: listen to selection changes only
		// while unavailable colours are hidden.
		if (Preferences.Instance.BelleMexConfig.IsHideUnAvailableColor) {
			EventDelegate.Add(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
			
		}
		Preferences.Instance.BelleMexConfig.onChangedHideUnAvailableColor += HandleOnChangedHideUnAvailableColor;
		EventDelegate.Add(SelectionManager.Instance.onCleared, HandleOnClearedSelectionManager);
	}
	
	void Start() {
		getComponents();
		initEventHandler();
		// Keeps the state its creator set before Start (hidden unless shown at once, as the current
		// colour's first click does).
		IsHide = mIsHide;
		updateHideUnavailableColorCheckButton();

		current = this;

		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.WindowsPlayer)
		{
			this.transform.GetComponent<UIPanel>().topAnchor.absolute = -138;
			this.transform.GetComponent<UIPanel>().UpdateAnchors();
		}
		
		UICamera.onClick += HandleClick;
	}
	
	/// <summary>
	/// Removes every hook added in initEventHandler and Start, apart from the panel's own child
	/// listeners.
	/// </summary>
	void OnDestroy() {
		current = null;
		Preferences.Instance.onScreenSizeChanged -= updateLayout;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateLayout;
		EventDelegate.Remove(SelectionManager.Instance.onChanged, OnBrickSelectionChanged);
		Preferences.Instance.BelleMexConfig.onChangedHideUnAvailableColor -= HandleOnChangedHideUnAvailableColor;
		EventDelegate.Remove(SelectionManager.Instance.onCleared, HandleOnClearedSelectionManager);

		UICamera.onClick -= HandleClick;
	}
	
	/// <summary>
	/// Builds a box from the background's bottom-left and top-right world corners and hides the
	/// panel when the mouse lies outside it.
	/// </summary>
	void HandleClick(GameObject go)
	{
		if (IsHide)
		{
			return ;
		}
		
		Bounds bound = new Bounds((background.worldCorners[0] + background.worldCorners[2])/2, 
		                          background.worldCorners[2] - background.worldCorners[0]);

		var pos = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
		if (!bound.Contains(pos))
		{
			IsHide = true;
		}
	}
}
