/*
 * Stores contest dialog flags, and for each finished contest palette whether it was copied, in
 * KeyValuePreferences under the name "ContestConfig". The constructor loads the three dialog flags
 * (default false). It also reads the first line of each file in the contest palette directory and,
 * when that line starts with "#", loads the saved flag under it; that first line is the key for
 * all later lookups. Setters write a value only when it changes, and flush writes every value
 * again.
 */
using System.Collections.Generic;
using System.IO;

//
// contest config object.
// use "#" as a display contest indicator.
//
public class ContestConfig : KeyValuePreferences {
	
	private bool m_DontShowADPDialog;
	private bool m_DontShowADPFilterDialog;
	private bool m_DontShowADPCrowdFundingDialog;
	public Dictionary<string, bool> m_FinishedContestCopied = new Dictionary<string, bool>();


	private enum ContestConfigT {
		DontShowADPDialog,
		DontShowADPFilterDialog,
		DontShowADPCrowdFundingDialog
	}

	public ContestConfig() : base("ContestConfig") {
		m_DontShowADPDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), false);
		m_DontShowADPFilterDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), false);
		m_DontShowADPCrowdFundingDialog = GetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), false);

		foreach (string finishedContest in Directory.GetFiles(StudioPathInfoManager.ContestPaletteDirectory))
		{
			string contestName = KeyFromFinishedContest(finishedContest);

			if (contestName != null && contestName.StartsWith("#"))
			{
				m_FinishedContestCopied[contestName] = GetPlayerPrefBool(contestName, false);
			}
		}
	}
	
	/// <summary>
	/// Skips the write when the value is unchanged; the other two flags follow the same rule.
	/// </summary>
	public bool DontShowADPDialog {
		get { return m_DontShowADPDialog; }
		set {
			if (m_DontShowADPDialog == value) {
				return;
			}
			
			m_DontShowADPDialog = value;
			SetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), value);
		}
	}
	
	public bool DontShowADPFilterDialog {
		get { return m_DontShowADPFilterDialog; }
		set {
			if (m_DontShowADPFilterDialog == value) {
				return;
			}
			
			m_DontShowADPFilterDialog = value;
			SetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), value);
		}
	}

	public bool DontShowADPCrowdFundingDialog {
		get { return m_DontShowADPCrowdFundingDialog; }
		set {
			if (m_DontShowADPCrowdFundingDialog == value) {
				return;
			}
			
			m_DontShowADPCrowdFundingDialog = value;
			SetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), value);
		}
	}

	/// <summary>
	/// Reads the file's first line again to get the key. A file whose key was neither loaded by the
	/// constructor nor set through SetFinishedContestCopied makes the dictionary lookup throw
	/// KeyNotFoundException.
	/// </summary>
	public bool IsFinishedContestCopied(string palettePath) {
		return m_FinishedContestCopied[KeyFromFinishedContest(palettePath)];
	}

	public void SetFinishedContestCopied(string palettePath, bool value) {
		string key = KeyFromFinishedContest(palettePath);
		// Adds the key when absent, even without a leading '#', and saves it at once.
		m_FinishedContestCopied[key] = value;
		SetPlayerPrefBool(key, value);
	}

	private string KeyFromFinishedContest(string path) {		
		string ret = string.Empty;
       // Opens the file on each call; an empty file yields a null key, which the constructor
       // filters out.
       using ( StreamReader sr = new StreamReader(path))
        {
    	    ret = sr.ReadLine();
        }
	
		return ret;
	}

	public void flush() {
		SetPlayerPrefBool(ContestConfigT.DontShowADPDialog.ToString(), m_DontShowADPDialog);
		SetPlayerPrefBool(ContestConfigT.DontShowADPFilterDialog.ToString(), m_DontShowADPFilterDialog);
		SetPlayerPrefBool(ContestConfigT.DontShowADPCrowdFundingDialog.ToString(), m_DontShowADPCrowdFundingDialog);
		foreach (var aPair in m_FinishedContestCopied)
		{
			SetPlayerPrefBool (aPair.Key, aPair.Value);
		}
	}
}
