using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Printed;

// Shop jobs: the lobby session through the host, played by typed lines. The lobby's boards and the character package
// offered after them are closed first.
[Collection("Game")]
public class ShopJobTests
{
	const string Boards = "OnClose\nOnClose\nOnClose\n";   // the beginner board, the daily board, the character package

	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	// The shop menu's crystal shop opens on the summons; its item tab lists gold (1st) and keys (2nd), each slot with its
	// buy button and the buy popup's OK.
	[Fact]
	public void CrystalShop_BuysKeysAndGold_PaidInCrystals()
	{
		Lobby.Play(Boards +
			"OpenShopSubMenu\nOnCashStore\nclick Item\nshow\n" +
			"click BuyButton #2\nclick OkButton\nshow\nOnQuit\n" +
			"click BuyButton #1\nclick OkButton\nOnQuit\nshow", output =>
		{
			string page = Lobby.Screen(output, 3);
			Assert.Contains("Item  [UIToggle: on]", page);
			Assert.Contains("Name  [UILabel: \"70,000 Gold\"]\n          CrystalPrice  [UILabel: \"50\"]", page);
			Assert.Contains("Name  [UILabel: \"100 Keys\"]\n          CrystalPrice  [UILabel: \"60\"]", page);
			// keys: 60 crystals for 100 keys
			string keys = Lobby.Screen(output, 2);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_BuySuccess") + "\"]", keys);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,940\"]", keys);
			Assert.Equal(Data.userinfo.maxKey + 100, Data.userinfo.dungeonCost);
			Assert.Equal(1, Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.KEY_100].buy_count);
			// gold: 70,000 more (the local manager takes no crystals for it)
			string gold = Lobby.LastScreen(output);
			Assert.Contains("goldLabel  [UILabel: \"10,070,000\"]", gold);
			Assert.DoesNotContain("BuyPopup", gold);
			Assert.Equal(10070000, Data.userinfo.gold);
			Assert.Equal(10000000 - 60, Data.userinfo.cash);
			Assert.Equal(1, Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.GOLD_70000].buy_count);
		});
	}

	// Crystals are sold for real money: the header's crystal button opens the crystal page; the purchase goes through the
	// game's billing, which this device does not have, so it fails and nothing is granted.
	[Fact]
	public void CrystalShop_RealMoneyCrystals_RefusedUnpaid_NothingGranted()
	{
		Lobby.Play(Boards + "RechargeCrystal\nshow\nclick BuyButton #1\nclick OkButton\nshow\nOnQuit\nshow", output =>
		{
			Assert.Contains("[IabPlatform] OnInitializeFailed", output);
			string page = Lobby.Screen(output, 3);
			Assert.Contains("Crystal  [UIToggle: on]", page);
			Assert.Contains("Name  [UILabel: \"100 Crystals\"]\n          CashPrice  [UILabel: \"1,200\"]", page);
			string refused = Lobby.Screen(output, 2);
			Assert.Contains("BuyPopupPolicy\n      Title  [UILabel: \"100 Crystals\"]", refused);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_BuyFail") + "\"]", refused);
			Assert.DoesNotContain("[OnPurchaseItemOk]", output);
			Assert.Equal(10000000, Data.userinfo.cash);
			Assert.False(Data.limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.CASH_1));
			Assert.Contains("crystalLabel  [UILabel: \"10,000,000\"]", Lobby.LastScreen(output));
		});
	}

	// With a billing service that pays (set by this test alone), the same purchase is asked of the billing class by the
	// product's store key and, paid, the local manager's rule for the product applies.
	[Fact]
	public void CrystalShop_RealMoneyCrystals_PaidThroughTheBilling_AreBought()
	{
		Device.BillingPays = true;
		try
		{
			Lobby.Play(Boards + "RechargeCrystal\nclick BuyButton #1\nclick OkButton\nshow", output =>
			{
				Assert.Contains("[OnPurchaseItemOk] {\"productId\":\"cash_1\"", output);
				Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_CrystalShop_BuySuccess") + "\"]", Lobby.LastScreen(output));
				Assert.Equal(1, Data.limitedGoodsInformation[CProductData.PRODUCT_TYPE.CASH_1].buy_count);
			});
		}
		finally
		{
			Device.BillingPays = false;
		}
	}

	// The mileage list's claim button takes the reached grade's points (7000 for the legend grade) after the question;
	// then the gauge is empty and the button gone.
	[Fact]
	public void Mileage_ClaimTheReachedGrade_SpendsItsPoints()
	{
		Lobby.Play(Boards + "OpenShopSubMenu\nOnCashStore\nshow\nclick RewardBtn\nshow\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			Assert.Contains("Points  [UILabel: \"7000 / 7000\"]\n      RewardBtn  [UIButton: enabled]", Lobby.Screen(output, 4));
			Assert.Contains("Message  [UILabel: \"" + Localization.Format("Text_Mileage_YesNo", Localization.Get("Text_Mileage_LEGEND")) + "\"]", Lobby.Screen(output, 3));
			Assert.Contains("Message  [UILabel: \"" + Localization.Format("Text_Mileage_RewardGood", Localization.Get("Text_Mileage_LEGEND")) + "\"]", Lobby.Screen(output, 2));
			string after = Lobby.LastScreen(output);
			Assert.Contains("Points  [UILabel: \"0 / 7000\"]", after);
			Assert.DoesNotContain("RewardBtn", after);
			Assert.Equal(0, Data.userinfo.MileagePoint);
		});
	}

	// The random goods shop: the refresh (confirmed) deals the three open slots anew (rare scrolls for 10,000 gold) and
	// keeps the locked ones; one of them is bought and is sold out; the first locked slot is unlocked for 1,000 gold and
	// gets goods too, without the locked slots' overlay.
	[Fact]
	public void RandomGoodsShop_BuyRefreshAndUnlockASlot()
	{
		Lobby.Play(Boards +
			"OpenStore\nOnRefresh\nOnQuit\nshow\nclick BuyButton #2\nshow\nclick Buy\nshow\n" +
			"click BuyButton #4\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			string refreshed = Lobby.Screen(output, 5);
			Assert.Equal(3, Count(refreshed, "Name  [UILabel: \"" + Localization.Get("TextCommonEtc_RARE_SCROLL") + "\"]\n            PriceGold  [UILabel: \"10,000\"]"));
			Assert.Equal(9, Count(refreshed, "UnlockGold  [UILabel: \"1000\"]"));
			Assert.Contains("EtcPopup\n        Buy  [UIButton: enabled]", Lobby.Screen(output, 4));
			string bought = Lobby.Screen(output, 3);
			Assert.Equal(1, Count(bought, "SoldOut"));
			Assert.Contains("goldLabel  [UILabel: \"9,990,000\"]", bought);
			Assert.Contains("Message  [UILabel: \"" + Localization.Get("Text_Store_BuyComplete") + "\"]", Lobby.Screen(output, 2));
			string unlocked = Lobby.LastScreen(output);
			Assert.Equal(4, Count(unlocked, "Name  [UILabel: \"" + Localization.Get("TextCommonEtc_RARE_SCROLL") + "\"]"));
			Assert.Equal(8, Count(unlocked, "UnlockGold  [UILabel: \"1000\"]"));
			Assert.Contains("goldLabel  [UILabel: \"9,989,000\"]", unlocked);
			Assert.Equal(9989000, Data.userinfo.gold);
			// the lock overlay (LockDisable, a blank here that show leaves out) is off on every dealt slot
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GoodsScript>(), g => g.currentInfo != null && g.currentInfo.status != PACKAGE_STATUS_TYPE.LOCKED && g.LockDisable.activeSelf);
		});
	}

	static bool OwnsCostume(int id) { return Data.costumeInfos.Any(c => c.cnum == id); }

	// The costume shop offers its costume package over the shop (closed here); the costume tab's goods -> the heroes who
	// wear it -> the hero's costumes: the login gave the first, the second is bought for its 300 crystals.
	[Fact]
	public void CostumeShop_BuysACostumeForCrystals()
	{
		Lobby.Play(Boards +
			"OpenCostumeShop\nshow\nOnClose\nclick GoodsButton\nclick HeroBase(Clone)\nshow\n" +
			"click BuyButton\nOnBuyCostume\nOnRetry\nshow", output =>
		{
			string package = Lobby.Screen(output, 3);
			Assert.Contains("CostumePackagePurchasePopUpPanel", package);
			Assert.Contains("BuyButton1  [UIButton: enabled]", package);
			string list = Lobby.Screen(output, 2);
			Assert.DoesNotContain("CostumePackagePurchasePopUpPanel", list);
			Assert.Contains("Name  [UILabel: \"Wicula Costume II\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: enabled]", list);
			Assert.Contains("Name  [UILabel: \"Wicula Costume I\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: disabled]", list);
			Assert.Equal(10000000 - 300, Data.userinfo.cash);
			Assert.True(OwnsCostume(2));
			string screen = Lobby.LastScreen(output);
			Assert.Contains("crystalLabel  [UILabel: \"9,999,700\"]", screen);
			Assert.Contains("Name  [UILabel: \"Wicula Costume II\"]\n                Icon  [UITexture: '']\n                BuyButton  [UIButton: disabled]", screen);
		});
	}
}
