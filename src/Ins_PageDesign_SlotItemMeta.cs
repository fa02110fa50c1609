/*
 * Holds the editor-side state of one slot: a list of content metas mirrored from the slot's data,
 * a selection flag and the page meta above it. Data events from Ins_SlotItemData are relayed as
 * onChanged and onStepLayoutChanged. NotifyChanged first reconciles the meta list against the data
 * list, adding metas for new data and dropping those whose data is gone, then fires onChanged and
 * tells the parent page. Add and remove calls update the meta list, then the data through
 * BelleMexWrapper with an undo option.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Ins_PageDesign_SlotItemMeta
{
    public delegate void VoidDelegate();

    public VoidDelegate onChanged;
    public VoidDelegate onStepLayoutChanged;
    public VoidDelegate onSelectionStateChanged;

    private Ins_SlotItemData m_slotData;
    public Ins_SlotItemData SlotData {
        get {
            return m_slotData;
        }
        set {
            // Same value returns early; otherwise handlers move from the old data to the new one,
            // and null is allowed on either side.
            if (m_slotData == value) {
                return;
            }

            if (m_slotData != null) {
                RemoveEventHandler();
            }

            m_slotData = value;

            if (m_slotData != null) {
                AddEventHandler();
            }
        }
    }

    private Ins_PageDesign_ContentMetas m_contents;
    public Ins_PageDesign_ContentMetas Contents{
        get {
            // Created on first read with its parent set, so the getter never returns null.
            if (m_contents == null) {
                m_contents = new Ins_PageDesign_ContentMetas();
                m_contents.ParentSlotMeta = this;
            }

            return m_contents;
        }
        set {
            if (m_contents == value) {
                return;
            }

            // This setter does not set ParentSlotMeta; UpdateContents does that after assigning.
            m_contents = value;

            NotifyChanged();
        }
    }

    private bool m_IsSelected;
    public bool IsSelected {
        get {
            return m_IsSelected;
        }
        set {
            // Raises the event on every assignment, even when the value is unchanged.
            m_IsSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public bool IsForStep{
        get{
            if (Contents == null) {
                return false;
            }
            return Contents.IsForStep;
        }
        set{
            if (Contents != null) {
                Contents.IsForStep = value;
            }
        }
    }

    private Ins_PageDesign_PageItemMeta m_parentPageMeta;
    public Ins_PageDesign_PageItemMeta ParentPageMeta {
        get{
            return m_parentPageMeta;
        }
        set{
            m_parentPageMeta = value;
        }
    }

    public Ins_PageDesign_SlotItemMeta()
    {
    }

    public Ins_PageDesign_SlotItemMeta(Ins_SlotItemData slotData)
    {
        // SlotData is set first so its events are wired before the metas are built in list order.
        SlotData = slotData;

        for(int i = 0;i < slotData.ContentDataList.Count;i ++) {
            Contents.AddContent(slotData.ContentDataList[i]);
        }
    }

    /// <summary>
    /// This slot is built around a single step meta with no SlotData, so NotifyChanged would touch
    /// null data.
    /// </summary>
    public Ins_PageDesign_SlotItemMeta(Ins_PageDesign_StepItemMeta stepItemMeta)
        : this()
    {
        Contents.ContentsList.Add(stepItemMeta);
        stepItemMeta.ParentSlotMeta = this;
    }

    void AddEventHandler()
    {
        m_slotData.onDataChanged += NotifyChanged;

        m_slotData.onStepLayoutChanged += NotifyStepLayoutChanged;
    }

    void RemoveEventHandler()
    {
        m_slotData.onDataChanged -= NotifyChanged;

        m_slotData.onStepLayoutChanged -= NotifyStepLayoutChanged;
    }

    public void NotifyChanged()
    {
        // Remove deleted contents from meta
        Contents.ContentsList.RemoveAll( (obj) => !m_slotData.ContentDataList.Contains(obj.ContentsItemData) );

        // if contents added from Undo, these contents are added to slotmeta.
        List<Ins_IContentItemData> newcontent = new List<Ins_IContentItemData>(m_slotData.ContentDataList);

        // Update new contents to Meta
        foreach (Ins_IPageDesign_ContentItemMeta contentmeta in m_contents.ContentsList) {
            newcontent.Remove(contentmeta.ContentsItemData);
        }

        foreach (Ins_IContentItemData contentdata in newcontent) {
            Contents.AddContent(contentdata);
        }

        if (onChanged != null) {
            onChanged();
        }

        if (ParentPageMeta != null) {
            ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyStepLayoutChanged()
    {
        if (onStepLayoutChanged != null) {
            onStepLayoutChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null) {
            onSelectionStateChanged();
        }
    }

    public void UpdateContents(Ins_PageDesign_ContentMetas contents)
    {
        if (contents == Contents) {
            return;
        }

        // The Contents setter already calls NotifyChanged; the container and every meta are then
        // pointed at this slot before it is called again.
        Contents = contents;
        Contents.ParentSlotMeta = this;
        foreach (Ins_IPageDesign_ContentItemMeta meta in Contents.ContentsList) {
            meta.ParentSlotMeta = this;
        }

        NotifyChanged();
    }

    public void AddContent(Ins_IPageDesign_ContentItemMeta contentMeta)
    {
        Contents.AddContent(contentMeta);
        // This overload writes to SlotData directly, while the data overload goes through the
        // wrapper with undo.
        SlotData.AddContentData(contentMeta.ContentsItemData);
    }

    public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData, bool useUndo = true)
    {
        Ins_IPageDesign_ContentItemMeta meta = Contents.AddContent(contentData);

        BelleMexWrapper.Instance.Ins_PageDesign_AddContentItem(m_slotData, contentData, useUndo);

        return meta;
    }

    public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta, bool notifyChange = true, bool useUndo = true)
    {
        m_contents.RemoveContent(contentMeta);
        BelleMexWrapper.Instance.Ins_PageDesign_DeleteContentItem(m_slotData, contentMeta.ContentsItemData, notifyChange, useUndo);

        if (ParentPageMeta != null) {
            ParentPageMeta.NotifyChildStateChanged();
        }
    }

    /// <summary>
    /// Unsubscribes from the slot data and destroys each content meta; the slot data itself is left
    /// untouched.
    /// </summary>
    public void Destroy()
    {
        if (m_slotData != null) {
            this.RemoveEventHandler();
        }
        foreach (Ins_IPageDesign_ContentItemMeta meta in Contents.ContentsList) {
            meta.Destroy();
        }
    }

}
