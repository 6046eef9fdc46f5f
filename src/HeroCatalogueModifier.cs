/*
 * Zeroes normal and fixed damage on every hit it receives.
 */
using UnityEngine;

public class HeroCatalogueModifier : Modifier
{
	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		inHitInfo.Damage = 0;
		inHitInfo.FixedDamage = 0;
		return inHitInfo;
	}
}
