// Stand-in for UnityEngine.Application, Debug, PlayerPrefs, Screen, Input, SystemInfo and the other engine services.
//
// Host hooks:
//  - Application.persistentDataPath / temporaryCachePath / dataPath: settable; default folders under
//    <system temp>/GameHost/ (dataPath defaults to Resources.DataRoot). Created on first read.
//  - Application.SceneLoader (Action<string sceneName, int sceneIndex>): called when an Application.LoadLevel*
//    load takes effect (end of the frame): scene objects not kept by DontDestroyOnLoad are destroyed first, then
//    the hook builds the new scene, then OnLevelWasLoaded(index) is sent. Application.SceneNames maps index<->name.
//  - Application.QuitRequested / Application.Quitting: set/raised by Application.Quit(); the host stops.
//  - Application.OpenedUrls: every URL given to OpenURL (also logged).
//  - AndroidJavaObject.Answer (Func<className, member, args, returnType, object>): answers Java calls (default: none,
//    so calls give the type's default and Java-object results are blank objects).
//  - Screen.width/height/dpi, SystemInfo.*, Application.platform/systemLanguage: settable.
//  - Debug.Echo: false silences the console output of Debug.Log*; Application.logMessageReceived still fires.
//  - Input.Tap(): a tap on the screen; the next frame reports mouse button 0 down, the frame after it up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string s_Persistent, s_Temporary, s_Data;
		static string Folder(ref string field, string leaf)
		{
			if (field == null) field = Path.Combine(Path.GetTempPath(), "GameHost", leaf);
			Directory.CreateDirectory(field);
			return field;
		}
		public static string persistentDataPath { get { return Folder(ref s_Persistent, "persistent"); } set { s_Persistent = value; } }
		public static string temporaryCachePath { get { return Folder(ref s_Temporary, "cache"); } set { s_Temporary = value; } }
		public static string dataPath { get { return s_Data ?? Resources.DataRoot; } set { s_Data = value; } }

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>
		/// Fixed at 30 here. In Unity the default is -1, which leaves the platform to choose the
		/// frame rate.
		/// </summary>
		public static int targetFrameRate { get; set; } = 30;

		// ---- logging ----
		static LogCallback s_LogCallback;
		public static event LogCallback logMessageReceived;
		public static void RegisterLogCallback(LogCallback handler) { s_LogCallback = handler; }
		/// <summary>Every message goes to the callbacks, whatever thread logged it.</summary>
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = s_LogCallback;
			LogCallback ev = logMessageReceived;
			try { if (cb != null) cb(condition, stackTrace, type); if (ev != null) ev(condition, stackTrace, type); }
			catch (Exception e) { if (Debug.Echo) Console.WriteLine("[log callback failed] " + e); }
		}

		// ---- scenes ----
		/// <summary>Build-settings scene list (index = position); the host fills it.</summary>
		public static readonly List<string> SceneNames = new List<string>();
		/// <summary>The host's scene builder: (scene name, scene index).</summary>
		public static Action<string, int> SceneLoader;
		static string s_PendingName; static int s_PendingIndex = -1; static AsyncOperation s_PendingOp; static bool s_Pending;
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; } = "";
		public static bool isLoadingLevel => s_Pending;

		public static void LoadLevel(int index) { RequestLoad(NameOf(index), index, null); }
		/// <summary>
		/// A name missing from SceneNames gets index -1 and is still handed to SceneLoader. Unity
		/// instead logs an error and loads nothing for a level that is not in the build settings.
		/// </summary>
		public static void LoadLevel(string name) { RequestLoad(name, IndexOf(name), null); }
		public static AsyncOperation LoadLevelAsync(int index) { AsyncOperation op = new AsyncOperation(); RequestLoad(NameOf(index), index, op); return op; }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = new AsyncOperation(); RequestLoad(name, IndexOf(name), op); return op; }

		static string NameOf(int index) => index >= 0 && index < SceneNames.Count ? SceneNames[index] : index.ToString();
		static int IndexOf(string name)
		{
			for (int i = 0; i < SceneNames.Count; i++)
				if (SceneNames[i] == name || SceneNames[i].EndsWith("/" + name)) return i;
			return -1;
		}
		internal static void RequestLoad(string name, int index, AsyncOperation op)
		{
			Debug.Log("Loading scene '" + name + "' (" + index + ")");
			s_PendingName = name; s_PendingIndex = index; s_PendingOp = op; s_Pending = true;
		}
		/// <summary>Carries out a requested scene load now (the player loop calls it at the end of a frame).</summary>
		public static void ProcessPendingLoad()
		{
			if (!s_Pending) return;
			if (s_PendingOp != null && !s_PendingOp.allowSceneActivation) { s_PendingOp.m_Progress = 0.9f; return; }
			string name = s_PendingName; int index = s_PendingIndex; AsyncOperation op = s_PendingOp;
			s_Pending = false; s_PendingOp = null;
			PlayerLoop.UnloadScene();
			loadedLevel = index;
			loadedLevelName = name != null && name.IndexOf('/') >= 0 ? name.Substring(name.LastIndexOf('/') + 1) : name;
			Time.LevelLoaded();
			try { if (SceneLoader != null) SceneLoader(name, index); }
			catch (Exception e) { Debug.LogException(e); }
			if (op != null) { op.m_Progress = 1f; op.m_Done = true; }
			PlayerLoop.Broadcast("OnLevelWasLoaded", index);
		}

		// ---- leaving ----
		public static bool QuitRequested { get; private set; }
		public static event Action Quitting;
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			if (QuitRequested) return;
			QuitRequested = true;
			PlayerLoop.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
			Action q = Quitting;
			if (q != null) q();
		}
		public static readonly List<string> OpenedUrls = new List<string>();
		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WP8Player = 20
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		/// <summary>When false, Debug.Log* writes nothing to the console (callbacks still run).</summary>
		public static bool Echo = true;
		public static bool isDebugBuild { get; set; } = true;

		static void Write(LogType type, object message, Object context, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			if (Echo)
			{
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[" + type + "] ";
				Console.WriteLine(prefix + text);
			}
			Application.RaiseLog(text, stack ?? "", type);
		}
		public static void Log(object message) { Write(LogType.Log, message, null, null); }
		/// <summary>
		/// The context argument is ignored in every overload. In Unity it only links the console
		/// entry to that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, context, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context, null); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			// stack without file/line lookups: those cost milliseconds per exception
			string stack = exception == null ? null : new System.Diagnostics.StackTrace(exception, false).ToString();
			Write(LogType.Exception, exception == null ? "null" : exception.GetType().Name + ": " + exception.Message, context, stack);
			if (Echo && !string.IsNullOrEmpty(stack)) Console.WriteLine(stack);
		}
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null, null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null, null); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	/// <summary>Kept in persistentDataPath/PlayerPrefs.txt (one line per key: type tab key tab value); read on first use,
	/// written by Save() (and on Quit).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static readonly object s_Lock = new object();
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static string s_LoadedFrom;
		/// <summary>The values of the file under the current persistentDataPath (read again when the host moves that folder).</summary>
		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values != null && s_LoadedFrom == path) return s_Values;
				s_LoadedFrom = path;
				s_Values = new Dictionary<string, object>();
				try
				{
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							string[] p = line.Split('\t');
							if (p.Length != 3) continue;
							string key = Unescape(p[1]), val = Unescape(p[2]);
							if (p[0] == "i") { int i; if (int.TryParse(val, out i)) s_Values[key] = i; }
							else if (p[0] == "f") { float f; if (float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) s_Values[key] = f; }
							else s_Values[key] = val;
						}
				}
				catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message); }
				return s_Values;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else b.Append(c);
			}
			return b.ToString();
		}

		public static void SetInt(string key, int value) { lock (s_Lock) Values[key] = value; }
		public static void SetFloat(string key, float value) { lock (s_Lock) Values[key] = value; }
		public static void SetString(string key, string value) { lock (s_Lock) Values[key] = value ?? ""; }
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; } }
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) { lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; } }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) { lock (s_Lock) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; } }
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) Values.Remove(key); }
		public static void DeleteAll() { lock (s_Lock) Values.Clear(); }
		public static void Save()
		{
			lock (s_Lock)
			{
				if (s_Values == null) return;
				StringBuilder b = new StringBuilder();
				foreach (KeyValuePair<string, object> kv in s_Values)
				{
					string t = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
					string v = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
					b.Append(t).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
				}
				try { Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom)); File.WriteAllText(s_LoadedFrom, b.ToString(), Encoding.UTF8); }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + s_LoadedFrom + ": " + e.Message); }
			}
		}
		/// <summary>Forgets the values in memory so that the next read loads the file again (for hosts/tests).</summary>
		public static void Reload() { lock (s_Lock) s_Values = null; }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 320f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		/// <summary>
		/// This mirrors Screen.width and height with a fixed 60 Hz. Unity reports the display's own
		/// mode, which can differ from the window size.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		/// <summary>
		/// The new size takes effect at once here. In Unity a resolution switch happens only when
		/// the current frame has finished.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>No input device here: no touches, no keys; the mouse button is pressed only by the host's Tap().</summary>
	public static class Input
	{
		// The frame in which the host's tap presses the button; it is released in the frame after it.
		static int s_PressFrame = -2;
		/// <summary>Host hook: a tap on the screen. The next frame reports button 0 down (and held), the frame after it up.</summary>
		public static void Tap() { s_PressFrame = Time.frameCount + 1; }
		public static Vector3 mousePosition { get; set; }
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static float GetAxis(string axisName) => 0f;
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKey(string name) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetKeyDown(string name) => false;
		public static bool GetMouseButton(int button) => button == 0 && Time.frameCount == s_PressFrame;
		public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == s_PressFrame;
		public static bool GetMouseButtonUp(int button) => button == 0 && Time.frameCount == s_PressFrame + 1;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public static class SystemInfo
	{
		public static string deviceName { get; set; } = Environment.MachineName;
		public static string deviceUniqueIdentifier { get; set; } = "device-" + Environment.MachineName;
		public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
		public static string processorType { get; set; } = Environment.Is64BitProcess ? "x86_64" : "x86";
	}

	public static class QualitySettings
	{
		public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = 3;
		public static int GetQualityLevel() => s_Level;
		/// <summary>
		/// Only the index is stored: no settings change and the value is not clamped to the names
		/// list. Unity's version switches the active quality settings.
		/// </summary>
		public static void SetQualityLevel(int index) { s_Level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }
	}

	public static class Profiler
	{
		public static bool enabled { get; set; }
		/// <summary>
		/// Every figure here comes from the .NET garbage collector's managed heap, capped at
		/// uint.MaxValue. Unity reports its own engine memory instead.
		/// </summary>
		public static uint usedHeapSize => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
		public static uint GetMonoHeapSize() => (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes);
		public static uint GetMonoUsedSize() => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
		/// <summary>
		/// Always 0 here, whereas Unity returns the object's native memory size.
		/// </summary>
		public static int GetRuntimeMemorySize(Object o) => 0;
		public static uint GetTotalAllocatedMemory() => (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false));
		public static uint GetTotalReservedMemory() => (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().TotalCommittedBytes);
		public static uint GetTotalUnusedReservedMemory() => 0;
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public static class Handheld
	{
		/// <summary>No screen: the movie is logged and "ends" at once.</summary>
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path);
			return true;
		}
	}

	public static class Caching
	{
		/// <summary>
		/// Nothing is deleted and true is always returned. Unity removes cached asset bundles here.
		/// </summary>
		public static bool CleanCache() => true;
		public static bool ready => true;
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, DragUpdated, DragPerform, DragExited, Ignore, Used, ValidateCommand, ExecuteCommand, ContextClick = 16 }

	public class GUIContent
	{
		public string text, tooltip;
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image) { this.image = image; }
	}
	public class GUIStyle
	{
		public int fontSize;
		public FontStyle fontStyle;
		public bool wordWrap;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; } }
	}
	public sealed class GUILayoutOption { }

	/// <summary>Immediate-mode GUI: nothing is drawn, no button is ever pressed.</summary>
	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static bool Button(Rect position, string text) => false;
		public static bool Button(Rect position, string text, GUIStyle style) => false;
		public static bool Button(Rect position, GUIContent content) => false;
		public static bool Button(Rect position, Texture image) => false;
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text) { }
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		public static bool Toggle(Rect position, bool value, string text) => value;
		/// <summary>
		/// The window function is never called, so code inside it never runs. Unity invokes func to
		/// lay out and draw the window's contents. The rectangle comes back unchanged.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
	}
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
		public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => value;
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		/// <summary>
		/// As with GUI.Window, func is never called and screenRect comes back unchanged.
		/// </summary>
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;
	}
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
	}
	public static class GeometryUtility
	{
		/// <summary>
		/// The camera is ignored. Every plane faces up with distance float.MaxValue, so with
		/// Unity's plane convention any finite point lies on the positive side and frustum tests
		/// find everything visible. Unity builds the six planes from the camera instead.
		/// </summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Plane[] p = new Plane[6];
			for (int i = 0; i < 6; i++) p[i] = new Plane(Vector3.up, float.MaxValue);
			return p;
		}
	}

	// ---- Android bridge: no device here ----
	public static class AndroidJNI
	{
		public static int AttachCurrentThread() => 0;
	}

	/// <summary>No Java VM: calls return the type's default; a call that returns a Java object returns a blank one.
	/// Host hook: AndroidJavaObject.Answer(className, member, args, returnType) may give a value instead (null = default).</summary>
	public class AndroidJavaObject : IDisposable
	{
		public static Func<string, string, object[], Type, object> Answer;
		public readonly string ClassName;
		public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
		public void Dispose() { }
		public void Call(string methodName, params object[] args) { Ask(methodName, args, typeof(void)); }
		public void CallStatic(string methodName, params object[] args) { Ask(methodName, args, typeof(void)); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) => Blank<ReturnType>(methodName, args);
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Blank<ReturnType>(methodName, args);
		public FieldType Get<FieldType>(string fieldName) => Blank<FieldType>(fieldName, null);
		public FieldType GetStatic<FieldType>(string fieldName) => Blank<FieldType>(fieldName, null);
		object Ask(string member, object[] args, Type type)
		{
			Func<string, string, object[], Type, object> a = Answer;
			return a == null ? null : a(ClassName, member, args, type);
		}
		T Blank<T>(string member, object[] args)
		{
			object v = Ask(member, args, typeof(T));
			if (v is T) return (T)v;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
			if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(member);
			return default(T);
		}
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
