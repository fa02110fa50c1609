/*
 * Holds user keyboard shortcut bindings as key string to shortcut item. They are read from and
 * written to comma-separated "key:value" text that begins with an "UpdateData:<number>" pair.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class KeyboardShortcutPref
{
	private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

	public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic => m_keyStringToShortcutItemDic;

	public int UpdateDate { get; set; }

	public KeyboardShortcutPref()
	{
	}

	/// <summary>
	/// Pairs without exactly one colon are skipped, including the empty pair after the trailing
	/// comma. Unknown item names and duplicate keys throw inside the try and are dropped.
	/// </summary>
	public KeyboardShortcutPref(string contents)
		: this()
	{
		if (string.IsNullOrEmpty(contents))
		{
			return;
		}
		string[] pairs = contents.Split(',');
		if (pairs == null || pairs.Length == 0)
		{
			return;
		}
		foreach (string pair in pairs)
		{
			string[] keyAndValue = pair.Split(':');
			if (keyAndValue == null || keyAndValue.Length == 0 || keyAndValue.Length != 2)
			{
				continue;
			}
			if (keyAndValue[0].Equals("UpdateData"))
			{
				UpdateDate = int.Parse(keyAndValue[1]);
				continue;
			}
			try
			{
				m_keyStringToShortcutItemDic.Add(keyAndValue[0], (KeyboardShortcutItemT)System.Enum.Parse(typeof(KeyboardShortcutItemT), keyAndValue[1]));
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Static shortcuts are left out, so only the other bindings are written, each followed by a
	/// comma.
	/// </summary>
	public override string ToString()
	{
		string result = "UpdateData:" + UpdateDate + ",";
		foreach (KeyValuePair<string, KeyboardShortcutItemT> item in m_keyStringToShortcutItemDic)
		{
			if (!KeyboardShortCutExtenstions.IsStaticShortcut(item.Value))
			{
				result = result + item.Key + ":" + item.Value + ",";
			}
		}
		return result;
	}
}
