using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// A player's session through the host: a fresh launch on a fresh device, the guest start to the lobby, then the
// test's own lines. The check runs while the session is still up; the session ends with it.
public static class Lobby
{
	public const string Start =
		"OnQuit\n" +            // the download notice's OK
		"OnPushGuestStart\n" +
		"OnQuit\n" +            // the guest question's OK
		"OnRetry\n" +           // the dev-mode tutorial question's cancel (no tutorial)
		"click CloseButton\n";  // the web notice page's close (it opens at a launch's first lobby entry; else nothing is tapped)

	/// <summary>The start with the title's Kakao login (the device's Kakao plugin signs the local account in) instead of the guest start.</summary>
	public const string KakaoStart =
		"OnQuit\n" +            // the download notice's OK
		"click LoginButton\n" + // the Kakao login
		"OnRetry\n" +           // the dev-mode tutorial question's cancel (no tutorial)
		"click CloseButton\n";  // the web notice page's close

	static string DataFolder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
	}

	/// <summary>Plays the start, then the lines (one command a line), then calls check with everything printed.</summary>
	public static void Play(string lines, Action<string> check)
	{
		Play(new StringReader(Start + lines + "\nquit\n"), check);
	}

	/// <summary>As Play(lines, check), with the engine's random generator started from seed (the host's --seed).</summary>
	public static void Play(string lines, Action<string> check, int seed)
	{
		Play(new StringReader(Start + lines + "\nquit\n"), check, seed);
	}

	/// <summary>Plays the given start (e.g. KakaoStart), then the lines, then calls check with everything printed.</summary>
	public static void Play(string start, string lines, Action<string> check)
	{
		Play(new StringReader(start + lines + "\nquit\n"), check);
	}

	static void Play(TextReader input, Action<string> check, int seed = GameHost.DefaultSeed)
	{
		Play(output => input, check, seed);
	}

	static void Play(Func<StringWriter, TextReader> reader, Action<string> check, int seed = GameHost.DefaultSeed)
	{
		string device = Path.Combine(Path.GetTempPath(), "LobbyTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		FreshStatics();
		Resources.DataRoot = DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		PlayerPrefsScript.DeleteAll();
		StringWriter output = new StringWriter();
		try
		{
			GameHost.Run(reader(output), output, seed);
			check(output.ToString());
		}
		finally
		{
			PlayerLoop.Clear();
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

	// A new process starts the game's statics anew: the local manager's id counters, the lobby's menu, the web notice
	// not yet seen and the arena's first tab.
	static void FreshStatics()
	{
		foreach (string counter in new[] { "itemIDGenerator", "runeIDGenerator", "heroIDGenerator", "mailIDGenerator" })
			typeof(UserDataManagerStandalone).GetField(counter, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0L);
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		typeof(WorldMapScript).GetField("bOpendNotice", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		typeof(ArenaScript).GetField("toggleIndex", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1);
	}

	/// <summary>Plays the start, then the steps: a step is a host line; a Func&lt;string, string&gt; is the line a player
	/// types after reading what was printed so far (the row to tap of a list the local manager dealt at random); an
	/// action is run between two lines where the account is set up as a rule's test needs, and a `show` follows it.
	/// Then calls check with everything printed.</summary>
	public static void Play(Action<string> check, params object[] steps)
	{
		List<object> all = new List<object>(Start.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		all.AddRange(steps);
		Play(output => new Steps(all, output), check);
	}

	sealed class Steps : TextReader
	{
		readonly Queue<object> steps;
		readonly StringWriter printed;
		public Steps(IEnumerable<object> steps, StringWriter printed) { this.steps = new Queue<object>(steps); this.printed = printed; }
		public override string ReadLine()
		{
			if (steps.Count == 0) return "quit";
			object step = steps.Dequeue();
			Func<string, string> read = step as Func<string, string>;
			if (read != null) return read(printed.ToString());
			Action tap = step as Action;
			if (tap == null) return (string)step;
			tap();
			return "show";
		}
	}

	/// <summary>What a `show` printed, the n-th from the end (1 = the last), up to the next command.</summary>
	public static string Screen(string output, int fromEnd = 1)
	{
		int at = output.Length;
		for (int i = 0; i < fromEnd; i++) at = output.LastIndexOf("> show", at - 1, StringComparison.Ordinal);
		int next = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
		return next < 0 ? output.Substring(at) : output.Substring(at, next - at);
	}

	/// <summary>The open message box's labels, or "" when none is open.</summary>
	public static string Message()
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		return box == null ? "" : string.Join(" ", box.GetComponentsInChildren<UILabel>().Select(l => l.text));
	}

	/// <summary>What the last `show` printed.</summary>
	public static string LastScreen(string output)
	{
		int at = output.LastIndexOf("> show", StringComparison.Ordinal);
		return at < 0 ? string.Empty : output.Substring(at);
	}
}
