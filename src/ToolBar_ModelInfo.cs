/*
 * Toolbar button that opens the model info window on click and shows its tooltip.
 */
using UnityEngine;


public class ToolBar_ModelInfo : MonoBehaviour {
	public ToolBar_ModelInfo ()
	{}

	private void OnClick ()
	{
		ModelInfoWindow.Instantiate ();
	}


	private void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Model info.");
		}
	}

}
