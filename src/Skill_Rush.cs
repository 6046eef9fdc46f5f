/*
 * Runs a charging attack. SkillAction plays the start animation and waits until the attack event
 * calls OnSkillAttack, which buffs the owner, picks the hit effect and sets rushStarted. The owner
 * is then pushed along its facing on each physics step for RushDuration seconds in manual delta
 * position mode, hitting nearby enemies up to RushAttackCount times each. Both waiting loops also
 * stop once inSkillAction is false. Afterwards the loop and end animations play and control
 * returns to the AI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill_Rush : Skill
{
	/// <summary>
	/// Multiplies HitInfo.Power for every rush hit.
	/// </summary>
	public float DamagePower = 1;

	/// <summary>
	/// Distance per second along the owner's facing; each fixed step moves fixedDeltaTime *
	/// RushSpeed, e.g. 0.02 * 1 = 0.02 units.
	/// </summary>
	public float RushSpeed = 1;
	public float RushDuration = 5;
	/// <summary>
	/// Per-target cap on hits within one rush, counted in hitTargets.
	/// </summary>
	public int RushAttackCount = 4;
	/// <summary>
	/// After a step that lands any hit, hit checks are skipped for this many seconds while movement
	/// goes on.
	/// </summary>
	public float RushAttackInterval= 0.2f;
	/// <summary>
	/// Each hit freezes the owner for this long and extends goalTime by the same amount, so freezes
	/// do not shorten the rush.
	/// </summary>
	public float RushHitFreeze = 0.05f;

	public string AnimName_Loop;
	public string AnimName_End;

	/// <summary>
	/// Maximum wait for rushStarted, applied only to the three character numbers checked in
	/// SkillAction.
	/// </summary>
	public float skillLimitTime = 2f;

	/// <summary>
	/// Set by OnSkillAttack; releases SkillAction from its wait before the rush.
	/// </summary>
	protected bool rushStarted;

	/// <summary>
	/// Hit effect taken from EffectController.hitEffects; null when the index is negative, out of
	/// range or there is no controller.
	/// </summary>
	protected GameObject rushImpact;

	private float curTime;

    public override TargetType Target
	{
		get 
		{
			return TargetType.Enemy;
		}
	}

	/// <summary>
	/// For aggro effects the result is decided here: only targets tagged with the owner's MemberTag
	/// pass, and returning true stops the base filter from being consulted.
	/// </summary>
	protected override bool FilterAllowApply(PlayerController inTarget, EffectType type, out bool bResult)
	{
		if(type == Skill.EffectType.Aggro)
		{
			bResult = inTarget.CompareTag(Owner.MemberTag);
			return true;
		}

		return base.FilterAllowApply(inTarget, type, out bResult);
	}

	protected override void OnSkillAttack (int impactIndex)
	{
		base.OnSkillAttack (impactIndex);

		if(inSkillAction)
		{
			AddSkillEffects(Owner);
			AddStatusEffects(Owner);
			rushStarted = true;

			rushImpact = null;
			// A negative impact index means no hit effect for this rush.
			if(-1 < impactIndex)
			{
				EffectController controller = GetComponent<EffectController>();
				if(controller && impactIndex < controller.hitEffects.Length)
				{
					rushImpact = controller.hitEffects[impactIndex];
				}
			}
		}
	}

	/// <summary>
	/// Retargets the skill to the given object's PlayerController; a null object or one without a
	/// controller leaves target unchanged.
	/// </summary>
	protected void OnSkillAggro(GameObject inTarget)
	{
		if(inTarget == null)
		{
			return;
		}
		
		PlayerController pc = inTarget.GetComponent<PlayerController>();
		
		if(pc != null)
		{
			target = pc;
		}
	}
	
	protected override void OnSkillCancel (bool isOneself)
	{
		base.OnSkillCancel (isOneself);
		// The rush switches manual delta position mode on, so a cancel must switch it off or the
		// owner stays in that mode.
		Owner.ManualDeltaPositionMode = false;
	}

	#region Communication

	protected override IEnumerator SkillAction()
	{
		curTime = 0;
		
		inSkillAction = true;
		
		rushStarted = false;
		
		
		// Without AnimName nothing is played or moved and the skill ends at once.
		if(AnimName != null && AnimName != "")
		{
			animator.Play(AnimName);
			
			yield return Owner.WaitForAnimState(AnimName);
			
			// Other characters wait here until the attack event arrives or inSkillAction is false;
			// the three listed numbers also give up after skillLimitTime seconds of frames.
			while(!rushStarted && inSkillAction)
			{
				if(Owner.characterInfo.No == 920100 || Owner.characterInfo.No == 920200 || Owner.characterInfo.No == 920300)
				{
					curTime += Time.deltaTime;
					if(curTime > skillLimitTime)
						break;
				}

				yield return null;
			}

			float goalTime = Time.time + RushDuration;
			
			Owner.ManualDeltaPositionMode = true;

			// Hits landed per target during this rush.
			Dictionary<PlayerController, int> hitTargets = new Dictionary<PlayerController, int>();
			
			// Starting at the current time lets the first physics step check hits.
			float impactCheckTime = Time.time;
			
			while(Time.time < goalTime && inSkillAction)
			{
				yield return new WaitForFixedUpdate();

				Vector3 newMove = Owner.transform.position + Owner.transform.forward * Time.fixedDeltaTime * RushSpeed;
				Owner.LimitMove(newMove);
								
				// Targets are gathered every step, even when the interval skip below discards
				// them.
				List<PlayerController> targets = FindTargets(false);
				
				// 부하경감 코드
				if(impactCheckTime > Time.time)
					continue;
				
				bool bHitTarget = false;
				
				for(int i = 0 ; i < targets.Count ; ++i)
				{
					// A target already hit RushAttackCount times is passed over for the rest of
					// the rush.
					if(hitTargets.ContainsKey(targets[i]) == true)
						if(hitTargets[targets[i]] == RushAttackCount)
							continue;
					
					if(IsInRadius(targets[i]) == false)
					   continue;
					
					if(targets[i].IsDead == true)
					   continue;
					
					// Vertical reach check, e.g. Radius 2 and skinHeight 1.6 skip targets more
					// than 2.8 units above or below the owner.
					if(Mathf.Abs(targets[i].transform.position.y - Owner.transform.position.y) > Radius + targets[i].skinHeight / 2f)
						continue;

					AddSkillEffects(targets[i]);
					AddStatusEffects(targets[i]);

					HitInfo hitInfo = MakeHitInfo(targets[i]);
					hitInfo.Power *= DamagePower;
					hitInfo.ImpactEffect = rushImpact;

					targets[i].SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);

					if(hitTargets.ContainsKey(targets[i]) == true)
						hitTargets[targets[i]] = hitTargets[targets[i]] + 1;
					else
						hitTargets.Add(targets[i], 1);
					
					// Several hits in one step each add a freeze, e.g. three targets at 0.05
					// extend the rush by 0.15 seconds.
					if(0 < RushHitFreeze)
					{
						goalTime += RushHitFreeze;
						owner.SetFreeze(RushHitFreeze);
						yield return Owner.WaitForAISeconds(RushHitFreeze);
					}

					bHitTarget = true;
				}
				
				// The interval only starts after a step that hit something, so steps with no hits
				// keep checking.
				if(bHitTarget == true)
				{
					// 부하경감 코드
					impactCheckTime = Time.time + RushAttackInterval;
				}
			}
			
			// Manual movement ends before the closing animations play.
			Owner.ManualDeltaPositionMode = false;
			

			if(inSkillAction)
			{
				if(AnimName_Loop != null && AnimName_Loop != "")
				{
					yield return Owner.WaitForAnimState(AnimName_Loop);
					// Waits on the loop animation, passing 0.9 minus one fixed step to
					// WaitForAnimLength.
					yield return Owner.WaitForAnimLength(0.9f - Time.fixedDeltaTime);
				}

				if(AnimName_End != null && AnimName_End != "")
				{
					animator.CrossFade(AnimName_End, 0.1f);
					
					yield return Owner.WaitForAnimState(AnimName_End);
				}
				else
				{
					animator.CrossFade("Idle", 0.1f);
				}
			}
			else
			{
				// A rush stopped with inSkillAction false skips the loop and end animations.
				animator.CrossFade("Idle", 0.1f);
			}

			yield return Owner.WaitForAnimState("Idle");
		}

		// Hands control back to the AI, also when no animation was set.
		inSkillAction = false;
		owner.SetState(owner.DoNextAI());
		yield return null;
	}

	#endregion
}
