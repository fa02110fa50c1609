/*
 * Wraps one callout's data for the page designer and builds one step meta and one arrow meta for
 * each entry in that data, each linked back to this meta. Once ItemData is set, it listens to the
 * data's change, style and depth events and to three static style events. Data and style changes
 * go to local listeners and then to ParentStepMeta. Depth changes go to the page meta reached
 * through ParentSlotMeta. Destroy detaches every subscription and destroys the child metas.
 */
using System.Collections.Generic;

/// <summary>
/// CallOut의 데이터와 런타임의 CallOut과의 인터페이스 역할을 담당.
/// 콜아웃 데이터는 Ins_CallOutItemData를 참고할것.
/// </summary>
public class Ins_PageDesign_CallOutItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onDepthChanged;
    
    Ins_CallOutItemData m_ItemData;
    List<Ins_PageDesign_CalloutStepItemMeta> m_calloutStepMetaList = new List<Ins_PageDesign_CalloutStepItemMeta>();
    List<Ins_PageDesign_CalloutArrowItemMeta> m_calloutArrowMetaList = new List<Ins_PageDesign_CalloutArrowItemMeta>();

    // Constructor //----------------------------------------
    public Ins_PageDesign_CallOutItemMeta(Ins_CallOutItemData data)
    {
        // The setter runs NotifyChanged here, but onChanged and ParentStepMeta are still unset, so
        // the only lasting effect is the event subscription.
        ItemData = data;

        // calloutStep
        foreach (var i in data.GetCalloutStepDataList())
        {
            Ins_PageDesign_CalloutStepItemMeta tmp = new Ins_PageDesign_CalloutStepItemMeta(i);
            // Children receive the current value of ParentSlotMeta. Assigning ParentSlotMeta on
            // this meta later does not update children that were already built.
            tmp.ParentSlotMeta = ParentSlotMeta;
            tmp.ParentCalloutMeta = this;   
            m_calloutStepMetaList.Add(tmp);
        }
        // calloutArrow
        foreach (var i in data.GetCalloutArrowDataList())
        {
            Ins_PageDesign_CalloutArrowItemMeta tmp = new Ins_PageDesign_CalloutArrowItemMeta(i);
            tmp.ParentSlotMeta = ParentSlotMeta;
            tmp.ParentCalloutMeta = this;
            m_calloutArrowMetaList.Add(tmp);
        }
    }
    //------------------------------------------------------

    public Ins_CallOutItemData ItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Re-assigning the same reference returns early, so the handlers are not subscribed
            // twice.
            if (m_ItemData == value) return;

            if (m_ItemData != null)
            {
                // Detaching from the old data before the swap means the old data's events no
                // longer reach this meta.
                RemoveEventHandler();
            }

            m_ItemData = value;

            // Runs even when the new value is null, and runs before the new data's handlers are
            // attached.
            NotifyChanged();

            if (m_ItemData != null)
            {
                AddEventHandler();
            }
        }
    }
    public long ContentsKey
    {
        get
        {
            // A callout meta reports a fixed key of -1.
            return -1;
        }
    }

    /// <summary>
    /// Model ItemData
    /// </summary>
    public Ins_IContentItemData ContentsItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // The cast throws InvalidCastException for any other Ins_IContentItemData type. A null
            // value passes through and clears ItemData.
            ItemData = (Ins_CallOutItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta
    {
        get;
        set;
    }

    public Ins_PageDesign_StepItemMeta ParentStepMeta
    {
        get;
        set;
    }

    public List<Ins_PageDesign_CalloutStepItemMeta> CalloutStepMetaList
    {
        get
        {
            return m_calloutStepMetaList;
        }
    }
    public List<Ins_PageDesign_CalloutArrowItemMeta> CalloutArrowMetaList
    {
        get
        {
            return m_calloutArrowMetaList;
        }
    }

    //--------------------------------------------------
    void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;

        // The three static style events all route to NotifyStyleChanged, so any global, callout or
        // callout-style change triggers a style refresh.
        EventDelegate.Add(Ins_StyleData.onChanged, NotifyStyleChanged);
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, NotifyStyleChanged);
        EventDelegate.Add(Ins_StyleData.onChangedCallout, NotifyStyleChanged);
    }

    void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;

        // Mirrors AddEventHandler exactly, so the static events stop calling into this meta once
        // its data is replaced or it is destroyed.
        EventDelegate.Remove(Ins_StyleData.onChanged, NotifyStyleChanged);
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, NotifyStyleChanged);
        EventDelegate.Remove(Ins_StyleData.onChangedCallout, NotifyStyleChanged);
    }

    public void NotifyChanged()
    {
        if (onChanged != null)
        {
            onChanged();
        }

        // Local listeners are notified first. The parent step meta then refreshes all of its
        // callouts.
        if (ParentStepMeta != null)
        {
            ParentStepMeta.NotifyChangedCalloutAll();
        }
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
        {
            onStyleChanged();
        }

        if (ParentStepMeta != null)
        {
            ParentStepMeta.NotifyChangedCalloutStyle();
        }
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
        {
            onDepthChanged();
        }

        // Depth changes skip the step meta and go straight to the page through the slot. Both
        // links must be set for the page to hear about it.
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void Destroy()
    {
        if (m_ItemData != null)
        {
            RemoveEventHandler();
        }

        // The child metas are destroyed here, but the lists still hold them afterwards.
        foreach (var i in m_calloutStepMetaList)
        {
            i.Destroy();
        }

        foreach (var i in m_calloutArrowMetaList)
        {
            i.Destroy();
        }
    }
}
