/*
 * Dialog that asks whether to begin the tutorial and reports the answer through onSubmit.
 * Instantiate loads the prefab and places it under the overlay panel; Start then wires the three
 * buttons.
 */
using UnityEngine;
using System;

public class Tutorial_Start : MonoBehaviour
{
    public delegate void BoolDelegate(bool booleanValue);
    public BoolDelegate onSubmit;

    public SBButton closeButton;
    public SBButton startButton;
    public SBButton notNowButton;

    public static Tutorial_Start Instantiate()
    {
        GameObject dialogObject = UnityEngine.Object.Instantiate(Resources.Load("Tutorial/TutorialWidget_Start")) as GameObject;
        Tutorial_Start dialog = dialogObject.GetComponent<Tutorial_Start>();

        // set parent transform
        GameObject overlayPanel = GameObject.Find("PanelForOverlay");
        if (overlayPanel != null)
        {
            dialogObject.transform.SetParent(overlayPanel.transform);
        }

        // set default transform data
        dialogObject.transform.localScale = new Vector3(1, 1, 1);
        // SetParent keeps world position by default, so scale and position are reset after
        // parenting to put the dialog at the panel's origin at unit scale.
        dialogObject.transform.localPosition = new Vector3(0, 0, 0);

        return dialog;
    }

    void Start()
    {
        // Close and Not now destroy the dialog before calling onSubmit(false), so the handler runs
        // after the dialog object is already gone.
        EventDelegate.Add(this.closeButton.onClick, delegate ()
        {
            DestroyImmediate(this.gameObject);
            if (onSubmit != null)
            {
                onSubmit(false);
            }
        });

        EventDelegate.Add(this.notNowButton.onClick, delegate ()
        {
            DestroyImmediate(this.gameObject);
            if (onSubmit != null)
            {
                onSubmit(false);
            }
        });

        // This button does not destroy the dialog; it stays open after onSubmit(true).
        EventDelegate.Add(this.startButton.onClick, delegate ()
        {
            if (onSubmit != null)
            {
                onSubmit(true);
            }
        });
    }
}
