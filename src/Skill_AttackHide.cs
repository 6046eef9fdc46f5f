/*
 * Makes the owner vanish and strike a series of targets. SkillAction plays AnimName and then waits
 * until an attack event or a cancel sets bReadyMotion. It then waits AttackWakeTime, hides the
 * mesh, makes the owner invisible and runs up to AttackCount strikes, AttackInterval apart. Each
 * strike picks the closest living target in range other than the previous victim, with targets
 * ahead of the owner counted as closer. Afterwards visibility is restored, AnimName_End plays and
 * control returns to the AI. Victims get the skill and status effects in OnVictimDamage, which
 * matches the hit by this component's hash code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Skill_AttackHide : Skill
{
    public float DamagePower = 1f;      // 데미지 계수.
    public string AnimName_End;    // After Animation
    public GameObject AttackEffect;
    public int AttackCount = 5;
    public float AttackWakeTime = 0.1f;
    public float AttackInterval = 0.2f;

    /// <summary>
    /// Set by an attack event or a cancel, and SkillAction waits on it before the strikes begin.
    /// </summary>
    bool bReadyMotion = false;

    /// <summary>
    /// Holds the hit effect chosen by the latest attack event, which is attached to every strike.
    /// </summary>
    GameObject impactEffect = null;

    public override TargetType Target { get { return TargetType.Enemy; } }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);
        if (inSkillAction)
        {
            bReadyMotion = true;

            // 	impact 위치
            if (0 <= impactIndex)
            {
                EffectController effectController = GetComponent<EffectController>();
                if (effectController && effectController.hitEffects != null && impactIndex < effectController.hitEffects.Length)
                {
                    impactEffect = effectController.hitEffects[impactIndex];
                }
            }
        }
    }

    protected override void OnSkillCancel(bool isOneself)
    {
        base.OnSkillCancel(isOneself);

        // A cancel restores visibility and also sets bReadyMotion, which ends the wait loop in
        // SkillAction.
        SetMeshVisible(true);
        Owner.UnInvisible();

        bReadyMotion = true;
    }

    void SetMeshVisible(bool bVisible)
    {
        EffectController effectController = GetComponent<EffectController>();
        if (effectController)
            effectController.ShowMesh(bVisible);
    }

    protected override IEnumerator SkillAction()
    {
        inSkillAction = true;
        bReadyMotion = false;

        if (!string.IsNullOrEmpty(AnimName))
        {
            animator.Play(AnimName);
            yield return owner.WaitForAnimState(AnimName, float.MaxValue);
        }
        else
        {
            // No Animation, Dirty!
            OnSkillAttack(-1);
        }

        // In the branch with no animation, OnSkillAttack(-1) has already set the flag, so this
        // loop exits at once.
        while (!bReadyMotion)
        {
            yield return null;
        }

        yield return Owner.WaitForAISeconds(AttackWakeTime);

        SetMeshVisible(false);
        Owner.OnInvisible(1000f);
        PlayerController lastVictim = null;
        for (int i = 0; i < AttackCount; ++i)
        {
            List<PlayerController> targets = FindTargets(false, false, false);
            float minDist = float.MaxValue;
            int minIdx = -1;
            for (int t_idx = 0; t_idx < targets.Count; t_idx++)
            {
                if (!IsInRadius(targets[t_idx]))
                    continue;

                // Don't find lastVictim
                if (targets[t_idx].IsDead || targets[t_idx] == lastVictim)
                {
                    continue;
                }
                float dist = Vector3.Distance(Owner.LandPosition, targets[t_idx].LandPosition);
                // The dot product runs from -1 to 1, so the factor is 0.5 straight ahead and 1 to
                // the side or behind. For example, a target 4 units ahead scores 2 and one 3 units
                // behind scores 3, so the one ahead wins.
                float dirMultiplier = Mathf.Clamp01(1f - 0.5f * Vector3.Dot((targets[t_idx].LandPosition - Owner.LandPosition).normalized, Owner.transform.forward));
                dist = dist * dirMultiplier;
                if (dist < minDist)
                {
                    minDist = dist;
                    minIdx = t_idx;
                }
            }
            // If no other target qualifies, the previous victim is struck again. If there was no
            // previous victim either, target keeps whatever value it already had.
            if (0 <= minIdx)
            {
                target = targets[minIdx];
            }
            else if (lastVictim)
            {
                // 없으면 아무나?
                target = lastVictim;
            }

            if (target)
            {
                // Damage Calc
                Owner.SetRotation(target.LandPosition);
                if (AttackEffect)
                    Instantiate(AttackEffect, target.transform.position, Owner.transform.rotation);

                HitInfo hitInfo = MakeHitInfo(target);
                hitInfo.ImpactEffect = impactEffect;
                hitInfo.Power *= DamagePower;
                target.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
                // The point passed lies past the target by twice its move_radius, along the
                // owner's new facing.
                Owner.LimitMove(target.LandPosition + target.move_radius * 2f * Owner.transform.forward);
                lastVictim = target;
            }
            yield return Owner.WaitForAISeconds(AttackInterval);

            // The strikes stop early when there is no target or the target has been destroyed
            // during the wait.
            if (target == null)
                break;

        }
        Owner.UnInvisible();

        SetMeshVisible(true);

        if (!string.IsNullOrEmpty(AnimName_End))
        {
            animator.Play(AnimName_End);
            yield return owner.WaitForAnimState(AnimName_End, float.MaxValue);
            yield return owner.WaitForAnimState("Idle", float.MaxValue);
        }

        inSkillAction = false;

        owner.ResetAggroTarget();
        owner.SetState(owner.DoNextAI());

        yield return null;
    }

    protected override void OnVictimDamage(HitInfo info)
    {
        // Only damage whose ExtraParam equals this component's hash code gets the skill and status
        // effects here.
        if(info.ExtraParam == this.GetHashCode())
        {
            AddSkillEffects(info.Victim);
            AddStatusEffects(info.Victim, false);
        }

        base.OnVictimDamage(info);
    }
    /// <summary>
    /// Applies the skill and status effects to the owner.
    /// </summary>
    public void OnBuff(int Index)
    {
        AddSkillEffects(Owner);
        AddStatusEffects(Owner, false);
    }

    /// <summary>
    /// Copies the power, end animation, strike count and timings, and bReadyMotion from the
    /// Skill_AttackHide on _go, then runs the base copy.
    /// </summary>
    public override void CapyValue(GameObject _go)
    {

        Skill_AttackHide _Skill_AttackHide = _go.GetComponent<Skill_AttackHide>();

        this.DamagePower = _Skill_AttackHide.DamagePower;
        this.AnimName_End = _Skill_AttackHide.AnimName_End;
        this.AttackCount = _Skill_AttackHide.AttackCount;
        this.AttackWakeTime = _Skill_AttackHide.AttackWakeTime;
        this.AttackInterval = _Skill_AttackHide.AttackInterval;
        this.bReadyMotion = _Skill_AttackHide.bReadyMotion;

        base.CapyValue(_go);
    }
}
