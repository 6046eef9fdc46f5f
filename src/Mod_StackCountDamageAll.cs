/// <summary>
/// Works like the single-target stack counter on normal attacks, but on trigger it spreads the
/// effect beyond the victim. For damage-type stack kinds it stores the other enemies in
/// PC.modifierAttack_MultiTarget under "Stack_CountDamageAll", replacing any earlier list, for the
/// attack to reach them as extra targets. For StatusEffect and any other stack kind it applies the
/// owner's status and skill effect to every living ally or enemy except the owner's character and
/// the victim. Allies are chosen when the status is a buff. Counter reload, particle and stackInfo
/// reset follow the same order as the single-target version, and Charmed attacks are ignored.
/// </summary>
public class Mod_StackCountDamageAll : Modifier
{
	private PassiveScript Owner;

	public int stackCount;

	private int cur_StackCount;

	private PassiveStack.StackType stackType;

	private ParticleTerminator effect;

	private PassiveStack stackInfo;

	public Mod_StackCountDamageAll(PassiveScript inOwner, PassiveStack _stackInfo)
	{
		Owner = inOwner;
		stackType = _stackInfo.passiveType;
		stackInfo = _stackInfo;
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
						inHitInfo.Damage += UnityEngine.Mathf.RoundToInt((float)inHitInfo.Damage * inHitInfo.Attacker.CRIDMG_RATE);
					}
				}
				else if (stackType == PassiveStack.StackType.AttackPoint)
				{
					inHitInfo.Damage += UnityEngine.Mathf.RoundToInt((float)inHitInfo.Attacker.characterInfo.ATK * Owner.AttackAddStatusAmount);
				}
				else if (stackType == PassiveStack.StackType.HPTarget)
				{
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
					// Unlike the single-target version, every status rolls here. A failed roll
					// skips the flag and Power change, but the status still spreads in the branch
					// below.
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
				else if (stackType == PassiveStack.StackType.FixedDamage && UtilFunctions.GetRand() <= Owner.AttackAddStatusRate)
				{
					inHitInfo.FixedDamage = UnityEngine.Mathf.RoundToInt(Owner.AttackAddStatusAmount);
				}
				// These kinds change the hit's damage, so they also collect extra targets rather
				// than spreading a status.
				if (stackType == PassiveStack.StackType.Critical || stackType == PassiveStack.StackType.AttackPoint || stackType == PassiveStack.StackType.HPTarget || stackType == PassiveStack.StackType.HPTargetMaximum || stackType == PassiveStack.StackType.ignoreDef || stackType == PassiveStack.StackType.FixedDamage)
				{
					UnityEngine.GameObject[] players = UtilFunctions.GetPlayers(PC.EnemyTag);
					System.Collections.Generic.List<PlayerController> list = new System.Collections.Generic.List<PlayerController>();
					for (int i = 0; i < players.Length; i++)
					{
						PlayerController component = players[i].GetComponent<PlayerController>();
						// The victim is left out because it already takes this hit.
						if (component != null && !component.Equals(inHitInfo.Victim))
						{
							list.Add(component);
						}
					}
					// When no other enemy qualifies, any list stored earlier under the key stays
					// in place.
					if (list.Count > 0)
					{
						// Adding when the key is absent and overwriting when present keeps one
						// entry per key.
						if (!PC.modifierAttack_MultiTarget.ContainsKey("Stack_CountDamageAll"))
						{
							PC.modifierAttack_MultiTarget.Add("Stack_CountDamageAll", list);
						}
						else
						{
							PC.modifierAttack_MultiTarget["Stack_CountDamageAll"] = list;
						}
					}
				}
				else
				{
					bool isBuff = false;
					if (PC.Status.IsBuff(Owner.AttackAddStatus))
					{
						isBuff = true;
					}
					// A buff status goes to the attacker's own side, any other status to the
					// opposing side.
					UnityEngine.GameObject[] array = ((!isBuff) ? UtilFunctions.GetPlayers(PC.EnemyTag) : UtilFunctions.GetPlayers(PC.MemberTag));
					for (int j = 0; j < array.Length; j++)
					{
						if (!(array[j] == null))
						{
							PlayerController target = array[j].GetComponent<PlayerController>();
							// The owner's own character and the victim are excluded, as are dead
							// players.
							if (!(target == null) && !target.IsDead && !target.Equals(Owner.PC) && !target.Equals(inHitInfo.Victim))
							{
								Skill.AddStatusEffect(PC, target, 1f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
								Skill.AddSkillEffect(PC, null, target, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration, null);
							}
						}
					}
				}
				// The counter reloads after the spread, e.g. with stackCount 2 the next trigger
				// comes on the third attack after this one.
				cur_StackCount = stackCount;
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
				cur_StackCount--;
				stackInfo.AddCount();
			}
		}
		return inHitInfo;
	}
}
