/*
 * Enables the Move To item only when something is selected. The check runs once when the popup
 * starts, so later selection changes are not reflected.
 */
using UnityEngine;

public class PopUpPrefForInsViewport_MoveTo : MonoBehaviour
{

    private SBMenuItem_Style4 menuItem_MoveToStep;

    void Start()
    {
        this.menuItem_MoveToStep = this.transform.Find("FlowLayout").Find("MoveTo").GetComponent<SBMenuItem_Style4>();

        if (SelectionManager.Instance.SelectingCount == 0)
        {
            menuItem_MoveToStep.IsDisable = true;
        }
        else
        {
            menuItem_MoveToStep.IsDisable = false;
        }
    }
}
