/*
 * Reverses inserting parts into steps. The constructors record each part's current step and its
 * index there. Redo reinserts every part at those positions and notifies the first part's model.
 * Undo records each part's step and index again before removing the parts, so a later redo puts
 * them back where they were just before removal.
 */
using System.Collections.Generic;

public class InsertBricksAction : UndoAction
{
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    private Dictionary<LDrawPart, int> partToIndexMap;
    private List<LDrawPart> partList;

    public InsertBricksAction()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        partList = new List<LDrawPart>();
    }

    public InsertBricksAction(LDrawPart part) : this()
    {
        partToParentStepMap.Add(part, part.ParentStep);
        partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
        partList.Add(part);
    }

    public InsertBricksAction(List<LDrawPart> partList) : this()
    {
        // Dictionary.Add throws ArgumentException if a part is listed twice.
        foreach (LDrawPart p in partList)
        {
            partToParentStepMap.Add(p, p.ParentStep);
            partToIndexMap.Add(p, p.ParentStep.SubPrimitives.IndexOf(p));
            this.partList.Add(p);
        }
    }

    public override void undo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        partToParentStepMap.Clear();
        partToIndexMap.Clear();
        List<LDrawPart> list = new List<LDrawPart>();
        foreach (LDrawPart part in partList)
        {
            partToParentStepMap.Add(part, part.ParentStep);
            partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            list.Add(part);
        }
        // partList is then replaced by a new list holding the same parts, so the list object
        // passed to removeBricks is not the one used next time.
        BelleMexWrapper.Instance.removeBricks(partList, false, false, true);
        partList = list;
    }

    /// <summary>
    /// Identical to undo, except that removeBricks gets false as its last argument instead of true.
    /// </summary>
    public void undoLocally()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        partToParentStepMap.Clear();
        partToIndexMap.Clear();
        List<LDrawPart> list = new List<LDrawPart>();
        foreach (LDrawPart part in partList)
        {
            partToParentStepMap.Add(part, part.ParentStep);
            partToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            list.Add(part);
        }
        BelleMexWrapper.Instance.removeBricks(partList, false, false, false);
        partList = list;
    }

    public override void redo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        foreach (LDrawPart part in partList)
        {
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false, false);
        }
        partList[0].ParentStep.ParentModel.notifyModified();
    }
}
