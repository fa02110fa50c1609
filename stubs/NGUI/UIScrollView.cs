// Stands in for NGUI's UIScrollView: moves its content under a clipping panel, keeps it within bounds and
// keeps its scroll bars in step. Moves happen at once (no momentum or spring).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public enum ShowCondition
	{
		Always,
		OnlyIfNeeded,
		WhenDragging,
	}

	public delegate void OnDragNotification ();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	public bool iOSDragEmulation = true;
	public float scrollWheelFactor = 0.25f;
	public float momentumAmount = 35f;

	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	/// <summary>
	/// This field is never read in this stub, so the scroll bars are not faded in and out by this
	/// condition as NGUI does; disableDragIfFits, smoothDragStart, iOSDragEmulation and
	/// momentumAmount likewise have no effect here.
	/// </summary>
	public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;

	/// <summary>The direction of movement when movement is Custom.</summary>
	public Vector2 customMovement = new Vector2(1f, 0f);

	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	[System.NonSerialized] protected UIPanel mPanel;
	[System.NonSerialized] protected Bounds mBounds;
	[System.NonSerialized] protected bool mCalculatedBounds = false;
	[System.NonSerialized] protected bool mIgnoreCallbacks = false;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected bool mStarted = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging { get { return mPressed; } }

	/// <summary>The bounds of the content in the scroll view's space.</summary>
	public virtual Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>Whether the content is bigger than the view.</summary>
	public virtual bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			if (panel != null && panel.clipping == UIDrawCall.Clipping.SoftClip) size += panel.clipSoftness.x * 2f;
			return Mathf.RoundToInt(size - (panel != null ? panel.width : 0f)) > 0;
		}
	}

	public virtual bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (panel != null && panel.clipping == UIDrawCall.Clipping.SoftClip) size += panel.clipSoftness.y * 2f;
			return Mathf.RoundToInt(size - (panel != null ? panel.height : 0f)) > 0;
		}
	}

	protected virtual void Awake ()
	{
		mPanel = GetComponent<UIPanel>();
	}

	protected virtual void Start ()
	{
		mStarted = true;

		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars(true);
	}

	/// <summary>The content changed: its bounds are worked out again on next use.</summary>
	public void InvalidateBounds () { mCalculatedBounds = false; }

	/// <summary>Moves the content back inside the view; returns whether it moved.</summary>
	public bool RestrictWithinBounds (bool instant) { return RestrictWithinBounds(instant, true, true); }

	/// <summary>
	/// The instant argument is ignored: the content always jumps at once, where NGUI animates the
	/// return with a spring when instant is false.
	/// </summary>
	public bool RestrictWithinBounds (bool instant, bool horizontal, bool vertical)
	{
		if (panel == null) return false;

		Bounds b = bounds;
		Vector3 constraint = mPanel.CalculateConstrainOffset(b.min, b.max);

		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;

		if (constraint.sqrMagnitude > 0.1f)
		{
			MoveRelative(constraint);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Empty, since this stub has no spring; NGUI stops any running spring movement here.
	/// </summary>
	public void DisableSpring () { }

	/// <summary>Sets each scroll bar from where the content is.</summary>
	public void UpdateScrollbars () { UpdateScrollbars(true); }

	public virtual void UpdateScrollbars (bool recalculateBounds)
	{
		if (panel == null) return;

		if (horizontalScrollBar != null || verticalScrollBar != null)
		{
			if (recalculateBounds) mCalculatedBounds = false;

			Bounds b = bounds;
			Vector2 bmin = b.min;
			Vector2 bmax = b.max;

			if (horizontalScrollBar != null && bmax.x > bmin.x)
			{
				Vector4 clip = mPanel.finalClipRegion;
				int intViewSize = Mathf.RoundToInt(clip.z);
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = Mathf.Round(intViewSize * 0.5f);

				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.x;

				float contentSize = bmax.x - bmin.x;
				float viewSize = halfViewSize * 2f;
				float contentMin = (clip.x - halfViewSize) - bmin.x;
				float contentMax = bmax.x - (clip.x + halfViewSize);

				UpdateScrollbars(horizontalScrollBar, contentMin, contentMax, contentSize, viewSize, false);
			}

			if (verticalScrollBar != null && bmax.y > bmin.y)
			{
				Vector4 clip = mPanel.finalClipRegion;
				int intViewSize = Mathf.RoundToInt(clip.w);
				if ((intViewSize & 1) != 0) intViewSize -= 1;
				float halfViewSize = Mathf.Round(intViewSize * 0.5f);

				if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) halfViewSize -= mPanel.clipSoftness.y;

				float contentSize = bmax.y - bmin.y;
				float viewSize = halfViewSize * 2f;
				float contentMin = (clip.y - halfViewSize) - bmin.y;
				float contentMax = bmax.y - (clip.y + halfViewSize);

				UpdateScrollbars(verticalScrollBar, contentMin, contentMax, contentSize, viewSize, true);
			}
		}
		else if (recalculateBounds)
		{
			mCalculatedBounds = false;
		}
	}

	protected virtual void UpdateScrollbars (UIProgressBar slider, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
	{
		if (slider == null) return;

		mIgnoreCallbacks = true;
		{
			float contentPadding;

			if (viewSize < contentSize)
			{
				contentMin = Mathf.Clamp01(contentMin / contentSize);
				contentMax = Mathf.Clamp01(contentMax / contentSize);

				contentPadding = contentMin + contentMax;
				slider.value = inverted ? ((contentPadding > 0.001f) ? 1f - contentMin / contentPadding : 0f) :
					((contentPadding > 0.001f) ? contentMin / contentPadding : 1f);
			}
			else
			{
				contentMin = Mathf.Clamp01(-contentMin / contentSize);
				contentMax = Mathf.Clamp01(-contentMax / contentSize);

				contentPadding = contentMin + contentMax;
				slider.value = inverted ? ((contentPadding > 0.001f) ? 1f - contentMin / contentPadding : 0f) :
					((contentPadding > 0.001f) ? contentMin / contentPadding : 1f);

				if (contentSize > 0)
				{
					contentMin = Mathf.Clamp01(contentMin / contentSize);
					contentMax = Mathf.Clamp01(contentMax / contentSize);
					contentPadding = contentMin + contentMax;
				}
			}

			UIScrollBar sb = slider as UIScrollBar;
			if (sb != null) sb.barSize = 1f - contentPadding;
		}
		mIgnoreCallbacks = false;
	}

	/// <summary>Scrolls so that (x, y) of the content (0 to 1 each, y from the top) shows.</summary>
	public virtual void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;

		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = mPanel.finalClipRegion;

		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;

		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (canMoveHorizontally) pos.x += clip.x - ox;
			if (canMoveVertically) pos.y += clip.y - oy;
			transform.localPosition = pos;
		}

		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;

		Vector4 cr = mPanel.baseClipRegion;
		mPanel.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);

		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Scrolls back to the content's start (its pivot).</summary>
	public void ResetPosition ()
	{
		if (NGUITools.GetActive(this))
		{
			mCalculatedBounds = false;
			Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);

			SetDragAmount(pv.x, 1f - pv.y, false);
			SetDragAmount(pv.x, 1f - pv.y, true);
		}
	}

	/// <summary>Moves the content to where the scroll bars say.</summary>
	public void UpdatePosition ()
	{
		if (!mIgnoreCallbacks && (horizontalScrollBar != null || verticalScrollBar != null))
		{
			mIgnoreCallbacks = true;
			mCalculatedBounds = false;
			Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
			float x = (horizontalScrollBar != null) ? horizontalScrollBar.value : pv.x;
			float y = (verticalScrollBar != null) ? verticalScrollBar.value : 1f - pv.y;
			SetDragAmount(x, y, false);
			UpdateScrollbars(true);
			mIgnoreCallbacks = false;
		}
	}

	public void OnScrollBar ()
	{
		if (!mIgnoreCallbacks)
		{
			mIgnoreCallbacks = true;
			float x = (horizontalScrollBar != null) ? horizontalScrollBar.value : 0f;
			float y = (verticalScrollBar != null) ? verticalScrollBar.value : 0f;
			SetDragAmount(x, y, false);
			mIgnoreCallbacks = false;
		}
	}

	/// <summary>Moves the content by relative (in its own space) and the clipping region the other way.</summary>
	public virtual void MoveRelative (Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = mPanel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			mPanel.clipOffset = co;
		}
		UpdateScrollbars(false);
	}

	public void MoveAbsolute (Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>
	/// The mouse wheel: a turn of delta moves the content by delta times scrollWheelFactor of the view
	/// (up shows what is above), kept within the content.
	/// </summary>
	public void Scroll (float delta)
	{
		// NGUI adds delta to a pending amount that later frames play out as momentum; this stub
		// moves at once by a fraction of the view and fires onMomentumMove and onStoppedMoving
		// straight away.
		if (enabled && NGUITools.GetActive(gameObject) && scrollWheelFactor != 0f && panel != null)
		{
			Vector2 view = mPanel.GetViewSize();
			Vector3 offset = Vector3.zero;
			float amount = delta * scrollWheelFactor;

			if (movement == Movement.Horizontal) offset.x = amount * view.x;
			else if (movement == Movement.Vertical) offset.y = -amount * view.y;
			else if (movement == Movement.Unrestricted) offset.y = -amount * view.y;
			else
			{
				offset.x = amount * customMovement.x * view.x;
				offset.y = -amount * customMovement.y * view.y;
			}

			if (offset.sqrMagnitude < 0.0001f) return;

			MoveRelative(offset);
			if (restrictWithinPanel) RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
			if (onMomentumMove != null) onMomentumMove();
			if (onStoppedMoving != null) onStoppedMoving();
		}
	}

	/// <summary>Drags the content by delta screen pixels in the allowed directions.</summary>
	public void Drag (Vector2 delta)
	{
		// NGUI's drag follows the pointer by raycasting onto the panel's plane and builds
		// momentum; here delta is only scaled by the root's pixelSizeAdjustment, so 10 pixels with
		// an adjustment of 1.5 move the content 15 units.
		if (!enabled || !NGUITools.GetActive(gameObject)) return;

		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float adj = (root != null) ? root.pixelSizeAdjustment : 1f;
		Vector3 offset = new Vector3(delta.x * adj, delta.y * adj, 0f);

		if (movement == Movement.Horizontal) offset.y = 0f;
		else if (movement == Movement.Vertical) offset.x = 0f;
		else if (movement == Movement.Custom)
		{
			offset.x *= customMovement.x;
			offset.y *= customMovement.y;
		}

		MoveRelative(offset);
		// With the default MomentumAndSpring, the content can be dragged past its bounds here and
		// is only pulled back, at once, by Press(false), where NGUI springs it back over time.
		if (restrictWithinPanel && dragEffect != DragEffect.MomentumAndSpring) RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
	}

	public void Press (bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;

		if (pressed)
		{
			mPressed = true;
			mCalculatedBounds = false;
			if (onDragStarted != null) onDragStarted();
		}
		else if (mPressed)
		{
			mPressed = false;
			if (restrictWithinPanel) RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
			if (onDragFinished != null) onDragFinished();
			if (onStoppedMoving != null) onStoppedMoving();
		}
	}
}
