/*
 * Plain data records for one player's game state: friends, mail, notices, summon resources, gems,
 * arena, shop, gacha, quests, festivals, chapter missions, scenario heroes, attendance, hot-time
 * bonuses, tower and lobby flags. Every time-based getter measures against
 * UserDataManager.Instance().Now rather than the device clock, so results follow whatever time
 * that manager reports. Static game data is fetched from GameDataTable by id on each access. The
 * exceptions are ChapterMissionInformation and ScenarioHeroInformation, which cache what they
 * build in protected fields on first read. FestivalInformation is the one class whose derived
 * values (Name, State) must be filled by an explicit call before they are read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CSProtocol;
using CSDataLibrary;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

/// <summary>
/// Holds the player's own guild entry and the ranking list as separate objects; nothing here links
/// the two or searches the list for the player's guild.
/// </summary>
public class GuildRaidTotalRankInfo
{
    public GuildRaidTotalRankData 	myGuildInfo;
    public List<GuildRaidTotalRankData>	top100;
}

public class GuildRaidTotalRankData
{
    public long 	id;
    public string 	name;
    public string 	leader_name;
    public int 		rank;
    public int		emblem;
    public int 		level;
    public long 	score;
    public int 		turnCount;
    public int 		members;
}

/// <summary>
/// Guild emblem and name, shared by friend records and arena opponent records alongside their
/// guildId.
/// </summary>
public class FriendGuidlInfo
{
    public int emblem;
    public string name;
}

public class FriendInformation
{
    public Int64	nfguid;
    public string	kId;
    public string	name;
    public int		level;
    public int		exp;
    public int 		heroSlots;
    public int 		itemSlots;
    public int 		grinderSlots;
    public int 		runeSlots;
    public DateTime	lastPlayTime;
    public CharacterInformationFriend		leaderInfo;
    public DateTime nextFriendshipSendableDate;
    public DateTime nextFriendUsableDate;

    public long	guildId;
    public FriendGuidlInfo guildInfo;

    /// <summary>
    /// Builds a localized "time since last play" string from the gap between the manager's Now and
    /// lastPlayTime. For example, 3 h 27 m 12 s gives the hours and minutes parts and skips seconds
    /// because hours is non-zero; 0 h 0 m 45 s gives only the seconds part.
    /// </summary>
    public string LastPlayTimeSpan
    {
        get
        {
            // If lastPlayTime is later than Now, the span is negative, every component check below
            // fails, and an empty string is returned.
            TimeSpan		 	span = UserDataManager.Instance().Now - lastPlayTime;
            string				span_string = string.Empty;

            if( span.Days > 0 ) {
                span_string += string.Format(Localization.Get("Text_Days"), span.Days, Localization.Get("days"));
            }

            if( span.Hours > 0 ) {
                span_string += " ";
                span_string += string.Format(Localization.Get("Text_Hours"), span.Hours, Localization.Get("hours"));
            }

            if( span.Minutes > 0 ) {
                span_string += " ";
                span_string += string.Format(Localization.Get("Text_Minutes"), span.Minutes, Localization.Get("minutes"));
            }

            // Seconds are shown only when the gap is under one hour, so short absences still
            // produce text.
            if (span.Seconds > 0 && span.Days==0 && span.Hours==0 )
            {
                span_string += " ";
                span_string += string.Format(Localization.Get("Text_Seconds"), span.Seconds, Localization.Get("seconds"));
            }

            // The outer "last play time" template is applied only when at least one part was
            // added; an all-zero span returns an empty string, not an empty template.
            if( span_string.Length > 0 ) {
                span_string = string.Format(Localization.Get("Text_LastPlayTime"), span_string);
            }
            // Last play time : 3h 27m

            return span_string;
        }
    }

    /// <summary>
    /// Base of 40 hero slots plus 4 per purchased expansion; the zero branch gives the same 40 the
    /// formula would. For example, heroSlots = 3 gives 3 * 4 + 40 = 52.
    /// </summary>
    public int HERO_SLOTS
    {
        get
        {
            return heroSlots == 0 ? 40 : (heroSlots * 4) + 40;
        }
    }

    /// <summary>
    /// Base of 150 item slots plus 10 per expansion. For example, itemSlots = 2 gives 2 * 10 + 150
    /// = 170.
    /// </summary>
    public int ITEM_SLOTS
    {
        get
        {
            return itemSlots == 0 ? 150 : (itemSlots * 10) + 150;
        }
    }

    /// <summary>
    /// Usable once Now reaches nextFriendUsableDate, inclusive. An unset date is DateTime.MinValue,
    /// so such a friend counts as usable at once.
    /// </summary>
    public bool CAN_USE
    {
        get
        {
            if (UserDataManager.Instance().Now >= nextFriendUsableDate)
                return true;

            return false;
        }
    }
}

public class RewardInfo
{
    public REWARD_TYPE	reward;
    public string       value0;
    public string       value1;
    public string       value2;
    public string       value3;
    public string       value4;
}

public class MailInformation
{
    public Int64		id;

    public string		title;
    public string		msg;
    public bool			isRead;
    public bool			gotReward;
    public DateTime		ExpiredTS;
    /// <summary>
    /// A mail counts as expired from the exact instant of ExpiredTS onward, because a zero
    /// difference also returns true.
    /// </summary>
    public bool			EXPIRED
    {
        get
        {
            // Comparing raw ticks ignores DateTime.Kind, so ExpiredTS and the manager's Now must
            // use the same time base.
            long diff = ExpiredTS.Ticks - UserDataManager.Instance().Now.Ticks;

            if( diff <= 0 ) {
                return true;
            }

            return false;
        }
    }


    public string		ImageURL;
	public string		LinkURL_IOS;
	public string 		LinkURL_ANDROID;

    public string		sender_nickname;
    public int			leader_vnum;
    public int			leader_cnum;

    public List<RewardInfo>	rewards;

}

public class NoticeInformation
{
    public Int64	id;
    public string	title;
    public string	msg;
    public string	ImageURL;
	public string	LinkURL_IOS;
	public string 	LinkURL_ANDROID;
	public string 	apply_version_less;
	public string 	apply_version_more;
}

public class SummonResourceInformation
{
    public List<int> soul_stones;
    public int normal_scroll;
    public int rare_scroll;
    public bool bScrollGet = false;

    /// <summary>
    /// Maps a soul stone key to its position in soul_stones. Any unmatched name, including null,
    /// falls through to 0, which is the same index as the red stone, so a typo is not
    /// distinguishable from red.
    /// </summary>
    public int SOULSTONENAME_TO_INDEX( string name )
    {
        int	index = 0;
        switch(name)
        {
            case "soul_stone_red"	: index = 0;	 break;
            case "soul_stone_blue"	: index = 1;	 break;
            case "soul_stone_green"	: index = 2;	 break;
            case "soul_stone_yellow": index = 3; break;
            case "soul_stone_gray"	: index = 4;	 break;
        }
        return index;
    }

    static Dictionary<string,int> summonResourceDic = null;

}

public class SummonEventInformation
{
    public DateTime summonEventStartDate;
    public DateTime summonEventEndDate;
    public string	summonEventBannerKey;
    public DateTime	particularSummonEventStartDate;
    public DateTime	particularSummonEventEndDate;
    public string	particularSummonEventBannerKey;

    /// <summary>
    /// Both ends of the event window are inclusive, so the event is active at exactly the start and
    /// end instants.
    /// </summary>
    public bool IsSummonEvent
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;

            return ( summonEventStartDate <= now && now <= summonEventEndDate );
        }
    }

    /// <summary>
    /// Checked independently of IsSummonEvent; both windows can be active at the same time.
    /// </summary>
    public bool IsParticularSummonEvent
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;

            return ( particularSummonEventStartDate <= now && now <= particularSummonEventEndDate );
        }
    }
}

public class GemInformation
{
    /// <summary>
    /// Amounts per grade, stored zero-based: grade 1 is count[0].
    /// </summary>
    public int[] count; 
};

public class UserGemInformation
{
    public GemInformation RedGems;
    public GemInformation BlueGems;
    public GemInformation GreenGems;
    public GemInformation YellowGems;
    public GemInformation GrayGems;
    public GemInformation RainbowGems;

    /// <summary>
    /// Returns the stored amount of one gem colour at a 1-based grade. For example, GEM_BLUE with
    /// grade 3 reads BlueGems.count[2]. A grade of 0 or one beyond the array length throws
    /// IndexOutOfRangeException rather than returning 0.
    /// </summary>
    public int GetAmount( REWARD_TYPE gem_type, int grade )
    {
        GemInformation gem_information = null;

        switch(gem_type)
        {
        case REWARD_TYPE.GEM_RED: gem_information = RedGems; break;
        case REWARD_TYPE.GEM_BLUE: gem_information = BlueGems; break;
        case REWARD_TYPE.GEM_GREEN: gem_information = GreenGems; break;
        case REWARD_TYPE.GEM_YELLOW: gem_information = YellowGems; break;
        case REWARD_TYPE.GEM_GRAY: gem_information = GrayGems; break;
        case REWARD_TYPE.GEM_RAINBOW: gem_information = RainbowGems; break;
        }

        // An unmatched REWARD_TYPE, or a colour whose GemInformation was never set, yields 0
        // instead of throwing.
        if( gem_information != null )
        {
            return gem_information.count[grade - 1];
        }

        return 0;
    }

    /// <summary>
    /// Same 1-based grade rule as the REWARD_TYPE overload, but the colour lookup is shared with
    /// GetGemInformation.
    /// </summary>
    public int GetAmount( GEM_TYPE gem_type, int grade )
    {
        GemInformation gem_information = GetGemInformation(gem_type);

        if( gem_information != null )
        {
            return gem_information.count[grade - 1];
        }

        return 0;
    }

    public string GetIconPath( CSDataLibrary.REWARD_TYPE gem_type, int grade )
    {
        return UtilFunctions.GetGemTexturePath( gem_type, grade);
    }

    /// <summary>
    /// Unlike the REWARD_TYPE overload, this one takes a zero-based grade and adds 1 before
    /// building the path, so grade 0 asks for the grade-1 texture.
    /// </summary>
    public string GetIconPath( GEM_TYPE gem_type, int grade )
    {
        return UtilFunctions.GetGemTexturePath( gem_type, grade + 1 );
    }

    /// <summary>
    /// Returns null for any GEM_TYPE value not listed below and for colours whose field is unset;
    /// callers such as GetAmount rely on that null.
    /// </summary>
    public GemInformation GetGemInformation( GEM_TYPE gemType )
    {
        GemInformation gemInfo = null;
        switch(gemType)
        {
        case GEM_TYPE.RED_GEM: gemInfo = RedGems; break;
        case GEM_TYPE.BLUE_GEM: gemInfo = BlueGems; break;
        case GEM_TYPE.GREEN_GEM: gemInfo = GreenGems; break;
        case GEM_TYPE.YELLOW_GEM: gemInfo = YellowGems; break;
        case GEM_TYPE.GRAY_GEM: gemInfo = GrayGems; break;
        case GEM_TYPE.RAINBOW_GEM: gemInfo = RainbowGems; break;
        }

        return gemInfo;
    }

    /// <summary>
    /// Parses a "colour_grade" key into an enum and a grade. For example, "red_3" splits into "red"
    /// and "3", becomes "RED_GEM", and yields grade 3. A missing underscore throws
    /// IndexOutOfRangeException, an unknown colour makes Enum.Parse throw ArgumentException, and a
    /// non-numeric grade makes int.Parse throw FormatException.
    /// </summary>
    public void ConvertNameToGemType( string gem_name, out GEM_TYPE out_gemtype, out int out_gemgrade )
    {

        string[] split_name = gem_name.Split('_');

        // Enum.Parse is case-sensitive here, so the colour is upper-cased to match the enum member
        // names.
        out_gemtype = (GEM_TYPE)System.Enum.Parse( typeof(GEM_TYPE), split_name[0].ToUpper() + "_GEM" );

        out_gemgrade = int.Parse( split_name[1] );
    }
}

public class ArenaOpponentInformation
{
    public Int64	nfguid;
    public int 		win;
    public int 		draw;
    public int 		lose;
    public string	name;
    public int 		level;
    public int 		score;
    public int 		leader_vnum;
    public int 		leader_cnum;
    public ARENA_TIER tier;
    public ARENA_BATTLE_STATUS status;
    public DateTime battleTime;
    public Int64 battle_id;

    public long	guildId;
    public FriendGuidlInfo guildInfo;
    public int 		rank;
    
    /// <summary>
    /// Orders opponents by ascending score, and by ascending level when scores tie, so List.Sort
    /// with this comparison puts the lowest score first. For example, equal scores of 100 with
    /// levels 30 and 25 return 1, placing the level-30 entry after the other.
    /// </summary>
    public static int CompareFunc(ArenaOpponentInformation left, ArenaOpponentInformation right)
    {
        int left_score, right_score;

        left_score = left.score;
        right_score = right.score;

        // The same two locals are reused for level once the scores are found equal.
        if( left_score == right_score )
        {
            left_score = left.level;
            right_score = right.level;

            if( left_score == right_score )
            {
                return 0;
            }
            else if( left_score > right_score )
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        else if( left_score > right_score )
        {
            return 1;
        }

        return -1;
    }
}

public class ArenaResultInfomation
{
    public int my_score_prev;
    public int my_score_next;
    public int opponent_score_prev;
    public int opponent_score_next;
    public ArenaOpponentInformation opponent_info;
    public int bonus_score;
    public int bonus_honor;
}

public class ArenaInfomation
{
    public ARENA_TIER grade;
    public int score;
    public DateTime nextRefreshTime;
    public int win;
    public int lose;
    public int draw;
    public Int64 league_rank;
    public double rank_pct;
    public Int64 rank;
    public double allrank_pct;
    public Int64 prev_rank;
    public Int64 prev_rank_total;
    public ARENA_TIER prev_grade;
    public int victories;
    public DateTime last_victory_date;
    public bool bHasReward;

    /// <summary>
    /// Becomes negative once nextRefreshTime has passed; callers that display it must handle that
    /// case.
    /// </summary>
    public TimeSpan RemainTime
    {
        get
        {
            return nextRefreshTime - UserDataManager.Instance().Now;
        }
    }
    
    /// <summary>
    /// The rank range for the current tier is decided by GameDataTable; this only passes grade and
    /// rank through.
    /// </summary>
    public bool IsRanker
    {
        get
        {
            return GameDataTable.Instance().IsInRank( grade, rank );
        }
    }

    public List<ArenaOpponentInformation>	topRankInfos;
    public List<ArenaOpponentInformation>	opponents;
}

/// <summary>
/// Derives from the opponent record, so hall-of-honor entries can be sorted with
/// ArenaOpponentInformation.CompareFunc and carry the same score, tier and guild fields.
/// </summary>
public class HallOfHonorInformation : ArenaOpponentInformation
{
    public DateTime date;
    public int partyLeader;

    public Int64 party_slot0;
    public Int64 party_slot1;
    public Int64 party_slot2;
    public Int64 party_slot3;
    public Int64 party_slot4;

    public List<CharacterInformation> heroInfo;
    public List<NewItemInformation> itemInfo;
    public List<RuneInformation> runeInfo;
}

public class ShopItemInformation
{
    public int package_index;
    public ShopPackageInformation package;
    public PACKAGE_STATUS_TYPE status;
}

public class ShopPackageInformation
{
    public REWARD_TYPE	type;
    public ShopPackageItemInformation info;
    public int 			id;
    public int 			price;
    public PACKAGE_PRICE_TYPE price_type;
    public string	value0;
    public string	value1;
}

public class WorldGachaProductInformation
{
    public int count;
    public int shop_type;

    public List<WinnerData> list;

    public class WinnerData
    {
        public int level;
        public string name;
        public Int64 nId;
        public int leader_vnum;
        public int leader_cnum;
        public CostumeState	show_style;
    }
}

public class WorldGachaInformation
{
    public int 			id;
    public int			neneIndex;
    public DateTime		refreshTime;
    public DateTime		redrawTime;
    public List<WorldGachaProductInformation>	productInfos;
    public string	priceType;
    public int		price;
    public int		freeCount;
}

public class PartyInformation
{
    public int				leaderIndex;

    public CharacterInformation	slot0;
    public CharacterInformation	slot1;
    public CharacterInformation	slot2;
    public CharacterInformation	slot3;
    public CharacterInformation	slot4;
}

public class QuestInformation
{
    public Int64 id;
    public int	proto_id;
    public QUEST_STATUS	status;
    public int count;
    public bool bNew;

    public bool FirstClearView;

    /// <summary>
    /// Looked up in GameDataTable on every access by proto_id; nothing is cached.
    /// </summary>
    public CQuestData	proto
    {
        get { return GameDataTable.Instance().GetQuestData(proto_id); }
    }
}

public class EventCompleteInformation
{
    public string EventID;
    public string TriggerID;
    public string EventType;
    public EVENT_KIND	EventKind;
}

public class FestivalInformation
{
    public string name;
    public string current_festival_name;
    public DateTime startDate;
    public DateTime endDate;
    public DateTime myDate;

    public string Name
    {
        get;
        private set;
    }

    public FestivalState State
    {
        get;
        private set;
    }

    /// <summary>
    /// Must be called before Name or State is read; until then both hold their defaults. It chooses
    /// name when a festival is activated and otherwise falls back to current_festival_name, then
    /// derives State from whether quests remain for that festival.
    /// </summary>
    public void UpdateFestivalState()
    {
        bool is_festival_activated = !string.IsNullOrEmpty( name );
        Name = is_festival_activated ? name : current_festival_name;
        // This check uses the chosen Name, which may be the fallback current_festival_name.
        bool bRemain = FestivalFunctions.CheckRemainFestivalQuest( Name );

        // Throws NullReferenceException if name is empty and current_festival_name is null,
        // because Name is null at this point.
        bool is_usa_exclusive = ( Name.CompareTo( "FESTIVAL3" ) != 0 );

        // Outcomes: activated with remaining quests gives Playing; not activated with remaining
        // quests gives End; no remaining quests gives WaitForNext unless Name is exactly
        // "FESTIVAL3", which gives End.
        if( is_festival_activated && bRemain )
        {
            State = FestivalState.Playing;
        }
        else if( !is_festival_activated && bRemain )
        {
            State = FestivalState.End;
        }
        else if( is_usa_exclusive )
        {
            State = FestivalState.WaitForNext;
        }
        else
        {
            State = FestivalState.End;
        }
    }

    /// <summary>
    /// Chooses the format by the largest non-zero unit. For example, 2 d 5 h 10 m shows all three
    /// parts; 0 d 5 h 10 m shows hours and minutes; 0 d 0 h 10 m shows minutes only.
    /// </summary>
    public string RemainTime
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;

            TimeSpan span	=  endDate - now;

            string	day		= string.Format(Localization.Get("Text_Festa_Remain_Day"), span.Days);
            string	hour	= string.Format(Localization.Get("Text_Festa_Remain_Time"), span.Hours);
            string	minutes	= string.Format(Localization.Get("Text_Festa_Remain_Minutes"), span.Minutes);

            if( span.Days != 0 )
            {
                return string.Format("{0} {1} {2}", day, hour, minutes);
            }
            else if( span.Hours != 0 )
            {
                return string.Format("{0} {1}", hour, minutes);
            }
            return string.Format("{0}", minutes);
        }
    }

    /// <summary>
    /// The three fields are days, hours and minutes, each padded to two digits. For example, 1 d 4
    /// h 7 m gives "01:04:07"; 100 or more days prints three digits.
    /// </summary>
    public string RemainTime2
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;

            TimeSpan span	=  endDate - now;

            return string.Format("{0:D2}:{1:D2}:{2:D2}", span.Days, span.Hours, span.Minutes);
        }
    }

    /// <summary>
    /// The start is inclusive and the end exclusive, unlike the summon event windows, which include
    /// both ends.
    /// </summary>
    public bool HAS_INSPECTION
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;
         
            return ( startDate <= now && now < endDate );
        }
    }

    /// <summary>
    /// Counts calendar days since myDate, starting at 1 on the same day, with times of day dropped
    /// first. For example, myDate on the 10th at 23:00 and Now on the 11th at 01:00 gives 1 + 1 =
    /// 2.
    /// </summary>
    public int CurrnetDay
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;
            DateTime nowDate = new DateTime(now.Year, now.Month, now.Day);
            DateTime dataDate = new DateTime(myDate.Year, myDate.Month, myDate.Day);

            return ( nowDate - dataDate ).Days + 1;
        }
    }

    /// <summary>
    /// Uses the raw name field, not the Name chosen by UpdateFestivalState, so it is based on the
    /// activated festival even when Name fell back.
    /// </summary>
    public QUEST_CATEGORY		CurrentFestivalCategory
    {
        get
        {
            return FestivalFunctions.GetFestivalCategory( name );
        }
    }
}

public class ChapterMissionInformation
{
    public Int64 id;
    public int proto_id;
    public int count;
    public QUEST_STATUS	status;

    /// <summary>
    /// Lazily filled caches for the four mission quests; all four are set together by FindAllQuest.
    /// </summary>
    protected QuestInformation	quest_info_1;
    protected QuestInformation	quest_info_2;
    protected QuestInformation	quest_info_3;
    protected QuestInformation	quest_info_4;

    /// <summary>
    /// All four QUEST getters test only quest_info_1. Once the first mission is found, later
    /// changes to questInfos are not picked up. If it is never found, every access reruns the full
    /// lookup.
    /// </summary>
    public QuestInformation QUEST_1
    {
        get
        {
            if( quest_info_1 == null )
            {
                FindAllQuest();
            }

            return quest_info_1;
        }
    }

    public QuestInformation QUEST_2
    {
        get
        {
            if( quest_info_1 == null )
            {
                FindAllQuest();
            }

            return quest_info_2;
        }
    }

    public QuestInformation QUEST_3
    {
        get
        {
            if( quest_info_1 == null )
            {
                FindAllQuest();
            }

            return quest_info_3;
        }
    }

    public QuestInformation QUEST_4
    {
        get
        {
            if( quest_info_1 == null )
            {
                FindAllQuest();
            }

            return quest_info_4;
        }
    }

    public CChapterRewardData	proto
    {
        get { return GameDataTable.Instance().GetChapterRewardData( proto_id ); }
    }

    /// <summary>
    /// Reads proto four times, and each read is a fresh GameDataTable lookup by proto_id.
    /// </summary>
    protected void FindAllQuest()
    {
        quest_info_1 = FindQuest( proto.mission_0 );
        quest_info_2 = FindQuest( proto.mission_1 );
        quest_info_3 = FindQuest( proto.mission_2 );
        quest_info_4 = FindQuest( proto.mission_3 );
    }

    /// <summary>
    /// Linear scan of the manager's questInfos that returns the first quest whose proto_id matches,
    /// or null when none does.
    /// </summary>
    protected QuestInformation FindQuest( int quest_proto_id )
    {
        foreach( QuestInformation quest in UserDataManager.Instance().questInfos.Values )
        {
            if( quest.proto_id == quest_proto_id )
            {
                return quest;
            }
        }

        return null;
    }
}

public class AchievementInformation
{
    public int				idx;
    public int				amount;
    public int				max_amount;
    public bool				complete;
};

public class ScenarioHeroInformation
{
    public Int64 owner;
    public int proto_id;
    public DateTime hero1UseDate;
    public DateTime hero2UseDate;
    public DateTime hero3UseDate;
    public DateTime hero4UseDate;
    public DateTime hero5UseDate;

    protected CharacterInformationScenario	info_1;
    protected CharacterInformationScenario	info_2;
    protected CharacterInformationScenario	info_3;
    protected CharacterInformationScenario	info_4;
    protected CharacterInformationScenario	info_5;


    public CScenarioHeroData	proto
    {
        get { return GameDataTable.Instance().GetScenarioHeroDataForID( proto_id ); }
    }

    /// <summary>
    /// idx is the zero-based slot, 0 to 4. Any other value throws IndexOutOfRangeException here and
    /// in the other per-slot helpers.
    /// </summary>
    protected CHeroData GetHero( int idx )
    {
        int[] heroIds = { proto.ScenarioHero01Id, proto.ScenarioHero02Id, proto.ScenarioHero03Id, proto.ScenarioHero04Id, proto.ScenarioHero05Id };

        // A hero id of 0 marks an empty slot, which is reported as null instead of being looked
        // up.
        if (heroIds[idx] == 0)
            return null;

        return GameDataTable.Instance().GetHeroInfo( heroIds[idx] );
    }

    protected int	GetStarRate( int idx )
    {
        int[] star = { proto.ScenarioHero01Star, proto.ScenarioHero02Star, proto.ScenarioHero03Star, proto.ScenarioHero04Star, proto.ScenarioHero05Star };

        return star[idx];
    }

    protected int	GetLevel( int idx )
    {
        int[] level = { proto.ScenarioHero01Level, proto.ScenarioHero02Level, proto.ScenarioHero03Level, proto.ScenarioHero04Level, proto.ScenarioHero05Level };

        return level[idx];
    }

    /// <summary>
    /// skill_idx 0 selects the first skill; any other value selects the second.
    /// </summary>
    protected int	GetSkillLevel( int idx, int skill_idx  )
    {
        int[] skillLevel01 = { proto.ScenarioHero01SkillLv01, proto.ScenarioHero02SkillLv01, proto.ScenarioHero03SkillLv01, proto.ScenarioHero04SkillLv01, proto.ScenarioHero05SkillLv01 };
        int[] skillLevel02 = { proto.ScenarioHero01SkillLv02, proto.ScenarioHero02SkillLv02, proto.ScenarioHero03SkillLv02, proto.ScenarioHero04SkillLv02, proto.ScenarioHero05SkillLv02 };

        if( skill_idx == 0 )
            return skillLevel01[idx];

        return skillLevel02[idx];

    }

    protected DateTime	GetLastUseDate( int idx )
    {
        DateTime[] dates = { hero1UseDate, hero2UseDate, hero3UseDate, hero4UseDate, hero5UseDate };

        return dates[idx];
    }

    public CHeroData	HERO_1
    {
        get { return GetHero( 0 ); }
    }

    public int	HERO_1_LEVEL
    {
        get { return GetLevel( 0 ); }
    }

    public int	HERO_1_STAR
    {
        get { return GetStarRate( 0 ); }
    }

    public int	HERO_1_SKILL1
    {
        get { return GetSkillLevel( 0, 0 ); }
    }

    public int	HERO_1_SKILL2
    {
        get { return GetSkillLevel( 0, 1 ); }
    }

    public CHeroData	HERO_2
    {
        get { return GetHero( 1 ); }
    }

    public int	HERO_2_LEVEL
    {
        get { return GetLevel( 1 ); }
    }

    public int	HERO_2_STAR
    {
        get { return GetStarRate( 1 ); }
    }

    public int	HERO_2_SKILL1
    {
        get { return GetSkillLevel( 1, 0 ); }
    }

    public int	HERO_2_SKILL2
    {
        get { return GetSkillLevel( 1, 1 ); }
    }

    public CHeroData	HERO_3
    {
        get { return GetHero( 2 ); }
    }

    public int	HERO_3_LEVEL
    {
        get { return GetLevel( 2 ); }
    }

    public int	HERO_3_STAR
    {
        get { return GetStarRate( 2 ); }
    }

    public int	HERO_3_SKILL1
    {
        get { return GetSkillLevel( 2, 0 ); }
    }

    public int	HERO_3_SKILL2
    {
        get { return GetSkillLevel( 2, 1 ); }
    }

    public CHeroData	HERO_4
    {
        get { return GetHero( 3 ); }
    }

    public int	HERO_4_LEVEL
    {
        get { return GetLevel( 3 ); }
    }

    public int	HERO_4_STAR
    {
        get { return GetStarRate( 3 ); }
    }

    public int	HERO_4_SKILL1
    {
        get { return GetSkillLevel( 3, 0 ); }
    }

    public int	HERO_4_SKILL2
    {
        get { return GetSkillLevel( 3, 1 ); }
    }

    public CHeroData	HERO_5
    {
        get { return GetHero( 4 ); }
    }

    public int	HERO_5_LEVEL
    {
        get { return GetLevel( 4 ); }
    }

    public int	HERO_5_STAR
    {
        get { return GetStarRate( 4 ); }
    }

    public int	HERO_5_SKILL1
    {
        get { return GetSkillLevel( 4, 0 ); }
    }

    public int	HERO_5_SKILL2
    {
        get { return GetSkillLevel( 4, 1 ); }
    }

    /// <summary>
    /// Builds a display record for one scenario slot from proto values, or returns null when the
    /// slot is empty.
    /// </summary>
    protected CharacterInformationScenario BuildCharacterInformation( int idx )
    {
        CHeroData	data = GetHero( idx );

        if( data == null )
        {
            return null;
        }

        CharacterInformationScenario	heroInfo = new CharacterInformationScenario();

        // The record's id is the 1-based slot number, not a server id.
        heroInfo.id			= idx + 1;	
        heroInfo.vnum		= data.vnum;			
        heroInfo.star_rate	= GetStarRate( idx );		
        heroInfo.level		= GetLevel( idx );			
        SSkillLevelInfo	skillInfo = GameDataTable.Instance().GetSkillSlotInfo( heroInfo.vnum );
        heroInfo.skill_level_0		= GetSkillLevel( idx, 0 );	
        // Each max level is set equal to the current level, so these heroes show no room to
        // upgrade.
        heroInfo.skill_max_level_0	= heroInfo.skill_level_0;	
        heroInfo.skill_level_1		= GetSkillLevel( idx, 1 );	
        heroInfo.skill_max_level_1	= heroInfo.skill_level_1;	
        // Passive and leader skills get level 1 when the hero's skill slot info allows any level,
        // and 0 otherwise.
        heroInfo.passive_level		= ( skillInfo.passive_max > 0 ) ? 1 : 0;		
        heroInfo.passive_max_level  = heroInfo.passive_level;
        heroInfo.leader_level		= ( skillInfo.leader_max > 0 ) ? 1 : 0;	
        heroInfo.leader_max_level   = heroInfo.leader_level;

        heroInfo.lastUseTime	= GetLastUseDate( idx );

        // Back-reference so the built record can reach this scenario entry, such as its use dates.
        heroInfo.info = this;

        return heroInfo;

    }

    /// <summary>
    /// Built once and cached. An empty slot returns null, which is not cached, so each later read
    /// tries to build it again.
    /// </summary>
    public CharacterInformationScenario	INFO_1
    {
        get
        {
            if( info_1 == null )
            {
                info_1 = BuildCharacterInformation( 0 );
            }

            return info_1;
        }
    }

    public CharacterInformationScenario	INFO_2
    {
        get
        {
            if( info_2 == null )
            {
                info_2 = BuildCharacterInformation( 1 );
            }

            return info_2;

        }
    }

    public CharacterInformationScenario	INFO_3
    {
        get
        {
            if( info_3 == null )
            {
                info_3 = BuildCharacterInformation( 2 );
            }

            return info_3;
        }
    }

    public CharacterInformationScenario	INFO_4
    {
        get
        {
            if( info_4 == null )
            {
                info_4 = BuildCharacterInformation( 3 );
            }

            return info_4;
        }
    }

    public CharacterInformationScenario	INFO_5
    {
        get
        {
            if( info_5 == null )
            {
                info_5 = BuildCharacterInformation( 4 );
            }

            return info_5;
        }
    }

}

public class TutorialValues
{
    public int		intro;
    public int		first_defeat;
    public int		tutor_step;
}

public class AttendancePackageInformation
{
    public CProductData.PRODUCT_TYPE 	product_type;
    public DateTime						opendate;
    public DateTime						closedate;
}

public class AttendanceInformation
{
    public CAttendanceInfoProto proto
    {
        get { return GameDataTable.Instance().GetAttendanceProto( book_id, progression ); }
    }

    public int					book_id;
    public int					progression;
    public bool					new_event;
    public DateTime				last_login;
    /// <summary>
    /// True when last_login falls on a different calendar date than Now, whether earlier or later;
    /// only year, month and day are compared.
    /// </summary>
    public bool   NEED_REFRESH
    {
        get
        {
            DateTime now = UserDataManager.Instance().Now;

            if( last_login.Year != now.Year || last_login.Month != now.Month || last_login.Day != now.Day )
            {
                return true;
            }

            return false;
        }
    }
}

public class ComboAttendanceInformation
{
    public int					progress;
    public int					combo;
    public bool					new_event;
}

public class NewbieAttendanceInformation
{
    /// <summary>
    /// True once progress reaches end_progress. With end_progress left at 0, any non-negative
    /// progress already counts as ended.
    /// </summary>
    public bool END_NEWBIE_ATTENDANCE
    {
        get { return ( progress >= end_progress ); }
    }

    public int progress;
    public int end_progress;
    public bool	new_event;
}

public class HotTimeInfo
{
    public int			id;
    public DateTime		startDate;
    public DateTime		endDate;
    public string		startTime;
    public string		endTime;
    public string		type;
    public string		category;
    public int			bonus;

    public double		ExpRate;
    public double		GoldRate;

    protected bool		bSetTimeSpan;
    protected TimeSpan	startTimeSpan;
    protected TimeSpan	endTimeSpan;

    /// <summary>
    /// True only when Now lies within the inclusive date range and its time of day lies within the
    /// inclusive daily window.
    /// </summary>
    public bool IsHotTime
    {
        get
        {
            // The time strings are parsed once and cached, so changing startTime or endTime later
            // has no effect on this object. A string that fails to parse leaves its span at
            // TimeSpan.Zero.
            if( bSetTimeSpan == false )
            {
                TimeSpan.TryParse( startTime, out startTimeSpan );
                TimeSpan.TryParse( endTime, out endTimeSpan );
                bSetTimeSpan = true;
            }

            DateTime now = UserDataManager.Instance().Now;

            if( startDate <= now && now <= endDate  )
            {
                // Fractions of a second are dropped, so the daily window is compared at
                // whole-second precision.
                TimeSpan nowTime = new TimeSpan(now.Hour, now.Minute, now.Second);
                if( startTimeSpan <= nowTime && nowTime <= endTimeSpan )
                {
                    return true;
                }
            }

            return false;
        }
    }
}

public class TowerMyInfo
{
    public int		clearRank;
    public int		clearStage;
    public int		clearTimespan;
    public int		highestRank;
    public int		highestStage;
    public int		highestTimespan;

}

public class TowerHistoryInfo
{
    public int		no;
    public int		rank;
    public int		stage;
    public long		timespan;
}

public class SoulStoneShopInfo
{
    public int 						propertyWeek;
    public DateTime					loginTime;
}

public class LobbyNewInfo
{
    public bool		guildArena;
    public bool		guildRaid;
    public bool		guildAttendance;
    public bool		guildAttendanceReward;
    public bool		guildContributionReward;
    public bool		guildBuff;
    public bool		towerReset;
    public bool		culvertReset;
    public bool		arenaReward;
    public bool		guildWareHosueStockItem;
}
