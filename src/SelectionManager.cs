using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Process-wide selection of the editors: the selected parts in the order they were selected,
/// the header part the action palette follows, the part under the cursor and the drag in
/// progress. Each part's IsSelected follows its membership here.
/// </summary>
public class SelectionManager
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Raised whenever a drag starts or ends, for listeners of every SelectionManager user.
	/// </summary>
	public static List<EventDelegate> onChangeDraggingState = new List<EventDelegate>();

	/// <summary>
	/// Raised after the selection changed, unless the change was made silently; NotifyChange
	/// raises it by hand.
	/// </summary>
	public List<EventDelegate> onChanged = new List<EventDelegate>();

	/// <summary>
	/// Raised after clearSelection has emptied the selection.
	/// </summary>
	public List<EventDelegate> onCleared = new List<EventDelegate>();

	/// <summary>
	/// Raised by clearSelection while the parts are still selected, so a drag in progress can be
	/// put back first.
	/// </summary>
	public VoidDelegate onPrepareClear;

	/// <summary>
	/// Raised after onChangeDraggingState, when every listener has seen the new drag state.
	/// </summary>
	public VoidDelegate onPostChangeDraggingState;

	public VoidDelegate onChangeHeaderBrick;

	private static SelectionManager _instance = null;
	private static readonly object syncRoot = new object();

	private List<LDrawPart> selectingList = new List<LDrawPart>();
	private HashSet<LDrawPart> selectingSet = new HashSet<LDrawPart>();

	private LDrawPart headerBrick;
	private bool isOnDraggingBrick;

	// transforms of the selection when it was last settled (before a drag), for cancelling and undo
	private Dictionary<LDrawPart, Matrix4x4> initialTransformMap = new Dictionary<LDrawPart, Matrix4x4>();
	// transforms of the selection after a change made during a drag (e.g. a rotation by key)
	private Dictionary<LDrawPart, Matrix4x4> draggingTransformMap = new Dictionary<LDrawPart, Matrix4x4>();

	private SelectionManager() { }

	public static SelectionManager Instance
	{
		get
		{
			lock (syncRoot)
			{
				if (_instance == null)
				{
					_instance = new SelectionManager();
				}
			}
			return _instance;
		}
	}

	#region selection
	/// <summary>
	/// The selected parts in selection order. The list is live: callers that change the selection
	/// while walking it must copy it first.
	/// </summary>
	public List<LDrawPart> SelectingList
	{
		get { return selectingList; }
	}

	public int SelectingCount
	{
		get { return selectingList.Count; }
	}

	/// <summary>
	/// A new list of the selected parts in model order: by the index of their step in its model,
	/// then by their index in the step. Parts without a step keep their selection order at the end.
	/// </summary>
	public List<LDrawPart> SortedSelectingList
	{
		get
		{
			Dictionary<LDrawStep, int> stepIndexDic = new Dictionary<LDrawStep, int>();
			foreach (LDrawPart part in selectingList)
			{
				LDrawStep step = part.ParentStep;
				if (step != null && !stepIndexDic.ContainsKey(step))
				{
					stepIndexDic.Add(step, step.ParentModel != null ? step.ParentModel.Steps.IndexOf(step) : int.MaxValue);
				}
			}
			return selectingList
				.OrderBy(part => part.ParentStep == null ? int.MaxValue : stepIndexDic[part.ParentStep])
				.ThenBy(part => part.ParentStep == null ? int.MaxValue : part.ParentStep.SubPrimitives.IndexOf(part))
				.ToList();
		}
	}

	/// <summary>
	/// The part the action palette and the part menus act on: the part selected last, or the one a
	/// caller sets.
	/// </summary>
	public LDrawPart HeaderBrick
	{
		get { return headerBrick; }
		set
		{
			if (headerBrick == value)
			{
				return;
			}
			headerBrick = value;
			if (onChangeHeaderBrick != null)
			{
				onChangeHeaderBrick();
			}
		}
	}

	/// <summary>
	/// The selected part whose placed bounds reach lowest (largest y, as y grows downwards).
	/// </summary>
	public LDrawPart BottomBrick
	{
		get
		{
			LDrawPart bottomBrick = null;
			float bottomY = float.MinValue;
			foreach (LDrawPart part in selectingList)
			{
				float y = part.getRightBottomFarCorner().y;
				if (bottomBrick == null || y > bottomY)
				{
					bottomBrick = part;
					bottomY = y;
				}
			}
			return bottomBrick;
		}
	}

	/// <summary>
	/// Centre of the selection's bounds, in the space of the model being edited.
	/// </summary>
	public Vector3 CenterOfSelectingList
	{
		get { return getBoundsOfSelectingBricks().center; }
	}

	public bool isAlreadySelecting(LDrawPart part)
	{
		return selectingSet.Contains(part);
	}

	/// <summary>
	/// Adds one part and makes it the header. silent leaves onChanged to a later NotifyChange,
	/// e.g. after a box selection.
	/// </summary>
	public void addToSelection(LDrawPart part, bool silent = false)
	{
		if (!selectingSet.Add(part))
		{
			return;
		}
		selectingList.Add(part);
		part.IsSelected = true;
		HeaderBrick = part;

		if (!silent)
		{
			NotifyChange();
		}
	}

	/// <summary>
	/// Adds several parts and raises onChanged once. The header becomes the first part added when
	/// there was none.
	/// </summary>
	public void addToSelection(IEnumerable<LDrawPart> parts)
	{
		LDrawPart firstAdded = null;
		foreach (LDrawPart part in parts)
		{
			if (!selectingSet.Add(part))
			{
				continue;
			}
			selectingList.Add(part);
			part.IsSelected = true;
			if (firstAdded == null)
			{
				firstAdded = part;
			}
		}
		if (firstAdded == null)
		{
			return;
		}
		if (headerBrick == null)
		{
			HeaderBrick = firstAdded;
		}
		NotifyChange();
	}

	/// <summary>
	/// A removed header passes to the part selected last before it, or to none.
	/// </summary>
	public void removeFromSelection(LDrawPart part, bool silent = false)
	{
		if (!selectingSet.Remove(part))
		{
			return;
		}
		selectingList.Remove(part);
		part.IsSelected = false;
		initialTransformMap.Remove(part);
		draggingTransformMap.Remove(part);
		if (headerBrick == part)
		{
			HeaderBrick = selectingList.Count > 0 ? selectingList[selectingList.Count - 1] : null;
		}

		if (!silent)
		{
			NotifyChange();
		}
	}

	/// <summary>
	/// onPrepareClear runs first, while the parts are still selected; then every part is
	/// deselected and onCleared and onChanged are raised.
	/// </summary>
	public void clearSelection()
	{
		if (onPrepareClear != null)
		{
			onPrepareClear();
		}

		// A copy, since IsSelected listeners may read the selection.
		List<LDrawPart> oldList = new List<LDrawPart>(selectingList);
		selectingList.Clear();
		selectingSet.Clear();
		foreach (LDrawPart part in oldList)
		{
			part.IsSelected = false;
		}
		initialTransformMap.Clear();
		draggingTransformMap.Clear();
		selectingSubBrick = null;
		HeaderBrick = null;

		EventDelegate.Execute(onCleared);
		NotifyChange();
	}

	public void NotifyChange()
	{
		EventDelegate.Execute(onChanged);
	}

	public Bounds getBoundsOfSelectingBricks()
	{
		return getBoundsBricks(selectingList);
	}

	/// <summary>
	/// Bounds holding every corner of the parts' placed bounds, in the space of their model. An
	/// empty list gives empty bounds at the origin.
	/// </summary>
	public static Bounds getBoundsBricks(List<LDrawPart> parts)
	{
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		bool isFirst = true;
		foreach (LDrawPart part in parts)
		{
			foreach (Vector3 vertex in part.getBoundsVertices())
			{
				if (isFirst)
				{
					bounds = new Bounds(vertex, Vector3.zero);
					isFirst = false;
				}
				else
				{
					bounds.Encapsulate(vertex);
				}
			}
		}
		return bounds;
	}
	#endregion

	#region pointing
	private LDrawPart selectingSubBrick;

	/// <summary>
	/// The part inside a selected part (a flexible element's mass or a sub-brick) that is worked on.
	/// </summary>
	public LDrawPart SelectingSubBrick
	{
		get { return selectingSubBrick; }
		set { selectingSubBrick = value; }
	}

	/// <summary>
	/// The part under the cursor, at the level being edited.
	/// </summary>
	public LDrawPart PointingBrick { get; set; }

	/// <summary>
	/// The innermost part under the cursor inside the pointed part.
	/// </summary>
	public LDrawPart PointingBrickInSubModel { get; set; }

	public LDrawPart PointingSubBrick { get; set; }

	public Vector3 PointingPosInWorld { get; set; }
	#endregion

	#region dragging
	/// <summary>
	/// The part the mouse holds during a drag; the rest of the selection moves with it.
	/// </summary>
	public LDrawPart DraggingBrick { get; set; }

	public Vector3 StartBrickPosInWorld { get; set; }

	public Vector3 StartHitPosInWorld { get; set; }

	/// <summary>
	/// Set by paste and clone, whose parts follow the mouse until placed; cleared when the drag
	/// ends.
	/// </summary>
	public bool IsOnDraggingBrickByPaste { get; set; }

	/// <summary>
	/// Changing it raises onChangeDraggingState, then onPostChangeDraggingState. Mid-drag
	/// transforms are dropped at both ends of a drag.
	/// </summary>
	public bool IsOnDraggingBrick
	{
		get { return isOnDraggingBrick; }
		set
		{
			if (isOnDraggingBrick == value)
			{
				return;
			}
			isOnDraggingBrick = value;
			draggingTransformMap.Clear();
			if (!value)
			{
				IsOnDraggingBrickByPaste = false;
			}

			EventDelegate.Execute(onChangeDraggingState);
			if (onPostChangeDraggingState != null)
			{
				onPostChangeDraggingState();
			}
		}
	}

	public Dictionary<LDrawPart, Matrix4x4> InitialTransformMap
	{
		get { return initialTransformMap; }
	}

	public Dictionary<LDrawPart, Matrix4x4> DraggingTransformMap
	{
		get { return draggingTransformMap; }
	}

	/// <summary>
	/// Records the selection's transforms (and the sub-brick's) as the settled state.
	/// </summary>
	public void updateInitialTransform()
	{
		recordTransforms(initialTransformMap);
	}

	/// <summary>
	/// Records the selection's transforms after a change made during a drag, so the drag goes on
	/// from them.
	/// </summary>
	public void updateDraggingTransform()
	{
		recordTransforms(draggingTransformMap);
	}

	private void recordTransforms(Dictionary<LDrawPart, Matrix4x4> transformMap)
	{
		transformMap.Clear();
		foreach (LDrawPart part in selectingList)
		{
			transformMap[part] = part.TransformMatrix;
		}
		if (selectingSubBrick != null)
		{
			transformMap[selectingSubBrick] = selectingSubBrick.TransformMatrix;
		}
	}
	#endregion
}
