/*
 * Holds the settings for an animation render: quality, lighting, surface wear and animation
 * timing. Each setting is persisted through the KeyValuePreferences base under a key equal to an
 * AnimPrefT member name. The constructor loads every field with a default, each property setter
 * writes its own key as soon as the value changes, and flush rewrites all of them at once.
 * FlushToTELBEVEXConfig copies these values into a TELBEVEXRendererConfig, adding image size and
 * floor colour from RenderPref.Instance. It also derives the background, the light preset or HDR
 * setup, and the noise and scratch flags from them.
 */
using UnityEngine;

public class RenderPrefAnim : KeyValuePreferences
{
    /// <summary>
    /// Stored as its int value under Anim_BuildingSeqType, so reordering or inserting members
    /// changes what saved settings load as; Auto (0) is the default.
    /// </summary>
    public enum BuildingSeqT
    {
        Auto,
        ShowBySteps,
    }
    
    /// <summary>
    /// Each member's ToString() name is the storage key, so renaming a member orphans the value
    /// saved under the old name and the constructor default is used instead; member order does not
    /// affect the keys.
    /// </summary>
    private enum AnimPrefT
    {
        ES_RenderQuality,
        ES_RenderSamplesCustom,
        ES_FloorColor,
        ES_FloorColorFav,
        ES_LightType,
        ES_LightPositionType,
        ES_LightRotX,
        ES_LightRotY,
        ES_LightIntensity,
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
        
        Anim_ImageFormat,
        Anim_FPS,
        Anim_Duration,
        Anim_IsShowBuildingSeq,
        Anim_BuildingSeqType,
        Anim_BuildingSeqRatio,
        Anim_BuildingSeqBrickFalling,
        Anim_IsShowRotation,
        Anim_RotationSpeed,
        Anim_IsRotateCW,
    }

    /// <summary>
    /// Shared instance owned by Preferences.Instance; constructing another object would read every
    /// key again and hold a separate copy whose setters write the same keys.
    /// </summary>
    public static RenderPrefAnim Instance
    {
        get
        {
            return Preferences.Instance.RenderPrefAnim;
        }
    }
    
    /// <summary>
    /// Backing fields for the properties below; the constructor fills them from storage, flush
    /// writes them back, and FlushToTELBEVEXConfig reads them through the properties.
    /// </summary>
    private RenderPref.RenderQualityT m_Eyesight_RenderQuality;
    private int m_Eyesight_RenderSamplesCustom;
    private RenderPref.LightT_Eyesight m_Eyesight_LightType;
    private RenderPref.LightPositionT m_Eyesight_LightPositionType;
    private float m_Eyesight_LightRotX;
    private float m_Eyesight_LightRotY;
    private float m_Eyesight_LightIntensity;
    private bool m_Eyesight_IsUseGPU;
    private bool m_Eyesight_IsShownGPUDriverUpdateNoti;
    
    private bool m_Eyesight_IsStudLogo;

    private bool m_Eyesight_IsUVDegradetaion;
    private float m_Eyesight_UVDegradetaionMin;
    private float m_Eyesight_UVDegradetaionMax;

    private bool m_Eyesight_IsScratches;
    private float m_Eyesight_ScratchesMin;
    private float m_Eyesight_ScratchesMax;

    // Anim 용
    private RenderPref.ImageFormatT m_Anim_ImageFormat;
    /// <summary>
    /// Animation timing, 24 and 4 by default, copied unchanged into the renderer config.
    /// </summary>
    private float m_Anim_FPS;
    private float m_Anim_Duration;
    private bool m_Anim_IsShowBuildingSeq;
    private BuildingSeqT m_BuildingSeqType;
    private float m_Anim_BuildingSeqRatio;
    private bool m_Anim_BuildingSeqBrickFalling;
    private bool m_Anim_IsShowRotation;
    private float m_Anim_RotationSpeed;
    private bool m_Anim_IsRotateCW;
    
    /// <summary>
    /// Passes "RenderAnim" to the base, then reads each key, falling back to the second argument of
    /// each Get call when nothing is stored.
    /// </summary>
    public RenderPrefAnim() : base("RenderAnim")
    {
        // Enums are stored as ints and cast back without a range check, so a stored int outside
        // RenderQualityT still becomes a value of that type.
        m_Eyesight_RenderQuality = (RenderPref.RenderQualityT) GetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int) RenderPref.RenderQualityT.Medium);
        // The custom sample count, 256 by default, is combined with the quality level by
        // RenderPref.GetNumSamples when the config is built.
        m_Eyesight_RenderSamplesCustom = GetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), 256);

        RenderPref.LightT_Eyesight lightType = (RenderPref.LightT_Eyesight) GetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int) RenderPref.LightT_Eyesight.Building);
        if(lightType == RenderPref.LightT_Eyesight.Building || lightType == RenderPref.LightT_Eyesight.Mechanic)
        {
            m_Eyesight_LightType = lightType;
        }
        else
        {
            m_Eyesight_LightType = RenderPref.LightT_Eyesight.Building;
        }

        m_Eyesight_LightType = lightType;
        // Defaults to FL, which FlushToTELBEVEXConfig maps to BUILD_FL under the default Building
        // light type.
        m_Eyesight_LightPositionType = (RenderPref.LightPositionT) GetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int) RenderPref.LightPositionT.FL);
        m_Eyesight_LightRotX = GetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), 0f);
        m_Eyesight_LightRotY = GetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), 0f);
        m_Eyesight_LightIntensity = GetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), 1f);
        m_Eyesight_IsUseGPU = GetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), true);
        m_Eyesight_IsShownGPUDriverUpdateNoti = GetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), false);

        m_Eyesight_IsStudLogo = GetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), true);
        m_Eyesight_IsUVDegradetaion = GetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), false);
        // UV degradation defaults to off with a 0.15 to 0.5 ratio range; scratches below default
        // to off with a 0 to 0.3 range.
        m_Eyesight_UVDegradetaionMin = GetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), 0.15f);
        m_Eyesight_UVDegradetaionMax = GetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), 0.5f);

        m_Eyesight_IsScratches = GetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), false);
        m_Eyesight_ScratchesMin = GetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), 0f);
        m_Eyesight_ScratchesMax = GetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), 0.3f);
        
        // Defaults to PNG_16_BIT_RGBA, so IsTransPng is true until another format is chosen, and
        // the render gets a transparent background without ground.
        m_Anim_ImageFormat = (RenderPref.ImageFormatT) GetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int) RenderPref.ImageFormatT.PNG_16_BIT_RGBA);
        m_Anim_FPS = GetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), 24f);
        m_Anim_Duration = GetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), 4f);

        // The building sequence is shown by default in Auto mode with ratio 1 and no brick
        // falling; rotation is off by default, with speed 4 and clockwise direction.
        m_Anim_IsShowBuildingSeq = GetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), true);
        m_BuildingSeqType = (BuildingSeqT) GetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int) BuildingSeqT.Auto);
        m_Anim_BuildingSeqRatio = GetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), 1f);
        m_Anim_BuildingSeqBrickFalling = GetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), false);

        m_Anim_IsShowRotation = GetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), false);
        m_Anim_RotationSpeed = GetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), 4f);
        m_Anim_IsRotateCW = GetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), true);
    }

    
    /// <summary>
    /// Both PNG formats are RGBA and are offered as transparent-background output.
    /// </summary>
    public bool IsTransPng()
    {
        return Anim_ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || Anim_ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA;
    }

    /// <summary>
    /// Writes every field to its key whether or not it changed, so afterwards each key holds the
    /// current value, including defaults that were only loaded in the constructor and never stored.
    /// </summary>
    public void flush()
    {
        SetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int) m_Eyesight_RenderQuality);
        SetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), m_Eyesight_RenderSamplesCustom);
        SetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int) m_Eyesight_LightType);
        SetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int) m_Eyesight_LightPositionType);

        SetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), m_Eyesight_LightRotX);
        SetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), m_Eyesight_LightRotY);
        SetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), m_Eyesight_LightIntensity);
        SetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), m_Eyesight_IsUseGPU);

        SetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), m_Eyesight_IsShownGPUDriverUpdateNoti);

        SetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), m_Eyesight_IsStudLogo);

        SetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), m_Eyesight_IsUVDegradetaion);
        SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), m_Eyesight_UVDegradetaionMin);
        SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), m_Eyesight_UVDegradetaionMax);

        SetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), m_Eyesight_IsScratches);
        SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), m_Eyesight_ScratchesMin);
        SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), m_Eyesight_ScratchesMax);
        
        // Enums are written as ints, matching the casts used when loading.
        SetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int) m_Anim_ImageFormat);
        SetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), m_Anim_FPS);
        SetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), m_Anim_Duration);
        
        SetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), m_Anim_IsShowBuildingSeq);
        SetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int) m_BuildingSeqType);
        SetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), m_Anim_BuildingSeqRatio);
        SetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), m_Anim_BuildingSeqBrickFalling);

        SetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), m_Anim_IsShowRotation);
        SetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), m_Anim_RotationSpeed);
        SetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), m_Anim_IsRotateCW);
    }

    /// <summary>
    /// Fills the renderer config for an animation render. Config fields that a branch skips keep
    /// whatever the config already held, for example the UV ratios when UV degradation is off.
    /// </summary>
    public void FlushToTELBEVEXConfig(TELBEVEXRendererConfig telbevexConfig)
    {
        telbevexConfig.IsAnim = true; // 이미지 렌더 vs 애니메이션 렌더에 둘 중 하나에서만 참조한다
        // Size comes from RenderPref.Instance, not from this class: the preset width and height
        // unless IsCustomSize is set, in which case CustomWidth and CustomHeight.
        if (RenderPref.Instance.IsCustomSize == false)
        {
            telbevexConfig.ImageWidth = RenderPref.Instance.ImageWidth;
            telbevexConfig.ImageHeight = RenderPref.Instance.ImageHeight;
        }
        else
        {
            telbevexConfig.ImageWidth = RenderPref.Instance.CustomWidth;
            telbevexConfig.ImageHeight = RenderPref.Instance.CustomHeight;
        }

        telbevexConfig.ImageFormat = Anim_ImageFormat;
        // The sample count is derived by RenderPref.GetNumSamples from this class's quality level
        // and custom count.
        telbevexConfig.Samples = RenderPref.GetNumSamples(m_Eyesight_RenderQuality, m_Eyesight_RenderSamplesCustom);

        // Transparent PNG output turns off both ground and shadow ground so the background stays
        // see-through; the default PNG_16_BIT_RGBA format takes this branch.
        if (IsTransPng())
        {
            telbevexConfig.IsTransBg = true;
            telbevexConfig.IsShowGround = false;
            telbevexConfig.IsShowShadowGround = false;
        }
        else
        {
            // Other formats get a visible ground coloured with RenderPref.Instance's floor colour.
            telbevexConfig.IsTransBg = false;
            telbevexConfig.IsShowGround = true;
            telbevexConfig.GroundColor = RenderPref.Instance.Eyesight_FloorColor;
        }

        // Building and Mechanic use built-in light presets; every other light type goes to the HDR
        // branch below.
        bool useDefaultLight = Eyesight_LightType == RenderPref.LightT_Eyesight.Building ||
                               Eyesight_LightType == RenderPref.LightT_Eyesight.Mechanic;

        telbevexConfig.IsUsingDefaultLight = useDefaultLight;
        telbevexConfig.LightType = Eyesight_LightType;

        if (useDefaultLight)
        {
            if (Eyesight_LightType == RenderPref.LightT_Eyesight.Building)
            {
                // Maps each of the four positions to the matching BUILD_ preset, for example RR
                // gives BUILD_RR; there is no default case, so a position outside these four
                // leaves DefaultLightPreset as the config had it.
                switch (Eyesight_LightPositoinType)
                {
                    case RenderPref.LightPositionT.FL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FL;
                        break;
                    case RenderPref.LightPositionT.FR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_FR;
                        break;

                    case RenderPref.LightPositionT.RL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RL;
                        break;
                    case RenderPref.LightPositionT.RR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.BUILD_RR;
                        break;
                }
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Mechanic)
            {
                // Same four-way mapping, using the MECHANIC_ presets.
                switch (Eyesight_LightPositoinType)
                {
                    case RenderPref.LightPositionT.FL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FL;
                        break;
                    case RenderPref.LightPositionT.FR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_FR;
                        break;

                    case RenderPref.LightPositionT.RL:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RL;
                        break;
                    case RenderPref.LightPositionT.RR:
                        telbevexConfig.DefaultLightPreset = TELBEVEXRendererConfig.DefaultLightPresetT.MECHANIC_RR;
                        break;
                }
            }

            // Rotation and intensity apply to whichever preset was chosen.
            telbevexConfig.LightRotX = Eyesight_LightRotX;
            telbevexConfig.LightRotY = Eyesight_LightRotY;
            telbevexConfig.LightIntensity = Eyesight_LightIntensity;
        }
        else
        {
            telbevexConfig.IsTransBg = true;

            // In HDR mode the stored intensity goes to HdrIntensity instead of LightIntensity,
            // while the rotation is passed the same way as for presets.
            telbevexConfig.LightRotX = Eyesight_LightRotX;
            telbevexConfig.LightRotY = Eyesight_LightRotY;
            telbevexConfig.IsUsingHdr = true;
            telbevexConfig.HdrIntensity = Eyesight_LightIntensity;

            // HDR files are looked up in the HDR/ subfolder of the renderer directory.
            string dirPath = StudioPathInfoManager.PhotoRealisticRendererDirectory + "HDR/";

            // A light type that none of these three branches names keeps the HdrIntensity set
            // above and leaves HdrName as the config had it.
            if (Eyesight_LightType == RenderPref.LightT_Eyesight.Asteroid)
            {
                telbevexConfig.HdrName = dirPath + "TexturesCom_Pano029.hdr";
                // Asteroid halves the intensity; for example, a stored intensity of 1 gives
                // HdrIntensity 0.5.
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity * 0.5f;
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Dawn)
            {
                telbevexConfig.HdrName = dirPath + "TexturesCom_Pano040.hdr";
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
            }
            else if (Eyesight_LightType == RenderPref.LightT_Eyesight.Piazza)
            {
                telbevexConfig.HdrName = dirPath + "TexturesCom_Pano029.hdr";
                telbevexConfig.HdrIntensity = Eyesight_LightIntensity;
            }
        }

        telbevexConfig.IsUsingGPU = Eyesight_IsUseGPU;

        // The stud logo flag is copied as is.
        telbevexConfig.IsUsingLegoLogoOnStud = Eyesight_IsStudLogo;

        telbevexConfig.IsEnableUVDegradation = Eyesight_IsUVDegradation;
        // Noise strength follows the UV flag: 0.5 when it is on, 0 when it is off.
        telbevexConfig.NoiseStrength = Eyesight_IsUVDegradation ? 0.5f : 0.0f;
        // Ratios and noise sizes are written only when degradation is on; when it is off, the
        // config keeps whatever it held, with NoiseStrength 0.
        if (Eyesight_IsUVDegradation)
        {
            telbevexConfig.UV_MinColorRatio = Eyesight_UVDegradationMin;
            telbevexConfig.UV_MaxColorRatio = Eyesight_UVDegradationMax;
            telbevexConfig.NoiseSize_Sacle = 1f;
            telbevexConfig.NoiseSize_Detail = 2f;
        }

        telbevexConfig.IsEnableScratch = Eyesight_IsScratches;
        // Small and big scratches both follow the single scratch flag, and scratches mixed with
        // dirt are always off.
        telbevexConfig.IsEnableSmallScratch = telbevexConfig.IsEnableBigScratch = Eyesight_IsScratches;
        telbevexConfig.IsEnableScratchWithDirt = false;
        // The range is copied only when scratches are enabled; with the defaults this gives
        // MinScratch 0 and MaxScratch 0.3.
        if (Eyesight_IsScratches)
        {
            telbevexConfig.MinScratch = Eyesight_ScratchesMin;
            telbevexConfig.MaxScratch = Eyesight_ScratchesMax;
        }

        // Animation fields pass through unchanged, with no clamping or conversion here.
        telbevexConfig.Anim_FPS = Anim_FPS;
        telbevexConfig.Anim_Duration = Anim_Duration;
        telbevexConfig.Anim_IsShowBuildingSeq = Anim_IsShowBuildingSeq;
        telbevexConfig.Anim_BuildingSeqType = Anim_BuildingSeqType;
        telbevexConfig.Anim_BuildingSeqRatio = Anim_BuildingSeqRatio;
        telbevexConfig.Anim_BuildingSeqBrickFalling = Anim_BuildingSeqBrickFalling;
        telbevexConfig.Anim_IsShowRotation = Anim_IsShowRotation;
        telbevexConfig.Anim_RotationSpeed = Anim_RotationSpeed;
        telbevexConfig.Anim_IsRotateCW = Anim_IsRotateCW;
    }

    #region Member Values

    public RenderPref.RenderQualityT Eyesight_RenderQuality
    {
        get => m_Eyesight_RenderQuality;
        set
        {
            // Every setter in this region follows this pattern. An equal value returns without a
            // storage write; otherwise the field is updated and its key written at once, so stored
            // values track the fields without calling flush.
            if (m_Eyesight_RenderQuality == value)
            {
                return;
            }

            m_Eyesight_RenderQuality = value;
            SetPlayerPrefInt(AnimPrefT.ES_RenderQuality.ToString(), (int) value);
        }
    }

    /// <summary>
    /// Used together with Eyesight_RenderQuality by RenderPref.GetNumSamples when the config is
    /// built.
    /// </summary>
    public int Eyesight_RenderSamplesCustom
    {
        get => m_Eyesight_RenderSamplesCustom;
        set
        {
            if (m_Eyesight_RenderSamplesCustom == value)
            {
                return;
            }

            m_Eyesight_RenderSamplesCustom = value;
            SetPlayerPrefInt(AnimPrefT.ES_RenderSamplesCustom.ToString(), value);
        }
    }

    /// <summary>
    /// Any value is accepted; at config time Building and Mechanic select a preset, and any other
    /// value selects the HDR setup.
    /// </summary>
    public RenderPref.LightT_Eyesight Eyesight_LightType
    {
        get => m_Eyesight_LightType;
        set
        {
            if (m_Eyesight_LightType == value)
            {
                return;
            }

            m_Eyesight_LightType = value;
            SetPlayerPrefInt(AnimPrefT.ES_LightType.ToString(), (int) value);
        }
    }

    /// <summary>
    /// The spelling in this property name is part of its public name and is used by
    /// FlushToTELBEVEXConfig.
    /// </summary>
    public RenderPref.LightPositionT Eyesight_LightPositoinType
    {
        get => m_Eyesight_LightPositionType;
        set
        {
            if (m_Eyesight_LightPositionType == value)
            {
                return;
            }

            m_Eyesight_LightPositionType = value;
            SetPlayerPrefInt(AnimPrefT.ES_LightPositionType.ToString(), (int) value);
        }
    }

    public float Eyesight_LightRotX
    {
        get => m_Eyesight_LightRotX;
        set
        {
            // Floats compare with ==, so only an exactly equal value skips the write.
            if (m_Eyesight_LightRotX == value)
            {
                return;
            }

            m_Eyesight_LightRotX = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightRotX.ToString(), value);
        }
    }

    public float Eyesight_LightRotY
    {
        get => m_Eyesight_LightRotY;
        set
        {
            if (m_Eyesight_LightRotY == value)
            {
                return;
            }

            m_Eyesight_LightRotY = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightRotY.ToString(), value);
        }
    }

    /// <summary>
    /// Becomes LightIntensity for preset lights or HdrIntensity for HDR lights, and is halved for
    /// Asteroid.
    /// </summary>
    public float Eyesight_LightIntensity
    {
        get => m_Eyesight_LightIntensity;
        set
        {
            if (m_Eyesight_LightIntensity == value)
            {
                return;
            }

            m_Eyesight_LightIntensity = value;
            SetPlayerPrefFloat(AnimPrefT.ES_LightIntensity.ToString(), value);
        }
    }

    public bool Eyesight_IsUseGPU
    {
        get => m_Eyesight_IsUseGPU;
        set
        {
            if (m_Eyesight_IsUseGPU == value)
            {
                return;
            }

            m_Eyesight_IsUseGPU = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsUseGPU.ToString(), value);
        }
    }

    public bool Eyesight_IsShownGPUDriverUpdateNoti
    {
        get => m_Eyesight_IsShownGPUDriverUpdateNoti;
        set
        {
            if (m_Eyesight_IsShownGPUDriverUpdateNoti == value)
            {
                return;
            }

            m_Eyesight_IsShownGPUDriverUpdateNoti = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsShownGPUDriverUpdateNoti.ToString(), value);
        }
    }

    public bool Eyesight_IsStudLogo
    {
        get => m_Eyesight_IsStudLogo;
        set
        {
            if (m_Eyesight_IsStudLogo == value)
            {
                return;
            }

            m_Eyesight_IsStudLogo = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsStudLogo.ToString(), value);
        }
    }

    /// <summary>
    /// Also drives NoiseStrength in the config: 0.5 when true, 0 when false.
    /// </summary>
    public bool Eyesight_IsUVDegradation
    {
        get => m_Eyesight_IsUVDegradetaion;
        set
        {
            if (m_Eyesight_IsUVDegradetaion == value)
            {
                return;
            }

            m_Eyesight_IsUVDegradetaion = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsUVDegradation.ToString(), value);
        }
    }

    /// <summary>
    /// Copied into UV_MinColorRatio unchanged, and only while UV degradation is on; the max below
    /// goes to UV_MaxColorRatio the same way.
    /// </summary>
    public float Eyesight_UVDegradationMin
    {
        get => m_Eyesight_UVDegradetaionMin;
        set
        {
            if (m_Eyesight_UVDegradetaionMin == value)
            {
                return;
            }

            m_Eyesight_UVDegradetaionMin = value;
            SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMin.ToString(), value);
        }
    }

    public float Eyesight_UVDegradationMax
    {
        get => m_Eyesight_UVDegradetaionMax;
        set
        {
            if (m_Eyesight_UVDegradetaionMax == value)
            {
                return;
            }

            m_Eyesight_UVDegradetaionMax = value;
            SetPlayerPrefFloat(AnimPrefT.ES_UVDegradationMax.ToString(), value);
        }
    }

    public bool Eyesight_IsScratches
    {
        get => m_Eyesight_IsScratches;
        set
        {
            if (m_Eyesight_IsScratches == value)
            {
                return;
            }

            m_Eyesight_IsScratches = value;
            SetPlayerPrefBool(AnimPrefT.ES_IsScratches.ToString(), value);
        }
    }

    /// <summary>
    /// Copied into MinScratch only while Eyesight_IsScratches is true; the max below goes to
    /// MaxScratch under the same condition.
    /// </summary>
    public float Eyesight_ScratchesMin
    {
        get => m_Eyesight_ScratchesMin; 
        set
        {
            if (m_Eyesight_ScratchesMin == value)
            {
                return;
            }

            m_Eyesight_ScratchesMin = value;
            SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMin.ToString(), value);
        }
    }

    public float Eyesight_ScratchesMax
    {
        get => m_Eyesight_ScratchesMax;
        set
        {
            if (m_Eyesight_ScratchesMax == value)
            {
                return;
            }

            m_Eyesight_ScratchesMax = value;
            SetPlayerPrefFloat(AnimPrefT.ES_ScratchesMax.ToString(), value);
        }
    }

    /// <summary>
    /// Drives IsTransPng: either RGBA PNG format switches the config to a transparent background
    /// with no ground.
    /// </summary>
    public RenderPref.ImageFormatT Anim_ImageFormat
    {
        get => m_Anim_ImageFormat;
        set
        {
            if (m_Anim_ImageFormat == value)
            {
                return;
            }

            m_Anim_ImageFormat = value;
            SetPlayerPrefInt(AnimPrefT.Anim_ImageFormat.ToString(), (int) value);
        }
    }

    public float Anim_FPS
    {
        get => m_Anim_FPS;
        set
        {
            if (m_Anim_FPS == value)
            {
                return;
            }

            m_Anim_FPS = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_FPS.ToString(), value);
        }
    }

    public float Anim_Duration
    {
        get => m_Anim_Duration;
        set
        {
            if (m_Anim_Duration == value)
            {
                return;
            }

            m_Anim_Duration = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_Duration.ToString(), value);
        }
    }

    public bool Anim_IsShowBuildingSeq
    {
        get => m_Anim_IsShowBuildingSeq;
        set
        {
            if (m_Anim_IsShowBuildingSeq == value)
            {
                return;
            }

            m_Anim_IsShowBuildingSeq = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsShowBuildingSeq.ToString(), value);
        }
    }

    /// <summary>
    /// Saved as the enum's int value, so member order in BuildingSeqT is part of the stored format.
    /// </summary>
    public BuildingSeqT Anim_BuildingSeqType
    {
        get => m_BuildingSeqType;
        set
        {
            if (m_BuildingSeqType == value)
            {
                return;
            }

            m_BuildingSeqType = value;
            SetPlayerPrefInt(AnimPrefT.Anim_BuildingSeqType.ToString(), (int) value);
        }
    }

    public float Anim_BuildingSeqRatio
    {
        get => m_Anim_BuildingSeqRatio;
        set
        {
            if (m_Anim_BuildingSeqRatio == value)
            {
                return;
            }

            m_Anim_BuildingSeqRatio = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_BuildingSeqRatio.ToString(), value);
        }
    }

    public bool Anim_BuildingSeqBrickFalling
    {
        get => m_Anim_BuildingSeqBrickFalling;
        set
        {
            if (m_Anim_BuildingSeqBrickFalling == value)
            {
                return;
            }

            m_Anim_BuildingSeqBrickFalling = value;
            SetPlayerPrefBool(AnimPrefT.Anim_BuildingSeqBrickFalling.ToString(), value);
        }
    }

    public bool Anim_IsShowRotation
    {
        get => m_Anim_IsShowRotation;
        set
        {
            if (m_Anim_IsShowRotation == value)
            {
                return;
            }

            m_Anim_IsShowRotation = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsShowRotation.ToString(), value);
        }
    }

    /// <summary>
    /// Rotation speed and the direction flag below are copied into the config as is; the defaults
    /// are 4 and clockwise.
    /// </summary>
    public float Anim_RotationSpeed
    {
        get => m_Anim_RotationSpeed;
        set
        {
            if (m_Anim_RotationSpeed == value)
            {
                return;
            }

            m_Anim_RotationSpeed = value;
            SetPlayerPrefFloat(AnimPrefT.Anim_RotationSpeed.ToString(), value);
        }
    }

    public bool Anim_IsRotateCW
    {
        get => m_Anim_IsRotateCW;
        set
        {
            if (m_Anim_IsRotateCW == value)
            {
                return;
            }

            m_Anim_IsRotateCW = value;
            SetPlayerPrefBool(AnimPrefT.Anim_IsRotateCW.ToString(), value);
        }
    }
    #endregion
}
