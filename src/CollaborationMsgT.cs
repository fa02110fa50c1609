/// <summary>
/// Kind of a collaboration message; each Collaboration_* message class sets its own in its constructor.
/// </summary>
public enum CollaborationMsgT
{
    AddBricks,
    ChangeBricksColor,
    Chat,
    Connect,
    CreateSubModel,
    DeleteBricks,
    DeleteSteps,
    EditAssembly,
    EditFlexibleElement,
    EditSubModel,
    EditSubModelEnd,
    EndEditAssembly,
    EndEditFlexibleElement,
    InsertBrick,
    InsertStep,
    JoinABuilder,
    LeaveABuilder,
    LinkSubModel,
    LoadModel,
    MergeSteps,
    PartsOutSubModel,
    RenameSubModel,
    SelectingBricks,
    TransformUpdatedBricks,
    UnlinkSubModel,
    UpdateStepInfo,
}
