/*
 * Answers the world-boss, invitation, friend, guild and guild-raid requests of UserDataManager
 * inside the process, from in-memory lists and generated data. Most coroutines first yield
 * WaitForRandom, a short real-time wait that also counts pending requests in requestCount, and
 * then hand their result to a callback. Guild state is shared across calls: recommendList is
 * rebuilt by GetGuildRecommentList, awaitingList holds join requests, guildList holds guilds made
 * by CreateGuild, and GetGuildInfo caches the player's guild in myGuildInfo. Search and join need
 * a recommendation list first, and GetGuildMemberLeaderInfo and GetGuildRaidInfo need myGuildInfo,
 * so GetGuildInfo must run before them; owner-only actions touch guildList alone.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using ProjectDG;
using CSDataLibrary;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class UserDataManagerStandalone : UserDataManager
{
    #region World Boss

    /// <summary>
    /// Always reports success with fixed values, whatever boss_id is. The reward of the reported rank (a
    /// rank row of the reward table, or below them the percentile band) is sent to the mailbox, as the
    /// screen's popup tells the player.
    /// </summary>
    public override IEnumerator GetWorldBossReward(int boss_id, Action<bool, long, double, long> response)
    {
        yield return WaitForRandom();
        long rank = 9999999;
        // The float literal widens to double, so percent holds about 1.2000000477 rather than
        // exactly 1.2, which matters only for a band edge at 1.2.
        double percent = 1.2f;
        CWorldBossReward[] rows = GameDataTable.Instance().GetWorldBossRewardArr();
        // Takes the first row that matches: a row with a nonzero RankMin matches by rank range,
        // and any other row by percentile range. With rank 9999999, a row for ranks 1 to 10 is
        // skipped, while a percentile row from 1 to 5 would match 1.2. If no row matches, or the
        // table is null, no mail is made.
        CWorldBossReward row = rows == null ? null : Array.Find(rows, r => r.RankMin != 0 ? r.RankMin <= rank && rank <= r.RankMax : r.PercentMin <= percent && percent <= r.PercentMax);
        if (row != null)
        {
            List<RewardInfo> rewards = new List<RewardInfo>();
            // Each row has three reward slots, and AddWorldBossReward drops any slot whose type is
            // NONE, so a mail can hold zero to three rewards.
            AddWorldBossReward(rewards, row.Reward_0_Type1, row.Reward_0_Type2, row.Reward_0_Type3, row.Reward_0_Value);
            AddWorldBossReward(rewards, row.Reward_1_Type1, row.Reward_1_Type2, row.Reward_1_Type3, row.Reward_1_Value);
            AddWorldBossReward(rewards, row.Reward_2_Type1, row.Reward_2_Type2, row.Reward_2_Type3, row.Reward_2_Value);
            MailInformation mail = CreateMail("World Boss", string.Empty, rewards);
            mailInfos.Add(mail.id, mail);
        }
        // The response reports the same rank and percent that chose the reward row.
        response(true, rank, percent, 101);
    }

    // The table keeps a count-only reward's amount in its value column; a mail keeps it in value0.
    static void AddWorldBossReward(List<RewardInfo> rewards, REWARD_TYPE type, string type2, string type3, string value)
    {
        if (type == REWARD_TYPE.NONE)
            return;
        // Example: type2 empty and value "500" gives value0 "500", value1 type3 and value2 "500";
        // a nonempty type2 goes into value0 while value still goes into value2.
        rewards.Add(new RewardInfo() { reward = type, value0 = string.IsNullOrEmpty(type2) ? value : type2, value1 = type3, value2 = value });
    }

    /// <summary>
    /// Builds a generated ranking; boss_id, type and page do not change the result.
    /// </summary>
    public override IEnumerator GetWorldBossRankList(int boss_id, string type, int page, Action<WorldBossRankInfo, List<WorldBossRankInfo>> response)
    {
        yield return WaitForRandom();

        WorldBossRankInfo myInfo = new WorldBossRankInfo();
        List<WorldBossRankInfo> ListInfo = new List<WorldBossRankInfo>();

        myInfo.userName = this.userinfo.username;
        myInfo.userLevel = this.userinfo.level;
        myInfo.Rank = 10;
        myInfo.Rank_percent = 0.1f;
        myInfo.currentScore = 10000000;
        myInfo.MaxScore = 99999999;

        Dictionary<long, CharacterInformation> heroInfos = Instance().charInfo;

        // Reads the player's leader from charInfo by leaderHeroID, so the leader id must be a key
        // there or the indexer throws.
        myInfo.leader_vnum = heroInfos[userinfo.leaderHeroID].vnum;
        myInfo.leader_cnum = 0;

        // The int overload of Random.Range excludes its upper bound, so the list holds 0 to 99
        // entries.
        int MaxMemberCnt = UnityEngine.Random.Range(0, 100);

        for (int i = 0; i < MaxMemberCnt; ++i)
        {
            WorldBossRankInfo info = new WorldBossRankInfo();

            // The concatenation runs left to right as strings, so i = 0 gives "DMKMember01" and i
            // = 4 gives "DMKMember41".
            info.userName = "DMKMember" + i + 1;
            info.userLevel = UnityEngine.Random.Range(1, 50);
            info.Rank = i + 1;
            // Example: rank 5 gives a percent of 0.000005.
            info.Rank_percent = info.Rank * 0.000001f;
            info.currentScore = UnityEngine.Random.Range(0, 10000000);

            // Picks a random key from 1 to Count - 1 and uses it as a charInfo key, so that number
            // must exist as a hero id.
            int SelectIndx = UnityEngine.Random.Range(1, heroInfos.Count);

            info.leader_vnum = heroInfos[(long)SelectIndx].vnum;

            // Even entries get a guild name and emblem 1, while odd entries carry a null guild
            // name.
            if(i % 2 == 0)
            {
                info.GuildName = "DMKGuild" + i + 1;
                info.GuildEmblem = 1;
            } 
            else
            {
                info.GuildName = null;
            }

            ListInfo.Add(info);
        }

        response(myInfo, ListInfo);
    }

    /// <summary>
    /// Waits a single frame rather than WaitForRandom, then always allows entry.
    /// </summary>
    public override IEnumerator EnterCheckWorldBoss(int boss_id, Action<bool, string> onResponse)
    {
        yield return null;

        onResponse(true, null);      
    }

    /// <summary>
    /// Answers the target's three world-boss parties, as GetTargetPartyInfo does.
    /// </summary>
    public override IEnumerator GetWorldBossPartyInfo(int boss_id, long target, bool bPrev, Action<Party[], Dictionary<long, CharacterInformation>> onResponse)
    {
        yield return WaitForRandom();
        // Runs GetTargetPartyInfo as a nested coroutine and waits for it to finish, with the
        // world-boss party type and a count of 3.
        yield return StartCoroutine(GetTargetPartyInfo(PARTY_TYPE.WORLDBOSS, target, 3, onResponse));
    }

    #endregion

    /// <summary>
    /// Always answers with an empty dictionary after the wait.
    /// </summary>
    public override IEnumerator GetTableDatas(Action<Dictionary<string,string>> response)
    {
        yield return WaitForRandom();
        response(new Dictionary<string,string>());
    }

    /// <summary>
    /// Returns a Coroutine that callers yield on, so the calling coroutine resumes only once
    /// WaitForRandomImpl has finished.
    /// </summary>
    protected Coroutine WaitForRandom()
    {
        return StartCoroutine(WaitForRandomImpl());
    }

    IEnumerator WaitForRandomImpl()
    {
        // The loading indicator is captured before the wait and destroyed after it, so it stays up
        // for the whole delay.
        var LoadingProgress = UtilFunctions.GetLoadingProgress();

        // requestCount counts waits still in progress; overlapping requests each add one and
        // remove it when their own wait ends.
        ++requestCount;

        // Both bounds are 0.1, so the delay is always 0.1 seconds of real time, unaffected by
        // Time.timeScale.
        var goalTime = Time.realtimeSinceStartup + Random.Range(0.1f, 0.1f);
        while (Time.realtimeSinceStartup < goalTime)
        {
            yield return null;
        }
        --requestCount;

        // The object is checked again because it may have gone away during the wait; SendMessage
        // asks its components to run SetDestroy.
        if(LoadingProgress)
            LoadingProgress.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Ignores the cheat and its arguments and finishes after one frame.
    /// </summary>
    public override IEnumerator Cheat(string cheat, string[] arguments)
    {
        yield return null;
    }

    /// <summary>
    /// Records nothing and finishes after one frame.
    /// </summary>
    public override IEnumerator WriteEvent(string type, string param)
    {
        yield return null;
    }

    public override IEnumerator InviteKakaoFriend(
        string friend_uuid, Action<InviteInfo> onSuccess)
    {
        yield return WaitForRandom();

        // Each invitation adds 5 to dungeonCost and 1 to the shared invite total.
        this.userinfo.dungeonCost += 5;
        this.testInviteInfo.totalCount += 1;
        // Passes the shared testInviteInfo object itself, so a caller that keeps it sees later
        // changes, whereas GetInviteInfo and OpenInviteReward pass fresh copies of the counts.
        onSuccess(this.testInviteInfo);

        yield return null;
    }

    public override IEnumerator GetInviteInfo(
        Action<InviteInfo> onSuccess)
    {
        yield return WaitForRandom();

        InviteInfo info = new InviteInfo()
        {
            rewardCount = this.testInviteInfo.rewardCount,
            totalCount = this.testInviteInfo.totalCount
        };

        onSuccess(info);

        yield return null;
    }

    public override IEnumerator OpenInviteReward(
        Action<InviteInfo> onSuccess)
    {
        yield return WaitForRandom();

        // Each call raises the opened-reward count by one, with no limit tied to totalCount.
        this.testInviteInfo.rewardCount += 1;
        InviteInfo info = new InviteInfo()
        {
            rewardCount = this.testInviteInfo.rewardCount,
            totalCount = this.testInviteInfo.totalCount
        };

        onSuccess(info);

        yield return null;
    }

    public override IEnumerator GetFriendByKIDs(string[] KIDs, Action<List<FriendInformation>> response)
    {
        yield return WaitForRandom();

        var infos = new List<FriendInformation>();
        var vnums = new[] { 28200, 28500, 30100 };
        // Makes one friend per id, in the same order; an empty array gives an empty list.
        for (int i = 0; i < KIDs.Length; ++i)
        {
            var info = new FriendInformation();
            // Example: the third id gets nfguid 200 and the name "KakaoFriend3".
            var id = i * 100;

            info.kId = KIDs[i];
            info.nfguid = id;
            info.name = string.Format("KakaoFriend{0}", i + 1);

            info.level = 22;
            info.leaderInfo = new CharacterInformationFriend();
            // The upper bound is exclusive, so only index 0 or 1 is drawn, giving vnum 28200 or
            // 28500.
            info.leaderInfo.vnum = vnums[UnityEngine.Random.Range(0, vnums.Length - 1)];
            info.leaderInfo.level = 21;
            info.leaderInfo.star_rate = 3;

            infos.Add(info);
        }

        response(infos);

        yield return null;
    }

    /// <summary>
    /// Replaces a member's leader with a new character built from a random hero whose Appearance
    /// flag is set, owned by that member.
    /// </summary>
    private void UpdateGuildLeaderCharacter(GuildMemberInformation gmi)
    {
        var dataTable = GameDataTable.Instance();
        var heroDatas = dataTable.GetHeroInfos();
        var infos = new List<CHeroData>();
        foreach (var heroData in heroDatas)
        {
            if (heroData.Appearance)
                infos.Add(heroData);
        }

        // With the exclusive upper bound, the index runs from 0 to Count - 2; the list needs at
        // least one hero with Appearance set.
        var heroInfo = infos[UnityEngine.Random.Range(0, infos.Count - 1)];
        var characterInfo = CreateCharacter(heroInfo.vnum, heroInfo.StartStarRate, 1);

        gmi.leaderInfo = new CharacterInformationFriend();
        // Copies the created character into a CharacterInformationFriend, then overwrites its
        // owner with the member's nfguid.
        gmi.leaderInfo.Clone(characterInfo);
        gmi.leaderInfo.owner = gmi.nfguid;
    }

    /// <summary>
    /// Rebuilds recommendList with ten generated guilds; GetGuildSearch, RequestGuildJoin and
    /// RequestGuildRankInfo read this list, so a new call replaces what they see.
    /// </summary>
    public override IEnumerator GetGuildRecommentList(
        bool joinable, Action<List<GuildInfo>> onResponse)
    {
        var infos = new List<GuildInfo>();
        for (int count = 0; count < 10; ++count)
        {
            var info = new GuildInfo();
            // Ids are random, so two calls give different guilds and an old recommended id can
            // stop matching anything.
            info.id = Random.Range(0, int.MaxValue);
            info.name = "크하길드" + (count + 1);
            info.introduce = "어서오세요 길드입니다.";
            info.notice = "출첵하십쇼";
            // Joinable lists draw 1 to 48 members, others 1 to 49, as the upper bound is
            // exclusive.
            info.members = Random.Range(1, joinable ? 49 : 50);
            info.owner = count;
            info.owner_leader_vnum = 39500;
            info.sub_owner = 0;
            // Roughly half the guilds can be joined directly, which decides what RequestGuildJoin
            // does.
            info.join_free = UtilFunctions.GetRand() <= 0.5f;
            info.level = count + 1;
            info.exp = Random.Range(1000, int.MaxValue);
            info.emblem = Random.Range(0, 20);
            // Example: 20 members give a day total of 20000 and a week total of 140000.
            info.todayContributionTotal = info.members * 1000;
            info.weekContributionTotal = info.todayContributionTotal * 7;
            infos.Add(info);
        }

        // If the player already has a guild, the first entry takes its id and the player as owner,
        // so lookups by guildId can find it in recommendList.
        if (userinfo.guildId != 0)
        {
            infos[0].id = userinfo.guildId;
            infos[0].owner = userinfo.nfguid;
        }

        this.recommendList = infos;

        // The list is stored before the wait, so another call made during the wait already sees
        // it.
        yield return WaitForRandom();
        onResponse(recommendList);
    }

    /// <summary>
    /// Matches the exact name in the last recommendation list only; if nothing matches, the
    /// callback gets null.
    /// </summary>
    public override IEnumerator GetGuildSearch(string name, Action<GuildInfo> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo result = null;

        foreach (var info in this.recommendList)
        {
            if (info.name == name)
            {
                result = info;
                break;
            }
        }

        onResponse(result);
    }

    public override IEnumerator GetGuildAwaitingList(Action<List<GuildInfo>> onResponse)
    {
        // Takes the list reference before the wait; it is the same list object, so changes made
        // during the wait show up, and it is null until the first join request.
        var infos = this.awaitingList;

        yield return WaitForRandom();
        onResponse(infos);
    }

    /// <summary>
    /// Looks the id up in recommendList: a guild open to direct join sets the player's guildId and
    /// reports true; any other found guild is copied into awaitingList and false is reported.
    /// </summary>
    public override IEnumerator RequestGuildJoin(long id, Action<bool> onDirectJoined)
    {
        yield return WaitForRandom();

        // awaitingList is created lazily here, and CancelGuildJoin and GetGuildAwaitingList rely
        // on this having run first.
        if (this.awaitingList == null)
            this.awaitingList = new List<GuildInfo>();

        for (int i = 0; i < recommendList.Count; ++i)
        {
            if (recommendList[i].id == id)
            {
                var info = recommendList[i];
                if (info.join_free)
                {
                    userinfo.guildId = info.id;
                    onDirectJoined(true);
                    // yield break ends the coroutine at once, so the false callback below runs
                    // only on the request path or when the id is not found.
                    yield break;
                }

                // A copy with a request date goes into awaitingList, so later rebuilding
                // recommendList does not drop pending requests; asking twice adds two entries.
                var newInfo = new GuildInfo()
                {
                    id = info.id,
                    name = info.name,
                    introduce = info.introduce,
                    notice = info.notice,
                    members = info.members,
                    owner = info.owner,
                    owner_leader_vnum = info.owner_leader_vnum,
                    sub_owner = info.sub_owner,
                    join_free = info.join_free,
                    join_request_date = UserDataManager.Instance().Now,
                };
                awaitingList.Add(newInfo);
                break;
            }
        }

        onDirectJoined(false);
    }

    /// <summary>
    /// Removes only the first pending entry with that id; an unknown id changes nothing.
    /// </summary>
    public override IEnumerator CancelGuildJoin(long id)
    {
        yield return WaitForRandom();

        for (int i = 0; i < awaitingList.Count; ++i)
        {
            if (awaitingList[i].id == id)
            {
                awaitingList.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Finds a guild by id and fills it with generated members, contribution totals and applicants;
    /// the player's own guild is then cached in myGuildInfo.
    /// </summary>
    public override IEnumerator GetGuildInfo(long id, Action<GuildInfo> onResponse)
    {
        GuildInfo info = null;
        // Once the player's guild is cached, it is returned at once with no wait, and its
        // generated members are not rebuilt.
        if (userinfo.guildId == id && myGuildInfo != null && myGuildInfo.id == id)
        {
            info = myGuildInfo;
            onResponse(info);
            yield break;
        }
        else
        {
            var infos = new List<GuildInfo>();
            if (this.recommendList != null)
                infos.AddRange(this.recommendList);
            if (this.awaitingList != null)
                infos.AddRange(this.awaitingList);
            if (this.guildList != null)
                infos.AddRange(this.guildList);

            // Searches recommended, then awaiting, then created guilds, and the first match wins,
            // so a recommended copy shadows the others with the same id.
            foreach (var v in infos)
            {
                if (v.id == id)
                {
                    info = v;
                    break;
                }
            }

            yield return WaitForRandom();
        }

        #region [Test Data]
        if (info != null)
        {
            // Members are rebuilt on every call that reaches here, so earlier exiles or attendance
            // flags on this object are lost.
            info.guild_members = new List<GuildMemberInformation>();

            int todayTotalContribution = 0;
            int weekTotalContribution = 0;
            for (int i = 0; i < info.members; ++i)
            {
                // Member ids run from 10000 upward; one equal to the player's nfguid is skipped,
                // since the player is added separately.
                long nid = i + 10000;
                if (nid == userinfo.nfguid)
                    continue;

                var member = new GuildMemberInformation()
                {
                    kId = nid.ToString(),
                    nfguid = nid,
                    name = "DefaultFriend" + nid,
                    level = 30,
                    leaderInfo = new CharacterInformationFriend()
                    {
                        id = nid,
                        owner = nid,
                        vnum = 39500,
                        level = 30,
                        star_rate = 3
                    },
                    nextFriendshipSendableDate = new DateTime(2015, 8, 10),
                    nextFriendUsableDate = UserDataManager.Instance().Now,
                    lastPlayTime = UserDataManager.Instance().Now,
                    todayContribution = 1000 * i,
                    weekContribution = 10000 * i
                };

                // This replaces the leaderInfo set in the initializer above with a random
                // appearing hero.
                UpdateGuildLeaderCharacter(member);

                todayTotalContribution += member.todayContribution;
                // Example: 3 members give day contributions 0, 1000 and 2000, a day total of 3000,
                // and a week total of 30000.
                weekTotalContribution += member.weekContribution;

                info.guild_members.Add(member);
            }

            var myinfo = new GuildMemberInformation()
            {
                kId = userinfo.kId,
                nfguid = userinfo.nfguid,
                name = userinfo.username,
                level = userinfo.level,
                leaderInfo = new CharacterInformationFriend()
                {
                    id = userinfo.leaderHeroID,
                    owner = userinfo.leaderHeroID,
                    vnum = 39500,
                    level = 30,
                    star_rate = 3
                },
                nextFriendshipSendableDate = new DateTime(2015, 8, 10),
                nextFriendUsableDate = UserDataManager.Instance().Now,
                lastPlayTime = UserDataManager.Instance().Now,
                todayContribution = 100000,
                weekContribution = 1000000
            };
            // The player's own 100000 and 1000000 are added as a member but not to the totals
            // assigned below.
            info.guild_members.Add(myinfo);
            info.todayContributionTotal = todayTotalContribution;
            info.weekContributionTotal = weekTotalContribution;

            info.awaiting_members = new List<GuildMemberInformation>();
            for (int i = 0; i < 5; ++i)
            {
                // The first applicant always takes the owner's id; the other four get random ids
                // across the whole int range.
                long nid = i == 0 ? info.owner : Random.Range(int.MinValue, int.MaxValue);
                var member = new GuildMemberInformation()
                {
                    kId = nid.ToString(),
                    nfguid = nid,
                    name = "AwaitingMember" + nid,
                    level = 30,
                    leaderInfo = new CharacterInformationFriend()
                    {
                        id = nid,
                        owner = nid,
                        vnum = 39500,
                        level = 30,
                        star_rate = 3
                    },
                    nextFriendshipSendableDate = new DateTime(2015, 8, 10),
                    nextFriendUsableDate = UserDataManager.Instance().Now,
                    lastPlayTime = UserDataManager.Instance().Now,
                };

                info.awaiting_members.Add(member);
            }

            // Caching here makes later calls for this id take the early return above, and gives
            // GetGuildMemberLeaderInfo and GetGuildRaidInfo their data.
            if (userinfo.guildId == info.id)
            {
                userinfo.guildName = info.name;
                myGuildInfo = info;
                userinfo.lastUpdatedGuildInfo = info;
            }
        }
        #endregion

        // Reports null when no list holds the id.
        onResponse(info);
    }

    /// <summary>
    /// Creates a guild owned by the player and adds it to guildList, which the owner-only methods
    /// below work on.
    /// </summary>
    public override IEnumerator CreateGuild(string name, bool freeJoin, Action<bool> onResponse)
    {
        // A blank or whitespace-only name shows a message and ends without calling onResponse.
        if (string.IsNullOrEmpty(name.Trim()))
        {
            yield return MessageBox.ShowOk("Text_NotAllowGuildName", (b) => { return; }, "Text_OK");
            yield break;
        }

        var infos = new List<GuildInfo>();
        if (this.recommendList != null)
            infos.AddRange(this.recommendList);
        if (this.awaitingList != null)
            infos.AddRange(this.awaitingList);

        // Only recommended and awaiting guild names are compared, and an equal name reports false.
        foreach (var info in infos)
        {
            if (info.name == name)
            {
                onResponse(false);
                yield break;
            }
        }

        var newInfo = new GuildInfo()
        {
            id = UnityEngine.Random.Range(0, int.MaxValue),
            owner = userinfo.nfguid,
            name = name,
            level = 1,
            join_free = freeJoin,
            total = Random.Range(1, 100),
            rank = Random.Range(1, 100)
        };
        if (guildList == null)
            guildList = new List<GuildInfo>();

        //길드 멤버 정보
        newInfo.guild_members = new List<GuildMemberInformation>();
        newInfo.guild_members.Add(new GuildMemberInformation()
        {
            kId = userinfo.kId,
            nfguid = userinfo.nfguid,
            name = userinfo.username,
            level = userinfo.level,
            leaderInfo = new CharacterInformationFriend()
            {
                id = userinfo.nfguid,
                owner = userinfo.nfguid,
                vnum = 39500,
                level = 30,
                star_rate = 3
            }
        });
        // members is set to match the one entry, because GetGuildInfo generates one member per
        // count.
        newInfo.members = 1;

        guildList.Add(newInfo);
        userinfo.guildId = newInfo.id;
        // The creation cost of 100000 gold is taken without a balance check, and success is always
        // reported.
        userinfo.gold -= 100000;

        onResponse(true);
    }

    /// <summary>
    /// Edits the player's guild only if it is in guildList; an empty or null notice or introduce
    /// leaves that field as it was.
    /// </summary>
    public override IEnumerator UpdateGuildInfo(string notice, string introduce)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            for (int i = 0; i < guildList.Count; ++i)
            {
                if (guildList[i].id == userinfo.guildId)
                {
                    //!!수정된 공지사항이나 소개가 들어올 경우 변경 처리
                    if (!string.IsNullOrEmpty(notice))
                    {
                        guildList[i].notice = notice;
                    }
                    if (!string.IsNullOrEmpty(introduce))
                    {
                        guildList[i].introduce = introduce;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Daily attendance: reports true only the first time the player's member entry is marked;
    /// later calls, a missing guild or a missing entry report false.
    /// </summary>
    public override IEnumerator RequestGuildCheck(Action<bool> onResponse)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId)
                {
                    foreach (GuildMemberInformation member in guild.guild_members)
                    {
                        if (member.nfguid == userinfo.nfguid)
                        {
                            if (!member.bTodayAttendanced)
                            {
                                onResponse(true);
                                member.bTodayAttendanced = true;
                            }
                            // Ends here even when already marked, so false is not reported twice
                            // and the callback is simply not called.
                            yield break;
                        }
                    }
                    break;
                }
            }
        }
        onResponse(false);
    }

    /// <summary>
    /// Reports how many members of the player's created guild have attended today, or 0 if the
    /// guild or the player's entry is not found.
    /// </summary>
    public override IEnumerator RequestGuildCheckReward(Action<int> onRewardGrade)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId)
                {
                    int rewardGrade = 0;
                    bool bReward = false;
                    foreach (GuildMemberInformation member in guild.guild_members)
                    {
                        // Example: 3 members with 2 attended give grade 2, counting the player if
                        // marked.
                        if (member.bTodayAttendanced)
                        {
                            ++rewardGrade;
                        }
                        if (member.nfguid == userinfo.nfguid)
                        {
                            bReward = true;
                        }
                    }
                    if (bReward)
                    {
                        onRewardGrade(rewardGrade);
                        yield break;
                    }
                    break;
                }
            }
        }
        onRewardGrade(0);
    }

    /// <summary>
    /// Ranks the current recommended guilds by week contribution; the list is empty if no
    /// recommendation list exists.
    /// </summary>
    public override IEnumerator RequestGuildRankInfo(Action<List<GuildInfo>> onResponse)
    {
        yield return WaitForRandom();

        List<GuildInfo> guildRankInfos = new List<GuildInfo>(10);

        if (this.recommendList != null)
            guildRankInfos.AddRange(this.recommendList);

        // Sorts from high to low; List.Sort is not stable, so guilds with equal totals may come
        // out in any order.
        guildRankInfos.Sort((x, y) =>
        {
            int a = x.weekContributionTotal;
            int b = y.weekContributionTotal;

            if (a == b)
                return 0;

            if (a > b)
                return -1;

            return 1;
        });

        int ranking = 1;
        // rank and total are written into the same GuildInfo objects held by recommendList, so
        // those objects show these values afterwards.
        foreach (var v in guildRankInfos)
        {
            v.total = 100;
            v.rank = ranking;
            ++ranking;
        }

        onResponse(guildRankInfos);
    }

    /// <summary>
    /// Raises the player's guild by at most one level per call if its exp reaches the table
    /// requirement for the current level.
    /// </summary>
    public override IEnumerator RequestGuildLevelUp(Action<bool> onResponse)
    {
        GuildInfo info = null;
        var infos = new List<GuildInfo>();
        if (this.recommendList != null)
            infos.AddRange(this.recommendList);
        if (this.awaitingList != null)
            infos.AddRange(this.awaitingList);
        if (this.guildList != null)
            infos.AddRange(this.guildList);

        foreach (var v in infos)
        {
            if (v.id == userinfo.guildId)
            {
                info = v;
                break;
            }
        }

        yield return WaitForRandom();

        bool bLevelUp = false;
        if (info != null)
        {
            var expData = GameDataTable.Instance().GetGuildEXPData(info.level);
            // Example: exp 1500 against a requirement of 1000 leaves exp 500 and level + 1; exp
            // 900 changes nothing and reports false.
            if (info.exp >= expData.guildExp)
            {
                info.exp -= expData.guildExp;
                ++info.level;

                bLevelUp = true;
            }
        }

        onResponse(bLevelUp);
    }

    /// <summary>
    /// Returns rank, pct and week total only when the player's guild has a pending contribution
    /// reward; otherwise all three are 0.
    /// </summary>
    public override IEnumerator RequestGuildContributionRankReward(Action<int, int, int> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo lastWeekInfo = null;
        var infos = new List<GuildInfo>();
        if (this.recommendList != null)
            infos.AddRange(this.recommendList);
        if (this.awaitingList != null)
            infos.AddRange(this.awaitingList);
        if (this.guildList != null)
            infos.AddRange(this.guildList);
        foreach (var v in infos)
        {
            if (v.id == userinfo.guildId)
            {
                lastWeekInfo = v;
                break;
            }
        }

        if (lastWeekInfo != null && lastWeekInfo.hasContributionReward)
        {
            onResponse(lastWeekInfo.rank, lastWeekInfo.pct, lastWeekInfo.weekContributionTotal);
            yield break;
        }
        onResponse(0, 0, 0);
    }

    /// <summary>
    /// Always grants 10000 without checking any state.
    /// </summary>
    public override IEnumerator RequestGuildContributionReward(Action<int> onResponse)
    {
        yield return WaitForRandom();

        onResponse(10000);
    }

    /// <summary>
    /// Reports the day contribution total only when the player's guild has its buff flag set;
    /// otherwise false and 0.
    /// </summary>
    public override IEnumerator RequestGuildBuff(Action<bool, int> onResponse)
    {
        yield return WaitForRandom();

        GuildInfo info = null;

        var infos = new List<GuildInfo>();
        if (this.recommendList != null)
            infos.AddRange(this.recommendList);
        if (this.awaitingList != null)
            infos.AddRange(this.awaitingList);
        if (this.guildList != null)
            infos.AddRange(this.guildList);

        foreach (var v in infos)
        {
            if (v.id == userinfo.guildId)
            {
                info = v;
                break;
            }
        }

        if (info != null && info.hasBuff)
        {
            onResponse(true, info.todayContributionTotal);
            yield break;
        }

        onResponse(false, 0);
    }

    public override IEnumerator RequestGuildContributionScore(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, bool bWin, System.Action<int> onResponse)
    {
        yield return WaitForRandom();

        // Reads the guild id through UserDataManager.Instance() rather than this object, so the
        // score depends on that instance's user.
        bool bGuild = (UserDataManager.Instance().userinfo.guildId != 0);
        int guildScore = 0;
        if (bGuild)
        {
            var dgInfo = GameDataTable.Instance().GetStageRewardInfo(world, act, stage, difficult);
            // Points come from the stage reward table for the given world, act, stage and
            // difficulty: winPoint on a win, losePoint on a loss.
            guildScore = bWin ? dgInfo.winPoint : dgInfo.losePoint;
        }
        onResponse(guildScore);
    }

    public override IEnumerator RequestGuildMark(int emblem, Action<bool> onResponse)
    {
        yield return WaitForRandom();

        var infos = new List<GuildInfo>();
        if (this.recommendList != null)
            infos.AddRange(this.recommendList);
        if (this.awaitingList != null)
            infos.AddRange(this.awaitingList);
        if (this.guildList != null)
            infos.AddRange(this.guildList);
        // Only the first guild with the player's id gets the emblem; any other copy with that id
        // keeps its old one.
        foreach (var v in infos)
        {
            if (v.id == userinfo.guildId)
            {
                v.emblem = emblem;
                break;
            }
        }
        // 50000 gold is taken and true is reported whether or not a guild was found.
        userinfo.gold -= 50000;

        onResponse(true);
    }

    public override IEnumerator DeleteGuild(Action<bool> onResponse)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId &&
                    guild.owner == userinfo.nfguid)
                {
                    // The loop stops right after Remove, before the enumerator moves again, so the
                    // List does not throw for being changed during enumeration.
                    guildList.Remove(guild);
                    // Clearing guildId leaves the player in no guild; only the owner's own created
                    // guild can be deleted.
                    userinfo.guildId = 0;
                    onResponse(true);
                    yield break;
                }
            }
        }
        onResponse(false);
    }

    public override IEnumerator ExileGuildMemeber(long nfguid, Action<bool> onResponse)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                // Only the owner of a guild the player created may exile members.
                if (guild.id == userinfo.guildId &&
                    guild.owner == userinfo.nfguid)
                {
                    foreach (var member in guild.guild_members)
                    {
                        if (member.nfguid == nfguid)
                        {
                            // As in DeleteGuild, leaving straight after Remove keeps the
                            // enumerator from running over the changed list.
                            guild.guild_members.Remove(member);
                            onResponse(true);
                            yield break;
                        }
                    }
                    break;
                }
            }
        }
        onResponse(false);
    }

    /// <summary>
    /// Hands ownership to a current member of the player's created guild if the player owns it; no
    /// result is reported.
    /// </summary>
    public override IEnumerator ChangeGuildOwner(long nfguid)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId && guild.owner == userinfo.nfguid)
                {
                    foreach (var member in guild.guild_members)
                    {
                        if (member.nfguid == nfguid)
                        {
                            guild.owner = nfguid;
                            yield break;
                        }
                    }
                    break;
                }
            }
        }
    }

    public override IEnumerator ChangeGuildSubOwner(long nfguid)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            // Checks guilds in list order: the player's guild gets the id as sub-owner with no
            // member check, while an earlier guild that has the id as a member gets it instead and
            // the search stops.
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId)
                {
                    guild.sub_owner = nfguid;
                    break;
                }
                else
                {
                    foreach (var member in guild.guild_members)
                    {
                        if (member.nfguid == nfguid)
                        {
                            guild.sub_owner = nfguid;
                            yield break;
                        }
                    }
                }
            }
        }
    }
    #region LOAD USER INFOS
    /// <summary>
    /// Needs myGuildInfo, which GetGuildInfo sets; returns the member's leader, or null if no
    /// member matches, with empty item and rune maps.
    /// </summary>
    public override IEnumerator GetGuildMemberLeaderInfo(long nfguid, System.Action<CharacterInformation, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>> response)
    {
        yield return WaitForRandom();

        if (myGuildInfo == null)
        {
            response(null, null, null);
            yield break;
        }

        CharacterInformation info = null;
        foreach (var data in myGuildInfo.guild_members)
        {
            if (data.nfguid == nfguid)
            {
                info = data.leaderInfo;
                break;
            }
        }

        response(info, new Dictionary<long, NewItemInformation>(), new Dictionary<long, RuneInformation>());
    }
    #endregion

    /// <summary>
    /// Returns a grade from 1 to 3, as the int upper bound is exclusive.
    /// </summary>
    public override IEnumerator RequestGuildRaidReward(System.Action<int> OnResponse)
    {
        yield return WaitForRandom();

        OnResponse(UnityEngine.Random.Range(1, 4));
    }

    /// <summary>
    /// Builds raid state from fixed values, the first guild-raid dungeon and the player's heroes
    /// and guild members; myGuildInfo must be set first, as by GetGuildInfo, or the member loop has
    /// nothing to read.
    /// </summary>
    public override IEnumerator GetGuildRaidInfo(long guildId, System.Action<GuildRaidInfo> OnResponse, bool bShowMsg = false)
    {
        yield return WaitForRandom();

        //==Make Data==
        GuildRaidInfo raidInfo = new GuildRaidInfo();
        raidInfo.current_number = 2;
        raidInfo.join_count = 0;
        raidInfo.current_zone = 1;
        raidInfo.current_boss_hp = 300000;
        raidInfo.hasRaidReward = true;
        raidInfo.current_boss_hp = 300000;
        raidInfo.current_elite_1 = 10000;
        raidInfo.current_elite_2 = 10000;
        raidInfo.current_elite_3 = 10000;
        raidInfo.current_elite_4 = 10000;
        // A range of 80000 to 80001 always yields 80000.
        raidInfo.next_raid_dungeon_id = UnityEngine.Random.Range(80000, 80001);
        raidInfo.raid_dungeon_id = UnityEngine.Random.Range(80000, 80001);

        //현재 입장이나 공략 하는 유저(nfguid)
        raidInfo.currentJoinUserNFGUID = 0;
        raidInfo.currentJoinUserStartDate = UserDataManager.Instance().Now;

        WorldDungeonRewardData[] dungeonInfos = GameDataTable.Instance().GetAllDungeonInfo();
        WorldDungeonRewardData selectDungeon = new WorldDungeonRewardData();
        foreach (WorldDungeonRewardData dungeon in dungeonInfos)
        {
            if (dungeon.world == WORLD_TYPE.GUILDRAID)
            {
                selectDungeon = dungeon;
                break;
            }
        }
        // Overwrites the id drawn above with the first guild-raid dungeon's id, or with the
        // default id of a new WorldDungeonRewardData if there is none.
        raidInfo.raid_dungeon_id = selectDungeon.id;

        //몇명에  의해 공략됐는지 갯수 
        raidInfo.used_char_infos = new List<long>();
        int used_count = 0;
        foreach (KeyValuePair<long, CharacterInformation> pair in charInfo)
        {
            // The check runs before each add, so up to five hero keys are taken in the
            // dictionary's enumeration order.
            if (used_count > 4)
                break;

            raidInfo.used_char_infos.Add(pair.Key);
            used_count += 1;
        }

        raidInfo.used_member_nfguid = new List<long>();
        raidInfo.member_damage_dict = new Dictionary<long, int>();
        foreach (GuildMemberInformation member in myGuildInfo.guild_members)
        {
            // Dictionary.Add throws on a repeated key, so each member nfguid must be unique.
            raidInfo.member_damage_dict.Add(member.nfguid, UnityEngine.Random.Range(0, 100000));
        }
        //==================

        OnResponse(raidInfo);

        yield return null;
    }

    /// <summary>
    /// Always allows entry, whatever party or mercenary is given.
    /// </summary>
    public override IEnumerator EnterGuildRaid(Party enterParty, GuildMemberInformation mercenary, Action<bool, string> onResponse)
    {
        yield return WaitForRandom();

        onResponse(true, null);
        yield return null;
    }

    /// <summary>
    /// Always passes the check, whatever party or mercenary is given.
    /// </summary>
    public override IEnumerator EnterGuildRaidCheck(Party enterParty, GuildMemberInformation mercenary, Action<bool, string> onResponse)
    {
        yield return WaitForRandom();

        onResponse(true, null);
        yield return null;
    }

    /// <summary>
    /// Always reports that the zone was not cleared and then shows a message box, so the callback
    /// runs before the message.
    /// </summary>
    public override IEnumerator ClearGuildRaidZone(Action<bool> onResponse, UserPlayData playData)
    {
        yield return WaitForRandom();

        //**존 클리어 못하게 처리**//
        onResponse(false);

        yield return MessageBox.ShowOk("메롱!!! 존 못깸!",
                    (_) => { }, null, 100000, true);
        yield return null;
    }

    /// <summary>
    /// Waits only; the reason and play data are not recorded.
    /// </summary>
    public override IEnumerator LeaveGuildRaid(DungeonLeaveReason reason, UserPlayData playData)
    {
        yield return WaitForRandom();

        yield return null;
    }

    /// <summary>
    /// Every reservation succeeds, whatever dungeon id is given.
    /// </summary>
    public override IEnumerator SetGuildRaidDungeon(int dungeonID, System.Action<bool> onReserved)
    {
        yield return WaitForRandom();

        //무조건 예약 성공
        onReserved(true);

        yield return null;
    }

    /// <summary>
    /// The owner of the player's created guild moves an applicant from awaiting_members into
    /// guild_members; false if the guild or applicant is not found.
    /// </summary>
    public override IEnumerator AgreeGuildRequest(long guild_id, long nfguid, System.Action<bool> onResponse)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId &&
                    guild.owner == userinfo.nfguid)
                {
                    foreach (GuildMemberInformation member in guild.awaiting_members)
                    {
                        if (member.nfguid == nfguid)
                        {
                            guild.guild_members.Add(member);
                            // Removal comes right before the coroutine ends, so the foreach over
                            // awaiting_members never resumes on the changed list.
                            guild.awaiting_members.Remove(member);
                            onResponse(true);
                            yield break;
                        }
                    }
                    break;
                }
            }
        }
        onResponse(false);
    }

    /// <summary>
    /// The owner drops an applicant from the player's created guild; nothing is reported either
    /// way.
    /// </summary>
    public override IEnumerator RejectGuildRequest(long guild_id, long nfguid)
    {
        yield return WaitForRandom();

        if (guildList != null)
        {
            foreach (GuildInfo guild in guildList)
            {
                if (guild.id == userinfo.guildId &&
                    guild.owner == userinfo.nfguid)
                {
                    foreach (GuildMemberInformation member in guild.awaiting_members)
                    {
                        if (member.nfguid == nfguid)
                        {
                            guild.awaiting_members.Remove(member);
                            yield break;
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only clears the player's guildId; the guild and its member list stay as they are.
    /// </summary>
    public override IEnumerator WithdrawalGuild()
    {
        yield return WaitForRandom();
        userinfo.guildId = 0;
    }

}
