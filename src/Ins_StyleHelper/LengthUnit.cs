/*
 * Converts lengths between millimetres, inches and pixels using millimetres as the base unit, and
 * maps units to and from their short strings. Each unit has a factor from millimetres: 1 for mm,
 * 0.03937008 for inches, and that times 72 for pixels. A conversion divides by the source factor
 * and multiplies by the target factor, then rounds if asked, and always rounds to whole numbers
 * when the target is pixels.
 */
using UnityEngine;
using System;

namespace Ins_StyleHelper
{
	public class LengthUnit
	{
		/// <summary>
		/// Static rather than const, so it can be changed at run time, and every later pixel
		/// conversion uses the new value.
		/// </summary>
		public static float PaperSize_PPI = 72f;
		public static float PointsPerInch = 72f;

		public const int DisplayFractionalDigits = 3;

		public const float PaperSize_MmToInches = 0.03937008f;

		public static string GetUnitString(LengthUnitT type)
		{
			switch (type)
			{
			case LengthUnitT.Inches:
				return "in";
			case LengthUnitT.Millimeters:
				return "mm";
			case LengthUnitT.Pixels:
				return "px";
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		public static LengthUnitT GetLengthType(string unitString)
		{
			if (unitString.Equals("in"))
			{
				return LengthUnitT.Inches;
			}

			if (unitString.Equals("mm"))
			{
				return LengthUnitT.Millimeters;
			}

			if (unitString.Equals("px"))
			{
				return LengthUnitT.Pixels;
			}
			// Any other string falls back to pixels; a null argument throws at the Equals call.
			return LengthUnitT.Pixels;
		}

		private static float GetMultiplier(LengthUnitT type)
		{
			float multiplier = 1f;
			if (type == LengthUnitT.Inches)
			{
				multiplier = PaperSize_MmToInches;
			}
			else if (type == LengthUnitT.Pixels)
			{
				multiplier = PaperSize_MmToInches * PaperSize_PPI;
			}

			return multiplier;
		}

		public static float GetMultiplier(LengthUnitT fromType, LengthUnitT toType)
		{
			if (fromType == toType)
				return 1f;

			// Example: inches to pixels is 1 / 0.03937008 * (0.03937008 * 72) = 72, so 2 in
			// becomes 144 px.
			return 1f / GetMultiplier(fromType) * GetMultiplier(toType);
		}


		public static float ConvertUnits(float value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
		{
			float multiplier = LengthUnit.GetMultiplier(fromType, toType);
			float newvalue = value * multiplier;

			// Pixel results are always whole numbers, which overrides any fractionalDigits passed
			// in.
			if (toType == LengthUnitT.Pixels)
			{
				fractionalDigits = 0;
			}

			// The default of -1 means no rounding. Math.Round rounds midpoints to even, so 2.5 px
			// becomes 2.
			if (fractionalDigits >= 0)
			{
				newvalue = (float)Math.Round(newvalue, fractionalDigits);
			}
			return newvalue;
		}

		public static float ConvertUnitsFromMiliToPixel(float value, int fractionalDigits = -1)
		{
			return ConvertUnits(value, LengthUnitT.Millimeters, LengthUnitT.Pixels, fractionalDigits);
		}

		public static float ConvertUnitsFromPixelToMili(float value, int fractionalDigits = -1)
		{
			return ConvertUnits(value, LengthUnitT.Pixels, LengthUnitT.Millimeters, fractionalDigits);
		}


		public static Vector2 ConvertUnits(Vector2 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
		{
			float multiplier = LengthUnit.GetMultiplier(fromType, toType);
			float x = value.x * multiplier;
			float y = value.y * multiplier;

			if (toType == LengthUnitT.Pixels)
			{
				fractionalDigits = 0;
			}

			if (fractionalDigits >= 0)
			{
				x = (float)System.Math.Round(x, fractionalDigits);
				y = (float)System.Math.Round(y, fractionalDigits);
			}
			return new Vector2(x, y);
		}

		public static Vector4 ConvertUnits(Vector4 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
		{
			float multiplier = LengthUnit.GetMultiplier(fromType, toType);
			float x = value.x * multiplier;
			float y = value.y * multiplier;
			float z = value.z * multiplier;
			float w = value.w * multiplier;

			if (toType == LengthUnitT.Pixels)
			{
				fractionalDigits = 0;
			}

			if (fractionalDigits >= 0)
			{
				x = (float)System.Math.Round(x, fractionalDigits);
				y = (float)System.Math.Round(y, fractionalDigits);
				z = (float)System.Math.Round(z, fractionalDigits);
				w = (float)System.Math.Round(w, fractionalDigits);
			}

			return new Vector4(x, y, z, w);
		}
	}
}
