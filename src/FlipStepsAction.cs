/*
 * Records steps that get merged so the merge can be reversed. The constructor saves each step, its
 * index in its parent model and the LDrawPart entries among its sub-primitives, skipping other
 * primitive kinds. Redo passes the list to mergeSteps, and undo rebuilds every step after the
 * first.
 */
using System.Collections.Generic;

public class FlipStepsAction : UndoAction
{
    // 被合并了零件的步骤列表
    private List<LDrawStep> stepList;
    // 步骤及其原始索引列表
    private Dictionary<LDrawStep, int> stepToIndexMap;
    // 步骤及其零件的列表
    private Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;

    public FlipStepsAction()
    {
        stepList = new List<LDrawStep>();
        stepToIndexMap = new Dictionary<LDrawStep, int>();
        stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>>();
    }

    public FlipStepsAction(List<LDrawStep> stepList) : this()
    {
        foreach (LDrawStep step in stepList)
        {
            this.stepList.Add(step);
            stepToIndexMap[step] = step.ParentModel.Steps.IndexOf(step);
            stepToPartMap[step] = new List<LDrawPart>();
            foreach (LDrawPrimitive p in step.SubPrimitives)
            {
                if (p is LDrawPart)
                {
                    stepToPartMap[step].Add(p as LDrawPart);
                }
            }
        }
    }

    public override void undo()
    {
        setEditingPart();
        // The loop starts at 1, so stepList[0] is never reinserted. Each later step has its
        // recorded parts removed from where they now sit, is inserted at its saved index, and gets
        // those parts added back.
        for (int i = 1; i < stepList.Count; i++)
        {
            // 该步骤里的零件全部删除，再把被删除的步骤插入到模型里，并逐个插入零件
            LDrawStep step = stepList[i];
            BelleMexWrapper.Instance.removeBricks(stepToPartMap[step], false, true, true);
            BelleMexWrapper.Instance.insertStep(stepToIndexMap[step], step, false, true);
            BelleMexWrapper.Instance.addBricks(step, stepToPartMap[step], false, true);
        }
    }

    public override void redo()
    {
        setEditingPart();
        foreach (LDrawStep step in stepList)
        {
            BelleMexWrapper.Instance.mergeSteps(stepList, false);
        }
    }
}
