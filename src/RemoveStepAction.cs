/*
 * Undo record for deleting one step. It keeps the step, its index in its model and its parts. Redo
 * removes the step through the wrapper. Undo reinserts the step at the same index and puts its
 * parts back into it.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Action from removing a step from a model.
 */
public class RemoveStepAction : UndoAction {
    private LDrawStep step;

    private int stepIndex;

    private List<LDrawPart> partList;

    public RemoveStepAction () {
        this.partList = new List<LDrawPart> ();
    }

    public RemoveStepAction (LDrawStep step) : this () {
        this.step = step;
        this.stepIndex = step.ParentModel.Steps.IndexOf (step);
        foreach (LDrawPrimitive subPrimitive in step.SubPrimitives) {
            if (subPrimitive is LDrawPart) {
                this.partList.Add (subPrimitive as LDrawPart);
            }
        }
    }

    public override void undo () {
        setEditingPart ();
        // The parts are first taken out of wherever they currently sit, then the step is
        // reinserted and refilled with them.
        BelleMexWrapper.Instance.removeBricks (partList, false, true, true);
        BelleMexWrapper.Instance.insertStep (stepIndex, step, false, true);
        BelleMexWrapper.Instance.addBricks (step, partList, false, true);
    }

    /// <summary>
    /// Same three-call sequence as undo, with the last wrapper flag false on every call.
    /// </summary>
    public void undoLocally () {
        setEditingPart ();
        BelleMexWrapper.Instance.removeBricks (partList, false, true, false);
        BelleMexWrapper.Instance.insertStep (stepIndex, step, false, false);
        BelleMexWrapper.Instance.addBricks (step, partList, false, false);
    }

    public override void redo () {
        setEditingPart ();
        BelleMexWrapper.Instance.removeStep (step, false);
    }
}
