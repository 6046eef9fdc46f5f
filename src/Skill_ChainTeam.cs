/*
 * Heals allies with bouncing projectiles: each time the skill attack fires during the action, one
 * projectile is spawned per primary ally target. If that projectile carries a
 * BounceProjectileController, it gets a heal chain of at most ChainCount allies, starting with
 * that target. OnAllyHeal then adds the skill's status and skill effects to a healed ally while
 * the action runs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Skill_ChainTeam : Skill_ChainEnemy
{
	public override Skill.TargetType Target { get { return Skill.TargetType.Team; } }
	
	protected override void OnSkillAttack(int impactIndex)
	{
		if (inSkillAction)
		{
			Vector3 pos = ProjectileBone != null ? ProjectileBone.transform.position
						: transform.position + (Owner.skinCollider.center) + Projectile.transform.position;
			Quaternion quat = ProjectileBone != null ? ProjectileBone.transform.rotation
						: transform.rotation;
			
			attackCount++;
			List<PlayerController> findAll = this.FindTargets(false);
			for (int index = 0; index < findAll.Count; ++index)
			{
				if (findAll[index] == null)
					continue;
				
				GameObject projectile = Instantiate(this.Projectile, pos, quat) as GameObject;
				if (projectile)
				{
					BounceProjectileController bounce = projectile.GetComponent<BounceProjectileController>();
					if (bounce)
					{
						List<PlayerController> findAll2 = this.FindTargets(true);
						findAll2.Remove(findAll[index]);
						if (0 < findAll2.Count)
						{
							// Moves ChainCount-1 picks to the front; an ally already moved can be
							// picked again, so the front may hold fewer distinct allies.
							for (int cc = 1; cc < ChainCount; ++cc)
							{
								PlayerController find = findAll2.GetRandValue<PlayerController>();
								findAll2.Remove(find);
								findAll2.Insert(0, find);
							}
						}
						findAll2.Insert(0, findAll[index]);
						// Example: ChainCount 3, primary A, others B,C,D; picks C then D give
						// D,C,B, then A,D,C,B after the insert, trimmed to A,D,C.
						if (ChainCount < findAll2.Count)
						{
							findAll2.RemoveRange(ChainCount, findAll2.Count - ChainCount);
						}

						HitInfo[] info = new HitInfo[findAll2.Count];
						GameObject[] go = new GameObject[findAll2.Count];
						for (int cc = 0; cc < findAll2.Count; ++cc)
						{
							var heal = this.MakeHealInfo(findAll2[cc]);
							heal.Power *= DamagePower;
							info[cc] = heal;
							go[cc] = findAll2[cc].gameObject;
						}
						
						bounce.SetTargets(this.Owner.gameObject, info, go);
						bounce.MaxHitCount = ChainCount;
						bounce.HealMode = true;
					}
				}
			}
		}
	}
	
	void OnAllyHeal(PlayerController inTarget)
	{
		if (inSkillAction)
		{
			this.AddStatusEffects(inTarget, false, 0);
			this.AddSkillEffects(inTarget);
			this.PostApplyAddStatus(inTarget);
		}
	}
}
