/*
 * When UpdateAnchors arrives, each child widget is stretched to the parent widget's width. UIFlow
 * then repositions the children, so their stacking reflects the new sizes.
 */
using UnityEngine;

public class RightPanelFlowLayout : MonoBehaviour
{
    void UpdateAnchors()
    {
        int parentWidth = transform.parent.GetComponent<UIWidget>().width;

        UIWidget child;
        for (int i = 0; i < transform.childCount; i++)
        {
            child = transform.GetChild(i).GetComponent<UIWidget>();
            child.width = parentWidth;
        }

        // Reposition runs after the widths are set, so the flow uses the updated sizes.
        GetComponent<UIFlow>().Reposition();
    }
}
