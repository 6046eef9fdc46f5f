/*
 * Runs the hit and AI flow for a character marked obsolete that reports it can't be attacked. Hit
 * is a coroutine: it freezes the character briefly and either plays the death sequence and
 * deactivates the object, or plays a hit reaction unless groggy. It then hands control to
 * DoNextAI. DoNextAI clears the hit flags and picks the next step: wave positioning, waiting for
 * enemies, groggy, reserved moves or returning inside the ground area.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.ObsoleteAttribute("Deprecated")]
public class PlayerController_KingSlime : PlayerController
{
	/// <summary>
	/// Animator hash of the Die01 state used for the death crossfade.
	/// </summary>
	protected int ID_Die = Animator.StringToHash("Die01");
	public override bool CanBeAttack(GameObject Target)
	{
		return false;
	}

	public override IEnumerator Hit( HitInfo info )
	{
		animator.SetBool(ID_Move, false);
		
		PlayerController	AttackerPC		= info.Attacker;
		// Holds the character for 0.1 seconds from the moment of the hit.
		FreezeTime = Time.time + 0.1f;
		// When no hit motion applies, the character still turns to face the projectile, or the
		// attacker if there is none.
		if (!HitMotionFilter(info)) {
			if (info.Projectile) {
				SetRotation(info.Projectile.transform.position);
			}
			else {
				SetRotation(AttackerPC.transform.position);
			}
		}
		
		// 죽을 시
		if ( IsDead )
		{
			// On death, it broadcasts OnLastHit, waits for Die01 to finish, zeroes ForceHitPower,
			// waits one AI second, broadcasts OnDead and OnDestroy, then deactivates; yield break
			// skips DoNextAI.
			animator.SetBool(ID_Groggy, false);
			bHitMotion_Die = true ;
			animator.CrossFade(ID_Die, 0.1f);
			gameObject.BroadcastMessage("OnLastHit", SendMessageOptions.DontRequireReceiver);
			yield return WaitForAnimState("Die01", float.MaxValue);
			yield return WaitForAnimLength(1.0f, float.MaxValue);
			ForceHitPower = 0.0f;
			yield return WaitForAISeconds(1.0f);
			gameObject.BroadcastMessage("OnDead", SendMessageOptions.DontRequireReceiver);
			gameObject.BroadcastMessage("OnDestroy", SendMessageOptions.DontRequireReceiver);
			gameObject.SetActive(false);
			bHitMotion_Die = false ;
			yield break;
		}
		
		// 그로기 상태가 아닐 시,
		if (!IsGroggy) {
			// A groggy character takes damage without playing the hit reaction.
			bHitMotion_Hit = true ;
			HitPower = info.Power ;
			animator.SetTrigger(ID_Hit) ;
			yield return WaitForAnimState( "Hit", float.MaxValue ) ;
			yield return WaitForAnimLength( 0.9f, float.MaxValue ) ;
			bHitMotion_Hit = false ;
		}

		//---------------------------
		// 다음 AI 실행.
		SetState(DoNextAI());
		yield return null;
	}

	public override IEnumerator DoNextAI()
	{
		bHitMotion_Die = false ;
		bHitMotion_Crush = false ;
		bHitMotion_Hit = false ;
		animator.SetBool(ID_Move, false);
		animator.SetBool(ID_Attack, false);
		
		if (bReadyToWave) {
			Vector3	dir		= Vector3.forward;
			// The yaw is -120° + 30° × WaveDirection, so WaveDirection 4 points forward and 0
			// gives -120°.
			Quaternion rot = Quaternion.AngleAxis(-120.0f + 360.0f * (float)WaveDirection / 12.0f, Vector3.up);
			dir = rot * dir;
			WaitLookDir = rot * StartRotation * Vector3.forward;
			SelectTargetPos(GetFormationPosition(Vector3.zero, dir), false);
			bReadyToWave = false;
			// The next DoNextAI call goes to WaitEnemies.
			bWaitMonsterIn = true;
		}
		else if (bWaitMonsterIn) {
			SetState(WaitEnemies());
		}
		else if (IsGroggy) {
			SetState(Groggy());
		}
		else {
			if (bReservedMove) {
				if (ReservedMoveTarget == null) {
					SelectTargetPos(ReservedMovePos, false);
				}
				else {
					SelectTarget(ReservedMoveTarget, false);
				}
				yield return null;
			}
			else if (bReservedMoveMulti) {
				SelectTargetPosMulti(ReservedMoveMulti, ReservedMoveTarget);
			}
			
			// AI 좌표를 판단하여 강제로 바닥으로 오게한다.
			if (battleScript) {
				// A character farther from the origin than GroundSize is sent back inside.
				if (this.transform.position.magnitude > battleScript.GroundSize) {
					SetState(GoInside());
					yield return null;
				}
			}
			
			// 딜레이 이후 동작...(그로기 종료.)
			if (IsGroggy) {
				animator.SetBool(ID_Groggy, false);
				SendMessage("OnGroggyEnd", SendMessageOptions.DontRequireReceiver);
			}
			SetState(DoNextAI());
			yield return null;
		}
		yield return null;
	}
}
