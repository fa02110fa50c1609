/*
 * Puts this object's SBButtonColor into its Normal state once, at Start.
 */
using UnityEngine;

public class ToolBar_GridControl : MonoBehaviour {
	void Start() {
		updateIcons();
	}

	void updateIcons() {
		GetComponent<SBButtonColor>().SetState( SBButtonColor.State.Normal, false );
	}
}
