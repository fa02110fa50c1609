/*
 * Shows the final tutorial dialog. Instantiate loads the prefab, places it under PanelForOverlay
 * when that object exists and resets its scale and position, and Start wires both the close and
 * finish buttons to the same onSubmit callback.
 */
using UnityEngine;

public class Tutorial_Finish : MonoBehaviour {
	public delegate void VoidDelegate();

	public VoidDelegate onSubmit = null;

	public SBButton closeButton;
	public SBButton finishButton;

	public static Tutorial_Finish Instantiate () {
		GameObject go = Instantiate(Resources.Load("Tutorial/TutorialWidget_Finish")) as GameObject;
		Tutorial_Finish component = go.GetComponent<Tutorial_Finish>();
		GameObject panelForOverlayGO = GameObject.Find("PanelForOverlay");
		if (panelForOverlayGO != null) {
			go.transform.SetParent(panelForOverlayGO.transform);
		}

		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		return component;
	}

	/// <summary>
	/// onSubmit is read at click time, so it may be assigned after Start has run.
	/// </summary>
	void Start () {
		EventDelegate.Add(this.closeButton.onClick, delegate() {
			if (this.onSubmit != null) {
				this.onSubmit();
			}
		});

		EventDelegate.Add(this.finishButton.onClick, delegate() {
			if (this.onSubmit != null) {
				this.onSubmit();
			}
		});
	}
}
