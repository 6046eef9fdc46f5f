/*
 * Global attack variant aimed at up to two enemies. Before the animation, SkillAction registers an
 * attack entry at each target's spot and moves the child points Point001 and Point002 based on the
 * targets' positions. Timing, damage and waiting otherwise come from Skill_GlobalEnemy. Cancelling
 * during the action puts both points back at fixed local positions through ResetPos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill_GlobalKrakenAttack : Skill_GlobalEnemy
{
	/// <summary>
	/// Local positions that ResetPos restores to Point001 and Point002.
	/// </summary>
	Vector3 ori_RootTrans1 = new Vector3(4.8f, -0.3534574f, 1.393132f);
	Vector3 ori_RootTrans2 = new Vector3(-4.799999f, -0.3534574f, 1.393132f);

	public float pointFix1_X = 1.91f;
	public float pointFix1_Y = 4.01f;
	public float pointFix1_Z = -1.5f;
	public float pointFix2_X = -1.16f;
	public float pointFix2_Y = 9.67f;
	public float pointFix2_Z = -1.5f;

	protected override void OnSkillAttack (int impactIndex)
	{
		base.OnSkillAttack(impactIndex);
	}

	protected override IEnumerator SkillAction()
	{
		inSkillAction = true;
		List<PlayerController> findAll = this.FindTargets(false);
		// Yaw is forced to 180 degrees before positions are applied.
		gameObject.transform.localRotation = Quaternion.Euler (0.0f, 180.0f, 0.0f);

		// Entries are registered here, ahead of the animation; zero or more than two targets
		// register none at this point.
		if(findAll.Count == 2)
		{
			SetAttackPos (findAll[0].LandPosition, 0);
			SetAttackPos (findAll[1].LandPosition, 0);
			GameObject RootTrans01 = UtilFunctions.FindChild (gameObject, "Point001", false);
			if(RootTrans01)
			{
				Vector3 tempPos = RootTrans01.transform.localPosition;
				// World X is subtracted and world Z feeds local Y; e.g. a target at (2, 0, 3)
				// gives X 1.91-2 = -0.09 and Y 4.01+3 = 7.01.
				tempPos.x = pointFix1_X - findAll[0].transform.position.x;
				tempPos.y = pointFix1_Y + findAll[0].transform.position.z;
				// Z is offset from its current value, so it drifts by pointFix1_Z on each cast
				// until ResetPos runs.
				tempPos.z = tempPos.z + pointFix1_Z;
				RootTrans01.transform.localPosition = tempPos;
			}
			GameObject RootTrans02 = UtilFunctions.FindChild (gameObject, "Point002", false);
			if(RootTrans02)
			{
				Vector3 tempPos = RootTrans02.transform.localPosition;
				tempPos.x = pointFix2_X - findAll[1].transform.position.x;
				tempPos.y = pointFix2_Y + findAll[1].transform.position.z;
				tempPos.z = tempPos.z + pointFix2_Z;
				RootTrans02.transform.localPosition = tempPos;
			}
		}
		else if(findAll.Count == 1)
		{
			// A lone target gets two entries at the same spot, so it is checked by both schedules.
			SetAttackPos (findAll[0].LandPosition, 0);
			SetAttackPos (findAll[0].LandPosition, 0);
			GameObject RootTrans01 = UtilFunctions.FindChild (gameObject, "Point001", false);
			if(RootTrans01)
			{
				Vector3 tempPos = RootTrans01.transform.localPosition;
				tempPos.x = pointFix1_X - findAll[0].transform.position.x;
				tempPos.y = pointFix1_Y + findAll[0].transform.position.z;
				tempPos.z = tempPos.z + pointFix1_Z;
				RootTrans01.transform.localPosition = tempPos;
			}
			GameObject RootTrans02 = UtilFunctions.FindChild (gameObject, "Point002", false);
			if(RootTrans02)
			{
				Vector3 tempPos = RootTrans02.transform.localPosition;
				tempPos.x = pointFix2_X - findAll[0].transform.position.x;
				tempPos.y = pointFix2_Y + findAll[0].transform.position.z;
				tempPos.z = tempPos.z + pointFix2_Z;
				RootTrans02.transform.localPosition = tempPos;
			}
		}

		if(!string.IsNullOrEmpty(AnimName))
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName);
		}
		else
		{
			// Without an animation, base OnSkillAttack also registers its own entry on top of
			// those added above.
			OnSkillAttack(-1);
		}
		
		if (GlobalWait)
		{
			while (0 < AttackInfos.Count)
				yield return null;
			
			if(!string.IsNullOrEmpty(AnimName))
			{
				yield return Owner.WaitForAnimState("Idle");
			}
		}
		
		if(!string.IsNullOrEmpty(AnimName))
		{
			yield return owner.WaitForAnimState("Idle");
		}
		
		inSkillAction = false;
		owner.SetState(owner.DoNextAI());
		
		yield return null;
	}

	protected override void OnSkillCancel (bool isOneself)
	{
		if(inSkillAction)
		{
			ResetPos ();
		}
		base.OnSkillCancel(isOneself);
	}

	void	SetAttackPos(	Vector3	_pos 	,	int impactIndex)
	{
		AttackInfo info = new AttackInfo();
		info.StartTime = Time.time + GlobalWake;
		info.Position =	_pos;
		// Forward always comes from AbsoluteDegree here, whatever UseAbsoluteDegree is.
		info.Forward = Quaternion.Euler(0.0f, AbsoluteDegree, 0.0f) * Vector3.forward;
		info.AttackCount = 0;
		info.Impact = null;
		
		EffectController c = this.GetComponent<EffectController>();
		if (c != null)
		{
			// Callers pass 0, so the first hit effect is used when one exists.
			if(0 <= impactIndex && impactIndex < c.hitEffects.Length)
			{
				info.Impact = c.hitEffects[impactIndex];
			}
		}

		SetAttackInfo(info);
	}
	
	public void	ResetPos()
	{
		GameObject RootTrans01 = UtilFunctions.FindChild (gameObject, "Point001", false);
		if(RootTrans01)
		{
			RootTrans01.transform.localPosition = ori_RootTrans1;
		}
		GameObject RootTrans02 = UtilFunctions.FindChild (gameObject, "Point002", false);
		if(RootTrans02)
		{
			RootTrans02.transform.localPosition = ori_RootTrans2;
		}
	}
}
