using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Shop jobs: the lobby session through the host; a step is a typed line or a tap (an Action run on the
// idle game, standing for a button the host cannot name or a change of the user's data before the tap).
[Collection("Game")]
public class ShopJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static string Screen(string output) { return Lobby.LastScreen(output); }

	static WorldMapScript WorldMap() { return UnityEngine.Object.FindObjectOfType<WorldMapScript>(); }

	static CrystalShopScript Shop() { return UnityEngine.Object.FindObjectOfType<CrystalShopScript>(); }

	// The lobby shop menu's crystal shop button (SubmenuScript.OnCashStore).
	static readonly Action OpenCashStore = () => WorldMap().OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_ShopFrom, CrystalShopScript.OpenPageType.SUMMON);

	// A shop tab: the toggle turned on runs its onChange (OnItem, OnSoul, OnCrystal...).
	static Action Tab(Func<CrystalShopScript, UIToggle> toggle) { return () => toggle(Shop()).value = true; }

	// A product slot's buy button (CrystalShopSlot.OnBuy with the slot itself).
	static Action BuySlot(CProductData.PRODUCT_TYPE type)
	{
		return () =>
		{
			CrystalShopSlot slot = UnityEngine.Object.FindObjectsOfType<CrystalShopSlot>().First(s => s.gameObject.activeSelf && s.productData != null && s.productData.productType == type);
			slot.OnBuy(slot);
		};
	}

	static string Message() { return Lobby.Message(); }

	[Fact]
	public void CrystalShop_BuyKeys_PaysSixtyCrystalsAndAddsOneHundredKeys()
	{
		int cash = 0, keys = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(cash - 60, Data.userinfo.cash);
			Assert.Equal(keys + 100, Data.userinfo.dungeonCost);
			Assert.Equal(1, Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.KEY_100].buy_count);
			string screen = Screen(output);
			Assert.Contains("crystalLabel  [UILabel: \"" + (cash - 60).ToString("N0") + "\"]", screen);
		},
		OpenCashStore,
		Tab(s => s.itemToggle),
		(Action)(() => { cash = Data.userinfo.cash; keys = Data.userinfo.dungeonCost; }),
		BuySlot(CProductData.PRODUCT_TYPE.KEY_100),
		"OnBuy",           // the buy popup's button
		"show");
	}

	[Fact]
	public void CrystalShop_RefusedWhenShortOfCrystals_ChangesNothing()
	{
		int keys = 0;
		string refusal = null;
		Lobby.Play(output =>
		{
			Assert.Contains("Text_CrystalShop_NotEnoughCrystal", refusal);
			Assert.Equal(59, Data.userinfo.cash);
			Assert.Equal(keys, Data.userinfo.dungeonCost);
			Assert.False(Data.limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.KEY_100));
		},
		OpenCashStore,
		Tab(s => s.itemToggle),
		(Action)(() => { Data.userinfo.cash = 59; keys = Data.userinfo.dungeonCost; }),
		BuySlot(CProductData.PRODUCT_TYPE.KEY_100),
		"OnBuy",
		(Action)(() => { refusal = Message(); }),
		"OnQuit");
	}

	[Fact]
	public void CrystalShop_NicknameChange_TakesTheNameTypedInTheBox()
	{
		Lobby.Play(output =>
		{
			Assert.Equal("Bob", Data.userinfo.username);
		},
		OpenCashStore,
		Tab(s => s.itemToggle),
		BuySlot(CProductData.PRODUCT_TYPE.NICKNAMEEDIT),
		"OnBuy",
		"text Bob",
		"OnOk",            // the name box's OK
		"OnQuit",          // the "change to Bob?" question's OK
		"show");
	}

	static StoreScript Store() { return UnityEngine.Object.FindObjectOfType<StoreScript>(); }

	static GoodsScript Goods(Func<ShopItemInformation, bool> which)
	{
		return Store().GetComponentsInChildren<GoodsScript>().First(g => g.gameObject.activeSelf && g.currentInfo != null && which(g.currentInfo));
	}

	// A goods slot's buy button (StoreScript.OnBuy with the slot).
	static Action BuyGoods(Func<ShopItemInformation, bool> which) { return () => Store().OnBuy(Goods(which)); }

	[Fact]
	public void RandomGoodsShop_BuyGoods_PaysItsGoldAndMarksItSoldOut()
	{
		long gold = 0;
		ShopItemInformation bought = null;
		Lobby.Play(output =>
		{
			Assert.Equal(gold - bought.package.price, Data.userinfo.gold);
			Assert.Equal(PACKAGE_STATUS_TYPE.SOLDOUT, bought.status);
			Assert.True(Goods(g => g == bought).SoldOut.activeSelf);
			Assert.Contains("SoldOut", Screen(output));
		},
		"OpenStore",
		(Action)(() =>
		{
			gold = Data.userinfo.gold;
			bought = Goods(g => g.status == PACKAGE_STATUS_TYPE.DISPLAY).currentInfo;
			Store().OnBuy(Goods(g => g == bought));
		}),
		"Buy",             // the goods popup's buy button
		"show");
	}

	[Fact]
	public void RandomGoodsShop_UnlockASlotAndRefresh_FollowTheLocalRules()
	{
		long gold = 0;
		int unlocked = 0;
		List<ShopItemInformation> beforeRefresh = null;
		string unlockDone = null;
		Lobby.Play(output =>
		{
			Assert.Equal(gold - 1000, Data.userinfo.gold);
			Assert.Contains("Text_Store_BuyComplete", unlockDone);
			Assert.Equal(unlocked + 1, beforeRefresh.Count(g => g.status != PACKAGE_STATUS_TYPE.LOCKED));
			// the refresh deals the unlocked slots anew: rare scrolls for gold
			ShopItemInformation[] after = Store().GetComponentsInChildren<GoodsScript>().Where(g => g.gameObject.activeSelf).Select(g => g.currentInfo).Take(unlocked + 1).ToArray();
			Assert.All(after, g => Assert.Equal(CSDataLibrary.REWARD_TYPE.RARE_SCROLL, g.package.type));
			Assert.DoesNotContain(after, g => beforeRefresh.Contains(g));
		},
		"OpenStore",
		(Action)(() =>
		{
			gold = Data.userinfo.gold;
			unlocked = Store().GetComponentsInChildren<GoodsScript>().Count(g => g.gameObject.activeSelf && g.currentInfo.status != PACKAGE_STATUS_TYPE.LOCKED);
		}),
		BuyGoods(g => g.status == PACKAGE_STATUS_TYPE.LOCKED),
		"OnQuit",          // "unlock the slot?" OK
		(Action)(() =>
		{
			unlockDone = Message();
			beforeRefresh = Store().GetComponentsInChildren<GoodsScript>().Where(g => g.gameObject.activeSelf).Select(g => g.currentInfo).ToList();
		}),
		"OnQuit",
		"OnRefresh",
		"OnQuit",          // "refresh for 5 crystals?" Refresh
		"show");
	}

	[Fact]
	public void Mileage_ClaimTheReachedGrade_SpendsItsPointsAndRefreshesTheGauge()
	{
		int points = 0, spent = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(points - spent, Data.userinfo.MileagePoint);
			Assert.Contains("Points  [UILabel: \"" + (points - spent) + " / 7000\"]", Screen(output));
		},
		OpenCashStore,
		(Action)(() =>
		{
			points = Data.userinfo.MileagePoint;
			MileageData.REWARD_GRADE grade = Data.userinfo.MILEAGE_GRADE;
			spent = grade == MileageData.REWARD_GRADE.RARE ? 1000 : grade == MileageData.REWARD_GRADE.HERO ? 4000 : 7000;
			Shop().mileageScript.OnReward(Shop().mileageScript.RewardBtn);   // the claim button
		}),
		"OnQuit",          // "claim the reward?" yes
		"OnQuit",          // the reward message's OK
		"show");
	}

	static bool OwnsCostume(int id) { return Data.costumeInfos.Any(c => c.cnum == id); }

	[Fact]
	public void CostumeShop_OffersTheCostumePackage_ThenBuysACostumeForCrystals_RefusedWhenShort()
	{
		int cash = 0;
		string package = null, packageBought = null, list = null, refusal = null;
		bool ownedAtRefusal = true;
		int cashAtRefusal = 0;
		Lobby.Play(output =>
		{
			// the costume package the local manager offers (two wedding costumes) opens over the shop; a purchase is answered
			// and the popup stays for the other one
			Assert.Contains("CostumePackagePurchasePopUpPanel", package);
			Assert.Contains("BuyButton1  [UIButton: enabled]", package);
			Assert.Contains("BuyButton2  [UIButton: enabled]", package);
			Assert.Contains("Text_CrystalShop_BuySuccess", packageBought);
			// the costume tab's goods -> the heroes who wear it -> the hero's costumes: the login gave the first, the second is for sale
			Assert.Contains("Name  [UILabel: \"Text_Costume_Wicula02\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: enabled]", list);
			Assert.Contains("Name  [UILabel: \"Text_Costume_Wicula01\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: disabled]", list);
			// 299 crystals: the popup's check asks to go to the crystal shop; declined, nothing changed
			Assert.Contains("Text_Costume_NotEnoughCrystal", refusal);
			Assert.Equal(299, cashAtRefusal);
			Assert.False(ownedAtRefusal);
			// bought: 300 crystals (its table price), the costume owned and its slot's buy button off
			Assert.Equal(cash - 300, Data.userinfo.cash);
			Assert.True(OwnsCostume(2));
			string screen = Screen(output);
			Assert.Contains("crystalLabel  [UILabel: \"" + (cash - 300).ToString("N0") + "\"]", screen);
			Assert.Contains("Name  [UILabel: \"Text_Costume_Wicula02\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: disabled]", screen);
			Assert.DoesNotContain("CostumePackagePurchasePopUpPanel", screen);
		},
		"OnClose", "OnClose", "OnClose",   // the lobby's beginner board, daily board and character package
		"OpenCostumeShop",
		(Action)(() => { package = ScreenText.Render(); }),
		"click BuyButton1",
		(Action)(() => { packageBought = Message(); }),
		"OnQuit",          // the purchase message's OK
		"OnClose",         // the package popup's close
		"click GoodsButton",
		"click HeroBase(Clone)",
		(Action)(() => { list = ScreenText.Render(); cash = Data.userinfo.cash; Data.userinfo.cash = 299; }),
		"click BuyButton", // the second costume's buy
		"OnBuyCostume",
		(Action)(() => { refusal = Message(); cashAtRefusal = Data.userinfo.cash; ownedAtRefusal = OwnsCostume(2); }),
		"OnRetry",         // "go to the crystal shop?" no
		(Action)(() => { Data.userinfo.cash = cash; }),   // the crystals back
		"OnBuyCostume",
		"OnRetry",         // "change the hero's costume now?" no
		"show");
	}

	static CProductData.PRODUCT_TYPE OfferedPackage()
	{
		PackagePurchasePopupScript popup = UnityEngine.Object.FindObjectOfType<PackagePurchasePopupScript>();
		return popup == null ? CProductData.PRODUCT_TYPE.NONE : popup.ProductSlotList[0].ProductType;
	}

	[Fact]
	public void SequentialPackage_OnANewMonthsRefresh_BuyingTheFirstOpensTheNext()
	{
		string first = null, bought = null, second = null;
		CProductData.PRODUCT_TYPE firstType = CProductData.PRODUCT_TYPE.NONE, secondType = CProductData.PRODUCT_TYPE.NONE;
		Lobby.Play(output =>
		{
			Assert.Contains("SequentialPackagePurchasePopUpPanel", first);
			Assert.Equal(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1, firstType);
			Assert.Contains("Text_CrystalShop_BuySuccess", bought);
			Assert.Contains("SequentialPackagePurchasePopUpPanel", second);
			Assert.Equal(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2, secondType);
			// the local rule: the bought box is no longer for sale, the next one is, the one after not yet
			Assert.False(Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1].buy_enable);
			Assert.True(Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2].buy_enable);
			Assert.False(Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3].buy_enable);
			// closed: the third is not offered and the day's check is stored
			Assert.DoesNotContain("SequentialPackagePurchasePopUpPanel", Screen(output));
			Assert.False(UtilFunctions.CheckAnotherDay("LastCheckedSequentialPackagePurchase"));
		},
		"OnClose", "OnClose", "OnClose",   // the lobby's beginner board, daily board and character package
		// the game stayed on into another month: the last limited-goods refresh and the boxes' daily check were before it,
		// so the next refresh puts the monthly boxes on sale and the town offers them
		(Action)(() =>
		{
			UtilFunctions.RemoveStoredDateTimeKey("LastUpdatedLimitedGoodsDate");
			UtilFunctions.RemoveStoredDateTimeKey("LastCheckedSequentialPackagePurchase");
		}),
		"OpenCostumeShop",
		"OnClose",         // the costume package popup
		"click BackButton", // back to the town: the town's refresh and its package popups
		(Action)(() => { first = ScreenText.Render(); firstType = OfferedPackage(); }),
		"click BuyButton",
		(Action)(() => { bought = Message(); }),
		"OnQuit",          // the purchase message's OK: the bought box's popup closes, the next box's opens
		(Action)(() => { second = ScreenText.Render(); secondType = OfferedPackage(); }),
		"OnClose",
		"show");
	}
}
