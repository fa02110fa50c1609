using System.IO;
using UnityEngine;

/// <summary>
/// Checks run by the test scene (TestMain): settings written through Preferences and read back
/// keep their values, and the folders the settings point to are usable. Each check puts the
/// user's stored settings back before it returns.
/// </summary>
public class PreferenceTest
{
	private static PreferenceTest _instance = null;

	private PreferenceTest() { }

	public static PreferenceTest Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PreferenceTest();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Panel sizes larger than the window come back inside it, as LayoutInfo keeps 200 pixels free.
	/// </summary>
	public bool WindowSize()
	{
		if (Screen.width <= 0 || Screen.height <= 0)
		{
			return false;
		}
		LayoutInfo original = Preferences.Instance.LayoutInfo;
		string originalText = original.ToString();
		try
		{
			LayoutInfo info = new LayoutInfo();
			info.BottomHeight = Screen.height * 2;
			info.LeftWidth = Screen.width * 2;
			info.RightWidth = Screen.width * 2;
			Preferences.Instance.LayoutInfo = info;
			Preferences.Instance.LoadAll();

			LayoutInfo loaded = Preferences.Instance.LayoutInfo;
			return loaded.BottomHeight <= Screen.height - 200
				&& loaded.LeftWidth <= Screen.width - 200
				&& loaded.RightWidth <= Mathf.Max(Screen.width - 200, 220);
		}
		finally
		{
			Preferences.Instance.LayoutInfo = new LayoutInfo(originalText);
			Preferences.Instance.LoadAll();
		}
	}

	/// <summary>
	/// Panel sizes and collapsed states inside the window survive a save and a load.
	/// </summary>
	public bool LayoutInfo()
	{
		string originalText = Preferences.Instance.LayoutInfo.ToString();
		try
		{
			LayoutInfo info = new LayoutInfo();
			info.BottomHeight = Mathf.Min(150, Screen.height - 200);
			info.LeftWidth = Mathf.Min(250, Screen.width - 200);
			info.RightWidth = Mathf.Min(240, Screen.width - 200);
			info.RightChildIsCollapsed = new bool[] { true, false, true };
			string written = info.ToString();
			Preferences.Instance.LayoutInfo = info;
			Preferences.Instance.LoadAll();

			LayoutInfo loaded = Preferences.Instance.LayoutInfo;
			return loaded.ToString() == written
				&& loaded.BottomHeight == info.BottomHeight
				&& loaded.LeftWidth == info.LeftWidth
				&& loaded.RightWidth == info.RightWidth
				&& loaded.RightChildIsCollapsed[0] && !loaded.RightChildIsCollapsed[1] && loaded.RightChildIsCollapsed[2];
		}
		finally
		{
			Preferences.Instance.LayoutInfo = new LayoutInfo(originalText);
			Preferences.Instance.LoadAll();
		}
	}

	/// <summary>
	/// A four-viewport layout with its camera presets and split point survives a save and a load.
	/// </summary>
	public bool ViewportLayoutInfo()
	{
		string originalText = Preferences.Instance.ViewportsLayoutInfo.ToString();
		try
		{
			ViewportsLayoutInfo info = new ViewportsLayoutInfo();
			info.NumOfViewport = 4;
			info.CameraOrientations = new CameraOrientationT[] { CameraOrientationT.Free, CameraOrientationT.Top, CameraOrientationT.Front, CameraOrientationT.Orthogonal };
			info.Positions = new ViewportsLayoutInfo.ViewportLayoutT[] {
				ViewportsLayoutInfo.ViewportLayoutT.LeftTop, ViewportsLayoutInfo.ViewportLayoutT.RightTop,
				ViewportsLayoutInfo.ViewportLayoutT.LeftBottom, ViewportsLayoutInfo.ViewportLayoutT.RightBottom };
			info.SplitPosX = 300;
			info.SplitPosY = 200;
			Preferences.Instance.ViewportsLayoutInfo = info;
			Preferences.Instance.LoadAll();

			ViewportsLayoutInfo loaded = Preferences.Instance.ViewportsLayoutInfo;
			if (loaded.NumOfViewport != 4 || loaded.SplitPosX != 300 || loaded.SplitPosY != 200)
			{
				return false;
			}
			for (int i = 0; i < 4; i++)
			{
				if (loaded.CameraOrientations[i] != info.CameraOrientations[i] || loaded.Positions[i] != info.Positions[i])
				{
					return false;
				}
			}
			return true;
		}
		finally
		{
			Preferences.Instance.ViewportsLayoutInfo = new ViewportsLayoutInfo(originalText);
			Preferences.Instance.LoadAll();
		}
	}

	/// <summary>
	/// The application folder exists and the user's document folder takes new files.
	/// </summary>
	public bool PathInfo()
	{
		if (!Directory.Exists(StudioPathInfoManager.AppFolderPath))
		{
			return false;
		}
		string documentDirectory = StudioPathInfoManager.DefaultUserDocumentDirectory;
		return Directory.Exists(documentDirectory) && StudioPathInfoManager.HasWriteAccessToFolder(documentDirectory);
	}
}
