/*
 * Builds two drop-down popups, one for light position and one for eyesight light type, and relays
 * the chosen item back to the control that opened them. RenderImage_LightPosition sits on that
 * control: it listens for selections from its SBPopupListRoot, passes each one to onChange, then
 * hides the preview's light-position guide. RenderImage_LightPositionPopup is spawned as the
 * control's child. It finds the preview through its parent and creates one item per LightPositionT
 * value. It checkmarks the item whose label matches the parent's "name" label and shows the guide
 * for that item and for any hovered item. The eyesight popup builds its items the same way from
 * LightT_Eyesight names and has no guide.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_LightPosition : MonoBehaviour
{
    private void OnSelectMenuItem( SBMenuItem menuItem )
    {
        if ( onChange != null )
        {
            onChange( menuItem );
        }
        
		// Hovering in the popup leaves the guide visible, so it is hidden once a choice is made;
		// m_preview must be assigned, and the popup reads the same field to find the preview.
		m_preview.GetComponent<RenderImage_Preview>().HideLightPositionGuide();
    }

    // === Callbacks ===

    public delegate void VoidDelegate( SBMenuItem menuItem);

    // === Variables ===

    public VoidDelegate onChange;
    public Transform m_preview;
  
    // === Unity Methods ===

    private void Start ()
    {
        // The handler is attached in Start, so a selection made before Start runs is not relayed.
        GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
    }
}

public class RenderImage_LightPositionPopup : MonoBehaviour
{
    // === Unity Methods ===

    private void Start()
    {
        // init must run before the SetParent below: getComponents and createMenuItems read
        // transform.parent, which only holds the RenderImage_LightPosition and its "name" label
        // until the popup is moved under the overlay panel.
        init();
        
        GameObject parent = GameObject.Find("PanelForOverlayDepth1");
        if (parent != null)
        {
            transform.SetParent(parent.transform);
        }
    }

    private void getComponents()
    {
        popUpList = GetComponent<SBPopUpList>();
        // Expects the flow layout on the first child of the first child; a different prefab
        // hierarchy throws here.
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();

        // The popup must be created as a child of a RenderImage_LightPosition, or this lookup
        // fails and no guide can be shown.
        m_preview_Tr = transform.parent.GetComponent<RenderImage_LightPosition>().m_preview;
    }

    // === Methods ===

    public void init()
    {
        getComponents();
        createMenuItems(popUpList.mWidth);
    }

    /// <summary>
    /// These labels are both shown and compared with the parent's label to place the checkmark, so
    /// they must match the parent's text exactly; a value missing from the switch gets an empty
    /// label.
    /// </summary>
    public static string GetStringByLightPositionType(PovrayPref.LightPositionT type)
    {
        switch(type)
        {
            case PovrayPref.LightPositionT.LeftFrontWithSub: return "Left-Front (with sub-light)";
            case PovrayPref.LightPositionT.RightFrontWithSub: return "Right-Front (with sub-light)";
            case PovrayPref.LightPositionT.Left: return "Left";
            case PovrayPref.LightPositionT.LeftFront: return "Left-Front";
            case PovrayPref.LightPositionT.LeftBack: return "Left-Back";
            case PovrayPref.LightPositionT.Right: return "Right";
            case PovrayPref.LightPositionT.RightFront: return "Right-Front";
            case PovrayPref.LightPositionT.RightBack: return "Right-Back";
            case PovrayPref.LightPositionT.Front: return "Front";
            case PovrayPref.LightPositionT.Back: return "Back";
            default: return string.Empty;
        }
    }

    private void createMenuItems(int width)
    {
        string val = transform.parent.Find("name").GetComponent<UILabel>().text;
        GameObject menuItem = null;
        
        // Enum.GetValues returns values sorted by value, so the menu follows the enum's numeric
        // order, one item per value.
        foreach(int i in System.Enum.GetValues(typeof(PovrayPref.LightPositionT)))
        {
            menuItem = Instantiate(Resources.Load<GameObject>("UI Elements/PopUpList/MenuItem_Style1")) as GameObject;            
            SBMenuItem_Style1 menuItemStyle = menuItem.GetComponent<SBMenuItem_Style1>();
            PovrayPref.LightPositionT type = (PovrayPref.LightPositionT)i;
            string text = GetStringByLightPositionType(type);

            menuItemStyle.OriginalText = text;
            // Keeps the enum name rather than the label so the hover handler can parse it back
            // into a LightPositionT.
            menuItemStyle.mValue = type.ToString();

            menuItem.name = text;
            menuItem.transform.Find("name").GetComponent<UILabel>().text = text;

            // 옵션의 값이 PopUpList에 표시된 값과 일치하는 경우에는 맨 앞에 체크 마크 표시.
            if (text.Equals(val))
            {
                menuItemStyle.showIcon( true, "checkmark_white" );
                // Shows the guide for the current setting as soon as the popup opens.
                m_preview_Tr.GetComponent<RenderImage_Preview>().ShowLightPositionGuide( type );
            }
            else
            {
                menuItemStyle.showIcon( false, null );
            }
            menuItemStyle.showIndicator(false);

            menuItem.GetComponent<UIWidget>().width = width;
            menuItem.GetComponent<UIWidget>().depth = 250; // UIPopupList가 2100을 사용하므로 그보다는 낮게 설정하고,
                                                           // 툴팁보다는 높게 설정한다.

            menuItemStyle.onHoverItem += (go, isOver) => 
                                        {
                                            if( isOver )
                                            {
                                                // menuItemStyle is declared inside the loop, so each
                                                // lambda captures its own item; the case-insensitive
                                                // parse turns the stored name back into the same
                                                // value as type.
                                                PovrayPref.LightPositionT type_ = (PovrayPref.LightPositionT)System.Enum.Parse(typeof(PovrayPref.LightPositionT), menuItemStyle.mValue, true);
                                                m_preview_Tr.GetComponent<RenderImage_Preview>().ShowLightPositionGuide(type_);
                                            }
                                        };

            popUpList.addMenuItem(menuItem);
            // Repositions after every add so the flow layout stacks the new item below the
            // previous ones.
            flowLayout.Reposition();
        }

        // Called once, after all items have been added.
        popUpList.init();
    }

    private void OnDestroy()
    {
        // m_preview_Tr is only set by getComponents, so it is null if the popup is destroyed
        // before Start; otherwise closing the popup removes any guide left by hovering.
        if ( m_preview_Tr != null )
        {
            m_preview_Tr.GetComponent<RenderImage_Preview>().HideLightPositionGuide();
        }
    }

    // === Variables ===

    private SBPopUpList popUpList;
    private UIFlow flowLayout;

    private Transform m_preview_Tr;
}

public class RenderImage_LightTypePopup_Eyesight : MonoBehaviour
{
    // === Unity Methods ===

    private void Start()
    {
        init();
        
        GameObject parent = GameObject.Find("PanelForOverlayDepth1");
        if (parent != null)
        {
            transform.SetParent(parent.transform);
        }
    }

    private void getComponents()
    {
        popUpList = GetComponent<SBPopUpList>();
        flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
    }

    // === Methods ===

    public void init()
    {
        getComponents();
        createMenuItems(popUpList.mWidth);
    }

    private void createMenuItems(int width)
    {
        string val = transform.parent.Find("name").GetComponent<UILabel>().text;
        GameObject menuItem = null;

        List<RenderPref.LightT_Eyesight> lightTypes = new List<RenderPref.LightT_Eyesight>();

        // The FloorOnly background offers only Building and Mechanic; any other background offers
        // every LightT_Eyesight value.
        if (RenderPref.Instance.Eyesight_BackgroundType == RenderPref.BackgroundT.FloorOnly)
        {
            lightTypes.Add(RenderPref.LightT_Eyesight.Building);
            lightTypes.Add(RenderPref.LightT_Eyesight.Mechanic);
        }
        else
        {
            foreach (int i in System.Enum.GetValues(typeof(RenderPref.LightT_Eyesight)))
            {
                lightTypes.Add( (RenderPref.LightT_Eyesight)i );
            }
        }

        foreach(RenderPref.LightT_Eyesight type in lightTypes)
        {
			menuItem = Instantiate(Resources.Load<GameObject>("UI Elements/PopUpList/MenuItem_Style1")) as GameObject;            
			SBMenuItem_Style1 menuItemStyle = menuItem.GetComponent<SBMenuItem_Style1>();

			// The enum name is used directly as the label, so the checkmark appears only when the
			// parent's label equals the name exactly.
			string text = type.ToString();
			
			menuItemStyle.OriginalText = text;
			menuItemStyle.mValue = type.ToString();

			menuItem.name = text;
			menuItem.transform.Find("name").GetComponent<UILabel>().text = text;
			
			// 옵션의 값이 PopUpList에 표시된 값과 일치하는 경우에는 맨 앞에 체크 마크 표시.
			if (text.Equals(val))
			{
				menuItemStyle.showIcon( true, "checkmark_white" );
			}
			else
			{
				menuItemStyle.showIcon( false, null );
			}
			
			menuItemStyle.showIndicator(false);
			
			menuItem.GetComponent<UIWidget>().width = width;
			menuItem.GetComponent<UIWidget>().depth = 250; // UIPopupList가 2100을 사용하므로 그보다는 낮게 설정하고,

            popUpList.addMenuItem(menuItem);
            flowLayout.Reposition();
        }

        popUpList.init();
    }

    private void OnDestroy()
    {
    }

    // === Variables ===

    private SBPopUpList popUpList;
    private UIFlow flowLayout;
}
