using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The stage battle: the party enters a stage as the party screen does (the lobby's EnterStageScript), the battle
// scene's Battle builds the waves from the tables, the heroes and monsters fight on their own (the heroes' skills by the
// HUD's buttons, or on their own with its auto toggle), and the result screen reports back to the local user-data manager.
[Collection("Game")]
public class BattleJobTests
{
	// The host's input: a line "!" runs the session's next step (in the game, between two inputs) instead of a command.
	class SessionInput : TextReader
	{
		readonly Queue<string> m_Lines;
		readonly Queue<Action> m_Steps;

		public SessionInput(string lines, Action[] steps)
		{
			m_Lines = new Queue<string>(lines.Split('\n'));
			m_Steps = new Queue<Action>(steps);
		}

		public override string ReadLine()
		{
			while (m_Lines.Count > 0)
			{
				string line = m_Lines.Dequeue();
				if (line != "!") return line;
				m_Steps.Dequeue()();
				GameHost.RunUntilIdle();
			}
			return null;
		}
	}

	static string DataFolder([CallerFilePath] string thisFile = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
	}

	/// <summary>Plays the start to the lobby, then the lines and steps; returns everything printed.</summary>
	static string Play(string lines, params Action[] steps)
	{
		string device = Path.Combine(Path.GetTempPath(), "BattleJobTests-" + Guid.NewGuid().ToString("N"));
		PlayerLoop.Clear();
		Resources.DataRoot = DataFolder();
		Application.persistentDataPath = device;
		PlayerPrefs.Reload();
		PlayerPrefsScript.DeleteAll();
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		StringWriter output = new StringWriter();
		try
		{
			GameHost.Run(new SessionInput(Lobby.Start + lines + "\nquit", steps), output);
			return output.ToString();
		}
		finally
		{
			PlayerLoop.Clear();
			if (Directory.Exists(device)) Directory.Delete(device, true);
		}
	}

	/// <summary>Enters the stage with the user's dungeon party, as PartyScript.StartEnterDungeon does from the lobby.</summary>
	static void EnterStage(int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		WorldMapScript map = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		GameObject copy = UtilFunctions.MakeClone(map.BuildEnterStageScript().gameObject, false);
		copy.transform.parent = null;
		EnterStageScript enter = copy.GetComponent<EnterStageScript>();
		Party party = UserDataManager.Instance().GetParty(PARTY_TYPE.DUNGEON, 0);
		enter.Initialize(WORLD_TYPE.DUNGEON, act, stage, difficulty, party, UserDataManager.Instance().charInfo, null, false, -1, null, false, true);
	}

	static List<PlayerController> Fighters(string tag)
	{
		return GameObject.FindObjectsOfType<PlayerController>().Where(pc => pc.CompareTag(tag)).ToList();
	}

	// The lobby's way into a stage: the map, the stage's rail, the entry panel's enter, the party screen's enter.
	const string EnterFirstStage = "SwitchTownToWorldMap\nclick 1_1\nOnEnter\nOnEnterDungeon";

	static CharacterInformation Copy(CharacterInformation hero)
	{
		return (CharacterInformation)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hero, null);
	}

	static List<CharacterInformation> PartyHeroes()
	{
		Party party = UserDataManager.Instance().GetParty(PARTY_TYPE.DUNGEON, 0);
		return EnterStageScript.BuildCharacterPartyArray(party, UserDataManager.Instance().charInfo).Where(c => c != null).ToList();
	}

	static string Between(string output, string from, string to)
	{
		int a = output.IndexOf(from, StringComparison.Ordinal);
		int b = output.IndexOf(to, a + 1, StringComparison.Ordinal);
		return output.Substring(a, (b < 0 ? output.Length : b) - a);
	}

	[Fact]
	public void StageIsFoughtToAWinAndTheResultGivesTheRewards()
	{
		int items = 0, runes = 0, itemsAfter = 0, runesAfter = 0, gold = 0, goldAfter = 0, keys = 0, keysAfter = 0, cost = 0, monsters = -1;
		List<CharacterInformation> expected = null, after = null;
		string output = Play(EnterFirstStage.Replace("OnEnterDungeon", "!\nOnEnterDungeon") + "\nshow\nclick CloseButton\nshow\n!",
			() =>
			{
				UserInfo user = UserDataManager.Instance().userinfo;
				items = UserDataManager.Instance().newItemInfo.Count; runes = UserDataManager.Instance().runeInfo.Count;
				gold = user.gold; keys = user.dungeonCost;
				cost = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY).cost;
				// the result pushes the reported hero exp onto each of the player's own heroes (CharacterInformation.PushExp)
				expected = PartyHeroes().Select(Copy).ToList();
				foreach (CharacterInformation hero in expected) hero.PushExp(5000);
			},
			() =>
			{
				UserInfo user = UserDataManager.Instance().userinfo;
				itemsAfter = UserDataManager.Instance().newItemInfo.Count; runesAfter = UserDataManager.Instance().runeInfo.Count;
				goldAfter = user.gold; keysAfter = user.dungeonCost;
				after = expected.Select(h => UserDataManager.Instance().charInfo[h.id]).ToList();
				monsters = Fighters("Monster").Count;
			});
		string popup = Between(output, "> OnEnterDungeon", "> click CloseButton");
		string screen = Lobby.LastScreen(output);

		Assert.Contains("loadScene: 001_Forest/Act01_Stage01", output);
		// both waves of the stage (wave_table 10101, 10102) were beaten: no monster is left on the field
		Assert.Equal(0, monsters);
		// the stage's stamina was paid on entry (stage_table cost)
		Assert.Equal(keys - cost, keysAfter);
		// the local manager's DungeonLeave: the item is added to the user's data, the rune is only reported, and the
		// reported gold (12345) is shown but never added by it nor by the result screen
		Assert.Equal(items + 1, itemsAfter);
		Assert.Equal(runes, runesAfter);
		Assert.Equal(gold, goldAfter);
		// the reported exp reaches every hero of the party
		Assert.Equal(expected.Select(h => h.level + "/" + h.exp), after.Select(h => h.level + "/" + h.exp));
		// the loot comes up one popup at a time: the sword first
		Assert.Contains("ItemPopup(Clone)", popup);
		Assert.Contains("displayName  [UILabel: \"Attack set Sword(Normal)\"]", popup);
		// once it is closed: the win banner, the counters, the party, the loot and the buttons
		Assert.DoesNotContain("ItemPopup(Clone)", screen);
		Assert.Contains("Victory  [UISprite", screen);
		Assert.Contains("StageName  [UILabel: \"Forest Entrance\"]", screen);
		Assert.Contains("Coin  [UILabel: \"12345\"]", screen);
		Assert.Contains("ExpLabel  [UILabel: \"" + 5000 * expected.Count + "\"]", screen);
		Assert.Contains("displayName  [UILabel: \"Wicula\"]", screen);
		Assert.Contains("Rune 1(Magic)", screen);
		foreach (string button in new[] { "Replay", "Map", "Town", "Equipment", "BattleReport" })
			Assert.Contains(button + "  [UIButton: enabled]", screen);
	}

	/// <summary>The player waiting while the fight goes on: frames until the named object is on screen.</summary>
	static void WaitFor(string name)
	{
		for (int i = 0; i < 20000 && GameObject.Find(name) == null; i++) PlayerLoop.RunFrame();
	}

	// wave_table 10111 (1-1 hard): three level-150 orc chiefs; the map opens on the difficulty last entered
	static void OpenOnHard()
	{
		PlayerPrefsScript.SetInt("LastDifficult", (int)DUNGEON_DIFFICULTY.HARD);
	}

	[Fact]
	public void WeakPartyLosesAStrongStageAndSeesTheDefeatScreen()
	{
		int items = 0, itemsAfter = 0, monstersAlive = 0;
		string prompt = null;
		string output = Play("!\n" + EnterFirstStage + "\n!\nOnRetry\nshow\nclick CloseButton\nshow\n!",
			() => { OpenOnHard(); items = UserDataManager.Instance().newItemInfo.Count; },
			() => { WaitFor("MessagePopup(Clone)"); prompt = ScreenText.Render(); },
			() =>
			{
				itemsAfter = UserDataManager.Instance().newItemInfo.Count;
				monstersAlive = Fighters("Monster").Count(pc => !pc.IsDead);
			});
		string[] shows = output.Split(new[] { "> show" }, StringSplitOptions.None);

		Assert.Contains("loadScene: 001_Forest/Act01_Stage01", output);
		// the party is wiped: the battle offers a continue for the stage's retake price; no
		Assert.Contains("Text_Battle_Continue", prompt);
		Assert.Contains("PlayBGM: LoseBGM", output);
		Assert.True(monstersAlive > 0);
		// a defeat gives no item (DungeonLeave DEFEATED); the defeat screen of a first defeat comes over the result
		Assert.Equal(items, itemsAfter);
		Assert.Contains("Defeat  [UISprite", shows[1]);
		Assert.Contains("DefeatPanel(Clone)", shows[1]);
		Assert.Contains("FirstDefeat  [UISprite", shows[1]);
		Assert.DoesNotContain("DefeatPanel(Clone)", shows[2]);
		Assert.Contains("Map  [UIButton: enabled]", shows[2]);
	}

	[Fact]
	public void AutoRepeatPlaysTheStageAgainUntilTheKeysRunOut()
	{
		int gold = 0, goldAfter = 0, keysAfter = 0, cost = 0, repeats = 0, wins = 0, totalGold = 0, auto = -1;
		string output = Play("!\n" + EnterFirstStage.Replace("OnEnterDungeon", "OnAutoBattlePanel\nOnAutoBattleEnter\nshow\nOnQuit") + "\nshow\nOnQuit\n!",
			() =>
			{
				// keys for three entries of 1-1 (DungeonEnter wants more keys than the cost); none come back meanwhile
				UserInfo user = UserDataManager.Instance().userinfo;
				cost = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY).cost;
				user.dungeonCost = 3 * cost + 1;
				user.dungeonUpdateTS = UserDataManager.Instance().Now;
				gold = user.gold;
			},
			() =>
			{
				goldAfter = UserDataManager.Instance().userinfo.gold; keysAfter = UserDataManager.Instance().userinfo.dungeonCost;
				repeats = AutoRepeatInfo.PlayRepeatCount; wins = AutoRepeatInfo.PlayRepeatWin;
				totalGold = AutoRepeatInfo.TotalRewardInfo[CSDataLibrary.REWARD_TYPE.GOLD].Value;
				auto = PlayerPrefsScript.GetInt("AutoBattle", 0);
			});

		// auto play asks first (the gold it needs: Constants.GetAutoBattleNeedGold)
		Assert.Contains("Text_AutoBattle_Notice", output);
		// three entries, each paying the keys and, as an auto entry, 300 gold (DungeonEnter on easy), each won and counted
		Assert.Equal(1, keysAfter);
		Assert.Equal(gold - 3 * 300, goldAfter);
		Assert.Equal(3, output.Split(new[] { "loadScene: 001_Forest/Act01_Stage01" }, StringSplitOptions.None).Length - 1);
		Assert.Equal(3, repeats);
		Assert.Equal(3, wins);
		// each result adds its rewards to the auto-repeat totals
		Assert.Equal(12345 * 3, totalGold);
		// without the keys for a fourth, the chain stops and says why
		Assert.Equal(1, auto);
		Assert.Contains("Message  [UILabel: \"Not enough keys.\"]", Lobby.LastScreen(output));
	}

	/// <summary>Enters stage 1-1 and runs frames until the fight has begun (heroes and the first wave on the field).</summary>
	static void EnterAndFight()
	{
		EnterStage(1, 1, DUNGEON_DIFFICULTY.EASY);
		for (int i = 0; i < 3000 && !(Battle.Current != null && Battle.Current.IsPlaying); i++) PlayerLoop.RunFrame();
	}

	[Fact]
	public void TheFightRestsOnTheGamesStatHitAndHealRules()
	{
		int def = 0, defUp = 0, plain = 0, armoured = 0, crit = 0, healed = 0, overHealed = 0, max = 0, half = 0;
		bool critical = false, playing = false;
		float critLow = 0f, critHigh = 0f;
		Play("!",
			() =>
			{
				EnterAndFight();
				playing = Battle.Current.IsPlaying;
				PlayerController hero = Fighters("Player")[0];
				PlayerController mob = Fighters("Monster")[0];

				// defence (mob_table level and herodata Def) cuts a hit by BattleConstants.GetDEF
				def = mob.DefPoint;
				plain = mob.ModifyHit(new HitInfo(hero, mob, 1000)).Damage;
				// a status effect: DefPointUp raises the defence, so the same hit does less
				mob.Status.ActiveStatus(Skill.EffectType.DefPointUp, 0.5f, 30f, mob);
				defUp = mob.DefPoint;
				armoured = mob.ModifyHit(new HitInfo(hero, mob, 1000)).Damage;

				// a sure critical adds CriDmgRate (herodata) to the hit, then the +-2.5% spread
				hero.characterInfo.CriRate = 1f;
				HitInfo hit = hero.ModifyAttack(new HitInfo(hero, mob, 1000));
				critical = hit.bCritical;
				crit = hit.Damage;
				float typed = Mathf.RoundToInt(1000 * BattleConstants.GetATKBuff(hero.characterInfo.Type, mob.characterInfo.Type, hero.characterInfo.addPropValue1, mob.characterInfo.decPropValue2));
				critLow = (typed + Mathf.RoundToInt(typed * hero.CRIDMG_RATE)) * 0.975f - 1f;
				critHigh = (typed + Mathf.RoundToInt(typed * hero.CRIDMG_RATE)) * 1.025f + 1f;

				// a heal adds its amount (with the hero's recovery rate) and never passes the maximum
				max = hero.characterInfo.HPMaximum;
				half = max / 2;
				hero.characterInfo.HP = half;
				hero.OnHeal(new HITReportInfo(100, Skill.EffectType.None, hero.characterInfo.Id, hero.characterInfo.No), false);
				healed = hero.characterInfo.HP;
				hero.OnHeal(new HITReportInfo(max * 2, Skill.EffectType.None, hero.characterInfo.Id, hero.characterInfo.No), false);
				overHealed = hero.characterInfo.HP;
			});

		Assert.True(playing);
		Assert.True(def > 0);
		Assert.Equal((int)Mathf.Max(0, 1000 * BattleConstants.GetDEF(def)), plain);
		Assert.InRange(plain, 1, 999);
		Assert.True(defUp > def);
		Assert.True(armoured < plain);
		Assert.True(critical);
		Assert.InRange(crit, critLow, critHigh);
		Assert.Equal(half + 100, healed);
		Assert.Equal(max, overHealed);
	}

	[Fact]
	public void WavesComeByTheTableAndTheStageEndsWhenOneSideIsDown()
	{
		string firstWave = null, secondWave = null;
		bool playingAfterFirstWave = false, playingAtEnd = true;
		Play("!",
			() =>
			{
				EnterAndFight();
				// wave_table 1-1: wave 10101 (FIRST) then 10102 (DIE: when the first is down), mob_table's monsters and levels
				List<PlayerController> first = Fighters("Monster");
				firstWave = Describe(first);
				foreach (PlayerController mob in first) mob.SendMessage("OnHit", new HitInfo(Fighters("Player")[0], mob, 1000000));
				for (int i = 0; i < 3000 && Fighters("Monster").All(first.Contains); i++) PlayerLoop.RunFrame();
				List<PlayerController> second = Fighters("Monster").Where(pc => !first.Contains(pc)).ToList();
				secondWave = Describe(second);
				playingAfterFirstWave = Battle.Current.IsPlaying;
				foreach (PlayerController mob in second) mob.SendMessage("OnHit", new HitInfo(Fighters("Player")[0], mob, 1000000));
				for (int i = 0; i < 300 && Battle.Current.IsPlaying; i++) PlayerLoop.RunFrame();
				playingAtEnd = Battle.Current.IsPlaying;
			});

		Assert.Equal("900101 Lv6, 900101 Lv6, 900201 Lv6", firstWave);
		Assert.Equal("900201 Lv7, 900201 Lv7", secondWave);
		Assert.True(playingAfterFirstWave);
		Assert.False(playingAtEnd);
	}

	static string Describe(List<PlayerController> mobs)
	{
		return string.Join(", ", mobs.Select(pc => pc.characterInfo.No + " Lv" + pc.characterInfo.LEVEL).OrderBy(d => d));
	}

	/// <summary>The hero's skills in the order of its HUD button's sub-buttons (SkillButton.Init: enabled, by Slot).</summary>
	static Skill[] SkillsOf(PlayerController hero)
	{
		return hero.GetComponents<Skill>().Where(s => s.enabled).OrderBy(s => s.Slot).ToArray();
	}

	/// <summary>Runs frames until the hero can cast its skill on a live monster (SkillButton.OnSkill's and Skill.DoSkill's conditions).</summary>
	static bool WaitUntilCastable(PlayerController hero, Skill skill)
	{
		for (int i = 0; i < 3000; i++)
		{
			if (!Battle.Current.IsPlaying) return false;
			if (hero.IsReady && hero.CanUseSkill && skill.EnoughCost && Fighters("Monster").Any(m => !m.IsDead && m.bInit && skill.IsInRadius(m))) return true;
			PlayerLoop.RunFrame();
		}
		return false;
	}

	static int MonstersHP()
	{
		return Fighters("Monster").Sum(m => m.IsDead ? 0 : m.characterInfo.HP);
	}

	[Fact]
	public void HeroesUseTheirSkillsByTheButtonsAndOnTheirOwnWithAuto()
	{
		string buttons = null, skillData = null, expectedData = null, refused = null, queued = null;
		bool castable = false, fired = false, hit = false, autoOn = false, autoFired = false, manualIdle = true;
		float cost = 0f;
		Play("!",
			() =>
			{
				EnterAndFight();
				// the first wave's monsters are made to last, so the fight goes on while the buttons are tried
				foreach (PlayerController mob in Fighters("Monster")) mob.characterInfo.HP = mob.characterInfo.HPMaximum = 10000000;
				List<PlayerController> heroes = Fighters("Player").OrderBy(h => h.characterInfo.PLACE_INDEX).ToList();
				GameObject grid = GameObject.Find("SkillGrid");
				// one button per hero (Skill00, Skill01...), each with a sub-button per skill
				buttons = string.Join(", ", grid.GetComponentsInChildren<SkillButton>().Where(b => b.gameObject.activeSelf).Select(b => b.name + ":" + b.subButtons.Count(s => s.activeSelf)));
				// each skill carries its level's Cost, Range and Amount from heroskilllevel
				skillData = string.Join(", ", heroes.SelectMany(SkillsOf).Select(s => s.Slot + "/" + s.Cost + "/" + s.Range + "/" + s.Amount));
				expectedData = string.Join(", ", heroes.SelectMany(h => SkillsOf(h).Select(s =>
				{
					CSDataLibrary.CHeroSkillLevelData data = GameDataTable.Instance().GetSkillLevelData(h.characterInfo.No, s.Slot, s.Level);
					Func<string, string> p = key => float.Parse(data.Params.First(kv => kv.Key == key).Value, System.Globalization.CultureInfo.InvariantCulture).ToString();
					return s.Slot + "/" + p("Cost") + "/" + p("Range") + "/" + p("Amount");
				})));

				PlayerController hero = heroes[0];
				Skill skill = SkillsOf(hero)[0];
				GameObject sub = grid.transform.Find("Skill00/Sub0").gameObject;
				cost = skill.Cost;

				// auto off: the heroes only attack; their skills wait for the buttons however long they are ready
				for (int i = 0; i < 300 && manualIdle; i++)
				{
					PlayerLoop.RunFrame();
					manualIdle = heroes.SelectMany(SkillsOf).All(s => !s.IsPlaying);
				}

				// a tap on the hero's first sub-button casts the skill: its cooldown starts over and the monsters near him are hurt
				castable = WaitUntilCastable(hero, skill);
				int hp = MonstersHP();
				UICamera.Click(sub);
				fired = skill.IsPlaying || skill.RemainTime > cost - 0.5f;
				for (int i = 0; i < 60 && skill.IsPlaying; i++) PlayerLoop.RunFrame();
				hit = MonstersHP() < hp;
				// right after, the cost is not met: a second tap does nothing
				float remain = skill.RemainTime;
				UICamera.Click(sub);
				refused = skill.IsPlaying + "/" + (skill.RemainTime <= remain);

				// the auto toggle: on, the heroes cast their skills on their own as their cost is met
				UICamera.Click(GameObject.Find("AutoSkill"));
				autoOn = Battle.Current.IsAutoMode;
				// with auto on, a tap on a skill whose cost is not met queues it (the button shows it reserved); a second tap takes it back
				queued = skill.EnoughCost + "/";
				UICamera.Click(sub);
				PlayerLoop.RunFrame();
				queued += skill.Waiting + "/" + sub.transform.Find("Reserved").gameObject.activeSelf + "/";
				UICamera.Click(sub);
				queued += skill.Waiting;
				for (int i = 0; i < 600 && !autoFired && Battle.Current.IsPlaying; i++)
				{
					PlayerLoop.RunFrame();
					autoFired = heroes.SelectMany(SkillsOf).Any(s => s.IsPlaying);
				}
			});

		Assert.Equal("Skill00:2, Skill01:2", buttons);
		Assert.Equal(expectedData, skillData);
		Assert.True(manualIdle);
		Assert.True(castable);
		Assert.True(fired);
		Assert.True(hit);
		Assert.Equal("False/True", refused);
		Assert.True(autoOn);
		Assert.Equal("False/True/True/False", queued);
		Assert.True(autoFired);
	}

}
