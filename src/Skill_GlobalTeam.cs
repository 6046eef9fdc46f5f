/*
 * Global area skill that heals members in range instead of hitting enemies, with a chance of a
 * critical boost; effects still reach all targets in range.
 */
using UnityEngine;

public class Skill_GlobalTeam : Skill_GlobalEnemy
{
	public override Skill.TargetType Target { get { return Skill.TargetType.Team; } }
	
	protected override void ApplyDamage(PlayerController inTarget, GameObject impact = null)
	{
		AddSkillEffects(inTarget);
		AddStatusEffects(inTarget, false, 0);
		if (inTarget.CompareTag(Owner.MemberTag))
		{
			int heal = Mathf.RoundToInt(GetAmount(inTarget));
			if (0 < heal)
			{
				// Critical heals add RoundToInt(heal * CRIDMG_RATE); e.g. 100 with a rate of 0.5
				// becomes 150.
				if (UnityEngine.Random.Range(0, 1.0f) <= Owner.CRI_RATE)
				{
					heal += Mathf.RoundToInt(heal * Owner.CRIDMG_RATE);
				}
				var info = new HITReportInfo(heal, EffectType.None, Owner.MyReportID, Owner.characterInfo.No, owner.characterInfo.friendHero, owner.characterInfo.scenarioHero);
				inTarget.SendMessage("OnHeal", info, SendMessageOptions.DontRequireReceiver);
			}
			PostApplyAddStatus(inTarget);
		}
	}
}
