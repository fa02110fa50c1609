using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Instruction 에디터 창 > 모델뷰 화면 > 설계뷰페이지 > 속성패널 내 Buffer Exchange 속성 UI 컨트롤러
/// </summary>
public class Ins_PageDesign_Properties_BufferExchange : MonoBehaviour
{
    //===============================================
    //		Inspector UI Member Variables
    //===============================================

    public SBButton m_Button;                           // 버퍼교환효과 설정 버튼

    public UILabel m_Label_Button;                      // 버퍼교환효과 설정/해제 라벨
    public Color m_Color_Hover_Normal;                  // 버퍼교환효과 설정/해제 라벨의 Hover Color
    public Color m_Color_Hover_Pressed;                 // 버퍼교환효과 설정/해제 라벨의 Pressed Color

    public GameObject m_GameObject_Shadow;              // 버퍼교환효과가 설정이 안되있을 경우만 보이는 셰도우 게임 오브젝트

    public UIInput m_Input_Displacement_X;              // Displacement X InputField
    public UIInput m_Input_Displacement_Y;              // Displacement Y InputField
    public UIInput m_Input_Displacement_Z;              // Displacement Z InputField

    public SBButton m_Button_ArrowVisible_On;           // '지시선전체표시' 설정/해제 탭 버튼 (Off > On 으로 설정)
    public SBButton m_Button_ArrowVisible_Off;          // '지시선전체표시' 설정/해제 탭 버튼 (On > Off 으로 설정)
    public SBTabControl m_TabControl_ArrowVisible;      // '지시선전체표시' 설정/해제 탭 컨트롤러

    public SBPopupListRoot m_PopUpRoot_StartHead;       // Buffer Exchange의 지시선 아이템 중 시작지점 지시선의 스타일 PopupList
    public UISprite m_Sprite_StartHead;                 // Buffer Exchange의 지시선 아이템의 시작지점 지시선의 스타일을 보여주는 스프라이트 (우측의 검은색 삼각형 부분)

    public SBPopupListRoot m_PopUpRoot_EndHead;         // Buffer Exchange의 지시선 아이템 중 끝지점 지시선의 스타일 PopupList
    public UISprite m_Sprite_EndHead;                   // Buffer Exchange의 지시선 아이템의 끝지점 지시선의 스타일을 보여주는 스프라이트 (우측의 검은색 삼각형 부분)

    public SBPopupListRoot m_PopUpRoot_Thickness;       // Buffer Exchange의 지시선 아이템 중 지시선의 두께 PopupList
    public UIInput m_Input_Thickness;                   // Buffer Exchange의 지시선 아이템 중 지시선의 두께 InputField

    public SBButton m_Button_Color;                     // Buffer Exchange의 지시선 아이템 중 지시선의 컬러를 변경하는 버튼
    public UISprite m_Sprite_Color;                     // Buffer Exchange의 지시선 아이템의 현재 지시선의 컬러를 보여주는 스프라이트

    //===============================================
    //		Private Member Variables
    //===============================================

    //현재 선택된 Step 아이템 메타 데이터에 연계되어있는 BufferExchange 아이템 데이터 리스트
    List<Ins_BufferExchangeItemData> CurrentBufferExchangeDataList;

    int prevIntValue; // InputField의 값이 변경되기 전 값을 임시로 저장하는 변수
    Dictionary<Ins_BufferExchangeItemData, int> prevIntDic = new Dictionary<Ins_BufferExchangeItemData, int>(); // 여러개의 InputField의 값이 변경되기 전 값을 임시로 저장하는 변수

    //===============================================
    //		Monobehaviour Callbacks
    //===============================================

    /// <summary>
    /// 최초 초기화
    /// </summary>
    void Start()
    {
        //현재 에디터에서 선택중인 BufferExchange 아이템 데이터 변경시 에디터 창 내용 업데이트
        HandleOnChangeCurrentBufferExchange();

        //여러가지 속성 버튼(pop-Up, textfield 등)의 이벤트를 한꺼번에 연결
        initEventHandler();
    }

    //===============================================
    //		Private Functions
    //===============================================

    //---------------------------------
    //  Event Handlers
    //---------------------------------

    /// <summary>
    /// 여러가지 속성 버튼(pop-Up, textfield 등)의 이벤트를 한꺼번에 연결
    /// </summary>
    void initEventHandler()
    {
        //스텝 Item의 버퍼교환효과의 디스플레이를 껐다 켰다할 때
        EventDelegate.Add(m_Button.onClick, () =>
        {
            //예외 처리
            if (Ins_PageDesign_PageView.Current == null ||
                Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            {
                return;
            }

            // 예외 처리
            if (CurrentBufferExchangeDataList == null ||
                CurrentBufferExchangeDataList.Count == 0)
            {
                return;
            }

            //업데이트 시킬 버퍼교환효과 데이터 설정해두기 (undo/redo 위해)
            var dic = new Dictionary<string, object>();

            //버퍼 교환 기능 활성화/비활성화
            dic.Add("IsActivated", !m_Button.IsChecked);

            // wrapper에 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, dic);

            // 속성창 UI에 적용 현재 선택중인 버퍼교환 아이템 데이터 전달
            UpdateContents();

            // 설정/해제 라벨의 Hover Color 리셋
            m_Button.UpdateColor();
        });

        // 에디터에서 선택중인 버퍼교환 아이템 데이터 변경되는 이벤트 연동
        Ins_PageDesign_PageView.onChangedSelectingBufferExchange += HandleOnChangeCurrentBufferExchange;

        //Displacement 변경 완료 이벤트
        EventDelegate.Add(m_Input_Displacement_X.onSubmit, HandleTextInputChanged);
        // Only onSubmit is hooked, so the displacement is recorded when the field is submitted,
        // not while typing.
        EventDelegate.Add(m_Input_Displacement_Y.onSubmit, HandleTextInputChanged);
        EventDelegate.Add(m_Input_Displacement_Z.onSubmit, HandleTextInputChanged);


        // '지시선전체표시' ON 설정 탭 버튼 터치
        EventDelegate.Add(m_Button_ArrowVisible_On.onClick, () =>
        {
            //업데이트 시킬 버퍼교환효과 데이터 설정해두기 (undo/redo 위해)
            var dic = new Dictionary<string, object>();

            //ArrowVisible 값 업데이트
            dic.Add("IsShowArrow", false);

            // wrapper에 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, dic);

            // 속성창 UI에 적용 현재 선택중인 버퍼교환 아이템 데이터 전달
            UpdateContents();
        });

        // '지시선전체표시' OFF 설정 탭 버튼 터치
        EventDelegate.Add(m_Button_ArrowVisible_Off.onClick, () =>
        {
            //업데이트 시킬 버퍼교환효과 데이터 설정해두기 (undo/redo 위해)
            var dic = new Dictionary<string, object>();

            //ArrowVisible 값 업데이트
            dic.Add("IsShowArrow", true);

            // wrapper에 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, dic);

            // 속성창 UI에 적용 현재 선택중인 버퍼교환 아이템 데이터 전달
            UpdateContents();
        });

        // 버퍼교환 아이템 중 지시선의 Head Arrow 변경시
        m_PopUpRoot_StartHead.onSelectMenuItem += item =>
        {
            // 선택한 Head 타입(Arrow, Circle 등등)의 문자열을 enum 값으로 변환
            Ins_StyleHelper.ArrowStyleT StartStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

            // undo/redo를 위해 업데이트 시킬 값 저장해두기
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Only the changed key is sent; the wrapper applies it to every selected item's arrow
            // and leaves other properties alone.
            dic.Add("StartStyle", StartStyle);

            // wrapper에 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic);
        };

        //버퍼교환 아이템 중 지시선의 Tail Arrow 변경시
        m_PopUpRoot_EndHead.onSelectMenuItem += item =>
        {
            // 선택한 Head 타입(Arrow, Circle 등등)의 문자열을 enum 값으로 변환
            Ins_StyleHelper.ArrowStyleT EndStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

            // undo - redo를 위해 업데이트 시킬 값 저장해두기
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("EndStyle", EndStyle);

            // wrapper에 업데이트 시킬 속성 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic);
        };

        //버퍼교환 아이템 중 지시선의 Thickness 변경시
        m_PopUpRoot_Thickness.onSelectMenuItem += item =>
        {
            //undo-redo 를 위해 업데이트 시킬 값 저장해두기
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The menu entry's text must be a plain integer or int.Parse throws.
            dic.Add("Thickness", int.Parse(item.OriginalText));

            // wrapper에 업데이트 시킬 속성 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic);
        };

        //버퍼교환 아이템 중 지시선의 Thickness InputField에 텍스트 값을 입력하는 동안 실시간으로 값 적용하기
        EventDelegate.Add(m_Input_Thickness.onChange, () =>
        {
            //숫자로 변환하기
            int Thickness;
            // Incomplete or non-numeric input is ignored while typing, leaving the arrows at their
            // last valid thickness.
            if (!int.TryParse(m_Input_Thickness.value, out Thickness))
            {
                return;
            }

            //최소 2픽셀 이상
            if (Thickness < 2)
            {
                // Values below 2 are not applied live; the deselect handler enforces the same
                // floor.
                return;
            }

            //실시간 값 적용만 하기! undoredo 저장은 하지 않음.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Thickness", Thickness);
            // The false argument applies the value live without an undo entry; the entry is made
            // once on deselect.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic, false);
        });

        //버퍼교환 아이템 중 지시선의 Thickness Text 변경 완료 전 이전 Thickness Text 값 저장 for undo/redo
        EventDelegate.Add(m_Input_Thickness.onSelected, () =>
        {
            //모두 clear시키기
            prevIntDic.Clear();

            //현재 연계된 모든 버퍼교환 아이템 중 지시선의 값들 저장해두기
            foreach (Ins_BufferExchangeItemData item in CurrentBufferExchangeDataList)
            {
                // Captured per item when editing starts, because typed values are pushed live to
                // every arrow and the undo entry needs each item's own old thickness; Add throws
                // if the list holds an item twice.
                prevIntDic.Add(item, item.ArrowItemData.Thickness);
            }
        });

        //버퍼교환 아이템 중 지시선의 Thickness Text 변경 완료시 undo/redo에 변경된 Thickness Text 값 저장하기
        EventDelegate.Add(m_Input_Thickness.onDeselected, () =>
        {
            // Unparseable text such as "--" leaves 0, which the floor below turns into 2.
            int newIntValue = 0;
            try
            {
                newIntValue = int.Parse(m_Input_Thickness.value);
            }
            catch
            {
            }
            // Example: typing "0" or "abc" gives 2, "7" gives 7.
            newIntValue = Mathf.Max(newIntValue, 2);

            //undo/redo에 넣기 위해 일단 이전 값으로 되돌리기
            foreach (Ins_BufferExchangeItemData item in CurrentBufferExchangeDataList)
            {
                // Every item goes back to its own pre-edit thickness so the recorded undo step
                // restores differing values, not one shared value.
                item.ArrowItemData.Thickness = prevIntDic[item];
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("Thickness", newIntValue);
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic);

            // 0 혹은 이상한 값을 입력하면 자동으로 2로 고쳐주기 UI 반영
            m_Input_Thickness.Set(newIntValue.ToString());
        });

        //버퍼교환 아이템 중 지시선의 Color 변경 버튼을 누르면 Color Dialog 띄우기
        EventDelegate.Add(m_Button_Color.onClick, () =>
        {
            //undo/redo 위해 이전 지시선의 색상값 모두 저장해두기
            Dictionary<Ins_BufferExchangeItemData, Color> prevColorDic = new Dictionary<Ins_BufferExchangeItemData, Color>();
            // Each item's old colour is saved because the live callback writes the picked colour
            // to all items at once.
            foreach (Ins_BufferExchangeItemData item in CurrentBufferExchangeDataList)
            {
                prevColorDic.Add(item, item.ArrowItemData.Color);
            }

            //다이얼로그 띄우기
            Ins_ColorPickerDialog NewDialog = Ins_ColorPickerDialog.Instantiate(
                m_Button_Color.GetComponent<UIWidget>(),
                CurrentBufferExchangeDataList.Count == 1 ? CurrentBufferExchangeDataList[0].ArrowItemData.Color : Color.black //하나만 선택되어 있으면 그 색상으로 시작됨!
            );

            //다이얼로그 대화상자에서 '확인' 버튼 누르지 않아도 실시간 변경되는 거 연결!
            NewDialog.onColorChange = (Color newColor) =>
            {
                //실시간 값 적용만 하기! undoredo 저장은 하지 않음.
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Color", newColor);
                // Live preview only, with no undo entry; the single undo step is recorded when the
                // dialog closes.
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic, false);
            };

            //다이얼로그 대화상자에서 '확인' 버튼 눌렀을 때 처리!
            NewDialog.onClose = () =>
            {
                //newValue 값 백업하기
                Color NewColor = CurrentBufferExchangeDataList[0].ArrowItemData.Color;

                // 실시간 값 적용했으니 이제 undo/redo를 위해 이전값으로 되돌리기 (왜냐하면 showUIValue() 함수로 위임해줄 거니까)
                foreach (Ins_BufferExchangeItemData item in CurrentBufferExchangeDataList)
                {
                    // Each item gets back its own earlier colour so undo restores the mixed
                    // colours, not a single one.
                    item.ArrowItemData.Color = prevColorDic[item];
                }

                // undo/redo를 위한 wrapper에 넘겨주기
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("Color", NewColor);
                BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, dic);
            };
        });
    }

    /// <summary>
    /// OnDestroy() 이벤트 핸들러
    /// </summary>
    void OnDestroy()
    {
        //꼭 삭제해줘야 한다 !!
        Ins_PageDesign_PageView.onChangedSelectingBufferExchange -= HandleOnChangeCurrentBufferExchange;

        //현재 에디터에서 선택중인 스텝데이터 ! 연계시켜둔 버퍼교환 아이템 데이터 이벤트 처리 삭제
        if (CurrentBufferExchangeDataList != null)
        {
            for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
            {
                // Both the item and its arrow data were subscribed, so both must be unhooked or
                // the destroyed panel keeps getting refreshes.
                CurrentBufferExchangeDataList[i].onDataChanged -= UpdateContents;
                CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged -= UpdateContents;
            }
        }
    }

    //===============================================
    //		Util Function
    //===============================================

    /// <summary>
    /// Displacement의 X/Y/Z 텍스트 박스에 값이 바뀌면 호출되는 핸들러
    /// </summary>
    void HandleTextInputChanged()
    {
        // Each axis is parsed on its own so that a field showing "--" for mixed values does not
        // block updates to the other axes.
        float x = 0, y = 0, z = 0;
        bool isX = false, isY = false, isZ = false;
        try
        {
            x = float.Parse(m_Input_Displacement_X.value);
            isX = true;
        }
        catch
        {
        }

        try
        {
            y = float.Parse(m_Input_Displacement_Y.value);
            isY = true;
        }
        catch
        {
        }

        try
        {
            z = float.Parse(m_Input_Displacement_Z.value);
            isZ = true;
        }
        catch
        {
        }

        //업데이트 시킬 버퍼교환효과 데이터 설정해두기 (undo/redo 위해)
        var dic = new Dictionary<string, object>();

        if (isX)
        {
            dic.Add("DisplacementX", x);
        }
        if (isY)
        {
            // The Y field is shown negated in UpdateContents, so the sign is flipped back here;
            // entering 5 stores -5.
            dic.Add("DisplacementY", -y); //y축은 반대
        }
        if (isZ)
        {
            dic.Add("DisplacementZ", z);
        }

        // If no field parses, nothing is sent and no empty undo entry is made.
        if (isX || isY || isZ)
        {
            // wrapper에 값 넘겨주기
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, dic);
        }
    }


    //===============================================
    //		Event Handler
    //===============================================

    /// <summary>
    /// 에디터에서 선택중인 버퍼교환 아이템 데이터가 변경될 경우 실행되는 이벤트 핸들러
    /// </summary>
    void HandleOnChangeCurrentBufferExchange()
    {
        //이전에 저장한 버퍼교환 데이터 리스트가 있으면
        if (CurrentBufferExchangeDataList != null)
        {
            //예전에 가리켰던 리스트에 있던 모든 Ins_BufferExchangeItemData 객체들 연결 해제
            for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
            {
                //현재 버퍼교환 아이템 데이터가 바뀔경우! 이전에 가리켰던 현재 버퍼교환 아이템 데이터 객체는 연결(복사) 해제
                CurrentBufferExchangeDataList[i].onDataChanged -= UpdateContents;
                // Unhooked from the old list before replacing it so old items stop refreshing this
                // panel.
                CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged -= UpdateContents;
            }
        }

        //현재 에디터에서 선택중인 버퍼교환 아이템 데이터 리스트! 값 백업
        CurrentBufferExchangeDataList = Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList;

        //UI 업데이트
        UpdateContents();

        //새로 선택된 버퍼교환아이템 리스트의 이벤트 연동
        if (CurrentBufferExchangeDataList != null)
        {
            // Subscribed after the refresh, covering both the item and its arrow so either change
            // redraws the panel.
            for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
            {
                //한번 객체를 복사했으면 이벤트 처리해주기
                CurrentBufferExchangeDataList[i].onDataChanged += UpdateContents;
                CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged += UpdateContents;
            }
        }
    }

    //===============================================
    //		Util Functions
    //===============================================

    /// <summary>
    /// 여러개의 버퍼교환 아이템(다중 선택) 속성창 UI view에 업데이트하기
    /// </summary>
    void UpdateContents()
    {
        //예외처리
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Count == 0)
        {
            return;
        }
        // An empty selection leaves the controls as they were.
        if (CurrentBufferExchangeDataList == null ||
            CurrentBufferExchangeDataList.Count == 0)
        {
            return;
        }

        //각 속성 값 저장해두기
        bool IsActivated = false; //버퍼교환 사용 여부

        bool Displacement_isSame = true;
        float DisplacementX = 0;
        float DisplacementY = 0;
        float DisplacementZ = 0;


        bool IsShowArrow = false; // '지시선전체표시' 여부

        Ins_StyleHelper.ArrowStyleT StartStyle = Ins_StyleHelper.ArrowStyleT.None; // 지시선 최초 스타일
        Ins_StyleHelper.ArrowStyleT EndStyle = Ins_StyleHelper.ArrowStyleT.None;  // 지시선 최종 스타일
        int Thickness = 4; // 지시선 선 굵기
        Color Color = Color.black; // 지시선 색상

        //모든 값 업데이트
        for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
        {
            //버퍼교환 사용 여부
            if (CurrentBufferExchangeDataList[i].IsActivated) IsActivated = CurrentBufferExchangeDataList[i].IsActivated;

            // The first item gives the shown values; later items are only compared with it to
            // detect differing displacements.
            if (i == 0)
            {
                DisplacementX = CurrentBufferExchangeDataList[i].DisplacementX;
                DisplacementY = CurrentBufferExchangeDataList[i].DisplacementY;
                DisplacementZ = CurrentBufferExchangeDataList[i].DisplacementZ;

                //StartStyle ~ Color는 0번째 인덱스에 해당하는 아이템의 값으로 보여줌.
                StartStyle = CurrentBufferExchangeDataList[i].ArrowItemData.StartStyle;
                EndStyle = CurrentBufferExchangeDataList[i].ArrowItemData.EndStyle;
                Thickness = CurrentBufferExchangeDataList[i].ArrowItemData.Thickness;
                Color = CurrentBufferExchangeDataList[i].ArrowItemData.Color;
            }
            else
            {
                // Exact float comparison: any difference in any axis shows all three fields as
                // "--".
                if (DisplacementX != CurrentBufferExchangeDataList[i].DisplacementX ||
                    DisplacementY != CurrentBufferExchangeDataList[i].DisplacementY ||
                    DisplacementZ != CurrentBufferExchangeDataList[i].DisplacementZ)
                {
                    Displacement_isSame = false;
                }
            }

            // '지시선전체표시' 설정 상태 변경 (하나라도 true면 true로 보여줌)
            if (CurrentBufferExchangeDataList[i].IsShowArrow) IsShowArrow = true;
        }

        // '버퍼교환 효과 설정/해제' 버튼의 텍스트/색상 변경
        if (!IsActivated)
        {
            // IsChecked drives the toggle in the click handler, so it must mirror whether any item
            // is active.
            m_Button.IsChecked = false;
            m_Label_Button.text = "Activate Buffer Exchange";
            m_Button.hover = m_Color_Hover_Normal;
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_Button.IsChecked = true;
            m_Label_Button.text = "Cancel Buffer Exchange";
            m_Button.hover = m_Color_Hover_Pressed;
            m_GameObject_Shadow.SetActive(false);
        }

        //Displacement UI 업데이트
        if (Displacement_isSame)
        {
            // Rounded to one decimal for display, for example 3.14159 becomes 3.1.
            m_Input_Displacement_X.value = "" + Mathf.RoundToInt(DisplacementX * 10) / 10f;
            // Y is shown negated to match the flip on input; a stored -2.46 shows as 2.5.
            m_Input_Displacement_Y.value = "" + (-Mathf.RoundToInt(DisplacementY * 10) / 10f);
            m_Input_Displacement_Z.value = "" + Mathf.RoundToInt(DisplacementZ * 10) / 10f;
        }
        else
        {
            m_Input_Displacement_X.value = "--";
            m_Input_Displacement_Y.value = "--";
            m_Input_Displacement_Z.value = "--";
        }


        // '지시선전체표시' 설정 상태 UI 업데이트
        if (IsShowArrow)
        {
            // Tab 0 means arrows shown; it is chosen if any selected item shows them.
            m_TabControl_ArrowVisible.SetActiveTab(0);
        }
        else
        {
            m_TabControl_ArrowVisible.SetActiveTab(1);
        }

        //Head UI 업데이트
        m_Sprite_StartHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(StartStyle);
        m_Sprite_EndHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(EndStyle);

        //Thickness UI 업데이트
        if (!m_Input_Thickness.isSelected)
        {
            m_Input_Thickness.Set("" + Thickness);
        }

        //Color UI 업데이트
        m_Sprite_Color.color = Color;
    }
}
