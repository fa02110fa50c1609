/*
 * Keeps the renderer settings: it reads them all from a key-value preference store when built, and
 * writes each one back as it changes. The constructor loads every field, some with defaults taken
 * from values read before them. Each property setter updates its field and, if the value changed,
 * writes that key right away; flush() writes every field again. The light type, light position and
 * light intensity each have two stored values, and the background type decides which one the
 * properties show. FlushToTELBEVEXConfig turns the current settings into a renderer config, and
 * static helpers map between formats, file extensions, menu labels and sample counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class RenderPref : KeyValuePreferences
{
    // Common Settings
    public enum RendererT
    {
        /// <summary>
        /// Stored as its integer value under C_RendererType, so reordering or inserting members
        /// changes how saved values are read back.
        /// </summary>
        Eyesight = 0,
        POVRay,
        EyesightAnim,
    }

    /// <summary>
    /// Saved as an integer, so member order is part of the stored format. Both PNG members share
    /// the ".png" extension and differ only in their menu labels.
    /// </summary>
    public enum ImageFormatT
    {
        PNG_8_BIT_RGBA = 0,
        PNG_16_BIT_RGBA,
        JPG,
        BMP,
        GIF,
        MP4,
        MOV,
    }

    /// <summary>
    /// Each member's name, from ToString(), is the storage key. Renaming a member moves its key,
    /// and the saved value is no longer found. The numeric values are never stored.
    /// </summary>
    private enum CommonPrefT
    {
        C_IsCustomSize = 0,
        C_ImageWidth,
        C_ImageHeight,
        C_CustomWidth,
        C_CustomHeight,
        C_IsPortrait,
        C_ImageFormat,
        C_AnimFormat,
        C_IsCloseOnRender,
        C_DeviceOccupation,
        C_RendererType,
        C_ShouldShowQueueDone,
        C_QueueImageSaveDir,
    }

    /// <summary>
    /// ConvertDeviceOccupationToProcessPriority maps these levels to process priority classes.
    /// </summary>
    public enum DeviceOccupationT
    {
        Low = 0,
        Medium,
        High,
    }

    // Eyesight Only
    public enum RenderQualityT
    {
        /// <summary>
        /// Medium, High and VeryHigh map to fixed sample counts in GetNumSamples. Low and Custom
        /// both fall through to its custom argument.
        /// </summary>
        Low = 0,
        Medium,
        High,
        VeryHigh,
        Custom,
    }

    /// <summary>
    /// Also picks which of the two light slots the light type, light position and intensity
    /// properties read and write: FloorOnly uses the first slot, Transparent uses the second.
    /// </summary>
    public enum BackgroundT
    {
        FloorOnly = 0,
        Transparent,
    }

    /// <summary>
    /// Building and Mechanic select a built-in light preset in FlushToTELBEVEXConfig. Every other
    /// member takes the HDRI lighting path.
    /// </summary>
    public enum LightT_Eyesight
    {
        Building = 0,
        Mechanic,
        Asteroid,
        Dawn,
        Piazza,
    }

    /// <summary>
    /// Combined with Building or Mechanic to choose one of eight DefaultLightPresetT values in
    /// FlushToTELBEVEXConfig.
    /// </summary>
    public enum LightPositionT
    {
        FL = 0,
        FR,
        RL,
        RR,
    }

    public static string Eyesight_DefaultPresetName = "Default Setting";

    public enum CameraPresetT
    {
        Rot30 = 0,
        Rot45,
        Rot60,
        Rot90,
        Custom,
    }

    /// <summary>
    /// As with CommonPrefT, the member names are the storage keys. The second light's keys end in
    /// "2" and hold the values used when the background is Transparent.
    /// </summary>
    private enum EyesightPrefT
    {
        ES_RenderQuality = 0,
        ES_RenderSamplesCustom,
        ES_BackgroundType,
        ES_IsFloorTransShadow,
        ES_FloorColor,
        ES_FloorColorFav,
        ES_HdriFilePath,
        ES_HdriUseLightOnly,
        ES_HdriRotX,
        ES_HdriRotY,
        ES_LightType,
        ES_LightPositionType,
        ES_LightRotX,
        ES_LightRotY,
        ES_LightIntensity,
        ES_LightType2,
        ES_LightPositionType2,
        ES_LightRotX2,
        ES_LightRotY2,
        ES_LightIntensity2,
        ES_IsUseGPU,
        ES_IsShownGPUDriverUpdateNoti,
        ES_CameraPreset,
        ES_CameraRotX,
        ES_CameraRotY,
        ES_CameraPanX,
        ES_CameraPanY,
        ES_CameraZoomScale,
        ES_CameraFieldOfView,
        ES_IsStudLogo,
        ES_IsUVDegradation,
        ES_UVDegradationMin,
        ES_UVDegradationMax,
        ES_IsScratches,
        ES_ScratchesMin,
        ES_ScratchesMax,
        ES_Light_Preset,
        ES_Camera_Preset,
    }

    /// <summary>
    /// Holds the standard output size. CustomWidth and CustomHeight are kept apart, and
    /// IsCustomSize picks between the two pairs.
    /// </summary>
    private bool m_IsCustomSize;
    private int m_ImageWidth;
    private int m_ImageHeight;
    private int m_CustomWidth;
    private int m_CustomHeight;
    private bool m_IsPortrait;
    private ImageFormatT m_ImageFormat;
    private bool m_IsCloseOnRender;
    private DeviceOccupationT m_DeviceOccupation;
    private RendererT m_RendererType;
    private bool m_ShouldShowQueueDone;
    private string m_QueueImageSaveDir;
    private RenderQualityT m_Eyesight_RenderQuality;
    private int m_Eyesight_RenderSamplesCustom;
    private BackgroundT m_Eyesight_BackgroundType;
    private Color m_Eyesight_FloorColor;
    /// <summary>
    /// Created here so the constructor can append the parsed favourite colours to it.
    /// </summary>
    private List<Color> m_Eyesight_FloorColorFav = new List<Color>();
    private bool m_Eyesight_IsFloorTransShadow;
    private string m_Eyesight_HdriFilePath;
    private bool m_Eyesight_HdriUseLightOnly;
    private float m_Eyesight_HdriRotX;
    private float m_Eyesight_HdriRotY;
    /// <summary>
    /// First light slot, used when the background is FloorOnly. The constructor limits it to
    /// Building or Mechanic.
    /// </summary>
    private LightT_Eyesight m_Eyesight_LightType;
    private LightPositionT m_Eyesight_LightPositionType;
    private float m_Eyesight_LightRotX;
    private float m_Eyesight_LightRotY;
    private float m_Eyesight_LightIntensity;
    /// <summary>
    /// Second light slot, used when the background is Transparent. The constructor does not limit
    /// it, so an HDRI light type is kept here.
    /// </summary>
    private LightT_Eyesight m_Eyesight_LightType2;
    private LightPositionT m_Eyesight_LightPositionType2;
    private float m_Eyesight_LightRotX2;
    private float m_Eyesight_LightRotY2;
    private float m_Eyesight_LightIntensity2;
    private bool m_Eyesight_IsUseGPU;
    private bool m_Eyesight_IsShownGPUDriverUpdateNoti;
    private CameraPresetT m_Eyesight_CameraPreset;
    private bool m_Eyesight_IsStudLogo;
    /// <summary>
    /// Backs Eyesight_IsUVDegradation. Its key is ES_IsUVDegradation, so the field's spelling does
    /// not affect storage.
    /// </summary>
    private bool m_Eyesight_IsUVDegradetaion;
    private float m_Eyesight_UVDegradetaionMin;
    private float m_Eyesight_UVDegradetaionMax;
    private bool m_Eyesight_IsScratches;
    private float m_Eyesight_ScratchesMin;
    private float m_Eyesight_ScratchesMax;
    private string m_Eyesight_Light_PresetName;
    private string m_Eyesight_Camera_PresetName;

    /// <summary>
    /// Loads every setting once, in this order. Several defaults depend on values read earlier, so
    /// moving a read above the line it depends on changes what a fresh install gets.
    /// </summary>
    public RenderPref(string preferenceName = "Render") : base(preferenceName)
    {
        // Common Settings
        m_IsCustomSize = GetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), false);
        // With no saved keys the size is 800 x 600.
        m_ImageWidth = GetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), 800);
        m_ImageHeight = GetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), 600);
        // A missing custom size falls back to the standard size just read. With nothing saved, the
        // custom size is also 800 x 600.
        m_CustomWidth = GetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), m_ImageWidth);
        m_CustomHeight = GetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), m_ImageHeight);
        // Defaults to portrait only when height is greater than width. For the 800 x 600 default
        // that is false.
        m_IsPortrait = GetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), (m_ImageHeight > m_ImageWidth));
        m_ImageFormat = (ImageFormatT)GetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)ImageFormatT.PNG_8_BIT_RGBA);
        m_IsCloseOnRender = GetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), true);
        m_DeviceOccupation = (DeviceOccupationT)GetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)DeviceOccupationT.High);
        m_RendererType = (RendererT)GetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)RendererT.Eyesight);
        m_ShouldShowQueueDone = GetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), true);
        m_QueueImageSaveDir = GetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), string.Empty);

        // Eyesight Only
        m_Eyesight_RenderQuality = (RenderQualityT)GetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)RenderQualityT.Medium);
        // A missing custom sample count defaults to GetNumSamples(High), which is 256.
        m_Eyesight_RenderSamplesCustom = GetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), RenderPref.GetNumSamples(RenderQualityT.High));
        m_Eyesight_BackgroundType = (BackgroundT)GetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), (int)BackgroundT.FloorOnly);
        m_Eyesight_FloorColor = GetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), new Color(0.8f, 0.8f, 0.8f));
        // Favourites are stored as one comma-separated string. Splitting an empty string gives a
        // single empty item, which the check below skips, leaving the list empty.
        string strColorList = GetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), string.Empty);
        string[] listColor = strColorList.Split(',');
        foreach (var strColor in listColor)
        {
            var checkStr = strColor.Trim();
            // Skips blanks left by stray or doubled commas, such as "a,,b".
            if (string.IsNullOrEmpty(checkStr))
            {
                continue;
            }
            // The round trip depends on colorToString never writing a comma, because this side
            // splits on commas before parsing each colour.
            var color = KeyValuePreferences.parseStringToColor(checkStr, Color.white);
            m_Eyesight_FloorColorFav.Add(color);
        }
        m_Eyesight_IsFloorTransShadow = GetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), true);
        m_Eyesight_HdriFilePath = GetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), string.Empty);
        m_Eyesight_HdriUseLightOnly = GetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), false);
        m_Eyesight_HdriRotX = GetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), 0.0f);
        m_Eyesight_HdriRotY = GetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), 0.0f);
        // The stored type is read raw first, because the second slot uses this raw value as its
        // default. Example: with a saved 3 (Dawn) and no ES_LightType2 key, slot one becomes
        // Building and slot two becomes Dawn.
        LightT_Eyesight lightLeftType = (LightT_Eyesight)GetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), (int)LightT_Eyesight.Building);
        // Slot one only takes the built-in light types. Any other saved value resets it to
        // Building.
        if (lightLeftType == LightT_Eyesight.Building || lightLeftType == LightT_Eyesight.Mechanic)
        {
            m_Eyesight_LightType = lightLeftType;
        }
        else
        {
            m_Eyesight_LightType = LightT_Eyesight.Building;
        }
        m_Eyesight_LightPositionType = (LightPositionT)GetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), (int)LightPositionT.FL);
        m_Eyesight_LightRotX = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), 0.0f);
        m_Eyesight_LightRotY = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), 0.0f);
        m_Eyesight_LightIntensity = GetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), 1.0f);
        // Each second-slot value defaults to its first-slot counterpart. A user with no
        // second-slot keys starts with both slots matching, apart from the light type limit above.
        m_Eyesight_LightType2 = (LightT_Eyesight)GetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), (int)lightLeftType);
        m_Eyesight_LightPositionType2 = (LightPositionT)GetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), (int)m_Eyesight_LightPositionType);
        m_Eyesight_LightRotX2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), m_Eyesight_LightRotX);
        m_Eyesight_LightRotY2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), m_Eyesight_LightRotY);
        m_Eyesight_LightIntensity2 = GetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), m_Eyesight_LightIntensity);
        m_Eyesight_IsUseGPU = GetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), true);
        m_Eyesight_IsShownGPUDriverUpdateNoti = GetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), false);
        // With nothing saved, the camera preset is Custom rather than one of the fixed rotations.
        m_Eyesight_CameraPreset = (CameraPresetT)GetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), (int)CameraPresetT.Custom);
        m_Eyesight_IsStudLogo = GetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), true);
        m_Eyesight_IsUVDegradetaion = GetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), false);
        m_Eyesight_UVDegradetaionMin = GetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), 0.15f);
        m_Eyesight_UVDegradetaionMax = GetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), 0.5f);
        m_Eyesight_IsScratches = GetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), false);
        m_Eyesight_ScratchesMin = GetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), 0.0f);
        m_Eyesight_ScratchesMax = GetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), 0.3f);
        m_Eyesight_Light_PresetName = GetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), string.Empty);
        m_Eyesight_Camera_PresetName = GetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), string.Empty);
    }

    public static RenderPref Instance
    {
        // Returns the RenderPref held by the shared Preferences object, not a new instance, so
        // changes through it are seen everywhere that uses Instance.
        get { return Preferences.Instance.RenderPref; }
    }


    /// <summary>
    /// Writes every field to its key without checking for changes. The properties already write on
    /// change, so this re-saves the whole state, including both light slots taken straight from the
    /// fields.
    /// </summary>
    public void flush()
    {
        // Common Settings
        SetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), m_IsCustomSize);
        SetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)m_RendererType);
        SetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), m_ImageWidth);
        SetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), m_ImageHeight);
        SetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), m_CustomWidth);
        SetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), m_CustomHeight);
        SetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), m_IsPortrait);
        SetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)m_ImageFormat);
        SetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), m_IsCloseOnRender);
        SetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)m_DeviceOccupation);
        SetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), m_ShouldShowQueueDone);
        SetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), m_QueueImageSaveDir);

        // Eyesight Only
        SetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)m_Eyesight_RenderQuality);
        SetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), m_Eyesight_RenderSamplesCustom);
        SetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), (int)m_Eyesight_BackgroundType);
        SetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), m_Eyesight_IsFloorTransShadow);
        SetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), m_Eyesight_FloorColor);
        // The favourites list is written in the same comma-joined form the constructor parses.
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());
        SetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), m_Eyesight_HdriFilePath);
        SetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), m_Eyesight_HdriUseLightOnly);
        SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), m_Eyesight_HdriRotX);
        SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), m_Eyesight_HdriRotY);
        SetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), (int)m_Eyesight_LightType);
        SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), (int)m_Eyesight_LightPositionType);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), m_Eyesight_LightRotX);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), m_Eyesight_LightRotY);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), m_Eyesight_LightIntensity);
        SetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), (int)m_Eyesight_LightType2);
        SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), (int)m_Eyesight_LightPositionType2);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), m_Eyesight_LightRotX2);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), m_Eyesight_LightRotY2);
        SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), m_Eyesight_LightIntensity2);
        SetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), m_Eyesight_IsUseGPU);
        SetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), m_Eyesight_IsShownGPUDriverUpdateNoti);
        SetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), (int)m_Eyesight_CameraPreset);
        SetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), m_Eyesight_IsStudLogo);
        SetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), m_Eyesight_IsUVDegradetaion);
        SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), m_Eyesight_UVDegradetaionMin);
        SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), m_Eyesight_UVDegradetaionMax);
        SetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), m_Eyesight_IsScratches);
        SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), m_Eyesight_ScratchesMin);
        SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), m_Eyesight_ScratchesMax);
        SetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), m_Eyesight_Light_PresetName);
        SetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), m_Eyesight_Camera_PresetName);
    }

    /// <summary>
    /// Fills the renderer config from the current settings. The light properties read here go
    /// through the background-dependent slot selection, so the background type decides which light
    /// values are sent.
    /// </summary>
    public void FlushToTELBEVEXConfig(TELBEVEXRendererConfig telbevexConfig)
    {
        //anim
        telbevexConfig.IsAnim = false;
        // The still-image path: IsAnim is always false here, whatever RendererType is.
        telbevexConfig.ImageFormat = ImageFormat;

        //image size
        if (IsCustomSize)
        {
            // The custom pair is used only when IsCustomSize is on. Otherwise the standard pair is
            // used, even if a custom size is saved.
            telbevexConfig.ImageWidth = CustomWidth;
            telbevexConfig.ImageHeight = CustomHeight;
        }
        else
        {
            telbevexConfig.ImageWidth = ImageWidth;
            telbevexConfig.ImageHeight = ImageHeight;
        }

        //sample quality
        telbevexConfig.Samples = RenderPref.GetNumSamples(m_Eyesight_RenderQuality, m_Eyesight_RenderSamplesCustom);

        //bg
        if (this.Eyesight_BackgroundType == BackgroundT.FloorOnly)
        {
            // The floor background shows the ground in the chosen floor colour. The shadow-ground
            // flag is not set on this path.
            telbevexConfig.IsTransBg = false;
            telbevexConfig.IsShowGround = true;
            telbevexConfig.GroundColor = this.Eyesight_FloorColor;
        }
        else if (this.Eyesight_BackgroundType == BackgroundT.Transparent)
        {
            // Transparent mode hides the ground. Eyesight_IsFloorTransShadow decides whether only
            // the shadow on it is kept.
            telbevexConfig.IsTransBg = true;
            telbevexConfig.IsShowGround = false;
            telbevexConfig.IsShowShadowGround = this.Eyesight_IsFloorTransShadow; // show shadow
        }

        // Eyesight_LightType returns slot one for FloorOnly and slot two for Transparent, so the
        // same light setting can give a default light with one background and an HDRI with the
        // other.
        bool isUsingDefLight = this.Eyesight_LightType == LightT_Eyesight.Building || this.Eyesight_LightType == LightT_Eyesight.Mechanic;
        telbevexConfig.IsUsingDefaultLight = isUsingDefLight;
        telbevexConfig.LightType = Eyesight_LightType;

        // Built-in light: the preset is picked from the light type and the four-way position, for
        // example Mechanic with RL gives MECHANIC_RL.
        if (isUsingDefLight)
        {
            if (this.Eyesight_LightType == LightT_Eyesight.Building)
            {
                // Eyesight_LightPositoinType also reads the slot that matches the background type.
                switch (this.Eyesight_LightPositoinType)
                {
                    case LightPositionT.FL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FL;
                        break;
                    case LightPositionT.FR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FR;
                        break;
                    case LightPositionT.RL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RL;
                        break;
                    case LightPositionT.RR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RR;
                        break;
                }
            }
            else if (this.Eyesight_LightType == LightT_Eyesight.Mechanic)
            {
                switch (this.Eyesight_LightPositoinType)
                {
                    case LightPositionT.FL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FL;
                        break;
                    case LightPositionT.FR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FR;
                        break;
                    case LightPositionT.RL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RL;
                        break;
                    case LightPositionT.RR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RR;
                        break;
                }
            }
            // Rotation always comes from the first-slot fields, which the LightRotX and LightRotY
            // setters keep equal to the second slot.
            telbevexConfig.LightRotX = this.Eyesight_LightRotX;
            telbevexConfig.LightRotY = this.Eyesight_LightRotY;
            telbevexConfig.LightIntensity = this.Eyesight_LightIntensity;
        }
        else // use hdri
        {
            // The HDRI path sets a transparent background even when the background type is
            // FloorOnly, overriding the value set above.
            telbevexConfig.IsTransBg = true;
            telbevexConfig.LightRotX = this.Eyesight_LightRotX;
            telbevexConfig.LightRotY = this.Eyesight_LightRotY;

            // The HDRI name and intensity come from the user's file path first. The branches below
            // replace both for the named HDRI light types.
            telbevexConfig.IsUsingHdr = true;
            telbevexConfig.HdrName = this.Eyesight_HdriFilePath;
            telbevexConfig.HdrIntensity = this.Eyesight_LightIntensity;

            // The built-in HDR files are looked up under the renderer directory's HDR folder.
            var defHdrDir = StudioPathInfoManager.PhotoRealisticRendererDirectory + "HDR/";

            if (this.Eyesight_LightType == LightT_Eyesight.Asteroid)
            {
                telbevexConfig.HdrName = defHdrDir + "TexturesCom_Pano029.hdr";
                // Asteroid uses half the chosen intensity. For example, an intensity of 1.0 sends
                // an HdrIntensity of 0.5.
                telbevexConfig.HdrIntensity = this.Eyesight_LightIntensity * .5f;
            }
            else if (this.Eyesight_LightType == LightT_Eyesight.Dawn)
            {
                telbevexConfig.HdrName = defHdrDir + "TexturesCom_Pano040.hdr";
                telbevexConfig.HdrIntensity = this.Eyesight_LightIntensity;
            }
            else if (this.Eyesight_LightType == LightT_Eyesight.Piazza)
            {
                telbevexConfig.HdrName = defHdrDir + "TexturesCom_Pano029.hdr";
                telbevexConfig.HdrIntensity = this.Eyesight_LightIntensity;
            }
        }

        telbevexConfig.IsUsingGPU = this.Eyesight_IsUseGPU;

        // logo
        telbevexConfig.IsUsingLegoLogoOnStud = this.Eyesight_IsStudLogo;

        // texture
        telbevexConfig.IsEnableUVDegradation = this.Eyesight_IsUVDegradation;
        // The noise strength is 0.5 with UV degradation on and 0 with it off.
        telbevexConfig.NoiseStrength = this.Eyesight_IsUVDegradation ? .5f : 0f;
        // The ratios and noise sizes are written only when degradation is on. When it is off, the
        // config keeps whatever values it already had for those fields.
        if (this.Eyesight_IsUVDegradation)
        {
            telbevexConfig.UV_MinColorRatio = this.Eyesight_UVDegradationMin;
            telbevexConfig.UV_MaxColorRatio = this.Eyesight_UVDegradationMax;
            telbevexConfig.NoiseSize_Sacle = 1;
            telbevexConfig.NoiseSize_Detail = 2;
        }

        // scratch
        telbevexConfig.IsEnableScratch = this.Eyesight_IsScratches;
        // Small and big scratches follow the single scratches setting together. Dirt scratches are
        // always off.
        telbevexConfig.IsEnableSmallScratch = telbevexConfig.IsEnableBigScratch = this.Eyesight_IsScratches;
        telbevexConfig.IsEnableScratchWithDirt = false;
        // As with UV degradation, the min and max scratch amounts are copied only when scratches
        // are enabled.
        if (this.Eyesight_IsScratches)
        {
            telbevexConfig.MinScratch = this.Eyesight_ScratchesMin;
            telbevexConfig.MaxScratch = this.Eyesight_ScratchesMax;
        }
    }

    // RendererType
    public RendererT RendererType
    {
        // All the simple properties below follow the same pattern: the getter returns the field,
        // and the setter returns early on an unchanged value, so the store is written only when
        // the value really changes.
        get { return m_RendererType; }
        set
        {
            if (m_RendererType == value) return;
            m_RendererType = value;
            SetPlayerPrefInt(CommonPrefT.C_RendererType.ToString(), (int)value);
        }
    }

    public bool IsAnim
    {
        // Derived from the renderer type alone and not stored: only EyesightAnim counts as
        // animation.
        get { return m_RendererType == RendererT.EyesightAnim; }
    }

    // ImageFormat
    public ImageFormatT ImageFormat
    {
        get { return m_ImageFormat; }
        set
        {
            if (m_ImageFormat.Equals(value)) return;
            m_ImageFormat = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageFormat.ToString(), (int)value);
        }
    }

    // ShouldShowQueueDone
    public bool ShouldShowQueueDone
    {
        get { return m_ShouldShowQueueDone; }
        set
        {
            if (m_ShouldShowQueueDone == value) return;
            m_ShouldShowQueueDone = value;
            SetPlayerPrefBool(CommonPrefT.C_ShouldShowQueueDone.ToString(), value);
        }
    }

    // QueueImageSaveDir
    public string QueueImageSaveDir
    {
        get
        {
            // An empty or null folder is replaced on first read with the user documents directory.
            if (string.IsNullOrEmpty(m_QueueImageSaveDir))
            {
                // Goes through the setter, not the field, so the default folder is saved and later
                // reads return it directly.
                QueueImageSaveDir = StudioPathInfoManager.DefaultUserDocumentDirectory;
            }
            return m_QueueImageSaveDir;
        }
        set
        {
            if (m_QueueImageSaveDir == value) return;
            m_QueueImageSaveDir = value;
            SetPlayerPrefString(CommonPrefT.C_QueueImageSaveDir.ToString(), value);
        }
    }

    // IsCustomSize
    public bool IsCustomSize
    {
        get { return m_IsCustomSize; }
        set
        {
            if (m_IsCustomSize == value) return;
            m_IsCustomSize = value;
            SetPlayerPrefBool(CommonPrefT.C_IsCustomSize.ToString(), value);
        }
    }

    // ImageWidth
    public int ImageWidth
    {
        get { return m_ImageWidth; }
        set
        {
            if (m_ImageWidth == value) return;
            m_ImageWidth = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageWidth.ToString(), value);
        }
    }

    // ImageHeight
    public int ImageHeight
    {
        get { return m_ImageHeight; }
        set
        {
            if (m_ImageHeight == value) return;
            m_ImageHeight = value;
            SetPlayerPrefInt(CommonPrefT.C_ImageHeight.ToString(), value);
        }
    }

    //CustomWidth
    public int CustomWidth
    {
        get { return m_CustomWidth; }
        set
        {
            if (m_CustomWidth == value) return;
            m_CustomWidth = value;
            SetPlayerPrefInt(CommonPrefT.C_CustomWidth.ToString(), value);
        }
    }

    //CustomHeight
    public int CustomHeight
    {
        get { return m_CustomHeight; }
        set
        {
            if (m_CustomHeight == value) return;
            m_CustomHeight = value;
            SetPlayerPrefInt(CommonPrefT.C_CustomHeight.ToString(), value);
        }
    }

    // IsPortrait
    public bool IsPortrait
    {
        get { return m_IsPortrait; }
        set
        {
            if (m_IsPortrait == value) return;
            m_IsPortrait = value;
            SetPlayerPrefBool(CommonPrefT.C_IsPortrait.ToString(), value);
        }
    }

    // IsCloseOnRender
    public bool IsCloseOnRender
    {
        get { return m_IsCloseOnRender; }
        set
        {
            if (m_IsCloseOnRender == value) return;
            m_IsCloseOnRender = value;
            SetPlayerPrefBool(CommonPrefT.C_IsCloseOnRender.ToString(), value);
        }
    }

    // DeviceOccupation
    public DeviceOccupationT DeviceOccupation
    {
        get { return m_DeviceOccupation; }
        set
        {
            if (m_DeviceOccupation == value) return;
            m_DeviceOccupation = value;
            SetPlayerPrefInt(CommonPrefT.C_DeviceOccupation.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Maps Low to Idle, Medium to BelowNormal and High to Normal. Any value outside the enum keeps
    /// the Normal starting value.
    /// </summary>
    private static ProcessPriorityClass ConvertDeviceOccupationToProcessPriority(DeviceOccupationT type)
    {
        ProcessPriorityClass retType = ProcessPriorityClass.Normal;
        switch (type)
        {
            case DeviceOccupationT.Low:
                retType = ProcessPriorityClass.Idle;
                break;
            case DeviceOccupationT.Medium:
                retType = ProcessPriorityClass.BelowNormal;
                break;
            case DeviceOccupationT.High:
                retType = ProcessPriorityClass.Normal;
                break;
        }
        return retType;
    }

    /// <summary>
    /// Turns a priority class into a nice value, where 19 is the lowest priority: Idle gives 19,
    /// BelowNormal gives 10, and Normal or any other class gives 0.
    /// </summary>
    private static int ConvertDeviceOccupationToNiceValue(ProcessPriorityClass type)
    {
        int niceValue = 0;
        switch (type)
        {
            case ProcessPriorityClass.Idle:
                niceValue = 19;
                break;
            case ProcessPriorityClass.BelowNormal:
                niceValue = 10;
                break;
            case ProcessPriorityClass.Normal:
                niceValue = 0;
                break;
        }
        return niceValue;
    }

    /// <summary>
    /// Computed from DeviceOccupation each time it is read; it has no stored key of its own.
    /// </summary>
    public ProcessPriorityClass ProcessPriority
    {
        get
        {
            return ConvertDeviceOccupationToProcessPriority(this.DeviceOccupation);
        }
    }

    /// <summary>
    /// Chains both conversions. For example, Medium occupation gives BelowNormal, which gives a
    /// nice value of 10.
    /// </summary>
    public int NiceValue
    {
        get
        {
            return ConvertDeviceOccupationToNiceValue(this.ProcessPriority);
        }
    }

    // ET_RenderQuality
    public RenderQualityT Eyesight_RenderQuality
    {
        get { return m_Eyesight_RenderQuality; }
        set
        {
            if (m_Eyesight_RenderQuality == value) return;
            m_Eyesight_RenderQuality = value;
            SetPlayerPrefInt(EyesightPrefT.ES_RenderQuality.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Used only when the quality is Custom or Low, since GetNumSamples ignores it for the other
    /// levels.
    /// </summary>
    public int Eyesight_RenderSamplesCustom
    {
        get { return m_Eyesight_RenderSamplesCustom; }
        set
        {
            if (m_Eyesight_RenderSamplesCustom == value) return;
            m_Eyesight_RenderSamplesCustom = value;
            SetPlayerPrefInt(EyesightPrefT.ES_RenderSamplesCustom.ToString(), value);
        }
    }

    // ET_BackgroundType
    public BackgroundT Eyesight_BackgroundType
    {
        get { return m_Eyesight_BackgroundType; }
        set
        {
            if (m_Eyesight_BackgroundType == value) return;
            m_Eyesight_BackgroundType = value;
            SetPlayerPrefInt(EyesightPrefT.ES_BackgroundType.ToString(), (int)value);
        }
    }

    // ET_IsFloorTransShadow
    public bool Eyesight_IsFloorTransShadow
    {
        get { return m_Eyesight_IsFloorTransShadow; }
        set {
            if (m_Eyesight_IsFloorTransShadow == value) return;
            m_Eyesight_IsFloorTransShadow = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsFloorTransShadow.ToString(), value);
        }
    }

    // ET_FloorColor
    public Color Eyesight_FloorColor
    {
        get { return m_Eyesight_FloorColor; }
        set {
            if (m_Eyesight_FloorColor == value) return;
            m_Eyesight_FloorColor = value;
            SetPlayerPrefColor(EyesightPrefT.ES_FloorColor.ToString(), value);
        }
    }

    /// <summary>
    /// Returns the live list. Changing it directly does not write the store; the changes are saved
    /// only by flush() or by the next Set or Remove call.
    /// </summary>
    public List<Color> Eyesight_FloorColorFav
    {
        get
        {
            return m_Eyesight_FloorColorFav;
        }
    }

    /// <summary>
    /// Valid indexes run from 0 to Count inclusive. An index equal to Count appends and any larger
    /// one is ignored. For example, with two favourites, index 2 appends and index 3 does nothing.
    /// </summary>
    public void Set_Eyesight_FloorColorFav(int index, Color value)
    {
        if (index < 0 || index > m_Eyesight_FloorColorFav.Count) return;
        if (index < m_Eyesight_FloorColorFav.Count)
        {
            // Setting an existing slot to the colour it already has returns early and writes
            // nothing.
            if (m_Eyesight_FloorColorFav[index].Equals(value)) return;
            m_Eyesight_FloorColorFav[index] = value;
        }
        else
        {
            m_Eyesight_FloorColorFav.Add(value);
        }
        // The whole list is re-joined and written under one key, even when only one entry changed.
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());
    }

    /// <summary>
    /// Uses the same 0..Count range as Set. Index Count passes the check but removes nothing, and
    /// the current list is still written.
    /// </summary>
    public void Remove_Eyesight_FloorColorFav(int index)
    {
        if (index < 0 || index > m_Eyesight_FloorColorFav.Count) return;
        if (index < m_Eyesight_FloorColorFav.Count)
        {
            m_Eyesight_FloorColorFav.RemoveAt(index);
        }
        SetPlayerPrefString(EyesightPrefT.ES_FloorColorFav.ToString(), Get_Eyesight_FloorColorFavStr());
    }

    /// <summary>
    /// Always appends. Duplicate colours are not checked for, so the same colour can appear more
    /// than once.
    /// </summary>
    public void Add_Eyesight_FloorColorFav(Color value)
    {
        Set_Eyesight_FloorColorFav(m_Eyesight_FloorColorFav.Count, value);
    }

    /// <summary>
    /// Joins colours with commas and no trailing comma. For example, two colours give "a,b", and an
    /// empty list gives an empty string, which the constructor reads back as no favourites.
    /// </summary>
    private string Get_Eyesight_FloorColorFavStr()
    {
        string retStr = string.Empty;
        foreach (var item in m_Eyesight_FloorColorFav)
        {
            if (retStr.Length > 0) { retStr += ","; }
            retStr += colorToString(item);
        }
        return retStr;
    }

    // ET_HdriFilePath
    public string Eyesight_HdriFilePath
    {
        get { return m_Eyesight_HdriFilePath; }
        set {
            if (m_Eyesight_HdriFilePath.Equals(value)) return;
            m_Eyesight_HdriFilePath = value;
            SetPlayerPrefString(EyesightPrefT.ES_HdriFilePath.ToString(), value);
        }
    }

    // ET_HdriUseLightOnly
    public bool Eyesight_HdriUseLightOnly
    {
        get { return m_Eyesight_HdriUseLightOnly; }
        set {
            if (m_Eyesight_HdriUseLightOnly == value) return;
            m_Eyesight_HdriUseLightOnly = value;
            SetPlayerPrefBool(EyesightPrefT.ES_HdriUseLightOnly.ToString(), value);
        }
    }

    // ET_HdriRotX
    public float Eyesight_HdriRotX
    {
        get { return m_Eyesight_HdriRotX; }
        set {
            if (m_Eyesight_HdriRotX == value) return;
            m_Eyesight_HdriRotX = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotX.ToString(), value);
        }
    }

    // ET_HdriRotY
    public float Eyesight_HdriRotY
    {
        get { return m_Eyesight_HdriRotY; }
        set
        {
            if (m_Eyesight_HdriRotY == value) return;
            m_Eyesight_HdriRotY = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_HdriRotY.ToString(), value);
        }
    }

    // ET_LightType
    public LightT_Eyesight Eyesight_LightType
    {
        // The getter returns slot one for FloorOnly and slot two otherwise, so changing
        // Eyesight_BackgroundType changes what this returns without touching either stored value.
        get { return m_Eyesight_BackgroundType == BackgroundT.FloorOnly ? m_Eyesight_LightType : m_Eyesight_LightType2; }
        set
        {
            // The setter writes only the slot for the current background and leaves the other
            // slot's value and key unchanged.
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightType == value) return;
                m_Eyesight_LightType = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightType.ToString(), (int)value);
            }
            else
            {
                if (m_Eyesight_LightType2 == value) return;
                m_Eyesight_LightType2 = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightType2.ToString(), (int)value);
            }
        }
    }

    // ET_LightPositionType
    public LightPositionT Eyesight_LightPositoinType
    {
        // Uses the same slot selection as Eyesight_LightType, based on the background type.
        get { return m_Eyesight_BackgroundType == BackgroundT.FloorOnly ? m_Eyesight_LightPositionType : m_Eyesight_LightPositionType2; }
        set
        {
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightPositionType == value) return;
                m_Eyesight_LightPositionType = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType.ToString(), (int)value);
            }
            else
            {
                if (m_Eyesight_LightPositionType2 == value) return;
                m_Eyesight_LightPositionType2 = value;
                SetPlayerPrefInt(EyesightPrefT.ES_LightPositionType2.ToString(), (int)value);
            }
        }
    }

    // ET_LightRotX
    public float Eyesight_LightRotX
    {
        // Unlike type, position and intensity, the rotation is shared: the getter reads slot one,
        // and the setter keeps both slots equal.
        get { return m_Eyesight_LightRotX; }
        set
        {
            // Returns early only if both slots already hold the value, so a mismatch between them
            // is corrected by setting either one.
            if (m_Eyesight_LightRotX == value && m_Eyesight_LightRotX2 == value) return;
            m_Eyesight_LightRotX = value;
            m_Eyesight_LightRotX2 = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX.ToString(), value);
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotX2.ToString(), value);
        }
    }

    // ET_LightRotY
    public float Eyesight_LightRotY
    {
        get { return m_Eyesight_LightRotY; }
        set
        {
            // Same shared-slot rule as Eyesight_LightRotX, for the Y rotation.
            if (m_Eyesight_LightRotY == value && m_Eyesight_LightRotY2 == value) return;
            m_Eyesight_LightRotY = value;
            m_Eyesight_LightRotY2 = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY.ToString(), value);
            SetPlayerPrefFloat(EyesightPrefT.ES_LightRotY2.ToString(), value);
        }
    }

    // ET_LightIntensity
    public float Eyesight_LightIntensity
    {
        // Intensity is kept per background: slot one for FloorOnly and slot two for Transparent,
        // as with the light type.
        get { return m_Eyesight_BackgroundType == BackgroundT.FloorOnly ? m_Eyesight_LightIntensity : m_Eyesight_LightIntensity2; }
        set
        {
            if (m_Eyesight_BackgroundType == BackgroundT.FloorOnly)
            {
                if (m_Eyesight_LightIntensity == value) return;
                m_Eyesight_LightIntensity = value;
                SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity.ToString(), value);
            }
            else
            {
                if (m_Eyesight_LightIntensity2 == value) return;
                m_Eyesight_LightIntensity2 = value;
                SetPlayerPrefFloat(EyesightPrefT.ES_LightIntensity2.ToString(), value);
            }
        }
    }

    // ET_IsUseGPU
    public bool Eyesight_IsUseGPU
    {
        get { return m_Eyesight_IsUseGPU; }
        set {
            if (m_Eyesight_IsUseGPU == value) return;
            m_Eyesight_IsUseGPU = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsUseGPU.ToString(), value);
        }
    }

    // ET_IsShownGPUDriver
    public bool Eyesight_IsShownGPUDriverUpdateNoti
    {
        get { return m_Eyesight_IsShownGPUDriverUpdateNoti; }
        set {
            if (m_Eyesight_IsShownGPUDriverUpdateNoti == value) return;
            m_Eyesight_IsShownGPUDriverUpdateNoti = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), value);
        }
    }

    // ET_CameraPreset
    public CameraPresetT Eyesight_CameraPreset
    {
        get { return m_Eyesight_CameraPreset; }
        set{
            if (m_Eyesight_CameraPreset == value) return;
            m_Eyesight_CameraPreset = value;
            SetPlayerPrefInt(EyesightPrefT.ES_CameraPreset.ToString(), (int)value);
        }
    }

    // ET_IsStudLogo
    public bool Eyesight_IsStudLogo
    {
        get { return m_Eyesight_IsStudLogo; }
        set {
            if (m_Eyesight_IsStudLogo == value) return;
            m_Eyesight_IsStudLogo = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsStudLogo.ToString(), value);
        }
    }

    // ET_IsUVDegradetion
    public bool Eyesight_IsUVDegradation
    {
        // Controls whether FlushToTELBEVEXConfig copies the min and max ratios and sets a noise
        // strength.
        get { return m_Eyesight_IsUVDegradetaion; }
        set {
            if (m_Eyesight_IsUVDegradetaion == value) return;
            m_Eyesight_IsUVDegradetaion = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsUVDegradation.ToString(), value);
        }
    }

    // ET_UVDegradationMin
    public float Eyesight_UVDegradationMin
    {
        get { return m_Eyesight_UVDegradetaionMin; }
        set {
            if (m_Eyesight_UVDegradetaionMin == value) return;
            m_Eyesight_UVDegradetaionMin = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMin.ToString(), value);
        }
    }

    // ET_UVDegradationMax
    public float Eyesight_UVDegradationMax
    {
        get { return m_Eyesight_UVDegradetaionMax; }
        set
        {
            if (m_Eyesight_UVDegradetaionMax == value) return;
            m_Eyesight_UVDegradetaionMax = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_UVDegradationMax.ToString(), value);
        }
    }

    // ET_IsScratches
    public bool Eyesight_IsScratches
    {
        get { return m_Eyesight_IsScratches; }
        set
        {
            if (m_Eyesight_IsScratches == value) return;
            m_Eyesight_IsScratches = value;
            SetPlayerPrefBool(EyesightPrefT.ES_IsScratches.ToString(), value);
        }
    }

    // ET_ScratchesMin
    public float Eyesight_ScratchesMin
    {
        get { return m_Eyesight_ScratchesMin; }
        set
        {
            if (m_Eyesight_ScratchesMin == value) return;
            m_Eyesight_ScratchesMin = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMin.ToString(), value);
        }
    }

    // ET_ScratchesMax
    public float Eyesight_ScratchesMax
    {
        get { return m_Eyesight_ScratchesMax; }
        set
        {
            if (m_Eyesight_ScratchesMax == value) return;
            m_Eyesight_ScratchesMax = value;
            SetPlayerPrefFloat(EyesightPrefT.ES_ScratchesMax.ToString(), value);
        }
    }

    // ET_Light_Preset
    public string Eyesight_Light_PresetName
    {
        get { return m_Eyesight_Light_PresetName; }
        set
        {
            if (m_Eyesight_Light_PresetName == value) return;
            m_Eyesight_Light_PresetName = value;
            SetPlayerPrefString(EyesightPrefT.ES_Light_Preset.ToString(), value);
        }
    }

    // ET_Camera_Preset
    public string Eyesight_Camera_PresetName
    {
        get { return m_Eyesight_Camera_PresetName; }
        set
        {
            if (m_Eyesight_Camera_PresetName == value) return;
            m_Eyesight_Camera_PresetName = value;
            SetPlayerPrefString(EyesightPrefT.ES_Camera_Preset.ToString(), value);
        }
    }

    /// <summary>
    /// A thin wrapper over GetFileExtension; both PNG formats give ".png".
    /// </summary>
    public static string ImageExtension(ImageFormatT imageFormat)
    {
        return RenderPref.GetFileExtension(imageFormat);
    }

    /// <summary>
    /// A thin wrapper over GetFileExtensionWithDesc, giving the menu label for a format under a
    /// given renderer.
    /// </summary>
    public static string ImageFormatDesc(ImageFormatT imageFormat, RendererT renderer)
    {
        return RenderPref.GetFileExtensionWithDesc(imageFormat, renderer);
    }

    //eyesight common function
    public static int GetNumSamples(RenderQualityT renderQuality, int custom = 256)
    {
        // Medium gives 128, High 256 and VeryHigh 512. Every other value, Low included, returns
        // custom. For example, Low with the default argument gives 256, and Custom with 300 gives
        // 300.
        switch (renderQuality)
        {
            case RenderQualityT.Medium: return 128;
            case RenderQualityT.High: return 256;
            case RenderQualityT.VeryHigh: return 512;
            case RenderQualityT.Custom:
            default:
                return custom;
        }
    }

    /// <summary>
    /// Gives the file extension with its leading dot. The two PNG formats share ".png", and unknown
    /// values also give ".png".
    /// </summary>
    public static string GetFileExtension(ImageFormatT type)
    {
        switch (type)
        {
            case ImageFormatT.PNG_8_BIT_RGBA:
            case ImageFormatT.PNG_16_BIT_RGBA: return ".png";
            case ImageFormatT.JPG: return ".jpg";
            case ImageFormatT.BMP: return ".bmp";
            case ImageFormatT.GIF: return ".gif";
            case ImageFormatT.MP4: return ".mp4";
            case ImageFormatT.MOV: return ".mov";
            default: return ".png";
        }
    }

    /// <summary>
    /// Builds the labels GetImageFormatOptionList shows, so GetImageFormatFromExtensionWithDesc can
    /// match them back. Changing a label here also needs the matching list entry and parser check
    /// changed.
    /// </summary>
    public static string GetFileExtensionWithDesc(ImageFormatT type, RendererT rendererType)
    {
        switch (type)
        {
            case ImageFormatT.PNG_8_BIT_RGBA:
                // For PNG, the Eyesight renderer gets a plain bit-depth label and the animation
                // renderer gets a "transparent background" suffix. Any other renderer gets the
                // 8bit label for both PNG formats.
                if (rendererType == RenderPref.RendererT.Eyesight)
                    return ".png (8bit)";
                else if (rendererType == RenderPref.RendererT.EyesightAnim)
                    return ".png (8bit) transparent background";
                else
                    return ".png (8bit)";
            case ImageFormatT.PNG_16_BIT_RGBA:
                if (rendererType == RenderPref.RendererT.Eyesight)
                {
                    return ".png (16bit)";
                }
                else if (rendererType == RenderPref.RendererT.EyesightAnim)
                    return ".png (16bit) transparent background";
                else
                    return ".png (8bit)";
            case ImageFormatT.JPG: return ".jpg";
            case ImageFormatT.BMP: return ".bmp";
            case ImageFormatT.GIF: return ".gif";
            case ImageFormatT.MP4: return ".mp4";
            case ImageFormatT.MOV: return ".mov";
            default: return ".png";
        }
    }

    public static ImageFormatT GetImageFormatFromExtension(string ext)
    {
        // Lowercasing makes ".PNG" and ".Jpg" match the checks below.
        ext = ext.ToLower();
        // A bare ".png" carries no bit depth, so it always maps to the 8-bit format.
        if (ext.Equals(".png")) return ImageFormatT.PNG_8_BIT_RGBA;
        // Both ".jpg" and ".jpeg" are accepted as JPG.
        if (ext.Equals(".jpg") || ext.Equals(".jpeg")) return ImageFormatT.JPG;
        if (ext.Equals(".bmp")) return ImageFormatT.BMP;
        if (ext.Equals(".gif")) return ImageFormatT.GIF;
        if (ext.Equals(".mp4")) return ImageFormatT.MP4;
        if (ext.Equals(".mov")) return ImageFormatT.MOV;
        // Any extension not listed falls back to 8-bit PNG rather than failing.
        return ImageFormatT.PNG_8_BIT_RGBA;
    }

    /// <summary>
    /// Parses a menu label back into a format. The labels are already lowercase, so ToLower only
    /// affects user-typed input.
    /// </summary>
    public static ImageFormatT GetImageFormatFromExtensionWithDesc(string ext)
    {
        ext = ext.ToLower();
        // StartsWith lets the "transparent background" labels match as well, such as ".png (8bit)
        // transparent background".
        if (ext.Equals(".png") || ext.StartsWith(".png (8bit)")) return ImageFormatT.PNG_8_BIT_RGBA;
        // Checked by prefix for the same reason, so both 16-bit labels map to PNG_16_BIT_RGBA.
        if (ext.StartsWith(".png (16bit)")) return ImageFormatT.PNG_16_BIT_RGBA;
        if (ext.Equals(".jpg")) return ImageFormatT.JPG;
        if (ext.Equals(".bmp")) return ImageFormatT.BMP;
        if (ext.Equals(".gif")) return ImageFormatT.GIF;
        if (ext.Equals(".mp4")) return ImageFormatT.MP4;
        if (ext.Equals(".mov")) return ImageFormatT.MOV;

        return ImageFormatT.PNG_8_BIT_RGBA;
    }

    /// <summary>
    /// Builds the format menu for a renderer, using the same labels as GetFileExtensionWithDesc so
    /// a selection can be parsed back.
    /// </summary>
    public static List<string> GetImageFormatOptionList(RendererT rendererType, bool shorten = false)
    {
        List<string> retList = new List<string>();
        // The still Eyesight renderer offers both PNG depths plus JPG and BMP.
        if (rendererType == RendererT.Eyesight)
        {
            retList.Add(".png (8bit)");
            retList.Add(".png (16bit)");
            retList.Add(".jpg");
            retList.Add(".bmp");
        }
        else if (rendererType == RendererT.POVRay)
        {
            // POVRay offers only 8-bit PNG among the PNG choices.
            retList.Add(".png (8bit)");
            retList.Add(".jpg");
            retList.Add(".bmp");
        }
        else
        {
            // Every other renderer, EyesightAnim included, gets video formats first and then PNG
            // options.
            retList.Add(".gif");
            retList.Add(".mp4");
            retList.Add(".mov");
            // With shorten set, the PNG labels drop the "transparent background" suffix. Both
            // forms still parse to the same format, because the parser matches by prefix.
            if (shorten)
            {
                retList.Add(".png (8bit)");
                retList.Add(".png (16bit)");
            }
            else
            {
                retList.Add(".png (8bit) transparent background");
                retList.Add(".png (16bit) transparent background");
            }
        }
        return retList;
    }
}
