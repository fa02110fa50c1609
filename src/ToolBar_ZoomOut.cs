/*
 * Toolbar button that zooms the current viewport out when clicked and goes straight back to its
 * normal look. A release on the object counts as a click; with a mouse the pointer must also still
 * hover it.
 */
using UnityEngine;

public class ToolBar_ZoomOut : MonoBehaviour
{
    private SBButtonColor buttonColor;
    private SBButton button;
    private BoxCollider boxCollider;

    private bool isPressed = false;

    void SetState(SBButtonColor.State state, bool immediate)
    {
        if (state == SBButtonColor.State.Disabled)
        {
            boxCollider.enabled = false;
        }
        else
        {
            boxCollider.enabled = true;
        }
        button.SetState(state, immediate);
        buttonColor.SetState(state, immediate);
        if (state == SBButtonColor.State.Pressed)
        {
            isPressed = true;
        }
        else
        {
            isPressed = false;
        }
    }

    void OnHover(bool isOver)
    {
        if (!isPressed)
        {
            // Hover recolours whenever the button is not pressed, without checking the collider.
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Inside this method, isPressed means the parameter, which hides the field. In the release
    /// branches it is false, so any release that is not a click resets the look to Normal.
    /// </summary>
    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            SetState(SBButtonColor.State.Pressed, false);
        }
        else if (UICamera.currentTouch.current == gameObject)
        {
            if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                this.OnClickItem();
            }
            else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
            {
                this.OnClickItem();
            }
            else if (!isPressed)
            {
                SetState(SBButtonColor.State.Normal, false);
            }
        }
        else if (!isPressed)
        {
            SetState(SBButtonColor.State.Normal, false);
        }
    }

    void getComponents()
    {
        button = GetComponent<SBButton>();
        // Uses the second SBButtonColor component on the object, so at least two must be present.
        buttonColor = GetComponents<SBButtonColor>()[1];
        boxCollider = GetComponent<BoxCollider>();
    }

    void OnClickItem()
    {
        // With no current viewport the click only resets the look.
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.zoomOut();
        }
        SetState(SBButtonColor.State.Normal, false);
    }

    void handleEvent()
    {
    }

    void initEventHandler()
    {
    }

    void Start()
    {
        getComponents();
        initEventHandler();
        handleEvent();
    }

    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Zoom out");
        }
    }
}
