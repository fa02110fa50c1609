/*
 * Undo record for deleting several steps, which may belong to different models. Each step's index
 * in its model and its parts are recorded at construction. Redo removes the steps one by one. Undo
 * reinserts each step at its recorded index and gives its parts back to it, following the order
 * the collection enumerates in.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Action from removing a collection of steps from a model.
 */
public class RemoveStepsAction : UndoAction {
    /// <summary>
    /// Typed as ICollection so callers can pass any collection. Its enumeration order drives both
    /// undo and redo.
    /// </summary>
    private ICollection<LDrawStep> stepList;

    private Dictionary<LDrawStep, int> stepToIndexMap;

    private Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;

    public RemoveStepsAction () {
        this.stepList = new List<LDrawStep> ();
        this.stepToIndexMap = new Dictionary<LDrawStep, int> ();
        this.stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>> ();
    }

    public RemoveStepsAction (ICollection<LDrawStep> stepList) : this () {
        foreach (LDrawStep step in stepList) {
            this.stepList.Add (step);
            // Indices are taken before any removal. For example, steps at 1 and 3 are recorded as
            // 1 and 3. Reinserting them in that order into the remaining [s0, s2, s4] gives [s0,
            // s1, s2, s3, s4] again.
            stepToIndexMap [step] = step.ParentModel.Steps.IndexOf (step);
            // Indexer assignment means a step listed twice keeps a single entry in both maps.
            stepToPartMap [step] = new List<LDrawPart> ();
            foreach (LDrawPrimitive subPrimitive in step.SubPrimitives) {
                if (subPrimitive is LDrawPart) {
                    stepToPartMap [step].Add (subPrimitive as LDrawPart);
                }
            }
        }
    }

    public override void undo () {
        setEditingPart ();
        foreach (LDrawStep step in stepList) {
            BelleMexWrapper.Instance.removeBricks (stepToPartMap [step], false, true, true);
            BelleMexWrapper.Instance.insertStep (stepToIndexMap [step], step, false, true);
            BelleMexWrapper.Instance.addBricks (step, stepToPartMap [step], false, true);
        }
    }

    /// <summary>
    /// Same sequence as undo, with the last wrapper flag false on all three calls.
    /// </summary>
    public void undoLocally () {
        setEditingPart ();
        foreach (LDrawStep step in stepList) {
            BelleMexWrapper.Instance.removeBricks (stepToPartMap [step], false, true, false);
            BelleMexWrapper.Instance.insertStep (stepToIndexMap [step], step, false, false);
            BelleMexWrapper.Instance.addBricks (step, stepToPartMap [step], false, false);
        }
    }

    public override void redo () {
        setEditingPart ();
        foreach (LDrawStep step in stepList) {
            BelleMexWrapper.Instance.removeStep (step, false);
        }
    }
}
