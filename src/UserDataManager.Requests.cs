/*
 * Declares the whole request surface of UserDataManager as coroutines. Abstract requests must be
 * overridden by every concrete manager. A virtual request's body serves only managers that lack
 * it: it logs through LogNoRequest and calls the callback once with a failure value such as false,
 * null or 0, during its first step, then ends without yielding. Callbacks are called without null
 * checks except in GetEventInfo and GetGuildWarDefenceParty, so callers must pass them. The two
 * client-log requests log a warning instead of an error.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CSDataLibrary;

/// <summary>
/// The requests of the user-data manager. Those both managers answer are abstract; a request only
/// one of them answers fails plainly on the other: it logs that this manager has no such request
/// and answers failure through its callback.
/// </summary>
public abstract partial class UserDataManager : MonoBehaviour
{
	// Requests both managers answer.
	public abstract IEnumerator AnswerToFriendAddRequest(bool answer, long targetNFGUID, Action<bool, string> response);
	/// <summary>
	/// Like every request here, this returns a coroutine, so callers start it with StartCoroutine
	/// and may yield on it until the answer is handled.
	/// </summary>
	public abstract IEnumerator BuyGuildShopGoods(CProductData.PRODUCT_TYPE type, Action<bool> response);
	public abstract IEnumerator BuyShopItem(int package_index);
	public abstract IEnumerator CancelAddRequest(long targetNFGUID);
	/// <summary>
	/// The four flags choose which option slots keep their value when the options are changed.
	/// </summary>
	public abstract IEnumerator ChangeItemOption(long target, bool lockSlot1, bool lockSlot2, bool lockSlot3, bool lockSlot4);
	public abstract IEnumerator CheckVersion(Action<bool> responseNeedUpdate);
	public abstract IEnumerator DeleteFriend(long targetNFGUID, Action<bool> response);
	public abstract IEnumerator DeleteGuildForumData(long DataId, long DataOwner);
	public abstract IEnumerator DeleteMail(long uid);
	public abstract IEnumerator DeleteUserForumData(long ContentId, long DataId);
	public abstract IEnumerator DrawWorldGacha(int id, Action<int> response);
	public abstract IEnumerator EnhanceRune(long target, long[] materials);
	public abstract IEnumerator EnterArena(long target_nfguid, int stage, bool bRevenge, long battleID, Action<bool> response);
	public abstract IEnumerator EnterWorldBoss(int boss_id, Party[] enterParties, Action<bool, string> onResponse);
	/// <summary>
	/// HeroEquipmentScript passes the hero slot from its GetSlotIndex, 0 to 5 in itemSlot order.
	/// </summary>
	public abstract IEnumerator EquipItemTo(long heroID, long itemID, int slotIdx);
	public abstract IEnumerator EquipRuneTo(long heroID, long runeID, int slotIdx);
	public abstract IEnumerator FixedPromoteRune(long target, long material, Action<RuneInformation> onResponse);
	public abstract IEnumerator FusionItem(long target, long[] materials);
	public abstract IEnumerator GetAddAwaitingList(Action<List<FriendInformation>> response);
	public abstract IEnumerator GetAllWorldGachaWinnersName(int id, int shopType, Action<List<string>> response);
	public abstract IEnumerator GetArenaDefenceList(Action<List<ArenaOpponentInformation>> response);
	public abstract IEnumerator GetArenaDefenceParty(Action<Party> response);
	/// <summary>
	/// Default values of abstract methods apply to calls through UserDataManager, so callers get
	/// false here whatever an override declares.
	/// </summary>
	public abstract IEnumerator GetArenaInfo(Action<bool> response_perfectrefresh, bool ignoreFailureMessage = false);
	public abstract IEnumerator GetArenaReplayData(bool bDefence, long battleId, Action<string> response);
	public abstract IEnumerator GetArenaReward(Action<ArenaInfomation, RewardInformation> response);
	public abstract IEnumerator GetArenaUserRank(ARENA_RANK_TYPE listType, int page, Action<List<ArenaOpponentInformation>> response);
	public abstract IEnumerator GetAttendenceInfo();
	public abstract IEnumerator GetChapterReward(long id, Action<RewardInformation> response);
	public abstract IEnumerator GetChapterRewardInfo();
	public abstract IEnumerator GetCostumeInformation();
	public abstract IEnumerator GetDailyBonusInfo(CProductData.PRODUCT_TYPE type, Action<bool, int> response);
	public abstract IEnumerator GetEventLocalizationURL(Action<bool, string> callback);
	public abstract IEnumerator GetEventReward(string eventID, string triggerID, Action<bool, EventProgressData> callback);
	public abstract IEnumerator GetEventText(string fileKey, Action<bool, string> onResponse);
	public abstract IEnumerator GetFriendLeaderInfo(long friend_nfguid, Action<CharacterInformation, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>> response);
	public abstract IEnumerator GetFriendPartyInformation(long targetNFGUID, Action<Dictionary<long, CharacterInformation>, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>, PartyInformation> response);
	public abstract IEnumerator GetFriendshipMailsToAll(Action<bool, long[], RewardInformation> rewardInfo);
	public abstract IEnumerator GetGameFriendList();
	public abstract IEnumerator GetGrinderInformation();
	public abstract IEnumerator GetGuildForumData(int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response);
	public abstract IEnumerator GetGuildPointInfo(Action<bool, int, int> response);
	public abstract IEnumerator GetHallOfHonor(HALL_OF_HONOR_MODE mode, int page, int limit, System.Action<HallOfHonorInformation[], int> response);
	public abstract IEnumerator GetHeroSoulStoneInfos();
	public abstract IEnumerator GetItems();
	public abstract IEnumerator GetLimitedGoodsInfo();
	/// <summary>
	/// optional_value defaults to null for calls made through this class.
	/// </summary>
	public abstract IEnumerator GetMailReward(long mailID, Action<RewardInformation> response, List<string> optional_value = null);
	public abstract IEnumerator GetMailRewards(List<long> mailIDs, Action<RewardInformation> response);
	public abstract IEnumerator GetPartyInfo();
	public abstract IEnumerator GetQuestInfo();
	public abstract IEnumerator GetQuestReward(long id, Action<RewardInformation> response);
	public abstract IEnumerator GetRecommendFriendList(Action<List<FriendInformation>> responseSuccess);
	public abstract IEnumerator GetRequestAddFriendList(Action<List<FriendInformation>> response);
	public abstract IEnumerator GetRunes();
	public abstract IEnumerator GetScenarioHeroInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, Action<List<CharacterInformationScenario>> response);
	public abstract IEnumerator GetShopPackageList(Action<DateTime, List<ShopItemInformation>> response);
	public abstract IEnumerator GetTableDatas(Action<Dictionary<string,string>> response);
	public abstract IEnumerator GetTargetPartyInfo(PARTY_TYPE type, long target, int max_idx, Action<Party[], Dictionary<long, CharacterInformation>> onResponse);
	public abstract IEnumerator GetUserForumData(long ContentId, int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response);
	public abstract IEnumerator GetWorldBossInfo(Action<bool, WorldBossInfo> response);
	public abstract IEnumerator GetWorldBossReward(int boss_id, Action<bool, long, double, long> response);
	public abstract IEnumerator GetWorldBossScore(int boss_id, Action<bool, Dictionary<long, long>> response);
	public abstract IEnumerator GetWorldGachaInfo(Action<WorldGachaInformation> response);
	/// <summary>
	/// Takes the item and the grinder as ids; HeroEquipmentScript keeps its grinder selection as a
	/// UID for this purpose.
	/// </summary>
	public abstract IEnumerator GrindingItem(long ItemId, long GrinderId);
	public abstract IEnumerator HeroMix(int target_MixID, long[] materials, Action<CharacterInformation> response);
	public abstract IEnumerator ItemGrinderReset(long ItemId);
	public abstract IEnumerator LeaveArena(int result, Action<RewardInformation, ArenaResultInfomation> response, UserPlayData playData, string battleStatistics);
	public abstract IEnumerator LeaveWorldBoss(DungeonLeaveReason reason, UserPlayData playData, int boss_id);
	public abstract IEnumerator LikeGuildForumData(long DataId, bool isLike);
	public abstract IEnumerator LikeUserForumData(long ContentId, long DataId, bool isLike);
	/// <summary>
	/// is_lock is the state wanted after the call; HeroEquipmentScript sends the inverse of the
	/// current one.
	/// </summary>
	public abstract IEnumerator LockItem(long target, bool is_lock);
	public abstract IEnumerator LockRune(long target, bool is_lock);
	public abstract IEnumerator MileageGoodGet(Action<bool> response);
	public abstract IEnumerator OpenRuneSlot(long heroID, int slotIdx, Action<bool> onResponse);
	public abstract IEnumerator RandomPromoteRune(long target, long material, Action<RuneInformation> onResponse);
	public abstract IEnumerator ReadMail(long uid);
	public abstract IEnumerator RefineGem(GEM_TYPE src_type, int src_grade, bool bDecomposition, Action<bool> response);
	public abstract IEnumerator RefineRainbowGem(Action<bool> response);
	public abstract IEnumerator RefreshArenaOpponents();
	public abstract IEnumerator RefreshShopItems(Action<DateTime, List<ShopItemInformation>> response);
	public abstract IEnumerator ReleaseFavoriteHeroes(List<int> slotIndices, List<long> favoriteHeroes, Action<bool> response);
	public abstract IEnumerator RequestAddFriend(long targetNFGUID, Action<bool> response);
	public abstract IEnumerator RequestChangeCostumeState(long target, CostumeState costumeState);
	public abstract IEnumerator RequestEquipCostume(long target, int costumeID);
	public abstract IEnumerator SearchFriend(string nickname, Action<FriendInformation> response);
	public abstract IEnumerator SellGrinder(List<long> ids);
	/// <summary>
	/// HeroEquipmentScript sends a copy of its selection, so an override may keep the list.
	/// </summary>
	public abstract IEnumerator SellItem(List<long> ids);
	public abstract IEnumerator SellRune(List<long> ids);
	public abstract IEnumerator SendFriendshipMailTo(long targetNFGUID, Action<bool> response);
	public abstract IEnumerator SendFriendshipMailsToAll(Action<long[]> response);
	public abstract IEnumerator SetArenaDefenceParty(Party defenceParty);
	public abstract IEnumerator SetParty(PARTY_TYPE type, int idx, Party party);
	public abstract IEnumerator ShopUnlockSlot(Action<ShopItemInformation> response);
	/// <summary>
	/// IsCommonCamera defaults to true for calls made through this class.
	/// </summary>
	public abstract IEnumerator SummonHero(SUMMON_TYPE type, int targetVnum, Action<CharacterInformation[], NewItemInformation[], int[], int[]> response, bool IsCommonCamera = true);
	public abstract IEnumerator SummonItem(SUMMON_TYPE type, Action<NewItemInformation> response);
	/// <summary>
	/// Takes only the item id, so an override must find the hero the item is on by itself.
	/// </summary>
	public abstract IEnumerator UnequipItem(long itemID);
	public abstract IEnumerator UnequipRune(long runeID);
	public abstract IEnumerator UnlockFavoriteSlot(int slotIndex, Action<bool> response);
	public abstract IEnumerator UpdateMailInfo();
	public abstract IEnumerator UseFriendLeader(long friendNFGUID, Action<bool> response);
	public abstract IEnumerator UseScenarioHero(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, List<int> slots, Action<bool> response);
	public abstract IEnumerator VoteUserForumPoint(long ContentId, int Point, Action<int, int> onResponse);
	public abstract IEnumerator WriteGuildForumData(string message);
	public abstract IEnumerator WriteUserForumData(long ContentId, string message);

	// Requests only one of the managers answers.
	public virtual IEnumerator AgreeGuildRequest(long guild_id, long nfguid, System.Action<bool> onResponse)
	{
		// The log names the runtime manager type and this request, through LogNoRequest.
		LogNoRequest("AgreeGuildRequest");
		// Called with no null check, so a caller must pass a callback even though it only hears
		// failure.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator AwakeHero(long targetHeroId, Action<long> response)
	{
		LogNoRequest("AwakeHero");
		// Answers 0 in place of an id, so a caller must read 0 as no result.
		response(0);
		yield break;
	}

	public virtual IEnumerator BuyNickNameChange(string name, Action<bool> responseSuccess)
	{
		LogNoRequest("BuyNickNameChange");
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator BuyResource(CProductData.PRODUCT_TYPE type, Action<bool> responseSuccess, string optional = "")
	{
		LogNoRequest("BuyResource");
		// The optional string is ignored, and the callback always gets false.
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator BuySlots(SLOT_TYPE slotType, Action<bool> responseSuccess)
	{
		LogNoRequest("BuySlots");
		// Reports failure for any slot type.
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator CancelGuildJoin(long id)
	{
		LogNoRequest("CancelGuildJoin");
		// No callback exists, so the caller only sees the coroutine end with nothing changed.
		yield break;
	}

	public virtual IEnumerator ChangeGuildOwner(long nfguid)
	{
		LogNoRequest("ChangeGuildOwner");
		yield break;
	}

	public virtual IEnumerator ChangeGuildSubOwner(long nfguid)
	{
		LogNoRequest("ChangeGuildSubOwner");
		yield break;
	}

	public virtual IEnumerator Cheat(string cheat, string[] arguments)
	{
		// The cheat text and arguments are not sent anywhere; only the log records the call.
		LogNoRequest("Cheat");
		yield break;
	}

	public virtual IEnumerator ClearGuildRaidZone(Action<bool> onResponse, UserPlayData playData)
	{
		LogNoRequest("ClearGuildRaidZone");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator CreateGuild(string name, bool freeJoin, Action<bool> onResponse)
	{
		LogNoRequest("CreateGuild");
		// Reports the guild as not created.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator CulvertReset(Action<bool> onResponse)
	{
		LogNoRequest("CulvertReset");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator DeleteGuild(Action<bool> onResponse)
	{
		LogNoRequest("DeleteGuild");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator DungeonEnter(WORLD_TYPE world, int act, int stage, Party enterParty, DUNGEON_DIFFICULTY difficulty, bool isAutoRepeat , System.Action<bool, bool> responseSuccess)
	{
		LogNoRequest("DungeonEnter");
		// Both flags are false, so the enter failed and no second state applies.
		responseSuccess(false, false);
		yield break;
	}

	public virtual IEnumerator DungeonLeave(DungeonLeaveReason reason, UserPlayData playData, System.Action<DungeonFinishInfo> responseSuccess)
	{
		LogNoRequest("DungeonLeave");
		// A null DungeonFinishInfo is the failure answer; a caller must check for it before
		// reading results.
		responseSuccess(null);
		yield break;
	}

	public virtual IEnumerator DungeonRevive(Action<bool> response)
	{
		LogNoRequest("DungeonRevive");
		// Reports that the revive did not happen.
		response(false);
		yield break;
	}

	public virtual IEnumerator EditFavoriteHeroes(int slotIndex, List<long> favoriteHeroes, Action<bool> response)
	{
		LogNoRequest("EditFavoriteHeroes");
		// Reports that the favorites were not saved.
		response(false);
		yield break;
	}

	public virtual IEnumerator EnhanceHero(string slot, string materialSlot, Action<bool> responseSuccess)
	{
		LogNoRequest("EnhanceHero");
		// The slot and material strings are ignored.
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator EnterCheckGuildWarBattle(long target_nfguid, int defencePartyIndex, Party offenceParty, Action<bool> onResponse)
	{
		LogNoRequest("EnterCheckGuildWarBattle");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator EnterCheckWorldBoss(int boss_id, Action<bool, string> onResponse)
	{
		LogNoRequest("EnterCheckWorldBoss");
		// The message string is null, so a caller that shows it must check first.
		onResponse(false, null);
		yield break;
	}

	public virtual IEnumerator EnterGuildRaid(Party enterParty, GuildMemberInformation mercenary, Action<bool, string> onResponse)
	{
		LogNoRequest("EnterGuildRaid");
		// Same (false, null) answer as EnterGuildRaidCheck, so both raid steps fail the same way.
		onResponse(false, null);
		yield break;
	}

	public virtual IEnumerator EnterGuildRaidCheck(Party enterParty, GuildMemberInformation mercenary, Action<bool, string> onResponse)
	{
		LogNoRequest("EnterGuildRaidCheck");
		onResponse(false, null);
		yield break;
	}

	public virtual IEnumerator EnterGuildWarBattle(long target_nfguid, int defencePartyIndex, Party offenceParty, Action<bool> onResponse)
	{
		LogNoRequest("EnterGuildWarBattle");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator ExileGuildMemeber(long nfguid, Action<bool> onResponse)
	{
		LogNoRequest("ExileGuildMemeber");
		// Reports that the member was not removed.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator ExtractSoulStone(List<long> materials, Action<bool> onResponse)
	{
		LogNoRequest("ExtractSoulStone");
		// Reports failure; no materials are used up.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator FusionHero(long target, long[] materials, System.Action<bool> response)
	{
		LogNoRequest("FusionHero");
		// The target and materials are untouched; only false is reported.
		response(false);
		yield break;
	}

	public virtual IEnumerator GetArenaOpponentPartyInfo(long target_nfguid, Action<Party, Dictionary<long, CharacterInformation>> response)
	{
		LogNoRequest("GetArenaOpponentPartyInfo");
		// Both the party and its hero map are null.
		response(null, null);
		yield break;
	}

	public virtual IEnumerator GetChallengeEventProgress(string eventID,Action<bool, EventProgressData> callback)
	{
		LogNoRequest("GetChallengeEventProgress");
		// No progress data comes with the failure.
		callback(false, null);
		yield break;
	}

	public virtual IEnumerator GetChallengeEventReward(string eventID, string triggerID,Action<bool> callback)
	{
		LogNoRequest("GetChallengeEventReward");
		callback(false);
		yield break;
	}

	public virtual IEnumerator GetCharacterInfo(List<long> reqCharIds = null)
	{
		// reqCharIds defaults to null, and here it is ignored.
		LogNoRequest("GetCharacterInfo");
		yield break;
	}

	public virtual IEnumerator GetCulvertInfo(Action<CulvertInfo> onResponse)
	{
		LogNoRequest("GetCulvertInfo");
		// A null info is the only answer.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetDungeonOpenInfo(WORLD_TYPE world)
	{
		LogNoRequest("GetDungeonOpenInfo");
		yield break;
	}

	public virtual IEnumerator GetDungeonRankInfo(DUNGEON_RANK_MODE mode, WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty, Action<bool, DungeonRankInfo[]> responseSuccess)
	{
		LogNoRequest("GetDungeonRankInfo");
		// The rank array is null, not empty, so callers must check before looping.
		responseSuccess(false, null);
		yield break;
	}

	public virtual IEnumerator GetEventInfo(Action<bool, string[]> callback = null)
	{
		LogNoRequest("GetEventInfo");
		// One of the two callbacks here that may be omitted; the null check skips it.
		if (callback != null)
			callback(false, null);
		yield break;
	}

	public virtual IEnumerator GetEventProgress(string eventID, Action<bool, EventProgressData> callback)
	{
		LogNoRequest("GetEventProgress");
		// Unlike GetEventInfo, this callback must be passed.
		callback(false, null);
		yield break;
	}

	public virtual IEnumerator GetFavoriteHeroes()
	{
		LogNoRequest("GetFavoriteHeroes");
		yield break;
	}

	public virtual IEnumerator GetFriendByKIDs(string[] KIDs, Action<List<FriendInformation>> response)
	{
		LogNoRequest("GetFriendByKIDs");
		// The friend list is null, not empty.
		response(null);
		yield break;
	}

	public virtual IEnumerator GetGuildAwaitingList(Action<List<GuildInfo>> onResponse)
	{
		LogNoRequest("GetGuildAwaitingList");
		// A null list means no guilds were read.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildHistroy(Action<List<GuildHistory>> onResponse)
	{
		LogNoRequest("GetGuildHistroy");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildInfo(long id, Action<GuildInfo> onResponse)
	{
		LogNoRequest("GetGuildInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildMemberLeaderInfo(long nfguid, System.Action<CharacterInformation, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>> response)
	{
		LogNoRequest("GetGuildMemberLeaderInfo");
		// Leader, items and runes are all null.
		response(null, null, null);
		yield break;
	}

	public virtual IEnumerator GetGuildRaidCurrentTotalRanking(Action<GuildRaidTotalRankInfo> onResponse)
	{
		LogNoRequest("GetGuildRaidCurrentTotalRanking");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildRaidInfo(long guildId, System.Action<GuildRaidInfo> OnResponse, bool bShowMsg = false)
	{
		LogNoRequest("GetGuildRaidInfo");
		// bShowMsg is ignored, and no message is shown beyond the log.
		OnResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildRaidPrevTotalRanking(Action<GuildRaidTotalRankInfo> onResponse)
	{
		LogNoRequest("GetGuildRaidPrevTotalRanking");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildRecommentList(bool joinable, Action<List<GuildInfo>> onResponse)
	{
		LogNoRequest("GetGuildRecommentList");
		// joinable has no effect here; the list is null.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildRewardHistroy(Action<List<GuildHistory>> onResponse)
	{
		LogNoRequest("GetGuildRewardHistroy");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildSearch(string name, Action<GuildInfo> onResponse)
	{
		LogNoRequest("GetGuildSearch");
		// A search finds no guild and answers null.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarBannedHeroesInfo(Action<List<int>> onResponse)
	{
		LogNoRequest("GetGuildWarBannedHeroesInfo");
		// The banned hero list is null, not empty.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarBattleInfo(int camp, Action<GuildWarSituation> onResponse)
	{
		LogNoRequest("GetGuildWarBattleInfo");
		// The camp number is ignored.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarBattleReplayData(long battleId, Action<string> onResponse)
	{
		LogNoRequest("GetGuildWarBattleReplayData");
		// Replay data is null, so no replay can start.
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarCurrentSeasonTotalRanking(Action<TotalSeasonRankingInfo> onResponse)
	{
		LogNoRequest("GetGuildWarCurrentSeasonTotalRanking");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarDefenceBattleRecords(int prevDate, Action<GuildWarGuildDetailInfo, BattleRecordInfo[], GuildWarInfo[]> onResponse)
	{
		LogNoRequest("GetGuildWarDefenceBattleRecords");
		// All three parts are null, the record array included.
		onResponse(null, null, null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarDefenceDeck(long target, long target_guild_id, Action<Party, Dictionary<long, CharacterInformation>> onResponse1, Action<Party, Dictionary<long, CharacterInformation>> onResponse2)
	{
		LogNoRequest("GetGuildWarDefenceDeck");
		onResponse1(null, null);
		// Both callbacks are called, first onResponse1 and then onResponse2.
		onResponse2(null, null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarDefenceParty(int isCopy, Action onFailure = null)
	{
		LogNoRequest("GetGuildWarDefenceParty");
		// onFailure is optional and is the only callback, so it runs only when one was passed.
		if (onFailure != null)
			onFailure();
		yield break;
	}

	public virtual IEnumerator GetGuildWarInfo(Action<WarInfo> onResponse)
	{
		LogNoRequest("GetGuildWarInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarJoinIn(Action<bool> onResponse)
	{
		LogNoRequest("GetGuildWarJoinIn");
		// false answers that the guild war join state could not be read.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator GetGuildWarOffenceBattleRecords(int prevDate, Action<GuildWarGuildDetailInfo, BattleRecordInfo[], GuildWarInfo[]> onResponse)
	{
		LogNoRequest("GetGuildWarOffenceBattleRecords");
		onResponse(null, null, null);
		yield break;
	}

	public virtual IEnumerator GetGuildWarPreviousSeasonTotalRanking(Action<TotalSeasonRankingInfo> onResponse)
	{
		LogNoRequest("GetGuildWarPreviousSeasonTotalRanking");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetGuildWareHouseItems(Action<List<GuildWareHouseRequestedItemInfo>> onResponse)
	{
		LogNoRequest("GetGuildWareHouseItems");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetHardTowerReset(Action<bool> onResponse)
	{
		LogNoRequest("GetHardTowerReset");
		// Reports that no reset happened.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator GetHotTimeEvents(Action<bool> response)
	{
		LogNoRequest("GetHotTimeEvents");
		// false reports that the events were not read.
		response(false);
		yield break;
	}

	public virtual IEnumerator GetInviteInfo(Action<InviteInfo> onSuccess)
	{
		LogNoRequest("GetInviteInfo");
		onSuccess(null);
		yield break;
	}

	public virtual IEnumerator GetLobbyNewInfo()
	{
		LogNoRequest("GetLobbyNewInfo");
		yield break;
	}

	public virtual IEnumerator GetTowerHardHistory(int no, int limit, Action<TowerHistoryInfo[]> onResponse)
	{
		LogNoRequest("GetTowerHardHistory");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerHardInfo(Action<TowerInfo> onResponse)
	{
		LogNoRequest("GetTowerHardInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerHardMyInfo(Action<TowerMyInfo> onResponse)
	{
		LogNoRequest("GetTowerHardMyInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerHardRank(int no, int page, int limit, TOWER_RANK_MODE mode, Action<TowerRankInfo[], int> onResponse)
	{
		LogNoRequest("GetTowerHardRank");
		// A null array with a count of 0, so a paged view shows nothing.
		onResponse(null, 0);
		yield break;
	}

	public virtual IEnumerator GetTowerHistory(int no, int limit, Action<TowerHistoryInfo[]> onResponse)
	{
		LogNoRequest("GetTowerHistory");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerInfo(Action<TowerInfo> onResponse)
	{
		LogNoRequest("GetTowerInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerMyInfo(Action<TowerMyInfo> onResponse)
	{
		LogNoRequest("GetTowerMyInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GetTowerRank(int no, int page, int limit, TOWER_RANK_MODE mode, Action<TowerRankInfo[], int> onResponse)
	{
		LogNoRequest("GetTowerRank");
		// Same (null, 0) answer as GetTowerHardRank.
		onResponse(null, 0);
		yield break;
	}

	public virtual IEnumerator GetUnlockedPropDungeonInfo(Action<Dictionary<int, System.DateTime>> response)
	{
		LogNoRequest("GetUnlockedPropDungeonInfo");
		// The unlock times map is null, not empty.
		response(null);
		yield break;
	}

	public virtual IEnumerator GetUserGemInformation()
	{
		LogNoRequest("GetUserGemInformation");
		yield break;
	}

	public virtual IEnumerator GetUserInfo(long nfguid, Action<FriendInformation, Dictionary<long, CharacterInformation>, Party> response)
	{
		LogNoRequest("GetUserInfo");
		// All three parts are null, so a profile view must check each one.
		response(null, null, null);
		yield break;
	}

	public virtual IEnumerator GetUserParty(long nfguid, PARTY_TYPE partyType, int partyIdx, Action<Party, Dictionary<long, CharacterInformation>> response)
	{
		LogNoRequest("GetUserParty");
		// The party type and index are ignored.
		response(null, null);
		yield break;
	}

	public virtual IEnumerator GetUserSummonResourceInformation()
	{
		LogNoRequest("GetUserSummonResourceInformation");
		yield break;
	}

	public virtual IEnumerator GetWorldBossPartyInfo(int boss_id, long target, bool bPrev, Action<Party[], Dictionary<long, CharacterInformation>> onResponse)
	{
		LogNoRequest("GetWorldBossPartyInfo");
		// bPrev has no effect; both parts are null.
		onResponse(null, null);
		yield break;
	}

	public virtual IEnumerator GetWorldBossRankList(int boss_id, string type, int page, Action<WorldBossRankInfo, List<WorldBossRankInfo>> response)
	{
		LogNoRequest("GetWorldBossRankList");
		// Both the own rank and the list are null.
		response(null, null);
		yield break;
	}

	public virtual IEnumerator GetWorldBuffInfo()
	{
		LogNoRequest("GetWorldBuffInfo");
		yield break;
	}

	public virtual IEnumerator GetWorldInfo(WORLD_TYPE world)
	{
		LogNoRequest("GetWorldInfo");
		yield break;
	}

	public virtual IEnumerator GuildWareHouseRequestedItemsFromMember(Action<List<GuildWareHouseRequestedItemInfo>> onResponse)
	{
		LogNoRequest("GuildWareHouseRequestedItemsFromMember");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator GuildWareHouseRewardItemRequestFromMember(long requestItemID, Action<bool> onResponse)
	{
		LogNoRequest("GuildWareHouseRewardItemRequestFromMember");
		// Reports that no reward was requested.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator InviteKakaoFriend(string friend_uuid, Action<InviteInfo> onSuccess)
	{
		LogNoRequest("InviteKakaoFriend");
		// A null InviteInfo is the failure answer.
		onSuccess(null);
		yield break;
	}

	public virtual IEnumerator LeaveGuildRaid(DungeonLeaveReason reason, UserPlayData playData)
	{
		LogNoRequest("LeaveGuildRaid");
		yield break;
	}

	public virtual IEnumerator LeaveGuildWarBattle(int result, Action<RewardInformation, Assets.script.Guild.GuildWar.BattleResultInformation> response, UserPlayData playData, string battleStatistics)
	{
		LogNoRequest("LeaveGuildWarBattle");
		// Both the reward and the battle result are null.
		response(null, null);
		yield break;
	}

	public virtual IEnumerator LimitBreakHero(long targetHeroId, long materialHeroId)
	{
		LogNoRequest("LimitBreakHero");
		yield break;
	}

	public virtual IEnumerator LockHero(long target, bool is_lock)
	{
		LogNoRequest("LockHero");
		yield break;
	}

	public virtual IEnumerator Login(string userId, bool guestMode, string testId, Action<bool> responseSuccess)
	{
		LogNoRequest("Login");
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator OpenGuildAuction(Action<GuildAuctionInfo> onResponse)
	{
		LogNoRequest("OpenGuildAuction");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator OpenInviteReward(Action<InviteInfo> onSuccess)
	{
		LogNoRequest("OpenInviteReward");
		onSuccess(null);
		yield break;
	}

	public virtual IEnumerator PromoteHero(long targetHeroId, long[] materialHeroIds)
	{
		LogNoRequest("PromoteHero");
		yield break;
	}

	public virtual IEnumerator RejectGuildRequest(long guild_id, long nfguid)
	{
		LogNoRequest("RejectGuildRequest");
		yield break;
	}

	public virtual IEnumerator RequestGuildBuff(Action<bool, int> onResponse)
	{
		LogNoRequest("RequestGuildBuff");
		onResponse(false, 0);
		// false with a value of 0.
		yield break;
	}

	public virtual IEnumerator RequestGuildCheck(Action<bool> onResponse)
	{
		LogNoRequest("RequestGuildCheck");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator RequestGuildCheckReward(Action<int> onRewardGrade)
	{
		LogNoRequest("RequestGuildCheckReward");
		// A reward grade of 0 is the failure answer.
		onRewardGrade(0);
		yield break;
	}

	public virtual IEnumerator RequestGuildContributionRankReward(Action<int, int, int> onResponse)
	{
		LogNoRequest("RequestGuildContributionRankReward");
		// All three values are 0.
		onResponse(0, 0, 0);
		yield break;
	}

	public virtual IEnumerator RequestGuildContributionReward(Action<int> onResponse)
	{
		LogNoRequest("RequestGuildContributionReward");
		onResponse(0);
		yield break;
	}

	public virtual IEnumerator RequestGuildContributionScore(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, bool bWin, System.Action<int> onResponse)
	{
		LogNoRequest("RequestGuildContributionScore");
		// A score of 0, whatever the world, stage or win flag.
		onResponse(0);
		yield break;
	}

	public virtual IEnumerator RequestGuildJoin(long id, Action<bool> onDirectJoined)
	{
		LogNoRequest("RequestGuildJoin");
		// false reads as not joined directly.
		onDirectJoined(false);
		yield break;
	}

	public virtual IEnumerator RequestGuildLevelUp(Action<bool> onResponse)
	{
		LogNoRequest("RequestGuildLevelUp");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator RequestGuildMark(int emblem, Action<bool> onResponse)
	{
		LogNoRequest("RequestGuildMark");
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator RequestGuildRaidReward(System.Action<int> OnResponse)
	{
		LogNoRequest("RequestGuildRaidReward");
		OnResponse(0);
		yield break;
	}

	public virtual IEnumerator RequestGuildRankInfo(Action<List<GuildInfo>> onResponse)
	{
		LogNoRequest("RequestGuildRankInfo");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator RequestGuildTenderItem(long itemID, Action<GuildAuctionInfo> onResponse)
	{
		LogNoRequest("RequestGuildTenderItem");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator RequestGuildWareHouseMemberRewardGiving(List<long> nfguid, List<KeyValuePair<long, string>> lstSelectItems, GuildWareHouseScript.GuildWareItemType type, Action<bool> onResponse)
	{
		LogNoRequest("RequestGuildWareHouseMemberRewardGiving");
		// The member list and items are ignored, and false is reported.
		onResponse(false);
		yield break;
	}

	public virtual IEnumerator RequestNotice(Action<List<NoticeInformation>> response)
	{
		LogNoRequest("RequestNotice");
		response(null);
		yield break;
	}

	public virtual IEnumerator RequestSendGuildWareHouseItem(long itemID, Action<GuildAuctionInfo> onResponse)
	{
		LogNoRequest("RequestSendGuildWareHouseItem");
		onResponse(null);
		yield break;
	}

	public virtual IEnumerator SellHero(List<long> ids)
	{
		LogNoRequest("SellHero");
		yield break;
	}

	public virtual IEnumerator SendClientLog<T>(T obj, string _findKey)
	{
		// Client logs are only sent by a manager that has a server to send them to.
		Debug.LogWarning(string.Format("{0} has no request SendClientLog", GetType().Name));
		yield break;
	}

	public virtual IEnumerator SendClientUILog<T>(T obj, string _findKey)
	{
		// Client logs are only sent by a manager that has a server to send them to.
		Debug.LogWarning(string.Format("{0} has no request SendClientUILog", GetType().Name));
		yield break;
	}

	public virtual IEnumerator SetGuildJoinType(long guild_id, bool bFree, Action<bool> response)
	{
		LogNoRequest("SetGuildJoinType");
		response(false);
		yield break;
	}

	public virtual IEnumerator SetGuildRaidDungeon(int dungeonID, System.Action<bool> onReserved)
	{
		LogNoRequest("SetGuildRaidDungeon");
		// Reports that the dungeon was not reserved.
		onReserved(false);
		yield break;
	}

	public virtual IEnumerator SetGuildWarDefenceParty(Party defenceParty, int partyIndex)
	{
		LogNoRequest("SetGuildWarDefenceParty");
		yield break;
	}

	public virtual IEnumerator SetGuildWarJoinIn(bool bJoinIn)
	{
		LogNoRequest("SetGuildWarJoinIn");
		yield break;
	}

	public virtual IEnumerator SetNickname(string nickname, Action<bool> responseSuccesss)
	{
		LogNoRequest("SetNickname");
		// Reports that the nickname was not set.
		responseSuccesss(false);
		yield break;
	}

	public virtual IEnumerator SetPlayerLeader(long id, Action<bool> responseSuccess)
	{
		LogNoRequest("SetPlayerLeader");
		// Reports that the leader did not change.
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator TestGetHero(int vnum, System.Action<bool> responseSuccess)
	{
		LogNoRequest("TestGetHero");
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator TestSetup(string cheat , string value0, string value1, string value2, string value3, System.Action<bool> responseSuccess)
	{
		LogNoRequest("TestSetup");
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator TranscendenceHero(long target, long material, Action<bool, CharacterInformation> response)
	{
		LogNoRequest("TranscendenceHero");
		// false with a null hero, so no updated hero record comes back.
		response(false, null);
		yield break;
	}

	public virtual IEnumerator UnlockPropDungeon(int propNo, Action<bool> response)
	{
		LogNoRequest("UnlockPropDungeon");
		// Reports that the dungeon stays locked.
		response(false);
		yield break;
	}

	public virtual IEnumerator Unregister(Action<bool> responseSuccess)
	{
		LogNoRequest("Unregister");
		// Reports failure for the unregister request.
		responseSuccess(false);
		yield break;
	}

	public virtual IEnumerator UpdateGuildInfo(string notice, string introduce)
	{
		LogNoRequest("UpdateGuildInfo");
		yield break;
	}

	public virtual IEnumerator UpdateInfo()
	{
		LogNoRequest("UpdateInfo");
		yield break;
	}

	public virtual IEnumerator WithdrawalGuild()
	{
		LogNoRequest("WithdrawalGuild");
		yield break;
	}

	public virtual IEnumerator WriteEvent(string type, string param)
	{
		LogNoRequest("WriteEvent");
		yield break;
	}

	protected void LogNoRequest(string request)
	{
		// GetType().Name gives the runtime subclass, so the error names the concrete manager that
		// lacks the request, in the form "<type> has no request <name>".
		Debug.LogError(string.Format("{0} has no request {1}", GetType().Name, request));
	}
}
