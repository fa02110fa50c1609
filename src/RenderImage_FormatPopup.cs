/*
 * Builds the image format popup from the options RenderPref gives for the current renderer and
 * checkmarks the entry whose text equals the stored format's description. While the popup exists,
 * the grandparent UIPanel has depth 13; OnDestroy sets it to 11.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_FormatPopup : MonoBehaviour {
	
	SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;

	private List<string> optionList = new List<string>();

	#region Functions
	
	// Use this for initialization
	void Start () {
		init();
	}

	private void getComponents()
	{
		popUpList = GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find ("background");
        trsBorder = transform.Find ("border");
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
    }
	public void init()
    {
		getComponents();

		RenderPref.RendererT renderer = RenderPref.Instance.RendererType;
		optionList = RenderPref.GetImageFormatOptionList(renderer, false);

		// The width is changed before the background, border and items are sized, so all of them
		// get 260.
		if (renderer == RenderPref.RendererT.EyesightAnim)
		{
			// Anim対応時にはサイズを調整する
			popUpList.mWidth = 260;
		}

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

		createMenuItems(optionList, popUpList.mWidth);

        uiPanel.depth = 13;
    }

    private void createMenuItems(List<string> optionList, int width)
    {
        // The stored format comes from the animation preferences when IsAnim is set and from the
        // still-image preference otherwise. It is compared as display text, not as an enum.
        RenderPref.ImageFormatT prefValue = RenderPref.Instance.IsAnim ? RenderPrefAnim.Instance.Anim_ImageFormat : RenderPref.Instance.ImageFormat;
        string currentValue = RenderPref.ImageFormatDesc(prefValue, RenderPref.Instance.RendererType);
        
        GameObject menuItemObject = null;
        foreach (string text in optionList)
        {
            menuItemObject = (GameObject)Instantiate(Resources.Load ("UI Elements/PopUpList/MenuItem_Style1"));
            var menuItem = menuItemObject.GetComponent<SBMenuItem_Style1>();
            
            menuItem.OriginalText = text;
            if (text.Equals(currentValue))
            {
                menuItem.showIcon(true, "checkmark_white");
            }else{
                menuItem.showIcon(false, null);
            }
            menuItem.showIndicator(false);

            menuItemObject.name = text;
            menuItemObject.transform.Find("name").GetComponent<UILabel>().text = text;

            menuItemObject.GetComponent<UIWidget>().width = width;
            menuItemObject.GetComponent<UIWidget>().depth = 250;

            popUpList.addMenuItem(menuItemObject);
            flowLayout.Reposition();         
        }
        popUpList.init();
    }



    void OnDestroy()
    {
        uiPanel.depth = 11;
    }

	#endregion
}
