// Stand-in for the Unity engine: UnityEngine.SceneManagement (scene loading).
//
// A player's scenes are files; here a start program gives each scene as code that makes its objects:
//   SceneManager.RegisterScene(string name, Action build)   the scene's build index is the order of
//                                                           registration (as in the build settings)
//   SceneManager.LoadScene(name or index)                   asks for the scene, as in the engine
//   PlayerLoopHost.LoadRequestedScene()                     loads the scene asked for, if any (RunFrame
//                                                           does it at its end); a start calls it once
//                                                           after LoadScene to open its first scene
// Loading a scene destroys every scene object (OnDestroy runs) except the roots of those given to
// Object.DontDestroyOnLoad, makes the scene the active one (GetActiveScene), resets
// Time.timeSinceLevelLoad and calls its build: objects made active get Awake and OnEnable at once and
// Start on the next frame. Application.LoadLevel does the same. A name that was not registered is
// refused with an error, as the engine refuses a scene that is not in the build.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded => true;
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
		static readonly HashSet<GameObject> s_Kept = new HashSet<GameObject>();
		static int s_Active = -1;
		static int s_Requested = -1;

		public static void RegisterScene(string name, Action build)
		{
			s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		public static Scene GetActiveScene() => s_Active < 0 ? new Scene { name = "", buildIndex = -1 } : new Scene { name = s_Scenes[s_Active].Key, buildIndex = s_Active };

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Scenes.Count)
				Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
			else
				s_Requested = sceneBuildIndex;
		}

		public static void LoadScene(string sceneName)
		{
			int index = s_Scenes.FindIndex(s => s.Key == sceneName);
			if (index < 0)
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
			else
				s_Requested = index;
		}

		// Object.DontDestroyOnLoad: the object's root stays through scene loads.
		internal static void Keep(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) s_Kept.Add(go.transform.root.gameObject);
		}

		internal static void LoadRequested()
		{
			if (s_Requested < 0) return;
			int index = s_Requested;
			s_Requested = -1;
			s_Kept.RemoveWhere(go => go.m_Destroyed);
			foreach (GameObject go in GameObject.SceneObjects())
				if (go.transform.parent == null && !s_Kept.Contains(go)) go.DestroyNow();
			s_Active = index;
			Time.timeSinceLevelLoad = 0f;
			s_Scenes[index].Value();
		}
	}
}
