/*
 * Shows one step's rendered preview image inside a page slot and lets the user pick, nudge, drag
 * and align it. The preview is rendered on demand in UpdateTexture and cached on the step meta
 * when ComponentScale is 1. Mouse hover, clicks and double-clicks raycast into the step scene to
 * pick parts, and the picked parts become the page view's buffer exchange selection. Dragging
 * moves the widget with snap guides toward the previous step's image and the step's own center,
 * and on release the new target offset is committed with undo. Parts are temporarily shifted by
 * their buffer exchange displacement around each render or raycast, then shifted back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Ins_PageDesign_StepItem_StepPreview : MonoBehaviour
{
    /// <summary>
    /// Root widget sized to the slot. Dragging moves its transform, UpdateSnapInGuide and onDragEnd
    /// read its local position as the drag offset, and each re-render in UpdateTexture resets that
    /// position to zero.
    /// </summary>
    public UIWidget m_Widget;
    public UITexture m_texture;
    /// <summary>
    /// Ghost of the previous step's preview, shown only while a drag brings this preview near the
    /// previous step's alignment. It is rendered lazily by UpdatePrevStepTexture.
    /// </summary>
    public UITexture m_texturePrevStep;
    public UIEventListener m_EventListener;

    /// <summary>
    /// Sized by UpdateTexture to the opaque bounds of the rendered image plus a margin, so it
    /// frames the visible model rather than the whole slot.
    /// </summary>
    public UIWidget m_BorderArea;
    /// <summary>
    /// Render multiplier passed to the camera setup and texture generator. Only a scale of 1 reads
    /// or writes the cached preview on the step meta; any other value re-renders on every
    /// UpdateTexture call.
    /// </summary>
    public int ComponentScale
    {
        get; set;
    }
    private float SlotWidth
    {
        get; set;
    }
    private float SlotHeight
    {
        get; set;
    }
    /// <summary>
    /// Resizes the widget and both textures to the slot, then schedules a re-render for the next
    /// Update. The cached preview is marked dirty only when its pixel size no longer matches the
    /// truncated slot size.
    /// </summary>
    public void UpdateSlotSize(float slotWidth, float slotHeight)
    {
        SlotWidth = slotWidth;
        SlotHeight = slotHeight;
        this.m_Widget.SetRect(0, 0, SlotWidth, SlotHeight);
        this.m_texture.SetRect(0, 0, SlotWidth, SlotHeight);
        this.m_texturePrevStep.SetRect(0, 0, SlotWidth, SlotHeight);
        if (StepItemMeta.CachedStepPreview != null)
        {
            // The comparison uses truncated sizes. For example, a cached 300x200 texture with a
            // 300.7x200 slot compares 300 to 300, so the cache stays valid.
            if (StepItemMeta.CachedStepPreview.width != (int)slotWidth || StepItemMeta.CachedStepPreview.height != (int)slotHeight)
            {
                StepItemMeta.IsCachedStepPreviewDirty = true;
            }
        }
        // The render is deferred to Update, so several size changes within one frame cost one
        // render.
        m_IsNeedUpdateTexture = true;
    }

    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public GameObject m_GameObject_OverlayPanel;

    private Ins_PageDesign_StepItemMeta m_StepItemMeta;
    /// <summary>
    /// Keeps exactly one subscription to onStepPreviewChanged: the old meta's handler is removed
    /// before the new one is added. OnDestroy removes the last subscription.
    /// </summary>
    public Ins_PageDesign_StepItemMeta StepItemMeta
    {
        get
        {
            return m_StepItemMeta;
        }
        set
        {
            // Assigning the same meta again returns early, so the handler is never added twice.
            if (m_StepItemMeta == value)
            {
                return;
            }
            if (m_StepItemMeta != null)
            {
                m_StepItemMeta.onStepPreviewChanged -= this.HandleCachedStepPreviewChanged;
            }
            this.m_StepItemMeta = value;
            // Subscribes only when a value is assigned.
            if (m_StepItemMeta != null)
            {
                m_StepItemMeta.onStepPreviewChanged += this.HandleCachedStepPreviewChanged;
            }
        }
    }
    /// <summary>
    /// True for a copy that only renders. Start then wires no input handlers, and OnDestroy skips
    /// the matching cleanup.
    /// </summary>
    public bool IsForRendering
    {
        get; set;
    }
    /// <summary>
    /// Called when the step meta's cached preview changes. It schedules a texture refresh for the
    /// next Update instead of rendering immediately.
    /// </summary>
    private void HandleCachedStepPreviewChanged()
    {
        // Scaled copies never show the cached texture, so a change to the cache does not concern
        // them.
        if (ComponentScale != 1)
        {
            return;
        }
        // Skips the refresh when this widget already shows the new cached texture.
        if (m_texture.mainTexture != StepItemMeta.CachedStepPreview)
        {
            m_IsNeedUpdateTexture = true;
        }
    }
    public void SetComponentScale(int newScale)
    {
        ComponentScale = newScale;
    }

    private bool m_isHover;
    private bool m_IsOnDragging;
    private bool m_IsNeedUpdateTexture;
    private bool m_IsNeedUpdateSnapInGuide;
    /// <summary>
    /// Camera info produced by the last render. UpdateTexture writes it, and so does
    /// UpdatePrevStepTexture through its out parameter. UpdateTexture and
    /// HandleSelectingBufferExchangeItems read it to place buffer exchange arrows.
    /// </summary>
    private CameraControlInfo newCameraControlInfo;

    /// <summary>
    /// Parts currently picked in this preview. They are pushed into SelectionManager before each
    /// render and mirrored into the page view's buffer exchange list.
    /// </summary>
    private List<LDrawPart> m_SelectingBrickListForBufferExchange = new List<LDrawPart>();

    /// <summary>
    /// Last value returned by the action palette's OnMouseMove. HandleMouseMove redraws only when
    /// that value changes.
    /// </summary>
    private bool m_PrevActionPaletteHoverState;
    public UISprite m_SnapInGuideHorizontal;
    public UISprite m_SnapInGuideVertical;

    /// <summary>
    /// Set to true when a drag starts. This file never resets it.
    /// </summary>
    public bool IsNeedToUpdateScreenRectForStep
    {
        get; set;
    }
    /// <summary>
    /// Command, Shift or Ctrl. Holding one adds to or toggles the part selection instead of
    /// replacing it, turns off snapping, and makes a drag keep the absolute position.
    /// </summary>
    public bool IsCombinationKeyPressed()
    {
        return Ins_KeyboardShortCutManager.IsCommand || Ins_KeyboardShortCutManager.IsShift || Ins_KeyboardShortCutManager.IsCtrl;
    }
    // Use this for initialization
    void Start()
    {
        // Snap guides and the previous-step ghost start hidden. UpdateSnapInGuide shows them only
        // while a drag is near an alignment.
        this.m_SnapInGuideHorizontal.gameObject.SetActive(false);
        this.m_SnapInGuideVertical.gameObject.SetActive(false);

        this.m_texturePrevStep.gameObject.SetActive(false);
        this.m_texturePrevStep.mainTexture = null;
        // Input handlers are attached only to interactive copies. A rendering-only copy just gets
        // its depth set at the end of Start.
        if (!IsForRendering)
        {
            this.m_SelectingBrickListForBufferExchange.Clear();
            m_PointingBrickForBufferExchange = null;
            // Removed again in OnDestroy, and HandleChangeSelectingComponent checks for a
            // destroyed instance in case it still fires.
            Ins_PageDesign_PageView.onChangedSelectingComponent += HandleChangeSelectingComponent;
            // A double-click on any part adds every part of the step to the current selection
            // without clearing it first. A double-click on empty space does nothing.
            m_EventListener.onDoubleClick += (GameObject obj) =>
            {
                Ray ray;
                LDrawPart selectingBrick = GetPointingBrick(out ray);
                if (selectingBrick != null)
                {
                    foreach (LDrawPrimitive subPrimitive in StepItemMeta.LDrawStep.SubPrimitives)
                    {
                        if (subPrimitive is LDrawPart subPart && !m_SelectingBrickListForBufferExchange.Contains(subPart))
                        {
                            m_SelectingBrickListForBufferExchange.Add(subPart);
                        }
                    }
                    HandleSelectingBufferExchangeItems();
                }
            };
            m_EventListener.onClick += (GameObject obj) =>
            {
                Ray ray;
                // A click that lands on the action palette moves all selected buffer exchanges
                // instead of changing the selection. The palette returns a direction, which is
                // scaled by the CoarseX2 grid unit on the XZ plane.
                if (ActionPaletteForBufferExchange.IsInstantiated && ActionPaletteForBufferExchange.Instace.OnClick(out Vector3 direction))
                {
                    Dictionary<string, object> optionPairs = new Dictionary<string, object>();
                    optionPairs.Add("DisplacementDiff", direction * (float)GridType.CoarseX2.UnitValueXZ());
                    optionPairs.Add("IsShowArrow", true);
                    BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchanges(Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList, optionPairs, false, useUndo: true);
                }
                else
                {
                    LDrawPart selectingBrick = GetPointingBrick(out ray);
                    if (selectingBrick != null)
                    {
                        // Without a modifier key the list is cleared first, so the Contains test
                        // below is always false and the clicked part becomes the only one
                        // selected. With a modifier, the click toggles that part.
                        if (!IsCombinationKeyPressed())
                        {
                            m_SelectingBrickListForBufferExchange.Clear();
                        }
                        if (m_SelectingBrickListForBufferExchange.Contains(selectingBrick))
                        {
                            m_SelectingBrickListForBufferExchange.Remove(selectingBrick);
                        }
                        else
                        {
                            m_SelectingBrickListForBufferExchange.Add(selectingBrick);
                        }
                    }
                    else
                    {
                        // Clicking empty space drops the part selection and selects the whole
                        // preview component on the page.
                        m_SelectingBrickListForBufferExchange.Clear();
                        Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
                    }
                }
                // Runs for every click, so the page view's list, the highlight and the palette
                // always match the new selection.
                HandleSelectingBufferExchangeItems();
            };
            // Hover turns on the overlay and the drag cursor, and starts or stops per-move
            // raycasting through HandleMouseMove.
            m_EventListener.onHover += (GameObject obj, bool isOver) =>
            {
                m_isHover = isOver;
                if (MouseCursorManager.Current != null)
                {
                    if (isOver)
                    {
                        MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.DraggingComponent);
                    }
                    else
                    {
                        MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
                    }
                }
                m_GameObject_OverlayPanel.SetActive(isOver);

                if (isOver)
                {
                    // Removing before adding keeps a single subscription if hover-in fires twice.
                    UICamera.onMouseMove -= HandleMouseMove;
                    UICamera.onMouseMove += HandleMouseMove;
                }
                else
                {
                    UICamera.onMouseMove -= HandleMouseMove;
                    // Leaving the preview drops the pointed-part highlight. The redraw is skipped
                    // during a drag, and onDragEnd then handles the final state.
                    if (m_PointingBrickForBufferExchange != null)
                    {
                        m_PointingBrickForBufferExchange = null;
                        if (!m_IsOnDragging)
                        {
                            RedrawTexture();
                        }
                    }
                }
            };
            m_EventListener.onDragStart += (GameObject obj) =>
            {
                m_IsOnDragging = true;
                m_IsSnapped = false;
                m_IsNeedUpdateSnapInGuide = false;
                // The mouse start point in UI world space. Each onDrag measures from this point,
                // not from the previous frame.
                m_dragStartPosition = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
                IsNeedToUpdateScreenRectForStep = true;
            };
            m_EventListener.onDrag += (GameObject obj, Vector2 delta) =>
            {
                Vector3 diff = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition) - m_dragStartPosition;
                // Places the widget at its parent's origin plus the total mouse travel. The widget
                // therefore sits at the parent origin when the drag starts and follows the cursor
                // one to one.
                this.m_Widget.transform.position = diff + this.m_Widget.parent.transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
                // Snap evaluation waits for the next Update, so several drag events in one frame
                // are evaluated once.
                this.m_IsNeedUpdateSnapInGuide = true;
            };
            m_EventListener.onDragEnd += (GameObject obj) =>
            {
                // Releasing hides the guides and the ghost before the move is committed.
                m_IsOnDragging = false;
                this.m_SnapInGuideHorizontal.gameObject.SetActive(false);
                this.m_SnapInGuideVertical.gameObject.SetActive(false);
                this.m_texturePrevStep.gameObject.SetActive(false);

                Ins_StepItemData stepData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
                CameraControlInfo cameraInfo = stepData.GetUsedCameraControlInfo();
                if (cameraInfo == null)
                {
                    return;
                }
                // Offsets with a magnitude of 0.1 or less are ignored. The camera is copied before
                // it is shifted, so the stored camera info stays unchanged.
                if (StepItemMeta.CachedStepItemData.TargetPosOffset.magnitude > 0.1f)
                {
                    cameraInfo = new CameraControlInfo(cameraInfo);
                    cameraInfo.targetPos += StepItemMeta.CachedStepItemData.TargetPosOffset;
                }
                // A snapped result or a held modifier asks the move command to keep the absolute
                // position.
                bool IsKeepingAbsPos = m_IsSnapped || this.IsCombinationKeyPressed();

                Vector3 targetPosDiff;
                if (m_IsSnapped)
                {
                    targetPosDiff = m_SnappedPosDiff;
                }
                else
                {
                    // Converts the widget's local offset from page pixels to screen pixels
                    // (Screen.height / paper height in pixels), then to a world shift, and adds it
                    // to the existing offset. Example: a 50 px page offset with a 1000 px paper
                    // height on an 800 px screen gives 40 screen px.
                    targetPosDiff = stepData.TargetPosOffset + RenderTextureWorld.current.GetWorldPosDiffFromScreenPos(cameraInfo, (Vector2)m_Widget.transform.localPosition * Screen.height / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y, Vector2.zero);
                }
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_MoveStepPreview(stepData, targetPosDiff, IsKeepingAbsPos, useUndo: true);
                // Reselects the preview so the page view reflects the moved component.
                Ins_PageDesign_PageView.Current.SetSelectedComponent(this.StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.StepPrview);
            };

            // Context menu actions are matched on the item's original text. Any text not listed
            // here is passed to the DepthController as a depth command.
            m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem itemData) =>
            {
                switch (itemData.OriginalText)
                {
                    case "Align to Previous Step Image":
                        // Both align actions compute a new target offset and send it with
                        // newIsForced set, through the same undoable move command used for drags.
                        BelleMexWrapper.Instance.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, SnapToPrevStep_TargetPosOffset(), newIsForced: true, useUndo: true);
                        break;
                    case "Align to Current Step Center":
                        BelleMexWrapper.Instance.Ins_PageDesign_StepItem_MoveStepPreview(StepItemMeta.CachedStepItemData, SnapToCenter_TargetPosOffset(), newIsForced: true, useUndo: true);
                        break;
                    case "Apply Current Camera to the Followings":
                        ApplyCurrentCameraToFollowings();
                        break;
                    default:
                        // The depth is read before and after the DepthController runs, to learn
                        // which way the preview moved.
                        int oldDepth = StepItemMeta.CachedStepItemData.StepPreviewDepth;
                        this.GetComponent<DepthController>().HandleDepthControlCmd(itemData.OriginalText);
                        int newDepth = StepItemMeta.CachedStepItemData.StepPreviewDepth;
                        // When the depth rose, the range from old-1 to new+1 is sent; otherwise
                        // the mirrored range from old+1 to new-1. Example: old 2 and new 4 send 1
                        // and 5.
                        if (newDepth > oldDepth)
                        {
                            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepPreview, oldDepth - 1, newDepth + 1, useUndo: true);
                        }
                        else
                        {
                            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeComponentDepth(StepItemMeta.CachedStepItemData, Ins_StepItem_ComponentT.StepPreview, oldDepth + 1, newDepth - 1, useUndo: true);
                        }
                        break;
                }
            };
        }
        // Runs for rendering-only copies as well, so their layering matches the stored depth.
        this.GetComponent<DepthController>().m_depth = StepItemMeta.CachedStepItemData.StepPreviewDepth;
    }

    void OnDestroy()
    {
        // Removed unconditionally because the hover handler may have left it attached.
        UICamera.onMouseMove -= HandleMouseMove;
        if (!IsForRendering)
        {
            if (StepItemMeta != null)
            {
                // The cached preview was rendered with this component's selection and pointing
                // state loaded into SelectionManager. It is marked dirty so the next render drops
                // those highlights.
                if (m_SelectingBrickListForBufferExchange.Count > 0 || m_PointingBrickForBufferExchange != null)
                {
                    StepItemMeta.IsCachedStepPreviewDirty = true;
                }
            }
            // Each onDataChanged callback captures this component and calls RedrawTexture, so all
            // of them are cleared before it goes away.
            foreach (Ins_BufferExchangeItemData bufferExchangeData in this.StepItemMeta.CachedStepItemData.m_BufferExchanges)
            {
                bufferExchangeData.onDataChanged = null;
            }
            Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleChangeSelectingComponent;
            if (ActionPaletteForBufferExchange.IsInstantiated)
            {
                ActionPaletteForBufferExchange.Destroy();
            }
        }
        if (StepItemMeta != null)
        {
            StepItemMeta.onStepPreviewChanged -= this.HandleCachedStepPreviewChanged;
        }
    }
    /// <summary>
    /// Consumes the deferred flags at most once per frame. Each flag is cleared after its work
    /// runs.
    /// </summary>
    private void Update()
    {
        if (m_IsNeedUpdateSnapInGuide)
        {
            UpdateSnapInGuide();
            m_IsNeedUpdateSnapInGuide = false;
        }
        if (m_IsNeedUpdateTexture)
        {
            UpdateTexture();
            m_IsNeedUpdateTexture = false;
        }
    }
    /// <summary>
    /// Forces a fresh render immediately instead of waiting for Update. notifyEvent set to false
    /// skips notifying the page, which HandleMouseMove uses for hover-only redraws.
    /// </summary>
    private void RedrawTexture(bool notifyEvent = true)
    {
        if (!IsForRendering)
        {
            // Places or removes the action palette before the render, so the palette state matches
            // the selection drawn in this frame.
            HandleDrawActionPaletteForBufferExchange();
        }
        StepItemMeta.IsCachedStepPreviewDirty = true;
        UpdateTexture();
        if (notifyEvent)
        {
            StepItemMeta.ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }
    /// <summary>
    /// Repositions the arrows of buffer exchanges that are activated and have IsShowArrow set. A
    /// null camera leaves them as they are.
    /// </summary>
    void UpdateBufferExchangeArrows(CameraControlInfo cameraControlInfo)
    {
        foreach (Ins_BufferExchangeItemData bufferExchangeData in StepItemMeta.CachedStepItemData.m_BufferExchanges)
        {
            if (bufferExchangeData.IsActivated && bufferExchangeData.IsShowArrow)
            {
                this.ApplyBufferExchangeArrowPosition(StepItemMeta.CachedStepItemData, bufferExchangeData, cameraControlInfo);
            }
        }
    }
    /// <summary>
    /// Shows the preview texture. It re-renders when the cache is dirty or the scale is not 1, and
    /// otherwise reuses the cached texture and border rect. A scale of 1 also writes the result and
    /// its opaque border back to the cache. Arrows are updated at the end in both cases.
    /// </summary>
    public void UpdateTexture()
    {
        if (StepItemMeta == null || StepItemMeta.CachedStepItemData == null || StepItemMeta.CachedStepItemData.SerializedStep == null)
        {
            return;
        }
        Texture tex = StepItemMeta.CachedStepPreview;
        Rect previewBorder = StepItemMeta.CachedStepPreviewBorderRect;
        // Returns without rendering when the step has no parent model. The current texture then
        // stays as it is.
        if (StepItemMeta.IsCachedStepPreviewDirty || this.ComponentScale != 1)
        {
            if (StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep.ParentModel == null)
            {
                return;
            }
            // Displaced positions are applied only for this render and removed right after
            // makeTexture. The two calls must stay paired, or part positions drift.
            SetBufferExchangeDisplacementToPart(true);
            CameraControlInfo cameraControlInfo = RenderTextureWorld.GetCameraControlInfo(StepItemMeta.CachedStepItemData.SerializedStep, (int)m_texture.width, (int)m_texture.height, this.ComponentScale, !StepItemMeta.CachedStepItemData.IsForcedTargetPosOffset);
            // The camera info is copied before targetPos and orthographicScale are changed below.
            cameraControlInfo = new CameraControlInfo(cameraControlInfo);
            if (StepItemMeta.CachedStepItemData.TargetPosOffset.magnitude > 0.1f)
            {
                cameraControlInfo.targetPos += StepItemMeta.CachedStepItemData.TargetPosOffset;
            }
            // Scales the camera to the slot's share of the paper height and divides by the
            // component scale. Example: a 300 px slot on 1200 px paper at scale 1 multiplies the
            // scale by 0.25.
            cameraControlInfo.orthographicScale *= this.SlotHeight / (StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y) / this.ComponentScale;

            // Points the step editor at this step and model before rendering. GetPointingBrick
            // makes the same switch.
            if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.CurrentStep != StepItemMeta.LDrawStep)
            {
                Ins_StepEditor.Current.CurrentStep = StepItemMeta.LDrawStep;
            }
            if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != StepItemMeta.LDrawStep.ParentModel)
            {
                Ins_StepEditor.Current.ActiveModel = StepItemMeta.LDrawStep.ParentModel;
            }

            // Cur, Selecting Management Object는 현재 style에 종속적이지 않는 static instance 들을 의미한다.
            SelectionManager.Instance.clearSelection();
            // The selection, pointed part and header part of this preview are loaded into the
            // shared SelectionManager so the render draws their highlights.
            SelectionManager.Instance.addToSelection(m_SelectingBrickListForBufferExchange);
            SelectionManager.Instance.PointingBrick = m_PointingBrickForBufferExchange;
            SelectionManager.Instance.HeaderBrick = m_HeaderBrickForBufferExchange;
            // Renders at the truncated slot size. The sixth argument is false only for the first
            // step of its model, and the last two depend on interactivity and on whether the
            // offset is forced.
            tex = RenderTextureGenerator.makeTexture(StepItemMeta.LDrawStep, (int)this.SlotWidth, (int)this.SlotHeight, cameraControlInfo, out newCameraControlInfo, 
                !(StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep.ParentModel.Steps.IndexOf(StepItemMeta.CachedStepItemData.SerializedStep.LDrawStep) == 0),
                (StepItemMeta.ContentsItemData as Ins_StepItemData).IsUseDefaultCameraControlInfo(), false, 
                this.ComponentScale, !IsForRendering, !StepItemMeta.CachedStepItemData.IsForcedTargetPosOffset);
            this.SetBufferExchangeDisplacementToPart(false);

            if (newCameraControlInfo != null)
            {
                // Undoes the slot scaling from above so the returned camera info is in
                // page-independent scale. It is stored as the step's default camera when the step
                // uses the default.
                newCameraControlInfo.orthographicScale /= this.SlotHeight / (StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y) / this.ComponentScale;
                if ((StepItemMeta.ContentsItemData as Ins_StepItemData).IsUseDefaultCameraControlInfo())
                {
                    (StepItemMeta.ContentsItemData as Ins_StepItemData).DefaultCameraControlInfo = new CameraControlInfo(newCameraControlInfo);
                }
                // Resets TargetPosOffset to zero whenever the render returned camera info.
                StepItemMeta.CachedStepItemData.TargetPosOffset = Vector3.zero;
            }

            if (this.ComponentScale == 1)
            {
                StepItemMeta.CachedStepPreview = tex;
            }

            // Drops any drag displacement, so the widget returns to the slot origin on every
            // re-render.
            m_Widget.transform.localPosition = Vector3.zero;

            // Without returned camera info, the input camera is normalized the same way. Example:
            // 0.25 × s divided by the same 0.25 gives back s.
            if (newCameraControlInfo == null)
            {
                newCameraControlInfo = cameraControlInfo;
                newCameraControlInfo.orthographicScale /= this.SlotHeight / (StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y) / this.ComponentScale;
            }

            // Finds the bounding box of pixels with alpha above zero, with a 10 px margin clamped
            // to the texture. Each pass stops at the first hit. The vertical passes search only
            // the columns already found.
            if (this.ComponentScale == 1)
            {
                int texWidth = tex.width;
                int texHeight = tex.height;
                // Sentinel below every valid result. A hit at column 0 gives -1, which still
                // differs from -10. A fully transparent image leaves all four values at -10, and
                // the clamps then give a 0x0 rect.
                int notFound = -10;
                int left = notFound;
                int right = notFound;
                int bottom = notFound;
                int top = notFound;
                Color[] pixels = ((Texture2D)tex).GetPixels();
                for (int x = 0; x < texWidth; x++)
                {
                    for (int y = 0; y < texHeight; y++)
                    {
                        // GetPixels returns rows bottom to top, so y = 0 is the bottom row and
                        // "bottom" is the lowest opaque row.
                        if (pixels[y * texWidth + x].a > 0f)
                        {
                            left = x - 1;
                            break;
                        }
                    }
                    if (left != notFound)
                    {
                        break;
                    }
                }
                // Example: the first opaque column at x = 30 sets left to 29, then 19 after the
                // margin.
                left = Mathf.Max(left - 10, 0);
                // The scan stops at left, so the rightmost pass never reads past the left edge
                // already found.
                for (int x = texWidth - 1; x >= left; x--)
                {
                    for (int y = 0; y < texHeight; y++)
                    {
                        if (pixels[y * texWidth + x].a > 0f)
                        {
                            right = x + 1;
                            break;
                        }
                    }
                    // Any hit gives right >= 1, so a check against zero is enough here.
                    if (right >= 0)
                    {
                        break;
                    }
                }
                // Example: the last opaque column at x = 70 on a 100 px texture gives 71, then 81.
                right = Mathf.Min(right + 10, texWidth);
                for (int y = 0; y < texHeight; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        if (pixels[y * texWidth + x].a > 0f)
                        {
                            bottom = y - 1;
                            break;
                        }
                    }
                    if (bottom != notFound)
                    {
                        break;
                    }
                }
                bottom = Mathf.Max(bottom - 10, 0);
                for (int y = texHeight - 1; y >= bottom; y--)
                {
                    for (int x = left; x < right; x++)
                    {
                        if (pixels[y * texWidth + x].a > 0f)
                        {
                            top = y + 1;
                            break;
                        }
                    }
                    if (top >= 0)
                    {
                        break;
                    }
                }
                top = Mathf.Min(top + 10, texHeight);
                // This block runs only at scale 1, so the integer divisions leave the values
                // unchanged. The rect is stored in unscaled slot pixels.
                previewBorder = new Rect((float)(left / this.ComponentScale), (float)(bottom / this.ComponentScale), (float)((right - left) / this.ComponentScale), (float)((top - bottom) / this.ComponentScale));
                StepItemMeta.CachedStepPreviewBorderRect = previewBorder;
            }
        }
        if (tex != null)
        {
            // The stored rect is multiplied back by ComponentScale to frame the displayed texture.
            m_BorderArea.SetRect(previewBorder.x * ComponentScale, previewBorder.y * ComponentScale, previewBorder.width * ComponentScale, previewBorder.height * ComponentScale);
            m_texture.mainTexture = tex;
            m_texture.gameObject.SetActive(true);
        }
        // Runs even when the cache was reused, with whatever camera info the last render left.
        UpdateBufferExchangeArrows(newCameraControlInfo);
    }
    /// <summary>
    /// Renders the previous step at scale 1, with no selection and no displacement, into the ghost
    /// texture used during drag alignment. When the previous step cannot be snapped to, the ghost
    /// is cleared instead.
    /// </summary>
    private void UpdatePrevStepTexture()
    {
        if (StepItemMeta == null || StepItemMeta.CachedStepItemData == null || StepItemMeta.CachedStepItemData.SerializedStep == null)
        {
            return;
        }
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        Ins_StepItemData prevStepData = curStepData.CanSnapinToPrevStepPreview();
        if (prevStepData == null)
        {
            m_texturePrevStep.mainTexture = null;
            return;
        }
        if (prevStepData.SerializedStep.LDrawStep.ParentModel == null)
        {
            return;
        }
        Texture tex = null;
        int tempComponentScale = 1;
        if (tex == null)
        {
            LDrawStep step = prevStepData.SerializedStep.LDrawStep;
            CameraControlInfo cameraControlInfo = RenderTextureWorld.GetCameraControlInfo(prevStepData.SerializedStep, (int)m_texture.width, (int)m_texture.height, tempComponentScale, !prevStepData.IsForcedTargetPosOffset);
            cameraControlInfo = new CameraControlInfo(cameraControlInfo);
            if (prevStepData.TargetPosOffset.magnitude > 0.1f)
            {
                cameraControlInfo.targetPos += prevStepData.TargetPosOffset;
            }
            // Uses the same slot-fraction scaling as UpdateTexture, but with m_texture.height as
            // the slot height.
            cameraControlInfo.orthographicScale *= m_texture.height / (prevStepData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y) / tempComponentScale;

            // Switches the loaded file's active model to the previous step's model before
            // rendering it.
            BelleMex.Instance.LoadedFile.ActiveModel = step.ParentModel;
            // Cur, Selecting Management Object는 현재 style에 종속적이지 않는 static instance 들을 의미한다.
            SelectionManager.Instance.clearSelection();
            // The out parameter overwrites newCameraControlInfo, so later arrow updates use the
            // previous step's camera until UpdateTexture renders again.
            tex = RenderTextureGenerator.makeTexture(step, (int)this.SlotWidth, (int)this.SlotHeight, cameraControlInfo, out newCameraControlInfo, false, prevStepData.IsUseDefaultCameraControlInfo(), false, tempComponentScale, false, false);
        }

        m_texturePrevStep.mainTexture = tex;
    }
    /// <summary>
    /// Called on every mouse move while hovered. It raycasts for the part under the cursor, updates
    /// the palette hover state, and redraws only when the palette hover or the pointed part
    /// changed.
    /// </summary>
    private void HandleMouseMove(Vector2 delta)
    {
        // Skipped while a render is in progress.
        if (RenderTextureWorld.IsOnRendering)
        {
            return;
        }
        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            // The raycast assumes the preview world sits at the origin with no rotation, so its
            // transform is reset first.
            Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
            Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
        }
        Ray ray;
        LDrawPart pointingBrick = GetPointingBrick(out ray);
        bool paletteClicked = false;
        bool IsRedrawingNeeded = false;
        if (ActionPaletteForBufferExchange.IsInstantiated)
        {
            ActionPaletteForBufferExchange.Instace.targetRay = ray;
            paletteClicked = ActionPaletteForBufferExchange.Instace.OnMouseMove();
        }
        if (paletteClicked != m_PrevActionPaletteHoverState)
        {
            IsRedrawingNeeded = true;
            m_PrevActionPaletteHoverState = paletteClicked;
        }
        // The pointed part is tracked during a drag too, but the redraw waits until the drag ends.
        if (m_PointingBrickForBufferExchange != pointingBrick)
        {
            m_PointingBrickForBufferExchange = pointingBrick;
            if (!m_IsOnDragging)
            {
                IsRedrawingNeeded = true;
            }
        }
        if (IsRedrawingNeeded)
        {
            RedrawTexture(false);
        }
        // The overlay covers the preview when the cursor is over empty space and not over the
        // palette, and always during a drag.
        this.m_GameObject_OverlayPanel.SetActive((pointingBrick == null && !paletteClicked) || m_IsOnDragging);

        if (m_IsOnDragging)
        {
            MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.DraggingComponent);
        }
        else
        {
            // Over a part or the palette the cursor is normal, signalling a pick. Over empty space
            // the drag cursor is shown while hovered.
            if (pointingBrick != null || paletteClicked)
            {
                MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
            }
            else
            {
                if (m_isHover || m_IsOnDragging)
                {
                    MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.DraggingComponent);
                }
                else
                {
                    MouseCursorManager.Current.UpdateCursor(MouseCursorManager.MouseState.Normal);
                }
            }
        }
    }
    /// <summary>
    /// Adds (isApplying true) or subtracts each activated buffer exchange's displacement from its
    /// part's position. An apply and a remove cancel out only if the displacement and activation do
    /// not change in between. Parts without buffer exchange data are left untouched.
    /// </summary>
    void SetBufferExchangeDisplacementToPart(bool isApplying)
    {
        List<LDrawPart> subParts = StepItemMeta.LDrawStep.SubParts;
        if (isApplying)
        {
            foreach (LDrawPart brick in subParts)
            {
                Ins_BufferExchangeItemData bufferExchange = StepItemMeta.CachedStepItemData.GetBufferExchange(brick);
                if (bufferExchange != null)
                {
                    if (bufferExchange.IsActivated)
                    {
                        brick.Position += bufferExchange.Displacement;
                    }
                }
            }
        }
        else
        {
            foreach (LDrawPart brick in subParts)
            {
                Ins_BufferExchangeItemData bufferExchange = StepItemMeta.CachedStepItemData.GetBufferExchange(brick);
                if (bufferExchange != null)
                {
                    if (bufferExchange.IsActivated)
                    {
                        brick.Position -= bufferExchange.Displacement;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Listens for page-level selection changes. When something other than a buffer exchange gets
    /// selected, it drops this preview's part selection, its palette and the ghost texture.
    /// </summary>
    private void HandleChangeSelectingComponent()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        if (this == null)
        {
            // 삭제된 이후 호출됨
            return;
        }
        if (m_SelectingBrickListForBufferExchange.Count > 0 && Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.BufferExchange)
        {
            m_SelectingBrickListForBufferExchange.Clear();
            if (ActionPaletteForBufferExchange.IsInstantiated)
            {
                ActionPaletteForBufferExchange.Destroy();
            }
            // Redraws with notification so the page sees the highlight removed.
            RedrawTexture(true);
            m_texturePrevStep.mainTexture = null;
        }
    }

    /// <summary>
    /// Takes the first selected part as the header part and shows the action palette at it. The
    /// palette is destroyed when nothing is selected or any selected part has buffer exchange data
    /// that is not activated. Selected parts without data do not block the palette.
    /// </summary>
    private void HandleDrawActionPaletteForBufferExchange()
    {
        if (m_SelectingBrickListForBufferExchange.Count > 0)
        {
            m_HeaderBrickForBufferExchange = m_SelectingBrickListForBufferExchange[0];
        }
        else
        {
            m_HeaderBrickForBufferExchange = null;
        }
        SelectionManager.Instance.HeaderBrick = m_HeaderBrickForBufferExchange;
        bool isActive = true;
        foreach (LDrawPart brick in m_SelectingBrickListForBufferExchange)
        {
            Ins_BufferExchangeItemData bufferExchange = StepItemMeta.CachedStepItemData.GetBufferExchange(brick);
            if (bufferExchange != null && !bufferExchange.IsActivated)
            {
                isActive = false;
                break;
            }
        }
        if (m_SelectingBrickListForBufferExchange.Count == 0)
        {
            isActive = false;
        }
        if (isActive)
        {
            // Without camera info, the palette is neither placed nor destroyed.
            CameraControlInfo cameraControlInfo = StepItemMeta.CachedStepItemData.GetUsedCameraControlInfo();
            if (cameraControlInfo != null)
            {
                if (m_HeaderBrickForBufferExchange != null)
                {
                    // The palette is parented to the preview world and reset to a local identity
                    // pose before it is aimed.
                    ActionPaletteForBufferExchange.Instace.transform.SetParent(Ins_GameWorldForRenderStepPreview.Current.transform);
                    ActionPaletteForBufferExchange.Instace.transform.localRotation = Quaternion.identity;
                    ActionPaletteForBufferExchange.Instace.transform.localPosition = Vector3.zero;
                    ActionPaletteForBufferExchange.Instace.repositionTranslationGuide(3);
                    Ins_BufferExchangeItemData bufferExchange = StepItemMeta.CachedStepItemData.GetBufferExchange(m_HeaderBrickForBufferExchange);
                    if (bufferExchange != null)
                    {
                        // The palette aims at the header part's bottom center plus its
                        // displacement, where the part is drawn after the shift.
                        ActionPaletteForBufferExchange.Instace.targetPosition = m_HeaderBrickForBufferExchange.getBottomCenter() + bufferExchange.Displacement;
                        ActionPaletteForBufferExchange.Instace.targetRotation = Quaternion.identity;
                        ActionPaletteForBufferExchange.Instace.repositionTranslationGuide(3);
                    }
                }
            }
        }
        else if (!isActive && ActionPaletteForBufferExchange.IsInstantiated)
        {
            ActionPaletteForBufferExchange.Destroy();
        }
    }
    /// <summary>
    /// Maps a part's bottom center and its displaced bottom center from world space to page
    /// coordinates for the arrow. The first call sets the arrow's end points directly. Later
    /// interactive calls at scale 1 move the points by how far each end moved since the previous
    /// call.
    /// </summary>
    void ApplyBufferExchangeArrowPosition(Ins_StepItemData stepData, Ins_BufferExchangeItemData bufferExchangeData, CameraControlInfo cameraControlInfo)
    {
        if (cameraControlInfo == null)
        {
            return;
        }
        if (bufferExchangeData.CachedTargetPart == null)
            return;
        cameraControlInfo = new CameraControlInfo(cameraControlInfo);
        // Screen positions are measured from the screen center.
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        Vector2 partStart = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraControlInfo, bufferExchangeData.CachedTargetPart.getBottomCenter()) - (Vector2)screenCenter;
        Vector2 partEnd = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraControlInfo, bufferExchangeData.CachedTargetPart.getBottomCenter() + bufferExchangeData.Displacement) - (Vector2)screenCenter;
        // Screen pixels per page pixel. Dividing by this factor converts screen offsets into page
        // units.
        float screenToPixel = Screen.height / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        // Offset of the texture's center from the page item, in screen space relative to the
        // center. It is undone by the page zoom for interactive copies and by ComponentScale.
        Vector2 offset = (Vector2)UICamera.mainCamera.WorldToScreenPoint(m_texture.cachedTransform.TransformPoint(m_texture.localCenter) - GetComponentInParent<Ins_PageDesign_StepItem>().ParentSlot.ParentPageItem.transform.position) - (Vector2)screenCenter;
        if (!IsForRendering)
        {
            offset /= Ins_PageDesign_PageItem.CurrentPageViewScale;
        }
        offset /= this.ComponentScale;
        partEnd /= screenToPixel;
        partStart /= screenToPixel;

        partStart += offset;
        partEnd += offset;

        if (!bufferExchangeData.IsInitializedArrowPosition)
        {
            bufferExchangeData.IsInitializedArrowPosition = true;
            // Point 0 gets the displaced end and the last point gets the original part position.
            bufferExchangeData.ArrowItemData.ReplacePoint(0, partEnd);
            bufferExchangeData.ArrowItemData.ReplacePoint(bufferExchangeData.ArrowItemData.PointList.Count - 1, partStart);

            // The previous-position fields are stored swapped: PrevScreenSpacePartStart holds
            // partEnd and PrevScreenSpacePartEnd holds partStart, matching how point 0 and the
            // last point were set.
            bufferExchangeData.PrevScreenSpacePartStart = partEnd;
            bufferExchangeData.PrevScreenSpacePartEnd = partStart;
            bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
        }
        else
        {
            if (this.ComponentScale == 1 && IsForRendering == false)
            {
                Vector2 arrowStart, arrowEnd, arrowMiddle;
                if (bufferExchangeData.IsInitializedPrevScrrenSpacePart)
                {
                    // Deltas since the last call. Example: partEnd moving from (10,5) to (14,5)
                    // and partStart from (0,0) to (0,2) moves point 0 by (4,0), the last point by
                    // (0,2) and middle points by (2,1).
                    arrowStart = partEnd - bufferExchangeData.PrevScreenSpacePartStart;
                    arrowEnd = partStart - bufferExchangeData.PrevScreenSpacePartEnd;
                    arrowMiddle = (arrowStart + arrowEnd) / 2;
                }
                else
                {
                    // Without previous positions the points stay put this time, and the current
                    // positions become the baseline.
                    arrowStart = Vector2.zero;
                    arrowEnd = Vector2.zero;
                    arrowMiddle = Vector2.zero;
                    bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
                }
                bufferExchangeData.PrevScreenSpacePartStart = partEnd;
                bufferExchangeData.PrevScreenSpacePartEnd = partStart;


                for (int i = 0; i < bufferExchangeData.ArrowItemData.PointList.Count; i++)
                {
                    if (i == 0)
                    {
                        bufferExchangeData.ArrowItemData.MovePoint(i, arrowStart);
                    }
                    else if (i == bufferExchangeData.ArrowItemData.PointList.Count - 1)
                    {
                        bufferExchangeData.ArrowItemData.MovePoint(i, arrowEnd);
                    }
                    else
                    {
                        bufferExchangeData.ArrowItemData.MovePoint(i, arrowMiddle);
                    }
                }
            }
        }

        // The arrow is hidden for a zero displacement but keeps its points.
        bufferExchangeData.ArrowItemData.IsVisible = !bufferExchangeData.IsZeroDisplacement;
    }

    /// <summary>
    /// Rebuilds the page view's buffer exchange selection from the selected parts. It creates data
    /// and an initial arrow for parts that lack them and hooks each item's changes to a redraw.
    /// Buffer exchange becomes the selected component type only if anything is selected.
    /// </summary>
    private void HandleSelectingBufferExchangeItems()
    {
        Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Clear();
        foreach (LDrawPart brick in m_SelectingBrickListForBufferExchange)
        {
            Ins_BufferExchangeItemData bufferExchangeData = StepItemMeta.CachedStepItemData.GetBufferExchange(brick);
            if (bufferExchangeData == null)
            {
                bufferExchangeData = new Ins_BufferExchangeItemData(brick, StepItemMeta.CachedStepItemData);
                StepItemMeta.CachedStepItemData.AddBufferExchange(bufferExchangeData);
                // The new arrow uses the camera info from the last render.
                ApplyBufferExchangeArrowPosition(StepItemMeta.CachedStepItemData, bufferExchangeData, newCameraControlInfo);
            }
            Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Add(bufferExchangeData);
            // Assigns rather than adds, so an item keeps only one redraw callback. OnDestroy
            // clears it.
            bufferExchangeData.onDataChanged = () =>
            {
                RedrawTexture();
            };
        }
        if (Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Count > 0)
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(StepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.BufferExchange);
        }
        Ins_PageDesign_PageView.Current.NotifySelectingBufferExchangeItemData();
        RedrawTexture();
    }
    /// <summary>
    /// Returns the step part under the mouse, or null, and the ray used. It maps the mouse from the
    /// zoomed page into the step's render camera space and raycasts the step editor layer, with
    /// displacements applied.
    /// </summary>
    private LDrawPart GetPointingBrick(out Ray ray)
    {
        ray = new Ray();
        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.CurrentStep != StepItemMeta.LDrawStep)
        {
            Ins_StepEditor.Current.CurrentStep = StepItemMeta.LDrawStep;
        }
        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != StepItemMeta.LDrawStep.ParentModel)
        {
            Ins_StepEditor.Current.ActiveModel = StepItemMeta.LDrawStep.ParentModel;
        }

        Ins_StepItemData stepData = this.StepItemMeta.ContentsItemData as Ins_StepItemData;
        CameraControlInfo cameraInfo = stepData.GetUsedCameraControlInfo();
        if (cameraInfo == null)
        {
            // No camera means nothing can be hit. The method returns before displacements are
            // applied, so there is nothing to undo.
            return null;
        }

        CameraControlInfo cameraInfoForRay = new CameraControlInfo(cameraInfo);
        cameraInfoForRay.zoomDistance = 100000;
        // The ray camera uses the offset camera target, as the render does.
        cameraInfoForRay.targetPos += stepData.TargetPosOffset;

        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Vector3 itemCenter = UICamera.current.cachedCamera.WorldToScreenPoint(GetComponent<UIWidget>().worldCenter);
        Vector3 screenDiff = Input.mousePosition - screenCenter;
        float pageHeightPixels = StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        // Takes the mouse offset from the screen center, undoes the page zoom, and converts it to
        // render-space pixels (Screen.height / page height). It then subtracts the preview's own
        // offset from the screen center converted the same way, so the preview center maps to the
        // screen center.
        Vector3 virtualMousePosPointToStepPreviewScreenCoord = (screenDiff / Ins_PageDesign_PageItem.CurrentPageViewScale) * Screen.height / pageHeightPixels + screenCenter - (itemCenter - screenCenter) * Screen.height / pageHeightPixels / Ins_PageDesign_PageItem.CurrentPageViewScale;

        SetBufferExchangeDisplacementToPart(true);
        ray = RenderTextureWorld.current.GetRayForCameraInfo(cameraInfoForRay, (Vector3)virtualMousePosPointToStepPreviewScreenCoord);
        RaycastHit hit;
        // The mask contains only the named layer's bit.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GameWorldForStepEditor")))
        {
            Transform transform = hit.collider.transform;
            // Walks up from the hit collider to the first object whose drawable element is
            // registered in the step editor's part table. The walk stops below the object named
            // GameWorldForStepEditor.
            while (true)
            {
                LDrawPart part = null;
                if (transform.GetComponent<Ins_DrawableElement>() != null)
                {
                    part = transform.GetComponent<Ins_DrawableElement>().LDrawPart;
                }
                if (part != null && Ins_GameWorldForStepEditor.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                {
                    // Displacements are removed on both the success path and the miss path, so
                    // part positions are restored.
                    SetBufferExchangeDisplacementToPart(false);
                    return part;
                }
                else
                {
                    if (!transform.parent.name.Equals("GameWorldForStepEditor"))
                    {
                        transform = transform.parent;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        SetBufferExchangeDisplacementToPart(false);
        return null;
    }
    /// <summary>
    /// The header part anchors the palette and is the first selected part. The pointing part is the
    /// one under the cursor and is highlighted on render.
    /// </summary>
    private LDrawPart m_HeaderBrickForBufferExchange;
    private LDrawPart m_PointingBrickForBufferExchange;

    private Vector3 m_dragStartPosition;
    bool m_IsSnapped;
    /// <summary>
    /// Set by UpdateSnapInGuide. When m_IsSnapped is true, onDragEnd commits m_SnappedPosDiff
    /// instead of converting the widget position.
    /// </summary>
    Vector3 m_SnappedPosDiff;
    /// <summary>
    /// Checks during a drag whether the preview is within snap range of the previous step's
    /// alignment or of the step's own center. If so, it shifts the widget onto that point, shows
    /// guide lines, and records the snapped target offset for onDragEnd. The previous-step ghost
    /// appears within a wider range.
    /// </summary>
    private void UpdateSnapInGuide()
    {
        this.m_SnapInGuideHorizontal.gameObject.SetActive(false);
        this.m_SnapInGuideVertical.gameObject.SetActive(false);
        this.m_texturePrevStep.gameObject.SetActive(false);
        // A held modifier turns snapping off for this frame, so the widget follows the mouse
        // freely.
        if (IsCombinationKeyPressed())
        {
            m_IsSnapped = false;
            return;
        }
        float screenToPixel = Screen.height / StepItemMeta.CachedStepItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        CameraControlInfo curCameraInfo = curStepData.GetUsedCameraControlInfo();
        CameraControlInfo cameraInfo = new CameraControlInfo(curCameraInfo);
        // Camera as if the current drag were already committed, so the snap distances are measured
        // from the dragged position.
        Vector3 temporaryWorldPosDiff = RenderTextureWorld.current.GetWorldPosDiffFromScreenPos(cameraInfo, (Vector2)m_Widget.transform.localPosition * screenToPixel, Vector2.zero);
        cameraInfo.targetPos += curStepData.TargetPosOffset + temporaryWorldPosDiff;
        m_IsSnapped = false;
        m_SnappedPosDiff = Vector3.zero;

        // Snap distance in screen pixels. The ghost appears at five times this distance, 100 px.
        float maxDistanceToSnapIn = 20;
        // vertical
        bool isSnappedVertical = false;
        Vector2 guidePositionDiffVertical = Vector2.zero;
        int guideLineLengthVertical = 0;
        float snappedWidgetX = 0;
        // horizontal
        bool isSnappedHorizontal = false;
        Vector2 guidePositionDiffHorizontal = Vector2.zero;
        int guideLineLengthHorizontal = 0;
        float snappedWidgetY = 0;

        Vector2 screenDiff = Vector2.zero;

        bool snappedHorizontal = false;
        bool snappedVertical = false;
        // Each axis snaps when its distance is under 20. Once an axis has snapped, later
        // candidates for it are compared against the stored offset instead of 20. The guide
        // position and length are kept per axis.
        SnapInDelegate snapInEvent = (newDiff, guidePos, guideLineWidth, guideLineHeight) =>
        {
            snappedVertical = Mathf.Abs(newDiff.x) < (isSnappedVertical ? snappedWidgetX : maxDistanceToSnapIn);
            snappedHorizontal = Mathf.Abs(newDiff.y) < (isSnappedHorizontal ? snappedWidgetY : maxDistanceToSnapIn);
            if (snappedVertical)
            {
                isSnappedVertical = true;
                snappedWidgetX = newDiff.x;
                guidePositionDiffVertical = guidePos;
                guideLineLengthVertical = guideLineHeight;

            }
            if (snappedHorizontal)
            {
                isSnappedHorizontal = true;
                snappedWidgetY = newDiff.y;
                guidePositionDiffHorizontal = guidePos;
                guideLineLengthHorizontal = guideLineWidth;
            }
        };
        bool IsPrevStepShouldBeShown = false;
        Ins_StepItemData prevStepData = curStepData.CanSnapinToPrevStepPreview();
        if (prevStepData != null)
        {
            screenDiff = SnapToPrevStep_ScreenDiff(prevStepData, cameraInfo);
            // Example: a screen difference of (30, 40) has magnitude 50, which is under 100, so
            // the ghost is shown but no snap happens.
            if (screenDiff.magnitude < maxDistanceToSnapIn * 5)
            {
                IsPrevStepShouldBeShown = true;
                // The ghost is rendered once per drag at most. Later frames reuse it until it is
                // cleared.
                if (this.m_texturePrevStep.mainTexture == null)
                {
                    UpdatePrevStepTexture();
                }
                if (screenDiff.x < maxDistanceToSnapIn && screenDiff.y < maxDistanceToSnapIn)
                {
                    // Aligning with the previous step uses zero-length guides, so no guide line is
                    // shown for it.
                    snapInEvent(screenDiff, Vector2.zero, 0, 0);
                }
            }
        }
        screenDiff = SnapToCenter_ScreenDiff(cameraInfo);
        // The center candidate runs after the previous-step candidate and uses guides spanning the
        // widget.
        snapInEvent(screenDiff, Vector3.zero, m_Widget.width, m_Widget.height);

        if (isSnappedHorizontal || isSnappedVertical)
        {
            m_IsSnapped = true;
            Vector3 dragWidgetDiff = Vector3.zero;
            Vector3 snappedDiff = Vector3.zero;
            if (isSnappedVertical)
            {
                dragWidgetDiff.x = snappedWidgetX;

                if (guideLineLengthVertical > 0)
                {
                    this.m_SnapInGuideVertical.gameObject.SetActive(true);

                    m_SnapInGuideVertical.height = guideLineLengthVertical;
                }
            }
            if (isSnappedHorizontal)
            {
                dragWidgetDiff.y = snappedWidgetY;

                if (guideLineLengthHorizontal > 0)
                {
                    this.m_SnapInGuideHorizontal.gameObject.SetActive(true);

                    m_SnapInGuideHorizontal.width = guideLineLengthHorizontal;
                }
            }
            // Converts the pixel snap correction to a world shift with the undragged camera. The
            // snapped target offset is the committed offset plus the drag minus that correction.
            snappedDiff = RenderTextureWorld.current.GetWorldPosDiffFromScreenPos(curCameraInfo, dragWidgetDiff, Vector2.zero);
            this.m_SnappedPosDiff = curStepData.TargetPosOffset + temporaryWorldPosDiff - snappedDiff;
            // Moves the widget back by the correction, converted to page units.
            m_Widget.transform.localPosition -= (dragWidgetDiff / screenToPixel);

            // Guides are positioned relative to the widget center and the border area's position.
            Vector3 guideOriginPos = -this.m_BorderArea.transform.localPosition - m_Widget.transform.localPosition + new Vector3(m_Widget.width, m_Widget.height, 0) / 2;
            m_SnapInGuideHorizontal.transform.localPosition = guideOriginPos + (Vector3)guidePositionDiffHorizontal;
            m_SnapInGuideVertical.transform.localPosition = guideOriginPos + (Vector3)guidePositionDiffVertical;
        }

        if (IsPrevStepShouldBeShown)
        {
            this.m_texturePrevStep.gameObject.SetActive(true);
            // The ghost is counter-shifted by the widget's drag offset so it stays fixed on the
            // page while the preview moves.
            this.m_texturePrevStep.transform.localPosition = this.m_texture.transform.localPosition - this.m_Widget.transform.localPosition;
        }
    }

    /// <summary>
    /// Receives a candidate's screen offset, the guide position, and the guide width and height.
    /// </summary>
    private delegate void SnapInDelegate(Vector2 newDiff, Vector2 guidePos, int guideLineWidth, int guideLinghtHeight);
    private delegate void VoidDelegate();
    private delegate void SnapInDelegate2(Vector2 newDiff, VoidDelegate callback);

    /// <summary>
    /// Screen offset between where the previous step's camera target appears under the current
    /// camera and where it appears under its own camera. A zero result means the two images line
    /// up. Returns zero when there is no previous step.
    /// </summary>
    Vector2 SnapToPrevStep_ScreenDiff(Ins_StepItemData prevStepData, CameraControlInfo cameraInfo = null)
    {
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        if (prevStepData == null)
            return Vector3.zero;

        if (cameraInfo == null)
        {
            cameraInfo = new CameraControlInfo(curStepData.GetUsedCameraControlInfo());
            cameraInfo.targetPos += curStepData.TargetPosOffset;
        }
        CameraControlInfo prevStepCameraInfo = new CameraControlInfo(prevStepData.GetUsedCameraControlInfo());
        prevStepCameraInfo.targetPos += prevStepData.TargetPosOffset;
        Vector2 targetPrevStepSpacePos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(prevStepCameraInfo, prevStepCameraInfo.targetPos);
        Vector2 curSpacePosOfPrevStepTargetPos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraInfo, prevStepCameraInfo.targetPos);
        Vector3 toSnapPosDiff = curSpacePosOfPrevStepTargetPos - targetPrevStepSpacePos;
        return toSnapPosDiff;
    }
    /// <summary>
    /// Like SnapToPrevStep_ScreenDiff, but turns the screen gap into a world shift and returns the
    /// current offset minus it. It is used by the "Align to Previous Step Image" menu item.
    /// </summary>
    Vector3 SnapToPrevStep_TargetPosOffset(CameraControlInfo cameraInfo = null)
    {
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        Ins_StepItemData prevStepData = curStepData.CanSnapinToPrevStepPreview();
        if (prevStepData == null)
            return Vector3.zero;
        if (cameraInfo == null)
        {
            cameraInfo = new CameraControlInfo(curStepData.GetUsedCameraControlInfo());
            cameraInfo.targetPos += curStepData.TargetPosOffset;
        }
        CameraControlInfo prevStepCameraInfo = new CameraControlInfo(prevStepData.GetUsedCameraControlInfo());
        prevStepCameraInfo.targetPos += prevStepData.TargetPosOffset;
        Vector2 curSpacePosOfPrevStepTargetPos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(prevStepCameraInfo, prevStepCameraInfo.targetPos);
        Vector2 targetPrevStepSpacePos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraInfo, prevStepCameraInfo.targetPos);
        Vector2 toSnapPosDiff = targetPrevStepSpacePos - curSpacePosOfPrevStepTargetPos;
        Vector3 toSnapTargetPosOffsetDiff = RenderTextureWorld.current.GetWorldPosDiffFromScreenPos(cameraInfo, toSnapPosDiff, Vector2.zero);
        return curStepData.TargetPosOffset - toSnapTargetPosOffsetDiff;
    }

    /// <summary>
    /// Screen center of the step's bounding rect under the given camera, by default the committed
    /// camera. UpdateSnapInGuide treats it as the distance from the center alignment.
    /// </summary>
    Vector2 SnapToCenter_ScreenDiff(CameraControlInfo cameraInfo = null)
    {
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        if (cameraInfo == null)
        {
            cameraInfo = new CameraControlInfo(curStepData.GetUsedCameraControlInfo());
            cameraInfo.targetPos += curStepData.TargetPosOffset;
        }        
        Vector3 root_screenSpaceCenter;
        Rect snapRectScreen = RenderTextureWorld.current.GetScreenRectForStep(curStepData.SerializedStep.LDrawStep, cameraInfo, this.ComponentScale, out root_screenSpaceCenter);
        return snapRectScreen.center;
    }
    /// <summary>
    /// Converts the step rect's screen center to a world shift and returns the current offset minus
    /// it. It is used by the "Align to Current Step Center" menu item.
    /// </summary>
    Vector3 SnapToCenter_TargetPosOffset(CameraControlInfo cameraInfo=null)
    {
        Ins_StepItemData curStepData = StepItemMeta.CachedStepItemData;
        if (cameraInfo == null)
        {
            cameraInfo = new CameraControlInfo(curStepData.GetUsedCameraControlInfo());
            cameraInfo.targetPos += curStepData.TargetPosOffset;
        }
        Vector3 root_screenSpaceCenter;
        Rect snapRectScreen = RenderTextureWorld.current.GetScreenRectForStep(curStepData.SerializedStep.LDrawStep, cameraInfo, this.ComponentScale, out root_screenSpaceCenter);
        Vector3 toSnapTargetPosOffsetDiff = RenderTextureWorld.current.GetWorldPosDiffFromScreenPos(cameraInfo, snapRectScreen.center, Vector2.zero);
        return curStepData.TargetPosOffset - toSnapTargetPosOffsetDiff;
    }
}
