/*
 * A one-shot colour picker popup for the building palette, placed beside the widget that opened
 * it. Picks from the scroll view, the favourite colours or the content colours all raise
 * onColorSelected and then destroy the popup. A release on an object whose tag differs from the
 * popup's also destroys it, as does the palette shortcut key outside a text box. Its height is 270
 * plus the two sections' heights, and it is placed again whenever a section's height or the screen
 * changes.
 */
using UnityEngine;

public class ColorFinderForBuildingPalette : MonoBehaviour {
	public static ColorFinderForBuildingPalette Current = null;
	
	private UIWidget parentWidget;
	
	public SBButton hideUnavailableColorCheckButton;
	
	public delegate void ColorTileDelegate(ColorTile colorTile);
	public ColorTileDelegate onColorSelected;
	
	public delegate void VoidDelegate();
	public VoidDelegate onShowStateChanged;

	public ColorPaletteScrollViewPanel colorPaletteScrollView;
	public Transform tempTrForHide;
	
	public BuildingPalette_ColorPalette_MyFavoriteColors m_FavoriteColors;
	public BuildingPalette_ColorPalette_ContentColors m_ContentColors;
	
	public string mLastKeyword;

	public UIEventListener eventListerner_CPFilter;
	public UIFlow uiFlow_mFlowLayout;
	
	/// <summary>
	/// Each call makes a new popup and replaces Current. parentWidget must be set before
	/// HandleHeightChanged, which reads its corners.
	/// </summary>
	public static ColorFinderForBuildingPalette Instantitate(UIWidget widget) {
		

		GameObject obj = Instantiate(Resources.Load("ColorFinderForBuildingPalette")) as GameObject;
		
		GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
		if (panelForOverlay != null) {
			obj.transform.SetParent(panelForOverlay.transform);
		}

		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		ColorFinderForBuildingPalette colorfinderforbuildingpalette = obj.GetComponent<ColorFinderForBuildingPalette>();
		
		colorfinderforbuildingpalette.parentWidget = widget;
		colorfinderforbuildingpalette.HandleHeightChanged();

		Current = colorfinderforbuildingpalette;
		
		return colorfinderforbuildingpalette;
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

	/// <summary>
	/// The toggle itself belongs to BuildingPalettePanel; this only refreshes the check box from
	/// the preference.
	/// </summary>
	void OnClickHideUnavailableColor()
	{
		if (BuildingPalettePanel.Current != null)
		{
			BuildingPalettePanel.Current.HandleHideUnavailablePartsForCurrentColor();
		}
		updateHideUnavailableColorCheckButton();
	}
	
	void updateHideUnavailableColorCheckButton()
	{
		if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette) {
			hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Pressed, false);
		} else {
			hideUnavailableColorCheckButton.SetState(SBButtonColor.State.Normal, false);
		}
	}
	
	/// <summary>
	/// Listeners run before the popup destroys itself, so each pick closes it.
	/// </summary>
	void OnColorSelected(ColorTile colorTile) {
		if (onColorSelected != null)
		{
			onColorSelected(colorTile);
		}

		Destroy(gameObject);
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
	/// Selects only when every search result shares a single colour code, as in ColorFinder.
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
	
	void redrawColorTile() {
		if (colorPaletteScrollView != null) {
			colorPaletteScrollView.drawColorTile(mLastKeyword);
			colorPaletteScrollView.resetScrollBarPosition();
		}
		
	}
	
	void OnBrickSelectionChanged() {
		redrawColorTile();
	}
	
	void getComponents() {
	}

	void initEventHandler() {

		eventListerner_CPFilter.GetComponent<CPFilter>().onSubmit += OnSubmitSearchText;
		eventListerner_CPFilter.onSubmit += OnChangeSearchText;

		colorPaletteScrollView.onColorSelected += OnColorSelected;
		
		EventDelegate.Add(hideUnavailableColorCheckButton.onClick, OnClickHideUnavailableColor);
		
		m_FavoriteColors.onColorSelected += OnColorSelected;
		m_FavoriteColors.onHeightChanged += HandleHeightChanged;

		m_ContentColors.onColorSelected += OnColorSelected;
		m_ContentColors.onHeightChanged += HandleHeightChanged;

		UICamera.onPress += OnHandlePress;

		UICamera.onScreenResize += OnScreenResize;
	}

	/// <summary>
	/// NGUI orders worldCorners bottom-left, top-left, top-right, bottom-right. So the move puts
	/// this widget's top-left on the opener's top-right, opening it to the right with the tops
	/// aligned. Position is applied first so the corners below are read after the move.
	/// </summary>
	void HandleHeightChanged()
	{
		var widget = GetComponent<UIWidget>();
		widget.height = 270 + m_FavoriteColors.Height + m_ContentColors.Height;

		var parentBottomRightPos = parentWidget.worldCorners[2];
		var thisTopRightPos = widget.worldCorners[1];

		var newPos = widget.transform.position + (parentBottomRightPos - thisTopRightPos);

		widget.transform.position = newPos;

		// Keeps the bottom edge at or above -0.99 world units; a bottom at -1.2 is raised by 0.21.
		if (widget.worldCorners[0].y < -0.99f)
		{
			newPos.y += -0.99f - widget.worldCorners[0].y;
		}

		widget.transform.position = newPos;

		uiFlow_mFlowLayout.Reposition();
	}

	/// <summary>
	/// The shortcut that opens the popup also closes it, unless a text box has focus.
	/// </summary>
	void HandleKey(KeyCode keyCode)
	{
		if (KeyboardShortCutManager.current.GetShortcutItem(keyCode) == KeyboardShortcutItemT.OpenBuildingPaletteColorPalette)
		{
			if (!KeyboardShortCutManager.IsFocusInTextBox())
			{
				Destroy(gameObject);
			}
		}
	}
	
	void Start() {
		getComponents();
		initEventHandler();
		updateHideUnavailableColorCheckButton();
		eventListerner_CPFilter.GetComponent<CPFilter>().SetFocus(true);

		KeyboardShortCutManager.onKey += HandleKey;
	}
	
	void OnDestroy() {
		
		UICamera.onPress -= OnHandlePress;
		UICamera.onScreenResize -= OnScreenResize;
		Current = null;
		KeyboardShortCutManager.onKey -= HandleKey;
	}

	/// <summary>
	/// Releasing on anything tagged unlike this popup closes it; same-tagged objects keep it open.
	/// </summary>
	void OnHandlePress(GameObject obj, bool isPress)
	{
		if (isPress == false && obj.tag != this.gameObject.tag)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The same placement as HandleHeightChanged, without the resize or the flow reposition.
	/// </summary>
	void OnScreenResize()
	{
		var widget = GetComponent<UIWidget>();

		var parentBottomRightPos = parentWidget.worldCorners[2];
		var thisTopRightPos = widget.worldCorners[1];

		var newPos = widget.transform.position + (parentBottomRightPos - thisTopRightPos);

		widget.transform.position = newPos;

		if (widget.worldCorners[0].y < -0.99f)
		{
			newPos.y += -0.99f - widget.worldCorners[0].y;
		}

		widget.transform.position = newPos;

	}
}
