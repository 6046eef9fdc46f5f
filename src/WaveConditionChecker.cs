/*
 * Base for wave conditions: Initialize parses the related wave numbers, argument list and
 * threshold from table strings, PostInitialize fills the number of monsters each related wave
 * needs from game data, then subclasses collect monsters through InMonster and evaluate Check.
 * Subclasses read the lists and modes set here directly. Clear drops collected monsters and the
 * started flag but keeps the parsed settings.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class WaveConditionChecker {
	public int waveNo;
	public List<int> relatedWaveNo = new List<int>();	
	public List<float> args = new List<float>();
	public RELATION_TYPE relation_type = WaveConditionChecker.RELATION_TYPE.OR;
	public RELATION_TYPE argument_type = WaveConditionChecker.RELATION_TYPE.OR;
	public float value;
	
	protected Dictionary<int,List<PlayerController>> check_monsters = new Dictionary<int,List<PlayerController>>();
	protected Dictionary<int,int> check_needMobAmounts = new Dictionary<int, int>();
	protected bool bStart;

	public abstract void InMonster(int waveNo, PlayerController monster);
	public abstract bool Check();

	public virtual CHECKER_TYPE checkType
	{
		get
		{
			return CHECKER_TYPE.BASE;
		}
	}

	/// <summary>
	/// Splits on '/' ignoring empty parts, so "1/2.5" gives 1 and 2.5; returns false at the first
	/// token that fails to parse, leaving the values read so far.
	/// </summary>
	protected bool ParsedValueFloat(out List<float> retList, string content){
		var values = content.Split(new char[]{'/'},System.StringSplitOptions.RemoveEmptyEntries);
		retList = new List<float>();
		
		foreach(var value in values){
			float parsedValue = 0;
			if(!float.TryParse(value,out parsedValue)) return false;
			retList.Add(parsedValue);
		}
		return true;
	}


	protected bool ParsedValueInt(out List<int> retList, string content){
		var values = content.Split(new char[]{'/'},System.StringSplitOptions.RemoveEmptyEntries);
		retList = new List<int>();
		
		foreach(var value in values){
			int parsedValue = 0;
			if(!int.TryParse(value,out parsedValue)) return false;
			retList.Add(parsedValue);
		}
		return true;
	}
	
	public virtual bool Initialize(int waveNo, string relatedWaveNoStr , string argumentsStr, string valuesStr, out string ParseError)
	{
		ParseError = string.Empty;
		this.waveNo = waveNo;
		relatedWaveNoStr = relatedWaveNoStr.Trim();
		argumentsStr = argumentsStr.Trim();
		valuesStr = valuesStr.Trim();
		
		// A '*' at the start, e.g. "*1/2", switches the list to AND and is stripped before
		// parsing.
		int index = relatedWaveNoStr.IndexOf('*');
		if(index != -1)
		{
			relatedWaveNoStr = relatedWaveNoStr.Substring(index+1,relatedWaveNoStr.Length-1);
			relation_type = WaveConditionChecker.RELATION_TYPE.AND;
		}
		
		index = argumentsStr.IndexOf('*');
		if(index != -1)
		{
			argumentsStr = argumentsStr.Substring(index+1,argumentsStr.Length-1);
			argument_type = WaveConditionChecker.RELATION_TYPE.AND;
		}
		
		if(!string.IsNullOrEmpty(relatedWaveNoStr) && !ParsedValueInt(out relatedWaveNo,relatedWaveNoStr))
		{
			ParseError = "PARSE_ERROR_WAVE: RELATED_WVAE_NO";
			return false;
		}
		
		if(!string.IsNullOrEmpty(argumentsStr) && !ParsedValueFloat(out args,argumentsStr))
		{
			ParseError = "PARSE_ERROR_WAVE: ARGUMETS";
			return false;
		}
		
		// Normalizes modes: a single related wave uses OR relation; otherwise, including an empty
		// list, arguments use AND. With several related waves the argument list is discarded, and
		// a single remaining argument forces OR.
		if(relatedWaveNo.Count == 1){
			relation_type = WaveConditionChecker.RELATION_TYPE.OR;
		}
		else
		{ 
			argument_type = WaveConditionChecker.RELATION_TYPE.AND;
		}
		
		if(relatedWaveNo.Count > 1){
			args.Clear();
		}
		
		if(args.Count == 1){
			argument_type = WaveConditionChecker.RELATION_TYPE.OR;
		}

		// An empty value string leaves value unchanged.
		if(!string.IsNullOrEmpty(valuesStr) && !float.TryParse(valuesStr,out value))
		{
			ParseError = "PARSE_ERROR_WAVE:VALUES";
			return false;
		}
		
		return true;
	}
	
	public enum RELATION_TYPE
	{
		OR,
		AND
	}

	public virtual void PostInitialize(GameDataTable gdt,WORLD_TYPE world,DUNGEON_DIFFICULTY difficult,int Act,int Stage,int Zone)
	{
		var waveInfos = gdt.GetWaveData(world, Act, Stage, Zone,difficult);
		//relatedWaveNo.Count > 1 ||  .. relatedWaveNo.Count == 1 일 때도 파생가능하다.
		if(relatedWaveNo.Count > 1 || (relatedWaveNo.Count == 1 && args.Count ==0))
		{
			foreach(var waveInfo in waveInfos)
			{
				if(relatedWaveNo.Contains(waveInfo.waveRound))
				{
					int mobAmounts = 0;
					var mInfos = gdt.GetMonsterInfos(waveInfo.waveNo);
					foreach(var mInfo in mInfos)
						if (mInfo != null)
							mobAmounts++;
					check_needMobAmounts.Add(waveInfo.waveRound, mobAmounts);
				}
			}
		}
		else if(relatedWaveNo.Count == 1)
		{
			check_needMobAmounts.Add(relatedWaveNo[0], args.Count);
		}
	}

	public virtual void Clear() {
		bStart = false;
		check_monsters.Clear();
	}

	public enum CHECKER_TYPE
	{
		FIRST,
		DIE
		,HP
		,TIME
		,BASE
	}
}
