using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Printed;

// The stage battle, played by typed lines: the map's stage, the entry panel's enter, the party screen's enter; the
// battle scene's Battle builds the waves from the tables, the heroes and monsters fight on their own (the heroes'
// skills by the HUD's buttons, or on their own with its auto toggle), and the result screen reports back to the local
// user-data manager. A blank line is the player waiting: the game runs until it is quiet again.
[Collection("Game")]
public class BattleJobTests
{
	// The lobby's way into a stage: the map, the stage's rail, the entry panel's enter, the party screen's enter.
	static string Enter(string stage)
	{
		return "SwitchTownToWorldMap\nclick " + stage + "\nOnEnter\nOnEnterDungeon\n";
	}

	static List<PlayerController> Fighters(string tag)
	{
		return GameObject.FindObjectsOfType<PlayerController>().Where(pc => pc.CompareTag(tag)).ToList();
	}

	// The newest item of the user's inventory (ids are given in order).
	static NewItemInformation NewestItem()
	{
		return UserDataManager.Instance().newItemInfo.Values.OrderBy(i => i.id).Last();
	}

	[Fact]
	public void StageIsFoughtToAWinAndTheResultGivesTheRewards()
	{
		Lobby.Play("SwitchTownToWorldMap\nshow\nclick 1_1\nOnEnter\nOnEnterDungeon\nshow\nclick CloseButton\nshow\nOnMap\nshow", output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			string fight = Since(output, "> OnEnterDungeon");
			Assert.Contains("loadScene: 001_Forest/Act01_Stage01", fight);
			// wave_table 1-1: wave 10101 (two goblins and an orc) then 10102 (two orcs) when the first is down.
			Assert.Contains("LoadHeros: H900101_Goblin,H900101_Goblin,H900201_Orc,H900201_Orc,H900201_Orc", fight);
			Assert.Matches("mob.PLACE : 1\n[^>]*mob.PLACE : 2\n[^>]*mob.PLACE : 3\n[^>]*mob.PLACE : 1\n[^>]*mob.PLACE : 2\n[^>]*PlayBGM: WinBGM", fight);

			// The loot comes up one popup at a time: the sword first. It is the user's newest item (DungeonLeave).
			string popup = Shown(output, 2);
			Assert.Contains("ItemPopup(Clone)", popup);
			Assert.Contains(Label("displayName", "Attack set Sword(Normal)"), popup);
			NewItemInformation sword = NewestItem();
			Assert.Equal(CSDataLibrary.ITEM_TYPE.SWORD, sword.itemType);
			Assert.Equal(CSDataLibrary.ITEM_SET.SetATK, sword.set_type);

			// Once it is closed: the win banner, the counters (the reported gold, 12345, is shown but never added), the
			// party's exp (5000 each), the loot and the buttons.
			string result = Shown(output, 3);
			Assert.DoesNotContain("ItemPopup(Clone)", result);
			Assert.Contains("Victory  [UISprite", result);
			Assert.Contains(Label("StageName", "Forest Entrance"), result);
			Assert.Contains(Label("Coin", "12345"), result);
			int heroes = Count(Since(result, "      Heroes"), "HeroSlot(Clone)");
			Assert.Contains(Label("ExpLabel", 5000 * heroes), result);
			Assert.Contains(Label("displayName", "Wicula"), result);
			Assert.Contains("Rune 1(Magic)", result);
			Assert.Contains(Label("RuneDescLabel", "Rune 1: main stat Attack, Defense or HP"), result);
			foreach (string button in new[] { "Replay", "Map", "Town", "Equipment", "BattleReport" })
				Assert.Contains(button + "  [UIButton: enabled]", result);
			Assert.Contains(Label("goldLabel", MyInfoScript.InsertComma(user.gold)), Shown(output, 1));
			// The stage's keys were paid on entry (world_dungeon_proto 10101: 5) from the full stock a new account has; the
			// header shows them.
			Assert.Equal(user.maxKey - 5, user.dungeonCost);
			Assert.Contains(Label("dungeonCostLabel", user.maxKey + "/" + user.maxKey), Shown(output, 1));
			Assert.Contains(Label("dungeonCostLabel", user.dungeonCost + "/" + user.maxKey), Shown(output, 4));

			// Back on the map, the chapter missions fetched by the result show the chapter's reward summary.
			string map = Shown(output, 4);
			Assert.Contains("RewardSummary", map);
			Assert.Contains("ChapterButton  [UIButton: enabled]", map);
		});
	}

	// 1-1 on hard (wave 10111: three level-150 orc chiefs) is lost: the battle offers a continue at the stage's retake
	// price (0 in the table); a yes opens the party screen over the battle for a free entry (its continue button, no
	// enter), without the heroes that fell; the same heroes picked again go in (DungeonRevive takes its 100 crystals, no
	// keys are paid). Still too weak: the second wipe asks again, a no ends the stage in defeat with nothing dropped.
	[Fact]
	public void ALostStageIsContinuedWithANewPickAndThenEndsInDefeat()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick HARD\nclick 1_1\nOnEnter\nOnEnterDungeon\n\n\n\n\n\n\nshow\nOnQuit\nshow\n" +
			"click HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nshow\nOnEnterDungeon\n\n\n\n\n\n\nshow\nOnRetry\nshow\nclick CloseButton\nshow", output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			string asked = Shown(output, 1);
			Assert.Contains(Label("Message", string.Format(Localization.Get("Text_Battle_Continue"), 0)), asked);
			Assert.Contains("PlayBGM: LoseBGM", Since(output, "> OnRetry"));
			Assert.DoesNotContain("PlayBGM: LoseBGM", output.Substring(0, output.IndexOf("> OnRetry", StringComparison.Ordinal)));

			string picker = Since(Shown(output, 2), "    PartySetupPanel(Clone)");
			Assert.Contains("ContinueButton  [UIButton: enabled]", picker);
			Assert.DoesNotContain("\n      EnterButton  [", picker);
			Assert.DoesNotContain("portrait", picker.Substring(0, picker.IndexOf("      Tabs", StringComparison.Ordinal)));
			string picked = Since(Shown(output, 3), "    PartySetupPanel(Clone)");
			string members = picked.Substring(0, picked.IndexOf("      Tabs", StringComparison.Ordinal));
			Assert.Contains(Label("displayName", "Wicula"), members);
			Assert.Contains(Label("displayName", "Joker"), members);

			Assert.Contains(Label("Message", string.Format(Localization.Get("Text_Battle_Continue"), 0)), Shown(output, 4));
			Assert.Equal(10000000 - 100, user.cash);
			Assert.Equal(user.maxKey - 5, user.dungeonCost);

			string defeat = Shown(output, 5);
			Assert.Contains("Defeat  [UISprite", defeat);
			Assert.Contains("DefeatPanel(Clone)", defeat);
			Assert.Contains("FirstDefeat  [UISprite", defeat);
			Assert.DoesNotContain("ItemPopup(Clone)", Since(output, "> OnRetry"));
			string closed = Shown(output, 6);
			Assert.DoesNotContain("DefeatPanel(Clone)", closed);
			Assert.Contains("Map  [UIButton: enabled]", closed);
		});
	}

	// Auto-repeat from the party screen, with keys for three entries of 1-1 (DungeonEnter wants more keys than the
	// cost), none coming back meanwhile.
	[Fact]
	public void AutoRepeatPlaysTheStageAgainUntilTheKeysRunOut()
	{
		Lobby.Play(output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			// auto play asks first (the gold it needs: Constants.GetAutoBattleNeedGold)
			Assert.Contains("Auto battle needs at least 1000 gold. Start auto battle?", output);
			// three entries, each paying the keys and, as an auto entry, 300 gold (DungeonEnter on easy), each won and counted
			Assert.Equal(1, user.dungeonCost);
			Assert.Equal(10000000 - 3 * 300, user.gold);
			Assert.Equal(3, Count(output, "loadScene: 001_Forest/Act01_Stage01"));
			Assert.Equal(3, AutoRepeatInfo.PlayRepeatCount);
			Assert.Equal(3, AutoRepeatInfo.PlayRepeatWin);
			// each result adds its rewards to the auto-repeat totals
			Assert.Equal(12345 * 3, AutoRepeatInfo.TotalRewardInfo[CSDataLibrary.REWARD_TYPE.GOLD].Value);
			// without the keys for a fourth, the chain stops and says why
			Assert.Equal(1, PlayerPrefsScript.GetInt("AutoBattle", 0));
			Assert.Contains(Label("Message", "Not enough keys."), Lobby.LastScreen(output));
		},
			"SwitchTownToWorldMap",
			(Action)delegate
			{
				UserDataManager.Instance().userinfo.dungeonCost = 3 * 5 + 1;
				UserDataManager.Instance().userinfo.dungeonUpdateTS = UserDataManager.Instance().Now;
			},
			"click 1_1",
			"OnEnter",
			"OnAutoBattlePanel",
			"OnAutoBattleEnter",
			"show",
			"OnQuit",
			"show",
			"OnQuit");
	}

	// Mid-fight on 1-3 (its boss wave lasts): a tap on a hero's skill button casts the skill when the hero can (ready,
	// its cost met, an enemy within the skill's reach), as its button shows; with auto off, no skill is cast without a
	// tap. The last hero (Joker) is a ranged hero whose skills reach his attack range. The HUD's speed toggle turns the
	// speed mode on, kept for the dungeon world. The taps come one by one, each after the game has gone quiet.
	[Fact]
	public void AHeroSkillAndTheSpeedToggleAreTappedMidFight()
	{
		Lobby.Play(Enter("1_3") + "show\nclick Sub0\nclick Sub0 #1\nshow\nclick Speed\nshow", output =>
		{
			string before = Shown(output, 1);
			Assert.Contains("Speed  [UIToggle: off]", before);
			Assert.Contains(Label("Name", "Orc Chief"), before);
			Assert.Contains("faceTexture  [UITexture: 'h087403_wicula']", Since(before, "      Skill00"));
			Assert.Contains("faceTexture  [UITexture: 'h090102_joker']", Since(before, "      Skill01"));
			Assert.DoesNotContain("Effect_SkillUsing", before);

			string tapped = Since(Shown(output, 2), "    SkillGrid");
			Assert.Contains("Effect_SkillUsing  [UISprite", tapped);

			string speed = Shown(output, 3);
			Assert.Contains("Speed  [UIToggle: on]", speed);
			Assert.Equal(1, PlayerPrefsScript.GetInt("DUNGEON_SpeedMode", 0));
		});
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

	/// <summary>The hero's skills in the order of its HUD button's sub-buttons (SkillButton.Init: enabled, by Slot).</summary>
	static Skill[] SkillsOf(PlayerController hero)
	{
		return hero.GetComponents<Skill>().Where(s => s.enabled).OrderBy(s => s.Slot).ToArray();
	}

	// The rules the fight rests on, mid-fight on 1-3: defence, a status effect, a critical hit and heals by the game's
	// formulas; each skill's cost, range and amount from heroskilllevel; with auto off the heroes' skills wait for the
	// buttons, with the auto toggle on the heroes cast them on their own (their buttons show it).
	[Fact]
	public void TheFightRestsOnTheGamesStatHitHealAndSkillRules()
	{
		int def = 0, defUp = 0, plain = 0, armoured = 0, crit = 0, healed = 0, overHealed = 0, max = 0, half = 0;
		bool critical = false;
		float critLow = 0f, critHigh = 0f;
		string skillData = null, expectedData = null;
		Lobby.Play(output =>
		{
			Assert.True(def > 0);
			Assert.Equal((int)Mathf.Max(0, 1000 * BattleConstants.GetDEF(def)), plain);
			Assert.InRange(plain, 1, 999);
			Assert.True(defUp > def);
			Assert.True(armoured < plain);
			Assert.True(critical);
			Assert.InRange(crit, critLow, critHigh);
			Assert.Equal(half + 100, healed);
			Assert.Equal(max, overHealed);
			Assert.Equal(expectedData, skillData);
			// the step's show: no skill cast by hand; after the toggle and a wait, the heroes' own casts
			Assert.DoesNotContain("Effect_SkillUsing", Shown(output, 1));
			string auto = Lobby.LastScreen(output);
			Assert.Contains("AutoSkill  [UIToggle: on]", auto);
			Assert.Contains("Effect_SkillUsing  [UISprite", auto);
		}, Enter("1_3").TrimEnd('\n').Split('\n').Concat(new object[]
		{
			(Action)delegate
			{
				PlayerController hero = Fighters("Player").OrderBy(h => h.characterInfo.PLACE_INDEX).First();
				PlayerController mob = Fighters("Monster").First(m => !m.IsDead);
				// the monsters are made to last while the rules are tried
				foreach (PlayerController monster in Fighters("Monster")) monster.characterInfo.HP = monster.characterInfo.HPMaximum = 10000000;

				// defence (mob_table level and herodata Def) cuts a hit by BattleConstants.GetDEF
				def = mob.DefPoint;
				plain = mob.ModifyHit(new HitInfo(hero, mob, 1000)).Damage;
				// a status effect: DefPointUp raises the defence, so the same hit does less
				mob.Status.ActiveStatus(Skill.EffectType.DefPointUp, 0.5f, 30f, mob);
				defUp = mob.DefPoint;
				armoured = mob.ModifyHit(new HitInfo(hero, mob, 1000)).Damage;

				// a sure critical adds CriDmgRate (herodata) to the hit, then the +-2.5% spread
				float criRate = hero.characterInfo.CriRate;
				hero.characterInfo.CriRate = 1f;
				HitInfo hit = hero.ModifyAttack(new HitInfo(hero, mob, 1000));
				hero.characterInfo.CriRate = criRate;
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
				hero.characterInfo.HP = max;

				// each skill carries its level's Cost, Range and Amount from heroskilllevel
				List<PlayerController> heroes = Fighters("Player").OrderBy(h => h.characterInfo.PLACE_INDEX).ToList();
				skillData = string.Join(", ", heroes.SelectMany(SkillsOf).Select(s => s.Slot + "/" + s.Cost + "/" + s.Range + "/" + s.Amount));
				expectedData = string.Join(", ", heroes.SelectMany(h => SkillsOf(h).Select(s =>
				{
					CSDataLibrary.CHeroSkillLevelData data = GameDataTable.Instance().GetSkillLevelData(h.characterInfo.No, s.Slot, s.Level);
					Func<string, string> p = key => float.Parse(data.Params.First(kv => kv.Key == key).Value, System.Globalization.CultureInfo.InvariantCulture).ToString();
					return s.Slot + "/" + p("Cost") + "/" + p("Range") + "/" + p("Amount");
				})));
			},
			"click AutoSkill",
			"",
			"show",
		}).ToArray());
	}
}
