/*
 * Reverses a hide or show on a set of parts: isHide records which one happened, redo repeats it
 * and undo applies the opposite, each after setEditingPart.
 */
using System.Collections.Generic;

public class HideOrShowBricksAction : UndoAction
{
    private List<LDrawPart> partList;
    private bool isHide;

    public HideOrShowBricksAction()
    {
        partList = new List<LDrawPart>();
    }

    public HideOrShowBricksAction(List<LDrawPart> partList, bool isHide) : this()
    {
        // The parts are copied into a new list, so later changes to the caller's list do not
        // change what gets restored.
        foreach (LDrawPart part in partList)
        {
            this.partList.Add(part);
        }
        this.isHide = isHide;
    }

    public override void undo()
    {
        setEditingPart();
        // With an empty list, undo and redo stop right after setEditingPart.
        if (partList.Count == 0) return;
        if (isHide)
        {
            BelleMexWrapper.Instance.showBricks(partList, false);
        }
        else
        {
            BelleMexWrapper.Instance.hideBricks(partList, false);
        }
    }

    public override void redo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        if (isHide)
        {
            BelleMexWrapper.Instance.hideBricks(partList, false);
        }
        else
        {
            BelleMexWrapper.Instance.showBricks(partList, false);
        }
    }
}
