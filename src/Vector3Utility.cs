/*
 * Converts a Vector3 to space-separated text and back; parsing returns zero for any text that does
 * not split into exactly three parts.
 */
using UnityEngine;

public class Vector3Utility
{
	public Vector3Utility ()
	{
	}
		
	public static Vector3 parstString(string str)
	{
		string[] temp = str.Split(' ');
			
		if (3 != temp.Length) 
		{
			return Vector3.zero;
		}
		
		return new Vector3(float.Parse(temp[0]), float.Parse(temp[1]), float.Parse(temp[2]));
	}
	
	public static string getString(Vector3 pos)
	{
		return string.Format("{0} {1} {2}", pos.x, pos.y, pos.z);
	}
}
