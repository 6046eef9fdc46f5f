/// <summary>
/// On every unblocked hit with positive damage, it applies the owner's status and skill effect to
/// every living player on one side. Allies are chosen when the status counts as a buff and enemies
/// otherwise. The blocking statuses are the same four as in the single-target hit modifier.
/// </summary>
public class Mod_HitAddStatusAll : Modifier
{
	private PassiveScript Owner;

	public Mod_HitAddStatusAll(PassiveScript inOwner)
	{
		Owner = inOwner;
	}

	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		if (0 < inHitInfo.Damage)
		{
			bool blocked = false;
			blocked = blocked || PC.Status[Skill.EffectType.Invincibility].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Shield].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.ExchangeDamage].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Charmed].isActive;
			if (!blocked)
			{
				bool isBuff = false;
				if (PC.Status.IsBuff(Owner.AttackAddStatus))
				{
					isBuff = true;
				}
				// A buff status goes to the hit character's own side, any other status to the
				// opposing side.
				UnityEngine.GameObject[] array = ((!isBuff) ? UtilFunctions.GetPlayers(PC.EnemyTag) : UtilFunctions.GetPlayers(PC.MemberTag));
				for (int i = 0; i < array.Length; i++)
				{
					// Null entries and players without a PlayerController or already dead are
					// skipped.
					if (!(array[i] == null))
					{
						PlayerController component = array[i].GetComponent<PlayerController>();
						if (!(component == null) && !component.IsDead)
						{
							Skill.AddStatusEffect(PC, component, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
							Skill.AddSkillEffect(PC, null, component, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
						}
					}
				}
			}
		}
		return inHitInfo;
	}
}
