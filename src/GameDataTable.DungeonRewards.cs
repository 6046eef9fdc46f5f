/*
 * Loads two CSV tables from asset bundles into dictionaries: drop groups, where one id maps to
 * every row sharing it, and stage records keyed by world, act, stage and difficulty. The lookups
 * here only read these dictionaries, so Initialize_WorldDropDatas and
 * Initialize_WorldDungeonInfoTable must run before them. BuildDropData joins the two tables. It
 * walks a range of stages, follows each stage's drop ids into the drop groups, and reduces those
 * rows to distinct item-set, hero and rune kinds. GetRewardIconPath and GetRewardAmount turn a
 * reward type plus two string values into a sprite path or a count, reaching other tables through
 * Instance().
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;
using HUDSystem;


public partial class GameDataTable : MonoBehaviour
{
	//기본 정보 테이블
	
	//월드 드랍 데이터 테이블
	protected Dictionary<int, List<CWorldDropData>> worldDropDatas;
	
	//스테이지 보상 테이블
	protected Dictionary<WorldDungeonKey, WorldDungeonRewardData> worldDungeonInfo;
	
	/// <summary>
	/// Fills worldDropDatas from the worlddropdata CSV. Unlike the stage table loader, it throws
	/// when the data is missing or empty. Nothing here catches exceptions, so a row that fails to
	/// parse stops the load and leaves the already-assigned dictionary partly filled.
	/// </summary>
	protected void Initialize_WorldDropDatas()
	{
		System.GC.Collect();
		
		Debug.LogWarning("[Initialize_WorldDropDatas] Load csv file");
		
		string csvResource = AssetBundleManager.Instance().LoadGameData("worlddropdata");
		
		if (null == csvResource || string.IsNullOrEmpty(csvResource))
		{
			throw new Exception("worlddropdata.csv is null");
		}
		
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csvResource, true);
		
		// The row count is an upper bound on the number of distinct ids, since rows with the same
		// id share one entry.
		worldDropDatas = new Dictionary<int, List<CWorldDropData>>(reader.ROWS);
		
		for (int i = 0; i < reader.ROWS; ++i)
		{
			CWorldDropData data = new CWorldDropData();
			
			data.id = reader.GetDataInt(i, "id");
			data.RewardType01 = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(i, "RewardType01");
			// RewardType02 and RewardType03 stay raw strings. BuildDropData parses them with
			// int.Parse only for the reward types that read them, so non-numeric text fails later,
			// and only for rows whose RewardType01 uses that column.
			data.RewardType02 = reader[i, "RewardType02"];
			data.RewardType03 = reader[i, "RewardType03"];
			data.RewardMinValue = reader.GetDataInt(i, "RewardMinValue");
			data.RewardMaxValue = reader.GetDataInt(i, "RewardMaxValue");
			data.PerValue = reader.GetDataInt(i, "PerValue");
			
			List<CWorldDropData> stageDropData = null;
			
			// Rows with the same id are grouped in file order. For example, rows (id 7, GOLD), (id
			// 3, ITEM), (id 7, HERO) give 7 → [GOLD row, HERO row] and 3 → [ITEM row].
			if (worldDropDatas.ContainsKey(data.id))
			{
				stageDropData = worldDropDatas[data.id];
			}
			else
			{
				// The capacity of 10 only presizes the list; a group can hold any number of rows.
				stageDropData = new List<CWorldDropData>(10);
				
				worldDropDatas.Add(data.id, stageDropData);
			}
			
			// The list is already stored in the dictionary, so adding to it updates the table in
			// place.
			stageDropData.Add(data);
		}
	}

	/// <summary>
	/// Returns the stored list itself, so a caller that modifies it changes the table. An unknown
	/// id throws instead of returning an empty list, which means any nonzero drop id missing from
	/// the table aborts BuildDropData.
	/// </summary>
	public List<CWorldDropData> GetDropList(int id)
	{
		if (worldDropDatas.ContainsKey(id))
		{
			return worldDropDatas[id];
		}
		
		throw new Exception("[GetDropList]Not foun id = " + id);
	}
	/// <summary>
	/// Collects the distinct rewards for stages 1 through GetStageCount of one world, act and
	/// difficulty. Each output list holds each entry once, in the order it was first seen across
	/// stages and drop rows.
	/// </summary>
	public CWorldDropInfo BuildDropData(WORLD_TYPE world_type, int act,DUNGEON_DIFFICULTY difficulty)
	{
		List<WorldDungeonRewardData> reward_list = new List<WorldDungeonRewardData>();
		
		// A count of 0 or less skips the loop, and the result then has three empty lists.
		int max_stage_num = GetStageCount(world_type, act, difficulty);
		
		for (int i = 1; i <= max_stage_num; ++i)
		{
			// Stage numbers are 1-based here. A stage missing from the table yields the freshly
			// constructed record from GetStageRewardInfo rather than an exception.
			WorldDungeonRewardData new_stage_reward = GetStageRewardInfo(world_type, act, i, difficulty);
			
			reward_list.Add(new_stage_reward);
		}
		
		List<CSDataLibrary.ITEM_SET> drop_item_list = new List<CSDataLibrary.ITEM_SET>();
		List<CSDataLibrary.CHeroData> drop_hero_list = new List<CSDataLibrary.CHeroData>();
		List<CSDataLibrary.RUNE_TYPE> drop_rune_list = new List<CSDataLibrary.RUNE_TYPE>();
		
		foreach (WorldDungeonRewardData stage_reward in reward_list)
		{
			// The five drop columns are flattened so each is handled the same way. For example,
			// drop_item01 = 12 with the other four at 0 reads only group 12.
			int[] reward_dropList = {
				stage_reward.drop_item01,
				stage_reward.drop_item02,
				stage_reward.drop_item03,
				stage_reward.drop_item04,
				stage_reward.drop_item05,
			};
			
			foreach (int reward_id in reward_dropList)
			{
				// 0 marks an empty slot and is skipped. Any other id must exist in worldDropDatas,
				// or GetDropList throws.
				if (reward_id == 0)
					continue;
				
				List<CWorldDropData> dropList = GetDropList(reward_id);
				
				foreach (CWorldDropData drop_item in dropList)
				{
					// Only ITEM, HERO and RUNE rows contribute; the switch has no case for other
					// reward types, so those rows add nothing.
					switch (drop_item.RewardType01)
					{
					case CSDataLibrary.REWARD_TYPE.ITEM:
						{
							// For ITEM rows, the third column is the id passed to GetItemPerData,
							// and non-numeric text throws FormatException. Each positive per-stat
							// value adds its ITEM_SET once. For example, ATKPerValue 30 with
							// HPPerValue 0 adds SetATK but not SetHP.
							int reward03 = int.Parse(drop_item.RewardType03);
							CItemPerData itemData = GetItemPerData(reward03);//ITEM_SET전용
							
							if (itemData.ATKPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetATK))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetATK);
							}
							if (itemData.HPPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetHP))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetHP);
							}
							if (itemData.DEFPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetDEF))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetDEF);
							}
							if (itemData.CriRatePerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetCriRate))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetCriRate);
							}
							if (itemData.CriDmgPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetCriDmg))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetCriDmg);
							}
							if (itemData.RecoveryPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetRecovery))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetRecovery);
							}
							if (itemData.IgnoreDefPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetIgnoreDef))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetIgnoreDef);
							}
							if (itemData.STUNPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetSTUN))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetSTUN);
							}
							if (itemData.PropertyPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetProperty))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetProperty);
							}
							if (itemData.PropertyPerValue > 0 && !drop_item_list.Contains(CSDataLibrary.ITEM_SET.SetAtkSpeed))
							{
								drop_item_list.Add(CSDataLibrary.ITEM_SET.SetAtkSpeed);
							}
						}
						break;
					case CSDataLibrary.REWARD_TYPE.HERO:
						{
							// For HERO rows, the second column is the hero id. A null result is
							// skipped, and Contains keeps each hero once as judged by the type's
							// equality.
							int reward02 = int.Parse(drop_item.RewardType02);
							CSDataLibrary.CHeroData heroInfo = GetHeroInfo(reward02);
							
							if (heroInfo != null && !drop_hero_list.Contains(heroInfo))
							{
								drop_hero_list.Add(heroInfo);
							}
						}
						break;
					case CSDataLibrary.REWARD_TYPE.RUNE:
						{
								
							// RUNE rows read the third column the same way ITEM rows do, as the id
							// for GetRunePerData. Each of the eleven rune kinds with a positive
							// value is added once.
							int reward03 = int.Parse(drop_item.RewardType03);
							CRunePerData per = GetRunePerData(reward03);
							
							
							if (per.Rune1PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune1))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune1);
							}
							if (per.Rune2PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune2))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune2);
							}
							if (per.Rune3PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune3))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune3);
							}
							if (per.Rune4PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune4))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune4);
							}
							if (per.Rune5PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune5))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune5);
							}
							if (per.Rune6PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune6))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune6);
							}
							if (per.Rune7PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune7))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune7);
							}
							if (per.Rune8PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune8))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune8);
							}
							if (per.Rune9PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune9))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune9);
							}
							if (per.Rune10PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune10))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune10);
							}
							if (per.Rune11PerValue > 0 && !drop_rune_list.Contains(CSDataLibrary.RUNE_TYPE.Rune11))
							{
								drop_rune_list.Add(CSDataLibrary.RUNE_TYPE.Rune11);
							}
						}
						break;
					}
				}
			}
		}
		
		// The three lists are handed to the result as they are, without copying.
		CWorldDropInfo droplist = new CWorldDropInfo()
		{
			item_setList = drop_item_list,
			hero_List = drop_hero_list,
			rune_typeList = drop_rune_list,
		};
		
		return droplist;
	}
	//world_dungeon_proto.csv -> 스테이지 정보 
	public void Initialize_WorldDungeonInfoTable()
	{
		// Fills worldDungeonInfo from the world_dungeon_proto CSV. Unlike the drop loader, missing
		// or empty data returns silently and leaves worldDungeonInfo unchanged. Per row, only
		// FormatException is caught; it drops that row and the load continues. Any other exception
		// ends the load.
		System.GC.Collect();
		
		Debug.LogWarning("[Initialize_WorldDungeonInfoTable] Load csv file");
		
		string csvResource = AssetBundleManager.Instance().LoadGameData("world_dungeon_proto");
		
		if (null == csvResource || string.IsNullOrEmpty(csvResource))
		{
			return;
		}
		
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csvResource, true);
		
		// Assigns a new dictionary, so calling this again reloads from scratch instead of merging
		// with earlier rows.
		worldDungeonInfo = new Dictionary<WorldDungeonKey, WorldDungeonRewardData>(reader.ROWS);
		
		for (int i = 0; i < reader.ROWS; ++i)
		{
			try
			{
				WorldDungeonRewardData data;
				data = new WorldDungeonRewardData();
				
				data.id = reader.GetDataInt(i, "id");
				data.world = reader.GetDataEnum<WORLD_TYPE>(i, "world_type");
				data.act = reader.GetDataInt(i, "act");
				data.stage = reader.GetDataInt(i, "stage");
				
				// ADVENT rows with an id of 200000 or above are skipped before the remaining
				// columns are read, so they are never stored.
				if (data.world == WORLD_TYPE.ADVENT && data.id >= 200000)
					continue;
				
				data.difficulty = reader.GetDataEnum<DUNGEON_DIFFICULTY>(i, "difficulty");
				data.cost = reader.GetDataInt(i, "cost");
				data.slots = reader.GetDataInt(i, "slots");
				data.exp = reader.GetDataInt(i, "exp");
				data.gold = reader.GetDataInt(i, "gold");
				data.drop_item01 = reader.GetDataInt(i, "drop_item01");
				data.drop_item02 = reader.GetDataInt(i, "drop_item02");
				data.drop_item03 = reader.GetDataInt(i, "drop_item03");
				data.drop_item04 = reader.GetDataInt(i, "drop_item04");
				data.drop_item05 = reader.GetDataInt(i, "drop_item05");
				data.next_stage_id_1 = reader.GetData(i, "next_stage_id_1");
				data.next_stage_id_2 = reader.GetData(i, "next_stage_id_2");
				data.openflag_stage_desc = reader.GetData(i, "openflag_stage_desc");
				
				data.open_date_str = reader.GetData(i, "open_date");
				data.close_date_str = reader.GetData(i, "close_date");
				data.open_time01_str = reader.GetData(i, "open_time01");
				data.open_time02_str = reader.GetData(i, "open_time02");
				data.open_time03_str = reader.GetData(i, "open_time03");
				data.open_time04_str = reader.GetData(i, "open_time04");
				data.open_time05_str = reader.GetData(i, "open_time05");
				data.open_min = reader.GetDataInt(i, "open_min");
				data.open_day = new List<int>();
				
				// open_day is a slash-separated list of integers; for example, "1/3/5" gives [1,
				// 3, 5]. A non-integer part throws FormatException, which drops the whole row
				// through the catch below. An empty cell gives all seven values, 0 through 6.
				string read_open_day = reader.GetData(i, "open_day");
				if (!string.IsNullOrEmpty(read_open_day))
				{
					string[] arrayValue = read_open_day.Split('/');
					for (int j = 0; j < arrayValue.Length; j++)
					{
						data.open_day.Add(int.Parse(arrayValue[j]));
					}
				}
				else
				{
					data.open_day.Add(0);
					data.open_day.Add(1);
					data.open_day.Add(2);
					data.open_day.Add(3);
					data.open_day.Add(4);
					data.open_day.Add(5);
					data.open_day.Add(6);
				}
				
				data.retake = reader.GetDataInt(i, "retake");
				data.limited_userlevel = reader.GetDataInt(i, "limited_userlevel");
				data.winPoint = reader.GetDataInt(i, "winpoint");
				data.losePoint= reader.GetDataInt(i, "losepoint");
				data.open_week = reader.GetDataInt(i, "open_week");
				// Add throws ArgumentException when a row's (world, act, stage, difficulty) key
				// equals one already stored. The catch does not handle it, so the load stops and
				// later rows are missing.
				worldDungeonInfo.Add(new WorldDungeonKey(data.world, data.act, data.stage, data.difficulty), data);
			}
			catch (FormatException ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	/// <summary>
	/// BattleMap에서 사용~/NGUIController
	/// </summary>
	public WorldDungeonRewardData GetStageRewardInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		// Defence-deck worlds never consult the table. They get a synthetic record for act 1,
		// stage 1, EASY, with cost 0 and five slots, whatever act, stage and difficulty were
		// passed.
		WorldDungeonKey key = new WorldDungeonKey(world, act, stage, difficulty);
		WorldDungeonRewardData ret;
		ret = new WorldDungeonRewardData();

		if (world == WORLD_TYPE.ARENA_DEFENCE_DECK)
		{
			ret.world = WORLD_TYPE.ARENA_DEFENCE_DECK;
			ret.act = 1;
			ret.stage = 1;
			ret.difficulty = DUNGEON_DIFFICULTY.EASY;
			ret.cost = 0;
			ret.slots = 5;

			return ret;
		}

		if (world == WORLD_TYPE.GUILDARENA_DEFENCE_DECK)
		{
			ret.world = WORLD_TYPE.GUILDARENA_DEFENCE_DECK;
			ret.act = 1;
			ret.stage = 1;
			ret.difficulty = DUNGEON_DIFFICULTY.EASY;
			ret.cost = 0;
			ret.slots = 5;

			return ret;
		}

		// Reached only for other worlds. A stored record is returned itself when the key exists;
		// otherwise the caller gets this fresh record, with act 0.
		ret.act = 0;

		if (worldDungeonInfo.ContainsKey(key))
		{
			ret = worldDungeonInfo[key];
		}

		return ret;
	}
	
	//해당 스테이지의 오픈플래그 값을 반환
	public int GetStageOpendKey(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		// Returns the stage's openflag_stage_desc as an int. It is 0 when the stage is absent or
		// the cell is empty. Otherwise it is int.Parse of the text, which throws FormatException
		// on non-numeric text such as "a1".
		WorldDungeonKey key = new WorldDungeonKey(world, act, stage, difficulty);

		int stageKey = 0;
		if (worldDungeonInfo.ContainsKey(key))
		{
			string keyStr = worldDungeonInfo[key].openflag_stage_desc;
			if (string.IsNullOrEmpty(keyStr))
			{
				stageKey = 0;
			}
			else
			{
				stageKey = int.Parse(keyStr);
			}
		}
		return stageKey;
	}
	// 전체 던젼 정보 
	public WorldDungeonRewardData[] GetAllDungeonInfo()
	{
		// Copies every stored record and sorts ascending by world, then difficulty, then act, then
		// stage, comparing enums by their underlying values. Difficulty outranks act, so within
		// one world every act of a lower difficulty comes before any act of a higher one. For
		// example, (act 3, EASY) sorts before (act 1, HARD) when EASY's value is lower.
		List<WorldDungeonRewardData> rewardList = new List<WorldDungeonRewardData>();
		foreach (KeyValuePair<WorldDungeonKey, WorldDungeonRewardData> pair in worldDungeonInfo)
		{
			rewardList.Add(pair.Value);
		}
		rewardList.Sort(delegate(WorldDungeonRewardData x, WorldDungeonRewardData y)
		{
			if(x.world > y.world)
			{
				return 1;
			}
			else if(x.world < y.world)
			{
				return -1;
			}
			else if(x.difficulty > y.difficulty)
			{
				return 1;
			}
			else if (x.difficulty < y.difficulty)
			{
				return -1;
			}
			else if (x.act > y.act)
			{
				return 1;
			}
			else if (x.act < y.act)
			{
				return -1;
			}
			else if (x.stage > y.stage)
			{
				return 1;
			}
			else if (x.stage < y.stage)
			{
				return -1;
			}
			
			return 0;
		});
		
		return rewardList.ToArray();
	}
	
	/// <summary>
	/// Uses the same ordering as GetAllDungeonInfo but keeps only records of the given world, so
	/// the result is ordered by difficulty, act and stage. Returns an empty array when nothing
	/// matches.
	/// </summary>
	public WorldDungeonRewardData[] GetDungeonInfos(WORLD_TYPE world)
	{
		List<WorldDungeonRewardData> rewardList = new List<WorldDungeonRewardData>();
		foreach (KeyValuePair<WorldDungeonKey, WorldDungeonRewardData> pair in worldDungeonInfo)
		{
			if (pair.Value.world != world)
				continue;
			
			rewardList.Add(pair.Value);
		}
		rewardList.Sort(delegate(WorldDungeonRewardData x, WorldDungeonRewardData y)
		{
			if(x.world > y.world)
			{
				return 1;
			}
			else if(x.world < y.world)
			{
				return -1;
			}
			else if(x.difficulty > y.difficulty)
			{
				return 1;
			}
			else if (x.difficulty < y.difficulty)
			{
				return -1;
			}
			else if (x.act > y.act)
			{
				return 1;
			}
			else if (x.act < y.act)
			{
				return -1;
			}
			else if (x.stage > y.stage)
			{
				return 1;
			}
			else if (x.stage < y.stage)
			{
				return -1;
			}
			
			return 0;
		});
		
		return rewardList.ToArray();
	}
	
	/// <summary>
	/// A plain lookup without the defence-deck cases of GetStageRewardInfo. A missing key yields a
	/// freshly constructed record instead of an exception.
	/// </summary>
	public WorldDungeonRewardData GetWorldDungeonInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		WorldDungeonKey key = new WorldDungeonKey(world, act, stage, difficulty);
		
		if (worldDungeonInfo.ContainsKey(key))
		{
			return worldDungeonInfo[key];
		}
		
		return new WorldDungeonRewardData();
	}
	
	/// <summary>
	/// A linear scan over every record comparing id. If several records share an id, the one
	/// returned depends on dictionary enumeration order. With no match, the fresh record above is
	/// returned.
	/// </summary>
	public WorldDungeonRewardData GetWorldDungeonInfo(int id)
	{
		WorldDungeonRewardData ret;
		ret = new WorldDungeonRewardData();
		
		foreach (KeyValuePair<WorldDungeonKey, WorldDungeonRewardData> pair in worldDungeonInfo)
		{
			if (pair.Value.id != id)
				continue;
			
			ret = pair.Value;
			break;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Show Reward Icon Path(등록된 이미지들을 호출)
	/// </summary>
	public string GetRewardIconPath(CSDataLibrary.REWARD_TYPE reward_type, string reward_value_0, string reward_value_1, bool bMail = false)
	{
		// The TryParse results are 0 when the text is not an integer, while several branches below
		// call int.Parse on the same strings and throw instead. Reward types without a case return
		// string.Empty.
		string ret = string.Empty;
		
		int nVal0 = 0, nVal1 = 0;
		int.TryParse(reward_value_0, out nVal0);
		int.TryParse(reward_value_1, out nVal1);
		switch (reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.EXP:
			{
				ret = "etc/"+ "exp_icon";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.USER_EXP:
			{
				ret = "etc/" + "exp02_icon";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			ret = "etc/gold_icon";
			break;
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
			{
				ret = "etc/" + "soul_coin";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GUILD_POINT:
			{
				ret = "etc/guild_coin";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_00:
			{
				ret = "etc/event_item_00";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_01:
			{
				ret = "etc/event_item_01";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_02:
			{
				ret = "etc/event_item_02";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_03:
			{
				ret = "etc/event_item_03";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_04:
			{
				ret = "etc/event_item_04";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_05:
			{
				ret = "etc/event_item_05";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.HERO:
			// For HERO, reward_value_0 is parsed as the character id, and the path is that
			// character's face_path. Non-numeric text throws.
			CharacterStatInfo charInfo = Instance().GetCharacterInfo(0, int.Parse(reward_value_0), 1, false);
			ret = charInfo.face_path;
			break;
		case CSDataLibrary.REWARD_TYPE.ITEM:
			// reward_value_0 is the item kind and reward_value_1 the id for GetItemPerData. bMail
			// picks the maximum star and grade outside mail and the minimum ones in mail. For
			// example, kind "Earring" in any case becomes "Orb", giving "ItemNew/Orb" + star + "_"
			// + grade. The "NONE" test is case-sensitive, so "none" does not match.
			if (!bMail)
			{
				if (reward_value_0.ToLower() == "earring")
				{
					reward_value_0 = "Orb";
				}
				CItemPerData itemData = Instance().GetItemPerData(int.Parse(reward_value_1));
				string sMaxStar = itemData.GetItemMaxStar();
				string sMaxGrade = itemData.GetItemMaxGrade();
				ret = "ItemNew/" + reward_value_0 + sMaxStar + "_" + sMaxGrade;
				if (reward_value_0 == "NONE")
					ret = "ItemNew/None";
			}
			else
			{
				if (reward_value_0.ToLower() == "earring")
				{
					reward_value_0 = "Orb";
				}
				CItemPerData itemData = Instance().GetItemPerData(int.Parse(reward_value_1));
				string sMinStar = itemData.GetItemMinStar();
				string sMinGrade = itemData.GetItemMinGrade();
				ret = "ItemNew/" + reward_value_0 + sMinStar + "_" + sMinGrade;
				if (reward_value_0 == "NONE")
					ret = "ItemNew/None";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
			ret = "etc/normal_scroll";
			break;
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
			ret = "etc/rare_scroll_op";
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
			// 5 and 4 get their own icons. Any other value, including text that did not parse and
			// so left nVal0 at 0, falls back to the job scroll icon.
			if( nVal0 == 5 ) // UNIQUE
			{
				ret = "etc/unique_scroll_op";
			}
			else if( nVal0 == 4 ) // EVENT
			{
				ret = "etc/event_scroll_op";
			}
			else
			{
				ret = "etc/job_scroll";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:
			ret = "etc/job_scroll";
			break;
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:
			// Only 5 selects the unique variant; every other value, including unparsable text,
			// gets the plain select scroll icon.
			if( nVal0 == 5 ) // UNIQUE
			{
				ret = "etc/select_unique_scroll";
			}
			else
			{
				ret = "etc/select_scroll";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_RED:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_BLUE:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GREEN:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_YELLOW:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GRAY:
			string[] arrSoulStoneImage = new string[] { "etc/soulstone_red", "etc/soulstone_blue", "etc/soulstone_green", "etc/soulstone_light", "etc/soulstone_dark" };
			// Subtracting SOULSTONE_RED maps the five soulstone values onto this array's five paths, so it
			// relies on SOULSTONE_RED..SOULSTONE_GRAY being 21..25 in this order; reordering or
			// renumbering the enum shifts icons or throws IndexOutOfRangeException.
			ret = arrSoulStoneImage[((int)reward_type - (int)CSDataLibrary.REWARD_TYPE.SOULSTONE_RED)];
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
			{
					string[] arrGemImage = new string[] { "etc/Gem_R0" + nVal0, "etc/Gem_B0" + nVal0, "etc/Gem_G0" + nVal0, "etc/Gem_Y0" + nVal0, "etc/Gem_D0" + nVal0, "etc/stone_rainbow" };
					// Subtracting GEM_RED maps the six gem values onto this array, so it relies on
					// GEM_RED..GEM_RAINBOW being 15..20 in this order. nVal0 is appended after
					// "0", e.g. nVal0 = 3 on GEM_BLUE gives "etc/Gem_B03"; it is 0 when
					// reward_value_0 does not parse.
					ret = arrGemImage[((int)reward_type - (int)CSDataLibrary.REWARD_TYPE.GEM_RED)];
			}
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			ret = "etc/crystal";
			break;
		
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
			ret = "etc/friendship_icon";
			break;
		case CSDataLibrary.REWARD_TYPE.HONOR:
			ret = "etc/honor_icon";
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			ret = "etc/key_icon";
			break;
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
			ret = "etc/arena_key";
			break;
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
			ret = "etc/golden_ticket";
			break;
		case CSDataLibrary.REWARD_TYPE.ADVENT_KEY:
			ret = "etc/advent_key";
			break;
		case CSDataLibrary.REWARD_TYPE.EXP2X:
			ret = "etc/exp2x";
			break;
		case CSDataLibrary.REWARD_TYPE.SELECT_GRINDER:
			ret = "etc/GRINDER_PACKAGE";
			break;
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD:
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE:
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE:
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING:
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE:
		case CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING:
			{
				// The item kind is the enum name after its last underscore; for example,
				// SELECT_ITEM_NECKLACE gives "NECKLACE". reward_value_0 is a number and
				// reward_value_1 an ITEM_GRADE name or numeric string; the grade's numeric value
				// is used. Both are zero-padded to two digits, so SELECT_ITEM_EARRING with "5" and
				// a grade worth 2 gives "ItemNew/Orb05_02". Non-numeric text or an unknown grade
				// name throws.
				string ItemType = reward_type.ToString();
				ItemType = ItemType.Substring(ItemType.LastIndexOf("_") + 1);
				int Level = int.Parse(reward_value_0);
				int Grade = (int)System.Enum.Parse(typeof(CSDataLibrary.ITEM_GRADE), reward_value_1);
				if (!bMail)
				{
					if (ItemType.ToLower() == "earring")
					{
						ItemType = "Orb";
					}
					ret = "ItemNew/" + ItemType + Level.ToString("D2") + "_" + Grade.ToString("D2") ;
					if (ItemType == "NONE")
						ret = "ItemNew/None";
				}
				else
				{
					if (ItemType.ToLower() == "earring")
					{
						ItemType = "Orb";
					}
					ret = "ItemNew/" + ItemType + Level.ToString("D2") + "_" + Grade.ToString("D2");
					if (ItemType == "NONE")
						ret = "ItemNew/None";
				}
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GRINDER:
			{
				// Passes nVal0, so unparsable text becomes 0 here rather than throwing.
				ret = Instance().GetGrinderIconPath(nVal0);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.RUNE:
			{
				// For RUNE, reward_value_1 is the id for GetRunePerData and must be numeric, or
				// int.Parse throws. reward_value_0 names the rune kind.
				CRunePerData per = Instance().GetRunePerData(int.Parse(reward_value_1));
				CSDataLibrary.RUNE_TYPE pType = CSDataLibrary.RUNE_TYPE.NONE;
				try
				{
					// The empty catch keeps an unknown kind name from failing the lookup; pType
					// then stays NONE.
					pType = (CSDataLibrary.RUNE_TYPE)(int)Enum.Parse(typeof(CSDataLibrary.RUNE_TYPE), reward_value_0);
				}
				catch
				{
				}
			
				CSDataLibrary.RUNE_GRADE grade = CSDataLibrary.RUNE_GRADE.NONE;
				// As with ITEM, the maximum grade is shown outside mail and the minimum grade in
				// mail.
				if (!bMail)
				{
					grade = per.GetMaxGrade();
				}
				else
				{
					grade = per.GetMinGrade();
				}

				RuneInformation rune = new RuneInformation()
				{
					grade = grade,
					itemType = pType,
				};

				// When IsOnlySpecialRune is true, the shared special icon is used and the kind and
				// grade set above are ignored.
				if (per.IsOnlySpecialRune())
				{
					ret = RuneInformation.SPECIAL_ICON_PATH;
				}
				else
				{
					ret = rune.ICON_PATH;						
				}
			}
			break;
		case CSDataLibrary.REWARD_TYPE.RANDOM:
			{
				int nValue = int.Parse(reward_value_1);

				// Only the three listed values of reward_value_1 are told apart. Any other number
				// falls back to the bronze icon, while non-numeric text throws at int.Parse.
				switch(nValue)
				{
					case 1000002:
						ret = "etc/random_silver";
						break;

					case 1000001:
						ret = "etc/random_gold";
						break;

					case 1000003:
						ret = "etc/random_bronze";
						break;

					default:
						ret = "etc/random_bronze";
						break;
				}
			}
			break;

		case CSDataLibrary.REWARD_TYPE.COSTUME:
			// nVal0 is the costume id passed to GetHeroCostumeData, so unparsable text looks up id
			// 0. The path is the costume's FACE.
			CHeroCostumeData costumeData = Instance().GetHeroCostumeData(nVal0);
			ret = costumeData.FACE;
			break;

		}
		
		return ret;
	}
	
	/// <summary>
	/// Get Reward Amount
	/// </summary>
	public int GetRewardAmount(CSDataLibrary.REWARD_TYPE reward_type, string reward_value_0, string reward_value_1)
	{
		// HERO, ITEM, RUNE and COSTUME always count as 1. Gems read reward_value_1, and every
		// other listed type reads reward_value_0. Types without a case, such as JOB_SCROLL,
		// EVENT_SCROLL or GRINDER, return 0. Any branch that parses throws on non-numeric text.
		int ret_amount = 0;
		
		switch (reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
		case CSDataLibrary.REWARD_TYPE.ITEM:
		case CSDataLibrary.REWARD_TYPE.RUNE:
		case CSDataLibrary.REWARD_TYPE.COSTUME:
			ret_amount = 1;
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
			// Gems read the second value because GetRewardIconPath uses reward_value_0 as the
			// number appended to the gem icon path.
			ret_amount = int.Parse(reward_value_1);
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EXP:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.USER_EXP:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.HONOR:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_RED:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_BLUE:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GREEN:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_YELLOW:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GRAY:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.GUILD_POINT:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_00:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.ADVENT_KEY:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_01:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_02:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_03:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_04:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_ITEM_05:
			ret_amount = int.Parse(reward_value_0);
			break;
		case CSDataLibrary.REWARD_TYPE.EXP2X:
			// Integer division truncates: 3600 gives 60, 90 gives 1, and anything below 60 gives
			// 0.
			ret_amount = int.Parse(reward_value_0) / 60;
			break;
		case CSDataLibrary.REWARD_TYPE.RANDOM:
			//지정된 갯수는 없다
			ret_amount = 0;
			break;
		}
		
		return ret_amount;
	}

	/// <summary>
	/// Goes through GetStageRewardInfo, so defence-deck worlds read the synthetic record, and a
	/// missing stage reads the freshly constructed one instead of throwing.
	/// </summary>
	public int GetDungeonRetake(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		return GetStageRewardInfo(world, act, stage, difficulty).retake;
	}

	/// <summary>
	/// Takes the same path as GetDungeonRetake: defence-deck worlds get the synthetic record, and a
	/// missing stage gets the fresh one.
	/// </summary>
	public int GetLimited_UserLevel(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		return GetStageRewardInfo(world, act, stage, difficulty).limited_userlevel;
	}
}
