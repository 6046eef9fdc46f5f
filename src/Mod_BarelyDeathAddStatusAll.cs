public class Mod_BarelyDeathAddStatusAll : Modifier
{
	private PassiveScript Owner;
	private bool bDid;

	private int baseHP;

	public Mod_BarelyDeathAddStatusAll(PassiveScript inOwner)
	{
		Owner = inOwner;
		// The HP threshold that arms this passive, rounded from a fraction of max HP: 1000 max HP
		// with Amount 0.3 gives 300.
		baseHP = UnityEngine.Mathf.RoundToInt((float)inOwner.PC.characterInfo.HPMaximum * Owner.Amount);
	}

	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		// Predicts the HP this hit will remove. The prediction stays 0 when DamageAbsorb is active
		// and bit value 2 of exInfo is set.
		int num = 0;
		if (PC.Status[Skill.EffectType.DamageAbsorb].isActive)
		{
			if ((inHitInfo.exInfo & 2) == 0)
			{
				// Absorb scales the damage by 1 minus the absorb amount, clamped to 0..1. For
				// example, 200 damage with 0.25 absorb gives 150, and FixedDamage is added
				// afterwards unscaled.
				int num2 = UnityEngine.Mathf.RoundToInt((float)inHitInfo.Damage * UnityEngine.Mathf.Clamp01(1f - PC.Status[Skill.EffectType.DamageAbsorb].Amount));
				num = num2;
				num += inHitInfo.FixedDamage;
			}
		}
		else
		{
			num = inHitInfo.Damage + inHitInfo.FixedDamage;
		}
		// bDid is shared with Damage, so whichever path trips first consumes the single trigger
		// for this instance.
		if (!bDid && PC.HP - num <= baseHP)
		{
			bool flag = PC.HP - num <= 0;
			bool flag2 = false;
			// These states leave the trigger unconsumed, so a later hit can still fire it.
			flag2 = flag2 || PC.Status[Skill.EffectType.Invincibility].isActive;
			flag2 = flag2 || PC.Status[Skill.EffectType.Shield].isActive;
			flag2 = flag2 || PC.Status[Skill.EffectType.ExchangeDamage].isActive;
			flag2 = flag2 || PC.Status[Skill.EffectType.Charmed].isActive;
			if (!flag2)
			{
				// Team effects apply here only when the predicted hit would be lethal.
				if (flag)
				{
					Skill.AddStatusEffect(PC, PC, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
					Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
				}
				Owner.AddStatusAllEffect(flag);
				bDid = true;
			}
		}
		return inHitInfo;
	}

	public override int Damage(PlayerController PC, int inDamage)
	{
		bool flag = false;
		flag = flag || PC.Status[Skill.EffectType.Charmed].isActive;
		// This path zeroes the damage that would cross the threshold. It then buffs every living
		// player on both sides, choosing the target type by tag.
		if (!flag && !bDid && PC.HP - inDamage <= baseHP)
		{
			UnityEngine.GameObject[] array = UtilFunctions.GetPlayers(PC.MemberTag);
			array = UtilFunctions.JoinArray(array, UtilFunctions.GetPlayers(PC.EnemyTag));
			UnityEngine.GameObject[] array2 = array;
			foreach (UnityEngine.GameObject gameObject in array2)
			{
				if (!(gameObject == null))
				{
					PlayerController component = gameObject.GetComponent<PlayerController>();
					if (!(component == null) && !component.IsDead)
					{
						bool isTeam = !gameObject.CompareTag(PC.EnemyTag);
						Skill.TargetType targetType = isTeam ? Skill.TargetType.Team : Skill.TargetType.Enemy;
						Skill.AddStatusEffect(PC, component, 1f, Skill.AmountBaseType.AttackPoint, targetType, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
						Skill.AddSkillEffect(PC, null, component, targetType, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
					}
				}
			}
			inDamage = 0;
			bDid = true;
			Owner.DoEffect();
		}
		return inDamage;
	}
}
