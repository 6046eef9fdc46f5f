using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Arena jobs, played by typed lines from the lobby: the league screen and its tabs, an opponent's deck, the refresh and
// the weekly reward, a fight with its points and its replay, and the hall of honour. The arena opens with the local
// manager's "perfect refresh" notice, closed by the first OnQuit.
[Collection("Game")]
public class ArenaJobTests
{
	// The n-th (1 = first) opponent slot of the battle list as show prints it.
	static string Opponent(string screen, int n)
	{
		string[] slots = Part(screen, "Opponents").Split(new[] { "Opponent(Clone)" }, StringSplitOptions.None);
		return slots[n];
	}

	static string Face(CSDataLibrary.CHeroData hero)
	{
		return "Face  [UITexture: '" + hero.FACE.ToLowerInvariant() + "']";
	}

	[Fact]
	public void ArenaScreen_ShowsMyLeagueAndOpponents_AndItsTabs()
	{
		Lobby.Play("OpenArena\nOnQuit\nshow\nclick Ranking\nshow\nclick Reward\nshow\nclick Defence\nshow\nclick BattleList\nshow\nclick Battle\nshow", output =>
		{
			// My info and the battle list: GetArenaInfo's league, score and ten opponents, each with its leader's face.
			ArenaInfomation info = UserDataManager.Instance().arenaInfomation;
			string screen = Lobby.Screen(output, 6);
			Assert.Contains(Label("Score", info.score), screen);
			Assert.Contains(Label("Honor", UserDataManager.Instance().userinfo.honor), screen);
			Assert.Contains(Label("League", Localization.Get("Text_League_Tier_" + info.grade)), screen);
			Assert.Equal(10, info.opponents.Count);
			for (int i = 0; i < 10; i++)
			{
				string slot = Opponent(screen, i + 1);
				Assert.Contains(Label("NameLabel", info.opponents[i].name), slot);
				Assert.Contains(Face(GameDataTable.Instance().GetHeroInfo(info.opponents[i].leader_vnum)), slot);
				Assert.Contains("Deck  [UIButton: enabled]", slot);
			}

			// Ranking: the board of my tier (GetArenaUserRank), ten rankers, best score first.
			screen = Lobby.Screen(output, 5);
			Assert.Contains("Ranking  [UIToggle: on]", screen);
			Assert.Contains(info.grade + "  [UIToggle: on]", Part(screen, "Boards"));
			int[] scores = Regex.Matches(Part(screen, "List"), "scoreLabel  \\[UILabel: \"(\\d+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			Assert.Equal(10, scores.Length);
			Assert.Equal(scores.OrderByDescending(s => s), scores);
			// The refresh and defence buttons are the battle list's.
			Assert.DoesNotContain("RefreshBtn", screen);

			// Rewards: my tier's bands from the arena_rewards table.
			screen = Lobby.Screen(output, 4);
			Assert.Contains(info.grade + "_Tab  [UIToggle: on]", screen);
			Assert.Equal(GameDataTable.Instance().GetArenaRewards(info.grade).Length, Regex.Matches(Part(screen, "Rewards"), "Reward\\(Clone\\)").Count);

			// Defence log: who attacked my defence (GetArenaDefenceList).
			screen = Lobby.Screen(output, 3);
			Assert.Contains(Label("NameLabel", "Defence 1"), screen);
			Assert.Contains(Label("NameLabel", "Defence 10"), screen);

			// Back on the battle list tab: its ten opponents shown again; a slot's battle button opens the party screen
			// with my heroes to pick.
			screen = Lobby.Screen(output, 2);
			Assert.Contains("BattleList  [UIToggle: on]", screen);
			Assert.Equal(10, Count(Part(screen, "Opponents"), "Opponent(Clone)"));
			Assert.Contains(Label("NameLabel", info.opponents[9].name), Opponent(screen, 10));
			Assert.Contains("HeroSlot(Clone)  [UIButton: enabled]", Part(Lobby.LastScreen(output), "PartySetupPanel"));
		});
	}

	[Fact]
	public void OpponentsDeck_ShowsTheDefencePartyHeLeads_AndMyDefenceDeckIsEdited()
	{
		Lobby.Play("OpenArena\nOnQuit\nclick Deck #1\nshow\nOnClose\nclick DefenceBtn\nshow\nclick HeroSlot(Clone) #2\nSaveArenaDefenceDeck\nshow\nOnQuit\nshow", output =>
		{
			// The first opponent's deck (GetArenaOpponentPartyInfo): his name and score, five heroes of the table, his
			// listed leader first.
			ArenaOpponentInformation first = UserDataManager.Instance().arenaInfomation.opponents[0];
			string deck = Part(Lobby.Screen(output, 4), "OpponentDeck");
			Assert.Contains(Label("labelUserName", first.name), deck);
			Assert.Contains(Label("labelScore", first.score), deck);
			string[] heroes = Regex.Matches(deck, "portrait  \\[UITexture: '(h\\d{6})_").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(5, heroes.Length);
			Assert.All(heroes, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(int.Parse(h.Substring(1)))));
			Assert.Equal(first.leader_vnum, int.Parse(heroes[0].Substring(1)));
			Assert.Contains(Label("displayName", Localization.Get(GameDataTable.Instance().GetHeroInfo(first.leader_vnum).NAME)), Part(deck, "Hero0"));
			Assert.Contains("BattleButton  [UIButton: enabled]", deck);

			// My defence deck (the defence button): before any save, the first hero alone (GetArenaDefenceParty).
			Assert.Contains(Label("displayName", "Wicula"), Part(Part(Lobby.Screen(output, 3), "Members5"), "Slot0"));
			// A second hero in; a deck short of five asks first, and the OK saves it as the arena defence party.
			Assert.Contains(Label("Message", "The arena defence party is not full. Save it anyway?"), Lobby.Screen(output, 2));
			Party saved = UserDataManager.Instance().GetParty(PARTY_TYPE.ARENA_DEFENCE, 0);
			CharacterInformation[] members = new[] { saved.slot0, saved.slot1 }.Select(id => UserDataManager.Instance().charInfo[id]).ToArray();
			Assert.Equal(new[] { "Wicula", "Joker" }, members.Select(c => Localization.Get(c.proto.NAME)).ToArray());
			Assert.Equal(0L, saved.slot2);
			Assert.DoesNotContain("PartySetupPanel", Lobby.LastScreen(output));
		});
	}

	[Fact]
	public void Refresh_AsksFirstAndDrawsTheListAgain_AndTheWeeklyRewardIsShown()
	{
		Lobby.Play("OpenArena\nOnQuit\nshow\nclick RefreshBtn\nshow\nOnRetry\nshow\nclick RefreshBtn\nOnQuit\nOnQuit\nshow\nOnReward\nshow", output =>
		{
			string before = Part(Lobby.Screen(output, 5), "Opponents");
			// The refresh's question; OnRetry cancels and the list stays as it was.
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_League_Refresh").Split('{')[0], Lobby.Screen(output, 4));
			Assert.Equal(before, Part(Lobby.Screen(output, 3), "Opponents"));
			// OnQuit confirms: the screen is drawn again from the new GetArenaInfo list (the local refresh takes no crystals).
			ArenaInfomation info = UserDataManager.Instance().arenaInfomation;
			string after = Lobby.Screen(output, 2);
			for (int i = 0; i < 10; i++)
			{
				Assert.Contains(Label("NameLabel", info.opponents[i].name), Opponent(after, i + 1));
				Assert.Contains(Face(GameDataTable.Instance().GetHeroInfo(info.opponents[i].leader_vnum)), Opponent(after, i + 1));
			}
			Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", after);

			// The weekly reward (GetArenaReward): the popup with its 100 crystals, 10 soul coins and the hero 802400.
			string popup = Part(Lobby.LastScreen(output), "RewardPopup");
			Assert.Contains(Label("titleLabel", Localization.Get("Text_League_ReceiveReward_Title")), popup);
			Assert.Contains("rewardIcon  [UITexture: 'h802400_maxchick']", popup);
			Assert.Contains(Label("amountLabel", "100"), popup);
			Assert.Contains(Label("amountLabel", "X 10"), popup);
		});
	}

	[Fact]
	public void AnOpponentIsFoughtFromHisDeck_TheResultGivesItsPoints_AndTheReplayShowsTheFight()
	{
		// Back in the arena the list is dealt anew, each opponent's status at random: with no won opponent on it, the
		// player refreshes it (confirmed) until one shows.
		bool refresh = false;
		Func<string, string> look = _ => (refresh = !UnityEngine.Object.FindObjectsOfType<ArenaOpponentUserSlot>().Any(s => s.gameObject.activeInHierarchy && s.BattleStats.activeSelf)) ? "OnRefresh" : "";
		Func<string, string> confirm = _ => refresh ? "OnQuit" : "";
		var steps = "OpenArena\nOnQuit\nclick Deck #1\nclick BattleButton\nOnEnterDungeon\nshow\nOnQuit\nclick HeroSlot(Clone) #1\nclick HeroSlot(Clone) #2\nclick HeroSlot(Clone) #3\nclick HeroSlot(Clone) #6\nclick HeroSlot(Clone) #8\nOnEnterDungeon\nshow\nOnMap\nOnQuit".Split('\n').Cast<object>().ToList();
		for (int i = 0; i < 10; i++) steps.AddRange(new object[] { look, confirm });
		steps.AddRange(new object[] { "click BattleStats", "show", "RechargeArenaCost", "show" });
		Lobby.Play(output =>
		{
			UserInfo user = UserDataManager.Instance().userinfo;
			// The first opponent's deck, its battle button: the deck closes for the party screen, whose arena party
			// starts empty: entering without heroes is refused.
			Assert.DoesNotContain("OpponentDeck", Lobby.Screen(output, 4));
			Assert.Contains(Label("Message", "Please put your heroes in the party."), Lobby.Screen(output, 4));
			// Five heroes in (a party strong enough to win, which the replay below needs), the opponent's defence party fought on the arena stage; EnterArena paid the arena stamina.
			Assert.Contains("loadScene: Arena/ArenaStage", output);
			Assert.Equal(Constants.MAX_ARENA_COST(user.level) - GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.ARENA_OFFENSE, 1, 1, DUNGEON_DIFFICULTY.EASY).cost, user.arenaCost);

			// LeaveArena's answer on the result: my score 1010 -> 1000, his 1000 -> 900, my heroes.
			string result = Lobby.Screen(output, 3);
			string mine = Part(result, "MyTeam"), his = Part(result, "EnemyTeam");
			Assert.Contains(Label("Name", user.username), mine);
			Assert.Contains(Label("Prev", "1010"), mine);
			Assert.Contains(Label("Cur", "1000(+0)"), mine);
			Assert.Contains(Label("Prev", "1000"), his);
			Assert.Contains(Label("Cur", "900"), his);
			Assert.Contains(Label("displayName", "Wicula"), mine);
			Assert.Contains(Label("displayName", "Joker"), mine);
			// The win gives 1234 gold and no honour (the local manager's fixed points).
			Assert.Contains("Victory  [UISprite", result);
			Assert.Equal(10000000 + 1234, user.gold);
			Assert.Equal(999, user.honor);

			// Back in the arena, a won opponent's stats button replays the fight just saved: both teams' damage report.
			string report = Part(Lobby.Screen(output, 2), "BattleReport");
			Assert.Contains(Label("Total", "Total Damage"), Part(report, "MyTeam"));
			Assert.Contains(Label("displayName", "Wicula"), Part(report, "MyTeam"));
			Assert.Contains(Label("displayName", "Joker"), Part(report, "MyTeam"));
			Assert.Equal(5, Regex.Matches(Part(report, "EnemyTeam"), "_Slot\\(Clone\\)").Count);
			int[] damage = Regex.Matches(Part(report, "MyTeam"), "\n\\s{14}Value  \\[UILabel: \"(\\d+)\"\\]").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			Assert.Contains(Label("Value", damage.Sum()), Part(report, "MyTeam").Split('\n')[2]);

			// The spent ticket: the header's refill opens the crystal shop on the arena tickets (30 crystals).
			string tickets = Lobby.LastScreen(output);
			tickets = tickets.Substring(tickets.IndexOf(Label("Name", "Arena Tickets"), StringComparison.Ordinal));
			Assert.Contains(Label("CrystalPrice", "30"), tickets.Substring(0, tickets.IndexOf("Slot(Clone)", StringComparison.Ordinal)));
		}, steps.ToArray());
	}

	[Fact]
	public void HallOfHonour_ShowsPastRankersPageByPage_AndClosesToTheArena()
	{
		Lobby.Play("OpenArena\nOnQuit\nclick HallOfHonorBtn\nshow\nOnPrev\nshow\nOnPrev\nOnPrev\nshow\nOnClose\nOnQuit\nshow", output =>
		{
			// The hall's scene, which starts its own screen (GetHallOfHonor, three rankers a page).
			Assert.Contains("loadScene: HallOfHonor/ArenaGlory", output);
			string newest = Lobby.Screen(output, 4);
			Assert.Contains("HallOfArena", newest);
			Assert.Matches("Date  \\[UILabel: \"Week \\d+ of \\d{4}\"\\]", newest);
			Assert.DoesNotContain("Next  [UIButton", newest);
			Assert.Contains("Prev  [UIButton", newest);
			// An older week: the ranker "test2" of the first page with his defence party of the table's heroes.
			string older = Part(Lobby.Screen(output, 3), "User");
			Assert.Contains(Label("NameLabel", "test2"), older);
			string[] heroes = Regex.Matches(older, "portrait  \\[UITexture: '(h\\d{6})_").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
			Assert.NotEmpty(heroes);
			Assert.All(heroes, h => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(int.Parse(h.Substring(1)))));
			Assert.Contains("Next  [UIButton", Lobby.Screen(output, 3));
			// The fourth week is the second page's first: "test4", or a week without a ranker (the date alone).
			string second = Lobby.Screen(output, 2);
			Assert.Contains("HallOfArena", second);
			Assert.DoesNotContain(Label("NameLabel", "test2"), second);
			// Closing goes back to the lobby's arena.
			Assert.Contains("loadScene: 000_WorldMap/WorldMap", output.Substring(output.LastIndexOf("> OnClose", StringComparison.Ordinal)));
			Assert.Contains("HallOfHonorBtn  [UIButton: enabled]", Lobby.LastScreen(output));
		});
	}
}
