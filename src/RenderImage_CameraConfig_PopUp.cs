/*
 * Builds a popup menu with one item for each camera render preset in RenderManager's camera config
 * dictionary, and checks the preset stored in RenderPref. If that value is null, the default
 * preset is checked instead. Start calls init, which caches child components, widens the
 * background and border to the popup's width and creates the items, then moves the popup under
 * PanelForOverlayDepth1 when that object exists. Every preset except the checked one and the
 * default gets a trash button. The trash button asks for confirmation, then removes that preset
 * and saves the presets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RenderImage_CameraConfig_PopUp : MonoBehaviour {
    /// <summary>
    /// These fields are filled by getComponents, so init has to call it before anything reads them.
    /// </summary>
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;

    UIPanel uiPanel;

    /// <summary>
    /// The prefab must have an Ins_MenuItem_Style component and a child named "name" with a
    /// UILabel.
    /// </summary>
    public GameObject m_menuItemPrefab;
    string m_currentValue;

    void Start()
    {
        this.init();

        GameObject panelForOverlay = GameObject.Find( "PanelForOverlayDepth1" );
        if( panelForOverlay != null ) {
            transform.SetParent( panelForOverlay.transform );
        }
    }

    void getComponents()
    {
        popUpList = this.GetComponent<SBPopUpList>();

        Transform scrollView = transform.Find( "Scroll View" );
        flowLayout = scrollView.Find( "FlowLayout" ).GetComponent< UIFlow >();

        trsBackGnd = transform.Find( "background" );
        trsBorder = transform.Find( "border" );

        m_currentValue = RenderPref.Instance.Eyesight_Camera_PresetName;

        // With no saved preset name, the default preset is treated as current, so the default's
        // item gets the check.
        if ( m_currentValue == null) {
            m_currentValue = RenderPref.Eyesight_DefaultPresetName;
        }
    }

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        createMenuItems( popUpList.mWidth );
    }

    void createMenuItems( int width )
    {
        GameObject qaulityMenuItem = null;

        var configs = RenderManager.Instance.m_RendererConfigDic_Camera;

        foreach (var config in configs ) {
            qaulityMenuItem = UnityEngine.Object.Instantiate(m_menuItemPrefab) as GameObject;
            Ins_MenuItem_Style menuItem = qaulityMenuItem.GetComponent<Ins_MenuItem_Style>();

            string value = config.Key;

            UILabel label = qaulityMenuItem.transform.Find( "name" ).GetComponent<UILabel>();
            label.text = value;

            menuItem.OriginalText = value;
            menuItem.mValue = value;
            qaulityMenuItem.name = value;

            // string.Equals is an ordinal, case-sensitive comparison, so "Night" does not match
            // "night".
            bool isCheck = value.Equals( m_currentValue );
            if (isCheck) {
                menuItem.showCheck( true );
            } else {
                menuItem.showCheck( false );
            }

            //change menu width to popUpList's.
            qaulityMenuItem.GetComponent<UIWidget>().width = width;
            //update depth
            menuItem.UpdateDepth(250);

            // The checked preset and the default preset get no sub-menu and so cannot be deleted
            // from this list.
            if (isCheck || value.Equals( RenderPref.Eyesight_DefaultPresetName) ) {
                menuItem.IsShowSubMenu = false;
            } else {
                menuItem.IsShowSubMenu = true;

                // menuItem is declared inside the loop, so each closure holds its own item and
                // deletes only that preset.
                EventDelegate.Add( menuItem.m_Button_Trash.onClick, () => {

                    YesNoWindow win = YesNoWindow.Instantiate(string.Empty, string.Empty, string.Empty, string.Empty, false, 1, 0);
                    win.YesText = "Delete";
                    win.NoText = "Cancel";
                    win.Title = "Delete Style";
                    win.Text = "Are you sure you want to delete \"" + menuItem.OriginalText + "\"" ;
                    win.onSubmit = (bool ret) => {
                        if (ret) {
                            RenderManager.Instance.m_RendererConfigDic_Camera.Remove(menuItem.mValue);
                            RenderManager.Instance.SavePresets();
                        }
                    };
                    
                     // The popup closes as soon as the confirmation window opens; the deletion
                     // runs later in onSubmit, only when Delete is chosen.
                     Destroy( gameObject );
                });
            }

            popUpList.addMenuItem( qaulityMenuItem );
            // Repositioning after each addition keeps the flow layout in step with the items added
            // so far.
            flowLayout.Reposition();
        }

        // popUpList.init runs only after every item has been added.
        popUpList.init();
    }

    private void OnDestroy() {
    }

}
