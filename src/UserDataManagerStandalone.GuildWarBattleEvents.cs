/*
 * Answers guild war and event requests from state kept in this object and the game data tables,
 * mostly as coroutines that first yield WaitForRandom and then hand their result to a callback.
 * For guild war, EnterCheckGuildWarBattle records the offence party's heroes in two used lists.
 * EnterGuildWarBattle refuses a party holding a hero whose vnum divided by ten is already listed,
 * and LeaveGuildWarBattle scores the battle and may clear both lists. The battle-info and
 * defence-deck calls build random members and per-target opponent parties. For events,
 * MakeEventProgress rebuilds progress on every call from the trigger table, cleared stages,
 * claimed triggers and board cards, and GetEventReward changes that state and mails the rewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Assets.script.Guild.GuildWar;

using CSDataLibrary;

using UnityEngine;


public partial class UserDataManagerStandalone : UserDataManager
{
    /// <summary>
    /// Tests slots 0 to 4 in order and stops at the first hero already used in this guild war; a
    /// slot holding 0 is empty and skipped. Heroes are matched by vnum / 10 with integer division,
    /// so vnums 12345 and 12347 both become 1234 and count as the same hero. On a match only the
    /// message box is shown; onResponse is called, with true, only when no hero matches.
    /// </summary>
    public override IEnumerator EnterGuildWarBattle(long target_nfguid, int defencePartyIndex, Party offenceParty, Action<bool> onResponse)
    {
        yield return WaitForRandom();
        bool isTargetBusy = false;
        if (isTargetBusy)
        {
            MessageBox.ShowOk("Text_GuildWar_BusyTarget", delegate
            {
            }, null, 10000, false, string.Empty, string.Empty, false);
            yield break;
        }

        bool isThereSomeNotAvailableHeroInParty = false;
        if (offenceParty.slot0 != 0L)
        {
            CharacterInformation hero = charInfo[offenceParty.slot0];
            isThereSomeNotAvailableHeroInParty = guildWarBattleUsedCharShortVnumsForCheck.Contains(hero.vnum / 10);
        }

        if (!isThereSomeNotAvailableHeroInParty && offenceParty.slot1 != 0L)
        {
            CharacterInformation hero2 = charInfo[offenceParty.slot1];
            isThereSomeNotAvailableHeroInParty = guildWarBattleUsedCharShortVnumsForCheck.Contains(hero2.vnum / 10);
        }

        if (!isThereSomeNotAvailableHeroInParty && offenceParty.slot2 != 0L)
        {
            CharacterInformation hero3 = charInfo[offenceParty.slot2];
            isThereSomeNotAvailableHeroInParty = guildWarBattleUsedCharShortVnumsForCheck.Contains(hero3.vnum / 10);
        }

        if (!isThereSomeNotAvailableHeroInParty && offenceParty.slot3 != 0L)
        {
            CharacterInformation hero4 = charInfo[offenceParty.slot3];
            isThereSomeNotAvailableHeroInParty = guildWarBattleUsedCharShortVnumsForCheck.Contains(hero4.vnum / 10);
        }

        if (!isThereSomeNotAvailableHeroInParty && offenceParty.slot4 != 0L)
        {
            CharacterInformation hero5 = charInfo[offenceParty.slot4];
            isThereSomeNotAvailableHeroInParty = guildWarBattleUsedCharShortVnumsForCheck.Contains(hero5.vnum / 10);
        }

        if (isThereSomeNotAvailableHeroInParty)
        {
            MessageBox.ShowOk("Text_GuildWar_NotAvailableHeroInOffenceParty", delegate
            {
            }, null, 10000, false, string.Empty, string.Empty, false);
        }
        else
        {
            onResponse(obj: true);
        }
    }

    /// <summary>
    /// For each non-empty slot, adds the full vnum to guildWarBattleUsedCharVnums, which
    /// GetGuildWarBattleInfo hands out as my_hero_use_ids. It also adds vnum / 10 to the short list
    /// that EnterGuildWarBattle checks, so a hero entered here is refused on the next entry until
    /// the lists are cleared.
    /// </summary>
    public override IEnumerator EnterCheckGuildWarBattle(long target_nfguid, int defencePartyIndex, Party offenceParty, Action<bool> onResponse)
    {
        yield return WaitForRandom();
        if (offenceParty.slot0 != 0L)
        {
            CharacterInformation hero = charInfo[offenceParty.slot0];
            guildWarBattleUsedCharVnums.Add(hero.vnum);
            guildWarBattleUsedCharShortVnumsForCheck.Add(hero.vnum / 10);
        }

        if (offenceParty.slot1 != 0L)
        {
            CharacterInformation hero2 = charInfo[offenceParty.slot1];
            guildWarBattleUsedCharVnums.Add(hero2.vnum);
            guildWarBattleUsedCharShortVnumsForCheck.Add(hero2.vnum / 10);
        }

        if (offenceParty.slot2 != 0L)
        {
            CharacterInformation hero3 = charInfo[offenceParty.slot2];
            guildWarBattleUsedCharVnums.Add(hero3.vnum);
            guildWarBattleUsedCharShortVnumsForCheck.Add(hero3.vnum / 10);
        }

        if (offenceParty.slot3 != 0L)
        {
            CharacterInformation hero4 = charInfo[offenceParty.slot3];
            guildWarBattleUsedCharVnums.Add(hero4.vnum);
            guildWarBattleUsedCharShortVnumsForCheck.Add(hero4.vnum / 10);
        }

        if (offenceParty.slot4 != 0L)
        {
            CharacterInformation hero5 = charInfo[offenceParty.slot4];
            guildWarBattleUsedCharVnums.Add(hero5.vnum);
            guildWarBattleUsedCharShortVnumsForCheck.Add(hero5.vnum / 10);
        }

        onResponse(obj: true);
    }

    public override IEnumerator LeaveGuildWarBattle(int result, Action<RewardInformation, Assets.script.Guild.GuildWar.BattleResultInformation> response, UserPlayData playData, string battleStatistics)
    {
        yield return WaitForRandom();
        RewardInformation battleReward = null;
        int earnedPoint = 0;
        // The int result is cast to ResultScript.eRESULT. A loss or a draw gives an empty reward
        // and 0 flags, and any other value is scored as a win.
        ResultScript.eRESULT eResult = (ResultScript.eRESULT)result;
        if (eResult == ResultScript.eRESULT.LOSE || eResult == ResultScript.eRESULT.DRAW)
        {
            battleReward = new RewardInformation();
        }
        else
        {
            // A win earns one flag. It earns one more when play_time is at most 60, and one more
            // when remainMyHeroCount equals the number of characters.
            earnedPoint++;
            if (playData.play_time <= 60)
            {
                earnedPoint++;
            }

            if (playData.characters.Count == playData.remainMyHeroCount)
            {
                earnedPoint++;
            }

            // Random.Range with int arguments excludes its upper bound, so remain is 1 or 2 and
            // caps the flags. A 50-second win with every character remaining scores 3 and becomes
            // 1 or 2; a slower win with fewer remaining scores 1 and stays 1.
            int remain = UnityEngine.Random.Range(1, 3);
            earnedPoint = Math.Min(earnedPoint, remain);
            battleReward = new RewardInformation
            {
                GuildContribution = 10
            };
        }

        // The result is sent before the dialog, so the caller gets it without waiting for the
        // answer.
        response(battleReward, new Assets.script.Guild.GuildWar.BattleResultInformation
        {
            take_flags = earnedPoint,
            opponent_info = new BattleOpponentInformation
            {
                level = 1,
                name = "임시"
            }
        });
        bool answer = true;
        // The coroutine waits here for the dialog. Both used lists are cleared only when the
        // callback passes false; otherwise the heroes stay barred for later EnterGuildWarBattle
        // checks.
        yield return MessageBox.ShowYesNo("reset used char?", delegate (bool b)
        {
            answer = b;
        }, null, null, false, string.Empty, string.Empty, false, 10000);
        if (!answer)
        {
            guildWarBattleUsedCharShortVnumsForCheck.Clear();
            guildWarBattleUsedCharVnums.Clear();
        }

        yield return null;
    }

    /// <summary>
    /// Clears the shared warMemberInfos and warPlayerInfos, refills them with random members for
    /// the requested camp and puts the lists themselves, not copies, into the GuildWarSituation, so
    /// the next call empties lists a caller still holds. Camp 0 gives the user's guild members 0–29
    /// and camp 1 gives guild 1826 members 30–59. The GUILD_WAR_TYPES_CURRENT branch gives all 60
    /// and fills both join_members lists, and any other camp leaves the lists empty.
    /// </summary>
    public override IEnumerator GetGuildWarBattleInfo(int camp, Action<GuildWarSituation> onResponse)
    {
        yield return WaitForRandom();
        warMemberInfos.Clear();
        warPlayerInfos.Clear();
        GuildWarInfo myGuildWarInfo = new GuildWarInfo();
        myGuildWarInfo.guild_id = myGuildInfo.id;
        myGuildWarInfo.take_flags = 45;
        myGuildWarInfo.attack_cnt = 20;
        myGuildWarInfo.members = 30;
        myGuildWarInfo.join_members = new List<string>();
        GuildWarInfo opponentGuildWarInfo = new GuildWarInfo();
        opponentGuildWarInfo.guild_id = myGuildInfo.id;
        opponentGuildWarInfo.take_flags = 45;
        opponentGuildWarInfo.attack_cnt = 20;
        opponentGuildWarInfo.members = 30;
        opponentGuildWarInfo.join_members = new List<string>();
        int[] leaderVnum = new int[6] { 139302, 141400, 140100, 54200, 73202, 39502 };
        if (camp == 0)
        {
            for (int i = 0; i < 30; i++)
            {
                // Int Random.Range excludes its max, so deck flags are 0–2, today's attacks 0–1
                // and season counts 0–99. is_defence is true for about one member in five. Every
                // member shares the one guildWarBattleUsedCharVnums list object, so later
                // additions or a clear show in all of them.
                Assets.script.Guild.GuildWar.GuildWarMemberInfo memberinfo = new Assets.script.Guild.GuildWar.GuildWarMemberInfo
                {
                    guild_id = userinfo.guildId,
                    member = i,
                    defence_deck_flags0 = UnityEngine.Random.Range(0, 3),
                    defence_deck_flags1 = UnityEngine.Random.Range(0, 3),
                    is_defence = (UnityEngine.Random.Range(0f, 1f) <= 0.2f),
                    attack_cnt_season = UnityEngine.Random.Range(0, 100),
                    take_flags_season = UnityEngine.Random.Range(0, 100),
                    attack_cnt_today = UnityEngine.Random.Range(0, 2),
                    my_hero_use_ids = guildWarBattleUsedCharVnums
                };
                GuildWarPlayerInfo playerInfo = new GuildWarPlayerInfo
                {
                    guildId = userinfo.guildId,
                    nfguid = i,
                    leaderInfo = new CharacterInformation
                    {
                        vnum = leaderVnum[UnityEngine.Random.Range(0, leaderVnum.Length - 1)],
                        level = 1,
                        star_rate = 4
                    },
                    name = "Member" + i
                };
                warMemberInfos.Add(memberinfo);
                warPlayerInfos.Add(playerInfo);
            }
        }
        else if (camp == 1)
        {
            for (int i = 30; i < 60; i++)
            {
                Assets.script.Guild.GuildWar.GuildWarMemberInfo memberinfo = new Assets.script.Guild.GuildWar.GuildWarMemberInfo
                {
                    guild_id = 1826,
                    member = i,
                    defence_deck_flags0 = UnityEngine.Random.Range(0, 3),
                    defence_deck_flags1 = UnityEngine.Random.Range(0, 3),
                    is_defence = (UnityEngine.Random.Range(0f, 1f) <= 0.2f),
                    attack_cnt_season = UnityEngine.Random.Range(0, 100),
                    take_flags_season = UnityEngine.Random.Range(0, 100),
                    attack_cnt_today = UnityEngine.Random.Range(0, 2),
                    my_hero_use_ids = guildWarBattleUsedCharVnums
                };
                GuildWarPlayerInfo playerInfo2 = new GuildWarPlayerInfo
                {
                    guildId = 1826L,
                    nfguid = i,
                    leaderInfo = new CharacterInformation
                    {
                        vnum = leaderVnum[UnityEngine.Random.Range(0, leaderVnum.Length - 1)],
                        level = 1,
                        star_rate = 4
                    },
                    name = "Member" + i
                };
                warMemberInfos.Add(memberinfo);
                warPlayerInfos.Add(playerInfo2);
            }
        }
        else if (camp == GUILD_WAR_TYPES.GUILD_WAR_TYPES_CURRENT)
        {
            for (int i = 0; i < 60; i++)
            {
                Assets.script.Guild.GuildWar.GuildWarMemberInfo memberinfo = new Assets.script.Guild.GuildWar.GuildWarMemberInfo
                {
                    member = i,
                    defence_deck_flags0 = UnityEngine.Random.Range(0, 3),
                    defence_deck_flags1 = UnityEngine.Random.Range(0, 3),
                    is_defence = (UnityEngine.Random.Range(0f, 1f) <= 0.2f),
                    attack_cnt_season = UnityEngine.Random.Range(0, 100),
                    take_flags_season = UnityEngine.Random.Range(0, 100),
                    attack_cnt_today = UnityEngine.Random.Range(0, 2),
                    my_hero_use_ids = guildWarBattleUsedCharVnums
                };
                GuildWarPlayerInfo playerInfo3 = new GuildWarPlayerInfo
                {
                    nfguid = i,
                    leaderInfo = new CharacterInformation
                    {
                        vnum = leaderVnum[UnityEngine.Random.Range(0, leaderVnum.Length - 1)],
                        level = 1,
                        star_rate = 4
                    },
                    name = "Member" + i
                };
                // Members 0–29 go to the user's guild and 30–59 to guild 1826, the same split as
                // camps 0 and 1. Each member number, as a string, goes into its side's
                // join_members.
                if (i < 30)
                {
                    memberinfo.guild_id = userinfo.guildId;
                    playerInfo3.guildId = userinfo.guildId;
                    myGuildWarInfo.join_members.Add(memberinfo.member.ToString());
                }
                else
                {
                    memberinfo.guild_id = 1826L;
                    playerInfo3.guildId = 1826L;
                    opponentGuildWarInfo.join_members.Add(memberinfo.member.ToString());
                }
                warMemberInfos.Add(memberinfo);
                warPlayerInfos.Add(playerInfo3);
            }
        }

        // Only the user's guild is read from myGuildInfo. The opponent guild's id, name and emblem
        // are fixed, and id 1826 matches the members built for camp 1.
        GuildWarGuildInfo myGuild = new GuildWarGuildInfo();
        myGuild.id = myGuildInfo.id;
        myGuild.name = myGuildInfo.name;
        myGuild.emblem = myGuildInfo.emblem;
        GuildWarGuildInfo opponentGuild = new GuildWarGuildInfo();
        opponentGuild.id = 1826L;
        opponentGuild.name = "opponent";
        opponentGuild.emblem = 3;
        GuildWarSituation warSituation = new GuildWarSituation();
        warSituation.camp = camp;
        warSituation.myGuildWarGuildInfo = myGuild;
        warSituation.opponentGuildWarGuildInfo = opponentGuild;
        warSituation.myGuildWarInfo = myGuildWarInfo;
        warSituation.opponentGuildWarInfo = opponentGuildWarInfo;
        warSituation.playerInfos = warPlayerInfos;
        warSituation.memberInfos = warMemberInfos;
        onResponse(warSituation);
    }

    /// <summary>
    /// Builds a target's defence once and serves it from guildWarOpponentParty afterwards, so the
    /// same target keeps the same five heroes and leader. Both callbacks get
    /// guildWarOpponentHeroes, which holds the heroes of every target built so far, not only this
    /// one. The second callback gets an empty Party.
    /// </summary>
    public override IEnumerator GetGuildWarDefenceDeck(long target, long target_guild_id, Action<Party, Dictionary<long, CharacterInformation>> onResponse1, Action<Party, Dictionary<long, CharacterInformation>> onResponse2)
    {
        yield return WaitForRandom();
        Party party = null;
        if (!guildWarOpponentParty.ContainsKey(target))
        {
            Dictionary<long, CharacterInformation> opponentHeroes = new Dictionary<long, CharacterInformation>();
            CSDataLibrary.CHeroData[] allHero = GameDataTable.Instance().GetHeroInfos();
            // Heroes are drawn in shuffled order from the table entries with Appearance set. The
            // loop reads the first five, so fewer than five such entries makes the array index
            // throw.
            CSDataLibrary.CHeroData[] availableHeroes = EnumerableExtensions.Shuffle(allHero.Where((CSDataLibrary.CHeroData v) => v.Appearance == true)).ToArray();
            for (int i = 0; i < 5; i++)
            {
                CSDataLibrary.CHeroData data = availableHeroes[i];
                CharacterInformation ci = CreateCharacter(data.vnum, data.StartStarRate, 20);
                opponentHeroes.Add(ci.id, ci);
                // Each hero gets six HEROIC SetATK items, one per equipment type, linked both
                // ways: the hero's slot holds the item id and the item's equip_char_id holds the
                // hero id.
                NewItemInformation nii1 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.SWORD, ITEM_GRADE.HEROIC, 4, 10);
                NewItemInformation nii2 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.PLATE, ITEM_GRADE.HEROIC, 4, 10);
                NewItemInformation nii3 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.ROBE, ITEM_GRADE.HEROIC, 4, 10);
                NewItemInformation nii4 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.EARRING, ITEM_GRADE.HEROIC, 4, 10);
                NewItemInformation nii5 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.NECKLACE, ITEM_GRADE.HEROIC, 4, 10);
                NewItemInformation nii6 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.RING, ITEM_GRADE.HEROIC, 4, 10);
                guildWarOpponentItems.Add(nii1.id, nii1);
                guildWarOpponentItems.Add(nii2.id, nii2);
                guildWarOpponentItems.Add(nii3.id, nii3);
                guildWarOpponentItems.Add(nii4.id, nii4);
                guildWarOpponentItems.Add(nii5.id, nii5);
                guildWarOpponentItems.Add(nii6.id, nii6);
                ci.itemSlot0 = nii1.id;
                ci.itemSlot1 = nii2.id;
                ci.itemSlot2 = nii3.id;
                ci.itemSlot3 = nii4.id;
                ci.itemSlot4 = nii5.id;
                ci.itemSlot5 = nii6.id;
                nii1.equip_char_id = ci.id;
                nii2.equip_char_id = ci.id;
                nii3.equip_char_id = ci.id;
                nii4.equip_char_id = ci.id;
                nii5.equip_char_id = ci.id;
                nii6.equip_char_id = ci.id;
                // ITEMS and RUNES point at the shared opponent dictionaries, not at per-hero ones,
                // so every opponent hero sees all opponent items.
                ci.ITEMS = guildWarOpponentItems;
                ci.RUNES = guildWarOpponentRunes;
            }

            CharacterInformation[] ciInfos = opponentHeroes.Values.ToArray();
            // The leader is a random slot index from 0 to 4, since the int max is excluded.
            party = new Party
            {
                leader = UnityEngine.Random.Range(0, 5),
                slot0 = ciInfos[0].id,
                slot1 = ciInfos[1].id,
                slot2 = ciInfos[2].id,
                slot3 = ciInfos[3].id,
                slot4 = ciInfos[4].id
            };
            // Caching the party under target makes the build above run once per target. The heroes
            // are added with Add, which throws on a repeated id.
            guildWarOpponentParty.Add(target, party);
            foreach (KeyValuePair<long, CharacterInformation> info in opponentHeroes)
            {
                guildWarOpponentHeroes.Add(info.Key, info.Value);
            }
        }
        else
        {
            party = guildWarOpponentParty[target];
        }

        onResponse1(party, guildWarOpponentHeroes);
        onResponse2(new Party(), guildWarOpponentHeroes);
        yield return null;
    }

    // Triggers whose rewards the user has taken, by event id.
    Dictionary<string, List<string>> eventRewardedTriggers = new Dictionary<string, List<string>>();

    /// <summary>
    /// The events open at the user's time are the active ones (the lobby's event button opens the first).
    /// </summary>
    public override IEnumerator GetEventInfo(Action<bool, string[]> callback)
    {
        yield return null;

        // The list is filled by ref and also replaces activateEventInfos. Every returned event is
        // marked new through CachedEventNew, and then the callback gets their ids in the same
        // order.
        List<EventInfoData> validEvents = new List<EventInfoData>();
        GameDataTable.Instance().GetEventInfoDataOfValidDate(ref validEvents);
        activateEventInfos = validEvents;
        foreach (EventInfoData info in validEvents)
        {
            CachedEventNew.Ins.SetEventNewFromAddEvent(info.EventID);
        }

        if (callback != null)
            callback(true, validEvents.Select(info => info.EventID).ToArray());
    }

    public override IEnumerator GetEventProgress(string eventID, Action<bool, EventProgressData> callback)
    {
        yield return WaitForRandom();
        // Progress is not cached: it is rebuilt from current state on every request and reported
        // as success.
        callback(true, MakeEventProgress(eventID));
    }

    /// <summary>
    /// A finished trigger's rewards go to the mailbox once; an unfinished or taken one is refused. On a board, a
    /// closed card is opened with one of the user's chances and its prize (one not yet drawn) goes to the mailbox.
    /// </summary>
    public override IEnumerator GetEventReward(string eventID, string triggerID, Action<bool, EventProgressData> callback)
    {
        yield return WaitForRandom();

        // Progress is computed before any change, so the checks below see the current chances and
        // reward flags.
        EventProgressData progress = MakeEventProgress(eventID);
        string rewardID = triggerID;
        Dictionary<string, string> cards = BoardCards(eventID);
        EventTriggerProgressData triggerProgress = null;
        // On a board the trigger id is a card id. The card must exist and still be closed (empty
        // prize), and at least one chance must remain. CHANCE is always present here because
        // MakeEventProgress adds it for every board.
        if (cards != null)
        {
            string prize;
            if (!cards.TryGetValue(triggerID, out prize) || !string.IsNullOrEmpty(prize) || progress.key["CHANCE"].count <= 0)
            {
                callback(false, progress);
                yield break;
            }
            // Only prizes held by no card are drawn. There are as many cards as prizes and each
            // opened card holds a different prize, so a closed card means a prize is left: four
            // prizes with three cards open leaves exactly one. The write goes into the dictionary
            // cached by BoardCards, so the opening persists.
            List<string> prizes = BoardPrizes(eventID).Where(id => !cards.ContainsValue(id)).ToList();
            rewardID = prizes[UnityEngine.Random.Range(0, prizes.Count)];
            cards[triggerID] = rewardID;
        }
        else if (!progress.trigger.TryGetValue(triggerID, out triggerProgress) || !triggerProgress.finish || triggerProgress.reward)
        {
            callback(false, progress);
            yield break;
        }
        else
        {
            // Recording the trigger makes the next MakeEventProgress set its reward flag, and that
            // flag refuses a second claim.
            if (!eventRewardedTriggers.ContainsKey(eventID))
                eventRewardedTriggers.Add(eventID, new List<string>());
            eventRewardedTriggers[eventID].Add(triggerID);
        }

        List<EventRewardData> rewardDatas = new List<EventRewardData>();
        // Rows are looked up by rewardID, which is the trigger id on an ordinary event and the
        // drawn prize on a board. Each row becomes its own mail holding one reward.
        GameDataTable.Instance().GetEventRewardData(eventID, rewardID, ref rewardDatas);
        foreach (EventRewardData rewardData in rewardDatas)
        {
            // The table keeps a count-only reward's amount in its value column; a mail keeps it in value0.
            RewardInfo reward = new RewardInfo() { reward = rewardData.RewardType, value0 = string.IsNullOrEmpty(rewardData.RewardValue0) ? rewardData.RewardValue2 : rewardData.RewardValue0, value1 = rewardData.RewardValue1, value2 = rewardData.RewardValue2 };
            MailInformation mail = CreateMail(rewardData.MailText, string.Empty, new List<RewardInfo>() { reward });
            mailInfos.Add(mail.id, mail);
        }

        // Progress is rebuilt after the change, so the new-icon check and the callback see the
        // spent chance or the reward flag.
        progress = MakeEventProgress(eventID);
        EventUtility.CheckProgressNewIcon(eventID, progress);
        callback(true, progress);
    }

    /// <summary>
    /// Progress from the user's data: a stage-clear trigger counts the cleared stages its condition names, an
    /// event-clear trigger counts the finished triggers listed in its opt1 (earlier rows of the table).
    /// </summary>
    EventProgressData MakeEventProgress(string eventID)
    {
        EventProgressData progress = new EventProgressData();
        progress.today_date = Now.Date;
        progress.trigger = new Dictionary<string, EventTriggerProgressData>();
        progress.key = new Dictionary<string, EventKeyData>();

        List<string> rewarded = null;
        // rewarded stays null until a trigger of this event has been claimed, and the checks below
        // treat null as none claimed.
        eventRewardedTriggers.TryGetValue(eventID, out rewarded);

        List<EventTriggerData> triggers = new List<EventTriggerData>();
        GameDataTable.Instance().GetEventTriggerData(eventID, ref triggers);
        foreach (EventTriggerData trigger in triggers)
        {
            int count = 0;
            if (trigger.EventType == EVENT_TYPE.STAGE_CLEAR)
            {
                List<StageParseData> stages = new List<StageParseData>();
                EventUtility.ParseStageClear(trigger.Opt1, ref stages);
                foreach (StageParseData stage in stages)
                {
                    // An empty difficulty means EASY. Enum.Parse and int.Parse throw on text they
                    // cannot read, so a bad condition string stops the whole progress build. A
                    // stage with no StageInfo counts as not cleared.
                    DUNGEON_DIFFICULTY difficulty = string.IsNullOrEmpty(stage.Difficulty) ? DUNGEON_DIFFICULTY.EASY : (DUNGEON_DIFFICULTY)Enum.Parse(typeof(DUNGEON_DIFFICULTY), stage.Difficulty);
                    StageInfo info = GetStageInfo((WORLD_TYPE)Enum.Parse(typeof(WORLD_TYPE), stage.WorldType), int.Parse(stage.Act), int.Parse(stage.Stage), difficulty);
                    if (info != null && info.clear)
                        count++;
                }
            }
            else if (trigger.EventType == EVENT_TYPE.EVENT_CLEAR)
            {
                // A listed id that is not yet in progress.trigger, because its row comes later or
                // does not exist, adds nothing.
                foreach (string part in trigger.Opt1.Split(EventUtility.SLASH_TOKEN))
                {
                    EventTriggerProgressData partProgress = null;
                    if (progress.trigger.TryGetValue(part, out partProgress) && partProgress.finish)
                        count++;
                }
            }

            // count is capped at Goal: with goal 3 and five cleared stages it shows 3, clear 1 and
            // finish true. Other trigger types keep count 0, so they finish only when Goal is 0 or
            // less. Add throws if the table repeats a trigger id.
            progress.trigger.Add(trigger.TriggerID, new EventTriggerProgressData()
            {
                count = Math.Min(count, trigger.Goal),
                goal = trigger.Goal,
                clear = count >= trigger.Goal ? 1 : 0,
                finish = count >= trigger.Goal,
                reward = rewarded != null && rewarded.Contains(trigger.TriggerID)
            });
        }

        // Only trigger ids claimed on the ordinary path appear here; the board branch of
        // GetEventReward does not record opened cards in eventRewardedTriggers.
        progress.reward = rewarded != null ? rewarded.ToArray() : new string[0];

        // A board: its cards and the user's chances, a finished trigger giving its key value of chances and an opened
        // card using one.
        Dictionary<string, string> cards = BoardCards(eventID);
        if (cards != null)
        {
            // Chances are the Val2 of every finished trigger whose Val1 is CHANCE, summed, minus
            // the opened cards. With finished CHANCE triggers worth 1 and 2 and one card opened,
            // count is 2 and used is 1. The indexer finds every row because each was added above,
            // and int.Parse throws on a non-numeric Val2.
            int earned = triggers.Where(t => t.Val1 == "CHANCE" && progress.trigger[t.TriggerID].finish).Sum(t => int.Parse(t.Val2));
            int used = cards.Values.Count(id => !string.IsNullOrEmpty(id));
            progress.key.Add("CHANCE", new EventKeyData() { count = earned - used, used = used });
            // reward_remap gets a copy, so changes by the receiver do not reach the stored cards.
            progress.reward_remap = new Dictionary<string, string>(cards);
        }
        return progress;
    }

    // The cards of the user's boards (card id to the prize drawn, empty while closed), by event id.
    Dictionary<string, Dictionary<string, string>> eventBoardCards = new Dictionary<string, Dictionary<string, string>>();

    // A board event's prizes: the reward ids of its reward rows.
    static List<string> BoardPrizes(string eventID)
    {
        return GameDataTable.Instance().EventRewardDatas.Where(r => r.EventID == eventID).Select(r => r.RewardID).Distinct().ToList();
    }

    /// <summary>
    /// A board event's cards, one for each of its prizes ("BOARD_01", ...), closed at first; null for another kind.
    /// </summary>
    Dictionary<string, string> BoardCards(string eventID)
    {
        EventInfoData info = GameDataTable.Instance().GetEventInfoData(eventID);
        // An unknown event id, or a kind other than BOARD and BOARD_REPEAT, gives null, which
        // callers use to take the ordinary trigger path.
        if (info == null || (info.EventKind != EVENT_KIND.BOARD && info.EventKind != EVENT_KIND.BOARD_REPEAT))
            return null;
        // Cards are made on first use and kept, so the card count is fixed by the prize rows at
        // that moment. The prize ids only set the count. D2 pads the number: the first card is
        // BOARD_01, the tenth BOARD_10, and a hundredth would be BOARD_100.
        if (!eventBoardCards.ContainsKey(eventID))
            eventBoardCards.Add(eventID, BoardPrizes(eventID).Select((id, i) => string.Format("BOARD_{0:D2}", i + 1)).ToDictionary(card => card, card => string.Empty));
        return eventBoardCards[eventID];
    }

    /// <summary>
    /// No event resource server: the tables ship with the data and are loaded by the file check, so there is
    /// nothing newer to send.
    /// </summary>
    public override IEnumerator GetEventText(string fileKey, Action<bool, string> onResponse)
    {
        yield return WaitForRandom();
        // Always reports false with an empty text.
        onResponse(false, string.Empty);
    }

    /// <summary>
    /// The event tables and texts ship in the table bundle: they are loaded here, and the answer lists no file to
    /// download.
    /// </summary>
    public override IEnumerator GetEventLocalizationURL(Action<bool, string> callback)
    {
        // The bundle stays loaded while the three event tables and the Localization_EVENT text are
        // read, and is unloaded only afterwards. The text is passed to Localization.LoadCSV as
        // UTF-8 bytes.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadGameDataTableBundle());
        GameDataTable.Instance().Initialize_EventInfoDataTable();
        GameDataTable.Instance().Initialize_EventTriggerDataTable();
        GameDataTable.Instance().Initialize_EventRewardDataTable();
        Localization.LoadCSV(System.Text.Encoding.UTF8.GetBytes(AssetBundleManager.Instance().LoadGameData("Localization_EVENT")), true);
        yield return StartCoroutine(AssetBundleManager.Instance().UnloadGameDataTableBundle());

        // With the tables in place, the new-marks of all events are refreshed and
        // bRequestEventInfo is set. The callback then gets false and an empty string.
        CachedEventNew.Ins.UpdateEventNewAll();
        GameDataTable.Instance().bRequestEventInfo = true;
        callback(false, string.Empty);
    }
}
