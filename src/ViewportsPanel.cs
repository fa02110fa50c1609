using UnityEngine;
using System.Collections.Generic;


public class ViewportsPanel : MonoBehaviour {
	/// <summary>
	/// Copies the panel sizes from the layout preferences into this widget's anchors. Right is
	/// negated so the right edge moves left by RightWidth.
	/// </summary>
	void OnLayoutChanged() {
		UIWidget widget = GetComponent<UIWidget>();
		LayoutInfo info = Preferences.Instance.LayoutInfo;
		widget.leftAnchor.absolute = info.LeftWidth;
		widget.rightAnchor.absolute = -info.RightWidth;
		widget.bottomAnchor.absolute = info.BottomHeight;		
		widget.BroadcastMessage("UpdateAnchors");
	}
	
	/* intended for 4-viewports */
	private void OnViewportsLayoutChanged() {
		reInitViewports();
	}
	
	private void reInitViewports() {
		//first check current number of viewports
		if(transform.childCount != Preferences.Instance.ViewportsLayoutInfo.NumOfViewport) {
			// Captured before the list is cleared, so new viewports beyond the old count can copy
			// the current camera.
			OrbitControl currentViewportOrbitControl = ViewportsManager.Instance.CurrentViewport != null ? ViewportsManager.Instance.CurrentViewport.OrbitControl : null;
			//store current viewports orbit control to the list
			List<OrbitControl> oldViewportControls = new List<OrbitControl>();
			foreach(Viewport viewport in ViewportsManager.Instance.ViewportList) {
				oldViewportControls.Add(viewport.OrbitControl);
			}
			//now clear the viewport list
			ViewportsManager.Instance.ViewportList.Clear();
			//Remove last viewports game object
			for(int i = 0; i < transform.childCount; i ++) {
				// Destroy is deferred to the end of the frame, so childCount does not shrink while
				// this loop runs.
				Destroy(transform.GetChild(i).gameObject);
			}
			//add viewports game object as many as it should be
			var panelUICamera = transform.parent.Find("Camera_UI").GetComponent<Camera>();
			// Never more than four viewports, whatever the preference says.
			for(int count = 0 ; count < Preferences.Instance.ViewportsLayoutInfo.NumOfViewport && count < 4 ; count ++) {
				GameObject newViewport = (GameObject)Instantiate(Resources.Load("Viewport"));
				Viewport newViewportObject = newViewport.GetComponent<Viewport>();
				newViewportObject.LocalIndex = count;
				newViewport.transform.SetParent(gameObject.transform);
				
				UIViewport newUIViewport = newViewport.GetComponentInChildren<UIViewport>();
				newUIViewport.sourceCamera = panelUICamera;
					
				newViewport.name = "Viewport";
				
				//we should inherit orbit control
				if(count < oldViewportControls.Count) {
					OrbitControl newOrbitControl = newViewportObject.transform.Find("ViewportCamera").GetComponent<OrbitControl>();
					newOrbitControl.apply(oldViewportControls[count]);
				} else if(currentViewportOrbitControl != null) {
					OrbitControl newOrbitControl = newViewportObject.transform.Find("ViewportCamera").GetComponent<OrbitControl>();
					newOrbitControl.apply(currentViewportOrbitControl);
				}
				
				//assignment this new viewport script to manage
				ViewportsManager.Instance.ViewportList.Add(newViewportObject);
				// set current viewport as new viewport to have highest priority in showing.
				ViewportsManager.Instance.CurrentViewport = newViewportObject;
			}
		} else {
			//update all configuration which defined in ViewportLayoutInfo
			this.reConfigureViewports();
		}

	}
	
	private void reConfigureViewports () {
		Viewport[] allViewports = base.gameObject.GetComponentsInChildren<Viewport>();
		int i = 0;
		foreach(Viewport viewport in allViewports) {
			//not update if the viewport is preview
			if(viewport.LocalIndex == -1) continue;
			// upadte index
			viewport.LocalIndex = i ++;
			// set the tranform
			viewport.reConfigure();
		}
	}
	
	/// <summary>
	/// The first build and layout happen here. Later changes arrive through the preference events,
	/// which are removed in OnDestroy.
	/// </summary>
	void Start() {
		reInitViewports();
		Preferences.Instance.ViewportsLayoutInfo.onChanged += OnViewportsLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize += OnLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += OnLayoutChanged;
		OnLayoutChanged();
	}
	
	void OnDestroy() {
		Preferences.Instance.ViewportsLayoutInfo.onChanged -= OnViewportsLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedBuildingPalettePanelSize -= OnLayoutChanged;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= OnLayoutChanged;
	}
}
