/*
 * Builds the preset image size popup from a fixed list of sixteen landscape sizes, or their
 * swapped portrait forms when RenderPref.Instance.IsPortrait is set. Each item's text comes from
 * RenderImage_ImageSize.getStringFromImageSize, and the item equal to the stored width and height
 * gets the checkmark. The grandparent UIPanel has depth 13 while the popup exists and 11 after it
 * is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_ImageSizePopup : MonoBehaviour {
	
	SBPopUpList popUpList;
    UIFlow flowLayout;
    Transform trsBackGnd;
    Transform trsBorder;
    UIPanel uiPanel;
    /// <summary>
    /// Landscape presets in menu order; m_optionListPortrait holds the same entries with x and y
    /// swapped.
    /// </summary>
    private List<Vector2> m_optionList = new List<Vector2>();
    private List<Vector2> m_optionListPortrait = new List<Vector2>();

	#region Functions
	
	// Use this for initialization
	void Start () {
		init();
	}

	private void getComponents()
	{
		popUpList = GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
        trsBackGnd = transform.Find ("background");
        trsBorder = transform.Find ("border");
        uiPanel = transform.parent.parent.GetComponent<UIPanel>();
    }
	public void init()
    {
		getComponents();
        trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
        trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;

        m_optionList.Add(new Vector2(1080, 1080));
        m_optionList.Add(new Vector2(640, 480));
        m_optionList.Add(new Vector2(800, 600));
        m_optionList.Add(new Vector2(1024, 768));
        m_optionList.Add(new Vector2(1280, 960));
        m_optionList.Add(new Vector2(1600, 1200));
        m_optionList.Add(new Vector2(2048, 1536));
        m_optionList.Add(new Vector2(4096, 3072));
        m_optionList.Add(new Vector2(1024, 576));
        m_optionList.Add(new Vector2(1280, 720));
        m_optionList.Add(new Vector2(1600, 900));
        m_optionList.Add(new Vector2(1920, 1080));
        m_optionList.Add(new Vector2(2048, 1152));
        m_optionList.Add(new Vector2(2560, 1440));
        m_optionList.Add(new Vector2(3840, 2160));
        m_optionList.Add(new Vector2(4096, 2304));
        for (int i = 0; i < m_optionList.Count; i++)
        {
            m_optionListPortrait.Add(new Vector2(m_optionList[i].y, m_optionList[i].x));
        }

		createMenuItems(popUpList.mWidth);

        uiPanel.depth = 13;
    }

    private void createMenuItems(int width)
    {        
 		int currentW = RenderPref.Instance.ImageWidth;
		int currentH = RenderPref.Instance.ImageHeight;
		
		List<Vector2> refOption = RenderPref.Instance.IsPortrait ? m_optionListPortrait : m_optionList;
		// A stored width of zero counts as no size chosen yet, so the first option, 1080 x 1080,
		// gets the checkmark.
		Vector2 currentValue = currentW == 0 ? refOption[0] : new Vector2(currentW, currentH);
        
		GameObject menuItemObject = null;
		
		foreach(var item in refOption){
			menuItemObject = (GameObject)Instantiate(Resources.Load ("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 access = menuItemObject.GetComponent<SBMenuItem_Style1>();
			
			string text = RenderImage_ImageSize.getStringFromImageSize((int)item.x, (int)item.y);

			access.OriginalText = text;

			menuItemObject.name = text;
			menuItemObject.transform.Find("name").GetComponent<UILabel>().text = text;
			

			// Sizes are compared as numbers, so a stored size that is not in the list leaves every
			// item unchecked.
			if (item.x == currentValue.x && item.y == currentValue.y)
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
        uiPanel.depth = 11;
	}
	
	#endregion
}
