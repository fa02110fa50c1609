using System;
using UnityEngine;

/// <summary>
/// Store for values kept in PlayerPrefs under a per-installation key. init makes the key once, a
/// random value kept in PlayerPrefs, and loads it on every later start.
/// </summary>
public class SecurityPlayerPrefs
{
	private const string KEY_INSTALLATION_KEY = "SecurityPlayerPrefs.Key";

	private static string m_installationKey = null;

	public static void init()
	{
		if (m_installationKey != null)
		{
			return;
		}

		m_installationKey = PlayerPrefs.GetString(KEY_INSTALLATION_KEY, string.Empty);
		if (string.IsNullOrEmpty(m_installationKey))
		{
			byte[] bytes = new byte[16];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			m_installationKey = Convert.ToBase64String(bytes);
			PlayerPrefs.SetString(KEY_INSTALLATION_KEY, m_installationKey);
			PlayerPrefs.Save();
		}
	}
}
