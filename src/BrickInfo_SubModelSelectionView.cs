/*
 * Panel for a single selected submodel that shows its file name and bounding size, with buttons to
 * edit the submodel, release its parts out, unlink it, or make a mirrored paste. changeInfo
 * enables the unlink button unless the header brick's model reports no more than one assigned part
 * in the world. The two counting helpers tally parts, or user-level submodel instances, that sit
 * directly in a list of steps.
 */
using UnityEngine;

public class BrickInfo_SubModelSelectionView : MonoBehaviour
{
	
	public UILabel labelBrickInfo;
	public UIButton btnModifySubmodel;
	public UIButton btnPartsOutSubmodel;
	public UIButton btnUnlinkSubmodel;
	public UIButton btnMirroredCopy;

	private string strBricksInfo = string.Empty;
	
	private void initEventHandler()
	{
		EventDelegate.Add(btnModifySubmodel.onClick, new EventDelegate.Callback(OnClickModifyingSubmodel));
		EventDelegate.Add(btnPartsOutSubmodel.onClick, new EventDelegate.Callback(OnClickPartsOutSubmodel));
		EventDelegate.Add(btnUnlinkSubmodel.onClick, new EventDelegate.Callback(OnClickUnlink));
		EventDelegate.Add(btnMirroredCopy.onClick, ()=> {
			CopyNPasteManager.Instance.mirroredPaste();
		});
	}

	void Awake()
	{
		initEventHandler();
	}

	void Start() {}

	public void changeInfo ()
	{
		// search properly linked submodel
		LDrawPart part = SelectionManager.Instance.HeaderBrick;
		// A missing header brick or model leaves unlink enabled.
		if(part != null && part.Model != null && part.Model.IsHaveMoreThanOneAssignedPartInWorld == false)
		{
			btnUnlinkSubmodel.isEnabled = false;
		}
		else
		{
			btnUnlinkSubmodel.isEnabled = true;
		}

		if (labelBrickInfo != null) {
			getInfo ();
			labelBrickInfo.text = strBricksInfo;
		}
	}
	
	private void getInfo ()
	{
		// Only one selected part can be described; otherwise the previous text is kept.
		if(SelectionManager.Instance.SelectingList.Count != 1) { return; }

		strBricksInfo = SelectionManager.Instance.SelectingList[0].Model.FileName;

		Vector3 exts = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
		strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (exts.x - 0.1f) / 10.0f, (exts.y - 0.1f) / 10.0f, (exts.z - 0.1f) / 10.0f);
	}
	
	private void OnClickPartsOutSubmodel()
	{
		LDrawPart part = SelectionManager.Instance.SelectingList[0];

		// Releases the first selected part's contents, passing whether Shift is held.
		BelleMexWrapper.Instance.partsOutSubmodel(part, true, KeyboardShortCutManager.IsShift, true);
	}
	
	private void OnClickModifyingSubmodel()
	{
		// Editing is started through the menu handler by its "Edit Submodel" entry name.
		MenuHandler.Current.handleMenuSelection("Edit Submodel", null, true);
	}
	
	private void OnClickUnlink()
	{
		BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.HeaderBrick, true);
		// Refreshes so the unlink button reflects the new link state.
		changeInfo();
	}

	/// <summary>
	/// Counts each LDrawPart primitive directly in the given steps without descending into
	/// submodels; a step listed twice is counted twice.
	/// </summary>
	private int countBrickInSteps(System.Collections.Generic.List<LDrawStep> steps)
	{
		int cnt = 0;

		foreach (var step in steps) {
			foreach (LDrawPrimitive prim in step.SubPrimitives) {
				if (prim is LDrawPart) {
					cnt++;
				}
			}
		}
		return cnt;
	}
	
	/// <summary>
	/// Counts the direct parts whose model is a user-level submodel; nested submodels inside them
	/// are not counted.
	/// </summary>
	private int countSubModelSteps(System.Collections.Generic.List<LDrawStep> steps)
	{
		int cnt = 0;
		
		foreach (var step in steps) {
			foreach (LDrawPrimitive prim in step.SubPrimitives) {
				if (prim is LDrawPart) {
					LDrawPart part = prim as LDrawPart;
					
					if (part.Model.IsUserLevelSubModel) {
						cnt ++;
					}
				}
			}
		}
		return cnt;
	}
}
