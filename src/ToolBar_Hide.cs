/*
 * Hide tool button. A click sets the tool mode to Hide, and the tool-mode handler then sets the
 * button's pressed look and hides or shows the targeted parts. The button's look follows IsHideOn.
 * Current points to the last instance that ran Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToolBar_Hide : MonoBehaviour {
	private SBButton button;
	private BoxCollider boxCollider;
	private bool isPressed = false;
	private bool m_isHideOn = false;
	public static ToolBar_Hide Current = null;
	public bool IsHideOn {
		get {
			return m_isHideOn;
		}

		set {
			// An unchanged value returns early, so the button is repainted only on a real change.
			if (m_isHideOn == value) {
				return;
			}

			m_isHideOn = value;
			if (m_isHideOn) {
				SetState (SBButtonColor.State.Pressed, false);
			} else {
				SetState (SBButtonColor.State.Normal, false);
			}
		}
	}


	private void SetState(SBButtonColor.State state, bool immediate)
	{
		if (state == SBButtonColor.State.Disabled) {
			// A disabled button loses its collider, so it receives no hover or press events;
			// OnHover checks this as well.
			boxCollider.enabled = false;
		} else {
			boxCollider.enabled = true;
		}

		button.SetState (state, immediate);

		if (state == SBButtonColor.State.Pressed) {
			isPressed = true;
		} else {
			isPressed = false;
		}
	}


	private void OnHover(bool isOver)
	{
		if (!isPressed && boxCollider.enabled) {
			SetState ((isOver == true) ? SBButtonColor.State.Highlight : SBButtonColor.State.Normal,
				false);
		}
	}
	private void OnPress(bool isPressed)
	{
		if (isPressed) {
			SetState (SBButtonColor.State.Pressed, false);
		} else if(UICamera.currentTouch.current == this.gameObject) {
			if (UICamera.currentScheme == UICamera.ControlScheme.Controller) {
				OnClickItem();
			} else if ((UICamera.currentScheme == UICamera.ControlScheme.Mouse) 
				&& (UICamera.hoveredObject == this.gameObject)) {
				OnClickItem();
			} 
		} 
	}

	private void getComponents ()
	{
		button = gameObject.GetComponent<SBButton> ();
		boxCollider = gameObject.GetComponent<BoxCollider> ();
	}

	void OnClickItem ()
	{
		IsHideOn = true;

		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hide;
	}

	public void PerformHide ()
	{
		// Stays true only if every target part is already hidden, which turns this call into a
		// show.
		bool performHide = true;
		List<LDrawPart> targetPartList = new List<LDrawPart> ();
		// The targets are the selected parts plus every LDrawPart inside the selected steps.
		targetPartList.AddRange (SelectionManager.Instance.SelectingList);

		if (StepList.current != null)
		{
			foreach (LDrawStep item in StepList.current.SelectedStepItemSet)
			{
				foreach (LDrawPrimitive part in item.SubPrimitives)
				{
					if (part is LDrawPart)
					{
						targetPartList.Add (part as LDrawPart);
					}
				}
			}
		}

		foreach (LDrawPart part in targetPartList) {
			if (!part.IsHided) {
				performHide = false;
			}
		}

		if (targetPartList.Count != 0) {
			// Example: with three targets and one of them visible, all three are hidden and the
			// selection is cleared. With three hidden targets, all are shown again. With no
			// targets, nothing changes.
			if (!performHide) {
				BelleMexWrapper.Instance.hideBricks (targetPartList);
				SelectionManager.Instance.clearSelection ();
			} else {
				BelleMexWrapper.Instance.showBricks (targetPartList);
			}
		}
	}

	void HandleOnchangedToolMode ()
	{
		IsHideOn = Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hide;

		if (IsHideOn) {
			PerformHide ();
		}
	}

	void OnDestroy()
	{
		Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleOnchangedToolMode;
	}

	// Use this for initialization
	void Start () {
		getComponents ();
		Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleOnchangedToolMode;
		Current = this;
	}

	void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Hide selected parts (L)");
		}
	}
}
