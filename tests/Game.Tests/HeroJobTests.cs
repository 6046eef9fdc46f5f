using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The hero jobs: the hero inventory (list, lock, sell) opened from the lobby, and the local manager's hero rules.
[Collection("Game")]
public class HeroJobTests
{
	// As the host delivers a handler: on the topmost active object on screen whose behaviour has it; then frames run.
	static void Click(string handler)
	{
		List<GameObject> screen = new List<GameObject>();
		foreach (GameObject root in PlayerLoop.GetRootObjects()) Collect(root.transform, screen);
		for (int i = screen.Count - 1; i >= 0; i--)
			foreach (MonoBehaviour mb in screen[i].GetComponents<MonoBehaviour>())
			{
				MethodInfo m = mb.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public);
				if (!mb.enabled || m == null || m.GetParameters().Length > 1) continue;
				new EventDelegate(mb, handler).Execute();
				GameHost.RunUntilIdle();
				return;
			}
		throw new InvalidOperationException("Nothing on screen handles " + handler);
	}

	static void Collect(Transform t, List<GameObject> into)
	{
		if (!t.gameObject.activeSelf) return;
		into.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), into);
	}

	static WorldInventoryScript Inventory()
	{
		return UnityEngine.Object.FindObjectOfType<WorldInventoryScript>();
	}

	[Fact]
	public void HeroInventory_ListsHeroes_LocksAndSells()
	{
		Lobby.Play("OnOpenHeroInventory\nshow\nOnHeroLock\nshow\nOnSell\nshow\nOnQuit\nOnHeroLock\nOnQuit\nshow\nclick SortLabel\nclick Sort_LATEST\nshow\nclick DetailStatButton\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			string[] shows = output.Split(new[] { "> show" }, StringSplitOptions.None);
			// the list: every owned hero by name, the count over the slots, the selected hero's details
			Assert.Contains("Wicula", shows[1]);
			Assert.Contains("Great Exp Chick", shows[1]);
			Assert.Contains("HeroAmount  [UILabel: \"" + data.charInfo.Count + "/" + data.userinfo.HERO_SLOTS + "\"]", shows[1]);
			Assert.Contains("nameLabel  [UILabel: \"Wicula\"]", shows[1]);
			// lock: the selected hero is locked and the button reads "unlock"
			CharacterInformation locked = data.charInfo[inv.SelectedCharacterID];
			Assert.Contains("Label  [UILabel: \"Text_Inv_HeroLock_Clear\"]", shows[2]);
			// selling a locked hero is refused and changes nothing
			Assert.Contains("Text_Inventory_HeroisLocked", shows[3]);
			Assert.True(data.charInfo.ContainsKey(locked.id));
			// unlock (after its question): the hero is free again
			Assert.False(locked.is_lock);
			Assert.Contains("Label  [UILabel: \"Text_Inv_HeroLock\"]", shows[4]);
			// sort by latest: the newest hero comes first; the details popup shows the selected hero's stats
			CharacterInformation newest = data.charInfo[data.charInfo.Keys.Max()];
			Assert.Contains("SortLabel  [UILabel: \"Text_HeroSort_LATEST\"]", shows[5]);
			Assert.Equal(newest.id, inv.heroInventory.GetHeroInfo(0).id);
			Assert.StartsWith("displayName  [UILabel: \"" + Localization.Get(newest.proto.NAME) + "\"]", shows[5].Substring(shows[5].IndexOf("displayName")));
			Assert.Contains("Stat  [UILabel: \"Text_HP\"]\n" + new string(' ', 12) + "value  [UILabel: \"" + locked.STAT.HPMaximum + "\"]", shows[6]);

			// sell another hero (not the leader, not in a party): it leaves, its price is paid, the count drops
			CharacterInformation chick = data.charInfo.Values.First(c => c.vnum == 801400);
			int count = data.charInfo.Count;
			long gold = data.userinfo.gold;
			inv.SetHeroByUID(chick.id);
			GameHost.RunUntilIdle();
			// in the arena defence party: refused after the price question, the hero stays in it
			data.partyInfo[PARTY_TYPE.ARENA_DEFENCE][0] = new Party(0, new[] { chick.id });
			Click("OnSell");
			Click("OnQuit");
			Assert.Contains("Text_CantSellArenaMember", Lobby.Message());
			Click("OnQuit");
			Assert.True(data.charInfo.ContainsKey(chick.id));
			Assert.Equal(chick.id, data.GetParty(PARTY_TYPE.ARENA_DEFENCE).slot0);
			Assert.Equal(gold, data.userinfo.gold);
			data.partyInfo[PARTY_TYPE.ARENA_DEFENCE].Clear();
			data.heroFavorites[0].Add(chick.id);
			Click("OnSell");
			Click("OnQuit");    // the price question's OK
			Assert.False(data.charInfo.ContainsKey(chick.id));
			Assert.Empty(data.heroFavorites[0]);    // a sold favourite leaves its group
			Assert.Equal(count - 1, data.charInfo.Count);
			Assert.Equal(gold + 200, data.userinfo.gold);
			Assert.Equal((count - 1) + "/" + data.userinfo.HERO_SLOTS, inv.heroAmountLabel.text);
		});
	}

	[Fact]
	public void HeroFavorites_EditSaveAndFilter_ReleasedOnSale()
	{
		UserDataManager data = null;
		CharacterInformation[] picked = null;
		long gold = 0;
		Lobby.Play(output =>
		{
			// the edit screen lists the picked heroes; saved, they are the first group, and the group filters the inventory
			Assert.Contains("Count  [UILabel: \"2/28\"]", Lobby.Screen(output, 3));
			Assert.Contains("FavoriteMenu  [UILabel: \"1\"]", Lobby.Screen(output, 2));
			Assert.Contains("displayName  [UILabel: \"" + Localization.Get(picked[1].proto.NAME) + "\"]", Lobby.Screen(output, 2));
			// sold from the group (after its question): the hero leaves the group and the roster, its price is paid
			Assert.False(data.charInfo.ContainsKey(picked[0].id));
			Assert.Equal(new[] { picked[1].id }, data.heroFavorites[0]);
			Assert.Equal(gold + 200, data.userinfo.gold);
			Assert.Equal(1, Inventory().heroInventory.COUNT);
		}, "OnOpenHeroInventory", "OnFavoriteMenu", "click EditFavorite", (Action)delegate
		{
			data = UserDataManager.Instance();
			picked = data.charInfo.Values.Where(c => !WorldInventoryScript.IsHeroWarn(c.id) && !data.IsPartyMember(c.id) && c.id != data.userinfo.leaderHeroID).Take(2).ToArray();
			foreach (CharacterInformation hero in picked)
			{
				Inventory().SetHeroByUID(hero.id);
				GameHost.RunUntilIdle();
			}
		}, "click Save", "OnFavoriteMenu", "click Favorite_Select_1", "show", "OnSelectSell", (Action)delegate
		{
			Assert.Equal(picked.Select(c => c.id), data.heroFavorites[0]);
			Assert.Equal(2, Inventory().heroInventory.COUNT);
			gold = data.userinfo.gold;
			Inventory().SetHeroByUID(picked[0].id);
			GameHost.RunUntilIdle();
		}, "OnSell", "OnQuit", "OnQuit");
	}

	[Fact]
	public void HeroFusion_FeedsMaterials_ExpLevelAndCost()
	{
		Lobby.Play("OpenHeroFusionInventory\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			// the enhance tab opens on the first hero as the target, the inventory lists the heroes it can eat
			CharacterInformation target = data.charInfo[inv.SelectedCharacterID];
			Assert.Contains("prevLevel  [UILabel: \"Lv." + target.level + "\"]", Lobby.LastScreen(output));
			CharacterInformation chick = data.charInfo.Values.First(c => c.vnum == 801400);
			int level = target.level, exp = target.exp, gain = (int)(chick.FUSION_EXP * 1.5f);
			int gold = data.userinfo.gold, cost = target.FUSION_COST;
			inv.SetHeroByUID(chick.id);
			GameHost.RunUntilIdle();
			Assert.Equal(chick.id, inv.heroFusionScript.mtlSlots[0].UID);
			Assert.Equal(cost.ToString("N0"), inv.heroFusionScript.price.text);

			// short of gold: refused, nothing changes
			data.userinfo.gold = cost - 1;
			Click("OnFusion");
			Assert.Contains("Text_FusionNotEnoughMoney", ScreenText.Render());
			Click("OnQuit");
			Assert.True(data.charInfo.ContainsKey(chick.id));
			Assert.Equal(exp, target.exp);
			Assert.Equal(cost - 1, data.userinfo.gold);

			// with the gold: the material is eaten, its exp (x1.5) goes to the target, the cost per material is paid
			data.userinfo.gold = gold;
			Click("OnFusion");
			Click("OnQuit");    // the "materials are used up" question's OK
			Assert.False(data.charInfo.ContainsKey(chick.id));
			Assert.Equal(gold - cost, data.userinfo.gold);
			Assert.Equal(level, target.level);
			Assert.Equal(exp + gain, target.exp);
			Assert.False(inv.heroFusionScript.mtlSlots[0].gameObject.activeSelf);
			Assert.Contains("guageLabel  [UILabel: \"(", ScreenText.Render());

			// a chick raises one skill level of a target at transcendence 0 below its top level (here only its first skill has
			// room); the skill popup shows it
			CharacterInformation cade = data.charInfo.Values.First(c => c.vnum == 701402 && c.skill_level_0 < c.skill_max_level_0);
			cade.level = 1;
			cade.skill_level_1 = cade.skill_max_level_1; cade.skill_level_2 = cade.skill_max_level_2;
			cade.passive_level = cade.passive_max_level; cade.leader_level = cade.leader_max_level;
			int skill = cade.skill_level_0;
			foreach (long id in new[] { target.id, cade.id, data.charInfo.Values.First(c => c.vnum == 801500).id })
			{
				inv.SetHeroByUID(id);   // the old target off, the new target, its material
				GameHost.RunUntilIdle();
			}
			Click("OnFusion");
			while (UnityEngine.Object.FindObjectOfType<MessageBox>() != null) Click("OnQuit");
			Assert.Equal(skill + 1, cade.skill_level_0);
			string popup = ScreenText.Render();
			Assert.Contains("skill_name  [UILabel: \"" + cade.SKILL_INFO.activeSkills[0].GetSkillName() + "\"]", popup);
			Assert.Contains("levelup_before  [UILabel: \"Lv. " + skill + "\"]", popup);
			Assert.Contains("levelup  [UILabel: \"Lv. " + (skill + 1) + "\"]", popup);
			Click("ProcessSkillLevelUp");   // the popup's tap: no other skill rose, it closes
			Assert.False(inv.skilllevelupScript.gameObject.activeSelf);
		});
	}

	[Fact]
	public void HeroCostume_EquipsAndHidesCostume()
	{
		Lobby.Play("OnOpenHeroInventory\nOnCostume\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			CharacterInformation hero = data.charInfo[inv.SelectedCharacterID];
			// the hero's costumes from the tables: the basic look and its own costume
			string screen = Lobby.LastScreen(output);
			Assert.Contains("Text_Costume_Basic_00", screen);
			Assert.Contains("Text_Costume_Wicula02", screen);
			HeroCostumeSlot costume = inv.heroCostumeScript.GetComponentsInChildren<HeroCostumeSlot>(true).First(c => c.costumeID == 2 && c.gameObject.activeSelf);
			inv.heroCostumeScript.OnEquipCostume(costume);
			GameHost.RunUntilIdle();
			Assert.Equal(2, hero.cnum);

			inv.heroCostumeScript.hideCostumeToggle.value = true;
			Click("OnHideCostume");
			Assert.Equal(CostumeState.NONE, hero.show_style);
		});
	}

	[Fact]
	public void HeroAwake_SpendsGems_RefusedWithoutGems()
	{
		Lobby.Play("OpenHeroAwakeInventory", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			CharacterInformation joker = data.charInfo.Values.First(c => c.vnum == 90102);
			long id = joker.id;
			inv.SetHeroByUID(id);
			GameHost.RunUntilIdle();

			// without the gems the formula asks for: refused, nothing changes
			data.userGemInfo.RedGems.count[2] = 4;
			Click("OnAwake");
			Assert.Contains("Text_AwakeNotEnoughMaterial", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(90102, data.charInfo[id].vnum);
			Assert.Equal(4, data.userGemInfo.RedGems.count[2]);

			// with them: the hero becomes its awakened form (same id), the gems are spent
			data.userGemInfo.RedGems.count[2] = 5;
			if (data.userGemInfo.BlueGems.count[2] < 5) data.userGemInfo.BlueGems.count[2] = 5;
			int blue = data.userGemInfo.BlueGems.count[2];
			Click("OnAwake");
			Click("OnQuit");    // the "materials are used up" question's OK
			Assert.Equal(joker.proto.AwakeDest, data.charInfo[id].vnum);
			Assert.Equal(0, data.userGemInfo.RedGems.count[2]);
			Assert.Equal(blue - 5, data.userGemInfo.BlueGems.count[2]);
		});
	}

	[Fact]
	public void HeroPromote_RaisesStar_RefusedAtTopStar()
	{
		Lobby.Play("OpenHeroFusionInventory", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			// the first hero is at the top star already: refused
			CharacterInformation first = data.charInfo[inv.SelectedCharacterID];
			int firstStar = first.star_rate;
			Click("OnPromote");
			Assert.Contains("Text_Inv_AlreadyMaxStarRate", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(firstStar, first.star_rate);

			// a max-level target and a max-level material of the same star: one star up, level 1, the material gone
			CharacterInformation[] pair = data.charInfo.Values.Where(c => c.id != first.id && c.star_rate < 6 && !c.is_lock && !data.IsPartyMember(c.id))
				.GroupBy(c => c.star_rate).First(g => g.Count() >= 2).Take(2).ToArray();
			CharacterInformation target = pair[0], material = pair[1];
			target.level = target.MAX_LEVEL;
			material.level = material.MAX_LEVEL;
			int star = target.star_rate;
			inv.SetHeroByUID(first.id);     // deselects the first hero as the target
			GameHost.RunUntilIdle();
			inv.SetHeroByUID(target.id);
			GameHost.RunUntilIdle();
			Click("OnPromote");
			inv.SetHeroByUID(material.id);
			GameHost.RunUntilIdle();
			Assert.Equal(material.id, inv.heroPromoteScript.mtlSlot.UID);
			Click("OnPromote");
			Click("OnQuit");    // the "materials are used up" question's OK
			Assert.Equal(star + 1, target.star_rate);
			Assert.Equal(1, target.level);
			Assert.False(data.charInfo.ContainsKey(material.id));
		});
	}

	[Fact]
	public void HeroLimitBreak_EatsSameFamilyHero_RefusedBelowTranscendence5()
	{
		Lobby.Play("OpenHeroFusionInventory", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			CharacterInformation first = data.charInfo[inv.SelectedCharacterID];
			Assert.NotEqual(5, first.trans_level);
			Click("OnLimitBreak");
			Assert.Contains("Text_Inv_CannotLimitBreak01", ScreenText.Render());
			Click("OnQuit");

			// a transcended (5) hero at max level and skills takes a hero of its family
			CharacterInformation target = data.charInfo.Values.First(c => c.trans_level == 5 && c.id != data.userinfo.leaderHeroID
				&& data.charInfo.Values.Any(m => m.id != c.id && m.vnum / 10 == c.vnum / 10 && m.id != data.userinfo.leaderHeroID));
			CharacterInformation material = data.charInfo.Values.First(m => m.id != target.id && m.vnum / 10 == target.vnum / 10);
			target.level = target.MAX_LEVEL;
			target.skill_level_0 = target.skill_max_level_0; target.skill_level_1 = target.skill_max_level_1; target.skill_level_2 = target.skill_max_level_2;
			target.passive_level = target.passive_max_level; target.leader_level = target.leader_max_level;
			int fusionLevel = target.trans_fusion_level;
			inv.SetHeroByUID(first.id);     // deselects the first hero as the target
			GameHost.RunUntilIdle();
			inv.SetHeroByUID(target.id);
			GameHost.RunUntilIdle();
			Click("OnLimitBreak");
			inv.SetHeroByUID(material.id);
			GameHost.RunUntilIdle();
			Assert.Equal(material.id, inv.heroLimitBreakScript.mtlSlot.UID);
			// short of the step's gold: refused, nothing changes
			int gold = data.userinfo.gold;
			data.userinfo.gold = target.LIMITBREAK_COST - 1;
			Click("OnLimitBreak");
			Assert.Contains("Text_LimitBreakNotEnoughMoney", Lobby.Message());
			Click("OnQuit");
			Assert.Equal(fusionLevel, target.trans_fusion_level);
			Assert.True(data.charInfo.ContainsKey(material.id));
			data.userinfo.gold = gold;
			Click("OnLimitBreak");
			Click("OnQuit");    // the "materials are used up" question's OK
			Assert.Equal(fusionLevel + 1, target.trans_fusion_level);
			Assert.False(data.charInfo.ContainsKey(material.id));
		});
	}

	[Fact]
	public void HeroFavorites_UnlockSlotForCash_RefusedWhenShort()
	{
		Lobby.Play("OnOpenHeroInventory", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			int slots = data.FIRST_LOCKED_FAVORITE_SLOT_INDEX;
			// short of cash: refused after the question, nothing changes
			data.userinfo.cash = 299;
			Click("OnUnlockFavoriteSlot");
			Click("OnQuit");    // the question's OK
			Assert.Contains("Text_NotEnoughCash", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(slots, data.FIRST_LOCKED_FAVORITE_SLOT_INDEX);
			Assert.Equal(299, data.userinfo.cash);

			// with the cash: the next favourite group opens for 300
			data.userinfo.cash = 1000;
			Click("OnUnlockFavoriteSlot");
			Click("OnQuit");
			Assert.Equal(slots + 1, data.FIRST_LOCKED_FAVORITE_SLOT_INDEX);
			Assert.Equal(700, data.userinfo.cash);
		});
	}

	[Fact]
	public void HeroTranscendence_NextFormForGold_RefusedWhenShort()
	{
		Lobby.Play("OpenHeroTransInventory\nshow\nOnTargetCancel", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			WorldInventoryScript inv = Inventory();
			// the tab opens on the first hero as the target, with the price of its next level
			Assert.Contains("Price  [UILabel: \"200,000\"]", Lobby.LastScreen(output));

			// a max-level Quykeml at transcendence 4 takes a 6-star awakened Quykeml of its kind and element
			CharacterInformation target = data.charInfo.Values.First(c => c.vnum == 92503 && c.trans_level == 4);
			CharacterInformation material = data.charInfo.Values.First(c => c.vnum == 92504);
			long id = target.id;
			target.level = target.MAX_LEVEL;
			material.trans_level = 0;
			material.level = material.MAX_LEVEL;
			inv.SetHeroByUID(id);
			GameHost.RunUntilIdle();
			inv.SetHeroByUID(material.id);
			GameHost.RunUntilIdle();
			Assert.Equal(material.id, inv.heroTranscendenceScript.mtlSlot.UID);
			int price = Constants.GetNextTranscendencePrice(4, target.proto.StartStarRate);

			// short of gold: refused, nothing changes
			data.userinfo.gold = price - 1;
			Click("OnTranscedence");
			Assert.Contains("Text_Inv_Transcendence_NotEnoughGold", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(92503, data.charInfo[id].vnum);
			Assert.True(data.charInfo.ContainsKey(material.id));

			// with the gold (after the question): the next form at transcendence 5, the material and the price gone
			data.userinfo.gold = price + 5;
			Click("OnTranscedence");
			Click("OnQuit");
			Assert.Equal(92504, data.charInfo[id].vnum);
			Assert.Equal(5, data.charInfo[id].trans_level);
			Assert.False(data.charInfo.ContainsKey(material.id));
			Assert.Equal(5, data.userinfo.gold);
		});
	}

	[Fact]
	public void HeroMix_RecipeEatsMaterials_RefusedWithoutGoldOrMaterials()
	{
		Lobby.Play("OpenHeroMix\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			HeroMixScript mix = UnityEngine.Object.FindObjectOfType<HeroMixScript>();
			// the recipes from the table: Cade from a 5-star Joker and a 5-star Quykeml
			Assert.Contains("displayName  [UILabel: \"Cade\"]", Lobby.LastScreen(output));
			HeroSlot recipe = mix.elementViewScript.GetComponentsInChildren<HeroSlot>().First(s => s.gameObject.name == "MixHero(Clone)");
			mix.OnMixHeroInfo(recipe);
			GameHost.RunUntilIdle();
			Assert.Equal("50,000", mix.mixGoldLabels[0].text);

			// short of gold, then without materials: refused, nothing changes
			int heroes = data.charInfo.Count;
			data.userinfo.gold = 49999;
			Click("OnMixHero");
			Assert.Contains("Text_NotEnoughGold", ScreenText.Render());
			Click("OnQuit");
			data.userinfo.gold = 60000;
			Click("OnMixHero");
			Assert.Contains("Text_HeroMix_NotEnoughMaterials", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(heroes, data.charInfo.Count);

			// the two materials from the list, then the mix's OK: both go, Cade (5 stars, level 1) comes, the recipe's gold is paid
			CharacterInformation joker = data.charInfo.Values.First(c => c.vnum == 90102 && c.star_rate == 6);
			CharacterInformation quykeml = data.charInfo.Values.First(c => c.vnum == 92502 && c.star_rate == 6);
			foreach (CharacterInformation m in new[] { joker, quykeml })
			{
				mix.OnHero(mix.heroInventory_Doc.GetViewSlot(m.id));
				GameHost.RunUntilIdle();
				// its questions' OK: over the condition (6 stars), out of the party
				while (UnityEngine.Object.FindObjectOfType<MessageBox>() != null) Click("OnQuit");
			}
			Assert.Same(joker, mix.mtlSlots[0].CHARINFO);
			Assert.Same(quykeml, mix.mtlSlots[1].CHARINFO);
			Click("OnMixHero");
			Click("OnQuit");
			Assert.False(data.charInfo.ContainsKey(joker.id));
			Assert.False(data.charInfo.ContainsKey(quykeml.id));
			Assert.Single(data.charInfo.Values, c => c.vnum == 701402 && c.star_rate == 5 && c.level == 1);
			Assert.Equal(heroes - 1, data.charInfo.Count);
			Assert.Equal(10000, data.userinfo.gold);
		});
	}

	[Fact]
	public void SoulStoneExtraction_HeroToStonesForGold_RefusedWhenShort()
	{
		Lobby.Play("OpenSoulExtract\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			SoulStoneScript page = UnityEngine.Object.FindObjectOfType<SoulStoneScript>();
			List<int> stones = data.userSummonResourceInformation.soul_stones;
			int blue = stones[1];
			// the five balances and the heroes that can be extracted
			Assert.Contains("Blue  [UILabel: \"" + blue + "\"]", Lobby.LastScreen(output));
			Assert.Contains("displayName  [UILabel: \"Joker\"]", Lobby.LastScreen(output));
			// a 3-star-born water hero: 30 blue stones for 3,000 gold
			CharacterInformation joker = data.charInfo.Values.First(c => c.vnum == 90102 && c.star_rate == 6);
			// the page loads the per-hero summon counts: each slot shows the stones its hero's next soul stone summon costs
			Assert.NotNull(data.heroSoulStoneInfos);
			Assert.Equal(data.GetNeedSoulStoneCount(joker.vnum).ToString(), page.heroInventory.GetViewSlot(joker.id).needStoneAmount.text);
			page.OnHero(page.heroInventory.GetViewSlot(joker.id));
			GameHost.RunUntilIdle();
			Assert.Equal("3,000", page.CostLabel.text);

			// short of gold: refused, nothing changes
			data.userinfo.gold = 2999;
			Click("OnExtract");
			Assert.Contains("ERR_Gacha_SoulExtraction_GoldShortage", ScreenText.Render());
			Click("OnQuit");
			Assert.True(data.charInfo.ContainsKey(joker.id));
			Assert.Equal(blue, stones[1]);

			// with the gold: after the question the hero becomes stones of its element, the gold is paid
			data.userinfo.gold = 5000;
			Click("OnExtract");
			Click("OnQuit");
			Click("OnQuit");    // the result's OK
			Assert.False(data.charInfo.ContainsKey(joker.id));
			Assert.Equal(blue + 30, stones[1]);
			Assert.Equal(2000, data.userinfo.gold);
			Assert.Equal((blue + 30).ToString(), page.BlueAmount.text);
		});
	}

	[Fact]
	public void HeroSlots_BuyMoreForCash_RefusedWhenShortOfGold()
	{
		Lobby.Play("OnOpenHeroInventory\nOnBuy\nshow", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			int slots = data.userinfo.HERO_SLOTS, cash = data.userinfo.cash;
			// the lock tile's question: the price and the slots of the next purchase from the table
			Assert.Contains("SlotPriceLabel  [UILabel: \"100\"]", Lobby.LastScreen(output));
			Assert.Contains("OpenSlotLabel  [UILabel: \"4\"]", Lobby.LastScreen(output));
			Click("PressOK");
			Assert.Equal(slots + 4, data.userinfo.HERO_SLOTS);
			Assert.Equal(cash - 100, data.userinfo.cash);
			Assert.Equal(data.charInfo.Count + "/" + (slots + 4), Inventory().heroAmountLabel.text);
			Click("PressOK");   // the completion's OK

			// the next purchase costs gold: short of it, refused and nothing changes
			data.userinfo.gold = 199999;
			Click("OnBuy");
			Click("PressOK");
			Assert.Contains("Text_Store_NotEnoughGOLD", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(slots + 4, data.userinfo.HERO_SLOTS);
			Assert.Equal(199999, data.userinfo.gold);
		});
	}

	[Fact]
	public void HeroCatalogue_ListsTableHeroesByElement_BackToLobby()
	{
		Lobby.Play("OnGoCatalogue\nshow\nclick Filter_Water\nshow\nOnClose\nshow", output =>
		{
			string[] shows = output.Split(new[] { "> show" }, StringSplitOptions.None);
			// the catalogue scene opens on the forest heroes of the tables, the first one shown with its stats
			Assert.Contains("Filter_Forest  [UIToggle: on]", shows[1]);
			Assert.Contains("displayName  [UILabel: \"Quykeml\"]", shows[1]);
			Assert.Contains("Level  [UILabel: \"Lv. ", shows[1]);
			// the water filter: every appearing, not named water hero with stats, counted
			int water = GameDataTable.Instance().GetHeroInfos().Count(h => h.Appearance && !h.IS_NAMED && h.Prop == CSDataLibrary.PROPERTY_TYPE.Water
				&& GameDataTable.Instance().GetCharacterInfo(h.StartStarRate, h.vnum, 1) != null);
			Assert.Contains("Count  [UILabel: \"" + water + "\"]", shows[2]);
			Assert.Contains("displayName  [UILabel: \"Joker\"]", shows[2]);
			Assert.DoesNotContain("Quykeml", shows[2]);
			// closing goes back to the lobby
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<WorldMapScript>());
			Assert.DoesNotContain("Catalogue", shows[3]);
		});
	}

	[Fact]
	public void SoulStoneShop_BuysForStonesOfEveryElement_RefusedWhenShort()
	{
		Lobby.Play("OpenSoulExtract\nclick SoulStoneShop\nshow\nOnBuy", output =>
		{
			UserDataManager data = UserDataManager.Instance();
			List<int> stones = data.userSummonResourceInformation.soul_stones;
			// the shop tab lists the soul stone products of the table with the five balances
			Assert.Contains("Red  [UILabel: \"" + stones[0] + "\"]", Lobby.LastScreen(output));
			Assert.Contains("Text_ShopProduct_P301_Name", Lobby.LastScreen(output));
			int heroes = data.charInfo.Count, skillMons = data.charInfo.Values.Count(c => c.vnum == 818400);

			// 100 of every element: one short, refused with that element named, nothing changes
			for (int i = 0; i < 5; i++) stones[i] = 150;
			stones[4] = 99;
			Click("OnBuy");
			Assert.Contains("Text_SoulStoneShop_NotEnoughDarkSoulStone", ScreenText.Render());
			Assert.DoesNotContain("Text_SoulStoneShop_NotEnoughFireSoulStone", ScreenText.Render());
			Click("OnQuit");
			Assert.Equal(new[] { 150, 150, 150, 150, 99 }, stones);
			Assert.Equal(heroes, data.charInfo.Count);

			// with them: the stones are paid and the skill monster joins the heroes
			stones[4] = 150;
			Click("OnBuy");
			Click("OnQuit");    // the purchase's OK
			Assert.Equal(new[] { 50, 50, 50, 50, 50 }, stones);
			Assert.Equal(heroes + 1, data.charInfo.Count);
			Assert.Equal(skillMons + 1, data.charInfo.Values.Count(c => c.vnum == 818400));
			Assert.Contains("Red  [UILabel: \"50\"]", ScreenText.Render());
		});
	}
}
