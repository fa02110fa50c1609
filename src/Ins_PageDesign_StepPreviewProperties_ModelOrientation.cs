/*
 * Keeps three rotation fields in sync with the model rotation stored in the camera info of the
 * selected step, its callout step or its sub-model preview, and writes edits back through
 * BelleMexWrapper. When the selection changes, the UpdateContents subscriptions move to the newly
 * chosen data, and UpdateContents shows rotationForModel_x, _y and _z in degrees. The four buttons
 * rotate relative to the current orientation, while typing in a field sets all three angles
 * absolutely; both paths go through RotateModel. A rotation of 90 degrees or more on x or y also
 * adds an image to the selected slot if that slot holds no image yet.
 */
using UnityEngine;

public class Ins_PageDesign_StepPreviewProperties_ModelOrientation : MonoBehaviour
{
    /// <summary>
    /// Checked before IsForCalloutStepPreview wherever both are tested, so it wins if both are set.
    /// </summary>
    public bool IsForSubModelPreviewPreview = false;
    public bool IsForCalloutStepPreview = false;

    public SBButton m_Rotate90C;
    public SBButton m_Rotate90CC;
    public SBButton m_Flip90C;
    public SBButton m_Flip90CC;

    public UIInput m_Input_X;
    public UIInput m_Input_Y;
    public UIInput m_Input_Z;

    Ins_PageDesign_StepItemMeta currentStepMeta;

    /// <summary>
    /// Reassigned on selection change and again on every UpdateContents call that gets past its
    /// first check; RotateModel acts on whatever it holds.
    /// </summary>
    Ins_StepItemData currentStepData;

    Ins_CalloutStepItemData currentCalloutStepData;

    void Start()
    {
        HandleOnChangeCurrentStep();
        EventDelegate.Add(m_Rotate90C.onClick, HandleRotate90C);
        EventDelegate.Add(m_Rotate90CC.onClick, HandleRotate90CC);
        EventDelegate.Add(m_Flip90C.onClick, HandleFlip90C);
        EventDelegate.Add(m_Flip90CC.onClick, HandleFlip90CC);
        EventDelegate.Add(m_Input_X.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_Input_Y.onChange, HandleRotateTextFieldChanged);
        EventDelegate.Add(m_Input_Z.onChange, HandleRotateTextFieldChanged);

        // Static page-view events; OnDestroy removes these subscriptions.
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

    void HandleRotateTextFieldChanged()
    {
        // Each axis defaults to 0 when its field is empty or fails to parse; apostrophes are
        // stripped before parsing.
        float x = 0;
        float y = 0;
        float z = 0;
        try
        {
            x = float.Parse(m_Input_X.value.Replace("\'", string.Empty));
        }
        catch { }
        try
        {
            y = float.Parse(m_Input_Y.value.Replace("\'", string.Empty));
        }
        catch { }
        try
        {
            z = float.Parse(m_Input_Z.value.Replace("\'", string.Empty));
        }
        catch { }
        // isSet true makes RotateModel store the typed angles as given instead of rotating from
        // the current orientation.
        RotateModel(x, y, z, true);
    }
    /// <summary>
    /// Set when camera info is not ready; Update retries UpdateContents on the next frame.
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
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        var selectingMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
        
        // Overwrites currentStepData from the current selection without touching the event
        // subscriptions, which HandleOnChangeCurrentStep manages.
        currentStepData = selectingMeta.ContentsItemData as Ins_StepItemData;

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

        // No info yet: retry from Update next frame.
        if (cameraControlInfo == null)
        {
            IsNeedUpdateContents = true;
            return;
        }

        if (currentStepData != null)
        {
            // Focused fields are left alone so typing is not overwritten; values show in degrees
            // with at most two decimals, and 0 shows as an empty field.
            if (m_Input_X.isSelected == false)
                m_Input_X.Set(string.Format("{0:#.##}", cameraControlInfo.rotationForModel_x * Define.Rad2Deg), notify: false);

            if (m_Input_Y.isSelected == false)
                m_Input_Y.Set(string.Format("{0:#.##}", cameraControlInfo.rotationForModel_y * Define.Rad2Deg), notify: false);

            if (m_Input_Z.isSelected == false)
                m_Input_Z.Set(string.Format("{0:#.##}", cameraControlInfo.rotationForModel_z * Define.Rad2Deg), notify: false);

                // Fields are drawn white whenever this block runs; nothing in this component greys
                // them.
                m_Input_Y.defaultColor = Color.white;
                m_Input_X.defaultColor = Color.white;
                m_Input_Z.defaultColor = Color.white;
        }
        else
        {
            m_Input_X.Set("0", false);
            m_Input_Y.Set("0", false);
            m_Input_Z.Set("0", false);
        }
    }

    void HandleOnChangeCurrentStep()
    {
        // Returns before any unsubscribing, so with no selected step the previous subscriptions
        // stay active.
        if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            return;

        currentStepMeta = Ins_PageDesign_PageView.Current.SelectingStepItemMeta;
                
        if (currentStepData != null)
        {
            currentStepData.onDataChanged -= UpdateContents;
            currentStepData.onSubModelDataChanged -= UpdateContents;
        }

        if (currentCalloutStepData != null)
        {
            currentCalloutStepData.onDataChanged -= UpdateContents;
        }

        if (Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta != null)
        {
            currentCalloutStepData = Ins_PageDesign_PageView.Current.SelectingCalloutStepItemMeta.ItemData;
        }
        else
        {
            currentCalloutStepData = null;
        }

        // Contents that are not step data leave currentStepData unchanged.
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

        UpdateContents();
    }

    void HandleRotate90C()
    {
        // Relative rotations in degrees as (x, y): the rotate buttons turn 90 degrees about y and
        // the flip buttons 90 degrees about x, so each one also triggers the flip-image check in
        // RotateModel.
        RotateModel(0, -90);
    }

    void HandleRotate90CC()
    {
        RotateModel(0, 90);
    }
    void HandleFlip90C()
    {
        RotateModel(90, 0);
    }
    void HandleFlip90CC()
    {
        RotateModel(-90, 0);
    }

    /// <summary>
    /// Adds the library image only when the selected slot holds no image item of any kind; with no
    /// selected slot it still calls AddImageFromLibraryToSelectingSlot.
    /// </summary>
    void AddFlipImageIfDoesNotExist()
    {
        bool b = false;
        if (Ins_PageDesign_PageView.Current.SelectingSlotMeta != null)
        {
            foreach (Ins_IPageDesign_ContentItemMeta m in Ins_PageDesign_PageView.Current.SelectingSlotMeta.Contents.ContentsList)
            {
                if (m is Ins_PageDesign_ImageItemMeta)
                {
                    b = true;
                    break;
                }
            }
        }
        if(b==false)
        {
            Ins_PageDesign_PageView.Current.AddImageFromLibraryToSelectingSlot("ins-img-flip", 0.25f, false, 0.9f, 0.5f);
        }

    }

    void RotateModel(float x, float y, float z = 0, bool isSet = false)
    {
        // Both bounds are inclusive and z is not checked, so a typed x of 90 adds the image but a
        // z of 180 does not.
        if(x >= 90 || x <= -90 || y >= 90 || y <= -90)
        {
            AddFlipImageIfDoesNotExist();
        }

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

        // Nothing is sent when no camera info exists.
        if (srcCameraControllInfo == null)
        {
            return;
        }

        {
            var cameraControlInfo = new CameraControlInfo(srcCameraControllInfo);
            if (isSet == false)
            {
                // Relative mode: the stored radians become a quaternion, the new rotation is
                // multiplied on the left so it applies after the existing one, and the result is
                // read back as Euler angles. Unity returns eulerAngles in the 0 to 360 range, so
                // from a zero orientation Rotate90C's (0, -90) stores y as 270 degrees in radians,
                // not -90.
                Quaternion quat = Quaternion.Euler(srcCameraControllInfo.rotationForModel_x * Define.Rad2Deg, srcCameraControllInfo.rotationForModel_y * Define.Rad2Deg, srcCameraControllInfo.rotationForModel_z * Define.Rad2Deg);
                quat = Quaternion.Euler(x, y, z) * quat;
                Vector3 euler = quat.eulerAngles;
                cameraControlInfo.rotationForModel_x = euler.x * Define.Deg2Rad;
                cameraControlInfo.rotationForModel_y = euler.y * Define.Deg2Rad;
                cameraControlInfo.rotationForModel_z = euler.z * Define.Deg2Rad;
            }
            else
            {
                // Absolute mode: the typed degrees are stored directly, converted to radians.
                cameraControlInfo.rotationForModel_x = x * Define.Deg2Rad;
                cameraControlInfo.rotationForModel_y = y * Define.Deg2Rad;
                cameraControlInfo.rotationForModel_z = z * Define.Deg2Rad;
            }

            // Callout mode passes the page view's current callout selection rather than
            // currentCalloutStepData.
            if (IsForSubModelPreviewPreview == true)
            {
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
}
