/*
 * A menu row with an optional sub-menu strip. Like the font family row, it recolours labels,
 * toggles the collider and adds "..." to dialog items. init also shows or hides m_Widget_SubMenu
 * according to IsShowSubMenu. When the strip is shown, the row's button stays highlighted while
 * any sub-menu button is hovered. UpdateDepth stacks the strip's direct child widgets one step
 * above the row.
 */
using UnityEngine;

public class Ins_MenuItem_Style : SBMenuItem
{
    public UIButton m_Button;
    public UIWidget m_Widget_SubMenu;
    public SBButton m_Button_Trash;
    bool m_IsShowSubMenu;
    /// <summary>
    /// Read only in init, so it must be set before init runs to take effect.
    /// </summary>
    public bool IsShowSubMenu
    {
        get { return m_IsShowSubMenu; }
        set { m_IsShowSubMenu = value; }
    }
    
    #region override
    public void showCheck(bool flag)
    {
        if (flag)
            transform.Find("check").gameObject.SetActive(true);
        else
            transform.Find("check").gameObject.SetActive(false);
    } // end of showCheck()

    public void showShortCutKey(bool flag)
    {
    } // end of showShortCutKey()

    public override void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].color = Color.white;
        }
        GetComponent<BoxCollider>().enabled = true;
    } // end of enable()

    public override void disable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    } // end of disable()

    public void setShortCutkey(string key)
    {
    } // end of setShortCutkey()

    public override void init()
    {
        UILabel title = transform.Find("name").GetComponent<UILabel>();
        if (originalText == null)
        {
            originalText = title.text;
        }

        if (subPopUpListPreFabName != string.Empty || subItems.Count != 0)
        {
            hasChild = true;
        }
        else if (isOpenDialog)
        {
            title = transform.Find("name").GetComponent<UILabel>();
            title.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
        }

        if (isDisable == true)
        {
            disable();
        }

        // The strip is activated before the lookup below, because GetComponentsInChildren skips
        // inactive objects by default.
        m_Widget_SubMenu.gameObject.SetActive(IsShowSubMenu);
        if (IsShowSubMenu)
        {
            var btns = m_Widget_SubMenu.GetComponentsInChildren<UIEventListener>();
            foreach (var btn in btns)
            {
                // Assigning with = replaces any onHover handler already on the listener. On hover,
                // the button's default colour becomes its hover colour, and on leave it becomes
                // transparent.
                btn.onHover = (go, state) =>
                {
                    m_Button.defaultColor = state ? m_Button.hover : Color.clear;
                };
            }
        }

    } // end of init()

    public void UpdateDepth(int baseDepth)
    {
        GetComponent<UIWidget>().depth = baseDepth;
        // Every direct child gets the same depth: baseDepth 250 puts the row at 250 and each child
        // widget at 251. Grandchildren are left unchanged.
        int curDepth = baseDepth + 1;
        for (int i = 0; i < m_Widget_SubMenu.transform.childCount; i++)
        {
            UIWidget widget = m_Widget_SubMenu.transform.GetChild(i).GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.depth = curDepth;
            }
        }
    }

    #endregion
} // end of class Ins_MenuItem_Style
