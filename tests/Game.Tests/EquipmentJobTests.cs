using System;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;
using UnityEngine;
using Xunit;

// Equipment, gems and grinder jobs: the lobby session through the host, with steps that stand for a tap the host
// cannot name (a slot or a gem button among many) run between the typed lines, as the button's own onClick would.
[Collection("Game")]
public class EquipmentJobTests
{
	static void Click(GameObject button)
	{
		EventDelegate.Execute(button.GetComponent<UIButton>().onClick);
	}

	static WorldMapScript WorldMap() { return UnityEngine.Object.FindObjectOfType<WorldMapScript>(); }

	static int[] Gems(GEM_TYPE type) { return (int[])UserDataManager.Instance().userGemInfo.GetGemInformation(type).count.Clone(); }

	static GameObject GemButton(string colour, int grade)
	{
		return UnityEngine.Object.FindObjectOfType<GemRefineryScript>().transform.Find("Slots/" + colour + "/Grade" + grade).gameObject;
	}

	// The shop sub-menu's craft button (SubmenuScript.OnCraft) calls OpenCraft(Lobby).
	static readonly Action OpenCraft = () => WorldMap().OpenCraft(CraftScript.BackTo.Lobby);

	[Fact]
	public void RefineGem_TurnsTenRedGemsIntoOneOfTheNextGrade()
	{
		int[] before = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			int[] after = Gems(GEM_TYPE.RED_GEM);
			Assert.Equal(before[0] - 10, after[0]);
			Assert.Equal(before[1] + 1, after[1]);
			Assert.Equal(gold - Constants.REFINE_GRADE_COSTS[0], UserDataManager.Instance().userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Amount1  [UILabel: \"" + after[0] + "\"]", screen);
			Assert.Contains("Amount  [UILabel: \"" + after[1] + "(+1)\"]", screen);
			Assert.Contains("goldLabel  [UILabel: \"" + UserDataManager.Instance().userinfo.gold.ToString("N0") + "\"]", screen);
		},
		OpenCraft,
		"show",
		(Action)(() => { before = Gems(GEM_TYPE.RED_GEM); gold = UserDataManager.Instance().userinfo.gold; Click(GemButton("Red", 1)); }),
		"OnRefineGem",
		"show");
	}

	// Rainbow gems take ten top-grade gems of each colour and 100,000 gold; the last grade cannot be refined and a
	// colour short of ten top-grade gems stops the rainbow recipe, both with a message and no change.
	[Fact]
	public void RefineRainbowGem_AndTheRefusals()
	{
		int[] red = null, rainbow = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(red[2] - 10, Gems(GEM_TYPE.RED_GEM)[2]);
			Assert.Equal(rainbow[0] + 1, Gems(GEM_TYPE.RAINBOW_GEM)[0]);
			Assert.Equal(gold - 100000, UserDataManager.Instance().userinfo.gold);
			Assert.Contains("Text_RefineLastGrade", output);
			Assert.Contains("Text_RefineNotEnoughGem", Lobby.LastScreen(output));
			Assert.Equal(5, Gems(GEM_TYPE.GRAY_GEM)[2]);
			Assert.Equal(rainbow[0] + 1, Gems(GEM_TYPE.RAINBOW_GEM)[0]);
			Assert.Equal(gold - 100000, UserDataManager.Instance().userinfo.gold);
		},
		OpenCraft,
		"show",
		(Action)(() => { red = Gems(GEM_TYPE.RED_GEM); rainbow = Gems(GEM_TYPE.RAINBOW_GEM); gold = UserDataManager.Instance().userinfo.gold; Click(GemButton("Red", 3)); }),
		"OnRefineGem",
		"show",
		(Action)(() => { Assert.Equal(red, Gems(GEM_TYPE.RED_GEM)); Assert.Equal(gold, UserDataManager.Instance().userinfo.gold); }),
		"OnQuit",
		(Action)(() => Click(GemButton("Rainbow", 1))),
		"OnRefineGem",
		(Action)(() => { UserDataManager.Instance().userGemInfo.GetGemInformation(GEM_TYPE.GRAY_GEM).count[2] = 5; }),
		"OnRefineGem",
		"show");
	}

	// The inventory's hero preview turns the world map's preview camera to the model's skinned meshes every frame; the
	// shipped hero models have no skinned mesh yet (and the camera is added where a scene lacks it), so the session adds
	// them (the preview is not part of these jobs).
	static readonly Action PreviewCamera = () =>
	{
		GameObject cam = WorldMap().GetPreviewCamForInv();
		if (cam.GetComponent<Camera>() == null) cam.AddComponent<Camera>();
	};

	static void PreviewModels()
	{
		foreach (PlayerController model in UnityEngine.Object.FindObjectsOfType<PlayerController>())
			if (model.GetComponentInChildren<SkinnedMeshRenderer>() == null) model.gameObject.AddComponent<SkinnedMeshRenderer>();
	}

	static HeroEquipmentScript Equipment() { return UnityEngine.Object.FindObjectOfType<HeroEquipmentScript>(); }

	static Dictionary<long, NewItemInformation> Items() { return UserDataManager.Instance().ITEMS; }

	// A tap on an item of the equipment screen's inventory list.
	static Action TapItem(Func<NewItemInformation> pick)
	{
		return () => { HeroEquipmentScript equipment = Equipment(); equipment.OnItem(equipment.itemInventory.GetSelectedItemSlot(pick().id)); };
	}

	static NewItemInformation FirstSword() { return Items().Values.First(i => i.itemType == ITEM_TYPE.SWORD && i.equip_char_id == 0); }

	// The hero shown on the equipment screen (the inventory's selected hero).
	static CharacterInformation Hero() { return UserDataManager.Instance().charInfo[UnityEngine.Object.FindObjectOfType<WorldInventoryScript>().SelectedCharacterID]; }

	[Fact]
	public void EquipItem_PutsTheSwordOnTheHeroAndShowsItInItsSlot()
	{
		NewItemInformation sword = null;
		Lobby.Play(output =>
		{
			CharacterInformation hero = Hero();
			Assert.Equal(sword.id, hero.itemSlot0);
			Assert.Equal(hero.id, sword.equip_char_id);
			Assert.Null(Equipment().itemInventory.GetSelectedItemSlot(sword.id));
			Assert.Contains("Slot0", Lobby.LastScreen(output));
			Assert.Contains("displayName  [UILabel: \"" + Equipment().equipSlots[0].displayName.text + "\"]", Lobby.LastScreen(output));
			Assert.Contains("Amount  [UILabel: \"39 / ", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() => { PreviewModels(); sword = FirstSword(); TapItem(() => sword)(); }),
		"OnEquip",
		"show");
	}

	// A set's bonus lights on the worn slots once the hero wears the set table's count (two) of it; one piece alone
	// shows the set's name and table bonus unlit.
	[Fact]
	public void SetBonus_LightsWhenTheHeroWearsTwoPiecesOfOneSet()
	{
		NewItemInformation sword = null, plate = null;
		Func<int, bool> lit = i => Equipment().equipSlots[i].SetAtkObj.transform.Find("On").gameObject.activeSelf;
		Lobby.Play(output =>
		{
			Assert.Equal(sword.id, Hero().itemSlot0);
			Assert.Equal(plate.id, Hero().itemSlot1);
			Assert.True(lit(0) && lit(1));
			string screen = Lobby.LastScreen(output);
			Assert.Contains("setLabel  [UILabel: \"" + Localization.Get("Text_Item_ITEMSET_" + sword.set_type) + "\"]", screen);
			Assert.Contains("itemSetDescription  [UILabel: \"Element set: Element damage +10% with 2 pieces.\"]", screen);
			Assert.Contains("On  [UISprite: 'hero_set_img(9)']", screen);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() =>
		{
			PreviewModels();
			plate = Items().Values.First(i => i.itemType == ITEM_TYPE.PLATE && i.set_type == ITEM_SET.SetProperty && i.equip_char_id == 0);
			sword = Items().Values.First(i => i.itemType == ITEM_TYPE.SWORD && i.set_type == ITEM_SET.SetProperty && i.equip_char_id == 0);
			TapItem(() => sword)();
		}),
		"OnEquip",
		(Action)(() => { Assert.False(lit(0)); TapItem(() => plate)(); }),
		"OnEquip",
		"show");
	}

	// A tap on the stage entry panel's sword drop opens its drop info: the item, its grade range from the drop's rate
	// row, and one slot per set it can drop in, each with its icon, name and table bonus.
	[Fact]
	public void ItemDropInfo_ShowsTheDropsGradesAndSets()
	{
		Lobby.Play(output =>
		{
			string screen = Lobby.Screen(output, 2);
			Assert.Contains("ItemDropInfo(Clone)", screen);
			Assert.Contains("Name  [UILabel: \"Sword\"]", screen);
			Assert.Contains("Grade  [UILabel: \"" + Localization.Get("Text_Item_ITEMGRADE_NORMAL") + " ~ " + Localization.Get("Text_Item_ITEMGRADE_LEGEND") + "\"]", screen);
			Assert.Equal(10, screen.Split("SetSlot(Clone)").Length - 1);
			Assert.Contains("Icon_SetATK", screen);
			Assert.Contains("Info  [UILabel: \"Attack set: Attack +15% with 2 pieces.\"]", screen);
			Assert.Contains("Info  [UILabel: \"Speed set: Attack speed +10% with 2 pieces.\"]", screen);
		},
		"SwitchTownToWorldMap",
		"click 1_2",
		(Action)(() => UnityEngine.Object.FindObjectsOfType<RewardSlot>().First(s => s.gameObject.activeInHierarchy && s.IS_ITEM).RewardInfoPopup()),
		"click CloseButton",
		(Action)(() => Assert.Null(UnityEngine.Object.FindObjectOfType<ItemDropInfoScript>())));
	}

	// Unequipping pays the level table's lift gold and returns the item to the list; a lock is kept by the item and
	// the lock mark shows on its slot.
	[Fact]
	public void UnequipAndLockItem()
	{
		NewItemInformation sword = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(0, Hero().itemSlot0);
			Assert.Equal(0, sword.equip_char_id);
			Assert.Equal(gold - sword.UNEQUIP_PRICE, UserDataManager.Instance().userinfo.gold);
			Assert.True(sword.is_lock);
			Assert.True(Equipment().itemInventory.GetSelectedItemSlot(sword.id).itemLock.activeSelf);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() => { PreviewModels(); sword = FirstSword(); TapItem(() => sword)(); }),
		"OnEquip",
		(Action)(() => { gold = UserDataManager.Instance().userinfo.gold; Equipment().OnEquipSlot(Equipment().equipSlots[0]); }),
		"show",
		TapItem(() => sword),
		"OnLock",
		"show");
	}

	[Fact]
	public void SellItems_PaysTheirPriceAfterTheWarning()
	{
		NewItemInformation[] sold = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(gold + sold.Sum(i => i.SELL_PRICE), UserDataManager.Instance().userinfo.gold);
			Assert.All(sold, i => Assert.False(Items().ContainsKey(i.id)));
			Assert.Contains("(PressOK on SaleWarning)", output);
			Assert.Contains("Amount  [UILabel: \"38 / ", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenItemInventory",
		"OnSellMode",
		(Action)(() =>
		{
			PreviewModels();
			gold = UserDataManager.Instance().userinfo.gold;
			sold = Items().Values.Where(i => i.equip_char_id == 0).Take(2).ToArray();
			foreach (NewItemInformation item in sold) TapItem(() => item)();
		}),
		"SellConfirm",
		"PressOK",
		"show");
	}

	// The batch sale takes the unlocked, unequipped items of the chosen stars and grades (six-star items of level 2 or
	// more excepted); a locked and an equipped item of that kind stay.
	[Fact]
	public void BatchSell_LeavesLockedAndEquippedItems()
	{
		NewItemInformation locked = null, equipped = null;
		List<NewItemInformation> kind = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			Assert.True(Items().ContainsKey(locked.id));
			Assert.True(Items().ContainsKey(equipped.id));
			List<NewItemInformation> sold = kind.Where(i => i != locked && i != equipped).ToList();
			Assert.NotEmpty(sold);
			Assert.All(sold, i => Assert.False(Items().ContainsKey(i.id)));
			Assert.Equal(gold + sold.Sum(i => i.SELL_PRICE), UserDataManager.Instance().userinfo.gold);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() =>
		{
			PreviewModels();
			kind = Items().Values.Where(i => i.star_rate == 6 && i.level < 2 && i.grade == ITEM_GRADE.LEGEND).ToList();
			locked = kind[0];
			equipped = kind[1];
			TapItem(() => locked)();
		}),
		"OnLock",
		TapItem(() => equipped),
		"OnEquip",
		"OnBatchSell",
		(Action)(() =>
		{
			HeroEquipmentBatchSellScript batch = Equipment().batchSellScript;
			gold = UserDataManager.Instance().userinfo.gold;
			batch.starToggles[5].value = true;
			batch.gradeToggles[4].value = true;
		}),
		"OnSell",
		"PressOK",
		"show");
	}

	// Fusion: the level-1 sword takes two items as materials (their fusion exp) and pays the build price for each; the
	// same session rerolls its options with the first one locked, for the exchange table's cash.
	[Fact]
	public void FusionAndOptionChange()
	{
		NewItemInformation target = null;
		NewItemInformation[] materials = null;
		long gold = 0, cash = 0;
		int oldLevel = 0, price = 0;
		ITEM_STAT lockedStat = ITEM_STAT.NONE;
		Lobby.Play(output =>
		{
			Assert.All(materials, m => Assert.False(Items().ContainsKey(m.id)));
			Assert.True(target.level > oldLevel);
			Assert.Equal(gold - price, UserDataManager.Instance().userinfo.gold);
			Assert.Contains("(OnFusion on ItemFusion)", output);
			Assert.Equal(cash - GameDataTable.Instance().GetItemExchangePay(target.star_rate), UserDataManager.Instance().userinfo.cash);
			Assert.Equal(lockedStat, target.opt1_stat);
			// The unlocked options are drawn again: distinct, and neither the main nor the locked stat.
			ITEM_STAT[] rerolled = { target.opt2_stat, target.opt3_stat, target.opt4_stat };
			Assert.DoesNotContain(lockedStat, rerolled);
			Assert.DoesNotContain(target.main_stat, rerolled);
			Assert.Equal(3, rerolled.Distinct().Count());
			string screen = Lobby.LastScreen(output);
			Assert.Contains("OptionResult", screen);
			Assert.Contains("level  [UILabel: \"" + target.level, screen);
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() =>
		{
			PreviewModels();
			target = Items().Values.First(i => i.level == 1 && i.equip_char_id == 0);
			oldLevel = target.level;
			TapItem(() => target)();
		}),
		"click Fusion",
		(Action)(() =>
		{
			gold = UserDataManager.Instance().userinfo.gold;
			price = target.BUILD_PRICE * 2;
			materials = Items().Values.Where(i => i != target && i.equip_char_id == 0 && !i.is_lock).Take(2).ToArray();
			foreach (NewItemInformation m in materials) TapItem(() => m)();
		}),
		"OnFusion",
		"OnQuit",
		(Action)(() => { cash = UserDataManager.Instance().userinfo.cash; lockedStat = target.opt1_stat; }),
		"OnOptionChange",
		"click Lock1",
		"OnChangeOption",
		"OnQuit",
		"show");
	}
	static HeroRuneScript Runes() { return UnityEngine.Object.FindObjectOfType<HeroRuneScript>(); }

	static Dictionary<long, RuneInformation> RuneData() { return UserDataManager.Instance().RUNES; }

	// A tap on a rune of the rune screen's list.
	static Action TapRune(Func<RuneInformation> pick)
	{
		return () => { InventoryRuneSplitContainer list = Runes().Inventory; list.OnRuneSlotClicked(list.RuneGrid.FindSlot(pick().id)); };
	}

	static RuneInformation FreeRune(RUNE_TYPE type) { return RuneData().Values.First(r => r.itemType == type && r.equip_char_id == 0 && !r.is_lock); }

	// The rune goes into the hero's first slot, is locked there, and comes off again for the soul coins of its level;
	// the transcended hero's closed second slot opens for 100 crystals.
	[Fact]
	public void RuneEquipLockUnequipAndOpenSlot()
	{
		RuneInformation rune = null;
		CharacterInformation hero = null;
		long soul = 0, cash = 0;
		Lobby.Play(output =>
		{
			Assert.Equal(0, hero.runeSlot0);
			Assert.Equal(0, rune.equip_char_id);
			Assert.True(rune.is_lock);
			Assert.Equal(soul - rune.UNEQUIP_PRICE, UserDataManager.Instance().userinfo.soulcoin);
			Assert.Equal(0, hero.runeSlot1);
			Assert.Equal(cash - 100, UserDataManager.Instance().userinfo.cash);
			Assert.Contains("RuneInventorySize  [UILabel: \"" + RuneData().Count + "/", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenRuneInventory",
		"click Rune1",
		(Action)(() => { PreviewModels(); hero = Hero(); rune = FreeRune(RUNE_TYPE.Rune1); TapRune(() => rune)(); }),
		"OnEquip",
		"OnQuit",
		(Action)(() => { Assert.Equal(rune.id, hero.runeSlot0); Assert.Equal(hero.id, rune.equip_char_id); Assert.Equal(PROTO_ID.EMPTY, hero.runeSlot1); }),
		"click RuneSlot0",
		"click EquippedLock",
		(Action)(() => { soul = UserDataManager.Instance().userinfo.soulcoin; cash = UserDataManager.Instance().userinfo.cash; }),
		"OnUnequip",
		"OnQuit",
		"click RuneSlot1",
		"OnQuit",
		"show");
	}
	static HeroRunePromoteScript Promote() { return UnityEngine.Object.FindObjectOfType<HeroRunePromoteScript>(); }

	// A tap on a rune of the promotion screen's candidate list.
	static Action TapCandidate(Func<RuneInformation> pick)
	{
		return () => { InventoryRuneSplitContainer list = Promote().MaterialCandidatesContainer; list.OnRuneSlotClicked(list.RuneGrid.FindSlot(pick().id)); };
	}

	// The steps to the promotion screen of a free Rune2 with another free Rune2 tapped as its material; picked gets
	// the two before the next line.
	static object[] PromoteRune2(Action<RuneInformation, RuneInformation> picked)
	{
		RuneInformation target = null;
		return new object[]
		{
			PreviewCamera,
			"OpenRuneInventory",
			"click Rune2",
			(Action)(() => { PreviewModels(); target = FreeRune(RUNE_TYPE.Rune2); TapRune(() => target)(); }),
			"OnPromoteForSelected",
			(Action)(() =>
			{
				RuneInformation material = RuneData().Values.First(r => r.itemType == RUNE_TYPE.Rune2 && r != target && r.equip_char_id == 0);
				TapCandidate(() => material)();
				picked(target, material);
			}),
		};
	}

	// Random promotion turns two maxed legend runes of a type into a new level-1 legend rune for gold; fixed promotion
	// keeps the target's main stat for soul coins; the new level-1 rune is then enhanced with two runes as material.
	[Fact]
	public void RunePromoteAndEnhance()
	{
		RuneInformation target = null, material = null, fixedTarget = null, fixedMaterial = null, promoted = null;
		RuneInformation[] enhance = null;
		long gold = 0, soul = 0;
		int oldExp = 0, buildPrice = 0;
		Lobby.Play(output =>
		{
			Assert.All(new[] { target, material, fixedTarget, fixedMaterial }, r => Assert.False(RuneData().ContainsKey(r.id)));
			Assert.Equal(soul - fixedTarget.FIXED_PROMOTE_PRICE, UserDataManager.Instance().userinfo.soulcoin);
			Assert.Contains(RuneData().Values, r => r.itemType == RUNE_TYPE.Rune3 && r.level == 1 && r.main_stat == fixedTarget.main_stat);
			Assert.All(enhance, r => Assert.False(RuneData().ContainsKey(r.id)));
			Assert.True(promoted.level > 1 || promoted.exp > oldExp);
			Assert.Equal(gold - enhance.Length * buildPrice, UserDataManager.Instance().userinfo.gold);
			Assert.Contains("(OnFusion on RuneFusion)", output);
		},
		PromoteRune2((t, m) => { target = t; material = m; gold = UserDataManager.Instance().userinfo.gold; }).Concat(new object[] {
		"OnRandomPromote",
		"OnQuit",
		(Action)(() =>
		{
			Assert.Equal(gold - target.RANDOM_PROMOTE_PRICE, UserDataManager.Instance().userinfo.gold);
			promoted = RuneData().Values.Single(r => r.itemType == RUNE_TYPE.Rune2 && r.level == 1);
			Assert.Equal(RUNE_GRADE.LEGEND, promoted.grade);
			fixedTarget = FreeRune(RUNE_TYPE.Rune3);
			fixedMaterial = RuneData().Values.First(r => r.itemType == RUNE_TYPE.Rune3 && r != fixedTarget && r.equip_char_id == 0);
			soul = UserDataManager.Instance().userinfo.soulcoin;
			TapCandidate(() => fixedTarget)();
			TapCandidate(() => fixedMaterial)();
		}),
		"OnFixedPromote",
		"OnQuit",
		"click PromoteClose",
		TapRune(() => promoted),
		"OnEnhanceForSelected",
		(Action)(() =>
		{
			gold = UserDataManager.Instance().userinfo.gold;
			oldExp = promoted.exp;
			buildPrice = promoted.BUILD_PRICE;
			enhance = RuneData().Values.Where(r => r.itemType == RUNE_TYPE.Rune4 && r.equip_char_id == 0).Take(2).ToArray();
			foreach (RuneInformation r in enhance) TapRune(() => r)();
		}),
		"OnFusion",
		"OnQuit",
		"show" }).ToArray());
	}

	static Dictionary<long, GrinderInformation> Grinders() { return UserDataManager.Instance().GRINDERS; }

	// A tap on a grinding stone of the equipment screen's list.
	static Action TapGrinder(Func<GrinderInformation> pick)
	{
		return () => { HeroEquipmentScript equipment = Equipment(); equipment.OnGrinderSlot(equipment.itemInventory.GetSelectedGrinderSlot(pick().id)); };
	}

	// Grinding uses up a stone of the item's set for its gold and adds one grinding to a maxed item; the reset takes the
	// grindings off again; a stone sold in the grinder's sale pays its price.
	[Fact]
	public void GrindResetAndSellGrinder()
	{
		NewItemInformation item = null;
		GrinderInformation stone = null, sold = null;
		long gold = 0, cash = 0;
		Lobby.Play(output =>
		{
			Assert.False(Grinders().ContainsKey(stone.id));
			Assert.False(Grinders().ContainsKey(sold.id));
			Assert.Equal(0, item.GrinderCount);
			Assert.Equal(0, item.opt1_value_01 + item.opt2_value_01 + item.opt3_value_01 + item.opt4_value_01);
			Assert.Equal(cash - 500, UserDataManager.Instance().userinfo.cash);
			Assert.Equal(gold + sold.SellGold, UserDataManager.Instance().userinfo.gold);
		},
		PreviewCamera,
		"OpenItemGrinderInventory",
		(Action)(() =>
		{
			PreviewModels();
			item = Items().Values.First(i => i.equip_char_id == 0 && i.IsPossibleGrinding && i.GrinderCount == 0);
			TapItem(() => item)();
			stone = Grinders().Values.First(g => g.set_type == item.set_type);
			TapGrinder(() => stone)();
			gold = UserDataManager.Instance().userinfo.gold;
		}),
		"OnGrinder",
		"OnQuit",
		(Action)(() =>
		{
			Assert.Equal(1, item.GrinderCount);
			Assert.Equal(gold - stone.GrinderGold, UserDataManager.Instance().userinfo.gold);
			cash = UserDataManager.Instance().userinfo.cash;
		}),
		"OnReset",
		"OnReset",
		"OnQuit",
		"OnGrinderSellMode",
		(Action)(() =>
		{
			gold = UserDataManager.Instance().userinfo.gold;
			sold = Grinders().Values.First();
			TapGrinder(() => sold)();
		}),
		"SellGrinderConfirm",
		"show");
	}

	// Two runes sold from the sale list pay their price after both warnings; the batch sale of the legend grade then
	// sells every free, unlocked legend rune, and the locked one stays.
	[Fact]
	public void RuneSellAndBatchSell()
	{
		RuneInformation[] sold = null;
		RuneInformation locked = null;
		List<RuneInformation> batch = null;
		long gold = 0, goldAfterSale = 0;
		Lobby.Play(output =>
		{
			Assert.All(sold, r => Assert.False(RuneData().ContainsKey(r.id)));
			Assert.Equal(gold + sold.Sum(r => r.SELL_PRICE), goldAfterSale);
			Assert.All(batch, r => Assert.False(RuneData().ContainsKey(r.id)));
			Assert.True(RuneData().ContainsKey(locked.id));
			Assert.Equal(goldAfterSale + batch.Sum(r => r.SELL_PRICE), UserDataManager.Instance().userinfo.gold);
			Assert.Contains("RuneInventorySize  [UILabel: \"1/", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenRuneInventory",
		"click Rune5",
		(Action)(() => { PreviewModels(); locked = FreeRune(RUNE_TYPE.Rune5); TapRune(() => locked)(); }),
		"click SelectedLock",
		"OnMultipleSell",
		(Action)(() =>
		{
			gold = UserDataManager.Instance().userinfo.gold;
			sold = RuneData().Values.Where(r => r.itemType == RUNE_TYPE.Rune5 && !r.is_lock).Take(2).ToArray();
			foreach (RuneInformation r in sold) TapRune(() => r)();
		}),
		"OnConfirmToMultipleSell",
		"PressOK",
		"PressOK",
		(Action)(() =>
		{
			goldAfterSale = UserDataManager.Instance().userinfo.gold;
			batch = RuneData().Values.Where(r => r.grade == RUNE_GRADE.LEGEND && !r.is_lock && r.equip_char_id == 0).ToList();
		}),
		"OnBatchSell",
		"click Grade5",
		"OnSell",
		"PressOK",
		"show");
	}

	// Fusion short of the build price refuses with its message and changes nothing.
	[Fact]
	public void Fusion_RefusedWhenShortOfGold()
	{
		NewItemInformation target = null;
		NewItemInformation[] materials = null;
		Lobby.Play(output =>
		{
			Assert.All(materials, m => Assert.True(Items().ContainsKey(m.id)));
			Assert.Equal(1, target.level);
			Assert.Equal(0, target.exp);
			Assert.Equal(10, UserDataManager.Instance().userinfo.gold);
			Assert.Contains("Text_FusionNotEnoughMoney", Lobby.LastScreen(output));
		},
		PreviewCamera,
		"OpenItemInventory",
		(Action)(() =>
		{
			PreviewModels();
			target = Items().Values.First(i => i.level == 1 && i.equip_char_id == 0);
			TapItem(() => target)();
		}),
		"click Fusion",
		(Action)(() =>
		{
			materials = Items().Values.Where(i => i != target && i.equip_char_id == 0).Take(2).ToArray();
			foreach (NewItemInformation m in materials) TapItem(() => m)();
			UserDataManager.Instance().userinfo.gold = 10;
		}),
		"OnFusion",
		"show");
	}

	// Splitting a second-grade gem gives ten of the grade below for the split cost; the bottom grade cannot be split.
	[Fact]
	public void GemDecomposition_AndTheBottomGradeRefused()
	{
		int[] before = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			int[] after = Gems(GEM_TYPE.RED_GEM);
			Assert.Contains("Text_RefineDecompositionMinGrade", output);
			Assert.Equal(before[1] - 1, after[1]);
			Assert.Equal(before[0] + 10, after[0]);
			Assert.Equal(gold - Constants.DECOMPOSITION_GRADE_COSTS[1], UserDataManager.Instance().userinfo.gold);
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Amount  [UILabel: \"" + after[0] + "(+10)\"]", screen);
			Assert.Contains("Amount  [UILabel: \"" + after[1] + "\"]", screen);
		},
		OpenCraft,
		(Action)(() => { before = Gems(GEM_TYPE.RED_GEM); gold = UserDataManager.Instance().userinfo.gold; Click(GemButton("Red", 1)); }),
		"OnDecompositionGem",
		"show",
		"OnQuit",
		(Action)(() => { Assert.Equal(before, Gems(GEM_TYPE.RED_GEM)); Assert.Equal(gold, UserDataManager.Instance().userinfo.gold); Click(GemButton("Red", 2)); }),
		"OnDecompositionGem",
		"show");
	}

	// Promotion short of its price refuses with the screen's message, gold for the random one and soul coins for the
	// fixed one, and both runes stay.
	[Fact]
	public void RunePromote_RefusedWhenShortOfGoldOrSoulCoin()
	{
		RuneInformation target = null, material = null;
		Lobby.Play(output =>
		{
			Assert.True(RuneData().ContainsKey(target.id));
			Assert.True(RuneData().ContainsKey(material.id));
			Assert.Equal(10, UserDataManager.Instance().userinfo.gold);
			Assert.Equal(10, UserDataManager.Instance().userinfo.soulcoin);
			Assert.Contains("\"Text_NotEnoughGold\"", output);
			Assert.Contains("Text_CrystalShop_NotEnoughSoulCoin", Lobby.LastScreen(output));
		},
		PromoteRune2((t, m) =>
		{
			target = t;
			material = m;
			UserDataManager.Instance().userinfo.gold = 10;
			UserDataManager.Instance().userinfo.soulcoin = 10;
		}).Concat(new object[] { "OnRandomPromote", "show", "OnQuit", "OnFixedPromote", "show" }).ToArray());
	}
}
