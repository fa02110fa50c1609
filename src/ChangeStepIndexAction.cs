/// <summary>
/// Moves one step between two indices: undo sends it to fromIndex and redo to toIndex through
/// changeStepIndex, each after setEditingPart, and an open step editor is then told its current
/// step changed.
/// </summary>
public class ChangeStepIndexAction : UndoAction
{
    private LDrawStep step;
    private int fromIndex;
    private int toIndex;

    public ChangeStepIndexAction()
    {

    }

    public ChangeStepIndexAction(LDrawStep step, int fromIndex, int toIndex) : this()
    {
        this.step = step;
        this.fromIndex = fromIndex;
        this.toIndex = toIndex;
    }

    public override void undo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.changeStepIndex(step, fromIndex, false);
        // Skipped when no step editor is open.
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        }
    }

    public override void redo()
    {
        setEditingPart();
        BelleMexWrapper.Instance.changeStepIndex(step, toIndex, false);
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        }
    }
}
