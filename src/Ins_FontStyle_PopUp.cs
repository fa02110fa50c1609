/*
 * Builds a font style dropdown with one row per name in Unity's FontStyle enum, using that name as
 * the label, value and object name. The row whose name equals the root's value label gets a check
 * icon. The grandparent panel is lifted to depth 13 until OnDestroy restores it, and Start
 * reparents the popup to the overlay panel after init.
 */
using System;
using UnityEngine;

public class Ins_FontStyle_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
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
        // Requires SBPopupListRoot on the parent. Its label text is the value the rows are matched
        // against.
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

        // Saved first so OnDestroy can undo the change on the next line.
        m_uiPanelOrigDepth = uiPanel.depth;
        uiPanel.depth = 13; // lower the popup
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        // Rows follow the order GetNames returns. A label reading "Bold and Italic" matches
        // nothing, because the only name is "BoldAndItalic".
        string[] arr = Enum.GetNames(typeof(FontStyle));
        for (int i = 0; i < arr.Length; i++)
        {
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
            SBMenuItem_Style8 menuItem = item.GetComponent<SBMenuItem_Style8>();

            string itemName = arr[i];
            menuItem.OriginalText = itemName;
            menuItem.mValue = itemName;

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
} // end of class Ins_FontStyle_PopUp
