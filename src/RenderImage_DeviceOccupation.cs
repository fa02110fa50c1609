/*
 * Builds a popup list of RenderPref.DeviceOccupationT values and checkmarks the one whose name
 * equals the opener's current label. It then moves itself under the overlay panel found by name,
 * when that panel exists.
 */
using UnityEngine;

public class RenderImage_DeviceOccupation : MonoBehaviour {
	
	SBPopUpList popUpList;
	UIFlow flowLayout;

	#region Functions
	
	// Use this for initialization
	void Start () {
		// Items are built while transform.parent is still the opener, whose name label gives the
		// current value.
		init();

		GameObject currentPanel = GameObject.Find("PanelForOverlayDepth1");
		if (currentPanel != null)
		{
			transform.SetParent(currentPanel.transform);
		}
	}

	private void getComponents()
	{
		popUpList = GetComponent<SBPopUpList>();
		flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
	}
	public void init()
	{
		getComponents();

		createMenuItems(popUpList.mWidth);
	}

	
    private void createMenuItems(int width)
    {		
		var currentValue = transform.parent.Find("name").GetComponent<UILabel>().text;
        
		GameObject menuItemObject = null;
				
		foreach (int enumValue in System.Enum.GetValues(typeof(RenderPref.DeviceOccupationT)))
		{
			menuItemObject = (GameObject)Instantiate(Resources.Load ("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 access = menuItemObject.GetComponent<SBMenuItem_Style1>();
			
			var deviceOccupation = (RenderPref.DeviceOccupationT)enumValue;
			// The enum name serves as label, value and object name alike, so the checkmark test is
			// a plain name comparison.
			string text = deviceOccupation.ToString();


			access.OriginalText = text;
			access.mValue = deviceOccupation.ToString();
			
			menuItemObject.name = text;
			menuItemObject.transform.Find("name").GetComponent<UILabel>().text = text;
			

			if (text.Equals(currentValue))
			{
				access.showIcon(true, "checkmark_white");
			}else{
				access.showIcon(false, null);
			}
			access.showIndicator(false);
			menuItemObject.GetComponent<UIWidget>().width = width;
			menuItemObject.GetComponent<UIWidget>().depth = 250;
			popUpList.addMenuItem(menuItemObject);
			
			flowLayout.Reposition();
			
		}
		popUpList.init();
    }

	
	
	void OnDestroy()
	{
	}
	
	#endregion
}
