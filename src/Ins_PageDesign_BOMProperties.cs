/*
 * Keeps the controls of a parts-list property panel in step with the Ins_BOMItemData that
 * Ins_PageDesign_PageView reports as selected, and turns control events into edits of that item.
 * HandleOnChangedSelectingComponent switches ItemData and subscribes initComponent to the item's
 * onDataChanged and onStyleChanged events, so any data or style change rewrites the controls.
 * Every text input runs a three-step cycle. onSelected saves the current value in a shared prev
 * field, onChange writes the parsed value onto ItemData and the copies from BOMManager, and
 * onDeselected puts the saved value back before committing. Color pickers use the same save,
 * preview, restore order, while popups, check boxes, the tab control and the scale slider commit
 * straight away.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

/// <summary>
/// Property panel for one parts-list block. Edits preview live on the item and its linked copies,
/// and are committed through BelleMexWrapper in one full-argument call per change, with every field
/// except the edited one taken unchanged from ItemData.
/// </summary>
public class Ins_PageDesign_BOMProperties : MonoBehaviour
{
    /// <summary>
    /// Tab index 0 stands for IsShownAsRow true. initComponent selects tab 0 for a row layout and
    /// tab 1 otherwise, and onActived commits index == 0.
    /// </summary>
    public SBTabControl m_TabControl_Layout;

    /// <summary>
    /// Its item texts are matched against four fixed strings in initEventHandler to choose an
    /// OrderT value. An entry whose text matches none of them commits Color_Size_Ascending.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_LayoutOrder;

    /// <summary>
    /// Clicking commits the negation of IsUseBackground. initComponent sets IsChecked from the
    /// stored flag.
    /// </summary>
    public SBButton m_Button_Colors_Fill_CheckBox;

    /// <summary>
    /// Opens the color picker for BackgroundColor. The sprite below shows the stored color.
    /// </summary>
    public SBButton m_Button_Colors_Fill_Tile;

    public UISprite m_Sprite_Colors_Fill_Tile;

    /// <summary>
    /// Border counterpart of the fill check box: a click commits !IsUseBorder.
    /// </summary>
    public SBButton m_Button_Colors_Border_CheckBox;

    /// <summary>
    /// Opens the color picker for BorderColor. Picking a color also switches the border on.
    /// </summary>
    public SBButton m_Button_Colors_Border_Tile;

    public UISprite m_Sprite_Colors_Border_Tile;

    /// <summary>
    /// Each menu item's OriginalText goes to int.Parse as the border thickness, and choosing one
    /// also commits IsUseBorder as true.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border;

    /// <summary>
    /// Shows the thickness with a "px" suffix, for example "3px". onChange strips the suffix before
    /// parsing.
    /// </summary>
    public UIInput m_Input_Colors_Border;

    /// <summary>
    /// Menu texts are parsed with int.Parse into BorderRadius. Unlike the thickness popup, this
    /// leaves IsUseBorder as stored.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Colors_Border_Radius;

    /// <summary>
    /// Holds the radius as a bare number with no suffix. Text that does not parse previews as 0.
    /// </summary>
    public UIInput m_Input_Border_Radius;

    /// <summary>
    /// The slider position is half of ItemScale: initComponent writes ItemScale / 2 and onChange
    /// stores value * 2. A scale of 1.5 therefore sits at 0.75, and the full slider gives 2.
    /// </summary>
    public UISlider m_Slider_Scale;

    /// <summary>
    /// Shows the scale as a whole percentage, so 1.5 appears as "150%". onChange strips "%" and
    /// divides by 100.
    /// </summary>
    public UIInput m_Input_Scale;

    /// <summary>
    /// Menu items carry an IdStyleT member name in mValue. The label shows that member's
    /// DescriptionAttribute text, set by initComponent.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_IdStyle;

    /// <summary>
    /// The chosen item's OriginalText is committed unchanged as FontFamilty, and initComponent
    /// shows FontFamilty back in the label.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Typeface;

    /// <summary>
    /// Item texts must be UnityEngine.FontStyle member names such as "Bold". They go through
    /// Enum.Parse, and the label shows FontStyle.ToString().
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Weight;

    /// <summary>
    /// Preset font sizes; each item's OriginalText is parsed with int.Parse.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Size;

    /// <summary>
    /// Free font size entry; onChange parses the text with int.Parse.
    /// </summary>
    public UIInput m_Input_Size;

    /// <summary>
    /// Opens the color picker for FontColor. m_Sprite_Color shows the stored color.
    /// </summary>
    public SBButton m_Button_Color;

    public UISprite m_Sprite_Color;

    /// <summary>
    /// Left padding, kept in PaddingInMili.x in millimetres and shown in PaddingUnit.
    /// </summary>
    public UIInput m_Input_PaddingLeft;

    /// <summary>
    /// Right padding, kept in PaddingInMili.y.
    /// </summary>
    public UIInput m_Input_PaddingRight;

    /// <summary>
    /// Bottom padding, kept in PaddingInMili.z.
    /// </summary>
    public UIInput m_Input_PaddingBottom;

    /// <summary>
    /// Top padding, kept in PaddingInMili.w.
    /// </summary>
    public UIInput m_Input_PaddingTop;

    /// <summary>
    /// Selecting a unit commits a new PaddingUnit and then rewrites every length field in that unit
    /// through OnChangeUnit. The stored millimetre values are passed on unchanged.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_PaddingUnit;

    /// <summary>
    /// Horizontal interval, stored in MarginInMili.x and converted through PaddingUnit, the same
    /// unit the padding fields use.
    /// </summary>
    public UIInput m_Input_IntervalX;

    /// <summary>
    /// Vertical interval, stored in MarginInMili.y and also converted through PaddingUnit.
    /// </summary>
    public UIInput m_Input_IntervalY;

    /// <summary>
    /// Its selection is passed in the PaddingUnit slot of the commit, so both unit popups set one
    /// shared unit. initComponent shows PaddingUnit in both labels.
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_MarginUnit;

    // local
    private Ins_BOMItemData ItemData { get; set; }


    /// <summary>
    /// Values saved by onSelected and put back by onDeselected. prevBoolValue is shared by the two
    /// color tiles, prevIntValue by thickness, radius and font size, and prevFloatValue by scale. A
    /// field's deselect must follow its own select with no other select using the same field in
    /// between.
    /// </summary>
    bool prevBoolValue;
    int prevIntValue;
    float prevFloatValue;
    /// <summary>
    /// Shared by the four padding fields and the two interval fields. For intervals it holds
    /// MarginInMili cast to Vector4, whose z and w are then 0 and are dropped again when it is
    /// written back to the Vector2.
    /// </summary>
    Vector4 prevVector;

    /// <summary>
    /// Picks up a BOM item that may already be selected before the handlers are wired.
    /// initComponent then refreshes the controls, and it returns at once while ItemData is still
    /// null.
    /// </summary>
    void Start()
    {
        HandleOnChangedSelectingComponent();
        initEventHandler();
        initComponent();
    }

    /// <summary>
    /// Removes the handler from the static page-view event, which would otherwise keep calling into
    /// this destroyed component. It also detaches initComponent from the current item's events.
    /// </summary>
    void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

        if (ItemData != null)
        {
            ItemData.onDataChanged -= this.initComponent;
            ItemData.onStyleChanged -= this.initComponent;
        }
    }

    #region Function

    /// <summary>
    /// Wires every control once, from Start. The handlers read ItemData when they run, not when
    /// they are added, so they follow later selection changes without being added again. Every
    /// handler except the slider's assumes ItemData is set.
    /// </summary>
    void initEventHandler()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

        // Commits the layout direction: tab 0 means a row layout and any other tab a non-row one.
        // The remaining arguments are copied from ItemData.
        m_TabControl_Layout.onActived += (index) =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                index == 0,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);

        };



        // Layout

        m_PopUpRoot_LayoutOrder.onSelectMenuItem += delegate(SBMenuItem item)
        {
            // Default used when the item text matches none of the four cases below.
            Ins_BOMItemData.OrderT order = Ins_BOMItemData.OrderT.Color_Size_Ascending;
            // Matches on OriginalText, the menu text. These strings must equal the popup entries
            // exactly, including commas, spaces and case.
            switch (item.OriginalText)
            {
                case "Color, Size Ascending":
                    order = Ins_BOMItemData.OrderT.Color_Size_Ascending;
                    break;
                case "Color, Size Descending":
                    order = Ins_BOMItemData.OrderT.Color_Size_Descending;
                    break;
                case "Part, Size Ascending":
                    order = Ins_BOMItemData.OrderT.Part_Size_Ascending;
                    break;
                case "Part, Size Descending":
                    order = Ins_BOMItemData.OrderT.Part_Size_Descending;
                    break;
            }

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                order,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Line Colors

        EventDelegate.Add(m_Button_Colors_Fill_CheckBox.onClick, () =>
        {
            // Commits the opposite of the stored background flag. The check box is refreshed by
            // initComponent, which runs on the item's onDataChanged and onStyleChanged.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                !ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Opens a color picker for the background and previews each picked color, committing only
        // when the picker closes.
        EventDelegate.Add(m_Button_Colors_Fill_Tile.onClick, () =>
        {
            // Saves the flag and color so onClose can put ItemData back to its state before the
            // picker opened, ahead of the commit.
            this.prevBoolValue = ItemData.IsUseBackground;
            Color prevColorValue = ItemData.BackgroundColor;

            // Turns the fill on while picking, so the preview shows even when the background was
            // off.
            ItemData.IsUseBackground = true;

            // The picker is anchored to the tile's UIWidget and starts from the current
            // BackgroundColor.
            Ins_ColorPickerDialog colorStudio = Ins_ColorPickerDialog.Instantiate(
                this.m_Button_Colors_Fill_Tile.GetComponent<UIWidget>(), ItemData.BackgroundColor, true);
            // Live preview writes the color and the fill flag to ItemData and to every copy
            // returned for ItemData.ID, without going through the wrapper.
            colorStudio.onColorChange = (newColor) =>
            {
                ItemData.BackgroundColor = newColor;
                ItemData.IsUseBackground = true;

                var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
                foreach (var copyBom in copyBomArray)
                {
                    copyBom.IsUseBackground = ItemData.IsUseBackground;
                    copyBom.BackgroundColor = ItemData.BackgroundColor;
                }
            };

            // On close, the previewed color is read back and ItemData is reset to the saved
            // values. The commit then passes the fill as on with the new color, so ItemData holds
            // the old state while the wrapper is called.
            colorStudio.onClose = () =>
            {
                var newColor = ItemData.BackgroundColor;

                ItemData.BackgroundColor = prevColorValue;
                ItemData.IsUseBackground = prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                    ItemData,
                    ItemData.IsShownAsRow,
                    ItemData.OrderType,
                    true,
                    newColor,
                    ItemData.IsUseBorder,
                    ItemData.BorderColor,
                    ItemData.BorderThickness,
                    ItemData.BorderRadius,
                    ItemData.ItemScale,
                    ItemData.IdStyle,
                    ItemData.FontFamilty,
                    ItemData.FontStyle,
                    ItemData.FontSize,
                    ItemData.FontColor,
                    ItemData.PaddingInMili,
                    ItemData.PaddingUnit,
                    ItemData.MarginInMili,
                    true);
            };
        });


        // Border counterpart of the fill toggle: it commits !IsUseBorder and keeps every other
        // field.
        EventDelegate.Add(m_Button_Colors_Border_CheckBox.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,

                !ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Border version of the fill tile. It follows the same save, preview, restore and commit
        // order, with IsUseBorder and BorderColor in place of the background pair.
        EventDelegate.Add(m_Button_Colors_Border_Tile.onClick, () =>
        {
            this.prevBoolValue = ItemData.IsUseBorder;
            // Saved border color, restored in onClose before the commit.
            Color pevColorValue = ItemData.BorderColor;

            ItemData.IsUseBorder = true;

            Ins_ColorPickerDialog colorStudio = Ins_ColorPickerDialog.Instantiate(
                this.m_Button_Colors_Border_Tile.GetComponent<UIWidget>(), ItemData.BorderColor,true);
            // Previews on ItemData and its copies, forcing the border on so the color is visible.
            colorStudio.onColorChange = (newColor) =>
            {
                ItemData.BorderColor = newColor;
                ItemData.IsUseBorder = true;

                var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
                foreach (var copyBom in copyBomArray)
                {
                    copyBom.IsUseBorder = ItemData.IsUseBorder;
                    copyBom.BorderColor = ItemData.BorderColor;
                }
            };

            colorStudio.onClose = () =>
            {
                var newColor = ItemData.BorderColor;

                // Restoring both saved values first means the wrapper receives ItemData in its
                // earlier state, and the new color only as an argument.
                ItemData.BorderColor = pevColorValue;
                ItemData.IsUseBorder = prevBoolValue;

                BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                true,
                newColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
            };
        });

        // Choosing a preset thickness commits it at once and switches the border on. int.Parse
        // gets the raw menu text, so entries must be plain integers such as "2", with no "px".
        m_PopUpRoot_Colors_Border.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                true,
                ItemData.BorderColor,
                int.Parse(item.OriginalText),
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Preview only: text such as "4px" becomes 4 once "px" is removed. Anything int.Parse
        // rejects, including an empty field or "2.5", previews as 0.
        EventDelegate.Add(m_Input_Colors_Border.onChange, () =>
        {
            try
            {
                ItemData.BorderThickness = int.Parse(m_Input_Colors_Border.value.Replace("px", string.Empty));
            }
            catch
            {
                ItemData.BorderThickness = 0;
            }

            // Typing a thickness also turns the border on, on ItemData and on each copy, matching
            // the true that onDeselected commits.
            ItemData.IsUseBorder = true;
            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.BorderThickness = ItemData.BorderThickness;
                copyBom.IsUseBorder = ItemData.IsUseBorder;
            }
        });

        // Saves the thickness before typing begins, so onDeselected can restore it.
        EventDelegate.Add(m_Input_Colors_Border.onSelected, () =>
        {
            prevIntValue = ItemData.BorderThickness;
        });

        // Takes the previewed thickness, restores the saved one on ItemData, then commits the
        // previewed one with the border on. For example, with 1 saved on select and "5px" typed,
        // ItemData reads 1 during the call and 5 is passed as the argument.
        EventDelegate.Add(m_Input_Colors_Border.onDeselected, () =>
        {
            int newValue = ItemData.BorderThickness;

            ItemData.BorderThickness = prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                true,
                ItemData.BorderColor,
                newValue,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Commits a preset radius at once. Menu texts must be plain integers for int.Parse.
        m_PopUpRoot_Colors_Border_Radius.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                int.Parse(item.OriginalText),
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Preview only: the text is parsed without stripping any suffix, so "8" gives 8 while
        // "8px" or an empty field previews as 0. The value is copied to every copy of the item.
        EventDelegate.Add(m_Input_Border_Radius.onChange, () =>
        {
            try
            {
                ItemData.BorderRadius = int.Parse(m_Input_Border_Radius.value);
            }
            catch
            {
                ItemData.BorderRadius = 0;
            }


            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.BorderRadius = ItemData.BorderRadius; ;
            }
        });

        // Saves the radius for the restore in onDeselected.
        EventDelegate.Add(m_Input_Border_Radius.onSelected, () =>
        {
            prevIntValue = ItemData.BorderRadius;
        });

        // Same restore-then-commit order as the thickness field. It commits the previewed radius
        // and leaves IsUseBorder as stored.
        EventDelegate.Add(m_Input_Border_Radius.onDeselected, () =>
        {
            int value = ItemData.BorderRadius;
            ItemData.BorderRadius = prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                 ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                value,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Styles

        EventDelegate.Add(m_Slider_Scale.onChange, () =>
        {
            // Guards against changes that arrive before any BOM item is selected.
            if (null == ItemData)
            {
                return;
            }

            // Skips when the slider already matches the stored scale, such as 0.75 against an
            // ItemScale of 1.5. A position just written by initComponent therefore does not commit
            // again.
            if (m_Slider_Scale.value * 2 == ItemData.ItemScale)
            {
                return;
            }

            // Previews the new scale only on copies whose Index is greater than ItemData.Index.
            // With ItemData.Index 2, copies at 0, 1 and 2 stay unchanged, and 3 and above get the
            // new scale.
            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                if (copyBom.Index <= ItemData.Index)
                {
                    continue;
                }
                copyBom.ItemScale = m_Slider_Scale.value * 2;
            }

            // Unlike the text inputs, the slider commits on every change, passing value * 2 as
            // ItemScale.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                m_Slider_Scale.value * 2,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Preview for the scale text: "150%" becomes 150 / 100 = 1.5.
        EventDelegate.Add(m_Input_Scale.onChange, () =>
        {
            // Ignores changes while the field is not focused. Text written by initComponent, which
            // writes only while unfocused, therefore does not count as an edit.
            if (!m_Input_Scale.isSelected)
            {
                return;
            }
            try
            {
                // When float.Parse fails, ItemScale keeps its previous value, and the copy loop
                // below still runs with it.
                ItemData.ItemScale = float.Parse(m_Input_Scale.value.Replace("%", string.Empty)) / 100.0f;
            }
            catch
            {

            }

            // Same Index filter as the slider: only copies with a higher Index than ItemData
            // receive the preview.
            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                if (copyBom.Index <= ItemData.Index)
                {
                    continue;
                }
                copyBom.ItemScale = ItemData.ItemScale;
            }
        });


        // Saves the scale for the restore in onDeselected.
        EventDelegate.Add(m_Input_Scale.onSelected, () =>
        {
            prevFloatValue = ItemData.ItemScale;
        });

        // Restores the saved scale on ItemData, then commits the previewed one. If nothing
        // parsable was typed, the committed value equals the saved one.
        EventDelegate.Add(m_Input_Scale.onDeselected, () =>
        {
            float value = ItemData.ItemScale;
            ItemData.ItemScale = prevFloatValue;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                 ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                value,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Converts the item's mValue, an IdStyleT member name, with Enum.Parse and commits it. A
        // name that is not a member makes Enum.Parse throw before any commit.
        m_PopUpRoot_IdStyle.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                (Ins_BOMItemData.IdStyleT)Enum.Parse(typeof(Ins_BOMItemData.IdStyleT), item.mValue),
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Commits the menu text unchanged as the font family.
        m_PopUpRoot_Typeface.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                item.OriginalText,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Parses the menu text into UnityEngine.FontStyle, for example "Bold", and commits it.
        m_PopUpRoot_Weight.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText),
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Commits a preset font size parsed from the menu text.
        m_PopUpRoot_Size.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                int.Parse(item.OriginalText),
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        };

        // Preview only: the text goes straight to int.Parse, so the field must hold a plain
        // integer. The size is copied to each copy of the item.
        EventDelegate.Add(m_Input_Size.onChange, () =>
        {
            ItemData.FontSize = int.Parse(m_Input_Size.value);

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.FontSize = ItemData.FontSize;
            }
        });

        // Saves the font size for the restore in onDeselected.
        EventDelegate.Add(m_Input_Size.onSelected, () =>
        {
            prevIntValue = ItemData.FontSize;
        });

        // Restores the saved size on ItemData and commits the previewed one.
        EventDelegate.Add(m_Input_Size.onDeselected, () =>
        {
            int value = ItemData.FontSize;
            ItemData.FontSize = prevIntValue;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                value,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Opens a picker for the text color, previews each pick on ItemData and its copies, and
        // commits when the picker closes. Unlike fill and border, there is no on/off flag to
        // force.
        EventDelegate.Add(m_Button_Color.onClick, () =>
        {
            // A local variable captured by the closures below, so each click keeps its own saved
            // color.
            Color prevColor = ItemData.FontColor;
            Ins_ColorPickerDialog colorStudio = Ins_ColorPickerDialog.Instantiate(
                this.m_Button_Color.GetComponent<UIWidget>(), ItemData.FontColor, true);
            colorStudio.onColorChange = (color) =>
            {
                ItemData.FontColor = color;

                var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
                foreach (var copyBom in copyBomArray)
                {
                    copyBom.FontColor = ItemData.FontColor;
                }
            };

            // Reads the previewed color, restores the saved one on ItemData, then commits the new
            // color.
            colorStudio.onClose = () =>
            {
                Color newColor = ItemData.FontColor;
                ItemData.FontColor = prevColor;

                BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                    ItemData,
                    ItemData.IsShownAsRow,
                    ItemData.OrderType,
                    ItemData.IsUseBackground,
                    ItemData.BackgroundColor,
                    ItemData.IsUseBorder,
                    ItemData.BorderColor,
                    ItemData.BorderThickness,
                    ItemData.BorderRadius,
                    ItemData.ItemScale,
                    ItemData.IdStyle,
                    ItemData.FontFamilty,
                    ItemData.FontStyle,
                    ItemData.FontSize,
                    newColor,
                    ItemData.PaddingInMili,
                    ItemData.PaddingUnit,
                    ItemData.MarginInMili,
                    true);
            };
        });

        // Spaces

        EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
        {
            // Starts at 0, so text that float.Parse rejects, such as an empty field, previews as a
            // padding of 0.
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {
            }

            // Converts from the unit shown in the panel to millimetres, the unit PaddingInMili
            // stores. ConvertUnits gets -1 here, and 3 where initComponent and OnChangeUnit
            // convert back for display.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, ItemData.PaddingUnit,
                                     Ins_StyleHelper.LengthUnitT.Millimeters,
                                    -1);

            // Rebuilds the vector with only x replaced, so the other three sides keep their stored
            // values.
            ItemData.PaddingInMili = new Vector4(value, ItemData.PaddingInMili.y, ItemData.PaddingInMili.z, ItemData.PaddingInMili.w);

            // Copies the whole padding vector, so all four sides of each copy are set to
            // ItemData's.
            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.PaddingInMili = ItemData.PaddingInMili;
            }
        });

        // Saves all four sides; the restore in onDeselected puts back the whole vector.
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
       {
           prevVector = ItemData.PaddingInMili;
       });

        // Restores the saved vector and commits the previewed one. Its x side is the only one this
        // field changed.
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
        {
            Vector4 value = ItemData.PaddingInMili;
            ItemData.PaddingInMili = prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                value,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Same parse, convert and preview as the left field, writing PaddingInMili.y.
        EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {
            }

            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, ItemData.PaddingUnit,
                         Ins_StyleHelper.LengthUnitT.Millimeters,
                        -1);

            // Only y is replaced; x, z and w keep their stored values.
            ItemData.PaddingInMili = new Vector4(ItemData.PaddingInMili.x, value, ItemData.PaddingInMili.z, ItemData.PaddingInMili.w);

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.PaddingInMili = ItemData.PaddingInMili;
            }
        });

        // Saves the padding vector for the restore.
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
        {
            prevVector =  ItemData.PaddingInMili;
        });

        // Restores the saved vector and commits the previewed one with its new y.
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
        {
            Vector4 value = ItemData.PaddingInMili;
            ItemData.PaddingInMili =prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                value,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Same parse, convert and preview as the left field, writing PaddingInMili.z for the
        // bottom side.
        EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {
            }

            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, ItemData.PaddingUnit,
                          Ins_StyleHelper.LengthUnitT.Millimeters,
                         -1);

            // Only z is replaced; x, y and w keep their stored values.
            ItemData.PaddingInMili = new Vector4(ItemData.PaddingInMili.x, ItemData.PaddingInMili.y, value, ItemData.PaddingInMili.w);

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.PaddingInMili = ItemData.PaddingInMili;
            }
        });


        // Saves the padding vector for the restore.
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
        {
            prevVector = ItemData.PaddingInMili;
        });

        // Restores the saved vector and commits the previewed one with its new z.
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
        {
            Vector4 value =  ItemData.PaddingInMili;
            ItemData.PaddingInMili = prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                value,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Same parse, convert and preview as the left field, writing PaddingInMili.w for the top
        // side.
        EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
        {
            float value = 0;
            try
            {
                value = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {
            }

            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, ItemData.PaddingUnit,
                          Ins_StyleHelper.LengthUnitT.Millimeters,
                         -1);

            // Only w is replaced; x, y and z keep their stored values.
            ItemData.PaddingInMili = new Vector4(ItemData.PaddingInMili.x, ItemData.PaddingInMili.y, ItemData.PaddingInMili.z, value
                                               );

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.PaddingInMili = ItemData.PaddingInMili;
            }
        });

        // Saves the padding vector for the restore.
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
        {
             prevVector =  ItemData.PaddingInMili;
        });

        // Restores the saved vector and commits the previewed one with its new w.
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
        {
            Vector4 value = ItemData.PaddingInMili;
            ItemData.PaddingInMili =  prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                value,
                ItemData.PaddingUnit,
                ItemData.MarginInMili,
                true);
        });

        // Commits the chosen unit and then refreshes the length fields. The stored millimetre
        // values are passed unchanged, so switching units changes only how they are shown.
        m_PopUpRoot_PaddingUnit.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                ItemData.MarginInMili,
                true);

            // Rewrites the fields from ItemData.PaddingUnit, so the text shows the new unit only
            // if the commit above has already applied it to ItemData.
            OnChangeUnit();
        };

        // Preview for the horizontal interval. It is parsed like the padding fields, with failures
        // giving 0, and converted from PaddingUnit to millimetres.
        EventDelegate.Add(m_Input_IntervalX.onChange, () =>
        {
            float intervalX = 0;
            try
            {
                intervalX = float.Parse(m_Input_IntervalX.value);
            }
            catch
            {
            }

            intervalX = Ins_StyleHelper.LengthUnit.ConvertUnits(intervalX, ItemData.PaddingUnit,
                         Ins_StyleHelper.LengthUnitT.Millimeters,
                        -1);

            // Replaces only x of the Vector2 and keeps the stored y.
            ItemData.MarginInMili = new Vector2(intervalX, ItemData.MarginInMili.y);

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.MarginInMili = ItemData.MarginInMili;
            }
        });

        // Stores the Vector2 in the shared Vector4 field through a cast, with z and w set to 0.
        EventDelegate.Add(m_Input_IntervalX.onSelected, () =>
        {
            prevVector = (Vector4)ItemData.MarginInMili;
        });

        // Restores the saved interval, dropping z and w as the Vector4 converts back to a Vector2.
        // It then commits the previewed interval as the margin.
        EventDelegate.Add(m_Input_IntervalX.onDeselected, () =>
        {
            Vector2 value = ItemData.MarginInMili;
            ItemData.MarginInMili = prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                value,
                true);
        });

        // Preview for the vertical interval. It is parsed and converted like the horizontal one
        // and writes MarginInMili.y.
        EventDelegate.Add(m_Input_IntervalY.onChange, () =>
        {
            float intervalY = 0;
            try
            {
                intervalY = float.Parse(m_Input_IntervalY.value);
            }
            catch
            {
            }


            intervalY = Ins_StyleHelper.LengthUnit.ConvertUnits(intervalY, ItemData.PaddingUnit,
                           Ins_StyleHelper.LengthUnitT.Millimeters,
                          -1);

            // Replaces only y and keeps the stored x.
            ItemData.MarginInMili = new Vector2(ItemData.MarginInMili.x, intervalY);

            var copyBomArray = BOMManager.Instacne.GetBomDataList(ItemData.ID);
            foreach (var copyBom in copyBomArray)
            {
                copyBom.MarginInMili = ItemData.MarginInMili;
            }
        });

        // Saves the interval vector through the same Vector4 cast.
        EventDelegate.Add(m_Input_IntervalY.onSelected, () =>
        {
            prevVector = (Vector4)ItemData.MarginInMili;
        });

        // Restores the saved interval and commits the previewed one.
        EventDelegate.Add(m_Input_IntervalY.onDeselected, () =>
        {
            Vector2 value = ItemData.MarginInMili;
            ItemData.MarginInMili = prevVector;

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                ItemData.PaddingUnit,
                value,
                true);
        });

        // Parses the unit like the padding popup, passes it in the PaddingUnit slot with
        // MarginInMili as stored, then refreshes the fields through OnChangeUnit.
        m_PopUpRoot_MarginUnit.onSelectMenuItem += delegate(SBMenuItem item)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBOMItem(
                ItemData,
                ItemData.IsShownAsRow,
                ItemData.OrderType,
                ItemData.IsUseBackground,
                ItemData.BackgroundColor,
                ItemData.IsUseBorder,
                ItemData.BorderColor,
                ItemData.BorderThickness,
                ItemData.BorderRadius,
                ItemData.ItemScale,
                ItemData.IdStyle,
                ItemData.FontFamilty,
                ItemData.FontStyle,
                ItemData.FontSize,
                ItemData.FontColor,
                ItemData.PaddingInMili,
                (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText),
                ItemData.MarginInMili,
                true);

            OnChangeUnit();
        };

    }

    /// <summary>
    /// Rewrites every control from ItemData. It runs from Start, after a selection change, and on
    /// the item's onDataChanged and onStyleChanged. Each text field is skipped while focused, so a
    /// refresh never overwrites what the user is typing.
    /// </summary>
    void initComponent()
    {
        if (null == ItemData)
        {
            return;
        }

        // Tab 0 for a row layout and 1 otherwise, matching the index == 0 test in the tab handler.
        this.m_TabControl_Layout.SetActiveTab(ItemData.IsShownAsRow ? 0 : 1, false);
        this.m_Button_Colors_Fill_CheckBox.IsChecked = ItemData.IsUseBackground;
        m_Sprite_Colors_Fill_Tile.color = ItemData.BackgroundColor;

        m_Button_Colors_Border_CheckBox.IsChecked = ItemData.IsUseBorder;
        if (!m_Input_Colors_Border.isSelected)
        {
            // Written with a "px" suffix, the form the thickness onChange strips again.
            m_Input_Colors_Border.Set(string.Empty + ItemData.BorderThickness + "px", false);
        }

        m_Sprite_Colors_Border_Tile.color = ItemData.BorderColor;

        if (!m_Input_Border_Radius.isSelected)
        {
            m_Input_Border_Radius.Set(string.Empty + ItemData.BorderRadius, false);
        }

        // The slider gets half the scale, the inverse of the value * 2 in its onChange. It has no
        // focus check.
        m_Slider_Scale.Set(ItemData.ItemScale / 2, false);
        if (!m_Input_Scale.isSelected)
        {
            // Shown as a rounded percentage, so a scale of 1.234 appears as "123%".
            m_Input_Scale.Set(string.Empty + Mathf.RoundToInt(ItemData.ItemScale * 100) + "%", false);
        }

        // Looks up the IdStyleT member named by the current value, to show its
        // DescriptionAttribute text. The label is left empty when the member has no description.
        Type type = typeof(Ins_BOMItemData.IdStyleT);
        MemberInfo[] memberInfos = type.GetMember(ItemData.IdStyle.ToString());

        object[] valueAttributes = memberInfos[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        string description = String.Empty;
        if (valueAttributes.Length > 0)
        {
            description = ((DescriptionAttribute)valueAttributes[0]).Description;
        }
        m_PopUpRoot_IdStyle.valueLabel.text = description;
        m_PopUpRoot_Typeface.valueLabel.text = ItemData.FontFamilty; 
        m_PopUpRoot_Weight.valueLabel.text = ItemData.FontStyle.ToString();
        if (!m_Input_Size.isSelected)
        {
            m_Input_Size.Set(string.Empty + ItemData.FontSize, false);
        }

        m_Sprite_Color.color = ItemData.FontColor;

        // Padding is stored in millimetres and shown in PaddingUnit. x, y, z and w feed the left,
        // right, bottom and top fields.
        if (!m_Input_PaddingLeft.isSelected)
        {
            m_Input_PaddingLeft.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.x,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }

        if (!m_Input_PaddingRight.isSelected)
        {
            m_Input_PaddingRight.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.y,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }

        if (!m_Input_PaddingBottom.isSelected)
        {
            m_Input_PaddingBottom.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.z,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }

        if (!m_Input_PaddingTop.isSelected)
        {
            m_Input_PaddingTop.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.w,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }

        m_PopUpRoot_PaddingUnit.valueLabel.text = ItemData.PaddingUnit.ToString();

        // Intervals are shown in PaddingUnit too, like the padding.
        if (!m_Input_IntervalX.isSelected)
        {
            m_Input_IntervalX.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.MarginInMili.x,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }


        if (!m_Input_IntervalY.isSelected)
        {
            m_Input_IntervalY.Set(string.Empty + Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.MarginInMili.y,
                                                                 Ins_StyleHelper.LengthUnitT.Millimeters,
                                                                ItemData.PaddingUnit,
                                                                3), false);
        }

        // The margin-unit label also shows PaddingUnit, the single unit both popups set.
        m_PopUpRoot_MarginUnit.valueLabel.text = ItemData.PaddingUnit.ToString();
    }

    /// <summary>
    /// Reacts to the page view's selection changes. It leaves the panel as it is when there is no
    /// current page view, when the selection is not a BOM component, or when the same item is
    /// selected again. Otherwise it moves the initComponent subscriptions from the old item to the
    /// new one and refreshes.
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {
        if (null == Ins_PageDesign_PageView.Current)
        {
            return;
        }

        if (Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.BOM)
        {
            return;
        }

        // Same item as before: there is nothing to switch, and the controls are left untouched.
        if (null != Ins_PageDesign_PageView.Current.SelectingBOMItemMeta &&
            this.ItemData == Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData)
        {
            return;
        }

        // Detaches from the old item before ItemData changes, so that item stops refreshing this
        // panel.
        if (null != ItemData)
        {
            ItemData.onDataChanged -= this.initComponent;
            ItemData.onStyleChanged -= this.initComponent;
        }

        // With no BOM item meta, the old item is already detached, but ItemData still refers to
        // it.
        if (Ins_PageDesign_PageView.Current.SelectingBOMItemMeta == null)
        {
            return;
        }

        // May be null if the meta carries no item. Then nothing is subscribed, and initComponent
        // returns at once.
        ItemData = Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData;
        if (null != ItemData)
        {
            ItemData.onDataChanged += this.initComponent;
            ItemData.onStyleChanged += this.initComponent;
        }

        // Refreshes the controls for the newly selected item.
        initComponent();
    }

    /// <summary>
    /// Rewrites the six length fields and both unit labels from the stored millimetre values,
    /// converted into ItemData.PaddingUnit. Unlike initComponent, it writes the fields even when
    /// one is focused, and it assumes ItemData is set.
    /// </summary>
    void OnChangeUnit()
    {
        float left = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.x,
                                                      Ins_StyleHelper.LengthUnitT.Millimeters,
                                                     ItemData.PaddingUnit,
                                                     3);
        float right = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.y,
                                              Ins_StyleHelper.LengthUnitT.Millimeters,
                                             ItemData.PaddingUnit,
                                             3);
        float bottom = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.z,
                                            Ins_StyleHelper.LengthUnitT.Millimeters,
                                           ItemData.PaddingUnit,
                                           3);
        float top = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.PaddingInMili.w,
                                         Ins_StyleHelper.LengthUnitT.Millimeters,
                                        ItemData.PaddingUnit,
                                        3);

        // float.ToString follows the current culture's number format, which float.Parse in the
        // onChange handlers also reads.
        m_Input_PaddingLeft.Set(left.ToString(), false);
        m_Input_PaddingRight.Set(right.ToString(), false);
        m_Input_PaddingBottom.Set(bottom.ToString(), false);
        m_Input_PaddingTop.Set(top.ToString(), false);

        m_PopUpRoot_PaddingUnit.valueLabel.text = ItemData.PaddingUnit.ToString();

        // Intervals use the padding unit, as in initComponent.
        float intervalX = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.MarginInMili.x,
                                                             Ins_StyleHelper.LengthUnitT.Millimeters,
                                                            ItemData.PaddingUnit,
                                                           3);
        float intervalY = Ins_StyleHelper.LengthUnit.ConvertUnits(ItemData.MarginInMili.y,
                                               Ins_StyleHelper.LengthUnitT.Millimeters,
                                              ItemData.PaddingUnit,
                                             3);
        m_Input_IntervalX.Set(intervalX.ToString(), false);
        m_Input_IntervalY.Set(intervalY.ToString(), false);

        m_PopUpRoot_MarginUnit.valueLabel.text = ItemData.PaddingUnit.ToString();
    }
    #endregion Function
}
