using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Printed;

// The hero jobs, played by typed lines from the lobby: the hero inventory (list, lock, sell, favourites, slots,
// costumes), hero growth (feeding, promotion, awakening, limit break, transcendence), hero mix, soul-stone extraction
// and shop, and the catalogue. A fresh account holds sixteen heroes, listed in this order by default:
//   1 Wicula (the leader, 6 stars, transcendence 1, level 40)   2 Joker (90102)   3 Quykeml (92504, transcendence 5)
//   4 Joker (90103)   5 Quykeml (92503)   6, 7 Cade   8 Flak   9 Quykeml (92502)   10 Lvi (5 stars, level 22)
//   11 Quykeml (92502, 5 stars, level 22)   12 Skill Mushroom   13 Great Transcendence Golem
//   14 Transcendence Stone Golem   15 Exp Chick   16 Great Exp Chick
// A state only the dev mode makes (a hero at a given star and level) comes from the chat's cheat line.
[Collection("Game")]
public class HeroJobTests
{
	static UserDataManager Data { get { return UserDataManager.Instance(); } }

	// The hero list's n-th slot (as show lists them).
	static string Hero(int n) { return "click HeroSlot(Clone) #" + n + "\n"; }

	// The dev-mode chat cheat that adds a hero of that kind, star and level (UserDataManager.TestSetup "hero").
	static string CheatHero(int vnum, int star, int level)
	{
		return "OpenChat\nclick ChatInput\ntext /cheat hero " + vnum + " " + star + " " + level + " 0\nclick SendButton\nOnQuit\nOnClose\n";
	}

	// Every show printed, in order (index 0 is the first).
	static string[] Shows(string output)
	{
		return output.Split(new[] { "> show" }, StringSplitOptions.None).Skip(1).ToArray();
	}

	static int Number(string text) { return int.Parse(text.Replace(",", "")); }

	// The slots of that name on a screen, each as "displayName level", in the order show lists them.
	static List<string> Slots(string screen, string slot = "HeroSlot(Clone)")
	{
		List<string> slots = new List<string>();
		string[] lines = screen.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			string trimmed = lines[i].TrimStart();
			if (trimmed != slot && !trimmed.StartsWith(slot + "  [", StringComparison.Ordinal)) continue;
			int depth = lines[i].Length - trimmed.Length;
			string name = "", level = "";
			for (int j = i + 1; j < lines.Length && lines[j].Length - lines[j].TrimStart().Length > depth; j++)
			{
				if (name == "" && lines[j].Contains(" displayName  [UILabel: \"")) name = LabelText(lines[j], "displayName");
				if (level == "" && lines[j].Contains(" level  [UILabel: \"")) level = LabelText(lines[j], "level");
			}
			slots.Add(name + " " + level);
		}
		return slots;
	}

	static CharacterInformation[] HeroesOf(int vnum) { return Data.charInfo.Values.Where(c => c.vnum == vnum).ToArray(); }

	[Fact]
	public void HeroInventory_ListsTheHeroes_ShowsTheTappedOne_SortsAndDetails()
	{
		Lobby.Play("OnOpenHeroInventory\nshow\n" + Hero(2) + "show\nclick SortLabel\nclick Sort_LATEST\nshow\nclick DetailStatButton\nshow", output =>
		{
			string[] shows = Shows(output);
			// the list: every owned hero, the count over the slots, the leader's details
			Assert.Equal(Data.charInfo.Count, Slots(shows[0]).Count);
			Assert.Equal("Wicula LV. 40", Slots(shows[0])[0]);
			Assert.Equal("Great Exp Chick LV. 1", Slots(shows[0])[15]);
			Assert.Equal(Data.charInfo.Count + "/" + Data.userinfo.HERO_SLOTS, LabelText(shows[0], "HeroAmount"));
			Assert.Equal("Wicula", LabelText(shows[0], "nameLabel"));
			// a tap on the second hero shows his details
			CharacterInformation joker = HeroesOf(90102)[0];
			Assert.Equal("Joker", LabelText(shows[1], "nameLabel"));
			Assert.Equal(joker.STAT.HP.ToString(), LabelText(shows[1], "hp"));
			// sorted by latest, the newest hero comes first; the details popup shows the tapped hero's stats
			CharacterInformation newest = Data.charInfo[Data.charInfo.Keys.Max()];
			Assert.Equal("Latest", LabelText(shows[2], "SortLabel"));
			Assert.StartsWith(Localization.Get(newest.proto.NAME) + " ", Slots(shows[2])[0]);
			Assert.Contains("Stat  [UILabel: \"HP\"]\n" + new string(' ', 12) + "value  [UILabel: \"" + joker.STAT.HPMaximum + "\"]", shows[3]);
		});
	}

	[Fact]
	public void HeroLock_LocksTheTappedHero_UnlockAfterItsQuestion()
	{
		Lobby.Play("OnOpenHeroInventory\n" + Hero(2) + "click LockButton\nshow\nclick LockButton\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			CharacterInformation joker = HeroesOf(90102)[0];
			// locked: the button reads "unlock"
			Assert.Equal("Joker", LabelText(shows[0], "nameLabel"));
			Assert.Contains("LockButton  [UIToggle: on]", shows[0]);
			Assert.Equal("Unlock", LabelText(shows[0].Substring(shows[0].IndexOf("LockButton")), "Label"));
			// unlocking asks first; after the OK the hero is free again
			Assert.Equal("Unlock this hero?", LabelText(shows[1], "Message"));
			Assert.Contains("LockButton  [UIToggle: off]", shows[2]);
			Assert.Equal("Lock", LabelText(shows[2].Substring(shows[2].IndexOf("LockButton")), "Label"));
			Assert.False(joker.is_lock);
			Assert.DoesNotContain(Data.charInfo.Values, c => c.is_lock);
		});
	}

	[Fact]
	public void HeroSell_OneAfterItsQuestion_ThenSeveralAtOnce()
	{
		Lobby.Play("OnOpenHeroInventory\nshow\n" + Hero(15) + "OnSell\nOnQuit\nshow\n" +
			"OnSelectSell\n" + Hero(12) + Hero(13) + Hero(14) + Hero(16) + "show\nclick SaleButton\nshow\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			int gold = Number(LabelText(shows[0], "goldLabel"));
			// one: the exp chick leaves, its price is paid, the count drops
			Assert.Equal("Exp Chick LV. 1", Slots(shows[0])[14]);
			Assert.Empty(HeroesOf(801400));
			Assert.Equal("15/192", LabelText(shows[1], "HeroAmount"));
			Assert.DoesNotContain("Exp Chick LV. 1", Slots(shows[1]));
			// (the local manager pays a flat 200 gold a hero)
			int sold = Number(LabelText(shows[1], "goldLabel"));
			Assert.Equal(gold + 200, sold);
			// several: the skill mushroom and the two golems are picked in sell mode, the mushroom tapped off again in the
			// sell list; the total shown, then both golems sold together after the questions
			Assert.Equal(new[] { "Skill Mushroom LV. 1", "Great Transcendence Golem LV. 1", "Transcendence Stone Golem LV. 1" }, Slots(shows[1]).Skip(11).Take(3));
			Assert.Equal((GameDataTable.Instance().GetSellPrice(4, 0) + GameDataTable.Instance().GetSellPrice(5, 0)).ToString("N0"), LabelText(shows[2], "Price"));
			Assert.Equal(new[] { "Great Transcendence Golem LV. 1", "Transcendence Stone Golem LV. 1" }, Slots(shows[2].Substring(shows[2].IndexOf("SelectSell"))));
			// golems are special: a warning first, then the sale's question
			Assert.Equal("This includes a hero with 4 or more stars, awakening or raised skills. Go on?", LabelText(shows[3], "Message"));
			Assert.Equal("Sell the selected heroes?", LabelText(shows[4], "Message"));
			Assert.Empty(HeroesOf(815500));
			Assert.Empty(HeroesOf(816500));
			Assert.Single(HeroesOf(818400));
			Assert.Equal(13, Data.charInfo.Count);
			Assert.Equal("13/192", LabelText(shows[5], "HeroAmount"));
			Assert.Equal("0", LabelText(shows[5], "Price"));
			Assert.Equal(sold + 400, Number(LabelText(shows[5], "goldLabel")));
			Assert.Equal(sold + 400, Data.userinfo.gold);
		});
	}

	[Fact]
	public void HeroSell_LeaderLockedAndArenaDefenderRefused_ASoldFavouriteLeavesItsGroup()
	{
		Lobby.Play("OpenArena\nOnQuit\nOnDefenceDeck\n" + Hero(2) + "SaveArenaDefenceDeck\nOnQuit\n" +
			"OnOpenHeroInventory\n" + Hero(1) + "OnSell\nshow\nOnQuit\n" +
			Hero(2) + "OnSell\nOnQuit\nshow\nOnQuit\n" +
			Hero(4) + "click LockButton\nOnSell\nshow\nOnQuit\n" +
			"OnSelectSell\n" + Hero(1) + "show\nOnQuit\n" + Hero(4) + "show\nOnQuit\nclick ExitButton\n" +
			"OnFavoriteMenu\nclick EditFavorite\n" + Hero(16) + "click Save\n" + Hero(16) + "OnSell\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			CharacterInformation leader = Data.charInfo[Data.userinfo.leaderHeroID];
			CharacterInformation joker = HeroesOf(90102)[0], locked = HeroesOf(90103)[0];
			// the leader, an arena defender (after the price question) and a locked hero are refused
			Assert.Equal("The leader hero cannot be sold.", LabelText(shows[0], "Message"));
			Assert.Equal("Joker", LabelText(shows[1], "nameLabel"));
			Assert.Equal("A hero in the arena defence party cannot be sold.", LabelText(shows[1], "Message"));
			Assert.Equal("This hero is locked.", LabelText(shows[2], "Message"));
			Assert.True(locked.is_lock);
			// sell mode takes neither the leader nor a locked hero
			Assert.Equal("The leader, a locked hero or an arena defence hero cannot be sold.", LabelText(shows[3], "Message"));
			Assert.Equal("The leader, a locked hero or an arena defence hero cannot be sold.", LabelText(shows[4], "Message"));
			Assert.Equal("0", LabelText(shows[4], "Price"));
			Assert.True(Data.charInfo.ContainsKey(leader.id) && Data.charInfo.ContainsKey(joker.id) && Data.charInfo.ContainsKey(locked.id));
			Assert.Equal(joker.id, Data.GetParty(PARTY_TYPE.ARENA_DEFENCE).slot1);
			// a favourite sold leaves its group
			Assert.Empty(HeroesOf(801500));
			Assert.Empty(Data.heroFavorites[0]);
			Assert.Equal("15/192", LabelText(shows[5], "HeroAmount"));
		});
	}

	[Fact]
	public void HeroFavorites_EditSaveFilter_AndUnlockTheNextGroupForCash()
	{
		Lobby.Play("OnOpenHeroInventory\nOnFavoriteMenu\nclick EditFavorite\n" + Hero(10) + Hero(15) + Hero(16) + "show\n" + Hero(19) +
			"show\nclick Save\nOnFavoriteMenu\nclick Favorite_Select_1\nshow\nOnFavoriteMenu\nclick Lock #1\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the picked heroes fill the edit list, a tap there takes one out again
			Assert.Equal("3/28", LabelText(shows[0], "Count"));
			Assert.Equal(new[] { "Lvi LV. 22", "Exp Chick LV. 1", "Great Exp Chick LV. 1" }, Slots(shows[0].Substring(shows[0].IndexOf("FavoriteEdit"))));
			Assert.Equal("2/28", LabelText(shows[1], "Count"));
			// saved, they are the first group, and the group filters the list
			Assert.Equal(new[] { HeroesOf(105202)[0].id, HeroesOf(801400)[0].id }, Data.heroFavorites[0]);
			Assert.Equal("1", LabelText(shows[2], "FavoriteMenu"));
			Assert.Equal(new[] { "Lvi LV. 22", "Exp Chick LV. 1" }, Slots(shows[2]));
			// the first locked group (the fourth) opens for 300 crystals after its question
			Assert.Contains("Favorite_Select_4  [UIButton: enabled]\n          Lock  [UIButton: enabled]", shows[3]);
			Assert.Equal("Unlock a favorites slot for 300 crystals?", LabelText(shows[3], "Message"));
			Assert.Equal(4, Data.FIRST_LOCKED_FAVORITE_SLOT_INDEX);
			Assert.Equal(10000000 - 300, Data.userinfo.cash);
			Assert.Contains("Favorite_Select_4  [UIButton: enabled]\n        Favorite_Select_5", shows[4]);
			Assert.Equal("9,999,700", LabelText(shows[4], "crystalLabel"));
		});
	}

	// With 26 heroes (ten more from the cheat line) the list shows the five rows the screen holds; scrolled two rows on,
	// the 26th hero and the lock tile after the last row come into view.
	[Fact]
	public void HeroSlots_AScrolledListReachesTheLastHero_TheLockTileBuysFourSlotsForCash()
	{
		string cheats = string.Concat(Enumerable.Repeat(CheatHero(105202, 5, 30), 10));
		Lobby.Play(cheats + "OnOpenHeroInventory\nshow\nscroll Panel 0 200\n" + Hero(26) + "show\nclick LockSlot\nshow\nPressOK\nshow\nPressOK", output =>
		{
			string[] shows = Shows(output);
			Assert.Equal(25, Slots(shows[0]).Count);
			Assert.DoesNotContain("LockSlot", shows[0]);
			Assert.Equal(26, Slots(shows[1]).Count);
			Assert.Equal("Great Exp Chick LV. 1", Slots(shows[1])[25]);
			Assert.Equal("Great Exp Chick", LabelText(shows[1], "nameLabel"));
			Assert.Contains("LockSlot  [UIButton: enabled]", shows[1]);
			// the lock tile's question: the price and the slots of the next purchase from the table
			Assert.Equal("100", LabelText(shows[2], "SlotPriceLabel"));
			Assert.Equal("4", LabelText(shows[2], "OpenSlotLabel"));
			// bought: four more slots, the crystals paid
			Assert.Equal(196, Data.userinfo.HERO_SLOTS);
			Assert.Equal("26/196", LabelText(shows[3], "HeroAmount"));
			Assert.Equal("9,999,900", LabelText(shows[3], "crystalLabel"));
			Assert.Equal(10000000 - 100, Data.userinfo.cash);
		});
	}

	[Fact]
	public void HeroFusion_FeedsTwoHeroes_ExpGoldAndASkillLevel()
	{
		// the enhance tab opens on the leader as the target: a tap takes him off, Lvi becomes the target, two heroes feed him
		Lobby.Play("OpenHeroFusionInventory\n" + Hero(1) + Hero(10) + Hero(11) + Hero(15) + "show\nOnFusion\nshow\nOnQuit\nshow\nProcessSkillLevelUp\nshow", output =>
		{
			string[] shows = Shows(output);
			CharacterInformation lvi = HeroesOf(105202)[0];
			string fusion = shows[0].Substring(shows[0].IndexOf("HeroFusion"));
			Assert.Equal(new[] { "Lvi LV. 22", "Quykeml LV. 22", "Exp Chick LV. 1" }, Slots(fusion, "Target").Concat(Slots(fusion, "Material1")).Concat(Slots(fusion, "Material2")));
			int price = Number(LabelText(fusion, "Price"));
			Assert.Equal(2 * lvi.FUSION_COST, price);
			// after the question the materials are eaten, their exp goes to Lvi, the price is paid
			Assert.Equal("The materials will be used up. Continue?", LabelText(shows[1], "Message"));
			Assert.Equal(14, Data.charInfo.Count);
			Assert.Empty(HeroesOf(801400));
			Assert.Single(HeroesOf(92502), c => c.star_rate == 6);
			Assert.True(lvi.exp > 0);
			Assert.Equal(10000000 - price, Data.userinfo.gold);
			Assert.Equal("(20%)", LabelText(fusion, "guageLabel"));
			Assert.Equal("(30%)", LabelText(shows[2].Substring(shows[2].IndexOf("HeroFusion")), "guageLabel"));
			// the exp chick raises one of Lvi's skills, drawn at random: shown at its new level in a popup closed with a tap
			int[] levels = { lvi.skill_level_0, lvi.skill_level_1, lvi.skill_level_2, lvi.passive_level, lvi.leader_level };
			int[] maxLevels = { lvi.skill_max_level_0, lvi.skill_max_level_1, lvi.skill_max_level_2, lvi.passive_max_level, lvi.leader_max_level };
			Assert.NotEqual("", LabelText(shows[2], "skill_name"));
			Assert.Contains(LabelText(shows[2], "skill_icon_level"), levels.Select((l, i) => "LV." + l + "/" + maxLevels[i]));
			Assert.DoesNotContain("SkillLevelUp", shows[3]);
		});
	}

	[Fact]
	public void HeroPromote_AMaxLevelHeroEatsOneOfItsStar_OneStarUp()
	{
		// two 5-star Lvis at their top level (30) from the cheat line; the leader is the enhance target at first
		Lobby.Play(CheatHero(105202, 5, 30) + CheatHero(105202, 5, 30) + "OpenHeroFusionInventory\nshow\n" + Hero(1) + Hero(10) + "OnPromote\nshow\n" +
			Hero(2) + "OnPromote\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			Assert.Equal(new[] { "Lvi LV. MAX", "Lvi LV. MAX", "Lvi LV. 22" }, Slots(shows[0]).Skip(9).Take(3));
			// promote mode lists the heroes of the target's star at their top level
			Assert.Equal(new[] { "Lvi LV. MAX", "Lvi LV. MAX" }, Slots(shows[1]));
			Assert.Equal("The materials will be used up. Continue?", LabelText(shows[2], "Message"));
			// after the question: one star up at level 1, the material gone
			CharacterInformation[] lvis = HeroesOf(105202);
			Assert.Equal(2, lvis.Length);
			Assert.Single(lvis, c => c.star_rate == 6 && c.level == 1);
			Assert.Single(lvis, c => c.star_rate == 5 && c.level == 22);
			Assert.Equal("Lvi LV. 1", Slots(shows[3].Substring(shows[3].IndexOf("HeroPromote")), "Target")[0]);
		});
	}

	[Fact]
	public void HeroAwake_TheTappedHeroTakesItsAwakenedForm_GemsSpent()
	{
		Lobby.Play("OpenHeroAwakeInventory\n" + Hero(2) + "show\nOnAwake\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// Joker and his awakened form side by side, with the price
			string awake = shows[0].Substring(shows[0].IndexOf("HeroAwake"));
			Assert.Equal(new[] { "Joker LV. MAX", "Joker LV. MAX" }, Slots(awake, "Slot1").Take(1).Concat(Slots(awake, "Slot2").Take(1)));
			Assert.Equal("50,000", LabelText(awake, "price"));
			Assert.Equal("The materials will be used up. Continue?", LabelText(shows[1], "Message"));
			// after the question: the same hero in its awakened form, the gems of the formula spent
			Assert.Empty(HeroesOf(90102));
			Assert.Equal(2, HeroesOf(90103).Length);
			Assert.Equal(94, Data.userGemInfo.RedGems.count[2]);
			Assert.Equal("Joker LV. 40", Slots(shows[2])[0]);
		});
	}

	[Fact]
	public void HeroLimitBreak_ATranscendedHeroEatsOneOfItsFamily_ItsCapRises()
	{
		Lobby.Play("OpenHeroFusionInventory\n" + Hero(1) + Hero(3) + "OnLimitBreak\nshow\n" + Hero(4) + "show\nOnLimitBreak\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the transcended Quykeml (5) at its top: limit-break mode lists the Quykemls
			Assert.Equal(new[] { "Quykeml LV. MAX", "Quykeml LV. MAX", "Quykeml LV. MAX", "Quykeml LV. 22" }, Slots(shows[0]));
			string mode = shows[1].Substring(shows[1].IndexOf("HeroLimitBreak"));
			Assert.Equal("Quykeml LV. MAX", Slots(mode, "Target")[0]);
			Assert.Equal("Lv.50", LabelText(mode, "prevLevel"));
			Assert.Equal("Lv.51", LabelText(mode, "nextLevel"));
			// after the question: its limit-break level rises, so its level cap, the material is gone
			CharacterInformation target = HeroesOf(92504)[0];
			Assert.Equal(1, target.trans_fusion_level);
			Assert.Equal(52, target.MAX_LEVEL);
			Assert.DoesNotContain(HeroesOf(92502), c => c.star_rate == 5);
			Assert.Equal(15, Data.charInfo.Count);
			Assert.Equal("Quykeml LV. 50", Slots(shows[2])[0]);
		});
	}

	[Fact]
	public void HeroTranscendence_AWiculaAtItsTopEatsTheTranscendenceGolem_NextLevelForGold()
	{
		// a second Wicula at the top level of transcendence 1 (42) from the cheat line
		Lobby.Play(CheatHero(87403, 6, 42) + "OpenHeroTransInventory\nshow\nOnTargetCancel\n" + Hero(6) + "show\n" + Hero(1) + "OnTranscedence\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the leader's materials: the 4-star transcendence golem, as for every 4-star-born hero
			Assert.Equal(new[] { "Transcendence Stone Golem LV. 1" }, Slots(shows[0]));
			Assert.Equal("1/192", LabelText(shows[0], "HeroAmount"));
			string trans = shows[1].Substring(shows[1].IndexOf("HeroTranscendence"));
			Assert.Equal("Wicula LV. MAX", Slots(trans, "Target")[0]);
			Assert.Equal("200,000", LabelText(trans, "Price"));
			Assert.Equal("Transcend Wicula? Its maximum level rises from 42 to 44.", LabelText(shows[2], "Message"));
			// after the question: transcendence 2, the golem and the price gone
			CharacterInformation wicula = HeroesOf(87403).Single(c => c.id != Data.userinfo.leaderHeroID);
			Assert.Equal(2, wicula.trans_level);
			Assert.Empty(HeroesOf(815500));
			Assert.Equal(10000000 - 200000, Data.userinfo.gold);
			string after = shows[3].Substring(shows[3].IndexOf("HeroTranscendence"));
			Assert.Equal("2", LabelText(after, "transcendenceLabel"));
			Assert.Equal("300,000", LabelText(after, "Price"));
			Assert.Equal("9,800,000", LabelText(shows[3], "goldLabel"));
		});
	}

	[Fact]
	public void HeroGrowth_Refusals_NoMaterial_NotAtTheTop_TopStar_NotTranscended()
	{
		Lobby.Play("OpenHeroTransInventory\nOnTranscedence\nshow\nOnQuit\n" + Hero(1) + "show\nOnQuit\n" +
			"click Enhance\nOnPromote\nshow\nOnQuit\nOnLimitBreak\nshow\nOnQuit\n" + Hero(1) + Hero(10) + "OnPromote\nshow\nOnQuit", output =>
		{
			string[] shows = Shows(output);
			// transcendence without a material, then the leader below his top level
			Assert.Equal("Please select a material hero.", LabelText(shows[0], "Message"));
			Assert.Equal("This hero cannot be transcended.", LabelText(shows[1], "Message"));
			// the leader is at the top star already, and not transcended to 5
			Assert.Equal("This hero already has the most stars.", LabelText(shows[2], "Message"));
			Assert.Equal("Only a hero transcended five times can break its limit.", LabelText(shows[3], "Message"));
			// Lvi (5 stars, level 22) is below his top level
			Assert.Equal("The hero must be at its maximum level to promote.", LabelText(shows[4], "Message"));
			// nothing changed
			Assert.Equal(16, Data.charInfo.Count);
			Assert.Equal(1, Data.charInfo[Data.userinfo.leaderHeroID].trans_level);
			Assert.Equal(5, HeroesOf(105202)[0].star_rate);
			Assert.Equal(10000000, Data.userinfo.gold);
		});
	}

	[Fact]
	public void HeroMix_TheRecipeEatsItsMaterials_ItsHeroComes()
	{
		Lobby.Play("OpenHeroMix\nshow\nclick MixHero(Clone)\nOnMixHero\nshow\nOnQuit\nshow\n" + Hero(1) + "OnQuit\nOnQuit\n" + Hero(2) + "OnQuit\nshow\nOnMixHero\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the recipes from the table: Cade from a Joker and a Quykeml
			Assert.Equal(new[] { "Cade LV. 1" }, Slots(shows[0], "MixHero(Clone)"));
			// without its materials the recipe is refused
			Assert.Equal("Not all materials are set.", LabelText(shows[1], "Message"));
			// the recipe's price and the heroes that fit it
			Assert.Equal("50,000", LabelText(shows[2], "Gold"));
			Assert.Equal(new[] { "Joker LV. MAX", "Quykeml LV. MAX", "Joker LV. MAX", "Quykeml LV. MAX", "Quykeml LV. MAX", "Quykeml LV. 22" }, Slots(shows[2]));
			// the two tapped (past their questions) fill the material slots
			string materials = shows[3].Substring(shows[3].IndexOf("Materials"));
			Assert.Equal(new[] { "Joker LV. MAX", "Quykeml LV. MAX" }, Slots(materials, "Hero").Take(2));
			Assert.Equal("The material heroes will be used up. Mix the heroes?", LabelText(shows[4], "Message"));
			// after the question: both go, a 5-star Cade at level 1 comes, the price is paid
			Assert.Empty(HeroesOf(90102));
			Assert.Equal(15, Data.charInfo.Count);
			Assert.Single(HeroesOf(701402), c => c.star_rate == 5 && c.level == 1);
			Assert.Equal(10000000 - 50000, Data.userinfo.gold);
			Assert.Equal("9,950,000", LabelText(shows[5], "goldLabel"));
			Assert.Contains("Cade LV. 1", Slots(shows[5]));
		});
	}

	[Fact]
	public void SoulStoneExtraction_TheTappedHeroBecomesStonesOfItsElement()
	{
		Lobby.Play("OpenSoulExtract\nshow\n" + Hero(1) + "show\nOnExtract\nshow\nOnQuit\nshow\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the five balances and the heroes that can be extracted (not the leader)
			Assert.Equal("99", LabelText(shows[0], "Blue"));
			Assert.Equal("Joker LV. MAX", Slots(shows[0])[0]);
			Assert.DoesNotContain("Wicula LV. 40", Slots(shows[0]));
			// Joker picked: the price of a 3-star-born hero
			Assert.Equal("3,000", LabelText(shows[1], "Cost"));
			Assert.Equal("Heroes to extract: 1. Extract their souls for 3000 gold?", LabelText(shows[2], "Message"));
			Assert.Equal("You received 30 soul stones.", LabelText(shows[3], "Message"));
			// after the question: the hero becomes 30 water stones, the gold is paid
			Assert.Empty(HeroesOf(90102));
			Assert.Equal(129, Data.userSummonResourceInformation.soul_stones[1]);
			Assert.Equal(10000000 - 3000, Data.userinfo.gold);
			Assert.Equal("129", LabelText(shows[4], "Blue"));
			Assert.Equal("0", LabelText(shows[4], "Cost"));
			Assert.DoesNotContain("Joker LV. MAX", Slots(shows[4]).Take(1));
		});
	}

	[Fact]
	public void SoulStoneShop_RefusedShortOfAnElement_BuysOnceEveryElementHasAHundred()
	{
		// a fire hero to extract beside the leader (cheat line); then one hero of each element becomes stones
		Lobby.Play(CheatHero(87403, 6, 40) + "OpenSoulExtract\nclick SoulStoneShop\nshow\nOnBuy\nOnBuy\nshow\nOnQuit\nclick SoulStone\nshow\n" +
			Hero(1) + Hero(2) + Hero(5) + Hero(6) + Hero(8) + "OnExtract\nOnQuit\nOnQuit\nclick SoulStoneShop\nshow\nOnBuy\nOnBuy\nOnQuit\nshow", output =>
		{
			string[] shows = Shows(output);
			// the shop lists the soul stone products with the five balances
			Assert.Contains(Label("Name", Localization.Get("Text_ShopProduct_P301_Name")), shows[0]);
			Assert.Equal("99", LabelText(shows[0], "Red"));
			// one short of a hundred: refused, the element named
			Assert.Contains(Localization.Get("Text_SoulStoneShop_NotEnoughFireSoulStone"), LabelText(shows[1], "Message"));
			// extraction: the first five of the page, one of each element
			Assert.Equal(new[] { "Joker LV. MAX", "Quykeml LV. MAX", "Wicula LV. 40", "Cade LV. MAX", "Flak LV. MAX" },
				new[] { 0, 1, 4, 5, 7 }.Select(i => Slots(shows[2])[i]));
			Assert.All(new[] { "Red", "Blue", "Green", "Yellow", "Gray" }, e => Assert.True(Number(LabelText(shows[3], e)) >= 100));
			// bought: a hundred of each paid, the skill monster joins the heroes
			Assert.Equal(2, HeroesOf(818400).Length);
			Assert.Equal(Data.userSummonResourceInformation.soul_stones[0].ToString(), LabelText(shows[4], "Red"));
			Assert.Equal(Number(LabelText(shows[3], "Gray")) - 100, Data.userSummonResourceInformation.soul_stones[4]);
		});
	}

	[Fact]
	public void HeroCostume_EquipsAnOwnedCostume_ThenHidesIt_AndFightsInIt()
	{
		Lobby.Play("OnOpenHeroInventory\nOnCostume\nshow\nclick Slot(Clone) #2\nshow\nclick HideCostume\nshow\nclick HideCostume\n" +
			"ToLobby\nshow\nSwitchTownToWorldMap\nclick 1_1\nOnEnter\nOnEnterDungeon\nshow", output =>
		{
			string[] shows = Shows(output);
			CharacterInformation wicula = Data.charInfo[Data.userinfo.leaderHeroID];
			// the leader's looks from the tables: the basic one, the owned costume, one not owned (locked)
			Assert.Equal("Basic", LabelText(shows[0], "Name"));
			Assert.Contains("Name  [UILabel: \"Wicula Costume I\"]", shows[0]);
			Assert.Contains("Slot(Clone)  [UIButton: disabled]", shows[0]);
			Assert.Equal("h087403_wicula", LabelText(shows[0].Replace("[UITexture: '", "[UILabel: \"").Replace("']", "\"]"), "portrait"));
			// the owned costume on: the hero wears it (his portrait is the costume's)
			Assert.Contains("portrait  [UITexture: 'c000001_wicula']", shows[1].Substring(0, shows[1].IndexOf("HeroInfo")));
			// hidden: the basic look shows again, the costume stays owned and on
			Assert.Contains("HideCostume  [UIToggle: on]", shows[2]);
			Assert.Equal(1, wicula.cnum);
			Assert.Contains("portrait  [UITexture: 'h087403_wicula']", shows[2].Substring(0, shows[2].IndexOf("HeroInfo")));
			// shown again: the lobby's party and the fight load the costume's model, and 1-1 is won in it
			Assert.Equal(CostumeState.COSTUME, wicula.show_style);
			Assert.Contains("LoadHeros: C000001_Wicula,", Between(output, "> ToLobby", "> show"));
			Assert.Contains("portrait  [UITexture: 'c000001_wicula']", Part(shows[3], "MyInfo"));
			string fight = Since(output, "> OnEnterDungeon");
			Assert.Contains("LoadHeros: H087403_Wicula,C000001_Wicula,", fight);
			Assert.Contains("faceTexture  [UITexture: 'c000001_wicula']", shows[4]);
			Assert.Contains("Victory  [UISprite", shows[4]);
			Assert.DoesNotContain("[Exception]", fight);
			Assert.DoesNotContain("Not found icon : c00000", output);
		});
	}

	[Fact]
	public void HeroCatalogue_ListsTableHeroesByElement_ShowsTheTappedOne_BackToLobby()
	{
		Lobby.Play("OnGoCatalogue\nshow\nclick HeroBase(Clone) #2\nshow\nclick Filter_Water\nshow\nOnClose\nshow", output =>
		{
			string[] shows = Shows(output);
			// the catalogue opens on the forest heroes of the tables, the first one shown with its stats
			Assert.Contains("Filter_Forest  [UIToggle: on]", shows[0]);
			Assert.Equal("Quykeml LV. MAX", Slots(shows[0], "HeroBase(Clone)")[0]);
			Assert.Equal("Quykeml LV. MAX", Slots(shows[0], "Summary")[0]);
			// a tap on the second hero shows his details
			CharacterStatInfo stat = GameDataTable.Instance().GetCharacterInfo(6, 92503, 48);
			Assert.Equal("Quykeml LV. 48", Slots(shows[1], "Summary")[0]);
			Assert.Equal("Lv. 48", LabelText(shows[1], "Level"));
			// the water filter: every appearing, not named water hero with stats, counted
			int water = GameDataTable.Instance().GetHeroInfos().Count(h => h.Appearance && !h.IS_NAMED && h.Prop == CSDataLibrary.PROPERTY_TYPE.Water
				&& GameDataTable.Instance().GetCharacterInfo(h.StartStarRate, h.vnum, 1) != null);
			Assert.Equal(water.ToString(), LabelText(shows[2], "Count"));
			Assert.Contains("Joker LV. MAX", Slots(shows[2], "HeroBase(Clone)"));
			Assert.DoesNotContain("Quykeml", shows[2]);
			// closing goes back to the lobby
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<WorldMapScript>());
			Assert.DoesNotContain("Catalogue", shows[3]);
		});
	}

	[Fact]
	public void SkillDescriptions_TheLeaderSkillOnThePartyScreen_AndTheSkillsInAFight()
	{
		Lobby.Play("SwitchTownToWorldMap\nclick 1_1\nOnEnter\nshow\nOnEnterDungeon\nshow", output =>
		{
			// the leader's skill with its name and description from the tables, each skill read without a fault
			Assert.Equal("Wicula's Command", LabelText(Shows(output)[0], "leaderSkillName"));
			Assert.Equal("Strengthens the party it leads.", LabelText(Shows(output)[0], "leaderSkillDesc"));
			Assert.DoesNotContain("[Exception]", output);
		});
	}
}
