/*
 * Builds the font family dropdown from Ins_FontManager's family list. Each row's label is drawn in
 * its own family and first style, at the pixel size for 10 points. The row whose name equals the
 * current value label gets its check icon. Start runs init and then reparents to the overlay
 * panel. This popup leaves panel depth alone, so OnDestroy has nothing to restore.
 */
using System;
using UnityEngine;

public class Ins_FontFamily_PopUp : MonoBehaviour
{
    SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    string m_currentValue = null;

    public GameObject m_menuItemPrefab;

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
        Transform trs = transform.Find("Scroll View");
        flowLayout = trs.Find("FlowLayout").GetComponent<UIFlow>();
        trsBackGnd = transform.Find("background");
        trsBorder = transform.Find("border");
        // The parent must carry SBPopupListRoot. Its value label text, if any, becomes the value
        // each family name is compared against.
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
    } // end of init()

    private void createMenuItems(int width)
    {
        GameObject item = null;
        var list = Ins_FontManager.Instance.FontFamilyList;
        // Converted once outside the loop, since every row uses the same size.
        int size = Ins_FontManager.ConvertFontSizePointsToPixels(10);
        for (int i = 0; i < list.Count; i++)
        {
            string itemName = list[i];
            FontStyle fontStyle = Ins_FontManager.Instance.GetFirstFontStyle(itemName);
            // Rows come from the inspector-assigned prefab, which must carry
            // Ins_FontFamily_MenuItem_Style and a child named "name".
            item = (GameObject)Instantiate(m_menuItemPrefab);

            Ins_FontFamily_MenuItem_Style menuItem = item.GetComponent<Ins_FontFamily_MenuItem_Style>();
            UILabel label = item.transform.Find("name").GetComponent<UILabel>();
            Ins_FontManager.Instance.ChangeFontForLabel(label, itemName, fontStyle, size);
            label.text = itemName;
            label.fontStyle = fontStyle;
            menuItem.OriginalText = itemName;
            menuItem.mValue = itemName;

            item.name = itemName;

            // This is an exact, case-sensitive comparison. With no value label, m_currentValue
            // stays null and no row is checked.
            if (itemName.Equals(m_currentValue))
            {
                menuItem.showIcon(true);
            }
            else
            {
                menuItem.showIcon(false);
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
    } // end of OnDestroy()
} // end of class Ins_FontFamily_PopUp
