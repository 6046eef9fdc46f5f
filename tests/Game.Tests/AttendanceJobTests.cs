using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Printed;

// Attendance, chapter-mission and login package jobs: the lobby session through the host; a step is a typed line or a tap (an
// Action run on the idle game, standing for a button the host cannot name or a change of the user's data before it).
[Collection("Game")]
public class AttendanceJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output, int fromEnd = 1) { return Lobby.Screen(output, fromEnd); }

	// The day's gold from the attendance table (book 1, day 1).
	static int DayOneGold() { return int.Parse(GameDataTable.Instance().GetAttendanceProto(1, 1).reward_value0); }

	[Fact]
	public void Attendance_LobbyShowsTheBeginnerThenTheDailyBoard_AndTheMenuReopensIt()
	{
		int gold = 0;
		Lobby.Play(output =>
		{
			string newbie = Screen(output, 4);
			Assert.Contains("NewbieAttendancePanel", newbie);
			Assert.Contains("remainDays  [UILabel: \"6\"]", newbie);
			Assert.Contains("Day1  [UISprite: 'stamp']", newbie);
			string board = Screen(output, 3);
			Assert.Contains("TitleLabel  [UILabel: \"Daily attendance\"]", board);
			Assert.Contains("AccumDay  [UILabel: \"1\"]", board);
			Assert.Contains("Icon  [UISprite: 'GOLD00']", board);
			Assert.Equal(1, Count(board, "Stemp  [UISprite: 'stamp']"));
			Assert.Contains("roundCountLabel  [UILabel: \"1\"]", board);
			Assert.Contains("Day1  [UISprite: 'combo_check']", board);
			Assert.DoesNotContain("Day2  [UISprite: 'combo_check']", board);
			Assert.DoesNotContain("AttendancePanel", Screen(output, 2));
			// the lobby's middle menu counts the book's days left (28 in book 1)
			Assert.Contains("AttandenceRemainLabel  [UILabel: \"27 more days of attendance\"]", Screen(output, 2));
			Assert.False(Data.attendanceInfomation.new_event);
			// the same day's board reopens from the menu and gives nothing more
			Assert.Contains("AccumDay  [UILabel: \"1\"]", Screen(output));
			Assert.Equal(gold, Data.userinfo.gold);
		},
		(Action)(() => { gold = Data.userinfo.gold; }),
		"OnClose",         // the beginner board's close
		"show",
		"OnClose",         // the daily board's close
		"show",
		"OpenAttendance",  // the lobby menu's attendance button
		"OnClose",         // the beginner board again
		"show");
	}

	[Fact]
	public void Attendance_ANewDaysRefreshGivesThatDaysRewardOnce()
	{
		int gold = 0, goldAfterNewDay = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(gold + DayOneGold(), goldAfterNewDay);
			Assert.Equal(goldAfterNewDay, Data.userinfo.gold);
			Assert.Contains("goldLabel  [UILabel: \"" + goldAfterNewDay.ToString("N0") + "\"]", Screen(output));
			Assert.Equal(Data.Now.Date, Data.attendanceInfomation.last_login.Date);
		},
		"OnClose", "OnClose",
		// the board was seen yesterday: the menu's board refreshes the attendance first
		(Action)(() => { gold = Data.userinfo.gold; Data.attendanceInfomation.last_login = Data.Now.AddDays(-1); }),
		"OpenAttendance",
		"OnClose", "OnClose",
		(Action)(() => { goldAfterNewDay = Data.userinfo.gold; }),
		"OpenAttendance",
		"OnClose", "OnClose",
		"show");
	}

	static ChapterMissionInformation Chapter() { return Data.GetCpaterRewardQuestCurrent(WORLD_TYPE.DUNGEON, 1, DUNGEON_DIFFICULTY.EASY); }

	// Stage 1-1 won and back on the map: the result fetched the chapter missions, and the map's chapter reward box (act 1,
	// easy) shows its button.
	static readonly string[] WonStage = { "SwitchTownToWorldMap", "click 1_1", "OnEnter", "OnEnterDungeon", "click CloseButton", "OnMap" };

	[Fact]
	public void ChapterMissions_TheMapsButtonShowsTheActsMissions_AndTheClaimGivesTheRewardOnce()
	{
		Lobby.Play(string.Join("\n", WonStage) + "\nclick ChapterButton\nshow\nclick RewardButton\nshow\n" +
			"OnCheckBtn\nclick ChapterButton\nclick RewardButton\nshow", output =>
		{
			string panel = Screen(output, 3);
			Assert.Contains("stageNameLabel  [UILabel: \"Act 1: The Forest Road - Easy\"]", panel);
			Assert.Equal(4, Count(panel, "Clear  [UISprite: 'mission_clear']"));
			Assert.Contains("Contents  [UILabel: \"Forest road\"]", panel);
			Assert.Contains("Face  [UITexture: 'h900301_orcchief']", panel);
			Assert.Contains("Amount  [UILabel: \"X 10000\"]", panel);
			Assert.Contains("RewardButton  [UIButton: enabled]", panel);
			Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", panel);
			// the local rule gives the first reward of the chapter (50 crystals) and finishes it
			string claimed = Screen(output, 2);
			Assert.Contains("questName  [UILabel: \"[Chapter missions]\"]", claimed);
			Assert.Contains("crystalLabel  [UILabel: \"10,000,050\"]", claimed);
			Assert.Equal(10000050, Data.userinfo.cash);
			Assert.Equal(QUEST_STATUS.FINISH, Chapter().status);
			// reopened by the button (the reward window's OK closed the panel), the claimed chapter's button stays off
			// and a tap gives nothing
			Assert.Contains("stageNameLabel", Screen(output));
			Assert.DoesNotContain("RewardButton  [UIButton: enabled]", Screen(output));
			Assert.Equal(10000050, Data.userinfo.cash);
		});
	}

	[Fact]
	public void ChapterMissions_ARewardOverTheKeyCapIsRefused()
	{
		List<object> steps = new List<object>(WonStage);
		steps.AddRange(new object[]
		{
			(Action)(() => { Data.userinfo.dungeonCost = 1995; }),
			"click ChapterButton",
			"click RewardButton",
			"show",
			"OnQuit"
		});
		Lobby.Play(output =>
		{
			Assert.Contains(Label("Message", "You cannot hold more keys."), Screen(output));
			Assert.Equal(1995, Data.userinfo.dungeonCost);
			Assert.Equal(QUEST_STATUS.COMPLETED, Chapter().status);
		}, steps.ToArray());
	}

	// After the boards the town offers the character package, sold for real money: its purchase goes through the game's
	// billing, which this device does not have, so it fails, nothing is granted and the popup stays until closed.
	[Fact]
	public void PackagePopup_AfterTheBoards_TheCharacterPackageIsRefusedUnpaid()
	{
		Lobby.Play("OnClose\nOnClose\nshow\nclick BuyButton\nshow\nOnQuit\nshow\nOnClose\nshow", output =>
		{
			Assert.Contains("CharacterPackagePurchasePopup", Screen(output, 4));
			Assert.Contains("BuyButton  [UIButton: enabled]", Screen(output, 4));
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_BuyFail") + "\"]", Screen(output, 3));
			Assert.Contains("CharacterPackagePurchasePopup", Screen(output, 2));
			Assert.DoesNotContain("CharacterPackagePurchasePopup", Screen(output));
			BuyGoodsInfo package = Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_1];
			Assert.Equal(0, package.buy_count);
			Assert.True(package.buy_enable);
			Assert.Equal(10000000, Data.userinfo.cash);
			Assert.Equal(16, Data.charInfo.Count);
		});
	}
}

