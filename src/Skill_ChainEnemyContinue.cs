/*
 * Fires chained bouncing projectiles and keeps each one registered under an increasing integer
 * key, so its chain can be rebuilt later. Each attack event spawns one projectile per target, with
 * the target first and up to ChainCount - 1 shuffled enemies after it. SetFindTarget rebuilds a
 * registered projectile's chain and puts its last target at the end, and DeleteProjectileDic
 * removes one entry. OnDestroy and DeleteHero_EndSkill destroy every registered projectile and
 * drop the dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Skill_ChainEnemyContinue : Skill_Projectile
{
	public int ChainCount = 3;
	[NonSerialized]
	public int curInstKey;
	public Dictionary<int, BounceProjectile_Continue> dicProjectile = new Dictionary<int, BounceProjectile_Continue>();

	void OnDestroy()
	{
		if (dicProjectile != null)
		{
			// The keys are copied first so that entries can be removed while looping.
			List<int> key = new List<int>(dicProjectile.Keys);
			int _count = key.Count;
			if (_count > 0)
			{
				for (int i = 0; i < _count; i++)
				{
					if (dicProjectile[key[i]] != null)
					{
						if(dicProjectile[key[i]].gameObject != null)
							Destroy(dicProjectile[key[i]].gameObject);
					}
					dicProjectile.Remove(key[i]);
				}
			}
			dicProjectile = null;
		}
		
	}


	protected override void OnSkillAttack(int impactIndex)
	{
		if (inSkillAction)
		{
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
					BounceProjectile_Continue proj = obj.GetComponent<BounceProjectile_Continue>();
					if (proj)
					{
						List<PlayerController> chainEnemies = FindTargets(true, false, false);
						chainEnemies.Remove(targets[i]);
						chainEnemies = chainEnemies.ShuffleList();
						// One slot is kept for the main target. For example, with ChainCount 3 and
						// five other enemies, the shuffled list is cut to 2 and the target is
						// placed first, giving 3 links.
						int chainCount = ChainCount - 1;
						if (chainCount < chainEnemies.Count)
							chainEnemies.RemoveRange(chainCount, chainEnemies.Count - chainCount);

						chainEnemies.Insert(0, targets[i]);

						HitInfo[] infos = new HitInfo[chainEnemies.Count];
						GameObject[] objs = new GameObject[chainEnemies.Count];
						for (int t = 0; t < chainEnemies.Count; ++t)
						{
							HitInfo info = MakeHitInfo(chainEnemies[t]);
							info.Power *= DamagePower;
							infos[t] = info;
							objs[t] = chainEnemies[t].gameObject;

						}
						proj.MaxHitCount = ChainCount;
						proj.SetTargets(owner.gameObject, infos, objs, curInstKey);
						// The key only grows, so each projectile gets its own entry.
						dicProjectile.Add(curInstKey++, proj);
					}
				}
			}
		}
	}

	public void SetFindTarget(int _key, GameObject lastTarget)
	{
		BounceProjectile_Continue proj = null;
		// An unknown key or a destroyed projectile leaves everything unchanged.
		dicProjectile.TryGetValue(_key, out proj);
		if(proj != null)
		{
			List<PlayerController> chainEnemies = FindTargets(true, false, false);

			if (0 < chainEnemies.Count)
			{
				if (lastTarget != null)
				{
					PlayerController pc = lastTarget.GetComponent<PlayerController>();
					chainEnemies.Remove(pc);
					chainEnemies = chainEnemies.ShuffleList();
					// The last target goes to the end of the shuffled list, so the trim below may
					// drop it. For example, with ChainCount 3 and five enemies, four are shuffled,
					// the last target is appended, and the list is cut to 3 without it.
					chainEnemies.Insert(chainEnemies.Count, pc);
				}
				else
				{
					chainEnemies = chainEnemies.ShuffleList();
				}
			}

			// Unlike the first chain, a rebuilt chain may hold the full ChainCount enemies.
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
			proj.ResetTargets(infos, objs);
		}
		
	}

	public void DeleteProjectileDic(int _key)
	{
		dicProjectile.Remove(_key);
	}


	/// <summary>
	/// Does the same teardown as OnDestroy when the skill ends for a removed hero.
	/// </summary>
	public override void DeleteHero_EndSkill()
	{
		if (dicProjectile != null)
		{
			List<int> key = new List<int>(dicProjectile.Keys);
			int _count = key.Count;
			if (_count > 0)
			{
				for (int i = 0; i < _count; i++)
				{
					if (dicProjectile[key[i]] != null)
					{
						if (dicProjectile[key[i]].gameObject != null)
							Destroy(dicProjectile[key[i]].gameObject);
					}
					dicProjectile.Remove(key[i]);
				}
			}
			dicProjectile = null;
		}
	}


}
