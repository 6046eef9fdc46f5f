/*
 * Runs area attacks on a timer. OnSkillAttack builds an AttackInfo from the owner, its target or a
 * fixed angle. The entry is registered at once through SetAttackInfo, or, when a Projectile prefab
 * is set, parked in PendingInfos until NotifyImpactProjectile is called with that projectile.
 * FixedUpdate fires each registered entry GlobalAttackCount times, GlobalDelay seconds apart after
 * GlobalWake, hitting characters inside the radius through ApplyDamage, then removes finished
 * entries. SkillAction drives the animation and can wait for every entry to finish; targetPos is
 * shared state written by SetAttackInfo and FixedUpdate and read by ApplyDamage.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Skill_GlobalEnemy : Skill
{
	public override void ApplyShootBone()
	{
		if(ShootBone != null)
		{
			// Swaps the assigned bone for the child of this object with the same name, keeping the
			// original if none is found.
			GameObject	childrenbone	=	UtilFunctions.FindChild	(	base.gameObject			,	ShootBone.gameObject.name	,	true	);
			if ( childrenbone != null )
			{
				ShootBone	=	childrenbone;
			}
		}
	}
	

	/// <summary>
	/// A struct, so entries read from AttackInfos are copies and must be written back; an
	/// AttackCount of -1 marks an entry as finished.
	/// </summary>
	protected struct AttackInfo
	{
		public float StartTime;
		public Vector3 Position;
		public Vector3 Forward;
		public int AttackCount;
		public GameObject Impact;
		public Vector3 TargetPoint;
	}
	public override Skill.TargetType Target { get { return Skill.TargetType.Enemy; } }
	public float DamagePower = 1.0f;
	public int GlobalAttackCount = 4;
	public float GlobalDelay = 1.0f;
	public GameObject GlobalEffect;
	public float GlobalWake;
	public bool GlobalWait;
	public eForceDirection forceDirection;
	private Vector3 targetPos = Vector3.zero;
	
	protected List<AttackInfo> AttackInfos = new List<AttackInfo>();
	protected Dictionary<GameObject, AttackInfo> PendingInfos = new Dictionary<GameObject, AttackInfo>();
	
	public		string	AnimName_Loop;
	public		string	AnimName_End;
	
	public  GameObject  Projectile;
	public  GameObject  ShootBone;
	
	protected virtual GameObject ProjectileBone { get { return ShootBone != null ? ShootBone : Owner.projectileBone; } }
	
	
	
	protected override void OnSkillAttack(int impactIndex)
	{
		base.OnSkillAttack(impactIndex);
		if (inSkillAction)
		{
			AttackInfo info = new AttackInfo();
			info.StartTime = Time.time + GlobalWake;
			info.Position = Owner.LandPosition;
			info.Forward = Owner.transform.forward;
			info.AttackCount = 0;
			info.Impact = null;
			if (Interaction == InteractionType.Character)
			{
				info.Position = target.LandPosition;
				info.Forward = (target.LandPosition - Owner.LandPosition).normalized;
			}
			
			if (UseAbsoluteDegree)
			{
				info.Position = Vector3.zero;
				info.Forward = Quaternion.Euler(0.0f, AbsoluteDegree, 0.0f) * Vector3.forward;
			}
			
			EffectController c = this.GetComponent<EffectController>();
			if (c != null)
			{
				// An index of -1, as passed by SkillAction without an animation, leaves Impact
				// null.
				if(0 <= impactIndex && impactIndex < c.hitEffects.Length)
				{
					info.Impact = c.hitEffects[impactIndex];
				}
			}
			
			if (Projectile != null)
			{
				Vector3 pos = ProjectileBone != null ? ProjectileBone.transform.position
						: transform.position + (Owner.skinCollider.center) + Projectile.transform.position;
				Quaternion quat = ProjectileBone != null ? ProjectileBone.transform.rotation
						: transform.rotation;
				GameObject projectile = Instantiate(this.Projectile, pos, quat) as GameObject;
				projectile.SendMessage("SetTarget", info.Position, SendMessageOptions.DontRequireReceiver);
				projectile.SendMessage("SetNotify", base.gameObject, SendMessageOptions.DontRequireReceiver);
				PendingInfos.Add(projectile, info);
			}
			else
			{
				SetAttackInfo(info);
			}
		}
	}
	
	protected virtual void NotifyImpactProjectile(GameObject projectile)
	{
		if (PendingInfos.ContainsKey(projectile))
		{
			var info = PendingInfos[projectile];
			if(projectile != null)
			{
				// Takes the landing spot's X and Z from the projectile but keeps the planned
				// height.
				Vector3 tempPosi = info.Position;
				info.Position = projectile.transform.position;
				info.Position.y = tempPosi.y;
			}
			PendingInfos.Remove(projectile);
			
			SetAttackInfo(info);
		}
	}
	
	protected virtual void SetAttackInfo(AttackInfo info)
	{
		if (GlobalEffect != null)
		{
			GameObject	effect	= GameObject.Instantiate	(	GlobalEffect	,	GlobalEffect.transform.position + info.Position		,GlobalEffect.transform.rotation )	as GameObject;
			effect.SendMessage("SetSize", Radius, SendMessageOptions.DontRequireReceiver);
			// The effect lives for the whole schedule; e.g. GlobalWake 0.5, GlobalDelay 1 and
			// GlobalAttackCount 4 give 4.5 seconds.
			effect.SendMessage("SetDuration", GlobalWake + (GlobalDelay * GlobalAttackCount), SendMessageOptions.DontRequireReceiver);
			
			if( forceDirection == eForceDirection.Point_InSide || forceDirection == eForceDirection.Point_OutSide )
			{
				targetPos	=	effect.transform.position;
			}
		}
		// For other force directions targetPos keeps its previous value, which starts at zero.
		info.TargetPoint = targetPos;
		AttackInfos.Add(info);
	}
	
	protected virtual void ApplyDamage(PlayerController inTarget, GameObject impact = null)
	{
		AddSkillEffects(inTarget);
		AddStatusEffects(inTarget, false, 0);
		// Allies in range still get skill and status effects; only enemies receive OnHit, with
		// Power scaled by DamagePower.
		if (inTarget.CompareTag(Owner.EnemyTag))
		{
			HitInfo info = MakeHitInfo(inTarget);
			info.ImpactEffect = impact;
			info.Power *= DamagePower;
			info.forceDirection	=	forceDirection;
			info.TargetPoint	=	targetPos;
			inTarget.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
		}
	}
	

	protected virtual void FixedUpdate()
	{
		// A dead owner pauses all ticking; entries stay in the list.
		if (Owner.IsDead)
			return;
			
		for (int index = 0; index < AttackInfos.Count; ++index)
		{
			var info = AttackInfos[index];
			if (info.StartTime <= Time.time)
			{
				if (info.AttackCount < GlobalAttackCount)
				{
					List<PlayerController> targetList = FindCharacters(Owner.EnemyTag, true);
					// The status pre-check only runs for single-tick skills and sees only enemies,
					// before allies are appended.
					if( IsFirstCheck_WhenStatus() && GlobalAttackCount == 1 )
					{
						readyAddStatusCondition = FirstCheck_StatusCondition_CenterRadius( targetList , info.Position , info.Forward );
					}
					targetList.AddRange(FindCharacters(Owner.MemberTag, true));
					// Publishes this entry's point so ApplyDamage uses it for the hits below.
					targetPos = info.TargetPoint;
					
					for (int i = 0; i < targetList.Count; ++i)
					{
						if (targetList[i].IsInvisible || !targetList[i].bInit || targetList[i].IsDead )
							continue;
						
						if (!this.IsInRadius( targetList[i] , info.Position , info.Forward ) )
							continue;
						
						ApplyDamage(targetList[i], info.Impact);
					}
					// Example: with GlobalWake 0.5, GlobalDelay 1 and four ticks starting at t,
					// ticks fire at t+0.5, 1.5, 2.5 and 3.5; then the count reaches 4 and becomes
					// -1.
					info.StartTime += GlobalDelay;
					info.AttackCount += 1;
					if (info.AttackCount >= GlobalAttackCount)
						info.AttackCount = -1;
				}
				AttackInfos[index] = info;
			}
		}
		for (int index = 0; index < AttackInfos.Count; ++index)
		{
			if (AttackInfos[index].AttackCount == -1)
			{
				AttackInfos.RemoveAt(index);
				// Restarts the scan from 0 after each removal, so shifted entries are not skipped.
				index = -1;
				continue;
			}
		}
	}
	
	protected override IEnumerator SkillAction()
	{
		inSkillAction = true;
		
		if(!string.IsNullOrEmpty(AnimName))
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName);
		}
		else
		{
			// Without an animation the attack fires here directly, with no impact effect.
			OnSkillAttack(-1);
		}
		
		if (GlobalWait)
		{
			// Polls each frame until FixedUpdate has removed every entry, which does not happen
			// while the owner is dead.
			while (0 < AttackInfos.Count)
				yield return null;
			
			if(!string.IsNullOrEmpty(AnimName_End))
			{
				animator.CrossFade( AnimName_End , 0.1f );
			}
			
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
	
	protected override void OnVictimDamage(HitInfo info)
	{
		base.OnVictimDamage(info);
	}
	
	public override void CapyValue(GameObject _go)
	{
		// Copies the tuning fields and targetPos from the given object's Skill_GlobalEnemy;
		// Projectile, ShootBone and GlobalEffect are left unchanged.
		Skill_GlobalEnemy s	=	_go.GetComponent<Skill_GlobalEnemy>();
		
		AnimName_Loop	=	s.AnimName_Loop	;
		AnimName_End	=	s.AnimName_End	;
		DamagePower		=	s.DamagePower		;
		GlobalWake		=	s.GlobalWake		;
		GlobalAttackCount		=	s.GlobalAttackCount		;
		GlobalDelay	=	s.GlobalDelay	;
		GlobalWait	=	s.GlobalWait	;
		forceDirection	=	s.forceDirection	;
		targetPos	=	s.targetPos	;
		
		base.CapyValue(_go);
	}
	
	private bool FirstCheck_StatusCondition_CenterRadius( List<PlayerController> targetList , Vector3 center , Vector3 forward )
	{
		// Returns true only in FixMinHP mode, when a visible, initialised, living enemy in range
		// already has FixMinHp active.
		if( AddStatusWhen == AddStatusWhenType.FixMinHP )
		{
			bool	result		= false;
			
			PlayerController	tmpController	;
			
			for( int i = 0 ; i < targetList.Count ; ++i )
			{
				if( this.IsInRadius(targetList[i],center , forward) )
				{
					tmpController	=	targetList[i];
					
					bool	bTeamCheck		= tmpController.CompareTag(Owner.EnemyTag)
					&&	false == tmpController.IsInvisible
					&&	tmpController.bInit
					&&	false == tmpController.IsDead
					;
					
					if( bTeamCheck )
					{
						if( tmpController.Status[ Skill.EffectType.FixMinHp ].isActive )
						{
							result	=	true;
							break;
						}
					}
				}
			}
			return result;
		}
		
		return false;
	}
}
