/*
 * Deals damage to found targets on each attack event of the skill action. The owner's own effects
 * are applied only on the first event after DoSkillState resets attackCount, so an animation with
 * several attack events applies them once. Each target inside the radius gets the skill effects
 * and then an OnHit message with a HitInfo scaled by DamagePower, carrying the knockback
 * direction, the fixed damage and an optional impact effect. OnSkillAggro lets a message change
 * the current target.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skill_Attack : Skill
{
    public eForceDirection forceDirection;  // 넉백방향
    /// <summary>
    /// Counts attack events since the last DoSkillState, and zero marks the first one.
    /// </summary>
    protected int attackCount = 0;
    public int fixedDamage = 0;             // 추가 고정 데미지
    public float DamagePower = 1f;          // 데미지 계수.

    public override TargetType Target { get { return TargetType.Enemy; } }

    protected override bool FilterAllowApply(PlayerController inTarget, EffectType type, out bool bResult)
    {
        // Aggro effects only go to targets tagged with the owner's team tag, and other effect
        // types use the base rule.
        if (type == EffectType.Aggro)
        {
            bResult = inTarget.CompareTag(Owner.MemberTag);
            return true;
        }

        return base.FilterAllowApply(inTarget, type, out bResult);
    }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);

        if (inSkillAction)
        {
            if (attackCount == 0)
            {
                AddSkillEffects(Owner);
                AddStatusEffects(Owner, false);
            }

            attackCount++;

            List<PlayerController> targets = FindTargets(false, false, false);

            if (IsFirstCheck_WhenStatus())
                readyAddStatusCondition = FirstCheck_StatusCondition(targets);

            if (AmountBase == AmountBaseType.HPTarget && target != null && targets.Contains(target))
            {
                // When amounts are based on the target's HP, the comparator orders the current
                // target after the others, so it is processed last.
                targets.Sort(delegate (PlayerController left, PlayerController right)
                {
                    if (left.Equals(target))
                        return 1;
                    else if (right.Equals(target))
                        return -1;
                    else
                        return 0;
                });
            }

            for (int i = 0; i < targets.Count; ++i)
            {
                if (IsInRadius(targets[i]))
                {
                    AddSkillEffects(targets[i]);
                    AddStatusEffects(targets[i], false);

                    // damage Data
                    HitInfo info = MakeHitInfo(targets[i]);
                    // If any of the three status slots is Addicted, the hit is flagged as
                    // Addicted.
                    if (Status1_Type == EffectType.Addicted || Status2_Type == EffectType.Addicted || Status3_Type == EffectType.Addicted)
                        info.exInfo |= HitInfo.ExInfo.Addicted;

                    info.Power *= DamagePower;

                    info.forceDirection = forceDirection;

                    // For example, if the computed FixedDamage is 50 and fixedDamage is 10,
                    // ATKFixedDamage gives 60, while any other base gives exactly 10.
                    if (AmountBase == AmountBaseType.ATKFixedDamage)
                        info.FixedDamage += fixedDamage;    // 계산된 데미지에 추가
                    else
                        info.FixedDamage = fixedDamage;     // 해당 값으로 데미지 변경

                    if (-1 < impactIndex)
                    {
                        EffectController effectController = GetComponent<EffectController>();
                        if (effectController && impactIndex < effectController.hitEffects.Length)
                            info.ImpactEffect = effectController.hitEffects[impactIndex];
                    }

                    // This runs once for each target hit in this event.
                    owner.SetFreeze(0.1f, false);

                    targets[i].SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
                }
            }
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

    protected override void DoSkillState()
    {
        // The counter is reset before the base state runs, so the next use of the skill treats its
        // first attack event as the first again.
        attackCount = 0;

        base.DoSkillState();
    }
}
