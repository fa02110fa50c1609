/*
 * Fills a popup list with one menu item per RenderPref.LightPositionT value, labelled with its
 * display text. The item whose text matches the opener's name label gets a checkmark. After
 * building the items, the popup moves under the overlay panel found by name, if one exists.
 */
using UnityEngine;

public class RenderImage_DefaultLightPresetPopup : MonoBehaviour {
	
	SBPopUpList popUpList;
	UIFlow flowLayout;
	
	#region Functions
	
	// Use this for initialization
	void Start () {
		// init runs before the reparenting below because createMenuItems reads the current value
		// from the original parent's name label.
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
	
	
	/// <summary>
	/// Maps a light position to its menu text; any value not listed returns an empty string.
	/// </summary>
	public static string GetStringByPresetType(RenderPref.LightPositionT type)
	{
		switch (type)
		{
		case RenderPref.LightPositionT.FL:
			return "Left-Front";
		case RenderPref.LightPositionT.FR:
			return "Right-Front";
		case RenderPref.LightPositionT.RL:
			return "Left-Rear";
		case RenderPref.LightPositionT.RR:
			return "Right-Rear";
		}
		return string.Empty;
	}
	
	private void createMenuItems(int width)
	{
		var currentValue = transform.parent.Find("name").GetComponent<UILabel>().text;
		
		GameObject menuItemObject = null;
				
		foreach (int enumValue in System.Enum.GetValues(typeof(RenderPref.LightPositionT)))
		{
			menuItemObject = (GameObject)Instantiate(Resources.Load ("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 access = menuItemObject.GetComponent<SBMenuItem_Style1>();
			
			var lightPositionType = (RenderPref.LightPositionT)enumValue;
			string text = GetStringByPresetType(lightPositionType);


			access.OriginalText = text;
			// The value is the enum name, so a receiver can turn it back into the enum with
			// Enum.Parse.
			access.mValue = lightPositionType.ToString();
			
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
