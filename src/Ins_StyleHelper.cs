using UnityEngine;

// The class is in the namespace Ins_StyleHelper (src/Ins_StyleHelper/), whose name it had, under
// the name StyleHelper. Its own LengthUnitT, ArrowStyleT and StringFormatter stay nested here for
// its tables; callers use the namespace's (Ins_StyleHelper.LengthUnitT and so on).
namespace Ins_StyleHelper {
public class StyleHelper {

	// element anchor position. anchor to page? anchor to step? anchor to myself?
	public enum AnchorTypeT {Parent, Page, Step, Myself}
	
	public enum LengthUnitT{
		Pixels = 0,
		Inch,
		MilliMeter
	};
	/// <summary>
	/// Indexed by (int)LengthUnitT, so order must match Pixels, Inch, MilliMeter. A conversion
	/// multiplies by the target entry and divides by the source entry: 25.4 mm to Inch is
	/// 25.4 * (1/25.4) / 1 = 1.
	/// </summary>
	public static readonly float[] LengthUnitMultiplier 
		=	new float[]{1								, 1f/25.4f	, 1f};
	/// <summary>
	/// Per-unit increment for numeric input controls, indexed the same way as LengthUnitMultiplier.
	/// </summary>
	public static readonly float[] LengthUnitStepOptions
		=	new float[]{10								, 0.05f			, 1f};
	/// <summary>
	/// Display labels, indexed by (int)LengthUnitT; keep aligned with the enum when adding a unit.
	/// </summary>
	public static readonly string[] LengthUnitName
		=	new string[]{"Pixel"						, "Inch"		, "Millimeter"};
	
	
	/// <summary>
	/// Values run column by column (left, center, right), each top to bottom;
	/// RegistrationPointAlignName must keep this order.
	/// </summary>
	public enum RegistrationPoint {
		LeftTop,		LeftMiddle,		LeftBottom,
		CenterTop,		CenterMiddle,	CenterBottom,
		RightTop,		RightMiddle,	RightBottom
	}
	public static readonly string[] RegistrationPointAlignName
		=	new string[]{
                "Left Top",		"Left Middle",			"Left Bottom",
				"Center Top",	"Center Middle",		"Center Bottom",
				"Right Top",	"Right Middle",			"Right Bottom"
		};

	/// <summary>
	/// Rounds each component to n decimal places; z is rounded too, so pass vectors whose z is
	/// meaningful or zero.
	/// </summary>
	public static Vector3 Round (Vector3 a, int n=0){
		return new Vector3(	(float) System.Math.Round((float)a.x, n),
							(float) System.Math.Round((float)a.y, n),
							(float) System.Math.Round((float)a.z, n));
	}
	/// <summary>
	/// Runs the full Vector3 conversion twice, once for x and once for y; both calls give the same
	/// result, so z is always 0 and dropped.
	/// </summary>
	public static Vector2 Vector2TransferLengthUnit (Vector2 v, 
		int orgUnit, int dstUnit, 
		int toround=1, bool tomilimeter=false) {

		return new Vector2 ( 
			Length3ToMili( 
				LengthTransferLengthUnit(
					new Vector3(v.x, v.y, 0f),orgUnit, dstUnit, toround),
				orgUnit, tomilimeter
				).x,
			Length3ToMili( 
				LengthTransferLengthUnit(
					new Vector3(v.x, v.y, 0f),orgUnit, dstUnit, toround),
				orgUnit, tomilimeter
				).y
			);
	}
	/// <summary>
	/// orgUnit and dstUnit are indices into LengthUnitMultiplier; values outside 0..2 throw
	/// IndexOutOfRangeException.
	/// </summary>
	public static Vector3 LengthTransferLengthUnit (Vector3 v, 
		int orgUnit, int dstUnit, int toround=1){
		
		Vector3 nv =  new Vector3();
		// Same unit skips the division so the value passes through unchanged except for rounding.
		if(orgUnit == dstUnit){
			nv = v;
		}
		else{
			// Ratio of target to source multiplier, e.g. MilliMeter (1) to Inch (1/25.4) gives 1/25.4.
			float mul = LengthUnitMultiplier [dstUnit] / LengthUnitMultiplier [orgUnit];
			nv = v * mul;
		}
		
		// toround is the number of decimals; 0 or negative leaves the value unrounded.
		if(toround > 0) nv = Round (nv, toround);
		
		return nv;
		
	}

	/// <summary>
	/// v in unit when tomilimeter is false; otherwise v turned from unit into millimetres, unrounded.
	/// </summary>
	static Vector3 Length3ToMili (Vector3 v, int unit, bool tomilimeter){
		if(!tomilimeter) return v;
		return LengthTransferLengthUnit(v, unit, (int)LengthUnitT.MilliMeter, 0);
	}

	/// <summary>
	/// Unlike the overload above, this one never rounds and takes the target as an enum.
	/// </summary>
	public static Vector3 LengthTransferLengthUnit (LengthUnitT unit, Vector3 step, int orgUnit){
		float mul = LengthUnitMultiplier [(int)unit] / LengthUnitMultiplier [orgUnit];
		return step * mul;
	}


	/// <summary>
	/// Builds a per-axis scale of page size over custom length, then converts it from orgUnit into
	/// pixels. Example: 2100 pixels over 210 gives 10 per unit on that axis.
	/// </summary>
	public static Vector3 LengthTransferPixels(float pageWidth, float pageHeight, int customPageWidthLen, int customPageHeigthLen, Vector3 v, int orgUnit){

		// Integer divisor converted to float; a zero length gives infinity here, which the next
		// line replaces.
		float widthPixelLength 	= pageWidth / customPageWidthLen;
		if(customPageWidthLen < 1) widthPixelLength = 1; // if page width is wrong, set width 1 for no warnings.

		float heightPixelLength	= pageHeight / customPageHeigthLen;
		if(customPageHeigthLen < 1) heightPixelLength = 1; // if page height is wrong, set height 1 for no warnings.

		Vector3 pixelLength 		= new Vector3 (widthPixelLength, heightPixelLength, 1);
		// z of the scale is 1, so only x and y carry page dimensions. A per-unit scale converts
		// the opposite way to a length, so the two units are passed swapped.
		return StyleHelper.LengthTransferLengthUnit(pixelLength, (int)LengthUnitT.Pixels, orgUnit);

	}


	
	public enum OrganizingT{
		CentimeterOnEachSide=0,
		AutoScaleAndAlign
	};
	/// <summary>
	/// Indexed by (int)OrganizingT.
	/// </summary>
	public static readonly string[] OrganizingTName
		=	new string[]{"CentimeterOnEachSide", 
	 					 "AutoScaleAndAlign"};
	
	
	public enum ImageAlignmentT{
		LeftUp = 0,		CenterUp,		RightUp,
		LeftMiddle,		CenterMiddle,	RightMiddle,
		LeftDown,		CenterDown,		RightDown
	};

	// SizeGuide
	public enum AssemblySizeGuideDisplayT{
		None, System, Part,
	}
	/// <summary>
	/// Indexed by (int)AssemblySizeGuideDisplayT.
	/// </summary>
	public static readonly string[] AssemblySizeGuideDisplayTName
		= new string[]{"None", "System", "Part",
	};	public enum AssemblySizeGuideSideT{
		None = 0, Left, Left90,
		Right, Right90,
		Front,Front90,
		Top,  Top90,
		Bottom
	};	public static readonly string[] AssemblySizeGuideSideTName
		= new string[]{"None",  "Left", "Left90",
				"Right", "Right90",
				"Front", "Front90",
	 			"Top","Top90", 
	 			"Bottom"
		};
	
	// ========== Step Slot Size Guide Type ==========
	public enum SlotSizeGuideT{
		Sum 			= 0,
		MinMax
	}
	/// <summary>
	/// Must equal the number of SlotSizeGuideT members and SlotSizeGuideTName entries.
	/// </summary>
	public static readonly int SlotSizeGuideTSize = 2;	
	public static readonly string[] SlotSizeGuideTName
		=	new string[]{
				"Sum", "Min Max"
		};

    public enum PartColorGuideColorT
    {
        Full = 0,
        Name, Code, Number,
        NameNumber, CodeNumber
    }
    /// <summary>
    /// Indexed by (int)PartColorGuideColorT; order must follow the enum.
    /// </summary>
    public static readonly string[] PartColorGuideColorTName = new string[]{
        "Full",
        "Name", "Code", "Number",
        "Name+Number", "Code+Number"
    };

    public enum CalloutPreviewTypeT {
		Part, Submodel, None
	}
	public static readonly string[] CalloutPreviewTypeTName
		= new string[]{
				"Part", "Submodel", "None"
		};

	// CallOut
	public enum ArrowStyleT{
		None 					= 0,

		CrownFilled,		CrownEmpty, 
		DiamondFilled, 		DiamondEmpty,
		Sphere,				HemiSphere,
		SphereFilled,		HemiSphereFilled,

		AngledLight,		AngledDark, 
		Triangle,			TriangleEmpty,
		StealthFilled,		StealthEmpty,
		SimpleFilled,		SimpleEmpty
    }
	/// <summary>
	/// Indexed by (int)ArrowStyleT; these are names looked up elsewhere, not the enum member names,
	/// so keep both lists in the same order.
	/// </summary>
	public static readonly string[] ArrowStyleTName
		=	new string[]{
				"None", 

				"CrownFill",	"CrownEmpty",
				"Diamond",		"Diamond_Empty",
				"Sphere",		"HemiSphere",
				"SphereFill",	"HemiSphereFill",
				
				"AngularLineAngled_related",	"AngularLineAngled_related_2",
				"Triangle",		"Triangle_empty",
				"StealthFill",	"Stealth_empty",
				"SimpleFill",	"Simple_empty",
    };
	
	public static class StringFormatter{
		public static string longFloatFormat = "0.###"; // to display a reasonable length of float.

		/// <summary>
		/// Uses the current culture, so the decimal separator can differ between machines, while
		/// the readers split these strings on spaces and parse with the current culture too.
		/// </summary>
		public static string Float(float f){
			return f.ToString(longFloatFormat);
		}
		/// <summary>
		/// Space-separated output that InitWithXml splits on ' ' and expects exactly 2 parts.
		/// </summary>
		public static string Vector2(Vector2 v){
			return string.Format ("{0} {1}", Float(v.x), Float(v.y));
		}
		public static string Vector3(Vector3 v){
			return string.Format ("{0} {1} {2}", Float(v.x), Float(v.y), Float(v.z));
		}
		/// <summary>
		/// Space-separated 4 parts, read back as the "LRBT" padding attribute.
		/// </summary>
		public static string Vector4(Vector4 v){
			return string.Format ("{0} {1} {2} {3}", Float(v.x), Float(v.y), Float(v.z), Float(v.w));
		}
	}

}
}
