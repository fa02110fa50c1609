using System.Globalization;
using UnityEngine;

namespace Ins_StyleHelper
{
	public class StringFormatter
	{
		/// <summary>
		/// Space-separated components with no brackets, formatted with the current culture's
		/// decimal separator.
		/// </summary>
		public static string Vector4(Vector4 vec)
		{
			return string.Format("{0} {1} {2} {3}", vec.x, vec.y, vec.z, vec.w);
		}

		public static string Vector2(Vector2 vec)
		{
			return string.Format("{0} {1}", vec.x, vec.y);
		}

		/// <summary>
		/// Reads a number written with the invariant culture, or else with the current culture's
		/// decimal separator, as files saved on such a machine hold it.
		/// </summary>
		public static bool TryParseFloat(string s, out float value)
		{
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || float.TryParse(s, out value);
		}

		/// <summary>
		/// As TryParseFloat; text that reads neither way throws, as float.Parse does.
		/// </summary>
		public static float ParseFloat(string s)
		{
			float value;
			return TryParseFloat(s, out value) ? value : float.Parse(s);
		}
	}
}
