/*
 * Heals allies with bouncing projectiles whose chains can be refilled mid-flight. Each projectile
 * spawned in OnSkillAttack gets a heal chain and an integer key, and is kept in dicProjectile
 * under that key. SetFindTarget later rebuilds the chain for a key, and DeleteProjectileDic
 * forgets a key. OnDestroy or DeleteHero_EndSkill destroy every tracked projectile and drop the
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class Skill_ChainTeamContinue : Skill_Projectile
{
	public override Skill.TargetType Target { get { return Skill.TargetType.Team; } }
	
	public int ChainCount = 3;
	[NonSerialized]
	public int	curInstKey ;
	public Dictionary< int , BounceProjectile_Continue > dicProjectile = new Dictionary< int , BounceProjectile_Continue >();
	
	
	void OnDestroy()
	{
		if( dicProjectile != null )
		{
			// Keys are copied first because removing entries while enumerating the dictionary's
			// Keys would throw.
			List< int > tmpList = new List< int>( dicProjectile.Keys );
			int tmpCount = tmpList.Count;
			if( tmpCount > 0 )
			{
				for( int i = 0 ; i < tmpCount ; i++ )
				{
					if( dicProjectile[ tmpList[i] ] != null && dicProjectile[ tmpList[i] ].gameObject != null )
					{
						Destroy( dicProjectile[ tmpList[i] ].gameObject );
					}
					dicProjectile.Remove( tmpList[i] );
				}
			}
			dicProjectile = null;
		}
	}
	
	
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
				
				GameObject projectile = UnityEngine.Object.Instantiate(this.Projectile, pos, quat) as GameObject;
				if (projectile)
				{
					BounceProjectile_Continue bounce = projectile.GetComponent<BounceProjectile_Continue>();
					if (bounce)
					{
						List<PlayerController> findAll2 = this.FindTargets(true);
						findAll2.Remove(findAll[index]);
						findAll2 = UtilFunctions.ShuffleList(findAll2);
						
						// The primary takes one slot, so the others are capped at ChainCount-1;
						// e.g. ChainCount 3 with four other allies keeps two, giving three after
						// the insert.
						int maxCount = ChainCount - 1;
						if(maxCount < findAll2.Count)
						{
							findAll2.RemoveRange(maxCount, findAll2.Count - maxCount);
						}
						
						findAll2.Insert(0, findAll[index]);
						
						HitInfo[] info = new HitInfo[findAll2.Count];
						GameObject[] go = new GameObject[findAll2.Count];
						for (int cc = 0; cc < findAll2.Count; ++cc)
						{
							var heal = this.MakeHealInfo(findAll2[cc]);
							heal.Power *= DamagePower;
							info[cc] = heal;
							go[cc] = findAll2[cc].gameObject;
						}

						bounce.MaxHitCount = ChainCount;
						
						bounce.SetTargets(this.Owner.gameObject, info, go , curInstKey );
						bounce.HealMode = true;
						
						// The key is passed to SetTargets before the increment, so the projectile
						// and this entry share the same key.
						dicProjectile.Add( curInstKey++ , bounce );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike the attack path, this applies effects without checking inSkillAction.
	/// </summary>
	void OnAllyHeal(PlayerController inTarget)
	{
		AddStatusEffects(inTarget, false, 0);
		AddSkillEffects(inTarget);
		PostApplyAddStatus(inTarget);
	}
	
	
	
	/// <summary>
	/// Does nothing for an unknown key; an empty ally list yields empty arrays passed to
	/// ResetTargets.
	/// </summary>
	public void	SetFindTarget( int	_key , GameObject lastTarget )
	{
		BounceProjectile_Continue projectile = null;
		dicProjectile.TryGetValue( _key , out projectile );
		
		if ( projectile != null)
		{
			List<PlayerController> findAll = this.FindTargets(true);
			
			
			if( 0 < findAll.Count )
			{
				if (lastTarget != null)
				{
					PlayerController target = lastTarget.GetComponent<PlayerController>();
					findAll.Remove( target );
					findAll = UtilFunctions.ShuffleList(findAll);
					// The previous target is moved to the end, so when trimming applies it is the
					// first one dropped. ChainCount 3 with five allies keeps three others and
					// drops it, while with three allies it stays third.
					findAll.Insert( findAll.Count , target );
				}
				else
				{
					findAll = UtilFunctions.ShuffleList(findAll);
				}
			}

			if (ChainCount < findAll.Count)
			{
				findAll.RemoveRange(ChainCount, findAll.Count - ChainCount);
			}
			
			HitInfo[] info = new HitInfo[findAll.Count];
			GameObject[] go = new GameObject[findAll.Count];
			for (int cc = 0; cc < findAll.Count; ++cc)
			{
				var heal = this.MakeHealInfo(findAll[cc]);
				heal.Power *= DamagePower;
				info[cc] = heal;
				go[cc] = findAll[cc].gameObject;
			}
			
			projectile.ResetTargets( info, go );
		}
		
	}

	public void	DeleteProjectileDic( int _key )
	{
		// Only forgets the key; the projectile object itself is not destroyed here.
		if( dicProjectile != null && dicProjectile.ContainsKey( _key ) )
		{
			dicProjectile.Remove( _key );
		}
	}
	
	
	
	/// <summary>
	/// Same teardown as OnDestroy; afterwards dicProjectile is null.
	/// </summary>
	public override void DeleteHero_EndSkill ()
	{
		if( dicProjectile != null )
		{
			List< int > tmpList = new List< int>( dicProjectile.Keys );
			int tmpCount = tmpList.Count;
			if( tmpCount > 0 )
			{
				for( int i = 0 ; i < tmpCount ; i++ )
				{
					if( dicProjectile[ tmpList[i] ] != null && dicProjectile[ tmpList[i] ].gameObject != null )
					{
						Destroy( dicProjectile[ tmpList[i] ].gameObject );
					}
					dicProjectile.Remove( tmpList[i] );
				}
			}
			dicProjectile = null;
		}
	}
	
	
	
}
