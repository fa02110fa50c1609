/*
 * Builds the image display dropdown with one Style1 row per Ins_ImageDisplayT value. Each row is
 * labelled with the readable name from GetItemDisplayName, while its value is the enum member
 * name. getComponents saves the grandparent panel's depth before init sets it to 13, and OnDestroy
 * restores it. Start does not move this popup to the overlay panel.
 */
using System;
using UnityEngine;

public class Ins_ImageDisplay_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;

    string m_currentValue = null;
    int depth;

    // Use this for initialization
    void Start()
    {
        init();
    } // end of Start()

    private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
        // Captured here, before init changes the panel, so the field holds the panel's own depth.
        depth = uiPanel.depth;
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

        uiPanel.depth = 13; // lower the popup
    } // end of init()

    public static string GetItemDisplayName(Ins_ImageDisplayT type)
    {
        // Any value without a case below returns this same text, the one Fit gets.
        string name = "Fit to Page";

        switch (type)
        {
            case Ins_ImageDisplayT.Fit: name = "Fit to Page"; break;
            case Ins_ImageDisplayT.Fill: name = "Fill Page"; break;
            case Ins_ImageDisplayT.Stretch: name = "Stretch to Fill Page"; break;
            case Ins_ImageDisplayT.Center: name = "Center"; break;
            case Ins_ImageDisplayT.Tile: name = "Tile"; break;
        }

        return name;
    } // end of GetItemDisplayName()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        var types = Enum.GetValues(typeof(Ins_ImageDisplayT));
        foreach (var type in types)
        {
            Ins_ImageDisplayT tempType = (Ins_ImageDisplayT)type;
            // For Stretch, the value is "Stretch" while the label and object name read "Stretch to
            // Fill Page".
            string value = Enum.GetName(typeof(Ins_ImageDisplayT), type);
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
            SBMenuItem_Style1 menuItem = item.GetComponent<SBMenuItem_Style1>();

            UIButton button = menuItem.GetComponent<UIButton>();
            // for clicking area color
            button.defaultColor = new Color(33.0f/255, 35.0f / 255, 40.0f / 255);
            // Both colours divide 0–255 channel values by 255 to get Unity's 0–1 range; for
            // example, 63/255 is about 0.247.
            button.hover = new Color(63.0f / 255, 162.0f / 255, 247.0f / 255);

            string itemDispName = GetItemDisplayName(tempType);
            menuItem.OriginalText = itemDispName;
            item.name = itemDispName;
            menuItem.mValue = value;

            UILabel label = item.transform.Find("name").GetComponent<UILabel>();
            label.text = itemDispName;

            // The match uses the display text, so the value label must read "Fill Page", not
            // "Fill", to check that row.
            if (itemDispName.Equals(m_currentValue))
            {
                menuItem.showIcon(true, "checkmark_white");
            }
            else
            {
                menuItem.showIcon(false, null);
            }
            // The indicator is hidden on every row.
            menuItem.showIndicator(false);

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
            uiPanel.depth = depth;
        }
    } // end of OnDestroy()
} // end of class Ins_ImageDisplay_PopUp
