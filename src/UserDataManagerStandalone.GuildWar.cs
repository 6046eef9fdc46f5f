/*
 * Answers the UserDataManager coroutines for friend profiles, lobby info, client logs, hot-time
 * events and the guild war locally instead of over the network. Each one first waits through
 * WaitForRandom or WaitForRandomImpl, then builds its result from fixed values, UnityEngine.Random
 * choices or the user's own data, and passes it to the caller's callback. GetUserInfo saves the
 * user's character, item, rune, party and grinder collections into the own* fields, and
 * GiveBackOwnCollections later restores them. The guild war methods share GetGuildInfo and the
 * guildWarJoinInForTest flag. SetGuildWarJoinIn writes that flag, and GetGuildWarInfo and
 * GetGuildWarJoinIn read it. SetGuildWarDefenceParty chains the banned-hero and war-info
 * coroutines before it saves through SetParty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CSInformation;
using CSDataLibrary;
using Assets.script.Guild.GuildWar;
using UnityEngine;

/// <summary>
/// PC 버전의 UserDataManager 입니다.
/// </summary>
public partial class UserDataManagerStandalone : UserDataManager
{
    #region GuildWar PC Simulation Overriding

    // The user's own collections, kept aside while a visit (WorldMapScript.GoOtherUser) puts another player's in their
    // place, and given back on the download that follows the visit's clearing (WorldMapScript.CloseOtherUserProcess).
    Dictionary<long, CharacterInformation> ownCharInfo;
    /// <summary>
    /// Holds the same dictionary reference that newItemInfo had when it was saved, not a copy of
    /// it.
    /// </summary>
    Dictionary<long, NewItemInformation> ownItemInfo;
    /// <summary>
    /// Holds the same dictionary reference that runeInfo had when it was saved, not a copy of it.
    /// </summary>
    Dictionary<long, RuneInformation> ownRuneInfo;
    /// <summary>
    /// A new dictionary filled from partyInfo's entries. Top-level changes to partyInfo after the
    /// save do not reach it, but the inner per-type dictionaries are the same objects.
    /// </summary>
    Dictionary<PARTY_TYPE, Dictionary<int, Party>> ownPartyInfo;
    /// <summary>
    /// A new dictionary built from GrinderInfos' key/value pairs at save time. It is written back
    /// into GrinderInfos key by key.
    /// </summary>
    Dictionary<long, GrinderInformation> ownGrinderInfos;

    /// <summary>
    /// Restores only when a save exists, charInfo is a different dictionary from the saved one, and
    /// charInfo is empty; in every other state it returns without changing anything. Characters,
    /// items and runes are swapped back by reference. Party and grinder entries are written into
    /// the live partyInfo and GrinderInfos, which overwrites matching keys and leaves any other
    /// keys in place.
    /// </summary>
    void GiveBackOwnCollections()
    {
        // The Count check stops the restore from replacing a charInfo that already holds
        // characters. The reference check makes a call with nothing to restore return at once.
        if (ownCharInfo == null || charInfo == ownCharInfo || charInfo.Count > 0) return;
        charInfo = ownCharInfo;
        newItemInfo = ownItemInfo;
        runeInfo = ownRuneInfo;
        foreach (KeyValuePair<PARTY_TYPE, Dictionary<int, Party>> p in ownPartyInfo) partyInfo[p.Key] = p.Value;
        foreach (KeyValuePair<long, GrinderInformation> g in ownGrinderInfos) GrinderInfos[g.Key] = g.Value;
        // Nulling ownCharInfo marks the save as spent, so the next GetUserInfo takes a fresh save
        // rather than keeping this one.
        ownCharInfo = null;
    }

    /// <summary>
    /// Ignores everything about nfguid except copying it into the profile and the leader's owner.
    /// It builds seven characters, six items, one rune and a four-slot party, then saves the user's
    /// collections if no save is pending.
    /// </summary>
    public override IEnumerator GetUserInfo(long nfguid, Action<FriendInformation, Dictionary<long, CharacterInformation>, Party> response)
    {
        yield return WaitForRandom();

        FriendInformation fi = new FriendInformation();
        fi.nfguid = nfguid;
        fi.kId = "Unknown";
        fi.name = "Friend";
        fi.level = 30;
        fi.exp = 30;
        fi.lastPlayTime = Now;

        // The leader is a separate character whose fields are copied one by one into a
        // CharacterInformationFriend. Only that copy, not fake_hero itself, goes into the result.
        CharacterInformation fake_hero = CreateCharacter(39500, 3, 1);
        fi.leaderInfo = new CharacterInformationFriend();
        fi.leaderInfo.owner = nfguid;
        fi.leaderInfo.id = fake_hero.id;
        fi.leaderInfo.star_rate = fake_hero.star_rate;
        fi.leaderInfo.level = fake_hero.level;
        fi.leaderInfo.vnum = fake_hero.vnum;
        fi.leaderInfo.itemSlot0 = fake_hero.itemSlot0;
        fi.leaderInfo.itemSlot1 = fake_hero.itemSlot1;
        fi.leaderInfo.itemSlot2 = fake_hero.itemSlot2;
        fi.leaderInfo.itemSlot3 = fake_hero.itemSlot3;
        fi.leaderInfo.itemSlot4 = fake_hero.itemSlot4;
        fi.leaderInfo.itemSlot5 = fake_hero.itemSlot5;
        fi.leaderInfo.exp = fake_hero.exp;
        fi.leaderInfo.skill_level_0 = fake_hero.skill_level_0;
        fi.leaderInfo.skill_max_level_0 = fake_hero.skill_max_level_0;
        fi.leaderInfo.skill_level_1 = fake_hero.skill_level_1;
        fi.leaderInfo.skill_max_level_0 = fake_hero.skill_max_level_0;
        fi.leaderInfo.skill_level_2 = fake_hero.skill_level_2;
        fi.leaderInfo.skill_max_level_0 = fake_hero.skill_max_level_0;
        fi.nextFriendshipSendableDate = Now;
        fi.nextFriendUsableDate = Now;

        // Keyed by character id. Dictionary.Add throws on a repeated key, so this relies on each
        // CreateCharacter call giving a distinct id.
        Dictionary<long, CharacterInformation> chDict = new Dictionary<long, CharacterInformation>();
        chDict.Add(fi.leaderInfo.id, fi.leaderInfo);

        CharacterInformation hero1 = CreateCharacter(1100, 2, 10);
        CharacterInformation hero2 = CreateCharacter(3100, 2, 10);
        CharacterInformation hero3 = CreateCharacter(11100, 2, 10);
        CharacterInformation hero4 = CreateCharacter(95500, 6, 40);

        // hero5 and hero6 go into chDict but are given no party slot.
        CharacterInformation hero5 = CreateCharacter(96400, 2, 10);
        CharacterInformation hero6 = CreateCharacter(115200, 2, 10);

        chDict.Add(hero1.id, hero1);
        chDict.Add(hero2.id, hero2);
        chDict.Add(hero3.id, hero3);
        chDict.Add(hero4.id, hero4);
        chDict.Add(hero5.id, hero5);
        chDict.Add(hero6.id, hero6);

        NewItemInformation item1 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.SWORD, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item2 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.PLATE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item3 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.ROBE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item4 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.EARRING, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item5 = CreateItemNew(ITEM_SET.SetHP, ITEM_TYPE.NECKLACE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item6 = CreateItemNew(ITEM_SET.SetHP, ITEM_TYPE.RING, ITEM_GRADE.NORMAL, 3, 10);

        Dictionary<long, NewItemInformation> itemDict = new Dictionary<long, NewItemInformation>();
        itemDict.Add(item1.id, item1);
        itemDict.Add(item2.id, item2);
        itemDict.Add(item3.id, item3);
        itemDict.Add(item4.id, item4);
        itemDict.Add(item5.id, item5);
        itemDict.Add(item6.id, item6);

        RuneInformation rune1 = CreateNewRune(RUNE_TYPE.Rune1, RUNE_GRADE.NORMAL, 1);
        Dictionary<long, RuneInformation> runeDict = new Dictionary<long, RuneInformation>();
        runeDict.Add(rune1.id, rune1);

        // Only hero1 gets equipment and a rune; the other characters keep whatever slots
        // CreateCharacter gave them.
        hero1.itemSlot0 = item1.id;
        hero1.itemSlot1 = item2.id;
        hero1.itemSlot2 = item3.id;
        hero1.itemSlot3 = item4.id;
        hero1.itemSlot4 = item5.id;
        hero1.itemSlot5 = item6.id;
        hero1.runeSlot0 = rune1.id;

        Party friendParty = new Party();
        friendParty.slot0 = hero1.id;
        friendParty.slot1 = hero2.id;
        friendParty.slot2 = hero3.id;
        friendParty.slot3 = hero4.id;
        friendParty.leader = 0;

        // Every character, the leader included, points at the same item and rune dictionaries, so
        // a slot id resolves against the whole set whichever hero is asked.
        foreach (CharacterInformation i in chDict.Values)
        {
            i.ITEMS = itemDict;
            i.RUNES = runeDict;
        }

        // Saves only when nothing is saved or the saved dictionary is still the live charInfo. A
        // repeat call while charInfo holds something else therefore keeps the first save instead
        // of overwriting it.
        if (ownCharInfo == null || ownCharInfo == charInfo)
        {
            ownCharInfo = charInfo;
            ownItemInfo = newItemInfo;
            ownRuneInfo = runeInfo;
            // Party and grinder collections are copied here, unlike the three dictionaries above,
            // because GiveBackOwnCollections writes them back entry by entry.
            ownPartyInfo = new Dictionary<PARTY_TYPE, Dictionary<int, Party>>(partyInfo);
            ownGrinderInfos = new Dictionary<long, GrinderInformation>(GrinderInfos);
        }
        // The dictionary passed back contains the leader copy plus six characters, and the party
        // refers to hero1 through hero4 by id.
        response(fi, chDict, friendParty);
        yield return null;
    }

    /// <summary>
    /// nfguid, partyType and partyIdx do not affect the result. Each call returns four newly
    /// created heroes in slots 0 to 3, and only hero1 gets equipment.
    /// </summary>
    public override IEnumerator GetUserParty(long nfguid, PARTY_TYPE partyType, int partyIdx, Action<Party, Dictionary<long, CharacterInformation>> response)
    {
        yield return WaitForRandom();

        Dictionary<long, CharacterInformation> chDict = new Dictionary<long, CharacterInformation>();

        CharacterInformation hero1 = CreateCharacter(1100, 2, 10);
        CharacterInformation hero2 = CreateCharacter(3100, 2, 10);
        CharacterInformation hero3 = CreateCharacter(11100, 2, 10);
        CharacterInformation hero4 = CreateCharacter(95500, 6, 40);
        chDict.Add(hero1.id, hero1);
        chDict.Add(hero2.id, hero2);
        chDict.Add(hero3.id, hero3);
        chDict.Add(hero4.id, hero4);

        NewItemInformation item1 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.SWORD, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item2 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.PLATE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item3 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.ROBE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item4 = CreateItemNew(ITEM_SET.SetATK, ITEM_TYPE.EARRING, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item5 = CreateItemNew(ITEM_SET.SetHP, ITEM_TYPE.NECKLACE, ITEM_GRADE.NORMAL, 3, 10);
        NewItemInformation item6 = CreateItemNew(ITEM_SET.SetHP, ITEM_TYPE.RING, ITEM_GRADE.NORMAL, 3, 10);
        Dictionary<long, NewItemInformation> itemDict = new Dictionary<long, NewItemInformation>();
        itemDict.Add(item1.id, item1);
        itemDict.Add(item2.id, item2);
        itemDict.Add(item3.id, item3);
        itemDict.Add(item4.id, item4);
        itemDict.Add(item5.id, item5);
        itemDict.Add(item6.id, item6);

        // Unlike GetUserInfo, only hero1 receives the item dictionary, and no rune is created or
        // assigned.
        hero1.ITEMS = itemDict;
        hero1.itemSlot0 = item1.id;
        hero1.itemSlot1 = item2.id;
        hero1.itemSlot2 = item3.id;
        hero1.itemSlot3 = item4.id;
        hero1.itemSlot4 = item5.id;
        hero1.itemSlot5 = item6.id;

        Party friendParty = new Party();
        friendParty.slot0 = hero1.id;
        friendParty.slot1 = hero2.id;
        friendParty.slot2 = hero3.id;
        friendParty.slot3 = hero4.id;
        friendParty.leader = 0;

        response(friendParty, chDict);
        yield return null;
    }

    /// <summary>
    /// Replaces lobbyNewInfo with a newly constructed instance and returns no callback result.
    /// </summary>
    public override IEnumerator GetLobbyNewInfo()
    {
        yield return WaitForRandom();

        lobbyNewInfo = new LobbyNewInfo();
        yield break;
    }

    /// <summary>
    /// Does nothing with obj or _findKey except finish after one frame.
    /// </summary>
    public override IEnumerator SendClientLog<T>(T obj, string _findKey)
    {
        yield return null;
    }

    /// <summary>
    /// Does nothing with obj or _findKey except finish after one frame.
    /// </summary>
    public override IEnumerator SendClientUILog<T>(T obj, string _findKey)
    {
        yield return null;
    }

    /// <summary>
    /// Replaces hotTimeInfos with two windows on the same day, 12:00:00–18:00:00 and
    /// 20:00:00–23:59:59, each with ExpRate and GoldRate of 0.5. It then reports true.
    /// </summary>
    public override IEnumerator GetHotTimeEvents(Action<bool> response)
    {
        yield return WaitForRandomImpl();

        // 임시 데이터
        hotTimeInfos = new List<HotTimeInfo>()
        {
            new HotTimeInfo()
            {
                startDate = new DateTime(2016, 08, 12),
                endDate = new DateTime(2016, 08, 12, 23, 59, 59),
                startTime = "12:00:00",
                endTime = "18:00:00",
                ExpRate = 0.5d,
                GoldRate = 0.5d
            },
            new HotTimeInfo()
            {
                startDate = new DateTime(2016, 08, 12),
                endDate = new DateTime(2016, 08, 12, 23, 59, 59),
                startTime = "20:00:00",
                endTime = "23:59:59",
                ExpRate = 0.5d,
                GoldRate = 0.5d
            }
        };

        // The callback fires one frame after the list is assigned, so hotTimeInfos is already set
        // when it runs.
        yield return null;

        response(true);
    }

    public override IEnumerator GetGuildWarBannedHeroesInfo(Action<List<int>> onResponse)
    {
        yield return WaitForRandom();
        // Always returns these three vnums. SetGuildWarDefenceParty expands them to every matching
        // awakened form before it checks a party.
        List<int> bannedVNums = new List<int> { 139300, 146301, 89200 };
        onResponse(bannedVNums);
    }

    /// <summary>
    /// [가짜로 만듦] 반드시 길드전 서버에 준비 되면 바로 사용할 수 있도록 하기 위함.
    /// </summary>
    public override IEnumerator GetGuildWarInfo(Action<WarInfo> onResponse)
    {
        // Requires userinfo.guildId to resolve through GetGuildInfo, because userGuildInfo's
        // fields are read right after the fetch.
        yield return WaitForRandom();

        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, r => userGuildInfo = r));

        // The opponent guild has id -1 and only a name, so its emblem and other fields keep their
        // defaults.
        GuildWarGuildInfo opponentGuildInfo = new GuildWarGuildInfo()
        {
            id = -1,
            name = "가짜길드",
        };

        GuildWarInfo opponentGuildWarInfo = new GuildWarInfo()
        {
            score = 100,
            victories = 3,
            join_members = new List<string>()
        };

        // An opponent appears only when the guild has at least 15 members and the join flag is
        // set. For example, 14 members with the flag true gives null opponent fields, and 15 with
        // the flag false does too.
        bool needOpponent = userGuildInfo.members >= 15 && guildWarJoinInForTest;

        WarInfo response = new WarInfo()
        {
            myGuildInfo = new GuildWarGuildInfo()
            {
                id = userGuildInfo.id,
                name = userGuildInfo.name,
                emblem = userGuildInfo.emblem
            },

            myGuildWarInfo = new GuildWarInfo()
            {
                join_members = new List<string> { userinfo.nfguid.ToString() }
            },

            opponentGuildInfo = needOpponent ? opponentGuildInfo : null,

            opponentGuildWarInfo = needOpponent ? opponentGuildWarInfo : null,
            members = new List<MemberOffenceInfo>()
        };

        // Members are read from the myGuildInfo member, not from the userGuildInfo just fetched.
        // Every member entry receives the same guildWarBattleUsedCharVnums value.
        foreach (GuildMemberInformation memberInfo in myGuildInfo.guild_members)
        {
            response.members.Add(new MemberOffenceInfo()
            {
                playerInfo = new GuildWarPlayerInfo()
                {
                    nfguid = memberInfo.nfguid,
                    name = memberInfo.name,
                    level = memberInfo.level,
                    leaderInfo = memberInfo.leaderInfo
                },
                memberWarInfo = new GuildWarMemberInfo()
                {
                    my_hero_use_ids = guildWarBattleUsedCharVnums
                }
            });
        }

        onResponse(response);
    }

    /// <summary>
    /// isCopy and onFailure are not used; the call reloads every party through GetPartyInfo.
    /// </summary>
    public override IEnumerator GetGuildWarDefenceParty(int isCopy, Action onFailure = null)
    {
        yield return WaitForRandom();
        yield return StartCoroutine(GetPartyInfo());
    }

    /// <summary>
    /// The steps run in order: fetch banned vnums, check the war info and open state, expand bans
    /// to all awakened forms, collect the heroes in the filled slots, then reject banned or
    /// duplicate heroes before saving. Every early exit returns without calling SetParty.
    /// </summary>
    public override IEnumerator SetGuildWarDefenceParty(Party defenceParty, int partyIndex)
    {
        yield return WaitForRandom();

        // 밴영웅
        List<int> bannedVNums = null;
        yield return StartCoroutine(GetGuildWarBannedHeroesInfo(response =>
        {
            bannedVNums = response;
        }));
        // Guards against a callback that never fired or passed null. The override in this class
        // always passes a three-element list.
        if (bannedVNums == null)
        {
            yield break;
        }

        // 길드전 기간 여부
        WarInfo warInfo = null;
        yield return StartCoroutine(GetGuildWarInfo(warInfoResponse =>
        {
            warInfo = warInfoResponse;
        }));
        // The open state is read from the UserDataManager singleton, not from warInfo. A non-null
        // war info outside DefenceSettingTime is still refused.
        bool bInGuildWarSettingTime = GuildWarOpenState.DefenceSettingTime == UserDataManager.Instance().GuildWarOpenState;
        if (warInfo == null || bInGuildWarSettingTime == false)
        {
            MessageBox.ShowOk("Text_NotAvailableTimeToSetGuildWarDefenceParty", b => { }, null);
            yield break;
        }

        #region 밴영웅 중복 영웅 검사 할 목록
        // Each banned vnum is replaced by every form that GetSelectHeroAwakeInfos returns for it.
        // For example, three banned vnums with two forms each give six entries.
        List<int> bannedHeroVNums = new List<int>();
        foreach (int vnum in bannedVNums)
        {
            CSDataLibrary.CHeroData[] sameHeroList = GameDataTable.Instance().GetSelectHeroAwakeInfos(vnum);
            foreach (var heroData in sameHeroList)
            {
                bannedHeroVNums.Add(heroData.vnum);
            }
        }
        #endregion

        #region 수비 덱 설정하려는 영웅들 리스트업
        List<CharacterInformation> partyHeroes = new List<CharacterInformation>();
        // A zero id means an empty slot. A non-zero id must exist in charInfo, because the indexer
        // throws KeyNotFoundException for a missing key.
        if (defenceParty.slot0 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot0]);
        }
        if (defenceParty.slot1 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot1]);
        }
        if (defenceParty.slot2 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot2]);
        }
        if (defenceParty.slot3 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot3]);
        }
        if (defenceParty.slot4 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot4]);
        }
        if (defenceParty.slot5 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot5]);
        }
        if (defenceParty.slot6 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot6]);
        }
        if (defenceParty.slot7 != 0)
        {
            partyHeroes.Add(charInfo[defenceParty.slot7]);
        }
        #endregion 

        // 수비 덱 설정하려는 영웅들 중복 체크
        foreach (CharacterInformation partyHero in partyHeroes)
        {
            // Checks the hero's own vnum against the growing list, which holds the banned forms
            // plus the forms of every hero accepted so far.
            int vnum = partyHero.vnum;
            if (bannedHeroVNums.Contains(vnum))
            {
                MessageBox.ShowOk("Text_NotAvailableHeroForGuildWarDefenceParty", b => { }, null);
                yield break;
            }

            // After a hero passes, its awakened forms are added to the list. If hero A passes and
            // adds form X, a later hero B whose vnum is X is refused with the same message as a
            // banned hero.
            var sameHeroList = GameDataTable.Instance().GetSelectHeroAwakeInfos(vnum);
            foreach (var heroData in sameHeroList)
            {
                bannedHeroVNums.Add(heroData.vnum);
            }
        }

        // Reached only when every filled slot passed. The party is saved under GUILD_ARENA_DEFENCE
        // at partyIndex.
        yield return StartCoroutine(SetParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, partyIndex, defenceParty));
    }

    /// <summary>
    /// Ranks the user's guild first with score 1, both in myGuildInfo and as the single entry of
    /// top100.
    /// </summary>
    public override IEnumerator GetGuildWarCurrentSeasonTotalRanking(Action<TotalSeasonRankingInfo> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, r => userGuildInfo = r));
        // List.Find returns null when no member's nfguid matches the owner, and the leader name
        // then falls back to the fixed string below.
        GuildMemberInformation guildOwner = userGuildInfo.guild_members.Find(memberInfo => memberInfo.nfguid == userGuildInfo.owner);
        TotalSeasonRankingInfo result = new TotalSeasonRankingInfo()
        {
            myGuildInfo = new MyGuildSeasonRankingInfo()
            {
                emblem = userGuildInfo.emblem,
                id = userGuildInfo.id,
                name = userGuildInfo.name,
                level = userGuildInfo.level,
                rank = 1,
                score = 1,
                leader_name = guildOwner != null ? guildOwner.name : "길드장없음",
            },
            top100 = new List<GuildSeasonRankingInfo>()
            {
                new GuildSeasonRankingInfo()
                {
                    emblem = userGuildInfo.emblem,
                    id = userGuildInfo.id,
                    name = userGuildInfo.name,
                    level = userGuildInfo.level,
                    rank = 1,
                    score = 1,
                }
            }
        };

        onResponse(result);
        yield return null;
    }

    /// <summary>
    /// After fetching the guild, it returns a newly constructed TotalSeasonRankingInfo whose fields
    /// keep their defaults.
    /// </summary>
    public override IEnumerator GetGuildWarPreviousSeasonTotalRanking(Action<TotalSeasonRankingInfo> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, r => userGuildInfo = r));
        GuildMemberInformation guildOwner = userGuildInfo.guild_members.Find(memberInfo => memberInfo.nfguid == userGuildInfo.owner);

        TotalSeasonRankingInfo result = new TotalSeasonRankingInfo();

        onResponse(result);
        yield return null;
    }

    /// <summary>
    /// Picks the day prevDate days before Today. A Monday gives a no-war result; any other day
    /// gives one of four random outcomes. The offence variant below follows the same structure with
    /// different records.
    /// </summary>
    public override IEnumerator GetGuildWarDefenceBattleRecords(int prevDate, Action<GuildWarGuildDetailInfo, BattleRecordInfo[], GuildWarInfo[]> onResponse)
    {
        yield return WaitForRandom();

        GuildWarGuildDetailInfo opponentGuildInfo = null;
        BattleRecordInfo[] battleRecords = null;
        GuildWarInfo[] warInfos = null;

        GuildInfo myGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, gi => myGuildInfo = gi));

        // For example, prevDate 2 on a Wednesday gives Monday, which takes the no-war branch.
        DateTime targetDate = Today.AddDays(-prevDate);
        if (targetDate.DayOfWeek == DayOfWeek.Monday)
        {
            opponentGuildInfo = null;
            battleRecords = new BattleRecordInfo[0];
            // The Monday entry has only the guild id and member count, with no opponent id.
            warInfos = new[] 
            {
                new GuildWarInfo () {guild_id = myGuildInfo.id, members = myGuildInfo.members},
            };
        }
        else
        {
            // The int overload of Random.Range excludes the upper bound, so rand is 0, 1, 2 or 3,
            // and the default branch covers 3.
            int rand = UnityEngine.Random.Range(0, 4);
            switch (rand)
            {
                case 0: // 무대결.
                    opponentGuildInfo = null;
                    battleRecords = new BattleRecordInfo[0];
                    // Marks the opponent as the negated own guild id, for example -42 for guild
                    // 42.
                    warInfos = new[] 
                    {
                        new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = -myGuildInfo.id, members = myGuildInfo.members},
                    };
                    break;
                case 1: // 불참.
                    opponentGuildInfo = null;
                    battleRecords = new BattleRecordInfo[0];
                    warInfos = new[] 
                    { 
                        new GuildWarInfo () { guild_id = myGuildInfo.id, members = myGuildInfo.members},
                    };
                    break;
                case 2: // 정상 참여
                    {
                        // One winning record against opponent guild 123, while the opponent detail
                        // stays null.
                        opponentGuildInfo = null;
                        battleRecords = new[]
                        {
                            new BattleRecordInfo()
                            {
                                battleDateTime = Now.AddDays(-prevDate),
                                name = "아군1",
                                level = 30,
                                leader_vnum = 86503,
                                opponent_name = "적1",
                                opponent_level = 30,
                                opponent_leader_vnum = 88403,
                                status = BattleResult.WIN.ToString()
                            },
                        };
                        warInfos = new[] 
                        {
                            new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = 123, members = myGuildInfo.members},
                        };
                    }
                    break;
                default:
                    // Unlike the other branches, this one leaves battleRecords null, so the
                    // callback receives null rather than an empty array.
                    opponentGuildInfo = new GuildWarGuildDetailInfo()
                    {
                        id = 123,
                        emblem = 2,
                        leader_name = "적3",
                        leader_vnum = 88403,
                        level = 10,
                        name = "적길드"
                    };
                    // Two entries that point at each other: the user's guild against 123, and 123
                    // with 15 members against the user's guild.
                    warInfos = new[] // 부분 참여
                    {
                        new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = 123, members = myGuildInfo.members},
                        new GuildWarInfo () { guild_id = 123, opponent_guild_id = myGuildInfo.id, members = 15},
                    };
                    break;
            }
        }

        onResponse(opponentGuildInfo, battleRecords, warInfos);
    }

    /// <summary>
    /// Same day and random selection as the defence records. Here the full-win case adds take_flags
    /// 3, and the default case adds one lost record and attack_cnt 1 on the user's entry.
    /// </summary>
    public override IEnumerator GetGuildWarOffenceBattleRecords(int prevDate, Action<GuildWarGuildDetailInfo, BattleRecordInfo[], GuildWarInfo[]> onResponse)
    {
        yield return WaitForRandom();

        GuildWarGuildDetailInfo opponentGuildInfo = null;
        BattleRecordInfo[] battleRecords = null;
        GuildWarInfo[] warInfos = null;

        GuildInfo myGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, gi => myGuildInfo = gi));

        DateTime targetDate = Today.AddDays(-prevDate);
        if (targetDate.DayOfWeek == DayOfWeek.Monday)
        {
            opponentGuildInfo = null;
            battleRecords = new BattleRecordInfo[0];
            warInfos = new[] 
            {
                new GuildWarInfo () {guild_id = myGuildInfo.id, members = myGuildInfo.members}
            };
        }
        else
        {
            int rand = UnityEngine.Random.Range(0, 4);
            switch (rand)
            {
                case 0: // 무대결.
                    opponentGuildInfo = null;
                    battleRecords = new BattleRecordInfo[0];
                    warInfos = new[] 
                    {
                        new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = -myGuildInfo.id, members = myGuildInfo.members}
                    };
                    break;
                case 1: // 불참.
                    opponentGuildInfo = null;
                    battleRecords = new BattleRecordInfo[0];
                    warInfos = new[] 
                    { 
                        new GuildWarInfo () { guild_id = myGuildInfo.id, members = myGuildInfo.members}
                    };
                    break;
                // One win against a level-15 opponent with take_flags 3, while the opponent detail
                // stays null.
                case 2: // 완전 승리.
                    {
                        opponentGuildInfo = null;
                        battleRecords = new[]
                        {
                            new BattleRecordInfo()
                            {
                                battleDateTime = Now.AddDays(-prevDate),
                                name = "아군1",
                                level = 30,
                                leader_vnum = 86503,
                                opponent_name = "적2",
                                opponent_level = 15,
                                opponent_leader_vnum = 82400,
                                status = BattleResult.WIN.ToString(),
                                take_flags = 3
                            },
                        };
                        warInfos = new[] 
                        {
                            new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = 123, members = myGuildInfo.members}
                        };
                    }
                    break;
                default:
                    opponentGuildInfo = new GuildWarGuildDetailInfo()
                    {
                        id = 123,
                        emblem = 2,
                        leader_name = "적3",
                        leader_vnum = 88403,
                        level = 10,
                        name = "적길드"
                    };
                    // Unlike the defence variant, this branch does fill battleRecords, with a
                    // single lost battle.
                    battleRecords = new[] // 부분 참여.
                    {
                        new BattleRecordInfo()
                        {
                            battleDateTime = Now.AddDays(-prevDate),
                            name = "아군2",
                            level = 30,
                            leader_vnum = 81403,
                            opponent_name = "적3",
                            opponent_level = 30,
                            opponent_leader_vnum = 88403,
                            status = BattleResult.LOSE.ToString()
                        },
                    };
                    warInfos = new[] // 부분 참여
                    {
                        new GuildWarInfo () { guild_id = myGuildInfo.id, opponent_guild_id = 123, members = myGuildInfo.members, attack_cnt = 1},
                        new GuildWarInfo () { guild_id = 123, opponent_guild_id = myGuildInfo.id, members = 15},
                    };
                    break;
            }
        }

        onResponse(opponentGuildInfo, battleRecords, warInfos);
    }

    /// <summary>
    /// Always answers null for any battleId.
    /// </summary>
    public override IEnumerator GetGuildWarBattleReplayData(long battleId, Action<string> onResponse)
    {
        yield return WaitForRandom();
        onResponse(null);
        yield return null;
    }

    /// <summary>
    /// Reports guildWarJoinInForTest after the guild fetch, and the fetched guild does not affect
    /// the answer.
    /// </summary>
    public override IEnumerator GetGuildWarJoinIn(Action<bool> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, guildInfo => userGuildInfo = guildInfo));

        onResponse(guildWarJoinInForTest);
        yield return null;
    }

    /// <summary>
    /// Only the guild owner, whose owner id equals userinfo.nfguid, may change the flag. Anyone
    /// else gets a message and the flag is left as it was. GetGuildWarInfo and GetGuildWarJoinIn
    /// read the new value.
    /// </summary>
    public override IEnumerator SetGuildWarJoinIn(bool bJoinIn)
    {
        yield return WaitForRandom();

        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, guildInfo => userGuildInfo = guildInfo));
        if (userGuildInfo.owner != userinfo.nfguid)
        {
            MessageBox.ShowOk("Text_GuildWar_OnlyGuildOwnerCanSetToJoinIn", b => { }, null);
            yield break;
        }

        guildWarJoinInForTest = bJoinIn;
        yield return null;
    }

    #endregion
}
