using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// Event jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the idle game,
// standing for a button the host's lobby does not carry: the middle menu's event button).
[Collection("Game")]
public class EventJobTests
{
	sealed class Steps : TextReader
	{
		readonly Queue<object> steps;
		public Steps(IEnumerable<object> steps) { this.steps = new Queue<object>(steps); }
		public override string ReadLine()
		{
			if (steps.Count == 0) return "quit";
			object step = steps.Dequeue();
			Action tap = step as Action;
			if (tap == null) return (string)step;
			tap();
			return "show";
		}
	}

	static string DataFolder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
	}

	static void Play(Action<string> check, params object[] steps)
	{
		string device = Path.Combine(Path.GetTempPath(), "EventJobTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		// The web notice opens once per process (a static flag): whichever session comes first has seen it.
		typeof(WorldMapScript).GetField("bOpendNotice", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
		Resources.DataRoot = DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		PlayerPrefsScript.DeleteAll();
		StringWriter output = new StringWriter();
		List<object> all = new List<object>(Lobby.Start.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
		all.AddRange(steps);
		try
		{
			GameHost.Run(new Steps(all), output);
			check(output.ToString());
		}
		finally
		{
			PlayerLoop.Clear();
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	// What a `show` printed, the n-th from the end (1 = the last).
	static string Screen(string output, int fromEnd = 1)
	{
		int at = output.Length;
		for (int i = 0; i < fromEnd; i++) at = output.LastIndexOf("> show", at - 1, StringComparison.Ordinal);
		int next = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
		return next < 0 ? output.Substring(at) : output.Substring(at, next - at);
	}

	// The lobby middle menu's event button (MiddleMenuScript.OnEvent): after the event file check, the front event opens.
	static readonly Action EventButton = () => EventUtility.ActivateFrontEventOpen(0);

	static string Message()
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		return box == null ? "" : string.Join(" ", box.GetComponentsInChildren<UILabel>().Select(l => l.text));
	}

	// The mails the bingo's rewards sent, newest last.
	static List<MailInformation> BingoMails()
	{
		return Data.mailInfos.Values.Where(m => m.title == "Text_EVENT_Mail_BINGO").OrderBy(m => m.id).ToList();
	}

	// One slot's block of a printed screen (its line and the deeper-indented lines under it).
	static string Slot(string screen, string name)
	{
		string[] lines = screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + "  [") || l.Trim() == name);
		if (at < 0) return "";
		int indent = lines[at].Length - lines[at].TrimStart().Length;
		int end = at + 1;
		while (end < lines.Length && lines[end].Length - lines[end].TrimStart().Length > indent) end++;
		return string.Join("\n", lines, at, end - at);
	}

	[Fact]
	public void Bingo_OpensFromTheLobbysEventButton_AndAFinishedCellsRewardGoesToTheMailboxOnce()
	{
		string claimed = null;
		List<bool> refused = new List<bool>();
		Play(output =>
		{
			// the event table's bingo is the lobby's front event; its cells count the user's cleared stages
			Assert.Equal("BINGO_1", Data.activateEventInfos[0].EventID);
			string board = Screen(output, 6);
			Assert.Contains("EventBingoPanel", board);
			Assert.Contains("Date  [UILabel: \"" + Convert.ToDateTime("2016-01-01 00:00:00") + "~\\n" + Convert.ToDateTime("2099-12-31 23:59:59") + "\"]", board);
			Assert.Contains("Count  [UILabel: \"1/1\"]", Slot(board, "N1"));
			Assert.Contains("RewardN1  [UIButton: enabled]", Slot(board, "N1"));
			Assert.Contains("Amount  [UILabel: \"X 1000\"]", Slot(board, "N1"));
			Assert.Contains("Count  [UILabel: \"0/1\"]", Slot(board, "N5"));        // act 2 is not cleared
			Assert.DoesNotContain("RewardN5", Slot(board, "N5"));
			Assert.Contains("H1  [UIButton: enabled]", board);                     // the first row is complete
			Assert.Contains("Count  [UILabel: \"2/3\"]", Slot(board, "V1"));
			Assert.DoesNotContain("V1  [UIButton: enabled]", board);
			string details = Screen(output, 5);
			Assert.Contains("Title  [UILabel: \"Adventure (Easy)\"]", Slot(details, "Popup"));
			Assert.Contains("Count  [UILabel: \"0/1\"]", Slot(details, "Popup"));
			Assert.Contains("Description  [UILabel: \"Easy Adventure 2-1 1 time(s) clear \\n\\nClear the stage in Easy mode.\"]", details);
			Assert.Contains("RewardText  [UILabel: \"1000 gold\"]", details);
			// the cell's claim: the message, one mail with the table's reward, the cell stamped
			Assert.Contains("The reward has been sent to your mailbox.", claimed);
			string after = Screen(output, 3);
			Assert.Contains("Clear  [UISprite: 'bingo_clear']", Slot(after, "N1"));
			Assert.DoesNotContain("RewardN1", Slot(after, "N1"));
			Assert.Contains("RewardN2  [UIButton: enabled]", Slot(after, "N2"));
			// the row's claim, then the last screen: two mails, nothing more for a second tap on the taken row
			List<MailInformation> mails = BingoMails();
			Assert.Equal(2, mails.Count);
			Assert.Equal(CSDataLibrary.REWARD_TYPE.GOLD, mails[0].rewards[0].reward);
			Assert.Equal("1000", mails[0].rewards[0].value0);
			Assert.Equal("5000", mails[1].rewards[0].value0);
			string last = Screen(output, 2);
			Assert.Contains("Clear  [UISprite: 'bingo_clear']", Slot(last, "H1"));
			Assert.DoesNotContain("H1  [UIButton: enabled]", last);
			Assert.Equal(new[] { true, true }, refused);
			Assert.Equal(2, BingoMails().Count);
		},
		"OnClose", "OnClose", "OnClose",   // the beginner and daily attendance boards, the package offer
		EventButton,
		"show",
		"click N5",                        // an unfinished cell opens its details
		"show",
		"click PopupClose",
		"click RewardN1",
		(Action)(() => { claimed = Message(); }),
		"OnQuit",                          // the message's OK
		"show",
		"click H1",
		"OnQuit",
		"click H1",
		"show",
		// the request itself refuses an unfinished cell and a taken one, and sends nothing
		(Action)(() =>
		{
			Data.StartCoroutine(Data.GetEventReward("BINGO_1", "N5", (ok, progress) => { refused.Add(!ok && !progress.trigger["N5"].finish); }));
			Data.StartCoroutine(Data.GetEventReward("BINGO_1", "N1", (ok, progress) => { refused.Add(!ok && progress.trigger["N1"].reward); }));
		}));
	}

	[Fact]
	public void Bingo_AnEventPastItsEnd_ClosesWithTheEndMessage_AndLeavesTheLobbysEventList()
	{
		string ended = null;
		bool reopened = true;
		Play(output =>
		{
			Assert.Contains("This event has ended.", ended);
			Assert.DoesNotContain("EventBingoPanel", Screen(output));
			Assert.Empty(Data.activateEventInfos);
			Assert.False(reopened);
		},
		"OnClose", "OnClose", "OnClose",
		EventButton,
		// the open event's end passes
		(Action)(() => { GameDataTable.Instance().GetEventInfoData("BINGO_1").EventEndDate = Data.Now.AddDays(-1).ToString(); }),
		(Action)(() => { ended = Message(); }),
		"OnQuit",
		// the lobby's next event check finds nothing open, and the event button opens nothing
		(Action)(() => { Data.StartCoroutine(Data.GetEventInfo()); }),
		(Action)(() => { reopened = EventUtility.ActivateFrontEventOpen(0); }),
		"show");
	}
}
