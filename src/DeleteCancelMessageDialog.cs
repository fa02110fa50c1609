/*
 * Shows a single yes/cancel confirmation dialog, loaded from a resource prefab and placed under
 * the overlay panel. A static reference lets only one dialog exist at a time. Start wires the
 * Delete, Cancel and title Close buttons, subscribes to keys, adds a tag filter and shows the
 * shadow, and OnDestroy undoes each of these. Both answers call onSubmit with a flag and StrValue,
 * then destroy the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeleteCancelMessageDialog : MonoBehaviour
{
	public delegate void BoolStringDelegate(bool isYes, string strValue);
	public delegate void VoidDelegate();

	public BoolStringDelegate onSubmit = null;

	private string strValue;
	
	public string StrValue
	{
		set{strValue = value;}
		get{return strValue;}
	}

	private static DeleteCancelMessageDialog current = null;

	public static DeleteCancelMessageDialog Instantiate()
	{
		// Returns null while another dialog is open, so callers must check the result before
		// setting handlers or text.
		if(current != null)
			return null;

		GameObject newObj = Instantiate(Resources.Load("UI Elements/DeleteCancelMessageDialog")) as GameObject;

		GameObject overlayObj = GameObject.Find("PanelForOverlay");

		if(overlayObj != null)
		{
			newObj.transform.parent = overlayObj.transform;
		}

		newObj.transform.localScale = Vector3.one;
		newObj.transform.localPosition = Vector3.zero;

		UIDragObject dragObject = newObj.GetComponent<UIDragObject>();

		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = newObj.GetComponent<UIWidget>();
		// Dragging is kept within the panel of the first UIRoot in the list.
		dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel>();

		DeleteCancelMessageDialog dialog = newObj.GetComponent<DeleteCancelMessageDialog>();

		current = dialog;

		return dialog;
	}

	public string Text
	{
		set
		{
			transform.Find("Panel").Find("descriptionLabel").GetComponent<UILabel>().text = value;
		}
	}
	public string TextInYesBtn
	{
		set
		{
			transform.Find("Panel").Find("Delete").Find("Label").GetComponent<UILabel>().text = value;
		}
	}
	void OnKey ( GameObject obj, KeyCode keycode )
	{
		if(keycode == KeyCode.Escape)
		{
			OnClickCancel();
		}
		else if(keycode == KeyCode.Return)
		{
			OnClickYes();
		}

	}
	private void OnClickYes()
	{
		// StrValue is handed back unchanged, so the caller can tell which item the answer belongs
		// to.
		if (onSubmit != null)	
			onSubmit(true, strValue);

		Destroy(gameObject);
	}

	private void OnClickCancel()
	{
		if (onSubmit != null)	
			onSubmit(false, strValue);
		
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		UICamera.onKey -= OnKey;
		UICamera.filterEventNotifyByTag.Remove("MessageDialog");

		// Clearing current here is what lets the next Instantiate call create a dialog again.
		current = null;

		PanelForOverlay.HideShadow();
	}

	private void Start()
	{
		EventDelegate.Add(transform.Find("Panel").Find("Delete").GetComponent<UIButton>().onClick, OnClickYes);
		EventDelegate.Add(transform.Find("Panel").Find("Cancel").GetComponent<UIButton>().onClick, OnClickCancel);

		transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj){
			OnClickCancel();
		};

		UICamera.onKey += OnKey;
		// The "MessageDialog" tag is added here and removed in OnDestroy; the two must stay
		// paired.
		UICamera.filterEventNotifyByTag.Add("MessageDialog");

		PanelForOverlay.ShowShadow();
	}
}
