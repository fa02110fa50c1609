using System.Collections.Generic;

/// <summary>
/// Process-wide undo and redo stacks of IUndoAction. A new action empties the redo stack; Undo
/// moves the newest action to the redo stack and Redo moves it back.
/// </summary>
public class UndoRedoManager
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Raised whenever either stack changes, so menus and toolbar buttons can update.
	/// </summary>
	public VoidDelegate onChanged;

	/// <summary>
	/// Raised after an action has been undone or redone.
	/// </summary>
	public VoidDelegate onUndoRedo;

	private static UndoRedoManager _instance = null;
	private static readonly object syncRoot = new object();

	private Stack<IUndoAction> undoStack = new Stack<IUndoAction>();
	private Stack<IUndoAction> redoStack = new Stack<IUndoAction>();

	private UndoRedoManager() { }

	public static UndoRedoManager Instance
	{
		get
		{
			lock (syncRoot)
			{
				if (_instance == null)
				{
					_instance = new UndoRedoManager();
				}
			}
			return _instance;
		}
	}

	public bool IsEmpty_Undo
	{
		get { return undoStack.Count == 0; }
	}

	public bool IsEmpty_Redo
	{
		get { return redoStack.Count == 0; }
	}

	/// <summary>
	/// Records an action that has been done (or is about to be); anything undone before it can no
	/// longer be redone.
	/// </summary>
	public void addAction(IUndoAction action)
	{
		undoStack.Push(action);
		redoStack.Clear();

		if (onChanged != null)
		{
			onChanged();
		}
	}

	public void Undo()
	{
		if (undoStack.Count == 0)
		{
			return;
		}

		IUndoAction action = undoStack.Pop();
		action.undo();
		redoStack.Push(action);

		if (onUndoRedo != null)
		{
			onUndoRedo();
		}
		if (onChanged != null)
		{
			onChanged();
		}
	}

	public void Redo()
	{
		if (redoStack.Count == 0)
		{
			return;
		}

		IUndoAction action = redoStack.Pop();
		action.redo();
		undoStack.Push(action);

		if (onUndoRedo != null)
		{
			onUndoRedo();
		}
		if (onChanged != null)
		{
			onChanged();
		}
	}

	/// <summary>
	/// Drops both stacks, e.g. when another model is loaded or the mode changes.
	/// </summary>
	public void clear()
	{
		undoStack.Clear();
		redoStack.Clear();

		if (onChanged != null)
		{
			onChanged();
		}
	}
}
