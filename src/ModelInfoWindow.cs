/*
 * Hosts a draggable, resizable window showing information about a loaded model, placed under an
 * overlay panel chosen by platform. Start finds the child parts, wires the close button, the
 * submodel dropdown and screen-size changes, then gives the loaded file's active model to the tab
 * bar. Choosing a dropdown entry finds the submodel whose FileName matches and refreshes the tab
 * bar. Two static helpers flatten a model into leaf parts and count them per item-and-colour key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelInfoWindow : MonoBehaviour
{
	private Transform titleTr = null;
	private Transform contentsTr = null;
	private Transform backgroundColorTr = null;

	private ModelInfo_Tabbar tabbar = null;
	private UIDragResize dragResize = null;

	private SBPopupListRoot chooseSubmodel_PopUpListRoot = null;

	public LDrawModel selectedModel = null;

	public static ModelInfoWindow Instantiate()
	{
		GameObject newObj = (GameObject)Instantiate(Resources.Load("ModelInfoWindow"));
		Transform panelForOverlay = null;

		// The macOS editor and player use PanelForOverlay, all other platforms use
		// PanelForOverlayDepth1; the chosen object must exist in the scene.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			panelForOverlay = GameObject.Find("PanelForOverlay").transform;
		else
			panelForOverlay = GameObject.Find("PanelForOverlayDepth1").transform;

		newObj.transform.SetParent(panelForOverlay);
		newObj.transform.localScale = Vector3.one;
		// initLayout reads this position to work out how far the window may grow.
		newObj.transform.localPosition = new Vector3(-350, 175);

		// Only the Title child acts as the drag handle, while contentRect is the whole window.
		UIDragObject dragObject = newObj.transform.Find("Title").GetComponent<UIDragObject>();

		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = newObj.GetComponent<UIWidget>();
		dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel>();

		return newObj.GetComponent<ModelInfoWindow>();
	}

	private void OnChangedModel(SBMenuItem menuItem)
	{
		Debug.Log("OnChangedModel in modelinfowindow.cs: " + menuItem.OriginalText);

		// If no submodel matches, selectedModel keeps its earlier value and the tab bar is
		// refreshed with that.
		foreach (LDrawModel part in BelleMex.Instance.LoadedFile.SubModels)
		{
			if (part.FileName.Equals(menuItem.OriginalText))
			{
				selectedModel = part;
				break;
			}
		}
		
		tabbar.updateContents(selectedModel);
	}

	/// <summary>
	/// Leaf parts go straight into the result, and user-level submodel references are queued and
	/// expanded one level at a time until none remain. Example: a model with brick A and submodel S
	/// holding B and C yields [A, B, C]. A submodel placed twice is expanded twice, so every
	/// instance is counted.
	/// </summary>
	public static System.Collections.Generic.List<LDrawPart> partsoutModel(LDrawModel model)
	{
		System.Collections.Generic.List<LDrawPart> resultlist = new System.Collections.Generic.List<LDrawPart>();
		System.Collections.Generic.List<LDrawPart> submodelList = new System.Collections.Generic.List<LDrawPart>();

		foreach (LDrawStep step in model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					LDrawPart part = primitive as LDrawPart;

					if (part.Model == null)
					{
						resultlist.Add(part);
						continue;
					}

					if (part.Model != null && part.Model.IsUserLevelSubModel)
					{
						submodelList.Add(part);
					}

					else
					{
						resultlist.Add(part);
					}
				}
			}
		}

		while (submodelList.Count > 0)
		{
			List<LDrawPart> partoutList = null;

			LDrawPart part = submodelList [0];
			// Taking from the front expands submodels in the order they were found.
			submodelList.Remove(part);
			partoutList = partout(part);
			if (partoutList == null)
				continue;
			foreach (LDrawPart child in partoutList)
			{
				// Nested children whose Model is null are kept as leaf parts.
				if (child.Model != null && child.Model.IsUserLevelSubModel)
				{
					submodelList.Add(child);
				}
				else
				{
					resultlist.Add(child);
				}
			}
		}

		return resultlist;
	}

	/// <summary>
	/// Returns the direct LDrawPart children from all steps of the part's model, one level only, or
	/// null when the part has no model.
	/// </summary>
	private static List<LDrawPart> partout(LDrawPart part)
	{
		if (part.Model == null)
		{
			return null;
		}

		System.Collections.Generic.List<LDrawPart> templist = new System.Collections.Generic.List<LDrawPart>();

		foreach (LDrawStep step in part.Model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					templist.Add(primitive as LDrawPart);
				}
			}
		}

		return templist;
	}

	/// <summary>
	/// Counts parts per item and PriviNex color. The first part seen for each key is the
	/// dictionary key that holds the count.
	/// </summary>
	public static Dictionary<LDrawPart, int> calculateQtyOfPart(System.Collections.Generic.List<LDrawPart> listParts)
	{
		Dictionary<LDrawPart, int> dic = new Dictionary<LDrawPart, int>();
		Dictionary<string, LDrawPart> tempdic = new Dictionary<string, LDrawPart>();

		foreach (LDrawPart part in listParts)
		{
			// Grouping uses the BL colour id, not the LDraw colour code.
			int blColorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);
			string uniqueStr = part.PartName;
			
			if (part.Model != null)
			{
				// The key prefers the model name when there is no original filename, then the
				// PriviNex item number, then the part name. A brick in color 5 becomes
				// "itemNo_5".
				if (string.IsNullOrEmpty(part.Model.OriginalFilename))
				{
					uniqueStr = part.Model.ModelName;
				}
				else if (!string.IsNullOrEmpty(part.Model.PartInfo.blItemNo))
				{
					uniqueStr = part.Model.PartInfo.blItemNo;
				}
			}
			
			// A part with no Model keeps its PartName as the start of the key.
			uniqueStr += "_" + blColorId;


			// Parts P1, P2 and P3 that share one key give {P1: 3}. P2 and P3 never appear in the
			// result.
			if (!tempdic.ContainsKey(uniqueStr))
			{
				tempdic.Add(uniqueStr, part);
				dic.Add(part, 1);
			}
			else
			{
				int cnt = dic[tempdic[uniqueStr]];

				dic[tempdic[uniqueStr]] = cnt + 1;
			}
		}

		return dic;
	}

	public void Close()
	{
		Destroy(gameObject);
	}

	private void initLayout()
	{
		// Anchors are refreshed before the size limits are set.
		contentsTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
		titleTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
		backgroundColorTr.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

		// The result is the space left to the right and bottom screen edges, with localPosition
		// taken as pixels from the centre. Screen.width 1920 at x = -350 gives 960 + 350 = 1310,
		// and Screen.height 1080 at y = 175 gives 540 + 175 = 715.
		int maxWidth = (int)(Screen.width / 2 - transform.localPosition.x);
		int maxHeight = (int)(Screen.height / 2 + transform.localPosition.y);

		dragResize.maxWidth = maxWidth;
		dragResize.maxHeight = maxHeight;
	}

	private void initEventHandler()
	{
		EventDelegate.Add(titleTr.Find("CloseButton").GetComponent<UIButton>().onClick, Close);
		chooseSubmodel_PopUpListRoot.onSelectMenuItem += OnChangedModel;
		// Removed again in OnDestroy, so a destroyed window gets no screen-size callbacks.
		Preferences.Instance.onScreenSizeChanged += initLayout;
	}

	void OnDestroy()
	{
		Preferences.Instance.onScreenSizeChanged -= initLayout;
	}

	private void getChildComponents()
	{
		titleTr = transform.Find("Title");
		backgroundColorTr = transform.Find("background");
		contentsTr = transform.Find("Contents");

		chooseSubmodel_PopUpListRoot = contentsTr.Find("Tabbar").Find("PanelForDropDown").Find("DropDownMenuForInfoFor").GetComponent<SBPopupListRoot>();
		tabbar = contentsTr.Find("Tabbar").GetComponent<ModelInfo_Tabbar>();
		dragResize = transform.Find("ResizeCorner").GetComponent<UIDragResize>();
	}

	// Use this for initialization
	void Start()
	{
		getChildComponents();
		initEventHandler();

		if (BelleMex.Instance.LoadedFile != null)
		{
			// Expects the loaded file to have an active model, whose FileName is shown in the
			// dropdown.
			selectedModel = BelleMex.Instance.LoadedFile.ActiveModel;

			chooseSubmodel_PopUpListRoot.GetComponent<DropDownList>().targetLabel.text = selectedModel.FileName;

			tabbar.updateContents(selectedModel);
		}
	}

	/// <summary>
	/// Handles UpdateAnchors messages broadcast down from a parent by recomputing the layout.
	/// </summary>
	private void UpdateAnchors()
	{
		initLayout();
	}
}
