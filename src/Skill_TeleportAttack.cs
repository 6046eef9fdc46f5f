/*
 * Attack skill that plays without approaching the target. SkillAction plays an optional ready
 * animation and works out a landing point Range units from the target. It teleports there with
 * LimitTeleportPos and turns toward the target. The attack animation then plays, or
 * OnSkillAttack(-1) runs directly, and control returns to the AI. The landing point is computed
 * again just before the jump unless the target is busy with a skill, in which case the earlier
 * point is used.
 */
using UnityEngine;
using System.Collections;

// 일반적인 공격을 수행하지만 타겟의 위치로 순간이동한다.
public class Skill_TeleportAttack : Skill_Attack
{
	public string AnimName_Ready;
	/// <summary>
	/// Landing point and look-at point; kept across steps so the earlier value serves when the
	/// target is busy.
	/// </summary>
	private Vector3 latePosition = Vector3.zero;
	private Vector3 lateRotation = Vector3.zero;

	/// <summary>
	/// No approach movement: the skill plays immediately.
	/// </summary>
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

			if(target != null && target != owner)
			{
				if(UtilFunctions.GetBattleInfo().world == WORLD_TYPE.PROP)
				{
					PlayerController_Tower isTower = target.GetComponent<PlayerController_Tower>();

					if(isTower != null)
					{
						// In the PROP world a tower is approached along the line from the owner,
						// e.g. owner (0,0,0), tower (10,0,0), Range 3 gives (7,0,0).
						Vector3 dir = (target.LandPosition - owner.LandPosition).normalized;
						latePosition = target.LandPosition - dir * Range;
					}
					else
					{
						// Other targets get a point Range units opposite their facing, e.g. target
						// at the origin facing +Z with Range 2 gives (0,0,-2).
						latePosition = target.LandPosition - target.transform.forward * Range;
					}

				}
				else
				{
					latePosition = target.LandPosition - target.transform.forward * Range;
				}
				lateRotation = target.LandPosition;
			}

			// The ready animation runs on before the jump.
			yield return owner.WaitForAnimLength(0.9f);
		}else if(target != null && target != owner)
		{
			if(UtilFunctions.GetBattleInfo().world == WORLD_TYPE.PROP)
			{
				PlayerController_Tower isTower = target.GetComponent<PlayerController_Tower>();
				
				if(isTower != null)
				{
					Vector3 dir = (target.LandPosition - owner.LandPosition).normalized;
					latePosition = target.LandPosition - dir * Range;
				}
				else
				{
					latePosition = target.LandPosition - target.transform.forward * Range;
				}
				
			}
			else
			{
				latePosition = target.LandPosition - target.transform.forward * Range;
			}
			lateRotation = target.LandPosition;
		}

		if(target != null && target != owner)
		{
			// A target playing a skill keeps the point taken before or during the ready animation.
			if(target.IsPlayingSkill == false)
			{
				if(UtilFunctions.GetBattleInfo().world == WORLD_TYPE.PROP)
				{
					PlayerController_Tower isTower = target.GetComponent<PlayerController_Tower>();
					
					if(isTower != null)
					{
						Vector3 dir = (target.LandPosition - owner.LandPosition).normalized;
						latePosition = target.LandPosition - dir * Range;
					}
					else
					{
						latePosition = target.LandPosition - target.transform.forward * Range;
					}
					
				}
				else
				{
					latePosition = target.LandPosition - target.transform.forward * Range;
				}
				lateRotation = target.LandPosition;
			}

			// The teleport goes through LimitTeleportPos.
			Owner.LimitTeleportPos(latePosition);
			Owner.SetRotation(lateRotation);
		}

		if(AnimName != null && AnimName != "")
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName);
			yield return owner.WaitForAnimState("Idle");
		}
		else
		{
			// Without an attack animation the hit is applied at once with no impact effect index.
			OnSkillAttack(-1);
		}

		inSkillAction = false;
		owner.SetState(owner.DoNextAI());
		yield return null;
	}
}
