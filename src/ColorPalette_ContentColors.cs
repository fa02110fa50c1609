/*
 * Shows one tile per distinct colour used by parts of the loaded model, in a collapsible grid
 * section. Model, part and colour-primitive events only set a dirty flag. Update rebuilds the list
 * and the tiles once no model is opening or loading, so several events in one frame cause one
 * rebuild. Column count and section height follow the right panel width, and tile clicks and
 * height changes go out through onColorSelected and onHeightChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPalette_ContentColors : MonoBehaviour 
{
	#region Delegates and Events

	public delegate void VoidDelegate();
	public delegate void ColorTileDelegate(ColorTile colorTile);
	public VoidDelegate onHeightChanged;
	public ColorTileDelegate onColorSelected;

	#endregion

	#region Public Instance Fields

	public List<int> contentColors = new List<int>();

	#endregion

	#region Private Instance Fields

	UISprite uiSprite_Collapse = null;
	UIGrid gridLayout = null;
	CollapsableWidget collapsableWidget;

	static GameObject ColorTileMiniPrefab = null;

	bool mIsNeedRegenerateColorTiles = true;
	#endregion

	#region Methods

	void OnClickColor(GameObject obj)
	{
		// NGUI sets currentTouchID to -1 for the left mouse button, so other buttons and touches
		// select nothing.
		if (UICamera.currentTouchID == -1)
		{
			if(onColorSelected != null)
			{
				// The listener sits on the tile's "Tile" child sprite, so the ColorTile is read
				// from its parent.
				onColorSelected(obj.transform.parent.GetComponent<ColorTile>());
			}
		}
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
			// DestroyImmediate removes the old tiles at once, so the Reposition in
			// updateGridLayout lays out only the new ones; Destroy would keep them until the frame
			// ends.
			GameObject.DestroyImmediate (list[i].gameObject);
		}

		// The prefab is cached in a static field, so it is loaded once and shared by every
		// instance of this class.
		if (ColorTileMiniPrefab == null) {
			ColorTileMiniPrefab = Resources.Load ("ColorTile_Mini") as GameObject;
		}
		GameObject obj;
		UIEventListener eventListener;
		foreach (int colorCode in contentColors)
		{
			obj = (GameObject)Object.Instantiate (ColorTileMiniPrefab);
			obj.transform.parent = gridLayout.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			obj.name = "" + colorCode;

			UISprite tileSprite = obj.transform.Find("Tile").GetComponent<UISprite>();
			tileSprite.depth = 6;
			obj.GetComponent<ColorTile>().LDrawColorCode = colorCode;
			
			eventListener = tileSprite.GetComponent<UIEventListener>();
			eventListener.onClick = OnClickColor;
		}

		updateGridLayout ();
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

		BelleMex.Instance.onChangeColorPrimitive += HandlemIsNeedRegenerateColorTiles2;
		GameWorld.Current.onAddedPart += (LDrawPart part) => 
		{
			mIsNeedRegenerateColorTiles = true;
		};
		GameWorld.Current.onRemovedPart += (LDrawStep step, LDrawPart part) => 
		{
			mIsNeedRegenerateColorTiles = true;
		};

		BelleMex.Instance.onCompleteOpenModel += HandlemIsNeedRegenerateColorTiles;

		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += updateGridLayout;
	}

	void OnDestroy()
	{
		BelleMex.Instance.onChangeColorPrimitive -= HandlemIsNeedRegenerateColorTiles2;

		BelleMex.Instance.onCompleteOpenModel -= HandlemIsNeedRegenerateColorTiles;
		
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= updateGridLayout;
	}

	void HandlemIsNeedRegenerateColorTiles()
	{
		mIsNeedRegenerateColorTiles = true;
	}

	void HandlemIsNeedRegenerateColorTiles2(LDrawPrimitive primitive)
	{
		mIsNeedRegenerateColorTiles = true;
	}

	void updateGridLayout()
	{
		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized) 
		{
			return;
		}
		// Columns fit 22-pixel cells after 56 pixels of panel width, so RightWidth 300 gives (300
		// - 56) / 22 = 11. A result of 0 leaves the layout unchanged.
		gridLayout.maxPerLine = (Preferences.Instance.LayoutInfo.RightWidth - 56) / 22;
		if (gridLayout.maxPerLine == 0) {
			return;
		}
		gridLayout.Reposition ();

		CollapsableWidget	collapsableWidget2 = GetComponent<CollapsableWidget> ();
		// Height is rows times 22 plus 24, where rows = 1 + (count - 1) / maxPerLine rounds count
		// / maxPerLine up. For example, 12 colours at 11 per line give 2 rows and 68 pixels, and
		// an empty list still gives 1 row.
		collapsableWidget2.ChangeOriginalHeight (((1+(contentColors.Count-1)/gridLayout.maxPerLine)*22)+24);
		UIWidget uIWidgetWidget = GetComponent<UIWidget>();
		uIWidgetWidget.height = collapsableWidget2.originalHeight;
		
		if (onHeightChanged != null) {
			onHeightChanged();
		}
	}
#endregion

	#region MonoBehaviour Methods

	public static ColorPalette_ContentColors Current = null;

	void Start () 
	{
		getChildComponents ();
		initEventHandler ();
		generateColorTiles ();

		ColorPalette_ContentColors.Current = this;
	}

	void Update()
	{
		if (mIsNeedRegenerateColorTiles) {

			if (GameWorld.Current != null) {
				// While a model is opening or loading, the flag stays set, so the rebuild waits
				// for a later frame.
				if (GameWorld.Current.IsOnOpenOrLoadingModel)
				{
					return;
				}
			}

			contentColors.Clear();
			
			if (BelleMex.Instance.LoadedFile != null) 
			{
				foreach(LDrawModel model in BelleMex.Instance.LoadedFile.SubModels)
				{
					// Only the active model and sub-models with a part assigned in the world
					// contribute colours.
					if (!object.ReferenceEquals(BelleMex.Instance.LoadedFile.ActiveModel, model) && 
					    !model.IsHaveAssignedPartInWorld) 
					{
						continue;
					}
					
					foreach (LDrawPart part in model.SubLDrawPartsList) 
					{
						// Code 16 and codes already listed are skipped, so each colour gets one
						// tile.
						if (contentColors.Contains (part.ColorCode) || part.ColorCode == 16) 
						{
							continue;
						}
						if (part.Model != null) {
							// Parts that reference a user-level sub-model add no colour of their
							// own.
							if (part.Model.IsUserLevelSubModel) {
								continue;
							}
						}
						contentColors.Add (part.ColorCode);
					}
				}
			}
			generateColorTiles ();
			mIsNeedRegenerateColorTiles = false;
		}
	}
	#endregion
}
