/*
 * Toolbar button that starts the stability simulation through MenuHandler and shows whether the
 * simulation is running. The pressed look follows the simulator's onChanged event rather than the
 * click itself. While the simulation runs, opening a file, modifying the loaded file or switching
 * its active model ends it. These listeners are removed when the simulation stops, and destroying
 * the button unsubscribes and terminates any run.
 */
using UnityEngine;

public class ToolBar_StabilityTest : MonoBehaviour
{
    private SBButton button;
    private BoxCollider boxCollider;

    private bool isPressed = false;

    /// <summary>
    /// Disabled turns off the collider so the button ignores hover and press; any other state turns
    /// it back on.
    /// </summary>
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
    /// A release becomes a click only on this object, and for a mouse only while it is still
    /// hovered.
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
            else if (UICamera.currentScheme == UICamera.ControlScheme.Mouse)
            {
                if (UICamera.hoveredObject == gameObject)
                {
                    this.OnClickItem();
                }
            }
        }
    }

    void getComponents()
    {
        button = GetComponent<SBButton>();
        boxCollider = GetComponent<BoxCollider>();
    }

    /// <summary>
    /// No state is set here; the look changes once the simulator reports its new state.
    /// </summary>
    void OnClickItem()
    {
        MenuHandler.Current.HandleStablityTest(0, null);
    }

    /// <summary>
    /// The button shows Pressed with file listeners attached while the simulation runs, and Normal
    /// with them removed once it stops.
    /// </summary>
    void HandleStabilityTestStateChanged()
    {
        if (StablitySimulator.Instance.IsSimulationOn)
        {
            SetState(SBButtonColor.State.Pressed, false);
            this.AddEventListener();
        }
        else
        {
            SetState(SBButtonColor.State.Normal, false);
            this.ReleaseEventListener();
        }
    }

    void AddEventListener()
    {
        BelleMex.Instance.onPrepareOpenLDrawFile += HandleReleaseStabilityTest;
        // The per-file events are hooked only if a file is loaded at this moment.
        if (BelleMex.Instance.LoadedFile != null)
        {
            BelleMex.Instance.LoadedFile.onModified += HandleReleaseStabilityTest;
            BelleMex.Instance.LoadedFile.onActiveModelChanged += HandleReleaseStabilityTest;
        }
    }

    void ReleaseEventListener()
    {
        BelleMex.Instance.onPrepareOpenLDrawFile -= HandleReleaseStabilityTest;
        if (BelleMex.Instance.LoadedFile != null)
        {
            BelleMex.Instance.LoadedFile.onModified -= HandleReleaseStabilityTest;
            BelleMex.Instance.LoadedFile.onActiveModelChanged -= HandleReleaseStabilityTest;
        }
    }

    /// <summary>
    /// Any watched file event ends the current run.
    /// </summary>
    void HandleReleaseStabilityTest()
    {
        StablitySimulator.Instance.TerminateSimulation();
    }

    /// <summary>
    /// Unsubscribes first, then ends any simulation still running.
    /// </summary>
    void OnDestroy()
    {
        StablitySimulator.onChanged -= HandleStabilityTestStateChanged;
        StablitySimulator.Instance.TerminateSimulation();
    }

    void Start()
    {
        getComponents();

        StablitySimulator.onChanged += HandleStabilityTestStateChanged;
    }

    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            UITooltip.Show("Stability Test");
        }
    }
}
