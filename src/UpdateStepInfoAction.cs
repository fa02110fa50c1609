using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sets which parts a step holds. Made before the change, it records the parts the step held and
/// the full part lists of the other steps the new parts come from. With isNewStep the step itself
/// was inserted for this change, so undo removes it again and redo reinserts it.
/// </summary>
public class UpdateStepInfoAction : UndoAction {
    private LDrawStep step;
    private bool isNewStep;
    private int stepIndex;

    private List<LDrawPart> newPartList;
    private List<LDrawPart> oldPartList;

    // other steps that give up parts, each with the parts it held before
    private Dictionary<LDrawStep, List<LDrawPart>> otherStepToOldPartListDic;

    public UpdateStepInfoAction () {
        newPartList = new List<LDrawPart> ();
        oldPartList = new List<LDrawPart> ();
        otherStepToOldPartListDic = new Dictionary<LDrawStep, List<LDrawPart>> ();
    }

    public UpdateStepInfoAction (LDrawStep step, List<LDrawPart> partList, bool isNewStep = false) : this () {
        this.step = step;
        this.isNewStep = isNewStep;
        this.stepIndex = step.ParentModel.Steps.IndexOf (step);

        newPartList.AddRange (partList);
        oldPartList.AddRange (step.SubParts);

        foreach (LDrawPart part in partList) {
            LDrawStep otherStep = part.ParentStep;
            if (otherStep == null || otherStep == step || otherStepToOldPartListDic.ContainsKey (otherStep)) {
                continue;
            }
            otherStepToOldPartListDic.Add (otherStep, otherStep.SubParts);
        }
    }

    /// <summary>
    /// The other steps are refilled first, which takes their parts out of this step; a new step is
    /// then empty and is removed.
    /// </summary>
    public override void undo () {
        setEditingPart ();
        foreach (KeyValuePair<LDrawStep, List<LDrawPart>> pair in otherStepToOldPartListDic) {
            BelleMexWrapper.Instance.updateStepInfo (pair.Key, pair.Value, false);
        }

        if (isNewStep) {
            BelleMexWrapper.Instance.removeStep (step, false);
        } else {
            BelleMexWrapper.Instance.updateStepInfo (step, oldPartList, false);
        }
    }

    public override void redo () {
        setEditingPart ();
        if (isNewStep) {
            BelleMexWrapper.Instance.insertStep (stepIndex, step, false, true);
        }
        BelleMexWrapper.Instance.updateStepInfo (step, newPartList, false);
    }
}
