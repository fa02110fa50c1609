using UnityEngine;

public class MyColorUtil
{
	public MyColorUtil ()
	{
	}
	
	/// <summary>
	/// Format is "r:g:b:a", e.g. "1:0.5:0:1". Numbers use the current culture, the same culture
	/// ParseStringToColor reads with.
	/// </summary>
	public static string ColorToString(Color color)
	{
		string resultString = "";
		
		resultString += color.r.ToString() + ":";
		resultString += color.g.ToString() + ":";
		resultString += color.b.ToString() + ":";
		resultString += color.a.ToString();
		
		return resultString;
	}
	
	public static Color ParseStringToColor(string colorString)
	{
		string[] tempArray = colorString.Split(':');
		// Any part count other than four yields white; a non-numeric part makes float.Parse throw.
		if ( 4 != tempArray.Length ) {
			return Color.white;
		}
		
		Color resultColor;
		resultColor = new Color (float.Parse (tempArray [0]), float.Parse (tempArray [1]), float.Parse (tempArray [2]), float.Parse (tempArray [3]));
		return resultColor;
	}

	/// <summary>
	/// Reads the "r:g:b:a" text ColorToString writes. Returns false, with white, for text with
	/// another part count or a part that is not a number.
	/// </summary>
	public static bool TryParseStringToColor(string colorString, out Color color)
	{
		color = Color.white;
		if (colorString == null) {
			return false;
		}
		string[] tempArray = colorString.Split(':');
		if ( 4 != tempArray.Length ) {
			return false;
		}

		float r, g, b, a;
		if (!float.TryParse (tempArray [0], out r) || !float.TryParse (tempArray [1], out g)
			|| !float.TryParse (tempArray [2], out b) || !float.TryParse (tempArray [3], out a)) {
			return false;
		}
		color = new Color (r, g, b, a);
		return true;
	}
}
