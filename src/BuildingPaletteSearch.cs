/*
 * Holds one shared search keyword for the building palette and tells the onChanged listeners when
 * it changes.
 */
using System;
using UnityEngine;

public class BuildingPaletteSearch
{
	#region Delegate & EventHandler
	public delegate void VoidDelegate();
	public VoidDelegate onChanged;
	#endregion

	#region Variables
	private static BuildingPaletteSearch _instance = null;
	private static object syncRoot = new object();
	private string searchKeyword = string.Empty;
	#endregion

	#region Properties

	public static BuildingPaletteSearch Instance {
		get {
			lock (syncRoot) {
				if (_instance == null) {
					_instance = new BuildingPaletteSearch ();	
				}
			}
			return _instance;
		}
	}

	public string SearchKeyword {
		get {
			return searchKeyword;
		}
		set {
			// Assigning the same keyword again raises nothing, and NotifyChanged raises the event
			// without any change.
			if (searchKeyword != value) {
				searchKeyword = value;

				if (onChanged != null) {
					onChanged ();
				}
			}
		}
	}
	#endregion

	#region Methods

	public void NotifyChanged () {
		if (onChanged != null) {
			onChanged ();
		}
	}
	#endregion
}
