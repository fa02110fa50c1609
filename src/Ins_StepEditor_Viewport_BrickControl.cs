/*
 * Handles mouse input in a step-editor 3D viewport: hovering, click and rectangle selection of
 * parts, and starting, committing or cancelling brick drags whose state lives on SelectionManager.
 * NGUI messages (OnHover, OnPress, OnDragStart, OnDrag, OnDragEnd, OnClick) and
 * UICamera.onMouseMove drive the flow. A mouse move sets the pointed part, a press records drag
 * start data, and a drag start either begins a brick drag or enters area selection; a click or a
 * drag end then commits it. Each part's eight bounding corners are cached in world space, with
 * their screen projections and derived outline segments, and model, camera and step events keep
 * these caches current. LateUpdate rebuilds whatever was flagged or queued, retrying failed
 * rebuilds next frame, and then redraws the hover, selection and step outlines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_Viewport_BrickControl : MonoBehaviour {

    /// <summary>
    /// When true, every input handler here (OnClick, OnPress, OnDragStart, OnDrag, OnDragEnd,
    /// OnMouseMove) returns at once.
    /// </summary>
    public bool IgnoreEvent { get; set; }

    private bool m_isOnAreaSelectionMode = false;
    /// <summary>
    /// Setting this also shows or hides the rectangle sprite, so the visible box always matches the
    /// mode; it must not be set before Start has found areaSelectionBox.
    /// </summary>
    private bool IsOnAreaSelectionMode {
        get { return m_isOnAreaSelectionMode; }
        set {
            m_isOnAreaSelectionMode = value;
            areaSelectionBox.gameObject.SetActive(m_isOnAreaSelectionMode);
        }
    }

    /// <summary>
    /// Screen position of the mouse at the last press; drawAreaSelectionBox uses it as the fixed
    /// corner of the rectangle.
    /// </summary>
    private Vector2 dragStartMousePos = new Vector2();

    private UISprite areaSelectionBox;

    private Camera uiCamera;
    private Camera viewportCamera;

    private bool isHover = false;
    /// <summary>
    /// Screen projections of the cached world corners, filled by updatePartToScreenVertexListMap;
    /// its keys are the candidates for rectangle selection.
    /// </summary>
    private Dictionary<LDrawPart, Vector2[]> partToScreenVertexListMap; // partToScreenVertextListMap where PartToVertexListMap[part] is vertex list of 8 points
    /// <summary>
    /// Bounding corners in world space per part; a full rebuild fills it only with parts of the
    /// current step, and the per-part refresh only touches parts already present.
    /// </summary>
    private Dictionary<LDrawPart, Vector3[]> partToWorldVertexListMap; // partToWorldVertextListMap
    /// <summary>
    /// Outline segments derived from the world corners and cached for drawBoundingBox; each path
    /// that changes a part's corners removes its entry so the outline is rebuilt on the next draw.
    /// </summary>
    private Dictionary<LDrawPart, Vector3[,]> partToWorldBoundingLineListMap; // partToWorldBoundingLineListMap

    /// <summary>
    /// Dirty flags read in LateUpdate: the world flag forces a full rebuild of both corner maps,
    /// while the screen flag only reprojects the existing world corners.
    /// </summary>
    private bool mUpdatePartToScreenVertextListMap = true;
    public bool mUpdatePartToWorldVertextListMap = true;
    /// <summary>
    /// Parts whose world corners must be refreshed one by one in the next LateUpdate; filled by
    /// add, transform and modify events.
    /// </summary>
    private HashSet<LDrawPart> updatePartToWorldPartSet = new HashSet<LDrawPart>();

    /// <summary>
    /// Selection captured at press time while Ctrl or Command is held, re-added after each
    /// rectangle update so that area selection adds to earlier picks; null means the rectangle
    /// replaces the selection.
    /// </summary>
    private ICollection<LDrawPart> prevSeletingBricks;

    private BoundBoxes_drawLines boundingBoxDraw;

    private Vector3 mHittedPosForPopUp = Vector3.zero;
    public Vector3 HittedPosForPopUpMenu {
        get { return mHittedPosForPopUp; }
    }

    public bool IsHover {
        get { return isHover; }
    }

    /**
     *  return the last hit position in GameWorld.
     *  if there is no bricks in 3d space, return hit position in a virtual plane. 
     */
    public Vector3 LastHittedPos {
        // Casts from the mouse through the viewport camera against the step editor's world layer
        // only; the shift builds a mask holding just that layer's bit.
        get {
            Vector3 pointPos = Vector3.zero;
            Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer("GameWorldForStepEditor")))) {
                pointPos = hitInfo.point; // intersect with model itself
            }
            else {
                // With nothing hit, the point on the ground plane y = 0 under the mouse is used.
                pointPos = getTargetPosition(viewportCamera); // intersect with virtual plane
            }
            return pointPos;
        }
    }

    /// <summary>
    /// Intersects the ray that starts at lineFrom and runs along direction lineTo with the plane
    /// through pOrigin with normal pn, using t = -dot(pn, lineFrom - pOrigin) / dot(pn, lineTo).
    /// When the ray is near parallel (|dot| &lt; 0.0001) or the hit lies behind lineFrom (t &lt;
    /// 0), it returns the direction vector lineTo itself. Example: from (0,10,-10) along
    /// (0,-0.707,0.707) with pn = (0,-1,0) gives top 0.707, bottom 10, t ≈ 14.14 and the point
    /// (0,0,0).
    /// </summary>
    public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo) {
        Vector3 retVec;
        Vector3 normDirectionVector = lineTo;
        Vector3 p0minusL = lineFrom - pOrigin;
        var normPointVector = pn;
        float top = Vector3.Dot(normPointVector, normDirectionVector);
        float bottom = -Vector3.Dot(normPointVector, p0minusL);
        if (Mathf.Abs(top) < 0.0001f) {
            return lineTo;
        }
        float t = bottom / top;
        if (t < 0) {
            return lineTo;
        }
        retVec = lineFrom + t * normDirectionVector;
        return retVec;
    }

    /// <summary>
    /// For perspective cameras this delegates to lineToPlaneIntersection, using the camera
    /// position, the mouse ray direction and the plane y = 0.
    /// </summary>
    private static Vector3 getTargetPosition(Camera camera) {
        Vector3 hitPos;
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        // Orthographic rays are parallel, so the ray origin is used and only one coordinate
        // changes. When the view is not judged horizontal by Vertex.FastApproximately with 0.1, y
        // is flattened to 0. For a side view looking along ±x or ±z, the origin's y is copied into
        // that axis, negated for the negative axes.
        if (camera.orthographic) {
            hitPos = camera.ScreenPointToRay(Input.mousePosition).origin * 1;
            if (!Vertex.FastApproximately(ray.direction.y, 0, 0.1F)) {
                hitPos.y = 0; // intersect with "Vector3.up" plane
            } else {
                if (Vertex.FastApproximately(ray.direction.x, 1, 0.1F)) {
                    // vector [1, 0, 0]
                    hitPos.x = hitPos.y;
                } else if (Vertex.FastApproximately(ray.direction.x, -1, 0.1F)) {
                    // vector [-1, 0, 0]
                    hitPos.x = -hitPos.y;
                } else if (Vertex.FastApproximately(ray.direction.z, 1, 0.1F)) {
                    // vector [0, 0, 1]
                    hitPos.z = hitPos.y;
                } else if (Vertex.FastApproximately(ray.direction.z, -1, 0.1F)) {
                    // vector [0, 0, -1]
                    hitPos.z = -hitPos.y;
                }
            }
            return hitPos;
        }
        Vector3 pOrigin = Vector3.zero;
        Vector3 lineTo = ray.direction;
        Vector3 lineFrom = camera.transform.position;
        Vector3 pn = Vector3.down;
        return lineToPlaneIntersection(pOrigin, pn, lineFrom, lineTo);
    }

    /// <summary>
    /// NGUI hover callback. Besides recording the flag here and on ViewportsManager, it keeps
    /// OnPrepareClearSelectionForDraggingBrick subscribed only while the pointer is over the
    /// viewport; removing before adding prevents a second subscription when hover is reported
    /// twice.
    /// </summary>
    private void OnHover(bool isHover) {

        ViewportsManager.Instance.IsHoverViewport = isHover;

        this.isHover = isHover;
        if (isHover) {
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
            SelectionManager.Instance.onPrepareClear += OnPrepareClearSelectionForDraggingBrick;
        } else {
            SelectionManager.Instance.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
        }
    }

    /// <summary>
    /// Runs just before the selection is cleared; an active drag is reverted to its starting
    /// transform so the dragged parts are not left half moved.
    /// </summary>
    private void OnPrepareClearSelectionForDraggingBrick() {
        DragCancelBrickAction();
    }

    /// <summary>
    /// NGUI click callback. With no brick drag active it picks or unpicks parts; with a drag active
    /// the click commits the drag through DragEndBrickAction.
    /// </summary>
    private void OnClick() {
        if (IgnoreEvent) {
            return;
        }
        // Only the left mouse button goes on; NGUI reports it as touch ID -1.
        if (UICamera.currentTouchID != -1) {
            return;
        }
        if (!(SelectionManager.Instance.IsOnDraggingBrick)) {
            Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hitInfo;
            if (!(Physics.Raycast(ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer("GameWorldForStepEditor"))))) {
                // Clicking empty space clears the whole selection.
                SelectionManager.Instance.clearSelection();
            } else {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                // The root part is the top-level part, or the topmost part under the edited
                // submodel or assembly. firstHitPartInSubModel is the first part found walking up
                // from the hit collider, used below by color selection; it falls back to the root.
                LDrawPart part = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);
                if (firstHitPartInSubModel == null) {
                    firstHitPartInSubModel = part;
                }

                // Hits on parts that have no drawable element registered in the step editor world
                // are ignored.
                if (!(Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(part))) {
                    return;
                }
                SelectionModeType selectionModeT = Preferences.Instance.BelleMexConfig.SelectionMode;
                // Multi mode toggles single parts. With Ctrl or Command held, a selected part is
                // removed and an unselected one is added. Without a modifier, an unselected part
                // replaces the selection and clicking a selected part changes nothing.
                if (selectionModeT == SelectionModeType.Multi) {
                    if (part.IsSelected) {
                        if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl)) {
                            SelectionManager.Instance.removeFromSelection(part);
                        }
                    } else {
                        if (!(Input.GetKey(KeyCode.LeftCommand)) && !(Input.GetKey(KeyCode.LeftControl))) {
                            SelectionManager.Instance.clearSelection();
                        }
                        SelectionManager.Instance.addToSelection(part);
                    }

                } else {

                    // The other modes select a group of related parts; holding Command or Ctrl
                    // adds the group to the existing selection instead of replacing it.
                    if (!KeyboardShortCutManager.IsCommand && !KeyboardShortCutManager.IsCtrl) {
                        SelectionManager.Instance.clearSelection();
                    }
                    List<LDrawPart> currentModelPrimitives;

                    // The candidate set comes from the assembly being edited, else the submodel
                    // being edited, else the current step's parts.
                    if (AssemblyManager.Instance.EditingPart != null) {
                        currentModelPrimitives = AssemblyManager.Instance.EditingPart.AllSubBricks;
                    }
                    else if (SubModelEditingManager.Instance.EditingPart != null) {
                        currentModelPrimitives = SubModelEditingManager.Instance.AllSubBricks;
                    }
                    else {
                        currentModelPrimitives = Ins_StepEditor.Current.CurrentStep.SubParts;
                    }
                    // Every hidden candidate is unhidden before the group is selected, so the
                    // group can include parts that were hidden.
                    foreach (LDrawPart tmpPart in currentModelPrimitives) {
                        if (tmpPart.IsHided) {
                            tmpPart.IsHided = false;
                        }
                    }
                    switch (Preferences.Instance.BelleMexConfig.SelectionMode) {
                        case SelectionModeType.Color: {
                            // Color mode matches the color of the part actually hit rather than
                            // its root, and skips parts whose model is a user-level submodel.
                            foreach (LDrawPart subPart in currentModelPrimitives) {
                                if ((subPart.ColorCode == firstHitPartInSubModel.ColorCode) && (!subPart.Model.IsUserLevelSubModel)) {
                                    SelectionManager.Instance.addToSelection(subPart);
                                }
                            }
                            break;
                        }
                        case SelectionModeType.ColorNType: {
                            // Color and type mode needs the root part's color and either the same
                            // model or, for two flexible bricks, the same name. A name is the
                            // model's original filename, or the part name when that is empty.
                            foreach (LDrawPart subPart in currentModelPrimitives) {
                                if ((subPart.ColorCode == part.ColorCode) && (!subPart.Model.IsUserLevelSubModel)) {
                                    if (subPart.Model == part.Model) {
                                        SelectionManager.Instance.addToSelection(subPart);
                                    } else if ((part.Model.IsFlexibleBrick) && (subPart.Model.IsFlexibleBrick)) {
                                        string partName1 = String.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename;
                                        string partName2 = String.IsNullOrEmpty(subPart.Model.OriginalFilename) ? subPart.PartName : subPart.Model.OriginalFilename;

                                        if (partName1.Equals(partName2)) {
                                            SelectionManager.Instance.addToSelection(subPart);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        case SelectionModeType.Connected: {
                            // Connectivity is rebuilt from the candidate set on every click before
                            // the parts connected to the hit root part are collected.
                            ConnectivityTool tool = ConnectivityTool.Instance;
                            tool.RebuildAll(currentModelPrimitives);
                            SelectionManager.Instance.addToSelection(tool.getConnectedParts(part));
                            break;
                        }
                        case SelectionModeType.Type: {
                            // Type mode uses the same model and flexible-brick name test as color
                            // and type mode, with no color condition and no user-level submodel
                            // exclusion.
                            foreach (LDrawPart subPart in currentModelPrimitives) {
                                if (subPart.Model == part.Model) {
                                    SelectionManager.Instance.addToSelection(subPart);
                                } else if ((part.Model.IsFlexibleBrick) && (subPart.Model.IsFlexibleBrick)) {
                                    string partName1 = String.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename;
                                    string partName2 = String.IsNullOrEmpty(subPart.Model.OriginalFilename) ? subPart.PartName : subPart.Model.OriginalFilename;

                                    if (partName1.Equals(partName2)) {
                                        SelectionManager.Instance.addToSelection(subPart);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
        } else {
            DragEndBrickAction();
        }
    }

    /// <summary>
    /// NGUI press callback. It stops early when Shift or Space is held, when the pointer is outside
    /// the viewport, for a non-left button, or when the rotation tool or action palette consumes
    /// the press, checked in that order.
    /// </summary>
    private void OnPress(bool isDown) {
        if (IgnoreEvent) {
            return;
        }
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.Space)) {
            return;
        }
        if (!isHover) {
            return;
        }
        if (UICamera.currentTouchID != -1) {
            return;
        }

        if (RotationTool.OnPress_Static(isDown)) {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnPress(isDown)) {
            return;
        }

        // Releasing the button resets the drag state unless a drag is in progress. A drag in
        // progress is committed by OnClick or OnDragEnd.
        if (!isDown) {
            if (!(SelectionManager.Instance.IsOnDraggingBrick)) {
                SelectionManager.Instance.DraggingBrick = null;
                SelectionManager.Instance.StartBrickPosInWorld = Vector3.zero;
                SelectionManager.Instance.StartHitPosInWorld = Vector3.zero;
            }
        } else {
            // A press over a part makes the hit part the drag candidate. The hit point and the
            // part's position, mapped to world space through the edited submodel's parent
            // transform, are saved on SelectionManager as the drag's starting reference.
            if (SelectionManager.Instance.PointingBrick != null) {
                Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer("GameWorldForStepEditor")))) {
                    LDrawPart firstHitPartInSubModel;
                    int firstHitPartColor;

                    LDrawPart part = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);

                    SelectionManager.Instance.DraggingBrick = part;
                    SelectionManager.Instance.StartHitPosInWorld = hitInfo.point;
                    SelectionManager.Instance.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);
                }
            }
            // Stored on every press so that a later drag draws its rectangle from here.
            dragStartMousePos.x = Input.mousePosition.x;
            dragStartMousePos.y = Input.mousePosition.y;
            // Pressing empty space in normal tool mode prepares an area selection: with Ctrl or
            // Command the current selection is kept in prevSeletingBricks, otherwise the selection
            // is cleared first.
            if ((SelectionManager.Instance.PointingBrick == null) && (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Normal)) {
                SelectionManager.Instance.DraggingBrick = null;

                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl)) {
                    prevSeletingBricks = SelectionManager.Instance.SelectingList.ToArray();
                } else {
                    prevSeletingBricks = null;
                    SelectionManager.Instance.clearSelection();
                }
            }
        }
    }

    /// <summary>
    /// NGUI drag-start callback; it chooses between moving bricks and rectangle selection according
    /// to whether OnPress recorded a DraggingBrick.
    /// </summary>
    private void OnDragStart() {
        if (IgnoreEvent) {
            return;
        }
        if (!isHover) {
            return;
        }
        if (UICamera.currentTouchID != -1) {
            return;
        }
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            return;
        }
        if (SelectionManager.Instance.DraggingBrick != null) {
            // Dragging an unselected part first selects it, replacing the selection unless Command
            // or Ctrl is held; dragging an already selected part moves the whole selection.
            if (!(SelectionManager.Instance.isAlreadySelecting(SelectionManager.Instance.DraggingBrick))) {

                if (!(Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsCtrl)) {
                    SelectionManager.Instance.clearSelection();
                }

                SelectionManager.Instance.addToSelection(SelectionManager.Instance.DraggingBrick);
            }
            // Initial transforms are captured before the drag flag is set, so that
            // DragCancelBrickAction can restore them.
            SelectionManager.Instance.updateInitialTransform();
            SelectionManager.Instance.IsOnDraggingBrick = true;
        } else {
            SelectionManager.Instance.IsOnDraggingBrick = false;
            IsOnAreaSelectionMode = true;
        }
    }


    /// <summary>
    /// Walks up from a hit collider's transform towards the scene object named
    /// GameWorldForStepEditor. It returns the part on the last transform below that object, or
    /// stops early at the child of the part being edited in a submodel or assembly. Along the way
    /// it records the first part found and the first color code other than 16. It returns null when
    /// reading the part from an ancestor throws.
    /// </summary>
    private static LDrawPart FindRootPart(Transform tempTransform, out LDrawPart firstHitPartInSubModel, out int firstHitPartColor) {
        LDrawPart newPart;

        firstHitPartInSubModel = null;
        // 16 marks that no color has been found yet; the first ancestor with another code replaces
        // it.
        firstHitPartColor = 16;

        if (tempTransform.GetComponent<Ins_DrawableElement>() != null) {
            firstHitPartInSubModel = tempTransform.GetComponent<Ins_DrawableElement>().LDrawPart;
        }

        while (!(tempTransform.parent.name.Equals("GameWorldForStepEditor"))) {
            try {
                newPart = tempTransform.parent.GetComponent<Ins_DrawableElement>().LDrawPart;
            } catch {
                return null;
            }

            if (firstHitPartInSubModel == null) {
                firstHitPartInSubModel = newPart;
            }

            if ((firstHitPartColor == 16) && (newPart.ColorCode != 16)) {
                firstHitPartColor = newPart.ColorCode;
            }

            // Stopping here leaves tempTransform on the child of the edited part, so picks inside
            // an edited submodel or assembly resolve to its direct sub-parts rather than to the
            // edited part itself.
            if ((SubModelEditingManager.Instance.EditingPart == newPart) || (AssemblyManager.Instance.EditingPart == newPart)) {
                break;
            }

            tempTransform = tempTransform.parent;
        }

        if (tempTransform != null) {
            newPart = tempTransform.GetComponent<Ins_DrawableElement>().LDrawPart;
        } else {
            return null;
        }

        return newPart;
    }

    /// <summary>
    /// NGUI drag callback. After the rotation tool and the action palette have had their chance to
    /// consume the drag, only rectangle selection is updated here.
    /// </summary>
    private void OnDrag(Vector2 delta) {
        if (IgnoreEvent) {
            return;
        }
        if (!isHover) {
            return;
        }
        if (UICamera.currentTouchID != -1) {
            return;
        }

        if (RotationTool.OnDrag_Static(delta)) {
            return;
        }

        if (ActionPalette.IsInstantiated && ActionPalette.Instace.OnDrag(delta)) {
            return;
        }

        if (!(SelectionManager.Instance.IsOnDraggingBrick)) {
            inDragAction();
        }
    }

    /// <summary>
    /// Moves the dragged selection back to the dragged part's recorded initial transform, or to the
    /// identity matrix if none was recorded, passing false as the last argument, and then ends the
    /// drag.
    /// </summary>
    private void DragCancelBrickAction() {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            Dictionary<LDrawPart, Matrix4x4> initialTransformMap = SelectionManager.Instance.InitialTransformMap;
            if (SelectionManager.Instance.DraggingBrick != null) {
                Matrix4x4 transform;
                if (!(initialTransformMap.TryGetValue(SelectionManager.Instance.DraggingBrick, out transform))) {
                    transform = Matrix4x4.identity;
                }
                BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, transform, false);
            }
            SelectionManager.Instance.IsOnDraggingBrick = false;
        }
    }

    /// <summary>
    /// Commits a brick drag. With collision checking enabled and not bypassed, it returns while any
    /// selected part's drawable element is in the Collision state, leaving the drag active.
    /// Otherwise it applies the dragged part's current transform through BelleMexWrapper, refreshes
    /// the initial transforms, clears the dragged part and plays the snap effect. Holding Left Alt
    /// clones afterwards, even when no drag was active.
    /// </summary>
    public void DragEndBrickAction(bool ignoreCollisionCheck = false) {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            if ((!ignoreCollisionCheck) && (Preferences.Instance.BelleMexConfig.UseCollisionCheck)) {
                foreach (LDrawPart bt in SelectionManager.Instance.SelectingList) {
                    // Each selected part needs an entry in the drawable element dictionary,
                    // because the indexer is used here.
                    if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic[bt].State == DrawableElement.DrawableElementStateT.Collision) {
                        return;
                    }
                }
            }
            // Pasted drags pass false as the last argument to translateSelectingBricks; other
            // drags pass true.
            bool forceUseCollisionCheck = SelectionManager.Instance.IsOnDraggingBrickByPaste;
            SelectionManager.Instance.IsOnDraggingBrick = false;
            BelleMexWrapper.Instance.translateSelectingBricks(SelectionManager.Instance.DraggingBrick, SelectionManager.Instance.DraggingBrick.TransformMatrix, !forceUseCollisionCheck);
            SelectionManager.Instance.updateInitialTransform();
            SelectionManager.Instance.DraggingBrick = null;
            SnapInEffect.Start();
        }
        if (Input.GetKey(KeyCode.LeftAlt)) {
            ToolBar_Clone.Current.PerformClone();
        }

    }

    /// <summary>
    /// Called from drag and mouse-move handling. Nothing happens while a brick drag is active.
    /// Modifier keys, the paint bucket tool and the eyedropper tool hide the rectangle; otherwise
    /// the rectangle and the selection follow the mouse.
    /// </summary>
    public void inDragAction() {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
        } else if ((Input.GetKey(KeyCode.LeftShift)) || (Input.GetKey(KeyCode.Space)) || (Input.GetKey(KeyCode.LeftControl)) ||
                   (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.PaintBucket) || (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.EyeDropper)) {
            IsOnAreaSelectionMode = false;
        } else {
            drawAreaSelectionBox();
        }
    }

    /// <summary>
    /// NGUI drag-end callback. An area drag that finishes in Clone, Hide or Hinge tool mode applies
    /// that tool to what the rectangle selected.
    /// </summary>
    private void OnDragEnd() {
        if (IgnoreEvent) {
            return;
        }
        if (IsOnAreaSelectionMode) {
            ToolModeT currentToolMode = Preferences.Instance.BelleMexConfig.ToolMode;
            switch (currentToolMode) {
                case ToolModeT.Clone: {
                        ToolBar_Clone.Current.PerformClone();
                        break;
                    }
                case ToolModeT.Hide: {
                        ToolBar_Hide.Current.PerformHide();
                        break;
                    }
                case ToolModeT.Hinge: {
                        ToolBar_Hinge.Current.PerformHinge();
                        break;
                    }
            }

        }
        // Both flags are reset on every drag end, whether the drag was an area selection or a
        // brick drag.
        IsOnAreaSelectionMode = false;
        SelectionManager.Instance.IsOnDraggingBrick = false;
    }

    /// <summary>
    /// Mouse-move callback that keeps SelectionManager.PointingBrick on the part under the mouse,
    /// which OnPress and drawBoundingBox read. In eyedropper mode it also previews the hovered
    /// part's color, falling back to the current color over empty space.
    /// </summary>
    private void OnMouseMove(Vector2 delta) {
        if (IgnoreEvent) {
            return;
        }
        if (!isHover) {
            return;
        }
        if (UICamera.currentTouchID != -1) {
            return;
        }

        if (RotationTool.OnMouseMove_Static()) {
            return;
        }

        // During a brick drag the rotation tool instances are removed and hover picking is
        // skipped; inDragAction takes no action in this state.
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            if (RotationTool.isInstantiated())
                RotationTool.DestroyInstances();


            inDragAction();
            return;
        }

        if (!isHover) {
            return;
        }
        Ray ray = viewportCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hitInfo;


        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.EyeDropper) {
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer("GameWorldForStepEditor")))) {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                LDrawPart part = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);
                SelectionManager.Instance.PointingBrick = part;
            } else {
                SelectionManager.Instance.PointingBrick = null;
            }
        } else {
            // EyeDropper tool 
            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, (1 << LayerMask.NameToLayer("GameWorldForStepEditor")))) {
                LDrawPart firstHitPartInSubModel;
                int firstHitPartColor;
                LDrawPart part = FindRootPart(hitInfo.collider.transform, out firstHitPartInSubModel, out firstHitPartColor);
                ColorPalette.current.setIndicatorColor(part.ColorCode);
                SelectionManager.Instance.PointingBrick = part;
            } else {
                ColorPalette.current.setIndicatorColor(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
                SelectionManager.Instance.PointingBrick = null;
            }
        }
    }

    /// <summary>
    /// Redraws all outlines each frame in three passes. The hovered part is drawn in light cyan
    /// except during a drag. Every part of the current step is drawn in red when ghost mode is off.
    /// Each selected part is drawn in cyan. Hover and selection outlines reuse cached segments and
    /// are skipped for parts with no cached world corners, while the red pass computes bounds fresh
    /// with the parent transform applied.
    /// </summary>
    private void drawBoundingBox() {
        boundingBoxDraw.ClearLines();
        LDrawPart pointingPart = SelectionManager.Instance.PointingBrick;
        Vector3[] pointingPartBoundVertices;
        Vector3[,] pointingPartLines;

        if ((!SelectionManager.Instance.IsOnDraggingBrick) && (pointingPart != null)) {
            if (partToWorldVertexListMap.TryGetValue(pointingPart, out pointingPartBoundVertices)) {
                if (!(partToWorldBoundingLineListMap.TryGetValue(pointingPart, out pointingPartLines))) {
                    pointingPartLines = boundingBoxDraw.getOutlinesForVertices(pointingPartBoundVertices);
                    partToWorldBoundingLineListMap.Add(pointingPart, pointingPartLines);
                }
                boundingBoxDraw.addOutlinesForVertices(pointingPartLines, ColorLibrary.Instance.LightCyan);
            }
        }

        if ((InstructionModeUIManager.Current != null) && (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)) {
            LDrawStep currentStep = Ins_StepEditor.Current.CurrentStep;

            foreach (LDrawPrimitive primitive in currentStep.SubPrimitives) {
                if (!(primitive is LDrawPart))
                    continue;

                LDrawPart part = primitive as LDrawPart;

                Matrix4x4 matrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * part.TransformMatrix;

                pointingPartBoundVertices = part.getBoundsVertices(matrix);
                boundingBoxDraw.addOutlinesForVertices(pointingPartBoundVertices, Color.red);
            }
        }

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList) {
            if (partToWorldVertexListMap.TryGetValue(part, out pointingPartBoundVertices)) {
                if (!(partToWorldBoundingLineListMap.TryGetValue(part, out pointingPartLines))) {
                    pointingPartLines = boundingBoxDraw.getOutlinesForVertices(pointingPartBoundVertices);
                    partToWorldBoundingLineListMap.Add(part, pointingPartLines);
                }
                boundingBoxDraw.addOutlinesForVertices(pointingPartLines, ColorLibrary.Instance.Cyan);
            }
        }

    }

    /// <summary>
    /// Sizes the on-screen rectangle between the press point and the mouse and reselects parts
    /// against it. Example: a press at (100, 300) with the mouse at (250, 200) gives left 100,
    /// right 250, bottom 200 and top 300, an area 150 by 100 pixels. The sprite is placed at the
    /// top-left corner in UI world space, and its size is divided by the UI root scale to get
    /// widget units.
    /// </summary>
    private void drawAreaSelectionBox() {
        Vector2 dragFinishMousePos = Input.mousePosition;
        float leftMostX = Math.Min(dragStartMousePos.x, dragFinishMousePos.x);
        float topMostY = Math.Max(dragStartMousePos.y, dragFinishMousePos.y);
        float rightMostX = Math.Max(dragStartMousePos.x, dragFinishMousePos.x);
        float bottomMostY = Math.Min(dragStartMousePos.y, dragFinishMousePos.y);

        Vector3 box_pos = uiCamera.ScreenToWorldPoint(new Vector2(leftMostX, topMostY));
        Vector3 box_pos2 = uiCamera.ScreenToWorldPoint(new Vector2(rightMostX, bottomMostY));

        Vector3 uiScale = (UIRoot.list[0]).transform.localScale;
        float box_width = (box_pos2.x - box_pos.x) / uiScale.x;
        float box_height = (box_pos.y - box_pos2.y) / uiScale.y;

        areaSelectionBox.transform.position = box_pos;
        areaSelectionBox.width = (int)box_width;
        areaSelectionBox.height = (int)box_height;

        Rect areaSelectionRect = new Rect();
        areaSelectionRect.xMin = leftMostX;
        areaSelectionRect.yMin = bottomMostY;
        areaSelectionRect.xMax = rightMostX;
        areaSelectionRect.yMax = topMostY;

        Edge2d[] areaSelectionEdge = new Edge2d[4];
        areaSelectionEdge[0] = new Edge2d(new Vector2(leftMostX, bottomMostY), new Vector2(leftMostX, topMostY));
        areaSelectionEdge[1] = new Edge2d(new Vector2(leftMostX, topMostY), new Vector2(rightMostX, topMostY));
        areaSelectionEdge[2] = new Edge2d(new Vector2(rightMostX, topMostY), new Vector2(rightMostX, bottomMostY));
        areaSelectionEdge[3] = new Edge2d(new Vector2(rightMostX, bottomMostY), new Vector2(leftMostX, bottomMostY));

        bool isSelected = false;

        // A part is selected when any projected corner lies inside the rectangle or, for an
        // eight-corner box, when any of its twelve projected edges crosses one of the rectangle's
        // four edges. Every candidate is added or removed on each call, so shrinking the rectangle
        // deselects parts again.
        foreach (LDrawPart part in partToScreenVertexListMap.Keys) {
            isSelected = false;

            Vector2[] partVertices = partToScreenVertexListMap[part];

            foreach (Vector2 pos in partVertices) {
                if (areaSelectionRect.Contains(pos)) {
                    isSelected = true;
                    break;
                }
            }

            // Edges 0-3 close the ring of corners 0-3, edges 4-7 the ring of corners 4-7, and
            // edges 8-11 join corner i to corner i+4; this assumes the bounds list two opposite
            // faces in matching order.
            if ((!isSelected) && (partVertices.Length == 8)) {
                Edge2d[] partEdge = new Edge2d[12];
                for (int i = 0; i < 4; i++) {
                    if (i == 3) {
                        partEdge[i] = new Edge2d(partVertices[3], partVertices[0]);
                    } else {
                        partEdge[i] = new Edge2d(partVertices[i], partVertices[1 + i]);
                    }
                }
                for (int i = 0; i < 4; i++) {
                    if (i == 3) {
                        partEdge[4 + i] = new Edge2d(partVertices[7], partVertices[4]);
                    } else {
                        partEdge[4 + i] = new Edge2d(partVertices[4 + i], partVertices[5 + i]);
                    }
                }
                for (int i = 0; i < 4; i++) {
                    partEdge[8 + i] = new Edge2d(partVertices[i], partVertices[4 + i]);
                }

                foreach (Edge2d areaEdge in areaSelectionEdge) {
                    foreach (Edge2d partedge in partEdge) {
                        if (Edge2d.isIntersecting(areaEdge, partedge)) {
                            isSelected = true;
                            break;
                        }
                    }
                    if (isSelected)
                        break;
                }
            }

            if (isSelected) {
                SelectionManager.Instance.addToSelection(part);
            } else {
                SelectionManager.Instance.removeFromSelection(part);
            }
        }

        // Releasing Ctrl or Command mid-drag drops the saved selection for the rest of this drag,
        // making the selection replacing from then on.
        if (!Input.GetKey(KeyCode.LeftCommand) && !Input.GetKey(KeyCode.LeftControl)) {
            prevSeletingBricks = null;
        }

        if (prevSeletingBricks != null) {
            SelectionManager.Instance.addToSelection(prevSeletingBricks);
        }

    }


    /// <summary>
    /// Refreshes one part's cached corners, handling only parts already cached. The old corners and
    /// outline are dropped, and the bounds are mapped through the edited submodel's parent
    /// transform and reprojected. A part whose bounds come back null stays out of the world map.
    /// </summary>
    private void updatePartToWorldVertexListMap(LDrawPart part) {
        if (!partToWorldVertexListMap.ContainsKey(part)) {
            return;
        }
        partToWorldVertexListMap.Remove(part);
        partToWorldBoundingLineListMap.Remove(part);

        Vector3[] partworldvertex = part.getBoundsVertices();
        if (partworldvertex == null) {
            return;
        }
        Matrix4x4 matrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        Vector3[] v_temp = new Vector3[partworldvertex.Length];
        for (int i = 0; i < partworldvertex.Length; ++i) {
            v_temp[i] = matrix.MultiplyPoint3x4(partworldvertex[i]);
        }

        partToWorldVertexListMap[part] = v_temp;
        updatePartToScreenVertexListMap(part);
    }

    /// <summary>
    /// Rebuilds the world map from the active model's parts that belong to the current step,
    /// storing bounds as returned, without the parent transform used in the single-part refresh. It
    /// returns false while a model is opening or loading, when no file is loaded, when the model is
    /// not fully loaded, or when any part has no bounds yet; LateUpdate then retries next frame.
    /// </summary>
    private bool updatePartToWorldVertexListMap() {
        if (Ins_GameWorldForStepEditor.Current.IsOnOpenOrLoadingModel) {
            return false;
        }
        partToWorldVertexListMap.Clear();
        partToWorldBoundingLineListMap.Clear();

        if (BelleMex.Instance.LoadedFile == null)
            return false;

        if (!BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded) {
            return false;
        }
        bool isCompleted = true;

        Vector3[] vertex;

        List<LDrawPart> parts = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList;

        foreach (LDrawPart part in parts) {
            if (part.ParentStep != Ins_StepEditor.Current.CurrentStep)
                continue;

            vertex = part.getBoundsVertices();
            if (vertex != null) {
                partToWorldVertexListMap[part] = vertex;
            } else {
                isCompleted = false;
            }
        }

        return isCompleted;
    }

    /// <summary>
    /// Reprojects one part's eight world corners into its screen array, creating the array on first
    /// use; the part must already have a world entry with at least eight corners.
    /// </summary>
    private void updatePartToScreenVertexListMap(LDrawPart part) {
        Vector2[] partscreenvertex;
        if (!(partToScreenVertexListMap.TryGetValue(part, out partscreenvertex))) {
            partscreenvertex = new Vector2[8];
            partToScreenVertexListMap[part] = partscreenvertex;
        }
        Vector2 tempVector;
        Vector3[] partworldvertex = partToWorldVertexListMap[part];
        for (int i = 0; i < 8; i++) {
            tempVector = viewportCamera.WorldToScreenPoint(partworldvertex[i]);
            partscreenvertex[i] = new Vector2(tempVector.x, tempVector.y);
        }
    }

    /// <summary>
    /// Rebuilds all screen projections from the world map. If a part's drawable element is
    /// destroyed and was not created this frame, with a createdFrame of -1 excluded, it returns
    /// false at once and leaves the map only partly filled, and LateUpdate retries.
    /// </summary>
    private bool updatePartToScreenVertexListMap() {
        partToScreenVertexListMap.Clear();

        if (BelleMex.Instance.LoadedFile == null)
            return false;

        if (!BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded) {
            return false;
        }

        foreach (LDrawPart part in partToWorldVertexListMap.Keys) {
            Ins_DrawableElement element;
            if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out element)) {
                if ((element.createdFrame != Time.frameCount) && (element.createdFrame != -1) && (element.IsDestroyed)) {
                    return false;
                }
            }

            Vector2[] partscreenvertex = new Vector2[8];
            partToScreenVertexListMap[part] = partscreenvertex;

            Vector2 tempVector;

            Vector3[] partworldvertex = partToWorldVertexListMap[part];

            for (int i = 0; i < 8; i++) {
                tempVector = viewportCamera.WorldToScreenPoint(partworldvertex[i]);
                partscreenvertex[i] = new Vector2(tempVector.x, tempVector.y);
            }
        }

        return true;
    }

    private void OnUpdatePartToWorldVertextListMap() {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Camera and viewport changes only need reprojection, so only the screen flag is set; the
    /// viewport manager is notified as well.
    /// </summary>
    private void OnUpdatePartToScreenVertextListMap() {
        ViewportsManager.Instance.NotifyViewportChanged();
        mUpdatePartToScreenVertextListMap = true;
    }

    /// <summary>
    /// Accepts parts of the active model or of the submodel being edited. Raw bounds are stored
    /// first because the per-part refresh skips parts missing from the world map; queuing the part
    /// then lets LateUpdate replace them with transformed corners.
    /// </summary>
    private void OnAddPart(LDrawPart part) {
        if ((part.ParentStep.ParentModel == BelleMex.Instance.LoadedFile.ActiveModel) ||
            (SubModelEditingManager.Instance.IsEditingPart) && (part.ParentStep.ParentModel == SubModelEditingManager.Instance.EditingPart.Model)) {
            if (!(partToWorldVertexListMap.ContainsKey(part))) {
                partToWorldVertexListMap[part] = part.getBoundsVertices();
            }
            if (!(updatePartToWorldPartSet.Contains(part))) {
                updatePartToWorldPartSet.Add(part);
            }
            partToWorldBoundingLineListMap.Remove(part);
        }
    }

    /// <summary>
    /// Transformed or modified parts that have a drawable element are queued for refresh. A part in
    /// the edited submodel's hierarchy list instead causes the parent combined transform to be
    /// recomputed and all of that submodel's parts to be queued, since their world corners depend
    /// on it.
    /// </summary>
    private void OnTranslatePart(LDrawPrimitive primitive) {
        if (primitive is LDrawPart) {
            if (primitive.ParentStep == null)
                return;
            if (Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(primitive as LDrawPart)) {
                updatePartToWorldPartSet.Add(primitive as LDrawPart);
            }
            else if (SubModelEditingManager.Instance.IsEditingPart && (SubModelEditingManager.Instance.EditingPartHList.Contains(primitive as LDrawPart))) { 
                SubModelEditingManager.Instance.updateParentCombinedTransfom();
                foreach (LDrawPart tmpPart in SubModelEditingManager.Instance.EditingPart.Model.SubLDrawPartsList) {
                    updatePartToWorldPartSet.Add(tmpPart);
                }
            }
        }
    }

    private void OnLDrawPartModelModified(LDrawPart part) {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Ends a brick drag when the dragged part is removed and drops the part from all three caches.
    /// </summary>
    private void OnRemovePart(LDrawStep step, LDrawPart part) {
        if ((part == SelectionManager.Instance.DraggingBrick) && (SelectionManager.Instance.IsOnDraggingBrick)) {
            SelectionManager.Instance.IsOnDraggingBrick = false;
        }
        partToWorldVertexListMap.Remove(part);
        partToScreenVertexListMap.Remove(part);
        partToWorldBoundingLineListMap.Remove(part);
    }

    /// <summary>
    /// Before a paste over this viewport, a running brick drag is committed so that the paste does
    /// not interrupt it.
    /// </summary>
    private void OnPreparePasteBricks() {
        if (!isHover) {
            return;
        }
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            DragEndBrickAction();
        }
    }

    /// <summary>
    /// After a paste over this viewport, the current selection is picked up as a drag. The first
    /// selected part becomes the dragged part, both start positions take its position, the pointing
    /// position is the point under the mouse, and the drag is marked as a paste.
    /// </summary>
    private void OnPasteBricks() {
        if (isHover) {
            if (SelectionManager.Instance.SelectingCount != 0) {
                SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[0];
                SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                SelectionManager.Instance.IsOnDraggingBrick = true;
                SelectionManager.Instance.PointingPosInWorld = LastHittedPos;
                SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
            }
        }
    }

    private void OnCompleteOpenModel() {
        mUpdatePartToWorldVertextListMap = true;
    }

    /// <summary>
    /// Hooks this control to the mouse, game world, model, viewport camera, orbit camera, submodel,
    /// paste and step-change events that feed the caches and the drag state.
    /// </summary>
    private void initEventHandler() {
        UICamera.onMouseMove += OnMouseMove;

        Ins_GameWorldForStepEditor.Current.onAddedPart += OnAddPart;
        Ins_GameWorldForStepEditor.Current.onRemovedPart += OnRemovePart;

        BelleMex.Instance.onCompleteOpenModel += OnCompleteOpenModel;
        BelleMex.Instance.onTransformPrimitive += OnTranslatePart;
        BelleMex.Instance.onModifiedPart += OnTranslatePart;

        viewportCamera.GetComponent<UIViewport>().onViewportUpdated += OnUpdatePartToScreenVertextListMap;

        // for update when pan, zoom camera  
        GetComponentInChildren<OrbitControl>().onChangeZoom += OnUpdatePartToScreenVertextListMap;
        GetComponentInChildren<OrbitControl>().onChangePosition += OnUpdatePartToScreenVertextListMap;
        GetComponentInChildren<OrbitControl>().onSetTransform += OnUpdatePartToScreenVertextListMap;

        // for update when editing submodel
        SubModelEditingManager.Instance.onPostEditingSubModelChanged += OnUpdatePartToWorldVertextListMap;

        // for update when pasting
        CopyNPasteManager.Instance.onPasted += OnPasteBricks;
        CopyNPasteManager.Instance.onPreparePasted += OnPreparePasteBricks;

        // A step change reuses OnCompleteOpenModel to force a full rebuild, because the world map
        // holds only the current step's parts.
        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, OnCompleteOpenModel);
    }

    /// <summary>
    /// Runs every frame after the updates. A flagged full rebuild also reprojects, a flagged or
    /// failed reprojection runs again, queued parts are refreshed one by one, and the outlines are
    /// redrawn. Each failed rebuild sets its flag again so the next frame retries it.
    /// </summary>
    private void LateUpdate() {
        if (mUpdatePartToWorldVertextListMap) {
            mUpdatePartToWorldVertextListMap = false;
            if (!updatePartToWorldVertexListMap()) {
                mUpdatePartToWorldVertextListMap = true;
            }
            mUpdatePartToScreenVertextListMap = false;
            if (!updatePartToScreenVertexListMap()) {
                mUpdatePartToScreenVertextListMap = true;
            }
        }
        if (mUpdatePartToScreenVertextListMap) {
            mUpdatePartToScreenVertextListMap = false;
            if (!updatePartToScreenVertexListMap()) {
                mUpdatePartToScreenVertextListMap = true;
            }
        }

        // The queue is copied and cleared first, so the set is not changed while it is enumerated
        // and anything added meanwhile is handled next frame.
        HashSet<LDrawPart> updateTarget = new HashSet<LDrawPart>(updatePartToWorldPartSet);

        updatePartToWorldPartSet.Clear();

        foreach (LDrawPart part in updateTarget) {
            updatePartToWorldVertexListMap(part);
        }

        drawBoundingBox();
    }

    /// <summary>
    /// The caches are created here, before the handlers that fill them are registered. The viewport
    /// camera and the rectangle sprite are found as children named ViewportCamera and
    /// AreaSelectionBox, and the UI camera is the first NGUI camera. A depth of -1 sets the
    /// rectangle's draw order.
    /// </summary>
    private void Start() {
        partToScreenVertexListMap = new Dictionary<LDrawPart, Vector2[]>();
        partToWorldVertexListMap = new Dictionary<LDrawPart, Vector3[]>();
        partToWorldBoundingLineListMap = new Dictionary<LDrawPart, Vector3[,]>();
        uiCamera = (UICamera.list[0]).GetComponent<Camera>();
        viewportCamera = transform.Find("ViewportCamera").GetComponent<Camera>();
        boundingBoxDraw = GetComponentInChildren<BoundBoxes_drawLines>();
        areaSelectionBox = transform.Find("AreaSelectionBox").GetComponent<UISprite>();
        areaSelectionBox.GetComponent<UISprite>().depth = -1;
        initEventHandler();
    }

    /// <summary>
    /// Removes the handlers registered on the UICamera, game world, BelleMex, copy-and-paste,
    /// submodel and step-change sources.
    /// </summary>
    private void OnDestroy() {
        UICamera.onMouseMove -= OnMouseMove;
        Ins_GameWorldForStepEditor.Current.onAddedPart -= OnAddPart;
        Ins_GameWorldForStepEditor.Current.onRemovedPart -= OnRemovePart;
        BelleMex.Instance.onCompleteOpenModel -= OnCompleteOpenModel;
        BelleMex.Instance.onModifiedPart -= OnTranslatePart;
        BelleMex.Instance.onTransformPrimitive -= OnTranslatePart;
        CopyNPasteManager.Instance.onPasted -= OnPasteBricks;
        CopyNPasteManager.Instance.onPreparePasted -= OnPreparePasteBricks;
        
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= OnUpdatePartToWorldVertextListMap;

        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, OnCompleteOpenModel);
    }


}
