using UnityEngine;

/// <summary>
/// Instruction 에디터 창 > 모델뷰 화면 > 설계뷰페이지 > 속성패널 내 Arrow(지시선) 속성 UI 컨트롤러
/// </summary>
public class Ins_PageDesign_Properties_Arrow : MonoBehaviour
{
    //===============================================
    //		Inspector UI Member Variables
    //===============================================

    public SBPopupListRoot m_PopUpRoot_StartHead;       // 시작지점 지시선의 스타일 PopupList
    public UISprite m_Sprite_StartHead;                 // 시작지점 지시선의 스타일을 보여주는 스프라이트 (우측의 검은색 삼각형 부분)

    public SBPopupListRoot m_PopUpRoot_EndHead;         // 끝지점 지시선의 스타일 PopupList
    public UISprite m_Sprite_EndHead;                   // 끝지점 지시선의 스타일을 보여주는 스프라이트 (우측의 검은색 삼각형 부분)

    public SBPopupListRoot m_PopUpRoot_Thickness;       // 지시선의 두께 PopupList
    public UIInput m_Input_Thickness;                   // 지시선의 두께 InputField

    public SBButton m_Button_Color;                     // 지시선의 컬러를 변경하는 버튼
    public UISprite m_Sprite_Color;                     // 현재 지시선의 컬러를 보여주는 스프라이트

    //===============================================
    //		Private Member Variables
    //===============================================

    int prevIntValue; // InputField의 값이 변경되기 전 값을 임시로 저장하는 변수

    //===============================================
    //		Private Properties
    //===============================================

    /// <summary>
    /// 현재 에디터에서 선택중인 화살표 아이템의 데이터 오브젝트
    /// </summary>
    private Ins_ArrowItemData CurrentItemData { get; set; }

    //===============================================
    //		Public Functions
    //===============================================
    /// <summary>
    /// 최초 초기화
    /// </summary>
    void Start()
    {
        //현재 선택된 아이템이 있으면 지시선 아이템인지 확인하기
        HandleOnChangedSelectingComponent();

        //여러가지 속성 버튼(pop-Up, textfield 등)의 이벤트를 한꺼번에 연결
        initEventHandler();

        //컨텐츠 UI 업데이트
        initComponent();
    }

    //===============================================
    //		Private Functions
    //===============================================

    //---------------------------------
    //  Event Handlers
    //---------------------------------

    /// <summary>
    /// OnDestroy() event handler
    /// </summary>
    void OnDestroy()
    {
        //꼭 삭제해줘야 한다 !!
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

        // The item's change event is also hooked, so the panel must unhook it here or the
        // destroyed panel keeps getting refresh calls.
        if (CurrentItemData != null)
        {
            CurrentItemData.onDataChanged -= initComponent;
        }
    }

    /// <summary>
    /// 여러가지 속성 버튼(pop-Up, textfield 등)의 이벤트를 한꺼번에 연결
    /// </summary>
    void initEventHandler()
    {
        //선택중인 컴포넌트 변경시
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

        //지시선의 Head Arrow 변경시
        m_PopUpRoot_StartHead.onSelectMenuItem += item =>
        {
            // 선택한 Head 타입(Arrow, Circle 등등)의 문자열을 enum 값으로 변환
            Ins_StyleHelper.ArrowStyleT StartStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

            // Every property is passed again with only the start style replaced, so the wrapper
            // gets one complete new state to record.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                StartStyle,
                CurrentItemData.EndStyle,
                CurrentItemData.Thickness,
                CurrentItemData.Color,
                CurrentItemData.PointList,
                true
            );
        };

        //지시선의 Tail Arrow 변경시
        m_PopUpRoot_EndHead.onSelectMenuItem += item =>
        {
            // 선택한 Head 타입(Arrow, Circle 등등)의 문자열을 enum 값으로 변환
            Ins_StyleHelper.ArrowStyleT EndStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

            BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                CurrentItemData.StartStyle,
                EndStyle,
                CurrentItemData.Thickness,
                CurrentItemData.Color,
                CurrentItemData.PointList,
                true
            );
        };

        //지시선의 Line Thickness 변경시
        m_PopUpRoot_Thickness.onSelectMenuItem += item =>
        {
            // The menu entry's text is taken as the thickness, so these entries must hold plain
            // integers or int.Parse throws.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                CurrentItemData.StartStyle,
                CurrentItemData.EndStyle,
                int.Parse(item.OriginalText),
                CurrentItemData.Color,
                CurrentItemData.PointList,
                true
            );
        };

        //InputField의 Thickness 변경시
        EventDelegate.Add(m_Input_Thickness.onChange, () =>
        {
            //숫자로 변환하기
            int Thickness;
            // Partial or non-numeric text while typing is ignored, so the item keeps its last
            // valid thickness until more is entered.
            if (!int.TryParse(m_Input_Thickness.value, out Thickness))
            {
                return;
            }

            //최소 2픽셀 이상
            if (Thickness < 2)
            {
                // Values below 2 are skipped live; for example typing "1" on the way to "12"
                // leaves the previous thickness shown.
                return;
            }

            //실시간 값 적용만 하기! undoredo 저장은 하지 않음.
            CurrentItemData.Thickness = Thickness;
        });

        //InputField의 Thickness Text 변경 완료 전 이전 Thickness Text 값 저장 for undo/redo
        EventDelegate.Add(m_Input_Thickness.onSelected, () =>
        {
            // Captured when editing starts, because the change handler writes each typed value
            // straight into the item; this is the value the undo entry must restore to.
            prevIntValue = CurrentItemData.Thickness;
        });

        //InputField의 Thickness Text 변경 완료시 undo/redo에 변경된 Thickness Text 값 저장하기
        EventDelegate.Add(m_Input_Thickness.onDeselected, () =>
        {
            // undo/redo 를 위해 변경된 값 저장
            int newIntValue = Mathf.Max(CurrentItemData.Thickness, 2);

            // 실시간 값 적용했으니 이제 undo/redo를 위해 이전값으로 되돌리기 (왜냐하면 showUIValue() 함수로 위임해줄 거니까)
            CurrentItemData.Thickness = prevIntValue;

            // wrapper에 전달
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(
                CurrentItemData,
                CurrentItemData.ContentRect,
                CurrentItemData.Rotation,
                CurrentItemData.StartStyle,
                CurrentItemData.EndStyle,
                newIntValue,
                CurrentItemData.Color,
                CurrentItemData.PointList,
                true
            );

            // 0 혹은 이상한 값을 입력하면 자동으로 2로 고쳐주기
            m_Input_Thickness.Set(newIntValue.ToString());
        });

        //Color 변경 버튼을 누르면 Color Dialog 띄우기
        EventDelegate.Add(m_Button_Color.onClick, () =>
        {
            // Saved before the dialog opens because the live change callback overwrites the item's
            // colour with every pick.
            Color prevColor = CurrentItemData.Color;

            Ins_ColorPickerDialog Dialog = Ins_ColorPickerDialog.Instantiate(
                m_Button_Color.GetComponent<UIWidget>(),
                CurrentItemData.Color
            );

            // Live preview only: each pick writes the colour straight into the item, and no undo
            // entry is made until the dialog closes.
            Dialog.onColorChange = (Color newColor) =>
            {
                //실시간 값 적용만 하기! undoredo 저장은 하지 않음.
                CurrentItemData.Color = newColor;
            };

            // The colour the user ended on is read, the item is put back to the saved colour, and
            // then the wrapper records one undo step for the whole dialog session.
            Dialog.onClose = () =>
            {
                Color NewColor = CurrentItemData.Color;

                // 실시간 값 적용했으니 이제 undo/redo를 위해 이전값으로 되돌리기 (왜냐하면 showUIValue() 함수로 위임해줄 거니까)
                CurrentItemData.Color = prevColor;

                // undo/redo 기능을 위한 wrapper에 전달!
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(
                    CurrentItemData,
                    CurrentItemData.ContentRect,
                    CurrentItemData.Rotation,
                    CurrentItemData.StartStyle,
                    CurrentItemData.EndStyle,
                    CurrentItemData.Thickness,
                    NewColor,
                    CurrentItemData.PointList,
                    true
                );
            };
        });
    }

    /// <summary>
    /// UI 컴포넌트 값 채우기
    /// </summary>
    void initComponent()
    {
        // Nothing is selected yet, for example when Start runs with no arrow selected; the
        // controls keep what they show.
        if (CurrentItemData == null)
        {
            return;
        }

        //Head UI 업데이트
        m_Sprite_StartHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(CurrentItemData.StartStyle);
        m_Sprite_EndHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(CurrentItemData.EndStyle);

        //Thickness 인풋 필드가 선택되어 있는 동안에는 값을 바꾸지 못하도록!
        if (!m_Input_Thickness.isSelected)
        {
            // Skipped while the field has focus so a refresh from the live thickness write does
            // not overwrite the text the user is typing.
            m_Input_Thickness.Set(CurrentItemData.Thickness.ToString());
        }

        //Color UI 업데이트
        m_Sprite_Color.color = CurrentItemData.Color;
    }

    //===============================================
    //		Event Handler
    //===============================================

    /// <summary>
    /// 현재 선택중인 컴포넌트가 바뀔 경우 실행됨
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {
        //현재 에디터에서 선택중인 컴포넌트가 없거나, 지시선 아이템이 아니면 이벤트 처리 X
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Arrow)
        {
            // Selecting something other than an arrow keeps the current item and its subscription,
            // so the panel still shows the last arrow.
            return;
        }

        // 아이템이 변함이 없다면 이벤트 처리 X
        if (
            Ins_PageDesign_PageView.Current.SelectingArrowItemMeta != null &&
            CurrentItemData == Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData)
        {
            // Reselecting the same item returns early so initComponent is not added twice to its
            // change event.
            return;
        }

        //이전에 가리키던 Data Object 이벤트 연결 해제
        if (CurrentItemData != null)
        {
            // Unhooked before replacing the reference so an earlier item no longer refreshes this
            // panel.
            CurrentItemData.onDataChanged -= initComponent;
        }

        // 현재 선택중인 arrow 아이템이 없으면 이벤트 처리 X
        if (Ins_PageDesign_PageView.Current.SelectingArrowItemMeta == null)
        {
            // If no arrow meta is selected the old item stays referenced but unsubscribed, so it
            // no longer refreshes the panel.
            return;
        }

        //속성 UI 내용 업데이트를 위해 현재 선택중인 Arrow 아이템 데이터 오브젝트 참조
        CurrentItemData = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData;

        //참조한 Data Object 이벤트 연결
        if (CurrentItemData != null)
        {
            // Each later change to this item, including undo and redo through the wrapper,
            // refreshes the controls.
            CurrentItemData.onDataChanged += initComponent;
        }

        //UI 업데이트
        initComponent();
    }
}
