/*
 * Shows a fixed tooltip text when asked to show one.
 */
using UnityEngine;

public class MyFavoriteColor_AddColor : MonoBehaviour
{
    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Add the selected color as a favorite");
        }
    }
}
