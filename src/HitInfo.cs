/*
 * Describes one hit from an attacker on a victim: its damage, type, stun, push force and flag bits
 * in exInfo. The constructor gives every field a default (Power 1, Type Hit, hit effect on, no
 * push or stun) and then checks whether the victim cancels critical hits. The eExInfo values are
 * single bits meant to be ORed into exInfo, and the small enums and constants after them are
 * further names for those same bit or enum values.
 */
using UnityEngine;


public struct HitInfo
{
	public enum DamageType
	{
		Hit,
		Crush,
		FlyDamage,
		None,
	}

    public enum eExInfo
    {
        InvaildReflection  = 0x00000001,
        CurseDamage = 0x00000002,
        AddictedPostDamage = 0x00000004,
        IgnoreCritical = 0x00000008,
    };

    /// <summary>
    /// EX_INFO.SKILL is 2; EX_TYPE.STATUS_DMG, HIT_EXINFO_ADDICTENABLE and ExInfo.Addicted are all
    /// 4; TYPE.PUSH is 1, the underlying value of Crush.
    /// </summary>
    public enum EX_INFO { SKILL = (int)eExInfo.CurseDamage }
    public enum EX_TYPE { STATUS_DMG = (int)eExInfo.AddictedPostDamage }
    public enum TYPE { PUSH = (int)DamageType.Crush }
    public const int HIT_EXINFO_ADDICTENABLE = (int)eExInfo.AddictedPostDamage;
    public static class ExInfo { public const int Addicted = (int)eExInfo.AddictedPostDamage; }

	public PlayerController Attacker;
	public PlayerController Victim;

	public DamageType	Type;
	public int	Damage;

	public bool	bForceDamageMotion;

	public float	Accuracy;

    public bool bCritical;
    public bool bSkill;
	public bool	bStun;
	public float	StunLength;
	
	public float	Power;
	public bool	bUseHitEffect;
	public bool	bNoFreeze;
	public bool	bNoDamageInfo;

	public bool IgnoreDefPoint;
	public float IgnoreDefPointAmount;
	
	public GameObject Projectile;
	public int ExtraParam;
	
	public GameObject ImpactEffect;
	
	public Vector3 ForcePushPower;
    public eForceDirection forceDirection;
    public int exInfo;
    public int FixedDamage;

    public Vector3 TargetPoint;

	public HitInfo(PlayerController inAttacker, PlayerController inVictim, int inDamage = 0)
	{
		Power = 1.0f;
		
		Attacker = inAttacker;
		Victim = inVictim;
		Damage = inDamage;
		Type = DamageType.Hit;
		bUseHitEffect = true;
		Projectile = null;
		ExtraParam = 0;
		
		bForceDamageMotion = false;
		bNoFreeze = false;
        bCritical = false;
        bSkill = false;
		ForcePushPower = Vector3.zero;
		
		bStun = false;
		StunLength = 0f;
		Accuracy = 0f;
		bNoDamageInfo = false;
        ImpactEffect = null;
		
		IgnoreDefPoint = false;
        // The amount starts at 1 even though IgnoreDefPoint starts as false.
        IgnoreDefPointAmount = 1f;
        forceDirection = eForceDirection.Direction_Relative_Back;
        exInfo = 0;

        FixedDamage = 0;
        TargetPoint = Vector3.zero;

        // The flag is set only when all of these hold: both controllers and the attacker's
        // characterInfo exist, the attacker's Job is not Boss, and the two objects carry different
        // tags. In that case a victim PassiveScript of type Hit_NotCritical ORs in IgnoreCritical,
        // so exInfo goes from 0 to 8.
        if (Attacker != null && Victim != null && Attacker.characterInfo != null)
        {
            if ( Attacker.characterInfo.Job != CSDataLibrary.JOB_TYPE.Boss )
            {
                if(!Attacker.CompareTag(Victim.tag))
                { 
                    // PvP
                    PassiveScript passive = Victim.GetComponent<PassiveScript>();
                    if (passive != null && passive.Type == PassiveScript.PassiveType.Hit_NotCritical)
                    {
                        exInfo |= (int)eExInfo.IgnoreCritical;
                    }
                }
            }
        }
	}
};
