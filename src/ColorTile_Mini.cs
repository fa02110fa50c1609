/*
 * Shows ColorTileName as a tooltip on a show request; a hide request does nothing.
 */
using UnityEngine;

public class ColorTile_Mini : MonoBehaviour {

	public string ColorTileName = string.Empty;
	
	void OnTooltip(bool isShow) {
		if (isShow) {
			UITooltip.Show(ColorTileName);
		}
	}
}
