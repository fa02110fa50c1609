/*
 * Toolbar button that starts the mosaic import through MenuHandler on click and shows a tooltip.
 */
using UnityEngine;


public class ToolBar_Mosaic : MonoBehaviour {
	public ToolBar_Mosaic ()
	{}

	private void OnClick ()
	{
		MenuHandler.Current.HandleImportMosaic (null, false);
	}

	private void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Mosaic");
		}
	}
}
