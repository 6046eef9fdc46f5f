/*
 * Projectile skill that plays without approaching. After an optional ready animation it moves the
 * owner with LimitMove to Range units opposite the target's facing, turns toward the target, and
 * fires through the attack animation or OnSkillAttack(-1). Control then returns to the AI.
 */
using UnityEngine;
using System.Collections;

// 타겟의 위치로 순간이동후 원거리 공격
public class Skill_TeleportProjectile : Skill_Projectile
{
	public string AnimName_Ready;
	
	protected override IEnumerator SkillMove()
	{
		SkillPlay();
		yield return null;
	}
	
	protected override IEnumerator SkillAction()
	{
		inSkillAction = true;
		
		if(AnimName_Ready != null && AnimName_Ready != "")
		{
			animator.Play(AnimName_Ready);
			yield return owner.WaitForAnimState(AnimName_Ready);
			yield return owner.WaitForAnimLength(0.9f);
		}

		if(target != null && target != owner)
		{
			// Skipped when there is no target or the target is the owner.
			Owner.LimitMove(target.LandPosition - target.transform.forward * Range);
			Owner.SetRotation(target.LandPosition);
		}
		
		if(AnimName != null && AnimName != "")
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName);
			yield return owner.WaitForAnimState("Idle");
		}
		else
		{
			OnSkillAttack(-1);
		}
		
		inSkillAction = false;
		owner.SetState(owner.DoNextAI());
		yield return null;
	}
}
