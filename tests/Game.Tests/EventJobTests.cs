using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Event jobs: the lobby session through the host; a step is a typed line or an Action run on the idle game (a check of the
// screen, or the user's data set up as the job needs). The lobby's middle menu carries the event button (OnEvent).
[Collection("Game")]
public class EventJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output, int fromEnd = 1) { return Lobby.Screen(output, fromEnd); }

	// The lobby's middle menu: its event button shows while an event is open.
	static bool EventButtonShown() { return UnityEngine.Object.FindObjectOfType<MiddleMenuScript>().eventUrlBtn.activeSelf; }

	static string Message() { return Lobby.Message(); }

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
		bool buttonShown = false;
		List<bool> refused = new List<bool>();
		Lobby.Play(output =>
		{
			// the event table's bingo is the lobby's front event; its cells count the user's cleared stages
			Assert.True(buttonShown);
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
		(Action)(() => { buttonShown = EventButtonShown(); }),
		"OnEvent",                         // the middle menu's event button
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
		bool buttonShown = true;
		Lobby.Play(output =>
		{
			Assert.Contains("This event has ended.", ended);
			Assert.DoesNotContain("EventBingoPanel", Screen(output));
			Assert.Empty(Data.activateEventInfos);
			Assert.False(buttonShown);
		},
		"OnClose", "OnClose", "OnClose",
		"OnEvent",
		// the open event's end passes
		(Action)(() => { GameDataTable.Instance().GetEventInfoData("BINGO_1").EventEndDate = Data.Now.AddDays(-1).ToString(); }),
		(Action)(() => { ended = Message(); }),
		"OnQuit",
		// the lobby's next event check finds nothing open, and the middle menu hides the event button
		(Action)(() => { Data.StartCoroutine(Data.GetEventInfo()); }),
		(Action)(() => { buttonShown = EventButtonShown(); }),
		"show");
	}

	// The lobby's middle menu: a card the user holds shows its days and its receive button; the day's bonus is given once.
	[Fact]
	public void MonthlyCards_TheMiddleMenusReceiveButtonsGiveTheDaysCrystalsAndKeys()
	{
		MiddleMenuScript menu = null;
		bool shortcutWithoutCard = false, receiveShown = false;
		string crystals = null, keys = null;
		int cash = 0, dungeonCost = 0;
		Lobby.Play(output =>
		{
			Assert.True(shortcutWithoutCard);
			Assert.True(receiveShown);
			Assert.Contains("FMRemainTime  [UILabel: \"29 days left\"]", Screen(output, 4));
			Assert.Contains("KBRemainTime  [UILabel: \"14 days left\"]", Screen(output, 4));
			Assert.Contains("You received 50 crystals.", crystals);
			Assert.Contains("You received 50 keys.", keys);
			Assert.Equal(cash + 50, Data.userinfo.cash);
			Assert.Equal(dungeonCost + 50, Data.userinfo.dungeonCost);
			Assert.Contains("crystalLabel  [UILabel: \"" + (cash + 50).ToString("N0") + "\"]", Screen(output));
			// both are taken for today: the menu swaps the receive buttons for the received marks
			Assert.True(Data.dailyBonusInformation[CProductData.PRODUCT_TYPE.MONTHLY].BONUS_RECIEVED);
			Assert.True(Data.dailyBonusInformation[CProductData.PRODUCT_TYPE.MONTHLYKEY].BONUS_RECIEVED);
			Assert.False(menu.FMRemainObject.activeSelf);
			Assert.True(menu.FMRecievedObject.activeSelf);
			Assert.False(menu.KBRemainObject.activeSelf);
			Assert.True(menu.KBRecievedObject.activeSelf);
		},
		"OnClose", "OnClose", "OnClose",
		// without a card the menu shows the shop shortcuts; then the user holds both cards, bought today
		(Action)(() =>
		{
			menu = UnityEngine.Object.FindObjectOfType<MiddleMenuScript>();
			shortcutWithoutCard = menu.FMPackageObject.activeSelf && menu.KBPackageObject.activeSelf;
			cash = Data.userinfo.cash;
			dungeonCost = Data.userinfo.dungeonCost;
			Data.dailyBonusInformation[CProductData.PRODUCT_TYPE.MONTHLY] = new DailyBonusInfo { product_type = CProductData.PRODUCT_TYPE.MONTHLY, bonus_expire = Data.Now.Date.AddDays(29), last_receive_date = DateTime.MinValue };
			Data.dailyBonusInformation[CProductData.PRODUCT_TYPE.MONTHLYKEY] = new DailyBonusInfo { product_type = CProductData.PRODUCT_TYPE.MONTHLYKEY, bonus_expire = Data.Now.Date.AddDays(14), last_receive_date = DateTime.MinValue };
		}),
		(Action)(() => { receiveShown = menu.FMRemainObject.activeSelf && menu.KBRemainObject.activeSelf && !menu.FMPackageObject.activeSelf; }),
		"OnFixedMonthlyReceive",
		(Action)(() => { crystals = Message(); }),
		"OnQuit",
		"OnFixedMonthlyKeyReceive",
		(Action)(() => { keys = Message(); }),
		"OnQuit",
		"show");
	}
}
