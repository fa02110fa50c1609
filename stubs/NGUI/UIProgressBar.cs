// Stands in for NGUI's UIProgressBar, UISlider and UIScrollBar: a value from 0 to 1 (and a bar size for
// the scroll bar) with an onChange list. The foreground widget is sized to the value; nothing is drawn.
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
	public void Start () { mStarted = true; ForceUpdate(); }

	/// <summary>Whether the bar has started and takes values.</summary>
	public bool IsUpdated { get { return mStarted; } }

	/// <summary>Sizes the foreground widget to the value.</summary>
	public virtual void ForceUpdate ()
	{
		if (mFG == null || mBG == null) return;

		bool horizontal = (mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft);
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
		bool horizontal = (mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft);
		bool inverted = (mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom);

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

	public override void ForceUpdate ()
	{
		if (mFG == null || mBG == null) return;

		bool horizontal = (mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft);
		if (horizontal) mFG.width = Mathf.Max(mFG.minWidth, Mathf.RoundToInt(mBG.width * mSize));
		else mFG.height = Mathf.Max(mFG.minHeight, Mathf.RoundToInt(mBG.height * mSize));
	}
}
