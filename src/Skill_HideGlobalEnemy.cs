/*
 * Hides the owner during its animations. At each impact while the skill is active, it queues
 * GlobalSpawnCount timed area strikes at points scattered around the world origin. FixedUpdate
 * drives the shared AttackInfos list: it spawns each strike's visual when EffectTime arrives, hits
 * everyone inside Radius GlobalAttackCount times, GlobalDelay seconds apart, and removes finished
 * entries. When GlobalWait is set, SkillAction holds until that list empties, then reveals the
 * owner and returns control to the AI.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Skill_HideGlobalEnemy : Skill {

/// <summary>
/// A value type, so FixedUpdate edits a copy and must store it back into AttackInfos, or the change
/// is lost.
/// </summary>
protected struct AttackInfo
	{
		public float StartTime;
		public Vector3 Position;
		public Vector3 Forward;
		public int AttackCount;
		public GameObject Impact;
		
		
		public float EffectTime;
		public GameObject effect;
	}
    public string AnimName_Ready;
    public string AnimName_End;

    public GameObject GlobalEffect;
	public float DamagePower = 1.0f;
	public int GlobalAttackCount = 4;
	public float GlobalDelay = 1.0f;
	public float GlobalWake = 0;
	
	public int GlobalSpawnCount = 1;
	public float GlobalSpawnDelay = 1;
    public bool GlobalWait;
	
	protected List<AttackInfo> AttackInfos = new List<AttackInfo>();
	protected Dictionary<GameObject, AttackInfo> PendingInfos = new Dictionary<GameObject, AttackInfo>();
	
	public Skill_HideGlobalEnemy ()
	{}
	public override TargetType Target
	{
		get { return TargetType.Enemy; }
	}
	
	protected override void OnSkillAttack (int impactIndex)
	{
		base.OnSkillAttack(impactIndex);
		
		if( inSkillAction == true )
		{	
			AttackInfo info = new AttackInfo();
			info.EffectTime = Time.time;
			info.effect = null;
			// Hits begin GlobalWake seconds after the visual appears, because EffectTime has no
			// wake added.
			info.StartTime = Time.time + GlobalWake;
			info.Position = Owner.LandPosition;
			info.Forward = Owner.transform.forward;
			info.AttackCount = 0;
			info.Impact = null;
			
			if( -1 < impactIndex ) 
			{
				EffectController effectController = GetComponent<EffectController>();
				if( effectController && impactIndex < effectController.hitEffects.Length ) info.Impact = effectController.hitEffects[impactIndex];
			}
			
			for( int i=0; i<GlobalSpawnCount; i++ )
			{
				AttackInfo cloneInfo = info;
				cloneInfo.StartTime += GlobalSpawnDelay*i;
				// Vector3.one has length √3, so the rotated point lies √3·GroundSize/2 from the
				// origin before y is zeroed. Each clone replaces the owner position set above.
				cloneInfo.Position = UnityEngine.Random.rotation * Vector3.one * battle.GroundSize/2;
				cloneInfo.Position.y = 0;
				cloneInfo.EffectTime += GlobalSpawnDelay*i;
				// Snaps the distance to a whole multiple of Radius: a distance of 7.4 with Radius
				// 2 rounds 3.7 to 4, giving 8.
				float nRadius = Mathf.Round(cloneInfo.Position.magnitude/Radius);
				cloneInfo.Position = cloneInfo.Position.normalized*nRadius*Radius;
				
				SetAttackInfo( cloneInfo );
			}
		}
	}
	
	protected virtual void SetAttackInfo ( AttackInfo info )
	{
		AttackInfos.Add( info );
	}
	
	protected virtual void ApplyDamage ( PlayerController inTarget, GameObject impact=null )
	{
		AddSkillEffects( inTarget );
		AddStatusEffects( inTarget, false, 0 );
			
		// Skill and status effects reach every character in range, teammates included. Only
		// enemy-tagged characters get OnHit, with its power scaled by DamagePower.
		if( inTarget.CompareTag( Owner.EnemyTag ) ) 
		{
			HitInfo hit = MakeHitInfo(inTarget);
			hit.ImpactEffect = impact;
			hit.Power *= DamagePower;
			inTarget.SendMessage( "OnHit", hit, SendMessageOptions.DontRequireReceiver );
		}
  	}	
	
	protected virtual void FixedUpdate ()
	{
		// While the owner is dead, no strike advances or fires.
		if( Owner.IsDead ) return;
		
		for( int i=0; i<AttackInfos.Count; i++ )
		{
			AttackInfo info = AttackInfos[i];
			
			if(info.EffectTime <= Time.time)
			{
				if(GlobalEffect != null && info.effect == null)
				{
					GameObject effectGO = Instantiate(GlobalEffect, GlobalEffect.transform.position + info.Position, GlobalEffect.transform.rotation) as GameObject;
					effectGO.SendMessage("SetSize", Radius, SendMessageOptions.DontRequireReceiver);
					// The visual lasts the whole strike run: a wake of 0.5, a delay of 1 and 4
					// attacks give 4.5 seconds.
					effectGO.SendMessage("SetDuration", GlobalWake + GlobalDelay*GlobalAttackCount, SendMessageOptions.DontRequireReceiver);
					info.effect = effectGO;
					
					AttackInfos[i] = info;
				}
			}

			if( info.StartTime > Time.time ) continue;
			
			if( info.AttackCount < GlobalAttackCount )
			{
				List<PlayerController> inTargets = FindCharacters( Owner.EnemyTag, true, false );
				inTargets.AddRange( FindCharacters( Owner.MemberTag, true, false ) );

				for( int x=0; x<inTargets.Count; x++ )
				{
					if( !this.IsInRadius( inTargets[x], info.Position, info.Forward ) ) continue;
						
					ApplyDamage( inTargets[x], info.Impact );
				}
				
				info.StartTime += GlobalDelay;
				info.AttackCount++;
				if( info.AttackCount >= GlobalAttackCount ) 
				{
					
					// -1 marks the entry for removal in the loop below.
					info.AttackCount = -1;
				}
			}

			AttackInfos[i] = info;
		}

		for( int i=0; i<AttackInfos.Count; i++ )
		{
			if( AttackInfos[i].AttackCount == -1)
			{
				AttackInfos.RemoveAt(i);
				// Restarts the scan after each removal, since i becomes 0 on the next increment.
				i=-1;
			}
		}
	}
	
	protected override bool AutoSelect ()
	{
		// Always usable, since the strikes need no chosen target.
		return true;
	}
	
	protected override void OnSkillCancel (bool isOneself)
	{
		base.OnSkillCancel (isOneself);
		
		// Reveals the owner so a cancelled skill does not leave it hidden.
		Owner.UnInvisible();
	}
	
	protected override IEnumerator SkillAction ()
	{
		inSkillAction = true;

        if (!string.IsNullOrEmpty(AnimName_Ready)) {
            animator.Play(AnimName_Ready);
            yield return owner.WaitForAnimState(AnimName_Ready, float.MaxValue);
            yield return owner.WaitForAnimLength(0.9f, float.MaxValue);
        }

        Owner.OnInvisible(100);
		
		if( !string.IsNullOrEmpty(AnimName) )
		{
			animator.Play(AnimName);
			yield return owner.WaitForAnimState(AnimName, float.MaxValue);
			yield return owner.WaitForAnimState( "Idle", float.MaxValue );
		}
		
		// Without GlobalWait the skill ends while queued strikes keep firing from FixedUpdate.
		if( GlobalWait )
		{
			while( 0 < AttackInfos.Count ) yield return null;
		}
		
		if( !string.IsNullOrEmpty(AnimName_End) )
		{
			animator.CrossFade(AnimName_End, 0.1f);
		}

        if (!string.IsNullOrEmpty(AnimName) || !string.IsNullOrEmpty(AnimName_End))
        {
            yield return owner.WaitForAnimState("Idle", float.MaxValue);
        }

        Owner.UnInvisible();

        // Clearing this stops OnSkillAttack from queuing further strikes.
        inSkillAction = false;
		owner.SetState( owner.DoNextAI() );
		yield return null;
	}
}
