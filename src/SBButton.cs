using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Clickable button: colours and sprites by state (from SBButtonColor), onClick handlers, and a
/// checked flag for toggle buttons and check boxes. A checked button rests in the Pressed look
/// instead of Normal.
/// </summary>
[AddComponentMenu("SB/Button")]
public class SBButton : SBButtonColor
{
	/// <summary>
	/// The button whose onClick handlers are running, null otherwise.
	/// </summary>
	public static SBButton current;

	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected UISprite mSprite;
	protected string mNormalSprite;
	protected bool mIsChecked = false;

	/// <summary>
	/// A button is enabled while the component and its collider are. Switching it also switches
	/// the collider and shows the Disabled look.
	/// </summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled != value)
			{
				Collider col = GetComponent<Collider>();
				if (col != null)
				{
					col.enabled = value;
					SetState(value ? State.Normal : State.Disabled, false);
				}
				else
				{
					enabled = value;
				}
			}
		}
	}

	public bool IsChecked
	{
		get { return mIsChecked; }
		set
		{
			mIsChecked = value;
			if (isEnabled)
			{
				// Repaints even when the state stays the same.
				mState = mIsChecked ? State.Pressed : State.Normal;
				UpdateColor(false);
				SetSprite(mIsChecked ? pressedSprite : mNormalSprite);
			}
		}
	}

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName)
			{
				mNormalSprite = value;
				SetSprite(value);
			}
			else
			{
				mNormalSprite = value;
				if (mState == State.Normal) SetSprite(value);
			}
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = (mWidget as UISprite);
		if (mSprite != null) mNormalSprite = mSprite.spriteName;
	}

	protected virtual void OnEnable()
	{
		if (mInitDone && !isEnabled) SetState(State.Disabled, true);
	}

	protected override void OnDragOver()
	{
		if (isEnabled && (dragHighlight || UICamera.currentTouch.pressed == gameObject))
			base.OnDragOver();
	}

	protected override void OnDragOut()
	{
		if (isEnabled && (dragHighlight || UICamera.currentTouch.pressed == gameObject))
			base.OnDragOut();
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}

	/// <summary>
	/// A checked button shows Pressed where it would show Normal.
	/// </summary>
	public override void SetState(State state, bool immediate = false)
	{
		if (mIsChecked && state == State.Normal) state = State.Pressed;
		base.SetState(state, immediate);

		switch (state)
		{
			case State.Normal: SetSprite(mNormalSprite); break;
			case State.Hover: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
			case State.Pressed: SetSprite(pressedSprite); break;
			case State.Disabled: SetSprite(disabledSprite); break;
			case State.Highlight: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
		}
	}

	/// <summary>
	/// Shows the sprite; an empty name shows the normal sprite.
	/// </summary>
	protected void SetSprite(string sp)
	{
		if (mSprite == null) return;
		if (string.IsNullOrEmpty(sp)) sp = mNormalSprite;
		if (!string.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
		{
			mSprite.spriteName = sp;
		}
	}
}
