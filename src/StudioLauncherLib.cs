using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// What the launcher and the program do with the operating system: the application folder, the
/// command line (files to open, "-forceupdate"), starting the program or the launcher, the .io
/// file association, the executables' permission, and removing files an update moved aside.
/// The executables' names are settings (STUDIO_EXECUTABLE, STUDIO_LAUNCHER_EXECUTABLE).
/// </summary>
public static class StudioLauncherLib
{
	static string ExecutableName = Environment.GetEnvironmentVariable("STUDIO_EXECUTABLE") ?? "Studio.exe";
	static string LauncherExecutableName = Environment.GetEnvironmentVariable("STUDIO_LAUNCHER_EXECUTABLE") ?? "Launcher.exe";

	public static string AppFolderPath
	{
		get { return StudioPathInfoManager.AppFolderPath; }
	}

	/// <summary>
	/// The command line: "files" holds the files given, and each "-name" or "--name" option a key of its own.
	/// </summary>
	public static Dictionary<string, List<string>> parseArguments()
	{
		Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
		string[] args = Environment.GetCommandLineArgs();
		for (int i = 1; i < args.Length; i++)
		{
			string key = args[i].StartsWith("-") ? args[i].TrimStart('-').ToLower() : "files";
			List<string> values;
			if (!result.TryGetValue(key, out values))
			{
				values = new List<string>();
				result.Add(key, values);
			}
			if (key == "files")
				values.Add(args[i]);
		}
		return result;
	}

	/// <summary>
	/// Starts the program and ends the launcher; with patcherUpdate, the launcher's own update
	/// (patcherUpdate.zip) is installed first.
	/// </summary>
	public static void Launch(bool patcherUpdate)
	{
		if (patcherUpdate)
			new UnzipWorker(AppFolderPath + "patcherUpdate.zip", AppFolderPath, null, true).doWork();

		start(ExecutableName);
		Application.Quit();
	}

	/// <summary>
	/// Starts the launcher, which updates the program, with "-forceupdate".
	/// </summary>
	public static void LaunchPatcher()
	{
		start(LauncherExecutableName, "-forceupdate");
	}

	static void start(string executable, string arguments = "")
	{
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppFolderPath, executable), arguments);
		info.UseShellExecute = false;
		info.WorkingDirectory = AppFolderPath;
		Process.Start(info);
	}

	/// <summary>
	/// Makes the program's and the launcher's executables executable (after an update on macOS and Linux).
	/// </summary>
	public static void changePermissionOfExecutable()
	{
		foreach (string executable in new string[] { ExecutableName, LauncherExecutableName })
		{
			string path = Path.Combine(AppFolderPath, executable);
			if (File.Exists(path))
				Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
		}
	}

	/// <summary>
	/// Opens .io files with the program, for the current user.
	/// </summary>
	public static void registerFileAssosiation()
	{
		if (Application.platform != RuntimePlatform.WindowsPlayer)
			return;

		using (Microsoft.Win32.RegistryKey extension = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\.io"))
			extension.SetValue("", "Studio.io");
		using (Microsoft.Win32.RegistryKey command = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes\Studio.io\shell\open\command"))
			command.SetValue("", "\"" + Path.Combine(AppFolderPath, ExecutableName) + "\" \"%1\"");
	}

	/// <summary>
	/// Deletes the files an earlier update moved aside (name.old).
	/// </summary>
	public static void removeOldTmp()
	{
		if (!Directory.Exists(AppFolderPath))
			return;
		foreach (string path in Directory.GetFiles(AppFolderPath, "*.old", SearchOption.AllDirectories))
		{
			try
			{
				File.Delete(path);
			}
			catch (IOException)
			{
			}
		}
	}
}
