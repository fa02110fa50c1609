using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The online jobs against the services stand-in (stubs/OnlineServices, its own data.json) and
// the relay (stubs/GameServer): the upload's answer, prices reaching the views, the mosaic's catalogue,
// leaving Build Together, and the launcher installing an update.
public class OnlineJobsTests : IDisposable
{
	readonly StandIn services = new StandIn("OnlineServices");
	/// <summary>
	/// Kept because ServiceURL is static, so Dispose can put it back for code outside these tests.
	/// </summary>
	readonly string serviceURL = PriviNexAPIClient.ServiceURL;

	public OnlineJobsTests()
	{
		PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + services.Port;
		ForgetCatalogue();
	}

	public void Dispose()
	{
		PriviNexManager.Instance.logOut();
		ForgetCatalogue();
		PriviNexAPIClient.ServiceURL = serviceURL;
		services.Dispose();
	}

	static void ForgetCatalogue()
	{
		BLBrickMetaInfoManager.Instacne.terminate();
		typeof(BLBrickMetaInfoManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	static void WaitFor(Func<bool> done, int seconds = 30)
	{
		// Each round checks the condition, runs one frame and sleeps 100 ms, so the default 30 s
		// allows about 300 frames. The assertion evaluates done() once more, so a result that
		// lands at the deadline still passes, while a timeout fails the test.
		for (DateTime end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end; )
		{
			PlayerLoopHost.RunFrame();
			Thread.Sleep(100);
		}
		Assert.True(done());
	}

	// The name is typed and sent with Return (a one-line field: its label's row holds one line).
	[Fact]
	public void UploadFromTheMenuShowsTheUploadedMessage()
	{
		Assert.True(PriviNexManager.Instance.logIn("tester", "tester-pass"));
		BelleMexWrapper.Instance.newEmptyModel();
		GameObject root = new GameObject("UI Root", typeof(UIRoot), typeof(UIPanel));
		GameObject menu = new GameObject("Menu", typeof(MenuHandler));
		try
		{
			menu.GetComponent<MenuHandler>().handleMenuSelection("Upload to My Studio");
			PlayerLoopHost.RunFrame();
			UICamera.Click(UploadToMyModelsDialog.current.transform.Find("NameInputField").gameObject);
			UIInput.selection.Insert("My house");
			UICamera.Key(KeyCode.Return);

			Assert.Equal("\"My house\" was successfully uploaded to My Studio.", UploadToMyModelsMessage.current.transform.Find("Panel/Msg").GetComponent<UILabel>().text);
		}
		finally
		{
			// The message, menu and root are destroyed even on failure, so a later test does not
			// find this one's dialog as current.
			if (UploadToMyModelsMessage.current != null)
				UnityEngine.Object.DestroyImmediate(UploadToMyModelsMessage.current.gameObject);
			UnityEngine.Object.DestroyImmediate(menu);
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	// As Model Info and the brick info wait for it: the part's model tells them once the price is in.
	[Fact]
	public void ArrivingPriceIsToldThroughThePartsModel()
	{
		LDrawModel model = ModelLibrary.Instance.getModelForFileName("3001.dat");
		bool told = false;
		EventDelegate.Callback listener = delegate { told = true; };
		// The listener is attached before the price is requested, so the notice cannot be missed.
		// It is removed in the finally block because the model comes from the shared library and
		// outlives the test.
		EventDelegate.Add(model.onPriceInfoModified, listener);
		try
		{
			WaitFor(() => BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3001.dat", 11) != null);
			Assert.True(told);
		}
		finally
		{
			EventDelegate.Remove(model.onPriceInfoModified, listener);
		}
	}

	[Fact]
	public void MosaicPartsAreReadyFromTheStandInsCatalogue()
	{
		MosaicCreator.Init();
		WaitFor(() => MosaicCreator.IsBrickInfoReady);
	}

	// Through the relay: the leaving builder's message reaches the host, which drops him.
	[Fact]
	public void BuilderLeavingThroughTheRelayIsDroppedByTheHost()
	{
		using (StandIn relay = new StandIn("GameServer"))
		{
			// Raised for this test only and set back to 2, the .NET default, in the finally block.
			System.Net.ServicePointManager.DefaultConnectionLimit = 4;
			CollaborationManager.GameServerPort = relay.Port;
			BelleMexWrapper.Instance.newEmptyModel();
			CollaborationManager host = new GameObject("host").AddComponent<CollaborationManager>();
			CollaborationManager builder = new GameObject("builder").AddComponent<CollaborationManager>();
			host.myId = "host";
			builder.myId = "builder";
			try
			{
				CollaborationManager.current = host;
				host.host(StandIn.FreePort(), "pw");
				builder.join(PriviNexManager.Instance.UserId, "pw");
				// Waits until both sides see the session before closing, so the leave is tested on
				// an established connection.
				WaitFor(() => builder.isConnected && host.idToBuilderNameDic.ContainsKey("builder"));

				builder.Close();
				WaitFor(() => !host.idToBuilderNameDic.ContainsKey("builder"));
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(builder.gameObject);
				UnityEngine.Object.DestroyImmediate(host.gameObject);
				System.Net.ServicePointManager.DefaultConnectionLimit = 2;
			}
		}
	}

	// The launcher the program starts for an update (data/Launcher.exe, installed by the start's
	// build) downloads the newer patch from the update server and installs it.
	[Fact]
	public void LauncherInstallsTheServersNewerPatch()
	{
		string dir = Path.Combine(Path.GetTempPath(), "studio-update-" + Guid.NewGuid().ToString("N"));
		string appDir = Path.Combine(dir, "app"), updates = Path.Combine(dir, "updates");
		Directory.CreateDirectory(appDir);
		Directory.CreateDirectory(updates);
		string data = Path.Combine(Path.GetDirectoryName(StandIn.Folder("OnlineServices")), "..", "data");
		foreach (string f in Directory.GetFiles(data))
			File.Copy(f, Path.Combine(appDir, Path.GetFileName(f)));
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			zip.AddEntry("patchnote.txt", "2.1.4_1");
			zip.Save(Path.Combine(updates, "2.1.4_1.zip"));
		}
		string json = File.ReadAllText(Path.Combine(StandIn.Folder("OnlineServices"), "data.json"));
		// The patch is declared by replacing the empty patches list. If data.json does not contain
		// exactly this text, nothing is replaced, no patch is offered and the wait below fails.
		File.WriteAllText(Path.Combine(dir, "data.json"), json.Replace("\"patches\": []", "\"patches\": [{\"version\": \"2.1.4_1\", \"mandatory\": true}]"));

		using (StandIn updateServer = new StandIn("OnlineServices", Path.Combine(dir, "data.json")))
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(appDir, "Launcher.exe") + "\" -forceupdate");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = appDir;
			info.EnvironmentVariables["STUDIO_APP_DIR"] = appDir;
			info.EnvironmentVariables["STUDIO_SERVICE_URL"] = "http://127.0.0.1:" + updateServer.Port;
			info.EnvironmentVariables["STUDIO_PLAYERPREFS"] = Path.Combine(dir, "PlayerPrefs.txt");
			info.EnvironmentVariables["STUDIO_PREFABS"] = Path.Combine(data, "..", "src", "Resources", "Prefabs.txt");
			// Lets Mono resolve paths without regard to case or slash direction.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process launcher = Process.Start(info))
			{
				// Starts draining the redirected output, so the launcher cannot block on a full
				// pipe.
				launcher.BeginOutputReadLine();
				try
				{
					WaitFor(() => File.ReadAllText(Path.Combine(appDir, "version.txt")).StartsWith("2.1.4_1"), 60);
					Assert.Equal("2.1.4_1", File.ReadAllText(Path.Combine(appDir, "patchnote.txt")));
				}
				finally
				{
					// The launcher is stopped and waited on before the folder is deleted, since it
					// runs out of that folder.
					launcher.Kill();
					launcher.WaitForExit();
					Directory.Delete(dir, true);
				}
			}
		}
	}
}
