/*
 * Toolbar button that calls UndoRedoManager.Undo on click and polls every frame to disable itself
 * while there is nothing to undo. The collider's enabled flag records whether the button is
 * available, so SetState leaves the collider alone and Update toggles it directly.
 */
using UnityEngine;

public class ToolBar_Undo : MonoBehaviour
{
    private SBButtonColor buttonColor, buttonColorText;
    private SBButton button;
    private BoxCollider boxCollider;

    private bool isPressed = false;

    /// <summary>
    /// Besides the button, this drives two colour components, for background and text.
    /// </summary>
    void SetState(SBButtonColor.State state, bool immediate)
    {
        button.SetState(state, immediate);
        buttonColor.SetState(state, immediate);
        buttonColorText.SetState(state, immediate);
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
            if (boxCollider.enabled)
            {
                SetState(isOver ? SBButtonColor.State.Hover : SBButtonColor.State.Normal, false);
            }
        }
    }

    /// <summary>
    /// Inside this method, isPressed means the parameter, which hides the field. In the release
    /// branches it is false, so every release that is not an undo resets the look to Normal.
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
                UndoRedoManager.Instance.Undo();
                SetState(SBButtonColor.State.Normal, false);
            }
            else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse && UICamera.hoveredObject == gameObject)
            {
                UndoRedoManager.Instance.Undo();
                SetState(SBButtonColor.State.Normal, false);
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
        // Takes the second and third SBButtonColor components on the object; with fewer than
        // three, indexing throws.
        buttonColor = GetComponents<SBButtonColor>()[1];
        buttonColorText = GetComponents<SBButtonColor>()[2];
        boxCollider = GetComponent<BoxCollider>();
    }

    void Start()
    {
        getComponents();
        // Starts with the disabled look; the first Update aligns the collider with the undo
        // history.
        SetState(SBButtonColor.State.Disabled, false);
    }

    void Update()
    {
        // Changes happen only on transitions, so hover and pressed looks are not overwritten every
        // frame.
        if (UndoRedoManager.Instance.IsEmpty_Undo)
        {
            if (boxCollider.enabled)
            {
                boxCollider.enabled = false;
                SetState(SBButtonColor.State.Disabled, false);
            }
        }
        else
        {
            if (!boxCollider.enabled)
            {
                boxCollider.enabled = true;
                SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Undo the last action");
        }
    }

}
