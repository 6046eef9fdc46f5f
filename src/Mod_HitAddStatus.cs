/// <summary>
/// On every hit with positive damage, unless the character has Invincibility, Shield,
/// ExchangeDamage or Charmed active, it applies the owner's status and skill effect to both the hit
/// character and the attacker. It keeps no state besides the owning passive.
/// </summary>
public class Mod_HitAddStatus : Modifier
{
	private PassiveScript Owner;

	public Mod_HitAddStatus(PassiveScript inOwner)
	{
		Owner = inOwner;
	}

	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		// Hits with zero or negative damage apply nothing.
		if (0 < inHitInfo.Damage)
		{
			bool blocked = false;
			blocked = blocked || PC.Status[Skill.EffectType.Invincibility].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Shield].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.ExchangeDamage].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Charmed].isActive;
			if (!blocked)
			{
				// The same rate, amount and duration go to both targets. Statuses are added with
				// target type Enemy and skill effects with Team.
				Skill.AddStatusEffect(PC, PC, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
				Skill.AddStatusEffect(PC, inHitInfo.Attacker, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
				Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
				Skill.AddSkillEffect(PC, null, inHitInfo.Attacker, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
			}
		}
		return inHitInfo;
	}
}
