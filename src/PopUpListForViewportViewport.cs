/*
 * Sets the Viewport popup's items once at start: Delete Viewport is disabled while only one
 * viewport exists, and Add Viewport is disabled when the manager reports no room for another.
 */
using UnityEngine;
public class PopUpListForViewportViewport : MonoBehaviour
{
	void Start()
	{
		
		SBMenuItem_Style6 addViewportMenu = transform.Find("FlowLayout").Find("Add Viewport").GetComponent<SBMenuItem_Style6>();
		SBMenuItem_Style6 deleteViewportMenu = transform.Find("FlowLayout").Find("Delete Viewport").GetComponent<SBMenuItem_Style6>();

		if (ViewportsManager.Instance.ViewportList.Count == 1)
		{
			deleteViewportMenu.IsDisable = true;
		}

		if (!ViewportsManager.Instance.IsPossibleToAddNewViewport())
		{
			addViewportMenu.IsDisable = true;
		}
	}
}
