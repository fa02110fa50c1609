/*
 * Slides the navigator panel off screen and back by moving its widget anchors, and re-applies
 * child anchors after screen size changes. The size event only raises a flag; the next Update
 * broadcasts UpdateAnchors once through each child's hierarchy, however many events arrived.
 */
using UnityEngine;

public class Ins_PageDesign_Navigator : MonoBehaviour 
{
	public static Ins_PageDesign_Navigator Current;
	
	private UIWidget			m_mainWidget;
	
	private bool				IsScreenSizeChanged{get;set;}
	public bool 				IsHide {get;set;}
	
	void Start ()
	{
		m_mainWidget = GetComponent<UIWidget>();
		
		Preferences.Instance.onScreenSizeChanged += HandleOnScreenSizeChanged;
		
		Current = this;
	}
	
	//________________________________________________________________________________
	void OnDestroy()
	{
		Preferences.Instance.onScreenSizeChanged -= HandleOnScreenSizeChanged;
	}
	
	//________________________________________________________________________________
	private void HandleOnScreenSizeChanged()
	{
		IsScreenSizeChanged = true;
	}
	
	//________________________________________________________________________________
	public void Hide()
	{
		IsHide = true;
		
		// Offsets of minus the width and zero keep the same span as Show's 0 and width, so the
		// panel moves by one width.
		m_mainWidget.leftAnchor.absolute = -m_mainWidget.width;
		m_mainWidget.rightAnchor.absolute = 0;
	}
	
	//________________________________________________________________________________
	public void Show()
	{
		IsHide = false;
		
		m_mainWidget.leftAnchor.absolute = 0;
		m_mainWidget.rightAnchor.absolute = m_mainWidget.width;
	}
	
	void Update()
	{
		// Data changed
		if(IsScreenSizeChanged)
		{
			IsScreenSizeChanged = false;
			
			for(int i = 0; i < this.transform.childCount; i++)
			{
				// DontRequireReceiver lets objects without an UpdateAnchors method pass without an
				// error.
				this.transform.GetChild(i).BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
