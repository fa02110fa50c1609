/*
 * Holds the list data for one part row: the part, its step, a title, a warning flag and a depth.
 * Part events set IsNeedUpdateState, and UpdateState hands the redraw to the bound row. The flag
 * stays set while that row has not started, so a later call retries. OnDestroy removes the part
 * subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_StepEditor_PartItemMeta : StepList_ItemMeta
{
    protected LDrawPart m_part;
    protected LDrawStep m_step;

    protected bool m_isShowWarningIcon = false;

    private Ins_IStepEditor_PartItem m_partItem;

    public Ins_StepEditor_PartItemMeta()
        : base(MetaTypeT.EmptyStep)
    {
        // The base is built as EmptyStep, then MetaType is switched to PartItem.
        MetaType = MetaTypeT.PartItem;
    }

    public Ins_StepEditor_PartItemMeta(LDrawPart part, int depth = 0)
        : this()
    {
        Part = part;

        // Title rules: no model gives the part name with a warning; a null model gives name, ': '
        // and description with a warning, e.g. brick.dat and Unknown give brick.dat: Unknown;
        // otherwise the description alone.
        if (part.Model == null)
        {
            Title = part.PartName;
            IsShowWarningIcon = true;
        }
        else if (part.Model.isNullModel)
        {
            Title = part.PartName + ": " + part.Model.Description;
            IsShowWarningIcon = true;
        }
        else
        {
            Title = part.Model.Description;
        }

        Depth = depth;
    }

    public Ins_IStepEditor_PartItem PartItem
    {
        get
        {
            return m_partItem;
        }
        set
        {
            if (m_partItem == value)
            {
                return;
            }

            
            m_partItem = value;
        }
    }

    public Ins_StepEditor_StepItemMeta ParentStepItemMeta
    {
        get;
        set;
    }

    public Ins_StepEditor_StepCardItem ParentStepItem
    {
        get
        {
            if (ParentStepItemMeta == null)
            {
                return null;
            }

            return ParentStepItemMeta.StepItem;
        }

        set
        {
            // Ignored when no parent step meta is set.
            if(ParentStepItemMeta != null)
            {
                ParentStepItemMeta.StepItem = value;
            }
        }
    }

    public LDrawPart Part
    {
        get
        {
            return m_part;
        }

        set
        {
            m_part = value;

            m_part.onHideChanged += OnHandleStateChanged;
            m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
            m_part.onColorChanged += OnHandleStateChanged;

            if (m_part.Model != null)
            {
                EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
            }
            
            // Schedules a first refresh for the new part.
            OnHandleStateChanged();

            if (m_part.Model != null && m_part.Model.isNullModel)
            {
                m_isShowWarningIcon = true;
            }
        }
    }

    public LDrawStep Step
    {
        get
        {
            return m_step;
        }

        set
        {
            m_step = value;
        }
    }

    public bool IsShowWarningIcon
    {
        get
        {
            return m_isShowWarningIcon;
        }

        set
        {
            m_isShowWarningIcon = value;
        }
    }

    protected void OnHandleSelectionStateChanged(LDrawPart part)
    {
        IsNeedUpdateState = true;
    }

    protected void OnHandleStateChanged()
    {
        IsNeedUpdateState = true;
    }

    protected void OnHandleMetaInfoModified()
    {
        IsNeedUpdateState = true;
    }

    public void OnDestroy()
    {
        if (m_part != null)
        {
            m_part.onHideChanged -= OnHandleStateChanged;
            m_part.onColorChanged -= OnHandleStateChanged;
            m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;

            if (m_part.Model != null)
            {
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
            }
        }
    }

    public override void UpdateState()
    {
        // With no row bound, the flag is cleared because there is nothing to draw; a row that has
        // not started returns false, so the flag stays set.
        if (PartItem != null)
        {
            if (PartItem.UpdateAll())
            {
                IsNeedUpdateState = false;
            }
        }
        else
        {
            IsNeedUpdateState = false;
        }
    }
}
