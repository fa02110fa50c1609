/*
 * Undo record for extracting the contents of several submodel parts at once. The constructor
 * records each original part's step and position. updatePartsOutedStep is then called once per
 * original part with the steps that hold its extracted parts. Those steps and parts are stored per
 * original, while the step and position maps are shared by originals and extracted parts alike.
 * Redo processes the originals in list order. Undo removes all extracted parts and steps before
 * reinserting and selecting the originals.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartsOutSubModelsAction : UndoAction {

    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;

    private Dictionary<LDrawPart, int> partToIndexMap;

    private Dictionary<LDrawPart, List<LDrawPart>> partToPartsOutedPartListDic;

    private Dictionary<LDrawPart, List<LDrawStep>> partToPartsOutedStepListDic;

    private List<LDrawPart> originalPartList;
    // should new steps added directly?
    private bool preserveSteps;

    public PartsOutSubModelsAction () {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep> ();
        partToIndexMap = new Dictionary<LDrawPart, int> ();
        partToPartsOutedStepListDic = new Dictionary<LDrawPart, List<LDrawStep>> ();
        partToPartsOutedPartListDic = new Dictionary<LDrawPart, List<LDrawPart>> ();
    }

    public PartsOutSubModelsAction (List<LDrawPart> partList, bool preserveSteps = true) : this () {
        // The caller's list object is stored as is, so later changes to that list change what undo
        // and redo process.
        originalPartList = partList;
        foreach (LDrawPart originalPart in originalPartList) {
            partToParentStepMap [originalPart] = originalPart.ParentStep;
            partToIndexMap [originalPart] = originalPart.ParentStep.SubPrimitives.IndexOf (originalPart);
        }
        this.preserveSteps = preserveSteps;
    }

    public void updatePartsOutedStep (LDrawPart originalPart, List<LDrawStep> partsOutedStepList) {
        // The steps are copied, so later changes to the caller's list do not affect the record.
        List<LDrawStep> partsOutedStepList2 = new List<LDrawStep> ();
        List<LDrawPart> partsOutedPartList = new List<LDrawPart> ();
        // Add throws if the same original is registered twice. Redo looks up every original in
        // both maps, so each original needs an entry here or the lookup throws
        // KeyNotFoundException.
        partToPartsOutedStepListDic.Add (originalPart, partsOutedStepList2);
        partToPartsOutedPartListDic.Add (originalPart, partsOutedPartList);
        foreach (LDrawStep step in partsOutedStepList) {
            partsOutedStepList2.Add (step);
            foreach (LDrawPrimitive subPrimitive in step.SubPrimitives) {
                if (subPrimitive is LDrawPart) {
                    partsOutedPartList.Add (subPrimitive as LDrawPart);
                    partToParentStepMap [subPrimitive as LDrawPart] = step;
                    partToIndexMap [subPrimitive as LDrawPart] = step.SubPrimitives.IndexOf (subPrimitive);
                }
            }
        }
    }

    public override void undo () {
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        foreach (KeyValuePair<LDrawPart, List<LDrawPart>> keyValuePair in partToPartsOutedPartListDic) {
            // preserveSteps is passed straight through as the wrapper flag, so this one call
            // covers both branches of the flag.
            BelleMexWrapper.Instance.removeBricks (keyValuePair.Value, false, preserveSteps, true);
        }
        if (preserveSteps) {
            foreach (KeyValuePair<LDrawPart, List<LDrawStep>> keyValuePair in partToPartsOutedStepListDic) {
                BelleMexWrapper.Instance.removeSteps (keyValuePair.Value, false);
            }
        }
        // Originals are reinserted in list order, each at its recorded index, and added to the
        // selection one at a time.
        foreach (LDrawPart originalPart in originalPartList) {
            BelleMexWrapper.Instance.insertBrick (partToParentStepMap [originalPart], originalPart, partToIndexMap [originalPart], false, true);
            SelectionManager.Instance.addToSelection (originalPart, false);
        }
    }

    /// <summary>
    /// Differs from undo only in reinserting the originals through BelleMex instead of the wrapper.
    /// </summary>
    public void undoLocally () {
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        foreach (KeyValuePair<LDrawPart, List<LDrawPart>> keyValuePair in partToPartsOutedPartListDic) {
            BelleMexWrapper.Instance.removeBricks (keyValuePair.Value, false, preserveSteps, true);
        }
        if (preserveSteps) {
            foreach (KeyValuePair<LDrawPart, List<LDrawStep>> keyValuePair in partToPartsOutedStepListDic) {
                BelleMexWrapper.Instance.removeSteps (keyValuePair.Value, false);
            }
        }
        foreach (LDrawPart originalPart in originalPartList) {
            BelleMex.Instance.insertBrick (partToParentStepMap [originalPart], originalPart, partToIndexMap [originalPart], true);
            SelectionManager.Instance.addToSelection (originalPart, false);
        }
    }

    public override void redo () {
        setEditingPart ();
        SelectionManager.Instance.clearSelection ();
        foreach (LDrawPart originalPart in originalPartList) {
            // The step and its index are read just before this original is removed. Steps inserted
            // for earlier originals are therefore already counted in the position.
            LDrawStep step = originalPart.ParentStep;
            // For example, if the step sits at index 2, this original's extracted steps go to 3,
            // 4, and so on.
            int index = step.ParentModel.Steps.IndexOf (step) + 1;
            BelleMexWrapper.Instance.removeBrick (originalPart, false);
            if (preserveSteps) {
                foreach (LDrawStep partsOutedStep in partToPartsOutedStepListDic[originalPart]) {
                    BelleMexWrapper.Instance.insertStep (index++, partsOutedStep, false, true);
                }
                foreach (LDrawPart partsOutedPart in partToPartsOutedPartListDic[originalPart]) {
                    BelleMexWrapper.Instance.insertBrick (partToParentStepMap [partsOutedPart], partsOutedPart, partToIndexMap [partsOutedPart], false, true);
                }
            } else {
                BelleMexWrapper.Instance.addBricks (step, partToPartsOutedPartListDic [originalPart], false, true);
            }
            // The selection is cleared once before the loop, and each original's extracted parts
            // are added here in turn.
            SelectionManager.Instance.addToSelection (partToPartsOutedPartListDic [originalPart]);
        }
    }
}
