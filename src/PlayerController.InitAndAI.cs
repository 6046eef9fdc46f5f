/*
 * Sets up a battle character and then drives its behaviour as a chain of coroutine states. Unity
 * runs the coroutine Start, which calls Initialize inside a try block and then hands off to AI().
 * Initialize works out aggro from the job and adjusts the capsule collider. It also finds the
 * Battle object, applies leader or party buffs and one passive, spawns a HUD marker, places and
 * turns the character, picks its first state and registers it for movement and battle reports.
 * Each state coroutine passes control to the next through SetState, most often to DoNextAI.
 * DoNextAI checks status effects, queued moves and pending returns, then runs SetNextAI to choose
 * between attacking, moving and waiting. Move commands that arrive while CanMove is false are
 * stored in reserved fields, and DoNextAI replays them later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CuteSouls;
using System;

public partial class PlayerController : MonoBehaviour
{
	#region Initialize
	/// <summary>
	/// Runs once, from Start, before the AI loop. Most later steps depend on the battleScript found
	/// here. Without a "battleObject" in the scene, the buff, floor-condition, placement and report
	/// steps are skipped, and the first state falls back to Idle.
	/// </summary>
	protected virtual void Initialize()
	{		
		StayMode = false;
		// Aggro is a fixed weight for each job, and any job not listed gets 1.
		switch (characterInfo.Job)
		{
		case CSDataLibrary.JOB_TYPE.Boss:
			AggroValue = 7;
			break;
		case CSDataLibrary.JOB_TYPE.Tanker:
			AggroValue = 7;
			break;
		case CSDataLibrary.JOB_TYPE.Melee:
			AggroValue = 6;
			break;
		case CSDataLibrary.JOB_TYPE.Ranged:
			AggroValue = 5;
			break;
		case CSDataLibrary.JOB_TYPE.Support:
			AggroValue = 4;
			break;
		case CSDataLibrary.JOB_TYPE.Healer:
			AggroValue = 3;
			break;
		default:
			AggroValue = 1;
			break;
		}

		// Drops the last digit of the character number before comparing it. For example, 183101
		// and 183109 both become "18310" and get the same flag.
		string noStr = characterInfo.No.ToString();
		int length = noStr.Length;
		noStr = noStr.Substring(0, length-1);
		if( noStr.Equals("18310") ) //초코릿몬으로 특정
		{
			heroSpecialInfo = 1;	//특정 몬스터 이벤트에 대한 플래그.
		}
		else if( noStr.Equals("70220") )//초코릿 펫으로 특정
		{
			heroSpecialInfo = 2;//특정 몬스터 이벤트에 대한 플래그.
		}
		skills = GetComponents<Skill>();

		animator = GetComponent<Animator>();
		if( animator )
		{
			animator.logWarnings = false;
		}
		
		skinCollider = GetComponent<CapsuleCollider>();
		// Top of the capsule in world height plus 0.7, scaled by the lossy Y scale. For example,
		// center.y 1, height 2 and scale 1 give (1+1+0.7)*1 = 2.7.
		skinHeight = (skinCollider.center.y+skinCollider.height/2+0.7f)*transform.lossyScale.y;
		
		// Height of the lower hemisphere's centre. When it is positive, the capsule is stretched
		// downward while its top stays put. For example, center.y 1.5, height 2 and radius 0.5
		// give minHeight 1. The result is height 3 and center.y 1, so the bottom moves from 0.5 to
		// -0.5 and the top stays at 2.5.
		float minHeight = skinCollider.center.y - skinCollider.height/2 + skinCollider.radius;
		if( 0.0f < minHeight )
		{
			skinCollider.height += minHeight;
			skinCollider.center = (skinCollider.center -Vector3.up*minHeight/2);
		}

		SkillReserved = false;		
		// Scans every GameObject in the scene. If several are named "battleObject", the last one
		// found wins. If none is found, battleScript keeps its earlier value.
		foreach( GameObject obj in FindObjectsOfType<GameObject>() )
		{
			if( obj.name == "battleObject" && obj )
			{
				battleScript = obj.GetComponent<Battle>();
			}
		}

		// Ally list: a Player-tagged character with a battle searches by the Player tag. In
		// ARENA_OFFENSE the list comes from Battle's own Players or Monsters arrays, chosen by
		// this character's tag. When the list is still empty, it falls back to GetPlayers(tag).
		GameObject[] Players = battleScript && CompareTag ("Player")?  GameObject.FindGameObjectsWithTag("Player"):null;
		EnterBattleInfo Info = UtilFunctions.GetBattleInfo();
		if( battleScript && Info && (Info.world == WORLD_TYPE.ARENA_OFFENSE))
		{
			Players = battleScript && CompareTag ("Player")? battleScript.Players : battleScript.Monsters;
		}

		if( Players == null || Players.Length == 0 )
		{
			Players = UtilFunctions.GetPlayers(tag);
		}

		// leaderApplied lets this block run only once per controller, so a second call to
		// Initialize cannot stack buffs again.
		if (battleScript != null && !battleScript.LEVEL_ENDED && !leaderApplied)
		{
			if( !summon_NoLeaderBuff)
			{
				// Clears modifiers first, so that only buffs from this pass remain afterwards.
				modifiers.Clear ();

				// A world boss party member takes the buff stored under its party index, but only
				// when both the job flags and the property flags match.
				if( Info.world == WORLD_TYPE.WORLDBOSS && 0 < characterInfo.partyIndex )
				{
					if( Info != null && Info.partyBuffInfo != null )
					{
						if( Info.partyBuffInfo.ContainsKey( characterInfo.partyIndex ) )
						{
							EnterBattleInfo.PartyBuffInfo partyBuffInfo = Info.partyBuffInfo[characterInfo.partyIndex];
							if( LeaderScript.IsJobCheck( characterInfo.Job, partyBuffInfo.JobFlags ) && LeaderScript.IsPropertyCheck( characterInfo.Type, partyBuffInfo.PropertyFlags ) )
							{
								LeaderScript.ApplyLeaderSkillInfo info = new LeaderScript.ApplyLeaderSkillInfo();
								LeaderScript.ApplyLeaderBuff( this, info, partyBuffInfo.Type, partyBuffInfo.Amount );
								info.Apply(this);
							}
						}
					}
				}
				else
				{
					// Gathers every enabled LeaderScript on living allies flagged as Leader. All
					// of them write into one shared ApplyLeaderSkillInfo, which is applied to this
					// character once at the end.
					List<LeaderScript> leaders = new List<LeaderScript>();
					foreach (var player in Players)
					{
						if (player == null)
						{
							continue;
						}
						PlayerController controller = player.GetComponent<PlayerController>();
						if (controller != null && controller.IsDead == false && controller.Leader == true)
						{
							LeaderScript[] ls = controller.GetComponents<LeaderScript>();
							foreach (var l in ls)
							{
								if (l && l.enabled)
								{
									leaders.Add(l);
								}
							}
						}
					}

					if (0 < leaders.Count)
					{
						LeaderScript.ApplyLeaderSkillInfo info = new LeaderScript.ApplyLeaderSkillInfo();
						foreach (LeaderScript l in leaders)
						{
							l.Apply(this, info, Info.world);
						}
						info.Apply(this);
					}
				}
			}


			// Only the first enabled PassiveScript is initialised. It receives the party index in
			// world boss mode and 0 otherwise.
			PassiveScript passive = null;
			PassiveScript[] passives = GetComponents<PassiveScript>();
			for (int i = 0; i < passives.Length; i++)
			{
				if (passives[i].enabled)
				{
					passive = passives[i];
					break;
				}
			}
			if (passive && passive.enabled == true)
			{
				if( Info.world == WORLD_TYPE.WORLDBOSS && 0 < characterInfo.partyIndex)
				{
					passive.Initialize(characterInfo.partyIndex);
				}
				else
				{	
					passive.Initialize(0);
				}
			}
			
			leaderApplied = true;
			
			// Summoned heroes are kept out of the hero stats.
			if( !summon_Hero )
			{
				PlatformScript.AddHeroStat(tag, Info.world, characterInfo);		
			}
		}
		
		MoveInitialize();
		animSpeed = 1.0f;
		hud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		// The marker is created only once, because it is skipped while Marker is set. Allies use
		// the ally prefab, or its beyond variant. For monsters the enemy prefab is chosen first,
		// then its beyond variant, then the boss prefab. Finally, the elite prefab overrides all
		// of these for a non-boss that has an AI_Base. An AI_Base with DisableMarker set removes
		// the marker entirely.
		if (hud != null && Marker == null)
		{
			GameObject markerPrefab = hud.allyMarkerPrefab;
			bool bBeyond = this.bBeyond;
			if (bBeyond && hud.allyMarkerPrefab_beyond)
			{
				markerPrefab = hud.allyMarkerPrefab_beyond;
			}
			if (tag == "Monster")
			{
				markerPrefab = hud.enemyMarkerPrefab;
				if (bBeyond && hud.enemyMarkerPrefab_beyond)
				{
					markerPrefab = hud.enemyMarkerPrefab_beyond;
				}
				if(Boss && hud.bossMarkerPrefab)
				{
					markerPrefab = hud.bossMarkerPrefab;
				}
				if(!Boss &&  GetComponent<AI_Base>() != null && hud.eliteEnemyMarkerPrefab)
				{
					markerPrefab = hud.eliteEnemyMarkerPrefab;
				}
			}

			AI_Base ai = this.GetComponent<AI_Base>();
			if( ai != null && ai.DisableMarker == true )
			{
				markerPrefab = null;
			}
			
			if (markerPrefab != null)
			{
				Marker = Instantiate(markerPrefab) as GameObject;
				Marker.transform.parent = transform;
				Marker.transform.localPosition = markerPrefab.transform.localPosition;
				Marker.transform.localRotation = markerPrefab.transform.localRotation;
				// The marker's scale follows move_radius, and particle start size follows twice
				// move_radius. For example, move_radius 1.5 multiplies the start size by 3.
				Marker.transform.localScale = markerPrefab.transform.localScale*move_radius;
				Marker.name = "Marker";
				ParticleSystem[] Markerss = Marker.GetComponents<ParticleSystem>();
				foreach( ParticleSystem ps in Markerss )
				{
					ps.startSize*=move_radius*2;
				}
			}

			// The floor condition is applied for every value except WORLDBOSS_NONE, which is cast
			// to the BATTLE_FLOOR_CONDITION type for the comparison.
			if( battleScript && battleScript.eFloorCondition != (BATTLE_FLOOR_CONDITION)FLOOR_CONDITION.WORLDBOSS_NONE )
			{
				SetFloorCondition( battleScript.eFloorCondition );
			}

			if( hud )
			{
				hud.OnNewCharacter(this);
			}
		}
		
		// Before play starts, a player's spot is looked up in player_placemap under PLACE_INDEX+1,
		// so index 0 reads key 1. Monsters use arena_placemap, and only in arena mode. When the
		// key is missing, the position is left unchanged.
		if ( tag == "Player" && battleScript != null && (!battleScript.IsPlaying) && battleScript.player_placemap.ContainsKey( characterInfo.PLACE_INDEX+1 ) )
		{//player_placemap[C_data.index+1].position 가져오기.
			transform.position = battleScript.player_placemap[characterInfo.PLACE_INDEX+1].position;
		}

		if ( tag == "Monster" && battleScript != null && (!battleScript.IsPlaying) && battleScript.ArenaMode && battleScript.arena_placemap.ContainsKey( characterInfo.PLACE_INDEX+1 ) )
		{//arena_placemap[C_data.index+1].position 가져오기.
			transform.position = battleScript.arena_placemap[characterInfo.PLACE_INDEX+1].position;
		}		
		// StartPosition is recorded after placement but before the backward offset below.
		// Walking-in players therefore begin 2 units behind it.
		StartPosition = transform.position;

		// With battle info present and no side view, players face 0° (+Z). In other cases they
		// face 90°, which turns forward (0,0,1) into (1,0,0). In arena mode monsters face -90°,
		// and otherwise they keep their current rotation.
		if (tag == "Player")
		{
			if (battleScript != null && battleScript.BATTLE_INFO != null && !battleScript.bSideView)
				StartRotation = Quaternion.AngleAxis(0.0f, Vector3.up);
			else
				StartRotation = Quaternion.AngleAxis(90.0f, Vector3.up);			
		}
		else if (tag == "Monster")
		{
			if (battleScript != null && battleScript.ArenaMode)
				StartRotation = Quaternion.AngleAxis(-90.0f, Vector3.up);
			else
				StartRotation = transform.rotation;
		}
		else
		{
			StartRotation = transform.rotation;
		}
		SetRotation(StartRotation);

		// Chooses the first state. A TestCenter on the battle object gives WaitMyTurn. A normal
		// battle without ignoreStartPosition makes players step back and walk in, while all other
		// characters wait in WaitAllReady. Every other case gives Idle.
		if( battleScript && battleScript.gameObject.GetComponent<TestCenter>() )
		{
			SetState(WaitMyTurn());
		}
		else if( battleScript && !battleScript.TestGame && !ignoreStartPosition)
		{
			if( tag == "Player" && battleScript )
			{
				if( global::Battle.Zone == 1)
				{
					// The offset is 2 units backward along StartRotation. At 90°, (0,0,-2) becomes
					// (-2,0,0).
					transform.position = transform.position + (StartRotation*(new Vector3(0, 0, -2)));
				}
				else
				{
					transform.position = transform.position + (StartRotation*(new Vector3(0, 0, -2)));
				}
				SetState(BackToStart());

				// Each skill is either cancelled, if it is playing, or stopped, so nothing carries
				// over into the walk-in. DontRequireReceiver lets components that have no such
				// handler ignore the message.
				if( skills != null )
				{
					for (int i = 0; i < skills.Length; i++)
					{
						if( skills[i].IsPlaying )
						{
							skills[i].SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);
						}
						else
						{
							skills[i].SendMessage("OnSkillStop", SendMessageOptions.DontRequireReceiver);
						}
					}
				}

				// Marks this player as still walking in. WaitAllReady on other characters polls
				// this flag.
				bStartWalking = true;
			}
			else
			{
				SetState(WaitAllReady());
			}
		}
		else
		{
			SetState(Idle());
		}

		if (battleScript != null)
		{
			moveManager = battleScript.GetComponent<MoveManager>();
			if (moveManager != null)
			{
				moveManager.RegistMoveActor(this);
			}
		}
			
		bBackToEndComplete = false;
		bReserveBackToEnd = false;

		if (battleScript != null)
		{
			if (tag == "Player" && battleScript.BATTLE_INFO != null && battleScript.BATTLE_INFO.Act == 0 && battleScript.BATTLE_INFO.world == WORLD_TYPE.TUTORIAL)
			{
				bTutorialUndead = true;
			}

			// A non-zero OwenrReportID is reused. Otherwise a player reports under its own Id, and
			// a monster takes Battle.mobCreateID lowered by one, so each new monster gets a value
			// one below the last. Both are then added to the report table, with true for players
			// and false for monsters.
			if (tag == "Player")
			{
				if( characterInfo.OwenrReportID != 0 )
				{
					MyReportID = characterInfo.OwenrReportID;
				}
				else
				{
					MyReportID = characterInfo.Id;
					
					ReportIDInfo key = new ReportIDInfo( characterInfo.Id, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero );
					BattleReportTableScript.Instance().AddData(key, characterInfo, true );
				}
			}
			else
			{				
				if( characterInfo.OwenrReportID != 0 )
				{
					MyReportID = characterInfo.OwenrReportID;
				}
				else
				{
					MyReportID = Battle.mobCreateID = (Battle.mobCreateID-1);
					
					ReportIDInfo key = new ReportIDInfo( MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero );
					BattleReportTableScript.Instance().AddData(key, characterInfo, false );
					
				}				
			}
			
			// In zone 1, outside the guild raid and guild practice worlds, both RemoveActiveBuff
			// calls run and HP is restored to its maximum.
			if( battleScript != null && battleScript.BATTLE_INFO != null && Battle.Zone == 1 )
			{
				if ( battleScript.BATTLE_INFO.world != WORLD_TYPE.GUILDRAID
					&& battleScript.BATTLE_INFO.world != WORLD_TYPE.GUILDPRACTICE
					&& battleScript.BATTLE_INFO.world != WORLD_TYPE.GUILDPRACTICE_CONTINUE )
				{
					RemoveActiveBuff(true, 100);
					RemoveActiveBuff(false, 100);
					characterInfo.HP = characterInfo.HPMaximum;
				}
			}
		}

		curAttackCountMotion = -1;	
		// Rounds to the nearest whole number, for example 2.6 becomes 3. Mathf.Round sends exact
		// halves to the even number, so 2.5 becomes 2.
		attackCountMotion = Mathf.Round(attackCountMotion);

		bInit=true;
		
		ResetBackToEndTime();
		if( skills != null )
		{
			if( battleScript != null && battleScript.BATTLE_INFO != null )
			{
				// For the listed character numbers only, each skill whose ChangeWorld applies to
				// the current world switches to its world-specific data.
				if( characterInfo.No == 701403 || characterInfo.No == 89204  || characterInfo.No == 702203 || characterInfo.No == 118404 || characterInfo.No == 87404  || characterInfo.No == 703303  || characterInfo.No == 704103 || characterInfo.No == 181304 )
				{
					for (int i = 0; i < skills.Length; i++)
					{
						if( AddStatus_WorldType.IsApplyWorld(skills[i].ChangeWorld, battleScript.BATTLE_INFO.world) )
						{
							skills[i].ApplyWorldTypeSkillData();
						}						
					}
				}
			}
		}
		
		if( battleScript != null && !summon_Hero)
		{
			// In these worlds the maximum HP is registered with the battle under PLACE_INDEX. The
			// enemy flag is false for players and true for every other tag.
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE
				|| battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA
				|| battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE
				)
			{
				if( tag == "Player" )
				{
					battleScript.SetBattleHP(false, characterInfo.PLACE_INDEX, characterInfo.HPMaximum );//SetBattleHP( bool bEnemy, int nIndex, int nHpMax )
				}
				else
				{
					battleScript.SetBattleHP(true, characterInfo.PLACE_INDEX, characterInfo.HPMaximum );//SetBattleHP( bool bEnemy, int nIndex, int nHpMax )
				}
			}
		}
	}
	
	/// <summary>
	/// Waits 1 AI second, then waits until the animator reaches "Idle". float.MaxValue means there
	/// is in effect no timeout. Control then passes to DoNextAI.
	/// </summary>
	protected virtual IEnumerator Idle()
	{		
		yield return WaitForAISeconds(1);
		yield return WaitForAnimState("Idle", float.MaxValue);		
		SetState(DoNextAI());
		yield return null;
	}
	
	/// <summary>
	/// Unity runs an IEnumerator Start as a coroutine and iterates the AI() enumerator returned
	/// here. An exception from Initialize is logged, and AI still starts even if setup stopped
	/// partway.
	/// </summary>
	protected virtual IEnumerator Start()
	{
		try
		{			
			Initialize();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
		return AI();
	}

	public IEnumerator WaitAllReady()
	{
		// The list of players is read once, so players added later are not waited for.
		GameObject[] Players = global::UtilFunctions.GetPlayers("Player");
		while(true)
		{
			yield return new WaitForFixedUpdate();
			// Nothing is checked until the main camera's intro has finished.
			if (Camera.main)
			{
				var camCtrl = Camera.main.GetComponent<CameraController>();
				if (camCtrl && !camCtrl.IntroCameraComplete)
					continue;
			}

			// The wait ends when no living player still has bStartWalking set. Null entries,
			// entries without a controller and dead entries are skipped.
			bool bAllReady = true;
			foreach (var player in Players)
			{
				if (player == null)
				{
					continue;
				}
				PlayerController PC = player.GetComponent<PlayerController>();
				if( PC == null )
					continue;

				if( PC.IsDead )
				{
					continue;
				}
				else if( PC.bStartWalking == true )
				{
					bAllReady = false;
					break;
				}
			}
			if (bAllReady)
				break;
		}
		// In arena mode, both Player and Monster tags go to DoNextAI. Outside arena mode only
		// players do, and every other tag goes to FirstGoInside.
		if( battleScript && battleScript.ArenaMode )
		{
			if(tag == "Player" || tag == "Monster")
			{
				SetState(DoNextAI());
			}
			else
			{
				SetState(FirstGoInside());
			}
		}
		else
		{			
			if( tag == "Player" )
			{
				SetState(DoNextAI());			
			}
			else
			{
				SetState(FirstGoInside());
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Turns toward StartRotation. While the Victory flag is set, it waits for Idle and then starts
	/// itself again, so it loops until the flag clears.
	/// </summary>
	public IEnumerator WaitMyTurn()
	{
		SetDesiredRotation(StartRotation);

		if (animator.GetBool(ID_Victory))
		{
			yield return WaitForAnimState("Idle",float.MaxValue);
			SetState(WaitMyTurn());
		}
		else
		{
			// Only waves after the first get a 1 AI second pause before the AI starts.
			if( !battleScript.IsFirstWave )
			{
				yield return WaitForAISeconds(1);
			}
			
			SetState(DoNextAI());
		}		
		yield return null;	
	}
	#endregion Initialize
	#region Control	
	/// <summary>
	/// Move commands use this check to decide between running at once and being queued for
	/// DoNextAI. It blocks movement during scripted states, disabling statuses, Hold, fear, hits,
	/// jam escape, a pending return, or when bAbleMove is false.
	/// </summary>
	protected virtual bool CanMove()
	{
		if (	StateName == "ReadyToWave"
		     || StateName == "BackToStart"
		     || StateName == "BackToEnd"
		     || StateName == "WaitAllReady"
		     || IsPreventMove
		     || IsPlayingSkill 
		     || (Status[Skill.EffectType.Hold].isActive || IsFear || StateName == "Hit" || StateName == "EscapeJam")
			  || bReserveBackToEnd
			      || !bAbleMove)
		{
			return false;
		}
		
		return true;
	}
	
	public void SelectTargetPosMulti(Vector3[] Targets, GameObject Target)
	{
		if (!CanMove())
		{
			// The points and target are stored, and DoNextAI replays them through
			// bReservedMoveMulti once movement is allowed.
			bReservedMoveMulti = true;
			ReservedMoveMulti = Targets;
			ReservedMoveTarget = Target;
			return;
		}
		
		bReservedMoveMulti = false;
		selectedTarget = Target;
		moveTarget = Target;
		SetState(MoveTargetPosMulti(Targets));
	}
	
	/// <summary>
	/// Setting StayMode also records Time.time. SetNextAI uses that time to hold the character in
	/// place for 3 seconds.
	/// </summary>
	public bool StayMode
	{
		get { return bStayMode; }
		set 
		{ 
			bStayMode = value;
			StayModeTime = Time.time;
		}
	}
	
	public void SelectTargetPos(Vector3 Target, bool bRetainDirection = false )
	{
		if( bTutorialControl && !bTutorialAllowMove )
			return;
			
		if (!CanMove())
		{
			// ReservedMoveTarget is set to null so that DoNextAI replays this as a move to a
			// position and not to a target.
			bReservedMove = true;
			ReservedMovePos = Target;
			ReservedMoveTarget = null;
			return;
		}
		
		bReservedMove = false;
		selectedTarget = null;
		moveTarget = null;
		SetState(MoveTargetPos(Target, bRetainDirection));

		// Puts the camera into interaction mode, and Invoke ends it one second later through
		// EndInteractionCam.
		Camera.main.SendMessage("StartInteractionMode");
		Invoke("EndInteractionCam",1.0f);
	}

	private void EndInteractionCam()
	{
		Camera.main.SendMessage("EndInteractionMode");
	}
	
	public virtual void SelectTarget(GameObject Target, bool bRetainDirection = false)
	{
		// Under tutorial control, a flag that is off blocks targeting of monsters (attack) or of
		// players (heal).
		if( bTutorialControl )
		{
			if( bTutorialAllowAttack == false && Target.tag == "Monster" )
			{
				return;
			}
			
			if( bTutorialAllowHeal == false && Target.tag == "Player" )
			{
				return;
			}
		}
		
		// The command is queued only when the character can neither move nor attack the target. It
		// is stored with a zero position and a non-null target, so DoNextAI replays it through
		// SelectTarget.
		if (!CanMove() && !CanBeAttack(Target))
		{
			bReservedMove = true;
			ReservedMovePos = Vector3.zero;
			ReservedMoveTarget = Target;
			bReservedRatainDirection = bRetainDirection;
			return;
		}
		
		bReservedMove = false;
		selectedTarget = Target;
		
		if (CanBeAttack(Target))
		{
			// Retargeting the enemy already under attack returns early, so the attack in progress
			// is not restarted.
			if (Target == attackTarget && Attacking)
			{
				return;
			}
			SetState(DoNextAI());
		}
		else
		{
			SetState(MoveTarget(Target, bRetainDirection));
		}
	}		
	
	/// <summary>
	/// Clears the move animation and cancels skills by message before entering the Victory state.
	/// </summary>
	protected void OnVictory(bool bHasNextStage)
	{
		bMoveState = false;
		animator.SetBool(ID_Move, false);
		SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);
		SetState(Victory(bHasNextStage));			
	}	
	#endregion Control	
	#region AI	
	public bool IsPreventMove
	{
		get
		{
			return IsGroggy || IsSleep || IsFrozen || IsStone || IsAirHolding;
		}
	}	
	
	/// <summary>
	/// Stun and Sleep both report false once the character is dead.
	/// </summary>
	public bool IsGroggy
	{
		get
		{
			return Status[Skill.EffectType.Stun].isActive && !IsDead;
		}
	}
	
	public bool IsSleep
	{
		get
		{
			return Status[Skill.EffectType.Sleep].isActive && !IsDead;
		}
	}	
	
	/// <summary>
	/// bWaitMonsterIn is cleared first so that DoNextAI does not come back here. Each fixed update
	/// it looks for a living opponent within 80% of GroundSize from the origin. For example,
	/// GroundSize 10 means within 8 units.
	/// </summary>
	public virtual IEnumerator WaitEnemies()
	{
		bWaitMonsterIn = false;
		while (true)
		{
			GameObject[] enemies = UtilFunctions.GetPlayers(CompareTag("Player")?"Monster":"Player");
			bool bEnemyFound = false;
			foreach (var enemy in enemies)
			{
				PlayerController PC = enemy.GetComponent<PlayerController>();
				if( PC == null )
					continue;

				if( PC.IsDead )
				{
					continue;
				}
				if (enemy.transform.position.magnitude < battleScript.GroundSize*0.8f )
				{
					bEnemyFound = true;
					break;
				}
			}

			if (bEnemyFound)
				break;				
			yield return new WaitForFixedUpdate();
		}
		SetState(DoNextAI());
		yield return null;
	}
	
	/// <summary>
	/// Monsters are always on auto. Summoned heroes follow the battle's auto mode only when
	/// charm-summoned, and otherwise use IsSummonAutoSkill. Every other character follows the
	/// battle's auto mode, and the value is false when there is no battle. The setter ignores its
	/// value.
	/// </summary>
	public bool AutoSkillMode
	{ 
		get
		{
			if( tag == "Monster" )
				return true;

			if( battleScript )
			{
				if( summon_Hero  )
				{
					if( charm_summon_Hero )
					{
						return battleScript.IsAutoMode;
					}
					return IsSummonAutoSkill;
				}				
				else
				{
					return battleScript.IsAutoMode;
				}
				
			}
			else
			{
				return false;
			}
		}		
		set{}
	}

	protected IEnumerator EscapeJam()
	{
		List<GameObject> collideObjects = null;
		bool moveEscape = false;
		// Loops while LandPosition overlaps obstacles within 0.8, with this object excluded from
		// the check.
		while (GetCollideObstacle(LandPosition, new GameObject[]{gameObject}, out collideObjects, 0.8f))
		{
			for (int i=0; i<collideObjects.Count; ++i)
			{
				if (collideObjects[i] == null)
				{
					collideObjects.RemoveAt(i);
					// Setting i to -1 restarts the scan from 0 after ++i, because RemoveAt shifts
					// the later entries down. Null, dead, moving, skill-playing and
					// already-escaping controllers are dropped.
					i=-1;
				}
				else
				{
					PlayerController pc = collideObjects[i].GetComponent<PlayerController>();
					if (pc == null || pc.IsDead || pc.bMoveState || pc.IsPlayingSkill || pc.StateName == "EscapeJam")
					{
						collideObjects.RemoveAt(i);
						i=-1;
					}
				}
			}
			
			if (0 < collideObjects.Count)
			{
				// Setup runs only on the first pass that finds blockers. It switches to manual
				// delta positioning and sums the unit directions toward each blocker.
				if (!moveEscape)
				{
					ManualDeltaPositionMode = true;
					animator.SetBool(ID_Move, true);
					moveEscape = true;
					
					Vector3 dir = Vector3.zero;
					for (int i=0; i<collideObjects.Count; ++i)
					{
						Vector3 objDir = (collideObjects[i].transform.position - LandPosition).normalized;
						dir += objDir;
					}

					//바깥 벽에 닿아 있는데 그쪽으로 움직이는 것은 못 하도록.
					if (battleScript.GroundSize - move_radius < LandPosition.magnitude)//지형에서 튕겨 나가는 문제 개선
					{
						float oldDist = battleScript.GroundSize - LandPosition.magnitude;
						float newDist = battleScript.GroundSize - (LandPosition + dir).magnitude;
						if (newDist < oldDist)
						{
							dir += -LandPosition.normalized;
						}
					}
					
					// Blockers on opposite sides can cancel each other out. For example,
					// directions (1,0,0) and (-1,0,0) sum to zero, and forward is then used.
					if (dir.magnitude < 0.1f)
					{
						dir = transform.forward;
					}
					SetRotation(LandPosition - dir.normalized);
				}
				
				// Each frame the character steps along forward by the length of the animator's
				// root-motion delta, and LimitMove applies the step.
				Vector3 newPos = LandPosition + transform.forward * animator.deltaPosition.magnitude;
				if (battleScript.GroundSize - move_radius < newPos.magnitude)//지형에서 튕겨 나가는 문제 개선
				{
					float oldDist = battleScript.GroundSize - LandPosition.magnitude;
					float newDist = battleScript.GroundSize - newPos.magnitude;
					if (newDist > oldDist)
					{
						SetRotation(LandPosition - transform.forward);
					}
				}
				LimitMove(newPos);
				
				yield return null;
			}
			else
			{
				break;
			}
		}
		
		// Manual delta positioning is turned off only if this state turned it on.
		if (moveEscape)
		{
			ManualDeltaPositionMode = false;
		}
		
		SetState(DoNextAI());
		yield return null;
	}

	/// <summary>
	/// Takes the target from SearchTarget. If it is attackable, StayMode is cleared and an attack
	/// starts. If not, and StayMode was set within the last 3 seconds, the character keeps waiting;
	/// for example, set at t=10 it waits until t=13. Otherwise it moves toward the target. With no
	/// target, the move animation stops and DoNextAI runs again.
	/// </summary>
	protected virtual IEnumerator SetNextAI()
	{
		GameObject Target = SearchTarget();	
		if (Target != null )
		{
			if (CanBeAttack(Target))
			{
				StayMode = false;
				SetState(Attack(Target));
				yield return null;
			}
			else
			{					
				if (StayMode && StayModeTime+3 > Time.time)//기다림 mod 
				{
					SetState(DoNextAI());
				}
				else
				{
					SetState(MoveTarget(Target, false));
				}
				yield return null;
			}
		}
		else
		{			
			animator.SetBool(ID_Move, false);
			SetState(DoNextAI());
		}
		
		yield return null;
	}
	public virtual IEnumerator DoNextAI()
	{
		bool f=(true);
		
		// Under tutorial control, an allowed attack or heal goes first to moveTarget and then to
		// selectedTarget, whichever can be attacked. If neither can, the character goes to Idle.
		if (bTutorialControl)
		{
			bool bSetState = false;
			if (bTutorialAllowAttack == true || bTutorialAllowHeal == true)
			{
				if (moveTarget != null && CanBeAttack(moveTarget))
				{
					SetState(Attack(moveTarget));
					bSetState = true;
				}			
				else if (selectedTarget != null && CanBeAttack(selectedTarget))
				{
					SetState(Attack(selectedTarget));
					bSetState = true;
				}
			}

			if (bSetState == false)
			{
				animator.SetBool(ID_Move, false);
				SetState(Idle());
			}
			yield return null;
		}

		bHitMotion_Die = false;
		bHitMotion_Crush = false;
		bHitMotion_Hit = false;

		string prevStateName = PrevStateName;
		if( battleScript && battleScript.IsPlaying )
		{
			
			// After these states, or after a move to a position with no target, an overlap with
			// obstacles sends the character into EscapeJam.
			if (
					("SkillAction" == prevStateName
					|| "Hit" == prevStateName
					|| "DoNextAI" == prevStateName
					|| "Attack" == prevStateName
					|| ("MoveTargetPos" == prevStateName && moveTarget == null))
				)
			{					
				List<GameObject> collideObjects = null;
				if (GetCollideObstacle(LandPosition, new GameObject[]{gameObject}, out collideObjects, 0.8f))
				{
					SetState(EscapeJam());
					yield return null;
				}
			}
		}

		animator.SetBool(ID_Move, false);

		if (bReadyToWave)
		{
			Vector3 dir = Vector3.forward;
			// WaveDirection counts twelfths of a turn, offset by -120°. For example, 0 gives
			// -120°, 4 gives 0° and 6 gives 60°.
			Quaternion rot = Quaternion.AngleAxis(-120+360*WaveDirection/12f, Vector3.up);
			dir = rot*dir;
			WaitLookDir = rot*StartRotation* Vector3.forward;
		    SelectTargetPos(GetFormationPosition(Vector3.zero, dir), false);
		    bReadyToWave = false;
		    // The next call to DoNextAI goes to WaitEnemies because of this flag.
		    bWaitMonsterIn = true;			
		}
		else if (bWaitMonsterIn)
		{
			SetState(WaitEnemies());
		}
		else if (IsGroggy)
		{
			if (CheckFallDown())
			{
				
			}
			else
			{
				IsFallDown = false;
				SetState(Groggy());
			}
		}
		else if (IsSleep)
		{
			if (CheckFallDown())
			{
				
			}
			else
			{
				IsFallDown = false;
				SetState(Sleep());
			}
		}
		else if (IsFrozen)
		{
			SetState(Frozen());
		}
		else if (IsStone)
		{
			SetState(Stone());
		}
		else if ( IsAirHolding )
		{
			SetState(AirHold());
		}
		else if (IsFear)
		{
			SetState(Fear());
		}
		else
		{
			// On the normal path, a pending return to the end comes first. Queued moves are
			// replayed next: a single position, a single target, or multiple points. A character
			// beyond GroundSize from the origin is then pulled back by GoInside, unless manual
			// delta positioning is on.
			if( bReserveBackToEnd )
			{
				SetState(BackToEnd());
				yield return null;
			}			
			
			if (bReservedMove)
			{
				if (ReservedMoveTarget == null)
				{
					SelectTargetPos(ReservedMovePos, false);
				}
				else
				{
					SelectTarget(ReservedMoveTarget, false);
				}
				yield return null;
			}
			else if (bReservedMoveMulti)
			{
				SelectTargetPosMulti(ReservedMoveMulti, ReservedMoveTarget);
			}

			if( battleScript )
			{
				if( transform.position.magnitude > battleScript.GroundSize && !ManualDeltaPositionMode)
				{
					SetState(GoInside());
					yield return null;
				}
			}
						
			// bDoSkill starts true only when the character is not in StayMode, no skill is
			// reserved and CanUseSkill is true.
			bool bDoSkill = !StayMode && SkillReserved == false && f == CanUseSkill;
			if( tag == "Player" && AutoSkillMode == false )
				bDoSkill = false;
			else if( tag == "Monster" && ( !battleScript || battleScript.ArenaMode == false ) )
			{
				bDoSkill = false;
			}
			else if( tag == "Monster" && battleScript.ArenaMode == true )
			{
				bDoSkill = false;
				
			}
			
			
			if( CompareTag("Player") == true )
				bDoSkill = false;

						
			if( bDoSkill )
			{	
				GameObject[] enemies = UtilFunctions.GetPlayers(CompareTag("Player")?"Monster":"Player");

				bool bAllInGround = true;

				int enemy_count = 0;
				foreach (var enemy in enemies)
				{
					PlayerController enemyPC = enemy.GetComponent<PlayerController>();
					if( enemyPC == null )
						continue;
					
					if( enemyPC.IsDead )
					{
						continue;
					}
					
					if( enemyPC.InGround == false )
					{
						bAllInGround = false;
					}
					enemy_count++;
				}
				// A skill is chosen only when at least one enemy is alive and every living enemy
				// is InGround. The pick is the enabled, affordable skill with the lowest
				// GetSkillRate; for example, with rates 0.4 and 0.2, the 0.2 skill is used.
				if( bAllInGround && enemy_count > 0 )
				{
					Skill selectedSkill = null;
					float minSkillRate = float.MaxValue;
					foreach( Skill skill in skills )
					{
						if( skill.enabled == false )
							continue;

						if( skill.EnoughCost && skill.GetSkillRate() < minSkillRate )
						{
							selectedSkill = skill;
							minSkillRate = skill.GetSkillRate();
						}
					}
					
					if( selectedSkill != null && selectedSkill.EnoughCost)
					{
						Debug.Log(string.Format("[{0}] EnemyAI: selectedSkill: {1}",this.name,selectedSkill.name));
						selectedSkill.DoSkill(false);
						yield return null;
					}
				}
			}

			// Runs SetNextAI as a nested coroutine to choose the next attack, move or wait.
			yield return SetNextAI();
		}
		yield return null;
	}
	
	void OnDidNextAI()
	{
	}

	protected IEnumerator Victory(bool bHasNextStage)
	{
		if (!bHasNextStage)
		{
			animator.Play ("Victory01");
		}

		// LookRotation(-Vector3.left) faces +X. Each fixed update the rotation closes 10% of the
		// remaining gap, and the loop never ends by itself.
		Quaternion look_rot = Quaternion.LookRotation(-Vector3.left);
		while (true)
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, look_rot, 0.1f);
			yield return new WaitForFixedUpdate();
		}
	}
	#endregion AI	
}
