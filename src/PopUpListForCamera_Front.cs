/*
 * Shows the front view tooltip when OnTooltip reports true; false does nothing.
 */
using UnityEngine;

public class PopUpListForCamera_Front : MonoBehaviour {
    private void OnTooltip(bool isShow)
    {
        if (isShow == true)
        {
            UITooltip.Show("Front view");
        }
    }
}
