/*
 * Camera-config menu item with a check mark, an optional submenu holding a trash button, and depth
 * control. IsShowSubMenu must be set before init, because init uses it to show or hide the submenu
 * and to wire hover handlers. init also captures the label text, flags hasChild when a sub-popup
 * prefab name or subitems exist, and otherwise adds "..." for dialog items. enable and disable
 * recolour all child labels and toggle the box collider.
 */
using UnityEngine;

public class RenderImage_MenuItem_CameraConfig : SBMenuItem
{
    
    public UIButton m_Button;
    public UIWidget m_Widget_SubMenu;
    public SBButton m_Button_Trash;
    
    private bool m_IsShowSubMenu;
    
    public bool IsShowSubMenu{
        get { return m_IsShowSubMenu;}
        set { m_IsShowSubMenu = value;}
    }
    
    
    public void showCheck(bool flag)
    {
        // Expects a child named "check".
        if (flag)
            transform.Find("check").gameObject.SetActive(true);
        else
            transform.Find("check").gameObject.SetActive(false);
    }
    
    public void showShortCutKey(bool flag)
    {
    }
    
    public override void enable()
    {
        UILabel[] lbls = GetComponentsInChildren<UILabel>();
        
        foreach (UILabel lbl in lbls)
        {
            lbl.color = Color.white;
        }
        GetComponent<BoxCollider>().enabled = true;
    }
    
    public override void disable()
    {
        UILabel[] lbls = GetComponentsInChildren<UILabel>();
        
        foreach (UILabel lbl in lbls)
        {
            lbl.color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    }
    
    public void setShortCutkey(string key)
    {
    }
    
    public override void init()
    {
        UILabel lblName = transform.Find("name").GetComponent<UILabel>();
        
        // The first label text is kept, so calling init again still writes originalText + "..."
        // instead of adding another suffix.
        if (originalText == null)
        {
            originalText = lblName.text;
        }
        if ((subPopUpListPreFabName != string.Empty) ||
            (subItems.Count != 0))
        {
            hasChild = true;

        }
        else if (isOpenDialog)
        {
            lblName = transform.Find("name").GetComponent<UILabel>();
            lblName.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
        }
        // Applied after the label change, so disabled items are greyed as well.
        if (isDisable)
            disable();
        
        // show/hide submenu
        m_Widget_SubMenu.gameObject.SetActive(IsShowSubMenu);

        
        // hover: change background
        if (IsShowSubMenu) {
            UIEventListener[] pickers = m_Widget_SubMenu.GetComponentsInChildren<UIEventListener>();
            foreach (var p in pickers) {
                // Replaces any earlier onHover: the button background turns white while hovered
                // and clear otherwise.
                p.onHover = delegate (GameObject go, bool state) {
                    m_Button.defaultColor = state ? Color.white : Color.clear;
                };
            }
        }
    }
    
    public void UpdateDepth(int baseDepth)
    {
        
        // MenuItem
        GetComponent<UIWidget> ().depth = baseDepth;
        
        // Example: a baseDepth of 250 gives the item depth 250 and each direct submenu child 251.
        // Deeper descendants and children without a UIWidget are left unchanged.
        int childBase = baseDepth + 1;
        for (int i = 0; i < m_Widget_SubMenu.transform.childCount; ++i) {
            UIWidget widget = m_Widget_SubMenu.transform.GetChild (i).GetComponent<UIWidget> ();
            if (widget != null) {
                widget.depth = childBase;
            }
        }
    }
}
