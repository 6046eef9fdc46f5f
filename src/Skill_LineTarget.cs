/*
 * Channels a line on one chosen character of any side, using the same tick loop as the enemy line
 * skill. It plays the start animation, waits for the attack and the wake delay, then hits
 * repeatedly with strength that grows by LineIncAmountRate each tick. The loop ends when the
 * duration runs out, the skill is cancelled or no target remains. Only the target, not the owner,
 * gets status and skill effects on attack. AutoSelect adds a second targeting pass: when
 * HasStatus(EffectType.Stone) is true it picks the highest-priority visible enemy by job, and
 * after the channel that same status makes the owner reset its aggro target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CSUnitySystem;
using CSDataLibrary;
using CSNetwork;

//-------------------------------------------------------------
// 선으로 타겟 공격 스킬
// 타겟 선별 기능 있음
//-------------------------------------------------------------
public class Skill_LineTarget : Skill
{
    //-----------------------------------------------------
	// Variable define
	//-----------------------------------------------------
    public float LineWakeTime = 0.1f;   // 선 발동 대기 시간
    public float LineInterval = 0.1f;   // 선 발동 간격
    public float LineDuration = 10.0f;  // 선 발동 시간
    public string AnimName_End; // 끝 난 애니메이션 이름
    public GameObject LineEffectBone = null;   // 선을 발동시킬 본
    public GameObject LineEffect = null;   // 선
    /// <summary>
    /// Added to AmountMultiplier after each tick; with 0.25 the ticks use 1.0, 1.25, 1.5 and so on
    /// times the base amount.
    /// </summary>
    public float LineIncAmountRate;  // 선 효과 계수

    public bool LineTargetChangedWhenKill = false;

    bool skillStarted = false;

    /// <summary>
    /// Set by OnSkillCancel and tested by the loop condition, so a cancel that arrives during a
    /// wait takes effect once that wait finishes and the condition is checked again.
    /// </summary>
    bool skillCancelled = false;

    protected GameObject impactEffect;

    protected GameObject lineEffect;

    /// <summary>
    /// Reset to 1 at the start of each SkillAction and set to 0 on cancel; GetAmount multiplies the
    /// base amount by it.
    /// </summary>
    float AmountMultiplier = 1.0f;

    //-----------------------------------------------------
	// Public functions
	//-----------------------------------------------------
    #region public methods
	
	public override TargetType Target {
		get { return TargetType.All; }
	}
	
	/// <summary>
	/// Shoot Bone 지정하기
	/// </summary>
	public override void ApplyShootBone ()
	{
		// Line Effect Bone
		if (LineEffectBone != null)
		{
			// Swaps the assigned bone for the child of this object with the same name, and keeps
			// the original when none is found.
			GameObject pBone = UtilFunctions.FindChild(gameObject, LineEffectBone.gameObject.name, true);
			if (pBone != null)
			{
				LineEffectBone = pBone;
			}
		}
	}
	
	protected override float GetAmount (PlayerController inTarget = null)
	{
        return AmountMultiplier * base.GetAmount(inTarget);
	}

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);
		
		if(inSkillAction == true)
		{
			skillStarted = true;
			if (target)
			{
                AddStatusEffects(target, false, 0);
                AddSkillEffects(target);
            }
			
            // impactIndex is -1 when SkillAction calls this directly without a start animation,
            // which keeps the previous impact effect; an index past the hit effect list is ignored
            // too.
            if (0 <= impactIndex)
            {
                EffectController ec = GetComponent<EffectController>();
                if (ec && (null != ec.hitEffects) && (impactIndex < ec.hitEffects.Length))
                {
                    impactEffect = ec.hitEffects[impactIndex];
                }
            }
		}
    }

    protected override void OnSkillCancel(bool isOneself)
    {
        base.OnSkillCancel(isOneself);

        // With a zero multiplier, any later GetAmount returns 0.
        AmountMultiplier = 0.0f;
        skillCancelled = true;

        if (lineEffect)
        {
            lineEffect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
            lineEffect = null;
        }

		// Set whether or not the skill is running, so SkillAction never stays in its start wait
		// after a cancel.
		skillStarted = true;		
    }

    #endregion
	
	#region private methods

    protected virtual void ApplyDamage(PlayerController inTarget)
    {
        HitInfo hitInfo = MakeHitInfo(target);
        hitInfo.ImpactEffect = impactEffect;
        hitInfo.Power = 0.0f;
        hitInfo.bNoFreeze = true;

        target.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
    }

	protected override IEnumerator SkillAction ()
	{
		inSkillAction = true;		
		skillStarted = false;
		skillCancelled = false;

        // 배율 초기화
        AmountMultiplier = 1.0f;
		
		if(string.IsNullOrEmpty(AnimName) == false)
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
		}
		else
		{
			// Without a start animation the attack runs at once, and this is what sets
			// skillStarted.
			OnSkillAttack(-1);
		}
		
		while( skillStarted == false )		
			yield return null;

        // 선 발동 대기
        yield return Owner.WaitForAISeconds(LineWakeTime);

		// 발동 시간 지정
		float goalTime = Time.time + LineDuration;

        // Ticks run until the time runs out, the skill is cancelled, or no target is left.
        while (Time.time <= goalTime && skillCancelled == false)
        {
            if (target)
            {
                // 타겟이 있으면 이펙트 생성
                if ((lineEffect == null) && LineEffect)
                {
                    // Created once, on the first tick with a target. It is parented to
                    // LineEffectBone, then the owner's projectile bone, then this object, and
                    // aimed at the target's centre object when one exists.
                    lineEffect = Instantiate(LineEffect) as GameObject;

                    LineEffect lineEffectComp = lineEffect.GetComponent<LineEffect>();
                    if (lineEffectComp)
                    {
                        GameObject shootBone = LineEffectBone ? LineEffectBone : Owner.projectileBone;
                        lineEffectComp.SetParent(shootBone ? shootBone : gameObject);

                        EffectController targetEC = target.GetComponent<EffectController>();
                        GameObject targetObject = targetEC ? targetEC.centerObject : target.gameObject;
                        lineEffectComp.SetTarget(targetObject);
                    }
                }

                // 피격 타겟에게 선 관련 효과 적용
                ApplyDamage(target);
            }            
            
            // if target is not alive 
            if(target == null || target.IsDead == true)
            {                
                if (LineTargetChangedWhenKill)
                {
                    target = null;

                    // Candidates come from FindTargets(false) and are filtered to those within
                    // attack radius; setting i to -1 restarts the scan after each removal.
                    List<PlayerController> targets = FindTargets(false);

                    // check attack radius
                    for (int i = 0; i < targets.Count; ++i)
                    {
                        if (this.IsInRadius(targets[i]) == false)
                        {
                            targets.RemoveAt(i);
                            i = -1;
                        }
                    }

                    if (0 < targets.Count)
                    {
                        // One in-radius candidate is picked at random; with none, target stays
                        // null and the check below ends the loop.
                        target = UtilFunctions.GetRandValue(targets);
                    }

                    if (target && lineEffect)
                    {
                        LineEffect lineEffectComp = lineEffect.GetComponent<LineEffect>();
                        if (lineEffectComp)
                        {
                            EffectController targetEC = target.GetComponent<EffectController>();
                            GameObject targetObject = targetEC ? targetEC.centerObject : target.gameObject;
                            lineEffectComp.SetTarget(targetObject);
                        }

                        // change rotation
                        Owner.SetRotation(target.LandPosition);
                    }
                }

                if (target == null || target.IsDead == true)
                {
                    break;
                }

                // Effects are applied again, so a replacement target gets what the first target
                // got on attack.
                AddStatusEffects(target, false, 0);                
                AddSkillEffects(target);                

                
            }

            // 다음 발동까지 대기
            yield return Owner.WaitForAISeconds(LineInterval);

            // 배율 증가
            AmountMultiplier += LineIncAmountRate;
        }

        // 이펙트 삭제
        if (lineEffect)
        {
            lineEffect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
            lineEffect = null;
        }

        // 끝 났을 때 애니메이션 실행
        if (string.IsNullOrEmpty(AnimName_End) == false)
        {
            animator.Play(AnimName_End);
            yield return owner.WaitForAnimState(AnimName_End, float.MaxValue);
        }


        if (string.IsNullOrEmpty(AnimName) == false)
		{
			yield return owner.WaitForAnimState("Idle", float.MaxValue);
		}

        inSkillAction = false;

        // if it has changed state, must reset aggroTarget
        if (HasStatus(EffectType.Stone) == true)
        {
            owner.ResetAggroTarget();
        }

        // Restart AI
        owner.SetState(owner.DoNextAI());
		
		yield return null;
	}
	
    #endregion

    #region Auto Targeting    
          
    /// <summary>
    /// Runs the base selection first and lets AutoSelect_Stone override it. The return value only
    /// tells whether any target is set, whichever pass chose it.
    /// </summary>
    protected override bool AutoSelect()
    {
        base.AutoSelect();
        AutoSelect_Stone();
        
        return target != null;
    }   

    /// <summary>
    /// When HasStatus(EffectType.Stone) is true, this picks an enemy by job priority in place of
    /// the base choice, and returns true only when it set one.
    /// </summary>
    protected virtual bool AutoSelect_Stone()
    {
        if (HasStatus(EffectType.Stone) == true)
        {
            List<PlayerController> targets = FindCharacters(Owner.EnemyTag, true);

            // Invisible or not yet initialised characters are dropped, iterating backwards so
            // RemoveAt does not skip the entry that shifts into the freed index.
            for (int i = targets.Count - 1; 0 <= i; --i)
            {
                if (targets[i].IsInvisible == true || targets[i].bInit == false)
                    targets.RemoveAt(i);
            }

            

            if (targets != null && 0 < targets.Count)
            {
                targets.Sort(delegate(PlayerController a, PlayerController b)
                {
                    // Each character scores by job: Ranged 100000, Melee 10000, Healer 1000,
                    // Support 100, Tanker 10, Boss job without the Boss flag 5, and Boss job with
                    // it 1.
                    int priorityA = 0;
                    int priorityB = 0;  

                    // JOB priority
                    if (a.characterInfo.Job == JOB_TYPE.Ranged)
                    {
                        priorityA += 100000;
                    }
                    if (b.characterInfo.Job == JOB_TYPE.Ranged)
                    {
                        priorityB += 100000;
                    }

                    if (a.characterInfo.Job == JOB_TYPE.Melee)
                    {
                        priorityA += 10000;
                    }
				    if (b.characterInfo.Job == JOB_TYPE.Melee) 
				    {
					    priorityB += 10000;
				    }

                    if (a.characterInfo.Job == JOB_TYPE.Healer) 
				    {
					    priorityA += 1000;
				    }
				    if (b.characterInfo.Job == JOB_TYPE.Healer) 
				    {
					    priorityB += 1000;
				    }

				    if (a.characterInfo.Job == JOB_TYPE.Support) 
				    {
					    priorityA += 100;
				    }
				    if (b.characterInfo.Job == JOB_TYPE.Support) 
				    {
					    priorityB += 100;
				    }

				    if (a.characterInfo.Job == JOB_TYPE.Tanker) 
				    {
					    priorityA += 10;
				    }
				    if (b.characterInfo.Job == JOB_TYPE.Tanker) 
				    {
					    priorityB += 10;
				    }

				    if (a.characterInfo.Job == JOB_TYPE.Boss && !a.Boss) 
				    {
					    priorityA += 5;
				    }
				    if (b.characterInfo.Job == JOB_TYPE.Boss && !b.Boss) 
				    {
					    priorityB += 5;
				    }

				    if (a.characterInfo.Job == JOB_TYPE.Boss) 
				    {
					    if(a.Boss)
						    ++priorityA;
				    }

				    if (b.characterInfo.Job == JOB_TYPE.Boss) 
				    {
					    if(b.Boss)
						    ++priorityB;
				    }

                    	
                    // Returning -1 when a scores higher sorts the list in descending order, so a
                    // Healer (1000) comes ahead of a Tanker (10). Equal scores compare as 0, and
                    // List.Sort is not stable, so the order between two characters of the same job
                    // is not fixed.
                    if (priorityA > priorityB)
                    {
                        return -1;
                    }
                    else if (priorityA < priorityB)
                    {
                        return 1;
                    }

                    return 0;

                });

                // The top-scoring enemy replaces whatever the base pass selected.
                target = targets[0];

                return true;
            }
        }

        return false;
    }

    #endregion
}
