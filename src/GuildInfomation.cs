/*
 * Plain data holders for guild members and a guild, with a rank percentile and a check for whether
 * the guild board changed since the player last looked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;
using GameMessage;
using SimpleJSON;

public class GuildMemberInformation : FriendInformation
{
	public bool bTodayAttendanced;
	public int todayContribution;
	public int weekContribution;
	public int raid_damage ;
	public int prev_raid_damge;
	public int join_count;
}

public class GuildInfo
{
	public long id;
	public string name;
	public string notice;
	public string introduce;
	public int members;
	public int max_members;
	public bool join_free;
	public long owner;
	public int owner_leader_vnum;
	public long sub_owner;
	public int level;
	public int exp;
	public int point;
	public int checkCount;
	public int prevCheckCount;
	public int emblem;

	public int todayContributionTotal;
	public int weekContributionTotal;

	public int rank; // 리스트에서 등장하는 길드 랭크
	public int total; // 서버에 있는 총 길드수
	
	/// <summary>
	/// Rank as a 0 to 100 position from first to last: rank 3 of 5 gives (2/4)*100 = 50. A single
	/// guild returns 0 instead of dividing by zero.
	/// </summary>
	public int pct { // 랭크 퍼센트
		get {
			if (total == 1)
				return 0;
			return Mathf.RoundToInt (((float)(rank - 1) / (float)(total - 1)) * 100f);
		}
	}

	public DateTime join_request_date;

	public List<GuildMemberInformation> guild_members;
	public List<GuildMemberInformation> awaiting_members;

	public bool hasReward = false;
	public bool hasBuff = false;
	public bool hasContributionReward = false;
	public bool hasContributionRankReward = false;

	public DateTime guildBoardLastUpdate;
	public string guildBoardRecentMessage;

	/// <summary>
	/// The last-seen time is stored in PlayerPrefs as a tick-count string defaulting to "0", the
	/// minimum DateTime. The board counts as updated only when its last update is more than 10
	/// seconds later.
	/// </summary>
	public bool IsGuildBoardUpdated {
		get {
			DateTime lastSeenTime = new DateTime (long.Parse (PlayerPrefs.GetString (GuildForumScript.PREF_LAST_SEEN_TIME, "0")));

			TimeSpan ts = guildBoardLastUpdate - lastSeenTime;
			return 10 < ts.TotalSeconds;
		}
	}
}
