using UnityEngine;

/// <summary>
/// Dragging of step list rows. The row's title forwards its press and drag events here. Dragging a
/// part (or sub-model) row moves the selected parts: before the part row it is dropped on, to the
/// end of a step or an empty step's placeholder, or into a new step on the add-step row. Dragging a
/// step row moves the selected steps after the step it is dropped on. While dragging, the list
/// shows where the drop goes and scrolls near its edges.
/// </summary>
public class UIDragDropItem_StepList_Item : UIDragDropItem
{
	bool mIsPressed = false;
	bool mIsDragging = false;
	/// <summary>
	/// Pointer height in the list's content space, moved by the drag and by auto-scrolling.
	/// </summary>
	float mDragY = 0f;

	public bool GetIsDragging()
	{
		return mIsDragging;
	}

	public new void OnPress(bool isPressed)
	{
		mIsPressed = isPressed;
	}

	public new void OnDragStart()
	{
		if (StepList.current == null || mIsDragging || !mIsPressed)
		{
			return;
		}
		mIsDragging = true;
		mDragY = transform.localPosition.y;

		// What is dragged is the selection, so the pressed row joins it first.
		StepList_StepItem stepItem = GetComponent<StepList_StepItem>();
		if (stepItem != null)
		{
			if (!StepList.current.IsStepItemMetaContainedInSelectedStepItemSet(stepItem.StepItemMeta))
			{
				StepList.current.HandleOnClickStep(stepItem.StepItemMeta);
			}
		}
		else
		{
			StepList_PartItemMeta meta = DraggedPartItemMeta;
			if (meta != null && !meta.Part.IsSelected)
			{
				StepList.current.HandleOnClickPart(meta);
			}
		}

		StepList.current.AddOnAutoScrollMoveEvent(OnAutoScrollMove);
	}

	public new void OnDrag(Vector2 delta)
	{
		if (!mIsDragging || StepList.current == null)
		{
			return;
		}
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		mDragY += delta.y * ((root != null) ? root.pixelSizeAdjustment : 1f);
		StepList.current.CheckAutoScrollMove(mDragY);
		Highlight(UICamera.hoveredObject);
	}

	public new void OnDragEnd()
	{
		if (!mIsDragging)
		{
			return;
		}
		mIsDragging = false;
		mIsPressed = false;
		if (StepList.current == null)
		{
			return;
		}
		StepList.current.CheckAutoScrollMove(0f, true);
		StepList.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
		StepList.current.unhighlightItem();
		Drop(UICamera.hoveredObject);
	}

	/// <summary>
	/// The list scrolled by y under the pointer.
	/// </summary>
	void OnAutoScrollMove(float y)
	{
		mDragY += y;
	}

	StepList_PartItemMeta DraggedPartItemMeta
	{
		get
		{
			StepList_PartItem partItem = GetComponent<StepList_PartItem>();
			if (partItem != null) return partItem.PartItemMeta;
			StepList_SubModelItem subModelItem = GetComponent<StepList_SubModelItem>();
			if (subModelItem != null) return subModelItem.PartItemMeta;
			return null;
		}
	}

	static T Find<T>(GameObject go) where T : Component
	{
		return (go != null) ? go.GetComponentInParent<T>() : null;
	}

	/// <summary>
	/// Part row meta under the pointer (a part with a part of its own, not a placeholder).
	/// </summary>
	static StepList_PartItemMeta TargetPartItemMeta(GameObject go)
	{
		StepList_PartItem partItem = Find<StepList_PartItem>(go);
		if (partItem != null) return partItem.PartItemMeta;
		StepList_SubModelItem subModelItem = Find<StepList_SubModelItem>(go);
		if (subModelItem != null) return subModelItem.PartItemMeta;
		return null;
	}

	static Transform TargetPartRow(GameObject go)
	{
		StepList_PartItem partItem = Find<StepList_PartItem>(go);
		if (partItem != null) return partItem.transform;
		return Find<StepList_SubModelItem>(go).transform;
	}

	void Highlight(GameObject go)
	{
		StepList list = StepList.current;
		list.unhighlightItem();
		if (go == null || go.transform.IsChildOf(transform))
		{
			return;
		}

		bool isDraggingSteps = GetComponent<StepList_StepItem>() != null;
		StepList_StepItem stepItem = Find<StepList_StepItem>(go);
		StepList_PartItemMeta partItemMeta = TargetPartItemMeta(go);
		StepList_ItemForEmptyStep emptyItem = Find<StepList_ItemForEmptyStep>(go);
		StepList_AddStep addStep = Find<StepList_AddStep>(go);

		if (isDraggingSteps)
		{
			if (stepItem != null)
			{
				list.highlightItem(StepList.DragDropHighlightType.LineStep, stepItem.transform.localPosition.y);
			}
		}
		else if (partItemMeta != null)
		{
			list.highlightItem(StepList.DragDropHighlightType.LineItem, TargetPartRow(go).localPosition.y);
		}
		else if (stepItem != null)
		{
			list.highlightItem(StepList.DragDropHighlightType.Box, stepItem.transform.localPosition.y);
		}
		else if (emptyItem != null)
		{
			list.highlightItem(StepList.DragDropHighlightType.Box, emptyItem.transform.localPosition.y);
		}
		else if (addStep != null)
		{
			list.highlightItem(StepList.DragDropHighlightType.Box, addStep.transform.localPosition.y);
		}
	}

	void Drop(GameObject go)
	{
		if (go == null || go.transform.IsChildOf(transform))
		{
			return;
		}
		StepList list = StepList.current;

		StepList_StepItem stepItem = Find<StepList_StepItem>(go);
		StepList_PartItemMeta partItemMeta = TargetPartItemMeta(go);
		StepList_ItemForEmptyStep emptyItem = Find<StepList_ItemForEmptyStep>(go);
		StepList_AddStep addStep = Find<StepList_AddStep>(go);

		if (GetComponent<StepList_StepItem>() != null)
		{
			// Steps go after the step dropped on, or after the step of the row dropped on.
			if (stepItem != null)
			{
				list.MoveSelectedStepsToStep(stepItem.StepItemMeta);
			}
			else if (partItemMeta != null)
			{
				list.MoveSelectedStepsToStep(partItemMeta.ParentStepItemMeta);
			}
			else if (emptyItem != null && emptyItem.ParentStepItemMeta != null)
			{
				list.MoveSelectedStepsToStep(emptyItem.ParentStepItemMeta);
			}
			return;
		}

		if (SelectionManager.Instance.SelectingCount == 0)
		{
			return;
		}
		if (partItemMeta != null)
		{
			if (partItemMeta != DraggedPartItemMeta)
			{
				list.MoveSelectedBricksToBrick(partItemMeta);
			}
		}
		else if (stepItem != null)
		{
			list.MoveSelectedBricksToStep(stepItem.StepItemMeta);
		}
		else if (emptyItem != null && emptyItem.ParentStepItemMeta != null)
		{
			list.MoveSelectedBricksToStep(emptyItem.ParentStepItemMeta);
		}
		else if (addStep != null)
		{
			LDrawStep addedStep = BelleMexWrapper.Instance.addEmptyStep(false);
			BelleMexWrapper.Instance.updateStepInfo(addedStep, SelectionManager.Instance.SortedSelectingList);
		}
	}

	protected override void OnDisable()
	{
		if (mIsDragging && StepList.current != null)
		{
			StepList.current.CheckAutoScrollMove(0f, true);
			StepList.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
			StepList.current.unhighlightItem();
		}
		mIsDragging = false;
		mIsPressed = false;
	}
}
