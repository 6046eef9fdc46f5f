using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using UnityEngine;
using Xunit;

// Summon and gacha jobs: the lobby session through the host, by typed lines; the refusal and restock tests set the
// user's data up in code between lines (a short friendship balance, a full inventory, an emptied first prize).
[Collection("Game")]
public class SummonJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output) { return Lobby.LastScreen(output); }

	// A fresh account: 100 rare scrolls, 16 heroes, 40 items, 10,000,000 crystals, 4,950 friendship points.
	[Fact]
	public void HeroSummon_RareScroll_PaysOneScrollAddsTheHeroAndShowsItsCard()
	{
		Lobby.Play("OpenSummonHero\nshow\nSummonRare\nOnQuit\nshow", output =>
		{
			Assert.Contains("RareScroll  [UILabel: \"100\"]", Lobby.Screen(output, 2));
			Assert.Equal(99, Data.userSummonResourceInformation.rare_scroll);
			Assert.Equal(17, Data.charInfo.Count);
			CharacterInformation hero = Data.charInfo.Values.OrderBy(h => h.id).Last();
			string screen = Screen(output);
			Assert.Contains("RareScroll  [UILabel: \"99\"]", screen);
			Assert.Contains("SummonCard(Clone)", screen);
			Assert.Contains("[UILabel: \"" + Localization.Get(hero.proto.NAME) + "\"]", screen);
		});
	}

	[Fact]
	public void ElevenSummon_Crystals_PaysSevenHundredAddsElevenHeroesAndShowsElevenCards()
	{
		Lobby.Play("OpenSummonHero\nSummon10\nOnQuit\nOnQuit\nshow", output =>   // the full-mileage question's answer that goes on, the confirmation's OK
		{
			Assert.Equal(10000000 - 700, Data.userinfo.cash);
			Assert.Equal(16 + 11, Data.charInfo.Count);
			string screen = Screen(output);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,300\"]", screen);
			string cards = screen.Substring(screen.IndexOf("ElevenSummon(Clone)", StringComparison.Ordinal));
			Assert.Equal(11, cards.Split(new[] { "displayName  [UILabel:" }, StringSplitOptions.None).Length - 1);
		});
	}

	[Fact]
	public void FriendshipItemSummon_PaysOneHundredAndAddsTheItemShownInItsPopup()
	{
		Lobby.Play("OpenSummonHero\nSummonNormalItemFriend\nOnQuit\nshow", output =>
		{
			Assert.Equal(4950 - 100, Data.userinfo.friendshipScore);
			Assert.Equal(40 + 1, Data.ITEMS.Count);
			Assert.Contains("SummonItem(Clone)", Screen(output));
		});
	}

	[Fact]
	public void Summon_RefusedWhenShortOrWhenTheInventoryIsFull_ChangesNothing()
	{
		int heroes = 0, items = 0, rareScrolls = 0;
		string shortOfFriendship = null, heroesFull = null, itemsFull = null;
		Lobby.Play(output =>
		{
			Assert.Contains("Not enough friendship points.", shortOfFriendship);
			Assert.Contains(Localization.Get("Text_SlotInsufficiency_Hero"), heroesFull);
			Assert.Contains(Localization.Get("Text_SlotInsufficiency_Item"), itemsFull);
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

	// A draw from the shop menu, the generator started anew at the shop: the price question's OK pays 300 crystals, the reel turns
	// (a second show waits for it to stop) and the prize drawn (10000 gold, 50 soul coins or a hero, by the stock) is given
	// and taken from the stock; the user is its winner and the next draw costs twice as much.
	[Fact]
	public void WorldGacha_Draw_PaysTheCrystalsTakesThePrizeFromTheStockAndGivesIt()
	{
		Lobby.Play(output =>
		{
			Dictionary<string, int> before = Stock(Lobby.Screen(output, 4)), after = Stock(Lobby.LastScreen(output));
			string[] drawn = before.Keys.Where(icon => after[icon] == before[icon] - 1).ToArray();
			Assert.Single(drawn);
			Assert.All(before.Keys.Except(drawn), icon => Assert.Equal(before[icon], after[icon]));
			Assert.Contains("RewardPopup", Lobby.Screen(output, 2));
			Assert.Equal(10000000 - 300, Data.userinfo.cash);
			Assert.Equal(drawn[0] == "nene_gold" ? 10000000 + 10000 : 10000000, Data.userinfo.gold);
			Assert.Equal(drawn[0] == "nene_soulcoin" ? 10000 + 50 : 10000, Data.userinfo.soulcoin);
			Assert.Equal(drawn[0] == "nene_hero" ? 17 : 16, Data.charInfo.Count);
			string screen = Screen(output);
			Assert.DoesNotContain("RewardPopup", screen);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,700\"]", screen);
			Assert.Contains("Price  [UILabel: \"600\"]", screen);
			Assert.Contains("Name  [UILabel: \"" + Data.userinfo.username + "\"]", screen);
		},
		"OpenShopSubMenu",
		// The lobby's draws before (the element dungeons open that day) vary by weekday, so the generator starts anew here.
		(Action)(() => UnityEngine.Random.seed = 1),
		"OnWorldGacha", "show", "OnDraw", "OnQuit", "show", "show", "OnCloseRewardPopup", "show");
	}

	// The world gacha's stock on screen: each product's icon and the count left.
	static Dictionary<string, int> Stock(string screen)
	{
		return Regex.Matches(screen, "Remain  \\[UILabel: \"(\\d+)\"\\]\n\\s*ProductIcon  \\[UITexture: '([^']*)'\\]").Cast<Match>()
			.ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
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
