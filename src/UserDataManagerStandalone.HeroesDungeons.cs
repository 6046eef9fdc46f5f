/*
 * Serves hero, gem, summon-resource, favorite and dungeon requests from in-memory state instead of
 * a server, each coroutine usually first yielding WaitForRandom and then reporting through its
 * callback, if it has one. The methods share dictionaries such as charInfo, runeInfo, newItemInfo
 * and the world act containers, so one call's results are what the next one reads. Hero operations
 * consume material heroes from charInfo and replace a target under its existing id.
 * GetFavoriteHeroes, GetUserGemInformation and GetUserSummonResourceInformation fill state that
 * the favorite, awaken and soul-stone calls then index into. DungeonEnter sets bInDungeon and
 * DungeonLeave clears it, and UnlockPropDungeon records the expiry times that GetWorldInfo reads
 * for the PROP world.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using d6softs;
using CSDataLibrary;
using snappy;
using LitJson;

public partial class UserDataManagerStandalone : UserDataManager
{
	/// <summary>
	/// Dispatches on the cheat name and fills the local collections directly. Every branch,
	/// including an unrecognized name, ends in responseSuccess(true); a value that int.Parse or
	/// Enum.Parse rejects throws before the callback runs.
	/// </summary>
	public override IEnumerator TestSetup(string cheat , string value0, string value1, string value2, string value3, System.Action<bool> responseSuccess)
    {
        switch (cheat)
        {
            case "all":
                // Clearing first means the roster afterwards holds only the heroes made in this
                // loop, one per data entry marked Appearance, at that entry's starting star rate
                // and level 1.
                charInfo.Clear();
                foreach(CSDataLibrary.CHeroData hero in GameDataTable.Instance().GetHeroInfos())
                {
                    if(hero != null && hero.Appearance == true)
                    {
                        CharacterInformation newChar = CreateCharacter(hero.vnum, hero.StartStarRate, 1);
                        charInfo.Add(newChar.id, newChar);
                    }
                }
                // The party is dropped along with the old roster, so no party is left after the
                // rebuild.
                partyInfo = null;
                yield return null;
                break;
            case "hero":
                // Arguments follow the order used in the "all" branch: vnum from value0, star rate
                // from value1, level from value2. Dictionary.Add throws if the returned id is
                // already a key.
                CharacterInformation newCharacterInformation = CreateCharacter(int.Parse(value0), int.Parse(value1), int.Parse(value2));
                charInfo.Add(newCharacterInformation.id, newCharacterInformation);
                break;
            case "rune":
                var repeatCount = int.Parse(value2);
                for (var i = 0; i < repeatCount; i++)
                {
                    // value0 must name a RUNE_TYPE, matched ignoring case.
                    // UnityEngine.Random.Range on ints excludes the upper bound, so the grade is
                    // cast from 1 to 4 and the last argument is 1 or 2.
                    RuneInformation newRuneInformation = CreateNewRune((RUNE_TYPE)Enum.Parse(typeof(RUNE_TYPE), value0, true), (RUNE_GRADE)UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(1, 3));
                    runeInfo.Add(newRuneInformation.id, newRuneInformation);
                }
                break;
            case "rune2":
                // The rune cheat panel (RuneCheatScript) names the type by its stat ("def", "atk", ...) and the grade
                // by its first letter; value2 is the count, as for "rune".
                RUNE_TYPE cheatRuneType = (RUNE_TYPE)Array.IndexOf(new string[] { null, "def", "atk", "effect", null, null, "cool", "skill", "key", null, "itemdrop", "trans" }, value0);
                // Enum values are scanned in ascending order and the first non-NONE grade whose
                // lowercased first letter equals value1 wins; First throws
                // InvalidOperationException when none matches.
                RUNE_GRADE cheatRuneGrade = ((RUNE_GRADE[])Enum.GetValues(typeof(RUNE_GRADE))).First(g => g != RUNE_GRADE.NONE && g.ToString().Substring(0, 1).ToLower() == value1);
                // The count is parsed again on every pass, but it gives the same number each time.
                for (var i = 0; i < int.Parse(value2); i++)
                {
                    RuneInformation cheatRune = CreateNewRune(cheatRuneType, cheatRuneGrade);
                    runeInfo.Add(cheatRune.id, cheatRune);
                }
                break;
            default:
                // The item cheat panel (ItemCheatScript) sends "itembuild" and the level, then the set, item and grade
                // codes of its ItemCheatSortScript toggles and the star.
                if (cheat.StartsWith("itembuild"))
                {
                    // Each code is looked up by position in its array, with position 0 left for
                    // the empty string: value0 "D" gives set 2, value1 "RING" gives type 6, value2
                    // "R" gives grade 3. Matching is case-sensitive, and the level is the text
                    // after the prefix, so "itembuild7" builds a level 7 item.
                    NewItemInformation cheatItem = CreateItemNew((ITEM_SET)Array.IndexOf(new[] { "", "A", "D", "H", "CR", "CD", "REC", "IG", "ST" }, value0),
                        (ITEM_TYPE)Array.IndexOf(new[] { "", "SWORD", "PLATE", "ROBE", "EAR", "NECK", "RING" }, value1),
                        (ITEM_GRADE)Array.IndexOf(new[] { "", "N", "M", "R", "H", "l" }, value2), int.Parse(value3), int.Parse(cheat.Substring("itembuild".Length)));
                    newItemInfo.Add(cheatItem.id, cheatItem);
                }
                break;
        }

        responseSuccess(true);
        yield return null;
	}
    /// <summary>
    /// Creates the gem holder when missing and then overwrites every color. Each array has six
    /// counts, one per grade, which AwakeHero reads at Grade - 1.
    /// </summary>
    public override IEnumerator GetUserGemInformation()
	{
		yield return WaitForRandom();
        if(userGemInfo == null)
        {
            userGemInfo = new UserGemInformation();
        }
        userGemInfo.RedGems = new GemInformation() { count = new int[]{99,99,99,99,99,99} };
        userGemInfo.BlueGems = new GemInformation() { count = new int[]{99,99,99,99,99,99} };
        userGemInfo.GreenGems = new GemInformation() { count = new int[]{99,99,99,99,99,99} };
        userGemInfo.YellowGems = new GemInformation() { count = new int[]{99,99,99,99,99,99} };
        userGemInfo.GrayGems = new GemInformation() { count = new int[]{99,99,99,99,99,99} };
        userGemInfo.RainbowGems = new GemInformation() { count = new int[]{0,0,0,0,0,0} };
	}
    /// <summary>
    /// Creates both holders when missing and then resets their values. The five soul-stone entries
    /// are the per-property totals that ExtractSoulStone adds to at indexes 0 to 4.
    /// </summary>
    public override IEnumerator GetUserSummonResourceInformation()
	{
		yield return WaitForRandom();
        if(userSummonResourceInformation == null)
        {
            userSummonResourceInformation = new SummonResourceInformation();
        }
        if(userSummonEventInformation == null)
        {
            userSummonEventInformation = new SummonEventInformation();
        }
        userSummonResourceInformation.normal_scroll = 100;
        userSummonResourceInformation.rare_scroll = 100;
        userSummonResourceInformation.soul_stones = new List<int>(){99,99,99,99,99};
        userSummonEventInformation.summonEventStartDate = new System.DateTime(2016, 10, 13, 0, 0, 0);
        userSummonEventInformation.summonEventEndDate = new System.DateTime(2016, 10, 20, 0, 0, 0);
	}

    /// <summary>
    /// The pre-increment makes every read return a new id, one above the last; reading it twice
    /// uses up two ids.
    /// </summary>
    private long HeroID
    {
        get
        {
            return ++heroIDGenerator;
        }
    }
    /// <summary>
    /// Zero for either argument means random. A random vnum is drawn from the full hero table, and
    /// Random.Range(1, 6) gives a star rate from 1 to 5. The hero is added to charInfo at level 1.
    /// The soul-stone map, if it exists, gets an entry of 1 only the first time a vnum is seen.
    /// </summary>
    public CharacterInformation CreateHero(int vnum = 0, int star_rate = 0)
    {
        if(vnum == 0)
        {
            CSDataLibrary.CHeroData[] heroes = GameDataTable.Instance().GetHeroInfos();
            CSDataLibrary.CHeroData hero = heroes[UnityEngine.Random.Range(0, heroes.Length)];
            vnum = hero.vnum;
        }
        if(star_rate == 0)
        {
            star_rate = UnityEngine.Random.Range(1, 6);
        }
        CharacterInformation newCharacter = new CharacterInformation()
        { 
            owner = userinfo.nfguid,
            id = HeroID,
            level = 1,
            star_rate = star_rate,
            vnum = vnum,
        };
        
        charInfo.Add(newCharacter.id, newCharacter);
        
        if (heroSoulStoneInfos != null && !heroSoulStoneInfos.ContainsKey(newCharacter.vnum)) 
        {
            heroSoulStoneInfos.Add(newCharacter.vnum, 1);
        }
        return newCharacter;
    }
	
    /// <summary>
    /// Only the vnum is passed, so CreateHero picks the star rate at random.
    /// </summary>
    public override IEnumerator TestGetHero(int vnum, System.Action<bool> responseSuccess)
	{
		yield return WaitForRandom();
        CreateHero(vnum);
        responseSuccess(true);
	}

    /// <summary>
    /// Each material whose proto.Kind matches the target's, or whose vnum is one of the two listed,
    /// earns one skill level on the target. Materials are read from charInfo, so callers must run
    /// this before removing them.
    /// </summary>
    void SkillLevelUpProcess(long target, long[] materials)
    {
        CharacterInformation targetCharacter = charInfo[target];

        int fusionCount = 0;
        foreach (long material in materials)
        {
            CharacterInformation materialHero = charInfo[material];
            if (materialHero.proto.Kind == targetCharacter.proto.Kind || materialHero.vnum == 801500 || materialHero.vnum == 801400)
            {
                fusionCount++;
            }
        }

        // Indexes 0 to 2 are the active skills, 3 the passive and 4 the leader skill; a slot whose
        // maximum is 0 is never a candidate.
        List<int> upgradeSkill = new List<int>();
        if (targetCharacter.skill_max_level_0 > 0)
        {
            upgradeSkill.Add(0);
        }
        if (targetCharacter.skill_max_level_1 > 0)
        {
            upgradeSkill.Add(1);
        }
        if (targetCharacter.skill_max_level_2 > 0)
        {
            upgradeSkill.Add(2);
        }
        if (targetCharacter.passive_max_level > 0)
        {
            upgradeSkill.Add(3);
        }
        if (targetCharacter.leader_max_level > 0)
        {
            upgradeSkill.Add(4);
        }

        // Each pass draws a random candidate. A slot below its maximum gains a level and uses one
        // count; a slot already at its maximum is dropped without using a count. When no
        // candidates are left, the remaining counts are lost. Example: 3 counts and only skill 0,
        // at level 4 of 5, makes it level 5, then drops it, ending with 2 unused.
        while (fusionCount > 0 && upgradeSkill.Count > 0)
        {
            int selectedIndex = UnityEngine.Random.Range(0, upgradeSkill.Count);
            int skillIndex = upgradeSkill[selectedIndex];
            switch (skillIndex)
            {
                case 0:
                    if (targetCharacter.skill_level_0 < targetCharacter.skill_max_level_0)
                    {
                        targetCharacter.skill_level_0++;
                        fusionCount--;
                    }
                    else
                        upgradeSkill.RemoveAt(selectedIndex);
                    break;
                case 1:
                    if (targetCharacter.skill_level_1 < targetCharacter.skill_max_level_1)
                    {
                        targetCharacter.skill_level_1++;
                        fusionCount--;
                    }
                    else
                        upgradeSkill.RemoveAt(selectedIndex);
                    break;
                case 2:
                    if (targetCharacter.skill_level_2 < targetCharacter.skill_max_level_2)
                    {
                        targetCharacter.skill_level_2++;
                        fusionCount--;
                    }
                    else
                        upgradeSkill.RemoveAt(selectedIndex);
                    break;
                case 3:
                    if (targetCharacter.passive_level < targetCharacter.passive_max_level)
                    {
                        targetCharacter.passive_level++;
                        fusionCount--;
                    }
                    else
                        upgradeSkill.RemoveAt(selectedIndex);
                    break;
                case 4:
                    if (targetCharacter.leader_level < targetCharacter.leader_max_level)
                    {
                        targetCharacter.leader_level++;
                        fusionCount--;
                    }
                    else
                        upgradeSkill.RemoveAt(selectedIndex);
                    break;
            }
        }
    }

	/// <summary>
	/// Applies skill levels, then experience from each material, then removes the materials, levels
	/// the target, charges gold and reports. hugeSuccess is always true here, so every material's
	/// FUSION_EXP is multiplied by 1.5 and truncated: 101 becomes 151.
	/// </summary>
	public override IEnumerator FusionHero(long target, long[] materials, System.Action<bool> response)
	{
		yield return WaitForRandom();

        CharacterInformation targetHero = charInfo[target];

        bool hugeSuccess = true;
		
        // This must come before the loop below, which removes the materials from charInfo.
        SkillLevelUpProcess(target, materials);

        foreach (long material in materials)
        {
            CharacterInformation materialHero = charInfo[material];
			int baseExpPoint = materialHero.FUSION_EXP;
            if(hugeSuccess)
            {
                baseExpPoint = (int)(baseExpPoint * 1.5f);
            }
            targetHero.exp += baseExpPoint; 
            charInfo.Remove(material);
        }

        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_FillBar, Vector3.zero);
        int maxExp = targetHero.MAX_EXP;
        bool bLevelup = false;
        // Each pass removes one threshold of experience, raises the level (capped at MAX_LEVEL)
        // and reads the threshold for the new level. Example: 250 exp with thresholds of 100 and
        // then 120 ends two levels up with 30 exp. A threshold of 0 zeroes exp and stops the loop,
        // since 0 >= 0 would otherwise repeat forever.
        while (targetHero.exp >= maxExp)
        {
            targetHero.exp -= maxExp;
            ++targetHero.level;
            if (targetHero.level > targetHero.MAX_LEVEL)
            {
                targetHero.level = targetHero.MAX_LEVEL;
            }
            maxExp = targetHero.MAX_EXP;
            bLevelup = true;
            if (maxExp == 0)
            {
                targetHero.exp = 0;
                break;
            }
        }

        if(bLevelup)
        {
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_HeroBuildUp, Vector3.zero);
        }

        // The cost is the target's FUSION_COST, read after leveling, times the number of
        // materials.
        userinfo.gold -= targetHero.FUSION_COST * materials.Length;
        response(hugeSuccess);
	}
    /// <summary>
    /// Adds one star and resets the level to 1. No callback is given, so the caller sees the result
    /// only through charInfo.
    /// </summary>
    public override IEnumerator PromoteHero(long targetHeroId, long[] materialHeroIds)
	{
		yield return WaitForRandom();

        CharacterInformation targetHero = charInfo[targetHeroId];

        ++targetHero.star_rate;
        targetHero.level = 1;

        // Skill levels are granted before the materials are removed, because the skill step looks
        // them up.
        SkillLevelUpProcess(targetHeroId, materialHeroIds);

        foreach (long material in materialHeroIds)
        {
            charInfo.Remove(material);
        }
	}

    /// <summary>
    /// Raises the target's trans_fusion_level by one and removes the material hero.
    /// </summary>
    public override IEnumerator LimitBreakHero(long targetHeroId, long materialHeroId)
	{
		yield return WaitForRandom();

        CharacterInformation targetHero = charInfo[targetHeroId];

        ++targetHero.trans_fusion_level;
        charInfo.Remove(materialHeroId);
	}

    /// <summary>
    /// Needs userGemInfo to be filled first, for example by GetUserGemInformation. A hero with no
    /// awake data is reported back under its own id with nothing changed.
    /// </summary>
    public override IEnumerator AwakeHero(long targetHeroId, Action<long> response)
	{
        yield return WaitForRandom();
		
        CharacterInformation targetHero = charInfo[targetHeroId];
        if (targetHero.proto.awakeDatas.Count == 0)
        {
            response(targetHero.id);
            yield break;
        }

        foreach (var mtl_info in targetHero.proto.awakeDatas)
        {
            GemInformation gemInfo = null;
            switch (mtl_info.GemType)
            {
                case REWARD_TYPE.GEM_RED: gemInfo = userGemInfo.RedGems; break;
                case REWARD_TYPE.GEM_BLUE: gemInfo = userGemInfo.BlueGems; break;
                case REWARD_TYPE.GEM_GREEN: gemInfo = userGemInfo.GreenGems; break;
                case REWARD_TYPE.GEM_YELLOW: gemInfo = userGemInfo.YellowGems; break;
                case REWARD_TYPE.GEM_GRAY: gemInfo = userGemInfo.GrayGems; break;
                case REWARD_TYPE.GEM_RAINBOW: gemInfo = userGemInfo.RainbowGems; break;
                default: break;
            }
			
			if (gemInfo != null) {
				// The grade is 1-based, so Grade 1 subtracts from count[0]. Gem types outside the
				// six listed are skipped.
				gemInfo.count[mtl_info.Grade - 1] -= mtl_info.Amount;
            }
        }

        // The awakened hero takes the AwakeDest vnum, the same star rate and LEVEL, the first four
        // item slots and the old id. The old entry is removed before the new one is added, because
        // Dictionary.Add throws on a key that already exists.
        CharacterInformation newHero = CreateCharacter(targetHero.proto.AwakeDest, targetHero.star_rate, targetHero.LEVEL);
        newHero.itemSlot0 = targetHero.itemSlot0;
        newHero.itemSlot1 = targetHero.itemSlot1;
        newHero.itemSlot2 = targetHero.itemSlot2;
        newHero.itemSlot3 = targetHero.itemSlot3;
        newHero.id        = targetHero.id;
        charInfo.Remove(targetHero.id);
        charInfo.Add(newHero.id, newHero);

        response(newHero.id);
		yield break;
	}

    /// <summary>
    /// Replaces the target with a new hero under the same id, one transcendence level higher, then
    /// removes the material.
    /// </summary>
    public override IEnumerator TranscendenceHero(long target, long material, Action<bool, CharacterInformation> response)
	{
		yield return WaitForRandom();
		
        CharacterInformation targetHero = charInfo[target];
        // Both branches below replace this instance.
        CharacterInformation newHero = new CharacterInformation();
        // With a data-defined destination, skills 0 and 1 get their maximum set to their current
        // level. Otherwise the vnum stays the same, except at trans_level 4 where it rises by one
        // (1000 becomes 1001), and skills 0 and 1 restart at level 1.
        if (targetHero.proto.trans_to != 0)
        {
            newHero = CreateCharacter(targetHero.proto.trans_to, targetHero.star_rate, targetHero.LEVEL);
            newHero.skill_max_level_0 = newHero.skill_level_0;
            newHero.skill_max_level_1 = newHero.skill_level_1;
        }
        else
        {
            int newVnum = targetHero.vnum;
            if (targetHero.trans_level == 4)
            {
                ++newVnum;
            }
            newHero = CreateCharacter(newVnum, targetHero.star_rate, targetHero.LEVEL);

            newHero.skill_level_0 = 1;
            newHero.skill_level_1 = 1;
        }
        newHero.itemSlot0 = targetHero.itemSlot0;
        newHero.itemSlot1 = targetHero.itemSlot1;
        newHero.itemSlot2 = targetHero.itemSlot2;
        newHero.itemSlot3 = targetHero.itemSlot3;
        newHero.itemSlot4 = targetHero.itemSlot4;
        newHero.itemSlot5 = targetHero.itemSlot5;
        newHero.id = targetHero.id;
        newHero.trans_level = targetHero.trans_level;
        ++newHero.trans_level;
        // The level becomes the maximum for a 6-star hero at the new transcendence level.
        newHero.level = GameDataTable.Instance().GetStarMaxLevel(6, newHero.trans_level, 0);

        // The price uses the target's level before the increase and its starting star rate.
        userinfo.gold -= Constants.GetNextTranscendencePrice(targetHero.trans_level, targetHero.proto.StartStarRate);
        // Remove then Add is needed because the new hero reuses the target's id.
        charInfo.Remove(target);
        charInfo.Add(newHero.id, newHero);
        charInfo.Remove(material);

        response(true, newHero);
        yield break;
	}

    /// <summary>
    /// An id that is not in charInfo is ignored.
    /// </summary>
    public override IEnumerator LockHero(long target, bool is_lock)
    {
        yield return WaitForRandom();
        
        if (charInfo.ContainsKey(target) == true)
        {
            charInfo[target].is_lock = is_lock;
        }
    }

    /// <summary>
    /// Needs userSummonResourceInformation to be filled, for example by
    /// GetUserSummonResourceInformation. Every material costs gold and is removed, but only the
    /// five listed properties add to a stone total.
    /// </summary>
    public override IEnumerator ExtractSoulStone(List<long> materials, Action<bool> onResponse)
    {
        yield return WaitForRandom();

        int redStone = 0;
        int blueStone = 0;
        int greenStone = 0;
        int yellowStone = 0;
        int grayStone = 0;

        int cost = 0;
        foreach (long materialId in materials)
        {
            CharacterInformation materialInfo = charInfo[materialId];
            CHeroData materialData = materialInfo.proto;

            // The lower of the starting star rate and the current one picks the product row, so a
            // 3-star-origin hero now at 5 stars yields grade 3.
            int grade = System.Math.Min(materialData.StartStarRate, materialInfo.star_rate);
            CSDataLibrary.CSoulStoneProductData productData = GameDataTable.Instance().GetSoulStoneProductData(grade);
            switch (materialData.Prop)
            {
                case CSDataLibrary.PROPERTY_TYPE.Fire:
                    redStone += productData.SoulStoneDrop;
                    break;
                case CSDataLibrary.PROPERTY_TYPE.Water:
                    blueStone += productData.SoulStoneDrop;
                    break;
                case CSDataLibrary.PROPERTY_TYPE.Forest:
                    greenStone += productData.SoulStoneDrop;
                    break;
                case CSDataLibrary.PROPERTY_TYPE.Light:
                    yellowStone += productData.SoulStoneDrop;
                    break;
                case CSDataLibrary.PROPERTY_TYPE.Dark:
                    grayStone += productData.SoulStoneDrop;
                    break;
            }
            cost += productData.NeedGold;

            charInfo.Remove(materialId);
        }

        // The indexes follow the property order used above: red, blue, green, yellow, gray.
        userSummonResourceInformation.soul_stones[0] += redStone;
        userSummonResourceInformation.soul_stones[1] += blueStone;
        userSummonResourceInformation.soul_stones[2] += greenStone;
        userSummonResourceInformation.soul_stones[3] += yellowStone;
        userSummonResourceInformation.soul_stones[4] += grayStone;

        userinfo.gold -= cost;

        onResponse(true);
    }
    /// <summary>
    /// Creates three empty slots only on the first call. Edit, Release and Unlock index into this
    /// list, so it must run before them.
    /// </summary>
    public override IEnumerator GetFavoriteHeroes()
    {
        yield return WaitForRandom();

        if (heroFavorites == null)
        {
            heroFavorites = new List<List<long>>();
            heroFavorites.Add(new List<long>());
            heroFavorites.Add(new List<long>());
            heroFavorites.Add(new List<long>());
        }
    }

    public override IEnumerator EditFavoriteHeroes(int slotIndex, List<long> favoriteHeroes, Action<bool> response)
    {
        yield return WaitForRandom();

        // The list is copied, so later changes to the caller's list don't reach the stored slot.
        heroFavorites[slotIndex] = new List<long>(favoriteHeroes);
        response(true);
    }

    public override IEnumerator ReleaseFavoriteHeroes(List<int> slotIndices, List<long> favoriteHeroes, Action<bool> response)
    {
        yield return WaitForRandom();

        // The two lists are paired by position: the i-th hero is removed from the i-th slot.
        // List.Remove drops only the first match and ignores an id that is absent.
        for(int i = 0; i < slotIndices.Count; ++i)
        {
            int slotIndex = slotIndices[i];
            long heroUID = favoriteHeroes[i];
            heroFavorites[slotIndex].Remove(heroUID);
        }
        response(true);
    }
    public override IEnumerator UnlockFavoriteSlot(int slotIndex, Action<bool> response)
    {
        yield return WaitForRandom();
        // Only the next slot in order can be unlocked, up to index 4. With three slots, index 3
        // succeeds and index 5 is always refused. Success costs 300 cash.
        if (slotIndex < 5 && slotIndex == heroFavorites.Count)
        {
            userinfo.cash -= 300;
            heroFavorites.Add(new List<long>());
            response(true);
        }
        else
        {
            response(false);
        }
    }

    public override IEnumerator GetWorldInfo(WORLD_TYPE world)
    {
        yield return WaitForRandom();

        Dictionary<string, ActInfo> container = null;
        // Only the eight listed worlds have a container to fill.
        switch (world)
        {
            case WORLD_TYPE.DUNGEON:    container = worldInfos;             break;
            case WORLD_TYPE.PROP:       container = propDungeonInfos;       break;
            case WORLD_TYPE.GUERILLA:   container = guerillaDungeonInfos;   break;
            case WORLD_TYPE.SOUL:       container = soulDungeonInfos;       break;
            case WORLD_TYPE.EXAM:       container = towerOfExamInfos;       break;
			case WORLD_TYPE.GOLDENCAT:  container = goldencatDungeonInfos;  break;
			case WORLD_TYPE.ADVENT:     container = heroAdventInfos;        break;
			case WORLD_TYPE.CULVERT:    container = culvertInfos;           break;
        }
		container.Clear();

		WorldDungeonRewardData[] dungeons = GameDataTable.Instance().GetAllDungeonInfo();

		foreach (WorldDungeonRewardData dungeon in dungeons) {
			if (dungeon.world != world) {
				continue;
			}
			// Acts are keyed by world, act and difficulty names joined with underscores, for
			// example "DUNGEON_1_EASY"; each stage is stored under its number as text.
			string key = dungeon.world.ToString() + "_" + dungeon.act.ToString() + "_" + dungeon.difficulty.ToString();

			ActInfo actInfo = null;
			if (container.ContainsKey(key) == false) {
				actInfo = new ActInfo();
				actInfo.stageInfos = new Dictionary<string, StageInfo>();
				container.Add(key, actInfo);
			}
			else {
				actInfo = container[key];
			}			
		
			if (world == WORLD_TYPE.PROP) {
				// DayOfWeek counts Sunday as 0. On an open day a stage is open from today's date
				// until the next day. An act unlocked through UnlockPropDungeon is open from now
				// until its stored expiry. Otherwise the act entry stays without that stage.
				// dungeon.world is PROP in this branch, so both flags are false.
				if (dungeon.open_day.Contains((int)Now.DayOfWeek)) {
					actInfo.stageInfos.Add(dungeon.stage.ToString(), new StageInfo() {
						clear = true,
						clearTS = UserDataManager.Instance().Now,
						
						openDate    = UserDataManager.Instance().Now.Date,
						closeDate   = UserDataManager.Instance().Now.Date.AddDays(1.0f), // 자정.
						
						lastPlayTime = UnityEngine.Random.Range(0, 1000),
						bestPlayTime = UnityEngine.Random.Range(0, 1000),

						useRankMode  = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
						useUserForum = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
					});
				} else if (unlockedPropDungeonInfos.ContainsKey(dungeon.act)) {   // 오버라이딩.
					actInfo.stageInfos.Add(dungeon.stage.ToString(), new StageInfo() {
						clear = true,
						clearTS = UserDataManager.Instance().Now,
						
						// 오픈, 클로즈 시간 대행.
						openDate    = UserDataManager.Instance().Now,
						closeDate   = unlockedPropDungeonInfos[dungeon.act],
						
						lastPlayTime = UnityEngine.Random.Range(0, 1000),
						bestPlayTime = UnityEngine.Random.Range(0, 1000),

						useRankMode  = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
						useUserForum = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
					});
				}
			} else if (world == WORLD_TYPE.EXAM) {
				// The exam tower stays open one hour from now and uses rank mode on every
				// difficulty except EASY; useUserForum is left unset.
				actInfo.stageInfos.Add(dungeon.stage.ToString(), new StageInfo() {
					clear = true,
					clearTS = UserDataManager.Instance().Now,
					
					openDate    = UserDataManager.Instance().Now,
					closeDate   = new DateTime(UserDataManager.Instance().Now.Ticks + (new TimeSpan(0, 1, 0, 0)).Ticks),
					
					lastPlayTime = UnityEngine.Random.Range(0, 1000),
					bestPlayTime = UnityEngine.Random.Range(0, 1000),

					useRankMode = (dungeon.difficulty != DUNGEON_DIFFICULTY.EASY),
				});
			} else {
				// The remaining worlds open for one hour; rank mode and the forum apply only to
				// DUNGEON stages on HELL.
				actInfo.stageInfos.Add(dungeon.stage.ToString(), new StageInfo() {
					clear = true,
					clearTS = UserDataManager.Instance().Now,
					
					openDate    = UserDataManager.Instance().Now,
					closeDate   = new DateTime(UserDataManager.Instance().Now.Ticks + (new TimeSpan(0, 1, 0, 0)).Ticks),
					
					lastPlayTime = UnityEngine.Random.Range(0, 1000),
					bestPlayTime = UnityEngine.Random.Range(0, 1000),

					useRankMode = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
					useUserForum = (dungeon.world == WORLD_TYPE.DUNGEON && dungeon.difficulty == DUNGEON_DIFFICULTY.HELL),
				});
			}
		}
    }

    /// <summary>
    /// Replaces all world buffs with two guild buffs of value 400 that expire one day from now.
    /// </summary>
    public override IEnumerator GetWorldBuffInfo()
    {
        yield return WaitForRandom();
        userinfo.world_buff = new Dictionary<WORLD_BUFF_TYPE, BuffInfo>();
        userinfo.world_buff.Add(WORLD_BUFF_TYPE.GUILD_GOLD, new BuffInfo()
        {
            buff_val = 400,
            expire_date = UserDataManager.Instance().Now.AddDays(1)
        });
        userinfo.world_buff.Add(WORLD_BUFF_TYPE.GUILD_EXP, new BuffInfo()
        {
            buff_val = 400,
            expire_date = UserDataManager.Instance().Now.AddDays(1)
        });
    }

    public override IEnumerator GetDungeonOpenInfo(WORLD_TYPE world)
    {
        yield return WaitForRandom();

        // A close time that is already present is kept; only a missing one gets the fixed default.
        if (dungeonCloseTimes.ContainsKey(world) == false)
        {
            dungeonCloseTimes.Add(world, new DateTime(2019, 12, 31));
        }

        yield return null;
    }

	public override IEnumerator DungeonEnter(WORLD_TYPE world, int act, int stage, Party enterParty, DUNGEON_DIFFICULTY difficulty, bool isAutoRepeat , System.Action<bool, bool> responseSuccess)
	{
        yield return WaitForRandom();

        // The flag is set before the cost check, so it stays set even when entry is refused.
        bInDungeon = true;

        WorldDungeonRewardData dungeon_info = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, difficulty);
        // The cost must be strictly below the stamina: a cost of 5 with 5 left is refused.
        if(dungeon_info.cost < userinfo.dungeonCost)
        {
            userinfo.dungeonCost -= dungeon_info.cost;
            if(isAutoRepeat == true)
            {
                int needGold = 0;
                switch(difficulty)
                {
                    case DUNGEON_DIFFICULTY.EASY: needGold = 300; break;
                    case DUNGEON_DIFFICULTY.HARD: needGold = 500; break;
                    case DUNGEON_DIFFICULTY.HELL: needGold = 1000; break;
                }
                userinfo.gold -= needGold;
            }

            battleRewards = new List<RewardInfo>();
            // The bound is drawn again on each pass and is 1 or 2. The first pass always runs, and
            // a second runs only if that draw gives 2, so one or two rewards are made.
            for(var i = 0; i<UnityEngine.Random.Range(1,3); i++)
            {
                // The reward type is cast from a random index below the number of REWARD_TYPE
                // values.
                var reward_type = (REWARD_TYPE)UnityEngine.Random.Range(0, System.Enum.GetValues(typeof(REWARD_TYPE)).Length);
                battleRewards.Add(new RewardInfo()
                {
                    reward = reward_type,
                    value0 = "1",
                    value1 = "0",
                });
            }
            responseSuccess(true, false);
            hasUserLevelUpEvent = true;
        }
        else
        {
            responseSuccess(false, false);
        }
	}
    public override IEnumerator DungeonLeave(DungeonLeaveReason reason, UserPlayData playData, System.Action<DungeonFinishInfo> responseSuccess)
	{
        yield return WaitForRandom();

        RewardInformation battleReward = null;
        DungeonRankInfo rankInfo = null;

        if(userinfo == null) userinfo = new UserInfo();
        // Surrender and defeat give only gold and exp. Every other reason also gives a rune and a
        // new item, which is added to newItemInfo, and gives rank info for exam stage 50 or a HELL
        // dungeon.
        switch(reason)
        {
            case DungeonLeaveReason.SURRENDER:
            case DungeonLeaveReason.DEFEATED:
                battleReward = new RewardInformation()
                {
                    GOLD = 12345,
                    EXP = 5000,
                };
                break;
            default:
                battleReward = new RewardInformation()
                {
                    GOLD = 12345,
                    EXP = 5000,
                    RUNE = new List<RuneInformation>() { CreateNewRune(RUNE_TYPE.Rune1, RUNE_GRADE.MAGIC, 1) },
                };
                NewItemInformation newItem = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.SWORD, ITEM_GRADE.NORMAL, 1, 1);
                newItemInfo.Add(newItem.id, newItem);
                battleReward.ITEM = new List<NewItemInformation>();
                battleReward.ITEM.Add(newItem);
                
				EnterBattleInfo enterBattle = UtilFunctions.GetBattleInfo();
				if (enterBattle) {
					// 검증: TEST
					if (enterBattle.world == WORLD_TYPE.EXAM && enterBattle.Stage == 50) {
		                rankInfo = new DungeonRankInfo();
		                rankInfo.rank = UnityEngine.Random.Range(1, 10000);
		                rankInfo.timespan = UnityEngine.Random.Range(1, 1000000);
					}
					// 검증: HELL 모드.
					else if (enterBattle.world == WORLD_TYPE.DUNGEON && enterBattle.difficult == DUNGEON_DIFFICULTY.HELL) {
		                rankInfo = new DungeonRankInfo();
		                rankInfo.rank = UnityEngine.Random.Range(1, 10000);
		                rankInfo.timespan = UnityEngine.Random.Range(1, 1000000);
					}
				}
                break;
        }

		if (!bInDungeon) {
			Debug.LogWarning("bInDungeon false");
		}
        // The flag is cleared on every leave; the warning only records a leave without a matching
        // enter.
        bInDungeon = false;
        responseSuccess(new DungeonFinishInfo() { reward=battleReward, bFirstDefeat=true , rankInfo=rankInfo });
	}
    public override IEnumerator DungeonRevive(Action<bool> response)
    {
        yield return WaitForRandom();
        // Each revive costs 100 cash and always succeeds.
        userinfo.cash -= 100;
        response(true);
    }

	public override IEnumerator GetDungeonRankInfo(DUNGEON_RANK_MODE mode, WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, Action<bool, DungeonRankInfo[]> responseSuccess)
    {
		// 친구 정보.
		if (recommendFriendDict == null || recommendFriendDict.Count == 0) {
	        // Friends are fetched only when none are cached; the empty callback ignores the list
	        // because the fetch fills recommendFriendDict.
	        yield return StartCoroutine(GetRecommendFriendList(delegate(List<FriendInformation> inList) {
			}));
		}
		
	    Party party = null;
        Dictionary<long, CharacterInformation> heroInfos = null;
	    Dictionary<long, NewItemInformation> itemInfos = null;
        // itemInfos is never set by this callback, so every entry below gets a new empty item
        // list.
        yield return StartCoroutine(GetArenaOpponentPartyInfo(0, delegate(Party inParty, Dictionary<long, CharacterInformation> inHeroInfos) {
			party = inParty;
		    heroInfos = inHeroInfos;
		}));
		
	    List<CharacterInformationFriend> newHeroInfos = new List<CharacterInformationFriend>();
		// Every hero returned for the arena opponent is copied into the friend variant. The same hero
		// list is shared by every rank entry built below.
		foreach (KeyValuePair<long, CharacterInformation> kv in heroInfos) {
		    CharacterInformationFriend friendHero = new CharacterInformationFriend();
		    friendHero.Clone(kv.Value);
		    newHeroInfos.Add(friendHero);
		}
		
		List<DungeonRankInfo> infos = new List<DungeonRankInfo>();
		
		// At splitIndex the running rank is tripled before being incremented, which leaves a gap.
		// Example with splitIndex 3: ranks 1, 2, 3, then 10, 11 and so on. With splitIndex 0, the
		// rank is 0 and there is no gap.
		int splitIndex = UnityEngine.Random.Range(0, 9);
        int rank = 0;
		FriendInformation[] friends = recommendFriendDict.Values.ToArray();
        // At most 15 entries, one per cached friend; entry i gets a time from i*100 to i*100+99.
        for (int i = 0; i < 15 && i < friends.Length; ++i)
        {
            if (i == splitIndex)
            {
                rank *= 3;
            }
            
            infos.Add(new DungeonRankInfo() { 
				rank = ++rank,
				timespan = UnityEngine.Random.Range(i * 100, i * 100 + 100),
				friendInfo = friends[i],
                heroInfo = newHeroInfos,
                itemInfo = itemInfos != null ? itemInfos.Values.ToList() : new List<NewItemInformation>(),
			});
        }
        // Success is reported only when at least one entry was built.
        responseSuccess(0 < infos.Count, infos.ToArray());
        yield return null;
	}
	
	
	public override IEnumerator GetUnlockedPropDungeonInfo(Action<Dictionary<int, System.DateTime>> response)
	{
		yield return WaitForRandom();
		
		// The stored dictionary itself is passed, so changes the caller makes affect this state.
		response(unlockedPropDungeonInfos);
	}
	
	public override IEnumerator UnlockPropDungeon(int propNo, Action<bool> response)
	{
		yield return WaitForRandom();
		
		// Unlocking sets a two-minute window from now and replaces any earlier expiry.
		unlockedPropDungeonInfos[propNo] = UserDataManager.Instance().Now.AddMinutes(2);
		
		// #1_1_0 데이터 가공하는 과정.
		Dictionary<string, ActInfo> container = propDungeonInfos;
		// This matches GetWorldInfo's key format, for example "PROP_2_EASY". Only an empty act
		// entry is ensured here; its stages are added on the next GetWorldInfo call for PROP.
		string key = WORLD_TYPE.PROP.ToString() + "_" + propNo.ToString() + "_" + DUNGEON_DIFFICULTY.EASY.ToString();
		
		ActInfo actInfo = null;
		if (container.ContainsKey(key) == false) {
			actInfo = new ActInfo();
			actInfo.stageInfos = new Dictionary<string, StageInfo>();
			container.Add(key, actInfo);
		}
		else {
			actInfo = container[key];
		}
						
		response(true);
	}
	
}
