/*
 * Inverts the selection on click when a MenuHandler exists; otherwise nothing happens.
 */
using UnityEngine;

public class Toolbar_Select_InvertSelection : MonoBehaviour {

	public void OnClick()
	{
		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.InvertSelection();
		}
	}
}
