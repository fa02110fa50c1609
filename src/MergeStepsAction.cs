/*
 * Records, for each step to be merged, its index in its model and its parts. Redo merges the steps
 * through the wrapper. Undo rebuilds every listed step except the first.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * Action from selecting parts and merge steps into one step.
 */
public class MergeStepsAction : UndoAction {
    private List<LDrawStep> stepList;

    private Dictionary<LDrawStep, int> stepToIndexMap;

    private Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;

    public MergeStepsAction () {
        this.stepList = new List<LDrawStep> ();
        this.stepToIndexMap = new Dictionary<LDrawStep, int> ();
        this.stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>> ();
    }

    public MergeStepsAction (List<LDrawStep> stepList) : this () {
        foreach (LDrawStep step in stepList) {
            this.stepList.Add (step);
            stepToIndexMap [step] = step.ParentModel.Steps.IndexOf (step);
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
        // restore the original steps
        for (int i = 1; i < stepList.Count; i++) {
            // Index 0 is skipped, so the first listed step is left where the merge put it and is
            // not reinserted.
            LDrawStep step = stepList [i];
            // Each step's parts are taken out of wherever they now sit, the step is reinserted at
            // its recorded index, and then it is refilled. Because steps are restored in list
            // order, the recorded indices rebuild the original layout when the list is in model
            // order.
            BelleMexWrapper.Instance.removeBricks (stepToPartMap [step], false, true, true);
            BelleMexWrapper.Instance.insertStep (stepToIndexMap [step], step, false, true);
            BelleMexWrapper.Instance.addBricks (step, stepToPartMap [step], false, true);
        }
    }

    public override void redo () {
        setEditingPart ();
        // merge steps
        BelleMexWrapper.Instance.mergeSteps (stepList, false);
    }
}
