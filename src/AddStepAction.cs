/// <summary>
/// Keeps one step so that undo removes it from its model and redo adds it again, each after calling
/// setEditingPart first.
/// </summary>
public class AddStepAction : UndoAction
{
    private LDrawStep step;

    public AddStepAction()
    {

    }

    public AddStepAction(LDrawStep step) : this()
    {
        this.step = step;
    }

    public override void undo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.removeStep(step, false);
    }

    public override void redo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.addStep(step, false);
    }
}
