/*
 * Binds a render-settings panel for animations to shared preference objects: RenderPrefAnim
 * (reached through Pref) and RenderPref. initComponenets pushes stored values into the widgets
 * through the Update* methods. initEventListener attaches handlers that write edited values back
 * to the preferences and call the matching Update* method to redraw. Camera fields drive the
 * OrbitControl directly, converting degrees to and from radians and a pan offset to and from a
 * target position around the model's bounds center. Floor colors reach the renderer only through
 * onChangeFloorColor subscribers, and finishing any section's collapse tween reflows the flow and
 * scroll view.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class RenderImage_Contents_Animation : MonoBehaviour
{
    /// <summary>
    /// Signature of onChangeFloorColor subscribers. They receive either a candidate color while
    /// picking or the color that is now in effect.
    /// </summary>
    public delegate void ColorDelegate(Color color);

    /// <summary>
    /// Scale between the 0..1 intensity slider and the stored light intensity. Because it is 1,
    /// slider value and intensity are equal. It is also the intensity restored when the light type
    /// changes, and the cap for the slider position in UpdateLight.
    /// </summary>
    private const float LIGHT_INTENSITY_SLIDER_MAX = 1f;

    /// <summary>
    /// Raised with live picker colors, with the previous color on cancel, with a chosen favorite,
    /// and with the stored color after every UpdateFloorColor. This component only changes widget
    /// tints itself.
    /// </summary>
    public ColorDelegate onChangeFloorColor;

    /// <summary>
    /// Reflowed, together with the scroll view below, whenever a section's collapse tween finishes.
    /// </summary>
    public UIFlow m_Flow;
    public UIScrollView m_ScrollView;
    public Camera m_camera;
    /// <summary>
    /// Holds the camera state edited here: fai and theta in radians, ZoomScale, TargetPos, and
    /// IsNeedToSetTransform to request a re-apply.
    /// </summary>
    public OrbitControl m_orbitControl;
    /// <summary>
    /// Its onChangePreview event refreshes the camera fields, and its camera decides whether field
    /// of view is blocked.
    /// </summary>
    public RenderImage_Preview m_preview;

    #region Quality

    [Header("Quality")]
    public CollapsableWidget m_settings_Quality;
    [Space(10)]

    #endregion

    #region Effects

    [Header("Effects")]
    public CollapsableWidget m_settings_Effects;

    #region RenderQualiyt
    [Header("Render Quality")]
    public CollapsableWidget m_settings_RenderQuality;
    /// <summary>
    /// Tabs 0 to 3 map to Medium, High, VeryHigh and Custom. The samples input accepts edits only
    /// on tab 3; on other tabs the blocked sprite covers it.
    /// </summary>
    public SBTabControl m_RenderQuality;
    public UIInput m_RenderSamplesInput;
    public UISprite m_RenderSamplesBlocked;
    #endregion

    #region Background
    [Header("Background")]
    public CollapsableWidget m_settings_Background;

    public UISprite m_FloorColorTile;
    /// <summary>
    /// Every child except the last is a favorite slot, in the same order as
    /// RenderPref.Eyesight_FloorColorFav.
    /// </summary>
    public UIFlow m_FloorColorFavFlow;
    public SBButton m_FloorColorFavAdd;
    /// <summary>
    /// Shown when the floor color's alpha is 0, or when AdjustFloorColor finds a transparent png
    /// output.
    /// </summary>
    public UISprite m_BackgroundBlocked;
    #endregion Background

    #region Lights
    [Header("Lights")]
    public SBPopupListRoot m_LightType;
    public SBPopupListRoot m_LightPosition;
    public UIInput m_LightRotX;
    public UIInput m_LightRotY;
    public UISprite m_LightDefaultBlocked;
    public UISprite m_LightPositionBlocked;
    /// <summary>
    /// Runs 0..1 and maps to intensity through LIGHT_INTENSITY_SLIDER_MAX. The text input beside it
    /// can hold values above the slider's end.
    /// </summary>
    public UISlider m_LightIntensitySlider;
    public UIInput m_LightIntensityInput;
    #endregion Lights
    #endregion

    #region Device
    [Header("Device")]
    public CollapsableWidget m_settings_Device;
    /// <summary>
    /// Tab 1 means the GPU is used and tab 0 means it is not.
    /// </summary>
    public SBTabControl m_Device;
    public UISprite m_DeviceShadow;
    /// <summary>
    /// GPU driver notice. It is shown at most once, controlled by
    /// Eyesight_IsShownGPUDriverUpdateNoti, and hidden by the next click anywhere.
    /// </summary>
    public UIWidget m_GPUDriverNoti;
    #endregion

    #region Camera Setup
    [Header("Camera Setup")]
    public CollapsableWidget m_settings_CameraSetup;
    /// <summary>
    /// The tab index is cast straight to CameraPresetT, so the tab order must match the enum order.
    /// </summary>
    public SBTabControl m_CameraPresetTabControl;
    public UISprite m_CameraRotBlocked;
    /// <summary>
    /// Rotation inputs take degrees; they are stored in the orbit control in radians.
    /// </summary>
    public UIInput m_CameraRotX;
    public UIInput m_CameraRotY;
    /// <summary>
    /// Pan inputs are offsets from the model bounds center, measured along the orbit camera's right
    /// and up axes.
    /// </summary>
    public UIInput m_CameraPanX;
    public UIInput m_CameraPanY;
    public UIInput m_CameraZoomScale;
    public UIInput m_CameraFieldOfView;
    public UISprite m_CameraFieldOfViewBlocked;
    #endregion

    #region Material Effects
    [Header("Material Effects")]
    public CollapsableWidget m_settings_MaterialEffects;

    /// <summary>
    /// Compact status row shown only while Material Effects is collapsed. Its three buttons flip
    /// the same flags as the expanded on/off tabs.
    /// </summary>
    public UIWidget m_MaterialEffectsStatus;
    public SBButton m_MaterialEffectsStatusStudLogo;
    public SBButton m_MaterialEffectsStatusUV;
    public SBButton m_MaterialEffectsStatusScratches;
    [Space(5)]
    public SBTabControl m_StudLogoOnOff;
    public SBTabControl m_UVDegradationOnOff;
    /// <summary>
    /// Min/max pairs accept any float while typing. On deselect, OnDeselectMinMaxInput forces min
    /// into 0..1 and max into min..1.
    /// </summary>
    public UIInput m_UVDegradationMin;
    public UIInput m_UVDegradationMax;
    public SBTabControl m_ScratchesOnOff;
    public UIInput m_ScratchesMin;
    public UIInput m_ScratchesMax;

    #endregion

    #region Animation Controls

    [Header("Animation Controls")]
    public SBTabControl m_Anim_FPS;
    public UIInput m_Anim_Duration;
    public SBTabControl m_Anim_IsShowBuildingSeq;
    public SBTabControl m_Anim_BuildingSeqType;
    /// <summary>
    /// Slider value is Anim_BuildingSeqRatio, the share of Anim_Duration spent on the building
    /// sequence.
    /// </summary>
    public UISlider m_Anim_BuildingSeq_Slider;
    /// <summary>
    /// Each label/input pair shows only one at a time. Clicking the label swaps in the input, and
    /// deselecting the input swaps the label back.
    /// </summary>
    public UILabel m_Anim_BuildingSeq_SequenceLabel;
    public UIInput m_Anim_BuildingSeq_SequenceInput;
    public UILabel m_Anim_BuildingSeq_CompletedLabel;
    public UIInput m_Anim_BuildingSeq_CompletedInput;
    public SBButton m_Anim_BuildingSeq_BrickFalling;
    public SBTabControl m_Anim_IsShowRotation;
    public UIInput m_Anim_RotationSpeed;
    public SBButton m_Anim_RotationDir_CW;
    public SBButton m_Anim_RotationDir_CCW;

    #endregion

    #region Private Members

    /// <summary>
    /// Favorite slot objects, collected in child order from m_FloorColorFavFlow. A slot's index
    /// here matches its index in the stored favorites list.
    /// </summary>
    private List<GameObject> m_FloorColorFavItems = new List<GameObject>();
    /// <summary>
    /// Index of the highlighted favorite slot; -1 means none is selected.
    /// </summary>
    private int m_FloorColorFavSelectedIndex = -1;
    #endregion

    private RenderPrefAnim Pref
    {
        get { return RenderPrefAnim.Instance; }
    }

    // Use this for initialization
    void Start()
    {
        // initEventListener loops over m_FloorColorFavItems, so initComponenets must fill that
        // list before the listeners are attached.
        initComponenets();
        initEventListener();
    }

    void OnEnable()
    {
        // Refreshes every widget from the preferences each time the panel becomes active. Unity
        // runs OnEnable before Start on the first activation.
        initComponenets();
    }

    /// <summary>
    /// Subscribed to each section's onFinishTween; the collapse state is ignored. The flow is
    /// repositioned first so the scroll view's recomputed bounds see the new layout.
    /// </summary>
    protected void handleChildCollapsableWidgetChanged(bool state)
    {
        m_Flow.Reposition();
        m_ScrollView.InvalidateBounds();
        m_ScrollView.UpdatePosition();
    }

    private void initComponenets()
    {
        UpdateRenderQuality();

        // The last child is excluded, so only favorite slots are collected.
        int childCount = m_FloorColorFavFlow.transform.childCount - 1;
        for (int i = 0; i < childCount; i++)
        {
            GameObject item = m_FloorColorFavFlow.transform.GetChild(i).gameObject;
            m_FloorColorFavItems.Add(item);
        }
        UpdateFloorColor();

        UpdateLight();

        UpdateDevice();

        UpdateCameraSetup();

        UpdateMaterialEffects();

        UpdateAnimation();

        //Building Sequence
        m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(true);
        m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(false);
        m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(true);
        m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(false);
    }

    private void initEventListener()
    {
        #region Quality
        // Tab 0 is Medium, 1 is High, 2 is VeryHigh, and any other index is Custom.
        // UpdateRenderQuality then reselects the tab and refreshes the samples field.
        m_RenderQuality.onActived += delegate (int index)
        {
            if (index == 0)
            {
                RenderPrefAnim.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Medium;
            }
            else if (index == 1)
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.High;
            }
            else if (index == 2)
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.VeryHigh;
            }
            else
            {
                Pref.Eyesight_RenderQuality = RenderPref.RenderQualityT.Custom;
            }

            UpdateRenderQuality();
        };
        // Edits are stored only on the Custom tab. This keeps the preset sample counts that
        // UpdateRenderQuality writes into the field out of Eyesight_RenderSamplesCustom. Text that
        // is not an integer is ignored.
        m_RenderSamplesInput.onChange.Add(new EventDelegate(delegate
        {
            if (m_RenderQuality.ActivedTabIndex != 3)
            {
                return;
            }

            int value;
            if (int.TryParse(m_RenderSamplesInput.value, out value))
            {
                Pref.Eyesight_RenderSamplesCustom = value;
            }
        }));
        #endregion

        #region Render Background

        // Floor color
        RenderPref renderPref = RenderPref.Instance;
        // Opens a color picker seeded with the stored floor color. Picker moves are previewed
        // through onChangeFloorColor, OK stores the color and tints the tile, and Cancel re-sends
        // the color from before. The favorite highlight is cleared because the tile no longer
        // shows a favorite.
        m_FloorColorTile.GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            // Captured before the dialog opens, so Cancel can restore it even after many live
            // changes.
            Color prevColor = renderPref.Eyesight_FloorColor;
            ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);

            dialog.onColorChange += delegate (Color color)
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(color);
                }
            };
            dialog.onOkay += delegate (Color color)
            {
                renderPref.Eyesight_FloorColor = color;
                m_FloorColorTile.color = color;
            };
            dialog.onCancel += delegate
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(prevColor);
                }
            };

            if (m_FloorColorFavSelectedIndex != -1)
            {
                m_FloorColorFavItems[m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject.SetActive(false);
            }
            m_FloorColorFavSelectedIndex = -1;
        };
        // Saves the tile's current color as a new favorite and selects it. UpdateFloorColor then
        // redraws the slots and hides the add button once every slot is filled.
        m_FloorColorFavAdd.onClick.Add(new EventDelegate(delegate
        {
            Color color = m_FloorColorTile.color;

            renderPref.Add_Eyesight_FloorColorFav(color);
            // The new favorite is last. For example, adding a third favorite makes Count 3 and
            // selects index 2.
            m_FloorColorFavSelectedIndex = renderPref.Eyesight_FloorColorFav.Count - 1;

            UpdateFloorColor();
        }));
        foreach (var item in m_FloorColorFavItems)
        {
            var tempItem = item;
            // Assigned with '=', which replaces any earlier click handler. OnClickFavColor
            // recovers the slot index by looking up the clicked object in m_FloorColorFavItems.
            item.GetComponent<UIEventListener>().onClick = OnClickFavColor;
        }

        m_BackgroundBlocked.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                UITooltip.Show("Not supported for the selected file format (transparent background png).");
            }
            else
            {
                UITooltip.Hide();
            }
        };
        #endregion
        #region Lights

        // Picking a light type resets both light rotations to 0 and the intensity to
        // LIGHT_INTENSITY_SLIDER_MAX before redrawing.
        m_LightType.onSelectMenuItem = delegate (SBMenuItem menuItem)
        {
            // System.Enum.Parse throws if mValue names no LightT_Eyesight member.
            var type = (RenderPref.LightT_Eyesight)System.Enum.Parse(typeof(RenderPref.LightT_Eyesight), menuItem.mValue, true);
            Pref.Eyesight_LightType = type;

            Pref.Eyesight_LightRotX = 0f;
            Pref.Eyesight_LightRotY = 0f;
            Pref.Eyesight_LightIntensity = LIGHT_INTENSITY_SLIDER_MAX;

            UpdateLight();
        };
        // Stores the chosen position preset. UpdateLight shows it only for the Building and
        // Mechanic light types.
        m_LightPosition.onSelectMenuItem = delegate (SBMenuItem menuItem)
        {
            var preset = (RenderPref.LightPositionT)System.Enum.Parse(typeof(RenderPref.LightPositionT), menuItem.mValue, true);
            Pref.Eyesight_LightPositoinType = preset;

            UpdateLight();
        };
        // Unparsable text is ignored, so the stored rotation keeps its last valid value.
        // UpdateLight skips focused inputs, so the user's typing is not overwritten.
        m_LightRotX.onChange.Add(new EventDelegate(delegate ()
        {
            float value;
            if (float.TryParse(m_LightRotX.value, out value))
            {
                Pref.Eyesight_LightRotX = value;
                UpdateLight();
            }
        }));
        m_LightRotY.onChange.Add(new EventDelegate(delegate ()
        {
            float value;
            if (float.TryParse(m_LightRotY.value, out value))
            {
                Pref.Eyesight_LightRotY = value;
                UpdateLight();
            }
        }));
        // Slider 0.4 becomes intensity 0.4 × 1 = 0.4.
        m_LightIntensitySlider.onChange.Add(new EventDelegate(delegate ()
        {
            Pref.Eyesight_LightIntensity = LIGHT_INTENSITY_SLIDER_MAX * m_LightIntensitySlider.value;
            UpdateLight();
        }));
        // Typed values may exceed the slider's range. For example, 1.6 is stored as is, while
        // UpdateLight pins the slider at its end.
        m_LightIntensityInput.onChange.Add(new EventDelegate(delegate ()
        {
            float value;
            if (float.TryParse(m_LightIntensityInput.value, out value))
            {
                Pref.Eyesight_LightIntensity = value;
                UpdateLight();
            }
        }));

        #endregion

        #region Device

        // Assigned with '='. UpdateDevice may force the GPU flag back to false and reset the tab
        // on unsupported systems.
        m_Device.onActived = delegate (int index)
        {
            Pref.Eyesight_IsUseGPU = (index == 1);
            UpdateDevice();
        };
        // The tooltip text depends on whether the platform is macOS.
        m_DeviceShadow.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                if (BelleMex.IsMac)
                {
                    UITooltip.Show("GPU option is available only for Windows (NVIDIA).");
                }
                else
                {
                    UITooltip.Show("GPU option is available only for NVIDIA graphics cards.");
                }
            }
            else
            {
                UITooltip.Hide();
            }
        };
        #endregion Device

        #region Camera Setup

        // Refreshes the camera fields after preview changes, but only while this panel is active
        // and enabled.
        m_preview.onChangePreview += delegate
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            UpdateCameraSetup();
        };

        m_CameraPresetTabControl.onActived += delegate (int index)
        {
            // Relies on the tab order matching CameraPresetT.
            RenderPref.CameraPresetT preset = (RenderPref.CameraPresetT)index;
            RenderPref.Instance.Eyesight_CameraPreset = preset;
            m_CameraPresetTabControl.SetActiveTab((int)preset, false);

            // Rotation inputs stay editable only for the Custom preset.
            m_CameraRotBlocked.gameObject.SetActive(preset != RenderPref.CameraPresetT.Custom);

            float fai;
            float theta;
            // Custom keeps the orbit's current angles. Every other preset uses fixed angles from
            // the switch below.
            if (preset == RenderPref.CameraPresetT.Custom)
            {
                fai = m_orbitControl.fai;
                theta = m_orbitControl.theta;
            }
            else
            {
                switch (preset)
                {
                    case RenderPref.CameraPresetT.Rot30:
                        {
                            // Rot30, Rot45 and Rot60 share fai = -30°; for example, Rot45 gives
                            // fai ≈ -0.5236 rad and theta ≈ 0.7854 rad.
                            fai = -30f * Mathf.Deg2Rad;
                            theta = 30f * Mathf.Deg2Rad;
                        }
                        break;
                    case RenderPref.CameraPresetT.Rot45:
                        {
                            fai = -30f * Mathf.Deg2Rad;
                            theta = 45f * Mathf.Deg2Rad;
                        }
                        break;
                    case RenderPref.CameraPresetT.Rot60:
                        {
                            fai = -30f * Mathf.Deg2Rad;
                            theta = 60f * Mathf.Deg2Rad;
                        }
                        break;
                    // Any preset value not matched above falls through to the Rot90 angles: fai 0,
                    // theta 90°.
                    default:
                    case RenderPref.CameraPresetT.Rot90:
                        {
                            fai = 0;
                            theta = 90f * Mathf.Deg2Rad;
                        }
                        break;
                }
            }
            // Applying the angles also recomputes the target, so the current pan values still hold
            // in the new orientation.
            OnChangeRotation(fai, theta);
        };

        // Degrees are reduced with C#'s %, which keeps the sign. For example, 390 becomes 30 and
        // -400 becomes -40. Theta is left as it is.
        m_CameraRotX.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraRotX.value, out value))
            {
                value = value % 360f;
                OnChangeRotation(value * Mathf.Deg2Rad, m_orbitControl.theta);
            }
        }));
        m_CameraRotY.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraRotY.value, out value))
            {
                value = value % 360f;
                OnChangeRotation(m_orbitControl.fai, value * Mathf.Deg2Rad);
            }
        }));
        // Combines the new X with the Y field's current text along the orbit camera's current
        // axes. Both pan handlers parse the other field with float.Parse, which needs that text to
        // be a number.
        m_CameraPanX.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraPanX.value, out value))
            {
                Vector3 targetPos = CalcTargetPosFromPan(value, float.Parse(m_CameraPanY.value), m_orbitControl.transform.right, m_orbitControl.transform.up);
                m_orbitControl.TargetPos = targetPos;
            }
        }));
        m_CameraPanY.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraPanY.value, out value))
            {
                Vector3 targetPos = CalcTargetPosFromPan(float.Parse(m_CameraPanX.value), value, m_orbitControl.transform.right, m_orbitControl.transform.up);
                m_orbitControl.TargetPos = targetPos;
            }
        }));

        //Zoom
        float minZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
        // Both bounds come from ConvertZoomDistanceToZoomScale. Values outside the range are
        // ignored while typing; AdjustZoomScale clamps them when the field is submitted or
        // deselected.
        float maxZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(50000f);
        // Out-of-range values are skipped here rather than clamped, so the user can finish typing.
        m_CameraZoomScale.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraZoomScale.value, out value))
            {
                if (value < minZoomScale || value > maxZoomScale)
                {
                    return;
                }
                m_orbitControl.ZoomScale = value;
            }
        }));
        // Deselect and submit both call AdjustZoomScale, which fixes unparsable or out-of-range
        // text.
        m_CameraZoomScale.onDeselected.Add(new EventDelegate(delegate
        {
            AdjustZoomScale();
        }));
        m_CameraZoomScale.onSubmit.Add(new EventDelegate(delegate
        {
            AdjustZoomScale();
        }));

        // Writes the field of view straight to the camera and flags the orbit control so it
        // re-applies its transform.
        m_CameraFieldOfView.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_CameraFieldOfView.value, out value))
            {
                m_camera.fieldOfView = value;
                m_orbitControl.IsNeedToSetTransform = true;
            }
        }));
        m_CameraFieldOfViewBlocked.GetComponent<UIEventListener>().onHover = delegate (GameObject go, bool state)
        {
            if (state)
            {
                UITooltip.Show("Field of view is available only for the perspective camera.");
            }
            else
            {
                UITooltip.Hide();
            }
        };

        #endregion

        #region Material Effects
        // Redraws after the tween because collapsed and expanded states show different widgets.
        m_settings_MaterialEffects.onFinishTween += delegate (bool state)
        {
            UpdateMaterialEffects();
        };

        // Status buttons flip their flag, and UpdateMaterialEffects redraws whichever view is
        // visible.
        m_MaterialEffectsStatusStudLogo.onClick.Add(new EventDelegate(delegate
        {
            Pref.Eyesight_IsStudLogo = !Pref.Eyesight_IsStudLogo;
            UpdateMaterialEffects();
        }));
        m_MaterialEffectsStatusUV.onClick.Add(new EventDelegate(delegate
        {
            Pref.Eyesight_IsUVDegradation = !Pref.Eyesight_IsUVDegradation;
            UpdateMaterialEffects();
        }));
        m_MaterialEffectsStatusScratches.onClick.Add(new EventDelegate(delegate
        {
            Pref.Eyesight_IsScratches = !Pref.Eyesight_IsScratches;
            UpdateMaterialEffects();
        }));

        // Every button in the on/off tab control flips the flag, rather than setting a fixed on or
        // off value.
        foreach (var btn in m_StudLogoOnOff.m_ContentList)
        {
            var sbtn = btn.GetComponent<SBButton>();
            sbtn.onClick.Add(new EventDelegate(delegate
            {
                Pref.Eyesight_IsStudLogo = !Pref.Eyesight_IsStudLogo;
                UpdateMaterialEffects();
            }));
        }
        foreach (var btn in m_UVDegradationOnOff.m_ContentList)
        {
            var sbtn = btn.GetComponent<SBButton>();
            sbtn.onClick.Add(new EventDelegate(delegate
            {
                Pref.Eyesight_IsUVDegradation = !Pref.Eyesight_IsUVDegradation;
                UpdateMaterialEffects();
            }));
        }
        foreach (var btn in m_ScratchesOnOff.m_ContentList)
        {
            var sbtn = btn.GetComponent<SBButton>();
            sbtn.onClick.Add(new EventDelegate(delegate
            {
                Pref.Eyesight_IsScratches = !Pref.Eyesight_IsScratches;
                UpdateMaterialEffects();
            }));
        }
        // Stores live while typing. Range checks happen only on deselect, in
        // OnDeselectMinMaxInput.
        m_UVDegradationMin.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_UVDegradationMin.value, out value))
            {
                Pref.Eyesight_UVDegradationMin = value;
            }
        }));
        // Both inputs of a pair share one deselect handler, so the max is re-checked against the
        // min whichever field loses focus.
        m_UVDegradationMin.onDeselected.Add(new EventDelegate(delegate
        {
            OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
        }));
        m_UVDegradationMax.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_UVDegradationMax.value, out value))
            {
                Pref.Eyesight_UVDegradationMax = value;
            }
        }));
        m_UVDegradationMax.onDeselected.Add(new EventDelegate(delegate
        {
            OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
        }));
        m_ScratchesMin.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_ScratchesMin.value, out value))
            {
                Pref.Eyesight_ScratchesMin = value;
            }
        }));
        m_ScratchesMin.onDeselected.Add(new EventDelegate(delegate
        {
            OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
        }));
        m_ScratchesMax.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_ScratchesMax.value, out value))
            {
                Pref.Eyesight_ScratchesMax = value;
            }
        }));
        m_ScratchesMax.onDeselected.Add(new EventDelegate(delegate
        {
            OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
        }));
        #endregion

        #region Animation Controls
        // The clicked button's name is parsed as the FPS. A name that is not a number leaves
        // Anim_FPS unchanged.
        m_Anim_FPS.onActived = delegate (int index)
        {
            float value;
            if (float.TryParse(m_Anim_FPS.m_tabButtonList[index].name, out value))
            {
                RenderPrefAnim.Instance.Anim_FPS = value;
            }
        };
        // Restricts typing to positive floats.
        m_Anim_Duration.onValidate = Ins_StyleHelper.InputValidate.onValidatePositiveFloat;
        // The building-sequence labels depend on the duration, so they are recomputed on every
        // valid change.
        m_Anim_Duration.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_Anim_Duration.value, out value))
            {
                RenderPrefAnim.Instance.Anim_Duration = value;
                UpdateAnimBuildingSeqSlider();
            }
        }));
        // On deselect the text is rewritten from the stored duration, discarding any text that
        // failed to parse.
        m_Anim_Duration.onDeselected.Add(new EventDelegate(delegate
        {
            m_Anim_Duration.Set(RenderPrefAnim.Instance.Anim_Duration.ToString(), false);
            UpdateAnimBuildingSeqSlider();
        }));
        // Either button flips the flag. Tab 0 means shown and tab 1 means hidden.
        foreach (var btn in m_Anim_IsShowBuildingSeq.m_ContentList)
        {
            var sbtn = btn.GetComponent<SBButton>();
            sbtn.onClick.Add(new EventDelegate(delegate
            {
                RenderPrefAnim.Instance.Anim_IsShowBuildingSeq = !RenderPrefAnim.Instance.Anim_IsShowBuildingSeq;
                m_Anim_IsShowBuildingSeq.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowBuildingSeq ? 0 : 1, false);
            }));
        }
        // Tab 0 is Auto; any other index is ShowBySteps.
        m_Anim_BuildingSeqType.onActived = delegate (int index)
        {
            if (index == 0)
            {
                RenderPrefAnim.Instance.Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.Auto;
            }
            else
            {
                RenderPrefAnim.Instance.Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.ShowBySteps;
            }
        };

        // Swaps the label for the input, focuses it, and fills in the current sequence length in
        // seconds.
        m_Anim_BuildingSeq_SequenceLabel.GetComponent<UIEventListener>().onClick = delegate (GameObject go)
        {
            m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(false);
            m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(true);
            m_Anim_BuildingSeq_SequenceInput.isSelected = true;

            float dur = calculateAnimBuildingSeqDur();
            m_Anim_BuildingSeq_SequenceInput.value = dur.ToString();
        };
        // Seconds become a ratio of the duration, clamped to 0..1. With a 10 s duration, 4 gives
        // 0.4 and 15 gives 1.
        m_Anim_BuildingSeq_SequenceInput.onChange.Add(new EventDelegate(delegate
        {
            float d;
            if (float.TryParse(m_Anim_BuildingSeq_SequenceInput.value, out d))
            {
                var ratio = d / RenderPrefAnim.Instance.Anim_Duration;
                RenderPrefAnim.Instance.Anim_BuildingSeqRatio = Mathf.Max(0f, Mathf.Min(1f, ratio));
                UpdateAnimBuildingSeqSlider();
            }
        }));
        m_Anim_BuildingSeq_SequenceInput.onDeselected.Add(new EventDelegate(delegate
        {
            m_Anim_BuildingSeq_SequenceLabel.gameObject.SetActive(true);
            m_Anim_BuildingSeq_SequenceInput.gameObject.SetActive(false);
        }));
        // Same swap, but the input is filled with the time left after the sequence: duration minus
        // sequence seconds.
        m_Anim_BuildingSeq_CompletedLabel.GetComponent<UIEventListener>().onClick = delegate (GameObject go)
        {
            m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(false);
            m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(true);
            m_Anim_BuildingSeq_CompletedInput.isSelected = true;

            float dur = calculateAnimBuildingSeqDur();
            float remain = RenderPrefAnim.Instance.Anim_Duration - dur;
            m_Anim_BuildingSeq_CompletedInput.value = remain.ToString();
        };
        // Completed seconds are turned into the sequence ratio. With a 10 s duration, 3 s
        // completed gives 1 - 0.3 = 0.7.
        m_Anim_BuildingSeq_CompletedInput.onChange.Add(new EventDelegate(delegate
        {
            float d;
            if (float.TryParse(m_Anim_BuildingSeq_CompletedInput.value, out d))
            {
                var ratio = d / RenderPrefAnim.Instance.Anim_Duration;
                RenderPrefAnim.Instance.Anim_BuildingSeqRatio = 1 - Mathf.Max(0f, Mathf.Min(1f, ratio));
                UpdateAnimBuildingSeqSlider();
            }
        }));
        m_Anim_BuildingSeq_CompletedInput.onDeselected.Add(new EventDelegate(delegate
        {
            m_Anim_BuildingSeq_CompletedLabel.gameObject.SetActive(true);
            m_Anim_BuildingSeq_CompletedInput.gameObject.SetActive(false);
        }));
        // Snaps the sequence length down to a multiple of 0.5 s. With a 10 s duration, slider 0.37
        // gives 3.7 s, then floor(7.4) × 0.5 = 3.5 s, so the ratio is 0.35. The redraw then moves
        // the slider to 0.35.
        m_Anim_BuildingSeq_Slider.onChange.Add(new EventDelegate(delegate
        {
            float d = m_Anim_BuildingSeq_Slider.value * RenderPrefAnim.Instance.Anim_Duration;
            d = (Mathf.FloorToInt(d / 0.5f) * 0.5f);
            RenderPrefAnim.Instance.Anim_BuildingSeqRatio = d / RenderPrefAnim.Instance.Anim_Duration;
            UpdateAnimBuildingSeqSlider();
        }));
        m_Anim_BuildingSeq_BrickFalling.onClick.Add(new EventDelegate(delegate
        {
            RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling = !RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
            m_Anim_BuildingSeq_BrickFalling.IsChecked = RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
        }));
        // Flips rotation display, syncs the tab (0 means on), and asks the preview to re-render
        // its texture.
        foreach (var btn in m_Anim_IsShowRotation.m_ContentList)
        {
            var sbtn = btn.GetComponent<SBButton>();
            sbtn.onClick.Add(new EventDelegate(delegate
            {
                RenderPrefAnim.Instance.Anim_IsShowRotation = !RenderPrefAnim.Instance.Anim_IsShowRotation;
                m_Anim_IsShowRotation.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowRotation ? 0 : 1, false);
                m_preview.UpdateRenderTexture();
            }));
        }
        m_Anim_RotationSpeed.onValidate = Ins_StyleHelper.InputValidate.onValidatePositiveFloat;
        m_Anim_RotationSpeed.onChange.Add(new EventDelegate(delegate
        {
            float value;
            if (float.TryParse(m_Anim_RotationSpeed.value, out value))
            {
                RenderPrefAnim.Instance.Anim_RotationSpeed = value;
            }
        }));
        // On deselect the text is rewritten from the stored speed, dropping any invalid text.
        m_Anim_RotationSpeed.onDeselected.Add(new EventDelegate(delegate
        {
            m_Anim_RotationSpeed.Set(RenderPrefAnim.Instance.Anim_RotationSpeed.ToString(), false);
        }));

        // CW and CCW act as a radio pair: each click sets the direction and checks only its own
        // button.
        m_Anim_RotationDir_CW.onClick.Add(new EventDelegate(delegate
        {
            RenderPrefAnim.Instance.Anim_IsRotateCW = true;
            m_Anim_RotationDir_CW.IsChecked = true;
            m_Anim_RotationDir_CCW.IsChecked = false;
        }));
        m_Anim_RotationDir_CCW.onClick.Add(new EventDelegate(delegate
        {
            RenderPrefAnim.Instance.Anim_IsRotateCW = false;
            m_Anim_RotationDir_CW.IsChecked = false;
            m_Anim_RotationDir_CCW.IsChecked = true;
        }));
        #endregion

        // Every collapsable section reflows the panel when its tween ends.
        m_settings_Quality.onFinishTween += handleChildCollapsableWidgetChanged;

        m_settings_Effects.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_RenderQuality.onFinishTween += handleChildCollapsableWidgetChanged;
        m_settings_Background.onFinishTween += handleChildCollapsableWidgetChanged;

        m_settings_Device.onFinishTween += handleChildCollapsableWidgetChanged;

        m_settings_CameraSetup.onFinishTween += handleChildCollapsableWidgetChanged;

        m_settings_MaterialEffects.onFinishTween += handleChildCollapsableWidgetChanged;
    }

    /// <summary>
    /// Stores the angles, then rebuilds the orientation: a pitch of -fai about X, then a yaw of
    /// theta about Y, combined as qy * qx. The rotated right vector and the rotated (0,-1,0) serve
    /// as the pan axes, so the target is recomputed from the pan fields' current text before the
    /// orbit control re-applies its transform.
    /// </summary>
    private void OnChangeRotation(float fai, float theta)
    {
        m_orbitControl.fai = fai;
        m_orbitControl.theta = theta;

        float panX = float.Parse(m_CameraPanX.value);
        float panY = float.Parse(m_CameraPanY.value);

        Quaternion qx = Quaternion.Euler(-fai * Mathf.Rad2Deg, 0f, 0f);
        Quaternion qy = Quaternion.Euler(0f, theta * Mathf.Rad2Deg, 0f);
        Quaternion q = qy * qx;

        m_orbitControl.TargetPos = CalcTargetPosFromPan(panX, panY, q * Vector3.right, q * new Vector3(0, -1, 0));
        m_orbitControl.IsNeedToSetTransform = true;
    }

    /// <summary>
    /// The inverse of CalcTargetPosFromPan. A ray along the camera's forward direction hits the
    /// plane through the bounds center facing that way; the hit point is the point looked at. Its
    /// offset from the center, projected on right and up, gives the pan. For example, looking 2
    /// units right of center gives panX = -2.
    /// </summary>
    private Vector2 CalcPan()
    {
        Vector3 targetPos = BelleMex.Instance.LoadedFile.ActiveModel.Bounds.center;
        Ray ray = new Ray(m_orbitControl.transform.position, m_orbitControl.transform.forward);
        Plane plane = new Plane(m_orbitControl.transform.forward, targetPos);

        float distance;
        plane.Raycast(ray, out distance);
        Vector3 tempPos = ray.GetPoint(distance);

        Vector3 delta = targetPos - tempPos;

        float panX = Vector3.Dot(delta, m_orbitControl.transform.right);
        float panY = Vector3.Dot(delta, m_orbitControl.transform.up);
        return new Vector2(panX, panY);
    }
    /// <summary>
    /// Target = bounds center - (right × panX + up × panY). With panX = -2 this gives center + 2 ×
    /// right, which reverses CalcPan.
    /// </summary>
    private Vector3 CalcTargetPosFromPan(float panX, float panY, Vector3 right, Vector3 up)
    {
        Vector3 originPos = BelleMex.Instance.LoadedFile.ActiveModel.Bounds.center;

        Vector3 offset = (right * panX + up * panY);

        Vector3 targetPos = originPos - offset;
        return targetPos;
    }

    /// <summary>
    /// One-shot handler for any click: it hides the notice and unsubscribes itself.
    /// </summary>
    public void CheckClickOutGPUNoti(GameObject go)
    {
        m_GPUDriverNoti.gameObject.SetActive(false);
        UICamera.onClick -= CheckClickOutGPUNoti;
    }

    /// <summary>
    /// The GPU section is shown only on non-Mac systems whose graphics device name contains
    /// "nvidia", ignoring case. Elsewhere the GPU flag is forced off and tab 0 is selected. The
    /// driver notice appears the first time the GPU is in use, and the preference flag keeps it
    /// from showing again.
    /// </summary>
    public void UpdateDevice()
    {
        string gpuname = SystemInfo.graphicsDeviceName;
        bool state = !BelleMex.IsMac && gpuname.ToLower().Contains("nvidia");

        m_settings_Device.gameObject.SetActive(state);
        if (state)
        {
            m_DeviceShadow.gameObject.SetActive(false);
            m_Device.SetActiveTab(Pref.Eyesight_IsUseGPU ? 1 : 0, false);

            if (Pref.Eyesight_IsUseGPU && !Pref.Eyesight_IsShownGPUDriverUpdateNoti)
            {
                Pref.Eyesight_IsShownGPUDriverUpdateNoti = true;
                m_GPUDriverNoti.gameObject.SetActive(true);

                // Subscribes globally so the next click anywhere dismisses the notice through
                // CheckClickOutGPUNoti.
                UICamera.onClick += CheckClickOutGPUNoti;
            }
        }
        else
        {
            Pref.Eyesight_IsUseGPU = false;

            m_DeviceShadow.gameObject.SetActive(true);
            m_Device.SetActiveTab(0, false);
        }
    }
    public bool IsUseGPU()
    {
        return Pref.Eyesight_IsUseGPU;
    }

    /// <summary>
    /// Redraws the background section from RenderPref. First it invokes the Background section's
    /// tween callback directly, which runs the panel reflow once listeners are attached. It then
    /// tints the tile, fills the favorite slots, shows the add button only if a slot is free, sets
    /// the blocked sprite from the color's alpha, and notifies subscribers.
    /// </summary>
    public void UpdateFloorColor()
    {
        if (m_settings_Background.onFinishTween != null)
        {
            m_settings_Background.onFinishTween(true);
        }

        RenderPref renderPref = RenderPref.Instance;
        Color color = new Color();
        m_FloorColorTile.color = color = renderPref.Eyesight_FloorColor;

        int childCount = m_FloorColorFavFlow.transform.childCount;
        int itemCount = childCount - 1;

        List<Color> favColors = renderPref.Eyesight_FloorColorFav;
        for (int i = 0; i < itemCount; i++)
        {
            Transform item = m_FloorColorFavFlow.transform.GetChild(i);
            // Slots past the stored favorites are hidden. For example, with 6 slots and 2
            // favorites, slots 0 and 1 are shown and 2 to 5 are hidden.
            if (i >= favColors.Count)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                item.gameObject.SetActive(true);
                item.Find("Color").GetComponent<UISprite>().color = favColors[i];
                item.Find("Highlight").gameObject.SetActive(i == m_FloorColorFavSelectedIndex);
            }
        }
        m_FloorColorFavAdd.gameObject.SetActive((favColors.Count < itemCount));
        m_FloorColorFavFlow.Reposition();

        // A fully transparent floor (alpha 0) puts the blocked cover over the background controls.
        m_BackgroundBlocked.gameObject.SetActive(color.a == 0);
        if (onChangeFloorColor != null)
        {
            onChangeFloorColor(color);
        }
    }
    /// <summary>
    /// Returns Color.clear when RenderPrefAnim reports a transparent png output, and otherwise
    /// returns the input unchanged. Either way it shows or hides the blocked sprite.
    /// </summary>
    public Color AdjustFloorColor(Color color)
    {
        bool state = RenderPrefAnim.Instance.IsTransPng();

        m_BackgroundBlocked.gameObject.SetActive(state);
        if (state)
        {
            color = Color.clear;
        }
        return color;
    }

    /// <summary>
    /// Maps the stored quality to a tab, falling back to tab 1 for values outside the four listed.
    /// Custom unblocks the samples field and shows the stored custom count. Presets block the field
    /// and show the count from RenderPref.GetNumSamples, called with 256 as its second argument.
    /// </summary>
    private void UpdateRenderQuality()
    {
        RenderPref.RenderQualityT quality = Pref.Eyesight_RenderQuality;
        int tab = 1;
        if (quality == RenderPref.RenderQualityT.Medium)
        {
            tab = 0;
        }
        else if (quality == RenderPref.RenderQualityT.High)
        {
            tab = 1;
        }
        else if (quality == RenderPref.RenderQualityT.VeryHigh)
        {
            tab = 2;
        }
        else if (quality == RenderPref.RenderQualityT.Custom)
        {
            tab = 3;
        }
        m_RenderQuality.SetActiveTab(tab, false);

        if (quality == RenderPref.RenderQualityT.Custom)
        {
            m_RenderSamplesBlocked.gameObject.SetActive(false);
            m_RenderSamplesInput.value = Pref.Eyesight_RenderSamplesCustom.ToString();
        }
        else
        {
            m_RenderSamplesBlocked.gameObject.SetActive(true);
            m_RenderSamplesInput.value = RenderPref.GetNumSamples(quality, 256).ToString();
        }
    }

    /// <summary>
    /// Redraws the light widgets. The type label is the enum name, and the position label shows a
    /// preset only for Building and Mechanic; other types show "-" with the position control
    /// blocked. Text inputs are refreshed only when not focused, because their own onChange
    /// handlers call this method.
    /// </summary>
    private void UpdateLight()
    {
        RenderPref.LightT_Eyesight type = Pref.Eyesight_LightType;
        m_LightType.transform.Find("name").GetComponent<UILabel>().text = type.ToString();

        bool isPresetType = (type == RenderPref.LightT_Eyesight.Building || type == RenderPref.LightT_Eyesight.Mechanic);
        m_LightPositionBlocked.gameObject.SetActive(!isPresetType);

        if (isPresetType)
        {
            string stringPreset = RenderImage_DefaultLightPresetPopup.GetStringByPresetType(Pref.Eyesight_LightPositoinType);
            m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = stringPreset;
        }
        else
        {
            m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = "-";
        }

        if (!m_LightRotX.isSelected)
        {
            m_LightRotX.Set(Pref.Eyesight_LightRotX.ToString(), false);
        }
        if (!m_LightRotY.isSelected)
        {
            m_LightRotY.Set(Pref.Eyesight_LightRotY.ToString(), false);
        }


        // The slider position is capped at the slider's end. For example, intensity 1.6 puts the
        // slider at 1, and 0.25 puts it at 0.25.
        m_LightIntensitySlider.Set(Mathf.Min(Pref.Eyesight_LightIntensity / LIGHT_INTENSITY_SLIDER_MAX, LIGHT_INTENSITY_SLIDER_MAX), false);
        if (!m_LightIntensityInput.isSelected)
        {
            // Rounded to two decimals with trailing zeros dropped: 0.3333 shows "0.33" and 1.5
            // shows "1.5".
            m_LightIntensityInput.Set(string.Format("{0:0.##}", System.Math.Round(Pref.Eyesight_LightIntensity, 2)), false);
        }
    }

    /// <summary>
    /// Reads the orbit and camera state back into the fields, skipping focused inputs so typing is
    /// not overwritten. Pan comes from CalcPan. Field of view is edited on m_camera, but its
    /// blocked cover follows whether the preview's camera is orthographic.
    /// </summary>
    public void UpdateCameraSetup()
    {
        RenderPref.CameraPresetT preset = RenderPref.Instance.Eyesight_CameraPreset;
        m_CameraPresetTabControl.SetActiveTab((int)preset, false);

        m_CameraRotBlocked.gameObject.SetActive(preset != RenderPref.CameraPresetT.Custom);

        if (!m_CameraRotX.isSelected)
        {
            // Radians are converted to degrees; for example, -0.5236 shows as "-30".
            m_CameraRotX.Set(string.Format("{0:0.##}", System.Math.Round(m_orbitControl.fai * Mathf.Rad2Deg, 2)), false);
        }
        if (!m_CameraRotY.isSelected)
        {
            m_CameraRotY.Set(string.Format("{0:0.##}", System.Math.Round((m_orbitControl.theta) * Mathf.Rad2Deg, 2)), false);
        }

        var pan = CalcPan();
        if (!m_CameraPanX.isSelected)
        {
            m_CameraPanX.Set(string.Format("{0:0.##}", System.Math.Round(pan.x, 2)), false);
        }
        if (!m_CameraPanY.isSelected)
        {
            m_CameraPanY.Set(string.Format("{0:0.##}", System.Math.Round(pan.y, 2)), false);
        }

        if (!m_CameraZoomScale.isSelected)
        {
            m_CameraZoomScale.Set(string.Format("{0:0.##}", System.Math.Round(m_orbitControl.ZoomScale, 2)), false);
        }


        if (!m_CameraFieldOfView.isSelected)
        {
            m_CameraFieldOfView.Set(string.Format("{0:0.##}", System.Math.Round(m_camera.fieldOfView, 2)), false);
        }
        m_CameraFieldOfViewBlocked.gameObject.SetActive(m_preview.m_camera.orthographic);
    }

    /// <summary>
    /// While collapsed, only the compact status buttons are refreshed. While expanded, the on/off
    /// tabs (0 means on) and the min/max fields are refreshed.
    /// </summary>
    private void UpdateMaterialEffects()
    {
        if (m_settings_MaterialEffects.isCollapsed)
        {
            m_MaterialEffectsStatus.gameObject.SetActive(true);

            m_MaterialEffectsStatusStudLogo.IsChecked = Pref.Eyesight_IsStudLogo;
            m_MaterialEffectsStatusUV.IsChecked = Pref.Eyesight_IsUVDegradation;
            m_MaterialEffectsStatusScratches.IsChecked = Pref.Eyesight_IsScratches;
        }
        else
        {
            m_MaterialEffectsStatus.gameObject.SetActive(false);

            m_StudLogoOnOff.SetActiveTab(Pref.Eyesight_IsStudLogo ? 0 : 1, true);
            m_UVDegradationOnOff.SetActiveTab(Pref.Eyesight_IsUVDegradation ? 0 : 1, false);
            m_UVDegradationMin.Set(string.Format("{0:0.##}", System.Math.Round(Pref.Eyesight_UVDegradationMin, 2)), false);
            m_UVDegradationMax.Set(string.Format("{0:0.##}", System.Math.Round(Pref.Eyesight_UVDegradationMax, 2)), false);
            m_ScratchesOnOff.SetActiveTab(Pref.Eyesight_IsScratches ? 0 : 1, false);
            m_ScratchesMin.Set(string.Format("{0:0.##}", System.Math.Round(Pref.Eyesight_ScratchesMin, 2)), false);
            m_ScratchesMax.Set(string.Format("{0:0.##}", System.Math.Round(Pref.Eyesight_ScratchesMax, 2)), false);
        }
    }
    /// <summary>
    /// Clamps the min to 0..1, treating unparsable text as 0. The max is then clamped to min..1;
    /// unparsable max text falls back to Pref.Eyesight_UVDegradationMax. The second argument to Set
    /// is true only when the shown value was changed. For example, min "1.4" becomes 1, and then
    /// max "0.5" becomes 1.
    /// </summary>
    private void OnDeselectMinMaxInput(UIInput minInput, UIInput maxInput)
    {
        float minValue;
        if (!float.TryParse(minInput.value, out minValue))
        {
            minValue = 0f;
            minInput.Set(string.Format("{0:0.##}", System.Math.Round(minValue, 2)), true);
        }
        else if (minValue < 0f)
        {
            minValue = 0f;
            minInput.Set(string.Format("{0:0.##}", System.Math.Round(minValue, 2)), true);
        }
        else if (minValue > 1f)
        {
            minValue = 1f;
            minInput.Set(string.Format("{0:0.##}", System.Math.Round(minValue, 2)), true);
        }
        else
        {
            minInput.Set(string.Format("{0:0.##}", System.Math.Round(minValue, 2)), false);
        }


        float maxValue;
        if (!float.TryParse(maxInput.value, out maxValue))
        {
            maxValue = Pref.Eyesight_UVDegradationMax;
            maxValue = Mathf.Max(Mathf.Min(maxValue, 1f), minValue);
            maxInput.Set(string.Format("{0:0.##}", System.Math.Round(maxValue, 2)), true);
        }
        else
        {
            var v = Mathf.Max(Mathf.Min(maxValue, 1f), minValue);
            // The max counts as changed only if clamping moved it by more than 0.001.
            if (!Vertex.FastApproximately(v, maxValue, 0.001f))
            {
                maxInput.Set(string.Format("{0:0.##}", System.Math.Round(v, 2)), true);
            }
            else
            {
                maxInput.Set(string.Format("{0:0.##}", System.Math.Round(v, 2)), false);
            }
        }
    }

    /// <summary>
    /// Unparsable text resets the zoom to the minimum, and out-of-range values snap to the nearer
    /// bound. In-range values were already applied by onChange, so they are left alone.
    /// </summary>
    private void AdjustZoomScale()
    {
        float value;
        float minZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
        float maxZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(50000f);
        if (!float.TryParse(m_CameraZoomScale.value, out value))
        {
            m_CameraZoomScale.Set(minZoomScale.ToString(), true);
            m_orbitControl.ZoomScale = minZoomScale;
        }
        else
        {
            if (value < minZoomScale)
            {
                m_CameraZoomScale.Set(minZoomScale.ToString(), true);
                m_orbitControl.ZoomScale = minZoomScale;
            }
            else if (value > maxZoomScale)
            {
                m_CameraZoomScale.Set(maxZoomScale.ToString(), true);
                m_orbitControl.ZoomScale = maxZoomScale;
            }
        }
    }

    /// <summary>
    /// Clicking the selected favorite opens a picker to edit it. OK updates the floor color, the
    /// tile, the slot's swatch and the stored favorite, and Cancel re-sends the previous color.
    /// Clicking any other favorite moves the highlight there and applies its color as the floor.
    /// </summary>
    private void OnClickFavColor(GameObject go)
    {
        int index = m_FloorColorFavItems.IndexOf(go);
        if (index < 0)
        {
            return;
        }

        RenderPref renderPref = RenderPref.Instance;
        List<Color> colors = renderPref.Eyesight_FloorColorFav;
        Color prevSetColor = colors[index];
        if (index == m_FloorColorFavSelectedIndex)
        {
            Color prevColor = prevSetColor;
            ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
            dialog.onColorChange += delegate (Color color)
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(color);
                }
            };
            dialog.onOkay += delegate (Color color)
            {
                renderPref.Eyesight_FloorColor = color;
                m_FloorColorTile.color = color;


                m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>().color = color;
                renderPref.Set_Eyesight_FloorColorFav(index, color);
            };
            dialog.onCancel += delegate
            {
                if (onChangeFloorColor != null)
                {
                    onChangeFloorColor(prevColor);
                }
            };
        }
        else
        {
            if (m_FloorColorFavSelectedIndex != -1)
            {
                // Flow child indices match m_FloorColorFavItems indices, because the list was
                // filled in child order.
                m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject.SetActive(false);
            }
            m_FloorColorFavSelectedIndex = index;
            m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject.SetActive(true);

            renderPref.Eyesight_FloorColor = prevSetColor;
            m_FloorColorTile.color = prevSetColor;
            if (onChangeFloorColor != null)
            {
                onChangeFloorColor(prevSetColor);
            }
        }
    }
    /// <summary>
    /// Selects the FPS tab whose button name equals Anim_FPS.ToString(); for example, 30f gives
    /// "30". If no name matches, the tab is left unchanged. The other animation widgets are then
    /// set from RenderPrefAnim.
    /// </summary>
    private void UpdateAnimation()
    {
        for (int i = 0; i < m_Anim_FPS.m_tabButtonList.Count; i++)
        {
            SBButton itemBtn = m_Anim_FPS.m_tabButtonList[i];
            if (itemBtn.GetComponent<SBButton>().name.Equals(RenderPrefAnim.Instance.Anim_FPS.ToString()))
            {
                m_Anim_FPS.SetActiveTab(i, false);
                break;
            }
        }
        m_Anim_Duration.Set(RenderPrefAnim.Instance.Anim_Duration.ToString(), false);
        m_Anim_IsShowBuildingSeq.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowBuildingSeq ? 0 : 1, false);
        // An enum value of 0 selects tab 0, and any other value selects tab 1, matching the
        // mapping used in the tab handler.
        m_Anim_BuildingSeqType.SetActiveTab(((int)RenderPrefAnim.Instance.Anim_BuildingSeqType) == 0 ? 0 : 1, false);
        m_Anim_BuildingSeq_BrickFalling.IsChecked = RenderPrefAnim.Instance.Anim_BuildingSeqBrickFalling;
        UpdateAnimBuildingSeqSlider();
        m_Anim_IsShowRotation.SetActiveTab(RenderPrefAnim.Instance.Anim_IsShowRotation ? 0 : 1, false);
        m_Anim_RotationSpeed.Set(RenderPrefAnim.Instance.Anim_RotationSpeed.ToString(), false);
        m_Anim_RotationDir_CW.IsChecked = RenderPrefAnim.Instance.Anim_IsRotateCW;
        m_Anim_RotationDir_CCW.IsChecked = !RenderPrefAnim.Instance.Anim_IsRotateCW;
    }

    /// <summary>
    /// For example, a 10 s duration with ratio 0.35 shows "Sequence: 3.5 s" and "Completed: 6.5s",
    /// with the slider at 0.35.
    /// </summary>
    private void UpdateAnimBuildingSeqSlider()
    {
        float dur = calculateAnimBuildingSeqDur();
        float remain = RenderPrefAnim.Instance.Anim_Duration - dur;
        m_Anim_BuildingSeq_Slider.Set(RenderPrefAnim.Instance.Anim_BuildingSeqRatio, false);
        m_Anim_BuildingSeq_SequenceLabel.text = "Sequence: " + dur + " s";
        m_Anim_BuildingSeq_CompletedLabel.text = "Completed: " + remain + "s";
    }
    private float calculateAnimBuildingSeqDur()
    {
        // Rounds the sequence length to four decimals: 7 × 0.3333333 = 2.3333331, which becomes
        // 23333 / 10000 = 2.3333.
        float dur = Mathf.RoundToInt(RenderPrefAnim.Instance.Anim_Duration * RenderPrefAnim.Instance.Anim_BuildingSeqRatio * 10000f) / 10000f;
        return dur;
    }
}
