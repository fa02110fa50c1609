/*
 * Disables the Part Designer menu item at start when MenuHandler.PartDesignerDownloadURL does not
 * begin with http.
 */
using System;
using UnityEngine;


public class Menubar_Tools : MonoBehaviour
{
	private SBMenuItem_Style6 tools;

	void getComponents()
	{
		Transform flowLayout = transform.Find("FlowLayout");
	}

	void Start()
	{
		getComponents();

		if(MenuHandler.PartDesignerDownloadURL.StartsWith("http") == false)
		{
			transform.Find("FlowLayout").Find("Part Designer").GetComponent<SBMenuItem_Style6>().IsDisable = true;
		}
	}
}
