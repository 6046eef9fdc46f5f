/*
 * Runs the combat side of a character: choosing a target, checking range, the attack cycle,
 * reactions to hits, and death. Each behaviour is a coroutine that ends by handing the next one to
 * SetState. Most of them end with DoNextAI, and AttackDelay and Attack hand control back and forth
 * while waiting for the attack cooldown. The coroutines share fields such as selectedTarget,
 * attackTarget, moveTarget, moveTargetPos, bMoveState, FreezeTime and the push and force values,
 * so each one sets or clears them before yielding. Targets come from UtilFunctions.GetPlayers,
 * using MemberTag for allies and EnemyTag for opponents.
 */
using UnityEngine;
using System.Collections;

public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Checks the candidates in a fixed order. A healer with no aggro resets left first picks the
	/// most injured ally, then the result depends on role. After that come the manually selected
	/// target, a forced target for monsters, and finally the nearest enemy. The chosen object is
	/// returned only if its controller allows auto selection.
	/// </summary>
	public virtual GameObject SearchTarget()
	{
		GameObject lSelectTarget = null;

		// aggroResetCount is lowered after each healer attack in Attack, so the heal search only
		// runs again once it reaches zero.
		if( bHealer && aggroResetCount == 0 )
		{
			GameObject [] lAllies = UtilFunctions.GetPlayers( MemberTag );
			float leastHP = float.MaxValue;
			GameObject leastHPChar = null;

			foreach( GameObject tObject in lAllies )
			{
				PlayerController tPC	= tObject.GetComponent<PlayerController>();

				if( null == tPC )
					continue;

				if ( UtilFunctions.IsSummonHero( tPC ) )
					continue;

				if( tObject == gameObject )
					continue;

				if( tPC.IsDead || tPC.IsStone )
					continue;
						
				// Allies at full HP are skipped here, so the ratio below is never 1. A healer that
				// is the only member of its side finds nothing, because it skips itself.
				if( tPC.characterInfo.HP == tPC.characterInfo.HPMaximum )
					continue;

				float ratioHP = tPC.characterInfo.HP / (float)tPC.characterInfo.HPMaximum;

				// Only allies at or below 90% HP qualify. For example, 450 of 500 HP gives 0.9 and
				// can be picked, while 460 of 500 gives 0.92 and is ignored. Among those that
				// qualify, the lowest ratio wins.
				if( ratioHP <= 0.9f && leastHP > ratioHP )
				{
					leastHP = ratioHP;
					leastHPChar = tObject;
				}
			}

			if( null != leastHPChar )
			{
				lSelectTarget = leastHPChar;
			}

			if( lSelectTarget )
				return lSelectTarget;
		}

		// 토템 힐러는 자기 진영에만 쿨타임마다 자동 힐을 한다...
		if( characterInfo.Job == CSDataLibrary.JOB_TYPE.Totem_Heal )
		{
			// Any target found by the heal search has already been returned above, so Totem_Heal
			// characters reaching this point get null. They never go on to selected or enemy
			// targets.
			if( lSelectTarget && lSelectTarget.CompareTag(MemberTag))
				return lSelectTarget;

			return null;
		}

		// A healer keeps a living ally that was selected by hand. Any other character keeps a
		// selected enemy only while that enemy is alive and visible.
		if( selectedTarget != null && selectedTarget.tag == MemberTag && bHealer )
		{
			PlayerController aTarget = selectedTarget.GetComponent<PlayerController>();

			if (aTarget && !aTarget.IsDead)
			{
				return selectedTarget;
			}
		}
		else if( selectedTarget != null && !selectedTarget.GetComponent<PlayerController>().IsDead && selectedTarget.tag == EnemyTag && !selectedTarget.GetComponent<PlayerController>().IsInvisible )
		{
			return selectedTarget;
		}

		// 나 숨었어.
		if(IsInvisible)
			return null;

		// 몬스터들은 ATTACK WAIT 엑션 끝나고 한번 공격 강제
		if(lSelectTarget == null && tag == "Monster")
		{
			// A monster first keeps its current attackTarget as long as it is an enemy with HP
			// above zero and not invisible.
			if( attackTarget != null && attackTarget.tag == EnemyTag && attackTarget.GetComponent<PlayerController>().characterInfo.HP > 0 && !attackTarget.GetComponent<PlayerController>().IsInvisible)
			{
				return attackTarget;
			}

			// Otherwise the monster picks the nearest enemy by raw world distance. Enemies that
			// are air-held, asleep, invisible or at zero HP are excluded. Unlike FindNearestEnemy,
			// this search applies no ground-edge penalty.
			GameObject [] allPlayerCharacters = UtilFunctions.GetPlayers( EnemyTag );

			float minDistance = float.MaxValue;
			GameObject minDistanceObject = null;
			foreach(GameObject gameObject in allPlayerCharacters)
			{
				if(gameObject == this.gameObject)
					continue;

				PlayerController playerController = gameObject.GetComponent<PlayerController>();
				if(playerController != null && playerController.characterInfo.HP > 0 && !playerController.IsAirHolding && !playerController.IsSleep && !playerController.IsInvisible)
				{
					float distance = Vector3.Distance(transform.position, gameObject.transform.position);
					if(minDistance > distance)
					{
						minDistance = distance;
						minDistanceObject = gameObject;
					}
				}
			}

			if(minDistanceObject != null)
				return minDistanceObject;
		}

		if(lSelectTarget == null)
		{
			int groundOutNumber = 0;
			// The count of enemies still entering the arena is collected here but not used.
			lSelectTarget = FindNearestEnemy(out groundOutNumber);
			if(lSelectTarget == null)
			{
				return null;
			}
		}

		PlayerController playerController1 = lSelectTarget.GetComponent<PlayerController>();
		if(playerController1 == null || false == playerController1.bCanAutoSelection)
			return null;
		
		return lSelectTarget;
	}

	/// <summary>
	/// Measures range from edge to edge on the ground. For example, move_radius values of 0.5 and
	/// 0.5 plus an AtkRange of 2 allow a LandPosition distance of up to 3. A null or dead target is
	/// never in range.
	/// </summary>
	public bool IsInAttackRange( PlayerController target )
	{
		if( null == target || target.IsDead )
			return false;

		return ( Vector3.Distance( target.LandPosition, LandPosition )	<= ( target.move_radius + move_radius + characterInfo.AtkRange ) );
	}

	/// <summary>
	/// Despite the name, this checks whether this character can attack Target now. A null Target
	/// returns true, but only after the IgnoreAttackTarget check.
	/// </summary>
	public virtual bool CanBeAttack(GameObject Target)
	{
		if( IgnoreAttackTarget )
			return false;
		
		if(Target == null)
			return true;

		// 에어홀드 걸리면 공격 할수 없음.맞은이후에는 방어할수 없음.
		if( IsAirHolding || IsStone || IsPlayingSkill || IsFrozen || IsFear )	
			return false;

		PlayerController playerController = Target.GetComponent<PlayerController>();
		if(playerController != null)
		{
			if ( IsInAttackRange( playerController ) )
			{
				if (!playerController.IsDead && !playerController.IsInvisible)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the closest enemy that is alive, not air-held, not asleep and not invisible,
	/// measured by LandPosition. Enemies still in the FirstGoInside state are skipped and counted
	/// in groundOutNumber.
	/// </summary>
	protected GameObject FindNearestEnemy(out int groundOutNumber)
	{
		GameObject[]	lEnemies = UtilFunctions.GetPlayers(EnemyTag);
		
		float minDistance = float.MaxValue;
		GameObject minDistanceObject = null;
		groundOutNumber = 0;
		foreach(GameObject gameObject in lEnemies)
		{
			if(gameObject == this.gameObject)
				continue;

			PlayerController lPlayerController = gameObject.GetComponent<PlayerController>();
			if( lPlayerController == null || lPlayerController.IsDead)
				continue;

			if(lPlayerController.IsAirHolding || lPlayerController.IsSleep || lPlayerController.IsInvisible)
				continue;
			
			if(lPlayerController.StateName == "FirstGoInside")
			{
				groundOutNumber++;
				continue;
			}

			float distance = Vector3.Distance(lPlayerController.LandPosition, this.LandPosition);

			if(battleScript)
			{
				// Enemies standing outside the arena radius get GroundSize added to their
				// distance, so enemies inside win. For example, with GroundSize 10, an enemy 4
				// away but outside the ring scores 14.
				if(lPlayerController.LandPosition.magnitude > battleScript.GroundSize)
					distance += battleScript.GroundSize;
			}
			
			if(minDistance > distance)
			{
				minDistanceObject = gameObject;
				minDistance = distance;
			}
		}
		
		return minDistanceObject;
	}

	/// <summary>
	/// Waits for the cooldown, plays one attack animation, and then hands control to DoNextAI. If
	/// the target can no longer be attacked, or selectedTarget changed since the start, it asks
	/// DoNextAI for a new state.
	/// </summary>
	public virtual IEnumerator Attack(GameObject Target)
	{
		float baseDelay = 1.0f;
		if(battleScript)
			baseDelay += battleScript.TestAttackTerm;
		
		// The cooldown is (1 + TestAttackTerm) divided by the modified attack speed. For example,
		// a modified speed of 2 with no battle script gives 0.5 seconds between attacks.
		baseDelay /= ModifyAttackSpeed(characterInfo.AtkSpeed);
		
		GameObject savedSelectedTarget = selectedTarget;
		while(true)
		{		
			float attack_term = Time.time - lastAttackTime;
			if(!CanBeAttack(Target) || savedSelectedTarget != selectedTarget)
			{
				SetState(DoNextAI());		
				yield return null;
			}

			animator.SetBool(ID_Move, false);
			attackTarget = Target;
			moveTarget = Target;
			// When called too early, control moves to AttackDelay for the remaining time.
			// AttackDelay then starts Attack again on attackTarget, which was set just above.
			if(attack_term < baseDelay)
			{
				SetState(AttackDelay(baseDelay - attack_term));
				yield return null;
			}
			else
				break;
		}
		
		// lastAttackTime is stamped here, before the animation runs, so the next cooldown counts
		// from when the swing starts.
		lastAttackTime = Time.time;
		AttackMove = 1;
		Attacking = true;
		bMoveState = false;
		
		// 대기 모션 갯수만큼 공격하면 0으로 초기화.
		if(attackCountMotion > 2.0f) 
		{
			// With more than two motions the index cycles. For example, with attackCountMotion 3
			// the index goes 1, 2, 0, 1. With two or fewer motions, the parameter simply switches
			// between 0 and 1.
			curAttackCountMotion = Mathf.Round(curAttackCountMotion + 1);
			if(curAttackCountMotion >= attackCountMotion)
			{
				curAttackCountMotion = 0f;
			}
			animator.SetFloat(ID_AttackParam, curAttackCountMotion);
		}
		else {
			animator.SetFloat(ID_AttackParam, animator.GetFloat(ID_AttackParam) == 1.0f ? 0.0f : 1.0f);
		}
		animator.SetTrigger(ID_Attack);
		yield return new WaitForFixedUpdate();
		yield return WaitForAnimState("Attack");
		if( bHealer && aggroResetCount > 0 )
			aggroResetCount --;

		// Waits until the animator reaches Idle, or until something else clears Attacking.
		while(Attacking && !animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			yield return null;
		}
		// Each tutorial permission is used up by a single attack.
		if (bTutorialControl == true)
		{
			if (bTutorialAllowAttack == true)
				bTutorialAllowAttack = false;
			if (bTutorialAllowHeal == true)
				bTutorialAllowHeal = false;
		}
		UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_BATTLE_PLAYERATTACK );

		SetState(DoNextAI());
		yield return null;
	}

	public IEnumerator AttackDelay(float times)
	{
		// A negative remaining time is clamped to zero, so the next attack is not postponed.
		yield return WaitForAISeconds(Mathf.Max(0, times));
		
		SetState(Attack(attackTarget));
		yield return null;
	}

	public bool IsCompleteBackToEnd
	{
		get {
			bool isCompleteBackToEnd = true;
			return bBackToEndComplete == isCompleteBackToEnd;
		}
	}

	public void SetBackToEnd()
	{
		// Clearing the status list and running StatusProcess once at once ends any active effects
		// before the return trip.
		bBackToEndComplete = false;
		bReserveBackToEnd = true;
		
		Status.Clear();
		StatusProcess(Time.deltaTime);
	}

	public void SetBackToEndLast()
	{
		transform.position = StartPosition;
	}
	
	/// <summary>
	/// Walks the character back to StartPosition after cancelling any skill, then marks
	/// bBackToEndComplete. passTime_BackToEnd is set to 5 seconds only the first time this runs.
	/// </summary>
	public IEnumerator BackToEnd()
	{
		if( false == bBackToEndEvent )
		{
			bBackToEndEvent = true;
			passTime_BackToEnd = 5.0f;
		}

		bBackToEndComplete = false;		
		IsFallDown = false;
		base.gameObject.SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);	// 스킬 취소(Battle)		
		if( animator.GetCurrentAnimatorStateInfo(0).IsName("Attack") )
			animator.CrossFade("Idle", 0.1f);
		
		animator.SetBool(ID_Move, true);
		bMoveState = true;
		moveTargetPos = StartPosition;
		moveTarget = null;		
		float lastDistance = Vector3.Distance(StartPosition, transform.position);
		// The loop stops within 0.1 units, or as soon as the distance grows between fixed steps.
		// That means the mover has passed the start point, and stopping there prevents an endless
		// wait.
		while(lastDistance > 0.1f)
		{
			float distance = Vector3.Distance(StartPosition, transform.position);
			if(distance > lastDistance)
				break;
			yield return new WaitForFixedUpdate();
			lastDistance = distance;
		}
		animator.SetBool(ID_Move, false);
		
		// my_rot and target_rot both read the same rotation, so this loop ends on its first pass.
		float rotSpeed = 0.5f;
		while(true)
		{
			float my_rot = transform.rotation.eulerAngles.y;
			float target_rot = transform.rotation.eulerAngles.y;
			if(my_rot >= 180) my_rot -= 180;
			if(target_rot >= 180) target_rot -= 180;
			if(Mathf.Abs(my_rot - target_rot) < 0.01f)
				break;
			
			yield return null;
			
			if( rotSpeed > 0.0f )
				rotSpeed -= Time.deltaTime;
			
			rotSpeed = Mathf.Max(0, rotSpeed);
		}

		bBackToEndComplete = true;

		SetState(DoNextAI());
		yield return null;
	}
	
	/// <summary>
	/// Walks back to StartPosition in two phases. First it turns toward the point until within 1.5
	/// units plus the collider radius. Then it waits to arrive or overshoot, and hands off to
	/// WaitAllReady or WaitMyTurn.
	/// </summary>
	public IEnumerator BackToStart()
	{
		animator.SetBool(ID_Move, true);
		bMoveState = true;
		
		float Dist = Vector3.Distance(StartPosition, transform.position);		
		moveTargetPos = StartPosition;
		while(Vector3.Distance( StartPosition, transform.position ) > ( 1.5f + skinCollider.radius ))
		{
			// The slerp factor is the reciprocal of the starting distance. For example, starting
			// 10 units away turns the character 10% of the remaining angle each fixed step.
			SetRotation(Quaternion.Slerp(transform.rotation, Quaternion.LookRotation((StartPosition - transform.position)), 1.0f / Dist));
			yield return new WaitForFixedUpdate();
		}
		
		float lastDistance = Vector3.Distance(StartPosition, transform.position);
		while(lastDistance > 0.1f)
		{
			float curDistance = Vector3.Distance(StartPosition, transform.position);
			if(curDistance > lastDistance)
				break;
			yield return new WaitForFixedUpdate();
			lastDistance = curDistance;
		}
		
		// 대시 모션 중단
		animator.SetBool(ID_Move, false);

		// A footstep sound only plays during the opening walk-in, so it is stopped here and its
		// handle reset to -1.
		if(bStartWalking && PlayFootstep != -1)
		{
			SoundManager.Instance().StopSound(gameObject, PlayFootstep);
			PlayFootstep = -1;
		}

		if(bStartWalking)
		{
			SetState(WaitAllReady());
		}
		else
			SetState(WaitMyTurn());
		
		bMoveState = false;
		bStartWalking = false;
		yield return null;
	}
	
	/// <summary>
	/// Moves to Dest until within 0.2 units. It then drops every target, waits one fixed step and
	/// faces LookDir before DoNextAI runs.
	/// </summary>
	public IEnumerator ReadyToWave(Vector3 Dest, Vector3 LookDir)
	{
		animator.SetBool(ID_Move, true);
		bMoveState = true;
		
		moveTargetPos = Dest;
		while(Vector3.Distance(Dest, transform.position) > 0.2f )
		{
			yield return new WaitForFixedUpdate();
		}
		
		selectedTarget = null;
		moveTarget= null;
		attackTarget = null;
		
		// 대시 모션 중단
		animator.SetBool(ID_Move, false);
		
		yield return new WaitForFixedUpdate();
		
		transform.rotation = Quaternion.LookRotation(LookDir);
		SetState(DoNextAI());

		bMoveState = false;
		bReadyToWave = false;
		yield return null;
	}
	
	/// <summary>
	/// Only characters spawned at 90% or more of GroundSize from the arena centre walk inward, and
	/// they stop at 75%. For example, with GroundSize 10 they start at 9 or more and stop at 7.5.
	/// While in this state, FindNearestEnemy ignores them.
	/// </summary>
	public IEnumerator FirstGoInside()
	{
		if(battleScript.GroundSize * 0.9f <= transform.position.magnitude)
		{
			animator.SetBool(ID_Move, true);
			bMoveState = true;
			moveTargetPos = Vector3.zero;
			while(true)
			{
				float dist = transform.position.magnitude;
				if(dist <= battleScript.GroundSize * 0.75f)
					break;
				yield return new WaitForFixedUpdate();
			}

			animator.SetBool(ID_Move, false);
			bMoveState = false;
		}

		yield return null;
		SetState(DoNextAI());
		yield return null;
	}
	
	/// <summary>
	/// Clears groggy and walks toward the arena centre until the character is within 80% of
	/// GroundSize.
	/// </summary>
	public IEnumerator GoInside()
	{
		animator.SetBool(ID_Groggy, false);
		animator.SetBool(ID_Move, true);
		bMoveState = true;
		moveTarget = null;
		moveTargetPos = Vector3.zero;
		
		while(true)
		{
			float dist = transform.position.magnitude;
			if(dist <= battleScript.GroundSize * 0.8f)
				break;
			yield return new WaitForFixedUpdate();
		}
		
		// 대시 모션 중단
		animator.SetBool(ID_Move, false);
		bMoveState = false;
		
		SetState(DoNextAI());

		yield return null;
	}

	/// <summary>
	/// Combines the current motion, skill and state flags with the hit's kind to give true or
	/// false. Self-hits that are not curse damage return true, unless one of the earlier false
	/// checks applies first.
	/// </summary>
	protected virtual bool HitMotionFilter(HitInfo info)
	{
		// All four filters hold when a normal attack lands during a die, crush or hit motion,
		// while no skill plays and the character is not walking in or out.
		bool filter0	= (!info.bSkill);
		bool filter1	= (bHitMotion_Die || bHitMotion_Crush || bHitMotion_Hit || StateName == "Hit");
		bool filter2	= (!IsPlayingSkill);
		bool filter3	= (StateName != "GoInside" && StateName != "EscapeJam");

		if(filter0 && filter1 && filter2 && filter3)
			return false;
		
		if(IsStone || IsFrozen)
			return false;

		// 자기자신이 자기자신에게 때리면 return
		if( ((info.exInfo & (int)HitInfo.eExInfo.CurseDamage) == 0) && (info.Attacker == info.Victim) )
		{
			return true;
		}
		
		bool filter4	= (!(info.Type == HitInfo.DamageType.Hit));
		if(!filter4)
		{
			// A plain Hit type returns false while attacking, already hit, casting or moving.
			if(StateName == "Attack" || StateName == "Hit" || IsPlayingSkill || animator.GetBool(ID_Move)){return false;}
		}

		if(!info.bSkill && !info.bCritical && info.Type == HitInfo.DamageType.Hit)
			return false;

		// A Hit-type blow returns true only if it is a skill or critical and the target is groggy,
		// asleep or air-held.
		if(info.Type == HitInfo.DamageType.Hit && !IsGroggy && !IsSleep && !IsAirHolding)
			return false;

		return true;
	}

	public bool IsFear
	{
		get{	return Status[Skill.EffectType.Fear].isActive;	}
	}

	/// <summary>
	/// Picks a point to flee to and hands off to MoveTargetPos. The default direction is 90 degrees
	/// to the right of forward. If the nearest enemy is within a random 2 to 3 collider radii, the
	/// character runs straight away from it instead.
	/// </summary>
	protected IEnumerator Fear()
	{
		IsFallDown	= false;

		int			groundOutNumber				= 0;
		GameObject	enemy						= FindNearestEnemy(out groundOutNumber);
		Vector3		dir							= Quaternion.Euler(0, 90, 0) * transform.forward;

		if(enemy && (Vector3.Distance(transform.position, enemy.transform.position) <= Random.Range(skinCollider.radius * 2, skinCollider.radius * 3)))
		{
			dir = -(enemy.transform.position - LandPosition).normalized;
		}

		// The flee distance is a random 2 to 3 times move_radius. The point is then clamped so its
		// distance from the arena centre is at most GroundSize, and the move manager limits it
		// further.
		Vector3 newPos = LandPosition + dir * Random.Range(move_radius * 2, move_radius * 3);
		newPos = newPos.normalized * Mathf.Min(newPos.magnitude, battleScript.GroundSize);
		newPos = moveManager.LimitPosition(newPos, false);
		moveTarget			= null;
		selectedTarget		= null;
		SetState(MoveTargetPos(newPos, false));

		yield return null;
	}

	/// <summary>
	/// Freeze time is only ever extended, unless bReplace is set. For example, with 0.5 seconds
	/// left, SetFreeze(0.1) changes nothing, while SetFreeze(0.1, true) cuts the freeze to 0.1
	/// seconds.
	/// </summary>
	public void SetFreeze(float times, bool bReplace = false)
	{
		float freezeMaxTime	= Time.time + times;
		
		if( bReplace || FreezeTime < freezeMaxTime )
			FreezeTime = freezeMaxTime;
	}

	protected virtual IEnumerator Stone()
	{
		IsFallDown				= false;	// 에어홀드 중에 땅에 처박히는 것을 방지 
		bMoveState				= false;
		attackTarget			= null;
		moveTarget				= null;
		selectedTarget			= null;
		// The flag is read before waiting, so a character turned to stone mid-hit or mid-jump can
		// finish that motion afterwards.
		bool	finishHitMotion	= (PrevStateName == "Hit" || bJump);

		while(IsStone)
		{
			// The freeze is renewed every frame for at least 0.1 seconds, so the character stays
			// locked until IsStone clears.
			SetFreeze(Mathf.Max(Time.deltaTime, 0.1f), false);
			yield return null;
		}
		
		if( finishHitMotion )
		{
			// A zero-power Hit with no effect only replays the hit reaction so the character
			// returns to its normal state.
			HitInfo hitInfo			= new HitInfo(null, this, 0);
			hitInfo.Type			= HitInfo.DamageType.Hit;
			hitInfo.Power			= 0;
			hitInfo.bUseHitEffect	= false;
			
			SetState(Hit(hitInfo));
		}
		else
		{
			animator.Play("Idle", 0, 0.0f);
			yield return WaitForAISeconds(0.3f);
			SetState(DoNextAI());
		}
		
		yield return null;
	}

	protected void PreDead()
	{
		// BroadcastMessage also reaches this component's own OnPreDead, which tells the HUD.
		base.gameObject.BroadcastMessage("OnPreDead", this.gameObject, SendMessageOptions.DontRequireReceiver);
	}

	protected void OnPreDead()
	{
		if(hud)	// 힐러때문에
			hud.OnDeadCharacter(this);
	}

	/// <summary>
	/// Clears effects, tells the HUD, broadcasts OnDead and OnDestroy, and then deactivates the
	/// object and moves it to y = -100. The OnDestroy broadcast also runs this class's OnDestroy.
	/// </summary>
	protected void SetDead()
	{
		Status.Clear();
		StatusProcess(Time.deltaTime);

		if(hud)	// 힐러때문에
			hud.OnDeadCharacter(this);

		if(CompareTag("Monster"))
			SetDontDestroyOnLoad(false);
		
		base.gameObject.BroadcastMessage("OnDead", SendMessageOptions.DontRequireReceiver);
		base.gameObject.BroadcastMessage("OnDestroy", SendMessageOptions.DontRequireReceiver);
		base.gameObject.SetActive(false);

		transform.position = new Vector3(LandPosition.x, -100.0f, LandPosition.z);
		if(Marker)
			Marker.SetActive(false);
		if(floorCondition)
			floorCondition.SetActive(false);

		// In world boss mode, a party hero that is not a summon is recorded as dead only once. The
		// Contains check on remindHero prevents a second entry. The record adds a dead-hero entry,
		// damage meter and marker updates, a check 3 seconds later, and a cloned stat result.
		if( battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS && !summon_Hero && !charm_summon_Hero && battleScript.WorldBossPartySlot.ContainsKey( characterInfo.Id ) )
		{
			if( battleScript.remindHero.Contains( characterInfo.Id ) )
			{
				battleScript.remindHero.Remove( characterInfo.Id );

				/// 원정 패킷 중단점 정보 추가	
				battleScript.SetDeadHero_WorldBossMode( characterInfo.Id, characterInfo.prefab_path );
				hud.worldBossDamageMeter.DieHero( characterInfo.Id );
				hud.ResetSelectionMarker( characterInfo.PLACE_INDEX );

				dieCheckTime = Time.time + 3f;

				battleScript.dieHeroCheckTime.Add( this );

				if( battleScript.playerInfo_worldbossMode == null )
					battleScript.playerInfo_worldbossMode = new System.Collections.Generic.List<Battle.sPlayerResultInfo>( 32 );

				Battle.sPlayerResultInfo info = new Battle.sPlayerResultInfo();
				info.statInfo = CharacterStatInfo.Clone( characterInfo );
				info.bFriend = Friend;
				info.recovery_rate = RecoveryRate;
				
				battleScript.playerInfo_worldbossMode.Add( info );	

			}
		}



	}
	
	/// <summary>
	/// Runs on Unity's destroy and through SetDead's broadcast. It clears effects, unregisters from
	/// the move manager and destroys the marker and floor objects. Fields are nulled, so a second
	/// call skips destroying them.
	/// </summary>
	private void OnDestroy()
	{
		Status.Clear();
		StatusProcess(Time.deltaTime);
		
		if(moveManager != null)
			moveManager.UnRegistMoveActor(this);

		if(Marker)
			Destroy(Marker);
		Marker = null;
		if(floorCondition)
			Destroy(floorCondition);
		floorCondition = null;
	}

	/// <summary>
	/// Plays the reaction to one blow. Dead characters with a destruction object or a death
	/// animation follow those paths. Otherwise the damage type chooses a fly, crush or light hit
	/// motion, and the state then moves to groggy, sleep or DoNextAI.
	/// </summary>
	public virtual IEnumerator Hit(HitInfo info)
	{
		base.gameObject.SendMessage("OnHitSound", info, SendMessageOptions.DontRequireReceiver);

		if(IsDead && hud)
			hud.ShowDeadMessage(this);

		if( IsDead && null != battleScript )
			battleScript.SendMessage( "OnDead", gameObject, SendMessageOptions.DontRequireReceiver );
		
		animSpeed = 1.0f;
		ManualDeltaPositionMode = false;
		animator.SetBool(ID_Move, false);	// 대시맞은 후 이동 중단

		base.SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);	// 스킬 취소

		PlayerController AttackerPC	= info.Attacker;
		
		if( false == info.bNoFreeze )
			SetFreeze(0.1f, IsDead);
		if(info.Projectile != null)
			SetRotation(Quaternion.LookRotation(-info.Projectile.transform.forward));
		else if(AttackerPC != null)
			SetRotation(AttackerPC.transform.position);
		
		if(DestructionObject && IsDead)		//instant dead
		{
			Camera.main.SendMessage("SetShake", 0.3f, SendMessageOptions.DontRequireReceiver);
			bHitMotion_Die = true;

			if(null != DestructionHideObjects)
			{
				foreach( GameObject go in DestructionHideObjects )
					go.SetActive( false );
			}

			ForceHitPower = 0.0f;
			DestructionObject.SetActive(true);

			// When the destruction object has a legacy Animation component, the coroutine waits
			// for it to finish before PreDead and SetDead.
			if(DestructionObject.animation)
			{
				while(DestructionObject.animation.isPlaying)
					yield return null;
			}
			
			PreDead();
			yield return WaitForAISeconds(1.0f);
			SetDead();
			bHitMotion_Die = false;
			yield break;
		}
		else if(!string.IsNullOrEmpty(DeathAnimName) && IsDead)
		{
			Camera.main.SendMessage("SetShake", 0.3f, SendMessageOptions.DontRequireReceiver);
			bHitMotion_Die = true;
			
			ForceHitPower = 0.0f;

			animator.Play(DeathAnimName);
			
			yield return WaitForAnimState(DeathAnimName, 5);
			yield return WaitForAnimLength(0.9f, 5);
			
			PreDead();
			yield return WaitForAISeconds(1.0f);
			SetDead();
			bHitMotion_Die = false;
			yield break;
		}
		else
		{
			// A dead victim whose hit is not a forced damage motion, or is a plain Hit, falls over
			// with Crush instead of a light hit.
			if(!info.bForceDamageMotion || info.Type == HitInfo.DamageType.Hit)
			{
				if(IsDead)
					info.Type = HitInfo.DamageType.Crush;
			}
			
			bool beforeAirHold = false;
			if(IsAirHolding)
			{
				bJump								= true;
				info.Type							= HitInfo.DamageType.FlyDamage;
				Status.ClearStatus(Skill.EffectType.AirHold);
				beforeAirHold						= true;
			}
			
			// A character already airborne or jumping cannot take a light Hit, so that is upgraded
			// to Crush.
			if(animator.GetBool(ID_FlyDamage) || bJump)
			{
				if(info.Type == HitInfo.DamageType.Hit)
					info.Type = HitInfo.DamageType.Crush;
			}
			
			if(info.Type == HitInfo.DamageType.FlyDamage)
			{
				Camera.main.SendMessage("SetShake", 0.3f, SendMessageOptions.DontRequireReceiver);
				IsFallDown						= true;
				
				if(animator.GetBool(ID_Groggy))
					animator.SetBool(ID_Groggy, false);
				animator.SetBool(ID_FlyDamage, true);
				animator.SetTrigger(ID_Crush);
				animator.ResetTrigger(ID_Attack);
				
				if(IsDead)
					bHitMotion_Die = true;
				
				if(bNewCrush)
				{
					if(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == true)
						animator.CrossFade("Crush01_Up", 0.0f);
					yield return WaitForAnimState("Crush01_Up", 5);
				}
				else
					yield return WaitForAnimState("Crush01_Start", 5);
				
				JumpPower							= 7.0f;
			
				if(beforeAirHold)
				{
					ForceHitPower					= 1f;
				}
				else
				{
					ForceHitPower					= info.Power;
					SetForceRotation(info.forceDirection, info.TargetPoint);
				}
				HitPower							= 0.0f;
				ForcePushPower						= Vector3.zero;
				bJump								= true;
				if(bNewCrush)
				{
					float currLength				= animator.GetCurrentAnimatorStateInfo(0).length;
					float peakTimes					= 0.0f;
					float virtualJumpPower			= JumpPower;
					// This simulates the rise at 60 fps in 0.02-second steps. With JumpPower 7,
					// after 18 steps the value drops below zero, giving 0.36 seconds. Any
					// remaining freeze time is added, and the Up clip is stretched to fit. For
					// example, a 0.72-second clip plays at speed 2.
					while(virtualJumpPower >= 0)
					{
						virtualJumpPower			-= 0.392f;	// 9.8 / 60 (60fps 일때 중력값)
						peakTimes					+=	0.02f;	// 1 / 60 (60fps 일때 초)
					}
					
					peakTimes						+= Mathf.Max(0, FreezeTime - Time.time);
					animSpeed						= currLength / peakTimes;
				}
				
				// JumpPower is lowered elsewhere, and this waits for it to reach zero before
				// playing the landing.
				while(JumpPower > 0)
					yield return null;
				animSpeed							= 1.0f;
				
				if(bNewCrush)
					yield return WaitForAnimState("Crush01_Bounce", 5);
				else
					yield return WaitForAnimState("Crush01_Down", 5);
				
				if(bNewCrush)
					ForceHitPower					= 0.0f;
				
				yield return WaitForAnimLength(1.0f, 5);
				ForceHitPower						= 0.0f;
				yield return WaitForAISeconds(0.5f);
				
				if(IsDead)
				{
					PreDead();
					yield return WaitForAISeconds(1.0f);
					SetDead();
					bHitMotion_Die					= false;
					IsFallDown						= false;
					yield break;
				}
				
				animator.CrossFade("Crush01_StandUp", 0.1f);
				yield return WaitForAnimState("Crush01_StandUp");
				yield return WaitForAnimLength(0.9f);

				IsFallDown							= false;
			}
			else if(info.Type == HitInfo.DamageType.Crush)
			{
				bHitMotion_Crush					= true;
				Camera.main.SendMessage("SetShake", 0.3f, SendMessageOptions.DontRequireReceiver);
				IsFallDown							= true;
				
				if(animator.GetBool(ID_Groggy))
					animator.SetBool(ID_Groggy, false);
				animator.SetTrigger(ID_Crush);
				animator.SetBool(ID_FlyDamage, false);

				if(IsDead)
					bHitMotion_Die = true;
				
				if(bNewCrush)
				{
					if(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == true)
						animator.CrossFade("Crush01_Up", 0.0f);
					yield return WaitForAnimState("Crush01_Up", 5);
				}
				else
					yield return WaitForAnimState("Crush01_Start", 5);
				
				if(bNewCrush)
				{
					// Crush has no launch, so the rise is fixed at 0.3 seconds plus any remaining
					// freeze. For example, 0.1 seconds of freeze and a 0.6-second clip give speed
					// 1.5.
					float currLength				= animator.GetCurrentAnimatorStateInfo(0).length;
					float peakTimes					= 0.3f;					
					peakTimes						+= Mathf.Max(0, FreezeTime - Time.time);
					animSpeed						= currLength / peakTimes;
				}

				ForceHitPower						= info.Power;
				HitPower							= 0.0f;
				ForcePushPower						= Vector3.zero;
				SetForceRotation(info.forceDirection, info.TargetPoint);
				if(bNewCrush)
					yield return WaitForAnimState("Crush01_Bounce", 5);
				else
					yield return WaitForAnimState("Crush01_Down", 5);
				if(bNewCrush)
					ForceHitPower					= 0.0f;
				
				animSpeed							= 1.0f;
				
				yield return WaitForAnimLength(0.9f, 5);
				ForceHitPower						= 0.0f;

				if(IsDead)
				{
					PreDead();
					yield return WaitForAISeconds(1.0f);
					SetDead();
					bHitMotion_Die = false;
					IsFallDown = false;
					yield break;
				}
				
				animator.CrossFade("Crush01_StandUp", 0.1f);
				yield return WaitForAnimState("Crush01_StandUp");
				yield return WaitForAnimLength(0.9f);

				bHitMotion_Crush					= false;
				IsFallDown							= false;
			}
			else
			{
				bHitMotion_Hit						= true;
				// A hit with an attacker and a force direction pushes through SetPushPowerInfo.
				// Any other light hit uses half its power as HitPower.
				if(info.Attacker != null && info.forceDirection != eForceDirection.FD_NONE)
				{
					SetPushPowerInfo(info);
					ForceHitPower		= 0.0f;
					HitPower			= 0.0f;		// 꼭 지우지 마세요. 약발형 밀치기(스왈로) 효과가 떨어집니다.
				}
				else
				{
					HitPower							= info.Power / 2;
				}
				
				animator.SetTrigger(ID_Hit);
				yield return WaitForAnimState("Hit");		// info.Power로 추상되어 날라 갔을 경우

				yield return WaitForAnimState("Idle", 5);
				
				bHitMotion_Hit						= false;
			}		
		}
		
		if( IsGroggy)
		{
			SetState(Groggy());
		}
		else if(IsSleep)
		{
			SetState(Sleep());
		}
		else
		{
			SetState(DoNextAI());
		}
		
		yield return null;
	}

	public bool NoDamage
	{
		get{
		
			if( null == battleScript )
				return false;
		
			return battleScript.bNoDamage || false == battleScript.IsPlaying;

		}
	}

	/// <summary>
	/// Each horizontal axis keeps whichever push has the larger magnitude. For example, a current
	/// push of (2,0,-1) and a new one of (1,5,-3) give (2,0,-3), and y is always zeroed. The limit
	/// flag takes bLimit only if an axis changed, and is false otherwise.
	/// </summary>
	public virtual void SetPushPower(Vector3 pushPower, bool bLimit, eForceDirection _force)
	{
		bool	bChangeForcePushPower	= false;
		
		if(Mathf.Abs(ForcePushPower.x) < Mathf.Abs(pushPower.x))
		{
			ForcePushPower.x			= pushPower.x;
			bChangeForcePushPower		= true;
			
		}
		
		if(Mathf.Abs(ForcePushPower.z) < Mathf.Abs(pushPower.z))
		{
			ForcePushPower.z			= pushPower.z;
			bChangeForcePushPower		= true;
			
		}
		
		ForcePushPower.y				= 0;
		
		if(bChangeForcePushPower)
			bForceLimit	= bLimit;
		else
			bForceLimit	= false;
		
	}

	protected void SetForceLimitPos( Vector3 limitPos, int nRight, int nUp )
	{
		ForceLimitInfo.forceLimitPos	= limitPos;

		// Codes 1 and 2 map to right/left and up/down. Any other value means no limit on that
		// axis.
		if( nRight == 1 ) ForceLimitInfo.eRight = sForcePushLimit.eDIRECTION.RIGHT;
		else if( nRight == 2) ForceLimitInfo.eRight = sForcePushLimit.eDIRECTION.LEFT;
		else	ForceLimitInfo.eRight = sForcePushLimit.eDIRECTION.NONE;

		if( nUp == 1 ) ForceLimitInfo.eUp = sForcePushLimit.eDIRECTION.UP;
		else if( nUp == 2 ) ForceLimitInfo.eUp = sForcePushLimit.eDIRECTION.DOWN;
		else ForceLimitInfo.eUp = sForcePushLimit.eDIRECTION.NONE;

	}

	public Vector3 GetPushPower()
	{
		return ForcePushPower;
	}
	
	protected virtual void SetHitState(HitInfo info, bool forceHitMotion)
	{
		// 힐러도 포함되서 자뻑함.
		if(forceHitMotion || characterInfo.HP <= 0)
		{
			if( IsDead )
			{
				if( Marker )
					Marker.SetActive( false );
				
				if( floorCondition )
					floorCondition.SetActive( false );
			}
			
			SetState(Hit(info));
		}
		else
		{
			// Without a full motion, only a skill Hit with an attacker pushes. A frozen target is
			// pushed only when the hit has a force direction.
			if( info.bSkill && info.Type == HitInfo.DamageType.Hit && info.Attacker )
			{
				if( !IsFrozen || info.forceDirection != eForceDirection.FD_NONE )
				   SetPushPowerInfo( info );
			}
			
			if(false == info.bNoFreeze)
				SetFreeze(0.1f, false);
		}
	}	
}
