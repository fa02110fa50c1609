/*
 * Builds a fixed two-entry popup menu, Delete All and Delete Completed, on the SBPopUpList
 * attached to the same object. On Start, init finds the scroll view's background, border and flow
 * layout and sets the background and border to the list's mWidth. It then creates one
 * MenuItem_Style1 instance per option with its label, size and depth, adds each to the popup list,
 * and runs the list's own init afterwards. Finally the scroll view's bottom anchor is set to fit
 * the entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderImage_QueueItem_DeletePopup : MonoBehaviour {

    #region VARIABLES
    private SBPopUpList popUpList;
    private UIFlow flowLayout;
    private Transform trsBackGnd;
    private Transform trsBorder;
    private List<string> optionList = new List<string>();
    #endregion

    #region METHODS

    private void Start()
    {
        init();
    }
    private void getComponents()
    {
        popUpList = this.transform.GetComponent<SBPopUpList>();

        Transform trsScrollView = this.transform.Find("Scroll View");
        // The flow layout is taken from the first child of the scroll view.
        flowLayout = trsScrollView.GetChild(0).GetComponent<UIFlow>();

        trsBackGnd = trsScrollView.Find("background");
        trsBorder = trsScrollView.Find("border");
    }
    public void init()
    {
        getComponents();

        optionList.Add("Delete All");
        optionList.Add("Delete Completed");

        // 各パーツのサイズをmWidthに設定
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItems(optionList, popUpList.mWidth);

        // ScrollViewの縦サイズ調整
        // メニューの数*34 がnormalなので、そこから退避させる
        Transform trsScrollView = this.transform.Find("Scroll View");
        // Two entries at 34 units each give the 68 used here.
        trsScrollView.GetComponent<UIPanel>().bottomAnchor.absolute = -68;
    }
    private void createMenuItems(List<string> optionList, int width)
    {
        GameObject menuItem = null;

        foreach (string option in optionList)
        {
            menuItem = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 sbMenuItem = menuItem.GetComponent<SBMenuItem_Style1>();
            sbMenuItem.OriginalText = option;
            sbMenuItem.showIcon(false, null);
            sbMenuItem.showIndicator(false);

            // 名前をセット
            menuItem.name = option;

            // 各パーツのテキストをカスタマイズ
            menuItem.transform.Find("name").GetComponent<UILabel>().text = option;

            // 各パーツのサイズをmWidthに設定
            menuItem.GetComponent<UIWidget>().width = width;

            menuItem.GetComponent<UIWidget>().height = 34;

            menuItem.GetComponent<UIWidget>().depth = 250;

            popUpList.addMenuItem(menuItem);
            // The layout is repositioned after each item is added, so every new item is placed
            // below the previous ones.
            flowLayout.Reposition();
        }
        popUpList.init();
    }

    private void OnDestroy()
    {
    }

    #endregion
}
