/*
 * Keeps a camera-angle panel in sync with the selected step, its callout step or its sub-model
 * preview, and writes angle changes back through BelleMexWrapper. The two public flags choose
 * which camera info is edited: IsForSubModelPreviewPreview is checked before
 * IsForCalloutStepPreview, and with neither set the step's own view is used. When the page view's
 * selection changes, HandleOnChangeCurrentStep moves the UpdateContents subscriptions to the newly
 * selected data. UpdateContents then copies the angles into the two fields and lights one of the
 * preset buttons. Preset clicks and field edits both go through RotateCameraOrientation, which
 * builds new info from the current one with replaced theta and fai and hands it to the wrapper.
 */
using UnityEngine;

public class Ins_PageDesign_StepPreviewProperties_CameraSetup : MonoBehaviour
{
    /// <summary>
    /// When true, reads and writes the step's SubModelPreviewCameraControlInfo; every branch checks
    /// it before IsForCalloutStepPreview, so it wins if both are set.
    /// </summary>
    public bool IsForSubModelPreviewPreview = false;
    /// <summary>
    /// When true, edits the selected callout step's camera info, and UpdateContents shows nothing
    /// until a callout step is selected.
    /// </summary>
    public bool IsForCalloutStepPreview = false;

    /// <summary>
    /// Preset buttons; once UpdateContents reaches its button block with neither field focused,
    /// exactly one of these or m_Custom is left pressed.
    /// </summary>
    public SBButton m_30;
    public SBButton m_45;
    public SBButton m_60;
    public SBButton m_90;

    public SBButton m_Custom;

    /// <summary>
    /// Going by the code, this field shows and writes the fai angle and m_cameraFaiTextField the
    /// theta angle: UpdateContents fills them crosswise and HandleRotateTextFieldChanged passes
    /// them crosswise, so each field keeps the same angle in both directions.
    /// </summary>
    public UIInput m_cameraThetaTextField;
    public UIInput m_cameraFaiTextField;

    /// <summary>
    /// Set from the page view's selection in HandleOnChangeCurrentStep; UpdateContents reads the
    /// selection directly instead of this field.
    /// </summary>
    Ins_PageDesign_StepItemMeta currentStepMeta;

    /// <summary>
    /// The step whose change events are subscribed, and the target of RotateCameraOrientation in
    /// step and sub-model mode.
    /// </summary>
    Ins_StepItemData currentStepData;

    /// <summary>
    /// Data of the selected callout step, or null when none is selected.
    /// </summary>
    Ins_CalloutStepItemData currentCalloutStepData;

    void Start()
    {
        // Runs before the handlers are wired so the panel starts out showing the current
        // selection.
        HandleOnChangeCurrentStep();

        EventDelegate.Add(m_30.onClick, HandleOnClick30);
        EventDelegate.Add(m_45.onClick, HandleOnClick45);
        EventDelegate.Add(m_60.onClick, HandleOnClick60);
        EventDelegate.Add(m_90.onClick, HandleOnClick90);
        EventDelegate.Add(m_Custom.onClick, HandleOnClickCustom);

        EventDelegate.Add(m_cameraThetaTextField.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_cameraFaiTextField.onChange, HandleRotateTextFieldChanged);

        // These are static events reached through the type, so OnDestroy must remove them or they
        // keep calling into the destroyed component.
        Ins_PageDesign_PageView.onChangedSelectingStep += HandleOnChangeCurrentStep;
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep += HandleOnChangeCurrentStep;
    }

    void OnDestroy()
    {
        Ins_PageDesign_PageView.onChangedSelectingStep -= HandleOnChangeCurrentStep;
        Ins_PageDesign_PageView.onChangedSelectingCalloutStep -= HandleOnChangeCurrentStep;

        // Also drops the data-change subscriptions that HandleOnChangeCurrentStep added.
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

    void HandleRotateTextFieldChanged()
    {
        // Each field is parsed separately and a failure is swallowed, so an empty or unparsable
        // field counts as 0; apostrophes are stripped first, so 45' reads as 45.
        float thetaDeg = 0;
        float faiDeg = 0;
        try
        {
            thetaDeg = float.Parse(m_cameraThetaTextField.value.Replace("\'", string.Empty));
        }
        catch { }
        try
        {
            faiDeg = float.Parse(m_cameraFaiTextField.value.Replace("\'", string.Empty));
        }
        catch { }

        // The fai field's number is passed as theta and the theta field's as fai: typing 20 in
        // m_cameraThetaTextField and 40 in m_cameraFaiTextField sends theta 40 and fai 20 degrees.
        RotateCameraOrientation(faiDeg, thetaDeg, true);
    }

    void HandleOnClick30()
    {
        // Each preset passes theta first and fai second, in degrees.
        RotateCameraOrientation(30, -30, true);
    }

    void HandleOnClick45()
    {
        RotateCameraOrientation(45, -30, true);
    }

    void HandleOnClick60()
    {
        RotateCameraOrientation(60, -30, true);
    }
    void HandleOnClick90()
    {
        RotateCameraOrientation(90, 0, true);
    }

    /// <summary>
    /// Changes no camera value; it only unlocks manual entry by restoring the field colliders and
    /// focusing the theta field, and that focus also keeps UpdateContents from overwriting the
    /// field or resetting the buttons.
    /// </summary>
    void HandleOnClickCustom()
    {
        m_30.IsChecked = false;
        m_45.IsChecked = false;
        m_60.IsChecked = false;
        m_90.IsChecked = false;
        m_Custom.IsChecked = true;

        m_30.SetState(SBButtonColor.State.Normal);
        m_45.SetState(SBButtonColor.State.Normal);
        m_60.SetState(SBButtonColor.State.Normal);
        m_90.SetState(SBButtonColor.State.Normal);
        m_Custom.SetState(SBButtonColor.State.Pressed);

        m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = true;
        m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = true;
        m_cameraFaiTextField.defaultColor = Color.white;
        m_cameraThetaTextField.defaultColor = Color.white;
        m_cameraThetaTextField.selectAllTextOnFocus = true;
        m_cameraThetaTextField.isSelected = true;
    }

    /// <summary>
    /// Set when camera info was not available; Update then calls UpdateContents on the next frame,
    /// and keeps retrying each frame until the info exists.
    /// </summary>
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
        // Works from the page view's current selection rather than from currentStepData.
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        var selectingMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        Ins_StepItemData itemData = null;

        itemData = selectingMeta.ContentsItemData as Ins_StepItemData;

        if (itemData == null)
        {
            return;
        }

        // In callout mode there is nothing to show until a callout step is selected.
        if(IsForCalloutStepPreview == true)
        {
            if (currentCalloutStepData == null)
                return; 
        }

        CameraControlInfo cameraControlInfo = null;
        if(IsForSubModelPreviewPreview == true)
        {
            cameraControlInfo = itemData.SubModelPreviewCameraControlInfo;
        }
        else if (IsForCalloutStepPreview == true)
        {
            cameraControlInfo = currentCalloutStepData.GetUsedCameraControlInfo();
        }
        else
        {
            cameraControlInfo = itemData.GetUsedCameraControlInfo();
        }

        // Info not ready yet: hand the refresh to Update for the next frame.
        if (cameraControlInfo == null)
        {
            IsNeedUpdateContents = true;
            return;
        }

        if (itemData != null)
        {
            // A focused field is not overwritten, so typing is not disturbed by the change events
            // its own edits cause. The '#.##' format drops trailing zeros, so 12.346 shows as
            // 12.35 and an angle of 0 shows as an empty field.
            if (m_cameraThetaTextField.isSelected == false)
                m_cameraThetaTextField.Set(string.Format("{0:#.##}", cameraControlInfo.fai * Define.Rad2Deg), notify: false);

            if (m_cameraFaiTextField.isSelected == false)
                m_cameraFaiTextField.Set(string.Format("{0:#.##}", cameraControlInfo.theta * Define.Rad2Deg), notify: false);

            // Buttons are rebuilt only when neither field has focus; while one is focused, the
            // Custom state set by HandleOnClickCustom stays.
            if (m_cameraFaiTextField.isSelected == false && m_cameraThetaTextField.isSelected == false)
            {
                m_30.IsChecked = false;
                m_45.IsChecked = false;
                m_60.IsChecked = false;
                m_90.IsChecked = false;
                m_Custom.IsChecked = false;

                m_30.SetState(SBButtonColor.State.Normal);
                m_45.SetState(SBButtonColor.State.Normal);
                m_60.SetState(SBButtonColor.State.Normal);
                m_90.SetState(SBButtonColor.State.Normal);
                m_Custom.SetState(SBButtonColor.State.Normal);

                // Fields are locked and greyed by default here, and only the Custom branch below
                // unlocks them.
                m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = false;
                m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = false;
                m_cameraFaiTextField.defaultColor = Color.gray;
                m_cameraThetaTextField.defaultColor = Color.gray;

                // The four constant pairs are tried in order with a 0.001 tolerance on both fai
                // and theta; the first match presses its button, and any other pair falls through
                // to Custom with editable fields.
                if (Vertex.FastApproximately(cameraControlInfo.fai, -0.5235988f, 0.001f) &&
                    Vertex.FastApproximately(cameraControlInfo.theta, 0.5235988f, 0.001f))
                {
                    m_30.IsChecked = true;
                    m_30.SetState(SBButtonColor.State.Pressed);

                }
                else if (Vertex.FastApproximately(cameraControlInfo.fai, -0.5235988f, 0.001f) &&
                         Vertex.FastApproximately(cameraControlInfo.theta, 0.7853982f, 0.001f))
                {
                    m_45.IsChecked = true;
                    m_45.SetState(SBButtonColor.State.Pressed);

                }
                else if (Vertex.FastApproximately(cameraControlInfo.fai, -0.5235988f, 0.001f) &&
                         Vertex.FastApproximately(cameraControlInfo.theta, 1.0471976f, 0.001f))
                {
                    m_60.IsChecked = true;
                    m_60.SetState(SBButtonColor.State.Pressed);

                }
                else if (Vertex.FastApproximately(cameraControlInfo.fai, 0, 0.001f) &&
                         Vertex.FastApproximately(cameraControlInfo.theta, 1.5707964f, 0.001f))
                {
                    m_90.IsChecked = true;
                    m_90.SetState(SBButtonColor.State.Pressed);
                }
                else
                {
                    m_Custom.IsChecked = true;
                    m_Custom.SetState(SBButtonColor.State.Pressed);

                    m_cameraThetaTextField.GetComponent<BoxCollider>().enabled = true;
                    m_cameraFaiTextField.GetComponent<BoxCollider>().enabled = true;
                    m_cameraFaiTextField.defaultColor = Color.white;
                    m_cameraThetaTextField.defaultColor = Color.white;
                }
            }
        }
        else
        {
            m_cameraThetaTextField.Set("0", false);
            m_cameraFaiTextField.Set("0", false);
        }
    }

    /// <summary>
    /// Unsubscribing before reassigning stops UpdateContents from being added twice to the same
    /// data or staying attached to data that is no longer selected.
    /// </summary>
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

        // With no selected step this returns after unsubscribing, leaving the old references set
        // but no longer listened to.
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

        // If the new contents are not step data, currentStepData keeps its previous value and is
        // subscribed again below.
        if (currentStepMeta.ContentsItemData is Ins_StepItemData)
            currentStepData = currentStepMeta.ContentsItemData as Ins_StepItemData;

        if (currentStepData != null)
        {
            currentStepData.onDataChanged += UpdateContents;
            currentStepData.onSubModelDataChanged += UpdateContents;
        }

        if(currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged += UpdateContents;
        }

        // Refreshes at once so the panel shows the new selection without waiting for a data
        // change.
        UpdateContents();
    }

    /// <summary>
    /// x becomes theta and y becomes fai; both arrive in degrees and are stored in radians.
    /// </summary>
    void RotateCameraOrientation(float x, float y, bool setToDegree = false)
    {
        CameraControlInfo srcCameraControllInfo;
        if (IsForSubModelPreviewPreview == true)
        {
            srcCameraControllInfo = currentStepData.SubModelPreviewCameraControlInfo;

        }
        else if (IsForCalloutStepPreview == true)
        {
            // While the callout step still uses its default, new info built from the default is
            // stored as its own CameraControlInfo before the used info is read.
            if (currentCalloutStepData.IsUseDefaultCameraControlInfo())
            {
                currentCalloutStepData.CameraControlInfo = new CameraControlInfo(currentCalloutStepData.DefaultCameraControlInfo);
            }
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

        // New info is built from the source and only theta and fai are replaced on it; this object
        // is what the wrapper receives.
        var cameraControlInfo = new CameraControlInfo(srcCameraControllInfo);

            cameraControlInfo.theta = x * Define.Deg2Rad;
            cameraControlInfo.fai = y * Define.Deg2Rad;

        if (IsForSubModelPreviewPreview == true)
        {
            // Sub-model and step modes pass currentStepData, while callout mode passes the page
            // view's current callout selection.
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeSubModelPreviewCameraControlInfo(currentStepData, cameraControlInfo, true);

        }
        else if (IsForCalloutStepPreview == true)
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeCallOutStepViewCameraControlInfo(Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData, cameraControlInfo, true);
        }
        else
        {
            BelleMexWrapper.Instance.Ins_PageDesign_StepItem_ChangeStepViewCameraControlInfo(currentStepData, cameraControlInfo, true);
        }
    }
}
