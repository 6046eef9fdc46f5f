/*
 * Chooses a swing direction from the target's side before running the base attack. The dot product
 * with the left vector maps to a rate from 0 (right) to 1 (left); the first threshold above that
 * rate picks the angle, and the thresholds passed set the animator value. Rate 0.5 passes 0.1 and
 * 0.4, giving param 0.4 and angle 0.
 */
using UnityEngine;
using System.Collections;

public class Skill_KeeperAttack : Skill_Attack {
	
	public float[] AttackParamList = { 0.1f, 0.4f, 0.6f, 0.9f, 1.0f };
	public int[] AttackAngleList = { 95, 48, 0, -45, -95 };
	
	protected int ID_SkillAttackParam = Animator.StringToHash("SkillAttackParam");
	
	protected override IEnumerator SkillAction ()
	{
		UseAbsoluteDegree = true;
		if( target != null )
		{
			float dot = Vector3.Dot( -transform.right, (target.transform.position-transform.position).normalized );
			
			float fRate = 0.5f + 0.5f * dot; 
			
			float fAttackSlice = 1f/AttackParamList.Length;
			float fAttackParam = 0f;
			int   nAttackAngle = 0;
			
			for( int i=0; i<AttackParamList.Length; i++ )
			{
				if( AttackAngleList.Length == AttackParamList.Length ) nAttackAngle = AttackAngleList[i];
				
				if( fRate < AttackParamList[i] ) break;
					
				fAttackParam += fAttackSlice;
			}
			
			AbsoluteDegree = Mathf.RoundToInt( Owner.transform.eulerAngles.y + nAttackAngle );
			animator.SetFloat( ID_SkillAttackParam, fAttackParam );
		}
		
		return base.SkillAction ();
	}
	

}
