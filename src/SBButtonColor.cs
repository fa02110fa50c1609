using UnityEngine;

/// <summary>
/// Colours a target widget by the button state: default, hover, highlight, pressed or disabled.
/// Several can sit on one object (one for the background, one for the text...), each with its own
/// target. The colour fades to the state's colour over duration seconds.
/// </summary>
[AddComponentMenu("SB/Button Color")]
public class SBButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
		Highlight,
	}

	/// <summary>
	/// Object whose widget is coloured; this object when not set.
	/// </summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public Color highlight = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public float duration = 0.2f;

	protected Color mStartingColor;
	protected Color mDefaultColor;
	protected bool mInitDone = false;
	protected UIWidget mWidget;
	protected State mState = State.Normal;

	// colour fade
	Color mFadeFrom;
	Color mFadeTo;
	float mFadeTime = -1f;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>
	/// Colour of the Normal state, taken from the target widget at start. Setting it repaints the
	/// current state.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			UpdateColor(false);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	public void ResetDefaultColor()
	{
		defaultColor = mStartingColor;
	}

	protected virtual void Start()
	{
		if (!mInitDone) OnInit();
		if (!isEnabled) SetState(State.Disabled, true);
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		// A target without a widget (a field left unset) means this object.
		if (tweenTarget == null || tweenTarget.GetComponent<UIWidget>() == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null)
		{
			mDefaultColor = mWidget.color;
			mStartingColor = mDefaultColor;
		}
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && mState != State.Normal)
		{
			SetState(State.Normal, true);
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled)
		{
			if (!mInitDone) OnInit();
			SetState(isOver ? State.Hover : State.Normal, false);
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled && UICamera.currentTouch != null)
		{
			if (!mInitDone) OnInit();
			if (isPressed)
			{
				SetState(State.Pressed, false);
			}
			else if (UICamera.currentTouch.current == gameObject)
			{
				if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
					SetState(State.Hover, false);
				else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
					SetState(State.Hover, false);
				else
					SetState(State.Normal, false);
			}
			else
			{
				SetState(State.Normal, false);
			}
		}
	}

	protected virtual void OnDragOver()
	{
		if (isEnabled)
		{
			if (!mInitDone) OnInit();
			SetState(State.Pressed, false);
		}
	}

	protected virtual void OnDragOut()
	{
		if (isEnabled)
		{
			if (!mInitDone) OnInit();
			SetState(State.Normal, false);
		}
	}

	public virtual void SetState(State state, bool immediate = false)
	{
		if (!mInitDone) OnInit();
		if (mState != state)
		{
			mState = state;
			UpdateColor(immediate);
		}
	}

	/// <summary>
	/// Colour that the given state shows.
	/// </summary>
	protected Color ColorOf(State state)
	{
		switch (state)
		{
			case State.Hover: return hover;
			case State.Pressed: return pressed;
			case State.Disabled: return disabledColor;
			case State.Highlight: return highlight;
			default: return mDefaultColor;
		}
	}

	/// <summary>
	/// Paints the target with the colour of the current state, at once or by a fade.
	/// </summary>
	public void UpdateColor(bool instant = true)
	{
		if (!mInitDone) OnInit();
		if (mWidget == null) return;

		Color to = ColorOf(mState);
		if (instant || duration <= 0f || !gameObject.activeInHierarchy)
		{
			mFadeTime = -1f;
			mWidget.color = to;
		}
		else
		{
			mFadeFrom = mWidget.color;
			mFadeTo = to;
			mFadeTime = 0f;
		}
	}

	protected virtual void Update()
	{
		if (mFadeTime < 0f || mWidget == null) return;
		mFadeTime += Time.unscaledDeltaTime;
		float t = Mathf.Clamp01(mFadeTime / duration);
		mWidget.color = Color.Lerp(mFadeFrom, mFadeTo, t);
		if (t >= 1f) mFadeTime = -1f;
	}
}
