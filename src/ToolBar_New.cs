using UnityEngine;


public class ToolBar_New : MonoBehaviour {
	public ToolBar_New () {}
	private void OnClick ()
	{
		// Keeps no state; each click asks BelleMexWrapper for a new empty model.
		BelleMexWrapper.Instance.newEmptyModel ();
	}

	private void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Create a new file");
		}
	}
}
