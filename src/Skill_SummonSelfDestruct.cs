/*
 * When a summon batch empties the queue, spawns selfDestructEffect at the owner's land position
 * and then kills the owner, keeping the owner-based stats of its parent class.
 */
using UnityEngine;

public class Skill_SummonSelfDestruct : Skill_SummonState 
{
	public GameObject selfDestructEffect;
	protected override void SummonAfter()
	{
		if(selfDestructEffect != null && selfDestructEffect != null)
		{
			if(Owner.GetComponent<PlayerController>())
				Instantiate(selfDestructEffect, Owner.GetComponent<PlayerController>().LandPosition, transform.rotation * selfDestructEffect.transform.rotation);
		}
		if(Owner.GetComponent<PlayerController>())
			Owner.GetComponent<PlayerController>().SetDie(this.gameObject);
	}
}
