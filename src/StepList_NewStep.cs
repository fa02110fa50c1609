/*
 * Shows the "Add Step" tooltip on a show request; hide requests do nothing.
 */
using UnityEngine;

public class StepList_NewStep : MonoBehaviour
{
	private void OnTooltip(bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Add Step");
		}
	}
}
