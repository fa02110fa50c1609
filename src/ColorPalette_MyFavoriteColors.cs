/*
 * Shows the user's favourite colours from Preferences as a collapsible grid of tiles, followed by
 * an add tile. The preference list, not the grid, is the source of tiles. The grid is rebuilt
 * whenever the preference raises onMyFavoriteColorsChanged, which the add and delete handlers
 * trigger through Notify after changing the list. Tile clicks are reported through
 * onColorSelected, and grid or collapse changes through onHeightChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPalette_MyFavoriteColors : MonoBehaviour
{
	#region Delegates and Events

	public delegate void VoidDelegate();
	public delegate void ColorTileDelegate(ColorTile colorTile);
	public VoidDelegate onHeightChanged;
	public ColorTileDelegate onColorSelected;

	#endregion

	#region Private Instance Fields

	UISprite uiSprite_Collapse = null;
	UIGrid gridLayout = null;
	CollapsableWidget collapsableWidget;

	static GameObject ColorTileMiniPrefab = null;


	#endregion

	#region Methods

	void OnSelectMenuItem(SBMenuItem menuItem)
	{
	}


	void OnClickColor(GameObject obj)
	{

		// Only touch ID -1, the left mouse button in NGUI, selects a colour. The ColorTile sits on
		// the parent of the clicked sprite.
		if (UICamera.currentTouchID == -1)
		{
			if(onColorSelected != null)
			{
				onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
			}
		}
	}

	void OnClickAddColor(GameObject obj)
	{
		
		ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;
		// Adds the colour currently shown by the indicator and skips codes already in the list, so
		// favourites stay distinct. Notify then rebuilds the grid through the subscription.
		int colorCode = CP_ColorIndicator.Current.CurrentColorCode;
		if (!colorPalettePref.MyFavoriteColors.Contains (colorCode)) 
		{
			colorPalettePref.MyFavoriteColors.Add (colorCode);
			colorPalettePref.Notify ();
		}
	}

	void OnClickDelete(ColorTile colorTile)
	{
		ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;
		colorPalettePref.MyFavoriteColors.Remove(colorTile.LDrawColorCode);
		// Notify is called unconditionally, so the grid is rebuilt after each delete.
		colorPalettePref.Notify();
	}

	void OnClickCollapseButton(GameObject obj)
	{
		collapsableWidget.OnClickCollapseButton (obj);
		if (collapsableWidget.isCollapsed) {
			uiSprite_Collapse.spriteName = "expand-collapsed";
		} else {
			uiSprite_Collapse.spriteName = "expand-down";
		}

		if (onHeightChanged != null) {
			onHeightChanged();
		}
	}

	void generateColorTiles()
	{
		List<Transform> list = gridLayout.GetChildList ();
	
		for (int i = 0; i < list.Count; i++)
		{
			// Old tiles, including the previous add tile, are destroyed at once, so the following
			// layout sees only the new set.
			GameObject.DestroyImmediate (list[i].gameObject);
		}

		ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;
		if (ColorTileMiniPrefab == null) {
			ColorTileMiniPrefab = Resources.Load ("ColorTile_Mini") as GameObject;
		}
		GameObject obj;
		UIEventListener eventListener;
		foreach (int colorCode in colorPalettePref.MyFavoriteColors)
		{
			obj = (GameObject)Object.Instantiate (ColorTileMiniPrefab);
			obj.transform.parent = gridLayout.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			obj.name = "" + colorCode;

			UISprite tileSprite = obj.transform.Find("Tile").GetComponent<UISprite>();
			tileSprite.depth = 6;
			obj.GetComponent<ColorTile>().LDrawColorCode = colorCode;
			obj.GetComponent<ColorTile>().onClickDelete += OnClickDelete;

			// The tile's popup list opens on right-click, while a left click selects the colour.
			tileSprite.GetComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;

			eventListener = tileSprite.GetComponent<UIEventListener>();
			eventListener.onClick = OnClickColor;	
		}

		// Add Color Tile 
		obj = Instantiate (Resources.Load ("ColorTileAddColor")) as GameObject;
		// The add tile's click runs OnClickAddColor instead of selecting a colour.
		obj.transform.parent = gridLayout.transform;
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		eventListener = obj.GetComponent<UIEventListener> ();
		eventListener.onClick = OnClickAddColor;	

		updateGridLayout ();
	}

	void updateGridLayout()
	{
		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized) 
		{
			return;
		}
		// Uses the same column rule as the content section, (RightWidth - 56) / 22 cells, and 0
		// columns leaves the layout as it is.
		gridLayout.maxPerLine = (Preferences.Instance.LayoutInfo.RightWidth - 56) / 22;
		if (gridLayout.maxPerLine == 0) {
			return;
		}
		gridLayout.Reposition ();
		CollapsableWidget collapsableWidget2 = GetComponent<CollapsableWidget> ();
		// Rows count the favourites plus the add tile: 1 + count / maxPerLine equals (count + 1) /
		// maxPerLine rounded up. So 11 favourites at 11 per line give 2 rows and 2 * 22 + 24 = 68
		// pixels.
		collapsableWidget2.ChangeOriginalHeight ((1+Preferences.Instance.ColorPalette.MyFavoriteColors.Count / gridLayout.maxPerLine)*22+24);
		
		if (onHeightChanged != null) {
			onHeightChanged();
		}
	}

	void getChildComponents()
	{
		collapsableWidget = GetComponent<CollapsableWidget> ();
		uiSprite_Collapse = transform.Find ("Title").Find ("Icon_Collapse").GetComponent<UISprite>();
		gridLayout = transform.Find ("Container").Find ("Grid").GetComponent<UIGrid>();
	}

	void initEventHandler()
	{
		uiSprite_Collapse.GetComponent<UIEventListener>().onClick += OnClickCollapseButton;
		
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateGridLayout;

		// These handlers are removed again in OnDestroy, so the preference events stop calling a
		// destroyed section.
		Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += generateColorTiles;
	} 


	#endregion

	#region MonoBehaviour Methods

	public static ColorPalette_MyFavoriteColors Current = null;
	
	void Start () 
	{
		getChildComponents ();
		initEventHandler ();
		generateColorTiles ();
	
		ColorPalette_MyFavoriteColors.Current = this;
	}

	void OnDestroy()
	{
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateGridLayout;

		Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= generateColorTiles;
	}
	#endregion
}
