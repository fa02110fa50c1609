/*
 * Two context-menu components that disable submodel actions based on the current selection when
 * they start. Each first selects the brick under the pointer if nothing is selected, so opening
 * the menu can change the selection. One selected part enables viewing and release only for a
 * user-level submodel. Several parts enable Link only when all are user-level submodels and they
 * are not all the same model. The second component adds Edit and Unlink.
 */
using UnityEngine;

public class PopUpForInsViewport_SubModel : MonoBehaviour {

    private SBMenuItem_Style4 viewMenu;
    private SBMenuItem_Style4 createMenu;
    private SBMenuItem_Style4 releaseMenu;
    private SBMenuItem_Style4 linkMenu;

    /// <summary>
    /// Find returns null for a missing child, so a renamed menu item makes the GetComponent call
    /// throw here.
    /// </summary>
    private void getChildComponents()
    {
        Transform flowLayout = transform.Find("FlowLayout");

        this.viewMenu = flowLayout.Find("View").GetComponent<SBMenuItem_Style4>();
        this.createMenu = flowLayout.Find("Create").GetComponent<SBMenuItem_Style4>();
        this.releaseMenu = flowLayout.Find("Release").GetComponent<SBMenuItem_Style4>();
        this.linkMenu = flowLayout.Find("Link").GetComponent<SBMenuItem_Style4>();
    }

    void Start()
    {
        getChildComponents();

        // After this a pointed brick counts as the selection, so the count checks below see one
        // part instead of zero.
        if (SelectionManager.Instance.PointingBrick != null && SelectionManager.Instance.SelectingList.Count == 0)
        {
            SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrick);
        }

        if (SelectionManager.Instance.SelectingCount == 1)
        {
            createMenu.disable();

            if (SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel == false)
            {
                viewMenu.disable();
                releaseMenu.disable();
            }

            linkMenu.disable();
        }
        else
        {
            viewMenu.disable();
            releaseMenu.disable();
        }

        if (SelectionManager.Instance.SelectingCount > 1)
        {
            bool allSubModel = true;

            for (int i = 0; i < SelectionManager.Instance.SelectingCount; ++i)
            {
                if (SelectionManager.Instance.SelectingList[i].Model.IsUserLevelSubModel == false)
                {
                    allSubModel = false;
                    break;
                }
            }

            // Three parts of one submodel give allSubModel true and then sameSubModel true, which
            // turns allSubModel false and disables Link. Two different submodels keep Link
            // enabled.
            if (allSubModel == true)
            {
                bool sameSubModel = true;

                // Starts at 1 and compares each model with the first using !=; one mismatch is
                // enough to prove the models differ.
                for (int i = 1; i < SelectionManager.Instance.SelectingCount; ++i)
                {
                    if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
                    {
                        sameSubModel = false;
                        break;
                    }
                }

                if (sameSubModel == true)
                {
                    allSubModel = false;
                }
            }

            if (allSubModel == false)
            {
                linkMenu.disable();
            }
        }
    }
}

/// <summary>
/// Same rules as the variant above, plus Edit and Unlink. These follow View and Release, and Unlink
/// also needs the model to be assigned to more than one part.
/// </summary>
public class PopUpForViewport_SubModel : MonoBehaviour
{

    private SBMenuItem_Style4 viewMenu;
    private SBMenuItem_Style4 createMenu;
    private SBMenuItem_Style4 editMenu;
    private SBMenuItem_Style4 releaseMenu;
    private SBMenuItem_Style4 unlinkMenu;
    private SBMenuItem_Style4 linkMenu;

    private void getChildComponents()
    {
        Transform flowLayout = transform.Find("FlowLayout");

        this.viewMenu = flowLayout.Find("View").GetComponent<SBMenuItem_Style4>();
        this.createMenu = flowLayout.Find("Create").GetComponent<SBMenuItem_Style4>();
        this.editMenu = flowLayout.Find("Edit").GetComponent<SBMenuItem_Style4>();
        this.releaseMenu = flowLayout.Find("Release").GetComponent<SBMenuItem_Style4>();
        this.unlinkMenu = flowLayout.Find("Unlink").GetComponent<SBMenuItem_Style4>();
        this.linkMenu = flowLayout.Find("Link").GetComponent<SBMenuItem_Style4>();
    }

    void Start()
    {
        getChildComponents();

        if (SelectionManager.Instance.PointingBrick != null && SelectionManager.Instance.SelectingList.Count == 0)
        {
            SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrick);
        }

        if (SelectionManager.Instance.SelectingCount == 1)
        {
            createMenu.disable();

            if (SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel == false)
            {
                viewMenu.disable();
                editMenu.disable();
                releaseMenu.disable();
                unlinkMenu.disable();
            }
            else
            {
                // A user-level submodel used by a single part has nothing to unlink, so only
                // Unlink is disabled.
                if(SelectionManager.Instance.SelectingList[0].Model.IsHaveMoreThanOneAssignedPartInWorld == false)
                {
                    unlinkMenu.disable();
                }
            }

            linkMenu.disable();
        }
        else
        {
            viewMenu.disable();
            editMenu.disable();
            releaseMenu.disable();
            unlinkMenu.disable();
        }

        if (SelectionManager.Instance.SelectingCount > 1)
        {
            bool allSubModel = true;

            for (int i = 0; i < SelectionManager.Instance.SelectingCount; ++i)
            {
                if (SelectionManager.Instance.SelectingList[i].Model.IsUserLevelSubModel == false)
                {
                    allSubModel = false;
                    break;
                }
            }

            // The early return gives the same result as the nested check in the other component:
            // Link is disabled unless every selected part is a submodel.
            if (allSubModel == false)
            {
                linkMenu.disable();
                return;
            }

            bool sameSubModel = true;

            for (int i = 1; i < SelectionManager.Instance.SelectingCount; ++i)
            {
                if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
                {
                    sameSubModel = false;
                    break;
                }
            }

            // Several selected copies of one submodel are already linked, so Link is disabled.
            if (sameSubModel == true)
            {
                linkMenu.disable();
            }
        }
    }
}
