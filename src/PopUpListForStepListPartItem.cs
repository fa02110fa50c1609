/*
 * Sets which items of a step-list part menu are usable from the selection at the time the menu
 * starts. Hide needs at least one visible selected part, Show at least one hidden part, and Move
 * To any selection at all.
 */
using UnityEngine;

public class PopUpListForStepListPartItem : MonoBehaviour
{
    private SBMenuItem_Style3 menuItem_Hide;
    private SBMenuItem_Style3 menuItem_Show;
    private SBMenuItem_Style4 menuItem_MoveToStep;

    void Start()
    {
        menuItem_Hide = this.transform.Find("FlowLayout").Find("Hide").GetComponent<SBMenuItem_Style3>();
        menuItem_Show = this.transform.Find("FlowLayout").Find("Show").GetComponent<SBMenuItem_Style3>();
        menuItem_MoveToStep = this.transform.Find("FlowLayout").Find("MoveTo").GetComponent<SBMenuItem_Style4>();

        bool existSelectingVisiblePart = false;
        bool existSelectingHidenPart = false;

        // With an empty selection both flags stay false, so Hide and Show are both disabled.
        foreach (LDrawPart ldrawPart in SelectionManager.Instance.SelectingList)
        {
            if (ldrawPart.IsHided == true)
            {
                existSelectingHidenPart = true;
            }
            else
            {
                existSelectingVisiblePart = true;
            }
        }

        // Hide and Show are only ever disabled here, while Move To is set explicitly in both
        // directions.
        if (existSelectingVisiblePart == false)
        {
            menuItem_Hide.IsDisable = true;
        }

        if (existSelectingHidenPart == false)
        {
            menuItem_Show.IsDisable = true;
        }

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
