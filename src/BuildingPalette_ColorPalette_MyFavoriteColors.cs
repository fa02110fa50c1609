/*
 * Shows the user's favorite colors from Preferences.Instance.ColorPalette as mini tiles, followed
 * by one add tile. The grid is rebuilt whenever that preference raises onMyFavoriteColorsChanged.
 * Adding a favorite takes the current building palette color, and deleting comes from a tile's
 * onClickDelete. Both edit MyFavoriteColors and then call Notify. Picks and height changes are
 * forwarded to listeners through onColorSelected and onHeightChanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingPalette_ColorPalette_MyFavoriteColors : MonoBehaviour
{
		public delegate void VoidDelegate();
		public VoidDelegate onHeightChanged;

		public delegate void ColorTileDelegate(ColorTile colorTile);
		public ColorTileDelegate onColorSelected;

		private UISprite uiSprite_Collapse;
		public UIGrid gridLayout;

		private static GameObject ColorTileMiniPrefab = null;
        
		private void OnClickColor (GameObject obj)
		{
				if (UICamera.currentTouchID == -1) {
						if (onColorSelected != null) {
								onColorSelected (obj.transform.parent.GetComponent<ColorTile> ());
						}
				}
		}
        
		private void OnClickAddColor (GameObject obj)
		{
				ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;
				int color = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
				// Duplicates are ignored, so Notify runs only when the list actually grows.
				if (colorPalettePref.MyFavoriteColors.Contains (color) == false) {
						colorPalettePref.MyFavoriteColors.Add (color);
						colorPalettePref.Notify ();
				}
		}

		private void OnClickDelete (ColorTile colorTile)
		{
				ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;
				// Remove leaves the list unchanged if the code is absent, but Notify is still
				// called.
				colorPalettePref.MyFavoriteColors.Remove (colorTile.LDrawColorCode);
				colorPalettePref.Notify ();
		}

		private void generateColorTiles ()
		{
				List<Transform> list = gridLayout.GetChildList ();
				for (int i=0; i<list.Count; i++) {
						// Old tiles are destroyed together with their onClickDelete subscriptions
						// before new ones are made.
						DestroyImmediate (list [i].gameObject);
				}
                                
				ColorPalettePref colorPalettePref = Preferences.Instance.ColorPalette;


				if (ColorTileMiniPrefab == null) {
						ColorTileMiniPrefab = Resources.Load ("ColorTile_Mini") as GameObject;
				}
				foreach (int colorCode in colorPalettePref.MyFavoriteColors) {
						GameObject newGo = Instantiate (ColorTileMiniPrefab) as GameObject;
						newGo.transform.SetParent (gridLayout.transform);
						newGo.transform.localScale = Vector3.one;
						newGo.transform.localPosition = Vector3.zero;
						newGo.name = "" + colorCode;
						UISprite sprite = newGo.transform.Find ("Tile").GetComponent<UISprite> ();
						sprite.tag = "PopUpDialog";
						sprite.depth = 6;
						newGo.GetComponent<ColorTile> ().LDrawColorCode = colorCode;
						newGo.GetComponent<ColorTile> ().onClickDelete += this.OnClickDelete;
						// Right-click opens the tile's popup list rather than a normal click.
						sprite.GetComponent<SBPopupListRoot> ().openOn = SBPopupListRoot.OpenOn.RightClick;
						UIEventListener lis = sprite.GetComponent<UIEventListener> ();
						lis.onClick = OnClickColor;
				}
				// The add tile is appended after all the favorite tiles, and it clicks through to
				// OnClickAddColor.
				GameObject addNewBucketGo = Instantiate (Resources.Load ("ColorTileAddColor")) as GameObject;
				addNewBucketGo.transform.SetParent (gridLayout.transform);
				addNewBucketGo.transform.localScale = Vector3.one;
				addNewBucketGo.transform.localPosition = Vector3.zero;
				addNewBucketGo.tag = "PopUpDialog";
                
				UIEventListener lis2 = addNewBucketGo.GetComponent<UIEventListener> ();
				lis2.onClick = OnClickAddColor;
				updateGridLayout ();
		}
		public int Height {
				get {
						// There is no -1 here because the add tile makes one more cell than there
						// are favorites. For example, 6 favorites plus the add tile give 6/6 = 1
						// extra row and height 54, and 0 favorites give height 32.
						return 32 + 22 * (Preferences.Instance.ColorPalette.MyFavoriteColors.Count / gridLayout.maxPerLine);
				}
		}

		private void updateGridLayout ()
		{
				gridLayout.maxPerLine = 6;
				gridLayout.Reposition ();
				GetComponent<UIWidget> ().height = Height;
				if (onHeightChanged != null) {
						onHeightChanged ();
				}
		}

		private void getChildComponents ()
		{
		}

		private void initEventHandler ()
		{
				Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged += generateColorTiles;
		}
		
		// Use this for initialization
		private void Start ()
		{
				getChildComponents ();		
				initEventHandler ();
				generateColorTiles ();
		}

		private void OnDestroy ()
		{
				// Unsubscribing stops the preferences object from calling generateColorTiles on
				// this destroyed component.
				Preferences.Instance.ColorPalette.onMyFavoriteColorsChanged -= generateColorTiles;
		}
		
}
