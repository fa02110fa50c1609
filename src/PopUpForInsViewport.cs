/*
 * Sets up a viewport context menu for the step editor when it starts. The brick under the pointer
 * joins the selection, then menu items that do not fit the selection or the active model are
 * disabled or removed. Start must call getChildComponents first, since every menu field is filled
 * there.
 */
using UnityEngine;

public class PopUpForInsViewport : MonoBehaviour
{
	private SBMenuItem_Style4 submodelMenu;

	private SBMenuItem_Style4 orientationMenu;

	private SBMenuItem_Style4 moveToMenu;

	private void getChildComponents()
	{
		Transform transform = base.transform.Find("FlowLayout");
		moveToMenu = transform.Find("Move To").GetComponent<SBMenuItem_Style4>();
		submodelMenu = transform.Find("SubModel").GetComponent<SBMenuItem_Style4>();
		orientationMenu = transform.Find("Orientation").GetComponent<SBMenuItem_Style4>();
		// In the first submodel the Orientation item is destroyed, the list is re-laid out, and
		// each frame widget is shortened by 24.
		if (Ins_StepEditor.Current.ActiveModel == BelleMex.Instance.LoadedFile.SubModels[0])
		{
			Object.DestroyImmediate(orientationMenu.gameObject);
			transform.GetComponent<UIFlow>().Reposition();
			base.transform.Find("border").GetComponent<UIWidget>().height -= 24;
			base.transform.Find("background").GetComponent<UIWidget>().height -= 24;
			base.transform.Find("shadow").GetComponent<UIWidget>().height -= 24;
		}
	}

	private void Start()
	{
		getChildComponents();
		if (SelectionManager.Instance.PointingBrick != null)
		{
			// Without Command or Ctrl, pointing at an unselected brick replaces the selection;
			// otherwise the brick is added to it.
			if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
			{
				if (!SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.PointingBrick))
				{
					SelectionManager.Instance.clearSelection();
				}
			}
			SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrick, false);
		}
		if (SelectionManager.Instance.SelectingCount != 0)
		{
			if (SelectionManager.Instance.SelectingCount == 1 && !SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
			{
				submodelMenu.disable();
			}
		}
		else
		{
			submodelMenu.disable();
			moveToMenu.disable();
		}
		// Never reaches the destroyed Orientation item, because the same model test fails in that
		// case.
		if (Ins_StepEditor.Current.ActiveModel != BelleMex.Instance.LoadedFile.SubModels[0] && SelectionManager.Instance.SelectingCount != 0)
		{
			orientationMenu.disable();
		}
	}
}
