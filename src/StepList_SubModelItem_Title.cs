/*
 * Passes each tooltip show/hide event to the onToolTip callback, or does nothing when no callback
 * is set.
 */
using UnityEngine;

public class StepList_SubModelItem_Title : MonoBehaviour {
    public BoolDelegate onToolTip;

	private void OnTooltip(bool isShow)
	{
		if (onToolTip != null) {
			onToolTip (isShow);
		}
	}

    public delegate void BoolDelegate(bool isShow);
}
