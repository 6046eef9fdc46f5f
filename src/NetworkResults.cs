/*
 * Plain data classes that the request code fills from server answers; each holds only the fields
 * one answer carries. Almost all extend DefaultResult, so they share whatever common fields it
 * declares. Nested classes mirror nested JSON objects, and a field whose type is another
 * information class takes that whole object. Types such as DateTime, int? and dictionaries keyed
 * by string or long decide how each value must appear in the answer.
 */
using System;
using System.Collections.Generic;
using Assets.script.Guild.GuildWar;

// Server responses read by UserDataManagerNetwork through GetResultData<T>; LitJson maps the JSON
// keys onto the field names, so the names follow the server keys.

#region Friends
public class AddFriendResult : DefaultResult {
	/// <summary>
	/// The friend request outcome arrives as text, not as a code.
	/// </summary>
	public string status;
}

public class AnswerFriendResult : DefaultResult {
	public class Answer {
		public string result;
	}
	/// <summary>
	/// The answer sits one level down in the JSON, as {"answerfriendresult":{"result":...}}.
	/// </summary>
	public Answer answerfriendresult;
}

public class DeleteFriendResult : DefaultResult {
	public class Answer {
		public string result;
	}
	/// <summary>
	/// Same nested shape as AnswerFriendResult, under its own key.
	/// </summary>
	public Answer deletefriendresult;
}

public class FriendListResult : DefaultResult {
	/// <summary>
	/// FriendListResult and CurrentFriendResult have the same shape but stay separate types, one
	/// per answer.
	/// </summary>
	public List<FriendInformation> friendList;
}

public class CurrentFriendResult : DefaultResult {
	public List<FriendInformation> friendList;
}

public class RecommendFriendResult : DefaultResult {
	public List<FriendInformation> recommendedFriendList;
}

public class SearchFriendResult : DefaultResult {
	public FriendInformation search_result;
}

public class SendFriendshipResult : DefaultResult {
	public int friendshipScore;
}

public class SendFriendshipToAllResult : DefaultResult {
	public int friendshipScore;
	/// <summary>
	/// The ids of the friends the friendship points went to, next to the resulting score.
	/// </summary>
	public List<long> targets;
}

public class AllFriendhipResult : DefaultResult {
	/// <summary>
	/// Ids come as strings here, unlike the long ids in SendFriendshipToAllResult.
	/// </summary>
	public List<string> recv_ids;
	public RewardInformation rewards;
}

public class FriendLeaderInfoResult : DefaultResult {
	public CharacterInformationFriend leader;
	public CharacterInformationFriend[] heroInfo;
	public NewItemInformation[] itemInfo;
	public RuneInformation[] runeInfo;
	/// <summary>
	/// The same records can come as arrays or as maps whose JSON object keys are strings;
	/// FriendPartyInformationResult instead keys its maps by long.
	/// </summary>
	public Dictionary<string, NewItemInformation> items;
	public Dictionary<string, RuneInformation> runes;
}

public class FriendPartyInformationResult : DefaultResult {
	/// <summary>
	/// Keyed by long, so the answer's object keys must be numeric text.
	/// </summary>
	public Dictionary<long, CharacterInformation> heroInfo;
	public Dictionary<long, NewItemInformation> itemInfo;
	public Dictionary<long, RuneInformation> runeInfo;
	public PartyInformation partyInfo;
}
#endregion

#region Mail
public class MailListResult : DefaultResult {
	public List<MailInformation> mails;
}

public class MailRewardResult : DefaultResult {
	public RewardInformation rewards;
}

public class BatchMailRewardResult : DefaultResult {
	public List<long> received_mail_ids;
	public RewardInformation rewards;
}
#endregion

#region Shop, summon and resources
public class BuyResourceResult : DefaultResult {
	public int gold;
	public int soulcoin;
	public int honor;
	public int friendshipScore;
	public int goldenticket;
	public int guildPoint;
	public int level;
	public int exp;
	public int arenaCost;
	public int adventCost;
	public int dungeonCost;
	public int guerrillaCost;
	/// <summary>
	/// Besides the plain counters, a purchase can return the summon resources, a reward and the
	/// daily bonus state together.
	/// </summary>
	public SummonResourceInformation resourceInfo;
	public RewardInformation Reward;
	public DailyBonusInfo daily_bonus_info;
}

public class ShopPackageListResult : DefaultResult {
	/// <summary>
	/// Parsed into a DateTime, so the answer must carry a date format the mapper reads.
	/// </summary>
	public DateTime refresh_at;
	public List<ShopItemInformation> packages;
}

public class ShopBuyResult : DefaultResult {
	public RewardInformation result;
}

public class ShopSlotUnlockResult : DefaultResult {
	public ShopItemInformation package;
}

public class PaymentReadyResult : DefaultResult {
	public string payload;
}

public class FailedPayloadsResult : DefaultResult {
	/// <summary>
	/// The element type is nested in UserDataManager, which links this answer to that class.
	/// </summary>
	public List<UserDataManager.PayloadInfo> payloads;
}

public class LimitedGoodsResult : DefaultResult {
	/// <summary>
	/// Limited goods come keyed by string, while the attendance data comes as lists.
	/// </summary>
	public Dictionary<string, BuyGoodsInfo> limitedGoodsInfo;
	public List<AttendanceProductStatusInfo> attendance_status;
	public List<AttendancePackageInformation> attendance_product_with_date;
	public bool use_storekey;
}

public class DailyBonusResult : DefaultResult {
	public DailyBonusInfo daily_bonus_info;
	public RewardInformation reward;
}

public class AttendanceResult : DefaultResult {
	public AttendanceInformation attendance;
	public ComboAttendanceInformation combo_attendance;
	public NewbieAttendanceInformation new_attendance;
}

public class SummonHeroResult : DefaultResult {
	public List<CharacterInformation> newHero;
	public List<NewItemInformation> newItem;
	/// <summary>
	/// Gold and cash arrive as lists of int rather than single totals.
	/// </summary>
	public List<int> newGold;
	public List<int> newCash;
	public int newMileage;
	public SummonResourceInformation summonResourceInfo;
}

public class SummonItemResult : DefaultResult {
	public int friendshipScore;
	public NewItemInformation item;
}

public class MileageRewardResult : DefaultResult {
	public int newMileage;
}

public class HeroSoulStoneInfoResult : DefaultResult {
	/// <summary>
	/// One entry per hero number with how often it was summoned.
	/// </summary>
	public class SoulStoneInfo {
		public int vnum;
		public int summon_count;
	}
	public List<SoulStoneInfo> info;
}

public class GetWorldGachaInfoResult : DefaultResult {
	/// <summary>
	/// The gacha's state is one nested object under the key data, including its shop list and two
	/// times.
	/// </summary>
	public class GachaData {
		public int id;
		public int neneIndex;
		public DateTime active_time;
		public DateTime neneTime;
		public int priceValue;
		public string priceType;
		public int neneFreeCount;
		public WorldGachaProductInformation[] shopList;
	}
	public GachaData data;
}

public class DrawWorldGachaResult : DefaultResult {
	public class DrawData {
		/// <summary>
		/// The draw answers only with a shop type number.
		/// </summary>
		public int shop_type;
	}
	public DrawData data;
}

public class GetAllWorldGachaWinnersNameResult : DefaultResult {
	public string[] data;
}
#endregion

#region Heroes, items, runes, grinders
public class ItemInfoResult : DefaultResult {
	/// <summary>
	/// Items come keyed by string, the JSON object key form.
	/// </summary>
	public Dictionary<string, NewItemInformation> itemInfo;
}

public class ItemSellResult : DefaultResult {
	public int gold;
}

public class UnequipResult : DefaultResult {
	public int gold;
}

public class FusionItemResult : DefaultResult {
	public int gold;
	public NewItemInformation updateItem;
}

public class ItemOptionChangeResult : DefaultResult {
	public NewItemInformation updateItem;
}

public class RuneInfoResult : DefaultResult {
	/// <summary>
	/// Runes come keyed by string; the field name starts with a capital R to match its key.
	/// </summary>
	public Dictionary<string, RuneInformation> RuneInfo;
}

public class RuneSellResult : DefaultResult {
	public int gold;
}

public class OpenRuneSlotResult : DefaultResult {
	public CharacterInformation hero;
}

public class UnequipRuneResult : DefaultResult {
	public int soulcoin;
}

public class FusionRuneResult : DefaultResult {
	public int gold;
	public RuneInformation updateRune;
}

public class RandomPromoteRuneResult : DefaultResult {
	public int gold;
	public RuneInformation rune;
}

public class FixedPromoteRuneResult : DefaultResult {
	public int soulcoin;
	public RuneInformation rune;
}

public class HeroMixResult : DefaultResult {
	public int gold;
	public CharacterInformation hero;
}

public class RefineGemResult : DefaultResult {
	public int gold;
	public UserGemInformation gems;
}

public class CostumeInfoResult : DefaultResult {
	public List<CostumeInformation> costumeInfo;
}

public class GrinderInfoResult : DefaultResult {
	/// <summary>
	/// Grinders come keyed by string, like items and runes.
	/// </summary>
	public Dictionary<string, GrinderInformation> GrinderInfo;
}

public class GrinderItemResult : DefaultResult {
	public int gold;
	public NewItemInformation updateItem;
}

public class GrinderResetResult : DefaultResult {
	/// <summary>
	/// Nullable, so it stays null when the answer has no soulcoin value and a null can be told
	/// apart from zero.
	/// </summary>
	public int? soulcoin;
	public NewItemInformation updateItem;
}

public class GrinderSellResult : DefaultResult {
	public int gold;
}
#endregion

#region Party, quests, tables, version
public class PartyInfoResult : DefaultResult {
	/// <summary>
	/// One party row with a type, an index, a leader and eight flat long fields, one per JSON key,
	/// in place of an array.
	/// </summary>
	public class PartySlotInfo {
		public PARTY_TYPE type;
		public int idx;
		public int leader;
		public long slot0;
		public long slot1;
		public long slot2;
		public long slot3;
		public long slot4;
		public long slot5;
		public long slot6;
		public long slot7;
	}
	public List<PartySlotInfo> partyInfo;
}

public class TargetPartyInfoResult : DefaultResult {
	public List<CharacterInformation> heroInfo;
	public List<NewItemInformation> itemInfo;
	public List<RuneInformation> runeInfo;
	/// <summary>
	/// Reuses PartyInfoResult.PartySlotInfo, so both answers share one party row shape.
	/// </summary>
	public List<PartyInfoResult.PartySlotInfo> partyInfos;
}

public class ScenarioHeroResult : DefaultResult {
	public class ScenarioHeroes {
		/// <summary>
		/// Five named keys, INFO_1 to INFO_5, each one scenario hero record.
		/// </summary>
		public CharacterInformationScenario INFO_1;
		public CharacterInformationScenario INFO_2;
		public CharacterInformationScenario INFO_3;
		public CharacterInformationScenario INFO_4;
		public CharacterInformationScenario INFO_5;
	}
	public ScenarioHeroes info;
}

public class QuestInfoResult : DefaultResult {
	public List<QuestInformation> info;
	public FestivalInformation extra;
}

public class QuestRewardResult : DefaultResult {
	public List<QuestInformation> new_quests;
	public RewardInformation rewards;
}

public class ChapterMissionInfoResult : DefaultResult {
	public ChapterMissionInformation[] missions;
}

public class ChapterRewardResult : DefaultResult {
	public List<QuestInformation> new_quests;
	public RewardInformation rewards;
}

public class TableDataResult : DefaultResult {
	/// <summary>
	/// Table data arrives as string keys to string values; any further parsing is left to the
	/// caller.
	/// </summary>
	public Dictionary<string, string> data;
}

public class VersionResult : DefaultResult {
	public ServerVersionInfo versionInfo;
}

/// <summary>
/// Answer of the version server (not a game server result, so it has its own success flag).
/// </summary>
public class NFVersionResult {
	public class VersionData {
		/// <summary>
		/// The version status comes as text rather than as a number or flag.
		/// </summary>
		public string client_version_status;
		public string server_addr;
		public string patch_addr;
		public string maintenance_msg;
		public string desc;
	}
	/// <summary>
	/// Success is read from isSuccess in the answer itself, with msg beside it.
	/// </summary>
	public bool isSuccess;
	public string msg;
	public VersionData data;
}

public class UserForumResult : DefaultResult {
	/// <summary>
	/// Point totals come next to the list of posts, so one answer fills both the post list and the
	/// score.
	/// </summary>
	public long Id;
	public int Point_TotalCount;
	public int Point_UserCount;
	public List<UserForumData> posts;
}

public class UserForumPointResult : DefaultResult {
	public int Point_TotalCount;
	public int Point_UserCount;
}
#endregion

#region Arena, world boss, guild
public class ArenaInfoResult : DefaultResult {
	public ArenaInfomation info;
	public bool has_reward;
	/// <summary>
	/// Flags come together with the arena info, so one request sets the arena state and the
	/// automatic-play flag.
	/// </summary>
	public bool arenaAuto;
	public bool perfect_refresh;
}

public class EnterArenaResult : DefaultResult {
	public bool arenaAuto;
	public int arenaCost;
}

public class ArenaLeaveResult : DefaultResult {
	public RewardInformation reward;
	public ArenaResultInfomation resultInfo;
}

public class ArenaOpponentInforesult : DefaultResult {
	public List<CharacterInformation> heroInfo;
	public List<NewItemInformation> itemInfo;
	public List<RuneInformation> runeInfo;
	/// <summary>
	/// The party comes as a Party object, while the heroes, items and runes are separate lists.
	/// </summary>
	public Party partyInfo;
}

public class ArenaOpponentRefreshResult : DefaultResult {
	public List<ArenaOpponentInformation> opponents;
}

public class ArenaRewardResult : DefaultResult {
	public ArenaInfomation prevArenaInfo;
	public RewardInformation reward;
}

public class ArenaRankListResult : DefaultResult {
	public List<ArenaOpponentInformation> list;
}

public class ArenaDefenceLogResult : DefaultResult {
	public List<ArenaOpponentInformation> list;
}

public class ArenaReplayResult : DefaultResult {
	public string replay;
}

public class HallOfHonorResultInfo : DefaultResult {
	public List<HallOfHonorInformation> infos;
	/// <summary>
	/// The page count comes with the entries so the caller can bound paging.
	/// </summary>
	public int totalPage;
}

public class WorldBossInfoResult : DefaultResult {
	public WorldBossInfo info;
}

public class WorldBossHighRankResult : DefaultResult {
	/// <summary>
	/// Ranks come as string keys to string values, with no typed record.
	/// </summary>
	public Dictionary<string, string> info;
}

public class WorldBossRewardResult : DefaultResult {
	public long rank;
	/// <summary>
	/// The rank percent is a double and the rank and score are long, for large values.
	/// </summary>
	public double rank_percent;
	public long score;
}

public class GuildPointResult : DefaultResult {
	/// <summary>
	/// A refresh flag comes next to the guild point and contribution values.
	/// </summary>
	public bool refresh;
	public int point;
	public int contrib;
}

public class GuildWarInfoResult : DefaultResult {
	/// <summary>
	/// Four arrays of guild war types from Assets.script.Guild.GuildWar, the namespace this file
	/// imports for them.
	/// </summary>
	public GuildWarGuildInfo[] guild_infos;
	public GuildWarInfo[] guild_arena_info;
	public GuildWarPlayerInfo[] member_infos;
	public GuildWarMemberInfo[] guild_arena_member_info;
}
#endregion
