/*
 * Undo record for removing bricks. For each part it keeps the step and position the part came
 * from. For a part whose model is a user-level submodel, it also keeps that model, so undo can
 * reinsert the part in place and reattach the model. Redo reads the positions again from the live
 * model just before removing, so each undo/redo cycle works from the current state rather than the
 * state at construction.
 */
using System;
using System.Collections.Generic;

/**
 * Action from removing a collection of bricks.
 */
public class RemoveBricksAction : UndoAction {
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

    private Dictionary<LDrawPart, int> partToIndexMap;

    private List<LDrawPart> partList;

    /// <summary>
    /// Only parts whose model is a user-level submodel get an entry here. Other parts keep whatever
    /// Model they have on undo.
    /// </summary>
    private Dictionary<LDrawPart, LDrawModel> partToModelMap = new Dictionary<LDrawPart, LDrawModel> ();

    public RemoveBricksAction () {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep> ();
        partToIndexMap = new Dictionary<LDrawPart, int> ();
        partList = new List<LDrawPart> ();
    }

    public RemoveBricksAction (LDrawPart part) : this () {
        // Add throws if the same part is recorded twice, including duplicates within the list
        // constructor.
        partToParentStepMap.Add (part, part.ParentStep);
        partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
        this.partList.Add (part);
        if (part.Model != null && part.Model.IsUserLevelSubModel) {
            this.partToModelMap.Add (part, part.Model);
        }
    }

    public RemoveBricksAction (List<LDrawPart> partList) : this () {
        foreach (LDrawPart part in partList) {
            partToParentStepMap.Add (part, part.ParentStep);
            partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
            this.partList.Add (part);
            if (part.Model != null && part.Model.IsUserLevelSubModel) {
                this.partToModelMap.Add (part, part.Model);
            }
        }
    }

    public override void undo () {
        setEditingPart ();
        // An empty action does nothing. This guard also protects the partList[0] access further
        // down.
        if (partList.Count == 0) {
            return;
        }
        foreach (LDrawPart part in partList) {
            LDrawModel model;
            if (partToModelMap.TryGetValue (part, out model)) {
                // The model is set back before insertion, so the part comes back with its submodel
                // attached.
                part.Model = model;
            }
            // Parts are inserted one by one in list order, each at the index recorded for it.
            BelleMexWrapper.Instance.insertBrick (partToParentStepMap [part], part, partToIndexMap [part], false, false);
        }
        // A single modification notice goes out after all inserts, on the model that owns the
        // first part's step.
        partList [0].ParentStep.ParentModel.notifyModified ();
    }

    /// <summary>
    /// Same as undo, except parts are reinserted through BelleMex directly, using its single flag.
    /// </summary>
    public void undoLocally () {
        setEditingPart ();
        if (partList.Count == 0) {
            return;
        }
        foreach (LDrawPart part in partList) {
            LDrawModel model;
            if (partToModelMap.TryGetValue (part, out model)) {
                part.Model = model;
            }
            BelleMex.Instance.insertBrick (partToParentStepMap [part], part, partToIndexMap [part], true);
        }
        partList [0].ParentStep.ParentModel.notifyModified ();
    }

    public override void redo () {
        setEditingPart ();
        if (partList.Count == 0) {
            return;
        }
        // Positions are refreshed from the live model, because they may have changed since
        // construction or since the last undo.
        partToParentStepMap.Clear ();
        partToIndexMap.Clear ();
        // A fresh copy of the list is built and swapped in after removal, so the stored list is a
        // different object from the one handed to removeBricks.
        List<LDrawPart> partList2 = new List<LDrawPart> ();
        foreach (LDrawPart part in this.partList) {
            partToParentStepMap.Add (part, part.ParentStep);
            partToIndexMap.Add (part, part.ParentStep.SubPrimitives.IndexOf (part));
            partList2.Add (part);
        }
        BelleMexWrapper.Instance.removeBricks (this.partList, false, false, true);
        this.partList = partList2;
    }
}
