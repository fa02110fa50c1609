/*
 * A clickable arrow button driven by the UICamera OnHover and OnPress messages. It sets its colour
 * through SBButtonColor and raises onClicked when a press is released on the button itself. The
 * collider is turned off in the Disabled state, so no input reaches it then. Start caches both
 * components, so calling SetState before Start dereferences null fields.
 */
using UnityEngine;

public class TabBar_NextTab : MonoBehaviour
{
    public delegate void VoidDelegate();
    public VoidDelegate onClicked;

    private SBButtonColor buttonColor;
    private BoxCollider boxCollider;
    private bool isPressed = false;

    /// <summary>
    /// isPressed follows the Pressed state, so hover changes cannot override the pressed colour.
    /// </summary>
    public void SetState(SBButtonColor.State state, bool immediate)
    {
        if (state == SBButtonColor.State.Disabled)
            boxCollider.enabled = false;
        else
            boxCollider.enabled = true;

        buttonColor.SetState(state, immediate);

        if (state == SBButtonColor.State.Pressed)
            isPressed = true;
        else
            isPressed = false;
    }

    /// <summary>
    /// Ignored while held down or disabled.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (!isPressed && boxCollider.enabled)
            SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
    }

    /// <summary>
    /// Here isPressed is the parameter, which shadows the field. In the release branches it is
    /// false, so their !isPressed tests always pass. A controller release on the button clicks; a
    /// mouse release clicks only if still hovering the button.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (isPressed)
            SetState(SBButtonColor.State.Pressed, false);
        else if (UICamera.currentTouch.current == gameObject)
        {
            if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
            {
                OnClickItem();
            }
            else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse &&
                UICamera.hoveredObject == gameObject)
            {
                OnClickItem();
            }
            else if(!isPressed)
                SetState(SBButtonColor.State.Normal, false);
        }
        else if(isPressed == false)
            SetState(SBButtonColor.State.Normal, false);
    }

    private void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Clears the field before notifying, so hover colouring resumes after the click.
    /// </summary>
    private void OnClickItem()
    {
        isPressed = false;
        if (onClicked != null)
            onClicked();
    }

    private void handleEvent()
    {

    }

    private void initEventHandler()
    {

    }

    private void Start()
    {
        getComponents();
        initEventHandler();
        handleEvent();
    }
}
