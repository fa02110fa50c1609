/*
 * Shows the "Hide" tooltip on a show request; hide requests do nothing.
 */
using UnityEngine;

public class StepList_Hide : MonoBehaviour {

	private void OnTooltip(bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Hide");
		}
	}
}
