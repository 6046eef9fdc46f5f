using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Arena jobs: the league screen from the lobby, its tabs, an opponent's deck, refresh and the weekly reward, a battle and its result.
[Collection("Game")]
public class ArenaJobTests
{
	// Turns a tab on as its click does (the toggle's onChange runs the screen's handler), then lets the game run.
	static string ClickTab(UIToggle tab)
	{
		tab.value = true;
		GameHost.RunUntilIdle();
		return ScreenText.Render();
	}

	static string Label(string name, object text)
	{
		return name + "  [UILabel: \"" + text + "\"]";
	}

	[Fact]
	public void ArenaScreenShowsMyLeagueOpponentsAndItsTabs()
	{
		Lobby.Play("OpenArena\nshow", output =>
		{
			// My info and the battle list: GetArenaInfo's league, score and opponents.
			ArenaInfomation info = UserDataManager.Instance().arenaInfomation;
			string screen = Lobby.LastScreen(output);
			Assert.Contains(Label("Score", info.score), screen);
			Assert.Contains(Label("Honor", UserDataManager.Instance().userinfo.honor), screen);
			Assert.Contains(Label("League", Localization.Get("Text_League_Tier_" + info.grade)), screen);
			Assert.Equal(10, info.opponents.Count);
			foreach (ArenaOpponentInformation opponent in info.opponents)
				Assert.Contains(Label("NameLabel", opponent.name), screen);

			// Ranking: the board of my tier (GetArenaUserRank), best score first.
			ArenaScript arena = UnityEngine.Object.FindObjectOfType<ArenaScript>();
			screen = ClickTab(arena.RankingToggle);
			ArenaRankerSlot[] rankers = arena.arenaRankScript.GetComponentsInChildren<ArenaRankerSlot>().Where(s => s.TARGET != 0).ToArray();
			Assert.Equal(10, rankers.Length);
			Assert.All(rankers, r => Assert.Contains(Label("rankerNameLabel", r.rankerNameLabel.text), screen));
			int[] scores = rankers.Select(r => int.Parse(r.scoreLabel.text)).ToArray();
			Assert.Equal(scores.OrderByDescending(s => s), scores);

			// Rewards: the reward bands of my tier from the arena_rewards table.
			ClickTab(arena.RewardToggle);
			Assert.Equal(GameDataTable.Instance().GetArenaRewards(info.grade).Length,
				arena.arenaRewardsInfoScript.GetComponentsInChildren<ArenaRewardInfoSlot>().Length);

			// Defence log: who attacked my defence (GetArenaDefenceList).
			screen = ClickTab(arena.DefenceToggle);
			Assert.Contains(Label("NameLabel", "Defence 1"), screen);
			Assert.Contains(Label("NameLabel", "Defence 10"), screen);
		});
	}

	[Fact]
	public void AnOpponentsDeckShowsTheDefencePartyHeLeads()
	{
		Lobby.Play("OpenArena", output =>
		{
			ArenaScript arena = UnityEngine.Object.FindObjectOfType<ArenaScript>();
			ClickTab(arena.battleListToggle);
			ArenaOpponentUserSlot slot = arena.GetComponentsInChildren<ArenaOpponentUserSlot>().First(s => s.TARGET != 0);
			arena.OnOpponentBattleDeckInfo(slot);
			GameHost.RunUntilIdle();

			string screen = ScreenText.Render();
			ArenaOpponentDefenceDeckInfo deck = arena.opponentDeckInfoScript;
			Assert.True(deck.gameObject.activeInHierarchy);
			Assert.Same(slot, deck.battleSlot);
			Assert.Contains(Label("labelUserName", slot.ARENAINFO.name), screen);
			// Five heroes of the table, the first and leader being the one the list shows for him.
			CharacterInformation[] heroes = deck.heroSlots.Select(h => h.GetCharacterInformation()).ToArray();
			Assert.All(heroes, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(h.vnum)));
			Assert.Equal(slot.ARENAINFO.leader_vnum, heroes[0].vnum);
			Assert.Contains(Label("displayName", Localization.Get(heroes[0].proto.NAME)), screen);

			// The same party answers again for the same opponent (the battle reads it too).
			Party again = null;
			UserDataManager.Instance().StartCoroutine(UserDataManager.Instance().GetArenaOpponentPartyInfo(slot.TARGET, (p, c) => again = p));
			GameHost.RunUntilIdle();
			Assert.Equal(heroes[0].id, again.slot0);
		});
	}

	[Fact]
	public void RefreshAsksThenListsNewOpponentsAndTheRewardIsClaimedOnce()
	{
		// OnRefresh's question: OnRetry cancels and nothing changes; OnQuit confirms and the list is drawn again.
		Lobby.Play("OpenArena\nOnRefresh\nshow\nOnRetry", output =>
		{
			Assert.Contains(Localization.Get("Text_League_Refresh").Split('{')[0], Lobby.LastScreen(output));
			// Cancelled: the list stays the one GetArenaInfo gave, and no crystal is spent.
			string screen = ScreenText.Render();
			foreach (ArenaOpponentInformation opponent in UserDataManager.Instance().arenaInfomation.opponents)
				Assert.Contains(Label("NameLabel", opponent.name), screen);
			Assert.Equal(10000000, UserDataManager.Instance().userinfo.cash);
		});
		Lobby.Play("OpenArena\nOnRefresh\nOnQuit\nshow", output =>
		{
			ArenaInfomation after = UserDataManager.Instance().arenaInfomation;
			string screen = Lobby.LastScreen(output);
			foreach (ArenaOpponentInformation opponent in after.opponents)
				Assert.Contains(Label("NameLabel", opponent.name), screen);
		});
		// The weekly reward: OnReward shows what GetArenaReward gives and hides the claim button.
		Lobby.Play("OpenArena\nOnReward\nshow", output =>
		{
			ArenaScript arena = UnityEngine.Object.FindObjectOfType<ArenaScript>();
			Assert.False(arena.receiveRewardBtn.activeSelf);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("RewardPopup", screen);
			Assert.Contains(Label("titleLabel", Localization.Get("Text_League_ReceiveReward_Title")), screen);
			Assert.Contains("Reward(Clone)", screen);
		});
	}

	[Fact]
	public void ArenaEntryPaysStaminaLeavingGivesTheResultAndARefillBuysItBack()
	{
		GameStart.Login();
		UserDataManager manager = UserDataManager.Instance();
		UserInfo user = manager.userinfo;
		int max = Constants.MAX_ARENA_COST(user.level);
		// The arena screen asks for the league first.
		Assert.True(GameStart.Run(manager.GetArenaInfo(i => { })));
		Assert.Equal(max, user.arenaCost);

		// Entering pays the arena stage's cost (the ARENA_OFFENSE row of world_dungeon_proto: 1).
		bool entered = false;
		Assert.True(GameStart.Run(manager.EnterArena(1, 1, false, 0, r => entered = r)));
		Assert.True(entered);
		Assert.Equal(max - 1, user.arenaCost);

		// Leaving with a win answers the reward and the score change, and keeps the battle for the replay.
		RewardInformation reward = null;
		ArenaResultInfomation result = null;
		Assert.True(GameStart.Run(manager.LeaveArena((int)ResultScript.eRESULT.WIN, (r, a) => { reward = r; result = a; }, null, "replay-of-the-battle")));
		Assert.Equal(1234, reward.GOLD);
		Assert.NotEqual(result.my_score_prev, result.my_score_next);
		string replay = null;
		Assert.True(GameStart.Run(manager.GetArenaReplayData(false, 0, r => replay = r)));
		Assert.Equal("replay-of-the-battle", replay);

		// The stamina refill fills it to the level's maximum for 30 crystals.
		long cash = user.cash;
		Assert.True(GameStart.Run(manager.BuyResource(CProductData.PRODUCT_TYPE.ARENA_MAX, r => { })));
		Assert.Equal(max, user.arenaCost);
		Assert.Equal(cash - 30, user.cash);
	}

	[Fact]
	public void HallOfHonorPagesListPastRankersWithTheirDefenceParty()
	{
		GameStart.Login();
		UserDataManager manager = UserDataManager.Instance();
		HallOfHonorInformation[] page = null;
		int pages = 0;
		Assert.True(GameStart.Run(manager.GetHallOfHonor(UserDataManager.HALL_OF_HONOR_MODE.Arena, 2, 10, (list, total) => { page = list; pages = total; })));
		// 29 rankers in pages of ten: the last page holds nine.
		Assert.Equal(3, pages);
		Assert.Equal(9, page.Length);
		// The filled entries carry the party the arena opponents have here, each slot one of its heroes.
		HallOfHonorInformation filled = page.First(h => h.heroInfo != null);
		Assert.Equal(5, filled.heroInfo.Count);
		Assert.Contains(filled.heroInfo, h => h.id == filled.party_slot0);
		Assert.All(filled.heroInfo, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(h.vnum)));
	}

	[Fact]
	public void AnOpponentIsFoughtAndTheResultGivesScoreAndHonour()
	{
		Lobby.Play("OpenArena\nOnQuit", output =>
		{
			UserDataManager manager = UserDataManager.Instance();
			UserInfo user = manager.userinfo;
			int stamina = user.arenaCost, honor = user.honor, gold = user.gold;
			ArenaScript arena = UnityEngine.Object.FindObjectOfType<ArenaScript>();
			ArenaOpponentUserSlot slot = arena.GetComponentsInChildren<ArenaOpponentUserSlot>().First(s => s.TARGET != 0);
			// The slot's battle button: the party screen for the arena, then two heroes in (a tap on each) and in.
			arena.OnBattle(slot);
			GameHost.RunUntilIdle();
			PartyScript party = UnityEngine.Object.FindObjectOfType<PartyScript>();
			foreach (HeroSlot listed in party.heroInv.GetComponentsInChildren<HeroSlot>().Where(h => h.GetCharacterInformation() != null).Take(2).ToList())
			{
				party.OnHeroInventorySlotClick(listed);
				GameHost.RunUntilIdle();
			}
			System.Text.StringBuilder log = new System.Text.StringBuilder();
			Application.LogCallback onLog = (condition, trace, type) => log.AppendLine(condition);
			Application.logMessageReceived += onLog;
			try
			{
				party.OnEnterDungeon();
				for (int i = 0; i < 10 && !ScreenText.Render().Contains("ArenaResult"); i++) GameHost.RunUntilIdle();
			}
			finally { Application.logMessageReceived -= onLog; }

			// EnterArena paid the arena stamina; the opponent's defence party was fought on the arena stage.
			Assert.Contains("loadScene: Arena/ArenaStage", log.ToString());
			Assert.Equal(stamina - GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.ARENA_OFFENSE, 1, 1, DUNGEON_DIFFICULTY.EASY).cost, user.arenaCost);
			// LeaveArena's answer on the result (scores 1010 -> 1000 for me, 1000 -> 900 for him) and in the user's data.
			ArenaResultScript result = UnityEngine.Object.FindObjectOfType<ResultScript>().arenaResultScript;
			string screen = ScreenText.Render(result.gameObject);
			Assert.Equal(user.username, result.myTeamInfo.userNickName.text);
			Assert.Equal("1010", result.myTeamInfo.prevScore.text);
			Assert.Equal("1000(+0)", result.myTeamInfo.curScore.text);
			Assert.Equal("900", result.enemyTeamInfo.curScore.text);
			Assert.Equal(1000, manager.arenaInfomation.score);
			// LeaveArena's reward reaches the user: a win 1234 gold, a loss 12345 gold and 10 honour.
			Assert.Contains(user.gold - gold, new[] { 1234, 12345 });
			Assert.Equal(user.gold - gold == 1234 ? honor : honor + 10, user.honor);
			Assert.Contains("displayName", screen);
		});
	}

	// A handler as the host delivers it, then the frames until the game waits again.
	static void Handle(string handler)
	{
		Assert.True(GameHost.Deliver(handler), "Nothing on screen handles " + handler);
		GameHost.RunUntilIdle();
	}

	// The arena tickets' slot of the shop and its buy button (CrystalShopSlot.OnBuy with the slot), then the buy popup's.
	static void BuyArenaTickets()
	{
		CrystalShopSlot slot = UnityEngine.Object.FindObjectsOfType<CrystalShopSlot>().First(s => s.gameObject.activeSelf && s.productData != null && s.productData.productType == CProductData.PRODUCT_TYPE.ARENA_MAX);
		slot.OnBuy(slot);
		GameHost.RunUntilIdle();
		Handle("OnBuy");
	}

	[Fact]
	public void TheArenaHeadersRefillBuysTheTicketsBackAndIsRefusedWithoutCrystals()
	{
		Lobby.Play("OpenArena\nOnQuit", output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			int max = Constants.MAX_ARENA_COST(user.level);
			user.arenaCost = 2;
			user.arenaUpdateTS = UserDataManager.Instance().Now;
			long cash = user.cash;
			// The arena's header button opens the crystal shop on the page with the arena tickets.
			Handle("RechargeArenaCost");
			string shop = ScreenText.Render();
			Assert.Contains("Name  [UILabel: \"Arena Tickets\"]", shop);
			BuyArenaTickets();
			Assert.Equal(max, user.arenaCost);
			Assert.Equal(cash - 30, user.cash);
			string bought = ScreenText.Render();
			Assert.Contains("Message  [UILabel: \"Text_CrystalShop_BuySuccess\"]", bought);
			Assert.Contains("crystalLabel  [UILabel: \"" + MyInfoScript.InsertComma((int)(cash - 30)) + "\"]", bought);
			Handle("OnQuit");

			// Short of the 30 crystals: refused, and neither the tickets nor the crystals change.
			user.arenaCost = 2;
			user.cash = 29;
			BuyArenaTickets();
			Assert.Contains("Text_CrystalShop_NotEnoughCrystal", ScreenText.Render());
			Handle("OnQuit");
			Assert.Equal(2, user.arenaCost);
			Assert.Equal(29, user.cash);
		});
	}
}
