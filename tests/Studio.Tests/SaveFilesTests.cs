/*
 * Checks two save paths through private members reached by reflection. First, the tab's autosave
 * writes exactly the text LDrawFile.write(false) gives. Second, the welcome screen's info line for
 * a saved archive counts its parts. Lines is a two-step model with one 3001 brick and one 3023
 * plate, the two parts counted.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SaveFilesTests
{
	static readonly string[] Lines =
	{
		"0 FILE main.ldr", "0 Main", "0 Name: main.ldr", "0 Author: tester",
		"1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat", "0 STEP",
		"1 1 0 -32 0 1 0 0 0 1 0 0 0 1 3023.dat", "0 STEP",
	};

	[Fact]
	public void AutoSaveWritesTheWholeModel()
	{
		LDrawFile file = new LDrawFile();
		file.initWithLines(Lines);
		Tabbar_TabItem tab = new GameObject("tab").AddComponent<Tabbar_TabItem>();
		// Puts the model into the private loadedFile field, which the autosave work writes out.
		typeof(Tabbar_TabItem).GetField("loadedFile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tab, file);

		// As Update does before it starts the saving thread.
		Directory.CreateDirectory(StudioPathInfoManager.AutoSaveModelDirectory);
		// Runs the autosave work synchronously on this thread instead of through Update.
		typeof(Tabbar_TabItem).GetMethod("threadWorkForAutoSave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, null);

		// The written file's path is read back from lastlySavedFilePath.
		string saved = (string)typeof(Tabbar_TabItem).GetField("lastlySavedFilePath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tab);
		Assert.Equal(file.write(false), File.ReadAllText(saved));
		File.Delete(saved);
	}

	[Fact]
	public void WelcomeScreenCountsThePartsOfASavedArchive()
	{
		LDrawFile file = new LDrawFile();
		file.initWithLines(Lines);
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, "saved.io");
		BelleMex.Instance.saveModelToLocalFileSystem(path, file);

		GameObject go = new GameObject("welcome");
		// Left inactive, so the component's start-up does not run before GetInfo is called.
		go.SetActive(false);
		WelcomeScreen welcome = go.AddComponent<WelcomeScreen>();
		string info = (string)typeof(WelcomeScreen).GetMethod("GetInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(welcome, new object[] { path });

		Assert.Equal("2 Parts", info);
	}
}
