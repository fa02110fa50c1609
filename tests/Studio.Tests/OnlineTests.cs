/*
 * Runs the OnlineServices program through StandIn as a local HTTP service and points
 * PriviNexAPIClient.ServiceURL and NetworkRepository.UpdateURL at it, so each test drives the
 * client code against that process. xUnit builds a new OnlineTests for each test, so every test
 * gets its own process on its own port. Dispose logs out of PriviNexManager before killing the
 * process, so a sign-in from one test does not carry into the next. The tests cover set import
 * into a palette, subset lookups, wanted-list XML round trips and sign-in, Return-key submission
 * in the sign-in and list-name fields, the update rules parsed from version JSON, and the
 * launcher's answer to a mandatory patch. Tests that change shared preferences or create scene
 * objects restore or destroy them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LitJson;
using UnityEngine;
using Xunit;

// A services stand-in (stubs/<name>/bin/Debug/net48/<name>.exe) run under Mono on a free port of this machine,
// or on the fixed port the program names (the render servers), in the working folder given.
sealed class StandIn : IDisposable
{
	/// <summary>
	/// The port passed to the program as its first argument and polled by the constructor; tests
	/// build their URLs from it.
	/// </summary>
	public readonly int Port;
	readonly Process process;

	/// <summary>
	/// Walks up from the test assembly's folder one parent at a time until it finds a folder
	/// holding "stubs", then returns stubs/&lt;name&gt; under it. TrimEnd('/') drops the trailing
	/// separator BaseDirectory carries, so GetDirectoryName returns the parent rather than the same
	/// folder.
	/// </summary>
	public static string Folder(string name)
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs")))
			dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		return Path.Combine(dir, "stubs", name);
	}

	/// <summary>
	/// Takes a port from FreePort and an empty working directory, which ProcessStartInfo treats as
	/// the current directory of this process.
	/// </summary>
	public StandIn(string name, params string[] args) : this(name, FreePort(), "", args) { }

	public StandIn(string name, int port, string workingDirectory, params string[] args)
	{
		Port = port;
		string exe = Path.Combine(Folder(name), "bin", "Debug", "net48", name + ".exe");
		// The command line is the quoted exe path, then the port, then the extra arguments joined
		// by spaces. The extra arguments are not quoted, so one containing a space would reach the
		// program as several.
		process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workingDirectory });
		// Polls up to 100 times, 100 ms apart (about ten seconds), until a TCP connect to the port
		// succeeds. The connection is closed at once and the constructor returns, so the caller
		// only gets a StandIn whose port already accepts connections.
		for (int i = 0; i < 100; i++)
		{
			try { using (new TcpClient("127.0.0.1", Port)) return; }
			catch (SocketException) { System.Threading.Thread.Sleep(100); }
		}
		throw new TimeoutException(name + " did not start");
	}

	/// <summary>
	/// Binding to port 0 lets the system choose an unused loopback port. The listener is stopped
	/// before returning, so the program can bind that port itself.
	/// </summary>
	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>
	/// Kills the process and waits for it to exit, so it is gone before the next test starts
	/// another.
	/// </summary>
	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}

public class OnlineTests : IDisposable
{
	readonly StandIn services;

	public OnlineTests()
	{
		services = new StandIn("OnlineServices");
		// One chained assignment points both the API client and the update repository at this
		// test's process.
		PriviNexAPIClient.ServiceURL = NetworkRepository.UpdateURL = "http://127.0.0.1:" + services.Port;
	}

	public void Dispose()
	{
		// Logs out first, so a session held by the shared PriviNexManager instance does not leak
		// into later tests.
		PriviNexManager.Instance.logOut();
		services.Dispose();
	}

	// Import a set "into my folder" (the branch that needs no 3D scene), with its extra parts,
	// as the menu calls it: the new palette holds the set's parts in their colours.
	[Fact]
	public void GameWorldImportsASetsPartsAndColours()
	{
		BelleMexWrapper.Instance.newEmptyModel();
		GameWorld world = new GameObject("GameWorld").AddComponent<GameWorld>();
		// Disabled so its own Update does not run; the frames below are driven only by
		// PlayerLoopHost.RunFrame.
		world.enabled = false;
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		root.AddComponent<UIPanel>();
		GameObject overlay = new GameObject("PanelForOverlay");
		BelleMexConfig config = Preferences.Instance.BelleMexConfig;
		// Both settings are saved so the finally block can put them back. The test then sends the
		// import to the folder rather than the scene, with extra parts included.
		bool toScene = config.IsImportLegoSetToScene, extra = config.IsImportExtraParts;
		config.IsImportLegoSetToScene = false;
		config.IsImportExtraParts = true;
		try
		{
			world.importLegoSet();
			// One frame lets the import window open before its fields are filled through
			// SetImportWindow.Current.
			PlayerLoopHost.RunFrame();
			// Set number 1000 and sequence 1 name the set "1000-1", the name the palette's title
			// is checked against below.
			SetImportWindow.Current.transform.Find("Contents/SetNumber").GetComponent<UIInput>().value = "1000";
			SetImportWindow.Current.transform.Find("Contents/SetSeq").GetComponent<UIInput>().value = "1";
			SetImportWindow.Current.onClickImport();
			// Five frames give the import time to fetch the set and build the palette.
			for (int i = 0; i < 5; i++)
				PlayerLoopHost.RunFrame();

			Bucket palette = BucketLibrary.Instance.CurrentPalette;
			Assert.Equal("1000-1 Small Test Set", palette.BucketName);
			// Each item is formatted as file, colour code and quantity. The expected list is the
			// 3001 brick in colour 4 twice, then the 3023 plate in colour 15 five times, in that
			// order.
			Assert.Equal(new[] { "3001.dat 4 x2", "3023.dat 15 x5" }, palette.AllBucketItemList.ConvertAll(item => item.ModelFileName + " " + item.ColorCode + " x" + item.qty));
			// Removes the palette so the shared BucketLibrary does not keep it for later tests.
			BucketLibrary.Instance.removePalette(palette);
		}
		finally
		{
			config.IsImportLegoSetToScene = toScene;
			config.IsImportExtraParts = extra;
			UnityEngine.Object.DestroyImmediate(world.gameObject);
			UnityEngine.Object.DestroyImmediate(root);
			UnityEngine.Object.DestroyImmediate(overlay);
			// Result windows are found by type and destroyed, because the test holds no reference
			// to them.
			foreach (ImportLegoSetResultWindow result in UnityEngine.Object.FindObjectsOfType<ImportLegoSetResultWindow>())
				UnityEngine.Object.DestroyImmediate(result.gameObject);
			// Clears the static so no later test sees the destroyed world.
			GameWorld.Current = null;
		}
	}

	// GameWorld warns on an unknown set (empty answer) and on a service it cannot reach (null).
	[Fact]
	public void UnknownSetIsEmptyAndUnreachableServiceIsNull()
	{
		// A set the service does not know gives an empty collection rather than null.
		Assert.Empty(PriviNexAPIForStudio.Instance.requestSubsets(BLItemType.SET, "9999-1"));
		// A fresh FreePort port with nothing listening on it makes the service unreachable. The
		// next test's constructor sets the URL again.
		PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + StandIn.FreePort();
		Assert.Null(PriviNexAPIForStudio.Instance.requestSubsets(BLItemType.SET, "1000-1"));
	}

	[Fact]
	public void WantedListWrittenAndParsedKeepsItsItems()
	{
		LDrawPart brick = new LDrawPart("3001.dat");
		brick.ColorCode = 4;
		LDrawPart plate = new LDrawPart("3023.dat");
		plate.ColorCode = 15;
		// Builds the wanted-list XML from a brick in colour 4 with quantity 2 and a plate in
		// colour 15 with quantity 5.
		string xml = PriviNexManager.GetWantedListString(new Dictionary<LDrawPart, int> { { brick, 2 }, { plate, 5 } });

		List<string> items = new List<string>();
		foreach (KeyValuePair<LDrawPart, int> item in PriviNexManager.ParseWantedListXMLString(xml))
			items.Add(item.Key.PartName + " " + item.Key.ColorCode + " x" + item.Value);
		Assert.Equal(new[] { "3001.dat 4 x2", "3023.dat 15 x5" }, items);
		// A document with no items and text that is not XML both give null rather than an empty
		// result.
		Assert.Null(PriviNexManager.ParseWantedListXMLString("<BSX/>"));
		Assert.Null(PriviNexManager.ParseWantedListXMLString("not xml"));
	}

	[Fact]
	public void SignInRefusesWrongPasswordAndWantedListsNeedIt()
	{
		PriviNexManager manager = PriviNexManager.Instance;
		Dictionary<LDrawPart, int> list = new Dictionary<LDrawPart, int> { { new LDrawPart("3001.dat"), 1 } };

		// A wrong password leaves the manager signed out, and adding a wanted list fails while
		// signed out.
		Assert.False(manager.logIn("tester", "wrong"));
		Assert.False(manager.IsLoggedIn);
		Assert.False(manager.AddToWantedList("list", list));

		Assert.True(manager.logIn("tester", "tester-pass"));
		// The display name comes from the service's answer for this account, not from the login
		// name.
		Assert.Equal("Test Builder", manager.UserName);
		Assert.True(manager.AddToWantedList("list", list));

		manager.logOut();
		Assert.False(manager.IsLoggedIn);
		Assert.False(manager.AddToWantedList("list", list));
	}

	// Return in the start's sign-in panel (its rows of start/Program.cs) and in the wanted list's name
	// window submits the field, with no new line in it.
	[Fact]
	public void ReturnSubmitsTheSignInPasswordAndTheWantedListName()
	{
		// Closes windows left open by other tests so they do not hold the input.
		TestWindows.CloseAll();
		// Builds only the UI Root, its overlay and the LogIntoPriviNex toolbar rows of the Scene
		// layout; the filter keeps each path it returns true for.
		StartScene.Build("Scene", path => path == "UI Root" || path == "UI Root/PanelForOverlay" || path.StartsWith("UI Root/Toolbar/LogIntoPriviNex"));
		Toolbar_LogIntoPriviNex panel = Toolbar_LogIntoPriviNex.Current;
		GameObject menu = new GameObject("Menu", typeof(MenuHandler));
		try
		{
			PlayerLoopHost.RunFrame();
			// Tries a wrong password, then the right one. After each Return the field still holds
			// exactly the typed text, with no new line, and the error label shows only after the
			// wrong password.
			foreach (string password in new[] { "wrong", "tester-pass" })
			{
				// Insert types into whichever UIInput the preceding click selected.
				UICamera.Click(panel.LogInToPriviNex.gameObject);
				UIInput.selection.Insert("tester");
				UICamera.Click(panel.passwordInput.gameObject);
				UIInput.selection.Insert(password);
				UICamera.Key(KeyCode.Return);
				Assert.Equal(password, panel.passwordInput.value);
				Assert.Equal(password == "wrong", panel.errorLabel.gameObject.activeSelf);
			}
			Assert.True(PriviNexManager.Instance.IsLoggedIn);

			BelleMexWrapper.Instance.newEmptyModel();
			menu.GetComponent<MenuHandler>().handleMenuSelection("Add to Wanted List");
			// The name window opened by the menu call holds the selection, so Insert types the
			// list name into it.
			UIInput.selection.Insert("My List");
			UICamera.Key(KeyCode.Return);
			// The confirmation text carries the submitted name unchanged, which shows Return added
			// no new line to it.
			Assert.Equal("The wanted list \"My List\" was added.", GameObject.Find("OkayWindow(Clone)").transform.Find("Panel/Msg").GetComponent<UILabel>().text);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(menu);
			// Destroying the root removes the whole panel hierarchy that StartScene.Build created.
			UnityEngine.Object.DestroyImmediate(panel.transform.root.gameObject);
			// Confirmation and name windows still open are found by type and destroyed.
			foreach (MonoBehaviour window in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
				if (window is OkayWindow || window is TextInputWindow) UnityEngine.Object.DestroyImmediate(window.gameObject);
		}
	}

	/// <summary>
	/// Wraps SetVersion so a version string can be turned into a Version_Date inside an expression.
	/// </summary>
	static Version_Date Version(string text)
	{
		Version_Date version = new Version_Date();
		version.SetVersion(text);
		return version;
	}

	// The launcher's rules: only a newer mandatory patch forces the update, a newer plain one is
	// offered, and an installation older than the minimum needs the full package.
	[Fact]
	public void UpdateRulesOfTheServersVersionInfo()
	{
		// The patches are listed out of order. As text, 2.1.10_1 would sort before 2.1.4_1, so the
		// expected order below holds only if versions are compared by number.
		VersionInfoForServer info = VersionInfoForServer.parse("{\"allInOne\": \"2.1.0\", \"minimumVersion\": \"2.1.0_0\", \"patches\": [" +
			"{\"version\": \"2.1.10_1\", \"mandatory\": false}, {\"version\": \"2.1.3_2\", \"mandatory\": true}, {\"version\": \"2.1.4_1\", \"mandatory\": false}]}");

		// From 2.1.3_2 only the two newer patches are listed, oldest first; 2.1.3_2 itself is not
		// newer.
		Assert.Equal(new[] { "2.1.4_1", "2.1.10_1" }, info.getNewVersionDates(Version("2.1.3_2")).ConvertAll(v => v.ToString()));
		// At 2.1.3_2 the mandatory patch is already installed, so nothing forces an update. At
		// 2.1.3_1 that patch is newer, so one does.
		Assert.False(info.isHaveMandatory(Version("2.1.3_2")));
		Assert.True(info.isHaveMandatory(Version("2.1.3_1")));
		// 2.1.0 passes against the minimum 2.1.0_0, while 2.0.9_9 falls below it.
		Assert.True(info.isMyVersionIsValid(Version("2.1.0")));
		Assert.False(info.isMyVersionIsValid(Version("2.0.9_9")));
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent);
		return go;
	}

	// The launcher against an update server whose newer patch is mandatory: the update is
	// required and "Cancel" quits instead of starting the program.
	[Fact]
	public void LauncherForcesMandatoryUpdate()
	{
		// Copies the service's data.json into a temporary file, replacing its update entry with a
		// mandatory patch 2.1.4_1 newer than allInOne 2.1.3_2. That file is passed to a second
		// OnlineServices process.
		string dataFile = Path.GetTempFileName();
		JsonData data = JsonMapper.ToObject(File.ReadAllText(Path.Combine(StandIn.Folder("OnlineServices"), "data.json")));
		data["update"] = JsonMapper.ToObject("{\"allInOne\": \"2.1.3_2\", \"minimumVersion\": \"2.1.0_0\", \"patches\": [{\"version\": \"2.1.4_1\", \"mandatory\": true}]}");
		File.WriteAllText(dataFile, data.ToJson());
		using (StandIn updates = new StandIn("OnlineServices", dataFile))
		{
			// Only the update URL moves to the second process; the API client still points at this
			// test's main one.
			NetworkRepository.UpdateURL = "http://127.0.0.1:" + updates.Port;
			GameObject page = new GameObject("Launcher_Page1");
			// The Contents children, the two buttons with their Label and the two message labels,
			// are created before Launcher_Page1 is added.
			Transform contents = Child(page.transform, "Contents").transform;
			foreach (string button in new[] { "Not Now", "Update Now" })
				Child(Child(contents, button).AddComponent<UIButton>().transform, "Label").AddComponent<UILabel>();
			UILabel message = Child(contents, "msgText1").AddComponent<UILabel>();
			Child(contents, "msgText2").AddComponent<UILabel>();
			page.AddComponent<Launcher_Page1>();
			// One frame lets the page ask the update server and fill in its message.
			PlayerLoopHost.RunFrame();

			Assert.Contains("2.1.4_1 has been released and is required to run.", message.text);
			try
			{
				// Runs the Not Now button's click delegates directly. Because the update is
				// mandatory, this requests a quit instead of starting the program.
				EventDelegate.Execute(contents.Find("Not Now").GetComponent<UIButton>().onClick);
				Assert.True(PlayerLoopHost.QuitRequested);
			}
			finally
			{
				// Cancels the requested quit so the test run goes on, then removes the page and
				// the temporary data file.
				Application.CancelQuit();
				UnityEngine.Object.DestroyImmediate(page);
				File.Delete(dataFile);
			}
		}
	}
}
