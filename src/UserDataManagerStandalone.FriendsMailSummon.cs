/*
 * Answers friend, mail and summon requests from in-memory state. Each coroutine first yields
 * WaitForRandom (DeleteFriend yields one frame instead), then reads or changes dictionaries such
 * as awaitingDict, requestAddDict, friendInfos, mailInfos and heroSoulStoneInfos, along with
 * userinfo, and reports through its callback. Some collections are built by one call and consumed
 * by another, so call order matters: GetAddAwaitingList before AnswerToFriendAddRequest,
 * GetRequestAddFriendList before CancelAddRequest, and a filled heroSoulStoneInfos before a
 * SOUL_STONE summon. UpdateMailInfo fills mailInfos through CreateMail and CreateFriendshipMail,
 * using IDs from MailID; ReadMail, the claim methods and DeleteMail then mark or remove those
 * entries. Several early exits use yield break without invoking the callback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CSDataLibrary;
using LitJson;
using Milabex;
using snappy;
using System.Linq;

public partial class UserDataManagerStandalone : UserDataManager
{
    #region FRIEND

    /// <summary>
    /// Builds six fixed entries keyed by their nfguid, but only when awaitingDict is still null.
    /// Later calls return whatever remains, so entries removed by AnswerToFriendAddRequest stay
    /// gone.
    /// </summary>
    public override IEnumerator GetAddAwaitingList(Action<List<FriendInformation>> response) {
        yield return WaitForRandom();

        // An emptied dictionary is not null, so it is not refilled; only a dictionary that was
        // never built gets the six entries.
        if (null == awaitingDict) {
            awaitingDict = new Dictionary<long, FriendInformation>() {
                { 1111, new FriendInformation() { kId = "1000", nfguid = 1111, name = "AddAwaiting1", level = 10,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }},
                { 2222, new FriendInformation() { kId = "2000", nfguid = 2222, name = "AddAwaiting2", level = 15,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }},
                { 3333, new FriendInformation() { kId = "3000", nfguid = 3333, name = "AddAwaiting3", level = 32,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }},
                { 4444, new FriendInformation() { kId = "4000", nfguid = 4444, name = "AddAwaiting4", level = 43,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }},
                { 5555, new FriendInformation() { kId = "5000", nfguid = 5555, name = "AddAwaiting5", level = 13,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }},
                { 6666, new FriendInformation() { kId = "6000", nfguid = 6666, name = "AddAwaiting6", level = 5,
                        leaderInfo = new CharacterInformationFriend() {  vnum = 28200,    level = 21, star_rate = 3 }
                }}
            };
        }

        // ToList gives the caller a new list each time, but its FriendInformation objects are the
        // same instances stored in awaitingDict.
        response(awaitingDict.Values.ToList());
    }

    /// <summary>
    /// Creates an empty dictionary on first use and returns its current values. With no entries
    /// this answers an empty list.
    /// </summary>
    public override IEnumerator GetRequestAddFriendList(Action<List<FriendInformation>> response) {
        yield return WaitForRandom();

        if (null == requestAddDict) {
            requestAddDict = new Dictionary<long, FriendInformation>();
        }

        response(requestAddDict.Values.ToList());
    }


    /// <summary>
    /// Accepting can fail: Random.Range(0, 2) with int arguments excludes 2, so it yields 0 or 1,
    /// and Convert.ToBoolean turns 1 into true. On failure the callback gets false, a message box
    /// is shown, and awaitingDict is left unchanged, so the same entry can be answered again.
    /// Declining never takes the failure path. awaitingDict must already exist, as built by
    /// GetAddAwaitingList.
    /// </summary>
    public override IEnumerator AnswerToFriendAddRequest(bool answer, long targetNFGUID, Action<bool, string> response) {

        yield return WaitForRandom();

        if (answer == true) {
            bool bFailed = Convert.ToBoolean(UnityEngine.Random.Range(0, 2));
            if (bFailed) {
                response(false, "UNKNOWN_ERROR");

                MessageBox.ShowOk("TARGET_FRIEND_OVERFLOW", (r) => { });
                yield break;
            }
        }

        if (answer == true) {
            // The indexer throws KeyNotFoundException for an ID not in awaitingDict, whereas the
            // decline branch's Remove simply returns false for an unknown ID.
            FriendInformation friend = awaitingDict[targetNFGUID];
            awaitingDict.Remove(friend.nfguid);
        }
        else {
            awaitingDict.Remove(targetNFGUID);
        }

        response(true, string.Empty);

    }

    /// <summary>
    /// Needs requestAddDict to have been created by GetRequestAddFriendList; an unknown ID is a
    /// silent no-op because Remove returns false.
    /// </summary>
    public override IEnumerator CancelAddRequest(long targetNFGUID) {
        yield return WaitForRandom();

        requestAddDict.Remove(targetNFGUID);
    }


    /// <summary>
    /// Reports success after one frame without touching friendInfos or any other collection.
    /// </summary>
    public override IEnumerator DeleteFriend(long targetNFGUID, Action<bool> response) {
        yield return null;

        response(true);
    }

    /// <summary>
    /// Looks the friend up with the indexer, so an ID missing from friendInfos throws before any
    /// state changes.
    /// </summary>
    public override IEnumerator SendFriendshipMailTo(long targetNFGUID, Action<bool> response) {
        yield return WaitForRandom();

        var fi = friendInfos[targetNFGUID];
        // Blocks the next send to this friend until 24 hours after the current Now.
        fi.nextFriendshipSendableDate = UserDataManager.Instance().Now.AddHours(24);

        // The RewardInformation only carries the amount of 20 into friendshipScore; it is not
        // passed to the callback, and the score is not checked against the 5000 limit used by the
        // bulk send.
        RewardInformation reward = new RewardInformation();
        reward.FRIENDSHIP = 20;
        userinfo.friendshipScore += reward.FRIENDSHIP;

        response(true);
    }

    /// <summary>
    /// Walks friendInfos in dictionary enumeration order, giving 5 points per friend, and stops
    /// before any send that would push friendshipScore past 5000. The callback receives only the
    /// IDs that were actually processed.
    /// </summary>
    public override IEnumerator SendFriendshipMailsToAll(Action<long[]> response) {
        yield return WaitForRandom();

        List<long> sends = new List<long>();
        foreach (var friend in friendInfos) {
            // The test comes before adding, so the score can reach exactly 5000. Example: at 4992,
            // 4997 is not over 5000, so the friend is sent and the score becomes 4997; for the
            // next friend 4997 + 5 = 5002 exceeds 5000, so the loop ends with one ID.
            if (userinfo.friendshipScore + 5 > 5000) {
                break;
            }

            var fi = friend.Value;
            fi.nextFriendshipSendableDate = UserDataManager.Instance().Now.AddHours(24);

            RewardInformation reward = new RewardInformation();
            reward.FRIENDSHIP = 5;
            userinfo.friendshipScore += reward.FRIENDSHIP;

            sends.Add(friend.Key);
        }

        response(sends.ToArray());
    }

    /// <summary>
    /// targetNFGUID is not consulted: every call returns the same five-slot party with leaderIndex
    /// 1. It also hands back this manager's own charInfo, newItemInfo and runeInfo dictionaries as
    /// they are, so a caller that edits them edits the user's data.
    /// </summary>
    public override IEnumerator GetFriendPartyInformation(long targetNFGUID, Action<Dictionary<long, CharacterInformation>, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>, PartyInformation> response) {
        yield return WaitForRandom();

        PartyInformation info = new PartyInformation();
        info.leaderIndex = 1;
        info.slot0 = new CharacterInformation() { vnum = 29500, star_rate = 4, level = 30 };
        info.slot1 = new CharacterInformation() { vnum = 30100, star_rate = 4, level = 30 };
        info.slot2 = new CharacterInformation() { vnum = 31300, star_rate = 4, level = 30 };
        info.slot3 = new CharacterInformation() { vnum = 32500, star_rate = 4, level = 30 };
        info.slot4 = new CharacterInformation() { vnum = 32500, star_rate = 4, level = 30 };

        response(charInfo, newItemInfo, runeInfo, info);
    }

    /// <summary>
    /// The friendInfos indexer throws for an ID that is not a listed friend, and the callback is
    /// not reached in that case.
    /// </summary>
    public override IEnumerator UseFriendLeader(long friendNFGUID, Action<bool> response) {
        yield return WaitForRandom();

        // As the server does: a used friend's leader rests a full day.
        friendInfos[friendNFGUID].nextFriendUsableDate = Now + new TimeSpan(24, 0, 0);
        response(true);
    }

    /// <summary>
    /// Returns one fixed record carrying the searched nickname. Random.Range with int arguments
    /// excludes its upper bound, so with three vnums the chosen index is 0 or 1.
    /// </summary>
    public override IEnumerator SearchFriend(string nickname, Action<FriendInformation> response) {
        yield return WaitForRandom();

        int[] vnums = new int[] { 28200, 28500, 30100 };

        FriendInformation search_result = new FriendInformation() {
            kId = "123321",
            nfguid = 1234567898765,
            name = nickname,
            level = 22,
            leaderInfo = new CharacterInformationFriend() { vnum = vnums[UnityEngine.Random.Range(0, vnums.Length - 1)], level = 21, star_rate = 3 }
        };
        // Overwrites any previous search result held in searchedFriend.
        searchedFriend = search_result;
        response(search_result);
    }

    /// <summary>
    /// Known friends answer with their stored leaderInfo and two empty dictionaries. Otherwise a
    /// leader is made up for the requested ID.
    /// </summary>
    public override IEnumerator GetFriendLeaderInfo(long friend_nfguid, Action<CharacterInformation, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>> response) {
        yield return WaitForRandom();

        // A friend of the list answers with his own leader, as the guild members' leaders do.
        FriendInformation friend;
        if (friendInfos != null && friendInfos.TryGetValue(friend_nfguid, out friend))
        {
            response(friend.leaderInfo, new Dictionary<long, NewItemInformation>(), new Dictionary<long, RuneInformation>());
            yield break;
        }
        // This path passes null for both dictionaries, unlike the empty ones above, so a callback
        // must handle null item and rune maps.
        response(new CharacterInformationFriend() { owner = friend_nfguid, vnum = 28200, level = 2, star_rate = 6 }, null, null);

    }
    #endregion

    /// <summary>
    /// Pre-increments on every read, so each access yields a new ID one above the last. Reading the
    /// property twice consumes two IDs.
    /// </summary>
    long MailID { get { return ++mailIDGenerator; } }

    /// <summary>
    /// TimeSpan(0, 4, 30, 0) is days, hours, minutes, seconds, so the mail expires 4 hours 30
    /// minutes after Now. rewardList is stored as passed, including null.
    /// </summary>
    MailInformation CreateMail(string title, string msg, List<RewardInfo> rewardList) {
        MailInformation info = new MailInformation() {
            id = MailID,
            title = title,
            msg = msg,
            rewards = rewardList,
            sender_nickname = "nickname",
            leader_vnum = 39500,
            ExpiredTS = Now + new TimeSpan(0, 4, 30, 0)
        };
        return info;
    }

    /// <summary>
    /// Builds a mail with one FRIENDSHIP reward of "10" that expires one minute after Now. Unlike
    /// CreateMail, it also sets leader_cnum.
    /// </summary>
    MailInformation CreateFriendshipMail() {
        MailInformation info = new MailInformation() {
            id = MailID,
            title = "Text_Mail_Reward_Heart",
            msg = string.Empty,
            rewards = new List<RewardInfo> { new RewardInfo() { reward = REWARD_TYPE.FRIENDSHIP, value0 = "10" } },
            sender_nickname = "Nickname",
            leader_vnum = 39500,
            leader_cnum = 39501,
            ExpiredTS = this.Now + new TimeSpan(0, 0, 1, 0)
        };
        return info;
    }

    #region Mail

    /// <summary>
    /// Fills the mailbox only when mailInfos has no entries, and mailInfos must be non-null because
    /// Count is read first. While any mail remains, nothing is added; once every mail is claimed or
    /// deleted, the next call refills the box with fresh IDs. With 28 entries in rewards, one fill
    /// adds 28 single-reward mails, 28 link mails without rewards, 28 link mails with three
    /// rewards, 28 text mails with three rewards and 10 friendship mails: 122 in all.
    /// </summary>
    public override IEnumerator UpdateMailInfo() {
        yield return WaitForRandom();
        if (mailInfos.Count == 0) {

            // Assigns a new dictionary instead of clearing, so code still holding the previous
            // instance keeps that old object.
            mailInfos = new Dictionary<long, MailInformation>();

            RewardInfo goldReward = new RewardInfo() { reward = REWARD_TYPE.GOLD, value0 = "10000" };
            RewardInfo userExpReward = new RewardInfo() { reward = REWARD_TYPE.USER_EXP, value0 = "100" };
            RewardInfo cashReward = new RewardInfo() { reward = REWARD_TYPE.CASH, value0 = "100" };
            RewardInfo keyReward = new RewardInfo() { reward = REWARD_TYPE.KEY, value0 = "100" };
            RewardInfo arenaKeyReward = new RewardInfo() { reward = REWARD_TYPE.ARENA_KEY, value0 = "5" };
            RewardInfo gemReward = new RewardInfo() { reward = REWARD_TYPE.GEM_GREEN, value0 = "3", value1 = "10" };
            RewardInfo soulstoneReward = new RewardInfo() { reward = REWARD_TYPE.SOULSTONE_RED, value0 = "10" };
            RewardInfo normalScrollReward = new RewardInfo() { reward = REWARD_TYPE.NORMAL_SCROLL, value0 = "5" };
            RewardInfo rareScrollReward = new RewardInfo() { reward = REWARD_TYPE.RARE_SCROLL, value0 = "3" };
            RewardInfo eventScroll4Reward = new RewardInfo() { reward = REWARD_TYPE.EVENT_SCROLL, value0 = "4" };
            RewardInfo eventScroll5Reward = new RewardInfo() { reward = REWARD_TYPE.EVENT_SCROLL, value0 = "5" };
            RewardInfo jobScrollReward = new RewardInfo() { reward = REWARD_TYPE.JOB_SCROLL, value0 = "4" };
            RewardInfo choiceScroll4Reward = new RewardInfo() { reward = REWARD_TYPE.SELECT_SCROLL, value0 = "4" };
            RewardInfo choiceScroll5Reward = new RewardInfo() { reward = REWARD_TYPE.SELECT_SCROLL, value0 = "5" };
            RewardInfo goldenTicketReward = new RewardInfo() { reward = REWARD_TYPE.GOLDEN_TICKET, value0 = "5" };
            RewardInfo exp2xReward = new RewardInfo() { reward = REWARD_TYPE.EXP2X, value0 = "1440" };
            RewardInfo guildcoin = new RewardInfo() { reward = REWARD_TYPE.GUILD_POINT, value0 = "300" };
            RewardInfo EventItem00 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_00, value0 = "10" };
            RewardInfo EventItem01 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_01, value0 = "1" };
            RewardInfo EventItem02 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_02, value0 = "2" };
            RewardInfo EventItem03 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_03, value0 = "3" };
            RewardInfo EventItem04 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_04, value0 = "4" };
            RewardInfo EventItem05 = new RewardInfo() { reward = REWARD_TYPE.EVENT_ITEM_05, value0 = "5" };
            RewardInfo AdventCost = new RewardInfo() { reward = REWARD_TYPE.ADVENT_KEY, value0 = "6" };
            RewardInfo Grinder = new RewardInfo() { reward = REWARD_TYPE.GRINDER, value0 = "1016" };

            // Element 0 of the hero, item-per and rune-per tables is read directly, so each table
            // must be non-empty or these lines throw IndexOutOfRangeException.
            CHeroData[] heroInfo = GameDataTable.Instance().GetHeroInfos();

            RewardInfo heroReward = new RewardInfo() { reward = REWARD_TYPE.HERO, value0 = heroInfo[0].vnum.ToString(), value1 = "2" };

            CItemPerData[] itemPerDataInfos = GameDataTable.Instance().GetItemPerDatas();
            RewardInfo itemReward = new RewardInfo() { reward = REWARD_TYPE.ITEM, value0 = ITEM_TYPE.SWORD.ToString(), value1 = itemPerDataInfos[0].id.ToString() };

            CRunePerData[] runePerDataInfos = GameDataTable.Instance().GetRunePerDatas();
            // The rune reward stores a RUNE_TYPE name in value0 and a per-data id in value1.
            // GetMailReward's RUNE branch parses exactly these two strings, with Enum.Parse and
            // int.Parse.
            RewardInfo runeReward = new RewardInfo() { reward = REWARD_TYPE.RUNE, value0 = CSDataLibrary.RUNE_TYPE.Rune1.ToString(), value1 = runePerDataInfos[0].id.ToString() };



            // Mails are created in this array's order, so runeReward receives the lowest ID of the
            // batch and EventItem05 the highest of the single-reward mails.
            var rewards = new RewardInfo[] { runeReward, goldReward, userExpReward, cashReward, keyReward, arenaKeyReward,
                gemReward, soulstoneReward, normalScrollReward, rareScrollReward, eventScroll4Reward, eventScroll5Reward, jobScrollReward, choiceScroll4Reward, choiceScroll5Reward,
                goldenTicketReward, heroReward, itemReward, exp2xReward, guildcoin, EventItem00, Grinder, AdventCost, EventItem01, EventItem02, EventItem03, EventItem04, EventItem05 };

            //  아이템
            foreach (var reward in rewards) {

                // The title joins the enum name and value0, e.g. the gold reward gives
                // "Reward!!GOLD10000".
                MailInformation mail = CreateMail("Reward!!" + reward.reward + reward.value0, string.Empty, new List<RewardInfo>() { reward });

                mailInfos.Add(mail.id, mail);
            }

            //  URL TEST
            for (int i = 0; i < rewards.Length; i++) {

                // These mails keep a null rewards list; GetFriendshipMailsToAll passes over them
                // through its null check.
                MailInformation mail = CreateMail("URL Test!!", string.Empty, null);
                // Each link mail gets one image address and the same link for both platforms.
                mail.ImageURL = "http://toucharcade.com/wp-content/uploads/2010/02/Icon-512x512.jpg";
                mail.LinkURL_ANDROID = "http://studio.example/";
                mail.LinkURL_IOS = "http://studio.example/";

                mailInfos.Add(mail.id, mail);
            }

            //  URL TEST
            for (int i = 0; i < rewards.Length; i++) {

                MailInformation mail = CreateMail("URL Test with Item!", string.Empty, null);
                mail.ImageURL = "http://toucharcade.com/wp-content/uploads/2010/02/Icon-512x512.jpg";
                mail.LinkURL_ANDROID = "http://studio.example/";
                mail.LinkURL_IOS = "http://studio.example/";

                // The same three RewardInfo instances are shared by every mail in this loop and
                // the next, and also by the single-reward mails that use them, so changing one
                // instance changes it everywhere.
                mail.rewards = new List<RewardInfo>();
                mail.rewards.Add(goldReward);
                mail.rewards.Add(userExpReward);
                mail.rewards.Add(heroReward);

                mailInfos.Add(mail.id, mail);
            }

            for (int i = 0; i < rewards.Length; i++) {

                // Same three shared rewards as the loop above, but with a body text and no image
                // or links.
                MailInformation mail = CreateMail("Text with Item!", "Hello! Welocome to Hell!!", null);

                mail.rewards = new List<RewardInfo>();
                mail.rewards.Add(goldReward);
                mail.rewards.Add(userExpReward);
                mail.rewards.Add(heroReward);
                mailInfos.Add(mail.id, mail);
            }

            //  우정포인트
            for (int i = 0; i < 10; i++) {
                // Each friendship mail is worth 10 points and expires one minute after this call's
                // Now.
                MailInformation mail = CreateFriendshipMail();
                mailInfos.Add(mail.id, mail);
            }

        }
    }

    /// <summary>
    /// An unknown ID ends the coroutine quietly; a known mail is only flagged as read and stays in
    /// mailInfos.
    /// </summary>
    public override IEnumerator ReadMail(long uid) {
        yield return WaitForRandom();

        if (mailInfos.ContainsKey(uid) == false) {
            yield break;
        }
        var mail = mailInfos[uid];
        mail.isRead = true;
    }


    /// <summary>
    /// Claims a single mail (it leaves the mailbox, as GetMailRewards' mails do) and builds the
    /// returned RewardInformation. An unknown ID exits without calling the response. Hero, item and rune rewards go into the returned object.
    /// Friendship and rare scroll rewards are applied straight to the user data in the second loop.
    /// </summary>
    public override IEnumerator GetMailReward(long mailID, Action<RewardInformation> response, List<string> optional_value = null) {
        yield return WaitForRandom();

        if (mailInfos.ContainsKey(mailID) == false) {
            yield break;
        }
        var mail = mailInfos[mailID];
        // gotReward is set before removal, so anyone still holding this MailInformation sees it as
        // claimed.
        mail.gotReward = true;
        mailInfos.Remove(mailID);

        RewardInformation retRewardInfo = new RewardInformation();
        // count indexes optional_value. Every reward advances it by one at the end of the loop,
        // and each select-item reward also consumes one extra slot through ++count. Example: for
        // rewards [GOLD, SELECT_ITEM_SWORD, SELECT_ITEM_RING], GOLD moves count from 0 to 1, the
        // sword reads slots 1 and 2, and the ring reads slots 3 and 4.
        int count = 0;
        foreach (var reward in mail.rewards) {
            // A job scroll reward produces a hero built with CreateHero(0, 0), and HERO is
            // assigned a new list at this point.
            if (reward.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL) {

                CharacterInformation hero = CreateHero(0, 0);

                //  추가
                retRewardInfo.HERO = new List<CharacterInformation>();
                retRewardInfo.HERO.Add(hero);

            } else if (reward.reward == CSDataLibrary.REWARD_TYPE.ITEM
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE
                || reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING) {

                // A plain ITEM reward matches no case in the switch below, so itemType stays NONE
                // and nothing is created; count still advances by one for it.
                CSDataLibrary.ITEM_TYPE itemType = CSDataLibrary.ITEM_TYPE.NONE;

                switch (reward.reward) {
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD: { itemType = CSDataLibrary.ITEM_TYPE.SWORD; } break;
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE: { itemType = CSDataLibrary.ITEM_TYPE.PLATE; } break;
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE: { itemType = CSDataLibrary.ITEM_TYPE.ROBE; } break;
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING: { itemType = CSDataLibrary.ITEM_TYPE.EARRING; } break;
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE: { itemType = CSDataLibrary.ITEM_TYPE.NECKLACE; } break;
                    case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING: { itemType = CSDataLibrary.ITEM_TYPE.RING; } break;
                }

                if (itemType != CSDataLibrary.ITEM_TYPE.NONE) {
                    // value0 must be an integer and value1 an ITEM_GRADE name, matched
                    // case-insensitively. optional_value must hold an ITEM_SET name followed by an
                    // ITEM_STAT name at the current position; Enum.Parse throws on an unknown
                    // name, and the default null argument throws as soon as it is indexed.
                    var itemStarRate = int.Parse(reward.value0);
                    var itemGrade = (CSDataLibrary.ITEM_GRADE)Enum.Parse(typeof(CSDataLibrary.ITEM_GRADE), reward.value1, true);
                    CSDataLibrary.ITEM_SET selectedItemSet = (CSDataLibrary.ITEM_SET)Enum.Parse(typeof(CSDataLibrary.ITEM_SET), optional_value[count], true);
                    CSDataLibrary.ITEM_STAT selectedItemStat = (CSDataLibrary.ITEM_STAT)Enum.Parse(typeof(CSDataLibrary.ITEM_STAT), optional_value[++count], true);
                    NewItemInformation item = CreateItemNewWithEquipmentSelectScroll(selectedItemSet, itemType, itemGrade, itemStarRate, selectedItemStat);

                    if (retRewardInfo.ITEM == null) {
                        retRewardInfo.ITEM = new List<NewItemInformation>();
                    }

                    retRewardInfo.ITEM.Add(item);
                }
            } else if (reward.reward == CSDataLibrary.REWARD_TYPE.RUNE) {
                // The new rune, at the minimum grade of its per-data entry, is stored in runeInfo
                // and also returned in RUNE.
                RUNE_TYPE runeType = (CSDataLibrary.RUNE_TYPE)Enum.Parse(typeof(CSDataLibrary.RUNE_TYPE), reward.value0, true);
                CRunePerData runePerData = GameDataTable.Instance().GetRunePerData(int.Parse(reward.value1));
                RuneInformation rune = CreateNewRune(runeType, runePerData.GetMinGrade());
                runeInfo.Add(rune.id, rune);

                if (retRewardInfo.RUNE == null) {
                    retRewardInfo.RUNE = new List<RuneInformation>();

                }
                retRewardInfo.RUNE.Add(rune);
            }
            count++;
        }

        //첨부파일에 따로 별도의 리스팅을 할 경우 MailBox Response에 리스팅이 되어있지 않았기 때문에
        //단일 첨부파일 우정포인트를 획득하고... 모두 받기 누르면 우정포인트가 늘어나지 않는 현상이 있었음
        foreach (var reward in mail.rewards) {
            if (reward.reward == CSDataLibrary.REWARD_TYPE.FRIENDSHIP) {
                UserDataManager.instance.userinfo.friendshipScore += int.Parse(reward.value0);
            }
            //획득해준 우정포인트 만큼 미리 넣어두기
            else if (reward.reward == CSDataLibrary.REWARD_TYPE.RARE_SCROLL) {
                UserDataManager.instance.userSummonResourceInformation.rare_scroll += int.Parse(reward.value0);
                UserDataManager.instance.userSummonResourceInformation.bScrollGet = true;
            }
            else {
                RewardInformation got = new RewardInformation();
                // A separate RewardInformation per reward keeps this loop's amounts apart from
                // retRewardInfo.
                SetRewardInformation(reward.reward, reward.value0, reward.value1, got);
                GiveMailRewardToUser(got);
            }
                
           
        }

        


        // Reached only for a known mail; the callback receives heroes, items and runes, but no
        // friendship or currency totals.
        response(retRewardInfo);
    }

    /// <summary>
    /// Removes the listed mails, gives their currency rewards to the user and returns them. If any ID is unknown, the
    /// call stops without responding, and mails removed before it stay removed.
    /// </summary>
    public override IEnumerator GetMailRewards(List<long> mailIDs, Action<RewardInformation> response) {
        yield return WaitForRandom();
        RewardInformation retRewardInfo = new RewardInformation();

        // Removal happens inside the loop, one mail at a time, so an unknown ID partway through
        // leaves the earlier mails already gone.
        foreach (var mailID in mailIDs) {
            if (mailInfos.ContainsKey(mailID) == false) {
                yield break;
            }
            var mail = mailInfos[mailID];
            foreach (var reward in mail.rewards) {
                // Every reward of every listed mail is written into the one shared retRewardInfo.
                SetRewardInformation(reward.reward, reward.value0, reward.value1, retRewardInfo);
            }

            mailInfos.Remove(mailID);
        }

        // GiveMailRewardToUser does not touch friendshipScore, so the friendship total is added
        // separately on the next line.
        GiveMailRewardToUser(retRewardInfo);
        userinfo.friendshipScore += retRewardInfo.FRIENDSHIP;
        response(retRewardInfo);
    }

    /// <summary>
    /// Adds gold, cash, dungeon cost, arena cost, golden tickets and advent cost from got to
    /// userinfo. Any other field of got is ignored here and left to the caller.
    /// </summary>
    void GiveMailRewardToUser(RewardInformation got) {
        userinfo.gold += got.GOLD;
        userinfo.cash += got.CASH;
        userinfo.dungeonCost += got.DUNGEON_COST;
        userinfo.arenaCost += got.ARENA_COST;
        userinfo.goldenticket += got.GOLDEN_TICKET;
        userinfo.adventCost += got.ADVENT_COST;
    }
    
    /// <summary>
    /// Claims the mails whose rewards are all FRIENDSHIP, in dictionary enumeration order, with a
    /// projection that counts each chosen mail as 5 points against a cap of 5000. It then credits
    /// each claimed mail's actual value0 and removes those mails.
    /// </summary>
    public override IEnumerator GetFriendshipMailsToAll(Action<bool, long[], RewardInformation> rewardInfo) {
        yield return WaitForRandom();

        // This is a local copy, used only for the cap projection; the real score changes later, in
        // the reward loop.
        int MyFriendShip = UserDataManager.Instance().userinfo.friendshipScore;

        List<long> tempListID = new List<long>();

        foreach (var v in mailInfos) {
            //리워드가 있는 메일만 따로 리스팅
            //이 과정을 통해서
            if (v.Value.rewards != null && v.Value.rewards.Count > 0) {
                bool bIgnoreMail = false;
                foreach (var reward in v.Value.rewards) {
                    //위 과정에서 리스팅 된 메일 중 우정포인트만 따로 리스팅
                    if (reward.reward != CSDataLibrary.REWARD_TYPE.FRIENDSHIP) {
                        //리워드가 전부 우정포인트만 있는 경우가 아니라면 스킵
                        bIgnoreMail = true;
                        break;
                    }
                }

                if (bIgnoreMail) {
                    continue;
                }

                // Example: starting at 4990, the first friendship mail projects 4995 and the
                // second 5000, both within the cap; the third would project 5005, so the outer
                // loop breaks and two IDs are selected.
                if (MyFriendShip + 5 <= 5000) {
                    MyFriendShip += 5;
                }
                else {
                    break;
                }

                tempListID.Add(v.Value.id);
            }
        }
        
        //우정포인트 요구량 일치 상황
        if (tempListID.Count == 0) {
            // When no mail qualifies, the coroutine exits with only a warning, and rewardInfo is
            // not invoked.
            Debug.LogWarning("FriendShip lack");
            yield break;
        }
        
        //리스팅 된 아이템을 모두 받음처리 해줘야 됨
        for (int i = 0; i < tempListID.Count; i++) {
            if (mailInfos.ContainsKey(tempListID[i]) == true) {
                var mail = mailInfos[tempListID[i]];
                mail.isRead = true;
            }
        }

        RewardInformation retRewardInfo = new RewardInformation();

        //리워드 정보를 적용 시킴
        for (int i = 0; i < tempListID.Count; i++) {
            // The IDs were taken from mailInfos and nothing has been removed since, so the indexer
            // finds each of them.
            var mail = mailInfos[tempListID[i]];
            mail.gotReward = true;

            foreach (var reward in mail.rewards) {
                if (reward.reward == CSDataLibrary.REWARD_TYPE.FRIENDSHIP) {
                    int Point = int.Parse(reward.value0);
                    retRewardInfo.FRIENDSHIP += Point;
                    // Each claimed mail's full value0 is added to both the returned total and the
                    // live friendshipScore.
                    UserDataManager.instance.userinfo.friendshipScore += Point;
                }
            }
        }

        //받은 메일 제거
        for (int i = 0; i < tempListID.Count; i++) {
            if (mailInfos.ContainsKey(tempListID[i])) {
                mailInfos.Remove(tempListID[i]);
            }
        }


        // Reports success, the claimed IDs, and the summed friendship in retRewardInfo.FRIENDSHIP.
        rewardInfo(true, tempListID.ToArray(), retRewardInfo);
    }

    /// <summary>
    /// Removes the mail whether or not its rewards were claimed; an unknown ID is a no-op.
    /// </summary>
    public override IEnumerator DeleteMail(long uid) {
        yield return WaitForRandom();

        if (mailInfos.ContainsKey(uid) == false) {
            yield break;
        }
        mailInfos.Remove(uid);
    }

    #endregion

    #region Summon

    /// <summary>
    /// Each summon type builds its heroes or items directly. Types with no case return empty
    /// arrays, and the last two callback arguments are always null.
    /// </summary>
    public override IEnumerator SummonHero(SUMMON_TYPE type, int targetVnum, Action<CharacterInformation[], NewItemInformation[], int[], int[]> response, bool IsCommonCamera = true) {
        yield return WaitForRandom();

        List<CharacterInformation> resultHeroes = new List<CharacterInformation>();
        List<NewItemInformation> resultItems = new List<NewItemInformation>();

        switch (type) {
            case SUMMON_TYPE.NORMAL_SCROLL: {
                    // Random.Range(1, 3) with int arguments excludes 3, so the second argument is
                    // 1 or 2.
                    resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(1, 3)));
                }
                break;
            case SUMMON_TYPE.NORMAL_SCROLL_10: {
                    for (int i = 0; i < 10; i++) {
                        resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(1, 3)));
                    }
                }
                break;
            case SUMMON_TYPE.RARE_SCROLL: {
                    // Random.Range(3, 4) can only return 3.
                    resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(3, 4)));
                }
                break;
            case SUMMON_TYPE.FRIEND_SCROLL: {
                    resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(1, 3)));
                }
                break;
            case SUMMON_TYPE.SOUL_STONE: {
                    var heroInfo = GameDataTable.Instance().GetHeroInfo(targetVnum);
                    // userSummonResourceInformation.soul_stones[(int)heroInfo.Prop] 의 값은 0,1,2,3,4 와 (int)heroInfo.Prop 의 0,1,2,3,4 해당 속성의 값이 매칭되지 않음.
                    int idx = 0;
                    // Unlisted property values fall through with idx left at 0.
                    switch (heroInfo.Prop) {
                        case PROPERTY_TYPE.Fire:
                            idx = 0;
                            break;
                        case PROPERTY_TYPE.Water:
                            idx = 1;
                            break;
                        case PROPERTY_TYPE.Forest:
                            idx = 2;
                            break;
                        case PROPERTY_TYPE.Light:
                            idx = 3;
                            break;
                        case PROPERTY_TYPE.Dark:
                            idx = 4;
                            break;
                    }

                    int count;
                    // TryGetValue leaves count at 0 for a hero with no entry, so a first soul
                    // stone summon costs nothing. heroSoulStoneInfos must be non-null here.
                    heroSoulStoneInfos.TryGetValue(targetVnum, out count);
                    // The cost grows with past summons and is capped by SoulStoneMax. Example:
                    // count 2, SoulStoneMin 10 and SoulStoneDelta 5 give 2*10 + 2*5 = 30; with
                    // SoulStoneMax 25 the cost becomes 25.
                    int need_count = count * heroInfo.SoulStoneMin + count * heroInfo.SoulStoneDelta;
                    need_count = Mathf.Min(need_count, heroInfo.SoulStoneMax);
                    userSummonResourceInformation.soul_stones[idx] -= need_count;
                    resultHeroes.Add(CreateHero(targetVnum, 1));

                    // Recording the summon raises the count, and with it the cost of the next soul
                    // stone summon of this hero.
                    if (heroSoulStoneInfos.ContainsKey(targetVnum) == false) {
                        heroSoulStoneInfos.Add(targetVnum, 1);
                    }
                    else {
                        heroSoulStoneInfos[targetVnum]++;
                    }
                }
                break;
            case SUMMON_TYPE.CRYSTAL_SCROLL: {
                    // Random.Range(3, 5) yields 3 or 4.
                    resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(3, 5)));
                }
                break;
            case SUMMON_TYPE.CRYSTAL_SCROLL_10:
            case SUMMON_TYPE.CRYSTAL_SCROLL_10_1: {
                    // Both ten-pull crystal variants produce 11 heroes.
                    for (int i = 0; i < 11; i++) {
                        resultHeroes.Add(CreateHero(0, UnityEngine.Random.Range(3, 5)));
                    }
                }
                break;
            case SUMMON_TYPE.FRIEND_ITEM_SCROLL: {
                    // The created item is stored in newItemInfo as well as returned.
                    NewItemInformation newItem = CreateItemNew(CSDataLibrary.ITEM_SET.SetATK, ITEM_TYPE.PLATE, ITEM_GRADE.MAGIC, 2);
                    newItemInfo.Add(newItem.id, newItem);
                    resultItems.Add(newItem);
                }
                break;
            case SUMMON_TYPE.JOB_SCROLL_HEALER:
            case SUMMON_TYPE.JOB_SCROLL_TANKER:
            case SUMMON_TYPE.JOB_SCROLL_MELEE:
            case SUMMON_TYPE.JOB_SCROLL_RANGED:
            case SUMMON_TYPE.JOB_SCROLL_SUPPORT: {
                    // All five job variants produce the same CreateHero(0, 4) call, whatever the
                    // job.
                    resultHeroes.Add(CreateHero(0, 4));
                }
                break;
            case SUMMON_TYPE.SOULSTONE_SCROLL_1: {
                    // The hero vnum is the first RewardValue of the first gacha row for this
                    // product, so the result never varies; a fixed 100 is taken from
                    // soul_stones[0].
                    List<CShopGachaData> gacha = GameDataTable.Instance().GetShopGachaDatas(CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1);
                    int notRandom = gacha[0].RewardValues[0];
                    {
                        CHeroData charData = GameDataTable.Instance().GetHeroInfo(notRandom);
                        resultHeroes.Add(CreateHero(charData.vnum, charData.StartStarRate));
                    }

                    userSummonResourceInformation.soul_stones[0] -= 100;
                }
                break;
            case SUMMON_TYPE.SOULSTONE_SCROLL_2: {
                    // Same pattern as SOULSTONE_SCROLL_1, charging soul_stones[1].
                    List<CShopGachaData> gacha = GameDataTable.Instance().GetShopGachaDatas(CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2);
                    int notRandom = gacha[0].RewardValues[0];
                    {
                        CHeroData charData = GameDataTable.Instance().GetHeroInfo(notRandom);
                        resultHeroes.Add(CreateHero(charData.vnum, charData.StartStarRate));
                    }

                    userSummonResourceInformation.soul_stones[1] -= 100;
                }
                break;
            case SUMMON_TYPE.SOULSTONE_SCROLL_3: {
                    // Same pattern, charging soul_stones[2].
                    List<CShopGachaData> gacha = GameDataTable.Instance().GetShopGachaDatas(CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3);
                    int notRandom = gacha[0].RewardValues[0];
                    {
                        CHeroData charData = GameDataTable.Instance().GetHeroInfo(notRandom);
                        resultHeroes.Add(CreateHero(charData.vnum, charData.StartStarRate));
                    }

                    userSummonResourceInformation.soul_stones[2] -= 100;
                }
                break;
            case SUMMON_TYPE.SOULSTONE_SCROLL_4: {
                    // Same pattern, charging soul_stones[3].
                    List<CShopGachaData> gacha = GameDataTable.Instance().GetShopGachaDatas(CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4);
                    int notRandom = gacha[0].RewardValues[0];
                    {
                        CHeroData charData = GameDataTable.Instance().GetHeroInfo(notRandom);
                        resultHeroes.Add(CreateHero(charData.vnum, charData.StartStarRate));
                    }

                    userSummonResourceInformation.soul_stones[3] -= 100;
                }
                break;
            case SUMMON_TYPE.SOULSTONE_SCROLL_5: {
                    // Same pattern, charging soul_stones[4].
                    List<CShopGachaData> gacha = GameDataTable.Instance().GetShopGachaDatas(CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5);
                    int notRandom = gacha[0].RewardValues[0];
                    {
                        CHeroData charData = GameDataTable.Instance().GetHeroInfo(notRandom);
                        resultHeroes.Add(CreateHero(charData.vnum, charData.StartStarRate));
                    }

                    userSummonResourceInformation.soul_stones[4] -= 100;
                }
                break;


        }

        response(resultHeroes.ToArray(), resultItems.ToArray(), null, null);

        yield break;
    }

    /// <summary>
    /// Builds heroSoulStoneInfos only when it is still null. Each hero gets an entry with
    /// probability about one half; the float Range(0f, 1f) can return either end, and the test uses
    /// &lt;= 0.5.
    /// </summary>
    public override IEnumerator GetHeroSoulStoneInfos() {
        yield return WaitForRandom();

        // soulStoneInfos

        if (heroSoulStoneInfos != null) {
            yield break;
        }

        heroSoulStoneInfos = new Dictionary<int, int>();


        var heroes = GameDataTable.Instance().GetHeroInfos();

        for (int i = 0; i < heroes.Length; i++) {

            bool bSummon = UnityEngine.Random.Range(0f, 1f) <= 0.5f ? true : false;

            if (bSummon) {
                int vnum = heroes[i].vnum;

                // The int overload excludes 10, so a recorded count is 0 to 9. Heroes left without
                // an entry read as 0 through SummonHero's TryGetValue.
                int summon_count = UnityEngine.Random.Range(0, 10);

                heroSoulStoneInfos.Add(vnum, summon_count);
            }

        }
    }

    /// <summary>
    /// type is not consulted: every call makes the same heroic sword, stores it in ITEMS rather
    /// than newItemInfo, and subtracts 100 from friendshipScore without checking the balance.
    /// </summary>
    public override IEnumerator SummonItem(SUMMON_TYPE type, Action<NewItemInformation> response) {
        yield return WaitForRandom();
        NewItemInformation item = CreateItemNew(CSDataLibrary.ITEM_SET.SetATK, CSDataLibrary.ITEM_TYPE.SWORD, CSDataLibrary.ITEM_GRADE.HEROIC, 2);
        ITEMS.Add(item.id, item);
        userinfo.friendshipScore -= 100;

        response(item);
    }
    #endregion 
}
