// Stands in for NGUI's UIProgressBar, UISlider and UIScrollBar: a value from 0 to 1 (and a bar size for
// the scroll bar) with an onChange list. The foreground widget is sized to the value (the scroll bar's
// thumb to the bar size, and placed by the value); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	/// <summary>The bar whose onChange is running.</summary>
	static public UIProgressBar current;

	public delegate void OnDragFinished ();
	public OnDragFinished onDragFinished;

	// Not serialized here, so that AddComponent leaves it null: NGUI reads null as no thumb and no bar widgets.
	[System.NonSerialized] public Transform thumb;

	[System.NonSerialized] protected UIWidget mBG;
	[System.NonSerialized] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

	/// <summary>More than 1: the value snaps to that many evenly spaced steps.</summary>
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[System.NonSerialized] protected bool mStarted = false;

	public UIWidget foregroundWidget { get { return mFG; } set { if (mFG != value) { mFG = value; ForceUpdate(); } } }
	public UIWidget backgroundWidget { get { return mBG; } set { if (mBG != value) { mBG = value; ForceUpdate(); } } }

	public FillDirection fillDirection { get { return mFill; } set { if (mFill != value) { mFill = value; ForceUpdate(); } } }

	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
		}
	}

	/// <summary>Sets the value (0 to 1); a change runs onChange when notify is set and the bar is active.</summary>
	public void Set (float input, bool notify = true)
	{
		float val = Mathf.Clamp01(input);

		if (mValue != val)
		{
			float before = value;
			mValue = val;

			if (before != value)
			{
				if (notify && NGUITools.GetActive(this) && current == null)
				{
					current = this;
					try
					{
						EventDelegate.Execute(onChange);
					}
					finally
					{
						current = null;
					}
				}
				ForceUpdate();
			}
		}
	}

	/// <summary>Starts the bar (the engine does this before its first update); from then on it takes values.</summary>
	public void Start () { mStarted = true; OnStart(); ForceUpdate(); }

	protected virtual void OnStart () { }

	/// <summary>Whether the bar has started and takes values.</summary>
	public bool IsUpdated { get { return mStarted; } }

	protected bool isHorizontal { get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; } }
	protected bool isInverted { get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; } }

	/// <summary>Sizes the foreground widget to the value.</summary>
	public virtual void ForceUpdate ()
	{
		if (mFG == null || mBG == null) return;

		bool horizontal = isHorizontal;
		float v = value;

		if (horizontal) mFG.width = Mathf.Max(mFG.minWidth, Mathf.RoundToInt(mBG.width * v));
		else mFG.height = Mathf.Max(mFG.minHeight, Mathf.RoundToInt(mBG.height * v));
	}
}

public class UISlider : UIProgressBar
{
	void OnPress (bool pressed) { }

	/// <summary>Dragging along the background moves the value by the part of its length dragged.</summary>
	void OnDrag (Vector2 delta)
	{
		if (!enabled || mBG == null) return;

		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float adj = (root != null) ? root.pixelSizeAdjustment : 1f;

		switch (mFill)
		{
			case FillDirection.LeftToRight: value = mValue + delta.x * adj / Mathf.Max(1, mBG.width); break;
			case FillDirection.RightToLeft: value = mValue - delta.x * adj / Mathf.Max(1, mBG.width); break;
			case FillDirection.BottomToTop: value = mValue + delta.y * adj / Mathf.Max(1, mBG.height); break;
			case FillDirection.TopToBottom: value = mValue - delta.y * adj / Mathf.Max(1, mBG.height); break;
		}
	}

	void OnKey (KeyCode key)
	{
		if (!enabled) return;
		float step = (numberOfSteps > 1f) ? 1f / (numberOfSteps - 1) : 0.125f;
		bool horizontal = isHorizontal, inverted = isInverted;

		if (horizontal && key == KeyCode.LeftArrow) value = mValue + (inverted ? step : -step);
		else if (horizontal && key == KeyCode.RightArrow) value = mValue + (inverted ? -step : step);
		else if (!horizontal && key == KeyCode.DownArrow) value = mValue + (inverted ? step : -step);
		else if (!horizontal && key == KeyCode.UpArrow) value = mValue + (inverted ? -step : step);
	}
}

public class UIScrollBar : UISlider
{
	[SerializeField] protected float mSize = 1f;

	/// <summary>The part of the content that is in view (0 to 1).</summary>
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);

			if (mSize != val)
			{
				mSize = val;
				ForceUpdate();
			}
		}
	}

	[System.NonSerialized] float mOffset = 0f;

	/// <summary>As NGUI's: a foreground with a collider of its own is the thumb that the pointer drags.</summary>
	protected override void OnStart ()
	{
		if (mFG == null || mBG == null || mFG.gameObject == gameObject || mFG.GetComponent<Collider>() == null) return;
		UIEventListener fgl = UIEventListener.Get(mFG.gameObject);
		fgl.onPress += delegate(GameObject go, bool isPressed) { if (isPressed) mOffset = value - ScreenToValue(UICamera.lastEventPosition); };
		fgl.onDrag += delegate(GameObject go, Vector2 delta) { value = mOffset + ScreenToValue(UICamera.lastEventPosition); };
		mFG.autoResizeBoxCollider = true;
		mFG.ResizeCollider();
	}

	/// <summary>The value that puts the thumb's centre under the screen point, as NGUI's LocalToValue gives it.</summary>
	float ScreenToValue (Vector2 screenPos)
	{
		Transform trans = mBG.cachedTransform;
		Plane plane = new Plane(trans.rotation * Vector3.back, trans.position);
		Ray ray = UICamera.currentCamera.ScreenPointToRay(screenPos);
		float dist;
		if (!plane.Raycast(ray, out dist)) return value;
		Vector3 p = trans.InverseTransformPoint(ray.GetPoint(dist));
		Vector3[] c = mBG.localCorners;
		bool horizontal = isHorizontal;
		float half = mSize * 0.5f, at = horizontal ? p.x : p.y;
		float v0 = horizontal ? Mathf.Lerp(c[0].x, c[2].x, half) : Mathf.Lerp(c[0].y, c[1].y, half);
		float v1 = horizontal ? Mathf.Lerp(c[0].x, c[2].x, 1f - half) : Mathf.Lerp(c[0].y, c[1].y, 1f - half);
		if (v1 == v0) return value;
		return isInverted ? (v1 - at) / (v1 - v0) : (at - v0) / (v1 - v0);
	}

	/// <summary>Sizes the thumb to the bar size and puts it where NGUI draws it, its centre at the value's place.</summary>
	public override void ForceUpdate ()
	{
		if (mFG == null || mBG == null) return;

		bool horizontal = isHorizontal;
		if (horizontal) mFG.width = Mathf.Max(mFG.minWidth, Mathf.RoundToInt(mBG.width * mSize));
		else mFG.height = Mathf.Max(mFG.minHeight, Mathf.RoundToInt(mBG.height * mSize));
		if (mFG.gameObject == gameObject) return;

		float half = mSize * 0.5f, at = Mathf.Lerp(half, 1f - half, value);
		if (isInverted) at = 1f - at;
		Vector3[] c = mBG.worldCorners;
		Vector3 centre = horizontal ? Vector3.Lerp(Vector3.Lerp(c[0], c[1], 0.5f), Vector3.Lerp(c[3], c[2], 0.5f), at)
			: Vector3.Lerp(Vector3.Lerp(c[0], c[3], 0.5f), Vector3.Lerp(c[1], c[2], 0.5f), at);
		mFG.cachedTransform.position += centre - mFG.worldCenter;
	}
}
