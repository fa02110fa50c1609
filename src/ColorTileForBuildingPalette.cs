/*
 * A tile that shows the building palette colour and opens a ColorFinderForBuildingPalette beside
 * itself when clicked. The colour picked there is written to both this tile and BelleMex. The tile
 * is hidden while the current palette has coloured bricks.
 */
using UnityEngine;

public class ColorTileForBuildingPalette : MonoBehaviour {
	public static ColorTileForBuildingPalette Current;
	
	public ColorTile m_ColorTile;

	void Start() {
		m_ColorTile.LDrawColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
		BucketLibrary.Instance.onCurrentPaletteChanged += HandleCurrentPaletteChanged;
		HandleCurrentPaletteChanged();

		Current = this;
	}
	
	void OnDestroy() {
		BucketLibrary.Instance.onCurrentPaletteChanged -= HandleCurrentPaletteChanged;
		Current = null;
	}

	void HandleCurrentPaletteChanged()
	{
		// With no current palette, the tile keeps its present visibility.
		if (BucketLibrary.Instance.CurrentPalette == null)
		{
			return;
		}
		m_ColorTile.gameObject.SetActive(!BucketLibrary.Instance.CurrentPalette.IsHavingColoredBricks);
	}
	
	public void OnClick() {

		// Inactive or disabled tiles ignore clicks, so no popup opens.
		if (!isActiveAndEnabled) return;

		var cf = ColorFinderForBuildingPalette.Instantitate(GetComponent<UIWidget>());

		cf.onColorSelected += HandleColorSelected;
	}
	
	void HandleColorSelected(ColorTile tile) {
		HandleColorSelected(tile.LDrawColorCode);
	}

	public void HandleColorSelected(int colorCode) {

		m_ColorTile.LDrawColorCode = colorCode;
		BelleMex.Instance.setBuildingPaletteColor(colorCode);
	}
}
