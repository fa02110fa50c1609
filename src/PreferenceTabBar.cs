/*
 * Switches a preferences window between its General, Appearance and Input panels. Start finds the
 * three tab buttons among this object's children, hooks their clicks and opens General. Each click
 * handler activates one content panel, deactivates the others, and marks the chosen button by
 * giving it its pressed color as default while the rest get their disabled color.
 */
using UnityEngine;

public class PreferenceTabBar : MonoBehaviour {

	public GameObject GeneralContent;
    public GameObject AppearanceContent;
    public GameObject InputContent;
    public GameObject ExportContent;
	private SBButton generalBtn, appearanceBtn, inputBtn, exportBtn;

	
	// Use this for initialization
	void Start () {
		// The buttons must be found before OnClickGeneral runs below, since every handler writes
		// their colors; Find returns null for a missing child name, and GetComponent on that null
		// then throws.
		generalBtn = transform.Find("General").GetComponent<SBButton>();
        appearanceBtn = transform.Find("Appearance").GetComponent<SBButton>();
        inputBtn = transform.Find("Input").GetComponent<SBButton>();
		
		EventDelegate.Add (generalBtn.onClick, OnClickGeneral);
        EventDelegate.Add (appearanceBtn.onClick, OnClickAppearance);
        EventDelegate.Add (inputBtn.onClick, OnClickInput);
		
		// set default tab
		OnClickGeneral();
	}
		
	void OnClickGeneral(){
        // Content panels are optional, so each is null-checked; the buttons are not.
        if(AppearanceContent != null) AppearanceContent.SetActive(false);
        if(InputContent!=null) InputContent.SetActive(false);
        if(GeneralContent!=null)GeneralContent.SetActive(true);
        generalBtn.defaultColor = generalBtn.pressed;
        appearanceBtn.defaultColor = appearanceBtn.disabledColor;
        inputBtn.defaultColor = inputBtn.disabledColor;
	}

    void OnClickAppearance()
    {
        if (InputContent != null) InputContent.SetActive(false);
        if (GeneralContent != null) GeneralContent.SetActive(false);
        if (AppearanceContent != null) AppearanceContent.SetActive(true);
        inputBtn.defaultColor = inputBtn.disabledColor;
        generalBtn.defaultColor = generalBtn.disabledColor;
        appearanceBtn.defaultColor = appearanceBtn.pressed;
    }

    void OnClickInput()
    {
        if (InputContent != null) InputContent.SetActive(true);
        if (GeneralContent != null) GeneralContent.SetActive(false);
        if (AppearanceContent != null) AppearanceContent.SetActive(false);
        if (ExportContent != null) ExportContent.SetActive(false);
        inputBtn.defaultColor = inputBtn.pressed;
        generalBtn.defaultColor = generalBtn.disabledColor;
        appearanceBtn.defaultColor = appearanceBtn.disabledColor;
        if (exportBtn != null) exportBtn.defaultColor = appearanceBtn.disabledColor;
     
    }
}
