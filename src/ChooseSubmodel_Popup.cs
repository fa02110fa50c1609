/*
 * Fills a popup list with one menu item for each user-level submodel of the loaded file, and keeps
 * a map from each item's file name to its model so a chosen item can be turned back into an
 * LDrawModel. Start runs init, which finds the popup and its flow layout before building the
 * items. Nothing is built when no file is loaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChooseSubmodel_Popup : MonoBehaviour
{
	private SBPopUpList popUpList;
	private UIFlow flowLayout;

	/// <summary>
	/// Keyed by FileName. Dictionary.Add throws on a repeated key, so two user-level submodels with
	/// the same FileName, or a second init on this instance, would throw.
	/// </summary>
	private Dictionary<string, LDrawModel> dictModelsInPopup = new Dictionary<string, LDrawModel>();
	public Dictionary<string,LDrawModel> DictModelsInPopup
	{
		get
		{
			return dictModelsInPopup;
		}
	}

	void Start()
	{
		init();
	}

	void getComponents()
	{
		popUpList = transform.GetComponent<SBPopUpList>();
		flowLayout = transform.Find("Scroll View").Find("FlowLayout").GetComponent<UIFlow>();
	}

	public void init()
	{
		getComponents();

		if (BelleMex.Instance.LoadedFile == null)
		{
			return;
		}

		createMenuItemBylistModels(BelleMex.Instance.LoadedFile.SubModels, popUpList.mWidth);
	}

	private void createMenuItemBylistModels(List<LDrawModel> listModels, int width)
	{
		GameObject newElement = null;
		List<string> listModelName = new List<string>();

		foreach(LDrawModel model in listModels)
		{
			if (!model.IsUserLevelSubModel)
			{
				continue;
			}

			newElement = (GameObject)GameObject.Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style3"));
			SBMenuItem_Style3 item = newElement.GetComponent<SBMenuItem_Style3>();
			item.OriginalText = model.FileName;
			item.MainText = model.FileName;
			newElement.name = model.FileName;
			newElement.GetComponent<UIWidget>().width = width;
			newElement.GetComponent<UIWidget>().depth = 250;

			popUpList.addMenuItem(newElement);
			flowLayout.Reposition();

			dictModelsInPopup.Add(model.FileName, model);


			listModelName.Add(model.FileName);
		}

		popUpList.init();
	}
}
