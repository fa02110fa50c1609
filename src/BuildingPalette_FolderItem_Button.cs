/*
 * Records in IsHover whether NGUI last reported the pointer over this object; ParentItem only
 * stores an assigned folder item.
 */
using UnityEngine;

public class BuildingPalette_FolderItem_Button : MonoBehaviour {
	private bool isHover=false;
	public bool IsHover{
		get{return isHover;}
	}

	private BuildingPalette_FolderItem parentItem;
	public BuildingPalette_FolderItem ParentItem {
		set {
			parentItem = value;
		}
	}
	void Start () {
	
	}
	
	void Update () {
	
	}

	
	private void OnHover(bool isOver){
		isHover = isOver;
		if (isOver == false && parentItem != null) {
		}
	}
}
