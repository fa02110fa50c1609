/*
 * Reverses step insertion: the constructors record each step's current index in its parent model,
 * undo removes every recorded step and redo inserts each at its saved index, each after
 * setEditingPart.
 */
using System.Collections.Generic;

public class InsertStepsAction : UndoAction
{
    // 插入的步骤及其索引
    private Dictionary<LDrawStep, int> stepToIndexDic;
    public InsertStepsAction()
    {
        stepToIndexDic = new Dictionary<LDrawStep, int>();
    }

    public InsertStepsAction(LDrawStep step) : this()
    {
        stepToIndexDic.Add(step, step.ParentModel.Steps.IndexOf(step));
    }

    public InsertStepsAction(ICollection<LDrawStep> steps) : this()
    {
        foreach (LDrawStep step in steps)
        {
            // Indices are taken where each step sits now, so build this after the steps are
            // inserted; Add throws if a step appears twice.
            stepToIndexDic.Add(step, step.ParentModel.Steps.IndexOf(step));
        }
    }

    public override void undo()
    {
        setEditingPart();
        foreach (LDrawStep step in stepToIndexDic.Keys)
        {
            BelleMexWrapper.Instance.removeStep(step, false);
        }
    }

    public override void redo()
    {
        setEditingPart();
        foreach (LDrawStep step in stepToIndexDic.Keys)
        {
            BelleMexWrapper.Instance.insertStep(stepToIndexDic[step], step, false, true);
        }
    }
}
