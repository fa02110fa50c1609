/*
 * Turns key presses from the UI camera's key event into editor actions: tool and selection modes,
 * camera orientation presets, camera panning, rotating or moving the selection, file commands,
 * clipboard and undo. Start adds OnKey to UICamera.onKey and stores the instance in the static
 * current field. OnKey first forwards the key to the onKey delegate, stops while tag filtering is
 * active, then picks one of four handlers by platform (macOS player or editor versus anything
 * else) and by whether the selected UI object carries a UIInput. Modifier keys are read live from
 * Input at dispatch time through the static Is* properties. Arrow and WASD keys go through
 * handleArrowKey, which pans the camera when nothing is selected and otherwise rotates or moves
 * the selection along a world axis chosen from the camera's orientation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has no Update loop and acts only when UICamera raises onKey, which Start subscribes to, so it
/// must live in a scene that has a UICamera.
/// </summary>
public class KeyboardShortCut : MonoBehaviour {
    /// <summary>
    /// Signature for listeners that want the raw key code of every key OnKey receives.
    /// </summary>
    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Set in Start to the instance that most recently started, so it stays null until the first
    /// Start has run.
    /// </summary>
    public static KeyboardShortCut current;

    /// <summary>
    /// Invoked in OnKey before tag filtering and before any shortcut runs. handleEscape also reads
    /// it: while it has any subscriber, Escape only collapses the building palette and leaves
    /// selection and tool mode alone.
    /// </summary>
    public KeyCodeDelegate onKey;


    /// <summary>
    /// When true, OnKey returns at once, so neither the onKey listeners nor any shortcut sees the
    /// key.
    /// </summary>
    public bool IgnoreEvent { get; set; }

    /// <summary>
    /// When true, most shortcuts call handleUnSupportedShortcut and return instead of acting.
    /// Delete, Space, Escape, arrow and WASD movement, clipboard, undo and redo, zoom and the
    /// Cmd+Ctrl toggles on macOS are not checked against it and still work.
    /// </summary>
    public bool IsTutorialModeOn { get; set; }

    /// <summary>
    /// Either Command key. Input.GetKey reports the state for the current frame, so the value
    /// matches the frame in which UICamera delivers the key.
    /// </summary>
    public static bool IsCommand {
        get {
            return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        }
    }

    /// <summary>
    /// Either Control key held in the current frame.
    /// </summary>
    public static bool IsCtrl
    {
        get
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }
    }

    /// <summary>
    /// Either Shift key held in the current frame; in handleArrowKey it halves the rotation step.
    /// </summary>
    public static bool IsShift
    {
        get
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }
    }

    /// <summary>
    /// Either Alt (Option) key held in the current frame.
    /// </summary>
    public static bool IsAlt
    {
        get
        {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }
    }


    /// <summary>
    /// Entry point registered with UICamera.onKey. The order matters: the IgnoreEvent check, then
    /// listeners, then the filter check, then the platform handler. Moving the listener call below
    /// the filter check would stop listeners from hearing keys while filtering is on.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key) {

        if (IgnoreEvent) {
            return;
        }

        // Listeners run even when the key goes on to trigger a shortcut below; they cannot cancel
        // it.
        if (onKey != null) {
            onKey(key);
        }
        //If FilterEvent is enabled
        if(UICamera.filterEventNotifyByTag.Count != 0) {
            // A non-empty UICamera.filterEventNotifyByTag blocks every shortcut; only the onKey
            // listeners above have seen this key.
            return;
        }

        // Recomputed on every key so a focus change between presses is picked up; the field is not
        // read anywhere else.
        isLastSelectedItemTextBox = getLastSelectedGoTextBox();

        // Only the macOS standalone player and the macOS editor use the Command-based map. Any
        // other platform falls into the Ctrl-based branch.
        if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
            // MAC by command
            if (!isLastSelectedItemTextBox) {
                handleKey_Mac(key);
            }
            // When a text box has a focus.
            else {
                handleKey_inTextBox_Mac(key);
            }
        }
        else {
            // Windows by CTRL
            if (!isLastSelectedItemTextBox) {
                handleKey_Window(key);
            }
            else {
                handleKey_inTextBox_Window(key);
            }
        }
    }

    /// <summary>
    /// Check that if last selected object is Text box(UIInput)
    /// </summary>
    /// <returns></returns>
    public static bool getLastSelectedGoTextBox() {
        // True only when there is a selected object and that same GameObject has a UIInput
        // component; UIInput components on its children or parents do not count.
        return UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null ? true : false;
    }


    /// <summary>
    /// With a text box focused on macOS, only Escape is acted on here; every other key, Command
    /// shortcuts included, does nothing in this handler.
    /// </summary>
    public void handleKey_inTextBox_Mac(KeyCode key) {

        switch (key) {

            //Escape
            case KeyCode.Escape:
                // Moves the UI selection off the text box to the first child of the GameObject
                // named "Viewports". This requires such an active object with at least one child.
                UICamera.selectedObject = GameObject.Find("Viewports").transform.GetChild(0).gameObject;
                break;
        }
    }

    /// <summary>
    /// Modifiers are read once at the top so that every case tests the same state. Several
    /// developer toggles here need Command and Control together. Apart from select all and search
    /// focus, Command on its own triggers nothing, and Cmd+S is swallowed in the S case.
    /// </summary>
    public void handleKey_Mac(KeyCode key) {
        bool isCmd = IsCommand;
        bool isShift = IsShift;
        bool isAlt = IsAlt;
        bool isCtrl = IsCtrl;
        switch (key) {

            //Backspace or Delete
            case KeyCode.Backspace:
            // Delete and Backspace ignore modifiers and tutorial mode, and do nothing if the
            // selection is empty.
            case KeyCode.Delete:
                handleRemoveSelectingBricks();
                break;

            //Escape
            case KeyCode.Escape:
                handleEscape();
                break;

            //Space key
            case KeyCode.Space:
                // Space only acts while a brick is being dragged; see handleForceReleaseBrick.
                handleForceReleaseBrick();
                break;

            //C
            case KeyCode.C:
                // Cmd+Ctrl+C toggles the collision check and plain C switches to the Clone tool.
                // Any other modifier mix does nothing.
                if (isCmd && isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.UseCollisionCheck = !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
                }
                else if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    // A tool change is refused while a brick is being dragged; the key press is
                    // simply dropped, with no retry later.
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Clone;
                }
                break;

            // Plain H selects the Hinge tool, with the same tutorial and drag guards as C.
            case KeyCode.H:
                if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hinge;
                }
                break;

            // Plain L selects the Hide tool; no modified form of L is handled on macOS.
            case KeyCode.L:
                if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hide;
                }
                break;

            //V
            case KeyCode.V:
                // Plain V sets the selection mode to Default without touching ToolMode. Shift+V
                // cycles selection modes and also forces the Select tool. Cmd+Shift+V inverts the
                // selection, but only when a MenuHandler exists.
                if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
                }
                else if (!isCmd && !isCtrl && !isAlt && isShift) {
                    //Select Tool cycle
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSeletionTool_Cycle();
                }
                else if (isCmd && !isCtrl && !isAlt && isShift) {
                    //Selection Tool : Invert Selection

                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (MenuHandler.Current != null) {
                        MenuHandler.Current.InvertSelection();
                    }

                }

                break;

            //A
            case KeyCode.A:
                // A without Command, Control or Alt goes to the movement handler, and Shift is
                // allowed so Shift+A rotates by 45 degrees. Cmd+A with no other modifier selects
                // all parts.
                if (!isCmd && !isCtrl && !isAlt) {
                    handleArrowKey(key, true, isCmd, isCtrl, isAlt, isShift);
                }
                else if (isCmd && !isCtrl && !isAlt && !isShift) {
                    handleSelectAllParts();
                }
                break;

            //F
            case KeyCode.F:
                if (isCmd && !isCtrl && !isAlt && !isShift) {
                    // Cmd+F gives keyboard focus to the search box. Only the exact Command-only
                    // combination does this.
                    SearchBox.Current.setFocus(true);
                }


                break;

            //Left
            case KeyCode.LeftArrow:
                // The arrow cases pass all modifier flags on, but handleArrowKey only lets Shift
                // change its result.
                handleArrowKey(key, true, isCmd, isCtrl, isAlt, isShift);
                break;

            //D
            case KeyCode.D:
            // D and RightArrow share this call; handleArrowKey tells them apart by key code and
            // uses separate key-set preferences for each.
            case KeyCode.RightArrow:
                handleArrowKey(key, true, isCmd, isCtrl, isAlt, isShift);
                break;

            //W
            case KeyCode.W:
            case KeyCode.UpArrow:
                handleArrowKey(key, true, isCmd, isCtrl, isAlt, isShift);
                break;

            //S
            case KeyCode.S:
            case KeyCode.DownArrow:
                // Cmd+S does nothing here, so the S key only moves or rotates when Command is up.
                // DownArrow moves whatever the modifiers are, because the first half of the test
                // is already true.
                if (key == KeyCode.DownArrow || !isCmd)
                    handleArrowKey(key, true, isCmd, isCtrl, isAlt, isShift);
                break;

            // Backquote returns the view to the free orientation and resets the orbit control.
            // Command is not tested, so Cmd+` also does this.
            case KeyCode.BackQuote:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Free);
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.reset(false);
                    }
                }
                break;
            //View Camera Orientation
            case KeyCode.Alpha1:
            // Digits 1 to 7, on the main row or the keypad, select the fixed orientations Front,
            // Back, Left, Right, Top, Bottom and Orthogonal in that order. Command is not tested,
            // and these cases only report the key while tutorial mode is on.
            case KeyCode.Keypad1:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Front);
                    }
                }
                break;
            case KeyCode.Alpha2:
            case KeyCode.Keypad2:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Back);
                    }
                }
                break;
            case KeyCode.Alpha3:
            case KeyCode.Keypad3:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Left);
                    }
                }
                break;
            case KeyCode.Alpha4:
            case KeyCode.Keypad4:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Right);
                    }
                }
                break;
            case KeyCode.Alpha5:
            case KeyCode.Keypad5:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Top);
                    }
                }
                break;
            case KeyCode.Alpha6:
            case KeyCode.Keypad6:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Bottom);
                    }
                }
                break;
            case KeyCode.Alpha7:
            case KeyCode.Keypad7:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Orthogonal);
                    }
                }
                break;

            //Ctrl + cmd + F12
            case KeyCode.F12:
                // Cmd+Ctrl+F12 flips BrickTexture.ShowPartId. It is not gated by tutorial mode.
                if (isCmd && isCtrl && !isAlt && !isShift) {
                    BrickTexture.ShowPartId = !BrickTexture.ShowPartId;
                }

                break;

            //Action Manual 'R'
            case KeyCode.R:
                // R needs a non-empty selection and no drag in progress, then acts as a toggle. If
                // the palette exists and is in any mode, it is destroyed. If it exists in state
                // None, it enters rotation mode. If it does not exist, it is created and told to
                // start in rotation mode.
                if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }

                    if (SelectionManager.Instance.SelectingCount == 0 || SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }

                    if (ActionPalette.IsInstantiated) {
                        if (ActionPalette.Instace.State != ActionPalette.ActionPaletteStateT.None) {
                            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DestroyActionPalette();
                        }
                        else {
                            ActionPalette.Instace.OnClickRotationMode(true);
                        }
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();
                        // Assigned after ActivateActionPalette, which is the point where this code
                        // relies on Instace to exist. Until then IsInstantiated was false.
                        ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Rotation;
                    }
                }
                break;

            //Action Manual 'T'
            case KeyCode.T:

                // T mirrors R with sliding mode and the Translation start state; pressing T while
                // the palette is in rotation mode closes it rather than switching modes.
                if (!isCmd && !isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }

                    if (SelectionManager.Instance.SelectingCount == 0 || SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }

                    if (ActionPalette.IsInstantiated) {
                        if (ActionPalette.Instace.State != ActionPalette.ActionPaletteStateT.None) {
                            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DestroyActionPalette();
                        }
                        else {
                            ActionPalette.Instace.OnClickSlidingMode(true);
                        }
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();
                        ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Translation;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Turns an arrow key into a world-axis unit vector (plus or minus X, Y or Z) that matches what
    /// the key means on screen, based on the current viewport camera. Q, E and any other key give
    /// Vector3.zero.
    /// </summary>
    private Vector3 getRelativeAxisForTranslation(KeyCode keycode) {
        Vector3 relAxis = Vector3.zero;
        switch (keycode) {
            //y translation
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                // Example: the camera looks 60 degrees down while facing +Z, so forward is about
                // (0, -0.87, 0.5). That gives dotUD = -0.87, dotFB = 0.5 and dotLR = 0. The
                // absolute value of dotUD is above 0.3 and FB dominates with a positive sign, so
                // UpArrow yields Vector3.forward and DownArrow yields Vector3.back.
                float dotUD = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.up);
                float dotLR = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.left);
                float dotFB = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.forward, Vector3.forward);

                // For a near-horizontal view, UpArrow yields Vector3.down and DownArrow yields
                // Vector3.up. Both are flipped once more when the orbit control reports
                // m_isInverted.
                relAxis = Vector3.down;
                // 0.3 on the dot product with world up is a tilt of roughly 17.5 degrees from
                // horizontal. Past that, vertical arrows move along the horizontal axis the camera
                // faces most.
                if (Math.Abs(dotUD) > 0.3f) {
                    // Because the comparison is strict, a camera exactly between two axes (equal
                    // absolute dots) falls to the left/right branch.
                    if (Math.Abs(dotFB) > Math.Abs(dotLR)) {
                        if (dotFB < 0)
                            relAxis = Vector3.back;
                        else
                            relAxis = Vector3.forward;
                    }
                    else {
                        if (dotLR < 0)
                            relAxis = Vector3.right;
                        else
                            relAxis = Vector3.left;
                    }
                }
                else {
                    if (ViewportsManager.Instance.CurrentViewport.OrbitControl.m_isInverted)
                        relAxis *= -1;
                }
                if (keycode == KeyCode.DownArrow)
                    relAxis *= -1;
                break;

            //x,z translation
            case KeyCode.LeftArrow:
            case KeyCode.RightArrow:
                // Uses the negated camera right, so the camera's left. Example: the camera faces
                // +Z with right = (1,0,0). Then dotLR2 = 1 and dotFB2 = 0, so LeftArrow gives
                // Vector3.left and RightArrow, negated below, gives Vector3.right.
                float dotLR2 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right * (-1.0f), Vector3.left);
                float dotFB2 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right * (-1.0f), Vector3.forward);

                if (Math.Abs(dotFB2) > Math.Abs(dotLR2)) {
                    if (dotFB2 < 0)
                        relAxis = Vector3.back;
                    else
                        relAxis = Vector3.forward;
                }
                else {
                    if (dotLR2 < 0)
                        relAxis = Vector3.right;
                    else
                        relAxis = Vector3.left;
                }
                if (keycode == KeyCode.RightArrow)
                    relAxis *= -1;
                break;

            // Q and E have no translation axis and return Vector3.zero.
            case KeyCode.Q:
            case KeyCode.E:
                break;

        }

        return relAxis;
    }

    /// <summary>
    /// Picks a rotation axis among the four horizontal directions, or among up and down, with a
    /// running maximum of dot products against the camera's right or up vector. The result is
    /// rotated a quarter turn from the best match, or kept, then signed by the key. Keys not listed
    /// return Vector3.zero.
    /// </summary>
    private Vector3 getRelativeAxisForRotation(KeyCode keycode) {
        switch (keycode) {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                // Up/Down mapping from the best match of camera right to the candidate: right
                // gives left, back gives forward, left gives right, forward gives back. Example:
                // with camera right = +X, the first dot is 1 and nothing beats it, so the
                // candidate is left. UpArrow returns Vector3.right and DownArrow returns
                // Vector3.left.
                Vector3 candi = Vector3.left;
                float dotDir = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.right);
                float dotDirT = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.back);
                if (dotDirT > dotDir) {
                    dotDir = dotDirT;
                    candi = Vector3.forward;
                }
                dotDirT = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.left);
                if (dotDirT > dotDir) {
                    dotDir = dotDirT;
                    candi = Vector3.right;
                }
                dotDirT = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.forward);
                if (dotDirT > dotDir) {
                    dotDir = dotDirT;
                    candi = Vector3.back;
                }
                return candi * (keycode == KeyCode.UpArrow ? -1 : 1);
            case KeyCode.Q:
            case KeyCode.E:
                // Q/E use the same four comparisons, but each match maps to the horizontal axis a
                // quarter turn further: right gives forward, back gives right, left gives back,
                // forward gives left. Q negates the result.
                Vector3 candiT = Vector3.forward;
                float dotDirT2 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.right);
                float dotDirT22 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.back);
                if (dotDirT22 > dotDirT2) {
                    dotDirT2 = dotDirT22;
                    candiT = Vector3.right;
                }
                dotDirT22 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.left);
                if (dotDirT22 > dotDirT2) {
                    dotDirT2 = dotDirT22;
                    candiT = Vector3.back;
                }
                dotDirT22 = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.right, Vector3.forward);
                if (dotDirT22 > dotDirT2) {
                    dotDirT2 = dotDirT22;
                    candiT = Vector3.left;
                }
                return candiT * (keycode == KeyCode.Q ? -1 : 1);
            case KeyCode.RightArrow:
            case KeyCode.LeftArrow:
                Vector3 candiU = Vector3.down;

                // dotDir and dotDirT are the locals declared in the first case. A switch block is
                // one scope in C#, so they are reused here and assigned fresh before being read.
                dotDir = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.up, Vector3.down);
                dotDirT = Vector3.Dot(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.up, Vector3.up);
                if (dotDirT > dotDir) {
                    dotDir = dotDirT;
                    candiU = Vector3.up;
                }
                // With an upright camera, up·up = 1 beats up·down = -1, so RightArrow returns
                // Vector3.up and LeftArrow returns Vector3.down. With a camera upside down the
                // signs swap.
                return candiU * (keycode == KeyCode.LeftArrow ? -1 : 1);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// After rotating, the selection's initial transforms are refreshed. If a drag is in progress,
    /// its start brick position and start hit position are reset to the current ones, so later drag
    /// maths starts from the rotated state.
    /// </summary>
    private void handleRotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 pos) {
        BelleMexWrapper.Instance.rotateBricks(partList, axis, degree, pos);
        SelectionManager.Instance.updateInitialTransform();

        if (SelectionManager.Instance.DraggingBrick != null) {
            SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
            SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.PointingPosInWorld;
        }
    }

    /// <summary>
    /// Moves the camera or the selection for arrow and WASD keys. Of the flags passed in, only
    /// isShift changes what happens.
    /// </summary>
    private void handleArrowKey(KeyCode keyCode, bool isOnMac, bool isOnCommand, bool isCtrl, bool isAlt, bool isShift) {
        //When nothing selected, camera pan
        if (SelectionManager.Instance.SelectingCount == 0) {
            // With nothing selected, only arrow keys do anything: each pans by 30 in the opposite
            // screen direction, for example LeftArrow pans by (30, 0). A, W, S and D return
            // without effect, as does every key when there is no current viewport.
            if (ViewportsManager.Instance.CurrentViewport != null) {
                switch (keyCode) {
                    case KeyCode.LeftArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.right * 30.0f);
                        break;
                    case KeyCode.RightArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.left * 30.0f);
                        break;
                    case KeyCode.UpArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.down * 30.0f);
                        break;
                    case KeyCode.DownArrow:
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.pan(Vector2.up * 30.0f);
                        break;
                }
            }
            return;
        }

        // The step is a quarter turn by default and 45 degrees while Shift is held. It is used
        // only for rotation; translation always moves one grid unit.
        float degree = 90.0f;
        if (isShift)
            degree = 45.0f;

        // Two separate switches: this one serves arrow keys under the KeysetForArrow preference,
        // and the next serves WASD under KeysetForAWSD. A key can match only one of them.
        switch (keyCode) {
            case KeyCode.UpArrow:
            case KeyCode.RightArrow:
            case KeyCode.DownArrow:
            case KeyCode.LeftArrow:
                // The world axis is brought into the frame of the submodel being edited through
                // the inverse of ParentCombinedTransformMatrix. MultiplyVector applies rotation
                // and scale but no translation. Rotation pivots on PointingPosInWorld. Translation
                // computes a target only for the first selected brick, its position plus the axis
                // times UnitValueXZ for the grid type, and passes that brick to
                // translateSelectingBricks.
                if (Preferences.Instance.BelleMexConfig.KeysetForArrow == KeySetT.Rotate)
                    handleRotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(keyCode)), degree, SelectionManager.Instance.PointingPosInWorld);
                else
                    BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForTranslation(keyCode)) * Extenstions.UnitValueXZ(Preferences.Instance.BelleMexConfig.GridType), false);
                break;
        }
        switch (keyCode) {
            case KeyCode.A:
                // WASD reuse the arrow axes: A as LeftArrow, D as RightArrow, W as UpArrow and S
                // as DownArrow. The rotation step and the pivot are the same as for the arrows.
                if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Rotate)
                    handleRotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(KeyCode.LeftArrow)), degree, SelectionManager.Instance.PointingPosInWorld);
                else
                    BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForTranslation(KeyCode.LeftArrow)) * Extenstions.UnitValueXZ(Preferences.Instance.BelleMexConfig.GridType), false);
                break;
            case KeyCode.D:
                if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Rotate)
                    handleRotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(KeyCode.RightArrow)), degree, SelectionManager.Instance.PointingPosInWorld);
                else
                    BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForTranslation(KeyCode.RightArrow)) * Extenstions.UnitValueXZ(Preferences.Instance.BelleMexConfig.GridType), false);
                break;
            case KeyCode.W:
                if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Rotate)
                    handleRotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(KeyCode.UpArrow)), degree, SelectionManager.Instance.PointingPosInWorld);
                else
                    BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForTranslation(KeyCode.UpArrow)) * Extenstions.UnitValueXZ(Preferences.Instance.BelleMexConfig.GridType), false);
                break;
            case KeyCode.S:
                if (Preferences.Instance.BelleMexConfig.KeysetForAWSD == KeySetT.Rotate)
                    handleRotateBricks(SelectionManager.Instance.SelectingList, SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForRotation(KeyCode.DownArrow)), degree, SelectionManager.Instance.PointingPosInWorld);
                else
                    BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.SelectingList[0], SelectionManager.Instance.SelectingList[0].Position + SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyVector(getRelativeAxisForTranslation(KeyCode.DownArrow)) * Extenstions.UnitValueXZ(Preferences.Instance.BelleMexConfig.GridType), false);
                break;
        }

    }

    /// <summary>
    /// While a text box has focus outside macOS, only the Ctrl file commands are acted on: New,
    /// Save, Save As and Open. Every other key, Escape included, does nothing in this handler.
    /// </summary>
    public void handleKey_inTextBox_Window(KeyCode key) {

        bool isCtrl = IsCtrl;
        bool isAlt = IsAlt;
        bool isShift = IsShift;


        switch (key) {

            //N
            case KeyCode.N:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleOpenEmptyModel();
                }
                break;

            //S
            case KeyCode.S:
                // Ctrl+Alt+S opens the Save As dialog, while Ctrl+S saves in place when possible
                // (see handleSaveModel).
                if (isCtrl && isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSaveAsModel();
                }
                else if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSaveModel();
                }
                break;

            //O
            case KeyCode.O:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleOpenModel();
                }
                break;
        }
    }

    /// <summary>
    /// Main Ctrl-based map. Modifiers are read once and Command is never consulted. Unlike the
    /// macOS map it also binds undo/redo, clipboard, submodels, zoom, panels and ground, and
    /// Ctrl+Alt+C replaces the Cmd+Ctrl combination for the collision toggle.
    /// </summary>
    public void handleKey_Window(KeyCode key) {

        bool isCtrl = IsCtrl;
        bool isAlt = IsAlt;
        bool isShift = IsShift;

        switch (key) {
            //Backspace or Delete
            case KeyCode.Delete:
            case KeyCode.Backspace:
                handleRemoveSelectingBricks();
                break;

            //Case.N
            case KeyCode.N:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleOpenEmptyModel();
                }
                break;

            case KeyCode.S:
                if (isCtrl && isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSaveAsModel();
                }
                else if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSaveModel();
                }
                else {
                    // Any S combination that is not Save or Save As falls through to movement, for
                    // example Ctrl+Shift+S or plain S. handleArrowKey only acts on S when
                    // something is selected.
                    handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                }
                break;

            case KeyCode.A:
                if (isCtrl && !isAlt && !isShift) {
                    // Ctrl+A adds every part to the selection; any other A combination goes to
                    // movement, for example Shift+A rotates 45 degrees.
                    handleSelectAllParts();
                }
                else {
                    handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                }

                break;

            //H
            case KeyCode.H:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hinge;
                }
                break;

            //O
            case KeyCode.O:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleOpenModel();
                }
                break;

            //C
            case KeyCode.C:
                if (isCtrl && !isAlt && !isShift) {
                    // Ctrl+C copies, and this is not gated by tutorial mode. Ctrl+Alt+C toggles
                    // the collision check, and plain C picks the Clone tool when no drag is in
                    // progress.
                    handleCopy();
                }
                else if (isCtrl && isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.UseCollisionCheck = !Preferences.Instance.BelleMexConfig.UseCollisionCheck;
                }
                else if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Clone;
                }


                break;

            //X
            case KeyCode.X:
                // Ctrl+X cuts the selection; no other X combination is bound.
                if (isCtrl && !isAlt && !isShift) {
                    handleCut();
                }

                break;

            //V
            case KeyCode.V:
                // Ctrl+V pastes and plain V sets the Default selection mode. Shift+V cycles
                // selection modes, and Ctrl+Shift+V inverts the selection when a MenuHandler
                // exists. Ctrl+Shift+V does not reach the paste branch, because that branch
                // requires Shift up.
                if (isCtrl && !isAlt && !isShift) {
                    handlePaste();
                }
                else if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
                }
                else if (!isCtrl && !isAlt && isShift) {
                    //Select Tool cycle
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleSeletionTool_Cycle();
                }
                else if (isCtrl && !isAlt && isShift) {
                    //Selection Tool : Invert Selection

                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (MenuHandler.Current != null) {
                        MenuHandler.Current.InvertSelection();
                    }

                }


                break;

            //Space key
            case KeyCode.Space:
                handleForceReleaseBrick();

                break;

            //Escape
            case KeyCode.Escape:
                handleEscape();
                break;

            //F
            case KeyCode.F:
                // Ctrl+F focuses the search box.
                if (isCtrl && !isAlt & !isShift) {
                    SearchBox.Current.setFocus(true);
                }
                break;

            //Z
            case KeyCode.Z:
                // Ctrl+Shift+Z and Ctrl+Y both redo, and Ctrl+Z undoes. None of these is gated by
                // tutorial mode.
                if (isCtrl && !isAlt && isShift) {
                    //Redo
                    UndoRedoManager.Instance.Redo();
                }
                else if (isCtrl && !isAlt && !isShift) {
                    //Undo
                    UndoRedoManager.Instance.Undo();
                }
                break;

            //Y
            case KeyCode.Y:
                if (isCtrl && !isAlt && !isShift) {
                    //Redo
                    UndoRedoManager.Instance.Redo();
                }
                break;

            //Case.LeftArrow
            case KeyCode.LeftArrow:
                handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                break;

            //RightArrow or Case.D
            case KeyCode.D:
            case KeyCode.RightArrow:
                handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                break;

            //UpArrow or Case.W
            case KeyCode.W:
            case KeyCode.UpArrow:
                handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                break;

            //Case.DownArrow
            case KeyCode.DownArrow:
                // DownArrow has its own case because S is handled above together with the Save
                // shortcuts.
                handleArrowKey(key, false, false, isCtrl, isAlt, isShift);
                break;

            //Action Manual 'R'
            case KeyCode.R:
                // Same R toggle as on macOS: a selection is required, no drag may be in progress,
                // and the rotation palette is destroyed, switched to rotation mode, or created in
                // rotation mode.
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.SelectingCount == 0 || SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }

                    if (ActionPalette.IsInstantiated) {
                        if (ActionPalette.Instace.State != ActionPalette.ActionPaletteStateT.None) {
                            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DestroyActionPalette();
                        }
                        else {
                            ActionPalette.Instace.OnClickRotationMode(true);
                        }
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();
                        ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Rotation;
                    }
                }
                break;
            //Action Manual 'T'
            case KeyCode.T:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.SelectingCount == 0 || SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }

                    if (ActionPalette.IsInstantiated) {
                        if (ActionPalette.Instace.State != ActionPalette.ActionPaletteStateT.None) {
                            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DestroyActionPalette();
                        }
                        else {
                            ActionPalette.Instace.OnClickSlidingMode(true);

                        }
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.ActivateActionPalette();
                        ActionPalette.Instace.ForceManualModeOnStart = ActionPalette.ActionPaletteStateT.Translation;
                    }
                }
                else if (isCtrl && !isAlt && !isShift) {
                    // Ctrl+T, unlike plain T, needs no selection and adds an empty step through
                    // the wrapper.
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    BelleMexWrapper.Instance.addEmptyStep();
                }

                break;

            //CTRL+G
            case KeyCode.G:
                // Ctrl+G groups the selection into a new submodel, but only when more than one
                // brick is selected.
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handleCreateIntoSubmodel();
                }
                break;

            //CTRL + U
            case KeyCode.U:
                // Ctrl+U breaks a selected submodel back into its parts; see
                // handlePartsOutSubmodel for the conditions.
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    handlePartsOutSubmodel();
                }
                break;

            //Case.L
            case KeyCode.L:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    if (SelectionManager.Instance.IsOnDraggingBrick) {
                        return;
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hide;
                }
                else if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    // Ctrl+L asks the menu handler to show all hidden parts, passing null as its
                    // argument, while plain L picks the Hide tool.
                    MenuHandler.Current.HandleShowAll(null);
                }
                break;

            case KeyCode.Equals:
                // Ctrl+= zooms in and Ctrl+- zooms out. Shift must be up, so Ctrl+Shift+= does not
                // zoom.
                if (isCtrl && !isAlt && !isShift) {
                    ViewportsManager.Instance.CurrentViewport.zoomIn();

                }
                break;

            //Case.Minus(-)
            case KeyCode.Minus:
                if (isCtrl && !isAlt && !isShift) {
                    ViewportsManager.Instance.CurrentViewport.zoomOut();
                }
                break;

            //Case.0
            case KeyCode.Keypad0:
            case KeyCode.Alpha0:
                if (isCtrl && !isAlt && !isShift) {
                    // Ctrl+0, on the main row or the keypad, zooms to fit.
                    ViewportsManager.Instance.CurrentViewport.zoomToFit();
                }
                break;

            //View Camera Orientation
            case KeyCode.BackQuote:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Free);
                        ViewportsManager.Instance.CurrentViewport.OrbitControl.reset(false);
                    }
                }
                break;
            case KeyCode.Alpha1:
            case KeyCode.Keypad1:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Front);
                    }
                }
                break;
            case KeyCode.Alpha2:
            case KeyCode.Keypad2:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Back);
                    }
                }
                break;
            case KeyCode.Alpha3:
            case KeyCode.Keypad3:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Left);
                    }
                }
                break;
            case KeyCode.Alpha4:
            case KeyCode.Keypad4:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Right);
                    }
                }
                break;
            case KeyCode.Alpha5:
            case KeyCode.Keypad5:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Top);
                    }
                }
                break;
            case KeyCode.Alpha6:
            case KeyCode.Keypad6:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Bottom);
                    }
                }
                break;
            case KeyCode.Alpha7:
            case KeyCode.Keypad7:
                if (!isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                    }
                    else {
                        ViewportsManager.Instance.CurrentViewport.SetCameraOrientation(CameraOrientationT.Orthogonal);
                    }
                }
                break;
            //Slash
            case KeyCode.Slash:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    // Hides both panels if either of them is visible, and shows them only when
                    // both are minimized. The action goes through MenuHandler by its menu label
                    // string.
                    if (!Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized || !Preferences.Instance.LayoutInfo.IsRightPanelMinimized) {
                        MenuHandler.Current.handleMenuSelection("Hide All Panels", null, true);
                    }
                    else {
                        MenuHandler.Current.handleMenuSelection("Show All Panels", null, true);
                    }
                }
                break;

            //Case:B
            case KeyCode.B:
                if (isCtrl && !isAlt && !isShift) {
                    if (IsTutorialModeOn) {
                        handleUnSupportedShortcut(key);
                        return;
                    }
                    // Ctrl+B toggles the ground by sending the matching menu label for the current
                    // IsHidedGround state.
                    if (!GameWorld.Current.IsHidedGround) {
                        MenuHandler.Current.handleMenuSelection("Hide Ground", null, true);
                    }
                    else {
                        MenuHandler.Current.handleMenuSelection("Show Ground", null, true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Steps the selection mode through five ordinals, wrapping to 0. For example, ordinal 4
    /// becomes 5 % 5 = 0. It also switches to the Select tool so the new mode takes effect at once.
    /// </summary>
    private void handleSeletionTool_Cycle() {
        int mode = (int)Preferences.Instance.BelleMexConfig.SelectionMode;
        mode++;
        mode %= 5;
        Preferences.Instance.BelleMexConfig.SelectionMode = (SelectionModeType)mode;
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
    }

    /// <summary>
    /// Adds to the existing selection without clearing it. The parts come from the part being
    /// edited by AssemblyManager if there is one, else from the submodel being edited, else from
    /// every brick in the model.
    /// </summary>
    private void handleSelectAllParts() {
        if (AssemblyManager.Instance.EditingPart != null) {
            SelectionManager.Instance.addToSelection(AssemblyManager.Instance.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null) {
            SelectionManager.Instance.addToSelection(SubModelEditingManager.Instance.AllSubBricks);
        }
        else {
            SelectionManager.Instance.addToSelection(BelleMex.Instance.getAllBricks(true));
        }
    }

    void handleCreateIntoSubmodel() {
        // A single brick, or none, is ignored. The sorted selection list is passed so the new
        // submodel receives the bricks in that order.
        if (SelectionManager.Instance.SelectingCount > 1) {
            BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }

    void handlePartsOutSubmodel() {
        // Needs exactly one selected brick, and the model of the header brick must be a user-level
        // submodel. The three flags are passed as given.
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModel) {
            BelleMexWrapper.Instance.partsOutSubmodel(SelectionManager.Instance.HeaderBrick, true, false, true);
        }
    }

    void handleSaveModel() {
        // Falls back to the save dialog when the loaded file has no path, when its path does not
        // end in ".io" (case-insensitive through ToLower), or when the file no longer exists. For
        // example, an existing "Car.IO" is saved in place, while "car.ldr" opens the dialog.
        if (BelleMex.Instance.LoadedFile.FilePath == null || !BelleMex.Instance.LoadedFile.FilePath.ToLower().EndsWith(".io") || !System.IO.File.Exists(BelleMex.Instance.LoadedFile.FilePath)) {
            FileBrowserHelper.SaveModel();
        }
        else {
            BelleMexWrapper.Instance.saveModelToLocalFileSystem();
        }
    }

    void handleOpenEmptyModel() {
        BelleMexWrapper.Instance.newEmptyModel();
    }

    void handleSaveAsModel() {
        FileBrowserHelper.SaveModel();
    }

    void handleOpenModel() {
        FileBrowserHelper.OpenModel(null);
    }

    /// <summary>
    /// Escape first collapses an expanded building palette and does nothing else on that press.
    /// Later steps run only when the palette is already collapsed and no onKey listener is
    /// attached.
    /// </summary>
    public void handleEscape() {
        if (!BuildingPalettePanel.Current.IsCollapsed) {
            BuildingPalettePanel.Current.collapse();
        }
        else {
            if (onKey == null) {
                if (SelectionManager.Instance.IsOnDraggingBrick) {
                    // While dragging, Escape undoes and returns, so the drag is abandoned through
                    // the undo history instead of clearing the selection.
                    UndoRedoManager.Instance.Undo();
                    return;
                }

                // In the Select tool, Escape clears the selection and any selected steps. In any
                // other tool it does the same and also switches back to Select, even when nothing
                // was selected.
                if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select) {
                    if (SelectionManager.Instance.SelectingCount != 0) {
                        SelectionManager.Instance.clearSelection();
                        if (StepList.current != null) {
                            StepList.current.clearSelctingStepList();
                        }
                    }
                }
                else {
                    if (SelectionManager.Instance.SelectingCount != 0) {
                        SelectionManager.Instance.clearSelection();
                        if (StepList.current != null) {
                            StepList.current.clearSelctingStepList();
                        }
                    }
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
                }
            }
        }
    }

    /// <summary>
    /// Drops the brick being dragged where it is. A brick dragged in from the palette, tracked as
    /// draggingDragDropBrick, is first placed with the collision check skipped. The drag is then
    /// ended with true in both branches.
    /// </summary>
    public void handleForceReleaseBrick() {
        //Releasing force only if we are holding some brick
        if (!SelectionManager.Instance.IsOnDraggingBrick) {
            return;
        }
        if (DragDropBrick.draggingDragDropBrick != null) {
            DragDropBrick.draggingDragDropBrick.OnMouseClick(null, ignoreCollisionCheck: true);
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
        else {
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
    }

    void handleRemoveSelectingBricks() {
        // An empty selection is a no-op, so removeBricks is never called with an empty list.
        if (SelectionManager.Instance.SelectingCount != 0) {
            BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
        }
    }

    void handleCopy() {
        Debug.Log("handleCopy");
        // Copy is passed false and Paste (below) is passed true; each call goes straight to
        // CopyNPasteManager after a debug log line.
        CopyNPasteManager.Instance.Copy(false);
    }

    void handleCut() {
        Debug.Log("handleCut");
        CopyNPasteManager.Instance.Cut();
    }

    void handlePaste() {
        Debug.Log("handlePaste");
        CopyNPasteManager.Instance.Paste(true);
    }

    void handleUnSupportedShortcut(KeyCode keycode) {
    }

    /// <summary>
    /// Counts only the left Command and left Control keys, unlike IsCommand and IsCtrl, which also
    /// accept the right-hand keys.
    /// </summary>
    public static bool GetKeyMultiSelection() {
        return Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl);
    }

    /// <summary>
    /// Subscribes in Start, so keys that arrive before this object's first frame are not handled.
    /// Each instance that starts adds its own handler and replaces current.
    /// </summary>
    void Start() {
        UICamera.onKey += OnKey;
        current = this;
    }

    #region private variables

    /// <summary>
    /// Written at the start of each OnKey dispatch and used only to choose between the text-box
    /// handler and the normal handler.
    /// </summary>
    private bool isLastSelectedItemTextBox;

    #endregion

}
