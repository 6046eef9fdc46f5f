/*
 * Deals damage through a trigger box instead of a single target search. An attack event during the
 * skill action stores the impact index and enables atkCollider. While the box is enabled,
 * OnTriggerEnter hits each entering controller that carries the enemy tag, is alive and is inside
 * the radius. SkillAction plays the animation, waits for it and then for Idle, hands control back
 * to the AI and disables the box, and a cancel also disables it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill_AttackCollider : Skill
{
    public eForceDirection forceDirection;  // 넉백방향
    public BoxCollider atkCollider;
    /// <summary>
    /// Holds the impact index from the latest attack event, which OnTriggerEnter reads when it
    /// builds each hit.
    /// </summary>
    int impactindex;
    public float DamagePower = 1f;          // 데미지 계수.

    public override TargetType Target { get { return TargetType.Enemy; } }

    protected override bool FilterAllowApply(PlayerController inTarget, EffectType type, out bool bResult)
    {
        if (type == EffectType.Aggro)
        {
            // Aggro effects only go to targets tagged with the owner's team tag, and other effect
            // types use the base rule.
            bResult = inTarget.CompareTag(Owner.MemberTag);
            return true;
        }

        return base.FilterAllowApply(inTarget, type, out bResult);
    }

    protected override void OnSkillAttack(int _impactIndex)
    {
        base.OnSkillAttack(_impactIndex);

        if (inSkillAction)
        {
            impactindex = _impactIndex;
            // Only colliders that enter while the box is enabled are hit.
            atkCollider.enabled = true;
        }
    }

    protected void OnSkillAggro(GameObject inTarget)
    {
        if (inTarget == null)
            return;

        PlayerController target = inTarget.GetComponent<PlayerController>();
        if (target != null)
            this.target = target;
    }

    protected override IEnumerator SkillAction()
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
            // No Animation, Dirty!
            OnSkillAttack(-1);
        }

        inSkillAction = false;

        owner.SetState(owner.DoNextAI());

        // The box is closed after the AI picks its next state, which ends hits for this use of the
        // skill.
        atkCollider.enabled = false;

        yield return null;
    }

    void OnTriggerEnter(Collider _collider)
    {
        if (atkCollider.enabled)
        {
            // Only colliders carrying the owner's enemy tag are considered.
            if (_collider.CompareTag(owner.EnemyTag))
            {
                PlayerController target = _collider.gameObject.GetComponent<PlayerController>();
                if (target && IsInRadius(target) && !target.IsDead)
                {
                    AddSkillEffects(target);
                    AddStatusEffects(target, false);

                    // damage Data
                    HitInfo info = MakeHitInfo(target);

                    info.Power *= DamagePower;

                    info.forceDirection = forceDirection;

                    if (-1 < impactindex)
                    {
                        EffectController effectController = GetComponent<EffectController>();
                        if (effectController && impactindex < effectController.hitEffects.Length)
                            info.ImpactEffect = effectController.hitEffects[impactindex];
                    }

                    owner.SetFreeze(0.1f, false);

                    target.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);

                    // Logs "C - name" for a hit, and "N - name" for a controller refused because
                    // it is dead or out of range.
                    string strLogMeg = "C - " + _collider.gameObject.name;
                    Debug.Log(strLogMeg);

                }
                else if (target)
                {
                    string strLogMeg = "N - " + _collider.gameObject.name;
                    Debug.Log(strLogMeg);
                }
            }
        }
    }

    protected override void OnSkillCancel(bool isOneself)
    {
        base.OnSkillCancel(isOneself);

        // Closing the box here stops a cancelled swing from dealing further hits.
        atkCollider.enabled = false;
    }
}
