/*
 * Displays and edits one text item on a design page, backed by an Ins_PageDesign_TextItemMeta.
 * Events from the meta and from the page view only set dirty flags, and Update then rebuilds the
 * label and frame, the selection overlay, or the depth at most once per frame. User edits (typed
 * text, rotation by handle drag, moving and resizing, depth commands from the context menu) are
 * sent to BelleMexWrapper; for text and rotation the item data is first put back to its value from
 * before the edit. ComponentScale converts between stored millimetre sizes and on-screen pixels.
 */
using UnityEngine;

public class Ins_PageDesign_TextItem : MonoBehaviour {
    public UIWidget m_Rect;
    public GameObject m_GameObject_OverlayPanel;
    public GameObject m_GameObject_ResizeBars;
    public GameObject m_GameObject_RotationHandle;
    public UIInput m_Input;
    public BoxCollider m_Collider_Input;
    public UIEventListener m_EventListener_RotationHandle;
    public UIWidget m_MainWidget;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    public SBRoundedRect m_RoundedRect_Border;

    public Ins_PageDesign_TextItemMeta ItemMeta {
        get
        {
            return m_ItemMeta;
        }
        set
        {
            // Assigning the same meta again does nothing, so the three handlers are never attached
            // twice; a different meta moves the subscriptions over and forces a full rebuild.
            if (m_ItemMeta == value)
                return;

            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
            IsNeedUpdateAll = true;
        }
    }
    private Ins_PageDesign_TextItemMeta m_ItemMeta;
    /// <summary>
    /// TextValue captured when the input gains focus, restored into the data just before the typed
    /// text is sent on deselect.
    /// </summary>
    private string prevStringValue;
    /// <summary>
    /// Rotation captured at the start of a handle drag, restored into the data before the final
    /// angle is sent on drag end.
    /// </summary>
    private float prevFloatValue;

    private void AddEventHandler()
    {
        if (m_ItemMeta == null)
            return;

        m_ItemMeta.onChanged += HandleChanged;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    private void RemoveEventHander()
    {
        if (m_ItemMeta == null)
            return;

        m_ItemMeta.onChanged -= HandleChanged;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    private void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    private void HandleDepthChanged()
    {
        IsNeedUpdateDepth = true;
    }

    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    public Ins_PageDesign_SlotItem ParentSlot { get; set; }
    private bool IsHover { get; set; }
    public bool IsForRendering { get; set; }
    /// <summary>
    /// Stored sizes are multiplied by this in UpdateContents and UpdateBgColor and divided by it in
    /// HandleUpdateLayout, so it needs a nonzero value before the item is laid out.
    /// </summary>
    public int ComponentScale { get; set; }

    public bool IsNeedUpdateAll { 
        get {
            return m_IsNeedUpdateAll;
        }
        set {
            m_IsNeedUpdateAll = value;
        }
    }

    /// <summary>
    /// Starts true so the first Update after a meta is present performs a full rebuild.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;

    public bool IsNeedUpdateDepth { get; set; }
    public bool IsNeedUpdateSelectionState { get; set; }

    void Start()
    {
        // ItemMeta must already be assigned here, because its depth is read right after;
        // HandleSelectingComponentChanged then applies whatever selection the page already has.
        initEventListner();

        GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;

        HandleSelectingComponentChanged();
    }

    void OnDestroy()
    {
        RemoveEventHander();
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    void initEventListner()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;

        // While dragging, this rect is registered on the page item as the dragged component;
        // onDragEnd commits the new layout and then clears it.
        m_Rect.GetComponent<UIEventListener>().onDragStart += (GameObject obj) => {
            Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = m_Rect;
        };

        m_Rect.GetComponent<UIEventListener>().onDragEnd += (GameObject obj) => {
            HandleUpdateLayout();

            Ins_PageDesign_PageView.Current.m_pageItem.DraggingComponents = null;
        };

        m_Rect.GetComponent<UIEventListener>().onHover += (GameObject obj, bool isOver) => {
            
            IsHover = isOver;

            IsNeedUpdateSelectionState = true;

        };

        // A click on an unselected item selects it through the page view; a click on the selected
        // item enables the input collider and focuses the input for typing. UpdateSelectionState
        // disables the collider again once the overlay hides.
        m_Rect.GetComponent<UIEventListener>().onClick += (GameObject obj) => {
            if (ItemMeta.IsSelected)
            {
                m_Collider_Input.enabled = true;
                m_Input.isSelected = true;
            }
            else
            {
                Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
            }
        };

        // Each resize bar commits the layout when its drag ends.
        foreach (var resizeCtrl in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>())
        {
            resizeCtrl.onDragEnd += (GameObject obj) => { 
                HandleUpdateLayout();
            };

        }

        EventDelegate.Add(m_Input.onChange, () => {

        });

        EventDelegate.Add(m_Input.onSelected, () => {

            // Snapshot taken before editing begins; setting IsEditing to true also marks the meta
            // selected.
            prevStringValue = ItemMeta.ItemData.TextValue;
            ItemMeta.IsEditing = m_Input.isSelected;

        });

        EventDelegate.Add(m_Input.onDeselected, () => {
            ItemMeta.IsEditing = false;
            Ins_TextItemData textItemData = ItemMeta.ItemData;
            string newValue = m_Input.value;

            // Unchanged text sends nothing; editing has already been switched off above.
            if (newValue.Equals(ItemMeta.ItemData.TextValue) == true)
                return;

            // The data goes back to the pre-edit text and the new text is passed to the wrapper
            // together with all other fields unchanged.
            ItemMeta.ItemData.TextValue = prevStringValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(textItemData, 
                newValue, textItemData.ContentRect, textItemData.Rotation, textItemData.FontFamily, 
                textItemData.FontStyle, textItemData.FontSize, textItemData.FontColor,
                textItemData.LetterSpacing,textItemData.LineHeight,
                textItemData.HorizontalAlignment, textItemData.VerticalAlignment,
                textItemData.ShowBorder, textItemData.BorderThickness,
                textItemData.BorderRadius,textItemData.BorderColor,true);
        });


        m_EventListener_RotationHandle.onDrag += (GameObject obj, Vector2 delta) =>
        {
            // The angle runs from the rect's screen centre to the mouse, measured from screen-up.
            // Example: with the mouse straight right of the centre the direction is (1,0,0),
            // FromToRotation gives -90 degrees about z, and eulerAngles.z stores 270.
            Vector3 screenPos = UICamera.currentCamera.WorldToScreenPoint(m_Rect.worldCenter);
            screenPos.z = 0;
            Quaternion rot = Quaternion.FromToRotation(
                                    Vector3.up,
                                    Input.mousePosition - (screenPos));

            m_Rect.transform.rotation = rot;
            // Written to the data on every drag frame so the item turns as the mouse moves;
            // onDragEnd restores the start value before sending the final angle.
            ItemMeta.ItemData.Rotation = rot.eulerAngles.z;
        };

        m_EventListener_RotationHandle.onDragStart += (GameObject obj) => {
            prevFloatValue = ItemMeta.ItemData.Rotation;
        };

        m_EventListener_RotationHandle.onDragEnd += (GameObject obj) => {
            Ins_TextItemData textItemData = ItemMeta.ItemData;
            float newFloatValue = textItemData.Rotation;

            ItemMeta.ItemData.Rotation = prevFloatValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(textItemData, 
                textItemData.TextValue, textItemData.ContentRect, newFloatValue, 
                textItemData.FontFamily, textItemData.FontStyle, textItemData.FontSize, 
                textItemData.FontColor, textItemData.LetterSpacing, 
                textItemData.LineHeight, textItemData.HorizontalAlignment, 
                textItemData.VerticalAlignment, textItemData.ShowBorder, 
                textItemData.BorderThickness, textItemData.BorderRadius, 
                textItemData.BorderColor, true);

        };

        // "Delete" is handed to the menu handler; every other menu text is treated as a depth
        // command for this item's DepthController.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += (SBMenuItem item) => { 
            switch(item.OriginalText){
                case "Delete":
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleDelete(null);
                break;
                default:
                int origDepth = m_ItemMeta.ItemData.Depth;

                GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);

                int newDepth = m_ItemMeta.ItemData.Depth;
                // Depths are compared before and after the command. Example: a move from 3 to 5
                // sends 2 and 6; a move from 5 to 3 takes the else branch and sends 6 and 2.
                if (newDepth > origDepth)
                {
                    BelleMexWrapper.Instance.Ins_PageDesign_TextItem_ChangeDepth(m_ItemMeta.ItemData, origDepth - 1, newDepth + 1, true);
                }
                else
                {
                    BelleMexWrapper.Instance.Ins_PageDesign_TextItem_ChangeDepth(m_ItemMeta.ItemData, origDepth + 1, newDepth - 1, true);
                }
                break;
            }
        };
    }

    void Update()
    {
        if (m_ItemMeta == null)
            return;

        // A full rebuild already refreshes the selection state, hence the else; depth is handled
        // independently of both.
        if (IsNeedUpdateAll == true)
        {
            UpdateAll();

        }
        else if (IsNeedUpdateSelectionState == true)
        {
            UpdateSelectionState();
        }

        if (IsNeedUpdateDepth == true)
        {
            IsNeedUpdateDepth = false;

            GetComponent<DepthController>().m_depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecaulateDepth();
        }
    }


    /*
     * Selection Related Functions
     */

    void HandleSelectingComponentChanged()
    {
        // Items drawn for rendering ignore page selection. Selection is a reference comparison
        // with the page view's selected text meta; the selected item registers its DepthController
        // with the page view, and a deselected item clears that only if the registration is still
        // its own, so another item's registration survives.
        if (IsForRendering == false)
        {
            ItemMeta.IsSelected = this.ItemMeta == Ins_PageDesign_PageView.Current.SelectingTextItemMeta;

            if (ItemMeta.IsSelected)
            {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = this.GetComponent<DepthController>();
            }
            else
            {
                if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == this.GetComponent<DepthController>())
                {
                    Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
                }
            }

            IsNeedUpdateSelectionState = true;
        }
    }

    void UpdateSelectionState()
    {
        IsNeedUpdateSelectionState = false;

        // Hover alone shows the overlay; the rotation handle and resize bars appear only when the
        // item is selected.
        if (ItemMeta.IsSelected || IsHover)
        {
            m_GameObject_OverlayPanel.SetActive(true);
            m_GameObject_RotationHandle.SetActive(ItemMeta.IsSelected);
            m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
        }
        else
        {
            m_GameObject_OverlayPanel.SetActive(false);
            // Disabling the input collider sends the next click back through the rect's onClick,
            // which decides between selecting and editing.
            m_Collider_Input.enabled = false;
        }
    }

    void HandleUpdateLayout()
    {
        if (ItemMeta == null)
            return;

        Ins_TextItemData orgTextValue = ItemMeta.ItemData;
        Rect rect = new Rect();
        // Position is stored as a fraction of the main widget, taken from the rect's left and
        // bottom edges. Example: localPosition.x 300, width 200, main width 1000 gives (300 - 100)
        // / 1000 = 0.2.
        rect.x = (m_Rect.transform.localPosition.x - m_Rect.width / 2) / m_MainWidget.width;
        rect.y = (m_Rect.transform.localPosition.y - m_Rect.height/2)/m_MainWidget.height;
        // Sizes are converted from pixels to millimetres and then divided by ComponentScale, the
        // inverse of the scaling used when laying out.
        rect.width = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width,-1) / ComponentScale;
        rect.height = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height,-1) / ComponentScale;

        BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(orgTextValue, 
            orgTextValue.TextValue, rect, orgTextValue.Rotation, orgTextValue.FontFamily, 
            orgTextValue.FontStyle, orgTextValue.FontSize, orgTextValue.FontColor,
            orgTextValue.LetterSpacing, orgTextValue.LineHeight,
            orgTextValue.HorizontalAlignment, orgTextValue.VerticalAlignment,
            orgTextValue.ShowBorder, orgTextValue.BorderThickness,
            orgTextValue.BorderRadius, orgTextValue.BorderColor, true);

        // After the change call, the widget is laid out again from the data's ContentRect, so it
        // shows whatever rectangle the data now holds.
        m_Rect.SetRect(orgTextValue.ContentRect.x * m_MainWidget.width,
            orgTextValue.ContentRect.y * m_MainWidget.height,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(orgTextValue.ContentRect.width, -1) * ComponentScale,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(orgTextValue.ContentRect.height, -1) * ComponentScale);
    }
    public void UpdateAll()
    {
        UpdateContents();
        UpdateSelectionState();
    }

    void UpdateContents()
    {
        if (m_ItemMeta == null)
        {
            return;
        }

        IsNeedUpdateAll = false;


        UILabel label = m_Input.label;
        Ins_TextItemData ItemData = m_ItemMeta.ItemData;
        // The font is reloaded only when the family, style or pixel size differs from what the
        // label already uses.
        int pixelSize = Ins_FontManager.ConvertFontSizePointsToPixels(ItemData.FontSize);
        if(label.ambigiousFont.name.Equals(ItemData.FontFamily) == false ||
            label.fontStyle != ItemData.FontStyle ||
            label.fontSize != pixelSize)
            Ins_FontManager.Instance.ChangeFontForLabel(label, ItemData.FontFamily, ItemData.FontStyle, pixelSize);


        // When scaled, the label size becomes the point size times the scale (12 at scale 2 gives
        // 24) and overrides the pixel size set above.
        if (ComponentScale != 1)
        {
            label.fontSize = ItemData.FontSize * ComponentScale;
        }

        // Each resize bar's minimum width and height equal the font's pixel size, and the maximum
        // width is 4096.
        foreach (UIDragResize resize in m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIDragResize>())
        {
            resize.minWidth = pixelSize;
            resize.minHeight = pixelSize;
            resize.maxWidth = 4096;
        }

        label.color = ItemData.FontColor;

        label.pivot = ItemData.Pivot();
        switch(ItemData.HorizontalAlignment)
        {
            case Ins_TextItemData.HorizontalAlignmentT.Left:
                label.alignment = NGUIText.Alignment.Left;
                break;
            case Ins_TextItemData.HorizontalAlignmentT.Center:
                label.alignment = NGUIText.Alignment.Center;
                break;
            case Ins_TextItemData.HorizontalAlignmentT.Right:
                label.alignment = NGUIText.Alignment.Right;
                break;
            case Ins_TextItemData.HorizontalAlignmentT.Justify:
                label.alignment = NGUIText.Alignment.Justified;
                break;
        }

        Vector3 ogigPos = label.transform.localPosition;
        // Top pins the label to the input's top edge and Bottom to the rect's bottom edge,
        // clearing the opposite anchor; Center clears both and places the label at the middle.
        switch(ItemData.VerticalAlignment)
        {
            case Ins_TextItemData.VerticalAlignmentT.Top:
                label.transform.localPosition = new Vector3(ogigPos.x, m_Rect.height / 2f, 0);
                label.bottomAnchor.target = null;
                label.topAnchor.Set(m_Input.transform, 1, 0);
                break;
            case Ins_TextItemData.VerticalAlignmentT.Center:
                label.transform.localPosition = new Vector3(ogigPos.x, 0, 0);
                label.topAnchor.target = null;
                label.bottomAnchor.target = null;
                break;
            case Ins_TextItemData.VerticalAlignmentT.Bottom:
                label.transform.localPosition = new Vector3(ogigPos.x, -m_Rect.height / 2f, 0);
                label.topAnchor.target = null;
                label.bottomAnchor.Set(m_Rect.transform, 0, 0);
                break;
        }

        m_Input.Start();
        m_Input.value = ItemData.TextValue;

        m_Input.activeTextColor = ItemData.FontColor;
        m_Input.defaultColor = ItemData.FontColor;
        m_Input.caretColor = ItemData.FontColor;

        label.spacingX = ItemData.LetterSpacing;
        label.spacingY = ItemData.LineHeight;

        m_Rect.transform.rotation = Quaternion.Euler(new Vector3(0, 0, ItemData.Rotation));

        // Focus is given back to the input after a rebuild while the item is being edited, unless
        // the overlay shadow is showing.
        if(ItemMeta.IsEditing && PanelForOverlay.IsShowingShadow == false)
        {
            m_Input.isSelected = true;
        }
        // A ContentRect with zero width or height (within 0.001) is treated as unset: the widget's
        // current pixel size, converted to millimetres and placed at the origin, is written back
        // into the data. Otherwise the widget is laid out from the data.
        if(Vertex.FastApproximately(ItemData.ContentRect.height, 0, 0.001f) ||
            Vertex.FastApproximately(ItemData.ContentRect.width, 0, 0.001f))
        {
            ItemData.ContentRectWONotification = new Rect(0, 0, 
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width,-1),
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height,-1));
        }
        else
        {
            m_Rect.SetRect(ItemData.ContentRect.x * m_MainWidget.width,
            ItemData.ContentRect.y * m_MainWidget.height,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(ItemData.ContentRect.width, -1) * ComponentScale,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(ItemData.ContentRect.height, -1) * ComponentScale);
        }

        UpdateBgColor();

        // Anchors are reset and recomputed after the label's position and alignment have changed.
        label.ResetAnchors();
        label.UpdateAnchors();
    }

    public void UpdateBgColor()
    {
        if (m_RoundedRect_Border != null)
        {
            // The border texture is sized to the widget, with thickness and corner radius
            // multiplied by ComponentScale.
            int lDiameter = m_Rect.width;
            int lHeight = m_Rect.height;

            if (ItemMeta.ItemData.ShowBorder && ItemMeta.ItemData.BorderThickness > 0)
            {
                m_RoundedRect_Border.UpdateTexture(lDiameter, lHeight,
                    Color.clear,
                    ItemMeta.ItemData.BorderThickness * ComponentScale, ItemMeta.ItemData.BorderColor, ItemMeta.ItemData.BorderRadius * ComponentScale, false, 4);
            }
            else
            {
                // With no visible border the texture is rebuilt with zero thickness and radius.
                m_RoundedRect_Border.UpdateTexture(lDiameter, lHeight, Color.clear,
                0, ItemMeta.ItemData.BorderColor, 0, false, 0);
            }

            if (ItemMeta.ItemData.ShowBorder == false)
            {
                m_RoundedRect_Border.gameObject.SetActive(false);
            }
            else
            {
                m_RoundedRect_Border.gameObject.SetActive(true);
            }

            UITexture uiTex = m_RoundedRect_Border.GetComponent<UITexture>();
            // The border texture extends 8 pixels past each side of the widget, times
            // ComponentScale.
            uiTex.leftAnchor.absolute = -8 * ComponentScale;
            uiTex.rightAnchor.absolute = 8 * ComponentScale;
            uiTex.topAnchor.absolute = 8 * ComponentScale;
            uiTex.bottomAnchor.absolute = -8 * ComponentScale;
        }
    }
}
