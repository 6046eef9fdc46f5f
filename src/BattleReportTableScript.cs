/*
 * Collects per-unit battle statistics during a fight and hands them to the report screen. AddData
 * registers units by id in one of two tables: one for friend or scenario units, one for all
 * others. Each Input event credits the receiver and, when its id is non-zero, the source.
 * DataReporting fills the per-second fields from playTime and splits both tables into player and
 * enemy arrays, refreshing stars and levels from user or stage data. ToJson and ToObject save and
 * restore the main table and the play time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BattleReportTableScript : MonoBehaviour 
{
	/// <summary>
	/// The shape serialized with LitJson; only main-table entries are written into reportDataTable.
	/// </summary>
	public class BattleReportsJson
	{
		public double playTime;
		public List<BattleReportScript.BattleInfo> reportDataTable;
	}

	/// <summary>
	/// Keyed by unit id. Friend and scenario units live in the _FS table, so lookups must choose
	/// the table by the same Friend and Scenario flags used at registration.
	/// </summary>
	protected Dictionary<long, BattleReportScript.BattleInfo> ReportDataTable = new Dictionary<long, BattleReportScript.BattleInfo>();
	protected Dictionary<long, BattleReportScript.BattleInfo> ReportDataTable_FS = new Dictionary<long, BattleReportScript.BattleInfo>();
	
	public enum DAMAGETYPE
	{
		DAMAGE,
		HEAL,
		DAMAGE_DOT,
	}
	
	/// <summary>
	/// Battle length in seconds; per-second values use its whole part, and BattleReportScript reads
	/// it on initialize.
	/// </summary>
	public float playTime;
	
	protected EnterBattleInfo _EnterBattleInfoScript;
	/// <summary>
	/// Found by object name on first use and cached; returns null while no such object exists, and
	/// searches again on the next access.
	/// </summary>
	protected EnterBattleInfo EnterBattleInfoScript
	{
		get
		{
			if(_EnterBattleInfoScript == null)
			{
				GameObject GO = GameObject.Find("enterBattleInfo");
				if(GO == null)
					return null;
				_EnterBattleInfoScript = GO.GetComponent<EnterBattleInfo>();
			}
			
			return _EnterBattleInfoScript;
		}
	}
	
	private static BattleReportTableScript instance = null;
	
	/// <summary>
	/// Finds or creates the holder object and component, and marks it to survive scene loads so the
	/// gathered data outlives the scene.
	/// </summary>
	public static BattleReportTableScript Instance()
	{
		if (instance == null)
		{
			GameObject GO = GameObject.Find("BattleReportTableObject");
			
			if(GO == null)
			{
				GO = new GameObject("BattleReportTableObject");
			}
			
			instance = GO.GetComponent<BattleReportTableScript>();
			
			if(instance == null)
			{
				instance = GO.AddComponent<BattleReportTableScript>();
			}
			
			GameObject.DontDestroyOnLoad(GO);
		}

		return instance;
	}
	
	/// <summary>
	/// Drops the cached battle info so the next access searches the scene again.
	/// </summary>
	public void Clear()
	{
		_EnterBattleInfoScript = null;
	}
	
	/// <summary>
	/// Creates a record only the first time an id is seen in its table; repeated calls for that id
	/// keep the first stats and the running totals. Friend and scenario flags are stored only on
	/// _FS records.
	/// </summary>
	public void AddData(ReportIDInfo info, CharacterStatInfo characterInfo, bool bPlayer = false)
	{
		if(info.Friend || info.Scenario)
		{
			if(ReportDataTable_FS.ContainsKey(info.id) == false)
			{
				BattleReportScript.BattleInfo battleInfo = new BattleReportScript.BattleInfo();
				battleInfo.id = info.id;
				battleInfo.Vnum = info.vnum;
				battleInfo.bPlayer = bPlayer;
				battleInfo.bFriend = info.Friend;
				battleInfo.bScenario = info.Scenario;
				battleInfo.Level = characterInfo.LEVEL;
				battleInfo.Star = characterInfo.STAR_RATE;
				battleInfo.Transce = characterInfo.TRANSCE;
				battleInfo.LimitBreak = characterInfo.LIMITBREAK;
				battleInfo.Cnum = characterInfo.Cnum;
				
				ReportDataTable_FS.Add(info.id, battleInfo);
			}
		}
		
		else
		{
			if(ReportDataTable.ContainsKey(info.id) == false)
			{
				BattleReportScript.BattleInfo battleInfo = new BattleReportScript.BattleInfo();
				battleInfo.id = info.id;
				battleInfo.Vnum = info.vnum;
				battleInfo.bPlayer = bPlayer;
				battleInfo.Level = characterInfo.LEVEL;
				battleInfo.Star = characterInfo.STAR_RATE;
				battleInfo.Transce = characterInfo.TRANSCE;
				battleInfo.LimitBreak = characterInfo.LIMITBREAK;
				battleInfo.Cnum = characterInfo.Cnum;
				
				ReportDataTable.Add(info.id, battleInfo);
			}
		}
	}
	
	/// <summary>
	/// Routes one event into two statistics. The hit unit gets the received side (RecDamage, or
	/// RecRecovery for heals). The source gets Damage, Heal or DamageDot only when its id is
	/// non-zero, and heals from a Bleed effect are not credited to it.
	/// </summary>
	public void Input(DAMAGETYPE type, int value, ReportIDInfo HitterInfo, HITReportInfo AttInfo)
	{
		if(type == DAMAGETYPE.DAMAGE)
		{
			InputDataCalc(BattleReportScript.ReportType.RECDAMAGE, value, HitterInfo);
			
			if(AttInfo.AttakerInfo.id != 0)
			{
				InputDataCalc(BattleReportScript.ReportType.DAMAGE, value, AttInfo.AttakerInfo);
			}
		}
		
		else if(type == DAMAGETYPE.HEAL)
		{//회복은 다른 데이터
			InputDataCalc(BattleReportScript.ReportType.RECRECOVERY, value, HitterInfo);
			
			if(AttInfo.AttakerInfo.id != 0 && AttInfo.SkillEffect != Skill.EffectType.Bleed)
			{
				InputDataCalc(BattleReportScript.ReportType.HEAL, value, AttInfo.AttakerInfo);
			}
		}

		else if(type == DAMAGETYPE.DAMAGE_DOT) 
		{
			InputDataCalc(BattleReportScript.ReportType.RECDAMAGE, value, HitterInfo);
			
			if(AttInfo.AttakerInfo.id != 0)
			{
				InputDataCalc(BattleReportScript.ReportType.DAMAGE_DOT, value, AttInfo.AttakerInfo);
			}
		}
		
	}
	
	/// <summary>
	/// Adds value to the matching field of a registered unit; an id missing from the chosen table
	/// is logged and the value is discarded.
	/// </summary>
	protected void InputDataCalc(BattleReportScript.ReportType type, int value, ReportIDInfo info)
	{
		if(info.Friend || info.Scenario)
		{
			if(ReportDataTable_FS.ContainsKey(info.id) == false)
			{
				Debug.LogWarning("ReportDataTable_FS Key Not Find");
				return;
			}
			
			switch(type)
			{
			case BattleReportScript.ReportType.DAMAGE:
				ReportDataTable_FS[info.id].Damage += value;
				break;
				
			case BattleReportScript.ReportType.RECDAMAGE:
				ReportDataTable_FS[info.id].RecDamage += value;
				break;
				
			case BattleReportScript.ReportType.RECRECOVERY:
				ReportDataTable_FS[info.id].RecRecovery += value;
				break;

			case BattleReportScript.ReportType.HEAL:
				ReportDataTable_FS[info.id].Heal += value;
				break;
				
			case BattleReportScript.ReportType.DAMAGE_DOT:
				ReportDataTable_FS[info.id].DamageDot += value;
				break;
			}
		}
		
		else
		{
			if(ReportDataTable.ContainsKey(info.id) == false)
			{
				Debug.LogWarning("ReportDataTable Key Not Find");
				return;
			}
			
			switch(type)
			{
			case BattleReportScript.ReportType.DAMAGE:
				ReportDataTable[info.id].Damage += value;
				break;
				
			case BattleReportScript.ReportType.RECDAMAGE:
				ReportDataTable[info.id].RecDamage += value;
				break;
				
			case BattleReportScript.ReportType.RECRECOVERY:
				ReportDataTable[info.id].RecRecovery += value;
				break;
				
			case BattleReportScript.ReportType.HEAL:
				ReportDataTable[info.id].Heal += value;
				break;
				
			case BattleReportScript.ReportType.DAMAGE_DOT:
				ReportDataTable[info.id].DamageDot += value;
				break;
			}
		}
	}
	
	/// <summary>
	/// Empties both tables but leaves playTime as it is.
	/// </summary>
	public void BattleReportClear()
	{
		ReportDataTable.Clear();
		ReportDataTable_FS.Clear();
	}

	/// <summary>
	/// Computes per-second fields for every record, then returns the records split into teams. The
	/// arrays share record objects with the tables.
	/// </summary>
	public void DataReporting(out BattleReportScript.BattleInfo[] myTeam, out BattleReportScript.BattleInfo[] enemyTeam)
	{
		BattleReportDataDPSCacle((int)playTime);
		
		BattleDataProcess(out myTeam, out enemyTeam);
	}
	
	/// <summary>
	/// Overwrites the stored record's Dps with Damage divided by whole seconds; for example, 1000
	/// over 3.9 seconds gives 333. Without calcDPS, or below one second, Dps becomes 0. The stored
	/// object itself is returned.
	/// </summary>
	public BattleReportScript.BattleInfo GetBattleInfo(long id, bool bFriendOrScenario, bool calcDPS, float playTime)
	{
		BattleReportScript.BattleInfo battleInfo = null;
		
		if(bFriendOrScenario == false)
		{
			if(ReportDataTable.ContainsKey(id))
			{
				battleInfo = ReportDataTable[id];
			}
		}
		else
		{
			if(ReportDataTable_FS.ContainsKey(id))
			{
				battleInfo = ReportDataTable_FS[id];
			}
		}
		
		if(battleInfo == null)
		{
			return null;
		}
		
		if(calcDPS && playTime >= 1)
		{
			battleInfo.Dps = battleInfo.Damage / (int)playTime;
		}
		else
		{
			battleInfo.Dps = 0;
		}
		
		return battleInfo;
	}

	/// <summary>
	/// Same lookup, but writes DpsDot from DamageDot, which BattleReportDataDPSCacle does not
	/// compute.
	/// </summary>
	public BattleReportScript.BattleInfo GetBattleInfo_DOT(long id, bool bFriendOrScenario, bool calcDPS, float playTime)
	{
		BattleReportScript.BattleInfo battleInfo = null;
		
		if(bFriendOrScenario == false)
		{
			if(ReportDataTable.ContainsKey(id))
			{
				battleInfo = ReportDataTable[id];
			}
		}
		else
		{
			if(ReportDataTable_FS.ContainsKey(id))
			{
				battleInfo = ReportDataTable_FS[id];
			}
		}
		
		if(battleInfo == null)
		{
			return null;
		}
		
		if(calcDPS && playTime >= 1)
		{
			battleInfo.DpsDot = battleInfo.DamageDot / (int)playTime;
		}
		else
		{
			battleInfo.DpsDot = 0;
		}
		
		return battleInfo;
	}
	
	
	
	
	
	/// <summary>
	/// Plain lookup that leaves per-second fields untouched; returns null for an id not in the
	/// chosen table.
	/// </summary>
	public BattleReportScript.BattleInfo GetBattleInfo(long id, bool bFriendOrScenario)
	{
		BattleReportScript.BattleInfo battleInfo = null;
		
		if(bFriendOrScenario == false)
		{
			if(ReportDataTable.ContainsKey(id))
			{
				battleInfo = ReportDataTable[id];
			}
		}
		else
		{
			if(ReportDataTable_FS.ContainsKey(id))
			{
				battleInfo = ReportDataTable_FS[id];
			}
		}
		
		if(battleInfo == null)
		{
			return null;
		}
		
		return battleInfo;
	}
	
	/// <summary>
	/// Sorts every record into allies or enemies by bPlayer. Player records in the main table take
	/// their current star and level from the user's character data when the id is found. Friend and
	/// scenario records are split without that refresh.
	/// </summary>
	protected void BattleDataProcess(out BattleReportScript.BattleInfo[] myTeam, out BattleReportScript.BattleInfo[] enemyTeam)
	{
		List<BattleReportScript.BattleInfo> alliences = new List<BattleReportScript.BattleInfo>(ReportDataTable.Count);
		List<BattleReportScript.BattleInfo> enemies = new List<BattleReportScript.BattleInfo>(ReportDataTable.Count);
		
		foreach(var v in ReportDataTable)
		{
			if(v.Value.bPlayer)
			{
				if( UserDataManager.Instance().charInfo.ContainsKey(v.Key) != false )
				{
					CharacterInformation originalTeamInfo = UserDataManager.Instance().charInfo[v.Key];
					
					v.Value.Star = originalTeamInfo.star_rate;
					v.Value.Level = originalTeamInfo.LEVEL;
				}
				
				alliences.Add(v.Value);
			}
			else
			{
				enemies.Add(v.Value);
			}
		}
		
		foreach(var v in ReportDataTable_FS)
		{
			if(v.Value.bPlayer)
			{
				alliences.Add(v.Value);
			}
			else
			{
				enemies.Add(v.Value);
			}
		}
		
		EnemyDataSetting(ref enemies);
		
		myTeam = alliences.ToArray();
		enemyTeam = enemies.ToArray();
	}
	
	//DPS
	protected void BattleReportDataDPSCacle(int playTime)
	{
		// Uses whole seconds with a floor of one; for example, 1000 damage over 7 seconds gives
		// 142. Zero totals are skipped, so their per-second field keeps its previous value.
		int seconds = playTime;
		if(seconds <= 0) seconds = 1;
		
		foreach(var v in ReportDataTable)
		{
			if( v.Value.Damage != 0 )
			{
				v.Value.Dps = v.Value.Damage / seconds;
			}
			
			if( v.Value.RecDamage != 0 )
			{
				v.Value.Eps = v.Value.RecDamage / seconds;
			}
			
			if( v.Value.Heal != 0 )
			{
				v.Value.Hps = v.Value.Heal / seconds;
			}
			
			if( v.Value.RecRecovery != 0 )
			{
				v.Value.Rps = v.Value.RecRecovery / seconds;
			}
		}
		
		foreach(var v in ReportDataTable_FS)
		{
			if( v.Value.Damage != 0 )
			{
				v.Value.Dps = v.Value.Damage / seconds;
			}
			
			if( v.Value.RecDamage != 0 )
			{
				v.Value.Eps = v.Value.RecDamage / seconds;
			}
			
			if( v.Value.Heal != 0 )
			{
				v.Value.Hps = v.Value.Heal / seconds;
			}
			
			if( v.Value.RecRecovery != 0 )
			{
				v.Value.Rps = v.Value.RecRecovery / seconds;
			}
		}
	}
	
	protected void EnemyDataSetting(ref List<BattleReportScript.BattleInfo> enemyList)
	{
		// Returns early without battle info, and for arena offense, arena defence deck and friend
		// battles.
		if(EnterBattleInfoScript == null ||
		EnterBattleInfoScript.world == WORLD_TYPE.ARENA_OFFENSE || 
		EnterBattleInfoScript.world == WORLD_TYPE.ARENA_DEFENCE_DECK ||
		EnterBattleInfoScript.world == WORLD_TYPE.FRIEND_BATTLE)
		{
			return;
		}
		
		//GET EnemyList
		
		SWaveInfo[] allWaveDatas = GameDataTable.Instance().GetStageData(EnterBattleInfoScript.world, EnterBattleInfoScript.Act, EnterBattleInfoScript.Stage, EnterBattleInfoScript.difficult);
		
		// For each monster of each wave, the first enemy record with the same Vnum takes the
		// monster's level and star. Boss and Elite monsters add 12 to the star, which
		// BattleReportSlot shows as force-awakened. Monsters without stat data are skipped.
		foreach(SWaveInfo waveInfo in allWaveDatas)
		{
			List<SMonsterInfo> subWaveInfo = GameDataTable.Instance().GetMonsterInfos(waveInfo.waveNo);
			
			foreach(SMonsterInfo monsterInfo in subWaveInfo)
			{
				CharacterStatInfo _monStat = GameDataTable.Instance().GetCharacterInfo(0, monsterInfo.No, monsterInfo.Level, false);

				if( _monStat == null )
				{
					continue;
				}
				
				for(int i=0; i < enemyList.Count; i++)
				{
					if(enemyList[i].Vnum == _monStat.No)
					{
						enemyList[i].Level = _monStat.LEVEL;
						
						if(monsterInfo.monsterType == SMonsterInfo.MonsterType.Boss ||
						monsterInfo.monsterType == SMonsterInfo.MonsterType.Elite)
						{
							enemyList[i].Star = _monStat.STAR_RATE + 12;
						}
						else
						{
							enemyList[i].Star = _monStat.STAR_RATE;
						}
						
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes main-table records: player units from the user's character data, including
	/// transcendence and limit break, and enemies from the arena opponent list by Vnum, where a
	/// later match overwrites an earlier one. Does nothing without battle info.
	/// </summary>
	public void ArenaDataSetting()
	{
		//Is Battle On?
		if(EnterBattleInfoScript == null)
		{
			return;
		}
		
		CharacterInformation[] arenaOpponentHeroes = null;
		
		//ARENA SETTING
		if(EnterBattleInfoScript.arenaOpponentHeroes != null)
		{
			arenaOpponentHeroes = EnterBattleInfoScript.arenaOpponentHeroes;
		}
		
		foreach(KeyValuePair<long, BattleReportScript.BattleInfo> pair in ReportDataTable)
		{
			if(pair.Value.bPlayer)
			{
				if(UserDataManager.Instance().charInfo.ContainsKey(pair.Key))
				{
					CharacterInformation originalTeamInfo = UserDataManager.Instance().charInfo[pair.Key];
					
					pair.Value.Star = originalTeamInfo.star_rate;
					pair.Value.Level = originalTeamInfo.LEVEL;
					
					pair.Value.Transce = originalTeamInfo.trans_level;
					pair.Value.LimitBreak = originalTeamInfo.trans_fusion_level;
				}
			}
			else
			{
				//enemy Module
				if(arenaOpponentHeroes != null)
				{
					foreach(CharacterInformation arenaInfo in arenaOpponentHeroes)
					{
						if(arenaInfo == null)
							continue;
						
						if(pair.Value.Vnum == arenaInfo.vnum)
						{
							pair.Value.Star = arenaInfo.star_rate;
							pair.Value.Level = arenaInfo.LEVEL;
							
							pair.Value.Transce = arenaInfo.trans_level;
							pair.Value.LimitBreak = arenaInfo.trans_fusion_level;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs ArenaDataSetting first so the saved stars and levels are current; friend and scenario
	/// records are not written.
	/// </summary>
	public string ToJson()
	{//Saving
		BattleReportsJson reportJsonObj = new BattleReportsJson();
		
		ArenaDataSetting();
		
		reportJsonObj.playTime = playTime;
		
		reportJsonObj.reportDataTable = new List<BattleReportScript.BattleInfo>();
		reportJsonObj.reportDataTable.AddRange(ReportDataTable.Values);
		
		return JsonMapper.ToJson(reportJsonObj);
	}

	/// <summary>
	/// Replaces both tables with the saved main-table records and restores playTime. Two records
	/// with the same id make Dictionary.Add throw.
	/// </summary>
	public void ToObject(string replay)
	{//Loading
		BattleReportClear();
		
		BattleReportsJson reportJsonObj = JsonMapper.ToObject<BattleReportsJson>(replay);

		//player
		foreach(BattleReportScript.BattleInfo team in reportJsonObj.reportDataTable)
		{
			ReportDataTable.Add(team.id, team);
		}
		
		playTime = (float)reportJsonObj.playTime;
	}
};
