/*
 * An in-game debug console that collects Unity log messages and draws them in a window. HandleLog
 * keeps the last 100 messages in a queue and drops exact repeats of the previous message. OnGUI
 * and ConsoleWindow draw memory, battery and frame-rate figures above the log list. Update opens
 * or closes the window with a key, but only in dev mode. After an exception, Update writes the
 * whole log text through UserDataManager once no further exception has arrived for three seconds.
 * Awake keeps a single instance alive across scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class Console : MonoBehaviour {
	/// <summary>
	/// Static copy of show, updated at every toggle so it can be read without a reference to the
	/// instance.
	/// </summary>
	public static bool is_show = false;
	const int margin = 20;
	
	Rect windowRect = new Rect (margin, margin, Screen.width - (margin*2), Screen.height - (margin*2));	
	/// <summary>
	/// Drag area for GUI.DragWindow: the top 20 pixels of the window, wide enough to span any
	/// window width.
	/// </summary>
	Rect titleBarRect = new Rect (0, 0, 10000, 20);
	GUIContent clearLabel = new GUIContent ("Clear", "Clear the contents of the console.");
	GUIContent collapseLabel = new GUIContent ("Collapse", "Hide repeated messages.");
	GUIContent scrollEnd = new GUIContent("Fix end", "Fix end scroll position");
	
	static readonly Dictionary<LogType,string> logTypeColors = new Dictionary<LogType, string>
	{
		{ LogType.Assert, "white" },
		{ LogType.Error, "red" },
		{ LogType.Exception, "red" },
		{ LogType.Log, "white" },
		{ LogType.Warning, "yellow" },
	};
	
	public KeyCode toggleKey = KeyCode.BackQuote;
	
	/// <summary>
	/// Holds at most 100 entries; HandleLog dequeues the oldest once the count goes past that.
	/// </summary>
	Queue<Log> logs = new Queue<Log> ();
	Vector2 scrollPosition;
	bool show;
	bool collapse;
	bool fixendscroll = true;
	
	uint texture_mem;
	uint animation_mem;
	uint mesh_mem;
	uint material_mem;
	uint audio_mem;
	
	uint mono_used;
	uint mono_heap;

	uint total_alloc;
	uint reserved_mem;
	uint unused_reserved_mem;
	uint used_heap;
	
	/// <summary>
	/// Time.time before which ConsoleWindow reuses the cached memory figures; each refresh sets it
	/// one second ahead.
	/// </summary>
	float last_check;
	/// <summary>
	/// Set by the latest exception; Update waits until 3 seconds of real time have passed since
	/// then before writing the log.
	/// </summary>
	float lastErrorLogTime;
	bool lastErrorLog;

	/// <summary>
	/// The last message HandleLog accepted, used to skip an identical message that arrives straight
	/// after it.
	/// </summary>
	Log lastLog;

	static bool bAwaken = false;
	
	struct Log {		
		public string message;
		public string stackTrace;
		public LogType type;

		public bool Equals(Log log)
		{
			if (this.type == log.type &&
				this.message == log.message && 
				this.stackTrace == log.stackTrace)
				return true;

			return false;
		}
	}

	#region Singletoon
	/// <summary>
	/// Joins every queued entry as "type: message"; a stack trace is added only when it is
	/// non-empty and the type is not plain Log.
	/// </summary>
	public string log
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			foreach(Log log in logs)
			{
				sb.AppendFormat("{0}: {1}\n", log.type.ToString(), log.message);
				if ( !string.IsNullOrEmpty(log.stackTrace) && log.type != LogType.Log )
					sb.AppendLine(log.stackTrace);
			}
			return sb.ToString();
		}
	}
	void Awake()
	{
		// bAwaken is static, so any instance created after the first one destroys its own
		// GameObject.
		if ( bAwaken )
		{
			enabled = false;
			Destroy(this.gameObject);
		}

		else
			bAwaken = true;
	}
	void OnEnable () {
		DontDestroyOnLoad (gameObject);
		Application.RegisterLogCallback (HandleLog);
	}
	
	void OnDisable () {
		Application.RegisterLogCallback (null);
	}
	#endregion

	void Update () {
		if (Input.GetKeyDown (toggleKey) && AssetBundleManager.Instance().devMode)
		{
			show = !show;
			Console.is_show = show;
		}
		// error log is written after a 3 sec delay.
		if (lastErrorLog && Time.realtimeSinceStartup - lastErrorLogTime > 3f)
		{
			string log = this.log;
            UserDataManager.Instance().WriteLog(log, Application.isEditor ? "DevError" : "Error");
			lastErrorLog = false;
		}
	}
	
	void OnGUI () {
		if (!show)
			return;
		
		// Lays the window out on a fixed 800x480 canvas and scales it to the screen; on a 1600x960
		// screen both scale factors are 2.
		Vector2 defaultResolution = new Vector2(800f, 480f);
		float scaleWidth = (Screen.width / defaultResolution.x);
		float scaleHeight = (Screen.height / defaultResolution.y);

		windowRect = new Rect( 0, 0, defaultResolution.x, defaultResolution.y);
        GUI.matrix = Matrix4x4.TRS( new Vector3(0, 0, 0), Quaternion.identity, new Vector3(scaleWidth, scaleHeight, 1));
        windowRect = GUILayout.Window (123456, windowRect, ConsoleWindow, "Console");  // 123456 is kind of a windowID, this number must be unique!
	}
	
	void ConsoleWindow (int windowID) {
		// Refreshes the figures at most once per second. The per-type asset scan runs only in
		// debug builds.
		if (last_check < Time.time)
		{
			if (Debug.isDebugBuild)
			{
				texture_mem		= GetUsedMemory<Texture>();
				animation_mem	= GetUsedMemory<Animation>();
				mesh_mem		= GetUsedMemory<Mesh>();
				material_mem	= GetUsedMemory<Material>();
				audio_mem		= GetUsedMemory<AudioClip>();
				
				mono_heap = Profiler.GetMonoHeapSize();
				mono_used = Profiler.GetMonoUsedSize();
				used_heap = Profiler.usedHeapSize;
			}

			total_alloc = Profiler.GetTotalAllocatedMemory();
			reserved_mem = Profiler.GetTotalReservedMemory();
			unused_reserved_mem = Profiler.GetTotalUnusedReservedMemory();
			
			last_check = Time.time + 1f;
			
		}
		
		string buf = string.Empty;
		
		Log prevLog = default(Log);
        // Byte counts are divided by 1024 to show kilobytes; total_alloc is shown in megabytes
        // with two decimals.
        buf += "reserved:" + (reserved_mem / 1024u) + " unused_reserved:" + (unused_reserved_mem / 1024u) + " used_heap:" + (used_heap / 1024u) + "\n";
        buf += "mono_used:" + (mono_used / 1024u) + " mono_heap:" + (mono_heap / 1024u) + " total_alloc:" + string.Format("{0:F2} MB",(total_alloc/1024f/1024f)) + "\n";
		if (Debug.isDebugBuild)
            buf += "Texture:" + (texture_mem / 1024u) + " Anim:" + (animation_mem / 1024u) + " Mesh:" + (mesh_mem / 1024u) + " Mtl:" + (material_mem / 1024u) + " Audio:" + (audio_mem / 1024u) + "\n";
        buf += string.Format("Battery: {0} (is_charging {1})\n", PlatformScript.GetBatteryInfo(), PlatformScript.IsBatteryCharging());
		buf += string.Format("LastFPS: {0}\n", AnalyticsScript.Instance().FrameRate);
		buf += string.Empty;
		GUILayout.Label (buf);
		
		scrollPosition = GUILayout.BeginScrollView (scrollPosition);
		prevLog.message = string.Empty;

		var isFirstLog = true;
		foreach(Log log in logs)
		{
			if(collapse)
			{
				// Collapse compares only the message text with the last entry shown, so repeated
				// text with a different type or stack trace is hidden too.
				var isDup = !isFirstLog && log.message == prevLog.message;
				if(isDup)
					continue;
			}

			GUILayout.Label("<color="+ logTypeColors[log.type].ToString()+">"+ log.message+ "</color>");
			if (log.type == LogType.Error || log.type == LogType.Exception) 
				GUILayout.Label("<color="+ logTypeColors[log.type].ToString()+">"+ log.stackTrace + "</color>");
			
			prevLog = log;
			isFirstLog = false;
		}
		
		GUILayout.EndScrollView ();
		
		GUI.contentColor = Color.white;
		
		GUILayout.BeginHorizontal ();
		{
			if (GUILayout.Button (clearLabel)) {
				logs.Clear ();
			}
			collapse = GUILayout.Toggle (collapse, collapseLabel, GUILayout.ExpandWidth (false));

			fixendscroll = GUILayout.Toggle(fixendscroll, scrollEnd, GUILayout.ExpandWidth(false));
			// A large y pushes the scroll view to its end, so the newest entries stay in view.
			if (fixendscroll)
				scrollPosition.y = 10000f;
		}
		GUILayout.EndHorizontal ();

		GUI.DragWindow(titleBarRect);
	}
	
	/// <summary>
	/// Adds up the runtime memory size of every loaded object of type T, including objects that are
	/// not in the scene.
	/// </summary>
	uint GetUsedMemory<T>() where T : UnityEngine.Object
	{
		T[] objects = Resources.FindObjectsOfTypeAll<T>();
		uint size = 0;
		
		foreach(T obj in objects)
		{
			size += (uint)Profiler.GetRuntimeMemorySize(obj);
		}
		
		return size;
	}
	
	void HandleLog(string message, string stackTrace, LogType type) {
		Log newLog = new Log 
		{
			message = message,
			stackTrace = stackTrace,
			type = type,
		};
		// Drops a message only when its type, message and stack trace all match the one just
		// before it.
		if(lastLog.Equals(newLog))
			return;
		
		lastLog = newLog;
		logs.Enqueue(newLog);
	
		while( logs.Count > 100 )
		{
			logs.Dequeue();
		}

		if(fixendscroll)
			scrollPosition.y = 10000f;

		// Only LogType.Exception starts the delayed write; LogType.Error messages are queued but
		// do not start it.
		if(type == LogType.Exception)
		{
			lastErrorLogTime = Time.realtimeSinceStartup;
			lastErrorLog = true;
		}
	}

	public void OnToggle()
	{
		if (AssetBundleManager.Instance().devMode)
		{
			show = !show;
			Console.is_show = show;
		}
	}
}
