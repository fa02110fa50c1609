/// <summary>
/// Swaps a mosaic config between two stored string forms: undo and redo rebuild the target with
/// InitByString, then call NotifyChanged(true).
/// </summary>
public class ChangeMosaicConfigAction : UndoAction
{
    private string m_oldConfigString;
    private string m_newConfigString;

    private MosaicConfig m_targetConfig;

    /// <summary>
    /// m_targetConfig stays null here, so undo and redo need the three-argument constructor.
    /// </summary>
    public ChangeMosaicConfigAction()
    {

    }

    public ChangeMosaicConfigAction(MosaicConfig targetConfig, string oldConfigString, string newConfigString)
    {
        m_targetConfig = targetConfig;
        m_oldConfigString = oldConfigString;
        m_newConfigString = newConfigString;
    }

    public override void undo()
    {
        m_targetConfig.InitByString(m_oldConfigString);
        m_targetConfig.NotifyChanged(true);
    }

    public override void redo()
    {
        m_targetConfig.InitByString(m_newConfigString);
        m_targetConfig.NotifyChanged(true);
    }
}
