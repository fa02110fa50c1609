/*
 * List entry for a submodel, built either from a part that references a model or from a model
 * directly. When a part is present, the title and Model come from it. OnDestroy detaches handlers
 * from the part and, if it references one, from its model's events.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_SubModelItemMeta : Ins_StepEditor_PartItemMeta
{
    public delegate void SubModelItemDelegate(Ins_StepEditor_SubModelItemMeta submodelItemMeta);

    private LDrawModel m_Model = null;

    public Ins_StepEditor_SubModelItemMeta()
    {
        this.MetaType = MetaTypeT.SubModelItem;
    }

    /// <summary>
    /// Title by case: with no model it uses the part name, for a user-level submodel the model
    /// name, and for any other model its description.
    /// </summary>
    public Ins_StepEditor_SubModelItemMeta(LDrawPart part, int depth = 0) : this()
    {
        this.Part = part;
        this.Depth = depth;

        if (part.Model == null)
        {
            this.Title = part.PartName;
        }
        else if (part.Model.IsUserLevelSubModel)
        {
            this.Title = part.Model.ModelName;
        }
        else
        {
            this.Title = part.Model.Description;
        }

    }

    public Ins_StepEditor_SubModelItemMeta(LDrawModel model) : this()
    {
        this.Depth = 0;
        this.Model = model;
        this.Title = model.ModelName;
    }

    /// <summary>
    /// The part's model takes precedence, so a model set here is only returned while Part is null.
    /// </summary>
    public LDrawModel Model
    {
        get
        {
            if (this.Part != null)
            {
                return this.Part.Model;
            }
            return m_Model;
        }
        set
        {
            this.m_Model = value;
        }
    }

    /// <summary>
    /// A rename retitles the entry from the model's name and flags a state update.
    /// </summary>
    void OnHandleModelNameChanged(LDrawPart part)
    {
        this.Title = part.Model.ModelName;
        IsNeedUpdateState = true;
    }

    void OnHandleStateChanged(LDrawPart part)
    {
        IsNeedUpdateState = true;
    }

    void OnModelRenamed(LDrawPart part)
    {
        this.Title = part.PartName;
    }

    protected void OnDestroy()
    {
        if (this.m_part != null)
        {
            this.m_part.onHideChanged -= OnHandleStateChanged;
            this.m_part.onColorChanged -= OnHandleStateChanged;
            this.m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
            this.m_part.onModelRenamed -= OnHandleModelNameChanged;
            this.m_part.onModelModified -= OnHandleStateChanged;

            // Model events are removed only if the part still references a model.
            if (this.m_part.Model != null)
            {
                EventDelegate.Remove(this.m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Remove(this.m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }
        }
    }

    void OnHandleStepIndexModified()
    {
        IsNeedApplyChanges = true;
    }

    /// <summary>
    /// Both branches clear the flag, whether or not a card exists.
    /// </summary>
    public override void UpdateState()
    {
        if (this.PartItem != null)
        {
            IsNeedUpdateState = false;
        }
        else
        {
            IsNeedUpdateState = false;
        }
    }

    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;
    }
}
