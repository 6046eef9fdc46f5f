using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CSDataLibrary;
using UnityEngine;
using Xunit;

// The scenario, tutorial, options, bug report and dev cheat jobs as a player types them into the host. A step is a host
// line, or an action run between two lines where the player's account is set up as the job needs (an uncleared stage,
// a new account).
[Collection("Game")]
public class ScenarioJobTests
{
	// The steps from the title on (the first-login tutorial question comes before the lobby); a blank line after an
	// action lets the game run until it waits again.
	sealed class Steps : TextReader
	{
		readonly Queue<object> m_Steps;
		public Steps(IEnumerable<object> steps) { m_Steps = new Queue<object>(steps); }
		public override string ReadLine()
		{
			if (m_Steps.Count == 0) return null;
			object step = m_Steps.Dequeue();
			if (!(step is Action)) return (string)step;
			((Action)step)();
			return "";
		}
	}

	/// <summary>A fresh launch on a fresh device, the steps from the title on, then the check while the session is up.
	/// For the tutorial question, which a launch asks once before the lobby: the next test finds the tutorial state as it was.</summary>
	static void PlayFromTitle(IEnumerable<object> steps, Action<string> check)
	{
		FieldInfo asked = typeof(WorldMapScript).GetField("bShowTutorial", BindingFlags.Static | BindingFlags.NonPublic);
		object askedBefore = asked.GetValue(null);
		bool noTutorialBefore = TutorialScript.bNoTutorial;
		asked.SetValue(null, false);
		TutorialScript.ResetTutorial();
		string device = Path.Combine(Path.GetTempPath(), "ScenarioJobTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		Resources.DataRoot = GameStart.DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		PlayerPrefsScript.DeleteAll();
		foreach (string counter in new[] { "itemIDGenerator", "runeIDGenerator", "heroIDGenerator", "mailIDGenerator" })
			typeof(UserDataManagerStandalone).GetField(counter, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0L);
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		// The web notice page of a launch's first lobby entry is not part of these jobs: seen.
		typeof(WorldMapScript).GetField("bOpendNotice", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
		StringWriter output = new StringWriter();
		try
		{
			GameHost.Run(new Steps(steps.Concat(new object[] { "quit" })), output);
			check(output.ToString());
		}
		finally
		{
			PlayerLoop.Clear();
			asked.SetValue(null, askedBefore);
			TutorialScript.bNoTutorial = noTutorialBefore;
			TutorialScript.ResetTutorial();
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

	/// <summary>The start to the lobby, then the steps (Lobby.Play: a show follows each action).</summary>
	static void Play(object[] steps, Action<string> check)
	{
		Lobby.Play(check, steps);
	}

	static string Between(string output, string from, string to)
	{
		int a = output.IndexOf(from, StringComparison.Ordinal);
		int b = output.IndexOf(to, a + 1, StringComparison.Ordinal);
		return output.Substring(a, (b < 0 ? output.Length : b) - a);
	}

	// A stage's pre and post scenes: a player who has not cleared stage 1-3 starts it from the party screen; the scenario
	// plays its narration and the first line by their times, stops on a line that waits for the player, a tap on the
	// screen moves on to the next line, which waits again, and the skip goes to the scene's last clip, the entry into the
	// battle with the party chosen (the stage's stamina is paid). The stage won for the first time, its post scene plays
	// before the result (the battle scene's stage entry and the scenario player, Host/BattleScenes.cs); its last line waits
	// for a tap, and the scene's end opens the result screen.
	[Fact]
	public void StagePreAndPostScenesPlayAroundTheBattle()
	{
		int stamina = 0;
		string waitingLine = "That was the last of them. On to the next road.";
		Play(new object[]
		{
			"SwitchTownToWorldMap",
			(Action)delegate
			{
				UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).clear = false;
				stamina = UserDataManager.Instance().userinfo.dungeonCost;
			},
			"click 1_3",
			"OnEnter",
			"OnEnterDungeon",
			"show",
			"tap",
			"show",
			"OnSkip",
			"show",
			(Action)delegate
			{
				// The battle HUD's auto toggle, on its start, marks the stage cleared (UIBattleHUD.OnClickedAutoSkill): the
				// first clear is set again.
				UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).clear = false;
				// The player watching the fight, frames until the post scene waits on its line; the monsters kept at 1 HP,
				// so the fight is won (a fair fight of 1-3 may be lost).
				for (int i = 0; i < 20000; i++)
				{
					GameObject label = GameObject.Find("SpeechLabel");
					if (label != null && label.GetComponent<UILabel>().text == waitingLine) break;
					foreach (PlayerController monster in UnityEngine.Object.FindObjectsOfType<PlayerController>())
						if (monster.CompareTag("Monster") && monster.characterInfo.HP > 1) monster.characterInfo.HP = 1;
					PlayerLoop.RunFrame();
				}
			},
			"tap",
			"show",
			"click CloseButton",
			"show",
		}, output =>
		{
			string entered = output.Substring(output.IndexOf("> OnEnterDungeon", StringComparison.Ordinal));
			string scene = Between(entered, "> show", "> show");
			Assert.Contains("PlayClip: Narraition, Narrator", entered);
			Assert.Contains("PlayClip: Speech, Wicula", entered);
			Assert.Contains("SpeechHeroName  [UILabel: \"Joker\"]", scene);
			int waiting = entered.IndexOf("SpeechLabel  [UILabel: \"Let it come. I am ready.\"]", StringComparison.Ordinal);
			Assert.InRange(waiting, 0, entered.IndexOf("PlayClip: Speech, Wicula, 1:H087403_wicula, 2:, 3:1_3_4", StringComparison.Ordinal));
			string tapped = Between(entered.Substring(entered.IndexOf("> show", StringComparison.Ordinal) + 1), "> show", "> OnSkip");
			Assert.Contains("SpeechHeroName  [UILabel: \"Wicula\"]", tapped);
			Assert.Contains("SpeechLabel  [UILabel: \"Then we go in together.\"]", tapped);
			Assert.DoesNotContain("loadScene: 001_Forest/Act01_Stage03", Between(entered, "> show", "> OnSkip"));

			Assert.Contains("loadScene: 001_Forest/Act01_Stage03", Between(output, "> OnSkip", "> show"));
			int cost = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).cost;
			Assert.Equal(stamina - cost, UserDataManager.Instance().userinfo.dungeonCost);
			Assert.Equal("Act01_Stage03", Application.loadedLevelName);

			int lastTap = output.LastIndexOf("> tap", StringComparison.Ordinal);
			string post = output.Substring(output.IndexOf("> OnSkip", StringComparison.Ordinal), lastTap - output.IndexOf("> OnSkip", StringComparison.Ordinal));
			Assert.Contains("PlayClip: Narraition, Narrator, 1:, 2:, 3:1_3_5", post);
			string postLine = Lobby.LastScreen(post);
			Assert.Contains("SpeechHeroName  [UILabel: \"Joker\"]", postLine);
			Assert.Contains("SpeechLabel  [UILabel: \"" + waitingLine + "\"]", postLine);
			Assert.DoesNotContain("Victory", postLine);
			Assert.DoesNotContain("PlayClip: GoWorld", post);
			Assert.Contains("PlayClip: GoWorld", output.Substring(lastTap));
			Assert.True(UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).clear);
			string result = Lobby.LastScreen(output);
			Assert.Contains("Victory  [UISprite", result);
			Assert.DoesNotContain("SpeechLabel", result);
		});
	}

	// A new account as the local manager would have it on the first day: level 1, no exp, two heroes, the first
	// stages not cleared. Set while the lobby asks its dev-mode tutorial question, before the town is shown.
	static void NewAccount()
	{
		UserDataManager manager = UserDataManager.Instance();
		manager.userinfo.level = 1;
		manager.userinfo.exp = 0;
		foreach (StageInfo stage in manager.worldInfos["DUNGEON_1_EASY"].stageInfos.Values) stage.clear = false;
		Party party = manager.GetParty(PARTY_TYPE.DUNGEON, 0);
		long[] keep = manager.charInfo.Keys.Where(id => id == manager.userinfo.leaderHeroID).Concat(
			manager.charInfo.Keys.Where(id => id != manager.userinfo.leaderHeroID && party.GetPartySlotArr().Contains(id))).Take(2).ToArray();
		foreach (long id in manager.charInfo.Keys.Except(keep).ToList()) manager.charInfo.Remove(id);
	}

	// The first steps on a new account: the lobby's tutorial question answered "play it", the town shows the guide's
	// first line, a tap on the screen the next one, which waits for the Adventure button (the screen tap is off); the
	// world map shows the last line and a tap closes the guide. The locks stay on meanwhile (inventory, friends).
	[Fact]
	public void NewAccountIsGuidedFromTheTownToTheWorldMap()
	{
		bool lockedInventory = false;
		WorldMapScript.ECurrentMenu menuAfterFriends = WorldMapScript.ECurrentMenu.Friend;
		PlayFromTitle(new object[]
		{
			"OnQuit",               // the download notice's OK
			"OnPushGuestStart",
			"OnQuit",               // the guest question's OK
			(Action)NewAccount,
			"OnQuit",               // the tutorial question's OK: the tutorial plays
			"show",
			"click NextTouch",
			"show",
			"click NextTouch",
			"OpenFriends",          // locked until stage 1-4 is cleared: the town stays
			(Action)delegate
			{
				string s;
				lockedInventory = TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out s);
				menuAfterFriends = WorldMapScript.currentMenu;
			},
			"SwitchTownToWorldMap",
			"show",
			"click NextTouch",
			"show",
			"OpenOptionMenu",
			"OnCoupon",             // no coupons during the tutorial
			"show",
		}, output =>
		{
			string first = Between(output, "> show", "> click NextTouch");
			Assert.Contains("[UILabel: \"Welcome to the town! I will show you the way.\"]", first);
			string second = Between(output.Substring(output.IndexOf("> click NextTouch", StringComparison.Ordinal)), "> show", "> click NextTouch");
			Assert.Contains("[UILabel: \"Tap Adventure to set out on your first journey.\"]", second);
			Assert.Contains("Banner  [UILabel: \"Go on an adventure\"]", second);
			Assert.DoesNotContain("NextTouch", second);
			Assert.Contains("Nothing on screen is named NextTouch", output);
			Assert.True(lockedInventory);
			Assert.Equal(WorldMapScript.ECurrentMenu.Town, menuAfterFriends);
			string map = Between(output, "> SwitchTownToWorldMap", "> click NextTouch");
			Assert.Contains("[UILabel: \"This is the world map. Your story begins at stage 1-1.\"]", map);
			Assert.False(TutorialScript.IsPlayingTutorial);
			string closed = output.Substring(output.LastIndexOf("> click NextTouch", StringComparison.Ordinal));
			Assert.DoesNotContain("Your story begins", closed.Substring(0, closed.IndexOf("> OpenOptionMenu", StringComparison.Ordinal)));
			Assert.Contains("Message  [UILabel: \"Not available during the tutorial.\"]", Lobby.LastScreen(output));
		});
	}

	// The skip: the same new account answers the tutorial question "no tutorial"; no guide shows and nothing is locked
	// (not even the crystal store, which the tutorial keeps locked).
	[Fact]
	public void NewAccountSkipsTheTutorial()
	{
		bool lockedInventory = true, lockedStore = true;
		WorldMapScript.ECurrentMenu menuAfterFriends = WorldMapScript.ECurrentMenu.Town;
		PlayFromTitle(new object[]
		{
			"OnQuit",
			"OnPushGuestStart",
			"OnQuit",
			(Action)NewAccount,
			"OnRetry",              // the tutorial question's cancel: no tutorial
			"OpenFriends",
			(Action)delegate
			{
				menuAfterFriends = WorldMapScript.currentMenu;
				string s;
				lockedInventory = TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out s);
				lockedStore = TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.CRYSTAL_STORE, out s);
			},
			"show",
		}, output =>
		{
			string town = Lobby.LastScreen(output);
			Assert.DoesNotContain("Tutorial", town);
			Assert.Null(GameObject.Find("Tutorial"));
			Assert.False(lockedInventory);
			Assert.False(lockedStore);
			Assert.Equal(WorldMapScript.ECurrentMenu.Friend, menuAfterFriends);
			Assert.False(TutorialScript.IsPlayingTutorial);
		});
	}

	// The options: the info tab shows the version; on the general tab the lowest quality and the chat toggle, on the
	// sound tab the music mute; OK keeps them in the player prefs and applies them. A second visit mutes the effects and
	// cancels: nothing is kept. The logout asks, then clears the world and goes back to the title.
	[Fact]
	public void OptionsAreKeptOnOkAndDroppedOnCancelThenLogout()
	{
		bool sfxMutedBeforeCancel = false;
		int qualityAfterOk = -1;
		// The options' cancel puts back the saved language, the device's (Korean) when none was saved: the next test
		// finds the language as it was.
		string languageBefore = Localization.language;
		try
		{
			Play(new object[]
			{
				"OpenOptionMenu",
				"show",
				"click Tab2",
				"click 0_Quality_Low",
				"click Chat",
				"click Tab1",
				"click BGMMute",
				"show",
				"Ok",
				(Action)delegate { qualityAfterOk = QualitySettings.GetQualityLevel(); },
				"OpenOptionMenu",
				"click Tab1",
				"click SFXMute",
				(Action)delegate { sfxMutedBeforeCancel = SoundManager.Instance().SFXMute; },
				"Cancel",
				"OpenOptionMenu",
				"OnLogout",
				"OnQuit",               // Yes
			}, output =>
			{
				string info = Between(output, "> show", "> click Tab2");
				Assert.Contains("GameVersion  [UILabel: \"" + GameVersion.MakeString() + "\"]", info);
				Assert.DoesNotContain("SoundPanel", info);
				string sound = Between(output, "> click BGMMute", "> Ok");
				Assert.Contains("BGMMute  [UIToggle: on]", sound);
				Assert.DoesNotContain("GeneralPanel", sound);

				Assert.Equal(0, qualityAfterOk);
				Assert.Equal(0, PlayerPrefsScript.GetInt("QualityLevel", -1));
				Assert.Equal(1, PlayerPrefsScript.GetInt("ChatToggleActive", 0));
				Assert.True(SoundManager.Instance().BGMMute);
				Assert.True(sfxMutedBeforeCancel);
				Assert.False(SoundManager.Instance().SFXMute);

				Assert.Contains("Loading scene 'Title'", output);
				Assert.Equal("Title", Application.loadedLevelName);
				Assert.Empty(UserDataManager.Instance().worldInfos);
			});
		}
		finally
		{
			Localization.language = languageBefore;
		}
	}

	// The bug report (dev mode): the button shoots the screen and opens the report, stopping the game; an empty message
	// sends nothing (the report stays open for the text); a typed one is posted with the build to the settings' reporter address (a listener on this
	// machine here), the answer "true" is a success and the report closes, the game going on.
	[Fact]
	public void BugReportIsPostedToTheReporterAddress()
	{
		string body = null;
		System.Net.HttpListener listener = new System.Net.HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:18332/bugreport/");
		listener.Start();
		System.Threading.Tasks.Task served = System.Threading.Tasks.Task.Run(() =>
		{
			System.Net.HttpListenerContext context = listener.GetContext();
			using (StreamReader reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
			byte[] answer = System.Text.Encoding.UTF8.GetBytes("true");
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		});
		try
		{
			Play(new object[]
			{
				"OnBugReport",
				"show",
				"click ReportSendButton",
				"text Crash after the boss",
				"click ReportSendButton",
				"show",
			}, output =>
			{
				Assert.Contains("MessageInput", Between(output, "> OnBugReport", "> click ReportSendButton"));
				Assert.True(served.Wait(10000));
				Assert.Contains("Crash after the boss", body);
				Assert.Contains(GameVersion.MakeString(), body);
				Assert.Contains("Success to send bug report.", output);
				Assert.DoesNotContain("ReportPanel", Lobby.LastScreen(output));
				Assert.Equal(1f, Time.timeScale);
			});
		}
		finally
		{
			listener.Close();
		}
	}

	// A dev cheat typed in the chat (dev mode): "/cheat hero VNUM STAR LEVEL x" is not sent as chat; the local manager's
	// TestSetup adds the hero, the user's data is read again and the game says so.
	[Fact]
	public void ChatCheatAddsAHeroInDevMode()
	{
		int heroes = 0;
		Play(new object[]
		{
			"OpenChatMenu",
			(Action)delegate { heroes = UserDataManager.Instance().charInfo.Count; },
			"text /cheat hero 92502 5 30 0",
			"click SendButton",
			"show",
		}, output =>
		{
			Dictionary<long, CharacterInformation> all = UserDataManager.Instance().charInfo;
			Assert.Equal(heroes + 1, all.Count);
			CharacterInformation added = all[all.Keys.Max()];
			Assert.Equal(92502, added.vnum);
			Assert.Equal(5, added.star_rate);
			Assert.Equal(30, added.level);
			Assert.Contains("Message  [UILabel: \"Cheatting! Go to lobby or retry login!!!\"]", Lobby.LastScreen(output));
			Assert.DoesNotContain("/cheat", Between(output, "> click SendButton", "> show"));
		});
	}

	// The rune cheat panel on the rune screen (dev mode): the attack type and the rare grade picked, the build asks the
	// local manager's TestSetup ("rune2", the type "atk", the grade "r", 10 of them), the runes are read again and the game
	// says so; leaving the panel counts them on the rune page. The item cheat panel has no caller (nothing opens
	// ItemCheatScript): its request ("itembuild" and the level, the set, item, grade and star codes) is made as the panel
	// makes it and gives the item it names.
	[Fact]
	public void RuneCheatPanelAddsRunesAndTheItemBuildCheatAnItem()
	{
		List<long> runes = null;
		int items = 0;
		Play(new object[]
		{
			"OpenRuneInventory",
			(Action)delegate { runes = UserDataManager.Instance().runeInfo.Keys.ToList(); },
			"click RuneCheatOpen",
			"click Rune2",
			"click RARE",
			"click RuneCheatBuild",
			"show",
			"OnQuit",               // the message's OK
			"click RuneCheatExit",
			"show",
			(Action)delegate
			{
				items = UserDataManager.Instance().newItemInfo.Count;
				UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().TestSetup("itembuild3", "CR", "RING", "H", "5", r => { }));
			},
		}, output =>
		{
			List<RuneInformation> added = UserDataManager.Instance().runeInfo.Values.Where(r => !runes.Contains(r.id)).ToList();
			Assert.Equal(10, added.Count);
			Assert.All(added, r => Assert.Equal(RUNE_TYPE.Rune2, r.itemType));
			Assert.All(added, r => Assert.Equal(RUNE_GRADE.RARE, r.grade));
			Assert.Contains("[UILabel: \"Cheatting! Go to lobby or retry login!!!\"]", Between(output, "> click RuneCheatBuild", "> OnQuit"));
			int free = UserDataManager.Instance().runeInfo.Values.Count(r => r.itemType == RUNE_TYPE.Rune2 && r.equip_char_id == 0);
			string page = Between(output, "> click RuneCheatExit", "> quit");
			Assert.Contains("Amount  [UILabel: \"" + free + "\"]", page);
			Assert.DoesNotContain("RuneCheatBuild", page);

			Assert.Equal(items + 1, UserDataManager.Instance().newItemInfo.Count);
			NewItemInformation item = UserDataManager.Instance().newItemInfo.Values.OrderBy(i => i.id).Last();
			Assert.Equal(ITEM_SET.SetCriRate, item.set_type);
			Assert.Equal(ITEM_TYPE.RING, item.itemType);
			Assert.Equal(ITEM_GRADE.HEROIC, item.grade);
			Assert.Equal(5, item.star_rate);
			Assert.Equal(3, item.level);
		});
	}

	// The inventory's help: its help button (named after the topic, "2_...") opens the inventory help at that topic,
	// the first of its two pages; the next-page button turns to the second, the close button closes the help.
	// The inventory screen has no such button yet, so the tap is made on the screen's handler with a button of that name.
	[Fact]
	public void InventoryHelpOpensAtItsTopicAndPages()
	{
		Play(new object[]
		{
			"OnOpenHeroInventory",
			(Action)delegate { UnityEngine.Object.FindObjectOfType<WorldInventoryScript>().OnHelp(new GameObject("2_Help")); },
			"show",
			"click Next",
			"show",
			"click CloseButton",
			"show",
		}, output =>
		{
			string first = Between(output, "> show", "> click Next");
			Assert.Contains("Help_INVENTORY", first);
			Assert.Contains("Page1  [UILabel: \"Feed other heroes to a hero to raise its level.\"]", first);
			Assert.Contains("PageCount  [UILabel: \"1 / 2\"]", first);
			Assert.DoesNotContain("Heroes you own are listed here", first);
			string second = Between(output, "> click Next", "> click CloseButton");
			Assert.Contains("Page2  [UILabel: \"Heroes in a party or locked cannot be used as material.\"]", second);
			Assert.Contains("PageCount  [UILabel: \"2 / 2\"]", second);
			Assert.DoesNotContain("Help_INVENTORY", Lobby.LastScreen(output));
		});
	}
}
