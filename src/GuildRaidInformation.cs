/*
 * Holds guild raid data: rank records, the current raid progress and guild history entries.
 * GuildRaidInfo keeps the boss and elite HP of the current zone. From these it derives the zone's
 * total HP, and it checks whether every zone is cleared by reading world and zone data for
 * raid_dungeon_id from the game data table. Member damage and join counts are kept in dictionaries
 * keyed by a 64-bit id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CSDataLibrary;

public class GuildRaidRankInfo
{
	public Int64 guild_id;
	public int dungeon_id;
	public DateTime updateTS;
	public int clear_count;
	public int total_damage;
	public int rank;
	public double rankPct;
}

public class GuildRaidInfo
{
	public int current_number;
	public int join_count;
	public int current_zone;
	
	public int current_boss_hp;
	
	public int current_elite_1;
	public int current_elite_2;
	public int current_elite_3;
	public int current_elite_4;
	
	public bool hasRaidReward;
	
	/// <summary>
	/// Sums the boss HP and the four elite HP values with plain int addition, which wraps past
	/// int.MaxValue. For example, boss 1000 and elites 200, 0, 50, 0 give 1250.
	/// </summary>
	public int ZONE_HP
	{
		get
		{
			int total = 0;
			total += current_boss_hp;
			total += current_elite_1;
			total += current_elite_2;
			total += current_elite_3;
			total += current_elite_4;
			
			return total;
		}
	}
	
	public bool allCleared 
	{
		get
		{
			WorldDungeonRewardData rewardInfo = GameDataTable.Instance().GetWorldDungeonInfo( raid_dungeon_id );
			// An act of 0 is taken as having no usable raid data, so the raid is reported as not
			// cleared.
			if( rewardInfo.act == 0 )
			{
				return false;
			}
			
			int zoneCount = GameDataTable.Instance().GetZoneCount( rewardInfo.world, rewardInfo.act, rewardInfo.stage, rewardInfo.difficulty );
			// The raid counts as cleared once the current zone reaches the zone count; with 3
			// zones that happens at current_zone 3.
			return current_zone >= zoneCount;
		}
	}
	
	public long currentJoinUserNFGUID;
	public DateTime currentJoinUserStartDate;
	
	public List<Int64> used_char_infos;
	
	public Dictionary<Int64, int>	  member_damage_dict;
	public Dictionary<Int64, int>	  prev_member_damage_dict;
	public Dictionary<Int64, int>	  member_join_count_dict;
	public List<Int64>	  used_member_nfguid;
	
	public int next_raid_dungeon_id;
	
	public int raid_dungeon_id;
	public DUNGEON_DIFFICULTY raid_dungeon_difficulty;
	public DateTime raid_close_datetime;
	
	public GuildRaidRankInfo highscore_info;
}



public class GuildHistory
{
	/// <summary>
	/// The kind of event one GuildHistory entry records.
	/// </summary>
	public enum Type
	{
		ModifyNotice,           // 공지수정
		ModifyIntroduce,        // 소개수정
		Joined,                 // 가입
		Leave,                  // 탈퇴
		ChangeOwner,            // 길드장 교체
		Exile,                  // 추방
		
		Attendance,             // 출석
		StockItem,              // 재고 입고
		GiveItem,               // 재고 수령
		DiscardItem,            // 재고 폐기
		RandomItem,             // 재고 뽑기
		ChangeSubOwner,			// 부길드장 교체
		EarnReward,
		Contribute_Time,
		RewardGold,
	}

	public Type type;
    public string user1;
    public string user2;
    public REWARD_TYPE rewardType;
    public string value0;
    public string value1;
    public string value2;
    public DateTime date;
}
