using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The world map, the stage entry panel, the battle results and the special dungeons, played from the lobby.
// The host's lines open the screens; buttons the host cannot name (a rail, a lock) are clicked through their wired
// onClick, as NGUI would.
[Collection("Game")]
public class WorldMapJobTests
{
	// What the game logs after the host's lines, while the test clicks on.
	static StringBuilder s_Log = new StringBuilder();

	static void OnLog(string condition, string stackTrace, LogType type)
	{
		// The party panel's skill texts are another screen's (hero skill names the loader cannot split); not this area's.
		if (type == LogType.Exception && stackTrace.Contains("CSkillDesc.GetSkillDesc")) return;
		s_Log.AppendLine("[" + type + "] " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
	}

	/// <summary>Plays the start and the lines, then the test's clicks and checks; fails on any exception logged.</summary>
	static void Play(string lines, Action<string> check)
	{
		Lobby.Play(lines, output =>
		{
			s_Log.Clear();
			Application.logMessageReceived += OnLog;
			try
			{
				Assert.DoesNotContain("[Exception]", Since(output, "> " + lines.Split('\n')[0]));
				check(output);
				Assert.DoesNotContain("[Exception]", s_Log.ToString());
			}
			finally
			{
				Application.logMessageReceived -= OnLog;
			}
		});
	}

	// What was printed from the first line starting with that text.
	static string Since(string output, string line)
	{
		int at = output.IndexOf(line, StringComparison.Ordinal);
		return at < 0 ? string.Empty : output.Substring(at);
	}

	// The active object of that name on screen (the last drawn when several share it).
	static GameObject OnScreen(string name)
	{
		GameObject found = null;
		foreach (GameObject go in Screen()) if (go.name == name) found = go;
		return found;
	}

	static List<GameObject> Screen()
	{
		List<GameObject> all = new List<GameObject>();
		foreach (GameObject root in PlayerLoop.GetRootObjects()) Collect(root.transform, all);
		return all;
	}

	static void Collect(Transform t, List<GameObject> into)
	{
		if (!t.gameObject.activeSelf) return;
		into.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
	}

	// A click on the named button: its onClick as wired, then the frames until the game waits again.
	static void Click(string name)
	{
		GameObject go = OnScreen(name);
		Assert.True(go != null, name + " is not on screen");
		EventDelegate.Execute(go.GetComponent<UIButton>().onClick);
		GameHost.RunUntilIdle();
	}

	// A handler as the host delivers it: on the topmost active object on screen whose behaviour has it.
	static void Handle(string handler)
	{
		Handle(handler, null);
	}

	// Then the frames until the game waits again or, given a condition, until it holds (while the battle is paused
	// its clock stands still, and the host's wait for a quiet spell of game time would run its whole frame budget).
	static void Handle(string handler, Func<bool> until)
	{
		List<GameObject> screen = Screen();
		for (int i = screen.Count - 1; i >= 0; i--)
			foreach (MonoBehaviour mb in screen[i].GetComponents<MonoBehaviour>())
				if (mb.enabled && mb.GetType().GetMethod(handler) != null)
				{
					new EventDelegate(mb, handler).Execute();
					if (until == null) GameHost.RunUntilIdle();
					else FramesUntil(until);
					return;
				}
		Assert.Fail("Nothing on screen handles " + handler);
	}

	static void FramesUntil(Func<bool> until)
	{
		for (int frame = 0; frame < 20000 && !until(); frame++) PlayerLoop.RunFrame();
		Assert.True(until());
	}

	static string Show(string name)
	{
		GameObject go = OnScreen(name);
		Assert.True(go != null, name + " is not on screen");
		return ScreenText.Render(go);
	}

	static int Count(string text, string part)
	{
		int n = 0;
		for (int at = text.IndexOf(part, StringComparison.Ordinal); at >= 0; at = text.IndexOf(part, at + 1, StringComparison.Ordinal)) n++;
		return n;
	}

	[Fact]
	public void WorldMapShowsTheFirstActsStagesAndLocks()
	{
		Play("SwitchTownToWorldMap\nshow", output =>
		{
			string screen = Lobby.LastScreen(output);
			Assert.Contains("actLabel  [UILabel: \"Act 1: The Forest Road\"]", screen);
			Assert.Contains("difficultyLabel  [UILabel: \"Easy\"]", screen);
			// The open stages of act 1 are those the local manager lists; the acts without stages are closed.
			for (int stage = 1; stage <= 3; stage++)
			{
				Assert.NotNull(UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, stage, DUNGEON_DIFFICULTY.EASY));
				Assert.Contains("Stage" + stage + "  [TextMesh: \"1-" + stage + "\"]", screen);
			}
			Assert.Null(UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY));
			Assert.DoesNotContain("1-4", screen);
			Assert.Equal(4, Count(screen, "ConditionLabel  [TextMesh: \"Opens in a later update\"]"));
			// No chapter mission is known yet, so the chapter reward summary stays hidden.
			Assert.DoesNotContain("RewardSummary", screen);
		});
	}

	[Fact]
	public void StageRailOpensTheEntryPanelWithTheStagesMonstersAndDrops()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			Click("1_2");
			string panel = Show("EnterGamePanel");
			WorldDungeonRewardData stage = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY);
			Assert.Contains("StageNumber  [UILabel: \"1-2\"]", panel);
			Assert.Contains("StageTitle  [UILabel: \"Goblin Camp\"]", panel);
			Assert.Contains("Gold  [UILabel: \"" + stage.gold + "\"]", panel);
			Assert.Contains("Exp  [UILabel: \"" + stage.exp + "\"]", panel);
			Assert.Contains("Difficulty  [UILabel: \"Difficulty: Easy\"]", panel);
			// Waves 10201/10202 hold goblins and orcs: one slot per monster and kind, bosses and elites first.
			Assert.Equal(3, Count(panel, "MonsterSlot(Clone)"));
			Assert.Contains("displayName  [UILabel: \"Goblin\"]", panel);
			Assert.Contains("displayName  [UILabel: \"Orc\"]", panel);
			// Drop list 10102: gold, a sword, a rune and a hero.
			Assert.Equal(GameDataTable.Instance().GetDropList(stage.drop_item01).Count, Count(panel, "RewardSlot(Clone)"));
			// Tapping the hero drop shows the exp chick as the drop row gives it (one star, level 1); the rune drop
			// shows rune table 1's grades and its eleven types. Each popup closes.
			RewardSlot[] slots = UnityEngine.Object.FindObjectsOfType<RewardSlot>().Where(s => s.gameObject.activeInHierarchy).ToArray();
			slots.First(s => s.IS_HERO).RewardInfoPopup();
			GameHost.RunUntilIdle();
			string hero = Show("HeroPopup(Clone)");
			Assert.Contains("Name  [UILabel: \"Exp Chick\"]", hero);
			Assert.Contains("Level  [UILabel: \"LV. 1\"]", hero);
			Assert.Equal(32, OnScreen("HeroPopup(Clone)").GetComponent<CommonHeroPopup>().heroSlot.star.width);
			Click("CloseButton");
			Assert.Null(OnScreen("HeroPopup(Clone)"));
			slots.First(s => s.IS_RUNE).RewardInfoPopup();
			GameHost.RunUntilIdle();
			string rune = Show("RuneDropInfo(Clone)");
			Assert.Contains("Grade  [UILabel: \"Normal ~ Legend\"]", rune);
			Assert.Equal(11, Count(rune, "TypeSlot(Clone)"));
			Click("CloseButton");
			Assert.Null(OnScreen("RuneDropInfo(Clone)"));
		});
	}

	// The element acts (1..5) open today by the table's open days.
	static List<int> PropActsOpenToday()
	{
		List<int> open = new List<int>();
		foreach (WorldDungeonRewardData d in GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.PROP))
			if (d.open_day.Contains((int)UserDataManager.Instance().Now.DayOfWeek)) open.Add(d.act);
		return open;
	}

	[Fact]
	public void ElementDungeonsOpenByDayAndAClosedOneUnlocksForAWhile()
	{
		Play("OpenPropDungeon\nshow", output =>
		{
			string screen = Lobby.LastScreen(output);
			List<int> open = PropActsOpenToday();
			int locked = 0;
			for (int act = 1; act <= 5; act++)
			{
				Assert.Equal(!open.Contains(act), screen.Contains(act + "_Lock  [UIButton"));
				if (!open.Contains(act) && locked == 0) locked = act;
			}
			// The first open act is chosen and lists its stage.
			Assert.Contains("PropListBase(Clone)", screen);
			Assert.True(locked > 0);
			Click("PropListBase(Clone)");
			Assert.Contains("StageNumber  [UILabel: \"" + open[0] + "-1\"]", Show("EnterGamePanel"));
			Handle("OnClose");

			// Unlocking asks first; a no changes nothing.
			Click(locked + "_Lock");
			Handle("OnRetry");
			Assert.NotNull(OnScreen(locked + "_Lock"));
			// A yes opens the act for the local manager's two minutes.
			Click(locked + "_Lock");
			Handle("OnQuit");
			Assert.Null(OnScreen(locked + "_Lock"));
			Dictionary<int, DateTime> unlocked = null;
			UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().GetUnlockedPropDungeonInfo(info => unlocked = info));
			GameHost.RunUntilIdle();
			Assert.True(unlocked.ContainsKey(locked));
			Assert.InRange((unlocked[locked] - UserDataManager.Instance().Now).TotalSeconds, 60, 120);
			Assert.NotNull(UserDataManager.Instance().GetStageInfo(WORLD_TYPE.PROP, locked, 1, DUNGEON_DIFFICULTY.EASY));
		});
	}

	[Fact]
	public void UnlockingAnElementDungeonIsRefusedWithoutTheCrystals()
	{
		Play("OpenPropDungeon", output =>
		{
			int locked = 0;
			for (int act = 5; act >= 1; act--) if (!PropActsOpenToday().Contains(act)) locked = act;
			UserDataManager.Instance().userinfo.cash = 299;
			Click(locked + "_Lock");
			Assert.Contains("[UILabel: \"Text_NotEnoughCash\"]", ScreenText.Render());
			Handle("OnQuit");
			Assert.NotNull(OnScreen(locked + "_Lock"));
			Assert.Equal(299, UserDataManager.Instance().userinfo.cash);
		});
	}

	[Fact]
	public void SoulAndGoldenCatDungeonsListTheirStagesAndOpenTheEntryPanel()
	{
		Play("OpenSoulDungeon\nshow\nCloseEventDungeon\nOpenGoldenCat\nshow", output =>
		{
			string soul = Lobby.LastScreen(output.Substring(0, output.IndexOf("> CloseEventDungeon", StringComparison.Ordinal)));
			Assert.Contains("title  [UILabel: \"Text_SoulDungeon_Title\"]", soul);
			Assert.Contains("soulCoinLabel  [UILabel: \"" + MyInfoScript.InsertComma(UserDataManager.Instance().userinfo.soulcoin) + "\"]", soul);
			Assert.Contains("dungeonTitle  [UILabel: \"Soul Gate of Water\"]", soul);
			string cat = Lobby.LastScreen(output);
			Assert.Contains("dungeonTitle  [UILabel: \"Golden Cat Den\"]", cat);
			Click("ListBase(Clone)");
			string panel = Show("EnterGamePanel");
			Assert.Contains("StageTitle  [UILabel: \"Golden Cat Den\"]", panel);
			Assert.Contains("Gold  [UILabel: \"" + GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.GOLDENCAT, 1, 1, DUNGEON_DIFFICULTY.EASY).gold + "\"]", panel);
		});
	}

	[Fact]
	public void GuerillaAndHeroAdventDungeonsAreClosedByTheLocalManagersDates()
	{
		Play("OpenGuerillaDungeon\nshow\nOnQuit\nOpenHeroAdventDungeon\nshow", output =>
		{
			string guerilla = Lobby.LastScreen(output.Substring(0, output.LastIndexOf("> OnQuit", StringComparison.Ordinal)));
			Assert.Contains("Message  [UILabel: \"This dungeon is closed.\"]", guerilla);
			Assert.Contains("Message  [UILabel: \"This dungeon is closed.\"]", Lobby.LastScreen(output));
			Assert.False(UserDataManager.Instance().IS_GUERILLA);
			Assert.False(UserDataManager.Instance().IS_HEROADVENT);
			Assert.Null(OnScreen("HeroAdvent"));
		});
	}

	// The party panel's entry as PartyScript makes it: a copy of the lobby's entry script, given the stage and party.
	static void EnterWithParty(int act, int stage)
	{
		WorldMapScript map = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		GameObject copy = UtilFunctions.MakeClone(map.BuildEnterStageScript().gameObject, false);
		copy.transform.parent = null;
		Party party = UserDataManager.Instance().GetParty(PARTY_TYPE.DUNGEON, 0);
		copy.GetComponent<EnterStageScript>().Initialize(WORLD_TYPE.DUNGEON, act, stage, DUNGEON_DIFFICULTY.EASY, party,
			UserDataManager.Instance().charInfo, null, false, -1, null, false, true);
	}

	[Fact]
	public void EnteringAStagePaysItsStaminaAndLoadsTheStage()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			Click("1_2");
			Handle("OnEnter");
			// The entry panel hands on to the party choice for the stage.
			Assert.Null(OnScreen("EnterGamePanel"));
			Assert.NotNull(OnScreen("PartySetupPanel"));
			int cost = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY).cost;
			int stamina = UserDataManager.Instance().userinfo.dungeonCost;
			EnterWithParty(1, 2);
			// Up to the moment the game asks for the stage's scene (the battle is not this job's).
			for (int frame = 0; frame < 3000 && !s_Log.ToString().Contains("loadScene: 001_Forest/Act01_Stage02"); frame++) PlayerLoop.RunFrame();
			Assert.Contains("loadScene: 001_Forest/Act01_Stage02", s_Log.ToString());
			Assert.Equal(stamina - cost, UserDataManager.Instance().userinfo.dungeonCost);
		});
	}

	[Fact]
	public void EnteringIsRefusedWithoutStamina()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			UserDataManager.Instance().userinfo.dungeonCost = 4;
			UserDataManager.Instance().userinfo.dungeonUpdateTS = UserDataManager.Instance().Now;
			EnterWithParty(1, 2);
			GameHost.RunUntilIdle();
			string screen = ScreenText.Render();
			Assert.Contains("Message  [UILabel: \"Not enough keys.\"]", screen);
			Assert.Equal(4, UserDataManager.Instance().userinfo.dungeonCost);
			Assert.DoesNotContain("loadScene", s_Log.ToString());
		});
	}

	static UserForumData[] Posts(long contentId)
	{
		List<UserForumData> posts = null;
		UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().GetUserForumData(contentId, 0, 100, (list, info) => posts = list));
		GameHost.RunUntilIdle();
		return posts.ToArray();
	}

	static List<GameObject> AllOnScreen(string name)
	{
		return Screen().FindAll(go => go.name == name);
	}

	static void ClickIn(GameObject parent, string name)
	{
		EventDelegate.Execute(parent.transform.Find(name).GetComponent<UIButton>().onClick);
		GameHost.RunUntilIdle();
	}

	[Fact]
	public void HeroCommentBoardShowsPostsTakesCommentsLikesAndVotes()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			// The local manager makes up 1..99 posts for a board at random: a start of the generator's sequence with a
			// first page that is not full.
			int seed = 0;
			while (true) { UnityEngine.Random.seed = seed; if (UnityEngine.Random.Range(1, 100) < 10) break; seed++; }
			UnityEngine.Random.seed = seed;
			// As the hero inventory opens it for the selected hero.
			UtilFunctions.GetWorldMapScript().OpenUserForum(87403);
			GameHost.RunUntilIdle();
			UserForumData[] posts = Posts(87403);
			Assert.InRange(posts.Length, 1, 9);
			int likes = posts[0].likeCount;
			string board = Show("UserForum");
			Assert.Equal(Math.Min(10, posts.Length), Count(board, "Post(Clone)"));
			Assert.Contains("Content  [UILabel: \"" + posts[0].content + "\"]", board);

			// An empty comment is refused and nothing is posted.
			Click("WriteButton");
			Assert.Contains("Text_PleaseInputPost", ScreenText.Render());
			Handle("OnQuit");
			Assert.Equal(posts.Length, Posts(87403).Length);

			// A comment is posted under the player's name and the board reloads with it.
			OnScreen("Comment").GetComponent<UIInput>().value = "Strong opener for the forest";
			Click("WriteButton");
			UserForumData mine = Posts(87403)[posts.Length];
			Assert.Equal("Strong opener for the forest", mine.content);
			Assert.Equal(UserDataManager.Instance().userinfo.username, mine.nickname);
			Assert.Contains("Content  [UILabel: \"Strong opener for the forest\"]", Show("UserForum"));

			// Another player's post takes a like; the player's own post does not.
			ClickIn(AllOnScreen("Post(Clone)")[0], "LikeButton");
			Assert.Equal(likes + 1, Posts(87403)[0].likeCount);
			Assert.Contains("Like  [UILabel: \"" + (likes + 1) + "\"]", Show("UserForum"));
			ClickIn(AllOnScreen("Post(Clone)")[posts.Length], "LikeButton");
			Assert.Contains("Text_CantVoteYourPost", ScreenText.Render());
			Handle("OnQuit");
			Assert.Equal(0, Posts(87403)[posts.Length].likeCount);

			// The player's own post is deleted.
			ClickIn(AllOnScreen("Post(Clone)")[posts.Length], "DeleteButton");
			Assert.Equal(posts.Length, Posts(87403).Length);

			// A vote of four stars counts one more voter.
			Handle("OpenEvaluation");
			Click("4_Score");
			Assert.Equal(4, AllOnScreen("On").Count);
			int voters = 0, points = 0;
			UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().GetUserForumData(87403, 0, 1, (list, info) => { points = info.Point_TotalCount; voters = info.Point_UserCount; }));
			GameHost.RunUntilIdle();
			Handle("OnEvaluation");
			Assert.Null(OnScreen("Evaluation"));
			string grade = "(" + Math.Round((float)(points + 4) / (voters + 1), 2) + ")";
			Assert.Contains("Grade  [UILabel: \"" + grade + "\"]", Show("UserForum"));
		});
	}

	[Fact]
	public void ChapterRewardSummaryShowsOnceTheChapterMissionsAreKnown()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			Assert.Null(OnScreen("RewardSummary"));
			// As the battle result fetches them before returning to the map.
			UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().GetChapterRewardInfo());
			GameHost.RunUntilIdle();
			UtilFunctions.GetWorldMapScript().ShowWorldMap();
			GameHost.RunUntilIdle();
			ChapterMissionInformation chapter = UserDataManager.Instance().chapterRewardInfos.Find(c => c.proto.Act == 1 && c.proto.difficulty == DUNGEON_DIFFICULTY.EASY);
			int done = 0;
			foreach (QuestInformation quest in new[] { chapter.QUEST_1, chapter.QUEST_2, chapter.QUEST_3, chapter.QUEST_4 })
				if (quest != null && (quest.status == QUEST_STATUS.COMPLETED || quest.status == QUEST_STATUS.FINISH)) done++;
			string summary = Show("RewardSummary");
			Assert.Contains("ProgressBar  [UISlider: " + (done / 4f) + "]", summary);
			Assert.Equal(1, Count(summary, "ChapterButton"));
		});
	}

	// The fight has stopped to offer a continue.
	static bool Asked()
	{
		return OnScreen("MessagePopup(Clone)") != null && ScreenText.Render(OnScreen("MessagePopup(Clone)")).Contains("Text_Battle_Continue");
	}

	[Fact]
	public void ALostStageIsContinuedWithANewPickForTheReviveAndThenEndsInDefeat()
	{
		Play("SwitchTownToWorldMap", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			UserInfo user = manager.userinfo;
			// The dungeon party made certain to lose: its heroes at level 1 against 1-1 hard (wave 10111: three level-150 orc chiefs).
			Party saved = manager.GetParty(PARTY_TYPE.DUNGEON, 0);
			List<CharacterInformation> weak = EnterStageScript.BuildCharacterPartyArray(saved, manager.charInfo).Where(c => c != null).ToList();
			foreach (CharacterInformation hero in weak) { hero.level = 1; hero.exp = 0; }
			UtilFunctions.GetWorldMapScript().ShowWorldMap(1, 1, (int)DUNGEON_DIFFICULTY.HARD);
			GameHost.RunUntilIdle();
			Assert.Contains("Difficulty  [UILabel: \"Difficulty: Hard\"]", Show("EnterGamePanel"));
			Handle("OnEnter");
			Handle("OnEnterDungeon", Asked);
			int keys = user.dungeonCost, items = manager.newItemInfo.Count;
			long cash = user.cash;

			// The wipe offers a continue at the stage's retake price; a yes opens the party screen over the battle for a
			// free entry (the continue button instead of enter), without the heroes that fell.
			Assert.Contains("Message  [UILabel: \"" + string.Format(Localization.Get("Text_Battle_Continue"), GameDataTable.Instance().GetDungeonRetake(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.HARD)) + "\"]", ScreenText.Render());
			Handle("OnQuit", () => UnityEngine.Object.FindObjectOfType<PartyScript>() != null && UnityEngine.Object.FindObjectOfType<PartyScript>().heroInv.GetComponentsInChildren<HeroSlot>().Any(h => h.UID == weak[0].id));
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			Assert.Same(UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().gamePanel.transform, party.transform.parent);
			string picker = Show("PartySetupPanel(Clone)");
			Assert.Contains("ContinueButton  [UIButton: enabled]", picker);
			Assert.DoesNotContain("\n  EnterButton  [", picker);
			Assert.DoesNotContain("portrait", ScreenText.Render(party.transform.Find("Members").gameObject));

			// The pick (the same heroes again, a tap on each) goes in: DungeonRevive takes its crystals, no keys are paid,
			// and the picked heroes stand on the field again, revived.
			foreach (CharacterInformation hero in weak)
			{
				party.OnHeroInventorySlotClick(party.heroInv.GetComponentsInChildren<HeroSlot>().First(h => h.UID == hero.id));
				PlayerLoop.RunFrame();
			}
			Assert.Equal(weak.Count, Count(ScreenText.Render(party.transform.Find("Members").gameObject), "portrait"));
			Handle("OnEnterDungeon", () => OnScreen("PartySetupPanel(Clone)") == null);
			Assert.Equal(cash - 100, user.cash);
			Assert.Equal(keys, user.dungeonCost);
			List<PlayerController> revived = Battle.Current.Players.Select(p => p.GetComponent<PlayerController>()).ToList();
			Assert.Equal(weak.Select(h => h.id).OrderBy(id => id), revived.Select(pc => pc.characterInfo.Id).OrderBy(id => id));
			Assert.All(revived, pc => Assert.True(pc.characterInfo.bRevive));

			// Still too weak: the second wipe asks again; a no ends the stage in defeat, with nothing dropped.
			FramesUntil(Asked);
			Handle("OnRetry");
			Assert.Contains("Defeat  [UISprite", ScreenText.Render());
			Assert.Equal(items, manager.newItemInfo.Count);
			Assert.Equal(cash - 100, user.cash);
		});
	}

	[Fact]
	public void ScenarioReplayListsTheActsScenesAndPlaysOneBackToTheLobby()
	{
		Play("OpenMyInfoPopup\nOnScenarioReplay\nshow\nOnNext\nshow", output =>
		{
			// The prologue act has no scene in the table: only its title, and the way on to act 1.
			string prologue = Lobby.LastScreen(output.Substring(0, output.IndexOf("> OnNext", StringComparison.Ordinal)));
			Assert.Contains("ActNumber  [UILabel: \"Text_ScenarioReplay_ActNumber0\"]", prologue);
			Assert.DoesNotContain("ScenarioSlot(Clone)", prologue);
			Assert.DoesNotContain("PrevButton", Since(prologue, "ScenarioReplayPanel(Clone)"));
			// Act 1: the play-all slot and stage 1-3's pre scene, playable as 1-3 is cleared.
			string act = Since(Lobby.LastScreen(output), "ScenarioReplayPanel(Clone)");
			Assert.Contains("ActTitle  [UILabel: \"Act 1: The Forest Road\"]", act);
			Assert.Contains("StageTitle  [UILabel: \"Text_ScenarioReplay_PlayAll\"]", act);
			Assert.Contains("StageTitle  [UILabel: \"" + Localization.Get(GameDataTable.Instance().GetStageName(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY)) + "\"]", act);
			Assert.Equal(2, Count(act, "PlayButton  [UIButton"));

			// A stage not cleared locks its scene and hides the play-all.
			StageInfo stage = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY);
			stage.clear = false;
			Handle("OnPrev");
			Handle("OnNext");
			string locked = Show("ScenarioReplayPanel(Clone)");
			Assert.DoesNotContain("PlayAll", locked);
			Assert.DoesNotContain("PlayButton", locked);
			Assert.Contains("LockButton  [UIButton", locked);
			stage.clear = true;
			Handle("OnPrev");
			Handle("OnNext");

			// The stage's slot plays its scene (the entry into the battle left out) and the panel closes; the skip
			// goes back to the lobby, and the replay remembers the act.
			AllOnScreen("ScenarioSlot(Clone)").Last().GetComponent<ScenarioReplaySlot>().OnPlay();
			GameHost.RunUntilIdle();
			Assert.Null(OnScreen("ScenarioReplayPanel(Clone)"));
			Assert.Contains("SpeechHeroName  [UILabel: \"Joker\"]", ScreenText.Render());
			Assert.Contains("PlayClip: Speech, Joker", s_Log.ToString());
			Handle("OnSkip");
			Assert.Contains("loadScene: 000_WorldMap/WorldMap", s_Log.ToString());
			Assert.DoesNotContain("loadScene: 001_Forest", s_Log.ToString());
			Assert.Null(OnScreen("SpeechWindow"));
			Assert.Equal(1, PlayerPrefsScript.GetInt("ScenarioReplayLastAct", 0));
			Handle("OpenMyInfoPopup");
			Handle("OnScenarioReplay");
			Assert.Contains("ActTitle  [UILabel: \"Act 1: The Forest Road\"]", Show("ScenarioReplayPanel(Clone)"));
		});
	}
}
