using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The mosaic window's panel for the mosaic itself: size in studs (the height follows the width in
/// the cropped image's proportion), brick type, colour palette (the catalogue's colours or a
/// coloured palette of the user's), colour adjustments (H, S, V, contrast), colour smoothing,
/// cheapest colour, and the base. Each change is recorded for undo through the config.
/// </summary>
public class Mosaic_Properties_Mosaic : MonoBehaviour
{
	public UIInput m_Input_Width;
	public UILabel m_Label_Height;
	public SBTabControl m_TabControl_BrickType;
	public SBPopupListRoot m_PopUpListRoot_ColorPalette;
	public UISlider m_Slider_H;
	public UISlider m_Slider_S;
	public UISlider m_Slider_V;
	public UISlider m_Slider_Contrast;
	public UISlider m_Slider_ColorSmoothing_Threshold;
	public UISlider m_Slider_ColorSmoothing_Range;
	public UISlider m_Slider_CheapestColor;
	public UIToggle m_Toggle_GenerateABase;
	public UIToggle m_Toggle_UseBaseplate;
	public UIToggle m_Toggle_OptimizeParts;

	const string AvailableColors = "Available Colors";
	const string AllColors = "All Colors";

	private MosaicConfig m_LastConfig;
	// The cropped image's height over its width, kept as the panel is filled: the creator destroys
	// that texture when it makes the mosaic (createMosaic), so it is gone by the time a width is typed.
	private float m_Aspect = 1f;
	private bool m_IsUpdating;

	public void UpdateContents(Texture2D texture, MosaicConfig config)
	{
		m_Aspect = texture != null ? (float)texture.height / texture.width : 1f;
		m_LastConfig = config;
		if (m_LastConfig == null)
			return;

		m_IsUpdating = true;
		m_Input_Width.value = config.Width.ToString();
		m_Label_Height.text = config.Height.ToString();
		m_TabControl_BrickType.SetActiveTab((int)config.BrickType, false);

		m_PopUpListRoot_ColorPalette.subItems.Clear();
		m_PopUpListRoot_ColorPalette.subItems.Add(AvailableColors);
		m_PopUpListRoot_ColorPalette.subItems.Add(AllColors);
		foreach (Bucket palette in BucketLibrary.Instance.Palettes)
		{
			if (palette.IsHavingColoredBricks && !palette.IsCategory)
				m_PopUpListRoot_ColorPalette.subItems.Add(palette.BucketName);
		}
		m_PopUpListRoot_ColorPalette.valueLabel.text = config.ColorPalette == MosaicConfig.ColorPaletteT.Custom ? config.CustomColorPaletteName
			: config.ColorPalette == MosaicConfig.ColorPaletteT.All_BL_Color ? AllColors : AvailableColors;

		m_Slider_H.value = config.H / 2f;
		m_Slider_S.value = config.S / 2f;
		m_Slider_V.value = config.V / 2f;
		m_Slider_Contrast.value = config.Contrast / 2f;
		m_Slider_ColorSmoothing_Threshold.value = config.ColorSmoothing_Threshold;
		m_Slider_ColorSmoothing_Range.value = config.ColorSmoothing_Range;
		m_Slider_CheapestColor.value = config.CheapestColor;
		m_Toggle_GenerateABase.value = config.GenerateABase;
		m_Toggle_UseBaseplate.value = config.UseBaseplate;
		m_Toggle_OptimizeParts.value = config.OptimizeParts;
		m_IsUpdating = false;
	}

	/// <summary>
	/// Applies one change to the config and tells its listeners, recording it for undo.
	/// </summary>
	void change(Action<MosaicConfig> apply)
	{
		if (m_LastConfig == null || m_IsUpdating)
			return;

		string oldContent = m_LastConfig.WriteToString();
		apply(m_LastConfig);
		m_LastConfig.NotifyChanged(true, oldContent);
	}

	void OnSubmitWidth()
	{
		int width;
		if (!int.TryParse(m_Input_Width.value, out width) || width < 1)
		{
			m_Input_Width.value = m_LastConfig.Width.ToString();
			return;
		}

		change(config =>
		{
			config.Width = width;
			float aspect = config.IsCrop && config.CropRect.z > 0 ? config.CropRect.w / config.CropRect.z
				: m_Aspect;
			config.Height = Mathf.Max(1, Mathf.RoundToInt(width * aspect));
		});
		m_Label_Height.text = m_LastConfig.Height.ToString();
	}

	void OnSelectColorPalette(SBMenuItem item)
	{
		m_PopUpListRoot_ColorPalette.valueLabel.text = item.OriginalText;
		change(config =>
		{
			if (item.OriginalText == AvailableColors)
				config.ColorPalette = MosaicConfig.ColorPaletteT.Available_BL_Color;
			else if (item.OriginalText == AllColors)
				config.ColorPalette = MosaicConfig.ColorPaletteT.All_BL_Color;
			else
			{
				config.ColorPalette = MosaicConfig.ColorPaletteT.Custom;
				config.CustomColorPaletteName = item.OriginalText;
			}
		});
	}

	void Start()
	{
		EventDelegate.Add(m_Input_Width.onSubmit, OnSubmitWidth);
		m_TabControl_BrickType.onActived += index => change(config => config.BrickType = (MosaicConfig.BrickTypeT)index);
		m_PopUpListRoot_ColorPalette.onSelectMenuItem += OnSelectColorPalette;

		// Colour adjustments run from 0 to 2, 1 leaving the image as it is; the slider is half that.
		EventDelegate.Add(m_Slider_H.onChange, () => change(config => config.H = m_Slider_H.value * 2f));
		EventDelegate.Add(m_Slider_S.onChange, () => change(config => config.S = m_Slider_S.value * 2f));
		EventDelegate.Add(m_Slider_V.onChange, () => change(config => config.V = m_Slider_V.value * 2f));
		EventDelegate.Add(m_Slider_Contrast.onChange, () => change(config => config.Contrast = m_Slider_Contrast.value * 2f));
		EventDelegate.Add(m_Slider_ColorSmoothing_Threshold.onChange, () => change(config => config.ColorSmoothing_Threshold = m_Slider_ColorSmoothing_Threshold.value));
		EventDelegate.Add(m_Slider_ColorSmoothing_Range.onChange, () => change(config => config.ColorSmoothing_Range = m_Slider_ColorSmoothing_Range.value));
		EventDelegate.Add(m_Slider_CheapestColor.onChange, () => change(config => config.CheapestColor = m_Slider_CheapestColor.value));
		EventDelegate.Add(m_Toggle_GenerateABase.onChange, () => change(config => config.GenerateABase = m_Toggle_GenerateABase.value));
		EventDelegate.Add(m_Toggle_UseBaseplate.onChange, () => change(config => config.UseBaseplate = m_Toggle_UseBaseplate.value));
		EventDelegate.Add(m_Toggle_OptimizeParts.onChange, () => change(config => config.OptimizeParts = m_Toggle_OptimizeParts.value));
	}
}
