using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CSDataLibrary;
using UnityEngine;
using Xunit;
using static Printed;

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

	// A stage's pre and post scenes: a player who has not cleared stage 1-3 starts it from the party screen; the scenario
	// plays its narration and the first line by their times, stops on a line that waits for the player, a tap on the
	// screen moves on to the next line, which waits again, and the skip goes to the scene's last clip, the entry into the
	// battle with the party chosen (the stage's keys are paid). The stage won for the first time, its post scene plays
	// before the result (the battle scene's stage entry and the scenario player, Host/BattleScenes.cs); its last line waits
	// for a tap, and the scene's end opens the result screen.
	[Fact]
	public void StagePreAndPostScenesPlayAroundTheBattle()
	{
		string waitingLine = "That was the last of them. On to the next road.";
		// The local manager's stages are all cleared: the first clear of 1-3 is set up.
		Action unclear = () => UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).clear = false;
		Play(new object[]
		{
			"SwitchTownToWorldMap",
			unclear,
			"click 1_3",
			"OnEnter",
			"OnEnterDungeon",
			"show",
			"tap",
			"show",
			"OnSkip",
			(Action)delegate
			{
				// The battle HUD's speed and auto toggles, on its start, mark the stage cleared (UIBattleHUD): set again.
				unclear();
				// The player watching the fight, frames until the post scene waits on its line; the monsters kept at 1 HP,
				// as a fair fight of 1-3 is lost by the new account's heroes.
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
			Assert.Contains(Label("SpeechHeroName", "Joker"), scene);
			int waiting = entered.IndexOf(Label("SpeechLabel", "Let it come. I am ready."), StringComparison.Ordinal);
			Assert.InRange(waiting, 0, entered.IndexOf("PlayClip: Speech, Wicula, 1:H087403_wicula, 2:, 3:1_3_4", StringComparison.Ordinal));
			string tapped = Between(entered.Substring(entered.IndexOf("> show", StringComparison.Ordinal) + 1), "> show", "> OnSkip");
			Assert.Contains(Label("SpeechHeroName", "Wicula"), tapped);
			Assert.Contains(Label("SpeechLabel", "Then we go in together."), tapped);
			Assert.DoesNotContain("loadScene: 001_Forest/Act01_Stage03", Between(entered, "> show", "> OnSkip"));

			Assert.Contains("loadScene: 001_Forest/Act01_Stage03", Between(output, "> OnSkip", "> show"));
			UserInfo user = UserDataManager.Instance().userinfo;
			Assert.Equal(user.maxKey - 5, user.dungeonCost);

			int lastTap = output.LastIndexOf("> tap", StringComparison.Ordinal);
			string post = output.Substring(output.IndexOf("> OnSkip", StringComparison.Ordinal), lastTap - output.IndexOf("> OnSkip", StringComparison.Ordinal));
			Assert.Contains("PlayClip: Narraition, Narrator, 1:, 2:, 3:1_3_5", post);
			string postLine = Lobby.Screen(output, 3);   // the step's show
			Assert.Contains(Label("SpeechHeroName", "Joker"), postLine);
			Assert.Contains(Label("SpeechLabel", waitingLine), postLine);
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
	// world map shows the last line and a tap closes the guide. The locks stay on meanwhile (friends, the inventory).
	[Fact]
	public void NewAccountIsGuidedFromTheTownToTheWorldMap()
	{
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
			"show",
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
			Assert.DoesNotContain("Friends", Shown(output, 3));
			string s;
			Assert.True(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out s));
			string map = Between(output, "> SwitchTownToWorldMap", "> click NextTouch");
			Assert.Contains("[UILabel: \"This is the world map. Your story begins at stage 1-1.\"]", map);
			Assert.False(TutorialScript.IsPlayingTutorial);
			string closed = output.Substring(output.LastIndexOf("> click NextTouch", StringComparison.Ordinal));
			Assert.DoesNotContain("Your story begins", closed.Substring(0, closed.IndexOf("> OpenOptionMenu", StringComparison.Ordinal)));
			Assert.Contains(Label("Message", "Not available during the tutorial."), Lobby.LastScreen(output));
		});
	}

	// The skip: the same new account answers the tutorial question "no tutorial"; no guide shows and nothing is locked
	// (not even the crystal store, which the tutorial keeps locked): the friends open.
	[Fact]
	public void NewAccountSkipsTheTutorial()
	{
		PlayFromTitle(new object[]
		{
			"OnQuit",
			"OnPushGuestStart",
			"OnQuit",
			(Action)NewAccount,
			"OnRetry",              // the tutorial question's cancel: no tutorial
			"OpenFriends",
			"show",
		}, output =>
		{
			string town = Lobby.LastScreen(output);
			Assert.DoesNotContain("Tutorial", town);
			Assert.Contains("Friends", town);
			string s;
			Assert.False(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HERO_INV, out s));
			Assert.False(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.CRYSTAL_STORE, out s));
			Assert.False(TutorialScript.IsPlayingTutorial);
		});
	}

	// The options: the info tab shows the version; on the general tab the lowest quality and the chat toggle, on the
	// sound tab the music mute; OK keeps them in the player prefs and applies them. A second visit mutes the effects and
	// cancels: nothing is kept, and the texts still read. The unregister question's buttons read Unregister and Cancel (a
	// cancel keeps the account). The logout asks, then clears the world and goes back to the title.
	[Fact]
	public void OptionsAreKeptOnOkAndDroppedOnCancelThenLogout()
	{
		// The options' cancel puts back the saved language, the game's own when none was saved: the next test finds the
		// language as it was.
		string languageBefore = Localization.language;
		try
		{
			Lobby.Play("OpenOptionMenu\nshow\nclick Tab2\nclick 0_Quality_Low\nclick Chat\nclick Tab1\nclick BGMMute\nshow\nOk\n" +
				"OpenOptionMenu\nclick Tab1\nclick SFXMute\nshow\nCancel\nOpenOptionMenu\nclick Tab1\nshow\nOnUnRegister\nshow\nOnRetry\nOnLogout\nshow\nOnQuit", output =>
			{
				string info = Shown(output, 1);
				Assert.Contains(Label("GameVersion", GameVersion.MakeString()), info);
				Assert.DoesNotContain("SoundPanel", info);
				string sound = Shown(output, 2);
				Assert.Contains("BGMMute  [UIToggle: on]", sound);
				Assert.DoesNotContain("GeneralPanel", sound);
				Assert.Contains("SFXMute  [UIToggle: on]", Shown(output, 3));
				Assert.Contains("SFXMute  [UIToggle: off]", Shown(output, 4));
				Assert.Contains("BGMMute  [UIToggle: on]", Shown(output, 4));
				// (the cancel put back the game's own language, which the shipped texts hold)
				Assert.Equal("English", Localization.language);
				string unregister = Shown(output, 5);
				Assert.Contains(Label("Message", Localization.Get("Text_UnregisterConfirm")), unregister);
				Assert.Contains(Label("Label", Localization.Get("Text_Unregister")), Block(unregister, "QuitButton"));
				Assert.Contains(Label("Label", Localization.Get("Text_Cancel")), Block(unregister, "RetryButton"));
				Assert.Contains(Label("Message", Localization.Get("Text_AskLogout")), Shown(output, 6));

				Assert.Equal(0, QualitySettings.GetQualityLevel());
				Assert.Equal(0, PlayerPrefsScript.GetInt("QualityLevel", -1));
				Assert.Equal(1, PlayerPrefsScript.GetInt("ChatToggleActive", 0));
				Assert.True(SoundManager.Instance().BGMMute);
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
	// sends nothing (the report stays open for the text); a typed one is posted with the build to the settings' reporter
	// address (the host's listener on this machine, which logs it and answers "true"), a success: the report closes and
	// the game goes on.
	[Fact]
	public void BugReportIsPostedToTheReporterAddress()
	{
		Lobby.Play("OnBugReport\nshow\nclick ReportSendButton\nshow\ntext Crash after the boss\nclick ReportSendButton\n\n\n\nshow", output =>
		{
			Assert.Contains("MessageInput", Shown(output, 1));
			Assert.Contains("MessageInput", Shown(output, 2));
			Assert.DoesNotContain("[BugReport] received", output.Substring(0, output.IndexOf("> text Crash", StringComparison.Ordinal)));
			string sent = Since(output, "> text Crash after the boss");
			// (another host on this machine may hold the address: the report then goes to that one)
			if (!output.Contains("[ChatServer] not started"))
			{
				// the typed message is the report's summary and description (the build goes with them in the form)
				Assert.Matches("\\[BugReport\\] received \\d+ bytes: Crash after the boss / .*Crash after the boss", sent);
			}
			Assert.Contains("Success to send bug report.", sent);
			Assert.DoesNotContain("ReportPanel", Lobby.LastScreen(output));
			Assert.Equal(1f, Time.timeScale);
		});
	}

	// A dev cheat typed in the chat (dev mode): "/cheat hero VNUM STAR LEVEL x" is not sent as chat; the local manager's
	// TestSetup adds the hero, the user's data is read again and the game says so.
	[Fact]
	public void ChatCheatAddsAHeroInDevMode()
	{
		Lobby.Play("OpenChatMenu\ntext /cheat hero 92502 5 30 0\nclick SendButton\nshow", output =>
		{
			Dictionary<long, CharacterInformation> all = UserDataManager.Instance().charInfo;
			CharacterInformation added = all[all.Keys.Max()];
			Assert.Equal(92502, added.vnum);
			Assert.Equal(5, added.star_rate);
			Assert.Equal(30, added.level);
			Assert.Contains(Label("Message", "Cheatting! Go to lobby or retry login!!!"), Lobby.LastScreen(output));
			Assert.DoesNotContain("/cheat", Between(output, "> click SendButton", "> show"));
		});
	}

	// The rune cheat panel on the rune screen (dev mode): the attack type and the rare grade picked, the build asks the
	// local manager's TestSetup ("rune2", the type "atk", the grade "r", 10 of them), the runes are read again and the game
	// says so; leaving the panel counts them on the rune page.
	[Fact]
	public void RuneCheatPanelAddsRunes()
	{
		Lobby.Play("OpenRuneInventory\nclick RuneCheatOpen\nclick Rune2\nclick RARE\nclick RuneCheatBuild\nshow\nOnQuit\nclick RuneCheatExit\nshow", output =>
		{
			List<RuneInformation> added = UserDataManager.Instance().runeInfo.Values.OrderBy(r => r.id).Reverse().Take(10).ToList();
			Assert.All(added, r => Assert.Equal(RUNE_TYPE.Rune2, r.itemType));
			Assert.All(added, r => Assert.Equal(RUNE_GRADE.RARE, r.grade));
			Assert.Contains("[UILabel: \"Cheatting! Go to lobby or retry login!!!\"]", Shown(output, 1));
			int free = UserDataManager.Instance().runeInfo.Values.Count(r => r.itemType == RUNE_TYPE.Rune2 && r.equip_char_id == 0);
			Assert.True(free >= 10);
			string page = Shown(output, 2);
			Assert.Contains(Label("Amount", free), page);
			Assert.DoesNotContain("RuneCheatBuild", page);
		});
	}

	// The hero inventory's help button (named after its topic, "1_..."): the inventory help at its first topic, one
	// page; the second topic's menu shows the first of its two pages, the next-page button the second, the previous-page
	// button the first again, and the close button closes the help.
	[Fact]
	public void HeroInventoryHelpOpensAtItsTopicAndPages()
	{
		Lobby.Play("OnOpenHeroInventory\nclick 1_Help\nshow\nclick 2\nshow\nclick Next\nshow\nclick Prev\nshow\nclick CloseButton\nshow", output =>
		{
			string first = Shown(output, 1);
			Assert.Contains("Help_INVENTORY", first);
			Assert.Contains(Label("Page1", "Heroes you own are listed here. Tap one to see its details."), first);
			Assert.DoesNotContain("PageCount", first);
			string second = Shown(output, 2);
			Assert.Contains(Label("Page1", "Feed other heroes to a hero to raise its level."), second);
			Assert.Contains(Label("PageCount", "1 / 2"), second);
			Assert.DoesNotContain("Prev  [UIButton", second);
			string next = Shown(output, 3);
			Assert.Contains(Label("Page2", "Heroes in a party or locked cannot be used as material."), next);
			Assert.Contains(Label("PageCount", "2 / 2"), next);
			Assert.DoesNotContain("Next  [UIButton", next);
			Assert.Contains(Label("PageCount", "1 / 2"), Shown(output, 4));
			string closed = Shown(output, 5);
			Assert.DoesNotContain("Help_INVENTORY", closed);
			Assert.Contains("NewInventory", closed);
		});
	}

	// The hard tower's help, shown at its first hard entry, and the world boss's help button: two pages each, turned by
	// their next and previous buttons, closed by their close button.
	[Fact]
	public void WorldBossAndHardTowerHelpsTurnTheirPagesAndClose()
	{
		Lobby.Play("OnTowerOfExam_Top_Hard\nshow\nclick Next\nshow\nclick Prev\nshow\nclick CloseButton\nshow\nCloseTowerOfExam\n" +
			"OpenWorldBoss\nOnHelp\nshow\nclick Next\nshow\nclick Prev\nshow\nclick CloseButton\nshow", output =>
		{
			string[] helps = { "Help_EXAMHARD", "Help_WORLDBOSS" };
			string[][] texts =
			{
				new[] { "The hard tower has eight floors; the eighth is the boss floor.", "Clear floors 1 to 7 to enter the boss floor. Auto skills are locked in the hard tower." },
				new[] { "The world boss is fought by three parties of six heroes one after another.", "Your best damage is ranked; the rewards are sent by mail when the boss closes." },
			};
			for (int h = 0; h < 2; h++)
			{
				string first = Shown(output, 4 * h + 1), next = Shown(output, 4 * h + 2), prev = Shown(output, 4 * h + 3);
				Assert.Contains(helps[h], first);
				Assert.Contains(Label("Page1", texts[h][0]), first);
				Assert.Contains(Label("PageCount", "1 / 2"), first);
				Assert.Contains(Label("Page2", texts[h][1]), next);
				Assert.Contains(Label("PageCount", "2 / 2"), next);
				Assert.DoesNotContain("Page1  [UILabel", next);
				Assert.Contains(Label("Page1", texts[h][0]), prev);
				Assert.Contains("Next  [UIButton", prev);
				Assert.DoesNotContain(helps[h], Shown(output, 4 * h + 4));
			}
			Assert.Contains("TowerOfExam_r", Shown(output, 4));
			Assert.Contains("WorldBoss", Shown(output, 8));
		});
	}
}
