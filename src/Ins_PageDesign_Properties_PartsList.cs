/*
 * Drives a property panel that edits the parts-list styling of the step item selected in the page
 * view: background, border, radius, part scale, font, font offset, padding and spacing.
 * HandleOnChangedSelectingComponent takes the CachedStepItemData of the selected step item when
 * the selection is a part list, and subscribes initComponent to that item's change events;
 * initComponent then copies the item's values into the widgets. Handlers wired in initEventHandler
 * send each committed edit through one BelleMexWrapper call that takes the full set of parts-list
 * values with one value replaced. Text inputs preview by writing straight into the item while
 * typing, snapshot the old values into shared prev fields on select, and on deselect restore the
 * snapshot before committing the typed value; the color pickers do the same inside their own
 * closures. Lengths are stored in millimeters and typed and shown in the item's PaddingUnit.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

/// <summary>
/// Every handler wired here reads CurrentStepItemData, which stays null until a part list with a
/// step item has been selected in the page view.
/// </summary>
public class Ins_PageDesign_Properties_PartsList : MonoBehaviour {

    #region SerializeField

    /// <summary>
    /// Both are re-laid out by Reposition at start and after each switch to a different step item:
    /// the flow re-stacks its rows and the scroll view goes back to its start position.
    /// </summary>
    [SerializeField] public UIFlow m_Flow;
    [SerializeField] public UIScrollView m_ScrollView;

    /// <summary>
    /// initComponent enables both buttons only while the item's IsPartsListUseGlobalStyle is false,
    /// and disables both while it is true.
    /// </summary>
    [SerializeField] public SBButton m_Button_Revert;
    [SerializeField] public SBButton m_Button_UpdateGlobal;

    /// <summary>
    /// The check box toggles the background flag, and the tile opens a color picker. The sprite
    /// shows the current background color as set by initComponent.
    /// </summary>
    [SerializeField] public SBButton m_Button_Colors_Fill_CheckBox;
    [SerializeField] public SBButton m_Button_Colors_Fill_Tile;
    [SerializeField] public UISprite m_Sprite_Colors_Fill_Tile;

    [SerializeField] public SBButton m_Button_Colors_Border_CheckBox;
    [SerializeField] public SBButton m_Button_Colors_Border_Tile;
    [SerializeField] public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// Menu items of this popup carry their thickness as OriginalText, which is read with
    /// int.Parse, so each item's text must be a plain integer such as "2". The input next to it
    /// accepts the same value typed with an optional "px" suffix.
    /// </summary>
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Colors_Border;
    [SerializeField] public UIInput m_Input_Colors_Border;
    /// <summary>
    /// The radius popup's items are also parsed with int.Parse. A typed radius that does not parse
    /// previews as 0.
    /// </summary>
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    [SerializeField] public UIInput m_Input_Border_Radius;

    /// <summary>
    /// The slider holds half of the part scale. initComponent sets it to scale / 2 and its handler
    /// doubles it back, so a slider at 0.75 means a scale of 1.5. The input shows the same scale as
    /// a rounded percentage.
    /// </summary>
    [SerializeField] public UISlider m_Slider_Scale;
    [SerializeField] public UIInput m_Input_Scale;

    /// <summary>
    /// Typeface item text is passed as the font family unchanged. Weight item text goes through
    /// Enum.Parse into FontStyle, and initComponent writes it back with ToString. Size item text
    /// must be a plain integer.
    /// </summary>
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Typeface;
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Weight;
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Size;
    [SerializeField] public UIInput m_Input_Size;
    [SerializeField] public SBButton m_Button_Color;
    [SerializeField] public UISprite m_Sprite_Color;
    [SerializeField] public UIInput m_Input_FontOffsetX;
    [SerializeField] public UIInput m_Input_FontOffsetY;
    /// <summary>
    /// This popup writes the item's PaddingUnit, the same value that m_PopUpRoot_Unit and
    /// m_PopUpRoot_SpacingUnit write. That one unit governs how offsets, padding and spacing are
    /// typed and shown.
    /// </summary>
    [SerializeField] public SBPopupListRoot m_PopUpRoot_FontOffsetUnit;

    /// <summary>
    /// The four padding inputs map to PartsListPaddingInMili as x = left, y = right, z = bottom and
    /// w = top, both in every handler and in initComponent.
    /// </summary>
    [SerializeField] public UIInput m_Input_PaddingLeft;
    [SerializeField] public UIInput m_Input_PaddingRight;
    [SerializeField] public UIInput m_Input_PaddingBottom;
    [SerializeField] public UIInput m_Input_PaddingTop;
    [SerializeField] public SBPopupListRoot m_PopUpRoot_Unit;

    /// <summary>
    /// The spacing inputs map to PartsListSpacingInMili.x and .y. Like padding, they are typed in
    /// PaddingUnit and stored in millimeters.
    /// </summary>
    [SerializeField] public UIInput m_Input_SpacingX;
    [SerializeField] public UIInput m_Input_SpacingY;
    [SerializeField] public SBPopupListRoot m_PopUpRoot_SpacingUnit;


    /// <summary>
    /// The step item being edited, taken from the selected step item's CachedStepItemData and
    /// swapped only by HandleOnChangedSelectingComponent. initComponent, OnDestroy and the scale
    /// slider handler check it for null; the other UI handlers use it directly.
    /// </summary>
    Ins_StepItemData CurrentStepItemData { get; set; }

    #endregion

    // ================== variables. ==================

    bool prevUseGlobal;

    /// <summary>
    /// Snapshots taken in each input's onSelected and put back in its onDeselected. They are
    /// shared: prevVector2 serves both font offset inputs and both spacing inputs, prevVector4
    /// serves all four padding inputs, and prevUseGlobal serves every input. A deselect therefore
    /// restores whatever the most recent onSelected stored, which holds only while a single input
    /// is selected at a time.
    /// </summary>
    bool prevUseBorder;
    int prevBorderThickness;

    int prevBorderRadius;
    /// <summary>
    /// Holds the part scale as a factor (1.5 for 150%), not as the percentage the input shows.
    /// </summary>
    float prevScale;

    int prevFontSize;

    /// <summary>
    /// Holds a whole vector, so a deselect restores every component to its value at selection time,
    /// not only the edited one.
    /// </summary>
    Vector4 prevVector4;
    Vector2 prevVector2;

    // ================== Methods. ==================

    void Start()
    {
        // Runs before initEventHandler subscribes this method to selection changes, so a part list
        // that is already selected when the panel starts is picked up here. When it switches item
        // it also fills and repositions the panel, so the calls below may repeat that work.
        HandleOnChangedSelectingComponent();

        initEventHandler();
        // Fills the widgets from the current item. It returns at once if no item was picked up
        // above.
        initComponent();

        Reposition();
    }

    /// <summary>
    /// Removes the handlers this object added to the static style events, the page view's selection
    /// event and the current item's events. Without this, those events would keep calling
    /// initComponent on this panel after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPartList, initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPartListStyle, initComponent);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, initComponent);

        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;


        // Only the item currently held is unsubscribed here. HandleOnChangedSelectingComponent
        // already unsubscribed any earlier item when it switched away from it.
        if (CurrentStepItemData != null)
        {
            CurrentStepItemData.onPartListDataChanged -= initComponent;
            CurrentStepItemData.onPartListStyleDataChanged -= initComponent;
        }
    }

    /// <summary>
    /// Re-lays out the flow of property rows and resets the scroll view to its start. It is called
    /// at start and after each switch to a different step item.
    /// </summary>
    void Reposition()
    {
        m_Flow.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Wires every control once. Each committed change goes through
    /// BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList with the item, a flag, all
    /// parts-list values in a fixed order, and a trailing true. The order is: background flag and
    /// color, border flag, color and thickness, radius, part scale, font family, style, size and
    /// color, font offset, padding, spacing, unit. Each handler copies the current values and swaps
    /// in only the one it edits, so a change to the argument order means editing every call below.
    /// </summary>
    void initEventHandler()
    {
        // From here on, later selection changes reach HandleOnChangedSelectingComponent; the
        // selection present at start was handled directly in Start.
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

        // global widget style
        EventDelegate.Add(m_Button_Revert.onClick, () => {
            // Passes the item's current values unchanged, with true as the second argument; every
            // per-property edit below passes false there.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, true,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor, 
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness, 
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale, 
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, 
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Button_UpdateGlobal.onClick, () => {
            // Unlike every other control, this calls Ins_PageDesign_Style_PartsList. It hands over
            // the global StyleData of Ins_InsData.Current as well as the item, together with the
            // item's current parts-list values.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_PartsList(
                Ins_InsData.Current.StyleData, CurrentStepItemData, true,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        // Change signals on the global style data refresh the panel through initComponent. The
        // same three subscriptions are removed in OnDestroy.
        EventDelegate.Add(Ins_StyleData.onChangedPartList, initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPartListStyle, initComponent);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, initComponent);

        // Fill Color
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () => {

            // Toggles only the background flag, by passing its negation. The color and every other
            // value are sent unchanged, so turning the fill off keeps the chosen color on the
            // item.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                !CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor, 
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness, 
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () => {
            // These locals are captured by the dialog closures below. prevUseGlobal here is a
            // local that hides the field of the same name, so the field snapshots used by the text
            // inputs are not touched.
            Color prevColor = CurrentStepItemData.PartsListBgColor;
            bool prevUseBG = CurrentStepItemData.IsPartsListUseBackground;
            bool prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;

            // Turned on before the picker opens, so the preview shows a fill at once even if the
            // background was off. onClose puts the original flag back before committing.
            CurrentStepItemData.IsPartsListUseBackground = true;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(),
                CurrentStepItemData.PartsListBgColor, true);

            dialog.onColorChange =
                (newColor) => {
                    // Live preview: each picked color is written straight into the item without a
                    // wrapper call.
                    CurrentStepItemData.PartsListBgColor = newColor;
                    CurrentStepItemData.IsPartsListUseBackground = true;
                };

            dialog.onClose =
                () => {
                    // Reads the last previewed color, then restores the item to its state from
                    // before the click. The single wrapper call below therefore sees the old
                    // values on the item and receives the new color and a forced-on background as
                    // arguments. Closing the picker always commits and always leaves the
                    // background enabled, even when the color was not changed.
                    Color curColor = CurrentStepItemData.PartsListBgColor;

                    CurrentStepItemData.PartsListBgColor = prevColor;
                    CurrentStepItemData.IsPartsListUseBackground = prevUseBG;
                    CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

                    BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                        CurrentStepItemData, false,
                        true, curColor,
                        CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                        CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                        CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                        CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                        CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
                    );
                };

        });

        // ================== Border Color. ==================

        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () => {
            // Same as the fill check box, but for the border: only the border flag is negated, and
            // the thickness and color pass through unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor, 
                !CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness, 
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () => {
            // Mirrors the fill tile handler for the border color. The border is forced on for the
            // preview, and onClose restores this snapshot before committing with the border on and
            // the last picked color.
            Color prevColor = CurrentStepItemData.PartsListBorderColor;
            bool prevUseBorder = CurrentStepItemData.IsPartsListUseBorder;
            bool prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;

            CurrentStepItemData.IsPartsListUseBorder= true;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(),
                CurrentStepItemData.PartsListBorderColor, true);

            dialog.onColorChange =
                (newColor) => {
                    CurrentStepItemData.PartsListBorderColor = newColor;
                    CurrentStepItemData.IsPartsListUseBorder = true;
                };

            dialog.onClose =
                () => {
                    // prevUseBorder and prevUseGlobal here are locals of this click handler,
                    // separate from the fields that the thickness input uses.
                    Color curColor = CurrentStepItemData.PartsListBorderColor;

                    CurrentStepItemData.PartsListBorderColor = prevColor;
                    CurrentStepItemData.IsPartsListUseBorder = prevUseBorder;
                    CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

                    BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                        CurrentStepItemData, false, 
                        CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                        true, curColor, CurrentStepItemData.PartsListBorderThickness, 
                        CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                        CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                        CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                        CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
                    );
                };
        });

        // ================== Border Thickness. ==================

        m_PopUpRoot_Colors_Border.onSelectMenuItem += (item) => {
            // Picking a thickness from the menu also passes true for the border flag. Choosing "3"
            // on an item with no border therefore enables a 3px border in one step.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                true, CurrentStepItemData.PartsListBorderColor,
                int.Parse(item.OriginalText), CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili,
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        };

        EventDelegate.Add(m_Input_Colors_Border.onChange, () => {
            // Only the user's own typing is previewed. Changes to the text while the input is not
            // selected, such as when initComponent sets it, are ignored here.
            if (!m_Input_Colors_Border.isSelected)
                return;

            try
            {
                // The "px" suffix shown by initComponent is ignored; other text that does not parse
                // makes the preview thickness 0.
                CurrentStepItemData.PartsListBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch {
                CurrentStepItemData.PartsListBorderThickness = 0;
            }

            // The typed thickness is previewed with the border on, matching onDeselected, which
            // commits with the border flag true.
            CurrentStepItemData.IsPartsListUseBorder = true;
        });

        EventDelegate.Add(m_Input_Colors_Border.onSelected, () => {
            // Snapshot, into the shared fields, of the three values that the preview in onChange
            // can alter. It is taken when editing begins.
            prevUseBorder = CurrentStepItemData.IsPartsListUseBorder;
            prevBorderThickness = CurrentStepItemData.PartsListBorderThickness;
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () => {

            // The typed thickness is read off the item, the item is put back to its pre-edit
            // thickness and flags, and then the typed value is committed. Because the item is
            // restored first, the wrapper receives the old state on the item and the new thickness
            // only as an argument. Deselecting always commits, even without typing, and always
            // with the border on.
            int curBorderThickness = CurrentStepItemData.PartsListBorderThickness;
            CurrentStepItemData.PartsListBorderThickness = prevBorderThickness;
            CurrentStepItemData.IsPartsListUseBorder = prevUseBorder;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                true, CurrentStepItemData.PartsListBorderColor,
                curBorderThickness, 
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, 
                CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        // ================== Border Radius. ==================

        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (item) => {
            // Sets only the radius, from the menu item's integer text. Unlike the thickness popup,
            // it leaves the border flag as it is.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                int.Parse(item.OriginalText), CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        };

        EventDelegate.Add(m_Input_Border_Radius.onChange, () => {
            // The same guard as the thickness input: text set while the input is not selected is
            // not previewed.
            if (!m_Input_Border_Radius.isSelected)
                return;

            try
            {
                // The typed radius is previewed directly on the item. No unit suffix is stripped
                // here, matching initComponent, which shows the radius as a bare number. Text that
                // does not parse, including an empty field, previews as 0.
                CurrentStepItemData.PartsListBorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch {
                CurrentStepItemData.PartsListBorderRadius = 0;
            }
        });

        EventDelegate.Add(m_Input_Border_Radius.onSelected, () => {
            // Only the radius and the global-style flag are saved, since the radius preview does
            // not touch the border flag.
            prevBorderRadius = CurrentStepItemData.PartsListBorderRadius;
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
        });

        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () => {

            // Same restore-then-commit order as the thickness input, but without forcing the
            // border on.
            int curBorderRadius = CurrentStepItemData.PartsListBorderRadius;
            CurrentStepItemData.PartsListBorderRadius = prevBorderRadius;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                curBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        // ================== Part Scale. ==================

        EventDelegate.Add(m_Slider_Scale.onChange, () => {
            // Unlike the other UI handlers, this one returns when no item is held.
            if (CurrentStepItemData == null)
                return;

            // The slider value is doubled to get the scale, so 0.75 gives 1.5. A call is made only
            // when that differs from the stored scale, so a slider that already matches the item,
            // such as one just set by initComponent to scale / 2, does not commit again. Each
            // differing slider move commits at once; the slider has no select/deselect snapshot.
            if (m_Slider_Scale.value * 2 != CurrentStepItemData.PartsListPartScale)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                    CurrentStepItemData, false,
                    CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                    CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                    CurrentStepItemData.PartsListBorderRadius, m_Slider_Scale.value * 2,
                    CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                    CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
                );
            }
        });

        EventDelegate.Add(m_Input_Scale.onChange, () => {
            // Text set while the input is not selected is not previewed.
            if (!m_Input_Scale.isSelected)
                return;

            try
            {
                // The percent sign is optional, and the number is divided by 100 and then capped
                // at 10: "150%" previews 1.5 and "1200%" previews 10. Text that does not parse
                // keeps the previous preview, because the empty catch skips the assignment.
                CurrentStepItemData.PartsListPartScale = Mathf.Min(float.Parse(m_Input_Scale.value.Replace("%", "")) / 100, 10.0f);
            }
            catch { }
        });

        EventDelegate.Add(m_Input_Scale.onSelected, () => {
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            // The scale is saved as a factor, not as the percentage shown in the input.
            prevScale = CurrentStepItemData.PartsListPartScale;
        });

        EventDelegate.Add(m_Input_Scale.onDeselected, () => {
            // Commits the previewed scale after restoring the snapshot. initComponent shows it
            // rounded to a whole percent, so 1.234 appears as "123%".
            float curScale = CurrentStepItemData.PartsListPartScale;
            CurrentStepItemData.PartsListPartScale = prevScale;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, curScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        // ================== Font - Typeface. ==================

        m_PopUpRoot_Typeface.onSelectMenuItem += (item) => {
            // The menu item's text is used as the font family name as is. initComponent writes the
            // family name back into this popup's label.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                item.OriginalText, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize, CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        };

        // ================== Font - Weight. ==================

        m_PopUpRoot_Weight.onSelectMenuItem += (item) => {
            // Enum.Parse needs the item text to name a FontStyle member, such as "Bold" or
            // "BoldAndItalic". The label set by initComponent uses the same names through
            // ToString.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        };

        // ================== Font - Size. ==================

        m_PopUpRoot_Size.onSelectMenuItem += (item) => {
            // The menu item text is parsed as an integer font size and sent with every other value
            // unchanged.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, int.Parse(item.OriginalText),
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        };

        EventDelegate.Add(m_Input_Size.onChange, () => {
            if (!m_Input_Size.isSelected)
                return;

            // While the input is selected, each typed size is written into the item as an integer
            // preview; onDeselected commits it.
            CurrentStepItemData.PartsListFontSize = int.Parse(m_Input_Size.value);
        });

        EventDelegate.Add(m_Input_Size.onSelected, () => {
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevFontSize = CurrentStepItemData.PartsListFontSize;
        });

        EventDelegate.Add(m_Input_Size.onDeselected, () => {
            // Restore-then-commit as for the other inputs: the item gets back the size saved in
            // onSelected, and the typed size goes to the wrapper as an argument.
            int curFontSize = CurrentStepItemData.PartsListFontSize;
            CurrentStepItemData.PartsListFontSize = prevFontSize;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, curFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        // ================== Font - Color. ==================

        EventDelegate.Add(m_Button_Color.onClick, () => {
            // Works like the fill and border tiles, but no use flag is involved. The picker
            // previews the font color on the item, and onClose restores the old color and
            // global-style flag before committing the last picked color. The local prevUseGlobal
            // hides the field.
            Color prevColor = CurrentStepItemData.PartsListFontColor;
            bool prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(),
                CurrentStepItemData.PartsListFontColor, true);

            dialog.onColorChange =
                (newColor) => {
                    CurrentStepItemData.PartsListFontColor = newColor;
                };

            dialog.onClose =
                () => {
                    Color curColor = CurrentStepItemData.PartsListFontColor;

                    CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;
                    CurrentStepItemData.PartsListFontColor = prevColor;

                    BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                        CurrentStepItemData, false, 
                        CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                        CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                        CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                        CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                        curColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
                    );
                };

        });

        // Unlike the thickness, radius, scale and size inputs, the offset, padding and spacing
        // inputs have no isSelected check, so any change to their text is previewed on the item.
        EventDelegate.Add(m_Input_FontOffsetX.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_FontOffsetX.value);
            }
            catch { }

            // Typed text is in the item's PaddingUnit and is converted to millimeters before it is
            // stored. Text that does not parse leaves curValue at 0 before the conversion.
            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            // Only x is replaced; y is kept from the current offset.
            CurrentStepItemData.PartsListFontOffsetInMili = new Vector2(curValue, CurrentStepItemData.PartsListFontOffsetInMili.y);
        });

        EventDelegate.Add(m_Input_FontOffsetX.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            // Both offset inputs share prevVector2 with the spacing inputs. The whole Vector2 is
            // saved, so either axis can be restored.
            prevVector2 = CurrentStepItemData.PartsListFontOffsetInMili;
        });

        EventDelegate.Add(m_Input_FontOffsetX.onDeselected, () => {

            // Restores the whole pre-edit offset and commits the previewed one, which differs from
            // it only in x.
            Vector2 curValue = CurrentStepItemData.PartsListFontOffsetInMili;

            CurrentStepItemData.PartsListFontOffsetInMili = prevVector2;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, curValue, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Input_FontOffsetY.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_FontOffsetY.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            // Same as the X input, but only y is replaced.
            CurrentStepItemData.PartsListFontOffsetInMili = new Vector2(CurrentStepItemData.PartsListFontOffsetInMili.x, curValue);
        });

        EventDelegate.Add(m_Input_FontOffsetY.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = CurrentStepItemData.PartsListFontOffsetInMili;
        });

        EventDelegate.Add(m_Input_FontOffsetY.onDeselected, () => {
            Vector2 curValue = CurrentStepItemData.PartsListFontOffsetInMili;
            // The pre-edit offset goes back on the item, and the previewed offset is passed to the
            // wrapper.
            CurrentStepItemData.PartsListFontOffsetInMili = prevVector2;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, curValue, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        m_PopUpRoot_FontOffsetUnit.onSelectMenuItem += (item) => {
            // Sets PaddingUnit, the unit in which offsets, padding and spacing are typed and
            // shown. The stored millimeter values pass through unchanged, so only their displayed
            // numbers change. The item text must be a LengthUnitT member name, matching the label
            // initComponent writes with ToString.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true
            );
        };

        // ================== Padding. ==================

        EventDelegate.Add(m_Input_PaddingLeft.onChange, () => {
            // The left padding is typed in PaddingUnit, converted to millimeters and stored in x.
            // Text that does not parse gives 0 before the conversion.
            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_PaddingLeft.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            // The other three sides are copied from the current vector, so only the left side
            // changes.
            CurrentStepItemData.PartsListPaddingInMili = new Vector4(curValue, CurrentStepItemData.PartsListPaddingInMili.y, 
                CurrentStepItemData.PartsListPaddingInMili.z, CurrentStepItemData.PartsListPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () => {
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            // All four padding inputs share prevVector4. Each saves the whole vector, so a
            // deselect restores all four sides to their values at selection time.
            prevVector4 = CurrentStepItemData.PartsListPaddingInMili;
        });

        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () => {

            // Commits the full previewed vector, in which only the left side has changed since
            // selection.
            Vector4 curValue = CurrentStepItemData.PartsListPaddingInMili;
            CurrentStepItemData.PartsListPaddingInMili = prevVector4;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, curValue, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Input_PaddingRight.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_PaddingRight.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            
            // y holds the right padding; x, z and w are copied unchanged.
            CurrentStepItemData.PartsListPaddingInMili = new Vector4( CurrentStepItemData.PartsListPaddingInMili.x, curValue, 
                CurrentStepItemData.PartsListPaddingInMili.z, CurrentStepItemData.PartsListPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingRight.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = CurrentStepItemData.PartsListPaddingInMili;
        });

        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () => {

            // Same restore-then-commit as the left padding, using the vector saved when this input
            // was selected.
            Vector4 curValue = CurrentStepItemData.PartsListPaddingInMili;
            CurrentStepItemData.PartsListPaddingInMili = prevVector4;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, curValue, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Input_PaddingBottom.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_PaddingBottom.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            // z holds the bottom padding.
            CurrentStepItemData.PartsListPaddingInMili = new Vector4(CurrentStepItemData.PartsListPaddingInMili.x, CurrentStepItemData.PartsListPaddingInMili.y, 
                curValue, CurrentStepItemData.PartsListPaddingInMili.w);
        });

        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = CurrentStepItemData.PartsListPaddingInMili;
        });

        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () => {
            // The whole pre-edit padding is restored before the previewed vector is committed.
            Vector4 curValue = CurrentStepItemData.PartsListPaddingInMili;
            CurrentStepItemData.PartsListPaddingInMili = prevVector4;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, curValue, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Input_PaddingTop.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_PaddingTop.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            
            // w holds the top padding.
            CurrentStepItemData.PartsListPaddingInMili = new Vector4(CurrentStepItemData.PartsListPaddingInMili.x, CurrentStepItemData.PartsListPaddingInMili.y,
                CurrentStepItemData.PartsListPaddingInMili.z, curValue);
        });

        EventDelegate.Add(m_Input_PaddingTop.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevVector4 = CurrentStepItemData.PartsListPaddingInMili;
        });

        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () => {

            // The whole pre-edit padding is restored before the previewed vector is committed.
            Vector4 curValue = CurrentStepItemData.PartsListPaddingInMili;
            CurrentStepItemData.PartsListPaddingInMili = prevVector4;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, curValue, CurrentStepItemData.PartsListSpacingInMili, CurrentStepItemData.PaddingUnit, true
            );
        });

        m_PopUpRoot_Unit.onSelectMenuItem += (item) => {
            // The same unit setter as the font offset unit popup: both write PaddingUnit.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true
            );
        };

        // spacing

        EventDelegate.Add(m_Input_SpacingX.onChange, () => {
            // Spacing follows the padding pattern with a Vector2: x is set here and y in the next
            // input, both typed in PaddingUnit.
            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_SpacingX.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);
            CurrentStepItemData.PartsListSpacingInMili = new Vector2(curValue, 
                CurrentStepItemData.PartsListSpacingInMili.y);
        });

        EventDelegate.Add(m_Input_SpacingX.onSelected, () => {
            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            // Shares prevVector2 with the font offset inputs.
            prevVector2 = CurrentStepItemData.PartsListSpacingInMili;
        });

        EventDelegate.Add(m_Input_SpacingX.onDeselected, () => {

            // Commits the previewed spacing after putting back the vector saved on select.
            Vector2 curValue = CurrentStepItemData.PartsListSpacingInMili;
            CurrentStepItemData.PartsListSpacingInMili = prevVector2;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, curValue, CurrentStepItemData.PaddingUnit, true
            );
        });

        EventDelegate.Add(m_Input_SpacingY.onChange, () => {

            float curValue = 0f;

            try
            {
                curValue = float.Parse(m_Input_SpacingY.value);
            }
            catch { }

            curValue = Ins_StyleHelper.LengthUnit.ConvertUnits(curValue, CurrentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            // Only y is replaced; x is kept.
            CurrentStepItemData.PartsListSpacingInMili = new Vector2(CurrentStepItemData.PartsListSpacingInMili.x, curValue);
        });

        EventDelegate.Add(m_Input_SpacingY.onSelected, () => {

            prevUseGlobal = CurrentStepItemData.IsPartsListUseGlobalStyle;
            prevVector2 = CurrentStepItemData.PartsListSpacingInMili;
        });

        EventDelegate.Add(m_Input_SpacingY.onDeselected, () => {
            Vector2 curValue = CurrentStepItemData.PartsListSpacingInMili;
            // The pre-edit spacing is restored, and the previewed spacing is passed to the
            // wrapper.
            CurrentStepItemData.PartsListSpacingInMili = prevVector2;
            CurrentStepItemData.IsPartsListUseGlobalStyle = prevUseGlobal;

            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false,
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, curValue, CurrentStepItemData.PaddingUnit, true
            );
        });

        m_PopUpRoot_SpacingUnit.onSelectMenuItem += (item) => {
            // A third popup that writes PaddingUnit, so changing the spacing unit also changes how
            // padding and offsets are shown.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangePartsList(
                CurrentStepItemData, false, 
                CurrentStepItemData.IsPartsListUseBackground, CurrentStepItemData.PartsListBgColor,
                CurrentStepItemData.IsPartsListUseBorder, CurrentStepItemData.PartsListBorderColor, CurrentStepItemData.PartsListBorderThickness,
                CurrentStepItemData.PartsListBorderRadius, CurrentStepItemData.PartsListPartScale,
                CurrentStepItemData.PartsListFontFamily, CurrentStepItemData.PartsListFontStyle, CurrentStepItemData.PartsListFontSize,
                CurrentStepItemData.PartsListFontColor, CurrentStepItemData.PartsListFontOffsetInMili, CurrentStepItemData.PartsListPaddingInMili, CurrentStepItemData.PartsListSpacingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true
            );
        };
    }

    /// <summary>
    /// Copies every value of the current item into the widgets. It is the single refresh path,
    /// called on selection changes and by the item's and the global style's change events, and it
    /// returns when no item is held. Inputs the user is editing (isSelected) are skipped, so a
    /// refresh during typing does not overwrite the text being typed. Buttons, sprites, the slider
    /// and popup labels are always updated.
    /// </summary>
    void initComponent()
    {
        if (CurrentStepItemData == null)
            return;

        if (!CurrentStepItemData.IsPartsListUseGlobalStyle)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        // fill
        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentStepItemData.IsPartsListUseBackground;
        // The tile shows the stored color even while the background flag is off.
        m_Sprite_Colors_Fill_Tile.color = CurrentStepItemData.PartsListBgColor;

        // border
        m_Button_Colors_Border_CheckBox.IsChecked = CurrentStepItemData.IsPartsListUseBorder;

        // Shown with a "px" suffix, which the thickness input's onChange strips when parsing; a
        // thickness of 2 shows as "2px".
        if (!m_Input_Colors_Border.isSelected)
            m_Input_Colors_Border.Set(CurrentStepItemData.PartsListBorderThickness + "px", false);

        m_Sprite_Colors_Border_Tile.color = CurrentStepItemData.PartsListBorderColor;

        // Border radius
        if (!m_Input_Border_Radius.isSelected)
            m_Input_Border_Radius.Set("" + CurrentStepItemData.PartsListBorderRadius, false);

        // scale
        m_Slider_Scale.Set(CurrentStepItemData.PartsListPartScale / 2, false);

        // The scale is shown as a whole percent: 1.5 gives "150%" and 0.333 gives "33%". The
        // input's onChange reverses this by dividing by 100.
        if (!m_Input_Scale.isSelected)
            m_Input_Scale.Set("" + Mathf.RoundToInt(CurrentStepItemData.PartsListPartScale * 100) + "%", false);

        // font - typeface
        m_PopUpRoot_Typeface.valueLabel.text = CurrentStepItemData.PartsListFontFamily;

        // font - weight
        m_PopUpRoot_Weight.valueLabel.text = CurrentStepItemData.PartsListFontStyle.ToString();

        // font - size
        if (!m_Input_Size.isSelected)
            m_Input_Size.Set("" + CurrentStepItemData.PartsListFontSize, false);

        // font - color
        m_Sprite_Color.color = CurrentStepItemData.PartsListFontColor;

        // Offsets, padding and spacing are stored in millimeters and converted to PaddingUnit for
        // display. The onChange handlers run the same conversion in reverse.
        if (!m_Input_FontOffsetX.isSelected)
            m_Input_FontOffsetX.Set("" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListFontOffsetInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        if (!m_Input_FontOffsetY.isSelected)
            m_Input_FontOffsetY.Set(""
                + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListFontOffsetInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        // All three unit labels show PaddingUnit, since all three unit popups set that one value.
        m_PopUpRoot_FontOffsetUnit.valueLabel.text = CurrentStepItemData.PaddingUnit.ToString();

        // padding
        if (!m_Input_PaddingLeft.isSelected)
            m_Input_PaddingLeft.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        // The right padding comes from y, matching the onChange mapping.
        if (!m_Input_PaddingRight.isSelected)
            m_Input_PaddingRight.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        // The bottom padding comes from z.
        if (!m_Input_PaddingBottom.isSelected)
            m_Input_PaddingBottom.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        // The top padding comes from w.
        if (!m_Input_PaddingTop.isSelected)
            m_Input_PaddingTop.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        m_PopUpRoot_Unit.valueLabel.text = CurrentStepItemData.PaddingUnit.ToString();

        // spacing

        if (!m_Input_SpacingX.isSelected)
            m_Input_SpacingX.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);
        
        if (!m_Input_SpacingY.isSelected)
            m_Input_SpacingY.Set(
                "" + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentStepItemData.PartsListSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentStepItemData.PaddingUnit, 3), false);

        m_PopUpRoot_SpacingUnit.valueLabel.text = CurrentStepItemData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Follows the page view's selection. It acts only when the selected component is a part list
    /// and a step item is selected, and it does nothing if that item's CachedStepItemData is the
    /// one already held. Otherwise it moves the initComponent subscriptions from the old item to
    /// the new one, then refreshes and repositions the panel.
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {
        // A selection of any other component type leaves the panel on its last item, with that
        // item's subscriptions still in place.
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.PartList)
            return;

        // With no step item selected, the current item and its handlers are kept as they are,
        // so OnDestroy and a later switch still unsubscribe from that same object.
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        // Reselecting the same item returns early, so the panel is not refilled and the scroll
        // position is not reset.
        if (CurrentStepItemData == Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData)
            return;

        // The old item is unsubscribed before the field is overwritten; afterwards there is no
        // reference left to remove the handlers from.
        if (CurrentStepItemData != null)
        {
            CurrentStepItemData.onPartListDataChanged -= initComponent;
            CurrentStepItemData.onPartListStyleDataChanged -= initComponent;
        }

        // CachedStepItemData may be null. In that case no handlers are attached and initComponent
        // returns without touching the widgets, though Reposition still runs.
        CurrentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;

        if (CurrentStepItemData != null)
        {
            CurrentStepItemData.onPartListDataChanged += initComponent;
            CurrentStepItemData.onPartListStyleDataChanged += initComponent;
        }

        // Refreshes right away, since the new item's change events fire only on later changes.
        initComponent();

        Reposition();
    }
}
