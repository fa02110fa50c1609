/*
 * Attached to the save popup. On start it disables the Save item when the loaded file has no
 * changes, and on destroy it returns the parent ToolBar_Save to Normal.
 */
using UnityEngine;

public class ToolBar_SavePopUpList : MonoBehaviour {
	private SBPopUpList popUpList;
	private SBMenuItem menuItemSave;
    void OnDestroy(){
        if(popUpList.Parent != null){
            popUpList.Parent.GetComponent<ToolBar_Save>().SetState (SBButtonColor.State.Normal,false);
        }
	}
	void Start () {
		popUpList			= GetComponent<SBPopUpList>();

		//save
		menuItemSave= popUpList.transform.Find("FlowLayout").Find("Save").GetComponent<SBMenuItem>();

		if(!BelleMex.Instance.LoadedFile.IsModified){
			menuItemSave.disable();
		}
	}
}
