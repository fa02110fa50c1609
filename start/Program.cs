// The start: does the part Unity does for the program. It creates the scene's objects with the
// UnityEngine stand-in (the scene below: a path of named objects and the components each holds),
// wakes them, and runs the player loop until the program quits. The command line is left as it is:
// GameWorld reads the files to open from Environment.GetCommandLineArgs (StudioLauncherLib).
// Ctrl+C, or the line "quit" on the standard input, asks the program to quit, as closing the window
// does in a player.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

static class Program
{
	// The scene: one row an object, "Parent/Child" paths, then its components by
	// class name (looked up in the program, NGUI and UnityEngine). Component and GameObject fields a
	// component leaves null get blank children (the stand-in's AddComponent); children that code
	// finds by name are listed here.
	static readonly string[,] Scene =
	{
		{ "Main Camera", "Camera" },
		{ "BasePlatePlane", "MeshFilter MeshRenderer" },
		{ "GameWorld", "GameWorld CollaborationManager KeyboardShortCutManager MouseCursorManager MeshGenerator" },
		{ "RenderTextureWorld", "RenderTextureWorld" },
		{ "RenderTextureWorld/RenderTextureCamera", "Camera" },
		{ "UI Root", "UIRoot UIPanel" },
		{ "UI Root/Camera_UI", "Camera UICamera" },
		{ "UI Root/Viewports", "UIWidget ViewportsPanel" },
		{ "UI Root/Menu", "UIWidget MenubarForWindow MenuHandler" },
		{ "UI Root/Tabbar", "UIWidget Tabbar" },
		{ "UI Root/Tabbar/Navigation", "UIWidget" },
		{ "UI Root/Tabbar/Navigation/PrevTab", "UIWidget BoxCollider SBButtonColor TabBar_PrevTab" },
		{ "UI Root/Tabbar/Navigation/NextTab", "UIWidget BoxCollider SBButtonColor TabBar_NextTab" },
		{ "UI Root/Tabbar/ScrollView", "UIPanel UIScrollView" },
		{ "UI Root/Tabbar/ScrollView/flowlayout", "UIWidget UIFlow" },
		{ "UI Root/Toolbar", "UIWidget ToolBar_SnapTool ToolBar_Hinge ToolBar_Clone ToolBar_Hide ToolBar_Render" },
		{ "UI Root/Toolbar/SearchBox", "UIWidget SearchBox" },
		{ "UI Root/Toolbar/LogIntoPriviNex", "UIWidget Toolbar_LogIntoPriviNex" },
		{ "UI Root/PanelForOverlay", "UIPanel PanelForOverlay" },
		{ "UI Root/PanelForOverlayDepth1", "UIPanel" },
	};

	static int Main(string[] args)
	{
		// Every named object first, then the components (so that the blank children AddComponent gives
		// to fields left null come after the named ones, which transform.Find then finds).
		List<GameObject> roots = new List<GameObject>();
		Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
		for (int i = 0; i < Scene.GetLength(0); i++)
			Make(Scene[i, 0], made, roots);
		for (int i = 0; i < Scene.GetLength(0); i++)
			foreach (string name in Scene[i, 1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Type type = FindType(name);
				if (type == null)
					Debug.LogError("Start: no component class " + name + " for " + Scene[i, 0]);
				else
					made[Scene[i, 0]].AddComponent(type);
			}
		foreach (GameObject root in roots)
			root.SetActive(true);

		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
			e.Cancel = true;
			Application.Quit();
		};
		// Without a terminal (Ctrl+C reaches Mono only through one), the line "quit" on the standard
		// input does the same.
		System.Threading.Thread input = new System.Threading.Thread(delegate() {
			string line;
			while ((line = Console.In.ReadLine()) != null)
				if (line.Trim() == "quit") Application.Quit();
		});
		input.IsBackground = true;
		input.Start();

		// As in a player, a behaviour's OnApplicationQuit may call Application.CancelQuit and quit
		// later itself (GameWorld closes the open files first).
		for (;;)
		{
			while (!PlayerLoopHost.QuitRequested)
			{
				DateTime start = DateTime.UtcNow;
				PlayerLoopHost.RunFrame();
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = 1.0 / fps - (DateTime.UtcNow - start).TotalSeconds;
				if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				MethodInfo m = mb.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null || m.GetParameters().Length != 0) continue;
				try { m.Invoke(mb, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			if (PlayerLoopHost.QuitRequested) break;
		}
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
		PlayerLoopHost.Quit();
		// A player's process ends with it, with the program's loader threads.
		Environment.Exit(0);
		return 0;
	}

	// The object at path, made (with blank objects on the way that have no row of their own) when not
	// yet there. Roots start inactive: they are woken together once every object has its components.
	static GameObject Make(string path, Dictionary<string, GameObject> made, List<GameObject> roots)
	{
		GameObject go;
		if (made.TryGetValue(path, out go)) return go;
		int slash = path.LastIndexOf('/');
		go = new GameObject(path.Substring(slash + 1));
		if (slash < 0)
		{
			go.SetActive(false);
			roots.Add(go);
		}
		else
			go.transform.SetParent(Make(path.Substring(0, slash), made, roots).transform, false);
		made[path] = go;
		return go;
	}

	static Type FindType(string name)
	{
		foreach (string assembly in new[] { "Studio", "NGUI", "UnityEngine" })
		{
			Type t = Type.GetType(name + ", " + assembly) ?? Type.GetType("UnityEngine." + name + ", " + assembly);
			if (t != null) return t;
		}
		return null;
	}
}
