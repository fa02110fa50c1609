/*
 * Edits the callout style held by the current Ins_StyleData through checkboxes, color tiles,
 * popups, a tab strip and text fields. Start wires every widget first and then fills the widgets
 * from the style data. After that, initComponent runs again each time the static callout-style or
 * padding-unit event fires, until OnDestroy unsubscribes it. Popups, checkboxes and the tab send a
 * value at once. Text fields and color pickers instead write into the style data while the user
 * edits; when the field is deselected or the picker closes, they put back the value saved at the
 * start and send the new one as an argument. The prev fields carry those saved values from the
 * start handlers to the end handlers.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Settings panel for the global callout box style. Every edit ends in one call to
/// BelleMexWrapper.Ins_PageDesign_Style_CallOutItem, which gets the full callout style with only
/// the edited field replaced.
/// </summary>
public class Ins_PageDesign_GlobalStyle_CallOut : MonoBehaviour
{
    /// <summary>
    /// Each widget reference below is set in the Inspector and used in initEventHandler without a
    /// null check. An unassigned one therefore throws in Start, which leaves the handlers after it
    /// unwired and initComponent unrun.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Colors_Fill_CheckBox;

    [SerializeField]
    public SBButton m_Button_Colors_Fill_Tile;

    /// <summary>
    /// In this class the tile is tinted only by initComponent, from the stored fill color.
    /// </summary>
    [SerializeField]
    public UISprite m_Sprite_Colors_Fill_Tile;

    [SerializeField]
    public SBButton m_Button_Colors_Border_CheckBox;

    [SerializeField]
    public SBButton m_Button_Colors_Border_Tile;

    [SerializeField]
    public UISprite m_Sprite_Colors_Border_Tile;

    /// <summary>
    /// Item texts must be plain integers, because the handler passes int.Parse(item.OriginalText).
    /// An item such as "2px" would throw a FormatException before the wrapper is called.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Colors_Border;

    /// <summary>
    /// Shows the border thickness with a "px" suffix. Its onChange, onSelected and onDeselected
    /// handlers preview, save and send the thickness.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// Like the thickness popup, its item texts go through int.Parse, here as the corner radius.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;

    /// <summary>
    /// Shows the radius as a bare number. Its onChange handler turns unparseable text into 0
    /// instead of keeping the old radius.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Colors_Border_Radius;

    [SerializeField]
    public SBButton m_Button_Colors_Divider_CheckBox;

    [SerializeField]
    public SBButton m_Button_Colors_Divider_Tile;

    [SerializeField]
    public UISprite m_Sprite_Colors_Divider_Tile;

    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Colors_Divider;

    /// <summary>
    /// Shows the divider thickness with the same "px" suffix as the border field, which its
    /// onChange handler strips before parsing.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Colors_Divider;

    /// <summary>
    /// The selected item's text is passed as the font family string with no parsing.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Typeface;

    /// <summary>
    /// Item texts must be exact UnityEngine.FontStyle member names, because the handler feeds them
    /// to System.Enum.Parse. That call throws on a text that names no member.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Weight;

    /// <summary>
    /// One selection here sets both the callout font size and the multiplier font size to the same
    /// parsed integer.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Size;

    /// <summary>
    /// Edits only the callout font size; the multiplier size keeps its stored value when this field
    /// commits.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Size;

    /// <summary>
    /// Opens a picker for the callout text color. That color has no on/off flag, so only the color
    /// itself is saved and restored.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Color;

    [SerializeField]
    public UISprite m_Sprite_Color;

    /// <summary>
    /// The tab order is fixed: index 0 is TriangleEmpty, 1 TriangleFilled, 2 NoHeads and 3 None.
    /// The onActived handler maps index to style, and initComponent maps style back to index.
    /// </summary>
    [SerializeField]
    public SBTabControl m_TabControl_ArrowStyle;

    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Arrow_Thickness;

    /// <summary>
    /// Typed values below 2 never reach the style data. The value sent on deselect is at least 2.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Arrow_Thickness;

    /// <summary>
    /// Opens a picker for the arrow color. As with the text color, no flag is saved or forced on.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Arrow_Color;

    [SerializeField]
    public UISprite m_Sprite_Arrow_Color;

    /// <summary>
    /// The four padding fields show millimeter values converted into PaddingUnit, and each one
    /// edits one component of CalloutPaddingInMili.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_PaddingLeft;

    [SerializeField]
    public UIInput m_Input_PaddingRight;

    [SerializeField]
    public UIInput m_Input_PaddingBottom;

    [SerializeField]
    public UIInput m_Input_PaddingTop;

    /// <summary>
    /// This popup and the spacing unit popup both send the single PaddingUnit value. Changing
    /// either one therefore changes the display unit for padding and spacing together.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;

    /// <summary>
    /// The two spacing fields edit the x and y of CalloutMarginInMili, also shown in PaddingUnit.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_SpacingX;

    [SerializeField]
    public UIInput m_Input_SpacingY;

    /// <summary>
    /// Shares PaddingUnit with the padding unit popup and triggers the same refresh afterwards.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    //Prev Value
    bool prevBoolValue;
    /// <summary>
    /// Values saved by an onSelected handler or a picker's onClick and read back by the matching
    /// onDeselected or onClose. prevBoolValue is shared by three pickers and two inputs, and
    /// prevIntValue by the border, radius, divider, size and arrow thickness fields. Each therefore
    /// holds the value of whichever edit started last, and is only correct while one edit is open
    /// at a time.
    /// </summary>
    int prevIntValue;
    /// <summary>
    /// Holds all four padding sides. Deselecting any padding field restores the whole vector, not
    /// just the edited side.
    /// </summary>
    Vector4 prevVector4Value;
    /// <summary>
    /// Same for the two spacing fields: both axes are saved and restored together.
    /// </summary>
    Vector2 prevVector2Value;

    /// <summary>
    /// Reads Ins_InsData.Current on every access. Each handler works on whatever style data is
    /// current when it runs, not on the data present at Start.
    /// </summary>
    Ins_StyleData CurrentStyleData { get { return Ins_InsData.Current.StyleData; } }

    // Use this for initialization
    void Start()
    {
        initEventHandler();

        // initComponent reads CurrentStyleData straight away, so Ins_InsData.Current must already
        // hold style data when Start runs. The handlers wired just before read it only when they
        // fire.
        initComponent();
    }

    void OnDestroy()
    {
        // The two lists are static on Ins_StyleData, so they keep this panel's initComponent after
        // the panel is gone unless it is removed here. The removal passes the same method that
        // initEventHandler added. Handlers on the panel's own widgets are not removed.
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);
    }

    void initEventHandler()
    {
        // Any change to the callout style or the padding unit refills the widgets through
        // initComponent. Most text fields that have focus are skipped there, so typing is not
        // overwritten.
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

        //FillColor
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate
        {
            // This handler flips the flag on the style data before the call, so the call sees the
            // new value both in CurrentStyleData and as its argument. The border and divider
            // checkboxes instead leave the data as it was and pass the negation.
            CurrentStyleData.IsCallOutUseBgColor = !CurrentStyleData.IsCallOutUseBgColor;
            // Every wrapper call here uses the same argument order: style data, null, row flag;
            // fill (flag, color); border (flag, color, thickness, radius); divider (flag, color,
            // thickness); font (family, style, size, color); multiplier (visibility, family,
            // style, size, color); arrow (style, thickness, color); then padding, margin, unit and
            // true. Each handler replaces only its own slots, so a change to the signature must be
            // repeated in every call.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate
        {
            // Saved in the shared field so onClose can put the flag back after the preview has
            // forced it on.
            prevBoolValue = CurrentStyleData.IsCallOutUseBgColor;
            // A local captured by both closures, so this picker keeps its own starting color even
            // if a later edit overwrites prevBoolValue.
            Color prevColor = CurrentStyleData.CalloutBgColor;
            Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.CalloutBgColor, true);
            // Each color the picker reports goes straight into the style data and turns the fill
            // on. No wrapper call is made until the dialog closes.
            dlg.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.CalloutBgColor = newColor;
                CurrentStyleData.IsCallOutUseBgColor = true;
            };
            // onClose is the only place this edit is sent. Everything before it is a preview held
            // in CurrentStyleData.
            dlg.onClose = delegate ()
            {
                // The previewed color is read before the restore. The data then goes back to its
                // fill color and flag from before the picker opened, and the chosen color travels
                // only as an argument, with the fill forced on. Closing without picking anything
                // still sends a call, carrying the starting color and true.
                Color currentValue = CurrentStyleData.CalloutBgColor;
                CurrentStyleData.CalloutBgColor = prevColor;
                CurrentStyleData.IsCallOutUseBgColor = prevBoolValue;
                BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                    CurrentStyleData,
                    null, //LittleBox,
                    CurrentStyleData.IsSubmodelCalloutAsRows,
                    true, currentValue,
                    CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                    CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                    CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                    CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                    CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                    CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                    true);
            };
        });

        //Border
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate
        {
            // Passes the negated border flag without touching the style data. With the border off,
            // the call carries true while CurrentStyleData still says false.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                !CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate
        {
            // Uses the same preview-and-restore pattern as the fill picker, applied to the border
            // color and border flag.
            prevBoolValue = CurrentStyleData.IsCallOutUseBorder;
            Color prevColor = CurrentStyleData.CalloutBorderColor;
            Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.CalloutBorderColor, true);
            dlg.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.CalloutBorderColor = newColor;
                CurrentStyleData.IsCallOutUseBorder = true;
            };
            dlg.onClose = delegate ()
            {
                Color currentValue = CurrentStyleData.CalloutBorderColor;
                CurrentStyleData.CalloutBorderColor = prevColor;
                CurrentStyleData.IsCallOutUseBorder = prevBoolValue;
                // Sends the border as on with the chosen color, keeping the stored thickness and
                // radius.
                BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                    CurrentStyleData,
                    null, //LittleBox,
                    CurrentStyleData.IsSubmodelCalloutAsRows,
                    CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                    true, currentValue,  CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                    CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                    CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                    CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                    CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                    CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                    true);
            };
        });
        // Choosing a thickness always turns the border on, because the flag argument is the
        // literal true whatever the checkbox shows. For example, with the border off and the item
        // "3" selected, the call carries true and a thickness of 3.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                true, CurrentStyleData.CalloutBorderColor, int.Parse(item.OriginalText), CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };
        // Live preview while typing. The "px" suffix that initComponent writes is ignored; other
        // text that does not parse leaves the thickness at its last value. The border is still
        // switched on.
        EventDelegate.Add(m_Input_Colors_Border.onChange, delegate
        {
            try
            {
                CurrentStyleData.CalloutBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {

            }
            CurrentStyleData.IsCallOutUseBorder = true;
        });
        EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate
        {
            // Saves both the flag and the thickness, because the onChange preview sets the flag to
            // true and both must be put back.
            prevBoolValue = CurrentStyleData.IsCallOutUseBorder;
            prevIntValue = CurrentStyleData.CalloutBorderThickness;
        });
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate
        {
            // Takes the last previewed thickness, restores the saved thickness and flag, then
            // sends that thickness with the border forced on. For example, with thickness 1 and
            // the border off on focus, typing "4px" previews 4 with the border on. Here the data
            // returns to 1 and off, and the call carries true and 4.
            int currentValue = CurrentStyleData.CalloutBorderThickness;
            CurrentStyleData.CalloutBorderThickness = prevIntValue;
            CurrentStyleData.IsCallOutUseBorder = prevBoolValue;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                true, CurrentStyleData.CalloutBorderColor, currentValue, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Radius
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The radius popup does not force the border on; the current border flag goes through
            // unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, int.Parse(item.OriginalText),
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };
        EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, delegate
        {
            try
            {
                // Unparseable text does not keep the old value here. An emptied field or "abc"
                // sets the preview radius to 0, and a deselect right after would send 0.
                CurrentStyleData.CalloutBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
            }
            catch
            {
                CurrentStyleData.CalloutBorderRadius = 0;
            }
        });
        EventDelegate.Add(m_Input_Colors_Border_Radius.onSelected, delegate
        {
            // Only the radius is saved, because the radius preview leaves the border flag alone.
            prevIntValue = CurrentStyleData.CalloutBorderRadius;
        });
        EventDelegate.Add(m_Input_Colors_Border_Radius.onDeselected, delegate
        {
            // Restores the saved radius and sends the previewed one, with every other field as
            // stored and the border flag untouched.
            int currentValue = CurrentStyleData.CalloutBorderRadius;
            CurrentStyleData.CalloutBorderRadius = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, currentValue,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Divider
        EventDelegate.Add(m_Button_Colors_Divider_CheckBox.onClick, delegate
        {
            // Like the border checkbox, passes the negated divider flag and leaves the style data
            // unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                !CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Button_Colors_Divider_Tile.onClick, delegate
        {
            // Divider color picker, using the same pattern as the fill and border pickers: save
            // the flag and color, preview with the divider shown, restore on close.
            prevBoolValue = CurrentStyleData.IsCallOutShowDivider;
            Color prevColor = CurrentStyleData.CalloutDividerColor;
            Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Divider_Tile.GetComponent<UIWidget>(), CurrentStyleData.CalloutDividerColor, true);
            dlg.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.CalloutDividerColor = newColor;
                CurrentStyleData.IsCallOutShowDivider = true;
            };
            dlg.onClose = delegate ()
            {
                Color currentValue = CurrentStyleData.CalloutDividerColor;
                CurrentStyleData.CalloutDividerColor = prevColor;
                CurrentStyleData.IsCallOutShowDivider = prevBoolValue;
                // The divider is sent as shown, with the picked color and the stored divider
                // thickness.
                BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                    CurrentStyleData,
                    null, //LittleBox,
                    CurrentStyleData.IsSubmodelCalloutAsRows,
                    CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                    CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                    true, currentValue, CurrentStyleData.CalloutDividerThickness,
                    CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                    CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                    CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                    CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                    true);
            };
        });
        // Selecting a thickness shows the divider whatever its current flag. The item text must be
        // an integer for int.Parse.
        m_PopUpRoot_Colors_Divider.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                true, CurrentStyleData.CalloutDividerColor, int.Parse(item.OriginalText),
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };
        // The "px" suffix written by initComponent is ignored; other unparseable text keeps the
        // previous thickness. The divider is still shown.
        EventDelegate.Add(m_Input_Colors_Divider.onChange, delegate
        {
            try
            {
                CurrentStyleData.CalloutDividerThickness = int.Parse(m_Input_Colors_Divider.value.Replace("px", ""));
            }
            catch
            {

            }
            CurrentStyleData.IsCallOutShowDivider = true;
        });
        EventDelegate.Add(m_Input_Colors_Divider.onSelected, delegate
        {
            // The flag and thickness are saved together because the onChange preview forces the
            // divider on.
            prevBoolValue = CurrentStyleData.IsCallOutShowDivider;
            prevIntValue = CurrentStyleData.CalloutDividerThickness;
        });
        EventDelegate.Add(m_Input_Colors_Divider.onDeselected, delegate
        {
            // Restores the thickness and flag, then sends the previewed thickness with the divider
            // shown. If the field ends with text that does not parse, such as "abc", the preview
            // kept the last thickness that did, and that is what the call carries.
            int currentValue = CurrentStyleData.CalloutDividerThickness;
            CurrentStyleData.CalloutDividerThickness = prevIntValue;
            CurrentStyleData.IsCallOutShowDivider = prevBoolValue;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                true, CurrentStyleData.CalloutDividerColor, currentValue,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Typeface
        m_PopUpRoot_Typeface.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The item's text is sent unchanged as the font family; every other callout and
            // multiplier font value keeps its stored value.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                item.OriginalText, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };

        //Weight
        m_PopUpRoot_Weight.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The item text is parsed by name into UnityEngine.FontStyle, so "Bold" gives
            // FontStyle.Bold. A text naming no member throws before the call. The multiplier style
            // is not changed.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };

        //Size
        m_PopUpRoot_Size.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The parsed size fills both the callout font size and the multiplier font size,
            // whereas the Size text field changes only the callout size.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, int.Parse(item.OriginalText), CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, int.Parse(item.OriginalText), CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };
        EventDelegate.Add(m_Input_Size.onChange, delegate
        {
            try
            {
                // Text that does not parse, such as an emptied field, keeps the last size that
                // did. There is no range check, so "0" or a negative number goes into the preview.
                CurrentStyleData.CallOutFontSize = int.Parse(m_Input_Size.value);
            }
            catch
            {

            }
        });
        EventDelegate.Add(m_Input_Size.onSelected, delegate
        {
            // Only the callout font size is saved and restored here.
            prevIntValue = CurrentStyleData.CallOutFontSize;
        });
        EventDelegate.Add(m_Input_Size.onDeselected, delegate
        {
            // Sends the previewed size as the callout font size, while the multiplier size keeps
            // its stored value.
            int currentValue = CurrentStyleData.CallOutFontSize;
            CurrentStyleData.CallOutFontSize = prevIntValue;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, currentValue, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Color
        EventDelegate.Add(m_Button_Color.onClick, delegate
        {
            // The text color picker has no on/off flag, so only the color is saved, previewed and
            // restored on close.
            Color prevColor = CurrentStyleData.CallOutFontColor;
            Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentStyleData.CallOutFontColor, true);
            dlg.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.CallOutFontColor = newColor;
            };
            dlg.onClose = delegate ()
            {
                Color currentValue = CurrentStyleData.CallOutFontColor;
                CurrentStyleData.CallOutFontColor = prevColor;
                BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                    CurrentStyleData,
                    null, //LittleBox,
                    CurrentStyleData.IsSubmodelCalloutAsRows,
                    CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                    CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                    CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                    CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, currentValue,
                    CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                    CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                    CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                    true);
            };
        });

        //ArrowStyles
        m_TabControl_ArrowStyle.onActived += delegate (int index)
        {
            // None is the starting value, so an index outside 0 to 3 is sent as None, the same as
            // tab 3.
            Ins_StyleHelper.ArrowStyleT actived = Ins_StyleHelper.ArrowStyleT.None;
            switch (index)
            {
                case 0:
                    actived = Ins_StyleHelper.ArrowStyleT.TriangleEmpty;
                    break;

                case 1:
                    actived = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
                    break;
                case 2:
                    actived = Ins_StyleHelper.ArrowStyleT.NoHeads;
                    break;
                case 3:
                    actived = Ins_StyleHelper.ArrowStyleT.None;
                    break;
            }
            // Only the arrow style slot changes. initComponent maps the style back to a tab index
            // for display.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                actived, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };

        //Thickness
        m_PopUpRoot_Arrow_Thickness.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // Popup items go through int.Parse only; the minimum of 2 applied by the text field
            // below does not apply here.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, int.Parse(item.OriginalText), CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        };
        EventDelegate.Add(m_Input_Arrow_Thickness.onChange, delegate
        {
            try
            {
                int valueInt = int.Parse(m_Input_Arrow_Thickness.value);
                // Values below 2 are ignored rather than clamped, so typing "1" leaves the preview
                // at the last accepted thickness. Text that does not parse is ignored by the empty
                // catch in the same way.
                if (valueInt < 2)
                {
                    return;
                }
                CurrentStyleData.CalloutArrowThickness = valueInt;
            }
            catch {}
        });
        // Because typing cannot store a value below 2, the saved thickness is below 2 only if the
        // stored value already was.
        EventDelegate.Add(m_Input_Arrow_Thickness.onSelected, delegate
        {
            prevIntValue = CurrentStyleData.CalloutArrowThickness;
        });
        EventDelegate.Add(m_Input_Arrow_Thickness.onDeselected, delegate
        {
            // The value sent is at least 2. If the stored thickness was already 1 and nothing
            // valid was typed, Mathf.Max(1, 2) sends 2 and the data goes back to 1.
            int currentValue = Mathf.Max(CurrentStyleData.CalloutArrowThickness, 2);
            CurrentStyleData.CalloutArrowThickness = prevIntValue;
            // Writes the sent value back into the field, replacing text the preview rejected. For
            // example, with thickness 3 on focus and "1" typed, the preview ignores it,
            // currentValue is 3, and the field changes from "1" to "3".
            m_Input_Arrow_Thickness.Set(currentValue.ToString(), false);
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, currentValue, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Color
        EventDelegate.Add(m_Button_Arrow_Color.onClick, delegate
        {
            Color prevColor = CurrentStyleData.CalloutArrowColor;
            // Created with false as the third argument, where the other four pickers pass true.
            Ins_ColorPickerDialog dlg = Ins_ColorPickerDialog.Instantiate(m_Button_Arrow_Color.GetComponent<UIWidget>(), CurrentStyleData.CalloutArrowColor, false);
            dlg.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.CalloutArrowColor = newColor;
            };
            dlg.onClose = delegate ()
            {
                Color currentValue = CurrentStyleData.CalloutArrowColor;
                CurrentStyleData.CalloutArrowColor = prevColor;
                BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                    CurrentStyleData,
                    null, //LittleBox,
                    CurrentStyleData.IsSubmodelCalloutAsRows,
                    CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                    CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                    CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                    CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                    CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                    CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, currentValue,
                    CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                    true);
            };
        });

        //Padding
        EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate
        {
            // Starts at 0, so text that float.Parse rejects, such as an emptied field, gives a
            // padding of 0 rather than keeping the previous value.
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_PaddingLeft.value);
            }
            catch {}
            // The field shows padding in PaddingUnit but the style data stores millimeters, so the
            // typed number is converted from the display unit to millimeters before it is stored.
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Only x changes here. As the four padding handlers and initComponent use it, x is
            // left, y right, z bottom and w top.
            CurrentStyleData.CalloutPaddingInMili = new Vector4(valueFloat, CurrentStyleData.CalloutPaddingInMili.y, CurrentStyleData.CalloutPaddingInMili.z, CurrentStyleData.CalloutPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate
        {
            // The whole vector is saved, so the matching deselect restores all four sides.
            prevVector4Value = CurrentStyleData.CalloutPaddingInMili;
        });
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate
        {
            // Restores the vector held at focus and sends the previewed one as the padding
            // argument, with margin and unit as stored.
            Vector4 currentValue = CurrentStyleData.CalloutPaddingInMili;
            CurrentStyleData.CalloutPaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                currentValue, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate
        {
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_PaddingRight.value);
            }
            catch {}
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Right padding, with the same parse-to-0 and unit conversion as the left, goes into
            // y.
            CurrentStyleData.CalloutPaddingInMili = new Vector4(CurrentStyleData.CalloutPaddingInMili.x, valueFloat, CurrentStyleData.CalloutPaddingInMili.z, CurrentStyleData.CalloutPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate
        {
            prevVector4Value = CurrentStyleData.CalloutPaddingInMili;
        });
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate
        {
            Vector4 currentValue = CurrentStyleData.CalloutPaddingInMili;
            CurrentStyleData.CalloutPaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                currentValue, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate
        {
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_PaddingBottom.value);
            }
            catch {}
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Bottom padding goes into z; the other three sides are copied unchanged.
            CurrentStyleData.CalloutPaddingInMili = new Vector4(CurrentStyleData.CalloutPaddingInMili.x, CurrentStyleData.CalloutPaddingInMili.y, valueFloat, CurrentStyleData.CalloutPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate
        {
            prevVector4Value = CurrentStyleData.CalloutPaddingInMili;
        });
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate
        {
            Vector4 currentValue = CurrentStyleData.CalloutPaddingInMili;
            CurrentStyleData.CalloutPaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                currentValue, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate
        {
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_PaddingTop.value);
            }
            catch {}
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Top padding goes into w; the other three sides are copied unchanged.
            CurrentStyleData.CalloutPaddingInMili = new Vector4(CurrentStyleData.CalloutPaddingInMili.x, CurrentStyleData.CalloutPaddingInMili.y, CurrentStyleData.CalloutPaddingInMili.z, valueFloat);
        });
        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate
        {
            prevVector4Value = CurrentStyleData.CalloutPaddingInMili;
        });
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate
        {
            Vector4 currentValue = CurrentStyleData.CalloutPaddingInMili;
            CurrentStyleData.CalloutPaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                currentValue, CurrentStyleData.CalloutMarginInMili, CurrentStyleData.PaddingUnit,
                true);
        });

        //Unit
        m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The item text is parsed by name into LengthUnitT, so "Millimeters" gives
            // LengthUnitT.Millimeters. Padding and margin are sent in millimeters unchanged; only
            // their display unit changes.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true);
            // Rewrites all six length fields and both unit labels from
            // CurrentStyleData.PaddingUnit. They show the new unit only if the wrapper call has
            // already stored it; the onChangedPaddingUnit event also reruns initComponent.
            OnChangeUnit();
        };

        EventDelegate.Add(m_Input_SpacingX.onChange, delegate
        {
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_SpacingX.value);
            }
            catch {}
            // Spacing uses the padding unit as well and is converted to millimeters the same way.
            // Text that does not parse becomes 0.
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Only x is replaced; y is copied from the stored margin.
            CurrentStyleData.CalloutMarginInMili = new Vector2(valueFloat, CurrentStyleData.CalloutMarginInMili.y);
        });
        EventDelegate.Add(m_Input_SpacingX.onSelected, delegate
        {
            prevVector2Value = CurrentStyleData.CalloutMarginInMili;
        });
        EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate
        {
            // Restores both margin axes saved on focus and sends the previewed margin, with the
            // padding as stored.
            Vector2 currentValue = CurrentStyleData.CalloutMarginInMili;
            CurrentStyleData.CalloutMarginInMili = prevVector2Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, currentValue, CurrentStyleData.PaddingUnit,
                true);
        });
        EventDelegate.Add(m_Input_SpacingY.onChange, delegate
        {
            float valueFloat = 0;
            try
            {
                valueFloat = float.Parse(m_Input_SpacingY.value);
            }
            catch {}
            valueFloat = Ins_StyleHelper.LengthUnit.ConvertUnits(valueFloat, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);
            // Built as a Vector4 whose z and w are 0. The margin's x is kept and its y replaced,
            // matching the SpacingX handler.
            CurrentStyleData.CalloutMarginInMili = new Vector4(CurrentStyleData.CalloutMarginInMili.x, valueFloat);
        });
        EventDelegate.Add(m_Input_SpacingY.onSelected, delegate
        {
            prevVector2Value = CurrentStyleData.CalloutMarginInMili;
        });
        EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate
        {
            // Restores both saved axes and sends the previewed margin, just as the SpacingX
            // deselect does.
            Vector2 currentValue = CurrentStyleData.CalloutMarginInMili;
            CurrentStyleData.CalloutMarginInMili = prevVector2Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, currentValue, CurrentStyleData.PaddingUnit,
                true);
        });
        // Behaves like the padding unit popup: sends the parsed unit with padding and margin
        // unchanged, then refreshes the fields.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_CallOutItem(
                CurrentStyleData,
                null, //LittleBox,
                CurrentStyleData.IsSubmodelCalloutAsRows,
                CurrentStyleData.IsCallOutUseBgColor, CurrentStyleData.CalloutBgColor,
                CurrentStyleData.IsCallOutUseBorder, CurrentStyleData.CalloutBorderColor, CurrentStyleData.CalloutBorderThickness, CurrentStyleData.CalloutBorderRadius,
                CurrentStyleData.IsCallOutShowDivider, CurrentStyleData.CalloutDividerColor, CurrentStyleData.CalloutDividerThickness,
                CurrentStyleData.CallOutFontFamily, CurrentStyleData.CallOutFontStyle, CurrentStyleData.CallOutFontSize, CurrentStyleData.CallOutFontColor,
                CurrentStyleData.IsVisibleCallOutMultiplier, CurrentStyleData.CallOutMultiplierFontFamily, CurrentStyleData.CallOutMultiplierFontStyle, CurrentStyleData.CallOutMultiplierFontSize, CurrentStyleData.CallOutMultiplierFontColor,
                CurrentStyleData.CalloutArrowStyle, CurrentStyleData.CalloutArrowThickness, CurrentStyleData.CalloutArrowColor,
                CurrentStyleData.CalloutPaddingInMili, CurrentStyleData.CalloutMarginInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                true);
            OnChangeUnit();
        };
    }

	/// <summary>
	/// Copies every stored value into its widget. Lengths are converted from millimeters into
	/// PaddingUnit for display, and most text fields with focus are left alone.
	/// </summary>
	void initComponent()
    {
        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsCallOutUseBgColor;
        m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_calloutBgColor;

        m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsCallOutUseBorder;
        // Skipped while focused, because this runs on every callout-style event, which may arrive
        // while the user is still typing here.
        if (!m_Input_Colors_Border.isSelected)
        {
            // The border onChange handler ignores the "px" suffix.
            m_Input_Colors_Border.Set(CurrentStyleData.CalloutBorderThickness + "px", false);
        }
        m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_calloutBorderColor;
        if (!m_Input_Colors_Border_Radius.isSelected)
        {
            // The radius is written as a bare number, which its onChange handler needs because it
            // parses without removing "px".
            m_Input_Colors_Border_Radius.Set("" + CurrentStyleData.CalloutBorderRadius, false);
        }

        m_Button_Colors_Divider_CheckBox.IsChecked = CurrentStyleData.IsCallOutShowDivider;
        if (!m_Input_Colors_Divider.isSelected)
        {
            m_Input_Colors_Divider.Set(CurrentStyleData.CalloutDividerThickness + "px", false);
        }
        m_Sprite_Colors_Divider_Tile.color = CurrentStyleData.m_calloutDividerColor;

        //Typeface
        m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.CallOutFontFamily;
        //Weight
        m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.CallOutFontStyle.ToString();
        //Size
        if (!m_Input_Size.isSelected)
        {
            // Uses the same focus guard as the other text fields, so a font-size edit in progress
            // keeps its text.
            m_Input_Size.Set("" + CurrentStyleData.CallOutFontSize, false);
        }
        //Color
        m_Sprite_Color.color = CurrentStyleData.CallOutFontColor;

        //ArrowStyles
        int activedIndex = 0;
        // Reverses the onActived mapping. A style outside these four leaves index 0, so the
        // TriangleEmpty tab is shown.
        switch (CurrentStyleData.CalloutArrowStyle)
        {
            case Ins_StyleHelper.ArrowStyleT.TriangleEmpty:
                activedIndex = 0;
                break;

            case Ins_StyleHelper.ArrowStyleT.TriangleFilled:
                activedIndex = 1;
                break;
            case Ins_StyleHelper.ArrowStyleT.NoHeads:
                activedIndex = 2;
                break;
            case Ins_StyleHelper.ArrowStyleT.None:
                activedIndex = 3;
                break;
        }
        // The arrow thickness field written next has no focus guard, so unlike the other text
        // fields it is overwritten even while it is being edited.
        m_TabControl_ArrowStyle.SetActiveTab(activedIndex, false);

        //Thickness
        m_Input_Arrow_Thickness.Set("" + CurrentStyleData.CalloutArrowThickness, false);
        //Color
        m_Sprite_Arrow_Color.color = CurrentStyleData.CalloutArrowColor;

        //Padding
        if (!m_Input_PaddingLeft.isSelected)
        {
            // The stored millimeters are converted into PaddingUnit before display, the reverse of
            // the conversion in the padding onChange handlers.
            m_Input_PaddingLeft.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingRight.isSelected)
        {
            m_Input_PaddingRight.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingBottom.isSelected)
        {
            m_Input_PaddingBottom.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingTop.isSelected)
        {
            m_Input_PaddingTop.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        //Unit
        m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        //Spacing
        if (!m_Input_SpacingX.isSelected)
        {
            // Spacing is shown in the same PaddingUnit as the padding, converted the same way.
            m_Input_SpacingX.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_SpacingY.isSelected)
        {
            m_Input_SpacingY.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);
        }
        //Unit
        m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Unlike initComponent, rewrites every length field and both unit labels with no focus check,
    /// so after a unit change all six fields show converted values.
    /// </summary>
    void OnChangeUnit()
    {
        //Padding
        float paddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float paddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float paddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float paddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        // Written after all four conversions, each side from its own vector component: x left, y
        // right, z bottom, w top.
        m_Input_PaddingLeft.Set("" + paddingLeft, false);
        m_Input_PaddingRight.Set("" + paddingRight, false);
        m_Input_PaddingBottom.Set("" + paddingBottom, false);
        m_Input_PaddingTop.Set("" + paddingTop, false);
        //Unit
        m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        //Spacing
        float spacingX = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutMarginInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float spacingY = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.CalloutMarginInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        // Both spacing fields use PaddingUnit too, matching the single unit that either unit popup
        // sends.
        m_Input_SpacingX.Set("" + spacingX, false);
        m_Input_SpacingY.Set("" + spacingY, false);
        //Unit
        m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
    }
}
