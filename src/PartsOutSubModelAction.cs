/*
 * Undo record for replacing one submodel part with the parts it contains. The constructor records
 * the original part's step and position. updatePartsOutedStep must then be given the steps that
 * hold the extracted parts, and it records each part's step and position. With preserveSteps, redo
 * inserts those steps right after the original's step and puts each part back at its recorded
 * slot; without it, all extracted parts are added to the original's step. Undo removes the
 * extracted parts, and the steps too when they are preserved, then reinserts and selects the
 * original part.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartsOutSubModelAction : UndoAction {
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

    private Dictionary<LDrawPart, int> partToIndexMap;

    private List<LDrawPart> partsOutedPartList;

    private List<LDrawStep> partsOutedStepList;

    private LDrawPart originalPart;
    // should new steps added directly?
    private bool preserveSteps;

    public PartsOutSubModelAction () {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep> ();
        partToIndexMap = new Dictionary<LDrawPart, int> ();
        partsOutedStepList = new List<LDrawStep> ();
        partsOutedPartList = new List<LDrawPart> ();
    }

    public PartsOutSubModelAction (LDrawPart part, bool preserveSteps = true) : this () {
        originalPart = part;
        partToParentStepMap [originalPart] = part.ParentStep;
        // This is the position among the step's primitives, so undo can reinsert the part at the
        // same place.
        partToIndexMap [originalPart] = part.ParentStep.SubPrimitives.IndexOf (originalPart);
        this.preserveSteps = preserveSteps;
    }

    public void updatePartsOutedStep (List<LDrawStep> partsOutedStepList) {
        foreach (LDrawStep step in partsOutedStepList) {
            this.partsOutedStepList.Add (step);
            foreach (LDrawPrimitive subPrimitive in step.SubPrimitives) {
                if (subPrimitive is LDrawPart) {
                    partsOutedPartList.Add (subPrimitive as LDrawPart);
                    partToParentStepMap [subPrimitive as LDrawPart] = step;
                    // Positions are read as they are when this runs, so the extracted parts must
                    // already be inside these steps.
                    partToIndexMap [subPrimitive as LDrawPart] = step.SubPrimitives.IndexOf (subPrimitive);
                }
            }
        }
    }

    public override void undo () {
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        if (preserveSteps) {
            BelleMexWrapper.Instance.removeBricks (partsOutedPartList, false, true, true);
        } else {
            BelleMexWrapper.Instance.removeBricks (partsOutedPartList, false, false, true);
        }
        // The extracted steps are removed only in preserveSteps mode, which is the only mode in
        // which redo inserts them.
        if (preserveSteps) {
            BelleMexWrapper.Instance.removeSteps (partsOutedStepList, false);
        }
        // The original part goes back into its recorded step at its recorded index and is selected
        // again.
        BelleMexWrapper.Instance.insertBrick (partToParentStepMap [originalPart], originalPart, partToIndexMap [originalPart], false, true);
        SelectionManager.Instance.addToSelection (originalPart, false);
    }

    /// <summary>
    /// Undoes directly through BelleMex instead of the wrapper, with no wrapper flags.
    /// </summary>
    public void undoLocally () {
        // Unlike undo, this always removes the extracted steps, whatever preserveSteps is set to.
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        BelleMex.Instance.removeBricks (partsOutedPartList);
        BelleMex.Instance.removeSteps (partsOutedStepList);
        BelleMex.Instance.insertBrick (partToParentStepMap [originalPart], originalPart, partToIndexMap [originalPart], true);
        SelectionManager.Instance.addToSelection (originalPart, false);
    }

    public override void redo () {
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        // The step is captured before removeBrick so that the insertion point is based on the step
        // the part came from.
        LDrawStep step = originalPart.ParentStep;
        BelleMex.Instance.removeBrick (originalPart);
        if (preserveSteps) {
            // The extracted steps follow the original's step. For example, with that step at index
            // 4 they land at 5, 6, and so on, in list order.
            int index = step.ParentModel.Steps.IndexOf (step) + 1;
            foreach (LDrawStep partsOutedStep in partsOutedStepList) {
                BelleMexWrapper.Instance.insertStep (index++, partsOutedStep, false, true);
            }
            foreach (LDrawPart partsOutedPart in partsOutedPartList) {
                BelleMexWrapper.Instance.insertBrick (partToParentStepMap [partsOutedPart], partsOutedPart, partToIndexMap [partsOutedPart], false, true);
            }
        } else {
            BelleMexWrapper.Instance.addBricks (step, partsOutedPartList, false, true);
        }
        // After redo, only the extracted parts are selected.
        SelectionManager.Instance.addToSelection (partsOutedPartList);
    }
}
