/*
 * Wraps Unity PlayerPrefs so each setting is stored under "prefix.type", letting several
 * preference classes share the store without key clashes. Bools are kept as ints and colours as
 * colon-separated text.
 */
using UnityEngine;

public class KeyValuePreferences
{
	private string m_keyPrefix;

	public KeyValuePreferences(string preferenceName)
	{
		m_keyPrefix = preferenceName;
	}

	public void SetPlayerPrefString(string type, string value)
	{
		PlayerPrefs.SetString(m_keyPrefix + "." + type, value);
	}

	public void SetPlayerPrefFloat(string type, float value)
	{
		PlayerPrefs.SetFloat(m_keyPrefix + "." + type, value);
	}

	public void SetPlayerPrefInt(string type, int value)
	{
		PlayerPrefs.SetInt(m_keyPrefix + "." + type, value);
	}

	public void SetPlayerPrefBool(string type, bool value)
	{
		PlayerPrefs.SetInt(m_keyPrefix + "." + type, value ? 1 : 0);
	}

	public void SetPlayerPrefColor(string type, Color value)
	{
		PlayerPrefs.SetString(m_keyPrefix + "." + type, colorToString(value));
	}

	public string GetPlayerPrefString(string type, string defaultValue = "")
	{
		return PlayerPrefs.GetString(m_keyPrefix + "." + type, defaultValue);
	}

	public float GetPlayerPrefFloat(string type, float defaultValue = 0f)
	{
		return PlayerPrefs.GetFloat(m_keyPrefix + "." + type, defaultValue);
	}

	public int GetPlayerPrefInt(string type, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(m_keyPrefix + "." + type, defaultValue);
	}

	/// <summary>
	/// True is stored as 1 and false as 0, and only a stored 1 reads back as true, so any other int
	/// reads as false.
	/// </summary>
	public bool GetPlayerPrefBool(string type, bool defaultValue = false)
	{
		int num = PlayerPrefs.GetInt(m_keyPrefix + "." + type, defaultValue ? 1 : 0);
		return num == 1;
	}

	public Color GetPlayerPrefColor(string type)
	{
		return GetPlayerPrefColor(type, Color.white);
	}

	public Color GetPlayerPrefColor(string type, Color defaultValue)
	{
		string colorString = PlayerPrefs.GetString(m_keyPrefix + "." + type, string.Empty);
		return parseStringToColor(colorString, defaultValue);
	}

	/// <summary>
	/// Colours become "r:g:b:a" text; for example, opaque white gives "1:1:1:1".
	/// </summary>
	public static string colorToString(Color color)
	{
		return color.r + ":" + color.g + ":" + color.b + ":" + color.a;
	}

	/// <summary>
	/// Returns defaultValue unless the text has exactly four parts that all parse as floats. An
	/// empty or missing value splits into one part and yields the default.
	/// </summary>
	public static Color parseStringToColor(string colorString, Color defaultValue)
	{
		string[] array = colorString.Split(':');
		if (array.Length != 4)
		{
			return defaultValue;
		}
		try
		{
			Color result = new Color(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]), float.Parse(array[3]));
			return result;
		}
		catch
		{
			return defaultValue;
		}
	}
}
