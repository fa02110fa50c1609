/*
 * Drives a page-style panel. It mirrors the style fields of the page shown in
 * Ins_PageDesign_PageView into NGUI buttons, sprites, inputs and popups, and turns user edits into
 * style-change requests sent through BelleMexWrapper for every page in
 * Ins_PageDesign_PageCardList.Current.SelectedPageDataList. CurrentPageItemData caches the shown
 * page: HandleOnChangedCurrentPage swaps it and moves its change subscriptions, and initComponent
 * repaints the controls from it. Clicks and popup picks send a request at once. Text inputs and
 * color dialogs first write live into the cached page as a preview, then on deselect or close
 * restore the saved values and send the final value as one request.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every m_ field is public so it can be wired in the Unity inspector, and initEventHandler
/// dereferences each one it uses when it registers handlers.
/// </summary>
public class Ins_PageDesign_Properties_Page : MonoBehaviour
{
    //# Button
    public SBButton m_Button_Revert;
    public SBButton m_Button_UpdateGlobal;

    //# Background
    public SBButton m_Button_Colors_Fill_CheckBox;
    public SBButton m_Button_Colors_Fill_Tile;
    public UISprite m_Sprite_Colors_Fill_TileColor;
    public UITexture m_Texture_Colors_Fill_TileTexture;

    //# Border
    public SBButton m_Button_Colors_Border_CheckBox;
    public SBButton m_Button_Colors_Border_Tile;
    public UISprite m_Sprite_Colors_Border_Tile;
    /// <summary>
    /// Popup menus for border thickness and radius; the OriginalText of each menu item is parsed
    /// with int.Parse, so it must be a plain integer.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;
    /// <summary>
    /// Border thickness is displayed with a "px" suffix, which the onChange handler strips before
    /// parsing.
    /// </summary>
    public UIInput m_Input_Colors_Border;
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;
    /// <summary>
    /// Border radius is displayed and parsed as a bare integer with no suffix.
    /// </summary>
    public UIInput m_Input_Border_Radius;

    //# Line Separator
    public SBButton m_Button_LineSeparator_Columns;
    public SBButton m_Button_LineSeparator_Rows;
    public SBButton m_Button_LineSeparator_Tile;
    public UISprite m_Sprite_LineSeparator_Tile;
    public SBPopupListRoot m_PopUpRoot_LineSeparator;
    public UIInput m_Input_LineSeparator;
    /// <summary>
    /// The spacing inputs show values in PageSlotSpacingUnit, while the page stores spacing in
    /// millimeters.
    /// </summary>
    public UIInput m_Input_SlotSpacingX;
    public UIInput m_Input_SlotSpacingY;

    public SBPopupListRoot m_PopUpRoot_SlotSpacingUnit;

    /// <summary>
    /// These hold values saved when an edit starts (input selected or dialog opened) and are put
    /// back when it ends. prevIsUseGlobalStyle is shared by every editor, so it holds whatever the
    /// most recent start saved.
    /// </summary>
    bool prevIsUseBorder;
    bool prevIsUseGlobalStyle;

    int prevBorderThickness;
    int prevLineSeparatorThickness;
    /// <summary>
    /// Shared by the border thickness input and the border radius input; whichever input was
    /// selected last owns it.
    /// </summary>
    int prevIntValue;

    /// <summary>
    /// Holds the whole spacing pair, saved when either the X input or the Y input is selected, so a
    /// deselect restores both axes.
    /// </summary>
    Vector2 prevVector2;

    // cache
    Ins_PageItemData CurrentPageItemData { get; set; }

    /// <summary>
    /// HandleOnChangedCurrentPage runs first to load the current page and subscribe to its events.
    /// The controls are then wired, and initComponent repaints once more; it returns at once if no
    /// page was found.
    /// </summary>
    void Start()
    {
        HandleOnChangedCurrentPage();
        initEventHandler();
        initComponent();
    }

    /// <summary>
    /// Runs once from Start. OnDestroy removes the two static subscriptions made here and leaves
    /// the handlers on the panel's own widgets in place.
    /// </summary>
    void initEventHandler()
    {
        // This is a static event, so OnDestroy must remove the handler; otherwise the event would
        // keep calling into a destroyed component.
        Ins_PageDesign_PageView.onChangedCurrentPage += HandleOnChangedCurrentPage;
        EventDelegate.Add(Ins_StyleData.onChangedPageBackground, initComponent);

        //# Button
        EventDelegate.Add(m_Button_Revert.onClick, () =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBgColor", CurrentPageItemData.IsPageUseBgColor);
            args.Add("PageBgColor", CurrentPageItemData.PageBgColor);
            args.Add("PageBgImage", CurrentPageItemData.PageBgImage);
            args.Add("PageBgImageDisplayType", CurrentPageItemData.PageBgImageDisplayType);
            args.Add("PageBgImageScale", CurrentPageItemData.PageBgImageScale);
            args.Add("IsPageUseBorder", CurrentPageItemData.IsPageUseBorder);
            args.Add("PageBorderColor", CurrentPageItemData.PageBorderColor);
            args.Add("PageBorderThickness", CurrentPageItemData.PageBorderThickness);
            args.Add("PageBorderRadius", CurrentPageItemData.PageBorderRadius);
            args.Add("IsPageUseLineSeparator_Columns", CurrentPageItemData.IsPageUseLineSeparator_Columns);
            args.Add("IsPageUseLineSeparator_Rows", CurrentPageItemData.IsPageUseLineSeparator_Rows);
            args.Add("PageLineSeparatorThickness", CurrentPageItemData.PageLineSeparatorThickness);
            args.Add("PageLineSeparatorColor", CurrentPageItemData.PageLineSeparatorColor);
            args.Add("PageSlotSpacingInMili", CurrentPageItemData.PageSlotSpacingInMili);
            args.Add("PageSlotSpacingUnit", CurrentPageItemData.PageSlotSpacingUnit);
            // Revert and UpdateGlobal are the only actions that pass true for the global flag.
            // Every other edit here sends false, except the unit popup, which sends no flag.
            args.Add("IsUseGlobalStyle", true);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });

        EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
        {
            // Passes the global StyleData together with the shown page and each of its style
            // values; the trailing argument is true.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_Page_Colors(
                Ins_InsData.Current.StyleData,
                CurrentPageItemData,
                CurrentPageItemData.IsPageUseBgColor,
                CurrentPageItemData.PageBgColor,
                CurrentPageItemData.PageBgImage,
                CurrentPageItemData.PageBgImageDisplayType,
                CurrentPageItemData.PageBgImageScale,
                CurrentPageItemData.IsPageUseBorder,
                CurrentPageItemData.PageBorderColor,
                CurrentPageItemData.PageBorderThickness,
                CurrentPageItemData.PageBorderRadius,
                CurrentPageItemData.IsPageUseLineSeparator_Columns,
                CurrentPageItemData.IsPageUseLineSeparator_Rows,
                CurrentPageItemData.PageLineSeparatorThickness,
                CurrentPageItemData.PageLineSeparatorColor,
                CurrentPageItemData.PageSlotSpacingInMili,
                CurrentPageItemData.PageSlotSpacingUnit, true);
        });

        //# Background
        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            // The request holds the negation of the shown page's flag as a single value. Every
            // selected page is therefore set to the opposite of the shown page's state, rather
            // than each page being toggled on its own.
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBgColor", !CurrentPageItemData.IsPageUseBgColor);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });
        // OnClickPageBgColor handles the dialog round trip for the fill.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, OnClickPageBgColor);

        //# Border
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBorder", !CurrentPageItemData.IsPageUseBorder);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
        {
            // This local is captured by the onClose closure and is separate from the field of the
            // same name that the border input uses.
            bool prevIsUseBorder = CurrentPageItemData.IsPageUseBorder;
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;
            Color prevBorderColor = CurrentPageItemData.PageBorderColor;

            // The border is switched on before the dialog opens so the preview shows the picked
            // color even if the border was off.
            CurrentPageItemData.IsPageUseBorder = true;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), CurrentPageItemData.PageBorderColor);
            // Each pick is written straight into the cached page as a live preview; no request is
            // sent until the dialog closes.
            dialog.onColorChange = (newColor) =>
            {
                CurrentPageItemData.PageBorderColor = newColor;
            };

            // Reads the final color, then puts back the color, border flag and global flag saved
            // on open, so the only lasting change is the request below. A request is sent on every
            // close, even when nothing changed.
            dialog.onClose = () =>
            {
                Color newPageBorderColor = CurrentPageItemData.PageBorderColor;

                CurrentPageItemData.PageBorderColor = prevBorderColor;
                CurrentPageItemData.IsPageUseBorder = prevIsUseBorder;
                CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("IsPageUseBorder", true);
                args.Add("PageBorderColor", newPageBorderColor);
                args.Add("IsUseGlobalStyle", false);

                BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args, true);
            };
        });
        // A picked thickness also forces the border on for every selected page.
        m_PopUpRoot_Colors_Border.onSelectMenuItem += (SBMenuItem item) =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBorder", true);
            args.Add("PageBorderThickness", int.Parse(item.OriginalText));
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        };

        // For example, "3px" becomes "3" and is stored as 3. Text that does not parse, such as an
        // empty field, is swallowed and the last parsed thickness stays. The border is forced on
        // so the preview shows it.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
        {
            try
            {
                CurrentPageItemData.PageBorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", ""));
            }
            catch
            {

            }
            CurrentPageItemData.IsPageUseBorder = true;
        });
        // Saves the thickness, border flag and global flag; onDeselected restores all three.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
        {
            prevIntValue = CurrentPageItemData.PageBorderThickness;

            prevIsUseBorder = CurrentPageItemData.IsPageUseBorder;
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;
        });
        // The typed value is read before the restore overwrites it. The request always turns the
        // border on, even when the thickness was not changed.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
        {
            int newPageBorderThickness = CurrentPageItemData.PageBorderThickness;

            CurrentPageItemData.PageBorderThickness = prevIntValue;
            CurrentPageItemData.IsPageUseBorder = prevIsUseBorder;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBorder", true);
            args.Add("PageBorderThickness", newPageBorderThickness);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });

        // Unlike the thickness popup, the radius popup leaves IsPageUseBorder untouched.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += (SBMenuItem item) =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageBorderRadius", int.Parse(item.OriginalText));
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        };
        // No suffix is stripped here. For example, "12" gives 12, while "12px", "12.5" or an empty
        // field makes int.Parse throw, and the radius falls back to 0 for the preview.
        EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
        {
            try
            {
                CurrentPageItemData.PageBorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                CurrentPageItemData.PageBorderRadius = 0;
            }
        });
        // Saves the global flag and the radius in the shared prevIntValue for onDeselected to
        // restore.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, () =>
        {
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

            prevIntValue = CurrentPageItemData.PageBorderRadius;
        });
        // Same flow as the border input: read the preview value, restore the saved values, then
        // send the new radius as one request.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
        {
            int borderRadius = CurrentPageItemData.PageBorderRadius;

            CurrentPageItemData.PageBorderRadius = prevIntValue;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageBorderRadius", borderRadius);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });

        //# Line Separator
        EventDelegate.Add(m_Button_LineSeparator_Columns.onClick, () =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            // As with the fill check box, a single negated value from the shown page is applied to
            // every selected page.
            args.Add("IsPageUseLineSeparator_Columns", !CurrentPageItemData.IsPageUseLineSeparator_Columns);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });
        EventDelegate.Add(m_Button_LineSeparator_Rows.onClick, () =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseLineSeparator_Rows", !CurrentPageItemData.IsPageUseLineSeparator_Rows);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });
        EventDelegate.Add(m_Button_LineSeparator_Tile.onClick, () =>
        {
            // Same save, preview and restore flow as the border tile, except that no separator
            // flag is forced on while the dialog is open.
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

            Color prevColor = CurrentPageItemData.PageLineSeparatorColor;

            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(m_Button_LineSeparator_Tile.GetComponent<UIWidget>(), CurrentPageItemData.PageLineSeparatorColor);
            dialog.onColorChange = (newColor) =>
            {
                CurrentPageItemData.PageLineSeparatorColor = newColor;
            };
            dialog.onClose = () =>
            {
                Color newColor = CurrentPageItemData.PageLineSeparatorColor;

                CurrentPageItemData.PageLineSeparatorColor = prevColor;
                CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

                Dictionary<string, object> args = new Dictionary<string, object>();
                args.Add("PageLineSeparatorColor", newColor);
                args.Add("IsUseGlobalStyle", false);

                BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
            };
        });
        // The menu text must parse as an int, as with the border popups.
        m_PopUpRoot_LineSeparator.onSelectMenuItem += (SBMenuItem item) =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageLineSeparatorThickness", int.Parse(item.OriginalText));
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        };
        // Parsing matches the border thickness input, "px" stripped and failures ignored, but
        // nothing else is forced on.
        EventDelegate.Add(m_Input_LineSeparator.onChange, () =>
        {
            try
            {
                CurrentPageItemData.PageLineSeparatorThickness = int.Parse(m_Input_LineSeparator.value.Replace("px", ""));
            }
            catch
            {

            }
        });
        EventDelegate.Add(m_Input_LineSeparator.onSelected, () =>
        {
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

            prevLineSeparatorThickness = CurrentPageItemData.PageLineSeparatorThickness;
        });
        // Reads the preview thickness, restores the saved thickness and global flag, then sends
        // the thickness as one request.
        EventDelegate.Add(m_Input_LineSeparator.onDeselected, () =>
        {
            int lineSeparatorThickness = CurrentPageItemData.PageLineSeparatorThickness;

            CurrentPageItemData.PageLineSeparatorThickness = prevLineSeparatorThickness;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageLineSeparatorThickness", lineSeparatorThickness);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });
        EventDelegate.Add(m_Input_SlotSpacingX.onChange, () =>
        {
            // If float.Parse fails, for example on "abc" or an empty field, the value stays 0 and
            // the X spacing is set from zero.
            float value = 0;
            try
            {
                value = float.Parse(m_Input_SlotSpacingX.value);
            }
            catch { }
            // Converts from the displayed unit to millimeters for storage; initComponent and
            // OnChangeUnit convert the other way for display.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentPageItemData.PageSlotSpacingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            // Only X is replaced; Y is carried over from the stored pair.
            CurrentPageItemData.PageSlotSpacingInMili = new Vector2(value, CurrentPageItemData.PageSlotSpacingInMili.y);
        });
        EventDelegate.Add(m_Input_SlotSpacingX.onSelected, () =>
        {
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

            prevVector2 = CurrentPageItemData.PageSlotSpacingInMili;
        });
        // Restores the whole saved pair, then sends the new pair, whose Y is the value stored
        // before this edit.
        EventDelegate.Add(m_Input_SlotSpacingX.onDeselected, () =>
        {
            Vector2 newSlotSpacingInMili = CurrentPageItemData.PageSlotSpacingInMili;

            CurrentPageItemData.PageSlotSpacingInMili = prevVector2;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageSlotSpacingInMili", newSlotSpacingInMili);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });

        EventDelegate.Add(m_Input_SlotSpacingY.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_SlotSpacingY.value);
            }
            catch { }
            // Mirrors the X handler: a failed parse gives 0, the value is converted to
            // millimeters, and X is kept.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, CurrentPageItemData.PageSlotSpacingUnit, Ins_StyleHelper.LengthUnitT.Millimeters);

            CurrentPageItemData.PageSlotSpacingInMili = new Vector2(CurrentPageItemData.PageSlotSpacingInMili.x, value);
        });

        EventDelegate.Add(m_Input_SlotSpacingY.onSelected, () =>
        {
            prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

            prevVector2 = CurrentPageItemData.PageSlotSpacingInMili;
        });

        EventDelegate.Add(m_Input_SlotSpacingY.onDeselected, () =>
        {
            // Restores the whole saved pair and sends the new pair, whose X is the value stored
            // before this edit.
            Vector2 newSlotSpacingInMili = CurrentPageItemData.PageSlotSpacingInMili;

            CurrentPageItemData.PageSlotSpacingInMili = prevVector2;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("PageSlotSpacingInMili", newSlotSpacingInMili);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        });

        m_PopUpRoot_SlotSpacingUnit.onSelectMenuItem += (SBMenuItem item) =>
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            // Enum.Parse throws unless OriginalText exactly names a LengthUnitT member. Only the
            // unit changes; the spacing stored in millimeters is left as it is.
            args.Add("PageSlotSpacingUnit", (Ins_StyleHelper.LengthUnitT)System.Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText));

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);

            // Runs after the wrapper call and reads the unit back from CurrentPageItemData. The
            // inputs show the new unit only if that call has already updated the cached page.
            OnChangeUnit();
        };
    }


    /// <summary>
    /// Refreshes the spacing inputs and the unit label after a unit change, using the same
    /// millimeters-to-display conversion as initComponent.
    /// </summary>
    void OnChangeUnit()
    {
        var unit = CurrentPageItemData.PageSlotSpacingUnit;
        float x = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentPageItemData.PageSlotSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);
        float y = Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentPageItemData.PageSlotSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, unit, 3);

        // NGUI's UIInput.Set with notify set to false does not raise onChange. Otherwise the
        // handlers would parse the text back and rewrite PageSlotSpacingInMili.
        m_Input_SlotSpacingX.Set(x.ToString(), false);
        m_Input_SlotSpacingY.Set(y.ToString(), false);

        m_PopUpRoot_SlotSpacingUnit.valueLabel.text = unit.ToString();
    }

    /// <summary>
    /// Undoes initEventHandler's static subscriptions and the per-page subscriptions made in
    /// HandleOnChangedCurrentPage.
    /// </summary>
    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, initComponent);
        Ins_PageDesign_PageView.onChangedCurrentPage -= HandleOnChangedCurrentPage;

        // The page can be null if no page was ever current, in which case there is nothing to
        // unsubscribe.
        if (CurrentPageItemData != null)
        {
            CurrentPageItemData.onBgChanged -= initComponent;
            CurrentPageItemData.onSlotSizeChanged -= initComponent;
        }
    }

    /// <summary>
    /// Repaints every control from CurrentPageItemData. It is called on page change, on a global
    /// background change, and on the page's onBgChanged and onSlotSizeChanged events.
    /// </summary>
    void initComponent()
    {
        if (CurrentPageItemData == null)
        {
            return;
        }

        // Revert and UpdateGlobal only make sense once the page has its own style, so both follow
        // the negated global flag.
        if (!CurrentPageItemData.IsUseGlobalStyle)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }

        m_Button_Colors_Fill_CheckBox.IsChecked = CurrentPageItemData.IsPageUseBgColor;
        m_Sprite_Colors_Fill_TileColor.color = CurrentPageItemData.PageBgColor;

        m_Button_Colors_Border_CheckBox.IsChecked = CurrentPageItemData.IsPageUseBorder;
        m_Sprite_Colors_Border_Tile.color = CurrentPageItemData.PageBorderColor;
        // Inputs that are being edited are skipped, so a repaint triggered by a live preview does
        // not overwrite what the user is typing.
        if (!m_Input_Colors_Border.isSelected)
        {
            // Shown with a "px" suffix, which onChange ignores.
            m_Input_Colors_Border.Set(string.Empty + CurrentPageItemData.PageBorderThickness + "px", false);
        }
        if (!m_Input_Border_Radius.isSelected)
        {
            // Written without a suffix, matching the radius onChange handler, which parses a bare
            // integer.
            m_Input_Border_Radius.Set(string.Empty + CurrentPageItemData.PageBorderRadius, false);
        }

        m_Button_LineSeparator_Columns.IsChecked = CurrentPageItemData.IsPageUseLineSeparator_Columns;
        m_Button_LineSeparator_Rows.IsChecked = CurrentPageItemData.IsPageUseLineSeparator_Rows;
        m_Sprite_LineSeparator_Tile.color = CurrentPageItemData.PageLineSeparatorColor;
        if (!m_Input_LineSeparator.isSelected)
        {
            m_Input_LineSeparator.Set(string.Empty + CurrentPageItemData.PageLineSeparatorThickness + "px", false);
        }
        if (!m_Input_SlotSpacingX.isSelected)
        {
            // Converts the stored millimeters back to the page's chosen unit, with the same extra
            // argument of 3 that OnChangeUnit uses.
            m_Input_SlotSpacingX.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentPageItemData.PageSlotSpacingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentPageItemData.PageSlotSpacingUnit, 3), false);
        }
        if (!m_Input_SlotSpacingY.isSelected)
        {
            m_Input_SlotSpacingY.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(CurrentPageItemData.PageSlotSpacingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, CurrentPageItemData.PageSlotSpacingUnit, 3), false);
        }
        m_PopUpRoot_SlotSpacingUnit.valueLabel.text = CurrentPageItemData.PageSlotSpacingUnit.ToString();
    }

    /// <summary>
    /// Opens the fill dialog, previews each change live on the cached page, and on close restores
    /// the saved values before sending one request for all selected pages.
    /// </summary>
    void OnClickPageBgColor()
    {
        // Saves the global flag and the four background values so that onClosed can put the page
        // back exactly as it was.
        prevIsUseGlobalStyle = CurrentPageItemData.IsUseGlobalStyle;

        bool prevIsUseBackground = CurrentPageItemData.IsPageUseBgColor;
        Color prevColor = CurrentPageItemData.PageBgColor;
        string prevImage = CurrentPageItemData.PageBgImage;
        Ins_ImageDisplayT prevDisplayType = CurrentPageItemData.PageBgImageDisplayType;
        float prevImageScale = CurrentPageItemData.PageBgImageScale;

        // The fill is forced on so the preview is visible even if the page had no background.
        CurrentPageItemData.IsPageUseBgColor = true;

        // The dialog is seeded with the saved color and image; the display type and scale are set
        // on its fields just after.
        Ins_ColorPickerWithImageDialog dialog = Ins_ColorPickerWithImageDialog.Instantiate(m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), prevColor, prevImage);
        dialog.m_imageDisplayType = CurrentPageItemData.PageBgImageDisplayType;
        dialog.m_imageScale = CurrentPageItemData.PageBgImageScale;

        // Each callback forces the fill on again and writes one value into the cached page as a
        // preview.
        dialog.onColorChange = (newColor) =>
        {
            CurrentPageItemData.IsPageUseBgColor = true;
            CurrentPageItemData.PageBgColor = newColor;
        };
        dialog.onImageChange = (fileName) =>
        {
            CurrentPageItemData.IsPageUseBgColor = true;
            CurrentPageItemData.PageBgImage = fileName;
        };
        dialog.onImageDisplayTypeChange = (type) =>
        {
            CurrentPageItemData.IsPageUseBgColor = true;
            CurrentPageItemData.PageBgImageDisplayType = type;
        };
        dialog.onImageScaleChange = (scale) =>
        {
            CurrentPageItemData.IsPageUseBgColor = true;
            CurrentPageItemData.PageBgImageScale = scale;
        };

        // Reads all four results before the restore overwrites them. The request always turns the
        // fill on and is sent on every close, even when nothing changed.
        dialog.onClosed = () =>
        {
            Color resColor = CurrentPageItemData.PageBgColor;
            string resImage = CurrentPageItemData.PageBgImage;
            Ins_ImageDisplayT resType = CurrentPageItemData.PageBgImageDisplayType;
            float resScale = CurrentPageItemData.PageBgImageScale;

            CurrentPageItemData.PageBgColor = prevColor;
            CurrentPageItemData.PageBgImage = prevImage;
            CurrentPageItemData.PageBgImageDisplayType = prevDisplayType;
            CurrentPageItemData.PageBgImageScale = prevImageScale;
            CurrentPageItemData.IsPageUseBgColor = prevIsUseBackground;
            CurrentPageItemData.IsUseGlobalStyle = prevIsUseGlobalStyle;

            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("IsPageUseBgColor", true);
            args.Add("PageBgColor", resColor);
            args.Add("PageBgImage", resImage);
            args.Add("PageBgImageDisplayType", resType);
            args.Add("PageBgImageScale", resScale);
            args.Add("IsUseGlobalStyle", false);

            BelleMexWrapper.Instance.Ins_PageDesign_PageItems_ChangeStyle(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, args);
        };
    }


    /// <summary>
    /// Swaps the cached page when the view's current page changes and moves the background and
    /// slot-size subscriptions to the new page.
    /// </summary>
    void HandleOnChangedCurrentPage()
    {
        // With no view or no page meta there is nothing to show, and the previous page stays
        // cached.
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.CurrentPageMeta == null)
        {
            return;
        }

        // If the page is unchanged the method returns early, so the same handlers are never
        // subscribed twice.
        if (CurrentPageItemData == Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData)
        {
            return;
        }

        // The old page is unsubscribed first so its later changes no longer repaint this panel.
        if (CurrentPageItemData != null)
        {
            CurrentPageItemData.onBgChanged -= initComponent;
            CurrentPageItemData.onSlotSizeChanged -= initComponent;
        }

        // PageData may be null; no subscription is made then, and initComponent returns at once.
        CurrentPageItemData = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData;

        if (CurrentPageItemData != null)
        {
            CurrentPageItemData.onBgChanged += initComponent;
            CurrentPageItemData.onSlotSizeChanged += initComponent;
        }

        initComponent();
    }
}
