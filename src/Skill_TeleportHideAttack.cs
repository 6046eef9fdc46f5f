/*
 * Teleport attack that hides the owner. After the ready animation the owner turns invisible and
 * moves behind the target with LimitMove, not the parent's teleport logic. It then attacks.
 * Visibility comes back on the attack event, on cancel, and when SkillAction finishes.
 */
using UnityEngine;
using System.Collections;

// 타겟의 위치로 투명상태로 순간이동후 공격
public class Skill_TeleportHideAttack : Skill_TeleportAttack
{
	protected override void OnSkillAttack (int impactIndex)
	{
		base.OnSkillAttack (impactIndex);
		// Reveals the owner as soon as the hit lands, before the animation ends.
		Owner.UnInvisible();
	}

	protected override void OnSkillCancel (bool isOneself)
	{
		base.OnSkillCancel (isOneself);
		Owner.UnInvisible();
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

		// Invisible from before the move until the attack event or the end of the skill.
		Owner.OnInvisible(100);
		
		if(target != null && target != owner)
		{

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

		Owner.UnInvisible();

		inSkillAction = false;
		owner.SetState(owner.DoNextAI());
		yield return null;
	}
}
