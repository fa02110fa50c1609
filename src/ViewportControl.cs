/*
 * Connects the child "add" and "delete" buttons to the onClickAdd and onClickDelete callbacks,
 * then destroys any button whose flag is off and re-anchors the widget when the add button goes.
 */
using UnityEngine;

public class ViewportControl : MonoBehaviour {
	public delegate void VoidDelegate();
	public VoidDelegate onClickAdd;
	public VoidDelegate onClickDelete;
	
	/// <summary>
	/// These flags are read only in Start, so they must be set before Start runs; later changes
	/// have no effect.
	/// </summary>
	public bool IsEnableAdd { set { isEnableAdd = value; } }
	public bool IsEnableDelete { set { isEnableDelete = value; } }
	
	GameObject addGo;
	GameObject deleteGo;
	
	bool isEnableAdd = true;
	bool isEnableDelete = true;
	
	void Start () {
		addGo = transform.Find("add").gameObject;
		deleteGo = transform.Find("delete").gameObject;
		
		// The callbacks are looked up at click time, so they can be assigned after Start.
		addGo.GetComponent<UIEventListener>().onClick += delegate(GameObject obj) {
			if(onClickAdd != null) { onClickAdd(); }
		};
		deleteGo.GetComponent<UIEventListener>().onClick += delegate(GameObject obj) {
			if(onClickDelete != null) { onClickDelete(); }
		};
		
		if(!isEnableAdd) {
			GetComponent<UIWidget>().topAnchor.absolute = 24;
			GetComponent<UIWidget>().bottomAnchor.absolute = -28;
			SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
			DestroyImmediate(addGo);
		}
		if(!isEnableDelete) {
			DestroyImmediate(deleteGo);
		}
	}
}
