/*
 * Binds the color-guide section of a style panel to the current style data. Each control either
 * previews an edit by writing straight into Ins_InsData.Current.StyleData, or commits it by
 * calling BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide with the full set of
 * color-guide values, one of them replaced. Text inputs run a select, change, deselect cycle:
 * selecting saves the old value, each keystroke writes the parsed value, and deselecting restores
 * the saved value and passes the edited one to the wrapper. Color tiles run the same cycle around
 * an Ins_ColorPickerDialog. Lengths are stored in millimeters and converted to and from
 * PaddingUnit only for display and input. initComponent redraws every control on Start and
 * whenever the style data raises its color-guide or padding-unit event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// None of the public control fields below is created in code, so each must be assigned before
/// Start; initEventHandler subscribes to every one of them and would fail on the first unassigned
/// field.
/// </summary>
public class Ins_PageDesign_GlobalStyle_ColorGuide : MonoBehaviour
{
    /// <summary>
    /// Fill controls: the check box toggles the fill flag through the wrapper, the tile opens a
    /// color picker, and the sprite shows the stored fill color as written by initComponent.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Border controls follow the same check box, tile and sprite pattern as the fill controls,
    /// plus thickness and radius editors.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// Border thickness comes either from this drop list, whose item text must parse as an int, or
    /// from the input beside it, which shows the value with a "px" suffix.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    public UIInput m_Input_Colors_Border;
    /// <summary>
    /// Radius drop list and input; the input shows the bare integer with no suffix, so its text is
    /// parsed as it stands.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    public UIInput m_Input_Colors_Border_Radius;

    /// <summary>
    /// Tab control for the color-name visibility flag; initComponent selects tab 0 when the flag is
    /// true and tab 1 when it is false.
    /// </summary>
    public SBTabControl m_TabControl_FontVisibility;
    public SBButton m_Button_FontVisibility_On;
    public SBButton m_Button_FontVisibility_Off;

    /// <summary>
    /// Font controls; the weight list's item texts are parsed as FontStyle member names, and the
    /// size list's item texts are parsed as integers.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_FontTypeface;
    public SBPopupListRoot m_PopUpRoot_FontWeight;
    public SBPopupListRoot m_PopUpRoot_FontSize;
    public UIInput m_Input_FontSize;
    /// <summary>
    /// The font color button opens a picker and the sprite shows the stored font color; this color
    /// has no use flag beside it.
    /// </summary>
    public SBButton m_Button_FontColor;
    public UISprite m_Sprite_FontColor;

    /// <summary>
    /// Four padding inputs, shown in PaddingUnit but stored together as one millimeter Vector4 with
    /// x for left, y for right, z for bottom and w for top.
    /// </summary>
    public UIInput m_Input_PaddingLeft;
    public UIInput m_Input_PaddingRight;
    public UIInput m_Input_PaddingBottom;
    public UIInput m_Input_PaddingTop;
    /// <summary>
    /// Unit list for padding; choosing an item commits a new PaddingUnit, and the spacing inputs
    /// read that same unit.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;

    /// <summary>
    /// Spacing inputs, stored as the x and y of PartColorGuideAssemblyMarginInMili in millimeters.
    /// </summary>
    public UIInput m_Input_SpacingX;
    public UIInput m_Input_SpacingY;
    /// <summary>
    /// Unit list for spacing; it commits the same PaddingUnit as the padding unit list, so either
    /// list changes how both groups of inputs are shown.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    /// <summary>
    /// Snapshots taken when an edit begins and restored when it ends, one field per value type,
    /// each shared by every control of that type. prevBoolValue serves both color tiles and the
    /// border thickness input; prevIntValue serves the thickness, radius and font size inputs. A
    /// snapshot lasts only until the next control of the same type overwrites it.
    /// </summary>
    private bool prevBoolValue;
    private int prevIntValue;
    /// <summary>
    /// prevVector4Value serves all four padding inputs and prevVector2Value both spacing inputs.
    /// Because each onSelected copies the whole vector, a deselect puts back every component as it
    /// was at selection, not only the edited one.
    /// </summary>
    private Vector4 prevVector4Value;
    private Vector2 prevVector2Value;

    /// <summary>
    /// Looks up Ins_InsData.Current.StyleData on every access, so each handler works on whichever
    /// style data is current when it runs, not the one current when it was subscribed.
    /// </summary>
    Ins_StyleData CurrentStyleData
    {
        get { return Ins_InsData.Current.StyleData; }
    }

    /// <summary>
    /// Handlers are wired first, then initComponent fills the controls. Its input writes pass false
    /// to UIInput.Set so onChange is not raised, so this first fill does not run any preview
    /// handler.
    /// </summary>
    void Start()
    {
        initEventHandler();
        initComponent();
    }

    /// <summary>
    /// The two events are reached through the Ins_StyleData type, so they are static and outlive
    /// this component. Removing initComponent here stops them from calling into a destroyed panel.
    /// Only these two are removed; every other handler hangs on this panel's own control fields.
    /// </summary>
    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);
    }

    /// <summary>
    /// Registers every control handler, which come in three shapes. Check boxes and drop lists
    /// commit at once with one argument replaced. Color tiles preview while a picker is open and
    /// commit on close. Text inputs preview on change and commit on deselect. In each commit every
    /// other argument is read back from CurrentStyleData, so only the edited value differs from
    /// what is stored.
    /// </summary>
    void initEventHandler()
    {
        // Any change the style data announces for the color guide or the padding unit redraws all
        // controls, including those edited here after their commit.
        EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

        ////////////////////////////// Ins_Check_Fill

        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, delegate () {
            // Commits the fill flag inverted, so false becomes true and true becomes false, and
            // passes every other color-guide value through unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                CurrentStyleData,

                null,
                !CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                  CurrentStyleData.PartColorGuideBorderThickness,
                CurrentStyleData.PartColorGuideBorderRadius
                ,

                CurrentStyleData.PartColorGuideFontFamily,
                CurrentStyleData.PartColorGuideFontStyle,
                CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                CurrentStyleData.PartColorGuidePaddingInMili,
                CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true

            );
        });

        //////////////////////////////// Ins_Tile_Fill

        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, delegate () {
            // Saved into the shared field rather than a local. Opening the border picker or
            // selecting the thickness input before this picker closes replaces the flag that
            // onClose will restore.
            prevBoolValue = CurrentStyleData.IsPartColorGuideUseBgColor;

            // The starting color is a local captured by the closures, so each picker restores its
            // own starting color whatever other pickers do.
            Color prevColor = CurrentStyleData.PartColorGuideBgColor;
            // The picker is anchored to the tile's UIWidget and opens on the current fill color.
            Ins_ColorPickerDialog Ins_dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideBgColor, true);
            // Live preview: each pick writes the color and turns fill on directly in the style
            // data, so the pick shows up even if fill was off.
            Ins_dialog.onColorChange = delegate (Color newColor) {
                CurrentStyleData.PartColorGuideBgColor = newColor;
                CurrentStyleData.IsPartColorGuideUseBgColor = true;
            };

            // Takes the last previewed color, puts back the pre-picker color and flag, then
            // commits fill on with the new color. The restore comes first so the style data still
            // holds the old state when the wrapper is called, and the new color reaches it only as
            // an argument. If nothing was picked, newColor equals prevColor and the commit repeats
            // the old color with fill forced on.
            Ins_dialog.onClose = delegate () {

                Color newColor = CurrentStyleData.PartColorGuideBgColor;
                CurrentStyleData.PartColorGuideBgColor = prevColor;
                CurrentStyleData.IsPartColorGuideUseBgColor = prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                           CurrentStyleData,

                           null,
                           true, newColor,

                           CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                             CurrentStyleData.PartColorGuideBorderThickness,
                           CurrentStyleData.PartColorGuideBorderRadius
                           ,

                           CurrentStyleData.PartColorGuideFontFamily,
                           CurrentStyleData.PartColorGuideFontStyle,
                           CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                           CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true);
            };
        });

        ////////////////////////////// Ins_Check_Border

        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, delegate () {

            // Works like the fill check box but inverts the border flag; fill, thickness, radius,
            // font, padding, spacing and unit pass through as they are.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                              CurrentStyleData,
                              null,
                              CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                              !CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                CurrentStyleData.PartColorGuideBorderThickness,
                              CurrentStyleData.PartColorGuideBorderRadius
                              ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                               CurrentStyleData.PartColorGuidePaddingInMili,
                               CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                          );

        });

        ////////////////////////////// Ins_Tile_Border

        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, delegate () {

            // Shares prevBoolValue with the fill tile and the thickness input; whichever of them
            // wrote it last decides the flag that onClose restores.
            prevBoolValue = CurrentStyleData.IsPartColorGuideUseBorder;

            Color prevColor = CurrentStyleData.PartColorGuideBorderColor;
            Ins_ColorPickerDialog Ins_dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideBorderColor, true);
            // Each pick writes the border color and forces the border flag on in the style data.
            Ins_dialog.onColorChange = delegate (Color newColor) {
                CurrentStyleData.PartColorGuideBorderColor = newColor;
                CurrentStyleData.IsPartColorGuideUseBorder = true;
            };

            // Mirrors the fill tile's close. The last previewed border color is kept, the
            // pre-picker color and flag are restored, and the wrapper gets border on with that
            // color. Closing without a pick commits the starting color with the border forced on.
            Ins_dialog.onClose = delegate () {

                Color newColor = CurrentStyleData.PartColorGuideBorderColor;
                CurrentStyleData.PartColorGuideBorderColor = prevColor;
                CurrentStyleData.IsPartColorGuideUseBorder = prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                           CurrentStyleData,
                           null,
                           CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                           true, newColor,
                             CurrentStyleData.PartColorGuideBorderThickness,
                           CurrentStyleData.PartColorGuideBorderRadius
                           ,

                           CurrentStyleData.PartColorGuideFontFamily,
                           CurrentStyleData.PartColorGuideFontStyle,
                           CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                           CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                           );
            };
        });

        ////////////////////////////// Drop List Border

        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate (SBMenuItem item) {
            // Picking a thickness commits it and turns the border on in one call. Item text "2"
            // becomes 2; text that is not an integer makes int.Parse throw before the wrapper is
            // reached.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                              CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                              true, CurrentStyleData.PartColorGuideBorderColor,
                                int.Parse(item.OriginalText),
                              CurrentStyleData.PartColorGuideBorderRadius
                              ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                            CurrentStyleData.PartColorGuidePaddingInMili,
             CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                              );
        };

        // Live preview while typing. The "px" suffix that initComponent appends is removed before
        // parsing, so "3px" and "3" both give 3. Text that does not parse, such as an empty field,
        // leaves the previous thickness in place, but the border flag is still set to true.
        EventDelegate.Add(m_Input_Colors_Border.onChange, delegate () {

            try
            {
                CurrentStyleData.PartColorGuideBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch { }
            CurrentStyleData.IsPartColorGuideUseBorder = true;
        });

        // Starts the edit by saving both the flag and the thickness, since onChange writes both.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, delegate () {
            prevBoolValue = CurrentStyleData.IsPartColorGuideUseBorder;
            prevIntValue = CurrentStyleData.PartColorGuideBorderThickness;
        });

        // Ends the edit: reads the typed thickness, puts both saved values back, then commits
        // border on with the typed thickness. If the text never parsed, newValue is the thickness
        // that was already stored, so the only change committed is turning the border on.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, delegate () {

            int newValue = CurrentStyleData.PartColorGuideBorderThickness;

            CurrentStyleData.PartColorGuideBorderThickness = prevIntValue;
            CurrentStyleData.IsPartColorGuideUseBorder = prevBoolValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               true, CurrentStyleData.PartColorGuideBorderColor,
                                 newValue,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                                             CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                          );
        });

        ////////////////////////////// Drop List Border Radius

        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate (SBMenuItem item) {

            // Commits the chosen radius and, unlike the thickness list, keeps the border flag as
            // it is. The item text must parse as an integer or int.Parse throws.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                             CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               int.Parse(item.OriginalText)
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                              );
        };

        // Live preview of the radius. Unlike thickness and font size, text that fails to parse
        // writes 0, so clearing the field previews a radius of 0 and, if left empty at deselect,
        // commits 0.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onChange, delegate () {

            try
            {
                CurrentStyleData.PartColorGuideBorderRadius = int.Parse(m_Input_Colors_Border_Radius.value);
            }
            catch
            {
                CurrentStyleData.PartColorGuideBorderRadius = 0;
            }

        });

        // Only the radius is saved; editing the radius never touches the border flag.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onSelected, delegate () {
            prevIntValue = CurrentStyleData.PartColorGuideBorderRadius;
        });

        // Reads the typed radius, restores the saved one, then commits the typed radius with the
        // border flag unchanged.
        EventDelegate.Add(m_Input_Colors_Border_Radius.onDeselected, delegate () {

            int newValue = CurrentStyleData.PartColorGuideBorderRadius;
            CurrentStyleData.PartColorGuideBorderRadius = prevIntValue;


            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                             CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               newValue
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                          );
        });

        ////////////////////////////// On, Off Font Visibility
        EventDelegate.Add(m_Button_FontVisibility_On.onClick, delegate () {
            // These two buttons write the name-visibility flag straight into the style data and
            // make no wrapper call, unlike every other control here, which ends with one.
            CurrentStyleData.IsVisiblePartColorGuideColorName = false;
        });

        EventDelegate.Add(m_Button_FontVisibility_Off.onClick, delegate () {
            CurrentStyleData.IsVisiblePartColorGuideColorName = true;
        });

        ////////////////////////////// Drop List Font Typeface

        m_PopUpRoot_FontTypeface.onSelectMenuItem += delegate (SBMenuItem item) {
            // Commits the selected item's text as the font family as it stands; no parsing is
            // done, so any text is accepted.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                            CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               item.OriginalText,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                             );
        };

        ////////////////////////////// Drop List Font Weight

        m_PopUpRoot_FontWeight.onSelectMenuItem += delegate (SBMenuItem item) {

            // The item text is parsed as a FontStyle member name, so "Bold" gives FontStyle.Bold.
            // This Enum.Parse overload is case-sensitive and throws on any other text before the
            // wrapper is called. initComponent writes the weight label with ToString, which yields
            // these same member names.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText),
                                             CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                              );
        };

        ////////////////////////////// Drop List Font Size

        m_PopUpRoot_FontSize.onSelectMenuItem += delegate (SBMenuItem item) {

            // Commits the chosen size; the item text must parse as an integer or int.Parse throws.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               int.Parse(item.OriginalText), CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                              );
        };

        // Live preview of the font size. Text that fails to parse leaves the previous size in
        // place, so an empty field keeps the last valid size, and that size is what onDeselected
        // commits.
        EventDelegate.Add(m_Input_FontSize.onChange, delegate () {

            try
            {
                CurrentStyleData.PartColorGuideFontSize = int.Parse(m_Input_FontSize.value);
            }
            catch { }
        });

        // Starts the edit by saving the current font size into the shared prevIntValue.
        EventDelegate.Add(m_Input_FontSize.onSelected, delegate () {
            prevIntValue = CurrentStyleData.PartColorGuideFontSize;
        });

        // Reads the typed size, restores the saved size, then commits the typed size with all
        // other values unchanged.
        EventDelegate.Add(m_Input_FontSize.onDeselected, delegate () {

            int newValue = CurrentStyleData.PartColorGuideFontSize;
            CurrentStyleData.PartColorGuideFontSize = prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               newValue, CurrentStyleData.PartColorGuideFontColor,

                                                CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                              );
        });

        // The font color picker works like the fill and border tiles but has no use flag, so only
        // the color is saved, previewed and restored.
        EventDelegate.Add(m_Button_FontColor.onClick, delegate () {

            Color prevColor = CurrentStyleData.PartColorGuideFontColor;
            Ins_ColorPickerDialog Ins_dialog = Ins_ColorPickerDialog.Instantiate(m_Button_FontColor.GetComponent<UIWidget>(), CurrentStyleData.PartColorGuideFontColor, true);
            // Live preview: each pick writes the font color directly into the style data.
            Ins_dialog.onColorChange = delegate (Color newColor) {
                CurrentStyleData.PartColorGuideFontColor = newColor;

            };

            // Restores the font color from before the picker opened, then commits the last
            // previewed color. Closing without a pick commits the starting color again.
            Ins_dialog.onClose = delegate () {

                Color newColor = CurrentStyleData.PartColorGuideFontColor;
                CurrentStyleData.PartColorGuideFontColor = prevColor;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                           CurrentStyleData,
                           null,
                           CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                           CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                           CurrentStyleData.PartColorGuideBorderThickness,
                           CurrentStyleData.PartColorGuideBorderRadius
                           ,

                           CurrentStyleData.PartColorGuideFontFamily,
                           CurrentStyleData.PartColorGuideFontStyle,
                           CurrentStyleData.PartColorGuideFontSize, newColor,
                           CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                          );
            };
        });

        ////////////////////////////// padding
        EventDelegate.Add(m_Input_PaddingLeft.onChange, delegate () {

            // Padding is typed in PaddingUnit but stored in millimeters. Text that fails to parse,
            // such as an empty field or "-", leaves res at 0, so the preview writes a left padding
            // of 0 mm.
            float res = 0;
            try
            {
                res = float.Parse(m_Input_PaddingLeft.value);
            }
            catch { }

            // Converts the typed number from the display unit to millimeters. initComponent and
            // OnChangeUnit convert the other way with the same final argument of 3.
            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Builds a new vector with only x replaced, so padding (1, 2, 3, 4) with res 5 becomes
            // (5, 2, 3, 4).
            CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(res
                    , CurrentStyleData.PartColorGuidePaddingInMili.y, CurrentStyleData.PartColorGuidePaddingInMili.z, CurrentStyleData.PartColorGuidePaddingInMili.w);
        });

        // Snapshots the whole padding vector at selection.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, delegate () {
            prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
        });

        // Ends the edit: reads the edited vector, restores the snapshot, then commits the edited
        // vector as the padding, with spacing and unit unchanged.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, delegate () {
            Vector4 newValue = CurrentStyleData.PartColorGuidePaddingInMili;
            CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                     CurrentStyleData,
                                     null,
                                     CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                     CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                     CurrentStyleData.PartColorGuideBorderThickness,
                                         CurrentStyleData.PartColorGuideBorderRadius
                                     ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                                      newValue,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Right padding, the y component; parsing, the zero fallback and the conversion match the
        // left input.
        EventDelegate.Add(m_Input_PaddingRight.onChange, delegate () {

            float res = 0;
            try
            {
                res = float.Parse(m_Input_PaddingRight.value);
            }
            catch { }

            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Only y is replaced, so (1, 2, 3, 4) with res 5 becomes (1, 5, 3, 4).
            CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(
                   CurrentStyleData.PartColorGuidePaddingInMili.x, res, CurrentStyleData.PartColorGuidePaddingInMili.z, CurrentStyleData.PartColorGuidePaddingInMili.w);
        });

        // Writes the same shared snapshot as the other padding inputs.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, delegate () {
            prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
        });

        // Commits the edited vector after restoring the snapshot, exactly as the left input does.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, delegate () {
            Vector4 newValue = CurrentStyleData.PartColorGuidePaddingInMili;
            CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                     CurrentStyleData,
                                     null,
                                     CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                     CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                     CurrentStyleData.PartColorGuideBorderThickness,
                                     CurrentStyleData.PartColorGuideBorderRadius
                                     ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                                    newValue,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Bottom padding, the z component, handled like the left and right inputs.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, delegate () {

            float res = 0;
            try
            {
                res = float.Parse(m_Input_PaddingBottom.value);
            }
            catch { }

            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Only z is replaced, so (1, 2, 3, 4) with res 5 becomes (1, 2, 5, 4).
            CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(
                   CurrentStyleData.PartColorGuidePaddingInMili.x, CurrentStyleData.PartColorGuidePaddingInMili.y, res, 
                   CurrentStyleData.PartColorGuidePaddingInMili.w);
        });

        // Snapshots the whole padding vector at selection.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, delegate () {
            prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
        });

        // Restores the snapshot and commits the edited vector as the padding.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, delegate () {
            Vector4 newValue = CurrentStyleData.PartColorGuidePaddingInMili;
            CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                     CurrentStyleData,
                                     null,
                                     CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                     CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                     CurrentStyleData.PartColorGuideBorderThickness,
                                     CurrentStyleData.PartColorGuideBorderRadius
                                     ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                                    newValue,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Top padding, the w component. The vector order is left, right, bottom, top.
        EventDelegate.Add(m_Input_PaddingTop.onChange, delegate () {

            float res = 0;
            try
            {
                res = float.Parse(m_Input_PaddingTop.value);
            }
            catch { }

            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Only w is replaced, so (1, 2, 3, 4) with res 5 becomes (1, 2, 3, 5).
            CurrentStyleData.PartColorGuidePaddingInMili = new Vector4(
                   CurrentStyleData.PartColorGuidePaddingInMili.x, CurrentStyleData.PartColorGuidePaddingInMili.y, CurrentStyleData.PartColorGuidePaddingInMili.z, res);
        });

        // Snapshots the whole padding vector at selection.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, delegate () {
            prevVector4Value = CurrentStyleData.PartColorGuidePaddingInMili;
        });

        // Restores the snapshot and commits the edited vector as the padding.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, delegate () {
            Vector4 newValue = CurrentStyleData.PartColorGuidePaddingInMili;
            CurrentStyleData.PartColorGuidePaddingInMili = prevVector4Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                     CurrentStyleData,
                                     null,
                                     CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                     CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                     CurrentStyleData.PartColorGuideBorderThickness,
                                     CurrentStyleData.PartColorGuideBorderRadius
                                     ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                                    newValue,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Commits the chosen unit, parsed from the item text as a LengthUnitT member name. The
        // millimeter padding and spacing are passed unchanged, so changing the unit changes only
        // how lengths are shown, not the stored lengths.
        m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate (SBMenuItem item) {

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),

                true
                             );
            // Redraws every padding and spacing input in the unit. It reads PaddingUnit from the
            // style data, so the inputs show the new unit only if the wrapper call has already
            // stored it.
            OnChangeUnit();
        };

        // Spacing X, stored in the x of the millimeter margin. Parsing, the zero fallback and the
        // conversion match the padding inputs, and it also uses PaddingUnit.
        EventDelegate.Add(m_Input_SpacingX.onChange, delegate () {
            float res = 0;
            try
            {
                res = float.Parse(m_Input_SpacingX.value);
            }
            catch { }

            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Only x is replaced, so a margin of (2, 3) with res 6 becomes (6, 3).
            CurrentStyleData.PartColorGuideAssemblyMarginInMili = new Vector2(res, CurrentStyleData.PartColorGuideAssemblyMarginInMili.y);
        });

        // Snapshots the whole margin vector at selection.
        EventDelegate.Add(m_Input_SpacingX.onSelected, delegate () {
            prevVector2Value = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
        });

        // Ends the spacing edit: reads the edited vector, restores the snapshot, then commits the
        // edited vector as the margin with padding and unit unchanged.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, delegate () {
            Vector2 newValue = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
            CurrentStyleData.PartColorGuideAssemblyMarginInMili = prevVector2Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                        CurrentStyleData,
                                        null,
                                        CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                        CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                        CurrentStyleData.PartColorGuideBorderThickness,
                                        CurrentStyleData.PartColorGuideBorderRadius
                                        ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                         CurrentStyleData.PartColorGuidePaddingInMili,
                                        newValue,
                           CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Spacing Y, the y of the margin, handled like spacing X.
        EventDelegate.Add(m_Input_SpacingY.onChange, delegate () {
            float res = 0;
            try
            {
                res = float.Parse(m_Input_SpacingY.value);
            }
            catch { }

            res = Ins_StyleHelper.LengthUnit.ConvertUnits(res, CurrentStyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, 3);

            // Only y is replaced, so a margin of (2, 3) with res 6 becomes (2, 6).
            CurrentStyleData.PartColorGuideAssemblyMarginInMili = new Vector2(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x, res);
        });

        // Snapshots the whole margin vector at selection.
        EventDelegate.Add(m_Input_SpacingY.onSelected, delegate () {
            prevVector2Value = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
        });

        // Restores the snapshot and commits the edited vector as the margin.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, delegate () {
            Vector2 newValue = CurrentStyleData.PartColorGuideAssemblyMarginInMili;
            CurrentStyleData.PartColorGuideAssemblyMarginInMili = prevVector2Value;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                                        CurrentStyleData,
                                        null,
                                        CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                                        CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                                        CurrentStyleData.PartColorGuideBorderThickness,
                                        CurrentStyleData.PartColorGuideBorderRadius
                                        ,

                                     CurrentStyleData.PartColorGuideFontFamily,
                                     CurrentStyleData.PartColorGuideFontStyle,
                                     CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                     CurrentStyleData.PartColorGuidePaddingInMili,
                                        newValue,
                           CurrentStyleData.PaddingUnit,

                true
                                    );
        });

        // Works like the padding unit list and sets the same PaddingUnit, so a choice here also
        // changes how the padding inputs are shown.
        m_PopUpRoot_SpacingUnit.onSelectMenuItem += delegate (SBMenuItem item) {

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartColorGuide(
                               CurrentStyleData,
                               null,
                               CurrentStyleData.IsPartColorGuideUseBgColor, CurrentStyleData.PartColorGuideBgColor,

                               CurrentStyleData.IsPartColorGuideUseBorder, CurrentStyleData.PartColorGuideBorderColor,
                               CurrentStyleData.PartColorGuideBorderThickness,
                               CurrentStyleData.PartColorGuideBorderRadius
                               ,

                               CurrentStyleData.PartColorGuideFontFamily,
                               CurrentStyleData.PartColorGuideFontStyle,
                               CurrentStyleData.PartColorGuideFontSize, CurrentStyleData.PartColorGuideFontColor,

                                             CurrentStyleData.PartColorGuidePaddingInMili,
                           CurrentStyleData.PartColorGuideAssemblyMarginInMili,
                (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),

                true
                             );
            // Same redraw as after the padding unit list, with the same dependence on PaddingUnit
            // already being stored.
            OnChangeUnit();
        };
    }

    /// <summary>
    /// Redraws every control from the style data. Inputs with focus are skipped so a refresh raised
    /// while the user types does not replace the text. Drop-list labels, sprites, check boxes and
    /// the tab are always written. Each Set passes false so onChange does not fire, so the refresh
    /// never feeds back into the preview handlers.
    /// </summary>
    void initComponent()
    {
        //////////////////// Check , Tile Colors Fill 

        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartColorGuideUseBgColor;
        m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_PartColorGuideBgColor;

        //////////////////// Check, Drop List, Input, Tile Colors Border 

        m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPartColorGuideUseBorder;
        // Thickness is shown with a "px" suffix, so 2 becomes "2px"; the onChange handler strips
        // the suffix again before parsing.
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set(string.Empty + CurrentStyleData.PartColorGuideBorderThickness + "px", false);
        m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_PartColorGuideBorderColor;

        //////////////////// Drop List, Input Colors Border Radius

        if (!m_Input_Colors_Border_Radius.isSelected)
            m_Input_Colors_Border_Radius.Set(string.Empty + CurrentStyleData.PartColorGuideBorderRadius, false);

        //////////////////// Tab DOM Visibility, DOM Font Family, Font Weight, Font Size, Font Color

        m_TabControl_FontVisibility.SetActiveTab(CurrentStyleData.IsVisiblePartColorGuideColorName ? 0 : 1, false);

        // Only the labels are written; the drop lists' own selection is left as it is.
        m_PopUpRoot_FontTypeface.valueLabel.text = CurrentStyleData.PartColorGuideFontFamily;
        // ToString gives the FontStyle member name, the same form the weight list's handler parses
        // back.
        m_PopUpRoot_FontWeight.valueLabel.text = CurrentStyleData.PartColorGuideFontStyle.ToString();
        if (!m_Input_FontSize.isSelected)
            m_Input_FontSize.Set(string.Empty + CurrentStyleData.PartColorGuideFontSize, false);
        m_Sprite_FontColor.color = CurrentStyleData.PartColorGuideFontColor;

        //////////////////// Inputs Paddings, Unit , Spacing, Unit

        if (!m_Input_PaddingLeft.isSelected)
            m_Input_PaddingLeft.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        // Like the left input, each padding input shows its component converted from millimeters
        // into PaddingUnit: y for right, z for bottom, w for top, the same components the onChange
        // handlers write.
        if (!m_Input_PaddingRight.isSelected)
            m_Input_PaddingRight.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        if (!m_Input_PaddingBottom.isSelected)
            m_Input_PaddingBottom.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.z,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        if (!m_Input_PaddingTop.isSelected)
            m_Input_PaddingTop.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.w,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        // Both unit labels show the same PaddingUnit, since padding and spacing share one unit.
        m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();

        // Spacing is converted from millimeters with PaddingUnit as well.
        if (!m_Input_SpacingX.isSelected)
            m_Input_SpacingX.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        if (!m_Input_SpacingY.isSelected)
            m_Input_SpacingY.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3), false);

        m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Reformats the padding and spacing inputs from the stored millimeters into the current
    /// PaddingUnit and rewrites both unit labels. Unlike initComponent, it writes the inputs even
    /// when they have focus. It uses float.ToString, which gives the same text as concatenating the
    /// float with string.Empty in initComponent.
    /// </summary>
    void OnChangeUnit()
    {
        // All four padding values are converted before any input is written, each from millimeters
        // into PaddingUnit.
        float PaddingLeft = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float PaddingRight = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float PaddingBottom = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.z,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float PaddingTop = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuidePaddingInMili.w,
                Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        {
            m_Input_PaddingLeft.Set(PaddingLeft.ToString(), false);
            m_Input_PaddingRight.Set(PaddingRight.ToString(), false);
            m_Input_PaddingBottom.Set(PaddingBottom.ToString(), false);
            m_Input_PaddingTop.Set(PaddingTop.ToString(), false);
            m_PopUpRoot_PaddingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
        }

        // The spacing values are converted the same way and written after the padding inputs.
        float PartColorGuideAssemblyMarginInMiliX = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.x,
        Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);
        float PartColorGuideAssemblyMarginInMiliY = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartColorGuideAssemblyMarginInMili.y,
        Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStyleData.PaddingUnit, 3);

    {
            m_Input_SpacingX.Set(PartColorGuideAssemblyMarginInMiliX.ToString(), false);
            m_Input_SpacingY.Set(PartColorGuideAssemblyMarginInMiliY.ToString(), false);
            m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStyleData.PaddingUnit.ToString();
        }
    }
}
