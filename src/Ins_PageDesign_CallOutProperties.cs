/*
 * Edits the style of the callout selected in the page view. It mirrors that callout's
 * Ins_CallOutItemData into NGUI and custom controls and turns each user edit into a call on
 * BelleMexWrapper.Instance. Start loads the current selection, wires every control once in
 * initEventHandler, and fills the controls through initComponent. initComponent runs again
 * whenever the selected data, the global callout style or the padding unit raises a change event.
 * Typed inputs and color pickers keep the pre-edit value in a few shared prev fields between the
 * start and the end of one edit, so only one such edit can be in flight at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Properties panel for the selected callout. Every control follows one rule: the final value goes
/// to BelleMexWrapper.Instance as a complete set of callout style arguments. Controls that preview
/// while editing write into the data directly, but put the old values back before that call.
/// </summary>
public class Ins_PageDesign_CallOutProperties : MonoBehaviour
{
    // ------------------------------------------------------
    // Callout Properties
    // ------------------------------------------------------
    public UIFlow m_Flow;
    /// <summary>
    /// Reposition calls ResetPosition on this scroll view after calling Reposition on m_Flow. It
    /// runs once the controls are filled for a newly selected callout, because initComponent can
    /// show or hide m_Widget_Multiplier and so change what the flow has to lay out.
    /// </summary>
    public UIScrollView m_ScrollView;
    /// <summary>
    /// initComponent enables this button only while the callout's IsUseGlobalStyle is false. Its
    /// click resends every current value with true as the second argument, where every other edit
    /// in this panel passes false.
    /// </summary>
    public SBButton m_Button_Revert;
    /// <summary>
    /// Enabled under the same condition as the revert button. Its click calls
    /// Ins_PageDesign_Style_CallOutItem with Ins_InsData.Current.StyleData and this callout's
    /// current values, so the callout's own settings are pushed into the shared style data rather
    /// than into the callout alone.
    /// </summary>
    public SBButton m_Button_UpdateGlobal;

    /// <summary>
    /// Tab index 0 stands for IsCalloutAsRows true and any other index for false. The onActived
    /// handler and initComponent use this same mapping in opposite directions, so changing the tab
    /// order means changing both places.
    /// </summary>
    public SBTabControl m_TabControl_CallOutLayout;
    /// <summary>
    /// Clicking does not flip IsUseBackground on the data. It sends the negated value to the
    /// wrapper, and the checkbox state is later set from the data in initComponent.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    /// <summary>
    /// Tinted with BgColor by initComponent. It only shows the stored color and is not read back
    /// anywhere in this class.
    /// </summary>
    public UISprite m_Sprite_Colors_Fill_Tile;

    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// Each menu item's OriginalText is parsed with int.Parse and sent as the new BorderThickness.
    /// Item text therefore has to be a bare integer such as "2", not "2px", or int.Parse throws
    /// before the wrapper is called.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    /// <summary>
    /// Shows BorderThickness with a "px" suffix, for example 3 becomes "3px". The onChange handler
    /// strips that suffix again before parsing.
    /// </summary>
    public UIInput m_Input_Colors_Border;
    /// <summary>
    /// Like the border thickness list, its item text is parsed as an int. The result goes into the
    /// BorderRadius slot of the wrapper call and nowhere else.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    /// <summary>
    /// Unlike the thickness inputs, this field shows BorderRadius as a bare number with no "px"
    /// suffix. Its onChange handler parses the text as it stands.
    /// </summary>
    public UIInput m_Input_Border_Radius;

    public SBButton m_Button_Colors_Divider_CheckBox;
    public SBButton m_Button_Colors_Divider_Tile;
    public UISprite m_Sprite_Colors_Divider_Tile;
    /// <summary>
    /// Item text is parsed as an int and sent as DividerThickness, in the twelfth argument position
    /// of the wrapper call.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Divider_Thickness;
    /// <summary>
    /// Shows DividerThickness with a "px" suffix, the same format as the border thickness input.
    /// </summary>
    public UIInput m_Input_Divider_Thickness;

    /// <summary>
    /// The three step-number lists feed CallOutFontFamily, CallOutFontStyle and CallOutFontSize
    /// respectively. initComponent writes only the family and style back into list labels; the size
    /// is shown in m_Input_StepNumber_Size.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_StepNumber_Typeface;
    public SBPopupListRoot m_PopUpRoot_StepNumber_Weight;
    public SBPopupListRoot m_PopUpRoot_StepNumber_Size;
    /// <summary>
    /// Holds CallOutFontSize as a bare integer. It is previewed through onChange and committed on
    /// deselect like the other typed inputs.
    /// </summary>
    public UIInput m_Input_StepNumber_Size;
    public SBButton m_Button_StepNumber_Color;
    public UISprite m_Sprite_StepNumber_Color;

    /// <summary>
    /// initComponent deactivates this whole block when MultiplierValue is below 2, so its
    /// visibility tab, lists, size input and color are only refreshed while it is active.
    /// </summary>
    public UIWidget m_Widget_Multiplier;

    /// <summary>
    /// initComponent selects tab 0 when IsShowMultiplier is true and tab 1 otherwise. The two
    /// buttons below send their own fixed values rather than going through an onActived handler.
    /// </summary>
    public SBTabControl m_TabControl_Multiplier_Visiblity;
    public SBButton m_Button_Multiplier_Visiblity_On;
    public SBButton m_Button_Multiplier_Visiblity_Off;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Typeface;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Weight;
    public SBPopupListRoot m_PopUpRoot_Multiplier_Size;
    public UIInput m_Input_Multiplier_Size;
    public SBButton m_Button_Multiplier_Color;
    public UISprite m_Sprite_Multiplier_Color;

    /// <summary>
    /// Before the list opens, its range is set from 0 to the callout's MultiplierValue. A chosen
    /// item goes to Ins_PageDesign_ChangeNumOfCalloutArrow rather than to the style call.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_NumArrows;
    /// <summary>
    /// Display only. initComponent fills it from GetCalloutNumArrows, and no handler in this class
    /// reads it back.
    /// </summary>
    public UIInput m_Input_NumArrows;
    /// <summary>
    /// Tabs 0 to 3 map to TriangleEmpty, TriangleFilled, NoHeads and None. The onActived switch and
    /// the switch in initComponent must keep this order in step.
    /// </summary>
    public SBTabControl m_TabControl_ArrowStyle;
    public SBPopupListRoot m_PopUpRoot_ArrowThickness;
    /// <summary>
    /// Values below 2 are ignored while typing and raised to 2 on deselect. A stored arrow
    /// thickness sent from this input is therefore never under 2.
    /// </summary>
    public UIInput m_Input_ArrowThickness;
    public SBButton m_Button_ArrowColor;
    public UISprite m_Sprite_ArrowColor;

    /// <summary>
    /// The four padding inputs map onto PaddingInMili as x = left, y = right, z = bottom, w = top.
    /// The fields show values in the callout's PaddingUnit, while the data holds millimeters.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Selecting a unit sends it as the callout's PaddingUnit. The millimeter values are left
    /// alone, and OnChangeUnit then rewrites the padding and margin fields in the new unit.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;

    /// <summary>
    /// MarginX and MarginY map to MarginInMili.x and .y. They are displayed and parsed in
    /// PaddingUnit, the same unit as the padding fields.
    /// </summary>
    public UIInput m_Input_MarginX;
    public UIInput m_Input_MarginY;
    /// <summary>
    /// Writes the same PaddingUnit value as m_PopUpRoot_PaddingUnit, so both unit labels always
    /// show one shared unit.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_MarginUnit;

    /// <summary>
    /// Its click hands the callout to Ins_PageDesign_ChangeSubModelShowAsSteps and then clears the
    /// page view selection.
    /// </summary>
    public SBButton m_Button_ConvertBackToSteps;

    /// <summary>
    /// Holds IsUseGlobalStyle as it was when the current edit began. Every onSelected handler and
    /// color picker click overwrites it, and the matching onDeselected or onClose puts it back onto
    /// the data before calling the wrapper.
    /// </summary>
    private bool prevUseGlobal;

    // ------------------------------------------------------
    // callout item data
    private Ins_CallOutItemData CurrentCallOutItemData { get; set; }

    // ------------------------------------------------------
    // CONSTRUCTOR
    public Ins_PageDesign_CallOutProperties()
    {

    }

    // ------------------------------------------------------
    // MONOBEHAVIOR METHODS

    void Start()
    {
        // Runs before the event wiring so a callout already selected when the panel starts is
        // adopted and hooked to onDataChanged and onStyleChanged. It does nothing if the page view
        // has no callout or callout-arrow selection.
        HandleOnChangedSelectingComponent();

        // Must run only once per instance. Every hookup in initEventHandler adds a handler, so a
        // second call would make each edit reach the wrapper twice.
        this.initEventHandler();
        // Returns at once when no callout was adopted above. In that case the controls keep
        // whatever the scene gave them.
        this.initComponent();

        // Lays out the flow and resets the scroll view after the first fill, so the panel opens at
        // its top.
        this.Reposition();
    }

    /// <summary>
    /// Detaches only the handlers registered on objects that outlive this panel: the static
    /// style-change lists, the page view's selection event and the current data's events. Left
    /// attached, those would keep calling initComponent or HandleOnChangedSelectingComponent on a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        // These three removals mirror the EventDelegate.Add calls in initEventHandler. They must
        // name the same method, initComponent, for the removal to match.
        EventDelegate.Remove(Ins_StyleData.onChangedCallout, this.initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, this.initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, this.initComponent);

        // Pairs with the += in initEventHandler.
        Ins_PageDesign_PageView.onChangedSelectingComponent -= this.HandleOnChangedSelectingComponent;

        // The data's handlers exist only if a callout was adopted, hence the null check before
        // removing them.
        if (CurrentCallOutItemData != null)
        {
            CurrentCallOutItemData.onDataChanged -= initComponent;
            CurrentCallOutItemData.onStyleChanged -= initComponent;
        }
    }

    // ------------------------------------------------------
    // PRIVATE METHODS

    bool prevUseBG;
    /// <summary>
    /// prevUseBG, prevUserBorder and prevShowDivider keep the on or off flag of fill, border and
    /// divider from when their color picker opened. The onClose handlers put these back before
    /// committing. Each is a field, so opening a second picker of the same kind before the first
    /// closes overwrites the saved flag.
    /// </summary>
    bool prevUserBorder;
    /// <summary>
    /// Saved when the divider color picker opens and when no other handler touches it. It is
    /// restored in that picker's onClose.
    /// </summary>
    bool prevShowDivider;

    /// <summary>
    /// Shared by every integer input: border thickness, border radius, divider thickness, step
    /// number size, multiplier size and arrow thickness. It holds the value from the input's
    /// onSelected until its onDeselected.
    /// </summary>
    int prevIntValue;

    /// <summary>
    /// Shared by the four padding inputs and the two margin inputs. It keeps the whole vector from
    /// onSelected so onDeselected can restore every component, not just the one edited.
    /// </summary>
    Vector4 prevVector;

    // ------------------------------------------------------
    // reposition
    private void Reposition()
    {
        // UIFlow.Reposition re-lays the stacked sections. It runs first so the scroll view resets
        // against the new layout.
        this.m_Flow.Reposition();
        // Moves the scroll view back to its start after the content size may have changed.
        this.m_ScrollView.ResetPosition();
    }

    // ------------------------------------------------------
    // init Event Handler
    private void initEventHandler()
    {
        // Each time the page view changes its selection, HandleOnChangedSelectingComponent decides
        // whether this panel should switch to another callout.
        Ins_PageDesign_PageView.onChangedSelectingComponent += this.HandleOnChangedSelectingComponent;

        // Revert button
        EventDelegate.Add(m_Button_Revert.onClick,
        () => {
            // Revert sends the callout's own current values unchanged, with true as the second
            // argument instead of false. Whatever the wrapper does with that flag, this panel only
            // redraws if the data later raises onDataChanged or onStyleChanged.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                true,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // UpdateGlobal button
        EventDelegate.Add(m_Button_UpdateGlobal.onClick,
        () => {
            // Copies the callout's settings into the global style. The style data comes first and
            // the callout second, with the same value order as the per-callout call but without
            // MultiplierPos.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                Ins_InsData.Current.StyleData,
                this.CurrentCallOutItemData,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Callout style has changed in the global styles panel
        EventDelegate.Add(Ins_StyleData.onChangedCallout, this.initComponent);
        // The global callout, callout style and padding unit changes all lead to initComponent. A
        // change made in the global styles panel therefore refreshes this panel even when this
        // callout's data raises nothing.
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, this.initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, this.initComponent);

        // TabControl_CallOutLayout
        this.m_TabControl_CallOutLayout.onActived += (int index) => {
            // index == 0 becomes IsCalloutAsRows. For example, tab 1 sends false and tab 0 sends
            // true, while every other value is copied from the current data.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                (index == 0),
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };

        // ------------------------------------------------------
        // Colors Fill CheckBox
        EventDelegate.Add(this.m_Button_Colors_Fill_CheckBox.onClick,
        () => {
            // Sends !IsUseBackground, so a callout with fill on becomes fill off and the reverse.
            // BgColor is passed unchanged so the previous color comes back when the fill is turned
            // on again.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                !this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Colors Fill Tile
        EventDelegate.Add(this.m_Button_Colors_Fill_Tile.onClick,
        () => {
            // The flag and the color are saved before anything is changed. prevUseBG is a field,
            // while prevColor is a local captured by the onClose closure for this click.
            this.prevUseBG = this.CurrentCallOutItemData.IsUseBackground;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
            Color prevColor = this.CurrentCallOutItemData.BgColor;
            // Turns fill on for the preview, so picking a color on a callout with fill off is
            // visible while the dialog is open.
            this.CurrentCallOutItemData.IsUseBackground = true;

            // Opens the dialog anchored to the tile's UIWidget and starts it at the current
            // BgColor.
            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), this.CurrentCallOutItemData.BgColor, true);
            // Each color change writes straight into the data for live preview and keeps the fill
            // on. The wrapper is not involved until the dialog closes.
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.BgColor = newColor;
                this.CurrentCallOutItemData.IsUseBackground = true;
            };
            // The picked color is read before the restore lines below overwrite BgColor with the
            // saved one.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.BgColor;

                // Puts fill flag, color and global flag back to their pre-dialog state, so the
                // data matches what it was before the preview when the wrapper receives the new
                // values.
                this.CurrentCallOutItemData.IsUseBackground = this.prevUseBG;
                this.CurrentCallOutItemData.BgColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits with fill forced on and the picked color. Closing without a change still
                // sends the original color with fill on; for example, a callout with fill off and
                // color C becomes fill on with color C.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    true,
                    currentColor,
                    this.CurrentCallOutItemData.IsUseBorder,
                    this.CurrentCallOutItemData.BorderColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    this.CurrentCallOutItemData.IsShowDivider,
                    this.CurrentCallOutItemData.DividerColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    this.CurrentCallOutItemData.CallOutFontColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    this.CurrentCallOutItemData.MultiplierFontColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    this.CurrentCallOutItemData.ArrowColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // Colors Border CheckBox
        EventDelegate.Add(this.m_Button_Colors_Border_CheckBox.onClick,
        () => {
            // Sends !IsUseBorder with the other border values unchanged, in the same way as the
            // fill checkbox.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                !this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Colors Border Tile
        EventDelegate.Add(this.m_Button_Colors_Border_Tile.onClick,
        () => {
            // Saves the border flag and color before the preview turns the border on. prevColor
            // here is local to this click.
            this.prevUserBorder = this.CurrentCallOutItemData.IsUseBorder;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
            Color prevColor = this.CurrentCallOutItemData.BorderColor;
            // Forces the border visible for the preview, even when it was off, so the picked color
            // can be seen.
            this.CurrentCallOutItemData.IsUseBorder = true;

            // Anchored to the border tile and seeded with BorderColor.
            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), this.CurrentCallOutItemData.BorderColor, true);
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.BorderColor = newColor;
                this.CurrentCallOutItemData.IsUseBorder = true;
            };
            // Reads the previewed color first, then restores IsUseBorder, BorderColor and
            // IsUseGlobalStyle from before the dialog.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.BorderColor;

                this.CurrentCallOutItemData.IsUseBorder = this.prevUserBorder;
                this.CurrentCallOutItemData.BorderColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits with IsUseBorder true and the picked color in the border color slot; all
                // other values come from the restored data.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    this.CurrentCallOutItemData.IsUseBackground,
                    this.CurrentCallOutItemData.BgColor,
                    true,
                    currentColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    this.CurrentCallOutItemData.IsShowDivider,
                    this.CurrentCallOutItemData.DividerColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    this.CurrentCallOutItemData.CallOutFontColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    this.CurrentCallOutItemData.MultiplierFontColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    this.CurrentCallOutItemData.ArrowColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // Colors Border PopupList
        this.m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) => {
            // int.Parse on the menu text supplies BorderThickness. A non-numeric item makes
            // int.Parse throw, and the wrapper is not called.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Live preview while typing: the parsed thickness goes straight into the data on every
        // change, and the wrapper is called only on deselect.
        EventDelegate.Add(m_Input_Colors_Border.onChange,
        () => {

            try
            {
                // The "px" suffix shown by initComponent is removed before parsing. For example,
                // "3px" becomes "3" and then 3, and a bare "3" gives the same result.
                this.CurrentCallOutItemData.BorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {
                // Any text int.Parse rejects, such as an empty field or "abc", previews as a
                // thickness of 0.
                this.CurrentCallOutItemData.BorderThickness = 0;
            }

            // Turns the border on while previewing so the typed thickness shows even on a callout
            // whose border was off. The onDeselected handler restores neither flag, and it commits
            // with the border on.
            this.CurrentCallOutItemData.IsUseBorder = true;
        });
        // Captures the thickness and global flag at the moment the field gains focus. These are
        // the values onDeselected puts back.
        EventDelegate.Add(m_Input_Colors_Border.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.BorderThickness;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for the border thickness field. It runs when focus leaves the field, not on
        // every keystroke.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected,
        () => {
            // The previewed value is taken before the restore, because the next line overwrites
            // BorderThickness with prevIntValue.
            int inputInt = this.CurrentCallOutItemData.BorderThickness;
            this.CurrentCallOutItemData.BorderThickness = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Commits with IsUseBorder true and the typed thickness. For example, typing "5px" on
            // a callout with no border sends border on with thickness 5.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                true,
                this.CurrentCallOutItemData.BorderColor,
                inputInt,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Colors Border Radius PopupList
        this.m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) => {
            // Menu text is parsed as the new BorderRadius and placed in the ninth value slot,
            // after BorderThickness.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Previews the radius in the data while typing. Unlike the thickness inputs, it neither
        // strips "px" nor changes any on/off flag.
        EventDelegate.Add(m_Input_Border_Radius.onChange,
        () => {
            try
            {
                // Parses the field text as it stands. "6" gives 6, while "6px" fails and falls to
                // the catch.
                this.CurrentCallOutItemData.BorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                // Rejected text previews as radius 0.
                this.CurrentCallOutItemData.BorderRadius = 0;
            }
        });
        // Saves the radius and global flag when the field gains focus, into the shared
        // prevIntValue and prevUseGlobal.
        EventDelegate.Add(m_Input_Border_Radius.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.BorderRadius;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for border radius. It takes the previewed value, restores the saved radius
        // and flag, then sends the typed radius.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected,
        () => {
            // Read before the restore below, which would otherwise replace it with the saved
            // radius.
            int inputInt = this.CurrentCallOutItemData.BorderRadius;
            this.CurrentCallOutItemData.BorderRadius = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Unlike the border thickness commit, IsUseBorder is passed through as stored, so
            // editing the radius does not turn the border on.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                inputInt,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // Colors Divider CheckBox
        EventDelegate.Add(this.m_Button_Colors_Divider_CheckBox.onClick,
        () => {
            // Sends !IsShowDivider and leaves the divider color and thickness unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                !this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Colors Divider Tile
        EventDelegate.Add(this.m_Button_Colors_Divider_Tile.onClick,
        () => {
            // Saves the divider flag and color before the preview forces the divider visible.
            this.prevShowDivider = this.CurrentCallOutItemData.IsShowDivider;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
            Color prevColor = this.CurrentCallOutItemData.DividerColor;
            // Shows the divider for the preview even if it was hidden.
            this.CurrentCallOutItemData.IsShowDivider = true;

            // The divider tile anchors the dialog, which starts at DividerColor.
            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Divider_Tile.GetComponent<UIWidget>(), this.CurrentCallOutItemData.DividerColor, true);
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.DividerColor = newColor;
                this.CurrentCallOutItemData.IsShowDivider = true;
            };
            // Closing the picker takes the previewed color, restores the divider flag, color and
            // global flag, then commits.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.DividerColor;

                this.CurrentCallOutItemData.IsShowDivider = this.prevShowDivider;
                this.CurrentCallOutItemData.DividerColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits with IsShowDivider true and the picked color in the divider color slot.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    this.CurrentCallOutItemData.IsUseBackground,
                    this.CurrentCallOutItemData.BgColor,
                    this.CurrentCallOutItemData.IsUseBorder,
                    this.CurrentCallOutItemData.BorderColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    true,
                    currentColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    this.CurrentCallOutItemData.CallOutFontColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    this.CurrentCallOutItemData.MultiplierFontColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    this.CurrentCallOutItemData.ArrowColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // Colors Divider PopupList
        this.m_PopUpRoot_Divider_Thickness.onSelectMenuItem += (SBMenuItem item) => {
            // Menu text becomes DividerThickness, the value just after DividerColor.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Same live-preview pattern as the border thickness field, with its own fallback value.
        EventDelegate.Add(m_Input_Divider_Thickness.onChange, () => {
            try
            {
                // Strips "px" the same way, so "2px" previews as 2.
                this.CurrentCallOutItemData.DividerThickness = int.Parse(m_Input_Divider_Thickness.value.Replace("px", ""));
            }
            catch
            {
                // Unparseable text previews as thickness 1, where the border thickness field falls
                // back to 0.
                this.CurrentCallOutItemData.DividerThickness = 1;
            }

            // Keeps the divider visible while a thickness is typed. The commit below also sends
            // the divider as shown.
            this.CurrentCallOutItemData.IsShowDivider = true;
        });
        // Records the divider thickness and global flag on focus.
        EventDelegate.Add(m_Input_Divider_Thickness.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.DividerThickness;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for divider thickness. It runs when the field loses focus.
        EventDelegate.Add(m_Input_Divider_Thickness.onDeselected,
        () => {
            // Must be read before the next line restores prevIntValue.
            int inputInt = this.CurrentCallOutItemData.DividerThickness;
            this.CurrentCallOutItemData.DividerThickness = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Commits with IsShowDivider true and the typed thickness, so typing a thickness on a
            // hidden divider turns it on.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                true,
                this.CurrentCallOutItemData.DividerColor,
                inputInt,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // Step Number PopUpLists
        this.m_PopUpRoot_StepNumber_Typeface.onSelectMenuItem += (SBMenuItem item) => {
            // The item's text itself is used as CallOutFontFamily, with no parsing. The family
            // name sent is exactly the menu text.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                item.OriginalText,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // The weight list sets CallOutFontStyle from the item's text.
        this.m_PopUpRoot_StepNumber_Weight.onSelectMenuItem += (SBMenuItem item) => {
            // Enum.Parse needs the text to equal a FontStyle member name in the same case. Any
            // other text throws before the wrapper is called.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // The size list sends its item text as CallOutFontSize.
        this.m_PopUpRoot_StepNumber_Size.onSelectMenuItem += (SBMenuItem item) => {
            // int.Parse on the item text, so size items must be plain integers.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Previews the step number size while typing. The field holds a bare integer, matching how
        // initComponent fills it.
        EventDelegate.Add(m_Input_StepNumber_Size.onChange, () =>
        {
            // The size is parsed with int.Parse and written to CallOutFontSize with no fallback
            // value.
            this.CurrentCallOutItemData.CallOutFontSize = int.Parse(this.m_Input_StepNumber_Size.value);
        });
        // Saves the font size and global flag when the size field gains focus.
        EventDelegate.Add(m_Input_StepNumber_Size.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.CallOutFontSize;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for the step number size.
        EventDelegate.Add(m_Input_StepNumber_Size.onDeselected,
        () => {
            // Takes the previewed size before it is replaced by the saved one.
            int inputInt = this.CurrentCallOutItemData.CallOutFontSize;
            this.CurrentCallOutItemData.CallOutFontSize = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Sends the typed size in the CallOutFontSize slot; no on/off flag is changed for the
            // step number.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                inputInt,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // step number color
        EventDelegate.Add(this.m_Button_StepNumber_Color.onClick, () => {
            // The step number color is saved in a local captured by the onClose closure. There is
            // no visibility flag to save, only the global flag.
            Color prevColor = this.CurrentCallOutItemData.CallOutFontColor;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;

            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_StepNumber_Color.GetComponent<UIWidget>(), this.CurrentCallOutItemData.CallOutFontColor, true);
            // Writes each picked color straight into CallOutFontColor for preview.
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.CallOutFontColor = newColor;
            };
            // Reads the previewed color, then restores the saved color and global flag before
            // committing.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.CallOutFontColor;

                this.CurrentCallOutItemData.CallOutFontColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits the picked color as CallOutFontColor and copies every other value from
                // the restored data.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    this.CurrentCallOutItemData.IsUseBackground,
                    this.CurrentCallOutItemData.BgColor,
                    this.CurrentCallOutItemData.IsUseBorder,
                    this.CurrentCallOutItemData.BorderColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    this.CurrentCallOutItemData.IsShowDivider,
                    this.CurrentCallOutItemData.DividerColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    currentColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    this.CurrentCallOutItemData.MultiplierFontColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    this.CurrentCallOutItemData.ArrowColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // ------------------------------------------------------
        // Multiplier Visibility on CheckBox
        EventDelegate.Add(this.m_Button_Multiplier_Visiblity_On.onClick,
        () => {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                false,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Multiplier Visibility Off CheckBox
        EventDelegate.Add(this.m_Button_Multiplier_Visiblity_Off.onClick,
        () => {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                true,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // Multiplier PopUpLists
        this.m_PopUpRoot_Multiplier_Typeface.onSelectMenuItem += (SBMenuItem item) => {
            // The item text becomes MultiplierFontFamily. MultiplierPos is copied unchanged here
            // and in every other call, since no control in this panel edits it.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                item.OriginalText,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // The multiplier weight list mirrors the step number weight list.
        this.m_PopUpRoot_Multiplier_Weight.onSelectMenuItem += (SBMenuItem item) => {
            // The item text must name a FontStyle member exactly, or Enum.Parse throws.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // The multiplier size list sends its item text as MultiplierFontSize.
        this.m_PopUpRoot_Multiplier_Size.onSelectMenuItem += (SBMenuItem item) => {
            // int.Parse on the item text supplies MultiplierFontSize.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Previews the multiplier size from the field, parsed with int.Parse and without a
        // fallback.
        EventDelegate.Add(m_Input_Multiplier_Size.onChange, ()=> {
            this.CurrentCallOutItemData.MultiplierFontSize = int.Parse(this.m_Input_Multiplier_Size.value);
        });
        // Saves the multiplier size and global flag on focus, reusing the shared prevIntValue.
        EventDelegate.Add(m_Input_Multiplier_Size.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.MultiplierFontSize;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for the multiplier size field.
        EventDelegate.Add(m_Input_Multiplier_Size.onDeselected,
        () => {
            // Read before the restore on the next line.
            int inputInt = this.CurrentCallOutItemData.MultiplierFontSize;
            this.CurrentCallOutItemData.MultiplierFontSize = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Sends the typed size as MultiplierFontSize and leaves IsShowMultiplier as stored.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                inputInt,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // multiplier color
        EventDelegate.Add(this.m_Button_Multiplier_Color.onClick, () => {

            // Saves the multiplier color in a closure local and the global flag in the shared
            // field.
            Color prevColor = this.CurrentCallOutItemData.MultiplierFontColor;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;

            // Anchored to the multiplier color button and started at MultiplierFontColor.
            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Multiplier_Color.GetComponent<UIWidget>(), this.CurrentCallOutItemData.MultiplierFontColor, true);
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.MultiplierFontColor = newColor;
            };
            // Restores color and global flag after taking the previewed color.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.MultiplierFontColor;

                this.CurrentCallOutItemData.MultiplierFontColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits the picked color in the MultiplierFontColor slot.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    this.CurrentCallOutItemData.IsUseBackground,
                    this.CurrentCallOutItemData.BgColor,
                    this.CurrentCallOutItemData.IsUseBorder,
                    this.CurrentCallOutItemData.BorderColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    this.CurrentCallOutItemData.IsShowDivider,
                    this.CurrentCallOutItemData.DividerColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    this.CurrentCallOutItemData.CallOutFontColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    currentColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    this.CurrentCallOutItemData.ArrowColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // ------------------------------------------------------
        // Num arrow popUp
        this.m_PopUpRoot_NumArrows.onPopup += () => {
            // Runs each time the list opens, after PopUpGO exists, so the offered range follows
            // the callout's current MultiplierValue rather than its value at setup.
            Ins_Size_PopUp sizeComponent = this.m_PopUpRoot_NumArrows.PopUpGO.GetComponent<Ins_Size_PopUp>();
            // The range starts at 0, so zero arrows can be chosen.
            sizeComponent.SizeStart = 0;
            // The upper bound is the callout's MultiplierValue. For example, a multiplier of 4
            // gives a list from 0 to 4.
            sizeComponent.SizeEnd = this.CurrentCallOutItemData.MultiplierValue;
        };
        // The arrow count is sent through its own wrapper method, not through the full style call.
        this.m_PopUpRoot_NumArrows.onSelectMenuItem += (SBMenuItem item) => {
            int newNumArrows;
            // TryParse skips items whose text is not an integer instead of throwing.
            if (int.TryParse(item.OriginalText, out newNumArrows))
            {
                // Only the callout, the parsed count and true are passed. initComponent later
                // shows the count from GetCalloutNumArrows.
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeNumOfCalloutArrow(
                    this.CurrentCallOutItemData,
                    newNumArrows,
                    true);
            }
        };

        // Arrow styles
        this.m_TabControl_ArrowStyle.onActived += (int index) => {
            // Starts at None, so any index outside 0 to 3 also sends None.
            Ins_StyleHelper.ArrowStyleT arrowStyle = Ins_StyleHelper.ArrowStyleT.None;

            switch (index)
            {
                // Tab 0 sends TriangleEmpty.
                case 0:
                    arrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleEmpty;
                    break;
                // Tab 1 sends TriangleFilled.
                case 1:
                    arrowStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
                    break;
                // Tab 2 sends NoHeads.
                case 2:
                    arrowStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
                    break;
                // Tab 3 sends None, which is also the starting value.
                case 3:
                    arrowStyle = Ins_StyleHelper.ArrowStyleT.None;
                    break;
            }

            // Only the ArrowStyle slot carries the new value; everything else is copied from the
            // data.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                arrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // The arrow thickness list sends its item text as ArrowThickness.
        this.m_PopUpRoot_ArrowThickness.onSelectMenuItem += (SBMenuItem item) => {
            // The item text is parsed with int.Parse. These items bypass the lower bound of 2
            // enforced on the typed field.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                int.Parse(item.OriginalText),
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        };
        // Previews typed arrow thickness, but only for values of 2 or more.
        EventDelegate.Add(m_Input_ArrowThickness.onChange,
        () => {
            // int.Parse on the raw field text; there is no "px" stripping for this field.
            int newThickness = int.Parse(m_Input_ArrowThickness.value);
            // Values under 2 leave the data at its last accepted value. For example, typing "1" on
            // the way to "15" keeps the previous thickness until "15" parses.
            if (newThickness < 2)
            {
                return;
            }

            // Reached only for thickness 2 or more.
            this.CurrentCallOutItemData.ArrowThickness = newThickness;
        });
        // Saves the arrow thickness and global flag on focus.
        EventDelegate.Add(m_Input_ArrowThickness.onSelected,
        () => {
            this.prevIntValue = this.CurrentCallOutItemData.ArrowThickness;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for arrow thickness.
        EventDelegate.Add(m_Input_ArrowThickness.onDeselected, () => {
            // Clamps to at least 2 before the restore. A stored 1 would be sent as 2.
            int inputInt = Mathf.Max(this.CurrentCallOutItemData.ArrowThickness, 2);
            this.CurrentCallOutItemData.ArrowThickness = this.prevIntValue;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Sends the clamped thickness in the ArrowThickness slot.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                inputInt,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // Arrow Color
        EventDelegate.Add(this.m_Button_ArrowColor.onClick, () => {

            // Saves the arrow color in a closure local, together with the shared global flag.
            Color prevColor = this.CurrentCallOutItemData.ArrowColor;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;

            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_ArrowColor.GetComponent<UIWidget>(), this.CurrentCallOutItemData.ArrowColor, false);
            colorPicker.onColorChange = (Color newColor) => {
                this.CurrentCallOutItemData.ArrowColor = newColor;
            };
            // Restores the pre-dialog arrow color and global flag after capturing the picked one.
            colorPicker.onClose = () => {
                Color currentColor = this.CurrentCallOutItemData.ArrowColor;

                this.CurrentCallOutItemData.ArrowColor = prevColor;
                this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

                // Commits the picked color as ArrowColor.
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                    this.CurrentCallOutItemData,
                    false,
                    this.CurrentCallOutItemData.IsCalloutAsRows,
                    this.CurrentCallOutItemData.IsUseBackground,
                    this.CurrentCallOutItemData.BgColor,
                    this.CurrentCallOutItemData.IsUseBorder,
                    this.CurrentCallOutItemData.BorderColor,
                    this.CurrentCallOutItemData.BorderThickness,
                    this.CurrentCallOutItemData.BorderRadius,
                    this.CurrentCallOutItemData.IsShowDivider,
                    this.CurrentCallOutItemData.DividerColor,
                    this.CurrentCallOutItemData.DividerThickness,
                    this.CurrentCallOutItemData.CallOutFontFamily,
                    this.CurrentCallOutItemData.CallOutFontStyle,
                    this.CurrentCallOutItemData.CallOutFontSize,
                    this.CurrentCallOutItemData.CallOutFontColor,
                    this.CurrentCallOutItemData.IsShowMultiplier,
                    this.CurrentCallOutItemData.MultiplierPos,
                    this.CurrentCallOutItemData.MultiplierFontFamily,
                    this.CurrentCallOutItemData.MultiplierFontStyle,
                    this.CurrentCallOutItemData.MultiplierFontSize,
                    this.CurrentCallOutItemData.MultiplierFontColor,
                    this.CurrentCallOutItemData.ArrowStyle,
                    this.CurrentCallOutItemData.ArrowThickness,
                    currentColor,
                    this.CurrentCallOutItemData.PaddingInMili,
                    this.CurrentCallOutItemData.MarginInMili,
                    this.CurrentCallOutItemData.PaddingUnit,
                    true);
            };
        });

        // ------------------------------------------------------
        // padding left & right & top & bottom
        EventDelegate.Add(m_Input_PaddingLeft.onChange, () => {

            // Parse failures leave newValue at 0, so an empty or invalid field previews as zero
            // padding.
            float newValue = 0;

            try
            {
                // float.Parse on the raw text. If it throws, the empty catch keeps the 0 set
                // above.
                newValue = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {

            }

            // Converts from the callout's display unit to millimeters, since PaddingInMili is
            // stored in millimeters. initComponent converts the other way when filling the field.
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Rebuilds the whole vector with only x changed, because Vector4 is a struct returned
            // by value and its component cannot be assigned through the property.
            this.CurrentCallOutItemData.PaddingInMili = new Vector4(
                newValue,
                this.CurrentCallOutItemData.PaddingInMili.y,
                this.CurrentCallOutItemData.PaddingInMili.z,
                this.CurrentCallOutItemData.PaddingInMili.w
                );
        });
        // Saves the full padding vector and global flag on focus.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected,
        () => {
            this.prevVector = this.CurrentCallOutItemData.PaddingInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        // Commit step for left padding.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () => {
            // Takes the previewed vector, whose x holds the new millimeter value.
            Vector4 inputVector = this.CurrentCallOutItemData.PaddingInMili;
            // Restores all four components from before the edit.
            this.CurrentCallOutItemData.PaddingInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Sends the whole previewed vector as PaddingInMili, together with the unchanged
            // margin and unit.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                inputVector,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Same as the left field but for y, the right padding. Invalid text previews as 0.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () => {

            float newValue = 0;

            try
            {
                newValue = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {

            }

            // Display unit to millimeters, using the same arguments as the left field.
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Replaces only y, the right side.
            this.CurrentCallOutItemData.PaddingInMili = new Vector4(
                this.CurrentCallOutItemData.PaddingInMili.x,
                newValue,
                this.CurrentCallOutItemData.PaddingInMili.z,
                this.CurrentCallOutItemData.PaddingInMili.w
                );
        });
        EventDelegate.Add(m_Input_PaddingRight.onSelected,
        () => {
            this.prevVector = this.CurrentCallOutItemData.PaddingInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () => {
            Vector4 inputVector = this.CurrentCallOutItemData.PaddingInMili;
            this.CurrentCallOutItemData.PaddingInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                inputVector,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Bottom padding, stored in z. Invalid text previews as 0.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () => {

            float newValue = 0;

            try
            {
                newValue = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {

            }

            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Replaces only z, the bottom side.
            this.CurrentCallOutItemData.PaddingInMili = new Vector4(
                this.CurrentCallOutItemData.PaddingInMili.x,
                this.CurrentCallOutItemData.PaddingInMili.y,
                newValue,
                this.CurrentCallOutItemData.PaddingInMili.w
                );
        });
        EventDelegate.Add(m_Input_PaddingBottom.onSelected,
        () => {
            this.prevVector = this.CurrentCallOutItemData.PaddingInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () => {
            Vector4 inputVector = this.CurrentCallOutItemData.PaddingInMili;
            this.CurrentCallOutItemData.PaddingInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                inputVector,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Top padding, stored in w. Invalid text previews as 0.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () => {

            float newValue = 0;

            try
            {
                newValue = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {

            }

            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Replaces only w, the top side.
            this.CurrentCallOutItemData.PaddingInMili = new Vector4(
                this.CurrentCallOutItemData.PaddingInMili.x,
                this.CurrentCallOutItemData.PaddingInMili.y,
                this.CurrentCallOutItemData.PaddingInMili.z,
                newValue
                );
        });
        EventDelegate.Add(m_Input_PaddingTop.onSelected,
        () => {
            this.prevVector = this.CurrentCallOutItemData.PaddingInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () => {
            Vector4 inputVector = this.CurrentCallOutItemData.PaddingInMili;
            this.CurrentCallOutItemData.PaddingInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                inputVector,
                this.CurrentCallOutItemData.MarginInMili,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // padding unit
        this.m_PopUpRoot_PaddingUnit.onSelectMenuItem += (SBMenuItem item) => {

            // Sends the chosen unit with PaddingInMili and MarginInMili unchanged. A unit change
            // only alters how the stored millimeter values are shown, not the lengths themselves.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true);

            // OnChangeUnit reads PaddingUnit back from the data, so it shows the new unit only if
            // the wrapper call above has already stored it.
            this.OnChangeUnit();
        };

        // ------------------------------------------------------
        // margin x & y
        EventDelegate.Add(m_Input_MarginX.onChange, () => {

            // Margin X preview. Invalid text falls back to 0, as in the padding fields.
            float newValue = 0;

            try
            {
                newValue = float.Parse(m_Input_MarginX.value);
            }
            catch
            {

            }

            // Margins are converted from PaddingUnit as well, matching how initComponent displays
            // them.
            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Assigns a new Vector2 with only x replaced.
            this.CurrentCallOutItemData.MarginInMili = new Vector2(
                newValue,
                this.CurrentCallOutItemData.MarginInMili.y
                );
        });
        EventDelegate.Add(m_Input_MarginX.onSelected,
        () => {
            // Margin values pass through the shared Vector4 prevVector. Only x and y matter to the
            // margin.
            this.prevVector = this.CurrentCallOutItemData.MarginInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_MarginX.onDeselected, () => {
            // The previewed margin is read into a Vector4 and converted back when assigned, so
            // only its x and y reach MarginInMili.
            Vector4 inputVector = this.CurrentCallOutItemData.MarginInMili;
            // Restores the pre-edit margin from prevVector.
            this.CurrentCallOutItemData.MarginInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            // Sends the previewed margin in the MarginInMili slot, after PaddingInMili.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                inputVector,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // Margin Y preview, with the same parsing and unit conversion as margin X.
        EventDelegate.Add(m_Input_MarginY.onChange, () => {

            float newValue = 0;

            try
            {
                newValue = float.Parse(m_Input_MarginY.value);
            }
            catch
            {

            }

            newValue = Ins_StyleHelper.LengthUnit.ConvertUnits(newValue, this.CurrentCallOutItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);

            // Replaces only y.
            this.CurrentCallOutItemData.MarginInMili = new Vector2(
                this.CurrentCallOutItemData.MarginInMili.x,
                newValue
                );
        });
        EventDelegate.Add(m_Input_MarginY.onSelected,
        () => {
            this.prevVector = this.CurrentCallOutItemData.MarginInMili;
            this.prevUseGlobal = this.CurrentCallOutItemData.IsUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_MarginY.onDeselected, () => {
            // Read before the restore on the next line, as with margin X.
            Vector4 inputVector = this.CurrentCallOutItemData.MarginInMili;
            this.CurrentCallOutItemData.MarginInMili = this.prevVector;
            this.CurrentCallOutItemData.IsUseGlobalStyle = this.prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                inputVector,
                this.CurrentCallOutItemData.PaddingUnit,
                true);
        });

        // ------------------------------------------------------
        // margin unit
        this.m_PopUpRoot_MarginUnit.onSelectMenuItem += (SBMenuItem item) => {

            // Writes the selected unit into PaddingUnit, the same argument as the padding unit
            // list. Both unit lists always end up showing the same value.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutItem(
                this.CurrentCallOutItemData,
                false,
                this.CurrentCallOutItemData.IsCalloutAsRows,
                this.CurrentCallOutItemData.IsUseBackground,
                this.CurrentCallOutItemData.BgColor,
                this.CurrentCallOutItemData.IsUseBorder,
                this.CurrentCallOutItemData.BorderColor,
                this.CurrentCallOutItemData.BorderThickness,
                this.CurrentCallOutItemData.BorderRadius,
                this.CurrentCallOutItemData.IsShowDivider,
                this.CurrentCallOutItemData.DividerColor,
                this.CurrentCallOutItemData.DividerThickness,
                this.CurrentCallOutItemData.CallOutFontFamily,
                this.CurrentCallOutItemData.CallOutFontStyle,
                this.CurrentCallOutItemData.CallOutFontSize,
                this.CurrentCallOutItemData.CallOutFontColor,
                this.CurrentCallOutItemData.IsShowMultiplier,
                this.CurrentCallOutItemData.MultiplierPos,
                this.CurrentCallOutItemData.MultiplierFontFamily,
                this.CurrentCallOutItemData.MultiplierFontStyle,
                this.CurrentCallOutItemData.MultiplierFontSize,
                this.CurrentCallOutItemData.MultiplierFontColor,
                this.CurrentCallOutItemData.ArrowStyle,
                this.CurrentCallOutItemData.ArrowThickness,
                this.CurrentCallOutItemData.ArrowColor,
                this.CurrentCallOutItemData.PaddingInMili,
                this.CurrentCallOutItemData.MarginInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true);

            // Refreshes padding and margin fields and both unit labels.
            this.OnChangeUnit();
        };

        // ------------------------------------------------------
        // Convert back to Standalone Steps
        EventDelegate.Add(m_Button_ConvertBackToSteps.onClick, () => {
            
            // Hands the callout to Ins_PageDesign_ChangeSubModelShowAsSteps, with true as the
            // second argument.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeSubModelShowAsSteps(this.CurrentCallOutItemData, true);
            // Clears the page view selection. If that raises onChangedSelectingComponent,
            // HandleOnChangedSelectingComponent returns early because the type is None, and the
            // panel keeps its last data reference.
            Ins_PageDesign_PageView.Current.SetSelectedComponent(null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
        });
    }

    // ------------------------------------------------------
    // init components
    private void initComponent()
    {
        // Nothing to show before a callout is adopted, so it returns early. This also lets the
        // static style events call it safely before any selection.
        if (this.CurrentCallOutItemData == null)
            return;

        // ------------------------------------------------------
        // revert button enabled
        if (!this.CurrentCallOutItemData.IsUseGlobalStyle)
        {
            // A callout that has its own style can be reverted or pushed to the global style. One
            // that follows the global style has nothing to revert, so both buttons are disabled.
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        // ------------------------------------------------------
        // Tab Control Callout Layout
        this.m_TabControl_CallOutLayout.SetActiveTab((this.CurrentCallOutItemData.IsCalloutAsRows) ? 0 : 1, false);

        // ------------------------------------------------------
        // Colors Fill CheckBox
        m_Button_Colors_Fill_CheckBox.IsChecked = this.CurrentCallOutItemData.IsUseBackground;

        // Colors Fill Tile
        m_Sprite_Colors_Fill_Tile.color = this.CurrentCallOutItemData.BgColor;

        // ------------------------------------------------------
        // Colors Border CheckBox
        m_Button_Colors_Border_CheckBox.IsChecked = this.CurrentCallOutItemData.IsUseBorder;

        // Colors Border thickness
        if (!this.m_Input_Colors_Border.isSelected)
        {
            // Skipped while the field has focus, so a refresh during typing does not replace what
            // the user is entering. The "px" suffix here is what the onChange handler strips; Set
            // with false does not raise onChange, so the refresh does not write back into the
            // data.
            m_Input_Colors_Border.Set(string.Empty + this.CurrentCallOutItemData.BorderThickness + "px", false);
        }

        // Colors Border Tile
        m_Sprite_Colors_Border_Tile.color = this.CurrentCallOutItemData.BorderColor;

        // Colors Border Radius
        if (!this.m_Input_Border_Radius.isSelected)
        {
            // Radius is shown without a suffix, matching its onChange parser.
            m_Input_Border_Radius.Set(string.Empty + this.CurrentCallOutItemData.BorderRadius, false);
        }

        // ------------------------------------------------------
        // Colors Divider CheckBox
        m_Button_Colors_Divider_CheckBox.IsChecked = this.CurrentCallOutItemData.IsShowDivider;

        // Colors Divider thickness
        if (!this.m_Input_Divider_Thickness.isSelected)
        {
            // Divider thickness gets the same "px" format and focus guard as border thickness.
            m_Input_Divider_Thickness.Set(string.Empty + this.CurrentCallOutItemData.DividerThickness + "px", false);
        }

        // Colors Divider Tile
        m_Sprite_Colors_Divider_Tile.color = this.CurrentCallOutItemData.DividerColor;

        // ------------------------------------------------------
        // Step Number PopupLists
        this.m_PopUpRoot_StepNumber_Typeface.valueLabel.text = this.CurrentCallOutItemData.CallOutFontFamily;
        // FontStyle.ToString gives the member name, the same text the weight list's handler parses
        // back.
        this.m_PopUpRoot_StepNumber_Weight.valueLabel.text = this.CurrentCallOutItemData.CallOutFontStyle.ToString();
        // The size field is left alone while focused.
        if (!this.m_Input_StepNumber_Size.isSelected)
        {
            m_Input_StepNumber_Size.Set(string.Empty + this.CurrentCallOutItemData.CallOutFontSize, false);
        }
        // The sprite shows the stored step number color.
        m_Sprite_StepNumber_Color.color = this.CurrentCallOutItemData.CallOutFontColor;

        // Multiplier widget visibility
        if (this.CurrentCallOutItemData.MultiplierValue < 2)
        {
            // A multiplier below 2, for example 1, hides the whole multiplier block and skips
            // refreshing its controls.
            this.m_Widget_Multiplier.gameObject.SetActive(false);
        }
        else
        {
            // From 2 upward the block is shown and filled from the multiplier values.
            this.m_Widget_Multiplier.gameObject.SetActive(true);

            // ------------------------------------------------------
            // Tab Control Multiplier Visibility
            this.m_TabControl_Multiplier_Visiblity.SetActiveTab((this.CurrentCallOutItemData.IsShowMultiplier) ? 0 : 1, false);

            // ------------------------------------------------------
            // Multiplier PopUpLists
            this.m_PopUpRoot_Multiplier_Typeface.valueLabel.text = this.CurrentCallOutItemData.MultiplierFontFamily;
            // The weight label uses the FontStyle name, like the step number weight.
            this.m_PopUpRoot_Multiplier_Weight.valueLabel.text = this.CurrentCallOutItemData.MultiplierFontStyle.ToString();
            if (!this.m_Input_Multiplier_Size.isSelected)
            {
                // Not overwritten while the multiplier size field has focus.
                m_Input_Multiplier_Size.Set(string.Empty + this.CurrentCallOutItemData.MultiplierFontSize, false);
            }
            // The multiplier color tile follows MultiplierFontColor.
            m_Sprite_Multiplier_Color.color = this.CurrentCallOutItemData.MultiplierFontColor;
        }

        // ------------------------------------------------------
        // Num Arrows
        this.m_Input_NumArrows.Set(this.CurrentCallOutItemData.GetCalloutNumArrows().ToString(), false);

        // ------------------------------------------------------
        // Arrow type
        switch (this.CurrentCallOutItemData.ArrowStyle)
        {
            // This switch is the reverse of the onActived switch: TriangleEmpty goes to tab 0.
            case Ins_StyleHelper.ArrowStyleT.TriangleEmpty:
                this.m_TabControl_ArrowStyle.SetActiveTab(0, false);
                break;

            // TriangleFilled goes to tab 1.
            case Ins_StyleHelper.ArrowStyleT.TriangleFilled:
                this.m_TabControl_ArrowStyle.SetActiveTab(1, false);
                break;

            // NoHeads goes to tab 2.
            case Ins_StyleHelper.ArrowStyleT.NoHeads:
                this.m_TabControl_ArrowStyle.SetActiveTab(2, false);
                break;

            // None goes to tab 3. Any other ArrowStyle value leaves the tab as it was.
            case Ins_StyleHelper.ArrowStyleT.None:
                this.m_TabControl_ArrowStyle.SetActiveTab(3, false);
                break;
        }

        // Arrow Thickness
        if (!this.m_Input_ArrowThickness.isSelected)
        {
            // Shows the stored thickness unless the field has focus.
            this.m_Input_ArrowThickness.Set(this.CurrentCallOutItemData.ArrowThickness.ToString(), false);
        }

        // Arrow color
        this.m_Sprite_ArrowColor.color = this.CurrentCallOutItemData.ArrowColor;

        // ------------------------------------------------------
        // padding
        if (!this.m_Input_PaddingLeft.isSelected)
        {
            // Converts the stored millimeters into PaddingUnit for display. Left padding comes
            // from x, and the field is skipped while focused.
            this.m_Input_PaddingLeft.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }
        // Right padding comes from y.
        if (!this.m_Input_PaddingRight.isSelected)
        {
            this.m_Input_PaddingRight.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }
        // Bottom padding comes from z.
        if (!this.m_Input_PaddingBottom.isSelected)
        {
            this.m_Input_PaddingBottom.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }
        // Top padding comes from w.
        if (!this.m_Input_PaddingTop.isSelected)
        {
            this.m_Input_PaddingTop.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }

        // padding unit
        this.m_PopUpRoot_PaddingUnit.valueLabel.text = this.CurrentCallOutItemData.PaddingUnit.ToString();

        // ------------------------------------------------------
        // margin
        if (!this.m_Input_MarginX.isSelected)
        {
            // Margin X is shown in PaddingUnit, the only unit the data holds for both padding and
            // margin.
            this.m_Input_MarginX.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }
        // Margin Y uses the same conversion and focus guard.
        if (!this.m_Input_MarginY.isSelected)
        {
            this.m_Input_MarginY.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3), false);
        }

        // margin unit
        this.m_PopUpRoot_MarginUnit.valueLabel.text = this.CurrentCallOutItemData.PaddingUnit.ToString();
    }

    // ------------------------------------------------------
    // HandleOnChangedSelectingComponent
    private void HandleOnChangedSelectingComponent()
    {
        // Ignores any selection that is not a callout or a callout arrow. Selecting something else
        // keeps the last callout's data in the panel and its handlers attached.
        if (Ins_PageDesign_PageView.Current == null ||
            (Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.CallOut &&
            Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow))
            return;

        // ------------------------------------------------------
        // the same data, no process
        if (Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta != null &&
            this.CurrentCallOutItemData == Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta.ItemData)
            return;

        // ------------------------------------------------------
        // old data event handler
        if (this.CurrentCallOutItemData != null)
        {
            // Detaches from the old data before switching, so its later changes no longer redraw
            // this panel.
            this.CurrentCallOutItemData.onDataChanged -= initComponent;
            this.CurrentCallOutItemData.onStyleChanged -= initComponent;
        }

        // Without selection meta there is no new data. The old handlers stay removed, and
        // CurrentCallOutItemData keeps its previous value.
        if (Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == null)
            return;

        // ------------------------------------------------------
        // set up new data
        this.CurrentCallOutItemData = Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta.ItemData;

        // ------------------------------------------------------
        // setup event handlers for the new data
        if (this.CurrentCallOutItemData != null)
        {
            // The new data's change and style events now trigger initComponent, which is how
            // wrapper calls made from this panel get reflected back into the controls.
            this.CurrentCallOutItemData.onDataChanged += initComponent;
            this.CurrentCallOutItemData.onStyleChanged += initComponent;
        }

        // Fills every control from the new data before laying out.
        this.initComponent();

        // Resets layout and scroll, since the multiplier block may have changed visibility.
        this.Reposition();
    }

    /// <summary>
    /// Rewrites all padding and margin fields and both unit labels in the data's current
    /// PaddingUnit. Unlike initComponent, it sets the fields even when one has focus.
    /// </summary>
    private void OnChangeUnit()
    {
        // Converts each stored millimeter value into the display unit with the same arguments
        // initComponent uses, so both paths show the same text for the same data.
        float left = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);
        float right = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);
        float bottom = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);
        float top = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.PaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);

        // Set with false does not raise onChange, so these writes do not feed back into
        // PaddingInMili.
        this.m_Input_PaddingLeft.Set(left.ToString(), false);
        this.m_Input_PaddingRight.Set(right.ToString(), false);
        this.m_Input_PaddingBottom.Set(bottom.ToString(), false);
        this.m_Input_PaddingTop.Set(top.ToString(), false);

        // Shows the unit's enum name, the same text the unit lists parse back with Enum.Parse.
        this.m_PopUpRoot_PaddingUnit.valueLabel.text = this.CurrentCallOutItemData.PaddingUnit.ToString();

        // Margins are converted with PaddingUnit as well, matching their onChange parsing.
        float marginX = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.MarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);
        float marginY = Ins_StyleHelper.LengthUnit.ConvertUnits(this.CurrentCallOutItemData.MarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, this.CurrentCallOutItemData.PaddingUnit, 3);

        // Written without raising onChange, like the padding fields.
        this.m_Input_MarginX.Set(marginX.ToString(), false);
        this.m_Input_MarginY.Set(marginY.ToString(), false);

        // The margin label shows the same PaddingUnit as the padding label.
        this.m_PopUpRoot_MarginUnit.valueLabel.text = this.CurrentCallOutItemData.PaddingUnit.ToString();
    }
}
