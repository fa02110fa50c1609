/*
 * Builds a summary panel for a selection of more than one part. It counts plain bricks and every
 * brick reachable inside the selected submodels, lists one row per selected submodel with its own
 * brick count, and offers a button that turns the selection into a new submodel. changeInfo drives
 * the refresh: getInfo and newcountBrick rebuild the parallel name and count lists and the step
 * grouping, the old rows are destroyed, new rows are instantiated from those lists, and the flow
 * layout is repositioned. The scrollbar is shown only when the rows are taller in total than the
 * scroll panel. Awake must run first, because it finds the child objects by name and hooks up the
 * button.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BrickInfo_MultipleSubModelSelectionView : MonoBehaviour
{
	private UILabel labelBricksInfo;
	private UILabel labelBrickCount;
	private UIButton btnCreateSubmodel;

	/// <summary>
	/// Number of selected entries that are user-level submodels, worked out as the selection count
	/// minus singleBrickCnt; it sets how many rows are built and is the index range of the two
	/// lists below.
	/// </summary>
	private int subModelCnt;
	private GameObject goScrollbar;

	private string strBricksInfo = string.Empty;
	private string strBrickCount = string.Empty;
	/// <summary>
	/// Filled in parallel with listSubmodelName, one entry per selected submodel in selection
	/// order, so index i of both lists describes the same row.
	/// </summary>
	private List<int> listBrickCntInsubModel = new List<int>();
	private List<string> listSubmodelName = new List<string>();

	/// <summary>
	/// Selected parts grouped by their ParentStep; only whether it is empty is read, by
	/// OnClickCreateSubmodel.
	/// </summary>
	private Dictionary<LDrawStep, List<LDrawPart>> dictSelectedStep = new Dictionary<LDrawStep, List<LDrawPart>>();

	private void getComponents()
	{
		labelBricksInfo = transform.Find("BricksInfo").GetComponent<UILabel>();
		labelBrickCount = transform.Find("BrickCount").GetComponent<UILabel>();
		btnCreateSubmodel = transform.Find("CreateIntoSubmodel").GetComponent<UIButton>();
		goScrollbar = transform.Find("Scrollbar").gameObject;
	}

	private void initEventHandler()
	{
		EventDelegate.Add(btnCreateSubmodel.onClick, new EventDelegate.Callback(OnClickCreateSubmodel));
	}

	void Awake()
	{
		getComponents();
		initEventHandler();
	}

	public void changeInfo()
	{
		// The labels are null until Awake has run getComponents, so a call made earlier does
		// nothing.
		if (labelBricksInfo != null) {
			getInfo();
			// Old rows are removed before new ones are built, so a repeated refresh does not stack
			// duplicate rows.
			destroyAllModelInfo();
			instantiateModelInfoPrefab();
			labelBricksInfo.text = strBricksInfo + " Bricks Selected";
			labelBrickCount.text = "+ " + strBrickCount + " bricks.";
			transform.Find ("ScrollView").Find ("flowLayout").GetComponent<UIFlow> ().Reposition ();
		}
	}

	private void getInfo()
	{
		// With one or no selected part nothing is recomputed, and the strings, lists and
		// subModelCnt keep their previous values.
		if (SelectionManager.Instance.SelectingList.Count > 1)
		{	
			BrickCount count = new BrickCount();
			subModelCnt = 0;
			count = newcountBrick(SelectionManager.Instance.SelectingList);
			strBrickCount = count.singleBrickCnt.ToString();
			strBricksInfo = count.allCnt.ToString();
			// Example: 5 selected entries of which 3 are plain bricks gives subModelCnt 2.
			subModelCnt = SelectionManager.Instance.SelectingList.Count - count.singleBrickCnt;
		}
	}

	private class BrickCount
	{
		public int allCnt;
		public int singleBrickCnt;
	}
	/// <summary>
	/// Resets the lists and the step grouping, then walks the selection. A submodel adds its file
	/// name, its flattened brick count and those bricks; any other part adds itself and one single
	/// brick. Example: one brick plus a submodel holding 4 bricks gives singleBrickCnt 1, allCnt 5
	/// and listBrickCntInsubModel [4].
	/// </summary>
	private BrickCount newcountBrick(List<LDrawPart> listParts)
	{
		List<LDrawPart> listAllCount = new List<LDrawPart>();
		BrickCount nCount = new BrickCount();

		listBrickCntInsubModel = new List<int>();
		listSubmodelName = new List<string>();

		dictSelectedStep = new Dictionary<LDrawStep, List<LDrawPart>>();

		foreach (var part in listParts)
		{ 
			// Stays empty for plain bricks, so the merge below adds nothing for them.
			List<LDrawPart> listSubModelBricks = new List<LDrawPart>();
			if (part.Model.IsUserLevelSubModel)
			{
				listSubmodelName.Add(part.Model.FileName);

				listSubModelBricks = newcountBrickInSubmodel(part);
				listBrickCntInsubModel.Add(listSubModelBricks.Count);
			}
			else
			{
				listAllCount.Add(part);
				nCount.singleBrickCnt++;
			}
			if (listSubModelBricks.Count > 0)
			{
				foreach (var part1 in listSubModelBricks)
				{
					listAllCount.Add(part1);
				}
			}

			// Every selected part is grouped under its step, whether or not it is a submodel.
			createDictSelectedStep(part);
		}

		nCount.allCnt = listAllCount.Count;
		return nCount;
	}

	/// <summary>
	/// Flattens a submodel into its leaf parts. Each distinct step of the part's model is scanned,
	/// primitives that are not LDrawPart are skipped, nested user-level submodels are expanded
	/// recursively, and every other part is added as a leaf.
	/// </summary>
	private List<LDrawPart> newcountBrickInSubmodel(LDrawPart part)
	{	
		List<LDrawPart> listRet = new List<LDrawPart>();

		List<LDrawStep> listStep = new List<LDrawStep>();

		for (int i = 0; i < part.Model.Steps.Count; i++)
		{
			// Steps are de-duplicated so that a step listed twice in Steps is not counted twice.
			if (!listStep.Contains(part.Model.Steps[i]))
			{
				listStep.Add(part.Model.Steps[i]);
			}
		}

		foreach (var temp_step in listStep)
		{	
			foreach (var subPart in temp_step.SubPrimitives)
			{	
				if (subPart is LDrawPart)
				{
					LDrawPart temp_part = subPart as LDrawPart;
					if (temp_part.Model.IsUserLevelSubModel)
					{
						List<LDrawPart> listSubModelBricks = newcountBrickInSubmodel(temp_part);
						if (listSubModelBricks.Count > 0)
						{
							foreach (var part1 in listSubModelBricks)
							{
								listRet.Add(part1);
							}
						}
					}
					else
					{
						listRet.Add(temp_part);
					}
				}
			}
		}

		return listRet;
	}

	/// <summary>
	/// Appends the part to the list for its ParentStep, creating that list the first time the step
	/// is seen. The else branch adds to the stored list itself, so writing it back only reassigns
	/// the same list.
	/// </summary>
	private void createDictSelectedStep(LDrawPart part)
	{
		if (!dictSelectedStep.ContainsKey(part.ParentStep))
		{
			List<LDrawPart> tempPart = new List<LDrawPart>();
			tempPart.Add(part);
			dictSelectedStep.Add(part.ParentStep, tempPart);
		}
		else
		{
			List<LDrawPart> tempPart = new List<LDrawPart>();
			tempPart = dictSelectedStep[part.ParentStep];
			tempPart.Add(part);
			dictSelectedStep[part.ParentStep] = tempPart;
		}
	}

	private void destroyAllModelInfo()
	{
		if (transform.Find("ScrollView").Find("flowLayout").childCount > 0)
		{
			var temp_count = transform.Find("ScrollView").Find("flowLayout").childCount;

			// The count is taken before the loop, and DestroyImmediate removes each child at once,
			// so GetChild(0) reaches the next row on every pass.
			for (int i = 0; i < temp_count; i++)
			{
				DestroyImmediate(transform.Find("ScrollView").Find ("flowLayout").GetChild (0).gameObject);
			}
		}
	}

	/// <summary>
	/// Creates one row per submodel, labelled as name plus count, for example "sub.ldr (4)". Each
	/// row is anchored to the scroll view horizontally only: the top and bottom anchor targets are
	/// cleared, and the height is fixed at 20.
	/// </summary>
	private void instantiateModelInfoPrefab()
	{
		int heightOfItem = 20;

		Transform trsScrollView = transform.Find("ScrollView");
		for (int i = 0; i < subModelCnt; i++)
		{
			GameObject itemInfo = (GameObject)Instantiate(Resources.Load("UI Elements/BrickInfo/ModelInfoItem"));
			itemInfo.transform.SetParent(trsScrollView.Find("flowLayout"));
			itemInfo.transform.localScale = new Vector3(1, 1, 1);
			itemInfo.transform.localPosition = new Vector3(0, 0, 0);
			itemInfo.transform.Find("LabelForSubmodelName").GetComponent<UILabel>().text = listSubmodelName[i] + " (" + listBrickCntInsubModel[i] + ")";
			itemInfo.transform.GetComponent<UIWidget>().SetAnchor(transform.Find("ScrollView").gameObject, 0, -8, 0, 8);
			itemInfo.transform.GetComponent<UIWidget>().updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
			itemInfo.transform.GetComponent<UIWidget>().bottomAnchor.target = null;
			itemInfo.transform.GetComponent<UIWidget>().topAnchor.target = null;
			itemInfo.transform.GetComponent<UIWidget>().height = heightOfItem;
		}
		setActiveScrollBar(trsScrollView, subModelCnt, heightOfItem);
	}

	/// <summary>
	/// Leaves the scrollbar as it is when there is nothing to measure. Example: 6 rows of 20 make
	/// 120, so against a panel 100 high the bar is shown.
	/// </summary>
	void setActiveScrollBar(Transform trsScrollView, int itemCnt, int heightOfItem)
	{
		if (goScrollbar == null){ return;}
		if (trsScrollView == null) { return;}
		if (heightOfItem == 0 || itemCnt == 0){ return;}

		int heightOfList = heightOfItem * itemCnt;
		float heightOfPanel = trsScrollView.GetComponent<UIPanel>().height;

		if (heightOfList > heightOfPanel)
		{
			goScrollbar.SetActive(true);
		}
		else
		{
			goScrollbar.SetActive (false);
		}
	}
	private void OnClickCreateSubmodel ()
	{
		// dictSelectedStep is only non-empty after a refresh with more than one selected part.
		if (dictSelectedStep.Count > 0)
		{
			BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
		}
	}
}
