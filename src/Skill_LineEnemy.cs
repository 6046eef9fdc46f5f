/*
 * Channels a line on one enemy, hitting it repeatedly for a set time with damage that grows each
 * tick. SkillAction plays the start animation and waits until OnSkillAttack or OnSkillCancel sets
 * skillStarted. After LineWakeTime it runs a loop that spawns the line effect once, hits the
 * target through ApplyDamage every LineInterval, and raises AmountMultiplier, which GetAmount
 * applies to the base amount. When the target dies, it can switch to a random enemy in radius;
 * otherwise the channel stops. A cancel zeroes the multiplier, ends the line effect and breaks the
 * loop, after which the end animation plays and the AI resumes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CSUnitySystem;

//-------------------------------------------------------------
// 선으로 적 공격 스킬
//-------------------------------------------------------------
public class Skill_LineEnemy : Skill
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
    /// Added to AmountMultiplier after every tick; with 0.5 the ticks use 1.0, 1.5 and 2.0 times
    /// the base amount.
    /// </summary>
    public float LineIncAmountRate;  // 선 효과 계수

    /// <summary>
    /// When set, a dead or missing target is replaced by a random enemy in radius instead of ending
    /// the channel.
    /// </summary>
    public bool LineTargetChangedWhenKill = false;

    /// <summary>
    /// skillStarted releases SkillAction from its wait after the start animation; skillCancel makes
    /// the tick loop exit at its next check.
    /// </summary>
    bool skillStarted = false;
    bool skillCancel = false;

    protected GameObject impactEffect;

    protected GameObject lineEffect;

    /// <summary>
    /// Reset to 1 at the start of each SkillAction, raised each tick and set to 0 on cancel;
    /// GetAmount multiplies the base amount by it.
    /// </summary>
    float AmountMultiplier = 1.0f;

    //-----------------------------------------------------
	// Public functions
	//-----------------------------------------------------
    #region public methods

	public override TargetType Target {
		get { return TargetType.Enemy; }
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
            AddStatusEffects(Owner, false, 0);
            AddSkillEffects(Owner);
			
			if (target)
			{
                AddStatusEffects(target, false, 0);                
                AddSkillEffects(target);
			}
			
            // SkillAction passes -1 when there is no start animation, which keeps the previous
            // impact effect; an index past the hit effect list is ignored as well.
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
        // Releasing the start wait lets SkillAction reach its loop, where skillCancel stops it at
        // the first check.
        if (inSkillAction)
        {
            skillStarted = true;
        }

        base.OnSkillCancel(isOneself);       

        AmountMultiplier = 0.0f;

        if (lineEffect)
        {
            // The effect is told to set its duration to 0. The reference is then dropped, so the
            // cleanup at the end of SkillAction does not message it a second time.
            lineEffect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
            lineEffect = null;
        }         

        skillCancel = true;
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
		skillCancel = false;
		skillStarted = false;

        // 배율 초기화
        AmountMultiplier = 1.0f;
        		
		if(string.IsNullOrEmpty(AnimName) == false)
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
		}
		else
		{
			// Without a start animation the attack fires at once with no impact effect, and this
			// is also what sets skillStarted.
			OnSkillAttack(-1);
		}
		
		while( skillStarted == false )		
			yield return null;

        // 선 발동 대기
        yield return Owner.WaitForAISeconds(LineWakeTime);

		// 발동 시간 지정
		float goalTime = Time.time + LineDuration;

        // The duration is counted from the end of the wake delay, not from the start of the skill.
        while (Time.time <= goalTime)
        {
            // 스킬 캔슬 되었다면 끝
            if (skillCancel == true)
                break;

            if (target)
            {
                // 타겟이 있으면 이펙트 생성
                if ((lineEffect == null) && LineEffect)
                {
                    // The line is created once, on the first tick that has a target. It is
                    // parented to LineEffectBone, falling back to the owner's projectile bone and
                    // then to this object, and it is aimed at the target's centre object when one
                    // exists.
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
                
                // 피격 타겟에게 충전기 효과 적용
                ApplyDamage(target);
            }

            // if target is not alive 
            if (target == null || target.IsDead == true)
            {                
                if (LineTargetChangedWhenKill)
                {
                    target = null;

                    List<PlayerController> targets = FindTargets(false);

                    // check attack radius
                    for (int i = 0; i < targets.Count; ++i)
                    {
                        // Each removal restarts the scan from index 0 by setting i to -1.
                        if (this.IsInRadius(targets[i]) == false)
                        {
                            targets.RemoveAt(i);
                            i = -1;
                        }
                    }

                    if (0 < targets.Count)
                    {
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

                // A replacement target gets the same status and skill effects the first target got
                // on attack; with no live replacement the loop has already ended above.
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

		
		// Only when a start animation was played does it wait for the owner to return to Idle
		// before handing control back to the AI.
		if(string.IsNullOrEmpty(AnimName) == false)
		{
			yield return owner.WaitForAnimState("Idle", float.MaxValue);
		}

        inSkillAction = false;

        // Restart AI
        owner.SetState(owner.DoNextAI());
		
		yield return null;
	}
	
	#endregion
}
