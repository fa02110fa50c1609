/*
 * Success banner that shows progress and picks an icon and message. It removes itself after 0.8
 * seconds and asks for the next tutorial, or ends the tutorial if its close button is pressed
 * first.
 */
using UnityEngine;
using System;

public class Tutorial_Success : MonoBehaviour
{
    public SBButton closeButton;
    public UISprite mainSprite;
    public UISprite progressSprite;
    public UILabel descLabel;

    /// <summary>
    /// Seconds left before the banner closes itself; Update counts it down.
    /// </summary>
    float targetTime = 0.8f;

    public static Tutorial_Success Instantiate(float progress, int typeIndex = 0)
    {
        GameObject dialogObject = (UnityEngine.Object.Instantiate(Resources.Load("Tutorial/TutorialWidget_Success"))) as GameObject;
        Tutorial_Success dialog = dialogObject.GetComponent<Tutorial_Success>();

        // Progress is a fraction of the widget width, truncated to an int: a width of 400 and a
        // progress of 0.25 give a right anchor of 100.
        dialog.progressSprite.rightAnchor.absolute = (int)(dialog.GetComponent<UIWidget>().width * progress);
        // Values other than 0, 1 or 2 leave the prefab's sprite and text unchanged.
        switch (typeIndex)
        {
            case 0:
                {
                    dialog.mainSprite.spriteName = "thumbs-up";
                    dialog.descLabel.text = "Awesome!";
                    break;
                }
            case 1:
                {
                    dialog.mainSprite.spriteName = "thumbs-up";
                    dialog.descLabel.text = "Great!";
                    break;
                }
            case 2:
                {
                    dialog.mainSprite.spriteName = "check";
                    dialog.descLabel.text = "Nice work!";
                    break;
                }
        }

        // set parent transform
        GameObject overlayPanel = GameObject.Find("PanelForOverlay");
        if (overlayPanel != null)
        {
            dialogObject.transform.SetParent(overlayPanel.transform);
        }

        // set default transform data
        dialogObject.transform.localScale = new Vector3(1, 1, 1);
        // Screen sizes are ints, so the halves are integer divisions: at 1920 by 1080 the local
        // position is (-940, 440, 0).
        dialogObject.transform.localPosition = new Vector3(-Screen.width / 2 + 20, Screen.height / 2 - 100);

        return dialog;
    }

    void Start()
    {
        EventDelegate.Add(this.closeButton.onClick, delegate ()
        {
            DestroyImmediate(this.gameObject);
            TutorialManager.Instance.Finish();
        });
    }

    void Update()
    {
        targetTime -= Time.deltaTime;

        // DestroyImmediate stops further Update calls, so the next tutorial is requested only
        // once. A close click before this point destroys the banner and calls Finish instead.
        if(targetTime <= 0.0)
        {
            DestroyImmediate(this.gameObject);
            TutorialManager.Instance.GotoNextTutorial();
        }
    }
}
