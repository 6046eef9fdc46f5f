/*
 * On each attack event, fires one bouncing projectile for each found target, and the first event
 * also applies the owner's effects. Each projectile is given an ordered chain that starts at its
 * own target, followed by other enemies picked by GetRandValue, capped at ChainCount. Every link
 * in the chain gets its own HitInfo, scaled by DamagePower.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skill_ChainEnemy : Skill_Projectile
{
    public int ChainCount = 3;

	protected override void OnSkillAttack(int impactIndex)
	{
		if (inSkillAction)
		{
			// The projectile spawns at ProjectileBone, or else at the owner position plus the
			// collider centre plus the prefab's own position as an offset.
			Vector3 position = ProjectileBone != null ? ProjectileBone.transform.position : transform.position + owner.skinCollider.center + Projectile.transform.position;
			Quaternion rotation = ProjectileBone != null ? ProjectileBone.transform.rotation : transform.rotation;

			if (attackCount == 0)
			{
				AddSkillEffects(Owner);
				AddStatusEffects(Owner, false);
			}
			attackCount++;

			List<PlayerController> targets = FindTargets(false, false, false);
			for (int i = 0; i < targets.Count; ++i)
			{
				if (targets[i] == null)
					continue;

				GameObject obj = Instantiate(Projectile, position, rotation) as GameObject;
				if (obj)
				{
					BounceProjectileController proj = obj.GetComponent<BounceProjectileController>();
					if (proj)
					{
						List<PlayerController> chainEnemies = FindTargets(true, false, false);
						chainEnemies.Remove(targets[i]);
						if (0 < chainEnemies.Count)
						{
							// For example, with ChainCount 3 and five other enemies, the loop
							// moves two picks to the front, targets[i] is placed before them, and
							// RemoveRange keeps those three.
							for (int r = 1; r < ChainCount; ++r)
							{
								PlayerController pc = chainEnemies.GetRandValue();
								chainEnemies.Remove(pc);
								chainEnemies.Insert(0, pc);
							}
						}
						chainEnemies.Insert(0, targets[i]);
						if (ChainCount < chainEnemies.Count)
							chainEnemies.RemoveRange(ChainCount, chainEnemies.Count - ChainCount);

						HitInfo[] infos = new HitInfo[chainEnemies.Count];
						GameObject[] objs = new GameObject[chainEnemies.Count];
						for (int t = 0; t < chainEnemies.Count; ++t)
						{
							HitInfo info = MakeHitInfo(chainEnemies[t]);

							info.Power *= DamagePower;
							infos[t] = info;
							objs[t] = chainEnemies[t].gameObject;
						}
						proj.SetTargets(owner.gameObject, infos, objs);
						// MaxHitCount is set to ChainCount even when the chain has fewer links.
						proj.MaxHitCount = ChainCount;
					}
				}
			}
		}
	}
}
