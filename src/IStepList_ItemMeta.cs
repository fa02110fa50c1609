/// <summary>
/// What the step list reads of any row's model: its kind, its row index and its pending repaint.
/// </summary>
public interface IStepList_ItemMeta
{
	MetaTypeT MetaType { get; }
	int Index { get; }
	bool IsNeedUpdateState { get; }
	void UpdateState();
}
