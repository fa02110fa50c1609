/*
 * Keeps an inspector panel in sync with one selected colour guide item and turns the user's edits
 * into calls on BelleMexWrapper.Instance. HandleOnChangedSelectingComponent takes the item from
 * the page view's selection and subscribes initComponent to that item's change events.
 * initComponent then copies every value from the item into the widgets. Each handler registered in
 * initEventHandler sends the whole set of colour guide values to the wrapper, with at most one
 * value replaced. Text fields and colour pickers write into the item while they are being edited,
 * then restore the values saved when editing began and send the final value in a single call.
 */
using Ionic.Zip;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every widget reference below is read by Start, initComponent and initEventHandler without a null
/// check, so all of them have to be assigned before Start runs.
/// </summary>
public class Ins_PageDesign_Properties_ColorGuide : MonoBehaviour
{
    /// <summary>
    /// Laid out again by Reposition, together with m_ScrollView, when the panel starts and whenever
    /// a different item is selected.
    /// </summary>
    public UIFlow m_Flow;
    public UIScrollView m_ScrollView;

    /// <summary>
    /// initComponent enables these two buttons only while the item is not using the global style.
    /// </summary>
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;

    /// <summary>
    /// Fill and border controls. Each checkbox toggles a use flag, each tile button opens a colour
    /// picker, and each sprite only shows the current colour. The border popup and the border input
    /// both set the thickness.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// The radius popup and the radius input both set PartColorGuideBorderRadius. The input holds a
    /// plain integer with no unit suffix.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Border_Radius;

    /// <summary>
    /// Font controls. The tab control mirrors IsShowColorName, showing tab 0 when it is true and
    /// tab 1 otherwise. The typeface and weight popups only display values through their value
    /// labels.
    /// </summary>
    public SBTabControl m_TabControl_FontVisibility;
    public SBButton m_Button_FontVisibility_On;
    public SBButton m_Button_FontVisibility_Off;
    public SBPopupListRoot m_PopUpRoot_FontTypeface;
    public SBPopupListRoot m_PopUpRoot_FontWeight;
    public SBPopupListRoot m_PopUpRoot_FontSize;
    public UIInput m_Input_FontSize;
    public SBButton m_Button_FontColor;
    public UISprite m_Sprite_FontColor;

    /// <summary>
    /// The padding fields show the item's padding in PaddingUnit, although the item stores it in
    /// millimetres. Left, right, bottom and top map to x, y, z and w of the Vector4.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    public SBPopupListRoot m_PopUpRoot_Unit;

    /// <summary>
    /// The spacing fields map to x and y of the assembly margin, which is also stored in
    /// millimetres and shown in PaddingUnit. m_PopUpRoot_SpacingUnit sets the same PaddingUnit as
    /// m_PopUpRoot_Unit.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    // Prev cache
    bool prevUseGlobal = false;
    /// <summary>
    /// Each input's onSelected handler writes the values here that the same input's onDeselected
    /// handler puts back before it calls the wrapper. All inputs share these fields. The colour
    /// picker handlers declare locals with the same names, so each dialog keeps its own copies.
    /// </summary>
    bool prevUseBorder = false;
    int prevBorderThickness = 0;
    int prevBorderRadius = 0;
    float prevScale = 0.0f;
    int prevFontSize = 0;
    Vector4 prevPadding = Vector4.zero;
    Vector2 prevAssemblyMargin = Vector2.zero;

    /// <summary>
    /// The item being edited, taken from the page view's selection. It stays null until a colour
    /// guide item is selected, and initComponent returns at once while it is null.
    /// </summary>
    private Ins_ColorGuideItemData CurrentColorGuideItemData { get; set; }

    /// <summary>
    /// The order matters. HandleOnChangedSelectingComponent sets CurrentColorGuideItemData first,
    /// so initComponent has an item to read. initEventHandler subscribes to selection changes only
    /// after this first direct call. When an item is already selected, initComponent and Reposition
    /// each run twice during Start.
    /// </summary>
    private void Start()
    {
        HandleOnChangedSelectingComponent();
        initComponent();
        initEventHandler();
        Reposition();
    }

    /// <summary>
    /// The selection event and the two Ins_StyleData lists are reached through their types, not
    /// through this object. They would keep calling into a destroyed panel unless removed here. The
    /// item's events are removed too, so an item that outlives the panel stops calling
    /// initComponent.
    /// </summary>
    private void OnDestroy()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);

        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

        if (CurrentColorGuideItemData != null)
        {
            CurrentColorGuideItemData.onDataChanged -= initComponent;
            CurrentColorGuideItemData.onStyleChanged -= initComponent;
        }
    }

    #region -----Helper
    /// <summary>
    /// Recomputes the flow layout and then returns the scroll view to its start position. It runs
    /// after the panel's content has been refilled for a new selection.
    /// </summary>
    void Reposition()
    {
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }
    #endregion

    #region -----Method
    /// <summary>
    /// Copies the current item's values into the widgets. It runs on start, on each selection
    /// change, on the item's onDataChanged and onStyleChanged events, and on the two Ins_StyleData
    /// events. It only writes widget state and makes no wrapper calls. A text field that has focus
    /// is skipped, so a refresh does not replace text the user is typing.
    /// </summary>
    void initComponent()
    {
        if (CurrentColorGuideItemData == null)
        {
            return;
        }
        // When the item has its own style, that is IsPartColorGuideUseGlobalStyle is false, both
        // buttons are enabled. When it follows the global style, both are disabled.
        if (CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle == false)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }
        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentColorGuideItemData.IsPartColorGuideUseBackground;
        m_Sprite_Colors_Fill_Tile.color = CurrentColorGuideItemData.PartColorGuideBgColor;
        m_Button_Colors_Border_CheckBox.IsChecked = CurrentColorGuideItemData.IsPartColorGuideUseBorder;
        // Thickness is shown with a px suffix, so a thickness of 2 becomes "2px", and the onChange
        // handler strips the suffix again. The false argument asks UIInput not to notify
        // listeners, so this text change does not raise onChange.
        if (m_Input_Colors_Border.isSelected == false)
        {
            m_Input_Colors_Border.Set($"{CurrentColorGuideItemData.PartColorGuideBorderThickness}px", false);
        }
        m_Sprite_Colors_Border_Tile.color = CurrentColorGuideItemData.PartColorGuideBorderColor;
        if (m_Input_Border_Radius.isSelected == false)
        {
            m_Input_Border_Radius.Set($"{CurrentColorGuideItemData.PartColorGuideBorderRadius}", false);
        }
        // IsShowColorName true selects tab 0 and false selects tab 1.
        m_TabControl_FontVisibility.SetActiveTab(CurrentColorGuideItemData.IsShowColorName ? 0 : 1, false);
        m_PopUpRoot_FontTypeface.valueLabel.text = CurrentColorGuideItemData.PartColorGuideFontFamily;
        // FontStyle.ToString gives the enum member name, such as "Bold". This is the form that
        // Enum.Parse in the font weight popup handler reads back.
        m_PopUpRoot_FontWeight.valueLabel.text = CurrentColorGuideItemData.PartColorGuideFontStyle.ToString();
        if (m_Input_FontSize.isSelected == false)
        {
            m_Input_FontSize.Set($"{CurrentColorGuideItemData.PartColorGuideFontSize}", false);
        }
        m_Sprite_FontColor.color = CurrentColorGuideItemData.PartColorGuideFontColor;
        // Each padding side is converted from millimetres to PaddingUnit for display, with 3 as
        // the last argument. The onChange handlers convert typed values back to millimetres with
        // -1 instead.
        if (m_Input_PaddingLeft.isSelected == false)
        {
            m_Input_PaddingLeft.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        if (m_Input_PaddingRight.isSelected == false)
        {
            m_Input_PaddingRight.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        if (m_Input_PaddingBottom.isSelected == false)
        {
            m_Input_PaddingBottom.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        if (m_Input_PaddingTop.isSelected == false)
        {
            m_Input_PaddingTop.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        // Spacing uses the same millimetre-to-PaddingUnit conversion as padding, because both
        // share one unit.
        if (m_Input_SpacingX.isSelected == false)
        {
            m_Input_SpacingX.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        if (m_Input_SpacingY.isSelected == false)
        {
            m_Input_SpacingY.Set($"{Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentColorGuideItemData.PaddingUnit, 3)}", false);
        }
        // Both unit labels show the single PaddingUnit. ToString gives the enum name, which the
        // unit popups parse back with Enum.Parse.
        m_PopUpRoot_Unit.valueLabel.text = CurrentColorGuideItemData.PaddingUnit.ToString();
        m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentColorGuideItemData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Wires every widget to the wrapper. Checkboxes, buttons and popups call the wrapper at once.
    /// Text inputs and colour pickers edit the item directly while they are active and make one
    /// wrapper call when they lose focus or close. Each StepItem call passes the item, a flag that
    /// only Revert sets to true, ContentRect, all style values with at most one replaced, and true
    /// as the last argument.
    /// </summary>
    void initEventHandler()
    {
        // Subscribed only here, after Start has already handled the first selection by calling the
        // handler directly.
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

        // Sends the item's current values unchanged. It differs from every other StepItem call in
        // this panel only by passing true as the second argument.
        EventDelegate.Add(m_Button_Revert.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                true,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Passes the current document's StyleData together with the item and its style values.
        // ContentRect and IsShowColorName are not among the arguments of this call.
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide
            (
                Ins_InsData.Current.StyleData,
                CurrentColorGuideItemData,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Both lists call initComponent, so the panel refreshes whenever either event is raised.
        EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

        #region -----Colors
        // Toggles the background by sending the negation of the item's current flag. The checkbox
        // only shows what initComponent last copied from the item.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                !CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Saves the background colour, the background flag and the global flag before the picker
        // opens, because onColorChange writes into the item on every colour step. The background
        // is forced on before the dialog opens and again on each step.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () =>
        {
            Color prevColor = CurrentColorGuideItemData.PartColorGuideBgColor;
            bool prevUseBG = CurrentColorGuideItemData.IsPartColorGuideUseBackground;
            bool prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            CurrentColorGuideItemData.IsPartColorGuideUseBackground = true;
            // The dialog is anchored to the tile's UIWidget and starts at the item's current
            // background colour.
            var colorPickerDialog = Ins_ColorPickerDialog.Instantiate
            (
                m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(),
                CurrentColorGuideItemData.PartColorGuideBgColor,
                true
            );
            // Writes straight into the item and makes no wrapper call. onClose replaces these
            // intermediate values with the saved ones.
            colorPickerDialog.onColorChange = (Color newColor) =>
            {
                CurrentColorGuideItemData.PartColorGuideBgColor = newColor;
                CurrentColorGuideItemData.IsPartColorGuideUseBackground = true;
            };
            // Reads the final colour, restores the three saved values, then sends one call with
            // the background on and the final colour. For example, if red is saved with the
            // background off and the user picks blue, the item returns to red and off, and the
            // wrapper receives true and blue. Closing without picking still sends a call, with the
            // saved colour and the background forced on.
            colorPickerDialog.onClose = () =>
            {
                Color newColor = CurrentColorGuideItemData.PartColorGuideBgColor;
                CurrentColorGuideItemData.PartColorGuideBgColor = prevColor;
                CurrentColorGuideItemData.IsPartColorGuideUseBackground = prevUseBG;
                CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
                (
                    CurrentColorGuideItemData,
                    false,
                    CurrentColorGuideItemData.ContentRect,
                    true,
                    newColor,
                    CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                    CurrentColorGuideItemData.PartColorGuideBorderColor,
                    CurrentColorGuideItemData.PartColorGuideBorderThickness,
                    CurrentColorGuideItemData.PartColorGuideBorderRadius,
                    CurrentColorGuideItemData.IsShowColorName,
                    CurrentColorGuideItemData.PartColorGuideFontFamily,
                    CurrentColorGuideItemData.PartColorGuideFontStyle,
                    CurrentColorGuideItemData.PartColorGuideFontSize,
                    CurrentColorGuideItemData.PartColorGuideFontColor,
                    CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                    CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    CurrentColorGuideItemData.PaddingUnit,
                    true
                );
            };
        });

        // Toggles the border flag by sending its negation. All other values, including the
        // thickness, pass through as the item holds them.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                !CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Follows the same save, preview and restore pattern as the fill tile, applied to the
        // border colour and the border flag.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
        {
            Color prevColor = CurrentColorGuideItemData.PartColorGuideBorderColor;
            bool prevUseBorder = CurrentColorGuideItemData.IsPartColorGuideUseBorder;
            bool prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            CurrentColorGuideItemData.IsPartColorGuideUseBorder = true;
            var colorPickerDialog = Ins_ColorPickerDialog.Instantiate
            (
                m_Button_Colors_Border_Tile.GetComponent<UIWidget>(),
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                true
            );
            colorPickerDialog.onColorChange = (Color newColor) =>
            {
                CurrentColorGuideItemData.PartColorGuideBorderColor = newColor;
                CurrentColorGuideItemData.IsPartColorGuideUseBorder = true;
            };
            // Restores the saved border colour, border flag and global flag. It then sends a call
            // with the border on and the final border colour, passing the background values
            // through unchanged.
            colorPickerDialog.onClose = () =>
            {
                Color newColor = CurrentColorGuideItemData.PartColorGuideBorderColor;
                CurrentColorGuideItemData.PartColorGuideBorderColor = prevColor;
                CurrentColorGuideItemData.IsPartColorGuideUseBorder = prevUseBorder;
                CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
                (
                    CurrentColorGuideItemData,
                    false,
                    CurrentColorGuideItemData.ContentRect,
                    CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                    CurrentColorGuideItemData.PartColorGuideBgColor,
                    true,
                    newColor,
                    CurrentColorGuideItemData.PartColorGuideBorderThickness,
                    CurrentColorGuideItemData.PartColorGuideBorderRadius,
                    CurrentColorGuideItemData.IsShowColorName,
                    CurrentColorGuideItemData.PartColorGuideFontFamily,
                    CurrentColorGuideItemData.PartColorGuideFontStyle,
                    CurrentColorGuideItemData.PartColorGuideFontSize,
                    CurrentColorGuideItemData.PartColorGuideFontColor,
                    CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                    CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    CurrentColorGuideItemData.PaddingUnit,
                    true
                );
            };
        });
        // Choosing a thickness from the popup also turns the border on. Int32.Parse relies on the
        // item's OriginalText being a plain integer such as "2", and there is no try block around
        // it here.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                true,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                Int32.Parse(item.OriginalText),
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        };
        // Applies typed thickness live, but only while the field has focus, so that programmatic
        // refreshes from initComponent do not write back into the item. The "px" suffix the field
        // shows is ignored; text that does not parse, such as an empty field, becomes 0.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
        {
            if (m_Input_Colors_Border.isSelected == false)
            {
                return;
            }

            try
            {
                CurrentColorGuideItemData.PartColorGuideBorderThickness = Int32.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                CurrentColorGuideItemData.PartColorGuideBorderThickness = 0;
            }
            // Any typed thickness switches the border on in the item, including the 0 that
            // unparsable text produces. The deselect handler puts the saved flag back before it
            // calls the wrapper.
            CurrentColorGuideItemData.IsPartColorGuideUseBorder = true;
        });
        // Saves the three values that the deselect handler restores. These are taken before any
        // typing changes the item.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
        {
            prevUseBorder = CurrentColorGuideItemData.IsPartColorGuideUseBorder;
            prevBorderThickness = CurrentColorGuideItemData.PartColorGuideBorderThickness;
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
        });
        // Takes the typed thickness, returns the item to its state at focus, and sends one call
        // with the border on and the typed thickness. For example, at focus the thickness is 1
        // with the border off. Typing "3px" sets the item to 3 with the border on. On deselect the
        // item goes back to 1 and off, and the wrapper receives true and 3. Leaving the field
        // without typing still sends the border as on.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
        {
            int newThickness = CurrentColorGuideItemData.PartColorGuideBorderThickness;
            CurrentColorGuideItemData.PartColorGuideBorderThickness = prevBorderThickness;
            CurrentColorGuideItemData.IsPartColorGuideUseBorder = prevUseBorder;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                true,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                newThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });

        // Unlike the thickness popup, this handler leaves the border flag as the item holds it.
        // Int32.Parse on OriginalText again has no try block around it.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                Int32.Parse(item.OriginalText),
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        };
        // Applies a typed radius to the item only while the field has focus. Text that does not
        // parse sets the radius to 0; this covers an empty field and a value such as "2.5", which
        // Int32.Parse rejects.
        EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
        {
            if (m_Input_Border_Radius.isSelected == false)
            {
                return;
            }

            try
            {
                CurrentColorGuideItemData.PartColorGuideBorderRadius = Int32.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                CurrentColorGuideItemData.PartColorGuideBorderRadius = 0;
            }
        });
        // Saves only the radius and the global flag, because the radius deselect handler restores
        // nothing else.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, () =>
        {
            prevBorderRadius = CurrentColorGuideItemData.PartColorGuideBorderRadius;
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
        });
        // Restores the saved radius and global flag, then sends the typed radius. Every other
        // value goes as the item currently holds it.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
        {
            int newRadius = CurrentColorGuideItemData.PartColorGuideBorderRadius;
            CurrentColorGuideItemData.PartColorGuideBorderRadius = prevBorderRadius;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                newRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });

        // Each visibility button sends a fixed IsShowColorName value in place of the item's
        // current one, so repeated clicks send the same value.
        EventDelegate.Add(m_Button_FontVisibility_On.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                false,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // This handler differs from the other visibility handler only in the fixed IsShowColorName
        // value it sends.
        EventDelegate.Add(m_Button_FontVisibility_Off.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                true,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });

        // The typeface is the selected item's OriginalText, passed as it is with no parsing.
        m_PopUpRoot_FontTypeface.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                item.OriginalText,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        };
        // Enum.Parse turns OriginalText into a UnityEngine.FontStyle. It is case-sensitive and
        // throws ArgumentException when the text names no FontStyle member.
        m_PopUpRoot_FontWeight.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        };
        // The font size comes from Int32.Parse on the item's OriginalText, with no try block
        // around it.
        m_PopUpRoot_FontSize.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                Int32.Parse(item.OriginalText),
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        };
        // Applies typed font size live while focused. Text that does not parse, such as an empty
        // field, leaves the last valid size, as in the global colour guide panel.
        EventDelegate.Add(m_Input_FontSize.onChange, () =>
        {
            if (m_Input_FontSize.isSelected == false)
            {
                return;
            }

            try
            {
                CurrentColorGuideItemData.PartColorGuideFontSize = Int32.Parse(m_Input_FontSize.value);
            }
            catch { }
        });
        // Saves the global flag and the font size for the deselect handler.
        EventDelegate.Add(m_Input_FontSize.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevFontSize = CurrentColorGuideItemData.PartColorGuideFontSize;
        });
        // Restores the saved size and global flag, then sends newFontSize. If the user typed only
        // text that failed to parse, newFontSize is the last size that did parse, or the saved
        // size if none did.
        EventDelegate.Add(m_Input_FontSize.onDeselected, () =>
        {
            int newFontSize = CurrentColorGuideItemData.PartColorGuideFontSize;
            CurrentColorGuideItemData.PartColorGuideFontSize = prevFontSize;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                newFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // The font colour picker touches no use flag. It saves only the colour and the global
        // flag, in locals captured by this dialog's callbacks.
        EventDelegate.Add(m_Button_FontColor.onClick, () =>
        {
            Color prevColor = CurrentColorGuideItemData.PartColorGuideFontColor;
            bool prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            var colorPickerDialog = Ins_ColorPickerDialog.Instantiate
            (
                m_Button_FontColor.GetComponent<UIWidget>(),
                CurrentColorGuideItemData.PartColorGuideFontColor,
                true
            );
            // Writes the colour straight into the item and makes no wrapper call. No flag is
            // forced on here, unlike the fill and border pickers.
            colorPickerDialog.onColorChange = (Color newColor) =>
            {
                CurrentColorGuideItemData.PartColorGuideFontColor = newColor;
            };
            // Restores the global flag and the saved colour before the call, then sends the final
            // colour. Closing without picking sends the saved colour again.
            colorPickerDialog.onClose = () =>
            {
                Color newColor = CurrentColorGuideItemData.PartColorGuideFontColor;
                CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
                CurrentColorGuideItemData.PartColorGuideFontColor = prevColor;
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
                (
                    CurrentColorGuideItemData,
                    false,
                    CurrentColorGuideItemData.ContentRect,
                    CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                    CurrentColorGuideItemData.PartColorGuideBgColor,
                    CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                    CurrentColorGuideItemData.PartColorGuideBorderColor,
                    CurrentColorGuideItemData.PartColorGuideBorderThickness,
                    CurrentColorGuideItemData.PartColorGuideBorderRadius,
                    CurrentColorGuideItemData.IsShowColorName,
                    CurrentColorGuideItemData.PartColorGuideFontFamily,
                    CurrentColorGuideItemData.PartColorGuideFontStyle,
                    CurrentColorGuideItemData.PartColorGuideFontSize,
                    newColor,
                    CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                    CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                    CurrentColorGuideItemData.PaddingUnit,
                    true
                );
            };
        });

        // Parses the typed number in the display unit. Text that does not parse, such as an empty
        // field or a lone "-", counts as 0. float.Parse uses the current culture, so the decimal
        // separator follows the system setting. The value is converted to millimetres, and only x,
        // the left side, is replaced.
        EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingLeft.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // The whole Vector4 is rebuilt because the property returns a copy of the struct, and
            // assigning .x on that copy would not compile.
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(value, CurrentColorGuideItemData.PartColorGuidePaddingInMili.y, CurrentColorGuideItemData.PartColorGuidePaddingInMili.z, CurrentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        // Saves the whole padding vector and the global flag, so the deselect handler can undo
        // every side changed while this field had focus.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Takes the edited vector, returns the item to the saved one, and sends the edited vector.
        // That vector holds the new left value and the other three sides as they stood.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
        {
            Vector4 newPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Works like the left padding field, but replaces only y, the right side.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingRight.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(CurrentColorGuideItemData.PartColorGuidePaddingInMili.x, value, CurrentColorGuideItemData.PartColorGuidePaddingInMili.z, CurrentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        // Saves the same values as the other padding fields: the full vector and the global flag.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restores the saved vector and global flag, then sends the vector that holds the edited
        // right side.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
        {
            Vector4 newPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Works like the left padding field, but replaces only z, the bottom side.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingBottom.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(CurrentColorGuideItemData.PartColorGuidePaddingInMili.x, CurrentColorGuideItemData.PartColorGuidePaddingInMili.y, value, CurrentColorGuideItemData.PartColorGuidePaddingInMili.w);
        });
        // Saves the full padding vector and the global flag for the matching deselect handler.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restores the saved vector and global flag, then sends the vector that holds the edited
        // bottom side.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
        {
            Vector4 newPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Works like the left padding field, but replaces only w, the top side.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingTop.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = new Vector4(CurrentColorGuideItemData.PartColorGuidePaddingInMili.x, CurrentColorGuideItemData.PartColorGuidePaddingInMili.y, CurrentColorGuideItemData.PartColorGuidePaddingInMili.z, value);
        });
        // Saves the full padding vector and the global flag for the matching deselect handler.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
        });
        // Restores the saved vector and global flag, then sends the vector that holds the edited
        // top side.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
        {
            Vector4 newPadding = CurrentColorGuideItemData.PartColorGuidePaddingInMili;
            CurrentColorGuideItemData.PartColorGuidePaddingInMili = prevPadding;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                newPadding,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Sends the parsed unit with the millimetre padding and spacing unchanged, so only their
        // display changes. Enum.Parse throws if OriginalText names no LengthUnitT member.
        m_PopUpRoot_Unit.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true
            );
            // Runs after the wrapper call and rewrites the padding and spacing fields from the
            // item.
            OnChangeUnit();
        };
        // Works like the padding fields. The typed value is converted from PaddingUnit to
        // millimetres, and only x of the assembly margin is replaced in a rebuilt Vector2.
        EventDelegate.Add(m_Input_SpacingX.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_SpacingX.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili = new Vector2(value, CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y);
        });
        // Saves the whole assembly margin and the global flag for the deselect handler.
        EventDelegate.Add(m_Input_SpacingX.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevAssemblyMargin = CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
        });
        // Returns the item to the saved margin and global flag, then sends the margin that holds
        // the edited x.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, () =>
        {
            Vector2 newAssemblyMargin = CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
            CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili = prevAssemblyMargin;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                newAssemblyMargin,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Same as the X spacing field, but only y of the assembly margin is replaced.
        EventDelegate.Add(m_Input_SpacingY.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_SpacingY.value);
            }
            catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentColorGuideItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili = new Vector2(CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, value);
        });
        // Saves the whole assembly margin and the global flag for the deselect handler.
        EventDelegate.Add(m_Input_SpacingY.onSelected, () =>
        {
            prevUseGlobal = CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle;
            prevAssemblyMargin = CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
        });
        // Returns the item to the saved margin and global flag, then sends the margin that holds
        // the edited y.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, () =>
        {
            Vector2 newAssemblyMargin = CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili;
            CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili = prevAssemblyMargin;
            CurrentColorGuideItemData.IsPartColorGuideUseGlobalStyle = prevUseGlobal;
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                newAssemblyMargin,
                CurrentColorGuideItemData.PaddingUnit,
                true
            );
        });
        // Identical to the padding unit handler, because both popups set the one PaddingUnit
        // shared by padding and spacing.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += (item) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartColorGuide
            (
                CurrentColorGuideItemData,
                false,
                CurrentColorGuideItemData.ContentRect,
                CurrentColorGuideItemData.IsPartColorGuideUseBackground,
                CurrentColorGuideItemData.PartColorGuideBgColor,
                CurrentColorGuideItemData.IsPartColorGuideUseBorder,
                CurrentColorGuideItemData.PartColorGuideBorderColor,
                CurrentColorGuideItemData.PartColorGuideBorderThickness,
                CurrentColorGuideItemData.PartColorGuideBorderRadius,
                CurrentColorGuideItemData.IsShowColorName,
                CurrentColorGuideItemData.PartColorGuideFontFamily,
                CurrentColorGuideItemData.PartColorGuideFontStyle,
                CurrentColorGuideItemData.PartColorGuideFontSize,
                CurrentColorGuideItemData.PartColorGuideFontColor,
                CurrentColorGuideItemData.PartColorGuidePaddingInMili,
                CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true
            );
            OnChangeUnit();
        };
        #endregion
    }

    /// <summary>
    /// Rewrites every padding and spacing field from the item's millimetre values in its current
    /// PaddingUnit, and sets both unit labels. Unlike initComponent, it also overwrites a field
    /// that has focus. It reads PaddingUnit back from the item, so it shows the new unit only if
    /// the preceding wrapper call has already updated the item.
    /// </summary>
    void OnChangeUnit()
    {
        Ins_StyleHelper.LengthUnitT unitT = CurrentColorGuideItemData.PaddingUnit;
        float paddingL = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);
        float paddingR = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);
        float paddingB = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);
        float paddingT = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuidePaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);

        m_Input_PaddingLeft.Set($"{paddingL}", false);
        m_Input_PaddingRight.Set($"{paddingR}", false);
        m_Input_PaddingBottom.Set($"{paddingB}", false);
        m_Input_PaddingTop.Set($"{paddingT}", false);
        m_PopUpRoot_Unit.valueLabel.text = unitT.ToString();

        float assemblyMarginX = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);
        float assemblyMarginY = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentColorGuideItemData.PartColorGuideAssemblyMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unitT, 3);

        m_Input_SpacingX.Set($"{assemblyMarginX}", false);
        m_Input_SpacingY.Set($"{assemblyMarginY}", false);
        m_PopUpRoot_SpacingUnit.valueLabel.text = unitT.ToString();
    }

    /// <summary>
    /// Follows the page view's selection. It returns when there is no page view, when the selection
    /// is not a colour guide, or when the same item is already shown. Otherwise it moves the
    /// onDataChanged and onStyleChanged subscriptions from the old item to the new one, then
    /// refreshes the widgets and lays the panel out again.
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {
        if
        (
            Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.ColorGuide
        )
        {
            return;
        }

        // Without this equality check, reselecting the same item would add initComponent to its
        // events a second time, and it would then run once for each copy added.
        if
        (
            Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta != null &&
            CurrentColorGuideItemData == Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData
        )
        {
            return;
        }

        // Unsubscribes before the item is replaced, so the old item no longer refreshes this
        // panel.
        if (CurrentColorGuideItemData != null)
        {
            CurrentColorGuideItemData.onDataChanged -= initComponent;
            CurrentColorGuideItemData.onStyleChanged -= initComponent;
        }

        // When the selection is a colour guide but has no item meta, the old item stays in
        // CurrentColorGuideItemData, now unsubscribed, and the widgets keep their old values.
        if (Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta == null)
        {
            return;
        }
        CurrentColorGuideItemData = Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData;
        // ItemData can be null. In that case nothing is subscribed, and the initComponent call
        // below returns at once.
        if (CurrentColorGuideItemData != null)
        {
            CurrentColorGuideItemData.onDataChanged += initComponent;
            CurrentColorGuideItemData.onStyleChanged += initComponent;
        }
        // Runs after subscribing, so the widgets start from the new item's values and later
        // changes to the item reach the panel through its events.
        initComponent();
        Reposition();
    }
    #endregion
}
