/*
 * Wraps one Ins_TextItemData with selection and editing state and relays the data's change events
 * to listeners. The data's onDataChanged and onComponentDepthChanged are forwarded as onChanged
 * and onDepthChanged, and both also notify the parent page meta when the slot and page are set;
 * selection changes raise onSelectionStateChanged only. IsSelected and IsEditing stay consistent:
 * deselecting ends editing, and starting to edit selects. Destroy detaches from the data.
 */
using UnityEngine;

public class Ins_PageDesign_TextItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onSelectionStateChanged;

    public Ins_PageDesign_TextItemMeta()
    {
        // The field is set directly, so creating an empty meta fires no change notification.
        m_ItemData = new Ins_TextItemData();
        AddEventHandler();
    }

    public Ins_PageDesign_TextItemMeta(Ins_TextItemData data)
    {
        // Goes through the setter, which subscribes to the data and fires NotifyChanged; with null
        // the meta stays without data or subscriptions.
        ItemData = data;
    }

    public Ins_TextItemData ItemData {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Reassigning the same data is ignored, so its handlers are not attached twice.
            if (m_ItemData == value)
                return;

            if (m_ItemData != null)
            {
                RemoveEventHandler();
            }

            m_ItemData = value;
            NotifyChanged();

            if (m_ItemData != null)
            {
                AddEventHandler();
            }
        }
    }

    public long ContentsKey
    {
        // Always -1 for text items.
        get { return -1; }
    }

    public Ins_IContentItemData ContentsItemData
    {
        get { return m_ItemData; }
        // The cast throws for data that is not an Ins_TextItemData.
        set { ItemData = (Ins_TextItemData)value; }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public bool IsSelected { 
        get {
            return m_isSelected;
        }
        set {
            m_isSelected = value;

            // Deselecting also ends editing; the field is cleared directly, so no extra
            // notification fires.
            if (m_isSelected == false)
            {
                m_isEditing = false;
            }

            // Fires on every assignment, even when the value is unchanged.
            NotifyChangedSelectionState();
        } 
    }

    public bool IsEditing { 
        get {
            return m_isEditing;
        }
        set {
            m_isEditing = value;
            if(m_isEditing)
            {
                // Starting to edit selects the item, which fires onSelectionStateChanged; setting
                // false leaves the selection as it is.
                IsSelected = true;
            }
        } 
    }

    public string CurrentFontFamily
    {
        get
        {
            return m_currentFontFamily;
        }
        set
        {
            m_currentFontFamily = value;
        }
    }

    private bool m_isSelected = false;
    private bool m_isEditing = false;

    private Ins_TextItemData m_ItemData;
    private string m_currentFontFamily = string.Empty;
    private int selectionStart = 0;
    private int selectionEnd = 0;


    private void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
    }
    private void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
    }

    public void NotifyChanged()
    {
        if (onChanged != null)
            onChanged();

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
            onDepthChanged();

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null)
            onSelectionStateChanged();
    }

    /// <summary>
    /// Detaches from the data's events so they no longer reach this meta.
    /// </summary>
    public void Destroy()
    {
        if (m_ItemData != null)
        {
            RemoveEventHandler();
        }
    }
}
