/*
 * Ties one LDrawStep to its step card and holds the card, a cached preview texture and a cached
 * part list. It passes the step's content and description changes on through its own delegates for
 * listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_StepItemMeta : StepList_ItemMeta
{
    private Ins_StepEditor_StepCardItem m_stepItem = null;
    private LDrawStep m_step;

    /// <summary>
    /// The base gets EmptyStep, then MetaType switches to StepItem; the title counts from index, so
    /// index 0 gives "Step 0".
    /// </summary>
    public Ins_StepEditor_StepItemMeta(LDrawStep step, int index = 0, int depth = 0) : base(MetaTypeT.EmptyStep)
    {
        this.MetaType = MetaTypeT.StepItem;
        this.Step = step;
        this.Depth = depth;
        this.Title = "Step " + index;
    }

    public Ins_StepEditor_SubModelItemMeta ParentModelItemMeta
    {
        get;
        set;
    }
    
    /// <summary>
    /// Step Contents Preview Image
    /// </summary>
    public Texture CachedTexture
    {
        get;
        set;
    }

    /// <summary>
    /// Step SubPrimitive(Part) List
    /// </summary>
    public List<LDrawPart> CachedPartListToShow
    {
        get;
        set;
    }

    public Ins_StepEditor_StepCardItem StepItem
    {
        get
        {
            return m_stepItem;
        }
        set
        {
            if (m_stepItem == value)
                return;

            m_stepItem = value;
        }
    }

    /// <summary>
    /// Moves the change handlers from the old step to the new one, so the meta only hears its
    /// current step; assigning the same step again still leaves one subscription.
    /// </summary>
    public LDrawStep Step
    {
        get
        {
            return m_step;
        }
        set
        {
            if (m_step != null)
            {
                m_step.onChangedSubPrimitive -= OnHandleStepContentsChanged;
                m_step.onChangedDesc -= OnHandleStepDescChanged;
            }

            m_step = value;
            if (m_step != null)
            {
                m_step.onChangedSubPrimitive += OnHandleStepContentsChanged;
                m_step.onChangedDesc += OnHandleStepDescChanged;
            }
        }
    }

    /// <summary>
    /// With a card, the update flag clears only when the card's UpdateAll returns true, otherwise
    /// it stays set; with no card it clears at once.
    /// </summary>
    public override void UpdateState()
    {
        if (this.StepItem != null)
        {
            if (this.StepItem.UpdateAll())
            {
                this.IsNeedUpdateState = false;
            }
        }
        else
        {
            this.IsNeedUpdateState = false;
        }
    }

    public override void ApplyChanges()
    {
        this.IsNeedApplyChanges = false;
    }

    /// <summary>
    /// The changed primitive is not passed on to listeners.
    /// </summary>
    void OnHandleStepContentsChanged(LDrawPrimitive primitive)
    {
        if (onStepContentsChanged != null)
        {
            onStepContentsChanged();
        }
    }

    void OnHandleStepDescChanged()
    {
        if (onStepDescChanged != null)
        {
            onStepDescChanged();
        }
    }

    public VoidDelegate onStepContentsChanged;
    public VoidDelegate onStepDescChanged;
}
