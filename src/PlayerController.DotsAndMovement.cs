/*
 * Handles the shared combat and movement behaviour of a PlayerController: damage-over-time ticks,
 * death damage, per-target hit rolls for multi-target attacks, force-push landing with collision,
 * and steering around other units treated as circles on the ground plane. Damage over time is
 * computed per effect type by UpdateDotDamage, split per attacker and reported by SetDotDps, then
 * applied once through OnDamage. Movement runs as a coroutine that sets bMoveState and
 * moveTargetPos, while MoveFixedUpdate advances the unit each physics step using animator root
 * motion. Collision and steering tests gather living Player and Monster units and compare
 * distances against the sum of both move radii.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public partial class PlayerController : MonoBehaviour
{
#region ---------------------------------------- public -----
	/// <summary>
	/// Status manager queried by effect type for isActive and Amount, and asked for per-attacker
	/// amounts and health-shield depletion in the damage-over-time code.
	/// </summary>
	public StatusEffectManager	Status;

	/// <summary>
	/// Absolute directions set a fixed yaw; relative directions add to the current yaw; the two
	/// Point values face toward or away from targetPos. Any other enum value leaves the rotation
	/// unchanged.
	/// </summary>
	private void SetForceRotation(eForceDirection eDirection, Vector3 targetPos)
	{
		if (eDirection == eForceDirection.Direction_Absolute_Right)
		{
			transform.rotation = Quaternion.Euler(new Vector3(0.0f, 270.0f, 0.0f));		// 캐릭터가 우측으로 바라보고 위치하기 위한 회전값
		}
		else if (eDirection == eForceDirection.Direction_Absolute_Left)
		{
			transform.rotation = Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f));		// 캐릭터가 좌측으로 바라보고 위치하기 위한 회전값
		}
		else if (eDirection == eForceDirection.Direction_Absolute_Back)
		{
			transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));		// 캐릭터가 중심방향으로 바라보고 위치하기 위한 회전값
		}
		else if (eDirection == eForceDirection.Direction_Relative_Right)
		{
			// Adding to the current yaw, e.g. 30 + 270 = 300; Quaternion.Euler accepts angles past
			// 360, so no wrapping is needed.
			Vector3 tRot = transform.rotation.eulerAngles;
			tRot.y += 270.0f;
			transform.rotation = Quaternion.Euler(tRot);
		}
		else if (eDirection == eForceDirection.Direction_Relative_Left)
		{
			Vector3 tRot = transform.rotation.eulerAngles;
			tRot.y += 90.0f;
			transform.rotation = Quaternion.Euler(tRot);
		}
		else if (eDirection == eForceDirection.Point_OutSide)
		{
			// Faces from this unit toward targetPos.
			Vector3 look = (targetPos - transform.position).normalized;
			transform.rotation = Quaternion.LookRotation(look);
		}
		else if (eDirection == eForceDirection.Point_InSide)
		{
			// Faces away from targetPos, the reverse of Point_OutSide.
			Vector3 look = (transform.position - targetPos).normalized;
			transform.rotation = Quaternion.LookRotation(look);
		}
	}

	/// <summary>
	/// Splits one effect type's tick among its attackers, lowers the caller's running HP copy by
	/// each share and reports each share to the battle report. _curHP is UpdateDotDamage's local
	/// copy, so later types see HP already lowered by earlier ones; the real HP change happens
	/// afterwards in OnDamage. _damageValue is the whole tick for this type and goes into each
	/// report as the hit value.
	/// </summary>
	protected virtual void SetDotDps(Skill.EffectType type, ref int _curHP, int _damageValue)
	{
		int dotCount = 0;
		// Keys are the attacking controllers and values are each attacker's amount for this
		// effect; with a count of zero nothing is computed or reported.
		Dictionary<PlayerController, float> dotAttackInfo = Status.GetStatus_Attacker(type, out dotCount);
		
		if (dotCount > 0)
		{
			int dotDamageValue = 0;
			
			foreach (var dotInfo in dotAttackInfo)
			{
				if (type == Skill.EffectType.Addicted)
				{
					// Addicted is a flat amount, e.g. 12.4 rounds to 12.
					dotDamageValue = Mathf.RoundToInt(dotInfo.Value);
				}
				else if (type == Skill.EffectType.Poison)
				{
					// Poison is a fraction of current HP, e.g. HP 1000 and 0.05 gives 50.
					dotDamageValue = Mathf.RoundToInt(HP * dotInfo.Value);
				}
				else if (type == Skill.EffectType.Venom)
				{
					// Venom is a fraction of maximum HP, e.g. HPMaximum 2000 and 0.03 gives 60.
					dotDamageValue = Mathf.RoundToInt(characterInfo.HPMaximum * dotInfo.Value);
				}
				
				// Checked before the invincibility tests, so the health shield is drawn down even
				// when a later branch zeroes the share.
				if (Status[ Skill.EffectType.InvincibilityHealth].isActive)
				{
					float invincibilityAmount = Status.DecAmount( Skill.EffectType.InvincibilityHealth, dotDamageValue);
					dotDamageValue = Mathf.RoundToInt(invincibilityAmount);
				}

				// Invincibility, barrier and petrification each cancel the share entirely.
				if (Status[Skill.EffectType.Invincibility].isActive) // 무적
				{
					dotDamageValue = 0;
				}
				else if (Status[Skill.EffectType.Shield].isActive) // 베리어.
				{
					dotDamageValue = 0;
				}
				else if (Status[Skill.EffectType.Stone].isActive) // 석화
				{
					dotDamageValue = 0;
				}
				
				// Clamps the share to the HP left: with _curHP 30 and a share of 50, the report
				// records 30 and _curHP becomes 0.
				if (_curHP > dotDamageValue)
				{
					_curHP = _curHP - dotDamageValue;
				}
				else
				{
					dotDamageValue = _curHP;
					_curHP = 0;
				}

				// Unity's bool conversion is false for a null or destroyed attacker, so no report
				// is written for it.
				if (dotInfo.Key)
				{
					BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.DAMAGE_DOT, dotDamageValue, new ReportIDInfo(MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero), 
						 new HITReportInfo(_damageValue, type, dotInfo.Key.MyReportID, dotInfo.Key.characterInfo.No, dotInfo.Key.characterInfo.friendHero, dotInfo.Key.characterInfo.scenarioHero));

					// 보스미터기, DOT 공격자 기준으로 누적 합을 갱신한다.
					if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
					{
						// The world-boss meter is refreshed under the DoT attacker's report ID
						// rather than the victim's.
						hud.worldBossDamageMeter.Refresh(dotInfo.Key.MyReportID, dotInfo.Key.characterInfo.friendHero, battleScript.accumulationDamage);
					}
				}

			}
		}		
	}

    /// <summary>
    /// True only when the unit is both hit and fallen down.
    /// </summary>
    private bool CheckFallDown()
	{
		if (IsHit && IsFallDown)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Base versions report nothing special; they return false or do nothing.
	/// </summary>
	public virtual bool CheckHPRate(float _rate, uint _damage) { return false; }
	public virtual void CheckSpecialTime(float _curTime) { return; }
	public virtual bool IsRecovery()
	{		
		return false;
	}
	/// <summary>
	/// One damage-over-time tick: every active type's damage is computed from HP as it stands now,
	/// summed, and applied once. Example: Addicted 20, Poison 0.05 of HP 1000 (50) and Venom 0.02
	/// of HPMaximum 2000 (40) give 110 passed to OnDamage.
	/// </summary>
	public virtual void UpdateDotDamage()
	{
		int damageValue = 0;
		int curHP = HP;
		// Each call consumes one 2-second tick from the timer.
		dotDamageTime -= 2.0f;

		// While reviveNoDamage is set, no damage-over-time is dealt or reported at all.
		if (!reviveNoDamage)
		{
			//addicted(중독) dps
			if (Status[Skill.EffectType.Addicted].isActive)
			{
				int dps = Mathf.RoundToInt(Status[Skill.EffectType.Addicted].Amount);
				damageValue += dps;
				SetDotDps(Skill.EffectType.Addicted, ref curHP, dps);
			}

			//posion(맹독) dps
			if (Status[Skill.EffectType.Poison].isActive)
			{
				int dps = Mathf.RoundToInt(HP * Status[Skill.EffectType.Poison].Amount);
				damageValue += dps;
				SetDotDps(Skill.EffectType.Poison, ref curHP, dps);
			}

			//venom(사독) dps
			if (Status[Skill.EffectType.Venom].isActive)
			{
				int dps = Mathf.RoundToInt(characterInfo.HPMaximum * Status[Skill.EffectType.Venom].Amount);
				damageValue += dps;
				SetDotDps(Skill.EffectType.Venom, ref curHP, dps);
			}
		}
		
		if (0 < damageValue)
		{
			// The combined hit carries effect type None and zero attacker IDs, since each
			// attacker's share was already reported in SetDotDps.
			HITReportInfo hitInfo = new HITReportInfo(damageValue, Skill.EffectType.None, 0, 0, false, false);
			OnDamage(hitInfo, true, true, false);
		}
	}

	/// <summary>
	/// 본체의 현재 위치에서 지정된 대상의 위치에 데미지 정보를 계산하여 전달 
    /// 함수 인터페이스를 보아 공격하는 대상의 정보를 알 수 있다.
	/// </summary>
	/// <param name='_go'>
	/// 데미지 정보를 받을 대상
	/// </param>
	public void SetDie(GameObject _go)
	{
		// Kills this unit by dealing damage equal to its current HP, then enters the hit state
		// with the HP actually lost. If the battle is not playing, OnDieDamage returns early, HP
		// is unchanged and the hit state gets 0.
		int dmg			= characterInfo.HP;	

		HitInfo hitInfo		= new HitInfo(this, _go.GetComponent<PlayerController>(), characterInfo.HP);
		HITReportInfo hit	= new HITReportInfo(hitInfo.Damage, hitInfo, Skill.EffectType.None);
		OnDieDamage(hit, hitInfo.bNoDamageInfo==false);

		// HP lost through OnDieDamage; e.g. 500 before and 0 after gives 500, and Max keeps it
		// from going below zero.
		int incDamage = Mathf.Max(0, dmg-characterInfo.HP);

		hitInfo.Damage = incDamage;
		SetHitState(hitInfo, true);
	}

	/// <param name='hitInfo'>
	/// 공격에 대한 공격자 정보, 피격자 정보, 피해량 등에 대한 구조체 
	/// </param>
	/// <param name='useDisplay'>
	/// 충돌로 인한 피해에 대해 화면에 정보를 보여줄 지 정함.
	/// </param>
	public void OnDieDamage( HITReportInfo hitInfo, bool useDisplay=true )
	{
		// HP before the hit, kept so the report can use the HP actually lost instead of the raw
		// value.
		int dmg		= characterInfo.HP;
		int damage	= hitInfo.value;		// +-값을 계산하기 위해 현재 값을 임시 변수에 저장
		// Only skipped while a battle script exists and is not playing; with no battle script the
		// damage still applies.
		if(battleScript && !battleScript.IsPlaying)
		{
			return;
		}		

		// Zero or negative values never change HP, and HP may go below zero here.
		if(0 < damage)
		{
			characterInfo.HP -= damage;
		}

		if(hud && useDisplay)
		{
			hud.OnDamage( this, damage, false );
			// BattleReportTableScript 의 input 값들은 음수는 없도록 수정해야 됨. 따라서 뺄셈하여 체력 감소량을 구해야 
			int tClampHP = Mathf.Max(0,characterInfo.HP);	
			int tDamageValue = dmg - tClampHP;

			BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.DAMAGE, tDamageValue, new ReportIDInfo(MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero), hitInfo );
		}

		// Sent with the raw damage whether or not anything was displayed or reported.
		gameObject.SendMessage("OnDamaged", damage, SendMessageOptions.DontRequireReceiver);
	}

	public void SetTagParty()
	{
		SetDead();
	}

	///< 다중타겟의 경우 공통 HIT 계산 처리 수행 전 타겟 정보를 수정하기 위한 함수
	private void SetModifierMultiTarget(HitInfo inHitInfo, List<PlayerController> _pcList)
	{
		// Each target gets its own HitInfo copied from the shared one, then its own affinity
		// multiplier, critical roll, ±2.5% spread and global multiplier, so two targets of the
		// same attack can take different damage. Example: 100 × affinity 1.2 = 120; a critical
		// with CRIDMG_RATE 0.5 adds 60 for 180; a spread of 1.02 gives 183.6, rounded to 184.
		for(int idx = 0; idx < _pcList.Count; ++idx)
		{
			HitInfo vHitInfo					= new HitInfo(this, _pcList[idx], 0);
			vHitInfo.Type						= inHitInfo.Type;
			vHitInfo.Damage						= inHitInfo.Damage;
			vHitInfo.bForceDamageMotion			= inHitInfo.bForceDamageMotion;				// skill->effect->ForceDamageMotion
			vHitInfo.Accuracy					= inHitInfo.Accuracy;						// skill->effect->Accuracy
			vHitInfo.bCritical					= inHitInfo.bCritical;
			vHitInfo.bSkill						= inHitInfo.bSkill;
			vHitInfo.bStun						= inHitInfo.bStun;							// skill->effect->Stun
			vHitInfo.StunLength					= inHitInfo.StunLength;						// skill->effect->Length
			vHitInfo.Power						= inHitInfo.Power;							// skill->effect->Amount			
			vHitInfo.bUseHitEffect				= inHitInfo.bUseHitEffect;					// skill->effect->UseHitEFfect
			vHitInfo.bNoFreeze					= inHitInfo.bNoFreeze;
			vHitInfo.bNoDamageInfo				= inHitInfo.bNoDamageInfo;
			vHitInfo.IgnoreDefPoint				= inHitInfo.IgnoreDefPoint;					// skill->effect->IgnoreDefPoint
			vHitInfo.IgnoreDefPointAmount		= inHitInfo.IgnoreDefPointAmount;			// skill->effect->IngnoreDefPointAmount
			vHitInfo.ExtraParam					= inHitInfo.ExtraParam;
			vHitInfo.ForcePushPower				= inHitInfo.ForcePushPower;
			vHitInfo.forceDirection				= inHitInfo.forceDirection;
			// ORed rather than assigned, so flags set by the HitInfo constructor are kept.
			vHitInfo.exInfo						|= inHitInfo.exInfo;
			vHitInfo.FixedDamage				= inHitInfo.FixedDamage;

			// 상극 적용 
			float ATKbuff = BattleConstants.GetATKBuff(characterInfo.Type, vHitInfo.Victim.characterInfo.Type, vHitInfo.Attacker.characterInfo.addPropValue1, vHitInfo.Victim.characterInfo.decPropValue2);
			vHitInfo.Damage = Mathf.RoundToInt(vHitInfo.Damage * ATKbuff);
			// 크리티컬 적용 
			if ((inHitInfo.exInfo & (int)HitInfo.eExInfo.IgnoreCritical) == 0)
			{
				float vCRI_RATE = vHitInfo.Attacker.CRI_RATE;
				// A CRI_RATE of 1 or more always crits; the bonus is added on top of the damage
				// after affinity.
				if (Random.Range(0f, 1f) <= vCRI_RATE)
				{
					vHitInfo.bCritical = true;
					vHitInfo.Damage += Mathf.RoundToInt(vHitInfo.Damage * vHitInfo.Attacker.CRIDMG_RATE);
				}
			}

			// 랜덤 공격력수치 적용
			float defvalue = 1f + Random.Range(-0.025f, 0.025f);
			vHitInfo.Damage = Mathf.RoundToInt(vHitInfo.Damage * defvalue);

			// The global attack mode only applies when a current battle exists.
			if (Battle.Current != null && Battle.Current.GlobalAttackUpMode)
			{
				vHitInfo.Damage = Mathf.RoundToInt(vHitInfo.Damage * Battle.Current.GlobalAttackRate);
			}

			_pcList[idx].gameObject.SendMessage("OnHit", vHitInfo, SendMessageOptions.DontRequireReceiver);

			// Aggro is tried after the hit is delivered, once per target.
			TryAggroTarget(_pcList[idx].gameObject, false);
		}
	}

	///< Force에 대한 충돌 체크를 수행
	protected virtual void CheckObjectCollision()
	{
		// This frame's displacement; the landing point is where the push would carry the unit.
		Vector3 pushedPower = ForcePushPower * Time.deltaTime;
		Vector3 LANDPOSITION = transform.position + pushedPower;
		// With a push limit, each axis is clamped so the landing point does not pass forceLimitPos
		// on the limited side, and NONE keeps that axis at the current position.
		if (bForceLimit)
		{
			if (ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.LEFT)
			{
				if (ForceLimitInfo.forceLimitPos.x > LANDPOSITION.x)
				{
				    LANDPOSITION.x = ForceLimitInfo.forceLimitPos.x;
				}
			}
			else if (ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.RIGHT)
			{
				if (ForceLimitInfo.forceLimitPos.x < LANDPOSITION.x)
				{
				    LANDPOSITION.x = ForceLimitInfo.forceLimitPos.x;
				}
			}
			else if (ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.NONE)
			{
				LANDPOSITION.x = transform.position.x;
			}

			if (ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.UP)
			{
				if (ForceLimitInfo.forceLimitPos.z < LANDPOSITION.z)
				{
				    LANDPOSITION.z = ForceLimitInfo.forceLimitPos.z;
				}
			}
			else if (ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.DOWN)
			{
				if (ForceLimitInfo.forceLimitPos.z > LANDPOSITION.z)
				{
				    LANDPOSITION.z = ForceLimitInfo.forceLimitPos.z;
				}
			}
			else if (ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.NONE)
			{
				LANDPOSITION.z = transform.position.z;
			}

			List<GameObject> collideObstacles;
			// Units in the way are not pushed here; this unit is held to a 0.02 step in the
			// limited direction instead.
			if( GetCollideObstacle(LANDPOSITION, new GameObject[]{gameObject}, out collideObstacles) )
		    {
		        foreach(GameObject obstacle in collideObstacles)
		        {

		            PlayerController obstacle_controller = obstacle.GetComponent<PlayerController>();
		            // Dead units and units playing a skill neither block nor get pushed.
		            if( obstacle_controller == null || obstacle_controller.IsDead || obstacle_controller.IsPlayingSkill)
		                continue;

					// When an obstacle sits on the limited side, the landing coordinate becomes a
					// 0.02 step from the current position. Both axes are checked for that
					// obstacle, and the scan stops at the first obstacle that triggers.
					bool antiLoop = false;
					if (ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.LEFT)
					{
						if (obstacle_controller.transform.position.x < transform.position.x)
						{
						    LANDPOSITION.x = transform.position.x - 0.02f;
						    antiLoop = true;
						}
					}
					else if (ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.RIGHT)
					{
						if (obstacle_controller.transform.position.x > transform.position.x)
						{
						    LANDPOSITION.x = transform.position.x + 0.02f;
						    antiLoop = true;
						}
					}

					if (ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.UP)
					{
						if (obstacle_controller.transform.position.z > transform.position.z)
						{
						    LANDPOSITION.z = transform.position.z + 0.02f;
						    antiLoop = true;
						}
					}
					else if (ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.DOWN)
					{
						if (obstacle_controller.transform.position.z < transform.position.z)
						{
						    LANDPOSITION.z = transform.position.z - 0.02f;
						    antiLoop = true;
						}
					}

					if (antiLoop)
					{
						break;
					} 
	            }
			}
		}
		else
		{
			List<GameObject> collideObstacles;
			// Without a limit this unit keeps its full landing point and passes part of the push
			// on to each unit it overlaps.
			if( GetCollideObstacle(LANDPOSITION, new GameObject[]{gameObject}, out collideObstacles) )
		    {
		        foreach(GameObject obstacle in collideObstacles)
		        {

		            PlayerController obstacle_controller = obstacle.GetComponent<PlayerController>();
		            if( obstacle_controller == null || obstacle_controller.IsDead || obstacle_controller.IsPlayingSkill)
		                continue;
		            // 서로를 밀어준다.
		            Vector3 old_direction = obstacle_controller.LandPosition - LandPosition;
		            Vector3 direction = old_direction.normalized;
		            // Component-wise product of push power, push direction and the direction
		            // between the two units. Example: power (4,0,0), push direction (1,0,0),
		            // separation (0.6,0,0.8) give (2.4,0,0).
		            Vector3 push_power = Vector3.Scale(ForcePushPower, Vector3.Scale(pushedPower.normalized, direction));

		            obstacle_controller.SetPushPower(push_power, false, eForceDirection.Direction_Relative_Back);
		        }
			}
		}
		// Both branches finish by moving through LimitMove to the adjusted landing point.
		LimitMove(LANDPOSITION);
	}

	public float GetAtkSpeed()
	{
		return ModifyAttackSpeed(characterInfo.AtkSpeed);
	}

	/// <summary>
	/// Base version subtracts the full damage and ignores the limit, ID, friend and DoT arguments.
	/// </summary>
	public virtual int ApplyDamage(int _damage, int _LimitDamageValue, long _id, bool _bFriend, bool _bDotDamage, bool _bLimitDamage)
	{
		characterInfo.HP -= _damage;
		return _damage;
	}

	/// <summary>
	/// Base version applies no cap.
	/// </summary>
	public virtual int CheckLimitDamage(int _damage)
	{
		return _damage;
	}
#endregion

#region -------------------------------------- MOVE -----
	/// <summary>
	/// Collision radius on the ground plane, set by MoveInitialize; it stays zero until that runs.
	/// </summary>
	public float move_radius 
	{
		get
		{
			return _move_radius;
		}
	}

	/// <summary>
	/// Non-boss units use the move radius; a boss adds pick_radius_offset with a floor of 0.75,
	/// e.g. 2 + (-1.5) = 0.5 becomes 0.75.
	/// </summary>
	public float pick_radius 
	{
		get
		{
			if (!Boss)
			{
				return _move_radius;
			}

			float _pick_radius = _move_radius + pick_radius_offset;
			return Mathf.Max(0.75f, _pick_radius);
		}
	}

	public bool IsMove 
	{	
		get 
		{
			// Movement is identified by the name of the running state.
			bool bMove = StateName == "MoveTargetPos" || StateName == "GoInside" || StateName == "MoveTargetPosMulti" || StateName == "SkillMove";
			return bMove;
		}
	}

	protected void MoveInitialize()
	{
		// Scales the collider radius by lossyScale, normalised so a uniform scale s multiplies it
		// by s.
		_move_radius = skinCollider.radius * transform.lossyScale.magnitude / Vector3.one.magnitude;
		// Rounded to the nearest quarter with a floor of 0.75: radius 0.4 at scale 2.2 is 0.88, ×4
		// = 3.52 rounds to 4, giving 1.0.
		_move_radius = Mathf.Max(0.75f, Mathf.Round(_move_radius * 4.0f) / 4.0f);
		// Only bosses keep the computed radius; all other units use 1.
		if (!Boss)
		{
			_move_radius = 1f;
		}
	}

	/// <summary>
	/// True in scripted movement states, the same set that turns off steering in MoveFixedUpdate.
	/// </summary>
	public bool ForceMoveState
	{
		get
		{
			bool forceMoveState = false;
			forceMoveState |= StateName == "BackToStart"; 
			forceMoveState |= StateName == "Victory";
			forceMoveState |= StateName == "MoveNextStage";
			forceMoveState |= StateName == "BackToEnd";
			forceMoveState |= StateName == "FirstGoInside";

			return forceMoveState;
		}
	}

	/// <summary>
	/// Advances the unit one physics step while bMoveState is set by MoveTargetPosMulti. The step
	/// length comes from animator root motion, and its direction points at the flattened
	/// moveTargetPos.
	/// </summary>
	private void MoveFixedUpdate()
	{
		bool bResult = true;
		if (bMoveState)
		{
			PlayerController playerController = GetComponent<PlayerController>();
			Vector3 force;
			if (playerController != null)
			{
				force = animator.deltaPosition;
			}
			else
			{
				force = transform.forward * Time.deltaTime;
			}

			Vector3 _moveTargetPos = moveTargetPos;
			_moveTargetPos.y = 0;
			Vector3 direction = Vector3.Normalize(_moveTargetPos - LandPosition);
			Vector3 nextPosition = LandPosition + direction * force.magnitude;

			List<GameObject> collideObjects = null;

			// Scripted movement states skip both steering and the collision stop, so units in
			// those states pass through others.
			bool antiWallDragging = false;
			antiWallDragging |= StateName == "BackToStart"; 
			antiWallDragging |= StateName == "Victory";
			antiWallDragging |= StateName == "MoveNextStage";
			antiWallDragging |= StateName == "BackToEnd";
			antiWallDragging |= StateName == "FirstGoInside";

			// Steering only runs when the straight line to the target crosses another unit's
			// circle; it then reroutes toward the r_line tangent side, with at most 20 reroutes
			// and a 5-unit look-ahead.
			if (!antiWallDragging && CheckIntersectLineCircle(LandPosition, moveTargetPos, move_radius, new[] { gameObject, moveTarget}))
			{
				CheckAllIntersectLineCircle(LandPosition, nextPosition, out nextPosition, new[] {gameObject, moveTarget},
											true, 20, 5f);
			}

			if (bDrawDebugLine)
			{
				Debug.DrawLine(LandPosition, Vector3.Normalize(LandPosition - nextPosition) * 15, Color.cyan);
				Debug.DrawLine(LandPosition, moveTargetPos);
			}

			// The step is taken when the next spot is free, or when the unit already overlaps
			// something, which lets overlapping units separate instead of freezing.
			bool antiLoop = !GetCollideObstacle(nextPosition, new[] { gameObject, moveTarget }, out collideObjects);
			if (!antiLoop)
			{
				antiLoop = GetCollideObstacle(LandPosition, new[] { gameObject, moveTarget }, out collideObjects) == bResult;
			}

			if(antiWallDragging || antiLoop )
			{
		        Vector3 dir = Vector3.Normalize(nextPosition - LandPosition);
		        // Normalising a zero vector yields zero, so this check avoids turning toward a
		        // zero direction.
		        if (0 < dir.magnitude)
					transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), 6f * Time.deltaTime);	// 캐릭터 that 방향에 두개가 동일할때 회전을 피하기 위한 조건
		        LimitMove(nextPosition);
			}
		}
	}

	/// <summary>
	/// Returns tangent directions from start that clear a circle. The tangent angle is
	/// asin(radius/distance) plus 1 degree, e.g. distance 4 and radius 2 give 30° + 1° = 31°. The
	/// ratio must be at most 1, so start has to lie outside or on the circle.
	/// </summary>
	private Vector3 GetOutsideDir(Vector3 start, Vector3 end, Vector3 center, float radius, out Vector3 l_line, out Vector3 r_line)
	{
	    Vector3 outsideDir;
	    Vector3 dir = Vector3.Normalize(center - start);
		Vector3 moveDir = Vector3.Normalize(end - start);
		
		float distance = Vector3.Distance(center, start);
		float angle = Mathf.Asin(radius / distance) / Mathf.PI * 180f;
		
		// l_line is the direction to the center turned about the up axis by the tangent angle.
		l_line = Quaternion.AngleAxis(angle+1, Vector3.up) * dir;
		outsideDir = l_line;
	
		float dotProductResult1 = Mathf.Acos(Vector3.Dot(outsideDir, dir));
		float dotProductResult2 = Mathf.Acos(Vector3.Dot(outsideDir, moveDir));

		// r_line mirrors l_line across the direction to the center by turning it back twice its
		// angle, e.g. +31° becomes -31°.
		r_line = Quaternion.AngleAxis(dotProductResult1 / Mathf.PI * 180f * -2f, Vector3.up) * outsideDir;
		// r_line is returned when l_line is farther from the move direction than from the center
		// direction.
		if (dotProductResult2 > dotProductResult1)
		{
		    outsideDir = r_line;
		}

	    return outsideDir;
	}

	/// <summary>
	/// Solves |start + t·(end − start) − center|² = radius² for t. A negative discriminant means
	/// the line misses; otherwise a root between 0 and 1 means the segment crosses the circle.
	/// Example: segment (0,0,0)→(10,0,0), center (5,0,1), radius 2 gives a = 100, b = -100, c = 22,
	/// roots 0.327 and 0.673, so true. A segment wholly inside the circle has both roots outside
	/// 0..1 and returns false.
	/// </summary>
	private bool CheckIntersectLineCircle(Vector3 start, Vector3 end, Vector3 center, float radius)
	{
		Vector3 vLine = end - start;
		Vector3 vCenter = start - center;

		float fDist_1 = Vector3.Dot(vLine, vLine);
		float fDist_2 = 2 * Vector3.Dot(vCenter, vLine);
		float fDist_3 = Vector3.Dot(vCenter, vCenter) - radius * radius;

		float fDist_f = fDist_2 * fDist_2 - 4 * fDist_1 * fDist_3;

		if (fDist_f < 0)
		{
			return false;
		}
		
		fDist_f = Mathf.Sqrt(fDist_f);
		
		float fT_s = (-fDist_2 - fDist_f) / (2 * fDist_1);
		float fT_e = (-fDist_2 + fDist_f) / (2 * fDist_1);

		if (fT_s >= 0 && fT_s <= 1.0f)
		{
			return true;
		}
		if (fT_e >= 0 && fT_e <= 1.0f)
		{
			return true;
		}		

		return false;
	}

	/// <summary>
	/// Appends to obstacles without clearing it, so callers pass an empty list. Entries without a
	/// PlayerController, with HP at or below zero, flagged ignore_obstacle, or listed in
	/// ignore_objects are left out.
	/// </summary>
	public static void GetObstaclesByTags(string[] NameTags, GameObject[] ignore_objects, List<GameObject> obstacles)
	{
		for (int Tag = 0; Tag < NameTags.Length; ++Tag)
		{
			foreach (GameObject obstacle in UtilFunctions.GetPlayers(NameTags[Tag]))
			{
				if (obstacle == null || obstacle.GetComponent<PlayerController>() == null)
				{
					continue;
				}
				{
					bool ignored = false;
					if (obstacle.GetComponent<PlayerController>().characterInfo.HP <= 0 || obstacle.GetComponent<PlayerController>().ignore_obstacle)
					{
					    continue;
					}
					foreach (GameObject obj in ignore_objects)
					{
					    if (obj == obstacle)
					    {
					        ignored = true;
					        break;
					    }
					}
					if (!ignored)
					{
						obstacles.Add(obstacle);
					}
				}
			}
		}
	}

	/// <summary>
	/// True at the first unit whose circle, widened by the given radius, crosses the segment.
	/// </summary>
	private bool CheckIntersectLineCircle(Vector3 start, Vector3 end, float radius, GameObject[] ignore_obstacle)
	{
		List<GameObject> obstacles = new List<GameObject>();

		GetObstaclesByTags(new[] { "Player", "Monster" }, ignore_obstacle, obstacles);

		foreach (var obstacle in obstacles)
		{
			var script = obstacle.GetComponent<PlayerController>();
			if (CheckIntersectLineCircle(start, end, script.LandPosition, script.move_radius + radius))
			{
				return true;
			}
		}

		return false;
	}

	//충돌되는 오브젝트 리스트를 반환한다.
	public bool GetCollideObstacle(Vector3 position, GameObject[] ignore_objects, out List<GameObject> outCollideObstacles, float radiusScale = 1.0f)
	{	
		// With IsTestCollide set, nothing ever collides.
		if (IsTestCollide)
		{
		    outCollideObstacles = new List<GameObject>();
		    return false;
		}
		// The result is a member list reused on every call, so its contents change the next time
		// this is called; callers must finish with it first.
		GetCollideObstacle_collideObstacles.Clear();
		GetCollideObstacle_obstacles.Clear();

		GetObstaclesByTags(new[] { "Player", "Monster" }, ignore_objects, GetCollideObstacle_obstacles);
		for (int i = 0; i < GetCollideObstacle_obstacles.Count; ++i)
		{
		    GameObject curObstacle = GetCollideObstacle_obstacles[i];
		    PlayerController curController = curObstacle.GetComponent<PlayerController>();
			// Touching counts as colliding, since the test is distance ≤ the radius sum times
			// radiusScale.
			float dist = (move_radius + curController.move_radius) * radiusScale;
			if (Vector3.Distance(curController.LandPosition, position) <= dist)
		    {
		        GetCollideObstacle_collideObstacles.Add(curObstacle);
		    }
		}
	    outCollideObstacles = GetCollideObstacle_collideObstacles;
		return outCollideObstacles.Count > 0;
	}

	//진행하다가 선분과 캐릭터가 충돌할때 외각을 따라 도는 방향으로 목적지를 보정한다.
	private bool CheckAllIntersectLineCircle(Vector3 Start, Vector3 moveDest, out Vector3 newMoveTarget, GameObject[] ignore_objects,
												bool bLeft, int recursiveCount, float max_calculate_range = 5.0f)
	{
		// Reroutes moveDest around units crossing a short probe segment, recursing until the probe
		// is clear or recursiveCount reaches 0. The answer is in newMoveTarget, and the return
		// value is false on every path.
		if (IsTestCollide)
		{
			newMoveTarget = moveDest;
			return false;
		}

		List<GameObject> obstacles = new List<GameObject>(20);

		GetObstaclesByTags(new [] { "Monster", "Player" }, ignore_objects, obstacles);

		float max_range = max_calculate_range;

		// The probe is never longer than the distance to moveTargetPos, e.g. 3 when the target is
		// 3 away, even though moveDest may be farther.
		if ((moveTargetPos - Start).magnitude < max_range)
		{
			max_range = (moveTargetPos - Start).magnitude;
		}

		var dir = Vector3.Normalize(moveDest - Start);
		var s = Start;
		var e = s + dir * max_range;
		List<GameObject> collideObstacles = new List<GameObject>();

		foreach (var _ in obstacles)
		{
			var script = _.GetComponent<PlayerController>();
			var _radius = _.GetComponent<PlayerController>().move_radius;

			if (CheckIntersectLineCircle(s, e, script.LandPosition, _radius + move_radius))
			{
				collideObstacles.Add(_);
			}
		}

		// With no crossing, or no reroutes left, the destination stays as given.
		newMoveTarget = moveDest;
		if (collideObstacles.Count > 0 && recursiveCount > 0)
		{
			float maxAngle = 0;
			var CorrectedDir = dir;

			foreach (var _ in collideObstacles)
			{
				var script = _.GetComponent<PlayerController>();
				var _radius = script.move_radius;
				Vector3 l_line, r_line;
				GetOutsideDir(s, e, script.LandPosition, _radius + move_radius, out l_line, out r_line);
				
				// bLeft selects r_line for every obstacle, otherwise l_line.
				var newDir = bLeft ? r_line : l_line;
				var angle = Mathf.Acos(Vector3.Dot(Vector3.Normalize(e-s), newDir));
				
				// maxAngle starts at 0 and the test is inclusive, so the first obstacle's tangent
				// is always taken. After that, the tangent turning farthest from the probe wins,
				// so the new path clears the widest blocker.
				if(maxAngle <= angle)
				{
					CorrectedDir = newDir;
					maxAngle = angle;
				}
			}
			// The rerouted destination keeps the original distance from Start, only its direction
			// changes.
			newMoveTarget = Start + CorrectedDir * Vector3.Distance(moveDest, Start);
			recursiveCount--;
			return CheckAllIntersectLineCircle(Start, newMoveTarget, out newMoveTarget, ignore_objects,
												bLeft, recursiveCount, 5f);
		}

		return false;
	}

	/// <summary>
	/// Lists the units whose circles overlap point, and sets newDest to point moved toward one of
	/// those units by the sum of both radii. Returns false with newDest at zero when nothing
	/// overlaps.
	/// </summary>
	private bool CheckPointForCircles(Vector3 point, GameObject[] ignoreObjects, out Vector3 newDest, out List<GameObject> collisions)
	{
		List<GameObject> obstacles = new List<GameObject>();
		if (IsTestCollide)
		{
			newDest = point;
			collisions = new List<GameObject>();
			return false;
		}
		GetObstaclesByTags(new [] { "Player", "Monster" }, ignoreObjects, obstacles);

		float bestDist = 0;
		GameObject resultObstacle = null;
		newDest = Vector3.zero;
		collisions = new List<GameObject>();

		foreach (var _ in obstacles)
		{
			var script = _.GetComponent<PlayerController>();
			if (script != null && Vector3.Distance(script.LandPosition, point) <= script.move_radius + move_radius)
			{
				var destination = point + Vector3.Normalize(script.LandPosition - point) * (script.move_radius + move_radius);
				var dist = Vector3.Distance(destination, point);

				if (dist > bestDist)
				{
					resultObstacle = _;
					newDest = destination;
					collisions.Add(resultObstacle);
				}
			}
		}

		return resultObstacle != null;
	}
#endregion

#region -------------------------------------- FINITE STATE -----
	public virtual IEnumerator MoveTarget(GameObject Target, bool bRetainDirection = false)
	{
		// Clears stay mode before heading off; with no target the AI chooses its next state right
		// away.
		StayMode = false;

		moveTarget = Target;
		if(Target)
		{
			SetState(MoveTargetPos(Target.transform.position, bRetainDirection));
		}
		else
		{
			SetState(DoNextAI());
		}
		yield return null;
	}

	/// <summary>
	/// When Dest overlaps other units, it is replaced by the spot on the overlapped unit's ring, on
	/// the side facing this unit, that lies nearest to this unit. Example: obstacle at (5,0,0),
	/// both radii 1, this unit at the origin gives (3,0,0).
	/// </summary>
	protected virtual Vector3 RefreshReachedDestTarget(Vector3 Dest)
	{
		if (IsTestCollide)
		{
		    return Dest;
		}
		Vector3 destination = Dest;
		List<GameObject> collisions;
		Vector3 newDest;
		if(CheckPointForCircles(Dest, new[] { gameObject, moveTarget } ,out newDest, out collisions))
		{
			float dist = float.MaxValue;
			foreach (var collision in collisions)
			{
				Vector3 dest = collision.GetComponent<PlayerController>().LandPosition;
				Vector3 dir = Vector3.Normalize(LandPosition - collision.GetComponent<PlayerController>().LandPosition);
				dest = dest + dir * (collision.GetComponent<PlayerController>().move_radius + move_radius);
				if (dist > Vector3.Distance(LandPosition, dest))
				{
					dist = Vector3.Distance(LandPosition, dest);
					destination = dest;
				}
			}
		}
		
		return destination;
	}

	/// <summary>
	/// With a moveTarget the reach distance is both radii plus range, e.g. 1 + 1 + 2 = 4; without
	/// one it is range alone.
	/// </summary>
	protected virtual bool ReachedDestTarget(Vector3 Dest, float range)
	{
		if (moveTarget != null)
		{
			PlayerController target = moveTarget.GetComponent<PlayerController>();
			if (Vector3.Distance(LandPosition, Dest) <= target.move_radius + move_radius + range)
			{
				return true;
			}
		}
		else
		{
			if (Vector3.Distance(LandPosition, Dest) <= range)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Walks through the waypoints in order. Setting bMoveState lets MoveFixedUpdate do the actual
	/// moving while this coroutine only updates moveTargetPos and checks arrival. An empty array
	/// ends at once, and each waypoint loop has no timeout.
	/// </summary>
	IEnumerator MoveTargetPosMulti(Vector3[] Targets)
	{
		bMoveState = true;
		animator.SetBool(ID_Move, true);
		// 해당 상태로 진행 중에는 트랜지션을 타지 않기 위해 강제로 지정시킨다.

		animator.Play("Run", 0);
		foreach (Vector3 target in Targets)
		{
		    moveTargetPos = target;
		    Debug.DrawLine(transform.position, target, Color.red, 2f);

		    while (true)
		    {
		        // The destination is corrected before yielding, so the next physics step steers
		        // toward a free spot.
		        moveTargetPos = RefreshReachedDestTarget(moveTargetPos);
		        moveTargetPos.y = 0;
		        yield return new WaitForFixedUpdate();
		        // With a move target the unit stops within attack range of it; otherwise it must
		        // come within 0.1 of the waypoint.
		        if (ReachedDestTarget(moveTargetPos,
		                (moveTarget != null) ? characterInfo.AtkRange : 0.1f)) break;
		    }
		}
		// Stopping the move flags here ends MoveFixedUpdate's movement before the next state is
		// chosen.
		animator.SetBool(ID_Move, false);
		bMoveState = false;
		if (moveTarget != null)
		{
			SelectTarget(moveTarget, true);
		}
		else
		{
			SetState(DoNextAI());
		}

		yield return null;
	}
#endregion
}
