/*
 * Enables and disables the Model menu's items every frame from the current part selection, step
 * selection and hidden-part count, and switches the Hide item between Hide and Show. Start finds
 * the items by object name under FlowLayout and marks six of them disabled before the first Update
 * recomputes them.
 */
using UnityEngine;

public class Menubar_Model : MonoBehaviour
{
	private SBMenuItem_Style6 createSubModelMenu;
	private SBMenuItem_Style6 partsOutSubModelMenu;
	private SBMenuItem_Style6 editSubModelMenu;
	private SBMenuItem_Style6 removeStepMenu;
	private SBMenuItem_Style6 hideOrShowMenu;
	private SBMenuItem_Style6 showAllMenu;
	private SBMenuItem_Style6 showOnlySelectedMenu;

	void getComponents()
	{
		Transform flowLayout = transform.Find("FlowLayout");
		createSubModelMenu = flowLayout.Find("Create Submodel").GetComponent<SBMenuItem_Style6>();
		partsOutSubModelMenu = flowLayout.Find("Parts Out Submodel").GetComponent<SBMenuItem_Style6>();
		editSubModelMenu = flowLayout.Find("Edit Submodel").GetComponent<SBMenuItem_Style6>();
		removeStepMenu = flowLayout.Find("Remove Steps").GetComponent<SBMenuItem_Style6>();
		hideOrShowMenu = flowLayout.Find("Hide").GetComponent<SBMenuItem_Style6>();
		showAllMenu = flowLayout.Find("Show All").GetComponent<SBMenuItem_Style6>();
		showOnlySelectedMenu = flowLayout.Find("Show Only Selected Bricks").GetComponent<SBMenuItem_Style6>();
	}

	void Start()
	{
		getComponents();
		createSubModelMenu.IsDisable = true;
		partsOutSubModelMenu.IsDisable = true;
		editSubModelMenu.IsDisable = true;
		removeStepMenu.IsDisable = true;
		hideOrShowMenu.IsDisable = true;
		showOnlySelectedMenu.IsDisable = true;
	}

	void updateHideOrShowState()
	{
		// With no parts selected, the label keeps its previous text, even though a step selection
		// may still enable the item.
		if (SelectionManager.Instance.SelectingCount == 0)
		{
			return;
		}

		// The label reads Show only when every selected part is hidden; a single visible part
		// makes it Hide.
		bool isAllHided = true;
		foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			if (part.IsHided == false)
			{
				isAllHided = false;
				break;
			}
		}

		if (isAllHided)
		{
			hideOrShowMenu.OriginalText = "Show";
		}
		else
		{
			hideOrShowMenu.OriginalText = "Hide";
		}
	}

	void Update()
	{
		if (BelleMex.Instance.getNumberOfHiddenParts() != 0)
		{
			showAllMenu.enable();
		}
		else
		{
			showAllMenu.disable();
		}

		if (StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0)
		{
			removeStepMenu.disable();
		}
		else
		{
			removeStepMenu.enable();
		}

		// Hide and Show Only Selected are available when either parts or steps are selected.
		if (SelectionManager.Instance.SelectingCount == 0 && (StepList.current == null || StepList.current.SelectedStepItemSetCount() == 0))
		{
			hideOrShowMenu.disable();
			showOnlySelectedMenu.disable();
		}
		else
		{
			hideOrShowMenu.enable();
			updateHideOrShowState();
			showOnlySelectedMenu.enable();
		}

		// With exactly one selected part, Parts Out is offered for a user-level submodel or
		// assembly, and Edit only for a user-level submodel. With zero or several parts selected,
		// both are off.
		if (SelectionManager.Instance.SelectingCount == 1)
		{
			if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly())
			{
				partsOutSubModelMenu.enable();
				if (SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel)
				{
					editSubModelMenu.enable();
				}
				else
				{
					editSubModelMenu.disable();
				}
			}
			else
			{
				partsOutSubModelMenu.disable();
				editSubModelMenu.disable();
			}
		}
		else
		{
			partsOutSubModelMenu.disable();
			editSubModelMenu.disable();
		}

		// Creating a submodel needs at least two selected parts.
		if (SelectionManager.Instance.SelectingCount > 1)
		{
			createSubModelMenu.enable();
		}
		else
		{
			createSubModelMenu.disable();
		}
	}
}
