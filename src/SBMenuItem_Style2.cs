/*
 * Menu item with a main label and a secondary label, found by the child names "Text" and
 * "SubText". The properties look the labels up on first use, so they work before init. enable and
 * disable recolour all labels and toggle the BoxCollider.
 */
using UnityEngine;

[AddComponentMenu("SB/Menu Item Style2 : SubModelDropDown")]
public class SBMenuItem_Style2 : SBMenuItem
{  	
    private UILabel mainTextLabel;
    private UILabel subTextLabel;

    #region Property

    public string MainText
    {
        get
        {
            if (mainTextLabel == null)
            {
                getComponents();
            }
            return mainTextLabel.text;
        }

        set
        {
            if (mainTextLabel == null)
            {
                getComponents();
            }
            mainTextLabel.text = value;
        }
    }
  
    public string SubText
    {
        get
        {
            if (subTextLabel == null)
            {
                getComponents();
            }
            return subTextLabel.text;
        }

        set
        {
            if (subTextLabel == null)
            {
                getComponents();
            }
            subTextLabel.text = value;
        }
    }
    #endregion

    #region Function
    public override void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.black;
        }
        GetComponent<BoxCollider>().enabled = true;
    }

    public override void disable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();

        foreach (UILabel label in labels)
        {
            label.color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    }
    /// <summary>
    /// 멤버변수 초기화.
    /// </summary>
    /// 
    public override void init()
    {
        // Refreshes both label references each time and keeps any originalText set earlier.
        getComponents();

        if (originalText == null)
        {
            originalText = mainTextLabel.text;  //현재 텍스트를 originaltext로 할당
        }
        
    }

    /// <summary>
    /// If either child is missing, Find returns null and the GetComponent call throws.
    /// </summary>
    private void getComponents()
    {
        mainTextLabel = transform.Find("Text").GetComponent<UILabel>();
        subTextLabel = transform.Find("SubText").GetComponent<UILabel>();
    }

    #endregion
}
