/*
 * Shows a two-item popup that chooses between preset and custom image sizes. Custom is checkmarked
 * when RenderPref.Instance.IsCustomSize is set, and Preset otherwise. The background and border
 * are sized to the list width, and the grandparent UIPanel stays at depth 13 until OnDestroy sets
 * it to 11.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_ImageSizeTypePopup : MonoBehaviour 
{
	SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    private List<string> m_optionList = new List<string>();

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
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        m_optionList.Add("Preset");
        m_optionList.Add("Custom");

		createMenuItems(popUpList.mWidth);

        uiPanel.depth = 13;
    }

    private void createMenuItems(int width)
    {        
		// Index 1 is Custom and index 0 is Preset, in the order init added them.
		string currentValue = RenderPref.Instance.IsCustomSize ? m_optionList[1] : m_optionList[0];

		GameObject menuItemObject = null;
		
		foreach(var item in m_optionList){
			menuItemObject = (GameObject)Instantiate(Resources.Load ("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 access = menuItemObject.GetComponent<SBMenuItem_Style1>();
			
			string text = item;
            
			// The option text doubles as the item's object name and label, and it is also what the
			// checkmark test compares.
			access.OriginalText = text;
			
			menuItemObject.name = text;
			menuItemObject.transform.Find("name").GetComponent<UILabel>().text = text;
			
			if (item.Equals(currentValue))
			{
				access.showIcon(true, "checkmark_white");
			}else{
				access.showIcon(false, null);
			}
			access.showIndicator(false);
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
