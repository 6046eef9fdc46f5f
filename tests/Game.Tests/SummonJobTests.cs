using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Summon and gacha jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the
// idle game, standing for a button the host cannot name or a change of the user's data before the tap).
[Collection("Game")]
public class SummonJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output) { return Lobby.LastScreen(output); }

	[Fact]
	public void HeroSummon_RareScroll_PaysOneScrollAddsTheHeroAndShowsItsCard()
	{
		int scrolls = 0, heroes = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(scrolls - 1, Data.userSummonResourceInformation.rare_scroll);
			Assert.Equal(heroes + 1, Data.charInfo.Count);
			CharacterInformation hero = Data.charInfo.Values.OrderBy(h => h.id).Last();
			string screen = Screen(output);
			Assert.Contains("RareScroll  [UILabel: \"" + (scrolls - 1) + "\"]", screen);
			Assert.Contains("SummonCard(Clone)", screen);
			Assert.Contains("[UILabel: \"" + Localization.Get(hero.proto.NAME) + "\"]", screen);
		},
		"OpenSummonHero",
		(Action)(() => { scrolls = Data.userSummonResourceInformation.rare_scroll; heroes = Data.charInfo.Count; }),
		"SummonRare",
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void ElevenSummon_Crystals_PaysSevenHundredAddsElevenHeroesAndShowsElevenCards()
	{
		int cash = 0, heroes = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(cash - 700, Data.userinfo.cash);
			Assert.Equal(heroes + 11, Data.charInfo.Count);
			ElevenSummonScript cards = UnityEngine.Object.FindObjectOfType<ElevenSummonScript>();
			Assert.NotNull(cards);
			Assert.Equal(11, cards.Cards.Count(c => c.gameObject.activeSelf));
			Assert.Contains("ElevenSummon(Clone)", Screen(output));
		},
		"OpenSummonHero",
		(Action)(() => { Data.userinfo.heroSlotBuyCount = 10; cash = Data.userinfo.cash; heroes = Data.charInfo.Count; }),
		"Summon10",
		"OnQuit",          // the full-mileage question's answer that goes on
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void FriendshipItemSummon_PaysOneHundredAndAddsTheItemShownInItsPopup()
	{
		int friendship = 0, items = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(friendship - 100, Data.userinfo.friendshipScore);
			Assert.Equal(items + 1, Data.ITEMS.Count);
			Assert.Contains("SummonItem(Clone)", Screen(output));
		},
		"OpenSummonHero",
		(Action)(() => { friendship = Data.userinfo.friendshipScore; items = Data.ITEMS.Count; }),
		"SummonNormalItemFriend",
		"OnQuit",          // the confirmation's OK
		"show");
	}

	[Fact]
	public void Summon_RefusedWhenShortOrWhenTheInventoryIsFull_ChangesNothing()
	{
		int heroes = 0, items = 0, rareScrolls = 0;
		string shortOfFriendship = null, heroesFull = null, itemsFull = null;
		Lobby.Play(output =>
		{
			Assert.Contains("Text_SummonHero_Error_Friendship", shortOfFriendship);
			Assert.Contains("Text_SlotInsufficiency_Hero", heroesFull);
			Assert.Contains("Text_SlotInsufficiency_Item", itemsFull);
			Assert.Equal(299, Data.userinfo.friendshipScore);
			Assert.Equal(rareScrolls, Data.userSummonResourceInformation.rare_scroll);
			Assert.Equal(heroes, Data.charInfo.Count);
			Assert.Equal(items, Data.ITEMS.Count);
		},
		"OpenSummonHero",
		(Action)(() => { Data.userinfo.friendshipScore = 299; rareScrolls = Data.userSummonResourceInformation.rare_scroll; }),
		"SummonNormalFriend",
		(Action)(() => { shortOfFriendship = Message(); }),
		"OnQuit",
		(Action)(() => { FillHeroes(); heroes = Data.charInfo.Count; }),
		"SummonRare",
		(Action)(() => { heroesFull = Message(); }),
		"OnRetry",         // Close
		(Action)(() => { FillItems(); items = Data.ITEMS.Count; }),
		"SummonNormalItemFriend",
		(Action)(() => { itemsFull = Message(); }),
		"OnRetry");
	}

	// The world gacha's restock refusal and winners list run whatever the date: the state is the one the local manager
	// leaves after the user drew the first prize (its pool empty, the user its winner, the restock cooldown from the table
	// running), which also keeps the staged draws of other players off (they run only once the cooldown is over).
	[Fact]
	public void WorldGacha_WhileRestocking_RefusesTheDrawAndListsTheFirstPrizeWinners()
	{
		int cash = 0;
		WorldGachaInformation info = null;
		string refused = null;
		Lobby.Play(output =>
		{
			int opened = output.IndexOf("> OnWorldGacha", StringComparison.Ordinal);
			string recharging = output.Substring(opened, output.IndexOf("> OnDraw", StringComparison.Ordinal) - opened);
			Assert.DoesNotContain("DrawButton", recharging.Replace("DisabledDrawButton", ""));
			Assert.Contains("DisabledDrawButton", recharging);
			Assert.DoesNotContain("RefreshTime  [UILabel: \"\"]", recharging);
			Assert.Contains("Remain  [UILabel: \"0\"]", recharging);
			Assert.Contains("Name  [UILabel: \"" + Data.userinfo.username + "\"]", recharging);
			Assert.Contains("상품 재입고 중입니다.", refused);
			Assert.Equal(cash, Data.userinfo.cash);
			Assert.Equal(300, info.price);
			Assert.Equal(0, info.freeCount);
			Assert.Equal(new[] { 0, 2, 3 }, info.productInfos.Select(p => p.count));
			Assert.Single(info.productInfos[0].list);
			Assert.All(info.productInfos.Skip(1), p => Assert.Empty(p.list));
			string popup = Screen(output);
			Assert.Contains("WinnersPopup", popup);
			Assert.Contains("[UILabel: \"" + Data.userinfo.username + "\"]", popup.Substring(popup.IndexOf("WinnersPopup")));
		},
		(Action)(() =>
		{
			UserDataManagerStandalone local = (UserDataManagerStandalone)Data;
			info = FreshWorldGacha(local);
			WorldGachaProductInformation first = info.productInfos.Find(p => p.shop_type == 1);
			first.count = 0;
			first.list.Add(new WorldGachaProductInformation.WinnerData { nId = Data.userinfo.nfguid, name = Data.userinfo.username, level = Data.userinfo.level, leader_vnum = Data.charInfo[Data.userinfo.leaderHeroID].vnum });
			info.refreshTime = Data.Now.AddMinutes(GameDataTable.Instance().GetRenewalCoolMin(info.id));
			cash = Data.userinfo.cash;
		}),
		"OpenShopSubMenu",
		"OnWorldGacha",
		"show",
		"OnDraw",
		"OnQuit",          // the price question's OK
		(Action)(() => { refused = Message(); }),
		"OnQuit",
		"OnShowMoreWinners",
		"show");
	}

	// A draw from the shop menu whose outcome is certain: only the first prize (10000 gold) is left in stock, four of it,
	// one already won by a staged other player (the local manager's own staged draw). Further staged draws may come with
	// each request (the stock holds enough for the user's draw), so the stock is checked against its winners.
	[Fact]
	public void WorldGacha_Draw_PaysTheCrystalsTakesThePrizeFromTheStockAndGivesIt()
	{
		int cash = 0, gold = 0;
		WorldGachaInformation info = null;
		Lobby.Play(output =>
		{
			string opened = output.Substring(output.IndexOf("> OnWorldGacha", StringComparison.Ordinal));
			Assert.Contains("Name  [UILabel: \"noname\"]", opened);
			Assert.Contains("Level  [UILabel: \"Lv.22\"]", opened);
			string drawn = output.Substring(output.IndexOf("> OnDraw", StringComparison.Ordinal));
			drawn = drawn.Substring(0, drawn.IndexOf("> OnCloseRewardPopup", StringComparison.Ordinal));
			Assert.Contains("RewardPopup", drawn);
			Assert.Contains("\"X 10000\"", drawn.Substring(drawn.IndexOf("RewardPopup", StringComparison.Ordinal)));
			Assert.Equal(cash - 300, Data.userinfo.cash);
			Assert.Equal(gold + 10000, Data.userinfo.gold);
			Assert.Equal(600, info.price);
			Assert.Equal(1, info.freeCount);
			WorldGachaProductInformation first = info.productInfos.Find(p => p.shop_type == 1);
			Assert.Single(first.list, w => w.name == Data.userinfo.username);
			Assert.Equal(4 - first.list.Count, first.count);
			Assert.All(info.productInfos.Where(p => p.shop_type != 1), p => Assert.Equal(0, p.count));
			string after = Screen(output);
			Assert.DoesNotContain("RewardPopup", after);
			Assert.Contains("Price  [UILabel: \"600\"]", after);
			Assert.Contains("Remain  [UILabel: \"" + first.count + "\"]", after);
		},
		(Action)(() =>
		{
			UserDataManagerStandalone local = (UserDataManagerStandalone)Data;
			info = FreshWorldGacha(local);
			foreach (WorldGachaProductInformation product in info.productInfos) product.count = product.shop_type == 1 ? 4 : 0;
			typeof(UserDataManagerStandalone).GetMethod("DrawWorldGacha", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(bool) }, null).Invoke(local, new object[] { info.id, true });
			cash = Data.userinfo.cash;
			gold = Data.userinfo.gold;
		}),
		"OpenShopSubMenu",
		"OnWorldGacha",
		"show",
		"OnDraw",
		"OnQuit",          // the price question's OK
		(Action)(() =>     // the reel turns for longer than the host's quiet wait: frames run on until it stops
		{
			WorldGachaScript gacha = UnityEngine.Object.FindObjectOfType<WorldGachaScript>();
			for (int i = 0; i < 5 && !gacha.RewardPopup.activeSelf; i++) GameHost.RunUntilIdle();
		}),
		"OnCloseRewardPopup",
		"show");
	}

	// The user's hero slots (40 with none bought) filled with heroes the local manager makes.
	static void FillHeroes()
	{
		UserDataManagerStandalone local = (UserDataManagerStandalone)Data;
		while (!Data.HasHeroFull) local.CreateHero();
	}

	// The user's item slots (150 with none bought) filled with further entries of an owned item.
	static void FillItems()
	{
		NewItemInformation owned = Data.ITEMS.Values.First();
		for (long id = 900000000; !Data.HasItemFull; id++) Data.ITEMS[id] = owned;
	}

	static string Message() { return Lobby.Message(); }

	// The local manager's world gacha stocked anew, as its products are made when the gacha opens.
	static WorldGachaInformation FreshWorldGacha(UserDataManagerStandalone local)
	{
		typeof(UserDataManagerStandalone).GetMethod("CreateWorldGachaProducts", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(local, null);
		return (WorldGachaInformation)typeof(UserDataManagerStandalone).GetField("worldGachaInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(local);
	}
}
