/*
 * Picks and heals allies. AutoSelect first chooses the living ally with the lowest HPRate when the
 * skill restores HP directly or through a DotHeal status. AutoSelect_Aggro and
 * AutoSelect_Diel_Pigsus_Bennett may then each replace that choice, so the last one that fires
 * decides the target. OnSkillAttack later gives every target found the skill's effects, statuses
 * and a rounded heal amount, which can carry a critical bonus, and spawns the chosen impact effect
 * on each one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Skill_Heal : Skill {

public Skill_Heal ()
	{}
	public override TargetType Target
	{
		get { return TargetType.Team; }
	}
	
	protected override bool AutoSelect ()
	{
		base.AutoSelect ();
		if( Target == TargetType.Team && Interaction == InteractionType.Character )
		{
			// A positive Amount means a direct heal. Otherwise a DotHeal in any of the three
			// status slots still counts as healing, so the lowest-HP search also runs for
			// heal-over-time skills.
			bool autoFind = 0f < Amount;
			if( !autoFind )
			{
				if( Status1_Type == EffectType.DotHeal || Status2_Type == EffectType.DotHeal || Status3_Type == EffectType.DotHeal ) autoFind = true;
			}
			
			if( autoFind == true )
			{
				List<PlayerController> findList = FindTargets( true, false, false ); 
				int findIndex = 0;
				// Starts at 1, so an ally at full HP can still be picked. The >= test lets a later
				// entry win ties: rates 0.4 and 0.4 pick index 1.
				float findHPRate = 1f;
				
				for( int i=0; i<findList.Count; i++ )
				{
					if( findList[i] == null || findList[i].IsDead ) continue;
					
					if( findHPRate >= findList[i].HPRate ) 
					{
						findIndex = i;
						findHPRate = findList[i].HPRate;
					}
				}
				
				// Guards only the empty list, where findIndex 0 equals Count and target is left
				// unchanged.
				if( findIndex < findList.Count ) target = findList[ findIndex ];
			}
		}
		
		// These run after the HP search and overwrite target whenever they fire, so the call order
		// sets priority and the second call has the final say.
		AutoSelect_Aggro();
		AutoSelect_Diel_Pigsus_Bennett(); 
		
		return target != null;
	}
	
	protected override void OnSkillAttack (int impactIndex)
	{	
		base.OnSkillAttack(impactIndex);
		
		if( inSkillAction == true )
		{		
			List<PlayerController> TargetList = FindTargets ( false, true, false );
			
			for( int i=0; i<TargetList.Count; i++ )
			{
				// Effects and statuses are applied before the amount check, so a skill whose heal
				// rounds to 0 still delivers its statuses.
				AddSkillEffects( TargetList[i] );
				AddStatusEffects( TargetList[i], false, 0 );
				PostApplyAddStatus( TargetList[i] );
				
				int nAmount = Mathf.RoundToInt(GetAmount( TargetList[i] ));
				if ( 0 < nAmount )
				{
					if (AmountBase == AmountBaseType.AttackPoint) {
						float crirate = Owner.CRI_RATE;
						// Only AttackPoint-based amounts can crit. With CRIDMG_RATE 0.5, a heal of
						// 100 becomes 100 + 50 = 150.
						if (UnityEngine.Random.Range(0.0f, 1.0f) <= crirate) {
							nAmount += Mathf.RoundToInt(nAmount * Owner.CRIDMG_RATE);
						}
					}
					
					HITReportInfo hitReport = new HITReportInfo( nAmount, EffectType.None, Owner.MyReportID, Owner.characterInfo.No , owner.characterInfo.friendHero, owner.characterInfo.scenarioHero );
					
					// DontRequireReceiver lets a target without an OnHeal handler ignore the
					// message instead of raising an error.
					TargetList[i].SendMessage( "OnHeal", hitReport, SendMessageOptions.DontRequireReceiver );
				}
				
				// An impactIndex of -1 means no impact effect, and an index past the end of
				// hitEffects is skipped.
				if( -1 < impactIndex ) 
				{
					EffectController effectController = GetComponent<EffectController>();
					if( effectController && impactIndex < effectController.hitEffects.Length )
					{
						GameObject impact = effectController.hitEffects[impactIndex];
						if( impact != null )
						{
							GameObject impactGO = Instantiate( impact, TargetList[i].LandPosition, TargetList[i].transform.rotation) as GameObject; 
							impactGO.SendMessage( "SetTarget", TargetList[i].gameObject, SendMessageOptions.DontRequireReceiver );
							impactGO.SendMessage( "SetSize", ( TargetList[i].skinHeight / 2f ), SendMessageOptions.DontRequireReceiver );
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Runs when the skill reports an Aggro status and is not self-only. It targets the ally the
	/// comparator puts first: any Tanker outranks any non-Tanker (10000 beats 1000), and between
	/// equals the higher current HP wins.
	/// </summary>
	protected virtual void AutoSelect_Aggro ()
	{
		bool bAggro = false;
		bAggro = this.HasStatus(EffectType.Aggro);
		if( bAggro == true && Interaction != InteractionType.Self )
		{
			List<PlayerController> TargetList = FindCharacters( Owner.MemberTag, true, false );
			if( TargetList != null && 0 < TargetList.Count )
			{
				TargetList.Sort
				(
					delegate (PlayerController a, PlayerController b)
					{
						int aSortFactor = 0;
						int bSortFactor = 0;
						
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker && b.characterInfo.Job != CSDataLibrary.JOB_TYPE.Tanker ) aSortFactor = 10000;
						if( a.characterInfo.Job != CSDataLibrary.JOB_TYPE.Tanker && b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker ) bSortFactor = 10000;
						
						if( a.characterInfo.HP > b.characterInfo.HP ) aSortFactor += 1000;
						if( a.characterInfo.HP < b.characterInfo.HP ) bSortFactor += 1000;
						
						if( aSortFactor > bSortFactor ) return -1;
						if( aSortFactor < bSortFactor ) return 1;
						
						return 0;
					}
				);
				
				target = TargetList[0];
			}
		}
	}
	
	/// <summary>
	/// Drops the last digit of the owner's character number and compares the rest against four
	/// fixed codes, and also accepts number 33505 exactly. For example, 108305 becomes "10830" and
	/// matches. On a match it retargets to the head of the ally list sorted below.
	/// </summary>
	protected virtual void AutoSelect_Diel_Pigsus_Bennett ()
	{
		bool bDiel_Pigsus_Bennett = false;
		//Diel, Pigsus, Bennett 10830, 10840, 11740
		string sChrNumber = Owner.characterInfo.No.ToString();
		int nChrNumber =sChrNumber.Length;
		sChrNumber = sChrNumber.Substring(0,nChrNumber-1);
		
		if( sChrNumber.Equals("10830") )
		{
			bDiel_Pigsus_Bennett = (bDiel_Pigsus_Bennett || (sChrNumber=="10830") );
		}
		else if( sChrNumber.Equals("10840") )
		{
			bDiel_Pigsus_Bennett = (bDiel_Pigsus_Bennett || (sChrNumber=="10840") );
		}
		else if( sChrNumber.Equals("11740") )
		{
			bDiel_Pigsus_Bennett = (bDiel_Pigsus_Bennett || (sChrNumber=="11740") );
		}
		else if( sChrNumber.Equals("70330") )
		{
			bDiel_Pigsus_Bennett = (bDiel_Pigsus_Bennett || (sChrNumber=="70330") );
		}
		
		bDiel_Pigsus_Bennett = (bDiel_Pigsus_Bennett || (Owner.characterInfo.No == 33505));
		if( bDiel_Pigsus_Bennett == true )
		{
			List<PlayerController> TargetList = FindCharacters( Owner.MemberTag, true, false );
			if( TargetList != null && 0 < TargetList.Count )
			{
				// Resulting order: ordinary allies come before summoned heroes and totems, then
				// the lowest HP fraction comes first. Among equal fractions the owner goes after
				// the other allies, then jobs rank Tanker, Melee, Ranged, Support, Healer.
				TargetList.Sort
				(
					delegate (PlayerController a, PlayerController b)
					{
						bool bSkip_a = (a.summon_Hero || UtilFunctions.IsTotem(a));
						bool bSkip_b = (b.summon_Hero || UtilFunctions.IsTotem(b));
						
						if( bSkip_a && !bSkip_b ) return 1;
						if( !bSkip_a && bSkip_b ) return -1;
						
						int aSortFactor = 0;
						int bSortFactor = 0;
						
						float aHPpercent = ( (float)a.characterInfo.HP / (float)a.characterInfo.HPMaximum );
						float bHPpercent = ( (float)b.characterInfo.HP / (float)b.characterInfo.HPMaximum );

						if( aHPpercent > bHPpercent ) aSortFactor += 1000;
						if( aHPpercent < bHPpercent ) bSortFactor += 1000;
						
						// The lower HP fraction sorts first: a at 0.3 and b at 0.8 give
						// bSortFactor 1000, so a returns -1.
						if( aSortFactor < bSortFactor ) return -1;
						if( aSortFactor > bSortFactor ) return 1;
						
						if(a==Owner && b!=Owner) return 1;
						if(a!=Owner && b==Owner) return -1;
						
						aSortFactor = 0;
						bSortFactor = 0;
						
						
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker ) 	aSortFactor = 500;
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Melee ) 	aSortFactor = 400;
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Ranged ) 	aSortFactor = 300;
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Support ) aSortFactor = 200;
						if( a.characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer ) 	aSortFactor = 100;
						
						if( b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Tanker ) 	bSortFactor = 500;
						if( b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Melee ) 	bSortFactor = 400;
						if( b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Ranged ) 	bSortFactor = 300;
						if( b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Support )	bSortFactor = 200;
						if( b.characterInfo.Job == CSDataLibrary.JOB_TYPE.Healer ) 	bSortFactor = 100;
						
						if( aSortFactor > bSortFactor ) return -1;
						if( aSortFactor < bSortFactor ) return 1;
						
						return 0;
					}
				);
				
				target = TargetList[0];
			}
		}
	}
}
