using Xunit;

// The program keeps its state in singletons (Preferences, BelleMex, the managers), as in the
// engine: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestWindows
{
	// Closes the windows other tests left open (or opened late, from their loader threads), which
	// filter the clicks by their tags, before a test that clicks.
	public static void CloseAll()
	{
		foreach (UnityEngine.GameObject go in UnityEngine.Object.FindObjectsOfType<UnityEngine.GameObject>())
			if (go != null && go.tag != "Untagged") UnityEngine.Object.DestroyImmediate(go);
		UICamera.filterEventNotifyByTag.Clear();
	}
}

// The builder's scene as the start builds it (the rows of start/Program.cs, with the prefabs of
// src/Resources/Prefabs.txt), loaded under the given name in the calling application domain.
static class BuilderScene
{
	public static void Load(string name)
	{
		string dir = System.AppDomain.CurrentDomain.BaseDirectory;
		while (!System.IO.File.Exists(System.IO.Path.Combine(dir, "Studio.sln"))) dir = System.IO.Path.GetDirectoryName(dir);
		System.Type program = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(dir, "start", "bin", "Debug", "net48", "Start.exe")).GetType("Program");
		System.Reflection.MethodInfo build = program.GetMethod("Build", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
		object rows = program.GetField("Scene", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		UnityEngine.SceneManagement.SceneManager.RegisterScene(name, delegate() { build.Invoke(null, new[] { rows }); });
		UnityEngine.SceneManagement.SceneManager.LoadScene(name);
		UnityEngine.PlayerLoopHost.LoadRequestedScene();
	}
}

// The builder's scene with an empty model, in an application domain of its own so that the program's
// singletons and the handlers its objects leave there reach no other test: a test class's fixture.
public class EmptyModelScene : System.IDisposable
{
	public static System.AppDomain Domain;

	public EmptyModelScene()
	{
		Domain = System.AppDomain.CreateDomain("EmptyModelScene", null, System.AppDomain.CurrentDomain.SetupInformation);
		Domain.DoCallBack(Build);
	}

	static void Build()
	{
		BuilderScene.Load("EmptyModelScene");
		Frames(30);
		BelleMexWrapper.Instance.newEmptyModel();
		for (int i = 0; i < 3000 && UICamera.filterEventNotifyByTag.Count > 0; i++) { System.Threading.Thread.Sleep(10); Frames(1); }
		Frames(10);
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) UnityEngine.PlayerLoopHost.RunFrame(0.02f);
	}

	public void Dispose()
	{
		try { System.AppDomain.Unload(Domain); }
		catch (System.CannotUnloadAppDomainException) { }
	}
}
