/*
 * Aura tick that applies effects to every target it is given but sends OnHit only to those tagged
 * as the owner's enemies.
 */
using UnityEngine;

public class Skill_Curse : Skill_Aura
{
	public float	DamagePower;
	public eForceDirection	forceDirection;
	
	public override Skill.TargetType Target { get { return Skill.TargetType.Enemy; } }
	
	protected override void ApplyDamage(PlayerController inTarget, GameObject impact = null)
	{
		AddSkillEffects(inTarget);
		AddStatusEffects(inTarget, false, 0);
		if (inTarget.CompareTag(Owner.EnemyTag))
		{
			HitInfo info = MakeHitInfo(inTarget);
			info.ImpactEffect = impact;
			info.bNoFreeze = true;
			// Power is set outright to DamagePower, and force direction and target point are added
			// only when it is positive.
			info.Power = DamagePower;
			if( DamagePower > 0 )
			{
				info.forceDirection = forceDirection;
				info.TargetPoint = this.gameObject.transform.position;
			}
			inTarget.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
		}
	}
}
