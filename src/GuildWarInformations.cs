using System;
using System.Collections.Generic;
using Assets.script.Guild.GuildWar;

// Guild war data as sent by the server (and built by the local manager): guilds, their war
// records, members and season rankings.

public class GuildWarGuildInfo
{
	public long id;
	public string name;
	public int emblem;
}

public class GuildWarGuildDetailInfo
{
	public long id;
	public string name;
	public int emblem;
	public int level;
	public string leader_name;
	public int leader_vnum;
}

/// <summary>
/// One guild's side of a war day: joined members, attacks and flags, and its season record.
/// </summary>
public class GuildWarInfo
{
	public long guild_id;
	public long opponent_guild_id;
	public int members;
	public List<string> join_members;
	public int attack_cnt;
	public int take_flags;
	public int keep_flags;
	public int score;
	public int rank;
	public int victories;
	public int win;
	public int draw;
	public int lose;
}

public class MemberOffenceInfo
{
	public GuildWarPlayerInfo playerInfo;
	public GuildWarMemberInfo memberWarInfo;
}

public class WarInfo
{
	public GuildWarGuildInfo myGuildInfo;
	public GuildWarGuildInfo opponentGuildInfo;
	public GuildWarInfo myGuildWarInfo;
	public GuildWarInfo opponentGuildWarInfo;
	public List<MemberOffenceInfo> members;
}

public class GuildWarSituation
{
	public int camp;
	public GuildWarGuildInfo myGuildWarGuildInfo;
	public GuildWarGuildInfo opponentGuildWarGuildInfo;
	public GuildWarInfo myGuildWarInfo;
	public GuildWarInfo opponentGuildWarInfo;
	public List<GuildWarMemberInfo> memberInfos;
	public List<GuildWarPlayerInfo> playerInfos;
}

/// <summary>
/// One attack of a guild war day, seen from the member's side.
/// </summary>
public class BattleRecordInfo
{
	public long battle_id;
	public DateTime battleDateTime;
	public string name;
	public int level;
	public int leader_vnum;
	public int leader_cnum;
	public string opponent_name;
	public int opponent_level;
	public int opponent_leader_vnum;
	public int opponent_leader_cnum;
	public int take_flags;
	public int lost_flags;
	// BattleResult name (WIN, LOSE, ...).
	public string status;
}

public class BattleOpponentInformation
{
	public string name;
	public int level;
}

public class GuildSeasonRankingInfo
{
	public long id;
	public string name;
	public int emblem;
	public int level;
	public int members;
	public int rank;
	public int score;
	public int win;
	public int draw;
	public int lose;
}

public class MyGuildSeasonRankingInfo
{
	public long id;
	public string name;
	public int emblem;
	public int level;
	public int members;
	public string leader_name;
	public int rank;
	public int score;
	public int win;
	public int draw;
	public int lose;
}

public class TotalSeasonRankingInfo
{
	public MyGuildSeasonRankingInfo myGuildInfo;
	public List<GuildSeasonRankingInfo> top100;
}

namespace Assets.script.Guild.GuildWar
{
	/// <summary>
	/// A guild member's war state: defence deck flags, attacks and flags taken, heroes used.
	/// </summary>
	public class GuildWarMemberInfo
	{
		public long guild_id;
		public long member;
		public bool is_defence;
		public int defence_deck_flags0;
		public int defence_deck_flags1;
		public int attack_cnt_today;
		public int attack_cnt_season;
		public int take_flags_today;
		public int take_flags_season;
		public List<int> my_hero_use_ids;
	}

	public class GuildWarPlayerInfo
	{
		public long nfguid;
		public long guildId;
		public string name;
		public int level;
		public CharacterInformation leaderInfo;
	}

	/// <summary>
	/// Result of one guild war attack: the flags taken and who was fought.
	/// </summary>
	public class BattleResultInformation
	{
		public int take_flags;
		public BattleOpponentInformation opponent_info;
	}
}
