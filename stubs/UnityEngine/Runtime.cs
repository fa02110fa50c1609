// Stand-in for the Unity engine: Application, Debug, Time, Screen, Input, Cursor, SystemInfo,
// QualitySettings, PlayerPrefs, LayerMask, KeyCode.
//
// Settings read from the environment:
//   STUDIO_APP_DIR        the application folder (default: the current directory). Application.dataPath is
//                         <dir>/Studio_Data, streamingAssetsPath <dir>/Studio_Data/StreamingAssets (so that
//                         streamingAssetsPath + "/../../" is the application folder, as in a Windows player),
//                         persistentDataPath <dir>/PersistentData, temporaryCachePath <dir>/TemporaryCache.
//   STUDIO_PLATFORM       a RuntimePlatform name for Application.platform (default WindowsPlayer: the
//                         program's path code takes the Windows player branch; Mono maps the paths).
//   STUDIO_PLAYERPREFS    the PlayerPrefs file (default <persistentDataPath>/PlayerPrefs.txt); one line a key:
//                         <type i|f|s><TAB><key><TAB><value>, key and value with \\, \t and \n escaped.
//   STUDIO_SCREEN         the screen size "WIDTHxHEIGHT" (default 1920x1080).
// Application.OpenURL records the address in Application.openedURLs and opens nothing.
// Input keeps keys, mouse buttons, mouse position, axes and typed text that a caller sets with
// Input.SetKey, Input.SetMouseButton, Input.SetMousePosition, Input.SetAxis and Input.SetInputString;
// the Down/Up states last for one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Static classes stand in for the engine's global services and keep their state in
	/// process-wide fields. Input's key and axis sets are filled by a caller and emptied each frame
	/// by EndFrame. Time's values change only through internal setters. Quit, focus and real time
	/// go through PlayerLoopHost. PlayerPrefs reads its file once on first use and rewrites the
	/// whole file after every change.
	/// </summary>
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum SystemLanguage
	{
		English = 10,
		Unknown = 42
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		static string s_Root;
		static readonly List<string> s_OpenedURLs = new List<string>();

		static string Root
		{
			get
			{
				if (s_Root == null)
				{
					string dir = Environment.GetEnvironmentVariable("STUDIO_APP_DIR");
					if (string.IsNullOrEmpty(dir)) dir = Directory.GetCurrentDirectory();
					s_Root = Path.GetFullPath(dir).TrimEnd('/', '\\');
				}
				return s_Root;
			}
		}

		static string Dir(string path)
		{
			try { Directory.CreateDirectory(path); } catch (Exception) { }
			return path;
		}

		public static string dataPath => Root + "/Studio_Data";
		public static string streamingAssetsPath => dataPath + "/StreamingAssets";
		public static string persistentDataPath => Dir(Root + "/PersistentData");
		public static string temporaryCachePath => Dir(Root + "/TemporaryCache");

		public static RuntimePlatform platform
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("STUDIO_PLATFORM");
				if (!string.IsNullOrEmpty(p) && Enum.TryParse(p, out RuntimePlatform r)) return r;
				return RuntimePlatform.WindowsPlayer;
			}
		}
		public static bool isEditor => platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
		public static bool isFocused => PlayerLoopHost.s_Focused;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string productName => "Studio";
		public static string companyName => "Studio";
		public static string version => "1.0";
		public static string unityVersion => "5.6.0f3";
		public static string identifier => "com.studio";
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// Unity passes a stack trace to logMessageReceived for errors and exceptions; Write in
		/// this stub always passes an empty string.
		/// </summary>
		internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);

		public static IList<string> openedURLs => s_OpenedURLs;
		public static void OpenURL(string url)
		{
			s_OpenedURLs.Add(url);
			Console.WriteLine("[Application.OpenURL] " + url);
		}

		public static void Quit() { PlayerLoopHost.QuitRequested = true; }
		public static void Quit(int exitCode) { PlayerLoopHost.QuitRequested = true; }
		public static void CancelQuit() { PlayerLoopHost.QuitRequested = false; }
		public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
	}

	public static class Debug
	{
		public static bool isDebugBuild => true;

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log) Console.Out.WriteLine(text);
			else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + text);
			Application.RaiseLog(text, "", type);
		}

		public static void Log(object message) => Write(LogType.Log, message);
		/// <summary>
		/// The context object is ignored in this stub; Unity uses it to highlight the object when
		/// the console entry is selected.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception);
		public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		/// <summary>
		/// The DrawLine and DrawRay overloads draw nothing in this stub; Unity draws the line in
		/// the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		/// <summary>
		/// Does nothing in this stub; Unity pauses the editor when this is called.
		/// </summary>
		public static void Break() { }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		/// <summary>
		/// Unity smooths this over recent frames; this stub returns the last deltaTime unchanged.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		/// <summary>
		/// Unity gives the time of the latest FixedUpdate step; this stub returns the frame time.
		/// </summary>
		public static float fixedTime => time;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static int captureFramerate { get; set; }
		public static float realtimeSinceStartup => PlayerLoopHost.RealTime;
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public static class Screen
	{
		static int s_Width = -1, s_Height = -1;

		static void Init()
		{
			if (s_Width >= 0) return;
			s_Width = 1920; s_Height = 1080;
			string s = Environment.GetEnvironmentVariable("STUDIO_SCREEN");
			if (!string.IsNullOrEmpty(s))
			{
				string[] p = s.ToLowerInvariant().Split('x');
				if (p.Length == 2 && int.TryParse(p[0], out int w) && int.TryParse(p[1], out int h)) { s_Width = w; s_Height = h; }
			}
		}

		public static int width { get { Init(); return s_Width; } }
		public static int height { get { Init(); return s_Height; } }
		/// <summary>
		/// Fixed at 96 in this stub; Unity reports the display's DPI, or 0 when it is unknown.
		/// </summary>
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		/// <summary>
		/// Unity lists every resolution the monitor supports; this stub lists only the current one.
		/// </summary>
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int width, int height, bool fullscreen) { Init(); s_Width = width; s_Height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Percent = 37,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		LeftCurlyBracket = 123,
		Pipe = 124,
		RightCurlyBracket = 125,
		Tilde = 126,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
		Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
		F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		RightCommand = 309,
		RightApple = 309,
		LeftCommand = 310,
		LeftApple = 310,
		LeftWindows = 311,
		RightWindows = 312,
		AltGr = 313,
		Help = 315,
		Print = 316,
		SysReq = 317,
		Break = 318,
		Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
	}

	public enum IMECompositionMode
	{
		Auto = 0,
		On = 1,
		Off = 2
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Vector3 s_MousePosition;
		static string s_InputString = "";

		// Caller side: what the user does.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed) { if (s_Held.Add(key)) s_Down.Add(key); }
			else if (s_Held.Remove(key)) s_Up.Add(key);
		}
		public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
		public static void SetMousePosition(Vector3 position) => s_MousePosition = position;
		public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;
		public static void SetInputString(string text) => s_InputString = text ?? "";
		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_InputString = "";
			s_Axes.Remove("Mouse ScrollWheel");
			s_Axes.Remove("Mouse X");
			s_Axes.Remove("Mouse Y");
		}

		// Program side.
		public static Vector3 mousePosition => s_MousePosition;
		public static Vector2 mouseScrollDelta => new Vector2(0f, GetAxis("Mouse ScrollWheel"));
		public static bool mousePresent => true;
		public static string inputString => s_InputString;
		public static bool anyKey => s_Held.Count > 0;
		public static bool anyKeyDown => s_Down.Count > 0;
		public static bool multiTouchEnabled { get; set; }
		public static int touchCount => 0;
		public static string compositionString => "";
		public static IMECompositionMode imeCompositionMode { get; set; }
		public static Vector2 compositionCursorPos { get; set; }

		public static bool GetKey(KeyCode key) => s_Held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
		public static bool GetKey(string name) => GetKey(KeyFromName(name));
		public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
		public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
		/// <summary>
		/// For an axis that was never set, this stub returns 0. Unity throws ArgumentException for
		/// an axis not defined in the input settings.
		/// </summary>
		public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;
		/// <summary>
		/// Unity's GetAxis applies smoothing and GetAxisRaw does not; in this stub both return the
		/// same stored value.
		/// </summary>
		public static float GetAxisRaw(string axisName) => GetAxis(axisName);
		public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0f;
		/// <summary>
		/// Always false in this stub, as is GetButtonUp. Unity reports true in the frame a virtual
		/// button goes down or up.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => false;
		public static bool GetButtonUp(string buttonName) => false;
		public static void ResetInputAxes() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); }

		static KeyCode KeyFromName(string name)
		{
			if (string.IsNullOrEmpty(name)) return KeyCode.None;
			switch (name.ToLowerInvariant())
			{
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "left cmd": return KeyCode.LeftCommand;
				case "right cmd": return KeyCode.RightCommand;
				case "space": return KeyCode.Space;
				case "return": case "enter": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "backspace": return KeyCode.Backspace;
				case "delete": return KeyCode.Delete;
				case "tab": return KeyCode.Tab;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
			}
			if (name.Length == 1)
			{
				char c = char.ToLowerInvariant(name[0]);
				if (c >= 'a' && c <= 'z') return (KeyCode)c;
				if (c >= '0' && c <= '9') return (KeyCode)c;
			}
			// An unknown name gives KeyCode.None in this stub, so the query reads as not pressed.
			// Unity throws ArgumentException for an unknown key name.
			return Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
		}
	}

	public enum CursorMode
	{
		Auto = 0,
		ForceSoftware = 1
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public static class Cursor
	{
		public static Texture2D current { get; private set; }
		public static Vector2 hotspot { get; private set; }
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { current = texture; Cursor.hotspot = hotspot; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] h = System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				StringBuilder sb = new StringBuilder();
				foreach (byte b in h) sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "PC";
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static int processorCount => Environment.ProcessorCount;
		public static string processorType => "CPU";
		/// <summary>
		/// This value and the graphics values below are fixed in this stub; Unity reports the real
		/// device.
		/// </summary>
		public static int systemMemorySize => 8192;
		public static string graphicsDeviceName => "Stand-in graphics device";
		public static string graphicsDeviceVendor => "Stand-in";
		public static string graphicsDeviceVersion => "Stand-in 1.0";
		public static int graphicsMemorySize => 2048;
		public static int graphicsPixelFillrate => -1;
		public static int graphicsShaderLevel => 50;
		public static int maxTextureSize => 16384;
		public static bool supportsRenderTextures => true;
		public static bool supportsImageEffects => true;
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
	}

	public static class QualitySettings
	{
		static int s_Level = 3;
		public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static int GetQualityLevel() => s_Level;
		public static void SetQualityLevel(int index) => s_Level = index;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static string s_File;

		static string FilePath
		{
			get
			{
				if (s_File == null)
				{
					s_File = Environment.GetEnvironmentVariable("STUDIO_PLAYERPREFS");
					if (string.IsNullOrEmpty(s_File)) s_File = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				}
				return s_File;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, object>();
				try
				{
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							string[] p = line.Split('\t');
							if (p.Length != 3) continue;
							string key = Unescape(p[1]), val = Unescape(p[2]);
							switch (p[0])
							{
								case "i": if (int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i; break;
								case "f": if (float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f; break;
								default: s_Values[key] = val; break;
							}
						}
				}
				catch (IOException e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
				return s_Values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void Save()
		{
			if (s_Values == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in s_Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string val = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(val)).Append('\n');
			}
			try
			{
				string dir = Path.GetDirectoryName(FilePath);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
			}
			catch (IOException e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
		}

		/// <summary>
		/// Every Set writes the file at once in this stub; Unity keeps changes in memory until Save
		/// is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
	}

	public struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		int m_Mask;

		static LayerMask()
		{
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
		}

		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";

		// Layers named in a project's settings are not available here: a name not seen before takes the next
		// free user layer (8..31), so that every caller asking for the same name gets the same layer.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (s_Names)
			{
				for (int i = 0; i < 32; i++) if (s_Names[i] == layerName) return i;
				for (int i = 8; i < 32; i++) if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0) mask |= 1 << l;
			}
			return mask;
		}
	}
}
