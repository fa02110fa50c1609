/*
 * Sets up the main viewport's context menu on Start. It looks up the menu items under FlowLayout
 * and adds the brick under the pointer to the selection. It then disables items that the current
 * selection, the clipboard or the active model cannot serve. The active model comes from the
 * loaded file. When that model is the first submodel, the Orientation item is removed and the
 * frame shortened before any enabling is decided.
 */
using UnityEngine;

public class PopUpForViewport : MonoBehaviour
{
	private SBMenuItem_Style4 copyMenu;

	private SBMenuItem_Style4 cutMenu;

	private SBMenuItem_Style4 pasteMenu;

	private SBMenuItem_Style4 deleteMenu;

	private SBMenuItem_Style4 hideMenu;

	private SBMenuItem_Style4 alignMenu;

	private SBMenuItem_Style4 submodelMenu;

	private SBMenuItem_Style4 orientationMenu;

	private SBMenuItem_Style4 addToFolderMenu;

	private SBMenuItem_Style4 setAsOriginMenu;

	private void getChildComponents()
	{
		Transform transform = base.transform.Find("FlowLayout");
		copyMenu = transform.Find("Copy").GetComponent<SBMenuItem_Style4>();
		cutMenu = transform.Find("Cut").GetComponent<SBMenuItem_Style4>();
		pasteMenu = transform.Find("Paste").GetComponent<SBMenuItem_Style4>();
		deleteMenu = transform.Find("Delete").GetComponent<SBMenuItem_Style4>();
		hideMenu = transform.Find("Hide").GetComponent<SBMenuItem_Style4>();
		alignMenu = transform.Find("Align").GetComponent<SBMenuItem_Style4>();
		submodelMenu = transform.Find("SubModel").GetComponent<SBMenuItem_Style4>();
		orientationMenu = transform.Find("Orientation").GetComponent<SBMenuItem_Style4>();
		addToFolderMenu = transform.Find("AddToFolder").GetComponent<SBMenuItem_Style4>();
		setAsOriginMenu = transform.Find("Set as origin").GetComponent<SBMenuItem_Style4>();
		if (BelleMex.Instance.LoadedFile.ActiveModel == BelleMex.Instance.LoadedFile.SubModels[0])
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
			// Holding Command or Ctrl keeps the existing selection and adds the pointed brick;
			// otherwise an unselected brick replaces it, while an already selected one keeps the
			// group.
			if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
			{
				if (!SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.PointingBrick))
				{
					SelectionManager.Instance.clearSelection();
				}
			}
			SelectionManager.Instance.addToSelection(SelectionManager.Instance.PointingBrick, false);
		}
		// An active flexible brick counts like an empty selection and turns off every
		// selection-based item.
		if (SelectionManager.Instance.SelectingCount != 0 && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
		{
			// With a single brick, Align is off, and SubModel stays on only if that brick's model
			// is a user-level submodel.
			if (SelectionManager.Instance.SelectingCount == 1)
			{
				if (!SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
				{
					submodelMenu.disable();
				}
				alignMenu.disable();
			}
		}
		else
		{
			copyMenu.disable();
			cutMenu.disable();
			hideMenu.disable();
			deleteMenu.disable();
			addToFolderMenu.disable();
			submodelMenu.disable();
			alignMenu.disable();
		}
		// Paste depends only on the clipboard, not on the selection.
		if (CopyNPasteManager.Instance.IsEmpty)
		{
			pasteMenu.disable();
		}
		// Cannot reach the destroyed Orientation item, since the first part of this test is the
		// reverse of the one in getChildComponents.
		if (BelleMex.Instance.LoadedFile.ActiveModel != BelleMex.Instance.LoadedFile.SubModels[0] && SelectionManager.Instance.SelectingCount != 0)
		{
			orientationMenu.disable();
		}
	}
}
