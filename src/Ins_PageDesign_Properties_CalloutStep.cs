using UnityEngine;


/// <summary>
/// Instruction 에디터 창 > 모델뷰 화면 > 설계뷰페이지 > 속성패널 내 CalloutStep 속성 UI 컨트롤러
/// </summary>
public class Ins_PageDesign_Properties_CalloutStep : MonoBehaviour
{
    //===============================================
    //		Inspector UI Member Variables
    //===============================================

    public SBButton m_Button;                           // 현재뷰 변경 버튼

    public UILabel m_Label_Button;                      // 스텝뷰 변경/취소 라벨
    public Color m_Color_Hover_Normal;                  // 스텝뷰 변경/취소 라벨의 Hover Color
    public Color m_Color_Hover_Pressed;                 // 스텝뷰 변경/취소 라벨의 Pressed Color

    public GameObject m_GameObject_Shadow;              // 스텝뷰가 변경되지 않았을 경우만 보이는 셰도우 게임 오브젝트


    //===============================================
    //		Private Properties
    //===============================================

    /// <summary>
    /// 현재 에디터에서 선택중인 캘롯 스텝 아이템의 데이터 오브젝트
    /// </summary>
    private Ins_CalloutStepItemData CurrentCalloutStepData { get; set; }

    //===============================================
    //		Monobehaviour Callbacks
    //===============================================


    /// <summary>
    /// 최초 초기화
    /// </summary>
    void Start()
    {
        //UI 업데이트
        UpdateContents();

        //스텝뷰 변경 버튼 관련 이벤트 작성
        EventDelegate.Add(m_Button.onClick, () =>
        {
            //예외 처리
            if (Ins_PageDesign_PageView.Current == null ||
                Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null ||
                Ins_PageDesign_PageView.Current.SelectingCallOutItemMeta == null ||
                Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == null
            )
            {
                // Every level of the selection must exist before the camera view can change.
                return;
            }

            //예외 처리
            if (CurrentCalloutStepData == null)
            {
                return;
            }

            // The default state copies the parent callout's camera info into the step, so it gets
            // its own view to edit.
            if (CurrentCalloutStepData.IsUseDefaultCameraControlInfo())
            {
                //새로운 캘롯스텝 아이템 카메라 컨트롤 정보 변경
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(
                    CurrentCalloutStepData, new CameraControlInfo(CurrentCalloutStepData.ParentCalloutItemData.GetCameraControlInfo(CurrentCalloutStepData))
                );
            }
            else  //캘롯 스텝이 자체 카메라 컨트롤 정보를 갖고 있는 경우!
            {
                //부모 캘롯 아이템의 정보 가져와서 값 동기화 시켜주기

                //새로운 캘롯스텝 아이템 카메라 컨트롤 정보 변경
                BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(
                    CurrentCalloutStepData, null //null로 박아두면 api에서 부모 캘롯 아이템 가져와서 초기화시켜줌
                );
            }

            //업데이트 UI
            UpdateContents();

            //설정/해제 라벨의 Hover Color 리셋
            m_Button.UpdateColor();
        });

        //에디터에서 선택중인 캘롯 스텝 아이템 데이터 변경되는 이벤트 연동
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep += HandleOnChangeCurrentCalloutStep;
    }

    /// <summary>
    /// OnDestroy() 이벤트 핸들러
    /// </summary>
    void OnDestroy()
    {
        //꼭 삭제해줘야 한다 !!
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep -= HandleOnChangeCurrentCalloutStep;
    }

    //===============================================
    //		Event Handlers
    //===============================================

    /// <summary>
    /// 에디터에서 선택중인 캘롯 스텝 아이템 데이터가 변경될 경우 실행되는 이벤트 핸들러
    /// </summary>
    void HandleOnChangeCurrentCalloutStep()
    {
        //현재 에디터에서 선택중인 캘롯 스텝 아이템 데이터 변경시 에디터 창 내용 업데이트
        UpdateContents();
    }

    //===============================================
    //		Util Functions
    //===============================================

    /// <summary>
    /// 스텝뷰 변경 버튼, 텍스트 업데이트
    /// </summary>
    void UpdateContents()
    {
        //예외처리
        if (Ins_PageDesign_PageView.Current == null ||
            Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta == null)
        {
            // Without a selected callout step the button keeps its last state and
            // CurrentCalloutStepData is not updated.
            return;
        }

        //현재 에디터에서 선택중인 캘롯 스텝 아이템 오브젝트 참조하기
        CurrentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;

        //예외처리
        if (CurrentCalloutStepData == null)
        {
            return;
        }

        //현재 선택중인 캘롯 스텝 아이템에 변경된 뷰 데이터가 있는지 확인
        if (CurrentCalloutStepData.IsUseDefaultCameraControlInfo())
        {
            // Unchecked means the step still uses its parent's view, so the button offers to
            // create its own.
            m_Button.IsChecked = false;
            m_Label_Button.text = "Change Step View";
            m_Button.hover = m_Color_Hover_Normal;
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_Button.IsChecked = true;
            m_Label_Button.text = "Cancel Step View Change";
            m_Button.hover = m_Color_Hover_Pressed;
            m_GameObject_Shadow.SetActive(false);
        }
    }
}
