/*
 * Keeps the player's whole session state in public fields and answers questions about it:
 * inventory fullness, new marks, stage lookups, cost refills, parties, quests, level-ups and guild
 * or world boss schedules. Instance() makes the single manager on first use, and Initialize() must
 * run before quest marks are read or level-ups are checked. Every time check goes through Now, the
 * device clock moved by serverAdjustTime, so the subclass that fills that offset also sets the
 * result of every window and refill. Party and favorite releases collect their targets here and
 * then send each change through SetParty or ReleaseFavoriteHeroes one at a time. Quest marks and
 * the battle log are kept on the device through PlayerPrefsScript as joined strings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;

/// <summary>
/// The player's data and the requests that change it. One manager object lives for the whole
/// session: UserDataManagerNetwork asks the game server, UserDataManagerStandalone runs the game's
/// rules on this machine. Which one is made depends on the game server named in server.json.
/// </summary>
public abstract partial class UserDataManager : MonoBehaviour
{
	#region Nested types

	public class InviteInfo
	{
		public int totalCount;
		public int rewardCount;
	}

	public enum TOWER_RANK_MODE
	{
		All,
		Guild,
		Friend,
		GAME,
	}

	public enum DUNGEON_RANK_MODE
	{
		All,
		Guild,
		Friend,
	}

	public enum HALL_OF_HONOR_MODE
	{
		Arena,
	}

	/// <summary>
	/// Progress past the last level: cnt repeat turns claimed in all, repeat_cnt the turn last
	/// claimed in the current round (0 once a round is complete), exp the experience gathered
	/// within the current turn.
	/// </summary>
	public class MaxLavelInfo
	{
		public int repeat_cnt;
		public int cnt;
		public int exp;
	}

	/// <summary>
	/// A payment the server holds as unfinished.
	/// </summary>
	public class PayloadInfo
	{
		public string payload;
	}

	#endregion

	#region Instance

	/// <summary>
	/// The one manager of the session, set either by Instance() or by the Awake of the first
	/// manager component woken.
	/// </summary>
	protected static UserDataManager instance;
	static string user_data_mgr_key = "UserDataManagerObject";

	/// <summary>
	/// Built lazily: the first call makes a GameObject and adds the chosen subclass. AddComponent
	/// runs Awake at once, which sets instance to the same component before the assignment below
	/// does.
	/// </summary>
	public static UserDataManager Instance()
	{
		if (instance == null)
		{
			GameObject obj = new GameObject(user_data_mgr_key);
			// Keeps the manager and all the player data it holds alive through scene loads.
			DontDestroyOnLoad(obj);
			// A game server named in server.json is asked through the network manager; without one
			// the local manager answers every request on this machine.
			if (string.IsNullOrEmpty(AssetBundleManager.Instance().serverUrl))
				instance = obj.AddComponent<UserDataManagerStandalone>();
			else
				instance = obj.AddComponent<UserDataManagerNetwork>();
			Debug.Log("Initialize UserDataManager: " + instance.GetType().Name);
		}
		return instance;
	}

	/// <summary>
	/// Keeps the first manager woken; a later one leaves the reference as it is.
	/// </summary>
	protected virtual void Awake()
	{
		if (instance == null)
			instance = this;
	}

	/// <summary>
	/// The manager's own start of a session: the quest marks saved on this device are read, and the
	/// level is noted for the level-up check.
	/// </summary>
	public virtual IEnumerator Initialize()
	{
		// The saved marks replace the empty sets the fields start with, so they must be loaded
		// before any screen reads GetQuestNewFlag or GetQuestFirstView.
		LoadQuestNewFlag();
		LoadQusetFirstArr();
		// Takes the level-up baseline. If userinfo is still null it stays 0, and the first
		// LevelUpResult then only records the level and shows no panel.
		if (userinfo != null)
			levelUpCheckedLevel = userinfo.level;
		yield break;
	}

	#endregion

	#region User state

	public UserInfo userinfo;
	public Dictionary<long, CharacterInformation> charInfo = new Dictionary<long, CharacterInformation>();
	public Dictionary<long, NewItemInformation> newItemInfo = new Dictionary<long, NewItemInformation>();
	public Dictionary<long, RuneInformation> runeInfo = new Dictionary<long, RuneInformation>();
	public Dictionary<long, GrinderInformation> GrinderInfos = new Dictionary<long, GrinderInformation>();
	/// <summary>
	/// Null until filled; GetParty, IsInParty, GetHeroParty and ReleaseParty all check for that.
	/// </summary>
	public Dictionary<PARTY_TYPE, Dictionary<int, Party>> partyInfo;
	/// <summary>
	/// One list of hero ids per opened favorite group; the group index is the list index.
	/// </summary>
	public List<List<long>> heroFavorites;
	public Dictionary<long, MailInformation> mailInfos = new Dictionary<long, MailInformation>();
	public Dictionary<long, FriendInformation> friendInfos;
	public Dictionary<long, QuestInformation> questInfos = new Dictionary<long, QuestInformation>();
	public List<QuestInformation> completedQuestInfos = new List<QuestInformation>();
	public List<EventCompleteInformation> completedEventInfos = new List<EventCompleteInformation>();
	public List<EventInfoData> activateEventInfos = new List<EventInfoData>();
	public List<ChapterMissionInformation> chapterRewardInfos = new List<ChapterMissionInformation>();
	public AttendanceInformation attendanceInfomation;
	public ComboAttendanceInformation comboAttendanceInformation;
	public NewbieAttendanceInformation newbieAttendanceInformation;
	public Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageInformation> attendancePackageInformation;
	public Dictionary<CProductData.PRODUCT_TYPE, AttendanceProductStatusInfo> attendanceProductsInformation = new Dictionary<CProductData.PRODUCT_TYPE, AttendanceProductStatusInfo>();
	public Dictionary<CProductData.PRODUCT_TYPE, DailyBonusInfo> dailyBonusInformation = new Dictionary<CProductData.PRODUCT_TYPE, DailyBonusInfo>();
	public Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedGoodsInformation;
	public List<CostumeInformation> costumeInfos = new List<CostumeInformation>();
	public UserGemInformation userGemInfo;
	public SummonResourceInformation userSummonResourceInformation;
	public SummonEventInformation userSummonEventInformation;
	/// <summary>
	/// Hero vnum to soul-stone summons made so far, read by GetNeedSoulStoneCount.
	/// </summary>
	public Dictionary<int, int> heroSoulStoneInfos;
	public ArenaInfomation arenaInfomation;
	public List<HotTimeInfo> hotTimeInfos = new List<HotTimeInfo>();
	public List<RewardInfo> battleRewards = new List<RewardInfo>();
	/// <summary>
	/// World to the time its limited dungeon closes, read by IsDungeonOpen.
	/// </summary>
	public Dictionary<WORLD_TYPE, DateTime> dungeonCloseTimes = new Dictionary<WORLD_TYPE, DateTime>();
	public Dictionary<string, string> csv_tables;
	public LobbyNewInfo lobbyNewInfo;
	public FestivalInformation festivalInfo;
	public WorldBossInfo worldbossInfo;
	public bool useShopProductDataForInAppBilling;

	public int nRewardedHeroes;
	public bool bTutorialEnd;
	public bool bLevelUpState;
	public bool hasUserLevelUpEvent;
	public bool hasNewMailEvent;
	public bool hasNewFriendEvent;

	public int ExploreOpenCost;
	public int ExploreImmediatelyCompleteCost;

	/// <summary>Seconds the server clock runs ahead of this device.</summary>
	public int serverAdjustTime;

	public int myRaidCost;
	public DateTime myRaidCloseDate;
	public int MyWorldBossCost;
	public int loot_battle_coins;

	// Stages per world, keyed "WORLD_ACT_DIFFICULTY".
	public Dictionary<string, ActInfo> worldInfos = new Dictionary<string, ActInfo>();
	/// <summary>
	/// Each of these containers uses the same key format and is picked by GetWorldContainer.
	/// </summary>
	public Dictionary<string, ActInfo> propDungeonInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> guerillaDungeonInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> soulDungeonInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> towerOfExamInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> goldencatDungeonInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> heroAdventInfos = new Dictionary<string, ActInfo>();
	public Dictionary<string, ActInfo> culvertInfos = new Dictionary<string, ActInfo>();

	// Guild, guild war and world boss schedules.
	public DateTime guildContribInspectionStartDate;
	public DateTime guildContribInspectionEndDate;
	public DateTime guildRaidInspectionStartDate;
	public DateTime guildRaidInspectionEndDate;
	public DateTime guildArenaInspectionStartDate;
	public DateTime guildArenaInspectionEndDate;
	public DateTime guildArenaSetPartyStartDate;
	public DateTime guildArenaSetPartyEndDate;
	public DateTime guildArenaBattleStartDate;
	public DateTime guildArenaBattleEndDate;
	/// <summary>
	/// DayOfWeek values as ints, 0 for Sunday to 6 for Saturday, compared with the adjusted clock's
	/// weekday.
	/// </summary>
	public List<int> guildArenaBattleWeek = new List<int>();
	public DateTime guildArenaSeasonStartDate;
	public DateTime guildArenaSeasonEndDate;
	public bool guildArenaSeasonReward;
	public bool guildArenaWeeklyReward;
	public DateTime worldBossInspectionStartDate;
	public DateTime worldBossInspectionEndDate;
	/// <summary>
	/// Weekdays, in the same 0 to 6 form, on which the world boss inspection window applies.
	/// </summary>
	public List<int> worldBossInspectionDay = new List<int>();

	/// <summary>
	/// Shown only while the adjusted clock is inside its start and end dates, through
	/// HAS_EVENT_URL2.
	/// </summary>
	public string event_server_url2;
	public DateTime event_server_url2_start_date;
	public DateTime event_server_url2_end_date;
	public string event_server_url2_str;

	#endregion

	#region Clock

	/// <summary>The device clock moved to the server's time.</summary>
	public DateTime Now
	{
		// For example, with serverAdjustTime 90 a device reading 12:00:00 gives 12:01:30; a
		// negative offset moves it back.
		get { return DateTime.Now.AddSeconds(serverAdjustTime); }
	}

	public DateTime Today
	{
		// Midnight of the adjusted clock's date, so day checks roll over with the server rather
		// than the device.
		get { return Now.Date; }
	}

	#endregion

	#region Inventory

	/// <summary>
	/// These return the live dictionaries, so changes made through them change the manager's own
	/// state.
	/// </summary>
	public Dictionary<long, NewItemInformation> ITEMS { get { return newItemInfo; } }
	public Dictionary<long, RuneInformation> RUNES { get { return runeInfo; } }
	public Dictionary<long, GrinderInformation> GRINDERS { get { return GrinderInfos; } }

	/// <summary>
	/// Needs userinfo set; it goes below zero when more heroes or items are held than there are
	/// slots.
	/// </summary>
	public int HeroSlotEmptyCount { get { return userinfo.HERO_SLOTS - charInfo.Count; } }
	public int ItemSlotEmptyCount { get { return userinfo.ITEM_SLOTS - newItemInfo.Count; } }

	public bool HasHeroFull { get { return charInfo.Count >= userinfo.HERO_SLOTS; } }
	public bool HasItemFull { get { return newItemInfo.Count >= userinfo.ITEM_SLOTS; } }
	public bool HasRuneFull { get { return runeInfo.Count >= userinfo.RUNE_SLOTS; } }
	/// <summary>
	/// The only fullness check that allows GrinderInfos to be null; the others need userinfo and
	/// their dictionary set.
	/// </summary>
	public bool HasGrinderFull { get { return GrinderInfos != null && GrinderInfos.Count >= userinfo.GRINDER_SLOTS; } }

	public bool HasNewHeroEvent { get { return charInfo.Values.Any(v => v.bNewItem); } }
	public bool HasNewItemEvent
	{
		get
		{
			// Covers items, runes and grinders; heroes have their own mark in HasNewHeroEvent.
			return newItemInfo.Values.Any(v => v.bNewItem) || runeInfo.Values.Any(v => v.bNewItem)
				|| (GrinderInfos != null && GrinderInfos.Values.Any(v => v.bNewItem));
		}
	}

	public void ClearHeroNew()
	{
		foreach (CharacterInformation hero in charInfo.Values)
			hero.bNewItem = false;
	}

	/// <summary>
	/// Clears the hero marks as well, through ClearHeroNew.
	/// </summary>
	public void ClearHeroItemNew()
	{
		ClearHeroNew();
		foreach (NewItemInformation item in newItemInfo.Values)
			item.bNewItem = false;
		foreach (RuneInformation rune in runeInfo.Values)
			rune.bNewItem = false;
		if (GrinderInfos != null)
		{
			foreach (GrinderInformation grinder in GrinderInfos.Values)
				grinder.bNewItem = false;
		}
	}

	/// <summary>
	/// Soul stones the next soul-stone summon of this hero costs: the per-summon step times the
	/// summons made so far, capped by the table's maximum.
	/// </summary>
	public int GetNeedSoulStoneCount(int vnum)
	{
		// For example, 3 summons with SoulStoneMin 10 and SoulStoneDelta 5 give 30 + 15 = 45, then
		// capped by SoulStoneMax; a hero with no record has count 0 and costs 0.
		CHeroData heroInfo = GameDataTable.Instance().GetHeroInfo(vnum);
		int count = 0;
		if (heroSoulStoneInfos != null)
			heroSoulStoneInfos.TryGetValue(vnum, out count);
		int need_count = count * heroInfo.SoulStoneMin + count * heroInfo.SoulStoneDelta;
		return Mathf.Min(need_count, heroInfo.SoulStoneMax);
	}

	/// <summary>The soul stone shop's property week: the week of the month, 1 to 5.</summary>
	public int SoulStoneShopProperty
	{
		// Days 1 to 7 give 1, 8 to 14 give 2, and 29 to 31 give 5.
		get { return (Now.Day - 1) / 7 + 1; }
	}

	public void SetGoldenCatCoinCurrentBattle(int coins)
	{
		loot_battle_coins = coins;
	}

	#endregion

	#region Stages

	public StageInfo GetStageInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		Dictionary<string, ActInfo> container = GetWorldContainer(world);
		if (container == null)
			return null;

		// For world DUNGEON and act 3 the key is "DUNGEON_3_" followed by the difficulty name; the
		// stage itself is looked up by its number as a string.
		string key = world.ToString() + "_" + act.ToString() + "_" + difficulty.ToString();
		ActInfo actInfo = null;
		// Null when the act is unknown or has no stage table, as when the world has no container
		// or the stage is missing.
		if (!container.TryGetValue(key, out actInfo) || actInfo.stageInfos == null)
			return null;

		StageInfo stageInfo = null;
		actInfo.stageInfos.TryGetValue(stage.ToString(), out stageInfo);
		return stageInfo;
	}

	/// <summary>
	/// World types without a case here have no stage container and give null.
	/// </summary>
	protected Dictionary<string, ActInfo> GetWorldContainer(WORLD_TYPE world)
	{
		switch (world)
		{
			case WORLD_TYPE.DUNGEON:	return worldInfos;
			case WORLD_TYPE.PROP:		return propDungeonInfos;
			case WORLD_TYPE.GUERILLA:	return guerillaDungeonInfos;
			case WORLD_TYPE.SOUL:		return soulDungeonInfos;
			case WORLD_TYPE.EXAM:		return towerOfExamInfos;
			case WORLD_TYPE.GOLDENCAT:	return goldencatDungeonInfos;
			case WORLD_TYPE.ADVENT:		return heroAdventInfos;
			case WORLD_TYPE.CULVERT:	return culvertInfos;
		}
		return null;
	}

	public void ClearWorldInfo_Logout()
	{
		// Clears only the stage containers and the dungeon close times so the next account starts
		// with none; the other state is left as it is.
		worldInfos.Clear();
		propDungeonInfos.Clear();
		guerillaDungeonInfos.Clear();
		soulDungeonInfos.Clear();
		towerOfExamInfos.Clear();
		goldencatDungeonInfos.Clear();
		heroAdventInfos.Clear();
		culvertInfos.Clear();
		dungeonCloseTimes.Clear();
	}

	public bool IS_GUERILLA { get { return IsDungeonOpen(WORLD_TYPE.GUERILLA); } }
	public bool IS_HEROADVENT { get { return IsDungeonOpen(WORLD_TYPE.ADVENT); } }

	protected bool IsDungeonOpen(WORLD_TYPE world)
	{
		DateTime closeTime;
		// A world given no close time reads as closed; one with a time is open only before it.
		return dungeonCloseTimes.TryGetValue(world, out closeTime) && Now < closeTime;
	}

	public bool CAN_PLAY_SOULDUNGEON
	{
		get
		{
			string local_str;
			// Needs at least one soul dungeon cost point and the tutorial lock lifted; the lock's
			// message is not used.
			return userinfo.soulDungeonCost > 0 && !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out local_str);
		}
	}

	/// <summary>
	/// All three read false while lobbyNewInfo is null.
	/// </summary>
	public bool IS_TOWER_NEW { get { return lobbyNewInfo != null && lobbyNewInfo.towerReset; } }
	public bool IS_CULVERT_NEW { get { return lobbyNewInfo != null && lobbyNewInfo.culvertReset; } }
	public bool HAS_ARENA_REWARD { get { return lobbyNewInfo != null && lobbyNewInfo.arenaReward; } }

	#endregion

	#region Costs

	// Minutes for one point of each cost to come back.
	protected const int DUNGEON_COST_CHARGE_MINUTES = 6;
	protected const int ARENA_COST_CHARGE_MINUTES = 30;
	protected const int ADVENT_COST_CHARGE_MINUTES = 30;

	/// <summary>
	/// For example, a dungeon cost last counted at 10:00 gives its next point at 10:06.
	/// </summary>
	public DateTime LAST_DUNGEON_COST_NEXT_UPDATE_TIME { get { return userinfo.dungeonUpdateTS.AddMinutes(DUNGEON_COST_CHARGE_MINUTES); } }
	public DateTime LAST_ARENA_COST_NEXT_UPDATE_TIME { get { return userinfo.arenaUpdateTS.AddMinutes(ARENA_COST_CHARGE_MINUTES); } }
	public DateTime LAST_ADVENT_COST_NEXT_UPDATE_TIME { get { return userinfo.adventUpdateTS.AddMinutes(ADVENT_COST_CHARGE_MINUTES); } }

	/// <summary>
	/// Gives back, on this device, the cost points that came back since the last update, as the
	/// server does between requests.
	/// </summary>
	public void SimultedUpdateCosts()
	{
		// The clock is read once so all three costs are charged against the same instant.
		DateTime now = Now;
		userinfo.dungeonCost = ChargeCost(userinfo.dungeonCost, userinfo.maxKey, ref userinfo.dungeonUpdateTS, DUNGEON_COST_CHARGE_MINUTES, now);
		// The arena maximum depends on the player's level; the other two maxima don't.
		userinfo.arenaCost = ChargeCost(userinfo.arenaCost, Constants.MAX_ARENA_COST(userinfo.level), ref userinfo.arenaUpdateTS, ARENA_COST_CHARGE_MINUTES, now);
		userinfo.adventCost = ChargeCost(userinfo.adventCost, Constants.MAX_ADVENT_COST, ref userinfo.adventUpdateTS, ADVENT_COST_CHARGE_MINUTES, now);
	}

	static int ChargeCost(int cost, int max, ref DateTime updateTS, int chargeMinutes, DateTime now)
	{
		// A cost never counted down yet (full since login) starts its refill clock at the first check.
		if (updateTS == DateTime.MinValue)
			updateTS = now;
		// Trace: cost 2, max 5, updateTS 10:00, 6 minutes, now 10:15. 10:06 is due, so cost 3 and
		// updateTS 10:06; 10:12 is due, so cost 4 and updateTS 10:12; 10:18 is later, so the loop
		// stops and the 3 spare minutes keep counting toward the next point.
		while (cost < max && updateTS.AddMinutes(chargeMinutes) <= now)
		{
			cost++;
			updateTS = updateTS.AddMinutes(chargeMinutes);
		}
		// A full cost restarts its clock now, so the next point after one is spent needs a whole
		// interval; a cost already above max is left unchanged.
		if (cost >= max)
			updateTS = now;
		return cost;
	}

	#endregion

	#region Party

	/// <summary>The party saved under the type and index, or an empty party.</summary>
	public Party GetParty(PARTY_TYPE type, int idx = 0)
	{
		Dictionary<int, Party> parties;
		Party party;
		if (partyInfo != null && partyInfo.TryGetValue(type, out parties) && parties.TryGetValue(idx, out party) && party != null)
			return party;
		// A miss gives a new Party that is not stored in partyInfo, so changing it saves nothing.
		return new Party();
	}

	/// <summary>The party last played.</summary>
	public Party ActiveParty
	{
		get { return GetParty(PARTY_TYPE.LAST_ACTIVE_PARTY, 0); }
	}

	public bool IsInParty(PARTY_TYPE type, CharacterInformation hero)
	{
		Dictionary<int, Party> parties;
		if (hero == null || partyInfo == null || !partyInfo.TryGetValue(type, out parties))
			return false;
		foreach (Party party in parties.Values)
		{
			// Looks through every index saved under the type, not just index 0.
			if (party != null && party.GetPartySlotArr().Contains(hero.id))
				return true;
		}
		return false;
	}

	/// <summary>The first saved party type holding the hero, or NONE. The last-played copy does not count.</summary>
	public PARTY_TYPE GetHeroParty(CharacterInformation hero)
	{
		if (hero != null && partyInfo != null)
		{
			foreach (PARTY_TYPE type in partyInfo.Keys)
			{
				// With the hero in several types, the result is whichever type the dictionary
				// enumerates first.
				if (type != PARTY_TYPE.LAST_ACTIVE_PARTY && IsInParty(type, hero))
					return type;
			}
		}
		return PARTY_TYPE.NONE;
	}

	public bool IsPartyMember(long heroUID)
	{
		CharacterInformation hero;
		// A hero the player doesn't own is never a party member.
		return charInfo.TryGetValue(heroUID, out hero) && GetHeroParty(hero) != PARTY_TYPE.NONE;
	}

	/// <summary>Takes the hero out of every saved party that holds it, saving each changed party.</summary>
	public IEnumerator ReleaseParty(long heroUID)
	{
		if (partyInfo == null)
			yield break;

		// Targets are gathered first so no party is changed while partyInfo is being enumerated.
		// Unlike GetHeroParty, this also takes the last-played party.
		List<KeyValuePair<PARTY_TYPE, int>> changed = new List<KeyValuePair<PARTY_TYPE, int>>();
		foreach (KeyValuePair<PARTY_TYPE, Dictionary<int, Party>> kv in partyInfo)
		{
			foreach (KeyValuePair<int, Party> p in kv.Value)
			{
				if (p.Value != null && p.Value.GetPartySlotArr().Contains(heroUID))
					changed.Add(new KeyValuePair<PARTY_TYPE, int>(kv.Key, p.Key));
			}
		}

		foreach (KeyValuePair<PARTY_TYPE, int> target in changed)
		{
			// Edits a new Party built from the saved one, across all 8 slots, and leaves storing
			// it to SetParty.
			Party party = new Party(partyInfo[target.Key][target.Value]);
			for (int i = 0; i < 8; ++i)
			{
				if (party[i] == heroUID)
					party[i] = 0;
			}
			party.RefreshLeader();
			// Each save waits for the one before it, so the requests go out one at a time.
			yield return StartCoroutine(SetParty(target.Key, target.Value, party));
		}
	}

	/// <summary>Empties the party's slots whose hero the player no longer has.</summary>
	protected void PartyEmptyHeroClear(ref Party party)
	{
		if (party == null)
			return;
		// Slots holding 0 are empty and are skipped; any other id not in charInfo is emptied.
		for (int i = 0; i < 8; ++i)
		{
			if (party[i] != 0 && !charInfo.ContainsKey(party[i]))
				party[i] = 0;
		}
		party.RefreshLeader();
	}

	/// <summary>Index of the first favorite group still locked: the groups open so far.</summary>
	public int FIRST_LOCKED_FAVORITE_SLOT_INDEX
	{
		get { return heroFavorites == null ? 0 : heroFavorites.Count; }
	}

	/// <summary>Takes the hero out of every favorite group that holds it.</summary>
	public IEnumerator ReleaseFavorite(long heroUID, Action<bool> response)
	{
		// The hero id is added once per group that holds it, so the two lists line up index by
		// index for ReleaseFavoriteHeroes.
		List<int> slotIndices = new List<int>();
		List<long> heroes = new List<long>();
		if (heroFavorites != null)
		{
			for (int i = 0; i < heroFavorites.Count; ++i)
			{
				if (heroFavorites[i].Contains(heroUID))
				{
					slotIndices.Add(i);
					heroes.Add(heroUID);
				}
			}
		}

		// A hero in no group answers success at once and sends no request.
		if (slotIndices.Count == 0)
		{
			response(true);
			yield break;
		}
		yield return StartCoroutine(ReleaseFavoriteHeroes(slotIndices, heroes, response));
	}

	/// <summary>Takes each hero out of the favorite group it is mapped to.</summary>
	public IEnumerator ReleaseFavoriteHeroes(Dictionary<long, int> favoriteHeroSlots, Action<bool> response)
	{
		// Dictionary keys are unique, so each hero here leaves exactly one group, kept in line
		// with its index.
		List<int> slotIndices = new List<int>();
		List<long> heroes = new List<long>();
		foreach (KeyValuePair<long, int> kv in favoriteHeroSlots)
		{
			heroes.Add(kv.Key);
			slotIndices.Add(kv.Value);
		}
		yield return StartCoroutine(ReleaseFavoriteHeroes(slotIndices, heroes, response));
	}

	#endregion

	#region Quests

	const string QUEST_NEW_FLAG_KEY = "QuestNewFlag";
	const string QUEST_FIRST_VIEW_KEY = "QuestFirstView";

	/// <summary>
	/// Quest ids marked new; a set, so repeated adds collapse. AddQuestNewFlag only changes memory
	/// until SaveQuestNewFlag writes it.
	/// </summary>
	protected HashSet<long> questNewFlag = new HashSet<long>();
	/// <summary>
	/// Quest ids already seen once; unlike the new marks, every change to this list is saved at
	/// once.
	/// </summary>
	protected List<long> questFirstView = new List<long>();

	public IEnumerable<QuestInformation> DailyQuest { get { return GetQuests(QUEST_CATEGORY.DAILY); } }
	public IEnumerable<QuestInformation> WeeklyQuest { get { return GetQuests(QUEST_CATEGORY.WEEKLY); } }
	public IEnumerable<QuestInformation> MonthlyQuest { get { return GetQuests(QUEST_CATEGORY.MONTHLY); } }
	public IEnumerable<QuestInformation> ScenarioQuest { get { return GetQuests(QUEST_CATEGORY.SCENARIO); } }
	public IEnumerable<QuestInformation> Achievement { get { return GetQuests(QUEST_CATEGORY.ACHIEVEMENT); } }

	public IEnumerable<QuestInformation> GetFestivalQuests(QUEST_CATEGORY category)
	{
		return GetQuests(category);
	}

	protected IEnumerable<QuestInformation> GetQuests(QUEST_CATEGORY category)
	{
		// Lazy: the filter runs when enumerated, so it reflects questInfos at that moment; quests
		// without a proto are never returned.
		return questInfos.Values.Where(q => q.proto != null && q.proto.category == category);
	}

	/// <summary>Whether a quest of the category, or of any category but the chapter missions for NONE, is new.</summary>
	public bool IS_NEWQUEST(QUEST_CATEGORY category)
	{
		foreach (QuestInformation q in questInfos.Values)
		{
			if (!q.bNew || q.proto == null)
				continue;
			// For example, NONE with a new DAILY quest gives true, NONE with only new MISSION
			// quests gives false, and DAILY with only a new WEEKLY quest gives false.
			if (category == QUEST_CATEGORY.NONE ? q.proto.category != QUEST_CATEGORY.MISSION : q.proto.category == category)
				return true;
		}
		return false;
	}

	public void LoadQuestNewFlag()
	{
		// Replaces the set, so marks added and not saved are dropped.
		questNewFlag = new HashSet<long>(LoadIds(QUEST_NEW_FLAG_KEY));
	}

	public HashSet<long> GetQuestNewFlag()
	{
		return questNewFlag;
	}

	public void AddQuestNewFlag(long id)
	{
		questNewFlag.Add(id);
	}

	public void SaveQuestNewFlag()
	{
		SaveIds(QUEST_NEW_FLAG_KEY, questNewFlag);
	}

	public void LoadQusetFirstArr()
	{
		questFirstView = LoadIds(QUEST_FIRST_VIEW_KEY);
	}

	public List<long> GetQuestFirstView()
	{
		return questFirstView;
	}

	public void AddQusetFirstView(long id)
	{
		if (!questFirstView.Contains(id))
			questFirstView.Add(id);
		// Saves even when the id was already present.
		SaveIds(QUEST_FIRST_VIEW_KEY, questFirstView);
	}

	public void RemoveQusetFirstview(long id)
	{
		questFirstView.Remove(id);
		SaveIds(QUEST_FIRST_VIEW_KEY, questFirstView);
	}

	/// <summary>
	/// Reads a comma-joined string such as "12,15" as [12, 15]; parts that don't parse as a long
	/// are skipped, and repeated ids are kept.
	/// </summary>
	static List<long> LoadIds(string key)
	{
		List<long> ids = new List<long>();
		string saved = PlayerPrefsScript.GetString(key, string.Empty);
		if (!string.IsNullOrEmpty(saved))
		{
			foreach (string s in saved.Split(','))
			{
				long id;
				if (long.TryParse(s, out id))
					ids.Add(id);
			}
		}
		return ids;
	}

	static void SaveIds(string key, IEnumerable<long> ids)
	{
		// The reverse of LoadIds: [12, 15] is written as "12,15" under the key, replacing what was
		// there.
		PlayerPrefsScript.SetString(key, string.Join(",", ids.Select(id => id.ToString()).ToArray()));
	}

	/// <summary>The chapter reward of the act and difficulty, or null.</summary>
	public ChapterMissionInformation GetCpaterRewardQuestCurrent(WORLD_TYPE world, int act, DUNGEON_DIFFICULTY difficult)
	{
		if (chapterRewardInfos == null)
			return null;
		foreach (ChapterMissionInformation info in chapterRewardInfos)
		{
			// The first reward whose act and difficulty both match wins.
			if (info.proto != null && info.proto.Act == act && info.proto.difficulty == difficult)
				return info;
		}
		return null;
	}

	public FestivalInformation FESTIVAL_INFO
	{
		get { return festivalInfo; }
		// Assigning through this property refreshes the festival's state each time; setting
		// festivalInfo directly does not.
		set
		{
			festivalInfo = value;
			if (festivalInfo != null)
				festivalInfo.UpdateFestivalState();
		}
	}

	#endregion

	#region Level up

	/// <summary>
	/// The level seen at the last check; 0 means no check has run yet.
	/// </summary>
	int levelUpCheckedLevel;

	public MaxLavelInfo UserMaxLavelInfo
	{
		get
		{
			// Only a player at level 60 has this; any other level gives null.
			if (userinfo == null || userinfo.level != MAX_USER_LEVEL)
				return null;
			int turns = GameDataTable.Instance().GetUserExpRepeatDataArr(MAX_USER_LEVEL).Length;
			MaxLavelInfo info = new MaxLavelInfo();
			info.cnt = userinfo.repeat_cnt;
			// For example, with 4 turns in the table and repeat_cnt 10, cnt is 10 and repeat_cnt
			// is 2; a table with no turns gives 0.
			info.repeat_cnt = turns > 0 ? userinfo.repeat_cnt % turns : 0;
			info.exp = userinfo.exp;
			return info;
		}
	}

	const int MAX_USER_LEVEL = 60;

	/// <summary>
	/// After a request that may raise the level, shows the level-up panel when the level rose since
	/// the last check and waits for it to close. bLevelUpState tells whether it did.
	/// </summary>
	public IEnumerator LevelUpResult()
	{
		// Both flags are reset on every call so a true from an earlier check doesn't linger.
		bLevelUpState = false;
		hasUserLevelUpEvent = false;
		if (userinfo == null)
			yield break;

		int prevLevel = levelUpCheckedLevel;
		levelUpCheckedLevel = userinfo.level;
		// For example, a baseline of 12 with the level now 14 shows the panel for 14 with the max
		// key values of levels 12 and 14; 14 to 14 shows nothing, and a baseline of 0 only records
		// the level.
		if (prevLevel == 0 || userinfo.level <= prevLevel)
			yield break;

		bLevelUpState = true;
		CUserExpData prevData = GameDataTable.Instance().GetUserExpData(prevLevel);
		CUserExpData newData = GameDataTable.Instance().GetUserExpData(userinfo.level);
		// Only the first reward slot is shown: cash when its type is CASH, gold for every other
		// type. A value that isn't a number shows 0.
		LevelUpScript.RewardType rewardType = newData.reward_0_type == CSDataLibrary.REWARD_TYPE.CASH ? LevelUpScript.RewardType.Reward_Cash : LevelUpScript.RewardType.Reward_Gold;
		int rewardAmount = 0;
		int.TryParse(newData.reward_0_value_0, out rewardAmount);

		GameObject panel = UtilFunctions.CreateLevelUpPanel(userinfo.level, prevData.MaxKeyValue, newData.MaxKeyValue, rewardType, rewardAmount);
		// Waits a frame at a time until the panel is destroyed or hidden.
		while (panel != null && panel.activeSelf)
			yield return null;
	}

	public void ShowUserLevelUpResult()
	{
		// Doesn't wait; a caller that needs bLevelUpState must yield on LevelUpResult instead.
		StartCoroutine(LevelUpResult());
	}

	#endregion

	#region Logs

	const string BATTLE_LOG_KEY = "BattleLog";
	protected List<string> battleLog = new List<string>();

	public void AddBattleLog(string log)
	{
		battleLog.Add(log);
	}

	/// <summary>Keeps the last battle's log on this device and starts a new one.</summary>
	public void SaveBattleLog()
	{
		// Overwrites the log kept before, joining the lines with newlines, then empties the
		// in-memory log for the next battle.
		PlayerPrefsScript.SetString(BATTLE_LOG_KEY, string.Join("\n", battleLog.ToArray()));
		battleLog.Clear();
	}

	public void WriteLog(string log, string type)
	{
		// Starts the send as a coroutine on this manager and returns at once.
		StartCoroutine(SendClientLog(log, type));
	}

	public void WriteUILog(string log, string reason)
	{
		StartCoroutine(SendClientUILog(log, reason));
	}

	#endregion

	#region Guild, guild war, world boss

	/// <summary>
	/// Both checks only need a guild id other than 0.
	/// </summary>
	public bool CAN_GUILDRAID { get { return userinfo != null && userinfo.guildId != 0L; } }
	public bool CAN_GUILDWAR { get { return userinfo != null && userinfo.guildId != 0L; } }
	public bool CAN_GUILD_ATTENDANCE { get { return lobbyNewInfo != null && lobbyNewInfo.guildAttendance; } }
	public bool HAS_GUILD_REWARD { get { return lobbyNewInfo != null && lobbyNewInfo.guildAttendanceReward; } }
	public bool HAS_GUILD_CONTRIBUTION_REWARD { get { return lobbyNewInfo != null && lobbyNewInfo.guildContributionReward; } }
	public bool HAS_GUILD_CONTRIBUTION_BUFF { get { return lobbyNewInfo != null && lobbyNewInfo.guildBuff; } }

	// The guild screens store when they were last opened; their marks stay off for the rest of that day.
	public bool IS_NEW_GUILDRAID { get { return lobbyNewInfo != null && lobbyNewInfo.guildRaid && UtilFunctions.CheckAnotherDay("LastGuildRaidOpen"); } }
	public bool IS_NEW_GUILDWAR { get { return lobbyNewInfo != null && lobbyNewInfo.guildArena && UtilFunctions.CheckAnotherDay("LastGuildWarOpen"); } }
	public bool IS_GUILD_WAREHOUSE_STOCK_ITEM { get { return lobbyNewInfo != null && lobbyNewInfo.guildWareHosueStockItem && UtilFunctions.CheckAnotherDay("LastGuildWareHouseOpen"); } }

	public bool HAS_GUILD_NEW_MESSAGE
	{
		get
		{
			// Needs userinfo set, since it is not checked for null here.
			GuildInfo guild = userinfo.lastUpdatedGuildInfo;
			return guild != null && !string.IsNullOrEmpty(guild.guildBoardRecentMessage) && guild.IsGuildBoardUpdated;
		}
	}

	public bool IS_GUILD_CONTRIB_INSPECTION { get { return IsBetween(guildContribInspectionStartDate, guildContribInspectionEndDate); } }
	public bool IS_GUILD_RAID_INSPECTION { get { return IsBetween(guildRaidInspectionStartDate, guildRaidInspectionEndDate); } }
	public bool IS_GUILD_WAR_INSPECTION { get { return IsBetween(guildArenaInspectionStartDate, guildArenaInspectionEndDate); } }
	// The warehouse is closed while the guild contributions are counted.
	public bool IS_GUILD_WAREHOUSE_INSPECTION { get { return IS_GUILD_CONTRIB_INSPECTION; } }
	// Set by a manager that is told of a guild ranking event.
	public bool IS_GUILDRANKINGEVENT;

	protected bool IsBetween(DateTime start, DateTime end)
	{
		DateTime now = Now;
		// Start is included and end is not. Dates never set stay at DateTime.MinValue and read
		// false.
		return start <= now && now < end;
	}

	public bool IsGuildWarBattleDay
	{
		// The adjusted weekday cast to int, 0 for Sunday, must be listed in the battle week.
		get { return guildArenaBattleWeek != null && guildArenaBattleWeek.Contains((int)Now.DayOfWeek); }
	}

	public GuildWarOpenState GuildWarOpenState
	{
		get
		{
			// Checked in this order, so inspection wins over defence and offence if the windows
			// overlap.
			if (IS_GUILD_WAR_INSPECTION)
				return GuildWarOpenState.InspectionTime;
			if (IsBetween(guildArenaSetPartyStartDate, guildArenaSetPartyEndDate))
				return GuildWarOpenState.DefenceSettingTime;
			if (IsBetween(guildArenaBattleStartDate, guildArenaBattleEndDate))
				return GuildWarOpenState.OffenceTime;
			return GuildWarOpenState.Closing;
		}
	}

	/// <summary>
	/// Both also need today to be a battle day.
	/// </summary>
	public bool IsGuildWarDefenceTime { get { return IsGuildWarBattleDay && GuildWarOpenState == GuildWarOpenState.DefenceSettingTime; } }
	public bool IsGuildWarOffenceTime { get { return IsGuildWarBattleDay && GuildWarOpenState == GuildWarOpenState.OffenceTime; } }

	/// <summary>
	/// Negative once the end has passed.
	/// </summary>
	public TimeSpan RemainingTimeForGuildArenaDefence { get { return guildArenaSetPartyEndDate - Now; } }
	public TimeSpan RemainingTimeForGuildArenaOffence { get { return guildArenaBattleEndDate - Now; } }

	/// <summary>The start of the next battle day after today.</summary>
	public DateTime NextBattleDay
	{
		get { return NextDayOf(guildArenaBattleWeek, guildArenaInspectionStartDate.TimeOfDay); }
	}

	protected DateTime NextDayOf(List<int> days, TimeSpan timeOfDay)
	{
		// Looks from tomorrow up to a week ahead. For example, on a Wednesday with days [0, 6] it
		// stops at i = 3 and gives Saturday at timeOfDay; with only today's weekday listed it
		// gives the same day next week.
		DateTime today = Today;
		for (int i = 1; i <= 7; ++i)
		{
			DateTime day = today.AddDays(i);
			if (days != null && days.Contains((int)day.DayOfWeek))
				return day + timeOfDay;
		}
		// With a null or empty list, the result is a week from today at timeOfDay.
		return today.AddDays(7) + timeOfDay;
	}

	public bool IS_WORLD_BOSS_INSPECTION
	{
		get
		{
			// Needs both today's weekday in the list and the adjusted clock inside the date
			// window.
			return worldBossInspectionDay != null && worldBossInspectionDay.Contains((int)Now.DayOfWeek)
				&& IsBetween(worldBossInspectionStartDate, worldBossInspectionEndDate);
		}
	}

	/// <summary>
	/// A boss_id of 0 means there is no boss, and none is shown during its inspection.
	/// </summary>
	public bool IS_WORLDBOSS { get { return worldbossInfo != null && worldbossInfo.boss_id != 0 && !IS_WORLD_BOSS_INSPECTION; } }
	public WorldBossInfo WORLD_BOSS_INFO { get { return worldbossInfo; } }

	/// <summary>The next inspection day, when the boss changes.</summary>
	public DateTime NextWorldBossDay
	{
		// Uses the inspection start's time of day on the next listed weekday after today.
		get { return NextDayOf(worldBossInspectionDay, worldBossInspectionStartDate.TimeOfDay); }
	}

	public TimeSpan WORLD_BOOS_REMAIN { get { return NextWorldBossDay - Now; } }

	#endregion

	#region Links

	/// <summary>
	/// Read from AssetBundleManager each time rather than kept here.
	/// </summary>
	public string NOTICE_URL { get { return AssetBundleManager.Instance().noticeUrl; } }
	public string EVENT_URL2 { get { return event_server_url2; } }
	public string EVENT_URL2_STR { get { return event_server_url2_str; } }
	public bool HAS_EVENT_URL2
	{
		get { return !string.IsNullOrEmpty(event_server_url2) && IsBetween(event_server_url2_start_date, event_server_url2_end_date); }
	}

	// Set by a manager that is told the shop's goods changed.
	public bool IS_STOREREFRESH;

	#endregion
}
