/*
 * Builds the length unit dropdown with one row per Ins_StyleHelper.LengthUnitT value.
 * GetUnitString's text serves as label, value and object name, and the row matching the current
 * value gets its check icon. Rows come from the inspector prefab. Panel depth is left untouched,
 * and Start reparents the popup to the overlay panel after init.
 */
using System;
using UnityEngine;

public class Ins_LengthUnit_PopUp : MonoBehaviour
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
        SBPopupListRoot root = transform.parent.GetComponent<SBPopupListRoot>();
        // A missing root is tolerated here. m_currentValue then keeps whatever SetCurrentValue
        // stored.
        if (root != null && root.valueLabel != null)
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

    /// <summary>
    /// Only rows built afterwards see this value, and getComponents overwrites it whenever the root
    /// has a value label. It therefore matters only when called before Start and when there is no
    /// root label.
    /// </summary>
    public void SetCurrentValue(string strValue)
    {
        m_currentValue = strValue;
    }

    private void createMenuItems(int width)
    {
        GameObject item = null;
        var arr = Enum.GetValues(typeof(Ins_StyleHelper.LengthUnitT));
        foreach (var element in arr)
        {
            item = (GameObject)Instantiate(m_menuItemPrefab);

            // The prefab must carry Ins_FontFamily_MenuItem_Style, whose one-argument showIcon
            // toggles its "icon" child.
            Ins_FontFamily_MenuItem_Style menuItem = item.GetComponent<Ins_FontFamily_MenuItem_Style>();
            string itemValue = Ins_StyleHelper.LengthUnit.GetUnitString((Ins_StyleHelper.LengthUnitT)element);
            UILabel label = item.transform.Find("name").GetComponent<UILabel>();
            label.text = itemValue;
            menuItem.OriginalText = itemValue;
            menuItem.mValue = itemValue;

            item.name = itemValue;

            if (itemValue.Equals(m_currentValue))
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
} // end of class Ins_LengthUnit_PopUp
