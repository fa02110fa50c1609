/// <summary>
/// Switches one part between two models. Undo and redo call setEditingPart, deactivate the flexible
/// brick, then point the part's PartName and Model at the old or new model. They relink the
/// submodel through the collaboration manager when its target file is the loaded file.
/// </summary>
public class FlexModelAction : UndoAction
{
    private LDrawPart m_targetPart;
    private LDrawModel m_oldModel;
    private LDrawModel m_newModel;

    public FlexModelAction()
    {

    }

    /// <summary>
    /// TagetPart, OldModel and NewModel have only setters, and all three must be set before undo or
    /// redo, which read them without null checks.
    /// </summary>
    public LDrawPart TagetPart
    {
        set
        {
            m_targetPart = value;
        }
    }

    public LDrawModel OldModel
    {
        set
        {
            m_oldModel = value;
        }
    }

    public LDrawModel NewModel
    {
        set
        {
            m_newModel = value;
        }
    }

    public override void undo()
    {
        setEditingPart();
        FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
        m_targetPart.PartName = m_oldModel.FileName;
        m_targetPart.Model = m_oldModel;
        if (CollaborationManager.current.TargetFile == BelleMex.Instance.LoadedFile)
        {
            CollaborationManager.current.linkSubModel(m_targetPart, m_oldModel);
        }
    }

    public override void redo()
    {
        setEditingPart();
        FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
        m_targetPart.PartName = m_newModel.FileName;
        m_targetPart.Model = m_newModel;
        if (CollaborationManager.current.TargetFile == BelleMex.Instance.LoadedFile)
        {
            CollaborationManager.current.linkSubModel(m_targetPart, m_newModel);
        }
    }
}
