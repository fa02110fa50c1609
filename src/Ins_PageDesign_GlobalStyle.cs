/*
 * A Unity panel that shows the current instruction data's global style. It displays the style name
 * and a modified marker, applies a custom style picked from the popup, and saves the style under
 * its own name or a new one. Start fills the controls and then subscribes the handlers.
 * initComponents runs again whenever a model finishes opening or the style data changes, and
 * OnDestroy removes those two subscriptions. When any of the seven collapsable sections finishes
 * its tween, the flow layout and scroll view are recomputed.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_GlobalStyle : MonoBehaviour {
    public CollapsableWidget m_Page;
    public CollapsableWidget m_StepNumber;
    public CollapsableWidget m_PartsList;
    public CollapsableWidget m_NewPartHighlight;
    public CollapsableWidget m_SubmodelPreview;
    public CollapsableWidget m_CallOut;
    public CollapsableWidget m_SizeGuide;
    public UIScrollView m_ScrollView;
    public UIFlow m_Flow;
    public SBPopupListRoot m_PopupRoot_StyleName;
    public UIInput m_Input_StyleName;
    public UILabel m_Label_ModifiedMark;
    public SBButton m_Button_StyleSave;
    public SBButton m_Button_StyleSaveAs;

    /// <summary>
    /// Read through Ins_InsData.Current on every access, so handlers act on whichever data is
    /// current at click time rather than a cached style.
    /// </summary>
    private Ins_StyleData CurrentStyleData { get { return Ins_InsData.Current.StyleData; } }

    void Start() {
        initComponents();
        initEventHandler();
    }

    void OnDestroy() {
        BelleMex.Instance.onCompleteOpenModel -= initComponents;
        EventDelegate.Remove(Ins_StyleData.onChanged, initComponents);
    }

    void initComponents() {
        // With no current data the controls are left untouched; the open-model event calls this
        // again once a model is loaded.
        if (Ins_InsData.Current == null) { return; }
        var style = Ins_InsData.Current.StyleData;
        m_Input_StyleName.Set(style.Name, false);
        m_Label_ModifiedMark.gameObject.SetActive(style.IsModified);
        if (style.IsModified) {
            var label = m_Input_StyleName.label;
            var bounds = label.CalculateBounds();
            var pos = bounds.min;
            pos.x += label.printedSize.x + 5;   // 5 px分の余白はここで足している。
            // The marker sits just after the printed text and is centred vertically on the label
            // bounds; e.g. min x 0 and printed width 120 give x 125.
            pos.y += bounds.size.y / 2;
            m_Label_ModifiedMark.transform.localPosition = pos;
        }
        // Save overwrites the stored style of the same name, so it needs unsaved changes and a
        // name other than the default; Save As is always allowed.
        m_Button_StyleSave.isEnabled = style.IsModified && !style.Name.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_DEFAULT);
        m_Button_StyleSaveAs.isEnabled = true;
    }
    void initEventHandler() {
        BelleMex.Instance.onCompleteOpenModel += initComponents;
        EventDelegate.Add(Ins_StyleData.onChanged, initComponents);

        m_PopupRoot_StyleName.onSelectMenuItem += (item) => {
            // Re-selecting the style already applied, with no edits, does nothing; otherwise the
            // chosen stored style replaces the current one.
            if (CurrentStyleData.IsModified == false && item.mValue == CurrentStyleData.ID) {
                return;
            }
            BelleMexWrapper.Instance.Ins_PageDesign_Style_GlobalStyle(
                CurrentStyleData,
                Preferences.Instance.InstructionMakerPref.LoadCustomStyle(item.mValue),
                true);
        };
        EventDelegate.Add(m_Button_StyleSave.onClick, OnClickSave);
        EventDelegate.Add(m_Button_StyleSaveAs.onClick, OnClickSaveAs);

        // 改行自動位置整え処理の実行
        m_Page.onFinishTween += handleChildCollapsableWidgetChanged;
        m_StepNumber.onFinishTween += handleChildCollapsableWidgetChanged;
        m_PartsList.onFinishTween += handleChildCollapsableWidgetChanged;
        m_NewPartHighlight.onFinishTween += handleChildCollapsableWidgetChanged;
        m_SubmodelPreview.onFinishTween += handleChildCollapsableWidgetChanged;
        m_CallOut.onFinishTween += handleChildCollapsableWidgetChanged;
        m_SizeGuide.onFinishTween += handleChildCollapsableWidgetChanged;
    }
    void OnClickSave() {
        var style = Ins_InsData.Current.StyleData;
        Preferences.Instance.InstructionMakerPref.ReplaceCustomStyle(style.Name, style);
    }
    void OnClickSaveAs() {
        var window = TextInputWindow.Instantiate();
        window.Title = "Create Global Style";
        window.Message = "Choose a name of your new custom style";
        // 「Untitled」が無い場合は、こっちを使う。
        var createNameBase = Ins_StyleData.INS_STYLEDATA_STYLE_NAME_UNTITLED;

        // 「Untitled 2」みたいに、数字を付けて異なる名前にする。数字がかぶったものがあったら、更に数字を増やす。
        var i = 2;
        var name = createNameBase;
        // Tries the base name first, then appends 2, 3 and so on; if the base and "base 2" exist,
        // the default becomes "base 3".
        while (Preferences.Instance.InstructionMakerPref.IsExistCustomStyleName(name)) {
            name = createNameBase + " " + i;
            i++;
        }

        window.DefaultText = name;
        window.textChecker = (str) => {
            // The failure message is set before returning false so the window shows the reason
            // that matches this rejection; the temporary name is refused in any letter case.
            if (str.Equals(Ins_StyleData.INS_STYLEDATA_STYLE_NAME_TEMP, StringComparison.OrdinalIgnoreCase)) {
                window.textCheckerFailureMessageFormat = "\"{0}\" can't be used as a name.";
                return false;
            }
            if (Preferences.Instance.InstructionMakerPref.IsExistCustomStyleName(str)) {
                window.textCheckerFailureMessageFormat = "\"{0}\" is already used.";
                return false;
            }
            return true;
        };
        window.onSubmit = (str) => {
            Preferences.Instance.InstructionMakerPref.AddCustomStyle( str, Ins_InsData.Current.StyleData);
            // StyleNameを更新しないとダメ。
            m_Input_StyleName.Set(str, false);
        };
    }

    void handleChildCollapsableWidgetChanged(bool state) {
        // The flow is repositioned first so the scroll view recomputes its draggable bounds from
        // the new child positions before updating its position.
        m_Flow.Reposition();
        m_ScrollView.InvalidateBounds();//ドラッグ可能な範囲（内部コンポ位置 * 表示域）は作りなおしも兼ねて再計算
        m_ScrollView.UpdatePosition();
    }

}
