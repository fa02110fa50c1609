/*
 * Builds a popup list of custom styles from the preferences map of style id to folder name,
 * creating one menu item per entry. Start calls init, which gathers child components and the
 * current style name, sizes the background and border to popUpList.mWidth, and then creates the
 * items. Only then is the popup moved under the overlay panel, if that panel exists. The current
 * style is shown with a check. Any entry that is neither the current style nor the default style
 * gets a submenu whose trash button asks for confirmation before removing the style by id.
 */
using UnityEngine;

public class Ins_StyleList_PopUp : MonoBehaviour {

    private SBPopUpList popUpList;
    private UIFlow flowLayout;
    private Transform trsBackGnd;
    private Transform trsBorder;
    private UIPanel uiPanel;
    
    public GameObject m_menuItemPrefab;
    
    
    private string m_currentValue;
    
    // Use this for initialization
    void Start()
    {
        init();
        
        
        // attach to Ovelay Div1
        GameObject overlayDepth1 = GameObject.Find ("PanelForOverlayDepth1");
        // init has already run at this point, so getComponents read SBPopupListRoot from the
        // original parent. If the overlay panel is missing, the popup stays where it is.
        if(overlayDepth1 != null){
            transform.SetParent (overlayDepth1.transform);
        }

    }
    
    private void getComponents()
    {
        popUpList = GetComponent<SBPopUpList>();
        
        var trs = transform.Find("Scroll View");
        flowLayout = trs.Find("FlowLayout").GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        
        // get current value.
        SBPopupListRoot list = transform.parent.GetComponent<SBPopupListRoot>();
        // m_currentValue is set only when the root has a value label; otherwise it stays null and
        // no item gets a check. With no current instruction data, the default style name is used.
        if (list.valueLabel != null) {
            if (Ins_InsData.Current == null) {
                m_currentValue = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT;
            } else {
                m_currentValue = Ins_InsData.Current.StyleData.Name;
            }
        }
        
    }
    
    public void init()
    {
        getComponents ();
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItems(popUpList.mWidth);
    }
    
    
    private void createMenuItems(int width)
    {
        
        GameObject go = null;
        
        var styleFolders = Preferences.Instance.InstructionMakerPref.CustomStyleIdToName;
        
        foreach (var item in styleFolders) {
            go = GameObject.Instantiate(m_menuItemPrefab) as GameObject;
            var menuItem = go.GetComponent<Ins_MenuItem_Style>();
            
            string styleId = item.Key;
            string folderName = item.Value;
            
            
            // name.
            UILabel lblName = go.transform.Find("name").GetComponent<UILabel>();
            lblName.text = folderName;
            menuItem.OriginalText = folderName;
            menuItem.mValue = styleId;
            
            go.name = folderName;
            
            // check mark
            bool isCheck = folderName.Equals(m_currentValue);
            if (isCheck)
            {
                menuItem.showCheck(true);
            }
            else
            {
                menuItem.showCheck(false);
            }
            
            
            go.GetComponent<UIWidget>().width = width;
            menuItem.UpdateDepth(250);
            
            // Neither the current style nor the default style gets a submenu, so neither can be
            // deleted from this list.
            if (isCheck || folderName.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT)) {
                menuItem.IsShowSubMenu = false;
            }
            else{
                menuItem.IsShowSubMenu = true;
                // delete button
                EventDelegate.Add(menuItem.m_Button_Trash.onClick, delegate ()
                                  {
                    YesNoWindow window = YesNoWindow.Instantiate(string.Empty,
                                                                 string.Empty,
                                                                 string.Empty,
                                                                 string.Empty);
                    window.YesText = "Delete";
                    window.NoText = "Cancel";
                    window.Title = "Delete Style";
                    window.Text = "Are you sure you want to delete style \"" +  menuItem.OriginalText + "\"";
                    window.onSubmit = delegate(bool ret)
                    {
                        if (ret == true)
                        {
                            // Removal uses the style id in mValue, not the displayed name. A
                            // "Cancel" answer (ret false) does nothing.
                            Preferences.Instance.InstructionMakerPref.RemoveCustomStyle(menuItem.mValue);

                        }
                    };
                    
                });
            }

            // add menu item
            popUpList.addMenuItem(go);
            
            
            // The layout is repositioned after each item is added, and popUpList.init runs once
            // after all items exist.
            flowLayout.Reposition();
        }
        
        popUpList.init();
        
    }
    
    
    private void OnDestroy()
    {
    }
    
    
}
