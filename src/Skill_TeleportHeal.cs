/*
 * Heal skill that plays without approaching. After an optional ready animation it moves the owner
 * with LimitMove to Range units opposite the target's facing and turns toward it. The heal
 * animation then plays, or OnSkillAttack(-1) runs directly, and control returns to the AI.
 */
using UnityEngine;
using System.Collections;

// 타겟의 위치로 순간이동후 힐.
public class Skill_TeleportHeal : Skill_Heal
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
			// No move or turn happens when the target is missing or is the owner.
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
