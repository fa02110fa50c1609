/*
 * Wraps one page item meta as a list card, holding its selection flag, a cached texture and the
 * frame of its last change. Assigning PageItemMeta moves the subscriptions from the old item to
 * the new one and then raises onChanged. The item's lock, layout and child-state events are
 * forwarded as onChanged, and its selection event as onSelectionStateChanged. The list's static
 * onPrepareClearSelection deselects this card, and Destroy must be called to drop all of these
 * subscriptions when the card is discarded.
 */
using UnityEngine;

public class Ins_PageDesign_PageCardItemMeta {
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;
    public VoidDelegate onSelectionStateChanged;

    bool m_isSelected;
    public bool IsSelected {
        get {
            return m_isSelected;
        }
        set {
            // Assigning the current value raises no event, so repeated deselection during a clear
            // stays silent.
            if (m_isSelected == value) {
                return;
            }
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public Texture CachedTexture { get; set; }

    Ins_PageDesign_PageItemMeta m_ItemMeta;
    public Ins_PageDesign_PageItemMeta PageItemMeta {
        get {
            return m_ItemMeta;
        }
        set {
            // Returning early on the same item keeps the handlers from being added twice to it.
            if (m_ItemMeta == value) {
                return;
            }
            // The old item is unsubscribed first; otherwise its events would keep reaching this
            // card after the swap.
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
            NotifyChanged();
        }
    }

    public Ins_PageDesign_PageCardItemMeta() {
    }

    public Ins_PageDesign_PageCardItemMeta(Ins_PageDesign_PageItemMeta pageItemMeta) {
        PageItemMeta = pageItemMeta;
    }

    #region EventHandling
    private void AddEventHandler() {
        if (m_ItemMeta == null) {
            return;
        }
        m_ItemMeta.onLockChanged += HandleChanged;
        m_ItemMeta.onLayoutChanged += HandleChanged;
        m_ItemMeta.onChildStateChanged += HandleChanged;
        m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
        EventDelegate.Add(Ins_PageDesign_PageCardList.onPrepareClearSelection, HandlePrepareClearSelection);
    }

    private void RemoveEventHander() {
        if (m_ItemMeta == null) {
            return;
        }
        m_ItemMeta.onLockChanged -= HandleChanged;
        m_ItemMeta.onLayoutChanged -= HandleChanged;
        m_ItemMeta.onChildStateChanged -= HandleChanged;
        m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
        EventDelegate.Remove(Ins_PageDesign_PageCardList.onPrepareClearSelection, HandlePrepareClearSelection);
    }

    void HandlePrepareClearSelection() {
        IsSelected = false;
    }

    void HandleChanged() {
        NotifyChanged();
    }

    void HandleChangedSelectionState() {
        NotifyChangedSelectionState();
    }
    #endregion

    public int LastChangedTime { get; set; }

    public void NotifyChanged() {
        // Every change drops the cached texture so it has to be produced again, and it stamps
        // Time.frameCount into LastChangedTime.
        CachedTexture = null;
        LastChangedTime = Time.frameCount;
        if (onChanged != null) {
            onChanged();
        }
    }

    public void NotifyChangedSelectionState() {
        if (onSelectionStateChanged != null) {
            onSelectionStateChanged();
        }
    }

    public void Destroy()
    {
        RemoveEventHander();
    }
}
