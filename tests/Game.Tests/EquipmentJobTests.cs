using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CSDataLibrary;
using Xunit;
using static Printed;

// Equipment, gems, runes and grinder jobs, each played by typed lines from the lobby: the equipment screen
// (`OpenItemInventory`) lists the items no hero wears, higher levels first, newest first among equals: the maxed items
// (`#1`..`#35`, the oldest being the element-set sword, plate, robe and ring, `click ItemSlot(Clone) #35`..`#32`, and
// the speed-set plate, `#31`), then the new account's five level-1 speed-set swords (`#36`..`#40`); a new account has
// 10,000,000 gold and crystals and 10,000 soul coins.
[Collection("Game")]
public class EquipmentJobTests
{
	const long StartGold = 10000000;

	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	static Dictionary<long, NewItemInformation> Items { get { return Data.ITEMS; } }

	static Dictionary<long, RuneInformation> Runes { get { return Data.RUNES; } }

	static long Number(string text) { return long.Parse(text.Replace(",", "").Replace("(", "").Replace(")", "").Replace("+", "")); }

	static long Gold(string screen) { return Number(LabelText(screen, "goldLabel")); }

	static int[] Gems(GEM_TYPE type) { return Data.userGemInfo.GetGemInformation(type).count; }

	[Fact]
	public void EquipAndUnequipItem()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #35\nOnEquip\nshow\nclick Slot0\nshow", output =>
		{
			// Worn: the sword shows in the hero's first slot and leaves the list.
			string worn = Lobby.Screen(output, 2);
			Assert.Contains("displayName  [UILabel: \"Element set Sword(Legend) + 2\"]", Block(worn, "Slot0"));
			Assert.Equal("39 / 150", LabelText(worn, "Amount"));
			// A tap on the slot takes it off for the level table's lift gold; it is back in the list.
			NewItemInformation sword = Items.Values.First(i => i.itemType == ITEM_TYPE.SWORD && i.set_type == ITEM_SET.SetProperty);
			Assert.All(Data.charInfo.Values, h => Assert.Equal(0, h.itemSlot0));
			Assert.All(Items.Values, i => Assert.Equal(0, i.equip_char_id));
			Assert.Equal(StartGold - sword.UNEQUIP_PRICE, Data.userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Equal("40 / 150", LabelText(screen, "Amount"));
			Assert.Contains("displayName  [UILabel: \"\"]", Block(screen, "Slot0"));
			Assert.Equal((StartGold - sword.UNEQUIP_PRICE).ToString("N0"), LabelText(screen, "goldLabel"));
		});
	}

	// The selected item's lock sign shows once it is locked, in the list as well; a second tap unlocks it.
	[Fact]
	public void LockItem()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #35\nOnLock\nshow\nOnLock\nshow", output =>
		{
			string locked = Lobby.Screen(output, 2);
			Assert.Contains("itemLock  [UISprite", Block(locked, "SelectedItem"));
			Assert.Contains("itemLock  [UISprite", Block(locked, "ItemSlot(Clone)", 35));
			Assert.DoesNotContain("itemLock", Block(locked, "ItemSlot(Clone)", 36));
			// The list goes from the highest level down.
			Assert.Contains("level  [UILabel: \"MAX\"]", Block(locked, "ItemSlot(Clone)", 1));
			Assert.Contains("level  [UILabel: \"1\"]", Block(locked, "ItemSlot(Clone)", 40));
			Assert.DoesNotContain("itemLock", Block(Lobby.LastScreen(output), "SelectedItem"));
			Assert.DoesNotContain("itemLock", Block(Lobby.LastScreen(output), "ItemInventory"));
			Assert.All(Items.Values, i => Assert.False(i.is_lock));
			Assert.Contains("(OnLock on HeroEquipment)", output);
		});
	}

	// The sale mode sells the tapped items for their price once the warning (legend items) is answered; a cancelled
	// warning sells nothing.
	[Fact]
	public void SellOneItemThenTwo()
	{
		Lobby.Play("OpenItemInventory\nOnSellMode\nclick ItemSlot(Clone) #40\nSellConfirm\nPressCancel\nshow\nSellConfirm\nPressOK\nshow\n" +
			"OnSellMode\nclick ItemSlot(Clone) #39\nclick ItemSlot(Clone) #38\nshow\nSellConfirm\nPressOK\nshow", output =>
		{
			string cancelled = Lobby.Screen(output, 4);
			Assert.Equal(StartGold, Gold(cancelled));
			Assert.Equal("40 / 150", LabelText(cancelled, "Amount"));
			long one = Number(LabelText(Block(cancelled, "ItemSell"), "price"));
			Assert.True(one > 0);
			string soldOne = Lobby.Screen(output, 3);
			Assert.Equal(StartGold + one, Gold(soldOne));
			Assert.Equal("39 / 150", LabelText(soldOne, "Amount"));
			long two = Number(LabelText(Block(Lobby.Screen(output, 2), "ItemSell"), "price"));
			Assert.Equal(2 * one, two);
			string screen = Lobby.LastScreen(output);
			Assert.Equal("37 / 150", LabelText(screen, "Amount"));
			Assert.Equal(StartGold + one + two, Data.userinfo.gold);
			Assert.Equal(StartGold + one + two, Gold(screen));
			Assert.Equal(37, Items.Count);
			Assert.Equal(2, Items.Values.Count(i => i.level == 1 && i.set_type == ITEM_SET.SetAtkSpeed && i.itemType == ITEM_TYPE.SWORD));
		});
	}

	// The batch sale takes the unlocked, unequipped items of the chosen stars and grades (six-star items of level 2 or
	// more excepted): of the five level-1 swords, a locked and a worn one stay.
	[Fact]
	public void BatchSell_LeavesLockedAndEquippedItems()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #40\nOnLock\nclick ItemSlot(Clone) #39\nOnEquip\nOnBatchSell\nclick Star6\nclick Grade5\nshow\nOnSell\nPressOK\nshow", output =>
		{
			List<NewItemInformation> swords = Items.Values.Where(i => i.level == 1 && i.star_rate == 6 && i.grade == ITEM_GRADE.LEGEND).ToList();
			Assert.Equal(2, swords.Count);
			Assert.Single(swords, i => i.is_lock);
			Assert.Single(swords, i => i.equip_char_id != 0);
			Assert.Equal(37, Items.Count);
			string chosen = Lobby.Screen(output, 2);
			Assert.Equal("3", LabelText(Block(chosen, "BatchSell"), "selectedCountLabel"));
			long price = Number(LabelText(Block(chosen, "BatchSell"), "totalPriceLabel"));
			Assert.Equal(3 * swords[0].SELL_PRICE, price);
			Assert.Equal(StartGold + price, Data.userinfo.gold);
			Assert.Equal("36 / 150", LabelText(Lobby.LastScreen(output), "Amount"));
		});
	}

	// Enhancing: the level-1 sword takes two items tapped from the list as materials (their fusion exp), paying the
	// build price for each, after the warning.
	[Fact]
	public void EnhanceItemWithTwoMaterials()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #40\nclick Fusion\nclick ItemSlot(Clone) #38\nclick ItemSlot(Clone) #37\nshow\nOnFusion\nOnQuit\nshow", output =>
		{
			string chosen = Block(Lobby.Screen(output, 2), "ItemFusion");
			Assert.Contains("Material1", chosen);
			Assert.Contains("Material2", chosen);
			long price = Number(LabelText(chosen, "Price"));
			NewItemInformation target = Items.Values.Single(i => i.itemType == ITEM_TYPE.SWORD && i.set_type == ITEM_SET.SetAtkSpeed && (i.level > 1 || i.exp > 0));
			NewItemInformation same = Items.Values.First(i => i.itemType == ITEM_TYPE.SWORD && i.set_type == ITEM_SET.SetAtkSpeed && i.level == 1);
			Assert.Equal(2 * same.BUILD_PRICE, price);
			Assert.Equal(38, Items.Count);
			Assert.Equal(StartGold - price, Data.userinfo.gold);
			Assert.Contains("level  [UILabel: \"" + target.level + "\"]", Block(Lobby.LastScreen(output), "Target"));
		});
	}

	// Enhancing without a material, or a maxed item, is refused with its message and nothing changes.
	[Fact]
	public void Enhance_RefusedWithoutMaterialOrAtMaxLevel()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #40\nclick Fusion\nOnFusion\nshow\nOnQuit\nclick Item\nclick ItemSlot(Clone) #35\nclick Fusion\nclick ItemSlot(Clone) #39\nOnFusion\nshow", output =>
		{
			Assert.Equal("Please select the materials.", LabelText(Lobby.Screen(output, 2), "Message"));
			string screen = Lobby.LastScreen(output);
			Assert.Equal("Already at the maximum level.", LabelText(screen, "Message"));
			Assert.DoesNotContain("Material1", Block(screen, "ItemFusion"));
			Assert.Equal(40, Items.Count);
			Assert.All(Items.Values.Where(i => i.set_type == ITEM_SET.SetAtkSpeed && i.itemType == ITEM_TYPE.SWORD), i => Assert.Equal(1, i.level));
			Assert.Equal(StartGold, Data.userinfo.gold);
		});
	}

	// The option change rerolls the unlocked options of the item for the exchange table's crystals; the locked first
	// option stays.
	[Fact]
	public void OptionChangeKeepsTheLockedOption()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #35\nOnOptionChange\nshow\nclick Lock1\nOnChangeOption\nOnQuit\nshow", output =>
		{
			string before = Block(Block(Lobby.Screen(output, 2), "OptionChange"), "Item");
			string after = Block(Block(Lobby.LastScreen(output), "OptionResult"), "Item");
			Assert.Equal(LabelText(before, "opt1Stat"), LabelText(after, "opt1Stat"));
			Assert.Equal(LabelText(before, "mainStat"), LabelText(after, "mainStat"));
			string[] rerolled = { LabelText(after, "opt2Stat"), LabelText(after, "opt3Stat"), LabelText(after, "opt4Stat") };
			Assert.DoesNotContain(LabelText(after, "opt1Stat"), rerolled);
			Assert.Equal(3, rerolled.Distinct().Count());
			Assert.Equal(StartGold - GameDataTable.Instance().GetItemExchangePay(6), Data.userinfo.cash);
		});
	}

	// A set's bonus lights on the worn slots once the hero wears the set table's count (two) of it; one piece alone
	// shows the set's name and table bonus unlit.
	[Fact]
	public void SetBonus_LightsWhenTheHeroWearsTwoPiecesOfOneSet()
	{
		Lobby.Play("OpenItemInventory\nclick ItemSlot(Clone) #35\nOnEquip\nshow\nclick ItemSlot(Clone) #34\nOnEquip\nshow", output =>
		{
			string one = Block(Lobby.Screen(output, 2), "Slot0");
			Assert.Contains("setLabel  [UILabel: \"Element set\"]", one);
			Assert.Contains("itemSetDescription  [UILabel: \"Element set: Element damage +10% with 2 pieces.\"]", one);
			Assert.DoesNotContain("On  [UISprite", one);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("On  [UISprite: 'hero_set_img(9)']", Block(screen, "Slot0"));
			Assert.Contains("On  [UISprite: 'hero_set_img(9)']", Block(screen, "Slot1"));
			Assert.Contains("displayName  [UILabel: \"Element set Plate(Legend)\"]", Block(screen, "Slot1"));
			CharacterInformation hero = Data.charInfo.Values.Single(h => h.itemSlot0 != 0);
			Assert.Equal(ITEM_SET.SetProperty, Items[hero.itemSlot0].set_type);
			Assert.Equal(ITEM_SET.SetProperty, Items[hero.itemSlot1].set_type);
		});
	}

	// A tap on the stage entry panel's sword drop opens its drop info: the item, its grade range from the drop's rate
	// row, and one slot per set it can drop in, each with its icon, name and table bonus.
	[Fact]
	public void ItemDropInfo_ShowsTheDropsGradesAndSets()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_2\nclick RewardSlot(Clone) #2\nshow\nclick CloseButton\nshow", output =>
		{
			string screen = Block(Lobby.Screen(output, 2), "ItemDropInfo(Clone)");
			Assert.Contains("Name  [UILabel: \"Sword\"]", screen);
			Assert.Contains("Grade  [UILabel: \"" + Localization.Get("Text_Item_ITEMGRADE_NORMAL") + " ~ " + Localization.Get("Text_Item_ITEMGRADE_LEGEND") + "\"]", screen);
			Assert.Equal(10, screen.Split("SetSlot(Clone)").Length - 1);
			Assert.Contains("Icon_SetATK", screen);
			Assert.Contains("Info  [UILabel: \"Attack set: Attack +15% with 2 pieces.\"]", screen);
			Assert.Contains("Info  [UILabel: \"Speed set: Attack speed +10% with 2 pieces.\"]", screen);
			Assert.DoesNotContain("ItemDropInfo(Clone)", Lobby.LastScreen(output));
		});
	}

	// The craft screen (the shop sub-menu's craft button): ten first-grade red gems make one of the next grade.
	[Fact]
	public void RefineGem_TurnsTenRedGemsIntoOneOfTheNextGrade()
	{
		Lobby.Play("OpenShopSubMenu\nOnCraft\nclick Grade1 #1\nOnRefineGem\nshow", output =>
		{
			Assert.Equal(new[] { 89, 100, 99 }, Gems(GEM_TYPE.RED_GEM).Take(3).ToArray());
			Assert.Equal(StartGold - Constants.REFINE_GRADE_COSTS[0], Data.userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Equal("89", LabelText(Block(screen, "Red"), "Amount1"));
			Assert.Equal("100(+1)", LabelText(Block(screen, "Next"), "Amount"));
			Assert.Equal((StartGold - Constants.REFINE_GRADE_COSTS[0]).ToString("N0"), LabelText(screen, "goldLabel"));
		});
	}

	// Rainbow gems take ten top-grade gems of each colour and 100,000 gold: nine are made from the 99 of each, the tenth
	// is refused as short of gems; the last grade of a colour cannot be refined. Refusals change nothing.
	[Fact]
	public void RefineRainbowGem_AndTheRefusals()
	{
		Lobby.Play("OpenShopSubMenu\nOnCraft\nclick Grade3 #1\nOnRefineGem\nshow\nOnQuit\nclick Grade1 #6\n" +
			string.Concat(Enumerable.Repeat("OnRefineGem\n", 9)) + "show\nOnRefineGem\nshow", output =>
		{
			Assert.Equal("This gem is already at the highest grade.", LabelText(Lobby.Screen(output, 3), "Message"));
			Assert.Equal("9(+1)", LabelText(Lobby.Screen(output, 2), "Amount"));
			Assert.Equal("Not enough gems. Refining needs 10.", LabelText(Lobby.LastScreen(output), "Message"));
			Assert.Equal(9, Gems(GEM_TYPE.RAINBOW_GEM)[0]);
			foreach (GEM_TYPE colour in new[] { GEM_TYPE.RED_GEM, GEM_TYPE.BLUE_GEM, GEM_TYPE.GREEN_GEM, GEM_TYPE.YELLOW_GEM, GEM_TYPE.GRAY_GEM })
				Assert.Equal(9, Gems(colour)[2]);
			Assert.Equal(StartGold - 9 * 100000, Data.userinfo.gold);
		});
	}

	// Splitting a second-grade gem gives ten of the grade below for the split cost; the bottom grade cannot be split.
	[Fact]
	public void GemDecomposition_AndTheBottomGradeRefused()
	{
		Lobby.Play("OpenShopSubMenu\nOnCraft\nclick Grade1 #1\nOnDecompositionGem\nshow\nOnQuit\nclick Grade2 #1\nOnDecompositionGem\nshow", output =>
		{
			Assert.Equal("A gem of the lowest grade cannot be split.", LabelText(Lobby.Screen(output, 2), "Message"));
			Assert.Equal(new[] { 109, 98, 99 }, Gems(GEM_TYPE.RED_GEM).Take(3).ToArray());
			Assert.Equal(StartGold - Constants.DECOMPOSITION_GRADE_COSTS[1], Data.userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Equal("109(+10)", LabelText(Block(screen, "Prev"), "Amount"));
			Assert.Equal("98", LabelText(Block(screen, "Red"), "Amount2"));
		});
	}

	// The rune goes into the hero's first slot, is locked there, and comes off again for the soul coins of its level;
	// the hero's closed second slot opens for 100 crystals.
	[Fact]
	public void RuneEquipLockUnequipAndOpenSlot()
	{
		Lobby.Play("OpenRuneInventory\nclick Rune1\nclick RuneSlot(Clone) #1\nOnEquip\nOnQuit\nshow\nclick RuneSlot0\nclick EquippedLock\nOnUnequip\nOnQuit\nclick RuneSlot1\nshow\nOnQuit\nshow", output =>
		{
			string worn = Lobby.Screen(output, 3);
			Assert.Contains("displayName  [UILabel: \"Rune 1(Legend)\"]", Block(worn, "RuneSlot0"));
			Assert.Equal("109/150", LabelText(worn, "RuneInventorySize"));
			Assert.Equal("Open the second rune slot for 100 crystals?", LabelText(Lobby.Screen(output, 2), "Message"));
			RuneInformation rune = Runes.Values.Single(r => r.is_lock);
			Assert.Equal(0, rune.equip_char_id);
			Assert.Equal(RUNE_TYPE.Rune1, rune.itemType);
			Assert.All(Data.charInfo.Values, h => Assert.Equal(0, h.runeSlot0));
			Assert.Equal(10000 - rune.UNEQUIP_PRICE, Data.userinfo.soulcoin);
			Assert.Equal(0, Data.charInfo.Values.Single(h => h.vnum == 87403).runeSlot1);
			string screen = Lobby.LastScreen(output);
			Assert.Equal("110/150", LabelText(screen, "RuneInventorySize"));
			Assert.Equal("9,999,900", LabelText(screen, "crystalLabel"));
			Assert.Equal(StartGold - 100, Data.userinfo.cash);
		});
	}

	// Random promotion turns two maxed legend runes of a type into a new level-1 legend rune for gold; fixed promotion
	// does the same for soul coins; the new rune is then enhanced with two runes tapped from the list as material.
	[Fact]
	public void RunePromoteAndEnhance()
	{
		Lobby.Play("OpenRuneInventory\nclick Rune2\nclick RuneSlot(Clone) #1\nOnPromoteForSelected\nclick RuneSlot(Clone) #12\nshow\nOnRandomPromote\nOnQuit\nclick PromoteClose\n" +
			"click RuneSlot(Clone) #2\nOnPromoteForSelected\nclick RuneSlot(Clone) #12\nshow\nOnFixedPromote\nOnQuit\nclick PromoteClose\nshow\n" +
			"click RuneSlot(Clone) #8\nOnEnhanceForSelected\nclick RuneSlot(Clone) #6\nclick RuneSlot(Clone) #5\nshow\nOnFusion\nOnQuit\nshow", output =>
		{
			long random = Number(LabelText(Lobby.Screen(output, 5), "RandomCost"));
			long soul = Number(LabelText(Lobby.Screen(output, 4), "FixedCost"));
			Assert.Contains("Material", Block(Lobby.Screen(output, 4), "RunePromote"));
			Assert.Equal(10000 - soul, Data.userinfo.soulcoin);
			string promoted = Lobby.Screen(output, 3);
			Assert.Equal("108/150", LabelText(promoted, "RuneInventorySize"));
			Assert.Equal(2, Block(promoted, "RunePage").Split("level  [UILabel: \"1\"]").Length - 1);
			// The list goes from the highest level down, so the two new runes come last.
			Assert.Contains("level  [UILabel: \"MAX\"]", Block(promoted, "RuneSlot(Clone)", 1));
			Assert.Contains("level  [UILabel: \"1\"]", Block(promoted, "RuneSlot(Clone)", 8));
			string enhance = Block(Lobby.Screen(output, 2), "RuneFusion");
			Assert.Contains("Material2", enhance);
			long price = Number(LabelText(enhance, "Price"));
			List<RuneInformation> news = Runes.Values.Where(r => r.itemType == RUNE_TYPE.Rune2 && r.level < 3).ToList();
			Assert.Equal(2, news.Count);
			Assert.All(news, r => Assert.Equal(RUNE_GRADE.LEGEND, r.grade));
			Assert.Single(news, r => r.level > 1 || r.exp > 0);
			Assert.Equal(106, Runes.Count);
			Assert.Equal(StartGold - random - price, Data.userinfo.gold);
			Assert.Equal((StartGold - random - price).ToString("N0"), LabelText(Lobby.LastScreen(output), "goldLabel"));
		});
	}

	// Promotion without a material is refused with its message; both runes stay and nothing is paid.
	[Fact]
	public void RunePromote_RefusedWithoutMaterial()
	{
		Lobby.Play("OpenRuneInventory\nclick Rune2\nclick RuneSlot(Clone) #1\nOnPromoteForSelected\nOnRandomPromote\nshow\nOnQuit\nOnFixedPromote\nshow", output =>
		{
			Assert.Equal("Please select a material rune.", LabelText(Lobby.Screen(output, 2), "Message"));
			Assert.Equal("Please select a material rune.", LabelText(Lobby.LastScreen(output), "Message"));
			Assert.Equal(110, Runes.Count);
			Assert.Equal(StartGold, Data.userinfo.gold);
			Assert.Equal(10000, Data.userinfo.soulcoin);
		});
	}

	// Two runes sold from the sale list (which leaves the locked rune out) pay their price after both warnings; the
	// batch sale of the legend grade then sells every free, unlocked legend rune, and the locked one stays.
	[Fact]
	public void RuneSellAndBatchSell()
	{
		Lobby.Play("OpenRuneInventory\nclick Rune5\nclick RuneSlot(Clone) #1\nclick SelectedLock\nOnMultipleSell\nshow\nclick RuneSlot(Clone) #1\nclick RuneSlot(Clone) #2\nshow\n" +
			"OnConfirmToMultipleSell\nPressOK\nPressOK\nshow\nOnBatchSell\nclick Grade5\nshow\nOnSell\nPressOK\nshow", output =>
		{
			Assert.Equal(9, Block(Lobby.Screen(output, 5), "RunePage").Split("RuneSlot(Clone)").Length - 1);
			long two = Number(LabelText(Block(Lobby.Screen(output, 4), "RuneSell"), "Price"));
			string sold = Lobby.Screen(output, 3);
			Assert.Equal("108/150", LabelText(sold, "RuneInventorySize"));
			Assert.Equal(StartGold + two, Gold(sold));
			string batch = Block(Lobby.Screen(output, 2), "RuneBatchSell");
			Assert.Equal("107", LabelText(batch, "SelectedCount"));
			long price = Number(LabelText(batch, "TotalPrice"));
			RuneInformation locked = Runes.Values.Single();
			Assert.True(locked.is_lock);
			Assert.Equal(RUNE_TYPE.Rune5, locked.itemType);
			Assert.Equal(2 * locked.SELL_PRICE, two);
			Assert.Equal(StartGold + two + price, Data.userinfo.gold);
			Assert.Equal("1/150", LabelText(Lobby.LastScreen(output), "RuneInventorySize"));
		});
	}

	// Grinding uses up a stone of the item's set for its gold and adds one grinding to a maxed item; the reset takes the
	// grindings off again for crystals; a stone sold in the grinder's sale pays its price.
	[Fact]
	public void GrindResetAndSellGrinder()
	{
		Lobby.Play("OpenItemGrinderInventory\nclick ItemSlot(Clone) #31\nclick GrinderSlot(Clone) #1\nshow\nOnGrinder\nOnQuit\nshow\nOnReset\nOnReset\nOnQuit\n" +
			"OnGrinderSellMode\nclick GrinderSlot(Clone) #5\nshow\nSellGrinderConfirm\nshow", output =>
		{
			long grind = Number(LabelText(Block(Lobby.Screen(output, 4), "Grinder", 2), "Price"));
			string ground = Lobby.Screen(output, 3);
			Assert.Contains("displayName  [UILabel: \"Speed set Plate(Legend) + 1\"]", Block(ground, "Grinder", 2));
			Assert.Equal(StartGold - grind, Gold(ground));
			Assert.All(Items.Values.Where(i => i.itemType == ITEM_TYPE.PLATE && i.set_type == ITEM_SET.SetAtkSpeed), i =>
			{
				Assert.Equal(0, i.GrinderCount);
				Assert.Equal(0, i.opt1_value_01 + i.opt2_value_01 + i.opt3_value_01 + i.opt4_value_01);
			});
			Assert.Equal(StartGold - 500, Data.userinfo.cash);
			long sale = Number(LabelText(Block(Lobby.Screen(output, 2), "ItemSell"), "price"));
			// The stones go from the highest grade down.
			Assert.Contains("Element set Grindstone(Legend)", Block(Lobby.Screen(output, 2), "GrinderSlot(Clone)", 1));
			Assert.Contains("Attack set Grindstone(Rare)", Block(Lobby.Screen(output, 2), "GrinderSlot(Clone)", 5));
			Assert.Equal(StartGold - grind + sale, Data.userinfo.gold);
			Assert.Equal(4, Block(Lobby.LastScreen(output), "ItemInventory").Split("GrinderSlot(Clone)").Length - 1);
			Assert.Equal(4, Data.GRINDERS.Count);
		});
	}
}
