/*
 * Shows one mini color tile for each color used by the loaded model, and tells listeners when a
 * color is picked or the grid height changes. Start builds an empty grid. Update later fills the
 * color list once, either from ColorPalette_ContentColors.Current or by scanning the loaded file's
 * parts, and then rebuilds the tiles. updateGridLayout sets six tiles per row, resizes the widget
 * from Height and raises onHeightChanged so a parent can relayout.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingPalette_ColorPalette_ContentColors : MonoBehaviour
{
		public delegate void VoidDelegate();
		public VoidDelegate onHeightChanged;

		public delegate void ColorTileDelegate(ColorTile colorTile);
		public ColorTileDelegate onColorSelected;

		private bool mIsNeedRegenerateColorTiles = true;
		private List<int> contentColors = new List<int>();

		public UIGrid gridLayout;

		private static GameObject ColorTileMiniPrefab = null;

		/// <summary>
		/// The click listener sits on the child sprite named Tile, so the ColorTile is looked up on
		/// its parent. Clicks made while UICamera.currentTouchID is anything other than -1 are
		/// ignored.
		/// </summary>
		private void OnClickColor (GameObject obj)
		{
				if (UICamera.currentTouchID == -1) {
						if (onColorSelected != null) {
								onColorSelected (obj.transform.parent.GetComponent<ColorTile> ());
						}
				}
		}

		private void generateColorTiles ()
		{
				List<Transform> list = gridLayout.GetChildList ();
				for (int i=0; i<list.Count; i++) {
						// DestroyImmediate removes the old tiles now rather than at frame end, so
						// Reposition below does not lay out stale children.
						DestroyImmediate (list [i].gameObject);
				}

				// The prefab is cached in a static field that every instance shares.
				if (ColorTileMiniPrefab == null) {
						ColorTileMiniPrefab = Resources.Load ("ColorTile_Mini") as GameObject;
				}
				foreach (int colorCode in contentColors) {
						GameObject newGo = Instantiate (ColorTileMiniPrefab) as GameObject;
						newGo.transform.SetParent (gridLayout.transform);
						newGo.transform.localScale = Vector3.one;
						newGo.transform.localPosition = Vector3.zero;
						newGo.name = "" + colorCode;
						UISprite sprite = newGo.transform.Find ("Tile").GetComponent<UISprite> ();
						sprite.tag = "PopUpDialog";
						sprite.depth = 6;
						newGo.GetComponent<ColorTile> ().LDrawColorCode = colorCode;
						UIEventListener lis = sprite.GetComponent<UIEventListener> ();
						lis.onClick = OnClickColor;
				}
				updateGridLayout ();
		}

		private void getChildComponents ()
		{
		}

		private void initEventHandler ()
		{
		}

		private void OnDestroy ()
		{
		}

		public int Height {
				get {
						// Each row after the first adds 22 pixels. For example, 7 colors give
						// (7-1)/6 = 1 extra row and height 54, while 0 colors give -1/6 = 0 in
						// integer division and height 32.
						return (int)(32 + 22 * ((contentColors.Count - 1) / gridLayout.maxPerLine));
				}
		}

		private void updateGridLayout ()
		{
				// maxPerLine is set here, before Height reads it.
				gridLayout.maxPerLine = 6;
				gridLayout.Reposition ();
				GetComponent<UIWidget> ().height = Height;
				if (onHeightChanged != null) {
						onHeightChanged ();
				}
		}

		// Use this for initialization
		private void Start ()
		{

				getChildComponents ();
				initEventHandler ();
				generateColorTiles ();
				
		}
	
		void Update ()
		{
				// The flag starts true and is cleared after one rebuild, so this scan runs once,
				// on the first frame when no model is opening or loading.
				if (mIsNeedRegenerateColorTiles) {
						if (GameWorld.Current != null && GameWorld.Current.IsOnOpenOrLoadingModel) {
								return;
						}
						if (ColorPalette_ContentColors.Current != null) {
								// This assigns the same list object, not a copy.
								contentColors = ColorPalette_ContentColors.Current.contentColors;
						} else {
								contentColors = new List<int> ();
								if (BelleMex.Instance.LoadedFile != null) {
										foreach (LDrawModel model in BelleMex.Instance.LoadedFile.SubModels) {
												// Only the active model and sub-models with a part
												// assigned in the world are scanned.
												if (BelleMex.Instance.LoadedFile.ActiveModel != model && model.IsHaveAssignedPartInWorld == false) {
														continue;
												}
												foreach (LDrawPart part in model.SubLDrawPartsList) {
														// Each color is added once, and color code 16 is
														// never added.
														if (contentColors.Contains (part.ColorCode) == false
																&& part.ColorCode != 16) {
																if (part.Model == null || part.Model.IsUserLevelSubModel == false) { //ignore user level colored submodel parts
																		contentColors.Add (part.ColorCode);
																}

														}
												}
										}
								}
						}
						generateColorTiles ();
						mIsNeedRegenerateColorTiles = false;
				}
		}
}
