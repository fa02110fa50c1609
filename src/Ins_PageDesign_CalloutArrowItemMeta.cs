/*
 * Holds one callout arrow's data for the page design view and relays its changes. NotifyChanged
 * forwards the data's onDataChanged to onChanged listeners and then to the parent callout meta's
 * NotifyStyleChanged. The ItemData setter moves that subscription when the data is swapped, and
 * Destroy removes it.
 */
using UnityEngine;

public class Ins_PageDesign_CalloutArrowItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta { get; set; }

    #region Change Notification

    public delegate void VoidDelegate();
    public VoidDelegate onChanged;
    #endregion

    #region ItemData
    private Ins_CalloutArrowItemData m_ItemData;
    #endregion

    #region Constructor
    public Ins_PageDesign_CalloutArrowItemMeta()
    {
        this.ItemData = new Ins_CalloutArrowItemData();
    }
    public Ins_PageDesign_CalloutArrowItemMeta(Ins_CalloutArrowItemData data)
    {
        this.ItemData = data;
    }
    #endregion

    #region Propertys
    public Ins_CalloutArrowItemData ItemData
    {
        get { return m_ItemData; }
        set
        {
            // The same instance returns without notifying. Otherwise the old data is unsubscribed,
            // listeners are told, and non-null new data is subscribed.
            if (m_ItemData == value)
            {
                return;
            }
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
    public Ins_IContentItemData ContentsItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // A value that is not arrow data makes the cast throw InvalidCastException, while null
            // is passed through.
            this.ItemData = (Ins_CalloutArrowItemData)value;
        }
    }
    #endregion

    #region Event
    private void AddEventHandler()
    {
        m_ItemData.onDataChanged += this.NotifyChanged;
    }
    private void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= this.NotifyChanged;
    }
    /// <summary>
    /// Listeners run before the parent callout meta is told, and either step is skipped when its
    /// target is null.
    /// </summary>
    public void NotifyChanged()
    {
        if (onChanged != null)
        {
            onChanged();
        }
        if (ParentCalloutMeta != null)
        {
            ParentCalloutMeta.NotifyStyleChanged();
        }
    }
    #endregion

    #region Destroy
    public void Destroy()
    {
        if (m_ItemData != null)
        {
            RemoveEventHandler();
        }
    }
    #endregion
}
