using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Tower of exam, culvert and world boss jobs, played by typed lines from the lobby: the tower screen (floors, top ranks,
// my info, history, ranking and its rank modes), a floor fought, the hard tower and its reset, the culvert's reset and a
// floor of a weekly set fought, and the world boss (ranks, a ranker's deck, the reward, a fight with its damage score).
[Collection("Game")]
public class TowerJobTests
{
	static int[] Numbers(string text, string label)
	{
		return Regex.Matches(text, label + "  \\[UILabel: \"(\\d+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
	}

	// Six heroes of six families (vnum / 100) from the hero list as a new user has it: Wicula, Joker, Quykeml, Cade, Flak, Lvi.
	const string SixHeroes = "click HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nclick HeroSlot(Clone) #3\nclick HeroSlot(Clone) #6\nclick HeroSlot(Clone) #8\nclick HeroSlot(Clone) #10\n";

	// Lines that let a fight run on (each waits until the game is quiet), then show the screen.
	static string Wait(int lines)
	{
		return string.Concat(Enumerable.Repeat("show\n", lines));
	}

	[Fact]
	public void Tower_ShowsItsFloorsRanksMyInfoAndHistory_AndItsRankingByMode()
	{
		Lobby.Play("OpenTowerOfExam\nshow\nOnShowHistory\nshow\nOnPrevHistory\nshow\nShowTowerRanking\nshow\nclick Friend\nshow\nclick Guild\nshow", output =>
		{
			string screen = Lobby.Screen(output, 6);
			// GetTowerInfo's round (8 or 9), the normal floors of the EXAM rows, each with its number and its first drop (gold).
			string no = Regex.Match(screen, "TowerNo  \\[UILabel: \"(\\d+)\"\\]").Groups[1].Value;
			Assert.Contains(no, new[] { "8", "9" });
			Assert.Contains(Label("Difficulty", "Normal"), screen);
			foreach (WorldDungeonRewardData floor in GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.EXAM).Where(d => d.difficulty == DUNGEON_DIFFICULTY.EASY))
			{
				string text = Part(Part(screen, "Easy"), floor.stage.ToString("D2") + "_Floor");
				Assert.Contains(Label("Number", floor.stage.ToString("D2")), text);
				Assert.Contains(Label("CountLabel", GameDataTable.Instance().GetDropList(floor.drop_item01)[0].RewardMaxValue), text);
				Assert.Contains("Image  [UISprite: 'GOLD00']", text);
			}
			// The scroll of the floors shows its arrow.
			Assert.Contains("UpArrow", Part(Part(screen, "Easy"), "Scroll"));
			// The three best of the round (GetTowerRank) are the player's friends, rank 1 first; my info has my name.
			Assert.Equal(new[] { 1, 2, 3 }, Numbers(Part(screen, "TopRank"), "Rank"));
			Assert.Equal(3, Regex.Matches(Part(screen, "TopRank"), "Name  \\[UILabel: \"DefaultFriend").Count);
			Assert.Contains(Label("Name", UserDataManager.Instance().userinfo.username), Part(screen, "MyInfo"));

			// The history: the five rounds before this one, newest first (GetTowerHistory).
			Assert.Equal(Enumerable.Range(int.Parse(no) - 5, 5).Reverse().ToArray(), Numbers(Part(Lobby.Screen(output, 5), "History"), "RoundLabel"));
			// Prev: the rounds before that page, from round 1, none shown twice.
			Assert.Equal(Enumerable.Range(1, int.Parse(no) - 6).Reverse().ToArray(), Numbers(Part(Lobby.Screen(output, 4), "History"), "RoundLabel"));

			// The ranking: every friend ranked from 1, page 1 of 5; each rank mode toggle draws the list again.
			foreach (int n in new[] { 3, 2, 1 })
			{
				string ranking = Part(Lobby.Screen(output, n), "Ranking");
				Assert.Equal(Enumerable.Range(1, 50).ToArray(), Numbers(Part(ranking, "Grid"), "Rank"));
				Assert.Contains(Label("Page", "1/5"), ranking);
				Assert.Contains(Label("TowerNo", no), ranking);
			}
			Assert.Contains("All  [UIToggle: on]", Lobby.Screen(output, 3));
			Assert.Contains("Friend  [UIToggle: on]", Lobby.Screen(output, 2));
			Assert.Contains("Guild  [UIToggle: on]", Lobby.LastScreen(output));
			Assert.Contains("Friend  [UIToggle: off]", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void TowerFloor_IsFoughtWithAParty_RefusedEmpty_AndItsResultGiven()
	{
		Lobby.Play("OpenTowerOfExam\nclick 02_Floor\nshow\nOnQuit\nOnEnter\nOnEnterDungeon\nshow\nOnQuit\nclick HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nOnEnterDungeon\n" +
			Wait(2) + "OnMap\nshow", output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			WorldDungeonRewardData floor = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, 2, DUNGEON_DIFFICULTY.EASY);
			// Every floor is cleared (GetWorldInfo): entering again asks first; OnQuit goes on to the entry panel and the party.
			Assert.Contains(Label("Message", Localization.Get("Text_TowerOfExam_Clear")), Lobby.Screen(output, 5));
			// The tower's party starts empty: refused.
			Assert.Contains(Label("Message", "Please put your heroes in the party."), Lobby.Screen(output, 4));
			// Two heroes in: the floor's stamina paid and its scene fought to the result, DungeonLeave's gold above the floor's own.
			Assert.Contains("loadScene: 001_Forest/Tower01", output);
			Assert.Equal(user.maxKey - floor.cost, user.dungeonCost);
			string result = Lobby.Screen(output, 2);
			Assert.Contains(Label("StageName", "Tower Floor 2"), result);
			Assert.Contains(Label("amount", 12345 - floor.gold), result);
			Assert.Contains("rewardItemSlot(Clone)", result);
			// Back to the map: the lobby reopens the tower on the difficulty just played.
			Assert.Contains(Label("Difficulty", "Normal"), Part(Lobby.LastScreen(output), "TowerOfExam_r"));
			Assert.Equal(0, PlayerPrefsScript.GetInt("TowerLastDifficult", -1));
		});
	}

	[Fact]
	public void HardTower_ShowsItsEightFloors_AndItsResetAsksThenCostsCrystals()
	{
		Lobby.Play("OpenDungeonSubMenu\nOnTowerOfExam_Top_Hard\nshow\nOnClose\nshow\nOnHardTowerReset\nshow\nOnRetry\nshow\nOnHardTowerReset\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			// The dungeon menu's hard button: the hard tower, its help shown once at the first entry.
			Assert.Contains("Help_EXAMHARD", Lobby.Screen(output, 6));
			string screen = Lobby.Screen(output, 5);
			Assert.Contains(Label("Difficulty", Localization.Get("Text_TowerHard_Hard")), screen);
			Assert.Equal(string.Empty, Part(screen, "Easy"));
			// Eight floors, the eighth the boss floor; each with a friend who reached it (GetTowerHardInfo).
			string hard = Part(screen, "Hard");
			for (int i = 1; i <= 8; i++) Assert.Contains(Label("Number", i.ToString("D2")), Part(hard, i.ToString("D2") + "_Floor"));
			Assert.Contains("Prop  [UISprite: 'craft_img_05']", Part(hard, "08_Floor"));
			Assert.Contains("ResetButton", screen);

			// The reset asks first; OnRetry cancels and nothing is paid; OnQuit confirms and 100 crystals are paid.
			Assert.Contains(Label("Message", Localization.Get("Text_TowerHard_Reset00")), Lobby.Screen(output, 4));
			Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", Lobby.Screen(output, 3));
			Assert.Contains(Label("Message", Localization.Get("Text_TowerHard_Reset02")), Lobby.Screen(output, 2));
			Assert.Equal(10000000 - 100, UserDataManager.Instance().userinfo.cash);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,900\"]", Lobby.LastScreen(output));
			Assert.Contains("TowerOfExam_r", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void Culvert_ShowsItsFloors_AndItsResetAsksThenCostsCrystals()
	{
		Lobby.Play("OpenCulvert\nshow\nDungeonReset\nshow\nOnRetry\nDungeonReset\nOnQuit\nshow\nOnQuit", output =>
		{
			// GetCulvertInfo's open week (-1) picks the week's set: the CULVERT rows of act 0, each floor with its first drop.
			string screen = Lobby.Screen(output, 3);
			foreach (WorldDungeonRewardData floor in GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.CULVERT).Where(d => d.act == 0))
			{
				string text = Part(screen, floor.stage.ToString("D2") + "_Door");
				Assert.Contains(Label("Number", floor.stage.ToString("D2")), text);
				Assert.Contains(Label("CountLabel", GameDataTable.Instance().GetDropList(floor.drop_item01)[0].RewardMaxValue), text);
				Assert.Contains("Image  [UISprite: 'lobby_img3_gold']", text);
			}
			Assert.Contains(Label("RemainDays", string.Format(Localization.Get("Text_Culvert_RemainTime"), 0, 23)), screen);
			// The reset asks first, naming the floor after the last cleared one (all three are, by GetWorldInfo).
			Assert.Contains(Label("Message", Localization.Format("Text_Culvert_ResetTry", 4)), Lobby.Screen(output, 2));
			// OnRetry cancelled; OnQuit confirmed: CulvertReset took its 300 crystals once and the screen says so.
			Assert.Contains(Label("Message", Localization.Get("Text_Culvert_ResetSuccess")), Lobby.LastScreen(output));
			Assert.Equal(10000000 - 300, UserDataManager.Instance().userinfo.cash);
		});
	}

	[Fact]
	public void CulvertFloor_OfAWeeklySetIsFoughtByItsPropertysHeroes_TheWeeksOwnSetRefused()
	{
		Lobby.Play("OpenCulvert\nclick 01_Door\nOnQuit\nshow\nOnQuit\nChangeDungeonIndx\nshow\nclick 01_Door\nOnQuit\nshow\nOnEnter\n" +
			"click HeroSlot(Clone) #1\nOnEnterDungeon\nshow\nOnQuit\nclick HeroSlot(Clone) #2\nOnEnterDungeon\n" + Wait(2), output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			// The local open week (-1) gives the set of act 0, which the entry panel refuses as a missing row.
			Assert.Contains(Label("Message", "This stage's data is missing."), Lobby.Screen(output, 6));
			// The next weekly set (1): its floors from the CULVERT rows of act 1.
			string set = Lobby.Screen(output, 5);
			Assert.Contains(Label("BuffIntro", "Only Water heroes may enter."), set);
			WorldDungeonRewardData floor = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.CULVERT, 1, 1, DUNGEON_DIFFICULTY.EASY);
			Assert.Contains(Label("CountLabel", GameDataTable.Instance().GetDropList(floor.drop_item01)[0].RewardMaxValue), Part(set, "01_Door"));
			// Its first floor's entry panel.
			string panel = Part(Lobby.Screen(output, 4), "EnterGamePanel");
			Assert.Contains(Label("StageNumber", "1-1"), panel);
			Assert.Contains(Label("StageTitle", "Water Culvert Floor 1"), panel);
			// Set 1 takes water heroes only: the list marks Wicula (fire) banned, not Joker (water); Wicula stays out and the
			// party is refused as empty; Joker goes in.
			string party = Lobby.Screen(output, 3);
			string[] slots = party.Split(new[] { "HeroSlot(Clone)  [" }, StringSplitOptions.None);
			Assert.Contains(Label("displayName", "Wicula"), slots[1]);
			Assert.Contains("Banned  [UISprite", slots[1]);
			Assert.Contains(Label("displayName", "Joker"), slots[2]);
			Assert.DoesNotContain("Banned  [UISprite", slots[2]);
			Assert.Contains(Label("Message", "Please put your heroes in the party."), party);
			Assert.Contains("LoadHeros: H090102_Joker,H090102_Joker\n", output);
			// The floor fought on the tower's scene: its stamina paid, its result given.
			Assert.Contains("loadScene: 001_Forest/Tower01", output);
			Assert.Equal(user.maxKey - floor.cost, user.dungeonCost);
			string result = Lobby.LastScreen(output);
			Assert.Contains(Label("StageName", "Water Culvert Floor 1"), result);
			Assert.Contains("Victory  [UISprite", result);
			Assert.Contains(Label("amount", 12345 - floor.gold), result);
		});
	}

	[Fact]
	public void WorldBoss_ShowsMyScoreRanksARankersDeckAndTheRewardBands_AndGivesTheRewardOnce()
	{
		Lobby.Play("OpenWorldBoss\nshow\nOnRankingCheck\nshow\nclick Ranker(Clone) #1\nshow\nOnClose\nclick 4\nshow\nOnclose\nOnclose\nOnReward\nshow\nOnQuit\nshow", output =>
		{
			// GetWorldBossInfo: my score and rank, two entries a day.
			string screen = Lobby.Screen(output, 6);
			Assert.Contains(Label("Score", UtilFunctions.GetMoneyUnit(123456789)), screen);
			Assert.Contains(Label("Ranking", "99"), screen);
			Assert.Contains(Label("EnterCount", Localization.Format("Text_WorldBoss_EnterCount", 2, 2)), screen);
			// The rank list (GetWorldBossRankList): my line, then the others ranked from 1 (the first three by their mark).
			string list = Part(Lobby.Screen(output, 5), "RankList");
			Assert.Contains(Label("Name", UserDataManager.Instance().userinfo.username), Part(list, "Mine"));
			int[] ranks = Numbers(Part(list, "List"), "Rank");
			Assert.NotEmpty(ranks);
			Assert.Equal(Enumerable.Range(4, ranks.Length).ToArray(), ranks);
			// The first ranker's deck (GetWorldBossPartyInfo): his first party's heroes, from the tables.
			string deck = Part(Lobby.Screen(output, 4), "UserDeck");
			string[] heroes = Regex.Matches(deck, "portrait  \\[UITexture: '(h\\d{6})_").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
			Assert.NotEmpty(heroes);
			Assert.All(heroes, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(int.Parse(h.Substring(1)))));
			// The rewards tab: a slot for each band of WorldBossRewardData, its rewards shown (rank 1: 300 crystals and
			// 100000 gold; the band of 0-100%: 20000 gold).
			string bands = Part(Lobby.Screen(output, 3), "Rewards");
			Assert.Equal(GameDataTable.Instance().GetWorldBossRewardArr().Length, Count(bands, "Reward(Clone)"));
			string first = Block(bands, "Reward(Clone)");
			Assert.Contains(Label("RankLabel", "1위"), first);
			Assert.Contains("rewardIcon  [UITexture: 'crystal']", Part(first, "Reward0"));
			Assert.Contains(Label("amountLabel", "300"), Part(first, "Reward0"));
			Assert.Contains(Label("amountLabel", "X 100000"), Part(first, "Reward1"));
			string last = Block(bands, "Reward(Clone)", 3);
			Assert.Contains(Label("RankLabel", "0% ~ 100%"), last);
			Assert.Contains(Label("amountLabel", "X 20000"), Part(last, "Reward0"));

			// The reward of the last round (GetWorldBossReward): the popup, then the button is gone, the reward in the
			// mailbox: rank 9999999 is past the ranked rows of WorldBossRewardData, so the band row of 0-100% gives 20000 gold.
			Assert.Contains(Label("Message", Localization.Format("Text_WorldBoss_RewardPopup", UtilFunctions.GetMoneyUnit(101), 9999999, "1.2%")), Lobby.Screen(output, 2));
			Assert.DoesNotContain("RewardOn", Lobby.LastScreen(output));
			MailInformation rewardMail = UserDataManager.Instance().mailInfos[UserDataManager.Instance().mailInfos.Keys.Max()];
			Assert.Equal(new[] { "GOLD 20000" }, rewardMail.rewards.Select(r => r.reward + " " + r.value0).ToArray());
		});
	}

	[Fact]
	public void WorldBoss_IsFoughtWithASixHeroParty_ScoringItsDamage_AfterItsPartyRefusals()
	{
		// The fight runs until the party falls, about two minutes, its length varying from run to run.
		Lobby.Play("OpenWorldBoss\nOnEnter\nOnEnter\nOnEnterDungeon\nshow\nOnQuit\nclick HeroSlot(Clone) #1\nOnEnterDungeon\nshow\nOnQuit\n" +
			SixHeroes.Replace("click HeroSlot(Clone) #1\n", "") + "show\nOnEnterDungeon\nshow\nOnQuit\n" + Wait(16), output =>
		{
			// The three parties empty: refused; one hero in the first: it must hold six, refused again.
			Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty_Empty_Warring")), Lobby.Screen(output, 20));
			Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty1slot_Empty_Warring")), Lobby.Screen(output, 19));
			// Six heroes of six families in the first party; the other two may stay empty once confirmed.
			string party = Part(Lobby.Screen(output, 18), "Members6");
			string[] names = { "Wicula", "Joker", "Quykeml", "Cade", "Flak", "Lvi" };
			foreach (string name in names) Assert.Contains(Label("displayName", name), party);
			Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty23slot_Empty_Warring")), Lobby.Screen(output, 17));

			// The boss's scene (wave_table WORLDBOSS 1-1), its world-boss Orc Chief counting the damage on the HUD.
			Assert.Contains("loadScene: 001_Forest/Boss01", output);
			Assert.Contains("LoadHeros: H900302_WorldOrcChief", output);
			Assert.DoesNotContain("[Exception] NullReferenceException", output.Substring(output.IndexOf("loadScene: 001_Forest/Boss01", StringComparison.Ordinal)));

			// The result panel: the boss's stage, the score the boss counted (the HUD's damage), each hero's damage, all six
			// listed (a hero is listed as its fall ends, the last one too, before the result is built).
			string screen = Lobby.LastScreen(output);
			string panel = Part(screen, "WorldBossResult");
			Assert.Contains(Label("StageName", Localization.Get(GameDataTable.Instance().GetStageName(WORLD_TYPE.WORLDBOSS, 1, 1, DUNGEON_DIFFICULTY.EASY))), panel);
			long score = long.Parse(Regex.Match(panel, "Score  \\[UILabel: \"(\\d+)\"\\]").Groups[1].Value);
			// The boss's HP lasts the fight (it stays above its floor of 1 HP), so the score is all the damage dealt: past
			// the 143,749 a boss of the Orc Chief's HP stopped at.
			Assert.True(score > 143749);
			Assert.Contains(Label("Damage", score), Part(screen, "WorldBossDamage"));
			string heroes = Part(panel, "Heroes");
			foreach (string name in names) Assert.Contains(Label("displayName", name), heroes);
			int[] damage = Numbers(heroes, "damageLabel");
			Assert.Equal(6, damage.Length);
			Assert.Contains(damage, d => d > 0);
			Assert.All(damage, d => Assert.True(d <= score));
		});
	}
}
