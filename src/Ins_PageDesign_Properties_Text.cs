/*
 * Runs a property panel for the text item selected on the page designer, covering size, rotation,
 * font, spacing, alignment and border. The panel follows the page view's selection, keeps that
 * item's data in CurrentItemData, and redraws its widgets from it whenever the data raises
 * onDataChanged. Typed fields and color dialogs write values straight into the data as a live
 * preview. When focus leaves or the dialog closes, the old value is put back and the new one is
 * sent through Ins_PageDesign_ChangeTextItem. Popup menus, tabs and the border checkbox send their
 * change in a single call at once.
 */
using UnityEngine;

public class Ins_PageDesign_Properties_Text : MonoBehaviour
{
    /// <summary>
    /// The handlers and the refresh use these widget fields without null checks, so each one must
    /// be assigned in the inspector.
    /// </summary>
    public UIInput m_Input_Width;
    public UIInput m_Input_Height;
    public UIInput m_Input_Rotation;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public UIInput m_Input_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Border_Radius;
    public SBPopupListRoot m_PopUpRoot_Typeface;
    public SBPopupListRoot m_PopUpRoot_Weight;
    public SBPopupListRoot m_PopUpRoot_Size;
    public UIInput m_Input_Size;
    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;
    public UIInput m_Input_LetterSpacing;
    public UIInput m_Input_LineHeight;
    public SBTabControl m_TabControl_HorizontalAlignment;
    public SBTabControl m_TabControl_VerticalAlignment;
    /// <summary>
    /// Rotation saved when the rotation input gains focus, and put back on deselect before the
    /// typed rotation is submitted.
    /// </summary>
    private float prevFloteValue;
    /// <summary>
    /// Shared by the integer inputs: font size, letter spacing, line height, border thickness and
    /// border radius. Each of their onSelected handlers overwrites it, so it holds the value of
    /// whichever of them was focused last.
    /// </summary>
    private int prevIntValue;
    /// <summary>
    /// Content rectangle saved when either the width or the height input gains focus, and restored
    /// on deselect so the call receives the item with its pre-edit rect.
    /// </summary>
    private Rect prevRectValue;
    /// <summary>
    /// Written only by the border thickness input's focus handler and read back when that input
    /// loses focus; the border color tile keeps its own copy in a local.
    /// </summary>
    private bool prevIsUseBorder; //для запоминания, используется ли граница
    /// <summary>
    /// Data of the text item being edited; null until a text item is selected. It is set only in
    /// HandleOnChangedSelectingComponent, which also moves the onDataChanged subscription along
    /// with it.
    /// </summary>
    private Ins_TextItemData CurrentItemData { get; set; }

    /// <summary>
    /// Picks up a selection that already exists before subscribing, then wires the widget handlers
    /// and refreshes the widgets. The final initComponent returns at once while no text item is
    /// selected.
    /// </summary>
    void Start()
    {
        HandleOnChangedSelectingComponent();
        initEventHandler();
        initComponent();

    }

    void OnDestroy()
    {
        // Unhooks from the static selection event and from the item's change event, so neither
        // calls into this panel after it is destroyed.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;
        if (CurrentItemData != null)
            CurrentItemData.onDataChanged -= initComponent;
    }


    /// <summary>
    /// Subscribes to the page view's selection event and attaches a handler to each widget. Typed
    /// inputs share three steps: onSelected saves the current value, onChange writes the parsed
    /// text into CurrentItemData for preview, and onDeselected swaps the saved value back before
    /// passing the edited one to Ins_PageDesign_ChangeTextItem. That call therefore gets the item
    /// still in its pre-edit state, together with the new value as an argument. All handlers here
    /// pass true as the last argument.
    /// </summary>
    private void initEventHandler()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;
        EventDelegate.Add(this.m_Input_Width.onChange, delegate
        {
            try
            {
                // Example: typing 120 parses to 120 pixels, which is converted to the item's
                // stored length unit and becomes the new width, while x, y and height are kept.
                // Text that does not parse is swallowed by the catch, and the rect stays as it
                // was.
                CurrentItemData.ContentRect = new Rect(CurrentItemData.ContentRect.x, CurrentItemData.ContentRect.y,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Width.value), -1),
                    CurrentItemData.ContentRect.height);
            }
            catch
            {

            }
        });
        // Snapshot of the whole rect. It is shared with the height input, which saves into the
        // same field.
        EventDelegate.Add(this.m_Input_Width.onSelected, delegate { prevRectValue = CurrentItemData.ContentRect; });
        EventDelegate.Add(this.m_Input_Width.onDeselected, delegate
        {
            // cur keeps the previewed rect, and the data goes back to the rect saved on focus, so
            // the call below sees old and new together.
            Rect cur = CurrentItemData.ContentRect;
            CurrentItemData.ContentRect = prevRectValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, cur,
                CurrentItemData.Rotation, CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });
        EventDelegate.Add(this.m_Input_Height.onChange, delegate
        {
            try
            {
                // Same conversion as width, but only the height is replaced; a failed parse leaves
                // the rect unchanged.
                CurrentItemData.ContentRect = new Rect(CurrentItemData.ContentRect.x, CurrentItemData.ContentRect.y,
                    CurrentItemData.ContentRect.width,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Height.value), -1));
            }
            catch
            {

            }
        });
        EventDelegate.Add(this.m_Input_Height.onSelected, delegate { prevRectValue = CurrentItemData.ContentRect; });
        EventDelegate.Add(this.m_Input_Height.onDeselected, delegate
        {
            Rect cur = CurrentItemData.ContentRect;
            CurrentItemData.ContentRect = prevRectValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, cur,
                CurrentItemData.Rotation, CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });

        EventDelegate.Add(this.m_Input_Rotation.onChange, delegate
        {
            try
            {
                // float.Parse reads the text in the current culture's number format. Unparsable
                // text is ignored, and the last previewed rotation stays.
                CurrentItemData.Rotation = float.Parse(m_Input_Rotation.value);
            }
            catch
            {

            }
        });
        EventDelegate.Add(this.m_Input_Rotation.onSelected, delegate { prevFloteValue = CurrentItemData.Rotation; });
        EventDelegate.Add(this.m_Input_Rotation.onDeselected, delegate
        {
            // Puts back the rotation saved on focus, then submits the typed rotation as cur.
            float cur = CurrentItemData.Rotation;
            CurrentItemData.Rotation = prevFloteValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect,
                cur, CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });

        // Menu selections submit at once with no preview or restore step. The chosen item's
        // OriginalText becomes the font family.
        m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, 
                item.OriginalText, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        };

        m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The chosen item's OriginalText is parsed by name into UnityEngine.FontStyle, so the
            // menu texts must match that enum's member names, such as Bold. initComponent shows
            // FontStyle.ToString(), which gives the same names back.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily,
                    (FontStyle)System.Enum.Parse(typeof (FontStyle), item.OriginalText),
                    CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        };

        m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The chosen item's OriginalText is parsed as the new integer font size and submitted
            // directly.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily,
                    CurrentItemData.FontStyle,
                    int.Parse(item.OriginalText), CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        };

        EventDelegate.Add(this.m_Input_Size.onChange, delegate
                {
                    // Previews the typed size on the data; the deselect handler below submits it.
                    CurrentItemData.FontSize = int.Parse(m_Input_Size.value);
                });
        EventDelegate.Add(this.m_Input_Size.onSelected, delegate { prevIntValue = CurrentItemData.FontSize; });
        EventDelegate.Add(this.m_Input_Size.onDeselected, delegate
        {
            // prevIntValue holds the size saved when this field gained focus, as long as no other
            // integer input was focused in between.
            int cur = CurrentItemData.FontSize;
            CurrentItemData.FontSize = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                cur, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });

        // Opens a color picker anchored at the button's widget, starting from the current font
        // color. prevColor is captured per click, so each dialog restores the color it started
        // from.
        EventDelegate.Add(this.m_Button_Color.onClick, delegate
        {
            Color prevColor = CurrentItemData.FontColor;
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(),
                CurrentItemData.FontColor, true);
            dialog.onColorChange =
                delegate(Color newColor)
                {
                    // Live preview of the font color while the picker is open.
                    CurrentItemData.FontColor = newColor;
                };
            dialog.onClose =
                delegate
                {
                    // On close, the previewed color becomes cur and the starting color is put back
                    // before submitting, the same order the typed inputs use.
                    Color cur = CurrentItemData.FontColor;
                    CurrentItemData.FontColor = prevColor;
                    BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect,
                        CurrentItemData.Rotation, CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                        CurrentItemData.FontSize, cur, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                        CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
                };
        });

        EventDelegate.Add(this.m_Input_LetterSpacing.onChange, delegate
        {
            // Previews the typed letter spacing as an integer; the submit happens on deselect.
            CurrentItemData.LetterSpacing = int.Parse(m_Input_LetterSpacing.value);
        });
        EventDelegate.Add(this.m_Input_LetterSpacing.onSelected, delegate { prevIntValue = CurrentItemData.LetterSpacing; });
        EventDelegate.Add(this.m_Input_LetterSpacing.onDeselected, delegate
        {
            int cur = CurrentItemData.LetterSpacing;
            CurrentItemData.LetterSpacing = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, cur,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });

        EventDelegate.Add(this.m_Input_LineHeight.onChange, delegate
        {
            // Line height uses the same preview, restore and submit steps as letter spacing,
            // through the shared prevIntValue.
            CurrentItemData.LineHeight = int.Parse(m_Input_LineHeight.value);
        });
        EventDelegate.Add(this.m_Input_LineHeight.onSelected, delegate { prevIntValue = CurrentItemData.LineHeight; });
        EventDelegate.Add(this.m_Input_LineHeight.onDeselected, delegate
        {
            int cur = CurrentItemData.LineHeight;
            CurrentItemData.LineHeight = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                cur, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });

        // Maps the tab index to a horizontal alignment: 0 is Left, 1 Center, 2 Right and 3
        // Justify. Any other index matches no case and keeps the Left default. Example: clicking
        // the third tab gives index 2, so Right is submitted.
        m_TabControl_HorizontalAlignment.onActived += delegate (int index)
        {
            Ins_TextItemData.HorizontalAlignmentT courAlignment = Ins_TextItemData.HorizontalAlignmentT.Left;
            switch (index)
            {
                case 0:
                    courAlignment = Ins_TextItemData.HorizontalAlignmentT.Left;
                    break;
                case 1:
                    courAlignment = Ins_TextItemData.HorizontalAlignmentT.Center;
                    break;
                case 2:
                    courAlignment = Ins_TextItemData.HorizontalAlignmentT.Right;
                    break;
                case 3:
                    courAlignment = Ins_TextItemData.HorizontalAlignmentT.Justify;
                    break;

            }
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, courAlignment,
                CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        };
        m_TabControl_VerticalAlignment.onActived += delegate (int index)
        {
            // Vertical tabs map 0 to Top, 1 to Center and 2 to Bottom; any other index keeps the
            // Top default.
            Ins_TextItemData.VerticalAlignmentT courAlignment = Ins_TextItemData.VerticalAlignmentT.Top;
            switch (index)
            {
                case 0:
                    courAlignment = Ins_TextItemData.VerticalAlignmentT.Top;
                    break;
                case 1:
                    courAlignment = Ins_TextItemData.VerticalAlignmentT.Center;
                    break;
                case 2:
                    courAlignment = Ins_TextItemData.VerticalAlignmentT.Bottom;
                    break;

            }
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle,
                CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                courAlignment, CurrentItemData.ShowBorder, CurrentItemData.BorderThickness,
                CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        };

        EventDelegate.Add(this.m_Button_Colors_Border_CheckBox.onClick, delegate
        {
            // Toggles the border by submitting the negation of ShowBorder. The checkbox's own
            // checked state is not set here; initComponent sets it from ShowBorder.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, CurrentItemData.FontFamily,
                        CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, !CurrentItemData.ShowBorder,
                        CurrentItemData.BorderThickness, CurrentItemData.BorderRadius,
                        CurrentItemData.BorderColor, true);
        });

        EventDelegate.Add(this.m_Button_Colors_Border_Tile.onClick, delegate
        {
            // The border flag and color are captured in locals on each click. The border is then
            // forced on while the picker is open, so the previewed color can be seen.
            bool prevIsUseBorder = CurrentItemData.ShowBorder;
            Color prevBorderColor = CurrentItemData.BorderColor;
            CurrentItemData.ShowBorder = true;
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(
                m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentItemData.BorderColor, true);
            dialog.onColorChange =
                delegate(Color newColor)
                {
                    CurrentItemData.BorderColor = newColor;
                };
            dialog.onClose =
                delegate
                {
                    Color cur = CurrentItemData.BorderColor;
                    CurrentItemData.BorderColor = prevBorderColor;
                    // Restoring ShowBorder means the submitted flag is the one from before the
                    // dialog opened. Picking a color for a text with no border sends the new color
                    // with the border still off.
                    CurrentItemData.ShowBorder = prevIsUseBorder;
                    BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, CurrentItemData.FontFamily,
                        CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, CurrentItemData.ShowBorder,
                        CurrentItemData.BorderThickness, CurrentItemData.BorderRadius,
                        cur, true);
                };
        });

        // Choosing a thickness from the menu submits ShowBorder as true, so it also turns the
        // border on.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, CurrentItemData.FontFamily,
                        CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, true,
                        int.Parse(item.OriginalText), CurrentItemData.BorderRadius,
                        CurrentItemData.BorderColor, true);
        };

        // Typing a thickness turns the border on for preview even when the text does not parse.
        // The field shows a "px" suffix, which is ignored; other text that fails int.Parse leaves
        // the thickness unchanged.
        EventDelegate.Add(this.m_Input_Colors_Border.onChange, delegate
        {
            try
            {
                // Example: "3px" becomes "3" and parses to 3.
                CurrentItemData.BorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {

            }
            CurrentItemData.ShowBorder = true;
        });
        // Saves both the thickness and the border flag, because onChange turns the border on and
        // onDeselected has to undo that before submitting.
        EventDelegate.Add(this.m_Input_Colors_Border.onSelected, delegate { prevIntValue = CurrentItemData.BorderThickness; prevIsUseBorder = CurrentItemData.ShowBorder; });
        EventDelegate.Add(this.m_Input_Colors_Border.onDeselected, delegate
        {
            int cur = CurrentItemData.BorderThickness;
            CurrentItemData.BorderThickness = prevIntValue;
            CurrentItemData.ShowBorder = prevIsUseBorder;
            // The submit passes true for ShowBorder along with the typed thickness, so leaving
            // this field turns the border on even if it was off before.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, CurrentItemData.FontFamily,
                        CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, true, cur,
                        CurrentItemData.BorderRadius, CurrentItemData.BorderColor, true);
        });
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item)
        {
            // A radius chosen from the menu is submitted with ShowBorder as true, like the
            // thickness menu.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation, CurrentItemData.FontFamily,
                        CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                        CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                        CurrentItemData.VerticalAlignment, true,
                        CurrentItemData.BorderThickness, int.Parse(item.OriginalText),
                        CurrentItemData.BorderColor, true);
        };

        EventDelegate.Add(this.m_Input_Border_Radius.onChange, delegate
        {
            try
            {
                CurrentItemData.BorderRadius =
                    int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                // Text that does not parse, such as an emptied field, previews a radius of 0. If
                // focus then leaves, that 0 is what gets submitted.
                CurrentItemData.BorderRadius = 0;

            }
        });
        EventDelegate.Add(this.m_Input_Border_Radius.onSelected, delegate { prevIntValue = CurrentItemData.BorderRadius; });
        EventDelegate.Add(this.m_Input_Border_Radius.onDeselected, delegate
        {
            // Restore-then-submit as in the other inputs, with ShowBorder passed as true like the
            // thickness handlers.
            int cur = CurrentItemData.BorderRadius;
            CurrentItemData.BorderRadius = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeTextItem(CurrentItemData, CurrentItemData.TextValue, CurrentItemData.ContentRect, CurrentItemData.Rotation,
                CurrentItemData.FontFamily, CurrentItemData.FontStyle, CurrentItemData.FontSize, CurrentItemData.FontColor, CurrentItemData.LetterSpacing,
                CurrentItemData.LineHeight, CurrentItemData.HorizontalAlignment,
                CurrentItemData.VerticalAlignment, true, CurrentItemData.BorderThickness, cur,
                CurrentItemData.BorderColor, true);
        });

    }

    /// <summary>
    /// Runs from Start and whenever the page view reports a changed selection. It switches
    /// CurrentItemData to the selected text item and moves the onDataChanged subscription along
    /// with it.
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {

        // With no page view, or with a selection that is not a text component, this returns
        // without detaching, so the panel keeps its current item and subscription.
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingComponentType !=
            Ins_PageDesign_PageView.SelectingComponentT.Text)
        {
            return;
        }
        // Selecting the same item again returns here, so initComponent is not added to
        // onDataChanged a second time.
        if (Ins_PageDesign_PageView.Current.SelectingTextItemMeta != null &&
            CurrentItemData == Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData)
        {
            return;
        }
 
        // Detaches from the previous item first, so its later changes no longer redraw this panel.
        if (CurrentItemData != null)
            CurrentItemData.onDataChanged -= initComponent;

        // With no text item selected, the panel stays detached and lets go of the old item, so
        // selecting that item again attaches to it anew.
        if (Ins_PageDesign_PageView.Current.SelectingTextItemMeta == null)
        {
            CurrentItemData = null;
            return;
        }
        // ItemData may itself be null. In that case nothing is attached and the initComponent call
        // below returns at once.
        CurrentItemData = Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData;

        if (CurrentItemData != null)
            CurrentItemData.onDataChanged += initComponent;


        // Fills the widgets from the newly selected item.
        initComponent();

    }

   

    /// <summary>
    /// Copies CurrentItemData into the widgets. Inputs that have focus are skipped, so a refresh
    /// while the user is typing does not overwrite what is being entered. Checkbox, sprites, labels
    /// and tabs are updated whether or not anything is focused. Set is called with false as NGUI's
    /// notify flag, so these writes do not run the onChange handlers that write back into the data.
    /// </summary>
    private void initComponent()
    {

        // With no selected text item, the widgets keep whatever they last showed.
        if (CurrentItemData == null)
        {
            return;
        }
        //расположение
        if (!m_Input_Width.isSelected)
            m_Input_Width.Set(string.Empty +
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(CurrentItemData.ContentRect.width, -1), false);
        // Width and height are stored in the item's length unit and are shown converted back to
        // pixels, the reverse of the onChange conversion.
        if (!m_Input_Height.isSelected)
            m_Input_Height.Set(string.Empty +
                Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(CurrentItemData.ContentRect.height, -1), false);

        if (!m_Input_Rotation.isSelected)
            m_Input_Rotation.Set(string.Empty + CurrentItemData.Rotation, false);


        //Colors
        m_Button_Colors_Border_CheckBox.IsChecked = CurrentItemData.ShowBorder;
        m_Sprite_Colors_Border_Tile.color = CurrentItemData.BorderColor;
        // Thickness is shown with a "px" suffix, which the onChange handler strips before parsing.
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set(string.Empty + CurrentItemData.BorderThickness + "px", false);

        if (!m_Input_Border_Radius.isSelected)
            m_Input_Border_Radius.Set(string.Empty + CurrentItemData.BorderRadius, false);

        // Popup labels are set directly rather than through a menu selection, so no submit is
        // triggered.
        m_PopUpRoot_Typeface.valueLabel.text = CurrentItemData.FontFamily;

        m_PopUpRoot_Weight.valueLabel.text = CurrentItemData.FontStyle.ToString();


        if (!m_Input_Size.isSelected)
            m_Input_Size.Set(string.Empty + CurrentItemData.FontSize, false);

        m_Sprite_Color.color = CurrentItemData.FontColor;

        if (!m_Input_LetterSpacing.isSelected)
            m_Input_LetterSpacing.Set(string.Empty + CurrentItemData.LetterSpacing, false);


        if (!m_Input_LineHeight.isSelected)
            m_Input_LineHeight.Set(string.Empty + CurrentItemData.LineHeight, false);

        // SetActiveTab gets the enum's numeric value, so the highlighted tab matches only if that
        // value lines up with the index mapping in the horizontal tab handler.
        m_TabControl_HorizontalAlignment.SetActiveTab((int)CurrentItemData.HorizontalAlignment,false);

        // The same applies to vertical alignment and its three-way index mapping.
        m_TabControl_VerticalAlignment.SetActiveTab((int)CurrentItemData.VerticalAlignment,false);

    }
}
