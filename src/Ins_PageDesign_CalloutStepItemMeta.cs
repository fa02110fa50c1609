/// <summary>
/// Holds one callout step's data, its parent links and its step number, together with a cached
/// preview texture and a dirty flag. Assigning ItemData swaps the onDataChanged subscription and
/// calls NotifyChanged. NotifyChanged marks the preview dirty, fires onChanged, and asks the parent
/// callout meta to raise a style change. The dirty flag reads true whenever no preview is cached.
/// Storing a different texture clears the flag and fires onCachedStepPreviewChanged; storing the
/// same reference does nothing. The parameterless constructor starts from fresh data, and Destroy
/// drops the data subscription.
/// </summary>
public class Ins_PageDesign_CalloutStepItemMeta : Ins_IPageDesign_ContentItemMeta
{    
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;

    Ins_CalloutStepItemData m_ItemData;

    //-----------------------------------------
    public VoidDelegate onCachedStepPreviewChanged;
    UnityEngine.Texture m_CachedStepPreview;
    public UnityEngine.Texture CachedStepPreview
    {
        get
        {
            return m_CachedStepPreview;
        }
        set
        {
            if (value == m_CachedStepPreview)
                return;

            m_CachedStepPreview = value;

            IsCachedStepPreviewDirty = false;

            if (onCachedStepPreviewChanged != null)
            {
                onCachedStepPreviewChanged();
            }
        }
    }

    bool m_isCachedStepPreviewDirty = true;
    public bool IsCachedStepPreviewDirty
    {
        get
        {
            return CachedStepPreview == null || m_isCachedStepPreviewDirty;
        }
        set
        {
            m_isCachedStepPreviewDirty = value;
        }
    }
    //-----------------------------------------
    public Ins_PageDesign_CalloutStepItemMeta()
    {
        ItemData = new Ins_CalloutStepItemData();
    }
    public Ins_PageDesign_CalloutStepItemMeta(Ins_CalloutStepItemData data)
    {
        ItemData = data;
    }
    public Ins_CalloutStepItemData ItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            if (m_ItemData == value) return;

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
            ItemData = (Ins_CalloutStepItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta
    {
        get;
        set;
    }
    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta
    {
        get;
        set;
    }
    public int StepNumber
    {
        get;
        set;
    }
    //--------------------------------------------------

    void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
    }

    void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
    }

    public void NotifyChanged()
    {
        IsCachedStepPreviewDirty = true;

        if (onChanged != null)
        {
            onChanged();
        }

        if (ParentCalloutMeta != null)
        {
            ParentCalloutMeta.NotifyStyleChanged();
        }
    }

    public void Destroy()
    {
        if (m_ItemData != null)
        {
            RemoveEventHandler();
        }
    }
}
