/*
 * Answers the UserDataManager requests for gems, arena, shop, world gacha, mileage, parties and
 * quests from in-memory state and randomly generated records. Each override yields WaitForRandom,
 * then reads or changes fields such as userinfo, userGemInfo, partyInfo, arenaInfomation,
 * shopPackageList and worldGachaInfo, and hands its result to the caller's callback. Several calls
 * depend on earlier ones having filled that state. GetPartyInfo creates the partyInfo that
 * SetParty and the arena party calls use. GetArenaInfo sets the arenaInfomation that LeaveArena,
 * the league ranking and the opponent parties read. GetShopPackageList builds the shop list that
 * buying, refreshing and unlocking change.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;
using GEM_TYPE = CSDataLibrary.GEM_TYPE;

public partial class UserDataManagerStandalone : UserDataManager
{
    /// <summary>
    /// Moves gems between neighbouring grades of one colour at ten to one and charges gold from the
    /// table for the source grade. Refining grade 1 takes 10 from count[1], adds 1 to count[2] and
    /// subtracts REFINE_GRADE_COSTS[1]. Decomposing grade 1 takes 1 from count[1] and adds 10 to
    /// count[0]. So src_grade + 1 must be a valid index when refining, and src_grade must be at
    /// least 1 when decomposing. The callback always gets true.
    /// </summary>
    public override IEnumerator RefineGem(GEM_TYPE src_type, int src_grade, bool bDecomposition, Action<bool> response)
    {
        yield return WaitForRandom();

        var selectedInformation = this.userGemInfo.GetGemInformation(src_type);
        if (!bDecomposition)
        {
            selectedInformation.count[src_grade] -= 10;
            selectedInformation.count[src_grade + 1]++;
            userinfo.gold -= Constants.REFINE_GRADE_COSTS[src_grade];
        }
        else
        {
            selectedInformation.count[src_grade]--;
            selectedInformation.count[src_grade - 1] += 10;
            userinfo.gold -= Constants.DECOMPOSITION_GRADE_COSTS[src_grade];
        }

        response(true);

        yield return null;

    }

    /// <summary>
    /// Combines ten grade-2 gems of each of the red, blue, green, yellow and gray colours, fifty in
    /// all, into one rainbow gem for a flat 100000 gold. The callback always receives true.
    /// </summary>
    public override IEnumerator RefineRainbowGem(Action<bool> response)
    {
        yield return WaitForRandom();

        int materialGrade = 2;
        GemInformation redGem = this.userGemInfo.GetGemInformation(GEM_TYPE.RED_GEM);
        redGem.count[materialGrade] -= 10;


        GemInformation blueGem = this.userGemInfo.GetGemInformation(GEM_TYPE.BLUE_GEM);
        blueGem.count[materialGrade] -= 10;


        GemInformation greenGem = this.userGemInfo.GetGemInformation(GEM_TYPE.GREEN_GEM);
        greenGem.count[materialGrade] -= 10;

        GemInformation yellowGem = this.userGemInfo.GetGemInformation(GEM_TYPE.YELLOW_GEM);
        yellowGem.count[materialGrade] -= 10;

        GemInformation grayGem = this.userGemInfo.GetGemInformation(GEM_TYPE.GRAY_GEM);
        grayGem.count[materialGrade] -= 10;


        GemInformation rainbowGem = this.userGemInfo.GetGemInformation(GEM_TYPE.RAINBOW_GEM);
        // The rainbow gem is added at index 0, not at the material grade of 2.
        rainbowGem.count[0] += 1;


        userinfo.gold -= 100000;



        response(true);
    }

    /// <summary>
    /// Returns the stored slot-0 arena defence party. When none is stored, it returns a new Party
    /// whose slot0 holds the first key of charInfo, and that fallback is not saved into partyInfo.
    /// Expects partyInfo to exist, and charInfo to hold at least one hero for the fallback.
    /// </summary>
    public override IEnumerator GetArenaDefenceParty(Action<Party> response)
    {
        yield return WaitForRandom();
        if (partyInfo.ContainsKey(PARTY_TYPE.ARENA_DEFENCE) == false || partyInfo[PARTY_TYPE.ARENA_DEFENCE].ContainsKey(0) == false)
        {
            Party party = new Party();
            party.slot0 = charInfo.First().Key;
            response(party);
        }
        else
            response(partyInfo[PARTY_TYPE.ARENA_DEFENCE][0]);
    }

    /// <summary>
    /// Hands back SetParty's own enumerator for ARENA_DEFENCE at index 0, which is the same
    /// partyInfo slot GetArenaDefenceParty reads.
    /// </summary>
    public override IEnumerator SetArenaDefenceParty(Party defenceParty)
    {
        return SetParty(PARTY_TYPE.ARENA_DEFENCE, 0, defenceParty);
    }

    /// <summary>
    /// Builds a fresh ArenaInfomation on each call and replaces arenaInfomation with it, discarding
    /// the previous score, opponents and top ranks. The player's record is fixed apart from the
    /// tier. The tier is a random integer from 1 to one less than the count of ARENA_TIER values,
    /// cast to the enum. The next refresh is two hours from Now, and the callback's flag is always
    /// true.
    /// </summary>
    public override IEnumerator GetArenaInfo(Action<bool> response_perfectrefresh, bool ignoreFailureMessage = false)
    {
        yield return WaitForRandom();
        ArenaInfomation newInfomation = new ArenaInfomation();
        newInfomation.grade = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length);
        newInfomation.nextRefreshTime = UserDataManager.Instance().Now;
        newInfomation.nextRefreshTime = newInfomation.nextRefreshTime.AddHours(2);
        newInfomation.score = 1025;
        newInfomation.win = 30;
        newInfomation.lose = 5;
        newInfomation.draw = 2;
        newInfomation.victories = 10;
        newInfomation.rank = 105934;
        newInfomation.rank_pct = 65.4f;

        newInfomation.opponents = new List<ArenaOpponentInformation>();

        {
            CSDataLibrary.CHeroData[] allHeroes = GameDataTable.Instance().GetHeroInfos();
            // Only heroes with Appearance set become opponent leaders, and at least one must
            // exist, since a leader is picked from this array by index.
            CSDataLibrary.CHeroData[] shuffled_hero = allHeroes.Where(v => v.Appearance == true).Shuffle().ToArray();

            // The ten opponents get the names test1 to test10, nfguid 1 to 10 and scores 1001 to
            // 1010. Level runs the other way, from 10 for the first to 1 for the tenth.
            for (int i = 0; i < 10; ++i)
            {
                ArenaOpponentInformation newOpponent = new ArenaOpponentInformation();
                newOpponent.name = "test" + (i + 1);
                newOpponent.nfguid = i + 1;
                newOpponent.score = 1000 + i + 1;
                newOpponent.win = UnityEngine.Random.Range(0, 99);
                newOpponent.draw = UnityEngine.Random.Range(0, 99);
                newOpponent.lose = UnityEngine.Random.Range(0, 99);


                // When GetRand returns 0.5 or more, the guild id is a random integer from 1 to
                // 99998; otherwise it is 0. Only a nonzero id gets a guildInfo, with an emblem
                // from 0 to 19.
                newOpponent.guildId = (UtilFunctions.GetRand() >= 0.5f) ? UnityEngine.Random.Range(1, 99999) : 0;
                if (0 < newOpponent.guildId == true)
                {
                    newOpponent.guildInfo = new FriendGuidlInfo { emblem = UnityEngine.Random.Range(0, 20), name = "테스트길드" + newOpponent.guildId };
                }
               
                // Status may be any value index of ARENA_BATTLE_STATUS, while the tier starts at
                // 1, as the player's does.
                newOpponent.status = (ARENA_BATTLE_STATUS)UnityEngine.Random.Range(0, Enum.GetValues(typeof(ARENA_BATTLE_STATUS)).Length);
                newOpponent.tier = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length);
                newOpponent.leader_vnum = shuffled_hero[UnityEngine.Random.Range(0, shuffled_hero.Length)].vnum;

                newOpponent.level = 10 - i;

                newInfomation.opponents.Add(newOpponent);
            }
        }

        // The sort runs before the top ranks are taken, so topRankInfos gets the first three
        // entries in CompareFunc order. These are the same objects that stay in opponents.
        newInfomation.opponents.Sort(ArenaOpponentInformation.CompareFunc);

        newInfomation.topRankInfos = new List<ArenaOpponentInformation>();
        for (int i = 0; i < 3; i++)
        {
            newInfomation.topRankInfos.Add(newInfomation.opponents[i]);
        }

        this.arenaInfomation = newInfomation;

        response_perfectrefresh(true);
        yield return null;
    }

    /// <summary>
    /// Returns whatever LeaveArena last saved under the tempArenaReplay preference, or an empty
    /// string when nothing has been saved.
    /// </summary>
    public override IEnumerator GetArenaReplayData(bool bDefence, long battleId, Action<string> response)
    {
        yield return WaitForRandom();

        string replay = PlayerPrefsScript.GetString("tempArenaReplay", string.Empty);
        response(replay);
    }


    /// <summary>
    /// Marks the user as in a dungeon and charges the entry cost from the ARENA_OFFENSE stage 1-1
    /// easy reward row. The cost is subtracted only when arenaCost is strictly greater than it.
    /// With a cost of 5, an arenaCost of 5 stays at 5 while 6 drops to 1. The callback gets true
    /// either way.
    /// </summary>
    public override IEnumerator EnterArena(long target_nfguid, int stage, bool bRevenge, long battleID, Action<bool> response)
    {
        yield return WaitForRandom();
        bInDungeon = true;
        WorldDungeonRewardData dungeon_info = GameDataTable.Instance().GetStageRewardInfo(WORLD_TYPE.ARENA_OFFENSE, 1, 1, DUNGEON_DIFFICULTY.EASY);
        if (dungeon_info.cost < userinfo.arenaCost)
        {
            userinfo.arenaCost -= dungeon_info.cost;
        }
        response(true);
    }

    /// <summary>
    /// A WIN or DRAW result returns 1234 gold and 100 exp. Any other result returns 12345 gold,
    /// 1000 exp and 10 honour. The score change is fixed whatever the outcome: the player goes from
    /// 1010 to 1000 and the opponent from 1000 to 900.
    /// </summary>
    public override IEnumerator LeaveArena(int result, Action<RewardInformation, ArenaResultInfomation> response, UserPlayData playData, string battleStatistics)
    {
        yield return WaitForRandom();

        RewardInformation newRewardInfo = null;
        ResultScript.eRESULT eResult = (ResultScript.eRESULT)result;
        if (eResult == ResultScript.eRESULT.WIN || eResult == ResultScript.eRESULT.DRAW)
        {
            newRewardInfo = new RewardInformation()
            {
                
                GOLD = 1234,
                EXP = 100
            };
        }
        else
        {
           
            newRewardInfo = new RewardInformation()
            {
               
                GOLD = 12345,
                EXP = 1000,
                HONOR = 10
            };      
        }

        ArenaResultInfomation arenaResult = new ArenaResultInfomation{ my_score_next = 1000, my_score_prev = 1010, opponent_score_prev = 1000, opponent_score_next = 900 };
        // The callback runs before userinfo and arenaInfomation are updated below, so code inside
        // it still sees the gold, honour and score from before the battle.
        response(newRewardInfo, arenaResult);
        // As the network manager's leave does: the gold and honour won are the user's, and the score is the new one.
        userinfo.gold += newRewardInfo.GOLD;
        userinfo.honor += newRewardInfo.HONOR;
        // Needs arenaInfomation to be set by an earlier GetArenaInfo. The score becomes
        // my_score_next, which is 1000.
        arenaInfomation.score = arenaResult.my_score_next;
        // The statistics saved here are what GetArenaReplayData later reads back.
        PlayerPrefsScript.SetString("tempArenaReplay", battleStatistics);
    }

    /// <summary>
    /// Reports last week's result as rank 5 with score 2000 and a random tier from the same 1-based
    /// range GetArenaInfo uses. The reward is 100 cash, 10 soul coins and one hero made by
    /// CreateHero(802400, 3), and both objects go to the callback.
    /// </summary>
    public override IEnumerator GetArenaReward(Action<ArenaInfomation, RewardInformation> response)
    {
        yield return WaitForRandom();

        ArenaInfomation lastWeekInfo = new ArenaInfomation()
        {
            grade = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length),
            rank = 5,
            score = 2000,
        };

        RewardInformation retReward = new RewardInformation();
        retReward.CASH = 100;
        retReward.SOUL_COIN = 10;
        CharacterInformation hero = CreateHero(802400, 3);
        retReward.HERO = new List<CharacterInformation>();
        retReward.HERO.Add(hero);

        response(lastWeekInfo, retReward);
        yield return null;
    }

    public override IEnumerator GetArenaOpponentPartyInfo(long target_nfguid, Action<Party, Dictionary<long, CharacterInformation>> response)
    {
        yield return WaitForRandom();
        // An opponent's defence party is made from the hero table, led by the opponent's listed
        // leader hero, and kept until the list changes, so the deck view and the battle see the same party.
        ArenaOpponentInformation opponent = arenaInfomation != null && arenaInfomation.opponents != null ? arenaInfomation.opponents.Find(v => v.nfguid == target_nfguid) : null;
        // The party is rebuilt in two cases: no party is cached for this target, or the target is
        // in the current list and the hero in the cached slot0 no longer has the listed
        // leader_vnum. The second case follows a RefreshArenaOpponents that dealt new leaders. An
        // nfguid that is not in the list keeps any cached party.
        if (!arenaOpponentParty.ContainsKey(target_nfguid) || (opponent != null && arenaOpponentHeroes[arenaOpponentParty[target_nfguid].slot0].vnum != opponent.leader_vnum))
        {
            CSDataLibrary.CHeroData[] shuffled_hero = GameDataTable.Instance().GetHeroInfos().Where(v => v.Appearance == true).Shuffle().ToArray();
            Party party = new Party();
            party.leader = 0;
            // At most five heroes are placed, fewer if the Appearance list is shorter. Slot 0
            // takes the opponent's leader_vnum when the opponent is listed, and the other slots
            // take shuffled heroes in order. Each hero gets its table StartStarRate and the
            // opponent's level, or 20 when the target is not listed.
            for (int i = 0; i < 5 && i < shuffled_hero.Length; i++)
            {
                int vnum = (i == 0 && opponent != null) ? opponent.leader_vnum : shuffled_hero[i].vnum;
                CharacterInformation hero = CreateCharacter(vnum, GameDataTable.Instance().GetHeroInfo(vnum).StartStarRate, opponent != null ? opponent.level : 20);
                hero.owner = target_nfguid;
                // Every opponent hero gets arenaOpponentItems and arenaOpponentRunes as its ITEMS
                // and RUNES.
                hero.ITEMS = arenaOpponentItems;
                hero.RUNES = arenaOpponentRunes;
                // Heroes from earlier builds stay in arenaOpponentHeroes, and the answer below
                // picks out only those the current party uses.
                arenaOpponentHeroes.Add(hero.id, hero);
                party[i] = hero.id;
            }
            arenaOpponentParty[target_nfguid] = party;
        }
        Party opponentParty = arenaOpponentParty[target_nfguid];
        // The dictionary handed back holds the entries of arenaOpponentHeroes for which the
        // party's GetPartySlot gives a value above zero, keyed by hero id.
        response(opponentParty, arenaOpponentHeroes.Where(v => opponentParty.GetPartySlot(v.Key) > 0).ToDictionary(v => v.Key, v => v.Value));
    }

    /// <summary>
    /// Reruns GetArenaInfo with a callback that ignores its flag. Refreshing opponents therefore
    /// also replaces the player's score, record and top ranks with new values.
    /// </summary>
    public override IEnumerator RefreshArenaOpponents()
    {
        yield return StartCoroutine(GetArenaInfo(delegate(bool perfect_refresh) { }));
    }

    /// <summary>
    /// Each of the three boards is generated on its first request and then kept, so later pages
    /// read the same players in the same order. The boards hold 200 league, 15 friend and 1000
    /// overall players, with scores from 900 to 99999, ordered highest first. Leaders cycle through
    /// the Appearance heroes by index, so with n such heroes, rankers 1 and n+1 share a leader.
    /// </summary>
    public override IEnumerator GetArenaUserRank(ARENA_RANK_TYPE listType, int page, Action<List<ArenaOpponentInformation>> response)
    {
        yield return WaitForRandom();

        // The rankers' leaders are heroes of the table, as the opponents' are; a vnum outside it has no face.
        CSDataLibrary.CHeroData[] rank_heroes = GameDataTable.Instance().GetHeroInfos().Where(v => v.Appearance == true).ToArray();
        if (arenaMyLeagueRankers == null)
        {
            arenaMyLeagueRankers = new List<ArenaOpponentInformation>();
            for (int i = 0; i < 200; i++)
            {
                // League rankers all take the player's current arenaInfomation.grade as their
                // tier, so the first call needs GetArenaInfo to have run.
                ArenaOpponentInformation newRanker = new ArenaOpponentInformation { nfguid = i + 1, name = "tester " + (i + 1), level = i + 1, score = UnityEngine.Random.Range(900, 100000), leader_vnum = rank_heroes[i % rank_heroes.Length].vnum, tier = arenaInfomation.grade };
                arenaMyLeagueRankers.Add(newRanker);
            }
            arenaMyLeagueRankers.Sort((a, b) => { return b.score.CompareTo(a.score); });
        }

        if (arenaMyFriendRankers == null)
        {
            arenaMyFriendRankers = new List<ArenaOpponentInformation>();
            for (int i = 0; i < 15; i++)
            {
                ArenaOpponentInformation newRanker = new ArenaOpponentInformation { nfguid = i + 1, name = "friend " + (i + 1), level = i + 1, score = UnityEngine.Random.Range(900, 100000), leader_vnum = rank_heroes[i % rank_heroes.Length].vnum, tier = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length) };
                arenaMyFriendRankers.Add(newRanker);
            }
            arenaMyFriendRankers.Sort((a, b) => { return b.score.CompareTo(a.score); });
        }

        if (arenaAllRankers == null)
        {
            arenaAllRankers = new List<ArenaOpponentInformation>();
            for (int i = 0; i < 1000; i++)
            {
                ArenaOpponentInformation newRanker = new ArenaOpponentInformation { nfguid = i + 1, name = "alltester " + (i + 1), level = i + 1, score = UnityEngine.Random.Range(900, 100000), leader_vnum = rank_heroes[i % rank_heroes.Length].vnum, tier = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length) };
                arenaAllRankers.Add(newRanker);
                // The list is sorted after each addition, so it ends in descending score order
                // once the loop finishes.
                arenaAllRankers.Sort((a, b) => { return b.score.CompareTo(a.score); });
            }            
        }

        List<ArenaOpponentInformation> selected = null;
        switch (listType)
        {
            case ARENA_RANK_TYPE.ARENA_RANK_MY_LEAGUE:
                selected = arenaMyLeagueRankers;
                break;
            case ARENA_RANK_TYPE.ARENA_RANK_MY_FRIEND:
                selected = arenaMyFriendRankers;
                break;
            case ARENA_RANK_TYPE.ARENA_RANK_ALL:
                selected = arenaAllRankers;
                break;
            default:
                // The tier boards (LINEN = tier 1 and up) list the overall ranking's players of that tier.
                if (listType >= ARENA_RANK_TYPE.ARENA_RANK_LINEN)
                    selected = arenaAllRankers.Where(v => (int)v.tier == listType - ARENA_RANK_TYPE.ARENA_RANK_LINEN + 1).ToList();
                break;
        }
        // A board that stays null answers null, and so does any type below LINEN that matches no
        // case.
        if (selected == null)
        {
            response(null);
        }
        else if (selected.Count <= page * 10)
        {
            response(null);
        }
        else
        {
            // Pages hold ten players, and page p starts at index 10p. With the 15 friends, page 0
            // gives entries 0 to 9. Page 1 gives the last 5, through Math.Min(10, 15 - 10). Page 2
            // or later answers null above, because 15 is not more than 20.
            var ranged = selected.GetRange(page * 10, Math.Min(10, selected.Count - page * 10));
            response(ranged);
        }
        yield return null;
    }

    /// <summary>
    /// Builds ten new defence records on every call without storing them: names Defence 1 to
    /// Defence 10, level 1 to 59 and score 950 to 9999. Each gets a random Appearance hero as
    /// leader and a tier drawn from 0 up to one less than the ARENA_TIER count. Status is
    /// IN_WAITING or UNDER_ATTACK with equal chance, and battleTime is Now.
    /// </summary>
    public override IEnumerator GetArenaDefenceList(Action<List<ArenaOpponentInformation>> response)
    {
        yield return WaitForRandom();

        CSDataLibrary.CHeroData[] allHeroes = GameDataTable.Instance().GetHeroInfos();
        CSDataLibrary.CHeroData[] shuffled_hero = allHeroes.Where(v => v.Appearance == true).Shuffle().ToArray();

        List<ArenaOpponentInformation> retInfo = new List<ArenaOpponentInformation>();
        for (int i = 0; i < 10; i++)
        {
            ArenaOpponentInformation newUser = new ArenaOpponentInformation { nfguid = i + 1, name = "Defence " + (i + 1), level = UnityEngine.Random.Range(1, 60), score = UnityEngine.Random.Range(950, 10000), leader_vnum = shuffled_hero[UnityEngine.Random.Range(0, shuffled_hero.Length)].vnum, tier = (ARENA_TIER)UnityEngine.Random.Range(0, Enum.GetValues(typeof(ARENA_TIER)).Length), status = (UnityEngine.Random.Range(0, 2) == 0 ? ARENA_BATTLE_STATUS.IN_WAITING : ARENA_BATTLE_STATUS.UNDER_ATTACK), battleTime = UserDataManager.Instance().Now, };

            newUser.win = UnityEngine.Random.Range(0, 99);
            newUser.draw = UnityEngine.Random.Range(0, 99);
            newUser.lose = UnityEngine.Random.Range(0, 99);
            // The guild id and guild info follow the same rule as for the opponents built in
            // GetArenaInfo.
            newUser.guildId = (UtilFunctions.GetRand() >= 0.5f) ? UnityEngine.Random.Range(1, 99999) : 0;
            if (0 < newUser.guildId == true)
            {
                newUser.guildInfo = new FriendGuidlInfo { emblem = UnityEngine.Random.Range(0, 20), name = "테스트길드" + newUser.guildId };
            }
            retInfo.Add(newUser);
        }
        response(retInfo);
    }

    /// <summary>
    /// Makes the one fixed package that refreshed and newly unlocked slots receive: a rare scroll
    /// on display, priced at 10000 gold, with no info. Its package_index of 0 is overwritten by the
    /// callers with the slot's position.
    /// </summary>
    protected ShopItemInformation MakeShopItemInfo()
    {
        ShopItemInformation openedPackage = new ShopItemInformation();
        openedPackage.package_index = 0;
        openedPackage.status = PACKAGE_STATUS_TYPE.DISPLAY;
        openedPackage.package = new ShopPackageInformation();
        openedPackage.package.type = CSDataLibrary.REWARD_TYPE.RARE_SCROLL;
        openedPackage.package.id = 0;
        openedPackage.package.price_type = PACKAGE_PRICE_TYPE.GOLD;
        openedPackage.package.price = 10000;
        openedPackage.package.info = null;

        return openedPackage;
    }   

    /// <summary>
    /// Random.Range with integer bounds excludes the upper bound, so selection is 0 to 3, each with
    /// one chance in four. The results are a hero package, the same hero package marked SOLDOUT, a
    /// normal one-star sword item, or a normal rune. All of them use package id 7500 and price 1000
    /// and leave package_index for the caller.
    /// </summary>
    protected ShopItemInformation MakeRandomShopItemInfo()
    {
        int selection = UnityEngine.Random.Range(0, 4);
        switch(selection)
        {
            case 0:
                return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.HERO,
                        id = 7500,
                        price = 1000,
                    },
                };
            case 1:
                return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.HERO,
                        id = 7500,
                        price = 1000,
                    },
                    status = PACKAGE_STATUS_TYPE.SOLDOUT,
                }; 
            case 2:
                return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.ITEM,
                        id = 7500,
                        price = 1000,
                        info = new ShopPackageItemInformation()
                        {
                            grade = CSDataLibrary.ITEM_GRADE.NORMAL.ToString(),
                            star_rate = 1,
                            level = 1,
                            itemType = CSDataLibrary.ITEM_TYPE.SWORD.ToString(),
                            main_stat = CSDataLibrary.ITEM_STAT.AtkPoint.ToString(),
                            main_value = 100,
                            set_type = CSDataLibrary.ITEM_SET.SetATK.ToString(),
                            opt1_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt2_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt3_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt4_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                        },
                    },
                };
            case 3:
                return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.RUNE,
                        id = 7500,
                        price = 1000,
                        info = new ShopPackageItemInformation()
                        {
                            grade = CSDataLibrary.RUNE_GRADE.NORMAL.ToString(),                            
                            level = 1,
                            itemType = CSDataLibrary.RUNE_TYPE.Rune2.ToString(),
                            main_stat = CSDataLibrary.RUNE_STAT.AtkPoint.ToString(),
                            main_value = 100,
                            opt1_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt2_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt3_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt4_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                        },
                    },
                };
            case 4: return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.RUNE,
                        id = 7500,
                        price = 1000,
                        info = new ShopPackageItemInformation()
                        {
                            grade = CSDataLibrary.RUNE_GRADE.NORMAL.ToString(),
                            
                            level = 1,
                            itemType = CSDataLibrary.RUNE_TYPE.Rune10.ToString(),
                            main_stat = CSDataLibrary.RUNE_STAT.ITEMUpgrade.ToString(),
                            main_value = 5,
                            opt1_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt2_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt3_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                            opt4_stat = CSDataLibrary.ITEM_STAT.NONE.ToString(),
                        },
                    },
                };
            default:
                return new ShopItemInformation()
                {
                    package = new ShopPackageInformation()
                    {
                        type = CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL,
                        id = 7500,
                        price = 1000,
                    },
                };
        }
    }

    /// <summary>
    /// The list is built only while shopPackageList is null. Indexes 0 to shopPackageListMaxSlot -
    /// 1 get random packages and the rest up to index 11 get LOCKED hero packages, so 4 open slots
    /// give 4 random and 8 locked entries. Each entry's package_index equals its position. The time
    /// handed back is Now plus six hours, even for a list built earlier.
    /// </summary>
    public override IEnumerator GetShopPackageList(Action<DateTime, List<ShopItemInformation>> response)
    {
        yield return WaitForRandom();

        if (shopPackageList == null)
        {
            shopPackageList = new List<ShopItemInformation>();

            {
                for (int i = 0; i < shopPackageListMaxSlot; i++)
                {
                    var item = MakeRandomShopItemInfo();
                    item.package_index = shopPackageList.Count;
                    shopPackageList.Add(item);
                }
            }

            {
                for (int i = shopPackageListMaxSlot; i < 12; i++)
                {
                    var item = new ShopItemInformation()
                    {
                        package = new ShopPackageInformation()
                        {
                            type = CSDataLibrary.REWARD_TYPE.HERO,
                            id = 7500,
                            price = 1000,
                        },
                        status = PACKAGE_STATUS_TYPE.LOCKED,

                    };

                    item.package_index = shopPackageList.Count;
                    shopPackageList.Add(item);
                }
            }
        }

        response(this.Now + new System.TimeSpan(6, 0, 0), shopPackageList);
    }
    public override IEnumerator BuyShopItem(int package_index)
    {
        yield return WaitForRandom();

        // An index at or past the end stops the coroutine and leaves the list as it was. Otherwise
        // the entry is marked SOLDOUT in place, and there is no callback.
        if (shopPackageList.Count <= package_index) yield break;

        var package = shopPackageList[package_index];
        package.status = PACKAGE_STATUS_TYPE.SOLDOUT;
    }
    public override IEnumerator RefreshShopItems(Action<DateTime, List<ShopItemInformation>> response)
    {
        yield return WaitForRandom();

        // The unlocked slots are dealt anew; the locked ones stay, so the list keeps its 12 entries for ShopUnlockSlot.
        List<ShopItemInformation> locked = shopPackageList.GetRange(shopPackageListMaxSlot, shopPackageList.Count - shopPackageListMaxSlot);
        shopPackageList = new List<ShopItemInformation>();

        for (int i = 0; i < shopPackageListMaxSlot; i++)
        {
            // Every open slot after a refresh gets the same fixed MakeShopItemInfo package,
            // indexed by its position.
            var item = MakeShopItemInfo();
            item.package_index = shopPackageList.Count;
            shopPackageList.Add(item);
        }
        // The locked entries keep their earlier package_index values, which still match their
        // positions, since the open part is rebuilt at the same length.
        shopPackageList.AddRange(locked);

        response(this.Now + new System.TimeSpan(6, 0, 0), shopPackageList);
    }

    /// <summary>
    /// Opens the next slot: shopPackageListMaxSlot rises by one, and the entry at the new last open
    /// index, which was a locked one, is replaced with a fresh MakeShopItemInfo package. Going from
    /// 4 to 5 open slots replaces entry 4. The list must already hold that index, which a list
    /// built by GetShopPackageList does up to 12 open slots.
    /// </summary>
    public override IEnumerator ShopUnlockSlot(Action<ShopItemInformation> response)
    {
        yield return WaitForRandom();

        shopPackageListMaxSlot += 1;

        var item = MakeShopItemInfo();
        item.package_index = shopPackageListMaxSlot - 1;

        shopPackageList[item.package_index] = item;
        response(item);
    }

    /// <summary>
    /// Rebuilds the world gacha from the table's products for gacha 1. Each product starts with its
    /// worldValue as its remaining count and an empty winner list. refreshTime and redrawTime are
    /// set to Now, and a draw is priced at 300 cash.
    /// </summary>
    void CreateWorldGachaProducts()
    {
        var productInfos = new List<WorldGachaProductInformation>();

        var productDatas = GameDataTable.Instance().GetWorldGachaProductDatas(1);
        foreach (var productData in productDatas)
        {
            productInfos.Add(new WorldGachaProductInformation
            {
                shop_type = productData.shopType,
                count = productData.worldValue,
                list = new List<WorldGachaProductInformation.WinnerData>(),
            });
        }

        this.worldGachaInfo = new WorldGachaInformation
        {
            id = 1,
            refreshTime = Now,
            redrawTime = Now,
            productInfos = productInfos,
            priceType = "cash",
            price = 300,
        };
    }

    /// <summary>
    /// Reports whether the product with shop_type 1 has no count left, which is the test
    /// DrawWorldGacha and GetWorldGachaInfo use to restock the pool. Throws when no product has
    /// shop_type 1.
    /// </summary>
    bool IsEmptyWorldGachaFirstPrizePool() {

        var firstPrize = this.worldGachaInfo.productInfos.Find(info => info.shop_type == 1);
        if (firstPrize != null)
            return firstPrize.count == 0;

        throw new Exception();
    }

    /// <summary>
    /// Creates the gacha on first use. It rebuilds it once the shop_type 1 product is used up and
    /// Now has passed refreshTime. After that, whenever Now has reached refreshTime,
    /// Random.Range(0, 20) &lt; 7 gives a 7 in 20 chance of one draw for a generated winner. Counts
    /// can therefore fall between the player's own draws.
    /// </summary>
    public override IEnumerator GetWorldGachaInfo(Action<WorldGachaInformation> response)
    {
        yield return WaitForRandom();

        if (this.worldGachaInfo == null)
        {
            CreateWorldGachaProducts();
        }
        else if (IsEmptyWorldGachaFirstPrizePool() && Now > this.worldGachaInfo.refreshTime)
        {
            CreateWorldGachaProducts();
        }

        if (Now >= this.worldGachaInfo.refreshTime && UnityEngine.Random.Range(0, 20) < 7)
        {
            DrawWorldGacha(this.worldGachaInfo.id, true);
        }

        response(this.worldGachaInfo);
    }

    /// <summary>
    /// Picks a product weighted by its remaining count. index is the running total as the list is
    /// walked, and the first product whose total exceeds randomValue is chosen and loses one count.
    /// With counts 1, 3 and 6 the sum is 10, and randomValue 0 picks the first product, 1 to 3 the
    /// second, and 4 to 9 the third. When every count is 0, no product qualifies and the method
    /// throws.
    /// </summary>
    private int DrawWorldGacha(int id, bool byRandom)
    {
        int prizeCountSum = this.worldGachaInfo.productInfos.Sum(info => info.count);
        int randomValue = UnityEngine.Random.Range(0, prizeCountSum);

        int selected = -1;
        int index = 0;
        foreach (var info in this.worldGachaInfo.productInfos)
        {
            index += info.count;
            if (randomValue < index)
            {
                --info.count;
                
                // The leader lookup runs for generated draws too, so userinfo.leaderHeroID must be
                // a key of charInfo whenever a product is drawn.
                var charInformation = charInfo[this.userinfo.leaderHeroID];
                info.list.Add(
                    byRandom ?
                    new WorldGachaProductInformation.WinnerData()
                    {
                        nId = 10000,
                        name = "noname",
                        level = 22,
                        leader_vnum = 139302,
                    } :
                    new WorldGachaProductInformation.WinnerData()
                    {
                        nId = this.userinfo.nfguid,
                        name = this.userinfo.username,
                        level = this.userinfo.level,
                        leader_vnum = charInformation.vnum,
                        leader_cnum = charInformation.cnum
                    });

                selected = info.shop_type;
                break;
            }
        }
        if (selected == -1) throw new System.Exception("No drawn world gacha..?");

        GameDataTable.CWorldGachaProductData worldGachaProductData = GameDataTable.Instance().GetWorldGachaProductData(1, selected);

        // Only the player's own draws are charged. The price doubles after each paid draw, and
        // after three paid draws the fourth is free and resets freeCount. Starting at 300, the
        // player pays 300, 600 and 1200, then draws free, and the price stays at 2400.
        if (byRandom == false)
        {
            if (this.worldGachaInfo.freeCount == 3)
            {
                this.worldGachaInfo.freeCount = 0;
            }
            else
            {
                this.userinfo.cash -= this.worldGachaInfo.price;
                this.worldGachaInfo.price *= 2;
                this.worldGachaInfo.freeCount += 1;
            }
            // Player draws set redrawTime from the gacha's cooldown seconds in the table, and
            // generated draws leave it unchanged.
            this.worldGachaInfo.redrawTime = Now.AddSeconds((double)GameDataTable.Instance().GetGachaCoolSec(this.worldGachaInfo.id));
        }

        // Emptying the shop_type 1 product, by either kind of draw, sets refreshTime the table's
        // renewal minutes ahead. GetWorldGachaInfo rebuilds the products once Now passes that
        // time.
        if (IsEmptyWorldGachaFirstPrizePool())
        {
            this.worldGachaInfo.refreshTime = Now.AddMinutes((double)GameDataTable.Instance().GetRenewalCoolMin(this.worldGachaInfo.id));
        }

        return selected;
    }

    /// <summary>
    /// Runs GetWorldGachaInfo first, so the pool is created or restocked and may take a generated
    /// draw. While Now is still before refreshTime, it shows a message box and ends without calling
    /// response. Otherwise it draws for the player, creates the reward from the drawn product's
    /// table row, and passes the product's shop_type to response.
    /// </summary>
    public override IEnumerator DrawWorldGacha(int id, Action<int> response)
    {
        yield return StartCoroutine(GetWorldGachaInfo(delegate (WorldGachaInformation r) { }));
        if (Now < this.worldGachaInfo.refreshTime)
        {
            yield return MessageBox.ShowOk("상품 재입고 중입니다.", delegate(bool b) { }, null, 10000);
            yield break;
        }

        int selectedId = DrawWorldGacha(this.worldGachaInfo.id, false);
        GameDataTable.CWorldGachaProductData gachaProductData = GameDataTable.Instance().GetWorldGachaProductData(this.worldGachaInfo.id, selectedId);
        // The prize is given as the screen's reward popup reads it.
        CreateReward(gachaProductData.rewardType, gachaProductData.RewardValue0, gachaProductData.rewardOption2);

        response(selectedId);
    }

    /// <summary>
    /// Answers with the names of all recorded winners of the product with that shop_type, in draw
    /// order. Throws when no product has that shop_type, and needs worldGachaInfo to exist.
    /// </summary>
    public override IEnumerator GetAllWorldGachaWinnersName(int id, int shopType, Action<List<string>> response)
    {
        yield return WaitForRandom();

        var productInfo = this.worldGachaInfo.productInfos.Find(info => info.shop_type == shopType);
        if (productInfo != null)
        {
            response(productInfo.list.Select(info => info.name).ToList());
            yield break;
        }

        throw new System.Exception();
    }

    /// <summary>
    /// Spends mileage points by the user's current grade and answers true: 1000 for RARE, 4000 for
    /// HERO and 7000 for LEGEND. The NULL grade answers false and spends nothing. MILEAGE_GRADE
    /// itself is not changed here.
    /// </summary>
    public override IEnumerator MileageGoodGet(Action<bool> response)
    {
        yield return WaitForRandom();

        if (userinfo.MILEAGE_GRADE == MileageData.REWARD_GRADE.NULL)
            response(false);
        else if (userinfo.MILEAGE_GRADE == MileageData.REWARD_GRADE.RARE)
        {
            userinfo.MileagePoint -= 1000;
            response(true);
        }
        else if (userinfo.MILEAGE_GRADE == MileageData.REWARD_GRADE.HERO)
        {
            userinfo.MileagePoint -= 4000;
            response(true);
        }
        else if (userinfo.MILEAGE_GRADE == MileageData.REWARD_GRADE.LEGEND)
        {
            userinfo.MileagePoint -= 7000;
            response(true);
        }
    }


    /// <summary>
    /// Builds partyInfo only while it is null, so later changes survive further calls. It creates
    /// empty arena defence and guild arena defence containers. The dungeon party at index 0 is made
    /// from the ids of the first two heroes in charInfo's value order, and LAST_ACTIVE_PARTY at
    /// index 0 is constructed from that dungeon party. charInfo must hold at least two heroes.
    /// </summary>
    public override IEnumerator GetPartyInfo()
    {
        yield return WaitForRandom();
        if (partyInfo == null)
        {
            partyInfo = new Dictionary<PARTY_TYPE, Dictionary<int, Party>>();
            partyInfo[PARTY_TYPE.ARENA_DEFENCE] = new Dictionary<int, Party>();
            partyInfo[PARTY_TYPE.DUNGEON] = new Dictionary<int, Party>();
            partyInfo[PARTY_TYPE.GUILD_ARENA_DEFENCE] = new Dictionary<int, Party>();
            Dictionary<int, Party> partyContainer = partyInfo[PARTY_TYPE.DUNGEON];
            CharacterInformation[] heroes = charInfo.Values.ToArray();
            partyContainer.Add(0, new Party(0, heroes[0].id, heroes[1].id, 0, 0, 0, 0, 0, 0));
            partyInfo[PARTY_TYPE.LAST_ACTIVE_PARTY] = new Dictionary<int, Party>();
            partyInfo[PARTY_TYPE.LAST_ACTIVE_PARTY].Add(0, new Party(partyContainer[0]));
        }
    }

    public override IEnumerator GetTargetPartyInfo(PARTY_TYPE type, long target, int max_idx, Action<Party[], Dictionary<long, CharacterInformation>> onResponse)
    {
        yield return WaitForRandom();
        // The player's own saved parties of that type answer for the player; any other player shows
        // the defence party the arena opponents have here.
        if (target == userinfo.nfguid)
        {
            // Exactly max_idx parties come back, one for each index from 0, together with all of
            // charInfo. An index with no saved party gets an empty new Party.
            List<Party> parties = new List<Party>();
            for (int i = 0; i < max_idx; i++)
                parties.Add(partyInfo.ContainsKey(type) && partyInfo[type].ContainsKey(i) ? partyInfo[type][i] : new Party());
            onResponse(parties.ToArray(), charInfo);
        }
        else
            yield return StartCoroutine(GetArenaOpponentPartyInfo(target, (Party party, Dictionary<long, CharacterInformation> heroes) => { onResponse(new Party[] { party }, heroes); }));
    }

    /// <summary>
    /// Creates the inner dictionary for a type on first use, then adds or overwrites the Party
    /// passed in at idx. Needs partyInfo to exist, as GetPartyInfo makes it.
    /// </summary>
    public override IEnumerator SetParty(PARTY_TYPE type, int idx, Party party)
    {
        yield return WaitForRandom();
        if ( partyInfo.ContainsKey(type) == false)
            partyInfo.Add(type, new Dictionary<int, Party>());
        if ( partyInfo[type].ContainsKey(idx) == false )
            partyInfo[type].Add(idx,party);
        else
            partyInfo[type][idx] = party;
    }



    /// <summary>
    /// Fills questInfos only while it is empty, with one entry per quest table row and ids 1, 2, 3
    /// and on in table order. Each entry starts COMPLETED, with its count equal to the required
    /// count. The flags are loaded on every call. A quest whose id is missing from the new-flag set
    /// gets bNew, and one whose id is in the first-view list gets FirstClearView. This method only
    /// sets these flags to true.
    /// </summary>
    public override IEnumerator GetQuestInfo()
    {
        yield return WaitForRandom();
        var datas = GameDataTable.Instance().GetQuestDatas();

        long count = 1;
        if (questInfos.Count == 0 )
        {
            foreach (var data in datas)
            {
                QuestInformation info = new QuestInformation();
                info.id = count++;
                info.proto_id = data.id;
                info.count = data.require_cnt;
                info.status = QUEST_STATUS.COMPLETED;
                if( questInfos.ContainsKey(info.id) )
                    Debug.LogError("Already exists in the questInfos: " + info.id);
                else
                    questInfos.Add(info.id, info);
            }
        }

        // First clear정보
        LoadQuestNewFlag();
        LoadQusetFirstArr();

        HashSet<long> QuestNewFlagList = GetQuestNewFlag();
        foreach (var v in questInfos.Values)
        {
            if (QuestNewFlagList.Contains(v.id) == false)
            {
                v.bNew = true;
            }
        }

        // FirstClear
        List<long> QusetFirstList = GetQuestFirstView();
        foreach (var v in questInfos.Values)
        {
            if (QusetFirstList.Contains(v.id) == true)
            {
                v.FirstClearView = true;
            }
        }

        // 축제 정보
        FestivalInformation Info = new FestivalInformation();
        // The festival is replaced on every call. It runs fourteen days from Now and myDate is
        // also Now, so its dates move forward with each quest request.
        Info.name = "RAMIE FESTIVAL";
        Info.startDate = this.Now;
        Info.endDate = this.Now.AddDays(14.0);
        Info.myDate = this.Now;
        this.FESTIVAL_INFO = Info;        
    }
}
