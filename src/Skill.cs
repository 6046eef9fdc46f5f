/*
 * Runs one active skill of a character through its whole cycle: charging, choosing a target,
 * walking into range, playing the action, and applying damage and status effects. LateUpdate adds
 * scaled frame time to skillTime until it reaches Cost. DoSkill then either hands target choice to
 * the HUD or calls AutoSelect, and DoSkillState starts the SkillMove coroutine, which walks into
 * Range and calls SkillPlay; SkillPlay resets the charge and starts SkillAction. While the action
 * runs, derived skills build hits with MakeHitInfo or MakeHealInfo and apply effects through
 * AddStatusEffects and AddSkillEffects, with IsAllowApply deciding which effects may land on
 * allies or enemies. A conditional bonus (AddStatusWhen/AddStatus) is armed in
 * readyAddStatusCondition and carried out by MakeHitInfo, OnVictimDamage and PostApplyAddStatus,
 * and tuning fields can be overwritten by reflection from table rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Lives on the character's own GameObject: Start reads PlayerController and Animator from the same
/// object, and state changes go through owner.SetState with this class's coroutines.
/// </summary>
public class Skill : MonoBehaviour
{
	/// <summary>
	/// Effect kinds a skill can apply. IsAllowApply sorts them into those allowed on allies and
	/// those allowed on enemies. ApplySkillData parses table strings into these members by name,
	/// ignoring case, so renaming a member breaks data rows that use the old name.
	/// </summary>
	public enum EffectType
	{
		None,
		// Status Up.
		AttackPointUp,
		DefPointUp,
		AttackSpeedUp,
		MoveSpeedUp,
		SkillCostUp,
		CriticalUp,
		ResistUp,
		HitRateUp,
		TakeHealUp,
		// Status Down.
		AttackPointDown,
		DefPointDown,
		AttackSpeedDown,
		MoveSpeedDown,
		SkillCostDown,
		CriticalDown,
		ResistDown,
		HitRateDown,
		TakeHealDown,
		// Bad Status.
		Bleed,
		Charmed,
		Fear,
		Hold,
		Frost,
		Stone,
		Stun,
		Sleep,
		Blind,
		Silence,
		NotHeal,
		NotAdd,
		Addicted,
		Poison,
		Venom,
		Bomb,
		AirHold,
		// Special Status.
		Invincibility,
		InvincibilityHealth,
		StatusBarrier,
		Shield,
		DotHeal,
		DamageReflection,
		DamageAbsorb,
		FixMinHp,
		ExchangeDamage,
		// Etc.
		Aggro,
		RecoveryCost,
		InterruptCost,
		AddDurationBuff,
		AddDurationDebuff,
		RemoveBuff,
		RemoveDebuff,
		Blood,
		Crush,
		FlyDamage,
        StatusReflection,
        Curse
	}

    /// <summary>
    /// Which side a skill aims at, read through the virtual Target property. FindTargets handles
    /// only Enemy, Team and All; for Self its switch matches nothing and it returns null.
    /// </summary>
    public enum TargetType
    {
        Enemy,
        Team,
        All,
        Self
    }

    /// <summary>
    /// Character makes AutoSelect search for a target. None lets DoSkillState run without a target,
    /// and a player-tagged skill with any value other than None is handed to the HUD for manual
    /// selection.
    /// </summary>
    public enum InteractionType
    {
        None,
        Character,
        Self
    }

    public enum TargetConditionType
    {
        Tutorial = 1
    }

    /// <summary>
    /// Stat that GetAmount multiplies by Amount. None and ATKFixedDamage make GetAmount return 0;
    /// for ATKFixedDamage, MakeHitInfo writes AttackPoint * Amount into FixedDamage instead.
    /// </summary>
    public enum AmountBaseType
    {
        None,
        AttackPoint,
        DefPoint,
        HP, // 자신의 전체 체력
        HPTarget, // 타겟의 현재 체력
        HPMaximum, // 자신의 최대 체력
        HPTargetMaximum, // 타겟의 최대 체력
        ATKFixedDamage
    }

    /// <summary>
    /// Bonus applied once the AddStatusWhen condition holds. Critical, IgnoreDef,
    /// InvaildReflection, AddAmount and AddAttackSpeedAmount act inside MakeHitInfo/MakeHealInfo.
    /// AddAnimation, Explosion, StatusEffect and the four buff-transfer kinds act in
    /// PostApplyAddStatus.
    /// </summary>
    public enum AddStatusType
    {
        None,
        AddAnimation,
        IgnoreDef,
        Critical,
        Explosion,
        StatusEffect,
        InvaildReflection,	// 반사 무시
        BuffSteal,			// 버프 훔치기
        DeBuffShare,		// 디버프 나누기
        BuffChange,			// 버프 변환
        DeBuffChange,		// 디버프 변환
        AddAmount, 			// 스킬 추가 증폭 수치에 대한 AddStatusAmount
        AddAttackSpeedAmount		// 공격속도 비례 추가 데미지
    }

    /// <summary>
    /// Condition that arms readyAddStatusCondition. Most values are tested against the target by
    /// UpdateAddStatusCondition. Critical is tested against the built hit, RemoveBuff and
    /// RemoveDebuff are set by the static removal helpers, and FixMinHP is only examined by
    /// FirstCheck_StatusCondition.
    /// </summary>
    public enum AddStatusWhenType
    {
        None,
        Critical,
        RemoveBuff,
        RemoveDebuff,
        Venom,
        Poison,
        Fear,
        Addicted,
        Frost,
        Sleep,
        Stun,
        MoveSpeedDown,
        AttackSpeedDown,
        Kill,
        AttackPointDown,
        AttackPointUp,
        CriticalUp,
        Buff,
        Unconditional,
        NotHeal,
        FixMinHP,
        MoveSpeedUp,
    }

	/// <summary>
	/// Per-skill override hook for IsAllowApply. Returning true means the filter has decided, and
	/// bResult is the answer. Returning false falls back to the tag-based rules.
	/// </summary>
	public delegate bool Delegate_FilterAllowApply(PlayerController inTarget, EffectType type, out bool bResult);

	public Texture2D Icon;
	public int Slot;
	public int Level = 1;
	/// <summary>
	/// Charge needed before EnoughCost turns true, in the same units as skillTime. skillTime grows
	/// by Time.deltaTime times a SkillCostUp/Down scale each LateUpdate.
	/// </summary>
	public float Cost = 1.0f;
	public InteractionType Interaction = InteractionType.Character;
	/// <summary>
	/// Number of characters FindTargets keeps, the primary target included, unless
	/// ignoreTargetCount is set. A value of 0 or less skips the trimming loop, so every candidate
	/// is kept.
	/// </summary>
	public int TargetCount = 1;
	/// <summary>
	/// Reach from the owner, widened by the target's move_radius. Zero makes IsInRange always true
	/// and lets SkillMove go straight to SkillPlay.
	/// </summary>
	public float Range = 1.0f;
	/// <summary>
	/// Area radius for IsInRadius, widened by the target's move_radius. Zero lets every non-null
	/// character pass, whatever Degree is.
	/// </summary>
	public float Radius = 2.0f;
	[Range(0.0f, 360.0f)]
	public int Degree = 360;
	public string AnimName;
    public bool IgnoreRootMotionCollision;
	public bool TrackingTarget;
	public bool UseCinematicSlomo;
	/// <summary>
	/// Fraction of the owner's current HP sent as OnUseDamage in SkillPlay. For example, HP 1234
	/// with HPCost 0.1 rounds to 123.
	/// </summary>
	public float HPCost; // uses own hp. don't use for target skill.
	/// <summary>
	/// When set, IsInRadius centres the cone on the world origin, facing yaw AbsoluteDegree,
	/// instead of on the owner, and SkillPlay no longer turns the owner toward the target.
	/// </summary>
	public bool UseAbsoluteDegree;
	[Range(0, 360)]
	public int AbsoluteDegree;

	/// <summary>
	/// Multiplier fed to GetAmount together with AmountBase. For example, AttackPoint 200 with
	/// Amount 1.5 gives 300.
	/// </summary>
	public float Amount = 1.0f;
    public AmountBaseType AmountBase;
	/// <summary>
	/// Three effect slots, each with a type, a rate, an amount and a duration. The rate is rolled
	/// against UtilFunctions.GetRand(), and the effect fails when the roll is above it. AirHold and
	/// Sleep slots are skipped by AddStatusEffects and applied only in PostApplyAddStatus.
	/// </summary>
	public EffectType Status1_Type;
	public float Status1_Rate = 1.0f;
	public float Status1_Amount = 1.0f;
	public float Status1_Duration = 5.0f;
	public EffectType Status2_Type;
	public float Status2_Rate = 1.0f;
	public float Status2_Amount = 1.0f;
	public float Status2_Duration = 5.0f;
	public EffectType Status3_Type;
	public float Status3_Rate = 1.0f;
	public float Status3_Amount = 1.0f;
	public float Status3_Duration = 5.0f;

    /// <summary>
    /// When AddStatusWhen's condition holds and a roll under AddStatusRate succeeds, the AddStatus
    /// bonus is applied. The AddStatusEffect* fields give the effect used by the StatusEffect,
    /// AddAnimation, BuffChange and DeBuffChange bonuses.
    /// </summary>
    public AddStatusWhenType AddStatusWhen;
	public AddStatusType AddStatus;
    public string AddStatusAnimID;
    public string AddStatusAnimName;
	public EffectType AddStatusEffectType;
	/// <summary>
	/// Chance roll for the bonus. It is rolled in MakeHitInfo, MakeHealInfo and PostApplyAddStatus,
	/// and rolled again inside StealBuff, DebuffShare, BuffChange and DebuffChange, so those
	/// transfers must pass two rolls.
	/// </summary>
	public float AddStatusRate = 1.0f;
	/// <summary>
	/// Its meaning depends on AddStatus: an extra Amount multiplier, the IgnoreDefPointAmount, the
	/// explosion multiplier, or the amount passed to StealBuff, ShearDebuff, ChangeBuff and
	/// ChangeDebuff.
	/// </summary>
	public float AddStatusAmount = 1.0f;
	public float AddStatusEffectRate = 1.0f;
	public float AddStatusEffectAmount = 1.0f;
	public float AddStatusEffectDuration = 5.0f;

    public bool bNoChangeCosutme;
    public AddStatus_WorldType.WorldType ChangeWorld;

	/// <summary>
	/// Pairs of field name and string value used by ApplyWorldTypeSkillData. A ChangeType of "0"
	/// stops the chain at that slot.
	/// </summary>
	public string ChangeType1 = string.Empty;
	public string ChangeValue1 = string.Empty;
	public string ChangeType2 = string.Empty;
	public string ChangeValue2 = string.Empty;
	public string ChangeType3 = string.Empty;
	public string ChangeValue3 = string.Empty;
	public string ChangeType4 = string.Empty;
	public string ChangeValue4 = string.Empty;

    /// <summary>
    /// Set to true when the opening cooldown was set in Start (world-boss or arena path) or in
    /// OnLevelWasLoaded. NonSerialized keeps it out of Unity serialization.
    /// </summary>
    [System.NonSerialized]
    public bool bSetOnLevelWasLoaded;

	/// <summary>
	/// Charge accumulator compared against Cost. SetSkillTime clamps it at 0, while LateUpdate adds
	/// to it without an upper limit, so it keeps growing past Cost while the skill waits.
	/// </summary>
	protected float skillTime;
    protected PlayerController owner;
    protected Animator animator;
    protected Battle battle;
    protected UIBattleHUD battleUI;
    /// <summary>
    /// Primary target chosen by AutoSelect or SelectedSkillInteraction. DoSkill clears it first,
    /// and FindTargets puts it back at index 0.
    /// </summary>
    protected PlayerController target;
    /// <summary>
    /// True while the SkillAction coroutine runs. OnSkillCancel also clears it.
    /// </summary>
    protected bool inSkillAction;
    /// <summary>
    /// Reset by DoSkillState at the start of each cast. Within a cast it is only ever set to true,
    /// so once any target meets the condition, every later target in that cast sees it as met.
    /// </summary>
    protected bool readyAddStatusCondition;
    /// <summary>
    /// True from the slow-motion start in SkillPlay until the first OnSkillAttack. Update uses it
    /// to compensate the animator speed.
    /// </summary>
    protected bool cinematic;
    protected bool dontDisplayMessage;
    protected bool isMultiAggro;
    protected PlayerController aggroTarget;
    /// <summary>
    /// Filled from the runtime class name in Start and OnLevelWasLoaded. The heal value lets allies
    /// count in the AddStatusWhen checks, and the chain values decide whether FindTargets forces
    /// the target.
    /// </summary>
    private eSkillType skillType = eSkillType.NONE;
    /// <summary>
    /// Makes LateUpdate look up battle and battleUI only on its first run after a load.
    /// OnLevelWasLoaded clears it so the lookups run once more.
    /// </summary>
    private bool bTravelUpdated;

    /// <summary>
    /// 경로 버프 중첩 제어용 변수
    /// </summary>
    protected bool postAddStatus;

    protected enum eSkillType
    {
        NONE,
        eSKILL_HEAL,
        eSkill_ChainTeamContinue,
        eSkill_ChainEnemyContinue
    }

    /// <summary>
    /// Debuffs taken from the owner by ShearDebuff for DeBuffShare. It is filled only when empty,
    /// so every target in one cast gets the same copies, and SkillPlay clears it.
    /// </summary>
    protected List<StatusEffectManager.Status> shareDebuff;
    /// <summary>
    /// Hash codes of targets that already got the unconditional multi-target bonus this cast.
    /// GetUnconditionalTarget rejects them, and SkillPlay clears the list.
    /// </summary>
    protected List<int> applyTarget_Hash;

    public virtual TargetType Target { get { return TargetType.Enemy; } }
    public bool Waiting { get; set; }
	/// <summary>
	/// For example, Cost 10 with skillTime 7.5 leaves 2.5; the result is never negative.
	/// </summary>
	public float RemainTime { get { return Mathf.Max(0.0f, Cost - skillTime); } }
    public bool EnoughCost { get { return Cost <= skillTime; } }
    public PlayerController Owner { get { return owner; } }
    /// <summary>
    /// True if either the action flag is set or the owner is in a skill state. IN_SKILL_ACTION
    /// below requires both.
    /// </summary>
    public bool IsPlaying { get { return inSkillAction || Owner != null && (Owner.StateName == "SkillMove" || Owner.StateName == "SkillAction"); } }
    public bool IN_SKILL_ACTION { get { return inSkillAction && Owner != null && (Owner.StateName == "SkillMove" || Owner.StateName == "SkillAction"); } }

    public float GetSkillRate()
    {
        return -Cost;
    }

    /// <summary>
    /// Holds only the primary target, or is null when there is none.
    /// </summary>
    public GameObject[] SelectedTargets
    {
        get { return (target != null) ? new[] { target.gameObject } : null; }
    }

    /// <summary>
    /// Makes EnoughCost true at once; the charge is consumed later, in SkillPlay.
    /// </summary>
    public void ForceMaxSkillCost()
    {
        skillTime = Cost;
    }

    /// <summary>
    /// Overwrites public fields of the runtime type by name through reflection. data.Params is
    /// applied first and fields second, so a key in both ends with the value from fields. Enums are
    /// parsed by name ignoring case; other types go through Convert.ChangeType, for example "Cost"
    /// = "12.5" sets Cost to 12.5. A pair that fails to convert is logged and skipped, and the
    /// remaining pairs still apply.
    /// </summary>
    public virtual void ApplySkillData(CSDataLibrary.CHeroSkillLevelData data, List<KeyValuePair<string, string>> fields = null)
    {
        System.Type type = this.GetType();

        if (data != null && data.Params != null)
        {
            foreach (CSDataLibrary.KeyValuePairString kv in data.Params)
            {
                System.Reflection.FieldInfo f = type.GetField(kv.Key);
                // Keys that match no field, and non-public fields, are silently ignored.
                if (f == null || f.IsPrivate)
                    continue;
                
                try
                {
                    object value = null;

                    if (f.FieldType.IsEnum)
                        value = System.Enum.Parse(f.FieldType, kv.Value, true);
                    else
                        value = System.Convert.ChangeType(kv.Value, f.FieldType);

                    f.SetValue(this, value);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(string.Format("{0}: {1} = '{2}' Casting error. {3}", gameObject.name, kv.Key, kv.Value, e.ToString()));
                }
            }
        }

        if (fields != null && fields.Count > 0)
        {
            foreach (KeyValuePair<string, string> kv in fields)
            {
                System.Reflection.FieldInfo f = type.GetField(kv.Key);
                if (f == null || f.IsPrivate)
                    continue;

                try
                {
                    object value = null;

                    if (f.FieldType.IsEnum)
                        value = System.Enum.Parse(f.FieldType, kv.Value, true);
                    else
                        value = System.Convert.ChangeType(kv.Value, f.FieldType);

                    f.SetValue(this, value);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(string.Format("{0}: {1} = '{2}' Casting error. {3}", gameObject.name, kv.Key, kv.Value, e.ToString()));
                }
            }   // foreach (KeyValuePair<string, string> kv in fields)
        }
    }

    /// <summary>
    /// 변경 세계관 정의 데이터로 ChangeValue를 설정한다. 
    /// Skill Setting Editor를 사용할 때는 이 함수를 이용하지 않도록 주의.
    /// 변경 세계관 인덱스에 따른 스킬 수치 변경 기능
    /// 원본 스킬 정의 정보에 변경 세계관 정의 정보로 대체하는 기능이다.
    /// </summary>
    public void ApplyWorldTypeSkillData()
    {
        System.Type type = this.GetType();

        if (ChangeType1.Equals("0") == false)
        {
            System.Reflection.FieldInfo field = type.GetField(ChangeType1);
            object value;
            if(field.FieldType.IsEnum)
                value = System.Enum.Parse(field.FieldType, ChangeValue1, true);
            else
                value = System.Convert.ChangeType(ChangeValue1, field.FieldType);
            field.SetValue(this, value);

            if (ChangeType2.Equals("0") == false)
            {
                System.Reflection.FieldInfo field1 = type.GetField(ChangeType2);
                if (field1.FieldType.IsEnum)
                    value = System.Enum.Parse(field1.FieldType, ChangeValue2, true);
                else
                    value = System.Convert.ChangeType(ChangeValue2, field1.FieldType);
                field1.SetValue(this, value);

                if (ChangeType3.Equals("0") == false)
                {
                    System.Reflection.FieldInfo field2 = type.GetField(ChangeType3);
                    if (field2.FieldType.IsEnum)
                        value = System.Enum.Parse(field2.FieldType, ChangeValue3, true);
                    else
                        value = System.Convert.ChangeType(ChangeValue3, field2.FieldType);
                    field2.SetValue(this, value);

                    if (ChangeType4.Equals("0") == false)
                    {
                        System.Reflection.FieldInfo field3 = type.GetField(ChangeType4);
                        if (field3.FieldType.IsEnum)
                            value = System.Enum.Parse(field3.FieldType, ChangeValue4, true);
                        else
                            value = System.Convert.ChangeType(ChangeValue4, field3.FieldType);
                        field3.SetValue(this, value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Distance and cone test for one character against this skill's Radius and Degree. A null
    /// character fails, and Radius 0 accepts anyone.
    /// </summary>
    public bool IsInRadius(PlayerController pc, Vector3 center, Vector3 forward)
    {
        if (pc == null)
            return false;

        if (Radius == 0.0f)
            return true;

        return IsInRadius(pc.LandPosition, pc.move_radius, center, forward, Radius, (float)Degree);
    }

    /// <summary>
    /// Passes when the distance is at most radius + targetRadius and, if degree is under 360, the
    /// direction passes a dot-product test. rate is the cosine to forward. Front targets must beat
    /// 1 - min(180, degree)/180: at degree 90 that threshold is 0.5, so a target 45° off (0.707) is
    /// in and one 70° off (0.342) is out. Back targets must fall below -(1 - max(0,
    /// degree-180)/180): at degree 270 that is -0.5, so a target straight behind (-1) is in. A
    /// target exactly sideways, or at the centre itself, gives rate 0 and fails.
    /// </summary>
    public static bool IsInRadius(Vector3 targetPos, float targetRadius, Vector3 center, Vector3 forward, float radius, float degree)
    {
        if (Vector3.Distance(center, targetPos) <= radius + targetRadius)
        {
            if (degree < 360.0f)
            {
                float rate = Vector3.Dot((targetPos - center).normalized, forward);
                if (0 <= rate)  // 우측 이동값, 180보다 작은 각을 반으로 나누어 비교
                {
                    float compare = (1.0f - (Mathf.Min(180.0f, degree) / 2f / 90f));
                    if (rate > compare)
                        return true;
                }
                else
                {   // 좌측 이동값, 180보다 큰 각을 반으로 나누어 비교
                    float compare = -(1.0f - (Mathf.Max(0f, (degree - 180.0f)) / 2f / 90f));
                    if (rate < compare)
                        return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Measures from the owner's land position; the reach is Range plus the target's move_radius.
    /// For example, Range 3 and move_radius 0.5 accept distances up to 3.5.
    /// </summary>
    public bool IsInRange(PlayerController inTarget)
    {
        if (null == inTarget)
            return false;

        if (Range == 0.0f)
            return true;

        if (Vector3.Distance(Owner.LandPosition, inTarget.LandPosition) <= Range + inTarget.move_radius)
            return true;

        return false;
    }

    /// <summary>
    /// Looks up the owner's active-skill table rows and picks the one at Slot. A missing table or a
    /// Slot past its end gives an empty string.
    /// </summary>
    public virtual string GetName()
    {
        GameDataTable.CSkillDesc[] s = GameDataTable.Instance().GetActiveSkill(Owner.characterInfo.No);
        if (s == null || s.Length <= Slot)
            return string.Empty;

        return s[Slot].GetSkillName();
    }

    public virtual string GetDesc()
    {
        GameDataTable.CSkillDesc[] s = GameDataTable.Instance().GetActiveSkill(Owner.characterInfo.No);
        if (s == null || s.Length <= Slot)
            return string.Empty;

        return s[Slot].GetSkillDesc(Level, true);
    }

    public GameDataTable.CSkillDesc GetSkillDesc()
    {
        GameDataTable.CSkillDesc[] s = GameDataTable.Instance().GetActiveSkill(Owner.characterInfo.No);
        if (s != null && Slot < s.Length)
            return s[Slot];
        return null;
    }

	/// <summary>
	/// Copies tuning values from the first Skill component on another object. Icon, Slot, Level,
	/// AnimName, IgnoreRootMotionCollision, UseCinematicSlomo, bNoChangeCosutme, ChangeWorld and
	/// the Change slots are not copied, nor are fields declared only in derived classes.
	/// </summary>
	public virtual void CapyValue(GameObject _go)
	{
		Skill src = _go.GetComponent<Skill>();

		TrackingTarget = src.TrackingTarget;
		Cost = src.Cost;
		HPCost = src.HPCost;
        Interaction = src.Interaction;
        TargetCount = src.TargetCount;
        Range = src.Range;
        Radius = src.Radius;
        Degree = src.Degree;
        UseAbsoluteDegree = src.UseAbsoluteDegree;
        AbsoluteDegree = src.AbsoluteDegree;

        Amount = src.Amount;
        AmountBase = src.AmountBase;
        Status1_Type = src.Status1_Type;
        Status1_Rate = src.Status1_Rate;
        Status1_Amount = src.Status1_Amount;
        Status1_Duration = src.Status1_Duration;
        Status2_Type = src.Status2_Type;
        Status2_Rate = src.Status2_Rate;
        Status2_Amount = src.Status2_Amount;
        Status2_Duration = src.Status2_Duration;
        Status3_Type = src.Status3_Type;
        Status3_Rate = src.Status3_Rate;
        Status3_Amount = src.Status3_Amount;
        Status3_Duration = src.Status3_Duration;

        AddStatusWhen = src.AddStatusWhen;
        AddStatus = src.AddStatus;
        AddStatusRate = src.AddStatusRate;
        AddStatusAmount = src.AddStatusAmount;
        AddStatusAnimID = src.AddStatusAnimID;
        AddStatusAnimName = src.AddStatusAnimName;

        AddStatusEffectType = src.AddStatusEffectType;
        AddStatusEffectRate = src.AddStatusEffectRate;
        AddStatusEffectAmount = src.AddStatusEffectAmount;
        AddStatusEffectDuration = src.AddStatusEffectDuration;
	}

    public virtual void ApplyShootBone() { }

    /// <summary>
    /// Caches components and sets the opening charge. Only objects tagged Player, or any object in
    /// arena mode, get a starting skillTime; others keep the default of 0.
    /// </summary>
    protected virtual void Start()
    {
        owner = GetComponent<PlayerController>();
        animator = GetComponent<Animator>();
        battle = UtilFunctions.GetBattleScript();

        if (null != battle)
        {
            if ((CompareTag("Player")) || (battle.ArenaMode))
            {
                // WorldBoss 의 경우 Player 만. battle 시작 시 Skill Cool Time 이 없음에도 Skill 사용이 가능하여 강제로 설정해준다.
                if (null != UtilFunctions.GetBattleInfo() && UtilFunctions.GetBattleInfo().world == WORLD_TYPE.WORLDBOSS && owner.reviveNoDamage)
                {
                    // The starting charge is StartSkillTime plus a per-slot rate times the
                    // remaining gap to Cost. For example, StartSkillTime 2, Cost 10 and rate 0.25
                    // give 2 + 0.25 * 8 = 4.
                    float baseCoolTime = 0f;
                    if (null != owner)
                    {
                        float coolTimeDownRate = (Slot == 0) ? owner.characterInfo.firstSkillCoolTimeDownRate : owner.characterInfo.secondSkillCoolTimeDownRate;
                        baseCoolTime = coolTimeDownRate * (Cost - battle.StartSkillTime);
                    }

                    SetSkillTime(battle.StartSkillTime + baseCoolTime);
                    bSetOnLevelWasLoaded = true;
                }
                else if ((CompareTag("Monster")) && (battle.ArenaMode))
                {
                    float baseCoolTime = 0f;
                    if (null != owner)
                    {
                        float coolTimeDownRate = (Slot == 0) ? owner.characterInfo.firstSkillCoolTimeDownRate : owner.characterInfo.secondSkillCoolTimeDownRate;
                        baseCoolTime = coolTimeDownRate * (Cost - battle.StartSkillTime);
                    }

                    SetSkillTime(battle.StartSkillTime + baseCoolTime);
                    bSetOnLevelWasLoaded = true;
                }
                else
                {
                    SetSkillTime(battle.StartSkillTime);
                }
            }

            // The match is on the exact class name, so a subclass with another name does not get
            // these behaviours.
            if (GetType().Name.Equals("Skill_Heal"))
                skillType = eSkillType.eSKILL_HEAL;
            else if (GetType().Name.Equals("Skill_ChainTeamContinue"))
                skillType = eSkillType.eSkill_ChainTeamContinue;
            else if (GetType().Name.Equals("Skill_ChainEnemyContinue"))
                skillType = eSkillType.eSkill_ChainEnemyContinue;
        }
    }

    /// <summary>
    /// Runs when Unity loads a scene. It sets the cooldown only when no Battle was cached before
    /// and one exists now, using the rate formula for any Player or arena object, whatever the
    /// world type. It also re-arms the one-time lookups in LateUpdate.
    /// </summary>
    void OnLevelWasLoaded()
    {
        Battle b = UtilFunctions.GetBattleScript();
        if ((null == battle) && (b))
        {
            // Player 또는 ArenaMode 의 경우 Time 값을 초기화 시켜준다.
            if ((CompareTag("Player")) || (b.ArenaMode))
            {
                battle = b;
                float baseCoolTime = 0f;
                if (null != owner)
                {
                    float coolTimeDownRate = (Slot == 0) ? owner.characterInfo.firstSkillCoolTimeDownRate : owner.characterInfo.secondSkillCoolTimeDownRate;
                    baseCoolTime = coolTimeDownRate * (Cost - battle.StartSkillTime);
                }

                SetSkillTime(battle.StartSkillTime + baseCoolTime);
            }
        }

        bTravelUpdated = false;
        bSetOnLevelWasLoaded = true;

        if (GetType().Name.Equals("Skill_Heal"))
            skillType = eSkillType.eSKILL_HEAL;
        else if (GetType().Name.Equals("Skill_ChainTeamContinue"))
            skillType = eSkillType.eSkill_ChainTeamContinue;
        else if (GetType().Name.Equals("Skill_ChainEnemyContinue"))
            skillType = eSkillType.eSkill_ChainEnemyContinue;

    }

	/// <summary>
	/// With TrackingTarget, the owner keeps facing a living target during the action, but not while
	/// walking in SkillMove.
	/// </summary>
	protected virtual void Update()
	{
		if(inSkillAction && TrackingTarget && target != null && !target.IsDead && Owner.StateName != "SkillMove")
			Owner.SetRotation(target.LandPosition);

		if(inSkillAction && UseCinematicSlomo)
		{
			// Compensates for the world slow motion started in SkillPlay. At timeScale 0.001 the
			// speed becomes 500, so the animation runs at 0.5 of real time while the world nearly
			// freezes.
			if(cinematic)
				animator.speed = 0.5f / Time.timeScale;
			else
				animator.speed = 1.0f;
		}
	}

	/// <summary>
	/// Charges skillTime while the battle is playing. Player-tagged or arena skills charge every
	/// frame; other skills charge only while their owner is not playing a skill.
	/// </summary>
	protected virtual void LateUpdate()
	{
        if (null == battle && !bTravelUpdated)
            battle = UtilFunctions.GetBattleScript();
        if (battle && Owner != null)
        {
            if (battle.IsPlaying)
            {
                bool bPlayer = (CompareTag("Player")) || (battle.ArenaMode);
                bool bMonster = !bPlayer && !owner.IsPlayingSkill;

                if (bPlayer || bMonster)
                {
                    // Scale = 1 - SkillCostDown.Amount + SkillCostUp.Amount, floored at 0. For
                    // example, an active Down of 0.3 gives 0.7 charge per second, and a Down of
                    // 1.5 stops charging.
                    float timeScale = 1.0f;
                    if (Owner.Status[EffectType.SkillCostDown].isActive)
                        timeScale -= Owner.Status[EffectType.SkillCostDown].Amount;
                    if (Owner.Status[EffectType.SkillCostUp].isActive)
                        timeScale += Owner.Status[EffectType.SkillCostUp].Amount;
                    timeScale = Mathf.Max(0.0f, timeScale);
                    skillTime += timeScale * Time.deltaTime;
                }
            }   // if (battle.IsPlaying)
        }

        if (null == battleUI && !bTravelUpdated)
            battleUI = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();

        if (!bTravelUpdated)
            bTravelUpdated = true;
	}

    /// <summary>
    /// Returns false only when Hold is active and the target is out of range. Every other outcome
    /// returns true, including lacking cost, being unable to cast, or finding no target. The charge
    /// is not spent here but later in SkillPlay.
    /// </summary>
    public bool DoSkill(bool bAuto = false)
    {
        if (owner.CanUseSkill)
        {
            if (EnoughCost)
            {
                // Clears the previous cast's target so AutoSelect and FindTargets start fresh.
                target = null;

                bool bPlayer = ("Player" == tag);
                bool bAutoSelect = (Owner.AutoSkillMode) || (bAuto);

                AI_Base ai = GetComponent<AI_Base>();
                // An AI that is running forces automatic selection even for player characters.
                if ((null != ai) && (ai.UseAI))
                {
                    bAutoSelect = true;
                }

                // Manual player cast: the HUD shows the selection and later calls
                // SelectedSkillInteraction.
                if ((bPlayer) && (false == bAutoSelect) && (Interaction != InteractionType.None))
                {
                    if (battleUI)
                    {
                        battleUI.SetSkillInteraction(this);
                    }
                }
                else if (AutoSelect())
                {
                    // A held owner cannot walk, so the cast starts only if the target is already
                    // in range.
                    if (Owner.Status[EffectType.Hold].isActive)
                    {
                        if (IsInRange(target))
                        {
                            DoSkillState();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        DoSkillState();
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Takes the first non-null, living PlayerController in the array as the target. If there is
    /// none, target stays cleared from DoSkill, and DoSkillState stops with a warning unless
    /// Interaction is None.
    /// </summary>
    public void SelectedSkillInteraction(GameObject[] selectedObjects)
	{
        for (int i = 0; i < selectedObjects.Length; ++i)
		{
            GameObject go = selectedObjects[i];
            if (null == go)
                continue;

            PlayerController pc = go.GetComponent<PlayerController>();
            if (null == pc || pc.IsDead)
                continue;

            target = pc;
            break;
        }

		DoSkillState();
	}

	/// <summary>
	/// Floors at 0. For example, skillTime 2 minus an interrupt of 5 becomes 0.
	/// </summary>
	public void SetSkillTime(float time)
	{
		skillTime = Mathf.Max(0.0f, time);
	}

    /// <summary>
    /// Picks target and returns whether one was found. The search path runs for Character
    /// interaction, or for Skill_Attack with None interaction and Aggro in any slot. Otherwise Team
    /// skills target the owner and Enemy skills pick within Radius; for All or Self, target stays
    /// null.
    /// </summary>
    protected virtual bool AutoSelect()
    {
        bool bPreFind = false;

        if (Interaction == InteractionType.Character)
        {
            bPreFind = true;
        }
        else if (Interaction == InteractionType.None)
        {
            if (GetType().Name.Equals("Skill_Attack"))
            {
                if (Status1_Type == EffectType.Aggro || Status2_Type == EffectType.Aggro || Status3_Type == EffectType.Aggro)
                {
                    bPreFind = true;
                }
            }
        }

        if (bPreFind)
        {
            PlayerController foundTarget = null;

            string searchTag = null;
            if (Target == TargetType.Team)
            {
                searchTag = owner.MemberTag;
            }
            else if (Target == TargetType.Enemy)
            {
                searchTag = owner.EnemyTag;
            }

            // Candidate priority: the AI's aggro target, then selectedTarget, attackTarget and
            // AggroTarget. Each later one is tried only if the previous is missing or dead and
            // carries the searched tag. For All skills only the AI's aggro target is tried before
            // the random fallback.
            AI_Base ai = GetComponent<AI_Base>();
            if ((null != ai) && (ai.AggroTarget))
            {
                foundTarget = ai.AggroTarget.GetComponent<PlayerController>();
            }

            if (Target != TargetType.All)
            {
                if ((null == foundTarget) || (foundTarget.IsDead))
                {
                    if ((null != owner.selectedTarget) && (owner.selectedTarget.CompareTag(searchTag)))
                    {
                        foundTarget = owner.selectedTarget.GetComponent<PlayerController>();
                    }
                }

                if ((null == foundTarget) || (foundTarget.IsDead))
                {
                    if ((null != owner.attackTarget) && (owner.attackTarget.CompareTag(searchTag)))
                    {
                        foundTarget = owner.attackTarget.GetComponent<PlayerController>();
                    }
                }

                if ((null == foundTarget) || (foundTarget.IsDead))
                {
                    if ((null != owner.AggroTarget) && (owner.AggroTarget.CompareTag(searchTag)))
                    {
                        foundTarget = owner.AggroTarget.GetComponent<PlayerController>();
                    }
                }
            }

            // Rejects dead or invisible candidates, candidates on the wrong side for Enemy/Team
            // skills, and summoned heroes.
            if (foundTarget)
            {
                if (foundTarget.IsDead || foundTarget.IsInvisible)
                {
                    foundTarget = null;
                }
            }

            if (null != foundTarget)
            {
                if (Target == TargetType.Enemy && foundTarget.tag != owner.EnemyTag)
                {
                    foundTarget = null;
                }
                else if (Target == TargetType.Team && foundTarget.tag != owner.MemberTag)
                {
                    foundTarget = null;
                }
                else if (UtilFunctions.IsSummonHero(foundTarget))
                {
                    foundTarget = null;
                }
            }

            if ((null == foundTarget) || (foundTarget.IsDead))
            {
                // The fallback picks a random character from FindTargets, leaving out those still
                // in the FirstGoInside state.
                List<PlayerController> charList = FindTargets(false, false, true);
                if (null != charList && 0 < charList.Count)
                {
                    foundTarget = UtilFunctions.GetRandValue<PlayerController>(charList);
                }
            }

            if ((foundTarget) && (foundTarget.IsDead))
            {
                foundTarget = null;
            }

            if (null != foundTarget)
            {
                target = foundTarget;
            }
        }
        else
        {
            if (Target == TargetType.Team)
            {
                target = Owner;
            }
            else if (Target == TargetType.Enemy)
            {
                PlayerController foundTarget = null;

                AI_Base ai = GetComponent<AI_Base>();
                if ((null != ai) && (ai.AggroTarget))
                {
                    foundTarget = ai.AggroTarget.GetComponent<PlayerController>();
                }

                // An AI aggro target is kept only if it is inside IsInRadius; otherwise a random
                // in-radius enemy is chosen.
                if (null == foundTarget || (false == IsInRadius(foundTarget)))
                {
                    foundTarget = null;

                    List<PlayerController> playerList = FindTargets(true);
                    if (null != playerList && 0 < playerList.Count)
                    {
                        for (int i = 0; i < playerList.Count; ++i)
                        {
                            PlayerController pc = playerList[i];

                            if (false == IsInRadius(pc))
                            {
                                playerList.RemoveAt(i);
                                // After a removal the scan restarts from index 0, so the loop ends
                                // with only in-radius characters left.
                                i = -1;
                                continue;
                            }
                        }

                        if(0 < playerList.Count)
                        {
                            foundTarget = UtilFunctions.GetRandValue<PlayerController>(playerList);
                        }
                    }
                }

                if (null != foundTarget)
                {
                    target = foundTarget;
                }
            }
        }
		return target != null;
	}

	protected virtual bool HasStatus(EffectType effType)
	{
		return Status1_Type == effType || Status2_Type == effType || Status3_Type == effType;
	}

	/// <summary>
	/// Gathers PlayerControllers from the objects with the tag. It skips null objects and
	/// components, dead characters when excludeDead is set, and characters in FirstGoInside when
	/// insideArea is set.
	/// </summary>
	protected List<PlayerController> FindCharacters(string inTag, bool excludeDead = true, bool insideArea = false)
	{
		GameObject[] objs = UtilFunctions.GetPlayers(inTag);
		List<PlayerController> characters = new List<PlayerController>();

		bool findInsideArea = false;
		if (insideArea)
			findInsideArea = true;

		for (int i = 0; i < objs.Length; ++i)
		{
			GameObject go = objs[i];
			if (null == go)
				continue;

			PlayerController pc = go.GetComponent<PlayerController>();
			if (null == pc || (excludeDead && pc.IsDead))
				continue;
			
			if (findInsideArea && pc.StateName == "FirstGoInside")
				continue;

			characters.Add(pc);
		}

		return characters;
	}

    /// <summary>
    /// Builds the final target list: filter the candidates, cut the list to TargetCount at random,
    /// then put the primary target first. For example, TargetCount 3 with 6 valid enemies including
    /// target: removing target leaves 5 and a budget of 2, random removal leaves 2, and inserting
    /// target gives 3. With TargetCount 1 only the target remains.
    /// </summary>
    protected List<PlayerController> FindTargets(bool ignoreTargetCount = false, bool includeInvisibleTeam = false, bool insideArea = false)
	{
		List<PlayerController> characters = null;
        bool bSummonSkillCheck = false;

		switch (Target)
		{
		case TargetType.Enemy:
                characters = FindCharacters(owner.EnemyTag, true, insideArea);
			break;
		case TargetType.Team:
                characters = FindCharacters(owner.MemberTag);
                if (GetType().Name.Equals("Skill_GlobalTeam") || GetType().Name.Equals("Skill_Heal"))
                    bSummonSkillCheck = true;
			break;
		case TargetType.All:
                characters = FindCharacters(owner.EnemyTag);
                characters.AddRange(FindCharacters(owner.MemberTag));
			break;
		}

		if (null != characters)
		{
			for (int i = characters.Count - 1; i > -1; i--)
			{
				// Drops dead characters, invisible enemies and uninitialised characters. With
				// includeInvisibleTeam, living allies that fail these checks are kept.
				if (characters[i].IsDead ||
					(owner.EnemyTag.Equals(characters[i].tag) && characters[i].IsInvisible) ||
					characters[i].bInit == false)
                {
                    if (false == characters[i].IsDead && includeInvisibleTeam && characters[i].CompareTag(owner.MemberTag))
                    {
                        continue;
                    }
                    else
                    {
                        characters.RemoveAt(i);
                        continue;
                    }
                }
                else
                {
                    if (bSummonSkillCheck)
                    {
                        // Heal and GlobalTeam skills drop summoned heroes while more than one
                        // candidate remains. Scanning runs backwards, so a list of only summons
                        // keeps its first entry.
                        if (characters[i].summon_Hero && characters.Count > 1)
                        {
                            characters.RemoveAt(i);
                            continue;
                        }
                    }
                }
			}

			int targetCount = ignoreTargetCount ? characters.Count : TargetCount;
            bool bClearChainTarget = false;

			if (target != null)
			{
                // For chain skills, a target on the wrong side is not forced into the list and
                // stays an ordinary candidate.
                if (skillType == eSkillType.eSkill_ChainTeamContinue && !target.CompareTag(owner.MemberTag))
                {
                    bClearChainTarget = true;
                }
                else if (skillType == eSkillType.eSkill_ChainEnemyContinue && target.CompareTag(owner.MemberTag))
                {
                    bClearChainTarget = true;
                }

                if(!bClearChainTarget)
                {
                    characters.Remove(target);
                    targetCount--;
                }
			}

			if (characters.Count > 0)
			{
				bool nearTargetFirst = false;
				// Nearest-only selection applies only when the owner has no attack or aggro
				// target.
				if (null == owner.attackTarget && null == owner.AggroTarget)
				{
					if (GetType().Name.Equals("Skill_Attack") && Target == TargetType.Enemy && Interaction == InteractionType.Character)
					{
						nearTargetFirst = true;
					}
					// 예외처리
					// 벨라니 셀레스타인 스킬 초창기 처리 후 수정되어 수치 문제가 생김 
					// 벨라니 스킬은 가장 가까운 적을 대상으로 스킬을 처리해야함
					else if (GetType().Name.Equals("Skill_HideTargetAround"))
					{
						// Drops the last digit of the character number before comparing, so every
						// number sharing that prefix matches.
						string heroId = owner.characterInfo.No.ToString();
						int len = heroId.Length;
						heroId = heroId.Substring(0, len - 1);

						if (heroId.Equals("70410"))
						{
							nearTargetFirst = true;
						}
					}
				}

				if (nearTargetFirst)
				{
					int nearIndex = -1;
					float nearDistance = -1f;
					for (int i = 0; i < characters.Count; i++)
					{
						if (i == 0)
						{
							nearDistance = Vector3.Distance(Owner.LandPosition, characters[i].LandPosition);
							nearIndex = 0;
						}
						else
						{
							float dist = Vector3.Distance(Owner.LandPosition, characters[i].LandPosition);
							if (nearDistance > dist)
							{
								nearDistance = dist;
								nearIndex = i;
							}
						}
					}

					PlayerController nearTarget = characters[nearIndex];
					// Keeps only the nearest character. On equal distances the earlier one wins,
					// because the comparison is strict.
					characters.RemoveAll(T => T != nearTarget);
				}
				else
				{
					while (0 < TargetCount && targetCount < characters.Count)
					{
						PlayerController random = UtilFunctions.GetRandValue<PlayerController>(characters);
						characters.Remove(random);
					}
				}
			}

            if (target != null && !bClearChainTarget)
			{
                // An enemy target is put back only if visible, and an ally target only when the
                // owner is not Charmed; otherwise the primary target is left out.
                if (!target.CompareTag(owner.MemberTag))
                {
                    if (!target.IsInvisible)
                        characters.Insert(0, target);
                }
                else if (!Owner.Status[EffectType.Charmed].isActive)
                {
                    characters.Insert(0, target);
                }
			}
		}
		return characters;
	}

	/// <summary>
	/// Uses the owner's position and facing, or with UseAbsoluteDegree the world origin and yaw
	/// AbsoluteDegree. For example, 90 faces +X.
	/// </summary>
	public virtual bool IsInRadius(PlayerController inTarget)
	{
        Vector3 center = Owner.LandPosition;
        Vector3 forward = Owner.transform.forward;

        if (UseAbsoluteDegree)
        {
            center = Vector3.zero;
            forward = Quaternion.Euler(0f, (float)AbsoluteDegree, 0f) * Vector3.forward;
        }

        return IsInRadius(inTarget, center, forward);
	}

    protected virtual float GetAmount(PlayerController inTarget = null)
    {
        return GetAmount(Owner, inTarget, Amount, AmountBase);
    }

    /// <summary>
    /// Multiplies the chosen stat by inAmount. For example, HPMaximum 5000 with 0.2 gives 1000. The
    /// target-based bases give 0 when there is no target, as do None and ATKFixedDamage.
    /// </summary>
    protected static float GetAmount(PlayerController inOwner, PlayerController inTarget, float inAmount, AmountBaseType inBase)
    {
        switch (inBase)
        {
            case AmountBaseType.AttackPoint:
                return inOwner.AttackPoint * inAmount;
            case AmountBaseType.DefPoint:
                return inOwner.DefPoint * inAmount;
            case AmountBaseType.HP:
                return inOwner.HP * inAmount;
            case AmountBaseType.HPTarget:
                if (inTarget)
                    return inTarget.HP * inAmount;
                break;
            case AmountBaseType.HPMaximum:
                return inOwner.characterInfo.HPMaximum * inAmount;
            case AmountBaseType.HPTargetMaximum:
                if (inTarget)
                    return inTarget.characterInfo.HPMaximum * inAmount;
                break;
        }
        return 0.0f;
    }

    /// <summary>
    /// Starts a cast: a missing target aborts it unless Interaction is None. The Attack trigger is
    /// reset so a queued basic attack does not fire, and the conditional bonus is disarmed for this
    /// cast.
    /// </summary>
    protected virtual void DoSkillState()
    {
        if (null == target && Interaction != InteractionType.None)
        {
            Debug.LogWarning("Cannot found target!");
            return;
        }

        animator.ResetTrigger("Attack");
        readyAddStatusCondition = false;
        owner.SetState(SkillMove());

		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_DO_SKILL);
    }

    /// <summary>
    /// Commits the cast: the charge is spent here, so a SkillMove abandoned under Hold keeps it.
    /// Per-cast bonus state is reset, the HP cost is paid, the owner turns to face the target, and
    /// enemy targets become the owner's attack and selected targets. OnSkill is sent with Slot
    /// before SkillAction starts.
    /// </summary>
    protected virtual void SkillPlay()
    {
        if (battleUI)
        {
            battleUI.ShowSkillDesc(this);

            if (CompareTag("Player") && !owner.summon_Hero)
                battleUI.OnSkillUsingFx(owner.characterInfo.PLACE_INDEX, Slot);
        }

        skillTime = 0.0f;
        postAddStatus = false;
        if (null != shareDebuff)
            shareDebuff.Clear();
        if (null != applyTarget_Hash)
            applyTarget_Hash.Clear();

        Owner.bIgnoreRootMotionCollision = IgnoreRootMotionCollision;
        Owner.bMoveState = false;
        animator.SetBool("Move", false);
        if (0.0f < HPCost)
        {
            owner.SendMessage("OnUseDamage", Mathf.RoundToInt(Owner.HP * HPCost), SendMessageOptions.DontRequireReceiver);
        }

        if (!UseAbsoluteDegree && null != target && Owner != target)
        {
            Owner.SetRotation(target.LandPosition);
        }

        if (null != target && target.CompareTag(Owner.EnemyTag))
		{
            Owner.attackTarget = target.gameObject;
            Owner.selectedTarget = target.gameObject;
		}

		if(UseCinematicSlomo && battle)
		{
			cinematic = true;
			// Nearly freezes world time. Update compensates the animator, and the first
			// OnSkillAttack restores time.
			battle.SetSlomo(0.001f, 10f, true);

			if(battleUI)
				battleUI.StartBlackout(this);
		}

		gameObject.SendMessage("OnSkill", Slot, SendMessageOptions.DontRequireReceiver);
		Owner.SetState(SkillAction());
    }


    /// <summary>
    /// Walks toward a target beyond Range + move_radius. If Hold is active it gives up through
    /// DoNextAI without playing, so the charge is kept. Otherwise it waits out FirstGoInside, then
    /// steers each frame until the target is in range, dead, invisible or gone. SkillPlay then runs
    /// even if the target died on the way.
    /// </summary>
    protected virtual IEnumerator SkillMove()
    {
        if (target && 0.0f < Range
            && Vector3.Distance(target.LandPosition, Owner.LandPosition) >= Range + target.move_radius)
        {
            if (Owner.Status[EffectType.Hold].isActive)
            {
                owner.SetState(owner.DoNextAI());
            }
            else
            {
                while (target && target.StateName == "FirstGoInside")
                    yield return null;

                if (target)
                {
                    Owner.bMoveState = true;
                    Owner.moveTarget = target.gameObject;
                    Owner.SetRotation(target.LandPosition);

                    animator.SetBool("Move", true);
                    animator.Play("Run");

                    while (target && !target.IsDead && false == IsInRange(target) && false == target.IsInvisible)
                    {
                        Owner.moveTargetPos = target.LandPosition;

                        yield return null;
                    }
                }

                animator.SetBool("Move", false);
                Owner.bMoveState = false;

                SkillPlay();
            }
        }
        else
        {
            SkillPlay();
        }

        yield return null;
    }

    /// <summary>
    /// Returns the parameters of the slot holding type; a later slot overrides an earlier one. The
    /// slot's rate is rolled, and a failed roll zeroes all outputs. An unmatched type leaves rate 0
    /// and fails for any roll above 0. During the AddStatusAnimName animation after the bonus, only
    /// AddStatusEffectType answers, without a roll.
    /// </summary>
    protected bool GetStatusType(EffectType type, out float rate, out float amount, out float duration)
    {
        if (postAddStatus && AddStatus == AddStatusType.AddAnimation && !string.IsNullOrEmpty(AddStatusAnimName))
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(AddStatusAnimName))
            {
                if (type == AddStatusEffectType)
                {
                    rate = AddStatusEffectRate;
                    amount = AddStatusEffectAmount;
                    duration = AddStatusEffectDuration;
                    return true;
                }
                else
                {
                    rate = 0.0f;
                    amount = 0.0f;
                    duration = 0.0f;
                    return false;
                }
            }
        }

        rate = 0.0f;
        amount = 0.0f;
        duration = 0.0f;

        if (Status1_Type == type)
        {
            rate = Status1_Rate;
            amount = Status1_Amount;
            duration = Status1_Duration;
        }
        if (Status2_Type == type)
        {
            rate = Status2_Rate;
            amount = Status2_Amount;
            duration = Status2_Duration;
        }
        if (Status3_Type == type)
        {
            rate = Status3_Rate;
            amount = Status3_Amount;
            duration = Status3_Duration;
        }

        if (UtilFunctions.GetRand() > rate)
        {
            rate = 0.0f;
            amount = 0.0f;
            duration = 0.0f;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds a skill hit tagged with this instance's hash so OnVictimDamage can recognise it. The
    /// amount uses the condition as armed by earlier targets, since this target is checked only
    /// after ModifyAttack. For example, AddAmount with Amount 1.5, AddStatusAmount 0.5 and
    /// AttackPoint 200 gives 400.
    /// </summary>
    protected virtual HitInfo MakeHitInfo(PlayerController inTarget)
    {
        int value = 0;
        if (readyAddStatusCondition && AddStatus == AddStatusType.AddAmount)
        {
            value = Mathf.RoundToInt(GetAmount(Owner, inTarget, (Amount + AddStatusAmount), AmountBase));
        }
        else if (readyAddStatusCondition && AddStatus == AddStatusType.AddAttackSpeedAmount)
        {
            float attackSpeed = 0f;

            if (null != Owner && null != Owner.characterInfo)
            {
                float atkSpeed = Owner.GetAtkSpeed();
                // For example, Amount 1.0, attack speed 1.2 and AddStatusAmount 0.5 give a
                // multiplier of 1.6.
                attackSpeed = Amount + (atkSpeed * AddStatusAmount);
            }

            value = Mathf.RoundToInt(GetAmount(Owner, inTarget, attackSpeed, AmountBase));
        }
        else
        {
            value = Mathf.RoundToInt(GetAmount(inTarget));
        }

        HitInfo hit = new HitInfo(Owner, inTarget, value);
        hit.bSkill = true;
        hit.ExtraParam = GetHashCode();
        if (AmountBase == AmountBaseType.ATKFixedDamage)
        {
            hit.Damage = 0;
            hit.FixedDamage = Mathf.RoundToInt(Owner.AttackPoint * Amount);
        }

        float accuracy = 0.0f;
        float power = 0.0f;
        float length = 0.0f;
        // Each effect gets its own roll. If both Crush and FlyDamage pass, FlyDamage wins because
        // it is set last.
        if (GetStatusType(EffectType.Crush, out accuracy, out power, out length))
        {
            hit.Type = HitInfo.DamageType.Crush;
            hit.Accuracy = accuracy;
            hit.Power = power;
        }
        if (GetStatusType(EffectType.FlyDamage, out accuracy, out power, out length))
        {
            hit.Type = HitInfo.DamageType.FlyDamage;
            hit.Accuracy = accuracy;
            hit.Power = power;
        }
        if (GetStatusType(EffectType.Stun, out accuracy, out power, out length))
        {
            hit.bStun = true;
            hit.StunLength = length;
        }
        // The attacker's modifiers apply before the bonus, so a forced critical scales the already
        // modified damage.
        hit = Owner.ModifyAttack(hit, false);
        UpdateAddStatusCondition(inTarget, skillType);

        bool bAddStatusWhenCondition = readyAddStatusCondition || (AddStatusWhen == AddStatusWhenType.Critical && hit.bCritical);

        if (bAddStatusWhenCondition && UtilFunctions.GetRand() <= AddStatusRate)
        {
            switch (AddStatus)
            {
                case AddStatusType.Critical:
                    // This forces a critical only when the hit is not already critical and the
                    // IgnoreCritical flag of exInfo is clear. For example, damage 100 with CRIDMG_RATE 0.5
                    // becomes 150.
                    if (false == hit.bCritical && (hit.exInfo & (int)HitInfo.eExInfo.IgnoreCritical) == 0)
                    {
                        hit.bCritical = true;
                        hit.Damage += Mathf.RoundToInt(hit.Damage * hit.Attacker.CRIDMG_RATE);
                    }
                    break;
                case AddStatusType.IgnoreDef:
                    hit.IgnoreDefPoint = true;
                    hit.IgnoreDefPointAmount = AddStatusAmount;
                    break;
                case AddStatusType.InvaildReflection:
                    hit.exInfo |= (int)HitInfo.eExInfo.InvaildReflection;
                    break;
            }
        }

        return hit;
    }

    /// <summary>
    /// Mirrors MakeHitInfo but with no fixed damage, Crush, FlyDamage or Stun. ModifyAttack gets a
    /// team flag only when a Healer-job owner targets an ally.
    /// </summary>
    protected virtual HitInfo MakeHealInfo(PlayerController inTarget)
    {
        int value = 0;
        if (readyAddStatusCondition && AddStatus == AddStatusType.AddAmount)
        {
            value = Mathf.RoundToInt(GetAmount(Owner, inTarget, (Amount + AddStatusAmount), AmountBase));
        }
        else if (readyAddStatusCondition && AddStatus == AddStatusType.AddAttackSpeedAmount)
        {
            float attackSpeed = 0f;

            if (null != Owner && null != Owner.characterInfo)
            {
                float atkSpeed = Owner.GetAtkSpeed();
                attackSpeed = Amount + (atkSpeed * AddStatusAmount);
            }

            value = Mathf.RoundToInt(GetAmount(Owner, inTarget, attackSpeed, AmountBase));
        }
        else
        {
            value = Mathf.RoundToInt(GetAmount(inTarget));
        }

        HitInfo hit = new HitInfo(Owner, inTarget, value);
        hit.bSkill = true;
        hit.ExtraParam = GetHashCode();

        bool bTeam = inTarget.CompareTag(owner.MemberTag) && owner.characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer; 
        hit = Owner.ModifyAttack(hit, bTeam);
        UpdateAddStatusCondition(inTarget, skillType);

        bool bAddStatusWhenCondition = readyAddStatusCondition || (AddStatusWhen == AddStatusWhenType.Critical && hit.bCritical);

        if (bAddStatusWhenCondition && UtilFunctions.GetRand() <= AddStatusRate)
        {
            switch (AddStatus)
            {
                case AddStatusType.Critical:
                    if (false == hit.bCritical && (hit.exInfo & (int)HitInfo.eExInfo.IgnoreCritical) == 0)
                    {
                        hit.bCritical = true;
                        hit.Damage += Mathf.RoundToInt(hit.Damage * hit.Attacker.CRIDMG_RATE);
                    }
                    break;
                case AddStatusType.IgnoreDef:
                    hit.IgnoreDefPoint = true;
                    hit.IgnoreDefPointAmount = AddStatusAmount;
                    break;
                case AddStatusType.InvaildReflection:
                    hit.exInfo |= (int)HitInfo.eExInfo.InvaildReflection;
                    break;
            }
        }

        return hit;
    }

	protected static void PlayEffect(PlayerController inTarget, EffectType type)
	{
		if (inTarget != null)
			inTarget.PlayEffect(type, 0f);
	}

    // ImmuneCheck and display logic
    protected static bool ImmuneCheckAndDisplay(PlayerController inTarget, ImmuneType type)
    {
        if (inTarget && inTarget.IsImmune(type))
        {
            GameObject ui = UtilFunctions.GetUIRoot();
            if (ui)
            {
                UIBattleHUD hud = ui.GetComponent<UIBattleHUD>();
                if (hud)
                {
                    hud.OnImmune(inTarget, type);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends OnSkillAggro to inTarget with the character to focus on, and plays the aggro effect on
    /// that character.
    /// </summary>
    protected void Aggro(PlayerController inTarget, PlayerController inAggroTarget)
	{
		if (inTarget != null && inAggroTarget != null)
		{
			inTarget.SendMessage("OnSkillAggro", inAggroTarget.gameObject, SendMessageOptions.DontRequireReceiver);
			PlayEffect(inAggroTarget, EffectType.Aggro);
		}
	}

	/// <summary>
	/// Adds cost to every other enabled skill of the target, leaving out inSkill, with no upper
	/// limit. For example, skillTime 3 plus cost 2 gives 5.
	/// </summary>
	protected static void RecoveryCost(Skill inSkill, PlayerController inTarget, float cost)
	{
		if (inTarget != null)
		{
			PlayEffect(inTarget, EffectType.RecoveryCost);

			for (int i = 0; i < inTarget.Skills.Length; ++i)
			{
				if (inTarget.Skills[i] != null && inTarget.Skills[i].enabled && inTarget.Skills[i] != inSkill)
					inTarget.Skills[i].SetSkillTime(inTarget.Skills[i].skillTime + cost);
			}
		}
	}

	/// <summary>
	/// After the immunity check and CheckApplyEffect, which may change the amount to outCost,
	/// subtracts it from every enabled skill of the target, floored at 0. For example, 4 minus 6
	/// gives 0.
	/// </summary>
	protected static void InterruptCost(PlayerController inOwner, PlayerController inTarget, float cost)
	{
		if (inTarget != null)
		{
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.InterruptCost))
            {
                return;
            }

            float outCost;
            if (inTarget.CheckApplyEffect(EffectType.InterruptCost, cost, out outCost, inOwner.HitRate))
			{
				PlayEffect(inTarget, EffectType.InterruptCost);

				if (inTarget.Skills != null)
				{
					for (int i = 0; i < inTarget.Skills.Length; ++i)
					{
						if (inTarget.Skills[i] != null && inTarget.Skills[i].enabled)
							inTarget.Skills[i].SetSkillTime(inTarget.Skills[i].skillTime - outCost);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same as the overload above, but takes an explicit hit rate; the reflection path in
	/// AddSkillEffect passes 999.
	/// </summary>
	protected static void InterruptCost(float hitRate, PlayerController inTarget, float cost)
	{
		if (inTarget != null)
		{
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.InterruptCost))
            {
                return;
            }

            float outCost;
			if (inTarget.CheckApplyEffect(EffectType.InterruptCost, cost, out outCost, hitRate))
			{
				PlayEffect(inTarget, EffectType.InterruptCost);

				if (inTarget.Skills != null)
				{
					for (int i = 0; i < inTarget.Skills.Length; ++i)
					{
						if (inTarget.Skills[i] != null && inTarget.Skills[i].enabled)
							inTarget.Skills[i].SetSkillTime(inTarget.Skills[i].skillTime - outCost);
					}
				}
			}
		}
	}

	/// <summary>
	/// Extends the target's active buffs, with no immunity or hit check.
	/// </summary>
	protected static void AddDurationBuff(PlayerController inTarget, float time)
	{
		if (inTarget != null)
		{
			inTarget.AddActiveBuffTime(true, time);
			PlayEffect(inTarget, EffectType.AddDurationBuff);
		}
	}

	/// <summary>
	/// Extends the target's debuffs by the time CheckApplyEffect returns, after the immunity check.
	/// </summary>
	protected static void AddDurationDebuff(PlayerController inOwner, PlayerController inTarget, float time)
	{
		if (inTarget != null)
		{
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.AddDurationDebuff))
            {
                return;
            }

            float outTime;
            if (inTarget.CheckApplyEffect(EffectType.AddDurationDebuff,
				time, out outTime, inOwner.HitRate))
			{
				PlayEffect(inTarget, EffectType.AddDurationDebuff);
				inTarget.AddActiveBuffTime(false, outTime);
			}
		}
	}

	protected static void AddDurationDebuff(float HitRate, PlayerController inTarget, float time)
	{
		if (inTarget != null)
		{
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.AddDurationDebuff))
            {
                return;
            }

            float outTime;
            if (inTarget.CheckApplyEffect(EffectType.AddDurationDebuff,
				time, out outTime, HitRate))
			{
				PlayEffect(inTarget, EffectType.AddDurationDebuff);
				inTarget.AddActiveBuffTime(false, outTime);
			}
		}
	}

	/// <summary>
	/// Succeeds when the owner's HitRate is at least the target's Resist, with no random roll;
	/// otherwise the HUD shows a resist. A successful removal arms the condition for a
	/// RemoveBuff-when skill.
	/// </summary>
	protected static void RemoveBuff(Skill inSkill, PlayerController inTarget, int count)
	{
		if (inTarget != null)
		{
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.RemoveBuff))
            {
                return;
            }

            if (inSkill.Owner.HitRate >= inTarget.Resist)
            {
                if (inTarget.RemoveActiveBuff(true, count))
                {
                    PlayEffect(inTarget, EffectType.RemoveBuff);
                    if (inSkill && inSkill.AddStatusWhen == AddStatusWhenType.RemoveBuff)
                        inSkill.readyAddStatusCondition = true;
                }
            }
            else
            {
                GameObject ui = UtilFunctions.GetUIRoot();
                if (ui != null)
                {
                    UIBattleHUD hud = ui.GetComponent<UIBattleHUD>();
                    if (hud != null)
                    {
                        hud.OnMagicResist(inTarget);
                    }
                }
            }
		}
	}

	/// <summary>
	/// Has no immunity or resist check. A successful removal arms the condition for a
	/// RemoveDebuff-when skill.
	/// </summary>
	protected static void RemoveDebuff(Skill inSkill, PlayerController inTarget, int count)
	{
		if (inTarget != null && inTarget.RemoveActiveBuff(false, count))
		{
			PlayEffect(inTarget, EffectType.RemoveDebuff);
			if (inSkill && inSkill.AddStatusWhen == AddStatusWhenType.RemoveDebuff)
				inSkill.readyAddStatusCondition = true;
		}
	}
     
    /// <summary>
    /// Variant for callers with no Skill: it takes the hit rate directly and never arms a
    /// condition.
    /// </summary>
    protected static void RemoveBuff_Passive(float _hitRate, PlayerController inTarget, int count)
    {
        if (inTarget != null)
        {
            if (ImmuneCheckAndDisplay(inTarget, ImmuneType.RemoveBuff))
            {
                return;
            }

            if (_hitRate >= inTarget.Resist)
            {
                if (inTarget.RemoveActiveBuff(true, count))
                {
                    PlayEffect(inTarget, EffectType.RemoveBuff);
                }
            }
            else
            {
                GameObject ui = UtilFunctions.GetUIRoot();
                if (ui != null)
                {
                    UIBattleHUD hud = ui.GetComponent<UIBattleHUD>();
                    if (hud != null)
                    {
                        hud.OnMagicResist(inTarget);
                    }
                }
            }
        }
     }

	// 피 흡수
	public static void AbsrobBlood(PlayerController inOwner, PlayerController inTarget, int damage)
	{
        if (inOwner == null)
			return;
        if (ImmuneCheckAndDisplay(inTarget, ImmuneType.Blood))
        {
            return;
        }

        float outValue;
        if (inTarget.CheckApplyEffect(EffectType.Blood, damage, out outValue, inOwner.HitRate))
		{
            damage = Mathf.RoundToInt(outValue);
            HITReportInfo rect = new HITReportInfo(damage, EffectType.Blood, inOwner.MyReportID, inOwner.characterInfo.No, inOwner.characterInfo.friendHero, inOwner.characterInfo.scenarioHero);
            inOwner.SendMessage("OnHeal", rect, SendMessageOptions.DontRequireReceiver);
			PlayEffect(inOwner, EffectType.Blood);
		}
    }

	/// <summary>
	/// Clears the action flag and movement overrides and releases the camera. isOneself suppresses
	/// the HUD cancel notice.
	/// </summary>
	protected virtual void OnSkillCancel(bool isOneself)
	{
		if (inSkillAction)
		{
			if (battle && battle.IsPlaying && battleUI != null && isOneself == false)
				battleUI.OnSkillCancel(Owner);

			inSkillAction = false;

            Hero_HideParts thisP = owner.GetComponent<Hero_HideParts>();
            if(thisP)
            {
                thisP.CancelSkill();
            }
		}

        if (Owner != null)
        {
            Owner.ignore_obstacle = false;
            Owner.bIgnoreRootMotionCollision = false;
        }

        GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
        if(cam)
        {
            cam.SendMessage("UnsetTarget", gameObject, SendMessageOptions.DontRequireReceiver);
        }
	}

	public virtual void DeleteHero_EndSkill()
	{
	}

	protected virtual void OnSkillStop()
	{
	}

	/// <summary>
	/// The first impact ends the slow motion and blackout; clearing cinematic keeps later impacts
	/// from resetting time again.
	/// </summary>
	protected virtual void OnSkillAttack(int impactIndex)
	{
		if(UseCinematicSlomo && battle)
		{
			if(cinematic)
				battle.SetSlomo(1.0f, 0.1f, false);

			if(battleUI)
				battleUI.EndBlackout(this);
			cinematic = false;
		}
	}

    /// <summary>
    /// Reacts only to hits built by this instance, matched by ExtraParam. It re-checks the
    /// condition, including criticals, then drains blood and calls PostApplyAddStatus. A slot-based
    /// Blood must pass two rolls against the same rate, one in GetStatusType and one here.
    /// </summary>
    protected virtual void OnVictimDamage(HitInfo info)
    {
        if (info.ExtraParam == GetHashCode())
        {
            UpdateAddStatusCondition(info.Victim, skillType);
            if (info.bCritical && AddStatusWhen == AddStatusWhenType.Critical)
                readyAddStatusCondition = true;

            bool bAddStatusBlood = readyAddStatusCondition && AddStatus == AddStatusType.StatusEffect && AddStatusEffectType == EffectType.Blood;

            float rate = 0.0f;
            float amount = 0.0f;
            float duration = 0.0f;
            if (GetStatusType(EffectType.Blood, out rate, out amount, out duration) || bAddStatusBlood)
            {
                if (bAddStatusBlood)
                {
                    rate = AddStatusEffectRate;
                    amount = AddStatusEffectAmount;
                    duration = AddStatusEffectDuration;
                }

                if (UtilFunctions.GetRand() <= rate)
                {
                    int blood = Mathf.RoundToInt(info.Damage * amount);
                    AbsrobBlood(Owner, info.Victim, blood);
                }
            }

            PostApplyAddStatus(info.Victim);
        }
    }

    // 선불스킬 여부 판단, ex) 충격파일 경우 : 모든 타겟에세 먼저 스턴, 이동불가등의 스킬을 추가 한 후에 차등 데미지를 줌
    protected bool IsFirstCheck_WhenStatus_MultiTarget()
    {
        if (AddStatusWhen == AddStatusWhenType.FixMinHP || AddStatusWhen == AddStatusWhenType.Unconditional)
        {
            return true;
        }
        return false;
    }

    protected bool IsFirstCheck_WhenStatus()
    {
        if (AddStatusWhen == AddStatusWhenType.FixMinHP)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 조건부 스킬을 사용할 경우에 체력 조건을 선 판단
    /// </summary>
    protected bool FirstCheck_StatusCondition(List<PlayerController> targetList)
    {
        if (AddStatusWhen == AddStatusWhenType.FixMinHP)
        {
            bool bActive = false;
            for (int i = 0; i < targetList.Count; ++i)
            {
                if (IsInRadius(targetList[i]))
                {
                    bool bSkillAdded = targetList[i].CompareTag(Owner.EnemyTag)
                        || (targetList[i].CompareTag(Owner.MemberTag) && skillType == eSkillType.eSKILL_HEAL);
                    if (bSkillAdded)
                    {
                        if (targetList[i].Status[EffectType.FixMinHp].isActive)
                        {
                            bActive = true;
                            break;
                        }   // if(targetList[i].Status[EffectType.FixMinHp].isActive)
                    }
                }   // (IsInRadius(targetList[i]))
            }   // for (int i = 0; i < targetList.Count; ++i)

            return bActive;
        }
        return false;
    }

	/// <summary>
	/// Arms the condition when the target is in the matching state. It never disarms it. Only
	/// enemies count, plus allies for heal skills.
	/// </summary>
	protected virtual void UpdateAddStatusCondition(PlayerController inTarget, eSkillType skillType)
	{
		if (inTarget != null)
		{
			bool bSkillAdded = inTarget.CompareTag(Owner.EnemyTag)
				|| (inTarget.CompareTag(Owner.MemberTag) && skillType == eSkillType.eSKILL_HEAL);

			switch (AddStatusWhen)
			{
			case AddStatusWhenType.Venom:
				if (bSkillAdded && inTarget.Status[EffectType.Venom].isActive)
					readyAddStatusCondition = true;
				break;
            case AddStatusWhenType.Poison:
				if (bSkillAdded && inTarget.Status[EffectType.Poison].isActive)
					readyAddStatusCondition = true;
                break;
			case AddStatusWhenType.Fear:
				if (bSkillAdded && inTarget.Status[EffectType.Fear].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Addicted:
				if (bSkillAdded && inTarget.Status[EffectType.Addicted].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Frost:
				if (bSkillAdded && inTarget.Status[EffectType.Frost].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Sleep:
				if (bSkillAdded && inTarget.IsSleep)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Stun:
				// Stun is judged by the groggy state.
				if (bSkillAdded && inTarget.IsGroggy) // replaced to groggy
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.MoveSpeedDown:
				if (bSkillAdded && inTarget.Status[EffectType.MoveSpeedDown].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.AttackSpeedDown:
				if (bSkillAdded && inTarget.Status[EffectType.AttackSpeedDown].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Kill:
				// Passes only if the target is already dead when this runs.
				if (bSkillAdded && inTarget.IsDead)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.AttackPointDown:
				if (bSkillAdded && inTarget.Status[EffectType.AttackPointDown].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.AttackPointUp:
				if (bSkillAdded && inTarget.Status[EffectType.AttackPointUp].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.CriticalUp:
				if (bSkillAdded && inTarget.Status[EffectType.CriticalUp].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.NotHeal:
				if (bSkillAdded && inTarget.Status[EffectType.NotHeal].isActive)
					readyAddStatusCondition = true;
				break;
			case AddStatusWhenType.Buff:
				if (bSkillAdded && inTarget.Status.IsActive)
				{
					List<StatusEffectManager.Status> list = inTarget.Status.GetStatusList();
					foreach (StatusEffectManager.Status sta in list)
					{
						if (inTarget.Status.IsBuff(sta.type))
						{
							readyAddStatusCondition = true;
							break;
						}
					}
				}
                break;
            case AddStatusWhenType.MoveSpeedUp:
                if (bSkillAdded && inTarget.Status[EffectType.MoveSpeedUp].isActive)
                    readyAddStatusCondition = true;
                break;
            // Any enemy, or any ally for heal skills, meets the condition.
            case AddStatusWhenType.Unconditional:
                if (bSkillAdded)
                    readyAddStatusCondition = true;
                break;
            }
		}
	}

    /// <summary>
    /// AddStatus관련 버프를 제외한 기본 버프를 건다
    /// </summary>
    protected virtual void PostApplyAddStatus(PlayerController inTarget)
    {
        if (postAddStatus)
            return;

        if (GetUnconditionalTarget(inTarget) == false)
            return;

        if (Status1_Type == EffectType.AirHold || Status1_Type == EffectType.Sleep)
        {
            if (this.AddStatusEffect(inTarget, Status1_Type, Status1_Rate, Status1_Amount, Status1_Duration))
            {
                // A target just held or put to sleep is dropped from the owner's attack and
                // selected fields.
                if (Owner.attackTarget == inTarget.gameObject || Owner.selectedTarget == inTarget.gameObject)
                {
                    Owner.attackTarget = null;
                    Owner.selectedTarget = null;
                }
            }
        }

        if (Status2_Type == EffectType.AirHold || Status2_Type == EffectType.Sleep)
        {
            if (this.AddStatusEffect(inTarget, Status2_Type, Status2_Rate, Status2_Amount, Status2_Duration))
            {
                if (Owner.attackTarget == inTarget.gameObject || Owner.selectedTarget == inTarget.gameObject)
                {
                    Owner.attackTarget = null;
                    Owner.selectedTarget = null;
                }
            }
        }

        if (Status3_Type == EffectType.AirHold || Status3_Type == EffectType.Sleep)
        {
            if (this.AddStatusEffect(inTarget, Status3_Type, Status3_Rate, Status3_Amount, Status3_Duration))
            {
                if (Owner.attackTarget == inTarget.gameObject || Owner.selectedTarget == inTarget.gameObject)
                {
                    Owner.attackTarget = null;
                    Owner.selectedTarget = null;
                }
            }
        }

        UpdateAddStatusCondition(inTarget, skillType);
        if (readyAddStatusCondition && AddStatus != AddStatusType.None && inTarget != null && UtilFunctions.GetRand() <= AddStatusRate)
		{
			switch (AddStatus)
			{
			case AddStatusType.AddAnimation:
                // An animator trigger takes precedence over playing a state by name.
                if (false == string.IsNullOrEmpty(AddStatusAnimID))
                {
                    animator.SetTrigger(AddStatusAnimID);
                }
                else if (false == string.IsNullOrEmpty(AddStatusAnimName))
                {
                    // NOTE: Crossfade에서 같은 애니메이션이 두번 실행되는 경우가 발생하여 수정
                    if (false == animator.GetCurrentAnimatorStateInfo(0).IsName(AddStatusAnimName))
                    {
                        animator.Play(AddStatusAnimName);
                    }
                }
				break;
			case AddStatusType.Explosion:
				GameObject root = UtilFunctions.GetUIRoot();
				if (root)
				{
					UIBattleHUD hud = root.GetComponent<UIBattleHUD>();
					if (hud && hud.EffectInfos.ContainsKey(EffectType.Bomb))
					{
						GameObject bombBody = hud.EffectInfos[EffectType.Bomb].Body;
						if (bombBody)
						{
							ParticleTerminator pt = bombBody.GetComponent<ParticleTerminator>();
							if (pt && pt.TerminateEffect)
							{
								Instantiate(pt.TerminateEffect, inTarget.transform.position, inTarget.transform.rotation);
							}
						}
					}
				}

				// Hits every living, visible, initialised ally of the victim whose radius touches
				// the victim's. For example, a base amount of 300 with AddStatusAmount 2 gives 600
				// to the victim and 300 to each neighbour, since integer division halves it.
				GameObject[] objs = UtilFunctions.GetPlayers(inTarget.MemberTag);
				for (int i = 0; i < objs.Length; ++i)
				{
					if (objs[i] == null)
						continue;

					PlayerController inPlayer = objs[i].GetComponent<PlayerController>();
					if (inPlayer == null || inPlayer.IsDead || inPlayer.IsInvisible || inPlayer.bInit == false)
						continue;

					if (Vector3.Distance(inTarget.LandPosition, inPlayer.LandPosition) <= inTarget.move_radius + inPlayer.move_radius)
					{
						HitInfo hit = new HitInfo(Owner, inPlayer, Mathf.RoundToInt(GetAmount(inTarget) * AddStatusAmount));
						if (inPlayer != inTarget)
							hit.Damage /= 2;

						hit.bSkill = true;
						hit.bForceDamageMotion = true;
						hit.Type = HitInfo.DamageType.FlyDamage;
						inPlayer.SendMessage("OnHit", hit, SendMessageOptions.DontRequireReceiver);
					}
				}
				break;
			case AddStatusType.StatusEffect:
                // Non-heal skills also try the effect on the owner. IsAllowApply treats the owner
                // as an ally, so only ally-allowed types land there.
                if (skillType != eSkillType.eSKILL_HEAL)
                {
                    AddStatusEffect(Owner, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
                    AddSkillEffect(Owner, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
                }
				AddStatusEffect(inTarget, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
				AddSkillEffect(inTarget, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
				break;
			case AddStatusType.BuffSteal:
                StealBuff(inTarget, true);
                break;
			case AddStatusType.DeBuffShare:
                // The owner's debuffs are taken once per cast, then shared with each target.
                if (shareDebuff == null || shareDebuff.Count == 0)
                    shareDebuff = owner.ShearDebuff(AddStatusAmount);
                DebuffShare(inTarget);
                break;
			case AddStatusType.BuffChange:
                BuffChange(inTarget);
                break;
			case AddStatusType.DeBuffChange:
                DebuffChange(inTarget);
                break;
			}
		}

        // In single mode, arming blocks further calls this cast. In multi mode the target's hash
        // is recorded instead, so each target is handled once; Skill_AttackHide skips the
        // recording.
        if (!IsUnconditionalMultiTaget())
        {
            if (readyAddStatusCondition)
            {
                postAddStatus = true;
            }
        }
        else
        {
            if (GetType().Name.Equals("Skill_AttackHide"))
                return;

            if (applyTarget_Hash == null)
                applyTarget_Hash = new List<int>();
            applyTarget_Hash.Add(inTarget.GetHashCode());
        }
    }

    /// <summary>
    /// Plays AnimName, then waits for that state and then Idle before finishing. With no AnimName
    /// it fires OnSkillAttack(-1) at once. Afterwards it resumes AI.
    /// </summary>
    protected virtual IEnumerator SkillAction()
	{
		inSkillAction = true;

		if (!string.IsNullOrEmpty(AnimName))
		{
			animator.Play(AnimName);

			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
            yield return owner.WaitForAnimState("Idle", float.MaxValue);
		}
		else
		{
			OnSkillAttack(-1);
		}

		inSkillAction = false;
		owner.SetState(owner.DoNextAI());

		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BATTLE_SKILL_ATTACK_END);

		yield return null;
	}

	/// <summary>
	/// Default filter: never decides, so IsAllowApply uses its tag rules.
	/// </summary>
	protected virtual bool FilterAllowApply(PlayerController inTarget, EffectType type, out bool bResult)
	{
		bResult = false;
		return false;
	}

	/// <summary>
	/// Null targets fail. After the filter, allies accept buffs, special statuses, cost recovery,
	/// buff extension, debuff removal and StatusReflection, plus Stone, AirHold and Aggro only for
	/// Team or All skills. Enemies accept debuffs, bad statuses, Crush, Curse, cost interrupt,
	/// debuff extension and buff removal, plus Aggro only for Enemy or All skills. Anything else,
	/// and characters with neither tag, are refused. For example, Stone on an ally from an Enemy
	/// skill fails.
	/// </summary>
	public static bool IsAllowApply(PlayerController inOwner, PlayerController inTarget, TargetType Target, EffectType type,
		 Delegate_FilterAllowApply filter = null)
	{
		if (inTarget == null)
			return false;

		if (filter != null)
		{
			bool bResult = false;
			if (filter(inTarget, type, out bResult) == true)
				return bResult;
		}

		if (inTarget.CompareTag(inOwner.MemberTag))
		{
			switch (type)
			{
            case EffectType.Invincibility:
			case EffectType.InvincibilityHealth:
			case EffectType.StatusBarrier:
			case EffectType.Shield:
			case EffectType.DotHeal:
            case EffectType.DamageReflection:
			case EffectType.DamageAbsorb:
            case EffectType.FixMinHp:
			case EffectType.ExchangeDamage:

			case EffectType.AttackPointUp:
			case EffectType.DefPointUp:
			case EffectType.AttackSpeedUp:
			case EffectType.MoveSpeedUp:
			case EffectType.SkillCostUp:
			case EffectType.CriticalUp:
			case EffectType.ResistUp:
			case EffectType.HitRateUp:
			case EffectType.TakeHealUp:
				return true;
			case EffectType.Stone:
			case EffectType.AirHold:
			case EffectType.Aggro:
				return Target == TargetType.All || Target == TargetType.Team;
			case EffectType.RecoveryCost:
			case EffectType.AddDurationBuff:
			case EffectType.RemoveDebuff:
            case EffectType.StatusReflection:
				return true;
			}
		}
		else if (inTarget.CompareTag(inOwner.EnemyTag))
		{
			switch (type)
			{
			case EffectType.AttackPointDown:
			case EffectType.DefPointDown:
			case EffectType.AttackSpeedDown:
			case EffectType.MoveSpeedDown:
			case EffectType.SkillCostDown:
			case EffectType.CriticalDown:
			case EffectType.ResistDown:
			case EffectType.HitRateDown:
			case EffectType.TakeHealDown:

			case EffectType.Bleed:
			case EffectType.Charmed:
			case EffectType.Fear:
			case EffectType.Hold:
			case EffectType.Frost:
			case EffectType.Stone:
			case EffectType.Stun:
			case EffectType.Sleep:
			case EffectType.Blind:
			case EffectType.Silence:
			case EffectType.NotHeal:
			case EffectType.NotAdd:
			case EffectType.Addicted:
			case EffectType.Poison:
			case EffectType.Venom:
			case EffectType.Bomb:
			case EffectType.AirHold:
                case EffectType.Crush:
                    return true;
			case EffectType.Aggro:
				return Target == TargetType.All || Target == TargetType.Enemy;
			case EffectType.InterruptCost:
			case EffectType.AddDurationDebuff:
			case EffectType.RemoveBuff:
                case EffectType.Curse:
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Handles effects that are not timed statuses: aggro, cost changes, duration changes and buff
	/// removal. These are gated by IsAllowApply and the rate roll.
	/// </summary>
	public static bool AddSkillEffect(PlayerController inOwner, Skill inSkill, PlayerController inTarget, TargetType targetType, EffectType type, float rate, float amount, float duration,
		Delegate_FilterAllowApply filter = null)
	{
		if (inTarget == null || type == EffectType.None)
			return false;

		if (IsAllowApply(inOwner, inTarget, targetType, type, filter) == false)
			return false;

		if (UtilFunctions.GetRand() > rate)
			return false;

		switch (type)
		{
		case EffectType.Aggro:
			{
				// Every living character opposing inTarget, except healers on the owner's side and
				// enemies still in FirstGoInside, is told to focus on inTarget.
				GameObject[] objs = UtilFunctions.GetPlayers(inTarget.EnemyTag);
				for (int j = 0; j < objs.Length; ++j)
				{
					if (objs[j] == null)
						continue;

					if (objs[j].tag == inOwner.tag)
					{
						PlayerController inMember = objs[j].GetComponent<PlayerController>();
						if ((inMember != null && inMember.bHealer) || inMember.IsDead)
							continue;
					}
					else
					{
						PlayerController inEnemy = objs[j].GetComponent<PlayerController>();
						if (inEnemy == null || inEnemy.StateName.Equals("FirstGoInside"))
							continue;
						if (inEnemy.IsDead == true)
							continue;
					}

					objs[j].SendMessage("OnSkillAggro",inTarget.gameObject, SendMessageOptions.DontRequireReceiver);
				}

                PlayEffect(inTarget, EffectType.Aggro);
            }
			break;
		case EffectType.RecoveryCost:
			RecoveryCost(inSkill, inTarget, amount);
			break;
		case EffectType.InterruptCost:
			// A target with StatusReflection sends the interrupt back to the owner at hit rate 999
			// and is unaffected itself. Nothing happens if the owner also reflects or is a Boss.
			if(inTarget.Status[EffectType.StatusReflection].isActive)
			{
                if (!inOwner.Status[EffectType.StatusReflection].isActive && !inOwner.Boss)
                {
                    float hitRate = 999f;
                    InterruptCost(hitRate, inOwner, amount);
                }					
			}
			else
			{
                InterruptCost(inOwner, inTarget, amount);
			}
			break;
		case EffectType.AddDurationBuff:
			AddDurationBuff(inTarget, amount);
			break;
		case EffectType.AddDurationDebuff:
			if (inTarget.Status[EffectType.StatusReflection].isActive)
			{
                if (!inOwner.Status[EffectType.StatusReflection].isActive && !inOwner.Boss)
				{
					float hitRate = 999f;
					AddDurationDebuff(hitRate, inOwner, amount);
				}
			}
			else
			{
				AddDurationDebuff(inOwner, inTarget, amount);
			}
			break;
		case EffectType.RemoveBuff:
            // A null skill means a passive source, which removes buffs without arming a condition.
            if (inSkill == null)
                RemoveBuff_Passive(inOwner.HitRate, inTarget, Mathf.RoundToInt(amount));
            else
                RemoveBuff(inSkill, inTarget, Mathf.RoundToInt(amount));
			break;
		case EffectType.RemoveDebuff:
			RemoveDebuff(inSkill, inTarget, Mathf.RoundToInt(amount));
			break;
		default:
			return false;
		}
		return false;
	}

    protected bool AddSkillEffects(PlayerController inTarget)
    {
		int appliedCount = 0;
        // During the bonus animation after the bonus was applied, only AddStatusEffectType is
        // applied.
        if (postAddStatus && AddStatus == AddStatusType.AddAnimation && !string.IsNullOrEmpty(AddStatusAnimName))
        {
             if (animator.GetCurrentAnimatorStateInfo(0).IsName(AddStatusAnimName))
             {
				if (AddSkillEffect(inTarget, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration))
					appliedCount++;
                 return 0 < appliedCount;
             }
        }

		if (AddSkillEffect(inTarget, Status1_Type, Status1_Rate, Status1_Amount, Status1_Duration))					appliedCount++;
		if (AddSkillEffect(inTarget, Status2_Type, Status2_Rate, Status2_Amount, Status2_Duration))					appliedCount++;
		if (AddSkillEffect(inTarget, Status3_Type, Status3_Rate, Status3_Amount, Status3_Duration))					appliedCount++;
        UpdateAddStatusCondition(inTarget, skillType);

        return 0 < appliedCount;
    }

	/// <summary>
	/// For Skill_CurseTeam under multi-aggro, Aggro applies only to aggroTarget. The skill's
	/// FilterAllowApply is passed as the filter.
	/// </summary>
	protected bool AddSkillEffect(PlayerController inTarget, EffectType type, float rate, float amount, float duration)
	{
		if(isMultiAggro && type == Skill.EffectType.Aggro && !inTarget.Equals(aggroTarget))
		{
			if(GetType().Name.Equals("Skill_CurseTeam"))
				return false;
		}

		return AddSkillEffect(this.Owner, this, inTarget, Target, type, rate, amount, duration, FilterAllowApply);
    }

    /// <summary>
    /// Applies a timed status after the gate and the rate roll. Addicted sets bossDamageDec to 2
    /// above 0.19, 1 above 0.09, else 0; with finalDamage the amount becomes damage * amount,
    /// otherwise bit 4 is added. For example, 0.15 without finalDamage gives 5. Bomb scales by
    /// GetAmount, so AttackPoint 200, Amount 1.5 and 0.4 give 120. InvincibilityHealth scales by
    /// the target's HPMaximum.
    /// </summary>
    public static bool AddStatusEffect(PlayerController inOwner, PlayerController inTarget, float inAmount, AmountBaseType inAmountBase, 
        TargetType targetType, EffectType type, float rate, float amount, float duration,
		Delegate_FilterAllowApply filter = null, bool dontDisplayMessage = false, bool finalDamage = false, int damage = 0)
	{
        if (null == inOwner || null == inTarget || type == EffectType.None)
            return false;

		if (IsAllowApply(inOwner, inTarget, targetType, type, filter) == false)
            return false;

        if (UtilFunctions.GetRand() > rate)
            return false;

        int bossDamageDec = 0;
        switch (type)
		{
        case EffectType.Addicted:
                if (amount > 0.19f)
                    bossDamageDec = 2;
                else if (amount > 0.09f)
                    bossDamageDec = 1;
                else
                    bossDamageDec = 0;

                if (finalDamage)
                    amount = damage * amount;
                else
                    bossDamageDec |= 4;
            break;
        case EffectType.Bomb:
			amount = GetAmount(inOwner, inTarget, inAmount, inAmountBase) * amount;
			break;
		case EffectType.InvincibilityHealth:
			amount = inTarget.characterInfo.HPMaximum * amount;
			break;
		}

		float hitRate = inOwner.HitRate;
        // Allies get float.MaxValue as the hit rate passed to ActiveStatus.
        if (inTarget.CompareTag(inOwner.MemberTag))
        {
            hitRate = float.MaxValue;
        }

		return inTarget.ActiveStatus(inOwner, type, amount, duration, 0f, hitRate, false, dontDisplayMessage, bossDamageDec);
	}

	protected bool AddStatusEffect(PlayerController inTarget, EffectType type, float rate, float amount, float duration, bool finalDamage = false, int damage = 0)
	{
		if (isMultiAggro && type == Skill.EffectType.Aggro && !inTarget.Equals(aggroTarget))
		{
			if (GetType().Name.Equals("Skill_CurseTeam"))
				return false;
		}

        return AddStatusEffect(Owner, inTarget, Amount, AmountBase, Target, type, rate, amount, duration, FilterAllowApply, dontDisplayMessage, finalDamage, damage);
    }

    /// <summary>
    /// Applies the three slots except AirHold and Sleep, which PostApplyAddStatus handles, then
    /// re-checks the condition. In the bonus-animation mode only AddStatusEffectType applies, with
    /// finalDamage forced off.
    /// </summary>
    protected bool AddStatusEffects(PlayerController inTarget, bool finalDamage = false, int damage = 0)
    {
		int appliedCount = 0;

        if (postAddStatus && AddStatus == AddStatusType.AddAnimation && !string.IsNullOrEmpty(AddStatusAnimName))
        {
             if (animator.GetCurrentAnimatorStateInfo(0).IsName(AddStatusAnimName))
             {
			    if (AddStatusEffectType != EffectType.AirHold && AddStatusEffectType != EffectType.Sleep && 
                    AddStatusEffect(inTarget, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration, false, 0))
				    appliedCount++;
                 return 0 < appliedCount;
             }
        }

		if (Status1_Type != EffectType.AirHold && Status1_Type != EffectType.Sleep && 
            AddStatusEffect(inTarget, Status1_Type, Status1_Rate, Status1_Amount, Status1_Duration, finalDamage, damage))		appliedCount++;
		if (Status2_Type != EffectType.AirHold && Status2_Type != EffectType.Sleep && 
            AddStatusEffect(inTarget, Status2_Type, Status2_Rate, Status2_Amount, Status2_Duration, finalDamage, damage))		appliedCount++;
		if (Status3_Type != EffectType.AirHold && Status3_Type != EffectType.Sleep &&
            AddStatusEffect(inTarget, Status3_Type, Status3_Rate, Status3_Amount, Status3_Duration, finalDamage, damage))		appliedCount++;
        UpdateAddStatusCondition(inTarget, skillType);

        return 0 < appliedCount;
    }

    /// <summary>
    /// Bosses are exempt, and a second AddStatusRate roll and an accuracy check must pass. With
    /// isBuff, StealBuff takes AddStatusAmount from inTarget and each taken status is reapplied to
    /// the owner at rate 1, so only ally-allowed types land.
    /// </summary>
    private void StealBuff(PlayerController inTarget, bool isBuff)
    {
        if (inTarget.Boss)
            return;

        if (UtilFunctions.GetRand() <= AddStatusRate)
        {
            int bCheckAccuracy = inTarget.CheckAccuracy(this.Owner.HitRate, false);
            if (bCheckAccuracy == 0)
            {
                return;
            }

            PlayerController source = null;
            PlayerController end = null;

            if (isBuff)
            {
                end = inTarget;
                source = Owner;
            }
            else
            {
                end = Owner;
                source = inTarget;
            }

            StatusEffectManager.Status[] stealEffect = end.StealBuff(AddStatusAmount, isBuff);
            if (stealEffect != null)
            {
                for (int i = 0; i < stealEffect.Length; ++i)
                {
                    AddStatusEffect(source, stealEffect[i].type, 1.0f, stealEffect[i].Amount, stealEffect[i].duration);
                    AddSkillEffect(source, stealEffect[i].type, 1.0f, stealEffect[i].Amount, stealEffect[i].duration);
                }
            }
        }
    }

    /// <summary>
    /// Bosses are exempt. After a roll and an accuracy check, each shared debuff is applied to the
    /// target at rate 1, and IsAllowApply keeps only the enemy-allowed ones.
    /// </summary>
    private void DebuffShare(PlayerController inTarget)
    {
        if (inTarget.Boss)
            return;

        if (UtilFunctions.GetRand() <= AddStatusRate)
        {
            int bCheckAccuracy = inTarget.CheckAccuracy(this.Owner.HitRate, false);
            if (bCheckAccuracy == 0)
            {
                return;
            }

            if (shareDebuff != null)
            {
                for (int i = 0; i < shareDebuff.Count; ++i)
                {
                    AddStatusEffect(inTarget, shareDebuff[i].type, 1.0f, shareDebuff[i].Amount, shareDebuff[i].duration);
                    AddSkillEffect(inTarget, shareDebuff[i].type, 1.0f, shareDebuff[i].Amount, shareDebuff[i].duration);
                }
            }
        }
    }

    /// <summary>
    /// Bosses are exempt. ChangeBuff returns a count, and AddStatusEffectType is tried that many
    /// times on the target, each attempt rolled. For example, a count of 2 gives two attempts.
    /// </summary>
    private void BuffChange(PlayerController inTarget)
    {
        if (inTarget.Boss)
            return;

        if (UtilFunctions.GetRand() <= AddStatusRate)
        {
            int bCheckAccuracy = inTarget.CheckAccuracy(this.Owner.HitRate, false);
            if (bCheckAccuracy == 0)
            {
                return;
            }

            PlayerController source = null;
            int count = 0;

            source = inTarget;
            count = source.ChangeBuff(AddStatusAmount);

            for (int i = 0; i < count; ++i)
            {
                AddStatusEffect(source, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
                AddSkillEffect(source, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
            }
        }
    }

    /// <summary>
    /// Acts on the owner: ChangeDebuff returns a count, and the effect is tried that many times.
    /// There is no boss or accuracy check here.
    /// </summary>
    private void DebuffChange(PlayerController inTarget)
    {
        if (UtilFunctions.GetRand() <= AddStatusRate)
        {
            PlayerController source = null;
            int count = 0;
            
            source = Owner;
            count = Owner.ChangeDebuff(AddStatusAmount);

            for (int i = 0; i < count; ++i)
            {
                AddStatusEffect(source, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
                AddSkillEffect(source, AddStatusEffectType, AddStatusEffectRate, AddStatusEffectAmount, AddStatusEffectDuration);
            }
        }
    }

    /// <summary>
    /// In unconditional multi-target mode it rejects targets already recorded this cast, and
    /// rejects allies for BuffChange and DeBuffShare. Outside that mode every target passes.
    /// </summary>
    private bool GetUnconditionalTarget(PlayerController inTarget)
    {
        if (IsFirstCheck_WhenStatus_MultiTarget())
        {
            int targetHash = inTarget.GetHashCode();
            if (applyTarget_Hash != null)
            {
                for (int i = 0; i < applyTarget_Hash.Count; ++i)
                {
                    if (applyTarget_Hash[i] == targetHash)
                        return false;
                }
            }

            if (AddStatus == AddStatusType.BuffSteal)
            {
                if (inTarget.CompareTag(owner.MemberTag))
                {
                    if (inTarget.Equals(owner))
                        return true;
                }
                else
                {
                    return true;
                }
            }
            else if (AddStatus == AddStatusType.BuffChange || AddStatus == AddStatusType.DeBuffShare)
            {
                if (inTarget.CompareTag(owner.MemberTag))
                    return false;
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// True when the condition is FixMinHP or Unconditional and AddStatus is one of the four
    /// buff-transfer kinds, which switches PostApplyAddStatus to per-target recording.
    /// </summary>
    private bool IsUnconditionalMultiTaget()
    {
        if (IsFirstCheck_WhenStatus_MultiTarget())
        {
            if (AddStatus == AddStatusType.BuffSteal)
            {
                return true;
            }
            else if (AddStatus == AddStatusType.DeBuffShare)
            {
                return true;
            }
            else if (AddStatus == AddStatusType.BuffChange)
            {
                return true;
            }
            else if (AddStatus == AddStatusType.DeBuffChange)
            {
                return true;
            }
        }
        return false;
    }
}
