/*
 * A collapsible group in the shortcut list: a prefab with a title, a flow layout holding the rows,
 * and a title click that toggles the collapse widget; TotalHeight is set by the code that fills
 * it.
 */
using UnityEngine;

public class KeyboardShortCutFamilyItem : MonoBehaviour
{
    public Transform m_FlowLayout;
    public UILabel m_Title;
    public UIEventListener m_TitleEventListener;
    public CollapsableWidget m_CollapsableWidget;
    public int TotalHeight { get; set; }

    //---------------------------------------------------------------------------------------------
    //-- Public Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    public static KeyboardShortCutFamilyItem Instance(string familyName)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutFamilyItem") as GameObject);
        KeyboardShortCutFamilyItem result = obj.GetComponent<KeyboardShortCutFamilyItem>();
        result.m_Title.text = familyName;
        return result;
    }
    /// <summary>
    /// Creates a row for the command and its key, and parents it under this group's flow layout at
    /// unit scale.
    /// </summary>
    public KeyboardShortcutItem AddItem(KeyboardShortcutItemT keyItem, string key)
    {
        KeyboardShortcutItem item = KeyboardShortcutItem.Instance(keyItem, key);
        item.transform.parent = m_FlowLayout;
        item.transform.localScale = Vector3.one;
        return item;
    }
    //---------------------------------------------------------------------------------------------
    //-- LifeCycle Funcs
    //-- 
    //---------------------------------------------------------------------------------------------
    void Start()
    {
        // Clicking the title toggles this group's collapse widget.
        m_TitleEventListener.onClick += m_CollapsableWidget.OnClickCollapseButton;        
    }

}
