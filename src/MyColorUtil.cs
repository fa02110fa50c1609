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
}
