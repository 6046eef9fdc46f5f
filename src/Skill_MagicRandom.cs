/*
 * Casts a series of delayed random spells that hit enemies and heal teammates. SkillAction plays
 * the cast animation and starts CountTargetIE, which MagicCount times, once every MagicInterval
 * seconds, picks a random target in radius, spawns a warning effect on it and queues a MagicInfo
 * due MagicInterval seconds later. FixedUpdate drains that queue: when an entry's goalTime is
 * reached, it applies the skill and status effects, sends OnHeal to a teammate or OnHit to anyone
 * else, and spawns an impact effect. AutoSelect picks the character target before the cast,
 * falling back through several stored targets and finally to a random candidate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill_MagicRandom : Skill
{
    protected struct MagicInfo
    {
        public PlayerController target;
        public float goalTime;
    }

    public string AnimName_Loop;
    public string AnimName_End;
    public GameObject Enemy_PreImpact;
    public GameObject Enemy_Impact;
    public GameObject Team_PreImpact;
    public GameObject Team_Impact;

    /// <summary>
    /// Heal size for teammate impacts, turned into points by Skill.GetAmount according to
    /// HealAmountBase.
    /// </summary>
    public float HealAmount = 1.0f;
    public AmountBaseType HealAmountBase = AmountBaseType.AttackPoint;

    /// <summary>
    /// Number of picks CountTargetIE makes; a pick that finds no target in radius still counts.
    /// </summary>
    public int MagicCount = 4;
    /// <summary>
    /// Seconds between picks, and also the delay from a pick to its impact.
    /// </summary>
    public float MagicInterval = 1.0f;
    /// <summary>
    /// Wait in SkillAction between starting the picks and moving on to the loop animation; it is
    /// also used as the impact effect's duration.
    /// </summary>
    public float MagicPreWait = 0.5f;
    /// <summary>
    /// Delay after the cast animation state is reached and before the picks begin.
    /// </summary>
    public float MagicWake = 0.0f;

    /// <summary>
    /// Pending impacts, added by CountTargetIE and removed by FixedUpdate when due.
    /// </summary>
    protected List<MagicInfo> magicInfos = new List<MagicInfo>();
    protected bool magicStarted = false;
    protected int magicCount = 0;

    public override TargetType Target
    {
        get { return TargetType.All; }
    }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);

        if (inSkillAction)
        {
            magicStarted = true;
        }
    }

    /// <summary>
    /// Only character-interaction skills pick a target here; any other interaction type succeeds
    /// without one.
    /// </summary>
    protected override bool AutoSelect()
    {
        if (Interaction == InteractionType.Character)
        {
            PlayerController aggro = null;
            // tag stays null for TargetType.All; it is compared only inside the block that All
            // skips.
            string tag = null;
            if (Target == TargetType.Team)
            {
                tag = owner.MemberTag;
            }
            else if (Target == TargetType.Enemy)
            {
                tag = owner.EnemyTag;
            }

            AI_Base aiBase = GetComponent<AI_Base>();
            if (aiBase && aiBase.AggroTarget)
            {
                aggro = aiBase.AggroTarget.GetComponent<PlayerController>();
            }

            // For Team or Enemy, a missing or dead AI aggro target is replaced, in order, by the
            // owner's selected, attack and aggro targets, each accepted only if its tag matches
            // the wanted side.
            if (Target != TargetType.All)
            {
                if (aggro == null || aggro.IsDead == true)
                {
                    if (owner.selectedTarget != null && owner.selectedTarget.CompareTag(tag))
                    {
                        aggro = owner.selectedTarget.GetComponent<PlayerController>();
                    }
                }

                if (aggro == null || aggro.IsDead == true)
                {
                    if (owner.attackTarget != null && owner.attackTarget.CompareTag(tag))
                    {
                        aggro = owner.attackTarget.GetComponent<PlayerController>();
                    }
                }

                if (aggro == null || aggro.IsDead == true)
                {
                    if (owner.AggroTarget != null && owner.AggroTarget.CompareTag(tag))
                    {
                        aggro = owner.AggroTarget.GetComponent<PlayerController>();
                    }
                }
            }

            // Dead or invisible candidates are dropped.
            if (aggro)
            {
                if (aggro.IsDead || aggro.IsInvisible)
                {
                    aggro = null;
                }
            }

            // A candidate carrying the wrong side's tag is dropped, and so is a summoned hero; the
            // summon check applies to TargetType.All as well.
            if (aggro != null)
            {
                if (Target == TargetType.Enemy && aggro.tag != owner.EnemyTag)
                {
                    aggro = null;
                }
                else if (Target == TargetType.Team && aggro.tag != owner.MemberTag)
                {
                    aggro = null;
                }
                else if (UtilFunctions.IsSummonHero(aggro))
                {
                    aggro = null;
                }
            }

            // With no usable candidate, a random character from FindTargets(false, false, true) is
            // taken instead.
            if (aggro == null || aggro.IsDead == true)
            {
                List<PlayerController> list = FindTargets(false, false, true);
                if (list != null && 0 < list.Count)
                {
                    aggro = UtilFunctions.GetRandValue<PlayerController>(list);
                }
            }

            if (aggro && aggro.IsDead == true)
            {
                aggro = null;
            }

            // target is overwritten only when a new candidate exists, so a target stored earlier
            // still lets the call succeed.
            if (aggro != null)
            {
                target = aggro;
            }

            return (target != null);
        }
        return true;
    }

    /// <summary>
    /// Runs on the fixed timestep, so an impact lands on the first physics step at or after its
    /// goalTime.
    /// </summary>
    protected void FixedUpdate()
    {
        for (int i = 0; i < magicInfos.Count; i++)
        {
            if (magicInfos[i].goalTime <= Time.time)
            {
                if (magicInfos[i].target)
                {
                    // Add Status.
                    AddSkillEffects(magicInfos[i].target);
                    AddStatusEffects(magicInfos[i].target);

                    GameObject go = Enemy_Impact;

                    // Teammates are healed instead of hit, and the effect shown switches to
                    // Team_Impact.
                    if (magicInfos[i].target.CompareTag(Owner.MemberTag))
                    {
                        int amount = Mathf.RoundToInt(Skill.GetAmount(Owner, magicInfos[i].target, HealAmount, HealAmountBase));
                        // A roll at or below CRI_RATE is critical and adds the rounded CRIDMG_RATE
                        // share; example: amount 100, CRIDMG_RATE 0.5 gives 150, and CRI_RATE 0.3
                        // makes this happen about 30% of the time.
                        if (Random.Range(0.0f, 1.0f) <= Owner.CRI_RATE)
                        {
                            amount += Mathf.RoundToInt((float)amount * Owner.CRIDMG_RATE);
                        }

                        HITReportInfo info = new HITReportInfo(
                            amount,
                            EffectType.None,
                            Owner.MyReportID,
                            Owner.characterInfo.No,
                            Owner.characterInfo.friendHero,
                            Owner.characterInfo.scenarioHero);

                        magicInfos[i].target.SendMessage("OnHeal", info, SendMessageOptions.DontRequireReceiver);

                        go = Team_Impact;
                    }
                    else
                    {
                        // Anyone not on the owner's team receives the normal hit info built by
                        // MakeHitInfo.
                        HitInfo info = MakeHitInfo(magicInfos[i].target);
                        magicInfos[i].target.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
                    }

                    // The impact effect follows the target, is sized to half its skinHeight and
                    // lasts MagicPreWait seconds.
                    if (go)
                    {
                        PlayerController target = magicInfos[i].target;
                        GameObject prefab = (GameObject)GameObject.Instantiate(go, target.transform.position, target.transform.rotation);
                        prefab.SendMessage("SetTarget", target.gameObject, SendMessageOptions.DontRequireReceiver);
                        prefab.SendMessage("SetSize", target.skinHeight / 2.0f, SendMessageOptions.DontRequireReceiver);
                        prefab.SendMessage("SetDuration", MagicPreWait, SendMessageOptions.DontRequireReceiver);
                    }
                }

                // Due entries are removed whether or not their target still exists; resetting the
                // index to -1 restarts the scan, so several entries due in the same step are all
                // handled.
                magicInfos.RemoveAt(i);
                i = -1;
                continue;
            }
        }
    }

    /// <summary>
    /// All of the casting happens only when AnimName is set; otherwise the skill ends at once and
    /// no picks are made.
    /// </summary>
    protected override IEnumerator SkillAction()
    {
        inSkillAction = true;
        magicStarted = false;

        if (!string.IsNullOrEmpty(AnimName))
        {
            animator.Play(AnimName);

            yield return Owner.WaitForAnimState(AnimName);
            yield return Owner.WaitForAISeconds(MagicWake);

            // The picks run in their own coroutine, so they keep their schedule while this one
            // waits on animations.
            StartCoroutine(CountTargetIE());

            yield return Owner.WaitForAISeconds(MagicPreWait);

            if (!string.IsNullOrEmpty(AnimName_Loop))
            {
                yield return Owner.WaitForAnimState(AnimName_Loop);
                yield return Owner.WaitForAnimLength(0.9f);
            }

            if (!string.IsNullOrEmpty(AnimName_End))
            {
                animator.CrossFade(AnimName_End, 0.1f);
                yield return Owner.WaitForAnimState(AnimName_End);
            }
            else
            {
                animator.CrossFade("Idle", 0.1f);
            }

            yield return Owner.WaitForAnimState("Idle");
        }

        // Clearing inSkillAction and asking the owner for its next AI state ends the cast; impacts
        // already queued still land later through FixedUpdate.
        inSkillAction = false;
        Owner.SetState(Owner.DoNextAI());

        yield return null;
    }

    IEnumerator CountTargetIE()
    {
        int count = 0;

        while (count < MagicCount)
        {
            List<PlayerController> targets = FindTargets();
            // Drops targets outside the skill radius; after a removal i becomes -1 and then 0,
            // restarting the scan.
            for (int i = 0; i < targets.Count; )
            {
                if (!IsInRadius(targets[i]))
                {
                    targets.RemoveAt(i);
                    i = -1;
                }
                ++i;
            }

            if (0 < targets.Count)
            {
                // A random remaining target is chosen, so the same character can be picked more
                // than once in one cast.
                PlayerController t = UtilFunctions.GetRandValue<PlayerController>(targets);

                GameObject go = Enemy_PreImpact;
                if (t.CompareTag(Owner.MemberTag))
                {
                    go = Team_PreImpact;
                }

                if (go)
                {
                    GameObject prefab = (GameObject)GameObject.Instantiate(go, t.transform.position, t.transform.rotation);
                    prefab.SendMessage("SetTarget", t.gameObject, SendMessageOptions.DontRequireReceiver);
                    prefab.SendMessage("SetSize", t.skinHeight / 2.0f, SendMessageOptions.DontRequireReceiver);
                    // The warning effect lasts MagicInterval, the same time after which its impact
                    // is due.
                    prefab.SendMessage("SetDuration", MagicInterval, SendMessageOptions.DontRequireReceiver);
                }

                // Example: a pick at Time.time 12.0 with MagicInterval 1.0 gets goalTime 13.0;
                // with MagicCount 4, picks come around 12, 13, 14 and 15, and impacts around 13 to
                // 16.
                MagicInfo info = new MagicInfo() { target = t, goalTime = Time.time + MagicInterval };
                magicInfos.Add(info);
            }

            count++;
            yield return new WaitForSeconds(MagicInterval);
        }

    }

}
