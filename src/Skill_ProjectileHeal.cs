/*
 * Fires healing projectiles at teammates. OnSkillAttack follows the damaging version and applies
 * owner effects on the first impact of a cast, but it spawns one projectile per target whatever
 * ProjectileCount is, sends no SetIndex, and switches each ProjectileController into HealMode.
 * AutoSelect runs the base selection; for one group of owner numbers, AutoSelect_Bennett then
 * picks the teammate to heal again by sorting the candidates.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skill_ProjectileHeal : Skill_Projectile
{
    public override TargetType Target
    {
        get { return TargetType.Team; }
    }

    protected override void OnSkillAttack(int impactIndex)
    {
        if (inSkillAction)
        {
            Vector3 pos = (ProjectileBone != null) ? ProjectileBone.transform.position : (transform.position + Owner.skinCollider.center + Projectile.transform.position);
            Quaternion rot = (ProjectileBone != null) ? ProjectileBone.transform.rotation : transform.rotation;

            // attackCount is reset by the inherited DoSkillState, so owner effects apply once per
            // cast.
            if (attackCount == 0)
            {
                AddSkillEffects(Owner);

                AddStatusEffects(Owner, false, 0);
            }
            attackCount++;

            List<PlayerController> targets = FindTargets();
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] != null && Projectile != null)
                {
                    HitInfo info = MakeHitInfo(targets[i]);
                    info.Power = DamagePower;

                    // One projectile per target; ProjectileCount is not read here.
                    GameObject go = (GameObject)GameObject.Instantiate(Projectile, pos, rot);
                    if (go)
                    {
                        go.SendMessage("SetTarget", info, SendMessageOptions.DontRequireReceiver);
                        // HealMode is set right after spawning; a prefab without a
                        // ProjectileController is not switched.
                        ProjectileController hit_skill_effect = go.GetComponent<ProjectileController>();
                        if (hit_skill_effect != null)
                            hit_skill_effect.HealMode = true;

                        GameObject mark = UtilFunctions.FindChild(go, "Mark", true);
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

    /// <summary>
    /// Always reports success; target is whatever the two selection calls left, and it may be
    /// unchanged.
    /// </summary>
    protected override bool AutoSelect()
    {
        base.AutoSelect();
        AutoSelect_Bennett();    

        return true;
    }

    protected virtual void AutoSelect_Bennett()
    {
        bool bBenne = false;

        string no = Owner.characterInfo.No.ToString();
        int len = no.Length;
        // The last digit is removed before comparing, so every owner number sharing that prefix
        // matches.
        no = no.Substring(0, len - 1);

        if (no.Equals("11740"))
            bBenne = true;

        if (bBenne)
        {
            List<PlayerController> targets = FindCharacters(Owner.MemberTag, true, false);

            // Invisible teammates are removed, walking backward so each removal leaves the entries
            // still to be checked in place.
            for (int i = targets.Count - 1; i > -1; i--)
            { 
                if (targets[i].IsInvisible == true)
                    targets.RemoveAt(i);
            }

            if (targets != null && targets.Count > 0)
            {
            // Sort order: non-summons and non-totems first, then the lower HP fraction, then
            // others before the owner, then job from Tanker through Melee, Ranged and Support to
            // Healer.
            targets.Sort(delegate(PlayerController a, PlayerController b)
            {
                bool a_summon = false; bool b_summon = false;
                a_summon = a.summon_Hero || UtilFunctions.IsTotem(a);
                b_summon = b.summon_Hero || UtilFunctions.IsTotem(b);

                if (a_summon && !b_summon)
                    return 1;
                else if (!a_summon && b_summon)
                    return -1;

                int valueA = 0;
                int valueB = 0;

                // Example: 400/1000 = 0.4 against 900/1500 = 0.6 puts the 0.4 teammate first; a
                // zero HPMaximum gives infinity or NaN, and every comparison with NaN is false, so
                // such a pair ties on this step.
                float p_a = (float)a.characterInfo.HP / (float)a.characterInfo.HPMaximum;
                float p_b = (float)b.characterInfo.HP / (float)b.characterInfo.HPMaximum;
                if (p_a > p_b) valueA += 1000;
                if (p_a < p_b) valueB += 1000;

                if (valueA < valueB) return -1;
                if (valueA > valueB) return 1;

                if (a == Owner && b != Owner)
                    return 1;
                else if (a != Owner && b == Owner)
                    return -1;

                valueA = 0;
                valueB = 0;

                // A higher job score sorts earlier; a job not listed scores 0 and sorts last.
                if (a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker)
                    valueA += 500;
                if (a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Melee)
                    valueA += 400;
                if (a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Ranged)
                    valueA += 300;
                if (a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Support)
                    valueA += 200;
                if (a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer)
                    valueA += 100;

                if (b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker)
                    valueB += 500;
                if (b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Melee)
                    valueB += 400;
                if (b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Ranged)
                    valueB += 300;
                if (b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Support)
                    valueB += 200;
                if (b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer)
                    valueB += 100;

                if (valueA > valueB) return -1;
                if (valueA < valueB) return 1;
                return 0;
            });
            
                // The best-ranked teammate becomes the heal target.
                target = targets[0];

                return;
            }
        }
    }
}
