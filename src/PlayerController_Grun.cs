/*
 * Handles hits on a deprecated controller. Every hit turns the character toward the projectile or
 * the attacker. A death then plays the Die motion, broadcasts OnDead and OnDestroy and deactivates
 * the object. Otherwise it plays a hit reaction unless groggy, then resumes the AI.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The attribute flags uses of this class with an obsolete warning, not an error.
/// </summary>
[System.Obsolete( "Deprecated", false )]	
public class PlayerController_Grun : PlayerController {
	protected int	ID_Die				= Animator.StringToHash("Die");

	protected override bool HitMotionFilter(HitInfo info)
	{
		// Returning false makes Hit always turn toward the source of the hit.
		return false;
	}

	public override IEnumerator Hit(HitInfo info) {

		animator.SetBool(ID_Move, false);

		PlayerController AttackerPC = info.Attacker;
		// The hit freezes the character for 0.1 s from now.
		FreezeTime = Time.time + 0.1f;

		if (!HitMotionFilter(info))
		{
			// A projectile's position takes priority over the attacker's.
			if(info.Projectile)
			{
				SetRotation(info.Projectile.transform.position);
			}
			else if(AttackerPC)
			{
				SetRotation(AttackerPC.transform.position);
			}
		}
		if (IsDead) {
	
			// 죽음 플레그
			animator.SetBool(ID_Groggy, false);
			bHitMotion_Die = true;
			animator.SetTrigger(ID_Die);
			gameObject.BroadcastMessage("OnLastHit", SendMessageOptions.DontRequireReceiver);

			// Waits for the Die state to start, then for its clip to finish, then one more second
			// of AI time before the object is removed.
			yield return WaitForAnimState("Die", float.MaxValue);
			yield return WaitForAnimLength(1.0f, float.MaxValue);
			ForceHitPower = 0.0f;

			yield return WaitForAISeconds(1.0f);

			gameObject.BroadcastMessage("OnDead", SendMessageOptions.DontRequireReceiver);
			gameObject.BroadcastMessage("OnDestroy", SendMessageOptions.DontRequireReceiver);
			gameObject.SetActive(false);
			
			bHitMotion_Die = false;
			yield break;
		} else {

			if( !IsGroggy )	// 그로기를 멈추려고 맞힌 것이라 GroggyMotion이 나오면 안된다.
			{
				// The hit flag stays set until 90 percent of the Hit clip has played.
				bHitMotion_Hit = true;

				HitPower = info.Power;
				animator.SetTrigger(ID_Hit);

				yield return WaitForAnimState("Hit", float.MaxValue);
				yield return WaitForAnimLength(0.9f, float.MaxValue);
				bHitMotion_Hit = false;
			}

			SetState(DoNextAI());
		}

		yield return null;
	}
}
