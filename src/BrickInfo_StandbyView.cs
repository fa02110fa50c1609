/*
 * Idle info panel that shows the total part count of the active model and decides whether the
 * return-to-main and up-one-level buttons appear. Awake finds the children by name and wires both
 * buttons to the current MenuHandler's return handlers, which are skipped when no handler exists.
 */
using UnityEngine;

public class BrickInfo_StandbyView : MonoBehaviour
{

	private UILabel labelBricksInfo;
	private UIButton btnExitEditing;
	private UIButton btnReturnOneLevelUp;

	private string strBricksInfo = string.Empty;
	
	private void getComponents()
	{
		labelBricksInfo = transform.Find("Bricks Info").GetComponent<UILabel>();
		btnExitEditing = transform.Find("ReturnToMainModel").GetComponent<UIButton>();
		btnReturnOneLevelUp = transform.Find("ReturnOneLevelUp").GetComponent<UIButton>();
	}
	
	private void initEventHandler()
	{
		EventDelegate.Add(btnExitEditing.onClick, new EventDelegate.Callback(OnClickExitEditing));
		EventDelegate.Add(btnReturnOneLevelUp.onClick, new EventDelegate.Callback(OnClickReturnOneLevel));
	}
	
	void Awake()
	{
		getComponents();
		initEventHandler();
	}

	void OnClickExitEditing()
	{
		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.HandleReturnToMainModel(null);
		}
	}

	void OnClickReturnOneLevel ()
	{
		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.HandleReturnToUpperModel(null);
		}
	}

	public void changeInfo()
    {
        // With no loaded file, the label and buttons keep whatever state they had.
        if(BelleMex.Instance.LoadedFile == null)
        {
            return;
        }

        if( labelBricksInfo != null)
        {
			getInfo();
            labelBricksInfo.text = strBricksInfo;
        }

        // Return-to-main is shown while a submodel or assembly is being edited, or whenever the
        // active model is not the first entry of SubModels.
        if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly || BelleMex.Instance.LoadedFile.ActiveModel != BelleMex.Instance.LoadedFile.SubModels[0])
        {

            btnExitEditing.gameObject.SetActive(true);
            // Going up one level needs an editing part and either more than one entry in the
            // editing hierarchy or an assembly part being edited.
            if (SubModelEditingManager.Instance.EditingPart != null
                && (SubModelEditingManager.Instance.EditingPartHList.Count > 1 || AssemblyManager.Instance.EditingPart != null))
            {
                btnReturnOneLevelUp.gameObject.SetActive(true);
            }
            else
            {
                btnReturnOneLevelUp.gameObject.SetActive(false);
            }

        }
        else
        {
            btnExitEditing.gameObject.SetActive(false);
            btnReturnOneLevelUp.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Reports "no bricks" only when no file is loaded; a loaded but empty model shows 0 total
	/// parts instead.
	/// </summary>
	private bool isNobricksInScene()
	{
		if (BelleMex.Instance.LoadedFile != null) {
			return false;
		}
		return true;
	}
	
	private void getInfo()
	{
		if (isNobricksInScene ()) {
			strBricksInfo = "No part(s) are present.";
		} else {
			int partCnt = 0;

			// A null parts list is counted as zero parts.
			if(BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList != null)
			{
				partCnt = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;
			}

			// Exactly one part uses the singular wording.
			if (partCnt == 1) {
				strBricksInfo = partCnt.ToString() + " total part";
			} else {
				strBricksInfo = partCnt.ToString() + " total parts";
			}
		}
	}
}
