using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

// The host's command loop: runs frames until the game waits for the player, then takes one input line.
//   HANDLER      calls the handler as an NGUI button's onClick would (EventDelegate), on the behaviour with that public
//                method on the topmost active object on screen
//   text VALUE   sets the value of the input field on screen (the one last tapped with click, if still on screen)
//   click NAME   taps the object of that name on screen (the top one); click NAME #N taps the N-th of that name as
//                show lists them (1 = the first listed)
//   scroll NAME DX DY  moves the content of the scroll view of that name on screen (the top one) by DX, DY, as a drag
//                does (a positive DY brings the rows below into view)
//   show         prints the screen
//   tap          a tap on the screen (mouse button 0 down for one frame): moves a scenario line on
//   quit         ends
// An exception thrown by a delivered handler or a tap is logged (message and stack), as Unity logs an event handler's
// exception, and the game goes on.
public static class GameHost
{
	// The game waits for the player once this many seconds of game time pass with nothing logged and no scene loading.
	const float QuietSeconds = 10f;
	const int MaxFramesPerStep = 3000;
	// The engine's random generator starts from a fixed seed (0 unless the start gives another), so that a run repeats exactly.
	public const int DefaultSeed = 0;

	static TextWriter s_Out;
	static int s_Logged;
	static string s_LastLog;
	static UIInput s_Tapped;

	public static int Run(TextReader input, TextWriter output, int seed = DefaultSeed)
	{
		s_Out = output;
		s_Tapped = null;
		Debug.Echo = false;
		Application.logMessageReceived += OnLog;
		try
		{
			UnityEngine.Random.seed = seed;
			Device.Install();
			ChatServer.Start();
			Scenes.Install();
			Application.LoadLevel(1);
			while (true)
			{
				RunUntilIdle();
				if (Application.QuitRequested) return 0;
				string line = input.ReadLine();
				if (line == null) return 0;
				line = line.Trim();
				if (line.Length == 0) continue;
				output.WriteLine("> " + line);
				if (line == "quit") return 0;
				if (line == "show") output.Write(ScreenText.Render());
				else if (line.StartsWith("text ")) SetText(line.Substring(5));
				else if (line.StartsWith("click ")) Guarded(() => Click(line.Substring(6)));
				else if (line.StartsWith("scroll ")) Guarded(() => Scroll(line.Substring(7)));
				else if (line == "tap") Input.Tap();
				else Guarded(() => Deliver(line));
			}
		}
		finally
		{
			Application.logMessageReceived -= OnLog;
			Debug.Echo = true;
			output.Flush();
		}
	}

	static void OnLog(string condition, string stackTrace, LogType type)
	{
		// A message repeated frame after frame is the game waiting, not working. The host's local servers log from their
		// own threads.
		lock (s_Out)
		{
			if (condition != s_LastLog) s_Logged++;
			s_LastLog = condition;
			s_Out.WriteLine((type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[" + type + "] ") + condition);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) s_Out.WriteLine(stackTrace);
		}
	}

	/// <summary>Runs frames until the game has been quiet for a while (it waits for input) or quits. Quiet frames
	/// also give real time (1 ms each) to requests running off the main thread.</summary>
	public static void RunUntilIdle()
	{
		float quietSince = Time.unscaledTime;
		for (int i = 0; i < MaxFramesPerStep && !Application.QuitRequested; i++)
		{
			int logged = s_Logged;
			PlayerLoop.RunFrame();
			if (logged != s_Logged || Application.isLoadingLevel) quietSince = Time.unscaledTime;
			else if (Time.unscaledTime - quietSince >= QuietSeconds) return;
			else System.Threading.Thread.Sleep(1);
		}
	}

	static void Guarded(Action step)
	{
		try { step(); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		catch (Exception e) { Debug.LogException(e); }
	}

	/// <summary>The active objects on screen, depth first in creation order (later ones are drawn on top); a blank
	/// object (the prefab loader's filler) is not on screen, what the game put under it is.</summary>
	public static List<GameObject> OnScreen()
	{
		List<GameObject> all = new List<GameObject>();
		foreach (GameObject root in PlayerLoop.GetRootObjects()) Collect(root.transform, all);
		return all;
	}

	static void Collect(Transform t, List<GameObject> into)
	{
		if (!t.gameObject.activeSelf) return;
		if (!t.gameObject.isBlank) into.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
	}

	// False when nothing on screen handles it.
	public static bool Deliver(string handler)
	{
		List<GameObject> screen = OnScreen();
		for (int i = screen.Count - 1; i >= 0; i--)
			foreach (MonoBehaviour mb in screen[i].GetComponents<MonoBehaviour>())
			{
				if (!mb.enabled) continue;
				MethodInfo m = mb.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public);
				if (m == null || m.GetParameters().Length > 1) continue;
				s_Out.WriteLine("(" + handler + " on " + screen[i].name + ")");
				new EventDelegate(mb, handler).Execute();
				return true;
			}
		s_Out.WriteLine("Nothing on screen handles " + handler);
		return false;
	}

	/// <summary>Clicks the top active object on screen of that name ("NAME #N": the N-th of that name in screen order),
	/// as a tap on it would (its button's wired handlers with their parameters, toggles, listeners).</summary>
	static void Click(string name)
	{
		int nth = 0;
		int mark = name.LastIndexOf(" #", StringComparison.Ordinal);
		if (mark > 0 && int.TryParse(name.Substring(mark + 2), out nth) && nth > 0) name = name.Substring(0, mark);
		List<GameObject> named = OnScreen().FindAll(go => go.name == name);
		if (named.Count == 0 || nth > named.Count)
		{
			s_Out.WriteLine(named.Count == 0 ? "Nothing on screen is named " + name : "Only " + named.Count + " objects on screen are named " + name);
			return;
		}
		GameObject target = named[nth > 0 ? nth - 1 : named.Count - 1];
		s_Tapped = target.GetComponent<UIInput>();
		UICamera.Click(target);
	}

	/// <summary>"NAME DX DY": moves the content of the top scroll view of that name on screen as a drag does.</summary>
	static void Scroll(string args)
	{
		string[] parts = args.Split(' ');
		string name = string.Join(" ", parts, 0, parts.Length - 2);
		List<GameObject> named = OnScreen().FindAll(go => go.name == name && go.GetComponent<UIScrollView>() != null);
		if (named.Count == 0)
		{
			s_Out.WriteLine("No scroll view on screen is named " + name);
			return;
		}
		float dx = float.Parse(parts[parts.Length - 2], CultureInfo.InvariantCulture), dy = float.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
		named[named.Count - 1].GetComponent<UIScrollView>().MoveRelative(new Vector3(dx, dy, 0f));
	}

	static void SetText(string value)
	{
		if (s_Tapped != null && s_Tapped.enabled && s_Tapped.gameObject.activeInHierarchy)
		{
			s_Tapped.value = value;
			return;
		}
		List<GameObject> screen = OnScreen();
		for (int i = screen.Count - 1; i >= 0; i--)
		{
			UIInput input = screen[i].GetComponent<UIInput>();
			if (input == null || !input.enabled) continue;
			input.value = value;
			return;
		}
		s_Out.WriteLine("No input field on screen");
	}
}
