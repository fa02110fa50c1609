using System;

/// <summary>
/// Survey invitation shown on quit. The survey addresses are settings (none is built in), and the
/// invitation is offered again only a while after the user last took the survey.
/// </summary>
public class NPSConfig : KeyValuePreferences {

	// days between two invitations after the user has taken the survey
	private const int SurveyingIntervalDays = 90;

	private string m_URL_LogIn;
	private string m_URL_LogOut;
	private long m_surveyingDateTimeTicks;

	private enum NPSConfigT {
		URL_LogIn,
		URL_LogOut,
		SurveyingDateTime
	}

	public NPSConfig() : base("NPSConfig") {
		m_URL_LogIn = GetPlayerPrefString(NPSConfigT.URL_LogIn.ToString(), string.Empty);
		m_URL_LogOut = GetPlayerPrefString(NPSConfigT.URL_LogOut.ToString(), string.Empty);
		long.TryParse(GetPlayerPrefString(NPSConfigT.SurveyingDateTime.ToString(), "0"), out m_surveyingDateTimeTicks);
	}

	/// <summary>
	/// Survey address for a signed-in user.
	/// </summary>
	public string URL_LogIn {
		get { return m_URL_LogIn; }
		set {
			m_URL_LogIn = value;
			SetPlayerPrefString(NPSConfigT.URL_LogIn.ToString(), value);
		}
	}

	/// <summary>
	/// Survey address for a user who is not signed in.
	/// </summary>
	public string URL_LogOut {
		get { return m_URL_LogOut; }
		set {
			m_URL_LogOut = value;
			SetPlayerPrefString(NPSConfigT.URL_LogOut.ToString(), value);
		}
	}

	/// <summary>
	/// True when a survey address is set for the current sign-in state and the last survey is at
	/// least SurveyingIntervalDays old (or was never taken).
	/// </summary>
	public bool IsShowInvitationDialog {
		get {
			string url = PriviNexManager.Instance.IsLoggedIn ? m_URL_LogIn : m_URL_LogOut;
			if (string.IsNullOrEmpty(url)) {
				return false;
			}
			return (DateTime.UtcNow - new DateTime(m_surveyingDateTimeTicks, DateTimeKind.Utc)).TotalDays >= SurveyingIntervalDays;
		}
	}

	/// <summary>
	/// Marks the survey as taken now.
	/// </summary>
	public void UpdateSurveyingDateTime() {
		m_surveyingDateTimeTicks = DateTime.UtcNow.Ticks;
		SetPlayerPrefString(NPSConfigT.SurveyingDateTime.ToString(), m_surveyingDateTimeTicks.ToString());
	}

	public void flush() {
		SetPlayerPrefString(NPSConfigT.URL_LogIn.ToString(), m_URL_LogIn);
		SetPlayerPrefString(NPSConfigT.URL_LogOut.ToString(), m_URL_LogOut);
		SetPlayerPrefString(NPSConfigT.SurveyingDateTime.ToString(), m_surveyingDateTimeTicks.ToString());
	}
}
