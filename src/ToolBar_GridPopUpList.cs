/*
 * Popup that destroys itself when a UICamera click lands outside its widget bounds, listening from
 * Start until OnDestroy.
 */
using UnityEngine;


public class ToolBar_GridPopUpList : MonoBehaviour {
	public ToolBar_GridPopUpList ()
	{}

	private void OnDestroy ()
	{
		UICamera.onClick -= HandleClick;
	}

	// Use this for initialization
	void Start () {
		UICamera.onClick += HandleClick;
	}

	private void HandleClick (GameObject obj)
	{
		Bounds bounds = GetComponent<UIWidget> ().CalculateBounds ();

		// Maps the mouse position into this object's local frame so it can be tested against the
		// widget bounds.
		Vector3 clickedPoint = transform.worldToLocalMatrix 
			* UICamera.currentCamera.ScreenToWorldPoint (Input.mousePosition)
			- transform.localPosition;

		if (!bounds.Contains (clickedPoint)) {
			Destroy (gameObject);
		}
	}
}
