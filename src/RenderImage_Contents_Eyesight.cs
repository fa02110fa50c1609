/*
 * Keeps the eyesight render settings panel in step with RenderPref.Instance and with the light and
 * camera preset dictionaries held by RenderManager.Instance. Start first makes sure a default
 * light preset and a default camera preset exist and that the stored preset names are valid keys.
 * It then fills every widget from the preferences (initComponenets) and subscribes the handlers
 * once (initEventListener). Handlers write user edits into RenderPref.Instance or into the
 * OrbitControl camera state, refresh the affected section and reassign IsModified*, which
 * recomputes whether the current state still matches the named preset. Preset labels, the modified
 * mark and the Save buttons are refreshed later in Update through the IsNeedUpdate* flags, and
 * floor colour changes go out through onChangeFloorColor.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class RenderImage_Contents_Eyesight : MonoBehaviour
{
	/// <summary>
	/// Signature for floor colour listeners; they receive the colour the floor should show.
	/// </summary>
	public delegate void ColorDelegate(Color color);
	/// <summary>
	/// Raised with live picker colours, the restored colour on cancel, a newly picked favourite,
	/// and from UpdateFloorColor with the floor colour or, in transparent mode, a clear or grey
	/// colour. Every call site checks it for null first.
	/// </summary>
	public ColorDelegate onChangeFloorColor;

	#region Collapsable Widget

	/// <summary>
	/// The onFinishTween of each section is hooked to handleChildCollapsableWidgetChanged so the
	/// flow and scroll view are laid out again after a section opens or closes; the Material
	/// Effects section also refreshes its status row.
	/// </summary>
	public CollapsableWidget m_settings_RenderQuality;
	public CollapsableWidget m_settings_Background;
	public CollapsableWidget m_settings_Device;
	public CollapsableWidget m_settings_CameraSetup;
	public CollapsableWidget m_settings_MaterialEffects;
	public UIFlow m_Flow;
	public UIScrollView m_ScrollView;

	#endregion

	/// <summary>
	/// Its fieldOfView is edited directly by the field-of-view input, while the blocked overlay
	/// checks whether m_preview.m_camera is orthographic.
	/// </summary>
	public Camera m_camera;
	/// <summary>
	/// Holds the angles fai and theta in radians, the orbit TargetPos and ZoomScale; handlers write
	/// these fields and then set IsNeedToSetTransform.
	/// </summary>
	public OrbitControl m_orbitControl;
	/// <summary>
	/// Its onChangePreview event copies the camera state back into the camera inputs while this
	/// panel is active.
	/// </summary>
	public RenderImage_Preview m_preview;

	#region Render Qaliaty Components

	/// <summary>
	/// Tabs 0 to 3 stand for Medium, High, VeryHigh and Custom; only Custom unlocks the samples
	/// input.
	/// </summary>
	public SBTabControl m_RenderQuality;
	public UIInput m_RenderSamplesInput;
	public UISprite m_RenderSamplesBlocked;

	#endregion

	#region Background Components

	/// <summary>
	/// Tab 0 selects FloorOnly and tab 1 Transparent.
	/// </summary>
	public SBTabControl m_BackgroundTabControl;
	public UISprite m_FloorColorTile;
	/// <summary>
	/// Every child except the last is a favourite colour slot; slot order matches the order of
	/// RenderPref.Instance.Eyesight_FloorColorFav.
	/// </summary>
	public UIFlow m_FloorColorFavFlow;
	public SBButton m_FloorColorFavAdd;
	public SBButton m_FloorTransShadowOnOff;

	public SBPopupListRoot m_HdriFile;
	public SBButton m_HdriIsUseLightOnly;
	public UIInput m_HdriRotX;
	public UIInput m_HdriRotY;

	public SBPopupListRoot m_LightType;
	public SBPopupListRoot m_LightPosition;
	public UIInput m_LightRotX;
	public UIInput m_LightRotY;
	public UISprite m_LightDefaultBlocked;
	public UISprite m_LightPositionBlocked;
	/// <summary>
	/// The slider runs 0..1 and is scaled by LIGHT_INTENSITY_SLIDER_MAX; the text input beside it
	/// can hold larger intensities.
	/// </summary>
	public UISlider m_LightIntensitySlider;
	public UIInput m_LightIntensityInput;

	#endregion

	#region Device Components

	/// <summary>
	/// Tab index 1 means Eyesight_IsUseGPU is true, tab 0 means false.
	/// </summary>
	public SBTabControl m_Device;
	/// <summary>
	/// Overlay shown when the GPU option is unavailable; hovering it shows a tooltip explaining
	/// why.
	/// </summary>
	public UISprite m_DeviceShadow;
	/// <summary>
	/// Shown once after GPU use is turned on; CheckClickOutGPUNoti hides it on the next click.
	/// </summary>
	public UIWidget m_GPUDriverNoti;

	#endregion

	#region Camera Movement Components

	/// <summary>
	/// A tab index is cast straight to RenderPref.CameraPresetT and back, so tab order must match
	/// the enum order.
	/// </summary>
	public SBTabControl m_CameraPresetTabControl;
	public UISprite m_CameraRotBlocked;

	public UIInput m_CameraRotX;
	public UIInput m_CameraRotY;
	public UIInput m_CameraPanX;
	public UIInput m_CameraPanY;
	public UIInput m_CameraZoomScale;
	public UIInput m_CameraFieldOfView;
	public UISprite m_CameraFieldOfViewBlocked;

	#endregion

	#region Material Effects Components

	/// <summary>
	/// Compact row of three toggles shown only while the Material Effects section is collapsed.
	/// </summary>
	public UIWidget m_MaterialEffectsStatus;
	public SBButton m_MaterialEffectsStatusStudLogo;
	public SBButton m_MaterialEffectsStatusUV;
	public SBButton m_MaterialEffectsStatusScratches;

	/// <summary>
	/// In each on/off tab control, tab 0 means on and tab 1 means off.
	/// </summary>
	public SBTabControl m_StudLogoOnOff;
	public SBTabControl m_UVDegradationOnOff;
	public UIInput m_UVDegradationMin;
	public UIInput m_UVDegradationMax;
	public SBTabControl m_ScratchesOnOff;
	public UIInput m_ScratchesMin;
	public UIInput m_ScratchesMax;

	#endregion

	#region Custom Preset

	/// <summary>
	/// Name field, modified mark and Save/Save As buttons for the light and camera presets; the
	/// name field and Save button are refreshed in initComponents_LightPreset and
	/// initComponents_CameraPreset.
	/// </summary>
	public SBPopupListRoot m_PopupRoot_Light_CustomPreset;
	public SBPopupListRoot m_PopupRoot_Camera_CustomPreset;
	public UIInput m_Input_Light_CustomPreset;
	public UIInput m_Input_Camera_CustomPreset;
	public UILabel m_Label_Light_CustomPreset_ModifiedMark;
	public UILabel m_Label_Camera_CustomPreset_ModifiedMark;
	public SBButton m_Button_Light_CustomPreset_Save;
	public SBButton m_Button_Camera_CustomPreset_Save;
	public SBButton m_Button_Light_CustomPreset_SaveAs;
	public SBButton m_Button_Camera_CustomPreset_SaveAs;

	#endregion

	/// <summary>
	/// Slider value times this constant gives the intensity, and the slider is set to intensity
	/// divided by it, capped at the constant. With 1, an intensity of 2.5 leaves the slider at its
	/// end while the input shows 2.5.
	/// </summary>
	const float LIGHT_INTENSITY_SLIDER_MAX = 1f;
	/// <summary>
	/// Favourite slot objects in child order; a slot's index here is its index into
	/// Eyesight_FloorColorFav.
	/// </summary>
	List<GameObject> m_FloorColorFavItems = new List<GameObject>();
	/// <summary>
	/// Index of the highlighted favourite, or -1 when none is; removals shift it so it stays on the
	/// same colour.
	/// </summary>
	int m_FloorColorFavSelectedIndex = -1;
	bool m_IsModifiedLightSetting;
	bool m_IsModifiedCameraSetting;

	/// <summary>
	/// The assigned value is ignored: any assignment compares the light preset named in
	/// RenderPref.Instance with the current preferences and requests a label refresh. Writing false
	/// after a save yields false only because the preset was just overwritten with the same values.
	/// The preset name must be a key of the dictionary, which Start ensures.
	/// </summary>
	bool IsModifiedLightSetting
	{
		get { return m_IsModifiedLightSetting; }
		set
		{
			m_IsModifiedLightSetting = RenderManager.Instance.m_RendererConfigDic_Light[RenderPref.Instance.Eyesight_Light_PresetName].IsSame(RenderPref.Instance) == false;
			IsNeedUpdateLightPresetLabel = true;
		}
	}
	/// <summary>
	/// Same pattern as IsModifiedLightSetting, but it builds a fresh RenderCameraConfig from the
	/// current orbit state and compares that with the named camera preset.
	/// </summary>
	bool IsModifiedCameraSetting
	{
		get { return m_IsModifiedCameraSetting; }
		set
		{
			m_IsModifiedCameraSetting = GenerateRenderCameraConfig().IsSame(RenderManager.Instance.m_RendererConfigDic_Camera[RenderPref.Instance.Eyesight_Camera_PresetName]) == false;
			IsNeedUpdateCameraPresetLabel = true;
		}
	}
	/// <summary>
	/// Set whenever a preset label may be stale; Update consumes each flag at most once per frame.
	/// </summary>
	bool IsNeedUpdateLightPresetLabel;
	bool IsNeedUpdateCameraPresetLabel;

	/// <summary>
	/// The order matters: default presets must exist and the stored names must be valid before the
	/// IsModified* setters index the dictionaries by name, and the widget lists must be filled
	/// before listeners are attached to them.
	/// </summary>
	void Start()
	{
		// 기본값 Preset 처리
		if (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(RenderPref.Eyesight_DefaultPresetName) == false)
		{
			// Seeds the default light preset from whatever RenderPref currently holds and selects
			// it.
			RenderManager.Instance.UpdatePresets(RenderPref.Eyesight_DefaultPresetName, new RenderBackgroundAndLightConfig(RenderPref.Instance));
			RenderPref.Instance.Eyesight_Light_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		if (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(RenderPref.Eyesight_DefaultPresetName) == false)
		{
			// Seeds the default camera preset from the current orbit camera state and selects it.
			RenderManager.Instance.UpdatePresets(RenderPref.Eyesight_DefaultPresetName, GenerateRenderCameraConfig());
			RenderPref.Instance.Eyesight_Camera_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}

		// 프로그램 초기화시 지정이 잘못 되어 있으면 기본 프리셋으로 지정
		if (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(RenderPref.Instance.Eyesight_Light_PresetName) == false)
		{
			RenderPref.Instance.Eyesight_Light_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		if (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(RenderPref.Instance.Eyesight_Camera_PresetName) == false)
		{
			RenderPref.Instance.Eyesight_Camera_PresetName = RenderPref.Eyesight_DefaultPresetName;
		}
		// Assigning true only triggers the comparison and a label refresh; the stored result
		// depends on the comparison.
		IsModifiedLightSetting = true;
		IsModifiedCameraSetting = true;


		// initComponenets fills m_FloorColorFavItems, which initEventListener then walks to attach
		// slot handlers.
		initComponenets();
		initEventListener();
	}

	/// <summary>
	/// Unity calls OnEnable before Start, so on first activation this refresh runs before the
	/// preset checks and runs again from Start; listeners are attached only in Start.
	/// </summary>
	void OnEnable()
	{
		initComponenets();
	}

	/// <summary>
	/// The state argument is ignored; every finished tween relays out the sections and refits the
	/// scroll view.
	/// </summary>
	void handleChildCollapsableWidgetChanged(bool state)
	{
		m_Flow.Reposition();
		m_ScrollView.InvalidateBounds();
		m_ScrollView.UpdatePosition();
	}

	/// <summary>
	/// Pushes RenderPref values into every section; it is also called after a preset is picked so
	/// the whole panel reflects the applied config.
	/// </summary>
	void initComponenets()
	{
		UpdateRenderQuality();

		// Favorite Floor Color
		for (int i = 0; i < m_FloorColorFavFlow.transform.childCount - 1; i++)
		{
			// The last child is skipped, matching the slot count used in UpdateFloorColor.
			GameObject obj = m_FloorColorFavFlow.transform.GetChild(i).gameObject;
			m_FloorColorFavItems.Add(obj);
		}
		UpdateFloorColor();

		UpdateLight();
		UpdateDevice();
		UpdateCameraSetup();
		UpdateMaterialEffects();
	}

	/// <summary>
	/// Called once from Start; many handlers are attached with += or EventDelegate.Add, so a second
	/// call would stack them.
	/// </summary>
	void initEventListener()
	{
		// Indices other than 0, 1 and 2 all map to Custom.
		m_RenderQuality.onActived += (int index) =>
		{
			if (index == 0)
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Medium;
			else if (index == 1)
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.High;
			else if (index == 2)
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.VeryHigh;
			else
				RenderPref.Instance.Eyesight_RenderQuality = RenderPref.RenderQualityT.Custom;
			UpdateRenderQuality();
		};

		// The value is stored only while tab 3 (Custom) is active; on other tabs the input shows
		// the preset's sample count and nothing is saved. Text that does not parse as an integer
		// is ignored.
		EventDelegate.Add(m_RenderSamplesInput.onChange, () =>
		{
			if (m_RenderQuality.ActivedTabIndex != 3) return;
			int result;
			if (int.TryParse(m_RenderSamplesInput.value, out result))
			{
				RenderPref.Instance.Eyesight_RenderSamplesCustom = result;
			}
		});

		// Indices other than 0 mean Transparent. The light section and modified flag are refreshed
		// too, because the background is part of the light preset.
		m_BackgroundTabControl.onActived += (int index) =>
		{
			if (index == 0)
				RenderPref.Instance.Eyesight_BackgroundType = RenderPref.BackgroundT.FloorOnly;
			else
				RenderPref.Instance.Eyesight_BackgroundType = RenderPref.BackgroundT.Transparent;
			UpdateFloorColor();

			UpdateLight(); // 배경 / 조명 프리셋 연동
			IsModifiedLightSetting = true;
		};

		// m_FloorColorTile
		{
			// Opens a colour picker seeded with the current floor colour. Live changes go only to
			// listeners; Ok stores the colour and paints the tile, Cancel sends the earlier colour
			// back to listeners. The favourite highlight is cleared because the tile may no longer
			// match a favourite.
			m_FloorColorTile.GetComponent<UIEventListener>().onClick += (GameObject obj) =>
			{
				Color prevColor = RenderPref.Instance.Eyesight_FloorColor;
				ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
				dialog.onColorChange += (Color color) =>
				{
					if (onChangeFloorColor != null) onChangeFloorColor(color);
				};
				dialog.onOkay += (Color color) =>
				{
					RenderPref.Instance.Eyesight_FloorColor = color;
					m_FloorColorTile.color = color;
				};
				dialog.onCancel += () =>
				{
					if (onChangeFloorColor != null) onChangeFloorColor(prevColor);
				};

				if (m_FloorColorFavSelectedIndex != -1)
					m_FloorColorFavItems[m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject.SetActive(false);
				m_FloorColorFavSelectedIndex = -1;

				IsModifiedLightSetting = true;
			};

			// Adds the tile colour as a favourite and highlights it; with three favourites already
			// stored the new one gets index 3.
			EventDelegate.Add(m_FloorColorFavAdd.onClick, () =>
			{
				Color color = m_FloorColorTile.color;
				RenderPref.Instance.Add_Eyesight_FloorColorFav(color);
				m_FloorColorFavSelectedIndex = RenderPref.Instance.Eyesight_FloorColorFav.Count - 1;
				UpdateFloorColor();
			});

			// _item binds each slot to its own popup so Remove acts on the slot whose menu was
			// opened; onClick is assigned with =, replacing any earlier handler.
			foreach (var item in m_FloorColorFavItems)
			{
				var _item = item;
				item.GetComponent<UIEventListener>().onClick = OnClickFavColor;
				item.GetComponent<SBPopupListRoot>().onSelectMenuItem = (SBMenuItem menuItem) => OnSelectItemFavColor(_item, menuItem);
			}

			// Toggles the transparent-floor shadow, mirrors it on the checkbox and recomputes the
			// modified flag.
			EventDelegate.Add(m_FloorTransShadowOnOff.onClick, () =>
			{
				RenderPref.Instance.Eyesight_IsFloorTransShadow = !RenderPref.Instance.Eyesight_IsFloorTransShadow;
				m_FloorTransShadowOnOff.IsChecked = RenderPref.Instance.Eyesight_IsFloorTransShadow;
				IsModifiedLightSetting = true;
			});
		}

		// m_HdriIsUseLightOnly
		{
			m_HdriFile.onSelectMenuItem = (SBMenuItem menuItem) => { };
			EventDelegate.Add(m_HdriIsUseLightOnly.onClick, () =>
			{
				RenderPref.Instance.Eyesight_HdriUseLightOnly = !RenderPref.Instance.Eyesight_HdriUseLightOnly;
				m_HdriIsUseLightOnly.IsChecked = RenderPref.Instance.Eyesight_HdriUseLightOnly;
				IsModifiedLightSetting = true;
			});

			// Text that does not parse keeps the stored rotation, but the modified flag is still
			// recomputed.
			EventDelegate.Add(m_HdriRotX.onChange, () =>
			{
				float result;
				if (float.TryParse(m_HdriRotX.value, out result))
				{
					RenderPref.Instance.Eyesight_HdriRotX = result;
				}
				IsModifiedLightSetting = true;
			});
			EventDelegate.Add(m_HdriRotY.onChange, () =>
			{
				float result;
				if (float.TryParse(m_HdriRotY.value, out result))
				{
					RenderPref.Instance.Eyesight_HdriRotY = result;
				}
				IsModifiedLightSetting = true;
			});
		}

		// m_LightType (Default)
		{
			// Selecting a light preset copies its values into RenderPref when the name is found,
			// recomputes the modified flag and refreshes every section; an unknown name only
			// changes the stored name.
			m_PopupRoot_Light_CustomPreset.onSelectMenuItem += (SBMenuItem item) =>
			{
				RenderPref.Instance.Eyesight_Light_PresetName = item.OriginalText;

				RenderBackgroundAndLightConfig config;
				if (RenderManager.Instance.m_RendererConfigDic_Light.TryGetValue(RenderPref.Instance.Eyesight_Light_PresetName, out config))
				{
					config.ApplyToRenderPref(RenderPref.Instance);
				}
				IsModifiedLightSetting = false;
				initComponenets();
			};

			EventDelegate.Add(m_Button_Light_CustomPreset_Save.onClick, OnClickSave_Light);
			EventDelegate.Add(m_Button_Light_CustomPreset_SaveAs.onClick, OnClickSaveAs_Light);

			// The menu value is parsed case-insensitively as a LightT_Eyesight name; Enum.Parse
			// throws if it matches no member. A new type resets rotation to 0,0 and intensity to
			// 1.
			m_LightType.onSelectMenuItem = (SBMenuItem menuItem) =>
			{
				var lightType = (RenderPref.LightT_Eyesight)Enum.Parse(typeof(RenderPref.LightT_Eyesight), menuItem.mValue, true);
				RenderPref.Instance.Eyesight_LightType = lightType;

				RenderPref.Instance.Eyesight_LightRotX = 0;
				RenderPref.Instance.Eyesight_LightRotY = 0;
				RenderPref.Instance.Eyesight_LightIntensity = 1;

				UpdateLight();
				IsModifiedLightSetting = true;
			};
			// Parses the menu value as a LightPositionT name, case-insensitively, and refreshes
			// the light section.
			m_LightPosition.onSelectMenuItem = (SBMenuItem menuItem) =>
			{
				var positionType = (RenderPref.LightPositionT)Enum.Parse(typeof(RenderPref.LightPositionT), menuItem.mValue, true);
				RenderPref.Instance.Eyesight_LightPositoinType = positionType;

				UpdateLight();
				IsModifiedLightSetting = true;
			};
			// The light section is refreshed only when the text parses; the modified flag is
			// recomputed either way.
			EventDelegate.Add(m_LightRotX.onChange, () =>
			{
				float result;
				if (float.TryParse(m_LightRotX.value, out result))
				{
					RenderPref.Instance.Eyesight_LightRotX = result;
					UpdateLight();
				}
				IsModifiedLightSetting = true;
			});
			EventDelegate.Add(m_LightRotY.onChange, () =>
			{
				float result;
				if (float.TryParse(m_LightRotY.value, out result))
				{
					RenderPref.Instance.Eyesight_LightRotY = result;
					UpdateLight();
				}
				IsModifiedLightSetting = true;
			});
			// Slider value 0.4 gives intensity 0.4 with the constant at 1; UpdateLight then writes
			// the rounded value into the text input unless it has focus.
			EventDelegate.Add(m_LightIntensitySlider.onChange, () =>
			{
				RenderPref.Instance.Eyesight_LightIntensity = LIGHT_INTENSITY_SLIDER_MAX * m_LightIntensitySlider.value;
				UpdateLight();
				IsModifiedLightSetting = true;
			});
			EventDelegate.Add(m_LightIntensityInput.onChange, () =>
			{
				float result;
				if (float.TryParse(m_LightIntensityInput.value, out result))
				{
					RenderPref.Instance.Eyesight_LightIntensity = result;
					UpdateLight();
				}
				IsModifiedLightSetting = true;
			});
		}

		// m_GPUOptionOnOff
		{
			// Tab 1 turns GPU rendering on; UpdateDevice may still force it off on unsupported
			// hardware.
			m_Device.onActived = (int index) =>
			{
				RenderPref.Instance.Eyesight_IsUseGPU = (index == 1);
				UpdateDevice();
			};

			// The tooltip text depends on whether the platform is Mac.
			m_DeviceShadow.GetComponent<UIEventListener>().onHover = (GameObject go, bool state) =>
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
		}

		// m_CameraSettings
		{
			// Applies a camera preset: the stored preset type is restored, the zoom and pan inputs
			// are filled without notifying their handlers, and the stored rotation in degrees is
			// converted to radians for OnChangeRotation.
			m_PopupRoot_Camera_CustomPreset.onSelectMenuItem += (SBMenuItem item) =>
			{
				RenderPref.Instance.Eyesight_Camera_PresetName = item.OriginalText;

				RenderCameraConfig config;
				if (RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue(RenderPref.Instance.Eyesight_Camera_PresetName, out config))
				{
					RenderPref.Instance.Eyesight_CameraPreset = config.Eyesight_CameraPreset;

					// Zoom text uses plain formatting while pan is limited to two decimals.
					m_CameraZoomScale.Set(string.Format("{0}", config.zoomScale), false);
					m_CameraPanX.Set(string.Format("{0:0.##}", config.panX), false);
					m_CameraPanY.Set(string.Format("{0:0.##}", config.panY), false);

					// Zoom Scale (= Zoom Distance) 변경.
					m_orbitControl.ZoomScale = config.zoomScale;

					// Moves the orbit target using the preset's pan and angles before the panel is
					// refreshed.
					OnChangeRotation(config.rotationX * Mathf.Deg2Rad, config.rotationY * Mathf.Deg2Rad, config.panX, config.panY);
				}
				IsModifiedCameraSetting = false;
				initComponenets();
			};

			EventDelegate.Add(m_Button_Camera_CustomPreset_Save.onClick, OnClickSave_Camera);
			EventDelegate.Add(m_Button_Camera_CustomPreset_SaveAs.onClick, OnClickSaveAs_Camera);
			// Ignored while the panel is inactive; otherwise copies the camera state into the
			// inputs and recomputes the modified flag.
			m_preview.onChangePreview += () =>
			{
				if (isActiveAndEnabled == false) return;
				UpdateCameraSetup();
				IsModifiedCameraSetting = true;
			};

			// m_ElevationAngleMenu
			m_CameraPresetTabControl.onActived += (int index) =>
			{
				// For Rot30 the angles become fai -30° (about -0.5236 rad) and theta 30°; any
				// other non-Custom preset falls to fai 0°, theta 90°. Custom keeps the orbit
				// camera's current angles.
				RenderPref.CameraPresetT cameraPresetType = (RenderPref.CameraPresetT)index;
				RenderPref.Instance.Eyesight_CameraPreset = cameraPresetType;
				m_CameraPresetTabControl.SetActiveTab((int)cameraPresetType, false);
				m_CameraRotBlocked.gameObject.SetActive(cameraPresetType != RenderPref.CameraPresetT.Custom);

				float fai, theta;

				// 카메라 프리셋일 때
				if (cameraPresetType != RenderPref.CameraPresetT.Custom)
				{
					switch (cameraPresetType)
					{
						case RenderPref.CameraPresetT.Rot30: fai = -30 * Mathf.Deg2Rad; theta = 30 * Mathf.Deg2Rad; break;
						case RenderPref.CameraPresetT.Rot45: fai = -30 * Mathf.Deg2Rad; theta = 45 * Mathf.Deg2Rad; break;
						case RenderPref.CameraPresetT.Rot60: fai = -30 * Mathf.Deg2Rad; theta = 60 * Mathf.Deg2Rad; break;
						default: fai = 0 * Mathf.Deg2Rad; theta = 90 * Mathf.Deg2Rad; break;
					}
				}
				else
				{
					fai = m_orbitControl.fai;
					theta = m_orbitControl.theta;
				}

				// A pan field that does not parse, for example while it is still empty mid-edit,
				// keeps the current pan.
				OnChangeRotation(fai, theta, ParsePan(m_CameraPanX, true), ParsePan(m_CameraPanY, false));

				// Recomputes whether the camera still matches the named preset after the tab
				// change.
				IsModifiedCameraSetting = true;
			};
			EventDelegate.Add(m_CameraRotX.onChange, () =>
			{
				float x;
				if (float.TryParse(m_CameraRotX.value, out x))
				{
					// C# % keeps the sign: 370 becomes 10 and -370 becomes -10 before conversion
					// to radians.
					x = x % 360;
					OnChangeRotation(x * Mathf.Deg2Rad, m_orbitControl.theta, ParsePan(m_CameraPanX, true), ParsePan(m_CameraPanY, false));
				}
				IsModifiedCameraSetting = true;
			});
			EventDelegate.Add(m_CameraRotY.onChange, () =>
			{
				float y;
				if (float.TryParse(m_CameraRotY.value, out y))
				{
					y = y % 360;
					OnChangeRotation(m_orbitControl.fai, y * Mathf.Deg2Rad, ParsePan(m_CameraPanX, true), ParsePan(m_CameraPanY, false));
				}
				IsModifiedCameraSetting = true;
			});
			// Pan X and Y move the target along the orbit transform's current right and up axes,
			// unlike OnChangeRotation, which builds axes from the angles.
			EventDelegate.Add(m_CameraPanX.onChange, () =>
			{
				float result;
				if (float.TryParse(m_CameraPanX.value, out result))
				{
					Vector3 targetPos = CalcTargetPosFromPan(
						result, ParsePan(m_CameraPanY, false),
						m_orbitControl.transform.right, m_orbitControl.transform.up);
					m_orbitControl.TargetPos = targetPos;
				}
				IsModifiedCameraSetting = true;
			});
			EventDelegate.Add(m_CameraPanY.onChange, () =>
			{
				float result;
				if (float.TryParse(m_CameraPanY.value, out result))
				{
					Vector3 targetPos = CalcTargetPosFromPan(
						ParsePan(m_CameraPanX, true), result,
						m_orbitControl.transform.right, m_orbitControl.transform.up);
					m_orbitControl.TargetPos = targetPos;
				}
				IsModifiedCameraSetting = true;
			});

			// m_ZoomScaleInput
			{
				// Both limits convert zoom distances of 10 and 50000 into scales; AdjustZoomScale
				// uses the same pair.
				float limitZoomScaleMin = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
				float limitZoomScaleMax = OrbitControl.ConvertZoomDistanceToZoomScale(50000f);

				// A parsed value outside the limits returns early, leaving the zoom and the
				// modified flag untouched; AdjustZoomScale clamps the text on deselect or submit.
				EventDelegate.Add(m_CameraZoomScale.onChange, () =>
				{
					float zoomScale;
					if (float.TryParse(m_CameraZoomScale.value, out zoomScale))
					{
						if (zoomScale < limitZoomScaleMin || zoomScale > limitZoomScaleMax)
						{
							return;
						}
						m_orbitControl.ZoomScale = zoomScale;
					}
					IsModifiedCameraSetting = true;
				});

				EventDelegate.Add(m_CameraZoomScale.onDeselected, () =>
				{
					AdjustZoomScale();
				});
				EventDelegate.Add(m_CameraZoomScale.onSubmit, () =>
				{
					AdjustZoomScale();
				});
			}

			// m_FieldOfViewInput
			{
				// A parsed field of view goes straight to m_camera; text that does not parse
				// changes nothing until deselect.
				EventDelegate.Add(m_CameraFieldOfView.onChange, () =>
				{
					float result;
					if (float.TryParse(m_CameraFieldOfView.value, out result))
					{
						m_camera.fieldOfView = result;
						m_orbitControl.IsNeedToSetTransform = true;
					}
					IsModifiedCameraSetting = true;
				});

				// On leaving the field, text that does not parse is replaced by the camera's
				// current field of view rounded to two decimals.
				EventDelegate.Add(m_CameraFieldOfView.onDeselected, () =>
				{
					float result;
					if (float.TryParse(m_CameraFieldOfView.value, out result))
					{
						m_camera.fieldOfView = result;
						m_orbitControl.IsNeedToSetTransform = true;
					}
					else
					{
						m_CameraFieldOfView.Set(string.Format("{0:0.##}", Math.Round(m_camera.fieldOfView, 2)), false);
					}
					IsModifiedCameraSetting = true;
				});

				m_CameraFieldOfViewBlocked.GetComponent<UIEventListener>().onHover = (go, state) =>
				{
					if (state)
						UITooltip.Show("Field of view is available only for the perspective camera.");
					else
						UITooltip.Hide();
				};
			}
		}
		
		// m_MaterialEffectsSettings
		{
			// Status
			m_settings_MaterialEffects.onFinishTween += (bool state) =>
			{
				// Switches between the collapsed status row and the full settings when the
				// section's tween finishes.
				UpdateMaterialEffects();
			};
			// Each status toggle flips its preference and redraws the section.
			EventDelegate.Add(m_MaterialEffectsStatusStudLogo.onClick, () =>
			{
				RenderPref.Instance.Eyesight_IsStudLogo = !RenderPref.Instance.Eyesight_IsStudLogo;
				UpdateMaterialEffects();
			});
			EventDelegate.Add(m_MaterialEffectsStatusUV.onClick, () =>
			{
				RenderPref.Instance.Eyesight_IsUVDegradation = !RenderPref.Instance.Eyesight_IsUVDegradation;
				UpdateMaterialEffects();
			});
			EventDelegate.Add(m_MaterialEffectsStatusScratches.onClick, () =>
			{
				RenderPref.Instance.Eyesight_IsScratches = !RenderPref.Instance.Eyesight_IsScratches;
				UpdateMaterialEffects();
			});

			// Every button in the tab control flips the flag; UpdateMaterialEffects then moves the
			// active tab to match the new value.
			foreach (GameObject go in m_StudLogoOnOff.m_ContentList)
			{
				var _button = go.GetComponent<SBButton>();
				EventDelegate.Add(_button.onClick, () =>
				{
					RenderPref.Instance.Eyesight_IsStudLogo = !RenderPref.Instance.Eyesight_IsStudLogo;
					UpdateMaterialEffects();
				});
			}
			foreach (GameObject go in m_UVDegradationOnOff.m_ContentList)
			{
				var _button = go.GetComponent<SBButton>();
				EventDelegate.Add(_button.onClick, () =>
				{
					RenderPref.Instance.Eyesight_IsUVDegradation = !RenderPref.Instance.Eyesight_IsUVDegradation;
					UpdateMaterialEffects();
				});
			}
			foreach (GameObject go in m_ScratchesOnOff.m_ContentList)
			{
				var _button = go.GetComponent<SBButton>();
				EventDelegate.Add(_button.onClick, () =>
				{
					RenderPref.Instance.Eyesight_IsScratches = !RenderPref.Instance.Eyesight_IsScratches;
					UpdateMaterialEffects();
				});
			}

			// Setting
			{
				// UV Degradation
				EventDelegate.Add(m_UVDegradationMin.onChange, () =>
				{
					// Typed values are stored unclamped; OnDeselectMinMaxInput clamps them when
					// the field loses focus.
					float result;
					if (float.TryParse(m_UVDegradationMin.value, out result))
					{
						RenderPref.Instance.Eyesight_UVDegradationMin = result;
					}
				});
				// Both fields of a pair are checked together, so leaving either one clamps min and
				// max.
				EventDelegate.Add(m_UVDegradationMin.onDeselected, () =>
				{
					OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
				});

				EventDelegate.Add(m_UVDegradationMax.onChange, () =>
				{
					float result;
					if (float.TryParse(m_UVDegradationMax.value, out result))
					{
						RenderPref.Instance.Eyesight_UVDegradationMax = result;
					}
				});
				EventDelegate.Add(m_UVDegradationMax.onDeselected, () =>
				{
					OnDeselectMinMaxInput(m_UVDegradationMin, m_UVDegradationMax);
				});

				// Scratches
				EventDelegate.Add(m_ScratchesMin.onChange, () =>
				{
					float result;
					if (float.TryParse(m_ScratchesMin.value, out result))
					{
						RenderPref.Instance.Eyesight_ScratchesMin = result;
					}
				});
				EventDelegate.Add(m_ScratchesMin.onDeselected, () =>
				{
					OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
				});

				EventDelegate.Add(m_ScratchesMax.onChange, () =>
				{
					float result;
					if (float.TryParse(m_ScratchesMax.value, out result))
					{
						RenderPref.Instance.Eyesight_ScratchesMax = result;
					}
				});
				EventDelegate.Add(m_ScratchesMax.onDeselected, () =>
				{
					OnDeselectMinMaxInput(m_ScratchesMin, m_ScratchesMax);
				});
			}
		}

		// Hooks every section so expanding or collapsing relays out the panel.
		m_settings_RenderQuality.onFinishTween += handleChildCollapsableWidgetChanged;
		m_settings_Background.onFinishTween += handleChildCollapsableWidgetChanged;
		m_settings_Device.onFinishTween += handleChildCollapsableWidgetChanged;
		m_settings_CameraSetup.onFinishTween += handleChildCollapsableWidgetChanged;
		m_settings_MaterialEffects.onFinishTween += handleChildCollapsableWidgetChanged;
	}

	/// <summary>
	/// Stores the angles, then places the orbit target so the requested pan holds in the camera
	/// frame described by those angles.
	/// </summary>
	void OnChangeRotation(float fai, float theta, float panX, float panY)
	{
		m_orbitControl.fai = fai;
		m_orbitControl.theta = theta;

		// fai becomes a negated pitch about X and theta a yaw about Y; yaw is applied after pitch.
		var _fai = Quaternion.Euler(-1 * fai * Mathf.Rad2Deg, 0, 0);
		var _theta = Quaternion.Euler(0, theta * Mathf.Rad2Deg, 0);
		var _quat = _theta * _fai;
		// The axes come from the new angles, not from m_orbitControl.transform. With fai 0 and
		// theta 0 the axes are (1,0,0) and (0,-1,0), so pan 2, 1 puts the target at model centre
		// plus (-2, 1, 0).
		m_orbitControl.TargetPos = CalcTargetPosFromPan(
								panX, panY,
								_quat * Vector3.right, _quat * new Vector3(0, -1, 0));

		m_orbitControl.IsNeedToSetTransform = true;
	}

	/// <summary>
	/// Falls back to the pan derived from the current camera when the input does not parse, for
	/// example while it is empty during editing.
	/// </summary>
	float ParsePan(UIInput input, bool isX)
	{
		float result;
		if (float.TryParse(input.value, out result)) return result;
		Vector2 pan = CalcPan();
		return isX ? pan.x : pan.y;
	}

	// (카메라 position - target position) 로 구한 벡터를 target에 적용시키는 것으로 역산
	Vector2 CalcPan()
	{
		// A ray from the camera along its forward axis is intersected with the plane through the
		// model's bounds centre that faces the camera.
		Vector3 targetPos = BelleMex.Instance.LoadedFile.ActiveModel.Bounds.center;

		Ray ray = new Ray(m_orbitControl.transform.position, m_orbitControl.transform.forward);
		Plane plane = new Plane(m_orbitControl.transform.forward, targetPos);
		float hitResult;
		plane.Raycast(ray, out hitResult);
		Vector3 hitPos = ray.GetPoint(hitResult);

		// The offset from that hit point to the centre, projected on the camera's right and up
		// axes, is the pan; a camera looking straight at the centre gives (0, 0).
		// CalcTargetPosFromPan with the same axes returns the hit point.
		Vector3 diff = targetPos - hitPos;
		float panX = Vector3.Dot(diff, m_orbitControl.transform.right);
		float panY = Vector3.Dot(diff, m_orbitControl.transform.up);
		return new Vector2(panX, panY);
	}

	/// <summary>
	/// Returns the model's bounds centre minus panX along right and panY along up, so it depends on
	/// a loaded active model.
	/// </summary>
	public static Vector3 CalcTargetPosFromPan(float panX, float panY, Vector3 right, Vector3 up)
	{
		Vector3 center = BelleMex.Instance.LoadedFile.ActiveModel.Bounds.center;

		Vector3 diff = (right * panX) + (up * panY);
		return center - diff;
	}

	/// <summary>
	/// The first click anywhere hides the notice and removes this handler, so it fires once per
	/// showing.
	/// </summary>
	public void CheckClickOutGPUNoti(GameObject go)
	{
		m_GPUDriverNoti.gameObject.SetActive(false);
		UICamera.onClick -= CheckClickOutGPUNoti;
	}

	/// <summary>
	/// Offers GPU rendering only when not on Mac and the device name contains "nvidia" in any case;
	/// otherwise the preference is forced off and the shadow overlay shown.
	/// </summary>
	public void UpdateDevice()
	{
		string graphicsDeviceName = SystemInfo.graphicsDeviceName;
		if (!BelleMex.IsMac && graphicsDeviceName.ToLower().Contains("nvidia"))
		{
			m_settings_Device.gameObject.SetActive(true);
			m_DeviceShadow.gameObject.SetActive(false);

			m_Device.SetActiveTab((RenderPref.Instance.Eyesight_IsUseGPU ? 1 : 0), false);

			// Preference flag makes the driver notice appear only the first time GPU use is seen
			// on.
			if (RenderPref.Instance.Eyesight_IsUseGPU == true && RenderPref.Instance.Eyesight_IsShownGPUDriverUpdateNoti == false)
			{
				RenderPref.Instance.Eyesight_IsShownGPUDriverUpdateNoti = true;
				m_GPUDriverNoti.gameObject.SetActive(true);
				UICamera.onClick += CheckClickOutGPUNoti;
			}
		}
		else
		{
			// Hides the device section and forces CPU rendering.
			m_settings_Device.gameObject.SetActive(false);

			RenderPref.Instance.Eyesight_IsUseGPU = false;
			m_DeviceShadow.gameObject.SetActive(true);
			m_Device.SetActiveTab(0, false);
		}
	}

	public bool IsUseGPU()
	{
		return RenderPref.Instance.Eyesight_IsUseGPU;
	}

	/// <summary>
	/// Selects the background tab, refreshes the floor widgets and sends the resulting floor colour
	/// to listeners.
	/// </summary>
	public void UpdateFloorColor()
	{
		RenderPref.BackgroundT backgroundType = RenderPref.Instance.Eyesight_BackgroundType;
		// Invokes the background section's tween subscribers directly, which include
		// handleChildCollapsableWidgetChanged, so the panel relays out after the floor widgets
		// change.
		if (m_settings_Background.onFinishTween != null)
		{
			m_settings_Background.onFinishTween(true);
		}

		// Stays clear if the background type is neither FloorOnly nor Transparent.
		Color color = new Color(0, 0, 0, 0);
		if (backgroundType == RenderPref.BackgroundT.FloorOnly)
		{
			m_BackgroundTabControl.SetActiveTab(0, false);

			// Floor Color
			color = m_FloorColorTile.color = RenderPref.Instance.Eyesight_FloorColor;

			// With nine children there are eight slots; favourites beyond the slot count are not
			// shown, and the add button hides once every slot is filled.
			int itemCount = m_FloorColorFavFlow.transform.childCount;
			int maxCount = itemCount - 1;
			List<Color> colorList = RenderPref.Instance.Eyesight_FloorColorFav;
			for (int i = 0; i < maxCount; i++)
			{
				Transform t = m_FloorColorFavFlow.transform.GetChild(i);
				if (i >= colorList.Count)
				{
					t.gameObject.SetActive(false);
				}
				else
				{
					t.gameObject.SetActive(true);
					t.Find("Color").GetComponent<UISprite>().color = colorList[i];
					t.Find("Highlight").gameObject.SetActive(i == m_FloorColorFavSelectedIndex);
				}
			}

			// add button
			m_FloorColorFavAdd.gameObject.SetActive(colorList.Count < maxCount);
			// Relays out the slots after some were shown or hidden.
			m_FloorColorFavFlow.Reposition();
		}
		else if (backgroundType == RenderPref.BackgroundT.Transparent)
		{
			m_BackgroundTabControl.SetActiveTab(1, false);

			m_FloorTransShadowOnOff.IsChecked = RenderPref.Instance.Eyesight_IsFloorTransShadow;

			// Floor Color
			if (RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA ||
				RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA)
			{
				// The two RGBA PNG formats get a fully clear floor colour; every other image
				// format gets grey.
				color = new Color(0, 0, 0, 0);
			}
			else
			{
				color = Color.gray;
			}
		}

		if (onChangeFloorColor != null)
		{
			onChangeFloorColor(color);
		}
	}

	/// <summary>
	/// Selects the quality tab and fills the samples input, locked unless the quality is Custom.
	/// </summary>
	void UpdateRenderQuality()
	{
		RenderPref.RenderQualityT renderQuality = RenderPref.Instance.Eyesight_RenderQuality;

		// A quality value outside the four checked cases keeps tab 1.
		int tabIndex = 1;
		if (renderQuality == RenderPref.RenderQualityT.Medium)
			tabIndex = 0;
		else if (renderQuality == RenderPref.RenderQualityT.High)
			tabIndex = 1;
		else if (renderQuality == RenderPref.RenderQualityT.VeryHigh)
			tabIndex = 2;
		else if (renderQuality == RenderPref.RenderQualityT.Custom)
			tabIndex = 3;
		m_RenderQuality.SetActiveTab(tabIndex, false);

		if (renderQuality == RenderPref.RenderQualityT.Custom)
		{
			m_RenderSamplesBlocked.gameObject.SetActive(false);
			m_RenderSamplesInput.value = ("" + RenderPref.Instance.Eyesight_RenderSamplesCustom);
		}
		else
		{
			m_RenderSamplesBlocked.gameObject.SetActive(true);
			// Non-custom qualities show the sample count RenderPref.GetNumSamples returns for
			// them.
			m_RenderSamplesInput.value = ("" + RenderPref.GetNumSamples(renderQuality, 256));
		}

		
	}

	/// <summary>
	/// Redraws the light section from RenderPref and asks Update to refresh the preset label.
	/// </summary>
	void UpdateLight()
	{
		IsNeedUpdateLightPresetLabel = true;

		var lightType = RenderPref.Instance.Eyesight_LightType;
		m_LightType.transform.Find("name").GetComponent<UILabel>().text = lightType.ToString();

		// The blocked overlay is shown for every light type except Building and Mechanic; only
		// those two show a position name, the others show "-".
		bool isLightPositionBlocked = (lightType == RenderPref.LightT_Eyesight.Building || lightType == RenderPref.LightT_Eyesight.Mechanic);
		m_LightPositionBlocked.gameObject.SetActive(!isLightPositionBlocked); // 라이트 기본 속성 (ENV) 프리셋을 선택하면 라이트 위치 & 라이트 각도 조정이 불가능.
		if (isLightPositionBlocked)
		{
			string positionTypeStr = RenderImage_DefaultLightPresetPopup.GetStringByPresetType(RenderPref.Instance.Eyesight_LightPositoinType);
			m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = positionTypeStr;
		}
		else
		{
			m_LightPosition.transform.Find("name").GetComponent<UILabel>().text = "-";
		}

		// Inputs that have focus are not rewritten, so the text being typed stays as is.
		if (m_LightRotX.isSelected == false)
		{
			m_LightRotX.Set("" + RenderPref.Instance.Eyesight_LightRotX, false);
		}
		if (m_LightRotY.isSelected == false)
		{
			m_LightRotY.Set("" + RenderPref.Instance.Eyesight_LightRotY, false);
		}

		// intensity
		m_LightIntensitySlider.Set(Mathf.Min(RenderPref.Instance.Eyesight_LightIntensity / LIGHT_INTENSITY_SLIDER_MAX, LIGHT_INTENSITY_SLIDER_MAX), false);
		// The text input shows intensity rounded to two decimals, for example 1.237 becomes 1.24.
		if (m_LightIntensityInput.isSelected == false)
		{
			m_LightIntensityInput.Set(string.Format("{0:0.##}", Math.Round(RenderPref.Instance.Eyesight_LightIntensity, 2)), false);
		}
	}

	/// <summary>
	/// Copies the orbit camera state into the camera inputs, skipping any input that has focus, and
	/// asks Update to refresh the preset label.
	/// </summary>
	public void UpdateCameraSetup()
	{
		IsNeedUpdateCameraPresetLabel = true;

		RenderPref.CameraPresetT cameraPresetType = RenderPref.Instance.Eyesight_CameraPreset;
		m_CameraPresetTabControl.SetActiveTab((int)cameraPresetType, false);
		m_CameraRotBlocked.gameObject.SetActive(cameraPresetType != RenderPref.CameraPresetT.Custom);

		// Angles are shown in degrees rounded to two decimals; fai -0.5236 rad shows as -30.
		if (m_CameraRotX.isSelected == false) m_CameraRotX.Set(string.Format("{0:0.##}", Math.Round(m_orbitControl.fai * Mathf.Rad2Deg, 2)), false);
		if (m_CameraRotY.isSelected == false) m_CameraRotY.Set(string.Format("{0:0.##}", Math.Round(m_orbitControl.theta * Mathf.Rad2Deg, 2)), false);

		// The pan shown is derived from the camera transform, not read back from the inputs.
		Vector2 panPos = CalcPan();
		if (m_CameraPanX.isSelected == false) m_CameraPanX.Set(string.Format("{0:0.##}", Math.Round(panPos.x, 2)), false);
		if (m_CameraPanY.isSelected == false) m_CameraPanY.Set(string.Format("{0:0.##}", Math.Round(panPos.y, 2)), false);

		// ZoomScale
		if (m_CameraZoomScale.isSelected == false)
		{
			m_CameraZoomScale.Set(string.Format("{0:0.##}", Math.Round(m_orbitControl.ZoomScale, 2)), false);
		}

		// FieldOfView
		if (m_CameraFieldOfView.isSelected == false)
		{
			m_CameraFieldOfView.Set(string.Format("{0:0.##}", Math.Round(m_camera.fieldOfView, 2)), false);
		}
		// The field of view is locked when the preview camera is orthographic.
		m_CameraFieldOfViewBlocked.gameObject.SetActive(m_preview.m_camera.orthographic == true);
	}

	void UpdateMaterialEffects()
	{
		//===================================
		// Status
		//===================================
		if (m_settings_MaterialEffects.isCollapsed)
		{
			// Collapsed: only the compact status toggles are updated.
			m_MaterialEffectsStatus.gameObject.SetActive(true);

			m_MaterialEffectsStatusStudLogo.IsChecked = RenderPref.Instance.Eyesight_IsStudLogo;
			m_MaterialEffectsStatusUV.IsChecked = RenderPref.Instance.Eyesight_IsUVDegradation;
			m_MaterialEffectsStatusScratches.IsChecked = RenderPref.Instance.Eyesight_IsScratches;
		}
		else
		{
			// Expanded: the status row hides and the full on/off tabs and min/max fields are
			// filled from RenderPref.
			m_MaterialEffectsStatus.gameObject.SetActive(false);

			//===================================
			// Setting
			//===================================

			// StudLogo
			m_StudLogoOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsStudLogo ? 0 : 1, true);

			// UV Degradation
			m_UVDegradationOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsUVDegradation ? 0 : 1, false);
			m_UVDegradationMin.Set(string.Format("{0:0.##}", Math.Round(RenderPref.Instance.Eyesight_UVDegradationMin, 2)), false);
			m_UVDegradationMax.Set(string.Format("{0:0.##}", Math.Round(RenderPref.Instance.Eyesight_UVDegradationMax, 2)), false);

			// Scratches
			m_ScratchesOnOff.SetActiveTab(RenderPref.Instance.Eyesight_IsScratches ? 0 : 1, false);
			m_ScratchesMin.Set(string.Format("{0:0.##}", Math.Round(RenderPref.Instance.Eyesight_ScratchesMin, 2)), false);
			m_ScratchesMax.Set(string.Format("{0:0.##}", Math.Round(RenderPref.Instance.Eyesight_ScratchesMax, 2)), false);
		}
	}

	/// <summary>
	/// Clamps min into 0..1 (text that does not parse becomes 0) and max into min..1. A rewrite
	/// that changes the value notifies the field's onChange so the clamped number is stored; for
	/// example min 1.5 and max 0.4 become 1 and 1.
	/// </summary>
	void OnDeselectMinMaxInput(UIInput minInput, UIInput maxInput)
	{
		float min;
		if (float.TryParse(minInput.value, out min) == false)
		{
			// Text that does not parse is reset to 0.
			min = 0;
			minInput.Set(string.Format("{0:0.##}", Math.Round(min, 2)), true);
		}
		else if (min < 0)
		{
			min = 0;
			minInput.Set(string.Format("{0:0.##}", Math.Round(min, 2)), true);
		}
		else if (min > 1)
		{
			min = 1;
			minInput.Set(string.Format("{0:0.##}", Math.Round(min, 2)), true);
		}
		else
		{
			minInput.Set(string.Format("{0:0.##}", Math.Round(min, 2)), false);
		}

		float max;
		if (float.TryParse(maxInput.value, out max) == false)
		{
			// Text that does not parse falls back to the stored UV degradation max, clamped into
			// min..1.
			max = RenderPref.Instance.Eyesight_UVDegradationMax;
			max = Mathf.Max(Mathf.Min(max, 1), min);
			maxInput.Set(string.Format("{0:0.##}", Math.Round(max, 2)), true);
		}
		else
		{
			// With min 0.2, typed max 0.7 is unchanged and is rewritten without notifying; typed
			// max 1.3 becomes 1 and is rewritten with notification.
			float newMax = Mathf.Max(Mathf.Min(max, 1), min);
			if (!Vertex.FastApproximately(newMax, max, 0.001f))
			{
				maxInput.Set(string.Format("{0:0.##}", Math.Round(newMax, 2)), true);
			}
			else
			{
				maxInput.Set(string.Format("{0:0.##}", Math.Round(newMax, 2)), false);
			}
		}
	}

	/// <summary>
	/// Clamps the zoom input to the limits derived from zoom distances 10 and 50000, the same pair
	/// as the onChange handler, and applies the result to the orbit control.
	/// </summary>
	void AdjustZoomScale()
	{
		float zoomScale;
		float minZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(10f);
		float maxZoomScale = OrbitControl.ConvertZoomDistanceToZoomScale(50000f);

		// Text that does not parse resets to the minimum scale.
		if (float.TryParse(m_CameraZoomScale.value, out zoomScale) == false)
		{
			m_CameraZoomScale.Set("" + minZoomScale, true);
			m_orbitControl.ZoomScale = minZoomScale;
		}
		else if (zoomScale < minZoomScale)
		{
			m_CameraZoomScale.Set("" + minZoomScale, true);
			m_orbitControl.ZoomScale = minZoomScale;
		}
		else if (zoomScale > maxZoomScale)
		{
			m_CameraZoomScale.Set("" + maxZoomScale, true);
			m_orbitControl.ZoomScale = maxZoomScale;
		}
		else if (m_orbitControl.ZoomScale != zoomScale)
		{
			m_orbitControl.ZoomScale = zoomScale;
		}
		else
		{
			return;
		}
		// Reached only when the zoom changed, so an unchanged value leaves the modified flag
		// alone.
		IsModifiedCameraSetting = true;
	}

	void OnSelectItemFavColor(GameObject go, SBMenuItem item)
	{
		// Other menu items are ignored.
		if (item.OriginalText == "Remove")
		{
			// Removes the favourite whose menu was opened; the selection stays on its own colour.
			int index = m_FloorColorFavItems.IndexOf(go);
			RenderPref.Instance.Remove_Eyesight_FloorColorFav(index);
			// Selected 3 and removing 1 leaves the selection at 2; removing the selected slot
			// clears the selection.
			if (index == m_FloorColorFavSelectedIndex)
				m_FloorColorFavSelectedIndex = -1;
			else if (index < m_FloorColorFavSelectedIndex)
				m_FloorColorFavSelectedIndex--;
			UpdateFloorColor();
		}
	}

	/// <summary>
	/// Clicking an unselected favourite selects and applies it; clicking the selected one opens the
	/// picker to edit it.
	/// </summary>
	void OnClickFavColor(GameObject go)
	{
		int index = m_FloorColorFavItems.IndexOf(go);
		// Clicks on objects that are not favourite slots are ignored.
		if (index < 0) return;
		List<Color> colorList = RenderPref.Instance.Eyesight_FloorColorFav;
		Color color = colorList[index];

		// The selected favourite opens the picker instead of being applied again.
		if (index == m_FloorColorFavSelectedIndex)
		{
			// NGUI reports the left mouse button as -1, so other buttons and touches do not open
			// the picker.
			if (UICamera.currentTouchID != -1) return;
			Color prevColor = color;
			ColorPickerDialog dialog = ColorPickerDialog.Instantiate(prevColor);
			dialog.onColorChange += (Color _color) =>
			{
				if (onChangeFloorColor != null) onChangeFloorColor(_color);
			};
			// Ok updates the floor colour, the tile, the slot's swatch and the stored favourite at
			// the same index.
			dialog.onOkay += (Color _color) =>
			{
				RenderPref.Instance.Eyesight_FloorColor = _color;
				m_FloorColorTile.color = _color;
				m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>().color = _color;
				RenderPref.Instance.Set_Eyesight_FloorColorFav(index, _color);
			};
			dialog.onCancel += () =>
			{
				if (onChangeFloorColor != null) onChangeFloorColor(prevColor);
			};
		}
		else
		{
			// Moves the highlight from the old selection to the clicked slot.
			if (m_FloorColorFavSelectedIndex != -1)
				m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject.SetActive(false);

			m_FloorColorFavSelectedIndex = index;
			m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject.SetActive(true);
			RenderPref.Instance.Eyesight_FloorColor = color;
			m_FloorColorTile.color = color;
			if (onChangeFloorColor != null) onChangeFloorColor(color);
		}
	}

	//=====================================
	// Light - Custom Preset
	//=====================================

	void OnClickSaveAs_Light()
	{
		// Asks for a new light preset name and saves the current preferences under it.
		TextInputWindow window = TextInputWindow.Instantiate();
		window.Title = "Create Light Preset";
		window.Message = "Choose a name of your new custom preset";

		// Suggests a free name by appending a counter from 2: when "Default" and "Default 2"
		// exist, the suggestion is "Default 3".
		int i = 2;
		string originName = RenderPref.Instance.Eyesight_Light_PresetName;
		string newName = originName;
		while (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(newName))
		{
			newName = originName + " " + i;
			i++;
		}
		window.DefaultText = newName;
		// Rejects any name already in the light preset dictionary.
		window.textChecker = (string str) =>
		{
			if (RenderManager.Instance.m_RendererConfigDic_Light.ContainsKey(str))
			{
				window.textCheckerFailureMessageFormat = "\"{0}\" is already in use.";
				return false;
			}
			return true;
		};
		// Stores the current preferences under the new name, selects it and recomputes the
		// modified flag, which is then false.
		window.onSubmit = (string str) =>
		{
			RenderManager.Instance.UpdatePresets(str, new RenderBackgroundAndLightConfig(RenderPref.Instance));
			RenderPref.Instance.Eyesight_Light_PresetName = str;
			m_Input_Light_CustomPreset.Set(str, false);
			IsModifiedLightSetting = false;
		};
	}

	void OnClickSave_Light()
	{
		// Overwrites the currently named preset, including the default one, with the current
		// preferences.
		RenderManager.Instance.UpdatePresets(RenderPref.Instance.Eyesight_Light_PresetName, new RenderBackgroundAndLightConfig(RenderPref.Instance));
		IsModifiedLightSetting = false;
		IsNeedUpdateLightPresetLabel = true;
	}

	void initComponents_LightPreset()
	{
		// Shows the selected preset name, falling back to the default name when it is not in the
		// dictionary.
		string presetName = RenderPref.Instance.Eyesight_Light_PresetName;
		RenderBackgroundAndLightConfig config = null;
		RenderManager.Instance.m_RendererConfigDic_Light.TryGetValue(presetName, out config);

		if (config == null)
		{
			presetName = RenderPref.Eyesight_DefaultPresetName;
		}
		m_Input_Light_CustomPreset.Set(presetName, false);

		// The modified mark and an enabled Save button appear only when the preferences differ
		// from the preset.
		m_Label_Light_CustomPreset_ModifiedMark.gameObject.SetActive(IsModifiedLightSetting);
		if (IsModifiedLightSetting)
		{
			UILabel label = m_Input_Light_CustomPreset.label;
			Bounds bounds = label.CalculateBounds();
			Vector3 originPos = bounds.min;
			// The mark is placed 5 units right of the printed name text, vertically centred on the
			// label bounds.
			originPos.x += label.printedSize.x + 5;
			originPos.y += bounds.size.y / 2;
			m_Label_Light_CustomPreset_ModifiedMark.transform.localPosition = originPos;
		}

		// Save As is always enabled.
		m_Button_Light_CustomPreset_Save.isEnabled = IsModifiedLightSetting;
		m_Button_Light_CustomPreset_SaveAs.isEnabled = true;
    }

	//=====================================
	// Camera - Custom Preset
	//=====================================

	RenderCameraConfig GenerateRenderCameraConfig()
	{
		// Rotation is recorded in degrees, matching what the camera preset handler converts back
		// to radians.
		float rotationX = m_orbitControl.fai * Mathf.Rad2Deg;
		float rotationY = m_orbitControl.theta * Mathf.Rad2Deg;
		// Pan is derived from the current camera transform.
		Vector2 panPos = CalcPan();
		float zoomScale = m_orbitControl.ZoomScale;
		
		return new RenderCameraConfig(RenderPref.Instance, rotationX, rotationY, panPos.x, panPos.y, zoomScale);
	}

	void OnClickSaveAs_Camera()
	{
		// Same flow as OnClickSaveAs_Light, for camera presets built from the orbit camera state.
		TextInputWindow window = TextInputWindow.Instantiate();
		window.Title = "Create Camera Preset";
		window.Message = "Choose a name of your new custom preset";

		// Suggests the first free name of the form "name N", starting at 2.
		int i = 2;
		string originName = RenderPref.Instance.Eyesight_Camera_PresetName;
		string newName = originName;
		while (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(newName))
		{
			newName = originName + " " + i;
			i++;
		}
		window.DefaultText = newName;
		window.textChecker = (string str) =>
		{
			if (RenderManager.Instance.m_RendererConfigDic_Camera.ContainsKey(str))
			{
				window.textCheckerFailureMessageFormat = "\"{0}\" is already in use.";
				return false;
			}
			return true;
		};
		window.onSubmit = (string str) =>
		{
			// Stores the current camera state under the new name and selects it.
			RenderManager.Instance.UpdatePresets(str, GenerateRenderCameraConfig());
			RenderPref.Instance.Eyesight_Camera_PresetName = str;
			m_Input_Camera_CustomPreset.Set(str, false);
			IsModifiedCameraSetting = false;
		};
	}

	void OnClickSave_Camera()
	{
		
		// Overwrites the currently named camera preset with the current orbit camera state.
		RenderManager.Instance.UpdatePresets(RenderPref.Instance.Eyesight_Camera_PresetName, GenerateRenderCameraConfig());
		IsModifiedCameraSetting = false;
		IsNeedUpdateCameraPresetLabel = true;
	}

	void initComponents_CameraPreset()
	{
		// Shows the selected camera preset name, falling back to the default name when it is not
		// in the dictionary.
		string presetName = RenderPref.Instance.Eyesight_Camera_PresetName;
		RenderCameraConfig config = null;
		RenderManager.Instance.m_RendererConfigDic_Camera.TryGetValue(presetName, out config);

		if (config == null)
		{
			presetName = RenderPref.Eyesight_DefaultPresetName;
		}
		m_Input_Camera_CustomPreset.Set(presetName, false);

		// The modified mark and an enabled Save button appear only when the camera differs from
		// the preset.
		m_Label_Camera_CustomPreset_ModifiedMark.gameObject.SetActive(IsModifiedCameraSetting);
		if (IsModifiedCameraSetting)
		{
			UILabel label = m_Input_Camera_CustomPreset.label;
			Bounds bounds = label.CalculateBounds();
			Vector3 originPos = bounds.min;
			originPos.x += label.printedSize.x + 5;
			originPos.y += bounds.size.y / 2;
			m_Label_Camera_CustomPreset_ModifiedMark.transform.localPosition = originPos;
		}

		m_Button_Camera_CustomPreset_Save.isEnabled = IsModifiedCameraSetting;
		m_Button_Camera_CustomPreset_SaveAs.isEnabled = true;
	}

	/// <summary>
	/// Refreshes each preset label at most once per frame, however many handlers set the flags.
	/// </summary>
	void Update()
	{
		if (IsNeedUpdateLightPresetLabel)
		{
			initComponents_LightPreset();
			IsNeedUpdateLightPresetLabel = false;
		}
		if (IsNeedUpdateCameraPresetLabel)
		{
			initComponents_CameraPreset();
			IsNeedUpdateCameraPresetLabel = false;
		}
	}
}
