// Stands in for NGUI's drag helpers: UIDragObject (drags a target, kept within a panel or a widget),
// UIDragResize (drags a widget's side or corner), UIDragDropItem (the base of draggable items) and
// UIDragDropRoot (where dragged items go while dragged). They act on the events UICamera sends.
using System.Collections.Generic;
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	// These are not serialized here, so that AddComponent leaves them null: NGUI reads null as this
	// object (target) or no region.

	/// <summary>What is moved (this object when not set).</summary>
	[System.NonSerialized] public Transform target;

	/// <summary>The panel the content is kept in when restrictWithinPanel is set.</summary>
	[System.NonSerialized] public UIPanel panelRegion;

	/// <summary>When set, the content is kept within this widget instead of the panel.</summary>
	[System.NonSerialized] public UIWidget widgetRegion;

	public Vector3 scrollMomentum = Vector3.zero;
	public bool restrictWithinPanel = false;

	/// <summary>The rectangle that is kept in the region (the target's widgets when not set).</summary>
	public UIRect contentRect = null;

	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public float momentumAmount = 35f;

	/// <summary>Scales the drag on each axis (0 locks an axis).</summary>
	public Vector3 dragMovement { get { return scale; } set { scale = value; } }

	[SerializeField] protected Vector3 scale = new Vector3(1f, 1f, 0f);

	[System.NonSerialized] bool mPressed = false;
	[System.NonSerialized] int mTouchID = 0;

	void OnEnable ()
	{
		if (target == null) target = transform;
	}

	void OnPress (bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || target == null) return;

		if (pressed)
		{
			if (!mPressed)
			{
				mTouchID = UICamera.currentTouchID;
				mPressed = true;
			}
		}
		else if (mPressed && mTouchID == UICamera.currentTouchID)
		{
			mPressed = false;
			ConstrainToRegion();
		}
	}

	void OnDrag (Vector2 delta)
	{
		if (mPressed && mTouchID == UICamera.currentTouchID && enabled && NGUITools.GetActive(gameObject) && target != null)
		{
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

			UIRoot root = NGUITools.FindInParents<UIRoot>(target);
			float adj = (root != null) ? root.pixelSizeAdjustment : 1f;
			Vector3 offset = new Vector3(delta.x * adj * scale.x, delta.y * adj * scale.y, 0f);
			Move(offset);
			ConstrainToRegion();
		}
	}

	/// <summary>Moves the target by offset in interface units (the root's space).</summary>
	void Move (Vector3 offset)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(target);
		Transform parent = target.parent;

		if (root != null && parent != null)
		{
			Vector3 world = root.transform.TransformVector(offset);
			target.localPosition += parent.InverseTransformVector(world);
		}
		else target.localPosition += offset;
	}

	/// <summary>Keeps the content within the widget region or, when restricted, the panel region.</summary>
	void ConstrainToRegion ()
	{
		Transform space;
		Vector2 minArea, maxArea;

		if (widgetRegion != null)
		{
			space = widgetRegion.cachedTransform;
			Vector3[] c = widgetRegion.localCorners;
			minArea = c[0];
			maxArea = c[2];
		}
		else if (restrictWithinPanel && panelRegion != null)
		{
			space = panelRegion.cachedTransform;
			Vector4 cr = panelRegion.finalClipRegion;
			minArea = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
			maxArea = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
		}
		else return;

		Bounds b;

		if (contentRect != null)
		{
			Vector3[] wc = contentRect.worldCorners;
			b = new Bounds(space.InverseTransformPoint(wc[0]), Vector3.zero);
			for (int i = 1; i < 4; ++i) b.Encapsulate(space.InverseTransformPoint(wc[i]));
		}
		else b = NGUIMath.CalculateRelativeWidgetBounds(space, target);

		Vector2 offset = NGUIMath.ConstrainRect(b.min, b.max, minArea, maxArea);

		if (offset.sqrMagnitude > 0.001f)
		{
			Vector3 world = space.TransformVector(new Vector3(offset.x, offset.y, 0f));
			Transform parent = target.parent;
			target.localPosition += (parent != null) ? parent.InverseTransformVector(world) : world;
		}
	}

	/// <summary>Moves the target back inside its region at once.</summary>
	public void CancelMovement () { ConstrainToRegion(); }

	public void CancelSpring () { }
}

public class UIDragResize : MonoBehaviour
{
	/// <summary>The widget resized.</summary>
	public UIWidget target;

	/// <summary>The side or corner of the target that this handle drags.</summary>
	public UIWidget.Pivot pivot = UIWidget.Pivot.BottomRight;

	public int minWidth = 100;
	public int minHeight = 100;
	public int maxWidth = 100000;
	public int maxHeight = 100000;

	/// <summary>When set, the target's anchors are brought up to date after each resize.</summary>
	public bool updateAnchors = false;

	/// <summary>When set, the target keeps the width to height ratio it had when the drag started.</summary>
	public bool maintainRatio = false;

	[System.NonSerialized] bool mDragging = false;
	[System.NonSerialized] float mRatio = 1f;

	void OnDragStart ()
	{
		if (target != null)
		{
			mDragging = true;
			mRatio = (float)target.width / Mathf.Max(1, target.height);
		}
	}

	void OnDrag (Vector2 delta)
	{
		if (!mDragging || target == null) return;

		UIRoot root = NGUITools.FindInParents<UIRoot>(target.gameObject);
		float adj = (root != null) ? root.pixelSizeAdjustment : 1f;
		Vector3 offset = new Vector3(delta.x * adj, delta.y * adj, 0f);

		// From the root's units into the target's parent's space.
		Transform parent = target.cachedTransform.parent;
		if (root != null && parent != null) offset = parent.InverseTransformVector(root.transform.TransformVector(offset));

		if (maintainRatio && mRatio > 0f) ResizeKeepingRatio(offset);
		else NGUIMath.ResizeWidget(target, pivot, offset.x, offset.y, minWidth, minHeight, maxWidth, maxHeight);
		if (updateAnchors) target.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
	}

	void OnDragEnd () { mDragging = false; }

	/// <summary>
	/// Resizes from the dragged side or corner and makes the other dimension follow the ratio: a side
	/// keeps the top or the left edge where it is, a corner keeps the opposite corner.
	/// </summary>
	void ResizeKeepingRatio (Vector3 o)
	{
		float gw, gh;

		switch (pivot)
		{
			case UIWidget.Pivot.Left:
				gw = -o.x; gh = gw / mRatio;
				NGUIMath.AdjustWidget(target, -gw, -gh, 0f, 0f, minWidth, minHeight, maxWidth, maxHeight);
				break;
			case UIWidget.Pivot.Right:
				gw = o.x; gh = gw / mRatio;
				NGUIMath.AdjustWidget(target, 0f, -gh, gw, 0f, minWidth, minHeight, maxWidth, maxHeight);
				break;
			case UIWidget.Pivot.Top:
				gh = o.y; gw = gh * mRatio;
				NGUIMath.AdjustWidget(target, 0f, 0f, gw, gh, minWidth, minHeight, maxWidth, maxHeight);
				break;
			case UIWidget.Pivot.Bottom:
				gh = -o.y; gw = gh * mRatio;
				NGUIMath.AdjustWidget(target, 0f, -gh, gw, 0f, minWidth, minHeight, maxWidth, maxHeight);
				break;
			case UIWidget.Pivot.Center:
				NGUIMath.ResizeWidget(target, pivot, o.x, o.y, minWidth, minHeight, maxWidth, maxHeight);
				break;
			default:
			{
				float sx = (pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.BottomLeft) ? -1f : 1f;
				float sy = (pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.TopRight) ? 1f : -1f;
				gw = sx * o.x;
				gh = sy * o.y;
				if (Mathf.Abs(gw) >= Mathf.Abs(gh) * mRatio) gh = gw / mRatio;
				else gw = gh * mRatio;

				float left = (sx < 0f) ? -gw : 0f;
				float right = (sx > 0f) ? gw : 0f;
				float bottom = (sy < 0f) ? -gh : 0f;
				float top = (sy > 0f) ? gh : 0f;
				NGUIMath.AdjustWidget(target, left, bottom, right, top, minWidth, minHeight, maxWidth, maxHeight);
				break;
			}
		}
	}
}

public class UIDragDropRoot : MonoBehaviour
{
	/// <summary>Where dragged items are moved while dragged.</summary>
	static public Transform root;

	void OnEnable () { root = transform; }

	void OnDisable () { if (root == transform) root = null; }
}

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	/// <summary>The items being dragged.</summary>
	static public List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	public Restriction restriction = Restriction.None;

	/// <summary>When set, a copy is dragged and the item stays.</summary>
	public bool cloneOnDrag = false;

	public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Transform mParent;
	[System.NonSerialized] protected Collider mCollider;
	[System.NonSerialized] protected UIButton mButton;
	[System.NonSerialized] protected UIRoot mRoot;
	[System.NonSerialized] protected UIGrid mGrid;
	[System.NonSerialized] protected UITable mTable;
	[System.NonSerialized] protected float mDragStartTime = 0f;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected bool mDragging = false;
	[System.NonSerialized] protected UICamera.MouseOrTouch mTouch;

	static public bool IsDragged (GameObject go)
	{
		foreach (UIDragDropItem drag in draggedItems)
			if (drag.gameObject == go) return true;
		return false;
	}

	protected virtual void Awake ()
	{
		mTrans = transform;
		mCollider = gameObject.GetComponent<Collider>();
	}

	protected virtual void OnEnable () { }

	protected virtual void OnDisable ()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	protected virtual void Start ()
	{
		mButton = GetComponent<UIButton>();
	}

	protected virtual void OnPress (bool isPressed)
	{
		if (!interactable || UICamera.currentTouchID == UICamera.kMouseRight || UICamera.currentTouchID == UICamera.kMouseMiddle) return;

		if (isPressed)
		{
			if (!mPressed)
			{
				mTouch = UICamera.currentTouch;
				mDragStartTime = RealTime.time + pressAndHoldDelay;
				mPressed = true;
			}
		}
		else if (mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			mTouch = null;
		}
	}

	protected virtual void Update ()
	{
		if (restriction == Restriction.PressAndHold)
		{
			if (mPressed && !mDragging && mDragStartTime < RealTime.time)
				StartDragging();
		}
	}

	protected virtual void OnDragStart ()
	{
		if (!interactable) return;
		if (!enabled || mTouch != UICamera.currentTouch) return;

		if (restriction != Restriction.None)
		{
			if (restriction == Restriction.Horizontal)
			{
				Vector2 delta = mTouch.totalDelta;
				if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y)) return;
			}
			else if (restriction == Restriction.Vertical)
			{
				Vector2 delta = mTouch.totalDelta;
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) return;
			}
			else if (restriction == Restriction.PressAndHold)
			{
				return;
			}
		}
		StartDragging();
	}

	public virtual void StartDragging ()
	{
		if (!interactable) return;

		if (!mDragging)
		{
			if (cloneOnDrag)
			{
				mPressed = false;
				GameObject clone = NGUITools.AddChild(transform.parent.gameObject, gameObject);
				clone.transform.localPosition = transform.localPosition;
				clone.transform.localRotation = transform.localRotation;
				clone.transform.localScale = transform.localScale;

				UIButtonColor bc = clone.GetComponent<UIButtonColor>();
				if (bc != null) bc.defaultColor = GetComponent<UIButtonColor>().defaultColor;

				if (mTouch != null && mTouch.pressed == gameObject)
				{
					mTouch.current = clone;
					mTouch.pressed = clone;
					mTouch.dragged = clone;
					mTouch.last = clone;
				}

				UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
				item.mTouch = mTouch;
				item.mPressed = true;
				item.mDragging = true;
				item.Start();
				item.OnClone(gameObject);
				item.OnDragDropStart();

				if (UICamera.currentTouch == null)
					UICamera.currentTouch = mTouch;

				mTouch = null;

				UICamera.Notify(gameObject, "OnPress", false);
				UICamera.Notify(gameObject, "OnHover", false);
			}
			else
			{
				mDragging = true;
				OnDragDropStart();
			}
		}
	}

	protected virtual void OnClone (GameObject original) { }

	protected virtual void OnDrag (Vector2 delta)
	{
		if (!interactable) return;
		if (!mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		OnDragDropMove(delta * ((mRoot != null) ? mRoot.pixelSizeAdjustment : 1f));
	}

	protected virtual void OnDragEnd ()
	{
		if (!interactable) return;
		if (!enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging (GameObject go)
	{
		if (mDragging)
		{
			mDragging = false;
			OnDragDropRelease(go);
		}
	}

	/// <summary>The drag begins: the item leaves its grid or table for the drag-drop root.</summary>
	protected virtual void OnDragDropStart ()
	{
		if (!draggedItems.Contains(this))
			draggedItems.Add(this);

		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;

		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		if (UIDragDropRoot.root != null)
			mTrans.parent = UIDragDropRoot.root;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		TweenPosition tp = GetComponent<TweenPosition>();
		if (tp != null) tp.enabled = false;

		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;

		NGUITools.MarkParentAsChanged(gameObject);

		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	/// <summary>Moves the item by delta (interface units).</summary>
	protected virtual void OnDragDropMove (Vector2 delta)
	{
		mTrans.localPosition += mTrans.InverseTransformDirection((Vector3)delta);
	}

	/// <summary>The drag ends over surface: the item goes back under its parent (a clone is destroyed).</summary>
	protected virtual void OnDragDropRelease (GameObject surface)
	{
		if (!cloneOnDrag)
		{
			if (mButton != null) mButton.isEnabled = true;
			else if (mCollider != null) mCollider.enabled = true;

			mTrans.parent = mParent;

			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;

			mParent = mTrans.parent;
			mGrid = NGUITools.FindInParents<UIGrid>(mParent);
			mTable = NGUITools.FindInParents<UITable>(mParent);

			NGUITools.MarkParentAsChanged(gameObject);

			if (mTable != null) mTable.repositionNow = true;
			if (mGrid != null) mGrid.repositionNow = true;
		}
		else NGUITools.Destroy(gameObject);

		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd () { draggedItems.Remove(this); }
}
