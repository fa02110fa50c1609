/*
 * Builds the ID style dropdown from Ins_BOMItemData.IdStyleT. Each row shows the member's
 * Description attribute text, while its value is the member name. The row whose description equals
 * the root's value label text gets a check icon. init lifts the grandparent panel to depth 13 and
 * OnDestroy restores the saved depth. Start reparents the popup to the overlay panel after init.
 */
using System;
using UnityEngine;

public class Ins_IdStyle_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;

    string m_currentValue = null;
    int m_uiPanelOrigDepth;

    // Use this for initialization
    void Start()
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
        SBPopupListRoot root = transform.parent.GetComponent<SBPopupListRoot>();
        if (root.valueLabel != null)
        {
            m_currentValue = root.valueLabel.text;
        }
    } // end of getComponents()

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
        createMenuItems(popUpList.mWidth);

        m_uiPanelOrigDepth = uiPanel.depth;
        uiPanel.depth = 13;
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        string[] arr = Enum.GetNames(typeof(Ins_BOMItemData.IdStyleT));
        for (int i = 0; i < arr.Length; i++)
        {
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
            SBMenuItem_Style8 menuItem = item.GetComponent<SBMenuItem_Style8>();

            Type type = typeof(Ins_BOMItemData.IdStyleT);
            // The member is looked up by a name that GetNames just returned, so memInfo[0] exists
            // for every row.
            var memInfo = type.GetMember(arr[i].ToString());
            var att = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            string desc = string.Empty;
            // A member without a DescriptionAttribute gets empty display text and an empty object
            // name.
            if (att.Length > 0)
            {
                desc = ((System.ComponentModel.DescriptionAttribute)att[0]).Description;
            }

            // The list reports mValue, the member name. The label, object name and current-value
            // match all use the description, so the value label must hold the description text for
            // a row to be checked.
            string itemName = desc;
            menuItem.OriginalText = itemName;
            menuItem.mValue = arr[i].ToString();

            item.name = itemName;

            item.transform.Find("name").GetComponent<UILabel>().text = itemName;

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
} // end of class Ins_IdStyle_PopUp
