using UnityEngine;

public class Mosaic_EstPrice_ToolTip : MonoBehaviour
{
    public Mosaic_EstPrice_ToolTip()
    {
    }

    /// <summary>
    /// Called by NGUI on hover; nothing is done when the tooltip hides.
    /// </summary>
    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Actual price may vary. If you selected Generate Base option,\nbase price isn't included in the estimated price.");
        }
    }
}
