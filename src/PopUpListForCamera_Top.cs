/*
 * Shows the top view tooltip when OnTooltip reports true; false does nothing.
 */
using UnityEngine;

public class PopUpListForCamera_Top : MonoBehaviour
{

    private void OnTooltip(bool isShow)
    {
        if (isShow == true)
        {
            UITooltip.Show("Top view");
        }
    }
}
