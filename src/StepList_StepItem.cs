/*
 * A Unity row for one step in a step list, backed by a StepList_StepItemMeta that holds the step's
 * collapsed, selected, enabled, depth and title state. Assigning StepItemMeta links row and meta
 * both ways and flags the meta. The meta's UpdateState then calls UpdateAll, which redraws the
 * collapse icon, action buttons, title text, indentation and colours. UpdateAll does nothing until
 * Start has gathered components and wired the UI events. Title pointer events go to the drag-drop
 * component, the list and the hover logic, while the edit, camera and trash buttons change the
 * step's description, camera rotation or existence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StepList_StepItem : MonoBehaviour
{
    // Fields
    private StepList_StepItemMeta m_stepItemMeta;
    private UIDragDropItem_StepList_Item dragDropItem;

    // Properties
    public StepList_StepItemMeta StepItemMeta
    {
        get => m_stepItemMeta;
        // The old meta is unlinked only if it still points to this row, so a meta already taken by
        // another row keeps its link. The new meta is flagged so its UpdateState refreshes this
        // row.
        set
        {
            if (m_stepItemMeta == value)
                return;

            if (m_stepItemMeta != null && m_stepItemMeta.StepItem == this)
                m_stepItemMeta.StepItem = null;

            m_stepItemMeta = value;

            if (m_stepItemMeta != null)
            {
                m_stepItemMeta.StepItem = this;
                m_stepItemMeta.IsNeedUpdateState = true;
            }
        }
    }

    public StepList_SubModelItem ParentModelItem { get; set; }
    /// <summary>
    /// These pass-through properties read StepItemMeta directly, so they need a meta to be assigned
    /// first.
    /// </summary>
    public bool IsCollapsed { get => StepItemMeta.IsCollapsed; set => StepItemMeta.IsCollapsed = value; }
    public bool IsEnabled => StepItemMeta.IsEnabled;
    public bool IsSelected
    {
        get => StepItemMeta.IsSelected;
        set
        {
            if (StepItemMeta.IsSelected == value)
                return;

            StepItemMeta.IsSelected = value;
        }
    }

    public string Title
    {
        get
        {
            if (title_tr == null)
                getComponents();

            return title_Widget.GetComponent<UILabel>().text;
        }
        set
        {
            if (title_tr == null)
                getComponents();

            title_Widget.GetComponent<UILabel>().text = value;
        }
    }

    public int Depth { get => StepItemMeta.Depth; set => StepItemMeta.Depth = value; }
    public StepList_PartItemMeta LastPartItemMeta
    {
        get
        {
            // Returns null for a step with no part metas, otherwise the last one in list order.
            if (StepItemMeta.SubItemMetaList.Count == 0)
                return null;

            return StepItemMeta.SubItemMetaList[StepItemMeta.SubItemMetaList.Count - 1];
        }
    }

    public LDrawStep Step { get => StepItemMeta.Step; set => StepItemMeta.Step = value; }

    // Double click handling
    private void OnDoubleClickTitle(GameObject obj)
    {
        // A double-click replaces the scene selection with every LDrawPart directly in this step,
        // skipping other primitive types.
        LDrawStep step = Step;
        SelectionManager.Instance.clearSelection();

        foreach (LDrawPrimitive primitive in step.SubPrimitives)
        {
            if (primitive is LDrawPart)
                SelectionManager.Instance.addToSelection(primitive as LDrawPart);
        }
    }

    // Handle clicked title
    private void OnClickTitle(GameObject obj)
    {
        StepList.current.HandleOnClickStep(StepItemMeta);
        // NGUI reports the right mouse button as touch ID -2. A right-click re-sends OnClick to
        // the components on this GameObject after the list has handled the click.
        if (UICamera.currentTouchID == -2)
            base.SendMessage("OnClick");
    }

    public SBButton m_EditBtn;
    public UIWidget m_EditWidget;
    public SBButton m_CameraBtn;
    public UIWidget m_CameraWidget;
    public SBButton m_TrashBtn;
    public UIWidget m_TrashWidget;
    public Transform title_tr;
    public UIWidget title_Widget;

    private void OnHoverTitle(GameObject obj, bool isOver)
    {
        // If the pointer is on the row or on one of its three buttons, the row counts as hovered
        // even when the event reports leaving. This keeps the buttons visible while the pointer
        // moves from the title onto them.
        if ((UICamera.currentTouch == null || (UICamera.currentTouch.current != this
            && UICamera.currentTouch.current != m_TrashBtn.gameObject
            && UICamera.currentTouch.current != m_CameraBtn.gameObject
            && UICamera.currentTouch.current != m_EditBtn.gameObject)))
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            buttonColor2.SetState(SBButtonColor.State.Normal, false);
            SelectionManager.Instance.PointingBrick = null;
        }
        else { isOver = true; }

        // The title collider acts as the enabled flag, because UpdateEnableState toggles it. A
        // disabled row shows Disabled colours and hides edit and trash.
        if (title_tr.GetComponent<Collider>().enabled)
        {
            if (isOver)
            {
                buttonColor.SetState(SBButtonColor.State.Hover, false);
                buttonColor2.SetState(SBButtonColor.State.Hover, false);
            }
            else if (StepItemMeta.IsSelected)
            {
                buttonColor.SetState(SBButtonColor.State.Pressed, false);
                buttonColor2.SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                buttonColor.SetState(SBButtonColor.State.Normal, false);
                buttonColor2.SetState(SBButtonColor.State.Normal, false);
            }

            // Edit and trash show only while hovered. The camera button's visibility is set
            // separately in UpdateActionIcons.
            m_EditBtn.gameObject.SetActive(isOver);
            m_TrashBtn.gameObject.SetActive(isOver);
        }
        else
        {
            m_EditBtn.gameObject.SetActive(false);
            m_TrashBtn.gameObject.SetActive(false);
            buttonColor.SetState(SBButtonColor.State.Disabled, false);
            buttonColor2.SetState(SBButtonColor.State.Disabled, false);
        }
        UpdateActionIcons();
    }

    private void UpdateActionIcons()
    {
        // The camera button is shown only when the show-by-step preference is on and the step is
        // enabled. Its checked state tracks whether the step has camera control info in either
        // case.
        if (Preferences.Instance.BelleMexConfig.IsShowByStep && IsEnabled)
        {
            m_CameraBtn.gameObject.SetActive(true);
        }
        else
        {
            m_CameraBtn.gameObject.SetActive(false);
        }
        m_CameraBtn.IsChecked = (Step.CameraControlInfo != null);
    }

    private void OnDrag(GameObject obj, Vector2 delta)
    {
        dragDropItem.OnDrag(delta);
    }

    private void OnPress(GameObject obj, bool isPressed)
    {
        dragDropItem.OnPress(isPressed);
    }

    private void OnDragStart(GameObject obj)
    {
        dragDropItem.OnDragStart();
    }

    private void OnDragEnd(GameObject obj)
    {
        dragDropItem.OnDragEnd();
    }

    private void OnSelectMenuItem(SBMenuItem item)
    {
        // Menu entries are matched on their OriginalText, so these strings must match the popup
        // items exactly.
        if(item.OriginalText.Equals("Delete"))
        {
            MenuHandler.Current.HandleRemoveStep(null);
        }
        else if(item.OriginalText.Equals("Set Rotation"))
        {
            SetCameraAngleWindow.Instantiate(Step);
        }
        else if(item.OriginalText.Equals("Clear Rotation"))
        {
            Step.RemoveCameraRotation();
            // After clearing the rotation, the camera button is dimmed to alpha 0.3, as a
            // right-click on it does.
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, 0.3f);
        }
    }

    // Handle step collapsing signal
    bool m_isStarted;
   
    public UISprite uiSpriteIndicator;
    private void UpdateCollapsingIcon()
    {
        // Before Start, the sprite reference has not been enabled and the handlers are not wired,
        // so the icon update is skipped.
        if (m_isStarted == false)
            return;

        if (IsCollapsed)
        {
            uiSpriteIndicator.spriteName = "expand-collapsed";
        }
        else
        {
            uiSpriteIndicator.spriteName = "expand-down";
        }
    }

    SBButtonColor buttonColor, buttonColor2;
    private void UpdateSeletedState(bool isSelected)
    {
        // A disabled row keeps its Disabled colours; selection does not override them.
        if (!IsEnabled)
            return;

        if (buttonColor == null)
            getComponents();

        if (isSelected)
        {
            buttonColor.SetState(SBButtonColor.State.Pressed, false);
            buttonColor2.SetState(SBButtonColor.State.Pressed, false);
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            buttonColor2.SetState(SBButtonColor.State.Normal, false);
        }
    }

    /// <summary>
    /// Besides the colours, this toggles the title collider, which stops title events and is the
    /// flag OnHoverTitle reads.
    /// </summary>
    private void UpdateEnableState(bool enable)
    {
        if (buttonColor == null)
            getComponents();

        if(!enable)
        {
            buttonColor.SetState(SBButtonColor.State.Disabled, false);
            buttonColor2.SetState(SBButtonColor.State.Disabled, false);
            title_tr.GetComponent<Collider>().enabled = false;
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            buttonColor2.SetState(SBButtonColor.State.Normal, false);
            title_tr.GetComponent<Collider>().enabled = true;
        }
    }

    private void UpdateTitleText()
    {
        // Example: a meta title "Step 3" with Desc "Base" gives "Step 3: Base", and a null or
        // empty Desc gives "Step 3".
        Title = StepItemMeta.Title + (string.IsNullOrEmpty(Step.Desc) ? string.Empty : ": " + Step.Desc);
    }

    public void UpdateButtonAndTextColor()
    {
        if (m_isStarted == false)
            return;

        // The enable state is applied first, so an enabled selected row ends as Pressed. A
        // disabled row stays Disabled because UpdateSeletedState returns early.
        UpdateEnableState(IsEnabled);
        UpdateSeletedState(IsSelected);
    }

    public bool UpdateAll()
    {
        // Returning false leaves the meta's IsNeedUpdateState set, so the update is tried again
        // later.
        if (m_isStarted == false)
            return false;

        UpdateCollapsingIcon();
        UpdateActionIcons();
        UpdateTitleText();


        // Indentation grows by 15 per depth level. For depth 2, the indicator spans 46 to 60 and
        // the title starts at 68.
        uiSpriteIndicator.leftAnchor.absolute = 16 + StepItemMeta.Depth * 15;
        uiSpriteIndicator.rightAnchor.absolute = 30 + StepItemMeta.Depth * 15;

        title_Widget.leftAnchor.absolute = 38 + StepItemMeta.Depth * 15;

        // Anchors are recomputed right after their offsets change so the new indentation takes
        // effect immediately.
        title_Widget.UpdateAnchors();
        uiSpriteIndicator.UpdateAnchors();
        m_CameraWidget.UpdateAnchors();
        m_TrashWidget.UpdateAnchors();
        UpdateButtonAndTextColor();

        return true;
    }

    // Handle camera update signal
    void OnHandleClickCameraSprite()
    {
        // A right-click clears the step's camera rotation and dims the button to alpha 0.3. Any
        // other click stores the current viewport's orbit rotation and restores full alpha.
        if (UICamera.currentTouchID == -2)
        {
            Step.RemoveCameraRotation();
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, 0.3f);
        }
        else
        {
            Step.ApplyCurrentCameraRotation(ViewportsManager.Instance.CurrentViewport.OrbitControl);
            m_CameraBtn.defaultColor = new Color(m_CameraBtn.defaultColor.r, m_CameraBtn.defaultColor.g, m_CameraBtn.defaultColor.b, 1);
        }
    }

    // Handle desc update signal
    void OnHandleClickEdit()
    {
        TextInputWindow win = TextInputWindow.Instantiate("Description: ", "Step Description", Step.Desc);
        // The description changes only on submit. Submitting marks the loaded file modified and
        // rebuilds the title.
        win.onSubmit += (text) =>
        {
            Step.Desc = text;
            BelleMex.Instance.LoadedFile.IsModified = true;
            UpdateTitleText();
        };
    }

    // Handle remove signal
    void OnHandleClickTrash()
    {
        // Both the list's and the scene's selections are cleared before the step is removed
        // through the wrapper.
        if (StepItemMeta != null)
        {
            if (StepList.current != null)
                StepList.current.clearSelctingStepList();
            SelectionManager.Instance.clearSelection();
            BelleMexWrapper.Instance.removeStep(StepItemMeta.Step);
        }            
    }

    void OnHandleChangedShowByStep()
    {
        UpdateActionIcons();
    }

    void initEventHandler()
    {
        // Toggling IsCollapsed on the meta raises its collapse event and flags an update, and the
        // icon changes on the next UpdateAll.
        uiSpriteIndicator.GetComponent<UIEventListener>().onClick += (obj) => { IsCollapsed = !IsCollapsed; };

        var handler = title_tr.GetComponent<UIEventListener>();
        // Drag and press handlers are assigned with =, replacing earlier ones, while click, hover
        // and double-click are added with +=.
        handler.onDragStart = OnDragStart;
        handler.onDragEnd = OnDragEnd;
        handler.onPress = OnPress;
        handler.onDrag = OnDrag;
        handler.onClick += OnClickTitle;
        handler.onHover += OnHoverTitle;
        handler.onDoubleClick += OnDoubleClickTitle;
        GetComponent<SBPopupListRoot>().onSelectMenuItem += OnSelectMenuItem;
        // The three buttons also send their hover to OnHoverTitle, so the row stays in the hover
        // state while the pointer is over them.
        m_EditBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;
        m_CameraBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;
        m_TrashBtn.GetComponent<UIEventListener>().onHover += OnHoverTitle;

        EventDelegate.Add(m_EditBtn.onClick, OnHandleClickEdit);
        EventDelegate.Add(m_CameraBtn.onClick, OnHandleClickCameraSprite);
        EventDelegate.Add(m_TrashBtn.onClick, OnHandleClickTrash);
        // This preference subscription is removed in OnDestroy.
        EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedShowByStep, OnHandleChangedShowByStep);
    }

    void getComponents()
    {
        title_Widget.enabled = true;
        dragDropItem = GetComponent<UIDragDropItem_StepList_Item>();
        uiSpriteIndicator.enabled = true;

        this.buttonColor = GetComponent<SBButtonColor>();
        // This GameObject must carry at least two SBButtonColor components, both of which are
        // driven together.
        this.buttonColor2 = GetComponents<SBButtonColor>()[1];
    }

    // Business logic
    void Start()
    {
        // Components are gathered before handlers are wired and action icons are set once. Only
        // then is the row marked started, so UpdateAll calls before this point return false.
        getComponents();
        initEventHandler();
        OnHandleChangedShowByStep();

        // mark as started
        m_isStarted = true;
    }

    void OnDestroy()
    {
        // The meta's back-link is cleared only if it still points to this row, as in the
        // StepItemMeta setter.
        if(m_stepItemMeta != null && m_stepItemMeta.StepItem == this)
            m_stepItemMeta.StepItem = null;

        EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedShowByStep, OnHandleChangedShowByStep);
    }
}
