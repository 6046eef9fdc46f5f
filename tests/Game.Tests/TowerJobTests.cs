using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Tower of exam jobs: the tower screen from the lobby (its floors, top ranks, my info, history and ranking), entering a
// floor and its result, the hard tower and its reset, the culvert, and the world boss.
[Collection("Game")]
public class TowerJobTests
{
	// The local manager's id counters and the lobby's menu are static; a fresh launch starts them anew.
	static void Play(string lines, Action<string> check)
	{
		try { Lobby.Play(lines, check); }
		finally { WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town; }
	}

	static string Label(string name, object text)
	{
		return name + "  [UILabel: \"" + text + "\"]";
	}

	static List<GameObject> OnScreen()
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

	// A handler as the host delivers it: on the topmost active object on screen whose behaviour has it.
	static void Handle(string handler)
	{
		List<GameObject> screen = OnScreen();
		for (int i = screen.Count - 1; i >= 0; i--)
			foreach (MonoBehaviour mb in screen[i].GetComponents<MonoBehaviour>())
				if (mb.enabled && mb.GetType().GetMethod(handler) != null)
				{
					new EventDelegate(mb, handler).Execute();
					GameHost.RunUntilIdle();
					return;
				}
		Assert.Fail("Nothing on screen handles " + handler);
	}

	// A tap on the named object on screen (its button's wired handlers with their parameters).
	static void Click(string name)
	{
		GameObject go = OnScreen().LastOrDefault(g => g.name == name);
		Assert.True(go != null, name + " is not on screen");
		UICamera.Click(go);
		GameHost.RunUntilIdle();
	}

	static string Message()
	{
		MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
		return box == null ? null : ScreenText.Render(box.gameObject);
	}

	[Fact]
	public void TowerShowsItsFloorsRanksMyInfoHistoryAndRanking()
	{
		Play("OpenTowerOfExam\nshow", output =>
		{
			string screen = Lobby.LastScreen(output);
			TowerScript tower = UnityEngine.Object.FindObjectOfType<TowerScript>();
			Assert.Equal(DUNGEON_DIFFICULTY.EASY, tower.Difficulty);
			// GetTowerInfo's round (8 or 9) and the act of the tower's floors in world_dungeon_proto.
			Assert.Equal(1, tower.Act);
			Assert.Contains(tower.TowerNoLabel.text, new[] { "8", "9" });
			// One floor per EXAM row of the table, each with its number and its first drop's reward (worlddropdata: gold).
			foreach (WorldDungeonRewardData floor in GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.EXAM).Where(d => d.difficulty == DUNGEON_DIFFICULTY.EASY))
			{
				GameObject stage = tower.EASY_stageObjects[floor.stage - 1];
				string text = ScreenText.Render(stage);
				Assert.Contains(Label("Number", floor.stage.ToString("D2")), text);
				CWorldDropData drop = GameDataTable.Instance().GetDropList(floor.drop_item01)[0];
				Assert.Contains(Label("CountLabel", drop.RewardMaxValue), text);
				Assert.Contains("Image  [UISprite: 'GOLD00']", text);
				// GetWorldInfo(EXAM) gives every floor cleared.
				Assert.True(UtilFunctions.FindChild(stage, "ClearMark", true).activeSelf);
			}
			// The three best of the round (GetTowerRank), rank 1 first, are the player's friends.
			FriendRankInfoSlot[] top = tower.RankInfoSlots;
			Assert.Equal(new[] { "1", "2", "3" }, top.Select(s => s.rankLabel.text).ToArray());
			Assert.All(top, s => Assert.Contains(Label("Name", s.friendInfo.name), screen));
			Assert.All(top, s => Assert.StartsWith("DefaultFriend", s.friendInfo.name));
			// My info: the player's name and level (the leader hero's face) and GetTowerMyInfo's results.
			Assert.Contains(Label("Name", UserDataManager.Instance().userinfo.username), ScreenText.Render(tower.MyInfo.gameObject));
			Assert.Contains(Label("Level", "Lv." + UserDataManager.Instance().userinfo.level), ScreenText.Render(tower.MyInfo.gameObject));

			// The history: the five rounds before this one, newest first (GetTowerHistory).
			Handle("OnShowHistory");
			int no = int.Parse(tower.TowerNoLabel.text);
			string[] rounds = tower.MyInfo.HistoryGrid.GetComponentsInChildren<Transform>().Where(t => t.name.EndsWith("_Info"))
				.Select(t => UtilFunctions.FindChild(t.gameObject, "RoundLabel", false).GetComponent<UILabel>().text).ToArray();
			Assert.Equal(Enumerable.Range(no - 5, 5).Reverse().Select(n => n.ToString()).ToArray(), rounds);
			Assert.False(tower.MyInfo.HistoryButtonObj.activeSelf);

			// The ranking: every friend ranked, page 1 of GetTowerRank's pages.
			Handle("ShowTowerRanking");
			FriendRankInfoSlot[] ranked = tower.TowerRankingObj.Grid.GetComponentsInChildren<FriendRankInfoSlot>().Where(s => s != tower.TowerRankingObj.SlotBase).ToArray();
			Assert.Equal(50, ranked.Length);
			Assert.Equal(Enumerable.Range(1, 50).ToArray(), ranked.Select(s => int.Parse(s.rankLabel.text)).ToArray());
			Assert.Equal("1/5", tower.TowerRankingObj.PageLabel.text);
			Assert.Equal(no.ToString(), tower.TowerRankingObj.TowerNoLabel.text);
		});
	}

	[Fact]
	public void AFloorIsEnteredWithAPartyFoughtAndItsResultGiven()
	{
		Play("OpenTowerOfExam\nShowTowerRanking\nclick 02_Floor\nshow\nOnQuit\nOnEnter", output =>
		{
			// Every floor is cleared (GetWorldInfo): entering again asks first; OnQuit goes on to the entry panel and the party.
			Assert.Contains(Label("Message", Localization.Get("Text_TowerOfExam_Clear")), Lobby.LastScreen(output));
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			Assert.NotNull(party);
			UserDataManager manager = UserDataManager.Instance();
			int stamina = manager.userinfo.dungeonCost;
			int items = manager.newItemInfo.Count;
			// The tower's party starts empty: entering without heroes is refused.
			party.OnEnterDungeon();
			GameHost.RunUntilIdle();
			Assert.Contains(Label("Message", "Text_Party_SelectParty_Plz"), Message());
			Assert.Equal(stamina, manager.userinfo.dungeonCost);
			Handle("OnQuit");

			// Two heroes go in (a tap on each in the hero list), then the party enters: the floor's stamina is paid and its scene fought.
			foreach (CharacterInformation hero in manager.charInfo.Values.Take(2).ToList())
			{
				party.OnHeroInventorySlotClick(party.heroInv.GetComponentsInChildren<HeroSlot>().First(s => s.UID == hero.id));
				GameHost.RunUntilIdle();
			}
			StringBuilder log = new StringBuilder();
			Application.LogCallback onLog = (condition, trace, type) => log.AppendLine(condition);
			Application.logMessageReceived += onLog;
			try
			{
				party.OnEnterDungeon();
				for (int i = 0; i < 10 && !ScreenText.Render().Contains("BattleResult(Clone)"); i++) GameHost.RunUntilIdle();
			}
			finally { Application.logMessageReceived -= onLog; }
			Assert.Contains("loadScene: 001_Forest/Tower01", log.ToString());
			Assert.Equal(stamina - GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, 2, DUNGEON_DIFFICULTY.EASY).cost, manager.userinfo.dungeonCost);

			// The result: DungeonLeave's item is the user's, and the tower shows only the gold above the floor's own (12345 less the floor's gold).
			string result = ScreenText.Render();
			Assert.Contains("BattleResult(Clone)", result);
			Assert.Equal(items + 1, manager.newItemInfo.Count);
			Assert.Contains(Label("amount", 12345 - GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.EXAM, 1, 2, DUNGEON_DIFFICULTY.EASY).gold), result);

			// Back to the map: the lobby reopens the tower on the difficulty just played.
			Handle("OnMap");
			for (int i = 0; i < 5 && UnityEngine.Object.FindObjectOfType<TowerScript>() == null; i++) GameHost.RunUntilIdle();
			TowerScript tower = UnityEngine.Object.FindObjectOfType<TowerScript>();
			Assert.NotNull(tower);
			Assert.Equal(DUNGEON_DIFFICULTY.EASY, tower.Difficulty);
			Assert.Equal(0, PlayerPrefsScript.GetInt("TowerLastDifficult", -1));
		});
	}

	[Fact]
	public void HardTowerShowsItsEightFloorsAndItsResetCostsCrystals()
	{
		Play("", output =>
		{
			// As the dungeon menu's hard button (SubmenuScript.OnTowerOfExam_Top_Hard) and the EXAM_HARD quest shortcut open it.
			UtilFunctions.GetWorldMapScript().OpenTowerOfExam(DUNGEON_DIFFICULTY.HARD);
			GameHost.RunUntilIdle();
			// The first hard entry shows its help once.
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<HelpScript>());
			Handle("OnClose");
			TowerScript tower = UnityEngine.Object.FindObjectOfType<TowerScript>();
			Assert.Equal(DUNGEON_DIFFICULTY.HARD, tower.Difficulty);
			Assert.False(tower.EasyContaniner.activeSelf);
			Assert.True(tower.HardContaniner.activeSelf);
			Assert.Equal(Localization.Get("Text_TowerHard_Hard"), tower.DifficultyLabel.text);
			// Eight floors, the eighth the boss floor; hard floors are all open and show no level lock.
			Assert.Equal(8, tower.HARD_stageObjects.Length);
			Assert.All(tower.HARD_stageObjects, floor => Assert.True(UtilFunctions.FindChild(floor, "OpenAnimation", true).activeSelf));
			Assert.Equal("craft_img_05", UtilFunctions.FindChild(tower.HARD_stageObjects[7], "Prop", true).GetComponent<UISprite>().spriteName);
			// My info on hard shows the floors reached (GetTowerHardMyInfo), not ranks.
			Assert.True(tower.MyInfo.ClearHardStageLabel.gameObject.activeSelf);
			UserInfo user = UserDataManager.Instance().userinfo;

			// The reset: asked first (OnRetry cancels, nothing changes), then OnQuit confirms and 100 crystals are paid.
			long cash = user.cash;
			Handle("OnHardTowerReset");
			Assert.Contains(Label("Message", Localization.Get("Text_TowerHard_Reset00")), Message());
			Handle("OnRetry");
			Assert.Equal(cash, user.cash);
			Handle("OnHardTowerReset");
			Handle("OnQuit");
			Assert.Contains(Label("Message", Localization.Get("Text_TowerHard_Reset02")), Message());
			Assert.Equal(cash - 100, user.cash);
			Handle("OnQuit");
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<TowerScript>());

			// Short of 100 crystals: the screen says so and does not ask the manager.
			user.cash = 99;
			Handle("OnHardTowerReset");
			Handle("OnQuit");
			Assert.Contains(Label("Message", Localization.Get("Text_TowerHard_Reset01")), Message());
			Handle("OnQuit");
			Assert.Equal(99, user.cash);
		});
	}

	[Fact]
	public void CulvertShowsItsFloorsAndItsResetCostsCrystals()
	{
		Play("OpenCulvert\nshow\nDungeonReset\nshow\nOnRetry", output =>
		{
			TowerOfExamCulvertScript culvert = UnityEngine.Object.FindObjectOfType<TowerOfExamCulvertScript>();
			// GetCulvertInfo's open week (-1) picks the week's set: the CULVERT rows of act 0; every floor with its first drop.
			foreach (WorldDungeonRewardData floor in GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.CULVERT))
			{
				string text = ScreenText.Render(culvert.StageObjects[floor.stage - 1]);
				Assert.Contains(Label("Number", floor.stage.ToString("D2")), text);
				Assert.Contains(Label("CountLabel", GameDataTable.Instance().GetDropList(floor.drop_item01)[0].RewardMaxValue), text);
				Assert.Contains("Image  [UISprite: 'lobby_img3_gold']", text);
			}
			Assert.Equal(string.Format(Localization.Get("Text_Culvert_RemainTime"), 0, 23), culvert.RemainDaysLabel.text);
			// The reset asks first, naming the floor after the last cleared one (all are, by GetWorldInfo); OnRetry cancels and nothing is paid.
			UserInfo user = UserDataManager.Instance().userinfo;
			int next = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.CULVERT).Length + 1;
			Assert.Contains(Label("Message", Localization.Format("Text_Culvert_ResetTry", next)), Lobby.LastScreen(output));
			Assert.Equal(10000000, user.cash);
			// OnQuit confirms: CulvertReset takes its 300 crystals and the screen says so.
			Handle("DungeonReset");
			Handle("OnQuit");
			Assert.Contains(Label("Message", Localization.Get("Text_Culvert_ResetSuccess")), Message());
			Assert.Equal(10000000 - 300, user.cash);
			Handle("OnQuit");
			// Short of 300: the screen offers the shop instead (OnRetry declines) and nothing is paid.
			user.cash = 299;
			Handle("DungeonReset");
			Handle("OnQuit");
			Assert.Contains(Label("Message", Localization.Get("Text_Culvert_ResetTry_ToShop")), Message());
			Handle("OnRetry");
			Assert.Equal(299, user.cash);
		});
	}

	[Fact]
	public void WorldBossShowsMyScoreRanksADeckTheRewardAndEntersWithThreeParties()
	{
		Play("OpenWorldBoss\nshow\nOnRankingCheck", output =>
		{
			// GetWorldBossInfo: my score and rank, two entries a day.
			string screen = Lobby.LastScreen(output);
			Assert.Contains(Label("Score", UtilFunctions.GetMoneyUnit(123456789)), screen);
			Assert.Contains(Label("Ranking", "99"), screen);
			Assert.Contains(Label("EnterCount", Localization.Format("Text_WorldBoss_EnterCount", 2, 2)), screen);
			// The rank list (GetWorldBossRankList): my line, then the others ranked from 1.
			WorldBossScript boss = UnityEngine.Object.FindObjectOfType<WorldBossScript>();
			WorldBossRankListScript list = boss.RankListScript;
			Assert.Equal(UserDataManager.Instance().userinfo.username, list.MySlot.Name.text);
			WorldBossRankSlotScript[] ranked = list.ListGrid.GetComponentsInChildren<WorldBossRankSlotScript>();
			Assert.NotEmpty(ranked);
			Assert.Equal(Enumerable.Range(1, ranked.Length).ToArray(), ranked.Select(r => r.RankInfo.Rank).ToArray());
			Assert.All(ranked.Skip(3), r => Assert.Equal(r.RankInfo.Rank.ToString(), r.Rank.text));

			// A ranker's deck (GetWorldBossPartyInfo): his first party's heroes, from the tables.
			Click("Ranker(Clone)");
			WorldBossUserDeckScript deck = list.PartyInfoScript;
			Assert.True(deck.gameObject.activeSelf);
			CharacterInformation[] heroes = deck.Slots.Select(h => h.GetCharacterInformation()).Where(c => c != null).ToArray();
			Assert.NotEmpty(heroes);
			Assert.All(heroes, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(h.vnum)));
			Handle("OnClose");
			Assert.False(deck.gameObject.activeSelf);
			list.Onclose();

			// The reward of the last round (GetWorldBossReward), once: the button turns off.
			Dictionary<long, MailInformation> mails = UserDataManager.Instance().mailInfos;
			int mailCount = mails.Count;
			Handle("OnReward");
			Assert.Contains(Label("Message", Localization.Format("Text_WorldBoss_RewardPopup", UtilFunctions.GetMoneyUnit(101), 9999999, "1.2%")), Message());
			Handle("OnQuit");
			Assert.False(boss.RewardbtnOn.activeSelf);
			Assert.True(boss.RewardbtnOff.activeSelf);
			// As the popup says, the reward goes to the mailbox: rank 9999999 is past the ranked rows (1, 2-10) of
			// WorldBossRewardData, so the band row of 0-100% gives its 20000 gold.
			Assert.Equal(mailCount + 1, mails.Count);
			MailInformation rewardMail = mails[mails.Keys.Max()];
			Assert.Equal(new[] { "GOLD 20000" }, rewardMail.rewards.Select(r => r.reward + " " + r.value0).ToArray());

			// Entering: the boss's stage (world_dungeon_proto WORLDBOSS act = boss 1) on the entry panel, then its party screen.
			Handle("OnEnter");
			Handle("OnEnter");
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			Assert.NotNull(party);
			// All three parties empty: refused.
			party.OnEnterDungeon();
			GameHost.RunUntilIdle();
			Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty_Empty_Warring")), Message());
			Handle("OnQuit");
			// One hero in the first party: it must hold six, so the entry is refused and nothing is fought.
			HeroSlot first = party.heroInv.GetComponentsInChildren<HeroSlot>().First(h => h.GetCharacterInformation() != null);
			party.OnHeroInventorySlotClick(first);
			GameHost.RunUntilIdle();
			Assert.Equal(first.GetCharacterInformation().id, party.partyMembersForWorldBoss[0].GetCharacterInformation().id);
			party.OnEnterDungeon();
			GameHost.RunUntilIdle();
			Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty1slot_Empty_Warring")), Message());
			Handle("OnQuit");
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<PartyScript>());

			// Five more heroes of other families (vnum / 100): the first party is full; the other two may stay short once confirmed.
			foreach (HeroSlot listed in party.heroInv.GetComponentsInChildren<HeroSlot>().Where(h => h.GetCharacterInformation() != null).ToList())
			{
				CharacterInformation[] members = party.partyMembersForWorldBoss.Select(h => h.GetCharacterInformation()).Where(c => c != null).ToArray();
				if (members.Length == 6) break;
				if (members.Any(c => c.vnum / 100 == listed.GetCharacterInformation().vnum / 100)) continue;
				party.OnHeroInventorySlotClick(listed);
				GameHost.RunUntilIdle();
			}
			Assert.Equal(6, party.partyMembersForWorldBoss.Count(h => h.GetCharacterInformation() != null));
			StringBuilder log = new StringBuilder();
			Application.LogCallback onLog = (condition, trace, type) => log.AppendLine(condition + (type == LogType.Exception ? trace : ""));
			Application.logMessageReceived += onLog;
			try
			{
				party.OnEnterDungeon();
				GameHost.RunUntilIdle();
				Assert.Contains(Label("Message", Localization.Get("Text_WorldBossParty23slot_Empty_Warring")), Message());
				Handle("OnQuit");
				// Up to the moment the game asks for the boss's scene (wave_table WORLDBOSS 1-1); the fight's HUD is the battle's.
				for (int frame = 0; frame < 3000 && !log.ToString().Contains("loadScene: 001_Forest/Boss01"); frame++) PlayerLoop.RunFrame();
			}
			finally { Application.logMessageReceived -= onLog; }
			Assert.Contains("loadScene: 001_Forest/Boss01", log.ToString());

			// The fight: the first party on the field, each hero with its skill button and its line on the HUD's damage meter.
			for (int frame = 0; frame < 3000 && !(Battle.Current != null && Battle.Current.IsPlaying); frame++) PlayerLoop.RunFrame();
			Assert.True(Battle.Current.IsPlaying);
			Assert.Equal(WORLD_TYPE.WORLDBOSS, Battle.Current.BATTLE_INFO.world);
			Party firstParty = Battle.Current.BATTLE_INFO.WorldBossParties[0];
			CharacterInformation[] fighters = Enumerable.Range(0, 6).Select(j => firstParty[j]).Where(id => id != 0).Select(id => UserDataManager.Instance().charInfo[id]).ToArray();
			UIBattleHUD hud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
			Assert.True(hud.WorldBossPanel.activeSelf);
			UIDamageMeterHeroInfo[] meter = hud.worldBossDamageMeter.grid.GetComponentsInChildren<UIDamageMeterHeroInfo>().Where(m => m.gameObject != hud.worldBossDamageMeter.baseHeroMeter).ToArray();
			Assert.Equal(fighters.Select(h => h.FACE.ToLowerInvariant() + " " + h.level).OrderBy(s => s), meter.Select(m => m.faceTexture.mainTexture.name + " " + m.levelLabel.text).OrderBy(s => s));
			Assert.Equal(fighters.Length, hud.skillButton.transform.parent.GetComponentsInChildren<SkillButton>().Count(b => b.gameObject.activeSelf));
			// The heroes fight a while, then (made frail) fall to the boss; with no other party to come in, the fight ends.
			for (int frame = 0; frame < 300; frame++) PlayerLoop.RunFrame();
			foreach (PlayerController hero in UnityEngine.Object.FindObjectsOfType<PlayerController>().Where(pc => pc.CompareTag("Player"))) hero.characterInfo.HP = 1;
			for (int frame = 0; frame < 6000 && UnityEngine.Object.FindObjectOfType<ResultScript>() == null; frame++) PlayerLoop.RunFrame();
			GameHost.RunUntilIdle();
			// WorldBossResultScript: the boss's stage, the score reported to LeaveWorldBoss (the damage the boss counted) and each hero's damage from the battle report.
			WorldBossResultScript worldBossResult = UnityEngine.Object.FindObjectOfType<ResultScript>().worldBossResultScript;
			Assert.True(worldBossResult.gameObject.activeSelf);
			string panel = ScreenText.Render(worldBossResult.gameObject);
			Assert.Contains(Label("StageName", Localization.Get(GameDataTable.Instance().GetStageName(WORLD_TYPE.WORLDBOSS, 1, 1, DUNGEON_DIFFICULTY.EASY))), panel);
			Assert.Equal(Battle.Current.accumulationDamage.ToString(), worldBossResult.WorldBossScore.text);
			HeroDamageSlot[] slots = worldBossResult.HeroGrid.GetComponentsInChildren<HeroDamageSlot>().Where(s => s.gameObject != worldBossResult.heroBaseSlot.gameObject).ToArray();
			// (the heroes the battle recorded as they fell, which varies with the fight), each one of the party, with the damage the battle report holds for him
			foreach (HeroDamageSlot slot in slots)
			{
				long uid = slot.GetComponent<HeroSlot>().UID;
				Assert.Contains(uid, fighters.Select(h => h.id));
				BattleReportScript.BattleInfo report = BattleReportTableScript.Instance().GetBattleInfo(uid, false);
				Assert.Equal(report.Damage + report.DamageDot, slot.damage);
				Assert.Equal(slot.damage.ToString(), slot.damageLabel.text);
			}
		});
	}
}
