/*
 * Runs the rune and friend operations of a standalone UserDataManager in memory, as Unity
 * coroutines that each yield WaitForRandom first and then check and edit the shared runeInfo and
 * charInfo dictionaries, the userinfo currencies and the friend dictionaries. Each rune coroutine
 * runs all of its logged checks before it changes any currency or collection, so a failed check,
 * reported through Debug.LogError and an early yield break, leaves state as it was. New runes come
 * from CreateNewRune or CreateNewRuneWithFixedMainStat, which roll stats from GameDataTable and
 * take ids from the RUNE_ID counter. Those builders and EnhanceRune raise rune levels through
 * AddRuneLevel. Friend data is generated: the recommendation and friend lists are built on first
 * request, and RequestAddFriend moves an entry out of the recommendations into either friendInfos
 * or requestAddDict.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using CSDataLibrary;
public partial class UserDataManagerStandalone : UserDataManager
{
    /// <summary>
    /// Sells every rune in ids as one batch: any missing, locked or equipped rune stops the whole
    /// call before gold or runeInfo is touched. An empty list adds zero gold and removes nothing.
    /// </summary>
    override public IEnumerator SellRune(List<long> ids)
    {
        // Like every coroutine in this class, it waits on WaitForRandom before reading or changing
        // any state.
        yield return WaitForRandom();

        var totalEarnedGold = 0;

        //가능 여부 체크
        for (int i = 0; i < ids.Count; ++i)
        {
            var id = ids[i];

            RuneInformation rune = null;
            if (!runeInfo.TryGetValue(id, out rune))
            {
                Debug.LogError("No target rune.");
                yield break;
            }

            if (rune.is_lock)
            {
                Debug.LogError("Cannot sell locked rune.");
                yield break;
            }

            if (rune.equip_char_id != 0)
            {
                Debug.LogError("Cannot sell equipped rune.");
                yield break;
            }

            // Gold is only summed here; crediting waits until every id has passed, so a failure on
            // the third rune does not pay for the first two.
            totalEarnedGold += rune.SELL_PRICE;
        }

        // Example: two runes with SELL_PRICE 50 and 120 add 170 gold at this point.
        userinfo.gold += totalEarnedGold;

        // Removal happens after the gold credit and after the full check pass, which is why ids is
        // walked a second time instead of removing inside the first loop.
        for (int i = 0; i < ids.Count; ++i)
        {
            var id = ids[i];
            runeInfo.Remove(id);
        }
    }


    /// <summary>
    /// Opens the second (slotIdx 1) or third (slotIdx 2) rune slot of a hero for cash; onResponse
    /// is called with true only on success, and every failure returns without calling it.
    /// </summary>
    override public IEnumerator OpenRuneSlot(long heroID, int slotIdx, Action<bool> onResponse)
    {
        yield return WaitForRandom();

        if (slotIdx != 1 && slotIdx != 2) // 1[2nd slot], 2[3rd slot]
        {
            Debug.LogError("Wrong rune slot index.");
            yield break;
        }

        CharacterInformation hero = null;
        if(!charInfo.TryGetValue(heroID, out hero))
        {
            Debug.LogError("Wrong hero id.");
            yield break;
        }

        // An already open slot is rejected before the transcend and cash checks, so the caller
        // sees this error first even if the hero also lacks cash.
        if(slotIdx == 1)
        {
            if (hero.IS_SECOND_RUNE_SLOT_OPEN)
            {
                Debug.LogError("Target rune slot is open.");
                yield break;
            }
        }
        else if(slotIdx == 2)
        {
            if (hero.IS_THIRD_RUNE_SLOT_OPEN)
            {
                Debug.LogError("Target rune slot is open.");
                yield break;
            }
        }

        // The hero must have trans_level of at least 1 for either slot.
        if(hero.trans_level <= 0)
        {
            Debug.LogError("Target hero must be transcended.");
            yield break;
        }

        // Slot 1 costs 100 cash and slot 2 costs 300; slotIdx was limited to 1 or 2 above, so cost
        // never stays 0 here.
        var cost = 0;
        if (slotIdx == 1)
        {
            cost = 100;
        }
        else if (slotIdx == 2)
        {
            cost = 300;
        }

        if(userinfo.cash < cost)
        {
            Debug.LogError("Not enough cash.");
            yield break;
        }

        // Cash is deducted only after every check has passed.
        userinfo.cash -= cost;

        // Writes 0 into the slot field, the same value EquipRuneTo and UnequipRune treat as
        // holding no rune.
        if(slotIdx == 1)
        {
            hero.runeSlot1 = 0;
        }
        else if( slotIdx == 2)
        {
            hero.runeSlot2 = 0;
        }

        // Called after the slot field is written, so the caller sees the updated hero.
        onResponse(true);
    }


    /// <summary>
    /// Puts a rune into slot 0, 1 or 2 of a hero. Each branch refuses when the rune in the target
    /// slot is locked or when another slot already holds a rune of the same itemType; slots 1 and 2
    /// must also be open, and slot 2 only takes Rune11 runes.
    /// </summary>
    override public IEnumerator EquipRuneTo(long heroID, long runeID, int slotIdx)
    {
        yield return WaitForRandom();

        CharacterInformation hero = null;
        if(!charInfo.TryGetValue(heroID, out hero))
        {
            Debug.LogError("Wrong hero id.");
            yield break; ;
        }

        RuneInformation rune = null;
        if(!runeInfo.TryGetValue(runeID, out rune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        // Slot 0 has no open check; it only guards against a locked occupant and a same-type rune
        // in slot 1 or 2.
        if (slotIdx == 0)
        {
            if (hero.runeSlot0 != 0)
            {
                RuneInformation equippedRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot0, out equippedRune))
                {
                    if (equippedRune.is_lock)
                    {
                        Debug.LogError("The rune in target rune slot is locked.");
                        yield break;
                    }
                }
            }

            if(hero.runeSlot1 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if(runeInfo.TryGetValue(hero.runeSlot1, out equippedOtherRune))
                {
                    if(equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            if (hero.runeSlot2 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot2, out equippedOtherRune))
                {
                    if (equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            // The rune previously in the slot is deleted from runeInfo outright, not kept as an
            // unequipped rune. When the slot held 0 there is normally no such key and Remove does
            // nothing.
            runeInfo.Remove(hero.runeSlot0);
            hero.runeSlot0 = runeID;
            // The rune records its owner so UnequipRune and the promote coroutines can find the
            // hero again through charInfo.
            rune.equip_char_id = hero.id;
        }
        else if(slotIdx == 1)
        {
            // Slot 1 must be opened through OpenRuneSlot before anything can be equipped into it.
            if (!hero.IS_SECOND_RUNE_SLOT_OPEN)
            {
                Debug.LogError("Target rune slot is not open.");
                yield break;
            }

            if (hero.runeSlot2 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot2, out equippedOtherRune))
                {
                    if (equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            if (hero.runeSlot1 != 0)
            {
                RuneInformation equippedRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot1, out equippedRune))
                {
                    if (equippedRune.is_lock)
                    {
                        Debug.LogError("The rune in target rune slot is locked.");
                        yield break;
                    }
                }
            }

            if (hero.runeSlot0 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot0, out equippedOtherRune))
                {
                    if (equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            runeInfo.Remove(hero.runeSlot1);
            hero.runeSlot1 = runeID;
            rune.equip_char_id = hero.id;
        }
        else if(slotIdx == 2)
        {
            // Slot 2 must be opened through OpenRuneSlot with slotIdx 2 first.
            if (!hero.IS_THIRD_RUNE_SLOT_OPEN)
            {
                Debug.LogError("Target rune slot is not open.");
                yield break;
            }

            if (hero.runeSlot2 != 0)
            {
                RuneInformation equippedRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot2, out equippedRune))
                {
                    if (equippedRune.is_lock)
                    {
                        Debug.LogError("The rune in target rune slot is locked.");
                        yield break;
                    }
                }
            }

            if (hero.runeSlot1 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot1, out equippedOtherRune))
                {
                    if (equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            if (hero.runeSlot0 != 0)
            {
                RuneInformation equippedOtherRune = null;
                if (runeInfo.TryGetValue(hero.runeSlot0, out equippedOtherRune))
                {
                    if (equippedOtherRune.itemType == rune.itemType)
                    {
                        Debug.LogError("Cannot equip same type rune in other slot.");
                        yield break;
                    }
                }
            }

            // The type restriction runs after the lock and same-type checks, so those errors take
            // precedence for a non-Rune11 rune.
            if(rune.itemType != RUNE_TYPE.Rune11)
            {
                Debug.LogError("The Rune is not a Rune11 Type.");
                yield break;
            }

            // As in the other slots, the replaced rune is removed from runeInfo rather than kept.
            runeInfo.Remove(hero.runeSlot2);
            hero.runeSlot2 = runeID;
            rune.equip_char_id = hero.id;
        }
        else
        {
            // Any slotIdx outside 0 to 2 is rejected without changing state.
            Debug.LogError("Wrong rune slot index.");
            yield break;
        }            
    }

    /// <summary>
    /// Takes a rune off the hero recorded in its equip_char_id for UNEQUIP_PRICE soul coins. The
    /// rune stays in runeInfo, unlike a rune displaced by EquipRuneTo.
    /// </summary>
    override public IEnumerator UnequipRune(long runeID)
    {
        yield return WaitForRandom();

        RuneInformation rune = null;
        if (!runeInfo.TryGetValue(runeID, out rune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        CharacterInformation hero = null;
        // A rune that is not equipped has equip_char_id 0, so this lookup is what rejects it.
        if (!charInfo.TryGetValue(rune.equip_char_id, out hero))
        {
            Debug.LogError("Wrong hero id.");
            yield break;
        }

        // The price check comes before any slot is cleared, so a short balance leaves the hero
        // unchanged.
        if(userinfo.soulcoin < rune.UNEQUIP_PRICE)
        {
            Debug.LogError("Not enough soul coin.");
            yield break;
        }

        // Slots are tested in order 0, 1, 2 and only the first match is cleared.
        if (hero.runeSlot0 == runeID)
        {
            hero.runeSlot0 = 0;
        }
        else if (hero.runeSlot1 == runeID)
        {
            hero.runeSlot1 = 0;
        }
        else if (hero.runeSlot2 == runeID)
        {
            hero.runeSlot2 = 0;
        }

        // The owner link and the charge are applied whether or not a slot matched above.
        rune.equip_char_id = 0;
        userinfo.soulcoin -= rune.UNEQUIP_PRICE;
    }


    /// <summary>
    /// Feeds material runes into a target rune: charges gold, adds the materials' FUSION_EXP to the
    /// target's exp, levels it up through AddRuneLevel and deletes the materials.
    /// </summary>
    override public IEnumerator EnhanceRune(long target, long[] materials)
    {
        yield return WaitForRandom();

        RuneInformation targetRune = null;
        if (!runeInfo.TryGetValue(target, out targetRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }
        // Cost scales with material count; BUILD_PRICE 200 with three materials costs 600 gold,
        // and an empty array costs 0 and adds no exp.
        var totalPrice = targetRune.BUILD_PRICE * materials.Length;
        if(userinfo.gold < totalPrice)
        {
            Debug.LogError("Not enough gold.");
            yield break;
        }

        var totalEarnedExp = 0;

        // Every material must exist and be unequipped before any gold is spent or exp is granted.
        for (int i = 0; i < materials.Length; ++i)
        {
            RuneInformation materialRune = null;
            if(!runeInfo.TryGetValue(materials[i], out materialRune))
            {
                Debug.LogError("Wrong rune id.");
                yield break;
            }

            if (materialRune.equip_char_id != 0)
            {
                Debug.LogError("Cannot use equipped rune as material.");
                yield break;
            }

            totalEarnedExp += materialRune.FUSION_EXP;
        }


        // success
        userinfo.gold -= totalPrice;

        // The gold deduction above happens before levelling, so an exception thrown by
        // AddRuneLevel leaves the gold spent and the materials still in runeInfo.
        targetRune.exp += totalEarnedExp;
        var maxExp = targetRune.MAX_EXP;
        // Example: exp 80 plus 50 earned gives 130; with MAX_EXP 100 one pass leaves exp 30 and
        // one level gained, then the loop checks again against the new MAX_EXP.
        while (targetRune.exp >= maxExp)
        {
            targetRune.exp -= maxExp;
            AddRuneLevel(targetRune);

            // Reaching MAX_LEVEL pins level there and drops leftover exp to 0, so surplus exp
            // beyond the cap is lost.
            if (targetRune.level >= targetRune.MAX_LEVEL)
            {
                targetRune.level = targetRune.MAX_LEVEL;
                targetRune.exp = 0;
                break;
            }

            // MAX_EXP is read again after each level-up, so the requirement may change as the
            // level rises.
            maxExp = targetRune.MAX_EXP;
        }

        // Materials are removed only after levelling finishes.
        for(int i = 0; i < materials.Length; ++i)
        {
            runeInfo.Remove(materials[i]);
        }


    }

    // 강화시 사용하는 강화 수치를 계산하는 함수
    private void AddRuneLevel(RuneInformation runeInfo)
    {
        // 최고레벨이면 수행하지 않는다
        if(runeInfo.level == runeInfo.MAX_LEVEL) {
            // At MAX_LEVEL nothing changes, including level, so callers can invoke it without
            // checking the cap themselves.
            return;
        }

        //다음레벨
        int nextLevel = (runeInfo.level + 1);

        // Inside this method runeInfo is the parameter, which hides the class's rune dictionary of
        // the same name. The build data looked up is for the rune's grade at the level it is about
        // to reach.
        CSDataLibrary.CRuneBuildData nextRune = GameDataTable.Instance().GetRuneBuildData(runeInfo.grade, nextLevel);

        // Only MainAdd is handled for the main stat; any other value throws and the level is not
        // raised.
        switch (nextRune.Main)
        {
            case CSDataLibrary.RUNE_ENHANCEMENT_TYPE.MainAdd:
                {
                    var mData = GameDataTable.Instance().GetRuneStatInfo(runeInfo.main_stat, false);
                    // Grades are used as 1-based indexes into the per-grade tables, so grade 2
                    // reads maxValuesForGrade[1]; the main value grows by that grade's maximum on
                    // every level-up.
                    runeInfo.main_value += (int)mData.maxValuesForGrade[(int)runeInfo.grade - 1];
                }
                break;
            default:
                throw new Exception("[AddRuneLevel]Rune level up error main value:" + nextRune.Main 
                    + " runeType:" + runeInfo.itemType + " grade" + runeInfo.grade);
        }

        // Five option entries are read from the build data and processed in order; NONE entries
        // are skipped.
        CSDataLibrary.RUNE_ENHANCEMENT_TYPE[] runeOption = { nextRune.Option1, nextRune.Option2, 
            nextRune.Option3, nextRune.Option4, nextRune.Option5 };

        // i counts only non-NONE options and is used only in the exception text.
        int i = 1; //must be defined other loop
        foreach (RUNE_ENHANCEMENT_TYPE option in runeOption)
        {
            // NONE entries do not advance i, so the error message numbers only the options that
            // were processed.
            if (option == RUNE_ENHANCEMENT_TYPE.NONE) continue;

            switch (option)
            {
                case CSDataLibrary.RUNE_ENHANCEMENT_TYPE.OptionRandom:
                    {
                        // Candidate option stats for this rune type are copied into in0 so entries
                        // can be removed without touching the table's array.
                        RUNE_STAT[] rStat = GameDataTable.Instance().GetAvailableRuneStatInfo(runeInfo.itemType, true);
                        List<RUNE_STAT> in0 = new List<RUNE_STAT>();
                        in0.AddRange(rStat); //First Copy Stat

                        // The main stat and the four option stats are gathered so the new option
                        // never repeats a stat the rune already has.
                        RUNE_STAT[] runeExistingStat = { runeInfo.main_stat, 
                            runeInfo.opt1_stat, runeInfo.opt2_stat, runeInfo.opt3_stat, runeInfo.opt4_stat }; // ReDefine

                        // Builds in0 as the candidates minus every stat already on the rune,
                        // ignoring NONE.
                        for (int idx = 0; idx < in0.Count; idx++) // Sub Ineffective Data
                        {
                            var possibleStat = in0[idx];
                            foreach (RUNE_STAT existingStat in runeExistingStat)
                            {
                                if (existingStat == RUNE_STAT.NONE) continue;

                                if (possibleStat == existingStat)
                                {
                                    // After RemoveAt the next candidate shifts into idx, so idx is
                                    // stepped back to avoid skipping it.
                                    in0.RemoveAt(idx);
                                    idx--;
                                    break;
                                }
                            }
                        }

                        // in0[out0] is the stat chosen from the filtered candidates.
                        int out0 = UnityEngine.Random.Range(0, in0.Count - 1);
                        var statInfo = GameDataTable.Instance().GetRuneStatInfo(in0[out0], true);
                        // The option value is rolled between that stat's minimum and maximum for
                        // the rune's grade.
                        var runeVal = UnityEngine.Random.Range((int)statInfo.minValuesForGrade[(int)runeInfo.grade - 1],
                                                                  (int)statInfo.maxValuesForGrade[(int)runeInfo.grade - 1]);

                        // The rolled stat goes into the first empty option slot in order opt1 to
                        // opt4; if all four are filled, the roll is dropped and only the main
                        // value and level change.
                        if (runeInfo.opt1_stat == RUNE_STAT.NONE)
                        {
                            runeInfo.opt1_stat = in0[out0];
                            runeInfo.opt1_value = runeVal;
                        }
                        else if (runeInfo.opt2_stat == RUNE_STAT.NONE)
                        {
                            runeInfo.opt2_stat = in0[out0];
                            runeInfo.opt2_value = runeVal;
                        }
                        else if (runeInfo.opt3_stat == RUNE_STAT.NONE)
                        {
                            runeInfo.opt3_stat = in0[out0];
                            runeInfo.opt3_value = runeVal;
                        }
                        else if (runeInfo.opt4_stat == RUNE_STAT.NONE)
                        {
                            runeInfo.opt4_stat = in0[out0];
                            runeInfo.opt4_value = runeVal;
                        }
                    }
                    break;
                default:
                    // Any option kind other than OptionRandom throws, leaving level unchanged
                    // though the main value may already have been raised.
                    throw new Exception("[AddRuneLevel]Rune level up error option value(" + i + "):" + nextRune.Main
                        + " runeType:" + runeInfo.itemType + " grade:" + runeInfo.grade + " level:" + runeInfo.level);
            }
            ++i;
        }

        // Level increases only after the main and option updates all succeed.
        runeInfo.level++;

    }

    /// <summary>
    /// Each read pre-increments runeIDGenerator and returns the new value, so every access uses up
    /// an id and two reads never return the same one.
    /// </summary>
    private long RUNE_ID
    {
        get { return ++runeIDGenerator; }
    }

    /// <summary>
    /// Builds a rune of the given type and grade with a random main stat at its grade minimum and
    /// random option stats, then raises it to the requested level through AddRuneLevel. The rune is
    /// not added to runeInfo here; callers do that.
    /// </summary>
    private RuneInformation CreateNewRune(RUNE_TYPE runeType, RUNE_GRADE grade, int level = 1)
    {
        RuneInformation newRune = new RuneInformation();
        newRune.itemType = runeType;
        newRune.grade = grade;
        newRune.level = level;
        newRune.id = RUNE_ID;

        // The clamp runs after level was stored on the rune, so it only bounds the loop below to
        // zero through two AddRuneLevel calls.
        if (level < 1)
        {
            level = 1;
        }
        else if (level > 3)
        {
            level = 3;
        }

        //레벨1(강화X) 수치 셋팅
        CSDataLibrary.CRuneBuildData runeData = GameDataTable.Instance().GetRuneBuildData(grade, 1);        

        // The level-1 build data must call for MainRandom; any other main type throws before any
        // option is rolled.
        switch (runeData.Main)
        {
            case CSDataLibrary.RUNE_ENHANCEMENT_TYPE.MainRandom:
                {
                    RUNE_STAT[] rStat = GameDataTable.Instance().GetAvailableRuneStatInfo(runeType, false);
                    int rand = UnityEngine.Random.Range(0, rStat.Length - 1);
                    newRune.main_stat = rStat[rand];
                    var mData = GameDataTable.Instance().GetRuneStatInfo(newRune.main_stat, false);
                    // A new rune starts its main stat at the grade minimum; AddRuneLevel adds the
                    // grade maximum on each later level.
                    newRune.main_value = (int)mData.minValuesForGrade[(int)newRune.grade - 1];
                }
                break;
            default:
                throw new Exception("[CreateNewRune]Rune create error Main value:" + runeData.Main +
                    " runeType:" + runeType + " grade:" + grade);
        }

        // The five option entries of level-1 build data decide how many option stats the new rune
        // starts with.
        CSDataLibrary.RUNE_ENHANCEMENT_TYPE[] runeOption = { runeData.Option1, runeData.Option2,
            runeData.Option3, runeData.Option4, runeData.Option5 };

        // Counts only non-NONE options, so the first real option fills opt1 even if Option1 is
        // NONE; a fifth real option matches no case below and sets nothing.
        int i = 1; // for error handling;
        //서브옵션 수치 셋팅
        foreach (RUNE_ENHANCEMENT_TYPE option in runeOption)
        {
            if (option == RUNE_ENHANCEMENT_TYPE.NONE) continue;

            RUNE_STAT stat = RUNE_STAT.NONE;

            switch (option)
            {
                case CSDataLibrary.RUNE_ENHANCEMENT_TYPE.OptionRandom:
                    {
                        RUNE_STAT[] rStat = GameDataTable.Instance().GetAvailableRuneStatInfo(runeType, true);
                        int rand = UnityEngine.Random.Range(0, rStat.Length - 1);
                        stat = rStat[rand];
                    }
                    break;
                default:
                    throw new Exception("[CreateNewRune]Rune create error Option value(" + i + "):" + runeData.Main +
                        " runeType:" + runeType + " grade" + grade);
            }

            // Each filled option gets a value rolled between the stat's minimum and maximum for
            // this grade.
            switch (i)
            {
                case 1:
                    newRune.opt1_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_1 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt1_stat, true);
                    newRune.opt1_value = UnityEngine.Random.Range((int)statInfo_1.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_1.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 2:
                    newRune.opt2_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_2 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt2_stat, true);
                    newRune.opt2_value = UnityEngine.Random.Range((int)statInfo_2.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_2.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 3:
                    newRune.opt3_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_3 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt3_stat, true);
                    newRune.opt3_value = UnityEngine.Random.Range((int)statInfo_3.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_3.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 4:
                    newRune.opt4_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_4 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt4_stat, true);
                    newRune.opt4_value = UnityEngine.Random.Range((int)statInfo_4.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_4.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
            }

            ++i;
        }

        //서버 처리 없어도 괜찮음.
        for (int levelIdx = 1; levelIdx < level; ++levelIdx)
        {
            // With the clamped level 3 this runs twice, for levelIdx 1 and 2; with level 1 it runs
            // zero times.
            AddRuneLevel(newRune);
        }

        // New runes are flagged with bNewItem before they are returned.
        newRune.bNewItem = true;
        return newRune;
    }


    /// <summary>
    /// Builds a rune like CreateNewRune but with the caller's main stat instead of a random one.
    /// The level-1 build data's Main type is not consulted, and level is not clamped.
    /// </summary>
    private RuneInformation CreateNewRuneWithFixedMainStat(RUNE_TYPE runeType, RUNE_GRADE grade,
                                                                  RUNE_STAT selectedStat, int level = 1)
    {
        RuneInformation newRune = new RuneInformation();
        newRune.itemType = runeType;
        newRune.grade = grade;
        // Level starts at 1 whatever is passed in; the loop at the end then adds level minus one
        // levels.
        newRune.level = 1;
        newRune.id = RUNE_ID;

        CSDataLibrary.CRuneBuildData runeData = GameDataTable.Instance().GetRuneBuildData(grade, 1); // lv.1


        newRune.main_stat = selectedStat;
        var mData = GameDataTable.Instance().GetRuneStatInfo(newRune.main_stat, false);
        // The fixed main stat still starts at the grade minimum of the stat table.
        newRune.main_value = (int)mData.minValuesForGrade[(int)newRune.grade - 1];
        

        CSDataLibrary.RUNE_ENHANCEMENT_TYPE[] runeOption = { runeData.Option1, runeData.Option2,
            runeData.Option3, runeData.Option4, runeData.Option5 };

        int i = 1; // for error handling;
        //서브옵션 수치 셋팅
        foreach (RUNE_ENHANCEMENT_TYPE option in runeOption)
        {
            if (option == RUNE_ENHANCEMENT_TYPE.NONE) continue;

            RUNE_STAT stat = RUNE_STAT.NONE;

            switch (option)
            {
                case CSDataLibrary.RUNE_ENHANCEMENT_TYPE.OptionRandom:
                    {
                        RUNE_STAT[] rStat = GameDataTable.Instance().GetAvailableRuneStatInfo(runeType, true);
                        int rand = UnityEngine.Random.Range(0, rStat.Length - 1);
                        stat = rStat[rand];
                    }
                    break;
                default:
                    throw new Exception("[CreateNewRune]Rune create error Option value(" + i + "):" + runeData.Main +
                        " runeType:" + runeType + " grade" + grade);
            }

            // Options fill opt1 to opt4 in the same order as in CreateNewRune, so only the main
            // stat carries over from the caller.
            switch (i)
            {
                case 1:
                    newRune.opt1_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_1 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt1_stat, true);
                    newRune.opt1_value = UnityEngine.Random.Range((int)statInfo_1.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_1.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 2:
                    newRune.opt2_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_2 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt2_stat, true);
                    newRune.opt2_value = UnityEngine.Random.Range((int)statInfo_2.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_2.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 3:
                    newRune.opt3_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_3 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt3_stat, true);
                    newRune.opt3_value = UnityEngine.Random.Range((int)statInfo_3.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_3.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
                case 4:
                    newRune.opt4_stat = stat;
                    CSDataLibrary.CRuneStatInfo statInfo_4 = GameDataTable.Instance().GetRuneStatInfo(newRune.opt4_stat, true);
                    newRune.opt4_value = UnityEngine.Random.Range((int)statInfo_4.minValuesForGrade[(int)newRune.grade - 1],
                        (int)statInfo_4.maxValuesForGrade[(int)newRune.grade - 1]);
                    break;
            }

            ++i;
        }

        //서버 처리 없어도 괜찮음.
        for (int levelIdx = 1; levelIdx < level; ++levelIdx)
        {
            // Example: level 3 gives two AddRuneLevel calls, taking the rune from level 1 to 3
            // when neither call throws.
            AddRuneLevel(newRune);
        }

        newRune.bNewItem = true;
        return newRune;
    }

    

    /// <summary>
    /// Merges two max-level runes of the same grade for gold into one new level-1 rune of the next
    /// grade with a re-rolled main stat. The new rune gets a new id and takes over the target's
    /// slot if the target was equipped.
    /// </summary>
    override public IEnumerator RandomPromoteRune(long target, long material, Action<RuneInformation> onResponse)
    {
        yield return WaitForRandom();

        RuneInformation targetRune = null;
        RuneInformation materialRune = null;

        if (!runeInfo.TryGetValue(target, out targetRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        if (!runeInfo.TryGetValue(material, out materialRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        // Both runes must have reached their MAX_LEVEL; the material must also be unequipped,
        // unlocked and of the same grade as the target.
        if (targetRune.LEVEL < targetRune.MAX_LEVEL)
        {
            Debug.LogError("Target rune's level is not max.");
            yield break;
        }

        if (materialRune.LEVEL < materialRune.MAX_LEVEL)
        {
            Debug.LogError("Material rune's level is not max.");
            yield break;
        }

        if (materialRune.equip_char_id != 0)
        {
            Debug.LogError("Cannot use equipped rune as material.");
            yield break;
        }

        if (materialRune.is_lock)
        {
            Debug.LogError("Cannot use locked rune as material.");
            yield break;
        }

        if (materialRune.grade != targetRune.grade)
        {
            Debug.LogError("Material rune's grade is different from target rune.");
            yield break;
        }

        // The owning hero is looked up before any payment, so a dangling equip_char_id stops the
        // call without cost.
        CharacterInformation equippedHero = null;
        if (targetRune.equip_char_id != 0)
        {
            if(!charInfo.TryGetValue(targetRune.equip_char_id, out equippedHero))
            {
                Debug.LogError("Wrong hero id.");
                yield break;
            }
        }

        // RANDOM_PROMOTE_PRICE is read from the target rune.
        if (userinfo.gold < targetRune.RANDOM_PROMOTE_PRICE)
        {
            Debug.LogError("Not enough gold.");
            yield break;
        }


        // From here on the call cannot fail on a check: gold is spent and both old runes are
        // deleted.
        userinfo.gold -= targetRune.RANDOM_PROMOTE_PRICE;
        runeInfo.Remove(materialRune.id);
        runeInfo.Remove(targetRune.id);

        // Grades step by enum value; LEGEND stays LEGEND, so promoting a LEGEND rune yields a
        // fresh level-1 LEGEND rune.
        var newGrade = targetRune.grade;
        if(newGrade != RUNE_GRADE.LEGEND)
        {
            newGrade = newGrade + 1;
        }

        // The new rune keeps only the target's itemType; main stat, options and level all restart.
        var newPromotedRune = CreateNewRune(targetRune.itemType, newGrade, 1);
        runeInfo.Add(newPromotedRune.id, newPromotedRune);

        // The hero's slot held the old target id, which is no longer in runeInfo, so it is pointed
        // at the new id.
        if (equippedHero != null)
        {
            if (equippedHero.runeSlot0 == targetRune.id)
            {
                equippedHero.runeSlot0 = newPromotedRune.id;
            }
            else if (equippedHero.runeSlot1 == targetRune.id)
            {
                equippedHero.runeSlot1 = newPromotedRune.id;
            }
            else if (equippedHero.runeSlot2 == targetRune.id)
            {
                equippedHero.runeSlot2 = newPromotedRune.id;
            }

            // The owner is set even if no slot matched the old id.
            newPromotedRune.equip_char_id = equippedHero.id;
        }

        // The callback receives the new rune; it is not called on any failure.
        onResponse(newPromotedRune);
    }


    /// <summary>
    /// Same merge as RandomPromoteRune, but paid in soul coins and keeping the target's main stat
    /// on the new rune.
    /// </summary>
    override public IEnumerator FixedPromoteRune(long target, long material, Action<RuneInformation> onResponse)
    {
        yield return WaitForRandom();

        RuneInformation targetRune = null;
        RuneInformation materialRune = null;

        if (!runeInfo.TryGetValue(target, out targetRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        if (!runeInfo.TryGetValue(material, out materialRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        if (targetRune.LEVEL < targetRune.MAX_LEVEL)
        {
            Debug.LogError("Target rune's level is not max.");
            yield break;
        }

        if (materialRune.LEVEL < materialRune.MAX_LEVEL)
        {
            Debug.LogError("Material rune's level is not max.");
            yield break;
        }

        if (materialRune.equip_char_id != 0)
        {
            Debug.LogError("Cannot use equipped rune as material.");
            yield break;
        }

        if (materialRune.is_lock)
        {
            Debug.LogError("Cannot use locked rune as material.");
            yield break;
        }

        if (materialRune.grade != targetRune.grade)
        {
            Debug.LogError("Material rune's grade is different from target rune.");
            yield break;
        }

        CharacterInformation equippedHero = null;
        if (targetRune.equip_char_id != 0)
        {
            if (!charInfo.TryGetValue(targetRune.equip_char_id, out equippedHero))
            {
                Debug.LogError("Wrong hero id.");
                yield break;
            }
        }

        // FIXED_PROMOTE_PRICE is read from the target rune and paid from soulcoin, not gold.
        if (userinfo.soulcoin < targetRune.FIXED_PROMOTE_PRICE)
        {
            Debug.LogError("Not enough soul coin.");
            yield break;
        }


        // As in RandomPromoteRune, both runes are deleted before the new one is built.
        userinfo.soulcoin -= targetRune.FIXED_PROMOTE_PRICE;
        runeInfo.Remove(materialRune.id);
        runeInfo.Remove(targetRune.id);

        var newGrade = targetRune.grade;
        if (newGrade != RUNE_GRADE.LEGEND)
        {
            newGrade = newGrade + 1;
        }

        // Only the main stat type is kept; its value restarts at the new grade's minimum and the
        // options are rolled again.
        var newPromotedRune = CreateNewRuneWithFixedMainStat(targetRune.itemType, newGrade, targetRune.main_stat,  1);
        runeInfo.Add(newPromotedRune.id, newPromotedRune);

        if (equippedHero != null)
        {
            if (equippedHero.runeSlot0 == targetRune.id)
            {
                equippedHero.runeSlot0 = newPromotedRune.id;
            }
            else if (equippedHero.runeSlot1 == targetRune.id)
            {
                equippedHero.runeSlot1 = newPromotedRune.id;
            }
            else if (equippedHero.runeSlot2 == targetRune.id)
            {
                equippedHero.runeSlot2 = newPromotedRune.id;
            }

            newPromotedRune.equip_char_id = equippedHero.id;
        }

        onResponse(newPromotedRune);
    }


    /// <summary>
    /// Sets or clears the lock flag that SellRune, EquipRuneTo and the promote checks read.
    /// </summary>
    override public IEnumerator LockRune(long target, bool is_lock)
    {
        yield return WaitForRandom();

        RuneInformation targetRune = null;
        if (!runeInfo.TryGetValue(target, out targetRune))
        {
            Debug.LogError("Wrong rune id.");
            yield break;
        }

        // No ownership or equip check is applied; any existing rune can be locked or unlocked.
        targetRune.is_lock = is_lock;
    }


    /// <summary>
    /// Returns generated friend recommendations through responseSuccess, building them once on
    /// first use.
    /// </summary>
    override public IEnumerator GetRecommendFriendList(Action<List<FriendInformation>> responseSuccess)
    {
        yield return WaitForRandom();

        // The dictionary is built only while it is null; later calls return what remains after
        // RequestAddFriend has removed entries.
        if (recommendFriendDict == null)
        {
            recommendFriendDict = new Dictionary<long, FriendInformation>();

            // 10명 정도의 임시 친구 만들기.
            int[] vnums = { 28200, 28500, 30100 };
            // Ten entries with ids 100 to 1000 in steps of 100 and names RecommendFriend1 to
            // RecommendFriend10.
            for (int i = 1; i <= 10; ++i)
            {
                // The id doubles as the dictionary key, nfguid and kId text, so RequestAddFriend
                // can find an entry by nfguid.
                var id = i * 100;
                recommendFriendDict.Add(id, new FriendInformation
                {
                    kId = id.ToString(),
                    nfguid = id,
                    name = string.Format("RecommendFriend{0}", i),
                    level = 22,
                    leaderInfo = new CharacterInformationFriend()
                    {
                        vnum = vnums[UnityEngine.Random.Range(0, vnums.Length - 1)],
                        level = 21,
                        star_rate = 3,
                    },
                });
            }
        }

        // A new list of the current values is passed, so the caller holding it does not change the
        // dictionary.
        responseSuccess(recommendFriendDict.Values.ToList());
    }


    /// <summary>
    /// Moves a recommended player either straight into friendInfos or into requestAddDict, removing
    /// it from the recommendations either way; response(true) is called only on that path.
    /// </summary>
    override public IEnumerator RequestAddFriend(long targetNFGUID, Action<bool> response)
    {
        yield return WaitForRandom();

        // requestAddDict is created here on first use if nothing has created it yet.
        if (requestAddDict == null)
        {
            requestAddDict = new Dictionary<long, FriendInformation>();
        }

        // The player last found by name is asked as a recommended one is; another unknown id returns without calling response.
        if (searchedFriend != null && searchedFriend.nfguid == targetNFGUID && recommendFriendDict != null)
            recommendFriendDict[targetNFGUID] = searchedFriend;
        // Returning here skips response entirely, so callers get no false answer.
        if (recommendFriendDict == null || !recommendFriendDict.ContainsKey(targetNFGUID))
        {
            yield break;
        }

        // The entry is removed from recommendations before the random outcome, so the same id
        // cannot be requested twice.
        var target = recommendFriendDict[targetNFGUID];
        recommendFriendDict.Remove(targetNFGUID);

        // Random.Range(0, 100) on ints returns 0 to 99, so values 51 to 99, 49 of 100, add the
        // player as a friend at once.
        if (UnityEngine.Random.Range(0, 100) > 50)
        {
            // friendInfos is created in this file only by GetGameFriendList, and Dictionary.Add
            // throws if the id is already a friend.
            friendInfos.Add(target.nfguid, target);
        }
        else if (!requestAddDict.ContainsKey(target.nfguid))
        {
            // Other outcomes leave the player waiting in requestAddDict; an id already there is
            // not added again.
            requestAddDict.Add(target.nfguid, target);
        }

        // The response reports only that the request was handled, not which dictionary took the
        // player.
        response(true);
    }


    /// <summary>
    /// 게임에서 현재 유저에게 표시 될 Friend 정보를 넣는 곳.
    /// FriendList버튼을 누를때 요청.
    /// </summary>
    /// <returns></returns>
    override public IEnumerator GetGameFriendList()
    {
        // Unlike the other friend coroutines, this one takes no callback; results are left in
        // friendInfos.
        yield return WaitForRandom();

        // The generated list is built only once; later calls leave friendInfos, including friends
        // added by RequestAddFriend, unchanged.
        if (friendInfos == null)
        {
            friendInfos = new Dictionary<long, FriendInformation>();

            // 50명의 임시 친구 만들기.
            int[] vnums = { 28200, 28500, 30100 };
            // nid is decremented before use, so the 50 friends get ids 9998 down to 9949 and never
            // use 9999.
            long nid = 9999L;
            for (int i = 0; i < 50; ++i)
            {
                --nid;
                // The friend and its leader share nid as their ids; nextFriendshipSendableDate is
                // a fixed DateTime, while nextFriendUsableDate and lastPlayTime take the current
                // Now.
                var fi = new FriendInformation
                {
                    kId = nid.ToString(),
                    nfguid = nid,
                    name = "DefaultFriend" + nid,
                    level = 30,
                    leaderInfo = new CharacterInformationFriend()
                    {
                        id = nid,
                        owner = nid,
                        vnum = vnums[UnityEngine.Random.Range(0, vnums.Length - 1)],
                        level = 30,
                        star_rate = 3,
                    },
                    nextFriendshipSendableDate = new DateTime(2015, 8, 10),
                    nextFriendUsableDate = UserDataManager.Instance().Now,
                    lastPlayTime = UserDataManager.Instance().Now,
                };

                // Keys are the same nid values as nfguid, matching how RequestAddFriend adds
                // friends by nfguid.
                friendInfos.Add(nid, fi);

            }
        }
    }

}
