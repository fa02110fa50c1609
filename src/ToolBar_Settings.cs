/*
 * Settings button that opens the preferences window and hides itself on screens narrower than 1066
 * pixels. The size handler runs once in Start and then on each onScreenSizeChanged event, which
 * can make the button active again.
 */
using UnityEngine;

public class ToolBar_Settings : MonoBehaviour {

	void OnHandleScreenSizeChanged(){
        if (Screen.width < 1066)
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
    }

	void OnClick(){
		PreferencesWindow.Instantiate();
	}

	void OnDestroy(){
		Preferences.Instance.onScreenSizeChanged -= OnHandleScreenSizeChanged;
	}

	void Start () {
		Preferences.Instance.onScreenSizeChanged += OnHandleScreenSizeChanged;
		OnHandleScreenSizeChanged();
	}
	
	void OnTooltip(bool isShow){
		if(isShow)
			UITooltip.Show("Edit Studio preferences");
	}
}
