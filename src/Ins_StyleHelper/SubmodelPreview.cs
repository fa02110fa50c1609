/*
 * Maps item scales to slider positions on a base-2 logarithmic scale and back. Also supplies input
 * filters that accept only digits, plus a single decimal point for floats.
 */
using Ins_StyleHelper;
using UnityEngine;

namespace Ins_StyleHelper
{
	public class SubmodelPreview
	{
		/// <summary>
		/// These read the constants declared below; as consts they are already set, giving 0.125
		/// and 8.
		/// </summary>
		public static readonly float ITEM_SCALE_MIN = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MIN);
		public static readonly float ITEM_SCALE_MAX = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MAX);

		#region Public Functions

		public static float CalculateSliderValueFromScale(float scale)
		{
			scale = Mathf.Max(ITEM_SCALE_MIN, Mathf.Min(scale, ITEM_SCALE_MAX));

			float logVal = Mathf.Log(scale, ITEM_SCALE_BASE);
			// Example: scale 2 gives log 1 and slider 0.75. The clamp to 0.125..8 lets results
			// reach -0.25..1.25.
			float sliderValue = logVal / 4f + 0.5f;

			return sliderValue;
		}

		public static float CalculateScaleFromSliderValue(float sliderValue)
		{
			float exponent = (sliderValue - 0.5f) * 4f;
			// Rounds to two decimals, so slider 0.1 gives 2^-1.6 ≈ 0.33, and a round trip may not
			// return the exact scale.
			float newScale = (float)System.Math.Round(Mathf.Pow(ITEM_SCALE_BASE, exponent), 2);

			return newScale;
		}

		#endregion // Public Functions

		#region Constants

		public const float ITEM_SCALE_BASE = 2.0f;
		public const float ITEM_SCALE_EXPONENT_MIN = -3.0f;
		public const float ITEM_SCALE_EXPONENT_MAX = 3.0f;

		#endregion // Constants
	}

	public class InputValidate
	{
		public static UIInput.OnValidate onValidatePositiveFloat = delegate(string text, int charIndex, char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			if (ch == '.' && !text.Contains("."))
			{
				return ch;
			}
			// '\0' rejects the typed character; '.' passes only while the text has none.
			return '\0';
		};

		public static UIInput.OnValidate onValidatePositiveInt = delegate(string text, int charIndex, char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			return '\0';
		};

	}
}
