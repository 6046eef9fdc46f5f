/*
 * Places a timed area around the current target. An attack event during the skill action clears
 * any previous aura and records the target, the end time and the impact effect. It also spawns the
 * aura visual and may show Hero_HideParts. Until the end time, FixedUpdate gathers both teams'
 * visible, initialised characters within Radius of the aura target every AuraInterval and passes
 * each one to ApplyDamage. ApplyDamage applies the effects to all of them but heals only the
 * owner's team, with a possible critical bonus. The aura stops early if its target dies or is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skill_Aura : Skill
{
    public GameObject AuraEffect;
    public float AuraDuration = 10f;
    public float AuraInterval = 0.2f;       // Check Time
    /// <summary>
    /// The character the aura follows, which is null when no aura is active.
    /// </summary>
    PlayerController auraTarget;
    /// <summary>
    /// Zero after ClearAura, so once play time is past zero, FixedUpdate does nothing.
    /// </summary>
    float auraEndTime = 0f;
    /// <summary>
    /// Zero on start, so the first FixedUpdate after an attack event runs a tick at once.
    /// </summary>
    float auraNextTime = 0f;
    GameObject auraEffect = null;
    GameObject ImpactEffect = null;

    public override TargetType Target { get { return TargetType.Team; } }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);

        if (inSkillAction)
        {
            // Clearing first sends a zero duration to any previous visual, so casting again does
            // not leave two auras running.
            ClearAura();

            // Start
            auraTarget = target;
            auraEndTime = Time.time + AuraDuration;
            auraNextTime = 0f;

            // Impact Effect
            if (-1 < impactIndex)
            {
                EffectController effectController = GetComponent<EffectController>();
                if (effectController && impactIndex < effectController.hitEffects.Length)
                    ImpactEffect = effectController.hitEffects[impactIndex];
            }

            if(AuraEffect != null)
            {
                // The prefab's own position is used as an offset from the target's land position.
                GameObject tmp = Instantiate(AuraEffect, AuraEffect.transform.position + auraTarget.LandPosition, AuraEffect.transform.rotation) as GameObject;
                tmp.SendMessage("SetTarget", auraTarget.gameObject, SendMessageOptions.DontRequireReceiver);
                tmp.SendMessage("SetSize", Radius, SendMessageOptions.DontRequireReceiver);
                tmp.SendMessage("SetDuration", AuraDuration, SendMessageOptions.DontRequireReceiver);

                auraEffect = tmp;
            }

            // If Aggro is in any status slot, FixedUpdate switches to its multi-aggro branch.
            if (Status1_Type == EffectType.Aggro || Status2_Type == EffectType.Aggro || Status3_Type == EffectType.Aggro)
            {
                isMultiAggro = true;
            }
            else
            {
                isMultiAggro = false;
            }


            Hero_HideParts HP = owner.GetComponent<Hero_HideParts>();
            if (HP)
            {
                // The part is shown only when its configured slot matches this skill's slot. The
                // duration comes from the chosen status slot, for example Status2_Duration for
                // Status2, while None and any other value fall back to AuraDuration.
                if (HP.selectSkillSlot == Slot)
                {
                    float _duration = 0.0f;
                    switch (HP.duration_type)
                    {
                        case Hero_HideParts.ReferenceDuration_TYPE.Status1:
                            _duration = Status1_Duration;
                            break;

                        case Hero_HideParts.ReferenceDuration_TYPE.Status2:
                            _duration = Status2_Duration;
                            break;

                        case Hero_HideParts.ReferenceDuration_TYPE.Status3:
                            _duration = Status3_Duration;
                            break;
                        case Hero_HideParts.ReferenceDuration_TYPE.AddStatus:
                            _duration = AddStatusEffectDuration;
                            break;
                        case Hero_HideParts.ReferenceDuration_TYPE.None:
                            _duration = AuraDuration;
                            break;
                        default:
                            _duration = AuraDuration;
                            break;

                    }


                    HP.ShowPart(_duration, owner.transform);
                }
            }
        }
    }

    protected virtual void ApplyDamage(PlayerController inTarget, GameObject impact = null)
    {
        // No effects are applied while a battle exists but is not playing.
        if (battle && !battle.IsPlaying)
            return;

        // Effects reach every character passed in, enemies included, but only members of the
        // owner's team are healed below.
        AddSkillEffects(inTarget);
        AddStatusEffects(inTarget, false);

        if (inTarget.CompareTag(Owner.MemberTag))
        {
            // A rounded amount of zero or less skips the heal, but PostApplyAddStatus still runs
            // for team members.
            int amount = Mathf.RoundToInt(GetAmount(inTarget)); // 회복량

            if (0 < amount)
            {
                // For example, an amount of 100 with a CRIDMG_RATE of 0.5 becomes 150 on a
                // critical roll.
                if (UnityEngine.Random.Range(0f, 1f) <= Owner.CRI_RATE)
                    amount += Mathf.RoundToInt(amount * Owner.CRIDMG_RATE);

                HITReportInfo hitReportInfo = new HITReportInfo(amount, EffectType.None, Owner.MyReportID, Owner.characterInfo.No, owner.characterInfo.friendHero, owner.characterInfo.scenarioHero);
                inTarget.SendMessage("OnHeal", hitReportInfo, SendMessageOptions.DontRequireReceiver);
            }

            PostApplyAddStatus(inTarget);
        }
    }

    protected virtual void FixedUpdate()
    {
        // A dead owner stops the ticks but leaves the aura state as it is.
        if (Owner.IsDead) return;

        if (auraEndTime >= Time.time)
        {
            if (auraNextTime < Time.time)
            {
                auraNextTime = Time.time + AuraInterval;


                // A dead or destroyed target ends the aura and its visual at once.
                if (auraTarget == null || auraTarget.IsDead)
                {
                    // 죽으면 종료.
                    ClearAura();
                    return;
                }

                // Both teams are gathered here, and ApplyDamage separates them by tag.
                List<PlayerController> objs = FindCharacters(Owner.MemberTag, true, false);
                objs.AddRange(FindCharacters(Owner.EnemyTag, true, false));

                if (isMultiAggro)
                {
                    List<PlayerController> newobjs = new List<PlayerController>();

                    for (int i = 0; i < objs.Count; ++i)
                    {
                        if (objs[i].IsInvisible || objs[i].bInit == false)
                        {
                            continue;
                        }

                        if (IsInRadius(objs[i], auraTarget.LandPosition, auraTarget.transform.forward))
                        {
                            newobjs.Add(objs[i]);
                        }
                    }
                    // The owner becomes aggroTarget if it is inside the area, otherwise the first
                    // team member inside does, and if there is none it stays null.
                    aggroTarget = null;
                    for (int i = 0; i < newobjs.Count; i++)
                    {
                        if (newobjs[i].CompareTag(Owner.MemberTag) && newobjs[i].Equals(Owner))
                        {
                            aggroTarget = Owner;

                            break;
                        }
                    }

                    if (aggroTarget == null)
                    {
                        for (int i = 0; i < newobjs.Count; i++)
                        {
                            if (newobjs[i].CompareTag(Owner.MemberTag))
                            {
                                aggroTarget = newobjs[i];

                                break;
                            }

                        }
                    }


                    // Every character inside the area also gets ApplyDamage, just as in the other
                    // branch.
                    for (int i = 0; i < newobjs.Count; i++)
                    {
                        ApplyDamage(newobjs[i], ImpactEffect);
                    }
                }
                else
                {
                    for (int i = 0; i < objs.Count; ++i)
                    {
                        if (objs[i].IsInvisible || objs[i].bInit == false)
                            continue;

                        if (IsInRadius(objs[i], auraTarget.LandPosition, auraTarget.transform.forward))
                        {
                            ApplyDamage(objs[i], ImpactEffect);
                        }
                    }
                }
            }
        }
    }

    void ClearAura()
    {
        if (auraEffect)
        {
            // The visual is sent a zero duration, an optional receiver, and then the reference is
            // dropped.
            auraEffect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
            auraEffect = null;
        }

        auraTarget = null;
        auraEndTime = 0f;
        auraNextTime = 0f;
    }

    /// <summary>
    /// Copies the duration, the interval and the current timing fields from the Skill_Aura on _go,
    /// then runs the base copy.
    /// </summary>
    public override void CapyValue(GameObject _go)
    {

        Skill_Aura _Skill_Aura = _go.GetComponent<Skill_Aura>();

        this.AuraDuration = _Skill_Aura.AuraDuration;
        this.AuraInterval = _Skill_Aura.AuraInterval;
        this.auraEndTime = _Skill_Aura.auraEndTime;
        this.auraNextTime = _Skill_Aura.auraNextTime;

        base.CapyValue(_go);
    }
}
