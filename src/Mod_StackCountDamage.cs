/// <summary>
/// Counts down normal, non-skill attacks and empowers the attack that finds the counter at zero.
/// With stackCount 3, three attacks take it from 3 to 0 and the fourth triggers. The bonus depends
/// on stackType and may add critical damage, add attack, set damage from victim HP, ignore defense,
/// mark a status or set fixed damage. Triggering reloads the counter, plays the stack particle and
/// resets stackInfo. Charmed attacks neither count nor trigger.
/// </summary>
public class Mod_StackCountDamage : Modifier
{
	private PassiveScript Owner;

	/// <summary>
	/// Reload value for the countdown.
	/// </summary>
	public int stackCount;

	private int cur_StackCount;

	private PassiveStack.StackType stackType;

	private ParticleTerminator effect;

	private PassiveStack stackInfo;

	public Mod_StackCountDamage(PassiveScript inOwner, PassiveStack _stackInfo)
	{
		Owner = inOwner;
		stackType = _stackInfo.passiveType;
		stackInfo = _stackInfo;
		// stackInfo is initialized before its count is read.
		stackInfo.Initialize();
		stackCount = _stackInfo.stackCount;
		cur_StackCount = _stackInfo.stackCount;
	}

	public override HitInfo Attack(PlayerController PC, HitInfo inHitInfo)
	{
		if (!inHitInfo.bSkill)
		{
			if (PC.Status[Skill.EffectType.Charmed].isActive)
			{
				return inHitInfo;
			}
			if (cur_StackCount <= 0)
			{
				PC.bStackPassive = true;
				if (stackType == PassiveStack.StackType.Critical)
				{
					if ((inHitInfo.exInfo & (int)HitInfo.eExInfo.IgnoreCritical) == 0)
					{
						inHitInfo.bCritical = true;
						// Adds damage times the attacker's crit rate, e.g. 100 with CRIDMG_RATE
						// 0.5 becomes 150. The IgnoreCritical bit suppresses this.
						inHitInfo.Damage += UnityEngine.Mathf.RoundToInt((float)inHitInfo.Damage * inHitInfo.Attacker.CRIDMG_RATE);
					}
				}
				else if (stackType == PassiveStack.StackType.AttackPoint)
				{
					inHitInfo.Damage += UnityEngine.Mathf.RoundToInt((float)inHitInfo.Attacker.characterInfo.ATK * Owner.AttackAddStatusAmount);
				}
				else if (stackType == PassiveStack.StackType.HPTarget)
				{
					// Replaces the damage rather than adding to it, e.g. 0.1 times victim HP 800
					// gives 80.
					inHitInfo.Damage = UnityEngine.Mathf.RoundToInt(Owner.AttackAddStatusAmount * (float)inHitInfo.Victim.HP);
				}
				else if (stackType == PassiveStack.StackType.HPTargetMaximum)
				{
					inHitInfo.Damage = UnityEngine.Mathf.RoundToInt(Owner.AttackAddStatusAmount * (float)inHitInfo.Victim.characterInfo.HPMaximum);
				}
				else if (stackType == PassiveStack.StackType.ignoreDef)
				{
					inHitInfo.IgnoreDefPoint = true;
					inHitInfo.IgnoreDefPointAmount = Owner.AttackAddStatusAmount;
				}
				else if (stackType == PassiveStack.StackType.StatusEffect)
				{
					// Only Crush and FlyDamage roll against the rate and scale Power. Any other
					// status sets the flag without a roll.
					if (Owner.AttackAddStatus == Skill.EffectType.Crush || Owner.AttackAddStatus == Skill.EffectType.FlyDamage)
					{
						if (UtilFunctions.GetRand() <= Owner.AttackAddStatusRate)
						{
							Owner.isAttack_AddStatus = true;
							switch (Owner.AttackAddStatus)
							{
							case Skill.EffectType.Crush:
								inHitInfo.Type = HitInfo.DamageType.Crush;
								inHitInfo.Power *= Owner.AttackAddStatusAmount;
								break;
							case Skill.EffectType.FlyDamage:
								inHitInfo.Type = HitInfo.DamageType.FlyDamage;
								inHitInfo.Power *= Owner.AttackAddStatusAmount;
								break;
							}
						}
					}
					else
					{
						Owner.isAttack_AddStatus = true;
					}
				}
				else if (stackType == PassiveStack.StackType.FixedDamage && UtilFunctions.GetRand() <= Owner.AttackAddStatusRate)
				{
					inHitInfo.FixedDamage = UnityEngine.Mathf.RoundToInt(Owner.AttackAddStatusAmount);
				}
				cur_StackCount = stackCount;
				// The particle is created once, on first trigger, and reused afterwards.
				if (effect == null && stackInfo.effect != null)
				{
					effect = Owner.SetStackEffect(stackInfo.effect);
				}
				if ((bool)effect)
				{
					effect.Play();
				}
				stackInfo.Reset();
			}
			else
			{
				// The countdown and stackInfo's count advance together on each non-triggering
				// attack.
				cur_StackCount--;
				stackInfo.AddCount();
			}
		}
		return inHitInfo;
	}
}
