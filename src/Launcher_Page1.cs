/*
 * Shows the launcher's update prompt. Start looks up the child widgets, wires the button clicks,
 * then compares the version info read synchronously from the network repository with the local one
 * to set three flags. updateState turns those flags into message text and button labels. The "Not
 * Now" handler quits when an update is required or mandatory, and otherwise launches the program.
 * Choosing update, or passing the forceupdate argument, loads scene Launcher_Page2.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class Launcher_Page1 : MonoBehaviour {
	
	private UIButton updateNowBtn;
	private UIButton notNowBtn;
	
	private UILabel updateNowBtnText;
	private UILabel notNowBtnText;
	
	private UILabel msgText1;
	private UILabel msgText2;
	
	private VersionInfoForServer serverVersion = null;
	private VersionInfoForClient localVersion = null;
	[DllImport("user32.dll")]
	private static extern System.IntPtr GetActiveWindow();

	[DllImport("user32.dll")]
	private static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab); 
	
	private bool isRequireUpdate = false; 	//  true로 설정되면 강제업데이트 되도록
	private bool isHaveUpdate = false;		//  true로 설정되면 업데이트 창이 떠서 사용자에게 선택권 제공
	private bool isMandatory = false;		//  필수 업데이트 여부
	
	private string msg1 = "Studio v2.1 has been released.";	
	private string msg2 = "Would you like to update now?";
	
	// Use this for initialization
	void Awake () {
		/////////////////////////////////////////////////////////////////
		// 로컬 정보
		PriviNexAPIForStudio.Instance.MachineID = SystemInfo.deviceUniqueIdentifier;
		EventTrackingHelper.Instance.reportLaunch(EventCodeForTracking_Launch.Patcher, string.Empty);
		
		// Brings the launcher window to the front before Start runs: through osascript on macOS,
		// and through the user32 calls on every other platform.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			try
			{
				// Exceptions are swallowed so that a failed permission change does not stop the
				// window activation below.
				StudioLauncherLib.changePermissionOfExecutable();
			}
			catch
			{
			}
			
			string script = "tell application \"System Events\"\n\t\t\t\t\t\t\t\t\ttell process \"Launcher\"\n\t\t\t\t\t\t\t\t\t\tset frontmost to true\n\t\t\t\t\t\t\t\t\tend tell\n\t\t\t\t\t\t\t\tend tell";
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.FileName = "/usr/bin/osascript";
			// The whole script goes into one -e argument, wrapped in single quotes.
			process.StartInfo.Arguments = "-e '" + script + "'";
			process.Start();
		}
		else
			SwitchToThisWindow(GetActiveWindow(), true);
	}
	
	void updateState()
	{
		if (isRequireUpdate || isMandatory)
		{
			// Takes the last entry of patchVersionList as the released version. serverVersion
			// cannot be null here, because init only sets these flags when it is non-null.
			msg1 = PatcherInfo.Instance.ProgramName + " " + serverVersion.patchVersionList[serverVersion.patchVersionList.Count-1].ToString() + " has been released and is required to run.";
			msg2 = "Please update now to continue using the application.";
			notNowBtnText.text = "Cancel";
			updateNowBtnText.text = "Update Now";
		}
		else if (isHaveUpdate)
		{
			msg1 = PatcherInfo.Instance.ProgramName + " " + serverVersion.patchVersionList[serverVersion.patchVersionList.Count-1].ToString() + " has been released.";
			msg2 = "Would you like to update now?";	
			notNowBtnText.text = "Not Now";
			updateNowBtnText.text = "Update Now";
		}
		else
		{
			// No update flag is set, so both buttons are hidden and only the version-check message
			// remains.
			msg1 = "Check " + PatcherInfo.Instance.ProgramName + " Version Info.";
			msg2 = string.Empty;	
			notNowBtn.gameObject.SetActive(false);
			updateNowBtn.gameObject.SetActive(false);
		}
		
		msgText1.text = msg1;
		msgText2.text = msg2;
	}
	
	void OnClickUpdateNow()
	{
		Application.LoadLevel("Launcher_Page2");
	}
	
	void OnClickNotNow()
	{
		if (isRequireUpdate || isMandatory)
			Application.Quit();
		else
		{
			// Inside the editor the program is not launched, so the page stays open.
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
				return;
			
			StudioLauncherLib.Launch(false);
		}
	}
	
	void getChildComponents()
	{
		Transform trContents = this.transform.Find("Contents");
		
		// Each named child must exist under "Contents", or the lookup throws before any handler is
		// wired.
		notNowBtn = trContents.Find("Not Now").GetComponent<UIButton>();
		notNowBtnText = notNowBtn.transform.Find("Label").GetComponent<UILabel>();
		
		updateNowBtn = trContents.Find("Update Now").GetComponent<UIButton>();
		updateNowBtnText = updateNowBtn.transform.Find("Label").GetComponent<UILabel>();
		
		
		msgText1 = trContents.Find("msgText1").GetComponent<UILabel>();
		msgText2 = trContents.Find("msgText2").GetComponent<UILabel>();
	}
	
	void initEventHandler()
	{
		EventDelegate.Add(updateNowBtn.onClick, OnClickUpdateNow);
		EventDelegate.Add(notNowBtn.onClick, OnClickNotNow);
	}
	
	// Use this for initialization
	void Start () {
		Screen.SetResolution(600, 190, false);
		// Must run before initEventHandler and init, because both read the widget fields set here.
		getChildComponents();
		
		initEventHandler();
		
		init();
		
		Dictionary<string, List<string>> arguments = StudioLauncherLib.parseArguments();
		
		// This check runs after init, so it loads Launcher_Page2 even when init has already
		// launched the program.
		if (arguments.ContainsKey("forceupdate"))
		{
			Application.LoadLevel("Launcher_Page2");
		}
		
	}
	
	void init()
	{
		////////////////////////////////////////////////////////////////
		// 네트웍 정보
				
		serverVersion = NetworkRepository.Instance.ReadVersionInfoSync();
		localVersion = LocalRepository.Instance.getVersionInfo();

		// A missing local version with a reachable server forces an update. If serverVersion is
		// null, no flag is set and the program is launched directly.
		if (localVersion == null && serverVersion != null)
			isRequireUpdate = true;
		else if (serverVersion != null)
		{
			if (serverVersion.isMyVersionIsValid(localVersion.version) == false)
				isRequireUpdate = true;
			else
			{
				// Any newer version makes the update optional; isHaveMandatory can then make it
				// required as well.
				if (serverVersion.getNewVersionDates(localVersion.version).Count > 0)
					isHaveUpdate = true;
				if (serverVersion.isHaveMandatory(localVersion.version))
					isMandatory = true;
			}
		}
		
		// With nothing to update, the program launches right away, and updateState still hides the
		// buttons.
		if (!isRequireUpdate && !isHaveUpdate)
			OnClickNotNow();
		
		updateState();
	}
}
