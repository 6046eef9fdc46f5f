/*
 * Summons units whose HP, attack, defense, critical, accuracy, resist, recovery and speeds come
 * from the owner's current values scaled by the Summon*Rate fields, instead of from the template.
 * The skill still targets the team.
 */
using UnityEngine;

// 특정 상태의 모양을 하고있는 적을 소환한다.
public class Skill_SummonState : Skill_Summon
{
	public Skill_SummonState()
	{
	}

	protected override void SetupStatus (PlayerController pc)
	{
		pc.characterInfo = CharacterStatInfo.Clone(summonHeroInfo);

		// HP comes from the owner's maximum, e.g. owner 2000 at rate 0.3 gives 600, with a minimum
		// of 1.
		int hpBonus = Mathf.RoundToInt(Owner.characterInfo.HPMaximum * SummonHPRate);
		pc.characterInfo.HPMaximum = Mathf.Max(1, hpBonus);	// 일단 최대 체력으로 시작
		pc.characterInfo.HP = pc.characterInfo.HPMaximum;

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

		// For character number 33505 the summon gets DEF 10000 and stun and snare immunity on top
		// of the copied stats.
		if(pc.characterInfo.No == 33505)
		{
			// 소환입니다.
			pc.characterInfo.DEF = 10000;
			pc.ImmuneFlags = pc.ImmuneFlags | ImmunityFlagType.Stun | ImmunityFlagType.Snare;
		}
		// Set for every summon of this skill.
		pc.summon_NoLeaderBuff = true;	// 리더버프 안받음.
	}
}
