/*
 * Binds a panel's controls for highlighting new parts to the current style data: an on/off pair of
 * buttons, a color tile that opens a color picker, and a thickness popup plus text input. Typing a
 * thickness or picking a color writes to the style data at once. On deselect or picker close, the
 * earlier values are put back and the final value goes through BelleMexWrapper's highlight call.
 * The panel refreshes at start and on every onChangedStepPreview event, and drops that
 * subscription on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_PageDesign_GlobalStyle_NewPartHighlight : MonoBehaviour
{
    public SBButton m_Button_Visible_On;
    public SBButton m_Button_Visible_Off;
    public SBTabControl m_TabControl_Visible;

    public SBButton m_Button_Tile;
    public UISprite m_Sprite_Tile;

    public SBPopupListRoot m_PopUpRoot_Thickness;
    public UIInput m_Input_Thickness;

    /// <summary>
    /// Snapshots taken when the picker opens or the input gains focus, and restored on close or
    /// deselect; the picker and the input share prevBoolValue.
    /// </summary>
    private bool prevBoolValue;
    private int prevIntValue;

    private Ins_StyleData CurrentStyleData
    {
        get { return Ins_InsData.Current.StyleData; }
    }

    void Start()
    {
        initEventHandler();
        initComponent();
    }

    void OnDestroy()
    {
        EventDelegate.Remove(Ins_StyleData.onChangedStepPreview, initComponent);
    }

    #region Initialize

    void initEventHandler()
    {
        EventDelegate.Add(Ins_StyleData.onChangedStepPreview, initComponent);
        // Both buttons send the negation of the current flag, so each one toggles rather than
        // forcing a state; thickness and color are passed through unchanged.
        EventDelegate.Add(m_Button_Visible_On.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData,
                                                                            !CurrentStyleData.IsHighlightNewPart,
                                                                            CurrentStyleData.HighlightNewPartThickness,
                                                                            CurrentStyleData.HighlightNewPartColor,
                                                                            true);
        });
        EventDelegate.Add(m_Button_Visible_Off.onClick, () =>
        {
            BelleMexWrapper.Instance.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData,
                                                                            !CurrentStyleData.IsHighlightNewPart,
                                                                            CurrentStyleData.HighlightNewPartThickness,
                                                                            CurrentStyleData.HighlightNewPartColor,
                                                                            true);
        });
        EventDelegate.Add(m_Button_Tile.onClick, () =>
        {
            // Captured per click, so the close handler restores the color from before this picker
            // session.
            var prevColor = CurrentStyleData.HighlightNewPartColor;
            prevBoolValue = CurrentStyleData.IsHighlightNewPart;
            Ins_ColorPickerDialog ps = Ins_ColorPickerDialog.Instantiate(m_Button_Tile.GetComponent<UIWidget>(),
                CurrentStyleData.HighlightNewPartColor, true);
            ps.onColorChange = delegate(Color newColor)
            {
                CurrentStyleData.HighlightNewPartColor = newColor;
                CurrentStyleData.IsHighlightNewPart = true;
            };
            ps.onClose = delegate
            {
                // The picked color is read before the restore below, then sent with highlighting
                // forced on.
                var closeColor = CurrentStyleData.HighlightNewPartColor;
                CurrentStyleData.HighlightNewPartColor = prevColor;
                CurrentStyleData.IsHighlightNewPart = prevBoolValue;
                BelleMexWrapper.Instance.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, CurrentStyleData.HighlightNewPartThickness,
                                                                                closeColor, true);
            };
        });

        m_PopUpRoot_Thickness.onSelectMenuItem += delegate(SBMenuItem item)
        {
            // The menu item's text is parsed as the thickness, and highlighting is turned on in
            // the same call.
            BelleMexWrapper.Instance.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, int.Parse(item.OriginalText),
                CurrentStyleData.HighlightNewPartColor, true);
        };
        EventDelegate.Add(m_Input_Thickness.onChange, () =>
        {
            try
            {
                // Strips the unit, so "12px" gives 12; any text that fails to parse, such as an
                // empty field, sets 0.
                CurrentStyleData.HighlightNewPartThickness = int.Parse(m_Input_Thickness.value.Replace("px", ""));
            }
            catch
            {
                CurrentStyleData.HighlightNewPartThickness = 0;
            }
            // Any edit also turns highlighting on.
            CurrentStyleData.IsHighlightNewPart = true;
        });
        EventDelegate.Add(m_Input_Thickness.onSelected, () =>
        {
            prevBoolValue = CurrentStyleData.IsHighlightNewPart;
            prevIntValue = CurrentStyleData.HighlightNewPartThickness;
        });
        EventDelegate.Add(m_Input_Thickness.onDeselected, () =>
        {
            // The typed value is kept, the snapshot restored, and the typed value sent with
            // highlighting on.
            var currIntValue = CurrentStyleData.HighlightNewPartThickness;
            CurrentStyleData.HighlightNewPartThickness = prevIntValue;
            CurrentStyleData.IsHighlightNewPart = prevBoolValue;
            BelleMexWrapper.Instance.Ins_PageDesign_Style_HighLightNewParts(CurrentStyleData, true, currIntValue,
                    CurrentStyleData.HighlightNewPartColor, true);
        });
    }

    void initComponent()
    {
        // Tab 0 shows the highlight as on, tab 1 as off.
        if (CurrentStyleData.IsHighlightNewPart)
            m_TabControl_Visible.SetActiveTab(0, false);
        else
            m_TabControl_Visible.SetActiveTab(1, false);
        // While the user is typing, the field is left alone, so a refresh does not overwrite the
        // edit; otherwise a thickness of 5 is shown as "5px".
        if (!m_Input_Thickness.isSelected)
            m_Input_Thickness.Set("" + CurrentStyleData.HighlightNewPartThickness + "px", false);
        m_Sprite_Tile.color = CurrentStyleData.HighlightNewPartColor;
    }

    #endregion
}
