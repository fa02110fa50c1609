// Stand-in for the Unity engine: the player loop, coroutines, Invoke and deferred Destroy.
//
// A start program drives the engine through UnityEngine.PlayerLoopHost:
//   PlayerLoopHost.RunFrame()            one frame with real elapsed time (Time.deltaTime)
//   PlayerLoopHost.RunFrame(float dt)    one frame of dt seconds
//   PlayerLoopHost.RunUntilQuit()        frames until Application.Quit() is called (paced by
//                                        Application.targetFrameRate, 60 when unset), then Quit()
//   PlayerLoopHost.Quit()                OnApplicationQuit on every behaviour, then destroys the scene
//   PlayerLoopHost.QuitRequested         true once Application.Quit() was called
//   PlayerLoopHost.SetApplicationFocus(b) OnApplicationFocus(b) to every live behaviour (the first frame
//                                        sends true by itself)
//   PlayerLoopHost.ProcessDestroyed()    removes the objects Destroy marked (RunFrame does it at its end)
//   PlayerLoopHost.LoadRequestedScene()  loads the scene SceneManager.LoadScene asked for (RunFrame does it
//                                        at its end; SceneManagement.cs)
// A frame: pending Start calls (behaviours that are awake, active and enabled and have not started),
// Update, Invoke/InvokeRepeating timers, coroutines waiting on null / WaitForSeconds / a nested routine,
// LateUpdate, coroutines waiting on WaitForEndOfFrame, then the objects Destroy marked are removed and the
// scene LoadScene asked for is loaded. The physics step (its trigger messages, Rendering.cs) comes between
// the Start calls and Update.
// Objects are made the usual way (new GameObject, AddComponent, Instantiate): Awake and OnEnable run at
// once when the object is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Until;
		public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// This stub gives WaitForFixedUpdate no handling of its own. A coroutine that yields it falls
	/// to the default wait and resumes in the next frame's coroutine pass. Unity instead resumes it
	/// after its next fixed update step.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; } = true;
		public virtual float progress => isDone ? 1f : 0f;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// This stub's completed is a plain event. A handler added after Complete has already run
		/// is never called. Unity instead calls a handler at once when it is registered on an
		/// operation that has already completed.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete() { isDone = true; completed?.Invoke(this); }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal bool m_EndOfFrame;
		internal Coroutine m_Child;
		internal int m_YieldFrame;
	}

	public static class PlayerLoopHost
	{
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_Destroy = new List<KeyValuePair<Object, float>>();
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_LastFrame = -1;
		static bool s_InFrame;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		public static bool QuitRequested { get; internal set; }
		static bool s_FocusSent;
		internal static bool s_Focused = true;

		// OnApplicationFocus(focus) to every live behaviour (the first frame sends true after the Start calls).
		public static void SetApplicationFocus(bool focus)
		{
			s_Focused = focus;
			MonoBehaviour[] all;
			lock (s_Behaviours) all = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in all)
				if (Live(mb)) Messaging.Send(mb, "OnApplicationFocus", focus);
		}

		internal static float RealTime => (float)s_Clock.Elapsed.TotalSeconds;

		internal static void Register(MonoBehaviour mb)
		{
			lock (s_Behaviours) s_Behaviours.Add(mb);
		}

		public static void RunFrame()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			float dt = s_LastFrame < 0 ? 0.02f : (float)(now - s_LastFrame);
			s_LastFrame = now;
			RunFrame(Math.Min(dt, Time.maximumDeltaTime));
		}

		public static void RunFrame(float deltaTime)
		{
			if (s_InFrame) return;
			s_InFrame = true;
			try
			{
				Time.unscaledDeltaTime = deltaTime;
				Time.deltaTime = deltaTime * Time.timeScale;
				Time.time += Time.deltaTime;
				Time.unscaledTime += deltaTime;
				Time.timeSinceLevelLoad += Time.deltaTime;

				MonoBehaviour[] all;
				lock (s_Behaviours)
				{
					s_Behaviours.RemoveAll(b => b.m_Destroyed);
					all = s_Behaviours.ToArray();
				}
				foreach (MonoBehaviour mb in all)
					if (!mb.m_Started && Live(mb) && mb.m_Awoken)
					{
						mb.m_Started = true;
						mb.CallMessage("Start");
					}
				if (!s_FocusSent) { s_FocusSent = true; SetApplicationFocus(true); }
				Physics.Step();
				foreach (MonoBehaviour mb in all)
					if (mb.m_Started && Live(mb)) mb.CallMessage("Update");
				RunInvokes();
				ResumeCoroutines(false);
				foreach (MonoBehaviour mb in all)
					if (mb.m_Started && Live(mb)) mb.CallMessage("LateUpdate");
				ResumeCoroutines(true);
				Input.EndFrame();
				ProcessDestroyed();
				LoadRequestedScene();
				Time.frameCount++;
			}
			finally { s_InFrame = false; }
		}

		static bool Live(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject != null && !mb.m_GameObject.m_Destroyed && mb.m_GameObject.activeInHierarchy && !mb.m_GameObject.isAsset;

		public static void RunUntilQuit()
		{
			while (!QuitRequested)
			{
				double start = s_Clock.Elapsed.TotalSeconds;
				RunFrame();
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = 1.0 / fps - (s_Clock.Elapsed.TotalSeconds - start);
				if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			Quit();
		}

		public static void Quit()
		{
			QuitRequested = true;
			MonoBehaviour[] all;
			lock (s_Behaviours) all = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in all)
				if (!mb.m_Destroyed && mb.m_GameObject != null && !mb.m_GameObject.isAsset) mb.CallMessage("OnApplicationQuit");
			PlayerPrefs.Save();
			foreach (GameObject go in GameObject.SceneObjects())
				if (go.transform.parent == null) go.DestroyNow();
		}

		// Destroy --------------------------------------------------------------------------------------------

		internal static void QueueDestroy(Object obj, float delay)
		{
			obj.m_DestroyQueued = true;
			s_Destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		public static void ProcessDestroyed()
		{
			for (int i = 0; i < s_Destroy.Count; i++)
			{
				KeyValuePair<Object, float> e = s_Destroy[i];
				if (e.Value > Time.time) continue;
				s_Destroy.RemoveAt(i--);
				if (!e.Key.m_Destroyed) e.Key.DestroyNow();
			}
		}

		public static void LoadRequestedScene() => UnityEngine.SceneManagement.SceneManager.LoadRequested();

		// Coroutines -----------------------------------------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		// Runs a coroutine to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			c.m_Wait = null; c.m_EndOfFrame = false; c.m_Child = null;
			c.m_YieldFrame = Time.frameCount;
			bool more;
			try { more = c.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e, c.m_Owner); more = false; }
			if (!more) { Finish(c); return; }
			object y = c.m_Routine.Current;
			switch (y)
			{
				case WaitForSeconds w: c.m_WaitUntil = Time.time + w.m_Seconds; c.m_Wait = w; break;
				case WaitForEndOfFrame _: c.m_EndOfFrame = true; break;
				case Coroutine child: c.m_Child = child; break;
				case IEnumerator e: c.m_Child = StartCoroutine(c.m_Owner, e, null); break;
				default: c.m_Wait = y; break;
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}

		static bool Ready(Coroutine c)
		{
			if (c.m_Child != null) return c.m_Child.m_Done;
			switch (c.m_Wait)
			{
				case WaitForSeconds _: return Time.time >= c.m_WaitUntil;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > c.m_YieldFrame;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_EndOfFrame != endOfFrame) continue;
				if (c.m_Owner != null && (c.m_Owner.m_Destroyed || c.m_Owner.m_GameObject == null || !c.m_Owner.m_GameObject.activeInHierarchy)) { Finish(c); continue; }
				if (Ready(c)) Step(c);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == owner && ReferenceEquals(c.m_Routine, routine)) Finish(c);
		}
		internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.m_Owner == owner) Finish(routine);
		}
		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == owner && c.m_MethodName == methodName) Finish(c);
		}
		internal static void StopCoroutinesOf(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
		}

		// Invoke ---------------------------------------------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
				if (e.time > Time.time || !e.owner.m_GameObject.activeInHierarchy) continue;
				if (e.repeat > 0f) e.time += e.repeat; else s_Invokes.Remove(e);
				MethodInfo m = Messaging.FindMethod(e.owner.GetType(), e.method, null);
				if (m == null || m.GetParameters().Length != 0) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); continue; }
				try
				{
					object r = m.Invoke(e.owner, null);
					if (r is IEnumerator en) e.owner.StartCoroutine(en);
				}
				catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, e.owner); }
			}
		}
	}
}
