/// <summary>
/// Triggers once, the first time a hit would leave the character at or below a set share of maximum
/// HP. OnHit estimates the hit's damage after DamageAbsorb. Unless a protective or Charmed status
/// is active, it calls Owner.AddStatusAllEffect and, if the hit would be lethal, also gives the
/// team the owner's status. Damage, when not Charmed, spreads the status to every living player on
/// both sides and cancels that damage. Both hooks share bDid, so whichever fires first disables the
/// other.
/// </summary>
public class Mod_BarelyDeathAddStatusAll : Modifier
{
	private PassiveScript Owner;
	/// <summary>
	/// One-shot flag shared by OnHit and Damage; once set, neither hook triggers again for this
	/// instance.
	/// </summary>
	private bool bDid;

	/// <summary>
	/// HP threshold fixed at construction, e.g. HPMaximum 1000 with Amount 0.3 gives 300.
	/// </summary>
	private int baseHP;

	public Mod_BarelyDeathAddStatusAll(PassiveScript inOwner)
	{
		Owner = inOwner;
		baseHP = UnityEngine.Mathf.RoundToInt((float)inOwner.PC.characterInfo.HPMaximum * Owner.Amount);
	}

	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		int predictedDamage = 0;
		if (PC.Status[Skill.EffectType.DamageAbsorb].isActive)
		{
			// With bit 2 of exInfo set, predictedDamage stays 0, so only current HP is compared to
			// the threshold.
			if ((inHitInfo.exInfo & 2) == 0)
			{
				// Clamp01 keeps the pass-through factor in 0..1, e.g. Damage 200 with absorb 0.25
				// gives 150, before FixedDamage is added.
				predictedDamage = UnityEngine.Mathf.RoundToInt((float)inHitInfo.Damage * UnityEngine.Mathf.Clamp01(1f - PC.Status[Skill.EffectType.DamageAbsorb].Amount));
				predictedDamage += inHitInfo.FixedDamage;
			}
		}
		else
		{
			predictedDamage = inHitInfo.Damage + inHitInfo.FixedDamage;
		}
		if (!bDid && PC.HP - predictedDamage <= baseHP)
		{
			// Lethal means the predicted damage would bring HP to 0 or below.
			bool lethal = PC.HP - predictedDamage <= 0;
			bool blocked = false;
			blocked = blocked || PC.Status[Skill.EffectType.Invincibility].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Shield].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.ExchangeDamage].isActive;
			blocked = blocked || PC.Status[Skill.EffectType.Charmed].isActive;
			// A blocked hit leaves bDid false, so a later hit can still trigger.
			if (!blocked)
			{
				if (lethal)
				{
					Skill.AddStatusEffect(PC, PC, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
					Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
				}
				Owner.AddStatusAllEffect(lethal);
				bDid = true;
			}
		}
		return inHitInfo;
	}

	public override int Damage(PlayerController PC, int inDamage)
	{
		bool charmed = false;
		charmed = charmed || PC.Status[Skill.EffectType.Charmed].isActive;
		// Only Charmed blocks this path, and the triggering hit's damage is cancelled to 0.
		if (!charmed && !bDid && PC.HP - inDamage <= baseHP)
		{
			UnityEngine.GameObject[] array = UtilFunctions.GetPlayers(PC.MemberTag);
			array = UtilFunctions.JoinArray(array, UtilFunctions.GetPlayers(PC.EnemyTag));
			foreach (UnityEngine.GameObject gameObject in array)
			{
				if (!(gameObject == null))
				{
					PlayerController component = gameObject.GetComponent<PlayerController>();
					if (!(component == null) && !component.IsDead)
					{
						// Targets tagged as enemies are treated as Enemy, everything else as Team.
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
