/*
 * Shows the orthogonal view tooltip when OnTooltip reports true; false does nothing.
 */
using UnityEngine;

public class PopUpListForCamera_Orthogonal : MonoBehaviour
{

    private void OnTooltip(bool isShow)
    {
        if (isShow == true)
        {
            UITooltip.Show("Orthogonal view");
        }
    }
}
