// Stand-in for the Unity engine: immediate-mode GUI types, WWW and Network helpers, and the namespaces
// UnityEngine.UI, UnityEngine.Networking, UnityEngine.EventSystems and
// UnityStandardAssets.ImageEffects as the program's files import them. GUI draws nothing: GUI.Box records
// the boxes of the current frame in GUI.boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
		}
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public static GUIStyle none => new GUIStyle();
	}

	public enum TextAnchor
	{
		UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
		MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
		LowerLeft = 6, LowerCenter = 7, LowerRight = 8
	}

	public class GUIContent
	{
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";
		public static GUIContent none => new GUIContent("");
	}

	public static class GUI
	{
		public struct BoxRecord
		{
			public Rect position;
			public GUIContent content;
			public GUIStyle style;
		}

		static readonly List<BoxRecord> s_Boxes = new List<BoxRecord>();
		static int s_Frame = -1;

		public static IList<BoxRecord> boxes { get { Sync(); return s_Boxes; } }
		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static bool enabled { get; set; } = true;

		static void Sync()
		{
			if (s_Frame != Time.frameCount) { s_Boxes.Clear(); s_Frame = Time.frameCount; }
		}

		public static void Box(Rect position, GUIContent content, GUIStyle style) { Sync(); s_Boxes.Add(new BoxRecord { position = position, content = content, style = style }); }
		public static void Box(Rect position, string text) => Box(position, new GUIContent(text), GUIStyle.none);
		public static void Box(Rect position, Texture image) => Box(position, new GUIContent(image), GUIStyle.none);
		public static void Box(Rect position, GUIContent content) => Box(position, content, GUIStyle.none);
		public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public sealed class WWW : IDisposable
	{
		public static string EscapeURL(string s) => EscapeURL(s, System.Text.Encoding.UTF8);
		public static string EscapeURL(string s, System.Text.Encoding e) => s == null ? null : System.Web.HttpUtility.UrlEncode(s, e);
		public static string UnEscapeURL(string s) => s == null ? null : System.Web.HttpUtility.UrlDecode(s, System.Text.Encoding.UTF8);
		public void Dispose() { }
	}

	public static class Network
	{
		public static bool useProxy { get; set; }
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		public static string EscapeURL(string s) => UnityEngine.WWW.EscapeURL(s);
		public static string UnEscapeURL(string s) => UnityEngine.WWW.UnEscapeURL(s);
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : UnityEngine.MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public bool IsPointerOverGameObject() => false;
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public enum AAMode
	{
		FXAA2 = 0,
		FXAA3Console = 1,
		FXAA1PresetA = 2,
		FXAA1PresetB = 3,
		NFAA = 4,
		SSAA = 5,
		DLAA = 6
	}

	// The image effect draws nothing here; it keeps its settings.
	public class Antialiasing : UnityEngine.MonoBehaviour
	{
		public AAMode mode = AAMode.FXAA3Console;
		public bool showGeneratedNormals = false;
		public float offsetScale = 0.2f;
		public float blurRadius = 18.0f;
		public float edgeThresholdMin = 0.05f;
		public float edgeThreshold = 0.2f;
		public float edgeSharpness = 4.0f;
		public bool dlaaSharp = false;
	}
}
