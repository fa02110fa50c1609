/*
 * Unity view for one callout sub-step: a step-number label, a rendered preview texture and a
 * hover/selection overlay. Assigning CallOutStepItemMeta subscribes to the meta's onChanged and
 * flags a full refresh. Update then runs UpdateAll once, or otherwise only refreshes the overlay
 * when a hover or selection change has flagged it. UpdateTexture either reuses the meta's cached
 * preview at scale 1 or renders a new one. It then places buffer-exchange arrows in the texture's
 * coordinate space. Selection comes from the static page-view event.
 */
using LitJson;
using UnityEngine;


public class Ins_PageDesign_CalloutStepItem : MonoBehaviour
{
    public UIWidget m_Container;
    public UILabel m_stepNumber;
    public UITexture m_texture;
    public GameObject m_GameObject_OverlayPanel;

    int m_stepNumberValue = 0;
    public bool IsSelected
    {
        get;
        set;
    }

    bool IsHover
    {
        get;
        set;
    }

    LDrawStep m_step;

    public bool IsNeedUpdateSelectionState
    {
        get;
        set;
    }
    
    //--------------------------------------------------------
    bool m_isForRendering = false;
    
    /// <summary>
    /// When true, selection tracking and the overlay are skipped. The page-view zoom is not divided
    /// out of arrow positions, and arrows are not re-based after their first placement.
    /// </summary>
    public bool IsForRendering
    {
        get
        {
            return m_isForRendering;
        }
        set
        {
            m_isForRendering = value;
        }
    }
    //--------------------------------------------------------

    public Ins_PageDesign_CalloutStepItemMeta m_ItemMeta;
    /// <summary>
    /// Holds the camera info returned by the last render. It persists across calls, so arrows can
    /// still be placed when the cached preview is reused without rendering. While it stays null,
    /// arrow placement returns early.
    /// </summary>
    CameraControlInfo newCameraControlInfo;

    public Ins_PageDesign_CalloutStepItemMeta CallOutStepItemMeta
    {
        get
        {
            return m_ItemMeta;
        }
        set
        {
            if (m_ItemMeta == value)
                return;

            // Both handler helpers ignore a null meta, so assigning to or from null is allowed.
            RemoveEventHander();

            m_ItemMeta = value;

            AddEventHandler();

            // The redraw is deferred to the next Update rather than done inside the setter.
            IsNeedUpdateAll = true;
        }
    }

    public Ins_PageDesign_StepItem_Callout ParentCalloutItem
    {
        get;
        set;
    }

    public int ComponentScale
    {
        get
        {
            // Reads straight from the parent, so ParentCalloutItem must be set before anything
            // reads ComponentScale.
            return ParentCalloutItem.ComponentScale;
        }
    }

    private bool IsNeedUpdateAll
    {
        get;
        set;
    }

    void AddEventHandler()
    {
        if (m_ItemMeta == null)
            return;

        m_ItemMeta.onChanged += HandleDataChanged;
    }

    void RemoveEventHander()
    {
        if (m_ItemMeta == null)
            return;

        m_ItemMeta.onChanged -= HandleDataChanged;
    }

    void HandleDataChanged()
    {
        IsNeedUpdateAll = true;
    }

    void Start()
    {
        // The collider starts disabled. SetEnabledCollider also resizes the collider to the
        // texture's current local size.
        SetEnabledCollider(false);

        UIEventListener uiEvent = m_texture.GetComponent<UIEventListener>();
        uiEvent.onClick = OnClickStep;
        uiEvent.onHover = OnHoverStep;
        uiEvent.onDragStart = OnDragStartStep;

        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        // Called once immediately, so the selection state is correct before the first event fires.
        HandleSelectingComponentChanged();
    }

    void OnDestroy()
    {
        // The event is static, so it must be unsubscribed here, or a destroyed component would
        // keep receiving calls.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
        RemoveEventHander();
    }

    void HandleSelectingComponentChanged()
    {
        IsSelected = (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == CallOutStepItemMeta
                      && Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOutStep);

        if (IsForRendering == false)
        {
            if (IsSelected)
            {
                // Registers this component's DepthController as the page's active one. On
                // deselection it clears the slot only if that slot still holds this controller, so
                // a newer selection is not erased.
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>())
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            IsNeedUpdateSelectionState = true;
        }
    }

    void OnHoverStep(GameObject obj, bool isOver)
    {
        IsHover = isOver;
        IsNeedUpdateSelectionState = true;
    }

    void OnClickStep(GameObject go)
    {
        if (Ins_PageDesign_PageView.Current != null)
        {
            // Clicking selects this sub-step's meta; SelectingComponentT.CallOutStep is passed as the
            // type.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(CallOutStepItemMeta, Ins_PageDesign_PageView.SelectingComponentT.CallOutStep);
        }
    }
    
    void OnDragStartStep(GameObject go)
    {
        
    }

    public void SetEnabledCollider(bool value)
    {
        m_texture.GetComponent<BoxCollider>().enabled = value;
        // The collider size is copied from the texture's local size at the moment of the call, so
        // it does not follow later resizes.
        m_texture.GetComponent<BoxCollider>().size = m_texture.localSize;
    }

    public void Update()
    {
        // UpdateAll already includes UpdateSelectionState, so the else branch keeps the overlay
        // from being refreshed twice in one frame.
        if (IsNeedUpdateAll)
        {
            IsNeedUpdateAll = false;
            UpdateAll();
        }
        else
        {
            if (IsNeedUpdateSelectionState)
            {
                UpdateSelectionState();
            }
        }
    }
    public bool IsReady
    {
        get;
        set;
    }
    public void UpdateAll()
    {
        UpdateStepNumber();
        UpdateTexture();
        UpdateSelectionState();
    }

    void UpdateStepNumber()
    {
        m_stepNumber.text = m_ItemMeta.StepNumber.ToString();
    }
    void UpdateTexture()
    {
        // The texture stays hidden during the rebuild and is shown again only if a texture is
        // obtained.
        m_texture.gameObject.SetActive(false);

        Texture tex = m_ItemMeta.CachedStepPreview;

        // A new render happens when the cache is dirty (a null cache counts as dirty) or when
        // ComponentScale is not 1. For example, a base texture size of (200,150) at scale 2
        // renders at (400,300).
        if (m_ItemMeta.IsCachedStepPreviewDirty || ComponentScale != 1)
        {            
            Ins_SerializedLDrawStep serializedStep = m_ItemMeta.ItemData.StepItemData.SerializedStep;
            LDrawStep ldrawStep = serializedStep.LDrawStep;

            Ins_CalloutStepItemData calloustItemData = m_ItemMeta.ItemData;
            Ins_CallOutItemData calloutItemData = calloustItemData.ParentCalloutItemData;
            CameraControlInfo copiedCameraControlInfo = new CameraControlInfo(calloutItemData.GetCameraControlInfo(calloustItemData));

            Vector2 textureSize = calloustItemData.GetTextureSize() * ComponentScale;
            
            // Buffer-exchange displacement is turned on only for the duration of makeTexture and
            // turned off right after it.
            Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloustItemData, true);
            Vector3 screenRect;
            // The step's screen rect is computed at scale 1 and becomes the camera target.
            RenderTextureWorld.current.GetScreenRectForStep(ldrawStep, copiedCameraControlInfo, 1, out screenRect);
            copiedCameraControlInfo.targetPos = screenRect;

            // Because textureSize already includes ComponentScale, the division cancels it. The
            // factor is the base texture height over the paper height in pixels, for example 150 /
            // 1000 = 0.15 at any scale.
            copiedCameraControlInfo.orthographicScale *= textureSize.y / calloustItemData.ParentSlotItemData.ParentInsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y / ComponentScale;

            tex = RenderTextureGenerator.makeTexture(ldrawStep, (int)textureSize.x, (int)textureSize.y, copiedCameraControlInfo, out newCameraControlInfo, false, false, false, ComponentScale);
            Ins_CalloutStepItemData.SetBufferExchangeDisplacementToPart(calloustItemData, false);

            // Only scale-1 renders are cached. The setter also clears the dirty flag. Renders at
            // other scales are used once and discarded.
            if (ComponentScale == 1)
            {
                m_ItemMeta.CachedStepPreview = tex;
            }

            // Falls back to the input camera info when the renderer returns none, so the arrows
            // still have a camera to project with.
            if(newCameraControlInfo == null)
            {
                newCameraControlInfo = copiedCameraControlInfo;
            }
        }

        // At scale 1 the texture shown is always the cached preview, whether or not a render just
        // happened.
        if (ComponentScale == 1)
        {
            tex = m_ItemMeta.CachedStepPreview;
        }

        if (tex != null)
        {
            m_texture.mainTexture = tex;
            m_texture.width = tex.width;
            m_texture.height = tex.height;
            
            if(m_stepNumber.gameObject.activeSelf)
            {
                // While the number label is visible, the texture is shifted down by fontSize ×
                // pivotOffset.y. For example, font size 20 and pivot y 0.5 give y = -10.
                m_texture.transform.localPosition = new Vector3(0, -(m_stepNumber.fontSize * m_texture.pivotOffset.y), 0);
            }
            else
            {
                m_texture.transform.localPosition = Vector3.zero;
            }

            m_texture.gameObject.SetActive(true);
        }

        // Arrows are updated even when no texture was obtained.
        UpdateBufferExchangeArrows(newCameraControlInfo);
    }
    void UpdateBufferExchangeArrows(CameraControlInfo cameraControlInfo)
    {
        // Callout Step의 Texture도 동일하게 BufferExchange 존재
        foreach (Ins_BufferExchangeItemData bufferExchangeItemData in m_ItemMeta.ItemData.StepItemData.m_BufferExchanges)
        {
            // Only exchanges that are both activated and set to show an arrow are positioned.
            if (bufferExchangeItemData.IsActivated && bufferExchangeItemData.IsShowArrow)
            {
                ApplyBufferExchangeArrowPosition(m_ItemMeta.ItemData, bufferExchangeItemData, cameraControlInfo);
            }
        }
    }
    void ApplyBufferExchangeArrowPosition(Ins_CalloutStepItemData callOutStepData, Ins_BufferExchangeItemData bufferExchangeData, CameraControlInfo cameraControlInfo)
    {
         // Nothing moves without camera info, a cached target part, or IsReady set true.
         if (cameraControlInfo == null)
        {
            return;
        }

        if (bufferExchangeData.CachedTargetPart == null)
        {
            return;
        }

        if (IsReady == false)
        {
            return;
        }

        Vector2 textureSize = callOutStepData.GetTextureSize();
        
        Vector3 screenCenter = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0);

        // The part's bottom center is projected both without and with the displacement. Both
        // results are taken relative to the screen center.
        Vector2 initialArrowScreenSpacePos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraControlInfo, bufferExchangeData.CachedTargetPart.getBottomCenter()) - (Vector2)screenCenter;
        Vector2 newArrowScreenSpacePos = RenderTextureWorld.current.GetScreenSpacePosFromWorldPos(cameraControlInfo, bufferExchangeData.CachedTargetPart.getBottomCenter() + bufferExchangeData.Displacement) - (Vector2)screenCenter;
        
        // Converts screen pixels to texture pixels by the height ratio. For example, an offset of
        // 100 on a 1080-pixel screen with a 540-pixel texture becomes 50.
        newArrowScreenSpacePos = newArrowScreenSpacePos / Screen.height * textureSize.y;
        initialArrowScreenSpacePos = initialArrowScreenSpacePos / Screen.height * textureSize.y;

        // The texture center is taken relative to the page item, then ComponentScale is divided
        // out. Outside rendering, the page-view zoom is divided out as well, so both arrow ends
        // share the page's unscaled space.
        Vector2 texturePosInScreenSpace = (Vector2)UICamera.mainCamera.WorldToScreenPoint(m_texture.cachedTransform.TransformPoint(m_texture.localCenter) - ParentCalloutItem.ParentStepItem.ParentSlot.ParentPageItem.transform.position) - (Vector2)screenCenter;
        texturePosInScreenSpace /= ComponentScale;
        if (IsForRendering == false)
        {
            texturePosInScreenSpace /= Ins_PageDesign_PageItem.CurrentPageViewScale;
        }

        //Viewport에서 textrue가 가진 offset 만큼 이동함
        initialArrowScreenSpacePos += texturePosInScreenSpace;
        newArrowScreenSpacePos += texturePosInScreenSpace;

        // On first placement, point 0 goes to the displaced part (where the arrow head points) and
        // the last point goes to the original part position. Both are stored for later comparison.
        if (bufferExchangeData.IsInitializedArrowPosition == false)
        {
            bufferExchangeData.IsInitializedArrowPosition = true;

            //출력물에서 arrow의 화살표가 향하는 좌표와 stL파트가 놓인 좌표
            bufferExchangeData.ArrowItemData.ReplacePoint(0, newArrowScreenSpacePos);
            bufferExchangeData.ArrowItemData.ReplacePoint(bufferExchangeData.ArrowItemData.PointList.Count - 1, initialArrowScreenSpacePos);

            bufferExchangeData.PrevScreenSpacePartStart = newArrowScreenSpacePos;
            bufferExchangeData.PrevScreenSpacePartEnd = initialArrowScreenSpacePos;
            bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
        }
        // 출력 직전 기존 arrow의 endPoint 위치와 새로 생성된 arrow의 staringPointt 가 다를 때, arrow프리팹의 snapPoint 를 강제로 재구성한다.
        else if (ParentCalloutItem.ComponentScale == 1 && IsForRendering == false)
        {
            Vector2 pointDisplacementStart;
            Vector2 pointDisplacementEnd;
            Vector2 pointDisplacementMiddle;
            if (bufferExchangeData.IsInitializedPrevScrrenSpacePart)
            {
                pointDisplacementStart = newArrowScreenSpacePos - bufferExchangeData.PrevScreenSpacePartStart;
                pointDisplacementEnd = initialArrowScreenSpacePos - bufferExchangeData.PrevScreenSpacePartEnd;
                    
                pointDisplacementMiddle = (pointDisplacementStart + pointDisplacementEnd) / 2;
            }
            else            
            {
                // With no stored positions yet, nothing moves on this pass. The current positions
                // become the baseline.
                pointDisplacementStart = Vector2.zero;
                pointDisplacementEnd = Vector2.zero;
                pointDisplacementMiddle = Vector2.zero;

                bufferExchangeData.IsInitializedPrevScrrenSpacePart = true;
            }

            bufferExchangeData.PrevScreenSpacePartStart = newArrowScreenSpacePos;
            bufferExchangeData.PrevScreenSpacePartEnd = initialArrowScreenSpacePos;

            for (int i = 0; i < bufferExchangeData.ArrowItemData.PointList.Count; i++)
            {
                if (i == 0)
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, pointDisplacementStart);
                }
                else if (i == bufferExchangeData.ArrowItemData.PointList.Count - 1)
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, pointDisplacementEnd);
                }
                else
                {
                    bufferExchangeData.ArrowItemData.MovePoint(i, pointDisplacementMiddle);
                }
            }
        }
        
        // 값이 0일땐 Arrow는 엎어져있다 
        bufferExchangeData.ArrowItemData.IsVisible = !bufferExchangeData.IsZeroDisplacement;
    }
    void UpdateSelectionState()
    {
        // The flag is cleared first. While rendering, the overlay is left exactly as it is.
        IsNeedUpdateSelectionState = false;

        if (IsForRendering == false)
        {
            if (IsSelected || IsHover)
            {
                m_GameObject_OverlayPanel.SetActive(true);
            }
            else
            {
                m_GameObject_OverlayPanel.SetActive(false);
            }
        }
    }
}
