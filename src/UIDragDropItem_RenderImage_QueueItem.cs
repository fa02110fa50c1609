using UnityEngine;

/// <summary>
/// Dragging of render queue rows to change the order of waiting jobs. The row's parts forward the
/// press and the drag start here; the drag then follows the pointer until the button is released.
/// The selection (with the pressed row) moves before the row it is dropped on, or to the end when
/// dropped below the rows. A selection holding jobs that already started cannot move: the queue
/// shows its warning instead.
/// </summary>
public class UIDragDropItem_RenderImage_QueueItem : UIDragDropItem
{
	bool mIsPressed = false;
	bool mIsDragging = false;
	bool mIsWarning = false;

	public new void OnPress(bool isPressed)
	{
		mIsPressed = isPressed;
	}

	public new void OnDragStart()
	{
		RenderImage_Queue queue = RenderImage_Queue.Current;
		RenderImage_QueueItem row = GetComponent<RenderImage_QueueItem>();
		if (queue == null || row == null || row.ItemMeta == null || !mIsPressed || mIsDragging || mIsWarning)
		{
			return;
		}

		// What is dragged is the selection, so the pressed row joins it first.
		if (!queue.IsSelectedItem(row.ItemMeta))
		{
			queue.OnClickTableRow(row.ItemMeta);
		}

		if (!queue.IsSelectedDraggable())
		{
			queue.ShowDragWarning(transform);
			mIsWarning = true;
			return;
		}

		mIsDragging = true;
		queue.IsDragging = true;
	}

	/// <summary>
	/// Pointer height in the queue panel's space, measured from the panel's bottom as
	/// CheckAutoScrollMove takes it.
	/// </summary>
	float PointerY(RenderImage_Queue queue)
	{
		Camera cam = (UICamera.currentCamera != null) ? UICamera.currentCamera : Camera.main;
		if (cam == null)
		{
			return 0f;
		}
		Vector3 world = cam.ScreenToWorldPoint(Input.mousePosition);
		Vector3 local = queue.uiPanel.transform.InverseTransformPoint(world);
		return local.y + queue.scrollViewWidget.height * 0.5f;
	}

	/// <summary>
	/// The queue row under the pointer, or null.
	/// </summary>
	static RenderImage_QueueItem Target(GameObject hovered)
	{
		return (hovered != null) ? hovered.GetComponentInParent<RenderImage_QueueItem>() : null;
	}

	protected override void Update()
	{
		if (!mIsDragging && !mIsWarning)
		{
			return;
		}
		RenderImage_Queue queue = RenderImage_Queue.Current;
		bool isReleased = !Input.GetMouseButton(0);

		if (mIsWarning)
		{
			if (isReleased)
			{
				mIsWarning = false;
				mIsPressed = false;
				if (queue != null)
				{
					queue.FadeOutDragWarning();
				}
			}
			return;
		}
		if (queue == null)
		{
			mIsDragging = false;
			return;
		}

		GameObject hovered = UICamera.hoveredObject;
		RenderImage_QueueItem target = Target(hovered);

		if (!isReleased)
		{
			queue.CheckAutoScrollMove(PointerY(queue));
			if (target != null && target != GetComponent<RenderImage_QueueItem>())
			{
				Bounds bounds = target.GetComponent<UIWidget>().CalculateBounds(queue.scrollView.transform);
				queue.highlightItem(bounds.max.y);
			}
			else
			{
				queue.unhighlightItem();
			}
			return;
		}

		// Released: drop.
		StopDrag(queue);
		if (target != null)
		{
			if (target != GetComponent<RenderImage_QueueItem>())
			{
				queue.OnMoveItems(target.ItemMeta);
			}
		}
		else if (hovered != null && hovered.GetComponentInParent<RenderImage_Queue>() == queue)
		{
			// Below the last row: to the end.
			queue.OnMoveItems(null);
		}
	}

	void StopDrag(RenderImage_Queue queue)
	{
		mIsDragging = false;
		mIsPressed = false;
		queue.CheckAutoScrollMove(0f, true);
		queue.unhighlightItem();
		queue.IsDragging = false;
	}

	protected override void OnDisable()
	{
		if (mIsDragging && RenderImage_Queue.Current != null)
		{
			StopDrag(RenderImage_Queue.Current);
		}
		mIsDragging = false;
		mIsWarning = false;
		mIsPressed = false;
	}
}
