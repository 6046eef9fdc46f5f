using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The stage battle: the party enters a stage as the party screen does (the lobby's EnterStageScript), the battle
// scene's Battle builds the waves from the tables, the heroes and monsters fight on their own, and the result screen
// reports back to the local user-data manager.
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

	[Fact]
	public void StageIsFoughtToAWinAndTheResultGivesTheRewards()
	{
		int items = 0, runes = 0, heroes = 0, itemsAfter = 0, runesAfter = 0;
		List<PlayerController> monsters = null;
		string output = Play("!\n!\n!\n!\nshow",
			() => { items = UserDataManager.Instance().newItemInfo.Count; runes = UserDataManager.Instance().runeInfo.Count; },
			() => EnterStage(1, 1, DUNGEON_DIFFICULTY.EASY),
			() =>
			{
				heroes = Fighters("Player").Count(pc => !pc.IsDead);
				monsters = Fighters("Monster");
			},
			() => { itemsAfter = UserDataManager.Instance().newItemInfo.Count; runesAfter = UserDataManager.Instance().runeInfo.Count; });
		string screen = Lobby.LastScreen(output);

		Assert.Contains("loadScene: 001_Forest/Act01_Stage01", output);
		Assert.True(heroes > 0, output);
		// both waves of the stage (wave_table 10101, 10102) were beaten: no monster is left on the field
		Assert.Empty(monsters);
		// the local manager's DungeonLeave rewards: the item is added to the user's data, the rune is only reported
		Assert.Equal(items + 1, itemsAfter);
		Assert.Equal(runes, runesAfter);
		Assert.Contains("BattleResult(Clone)", screen);
		Assert.Contains("displayName  [UILabel: \"Wicula\"]", screen);
		Assert.Contains("Attack set Sword(Normal)", screen);
		Assert.Contains("Rune 1(Magic)", screen);
	}

	[Fact]
	public void WeakPartyLosesAStrongStage()
	{
		int items = 0, itemsAfter = 0, heroesAlive = -1, monstersAlive = 0;
		string output = Play("!\n!\n!\n!\nshow",
			() => items = UserDataManager.Instance().newItemInfo.Count,
			// wave_table 10111: three level-150 orc chiefs
			() => EnterStage(1, 1, DUNGEON_DIFFICULTY.HARD),
			() =>
			{
				heroesAlive = Fighters("Player").Count(pc => !pc.IsDead);
				monstersAlive = Fighters("Monster").Count(pc => !pc.IsDead);
			},
			() => itemsAfter = UserDataManager.Instance().newItemInfo.Count);
		Assert.Equal(0, heroesAlive);
		Assert.True(monstersAlive > 0);
		Assert.Contains("PlayBGM: LoseBGM", output);
		Assert.Contains("BattleResult(Clone)", Lobby.LastScreen(output));
		// a defeat gives no item (DungeonLeave DEFEATED)
		Assert.Equal(items, itemsAfter);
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
}
