/*
 * Keeps the View menu in step with application state by rewriting toggle labels and enabling or
 * disabling the zoom items every frame. Start looks up the items under FlowLayout by their object
 * names, then calls Update once so the labels are set straight away. Update reads ground,
 * recent-parts widget, building palette, panel layout and viewport state from shared singletons.
 */
using UnityEngine;

public class MenuBar_View : MonoBehaviour
{
	
	private SBMenuItem_Style6 zoomInMenu;
	private SBMenuItem_Style6 zoomOutMenu;
	private SBMenuItem_Style6 zoomToFitMenu;
	private SBMenuItem_Style6 showRecentWidgetMenu;
	private SBMenuItem_Style6 expandBuildingPaletteMenu;
	private SBMenuItem_Style6 hideOrShowAllPanelsMenu;
	private SBMenuItem_Style6 hideOrShowSidePanelMenu;
	private SBMenuItem_Style6 hideGroundMenu;

	void getComponents()
	{
		Transform flowLayout = transform.Find("FlowLayout");
		zoomInMenu = flowLayout.Find("Zoom In").GetComponent<SBMenuItem_Style6>();
		zoomOutMenu = flowLayout.Find("Zoom Out").GetComponent<SBMenuItem_Style6>();
		zoomToFitMenu = flowLayout.Find("Zoom to Fit").GetComponent<SBMenuItem_Style6>();
		showRecentWidgetMenu = flowLayout.Find("Recent Widget").GetComponent<SBMenuItem_Style6>();
		expandBuildingPaletteMenu = flowLayout.Find("Expand Building Palette").GetComponent<SBMenuItem_Style6>();
		hideOrShowAllPanelsMenu = flowLayout.Find("Hide All Panels").GetComponent<SBMenuItem_Style6>();
		hideOrShowSidePanelMenu = flowLayout.Find("Hide Side Panel").GetComponent<SBMenuItem_Style6>();
		hideGroundMenu = flowLayout.Find("Hide Ground").GetComponent<SBMenuItem_Style6>();
	}

	void Start()
	{
		getComponents();

		Update();
	}

	void Update()
	{
		if (GameWorld.Current.IsHidedGround)
		{
			hideGroundMenu.OriginalText = "Show Ground";
		}
		else 
		{
			hideGroundMenu.OriginalText = "Hide Ground";
		}

		if(RecentWidget.Current == null)
		{
			showRecentWidgetMenu.OriginalText = "Show Recently Used Parts";
		}
		else
		{
			showRecentWidgetMenu.OriginalText = "Hide Recently Used Parts";
		}

		// With no building palette present, this label keeps whatever text it had last.
		if (BuildingPalettePanel.Current != null)
		{
			if (!BuildingPalettePanel.Current.IsCollapsed)
			{
				expandBuildingPaletteMenu.OriginalText = "Collapse Building Palette";
			}
			else
			{
				expandBuildingPaletteMenu.OriginalText = "Expand Building Palette";
			}
		}

		// Show All Panels is offered only when both the right panel and the building palette are
		// minimized; if either one is visible, the item hides all panels.
		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized)
		{
			hideOrShowAllPanelsMenu.OriginalText = "Show All Panels";
		}
		else
		{
			hideOrShowAllPanelsMenu.OriginalText = "Hide All Panels";
		}
		if (Preferences.Instance.LayoutInfo.IsRightPanelMinimized)
		{
			hideOrShowSidePanelMenu.OriginalText = "Show Side Panel";
		}
		else
		{
			hideOrShowSidePanelMenu.OriginalText = "Hide Side Panel";
		}

		// Zoom commands need a target, so all three are disabled while no viewport is current.
		if(ViewportsManager.Instance.CurrentViewport == null)
		{
			zoomInMenu.disable();
			zoomOutMenu.disable();
			zoomToFitMenu.disable();
		}
		else 
		{
			zoomInMenu.enable();
			zoomOutMenu.enable();
			zoomToFitMenu.enable();
		}
	}
}
