/*
 * Builds the font size dropdown from a fixed list of 16 point sizes, 6 through 96. The current
 * value comes from the root's value label, replaced by the "Input" field's value when that field
 * exists. The matching row gets a white check icon. init also lifts the grandparent panel to depth
 * 13 and OnDestroy restores the saved depth. Start runs init before moving the popup under the
 * overlay panel.
 */
using System;
using UnityEngine;

public class Ins_FontSize_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    UIInput uiInput;

    string m_currentValue = null;
    int m_uiPanelOrigDepth;

    // Use this for initialization
    void Start ()
    {
        init();

        GameObject panel = GameObject.Find("PanelForOverlayDepth1");
        if (panel != null)
        {
            this.transform.SetParent(panel.transform);
        }
	} // end of Start()
	
	private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
        // The field is looked up beside the popup's parent, under the same grandparent that holds
        // the panel.
        Transform trsInput = transform.parent.parent.Find("Input");
        uiInput = trsInput != null ? trsInput.GetComponent<UIInput>() : null;
        SBPopupListRoot root = transform.parent.GetComponent<SBPopupListRoot>();
        if (root.valueLabel != null)
        {
            m_currentValue = root.valueLabel.text;
        }
        // uiInput is null when the "Input" child or its UIInput is absent; this check covers
        // both cases.
        if (uiInput != null)
        {
            // The typed text wins over the label, so a field holding "12" checks the "12" row
            // whatever the label shows.
            m_currentValue = uiInput.value;
        }
    } // end of getComponents()

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
        createMenuItems(popUpList.mWidth);

        // Saved before the override so OnDestroy can restore it.
        m_uiPanelOrigDepth = uiPanel.depth;
        uiPanel.depth = 13;
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        int[] arr = new int[] {6,7,8,9,10,11,12,14,18,24,30,36,48,60,72,96};
        for (int i = 0; i < arr.Length; i++)
        {
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
            SBMenuItem_Style8 menuItem = item.GetComponent<SBMenuItem_Style8>();

            string itemName = arr[i].ToString();
            menuItem.OriginalText = itemName;
            menuItem.mValue = itemName;
            menuItem.position = SBMenuItem.Position.LeftBottom;

            item.name = itemName;

            item.transform.Find("name").GetComponent<UILabel>().text = itemName;

            // This is plain string equality, so "12.0" or " 12" in the field match no row.
            if (itemName.Equals(m_currentValue))
            {
                menuItem.showIcon(true, "checkmark_white");
            }
            else
            {
                menuItem.showIcon(false, null);
            }

            item.GetComponent<UIWidget>().width = width;
            item.GetComponent<UIWidget>().depth = 250;
            popUpList.addMenuItem(item);
            // Reposition runs after each add to lay out the rows so far, and popUpList.init runs
            // once after the last row.
            flowLayout.Reposition();
        }

        popUpList.init();
    } // end of createMenuItems()

    void OnDestroy()
    {
        if (uiPanel != null)
        {
            uiPanel.depth = m_uiPanelOrigDepth;
        }
    } // end of OnDestroy()
} // end of class Ins_FontSize_PopUp
