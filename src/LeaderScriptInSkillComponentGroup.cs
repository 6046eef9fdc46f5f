/*
 * Computes leader-skill bonuses for a party member and applies them, and defines a set of Modifier
 * subclasses that adjust combat values. A LeaderScript holds two configured slots, each with a
 * type, world, amount and job and property bit masks; ApplySkillData can fill these slots from
 * key/value data by reflection. Apply picks the slot whose world matches the current battle and
 * checks the member against that slot's masks through IsTarget. It then either adds the amount
 * into an ApplyLeaderSkillInfo accumulator or attaches a heal modifier to the member.
 * ApplyLeaderSkillInfo.Apply turns the accumulated values into changes on the member's
 * characterInfo, while each Mod_ class overrides a Modifier hook and transforms the value or
 * HitInfo passed in.
 */
using UnityEngine;

public class LeaderScript : MonoBehaviour 
{
	public enum FIXED_SKILLNO { LEADER = 102 }

	public Texture2D Icon;
	public int Level = 1;

	public LeaderType Type;
	public AddStatus_WorldType.WorldType World;
	public float Amount;

	/// <summary>
	/// Bit mask of JobFlag values. The default -1 has every bit set, so each listed job passes
	/// IsJob until data narrows the mask. Slot 1 reads JobFlags and PropertyFlags; slot 2 reads
	/// JobFlag2 and PropertyFlags2.
	/// </summary>
	[SerializeField]
	[EnumFlags(typeof(JobFlag))]
	public int JobFlags = -1;
	[SerializeField]
	[EnumFlags(typeof(PropertyTypeFlag))]
	public int PropertyFlags = -1;

	/// <summary>
	/// Second slot, mirroring Type, World and Amount; Apply checks this slot before the first.
	/// </summary>
	public LeaderType Type2;
	public AddStatus_WorldType.WorldType World2;
	public float Amount2;

	[SerializeField]
	[EnumFlags(typeof(JobFlag))]
	public int JobFlag2 = -1;

	[SerializeField]
	[EnumFlags(typeof(PropertyTypeFlag))]
	public int PropertyFlags2 = -1;

	/// <summary>
	/// Records which slot the last Apply call chose: 2, 1, or 0 when neither world matched. It is
	/// set before the target check, so it keeps its value even when the member is rejected.
	/// </summary>
	[System.NonSerialized]
	public int	LeaderApplyIndex;

	bool		applied2xMode;

	public enum JobFlag
	{
		Healer = 1,
		Ranged = 2,
		Support = 4,
		Melee = 8,
		Tanker = 16,
		Boss = 32,
		Etc = 64,
	}

	public enum PropertyTypeFlag
	{
		Fire = 1,
		Water = 2,
		Forest = 4,
		Light = 8,
		Dark = 16,
	}

	public enum LeaderType
	{
		None = 0,
		AttackPointUp = 1,
		DefPointUp = 2,
		HPMaximumUp = 3,
		CriticalUp = 4,
		CriticalDamageUp = 5,
		TakeHealUp = 6,
		ResistUp = 7,
		HitRateUp = 8,
		AttackSpeedUp = 9,
		MoveSpeedUp = 10,
	}

	/// <summary>
	/// Needs a PlayerController on the same GameObject; the leader skill description is looked up
	/// by that character's No.
	/// </summary>
	public string GetName()
	{
		PlayerController PC = GetComponent<PlayerController>();

		GameDataTable.CSkillDesc SkillDesc = GameDataTable.Instance().GetLeaderSkill(PC.characterInfo.No);

		return SkillDesc.GetSkillName();
	}

	/// <summary>
	/// Same lookup as GetName, with the description built for the current Level.
	/// </summary>
	public string GetDesc()
	{
		PlayerController PC = GetComponent<PlayerController>();

		GameDataTable.CSkillDesc SkillDesc = GameDataTable.Instance().GetLeaderSkill(PC.characterInfo.No);

		return SkillDesc.GetSkillDesc(Level, true);
	}

	/// <summary>
	/// Maps the job to its JobFlag bit and tests that bit against the mask of slot leaderIdx.
	/// Example: JobFlags 5 (Healer|Support) tested with Melee gives 5 &amp; 8 = 0, so the result is
	/// false. A job outside the switch leaves the bit at 0, and any leaderIdx other than 1 or 2
	/// also returns false.
	/// </summary>
	public bool IsJob(CSDataLibrary.JOB_TYPE type, int leaderIdx)
	{
		int nTargetFlags = 0;

		switch (type)
		{
			case CSDataLibrary.JOB_TYPE.Healer:
			nTargetFlags = (int)JobFlag.Healer;
				break;
			case CSDataLibrary.JOB_TYPE.Ranged:
			nTargetFlags = (int)JobFlag.Ranged;
				break;
			case CSDataLibrary.JOB_TYPE.Support:
			nTargetFlags = (int)JobFlag.Support;
				break;
			case CSDataLibrary.JOB_TYPE.Melee:
			nTargetFlags = (int)JobFlag.Melee;
				break;
			case CSDataLibrary.JOB_TYPE.Tanker:
			nTargetFlags = (int)JobFlag.Tanker;
				break;
			case CSDataLibrary.JOB_TYPE.Boss:
			nTargetFlags = (int)JobFlag.Boss;
                break;
            case CSDataLibrary.JOB_TYPE.Etc:
            nTargetFlags = (int)JobFlag.Etc;
                break;
        }
		if ( leaderIdx ==1){
			return ((0 == (JobFlags & nTargetFlags)) == false);
		}
		else if(leaderIdx ==2){
			return (( 0 == (JobFlag2 & nTargetFlags)) == false);
		}

		return false;
	}

	/// <summary>
	/// Same bit test as IsJob, applied to the property mask of slot leaderIdx; with the default -1,
	/// every listed property passes.
	/// </summary>
	public bool IsProperty(CSDataLibrary.PROPERTY_TYPE type, int leaderIdx)
	{
		int nTargetFlags = 0;

		switch (type)
		{
			case CSDataLibrary.PROPERTY_TYPE.Fire:
			nTargetFlags = (int)PropertyTypeFlag.Fire;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Water:
			nTargetFlags = (int)PropertyTypeFlag.Water;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Forest:
			nTargetFlags = (int)PropertyTypeFlag.Forest;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Light:
			nTargetFlags = (int)PropertyTypeFlag.Light;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Dark:
			nTargetFlags = (int)PropertyTypeFlag.Dark;
				break;
		}
		if ( leaderIdx == 1){
			return (( 0 == (PropertyFlags & nTargetFlags)) == false);
		}
		else if ( leaderIdx == 2){
			return (( 0 == (PropertyFlags2 & nTargetFlags)) == false);
		}
		return false;

	}


	/// <summary>
	/// A member qualifies only when both its job bit and its property bit are set in the chosen
	/// slot's masks.
	/// </summary>
	public bool IsTarget(PlayerController member, int leaderIdx)
	{
		// 직업/계열 플래그 체크..
		if (!IsJob(member.characterInfo.Job, leaderIdx))
			return false;

		if (!IsProperty(member.characterInfo.Type,leaderIdx))
			return false;

		return true;
	}

	/// <summary>
	/// Adds this leader's bonus for one member into outSkillInfo, or attaches a modifier for types
	/// that have no accumulator field.
	/// </summary>
	public void Apply(PlayerController member, ApplyLeaderSkillInfo outSkillInfo, WORLD_TYPE curType)
	{
		// The block below only writes a log line and changes no state.
		if (!CHGlobalSettings.Instance().ARENA_AUTOMODE)
		{
			Battle InBattle = UtilFunctions.GetBattleScript();
			if (applied2xMode == false)
			{
				if (InBattle != null && InBattle.ArenaMode && CompareTag("Monster"))
				{
					bool isHallOfArenaBattle = HallOfArenaScript.BattleMode && (InBattle.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE);
					if (isHallOfArenaBattle)
					{
						Debug.Log("in HallOfArenaBattle");
					}
				}
			}
		}

		Debug.Log(string.Format("Leader {0} to {1}: {2}",  name, member.name, Amount));
		// Slot 2 takes precedence: when World2 applies to curType, slot 1 is not considered even
		// if World also matches.
		if (AddStatus_WorldType.IsApplyWorld(World2, curType))
		{
			LeaderApplyIndex = 2;

			// A rejected member gets nothing from either slot.
			if (!IsTarget(member, LeaderApplyIndex))
				return;

			// Amounts are summed, so repeated calls with the same outSkillInfo stack.
			// ApplyLeaderSkillInfo.Apply later reads ATK, Def, HP and AtkSpeed as fractions of the
			// member's stats.
			switch (Type2)
			{
				case LeaderType.AttackPointUp:
					outSkillInfo.ATK += Amount2;
					break;
				case LeaderType.AttackSpeedUp:
					outSkillInfo.AtkSpeed += Amount2;
					break;
				case LeaderType.CriticalDamageUp:
					outSkillInfo.CriDmg += Amount2;
					break;
				case LeaderType.CriticalUp:
					outSkillInfo.Cri += Amount2;
					break;
				case LeaderType.DefPointUp:
					outSkillInfo.Def += Amount2;
					break;
				case LeaderType.HitRateUp:
					outSkillInfo.HitRate += Amount2;
					break;
				case LeaderType.HPMaximumUp:
					outSkillInfo.HP += Amount2;
					break;
				case LeaderType.MoveSpeedUp:
					outSkillInfo.MoveSpeed += Amount2;
					break;
				case LeaderType.ResistUp:
					outSkillInfo.Resist += Amount2;
					break;
				default:
					{
						// CreateModifier(float) switches on Type2, so a second-slot TakeHealUp
						// produces a modifier whatever the first slot's Type is.
						Modifier modifier = CreateModifier(Amount2);
						if (modifier != null)
						{
							member.AddModifier(modifier);
						}
					}
					break;
			}
		}
		else if (AddStatus_WorldType.IsApplyWorld(World, curType))
		{
			LeaderApplyIndex = 1;

			if (!IsTarget(member, LeaderApplyIndex))
				return;

	    	switch (Type)
	    	{
	    		case LeaderType.AttackPointUp:
					outSkillInfo.ATK += Amount;
					break;
	    		case LeaderType.AttackSpeedUp:
					outSkillInfo.AtkSpeed += Amount;
					break;
	    		case LeaderType.CriticalDamageUp:
					outSkillInfo.CriDmg += Amount;
					break;
	    		case LeaderType.CriticalUp:
					outSkillInfo.Cri += Amount;
					break;
	    		case LeaderType.DefPointUp:
					outSkillInfo.Def += Amount;
					break;
	    		case LeaderType.HitRateUp:
					outSkillInfo.HitRate += Amount;
					break;
	    		case LeaderType.HPMaximumUp:
	    			outSkillInfo.HP += Amount;
					break;
	    		case LeaderType.MoveSpeedUp:
					outSkillInfo.MoveSpeed += Amount;
					break;
	    		case LeaderType.ResistUp:
					outSkillInfo.Resist += Amount;
					break;
	    		// TakeHealUp has no accumulator field, so it becomes a Mod_TakeHealUp on the
	    		// member; None yields null and nothing is added.
	    		default:
					{
						Modifier modifier = CreateModifier();
						if (modifier != null)
						{
	    					member.AddModifier(modifier);
						}
					}
	    			break;
	    	}
		}
		else
		{
			// Neither world matched, so no bonus is applied.
			LeaderApplyIndex = 0;
		}
	}

	/// <summary>
	/// Static counterpart of Apply for a caller that already knows the type and amount; no world or
	/// target checks are made here. TakeHealUp attaches a modifier directly, and None leaves
	/// everything unchanged.
	/// </summary>
	public static void ApplyLeaderBuff(PlayerController member, ApplyLeaderSkillInfo outSkillInfo, LeaderType _type, float _amount)
	{	
        switch (_type)
		{
			case LeaderType.AttackPointUp:
				outSkillInfo.ATK += _amount;
				break;
			case LeaderType.AttackSpeedUp:
				outSkillInfo.AtkSpeed += _amount;
				break;
			case LeaderType.CriticalDamageUp:
				outSkillInfo.CriDmg += _amount;
				break;
			case LeaderType.CriticalUp:
				outSkillInfo.Cri += _amount;
				break;
			case LeaderType.DefPointUp:
				outSkillInfo.Def += _amount;
				break;
			case LeaderType.HitRateUp:
				outSkillInfo.HitRate += _amount;
				break;
			case LeaderType.HPMaximumUp:
				outSkillInfo.HP += _amount;
				break;
			case LeaderType.MoveSpeedUp:
				outSkillInfo.MoveSpeed += _amount;
				break;
			case LeaderType.ResistUp:
				outSkillInfo.Resist += _amount;
				break;
            case LeaderType.TakeHealUp:
                {
                    Mod_TakeHealUp mod = new Mod_TakeHealUp(_amount);
                    if (mod != null)
                    {
                        member.AddModifier(mod);
                    }
                }
                break;
		}
	}

	/// <summary>
	/// Static form of IsJob that tests a supplied mask instead of a slot field. Example: mask 17
	/// (Healer|Tanker) tested with Tanker gives 17 &amp; 16 = 16, so the result is true.
	/// </summary>
	public static bool IsJobCheck(CSDataLibrary.JOB_TYPE type, int _JobFlags)
	{
		int nTargetFlags = 0;

		switch (type)
		{
			case CSDataLibrary.JOB_TYPE.Healer:
			nTargetFlags = (int)JobFlag.Healer;
				break;
			case CSDataLibrary.JOB_TYPE.Ranged:
			nTargetFlags = (int)JobFlag.Ranged;
				break;
			case CSDataLibrary.JOB_TYPE.Support:
			nTargetFlags = (int)JobFlag.Support;
				break;
			case CSDataLibrary.JOB_TYPE.Melee:
			nTargetFlags = (int)JobFlag.Melee;
				break;
			case CSDataLibrary.JOB_TYPE.Tanker:
			nTargetFlags = (int)JobFlag.Tanker;
				break;
			case CSDataLibrary.JOB_TYPE.Boss:
			nTargetFlags = (int)JobFlag.Boss;
                break;
			case CSDataLibrary.JOB_TYPE.Etc:
			nTargetFlags = (int)JobFlag.Etc;
                break;
        }

		return ((0 == (_JobFlags & nTargetFlags)) == false);
	}

	/// <summary>
	/// Static form of IsProperty against a supplied mask; an unlisted property maps to 0 and gives
	/// false.
	/// </summary>
	public static bool IsPropertyCheck(CSDataLibrary.PROPERTY_TYPE type, int _PropertyFlags)
	{
		int nTargetFlags = 0;

		switch (type)
		{
			case CSDataLibrary.PROPERTY_TYPE.Fire:
			nTargetFlags = (int)PropertyTypeFlag.Fire;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Water:
			nTargetFlags = (int)PropertyTypeFlag.Water;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Forest:
			nTargetFlags = (int)PropertyTypeFlag.Forest;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Light:
			nTargetFlags = (int)PropertyTypeFlag.Light;
				break;
			case CSDataLibrary.PROPERTY_TYPE.Dark:
			nTargetFlags = (int)PropertyTypeFlag.Dark;
				break;
		}

		return ((0 == (_PropertyFlags & nTargetFlags)) == false);
	}

	/// <summary>
	/// Only TakeHealUp produces a modifier; every other Type returns null, which Apply treats as
	/// nothing to add.
	/// </summary>
	protected Modifier CreateModifier()
	{
		switch (Type)
		{
			case LeaderType.TakeHealUp: return new Mod_TakeHealUp(Amount);
		}
		
		return null;
	}

	protected Modifier CreateModifier(float _value)
	{
		switch (Type2)
		{
			case LeaderType.TakeHealUp: return new Mod_TakeHealUp(_value);
		}

		return null;
	}

    /// <summary>
    /// Overwrites public fields named by the data.Params keys with their string values, converted
    /// to each field's type. Keys that match no field are skipped. A conversion error is logged,
    /// that field keeps its old value, and the remaining pairs are still processed.
    /// </summary>
    public virtual void ApplySkillData(CSDataLibrary.CHeroSkillLevelData data)
	{
        if (data != null && data.Params != null)
		{
			// GetType returns the runtime type, so a subclass's own fields can be set as well.
			System.Type klass = this.GetType();

            foreach (CSDataLibrary.KeyValuePairString p in data.Params)
			{
				System.Reflection.FieldInfo field = klass.GetField(p.Key);

				if (field == null)
					continue;

				if (field.IsPrivate)
					continue;
				
				try
				{
					object value = null;

					// Flag values are colon-separated 0/1 digits in the order Healer, Ranged,
					// Support, Melee, Tanker; for example, '1:0:1:0:0' gives 1|4 = 5. A string
					// with fewer than five parts throws IndexOutOfRangeException, which the catch
					// logs. The Boss and Etc bits are never set from this string.
					if (field.Name == "JobFlags" || field.Name == "JobFlag2")
					{
						string[] FlagList = p.Value.Split(':');

						int JobFlag = 0;
						if (FlagList[0] == "1")
							JobFlag |= (int)LeaderScript.JobFlag.Healer;
						if (FlagList[1] == "1")
							JobFlag |= (int)LeaderScript.JobFlag.Ranged;
						if (FlagList[2] == "1")
							JobFlag |= (int)LeaderScript.JobFlag.Support;
						if (FlagList[3] == "1")
							JobFlag |= (int)LeaderScript.JobFlag.Melee;
						if (FlagList[4] == "1")
							JobFlag |= (int)LeaderScript.JobFlag.Tanker;
						value = JobFlag;
					}
					else if (field.Name == "PropertyFlags" || field.Name == "PropertyFlags2")
					{
						// Same format for properties, in the order Fire, Water, Forest, Light,
						// Dark; for example, '0:0:0:1:1' gives 8|16 = 24.
						string[] FlagList = p.Value.Split(':');

						int PropertyFlag = 0;
						if (FlagList[0] == "1")
							PropertyFlag |= (int)LeaderScript.PropertyTypeFlag.Fire;
						if (FlagList[1] == "1")
							PropertyFlag |= (int)LeaderScript.PropertyTypeFlag.Water;
						if (FlagList[2] == "1")
							PropertyFlag |= (int)LeaderScript.PropertyTypeFlag.Forest;
						if (FlagList[3] == "1")
							PropertyFlag |= (int)LeaderScript.PropertyTypeFlag.Light;
						if (FlagList[4] == "1")
							PropertyFlag |= (int)LeaderScript.PropertyTypeFlag.Dark;

						value = PropertyFlag;
					}
					else if (field.FieldType.IsEnum)
					{
						// Enum names are matched ignoring case, so 'attackpointup' parses as
						// LeaderType.AttackPointUp.
						value = System.Enum.Parse(field.FieldType, p.Value, true);
					}
					else
					{
						// Numbers, strings and bools go through Convert.ChangeType, which throws
						// on text that can't be converted.
						value = System.Convert.ChangeType(p.Value, field.FieldType);
					}

					field.SetValue(this, value);
				}
				catch (System.Exception e)
				{
					Debug.LogError(string.Format("{0}: {1} = '{2}' Casting error. {3}", gameObject.name, p.Key, p.Value, e.ToString()));
				}
			}
		}
	}

	/// <summary>
	/// Accumulator filled by Apply and ApplyLeaderBuff; each field starts at 0 and changes only by
	/// addition.
	/// </summary>
	public class ApplyLeaderSkillInfo
	{
		public float ATK;
		public float AtkSpeed;
		public float CriDmg;
		public float Cri;
		public float Def;
		public float HitRate;
		public float HP;
		public float MoveSpeed;
		public float Resist;

		/// <summary>
		/// ATK, DEF, HP and AtkSpeed grow by the stored fraction of the member's current value,
		/// while the rates are added as they are. Example: ATK 200 with an ATK fraction of 0.1 adds
		/// RoundToInt(20) = 20. The HP fraction applies to both current and maximum HP, so 0.1
		/// turns 500/1000 into 550/1100. Calling this twice applies the bonus again, on the already
		/// raised values.
		/// </summary>
		public void Apply(PlayerController member)
		{
			member.characterInfo.ATK += Mathf.RoundToInt(member.characterInfo.ATK * ATK);
			member.characterInfo.AtkSpeed += member.characterInfo.AtkSpeed * AtkSpeed;
			member.characterInfo.CriDmgRate += CriDmg;
			member.characterInfo.CriRate += Cri;
			member.characterInfo.DEF += Mathf.RoundToInt(member.characterInfo.DEF * Def);
			member.characterInfo.AccuracyRate += HitRate;
			member.characterInfo.HP += Mathf.RoundToInt(member.characterInfo.HP * HP);
			member.characterInfo.HPMaximum += Mathf.RoundToInt(member.characterInfo.HPMaximum * HP);
			member.characterInfo.MoveSpeed += MoveSpeed;
			member.characterInfo.ResistRate += Resist;
		}
	}
}

/// <summary>
/// Raises the attack point by a fraction: 120 with amount 0.25 gives 120 + 30 = 150.
/// </summary>
public class Mod_AttackPointUp : Modifier
{
    float	amount;

    public Mod_AttackPointUp(float inAmount)
    {
        amount = inAmount;
    }

    public override int AttackPoint(PlayerController PC, int inAttackPoint)
    {
        return inAttackPoint + Mathf.RoundToInt(inAttackPoint * amount);
    }
}

/// <summary>
/// Raises defense by a fraction of the incoming value, rounded to the nearest int.
/// </summary>
public class Mod_DefPointUp : Modifier
{
    float	amount;

    public Mod_DefPointUp(float inAmount)
    {
        amount = inAmount;
    }

    public override int DefAmount(PlayerController PC, int inDEF)
    {
        return inDEF + Mathf.RoundToInt(inDEF * amount);
    }
}

/// <summary>
/// Adds amount straight to the critical rate rather than scaling it.
/// </summary>
public class Mod_CriticalUp : Modifier
{
    float	amount;

    public Mod_CriticalUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float CriticalRate(PlayerController PC, float inCriticalRate)
    {
        return inCriticalRate + amount;
    }
}

/// <summary>
/// Scales the critical point by amount; for example, 200 with 0.5 gives 300.
/// </summary>
public class Mod_CriticalDamageUp : Modifier
{
    float	amount;

    public Mod_CriticalDamageUp(float inAmount)
    {
        amount = inAmount;
    }

    public override int CriticalPoint(PlayerController PC, int inCritical)
    {
        return inCritical + Mathf.RoundToInt(inCritical * amount);
    }
}

/// <summary>
/// Raises heals received by the fraction amount; Apply and ApplyLeaderBuff attach this modifier for
/// TakeHealUp.
/// </summary>
public class Mod_TakeHealUp : Modifier
{
    float	amount;

    public Mod_TakeHealUp(float inAmount)
    {
        amount = inAmount;
    }

    public override int HealAmount(PlayerController PC, int inHeal)
    {
        return inHeal + Mathf.RoundToInt(inHeal * amount);
    }
}

/// <summary>
/// Scales resistance by 1 + amount with no clamp, unlike Mod_PhysResist, which adds and clamps to
/// 0..1.
/// </summary>
public class Mod_ResistUp : Modifier
{
    float	amount;

    public Mod_ResistUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float PhysResist(PlayerController PC, float inResist)
    {
        return inResist + inResist * amount;
    }
}

/// <summary>
/// Adds amount to the hit rate directly.
/// </summary>
public class Mod_HitRateUp : Modifier
{
    float	amount;

    public Mod_HitRateUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float HitRate(PlayerController PC, float inHitRate)
    {
        return inHitRate + amount;
    }
}

/// <summary>
/// Multiplies attack speed by 1 + amount; for example, 1.2 with 0.5 gives 1.8.
/// </summary>
public class Mod_AttackSpeedUp : Modifier
{
    float	amount;

    public Mod_AttackSpeedUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float AttackSpeed(PlayerController PC, float inAttackSpeed)
    {
        return inAttackSpeed + inAttackSpeed * amount;
    }
}

/// <summary>
/// Multiplies run speed by 1 + amount.
/// </summary>
public class Mod_MoveSpeedUp : Modifier
{
    float	amount;

    public Mod_MoveSpeedUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float RunSpeed(PlayerController PC, float inRunSpeed)
    {
        return inRunSpeed + inRunSpeed * amount;
    }
}

/// <summary>
/// Adds amount to the critical rate, using the same arithmetic as Mod_CriticalUp.
/// </summary>
public class Mod_CriticalRateUp : Modifier
{
    float amount;

    public Mod_CriticalRateUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float CriticalRate(PlayerController PC, float inCriticalRate)
    {
        return inCriticalRate + amount;
    }
}

/// <summary>
/// Raises the damage of each outgoing hit by a fraction; 80 damage with 0.25 becomes 100.
/// </summary>
public class Mod_AttackUp : Modifier
{
    float amount;

    public Mod_AttackUp(float inAmount)
    {
        amount = inAmount;
    }

    public override HitInfo Attack(PlayerController PC, HitInfo inHitInfo)
    {
		inHitInfo.Damage += Mathf.RoundToInt(inHitInfo.Damage * amount);
        return inHitInfo;
    }
}

/// <summary>
/// Adds a share of the owner's DefPoint to attack; for example, DefPoint 150 with 0.5 adds 75.
/// </summary>
public class Mod_AttackPointUpPerDefPoint : Modifier
{
    float Amount;

    public Mod_AttackPointUpPerDefPoint(float inAmount)
    {
        Amount = inAmount;
    }

    public override int AttackPoint(PlayerController PC, int inAttackPoint)
    {
        return inAttackPoint + Mathf.RoundToInt(PC.DefPoint * Amount);
    }
}

/// <summary>
/// Picks a defense multiplier from HP bands, reading both arrays in parallel up to the shorter
/// length.
/// </summary>
public class Mod_DefPointUpPerHP : Modifier
{
	float[]	PerHPList;
	float[] DefUpAmount;

	public Mod_DefPointUpPerHP(float[] inPerHPList, float[] inDefUpAmount)
	{
		PerHPList = inPerHPList;
		DefUpAmount = inDefUpAmount;
	}

	/// <summary>
	/// Walks PerHPList in order and keeps the last DefUpAmount whose threshold is at or below
	/// HPRate, stopping at the first threshold above it. With thresholds {0.3, 0.6}, amounts {1.2,
	/// 1.5} and HPRate 0.5, the result is 1.2. If HPRate is below every threshold, or either array
	/// is null, the multiplier stays 1.0. The chosen value multiplies DEF rather than adding to it.
	/// </summary>
	public override int DefAmount(PlayerController PC, int inDEF)
	{
        float	Amount = 1.0f;
		if (PerHPList != null && DefUpAmount != null)
		{
            for (int i = 0; i < PerHPList.Length && i < DefUpAmount.Length; i++)
			{
				if (PC.HPRate < PerHPList[i])
					break;
				Amount = DefUpAmount[i];
			}
		}
        inDEF = Mathf.RoundToInt(inDEF * Amount);
        return inDEF;
    }
}

/// <summary>
/// Multiplies SP by amount outright, so 1.0 leaves it unchanged and 0 removes it.
/// </summary>
public class Mod_SPAmountUp : Modifier
{
    float amount;

    public Mod_SPAmountUp(float inAmount)
    {
        amount = inAmount;
    }

    public override float SpAmount(PlayerController PC, float inSP)
    {
		inSP *= amount;
        return inSP;
    }
}

public class Mod_AttackPointPerEnemyHP : Modifier
{
    float[]	PerCost;
	float[]	AmountList;

	public Mod_AttackPointPerEnemyHP(float[] inPerCost, float[] inAmountList)
    {
        PerCost = inPerCost;
		AmountList = inAmountList;
	}

    /// <summary>
    /// Same band lookup as Mod_DefPointUpPerHP, but on the victim's HPRate and multiplying damage;
    /// a hit without a victim passes through unchanged.
    /// </summary>
    public override HitInfo Attack(PlayerController PC, HitInfo inHitInfo)
	{

		if (inHitInfo.Victim)
		{
            float	Amount = 1.0f;
            if (PerCost != null && AmountList != null)
			{
                for (int i = 0; i < PerCost.Length && i < AmountList.Length; i++)
				{
					if (inHitInfo.Victim.HPRate < PerCost[i])
						break;
					Amount = AmountList[i];
				}
			}
			
			inHitInfo.Damage = Mathf.RoundToInt(inHitInfo.Damage * Amount);
		}

		return inHitInfo;
    }
}

/// <summary>
/// With chance Rate, notifies Owner through OnDefense, multiplies Damage by DamageMultiply, hides
/// the hit effect and sets Accuracy to 0. DamageMultiply defaults to 0, which makes Damage 0.
/// </summary>
public class Mod_Defense : Modifier
{
    GameObject	Owner;
    float 		Rate;
	float		DamageMultiply;

	public Mod_Defense(GameObject inOwner, float inRate, float inDamageMultiply = 0)
    {
        Owner = inOwner;
        Rate = inRate;
		DamageMultiply = inDamageMultiply;
	}

    public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		if (UtilFunctions.GetRand() <= Rate)
		{
			if (Owner)
			{
				Owner.SendMessage("OnDefense", inHitInfo, SendMessageOptions.DontRequireReceiver);
			}

			inHitInfo.Damage = Mathf.RoundToInt(inHitInfo.Damage * DamageMultiply);
			inHitInfo.bUseHitEffect = false;
			inHitInfo.Accuracy = 0;
		}

		return inHitInfo;
    }
}

/// <summary>
/// Cancels a hit whose Damage alone would take HP to 0 or below, then sends OnInvisible with the
/// duration. lastTime starts at 0 and is pushed to now + coolTime, so another trigger needs
/// Time.time to pass that point. FixedDamage is zeroed but not counted in the lethality check.
/// </summary>
public class Mod_CloakingWhenEmergency : Modifier
{
    float duration;
    float coolTime;
    float lastTime;

    public Mod_CloakingWhenEmergency(float inDuration, float inCoolTime)
    {
		duration = inDuration;
		coolTime = inCoolTime;
    }

    public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
    {
        if (PC.characterInfo.HP <= inHitInfo.Damage && lastTime < Time.time)
		{
			inHitInfo.bUseHitEffect = false;
			inHitInfo.Damage = 0;
			inHitInfo.FixedDamage = 0;
			inHitInfo.Accuracy = 0;
			lastTime = Time.time + coolTime;

			PC.SendMessage("OnInvisible", duration, SendMessageOptions.DontRequireReceiver);
		}

        return inHitInfo;
    }
}

/// <summary>
/// Adds amount and clamps the result to 0..1; for example, 0.8 + 0.3 gives 1.
/// </summary>
public class Mod_PhysResist : Modifier
{
    float	amount;

    public Mod_PhysResist(float inAmount)
    {
        amount = inAmount;
    }

    public override float PhysResist(PlayerController PC, float inResist)
    {
		inResist = Mathf.Clamp01(inResist + amount);
        return inResist;
    }
}

/// <summary>
/// Forces a critical at 1.5x damage on the first attack only, so 100 becomes 150. bUsed leaves
/// every later attack untouched for the life of this instance.
/// </summary>
public class Mod_SkillAttackCritical : Modifier
{
    public Mod_SkillAttackCritical()
    {
    }

    bool	bUsed = false;
    public override HitInfo Attack(PlayerController PC, HitInfo inHitInfo)
    {
        if (!bUsed)
        {
            inHitInfo.bCritical = true;

            inHitInfo.Damage = Mathf.RoundToInt(inHitInfo.Damage * 1.5f);

            bUsed = true;
        }

        return inHitInfo;
    }
}

public class Mod_AttackAddStatus : Modifier
{
    PassiveScript Owner;

    public Mod_AttackAddStatus(PassiveScript inOwner)
    {
        Owner = inOwner;
    }

    /// <summary>
    /// Only a normal attack that wins the roll against AttackAddStatusRate can change the hit's
    /// type. Only Crush and FlyDamage are handled, and each scales Power by AttackAddStatusAmount.
    /// </summary>
    public override HitInfo Attack(PlayerController PC, HitInfo inHitInfo)
    {
        if (inHitInfo.bSkill == false && UtilFunctions.GetRand() <= Owner.AttackAddStatusRate)
        {
			// 도발걸린 상태면 리턴
			if (PC.Status[Skill.EffectType.Charmed].isActive)
				return inHitInfo;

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

        return inHitInfo;
	}
}

/// <summary>
/// Reacts when a hit or damage would drop the owner to the Owner.Amount share of HPMaximum; for
/// example, 1000 * 0.2 gives a threshold of 200.
/// </summary>
public class Mod_BarelyDeathAddStatus : Modifier
{
    PassiveScript Owner;
    bool bDid = false;

    public Mod_BarelyDeathAddStatus(PassiveScript inOwner)
	{
		Owner = inOwner;
	}

    /// <summary>
    /// The damage checked here includes FixedDamage. This branch runs while bDid is false, or again
    /// whenever Owner.bAfterEffectIE is set.
    /// </summary>
    public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
    {
        int HPMax = Mathf.RoundToInt(PC.characterInfo.HPMaximum * Owner.Amount);
        int Damage = inHitInfo.Damage + inHitInfo.FixedDamage;
        if (!bDid || (bDid == true && Owner.bAfterEffectIE)) // 이펙트가 나오는 경우
        {
            if (PC.HP - Damage <= HPMax)
            {
                // This branch clears bAfterEffectIE and applies the status and skill effects to
                // both the owner and the attacker; it does not set bDid.
                if (Owner.bAfterEffectIE)
                {
                    Owner.bAfterEffectIE = false;

                    Skill.AddStatusEffect(PC, PC, 1, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                    Skill.AddStatusEffect(PC, inHitInfo.Attacker, 1, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                    Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                    Skill.AddSkillEffect(PC, null, inHitInfo.Attacker, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                    Owner.DoEffect();
                }
                else // 데미지 먹음
                {
                    // 쉴드, 쉴드대미지공유, 뒤틀림, 도발중이면 무효
                    bool bFalse = false;
                    bFalse |= PC.Status[Skill.EffectType.Invincibility].isActive;
                    bFalse |= PC.Status[Skill.EffectType.Shield].isActive;
                    bFalse |= PC.Status[Skill.EffectType.ExchangeDamage].isActive;
                    bFalse |= PC.Status[Skill.EffectType.Charmed].isActive;

                    // Invincibility, Shield, ExchangeDamage or Charmed suppresses the reaction
                    // without setting bDid, so a later hit can still trigger it.
                    if (!bFalse)
                    {
                        // A lethal hit applies the same effects as above to both sides, while a
                        // surviving hit calls AfterAddStatusEffect with bDie false instead. Either
                        // way, bDid then blocks this branch unless bAfterEffectIE is set again.
                        bool bDie = PC.HP - Damage <= 0 ? true : false;

                        if (bDie)
                        {
							Skill.AddStatusEffect(PC, PC, 1, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

							Skill.AddStatusEffect(PC, inHitInfo.Attacker, 1, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

							Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

							Skill.AddSkillEffect(PC, null, inHitInfo.Attacker, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                            Owner.DoEffect();
                        }
                        else 
                        {
                            Owner.AfterAddStatusEffect(bDie, inHitInfo.Attacker);
                        }

                        bDid = true;
                    }
                }
            }
        }
        return inHitInfo;
    }

    /// <summary>
    /// Unless the owner is Charmed, the first damage that reaches the threshold is cancelled to 0
    /// and only the owner receives the status and skill effect. Setting bDid then blocks both this
    /// path and the non-effect path of OnHit.
    /// </summary>
    public override int Damage(PlayerController PC, int inDamage)
    {
        bool bFalse = false;
        bFalse |= PC.Status[Skill.EffectType.Charmed].isActive;

        int HPMax = Mathf.RoundToInt(PC.characterInfo.HPMaximum * Owner.Amount);
        if (!bFalse)
        {
            // 모든 데미지에 대해서만 체크
            if (!bDid && PC.HP - inDamage <= HPMax)
            {
                Skill.AddStatusEffect(PC, PC, 1, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, Owner.AttackAddStatus, Owner.AttackAddStatusRate, Owner.AttackAddStatusAmount, Owner.AttackAddStatusDuration);

                inDamage = 0;

                bDid = true;

                Owner.DoEffect();
            }
        }
        return inDamage;
    }
}
