/*
 * Opens the admin window when the button is clicked.
 */
using UnityEngine;

public class ToolBar_Admin : MonoBehaviour {
	void OnClick() {
		AdminWindow.Instantiate();
	}
}
