/// <summary>
/// Contract for an action that can be undone and then redone.
/// </summary>
public interface IUndoAction
{
	void undo();
	void redo();
}
