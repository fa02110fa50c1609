/*
 * Loads the admin window from its prefab and wires its two buttons. The part manager button loads
 * the part manager prefab unless one is already open, and both buttons then destroy the window.
 */
using UnityEngine;

/// <summary>
/// The administrators' tools: opens the part manager.
/// </summary>
public class AdminWindow : MonoBehaviour
{
	public UIButton partManagerButton;
	public UIButton closeButton;

	public static AdminWindow Instantiate()
	{
		GameObject go = PanelForOverlay.InstantiateWindow("UI Elements/AdminWindow");

		AdminWindow window = go.GetComponent<AdminWindow>();
		EventDelegate.Add(window.partManagerButton.onClick, window.OnClickPartManager);
		EventDelegate.Add(window.closeButton.onClick, () => Destroy(window.gameObject));
		return window;
	}

	void OnClickPartManager()
	{
		if (PartManagerUI.Current == null)
			Instantiate(Resources.Load("Admin/PartManager"));
		Destroy(gameObject);
	}
}
