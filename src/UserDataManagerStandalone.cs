/*
 * Stands in for the game server with a local, in-memory account so the client can run without a
 * network: each request waits a random delay, edits the inherited state (userinfo, charInfo,
 * mailInfos, limitedGoodsInformation and others) in place, then reports through its callback.
 * Initialize runs Login once, and Login builds a fixed rich account, seeds it through the Get*
 * coroutines in turn and sets the event calendars. BuyResource is the main path for purchases: it
 * bills store products first, then applies one case per product type and records the buy. Heroes
 * made here come from CreateCharacter, which derives skill unlocks from the skill table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public partial class UserDataManagerStandalone : UserDataManager
{
    /// <summary>
    /// Opponent and guild-war dictionaries below keep each side's party, heroes, items and runes
    /// apart, keyed by long ids.
    /// </summary>
    Dictionary<int, DateTime> unlockedPropDungeonInfos = new Dictionary<int, DateTime>();
    Dictionary<long, Party> arenaOpponentParty = new Dictionary<long, Party>();
    Dictionary<long, CharacterInformation> arenaOpponentHeroes = new Dictionary<long, CharacterInformation>();
    Dictionary<long, NewItemInformation> arenaOpponentItems = new Dictionary<long, NewItemInformation>();
    Dictionary<long, RuneInformation> arenaOpponentRunes = new Dictionary<long, RuneInformation>();
    private bool bLogged = false;
    private bool bInDungeon = false;
    /// <summary>
    /// The id generators are static, so every instance in the process shares one counter per kind
    /// and a new manager does not restart them.
    /// </summary>
    private static long itemIDGenerator = 0;
    private static long runeIDGenerator = 0;
    Dictionary<long, FriendInformation> recommendFriendDict;
    Dictionary<long, FriendInformation> requestAddDict;
    Dictionary<long, FriendInformation> awaitingDict;
    FriendInformation searchedFriend;
    private static long heroIDGenerator = 0;
    private static long mailIDGenerator = 0;

    List<ArenaOpponentInformation> arenaMyLeagueRankers;
    List<ArenaOpponentInformation> arenaMyFriendRankers;
    List<ArenaOpponentInformation> arenaAllRankers;

    List<ShopItemInformation> shopPackageList;

    WorldGachaInformation worldGachaInfo;
    UserForumInformation TestForumInfo;
    /// <summary>
    /// Upper bound on shop package slots; the list it limits starts null until filled.
    /// </summary>
    private int shopPackageListMaxSlot = 3;
    private long LastContentId = -1;
    private int requestCount = 0;
    private List<UserForumData> TestContentData = new List<UserForumData>();
    private UserDataManager.InviteInfo testInviteInfo = new UserDataManager.InviteInfo();
    private List<GuildInfo> recommendList;
    private List<GuildInfo> awaitingList;
    private List<GuildInfo> guildList;
    private GuildInfo myGuildInfo = null;
    private GuildAuctionInfo auctionInfo = null;
    private List<GuildWareHouseRequestedItemInfo> wareHouseItemInfo;
    private List<GuildWareHouseRequestedItemInfo> requestedItemList = new List<GuildWareHouseRequestedItemInfo>();
    private List<int> guildWarBattleUsedCharVnums = new List<int>();
    private List<int> guildWarBattleUsedCharShortVnumsForCheck = new List<int>();
    /// <summary>
    /// Starts true, so guild war membership is on by default for this local account.
    /// </summary>
    private bool guildWarJoinInForTest = true;

    private List<Assets.script.Guild.GuildWar.GuildWarMemberInfo> warMemberInfos = new List<Assets.script.Guild.GuildWar.GuildWarMemberInfo>();
    private List<Assets.script.Guild.GuildWar.GuildWarPlayerInfo> warPlayerInfos = new List<Assets.script.Guild.GuildWar.GuildWarPlayerInfo>();
    private Dictionary<long, Party> guildWarOpponentParty = new Dictionary<long, Party>();
    private Dictionary<long, CharacterInformation> guildWarOpponentHeroes = new Dictionary<long, CharacterInformation>();
    private Dictionary<long, NewItemInformation> guildWarOpponentItems = new Dictionary<long, NewItemInformation>();
    private Dictionary<long, RuneInformation> guildWarOpponentRunes = new Dictionary<long, RuneInformation>();

    /// <summary>
    /// Logs in only on the first call, as Login sets bLogged at its end; later calls go straight to
    /// the base initialisation.
    /// </summary>
    public override IEnumerator Initialize()
    {
        if (!bLogged)
        {
            // Uses the OS account name in guest mode with no test id, and ignores the result,
            // since the local login always succeeds.
            yield return StartCoroutine(Login(System.Environment.UserName, true, null, (bool success) => { }));
        }

        yield return StartCoroutine(base.Initialize());
    }

    //버전체크
    public override IEnumerator CheckVersion(Action<bool> responseNeedUpdate)
    {
        yield return WaitForRandom();
        // Reports an update as needed whenever GetRand returns at most 0.5, so the answer changes
        // from run to run.
        responseNeedUpdate((UtilFunctions.GetRand() <= 0.5f));
    }

    public override IEnumerator Login(string userId, bool guestMode, string testId,  Action<bool> responseSuccess)
    {
        yield return WaitForRandom();

        // A fresh UserInfo replaces any earlier one before the seeding coroutines below run, since
        // CreateCharacter reads userinfo.nfguid for each hero's owner.
        userinfo = new UserInfo();
        userinfo.username = System.Environment.UserName;
        userinfo.nfguid = 1;
        userinfo.level = 11;
        userinfo.exp = 0;
        // maxKey is read from the new object, so the key count starts full at whatever cap
        // UserInfo reports.
        userinfo.dungeonCost = userinfo.maxKey;
        // Arena cost is filled to the cap for level 1, not for the level 11 set above.
        userinfo.arenaCost = Constants.MAX_ARENA_COST(1);
        userinfo.friendshipScore = 4950;
        userinfo.cash = 10000000;
        userinfo.gold = 10000000;
        userinfo.honor = 999;
        userinfo.soulcoin = 10000;
        userinfo.leaderHeroID = 1;
        userinfo.MileagePoint = 7000;
        userinfo.heroSlotBuyCount = 38;
        userinfo.guildPoint = 4000;
        userinfo.GuestMode = guestMode;

        ExploreOpenCost = 20000;
        ExploreImmediatelyCompleteCost = 1;

        // The seeding steps run one after another; GetCharacterInfo is passed null so it fills an
        // empty roster.
        yield return StartCoroutine(GetCharacterInfo(null));
        yield return StartCoroutine(GetItems());
        yield return StartCoroutine(GetRunes());
        yield return StartCoroutine(GetUserGemInformation());
        yield return StartCoroutine(GetUserSummonResourceInformation());
        yield return StartCoroutine(GetPartyInfo());
        yield return StartCoroutine(UpdateMailInfo());
        yield return StartCoroutine(GetAttendenceInfo());
        yield return StartCoroutine(GetLimitedGoodsInfo());
        yield return StartCoroutine(GetCostumeInformation());
        yield return StartCoroutine(GetGrinderInformation());

        // Start and end are the same instant, so each of these guild inspection windows has zero
        // length and is long past.
        guildContribInspectionStartDate = new DateTime(1970, 1, 1);
        guildContribInspectionEndDate = new DateTime(1970, 1, 1);
        guildRaidInspectionStartDate = new DateTime(1970, 1, 1);
        guildRaidInspectionEndDate = new DateTime(1970, 1, 1);

        // All guild arena and world boss windows are laid out as hour offsets from today's
        // midnight, so they move with the local date.
        DateTime startDate = DateTime.Today;
        // Example: inspection runs from 00:00 to 01:00 today, party selection 01:00 to 12:00, and
        // the battle window covers all of today.
        guildArenaInspectionStartDate = startDate;             //< 대항전 조사전 시작일                            
        guildArenaInspectionEndDate = startDate.AddHours(1);           //< 대항전 조사전 종료일
        guildArenaSetPartyStartDate = startDate.AddHours(1);           //< 대항전 파티 선택 시작일
        guildArenaSetPartyEndDate = startDate.AddHours(12);            //< 대항전 파티 선택 종료일
        guildArenaBattleStartDate = startDate;                 //< 대항전 공성전 시작일
        guildArenaBattleEndDate = startDate.AddHours(24);              //< 대항전 공성전 종료일
        // All seven weekday numbers are listed, so the battle cycle includes every day.
        guildArenaBattleWeek = new List<int>() { 0, 1, 2, 3, 4, 5, 6 };                      //< 공성전 주기 (요일)

        worldBossInspectionStartDate = startDate;              //<월드보스 조사전 시작일
        worldBossInspectionEndDate = startDate.AddHours(24);           //<월드보스 조사전 종료일
        // The world boss inspection day list is rebuilt here on each login with two entries, 1 and
        // 4.
        worldBossInspectionDay = new List<int>();
        worldBossInspectionDay.Add(1);
        worldBossInspectionDay.Add(4); //<월드보스 조사전을 진행한 요일


        event_server_url2 = "http://google.co.kr";
        // The window spans many decades, so this event link counts as open at any current date.
        event_server_url2_start_date = new DateTime(2001, 1, 1);
        event_server_url2_end_date = new DateTime(2099, 1, 1);
        event_server_url2_str = "누적구매\n이벤트";

        yield return StartCoroutine(UserDataManager.Instance().GetFavoriteHeroes());

        // The caller is told of success before the flags below are reset, so code in the callback
        // still sees bLogged as false.
        responseSuccess(true);

        bInDungeon = false;
        bTutorialEnd = false;
        // Marks the login done so Initialize will not log in again.
        bLogged = true;
    }

    public override IEnumerator RequestNotice(Action<List<NoticeInformation>> response)
    {
        yield return WaitForRandom();
        // No notices are shipped with the game data: the list is empty and the notice page is the web view's.
        response(new List<NoticeInformation>());
    }

    /// <summary>
    /// Any nickname is accepted and stored as is, with no cost or check.
    /// </summary>
    public override IEnumerator SetNickname(string nickname, Action<bool> responseSuccesss)
    {
        yield return WaitForRandom();
        userinfo.username = nickname;
        responseSuccesss(true);
    }

    /// <summary>
    /// The id is stored without checking that such a hero is in the roster.
    /// </summary>
    public override IEnumerator SetPlayerLeader(long id, Action<bool> responseSuccess)
    {
        yield return WaitForRandom();
        userinfo.leaderHeroID = id;
        responseSuccess(true);
    }

    /// <summary>
    /// Builds one hero owned by the current user at the given grade and level, with empty equipment
    /// and rune slots, and does not add it to the roster; callers do that.
    /// </summary>
    public CharacterInformation CreateCharacter(int vnum, int star_rate, int level)
    {
        CharacterInformation info = new CharacterInformation();
        info.owner = userinfo.nfguid;
        // Each call takes its id from HeroID.
        info.id = HeroID;
        info.star_rate = star_rate;
        info.level = level;
        info.vnum = vnum;
        info.itemSlot0 = 0;
        info.itemSlot1 = 0;
        info.itemSlot2 = 0;
        info.itemSlot3 = 0;
        info.exp = 0;
        // Derived from the last digit of vnum: 87403 ends in 3, giving 3 - 2 = 1; digits 0 to 2
        // give 0.
        info.trans_level = vnum % 10 > 2 ? vnum % 10 - 2 : 0;
        // Rune slots use -1 for empty, while item slots use 0.
        info.runeSlot1 = -1;
        info.runeSlot2 = -1;
        // Without a skill table row every skill level stays at its default.
        SSkillLevelInfo skillLV = GameDataTable.Instance().GetSkillSlotInfo(vnum);
        if (skillLV != null)
        {
            // A skill opens at level 1 once star_rate reaches its activation grade, else 0; a
            // closed skill also gets max level 0. Example: star_rate 4 and active_activation_2 of
            // 5 leave skill 2 at level 0 with max 0.
            info.skill_level_0 = skillLV.active_activation_0 <= star_rate ? 1 : 0;
            info.skill_max_level_0 = info.skill_level_0 == 0 ? 0 : skillLV.active_max_0;
            info.skill_level_1 = skillLV.active_activation_1 <= star_rate ? 1 : 0;
            info.skill_max_level_1 = info.skill_level_1 == 0 ? 0 : skillLV.active_max_1;
            info.skill_level_2 = skillLV.active_activation_2 <= star_rate ? 1 : 0;
            info.skill_max_level_2 = info.skill_level_2 == 0 ? 0 : skillLV.active_max_2;
            info.passive_level = skillLV.passive_activation <= star_rate ? 1 : 0;
            info.passive_max_level = info.passive_level == 0 ? 0 : skillLV.passive_max;
            info.leader_level = skillLV.leader_activation <= star_rate ? 1 : 0;
            info.leader_max_level = info.leader_level == 0 ? 0 : skillLV.leader_max;
        }
        return info;
    }

    /// <summary>
    /// Fills the roster with heroes that serve as hero-mix materials, then adds a fixed set of
    /// heroes at set grades and levels.
    /// </summary>
    protected void CreateMixHeroes()
    {
        CHeroMixData[] mixData = GameDataTable.Instance().GetHeroMixDatas();
        foreach (var data in mixData)
        {
            foreach (var mixMat in data.materialList)
            {
                // Special recipes are skipped; for the others each material becomes a hero at the
                // recipe's grade and level, and its first two skill levels come from the recipe,
                // not the table.
                if (!data.bSpecial)
                {
                    var testHero1 = CreateCharacter(mixMat.Vnum, mixMat.star, mixMat.LEVEL);
                    testHero1.skill_level_0 = mixMat.firstSkill;
                    testHero1.skill_level_1 = mixMat.secondSkill;
                    charInfo.Add(testHero1.id, testHero1);
                }
            }
        }

        //테스트는 일단 고정적으로 넣음
        CharacterInformation testTeran1 = CreateCharacter(80100, 4, 30);
        CharacterInformation testTeran2 = CreateCharacter(80101, 5, 30);
        CharacterInformation testTeran3 = CreateCharacter(80102, 6, 40);
        CharacterInformation testGaram1 = CreateCharacter(80200, 4, 30);
        CharacterInformation testGaram2 = CreateCharacter(80201, 5, 30);
        CharacterInformation testGaram3 = CreateCharacter(80202, 6, 30);
        CharacterInformation testQuad1 = CreateCharacter(80300, 4, 30);
        CharacterInformation testQuad2 = CreateCharacter(80301, 5, 30);
        CharacterInformation testQuad3 = CreateCharacter(80302, 6, 30);
        CharacterInformation testAbadon1 = CreateCharacter(80400, 4, 30);
        CharacterInformation testAbadon2 = CreateCharacter(80401, 5, 30);
        CharacterInformation testAbadon3 = CreateCharacter(80402, 6, 30);
        CharacterInformation testRoselle1 = CreateCharacter(80500, 4, 30);
        CharacterInformation testRoselle2 = CreateCharacter(80501, 5, 30);
        CharacterInformation testRoselle3 = CreateCharacter(80502, 6, 30);

        CharacterInformation[] mixInfo = new CharacterInformation[] { testTeran1, testTeran2, testTeran3,
            testGaram1, testGaram2, testGaram3, testQuad1, testQuad2, testQuad3, testAbadon1, testAbadon2, testAbadon3,
            testRoselle1, testRoselle2, testRoselle3};

        foreach(var info in mixInfo)
        {
            // Raising a skill to its max leaves a closed skill at 0, since its max is 0.
            info.skill_level_0 = info.skill_max_level_0;
            info.skill_level_1 = info.skill_max_level_1;
            charInfo.Add(info.id, info);
        }


        CharacterInformation eisenMaskTest = CreateCharacter(73200, 4, 30);
        charInfo.Add(eisenMaskTest.id, eisenMaskTest);
    }

    /// <summary>
    /// The same pass runs three times, so each costume's hero is in the roster three times over,
    /// each copy at grade 6, level 40 and with its own id.
    /// </summary>
    protected void CreateHeroCostumeTest()
    {
        CShopCostumeData[] costumeDatas = GameDataTable.Instance().GetShopCostumeDatas();
        foreach (var data in costumeDatas)
        {
            CharacterInformation costumeTest = CreateCharacter(data.HeroVnum, 6, 40);
            charInfo.Add(costumeTest.id, costumeTest);
        }

        foreach (var data in costumeDatas)
        {
            CharacterInformation costumeTest = CreateCharacter(data.HeroVnum, 6, 40);
            charInfo.Add(costumeTest.id, costumeTest);
        }

        foreach (var data in costumeDatas)
        {
            CharacterInformation costumeTest = CreateCharacter(data.HeroVnum, 6, 40);
            charInfo.Add(costumeTest.id, costumeTest);
        }
    }

    /// <summary>
    /// Adds five heroes by vnum and grade through CreateHero, which builds and stores them.
    /// </summary>
    protected void CreateTranscendenceMon()
    {
        CreateHero(815500, 4);
        CreateHero(816500, 5);
        CreateHero(818400, 5);
        CreateHero(801500, 1);
        CreateHero(801400, 1);
    }

    /// <summary>
    /// Adds a fixed set of high-grade heroes with their first three skills at the table maximum, a
    /// few with set transcendence levels, and one at set low skill levels.
    /// </summary>
    protected void CreateTranscendenceHero()
    {
        CharacterInformation wicula87403 = CreateCharacter(87403, 6, 40);
        CharacterInformation joker90102 = CreateCharacter(90102, 6, 40);
        CharacterInformation joker90103 = CreateCharacter(90103, 6, 48);
        CharacterInformation quykeml92502 = CreateCharacter(92502, 6, 40);
        // The same vnum as quykeml92502, but at grade 5 and level 22.
        CharacterInformation lvi92502 = CreateCharacter(92502, 5, 22);
        CharacterInformation flak92503 = CreateCharacter(92503, 6, 48);
        CharacterInformation quykeml92504 = CreateCharacter(92504, 6, 50);
        CharacterInformation flak89202 = CreateCharacter(89202, 6, 40);
        CharacterInformation lvi105202 = CreateCharacter(105202, 5, 22);
        CharacterInformation cade701402 = CreateCharacter(701402, 6, 40);
        CharacterInformation cade701402_2 = CreateCharacter(701402, 6, 40);

        wicula87403.skill_level_0 = wicula87403.skill_max_level_0;
        wicula87403.skill_level_1 = wicula87403.skill_max_level_1;
        wicula87403.skill_level_2 = wicula87403.skill_max_level_2;

        joker90102.skill_level_0 = joker90102.skill_max_level_0;
        joker90102.skill_level_1 = joker90102.skill_max_level_1;
        joker90102.skill_level_2 = joker90102.skill_max_level_2;

        joker90103.skill_level_0 = joker90103.skill_max_level_0;
        joker90103.skill_level_1 = joker90103.skill_max_level_1;
        joker90103.skill_level_2 = joker90103.skill_max_level_2;
        // Overrides the digit-based level; 90103 alone would give 1.
        joker90103.trans_level = 4;

        quykeml92502.skill_level_0 = quykeml92502.skill_max_level_0;
        quykeml92502.skill_level_1 = quykeml92502.skill_max_level_1;
        quykeml92502.skill_level_2 = quykeml92502.skill_max_level_2;

        lvi92502.skill_level_0 = lvi92502.skill_max_level_0;
        lvi92502.skill_level_1 = lvi92502.skill_max_level_1;
        lvi92502.skill_level_2 = lvi92502.skill_max_level_2;

        flak92503.skill_level_0 = flak92503.skill_max_level_0;
        flak92503.skill_level_1 = flak92503.skill_max_level_1;
        flak92503.skill_level_2 = flak92503.skill_max_level_2;
        flak92503.trans_level = 4;

        flak89202.skill_level_0 = flak89202.skill_max_level_0;
        flak89202.skill_level_1 = flak89202.skill_max_level_1;
        flak89202.skill_level_2 = flak89202.skill_max_level_2;

        lvi105202.skill_level_0 = lvi105202.skill_max_level_0;
        lvi105202.skill_level_1 = lvi105202.skill_max_level_1;
        lvi105202.skill_level_2 = lvi105202.skill_max_level_2;

        cade701402.skill_level_0 = cade701402.skill_max_level_0;
        cade701402.skill_level_1 = cade701402.skill_max_level_1;
        cade701402.skill_level_2 = cade701402.skill_max_level_2;
        // This copy ignores the table: skills 0 and 1 are set to level 1 and skill 2 to 0,
        // whatever the grade opened.
        cade701402_2.skill_level_0 = 1;
        cade701402_2.skill_level_1 = 1;
        cade701402_2.skill_level_2 = 0;

        quykeml92504.skill_level_0 = quykeml92504.skill_max_level_0;
        quykeml92504.skill_level_1 = quykeml92504.skill_max_level_1;
        quykeml92504.skill_level_2 = quykeml92504.skill_max_level_2;
        quykeml92504.trans_level = 5;

        charInfo.Add(wicula87403.id, wicula87403);
        charInfo.Add(joker90102.id, joker90102);
        charInfo.Add(joker90103.id, joker90103);
        charInfo.Add(quykeml92502.id, quykeml92502);
        charInfo.Add(lvi92502.id, lvi92502);
        charInfo.Add(flak92503.id, flak92503);
        charInfo.Add(flak89202.id, flak89202);
        charInfo.Add(lvi105202.id, lvi105202);
        charInfo.Add(cade701402.id, cade701402);
        charInfo.Add(cade701402_2.id, cade701402_2);
        charInfo.Add(quykeml92504.id, quykeml92504);
    }

    /// <summary>
    /// Seeds the roster only when called with no id list and the roster is empty, so the first
    /// login fills it and every later call, or any call with ids, just waits.
    /// </summary>
    public override IEnumerator GetCharacterInfo(List<long> reqCharIds)
    {
        yield return WaitForRandom();
        if (reqCharIds == null && charInfo.Count == 0)
        {
            CreateTranscendenceHero();
            CreateTranscendenceMon();
        }
    }

    public override IEnumerator BuyResource(CProductData.PRODUCT_TYPE type, Action<bool> responseSuccess, string optional = "")
    {
        // Every purchase first waits a random delay, like a server round trip.
        yield return WaitForRandom();
        // A product sold for real money (its table row has a store key) is bought through the store's billing first;
        // unpaid, nothing is granted.
        CProductData[] products = GameDataTable.Instance().FindProductByProductType(type);
        // Only the first table row for the type is checked for a store key; types with no rows
        // skip billing.
        if (products.Length > 0 && !string.IsNullOrEmpty(products[0].storeKey_Google))
        {
            string purchase = null;
            // purchase stays null unless the billing call reports a result.
            yield return StartCoroutine(IabPlatform.Instance().PurchaseItem(products[0].storeKey_Google, string.Empty, json => purchase = json));
            if (purchase == null)
            {
                responseSuccess(false);
                yield break;
            }
        }
        switch (type)
        {
            case CProductData.PRODUCT_TYPE.ARENA_MAX:
                //로컬인 경우 즉시 갱신
                userinfo.arenaCost = Constants.MAX_ARENA_COST(userinfo.level);
                userinfo.cash -= 30;

                break;
            case CProductData.PRODUCT_TYPE.KEY_100:
                //로컬인 경우 즉시 갱신
                userinfo.dungeonCost += 100;
                userinfo.cash -= 60;

                break;
            case CProductData.PRODUCT_TYPE.KEY_FRIEND_50:
                userinfo.dungeonCost += 50;
                // This bundle is paid with 500 friendship points, not cash.
                userinfo.friendshipScore -= 500;
                break;

            case CProductData.PRODUCT_TYPE.GOLD_70000:
                userinfo.gold += 70000;
                break;

            case CProductData.PRODUCT_TYPE.GOLD_150000:
                userinfo.gold += 150000;
                break;

            case CProductData.PRODUCT_TYPE.GOLD_505000:
                userinfo.gold += 505000;
                break;

            case CProductData.PRODUCT_TYPE.GOLD_1020000:
                userinfo.gold += 1020000;
                break;

            // Scroll and cash types change no currency here and are only recorded as bought below.
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_1:
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_10:
                break;

            // The soul stone shop's skill monster is paid in soul stones of all five elements (its
            // table price) and joins the heroes.
            case CProductData.PRODUCT_TYPE.SOULSTONE_SKILLMON:
                for (int i = 0; i < 5; i++)
                    userSummonResourceInformation.soul_stones[i] -= 100;
                CreateHero(818400, 5);
                break;

            case CProductData.PRODUCT_TYPE.EXPX2_1440:
                // The bonus ends after EXP_REMAIN_TIME plus the bought minutes from now: 1440
                // minutes is one day, 4320 is three and 10080 is seven.
                userinfo.exp_bonus_expire = UserDataManager.Instance().Now + userinfo.EXP_REMAIN_TIME + new TimeSpan(0, 1440, 0);
                break;
            case CProductData.PRODUCT_TYPE.EXPX2_4320:
                userinfo.exp_bonus_expire = UserDataManager.Instance().Now + userinfo.EXP_REMAIN_TIME + new TimeSpan(0, 4320, 0);
                break;
            case CProductData.PRODUCT_TYPE.EXPX2_10080:
                userinfo.exp_bonus_expire = UserDataManager.Instance().Now + userinfo.EXP_REMAIN_TIME + new TimeSpan(0, 10080, 0);
                break;

            case CProductData.PRODUCT_TYPE.CASH_1:
            case CProductData.PRODUCT_TYPE.CASH_2:
            case CProductData.PRODUCT_TYPE.CASH_3:
            case CProductData.PRODUCT_TYPE.CASH_4:
            case CProductData.PRODUCT_TYPE.CASH_5:
            case CProductData.PRODUCT_TYPE.CASH_6:
                break;

            case CProductData.PRODUCT_TYPE.PACKAGE_1:
            case CProductData.PRODUCT_TYPE.PACKAGE_2:
            case CProductData.PRODUCT_TYPE.PACKAGE_3:
            case CProductData.PRODUCT_TYPE.PACKAGE_5:
            case CProductData.PRODUCT_TYPE.PACKAGE_6:
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH:
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2:
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3:
                // Packages are marked as bought once, and each buy is also recorded after the
                // switch.
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;

            case CProductData.PRODUCT_TYPE.MONTHLY:
            case CProductData.PRODUCT_TYPE.MONTHLY_2:
                {
                    DateTime current = UserDataManager.Instance().Now;
                    // Expiry is midnight of today plus 29 days, whatever the time of purchase:
                    // bought at any hour on day D, it ends at 00:00 on D + 29.
                    DateTime expired_date = new DateTime(current.Year, current.Month, current.Day).AddDays(29);
                    DailyBonusInfo info = null;
                    // A repeat purchase reuses the entry and restarts the term from today; it does
                    // not extend the old expiry.
                    if (!dailyBonusInformation.TryGetValue(type, out info))
                    {
                        info = new DailyBonusInfo();
                        dailyBonusInformation[type] = info;
                    }
                    info.bonus_expire = expired_date;
                    // Resetting the last claim date leaves no claim on record for the new term.
                    info.last_receive_date = DateTime.MinValue;
                }
                break;

            case CProductData.PRODUCT_TYPE.MONTHLYKEY:
                {
                    DateTime current = UserDataManager.Instance().Now;
                    // The key pass follows the same rules as the monthly pass but with a 14-day
                    // term.
                    DateTime expired_date = new DateTime(current.Year, current.Month, current.Day).AddDays(14);
                    DailyBonusInfo info = null;
                    if (!dailyBonusInformation.TryGetValue(type, out info))
                    {
                        info = new DailyBonusInfo();
                        dailyBonusInformation[type] = info;
                    }
                    info.bonus_expire = expired_date;
                    info.last_receive_date = DateTime.MinValue;
                }
                break;

            case CProductData.PRODUCT_TYPE.FIRE_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.WATER_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.FOREST_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.DARK_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.LIGHT_GHOSTNASSER:
                BuyGoodsInfo nasserBuyInfo = null;
                // Each element's ghost product counts repeat buys in its own entry and costs 300
                // honor.
                if (limitedGoodsInformation.TryGetValue(type, out nasserBuyInfo))
                {
                    nasserBuyInfo.buy_count++;
                }
                else
                {
                    limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_enable = true, buy_count = 1 };
                }
                userinfo.honor -= 300;
                break;

            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_4STAR:
                userinfo.soulcoin -= 300;
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;

            case CProductData.PRODUCT_TYPE.SUMMON_5STAR:
                userinfo.soulcoin -= 7000;
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;

            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_5STAR:
                userinfo.soulcoin -= 10000;
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;

            case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
                userinfo.honor -= 2000;
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;
            case CProductData.PRODUCT_TYPE.SOULHERO:
                userinfo.soulcoin -= 100;
                break;

            case CProductData.PRODUCT_TYPE.COSTUME:
                // optional must hold a costume id as digits; the empty default makes int.Parse
                // throw, and the id must exist in the costume table.
                int costumeid = int.Parse(optional);
                CShopCostumeData costumeData = GameDataTable.Instance().GetShopCostumeData(costumeid);
                userinfo.cash -= costumeData.moneyBuy_Cash;
                userinfo.soulcoin -= costumeData.moneyBuy_SoulCoin;

                CostumeInformation costumeInfo = new CostumeInformation();
                costumeInfo.cnum = costumeData.id;
                // The new costume is added with only its costume number set.
                costumeInfos.Add(costumeInfo);
                break;

            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1:
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2:
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3:
                // Instead of marking this package bought, it enables the product whose enum value
                // is one above it, so the order of the enum decides which package opens next.
                limitedGoodsInformation[type + 1] = new BuyGoodsInfo() { buy_enable = true };
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_STARTER:
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1:
            case CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2:
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                // Started without waiting, so the reward mails arrive after their own random
                // delay, after responseSuccess has run.
                StartCoroutine(SendEquipmentPackageMail(type));
                break;
            case CProductData.PRODUCT_TYPE.EVENT_PACKAGE:
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1:
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2:
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3:
            case CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE:
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };
                break;
            case CProductData.PRODUCT_TYPE.GUERRILLACOST_1:
                limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_enable = true };
                break;
            // The guild shop's goods are paid in guild points by the guild shop request.
            case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
            case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
            case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
            case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
                // Guild goods leave here: the guild shop coroutine gets the callback, so the
                // record and the success call below are skipped for them.
                yield return StartCoroutine(BuyGuildShopGoods(type, responseSuccess));
                yield break;
        }

        // Each type that leaves the switch normally ends with a fresh record of one buy, which
        // replaces any record written in its case above.
        limitedGoodsInformation[type] = new BuyGoodsInfo() { buy_count = 1 };

        responseSuccess(true);
    }

    /// <summary>
    /// Builds the rewards for one equipment package and sends each reward in its own mail; other
    /// types yield no rewards and no mail.
    /// </summary>
    private IEnumerator SendEquipmentPackageMail(CProductData.PRODUCT_TYPE type)
    {
        yield return WaitForRandom();

        List<RewardInfo> packageRewards = new List<RewardInfo>();
        switch (type)
        {
            case CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1:
                // Each reward lets the player choose an item of one slot, with value0 "5" and the
                // legend grade passed as text.
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                break;

            case CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2:
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                packageRewards.Add(new RewardInfo() { reward = CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING, value0 = "5", value1 = CSDataLibrary.ITEM_GRADE.LEGEND.ToString() });
                break;
        }

        foreach (RewardInfo reward in packageRewards)
        {
            // The mail title joins a fixed phrase, the reward type name and value0, and its body
            // is empty.
            MailInformation mail = CreateMail("Equipment package reward!!" + reward.reward.ToString() + reward.value0, string.Empty, new List<RewardInfo>() { reward });
            mailInfos.Add(mail.id, mail);
        }
    }

    /// <summary>
    /// Unlike the other requests this one has no delay and charges nothing.
    /// </summary>
    public override IEnumerator BuyNickNameChange(string name, Action<bool> responseSuccess)
    {
        // An empty or null name only logs an error, and the callback is never called.
        if(string.IsNullOrEmpty(name))
        {
            UnityEngine.Debug.LogError("Name Null");
            yield break;
        }

        userinfo.username = name;
        responseSuccess(true);
    }

    public override IEnumerator BuySlots(SLOT_TYPE slotType, Action<bool> responseSuccess)
    {
        yield return WaitForRandom();

        // A purchase counts only if the slot total is under its cap and the table has a row for
        // the next purchase number.
        bool bSucced = false;
        SlotsData data = null;
        // Caps per slot type: heroes 600, items 300, stores 12, grinders 100, runes 200; other
        // slot types fail.
        if (slotType == SLOT_TYPE.HERO)
        {
            if (userinfo.HERO_SLOTS < 600)
            {
                // The table row is looked up by the next purchase number, so with heroSlotBuyCount
                // at 38 the 39th row sets the price.
                data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.HERO, userinfo.heroSlotBuyCount + 1);
                if (data != null)
                {
                    userinfo.heroSlotBuyCount++;
                    bSucced = true;
                }
            }
        }
        else if (slotType == SLOT_TYPE.ITEM)
        {
            if (userinfo.ITEM_SLOTS < 300)
            {
                data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.ITEM, userinfo.itemSlotBuyCount + 1);
                if (data != null)
                {
                    userinfo.itemSlotBuyCount++;
                    bSucced = true;
                }
            }
        }
        else if (slotType == SLOT_TYPE.STORE)
        {
            if (userinfo.STORE_SLOTS < 12)
            {
                data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.STORE, userinfo.storeSlotBuyCount + 1);
                if (data != null)
                {
                    userinfo.storeSlotBuyCount++;
                    bSucced = true;
                }
            }
        }
        else if (slotType == SLOT_TYPE.GRINDER)
        {
            if (userinfo.GRINDER_SLOTS < 100)
            {
                data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.GRINDER, userinfo.grinderSlotBuyCount + 1);
                if (data != null)
                {
                    userinfo.grinderSlotBuyCount++;
                    bSucced = true;
                }
            }
        }
        else if (slotType == SLOT_TYPE.RUNE)
        {
            if (userinfo.RUNE_SLOTS < 200)
            {
                data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.RUNE, userinfo.runeSlotBuyCount + 1);
                if (data != null)
                {
                    userinfo.runeSlotBuyCount++;
                    bSucced = true;
                }
            }

        }

        // data is non-null whenever bSucced is true here, so the price read below is guarded.
        if (bSucced)
        {
            // The row's sell type picks the currency; a balance that would go below zero reports
            // failure, and a sell type of neither kind charges nothing.
            if (data.sellType == SlotsData.SELL_TYPE.GOLD)
            {
                int nGold = userinfo.gold;

                // Example: 500 gold against a price of 800 gives -300, so the slot purchase
                // reports failure.
                if (nGold - data.SellPrice < 0)
                    bSucced = false;
                else
                    userinfo.gold -= data.SellPrice;
            }
            else if (data.sellType == SlotsData.SELL_TYPE.CASH)
            {
                int nCash = userinfo.cash;
                if (nCash - data.SellPrice < 0)
                    bSucced = false;
                else
                    userinfo.cash -= data.SellPrice;
            }
        }

        responseSuccess(bSucced);
    }

    /// <summary>
    /// ids must not be null.
    /// </summary>
    public override IEnumerator SellHero(List<long> ids)
    {
        yield return WaitForRandom();

        // Ids not in the roster are skipped; each removed hero gives a flat 200 gold and leaves its
        // favourite groups.
        foreach (var id in ids.Where((id) => charInfo.ContainsKey(id)))
        {
            userinfo.gold += 200;
            charInfo.Remove(id);
            if (heroFavorites != null)
                heroFavorites.ForEach(group => group.Remove(id));
        }
    }

    public override IEnumerator EnhanceHero(string slot, string materialSlot, Action<bool> responseSuccess)
    {
        yield return null;
    }

    //유저 정보 업데이트(게임 시작 시)
    public override IEnumerator UpdateInfo()
    {
        yield return WaitForRandom();
    }

    public override IEnumerator Unregister(Action<bool> responseSuccess)
    {
        yield return WaitForRandom();

        // Only the profile and the roster are reset; bLogged stays set, so a later Initialize does
        // not log in again.
        userinfo = new UserInfo();
        charInfo.Clear();

        responseSuccess(true);
    }
}
