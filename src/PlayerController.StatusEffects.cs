/*
 * Moves a unit toward a point or a chased object, and applies, resists, shows and ends status
 * effects on that unit. MoveTargetPos runs as a coroutine once per fixed update until the unit is
 * in range, the target becomes invalid, the unit stalls or it arrives; it then hands control to
 * DoNextAI through SetState. ActiveStatus passes an effect through a fixed chain of checks: death,
 * whether Status allows it, shield, reflection, immunity, accuracy in CheckApplyEffect and
 * movement priority. It then records the effect in Status, switches state and calls PlayEffect,
 * which spawns visuals kept in EffectStatus and queues HUD markers. OnStatusEnd and
 * OnStatusAmountChanaged update or remove those visuals, StatusProcess ticks Status and releases
 * queued markers one by one, and StatusEffect stores stacked instances of one effect in fixed
 * slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour
{
	/// <summary>
	/// The loop ends when the unit dies or Hold becomes active, when a chased target becomes
	/// invalid or comes within reach, when a point move stalls, or when the unit comes within 0.1
	/// of the goal. After that it always chains into DoNextAI.
	/// </summary>
	protected virtual IEnumerator MoveTargetPos(Vector3 Target, bool bRetainDirection)
	{
		Target.y = 0f;
		

		bMoveState = true;
		
		animator.ResetTrigger(ID_Attack);
		animator.SetBool(ID_Move,true);
		
		// Run is forced when an attack is underway or the layer-0 state is neither Run nor Idle,
		// so the current clip is cut off at once rather than left for the Move parameter alone.
		if(Attacking == true ||
		   
			(!animator.GetCurrentAnimatorStateInfo(0).IsName("Run") &&
		   	!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")))
		{
			Attacking = false;
			animator.Play("Run", 0);
		}
	
		//--------------------------------------------------------------------------------------------------
		// 이동목표까지 거리를 계산
		// 공격할 필요가 없는 경우 : 딜러, 힐러
		// 공격할 필요가 있는 경우 : 나머지

		dest_goal_range = characterInfo.AtkRange;
		// Sets the stop distance. With a projectile the full AtkRange is used. Without one,
		// Support and Ranged stop at the larger of half the range and the range minus 1: AtkRange
		// 6 gives max(3, 5) = 5, and 1.5 gives max(0.75, 0.5) = 0.75. Every other job stops at
		// half: 4 gives 2.
		if(projectile == null)
		{
			if( characterInfo.Job == CSDataLibrary.JOB_TYPE.Support || characterInfo.Job == CSDataLibrary.JOB_TYPE.Ranged)
			{
				float	destTemp1 = dest_goal_range / 2.0f;
				float	destTemp2 = dest_goal_range - 1.0f;
				dest_goal_range = Mathf.Max(destTemp1, destTemp2) ;
			}
			else
			{		
				dest_goal_range = dest_goal_range / 2.0f;
			}
		}

		//--------------------------------------------------------------------------------------------------
		
		Vector3	targetPos = Target;
		Vector3	myPos = LandPosition;
		// The goal takes the unit's own ground height, so the distance checks and SetRotation work
		// only in the horizontal plane.
		targetPos.y = myPos.y;
		
		// Clamps the goal onto a circle of radius GroundSize around the world origin. With
		// GroundSize 10, a goal at (30, 0, 40) becomes (6, 0, 8).
		if(battleScript && targetPos.magnitude > battleScript.GroundSize)
		{
			targetPos = targetPos.normalized * battleScript.GroundSize;
		}

		moveTargetPos = targetPos;
		
		SetRotation(targetPos);
		// Stall detection for point moves: the stationary time builds up against a reference
		// position that is reset whenever the unit moves far enough.
		float moveHoldTime = 0f;
		Vector3	lastLandPosition = LandPosition;

		while(IsDead == false && Status[Skill.EffectType.Hold].isActive == false)
		{
			if(moveTarget != null)
			{
				// While chasing, the goal follows the target's current position on every
				// iteration, flattened to y = 0.
				moveTargetPos = moveTarget.transform.position;
				moveTargetPos.y = 0f;
				
				PlayerController	_collider = moveTarget.GetComponent<PlayerController>();
				if(_collider)
				{
					// An invisible, inactive or dead target, or one in the FirstGoInside state, is
					// dropped and the chase ends at once.
					if(_collider.IsInvisible == true ||
						_collider.gameObject.activeSelf == false ||
						_collider.IsDead == true ||
						_collider.StateName == "FirstGoInside")
					{
						moveTarget =null;
						break;
					}

				}
				
				float	target_radius = _collider != null ? _collider.move_radius : 0f;
				
				// Reach is measured between centres and includes both radii. Radii of 0.5 and 0.5
				// with a stop range of 2 stop the unit at 3 units.
				if( Vector3.Distance(moveTargetPos,LandPosition) <= target_radius + move_radius + dest_goal_range )
				{
					break;
				}	

				// 목표가 몬스터이고 공격대상이 없을떄


				if(moveTarget.CompareTag(EnemyTag) == true && selectedTarget == null)
				{
					//선택된 타겟이 없을합니다.. 
					//근처에 더 가까운 몬스터를 찾아서
					//그 몬스터로 이동합니다.
					int nDummy =0;
					// When an enemy is chased with no selected target, the nearest enemy is looked
					// up. The move switches to it through a new MoveTarget state only if the
					// current target cannot be attacked and the new one can. bMoveState and
					// attackTarget are cleared first.
					GameObject	newTarget = FindNearestEnemy(out nDummy);

					if(CanBeAttack(moveTarget) == false &&
						CanBeAttack(newTarget) == true)
					{
						bMoveState = false;
						attackTarget = null;
						SetState(MoveTarget(newTarget, false));
						yield return null;
					}						
				}
			}
			else
			{
				// A point move counts as stuck while it stays within 0.1 of the reference
				// position. More than 3 seconds of that in total ends the move. Any movement of
				// 0.1 or more resets both the timer and the reference.
				if ((lastLandPosition - LandPosition).magnitude < 0.1f)
				{
					moveHoldTime += Time.deltaTime;
					if (moveHoldTime > 3f)
						break;
				}
				else
				{
					moveHoldTime = 0f;
					lastLandPosition = LandPosition;
				}
			}

			// This arrival test also covers chases, because moveTargetPos then holds the target's
			// position.
			if( Vector3.Distance(LandPosition,moveTargetPos) < 0.1f )
			{
				break;
			}

			yield return new WaitForFixedUpdate();
		}

		bMoveState = false;
		

		//2015.3.24. 아래코드를 넣은 이유는 가까운곳에 몬스터가 갑자기 생기면 멈추는데 어색한 동작이 나와서
		//운영팀에서 조정을 요구했습니다. 그래서 몬스터를 공격할수 있는 거리에 있을때는
		//초기화되지 않습니다.
		if(!CanBeAttack(moveTarget))
		{
			// The Move flag is turned off and the 0.3 second AI wait happens only in this branch,
			// which includes the case where moveTarget was cleared above.
			animator.SetBool(ID_Move,false);
			yield return WaitForAISeconds(0.3f);
		}		

		if(StayMode == true)
		{
			// In stay mode the stay timer restarts from the moment the move ends.
			StayModeTime = Time.time;
		}
			
		UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_BATTLE_PLAYERMOVE );
			
		// Control passes to the next AI decision, and this coroutine does nothing more.
		SetState(DoNextAI());
		yield	return	null;
	}

	public delegate void OnGoal();
	

		

	/// <summary>
	/// Kept only for compatibility. It logs an error and applies nothing.
	/// </summary>
	[System.Obsolete("Deprecated")]
	public bool OnActiveStatus(EStatusType type, float amount, float time, float param, float accuracy, GameObject effect = null, bool effectReplace = false, bool ignoreResist = false)
	{
		Debug.LogError("Deprecated OnActiveStatus");
		
		return	false;
	}

	/// <summary>
	/// The mapping goes by enum member name, so ImmuneType must have a member spelled the same as
	/// the effect type, or Enum.Parse throws an ArgumentException.
	/// </summary>
	protected ImmuneType ConvertImmuneType (Skill.EffectType type)
	{
		ImmuneType ret = (ImmuneType)System.Enum.Parse(typeof(ImmuneType), type.ToString());

		return ret;
	}
	
	/// <summary>
	/// Curse is never reported as immune. Every other type is mapped by name and checked with the
	/// ImmuneType overload.
	/// </summary>
	protected bool	IsImmune(Skill.EffectType type)
	{
		if (type == Skill.EffectType.Curse)
			return false;

		ImmuneType immune = (ImmuneType)System.Enum.Parse(typeof(ImmuneType), type.ToString());

		return IsImmune(immune);
	}

	/// <summary>
	/// Kept only for compatibility. It always returns false and applies nothing.
	/// </summary>
	[System.Obsolete("Deprecated")]
	public bool ActiveStatus(EStatusType type, float amount, float time, float param = 0, float accuracy = 1, bool ignoreResist = false)
	{
		return false;
	}

	/// <summary>
	/// Only types that have an entry in hud.EffectInfos show anything. A marker is queued only when
	/// the type has no body recorded in EffectStatus yet and the marker is not already queued, so
	/// refreshing an effect does not repeat its bubble.
	/// </summary>
	public void PlayEffect(Skill.EffectType type, float duration = 0)
	{
		if (hud != null && hud.EffectInfos.ContainsKey(type))
		{
			//이펙트 마커를 올림.

			bool IsNewAdd = !EffectStatus.ContainsKey(type);
			UIBattleHUD.StatusEffectInfo	info = hud.EffectInfos[type];
			if(info.Marker != null)
			{
				if(EffectMarkQueue.Contains(info.Marker) == false)
				{
					if(IsNewAdd == true)
					{
						EffectMarkQueue.Add(info.Marker);
					}
				}
			}
			
			

			//이펙트 버프스타트를 띄움
			
			if(info.Body)
			{	
				// The name reads the other way round: it is true when Status.IsAllow returns
				// false. The SetDuration call and the EffectStatus bookkeeping below run only when
				// it is false.
				bool IsAllow = Status.IsAllow(type) == false;
				// DotHeal can queue a marker but never gets a body.
				if(type == Skill.EffectType.DotHeal)
					return;
				
				// Only one body is kept per type. Reapplying the effect just sends the new
				// duration to the existing body.
				if(EffectStatus.ContainsKey(type) == true && EffectStatus[type] != null)
				{
					EffectStatus[type].SendMessage("SetDuration", duration, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					GameObject	body = Instantiate(info.Body, transform.position, transform.rotation) as GameObject;
					body.BroadcastMessage("SetTarget", gameObject, SendMessageOptions.DontRequireReceiver);
					// The effect sits at half the unit's skin height.
					body.BroadcastMessage("SetHeight", skinHeight / 2.0f, SendMessageOptions.DontRequireReceiver);
					if(IsAllow == false)
					{				
						body.BroadcastMessage("SetDuration", duration, SendMessageOptions.DontRequireReceiver);
						if( !EffectStatus.ContainsKey(type))
						{
							EffectStatus.Add(type, body);
						}
						else
						{
							EffectStatus[type] = body;
						}
					}

				}
			}
		}
	}

	/// <summary>
	/// Sorts effects for the accuracy check. Types in the first list, stat-down and
	/// damage-over-time debuffs, give type 1. Types in the second list, control and special
	/// effects, give type 2. All others give false and 0, which means no check. The two lists share
	/// no entry.
	/// </summary>
	public static void BuffCheckType(Skill.EffectType type, out bool _outCheckAccuracy, out int _outCheckAccuracyType)
	{
		//이팩트별로 예외 처리 한다.

		Skill.EffectType[] cEffectType =
		{
			Skill.EffectType.AttackPointDown,
			Skill.EffectType.DefPointDown,
			Skill.EffectType.AttackSpeedDown,

			Skill.EffectType.MoveSpeedDown,		
			Skill.EffectType.SkillCostDown,		
			Skill.EffectType.CriticalDown,		

			Skill.EffectType.ResistDown,		
			Skill.EffectType.HitRateDown,		
			Skill.EffectType.TakeHealDown,

			Skill.EffectType.Bleed,
			Skill.EffectType.Hold,
			Skill.EffectType.Blind,
			
			Skill.EffectType.NotHeal,
			Skill.EffectType.NotAdd,
			Skill.EffectType.Poison,
			
			Skill.EffectType.Venom, 
			Skill.EffectType.InterruptCost, 
			Skill.EffectType.AddDurationDebuff,
		};

		Skill.EffectType []		cType2EffectType1 =
		{
			Skill.EffectType.Charmed,
			
			Skill.EffectType.Fear,

			Skill.EffectType.Frost,
			Skill.EffectType.Stone,
			Skill.EffectType.Stun,
			Skill.EffectType.Sleep,

			Skill.EffectType.Silence,
			Skill.EffectType.AirHold,	
			Skill.EffectType.Crush,		
			
			Skill.EffectType.FlyDamage,
			Skill.EffectType.Bomb,		
			Skill.EffectType.Curse,
		};
		bool	bDebuffEffect = false;
		int		nCheckType = 0;
		foreach(Skill.EffectType _cEffectType in cEffectType)
		{
			if(_cEffectType == type)
			{
				bDebuffEffect = true;
				nCheckType = 1;
				break;
			}
		}
		
		foreach(Skill.EffectType _cType2 in cType2EffectType1)
		{
			if(_cType2 == type)
			{
				bDebuffEffect = true;
				nCheckType = 2;
				break;
			}
		}

		_outCheckAccuracy = bDebuffEffect;
		_outCheckAccuracyType = nCheckType;

		
	}
		
	/// <summary>
	/// Returns false when the effect is resisted. The out parameter carries the duration, which may
	/// be halved. Unclassified types and any accuracy at or above Resist pass unchanged. A deficit
	/// of more than 20 is always resisted. Otherwise type 1 passes at half duration with a miss
	/// popup, and type 2 is resisted about 95% of the time. For example, accuracy 50 against Resist
	/// 60 turns an 8 second type-1 effect into 4 seconds, while Resist 75 (a gap of 25) resists it.
	/// </summary>
	public bool CheckApplyEffect(Skill.EffectType type, float original_time,
		out float time, 
		float accuracy = 1,
		bool dontDisplay = false)
	{
		time = original_time;

		bool	bCheckAccuracy = false;
		int		nChkAccuracyType =0;
		BuffCheckType(type, out bCheckAccuracy, out nChkAccuracyType);
		if(bCheckAccuracy == true)
		{
			
			float resist = accuracy - Resist;

			bool CheckResult = false;
			
			if(resist < 0.0f)
			{
				//정확도까이도 뒤질정도면 
				//효과 없음..
				float fGap = 20.0f;

									
				if(Resist - accuracy > fGap)
				{
					CheckResult = true;
					
				}
				else
				{
					
											
					if(nChkAccuracyType == 1)
					{
						
						
						time = time * 0.5f;
						if(!dontDisplay && hud)
						{
							hud.OnMagicMiss(this);
						}
					}
					else if(nChkAccuracyType == 2)
					{
						
						// The effect lands only when the roll is 0.05 or lower, which is about a
						// 5% chance.
						float desimalRange = Random.Range(0.0f, 1.0f) ;
						if(desimalRange > 0.05f)
						{
							CheckResult = true;
							
						}
						
					}
				}

				if(CheckResult == true)
				{
					if(!dontDisplay && hud)
					{
						hud.OnMagicResist(this);
					}
					
					
					return false;
				}
				
				
			}
		}
		
		return	true;
	}

	/// <summary>
	/// Returns 1 when accuracy is at least Resist, with no partial outcome. Accuracy 10 against
	/// Resist 10 gives 1, and against Resist 11 gives 0.
	/// </summary>
	public int CheckAccuracy(float accuracy, bool dontDisplay = false)
	{
		
		float resist = accuracy - Resist;
		if(resist < 0.0f)
		{
			
			// Only this call ignores dontDisplay.
			if(hud)
			{
				hud.OnMagicResist(this);
			}
			return 0;
		}

		return 1;
		
	}
	/// <summary>
	/// Unlike CheckApplyEffect, true here means resisted. Accuracy at or above Resist gives false.
	/// A deficit over 20 gives true. A smaller deficit gives true on about 95% of rolls.
	/// </summary>
	protected bool CheckAccuracy_Crush(float accuracy, bool dontDisplay = false)
	{
		
		float resist = accuracy - Resist;
		bool bResult = false;
		if(resist < 0.0f)
		{
			//정확도까이도 뒤질정도면 
			//효과 없음..
			float fGap = 20.0f;
									
			if(Resist - accuracy > fGap)
			{
				bResult = true;
			}
			else
			{
				//여기는 무조건 crush니까 확률 체크
								
				float desimalRange = Random.Range(0.0f, 1.0f) ;
				
				if(desimalRange > 0.05f)
				{
					bResult = true;
				}
			}

			if(bResult == true)
			{
				if(!dontDisplay && hud)
				{
					hud.OnMagicResist(this);
				}
			}
		}
				
		return bResult;
	}

	/// <summary>
	/// Crush check for skill hits, which may strike several targets: resisted as in CheckAccuracy_Crush.
	/// </summary>
	protected bool CheckAccuracy_CrushMulti(float accuracy, bool dontDisplay = false)
	{
		return CheckAccuracy_Crush(accuracy, dontDisplay);
	}
	
	public bool	ActiveStatus(	PlayerController attacker, 
								Skill.EffectType type, 
								float amount, float time, float param = 0, float accuracy = 1,
								bool ignoreResist = false,
								bool dontDisplay = false,
								int amountSkillType = 0)
	{
		// Returns true only if the effect was actually recorded. Every rejection below returns
		// false without touching Status.
		if(IsDead) {
			return	false;
		}

		if(Status.IsAllow(type) == false)
		{	
		
			return	false;
		}

		// A shield sets a debuff's accuracy to 0. For types BuffCheckType classifies, Resist 30
		// then resists outright (gap 30 > 20). Resist 10 halves a type-1 effect and resists a
		// type-2 effect about 95% of the time.
		if(Status.IsDebuff(type) == true)
		{
 			if(Status[Skill.EffectType.Shield].isActive == true)
			{
 				accuracy = 0.0f;

			}
		}
		 
		// A reflected effect always misses this unit. It is sent back with accuracy 999 unless the
		// attacker is a boss or also reflects. Skipping reflecting attackers means the sent-back
		// effect cannot bounce between two reflecting units.
		if(Status[Skill.EffectType.StatusReflection].isActive == true && Status.IsReflectionEffectType(type) == true)
		{
			if(attacker.Status[Skill.EffectType.StatusReflection].isActive == false && attacker.Boss == false)
			{				
				float fAccruracy = 999.0f;
				attacker.ActiveStatus( this , type,  amount, time, param, fAccruracy,
					ignoreResist,
					dontDisplay,
					amountSkillType);

			}
			
			return false;
		}

		
	
		if(Status.IsDebuff(type) == true)
		{
			// Debuffs are refused while the battle is present but not playing.
			if(battleScript && !battleScript.IsPlaying)
			{
				return false;

			}
		
		
			if(IsImmune(type))
			{
				if(!dontDisplay && hud)
				{
					hud.OnImmune(this, ConvertImmuneType(type));
				}
				return	false;
			}
			else if(type==Skill.EffectType.Stun && IsImmune(ImmuneType.Stun))
			{
				if(!dontDisplay && hud)
				{
					hud.OnImmune(this, ImmuneType.Stun);
				}
				return	false;
			}
			else if(Status[Skill.EffectType.StatusBarrier].isActive == true)
			{
				accuracy = Mathf.Max(0.0f, accuracy - 170141167000000000000000000000000000000.0f);
			}
			
		}
		else
		{
			// For non-debuff types, NotAdd blocks new buffs. Stone, when it is not classed as a
			// debuff, still gets its immunity check here, and a barrier zeroes its accuracy.
			if(Status.IsBuff(type) == true)
			{
				if(Status[Skill.EffectType.NotAdd].isActive == true)
				{
					return false;
				}
			}
			
			if(type == Skill.EffectType.Stone)
			{
				
				if(IsImmune(type))
				{
					if(!dontDisplay && hud)
					{
						hud.OnImmune(this, ConvertImmuneType(type));
					}
					return	false;
				}
				else if(Status[Skill.EffectType.StatusBarrier].isActive == true)
				{
					accuracy = 0.0f;
				}	
			}
		}

		//정확도 체크 조건 확인 CheckApplyEffect()
		if(CheckApplyEffect(type, time, out time, accuracy, dontDisplay) == false)
		{
				
			return false;
		}

		// Lower indices in AvoidMovingPriority take priority. Any active earlier entry rejects the
		// new effect, and active later entries are cleared. Sleep's index is capped at 6: with
		// Sleep at index 8, active entries 0–5 can block it, and active entries from 7 on, Sleep
		// itself included, are cleared. This runs after the accuracy check, so a resisted effect
		// clears nothing.
		for( int i = 0; i < AvoidMovingPriority.Length; ++i )
		{
			if(AvoidMovingPriority[i] == type )
			{
				//슬립이면... 수면 을 제거하기위헤 
				if(type == Skill.EffectType.Sleep)
				{
					if( i > 6 )
					{
						i = 6;
					}
				}

				int low = i - 1;
				for( int j = 0; j <= low; ++j )
				{
					if(Status[AvoidMovingPriority[j]].isActive == true )
					{
						return false;
					}
				}
				int higher = i + 1;
				for( int k = higher; k < AvoidMovingPriority.Length; ++k )
				{
					if(Status[AvoidMovingPriority[k]].isActive == true )
					{
						//active 된 낮은거 죽임
						Status.ClearStatus(AvoidMovingPriority[k]);
					}
				}

				
				break;
			}
		}

		// Control effects cancel the skill in progress. Stone passes true only when the unit
		// petrified itself.
		switch(type)
		{
		case Skill.EffectType.Fear:
		case Skill.EffectType.Hold:
		case Skill.EffectType.Frost:
		case Skill.EffectType.Stun:
		case Skill.EffectType.Sleep:
		case Skill.EffectType.Silence:
		case Skill.EffectType.AirHold:
			SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);
			break;
		case Skill.EffectType.Stone:
			bool bStoneCancel = ( attacker == this ) ? true : false;
			SendMessage( "OnSkillCancel" , bStoneCancel , SendMessageOptions.DontRequireReceiver );
			break;
		}
		
		// The duration recorded here is the one CheckApplyEffect may have halved.
		Status.ActiveStatus(type, amount, time, attacker, amountSkillType);

		// Stone and Frost switch state only when the previous state is not already Stone or
		// Frozen, so reapplying them does not restart the state. AirHold and Fear always restart.
		// Sleep and Stun enter Sleep or Groggy only when CheckFallDown is false. Hold and Silence
		// change no state.
		if(type == Skill.EffectType.Stone)
		{
			if(PrevStateName != "Stone")
			{
				SetState(Stone());
			}
		}
		else if(type == Skill.EffectType.Frost)
		{
			if(PrevStateName != "Frozen")
			{
				SetState(Frozen());
			}
		}
		else if(type == Skill.EffectType.AirHold)
		{
			SetState(AirHold());
		}
		else if(type == Skill.EffectType.Sleep)
		{
			if(CheckFallDown())
			{
			}
			else
			{
				IsFallDown = false;
				SetState(Sleep());
			}
		}
		else if(type == Skill.EffectType.Fear)
		{	
			SetState(Fear());
		}
		else if(type == Skill.EffectType.Stun)
		{
			if(CheckFallDown())
			{
			}
			else
			{
				IsFallDown = false;
				SetState(Groggy());
			}
		}
			
		PlayEffect(type, time);

		

		//쉴드 버프 갯수 갱신
		if(type == Skill.EffectType.Shield && EffectStatus.ContainsKey(type) == true && EffectStatus[type] != null)
		{			
			// The shield effect shows its rounded total amount as a count.
			EffectStatus[type].SendMessage("SetCount", Mathf.RoundToInt(Status[type].Amount), SendMessageOptions.DontRequireReceiver);
		}

		return	true;
	}

	// 독 -> 흡혈 효과를 전달 할려면 필요..
	// 직접 
	public bool SetChangeDebuffStatus(PlayerController attacker, 
		Skill.EffectType type, 
		float amount, float time, 
		bool ignoreResist = false,
		bool dontDisplay = false)
	{
		// A reduced path that checks only death, whether Status allows the type and whether the
		// battle is playing. Shield, reflection, immunity, NotAdd, accuracy and priority are all
		// skipped, the amount type is 0, Stone cancels with false, and Stun changes no state.
		if(IsDead) {
			return	false;
		}


		// A type that Status does not allow returns false and applies nothing.
		if(Status.IsAllow(type))
		{	
			if(Status.IsDebuff(type) == true)
			{
				if(battleScript && !battleScript.IsPlaying)
				{
					return false;
					
				}
				
			}
			
			switch(type)
			{
			case Skill.EffectType.Fear:
			case Skill.EffectType.Hold:
			case Skill.EffectType.Frost:
			case Skill.EffectType.Stone:
			case Skill.EffectType.Stun:
			case Skill.EffectType.Sleep:
			case Skill.EffectType.Silence:
			case Skill.EffectType.AirHold:
				SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);
				break;
			}
			
			Status.ActiveStatus(type, amount, time, attacker, 0);
			
			if(type == Skill.EffectType.Stone)
			{
				if(PrevStateName != "Stone")
				{
					SetState(Stone());
				}
			}
			else if(type == Skill.EffectType.Frost)
			{
				if(PrevStateName != "Frozen")
				{
					SetState(Frozen());
				}
			}
			else if(type == Skill.EffectType.AirHold)
			{
				SetState(AirHold());
			}
			else if(type == Skill.EffectType.Sleep)
			{
				if(CheckFallDown()) {} else
				{
					IsFallDown = false;
					SetState(Sleep());
				}
			}
			else if(type == Skill.EffectType.Fear)
			{	
				SetState(Fear());

			}
			
			PlayEffect(type, time);
			
			
			//쉴드 버프 갯수 갱신
			if(type == Skill.EffectType.Shield && EffectStatus.ContainsKey(type) == true && EffectStatus[type] != null)
			{			
				EffectStatus[type].SendMessage("SetCount", Mathf.RoundToInt(Status[type].Amount), SendMessageOptions.DontRequireReceiver);
			}

			return	true;
		}
			
		return	false;
	}
		
	/// <summary>
	/// A Bomb with a positive amount explodes on expiry. It hits every living member tagged
	/// MemberTag whose centre is within twice this unit's radius plus that member's radius (0.5 and
	/// 0.5 give 1.5). Each hit deals the rounded amount as skill FlyDamage credited to the original
	/// attacker.
	/// </summary>
	protected void OnStatusEnd(StatusEffectManager.Status status)
	{
		switch (status.type)
		{
		case Skill.EffectType.Bomb:
			if (0.0f < status.Amount)
			{
				GameObject[] members = UtilFunctions.GetPlayers(MemberTag);
				for (int i = 0; i < members.Length; i++)
				{
					if (members[i] == null)
						continue;
					
					PlayerController script = members[i].GetComponent<PlayerController>();
					if (script == null || script.IsDead)
						continue;
					
					if (Vector3.Distance(LandPosition, script.LandPosition) <= move_radius * 2.0f + script.move_radius)
					{
						HitInfo	info = new HitInfo(status.Attacker, script, Mathf.RoundToInt(status.Amount));
						info.bSkill = true;
						info.Type = HitInfo.DamageType.FlyDamage;
						script.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else if (0.0f >= status.Amount)
			{
				// A Bomb with no damage has its body destroyed outright instead of being told to
				// finish.
				if (!Status[status.type].isActive && EffectStatus.ContainsKey(status.type))
				{
					GameObject body = EffectStatus[status.type];
					if (body) Destroy(body);
					EffectStatus.Remove(status.type);
				}
			}
			break;
			
		case Skill.EffectType.Shield:
			if(EffectStatus.ContainsKey(status.type) == true)
			{
				GameObject body = EffectStatus[status.type];
				//쉴드 버프 갯수 갱신
				if (body)
				{	
					body.SendMessage("SetCount", Mathf.RoundToInt(Status[status.type].Amount), SendMessageOptions.DontRequireReceiver);
				}
			}
			break;
		}
		  
		// Shared cleanup for every type. Once the status is fully inactive, the body is told its
		// duration is 0 and dropped from EffectStatus. A Bomb that already removed its entry above
		// skips this.
		if(Status[status.type].isActive == false && EffectStatus.ContainsKey(status.type))
		{
			GameObject body = EffectStatus[status.type];
			if (body)
			{
				body.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
			}
			EffectStatus.Remove(status.type);
		}
		

	}
	
	/// <summary>
	/// Only Shield reacts to amount changes, by refreshing its displayed count.
	/// </summary>
	protected void OnStatusAmountChanaged(StatusEffectManager.Status status)
	{
		switch (status.type)
		{
	  		
	  	case Skill.EffectType.Shield:
			if(EffectStatus.ContainsKey(status.type) == true)
			{
				GameObject	body = EffectStatus[status.type];
				//쉴드 버프 갯수 갱신
				if(body)
				{	
					body.SendMessage("SetCount", Mathf.RoundToInt(Status[status.type].Amount), SendMessageOptions.DontRequireReceiver);
				}
			}
			break;
		
		}
	}
	
	/// <summary>
	/// Status is ticked first. Queued markers are then spawned one every 1/count seconds, so a full
	/// queue plays in about one second: 4 markers appear 0.25 seconds apart. When the timer is 0,
	/// the next marker appears on the next call.
	/// </summary>
	protected void	StatusProcess(float deltaTime)
	{
		Status.StatusProcess(deltaTime);

		
		//효과 버블 노티를 올립니다.

		if(0 < EffectMarkQueue.Count)
		{
			//갯수가 1개면 1초에 표시합니다.
			EffectMarkQueueTime -= deltaTime;
			if(EffectMarkQueueTime <= 0.0f)
			{	
				//5개라면 5개니까 0.2 가 하나씩 나와라 해준다.
				
				float	fDivider = 1.0f / EffectMarkQueue.Count;
				GameObject EffectMarker = EffectMarkQueue[EffectMarkIndex];

				if(EffectMarker != null)
				{
					GameObject marker = Instantiate(EffectMarker, transform.position, transform.rotation) as GameObject;
					marker.BroadcastMessage("SetTarget", gameObject, SendMessageOptions.DontRequireReceiver);
					
					marker.BroadcastMessage("SetHeight", skinHeight / 2.0f, SendMessageOptions.DontRequireReceiver);
					
					marker.BroadcastMessage("SetDuration", fDivider, SendMessageOptions.DontRequireReceiver);
				
					ParticleSystem[] emitters = marker.GetComponentsInChildren<ParticleSystem>();

					if( emitters != null )
					{
						foreach(ParticleSystem emitter in emitters)
						{
							if(emitter == null)
							{
								continue;
							}

							// Particle timing shrinks to the marker's slot. A 1 second lifetime
							// with 4 markers becomes 0.25 seconds.
							emitter.startLifetime = emitter.startLifetime * fDivider;
							emitter.startDelay = emitter.startDelay * fDivider;
						}
					}
					
				}

				EffectMarkIndex++;
				// Adding instead of assigning carries over any overshoot, so the spacing averages
				// out to the divider.
				EffectMarkQueueTime += fDivider;
				
				// After the last marker the queue, index and timer all reset together.
				if(EffectMarkIndex == EffectMarkQueue.Count)
				{
					EffectMarkQueue.Clear();
					EffectMarkIndex = 0;
					EffectMarkQueueTime = 0.0f;
				}
			}
		}
	}


	/// <summary>
	/// Kept only for compatibility. It always returns an empty array.
	/// </summary>
	[System.Obsolete("Depreacted")]
	public StatusEffect[] GetActiveBuffInstants(bool buff)
	{
		List<StatusEffect>	effectInfos = new List<StatusEffect>();
	
		return	effectInfos.ToArray();
	}
	
	/// <summary>
	/// Removes count buffs or debuffs through Status, which decides the order and the result.
	/// </summary>
	public bool		RemoveActiveBuff(bool buff, int count)
	{
		if(buff)
		{
			return Status.RemoveBuff(count);
		}
		else
		{
			return Status.RemoveDebuff(count);
		}
	}

	/// <summary>
	/// Extends the buffs or the debuffs by the same time through Status.
	/// </summary>
	public void		AddActiveBuffTime(bool buff, float time)
	{
		if(buff)
		{			
			Status.IncDurationBuff(time);
		}
		else
		{
			Status.IncDurationDebuff(time);
		}
	}

	public StatusEffectManager.Status[]	 StealBuff(float fCount, bool bTake)
	{
		//float 를 int로 줘버리면 알아서 cupping 된다.
		int nCount = Mathf.RoundToInt(fCount);

		return Status.StealBuff(nCount, bTake);
	}

	public List<StatusEffectManager.Status> ShearDebuff(float fCount)
	{
		//float 를 int로 줘버리면 알아서 cupping 된다.
		int nCount = Mathf.RoundToInt(fCount);

		// The rounded count is passed on, and the list Status builds is returned as it is.
		return Status.ShareDebuff(nCount);
	}

	/// <summary>
	/// The same Status.buffChange call handles both directions. True selects buffs and false, in
	/// ChangeDebuff, selects debuffs.
	/// </summary>
	public int ChangeBuff(float fCount)
	{
		//float 를 int로 줘버리면 알아서 cupping 된다.
		int nCount = Mathf.RoundToInt(fCount);
		//버프 체인지는 이제 특수형 이펙트가 됨
		//그래서 이펙트 종류를 받아서 쓰고 싶으나
		//이번 작업에는 버프 이펙트만 처리
		return Status.buffChange(nCount, true);
	}
	public int ChangeDebuff(float fCount)
	{
		//float 를 int로 줘버리면 알아서 cupping 된다.
		int nCount = Mathf.RoundToInt(fCount);
		return Status.buffChange(nCount, false);
	}

	/// <summary>
	/// Holds stacked instances of one effect in a fixed number of slots. A slot counts as alive
	/// while its time is above zero, and every aggregate reads alive slots only.
	/// </summary>
	public class StatusEffect
	{

		protected class Info
		{
			public float amount;
			public float time;
			public float param;

			/// <summary>
			/// A slot whose time is exactly 0 is dead, even if an amount is still stored in it.
			/// </summary>
			public bool IsAlive	{ get { return 0.0f < time; } }
		}

		private	Info[]	infos;

		public Skill.EffectType myType;
		public bool isBuff = true;

		public StatusEffect (Skill.EffectType status_type, int nCount, bool buff_type)
		{
			infos = new Info[nCount];
			for (int i = 0; i < nCount; ++i)
			{
				infos[i] = new Info();
			}

			isBuff = buff_type;
			this.myType = status_type;
		}

		/// <summary>
		/// Fills the first dead slot. When every slot is alive, the last slot is overwritten and
		/// earlier ones are kept: with 3 live slots, slot 2 is replaced.
		/// </summary>
		public void		Push(float inAmount, float inTime, float inParam = 0.0f)
		{
			for (int i = 0; i < infos.Length; ++i)
			{
				if (infos[i].IsAlive == false)
				{
					infos[i].amount = inAmount;
					infos[i].time = inTime;
					infos[i].param = inParam;
					return;
				}
			}
			infos[infos.Length - 1].amount = inAmount;
			infos[infos.Length - 1].time = inTime;
			infos[infos.Length - 1].param = inParam;
		}

		/// <summary>
		/// Clears the alive slot with the lowest index. Because Push reuses freed slots, that is
		/// not necessarily the oldest instance.
		/// </summary>
		public void		RemoveFirst()
		{
			for (int i = 0; i < infos.Length; ++i)
			{
				if (infos[i].IsAlive)
				{
					infos[i].amount = 0.0f;
					infos[i].time = 0.0f;
					infos[i].param = 0.0f;
					return;
				}
			}
		}

		/// <summary>
		/// Absorbs an amount across alive slots in index order and stops once it is used up. Slots
		/// of 3 and 5 hit for 4: the first empties and dies, 1 is left over, and the second drops
		/// to 4. A slot brought to exactly 0 also dies.
		/// </summary>
		public void		DecAmount(float amount)
		{
			for (int i = 0; i < infos.Length && 0.0f < amount; ++i)
			{
				if (infos[i].IsAlive && 0.0f < infos[i].amount)
				{
					float	remain = infos[i].amount - amount;
					if (0.0f >= remain)
					{
						// remain is zero or negative here, so this takes away the slot's own
						// amount, leaving the part the slot could not absorb.
						amount -= infos[i].amount;
						
						infos[i].amount = 0.0f;
						infos[i].time = 0.0f;
						infos[i].param = 0.0f;
					}
					else
					{
						infos[i].amount = remain;
					}
				}
			}
		}

		/// <summary>
		/// Only live slots are extended. Dead slots stay at 0 and are not revived.
		/// </summary>
		public void		IncTime(float time)
		{
			for (int i = 0; i < infos.Length; ++i)
			{
				if (infos[i].IsAlive)
				{
					infos[i].time += time;
				}
			}
		}

		public void		Clear()
		{
			for (int i = 0; i < infos.Length; ++i)
			{
				infos[i].time = 0.0f;
				infos[i].amount = 0.0f;
				infos[i].param = 0.0f;
			
			}
		}
		
		/// <summary>
		/// isFull is true when every slot is alive, which is when Push would begin overwriting the
		/// last slot.
		/// </summary>
		public int		ActiveCount { get { int count = 0; for (int i = 0; i < infos.Length; ++i) if (infos[i].IsAlive)	count++;	return count; } }
		/// <summary>
		/// The longest remaining time among alive slots, or 0 when none is alive.
		/// </summary>
		public float	RemainTime { get { float remain = 0.0f; for (int i = 0; i < infos.Length; ++i) { if (infos[i].IsAlive) { remain = Mathf.Max(remain, infos[i].time); } } return remain; } }
		public bool		isFull { get { return infos.Length == ActiveCount; } }
		public bool		isActive { get { return 0 < ActiveCount; } }
		/// <summary>
		/// Amount and Param sum the alive slots, so stacked instances add up: 3 and 5 give 8.
		/// </summary>
		public float	Amount { get { float amount = 0; for (int i = 0; i < infos.Length; ++i) { if (infos[i].IsAlive) { amount += infos[i].amount; } } return amount; } }
		public float	Param { get { float param = 0; for (int i = 0; i < infos.Length; ++i) { if (infos[i].IsAlive) { param += infos[i].param; } } return param; } }

		/// <summary>
		/// Counts down every live slot and clamps at 0, so slots expire and never hold a negative
		/// time.
		/// </summary>
		public void Update(float deltaTime)
		{
			for (int i = 0; i < infos.Length; ++i)
			{
				if (infos[i].IsAlive)
				{
					infos[i].time = Mathf.Max(0.0f, infos[i].time - deltaTime);
				}
			}
		}
	}
}
