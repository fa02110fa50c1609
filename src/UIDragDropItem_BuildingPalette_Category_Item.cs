using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dragging of a building palette category row to change the category order. The row's title
/// forwards its press and drag events here. Dropped on another category of the same mode, the
/// dragged category takes that category's place; the order is kept in the preferences' custom
/// order and the palette is redrawn.
/// </summary>
public class UIDragDropItem_BuildingPalette_Category_Item : UIDragDropItem
{
	bool mIsPressed = false;
	bool mIsDragging = false;
	/// <summary>
	/// Pointer height in the palette's content space, moved by the drag and by auto-scrolling.
	/// </summary>
	float mDragY = 0f;

	public new void OnPress(bool isPressed)
	{
		mIsPressed = isPressed;
	}

	public new void OnDragStart()
	{
		if (BuildingPalette_Category.current == null || mIsDragging || !mIsPressed || Categories(DraggedBucket) == null)
		{
			return;
		}
		mIsDragging = true;
		mDragY = transform.localPosition.y;
		BuildingPalette_Category.current.AddOnAutoScrollMoveEvent(OnAutoScrollMove);
	}

	public new void OnDrag(Vector2 delta)
	{
		if (!mIsDragging || BuildingPalette_Category.current == null)
		{
			return;
		}
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		mDragY += delta.y * ((root != null) ? root.pixelSizeAdjustment : 1f);
		BuildingPalette_Category.current.CheckAutoScrollMove(mDragY);

		BuildingPalette_Category.current.unhighlightItem();
		BuildingPalette_CategoryItem target = Target(UICamera.hoveredObject);
		if (target != null)
		{
			BuildingPalette_Category.current.highlightItem(BuildingPalette_Category.DragDropHighlightType.LineMainCategory, target.transform.localPosition.y);
		}
	}

	public new void OnDragEnd()
	{
		if (!mIsDragging)
		{
			return;
		}
		mIsDragging = false;
		mIsPressed = false;
		if (BuildingPalette_Category.current == null)
		{
			return;
		}
		BuildingPalette_Category.current.CheckAutoScrollMove(0f, true);
		BuildingPalette_Category.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
		BuildingPalette_Category.current.unhighlightItem();

		BuildingPalette_CategoryItem target = Target(UICamera.hoveredObject);
		if (target != null)
		{
			MoveBucket(DraggedBucket, target.Bucket);
		}
	}

	void OnAutoScrollMove(float y)
	{
		mDragY += y;
	}

	Bucket DraggedBucket
	{
		get
		{
			BuildingPalette_CategoryItem item = GetComponent<BuildingPalette_CategoryItem>();
			return (item != null) ? item.Bucket : null;
		}
	}

	/// <summary>
	/// The category list of the current mode when it holds bucket, else null.
	/// </summary>
	static List<Bucket> Categories(Bucket bucket)
	{
		if (bucket == null)
		{
			return null;
		}
		List<Bucket> list = (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BricksLife) ?
			BucketLibrary.Instance.CategoriesForBLMode : BucketLibrary.Instance.CategoriesForXPMode;
		return list.Contains(bucket) ? list : null;
	}

	/// <summary>
	/// Another category row of the same list under the pointer.
	/// </summary>
	BuildingPalette_CategoryItem Target(GameObject go)
	{
		if (go == null)
		{
			return null;
		}
		BuildingPalette_CategoryItem item = go.GetComponentInParent<BuildingPalette_CategoryItem>();
		if (item == null || item.gameObject == gameObject || item.Bucket == null)
		{
			return null;
		}
		List<Bucket> list = Categories(DraggedBucket);
		return (list != null && list.Contains(item.Bucket)) ? item : null;
	}

	static void MoveBucket(Bucket moving, Bucket target)
	{
		List<Bucket> list = Categories(moving);
		if (list == null || moving == target || !list.Contains(target))
		{
			return;
		}
		list.Remove(moving);
		list.Insert(list.IndexOf(target), moving);
		for (int i = 0; i < list.Count; ++i)
		{
			list[i].SortingIndex = i;
		}
		Preferences.Instance.BucketLibrary_CustomOrderConfig.UpadateCustomOrder();
		BucketLibrary.Instance.NotifyCategoryChanged();
	}

	protected override void OnDisable()
	{
		if (mIsDragging && BuildingPalette_Category.current != null)
		{
			BuildingPalette_Category.current.CheckAutoScrollMove(0f, true);
			BuildingPalette_Category.current.RemoveOnAutoScrollMoveEvent(OnAutoScrollMove);
			BuildingPalette_Category.current.unhighlightItem();
		}
		mIsDragging = false;
	}
}
