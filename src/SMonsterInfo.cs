using UnityEngine;
using System.Collections.Generic;

public class SMonsterInfo
{
	public enum MonsterType
	{
		Normal,         // 일반 몬스터.
		Elite,          // 엘리트 몬스터.
		Boss,           // 보스 몬스터.
		Custom,
	}
	public MonsterType monsterType;
	public int No;
	public int Level;    // 보스는 사용하지 않음. -1이 Non.
	public int PLACE;    // 슬랏 번호 

	public int[] usedSkills;
	public float[] usedSkillCooltime; // 초기 몬스터는 스킬 사용 시 쿨타임 작용한다. 초기 몬스터가 광역공격하면서 전멸하는 것 방지를 위하여. 
	public int[] usedSkillLevel;
	public List<System.Collections.Generic.KeyValuePair<string, string> >[] usedSkillPropValues;	// 5-3 스테이지 부스트 몹들 패시브용 결과값 오버라이드.

	public List<System.Collections.Generic.KeyValuePair<AdditionalAbility, float> > addAbilities;	// 스테이지별 보정 붙이기.

	public float Direction;

	public bool bKeyMob;  // 몬스터 리스트 화면에서 사용. 몬스터 팩 설정시 연출 대상으로 되어있는 몬스터인지 여부.
	
	public float additional_scale;	// extra 소환일 경우 더해주는 값.
	public int ai_index; // extra 소환일 경우 대입. 판단은 서버가 해주므로 클라에서는 값만 제공.
		
	public enum AdditionalAbility
	{
		NONE,
		AtkPercent,
		DefPercent,
		HpPercent,
		CriRate,
		CriDmg,
		AccuracyRate,
		ResistRate,
		AtkSpeed,
		MoveSpeed,
		RecoveryRate,
		AtkRange,
	};

	protected bool bAlreadyModified = false;
	
	public CharacterStatInfo statInfo;   // Eset Data, Abillity Data에 있는 매소드를 이용하여 직접 구축한다. 
	
	public GameObject loaded_prefab = null;	
	/// <summary>
	/// Shallow copy: arrays, lists, statInfo and loaded_prefab stay shared with the source, so
	/// ModifyStat on a clone also changes the original's statInfo.
	/// </summary>
	public SMonsterInfo Clone()
	{
		object OBJ = this.MemberwiseClone();
		return (SMonsterInfo)OBJ;
	}
	
	// 스탯 적용.
	public void ModifyStat()
	{
		// Nothing is applied and the flag stays false when either the boost list or the stats are
		// missing.
		if(addAbilities == null || statInfo == null)
			return;
		
		bAlreadyModified = true;
			
		foreach( KeyValuePair<AdditionalAbility, float> pair in addAbilities )
		{
			switch(pair.Key)
			{
			    case AdditionalAbility.AtkPercent: statInfo.ATK = Mathf.RoundToInt( statInfo.ATK * pair.Value ); break;
			    case AdditionalAbility.DefPercent: statInfo.DEF = Mathf.RoundToInt( statInfo.DEF * pair.Value ); break;
				// HP and HPMaximum are set to the same rounded value, so a 1.5 boost on HP 1000
				// makes both 1500.
				case AdditionalAbility.HpPercent : statInfo.HP = Mathf.RoundToInt( statInfo.HP * pair.Value); statInfo.HPMaximum = statInfo.HP; break;
			    case AdditionalAbility.CriRate: statInfo.CriRate *= pair.Value; break;
			    case AdditionalAbility.CriDmg: statInfo.CriDmgRate *= pair.Value; break;
			    case AdditionalAbility.AccuracyRate: statInfo.AccuracyRate *= pair.Value; break;
			    case AdditionalAbility.ResistRate: statInfo.ResistRate *= pair.Value; break;
			    case AdditionalAbility.AtkSpeed: statInfo.AtkSpeed *= pair.Value; break;
			    case AdditionalAbility.MoveSpeed: statInfo.MoveSpeed *= pair.Value; break;
			    case AdditionalAbility.RecoveryRate: statInfo.RecoveryRate *= pair.Value; break;
			    case AdditionalAbility.AtkRange: statInfo.AtkRange *= pair.Value; break;
			}
	    }
	}
	
	/// <summary>
	/// Returns null when usedSkills is null. Otherwise it copies only the table's active skills for
	/// this monster number, and leader and passive are left null.
	/// </summary>
	public GameDataTable.CSkillContainer GetSkillContainer()
	{
		if(usedSkills == null)
			return null;
			
		GameDataTable.CSkillContainer skillSet = new GameDataTable.CSkillContainer();
		GameDataTable.CSkillContainer LoadedSkill = GameDataTable.Instance().GetSkills(No);
		
		foreach( GameDataTable.CSkillDesc skill in LoadedSkill.activeSkills )
			{
				skillSet.activeSkills.Add(skill);
			}
				
		skillSet.leaderSkill = null;
		skillSet.passiveSkill = null;
		
		return skillSet;
	}
	
	public bool HasPassive()
	{
		// Slot 101 in usedSkills is the passive marker, and 102 below is the leader marker.
		return HasUsedSkill( 101 );
	}
	
	public bool HasLeader()
	{
		return HasUsedSkill( 102 );
	}
	
	public bool HasUsedSkill(int slot)
	{
	    if(usedSkills != null)
        {
		    foreach( int iSlot in usedSkills )
		    {
			    if( iSlot == slot)
				    return true;			    
		    }
		}
		
		return false;	
	}
}
