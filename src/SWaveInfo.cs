using UnityEngine;
using System;
using System.Collections.Generic;

public class SWaveInfo {
    public enum ECheckerGroupType 
    {
        ECheckGroupType_Or              = 0,                // Or
        ECheckGroupType_And             = 1,                // And
    }

	/// <summary>
	/// Wave Condition Type
	/// </summary>
	public enum WAVE_CONDITION_TYPE
	{
		NONE = 0,
		FISRT,
		ALL_DIE,
		TIME,				// 특정 시간 이내에 mob_wave 결과값 셋팅.
	}

    public WORLD_TYPE world_type;

    public int Act;
    public int Stage;
    public int Zone;

    public int waveRound;
    public DUNGEON_DIFFICULTY difficulty;

    public int waveNo;
    public float waveDelayTime;         // 웨이브 시작 전 기다리는 시간.
    public List<WaveConditionChecker> checkers = new List<WaveConditionChecker>();
    /// <summary>
    /// Or means any single checker can satisfy the wave; And means all of them must.
    /// </summary>
    public ECheckerGroupType checkerGroupType;			            // 컨디션 묶임 방식 Or, And.
    public List<float> Direction;			// 스폰 방향.

    public string LevelName;
    public string SceneName;

    public SMonsterInfo[] mobs;		  //Mob Pack Index

    /// <summary>
    /// The mob array is rebuilt with cloned monsters, so replacing mobs in the clone leaves the
    /// source alone. Those clones are shallow, and checkers and Direction are still shared lists.
    /// </summary>
    public SWaveInfo Clone() {
		SWaveInfo clone = this.MemberwiseClone() as SWaveInfo;
		List<SMonsterInfo> newMobs = new List<SMonsterInfo>();
		if (clone.mobs != null) {
			foreach (var mob in clone.mobs) {
				// A null entry in mobs would throw here.
				newMobs.Add(mob.Clone());
			}
			clone.mobs = newMobs.ToArray();
		}
		return clone;
	}
}
