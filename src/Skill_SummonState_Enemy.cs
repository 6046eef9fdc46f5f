/*
 * Same owner-scaled stat setup as Skill_SummonState, but derived straight from Skill_Summon and
 * targeting enemies. Both setups must be edited together to stay alike.
 */
using UnityEngine;

// 특정 상태의 모양을 하고있는 적을 소환한다.
public class Skill_SummonState_Enemy : Skill_Summon
{	
	public override TargetType Target
	{
		get 
		{
			return TargetType.Enemy;
		}
	}

	protected override void SetupStatus (PlayerController pc)
	{
		pc.characterInfo = CharacterStatInfo.Clone(summonHeroInfo);
		
		// HP uses the owner's maximum, e.g. 3000 * 0.5 = 1500, never below 1.
		int hpBonus = Mathf.RoundToInt(Owner.characterInfo.HPMaximum * SummonHPRate);
		pc.characterInfo.HPMaximum = Mathf.Max(1, hpBonus);	// 일단 최대 체력으로 시작
		pc.characterInfo.HP = pc.characterInfo.HPMaximum;

		// Attack and defense are the owner's live values scaled and rounded, e.g. 401 * 0.5 =
		// 200.5, which rounds to 200.
		pc.characterInfo.ATK = Mathf.RoundToInt(Owner.AttackPoint * SummonATKRate);
		pc.characterInfo.DEF = Mathf.RoundToInt(Owner.DefPoint * SummonDEFRate);
		pc.characterInfo.CriRate = Owner.CRI_RATE;
		pc.characterInfo.CriDmgRate = Owner.CRIDMG_RATE;
		pc.characterInfo.AccuracyRate = Mathf.RoundToInt(Owner.HitRate * SummonAccuracyRate);
		pc.characterInfo.ResistRate = Mathf.RoundToInt(Owner.Resist * SummonResistRate);
		pc.characterInfo.RecoveryRate = Owner.RecoveryRate;
		
		pc.characterInfo.AtkSpeed = Owner.characterInfo.AtkSpeed;
		pc.characterInfo.MoveSpeed = Owner.characterInfo.MoveSpeed;
		
		pc.characterInfo.OwenrReportID = Owner.MyReportID;
		pc.characterInfo.friendHero = Owner.characterInfo.friendHero;
		pc.characterInfo.scenarioHero = Owner.characterInfo.scenarioHero;	// 주군아들은 소환해도 피격불가.

		// Character number 33505 gets DEF 10000 and stun and snare immunity.
		if(pc.characterInfo.No == 33505)
		{
			// 소환입니다.
			pc.characterInfo.DEF = 10000;
			pc.ImmuneFlags = pc.ImmuneFlags | ImmunityFlagType.Stun | ImmunityFlagType.Snare;
		}
		pc.summon_NoLeaderBuff = true;	// 리더버프 안받음.
	}
}
