/*
 * Wraps the grouping of parts into a new submodel part so that it can be undone. The constructor
 * records each part's original step and index and works out a grid-aligned centre. The NewPart
 * setter then records where the parts sit inside the submodel and prepares the action that adds
 * the new part, and RemovedStepList can name steps emptied by the move. Undo and redo move the
 * parts between the two sets of steps, shifting their positions by the centre.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateSubModelAction : UndoAction
{
    // 新建子模型零件时，所有被替换到新建子模型零件里面的零件及其父步骤，用于undo时恢复到子模型里
    private Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
    private Dictionary<LDrawPart, int> partToIndexMap;
    private List<LDrawPart> partList;

    // 新建子模型零件对象
    private LDrawPart newPart;

    // 新建子模型零件的位置
    private Vector3 centerPos;

    // 新建子模型零件里面各零件的父步骤列表
    private Dictionary<LDrawPart, LDrawStep> newPartToParentStepMap;
    private Dictionary<LDrawPart, int> newPartToIndexMap;

    private AddBricksAction addNewPartAction;
    private RemoveStepsAction removeStepsAction;

    public CreateSubModelAction()
    {
        partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        partToIndexMap = new Dictionary<LDrawPart, int>();
        partList = new List<LDrawPart>();
        removeStepsAction = new RemoveStepsAction();
        newPartToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
        newPartToIndexMap = new Dictionary<LDrawPart, int>();
    }

    public CreateSubModelAction(List<LDrawPart> partList) : this()
    {
        foreach (LDrawPart p in partList)
        {
            partToParentStepMap.Add(p, p.ParentStep);
            partToIndexMap.Add(p, p.ParentStep.SubPrimitives.IndexOf(p));
            this.partList.Add(p);
        }
        centerPos = Vector3.zero;
        float yValue = float.MinValue;
        foreach (LDrawPart part in partList)
        {
            if (part.getRightBottomFarCorner().y > yValue)
            {
                yValue = part.getRightBottomFarCorner().y;
            }
            centerPos += part.Position;
        }
        // x and z are averaged, but y is replaced by the largest getRightBottomFarCorner y.
        // Example: positions (0,0,0) and (40,8,20) with corner y values 8 and 24 give (20,4,10),
        // then (20,24,10), before grid rounding.
        centerPos /= partList.Count;
        centerPos.y = yValue;
        // 中心坐标对齐到网格
        centerPos = Extenstions.RoundToGridUnit(GridType.Medium, centerPos);
    }

    public LDrawPart NewPart
    {
        get
        {
            return newPart;
        }
        // Set this after the parts are placed in the submodel and before undo or redo, because it
        // reads their current step and index; setting it twice throws on the duplicate Add.
        set
        {
            newPart = value;
            addNewPartAction = new AddBricksAction(newPart);
            foreach (LDrawPart part in partList)
            {
                newPartToParentStepMap.Add(part, part.ParentStep);
                newPartToIndexMap.Add(part, part.ParentStep.SubPrimitives.IndexOf(part));
            }
        }
    }

    public ICollection<LDrawStep> RemovedStepList
    {
        set
        {
            removeStepsAction = new RemoveStepsAction(value);
        }
    }

    public override void undo()
    {
        setEditingPart();

        // 先恢复被删除的步骤，以免没步骤插入零件导致报错
        removeStepsAction.undo();
        // 删掉模型里的子模型零件
        addNewPartAction.undo();
        // 恢复零件原始位置，并插入到原来的步骤里
        foreach (LDrawPart part in partList)
        {
            // Adding the centre back turns the submodel-relative position into model coordinates,
            // reversing the subtraction done in redo.
            part.Position += centerPos;
            BelleMexWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false, false);
        }
        partList[0].ParentStep.ParentModel.notifyModified();
    }

    public override void redo()
    {
        setEditingPart();

        // 删除模型里所有被封装到子模型里的零件
        BelleMexWrapper.Instance.removeBricks(partList, false, false, true);
        // 插入子模型零件
        addNewPartAction.redo();
        // 将零件坐标转为相对子模型的坐标，并按记录插入到子模型的步骤里
        foreach (LDrawPart part in partList)
        {
            part.Position -= centerPos;
            BelleMexWrapper.Instance.insertBrick(newPartToParentStepMap[part], part, newPartToIndexMap[part], false, false);
        }
        // 删除被合并了零件的步骤
        removeStepsAction.redo();
        partList[0].ParentStep.ParentModel.notifyModified();
    }
}
