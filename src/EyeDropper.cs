/*
 * A toggle button for the eyedropper tool, kept in step with the shared ToolMode preference.
 * Setting IsActive writes ToolMode, and a ToolMode change made elsewhere switches this tool off
 * through its handler. Visual updates are deferred: the setters only raise mUpdateState, and
 * Update applies the button state and cursor at most once per frame. A click first deactivates
 * PaintBucket, so the two tools do not stay on together.
 */
using UnityEngine;

public class EyeDropper : MonoBehaviour
{
    public static EyeDropper current;

    bool mUpdateState;
    public Texture2D mouseCursorTexture;

    private bool isActive = false;
    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            // This early return also ends the loop that starts when writing ToolMode fires
            // onChangedToolMode, whose handler sets IsActive = false again.
            if (isActive == value)
                return;

            isActive = value;
            mUpdateState = true;
            if (isActive == true)
            {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.EyeDropper;
            }
            else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.EyeDropper)
            {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
            }
        }
    }

    public void updateCursor()
    {
        mUpdateState = true;
    }

    SBButtonColor buttonColor;

    void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
    }

    void Start()
    {
        getComponents();
        // Subscribed here and removed in OnDestroy, so the preference does not keep calling into a
        // destroyed object.
        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandlehangedToolMode;
        current = this;
    }

    void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandlehangedToolMode;

        if (MouseCursorManager.Current != null)
        {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
        }
    }

    void HandlehangedToolMode()
    {
        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper)
        {
            IsActive = false;
        }
    }

    void OnClick()
    {
        PaintBucket.current.IsActive = false;
        // The selection is cleared only when the tool is about to turn on.
        if (isActive == false)
        {
            SelectionManager.Instance.clearSelection();
        }

        IsActive = !IsActive;
        mUpdateState = true;
    }

    /// <summary>
    /// The active branch checks for a cursor manager, but the inactive branch assumes one exists.
    /// </summary>
    void updateState()
    {
        if (isActive)
        {
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);

            }
            buttonColor.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
        }
    }


    void Update()
    {
        if (mUpdateState)
        {
            updateState();
            mUpdateState = false;
        }
    }

    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Grab color from part");
        }
    }
}
