/*
 * Edits a step's orthographic zoom, stored as NormalizedOrthoScale, through a percentage text
 * field and a slider that show the same value. The slider holds half the scale, so a slider value
 * of 0.5 means 100% and 1 means 200%, while the field accepts up to 1000%. Moving the slider
 * rewrites the field with notification, and every field change goes through
 * HandleStepScaleChanged, which clamps the value, re-syncs the slider and sends changed info to
 * BelleMexWrapper. The two public flags pick the step, callout step or sub-model preview info,
 * with the sub-model flag checked first.
 */
using UnityEngine;

public class Ins_PageDesign_StepProperties_StepScale : MonoBehaviour
{
    public bool IsForSubModelPreviewPreview = false;
    public bool IsForCalloutStepPreview = false;

    public UIInput m_InputTextField;
    public UISlider m_Slider;

    Ins_PageDesign_StepItemMeta currentStepMeta;

    Ins_StepItemData currentStepData;

    Ins_CalloutStepItemData currentCalloutStepData;

    void Start()
    {
        // Started explicitly so the slider is set up before HandleOnChangeCurrentStep writes to
        // it; UpdateContents still checks IsUpdated and retries if it is not.
        m_Slider.Start();

        HandleOnChangeCurrentStep();

        EventDelegate.Add(m_InputTextField.onChange, HandleStepScaleChanged);
        EventDelegate.Add(m_Slider.onChange, HandleSliderValueChanged);
        
        Ins_PageDesign_PageView.onChangedSelectingStep += HandleOnChangeCurrentStep;
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep += HandleOnChangeCurrentStep;
    }

    void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingStep -= HandleOnChangeCurrentStep;
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep -= HandleOnChangeCurrentStep;

        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }

        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }
    }

    bool IsNeedUpdateContents { get; set; }
    void Update()
    {
        if (IsNeedUpdateContents)
        {
            IsNeedUpdateContents = false;
            UpdateContents();
        }
    }

    void UpdateContents()
    {
        // Works from the stored currentStepData, not from the page view's selection.
        if (currentStepData == null)
        {
            return;
        }

        if (IsForCalloutStepPreview == true)
        {
            if (currentCalloutStepData == null)
                return;
        }

        CameraControlInfo cameraControlInfo = null;
        if (IsForSubModelPreviewPreview == true)
        {
            cameraControlInfo = currentStepData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview == true)
        {
            cameraControlInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            cameraControlInfo = currentStepData.GetUsedCameraControlInfo();
        }

        if (cameraControlInfo == null)
        {
            IsNeedUpdateContents = true;
            return;
        }

        // The '{0:#}%' format rounds to a whole percent, so a scale of 1.5 shows as 150%.
        if (m_InputTextField.isSelected == false)
            m_InputTextField.Set(string.Format("{0:#}%", cameraControlInfo.NormalizedOrthoScale * 100.0f), false);

        // Until the slider reports IsUpdated, the refresh is retried each frame from Update; the
        // slider gets half the scale and is set without notification.
        if (m_Slider.IsUpdated)
        {
            m_Slider.Set(cameraControlInfo.NormalizedOrthoScale / 2.0f, false);
        }
        else
        {
            IsNeedUpdateContents = true;
        }
    }
    void HandleOnChangeCurrentStep()
    {
        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }

        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }

        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        currentStepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;

        if(Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta != null)
        {
            currentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;
        }
        else
        {
            currentCalloutStepData = null;
        }

        // Contents that are not step data clear currentStepData, so UpdateContents and
        // HandleStepScaleChanged do nothing for them.
        if (currentStepMeta.ContentsItemData is Ins_StepItemData)
            currentStepData = currentStepMeta.ContentsItemData as Ins_StepItemData;
        else
            currentStepData = null;

        if (currentStepData != null)
        {
            currentStepData.onDataChanged += UpdateContents;
            currentStepData.onSubModelDataChanged += UpdateContents;
        }

        if(currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged += UpdateContents;
        }
        UpdateContents();
    }

    /// <summary>
    /// Maps the slider back to a percentage, e.g. 0.75 × 2 × 100 gives 150%, and sets it with
    /// notification so HandleStepScaleChanged applies it; skipped while the field has focus.
    /// </summary>
    void HandleSliderValueChanged()
    {
        if (m_InputTextField.isSelected == false)
            m_InputTextField.Set(string.Format("{0:#}%", m_Slider.value * 2.0f * 100.0f), true);
    }

    void HandleStepScaleChanged()
    {
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        // Apply value
        float stepScale = 1.0f;

        // Parsing rules: the % sign is removed, an empty field means 0 (raised to 0.1 below), an
        // unparsable one means 1, and anything above 1000% is capped at 10. For example '5%' gives
        // 0.05, which becomes 0.1, and '2500' gives 10.
        try
        {
            string s = m_InputTextField.value.Replace("%", string.Empty);
            if (string.IsNullOrEmpty(s))
            {
                stepScale = 0;
            }
            else
            {
                stepScale = Mathf.Min(float.Parse(s) / 100.0f, 10f);
            }
        }
        catch { stepScale = 1.0f; }

        if (currentStepData == null)
        {
            return;
        }

        if (IsForCalloutStepPreview == true)
        {
            if (currentCalloutStepData == null)
                return;
        }

        CameraControlInfo srcCameraControllInfo;

        if (IsForSubModelPreviewPreview == true)
        {
            srcCameraControllInfo = currentStepData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview == true)
        {
            // The default is stored as the callout step's own info before the equality check
            // below, so that stays even when no change is sent.
            if (currentCalloutStepData.IsUseDefaultCameraControlInfo())
            {
                currentCalloutStepData.CameraControlInfo = new CameraControlInfo(currentCalloutStepData.DefaultCameraControlInfo);
            }
            // Apply changed orientations
            srcCameraControllInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            if (currentStepData.IsUseDefaultCameraControlInfo())
            {
                currentStepData.CameraControlInfo = new CameraControlInfo(currentStepData.DefaultCameraControlInfo);
            }
            // Apply changed orientations
            srcCameraControllInfo = currentStepData.GetUsedCameraControlInfo();
        }

        if (srcCameraControllInfo == null)
            return;


        var cameraControlInfo = new CameraControlInfo(srcCameraControllInfo);
        {
            // The 0.1 lower bound (10%) applies after parsing, so the scale written ranges from
            // 0.1 to 10.
            if (stepScale < 0.1f)
                stepScale = 0.1f;
            cameraControlInfo.NormalizedOrthoScale = stepScale;
        }

        // Keeps the slider at half the scale; the comparison avoids reassigning an unchanged
        // value.
        if (m_Slider.value != cameraControlInfo.NormalizedOrthoScale / 2.0f)
            m_Slider.value = cameraControlInfo.NormalizedOrthoScale / 2.0f;

        // No wrapper call when the scale is unchanged, for example when the text set by
        // HandleSliderValueChanged parses back to the current scale.
        if (cameraControlInfo.NormalizedOrthoScale == srcCameraControllInfo.NormalizedOrthoScale)
        {
            return;
        }

        // Callout mode passes the page view's current callout selection rather than
        // currentCalloutStepData.
        if (IsForSubModelPreviewPreview == true)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo(currentStepData, cameraControlInfo, true);
        }
        else if(IsForCalloutStepPreview == true)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData, cameraControlInfo, true);
        }
        else
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(currentStepData, cameraControlInfo, true);
        }

    }

}
