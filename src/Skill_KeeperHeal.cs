/*
 * Adds a held pose to the heal. SkillAction plays AnimName, waits until OnSkillAttack has fired
 * during the action, holds for Status1_Duration, then plays AnimName_End and returns to Idle.
 */
using UnityEngine;
using System.Collections;

public class Skill_KeeperHeal : Skill_Heal {

	
    public string AnimName_End;

    protected bool startSkillAttack;
	
	protected override void OnSkillAttack (int impactIndex)
	{	
		base.OnSkillAttack(impactIndex);
		
		if( inSkillAction == true )
		{	
			startSkillAttack = true;
		}
	}

    protected override IEnumerator SkillAction()
    {
        inSkillAction = true;

        startSkillAttack = false;
		
		// With no AnimName, the heal is applied at once through OnSkillAttack(-1), which spawns no
		// impact effect.
		if( !string.IsNullOrEmpty(AnimName) )
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
			
			while( startSkillAttack == false) yield return null;
			yield return owner.WaitForAISeconds(Status1_Duration);
			
			if( !string.IsNullOrEmpty(AnimName_End) )
			{
				animator.CrossFade(AnimName_End, 0.1f);
				yield return owner.WaitForAnimState( AnimName_End, float.MaxValue );
			}
			
			yield return owner.WaitForAnimState( "Idle", float.MaxValue );
		}
		else OnSkillAttack(-1);
		
        inSkillAction = false;
		
		owner.SetState( owner.DoNextAI() );
		
		yield return null;
    }
}
