using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Printed;

// The world map, the stage entry panel, the hell stages, the comment boards, the special dungeons and the scenario
// replay, played from the lobby by typed lines.
[Collection("Game")]
public class WorldMapJobTests
{
	/// <summary>Plays the start and the lines, then the check; no exception is logged on the way but the skill texts'
	/// (the party panel's skill descriptions: skill_data's names are not in the form CSkillDesc splits, caught and logged
	/// by the game).</summary>
	static void Play(string lines, Action<string> check)
	{
		Lobby.Play(lines, output =>
		{
			NoExceptions(output);
			check(output);
		});
	}

	/// <summary>The same with steps (a step that sets the account up for a refusal).</summary>
	static void Play(Action<string> check, params object[] steps)
	{
		Lobby.Play(output =>
		{
			NoExceptions(output);
			check(output);
		}, steps);
	}

	static void NoExceptions(string output)
	{
		foreach (string block in output.Split(new[] { "[Exception]" }, StringSplitOptions.None).Skip(1))
		{
			string entry = block.Split(new[] { "\n\n" }, StringSplitOptions.None)[0];
			Assert.True(entry.Contains("CSkillDesc.GetSkillDesc"), "[Exception]" + entry);
		}
	}

	// The labels of that name in the screen, in order.
	static List<string> Labels(string screen, string name)
	{
		return Regex.Matches(screen, " " + name + "  \\[UILabel: \"([^\"]*)\"\\]").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
	}

	[Fact]
	public void WorldMapShowsTheFirstActsStagesAndLocksAndItsDifficultySwitches()
	{
		Play("SwitchTownToWorldMap\nshow\nclick HARD\nshow", output =>
		{
			string screen = Shown(output, 1);
			Assert.Contains(Label("actLabel", "Act 1: The Forest Road"), screen);
			Assert.Contains(Label("difficultyLabel", "Easy"), screen);
			// The open stages of act 1 are those the local manager lists (the table's rows); the acts without stages are closed.
			for (int stage = 1; stage <= 3; stage++)
				Assert.Contains("Stage" + stage + "  [TextMesh: \"1-" + stage + "\"]", screen);
			Assert.DoesNotContain("1-4", screen);
			Assert.Equal(4, Count(screen, "ConditionLabel  [TextMesh: \"Opens in a later update\"]"));
			// No chapter mission is known yet, so the chapter reward summary stays hidden.
			Assert.DoesNotContain("RewardSummary", screen);

			// The hard button rebuilds the map on hard: act 1 has its first stage only.
			string hard = Shown(output, 2);
			Assert.Contains(Label("difficultyLabel", "Hard"), hard);
			Assert.Contains("Stage1  [TextMesh: \"1-1\"]", hard);
			Assert.DoesNotContain("1-2", hard);
		});
	}

	[Fact]
	public void StageEntryPanelOpensTwoStagesInTurnWithEachDropsPopup()
	{
		Play("SwitchTownToWorldMap\nclick 1_2\nshow\n" +
			"click RewardSlot(Clone) #2\nshow\nclick CloseButton\n" +
			"click RewardSlot(Clone) #4\nshow\nclick CloseButton\n" +
			"click RewardSlot(Clone) #3\nshow\nclick CloseButton\n" +
			"click RewardSlot(Clone) #1\nshow\nclick CloseButton\n" +
			"click CloseButton\nshow\nclick 1_1\nshow", output =>
		{
			// Stage 1-2 (world_dungeon_proto 10102: 200 exp, 1000 gold), waves 10201/10202: one slot per monster kind
			// and level, bosses and elites first; drop list 10102: gold, a sword, a rune and a hero.
			string panel = Since(Shown(output, 1), "    EnterGamePanel");
			Assert.Contains(Label("StageNumber", "1-2"), panel);
			Assert.Contains(Label("StageTitle", "Goblin Camp"), panel);
			Assert.Contains(Label("Gold", "1000"), panel);
			Assert.Contains(Label("Exp", "200"), panel);
			Assert.Contains(Label("Difficulty", "Difficulty: Easy"), panel);
			Assert.Equal(3, Count(panel, "MonsterSlot(Clone)"));
			Assert.Contains(Label("displayName", "Goblin"), panel);
			Assert.Contains(Label("displayName", "Orc"), panel);
			Assert.Equal(4, Count(panel, "RewardSlot(Clone)  [UIButton: enabled]"));

			// The sword's popup lists the item's grades and sets, the hero's the exp chick as the drop row gives it, the
			// rune's rune table 1's grades and its eleven types.
			string item = Since(Shown(output, 2), "  ItemDropInfo(Clone)");
			Assert.Contains(Label("Name", "Sword"), item);
			Assert.Contains(Label("Grade", "Normal ~ Legend"), item);
			string hero = Since(Shown(output, 3), "  HeroPopup(Clone)");
			Assert.Contains(Label("Name", "Exp Chick"), hero);
			Assert.Contains(Label("Level", "LV. 1"), hero);
			Assert.DoesNotContain("ItemDropInfo(Clone)", Shown(output, 3));
			string rune = Since(Shown(output, 4), "  RuneDropInfo(Clone)");
			Assert.Contains(Label("Grade", "Normal ~ Legend"), rune);
			Assert.Equal(11, Count(rune, "TypeSlot(Clone)"));
			Assert.DoesNotContain("HeroPopup(Clone)", Shown(output, 4));
			// The gold's popup names the reward.
			string gold = Since(Shown(output, 5), "  EtcPopup(Clone)");
			Assert.Contains(Label("Title", "Gold"), gold);
			Assert.DoesNotContain("RuneDropInfo(Clone)", Shown(output, 5));

			// The panel's close button leaves it for the map, and the next stage's rail opens it for that stage.
			string closed = Shown(output, 6);
			Assert.DoesNotContain("EnterGamePanel", closed);
			Assert.DoesNotContain("RuneDropInfo(Clone)", closed);
			Assert.Contains("1_1  [UIButton: enabled]", closed);
			Assert.DoesNotContain("EtcPopup(Clone)", closed);
			string next = Since(Shown(output, 7), "    EnterGamePanel");
			Assert.Contains(Label("StageNumber", "1-1"), next);
			Assert.Contains(Label("StageTitle", "Forest Entrance"), next);
			Assert.Contains(Label("Gold", "500"), next);
		});
	}

	// The hell stage of act 1 (world_dungeon_proto 10121): the map's hell button, the act's hell mark (its one touch),
	// the hell list, the entry panel with the stage's rank and its comment board (the local manager sets both for hell).
	[Fact]
	public void HellStageEntryShowsItsRankAndItsCommentBoardTakesCommentsLikesAndDeletes()
	{
		string pages = string.Concat(Enumerable.Repeat("click ViewMoreBtn(Clone)\n", 10));
		Play("SwitchTownToWorldMap\nclick HELL\nshow\nclick 1_1\nshow\nclick ListBase(Clone)\nshow\n" +
			"click UserForumButton\nclick WriteButton\nshow\nOnQuit\n" +
			"click Comment\ntext Strong opener for the hell road\nclick WriteButton\n" + pages + "show\n" +
			"click LikeButton #1\nclick LikeButton\nshow\nOnQuit\n" +
			"click DeleteButton\nclick CloseButton\nclick UserForumButton\n" + pages + "show", output =>
		{
			string map = Shown(output, 1);
			Assert.Contains(Label("difficultyLabel", "Hell"), map);
			Assert.Contains("1_1  [UIButton: enabled]", map);
			Assert.DoesNotContain("1_2  [UIButton", map);
			// Acts 2 to 5 are closed to a new user: they show no hell mark.
			Assert.DoesNotContain("2_1  [UIButton", map);

			// The hell list of the act: its one stage, named by its waves.
			string list = Since(Shown(output, 2), "      HellDungeon");
			Assert.Contains(Label("Title", "Act 1: The Forest Road"), list);
			Assert.Equal(1, Count(list, "ListBase(Clone)  [UIButton: enabled]"));
			Assert.Contains(Label("dungeonTitle", "Forest Entrance"), list);

			// The entry panel: the stage on hell, its rank (the local manager's ten recommended players, 1 first) and the
			// board's button.
			string panel = Since(Shown(output, 3), "    EnterGamePanel");
			Assert.Contains(Label("StageNumber", "1-1"), panel);
			Assert.Contains(Label("Difficulty", "Difficulty: [Easy]"), panel);
			Assert.Contains("All  [UIToggle: on]", panel);
			Assert.Equal(10, Count(panel, "_Slot\n"));
			Assert.Contains("01_Slot\n", panel);
			Assert.Contains(Label("Name", "RecommendFriend1"), panel);
			Assert.Contains("UserForumButton  [UIButton: enabled]", panel);

			// An empty comment is refused.
			Assert.Contains(Label("Message", "Please write a comment."), Shown(output, 4));

			// The comment is posted under the player's name, last of the board's pages.
			string board = Since(Shown(output, 5), "      StageForum");
			List<string> names = Labels(board, "Name");
			List<string> contents = Labels(board, "Content");
			Assert.Equal("Strong opener for the hell road", contents.Last());
			Assert.Equal(Environment.UserName, names.Last());
			Assert.DoesNotContain("ViewMoreBtn(Clone)", board);
			int likes = int.Parse(Labels(board, "Like").First());

			// Another player's post takes a like; the player's own is refused.
			string liked = Shown(output, 6);
			Assert.Equal((likes + 1).ToString(), Labels(Since(liked, "      StageForum"), "Like").First());
			Assert.Contains(Label("Message", "You cannot rate your own comment."), liked);

			// The player's own post is deleted: the board opened again has one post less, and not the player's.
			string again = Since(Shown(output, 7), "      StageForum");
			Assert.Equal(contents.Count - 1, Labels(again, "Content").Count);
			Assert.DoesNotContain("Strong opener for the hell road", again);
		});
	}

	// The hero comment board, as the hero inventory opens it for the selected hero (Wicula): an empty comment is
	// refused, a comment is posted last of the pages, a vote of four stars counts one more voter.
	[Fact]
	public void HeroCommentBoardTakesCommentsAndVotes()
	{
		string pages = string.Concat(Enumerable.Repeat("click ViewMoreBtn(Clone)\n", 10));
		Play("OnOpenHeroInventory\nToUserForum\nshow\nclick WriteButton\nshow\nOnQuit\n" +
			"click Comment\ntext Good in every party\nclick WriteButton\n" + pages + "show\n" +
			"OpenEvaluation\nclick 4_Score\nshow\nOnEvaluation\nshow", output =>
		{
			string board = Since(Shown(output, 1), "    UserForum");
			Assert.Contains(Label("displayName", "Wicula"), board);
			string grade = Labels(board, "Grade").Single();
			Assert.Contains(Label("Message", "Please write a comment."), Shown(output, 2));

			string written = Since(Shown(output, 3), "    UserForum");
			Assert.Equal("Good in every party", Labels(written, "Content").Last());
			Assert.Equal(Environment.UserName, Labels(written, "Name").Last());

			// Four stars lit, then the vote: the grade is the new average.
			string vote = Since(Shown(output, 4), "      Evaluation");
			Assert.Equal(4, Count(vote, "On  [UISprite"));
			string voted = Since(Shown(output, 5), "    UserForum");
			Assert.DoesNotContain("Evaluation", voted);
			Assert.NotEqual(grade, Labels(voted, "Grade").Single());
			Assert.Matches("^\\(\\d+(\\.\\d+)?\\)$", Labels(voted, "Grade").Single());
		});
	}

	// The element acts (1..5) open today by the table's open days (world_dungeon_proto's open_day, Sunday 0).
	static List<int> PropActsOpenToday()
	{
		List<int> open = new List<int>();
		string[] rows = File.ReadAllLines(Path.Combine(GameStart.DataFolder(), "bundles", "table", "world_dungeon_proto.csv"));
		int dayColumn = Array.IndexOf(rows[0].Split(','), "open_day");
		foreach (string row in rows.Skip(1))
		{
			string[] cells = row.Split(',');
			if (cells[1] == "PROP" && cells[dayColumn].Split('/').Contains(((int)DateTime.Now.DayOfWeek).ToString()))
				open.Add(int.Parse(cells[2]));
		}
		return open;
	}

	static readonly string[] PropTabs = { "1_Fire", "2_Water", "3_Forest", "4_Light", "5_Dark" };
	static readonly string[] Shrines = { "Fire Shrine", "Water Shrine", "Forest Shrine", "Light Shrine", "Dark Shrine" };

	[Fact]
	public void ElementDungeonsOpenByDayAndAClosedOneUnlocksForAWhile()
	{
		List<int> open = PropActsOpenToday();
		int locked = Enumerable.Range(1, 5).First(act => !open.Contains(act));
		Play("OpenPropDungeon\nshow\nclick PropListBase(Clone)\nshow\nclick CloseButton\n" +
			"click " + locked + "_Lock\nOnRetry\nshow\nclick " + locked + "_Lock\nOnQuit\nclick " + PropTabs[locked - 1] + "\nshow\n" +
			"click " + PropTabs[open[0] - 1] + "\nshow", output =>
		{
			string screen = Shown(output, 1);
			for (int act = 1; act <= 5; act++)
				Assert.Equal(!open.Contains(act), screen.Contains(act + "_Lock  [UIButton"));
			// The first open act is chosen and lists its stage, which opens the entry panel.
			Assert.Contains(Label("dungeonTitle", Shrines[open[0] - 1]), screen);
			Assert.Contains(Label("StageNumber", open[0] + "-1"), Shown(output, 2));
			// Unlocking asks first; a no changes nothing.
			Assert.Contains(locked + "_Lock  [UIButton", Shown(output, 3));
			// A yes opens the act (for the local manager's two minutes): its lock is gone and its tab lists its stage.
			string unlocked = Shown(output, 4);
			Assert.DoesNotContain(locked + "_Lock  [UIButton", unlocked);
			Assert.Contains(Label("dungeonTitle", Shrines[locked - 1]), unlocked);
			Assert.NotNull(UserDataManager.Instance().GetStageInfo(WORLD_TYPE.PROP, locked, 1, DUNGEON_DIFFICULTY.EASY));
			// The tabs switch one at a time: the first act's tab, turned off by the unlocked one, lists its stage again.
			Assert.Contains(PropTabs[locked - 1] + "  [UIToggle: on]", unlocked);
			string back = Shown(output, 5);
			Assert.Contains(PropTabs[open[0] - 1] + "  [UIToggle: on]", back);
			Assert.Contains(PropTabs[locked - 1] + "  [UIToggle: off]", back);
			Assert.Contains(Label("dungeonTitle", Shrines[open[0] - 1]), back);
			Assert.DoesNotContain(Label("dungeonTitle", Shrines[locked - 1]), back);
		});
	}

	[Fact]
	public void UnlockingAnElementDungeonIsRefusedWithoutTheCrystals()
	{
		int locked = Enumerable.Range(1, 5).First(act => !PropActsOpenToday().Contains(act));
		Play(output =>
		{
			// (the step's own show is the first)
			Assert.Contains("Not enough crystals.", Shown(output, 2));
			Assert.Contains(locked + "_Lock  [UIButton", Shown(output, 3));
			Assert.Equal(299, UserDataManager.Instance().userinfo.cash);
		},
			"OpenPropDungeon",
			(Action)(() => UserDataManager.Instance().userinfo.cash = 299),   // the unlock costs 300 crystals
			"click " + locked + "_Lock",
			"show",
			"OnQuit",
			"show");
	}

	[Fact]
	public void SoulAndGoldenCatDungeonsListTheirStagesAndOpenTheEntryPanel()
	{
		Play("OpenSoulDungeon\nshow\nclick 3_Fire\nshow\nCloseEventDungeon\nOpenGoldenCat\nshow\nclick ListBase(Clone)\nshow", output =>
		{
			string soul = Shown(output, 1);
			Assert.Contains(Label("title", "Soul Dungeons"), soul);
			Assert.Contains(Label("soulCoinLabel", MyInfoScript.InsertComma(UserDataManager.Instance().userinfo.soulcoin)), soul);
			Assert.Contains(Label("dungeonTitle", "Soul Gate of Water"), soul);
			// The soul acts run Water, Forest, Fire, Dark, Light: the third tab is Fire's.
			Assert.Contains(Label("dungeonTitle", "Soul Gate of Fire"), Shown(output, 2));
			Assert.Contains(Label("dungeonTitle", "Golden Cat Den"), Shown(output, 3));
			// world_dungeon_proto 80101: 2000 gold.
			string panel = Since(Shown(output, 4), "    EnterGamePanel");
			Assert.Contains(Label("StageTitle", "Golden Cat Den"), panel);
			Assert.Contains(Label("Gold", "2000"), panel);
		});
	}

	[Fact]
	public void GuerillaAndHeroAdventDungeonsAreClosedByTheLocalManagersDates()
	{
		Play("OpenGuerillaDungeon\nshow\nOnQuit\nOpenHeroAdventDungeon\nshow", output =>
		{
			Assert.Contains(Label("Message", "This dungeon is closed."), Shown(output, 1));
			string advent = Shown(output, 2);
			Assert.Contains(Label("Message", "This dungeon is closed."), advent);
			Assert.DoesNotContain("HeroAdvent\n", advent);
			Assert.False(UserDataManager.Instance().IS_GUERILLA);
			Assert.False(UserDataManager.Instance().IS_HEROADVENT);
		});
	}

	[Fact]
	public void EnteringIsRefusedWithoutKeys()
	{
		Play(output =>
		{
			Assert.Contains(Label("Message", "Not enough keys."), Lobby.LastScreen(output));
			Assert.Equal(4, UserDataManager.Instance().userinfo.dungeonCost);
			Assert.DoesNotContain("loadScene: 001_Forest", output);
		},
			"SwitchTownToWorldMap",
			(Action)delegate
			{
				// Fewer keys than stage 1-2 costs (5), none coming back meanwhile.
				UserDataManager.Instance().userinfo.dungeonCost = 4;
				UserDataManager.Instance().userinfo.dungeonUpdateTS = UserDataManager.Instance().Now;
			},
			"click 1_2",
			"OnEnter",
			"OnEnterDungeon",
			"show");
	}

	// The scenario replay by its buttons: the prologue act has no scene; the next button turns to act 1, with the
	// play-all slot and stage 1-3's pre scene (1-3 is cleared); the scene's play button plays it (the entry into the
	// battle left out) and the skip goes back to the lobby; the replay opens again at act 1, and its close button closes it.
	[Fact]
	public void ScenarioReplayTurnsToAnActAndPlaysItsSceneByItsButtons()
	{
		Play("OpenMyInfoPopup\nOnScenarioReplay\nshow\nclick NextButton\nshow\nclick PlayButton\nshow\nOnSkip\n" +
			"OpenMyInfoPopup\nOnScenarioReplay\nshow\nclick CloseButton\nshow", output =>
		{
			string prologue = Since(Shown(output, 1), "  ScenarioReplayPanel(Clone)");
			Assert.Contains(Label("ActNumber", "Prologue"), prologue);
			Assert.DoesNotContain("ScenarioSlot(Clone)", prologue);
			Assert.DoesNotContain("PrevButton", prologue);

			string act = Since(Shown(output, 2), "  ScenarioReplayPanel(Clone)");
			Assert.Contains(Label("ActNumber", "Chapter 1 Act 1"), act);
			Assert.Contains(Label("ActTitle", "Act 1: The Forest Road"), act);
			Assert.Contains(Label("StageTitle", "Play all scenes"), act);
			Assert.Contains(Label("StageTitle", "Orc Chief's Den"), act);
			Assert.Equal(2, Count(act, "PlayButton  [UIButton"));
			Assert.Contains("PrevButton  [UIButton", act);

			string scene = Shown(output, 3);
			Assert.DoesNotContain("ScenarioReplayPanel(Clone)", scene);
			Assert.Contains(Label("SpeechHeroName", "Joker"), scene);
			Assert.Contains("PlayClip: Speech, Joker", output);
			string skipped = Since(output, "> OnSkip");
			Assert.Contains("loadScene: 000_WorldMap/WorldMap", skipped);
			Assert.DoesNotContain("loadScene: 001_Forest", output);

			Assert.Contains(Label("ActTitle", "Act 1: The Forest Road"), Shown(output, 4));
			Assert.DoesNotContain("ScenarioReplayPanel(Clone)", Shown(output, 5));
			Assert.Equal(0, PlayerPrefsScript.GetInt("ScenarioReplayLastAct", 0));
		});
	}
}
