/*
 * Shows the count and bounding size of a multi-submodel selection and wires buttons that create a
 * submodel, release the parts out, link the submodels, or make a mirrored paste. changeInfo also
 * switches the link button, enabling it only when the selected parts do not all share one Model.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BrickInfo_MultipleSubmodelsSelection : MonoBehaviour {

	public UILabel labelBricksInfo;
	public UIButton btnCreateIntoSubmodel;
	public UIButton btnReleaseSubmodels;
	public UIButton btnLinkSubmodels;
	public UIButton btnMirroredCopy;

	private string strBricksInfo = string.Empty;
	/// <summary>
	/// Number of distinct parent steps among the selected parts, filled by getInfo.
	/// </summary>
	private string strStepCount = string.Empty;

	private void initEventHandler()
	{
		EventDelegate.Add(btnCreateIntoSubmodel.onClick, new EventDelegate.Callback(OnClickSubmodel));
		EventDelegate.Add(btnReleaseSubmodels.onClick, new EventDelegate.Callback(OnClickReleaseSubmodel));
		EventDelegate.Add(btnLinkSubmodels.onClick, new EventDelegate.Callback(OnClickLinkSubmodel));
		EventDelegate.Add(btnMirroredCopy.onClick, ()=> {
			CopyNPasteManager.Instance.mirroredPaste();
		});
	}

	void Awake()
	{
		initEventHandler();
	}

	public void changeInfo()
	{
		if (labelBricksInfo != null) {
			getInfo ();
			strBricksInfo += " Submodels selected";
			Vector3 exts = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
			// Each extent has 0.1 taken off and is divided by 10, then printed in x, z, y order
			// with at most one decimal. Example: extents (20.1, 12.1, 40.1) become "2 x 4 x 1.2".
			strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (exts.x - 0.1f) / 10.0f, (exts.y - 0.1f) / 10.0f, (exts.z - 0.1f) / 10.0f);
			labelBricksInfo.text = strBricksInfo;
		}

		// Check link enable
		bool btnLinkEnabled = btnLinkSubmodels.enabled;
		// Each part is compared with the first; with one or no selected part the loop does not
		// run, so the parts count as the same model and linking is disabled.
		bool isSameModel = true;

		for (int i = 1; i < SelectionManager.Instance.SelectingCount; ++i)
		{
			if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
			{
				isSameModel = false;
				break;
			}		
		}
		if (isSameModel) { // All submodels are linked all bricks, you can't link them
			// The state is only written when it differs from the current enabled flag.
			if(btnLinkEnabled == true)
			{
				btnLinkSubmodels.enabled = false;
				btnLinkSubmodels.SetState(UIButtonColor.State.Disabled, false);
			}
		}
		else { // Some submodels are not linked your selection, you can link them
			if (btnLinkEnabled == false)
			{
				btnLinkSubmodels.enabled = true;
				btnLinkSubmodels.SetState(UIButtonColor.State.Normal, false);
			}
		}
	}

	private void getInfo ()
	{
		if(SelectionManager.Instance.SelectingList.Count <= 1) { return; }

		strBricksInfo = SelectionManager.Instance.SelectingList.Count.ToString();

		// A list used as a set, so each step is counted once.
		List<LDrawStep> dictTemp = new List<LDrawStep>();

		foreach (var item in SelectionManager.Instance.SelectingList) {
			if (!dictTemp.Contains(item.ParentStep))
			{
				dictTemp.Add (item.ParentStep);
			}
		}
		strStepCount = dictTemp.Count.ToString();
	}

	private void OnClickReleaseSubmodel()
	{
		// Releases the parts of every selected submodel in sorted order, passing whether Shift is
		// held.
		BelleMexWrapper.Instance.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, true, KeyboardShortCutManager.IsShift, true);
	}

	private void OnClickLinkSubmodel()
	{
		BelleMexWrapper.Instance.linkSelectingSubModels(true);
		// Refreshes so that the link button state reflects the new links.
		changeInfo();
	}

	private void OnClickSubmodel()
	{
		Debug.Log("MAKE a Submodel from selected bricks!!");
		BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}
}
