using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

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

// Readers of what the host printed, shared by the job tests (`using static Printed;`).
public static class Printed
{
	/// <summary>A label's line as `show` prints it (without its indent).</summary>
	public static string Label(string name, object text)
	{
		return name + "  [UILabel: \"" + text + "\"]";
	}

	/// <summary>The text of the first label of that name on a screen printed by `show`.</summary>
	public static string LabelText(string screen, string name)
	{
		Match m = Regex.Match(screen, "^ *" + Regex.Escape(name) + "  \\[UILabel: \"(.*?)\"\\]", RegexOptions.Multiline);
		Assert.True(m.Success, name + " is not on the screen");
		return m.Groups[1].Value;
	}

	/// <summary>The lines under the first line naming that object (its subtree as show prints it).</summary>
	public static string Part(string screen, string name)
	{
		string[] lines = screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + "  [", StringComparison.Ordinal) || l.Trim() == name);
		if (at < 0) return string.Empty;
		int depth = lines[at].Length - lines[at].TrimStart().Length;
		int end = at + 1;
		while (end < lines.Length && lines[end].Length - lines[end].TrimStart().Length > depth) end++;
		return string.Join("\n", lines, at, end - at);
	}

	/// <summary>The lines of the n-th object of that name (1 = the first listed) and of everything under it.</summary>
	public static string Block(string screen, string name, int nth = 1)
	{
		string[] lines = screen.Split('\n');
		for (int i = 0, found = 0; i < lines.Length; i++)
		{
			Match m = Regex.Match(lines[i], "^( *)" + Regex.Escape(name) + "( |$)");
			if (!m.Success || ++found < nth) continue;
			int indent = m.Groups[1].Length;
			int end = i + 1;
			while (end < lines.Length && lines[end].Length - lines[end].TrimStart(' ').Length > indent) end++;
			return string.Join("\n", lines, i, end - i);
		}
		Assert.Fail(name + " #" + nth + " is not on the screen");
		return null;
	}

	/// <summary>What the n-th `show` printed (1 = the first), up to the next command.</summary>
	public static string Shown(string output, int n)
	{
		int at = -1;
		for (int i = 0; i < n; i++) at = output.IndexOf("> show", at + 1, StringComparison.Ordinal);
		Assert.True(at >= 0, "no show " + n);
		int next = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
		return next < 0 ? output.Substring(at) : output.Substring(at, next - at);
	}

	/// <summary>What was printed from the first line starting with that text.</summary>
	public static string Since(string output, string line)
	{
		int at = output.IndexOf(line, StringComparison.Ordinal);
		return at < 0 ? string.Empty : output.Substring(at);
	}

	/// <summary>What was printed from the first `from` up to the next `to`.</summary>
	public static string Between(string output, string from, string to)
	{
		int a = output.IndexOf(from, StringComparison.Ordinal);
		int b = output.IndexOf(to, a + 1, StringComparison.Ordinal);
		return output.Substring(a, (b < 0 ? output.Length : b) - a);
	}

	/// <summary>How many times the text holds that part.</summary>
	public static int Count(string text, string part)
	{
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}
}
