/*
 * Implements guild, tower, culvert, guild auction, guild storehouse, challenge event and guild
 * raid ranking requests locally. Responses are built from UnityEngine.Random values and fixed
 * entries, and each method reports its result through its callback. Many methods first yield
 * WaitForRandom, and some first wait for GetGameFriendList or GetGuildInfo before reading their
 * results. Several methods share state kept on the manager: auctionInfo, wareHouseItemInfo,
 * requestedItemList, towerOfExamInfos and userinfo.cash. OpenGuildAuction has to run before the
 * tender and send requests, and GetGuildWareHouseItems has to run before the storehouse request
 * methods, or those methods find nothing to work on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CryptoTools;
using LitJson;
using UnityEngine;

public partial class UserDataManagerStandalone : UserDataManager
{
    #region guild

    /// <summary>
    /// Produces 50 history rows, all stamped with the same current time. Each row has the same two
    /// user strings and a type taken from enum values 0 to 4, because the integer overload of
    /// Random.Range excludes its upper bound.
    /// </summary>
    public override IEnumerator GetGuildHistroy(Action<List<GuildHistory>> onResponse)
    {
        yield return WaitForRandom();
        var histroy = new List<GuildHistory>();
        // The count is fixed at 50, so callers always receive exactly 50 rows.
        for (int i = 0; i < 50; ++i)
        {
            GuildHistory action = new GuildHistory();
            action.date = Instance().Now;
            // The random integer is cast straight to GuildHistory.Type, so this relies on the enum
            // having members at values 0 through 4.
            action.type = (GuildHistory.Type) UnityEngine.Random.Range(0, 5);
            action.user1 = "유저1";
            action.user2 = "유저2";
            histroy.Add(action);
        }
        // The callback is invoked without a null check, so a caller has to pass a non-null
        // onResponse.
        onResponse.Invoke(histroy);
    }

    /// <summary>
    /// Returns six reward history rows. The first five are gold rewards with value2 "10", and the
    /// sixth is a single DiscardItem row with a cash reward type, which is always added last.
    /// </summary>
    public override IEnumerator GetGuildRewardHistroy(Action<List<GuildHistory>> onResponse)
    {
        yield return WaitForRandom();
        var histroy = new List<GuildHistory>();
        for (int i = 0; i < 5; ++i)
        {
            GuildHistory action = new GuildHistory();
            action.date = Instance().Now;
            // The row type is drawn from Contribute_Time up to but not including RewardGold. With
            // the integer Random.Range, the RewardGold member itself is never picked.
            int begin = (int)GuildHistory.Type.Contribute_Time;
            int end = (int)GuildHistory.Type.RewardGold;
            action.type = (GuildHistory.Type)UnityEngine.Random.Range(begin, end);
            action.user1 = "유저1";
            action.user2 = "유저2";
            action.rewardType = CSDataLibrary.REWARD_TYPE.GOLD;
            action.value0 = string.Empty;
            action.value1 = string.Empty;
            // value0 and value1 are set to empty strings and only value2 carries an amount, so
            // code that reads these rows takes the amount from value2.
            action.value2 = "10";
            histroy.Add(action);
        }
        // The discard row is added after the loop, so it always sits at index 5 of the returned
        // list.
        GuildHistory discardAction = new GuildHistory();
        discardAction.date = Instance().Now;
        discardAction.type = GuildHistory.Type.DiscardItem;
        discardAction.user1 = "유저1";
        discardAction.user2 = "유저2";
        discardAction.rewardType = CSDataLibrary.REWARD_TYPE.CASH;
        discardAction.value0 = string.Empty;
        discardAction.value1 = string.Empty;
        discardAction.value2 = "10";
        histroy.Add(discardAction);
        onResponse.Invoke(histroy);        
    }

    #endregion


    #region tower

    /// <summary>
    /// Builds one FriendStageInfo for each known friend. Each entry gets a random EXAM dungeon id
    /// and a clear time in the past, plus a stage number of 8 or 9 and a reset date one day ahead.
    /// </summary>
    public override IEnumerator GetTowerInfo(Action<TowerInfo> onResponse)
    {
        // friendInfos is read only after the friend list coroutine has completed, so the entries
        // below reflect its result.
        yield return StartCoroutine(GetGameFriendList());
        List<FriendStageInfo> stageInfos = new List<FriendStageInfo>();
        // If there are no friends, or the EXAM dungeon table is null or empty, friendStageInfos
        // ends up as an empty array rather than null.
        if (friendInfos != null)
        {
            var data = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.EXAM);
            if (data != null && 0 < data.Length)
            {
                foreach (var info in friendInfos.Values)
                {
                    stageInfos.Add(new FriendStageInfo()
                    {
                        clearTS = Instance().Now + new TimeSpan(0, UnityEngine.Random.Range(0, -1000), 0, 0),
                        dungeon_id = UtilFunctions.GetRandValue(data).id,
                        friendInfo = info,
                    });
                }
            }
        }
        
        // Random.Range(8, 10) yields 8 or 9 because the upper bound is excluded. resetDate is
        // exactly one day after Now.
        onResponse.Invoke(new TowerInfo()
        {
            no = UnityEngine.Random.Range(8, 10),
            resetDate = Instance().Now + new TimeSpan(1, 0, 0 ,0),
            friendStageInfos = stageInfos.ToArray(),
            act = 1,
        });
    }

    /// <summary>
    /// Ranks every friend, not just one page. Rank numbers start after the earlier pages. For
    /// example, page 2 with limit 10 starts at rank 21, and each friend drawn afterwards takes the
    /// next number.
    /// </summary>
    public override IEnumerator GetTowerRank(int no, int page, int limit, TOWER_RANK_MODE mode, Action<TowerRankInfo[], int> onResponse)
    {
        yield return WaitForRandom();

        yield return StartCoroutine(GetGameFriendList());
        // rankInfos is assigned only when friendInfos is non-null, so the ToArray call below
        // depends on the friend list being present.
        List<TowerRankInfo> rankInfos = null;
        if (rankInfos == null && friendInfos != null)
        {
            // The friend list is copied so that entries can be removed while drawing, without
            // changing friendInfos.
            var friendList = new List<FriendInformation>(friendInfos.Values.ToArray());
            rankInfos = new List<TowerRankInfo>();
            int rank = 1 + (page * limit);

            // Each pass picks a friend at random and then removes it, so every friend appears once
            // and the loop ends when the copy is empty.
            while (0 < friendList.Count)
            {
                int idx = UnityEngine.Random.Range(0, friendList.Count - 1);
                var friend = friendList[idx];
                rankInfos.Add
                (
                    new TowerRankInfo()
                    {
                        rank = rank,
                        worldRank = mode == TOWER_RANK_MODE.GAME ? 0 : UnityEngine.Random.Range(1 + 10 * rank, 11 + (rank + 1)),
                        clearTS = Instance().Now + new TimeSpan(0, UnityEngine.Random.Range(-1000 * rank, -1000 * (rank + 1)), 0 , 0),
                        timespan = UnityEngine.Random.Range(10000 * rank, 10000 * (rank + 1)),
                        friendInfo = friend
                    }
                );
            
                // With rank 21, timespan falls between 210000 and 219999, so later ranks always
                // get larger timespans. worldRank is 0 whenever mode is GAME.
                ++rank;
                friendList.RemoveAt(idx);
            }
        }

        // The second callback argument is the fixed value 5, whatever the number of entries built.
        onResponse(rankInfos.ToArray(), 5);
    }

    /// <summary>
    /// Fills one TowerMyInfo with random values. Each rank field is 0 when GetRand returns below
    /// 0.5 and otherwise falls between 1 and 999.
    /// </summary>
    public override IEnumerator GetTowerMyInfo(Action<TowerMyInfo> onResponse)
    {
        yield return WaitForRandom();
        // Stages fall between 0 and 49. Timespans fall between 1 and 2591999, because 60*60*24*30
        // is 2592000 and that bound is excluded.
        TowerMyInfo myInfo = new TowerMyInfo()
        {
            clearRank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
            clearStage = UnityEngine.Random.Range(0, 50),
            clearTimespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
            highestRank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
            highestStage = UnityEngine.Random.Range(0, 50),
            highestTimespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
        };

        onResponse.Invoke(myInfo);       
    }

    /// <summary>
    /// Returns limit history entries numbered in sequence from no. For example, no 5 with limit 3
    /// gives 5, 6 and 7. A limit of zero or below gives an empty array.
    /// </summary>
    public override IEnumerator GetTowerHistory(int no, int limit, Action<TowerHistoryInfo[]> onResponse)
    {
        yield return WaitForRandom();
        List<TowerHistoryInfo> info = new List<TowerHistoryInfo>();

        for (int i = 0; i < limit; ++i)
        {
            info.Add
            (
                new TowerHistoryInfo()
                {
                    no = no + i,
                    rank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
                    stage = UnityEngine.Random.Range(1, 49),
                    timespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
                }
            );
        }

        onResponse.Invoke(info.ToArray());        
    }

    /// <summary>
    /// Builds the same TowerInfo shape as GetTowerInfo and uses the same EXAM dungeon table. The
    /// friend entries, the 8 or 9 stage number and the one-day reset come from the same code path.
    /// </summary>
    public override IEnumerator GetTowerHardInfo(Action<TowerInfo> onResponse)
    {
        yield return StartCoroutine(GetGameFriendList());
        List<FriendStageInfo> stageInfos = new List<FriendStageInfo>();
        if (friendInfos != null)
        {
            var data = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.EXAM);
            if (data != null && 0 < data.Length)
            {
                foreach (var info in friendInfos.Values)
                {
                    stageInfos.Add(new FriendStageInfo()
                    {
                        clearTS = Instance().Now + new TimeSpan(0, UnityEngine.Random.Range(0, -1000), 0, 0),
                        dungeon_id = UtilFunctions.GetRandValue(data).id,
                        friendInfo = info,
                    });
                }
            }
        }
        
        onResponse.Invoke(new TowerInfo()
        {
            no = UnityEngine.Random.Range(8, 10),
            resetDate = Instance().Now + new TimeSpan(1, 0, 0 ,0),
            friendStageInfos = stageInfos.ToArray(),
            act = 1,
        });
    }

    /// <summary>
    /// Fills one TowerMyInfo in the same way as GetTowerMyInfo. Each rank is 0 about half the time,
    /// and stages and timespans use the same ranges.
    /// </summary>
    public override IEnumerator GetTowerHardMyInfo(Action<TowerMyInfo> onResponse)
    {
        yield return WaitForRandom();
        TowerMyInfo myInfo = new TowerMyInfo()
        {
            clearRank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
            clearStage = UnityEngine.Random.Range(0, 50),
            clearTimespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
            highestRank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
            highestStage = UnityEngine.Random.Range(0, 50),
            highestTimespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
        };

        onResponse.Invoke(myInfo);       
    }

    /// <summary>
    /// Returns limit entries numbered sequentially from no, with the same ranges as
    /// GetTowerHistory.
    /// </summary>
    public override IEnumerator GetTowerHardHistory(int no, int limit, Action<TowerHistoryInfo[]> onResponse)
    {
        yield return WaitForRandom();
        List<TowerHistoryInfo> info = new List<TowerHistoryInfo>();

        for (int i = 0; i < limit; ++i)
        {
            info.Add
            (
                new TowerHistoryInfo()
                {
                    no = no + i,
                    rank = UtilFunctions.GetRand() < 0.5f ? 0 : UnityEngine.Random.Range(1, 1000),
                    stage = UnityEngine.Random.Range(1, 49),
                    timespan = UnityEngine.Random.Range(1, 60 * 60 * 24 * 30),
                }
            );
        }

        onResponse.Invoke(info.ToArray());        
    }

    /// <summary>
    /// Ranks all friends in random order, starting at 1 + page * limit, as GetTowerRank does.
    /// worldRank is 0 in GAME mode, and the count reported to the callback is the fixed value 5.
    /// </summary>
    public override IEnumerator GetTowerHardRank(int no, int page, int limit, TOWER_RANK_MODE mode, Action<TowerRankInfo[], int> onResponse)
    {
        yield return WaitForRandom();

        yield return StartCoroutine(GetGameFriendList());
        List<TowerRankInfo> rankInfos = null;
        if (rankInfos == null && friendInfos != null)
        {
            var friendList = new List<FriendInformation>(friendInfos.Values.ToArray());
            rankInfos = new List<TowerRankInfo>();
            int rank = 1 + (page * limit);

            while (0 < friendList.Count)
            {
                int idx = UnityEngine.Random.Range(0, friendList.Count - 1);
                var friend = friendList[idx];
                rankInfos.Add
                (
                    new TowerRankInfo()
                    {
                        rank = rank,
                        worldRank = mode == TOWER_RANK_MODE.GAME ? 0 : UnityEngine.Random.Range(1 + 10 * rank, 11 + (rank + 1)),
                        clearTS = Instance().Now + new TimeSpan(0, UnityEngine.Random.Range(-1000 * rank, -1000 * (rank + 1)), 0 , 0),
                        timespan = UnityEngine.Random.Range(10000 * rank, 10000 * (rank + 1)),
                        friendInfo = friend
                    }
                );
            
                ++rank;
                friendList.RemoveAt(idx);
            }
        }

        onResponse(rankInfos.ToArray(), 5);
    }

    /// <summary>
    /// Rebuilds the exam tower progress in towerOfExamInfos from the full dungeon table and always
    /// reports success. Stages marked HARD come back not cleared with rank mode on, and stages of
    /// every other difficulty come back cleared.
    /// </summary>
    public override IEnumerator GetHardTowerReset(Action<bool> onResponse)
    {
        yield return WaitForRandom();
        // The reset costs the 100 cash TowerScript checks for before asking.
        userinfo.cash -= 100;
        {
            var container = towerOfExamInfos;
            // The container is cleared first so that stage keys left from an earlier reset do not
            // make the Add calls below throw.
            container.Clear();
            WorldDungeonRewardData[] dungeons = GameDataTable.Instance().GetAllDungeonInfo();
            foreach( WorldDungeonRewardData dungeon in dungeons )
            {
                // Only EXAM world dungeons are kept. Every other world is skipped.
                if( dungeon.world != WORLD_TYPE.EXAM )
                    continue;
                    
                // The key groups stages by world, act and difficulty. For example, act 2 at HARD
                // gives "EXAM_2_HARD", and all stages of that act and difficulty share one
                // ActInfo.
                string key = dungeon.world.ToString() + "_" + dungeon.act.ToString()+ "_"+ dungeon.difficulty.ToString();

                ActInfo actInfo = null;
                    
                // The first dungeon seen for a key creates its ActInfo and stage dictionary, and
                // later dungeons with the same key add to that same one.
                if( container.ContainsKey(key) )
                {
                    actInfo = container[key];
                }
                else
                {
                    actInfo = new ActInfo();
                    actInfo.stageInfos = new Dictionary<string, StageInfo>();
                    container.Add(key, actInfo);
                }

                // Dictionary.Add throws if the table lists the same stage twice under one key, so
                // the stage numbers have to be unique within each act and difficulty.
                if (dungeon.difficulty == DUNGEON_DIFFICULTY.HARD)
                {
                    actInfo.stageInfos.Add
                        (
                            dungeon.stage.ToString(),
                            new StageInfo()
                            {
                            clearTS = Instance().Now,
                            openDate = Instance().Now,
                            closeDate = new DateTime( Instance().Now.Ticks + TimeSpan.FromHours(1).Ticks),
                            lastPlayTime = UnityEngine.Random.Range(0, 1000),
                            bestPlayTime = UnityEngine.Random.Range(0, 1000),
                            useRankMode = true,
                            }
                        );
                }
                else
                {
                    actInfo.stageInfos.Add
                        (
                            dungeon.stage.ToString(),
                            new StageInfo()
                            {
                            clear = true,
                            clearTS = Instance().Now,
                            openDate = Instance().Now,
                            closeDate = new DateTime( Instance().Now.Ticks + TimeSpan.FromHours(1).Ticks),
                            lastPlayTime = UnityEngine.Random.Range(0, 1000),
                            bestPlayTime = UnityEngine.Random.Range(0, 1000),
                            }
                        );
                }
            }
        }
        
        // The callback receives true on every path that reaches this line.
        onResponse.Invoke(true);        
    }

    #endregion


    #region culvert

    /// <summary>
    /// Reports a culvert state that resets one day from now with openWeek set to -1. The callback
    /// runs before the first yield, so it fires on the first step of the coroutine.
    /// </summary>
    public override IEnumerator GetCulvertInfo(Action<CulvertInfo> onResponse)
    {
        onResponse.Invoke
        (
            new CulvertInfo()
            {
                resetDate = Instance().Now + new TimeSpan(1, 0, 0 , 0),
                openWeek = -1,
            }
        );
        yield return null;
    }

    /// <summary>
    /// Takes 300 from userinfo.cash and reports true, both before the coroutine yields.
    /// </summary>
    public override IEnumerator CulvertReset(Action<bool> onResponse)
    {
        userinfo.cash -= 300;
        onResponse.Invoke(true);
        yield return null;
    }

    #endregion


    #region

    /// <summary>
    /// Ignores guild_id and bFree and immediately reports true.
    /// </summary>
    public override IEnumerator SetGuildJoinType(long guild_id, bool bFree, Action<bool> response)
    {
        response.Invoke(true);
        yield return null;
    }

    #endregion

    #region guild auction & guildWareHouse

    /// <summary>
    /// Replaces auctionInfo with a new auction each time it is called, so tender and send marks
    /// from an earlier auction are lost. The new auction has random ticket and storehouse counts
    /// and a fixed set of items.
    /// </summary>
    public override IEnumerator OpenGuildAuction(Action<GuildAuctionInfo> onResponse)
    {
        auctionInfo = new GuildAuctionInfo();
        // Ticket and send counts come from Random.Range(0, 3), so each one starts at 0, 1 or 2.
        auctionInfo.tenderTicketCount = UnityEngine.Random.Range(0, 3);
        auctionInfo.guildWareHouseCount = UnityEngine.Random.Range(0, 30);
        auctionInfo.tenderTicketCount = UnityEngine.Random.Range(0, 3);
        auctionInfo.sendWareHouseCount = UnityEngine.Random.Range(0, 3);
        auctionInfo.guildAuctionItems = new List<GuildAuctionItem>();

        GuildAuctionItem item = new GuildAuctionItem();
        // Ids are random between 0 and 9999, so two items can share an id. The lookups in the
        // request methods then act on the first match only.
        item.id = UnityEngine.Random.Range(0, 10000);
        item.reward = CSDataLibrary.REWARD_TYPE.ITEM;
        item.value0 = "NONE";
        item.value1 = "10102";
        item.value2 = "1";
        item.isSendWareHouse = false;
        item.isTender = false;
        // The starting bidder lists hold 7, 2 and 3 names for the item, key and hero entries. The
        // cash entry starts with an empty list.
        item.tenderConditionNameList = new List<string>();
        item.tenderConditionNameList.Add("입찰인 1");
        item.tenderConditionNameList.Add("입찰인 2");
        item.tenderConditionNameList.Add("입찰인 3");
        item.tenderConditionNameList.Add("입찰인 4");
        item.tenderConditionNameList.Add("입찰인 5");
        item.tenderConditionNameList.Add("입찰인 6");
        item.tenderConditionNameList.Add("입찰인 7");
        auctionInfo.guildAuctionItems.Add(item);



        item = new GuildAuctionItem();
        item.id = UnityEngine.Random.Range(0, 10000);
        item.reward = CSDataLibrary.REWARD_TYPE.KEY;
        item.value0 = "0";
        item.value1 = "0";
        item.value2 = "40";
        item.isSendWareHouse = false;
        item.isTender = false;
        item.tenderConditionNameList = new List<string>();
        item.tenderConditionNameList.Add("입찰인 1");
        item.tenderConditionNameList.Add("입찰인 2");
        auctionInfo.guildAuctionItems.Add(item);        

        item = new GuildAuctionItem();
        item.id = UnityEngine.Random.Range(0, 10000);
        item.reward = CSDataLibrary.REWARD_TYPE.HERO;
        item.value0 = "802400";
        item.value1 = "3";
        item.value2 = "1";
        item.isSendWareHouse = false;
        item.isTender = false;
        item.tenderConditionNameList = new List<string>();
        item.tenderConditionNameList.Add("입찰인 1");
        item.tenderConditionNameList.Add("입찰인 2");
        item.tenderConditionNameList.Add("입찰인 3");
        auctionInfo.guildAuctionItems.Add(item);        

        item = new GuildAuctionItem();
        item.id = UnityEngine.Random.Range(0, 10000);
        item.reward = CSDataLibrary.REWARD_TYPE.RARE_SCROLL;
        item.value0 = "0";
        item.value1 = "0";
        item.value2 = "1";
        item.isSendWareHouse = false;
        item.isTender = false;
        item.tenderConditionNameList = new List<string>();
        item.tenderConditionNameList.Add("입찰인 1");

        item = new GuildAuctionItem();
        item.id = UnityEngine.Random.Range(0, 10000);
        item.reward = CSDataLibrary.REWARD_TYPE.CASH;
        item.value0 = "0";
        item.value1 = "0";
        item.value2 = "30";
        item.isSendWareHouse = false;
        item.isTender = false;
        item.tenderConditionNameList = new List<string>();        
        // Only the entries passed to guildAuctionItems.Add are part of the auction that callers
        // see.
        auctionInfo.guildAuctionItems.Add(item);  
        
        // onResponse is null-checked here, unlike the tender and send methods, which call it
        // directly.
        if (onResponse != null)
        {
            onResponse(auctionInfo);
        }

        yield return null;
    }

    /// <summary>
    /// Marks one auction item as tendered and spends a ticket, then returns the whole auction. If
    /// no auction is open, it returns null. An unknown id or an item that is already tendered
    /// leaves the auction unchanged, but it is still returned.
    /// </summary>
    public override IEnumerator RequestGuildTenderItem(long itemID, Action<GuildAuctionInfo> onResponse)
    {
        if (auctionInfo != null)
        {
            GuildAuctionItem item = null;
            // The linear search stops at the first item whose id matches.
            for (int i = 0; i < auctionInfo.guildAuctionItems.Count; ++i)
            {
                if (auctionInfo.guildAuctionItems[i].id == itemID)
                {
                    item = auctionInfo.guildAuctionItems[i];
                    break;
                }
            }
            if (item != null)
            {
                if (!item.isTender)
                {
                    item.isTender = true;
                    // The bidder name added is the operating system user name from
                    // System.Environment.UserName.
                    item.tenderConditionNameList.Add(System.Environment.UserName);
                    auctionInfo.tenderTicketCount = auctionInfo.tenderTicketCount - 1;
                    // The ticket count is clamped at zero. One ticket becomes 0, and zero tickets
                    // would become -1 but is reset to 0.
                    if (auctionInfo.tenderTicketCount <= 0)
                    {
                        auctionInfo.tenderTicketCount = 0;
                    }
                }
            }
            onResponse.Invoke(auctionInfo);
        }
        else
        {
            onResponse.Invoke(null);
        }
        yield return null;
    }

    /// <summary>
    /// Moves an auction item to the storehouse. If the item was tendered, the tender is cancelled
    /// first and its ticket is refunded. Unknown ids leave the auction as it is, and a missing
    /// auction yields null.
    /// </summary>
    public override IEnumerator RequestSendGuildWareHouseItem(long itemID, Action<GuildAuctionInfo> onResponse)
    {
        if (auctionInfo != null)
        {
            GuildAuctionItem item = null;
            for (int i = 0; i < auctionInfo.guildAuctionItems.Count; ++i)
            {
                if (auctionInfo.guildAuctionItems[i].id == itemID)
                {
                    item = auctionInfo.guildAuctionItems[i];
                    break;
                }
            }
            if (item != null)
            {
                // A refund is capped at 3 tickets. Two tickets become 3, and three tickets would
                // become 4 but are clamped back to 3. The bidder name added earlier stays in
                // tenderConditionNameList.
                if(item.isTender == true)
                {
                    item.isTender = false;
                    auctionInfo.tenderTicketCount = auctionInfo.tenderTicketCount + 1;
                    if(auctionInfo.tenderTicketCount >= 3)
                    {
                        auctionInfo.tenderTicketCount = 3;
                    }
                }
                // An item already sent does not use another send, so calling this twice for the
                // same id decrements sendWareHouseCount only once.
                if(item.isSendWareHouse == false)
                {
                    item.isSendWareHouse = true;
                    auctionInfo.sendWareHouseCount = auctionInfo.sendWareHouseCount - 1;
                    // sendWareHouseCount is clamped at zero, the same way the ticket count is
                    // clamped when tendering.
                    if(auctionInfo.sendWareHouseCount < 0)
                    {
                        auctionInfo.sendWareHouseCount = 0;
                    }
                }                  
            }
            onResponse.Invoke(auctionInfo);
        }
        else
        {
            onResponse.Invoke(null);
        }
        yield return null;
    }



    /// <summary>
    /// Replaces wareHouseItemInfo with five fresh storehouse entries, for an item, keys, a hero, a
    /// rare scroll and cash, each with a random id between 0 and 9999. requestedItemList is left
    /// untouched.
    /// </summary>
    public override IEnumerator GetGuildWareHouseItems(Action<List<GuildWareHouseRequestedItemInfo>> onResponse)
    {
        yield return WaitForRandom();

        // Replacing the list drops every earlier storehouse entry. Requests already cached in
        // requestedItemList still point at the old item objects.
        wareHouseItemInfo = new List<GuildWareHouseRequestedItemInfo>();

        int itemcount = 1;
        if (itemcount >= 1)
        {
            GuildWareHouseRequestedItemInfo item = new GuildWareHouseRequestedItemInfo();
            item.iteminfo = new GuildWareHouseItem();
            item.iteminfo.id = UnityEngine.Random.Range(0, 10000);
            item.iteminfo.reward_type = CSDataLibrary.REWARD_TYPE.ITEM;
            item.iteminfo.reward_value0 = "NONE";
            item.iteminfo.reward_value1 = "10102";
            item.iteminfo.reward_value2 = "1";
            // Every item starts with an empty list of requesting members.
            item.memberInfo = new List<GuildMemberInformation>();
            wareHouseItemInfo.Add(item);

            item = new GuildWareHouseRequestedItemInfo();
            item.iteminfo = new GuildWareHouseItem();
            // Each entry gets its own member list, so adding a member to one entry does not affect
            // any other entry.
            item.memberInfo = new List<GuildMemberInformation>();
            item.iteminfo.id = UnityEngine.Random.Range(0, 10000);
            item.iteminfo.reward_type = CSDataLibrary.REWARD_TYPE.KEY;
            item.iteminfo.reward_value0 = "0";
            item.iteminfo.reward_value1 = "0";
            item.iteminfo.reward_value2 = "40";
            wareHouseItemInfo.Add(item);        

            item = new GuildWareHouseRequestedItemInfo();
            item.iteminfo = new GuildWareHouseItem();
            item.memberInfo = new List<GuildMemberInformation>();
            item.iteminfo.id = UnityEngine.Random.Range(0, 10000);
            item.iteminfo.reward_type = CSDataLibrary.REWARD_TYPE.HERO;
            item.iteminfo.reward_value0 = "802400";
            item.iteminfo.reward_value1 = "3";
            item.iteminfo.reward_value2 = "1";
            wareHouseItemInfo.Add(item);        

            item = new GuildWareHouseRequestedItemInfo();
            item.iteminfo = new GuildWareHouseItem();
            item.memberInfo = new List<GuildMemberInformation>();
            item.iteminfo.id = UnityEngine.Random.Range(0, 10000);
            item.iteminfo.reward_type = CSDataLibrary.REWARD_TYPE.RARE_SCROLL;
            item.iteminfo.reward_value0 = "0";
            item.iteminfo.reward_value1 = "0";
            item.iteminfo.reward_value2 = "1";
            wareHouseItemInfo.Add(item);  

            item = new GuildWareHouseRequestedItemInfo();
            item.iteminfo = new GuildWareHouseItem();
            item.memberInfo = new List<GuildMemberInformation>();
            item.iteminfo.id = UnityEngine.Random.Range(0, 10000);
            item.iteminfo.reward_type = CSDataLibrary.REWARD_TYPE.CASH;
            item.iteminfo.reward_value0 = "0";
            item.iteminfo.reward_value1 = "0";
            item.iteminfo.reward_value2 = "30";
            wareHouseItemInfo.Add(item);
        }

        // The callback receives the same list object stored in wareHouseItemInfo, so changes the
        // caller makes to it show up in later storehouse calls.
        onResponse(wareHouseItemInfo);
    }

    /// <summary>
    /// Hands the selected items out of the storehouse and always reports true. Each selection whose
    /// id is found is removed from both the storehouse and the member request list. Ids that are
    /// not found, or that were already removed earlier in the same call, are skipped.
    /// </summary>
    public override IEnumerator RequestGuildWareHouseMemberRewardGiving(List<long> nfguid, List<KeyValuePair<long, string>> lstSelectItems, GuildWareHouseScript.GuildWareItemType type, Action<bool> onResponse)
    {
        yield return WaitForRandom();
        for(int i =0 ; i< lstSelectItems.Count ; ++i)
        {
            // Each selection is matched on its Key, and only the first storehouse entry with that
            // id is removed.
            var item = wareHouseItemInfo.Find(d => d.iteminfo.id == lstSelectItems[i].Key);
            if(item != null)
            {
                if(requestedItemList != null)
                {
                    // If no request entry matches, Find returns null and Remove simply returns
                    // false, so the storehouse removal still goes ahead.
                    var removeRequestedItem = requestedItemList.Find(d => d.iteminfo.id == item.iteminfo.id);
                    requestedItemList.Remove(removeRequestedItem);
                }                
                wareHouseItemInfo.Remove(item);
            }
        }
        // An emptied storehouse becomes an empty list until GetGuildWareHouseItems runs again.
        if(wareHouseItemInfo.Count <= 0)
        {
            wareHouseItemInfo = new List<GuildWareHouseRequestedItemInfo>();            
        }


        onResponse.Invoke(true);
    }    

    /// <summary>
    /// Returns a fixed event progress in which steps 1 to 3 are finished at 10 of 10 and steps 4 to
    /// 9 are unfinished at 0 of 10. It also adds three group entries, where STEP_123 is finished
    /// and STEP_456 and STEP_789 are not.
    /// </summary>
    public override IEnumerator GetChallengeEventProgress(string eventID,Action<bool, EventProgressData> callback)
    {
        EventProgressData progressData = new EventProgressData();
        EventTriggerProgressData triggerData = new EventTriggerProgressData();
        triggerData.finish = true;
        triggerData.count = 10;
        triggerData.goal = 10;
        triggerData.reward = false;
        progressData.trigger = new Dictionary<string, EventTriggerProgressData>();

        // All three STEP_1 to STEP_3 keys point at one shared EventTriggerProgressData object, so
        // a change made through one key shows under all three.
        for( int i = 0 ; i < 3 ; ++i)
        {
            // Keys are numbered from 1. For example, i = 0 gives "STEP_1" and i = 8 gives
            // "STEP_9".
            string key = string.Format("STEP_{0}",(i+1));
            progressData.trigger.Add(key, triggerData);
        }

        // A new object is created here so that steps 4 to 9 do not share state with steps 1 to 3.
        // Those six keys do share this one object among themselves.
        triggerData = new EventTriggerProgressData();
        triggerData.finish = false;
        triggerData.count = 0;
        triggerData.goal = 10;
        triggerData.reward = false;

        for( int i = 3 ; i < 9 ; ++i)
        {
            string key = string.Format("STEP_{0}",(i+1));
            progressData.trigger.Add(key, triggerData);
        }

        EventTriggerProgressData triggerData123 = new EventTriggerProgressData();
        triggerData123.finish = true;
        triggerData123.count = 3;
        triggerData123.goal = 3;
        triggerData123.reward = false;
        progressData.trigger.Add("STEP_123", triggerData123);

        EventTriggerProgressData triggerData456 = new EventTriggerProgressData();
        triggerData456.finish = false;
        triggerData456.count = 0;
        triggerData456.goal = 3;
        triggerData456.reward = false;
        progressData.trigger.Add("STEP_456", triggerData456);

        EventTriggerProgressData triggerData789 = new EventTriggerProgressData();
        triggerData789.finish = false;
        triggerData789.count = 0;
        triggerData789.goal = 3;
        triggerData789.reward = false;
        progressData.trigger.Add("STEP_789", triggerData789);
        
        // The callback is optional here and is only invoked when non-null.
        if (callback != null)
            callback(true, progressData);
        
        yield break;
    }

    /// <summary>
    /// The challenge's reward follows the event reward rule: a finished step's rewards go to the mailbox once.
    /// </summary>
    public override IEnumerator GetChallengeEventReward(string eventID, string triggerID,Action<bool> callback)
    {
        // The progress data from GetEventReward is dropped, and only its success flag is passed on
        // to callback.
        yield return StartCoroutine(GetEventReward(eventID, triggerID, (bool success, EventProgressData progress) => { callback(success); }));
    }


    /// <summary>
    /// Builds the list of storehouse items that members have asked for. The result is cached in
    /// requestedItemList, and while that list is not empty it is returned as is. An empty list is
    /// rebuilt with one entry for each storehouse item.
    /// </summary>
    public override IEnumerator GuildWareHouseRequestedItemsFromMember(Action<List<GuildWareHouseRequestedItemInfo>> onResponse)
    {
        yield return WaitForRandom();

        //현재 길드 인원 정보가 필요하다.
        GuildInfo userGuildInfo = null;

        // The lambda stores the guild info in a local variable that is read only after the
        // GetGuildInfo coroutine has finished.
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, (GuildInfo r) => 
            {
                userGuildInfo = r;
            })
            
        );

        // Returning the cached list keeps requests recorded by
        // GuildWareHouseRewardItemRequestFromMember, instead of drawing new random members.
        if(requestedItemList.Count > 0)
        {
            onResponse.Invoke(requestedItemList);
            yield break;
        }

        GuildWareHouseRequestedItemInfo requestedInfo = null;
        for (int i = 0; i < wareHouseItemInfo.Count; ++i)
        {
            requestedInfo = new GuildWareHouseRequestedItemInfo();
            // The new request entry shares the same item object as the storehouse entry, so edits
            // to one show in the other.
            requestedInfo.iteminfo = wareHouseItemInfo[i].iteminfo;
            requestedInfo.memberInfo = new List<GuildMemberInformation>();
            // Each item gets 0 to 3 draws of a member, with replacement. The same member can be
            // added twice, and a draw that lands on the current user adds nobody.
            int membermax = UnityEngine.Random.Range(0, 4);
            for(int j =0; j < membermax; ++j)
            {
                int memberID = UnityEngine.Random.Range(0, userGuildInfo.guild_members.Count );
                if(userGuildInfo.guild_members[memberID].nfguid != UserDataManager.Instance().userinfo.nfguid)
                {
                    requestedInfo.memberInfo.Add(userGuildInfo.guild_members[memberID]);
                }
            }

            requestedItemList.Add(requestedInfo);            
        }

        onResponse.Invoke(requestedItemList);

    }

    /// <summary>
    /// Records that the current user wants one storehouse item. It returns false when the item is
    /// not in the storehouse, the guild info is null, the user is not a guild member, or no request
    /// entry exists for the item.
    /// </summary>
    public override IEnumerator GuildWareHouseRewardItemRequestFromMember(long requestItemID, Action<bool> onResponse)
    {
        yield return WaitForRandom();
        //해당 아이템의 정보를 확보한다.
        var findItem = wareHouseItemInfo.Find(d => d.iteminfo.id == requestItemID);
        if(findItem == null)
        {
            onResponse.Invoke(false);
            yield break;    
        }
        //현재 길드 인원 정보가 필요하다.
        GuildInfo userGuildInfo = null;

        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, (GuildInfo r) => 
            {
                userGuildInfo = r;
            })
            
        );

        if(userGuildInfo == null)
        {
            onResponse.Invoke(false);
            yield break;
        }        
        // The user is looked up by nfguid among the guild members, and the stored member object is
        // the one from this guild info.
        var findMemberInfo = userGuildInfo.guild_members.Find(d => d.nfguid == UserDataManager.Instance().userinfo.nfguid);

        if(findMemberInfo == null)
        {
            onResponse.Invoke(false);
            yield break;
        }
        //먼저 기존에 요구한 리퀘다른 아이템 정보에서 해당 멤버정보를 일단 삭제해둔다.
        foreach( var d in requestedItemList )
        {
            // Only the first matching member in each entry is removed.
            var deleteMember = d.memberInfo.Find(m => m.nfguid == findMemberInfo.nfguid);
            if(deleteMember != null)
            {
                d.memberInfo.Remove(deleteMember);
            }
        }

        //해당 아이템에 요구 정보를 추가한다. 
        var findRequestedItem  = requestedItemList.Find(d => d.iteminfo.id == requestItemID);

        // requestedItemList is filled by GuildWareHouseRequestedItemsFromMember, so without that
        // call first this lookup fails and false is returned.
        if(findRequestedItem == null)
        {
            onResponse.Invoke(false);            
            yield break;
        }

        findRequestedItem.memberInfo.Add(findMemberInfo);
        onResponse.Invoke(true);

    }
    #endregion

    /// <summary>
    /// Ranks the user's own guild as the only guild, at rank 1 with score 1, in both myGuildInfo
    /// and top100. Only myGuildInfo carries the leader name and the member count.
    /// </summary>
    public override IEnumerator GetGuildRaidCurrentTotalRanking(Action<GuildRaidTotalRankInfo> onResponse)
    {
        yield return WaitForRandom();
        //길드 정보
        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, (GuildInfo r) =>
        {
            userGuildInfo = r;
        }));

        // The leader name comes from the member whose nfguid equals the guild's owner. If no
        // member matches, a fixed fallback text is used.
        var guildOwner = userGuildInfo.guild_members.Find(
            memberInfo => memberInfo.nfguid == userGuildInfo.owner
        );


        // Random.Range(1, 2) always gives 1 because the upper bound is excluded, so turnCount is
        // always 1.
        GuildRaidTotalRankInfo rankit = new GuildRaidTotalRankInfo()
        {
            myGuildInfo = new GuildRaidTotalRankData()
            {
                emblem = userGuildInfo.emblem,
                id = userGuildInfo.id,
                name = userGuildInfo.name,
                level = userGuildInfo.level,
                rank = 1,
                score = 1,
                leader_name = guildOwner != null ? guildOwner.name : "길드장없음",
                turnCount = UnityEngine.Random.Range(1, 2),
                members = userGuildInfo.guild_members.Count
            },
            top100 = new List<GuildRaidTotalRankData>()
            {
                new GuildRaidTotalRankData()
                {
                    emblem = userGuildInfo.emblem,
                    id = userGuildInfo.id,
                    name = userGuildInfo.name,
                    level = userGuildInfo.level,
                    rank = 1,
                    score = 1,
                    turnCount = UnityEngine.Random.Range(1, 2)
                }
            }
        };



        onResponse(rankit);
        yield return null;
    }

    /// <summary>
    /// Waits for the guild info and the owner lookup but then returns a GuildRaidTotalRankInfo with
    /// every field at its default value.
    /// </summary>
    public override IEnumerator GetGuildRaidPrevTotalRanking(Action<GuildRaidTotalRankInfo> onResponse)
    {

        yield return WaitForRandom();
        //길드 정보
        GuildInfo userGuildInfo = null;
        yield return StartCoroutine(GetGuildInfo(userinfo.guildId, (GuildInfo r) =>
        {
            userGuildInfo = r;
        }));

        var guildOwner = userGuildInfo.guild_members.Find(
            memberInfo => memberInfo.nfguid == userGuildInfo.owner
        );


        GuildRaidTotalRankInfo rankit = new GuildRaidTotalRankInfo();


        onResponse(rankit);
        yield return null;
    }

}
