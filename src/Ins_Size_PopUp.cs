/*
 * Builds a numeric dropdown for every integer from SizeStart through SizeEnd inclusive, both set
 * in the inspector. The current value is the root's label text, replaced by the grandparent's
 * "Input" field value, and the row with equal text gets a white check icon. init lifts the
 * grandparent panel to depth 13 and OnDestroy restores it. Start reparents the popup to the
 * overlay panel after init.
 */
using System;
using UnityEngine;

public class Ins_Size_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    UIInput uiInput;

    string m_currentValue = null;
    int m_uiPanelOrigDepth;
    public int SizeStart;
    public int SizeEnd;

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
        uiInput = transform.parent.parent.Find("Input").GetComponent<UIInput>();
        SBPopupListRoot root = transform.parent.GetComponent<SBPopupListRoot>();
        if (root.valueLabel != null)
        {
            m_currentValue = root.valueLabel.text;
        }
        if (uiInput != null)
        {
            // The typed value replaces the label text, so the field's exact text decides which row
            // is checked.
            m_currentValue = uiInput.value;
        }
    } // end of getComponents()

    public void init()
    {
        getComponents();

        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
        createMenuItems(popUpList.mWidth);

        // Saved before the override so OnDestroy can put it back.
        m_uiPanelOrigDepth = uiPanel.depth;
        uiPanel.depth = 13;
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;

        // The range is inclusive: SizeStart 8 and SizeEnd 12 give 12 - 8 + 1 = 5 rows, "8" to
        // "12". SizeEnd equal to SizeStart - 1 gives no rows. A smaller SizeEnd makes the length
        // negative, and the allocation throws.
        int[] arr = new int[SizeEnd - SizeStart + 1];
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = SizeStart + i;
        }
        
        for (int i = 0; i < arr.Length; i++)
        {
            // A Style8 row is loaded from Resources by path and instantiated once per number.
            item = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style8"));
            SBMenuItem_Style8 menuItem = item.GetComponent<SBMenuItem_Style8>();

            string itemName = arr[i].ToString();
            menuItem.OriginalText = itemName;
            menuItem.mValue = itemName;
            menuItem.position = SBMenuItem.Position.LeftBottom;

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
} // end of class Ins_Size_PopUp
