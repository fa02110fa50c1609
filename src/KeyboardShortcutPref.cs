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
	/// Parses "key:Item," pairs plus an "UpdateData:n" entry; malformed pairs and unknown item
	/// names are skipped.
	/// </summary>
	public KeyboardShortcutPref(string contents)
		: this()
	{
		if (string.IsNullOrEmpty(contents))
		{
			return;
		}
		string[] array = contents.Split(',');
		if (array == null || array.Length == 0)
		{
			return;
		}
		string[] array2 = array;
		foreach (string text in array2)
		{
			string[] array3 = text.Split(':');
			if (array3 == null || array3.Length == 0 || array3.Length != 2)
			{
				continue;
			}
			if (array3[0].Equals("UpdateData"))
			{
				// A non-numeric value throws out of the constructor, since this parse is outside
				// the try.
				UpdateDate = int.Parse(array3[1]);
				continue;
			}
			try
			{
				m_keyStringToShortcutItemDic.Add(array3[0], (KeyboardShortcutItemT)System.Enum.Parse(typeof(KeyboardShortcutItemT), array3[1]));
			}
			catch
			{
			}
		}
	}

	public override string ToString()
	{
		string text = "UpdateData:" + UpdateDate + ",";
		foreach (KeyValuePair<string, KeyboardShortcutItemT> item in m_keyStringToShortcutItemDic)
		{
			// Static shortcuts are not saved, so only user bindings round-trip.
			if (!KeyboardShortCutExtenstions.IsStaticShortcut(item.Value))
			{
				text = text + item.Key + ":" + item.Value + ",";
			}
		}
		return text;
	}
}
