/*
 * Turns the enemy line channel into a repeated team heal: it targets teammates, and each tick
 * sends an OnHeal report instead of a hit. The heal is the rounded GetAmount, so it grows with the
 * inherited multiplier. Nothing is sent when the amount is not positive, for example after a
 * cancel has zeroed the multiplier.
 */
using UnityEngine;
using CSDataLibrary;

//-------------------------------------------------------------
// Line을 이용한 팀 힐
//-------------------------------------------------------------
public class Skill_LineTeam : Skill_LineEnemy
{
	#region public methods
	
	public override Skill.TargetType Target {
		get { return Skill.TargetType.Team; }
	}

    protected override void ApplyDamage(PlayerController inTarget)
    {
        int amount = Mathf.RoundToInt(GetAmount(inTarget));
        // Only attack-point heals can crit; a crit adds CRIDMG_RATE of the amount, so 100 with a
        // rate of 0.5 becomes 150.
        if (AmountBase == Skill.AmountBaseType.AttackPoint && Random.Range(0f, 1f) <= Owner.CRI_RATE)
            amount += Mathf.RoundToInt(amount * Owner.CRIDMG_RATE);

		if(0 < amount)
		{
            HITReportInfo hitReportInfo = new HITReportInfo(
				amount, 
				Skill.EffectType.None, 
				Owner.MyReportID, 
				Owner.characterInfo.No, 
				Owner.characterInfo.friendHero,
				Owner.characterInfo.scenarioHero);

			inTarget.SendMessage("OnHeal", hitReportInfo, SendMessageOptions.DontRequireReceiver);
		}

        // 단일 상태 이상 공격연
        PostApplyAddStatus(inTarget);
    }
	
	#endregion
}
