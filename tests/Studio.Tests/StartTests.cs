using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static EmptyModelScene;

// Starts the program the way start/run.sh does (start/bin/Debug/net48/Start.exe under Mono, with a copy
// of data/ as its application folder), opens a model given on the command line, and quits it through
// its standard input.
public class StartTests : IClassFixture<EmptyModelScene>
{
	static string RepoRoot()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Studio.sln"))) return d.FullName;
		throw new DirectoryNotFoundException("Studio.sln");
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		foreach (string d in Directory.GetDirectories(from))
		{
			string name = Path.GetFileName(d);
			if (name == "PersistentData" || name == "TemporaryCache" || name == "Studio_Data") continue;
			Copy(d, Path.Combine(to, name));
		}
	}

	// Runs the program until its output shows `until`, then a little longer, then asks it to quit;
	// returns the exit code and the whole output.
	static int Run(string appDir, string args, string until, out string output)
	{
		string exe = Path.Combine(RepoRoot(), "start", "bin", "Debug", "net48", "Start.exe");
		Assert.True(File.Exists(exe), "build start/Start.csproj first: " + exe);
		ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
		info.UseShellExecute = false;
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		info.WorkingDirectory = appDir;
		info.EnvironmentVariables["STUDIO_APP_DIR"] = appDir;
		info.EnvironmentVariables["STUDIO_PLAYERPREFS"] = Path.Combine(appDir, "PersistentData", "PlayerPrefs.txt");
		info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(appDir, "PersistentData", "LocalAppData");
		info.EnvironmentVariables["ALLUSERSPROFILE"] = Path.Combine(appDir, "PersistentData", "AllUsers");
		info.EnvironmentVariables["HOME"] = Path.Combine(appDir, "PersistentData", "Home");
		info.EnvironmentVariables["MONO_IOMAP"] = "all";
		Directory.CreateDirectory(info.EnvironmentVariables["XDG_DATA_HOME"]);
		Directory.CreateDirectory(info.EnvironmentVariables["ALLUSERSPROFILE"]);
		Directory.CreateDirectory(info.EnvironmentVariables["HOME"]);

		StringBuilder sb = new StringBuilder();
		using (Process p = new Process { StartInfo = info })
		{
			p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
			p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			DateTime end = DateTime.UtcNow.AddSeconds(60);
			while (DateTime.UtcNow < end && !p.HasExited)
			{
				lock (sb) if (sb.ToString().Contains(until)) break;
				Thread.Sleep(100);
			}
			Thread.Sleep(2000);
			if (!p.HasExited)
			{
				p.StandardInput.WriteLine("quit");
				p.StandardInput.Flush();
			}
			if (!p.WaitForExit(30000))
			{
				p.Kill();
				lock (sb) output = sb.ToString();
				Assert.Fail("the program did not quit:\n" + output);
			}
			p.WaitForExit();
			lock (sb) output = sb.ToString();
			return p.ExitCode;
		}
	}

	[Fact]
	public void StartsOpensAModelFromTheCommandLineAndQuits()
	{
		string appDir = Path.Combine(Path.GetTempPath(), "studio-start-" + Guid.NewGuid().ToString("N"));
		Copy(Path.Combine(RepoRoot(), "data"), appDir);
		string model = Path.Combine(appDir, "two bricks.ldr");
		File.WriteAllText(model, "0 Two bricks\r\n0 Name: two bricks.ldr\r\n" +
			"1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\r\n1 14 0 -24 0 1 0 0 0 1 0 0 0 1 3023.dat\r\n");
		try
		{
			string output;
			int rc = Run(appDir, "\"" + model + "\"", model, out output);
			Assert.True(output.Contains("Ready to Build!"), output);
			Assert.True(output.Contains(model), output);
			Assert.True(output.Contains("Quit"), output);
			Assert.False(output.Contains("Exception"), output);
			Assert.Equal(0, rc);
			// The opened model is recorded among the recently opened ones, which the program saves
			// with its settings on quitting.
			string prefs = File.ReadAllText(Path.Combine(appDir, "PersistentData", "PlayerPrefs.txt"));
			Assert.Contains("two bricks.ldr", prefs);
		}
		finally
		{
			try { Directory.Delete(appDir, true); } catch (Exception) { }
		}
	}

	// After an exception on a loader thread (a .lxf that is no zip) the thread ends and the program goes
	// on, as Unity's player does (the start's .config: Mono's legacy unhandled-exception policy). Whether
	// Mono prints the exception depends on the machine; without the policy it ends the process.
	[Fact]
	public void AnExceptionOnALoaderThreadLeavesTheProgramRunning()
	{
		string appDir = Path.Combine(Path.GetTempPath(), "studio-start-" + Guid.NewGuid().ToString("N"));
		Copy(Path.Combine(RepoRoot(), "data"), appDir);
		string model = Path.Combine(appDir, "broken.lxf");
		File.WriteAllText(model, "not a zip");
		try
		{
			string output;
			int rc = Run(appDir, "\"" + model + "\"", model, out output);
			Assert.Contains("Quit", output);
			Assert.DoesNotContain("FATAL", output);
			Assert.Equal(0, rc);
		}
		finally
		{
			try { Directory.Delete(appDir, true); } catch (Exception) { }
		}
	}

	// The scene loading the start gives its two scenes to (the builder's and the instruction maker's):
	// LoadScene takes effect at the end of the frame, destroys the scene's objects but those kept with
	// DontDestroyOnLoad, and builds the new scene, whose behaviours wake at once and start next frame.
	[Fact]
	public void LoadSceneReplacesTheSceneAtTheEndOfTheFrame()
	{
		// Objects that other tests left stay, as if they were kept.
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (go.transform.parent == null) UnityEngine.Object.DontDestroyOnLoad(go);
		GameObject first = null, kept = null, second = null;
		SceneManager.RegisterScene("StartTests First", delegate() {
			first = new GameObject("First");
			kept = new GameObject("Kept");
			UnityEngine.Object.DontDestroyOnLoad(kept);
		});
		SceneManager.RegisterScene("StartTests Second", delegate() { second = new GameObject("Second", typeof(SceneProbe)); });
		SceneManager.LoadScene("StartTests First");
		PlayerLoopHost.LoadRequestedScene();
		Assert.Equal("StartTests First", SceneManager.GetActiveScene().name);

		SceneManager.LoadScene("StartTests Second");
		Assert.True(first != null && second == null);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.True(first == null);
		Assert.True(kept != null);
		Assert.Equal("StartTests Second", SceneManager.GetActiveScene().name);
		SceneProbe probe = second.GetComponent<SceneProbe>();
		Assert.True(probe.awoken && !probe.started);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.True(probe.started);
		UnityEngine.Object.DestroyImmediate(kept);
		UnityEngine.Object.DestroyImmediate(second);
	}

	// The window of an update offered at start (GameWorld.Awake) sits under UI Root; its Update Now and
	// Cancel are buttons with colliders and captions, and a click on each answers.
	[Fact]
	public void UpdateWindowsButtonsTakeClicksUnderUIRoot()
	{
		In(() => {
			string answered = "";
			foreach (bool update in new[] { true, false })
			{
				UpdateCancelWindow window = UpdateCancelWindow.Instantiate("Studio 2.1.4_1 has been released.", string.Empty);
				window.onSubmit += () => answered += "update ";
				window.onCancel += () => answered += "cancel";
				Assert.Equal("UI Root", window.transform.parent.parent.name);
				UIButton button = update ? window.updateButton : window.cancelButton;
				Assert.Equal(update ? "Update Now" : "Cancel", button.GetComponentInChildren<UILabel>().text);
				Assert.NotNull(button.GetComponent<BoxCollider>());
				UICamera.Click(button.gameObject);
				Frames(2);
				Assert.True(window == null);
			}
			Assert.Equal("update cancel", answered);
		});
	}

	public class SceneProbe : MonoBehaviour
	{
		public bool awoken, started;
		void Awake() { awoken = true; }
		void Start() { started = true; }
	}
}
