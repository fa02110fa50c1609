/*
 * Handles pointer input on one viewport and draws its selection overlays. Press, drag-start,
 * mouse-move, drag-end, click and double-click handlers use the tool mode and modifier keys to
 * decide whether to pick parts, drag them, draw an area-selection box or run a tool. Brick
 * movement is computed by getNewTransformForDragPart or getNewPositionForDragMass and applied
 * through inDragAction, which subtract the start positions that OnPress records. Most drag and
 * pointing state lives on the selection manager singleton, where other viewports also read and
 * write it. Each part's bounding corners are cached in world and screen space; change events only
 * mark parts dirty, and the caches are rebuilt lazily when an outline or the area box needs them,
 * while LateUpdate redraws the outlines every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Viewport_BrickControl : MonoBehaviour
{
    /// <summary>
    /// Time.frameCount at which DragEndBrickAction last ran for an active drag; OnClick compares it
    /// with the press frame, so the click from the press that placed the bricks does not also
    /// change the selection. It starts at -1 so that no real frame matches before the first drag.
    /// </summary>
    int LastDragEndFrameCount = -1;

    /// <summary>
    /// Viewport component on the same GameObject, set in Start; compared with the manager's current
    /// viewport to tell whether this viewport owns the pointer.
    /// </summary>
    Viewport m_viewport;
    /// <summary>
    /// Backing field for IsOnAreaSelectionMode; write through the property so that the box sprite's
    /// visibility follows it.
    /// </summary>
    bool m_isOnAreaSelectionMode;

    /// <summary>
    /// Sprite that drawAreaSelectionBox resizes to show the dragged rectangle; found as the child
    /// named AreaSelectionBox.
    /// </summary>
    UISprite areaSelectionBox;

    /// <summary>
    /// uiCamera converts screen points into the space of the box sprite; viewportCamera does every
    /// raycast and screen projection for parts; the orbit control reports camera motion and whether
    /// the user is orbiting.
    /// </summary>
    Camera uiCamera;
    Camera viewportCamera;
    OrbitControl orbitControlForViewportCamera;

    SBPopupListRoot popUpMenuForRightClick;

    /// <summary>
    /// World point under the cursor, captured just before the right-click popup is shown and
    /// exposed through HittedPosForPopUpMenu.
    /// </summary>
    Vector3 mHittedPosForPopUp = Vector3.zero;

    /// <summary>
    /// True while the pointer is over this viewport. Only OnHover sets it, and the press, drag,
    /// move and paste handlers ignore input while it is false.
    /// </summary>
    bool isHover = false;

    /// <summary>
    /// Per-part caches: eight projected screen corners used by area selection, bounding corners in
    /// world space (left in the part's own space when no sub model or assembly is being edited),
    /// and the outline segments derived from those corners. A part's outline entry is removed
    /// whenever its corners are recomputed, so it is rebuilt from the fresh corners.
    /// </summary>
    Dictionary<LDrawPart, Vector2[]> partToScreenVertexListMap;
    Dictionary<LDrawPart, Vector3[]> partToWorldVertexListMap;
    Dictionary<LDrawPart, Vector3[,]> partToWorldBoundingLinesListMap;

    /// <summary>
    /// Mouse position at press; it is the fixed corner of the area-selection rectangle, and the
    /// current mouse position is the other corner.
    /// </summary>
    Vector2 dragStartMousePos = new Vector2();

    /// <summary>
    /// Set when a press ends a brick drag and reset at the start of every OnPress. While it is
    /// true, OnDrag and OnMouseMove do not move bricks, so the placing press cannot drag the bricks
    /// it has just placed.
    /// </summary>
    bool isReadyToClick;

    /// <summary>
    /// Copy of the selection taken on a Command or Ctrl press over empty space;
    /// drawAreaSelectionBox adds it back after every recomputation, so the box extends the earlier
    /// selection instead of replacing it.
    /// </summary>
    ICollection<LDrawPart> prevSeletingBricks;
    /// <summary>
    /// Dirty sets: a part in the world set needs its world corners recomputed and then its screen
    /// corners, while a part in the screen set only needs reprojection.
    /// UpdateAllInvalidPartToScreenVertex empties both.
    /// </summary>
    HashSet<LDrawPart> invalidWorldVertexPartSet = new HashSet<LDrawPart>();
    HashSet<LDrawPart> invalidScreenVertexPartSet = new HashSet<LDrawPart>();

    /// <summary>
    /// Both line drawers receive the same outlines each frame; the second is found under the orbit
    /// control's sub camera and is switched to dotted lines in Start.
    /// </summary>
    BoundBoxes_drawLines m_boundingBoxDraw;
    BoundBoxes_drawLines m_boundingBoxDrawForDottedLine;
    /// <summary>
    /// Scratch buffer for the eight transformed corners of a sub brick. It is reused every frame,
    /// so getBoundsVertices must supply at least eight points.
    /// </summary>
    Vector3[] m_vertexArray = new Vector3[8];
    /// <summary>
    /// Out targets for cache lookups in drawBoundingBox; they are kept as fields and overwritten on
    /// every lookup.
    /// </summary>
    Vector3[] m_tempVertexArray;
    Vector3[,] m_tempBoundingLineArray;

    #region Event Handler
    /// <summary>
    /// When true, every pointer handler returns at once.
    /// </summary>
    public bool IgnoreEvent { get; set; }
    /// <summary>
    /// Set when the camera or the editing scope changes, so that the next area-box update
    /// reprojects every cached part rather than only the dirty ones.
    /// </summary>
    bool IsNeedUpdateScreenVertex { get; set; }
    bool IsOnAreaSelectionMode
    {
        get
        {
            return m_isOnAreaSelectionMode;
        }
        set
        {
            // A drag-and-drop brick in flight forces the mode off, whatever value is assigned; the
            // sprite is then shown or hidden to match.
            if (DragDropBrick.draggingDragDropBrick != null)
            {
                m_isOnAreaSelectionMode = false;
            }
            else
            {
                m_isOnAreaSelectionMode = value;
            }
            areaSelectionBox.gameObject.SetActive(m_isOnAreaSelectionMode);

        }
    }
    public Vector3 HittedPosForPopUpMenu
    {
        get { return mHittedPosForPopUp; }
    }
    public bool IsHover
    {
        get { return isHover; }
    }
    /// <summary>
    /// Each read casts a fresh ray from the current mouse position against the Default and Ignore
    /// Raycast layers. On a miss it falls back to the ground-plane point from
    /// getTargetPositionOnGround and discards that method's hit flag.
    /// </summary>
    public Vector3 LastHittedPos
    {
        get {
            Vector3 hittedPos = Vector3.zero;
            Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
            {
                hittedPos = hit.point;
            }
            else
            {
                bool isHit;
                hittedPos = getTargetPositionOnGround(viewportCamera, out isHit);
            }

            return hittedPos;
        }
    }

    /// <summary>
    /// Intersects the ray starting at lineFrom and running along the vector lineTo with the plane
    /// through pOrigin whose normal is pn; lineTo is used as the direction, and callers pass a ray
    /// direction there. With w = lineFrom - pOrigin, the parameter is sI = -(pn·w)/(pn·lineTo).
    /// Example: pOrigin (0,0,0), pn (0,-1,0), lineFrom (0,10,0) and lineTo (0,-1,0) give D = 1, N =
    /// 10, sI = 10 and a hit at (0,0,0).
    /// </summary>
    public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo, out bool isHit)
    {
        Vector3 hit;
        Vector3 v = lineTo;
        Vector3 w = lineFrom - pOrigin;
        float D = Vector3.Dot(pn, v);
        float N = -Vector3.Dot(pn, w);

        // A near-zero denominator means the direction is almost parallel to the plane. The method
        // then returns lineTo itself with isHit false, so callers must check the flag before they
        // use the point.
        if (Mathf.Abs(D) < 0.0001f)
        { // segment is parallel to plane
            isHit = false;
            return lineTo;
        }
        // they are not parallel
        // compute intersect param

        float sI = N / D;
        // A negative parameter puts the plane behind lineFrom, so a ray moving away from the plane
        // reports no hit; only forward intersections count.
        if (sI < 0)
        {
            isHit = false;
            return lineTo;                          // no intersection
        }

        hit = lineFrom + sI * v;
        isHit = true;
        return hit;
    }

    /// <summary>
    /// Projects the mouse ray onto the horizontal plane at Ground.GroundYForDraggingBrick.
    /// Orthographic cameras cast from the ray origin and have a fallback for rays that miss.
    /// Perspective cameras cast from the camera position and always overwrite y with the ground
    /// height, even when isHit is false and x and z therefore come from the direction vector
    /// returned by lineToPlaneIntersection.
    /// </summary>
    static Vector3 getTargetPositionOnGround(Camera camera, out bool isHit)
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);

        Vector3 pn_n, q_point, up_vector, un_u, closetPos_height;

        if (camera.orthographic)
        {
            pn_n = Vector3.zero;
            pn_n.y = Ground.GroundYForDraggingBrick; // get the plane low value
            q_point = ray.origin; //q point, get ray original
            un_u = ray.direction; //u vector3, get ray direction
            up_vector = Vector3.down;                           //plane mormal
            // The plane normal is Vector3.down; with the sign rule in lineToPlaneIntersection, a
            // ray heading away from the plane or nearly parallel to it leaves isHit false.
            Vector3 target = lineToPlaneIntersection(pn_n, up_vector, q_point, un_u, out isHit); //get x,z
            if(!isHit)
            {
                // On a miss the point starts at the ray origin. If the ray's y direction is within
                // 0.1 of zero, the axis the ray points along is filled from the origin's y, with
                // the sign of that direction; otherwise y is pinned to the ground height. Example:
                // direction (1,0,0) with origin y 12 gives target.x = 12.
                target = camera.ScreenPointToRay(Input.mousePosition).origin * 1;
                if(ray.direction.y.FastApproximately(0, 0.1f))
                {
                    if (ray.direction.x.FastApproximately(1, 0.1f))
                    {
                        target.x = target.y;
                    }
                    else if (ray.direction.x.FastApproximately(-1, 0.1f))
                    {
                        target.x = -target.y;
                    }
                    else if (ray.direction.z.FastApproximately(1, 0.1f))
                    {
                        target.z = target.y;
                    }
                    else if (ray.direction.z.FastApproximately(-1, 0.1f))
                    {
                        target.z = -target.y;
                    }
                }
                else
                {
                    target.y = Ground.GroundYForDraggingBrick; // assign y height
                }
            }
            
            return target;

        }

        // Perspective path: the ray starts at the camera's position rather than at ray.origin.
        pn_n = Vector3.zero;
        pn_n.y = Ground.GroundYForDraggingBrick; // get the plane low value
        un_u = ray.direction; //u vector3, get ray direction
        q_point = camera.transform.position; //q point, get ray original
        up_vector = Vector3.down;                           //plane mormal
        closetPos_height = lineToPlaneIntersection(pn_n, up_vector, q_point, un_u, out isHit); //get x,z
        closetPos_height.y = Ground.GroundYForDraggingBrick; // assign y height
        return closetPos_height;
    }

    /// <summary>
    /// When a brick drag or a drag-and-drop enters this viewport, the viewport that is current is
    /// told it is no longer hovered before this one claims hover.
    /// </summary>
    void OnDragOver()
    {
        if (SelectionManager.Instance.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
        {
            if(ViewportsManager.Instance.CurrentViewport != m_viewport)
            {
                ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.OnHover(false);
            }
            OnHover(true);
        }
    }

    /// <summary>
    /// When a brick drag leaves this viewport, its hover state is cleared.
    /// </summary>
    void OnDragOut()
    {
        if (SelectionManager.Instance.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
        {
            OnHover(false);
        }
    }

    /// <summary>
    /// Records hover on the viewport manager and on this component, and keeps the onPrepareClear
    /// subscription only while the viewport is hovered. The -= before += stops repeated hover
    /// events from adding the handler twice, because removing a delegate that is not subscribed
    /// does nothing.
    /// </summary>
    void OnHover(bool isHover)
    {
        ViewportsManager.Instance.IsHoverViewport = isHover;
        if(isHover)
        {
            ViewportsManager.Instance.HoverViewport = m_viewport;
        }

        this.isHover = isHover;

        if (isHover)
        {
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
            SelectionManager.Instance.onPrepareClear += OnPrepareClearSelectionForDraggingBrick;




            // Refreshes the paint bucket and eye dropper cursors for this viewport when either
            // tool is active.
            if (PaintBucket.current.IsActive)
            {
                PaintBucket.current.updateCursor();
            }

            if (EyeDropper.current.IsActive)
            {
                EyeDropper.current.updateCursor();
            }
        }
        else
        {
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
        }
    }

    /// <summary>
    /// Runs before the selection manager clears the selection while this viewport is hovered. A
    /// rigid drag in progress is rolled back to its starting transform, and the action palette and
    /// rotation tool are removed.
    /// </summary>
    void OnPrepareClearSelectionForDraggingBrick()
    {

        DragCancelBrickAction();
        DestroyActionPalette();
        if (RotationTool.isInstantiated())
        {
            RotationTool.DestroyInstances();
        }
    }

    /// <summary>
    /// Mirrors OnClick for the rotation tool, action palette, popup and ruler, but its selection
    /// path moves between editing levels. Double-clicking a user-level sub model steps the editing
    /// level down along the hit path; double-clicking empty space leaves the current editing level.
    /// </summary>
    void OnDoubleClick()
    {
        if (IgnoreEvent)
            return;
        BuildingPalettePanel.Current.collapse();

        // The rotation tool, then the action palette, are offered the click first; if either
        // consumes it, nothing else happens.
        if (RotationTool.OnClick_Static())
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnClick())
        {
            return;
        }

        // Touch id -2 opens popUpMenuForRightClick when no brick is being dragged; during a paste
        // or a drag-and-drop it goes through the Escape handler instead. Any id other than -1
        // stops here.
        if (UICamera.currentTouchID == -2)
        {
            mHittedPosForPopUp = LastHittedPos;

            if (!SelectionManager.Instance.IsOnDraggingBrick)
            {
                popUpMenuForRightClick.Show();
            }
            else
            {
                if(SelectionManager.Instance.IsOnDraggingBrickByPaste || DragDropBrick.draggingDragDropBrick != null)
                {
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }
            
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        // A double click while a drag is active commits the drag, with collision checking.
        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            DragEndBrickAction(false);
        }
        else
        {
            Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
            {
                List<LDrawPart> hitPartListInSubModel;
                Transform tempTransform = hit.collider.transform;
                // The list overload returns the topmost part at the current editing level and
                // lists the parts on the path upward from the hit, with index 0 nearest the hit.
                tempTransform = findPartTransform(tempTransform, out hitPartListInSubModel);

                LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;


                // Only parts that have a drawable and whose model is a user-level sub model can be
                // entered; any other hit changes nothing.
                if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part) || !part.Model.IsUserLevelSubModel)
                {
                    return;
                }

                SelectionManager.Instance.clearSelection();
                if (StepList.current != null)
                    StepList.current.clearSelctingStepList();

                if (hitPartListInSubModel != null)
                {
                    // When the model is placed more than once in the world and the alert is not
                    // suppressed, the editing change waits for the alert's callback and happens
                    // only on OK. The checkbox saves the suppression preference whether or not OK
                    // was chosen.
                    if (part != null && part.Model.IsHaveMoreThanOneAssignedPartInWorld && !Preferences.Instance.BelleMexConfig.DontShowAlertOnEditingSubModel)
                    {
                        AlertWindowWithCheckBox alertWindow = AlertWindowWithCheckBox.Instantiate("All linked submodels will be affected by this action.", "Alert", "Do not show again", false);
                        alertWindow.onSubmit += (isOkay, isChecked)=>
                        {
                            
                            if(isChecked)
                            {
                                Preferences.Instance.BelleMexConfig.DontShowAlertOnEditingSubModel = true; 
                            }
                            if (isOkay)
                            {
                                // Setting EditingPart repeatedly steps editing down the path:
                                // first the topmost part, then from the end of the list back to
                                // index 1. The last list entry is normally the topmost part
                                // itself, so that level is set twice. Index 0, the part nearest
                                // the hit, is selected rather than entered.
                                SubModelEditingManager.Instance.EditingPart = part;

                                for (int i = hitPartListInSubModel.Count - 1; i > 0; --i)
                                {
                                    SubModelEditingManager.Instance.EditingPart = hitPartListInSubModel[i];
                                }

                                if (hitPartListInSubModel.Count > 0)
                                {

                                    SelectionManager.Instance.addToSelection(hitPartListInSubModel[0], false);
                                }
                            }
                        };
                    }
                    else
                    {
                        // Same stepping as in the alert callback, run at once.
                        SubModelEditingManager.Instance.EditingPart = part;
                        for (int i = hitPartListInSubModel.Count - 1; i > 0; --i)
                        {
                            SubModelEditingManager.Instance.EditingPart = hitPartListInSubModel[i];
                        }

                        if (hitPartListInSubModel.Count > 0)
                        {

                            SelectionManager.Instance.addToSelection(hitPartListInSubModel[0], false);
                        }
                    }

                }
            }
            else
            {
                // A double click on empty space clears the selection and drops out of assembly
                // editing if that is active, otherwise out of sub-model editing.
                SelectionManager.Instance.clearSelection();
                if (StepList.current != null)
                    StepList.current.clearSelctingStepList();

                if(AssemblyManager.Instance.EditingPart != null)
                {
                    AssemblyManager.Instance.EditingPart = null;
                }
                else
                {
                    SubModelEditingManager.Instance.EditingPart = null;
                }
            }

            // After the selection changes, a rotation tool whose target connection's parent part
            // is no longer selected is removed. With no rotation tool, the action palette is
            // created for a non-empty selection. An empty selection removes both.
            if (SelectionManager.Instance.SelectingCount != 0)
            {
                if (RotationTool.isInstantiated())
                {
                    if (RotationTool.Current != null && !SelectionManager.Instance.SelectingList.Contains(RotationTool.Current.TargetConn.ParentPart))
                    {
                        RotationTool.DestroyInstances();
                    }
                }
                else
                {
                    if (!ActionPalette.IsInstantiated)
                    {
                        ActivateActionPalette();
                    }
                }
            }
            else
            {
                RotationTool.DestroyInstances();
                DestroyActionPalette();
            }
        }

        // Ruler clicks alternate. A click that does not find the ruler in KnowFromPos sets both
        // ends to the hit point and enters KnowFromPos; the next click fixes the end point and
        // moves the ruler to KnowToPos.
        if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
        {
            if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
            {
                Vector3 mousePosInWorld = LastHittedPos;
                RulerTool.Instace.FromPosInWorld = RulerTool.Instace.ToPosInWorld = mousePosInWorld;
                RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
            }
            else
            {
                RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                RulerTool.Instace.ToPosInWorld = LastHittedPos;
            }
        }
    }

    /// <summary>
    /// Tools and the right-click path are tried first. A left click then picks the part under the
    /// cursor, or acts on it, according to the tool mode and the selection mode. Finally the action
    /// palette and rotation tool are brought in line with the resulting selection. A click while a
    /// brick drag is still active skips picking.
    /// </summary>
    void OnClick()
    {
        if (IgnoreEvent)
            return;

        if (RotationTool.OnClick_Static())
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnClick())
        {
            return;
        }

        if (UICamera.currentTouchID == -2)
        {
            mHittedPosForPopUp = LastHittedPos;

            if (!SelectionManager.Instance.IsOnDraggingBrick && DragDropBrick.draggingDragDropBrick == null)
            {
                popUpMenuForRightClick.Show();
            }
            else
            {
                if(SelectionManager.Instance.IsOnDraggingBrick ||  SelectionManager.Instance.IsOnDraggingBrickByPaste || DragDropBrick.draggingDragDropBrick != null)
                {
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }
            
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        // A click whose press came in the frame where DragEndBrickAction committed a drag is
        // dropped, so placing bricks does not also reselect whatever lies under the cursor.
        if (LastDragEndFrameCount == UICamera.current.LastPressedFrameCount)
        {
            return;
        }

        if (!SelectionManager.Instance.IsOnDraggingBrick)
        {
            Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
            {
                Transform tempTransform = hit.collider.transform;
                LDrawPart firstHitPartInSubModel, firstHitPartInSubModelWOColor;
                // firstHitPartInSubModel is the nearest part at or above the hit whose color code
                // is not 16; firstHitPartInSubModelWOColor is the collider's own part, whatever
                // its color.
                tempTransform = findPartTransform(tempTransform, out firstHitPartInSubModel, out firstHitPartInSubModelWOColor);

                LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                // If only code-16 parts lie on the path, the topmost part is used for color
                // matching.
                if(firstHitPartInSubModel == null)
                {
                    firstHitPartInSubModel = part;
                }

                if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                {
                    return;
                }
                // Any previous sub-brick focus is cleared before the modes below may set a new
                // one.
                SelectionManager.Instance.SelectingSubBrick = null;

                if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
                {
                    if (Preferences.Instance.BelleMexConfig.SelectionMode == SelectionModeType.Brick)
                    {

                        // Clicking a part that is already selected and uses sub-brick control
                        // focuses the sub part under the cursor.
                        if (part.IsSelected && part.Model.IsUsingSubBrickControl && firstHitPartInSubModel != null)
                        {
                            SelectionManager.Instance.SelectingSubBrick = firstHitPartInSubModel;
                        }

                        // Command or Ctrl toggles the part. A plain click on an already-selected
                        // part, with neither the rotation tool nor the palette open, makes that
                        // part the header brick and keeps the selection. Any other click replaces
                        // the selection with the part.
                        if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                        {
                            if (SelectionManager.Instance.isAlreadySelecting(part))
                            {
                                SelectionManager.Instance.removeFromSelection(part, false);
                            }
                            else
                            {
                                SelectionManager.Instance.addToSelection(part, false);
                            }
                        }
                        else if(!RotationTool.isInstantiated() && !ActionPalette.IsInstantiated && SelectionManager.Instance.isAlreadySelecting(part))
                        {
                            SelectionManager.Instance.HeaderBrick = part;
                        }
                        else
                        {
                            SelectionManager.Instance.clearSelection();
                            SelectionManager.Instance.addToSelection(part, false);
                        }
                    }
                    else
                    {
                        // Group selection modes add every visible matching part in the current
                        // scope, and without Command or Ctrl they clear the selection first. The
                        // scope is the edited assembly's sub bricks; otherwise all bricks when no
                        // sub model is edited; otherwise the edited sub model's sub bricks.
                        List<LDrawPart> targetList = null;
                        switch (Preferences.Instance.BelleMexConfig.SelectionMode)
                        {
                            case SelectionModeType.Color:
                                if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                {
                                    SelectionManager.Instance.clearSelection();
                                }
                                if (StepList.current != null)
                                    StepList.current.clearSelctingStepList();

                                if(AssemblyManager.Instance.EditingPart != null)
                                {
                                    targetList = AssemblyManager.Instance.EditingPart.AllSubBricks;
                                }
                                else if (SubModelEditingManager.Instance.EditingPart == null)
                                {
                                    targetList = BelleMex.Instance.getAllBricks(true);
                                }
                                else
                                {
                                    targetList = SubModelEditingManager.Instance.AllSubBricks;
                                }
                                // Color mode compares against firstHitPartInSubModel's color, so
                                // clicking a code-16 part uses the color of the nearest ancestor
                                // with another code. User-level sub models are never added.
                                foreach (LDrawPart target in targetList)
                                {
                                    if (target.IsHided)
                                        continue;

                                    if (target.ColorCode == firstHitPartInSubModel.ColorCode && !target.Model.IsUserLevelSubModel)
                                    {
                                        SelectionManager.Instance.addToSelection(target, false);
                                    }
                                }
                                break;
                            case SelectionModeType.ColorNType:
                                if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                {
                                    SelectionManager.Instance.clearSelection();
                                }
                                if (StepList.current != null)
                                    StepList.current.clearSelctingStepList();


                                if (AssemblyManager.Instance.EditingPart != null)
                                {
                                    targetList = AssemblyManager.Instance.EditingPart.AllSubBricks;
                                }
                                else if (SubModelEditingManager.Instance.EditingPart == null)
                                {
                                    targetList = BelleMex.Instance.getAllBricks(true);
                                }
                                else
                                {
                                    targetList = SubModelEditingManager.Instance.AllSubBricks;
                                }
                                foreach (LDrawPart target in targetList)
                                {
                                    if (target.IsHided)
                                        continue;

                                    // Color-and-type requires the color of the topmost part and
                                    // either the same model or, for two flexible bricks, the same
                                    // source name. The name is taken from OriginalFilename, or
                                    // from PartName when OriginalFilename is empty.
                                    if (target.ColorCode == part.ColorCode && !target.Model.IsUserLevelSubModel)
                                    {
                                        if (target.Model == part.Model)
                                        {
                                            SelectionManager.Instance.addToSelection(target, false);
                                        }
                                        else
                                        {
                                            if (part.Model.IsFlexibleBrick && target.Model.IsFlexibleBrick)
                                            {
                                                if((string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename)
                                                    .Equals((string.IsNullOrEmpty(target.Model.OriginalFilename) ? target.PartName : target.Model.OriginalFilename)))
                                                {
                                                    SelectionManager.Instance.addToSelection(target, false);
                                                }
                                            }
                                        }

                                    }
                                }
                                break;
                            case SelectionModeType.Connected:
                                if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                {
                                    SelectionManager.Instance.clearSelection();
                                }
                                if (StepList.current != null)
                                    StepList.current.clearSelctingStepList();


                                // Connected mode adds the parts that the connectivity manager
                                // returns for the hit part.
                                SelectionManager.Instance.addToSelection(GlobalConnectivityManager.Instance.getConnectedParts(part));

                                break;
                            case SelectionModeType.Type:
                                if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
                                {
                                    SelectionManager.Instance.clearSelection();
                                }
                                if (StepList.current != null)
                                    StepList.current.clearSelctingStepList();


                                if (AssemblyManager.Instance.EditingPart != null)
                                {
                                    targetList = AssemblyManager.Instance.EditingPart.AllSubBricks;
                                }
                                else if (SubModelEditingManager.Instance.EditingPart == null)
                                {
                                    targetList = BelleMex.Instance.getAllBricks(true);
                                }
                                else
                                {
                                    targetList = SubModelEditingManager.Instance.AllSubBricks;
                                }
                                foreach (LDrawPart target in targetList)
                                {
                                    if (target.IsHided)
                                        continue;

                                    // Type mode ignores color and, unlike the color modes, does
                                    // not exclude user-level sub models.
                                    if (target.Model == part.Model)
                                    {
                                        SelectionManager.Instance.addToSelection(target, false);
                                    }
                                    else
                                    {
                                        if (part.Model.IsFlexibleBrick && target.Model.IsFlexibleBrick)
                                        {
                                            if ((string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename)
                                                .Equals((string.IsNullOrEmpty(target.Model.OriginalFilename) ? target.PartName : target.Model.OriginalFilename)))
                                            {
                                                SelectionManager.Instance.addToSelection(target, false);
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    switch (Preferences.Instance.BelleMexConfig.ToolMode)
                    {
                        case ToolModeT.PaintBucket:
                            // The paint bucket recolors the nearest part on the path with a code
                            // other than 16, or the topmost part when there is none. A part that
                            // already has the current color gets no call.
                            if(firstHitPartInSubModel != null)
                            {
                                if (firstHitPartInSubModel.ColorCode != BelleMex.Instance.CurrentLDrawColor.LDrawColorCode)
                                {
                                    BelleMexWrapper.Instance.changeBrickColor(firstHitPartInSubModel, BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                                }
                            }
                            else if (part.ColorCode != BelleMex.Instance.CurrentLDrawColor.LDrawColorCode)
                            {
                                BelleMexWrapper.Instance.changeBrickColor(part, BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                            }
                            break;
                        case ToolModeT.EyeDropper:
                            // The eye dropper makes that part's color current and then deactivates
                            // itself, so it picks once per activation.
                            SelectionManager.Instance.clearSelection();
                            if (firstHitPartInSubModel != null)
                            {
                                BelleMexWrapper.Instance.setCurrentColor(firstHitPartInSubModel.ColorCode);
                            }
                            else
                            {
                                BelleMexWrapper.Instance.setCurrentColor(part.ColorCode);
                            }
                            EyeDropper.current.IsActive = false;
                            break;
                        // Hinge and Hide act on exactly the clicked part. Clone keeps an existing
                        // selection that already contains the part and otherwise selects only that
                        // part.
                        case ToolModeT.Hinge:
                            SelectionManager.Instance.clearSelection();
                            SelectionManager.Instance.addToSelection(part, false);
                            ToolBar_Hinge.Current.PerformHinge();
                            break;
                        case ToolModeT.Clone:
                            if (!SelectionManager.Instance.isAlreadySelecting(part))
                            {
                                SelectionManager.Instance.clearSelection();
                                SelectionManager.Instance.addToSelection(part, false);
                            }
                            ToolBar_Clone.Current.PerformClone();
                            break;
                        case ToolModeT.Hide:
                            SelectionManager.Instance.clearSelection();
                            SelectionManager.Instance.addToSelection(part, false);
                            ToolBar_Hide.Current.PerformHide();
                            break;
                        case ToolModeT.FlexibleElementTool:
                            // Clicking anything other than the active flexible brick clears the
                            // selection. Clicking the brick itself focuses the collider's own
                            // part, but only when the manager reports that part as an end node.
                            if (part != FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                            {
                                SelectionManager.Instance.clearSelection();
                                if (StepList.current != null)
                                    StepList.current.clearSelctingStepList();
                            }
                            else
                            {
                                if (firstHitPartInSubModelWOColor != null && FlexibleBrickManager.Instance.IsEndNode(firstHitPartInSubModelWOColor))
                                {
                                    SelectionManager.Instance.SelectingSubBrick = firstHitPartInSubModelWOColor;
                                }
                            }
                            break;
                        case ToolModeT.ConnectTool:
                            // The connect tool is a two-phase state machine held by the snap tool.
                            // In phase one, clicking a selected part records it as FromPart unless
                            // a multi-point connect is under way, and moves to phase two once a
                            // from-connectivity exists. Clicking an unselected part selects it,
                            // added to the selection when Command or Ctrl is held.
                            if (!ToolBar_SnapTool.Current.IsSecondClick)
                            {
                                if (part.IsSelected)
                                {
                                    if (!ToolBar_SnapTool.Current.IsMultiPointConnect)
                                        ToolBar_SnapTool.Current.FromPart = part;
                                    if (ToolBar_SnapTool.Current.FromConnectivity != null)
                                        ToolBar_SnapTool.Current.IsSecondClick = true;
                                }
                                else
                                {
                                    if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                    {
                                        SelectionManager.Instance.addToSelection(part, false);
                                    }
                                    else
                                    {
                                        SelectionManager.Instance.clearSelection();
                                        SelectionManager.Instance.addToSelection(part, false);
                                    }
                                }
                            }
                            else
                            {
                                // In phase two, clicking another unselected part either starts a
                                // multi-point connect (Command or Ctrl, the first time) and
                                // returns to phase one, or attempts the snap. Only a successful
                                // snap resets both flags, so after a failed snap the tool stays in
                                // phase two.
                                if (ToolBar_SnapTool.Current.FromPart != part && part.IsSelected == false)
                                {
                                    if ((KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl) && ToolBar_SnapTool.Current.IsMultiPointConnect == false)
                                    {

                                        ToolBar_SnapTool.Current.IsMultiPointConnect = true;
                                        ToolBar_SnapTool.Current.IsSecondClick = false;
                                        // ignore next
                                    }
                                    else
                                    {
                                        if (ToolBar_SnapTool.Current.PerformSnap())
                                        {
                                            ToolBar_SnapTool.Current.IsSecondClick = false;
                                            ToolBar_SnapTool.Current.IsMultiPointConnect = false;
                                        }

                                    }
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // A left click on empty space clears the selection.
                SelectionManager.Instance.clearSelection();
                if (StepList.current != null)
                    StepList.current.clearSelctingStepList();
            }

            if (SelectionManager.Instance.SelectingCount != 0)
            {
                if (RotationTool.isInstantiated())
                {
                    if (RotationTool.Current != null && !SelectionManager.Instance.SelectingList.Contains(RotationTool.Current.TargetConn.ParentPart))
                    {
                        RotationTool.DestroyInstances();
                    }
                }
                else
                {
                    if (!ActionPalette.IsInstantiated)
                    {
                        ActivateActionPalette();
                    }
                }
            }
            else
            {
                RotationTool.DestroyInstances();
                DestroyActionPalette();
            }
        }

        if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
        {
            if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
            {
                Vector3 mousePosInWorld = LastHittedPos;
                RulerTool.Instace.FromPosInWorld = RulerTool.Instace.ToPosInWorld = mousePosInWorld;
                RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
            }
            else
            {
                RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                RulerTool.Instace.ToPosInWorld = LastHittedPos;
            }
        }

    }

    /// <summary>
    /// A press down either ends an active brick drag or records where a new drag would start: the
    /// grabbed part, its world position and the hit point, which the drag math later subtracts to
    /// keep the grab offset. A release clears that drag state. Holding Space or Shift, lacking
    /// hover, a touch id other than -1, or a rotation tool or palette that consumes the press all
    /// skip it.
    /// </summary>
    void OnPress(bool isDown)
    {
        isReadyToClick = false;
        if (IgnoreEvent)
            return;

        BuildingPalettePanel.Current.collapse();

        if (Input.GetKey(KeyCode.Space) || KeyboardShortCutManager.IsShift)
        {
            return;
        }

        if (isHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        if (RotationTool.OnPress_Static(isDown))
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnPress(isDown))
        {
            return;
        }

        // Pressing while a drag is active places the drag, for example after a paste;
        // isReadyToClick then keeps this same press from dragging any further.
        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            if (isDown)
            {
                isReadyToClick = true;
                if (!KeyboardShortCutManager.IsShift)
                {
                    DragEndBrickAction(false);
                }
            }
            // Any force on a flexible mass is removed on both press and release while a drag is
            // active.
            FlexibleBrickManager.Instance.removeForceToFlexibleMass();
        }
        else
        {
            if (isDown == false)
            {
                // A release clears every piece of drag state, so a later drag cannot reuse a stale
                // start position.
                SelectionManager.Instance.DraggingBrick = null;
                SelectionManager.Instance.StartBrickPosInWorld = Vector3.zero;
                SelectionManager.Instance.StartHitPosInWorld = Vector3.zero;
                FlexibleBrickManager.Instance.DraggingMass = null;
                SelectionManager.Instance.SelectingSubBrick = null;
            }
            else
            {
                // Start data is captured only when OnMouseMove's last pointing result found
                // something under the cursor.
                if (SelectionManager.Instance.PointingBrick != null || SelectionManager.Instance.PointingSubBrick != null)
                {
                    Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
                    {
                        Transform tempTransform = hit.collider.transform;
                        LDrawPart hitPartInSubModel, hitPartInSubModelForDragging;

                        tempTransform = findPartTransform(tempTransform, out hitPartInSubModel, out hitPartInSubModelForDragging);

                        LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;

                        // With sub-brick control on the active flexible brick, the grabbed item is
                        // the hit sub part. The mass is looked up from the hit point converted
                        // into the brick's own space, and the start position is that mass's world
                        // position. Grabbing the head or tail mass focuses the head or tail sub
                        // brick instead of the hit one.
                        if (part.Model.IsUsingSubBrickControl && part == FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                        {
                            SelectionManager.Instance.DraggingBrick = hitPartInSubModelForDragging;

                            Matrix4x4 globalTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * part.TransformMatrix;
                            FlexibleBrickManager.Instance.DraggingMass = FlexibleBrickManager.Instance.getMegaRopeMass(hitPartInSubModelForDragging, globalTransformMatrix.inverse.MultiplyPoint3x4(hit.point));

                            SelectionManager.Instance.StartBrickPosInWorld = globalTransformMatrix.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos);

                            if (FlexibleBrickManager.Instance.DraggingMass == FlexibleBrickManager.Instance.activeMegaRope.massForHead)
                            {
                                SelectionManager.Instance.SelectingSubBrick = FlexibleBrickManager.Instance.activeMegaRope.head.GetComponent<DrawableElement>().LDrawPart;
                            }
                            else if (FlexibleBrickManager.Instance.DraggingMass == FlexibleBrickManager.Instance.activeMegaRope.massForTail)
                            {
                                SelectionManager.Instance.SelectingSubBrick = FlexibleBrickManager.Instance.activeMegaRope.tail.GetComponent<DrawableElement>().LDrawPart;
                            }
                            else
                            {
                                SelectionManager.Instance.SelectingSubBrick = hitPartInSubModelForDragging;
                            }

                        }
                        else
                        {
                            // For ordinary parts, the dragging brick is set only when no flexible
                            // brick is active. StartBrickPosInWorld maps its local position
                            // through ParentCombinedTransformMatrix.
                            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                            {
                                SelectionManager.Instance.DraggingBrick = part;
                                SelectionManager.Instance.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);
                                        
                            }
                            FlexibleBrickManager.Instance.DraggingMass = null;
                        }
                        // Recorded in both cases; the drag math adds StartBrickPosInWorld -
                        // StartHitPosInWorld to later hit points.
                        SelectionManager.Instance.StartHitPosInWorld = hit.point;
                    }
                }
                // The press point becomes the fixed corner of any area-selection box. In Select
                // mode, a press on empty space drops the dragging brick and either snapshots the
                // selection (Command or Ctrl) for the box to extend, or clears it.
                dragStartMousePos.x = Input.mousePosition.x;
                dragStartMousePos.y = Input.mousePosition.y;

                // command or ctrl + click brick ==> multi-select
                // if clicking on empty space & not doing command or ctrl ==> clear selection

                if (SelectionManager.Instance.PointingBrick == null && SelectionManager.Instance.PointingSubBrick == null && Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
                {
                    SelectionManager.Instance.DraggingBrick = null;
                    FlexibleBrickManager.Instance.DraggingMass = null;

                    if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                    {
                        prevSeletingBricks = SelectionManager.Instance.SelectingList.ToArray();
                    }
                    else
                    {
                        prevSeletingBricks = null;
                        SelectionManager.Instance.clearSelection();
                    }
                }

                // Every press clears the step list's selection.
                if (StepList.current != null)
                    StepList.current.clearSelctingStepList();

                // In Ruler mode a press sets both ruler ends to the hit point, unless the start is
                // already known.
                if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                    {
                        Vector3 mousePosInWorld = LastHittedPos;
                        RulerTool.Instace.FromPosInWorld = RulerTool.Instace.ToPosInWorld = mousePosInWorld;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Decides what a drag means once movement starts. In Select mode a grabbed part becomes the
    /// selection if it was not already selected, and the drag begins after updateInitialTransform
    /// snapshots the starting transforms, which the cancel path and the rotation fallback read
    /// back. With nothing grabbed, an area selection begins. Other tools choose between mass
    /// dragging, area selection and the ruler.
    /// </summary>
    void OnDragStart()
    {
        if (IgnoreEvent)
            return;

        if (isHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }


        if (RotationTool.OnDragStart_Static())
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnDragStart())
        {
            return;
        }

        if (SelectionManager.Instance.IsOnDraggingBrick == true)
        {
            return;
        }

        if (KeyboardShortCutManager.IsShift)
        {
            return;
        }

        if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select)
        {
            if (SelectionManager.Instance.DraggingBrick != null)
            {
                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                {

                    if (SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.DraggingBrick) == false)
                    {
                        SelectionManager.Instance.clearSelection();
                        if (StepList.current != null)
                            StepList.current.clearSelctingStepList();
                        SelectionManager.Instance.addToSelection(SelectionManager.Instance.DraggingBrick, false);
                    }
                    // An Alt-drag calls PerformClone before the drag is marked active.
                    if (KeyboardShortCutManager.IsAlt)
                    {
                        ToolBar_Clone.Current.PerformClone();
                    }
                }
                else
                {
                    // With a flexible brick active, the grabbed sub part becomes the focused sub
                    // brick unless OnPress already chose one.
                    if (SelectionManager.Instance.SelectingSubBrick == null)
                    {
                        SelectionManager.Instance.SelectingSubBrick = SelectionManager.Instance.DraggingBrick;
                    }
                }
                SelectionManager.Instance.updateInitialTransform();
                SelectionManager.Instance.IsOnDraggingBrick = true;
                
            }
            else
            {
                SelectionManager.Instance.IsOnDraggingBrick = false;
                IsOnAreaSelectionMode = true;
            }
        }
        else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.FlexibleElementTool)
        {
            // Mass dragging needs all three: an active flexible brick, a grabbed part, and a mass
            // found by OnPress.
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null && SelectionManager.Instance.DraggingBrick != null && FlexibleBrickManager.Instance.DraggingMass != null)
            {
                if (SelectionManager.Instance.SelectingSubBrick == null)
                {
                    SelectionManager.Instance.SelectingSubBrick = SelectionManager.Instance.DraggingBrick;
                }
                SelectionManager.Instance.updateInitialTransform();

                SelectionManager.Instance.IsOnDraggingBrick = true;
            }
            else
            {
                SelectionManager.Instance.IsOnDraggingBrick = false;
            }
        }
        else if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hinge
            || Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Clone
            || Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hide)
        {
            // Hinge, Clone and Hide select by area; OnDragEnd then runs the tool on the result.
            SelectionManager.Instance.IsOnDraggingBrick = false;
            IsOnAreaSelectionMode = true;
        }
        else if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
        {
            // The connect tool selects by area only in its first phase.
            if (ToolBar_SnapTool.Current.IsSecondClick == false)
                IsOnAreaSelectionMode = true;
        }
        else if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
        {
            // A ruler drag has its start set at press; marking KnowFromPos lets OnDragEnd fill in
            // the end point.
            RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
        }
    }

    /// <summary>
    /// Walks up from the hit collider's transform to the part at the current editing level. The
    /// loop stops when the parent is the object named GameWorld, or when the parent is the part
    /// being edited as a sub model or assembly, and it returns the transform it stopped on. Every
    /// ancestor visited needs a DrawableElement. Example: a code-16 leaf under a parent of code 4,
    /// under a top part, yields the top transform, the parent as firstHitPartInSubModel and the
    /// leaf as firstHitPartInSubModelWOColor.
    /// </summary>
    public static Transform findPartTransform(Transform tempTransform, out LDrawPart firstHitPartInSubModel, out LDrawPart firstHitPartInSubModelWOColor)
    {
        // transforms from hitObjCursor to target's parent
        firstHitPartInSubModel = null;
        firstHitPartInSubModelWOColor = null;

        if(tempTransform.GetComponent<DrawableElement>() != null)
        {
            firstHitPartInSubModel = tempTransform.GetComponent<DrawableElement>().LDrawPart;
            firstHitPartInSubModelWOColor = firstHitPartInSubModel;
        }

        // A code-16 part is not taken as the first hit; the walk below picks the nearest ancestor
        // with another code.
        if (firstHitPartInSubModel != null && firstHitPartInSubModel.ColorCode == 16)
        {
            firstHitPartInSubModel = null;
        }

        while (!tempTransform.parent.name.Equals("GameWorld"))
        {
            LDrawPart tempPart = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;

            if (SubModelEditingManager.Instance.EditingPart == tempPart || AssemblyManager.Instance.EditingPart == tempPart)
            {
                break;
            }

            if (tempPart.ColorCode != 16 && firstHitPartInSubModel == null)
            {
                firstHitPartInSubModel = tempPart;
            }

            tempTransform = tempTransform.parent;
        }

        return tempTransform;
    }

    /// <summary>
    /// Same upward walk, but it collects the parts on the path into a list, nearest the hit first.
    /// A level whose model is a saved sub model that is not user-level, or a flexible brick, clears
    /// the list before that level is added, so the list restarts at that part and nothing below it
    /// can be entered. A hit leaf with color code 16 is not listed.
    /// </summary>
    public static Transform findPartTransform(Transform tempTransform, out List<LDrawPart> hitPartListInSubModel)
    {
        // transforms from hitObjCursor to target's parent
        LDrawPart tempPart = null;
        hitPartListInSubModel = new List<LDrawPart>();

        if (tempTransform.GetComponent<DrawableElement>() != null)
        {
            tempPart = tempTransform.GetComponent<DrawableElement>().LDrawPart;
            if (tempPart.ColorCode != 16)
            {
                hitPartListInSubModel.Add(tempPart);
            }
        }

        while (!tempTransform.parent.name.Equals("GameWorld"))
        {
            tempPart = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;
            if(SubModelEditingManager.Instance.EditingPart == tempPart || AssemblyManager.Instance.EditingPart == tempPart)
            {
                break;
            }

            if ((tempPart.Model.IsSavedAsSubModel && !tempPart.Model.IsUserLevelSubModel) || tempPart.Model.IsFlexibleBrick)
            {
                hitPartListInSubModel.Clear();
            }

            if(hitPartListInSubModel != null)
            {
                hitPartListInSubModel.Add(tempPart);
            }
            tempTransform = tempTransform.parent;
        }

        return tempTransform;
    }

    /// <summary>
    /// OnDrag only drives area selection and paint dragging, because brick movement comes from
    /// OnMouseMove. It calls inDragAction only when no brick drag is active, no placing press is
    /// pending and the camera is not being orbited.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (IgnoreEvent)
            return;

        if (isHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        if (RotationTool.OnDrag_Static(delta))
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnDrag(delta))
        {
            return;
        }

        if(SelectionManager.Instance.IsOnDraggingBrick == false && isReadyToClick == false && orbitControlForViewportCamera.IsOnControlOrbitControl == false)
        {
            inDragAction();
        }
    }

    /// <summary>
    /// Rolls a rigid drag back: the dragging brick returns to the transform captured by
    /// updateInitialTransform, or to identity when none was captured, with false as the third
    /// argument. Drags on a flexible brick are not rolled back here.
    /// </summary>
    void DragCancelBrickAction()
    {
        if (SelectionManager.Instance.IsOnDraggingBrick == true && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
        {
            Dictionary<LDrawPart, Matrix4x4> initialTransform = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 prevTransformMatrix;
            if (!initialTransform.TryGetValue(SelectionManager.Instance.DraggingBrick, out prevTransformMatrix))
                prevTransformMatrix = Matrix4x4.identity;

            BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, prevTransformMatrix, false);
            SelectionManager.Instance.IsOnDraggingBrick = false;
        }
    }

    /// <summary>
    /// Commits a drag. When collision checking is on and no flexible brick is active, any selected
    /// part whose drawable is in the Collision state aborts the commit and leaves the drag running.
    /// Otherwise the drag state is cleared, rigid bricks are translated to their current transform,
    /// the starting transforms are snapshotted again and the snap-in effect starts. The clone step
    /// at the end runs on Alt or in Clone mode even when no drag was active.
    /// </summary>
    public void DragEndBrickAction(bool ignoreCollisionCheck = false)
    {
        if (SelectionManager.Instance.IsOnDraggingBrick == true)
        {
            // Stored before the collision check, so even a refused commit suppresses the click
            // from the same press.
            LastDragEndFrameCount = Time.frameCount;
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null && !ignoreCollisionCheck && Preferences.Instance.BelleMexConfig.UseCollisionCheck)
            {
                DrawableElement drawable = null;
                foreach(LDrawPart part in SelectionManager.Instance.SelectingList)
                {
                    if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out drawable))
                    {
                        if (drawable.State == DrawableElement.DrawableElementStateT.Collision)
                        {
                            return;

                        }
                    }
                }
            }

            // Captured before the drag flags are reset; pasted bricks pass false as the third
            // translate argument, other drags pass true.
            bool isBricksPasted = SelectionManager.Instance.IsOnDraggingBrickByPaste;
            SelectionManager.Instance.IsOnDraggingBrick = false;
            FlexibleBrickManager.Instance.DraggingMass = null;
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            {
                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, SelectionManager.Instance.DraggingBrick.TransformMatrix, !isBricksPasted);
            }
            SelectionManager.Instance.updateInitialTransform();


            SelectionManager.Instance.DraggingBrick = null;

            SnapInEffect.Start();
        }
        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
        {
            if (KeyboardShortCutManager.IsAlt || Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Clone)
            {
                ToolBar_Clone.Current.PerformClone();
            }
        }
    }

    /// <summary>
    /// Computes where the dragged mass of the active flexible brick should go, in that brick's
    /// local space. The cursor point is a Default-layer hit, or else the point on a plane through
    /// StartBrickPosInWorld facing the camera; isHit is true only for that plane fallback and is
    /// passed on to the sub-brick snap query. It returns true with the snapped newTransform when
    /// the query succeeds.
    /// </summary>
    public static bool getNewPositionForDragMass(out Matrix4x4 newTransform, out Vector3 newPos, Camera viewportCamera, OrbitControl orbitControl = null)
    {
        Vector3 targetPos = Vector3.zero;
        Vector3 targetPosForOthogonal = Vector3.zero;

        Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Vector3 closestSnapOutInWorld;
        bool isHit = false;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default")))
        {
            closestSnapOutInWorld = hit.point;
        }
        else
        {
            // The segment runs along the ray for twice the distance from the ray origin to the
            // start position.
            closestSnapOutInWorld = HitTestUtility.lineToPlaneIntersection(SelectionManager.Instance.StartBrickPosInWorld, viewportCamera.transform.forward * -1f, ray.origin, ray.origin + ray.direction * (SelectionManager.Instance.StartBrickPosInWorld - ray.origin).magnitude * 2);
            isHit = true;
        }

        // update brick
        Matrix4x4 inverseMatrix = FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix.inverse;

        if (GlobalConnectivityManager.Instance.getTransformToSnapInForSubBrick(out newTransform, viewportCamera, closestSnapOutInWorld, SelectionManager.Instance.SelectingSubBrick, isHit))
        {
            // For an interior mass the snapped transform is applied to the mass's current
            // position; for an end node the snapped transform's origin is used directly.
            if (FlexibleBrickManager.Instance.IsDraggingMassAEndNode == false)
            {
                newPos = inverseMatrix.MultiplyPoint3x4(newTransform.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos));
            }
            else
            {
                newPos = inverseMatrix.MultiplyPoint3x4(newTransform.MultiplyPoint3x4(Vector3.zero));
            }
            return true;
        }
        // With no snap, the cursor point is converted into the edited sub model's space, the grab
        // offset StartBrickPosInWorld - StartHitPosInWorld is added, and the result is converted
        // into the flexible brick's space. Example: with identity matrices, a cursor at (20,0,0),
        // start brick (5,0,0) and start hit (6,0,0) give (19,0,0).
        newPos = inverseMatrix.MultiplyPoint3x4(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(closestSnapOutInWorld) + SelectionManager.Instance.StartBrickPosInWorld - SelectionManager.Instance.StartHitPosInWorld);
        return false;
    }

    /// <summary>
    /// Returns the new transform for DraggingBrick at the current mouse position. Orthographic
    /// views at whole quarter turns slide the brick with the mouse while keeping one coordinate.
    /// Otherwise the mouse ray is resolved against parts and the ground plane, the grab offset is
    /// applied, and the connectivity manager may snap the result; without a snap, the position is
    /// rounded to the grid and the drag's rotation is kept. orbitControl is dereferenced, so a
    /// caller must pass one despite the null default.
    /// </summary>
    public static Matrix4x4 getNewTransformForDragPart(Camera viewportCamera, OrbitControl orbitControl = null)
    {
        Vector3 targetPos = Vector3.zero;
        Vector3 targetPosForOthogonal = Vector3.zero;
        // when using othogonal camera
        // if camera is on Front/Back or Left/Right 
        // move startBrickPosInWorld toake mousePos's z value without ray
        // if camera is not on Front/Back or Left/Right
        // use ray to get mousepos's closet pos. 
        if (orbitControl.fai == 0)
        {
            // Reached only when orbitControl.fai is 0. quarterTurns counts 90-degree steps of
            // theta modulo 2. Example: theta = π/2 gives 90/90 % 2 = 1, so x is taken from the
            // brick; theta = π gives 2 % 2 = 0, so z is taken from the brick; theta = -π/2 gives
            // -1 because C# % keeps the sign, hence Mathf.Abs. Other angles fall through to the
            // ray-based path.
            float quarterTurns = orbitControl.theta * Mathf.Rad2Deg / 90f % 2;
            bool isSpecialAngleForOthogonal = false;
            if (quarterTurns.FastApproximately(0, 0.001f))
            {
                // The mouse point is mapped to world space, and its z (x at odd quarter turns) is
                // replaced by the dragging brick's current value.
                targetPos = viewportCamera.ScreenToWorldPoint(Input.mousePosition);
                targetPos.z = SelectionManager.Instance.DraggingBrick.Position.z;
                isSpecialAngleForOthogonal = true;
            }
            else if (Mathf.Abs(quarterTurns).FastApproximately( 1, 0.001f))
            {
                targetPos = viewportCamera.ScreenToWorldPoint(Input.mousePosition);
                targetPos.x = SelectionManager.Instance.DraggingBrick.Position.x;
                isSpecialAngleForOthogonal = true;
            }

            if (isSpecialAngleForOthogonal)
            {
                // The rotation is preserved: the DraggingTransformMap entry if there is one, else
                // the InitialTransformMap entry, and identity when the brick has no initial entry
                // at all.
                Dictionary<LDrawPart, Matrix4x4> initialTransformMap = SelectionManager.Instance.InitialTransformMap;
                Matrix4x4 prevTransformMatrix;
                if (!initialTransformMap.TryGetValue(SelectionManager.Instance.DraggingBrick, out prevTransformMatrix))
                    prevTransformMatrix = Matrix4x4.identity;
                else
                {
                    if (SelectionManager.Instance.DraggingTransformMap.ContainsKey(SelectionManager.Instance.DraggingBrick))
                    {
                        prevTransformMatrix = SelectionManager.Instance.DraggingTransformMap[SelectionManager.Instance.DraggingBrick];
                    }
                }

                // x and z always snap to the grid here; y snaps only with UseSnapIn.
                targetPos.x = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPos.x);
                targetPos.z = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPos.z);

                if (Preferences.Instance.BelleMexConfig.UseSnapIn)
                {
                    targetPos.y = Extenstions.RoundToGridUnitY(Preferences.Instance.BelleMexConfig.GridType, targetPos.y);
                }

                return Matrix4x4.TRS(targetPos, prevTransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one);
            }
        }

        Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        bool isHit2D = false, isHitPart = false;

        Vector3 closestSnapOutInWorld_hitPart = Vector3.zero, closestSnapOutInWorld_2D = Vector3.zero;


        // Without snap-in, a part hit wins and the ground plane is used only on a miss. With
        // snap-in both are computed, so isHit2D and isHitPart can both be true.
        if (!Preferences.Instance.BelleMexConfig.UseSnapIn)
        {

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default")))
            {
                closestSnapOutInWorld_hitPart = hit.point;
                isHitPart = true;
            }
            else
            {
                closestSnapOutInWorld_2D = getTargetPositionOnGround(viewportCamera, out isHit2D);
            }
        }
        else
        {
            closestSnapOutInWorld_2D = getTargetPositionOnGround(viewportCamera, out isHit2D);

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default")))
            {
                closestSnapOutInWorld_hitPart = hit.point;
                isHitPart = true;
            }
        }

        // The grab offset, the difference between where the brick was and where it was grabbed, is
        // added to both candidate points. Example: a brick at (10,0,0) grabbed at (12,0,0) gives
        // (-2,0,0), so a ground point (30,0,5) becomes (28,0,5).
        Vector3 v2_pos = SelectionManager.Instance.StartBrickPosInWorld - SelectionManager.Instance.StartHitPosInWorld;
        targetPos = closestSnapOutInWorld_2D + v2_pos;
        targetPosForOthogonal = closestSnapOutInWorld_hitPart + v2_pos;

        // With no part hit, a ground miss or a ground point more than 5000 units from the orbit
        // target replaces the target with the orbit target at ground height.
        if (!isHitPart)
        {
            if (!isHit2D || (orbitControl.TargetPos - closestSnapOutInWorld_2D).magnitude > 5000)
            {
                targetPos = orbitControl.targetPos;
                targetPos.y = Ground.GroundYForDraggingBrick;
            }
        }

        // On a ground hit the target is moved along the reversed ray by heightAboveGround divided
        // by the ray's y component. heightAboveGround is the y of the bottom brick's
        // right-bottom-far corner minus the ground height. Example: a corner 8 below ground with
        // normalVec.y 0.5 moves 16 units toward the camera, raising y by 8 so the corner meets the
        // plane. Because of Mathf.Abs the move is always toward the camera.
        if (isHit2D)
        {
            Matrix4x4 mCombine = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
            Vector3 normalVec = -1 * ray.direction.normalized;

            LDrawPart bottomBrick = SelectionManager.Instance.BottomBrick;

            // With no bottom brick there is no reference corner, and identity is returned.
            if (bottomBrick == null)
                return Matrix4x4.identity;

            Vector3 brickCornerVec = bottomBrick.getRightBottomFarCorner(Matrix4x4.TRS(Vector3.zero, mCombine.getQuaternionFromTransformMatrix() * bottomBrick.TransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one));
            float heightAboveGround = (targetPos + mCombine.MultiplyVector(bottomBrick.Position - SelectionManager.Instance.DraggingBrick.Position) + brickCornerVec).y - Ground.GroundYForDraggingBrick;

            targetPos += Mathf.Abs(heightAboveGround / normalVec.y) * normalVec;
        }

        if (isHitPart)
        {
            Transform tempTransform = hit.collider.transform;
            LDrawPart hitPartInSubModel, hitPartInSubModelForDragging;

            tempTransform = findPartTransform(tempTransform, out hitPartInSubModel, out hitPartInSubModelForDragging);

            LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;

            // Dragging also sets PointingBrick to the part under the cursor, or to null.
            SelectionManager.Instance.PointingBrick = part;

            targetPosForOthogonal = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(targetPosForOthogonal);
        }
        else
        {
            SelectionManager.Instance.PointingBrick = null;
        }


        // Both candidates are in the edited sub model's space before the snap query; the part
        // candidate was converted above.
        if (isHit2D)
        {
            Matrix4x4 mCombine = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
            targetPos = mCombine.MultiplyPoint3x4(targetPos);
        }
        Matrix4x4 newTransform;
        // The snap query receives whether no part was hit, the part-hit candidate and the ground
        // candidate. On success the snap-in effect is flagged to blink and the query's transform
        // is returned unchanged.
        if (!GlobalConnectivityManager.Instance.getTransformToSnapIn(out newTransform, viewportCamera, !isHitPart, targetPosForOthogonal, targetPos, SelectionManager.Instance.DraggingBrick))
        {
            // Fallback rotation, chosen as in the orthographic branch.
            Dictionary<LDrawPart, Matrix4x4> initialTransformMap = SelectionManager.Instance.InitialTransformMap;
            Matrix4x4 prevTransformMatrix;
            if (!initialTransformMap.TryGetValue(SelectionManager.Instance.DraggingBrick, out prevTransformMatrix))
                prevTransformMatrix = Matrix4x4.identity;
            else
            {
                if (SelectionManager.Instance.DraggingTransformMap.ContainsKey(SelectionManager.Instance.DraggingBrick))
                {
                    prevTransformMatrix = SelectionManager.Instance.DraggingTransformMap[SelectionManager.Instance.DraggingBrick];
                }
            }

            // For a ground-only result, x and z are rounded to the grid.
            if (isHitPart == false)
            {
                targetPos.x = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPos.x);
                targetPos.z = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPos.z);

                newTransform = Matrix4x4.TRS(targetPos, prevTransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one);

            }
            else
            {
                // For a part hit in an orthographic view or with snap-in, the part-hit candidate
                // is rounded to the grid and its y is kept.
                if(viewportCamera.orthographic || Preferences.Instance.BelleMexConfig.UseSnapIn)
                {
                    targetPosForOthogonal.x = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPosForOthogonal.x);
                    targetPosForOthogonal.z = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPosForOthogonal.z);
                    newTransform = Matrix4x4.TRS(targetPosForOthogonal, prevTransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one);
                }
                else
                {
                    // Perspective without snap-in: the brick is placed tentatively, the bottom
                    // brick's corner is measured in world space, and y is shifted so that the
                    // corner meets the hit point's height. The left-top-near corner is used when
                    // the camera is above the ground and the right-bottom-far corner otherwise.
                    // Rounding happens in world space, and the result is mapped back through the
                    // inverse parent matrix.
                    Matrix4x4 mCombine = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                    newTransform = Matrix4x4.TRS(targetPosForOthogonal, prevTransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one);
                    Matrix4x4 relativeTransform = mCombine * newTransform;
                    
                    LDrawPart bottomBrick = SelectionManager.Instance.BottomBrick;

                    targetPosForOthogonal = mCombine.MultiplyPoint3x4(targetPosForOthogonal);

                    if (viewportCamera.transform.position.y > Ground.GroundYForDraggingBrick)
                    {
                        Vector3 brickCornerVec = bottomBrick.getLeftTopNearCorner(relativeTransform);
                        targetPosForOthogonal.y += (closestSnapOutInWorld_hitPart - brickCornerVec).y;
                    }
                    else
                    {
                        Vector3 brickCornerVec = bottomBrick.getRightBottomFarCorner(relativeTransform);
                        targetPosForOthogonal.y += (closestSnapOutInWorld_hitPart - brickCornerVec).y;
                    }

                    targetPosForOthogonal.x = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPosForOthogonal.x);
                    targetPosForOthogonal.z = Extenstions.RoundToGridUnit(Preferences.Instance.BelleMexConfig.GridType, targetPosForOthogonal.z);

                    targetPosForOthogonal = mCombine.inverse.MultiplyPoint3x4(targetPosForOthogonal);

                    newTransform = Matrix4x4.TRS(targetPosForOthogonal, prevTransformMatrix.getQuaternionFromTransformMatrix(), Vector3.one);
                }
            }
        }
        else
        {
            SnapInEffect.SetFlagToBlink(true);
        }

        return newTransform;
    }

    /// <summary>
    /// One step of a drag. While a brick drag is active, it makes this viewport current, moves
    /// either the dragged flexible mass or the rigid selection, and shifts PointingPosInWorld by
    /// the same displacement the brick has made since the grab. With no brick drag and no
    /// drag-and-drop, it draws the area box or, when the modifiers or the tool rule that out,
    /// paints the part under the cursor while the paint bucket is active.
    /// </summary>
    public void inDragAction()
    {
        if (SelectionManager.Instance.IsOnDraggingBrick == true)
        {
            // switch current viewport
            if (ViewportsManager.Instance.CurrentViewport != m_viewport)
            {
                ViewportsManager.Instance.CurrentViewport = m_viewport;
            }

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null && FlexibleBrickManager.Instance.DraggingMass != null)
            {
                // update brick
                Vector3 newPos;
                Matrix4x4 newTransform;
                bool isSnappedOnSomewhere = getNewPositionForDragMass(out newTransform, out newPos, viewportCamera, orbitControlForViewportCamera);


                if (isSnappedOnSomewhere)
                {
                    // When the focused sub brick is the head or the tail, the snapped position is
                    // corrected by the gap between the mass and that brick's origin.
                    if (SelectionManager.Instance.SelectingSubBrick == FlexibleBrickManager.Instance.HeadBrick)
                    {
                        newPos += FlexibleBrickManager.Instance.DraggingMass.pos - FlexibleBrickManager.Instance.HeadBrick.Position;
                    }
                    else if (SelectionManager.Instance.SelectingSubBrick == FlexibleBrickManager.Instance.TailBrick)
                    {
                        newPos += FlexibleBrickManager.Instance.DraggingMass.pos - FlexibleBrickManager.Instance.TailBrick.Position;
                    }

                }

                // A snap is accepted only if it moves the mass less than one medium grid unit. The
                // mass is then translated, and the focused sub brick takes the snapped transform
                // relative to the first selected part. Farther snaps, and cases with no snap, hand
                // newPos to forceAFlexibleMass instead.
                if (isSnappedOnSomewhere && ((newPos) - FlexibleBrickManager.Instance.DraggingMass.pos).magnitude < Extenstions.UnitValueXZ(GridType.Medium))
                {
                    FlexibleBrickManager.Instance.translateAFlexibleMass(newPos);
                    SelectionManager.Instance.SelectingSubBrick.TransformMatrix = SelectionManager.Instance.SelectingList[0].TransformMatrix.inverse * newTransform;
                }
                else
                {
                    FlexibleBrickManager.Instance.forceAFlexibleMass(newPos);
                }
                

                Matrix4x4 globalTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                // The pointing position follows the mass: the start hit plus the mass's world
                // displacement from StartBrickPosInWorld.
                SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld 
                    + (globalTransformMatrix.MultiplyPoint3x4( FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos))  - SelectionManager.Instance.StartBrickPosInWorld);


            }
            else
            {
                // Rigid drag: the computed transform is applied to the dragging brick, then
                // PointingPosInWorld moves with it. Example: start hit (12,0,0), start brick
                // (10,0,0) and a brick now at (15,0,0) give (17,0,0).
                Matrix4x4 newTransform = getNewTransformForDragPart(viewportCamera, orbitControlForViewportCamera);
                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, newTransform);
                SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld + (SelectionManager.Instance.DraggingBrick.Position - SelectionManager.Instance.StartBrickPosInWorld);
            }
        }
        else if(DragDropBrick.draggingDragDropBrick == null)
        {
            // Area selection runs unless Shift, Space or Ctrl is held, or the tool is the paint
            // bucket, eye dropper, ruler or flexible element tool; in those cases area mode is
            // switched off.
            if (!(KeyboardShortCutManager.IsShift || Input.GetKey(KeyCode.Space))
                && !(KeyboardShortCutManager.IsCtrl) &&
                   Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.PaintBucket &&
                   Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper &&
                   Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.Ruler &&
                   Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.FlexibleElementTool
                )
            {
                drawAreaSelectionBox();
            }
            else
            {
                IsOnAreaSelectionMode = false;

                // Paint dragging: each step recolors the part under the cursor, using the same
                // target rule as a paint-bucket click.
                if (PaintBucket.current.IsActive)
                {
                    Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);

                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default")))
                    {
                        Transform tempTransform = hit.collider.transform;
                        LDrawPart firstHitPartInSubModel, firstHitPartInSubModelWOColor;

                        tempTransform = findPartTransform(tempTransform, out firstHitPartInSubModel, out firstHitPartInSubModelWOColor);

                        if(firstHitPartInSubModel != null)
                        {

                            if (firstHitPartInSubModel.ColorCode != BelleMex.Instance.CurrentLDrawColor.LDrawColorCode)
                            {
                                BelleMexWrapper.Instance.changeBrickColor(firstHitPartInSubModel, BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                            }
                        }
                        else
                        {
                            LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                            if (part.ColorCode != BelleMex.Instance.CurrentLDrawColor.LDrawColorCode)
                            {
                                BelleMexWrapper.Instance.changeBrickColor(part, BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                            }
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Finishes a drag that moved no bricks. An area selection made with Clone, Hide or Hinge runs
    /// that tool on the selected parts, and a left-button ruler drag stores its end point. Unless a
    /// tool consumed the event first, area mode is turned off at the end, which also hides the box.
    /// </summary>
    void OnDragEnd()
    {
        if (IgnoreEvent)
            return;

        if (RotationTool.OnDragEnd_Static())
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnDragEnd())
        {
            return;
        }

        if (IsOnAreaSelectionMode)
        {
            switch (Preferences.Instance.BelleMexConfig.ToolMode)
            {
                case ToolModeT.Clone:
                    ToolBar_Clone.Current.PerformClone();
                    break;
                case ToolModeT.Hide:
                    ToolBar_Hide.Current.PerformHide();
                    break;
                case ToolModeT.Hinge:
                    ToolBar_Hinge.Current.PerformHinge();
                    break;
            }
        }
        else if(UICamera.currentTouchID == -1 && Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
        {
            if (RulerTool.Instace.State == RulerTool.RulerStateT.KnowFromPos)
            {
                RulerTool.Instace.ToPosInWorld = LastHittedPos;
                RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
            }
        }
        IsOnAreaSelectionMode = false;
    }

    /// <summary>
    /// Handles every pointer move. During a brick drag it removes the palette and rotation tool and
    /// advances the drag. Otherwise it updates PointingBrick, and the sub-brick or in-sub-model
    /// pointer, from a raycast; OnPress and drawBoundingBox depend on those. The eye dropper also
    /// previews the hovered part's color, and shows the current color over empty space.
    /// </summary>
    void OnMouseMove(Vector2 delta)
    {
        if (IgnoreEvent)
            return;

        if (isHover == false)
        {
            return;
        }

        if (UICamera.currentTouchID != -1)
        {
            return;
        }

        if (RotationTool.OnMouseMove_Static())
        {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnMouseMove())
        {
            return;
        }

        if (orbitControlForViewportCamera.IsOnControlOrbitControl)
        {
            return;
        }

        if (SelectionManager.Instance.IsOnDraggingBrick)
        {
            DestroyActionPalette();
            if (RotationTool.isInstantiated())
            {
                RotationTool.DestroyInstances();
            }

            if(!isReadyToClick)
            {
                inDragAction();
            }

            return;
            
        }
        else
        {
            // With the ruler, hovering alone makes this the current viewport.
            if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                if (ViewportsManager.Instance.CurrentViewport != m_viewport)
                {
                    ViewportsManager.Instance.CurrentViewport = m_viewport;
                }
            }
        }

        Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper)
        {
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
            {
                Transform tempTransform = hit.collider.transform;
                LDrawPart hitPartInSubModel, hitPartInSubModelForDragging;

                tempTransform = findPartTransform(tempTransform, out hitPartInSubModel, out hitPartInSubModelForDragging);

                LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                // While a flexible brick is active, only that brick can be pointed at: its hit sub
                // part becomes PointingSubBrick, and anything else clears both pointers.
                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                {
                    if (part != FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                    {
                        SelectionManager.Instance.PointingBrick = null;
                        SelectionManager.Instance.PointingSubBrick = null;
                    }
                    else
                    {
                        SelectionManager.Instance.PointingBrick = part;
                        SelectionManager.Instance.PointingSubBrick = hitPartInSubModelForDragging;
                    }
                }
                else
                {
                    // Otherwise PointingSubBrick is left untouched, and PointingBrickInSubModel
                    // gets the nearest part on the path with a code other than 16.
                    SelectionManager.Instance.PointingBrick = part;
                    SelectionManager.Instance.PointingBrickInSubModel = hitPartInSubModel;
                }
            }
            else
            {
                SelectionManager.Instance.PointingBrick = null;
                SelectionManager.Instance.PointingSubBrick = null;
            }
        }
        else
        {
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast")))
            {
                Transform tempTransform = hit.collider.transform;
                LDrawPart hitPartInSubModel, hitPartInSubModelForDragging;

                tempTransform = findPartTransform(tempTransform, out hitPartInSubModel, out hitPartInSubModelForDragging);

                LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                
                ColorPalette.current.setIndicatorColor(part.ColorCode);
                SelectionManager.Instance.PointingBrick = part;
                SelectionManager.Instance.PointingBrickInSubModel = hitPartInSubModel;
            }
            else
            {
                ColorPalette.current.setIndicatorColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                SelectionManager.Instance.PointingBrick = null;
            }
        }
    }
    #endregion
    #region Draw Manager
    /// <summary>
    /// Refreshes lazily: a dirty part gets its world corners recomputed now and is queued for
    /// reprojection, then the cached array is returned. It returns false with a null array when the
    /// part has no cached corners, for example because getBoundsVertices returned null.
    /// </summary>
    bool GetWorldVertexArray(LDrawPart part, out Vector3[] vertexArray)
    {
        if(invalidWorldVertexPartSet.Contains(part))
        {
            updatePartToWorldVertexListMap(part);
            invalidWorldVertexPartSet.Remove(part);
            invalidScreenVertexPartSet.Add(part);
        }
        return partToWorldVertexListMap.TryGetValue(part, out vertexArray);
    }

    /// <summary>
    /// Rebuilds both line drawers' outlines for this frame. Unless a brick drag is active, the
    /// hovered sub brick or the hovered part gets a light cyan outline, and the focused sub brick
    /// of an active flexible brick gets a cyan one. Every visible selected part is then outlined,
    /// green while dragging and cyan otherwise, possibly adjusted by SnapInEffect. The selections
    /// of other collaborators follow in their own colors.
    /// </summary>
    void drawBoundingBox()
    {

        m_boundingBoxDraw.ClearLines();
        m_boundingBoxDrawForDottedLine.ClearLines();

        LDrawPart part = null;

        if (!SelectionManager.Instance.IsOnDraggingBrick)
        {
            part = SelectionManager.Instance.PointingSubBrick;
            if (part != null && SelectionManager.Instance.SelectingCount != 0)
            {
                // Sub-brick corners are in the owner's local space, so they go through the parent
                // matrix times the first selected part's transform; exactly eight corners are read
                // into the scratch buffer.
                if (!part.IsHided && part.getBoundsVertices() != null)
                {
                    Matrix4x4 m4x4 = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * SelectionManager.Instance.SelectingList[0].TransformMatrix;
                    for (int vertexIndex = 0; vertexIndex < 8; ++vertexIndex)
                    {
                        m_vertexArray[vertexIndex] = m4x4.MultiplyPoint3x4(part.getBoundsVertices()[vertexIndex]);
                    }


                    m_boundingBoxDraw.addOutlinesForVertices(m_vertexArray, ColorLibrary.Instance.LightCyan);
                    m_boundingBoxDrawForDottedLine.addOutlinesForVertices(m_vertexArray, ColorLibrary.Instance.LightCyan);
                }
            }
            else if(FlexibleBrickManager.Instance.ActiveFlexibleBrick != SelectionManager.Instance.PointingBrick)
            {
                part = SelectionManager.Instance.PointingBrick;
                if (part != null && !part.IsHided)
                {
                    GetWorldVertexArray(part, out m_tempVertexArray);
                    if (m_tempVertexArray != null)
                    {

                        // Outline segments are cached per part and reused until
                        // updatePartToWorldVertexListMap removes the entry.
                        if(!partToWorldBoundingLinesListMap.TryGetValue(part, out m_tempBoundingLineArray))
                        {
                            m_tempBoundingLineArray = m_boundingBoxDraw.getOutlinesForVertices(m_tempVertexArray);
                            partToWorldBoundingLinesListMap.Add(part, m_tempBoundingLineArray);
                        }
                        m_boundingBoxDraw.addOutlinesForVertices(m_tempBoundingLineArray, ColorLibrary.Instance.LightCyan);
                        m_boundingBoxDrawForDottedLine.addOutlinesForVertices(m_tempBoundingLineArray, ColorLibrary.Instance.LightCyan);
                    }
                }
            }
        

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                part = SelectionManager.Instance.SelectingSubBrick;
                if (part != null && !part.IsHided && part.getBoundsVertices() != null)
                {
                    Matrix4x4 m4x4 = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;

                    for (int vertexIndex = 0; vertexIndex < 8; ++vertexIndex)
                    {
                        m_vertexArray[vertexIndex] = m4x4.MultiplyPoint3x4(part.getBoundsVertices()[vertexIndex]);
                    }

                    m_boundingBoxDraw.addOutlinesForVertices(m_vertexArray, ColorLibrary.Instance.Cyan);
                    m_boundingBoxDrawForDottedLine.addOutlinesForVertices(m_vertexArray, ColorLibrary.Instance.Cyan);
                }
            }
        }

        foreach (LDrawPart selected in SelectionManager.Instance.SelectingList)
        {
            if (selected.IsHided)
                continue;

            // The active flexible brick itself gets no box; its focused sub brick was outlined
            // above.
            if (selected == FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                continue;

            if (GetWorldVertexArray(selected, out m_tempVertexArray))
            {
                Color a = SelectionManager.Instance.IsOnDraggingBrick ? ColorLibrary.Instance.Green : ColorLibrary.Instance.Cyan;
                SnapInEffect.GetColor(ref a);

                if (!partToWorldBoundingLinesListMap.TryGetValue(selected, out m_tempBoundingLineArray))
                {
                    m_tempBoundingLineArray = m_boundingBoxDraw.getOutlinesForVertices(m_tempVertexArray);
                    partToWorldBoundingLinesListMap.Add(selected, m_tempBoundingLineArray);
                }
                m_boundingBoxDraw.addOutlinesForVertices(m_tempBoundingLineArray, a);
                m_boundingBoxDrawForDottedLine.addOutlinesForVertices(m_tempBoundingLineArray, a);
            }
        }

        // Advances the snap-in effect once per redraw, after GetColor has adjusted the selection
        // colors.
        SnapInEffect.Update();

        // Runs only while connected for collaboration; this client's own id is skipped.
        if(CollaborationManager.current != null && CollaborationManager.current.isConnected)
        {
            List<LDrawPart> targetList;
            Color c;
            foreach (string clientID in CollaborationManager.current.idToBuilderNameDic.Keys)
            {
                if (clientID != CollaborationManager.current.myId)
                {
                    if (CollaborationManager.current.selectingBricksByBuilders.TryGetValue(clientID, out targetList))
                    {
                        c = CollaborationManager.current.getColorForClientByID(clientID);
                        foreach (LDrawPart part_tmp in targetList)
                        {
                            if (part_tmp.IsHided)
                                continue;

                            if (GetWorldVertexArray(part_tmp, out m_tempVertexArray))
                            {
                                
                                if (!partToWorldBoundingLinesListMap.TryGetValue(part_tmp, out m_tempBoundingLineArray))
                                {
                                    m_tempBoundingLineArray = m_boundingBoxDraw.getOutlinesForVertices(m_tempVertexArray);
                                    partToWorldBoundingLinesListMap.Add(part_tmp, m_tempBoundingLineArray);
                                }
                            
                                m_boundingBoxDraw.addOutlinesForVertices(m_tempBoundingLineArray, c);
                                m_boundingBoxDrawForDottedLine.addOutlinesForVertices(m_tempBoundingLineArray, c);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per-frame overlay: clears both drawers, adds the connect-tool guide lines, then draws the
    /// bounding boxes.
    /// </summary>
    void drawAdditionalControlInfo()
    {
        m_boundingBoxDraw.ClearLines();
        m_boundingBoxDrawForDottedLine.ClearLines();
        drawControlForConnectTool();
        drawBoundingBox();
    }

    /// <summary>
    /// In multi-point connect mode, a green dotted line links the first pair of connection points,
    /// mapped into world space through the parent matrix, and during the second phase another line
    /// runs from the second from-point to the cursor. In single connect mode, the second phase
    /// shows one line from the from-point to the cursor.
    /// </summary>
    void drawControlForConnectTool()
    {
        if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
        {
            if (ToolBar_SnapTool.Current.IsMultiPointConnect)
            {
                this.m_boundingBoxDrawForDottedLine.addLine(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset), SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.ToConnectivity.Position + ToolBar_SnapTool.Current.ToOffset), ColorLibrary.Instance.Green);
                if (ToolBar_SnapTool.Current.IsSecondClick)
                {
                    this.m_boundingBoxDrawForDottedLine.addLine(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity_SecondPoint.Position + ToolBar_SnapTool.Current.FromOffset_SecondPoint), LastHittedPos, ColorLibrary.Instance.Green);
                }
            }
            else if (ToolBar_SnapTool.Current.IsSecondClick)
            {
                this.m_boundingBoxDrawForDottedLine.addLine(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset), LastHittedPos, ColorLibrary.Instance.Green);
            }
        }
    }

    /// <summary>
    /// Resizes the box sprite to the mouse rectangle and recomputes the selection from it. Screen
    /// corners are refreshed first; then every part in the screen cache is tested and added to or
    /// removed from the selection, and the snapshot from OnPress is added back while Command or
    /// Ctrl is held. Parts absent from the screen cache, such as those without a visible renderer,
    /// keep their state.
    /// </summary>
    void drawAreaSelectionBox()
    {
        UpdateAllInvalidPartToScreenVertex();

        Vector2 mouseEndPointInit = Input.mousePosition;

        // The corners are ordered so the rectangle is valid whichever way the mouse moved; minX
        // with maxY is the top-left corner because screen y grows upward.
        float minX = Math.Min(dragStartMousePos.x, mouseEndPointInit.x);
        float maxY = Math.Max(dragStartMousePos.y, mouseEndPointInit.y);
        float maxX = Math.Max(dragStartMousePos.x, mouseEndPointInit.x);
        float minY = Math.Min(dragStartMousePos.y, mouseEndPointInit.y);

        // get new LTop position
        Vector3 newSizeLTForNGUI = uiCamera.ScreenToWorldPoint(new Vector2(minX, maxY));
        Vector3 newSizeRBForNGUI = uiCamera.ScreenToWorldPoint(new Vector2(maxX, minY));

        // update them
        Vector3 areaSelectionBoxScale = UIRoot.list[0].transform.localScale;
        // Width and height are the UI-camera world span divided by the UI root scale, truncated to
        // int. Example: a left x of -0.5, a right x of 0.5 and a scale of 0.0025 give w = 400.
        float w = (newSizeRBForNGUI.x - newSizeLTForNGUI.x) / areaSelectionBoxScale.x;
        float h = (newSizeLTForNGUI.y - newSizeRBForNGUI.y) / areaSelectionBoxScale.y;

        areaSelectionBox.transform.position = newSizeLTForNGUI;
        areaSelectionBox.width = (int)w;
        areaSelectionBox.height = (int)h;


        // handle interect checking.
        Rect boxSize = new Rect();
        // The rectangle and its four edges use the same screen pixels as the projected part
        // corners.
        boxSize.xMin = minX;
        boxSize.yMin = minY;
        boxSize.xMax = maxX;
        boxSize.yMax = maxY;

        Edge2d[] boxEdgeList = new Edge2d[4];
        boxEdgeList[0] = new Edge2d(new Vector2(minX, minY), new Vector2(minX, maxY));
        boxEdgeList[1] = new Edge2d(new Vector2(minX, maxY), new Vector2(maxX, maxY));
        boxEdgeList[2] = new Edge2d(new Vector2(maxX, maxY), new Vector2(maxX, minY));
        boxEdgeList[3] = new Edge2d(new Vector2(maxX, minY), new Vector2(minX, minY));


        bool isOkayToSelect = false;



        bool isAreaTotallyOutside_Right;
        bool isAreaTotallyOutside_Up;
        bool isAreaTotallyOutside_Left;
        bool isAreaTotallyOutside_Down;

        foreach (LDrawPart part in partToScreenVertexListMap.Keys)
        {
            isOkayToSelect = false;

            // Hidden parts are treated as outside on every side and end up removed from the
            // selection.
            if (part.IsHided)
            {
                isAreaTotallyOutside_Right = isAreaTotallyOutside_Up = isAreaTotallyOutside_Left = isAreaTotallyOutside_Down = true;
            }
            else
            {
                isAreaTotallyOutside_Right = isAreaTotallyOutside_Up = isAreaTotallyOutside_Left = isAreaTotallyOutside_Down = true;

                Vector2[] rectCoordArray = partToScreenVertexListMap[part];
                foreach (Vector2 finalPos in rectCoordArray)
                {
                    // A part is chosen as soon as one projected corner lies in the box. Otherwise
                    // each corner clears the outside flag of every side it is not beyond, so a
                    // flag that stays true means all corners lie past that side. Example: a box
                    // spanning y 100 to 200 with corner y values 250 and 300 leaves Up true, and
                    // the part is rejected without edge tests.
                    if (boxSize.Contains(finalPos))
                    {
                        isOkayToSelect = true;
                        break;
                    }
                    else
                    {
                        if (finalPos.y <= maxY)
                            isAreaTotallyOutside_Up = false;
                        if (finalPos.y >= minY)
                            isAreaTotallyOutside_Down = false;
                        if (finalPos.x >= minX)
                            isAreaTotallyOutside_Left = false;
                        if (finalPos.x <= maxX)
                            isAreaTotallyOutside_Right = false;
                    }

                }

                if (isOkayToSelect == false)
                {
                    if (isAreaTotallyOutside_Right || isAreaTotallyOutside_Down || isAreaTotallyOutside_Left || isAreaTotallyOutside_Up)
                    {
                        isOkayToSelect = false;
                    }
                    else
                    {
                        // When no corner is inside and the corners are not all past one side, the
                        // twelve box edges are built: corners 0-1-2-3 and 4-5-6-7 as two loops,
                        // plus the four links from i to i+4. Each is tested against the four
                        // selection edges. A selection box lying wholly inside a part's outline
                        // crosses none of them and does not select that part.
                        if (rectCoordArray.Length == 8)
                        {
                            Edge2d[] rectEdgeList = new Edge2d[3 * 4];
                            for (int rectEdgeListIndex = 0; rectEdgeListIndex < 4; ++rectEdgeListIndex)
                            {
                                if (rectEdgeListIndex == 4 - 1)
                                {
                                    rectEdgeList[rectEdgeListIndex] = new Edge2d(rectCoordArray[(3)], rectCoordArray[0]);
                                    continue;
                                }
                                rectEdgeList[rectEdgeListIndex] = new Edge2d(rectCoordArray[rectEdgeListIndex], rectCoordArray[1 + (rectEdgeListIndex)]);
                            }

                            for (int rectAssist = 0; rectAssist < 4; ++rectAssist)
                            {
                                if (rectAssist == 4 - 1)
                                {
                                    rectEdgeList[4 + rectAssist] = new Edge2d(rectCoordArray[(4 + (7 - 4))], rectCoordArray[4]);
                                    continue;
                                }
                                rectEdgeList[4 + rectAssist] = new Edge2d(rectCoordArray[4 + (rectAssist)], rectCoordArray[(4 + 1 + (rectAssist))]);
                            }

                            for (int rectYPos = 0; rectYPos < 4; ++rectYPos)
                            {
                                rectEdgeList[4 + 4 + rectYPos] = new Edge2d(rectCoordArray[rectYPos], rectCoordArray[4 + (rectYPos)]);
                            }

                            foreach (Edge2d boxEdge in boxEdgeList)
                            {
                                foreach (Edge2d rectEdge in rectEdgeList)
                                {
                                    if (Edge2d.isIntersecting(boxEdge, rectEdge))
                                    {
                                        isOkayToSelect = true;
                                        break;
                                    }
                                }

                                if (isOkayToSelect == true)
                                    break;
                            }
                        }

                    }

                }
            }

            // Each part is added or removed with true as the second argument, and a single
            // NotifyChange follows the loop.
            if (isOkayToSelect == true && !part.IsHided)
            {
                SelectionManager.Instance.addToSelection(part, true);
            }
            else
            {
                SelectionManager.Instance.removeFromSelection(part, true);
            }

           

        }

        // Without Command or Ctrl the snapshot is dropped. With either held, the snapshot is added
        // back on every update, because the loop above may have removed those parts.
        if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl)
        {
            prevSeletingBricks = null;
        }


        if (prevSeletingBricks != null)
        {
            SelectionManager.Instance.addToSelection(prevSeletingBricks);
        }


        SelectionManager.Instance.NotifyChange();
    }


    /// <summary>
    /// Recomputes a part's cached corners from getBoundsVertices. While a sub model or assembly is
    /// edited, the corners are mapped through ParentCombinedTransformMatrix into a new array;
    /// otherwise the returned array is stored as it is. A null result returns early and keeps any
    /// old entry and its outline.
    /// </summary>
    void updatePartToWorldVertexListMap(LDrawPart part)
    {
        Vector3[] tempArray = part.getBoundsVertices();
        if (tempArray == null)
            return;
        if (SubModelEditingManager.Instance.EditingPart != null || AssemblyManager.Instance.EditingPart != null)
        {
            Matrix4x4 tempMatrix4x4 = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

            Vector3[] vertexArray = new Vector3[tempArray.Length];

            for (int i = 0; i < tempArray.Length; ++i)
            {
                vertexArray[i] = tempMatrix4x4.MultiplyPoint3x4(tempArray[i]);
            }

            partToWorldVertexListMap[part] = vertexArray;
        }
        else
        {
            partToWorldVertexListMap[part] = tempArray;
        }

        // The outline cache entry is dropped so that drawBoundingBox rebuilds it from the new
        // corners.
        partToWorldBoundingLinesListMap.Remove(part);
    }

    /// <summary>
    /// Projects a part's eight world corners into this viewport's screen pixels and reuses its
    /// array. A part whose drawable existed before this frame but has no visible renderer is
    /// removed from the screen cache instead, which keeps it out of area selection. Drawables
    /// created this frame or with createdFrame -1 skip that test. If no world corners are cached, a
    /// new entry stays as allocated.
    /// </summary>
    void updatePartToScreenVertexListMap(LDrawPart part)
    {
        DrawableElement drawable;
        if(GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out drawable) && drawable.createdFrame < Time.frameCount && drawable.createdFrame != -1)
        {
            bool isAnyRendererVisible = false;
            foreach(Renderer renderer in drawable.ChildRenderers)
            {
                isAnyRendererVisible |= renderer.isVisible;
            }
            if(!isAnyRendererVisible)
            {
                partToScreenVertexListMap.Remove(part);
                return;
            }
        }

        Vector2[] vertexList;

        if (!partToScreenVertexListMap.TryGetValue(part, out vertexList))
        {
            vertexList = new Vector2[8];
            partToScreenVertexListMap[part] = vertexList;
        }

        Vector2 tempPos;
        
        Vector3[] worldVertexArray;
        if(partToWorldVertexListMap.TryGetValue(part, out worldVertexArray))
        {
            // Exactly eight corners are read, and the z from WorldToScreenPoint is dropped.
            for (int i = 0; i < 8; i++)
            {
                // define each part's screenPos with WorldToScreenPoint
                tempPos = viewportCamera.WorldToScreenPoint(worldVertexArray[i]);
                vertexList[i] = new Vector2(tempPos.x, tempPos.y);
            }
        }
        
    }

    /// <summary>
    /// Resets every cache for a new editing scope. Model-modified handlers are removed from every
    /// known part, maps and sets are cleared, and a full reprojection is forced; then every part of
    /// the new scope is marked dirty and subscribed to model-modified and hide events. The scope is
    /// the edited assembly's sub bricks, else the edited sub model's sub bricks, else the loaded
    /// file's active model.
    /// </summary>
    void HandleActiveModelChanged()
    {
        foreach(LDrawPart part in invalidWorldVertexPartSet)
        {
            if(part.Model != null && part.Model.IsSavedAsSubModel)
            {
                // A new delegate with the same target and method equals the existing subscription,
                // so -= removes it.
                part.onModelModified -= new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
            }
        }

        foreach(LDrawPart part in partToWorldVertexListMap.Keys)
        {
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified -= new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
            }
        }

        partToWorldVertexListMap.Clear();
        partToWorldBoundingLinesListMap.Clear();
        partToScreenVertexListMap.Clear();
        invalidWorldVertexPartSet.Clear();
        invalidScreenVertexPartSet.Clear();


        IsNeedUpdateScreenVertex = true;

        List<LDrawPart> targetList = null;
        if(AssemblyManager.Instance.EditingPart != null)
        {
            targetList = AssemblyManager.Instance.EditingPart.AllSubBricks;
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            targetList = SubModelEditingManager.Instance.AllSubBricks;
        }
        else
        {
            targetList = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList;
        }

        foreach (LDrawPart part in targetList)
        {
            invalidWorldVertexPartSet.Add(part);

            if (part.Model != null && part.Model.IsSavedAsSubModel)
            { 
                part.onModelModified -= new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
                // -= before += keeps each handler subscribed only once, however often the scope is
                // rebuilt.
                part.onModelModified += new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
            }

            part.onHideChangedWithPrimitive -= new LDrawPrimitive.LDrawPrimitiveDelegate(OnPrimitiveHideStateChanged);
            part.onHideChangedWithPrimitive += new LDrawPrimitive.LDrawPrimitiveDelegate(OnPrimitiveHideStateChanged);
        }
    }

    /// <summary>
    /// Camera zoom, movement and transform changes, and viewport updates, invalidate every
    /// projection, so the next area-box update reprojects all cached parts.
    /// </summary>
    void HandleUpdateAllScreenVertex()
    {
        ViewportsManager.Instance.NotifyViewportChanged();
        IsNeedUpdateScreenVertex = true;
    }

    /// <summary>
    /// Tracks a newly added part only when its step belongs to the active model, to a saved sub
    /// model, or to the model being edited as a sub model; tracked parts are marked dirty and
    /// subscribed to change events.
    /// </summary>
    void OnAddPart(LDrawPart part)
    {
        if(part.ParentStep.ParentModel == BelleMex.Instance.LoadedFile.ActiveModel
            || part.ParentStep.ParentModel.IsSavedAsSubModel
            || (SubModelEditingManager.Instance.EditingPart != null && part.ParentStep.ParentModel == SubModelEditingManager.Instance.EditingPart.Model)
            )
        {
            invalidWorldVertexPartSet.Add(part);

            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified -= new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
                part.onModelModified += new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
            }

            part.onHideChangedWithPrimitive -= new LDrawPrimitive.LDrawPrimitiveDelegate(OnPrimitiveHideStateChanged);
            part.onHideChangedWithPrimitive += new LDrawPrimitive.LDrawPrimitiveDelegate(OnPrimitiveHideStateChanged);
        }
    }

    /// <summary>
    /// A moved part with a drawable only gets its corners marked dirty. A moved part without one
    /// that lies on the edited sub model's hierarchy path moves everything inside it, so the
    /// combined parent transform is recomputed and every part of the edited model is marked dirty.
    /// Parts with no step are ignored.
    /// </summary>
    void OnTranslatePart(LDrawPrimitive primitive)
    {
        if (primitive is LDrawPart)
        {
            if(primitive.ParentStep == null)
            {
                return;
            }

            if (GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(primitive as LDrawPart))
            {
                invalidWorldVertexPartSet.Add(primitive as LDrawPart);
            }
            else
            {
                if (SubModelEditingManager.Instance.EditingPart != null && SubModelEditingManager.Instance.EditingPartHList.Contains(primitive as LDrawPart))
                {
                    SubModelEditingManager.Instance.updateParentCombinedTransfom();
                    foreach (LDrawPart subPart in SubModelEditingManager.Instance.EditingPart.Model.SubLDrawPartsList)
                    {
                        invalidWorldVertexPartSet.Add(subPart);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The part's bounds may have changed, so it is marked dirty.
    /// </summary>
    void OnLDrawPartModelModified(LDrawPart part)
    {
        invalidWorldVertexPartSet.Add(part);
    }

    /// <summary>
    /// Forgets a removed part everywhere: the drag flag is cleared if it was the dragging brick,
    /// the part is dropped from every cache and dirty set, and its handlers are unsubscribed so it
    /// no longer calls back into this viewport.
    /// </summary>
    void OnRemovePart(LDrawStep step, LDrawPart part)
    {
        if (part == SelectionManager.Instance.DraggingBrick && SelectionManager.Instance.IsOnDraggingBrick == true)
        {
            SelectionManager.Instance.IsOnDraggingBrick = false;
        }

        partToWorldVertexListMap.Remove(part);
        partToWorldBoundingLinesListMap.Remove(part);
        partToScreenVertexListMap.Remove(part);
        invalidWorldVertexPartSet.Remove(part);
        invalidScreenVertexPartSet.Remove(part);

        if (part.Model != null && part.Model.IsSavedAsSubModel)
        {
            part.onModelModified -= new LDrawPart.LDrawPartDelegate(OnLDrawPartModelModified);
        }
        part.onHideChangedWithPrimitive -= new LDrawPrimitive.LDrawPrimitiveDelegate(OnPrimitiveHideStateChanged);
    }

    /// <summary>
    /// Before a paste into the hovered viewport, any active drag is committed.
    /// </summary>
    void OnPreparePasteBricks()
    {
        if (isHover == false)
        {
            return;
        }

        if (SelectionManager.Instance.IsOnDraggingBrick == true)
        {
            DragEndBrickAction(false);
        }
    }

    /// <summary>
    /// Starts a paste drag in the hovered viewport. The first selected part is the dragging brick,
    /// and the start hit and start brick positions are both its world position, so the grab offset
    /// is zero and the pasted bricks follow the cursor directly. IsOnDraggingBrickByPaste makes
    /// DragEndBrickAction pass false as its third translate argument and routes right clicks to the
    /// Escape handler.
    /// </summary>
    void OnPasteBricks()
    {
        if (isHover == true)
        {
            if (SelectionManager.Instance.SelectingCount != 0)
            {

                SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[0];
                SelectionManager.Instance.StartHitPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);

                SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.StartHitPosInWorld;
                SelectionManager.Instance.IsOnDraggingBrick = true;

                SelectionManager.Instance.PointingPosInWorld = LastHittedPos;
                SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
            }
        }
    }

    /// <summary>
    /// Does nothing with an empty selection or an active flexible brick; otherwise its only action
    /// is to read ActionPalette.Instace when no palette exists.
    /// </summary>
    public void ActivateActionPalette()
    {
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            return;
        }

        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
        {
            return;
        }

        if (!ActionPalette.IsInstantiated)
        {
            ActionPalette ap = ActionPalette.Instace;
        }
    }

    /// <summary>
    /// Destroys the palette's parent object at once with DestroyImmediate, then any rotation tool.
    /// </summary>
    public void DestroyActionPalette()
    {
        if (ActionPalette.IsInstantiated)
        {
            DestroyImmediate(ActionPalette.Instace.transform.parent.gameObject);
        }

        if (RotationTool.isInstantiated())
        {
            RotationTool.DestroyInstances();
        }
    }

    /// <summary>
    /// After a model opens, the palette is removed and the caches are rebuilt for the new scope.
    /// </summary>
    private void OnCompleteOpenModel()
    {
        DestroyActionPalette();
        HandleActiveModelChanged();
    }

    /// <summary>
    /// Subscribes to UI, model, world, camera, editing-scope, paste and flexible-brick events. It
    /// runs at the end of Start, after the cameras and orbit control it subscribes to have been
    /// resolved.
    /// </summary>
    void initEventHandler()
    {
        UICamera.onMouseMove += OnMouseMove;
        BelleMex.Instance.onCompleteOpenModel += OnCompleteOpenModel;

        GameWorld.Current.onAddedPart += OnAddPart;
        GameWorld.Current.onRemovedPart += OnRemovePart;

        BelleMex.Instance.onTransformPrimitive += OnTranslatePart;
        viewportCamera.GetComponent<UIViewport>().onViewportUpdated += HandleUpdateAllScreenVertex;

        orbitControlForViewportCamera.onChangeZoom += HandleUpdateAllScreenVertex;
        orbitControlForViewportCamera.onChangePosition += HandleUpdateAllScreenVertex;
        orbitControlForViewportCamera.onSetTransform += HandleUpdateAllScreenVertex;

        SubModelEditingManager.Instance.onPostEditingSubModelChanged += HandleActiveModelChanged;
        CopyNPasteManager.Instance.onPasted += OnPasteBricks;
        CopyNPasteManager.Instance.onPreparePasted += OnPreparePasteBricks;

        FlexibleBrickManager.Instance.onActivate += HandleFlexibleBrickActivated;
    }

    /// <summary>
    /// Activating a flexible brick is handled as removing and re-adding it, which clears and
    /// rebuilds its cache entries and subscriptions.
    /// </summary>
    void HandleFlexibleBrickActivated()
    {
        OnRemovePart(FlexibleBrickManager.Instance.ActiveFlexibleBrick.ParentStep, FlexibleBrickManager.Instance.ActiveFlexibleBrick);
        OnAddPart(FlexibleBrickManager.Instance.ActiveFlexibleBrick);
    }
    /// <summary>
    /// A part that becomes visible again is marked dirty, but only if it belongs to the model of
    /// the current editing level. Hiding needs no action here, since hidden parts are skipped when
    /// drawing and selecting.
    /// </summary>
    void OnPrimitiveHideStateChanged(LDrawPrimitive primitive)
    {
        if(!primitive.IsHided && primitive is LDrawPart)
        {
            LDrawPart part = primitive as LDrawPart;

            if(SubModelEditingManager.Instance.IsEditingPart)
            {
                if (part.ParentStep.ParentModel != SubModelEditingManager.Instance.EditingPart.Model)
                    return;
            }
            else if(AssemblyManager.Instance.EditingPart != null)
            {
                if (part.ParentStep.ParentModel !=
                    AssemblyManager.Instance.EditingPart.Model)
                    return;
            }
            else
            {
                if (part.ParentStep.ParentModel != BelleMex.Instance.LoadedFile.ActiveModel)
                    return;

            }

            invalidWorldVertexPartSet.Add(part);
        }
    }
    /// <summary>
    /// Brings the caches up to date before area selection. Normally only dirty parts are recomputed
    /// and reprojected, together with those queued for reprojection by GetWorldVertexArray. After
    /// camera or scope changes, dirty world corners are recomputed, every cached part is
    /// reprojected once, and the flag is cleared. Both dirty sets are emptied either way.
    /// </summary>
    void UpdateAllInvalidPartToScreenVertex()
    {
        if (!IsNeedUpdateScreenVertex)
        {
            foreach (LDrawPart part_tmp in invalidWorldVertexPartSet)
            {
                updatePartToWorldVertexListMap(part_tmp);
                invalidScreenVertexPartSet.Add(part_tmp);
            }
            foreach (LDrawPart part_tmp in invalidScreenVertexPartSet)
            {
                updatePartToScreenVertexListMap(part_tmp);
            }
        }
        else
        {
            foreach (LDrawPart part_tmp in invalidWorldVertexPartSet)
            {
                updatePartToWorldVertexListMap(part_tmp);

            }
            foreach (LDrawPart part_tmp in partToWorldVertexListMap.Keys)
            {
                updatePartToScreenVertexListMap(part_tmp);
            }
            IsNeedUpdateScreenVertex = false;
        }
        invalidWorldVertexPartSet.Clear();
        invalidScreenVertexPartSet.Clear();
    }

    #endregion
    /// <summary>
    /// Lets LateUpdate build the caches once for a file that was already loaded before Start
    /// subscribed to model events.
    /// </summary>
    bool isFirstUpdate = true;
    void LateUpdate()
    {
        if(isFirstUpdate)
        {
            isFirstUpdate = false;
            if(BelleMex.Instance.LoadedFile != null)
            {
                HandleActiveModelChanged();
            }
        }
        // Overlays are redrawn every frame in LateUpdate, after the Update calls of that frame.
        drawAdditionalControlInfo();
    }
    /// <summary>
    /// Resolves the Viewport on this object, the first UI camera, the child objects named
    /// ViewportCamera and AreaSelectionBox, the popup, and both line drawers, the dotted one under
    /// the orbit control's sub camera. The caches are created before initEventHandler, whose events
    /// fill them.
    /// </summary>
    void Start()
    {
        m_viewport = GetComponent<Viewport>();

        partToScreenVertexListMap = new Dictionary<LDrawPart, Vector2[]>();
        partToWorldVertexListMap = new Dictionary<LDrawPart, Vector3[]>();
        partToWorldBoundingLinesListMap = new Dictionary<LDrawPart, Vector3[,]>();

        uiCamera = UICamera.list[0].GetComponent<Camera>();
        viewportCamera = transform.Find("ViewportCamera").GetComponent<Camera>();
        orbitControlForViewportCamera = viewportCamera.GetComponent<OrbitControl>();

        popUpMenuForRightClick = GetComponent<SBPopupListRoot>();

        m_boundingBoxDraw = GetComponentInChildren<BoundBoxes_drawLines>();
        m_boundingBoxDrawForDottedLine = orbitControlForViewportCamera.m_subCameraTr.GetComponentInChildren<BoundBoxes_drawLines>();
        m_boundingBoxDrawForDottedLine.IsDottedLine = true;
        areaSelectionBox = transform.Find("AreaSelectionBox").GetComponent<UISprite>();
        // Lower depth places the box sprite beneath sibling widgets.
        areaSelectionBox.GetComponent<UISprite>().depth = -1;
        

        initEventHandler();
    }

    /// <summary>
    /// Detaches from the singletons' events and from every part in the world cache; removing a
    /// handler that was never added has no effect in C#.
    /// </summary>
    void OnDestroy()
    {
        UICamera.onMouseMove -= OnMouseMove;
        BelleMex.Instance.onCompleteOpenModel -= HandleActiveModelChanged;
        GameWorld.Current.onAddedPart -= OnAddPart;
        GameWorld.Current.onRemovedPart -= OnRemovePart;
        BelleMex.Instance.onCompleteOpenModel -= OnCompleteOpenModel;
        BelleMex.Instance.onTransformPrimitive -= OnTranslatePart;

        CopyNPasteManager.Instance.onPasted -= OnPasteBricks;
        CopyNPasteManager.Instance.onPreparePasted -= OnPreparePasteBricks;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= HandleActiveModelChanged;

        foreach(LDrawPart part in partToWorldVertexListMap.Keys)
        {
            part.onModelModified -= OnLDrawPartModelModified;
            part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
        }

        FlexibleBrickManager.Instance.onActivate -= HandleFlexibleBrickActivated;
    }

}
