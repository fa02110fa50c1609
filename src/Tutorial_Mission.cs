/*
 * Drives the on-screen mission card for a tutorial step. Instantiate loads the prefab, applies the
 * given progress, image, title and description, attaches the card under PanelForOverlay and pins
 * it near the top-left of the screen; initLayout repeats that placement whenever Preferences
 * reports a screen size change. Each frame, Update polls CheckCompleteConditionMethod. Once it
 * returns true, Update either replaces the card with a Tutorial_Success dialog or starts the
 * blink. The close, previous and next buttons each call OnHandleMissionFail, destroy the card and
 * tell TutorialManager to finish, go back or go forward.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial_Mission : MonoBehaviour {

	public delegate bool BoolDelegate();
	public delegate void VoidDelegate();

	/// <summary>
	/// Polled every frame until it first returns true, then cleared so that success is handled
	/// once.
	/// </summary>
	public BoolDelegate CheckCompleteConditionMethod = null;
	public VoidDelegate OnHandleMissionFail = null;

	public bool m_isUsingSuccessDialog = true;
	public float m_progress = 0;

	public SBButton closeButton;
	public SBButton nextButton;
	public SBButton prevButton;
	public UISprite mainSprite;
	public UISprite progressSprite;
	public UISprite blinkSprite;
	public UILabel titleLabel;
	public UILabel descLabel;

	private int m_successDialogTypeIndex = 0;

	/// <summary>
	/// Read only in Start, so it must be set before the card's first frame to take effect.
	/// </summary>
	public bool BlinkNextButton { get; set; }

	public static Tutorial_Mission Instantiate (float progress, string spriteName = null, string title = "", string desc = null, bool useSuccessDialog = true, int successDialogTypeIndex = 0, bool showPrevBtn = true) {
		GameObject go = Instantiate(Resources.Load("Tutorial/TutorialWidget_Mission")) as GameObject;
		Tutorial_Mission component = go.GetComponent<Tutorial_Mission>();
		component.m_progress = progress;
		component.m_isUsingSuccessDialog = useSuccessDialog;
		component.m_successDialogTypeIndex = successDialogTypeIndex;
		// The progress bar's right anchor offset is the widget width times progress; for example,
		// a 400-wide widget at progress 0.25 gives 100.
		component.progressSprite.rightAnchor.absolute = (int)(component.GetComponent<UIWidget>().width * progress);
		if (!showPrevBtn) {
			component.prevButton.gameObject.SetActive(false);
		}
		if (!string.IsNullOrEmpty(spriteName)) {
			component.mainSprite.spriteName = spriteName;
		}
		else {
			// With no image, the description is re-anchored instead of keeping the prefab's top
			// offset.
			component.descLabel.topAnchor.absolute = -44;
		}
		if (!string.IsNullOrEmpty(desc)) {
			component.descLabel.text = desc;
		}
		if (!string.IsNullOrEmpty(title)) {
			component.titleLabel.text = title;
		}
	
		GameObject panelForOverlayGO = GameObject.Find("PanelForOverlay");
		if (panelForOverlayGO != null) {
			go.transform.SetParent(panelForOverlayGO.transform);
		}

		go.transform.localScale = Vector3.one;
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			// Screen.width / 2 is integer division, so on a 1025-pixel-wide screen the x offset is
			// -512 + 20 = -492. Mobile platforms sit 130 units below the top edge instead of 100.
			go.transform.localPosition = new Vector3(-Screen.width / 2 + 20, Screen.height / 2 - 130, 0);
		} else {
			go.transform.localPosition = new Vector3(-Screen.width / 2 + 20, Screen.height / 2 - 100, 0);
		}

		return component;
	}

	private void initLayout() {
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
			transform.localPosition = new Vector3(-Screen.width / 2 + 20, Screen.height / 2 - 130, 0);
		} else {
			transform.localPosition = new Vector3(-Screen.width / 2 + 20, Screen.height / 2 - 100, 0);
		}
	}

	void Start () {
		if (this.BlinkNextButton) {
			blinkSprite.enabled = true;
		}

		// Removed again in OnDestroy so that a destroyed card is not repositioned.
		Preferences.Instance.onScreenSizeChanged += this.initLayout;
		
		// OnHandleMissionFail runs for every button, including next, before the card is destroyed.
		EventDelegate.Add(this.closeButton.onClick, delegate() {
			if(this.OnHandleMissionFail != null) {
				this.OnHandleMissionFail();
			}

			// DestroyImmediate removes the card before TutorialManager switches steps.
			GameObject.DestroyImmediate(this.gameObject);
			TutorialManager.Instance.Finish();
		});
		
		EventDelegate.Add(this.prevButton.onClick, delegate() {
			if(this.OnHandleMissionFail != null) {
				this.OnHandleMissionFail();
			}
			
			GameObject.DestroyImmediate(this.gameObject);
			TutorialManager.Instance.GotoPrevTutorial();
		});
		
		EventDelegate.Add(this.nextButton.onClick, delegate() {
			if(this.OnHandleMissionFail != null) {
				this.OnHandleMissionFail();
			}
			
			GameObject.DestroyImmediate(this.gameObject);
            TutorialManager.Instance.GotoNextTutorial();
		});
	}

	void Update () {
		if (this.CheckCompleteConditionMethod != null && this.CheckCompleteConditionMethod()) {
			// Cleared before acting so the condition is not checked again on later frames,
			// including when the card stays up and only the blink starts.
			this.CheckCompleteConditionMethod = null;

			if (m_isUsingSuccessDialog) {
				GameObject.DestroyImmediate(this.gameObject);
				Tutorial_Success.Instantiate(this.m_progress, this.m_successDialogTypeIndex);
			}
			else {
				this.blinkSprite.enabled = true;
			}
		}
	}

	private void OnDestroy() {
		Preferences.Instance.onScreenSizeChanged -= this.initLayout;		
	}
}
