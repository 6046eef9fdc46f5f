/*
 * Fires projectiles at enemies. OnSkillAttack runs for each impact of the skill action: the first
 * impact of a cast also applies skill and status effects to the owner, and every impact spawns
 * ProjectileCount projectiles for each found target, each given a HitInfo whose Power is
 * DamagePower. DoSkillState resets attackCount, so this first-impact work repeats on every cast.
 * When a hit reaching OnVictimDamage carries this skill's hash code, the victim gets the skill and
 * status effects. AutoSelect also accepts a lowest-HP enemy when the skill has an Aggro status.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skill_Projectile : Skill
{
    public GameObject Projectile;
    public int ProjectileCount = 1;
    public float DamagePower = 1.0f;
    public GameObject ShootBone;

    protected int attackCount = 0;
    private string CapyValueBoneName;

    public override TargetType Target
    {
        get { return TargetType.Enemy; }
    }

    /// <summary>
    /// Spawn bone: the skill's own ShootBone if set, else the owner's projectileBone.
    /// </summary>
    protected virtual GameObject ProjectileBone
    {
        get { return ShootBone != null ? ShootBone : Owner.projectileBone; }
    }

    /// <summary>
    /// Swaps ShootBone for the same-named child found under this object, searched recursively, so
    /// it refers to a bone in this hierarchy; it is left unchanged when no match exists.
    /// </summary>
    public override void ApplyShootBone()
    {
        if ( ShootBone != null )
        {
            GameObject go = UtilFunctions.FindChild(gameObject, ShootBone.gameObject.name, true );
            if ( go != null )
                ShootBone = go;
        }
    }

    /// <summary>
    /// Same lookup, using the bone name stored by CapyValue.
    /// </summary>
    private void CopyShootBone()
    {
        GameObject go = UtilFunctions.FindChild(gameObject, CapyValueBoneName, true );
        if ( go != null )
            ShootBone = go;
    }

    protected override void OnSkillAttack(int impactIndex)
    {
        if (inSkillAction)
        {
            // Without a bone, the position is this transform plus the collider centre plus the
            // projectile prefab's own position.
            Vector3 pos = (ProjectileBone != null) ? ProjectileBone.transform.position : (transform.position + Owner.skinCollider.center + Projectile.transform.position);
            Quaternion rot = (ProjectileBone != null) ? ProjectileBone.transform.rotation : transform.rotation;

			// Set only on the first impact and only for two specific owner character numbers, the
			// second only when AddStatusWhen is not FixMinHP; it sends every target of this impact
			// through UpdateAddStatusCondition.
			bool jeunAddStatus = false;

            if (attackCount == 0)
            {
                AddSkillEffects(Owner);
                AddStatusEffects(Owner, false, 0);

				string no = Owner.characterInfo.No.ToString();
				if ( no.Equals("64104") || ( no.Equals("64504") && AddStatusWhen != AddStatusWhenType.FixMinHP ) ) {
					jeunAddStatus = true;
				}
            }
            attackCount++;

            List<PlayerController> targets = FindTargets();
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null && Projectile != null)
                {
					if ( jeunAddStatus == true )
						UpdateAddStatusCondition( targets[i], eSkillType.NONE );

                    HitInfo info = MakeHitInfo(targets[i]);
                    // MakeHitInfo's power is replaced by DamagePower for every projectile aimed at
                    // this target.
                    info.Power = DamagePower;

                    // Clamps to at least one, so 0 or a negative value still fires one projectile
                    // per target; the clamped value is stored back in the field.
                    ProjectileCount = Mathf.Max(1, ProjectileCount);
                    for (int j = 0; j < ProjectileCount; j++)
                    {
                        GameObject go = (GameObject)GameObject.Instantiate(Projectile, pos, rot);
                        if (go)
                        {
                            go.SendMessage("SetTarget", info, SendMessageOptions.DontRequireReceiver);
                            // SetIndex gives each projectile its place j in the volley, from 0 to
                            // ProjectileCount - 1.
                            go.SendMessage("SetIndex", j, SendMessageOptions.DontRequireReceiver);
                            GameObject mark = UtilFunctions.FindChild(go, "Mark", true);
                            // The Mark children P and M are shown according to whether this caster
                            // is tagged Player or Monster; with any other tag both are hidden.
                            if (mark)
                            {
                                GameObject P = UtilFunctions.FindChild(mark, "P", true);
                                GameObject M = UtilFunctions.FindChild(mark, "M", true);

                                if (P)
                                {
                                    P.SetActive(CompareTag("Player"));
                                }
                                if (M)
                                {
                                    M.SetActive(CompareTag("Monster"));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets target to the given object's PlayerController; a null object, or one without that
    /// component, leaves target unchanged.
    /// </summary>
    protected void OnSkillAggro( GameObject inTarget )
    {
        if ( inTarget == null )
            return;

        PlayerController pc = inTarget.GetComponent<PlayerController>();
        if ( pc != null )
        {
            target = pc;
        }
    }

    protected override void OnVictimDamage(HitInfo info)
    {
        // Only hits whose ExtraParam equals this component's hash code apply the effects, with the
        // dealt damage passed on to AddStatusEffects.
        if (info.ExtraParam == GetHashCode())
        {
            AddSkillEffects(info.Victim);

            AddStatusEffects(info.Victim, true, info.Damage);
        }

        base.OnVictimDamage(info);
    }

    protected override void DoSkillState()
    {
        attackCount = 0;
        base.DoSkillState();
    }

    protected override bool AutoSelect()
    {
        // Both selections run every time, so AutoSelect_Aggro can overwrite the target set by the
        // base selection; the call fails only when both fail.
        bool select = base.AutoSelect();
        bool aggro  = AutoSelect_Aggro();

        if ( select == false && aggro == false )
            return false;

        return true;
    }

    protected virtual bool AutoSelect_Aggro()
    {
        bool bAggro = false;
        // Aggro selection is active only when one of the three status slots holds Aggro.
        bAggro |= Status1_Type == EffectType.Aggro;
        bAggro |= Status2_Type == EffectType.Aggro;
        bAggro |= Status3_Type == EffectType.Aggro;

        if ( bAggro )
        {
            List<PlayerController> targets = FindCharacters(Owner.EnemyTag, true, false);
            if ( targets != null && targets.Count > 0 )
            {
                targets.Sort(delegate(PlayerController a, PlayerController b)
                {
                    int valueA = 0;int valueB = 0;
                    // Lower HP scores 1000, so the sort puts the lowest HP first; example: HP 300
                    // against 500 gives scores 1000 and 0, and the 300 character sorts ahead.
                    if (a.characterInfo.HP < b.characterInfo.HP) valueA += 1000;
                    if (a.characterInfo.HP > b.characterInfo.HP) valueB += 1000;
					                       
                    string no = Owner.characterInfo.No.ToString();
                    int len =   no.Length;
                    // Drops the last digit of the owner's character number before comparing; for
                    // owners matching that prefix, summons and totems lose 2000, which puts them
                    // behind non-summons whatever their HP.
                    no = no.Substring(0, len-1);

                    if ( no.Equals("6950") )
                    {
                        bool a_summon = false; bool b_summon = false;              
                        a_summon = a.summon_Hero || UtilFunctions.IsTotem(a);
                        b_summon = b.summon_Hero || UtilFunctions.IsTotem(b);

                        if ( a_summon && !b_summon)
                            valueA -= 2000;
                        else if ( !a_summon && b_summon)
                            valueB -= 2000;
                    }


                    if (valueA > valueB) return -1;
                    if (valueA < valueB) return 1;
                    return 0;
                });

                target = targets[0];

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Copies settings from another object's Skill_Projectile; the bone is copied by name and
    /// looked up in this object's hierarchy, and attackCount is reset for a fresh cast.
    /// </summary>
    public override void CapyValue(GameObject _go)
    {
        base.CapyValue(_go);

        Skill_Projectile go = _go.GetComponent<Skill_Projectile>();
        ProjectileCount = go.ProjectileCount;
        DamagePower = go.DamagePower;
        if ( go.ShootBone != null )
        {
            CapyValueBoneName = go.ShootBone.name;
            CopyShootBone();
        }
        attackCount = 0;
    }
}
