using UnityEngine;
using System;

// Show the info of the selected brick. (for the case of multiple selection, show only the info of the first brick in the list SelectingBricks.)
public class BrickInfo_FlexibleElementSelectionView : MonoBehaviour
{
    private UILabel labelBrickInfo;

    String strBricksInfo = String.Empty;

    private void getComponents()
    {
        this.labelBrickInfo = base.transform.Find("BrickInfo").GetComponent<UILabel>();
    }

    private void initEventHandler()
    {
        // The text is refreshed when flexing starts and when it stops.
        FlexibleBrickManager.Instance.onActivate += this.changeInfo;
        FlexibleBrickManager.Instance.onDeactivate += this.changeInfo;
    }

    // Use this for initialization
    void Awake()
    {
        getComponents();
        initEventHandler();
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        FlexibleBrickManager.Instance.onActivate -= this.changeInfo;
        FlexibleBrickManager.Instance.onDeactivate -= this.changeInfo;
    }

    public void changeInfo()
    {
        LDrawPart brickUsedForEditSubmodel = SelectionManager.Instance.HeaderBrick;
        if (labelBrickInfo != null)
        {
            getInfo();
            labelBrickInfo.text = strBricksInfo;
        }
    }

    void getInfo()
    {
        // The label keeps its previous text unless exactly one part is selected.
        if (SelectionManager.Instance.SelectingList.Count != 1)
            return;

        this.strBricksInfo = "Flexing " + SelectionManager.Instance.SelectingList[0].Model.ModelName + ": " +
                             SelectionManager.Instance.SelectingList[0].Model.Description;

    }
}
