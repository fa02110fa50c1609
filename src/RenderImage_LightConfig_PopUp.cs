/*
 * Lists the saved light presets, one item from m_menuItemPrefab per key of
 * RenderManager.Instance.m_RendererConfigDic_Light. The preset stored in RenderPref is checked, or
 * the default preset when none is stored. Every other preset except the default gets a trash
 * button; after confirmation, Delete removes that key and saves the presets. Once built, the popup
 * moves under the overlay panel found by name, if present.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_LightConfig_PopUp : MonoBehaviour {
	
	SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    private string m_currentValue;

    public GameObject m_menuItemPrefab;

    #region Functions
	
	// Use this for initialization
	void Start () {
		init();

		GameObject currentPanel = GameObject.Find("PanelForOverlayDepth1");
		if (currentPanel != null)
		{
			transform.SetParent(currentPanel.transform);
		}
	}

	private void getComponents()
	{
		popUpList = GetComponent<SBPopUpList>();
        Transform scrollView = transform.Find("Scroll View");
        flowLayout = scrollView.Find("FlowLayout").GetComponent<UIFlow>();
        trsBackGnd = transform.Find ("background");
        trsBorder = transform.Find ("border");

        // A null stored name falls back to the default, so the default is checked when nothing has
        // been chosen.
        m_currentValue = RenderPref.Instance.Eyesight_Light_PresetName;
        if (m_currentValue == null)
        {
            m_currentValue = RenderPref.Eyesight_DefaultPresetName;
        }
    }
	public void init()
    {
		getComponents();
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;


		createMenuItems(popUpList.mWidth);
    }

    private void createMenuItems(int width)
    {        
        GameObject menuItemObject = null;
        var dic = RenderManager.Instance.m_RendererConfigDic_Light;      
        foreach (var pair in dic)
        {
			menuItemObject = (GameObject)Instantiate(m_menuItemPrefab);
			Ins_MenuItem_Style menuItem = menuItemObject.GetComponent<Ins_MenuItem_Style>();
            
            string text = pair.Key;

            UILabel nameLabel = menuItemObject.transform.Find("name").GetComponent<UILabel>();
            nameLabel.text = text;

            menuItem.OriginalText = text;
            menuItem.mValue = text;
            
			menuItemObject.name = text;


            bool is_resetItem = (text.Equals(m_currentValue));
            if (is_resetItem)
            {
                menuItem.showCheck(true);
            }
            else
            {
                menuItem.showCheck(false);
            }
            menuItemObject.GetComponent<UIWidget>().width = width;
            menuItem.UpdateDepth(250);

            // The checked preset and the default preset get no submenu, so they cannot be deleted
            // from here.
            if(is_resetItem || text.Equals(RenderPref.Eyesight_DefaultPresetName))
            {
                menuItem.IsShowSubMenu = false;
            }
            else
            {
                menuItem.IsShowSubMenu = true;
                // menuItem is declared inside the loop, so each handler captures its own item and
                // removes the key held in that item's mValue.
                EventDelegate.Add(menuItem.m_Button_Trash.onClick, () =>
                {
                    YesNoWindow yesNo = YesNoWindow.Instantiate(string.Empty, string.Empty, string.Empty, string.Empty, false, 1, 0);
                    yesNo.YesText = "Delete";
                    yesNo.NoText = "Cancel";
                    yesNo.Title = "Delete Style";
                    yesNo.Text = "Are you sure you want to delete \"" + menuItem.OriginalText + "\"";
                    
                    yesNo.onSubmit = (bool ret) => 
                    {
                        if (ret)
                        {
                            RenderManager.Instance.m_RendererConfigDic_Light.Remove(menuItem.mValue);
                            RenderManager.Instance.SavePresets();
                        }
                    };
                    // The popup is destroyed right after the dialog is set up, without waiting for
                    // the answer.
                    Destroy(gameObject);
                });
            }

			popUpList.addMenuItem(menuItemObject);			
			flowLayout.Reposition();
			
		}
		popUpList.init();
    }
		
	void OnDestroy()
	{
	}
	
	#endregion
}
