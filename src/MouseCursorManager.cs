/*
 * Picks the hardware cursor texture for the current editing situation in two phases. UpdateCursor
 * works out a MouseState into nextState and raises a dirty flag. Update then applies it through
 * Cursor.SetCursor at most once per frame, so several calls in one frame leave only the last
 * state. Changes of dragging state, tool mode and selection mode trigger a fresh UpdateCursor,
 * while NGUI hover events only raise the flag. Handlers are subscribed in Start and removed in
 * OnDestroy, and Start also publishes the instance in Current.
 */
using UnityEngine;




public class MouseCursorManager : MonoBehaviour

{

    /// <summary>
    /// Assigned in Start, not Awake, so it stays unset until this component's Start has run; a
    /// later instance replaces an earlier one.
    /// </summary>
    public static MouseCursorManager Current;

    /// <summary>
    /// Shown for MouseState.None, which UpdateCursor picks when the pointer is outside the
    /// viewport; cursorByDefaultSelect is the one used for Normal.
    /// </summary>
    public Texture2D cursorByDefaultCursor;

    public Texture2D cursorByDefaultSelect;

    public Texture2D cursorForDraggingBrick;

    public Texture2D cursorForRotationBrick;

    public Texture2D cursorForPaintBucket;

    public Texture2D cursorForEyeDropper;

    

    public Texture2D cursorByColor;

    public Texture2D cursorByType;

    public Texture2D cursorByTypeColor;

    public Texture2D cursorByConnected;



    public Texture2D cursorForHingeTool;

    public Texture2D cursorForCloneTool;

    public Texture2D cursorForHideTool;

    public Texture2D cursorForRulerTool;

    /// <summary>
    /// Drawn for MouseState.ConnectTool.
    /// </summary>
    public Texture2D cursorForSnapTool;

    public Texture2D cursorForFlexibleElementTool;



    /// <summary>
    /// Also drawn for MouseState.DraggingComponent.
    /// </summary>
    public Texture2D cursorForCameraPan;

    public Texture2D cursorForCameraRotate;

    public Texture2D cursorForLink;

    public Texture2D cursorForResize_Horizontal;

    public Texture2D cursorForResize_Vertical;

    public Texture2D cursorForResize_DiagonalLeftTop;

    public Texture2D cursorForResize_DiagonalRightTop;

    public Texture2D cursorForTutorial_NotAllowed;

    public Texture2D cursorForTextEdit;



    /// <summary>
    /// Read and cleared by Update; set by UpdateCursor and by the hover and dragging handlers.
    /// </summary>
    private bool isNeedUpdateCursor = false;

    /// <summary>
    /// Kept between calls, so a tool mode or selection mode that matches no case in UpdateCursor
    /// leaves the previous value in place.
    /// </summary>
    private MouseState nextState = MouseState.Normal;



    public enum MouseState

    {
        /// <summary>
        /// Stands for the pointer being away from the viewport and maps to the plain default
        /// cursor.
        /// </summary>
        None,        

        Normal,

        Link,

        // Selection Cursors

        SelectByColor,



        SelectByType,

        SelectByTypeColor,

        SelectByConnected,



        // Dragging Cursors

        DraggingBrick,



        // Gesture Cursors

        RotatingBrick,

        PaintBucket,

        EyeDropper,



        // Tools

        HingeTool,

        CloneTool,

        HideTool,

        RulerTool,

        ConnectTool,

        FlexibleElementTool,



        // Camera Control Cursors

        Camera_Pan,

        Camera_Rotate,



        // Pivot Resize Cursors

        Resize_Horizontal,

        Resize_Vertical,

        Resize_DiagonalLeftTop,

        Resize_DiagonalRightTop,



        // ETC.

        Tutorial_NotAllowed,



        DraggingComponent,



        TextEdit,

    }



    /// <summary>
    /// Only fills nextState; the texture change waits for the next Update. Passing Normal means the
    /// state is derived from context: a brick drag wins, otherwise the tool mode decides, and in
    /// Select mode the selection mode decides. Any other state is taken as given. Example: tool
    /// mode Select with selection mode Color yields SelectByColor.
    /// </summary>
    public void UpdateCursor(MouseState state = MouseState.Normal)

    {

        isNeedUpdateCursor = true;



        if (state == MouseState.Normal)

        {

            if (SelectionManager.Instance.IsOnDraggingBrick)

            {

                nextState = MouseState.DraggingBrick;

            }

            else

            {

            switch (Preferences.Instance.BelleMexConfig.ToolMode)

            {

                case ToolModeT.Hinge:

                    nextState = MouseState.HingeTool;

                    break;



                case ToolModeT.Clone:

                    nextState = MouseState.CloneTool;

                    break;



                case ToolModeT.Hide:

                    nextState = MouseState.HideTool;

                    break;



                case ToolModeT.ConnectTool:

                    nextState = MouseState.ConnectTool;

                    break;



                case ToolModeT.FlexibleElementTool:

                    nextState = MouseState.FlexibleElementTool;

                    break;



                case ToolModeT.EyeDropper:

                    nextState = MouseState.EyeDropper;

                    break;



                case ToolModeT.PaintBucket:

                    nextState = MouseState.PaintBucket;

                    break;



                case ToolModeT.Ruler:

                    nextState = MouseState.RulerTool;

                    break;



                // Only Select consults a second setting; SelectionModeType.Default maps back to
                // Normal, which shows cursorByDefaultSelect.
                case ToolModeT.Select:

                    switch (Preferences.Instance.BelleMexConfig.SelectionMode)

                    {

                        case SelectionModeType.Default:

                            nextState = MouseState.Normal;

                            break;



                        case SelectionModeType.Color:

                            nextState = MouseState.SelectByColor;

                            break;



                        case SelectionModeType.ColorNType:

                            nextState = MouseState.SelectByTypeColor;

                            break;



                        case SelectionModeType.Connected:

                            nextState = MouseState.SelectByConnected;

                            break;



                        case SelectionModeType.Type:

                            nextState = MouseState.SelectByType;

                            break;

                    }

                    break;

            }

            }

        }

        else

        {

            nextState = state;

        }



        // Outside the viewport only the listed states survive. For example, a derived PaintBucket
        // becomes None there, while TextEdit or Link is kept.
        if (!ViewportsManager.Instance.IsHoverViewport)

        {

            switch (nextState)

            {

                case MouseState.Resize_Horizontal:

                case MouseState.Resize_Vertical:

                case MouseState.Resize_DiagonalLeftTop:

                case MouseState.Resize_DiagonalRightTop:

                case MouseState.Tutorial_NotAllowed:

                case MouseState.DraggingComponent:

                case MouseState.TextEdit:

                case MouseState.Link:

                    break;

                default:

                    nextState = MouseState.None;

                    break;

            }

        }

    }



    private void UpdateCursor_Private()

    {

        // A hovered label flagged mIsALink shows the link cursor whatever nextState holds, and
        // returns before the switch. Because HandleOnOver raises the flag on every hover change,
        // moving onto or off such a label re-runs this check without recomputing nextState.
        if (UICamera.hoveredObject != null && UICamera.hoveredObject.GetComponent<UILabel>() != null && UICamera.hoveredObject.GetComponent<UILabel>().mIsALink)

        {

            Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);

            return;

        }

        // Each Vector2 is the hotspot given to Cursor.SetCursor, the texture pixel that acts as
        // the click point. Replacing a texture may therefore need its hotspot changed too.
        switch (nextState)

        {

            case MouseState.None:

                Cursor.SetCursor(cursorByDefaultCursor, new Vector2(4, 1), CursorMode.Auto);    

                break;

            case MouseState.Link:

                Cursor.SetCursor(cursorForLink, new Vector2(11, 6), CursorMode.Auto);

                break;

            case MouseState.Normal:

                Cursor.SetCursor(cursorByDefaultSelect, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.SelectByColor:

                Cursor.SetCursor(cursorByColor, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.SelectByTypeColor:

                Cursor.SetCursor(cursorByTypeColor, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.SelectByConnected:

                Cursor.SetCursor(cursorByConnected, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.SelectByType:

                Cursor.SetCursor(cursorByType, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.TextEdit:

                Cursor.SetCursor(cursorForTextEdit, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.RotatingBrick:

                Cursor.SetCursor(cursorForRotationBrick, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.DraggingBrick:

                Cursor.SetCursor(cursorForDraggingBrick, new Vector2(8, 8), CursorMode.Auto);

                break;

            case MouseState.PaintBucket:

                Cursor.SetCursor(cursorForPaintBucket, new Vector2(8, 8), CursorMode.Auto);

                break;

            case MouseState.EyeDropper:

                Cursor.SetCursor(cursorForEyeDropper, new Vector2(7, 23), CursorMode.Auto);

                break;

            case MouseState.HingeTool:

                Cursor.SetCursor(cursorForHingeTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.CloneTool:

                Cursor.SetCursor(cursorForCloneTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.HideTool:

                Cursor.SetCursor(cursorForHideTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.RulerTool:

                Cursor.SetCursor(cursorForRulerTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.ConnectTool:

                Cursor.SetCursor(cursorForSnapTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.FlexibleElementTool:

                Cursor.SetCursor(cursorForFlexibleElementTool, new Vector2(4, 1), CursorMode.Auto);

                break;

            case MouseState.Camera_Pan:

            // DraggingComponent falls through to share the pan texture and hotspot.
            case MouseState.DraggingComponent:

                Cursor.SetCursor(cursorForCameraPan, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.Resize_Horizontal:

                Cursor.SetCursor(cursorForResize_Horizontal, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.Resize_Vertical:

                Cursor.SetCursor(cursorForResize_Vertical, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.Resize_DiagonalLeftTop:

                Cursor.SetCursor(cursorForResize_DiagonalLeftTop, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.Resize_DiagonalRightTop:

                Cursor.SetCursor(cursorForResize_DiagonalRightTop, new Vector2(15, 15), CursorMode.Auto);

                break;

            case MouseState.Tutorial_NotAllowed:

                Cursor.SetCursor(cursorForTutorial_NotAllowed, new Vector2(4, 1), CursorMode.Auto);

                break;

        }

    }



    // ------------------------------------

    // Event Handlers

    // ------------------------------------



    private void HandleSelectionModeOrToolModeChanged()

    {

        // A mode switch first tears down any rotation tool instances and any open action palette,
        // then recomputes the cursor from the new modes.
        if (RotationTool.isInstantiated() == true)

            RotationTool.DestroyInstances();



        // Destroy Action Palette if an instance exists

        if (ActionPalette.IsInstantiated)

            Destroy(ActionPalette.Instace.gameObject);



        UpdateCursor(MouseState.Normal);

    }



    private void HandleDraggingStateChanged()

    {

        // Re-derives the state, so DraggingBrick is chosen when a drag starts and dropped when it
        // ends.
        UpdateCursor(MouseState.Normal);

        isNeedUpdateCursor = true;

    }

    

    private void HandleOnOver(GameObject obj, bool isOver)

    {

        // Only marks the cursor dirty. nextState is reused as it is, and the link check in
        // UpdateCursor_Private reacts to the newly hovered object.
        isNeedUpdateCursor = true;

    }



    #region BOILERPLATE

	// ------------------------------------

    // Boilerplate

    // ------------------------------------

    void initEventHandler()

    {

        // Each subscription here has a matching removal in OnDestroy; adding one without the other
        // would leave a handler pointing at a destroyed object.
        EventDelegate.Add(SelectionManager.onChangeDraggingState, HandleDraggingStateChanged);

        Preferences.Instance.BelleMexConfig.onChangedSelectionMode += HandleSelectionModeOrToolModeChanged;

        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleSelectionModeOrToolModeChanged;

        UICamera.onHover += HandleOnOver;

    }



    private void OnDestroy()

    {

        EventDelegate.Remove(SelectionManager.onChangeDraggingState, HandleDraggingStateChanged);

        Preferences.Instance.BelleMexConfig.onChangedSelectionMode -= HandleSelectionModeOrToolModeChanged;

        Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleSelectionModeOrToolModeChanged;

        UICamera.onHover -= HandleOnOver;

    }

	
	/// <summary>
	/// Subscribes before the first UpdateCursor so later mode changes are not missed, and the
	/// initial call derives the state from the current settings.
	/// </summary>
	void Start () {

        Current = this;

        initEventHandler();

        UpdateCursor();

    }
    
    
    void Update () {

        if (isNeedUpdateCursor)

        {

            isNeedUpdateCursor = false;

            UpdateCursor_Private();

        }

    }

    #endregion

}
