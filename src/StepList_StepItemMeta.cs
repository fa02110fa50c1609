using System;
using System.Collections.Generic;

/// <summary>
/// Model for one step row. It mirrors the step's parts as part or sub-model metas and keeps the
/// parent model's part-to-item map in step with them.
/// </summary>
public class StepList_StepItemMeta : StepList_ItemMeta
{
    public delegate void StepItemMetaDelegate(StepList_StepItemMeta stemItemMeta);
    public delegate void VoidDelegate();
    public VoidDelegate onChildCollapsingStateChanged;
    public StepItemMetaDelegate onCollasingStateChanged;

    public CollapsingInfoSet collapsingHistory;
    public StepList_SubModelItemMeta ParentModelItemMeta { get; set; }

    private StepList_StepItem m_stepItem;
    private LDrawStep m_step;
    private List<StepList_PartItemMeta> m_subPartMetaList = new List<StepList_PartItemMeta>();
    private Dictionary<LDrawPart, StepList_PartItemMeta> m_partToItemMetaDic = new Dictionary<LDrawPart, StepList_PartItemMeta>();
    /// <summary>
    /// New steps start collapsed.
    /// </summary>
    private bool m_isCollapsed = true;

    HashSet<LDrawPart> invalidLdrawPartSet = new HashSet<LDrawPart>();

    /// <summary>
    /// The base type is first given EmptyStep and then replaced with StepItem. collapsingHistory is
    /// required by AddPart for sub-models and by child collapse events.
    /// </summary>
    public StepList_StepItemMeta(LDrawStep step, int index = 0, int depth = 0, CollapsingInfoSet initialInfo = null) : base(MetaTypeT.EmptyStep)
    {
        MetaType = MetaTypeT.StepItem;
        Step = step;
        Depth = depth;
        Title = "Step " + index;
        collapsingHistory = initialInfo;
    }
    
    public StepList_StepItem StepItem
    {
        get => m_stepItem;
        set
        {
            if (m_stepItem == value)
                return;

            m_stepItem = value;
        }
    }
    public List<StepList_PartItemMeta> SubItemMetaList => m_subPartMetaList;
    public bool IsCollapsed
    {
        get => m_isCollapsed;
        set
        {
            if (m_isCollapsed == value)
                return;

            m_isCollapsed = value;

            // Listeners are notified before the row is flagged for repaint.
            if(onCollasingStateChanged != null)
                onCollasingStateChanged(this);

            IsNeedUpdateState = true;
        }
    }

    // Initial Setting
    public LDrawStep Step
    {
        get => m_step;
        set
        {
            if (m_step != null)
            {
                m_step.onChangedSubPrimitive -= OnHandleSubPrimitiveChanged;
            }
            
            m_step = value;
            // The setter assumes a non-null step. Pending part invalidations belonged to the
            // previous step and are dropped.
            m_step.onChangedSubPrimitive += OnHandleSubPrimitiveChanged;
            invalidLdrawPartSet.Clear();
        }
    }

    // Handle collapsing signal from child model item
    void OnHandleChildCollapsingStateChanged(StepList_SubModelItemMeta subModelItemMeta)
    {
        // Collapsing a child forgets its saved expansion state. Expanding a child records the
        // child's own history so it can be rebuilt expanded next time.
        if(subModelItemMeta.IsCollapsed)
        {
            collapsingHistory.ExpandingSet.Remove(subModelItemMeta.Part);
            collapsingHistory.nextInfoSet.Remove(subModelItemMeta.Part);
        }
        else
        {
            collapsingHistory.ExpandingSet.Add(subModelItemMeta.Part);
            collapsingHistory.nextInfoSet[subModelItemMeta.Part] = subModelItemMeta.collapsingHistory;
        }

        if (onChildCollapsingStateChanged != null)
            onChildCollapsingStateChanged();
    }

    void OnHandleChildCollapsingStateChangedWOParam()
    {
        if (onChildCollapsingStateChanged != null)
            onChildCollapsingStateChanged();
    }

    // Binding with Step for refreshing state

    private bool IsInvalidAllPrimitive { get; set; }

    void OnHandleSubPrimitiveChanged(LDrawPrimitive primitive)
    {
        IsNeedApplyChanges = true;

        // A null primitive means the whole list changed: all part metas are rebuilt on the next
        // ApplyChanges. Otherwise only the named part is marked.
        if (primitive == null)
        {
            IsInvalidAllPrimitive = true;
        }
        else if (primitive is LDrawPart)
        {
            invalidLdrawPartSet.Add(primitive as LDrawPart);
        }

        if (onChildCollapsingStateChanged != null)
            onChildCollapsingStateChanged();
    }

    void ApplySubPrimitiveChanged()
    {
        StepList_PartItemMeta partItemMeta, mappedItemMeta;
        List<StepList_PartItemMeta> newPartItemMetaList = new List<StepList_PartItemMeta>();
        List<LDrawPrimitive> primitiveList = Step.SubPrimitives;

        // A full rebuild destroys every existing part meta and recreates one for each part, in the
        // step's order. A part moved to another step may be mapped to that step's meta already,
        // so the model's map loses only entries that are this step's.
        if (IsInvalidAllPrimitive)
        {
            foreach (var part_item in m_partToItemMetaDic)
            {
                if (ParentModelItemMeta.m_partToItemMap.TryGetValue(part_item.Key, out mappedItemMeta) && mappedItemMeta == part_item.Value)
                    ParentModelItemMeta.m_partToItemMap.Remove(part_item.Key);
                part_item.Value.OnDestroy();
            }
            m_partToItemMetaDic.Clear();

            IsInvalidAllPrimitive = false;

            for (int i = 0; i < primitiveList.Count; ++i)
            {
                if (primitiveList[i] is LDrawPart)
                {
                    LDrawPart part = primitiveList[i] as LDrawPart;

                    partItemMeta = AddPart(part, Depth + 1);
                    // Parts that are created again are taken off the invalid set, so the cleanup
                    // pass below does not destroy the new meta.
                    invalidLdrawPartSet.Remove(part);
                    newPartItemMetaList.Add(partItemMeta);
                }
            }
        }
        else
        {
            // In an incremental update, existing metas are reused and only unknown parts get new
            // ones; the order still follows the step's primitive list. Parts still in the step are
            // taken off the invalid set, so the cleanup pass below keeps their metas.
            for (int i = 0; i < primitiveList.Count; ++i)
            {
                if (primitiveList[i] is LDrawPart)
                {
                    LDrawPart part = primitiveList[i] as LDrawPart;

                    if (!m_partToItemMetaDic.TryGetValue(part, out partItemMeta))
                    {
                        partItemMeta = AddPart(part, Depth + 1);
                    }
                    invalidLdrawPartSet.Remove(part);
                    newPartItemMetaList.Add(partItemMeta);
                }
            }
        }

        StepList_PartItemMeta item;
        // What remains in the set are parts that were changed but not recreated, such as removed
        // parts. Their metas are dropped from both maps (the model's map only where it still holds
        // this step's meta, as above) and destroyed.
        foreach (LDrawPart part in invalidLdrawPartSet)
        {
            if (m_partToItemMetaDic.TryGetValue(part, out item))
            {
                if (ParentModelItemMeta.m_partToItemMap.TryGetValue(part, out mappedItemMeta) && mappedItemMeta == item)
                    ParentModelItemMeta.m_partToItemMap.Remove(part);
                m_partToItemMetaDic.Remove(part);
                item.OnDestroy();
            }
        }
        invalidLdrawPartSet.Clear();

        // AddPart also appends to the old list, so the list is replaced wholesale with the freshly
        // ordered one.
        m_subPartMetaList = newPartItemMetaList;
    }

    public StepList_PartItemMeta AddPart(LDrawPart part, int depth = 0)
    {
        StepList_PartItemMeta partItemMeta;

        // Plain parts, and parts whose model is not a user-level sub-model, get a leaf meta. Only
        // user sub-models get an expandable meta.
        if (part.Model == null || part.Model.IsUserLevelSubModel == false)
        {
            partItemMeta = new StepList_PartItemMeta(part, depth);
        }
        else
        {
            CollapsingInfoSet info;
            bool isCollapsing = true;

            // An expanded sub-model reuses its saved history, so nested expansion survives a
            // rebuild. This assumes ExpandingSet and nextInfoSet hold the same keys.
            if(collapsingHistory.ExpandingSet.Contains(part))
            {
                isCollapsing = false;
                 info = collapsingHistory.nextInfoSet[part];
            }
            else
            {
                info = new CollapsingInfoSet();
            }

            partItemMeta = new StepList_SubModelItemMeta(part, depth, info);
            (partItemMeta as StepList_SubModelItemMeta).IsCollapsed = isCollapsing;
            (partItemMeta as StepList_SubModelItemMeta).onCollasingStateChanged += OnHandleChildCollapsingStateChanged;
            (partItemMeta as StepList_SubModelItemMeta).onChildCollapsingStateChanged += OnHandleChildCollapsingStateChangedWOParam;
        }

        // Requires ParentModelItemMeta to be set; the part is also registered in the parent
        // model's map.
        partItemMeta.ParentStepItemMeta = this;

        m_partToItemMetaDic[part] = partItemMeta;
        m_subPartMetaList.Add(partItemMeta);

        ParentModelItemMeta.m_partToItemMap[part] = partItemMeta;

        return partItemMeta;
    }

    public void OnDestroy()
    {
        if (Step != null)
        {
            Step.onChangedSubPrimitive -= OnHandleSubPrimitiveChanged;
        }
    }

    // Update this item state when this item is selected or one of the parent item are selected/unselected
    public override void UpdateState()
    {
        if (StepItem != null)
        {
            // The dirty flag is cleared only once the row has really repainted. With no row bound,
            // there is nothing to paint.
            if (StepItem.UpdateAll() == true)
                IsNeedUpdateState = false;
        }
        else IsNeedUpdateState = false;
    }

    // Apply setting(selected or unselected) defined in this item to selectionManager
    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;

        // Apply changed Primitives
        ApplySubPrimitiveChanged();
    }
}
