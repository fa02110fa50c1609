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

// The start's scenes (the rows of start/Program.cs, with the prefabs of src/Resources/Prefabs.txt), as
// the start builds them, in the calling application domain.
static class StartScene
{
	const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;

	static System.Type Program()
	{
		string dir = System.AppDomain.CurrentDomain.BaseDirectory;
		while (!System.IO.File.Exists(System.IO.Path.Combine(dir, "Studio.sln"))) dir = System.IO.Path.GetDirectoryName(dir.TrimEnd(System.IO.Path.DirectorySeparatorChar));
		return System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(dir, "start", "bin", "Debug", "net48", "Start.exe")).GetType("Program");
	}

	// A scene's rows: "Scene" (the builder's) or "InstructionMakerScene".
	public static string[,] Rows(string table)
	{
		return (string[,])Program().GetField(table, Private).GetValue(null);
	}

	// Makes the objects of the rows and wakes them, as the start does for a scene.
	public static void Build(string[,] rows)
	{
		Program().GetMethod("Build", Private).Invoke(null, new object[] { rows });
	}

	// The rows of a scene ("Scene" or "InstructionMakerScene") whose paths pass keep, made and woken as
	// the start does: a part of the scene for a test.
	public static void Build(string table, System.Func<string, bool> keep)
	{
		string[,] rows = Rows(table);
		System.Collections.Generic.List<int> kept = new System.Collections.Generic.List<int>();
		for (int i = 0; i < rows.GetLength(0); i++)
			if (keep(rows[i, 0])) kept.Add(i);
		string[,] part = new string[kept.Count, 2];
		for (int i = 0; i < kept.Count; i++) { part[i, 0] = rows[kept[i], 0]; part[i, 1] = rows[kept[i], 1]; }
		Build(part);
	}

	// The builder's scene, loaded under the given name.
	public static void Load(string name)
	{
		string[,] rows = Rows("Scene");
		UnityEngine.SceneManagement.SceneManager.RegisterScene(name, delegate() { Build(rows); });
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
		StartScene.Load("EmptyModelScene");
		Frames(30);
		BelleMexWrapper.Instance.newEmptyModel();
		for (int i = 0; i < 3000 && UICamera.filterEventNotifyByTag.Count > 0; i++) { System.Threading.Thread.Sleep(10); Frames(1); }
		Frames(10);
	}

	// Runs a test in the scene's application domain.
	public static void In(System.CrossAppDomainDelegate test)
	{
		Domain.DoCallBack(test);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) UnityEngine.PlayerLoopHost.RunFrame(0.02f);
	}

	public void Dispose()
	{
		try { System.AppDomain.Unload(Domain); }
		catch (System.CannotUnloadAppDomainException) { }
	}
}
