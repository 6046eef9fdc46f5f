/*
 * Runs timed area strikes, optionally hiding the owner while they play. Each impact during the
 * skill queues GlobalSpawnCount strike records. FixedUpdate spawns their visuals and hits
 * characters within Radius GlobalAttackCount times, and SkillAction waits on the animations and,
 * with GlobalWait, on the queue emptying. With a nonzero diameter the strikes land around the
 * current target, which AutoSelect finds through a chain of fallbacks ending in a random pick;
 * otherwise they scatter around the world origin. OnSkillStop drops every pending strike.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Skill_HideTargetAround : Skill {

/// <summary>
/// A value type, so FixedUpdate edits a copy and must write it back into AttackInfos, or the change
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
	/// <summary>
	/// 0 scatters strikes over the battlefield around the origin. Any other value keeps them within
	/// about diameter/2 of the target.
	/// </summary>
	public float diameter;
	/// <summary>
	/// When true the owner stays visible, though SkillAction still calls UnInvisible at the end.
	/// </summary>
	public bool notHide;
	private bool bDarw = false;
	private Vector3 vecTargetPos = Vector3.zero;
	
	protected List<AttackInfo> AttackInfos = new List<AttackInfo>();
	protected Dictionary<GameObject, AttackInfo> PendingInfos = new Dictionary<GameObject, AttackInfo>();
	
	public Skill_HideTargetAround ()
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
				if(diameter == 0)
				{
					// Vector3.forward has length 1, so the point lies GroundSize/2 from the origin
					// before y is zeroed, and its flat distance is at most that.
					cloneInfo.Position = UnityEngine.Random.rotation * Vector3.forward * battle.GroundSize/2;
				}
				else
				{
					cloneInfo.Position = UnityEngine.Random.rotation * Vector3.forward * diameter/2;
				}
				cloneInfo.Position.y = 0;
				cloneInfo.EffectTime += GlobalSpawnDelay*i;
				// Snaps the distance to a multiple of Radius: with Radius 2, a flat distance of
				// 3.2 rounds 1.6 to 2, giving 4.
				float nRadius = Mathf.Round(cloneInfo.Position.magnitude/Radius);
				cloneInfo.Position = cloneInfo.Position.normalized*nRadius*Radius;
				
				if(diameter != 0)
				{
					// The offset is added after snapping, so the distance steps are measured from
					// the target. This path relies on target having been set, as AutoSelect does.
					cloneInfo.Position += target.LandPosition;
				}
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
		// Effects and statuses reach every eligible character in range, teammates included. Only
		// enemy-tagged characters receive OnHit, scaled by DamagePower.
		AddSkillEffects( inTarget );
		AddStatusEffects( inTarget, false, 0 );
			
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
					// Invisible characters, and characters whose bInit is false, are neither hit
					// nor given effects.
					if( inTargets[x].IsInvisible || !inTargets[x].bInit ) continue;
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
	
	protected override void OnSkillCancel (bool isOneself)
	{
		base.OnSkillCancel (isOneself);
		
		Owner.UnInvisible();
	}
	
	protected override void OnSkillStop ()
	{
		// Clears every queued strike, so none fire after the skill is stopped.
		for( int i=AttackInfos.Count-1; -1<i; i-- )
		{
			AttackInfos.RemoveAt(i);
		}
	}
	
	protected override IEnumerator SkillAction ()
	{
		inSkillAction = true;
		
        if (!string.IsNullOrEmpty(AnimName_Ready)) {
            animator.Play(AnimName_Ready);
            yield return owner.WaitForAnimState(AnimName_Ready, float.MaxValue);
            yield return owner.WaitForAnimLength(0.9f, float.MaxValue);
        }

        if(notHide == false)
		{
        	Owner.OnInvisible(100);
		}
		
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
	/// <summary>
	/// For non-self skills, tries the AI's aggro target, then selectedTarget, attackTarget and
	/// owner.AggroTarget in turn. Each is tried only while the current pick is null or dead and the
	/// candidate carries the wanted tag. A pick on the wrong side, or a summoned hero, is dropped,
	/// and a random character from FindTargets fills the gap.
	/// </summary>
	protected override bool AutoSelect ()
	{
		if( Interaction != InteractionType.Self )
		{
			PlayerController targetCharacter = null;
			string targetTag = null;
			if( Target == TargetType.Team ) targetTag = owner.MemberTag;
			else if( Target == TargetType.Enemy ) targetTag = owner.EnemyTag;
			
			AI_Base ai = GetComponent<AI_Base>();
			if( ai && ai.AggroTarget ) targetCharacter = ai.AggroTarget.GetComponent<PlayerController>();
			
			if( Target != TargetType.All )
			{
				if( targetCharacter == null || targetCharacter.IsDead)
				{
					if( owner.selectedTarget != null && owner.selectedTarget.CompareTag( targetTag ) ) targetCharacter = owner.selectedTarget.GetComponent<PlayerController>();
				}
				
				if( targetCharacter == null || targetCharacter.IsDead)
				{	
					if( owner.attackTarget != null && owner.attackTarget.CompareTag( targetTag ) ) targetCharacter = owner.attackTarget.GetComponent<PlayerController>();
				}
				
				if( targetCharacter == null || targetCharacter.IsDead)
				{	
					if( owner.AggroTarget != null && owner.AggroTarget.CompareTag( targetTag ) ) targetCharacter = owner.AggroTarget.GetComponent<PlayerController>();
				}
			}
			
			if( targetCharacter && targetCharacter.IsDead ) targetCharacter = null;

			if( targetCharacter != null )
			{
				// The AI's aggro target was taken without a tag test, so its side is checked here.
				if( Target == TargetType.Enemy && targetCharacter.tag != owner.EnemyTag ) targetCharacter = null;
				else if( Target == TargetType.Team && targetCharacter.tag != owner.MemberTag ) targetCharacter = null;
				else if (UtilFunctions.IsSummonHero(targetCharacter)) targetCharacter = null;
			}
			
			if( targetCharacter == null || targetCharacter.IsDead )
			{
				List<PlayerController> aroundEnemys = FindTargets( false, false, false);
				
				if( ( aroundEnemys != null) && ( 0 < aroundEnemys.Count ) )
				{
					targetCharacter = UtilFunctions.GetRandValue(aroundEnemys);
				}
			}
			
			if( targetCharacter && targetCharacter.IsDead ) targetCharacter = null;
			
			if( targetCharacter != null ) target = targetCharacter;
		}
		
		else if( Target == TargetType.Team )
		{
			target = Owner;
		}
		
		else if( Target == TargetType.Enemy )
		{
			PlayerController targetCharacter = null;
			
			List<PlayerController> findList = FindTargets( true, false, false ); 
			targetCharacter = UtilFunctions.GetRandValue(findList);

			if( targetCharacter != null ) target = targetCharacter;

		}
		
		// When nothing is found, target keeps its earlier value, and the result reflects that
		// value.
		return target != null;
	}
}
