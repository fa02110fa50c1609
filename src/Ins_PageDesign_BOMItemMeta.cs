/*
 * Wraps one Ins_BOMItemData and relays its four change events through its own delegates, then asks
 * the owning page (reached through ParentSlotMeta) to refresh its child state. Assigning ItemData
 * detaches handlers from the old data, raises onChanged, and attaches handlers to the new data, so
 * one meta listens to at most one data object at a time. Destroy detaches the handlers.
 */
using UnityEngine;

public class Ins_PageDesign_BOMItemMeta : Ins_IPageDesign_ContentItemMeta {

    #region delegates

    public delegate void VoidDelegate();
    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onPartsListChanged;

    #endregion

    #region private members

    private Ins_BOMItemData m_ItemData;

    #endregion

    #region Constructors

    public Ins_PageDesign_BOMItemMeta() : base() {
        m_ItemData = new Ins_BOMItemData();
        AddEventHandler();
    }

    /// <summary>
    /// m_ItemData starts null here, so the ItemData setter does the subscribing; passing null
    /// matches the current value and returns early, so nothing is subscribed and no change is
    /// raised.
    /// </summary>
    public Ins_PageDesign_BOMItemMeta(Ins_BOMItemData data) {
        ItemData = data;
    }

    #endregion

    #region Properties

    public Ins_BOMItemData ItemData {
        get {
            return m_ItemData;
        }
        set {
            if (m_ItemData == value)
                return;

            if (m_ItemData != null) {
                RemoveEventHandler();
            }
            m_ItemData = value;
            // Raised before the new data is subscribed; during construction ParentSlotMeta is
            // still unset, so only local listeners can react.
            NotifyChanged();
            if (m_ItemData != null) {
                AddEventHandler();
            }
        }
    }

    public long ContentsKey {
        get {
            // Always -1, whatever data is held.
            return -1;
        }
    }

    public Ins_IContentItemData ContentsItemData {
        get {
            return m_ItemData;
        }
        set {
            // A value that is not an Ins_BOMItemData throws InvalidCastException; null casts and
            // clears the data.
            ItemData = (Ins_BOMItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta {
        get; set;
    }

    public bool IsSelected {
        get; set;
    }
    #endregion

    #region EVENT HANDLERS

    /// <summary>
    /// Adds the event handler.
    /// </summary>
    private void AddEventHandler() {
        if(m_ItemData == null)
            return;
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
        m_ItemData.onPartsListChanged += NotifyPartsListChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
    }

    /// <summary>
    /// Removes the event handler.
    /// </summary>
    private void RemoveEventHandler() {
        if(m_ItemData == null)
            return;
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
        m_ItemData.onPartsListChanged -= NotifyPartsListChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
    }

    #endregion

    #region Event Notifier

    /// <summary>
    /// Notifies the view item changed.
    /// </summary>
    public void NotifyDepthChanged() {
        // Local listeners run before the parent page is told.
        if (onDepthChanged != null)
            onDepthChanged();

        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChanged() {
        if (onChanged != null)
            onChanged();

        // Only ParentSlotMeta is tested here before ParentPageMeta is dereferenced.
        if(ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyStyleChanged() {
        if (onStyleChanged != null)
            onStyleChanged();
        if (ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyPartsListChanged() {
        if (onPartsListChanged != null)
            onPartsListChanged();
        if (ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }
    #endregion

    /// <summary>
    /// Only unsubscribes; ItemData still references the data afterwards.
    /// </summary>
    public void Destroy() {
        RemoveEventHandler();
    }

}
