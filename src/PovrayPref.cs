/*
 * Holds POV-Ray render settings in key-value preferences under the "Povray" name. The constructor
 * loads them, and each setter writes its change straight through. Render quality acts as a switch:
 * a preset (Low, Medium, High) derives the four detail values, while Custom restores a separately
 * saved copy of them. Detail setters always update the live value but persist it only in Custom
 * mode, so values derived from a preset never reach storage.
 */
using System;
using UnityEngine;

public class PovrayPref : KeyValuePreferences
{
	/// <summary>
	/// Member names double as storage keys through ToString, so renaming a member orphans its saved
	/// value.
	/// </summary>
	private enum PovrayPrefType
	{
		IsFloorTrans = 0,
		LightPositionType = 1,
		RenderQuality = 2,
		IsUseLgeo = 3,
		IsStudLogo = 4,
		ShadowSoftness = 5,
		MaxTraceLevel = 6
	}

	public enum LightPositionT
	{
		LeftFrontWithSub = 0,
		LeftFront = 1,
		Left = 2,
		LeftBack = 3,
		RightFrontWithSub = 4,
		RightFront = 5,
		Right = 6,
		RightBack = 7,
		Front = 8,
		Back = 9
	}

	public enum RenderQualityT
	{
		Low = 0,
		Medium = 1,
		High = 2,
		Custom = 3
	}

	private string m_binaryPath = string.Empty;

	private bool m_isFloorTrans;

	private LightPositionT m_lightPositionType;

	private RenderQualityT renderQuality;

	private bool m_isUseLgeo;

	private bool m_isStudLogo;

	private int m_shadowSoftness;

	private int m_maxTraceLevel;

	/// <summary>
	/// These fields hold the saved detail values for Custom mode, while the live fields above hold
	/// whatever the current quality produces.
	/// </summary>
	private bool m_isUseLgeoCustom;

	private bool m_isStudLogoCustom;

	private int m_shadowSoftnessCustom;

	private int m_maxTraceLevelCustom;

	private string imageFormat;

	private bool m_isCloseOnRender;

	public string BinaryPath => m_binaryPath;

	public bool IsFloorTrans
	{
		get
		{
			return m_isFloorTrans;
		}
		set
		{
			if (m_isFloorTrans != value)
			{
				m_isFloorTrans = value;
				SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), value);
			}
		}
	}

	public LightPositionT LightPositionType
	{
		get
		{
			return m_lightPositionType;
		}
		set
		{
			if (m_lightPositionType != value)
			{
				m_lightPositionType = value;
				SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)value);
			}
		}
	}

	public RenderQualityT RenderQuality
	{
		get
		{
			return renderQuality;
		}
		set
		{
			if (renderQuality != value)
			{
				renderQuality = value;
				SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)value);
				// This runs after renderQuality is assigned so the detail setters see the new
				// quality; otherwise leaving Custom would write the preset's values under the
				// custom keys.
				SetDetailsByRenderQuality(value);
			}
		}
	}

	public bool IsUseLgeo
	{
		get
		{
			return m_isUseLgeo;
		}
		set
		{
			if (m_isUseLgeo != value)
			{
				m_isUseLgeo = value;
				// The change is persisted only in Custom mode; under a preset it stays live only,
				// and the next quality change overrides it.
				if (renderQuality == RenderQualityT.Custom && m_isUseLgeoCustom != value)
				{
					m_isUseLgeoCustom = value;
					SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), value);
				}
			}
		}
	}

	public bool IsStudLogo
	{
		get
		{
			return m_isStudLogo;
		}
		set
		{
			if (m_isStudLogo != value)
			{
				m_isStudLogo = value;
				if (renderQuality == RenderQualityT.Custom && m_isStudLogoCustom != value)
				{
					m_isStudLogoCustom = value;
					SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), value);
				}
			}
		}
	}

	public int ShadowSoftness
	{
		get
		{
			return m_shadowSoftness;
		}
		set
		{
			if (m_shadowSoftness != value)
			{
				m_shadowSoftness = value;
				if (renderQuality == RenderQualityT.Custom && m_shadowSoftnessCustom != value)
				{
					m_shadowSoftnessCustom = value;
					SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), value);
				}
			}
		}
	}

	public int MaxTraceLevel
	{
		get
		{
			return m_maxTraceLevel;
		}
		set
		{
			if (m_maxTraceLevel != value)
			{
				m_maxTraceLevel = value;
				if (renderQuality == RenderQualityT.Custom && m_maxTraceLevelCustom != value)
				{
					m_maxTraceLevelCustom = value;
					SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), value);
				}
			}
		}
	}

	/// <summary>
	/// This is -1 when the live level is not 4, 5, 6 or 8.
	/// </summary>
	public int MaxTraceStep => ConvertMaxTraceLevelToStep(m_maxTraceLevel);

	public PovrayPref()
		: base("Povray")
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			m_binaryPath = StudioPathInfoManager.POVRayDirectory + "mac/bin/povray";
		}
		else
		{
			// Pointer size picks the 64- or 32-bit executable, for example pvengine64.exe in a
			// 64-bit process.
			int num = ((IntPtr.Size != 8) ? 32 : 64);
			m_binaryPath = StudioPathInfoManager.POVRayDirectory + "win\\bin\\pvengine" + num + ".exe";
		}
		m_isFloorTrans = GetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), defaultValue: false);
		// The default 0 maps to LeftFrontWithSub.
		m_lightPositionType = (LightPositionT)GetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), 0);
		int playerPrefInt = GetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), 1);
		// Stored values above 3 fall back to High, and the default 1 is Medium.
		if (playerPrefInt > 3)
		{
			playerPrefInt = 2;
		}
		renderQuality = (RenderQualityT)playerPrefInt;
		m_isUseLgeoCustom = GetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), defaultValue: false);
		m_isStudLogoCustom = GetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), defaultValue: false);
		m_shadowSoftnessCustom = GetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), 0);
		m_maxTraceLevelCustom = GetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), 4);
		// This must run after the custom fields load: Custom copies them into the live fields, and
		// a preset derives the live fields instead.
		SetDetailsByRenderQuality(renderQuality);
	}

	/// <summary>
	/// Writes the saved custom detail values, not the live ones, so a preset's values never replace
	/// them under the custom keys.
	/// </summary>
	public void flush()
	{
		SetPlayerPrefBool(PovrayPrefType.IsFloorTrans.ToString(), m_isFloorTrans);
		SetPlayerPrefInt(PovrayPrefType.LightPositionType.ToString(), (int)m_lightPositionType);
		SetPlayerPrefInt(PovrayPrefType.RenderQuality.ToString(), (int)renderQuality);
		SetPlayerPrefBool(PovrayPrefType.IsUseLgeo.ToString(), m_isUseLgeoCustom);
		SetPlayerPrefBool(PovrayPrefType.IsStudLogo.ToString(), m_isStudLogoCustom);
		SetPlayerPrefInt(PovrayPrefType.ShadowSoftness.ToString(), m_shadowSoftnessCustom);
		SetPlayerPrefInt(PovrayPrefType.MaxTraceLevel.ToString(), m_maxTraceLevelCustom);
	}

	/// <summary>
	/// Maps steps 0 to 3 onto trace levels 4, 5, 6 and 8, the inverse of
	/// ConvertMaxTraceLevelToStep; for example, step 3 gives 8 and 8 gives back 3. Any other input
	/// yields -1.
	/// </summary>
	public static int ConvertMaxTraceStepToLevel(int step)
	{
		return step switch
		{
			0 => 4, 
			1 => 5, 
			2 => 6, 
			3 => 8, 
			_ => -1, 
		};
	}

	public static int ConvertMaxTraceLevelToStep(int mtl)
	{
		return mtl switch
		{
			4 => 0, 
			5 => 1, 
			6 => 2, 
			8 => 3, 
			_ => -1, 
		};
	}

	private void SetDetailsByRenderQuality(RenderQualityT quality)
	{
		if (quality == RenderQualityT.Custom)
		{
			// The custom fields already equal these values, so the setters change only the live
			// fields and write nothing.
			IsUseLgeo = m_isUseLgeoCustom;
			IsStudLogo = m_isStudLogoCustom;
			ShadowSoftness = m_shadowSoftnessCustom;
			MaxTraceLevel = m_maxTraceLevelCustom;
		}
		else
		{
			// Thresholds follow the enum order: Low gives no Lgeo, no stud logo, softness 0 and
			// trace 4; Medium adds Lgeo; High also adds the stud logo, softness 1 and trace 5.
			IsUseLgeo = (int)quality > 0;
			IsStudLogo = (int)quality > 1;
			ShadowSoftness = (((int)quality >= 2) ? 1 : 0);
			MaxTraceLevel = (((int)quality >= 2) ? 5 : 4);
		}
	}
}
