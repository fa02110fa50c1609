using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Ins_StyleHelper;

/// <summary>
/// An instruction's page setup: paper (a standard size or a custom one), orientation, margins
/// (left, top, right, bottom) and whether colours are shown through the CMYK table. Sizes are kept
/// in millimetres; GetPaperSize and GetMargins give them in any unit. New instructions take the
/// last setup the user chose (InstructionMakerPref); an instruction keeps its own in its XML.
/// </summary>
public class Ins_PageSetupData
{
	public enum PaperT { A3, A4, A5, B4, B5, Letter, Legal, Tabloid, Custom }

	/// <summary>
	/// Width and height of each standard paper, portrait, in millimetres.
	/// </summary>
	public static readonly Dictionary<PaperT, Vector2> PaperSizeTable_mm = new Dictionary<PaperT, Vector2>()
	{
		{ PaperT.A3, new Vector2(297f, 420f) },
		{ PaperT.A4, new Vector2(210f, 297f) },
		{ PaperT.A5, new Vector2(148f, 210f) },
		{ PaperT.B4, new Vector2(250f, 353f) },
		{ PaperT.B5, new Vector2(176f, 250f) },
		{ PaperT.Letter, new Vector2(215.9f, 279.4f) },
		{ PaperT.Legal, new Vector2(215.9f, 355.6f) },
		{ PaperT.Tabloid, new Vector2(279.4f, 431.8f) },
	};

	public PaperT PaperType;
	public bool IsPortrait;
	/// <summary>Portrait width and height of a custom paper, in millimetres.</summary>
	public Vector2 CustomSize_mm;
	/// <summary>Left, top, right and bottom margins, in millimetres.</summary>
	public Vector4 Margins_mm;
	public bool UseCMYKColorTable;

	public Ins_PageSetupData()
	{
		InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
		PaperType = pref.PageSetupPaperType;
		IsPortrait = pref.IsPagePortrait;
		// The preferences keep the custom size in millimetres and the margins in pixels, their default units.
		CustomSize_mm = pref.PageSetupCustomSize;
		Margins_mm = LengthUnit.ConvertUnits(pref.PageSetupMargins, LengthUnitT.Pixels, LengthUnitT.Millimeters);
	}

	public Ins_PageSetupData(XmlElement elem)
	{
		CultureInfo c = CultureInfo.InvariantCulture;
		PaperType = (PaperT)System.Enum.Parse(typeof(PaperT), elem.GetAttribute("Paper"));
		IsPortrait = bool.Parse(elem.GetAttribute("IsPortrait"));
		CustomSize_mm = new Vector2(float.Parse(elem.GetAttribute("Width"), c), float.Parse(elem.GetAttribute("Height"), c));
		string[] margins = elem.GetAttribute("Margins").Split(' ');
		Margins_mm = new Vector4(float.Parse(margins[0], c), float.Parse(margins[1], c), float.Parse(margins[2], c), float.Parse(margins[3], c));
		UseCMYKColorTable = elem.GetAttribute("UseCMYKColorTable") == "True";
	}

	public void WriteToXML(XmlDocument xmlDoc, XmlElement elem)
	{
		CultureInfo c = CultureInfo.InvariantCulture;
		elem.SetAttribute("Paper", PaperType.ToString());
		elem.SetAttribute("IsPortrait", IsPortrait.ToString());
		elem.SetAttribute("Width", CustomSize_mm.x.ToString(c));
		elem.SetAttribute("Height", CustomSize_mm.y.ToString(c));
		elem.SetAttribute("Margins", string.Join(" ", new string[] { Margins_mm.x.ToString(c), Margins_mm.y.ToString(c), Margins_mm.z.ToString(c), Margins_mm.w.ToString(c) }));
		elem.SetAttribute("UseCMYKColorTable", UseCMYKColorTable.ToString());
	}

	/// <summary>
	/// Width and height of the page as it lies (turned for landscape), in the given unit.
	/// </summary>
	public Vector2 GetPaperSize(LengthUnitT unit)
	{
		Vector2 size = PaperType == PaperT.Custom ? CustomSize_mm : PaperSizeTable_mm[PaperType];
		if (!IsPortrait)
			size = new Vector2(size.y, size.x);
		return LengthUnit.ConvertUnits(size, LengthUnitT.Millimeters, unit);
	}

	public Vector4 GetMargins(LengthUnitT unit)
	{
		return LengthUnit.ConvertUnits(Margins_mm, LengthUnitT.Millimeters, unit);
	}
}
