/*
 * Keeps a panel of parts-list style controls and the current style data in step, in both
 * directions. Start wires every control and then fills the controls from the data. After that,
 * initComponent reruns whenever one of three static style events fires, and OnDestroy unhooks it.
 * Text inputs follow a select, edit, deselect cycle: selecting saves the old value in a shared
 * prev field, each edit writes a live preview into the style data, and deselecting puts the old
 * value back before sending the new one through Ins_PageDesign_Style_PartsList. Color tiles run
 * the same cycle through a picker dialog, while buttons, popups, the slider and the scale input
 * send their value at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Styling panel for the parts list. Every control edits Ins_InsData.Current.StyleData, and every
/// committed change goes through BelleMexWrapper.Ins_PageDesign_Style_PartsList with the full set
/// of parts-list values, so each handler passes the current value for every field except the one it
/// changes.
/// </summary>
public class Ins_PageDesign_GlobalStyle_PartList : MonoBehaviour
{
    #region variables
    [SerializeField]
    public SBButton m_Button_Visible_On;

    [SerializeField]
    public SBButton m_Button_Visible_Off;

    /// <summary>
    /// Tab 0 is the visible state and tab 1 the hidden state, as chosen by initComponent from
    /// IsVisiblePartsList.
    /// </summary>
    [SerializeField]
    public SBTabControl m_TabControl_Visible;

    /// <summary>
    /// Its checked state is refreshed from IsPartsListUseBgColor, and clicking it sends the negated
    /// flag.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Colors_Fill_CheckBox;

    /// <summary>
    /// Opens a color picker for the fill color. The chosen color only reaches the wrapper when the
    /// dialog closes.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Colors_Fill_Tile;

    /// <summary>
    /// Shows the stored fill color and is repainted on every refresh.
    /// </summary>
    [SerializeField]
    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Its checked state mirrors IsPartsListUseBorder, and clicking it sends the negated flag.
    /// </summary>
    [SerializeField]
    public SBButton m_Button_Colors_Border_CheckBox;

    [SerializeField]
    public SBButton m_Button_Colors_Border_Tile;

    [SerializeField]
    public UISprite m_Sprite_Colors_Border_Tile;

    /// <summary>
    /// Preset border thicknesses. Each item's OriginalText is parsed with int.Parse, so it must be
    /// a plain whole number such as 2.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Colors_Border;

    /// <summary>
    /// Free-text border thickness. It is displayed with a px suffix, as in 2px, and the suffix is
    /// stripped again when parsing.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// Preset border radii. Item text is parsed as an int and sent as the radius.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;

    [SerializeField]
    public UIInput m_Input_Border_Radius;

    /// <summary>
    /// Covers part scales 0 to 2 over the slider's 0 to 1 range, because onChange doubles the value
    /// and initComponent halves it.
    /// </summary>
    [SerializeField]
    public UISlider m_Slider_Scale;

    /// <summary>
    /// Scale shown as a whole percentage, for example 150% for a stored scale of 1.5.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_Scale;

    /// <summary>
    /// The selected item's OriginalText is sent unchanged as the font family name.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Typeface;

    /// <summary>
    /// Items must be FontStyle member names, because the text goes through Enum.Parse.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Weight;

    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Size;

    [SerializeField]
    public UIInput m_Input_Size;

    [SerializeField]
    public SBButton m_Button_Color;

    [SerializeField]
    public UISprite m_Sprite_Color;

    /// <summary>
    /// Horizontal text offset, typed in the current PaddingUnit and stored in millimetres.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_FontOffsetX;

    [SerializeField]
    public UIInput m_Input_FontOffsetY;

    /// <summary>
    /// Choosing a unit here changes PaddingUnit, the one unit shared by offset, padding and spacing
    /// fields.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_FontOffsetUnit;

    /// <summary>
    /// The four padding inputs write PartsListPaddingInMili components x (left), y (right), z
    /// (bottom) and w (top).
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
    /// Sets PaddingUnit, just as the offset and spacing unit popups do.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_Unit;

    /// <summary>
    /// Spacing X and Y inputs write PartsListSpacingInMili.x and .y in millimetres.
    /// </summary>
    [SerializeField]
    public UIInput m_Input_SpacingX;

    [SerializeField]
    public UIInput m_Input_SpacingY;

    [SerializeField]
    public SBPopupListRoot m_PopUpRoot_SpacingUnit;

    /// <summary>
    /// Flag saved before an edit that previews a flag change. The fill picker, the border picker
    /// and the border thickness input share it, and each restores it when its edit ends.
    /// </summary>
    bool prevBoolValue;
    /// <summary>
    /// Starting int for whichever of border thickness, border radius or font size was selected
    /// last. All three inputs share this one field.
    /// </summary>
    int prevIntValue;
    /// <summary>
    /// Part scale saved when the scale input gains focus, and restored when it loses focus.
    /// </summary>
    float prevFloatValue;
    /// <summary>
    /// Whole padding vector saved when any of the four padding inputs gains focus.
    /// </summary>
    Vector4 prevVector4Value;
    /// <summary>
    /// Shared by the font offset X/Y inputs and the spacing X/Y inputs, because both kinds of value
    /// are Vector2.
    /// </summary>
    Vector2 prevVector2;
    #endregion


    #region properties
    /// <summary>
    /// Looks up Ins_InsData.Current on every access, so each handler acts on the style data that is
    /// current when its event fires, not on the data present when Start ran.
    /// </summary>
    Ins_StyleData CurrentStyleData {
        get { return Ins_InsData.Current.StyleData; }
    }
    #endregion


    #region virtual methods
    /// <summary>
    /// Runs once when the component starts: wiring first, then the initial fill of the controls.
    /// </summary>
    void Start()
    {
        this.initEventHandler();
        // Initial fill. Later fills come only from the three style events subscribed in
        // initEventHandler.
        this.initComponent();
    }

    /// <summary>
    /// Undoes only the subscriptions made on the static style events. The control handlers belong
    /// to this panel's own widgets.
    /// </summary>
    void OnDestroy()
    {
        // These event lists are static, so without removal they would keep a reference to this
        // panel and keep calling initComponent after it is destroyed.
        EventDelegate.Remove(Ins_StyleData.onChangedPartList, this.initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, this.initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, this.initComponent);
    }
    #endregion


    #region private methods
    /// <summary>
    /// Attaches one handler per control event. Each committing handler builds the full argument
    /// list from the current style data and swaps in only its own field, so a new parameter must be
    /// added to every call here.
    /// </summary>
    void initEventHandler()
    {
        // Any of these three events redraws every control, so the controls redraw whenever the
        // data raises one of them.
        EventDelegate.Add(Ins_StyleData.onChangedPartList, this.initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, this.initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, this.initComponent);

        // Sends the negation of the current IsVisiblePartsList, with every other argument at its
        // current value.
        EventDelegate.Add(m_Button_Visible_On.onClick, () => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, !CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Builds the same argument list as the On button, negated visibility included, so a click
        // on either button flips the flag.
        EventDelegate.Add(m_Button_Visible_Off.onClick, () => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, !CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Flips only the fill flag. The fill color is passed through unchanged.
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, !CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Saves the fill flag in the shared field and the starting color in a local. Each dialog's
        // onClose captures its own copy of that local, so each dialog restores the color it
        // started from.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () => {
            this.prevBoolValue = CurrentStyleData.IsPartsListUseBgColor;
            Color prevColor = CurrentStyleData.PartsListBgColor;

            // The dialog opens at the tile's widget and starts from the stored fill color.
            var dstPopup = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartsListBgColor, true);
            // Live preview: every pick writes the color straight into the style data and turns
            // fill on, without calling the wrapper.
            dstPopup.onColorChange = (Color newColor) => {
                CurrentStyleData.PartsListBgColor = newColor;
                CurrentStyleData.IsPartsListUseBgColor = true;
            };
            // On close, the previewed color is read first, then the saved color and flag are put
            // back. The style data therefore holds the pre-dialog state when the commit runs. The
            // commit runs on every close, even if no new color was picked, and always sends fill
            // on.
            dstPopup.onClose = () => {
                Color newColor = CurrentStyleData.PartsListBgColor;
                CurrentStyleData.PartsListBgColor = prevColor;
                CurrentStyleData.IsPartsListUseBgColor = this.prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, true, newColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
            };
        });

        // Flips only the border flag. The thickness, color and radius are passed through
        // unchanged.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, !CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Same cycle as the fill tile, applied to the border color and the use-border flag.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () => {
            this.prevBoolValue = CurrentStyleData.IsPartsListUseBorder;
            Color prevColor = CurrentStyleData.PartsListBorderColor;

            var dstPopup = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentStyleData.PartsListBorderColor, true);
            // Previewing a border color also switches the border on, so the preview shows the
            // border while the dialog is open.
            dstPopup.onColorChange = (Color newColor) => {
                CurrentStyleData.PartsListBorderColor = newColor;
                CurrentStyleData.IsPartsListUseBorder = true;
            };
            // Restores the starting border color and flag, then commits the picked color with the
            // border forced on.
            dstPopup.onClose = () => {
                Color newColor = CurrentStyleData.PartsListBorderColor;
                CurrentStyleData.PartsListBorderColor = prevColor;
                CurrentStyleData.IsPartsListUseBorder = this.prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, true, newColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
            };
        });

        // A preset thickness also forces use-border on. Picking 3 sends thickness 3 with the
        // border enabled, whatever the checkbox said before.
        this.m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, true, CurrentStyleData.PartsListBorderColor, int.Parse(item.OriginalText), CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        };
        // Live preview on each edit. Every "px" in the text is removed, so 3px gives 3. Text that
        // still fails int.Parse, including an empty field, sets thickness 0. Typing also turns the
        // border on.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () => {
            try {
                CurrentStyleData.PartsListBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            } catch {
                CurrentStyleData.PartsListBorderThickness = 0;
            }
            CurrentStyleData.IsPartsListUseBorder = true;
        });
        // Saves both values the preview changes, so deselecting can put both back.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () => {
            this.prevBoolValue = CurrentStyleData.IsPartsListUseBorder;
            this.prevIntValue = CurrentStyleData.PartsListBorderThickness;
        });
        // Restores the saved thickness and flag, then commits the typed thickness with use-border
        // on. Both restored values come from the shared fields, so they are correct only if this
        // input's onSelected was the last to fill them.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () => {
            int newValue = CurrentStyleData.PartsListBorderThickness;
            CurrentStyleData.PartsListBorderThickness = this.prevIntValue;
            CurrentStyleData.IsPartsListUseBorder = this.prevBoolValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, true, CurrentStyleData.PartsListBorderColor, newValue, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // A preset radius leaves the border flag as it is, unlike the thickness presets.
        this.m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, int.Parse(item.OriginalText), CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        };
        // The text is parsed as it stands, with no px stripping. Anything int.Parse rejects gives
        // radius 0.
        EventDelegate.Add(m_Input_Border_Radius.onChange, () => {
            try {
                CurrentStyleData.PartsListBorderRadius = int.Parse(m_Input_Border_Radius.value);
            } catch {
                CurrentStyleData.PartsListBorderRadius = 0;
            }
        });
        EventDelegate.Add(m_Input_Border_Radius.onSelected, () => {
            this.prevIntValue = CurrentStyleData.PartsListBorderRadius;
        });
        // Takes the previewed radius, puts the saved one back and commits the typed value. The
        // rest of the border settings are left untouched.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () => {
            int newValue = CurrentStyleData.PartsListBorderRadius;
            CurrentStyleData.PartsListBorderRadius = this.prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, newValue, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Runs the slider's own Start here, before its onChange handler is attached.
        m_Slider_Scale.Start();
        // Commits on every slider movement, with no select/deselect cycle. For example, a slider
        // value of 0.75 sends scale 1.5.
        EventDelegate.Add(m_Slider_Scale.onChange, () => {
            // Returns early, before doubling or sending, while there is no current style data.
            if (CurrentStyleData == null ) return;
            float value = m_Slider_Scale.value * 2;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, value, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });
        // Commits on every edit. Whitespace and any trailing percent signs are removed before
        // dividing by 100, so " 150% " sends 1.5 and "50" sends 0.5. Parse failures are swallowed
        // and nothing is sent.
        EventDelegate.Add(m_Input_Scale.onChange, () => {
            if (CurrentStyleData == null) return;
            try {
                string text = m_Input_Scale.value.Trim();
                if (text.EndsWith("%"))
                    text = text.TrimEnd('%');
                float value = float.Parse(text) / 100f;
                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, value, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
            } catch { }
        });
        // Only the scale is saved. This input never changes a flag.
        EventDelegate.Add(m_Input_Scale.onSelected, () => {
            this.prevFloatValue = CurrentStyleData.PartsListPartScale;
        });
        // onChange never assigns PartsListPartScale itself, so newValue is whatever the style data
        // holds at deselect time. The saved scale is put back before that value is committed.
        EventDelegate.Add(m_Input_Scale.onDeselected, () => {
            float newValue = CurrentStyleData.PartsListPartScale;
            CurrentStyleData.PartsListPartScale = this.prevFloatValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, newValue, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // The item text becomes the font family as it stands. There is no lookup or validation
        // here.
        this.m_PopUpRoot_Typeface.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, item.OriginalText, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        };

        // Enum.Parse is case-sensitive and throws if the item text is not a FontStyle name such as
        // Bold or Italic.
        this.m_PopUpRoot_Weight.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, (FontStyle)System.Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        };

        // The preset size text must parse as an int, for example 12.
        this.m_PopUpRoot_Size.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, int.Parse(item.OriginalText), CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        };
        // Live preview of the font size. Unlike the border inputs there is no fallback value:
        // int.Parse throws on text such as 12.5 or an empty field.
        EventDelegate.Add(m_Input_Size.onChange, () => {
            CurrentStyleData.PartsListFontSize = int.Parse(m_Input_Size.value);
        });
        EventDelegate.Add(m_Input_Size.onSelected, () => {
            this.prevIntValue = CurrentStyleData.PartsListFontSize;
        });
        // Restores the saved size and commits the typed one. prevIntValue must have been filled by
        // this input's onSelected.
        EventDelegate.Add(m_Input_Size.onDeselected, () => {
            int newValue = CurrentStyleData.PartsListFontSize;
            CurrentStyleData.PartsListFontSize = this.prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, newValue, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Font color has no on/off flag, so only the color is saved before the dialog opens.
        EventDelegate.Add(m_Button_Color.onClick, () => {
            Color prevColor = CurrentStyleData.PartsListFontColor;

            var dstPopup = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentStyleData.PartsListFontColor, true);
            // Preview writes only the font color into the style data.
            dstPopup.onColorChange = (Color newColor) => {
                CurrentStyleData.PartsListFontColor = newColor;
            };
            // Puts the starting font color back, then commits the picked one, on every close.
            dstPopup.onClose = () => {
                Color newColor = CurrentStyleData.PartsListFontColor;
                CurrentStyleData.PartsListFontColor = prevColor;

                BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, newColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
            };
        });

        // The typed number is read in the current PaddingUnit and converted to millimetres before
        // it is stored. Unparsable text becomes 0 before conversion. Only x is replaced and y is
        // kept.
        EventDelegate.Add(m_Input_FontOffsetX.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_FontOffsetX.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListFontOffsetInMili = new Vector2(value, CurrentStyleData.PartsListFontOffsetInMili.y);
        });
        // Saves the whole offset vector, since the preview rebuilds it.
        EventDelegate.Add(m_Input_FontOffsetX.onSelected, () => {
            this.prevVector2 = CurrentStyleData.PartsListFontOffsetInMili;
        });
        // Restores the saved offset and commits the edited vector. Only x differs from the saved
        // value unless prevVector2 was last filled by another input.
        EventDelegate.Add(m_Input_FontOffsetX.onDeselected, () => {
            Vector2 newValue = CurrentStyleData.PartsListFontOffsetInMili;
            CurrentStyleData.PartsListFontOffsetInMili = this.prevVector2;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, newValue, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });
        // Same as the X input, but it replaces y and keeps x.
        EventDelegate.Add(m_Input_FontOffsetY.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_FontOffsetY.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListFontOffsetInMili = new Vector2(CurrentStyleData.PartsListFontOffsetInMili.x, value);
        });
        EventDelegate.Add(m_Input_FontOffsetY.onSelected, () => {
            this.prevVector2 = CurrentStyleData.PartsListFontOffsetInMili;
        });
        // Commits the whole edited offset vector after restoring the saved one.
        EventDelegate.Add(m_Input_FontOffsetY.onDeselected, () => {
            Vector2 newValue = CurrentStyleData.PartsListFontOffsetInMili;
            CurrentStyleData.PartsListFontOffsetInMili = this.prevVector2;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, newValue, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // The chosen unit replaces PaddingUnit. Stored millimetre values are sent unchanged, so
        // after the refresh the same lengths are simply shown in the new unit. Item text must be a
        // LengthUnitT member name for Enum.Parse.
        this.m_PopUpRoot_FontOffsetUnit.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText));
        };

        // Left padding lives in x. The other three components are copied from the current vector,
        // so only one edge changes per edit.
        EventDelegate.Add(m_Input_PaddingLeft.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_PaddingLeft.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListPaddingInMili = new Vector4(value, CurrentStyleData.PartsListPaddingInMili.y, CurrentStyleData.PartsListPaddingInMili.z, CurrentStyleData.PartsListPaddingInMili.w);
        });
        // The whole padding vector is saved, because each preview replaces it with a new Vector4.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () => {
            this.prevVector4Value = CurrentStyleData.PartsListPaddingInMili;
        });
        // Restores the saved vector, then commits the previewed one, which differs from it only in
        // x.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () => {
            Vector4 newValue = CurrentStyleData.PartsListPaddingInMili;
            CurrentStyleData.PartsListPaddingInMili = this.prevVector4Value;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, newValue, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });
        // Right padding is component y, converted from PaddingUnit to millimetres as for the left
        // edge.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_PaddingRight.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListPaddingInMili = new Vector4(CurrentStyleData.PartsListPaddingInMili.x, value, CurrentStyleData.PartsListPaddingInMili.z, CurrentStyleData.PartsListPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () => {
            this.prevVector4Value = CurrentStyleData.PartsListPaddingInMili;
        });
        // Restores and commits exactly as the left edge does, for component y.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () => {
            Vector4 newValue = CurrentStyleData.PartsListPaddingInMili;
            CurrentStyleData.PartsListPaddingInMili = this.prevVector4Value;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, newValue, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });
        // Bottom padding is component z.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_PaddingBottom.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListPaddingInMili = new Vector4(CurrentStyleData.PartsListPaddingInMili.x, CurrentStyleData.PartsListPaddingInMili.y, value, CurrentStyleData.PartsListPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () => {
            this.prevVector4Value = CurrentStyleData.PartsListPaddingInMili;
        });
        // Commits the vector whose z was edited, after restoring the saved copy.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () => {
            Vector4 newValue = CurrentStyleData.PartsListPaddingInMili;
            CurrentStyleData.PartsListPaddingInMili = this.prevVector4Value;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, newValue, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });
        // Top padding is component w.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_PaddingTop.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListPaddingInMili = new Vector4(CurrentStyleData.PartsListPaddingInMili.x, CurrentStyleData.PartsListPaddingInMili.y, CurrentStyleData.PartsListPaddingInMili.z, value);
        });
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () => {
            this.prevVector4Value = CurrentStyleData.PartsListPaddingInMili;
        });
        // Commits the vector whose w was edited, after restoring the saved copy.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () => {
            Vector4 newValue = CurrentStyleData.PartsListPaddingInMili;
            CurrentStyleData.PartsListPaddingInMili = this.prevVector4Value;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, newValue, CurrentStyleData.PartsListSpacingInMili, CurrentStyleData.PaddingUnit);
        });

        // Sets PaddingUnit exactly as the font offset unit popup does. Padding values stay in
        // millimetres and only their display changes.
        this.m_PopUpRoot_Unit.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText));
        };

        // Horizontal spacing goes into x. Like padding, the typed value is in PaddingUnit and is
        // stored in millimetres.
        EventDelegate.Add(m_Input_SpacingX.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_SpacingX.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListSpacingInMili = new Vector2(value, CurrentStyleData.PartsListSpacingInMili.y);
        });
        EventDelegate.Add(m_Input_SpacingX.onSelected, () => {
            this.prevVector2 = CurrentStyleData.PartsListSpacingInMili;
        });
        // Restores the spacing vector from prevVector2, which the offset inputs also use, then
        // commits the edited spacing.
        EventDelegate.Add(m_Input_SpacingX.onDeselected, () => {
            Vector2 newValue = CurrentStyleData.PartsListSpacingInMili;
            CurrentStyleData.PartsListSpacingInMili = this.prevVector2;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, newValue, CurrentStyleData.PaddingUnit);
        });
        // Vertical spacing goes into y, and x is kept.
        EventDelegate.Add(m_Input_SpacingY.onChange, () => {
            float value = 0;
            try {
                value = float.Parse(m_Input_SpacingY.value);
            } catch { }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value,
                Ins_InsData.Current.StyleData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStyleData.PartsListSpacingInMili = new Vector2(CurrentStyleData.PartsListSpacingInMili.x, value);
        });
        EventDelegate.Add(m_Input_SpacingY.onSelected, () => {
            this.prevVector2 = CurrentStyleData.PartsListSpacingInMili;
        });
        // Same restore-then-commit step as spacing X, for the y edit.
        EventDelegate.Add(m_Input_SpacingY.onDeselected, () => {
            Vector2 newValue = CurrentStyleData.PartsListSpacingInMili;
            CurrentStyleData.PartsListSpacingInMili = this.prevVector2;

            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, newValue, CurrentStyleData.PaddingUnit);
        });
        // A third popup that writes the same PaddingUnit, so all three unit labels always agree
        // after a refresh.
        this.m_PopUpRoot_SpacingUnit.onSelectMenuItem += (item) => {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(CurrentStyleData, null, CurrentStyleData.IsVisiblePartsList, CurrentStyleData.IsPartsListUseBgColor, CurrentStyleData.PartsListBgColor, CurrentStyleData.IsPartsListUseBorder, CurrentStyleData.PartsListBorderColor, CurrentStyleData.PartsListBorderThickness, CurrentStyleData.PartsListBorderRadius, CurrentStyleData.PartsListPartScale, CurrentStyleData.PartsListFontFamily, CurrentStyleData.PartsListFontStyle, CurrentStyleData.PartsListFontSize, CurrentStyleData.PartsListFontColor, CurrentStyleData.PartsListFontOffsetInMili, CurrentStyleData.PartsListPaddingInMili, CurrentStyleData.PartsListSpacingInMili, (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText));
        };
    }

    /// <summary>
    /// Pushes every stored value into its control. Inputs that currently have focus are skipped, so
    /// a refresh during typing does not overwrite the text being edited. Values are set with notify
    /// false, so the change handlers above do not fire and send the values straight back.
    /// </summary>
    private void initComponent() {
        // A visible parts list selects tab 0. Otherwise tab 1 is shown.
        if (CurrentStyleData.IsVisiblePartsList) {
            m_TabControl_Visible.SetActiveTab(0, true);
        } else {
            m_TabControl_Visible.SetActiveTab(1, true);
        }
        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStyleData.IsPartsListUseBgColor;
        // Reads the m_partsListBgColor field itself rather than the PartsListBgColor property. The
        // border tile below does the same with its own field.
        m_Sprite_Colors_Fill_Tile.color = CurrentStyleData.m_partsListBgColor;

        m_Button_Colors_Border_CheckBox.IsChecked = CurrentStyleData.IsPartsListUseBorder;
        if (!m_Input_Colors_Border.isSelected) {
            // A thickness of 2 is shown as 2px, which the onChange parser strips again.
            m_Input_Colors_Border.Set(CurrentStyleData.PartsListBorderThickness + "px", false);
        }
        m_Sprite_Colors_Border_Tile.color = CurrentStyleData.m_partsListBorderColor;
        if (!m_Input_Border_Radius.isSelected) {
            // The radius is shown as a bare number with no suffix, which matches its parser.
            m_Input_Border_Radius.Set("" + CurrentStyleData.PartsListBorderRadius, false);
        }

        // The slider shows half the scale, the inverse of the doubling in its onChange. A scale of
        // 1.5 puts the slider at 0.75.
        m_Slider_Scale.Set(CurrentStyleData.PartsListPartScale / 2, false);
        if (!m_Input_Scale.isSelected) {
            // The scale is shown as a rounded percentage, so 1.234 is shown as 123%.
            m_Input_Scale.Set("" + Mathf.RoundToInt(CurrentStyleData.PartsListPartScale * 100) + "%", false);
        }

        // The popup labels are set directly, without selecting a menu item, so no commit is
        // triggered.
        m_PopUpRoot_Typeface.valueLabel.text = CurrentStyleData.PartsListFontFamily;
        m_PopUpRoot_Weight.valueLabel.text = CurrentStyleData.PartsListFontStyle.ToString();
        if (!m_Input_Size.isSelected) {
            m_Input_Size.Set("" + CurrentStyleData.PartsListFontSize, false);
        }
        // The font color sprite is repainted even while a picker preview is running, since the
        // preview writes into the same style data.
        m_Sprite_Color.color = CurrentStyleData.PartsListFontColor;
        if (!m_Input_FontOffsetX.isSelected) {
            // Stored millimetres are converted to the current PaddingUnit for display, which
            // reverses the conversion done in onChange.
            m_Input_FontOffsetX.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListFontOffsetInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_FontOffsetY.isSelected) {
            m_Input_FontOffsetY.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListFontOffsetInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        // Each of the three unit popups displays the same PaddingUnit.
        m_PopUpRoot_FontOffsetUnit.valueLabel.text = Ins_InsData.Current.StyleData.PaddingUnit.ToString();

        // Padding x, y, z and w are shown in the left, right, bottom and top inputs, matching the
        // components their handlers write.
        if (!m_Input_PaddingLeft.isSelected) {
            m_Input_PaddingLeft.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListPaddingInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingRight.isSelected) {
            m_Input_PaddingRight.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListPaddingInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingBottom.isSelected) {
            m_Input_PaddingBottom.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListPaddingInMili.z,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_PaddingTop.isSelected) {
            m_Input_PaddingTop.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListPaddingInMili.w,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        m_PopUpRoot_Unit.valueLabel.text = Ins_InsData.Current.StyleData.PaddingUnit.ToString();

        // Spacing is converted from millimetres to PaddingUnit, just as offset and padding are.
        if (!m_Input_SpacingX.isSelected) {
            m_Input_SpacingX.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListSpacingInMili.x,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        if (!m_Input_SpacingY.isSelected) {
            m_Input_SpacingY.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStyleData.PartsListSpacingInMili.y,
                Ins_StyleHelper.LengthUnitT.Millimeters, Ins_InsData.Current.StyleData.PaddingUnit, 3), false);
        }
        // The spacing unit label is taken from PaddingUnit like the other two, so after a unit
        // change all three labels agree.
        m_PopUpRoot_SpacingUnit.valueLabel.text = Ins_InsData.Current.StyleData.PaddingUnit.ToString();
    }

    #endregion
}
