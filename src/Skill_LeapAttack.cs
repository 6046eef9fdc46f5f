/*
 * Leaps toward the target, or LeapDistance ahead when there is none. It shows a warning effect and
 * scales the owner's moveDelta_multiply by the clamped leap length while the animation plays.
 */
using UnityEngine;
using System.Collections;

public class Skill_LeapAttack : Skill_Attack {
	
	public GameObject LeapWarningEffect = null;
	public float LeapDistance = 3;
	
	private Vector3 targetPosition = Vector3.zero;
	
	protected override void OnSkillCancel (bool isOneself)
	{
		// Reset on cancel as well, so the scale does not outlive the skill.
		Owner.moveDelta_multiply = 1;
		base.OnSkillCancel (isOneself);
	}
	
	protected override IEnumerator SkillAction ()
	{
		inSkillAction = true;
		
		if(target)
		{
			targetPosition = target.LandPosition;
		}
		else
		{
			targetPosition = Owner.LandPosition + transform.forward * LeapDistance;
		}
		
		Vector3 movePosition = Owner.moveManager.LimitPosition( targetPosition, Owner.LandPosition);
		
		// The warning marks the target's own spot even when LimitPosition shortens the move.
		Vector3 effectPosition = ( target != null ) ? targetPosition : movePosition;
		if(LeapWarningEffect)
		{
			GameObject go = Instantiate(LeapWarningEffect, effectPosition, LeapWarningEffect.transform.rotation) as GameObject;
			go.SendMessage("SetSize", Radius, SendMessageOptions.DontRequireReceiver);
		}
		// Ratio of actual to nominal leap: a clamped distance of 6 with LeapDistance 3 gives 2.
		Owner.moveDelta_multiply = Vector3.Distance(Owner.LandPosition, movePosition) / LeapDistance;

		if( !string.IsNullOrEmpty(AnimName) )
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
			yield return owner.WaitForAnimState( "Idle", float.MaxValue );
		}
		else OnSkillAttack(-1);

		Owner.moveDelta_multiply = 1;

        inSkillAction = false;
		
		owner.SetState( owner.DoNextAI() );
		
		yield return null;
	}
}
