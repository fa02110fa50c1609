/*
 * Holds the state behind one submodel node of the step-list tree, or behind the root model when
 * built from an LDrawModel with no part. It builds one StepList_StepItemMeta per step of the
 * model, each holding its parts one level deeper, and keeps these in model order in a list and by
 * step in a dictionary. New nodes start locked and collapsed, and collapsingHistory records which
 * steps are expanded, with each one's own history, so that expansion survives a rebuild. Part and
 * model events only set IsNeedUpdateState or IsNeedApplyChanges. Later, UpdateState redraws the
 * bound row through UpdateAll, and ApplyChanges rebuilds the step list to match the model.
 */
using System.Collections.Generic;
using UnityEngine;

public class StepList_SubModelItemMeta : StepList_PartItemMeta
{
    public delegate void VoidDelegate();
    public delegate void SubModelItemDelegate(StepList_SubModelItemMeta submodelItemMeta);
    public VoidDelegate onChildCollapsingStateChanged;
    public SubModelItemDelegate onCollasingStateChanged;

    List<StepList_StepItemMeta> m_stepMetaList = new List<StepList_StepItemMeta>();
    public Dictionary<LDrawStep, StepList_StepItemMeta> m_stepToStepItemMap = new Dictionary<LDrawStep, StepList_StepItemMeta>();
    public Dictionary<LDrawPart, StepList_PartItemMeta> m_partToItemMap = new Dictionary<LDrawPart, StepList_PartItemMeta>();
    
    /// <summary>
    /// ExpandingSet holds the steps shown expanded, and nextInfoSet maps each of them to that
    /// step's own history. The two are updated together by OnHandleChildCollapsingStateChanged and
    /// read by AddStep.
    /// </summary>
    public CollapsingInfoSet collapsingHistory;

    LDrawModel m_Model;

    bool m_IsLock = true;
    bool m_isCollaped = true;
    
    public StepList_SubModelItemMeta()
    {
        MetaType = MetaTypeT.SubModelItem;
    }

    /// <summary>
    /// The title is the part name when there is no model, the model name for a user-level submodel,
    /// and the model description otherwise. Steps are numbered from 1 and laid out at this meta's
    /// depth.
    /// </summary>
    public StepList_SubModelItemMeta(LDrawPart part, int depth = 0, CollapsingInfoSet initialCollapsingInfoSet = null) : this()
    {        
        Part = part;
        Depth = depth;
        // Without a given history a fresh one is used, so every step starts collapsed.
        collapsingHistory = initialCollapsingInfoSet ?? new CollapsingInfoSet();

        if (part.Model == null)
        {
            Title = part.PartName;
        }
        else if (part.Model.IsUserLevelSubModel)
        {
            Title = part.Model.ModelName;
        }
        else
        {
            Title = part.Model.Description;
        }

        List<LDrawStep> stepList = part.Model != null ? part.Model.Steps : new List<LDrawStep>();
        for (int stepIndex = 0; stepIndex < stepList.Count; stepIndex++)
        {
            LDrawStep step = stepList[stepIndex];
            AddStep(step, stepIndex + 1, Depth);
        }
    }

    /// <summary>
    /// Root form: Part stays null, so Model returns the stored model and UpdateState has no row to
    /// redraw. The history is used as passed.
    /// </summary>
    public StepList_SubModelItemMeta(LDrawModel model, CollapsingInfoSet initialCollapsingInfoSet) : this()
    {
        Depth = 0;
        List<LDrawStep> stepList = model.Steps;
        Model = model;

        collapsingHistory = initialCollapsingInfoSet;

        for (int stepIndex = 0; stepIndex < stepList.Count; stepIndex++)
        {
            AddStep(stepList[stepIndex], stepIndex + 1, 0);
        }

        // Step changes in the root model are picked up later through IsNeedApplyChanges.
        EventDelegate.Add(model.onStepIndexModified, OnHandleStepIndexModified);
    }

    public List<StepList_StepItemMeta> StepMetaList
    {
        get { return m_stepMetaList; }
    }

    /// <summary>
    /// A part's model wins over the stored one, and m_Model is read only when Part is null.
    /// </summary>
    public LDrawModel Model
    {
        get
        {
            if (Part != null)
            {
                return Part.Model;
            }
            else
            {
                return m_Model;
            }
        }
        set { m_Model = value; }
    }

    /// <summary>
    /// A new value flags the row for redraw and notifies onCollasingStateChanged; setting an equal
    /// value does nothing.
    /// </summary>
    public bool IsCollapsed
    {
        get { return m_isCollaped; }
        set
        {
            if (m_isCollaped == value)
            {
                return;
            }

            m_isCollaped = value;
            IsNeedUpdateState = true;

            if (onCollasingStateChanged != null)
            {
                onCollasingStateChanged(this);
            }
        }
    }

    /// <summary>
    /// Hides the base Part. It subscribes to the part's hide, selection, color and rename events
    /// and, if the part has a model, to that model's meta-info and step-index events. A model
    /// flagged isNullModel turns on the warning icon.
    /// </summary>
    public new LDrawPart Part
    {
        get { return m_part; }
        set
        {
            m_part = value;
            m_part.onHideChanged += OnHandleStateChanged;

            m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;

            m_part.onColorChanged += OnHandleStateChanged;
            m_part.onModelRenamed += OnHandleModelNameChanged;

            if (m_part.Model != null)
            {
                EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Add(m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }

            OnHandleStateChanged();

            if (m_part.Model != null && m_part.Model.isNullModel)
            {
                m_isShowWarningIcon = true;
            }
        }
    }

    /// <summary>
    /// Locking clears the expansion history and collapses the node, so its steps start collapsed
    /// the next time they are built. Unlocking changes only the flag.
    /// </summary>
    public bool IsLock
    {
        get { return m_IsLock; }
        set
        {
            if (m_IsLock == value)
            {
                return;
            }

            m_IsLock = value;
            IsNeedUpdateState = true;

            if (m_IsLock && collapsingHistory != null)
            {
                collapsingHistory.clear();
                IsCollapsed = true;
            }
        }
    }

    /// <summary>
    /// After a rename the title is set from the model name, whichever rule chose it at
    /// construction.
    /// </summary>
    void OnHandleModelNameChanged(LDrawPart part)
    {
        Title = part.Model.ModelName;
        IsNeedUpdateState = true;
    }

    void OnHandleStateChanged(LDrawPart part)
    {
        IsNeedUpdateState = true;
    }    

    void OnModelRenamed(LDrawPart part)
    {
        Title = part.PartName;
    }

    /// <summary>
    /// Unsubscribes from the part and from its model.
    /// </summary>
    protected void OnDestroy()
    {
        if (Part != null)
        {
            Part.onHideChanged -= OnHandleStateChanged;            
            Part.onColorChanged -= OnHandleStateChanged;
            Part.onSelectionStateChanged -= OnHandleSelectionStateChanged;

            Part.onModelRenamed -= OnHandleModelNameChanged;

            Part.onModelModified -= OnHandleStateChanged;

            if (m_part.Model != null)
            {
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Remove(m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }
        }
    }

    void OnHandleChildCollapsingStateChangedWOParam()
    {
        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    /// <summary>
    /// Records a child step's change in the history. Collapsing removes the step from both sets,
    /// and expanding adds it and stores the step's own history, so nested expansion is restored
    /// when AddStep meets that step again. The change then bubbles up through
    /// onChildCollapsingStateChanged.
    /// </summary>
    void OnHandleChildCollapsingStateChanged(StepList_StepItemMeta stepItemMeta)
    {
        if (stepItemMeta.IsCollapsed)
        {
            collapsingHistory.ExpandingSet.Remove(stepItemMeta.Step);
            collapsingHistory.nextInfoSet.Remove(stepItemMeta.Step);
        }
        else
        {
            collapsingHistory.ExpandingSet.Add(stepItemMeta.Step);
            collapsingHistory.nextInfoSet[stepItemMeta.Step] = stepItemMeta.collapsingHistory;
        }

        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    /// <summary>
    /// Only flags the rebuild and lets ApplyChanges do the work, so several step changes before
    /// ApplyChanges runs lead to one rebuild.
    /// </summary>
    void OnHandleStepIndexModified()
    {
        IsNeedApplyChanges = true;
        if (onChildCollapsingStateChanged != null)
        {
            onChildCollapsingStateChanged();
        }
    }

    /// <summary>
    /// Rebuilds the step list to follow Model.Steps. Existing metas are reused by step and
    /// renumbered, missing ones are created, and metas for steps no longer in the model are
    /// unhooked and destroyed. For example, steps [S1, S2, S3] changed to [S4, S1, S3] keep the
    /// metas of S1 and S3 as Step 2 and Step 3, add S4 as Step 1, and drop S2.
    /// </summary>
    void ApplyStepIndexModified()
    {
        List<LDrawStep> sourceSteps = Model.Steps;
        StepList_StepItemMeta childMeta;
        List<StepList_StepItemMeta> resultList = new List<StepList_StepItemMeta>();

        for (int i = 0; i < sourceSteps.Count; i++)
        {
            if (!m_stepToStepItemMap.TryGetValue(sourceSteps[i], out childMeta))
            {
                // AddStep also appends to m_stepMetaList, but that list is replaced by resultList
                // at the end, so only resultList's order counts.
                childMeta = AddStep(sourceSteps[i], i + 1, Depth);
            }

            childMeta.Title = "Step " + (i + 1);
            resultList.Add(childMeta);
        }

        List<StepList_StepItemMeta> deleteList = new List<StepList_StepItemMeta>();
        // Deletions are gathered first because the dictionary cannot be changed while its keys are
        // being enumerated.
        foreach (LDrawStep step in m_stepToStepItemMap.Keys)
        {
            if (!sourceSteps.Contains(step))
            {
                deleteList.Add(m_stepToStepItemMap[step]);
            }
        }

        foreach (StepList_StepItemMeta stepItemMeta in deleteList)
        {
            m_stepToStepItemMap.Remove(stepItemMeta.Step);
            stepItemMeta.onCollasingStateChanged -= OnHandleChildCollapsingStateChanged;
            stepItemMeta.onChildCollapsingStateChanged -= OnHandleChildCollapsingStateChangedWOParam;
            stepItemMeta.OnDestroy();
        }

        m_stepMetaList = resultList;
    }

    /// <summary>
    /// Creates the meta for one step and restores its collapse state from the history. It hooks the
    /// meta to this node, stores it in both collections and adds each LDrawPart primitive one level
    /// deeper, skipping other primitives. Dictionary.Add throws if the step already has a meta.
    /// </summary>
    public StepList_StepItemMeta AddStep(LDrawStep step, int index = 0, int depth = 0)
    {
        CollapsingInfoSet colaspingInfoSet;
        bool isCollapsed = true;

        if (collapsingHistory.ExpandingSet.Contains(step))
        {
            isCollapsed = false;
            colaspingInfoSet = collapsingHistory.nextInfoSet[step];
        }
        else
        {
            colaspingInfoSet = new CollapsingInfoSet();
        }

        StepList_StepItemMeta stepItemMeta = new StepList_StepItemMeta(step, index, depth, colaspingInfoSet);
        // The state is set before the handlers are attached, so restoring it neither writes back
        // into the history nor bubbles up.
        stepItemMeta.IsCollapsed = isCollapsed;
        stepItemMeta.onChildCollapsingStateChanged += OnHandleChildCollapsingStateChangedWOParam;
        stepItemMeta.onCollasingStateChanged += OnHandleChildCollapsingStateChanged;
        stepItemMeta.ParentModelItemMeta = this;

        m_stepMetaList.Add(stepItemMeta);
        m_stepToStepItemMap.Add(step, stepItemMeta);
        
        List<LDrawPrimitive> bricks = step.SubPrimitives;
        for (int brickIndex = 0; brickIndex < bricks.Count; brickIndex++)
        {
            LDrawPrimitive comp = bricks[brickIndex];
            if (comp is LDrawPart)
            {
                stepItemMeta.AddPart(comp as LDrawPart, depth + 1);
            }            
        }

        return stepItemMeta;
    }

    /// <summary>
    /// The flag is cleared only once the row reports that it has redrawn; a row that has not
    /// started returns false, and the meta stays flagged. A root meta with no part has no row and
    /// clears the flag at once.
    /// </summary>
    public override void UpdateState()
    {        
        if (Part != null)
        {
            if (((StepList_SubModelItem)PartItem).UpdateAll())
            {
                IsNeedUpdateState = false;
            }
        }
        else
        {
            IsNeedUpdateState = false; // The step list item is done updating
        }
    }

    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;
        ApplyStepIndexModified();
    }
}
