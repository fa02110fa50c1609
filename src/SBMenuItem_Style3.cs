/*
 * Drives a plain pop-up menu row. init caches the "Text" label, records its first text as the
 * original text and greys the row out when it is flagged disabled. enable and disable switch the
 * label colour and the collider that receives clicks.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style3 : PopUpMenu")]
public class SBMenuItem_Style3 : SBMenuItem {
    UILabel mainTextLabel;
    public GameObject m_GameObject_Highlight;
    /// <summary>
    /// Write-only; it shows or hides the highlight object and does nothing when none is assigned.
    /// </summary>
    public bool IsSelecting{
        set{
            if(m_GameObject_Highlight != null){
                m_GameObject_Highlight.SetActive(value);
            }
        }
    }
    
    public string MainText {
        get {
            // Looks the label up on first use, so the text can be read or set before init has run.
            if(mainTextLabel == null){
                getComponents();
            }
            return mainTextLabel.text;
        }
        
        set {
            if(mainTextLabel == null){
                getComponents();
            }
            mainTextLabel.text = value;
        }
    }



    public override void enable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            label.color = Color.black;
        }
        GetComponent<BoxCollider>().enabled = true;
    }

    public override void disable() {
        UILabel[] childLabels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in childLabels) {
            label.color = Color.gray; //gray
        }
        GetComponent<BoxCollider>().enabled = false;
    }


    public override void init() {
        getComponents();
        
        if(originalText == null){
            originalText = mainTextLabel.text;
        }

        if(isDisable){
            disable();
        }
    }
    
    private void getComponents(){
        mainTextLabel = transform.Find("Text").GetComponent<UILabel>();
    }
}
