/*
 * Sets up one passive skill on a character and applies it at the right time. Initialize reads the
 * configured Type and does one of three things: it raises stats once from a count of matching
 * allies, it sets an immunity bit, or it attaches a modifier object that holds this component.
 * FixedUpdate runs one-shot work after the battle starts, guarded by bDid and bInit.
 * OnVictimDamage and OnHealTarget apply the configured status when a hit or a heal happens.
 * ApplySkillData overwrites public fields by reflection, so its values reach Initialize only if it
 * runs first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using CSDataLibrary;

public class PassiveScript : MonoBehaviour
{
	public enum FIXED_SKILLNO { PASSIVE = 101 }

	/// <summary>
	/// Chooses which trait another ally must share with this character to count toward a Kinship_*
	/// bonus.
	/// </summary>
	public enum KinshipType
	{
		None,
		Kinship,		
		Property,	// 属性
		Job,		
	}

	/// <summary>
	/// The Kinship_* values are stat bonuses scaled by the matching ally count in Initialize. The
	/// other values attach modifiers or act in FixedUpdate and the message handlers.
	/// </summary>
	public enum PassiveType
	{
		None,
		Kinship_AttackPointUp,
		Kinship_DefPointUp,
		Kinship_HPMaximumUp,
		Kinship_CriticalUp,
		Kinship_CriticalDamageUp,
		Kinship_TakeHealUp,
		Kinship_ResistUp,
		Kinship_HitRateUp,
		Kinship_AttackSpeedUp,
		Kinship_MoveSpeedUp,
		Strongman,
		Attack_AddStatus,
		BarelyDeath_AddStatus,
		Hit_AddStatus,
		BarelyDeath_AddStatusAll,
		ArenaDef_StartSkillQuickly,
		Heal_AddStatusSelf,
		Stack_CountDamage,
		Attack_AddStatusAll,
		Hit_AddStatusAll,
		Stack_CountDamageAll,
		Hit_NotCritical,
		Quickly_AddStatusAll,
	}
		
	public Texture2D Icon;
	public PassiveType Type;
	/// <summary>
	/// For Kinship_* types this is the bonus per matching ally. For ArenaDef_StartSkillQuickly it
	/// is rounded to a skill slot number.
	/// </summary>
	public float Amount;
	public KinshipType Kinship;
	public int Level = 1;
	public Skill.EffectType AttackAddStatus;		// 공격시 부여할 상태효과
	public float AttackAddStatusRate = 1.0f;		// 부여 확률
	public float AttackAddStatusAmount = 1.0f;		// 상태효과의 부여 양(감소값 or 증가값)
	public float AttackAddStatusDuration = 5.0f;	// 상태효과의 지속 시간
	public GameObject Effect;						// 발동시 이펙트
	/// <summary>
	/// One-shot switch: when set, the next hit on an enemy applies the attack status even if Type
	/// is not an attack type, and the switch then clears itself.
	/// </summary>
	public bool isAttack_AddStatus = false;
	/// <summary>
	/// Raised by AddStatusEffectIE before it waits a frame. Clearing it during that frame cancels
	/// the delayed effects.
	/// </summary>
	[System.NonSerialized]
	public bool		bAfterEffectIE = false;
	
	//----------------------------------------------------------------------
	public PlayerController	PC
	{
		get; set;
	}
	
	/// <summary>
	/// Looks up the passive skill entry by the owning character's number on every call. Nothing is
	/// cached.
	/// </summary>
	public string GetName()
	{		
		PlayerController pc = GetComponent<PlayerController>();
	    GameDataTable.CSkillDesc descT = GameDataTable.Instance().GetPassiveSkill(pc.characterInfo.No);
		return descT.GetSkillName();
	}
	
	public string GetDesc()
	{
		PlayerController pc = GetComponent<PlayerController>();
		GameDataTable.CSkillDesc descT = GameDataTable.Instance().GetPassiveSkill(pc.characterInfo.No);
		return descT.GetSkillDesc(Level, true);
	}
	
	void Awake()
	{
		PC = GetComponent<PlayerController>();		
	}

	/// <summary>
	/// While bDid is false, FixedUpdate retries its one-shot work on every physics step. bInit is
	/// raised only by Initialize for Quickly_AddStatusAll, so that type waits for Initialize before
	/// acting.
	/// </summary>
	bool bInit;
	bool bDid;
	
	/// <summary>
	/// A PartyIndex above 0 reads counts stored in the battle info for that party. The default 0
	/// counts living allies found in the scene.
	/// </summary>
	public virtual void Initialize(int PartyIndex = 0)
	{
		switch(Type)
		{
		case PassiveType.Kinship_AttackPointUp: 
		case PassiveType.Kinship_DefPointUp: 
		case PassiveType.Kinship_HPMaximumUp: 
		case PassiveType.Kinship_CriticalUp: 
		case PassiveType.Kinship_CriticalDamageUp: 
		case PassiveType.Kinship_TakeHealUp: 
		case PassiveType.Kinship_ResistUp: 
		case PassiveType.Kinship_HitRateUp: 
		case PassiveType.Kinship_AttackSpeedUp: 
		case PassiveType.Kinship_MoveSpeedUp: 
			{
				// Example: Amount 0.05 with 3 matches gives amount 0.15, so ATK 200 becomes 200 +
				// RoundToInt(30) = 230.
				int KinshipCount = 0;
				
				if (PartyIndex > 0) 
				{
					// If the party has no entry or its passive info is null, KinshipCount stays 0
					// and no bonus applies.
					EnterBattleInfo info = UtilFunctions.GetBattleInfo();
					if (info.partyBuffInfo != null && info.partyBuffInfo.ContainsKey(PartyIndex))
					{
						EnterBattleInfo.PartyPassiveInfo partyBuffInfo = info.partyBuffInfo[PartyIndex].passiveInfo;
						if (partyBuffInfo != null)
						{
							// With None the counts stored under every kinship key are summed.
							if (Kinship == KinshipType.None) 
							{
								List<int> keys = new List<int>(partyBuffInfo.dicKinship.Keys);
								int iCount = keys.Count;
								for (int i = 0; i < iCount; i++)
								{
									KinshipCount += partyBuffInfo.dicKinship[keys[i]];
								}
							}
							else if (Kinship == KinshipType.Kinship)
							{
								// A missing key for this character's own kinship leaves the count
								// at 0. The Property and Job branches below work the same way with
								// their own tables.
								if (partyBuffInfo.dicKinship.ContainsKey(PC.characterInfo.Kinship))
								{
									KinshipCount = partyBuffInfo.dicKinship[PC.characterInfo.Kinship];
								}
							}
							else if (Kinship == KinshipType.Property)
							{
								if (partyBuffInfo.dicProp.ContainsKey(PC.characterInfo.Type))
								{
									KinshipCount = partyBuffInfo.dicProp[PC.characterInfo.Type];
								}
							}
							else if (Kinship == KinshipType.Job)
							{
								if (partyBuffInfo.dicJob.ContainsKey(PC.characterInfo.Job))
								{
									KinshipCount = partyBuffInfo.dicJob[PC.characterInfo.Job];
								}
							}
						}
					}
				}
				else 
				{
					UtilFunctions.GetPlayers(null);
					// Allies are the objects that share this character's member tag. The loop
					// skips this object, null slots and dead members, so only other living allies
					// count.
					GameObject[] players = UtilFunctions.GetPlayers(PC.MemberTag);
					
					for (int i = 0; i < players.Length; i++)
					{
						if (this.gameObject == players[i] || players[i] == null)
						{
							continue;
						}
		
						PlayerController pc = players[i].GetComponent<PlayerController>();
						if (pc == null || pc.IsDead)
						{
							continue;
						}
						
						switch(Kinship)
						{
						// None counts every other living ally, whatever their traits.
						case KinshipType.None: KinshipCount++; break;
						case KinshipType.Kinship: if (PC.characterInfo.Kinship == pc.characterInfo.Kinship) KinshipCount++; break;
						case KinshipType.Property: if (PC.characterInfo.Type == pc.characterInfo.Type) KinshipCount++; break;
						case KinshipType.Job: if (PC.characterInfo.Job == pc.characterInfo.Job) KinshipCount++; break;
						}
					}
				}
			
				UnityEngine.Debug.Log("Passive: "+KinshipCount);
				// With no matches nothing changes, so a character with no matching allies gets no
				// bonus.
				if (0 < KinshipCount)
				{
					UnityEngine.Debug.Log(string.Format("[PassiveScript] {0}: KinshipCount {1}", name, KinshipCount));
		
					float amount = Amount * KinshipCount;
					
					Modifier modifier = null;
					switch(Type)
					{
					// ATK and DEF grow by a rounded fraction of their current value, so a second
					// Initialize compounds the bonus: 230 becomes 230 + RoundToInt(34.5).
					case PassiveType.Kinship_AttackPointUp: PC.characterInfo.ATK += Mathf.RoundToInt(PC.characterInfo.ATK * amount); break;
					case PassiveType.Kinship_DefPointUp: PC.characterInfo.DEF += Mathf.RoundToInt(PC.characterInfo.DEF * amount); break;
					// HP and HPMaximum scale by the same factor, so current HP keeps its ratio to
					// the maximum, apart from rounding.
					case PassiveType.Kinship_HPMaximumUp: 
						PC.characterInfo.HP += Mathf.RoundToInt(PC.characterInfo.HP * amount);
						PC.characterInfo.HPMaximum += Mathf.RoundToInt(PC.characterInfo.HPMaximum * amount);
						break;
					// Rate and speed stats add amount directly instead of scaling. Example: 0.05 ×
					// 3 adds 0.15 to CriRate.
					case PassiveType.Kinship_CriticalUp: PC.characterInfo.CriRate += amount; break;
					case PassiveType.Kinship_CriticalDamageUp: PC.characterInfo.CriDmgRate += amount; break;					
					case PassiveType.Kinship_TakeHealUp: PC.characterInfo.RecoveryRate += amount; break;
					case PassiveType.Kinship_ResistUp: PC.characterInfo.ResistRate += amount; break;
					case PassiveType.Kinship_HitRateUp: PC.characterInfo.AccuracyRate += amount; break;
					case PassiveType.Kinship_AttackSpeedUp: PC.characterInfo.AtkSpeed += amount; break;
					case PassiveType.Kinship_MoveSpeedUp: PC.characterInfo.MoveSpeed += amount; break;
					}
		
					if (modifier != null)
					{
						PC.AddModifier(modifier);
					}
				}
			}
			break;
					
		case PassiveType.Strongman:
			// Sets the lowest bit of ImmuneFlags and leaves the other bits as they are.
			PC.ImmuneFlags |= 1;
			break;

		case PassiveType.Attack_AddStatus:
			// Each modifier receives this component so it can read the configured status fields.
			PC.AddModifier(new Mod_AttackAddStatus(this));
			break;
		
		case PassiveType.BarelyDeath_AddStatus:
			PC.AddModifier(new Mod_BarelyDeathAddStatus(this));
			break;
		
		case PassiveType.Hit_AddStatus:
			PC.AddModifier(new Mod_HitAddStatus(this));
			break;

		case PassiveType.BarelyDeath_AddStatusAll:
			PC.AddModifier(new Mod_BarelyDeathAddStatusAll(this));
			break;
			
		case PassiveType.Stack_CountDamage:
			{
				// Uses the first enabled PassiveStack on this object. If none is enabled, the
				// modifier gets null.
				PassiveStack[] effects = gameObject.GetComponents<PassiveStack>();
				
				PassiveStack passive = null;
				for (int i = 0; i < effects.Length; i++)
				{
					if (effects[i].enabled)
					{
						passive = effects[i];
						break;
					}
				}
	
				PC.AddModifier(new Mod_StackCountDamage(this, passive));
			}
			break;

		case PassiveType.Attack_AddStatusAll:
			// This uses the same modifier as Attack_AddStatus. The difference shows in
			// OnVictimDamage, which spreads the status to every living character.
			PC.AddModifier(new Mod_AttackAddStatus(this));
			break;
		
		case PassiveType.Hit_AddStatusAll:
			PC.AddModifier(new Mod_HitAddStatusAll(this));
			break;
			
		case PassiveType.Stack_CountDamageAll:
			{
				PassiveStack[] effects = gameObject.GetComponents<PassiveStack>();
				
				PassiveStack passive = null;
				for (int i = 0; i < effects.Length; i++)
				{
					if (effects[i].enabled)
					{
						passive = effects[i];
						break;
					}
				}
	
				PC.AddModifier(new Mod_StackCountDamageAll(this, passive));
			}
			break;			

		case PassiveType.Hit_NotCritical:
			PC.AddModifier(new Mod_HitNotCritical(this));
			break;			
			
		case PassiveType.Quickly_AddStatusAll:
			// Arms the one-shot in FixedUpdate, which still waits for a playing battle.
			bDid = false;
			bInit = true;
			break;
		}
	}
	
	/// <summary>
	/// Types without a case here set bDid on the first step and never act again.
	/// </summary>
	void FixedUpdate()
	{
		if (!bDid)
		{		
			switch(Type)
			{
				// Amount is rounded to the slot, e.g. 2.0 gives slot 2. The matched skill gets
				// SetSkillTime(Cost) once it reports bSetOnLevelWasLoaded. Until then, and while
				// no skill has that slot, this retries every step. A null Skills array ends the
				// attempt.
				case PassiveType.ArenaDef_StartSkillQuickly:
				{
					Battle battle = UtilFunctions.GetBattleScript();
					if (battle != null && battle.IsPlaying)
					{
						if (PC.Skills != null)
						{
							int slot = Mathf.RoundToInt(Amount);
							for (int i = 0; i < PC.Skills.Length; i++)
							{						
								if (PC.Skills[i].Slot == slot)
								{
									if (PC.Skills[i].bSetOnLevelWasLoaded)
									{
										PC.Skills[i].SetSkillTime(PC.Skills[i].Cost);
										bDid = true;
										break;
									}
								}
							}
						}
						else
						{
							bDid = true;
						}
					}
				}
				break;
				
				case PassiveType.Quickly_AddStatusAll:
				{		
					Battle battle = UtilFunctions.GetBattleScript();
					// Gives the configured status to every living member returned for this
					// character's tag. It runs once, on the first step after Initialize where the
					// battle is playing.
					if (battle != null && battle.IsPlaying && bInit)
					{
						GameObject[] players = UtilFunctions.GetPlayers(PC.MemberTag);
						
						for (int i = 0; i < players.Length; i++)
						{
							PlayerController pc = players[i].GetComponent<PlayerController>();
							if (pc == null || pc.IsDead)
							{
								continue;
							}
	
							Skill.AddStatusEffect(PC, pc, 1.0f, Skill.AmountBaseType.AttackPoint, 
								Skill.TargetType.Team, 
								AttackAddStatus, 
								AttackAddStatusRate, 
								AttackAddStatusAmount,
								AttackAddStatusDuration);	
								
							Skill.AddSkillEffect(PC, null, pc, 
								Skill.TargetType.Team, 
								AttackAddStatus, 
								AttackAddStatusRate, 
								AttackAddStatusAmount,
								AttackAddStatusDuration);							
						}
						
						// Clearing both flags stops further runs until Initialize arms it again.
						bDid = true;
						
						bInit = false;
					}					
				}
				break;
				
				default:
				{
					bDid = true;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Acts for the Attack_AddStatus types, or once while isAttack_AddStatus is set. Only victims
	/// tagged as enemies count.
	/// </summary>
	void OnVictimDamage(HitInfo info)
	{
		if (Type == PassiveType.Attack_AddStatus || Type == PassiveType.Attack_AddStatusAll
			|| isAttack_AddStatus)
		{
			if (info.Victim && info.Victim.CompareTag(PC.EnemyTag))
			{
				if (isAttack_AddStatus)
				{
					// The switch is cleared before the charm check, so a hit made while charmed
					// still uses it up.
					isAttack_AddStatus = false;
				}			
				
				if (PC.Status[Skill.EffectType.Charmed].isActive)	return;
				
				// Blood works as lifesteal. When GetRand() is at most AttackAddStatusRate, this
				// character absorbs Damage × AttackAddStatusAmount. Example: 200 damage × 0.1 =
				// 20.
				if (AttackAddStatus == Skill.EffectType.Blood)
				{
					if (UtilFunctions.GetRand() <= AttackAddStatusRate)
					{
						int Absorb = Mathf.RoundToInt(info.Damage * AttackAddStatusAmount);
						Skill.AbsrobBlood(PC, info.Victim, Absorb);
					}
				}
				else
				{
					if (Type == PassiveType.Attack_AddStatusAll)
					{
						// The All variant covers every living character on both sides.
						GameObject[] players = UtilFunctions.GetPlayers(PC.MemberTag);
						players = UtilFunctions.JoinArray(players, UtilFunctions.GetPlayers(PC.EnemyTag));
						
						for (int i = 0; i < players.Length; i++)
						{
							if (players[i] == null)
							{
								continue;
							}
							
							PlayerController pc = players[i].GetComponent<PlayerController>();
							if (pc == null || pc.IsDead)
							{
								continue;
							}
	
							Skill.AddStatusEffect(PC, pc, 1.0f, Skill.AmountBaseType.AttackPoint, 
								Skill.TargetType.Enemy, 
								AttackAddStatus, 
								AttackAddStatusRate, 
								AttackAddStatusAmount,
								AttackAddStatusDuration);	
								
							Skill.AddSkillEffect(PC, null, pc, 
								Skill.TargetType.Team, 
								AttackAddStatus, 
								AttackAddStatusRate, 
								AttackAddStatusAmount,
								AttackAddStatusDuration);	
						}												
					}
					else
					{
						// The single variant affects this character and the victim. Only the
						// victim's call also passes the hit damage.
						Skill.AddStatusEffect(PC, PC, 1.0f, Skill.AmountBaseType.AttackPoint, 
							Skill.TargetType.Enemy, 
							AttackAddStatus, 
							AttackAddStatusRate, 
							AttackAddStatusAmount,
							AttackAddStatusDuration);
							
						Skill.AddStatusEffect(PC, info.Victim, 1.0f, Skill.AmountBaseType.AttackPoint, 
							Skill.TargetType.Enemy, 
							AttackAddStatus, 
							AttackAddStatusRate, 
							AttackAddStatusAmount,
							AttackAddStatusDuration, null, false, true, info.Damage);
							
						Skill.AddSkillEffect(PC, null, PC, 
							Skill.TargetType.Team, 
							AttackAddStatus, 
							AttackAddStatusRate, 
							AttackAddStatusAmount,
							AttackAddStatusDuration);
							
						Skill.AddSkillEffect(PC, null, info.Victim, 
							Skill.TargetType.Team, 
							AttackAddStatus, 
							AttackAddStatusRate, 
							AttackAddStatusAmount,
							AttackAddStatusDuration);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Applies the status to this character when a heal that is not from a skill lands on an ally.
	/// </summary>
	void OnHealTarget(HitInfo info)
	{
		if (Type == PassiveType.Heal_AddStatusSelf 
			&& info.Victim && info.Victim.CompareTag(PC.MemberTag) && !info.bSkill)
		{								
			Skill.AddStatusEffect(PC, PC, 1.0f, Skill.AmountBaseType.AttackPoint, Skill.TargetType.Enemy, 
				AttackAddStatus, AttackAddStatusRate, AttackAddStatusAmount, AttackAddStatusDuration);
				
			Skill.AddSkillEffect(PC, null, PC, Skill.TargetType.Team, 
				AttackAddStatus, AttackAddStatusRate, AttackAddStatusAmount, AttackAddStatusDuration);				
		}
	}
	
	/// <summary>
	/// Each key must name a public field of the runtime type, so subclass fields also work. Enum
	/// values parse case-insensitively; other values go through Convert.ChangeType with the current
	/// culture, e.g. "Amount" = "0.05" sets a float. A value that fails to convert logs an error
	/// and leaves that field unchanged, while other pairs still apply. Entries in fields are
	/// applied after data, so they win when both set the same key.
	/// </summary>
	public virtual void ApplySkillData(CHeroSkillLevelData data, List<KeyValuePair<string, string>> fields = null)
	{
		Type type = GetType();
		
		if (data != null && data.Params != null)
		{
			foreach (CSDataLibrary.KeyValuePairString kvp in data.Params)
			{				
				FieldInfo info = type.GetField(kvp.Key);
				if (info == null || info.IsPrivate)
					continue;
					
				try
				{
					object value = null;
					
					if (info.FieldType.IsEnum)
					{
						value = Enum.Parse(info.FieldType, kvp.Value, true);
					}
					else
					{
						value = Convert.ChangeType(kvp.Value, info.FieldType);
					}
					
					info.SetValue(this, value);
				}
				catch (Exception e)
				{
					Debug.LogError(string.Format("{0}: {1} = '{2}' Casting error. {3}", 
						name,
						kvp.Key, kvp.Value, e.ToString()));
				}
			}
		}
		
		if (fields != null && fields.Count > 0)
		{
			foreach (KeyValuePair<string, string> kvp in fields)
			{				
				FieldInfo info = type.GetField(kvp.Key);
				if (info == null || info.IsPrivate)
					continue;
					
				try
				{
					object value = null;
					
					if (info.FieldType.IsEnum)
					{
						value = Enum.Parse(info.FieldType, kvp.Value, true);
					}
					else
					{
						value = Convert.ChangeType(kvp.Value, info.FieldType);
					}
					
					info.SetValue(this, value);
				}
				catch (Exception e)
				{
					Debug.LogError(string.Format("{0}: {1} = '{2}' Casting error. {3}", 
						name,
						kvp.Key, kvp.Value, e.ToString()));
				}
			}			
		}		
	}
	
	/// <summary>
	/// Spawns Effect at this object's position and rotation and tells it to follow PC. Nothing
	/// happens when Effect is unset.
	/// </summary>
	public void DoEffect()
	{
		if (Effect)
		{
			GameObject go = Instantiate(Effect, transform.position, transform.rotation) as GameObject;
			go.SendMessage("SetTarget", PC.gameObject, SendMessageOptions.DontRequireReceiver);					
		}
	}
	
	/// <summary>
	/// Spawns the given prefab the same way. Returns its ParticleTerminator, or null when it has
	/// none.
	/// </summary>
	public ParticleTerminator SetStackEffect(GameObject _go)
	{
		GameObject go = Instantiate(_go, transform.position, transform.rotation) as GameObject;
		go.SendMessage("SetTarget", PC.gameObject, SendMessageOptions.DontRequireReceiver);	
		
		return go.GetComponent<ParticleTerminator>();		
	}
	
	public void AddStatusAllEffect(bool dieDamageBuff)
	{
		StartCoroutine(AddStatusAllEffectIE(dieDamageBuff));
	}

	/// <summary>
	/// Waits one frame, then applies the status to every living character on both sides: allies as
	/// Team targets, enemies as Enemy targets.
	/// </summary>
	IEnumerator AddStatusAllEffectIE(bool dieDamageBuff)
	{
		yield return null;
		
		GameObject[] members = UtilFunctions.GetPlayers(PC.MemberTag);
		members = UtilFunctions.JoinArray(members, UtilFunctions.GetPlayers(PC.EnemyTag));
		
		foreach (GameObject member in members)
		{
			if (member == null)
			{
				continue;
			}
			
			PlayerController pc = member.GetComponent<PlayerController>();
			if (pc == null || pc.IsDead)
			{
				continue;
			}
	
			// With dieDamageBuff this character is left out.
			if (dieDamageBuff && PC.Equals(pc))
			{
				continue;
			}
			
			bool bEnemy = member.CompareTag(PC.EnemyTag);
			
			Skill.TargetType targetType = bEnemy ? Skill.TargetType.Enemy : Skill.TargetType.Team;
			
			Skill.AddStatusEffect(PC, pc, 1.0f, Skill.AmountBaseType.AttackPoint, 
				targetType, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);	
				
			Skill.AddSkillEffect(PC, null, pc, 
				targetType, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);	
		}
		
		DoEffect();
	}

	public void AfterAddStatusEffect(bool dieDamageBuff, PlayerController attacker)
	{
		StartCoroutine(AddStatusEffectIE(dieDamageBuff, attacker));
	}	
	
	/// <summary>
	/// The flag is raised before the wait. If something clears it during that frame, none of the
	/// effects below apply.
	/// </summary>
	IEnumerator AddStatusEffectIE(bool dieDamageBuff, PlayerController attacker)
	{
		bAfterEffectIE = true;
		yield return null;
		
		if (bAfterEffectIE)
		{
			bAfterEffectIE = false;
			
			Skill.AddStatusEffect(PC, PC, 1.0f, Skill.AmountBaseType.AttackPoint, 
				Skill.TargetType.Enemy, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);
				
			Skill.AddStatusEffect(PC, attacker, 1.0f, Skill.AmountBaseType.AttackPoint, 
				Skill.TargetType.Enemy, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);	

			Skill.AddSkillEffect(PC, null, PC, 
				Skill.TargetType.Team, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);
				
			Skill.AddSkillEffect(PC, null, attacker, 
				Skill.TargetType.Team, 
				AttackAddStatus, 
				AttackAddStatusRate, 
				AttackAddStatusAmount,
				AttackAddStatusDuration);

			DoEffect();
		}
	}	
}
