using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Printed;

// Event jobs: the lobby session through the host, played by typed lines; the checks read the printed screens and the
// user's data. The event table holds a bingo (the lobby's front event, opened by the middle menu's OnEvent), a challenge
// and a lucky-number board (opened from the lobby by OpenEventChallenge and OpenEventBoard). The local manager counts an
// event's stage-clear triggers from the user's cleared stages (act 1 is cleared from the start).
[Collection("Game")]
public class EventJobTests
{
	// The attendance boards and the package offer the lobby opens at the start.
	const string LobbyPopupsClosed = "OnClose\nOnClose\nOnClose\n";

	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output, int fromEnd = 1) { return Lobby.Screen(output, fromEnd); }

	// The mails an event's rewards sent (by the table's mail text), oldest first.
	static List<MailInformation> Mails(string mailText)
	{
		return Data.mailInfos.Values.Where(m => m.title == mailText).OrderBy(m => m.id).ToList();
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

	static string Period(string start, string end)
	{
		return "Date  [UILabel: \"" + Convert.ToDateTime(start) + "~\\n" + Convert.ToDateTime(end) + "\"]";
	}

	[Fact]
	public void Bingo_OpensFromTheLobbysEventButton_AndAFinishedCellsRewardGoesToTheMailboxOnce()
	{
		Lobby.Play(LobbyPopupsClosed + "OnEvent\nshow\nclick N5\nshow\nclick PopupClose\nclick RewardN1\nshow\nOnQuit\nshow\nclick H1\nOnQuit\nclick H1\nclick RewardN1\nshow", output =>
		{
			// the event table's bingo is the lobby's front event; its cells count the user's cleared stages
			Assert.Equal("BINGO_1", Data.activateEventInfos[0].EventID);
			string board = Screen(output, 5);
			Assert.Contains("EventBingoPanel", board);
			Assert.Contains(Period("2016-01-01 00:00:00", "2099-12-31 23:59:59"), board);
			Assert.Contains("Count  [UILabel: \"1/1\"]", Slot(board, "N1"));
			Assert.Contains("RewardN1  [UIButton: enabled]", Slot(board, "N1"));
			Assert.Contains("Amount  [UILabel: \"X 1000\"]", Slot(board, "N1"));
			Assert.Contains("Count  [UILabel: \"0/1\"]", Slot(board, "N5"));        // act 2 is not cleared
			Assert.DoesNotContain("RewardN5", Slot(board, "N5"));
			Assert.Contains("H1  [UIButton: enabled]", board);                     // the first row is complete
			Assert.Contains("Count  [UILabel: \"2/3\"]", Slot(board, "V1"));
			Assert.DoesNotContain("V1  [UIButton: enabled]", board);
			// an unfinished cell opens its details
			string details = Screen(output, 4);
			Assert.Contains("Title  [UILabel: \"Adventure (Easy)\"]", Slot(details, "Popup"));
			Assert.Contains("Count  [UILabel: \"0/1\"]", Slot(details, "Popup"));
			Assert.Contains("Description  [UILabel: \"Easy Adventure 2-1 1 time(s) clear \\n\\nClear the stage in Easy mode.\"]", details);
			Assert.Contains("RewardText  [UILabel: \"1000 gold\"]", details);
			// the cell's claim: the message, then the cell stamped
			Assert.Contains("Message  [UILabel: \"The reward has been sent to your mailbox.\"]", Screen(output, 3));
			string after = Screen(output, 2);
			Assert.Contains("Clear  [UISprite: 'bingo_clear']", Slot(after, "N1"));
			Assert.DoesNotContain("RewardN1", Slot(after, "N1"));
			Assert.Contains("RewardN2  [UIButton: enabled]", Slot(after, "N2"));
			// the row's claim; a second tap on the taken row and on the taken cell give nothing more
			Assert.Contains("Nothing on screen is named RewardN1", output);
			string last = Screen(output);
			Assert.Contains("Clear  [UISprite: 'bingo_clear']", Slot(last, "H1"));
			Assert.DoesNotContain("H1  [UIButton: enabled]", last);
			Assert.DoesNotContain("MessagePopup", last);
			List<MailInformation> mails = Mails("Text_EVENT_Mail_BINGO");
			Assert.Equal(2, mails.Count);
			Assert.Equal(CSDataLibrary.REWARD_TYPE.GOLD, mails[0].rewards[0].reward);
			Assert.Equal("1000", mails[0].rewards[0].value0);
			Assert.Equal("5000", mails[1].rewards[0].value0);
		});
	}

	// The challenge: a finished step's reward goes to the mailbox and opens the next step; the tier's bonus; the next tier.
	[Fact]
	public void Challenge_OpensFromTheLobby_StepsRewardsGoToTheMailbox_AndOpenTheNextTier()
	{
		Lobby.Play(LobbyPopupsClosed + "OpenEventChallenge\nshow\nclick Receive1\nshow\nOnQuit\nshow\nclick Receive2\nOnQuit\nclick Receive3\nOnQuit\nclick Additional\nOnQuit\nshow\nclick Hard\nshow", output =>
		{
			string open = Screen(output, 5);
			Assert.Contains("Title  [UILabel: \"Challenge\"]", open);
			Assert.Contains(Period("2016-01-01 00:00:00", "2099-12-31 23:59:59"), open);
			Assert.Contains("Normal  [UIButton: enabled]", open);
			Assert.DoesNotContain("Hard  [UIButton: enabled]", open);
			// step 1 (stage 1-1, cleared) is claimable; steps 2 and 3 wait for the reward of the step before
			Assert.Contains("StepCount  [UILabel: \"Step 1\"]", Slot(open, "Step1"));
			Assert.Contains("Current  [UILabel: \"1\"]", Slot(open, "Step1"));
			Assert.Contains("Amount  [UILabel: \"X 1000\"]", Slot(open, "Step1"));
			Assert.Contains("Receive1  [UIButton: enabled]  [UILabel: \"Get reward\"]", Slot(open, "Step1"));
			Assert.Contains("LockedDesc  [UILabel: \"Step 1's reward opens this step.\"]", Slot(open, "Step2"));
			Assert.DoesNotContain("Receive2", Slot(open, "Step2"));
			Assert.Contains("Enable  [UILabel: \"50 crystals\"]", Slot(open, "Additional"));
			Assert.Contains("Message  [UILabel: \"The reward has been sent to your mailbox.\"]", Screen(output, 4));
			string stepOne = Screen(output, 3);
			Assert.Contains("Stamp  [UISprite: 'event_clear']", Slot(stepOne, "Step1"));
			Assert.DoesNotContain("Receive1", stepOne);
			Assert.Contains("Receive2  [UIButton: enabled]", Slot(stepOne, "Step2"));
			// the three steps and the tier's bonus taken: the hard tier opens, its first step claimable
			string normalDone = Screen(output, 2);
			Assert.Contains("Hard  [UIButton: enabled]", normalDone);
			Assert.Contains("HardNew  [UISprite: 'icon_new']", normalDone);
			Assert.Equal(3, Count(normalDone, "Stamp  [UISprite: 'event_clear']"));
			Assert.DoesNotContain("Additional  [UIButton: enabled]", normalDone);
			string hard = Screen(output);
			Assert.Contains("Enable_Label  [UILabel: \"Hard\"]", hard);
			Assert.Contains("StepCount  [UILabel: \"Step 4\"]", Slot(hard, "Step1"));
			Assert.Contains("Title  [UILabel: \"Adventure (Hard)\"]", Slot(hard, "Step1"));
			Assert.Contains("Receive1  [UIButton: enabled]", Slot(hard, "Step1"));
			Assert.Contains("LockedDesc  [UILabel: \"Step 4's reward opens this step.\"]", Slot(hard, "Step2"));
			Assert.Contains("Disable  [UILabel: \"100 crystals\"]", hard);
			List<MailInformation> mails = Mails("Text_EVENT_Mail_CHALLENGE");
			Assert.Equal(new[] { "1000", "2000", "3000", "50" }, mails.Select(m => m.rewards[0].value0).ToArray());
			Assert.Equal(CSDataLibrary.REWARD_TYPE.CASH, mails[3].rewards[0].reward);
		});
	}

	// What the challenge refuses: a locked step has no reward button and no details, a tier not reached and a bonus not
	// earned do not answer a tap; an open step not yet done shows its details (stage 2-1: 0 of 1).
	[Fact]
	public void Challenge_Rules_LockedStepsTiersAndBonusesNotEarnedGiveNothing()
	{
		Lobby.Play(LobbyPopupsClosed + "OpenEventChallenge\nclick Receive2\nclick Step2\nclick Hard\nshow\n" +
			"click Receive1\nOnQuit\nclick Receive2\nOnQuit\nclick Receive3\nOnQuit\nclick Hard\nclick Receive1\nOnQuit\nclick Step2\nshow\nclick PopupClose\nclick Additional\nclick Hell\nshow", output =>
		{
			Assert.Contains("Nothing on screen is named Receive2", output);
			string first = Screen(output, 3);
			Assert.DoesNotContain("Popup", first);
			Assert.Contains("Enable_Label  [UILabel: \"Normal\"]", first);
			Assert.Contains("StepCount  [UILabel: \"Step 1\"]", Slot(first, "Step1"));
			// step 5: open (step 4 taken) but not done; its details
			string details = Screen(output, 2);
			Assert.Contains("Current  [UILabel: \"0\"]", Slot(details, "Step2"));
			Assert.DoesNotContain("Receive2", Slot(details, "Step2"));
			Assert.Contains("Title  [UILabel: \"Adventure (Easy)\"]", Slot(details, "Popup"));
			Assert.Contains("Summary  [UILabel: \"Easy Adventure 2-1 1 time(s) clear \"]", Slot(details, "Popup"));
			Assert.Contains("Total  [UILabel: \"1\"]", Slot(details, "Popup"));
			Assert.Contains("RewardText  [UILabel: \"20 crystals\"]", Slot(details, "Popup"));
			// the hard bonus (steps 4 to 6) is not earned and the hell tier is not reached: still the hard tier
			string last = Screen(output);
			Assert.DoesNotContain("Popup", last);
			Assert.Contains("Enable_Label  [UILabel: \"Hard\"]", last);
			Assert.DoesNotContain("MessagePopup", last);
			Assert.Equal(4, Mails("Text_EVENT_Mail_CHALLENGE").Count);     // steps 1 to 4
		});
	}

	// The lucky-number board: the finished mission gives its chances; a chance opens a card, whose prize goes to the mailbox.
	[Fact]
	public void LuckyNumber_OpensFromTheLobby_AChanceOpensACardAndItsPrizeGoesToTheMailbox()
	{
		Lobby.Play(LobbyPopupsClosed + "OpenEventBoard\nshow\nclick BOARD_03\nshow", output =>
		{
			string open = Screen(output, 2);
			Assert.Contains("Title  [UILabel: \"Lucky number\"]", open);
			Assert.Contains(Period("2016-01-01 00:00:00", "2099-12-31 23:59:59"), open);
			Assert.Contains("Mission1  [UILabel: \"Easy Adventure 1-1 1 time(s) clear : 2 chance(s)\"]", open);
			Assert.Contains("Mission1Count  [UILabel: \"1\"]", open);
			Assert.Contains("Mission2Count  [UILabel: \"0\"]", open);                // stage 2-1 is not cleared
			Assert.Contains("Left  [UILabel: \"2\"]", open);
			Assert.Contains("Used  [UILabel: \"0\"]", open);
			Assert.Equal(6, Count(open, "Number  [UILabel:"));                      // one card for each prize
			Assert.DoesNotContain("Front", open);
			string after = Screen(output);
			Assert.Contains("Left  [UILabel: \"1\"]", after);
			Assert.Contains("Used  [UILabel: \"1\"]", after);
			Assert.Contains("Front", Slot(after, "BOARD_03"));
			Assert.DoesNotContain("Number", Slot(after, "BOARD_03"));
			Assert.Equal(1, Count(after, "Front"));
			// the prize shown is the one mailed
			List<MailInformation> mails = Mails("Text_EVENT_Mail_BOARD");
			Assert.Single(mails);
			RewardInfo prize = mails[0].rewards[0];
			string unit = prize.reward == CSDataLibrary.REWARD_TYPE.GOLD ? "gold" : "crystals";
			Assert.Contains("RewardText  [UILabel: \"" + prize.value0 + " " + unit + "\"]", Slot(after, "BOARD_03"));
		});
	}

	// Without a chance a card is refused with the message; an opened card is not opened again; prizes are not drawn twice.
	[Fact]
	public void LuckyNumber_Rules_NoChanceLeftAndAnOpenedCardAreRefused()
	{
		Lobby.Play(LobbyPopupsClosed + "OpenEventBoard\nclick BOARD_01\nclick BOARD_01\nclick BOARD_02\nclick BOARD_04\nshow\nOnQuit\nshow", output =>
		{
			string refused = Screen(output, 2);
			Assert.Contains("Message  [UILabel: \"You have no chance left.\"]", refused);
			Assert.Contains("Left  [UILabel: \"0\"]", refused);
			Assert.Contains("Used  [UILabel: \"2\"]", refused);
			Assert.Contains("Number  [UILabel: \"4\"]", Slot(refused, "BOARD_04"));
			Assert.Equal(2, Count(refused, "Front"));
			List<MailInformation> mails = Mails("Text_EVENT_Mail_BOARD");
			Assert.Equal(2, mails.Count);
			Assert.NotEqual(mails[0].rewards[0].value0 + mails[0].rewards[0].reward, mails[1].rewards[0].value0 + mails[1].rewards[0].reward);
			Assert.DoesNotContain("MessagePopup", Screen(output));
		});
	}

	// The middle menu's monthly card opens the shop's package page, which lists the card; it is sold for real money and
	// its purchase is refused (this device has no billing), so the user holds no card: the receive handlers give no
	// crystals or keys.
	[Fact]
	public void MonthlyCards_TheCardIsRefusedUnpaid_AndWithoutACardTheMiddleMenusReceiveGivesNothing()
	{
		Lobby.Play(LobbyPopupsClosed + "OnFixedMonthlyPurchase\nshow\nclick BuyButton #1\nclick OkButton\nshow\nOnQuit\n" +
			"OnFixedMonthlyReceive\nOnFixedMonthlyKeyReceive\nshow", output =>
		{
			string page = Screen(output, 3);
			Assert.Contains("Package  [UIToggle: on]", page);
			Assert.Contains("Name  [UILabel: \"Monthly Card\"]\n          CashPrice  [UILabel: \"5,500\"]", page);
			string refused = Screen(output, 2);
			Assert.Contains("BuyPopupPolicy\n      Title  [UILabel: \"Monthly Card\"]", refused);
			Assert.Contains(Label("Message", Localization.Get("Text_CrystalShop_BuyFail")), refused);
			Assert.DoesNotContain("[OnPurchaseItemOk]", output);
			Assert.False(Data.limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.MONTHLY));
			string screen = Screen(output);
			Assert.DoesNotContain("MessagePopup", screen);
			Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", screen);
			Assert.Equal(10000000, Data.userinfo.cash);
			Assert.Equal(Data.userinfo.maxKey, Data.userinfo.dungeonCost);
			Assert.DoesNotContain(Data.dailyBonusInformation.Values, d => !d.BONUS_EXPIRED);
		});
	}

}
