/*
 * Holds every option of a render job as auto-properties, with defaults set by the parameterless
 * constructor. The string constructor and ToString form a pair: ToString writes each setting as
 * one comma-separated token in a fixed order, and the constructor walks that same order with a
 * running index. Because of this the two must always change together. Both switch the current
 * thread to the invariant culture while converting numbers and put the previous culture back
 * afterwards. A string that is cut short leaves its missing trailing settings at their defaults.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// The class is declared as an attribute usable on any target, but all of its data lives in
/// ordinary settable properties.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class TELBEVEXRendererConfig : Attribute {

	/// <summary>
	/// These are the defaults for any setting the string does not supply. Properties not assigned
	/// here keep their type defaults: LensLength is 0, MailTo is null, and flags such as
	/// IsUsingDOF, IsUsingHdr and IsEnableScratch are false.
	/// </summary>
	public TELBEVEXRendererConfig() {
		// File
		IsUsingGPU = false;
		IsQueueItem = false;
		IOPath = string.Empty;

		// Image
		ImageFormat = RenderPref.ImageFormatT.PNG_8_BIT_RGBA;
		ImageWidth = 1024;
		ImageHeight = 768;

		// Camera
		LensType = LensTypeT.Common;
		FisheyeLensLength = 10.5f;
		FisheyeFov = 180f;
		PanoLatMin = -90;
		PanoLatMax = 90;
		PanoLongMin = -180;
		PanoLongMax = 180;

		// DOF
		DOF_Fstop = 5.6f;
		DOF_Radius = 20f;
		DOF_Distance = 50f;
		DOF_Blades = 3;
		DOF_Rotation = 0f;
		DOF_Ratio = 1f;

		// Light
		DefaultLightPreset = DefaultLightPresetT.BUILD_FL;
		LightIntensity = 1.0f;

		// Background
		GroundColor = Color.gray;
		IsShowShadowGround = true;

		// IBL
		HdrIntensity = 1f;
		HdrEffect = 1f;
		HdrName = "TexturesCom_Pano029";     // Default Name
		HdrOption = "equirectangular";	// Default Name

		// Sampling
		Samples = 10;

		// Ray
		RoundingEdge = 0.05f;
		SlopeBump = 140f;

		UV_MinColorRatio = 0.15f;
		UV_MaxColorRatio = 0.3f;

		// All nine materials share one roughness range of 0.1 to 0.5. The string constructor never
		// overwrites these, so after loading they always hold these values.
		UV_Solid_Min_Roughness = UV_Trans_Min_Roughness = UV_Glitter_Min_Roughness = UV_Chrome_Min_Roughness = UV_Metal_Min_Roughness = UV_Pearl_Min_Roughness = UV_Milky_Min_Roughness = UV_Speckle_Min_Roughness = UV_Rubber_Min_Roughness = 0.1f;
		UV_Solid_Max_Roughness = UV_Trans_Max_Roughness = UV_Glitter_Max_Roughness = UV_Chrome_Max_Roughness = UV_Metal_Max_Roughness = UV_Pearl_Max_Roughness = UV_Milky_Max_Roughness = UV_Speckle_Max_Roughness = UV_Rubber_Max_Roughness = 0.5f;

		NoiseStrength = 0.0f;
		NoiseSize_Sacle = 1.0f;
		NoiseSize_Detail = 2.0f;

		MinScratch = 0.15f;
		MaxScratch = 0.5f;

		SpeckleNoiseSize = 50;

		/* Animation */
		IsAnim = false;
		Anim_FPS = 24f;
		Anim_Duration = 10f;
		Anim_IsShowBuildingSeq = true;
		Anim_BuildingSeqType = RenderPrefAnim.BuildingSeqT.Auto;
		Anim_BuildingSeqRatio = 0.5f;
		Anim_BuildingSeqBrickFalling = false;
		Anim_IsShowRotation = true;
		Anim_RotationSpeed = 360f;
	}

	/// <summary>
	/// Each block checks the index against the token count before reading, so a shorter string
	/// stops cleanly at its last token instead of running past the array.
	/// </summary>
	public TELBEVEXRendererConfig(string contents)
		: this() {
		if (string.IsNullOrEmpty(contents)) {
			return;
		}

		string[] splits = contents.Split(',');

		// The culture is saved so that the finally block can restore the caller's culture even
		// when a parse throws.
		CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		try {
			int index = 0;

			/* Send E-mail Address */
			if (splits.Length > index) {
				// The token is taken verbatim. A null MailTo is written by ToString as an empty
				// token, so it reads back as an empty string, not null. A comma inside this text,
				// HdrName or IOPath would shift every later token by one.
				MailTo = splits[index++];
			}

			/* Image file format */
			if (splits.Length > index) {
				// Enum values are stored by member name, so reordering enum members keeps old
				// strings valid. Renaming a member makes Enum.Parse throw on strings that still
				// carry the old name.
				ImageFormat = (RenderPref.ImageFormatT)Enum.Parse(typeof(RenderPref.ImageFormatT), splits[index++]);
			}

			/* Image Size */
			if (splits.Length > index) {
				ImageWidth = int.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				ImageHeight = int.Parse(splits[index++]);
			}

			/* Camera Lens Length */
			if (splits.Length > index) {
				LensLength = float.Parse(splits[index++]);
			}

			// Camera Lens Type
			if (splits.Length > index) {
				LensType = (LensTypeT)Enum.Parse(typeof(LensTypeT), splits[index++]);
			}
			if (splits.Length > index) {
				FisheyeLensLength = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				FisheyeFov = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				PanoLatMin = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				PanoLatMax = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				PanoLongMin = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				PanoLongMax = float.Parse(splits[index++]);
			}

			/* DOF */
			// Use DOF
			if (splits.Length > index) {
				// bool.Parse accepts the True or False text that concatenating a bool produces, in
				// any letter case.
				IsUsingDOF = bool.Parse(splits[index++]);
			}

			// DOF Refractive
			if (splits.Length > index) {
				// float.Parse and ToString both run under the invariant culture, so text reads
				// back the same whatever the user's locale.
				DOF_Fstop = float.Parse(splits[index++]);
			}

			// DOF Radius
			if (splits.Length > index) {
				DOF_Radius = float.Parse(splits[index++]);
			}

			// DOF Distance
			if (splits.Length > index) {
				DOF_Distance = float.Parse(splits[index++]);
			}

			// DOF Blades
			if (splits.Length > index) {
				DOF_Blades = int.Parse(splits[index++]);
			}

			// DOF Rotation
			if (splits.Length > index) {
				DOF_Rotation = float.Parse(splits[index++]);
			}

			// DOF Ratio
			if (splits.Length > index) {
				DOF_Ratio = float.Parse(splits[index++]);
			}

			/* Light */
			if (splits.Length > index) {
				IsUsingDefaultLight = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				DefaultLightPreset = (DefaultLightPresetT)Enum.Parse(typeof(DefaultLightPresetT), splits[index++]);
			}

			if (splits.Length > index) {
				LightRotX = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				LightRotY = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				LightIntensity = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsUsingLegoLogoOnStud = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsShowLensFlare = bool.Parse(splits[index++]);
			}

			/* Background */
			if (splits.Length > index) {
				IsShowGround = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				// The text here comes from MyColorUtil.ColorToString in ToString, so this parse
				// has to stay its inverse.
				GroundColor = MyColorUtil.ParseStringToColor(splits[index++]);
			}

			if (splits.Length > index) {
				IsTransBg = bool.Parse(splits[index++]);
			}

			/* IBL */
			if (splits.Length > index) {
				IsUsingHdr = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				HdrIntensity = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				HdrEffect = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				HdrName = splits[index++];
			}

			if (splits.Length > index) {
				HdrOption = splits[index++];
			}

			/* Sampling */
			if (splits.Length > index) {
				Samples = int.Parse(splits[index++]);
			}

			/* Ray */
			if (splits.Length > index) {
				IsEnableRoundingEdge = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				RoundingEdge = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				SlopeBump = float.Parse(splits[index++]);
			}

			/* UV Degradation */
			if (splits.Length > index) {
				IsEnableUVDegradation = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				UV_MinColorRatio = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				UV_MaxColorRatio = float.Parse(splits[index++]);
			}

			/* UV Roughness values are skipped */
			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}
			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}
			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			if (splits.Length > index) {
				index++;
			}

			/* Noise */
			if (splits.Length > index) {
				// Noise, scratch and speckle values follow in the same order as the second and
				// third segments of ToString.
				NoiseStrength = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				NoiseSize_Sacle = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				NoiseSize_Detail = float.Parse(splits[index++]);
			}

			/* Scratch */
			if (splits.Length > index) {
				IsEnableScratch = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				MinScratch = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				MaxScratch = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsEnableBigScratch = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsEnableSmallScratch = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsEnableScratchWithDirt = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				SpeckleNoiseSize = float.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsShowShadowGround = bool.Parse(splits[index++]);
			}

			if (splits.Length > index) {
				IsUsingGPU = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				IsAnim = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_FPS = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_Duration = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_IsShowBuildingSeq = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_BuildingSeqType = (RenderPrefAnim.BuildingSeqT)Enum.Parse(typeof(RenderPrefAnim.BuildingSeqT), splits[index++]);
			}
			if (splits.Length > index) {
				Anim_BuildingSeqRatio = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_BuildingSeqBrickFalling = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_IsShowRotation = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_RotationSpeed = float.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				Anim_IsRotateCW = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				IsQueueItem = bool.Parse(splits[index++]);
			}
			if (splits.Length > index) {
				IOPath = splits[index++];
			}
			if (splits.Length > index) {
				// LightType is read last because ToString writes it after IOPath, even though it
				// belongs with the light settings.
				LightType = (RenderPref.LightT_Eyesight)Enum.Parse(typeof(RenderPref.LightT_Eyesight), splits[index++]);
			}
		} catch (Exception e) {
			// Any malformed token or unknown enum name ends parsing here. Settings read before it
			// keep their parsed values, while the failing one and all after it keep their
			// defaults, and only a log entry records the failure.
			Debug.Log(e);
		} finally {
			Thread.CurrentThread.CurrentCulture = prevCulture;
		}
	}

	// file
	public bool IsUsingGPU {
		get;
		set;
	}

	/// <summary>
	/// IsQueueItem and IOPath are set in the constructor but are read near the end of the string,
	/// after the animation settings.
	/// </summary>
	public bool IsQueueItem {
		get;
		set;
	}

	public string IOPath {
		get;
		set;
	}

	// bitmap
	public RenderPref.ImageFormatT ImageFormat {
		get;
		set;
	}
	/// <summary>
	/// The image size is in pixels and defaults to 1024 by 768. Neither value is range-checked when
	/// loaded.
	/// </summary>
	public Int32 ImageWidth {
		get;
		set;
	}
	public Int32 ImageHeight {
		get;
		set;
	}

	// camera
	public float LensLength {
		get;
		set;
	}
	/// <summary>
	/// The Fisheye and Pano properties are stored and written whatever value LensType has.
	/// </summary>
	public enum LensTypeT {
		Common,
		Fisheye,
		Panorama,
		MirrorBall,
	}
	public LensTypeT LensType {
		get;
		set;
	}
	public float FisheyeLensLength {
		get;
		set;
	}
	public float FisheyeFov {
		get;
		set;
	}
	/// <summary>
	/// The panorama limits default to -90 to 90 for latitude and -180 to 180 for longitude.
	/// </summary>
	public float PanoLatMin {
		get;
		set;
	}
	public float PanoLatMax {
		get;
		set;
	}
	public float PanoLongMin {
		get;
		set;
	}
	public float PanoLongMax {
		get;
		set;
	}

	// dof
	public bool IsUsingDOF {
		get;
		set;
	}
	/// <summary>
	/// DOF_Fstop defaults to 5.6 and DOF_Blades to 3. None of the DOF values is range-checked when
	/// loaded.
	/// </summary>
	public float DOF_Fstop {
		get;
		set;
	}
	public float DOF_Radius {
		get;
		set;
	}
	public float DOF_Distance {
		get;
		set;
	}
	public int DOF_Blades {
		get;
		set;
	}
	public float DOF_Rotation {
		get;
		set;
	}
	public float DOF_Ratio {
		get;
		set;
	}

	// light
	public bool IsUsingDefaultLight {
		get;
		set;
	}

	/// <summary>
	/// These member names are written into the string form, so renaming one changes the saved
	/// format.
	/// </summary>
	public enum DefaultLightPresetT {
		BUILD_FL,
		BUILD_FR,
		BUILD_RL,
		BUILD_RR,
		MECHANIC_FL,
		MECHANIC_FR,
		MECHANIC_RL,
		MECHANIC_RR,
	}

	public DefaultLightPresetT DefaultLightPreset {
		get;
		set;
	}
	/// <summary>
	/// LightType has no default in the constructor, so it holds the first member of its enum until
	/// the string supplies one.
	/// </summary>
	public RenderPref.LightT_Eyesight LightType {
		get;
		set;
	}
	public float LightRotX {
		get;
		set;
	}
	public float LightRotY {
		get;
		set;
	}
	public float LightIntensity {
		get;
		set;
	}
	public bool IsUsingLegoLogoOnStud {
		get;
		set;
	}
	public bool IsShowLensFlare {
		get;
		set;
	}

	// background
	public bool IsShowGround {
		get;
		set;
	}
	public Color GroundColor {
		get;
		set;
	}
	public bool IsTransBg {
		get;
		set;
	}
	public bool IsShowShadowGround {
		get;
		set;
	}

	// ibl
	public bool IsUsingHdr {
		get;
		set;
	}
	public string HdrName {
		get;
		set;
	}
	public string HdrOption {
		get;
		set;
	}
	public float HdrIntensity {
		get;
		set;
	}
	public float HdrEffect {
		get;
		set;
	}

	// sampling
	public Int32 Samples {
		get;
		set;
	}

	/// <summary>
	/// MailTo is the first token of the string form.
	/// </summary>
	public string MailTo {
		get;
		set;
	}

	public bool IsEnableRoundingEdge {
		get;
		set;
	}
	public float RoundingEdge {
		get;
		set;
	}
	public float SlopeBump {
		get;
		set;
	}

	public bool IsEnableUVDegradation {
		get;
		set;
	}
	public float UV_MinColorRatio {
		get;
		set;
	}
	public float UV_MaxColorRatio {
		get;
		set;
	}
	public float UV_Solid_Min_Roughness {
		get;
		set;
	}
	public float UV_Solid_Max_Roughness {
		get;
		set;
	}
	public float UV_Trans_Min_Roughness {
		get;
		set;
	}
	public float UV_Trans_Max_Roughness {
		get;
		set;
	}
	public float UV_Chrome_Min_Roughness {
		get;
		set;
	}
	public float UV_Chrome_Max_Roughness {
		get;
		set;
	}
	public float UV_Metal_Min_Roughness {
		get;
		set;
	}
	public float UV_Metal_Max_Roughness {
		get;
		set;
	}
	public float UV_Glitter_Min_Roughness {
		get;
		set;
	}
	public float UV_Glitter_Max_Roughness {
		get;
		set;
	}
	public float UV_Pearl_Min_Roughness {
		get;
		set;
	}
	public float UV_Pearl_Max_Roughness {
		get;
		set;
	}
	public float UV_Milky_Min_Roughness {
		get;
		set;
	}
	public float UV_Milky_Max_Roughness {
		get;
		set;
	}
	public float UV_Speckle_Min_Roughness {
		get;
		set;
	}
	public float UV_Speckle_Max_Roughness {
		get;
		set;
	}
	public float UV_Rubber_Min_Roughness {
		get;
		set;
	}
	public float UV_Rubber_Max_Roughness {
		get;
		set;
	}

	public float NoiseStrength {
		get;
		set;
	}
	public float NoiseSize_Sacle {
		get;
		set;
	}
	public float NoiseSize_Detail {
		get;
		set;
	}

	public bool IsEnableScratch {
		get;
		set;
	}
	public float MinScratch {
		get;
		set;
	}
	public float MaxScratch {
		get;
		set;
	}
	public bool IsEnableBigScratch {
		get;
		set;
	}
	public bool IsEnableSmallScratch {
		get;
		set;
	}
	public bool IsEnableScratchWithDirt {
		get;
		set;
	}

	public float SpeckleNoiseSize {
		get;
		set;
	}


	/* Animation */
	// Animation 
	public bool IsAnim {
		get;
		set;
	}
	public float Anim_FPS {
		get;
		set;
	}
	public float Anim_Duration {
		get;
		set;
	}
	/// <summary>
	/// This returns the index of the last frame, counting from 0: Duration times FPS is rounded up,
	/// then 1 is subtracted. The defaults of 10 s at 24 fps give 240 frames, so the last index is
	/// 239. At 2.55 s and 24 fps the product 61.2 rounds up to 62, giving 61. A zero duration
	/// yields -1.
	/// </summary>
	public int Anim_FrameEnd() {
		return Mathf.CeilToInt(Anim_Duration * Anim_FPS) - 1;
	}
	// Building Animation
	public bool Anim_IsShowBuildingSeq {
		get;
		set;
	}
	public RenderPrefAnim.BuildingSeqT Anim_BuildingSeqType {
		get;
		set;
	}
	public float Anim_BuildingSeqRatio {
		get;
		set;
	}
	public bool Anim_BuildingSeqBrickFalling {
		get;
		set;
	}
	// Rotation Animation
	public bool Anim_IsShowRotation {
		get;
		set;
	}
	public float Anim_RotationSpeed {
		get;
		set;
	}
	public bool Anim_IsRotateCW {
		get;
		set;
	}

	/// <summary>
	/// In some locales a float prints with a decimal comma, which would split one number into two
	/// tokens. The invariant culture keeps each number as a single token written with a dot.
	/// </summary>
	public override string ToString() {
		CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		string retStr = string.Empty;

		// A null string concatenates as empty text, so a missing MailTo, HdrName or IOPath still
		// produces its token and keeps later positions aligned.
		retStr += MailTo + ","

		+ ImageFormat + ","
		+ ImageWidth + ","
		+ ImageHeight + ","

		+ LensLength + ","
		+ LensType + ","
		+ FisheyeLensLength + ","
		+ FisheyeFov + ","
		+ PanoLatMin + ","
		+ PanoLatMax + ","
		+ PanoLongMin + ","
		+ PanoLongMax + ","

		+ IsUsingDOF + ","
		+ DOF_Fstop + ","
		+ DOF_Radius + ","
		+ DOF_Distance + ","
		+ DOF_Blades + ","
		+ DOF_Rotation + ","
		+ DOF_Ratio + ","

		+ IsUsingDefaultLight + ","
		+ DefaultLightPreset + ","
		+ LightRotX + ","
		+ LightRotY + ","
		+ LightIntensity + ","
		+ IsUsingLegoLogoOnStud + ","
		+ IsShowLensFlare + ","

		+ IsShowGround + ","
		+ MyColorUtil.ColorToString(GroundColor) + ","
		+ IsTransBg + ","

		+ IsUsingHdr + ","
		+ HdrIntensity + ","
		+ HdrEffect + ","
		+ HdrName + ","
		+ HdrOption + ","

		+ Samples + ","
		;

		// The second segment covers the ray settings, UV degradation, the eighteen roughness
		// values that the reader skips, and the noise settings.
		retStr += IsEnableRoundingEdge + ","
		+ RoundingEdge + ","
		+ SlopeBump + ","
		+ IsEnableUVDegradation + ","
		+ UV_MinColorRatio + ","
		+ UV_MaxColorRatio + ","

		+ UV_Solid_Min_Roughness + "," + UV_Solid_Max_Roughness + ","
		+ UV_Trans_Min_Roughness + "," + UV_Trans_Max_Roughness + ","
		+ UV_Glitter_Min_Roughness + "," + UV_Glitter_Max_Roughness + ","
		+ UV_Chrome_Min_Roughness + "," + UV_Chrome_Max_Roughness + ","
		+ UV_Metal_Min_Roughness + "," + UV_Metal_Max_Roughness + ","
		+ UV_Pearl_Min_Roughness + "," + UV_Pearl_Max_Roughness + ","
		+ UV_Milky_Min_Roughness + "," + UV_Milky_Max_Roughness + ","
		+ UV_Speckle_Min_Roughness + "," + UV_Speckle_Max_Roughness + ","
		+ UV_Rubber_Min_Roughness + "," + UV_Rubber_Max_Roughness + ","

		+ NoiseStrength + ","
		+ NoiseSize_Sacle + ","
		+ NoiseSize_Detail + ","
		;

		// The last segment ends with LightType and no trailing comma, so Split yields no empty
		// extra token at the end.
		retStr += IsEnableScratch + ","
		+ MinScratch + ","
		+ MaxScratch + ","
		+ IsEnableBigScratch + ","
		+ IsEnableSmallScratch + ","
		+ IsEnableScratchWithDirt + ","

		+ SpeckleNoiseSize + ","
		+ IsShowShadowGround + ","
		+ IsUsingGPU + ","

		+ IsAnim + ","
		+ Anim_FPS + ","
		+ Anim_Duration + ","

		+ Anim_IsShowBuildingSeq + ","
		+ Anim_BuildingSeqType + ","
		+ Anim_BuildingSeqRatio + ","
		+ Anim_BuildingSeqBrickFalling + ","

		+ Anim_IsShowRotation + ","
		+ Anim_RotationSpeed + ","
		+ Anim_IsRotateCW + ","

		+ IsQueueItem + ","
		+ IOPath + ","
		+ LightType;

		// The caller's culture is restored before the built string is returned.
		Thread.CurrentThread.CurrentCulture = prevCulture;
		return retStr;
	}
} //class 
