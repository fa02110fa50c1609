/*
 * Toolbar button whose click opens the instruction maker through MenuHandler; it also shows a
 * tooltip.
 */
using UnityEngine;


public class ToolBar_Instruction : MonoBehaviour {
	public ToolBar_Instruction ()
	{}
	private void OnClick ()
	{
		
		MenuHandler.Current.HandleInstMaker ();
	}

    void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Instruction Maker");
		}
	}

}
