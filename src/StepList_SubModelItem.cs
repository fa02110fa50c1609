/*
 * Drives one row of the step-list tree that stands for a submodel part. The row shows a title, an
 * indented folder icon for expand and collapse, and lock, hide and trash buttons, and it turns
 * clicks, hovers and popup-menu choices into calls on the editor singletons. The real state lives
 * in a bound StepList_SubModelItemMeta: setting SubModelItemMeta links the two both ways and flags
 * the meta, and the meta later calls UpdateAll to redraw the row. Drops are reported through the
 * public delegates, while drag gestures on the title are forwarded to the
 * UIDragDropItem_StepList_Item on the same object. Start must run first, because it caches
 * components and wires handlers, and the update methods do nothing until it sets m_isStarted.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class StepList_SubModelItem : MonoBehaviour, IStepList_PartItem 
{
    public delegate void VoidDelegate();
    public delegate void BoolDelegate(bool flag);
    public delegate void PartBoolDelegate(LDrawPart part, bool isCollapsed);
    public delegate void SubModelDelegate(StepList_SubModelItem to);
    public delegate void StepModelDelegate(StepList_StepItem from, StepList_SubModelItem to);
    public delegate void ItemDelegate(IStepList_PartItem to);

    public PartBoolDelegate onChangedCollapsing;
    public ItemDelegate onDragDropBricksToBrick;
    public ItemDelegate onClickItem;
    public VoidDelegate onUpdateLayout;
    public SubModelDelegate onDragDropBricksToStep;
    public StepModelDelegate onDragDropStepsToSubModel;

    bool m_isStarted = false;

    public Transform title_tr;
    public UILabel m_title_Label;
    
    public Collider title_Collider;

    public SBButton m_TrashButton;
	public SBButton m_HideButton;
    public SBButton m_LockButton;

    UIWidget m_TrashWidget;
    UIWidget m_HideWidget;
    UIWidget m_LockWidget;

    public UISprite uiSpriteExpand;    
    public UISprite uiSpriteExpand_Background;

    SBButtonColor buttonColor;
    SBButtonColor buttonColor2;
    UIDragDropItem_StepList_Item dragDropItem;

    StepList_SubModelItemMeta m_subModelItemMeta;

    bool m_IsHover = false;

    public Transform Transform { get { return transform; } }

    /// <summary>
    /// Accepts only StepList_SubModelItemMeta values and ignores any other meta type, leaving the
    /// field as it was. Unlike SubModelItemMeta, this setter neither sets the meta's PartItem
    /// back-link nor flags it for update.
    /// </summary>
    public StepList_PartItemMeta PartItemMeta
    {
        get { return m_subModelItemMeta; }
        set
        {
            if (value is StepList_SubModelItemMeta)
            {
                m_subModelItemMeta = (StepList_SubModelItemMeta)value;
            }
        }
    }

    /// <summary>
    /// Binds this row to a meta both ways. The old meta's PartItem is cleared only if it still
    /// points here, so a meta already taken over by another row keeps its new owner. The new meta
    /// is flagged IsNeedUpdateState so that it calls UpdateAll on this row, and assigning the same
    /// meta again returns early without re-flagging.
    /// </summary>
    public StepList_SubModelItemMeta SubModelItemMeta
    {
        get { return m_subModelItemMeta; }
        set
        {
            if (m_subModelItemMeta == value)
            {
                return;
            }

            if (m_subModelItemMeta != null && m_subModelItemMeta.PartItem == this)
            {
                m_subModelItemMeta.PartItem = null;
            }

            m_subModelItemMeta = value;

            if (m_subModelItemMeta != null)
            {
                m_subModelItemMeta.PartItem = this;
                m_subModelItemMeta.IsNeedUpdateState = true;
            }
        }
    }

    /// <summary>
    /// A meta must be bound, since the part is read through PartItemMeta.
    /// </summary>
    public LDrawPart Part
    {
        get { return PartItemMeta.Part; }
    }

    /// <summary>
    /// Reads and writes the label directly, so a value set here is replaced by the meta's Title the
    /// next time UpdateAll runs updateText.
    /// </summary>
    public string Title
    {
        get
        {
            if (title_tr == null)
            {
                getComponents();
            }
            
            return m_title_Label.text;
        }
        set
        {
            if (title_tr == null)
            {
                getComponents();
            }

            m_title_Label.text = value;            
        }
    }

    public bool IsLock
    {
        get { return SubModelItemMeta.IsLock; }
        set { SubModelItemMeta.IsLock = value; }
    }

    private void OnClickCollapse(GameObject obj)
    {
        SubModelItemMeta.IsCollapsed = !SubModelItemMeta.IsCollapsed;
    }	

    /// <summary>
    /// Toggles the visibility of this row's part alone, not of the selection, based on its current
    /// IsHided flag.
    /// </summary>
    private void OnClickHide()
    {
        List<LDrawPart> target = new List<LDrawPart>();
        target.Add(Part);

        if (Part.IsHided)
        {
            BelleMexWrapper.Instance.showBricks(target);
        }
        else
        {
            BelleMexWrapper.Instance.hideBricks(target);
        }
    }

    /// <summary>
    /// Leaves the lock flag itself unchanged. It resets editing to the root and, when the meta is
    /// locked, enters editing level by level down to this part, then sets the collapse state.
    /// </summary>
    private void OnClickLock()
    {
        // Reset to root.
        SubModelEditingManager.Instance.EditingPart = null;

        if (SubModelItemMeta.IsLock)
        {
            List<LDrawPart> unlinkedBricks = new List<LDrawPart>();
            // Walks up from this meta through its parent step and that step's parent model until
            // it reaches the meta with no Part. Inserting at index 0 keeps the outermost part
            // first: for this row C inside B inside A, the list ends as [A, B, C].
            for (StepList_PartItemMeta psub = PartItemMeta; psub.Part != null; psub = psub.ParentStepItemMeta.ParentModelItemMeta)
            {
                unlinkedBricks.Insert(0, psub.Part);
            }

            // EditingPart is set once per level from the outermost inward, so in the example
            // editing goes to A, then B, then C.
            for (int i = 0; i < unlinkedBricks.Count; i++)
            {
                SubModelEditingManager.Instance.EditingPart = unlinkedBricks[i];
            }
        }

        // unlock -> expand
        // lock -> collapse

        if (!SubModelItemMeta.IsLock) // set to lock
        {
            // Collapses an unlocked meta and expands a locked one. IsLock is read again here,
            // after the EditingPart assignments above.
            SubModelItemMeta.IsCollapsed = true;
        }
        else
        {
            SubModelItemMeta.IsCollapsed = false;
        }
    }

    /// <summary>
    /// Clears both the step-list selection and the scene selection before the part is removed, so
    /// neither refers to the removed brick afterwards.
    /// </summary>
    public void OnClickDelete()
    {
        if (StepList.current != null)
        {
            StepList.current.clearSelctingStepList();
        }        
        SelectionManager.Instance.clearSelection();
        BelleMexWrapper.Instance.removeBrick(Part);
    }	

    /// <summary>
    /// Each of the three drop methods only forwards to its delegate with this row as the target,
    /// and nothing happens when no handler is assigned.
    /// </summary>
    public void dropStep(StepList_StepItem dragItem)
    {
        if (onDragDropStepsToSubModel != null)
        {
            onDragDropStepsToSubModel(dragItem, this);
        }        
    }
    
    public void dropBrickItems()
    {
        if (onDragDropBricksToStep != null)
        {
            onDragDropBricksToStep(this);
        }
    }

    public void dropItems()
    {
        if (onDragDropBricksToBrick != null)
        {
            onDragDropBricksToBrick(this);
        }
    }

    /// <summary>
    /// Lets the step list handle the click for this meta. SendMessage then calls any OnClick method
    /// on the components of this GameObject.
    /// </summary>
    private void OnClickTitle(GameObject obj)
    {
        StepList.current.HandleOnClickPart(PartItemMeta);
        SendMessage("OnClick");
    }

    /// <summary>
    /// This handler is shared by the title and the hide and trash buttons, so moving the pointer
    /// from the title onto one of those buttons is not treated as leaving the row.
    /// </summary>
    private void OnHoverTitle(GameObject obj, bool isOver)
    {
        if (isOver && PartItemMeta != null)
        {            
            SelectionManager.Instance.PointingBrick = Part;
        }
        else if ((UICamera.currentTouch == null) ||
            ((UICamera.currentTouch.current != this &&
            UICamera.currentTouch.current != m_HideButton.gameObject &&
            UICamera.currentTouch.current != m_TrashButton.gameObject &&
            UICamera.currentTouch.current != m_LockButton.gameObject)))
        {
            // Reached when the pointer left and no touch is active, or when the active touch is
            // over neither this row nor its buttons. The row drops its hover look and stops
            // pointing at the part.
            buttonColor.SetState(SBButtonColor.State.Normal, false);
            buttonColor2.SetState(SBButtonColor.State.Normal, false);
            SelectionManager.Instance.PointingBrick = null;
        }
        else
        {
            // The pointer left one part of the row, but the touch is still on the row, so the row
            // still counts as hovered.
            isOver = true;
        }

        m_IsHover = isOver;
        // A disabled title collider means the meta is not enabled (see updateButtonAndTextColor),
        // and that overrides the hover and selection colors.
        if (title_tr.GetComponent<Collider>().enabled)
        {
            if (isOver)
            {
                buttonColor.SetState(SBButtonColor.State.Hover, false);
                buttonColor2.SetState(SBButtonColor.State.Hover, false);
            }
            else
            {
                if (Part.IsSelected)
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
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Disabled, false);
            buttonColor2.SetState(SBButtonColor.State.Disabled, false);
        }

        // Hover changes which action buttons are visible, so they are refreshed on every hover
        // event.
        UpdateActionIcons();
    }

    /// <summary>
    /// The drag and press methods forward title gestures to the drag-drop component and rely on
    /// getComponents having cached it.
    /// </summary>
    void OnDrag(GameObject obj, Vector2 delta)
    {        
        dragDropItem.OnDrag(delta);
    }

    void OnPressTitle(GameObject obj, bool isPressed)
    {        
        OnPress(isPressed);
    }

    void OnPress(bool isPressed)
    {
        dragDropItem.OnPress(isPressed);
    }

    void OnDragStart(GameObject obj)
    {
        dragDropItem.OnDragStart();
    }

    void OnDragEnd(GameObject obj)
    {
        dragDropItem.OnDragEnd();
    }

    /// <summary>
    /// Colors both SBButtonColor components: disabled when the meta is not enabled, otherwise
    /// pressed for a selected part and normal for an unselected one. The title and hide-button
    /// colliders follow the enabled flag, so a disabled row takes no clicks or hovers on them.
    /// </summary>
    public void updateButtonAndTextColor()
    {
        if (!m_isStarted)
        {
            return;
        }

        if (Part == null)
        {
            return;
        }

        if (buttonColor == null)
        {
            getComponents();
        }

        if (PartItemMeta.IsEnabled)
        {
            if (Part.IsSelected)
            {
                buttonColor.SetState(SBButtonColor.State.Pressed, false);
                buttonColor2.SetState(SBButtonColor.State.Pressed, false);
            }
            else
            {
                buttonColor.SetState(SBButtonColor.State.Normal, false);
                buttonColor2.SetState(SBButtonColor.State.Normal, false);
            }

            title_Collider.enabled = true;
            m_HideButton.transform.GetComponent<Collider>().enabled = true;
        }
        else
        {
            buttonColor.SetState(SBButtonColor.State.Disabled, false);
            buttonColor2.SetState(SBButtonColor.State.Disabled, false);
            title_Collider.enabled = false;
            m_HideButton.transform.GetComponent<Collider>().enabled = false;
        }
    }
      
    /// <summary>
    /// The lock button shows when the meta is unlocked or hovered, and it is checked while
    /// unlocked. The hide button shows only when the meta is locked and either hidden or hovered.
    /// The trash button shows only when locked and hovered. For a locked, unhovered, visible part
    /// all three are hidden.
    /// </summary>
    private void UpdateActionIcons()
    {
        m_LockButton.gameObject.SetActive(!SubModelItemMeta.IsLock || m_IsHover);
        m_LockButton.IsChecked = !SubModelItemMeta.IsLock;

        m_HideButton.gameObject.SetActive((Part.IsHided || m_IsHover) && SubModelItemMeta.IsLock);
        m_HideButton.IsChecked = Part.IsHided;

        m_TrashButton.gameObject.SetActive(m_IsHover && SubModelItemMeta.IsLock);

        // Widgets are cached on first use, and their anchors are updated after the SetActive calls
        // so that each button's layout follows its new visibility.
        if (m_HideWidget == null)
        {
            m_HideWidget = m_HideButton.GetComponent<UIWidget>();
        }
        m_HideWidget.UpdateAnchors();

        if (m_TrashWidget == null)
        {
            m_TrashWidget = m_TrashButton.GetComponent<UIWidget>();
        }
        m_TrashWidget.UpdateAnchors();

        if (m_LockWidget == null)
        {
            m_LockWidget = m_LockButton.GetComponent<UIWidget>();
        }
        m_LockWidget.UpdateAnchors();
    }

    /// <summary>
    /// Uses the folder sprite when collapsed and the open folder when expanded, with the icon and
    /// its background taking the same name.
    /// </summary>
    private void UpdateExpandingIcon()
    {
        if (!m_isStarted)
        {
            return;
        }

        if (m_subModelItemMeta.IsCollapsed)
        {
            // isExpand == false
            uiSpriteExpand.spriteName = "folder";
            uiSpriteExpand_Background.spriteName = "folder";
        }
        else
        {
            uiSpriteExpand.spriteName = "folder-open";
            uiSpriteExpand_Background.spriteName = "folder-open";
        }
    }

    /// <summary>
    /// Normalizes the name before use: it trims the ends, round-trips the text through UTF-8 and
    /// collapses runs of spaces, so '  red   car ' becomes 'red car'. The loop repeats because one
    /// Replace pass turns three spaces into two.
    /// </summary>
    void OnSubmitRenameSubModel(string text)
    {
        text = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text.Trim()));
        while (text.Contains("  "))
        {
            text = text.Replace("  ", " ");
        }

        // Does nothing when ModelLibrary says the name is not new.
        if (ModelLibrary.Instance.isNewFileName(text))
        {
            // A model used by more than one part in the world asks first. Yes unlinks this part
            // and then renames its model, and No renames the shared model for all its users. The
            // normalized text is captured by the callback.
            if (Part.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                var yesNoWin = YesNoWindow.Instantiate("The selected is a linked SubModel. Do you want to rename \n" +
                    "the selected only? It'll unlink the selected SubModel.",
                    "Rename a Linked SubModel",
                    "Yes",
                    "No, rename all");
                yesNoWin.onSubmit = (isYes) =>
                {
                    if (isYes)
                    {
                        BelleMexWrapper.Instance.unlinkSubModel(Part, true);
                        BelleMexWrapper.Instance.renameModel(Part.Model, text);
                    }
                    else
                    {
                        BelleMexWrapper.Instance.renameModel(Part.Model, text);
                    }
                };
            }
            else
            {
                BelleMexWrapper.Instance.renameModel(Part.Model, text);
            }
        }
    }
    
    /// <summary>
    /// itemHistory runs from the top-level entry at index 0 to the chosen leaf. The leaf's
    /// OriginalText picks the action, and for MoveTo the root entry picks the target step. Delete,
    /// Hide, Show and MoveTo act on SelectionManager's selecting lists, and Rename prefills from
    /// its header brick, rather than acting on this row's part; only View uses this row's model.
    /// </summary>
    void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {        
        if (itemHistory.Count == 0)
        {
            return;
        }

        SBMenuItem rootItem = itemHistory[0];
        SBMenuItem lastItem = itemHistory[itemHistory.Count - 1];

        switch (lastItem.OriginalText)
        {
            case "View":
                {
                    BelleMex.Instance.LoadedFile.ActiveModel = Part.Model;
                }
                break;
            case "Copy":
                {
                    CopyNPasteManager.Instance.Copy(false); // not with sub models
                }
                break;
            case "Rename":
                {
                    var textInputWindow = TextInputWindow.Instantiate("New submodel name", "Rename submodel");
                    textInputWindow.DefaultText = SelectionManager.Instance.HeaderBrick.Model.ModelName;
                    // isNewFileName is set as the window's checker, and OnSubmitRenameSubModel
                    // checks it again on the normalized text.
                    textInputWindow.onSubmit += OnSubmitRenameSubModel;
                    textInputWindow.textChecker = ModelLibrary.Instance.isNewFileName;
                }
                break;
            case "Delete":
                {
                    BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
                }
                break;
            case "Hide":
                {
                    BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);                    
                }
                break;
            case "Show":
                {
                    BelleMexWrapper.Instance.showBricks(SelectionManager.Instance.SelectingList);
                }
                break;

            case "MoveTo":
                {
                    // A root entry of "New Step" appends an empty step and moves the sorted
                    // selection into it.
                    if (rootItem.OriginalText == "New Step")
                    {
                        var addedStep = BelleMexWrapper.Instance.addEmptyStep(false);
                        BelleMexWrapper.Instance.updateStepInfo(addedStep, SelectionManager.Instance.SortedSelectingList);
                    }
                    else
                    {
                        // Otherwise the root entry is read as a word, a space and a 1-based
                        // number, so "Step 3" selects Steps[2]. The step comes from the model
                        // being edited if there is one, and from the active model otherwise.
                        LDrawStep targetStep = null;
                        if (SubModelEditingManager.Instance.IsEditingPart)
                        {
                            targetStep = SubModelEditingManager.Instance.EditingPart.Model.Steps[int.Parse(rootItem.OriginalText.Split(' ')[1]) - 1];
                        }
                        else
                        {
                            targetStep = BelleMex.Instance.LoadedFile.ActiveModel.Steps[int.Parse(rootItem.OriginalText.Split(' ')[1]) - 1];
                        }

                        // The step's current parts come first and the selection is appended after
                        // them, so the step keeps its parts and gains the selected ones.
                        var mergedList = new List<LDrawPart>(targetStep.SubParts);
                        mergedList.AddRange(SelectionManager.Instance.SortedSelectingList);

                        BelleMexWrapper.Instance.updateStepInfo(targetStep, mergedList);
                    }
                }
                break;
        }
    }

    private void updateText()
    {
        m_title_Label.text = PartItemMeta.Title;
    }

    /// <summary>
    /// Indents 15 units per depth level. At depth 2 the expand icon spans 31 to 45 and the label
    /// starts at 53.
    /// </summary>
    private void UpdateLayout()
    {
        uiSpriteExpand.leftAnchor.absolute = 1 + PartItemMeta.Depth * 15;
        uiSpriteExpand.rightAnchor.absolute = 15 + PartItemMeta.Depth * 15;

        m_title_Label.leftAnchor.absolute = 23 + PartItemMeta.Depth * 15;
        m_title_Label.UpdateAnchors();
        
        uiSpriteExpand.UpdateAnchors();
     }


    /// <summary>
    /// Redraws the whole row from the meta. It returns false before Start, so
    /// StepList_SubModelItemMeta.UpdateState keeps IsNeedUpdateState set and tries again later.
    /// </summary>
    public bool UpdateAll()
    {
        if (!m_isStarted)
        {
            return false;
        }

        UpdateActionIcons();
        UpdateExpandingIcon();
        UpdateLayout();
        updateText();
        updateButtonAndTextColor();
        return true;
    }

    private void initEventHandler()
    {
        EventDelegate.Add(m_HideButton.onClick, OnClickHide);
        EventDelegate.Add(m_LockButton.onClick, OnClickLock);                
        EventDelegate.Add(m_TrashButton.onClick, OnClickDelete);
        m_HideButton.GetComponent<UIEventListener>().onHover += OnHoverTitle;
        m_TrashButton.GetComponent<UIEventListener>().onHover += OnHoverTitle;

        // Collapsing through the folder icon is ignored while no StepList is current.
        uiSpriteExpand.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                if (StepList.current == null)
                {
                    return;                
                }          

                SubModelItemMeta.IsCollapsed = !SubModelItemMeta.IsCollapsed;
            };

        // The drag, press and hover handlers are assigned with '=' and replace any earlier ones,
        // while onClick is added with '+='.
        UIEventListener title_UIEventListener = title_tr.GetComponent<UIEventListener>();
        
        // Drag/Drop

        title_UIEventListener.onDragStart = OnDragStart;
        title_UIEventListener.onDragEnd = OnDragEnd;
        title_UIEventListener.onPress = OnPressTitle;
        title_UIEventListener.onDrag = OnDrag;
        title_UIEventListener.onClick += OnClickTitle;
        title_UIEventListener.onHover = OnHoverTitle;

        // Menu choices come from the SBPopupListRoot on this object, together with the path of
        // items that led to each choice.
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;
    }

    

    /// <summary>
    /// Needs at least two SBButtonColor components on this GameObject, since the second one is
    /// taken by index. Also registers OnTooltip with the title's StepList_SubModelItem_Title.
    /// </summary>
    private void getComponents()
    {
        buttonColor = GetComponent<SBButtonColor>();
        buttonColor2 = GetComponents<SBButtonColor>()[1];
        dragDropItem = GetComponent<UIDragDropItem_StepList_Item>();
        title_tr.GetComponent<StepList_SubModelItem_Title>().onToolTip = OnTooltip;        
    }    

    /// <summary>
    /// Components are cached before handlers are wired because several handlers use them.
    /// m_isStarted is set last, so the update methods stay inert until both steps are done.
    /// </summary>
    void Start()
    {
        getComponents();        

        initEventHandler();

        m_isStarted = true;
    }    

    /// <summary>
    /// Only shows the part name; a call with isShow false does nothing here.
    /// </summary>
    void OnTooltip(bool isShow)
    {
        if (isShow)
        {
            if (Part != null)
            {                
                UITooltip.Show(Part.PartName);
            }
        }        
    }

    /// <summary>
    /// Clears the meta's back-link only if it still points at this row, so a meta rebound to
    /// another row is left alone.
    /// </summary>
    void OnDestroy()
    {
        if (m_subModelItemMeta != null && m_subModelItemMeta.PartItem == this)
        {
            m_subModelItemMeta.PartItem = null;
        }
    }
} 
