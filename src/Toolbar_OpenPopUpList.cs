/*
 * Builds the Open popup list at Start. It adds an Open File entry, an Import entry with its own
 * sub-list, a separator, and then one entry per recently opened model. It then initialises the
 * list, lays it out and sizes its frame to the layout height. On destroy it resets the owning Open
 * button.
 */
using UnityEngine;

public class Toolbar_OpenPopUpList : MonoBehaviour {
	private SBPopUpList popUpList;
	public Toolbar_OpenPopUpList ()
	{}

	private void OnDestroy ()
	{
		// If Parent is unset, no button is reset.
		if (popUpList.Parent != null) {
			popUpList.Parent.GetComponent<ToolBar_Open> ().SetState (SBButtonColor.State.Normal, false);
		}
	}

	// Use this for initialization
	void Start () {
		UIFlow flow = transform.Find ("FlowLayout").GetComponent<UIFlow> ();
		popUpList = gameObject.GetComponent<SBPopUpList> ();

		GameObject menuItem = null;
		string menuText;

		menuText = "Open File...";
		menuItem = Instantiate (Resources.Load ("UI Elements/PopUpList/MenuItem_Style3") as GameObject);
		menuItem.GetComponent<SBMenuItem_Style3> ().MainText = menuText;
		menuItem.name = menuText;
		menuItem.GetComponent<UIWidget> ().width = 150;
		popUpList.addMenuItem (menuItem);

		menuText = "Import";
		menuItem = Instantiate (Resources.Load ("UI Elements/PopUpList/MenuItem_Style4") as GameObject);
		menuItem.GetComponent<SBMenuItem_Style4> ().MainText = menuText;
		// This background colour is replaced by the fixed colour assigned a few lines below, which
		// is the one that stays.
		menuItem.GetComponent<SBMenuItem_Style4> ().BackgroundColor = transform.Find ("background").GetComponent<UISprite> ().color;
		menuItem.GetComponent<SBMenuItem_Style4> ().position = SBMenuItem.Position.RightTop;
		menuItem.GetComponent<SBMenuItem_Style4> ().subPopUpListPreFabName = "UI Elements/Toolbar/Open_Import_PopUpList";
		menuItem.GetComponent<SBMenuItem_Style4> ().BackgroundColor = new Color (0.1333f, 0.1333f, 0.1333f); // In RGB(34, 34, 34)
		menuItem.name = menuText;
		menuItem.GetComponent<UIWidget> ().width = 150;
		popUpList.addMenuItem (menuItem);

		menuItem = Instantiate (Resources.Load ("UI Elements/PopUpList/Separator") as GameObject);
		menuItem.name = menuText;
		menuItem.GetComponent<UIWidget> ().width = 150;
		popUpList.addMenuItem (menuItem);

		// Walks the stored list from its end, so the last stored path is shown first.
		for (int index = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Count - 1; index >= 0; index--) {
			string path = Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList [index];
			string text;
			// The label is the text after the last directory separator. For example, with '/' as
			// the separator, "models/car.ldr" shows as "car.ldr". A path with no separator is
			// shown whole.
			if (path.Contains (System.IO.Path.DirectorySeparatorChar + string.Empty)) {
				text = path.Substring (path.LastIndexOf (System.IO.Path.DirectorySeparatorChar) + 1);
			} else {
				text = path;
			}

			menuText = text;
			menuItem = Instantiate (Resources.Load ("UI Elements/PopUpList/MenuItem_Style3") as GameObject);
			menuItem.GetComponent<SBMenuItem_Style3> ().MainText = text;
			menuItem.GetComponent<SBMenuItem_Style3> ().OriginalText = text;
			// The full path is carried in mValue, which ToolBar_Open opens when this entry is
			// picked.
			menuItem.GetComponent<SBMenuItem_Style3> ().mValue = path;
			menuItem.name = text;
			menuItem.GetComponent<UIWidget> ().width = 150;
			popUpList.addMenuItem (menuItem);
		}

		popUpList.init ();
		flow.Reposition ();

		// Border, background and shadow take the laid-out flow height, so Reposition must run
		// first.
		transform.Find ("border").GetComponent<UIWidget> ().height = flow.height;
		transform.Find ("background").GetComponent<UIWidget> ().height = flow.height;
		transform.Find ("shadow").GetComponent<UIWidget> ().height = flow.height;
	} 
}
