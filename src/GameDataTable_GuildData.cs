/*
 * Loads the guild tables from CSV text and answers queries on them: attendance rewards,
 * contribution buffs and rewards, contribution rank rewards, experience levels, marks, raid
 * rewards, raid total rewards with their random groups, and guild war rewards. Most loaders fetch
 * the text through AssetBundleManager, throw if it is empty, build a new collection presized to
 * the row count, then parse each row. They log and skip rows that repeat a key or throw a
 * FormatException. The last three loaders read through LoadTable and have no per-row error
 * handling. Each query needs its table's Initialize call to have run first. Depending on the
 * method, a query returns a copy, a filtered array, null, a default object or an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CSDataLibrary;

/*
 * Guild 관련 Data Table Manager 입니다.
 */
public partial class GameDataTable : MonoBehaviour {
	protected Dictionary<string, CGuildAttendReward>		GuildCheckRewardDatas;						//길드 출첵 리워드 데이터 테이블 (경험치형)

	protected Dictionary<int, CGuildContributionBuff>		GuildContributionBuffDictDatas;				//길드 공헌도 버프 테이블
	protected List<CGuildContributionRankReward>			GuildContributionRankRewardDatas;			//길드 공헌도 순위 보상 테이블

	protected List<CGuildContributionReward>				GuildContributionRewardDatas;				//길드 공헌도 보상 테이블
	protected Dictionary<int, CGuildEXPData>				GuildEXPDatas;								//길드 경험치 테이블

	protected Dictionary<int, CGuildMarkData>				GuildMarkDatas;								//길드 마크 테이블

	protected Dictionary<int, CGuildRaidReward>				GuildRaidRewardDatas;						//길드 레이드 보상 테이블
	protected List<CGuildRaidTotalRewardData>				GuildRaidTotalRewardDatas;					//길드 레이드 누적 보상 테이블

	#region GuildCheckReward
	/// <summary>
	/// 길드 출석부 리워드 테이블 Intialize
	/// </summary>
	public void Initialize_GuildCheckRewardTable()
	{
		// Rebuilds GuildCheckRewardDatas from GuildCheckRewardData. Each row carries up to three
		// reward type and value pairs and is keyed by the row's KEY property.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildCheckRewardTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildCheckRewardData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildCheckRewardData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		// Presizing to the row count avoids rehashing while the rows are added.
		GuildCheckRewardDatas = new Dictionary<string, CGuildAttendReward>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildAttendReward data	= new CGuildAttendReward();
				
				// The RewardClassId column is stored as guildLevel, and GetGuildAttendRewardData
				// filters on it.
				data.guildLevel			= reader.GetDataInt(nRow, "RewardClassId");
		
				data.checkCount			= reader.GetDataInt(nRow, "CheckOn");
				data.rewardType01		= reader.GetDataEnum<REWARD_TYPE>(nRow, "RewardType01");
				data.GiveValue01		= reader.GetDataInt(nRow, "GiveValue01");
				data.rewardType02		= reader.GetDataEnum<REWARD_TYPE>(nRow, "RewardType02");
				data.GiveValue02		= reader.GetDataInt(nRow, "GiveValue02");
				data.rewardType03		= reader.GetDataEnum<REWARD_TYPE>(nRow, "RewardType03");
				data.GiveValue03		= reader.GetDataInt(nRow, "GiveValue03");

				// A later row with the same KEY is logged and dropped, so the first row read for a
				// key wins.
				if( GuildCheckRewardDatas.ContainsKey( data.KEY ) == false ) 
				{
					GuildCheckRewardDatas.Add( data.KEY, data );
				}
				else
				{
					Debug.Log("[Initialize_GuildCheckRewardTable] Duplicate key (GuildCheckRewardData Guildlevel:" + data.guildLevel.ToString() + "CheckCount :" + data.checkCount + ")");
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// Returns every attendance reward row whose guildLevel equals the argument, in the
	/// dictionary's value order. It copies the values to an array, filters them into a list and
	/// returns an empty array when none match.
	/// </summary>
	public CGuildAttendReward[] GetGuildAttendRewardData(int guildLevel)
	{
		CGuildAttendReward[] data = new CGuildAttendReward[GuildCheckRewardDatas.Values.Count];
		GuildCheckRewardDatas.Values.CopyTo(data, 0);

		List<CGuildAttendReward> getAttendRewardData = new List<CGuildAttendReward>();
		foreach( CGuildAttendReward rewardData in data ) 
		{
			if( rewardData.guildLevel == guildLevel )
			{
				getAttendRewardData.Add(rewardData);
			}
		}

		return getAttendRewardData.ToArray();
	}
	#endregion


	#region GuildContributionBuffData
	/// <summary>
	/// 길드 공헌도 버프 테이블 Intialize
	/// </summary>
	public void Initialize_GuildContributionBuffTable()
	{
		// Rebuilds GuildContributionBuffDictDatas keyed by BuffClassId. Each row holds three buff
		// type and value pairs.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildContributionBuffTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildContributionBuffData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildContributionBuffData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildContributionBuffDictDatas = new Dictionary<int, CGuildContributionBuff>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildContributionBuff data	= new CGuildContributionBuff();
				
				data.buffClassId			= reader.GetDataInt(nRow, "BuffClassId");
	
				data.guildBuffType01 = reader.GetDataEnum<CGuildContributionBuff.GUILD_BUFF>(nRow, "GuildBuffType01");
				// The CSV holds percentages and the table stores fractions, e.g. 15 becomes 0.15.
				// GetDataFloat is used so that fractional percents survive the division.
				data.guildBuffValue01 = reader.GetDataFloat(nRow, "GuildBuffValue01") / 100f;
				data.guildBuffType02 = reader.GetDataEnum<CGuildContributionBuff.GUILD_BUFF>(nRow, "GuildBuffType02");
				data.guildBuffValue02 = reader.GetDataFloat(nRow, "GuildBuffValue02") / 100f;
				data.guildBuffType03 = reader.GetDataEnum<CGuildContributionBuff.GUILD_BUFF>(nRow, "GuildBuffType03");
				data.guildBuffValue03 = reader.GetDataFloat(nRow, "GuildBuffValue03") / 100f;

				// A repeated BuffClassId is logged and skipped, so the first row for an id is the
				// one kept.
				if( GuildContributionBuffDictDatas.ContainsKey( data.buffClassId ) == false )
				{
					GuildContributionBuffDictDatas.Add( data.buffClassId, data );
				}
				else
				{
					Debug.Log("[Initialize_GuildContributionBuffTable] Duplicate key (GuildContributionBuffData BuffClassId:" + data.buffClassId.ToString() + ")");
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// Logs with Debug.Log, not a warning, and returns null for an unknown id.
	/// </summary>
	public CGuildContributionBuff GetGuildContributionBuffData(int buffClassId)
	{
		if( GuildContributionBuffDictDatas.ContainsKey( buffClassId ) == false ) 
		{
			Debug.Log("[GetGuildContributionBuffData]Not found buffClassId : " + buffClassId );
			return null;
		}
		return GuildContributionBuffDictDatas[ buffClassId ];
	}
	#endregion

	#region GuildContributionRankRewardData
	/// <summary>
	/// 길드 공헌도 순위 보상 테이블 Intialize
	/// </summary>
	public void Initialize_GuildContributionRankRewardTable()
	{
		// Rebuilds GuildContributionRankRewardDatas in file order. Each row holds a rank range, a
		// percent range and three reward slots whose values stay as raw strings.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildContributionRankRewardTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildContributionRankRewardData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildContributionRankRewardData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildContributionRankRewardDatas = new List<CGuildContributionRankReward>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildContributionRankReward data	= new CGuildContributionRankReward();
				
				data.guildContributionRankMin		= reader.GetDataInt(nRow, "GuildContributionRankMin");
				data.guildContributionRankMax		= reader.GetDataInt(nRow, "GuildContributionRankMax");
				data.guildContributionPercentMin		= reader.GetDataInt(nRow, "GuildContributionPercentMin");
				data.guildContributionPercentMax		= reader.GetDataInt(nRow, "GuildContributionPercentMax");

				data.reward_0_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_0_Type");
				data.reward_0_value_0		= reader.GetData(nRow, "Reward_0_Value_0");
				data.reward_0_value_1		= reader.GetData(nRow, "Reward_0_Value_1");
				
				data.reward_1_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_1_Type");
				data.reward_1_value_0		= reader.GetData(nRow, "Reward_1_Value_0");
				data.reward_1_value_1		= reader.GetData(nRow, "Reward_1_Value_1");

				data.reward_2_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_2_Type");
				data.reward_2_value_0		= reader.GetData(nRow, "Reward_2_Value_0");
				data.reward_2_value_1		= reader.GetData(nRow, "Reward_2_Value_1");

				// Duplicate detection goes through List.Contains, so whether a row counts as a
				// repeat depends on how CGuildContributionRankReward defines equality.
				if( GuildContributionRankRewardDatas.Contains( data ) == false )
				{
					GuildContributionRankRewardDatas.Add(data);
				}
				else
				{
					Debug.Log("[Initialize_GuildContributionRankRewardTable] Duplicate key (GuildContributionRankRewardData guildContributionRankMin:" + data.guildContributionRankMin.ToString() + ")" );
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// Copies the list into a new array in load order; the elements are the stored objects.
	/// </summary>
	public CGuildContributionRankReward[] GetGuildContributionRankRewardDatas()
	{
		CGuildContributionRankReward[] datas = new CGuildContributionRankReward[GuildContributionRankRewardDatas.Count];
		GuildContributionRankRewardDatas.CopyTo(datas, 0);
		return datas;
	}

	/// <summary>
	/// Makes two passes over the rows in load order. The first pass tries only rows whose
	/// IS_IN_RANK is true and matches when rank lies within RankMin..RankMax inclusive, e.g. rank 3
	/// hits a 1..5 row. If none matches, the second pass tries the other rows against rank_rate.
	/// The first hit wins, and it returns null when neither pass matches.
	/// </summary>
	public CGuildContributionRankReward GetCurrentContributionRankReward( int rank, int rank_rate )
	{
		CGuildContributionRankReward[] datas = GetGuildContributionRankRewardDatas();

		foreach( CGuildContributionRankReward data in datas )
		{
			if(data.IS_IN_RANK == false )
			{
				continue;
			}

			if(data.guildContributionRankMin  <= rank && rank <= data.guildContributionRankMax)
			{
				return data;
			}
		}

		foreach( CGuildContributionRankReward data in datas )
		{
			if(data.IS_IN_RANK == true )
			{
				continue;
			}
			
			// The rate pass compares rank_rate with the PercentMin/PercentMax columns loaded
			// alongside the rank columns.
			if(data.guildContributionPercentMin  <= rank_rate && rank_rate <= data.guildContributionPercentMax)
			{
				return data;
			}
		}


		return null;
	}
	#endregion

	#region GuildContributionRewardData
	/// <summary>
	/// 길드 공헌도 보상 테이블 Intialize
	/// </summary>
	public void Initialize_GuildContributionRewardTable()
	{

		// GC.Collect runs before the early return. When IsSerializedCheck() is true and the list
		// already holds rows, the existing list is kept and no CSV is read.
		GC.Collect();
		if( IsSerializedCheck() && GuildContributionRewardDatas != null && GuildContributionRewardDatas.Count > 0 )
			return;

		Debug.LogWarning("[Initialize_GuildContributionRewardTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildContributionRewardData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildContributionRewardData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildContributionRewardDatas = new List<CGuildContributionReward>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildContributionReward data	= new CGuildContributionReward();

				data.totalConrtibutionExcess	= reader.GetDataInt(nRow, "TotalConrtibutionExcess");
				data.totalConrtibutionUnder		= reader.GetDataInt(nRow, "TotalConrtibutionUnder");

				data.reward_0_type				= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_0_Type");
				data.reward_0_value_0			= reader.GetData(nRow, "Reward_0_Value_0");
				data.reward_0_value_1			= reader.GetData(nRow, "Reward_0_Value_1");

				data.reward_1_type				= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_1_Type");
				data.reward_1_value_0			= reader.GetData(nRow, "Reward_1_Value_0");
				data.reward_1_value_1			= reader.GetData(nRow, "Reward_1_Value_1");

				data.reward_2_type				= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_2_Type");
				data.reward_2_value_0			= reader.GetData(nRow, "Reward_2_Value_0");
				data.reward_2_value_1			= reader.GetData(nRow, "Reward_2_Value_1");
				
				// There is no duplicate check here. Every parsed row is appended in file order,
				// and GetCurrentContributionReward relies on that order.
				GuildContributionRewardDatas.Add(data);
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// ToArray gives a new array each call, holding the stored row objects.
	/// </summary>
	public CGuildContributionReward[] GetGuildContributionRewardDatas()
	{
		return GuildContributionRewardDatas.ToArray();
	}

	/// <summary>
	/// Returns the first row in load order whose IsInContribution accepts the value, or null when
	/// none does, so of two overlapping ranges the earlier row wins.
	/// </summary>
	public CGuildContributionReward GetCurrentContributionReward( int contribution )
	{
		foreach( CGuildContributionReward data in GuildContributionRewardDatas )
		{
			if(data.IsInContribution(contribution))
			{
				return data;
			}
		}

		return null;
	}
	#endregion

	#region GuildEXPData
	/// <summary>
	/// 길드 경험치 테이블 Intialize
	/// </summary>
	public void Initialize_GuildEXPTable()
	{
		// Rebuilds GuildEXPDatas keyed by guild level. Each row holds the experience value, member
		// cap, buff level and reward level for that level.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildEXPTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildEXPData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildEXPData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildEXPDatas = new Dictionary<int, CGuildEXPData>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildEXPData data	= new CGuildEXPData();
				
				data.guildLevel		= reader.GetDataInt(nRow, "GuildLevel");
	
				data.guildExp		= reader.GetDataInt(nRow, "GuildEXP");
				data.guildPlayerMaxCount	= reader.GetDataInt(nRow, "GuildPlayerMaxCount");
				data.buffLevel		= reader.GetDataInt(nRow, "BuffLevel");
				data.rewardLevel	= reader.GetDataInt(nRow, "RewardLevel");
				
				// A repeated level is logged and skipped, keeping the first row read.
				if( GuildEXPDatas.ContainsKey( data.guildLevel ) == false )
				{
					GuildEXPDatas.Add( data.guildLevel, data );
				}
				else
				{
					Debug.Log("[Initialize_GuildEXPTable] Duplicate key (GuildEXPData Guildlevel:" + data.guildLevel.ToString() + ")");
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// Scans the values for a matching guildLevel. Since the dictionary is keyed by guildLevel,
	/// this finds the same row a key lookup would. When none matches, it returns a new default
	/// CGuildEXPData instead of null, so callers get an object whose fields hold their defaults.
	/// </summary>
	public CGuildEXPData GetGuildEXPData( int guildLevel )
	{
		CGuildEXPData guildLevelData = new CGuildEXPData();

		foreach( KeyValuePair<int, CGuildEXPData> item in GuildEXPDatas )
		{
			if( item.Value.guildLevel == guildLevel) {
				guildLevelData = item.Value;
				break;
			}
		}

		return guildLevelData;
	}

	public CGuildEXPData[] GetGuildExpDatas()
	{
		// LINQ ToArray copies the values into a new array each call.
		return GuildEXPDatas.Values.ToArray<CGuildEXPData>();
	}
	#endregion

	#region GuildMarkData
	/// <summary>
	/// 길드 마크 테이블 Intialize
	/// </summary>
	public void Initialize_GuildMarkTable()
	{
		// Rebuilds GuildMarkDatas keyed by GuildMarkID, storing each mark's name string as emblem.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildMarkTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildMarkData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildMarkData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildMarkDatas = new Dictionary<int, CGuildMarkData>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildMarkData data	= new CGuildMarkData();
				
				data.id			= reader.GetDataInt(nRow, "GuildMarkID");
	
				data.emblem		= reader.GetData(nRow, "GuildMarkName");
				
				if( GuildMarkDatas.ContainsKey( data.id ) == false )
				{
					GuildMarkDatas.Add( data.id, data );
				}
				else
				{
					Debug.Log("[Initialize_GuildMarkTable] Duplicate key (GuildMarkData ID:" + data.id.ToString() + ")");
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	/// <summary>
	/// Copies the values into an array sized to the dictionary count.
	/// </summary>
	public CGuildMarkData[] GetGuildMarkDatas()
	{
		CGuildMarkData[] data = new CGuildMarkData[GuildMarkDatas.Count];
		GuildMarkDatas.Values.CopyTo(data, 0);
		return data;
	}


	/// <summary>
	/// The int argument is compared with each mark's id, not with its emblem string. When nothing
	/// matches, it returns a new default CGuildMarkData instead of null. It goes through
	/// GetGuildMarkDatas, so each call copies the whole table before scanning.
	/// </summary>
	public CGuildMarkData GetGuildMarkData(int emblem)
	{
		CGuildMarkData[] marks = GetGuildMarkDatas();
		CGuildMarkData markData = new CGuildMarkData();
		
		foreach( CGuildMarkData data in marks ) 
		{
			if( data.id == emblem )
			{
				markData = data;
				break;
			}
		}
		
		return markData;
	}

	#endregion

	#region GuildRaidRewardData
	/// <summary>
	/// 길드 레이드 보상 테이블 Intialize
	/// </summary>
	public void Initialize_GuildRaidRewardTable()
	{
		// Rebuilds GuildRaidRewardDatas keyed by id. Each row has a grade and one reward slot with
		// three raw string values.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildRaidRewardTable] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildRaidRewardData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildRaidRewardData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildRaidRewardDatas = new Dictionary<int, CGuildRaidReward>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildRaidReward data		= new CGuildRaidReward();
				
				data.id						= reader.GetDataInt(nRow, "id");
				data.rewardGrade			= reader.GetDataEnum<CGuildRaidReward.GRADE>(nRow, "Grade");

				data.reward_0_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "reward_0_type");
				data.reward_0_value_0		= reader.GetData(nRow, "reward_0_value_0");
				data.reward_0_value_1		= reader.GetData(nRow, "reward_0_value_1");
				data.reward_0_value_2		= reader.GetData(nRow, "reward_0_value_2");

				// A repeated id is logged and skipped, keeping the first row read.
				if( GuildRaidRewardDatas.ContainsKey( data.id ) == false )
				{
					GuildRaidRewardDatas.Add( data.id, data );
				}
				else
				{
					Debug.Log("[Initialize_GuildRaidRewardTable] Duplicate key (GuildRaidRward id:" + data.id.ToString() + ")" );
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}

	public CGuildRaidReward[] GetGuildRaidRewardInfos()
	{
		CGuildRaidReward[] data = new CGuildRaidReward[GuildRaidRewardDatas.Values.Count];
		GuildRaidRewardDatas.Values.CopyTo(data, 0);
		return data;
	}

	/// <summary>
	/// Collects every raid reward with the given grade in enumeration order; it returns an empty
	/// array, not null, when none match.
	/// </summary>
	public CGuildRaidReward[] GetGuildRaidRewardGrade(CGuildRaidReward.GRADE grade)
	{
		List<CGuildRaidReward> datas = new List<CGuildRaidReward>();
		foreach( KeyValuePair<int, CGuildRaidReward> Entry in GuildRaidRewardDatas )
		{
			if( Entry.Value.rewardGrade == grade ) 
			{
				datas.Add( Entry.Value);
			}
		}

		return datas.ToArray();
	}
	#endregion

	#region GuildRaidTotalRewardData
	/// <summary>
	/// 길드 레이드 토탈 보상 테이블 Initialize
	/// </summary>
	public void Initialize_GuildRaidTotalRewardTable()
	{
		// Rebuilds GuildRaidTotalRewardDatas in file order. Each row has a difficulty type, rank
		// and percent ranges, and five reward slots of a type plus three raw string values.
		GC.Collect();
		Debug.LogWarning("[Initialize_GuildRaidTotalRewardData] Load csv file");
		
		string csv = AssetBundleManager.Instance().LoadGameData("GuildRaidTotalRewardData");
		
		if(string.IsNullOrEmpty(csv))
		{
			throw new Exception("GuildRaidTotalRewardData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV(csv, true);
		
		GuildRaidTotalRewardDatas = new List<CGuildRaidTotalRewardData>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			try
			{
				CGuildRaidTotalRewardData data	= new CGuildRaidTotalRewardData();
				
				data.rewardType					= reader.GetDataEnum<CGuildRaidTotalRewardData.GuilRaidTotalRewardType>(nRow, "GuildRaidTotalRewardType");
				data.GuildRaidTotalRankMin		= reader.GetDataInt(nRow, "GuildRaidTotalRankMin");
				data.GuildRaidTotalRankMax		= reader.GetDataInt(nRow, "GuildRaidTotalRankMax");
				data.GuildRaidTotalPercentMin	= reader.GetDataInt(nRow, "GuildRaidTotalPercentMin");
				data.GuildRaidTotalPercentMax	= reader.GetDataInt(nRow, "GuildRaidTotalPercentMax");

				data.reward_0_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_0_Type");
				data.reward_0_value_0		= reader.GetData(nRow, "Reward_0_Value_0");
				data.reward_0_value_1		= reader.GetData(nRow, "Reward_0_Value_1");
				data.reward_0_value_2		= reader.GetData(nRow, "Reward_0_Value_2");
				
				data.reward_1_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_1_Type");
				data.reward_1_value_0		= reader.GetData(nRow, "Reward_1_Value_0");
				data.reward_1_value_1		= reader.GetData(nRow, "Reward_1_Value_1");
				data.reward_1_value_2		= reader.GetData(nRow, "Reward_1_Value_2");
				
				data.reward_2_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_2_Type");
				data.reward_2_value_0		= reader.GetData(nRow, "Reward_2_Value_0");
				data.reward_2_value_1		= reader.GetData(nRow, "Reward_2_Value_1");
				data.reward_2_value_2		= reader.GetData(nRow, "Reward_2_Value_2");
				
				data.reward_3_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_3_Type");
				data.reward_3_value_0		= reader.GetData(nRow, "Reward_3_Value_0");
				data.reward_3_value_1		= reader.GetData(nRow, "Reward_3_Value_1");
				data.reward_3_value_2		= reader.GetData(nRow, "Reward_3_Value_2");
				
				data.reward_4_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_4_Type");
				data.reward_4_value_0		= reader.GetData(nRow, "Reward_4_Value_0");
				data.reward_4_value_1		= reader.GetData(nRow, "Reward_4_Value_1");
				data.reward_4_value_2		= reader.GetData(nRow, "Reward_4_Value_2");

				// As in the contribution rank loader, duplicates are judged by List.Contains and
				// so by the row type's equality.
				if( GuildRaidTotalRewardDatas.Contains( data ) == false )
				{
					GuildRaidTotalRewardDatas.Add(data);
				}
				else
				{
					Debug.Log("[Initialize_GuildRaidTotalRewardTable] Duplicate key (Initialize_GuildRaidTotalRewardTable GuildRaidTotalRankMin:" + data.GuildRaidTotalRankMin.ToString() + ")" );
					continue;
				}
			}
			catch(FormatException ex)
			{
				Debug.LogError(ex.ToString());
			}
		}
	}
	#endregion

	#region GuildRaidTotalRewardGroupData
	/// <summary>
	/// 길드 레이드 누적 보상 랜덤 그룹 테이블 Initialize
	/// </summary>
	public void Initialize_GuildRaidTotalRewardGroupDatas()
	{
		// LoadTable supplies the reader. There is no try/catch in this loop, so a row that fails
		// to parse stops the load.
		CSVReader reader = LoadTable("GuildRaidTotalRewardGroupData");
		
		// Rows sharing an id form one random group, in file order.
		guildRaidTotalRewardGroupDatas = new Dictionary<int, List<CGuildRaidTotalRewardGroupData>>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			CGuildRaidTotalRewardGroupData data	= new CGuildRaidTotalRewardGroupData();
			
			data.id				= reader.GetDataInt(nRow, "id");
			data.RewardType01	= reader.GetDataEnum<REWARD_TYPE>(nRow, "RewardType01");
			data.RewardType02	= reader.GetData(nRow, "RewardType02");
			data.RewardType03	= reader.GetData(nRow, "RewardType03");
			data.RewardMinValue	= reader.GetDataInt(nRow, "RewardMinValue");
			data.RewardMaxValue	= reader.GetDataInt(nRow, "RewardMaxValue");
			data.PerValue		= reader.GetDataInt(nRow, "PerValue");
			
			// The first row with a given id creates its list; later rows with that id are appended
			// to it.
			if( guildRaidTotalRewardGroupDatas.ContainsKey(data.id) == false )
			{
				guildRaidTotalRewardGroupDatas.Add(data.id, new List<CGuildRaidTotalRewardGroupData>());
			}
			
			guildRaidTotalRewardGroupDatas[data.id].Add(data);
		}
	}

	/// <summary>
	/// Returns the stored list itself, so changes made through the result alter the table. An
	/// unknown id gets a new empty list, not null.
	/// </summary>
	public List<CGuildRaidTotalRewardGroupData> GetGuildRaidTotalRewardGroupData(int id)
	{
		if( guildRaidTotalRewardGroupDatas.ContainsKey(id) )
		{
			return guildRaidTotalRewardGroupDatas[id];
		}
		
		return new List<CGuildRaidTotalRewardGroupData>();
	}

	/// <summary>
	/// EASY reads the EASY rows; every harder difficulty reads the HARD rows. Null when none.
	/// </summary>
	public CGuildRaidTotalRewardData[] GetGuildRaidTotalRewardDatas(DUNGEON_DIFFICULTY difficulty)
	{
		CGuildRaidTotalRewardData.GuilRaidTotalRewardType rewardType = (difficulty == DUNGEON_DIFFICULTY.EASY)
			? CGuildRaidTotalRewardData.GuilRaidTotalRewardType.EASY
			: CGuildRaidTotalRewardData.GuilRaidTotalRewardType.HARD;
		
		// Where keeps load order, so the rows come back in the same order as in the CSV.
		CGuildRaidTotalRewardData[] datas = GuildRaidTotalRewardDatas.Where(data => data.rewardType == rewardType).ToArray();
		if( datas.Length == 0 )
		{
			return null;
		}
		
		return datas;
	}
	#endregion

	#region GuildWarReward
	/// <summary>
	/// 길드전 보상 테이블 Initialize
	/// </summary>
	public void Initialize_GuildWarRewardTable()
	{
		// Rebuilds GuildWarRewardDatas from GuildWarRewardData. Each row has a type, rank and
		// percent ranges, and three reward slots.
		CSVReader reader = LoadTable("GuildWarRewardData");
		
		GuildWarRewardDatas = new List<CGuildWarReward>(reader.ROWS);
		
		for(int nRow = 0; nRow < reader.ROWS; nRow++)
		{
			CGuildWarReward data		= new CGuildWarReward();
			
			data.rewardType				= reader.GetDataEnum<CGuildWarReward.GuildWarRewardType>(nRow, "GuildWarRewardType");
			data.GuildWarRankMin		= reader.GetDataInt(nRow, "GuildWarRankMin");
			data.GuildWarRankMax		= reader.GetDataInt(nRow, "GuildWarRankMax");
			data.GuildWarPercentMin		= reader.GetDataInt(nRow, "GuildWarPercentMin");
			data.GuildWarPercentMax		= reader.GetDataInt(nRow, "GuildWarPercentMax");

			data.reward_0_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_0_Type");
			data.reward_0_value_0		= reader.GetData(nRow, "Reward_0_Value_0");
			data.reward_0_value_1		= reader.GetData(nRow, "Reward_0_Value_1");
			
			data.reward_1_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_1_Type");
			data.reward_1_value_0		= reader.GetData(nRow, "Reward_1_Value_0");
			data.reward_1_value_1		= reader.GetData(nRow, "Reward_1_Value_1");
			
			data.reward_2_type			= reader.GetDataEnum<REWARD_TYPE>(nRow, "Reward_2_Type");
			data.reward_2_value_0		= reader.GetData(nRow, "Reward_2_Value_0");
			data.reward_2_value_1		= reader.GetData(nRow, "Reward_2_Value_1");
			
			// Every row is appended with no duplicate check and no per-row error handling, so a
			// parse failure stops the load at that row.
			GuildWarRewardDatas.Add(data);
		}
	}

	/// <summary>
	/// Unlike GetGuildRaidTotalRewardDatas, this returns an empty array, not null, when no row has
	/// the requested type.
	/// </summary>
	public CGuildWarReward[] GetGuildWarRewards(CGuildWarReward.GuildWarRewardType type)
	{
		return GuildWarRewardDatas.Where(data => data.rewardType == type).ToArray();
	}
	#endregion
}
