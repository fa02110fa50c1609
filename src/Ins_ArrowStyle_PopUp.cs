/*
 * Builds the arrow-style dropdown. Start runs init, which caches components from the popup and its
 * grandparent and sizes the background and border to the list width. init then creates one
 * icon-only row per arrow style and raises the grandparent panel to depth 13, keeping the old
 * depth. Start then moves the popup under the overlay panel if one exists, and OnDestroy puts the
 * saved depth back.
 */
using System;
using UnityEngine;

public class Ins_ArrowStyle_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    UISprite uiIcon;

    string m_currentValue = null;
    int m_uiPanelOrigDepth;

    // Use this for initialization
    void Start()
    {
        // init must run before the reparenting below, because getComponents reads
        // transform.parent.parent and would reach different objects after SetParent.
        init();

        GameObject panel = GameObject.Find("PanelForOverlayDepth1");
        if (panel != null)
        {
            this.transform.SetParent(panel.transform);
        }
    }

    private void getComponents()
    {
        popUpList = transform.GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
        uiIcon = transform.parent.parent.Find("Icon").GetComponent<UISprite>();
    } // end of getComponents()

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
        createMenuItems(popUpList.mWidth);

        // Saved before the next line overrides it, so OnDestroy can restore the panel's own depth.
        m_uiPanelOrigDepth = uiPanel.depth;
        uiPanel.depth = 13;
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        System.Array arr = Enum.GetValues(typeof(Ins_StyleHelper.ArrowStyleT));
        // Each integer 0 through 7 is cast to ArrowStyleT and None is skipped, so rows appear in
        // numeric order.
        for (int i = 0; i <= 7; i++)
        {
            Ins_StyleHelper.ArrowStyleT type = (Ins_StyleHelper.ArrowStyleT)i;
            if (type == Ins_StyleHelper.ArrowStyleT.None) continue;
            string itemName = type.ToString();
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
            SBMenuItem_Style8 menuItem = item.GetComponent<SBMenuItem_Style8>();

            menuItem.OriginalText = itemName;
            menuItem.mValue = itemName;
            menuItem.position = SBMenuItem.Position.LeftBottom;

            item.name = itemName;
            // The label is blanked so the row shows only the arrow icon, while OriginalText and
            // mValue still carry the enum name.
            item.transform.Find("name").GetComponent<UILabel>().text = string.Empty;
            var iconSprite = menuItem.Icon;
            // The icon's right edge is placed 22 units past its left anchor, and its top and
            // bottom sit 4 units inside the row.
            iconSprite.rightAnchor.absolute = iconSprite.leftAnchor.absolute + 22;
            iconSprite.bottomAnchor.absolute = -4;
            iconSprite.topAnchor.absolute = 4;
            var iconName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(type);
            menuItem.showIcon(true, iconName);

            iconSprite.transform.localRotation = Quaternion.Euler(0, 0, 180);

            item.GetComponent<UIWidget>().width = width;
            item.GetComponent<UIWidget>().depth = 250;
            popUpList.addMenuItem(item);
            flowLayout.Reposition();
        }

        popUpList.init();
    } // end of createMenuItems()

    void OnDestroy()
    {
        // Skips the restore when the panel is already destroyed or was never cached.
        if (uiPanel != null)
        {
            uiPanel.depth = m_uiPanelOrigDepth;
        }
    }
} // end of class Ins_ArrowStyle_PopUp
