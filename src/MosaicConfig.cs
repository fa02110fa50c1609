using UnityEngine;
using System.Globalization;

/// <summary>
/// Settings of one mosaic: size in studs, brick type, colour palette, colour adjustments and the
/// crop area (x, y, width, height). RecentlyOpenedMosaics keeps it as the text WriteToString
/// writes; that text holds no ':', which the list's older form separated its entries with.
/// </summary>
public class MosaicConfig
{
	public enum BrickTypeT { Plate, Tile, Brick, RoundPlate, RoundTile }
	public enum ColorPaletteT { Available_BL_Color, All_BL_Color, Custom }

	public delegate void BoolDelegate(bool needUpdatePreview);
	public BoolDelegate onChanged;

	public int Width = 48;
	public int Height = 48;
	public BrickTypeT BrickType = BrickTypeT.Plate;
	public ColorPaletteT ColorPalette = ColorPaletteT.Available_BL_Color;
	public string CustomColorPaletteName = "";
	public float H = 1.0f;
	public float S = 1.0f;
	public float V = 1.0f;
	public float Contrast = 1.0f;
	public float ColorSmoothing_Threshold = 0.25f;
	public float ColorSmoothing_Range = 0.05f;
	public float CheapestColor = 1.0f;
	public bool IsCrop = false;
	public bool IsCustomRatio = false;
	public Vector4 CropRect = Vector4.zero;
	public bool GenerateABase = false;
	public bool UseBaseplate = false;
	public bool OptimizeParts = true;

	public MosaicConfig()
	{
	}

	public MosaicConfig(string contents)
	{
		InitByString(contents);
	}

	/// <summary>
	/// Fields separated by ';', in the order InitByString reads them.
	/// </summary>
	public string WriteToString()
	{
		CultureInfo c = CultureInfo.InvariantCulture;
		return string.Join(";", new string[] {
			Width.ToString(c), Height.ToString(c), ((int)BrickType).ToString(c), ((int)ColorPalette).ToString(c),
			CustomColorPaletteName.Replace(";", "").Replace(":", ""),
			H.ToString(c), S.ToString(c), V.ToString(c), Contrast.ToString(c),
			ColorSmoothing_Threshold.ToString(c), ColorSmoothing_Range.ToString(c), CheapestColor.ToString(c),
			IsCrop.ToString(), IsCustomRatio.ToString(),
			CropRect.x.ToString(c), CropRect.y.ToString(c), CropRect.z.ToString(c), CropRect.w.ToString(c),
			GenerateABase.ToString(), UseBaseplate.ToString(), OptimizeParts.ToString()
		});
	}

	/// <summary>
	/// Reads what WriteToString writes; fields missing at the end keep their values.
	/// </summary>
	public void InitByString(string contents)
	{
		if (string.IsNullOrEmpty(contents))
			return;

		CultureInfo c = CultureInfo.InvariantCulture;
		string[] f = contents.Split(';');
		int i = 0;
		if (f.Length > i) Width = int.Parse(f[i++], c);
		if (f.Length > i) Height = int.Parse(f[i++], c);
		if (f.Length > i) BrickType = (BrickTypeT)int.Parse(f[i++], c);
		if (f.Length > i) ColorPalette = (ColorPaletteT)int.Parse(f[i++], c);
		if (f.Length > i) CustomColorPaletteName = f[i++];
		if (f.Length > i) H = float.Parse(f[i++], c);
		if (f.Length > i) S = float.Parse(f[i++], c);
		if (f.Length > i) V = float.Parse(f[i++], c);
		if (f.Length > i) Contrast = float.Parse(f[i++], c);
		if (f.Length > i) ColorSmoothing_Threshold = float.Parse(f[i++], c);
		if (f.Length > i) ColorSmoothing_Range = float.Parse(f[i++], c);
		if (f.Length > i) CheapestColor = float.Parse(f[i++], c);
		if (f.Length > i) IsCrop = bool.Parse(f[i++]);
		if (f.Length > i) IsCustomRatio = bool.Parse(f[i++]);
		if (f.Length > i + 3)
		{
			CropRect = new Vector4(float.Parse(f[i], c), float.Parse(f[i + 1], c), float.Parse(f[i + 2], c), float.Parse(f[i + 3], c));
			i += 4;
		}
		if (f.Length > i) GenerateABase = bool.Parse(f[i++]);
		if (f.Length > i) UseBaseplate = bool.Parse(f[i++]);
		if (f.Length > i) OptimizeParts = bool.Parse(f[i++]);
	}

	/// <summary>
	/// Tells the listeners; with oldContent given, the change from it to now is recorded for undo.
	/// </summary>
	public void NotifyChanged(bool needUpdatePreview, string oldContent = null)
	{
		if (oldContent != null)
			UndoRedoManager.Instance.addAction(new ChangeMosaicConfigAction(this, oldContent, WriteToString()));

		if (onChanged != null)
			onChanged(needUpdatePreview);
	}
}
