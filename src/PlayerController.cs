/*
 * Keeps the combat state of one battle character as a Unity component. Its effective attack,
 * defense, speed, critical, resist and recovery values start from the base values in
 * characterInfo. Each one runs through the modifiers list, where each modifier gets the previous
 * result, and then through the active Status effects. Awake and OnLevelWasLoaded decide whether an
 * instance survives scene loads, and they drop duplicates of the same character. On a hit,
 * ModifyAttack (attacker side) and ModifyHit (victim side) each rewrite a HitInfo's damage. Status
 * is created at the top of Awake, and every stat getter reads it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(EffectController))]
public partial class PlayerController : MonoBehaviour 
{
	#region DEF ATK SPEED RANGE CONSTANT
	/// <summary>
	/// Upper bound on the result of ModifyDEF. It is applied both before and after status scaling.
	/// </summary>
	private const int MaxDEF = 10000;
	/// <summary>
	/// Upper bound on the result of ModifyAttackSpeed, applied before and after status scaling.
	/// </summary>
	private const float MaxAtkSpeed = 6.0f;
	/// <summary>
	/// Upper bound on the result of ModifyRunSpeed, applied before and after status scaling.
	/// </summary>
	private const float MaxMoveSpeed = 2.0f;
	#endregion
	
	#region Hero Useful Debugging
	public bool Goldencat = false;
	#endregion
    
    public bool Leader = false;
    public bool Friend = false;
    public bool Boss = false;
    public bool KeyMob = false;

    public bool DrawDebugPath = false;
	
	public bool AreaAttackEnable;
	[Range(0, 360)]
	public int AreaAttackDegree = 360;
	public float AreaAttackRadius = 3.0f;

	public float HPBarHeight = 0.2f;
	public CharacterStatInfo characterInfo;
	protected GameObject LastAggroTarget;
	protected int LastAggroValue;
	protected float LastAggroTime;
	protected int aggroResetCount;
	/// <summary>
	/// A fixed set of ten slots. AgroDebugInfo is a class, so every slot starts out null.
	/// </summary>
	public AgroDebugInfo[] aggroDebugInfo = new AgroDebugInfo[10];

    public sealed class AgroDebugInfo
    {
        public System.DateTime dateTime;
        public GameObject Target;
        public int AggroValue;
        public float AggroTime;
        public BattleState State;
        public float Distance;
    }

	public GameObject projectile;
	public GameObject projectile_heal;
    public GameObject projectileBone;
	public GameObject coin;
    public GameObject Marker;
    public GameObject floorCondition;
    BATTLE_FLOOR_CONDITION eFloorCondition;
    /// <summary>
    /// Only bit value 1 is read here: when set, bHealer returns false whatever the job.
    /// </summary>
    int heroSpecialInfo = 0;

	public bool IgnoreAttackTarget;

	protected Animator animator;
	protected bool bNewCrush = true;

	/// <summary>
	/// A bit set over ImmuneType values, tested by IsImmune with a bitwise AND.
	/// </summary>
	[SerializeField, EnumFlags(typeof(ImmuneType))]
	public int ImmuneFlags = 0;

	#region Animation ID Hash

	/// <summary>
	/// Animator parameter names are hashed once per instance, so the SetBool and GetBool calls pass
	/// int ids instead of strings.
	/// </summary>
	protected int ID_Move = Animator.StringToHash("Move");
	protected int ID_Attack = Animator.StringToHash("Attack");
	protected int ID_AttackParam = Animator.StringToHash("AttackParam");
	protected int ID_Hit = Animator.StringToHash("Hit");
	protected int ID_Crush = Animator.StringToHash("Crush");
	protected int ID_Victory = Animator.StringToHash("Victory");
	protected int ID_Defense = Animator.StringToHash("Defense");
	protected int ID_FlyDamage = Animator.StringToHash("FlyDamage");
	protected int ID_Stun = Animator.StringToHash("Stun");
	protected int ID_HealthWarn = Animator.StringToHash("HealthWarn");
	protected int ID_Groggy = Animator.StringToHash("Groggy");
	protected int ID_Groggy_EscapeJam = Animator.StringToHash("Groggy_EscapeJam");
	protected int ID_AirHold = Animator.StringToHash("AirHold");
	#endregion

	protected Skill[] skills;

	public float attackCountMotion;
	protected float curAttackCountMotion = -1f;
	protected bool bHitMotion_Die = false;
	protected bool bHitMotion_Crush = false;
	protected bool bHitMotion_Hit = false;
	public bool bReadyToWave;
	protected Vector3 WaitLookDir;
	protected bool bWaitMonsterIn;
	protected float WaveDirection;
	public bool ignoreStartPosition;
	public Vector3 StartPosition;
	public Quaternion StartRotation;

	public IEnumerator prevState;
	public IEnumerator state;
	public string LastStateName;

	public int TestNo = 1;
	public int TestStartRate = 1;
	public int TestLevel = 1;

	public GameObject attackTarget;
	public GameObject selectedTarget;

	Quaternion DesiredRotation;
	float DesiredRotationTime;

	public float FreezeTime;

	public float lastAttackTime = 0.0f;
	
	public CapsuleCollider skinCollider;
	protected Battle battleScript;
	/// <summary>
	/// battleScript is assigned when OnLevelWasLoaded finds the battle object. RemainBackward
	/// dereferences it, while InGround checks it for null first.
	/// </summary>
	protected Battle BattleScript { get { return battleScript; } }

	// Bits of HitInfo.exInfo checked on a hit.
	public enum HIT_CHECK
	{
		/// <summary>
		/// When this bit is set in exInfo, ModifyHit does not reflect damage for that hit.
		/// </summary>
		Reflect		= 1,
		/// <summary>
		/// When this bit is set in exInfo, ModifyAttack skips its critical roll.
		/// </summary>
		Critical	= 8,
	}

	/// <summary>
	/// Records that DontDestroyOnLoad has already been called on this object. OnLevelWasLoaded uses
	/// it to destroy an object that was made persistent but whose bDontDestroyOnLoad was later
	/// cleared.
	/// </summary>
	public bool bSaveDontDestroyOnLoad;
	public bool bDontDestroyOnLoad;
	public bool bStartWalking = false;

	public bool bFrozen = false;
	public bool bIgnoreRootMotionCollision = false;
    public GameObject[] DestructionHideObjects;
    public GameObject DestructionObject;
    public string DeathAnimName;

	protected bool bIgnoreCollider = true;
	protected bool bReservedMove = false;
	protected GameObject ReservedMoveTarget;
	protected Vector3 ReservedMovePos = Vector3.zero;
	protected bool bReservedRatainDirection = false;
	protected bool bReservedMoveMulti = false;
	protected Vector3[] ReservedMoveMulti;

	protected UIBattleHUD hud;

	[System.NonSerialized]
	public bool bTutorialControl;
	[System.NonSerialized]
	public bool bTutorialAllowMove;
	[System.NonSerialized]
	public bool bTutorialAllowAttack;
	[System.NonSerialized]
	public bool bTutorialAllowHeal;
	[System.NonSerialized]
	public bool bTutorialAllowSkill;
	[System.NonSerialized]
	public bool bTutorialAllowInteractionCoolTime;
	[System.NonSerialized]
	public bool bTutorialUndead;
	[System.NonSerialized]
	public long MyReportID;
	[System.NonSerialized]
	public float reviveTime = 0f;
	[System.NonSerialized]
	public bool reviveNoDamage = false;

	/// <summary>
	/// Resets only the control, move, attack and skill flags. The heal, cooldown and undead
	/// tutorial flags keep their current values.
	/// </summary>
	void InitTutorialFlags()
	{
		bTutorialControl = false;
		bTutorialAllowMove = false;
		bTutorialAllowAttack = false;
		bTutorialAllowSkill = false;
	}

	/// <summary>
	/// Status is created before any early return, so the stat getters also work on test and
	/// duplicate instances. The duplicate check runs only for objects tagged "Player" that are not
	/// persistent, and only while no battle is playing. A battle that has a TestCenter component
	/// skips the check entirely.
	/// </summary>
	void Awake()
	{
		Status = new StatusEffectManager(this);
		this.bCanAutoSelection = true;

		Battle battle = UtilFunctions.GetBattleScript();
		if (battle && battle.GetComponent<TestCenter>() != null)
		{
			return;
		}

		// 동일 캐릭터가 복수로 존재할 경우처리.
		if(tag == "Player" && !this.bDontDestroyOnLoad)
		{
			if (battle && battle.IsPlaying)
			{
				return;
			}

			// Set when another PlayerController matches this character. When it is true, this new
			// object is removed, not the existing one.
			bool ExistSameCharater = false;
			GameObject[] players = UtilFunctions.GetPlayers(tag);
			foreach (GameObject p in players)
			{
				if (p == null)
				{
					continue;
				}

				PlayerController pController = p.GetComponent<PlayerController>();
				if (this == pController || null == pController)
				{
					continue;
				}

				// A carried-over hero of the same character marks this one as a duplicate. The place
				// and number match only adds the repositioning.
				if (pController.bDontDestroyOnLoad && characterInfo.No == pController.characterInfo.No)
				{
					ExistSameCharater = true;
				}

				// A match on both place index and number also moves the existing hero onto this
				// spawn point. The scan stops there, so only the first such match is moved.
				if (characterInfo.PLACE_INDEX == pController.characterInfo.PLACE_INDEX &&
				    characterInfo.No == pController.characterInfo.No)
				{
					ExistSameCharater = true;
					p.transform.position = transform.position;
					p.transform.rotation = transform.rotation;
					break;
				}
			}

			// The newcomer leaves the battle's list before it is destroyed, so the battle keeps no
			// reference to a destroyed object.
			if (ExistSameCharater)
			{
				if (battle)
				{
					battle.RemovePlayer(this.gameObject);
				}
				Destroy(this.gameObject);
			}
		}
	}

	/// <summary>
	/// DontDestroyOnLoad is called at most once, guarded by bSaveDontDestroyOnLoad. Passing false
	/// later only clears the flag, and OnLevelWasLoaded then destroys the object on the next load.
	/// </summary>
	public void SetDontDestroyOnLoad(bool bEnable)
	{
		this.bDontDestroyOnLoad = bEnable;
		if (bDontDestroyOnLoad && !this.bSaveDontDestroyOnLoad)
		{
			DontDestroyOnLoad(this.gameObject);
			bSaveDontDestroyOnLoad = true;
		}
	}

	[HideInInspector]
    public bool bInit = false;
	[HideInInspector]
	public float dieCheckTime;

	/// <summary>
	/// Unity message sent after a scene load. It acts on players always, and on monsters only in
	/// the ARENA_OFFENSE, FRIEND_BATTLE and ARENATWO worlds. It does nothing when there is no
	/// battle info.
	/// </summary>
	void OnLevelWasLoaded()
	{
        EnterBattleInfo einfo = UtilFunctions.GetBattleInfo();
        if (null == einfo)
        {
            return ;
        }

        if (tag == "Player" || (tag == "Monster" && (einfo.world == WORLD_TYPE.ARENA_OFFENSE || einfo.world == WORLD_TYPE.FRIEND_BATTLE || einfo.world == WORLD_TYPE.ARENATWO)))
		{
			// When the flag is set, the object snaps back to StartPosition once and the flag is
			// cleared, so later loads keep their own position.
			if (ignoreStartPosition)
			{
				this.transform.position = StartPosition;
				ignoreStartPosition = false;
			}

			bool IsSurvived = false;
			// Searches every GameObject for one named "battleObject" whose Battle has not
			// IsLevelTraveled. battleScript is overwritten with each Battle found by name, even
			// one that fails the test.
			UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
			foreach (UnityEngine.Object obj in objs)
			{
				if (null == obj)
				{
					continue ;
				}

				if (obj.name == "battleObject")
				{
                    GameObject battleObject = obj as GameObject;
					if (battleObject)
					{
						battleScript = battleObject.GetComponent<Battle>();	
						if (battleScript && !battleScript.IsLevelTraveled)
						{
							IsSurvived = true;
							break ;
						}
					}
				}
			}

			// No usable battle was found in the new scene, so the object is destroyed.
			if (!IsSurvived)
			{
				Destroy(this.gameObject);
				return;
			}

			// Persistent objects are reset to idle and initialized again. An object that was
			// persisted earlier but no longer has the flag is destroyed. Any other object is left
			// as it is.
			if (this.bDontDestroyOnLoad)
			{
				animator.SetBool(ID_Victory, false);
				animator.SetBool(ID_Move, false);
				animator.Play("Idle");
				Initialize();
			}
			else
			{
				if (bSaveDontDestroyOnLoad)
				{
					Destroy(this.gameObject);
					return;
				}
			}
		}
	}
	
	#region Hero
	public GameObject AggroTarget
	{
		get
		{
			// A non-positive LastAggroTime hides the stored target, so callers get null.
			return (0f < LastAggroTime) ? LastAggroTarget : null;
		}
	}

	public int AggroValue { get; set; }

	public int AttackCount
	{
		get
		{
			return characterInfo.AtkCount;
		}
	}

	public Animator ANIMATOR
	{
		get
		{
			return animator;
		}
	}

	public bool bHealer
	{
		get
		{
			if ((heroSpecialInfo & 1) == 0)
			{
				return characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer;
			}
			return false;
		}
	}

	/// <summary>
	/// Looks only at the last decimal digit of No. For example, 1203 and 1204 return true, while
	/// 1205 returns false.
	/// </summary>
	public bool bBeyond
	{
		get
		{
			if (characterInfo.No % 10 == 3)		// 진화
			{
				return true;
			}
			if (characterInfo.No % 10 == 4)		// 영웅초월
			{
				return true;
			}
			return false;
		}
	}
	
	public bool bBeyond2
	{
		get
		{
			return characterInfo.LIMITBREAK > 0;	// 리밋브레이크
		}
	}
	
	public Skill[] Skills
	{
		get
		{
			return skills;
		}
	}

	public MoveManager moveManager { get; set; }
	public bool bCanAutoSelection { get; set; }

	private bool bBackToEndEvent;
	private float passTime_BackToEnd;

	/// <summary>
	/// True only after the event flag is set and its timer has dropped to zero or below. After
	/// ResetBackToEndTime it is false, because the flag is cleared.
	/// </summary>
	public bool IsBackToEndTimeOut
	{
		get { return bBackToEndEvent && passTime_BackToEnd <= 0f; }
	}

	public void ResetBackToEndTime()
	{
		bBackToEndEvent = false;
		passTime_BackToEnd = 0f;
	}
	
	// DontSelect. Dead
	private bool stat_NonTarget = false;
	public bool IsNonTarget
	{
		get { return stat_NonTarget; }
		set { stat_NonTarget = value; }
	}
	
	private bool bSkillPlayer = false;
	public bool IsSummonAutoSkill
	{
		get { return bSkillPlayer; }
		set { bSkillPlayer = value; }
	}

	#endregion

	#region Visual Debugging

	protected bool IsTestCollide
	{
		get
		{
			return false;
		}
	}

	#endregion

	/// <summary>
	/// Priority order is selected target, then move target, then attack target, and dead ones are
	/// skipped. Each target must carry a PlayerController, because the GetComponent result is
	/// dereferenced without a check. Returns null when none qualifies.
	/// </summary>
	public GameObject WantedTarget
	{
		get
		{
			GameObject target = null;
			if (selectedTarget != null && selectedTarget.GetComponent<PlayerController>().IsDead == false)
			{
				target = selectedTarget;
			}
			else if (moveTarget != null && moveTarget.GetComponent<PlayerController>().IsDead == false)
			{
				target = moveTarget;
			}
			else if (attackTarget != null && attackTarget.GetComponent<PlayerController>().IsDead == false)
			{
				target = attackTarget;
			}

			return target;
		}
	}

	/// <summary>
	/// Points at WantedTarget by default, but a reserved move overrides it, using the reserved
	/// object first and otherwise the reserved point. The result is flattened to the ground plane
	/// and normalized. Coincident positions give a zero vector.
	/// </summary>
	public Vector3 WantedDir
	{
		get
		{
			Vector3 dir = transform.forward;

			GameObject target = WantedTarget;
			if (target != null)
			{
				dir = target.GetComponent<PlayerController>().LandPosition - LandPosition;
			}
			if (bReservedMove)
			{
				if (ReservedMoveTarget != null)
				{
					dir = ReservedMoveTarget.transform.position - transform.position;
				}
				else
				{
					dir = ReservedMovePos - transform.position;
				}
			}
			dir.y = 0;
			return dir.normalized;
		}
	}

	/// <summary>
	/// Same as WantedDir, except that targets are ignored: only a reserved move changes the
	/// direction away from forward.
	/// </summary>
	public Vector3 WantedOutsideDir
	{
		get
		{
			Vector3 dir = transform.forward;
			if (bReservedMove)
			{
				if (ReservedMoveTarget != null)
				{
					dir = ReservedMoveTarget.transform.position - transform.position;
				}
				else
				{
					dir = ReservedMovePos - transform.position;
				}
			}

			dir.y = 0;
			return dir.normalized;
		}
	}

	public Vector3 LandPosition
	{
		get
		{
			Vector3 pos = transform.position;
			pos.y = 0;
			return pos;
		}
	}

	/// <summary>
	/// Float ratio of current to maximum HP; for example, 300 out of 1200 gives 0.25. HPMaximum
	/// must be positive, or the division gives infinity or NaN.
	/// </summary>
	public float HPRate
	{
		get
		{
			return ((float)characterInfo.HP / (float)characterInfo.HPMaximum);
		}
	}

	/// <summary>
	/// Top of the capsule plus the bar offset. For example, center y 0.9 and height 1.8 give 1.8,
	/// plus 0.2 gives 2.0. Without a collider only HPBarHeight is returned.
	/// </summary>
	public float RealHPBarHeight
	{
		get
		{
			float height = skinCollider ? (skinCollider.center.y + skinCollider.height / 2) : 0f;
			return height + HPBarHeight;
        }
	}

	public float RemainBackward
	{
		get
		{
			// Treats the ground as a circle of radius GroundSize around the world origin. Outside
			// that circle the result is clamped to 0.
			return Mathf.Max(0f, battleScript.GroundSize - transform.position.magnitude);
		}
	}

	#region Common

	public float skinHeight;

	[HideInInspector] public bool bStackPassive = false;

    [System.NonSerialized]
    public bool summon_NoLeaderBuff = false;
	
	[System.NonSerialized]
	public bool summon_Hero = false;
	[System.NonSerialized]
	public bool charm_summon_Hero = false;

    [System.NonSerialized]
    public bool heroChoiceNotApply = false; // 영웅소환곳에서 사용하는 변수( true : 외형영웅선택을 무시, false : 외형영웅선택 적용 -> default. )

    /// <summary>
    /// Lists keyed by name. ModifyAttack uses the "Stack_CountDamageAll" entry once and then
    /// removes it, so it affects only the next attack.
    /// </summary>
    public Dictionary<string, List<PlayerController>> modifierAttack_MultiTarget = new Dictionary<string, List<PlayerController>>();
	#endregion

	protected bool IsFallDown = false;
	protected float stunTime;

	protected bool bStayMode;
	protected float StayModeTime;
	public bool SkillReserved;
	protected bool bBackToEndComplete;
	protected bool bReserveBackToEnd;
	protected Vector3 ForcePushPower = Vector3.zero;
	protected bool bForceLimit;
	protected sForcePushLimit ForceLimitInfo;
	float InvisibleRemainTime;
	int PlayFootstep = -1;
	public float MoveAccumulate;
	protected float HitPower = 1f;
	protected float AttackMove = 1f;
	protected bool Attacking;
	protected float ForceHitPower;
	protected float JumpPower;
	protected bool bJump;
	public bool ManualDeltaPositionMode;
	protected float animSpeed = 1f;
	protected float dotDamageTime;
	protected float dotHealTime;
	protected string curStateName;
	protected string prevStateName;
	public bool bMoveState;
	public GameObject moveTarget;
	public Vector3 moveTargetPos;
	protected float range_of_ahead = 3f;
	public float dest_goal_range = 0.5f;
	public bool ignore_obstacle;
	public float moveDelta_multiply = 1f;
	public Vector3 noTargetLook;
	public float pick_radius_offset;
	protected bool bAbleMove = true;
	protected float _move_radius;
	List<GameObject> GetCollideObstacle_collideObstacles = new List<GameObject>(100);
	List<GameObject> GetCollideObstacle_obstacles = new List<GameObject>(100);
	public bool bDrawDebugLine;
	public float AddMoveRadius;
	public float AddMoveRadiusStartTime;
	public float AddMoveRadiusLength;
	Skill.EffectType[] AvoidMovingPriority = new Skill.EffectType[]
	{
		Skill.EffectType.Stone,
		Skill.EffectType.Frost,
		Skill.EffectType.AirHold,
		Skill.EffectType.Fear,
		Skill.EffectType.Charmed,
		Skill.EffectType.Stun,
		Skill.EffectType.Hold,
		Skill.EffectType.Sleep,
	};
	protected Dictionary<Skill.EffectType, GameObject> EffectStatus = new Dictionary<Skill.EffectType, GameObject>();
	protected List<GameObject> EffectMarkQueue = new List<GameObject>();
	protected int EffectMarkIndex;
	protected float EffectMarkQueueTime;

	#region Modifier
	protected List<Modifier> modifiers = new List<Modifier>();
	bool leaderApplied;

	public bool IsReady { get { return !bStartWalking; } }

	/// <summary>
	/// Returns false when skills is null, and true as soon as any skill is playing.
	/// </summary>
	public bool IsPlayingSkill
	{
		get
		{
			if (skills != null)
			{
				for (int i = 0; i < skills.Length; i++)
				{
					if (skills[i].IsPlaying)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

    public bool IsPlayingCinematicSkill
    {
        get
        {
            if (skills != null)
            {
                for (int i = 0; i < skills.Length; i++)
                {
                    if (skills[i].IsPlaying && skills[i].UseCinematicSlomo)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

	public bool IsHit
	{
		get
		{
			return StateName == "Hit";
		}
	}

	public bool IgnoreAttackMove
	{
		get
		{
			return this.animator.GetBool(this.ID_Attack);
		}
	}

	public bool IgnoreCollider
	{
		get
		{
			return bIgnoreCollider;
		}
		set
		{
			bIgnoreCollider = value;
		}
	}

	public float StunTime
	{
		get
		{
			return this.stunTime;
		}
	}

	public bool InGround
	{
		get
		{
			return battleScript && transform.position.magnitude <= battleScript.GroundSize;
		}
	}

	/// <summary>
	/// Both return an empty string instead of null, so comparisons such as StateName == "Hit" need
	/// no null check.
	/// </summary>
	public string PrevStateName { get { return (prevStateName == null) ? string.Empty : prevStateName; } }
	public string StateName { get { return (curStateName == null) ? string.Empty : curStateName; } }

	/// <summary>
	/// Below 30 percent of maximum HP; for example, 299 out of 1000 is a warning.
	/// </summary>
	public bool IsHealthWarn { get { return 0.3f > ((float)characterInfo.HP / (float)characterInfo.HPMaximum); } }
	public bool IsDead { get { return characterInfo.HP <= 0; } }
	/// <summary>
	/// Every condition must hold: no movement lock, fear, death, pending back-to-end, silence or
	/// charm, and not in any of the listed blocking states.
	/// </summary>
	public bool CanUseSkill
	{
		get
		{
			return (!IsPreventMove && !IsPlayingSkill && !IsFear && !IsDead && !this.bReserveBackToEnd && !Status[Skill.EffectType.Silence].isActive && !Status[Skill.EffectType.Charmed].isActive && StateName != "Hit" && StateName != "BackToEnd" && StateName != "AirHold" && StateName != "Stone" && StateName != "Frozen");
		}
	}

	/// <summary>
	/// Duplicates are ignored. The order of insertion is the order of application, which matters
	/// because each modifier receives the previous one's output.
	/// </summary>
	public void AddModifier(Modifier modifier)
	{
		if (!modifiers.Contains(modifier))
		{
			modifiers.Add(modifier);
		}
	}

	public void RemoveModifier(Modifier modifier)
	{
		modifiers.Remove(modifier);
	}

	/// <summary>
	/// Example: base 1.0 in SkillMove becomes 1.5, then passes through the modifiers and is capped
	/// at 2.0. With MoveSpeedUp 0.3 and MoveSpeedDown 0.5 the offset is -0.2, so 1.5 times 0.8
	/// gives 1.2. The factor never drops below 0.2.
	/// </summary>
	protected virtual float ModifyRunSpeed(float inRunSpeed)
	{
		if (StateName == "SkillMove")
		{
			inRunSpeed *= 1.5f;
		}
		foreach (Modifier modifier in modifiers)
		{
			inRunSpeed = modifier.RunSpeed(this, inRunSpeed);
		}

		// 이동속도 Max
		inRunSpeed = Mathf.Min(inRunSpeed, MaxMoveSpeed);

		float offset = 0f;
		if (Status[Skill.EffectType.MoveSpeedUp].isActive)
		{
			offset += Status[Skill.EffectType.MoveSpeedUp].Amount;
		}
		if (Status[Skill.EffectType.MoveSpeedDown].isActive)
		{
			offset -= Status[Skill.EffectType.MoveSpeedDown].Amount;
		}

		inRunSpeed *= Mathf.Max(0.2f, 1f + offset);

		// 이동속도 Max
		inRunSpeed = Mathf.Min(inRunSpeed, MaxMoveSpeed);

		return inRunSpeed;
	}

	protected virtual float ModifyBackSpeed(float inBackSpeed)
	{
		foreach (Modifier modifier in modifiers)
		{
			inBackSpeed = modifier.BackSpeed(this, inBackSpeed);
		}
		return inBackSpeed;
	}

	/// <summary>
	/// Modifiers always apply. After them, the Attack state also scales by effective attack speed,
	/// and movement scales by effective run speed. Other states get no further scaling.
	/// </summary>
	protected virtual float ModifyAnimSpeed(float inAnimSpeed)
	{
		// Modifier 수정
		foreach (Modifier modifier in modifiers)
		{
			inAnimSpeed = modifier.AnimSpeed(this, inAnimSpeed);
		}

		if (StateName == "Attack")
		{
			float attackSpeed = ModifyAttackSpeed(characterInfo.AtkSpeed);
			inAnimSpeed *= attackSpeed;
		}
		// 이동속도 계산
		else if (IsMove || ForceMoveState)
		{
			float moveSpeed = ModifyRunSpeed(characterInfo.MoveSpeed);
			inAnimSpeed *= moveSpeed;
		}
		return inAnimSpeed;
	}

	protected virtual float ModifyActiveTime(float inActiveTime)
	{
		foreach (Modifier modifier in modifiers)
		{
			inActiveTime = modifier.ActiveTime(this, inActiveTime);
		}
		return inActiveTime;
	}

	/// <summary>
	/// Example: def 500 with IgnoreDefPointAmount 0.4 drops to 300, while an amount of 1 or more
	/// drops it to 0. A negative def also enters this branch. The defense factor comes from
	/// BattleConstants.GetDEF and the result is floored at 0. Stone zeros all damage. Reflection
	/// runs before the modifiers, so it sees post-defense damage.
	/// </summary>
	public virtual HitInfo ModifyHit(HitInfo inHitInfo)
	{
		int def = this.DefPoint;
		if (inHitInfo.IgnoreDefPoint || def < 0)
		{
			if (inHitInfo.IgnoreDefPointAmount >= 1f)
			{
				def = 0;
			}
			else
			{
				def -= Mathf.RoundToInt(inHitInfo.IgnoreDefPointAmount * def);
			}
		}

		float realDef = BattleConstants.GetDEF(def);
		inHitInfo.Damage = (int)Mathf.Max(0, inHitInfo.Damage * realDef);

		if (IsStone)
		{
			inHitInfo.Damage = 0;
			inHitInfo.FixedDamage = 0;
			inHitInfo.bForceDamageMotion = false;
		}

		if ((Status[Skill.EffectType.DamageReflection].isActive && inHitInfo.Attacker) && (inHitInfo.exInfo & (int)PlayerController.HIT_CHECK.Reflect) == 0) // User는 Reflect체크니까 하나는 해줘야함.
		{
			int t_Damage = (inHitInfo.Damage + inHitInfo.FixedDamage);
			// Example: 100 damage plus 20 fixed at 0.5 reflects 60. The attacker's
			// CheckLimitDamage may lower it, and hits where attacker and victim are the same
			// object are not reflected.
			int p_Damage = Mathf.RoundToInt(t_Damage * Status[Skill.EffectType.DamageReflection].Amount);

			if (inHitInfo.Attacker != this)
			{
				p_Damage = inHitInfo.Attacker.CheckLimitDamage(p_Damage);

				HITReportInfo _myHit = new HITReportInfo(p_Damage, Skill.EffectType.DamageReflection, MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
				inHitInfo.Attacker.OnDamage(_myHit, true, true);
			}
		}

		// Modifier 계산
		foreach (Modifier modifier in modifiers)
		{
			inHitInfo = modifier.OnHit(this, inHitInfo);
		}
		return inHitInfo;
	}

	/// <summary>
	/// Modifiers add deltas measured against the original inDEF instead of chaining. For example,
	/// with 1000, one modifier returning 1200 and another 900 give 1100. The result is capped,
	/// scaled by 1 + offset (floored at 0), rounded, and capped again.
	/// </summary>
	protected virtual int ModifyDEF(int inDEF)
	{
		int result = inDEF;

		// Modifier
		foreach (Modifier modifier in modifiers)
		{
			result += modifier.DefAmount(this, inDEF);
			result -= inDEF;
		}

		result = Mathf.Min(result, MaxDEF);

		float offset = 0f;
		if (Status[Skill.EffectType.DefPointUp].isActive)
		{
			offset += Status[Skill.EffectType.DefPointUp].Amount;
		}
		if (Status[Skill.EffectType.DefPointDown].isActive)
		{
			offset -= Status[Skill.EffectType.DefPointDown].Amount;
		}

		result = Mathf.RoundToInt(result * Mathf.Max(0f, 1f + offset));

		result = Mathf.Min(result, MaxDEF);

		return result;
	}

	/// <summary>
	/// Modifiers chain first, then the buff adds a share of maximum HP. For example, 2000 max HP at
	/// 0.05 adds 100.
	/// </summary>
	public int ModifyDotHeal(int heal)
	{
		// Modifier
		foreach (Modifier modifier in modifiers)
		{
			heal = modifier.DotHeal(this, heal);
		}

		// DotHeal Buff
		if (Status[Skill.EffectType.DotHeal].isActive)
		{
			heal += Mathf.RoundToInt(characterInfo.HPMaximum * Status[Skill.EffectType.DotHeal].Amount);
		}

		return heal;
	}

	/// <summary>
	/// Order: modifiers, a one-shot multi-target hook, type advantage (skipped for heals), the
	/// critical roll, a ±2.5% random spread, and then the battle-wide rate. The critical chance
	/// uses the attacker's CRI_RATE.
	/// </summary>
	public virtual HitInfo ModifyAttack(HitInfo inHitInfo, bool bHeal = false)
	{
		// Modifier
		foreach (Modifier modifier in modifiers)
		{
			inHitInfo = modifier.Attack(this, inHitInfo);
		}

        if(modifierAttack_MultiTarget.Count > 0)
        {
            List<PlayerController> multiTarget;
            modifierAttack_MultiTarget.TryGetValue("Stack_CountDamageAll", out multiTarget);
            if(multiTarget != null && multiTarget.Count > 0)
            {
                SetModifierMultiTarget(inHitInfo, multiTarget);
                multiTarget = null;
                modifierAttack_MultiTarget.Remove("Stack_CountDamageAll");
            }
        }
 
		if (!bHeal)
		{
			float realATK = BattleConstants.GetATKBuff(characterInfo.Type, inHitInfo.Victim.characterInfo.Type,
				inHitInfo.Attacker.characterInfo.addPropValue1, inHitInfo.Victim.characterInfo.decPropValue2);

			inHitInfo.Damage = Mathf.RoundToInt(inHitInfo.Damage * realATK);
		}

		if ((inHitInfo.exInfo & (int)PlayerController.HIT_CHECK.Critical) == 0)
		{
            float realCRI_RATE = inHitInfo.Attacker.CRI_RATE;
            if (UnityEngine.Random.Range(0f, 1f) <= realCRI_RATE)
			{
				bool bEclise = false;
				// On skill hits, when No without its last digit equals the fixed code and a slot-0
				// skill is in action, the critical is cancelled even though the roll succeeded.
				if (inHitInfo.bSkill)
				{
					string code = characterInfo.No.ToString();
					int length = code.Length;
					code = code.Substring(0, length - 1);

					if (code.Equals("7450"))
					{
						foreach (Skill skill in skills)
						{
							if (skill.IN_SKILL_ACTION && skill.Slot == 0)
							{
								bEclise = true;
							}
						}
					}
				}
				if (!bEclise)
				{
					inHitInfo.bCritical = true;
					// Example: 1000 damage at 0.5 CRIDMG_RATE becomes 1500. A spread of +2% then
					// makes it 1530.
					inHitInfo.Damage += Mathf.RoundToInt(inHitInfo.Damage * inHitInfo.Attacker.CRIDMG_RATE);
				}
			}
		}

		// 데미지 +-랜덤 계산 * 2.5% 
		float randomValue = 1f + UnityEngine.Random.Range(-0.025f, 0.025f);
		inHitInfo.Damage = Mathf.RoundToInt(inHitInfo.Damage * randomValue);

		if (Battle.Current != null && Battle.Current.GlobalAttackUpMode)
		{
			inHitInfo.Damage = Mathf.RoundToInt( inHitInfo.Damage * Battle.Current.GlobalAttackRate );
		}

		return inHitInfo;
	}

	/// <summary>
	/// Same pattern as ModifyRunSpeed, with a 6.0 cap. For example, 2.0 with AttackSpeedDown 0.9
	/// gives a factor of 0.1, which is raised to 0.2, so the result is 0.4.
	/// </summary>
	protected virtual float ModifyAttackSpeed(float inAttackSpeed)
	{
		foreach (Modifier modifier in modifiers)
		{
			inAttackSpeed = modifier.AttackSpeed(this, inAttackSpeed);
		}

		// 공격속도 Max
		inAttackSpeed = Mathf.Min(inAttackSpeed, MaxAtkSpeed);

		float offset = 0f;
		if (Status[Skill.EffectType.AttackSpeedUp].isActive)
		{
			offset += Status[Skill.EffectType.AttackSpeedUp].Amount;
		}
		if (Status[Skill.EffectType.AttackSpeedDown].isActive)
		{
			offset -= Status[Skill.EffectType.AttackSpeedDown].Amount;
		}

		inAttackSpeed *= Mathf.Max(0.2f, 1f + offset);

		// 공격속도 Max
		inAttackSpeed = Mathf.Min(inAttackSpeed, MaxAtkSpeed);

		return inAttackSpeed;
	}

	/// <summary>
	/// Modifiers chain, and then a battle-wide heal-down rate scales the result when that mode is
	/// on.
	/// </summary>
	protected virtual int ModifyHealAmount(int inHeal)
	{
		foreach (Modifier modifier in modifiers)
		{
			inHeal = modifier.HealAmount(this, inHeal);
		}

        if (Battle.Current != null && Battle.Current.GlobalHealDownMode)
        {
            inHeal = Mathf.RoundToInt(inHeal * Battle.Current.GlobalHealRate);
        }

		return inHeal;
	}

	/// <summary>
	/// Modifier deltas are measured against the original value. Status amounts are added rather
	/// than multiplied, and the result is floored at 0. For example, 1.0 with +0.2 and -0.5 gives
	/// 0.7.
	/// </summary>
	protected virtual float ModifyRecoveryRate(float inRecovery)
	{
		float result = inRecovery;
		foreach (Modifier modifier in modifiers)
		{
			result += modifier.RecoveryRate(this, inRecovery);
			result -= inRecovery;
		}

		if (Status[Skill.EffectType.TakeHealUp].isActive)
		{
			result += Status[Skill.EffectType.TakeHealUp].Amount;
		}
		if (Status[Skill.EffectType.TakeHealDown].isActive)
		{
			result -= Status[Skill.EffectType.TakeHealDown].Amount;
		}
		result = Mathf.Max(0f, result);

		return result;
	}

	public int HP
	{
		get
		{
			return characterInfo.HP;
		}
	}

	/// <summary>
	/// Example: 800 with AttackPointUp 0.25 and AttackPointDown 0.1 gives an offset of 0.15, so the
	/// result is 920. An offset below -1 would go negative and is clamped to 0.
	/// </summary>
	public int AttackPoint
	{
		get
		{
			int baseValue = characterInfo.ATK;

			foreach (Modifier modifier in modifiers)
			{
				baseValue = modifier.AttackPoint(this, baseValue);
			}

			float offset = 0f;
			if (Status[Skill.EffectType.AttackPointUp].isActive)
			{
				offset += Status[Skill.EffectType.AttackPointUp].Amount;
			}
			if (Status[Skill.EffectType.AttackPointDown].isActive)
			{
				offset -= Status[Skill.EffectType.AttackPointDown].Amount;
			}

			baseValue += Mathf.RoundToInt(baseValue * offset);

			return Mathf.Max(0, baseValue);
		}
	}

	public int DefPoint
	{
		get
		{
			return ModifyDEF(characterInfo.DEF);
		}
	}
	/// <summary>
	/// Modifiers chain, then up and down amounts are added. Unlike AttackPoint, there is no clamp.
	/// </summary>
	public float Resist
	{
		get
		{
			float baseValue = characterInfo.ResistRate;

			foreach (Modifier modifier in modifiers)
			{
				baseValue = modifier.PhysResist(this, baseValue);
			}


			if (Status[Skill.EffectType.ResistUp].isActive)
			{
				baseValue += Status[Skill.EffectType.ResistUp].Amount;
			}
			if (Status[Skill.EffectType.ResistDown].isActive)
			{
				baseValue -= Status[Skill.EffectType.ResistDown].Amount;
			}

			return baseValue;
		}
	}
	/// <summary>
	/// Same additive pattern as Resist, with no clamp on the result.
	/// </summary>
	public float HitRate
	{
		get
		{
			float baseValue = characterInfo.AccuracyRate;

			foreach (Modifier modifier in modifiers)
			{
				baseValue = modifier.HitRate(this, baseValue);
			}

			if (Status[Skill.EffectType.HitRateUp].isActive)
			{
				baseValue += Status[Skill.EffectType.HitRateUp].Amount;
			}
			if (Status[Skill.EffectType.HitRateDown].isActive)
			{
				baseValue -= Status[Skill.EffectType.HitRateDown].Amount;
			}

			return baseValue;
		}
	}

	public float RecoveryRate
	{
		get
		{
			return ModifyRecoveryRate(characterInfo.RecoveryRate);
		}
	}

	/// <summary>
	/// Same additive pattern with no clamp. In ModifyAttack the roll is a uniform value in [0, 1]
	/// compared with &lt;=, so a rate of 1 or more always crits.
	/// </summary>
	public float CRI_RATE
	{
		get
		{
			float baseValue = characterInfo.CriRate;

			foreach (Modifier modifier in modifiers)
			{
				baseValue = modifier.CriticalRate(this, baseValue);
			}

			if (Status[Skill.EffectType.CriticalUp].isActive)
			{
				baseValue += Status[Skill.EffectType.CriticalUp].Amount;
			}
			if (Status[Skill.EffectType.CriticalDown].isActive)
			{
				baseValue -= Status[Skill.EffectType.CriticalDown].Amount;
			}

			return baseValue;
		}
	}

	public float CRIDMG_RATE
	{
		get
		{
			return characterInfo.CriDmgRate;
		}
	}

	/// <summary>
	/// True when any bit of type is set in ImmuneFlags, so a combined type matches if even one of
	/// its bits is present.
	/// </summary>
	public bool IsImmune (ImmuneType type)
	{
		return (0 != (ImmuneFlags & (int)type));
	}

	#endregion
}
