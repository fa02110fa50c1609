/*
 * Turns a palette item into a drag-and-drop source for inserting bricks. A click (StartMove) or a
 * drag (StartDragging) clones the item into an overlay copy that takes over the touch. The copy
 * follows the pointer through OnDragDropMove. While the pointer is over the viewport,
 * instantiatePartGO creates a real part and keeps it selected; leaving the viewport removes that
 * part again. HandlePlaceBrick or OnDragEnd commit the part, while handleCancel removes it, and
 * StopDragging ends the drag. The static draggingDragDropBrick holds the one copy that is
 * currently active, and instance state is copied onto the clone by hand.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Simplified drag & drop functionality.
/// </summary>

public class DragDropBrick : MonoBehaviour
{
    /// <summary>
    /// Null makes OnClick, OnDragStart, OnDrag and OnDragEnd ignore input. StartMove and
    /// StartDragging copy it onto the clone through the BucketItem property.
    /// </summary>
    private BucketItem bucketItem;
    public BucketItem BucketItem
    {
        get { return bucketItem; }
        set { bucketItem = value; }
    }

    /// <summary>
    /// Scene object of the part created while over the viewport, looked up from GameWorld after
    /// addBrick. It is null before creation, after leaving the viewport and after StopDragging.
    /// </summary>
    private GameObject partGO;

    /// <summary>
    /// Can stay set while partGO is null if the lookup in instantiatePartGO failed. The next call
    /// then reuses it instead of creating another part.
    /// </summary>
    private LDrawPart part;

    [NonSerialized]
    protected Transform mParent;
    [NonSerialized]
    protected Collider mCollider;
    [NonSerialized]
    protected Collider2D mCollider2D;
    [NonSerialized]
    protected UIRoot mRoot;
    [NonSerialized]
    protected bool mPressed = false;
    [NonSerialized]
    protected bool mDragging = false;
    [NonSerialized]
    protected UICamera.MouseOrTouch mTouch;
    /// <summary>
    /// At most one copy is active at a time. StartMove and StartDragging set it to the new copy.
    /// StopDragging clears it on cancel, or when repeat insertion is off.
    /// </summary>
    static public DragDropBrick draggingDragDropBrick = null;

    /// <summary>
    /// Cache the colliders.
    /// </summary>
    protected virtual void Awake()
    {
        // One of these is disabled by OnDragDropStart, with the 3D collider taking priority.
        mCollider = gameObject.GetComponent<Collider>();
        mCollider2D = gameObject.GetComponent<Collider2D>();
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
        // Disabling mid-drag ends the drag as a cancel, which destroys this object.
        if (mDragging)
        {
            StopDragging(UICamera.hoveredObject, true);
        }
    }

    /// <summary>
    /// OnDragDropStart installs this as the keyboard handler. Backspace, Escape, Delete and
    /// Ctrl/Command+Z all cancel the insertion; any other key is ignored.
    /// </summary>
    private void OnKey(KeyCode keycode)
    {
        switch (keycode)
        {
            case KeyCode.Backspace:
                handleCancel();
                break;
            case KeyCode.Escape:
                handleCancel();
                break;
            case KeyCode.Delete:
                handleCancel();
                break;
            case KeyCode.Z:
                if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                {
                    handleCancel();
                }
                break;
        }
    }

    /// <summary>
    /// Removes the part placed in the scene, if there is one, then ends the drag as a cancel.
    /// StopDragging only acts while mDragging is set. Finally it restores the Select tool and
    /// destroys this object even when no drag was running.
    /// </summary>
    public void handleCancel()
    {
        if (partGO != null)
        {
            BelleMexWrapper.Instance.removeBrick(partGO.GetComponent<DrawableElement>().LDrawPart);
        }
        StopDragging(gameObject, true);
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Placed in front of the inverse of the editing parent's combined matrix to form a new part's
    /// TransformMatrix. With identity, the part gets just that inverse.
    /// </summary>
    public UnityEngine.Matrix4x4 RepeatRotationMatrix = Matrix4x4.identity;

    protected virtual void Start()
    {

    }

    /// <summary>
    /// Unsubscribe from input events on destroy.
    /// </summary>
    void OnDestroy()
    {
        // StartMove subscribes these on the copy. Removing them here detaches them when the copy
        // is destroyed, and removing a delegate that was never added has no effect.
        UICamera.onMouseMove -= OnMouseMove;
        UICamera.onClick -= OnMouseClick;
        UICamera.onPress -= OnMousePress;
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey -= OnKey;
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        // Middle and right button presses are ignored entirely.
        if (UICamera.currentTouchID == UICamera.kMouseMiddle || UICamera.currentTouchID == UICamera.kMouseRight) return;
        if (isPressed)
        {
            // The first press keeps its touch; a later press does not replace mTouch, and only a
            // release from that same touch clears it.
            if (!mPressed)
            {
                mTouch = UICamera.currentTouch;
                mPressed = true;
            }
        }
        else if (mPressed && mTouch == UICamera.currentTouch)
        {
            mPressed = false;
            mTouch = null;
        }
    }

    /// <summary>
    /// False while the left button is held after a press. OnDragDropMove only creates a part while
    /// this is true, so a new part appears only after the button is released.
    /// </summary>
    public bool isReadytoPlaceBrick = true;

    /// <summary>
    /// Form used as the UICamera.onClick subscriber.
    /// </summary>
    public void OnMouseClick(GameObject obj)
    {
        OnMouseClick(obj, false);
    }

    public void OnMouseClick(GameObject obj, bool ignoreCollisionCheck)
    {
        if (UICamera.currentTouchID != UICamera.kMouseLeft)
        {
            return;
        }
        // For a group entry, a left click only toggles expansion; other items need nothing here.
        if (BucketItem.IsGroupRepresentative)
        {
            BucketItem.IsExpanding = !BucketItem.IsExpanding;
            return;
        }
    }

    /// <summary>
    /// Subscribed on the copy by StartMove. A left press places the current part unless Shift is
    /// held, and in either case blocks part creation until release.
    /// </summary>
    public void OnMousePress(GameObject obj, bool isPressed)
    {
        if (UICamera.currentTouchID != UICamera.kMouseLeft)
        {
            return;
        }

        if (isPressed)
        {
            if (!KeyboardShortCutManager.IsShift)
            {
                HandlePlaceBrick(obj, false);
            }
            isReadytoPlaceBrick = false;
        }
        else
        {
            isReadytoPlaceBrick = true;
        }
    }

    /// <summary>
    /// Acts only on the active copy. If this object is tagged Viewport, there must be a placed
    /// part, and it must not be in Collision state unless the check is skipped or turned off;
    /// otherwise the drag continues. The stop is not a cancel, so with repeat insertion on the copy
    /// keeps dragging.
    /// </summary>
    public void HandlePlaceBrick(GameObject obj, bool ignoreCollisionCheck)
    {
        if (draggingDragDropBrick == this)
        {
            if (tag.Equals("Viewport"))
            {
                if (partGO == null)
                {
                    return; // cancel
                }
                LDrawPart p = partGO.GetComponent<DrawableElement>().LDrawPart;
                if (!ignoreCollisionCheck && Preferences.Instance.BelleMexConfig.UseCollisionCheck &&
                        GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(p) &&
                        GameWorld.Current.LDrawPartToDrawableElementDic[p].State == DrawableElement.DrawableElementStateT.Collision)
                {
                    return; // cancel
                }
            }
            // StopDragging forgets part and partGO without removing them, so the placed brick
            // stays in the model.
            StopDragging(gameObject, false);
        }
    }

    /// <summary>
    /// Left-click on a palette item. Any other active copy is stopped as a cancel first;
    /// StopDragging does not remove a part that copy had placed. Group entries toggle expansion;
    /// other items start a click-driven move and collapse the palette.
    /// </summary>
    void OnClick()
    {
        // do not respond to right click or middle click 
        if (UICamera.currentTouchID != UICamera.kMouseLeft)
        {
            return;
        }

        if (bucketItem == null)
        {
            return;
        }

        if (draggingDragDropBrick != null)
        {
            draggingDragDropBrick.StopDragging(null, true);
        }

        if (BucketItem.IsGroupRepresentative)
        {
            BucketItem.IsExpanding = !BucketItem.IsExpanding;

            return;
        }
        StartMove();

        BuildingPalettePanel.Current.collapse();
    }

    /// <summary>
    /// Lets the click-started copy follow the mouse without a button held, skipping the touch and
    /// enabled checks that OnDrag makes.
    /// </summary>
    private void OnMouseMove(Vector2 delta)
    {
        OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
    }

    /// <summary>
    /// This function is called when the drag starts.
    /// </summary>
    protected virtual void OnDragStart()
    {
        if (bucketItem == null)
        {
            return;
        }

        if (!enabled || mTouch != UICamera.currentTouch)
        {
            return;
        }

        if (draggingDragDropBrick != null && draggingDragDropBrick != this)
        {
            return;
        }

        if (BucketItem.IsGroupRepresentative)
        {
            return;
        }
        StartDragging();

        BuildingPalettePanel.Current.collapse();
    }

    /// <summary>
    /// Creates the LDrawPart once, adds it through the wrapper, then binds partGO and selects the
    /// part. It returns early if the wrapper produced no drawable element for it.
    /// </summary>
    public void instantiatePartGO()
    {
        
        if (partGO == null)
        {
            if (bucketItem == null)
            {
                return;
            }

            if(part == null)
            {
                part = new LDrawPart();

                // A submodel item gets a fresh copy of its model, registered in the loaded file
                // under a name from newSubModelName. The part then refers to that copy.
                if (bucketItem.IsASubmodelItem)
                {
                    LDrawModel targetModel = ModelLibrary.Instance.getModelForFileName(bucketItem.ModelFileName);

                    string oldFileName;
                    string newFileName;

                    oldFileName = targetModel.ModelName;

                    newFileName = BelleMex.Instance.LoadedFile.newSubModelName(oldFileName);

                    LDrawModel newModel = new LDrawModel(null, targetModel);
                    // The copy is removed, renamed, then added again, so it ends up registered
                    // under the new file name.
                    BelleMex.Instance.LoadedFile.removeSubModel(newModel, true);

                    newModel.FileName = newFileName;
                    BelleMex.Instance.LoadedFile.addSubModel(newModel, true);

                    // Breadth-first pass over nested children whose models are user-level,
                    // modified, or generated. partUMD maps an original PartName to the name of its
                    // copy. If two children both use PartName A, the first dequeue clones A as B
                    // and records A→B. The second only finds B and repoints itself, so each shared
                    // model is copied once.
                    Dictionary<string, string> partUMD = new Dictionary<string, string>();
                    Queue<LDrawPart> queue = new Queue<LDrawPart>();
                    foreach (LDrawPart lChild in newModel.SubLDrawPartsList)
                    {
                        if (lChild.Model.IsUserLevelSubModel || lChild.Model.IsModifiedFlexibleOrAssemblyBrick || lChild.Model.IsModelForGeneratedMesh || lChild.Model.IsModelForGeneratedString)
                        {
                            queue.Enqueue(lChild);
                        }
                    }

                    while (queue.Count > 0)
                    {
                        LDrawPart peekChild = queue.Dequeue();
                        string targetModelUMD;
                        
                        // First sighting of this name: clone the model, register the clone, and
                        // queue its qualifying children for the same treatment.
                        if (!partUMD.TryGetValue(peekChild.PartName, out targetModelUMD))
                        {
                            oldFileName = peekChild.Model.ModelName;
                            newFileName = BelleMex.Instance.LoadedFile.newSubModelName(oldFileName);
                            targetModelUMD = newFileName;

                            LDrawModel tempModel = new LDrawModel(null, peekChild.Model);
                            BelleMex.Instance.LoadedFile.removeSubModel(tempModel, true);

                            tempModel.FileName = newFileName;
                            BelleMex.Instance.LoadedFile.addSubModel(tempModel, true);

                            partUMD.Add(peekChild.PartName, newFileName);
                            peekChild.Model = tempModel;

                            foreach (LDrawPart lChild in tempModel.SubLDrawPartsList)
                            {
                                if (lChild.Model.IsUserLevelSubModel || lChild.Model.IsModifiedFlexibleOrAssemblyBrick || lChild.Model.IsModelForGeneratedMesh || lChild.Model.IsModelForGeneratedString)
                                {
                                    queue.Enqueue(lChild);
                                }
                            }
                        }

                        // Every dequeued child ends up referring to its copy only by PartName,
                        // with Model cleared.
                        peekChild.Model = null;
                        peekChild.PartName = targetModelUMD;
                    }


                    part.PartName = newModel.FileName;
                    part.Model = newModel;
                    // In the other branch, color 16 from the bucket item is replaced by the
                    // palette's current color code.
                    part.ColorCode = 16;
                }
                else
                {
                    part.PartName = bucketItem.ModelFileName;
                    part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName);
                    part.ColorCode = bucketItem.ColorCode;
                    if (part.ColorCode == 16)
                    {
                        part.ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
                    }
                }
                part.TransformMatrix = RepeatRotationMatrix * SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
                // Starts at the last hit position recorded by the current viewport's brick
                // control.
                part.Position = ViewportsManager.Instance.CurrentViewport.GetComponent<Viewport_BrickControl>().LastHittedPos;

                BelleMexWrapper.Instance.addBrick(part);

                // Adding a part always leaves the tool in Select mode.
                if(Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.Select)
                {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
                }
            }

            // Leaves partGO null but keeps part, so a later call skips creation and retries this
            // lookup.
            if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
            {
                return;
            }

            partGO = GameWorld.Current.LDrawPartToDrawableElementDic[part].gameObject;
            FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
            // Selection is reset to just the new part and flagged as being dragged, which
            // OnDragDropMove keeps up to date.
            SelectionManager.Instance.clearSelection();

            SelectionManager.Instance.addToSelection(part, false);

            SelectionManager.Instance.IsOnDraggingBrick = true;

            // The brick is added to the recent list, except in tutorial mode.
            if (!TutorialManager.IsOnTutorialMode)
            {
                MenuHandler.HandleAddSelectedBricksToRecent();
            }
        }
    }

    /// <summary>
    /// Click path. An ongoing brick drag is first ended through the shortcut manager's escape
    /// handling. The palette item is cloned into the overlay and the touch is handed over. The
    /// clone is subscribed to global mouse move, click and press events, so it follows the pointer
    /// with no button held.
    /// </summary>
    public void StartMove()
    {
        if (!mDragging)
        {
            mPressed = false;

            if (SelectionManager.Instance.IsOnDraggingBrick)
            {
                KeyboardShortCutManager.current.HandleEscape();
            }
            SelectionManager.Instance.clearSelection();

            // Create a copy of this object and move it along with the drag
            GameObject copy = GameObject.Instantiate(gameObject);
            // Turns off blinking on the clone only.
            if(copy.GetComponent<BrickTexture>() != null)
            {
                copy.GetComponent<BrickTexture>().IsBlinking = false;
            }
            copy.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
            copy.transform.position = transform.position;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;

            // The border and background children are required, because Find returns null and
            // SetActive would then throw. The other decorations are optional.
            copy.transform.Find("border").gameObject.SetActive(false);
            copy.transform.Find("background").gameObject.SetActive(false);
            if (copy.transform.Find("Desc") != null)
            {
                copy.transform.Find("Desc").gameObject.SetActive(false);
            }
            if (copy.transform.Find("indicator") != null)
            {
                copy.transform.Find("indicator").gameObject.SetActive(false);
            }
            if (copy.transform.Find("Label") != null)
            {
                copy.transform.Find("Label").gameObject.SetActive(false);
            }
            if (copy.transform.Find("pinIcon") != null)
            {
                copy.transform.Find("pinIcon").gameObject.SetActive(false);
            }

            UITexture tex = copy.GetComponent<UITexture>();
            UITexture thisTexture = GetComponent<UITexture>();
            // Gives the clone its own texture instead of sharing the item's. The main texture must
            // be a readable Texture2D, or the cast or GetPixels fails.
            var tex_copy = new Texture2D(thisTexture.mainTexture.width, thisTexture.mainTexture.height);
            tex_copy.SetPixels(((Texture2D)thisTexture.mainTexture).GetPixels());
            tex_copy.Apply();
            tex.mainTexture = tex_copy;

            // Draws the clone above widgets with a lower depth.
            tex.depth = 100;

            // Only if this item owns the press: the touch record is redirected so later hover,
            // drag and release events reach the clone.
            if (mTouch != null && mTouch.pressed == gameObject)
            {
                mTouch.current = copy;
                mTouch.pressed = copy;
                mTouch.dragged = copy;
                mTouch.last = copy;
                
                
            }
            // Instantiate copies only serialized fields, so the private and NonSerialized state
            // (bucket item, touch, flags) must be set on the clone explicitly.
            DragDropBrick dds = copy.GetComponent<DragDropBrick>();
            dds.BucketItem = bucketItem;
            dds.mTouch = mTouch;
            dds.mPressed = true;
            dds.mDragging = true;

            dds.Start();
            // Sets up the clone's key handler, colliders, root and parent before it receives any
            // movement.
            dds.OnDragDropStart();
            
            UICamera.onMouseMove += dds.OnMouseMove;
            UICamera.onClick += dds.OnMouseClick;
            UICamera.onPress += dds.OnMousePress;
            

            // A null current touch is filled with the handed-over one so the clone's touch
            // comparisons can match.
            if(UICamera.currentTouch == null)
            {
                UICamera.currentTouch = mTouch;
            }
            draggingDragDropBrick = dds;
            // The item gives up its touch and gets a release and hover-out, so it stops acting as
            // pressed.
            mTouch = null;

            // Start the drag & drop operation on the copy instead of this object
            UICamera.Notify(gameObject, "OnPress", false);
            UICamera.Notify(gameObject, "OnHover", false);
        }
    }

    /// <summary>
    /// Drag path: like StartMove, but selection is cleared after cloning and no ongoing brick drag
    /// is escaped. It also subscribes no global mouse events, so the clone moves by OnDrag and
    /// finishes in OnDragEnd.
    /// </summary>
    public virtual void StartDragging()
    {
        if (!mDragging)
        {
            mPressed = false;
            // Create a copy of this object and move it along with the drag
            GameObject copy = GameObject.Instantiate(gameObject);
            SelectionManager.Instance.clearSelection();

            copy.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
            copy.transform.position = transform.position;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.Find("border").gameObject.SetActive(false);
            copy.transform.Find("background").gameObject.SetActive(false);
            if (copy.transform.Find("Desc") != null)
            {
                copy.transform.Find("Desc").gameObject.SetActive(false);
            }
            if (copy.transform.Find("indicator") != null)
            {
                copy.transform.Find("indicator").gameObject.SetActive(false);
            }
            if (copy.transform.Find("Label") != null)
            {
                copy.transform.Find("Label").gameObject.SetActive(false);
            }
            if (copy.transform.Find("pinIcon") != null)
            {
                copy.transform.Find("pinIcon").gameObject.SetActive(false);
            }
            if (copy.GetComponent<BrickTexture>() != null)
            {
                copy.GetComponent<BrickTexture>().IsBlinking = false;
            }

            UITexture tex = copy.GetComponent<UITexture>();
            UITexture thisTexture = GetComponent<UITexture>();
            var tex_copy = new Texture2D(thisTexture.mainTexture.width, thisTexture.mainTexture.height);
            tex_copy.SetPixels(((Texture2D)thisTexture.mainTexture).GetPixels());
            tex_copy.Apply();
            tex.mainTexture = tex_copy;

            tex.depth = 100;

            if (mTouch != null && mTouch.pressed == gameObject)
            {
                mTouch.current = copy;
                mTouch.pressed = copy;
                mTouch.dragged = copy;
                mTouch.last = copy;


            }
            DragDropBrick dds = copy.GetComponent<DragDropBrick>();
            dds.BucketItem = bucketItem;
            dds.mTouch = mTouch;
            dds.mPressed = true;
            dds.mDragging = true;

            dds.Start();
            dds.OnDragDropStart();

            if (UICamera.currentTouch == null)
            {
                UICamera.currentTouch = mTouch;
            }
            draggingDragDropBrick = dds;
            mTouch = null;

            // Start the drag & drop operation on the copy instead of this object
            UICamera.Notify(gameObject, "OnPress", false);
            UICamera.Notify(gameObject, "OnHover", false);
        }
    }

    /// <summary>
    /// This function is called on drag & drop objects every frame if a drag is happening.
    /// </summary>

    protected virtual void OnDrag(Vector2 delta)
    {
        // Only the active copy, driven by its own touch, moves.
        if (!mDragging || !enabled || mTouch != UICamera.currentTouch)
        {
            return;
        }

        if (bucketItem == null)
        {
            return;
        }

        OnDragDropMove(delta * mRoot.pixelSizeAdjustment);
    }

    /// <summary>
    /// On release, a placed part that is in Collision state while collision checking is on is
    /// cancelled and removed. Otherwise the stop is passed as a cancel, so the copy is destroyed
    /// and the placed part stays; repeat insertion never applies on this path.
    /// </summary>
    protected virtual void OnDragEnd()
    {
        if (!enabled || mTouch != UICamera.currentTouch)
        {
            return;
        }

        if (bucketItem == null)
        {
            return;
        }

        if (partGO != null)
        {
            LDrawPart p = partGO.GetComponent<DrawableElement>().LDrawPart;
                if (
                    Preferences.Instance.BelleMexConfig.UseCollisionCheck &&
                    GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(p) &&
                    GameWorld.Current.LDrawPartToDrawableElementDic[p].State == DrawableElement.DrawableElementStateT.Collision)
                {
                    handleCancel();
                    return;
                }
            

        }

        StopDragging(UICamera.hoveredObject, true);
    }

    /// <summary>
    /// No-op unless dragging. It clears the dragging flags and the selection, and forgets the part,
    /// leaving it in the scene. A cancel, or repeat insertion being off, clears the static
    /// reference and destroys this copy. A non-cancel with repeat on sets mDragging back to true,
    /// so the copy stays active and the next entry into the viewport creates another part.
    /// </summary>
    public void StopDragging(GameObject go, bool isCancel = true)
    {
        if (mDragging)
        {
            mDragging = false;
            SelectionManager.Instance.IsOnDraggingBrick = false;
            SelectionManager.Instance.DraggingBrick = null;

            if (partGO != null)
            {
                SelectionManager.Instance.clearSelection();
            }
            partGO = null;
            part = null;

            if (!Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick || isCancel)
            {
                draggingDragDropBrick = null;
                NGUITools.Destroy(gameObject);
            }

            else if (Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick && isCancel == false)
            {
                mDragging = true;
            }
        }
    }

    protected virtual void OnDragDropStart()
    {
        // Plain assignment replaces any other key handlers with this copy's OnKey.
        KeyboardShortCutManager.onKey = new KeyboardShortCutManager.KeyCodeDelegate(OnKey);

        // Disable the collider so that it doesn't intersect with things it's dragged on top of
        if (mCollider != null)
        {
            mCollider.enabled = false;
        }
        else if (mCollider2D != null)
        {
            mCollider2D.enabled = false;
        }

        // Re-parent this object
        mParent = transform.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);

        // If a UIDragDropRoot exists, the copy is moved under the one found among its parent's
        // ancestors.
        if (UIDragDropRoot.root != null)
        {
            transform.parent = NGUITools.FindInParents<UIDragDropRoot>(mParent).transform;
        }

        // Flattening z keeps the copy in the panel's plane.
        Vector3 pos = transform.localPosition;
        pos.z = 0f;
        transform.localPosition = pos;

        // Disable spring movements and such
        TweenPosition tp = GetComponent<TweenPosition>();

        if (tp != null)
        {
            tp.enabled = false;
        }

        SpringPosition sp = GetComponent<SpringPosition>();

        if (sp != null)
        {
            sp.enabled = false;
        }

        NGUITools.MarkParentAsChanged(gameObject);
    }

    /// <summary>
    /// Intersects the line lineFrom + s·u with the plane through pOrigin with normal pn, using s =
    /// N/D. Example: origin 0, normal (0,-1,0), from (0,10,0), u (0,-1,0). Then w=(0,10,0), D=1,
    /// N=10, s=10, and the point is (0,0,0). A near-parallel line (|D|&lt;0.0001) or a plane behind
    /// the start (s&lt;0) returns the direction vector itself, not a point.
    /// </summary>
    private Vector3 lineToPlaneIntersection(
        Vector3 pOrigin,
        Vector3 pn,
        Vector3 lineFrom,
        Vector3 lineDirectionVector)
    {
        Vector3 lineIntersectionPoint;
        Vector3 u = lineDirectionVector;
        Vector3 w = lineFrom - pOrigin;
        float D = Vector3.Dot(pn, u);
        float N = -Vector3.Dot(pn, w);

        if (Mathf.Abs(D) < 0.0001f) // D is near 0
        {
            return lineDirectionVector;
        }

        float sI = N / D;

        if (sI < 0.0f)
        {
            return lineDirectionVector;
        }

        lineIntersectionPoint = lineFrom + sI * u;

        return lineIntersectionPoint;
    }

    /// <summary>
    /// Maps the cursor to a ground position. For an orthographic camera it uses the ray origin: a
    /// side-on view moves y into x or z by facing direction, and otherwise y is set to 0. For a
    /// perspective camera it intersects the cursor ray from the camera with the plane y=0.
    /// </summary>
    private Vector3 getTargetPosition(Camera camera)
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        if (camera.orthographic)
        {
            Vector3 transformedPos = camera.ScreenPointToRay(Input.mousePosition).origin;
            // FastApproximately is called with a tolerance of 0.1 on each direction component. If
            // the ray is level and faces along none of ±x or ±z, the origin is returned unchanged.
            if (Vertex.FastApproximately(ray.direction.y, 0f, 0.1f))
            {
                if (Vertex.FastApproximately(ray.direction.x, 1f, 0.1f))
                {
                    transformedPos.x = transformedPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.x, -1f, 0.1f))
                {
                    transformedPos.x = -transformedPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.z, 1f, 0.1f))
                {
                    transformedPos.z = transformedPos.y;
                }
                else if (Vertex.FastApproximately(ray.direction.z, -1f, 0.1f))
                {
                    transformedPos.z = -transformedPos.y;
                }
            }
            else
            {
                transformedPos.y = 0;
            }
            return transformedPos;
        }

        Vector3 pOrigin = Vector3.zero;
        Vector3 rayDirection = ray.direction;
        Vector3 cameraPos = camera.transform.position;
        Vector3 cameraDirection = Vector3.down;
        return lineToPlaneIntersection(pOrigin, cameraDirection, cameraPos, rayDirection);

        
    }

    /// <summary>
    /// Adjust the dragged object's position.
    /// </summary>
    protected virtual void OnDragDropMove(Vector2 delta)
    {
        // Moves the copy by the scaled delta, then decides by the last UI hit. Over the object
        // named Viewport, the copy's image is hidden, a part is created when allowed, and the
        // viewport drives the part. Elsewhere the image returns and any placed part is removed.
        transform.localPosition += (Vector3)delta;

        UITexture tex = GetComponent<UITexture>();

        if(UICamera.lastHit.collider != null && UICamera.lastHit.collider.gameObject.name == "Viewport")
        {
            
            tex.enabled = false;
            if (partGO == null && isReadytoPlaceBrick)
            {
                // Creation waits while a left press is held (isReadytoPlaceBrick false).
                instantiatePartGO();
            }
            if(partGO == null)
            {
                return;
            }
            GameObject viewport = UICamera.lastHit.collider.gameObject;

            SelectionManager.Instance.DraggingBrick = part;
            SelectionManager.Instance.IsOnDraggingBrick = true;

            // When a viewport is hovered but not the current one, the first hovered viewport in
            // the list becomes current.
            if (ViewportsManager.Instance.IsHoverViewport && ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.IsHover == false)
            {
                for (int i = 0; i < ViewportsManager.Instance.ViewportList.Count; i++)
                {
                    if(ViewportsManager.Instance.ViewportList[i].ViewportBrickControl.IsHover == true)
                    {
                        ViewportsManager.Instance.CurrentViewport = ViewportsManager.Instance.ViewportList[i];
                        break;
                    }
                }
            }
            // DontRequireReceiver means no error is raised if the viewport has no inDragAction
            // method.
            ViewportsManager.Instance.CurrentViewport.SendMessage("inDragAction", SendMessageOptions.DontRequireReceiver);

        }
        else
        {
            tex.enabled = true;
            // The part is removed only when it was bound to a scene object. A part whose lookup
            // failed is kept for instantiatePartGO to retry.
            if(partGO != null)
            {
                if (part != null)
                {
                    BelleMexWrapper.Instance.removeBrick(part);
                }
                part = null;
            }
            partGO = null;

            SelectionManager.Instance.clearSelection();
        }
    }

    protected virtual void OnDragDropEnd()
    {
    }

    /// <summary>
    /// Cancels the active copy through handleCancel, removing any placed part. It does nothing when
    /// no copy is active.
    /// </summary>
    public static void CancelDrag()
    {
        if (draggingDragDropBrick != null)
        {
            draggingDragDropBrick.handleCancel();
        }
    }
}
