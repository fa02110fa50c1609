/*
 * Relays each menu selection from the popup list on the same object to the onChange handler, if
 * one is set.
 */
using UnityEngine;

public class Preference_Currency : MonoBehaviour
{
	public delegate void VoidDelegate(SBMenuItem menuItem);

	public VoidDelegate onChange;

	private void OnSelectMenuItem(SBMenuItem menuItem)
	{
		if (onChange != null)
		{
			onChange(menuItem);
		}
	}

	private void Start()
	{
		transform.GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
	}
}
