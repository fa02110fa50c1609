/*
 * Undo record for splitting one step into several. The constructor snapshots the parts of the
 * original step, and SetNewStepList then records each resulting step with its parts. Undo and redo
 * replay those snapshots through BelleMex, then clear the selection and notify the step editor if
 * one exists. SetNewStepList has to run before undo or redo. Without it the list of new steps is
 * empty, so redo inserts nothing and undo removes nothing beyond refilling the original step.
 */
using UnityEngine;
using System.Collections.Generic;

public class Change_Ins_StepEditor_DivideStepsAction : UndoAction {
    private List<LDrawPart> m_originalStepInfo;
    private Dictionary<LDrawStep, List<LDrawPart>> m_finalStepInfoMap;
    private LDrawStep m_originalParentStep;
    private List<LDrawStep> m_newStepList;
    private LDrawModel parentModel;
    private int index;

    public Change_Ins_StepEditor_DivideStepsAction () {
        m_originalStepInfo = new List<LDrawPart> ();
        m_finalStepInfoMap = new Dictionary<LDrawStep, List<LDrawPart>> ();
        m_newStepList = new List<LDrawStep> ();
    }

    /// <summary>
    /// 原来拆分的step
    /// </summary>
    /// <param name="step">Step.</param>
    public Change_Ins_StepEditor_DivideStepsAction (LDrawStep step) : this () {
        m_originalParentStep = step;

        var parts = step.SubPrimitives;

        for (int i = 0; i < parts.Count; i++) {
            if (parts [i] is LDrawPart) {
                m_originalStepInfo.Add (parts [i] as LDrawPart);
            }
        }
    }

    /// <summary>
    /// 拆分step后的一系列新的step列表
    /// </summary>
    /// <param name="newStepList">New step list.</param>
    public void SetNewStepList (List<LDrawStep> newStepList) {
        for (int i = 0; i < newStepList.Count; i++) {
            var divededStep = newStepList [i];

            var parts = divededStep.SubPrimitives;

            var partList = new List<LDrawPart> ();

            // Dictionary.Add throws if the same step appears twice in newStepList.
            m_finalStepInfoMap.Add (divededStep, partList);

            for (int j = 0; j < parts.Count; j++) {
                if (parts [j] is LDrawPart) {
                    partList.Add (parts [j] as LDrawPart);
                }
            }

            // The original step may appear in the split result. Its parts are still stored in the
            // map, but it is not listed as new, so undo does not delete it and redo does not
            // insert it a second time.
            if (divededStep != m_originalParentStep) {
                m_newStepList.Add (divededStep);
            }
        }
    }

    public override void undo () {
        setEditingPart ();

        // The original step gets its full part list back before the split-off steps are deleted.
        BelleMex.Instance.updateStepInfo (m_originalParentStep, m_originalStepInfo);
        BelleMex.Instance.removeSteps (m_newStepList);

        SelectionManager.Instance.clearSelection ();

        if (Ins_StepEditor.Current != null) {
            Ins_StepEditor.Current.NotifyCurrentStepChanged ();
        }
    }

    public override void redo () {
        setEditingPart ();

        // New steps go directly after the original, in list order. For example, with the original
        // at index 2 they are inserted at 3, 4, and so on.
        var stepIndex = m_originalParentStep.ParentModel.Steps.IndexOf (m_originalParentStep) + 1;

        for (int i = 0; i < m_newStepList.Count; i++) {
            BelleMex.Instance.insertStep (stepIndex + i, m_newStepList [i]);
            // Each reinserted step is refilled with the parts it held when SetNewStepList ran.
            BelleMex.Instance.updateStepInfo (m_newStepList [i], m_finalStepInfoMap [m_newStepList [i]]);
        }

        SelectionManager.Instance.clearSelection ();

        if (Ins_StepEditor.Current != null) {
            Ins_StepEditor.Current.NotifyCurrentStepChanged ();
        }
    }
}
