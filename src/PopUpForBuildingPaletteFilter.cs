/*
 * Keeps two checkbox menu items in step with the building palette filter preferences: a box is
 * checked when its hide option is off. It refreshes on Start and on each change event, and
 * unsubscribes on destroy.
 */
using UnityEngine;

public class PopUpForBuildingPaletteFilter : MonoBehaviour {

	// Use this for initialization
	void Start () {

        UpdateCheckMenuItems();

        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption += UpdateCheckMenuItems;
    }

    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -= UpdateCheckMenuItems;
    }
	
	void UpdateCheckMenuItems () {

        // Relies on child order: the first item maps to the decorated option and the second to the
        // unavailable-colour option.
        SBMenuItem_Style_TextWithCheckBox[] SBMenuItems = transform.Find("FlowLayout").GetComponentsInChildren<SBMenuItem_Style_TextWithCheckBox>();

        SBMenuItems[0].IsChecked = ! Preferences.Instance.BelleMexConfig.IsHideDecoratedinBuildingPalette;
        SBMenuItems[1].IsChecked = !Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette;
    }
}
