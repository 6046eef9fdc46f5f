/*
 * Same summoning as the base class, but the skill targets enemies.
 */
using UnityEngine;

// 적을 소환한다.


public class Skill_SummonEnemy : Skill_Summon
{	

	public override TargetType Target
	{
		get 
		{
			return TargetType.Enemy;
		}
	}
}
