/*
 * Drives a hero enhancement screen: one target hero, a row of material heroes, and a preview of
 * the resulting level, stats, cost and skill gains. Inventory clicks reach OnHero and
 * OnMaterialHero, which fill or clear material slots and then call UpdateNextStat to rebuild every
 * preview label. CanAddMaterial simulates the queued materials to decide whether one more may be
 * added. OnFusion runs StartFusionProcess, which checks the selection through confirmation
 * prompts, removes the materials from saved parties, plays effects, calls the server fusion, and
 * then refreshes the slots and inventory. A material slot counts as selected exactly when its
 * GameObject is active, and most methods here read that flag.
 */
using System.Collections;
using UnityEngine;


using System;
using System.Collections.Generic;
using System.Linq;


public class HeroFusionScript : MonoBehaviour
{
	/// <summary>
	/// Hero being enhanced; when empty, UpdateNextStat hides the preview and CurrentMTL_EXP returns
	/// 0.
	/// </summary>
	public HeroSlot				targetSlot;
	/// <summary>
	/// Optional; when null, skill icons are not shown. Each slot's parent object is what gets shown
	/// or hidden.
	/// </summary>
	public SkillSlot[]			targetSkillSlots;
	/// <summary>
	/// Shown when the preview gains a skill level and skill 0 is below its max; may be null.
	/// </summary>
	public GameObject			targetSkillUpEffect1;
	/// <summary>
	/// Same as the first effect, but gated on skill 1.
	/// </summary>
	public GameObject			targetSkillUpEffect2;
	/// <summary>
	/// New materials go into the first inactive slot, so filled slots need not be contiguous after
	/// a removal.
	/// </summary>
	public HeroSlot[]			mtlSlots;
	/// <summary>
	/// When null, the fusion coroutine skips the per-slot animation and the slots are cleared later
	/// by ResetSlots.
	/// </summary>
	public GameObject			mtlEffectPrefab;
	
	/// <summary>
	/// Hidden whenever no target is set.
	/// </summary>
	public GameObject			statContainer;
	public UISprite				guageBar;
	public UILabel				guageLabel;
	public UILabel				price;

	/// <summary>
	/// Labels for the target's current values; the result_ labels below hold the preview at the
	/// simulated level.
	/// </summary>
	public UILabel				prevLevel;
	public UILabel				nextLevel;
	public UILabel				hp;
	public UILabel				atk;
	public UILabel				def;
	public UILabel				cri;
	public UILabel				cri_dmg;
	public UILabel				resist;
	public UILabel				accuracy;
	public UILabel				atk_speed;
	public UILabel				recovery;
	public UILabel				move_speed;
	
	public UILabel				result_hp;
	public UILabel				result_atk;
	public UILabel				result_def;
	public UILabel				result_cri;
	public UILabel				result_cri_dmg;
	public UILabel				result_resist;
	public UILabel				result_accuracy;
	public UILabel				result_atk_speed;
	public UILabel				result_recovery;
	public UILabel				result_move_speed;
	
	/// <summary>
	/// The on and off buttons form a pair; PromoteBtnActive always shows one and hides the other.
	/// </summary>
	public GameObject			promoteOnBtn;
	public GameObject			promoteOffBtn;
	
	public GameObject			limitBreakOnBtn;
	public GameObject			limitBreakOffBtn;
	
	/// <summary>
	/// Hidden on Initialize. The fusion coroutine captures skills with it before the server call
	/// and waits while it stays active afterwards.
	/// </summary>
	public SkillLevelUpScript	skillLevelupScript;
	/// <summary>
	/// Its tweens are replayed from the start when the server reports a critical fusion.
	/// </summary>
	public GameObject			criticalExp;
	public GameObject			levelUpEffect;
	/// <summary>
	/// Inventory screen whose hero selection state is kept in step with the slots here.
	/// </summary>
	public WorldInventoryScript	invScript;

	/// <summary>
	/// All of these are deactivated by Initialize.
	/// </summary>
	public GameObject[]		LockObjects;

	/// <summary>
	/// Sums FUSION_EXP over non-empty material slots. An Exp-job material whose Prop matches the
	/// target's, and whose vnum is not 817400, counts twice. Example: materials worth 100 and 100,
	/// where the second is a matching Exp job, give 100 + 200 = 300.
	/// </summary>
	protected int				CurrentMTL_EXP
	{
		get
		{
			if( targetSlot.isEmpty )
				return 0;
			
			var target = targetSlot.GetCharacterInformation();
			var sum	= 0;
			
			foreach( var slot	in mtlSlots )
			{
				if( slot.isEmpty )
					continue;
				
				var exp = slot.GetCharacterInformation().FUSION_EXP;
				sum += exp;
				
				var mtl = slot.GetCharacterInformation();
				if( mtl.proto.Job == CSDataLibrary.JOB_TYPE.Exp && mtl.proto.vnum != 817400L && mtl.proto.Prop == target.proto.Prop )
					sum += exp;
			}
			
			return sum;
		}
	}
	
	/// <summary>
	/// Counts active material slots, which is the number of selected materials; the gold check
	/// multiplies it by FUSION_COST.
	/// </summary>
	protected int				CurrentMTL_COUNT
	{
		get
		{
			var count	= 0;
			foreach( var slot	in mtlSlots )
			{
				if( !slot.gameObject.activeSelf )
					continue;
				
				++count;
			}
			return count;
		}
	}
	
	/// <summary>
	/// Hides every skill slot first, so a null target leaves them all hidden. It then shows one
	/// slot per active skill, up to the smaller of the skill count and the slot count.
	/// </summary>
	protected void				TargetSlotInitialize( CharacterInformation target )
	{
		targetSlot.Initialize( target );
		
		if( targetSkillSlots != null )
		{
			foreach( var skillSlot	in targetSkillSlots )
			{
				skillSlot.transform.parent.gameObject.SetActive( false );
			}
			
			if( target != null )
			{
				var skills		= target.SKILL_INFO.activeSkills;
				var skillLevels	= new int[] { target.skill_level_0, target.skill_level_1, target.skill_level_2 };
				
				// The special rune bonus is added to each stored level for display, so stored
				// level 3 with a bonus of 1 shows as 4.
				var special			= target.SPECIAL_RUNE_STAT.SkillLevelUp;
				var real_skillLevels= new int[] { target.skill_level_0+special, target.skill_level_1+special, target.skill_level_2+special };
				
				var skillmaxlevel	= new int[] { target.skill_max_level_0, target.skill_max_level_1, target.skill_max_level_2 };
				
				for( int i = 0; i < skills.Count && i < targetSkillSlots.Length; ++i )
				{
					targetSkillSlots[i].transform.parent.gameObject.SetActive( true );
					targetSkillSlots[i].Initialize( skills[i], false, false, skillLevels[i], real_skillLevels[i], skillmaxlevel[i], false, false );
				}
			}
		}
	}
	
	/// <summary>
	/// Order matters here. Material slots are cleared before UpdateNextStat because it reads their
	/// active flags and contents.
	/// </summary>
	public	void				Initialize( CharacterInformation target )
	{
		skillLevelupScript.gameObject.SetActive( false );
		targetSlot.gameObject.SetActive( true );
		
		TargetSlotInitialize( target );
		
		foreach( var slot	in mtlSlots )
		{
			slot.Initialize( null );
			slot.gameObject.SetActive( false );
		}
		
		UpdateNextStat();
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_ENHANCE_OPEN);

		int count = LockObjects.Length;
		for (int i = 0; i < count; i++) {
			LockObjects[i].SetActive(false);
		}

	}
	
	/// <summary>
	/// Rebuilds every preview from the target and the active material slots. It is called after
	/// each slot change.
	/// </summary>
	public	void				UpdateNextStat()
	{
		var target = targetSlot.GetCharacterInformation();
		
		if( target == null )
		{
			if (targetSkillUpEffect1 != null) {
				targetSkillUpEffect1.SetActive(false);
			}
			if (targetSkillUpEffect2 != null) {
				targetSkillUpEffect2.SetActive(false);
			}
			statContainer.SetActive( false );
			guageBar.fillAmount	= 0.0f;
			guageLabel.text		= string.Empty;
			return;
		}
		
		statContainer.SetActive( true );
		var stat			= target.STAT;
		prevLevel.text	= "Lv."+target.level.ToString();
		hp.text			= stat.HP.ToString();
		atk.text		= stat.ATK.ToString();
		def.text		= stat.DEF.ToString();
		cri.text		= Mathf.RoundToInt( stat.CriRate*100.0f ).ToString()+"%";
		cri_dmg.text	= Mathf.RoundToInt( stat.CriDmgRate*100.0f).ToString()+"%";
		resist.text		= Mathf.RoundToInt( stat.ResistRate).ToString();
		accuracy.text	= Mathf.RoundToInt( stat.AccuracyRate).ToString();
		atk_speed.text	= stat.AtkSpeed.ToString();
		recovery.text = Mathf.RoundToInt(stat.RecoveryRate*100.0f).ToString()+"%";
		move_speed.text	= stat.MoveSpeed.ToString();
		
		// Simulates the level-ups from the pooled exp. Example: exp 30 plus 150 from materials,
		// with 100 needed and then 120: 180 becomes 80 at one level higher, so the gauge rate is 1
		// + 80/120 = 1.67, the label reads "(166%)" and the bar is clamped to full.
		var currentExp	= target.exp + CurrentMTL_EXP;
		var currentLevel= target.level;
		var maxExp		= GameDataTable.Instance().GetMaxExp( target.star_rate, currentLevel );
		var guageRate	= 0.0f;
		
		while( currentExp >= maxExp )
		{
			// At MAX_LEVEL any surplus exp is dropped and the loop stops.
			if( currentLevel == target.MAX_LEVEL )
			{
				currentExp		= 0;
				maxExp			= 0;
				break;
			}
			
			currentExp	-= maxExp;
			guageRate	+= 1.0f;
			currentLevel++;
			maxExp	= GameDataTable.Instance().GetMaxExp( target.star_rate, currentLevel );
		}
		
		// Reaching max shows a full bar and "(MAX)", whatever exp is left over.
		if( currentLevel == target.MAX_LEVEL )
		{
			guageRate		= 1.0f;
			guageLabel.text	= "(MAX)";
		}
		else	
		{
			guageRate			+= (float)currentExp/(float)maxExp;
			guageLabel.text		= "(" + ((int)(guageRate * 100.0f)).ToString()+"%)";
		}
		
		guageBar.fillAmount	= Mathf.Min( 1.0f, guageRate );
		nextLevel.text		= "Lv."+currentLevel.ToString();
		
		// Copies the target's identity, equipment, rune and trans fields with the simulated level,
		// so reading STAT gives the preview stats.
		var char_info				= new CharacterInformation();
		char_info.vnum				= target.vnum;
		char_info.level				= currentLevel;
		char_info.owner				= target.owner;
		char_info.star_rate			= target.star_rate;
		char_info.itemSlot0			= target.itemSlot0;
		char_info.itemSlot1			= target.itemSlot1;
		char_info.itemSlot2			= target.itemSlot2;
		char_info.itemSlot3			= target.itemSlot3;
		char_info.itemSlot4			= target.itemSlot4;
		char_info.itemSlot5			= target.itemSlot5;
		
		char_info.runeSlot0			= target.runeSlot0;
		char_info.runeSlot1			= target.runeSlot1;
		char_info.runeSlot2			= target.runeSlot2;
		
		char_info.trans_level		= target.trans_level;
		char_info.trans_fusion_level = target.trans_fusion_level;
		char_info.cnum				= target.cnum;
		
		var nextStat				= char_info.STAT;

		result_hp.text				= nextStat.HP.ToString();
		result_atk.text				= nextStat.ATK.ToString();
		result_def.text				= nextStat.DEF.ToString();
		result_cri.text				= Mathf.RoundToInt( nextStat.CriRate*100.0f ).ToString()+"%";
		result_cri_dmg.text			= Mathf.RoundToInt( nextStat.CriDmgRate*100.0f).ToString()+"%";
		result_resist.text			= Mathf.RoundToInt( nextStat.ResistRate).ToString();
		result_accuracy.text		= Mathf.RoundToInt( nextStat.AccuracyRate).ToString();
		result_atk_speed.text		= nextStat.AtkSpeed.ToString();
		result_recovery.text = Mathf.RoundToInt(nextStat.RecoveryRate*100.0f).ToString()+"%";
		result_move_speed.text	= nextStat.MoveSpeed.ToString();
		
		{
			// Each active material adds the target's FUSION_COST; for example, 3 materials at
			// 1,500 cost 4,500. Any '.' produced by the culture's group separator is turned into
			// ','.
			int price	= 0;
			foreach( var slot	in mtlSlots )
			{
				if( slot.gameObject.activeSelf )
					price	+= target.FUSION_COST;
			}
			
			this.price.text	= String.Format( "{0:N0}", price ).Replace( '.', ',' );
		}
		
		// Promotion is offered only at max level, below star rate 6, and when the vnum is not in
		// CANNOT_BE_PROMOTE_MATERIAL.
		if( target.level == target.MAX_LEVEL && target.star_rate < 6 && !Constants.CANNOT_BE_PROMOTE_MATERIAL.Contains( target.vnum ) )
			PromoteBtnActive( true );
		else
			PromoteBtnActive( false );
		
		if( target.CAN_LIMITBREAK )
			LimitBtnActive( true );
		else
			LimitBtnActive( false );
		
		
		{
			// The skill totals are sums over the three skills, with each current level capped at
			// its own max before summing.
			var maxSkillLevel	= target.skill_max_level_0	+ target.skill_max_level_1	+ target.skill_max_level_2	;
			var prevSkillLevel	= Math.Min(target.skill_max_level_0,target.skill_level_0)	+ Math.Min(target.skill_max_level_1,target.skill_level_1)	+ Math.Min(target.skill_max_level_2,target.skill_level_2);
			var currentSkillLevel	= prevSkillLevel;
			
			foreach( var slot	in mtlSlots )
			{
				if( !slot.gameObject.activeSelf )
					continue;
				
				var mtl	= slot.GetCharacterInformation();
				
				// A material counts toward skill level when it has the same proto.Kind or is a
				// Skill job. Any trans_level other than 0 or 5 turns this off.
				var same_kind	= target.proto.Kind == mtl.proto.Kind || mtl.proto.Job == CSDataLibrary.JOB_TYPE.Skill;
				
				if (target.trans_level != 0 && target.trans_level != 5) {
					same_kind = false;
				}
				
				var markerSkillUp	= UtilFunctions.FindChild( slot.gameObject, "Marker_SkillUp", true );
				if( markerSkillUp != null )
				{
					Debug.Log(string.Format("{0} -> {1}", prevSkillLevel, currentSkillLevel));
					
					// The marker is tested before this slot is counted. Example: with max 15 and a
					// total of 13, the first two same-kind materials get markers (13, then 14) and
					// the third does not (15).
					markerSkillUp.SetActive( currentSkillLevel < maxSkillLevel && same_kind );
				}
				
				if( same_kind )
					++currentSkillLevel;
				
				
				var markerExp	= UtilFunctions.FindChild( slot.gameObject, "Marker_Exp", true );
				// The exp marker shows on Exp-job materials only while the target is below max
				// level.
				bool markerExpActive = target.level < target.MAX_LEVEL && mtl.proto.Job == CSDataLibrary.JOB_TYPE.Exp;
				if( markerExp != null )
				{
					markerExp.SetActive( markerExpActive );
				}
			}
			// True when at least one skill level is gained within the cap. Only skills 0 and 1
			// have effects, each also needing its own level below its max.
			bool SkillUpEffaectActive = ( prevSkillLevel < Math.Min( maxSkillLevel, currentSkillLevel ) );
			if (targetSkillUpEffect1 != null) {
				targetSkillUpEffect1.SetActive( SkillUpEffaectActive && target.skill_level_0 < target.skill_max_level_0 );
			}
			if (targetSkillUpEffect2 != null) {
				targetSkillUpEffect2.SetActive( SkillUpEffaectActive && target.skill_level_1 < target.skill_max_level_1 );
			}
		}
	}
	
	/// <summary>
	/// Removes a clicked material. It marks the hero as unselected in the inventory, empties and
	/// hides the slot, refreshes the preview and plays the slot-off sound.
	/// </summary>
	public	void				OnMaterialHero( HeroSlot slot )
	{
		invScript.heroInventory.SetSelectHeroStatus( slot.UID, false, true, false, false );
		slot.Initialize( null );
		slot.gameObject.SetActive( false );
		
		UpdateNextStat();
		UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1.0f );
	}
	
	/// <summary>
	/// Reads the target without a null check, so a target must be set. It simulates the queued
	/// materials' exp and skill gains, then checks the candidate against the result. Reasons are
	/// returned through reasonMessage, which stays empty on success.
	/// </summary>
	public	bool				CanAddMaterial( CharacterInformation materialCandidate, out string reasonMessage )
	{
		reasonMessage	= string.Empty;
		var target	= targetSlot.GetCharacterInformation();
		
		var currentExp		= target.exp + CurrentMTL_EXP;
		var currentLevel    = target.level;
		var bMax	= currentLevel == target.MAX_LEVEL;
		
		if( !bMax )
		{
			var maxExp  	= GameDataTable.Instance().GetMaxExp( target.star_rate, currentLevel );
			// Skipped when the target is already at max. The max test runs after each level is
			// gained, so reaching MAX_LEVEL sets bMax.
			while( currentExp >= maxExp )
			{
				currentExp  -= maxExp;
				currentLevel++;
				maxExp  	= GameDataTable.Instance().GetMaxExp( target.star_rate, currentLevel );
				
				if( currentLevel == target.MAX_LEVEL )
				{
					bMax	= true;
					break;
				}
			}
		}
		
		
		var maxSkillLevel	= target.skill_max_level_0	+ target.skill_max_level_1	+ target.skill_max_level_2	;
		var currentSkillLevel	= Math.Min(target.skill_max_level_0,target.skill_level_0)	+ Math.Min(target.skill_max_level_1,target.skill_level_1)	+ Math.Min(target.skill_max_level_2,target.skill_level_2);
		
		foreach( var slot	in mtlSlots )
		{
			if( !slot.gameObject.activeSelf )
				continue;
			
			var mtl	= slot.GetCharacterInformation();
			
			var same_kind	= target.proto.Kind == mtl.proto.Kind || mtl.proto.Job == CSDataLibrary.JOB_TYPE.Skill;
			
			if (target.trans_level != 0 && target.trans_level != 5) {
				same_kind = false;
			}
			
			if( same_kind )
				++currentSkillLevel;
		}
		
		// True when the summed levels, counting queued same-kind materials, reach or pass the
		// summed max.
		var bMaxSkillLevel	= currentSkillLevel >= maxSkillLevel;
		// The candidate's kind test uses only Kind and Skill job, without the trans_level override
		// applied in the loop above.
		var same_kind2	= target.proto.Kind == materialCandidate.proto.Kind || materialCandidate.proto.Job == CSDataLibrary.JOB_TYPE.Skill;
		
		// Rejects any candidate when both level and skills are maxed, and a non-same-kind
		// candidate once level alone is maxed. Example: level maxed with skills at 14/15, a
		// same-kind candidate passes these checks.
		if( bMax && bMaxSkillLevel )
		{
			reasonMessage	= Localization.Get( "Text_AlreadyMaxLevel" );
			return false;
		}
		
		
		if( bMax && !same_kind2 )
		{
			reasonMessage	= Localization.Get( "Text_AlreadyMaxLevel" );
			return false;
		}
		
		if( bMaxSkillLevel && materialCandidate.proto.Job == CSDataLibrary.JOB_TYPE.Skill )
		{
			reasonMessage   = Localization.Get( "Text_AlreadyMaxSkillLevel" );
			return false;
		}
		
		// Having passed the rules, the candidate is accepted only if some slot is still inactive;
		// a full row returns false.
		foreach( var slot	in mtlSlots )
		{
			if( !slot.gameObject.activeSelf )
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// True only when each of the three levels equals its max. An empty target gives false, and a
	/// level above its max also gives false.
	/// </summary>
	public bool	IsTargetMaxSkillLevel()
	{
		if (targetSlot == null) {
			Debug.LogError("[HeroFusionScript] Target null");
			return false;
		}
		CharacterInformation info = targetSlot.GetCharacterInformation();
		if (info != null) {
			bool ret = true;
			int[] levels = new int[] {info.skill_level_0, info.skill_level_1, info.skill_level_2};
			int[] maxLevels = new int[] {info.skill_max_level_0, info.skill_max_level_1, info.skill_max_level_2};
			for(int i=0;i<levels.Length;i++){
				if (levels[i] != maxLevels[i]) {
					ret = false;
					break;
				}
			}
			return ret;
		}
		return false;
	}
	
	/// <summary>
	/// Acts as a toggle. A hero already in an active slot is removed; otherwise it goes into the
	/// first inactive slot. When every slot is full, nothing changes. CanAddMaterial is not
	/// consulted here.
	/// </summary>
	public	void				OnHero( CharacterInformation info )
	{
		foreach( var slot	in mtlSlots )
		{
			if( slot.gameObject.activeSelf && slot.UID == info.id )
			{
				slot.Initialize( null );
				slot.gameObject.SetActive( false );
				UpdateNextStat();
				return;
			}
		}
		foreach( var slot	in mtlSlots )
		{
			if( !slot.gameObject.activeSelf )
			{
				slot.gameObject.SetActive( true );
				slot.Initialize( info );
				UpdateNextStat();
				UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_ENHANCE_ADD_MATERIAL);
				return;
			}
		}
	}
	
	/// <summary>
	/// Every call starts a separate run of the coroutine.
	/// </summary>
	public	void				OnFusion()
	{
		StartCoroutine( StartFusionProcess() );
	}
	
	protected void	ResetSlots()
	{
		foreach( var slot in mtlSlots )
		{
			if( slot.gameObject.activeSelf )
			{
				slot.Initialize( null );
				slot.gameObject.SetActive( false );
			}
		}
		UpdateNextStat();
	}
	
	/// <summary>
	/// Runs a chain of gates: each prompt or check may end the run before anything is changed. Only
	/// after them does it edit parties, play effects, call FusionHero and refresh the UI.
	/// </summary>
	protected virtual	IEnumerator	StartFusionProcess()
	{
		if( targetSlot.isEmpty )
		{
			yield return MessageBox.ShowOk( "Text_SelectBaseMaterialPlease", (result) => {}, "Text_OK" );
			yield break;
		}
		
		if( TutorialScript.IsPlayingTutorial == false )
		{
			// Outside the tutorial, owning 4 or fewer heroes triggers a warning. Callback results
			// are read as "cancel" throughout, so the value is inverted here into bOk.
			if( UserDataManager.Instance().charInfo.Count <= 4)
			{
				bool bOk = false;
				yield return MessageBox.ShowYesNo( "Text_Inventory_HeroFusion_Warning", (result) => { bOk = !result; }, "Text_OK", "Text_Cancel" );
				
				if( !bOk ) yield break;
			}
		}
		
		// This is a deferred query over the live slots; material_uids takes the snapshot that is
		// used after the slots are cleared.
		var materials   = ( from v in mtlSlots where v.gameObject.activeSelf == true select v.UID );
		
		if( materials.Count() <= 0 )
		{
			yield return MessageBox.ShowOk( "Text_NoMaterialHero", (result) => {}, "Text_OK" );
			yield break;
		}
		
		var targetInfo      = targetSlot.GetCharacterInformation();
		var targetPrevLevel	= targetInfo.LEVEL;
		
		if( TutorialScript.IsPlayingTutorial == false )
		{
			// At max level, fusion can only raise skills, so the player must confirm.
			if( targetInfo.LEVEL >= targetInfo.MAX_LEVEL )
			{
				bool bCancelSkillLevelup = false;
				var msg	= string.Format(Localization.Get("Text_FusionOnlySkillLevelUp2"), targetInfo.star_rate, targetInfo.star_rate );
				yield return MessageBox.ShowYesNo( msg, (bNoEvolve)=>{ bCancelSkillLevelup = bNoEvolve; }, "Text_OK", "Text_Cancel", true );
				if( bCancelSkillLevelup )
					yield break;
			}
		}
		
		var material_uids   = materials.ToArray();
		
		// When every skill is already maxed, the prompt appears if any material is a Skill job or
		// has a vnum equal to the target's after integer division by 10.
		if (targetInfo.MAX_ALL_SKILLLEVEL == true) {
			bool bAddSkillLevel = false;
			Dictionary<long, CharacterInformation> charInfos = UserDataManager.Instance().charInfo;
			int vnumShort = targetInfo.vnum / 10;
			for (int i = 0; i < material_uids.Count(); i++) {
				CharacterInformation charInfo = charInfos[material_uids[i]];
				if ((charInfo.proto.Job == CSDataLibrary.JOB_TYPE.Skill) || (charInfo.vnum/10) == vnumShort) {
					bAddSkillLevel = true;
					break;
				}
			}
			if (bAddSkillLevel) {
				bool bCancelFusion = false;
				yield return MessageBox.ShowYesNo(Localization.Get("Text_FusionMaxAllSkillLevel"), (r) => {bCancelFusion = r;}, "Text_OK", "Text_Cancel", true );
				if (bCancelFusion)
					yield break;
			}
		}
		
		bool bAddSuperChic = false;
		// Checks every slot holding a hero, active or not. The prompt is triggered by an Exp-job
		// material with vnum 817400 and a higher star rate than the target.
		for( int i = 0; i < mtlSlots.Count(); i++ )
		{
			CharacterInformation info = mtlSlots[i].GetCharacterInformation();
			if( info == null )
				continue;
			if (info.proto.Job == CSDataLibrary.JOB_TYPE.Exp && info.proto.vnum == 817400L && targetInfo.star_rate < info.star_rate)
				bAddSuperChic = true;
		}
		if (bAddSuperChic) {
			bool bCancelFusion = false;
			yield return MessageBox.ShowYesNo(Localization.Get("Text_FusionSuperChic_Warning"), (r) => {bCancelFusion = r;}, "Text_OK", "Text_Cancel", true );
			if (bCancelFusion)
				yield break;
		}
		// Total cost is the selected count times FUSION_COST, compared against current gold.
		if( CurrentMTL_COUNT * targetInfo.FUSION_COST > UserDataManager.Instance().userinfo.gold)
		{
			yield return MessageBox.ShowOk( "Text_FusionNotEnoughMoney", (result) => {}, "Text_OK" );
			yield break;
		}
		
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_ENHANCE_NOTICE);
		bool bCancel = false;
		yield return MessageBox.ShowYesNo( "Text_FusionMaterialDelete", (result) => { bCancel = result; }, "Text_OK", "Text_Cancel" );
		if( bCancel )
			yield break;
		
		// Skills are captured before the server call. ProcessSkillLevelUp after it uses the same
		// trans_level 0 or 5 condition.
		if (targetInfo.trans_level == 0 || targetInfo.trans_level == 5) {
			skillLevelupScript.CaptureSkills(targetInfo.id);
		}
		
		var userInfo    = UserDataManager.Instance().userinfo;
		// The leader hero cannot be used as a material.
		for( var i = 0; i < materials.Count(); i++ )
		{
			if( material_uids[i] == userInfo.leaderHeroID )
			{
				yield return MessageBox.ShowOk( "Text_FusionMaterialHeroLeader", (result) => {}, "Text_OK" );
				yield break;
			}
		}
		
		// From here on, exits send SetDestroy to remove this loading indicator.
		var progress		= UtilFunctions.GetLoadingProgress( 0 );
		
		// Party info is reloaded so the membership checks below use current data.
		yield return StartCoroutine( UserDataManager.Instance().GetPartyInfo() );
		// A material in an arena or guild arena defence party stops fusion before any party is
		// changed or saved.
		foreach( var mtl_id in material_uids )
		{
			CharacterInformation mtlInfo;
			UserDataManager.Instance().charInfo.TryGetValue( mtl_id, out mtlInfo );
			bool bArenaDefence = UserDataManager.Instance().IsInParty( PARTY_TYPE.ARENA_DEFENCE, mtlInfo );
			if( bArenaDefence || UserDataManager.Instance().IsInParty( PARTY_TYPE.GUILD_ARENA_DEFENCE, mtlInfo ) )
			{
				progress.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
				yield return MessageBox.ShowOk( bArenaDefence ? "Text_FusionMtlArenaMember" : "Text_FusionMaterial_GuildWarDefencePartyMember", (result) => {}, "Text_OK" );
				yield break;
			}
		}
		bool bNoPartyMember = false;
		// Rescans all parties from the start after each change until no material remains in any of
		// them. Each pass zeroes the matching members of one party, refreshes its leader and saves
		// it with SetParty. The member loop reads six entries per non-empty party.
		while( !bNoPartyMember )
		{
			bNoPartyMember = true;
			foreach( var partyContainer in UserDataManager.Instance().partyInfo )
			{
				if( partyContainer.Value == null )
					continue;
				foreach( var party in partyContainer.Value )
				{
					if( party.Value.Count <= 0 )
						continue;
					
					for( var i = 0; i < 6; ++i )
					{
						var memberId	= party.Value[i];
						if( memberId == 0 )
							continue;
						
						foreach( var mtl_id in material_uids )
						{
							if( memberId == mtl_id )
							{
								bNoPartyMember	= false;
								party.Value[i] = 0;
								break;
							}
						}
					}
					
					if( !bNoPartyMember )
					{
						party.Value.RefreshLeader();
						// These defence-party branches stop after the members are zeroed locally
						// but before SetParty is called.
						if (partyContainer.Key == PARTY_TYPE.ARENA_DEFENCE)
						{
							if( progress )
							{
								progress.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
								progress = null;
							}
							
							yield return MessageBox.ShowOk( "Text_FusionMtlArenaMember", (result) => {}, "Text_OK" );
							yield break;
						}
						if (partyContainer.Key == PARTY_TYPE.GUILD_ARENA_DEFENCE)
						{
							if( progress )
							{
								progress.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
								progress = null;
							}
							
							yield return MessageBox.ShowOk( "Text_FusionMaterial_GuildWarDefencePartyMember", (result) => {}, "Text_OK" );
							yield break;
						}
						yield return StartCoroutine( UserDataManager.Instance().SetParty( partyContainer.Key, party.Key, party.Value ) );
						break;
					}
				}
				
				if( !bNoPartyMember )
					break;
			}
		}
		
		if( mtlEffectPrefab != null )
		{
			// Each slot takes 0.2 seconds and is then cleared, so 5 slots take about 1 second. The
			// effect is spawned for slot indices below the number of materials.
			for( int i = 0; i < mtlSlots.Length; ++i )
			{
				if( i < material_uids.Length )
				{
					var go		= UtilFunctions.MakeClone( mtlEffectPrefab, true );
					UtilFunctions.SetParent( go, mtlSlots[i].gameObject );
					// Detached after positioning, so the effect stays visible when the slot
					// beneath it is hidden.
					go.transform.parent	= null;
					go.SetActive( true );
					var moveEffectPrefab = UtilFunctions.FindChild( go, "UIEffect_Character_Exp_Up", true );
					if( moveEffectPrefab )
					{
						var moveEffect = UtilFunctions.MakeClone( moveEffectPrefab, false );
						moveEffect.transform.parent = null;
						var moveComp	= moveEffect.GetComponent<TransformMove>();
						if( moveComp != null )
						{
							moveComp.startPosition	= go.transform.position;
							// The travelling effect moves from the material slot to the target
							// slot.
							moveComp.endPosition	= targetSlot.transform.position;
						}
						moveEffect.SetActive(true);
					}
				}
				yield return new WaitForSeconds(0.2f);
				mtlSlots[i].Initialize( null );
				mtlSlots[i].gameObject.SetActive( false );
			}
		}
		
		{
			var bCritical	= false;
			// The server call; its callback reports whether the exp gain was critical.
			yield return StartCoroutine( UserDataManager.Instance().FusionHero( targetInfo.id, material_uids, (critial)=>{ bCritical = critial; } ) );
			
			if( bCritical )
			{
				Debug.Log( "[StartFusionProcess]Critical exp up!!!" );
				criticalExp.SetActive( true );
				var tweens	= criticalExp.GetComponents<UITweener>();
				foreach( var t	in tweens)
				{
					t.ResetToBeginning();
					t.PlayForward();
				}
				yield return new WaitForSeconds( 2.0f );
			}
		}
		
		// The target is read again by id so the level checks below see the result of the fusion.
		targetInfo	= UserDataManager.Instance().charInfo[targetInfo.id];
		TargetSlotInitialize( targetInfo );
		
		invScript.RefreshHeroInventory( invScript.GetFusionMaterial(), false, true, false );
		invScript.heroInventory.SetSelectHeroStatus( targetInfo.id, true, false, false, false );
		
		// Clear material slots
		ResetSlots();
		progress.SendMessage( "SetDestroy", SendMessageOptions.DontRequireReceiver );
		
		// Shown only when this fusion took a trans_level 0 hero from below max to max. Mail is
		// then reloaded so the world map can update its notices.
		if( targetPrevLevel < targetInfo.MAX_LEVEL && targetInfo.LEVEL == targetInfo.MAX_LEVEL && targetInfo.trans_level == 0 )
		{
			var rewardCash	= GameDataTable.Instance().GetMaxLevelReward( targetInfo.star_rate );
			var msg			= Localization.Get( "Text_MaxLevelReward" );
			var heroName	= Localization.Get( targetInfo.proto.NAME );
			
			yield return MessageBox.ShowOk( string.Format( msg, heroName, rewardCash.ToString() ), (result) => {}, "Text_OK" );

			var root	= UtilFunctions.GetUIRoot();

			if( root )
			{
				var wms	= root.GetComponent<WorldMapScript>();
				if( wms )
				{
					yield return StartCoroutine( UserDataManager.Instance().UpdateMailInfo() );
					wms.UpdateNotifies();
				}
			}
		}
		
		if (targetInfo.trans_level == 0 || targetInfo.trans_level == 5) {
			skillLevelupScript.ProcessSkillLevelUp();
		}
		
		// Waits frame by frame until the skill level-up display closes before playing the level-up
		// effect.
		while( skillLevelupScript.gameObject.activeSelf )
		{
			yield return null;
		}
		
		if( levelUpEffect && targetPrevLevel < targetInfo.LEVEL )
		{
			// Switched off and on again so the effect restarts from the beginning.
			levelUpEffect.SetActive( false );
			levelUpEffect.SetActive( true );
		}
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_ENHACE_COMPLETE);
		
		yield break;
	}
	
	/// <summary>
	/// Hides the promote button first, then checks star rate 6 and max level, showing a message if
	/// either fails. Otherwise it switches the inventory to promote mode.
	/// </summary>
	public void OnPromote()
	{		
		PromoteBtnActive( false );
		var targetInfo = targetSlot.GetCharacterInformation();
		
		if( targetInfo == null )
			return;
		
		if (targetInfo.star_rate == 6) {
			MessageBox.ShowOk("Text_Inv_AlreadyMaxStarRate", (result) => {}, "Text_OK");
			return;
		}
		
		if( targetInfo.LEVEL != targetInfo.MAX_LEVEL )
		{
			MessageBox.ShowOk( "Text_Inv_CannotPromote2", (result) => {}, "Text_OK" );
			return;
		}
		
		invScript.SetPromoteMode( true, 0.1f );
	}
	
	/// <summary>
	/// Limit break requires trans_level 5, max level, and every skill exactly at its max. Each
	/// failed check shows its own message.
	/// </summary>
	public void OnLimitBreak()
	{
		LimitBtnActive( false );
		var targetInfo = targetSlot.GetCharacterInformation();
		
		if( targetInfo == null )
			return;
		
		if (targetInfo.trans_level != 5) {
			MessageBox.ShowOk( "Text_Inv_CannotLimitBreak01", (result) => {}, "Text_OK" );
			return;
		}
		
		if( targetInfo.LEVEL != targetInfo.MAX_LEVEL )
		{
			MessageBox.ShowOk( "Text_Inv_CannotLimitBreak02", (result) => {}, "Text_OK" );
			return;
		}
		if ((targetInfo.skill_level_0 != targetInfo.skill_max_level_0 ||
		    targetInfo.skill_level_1 != targetInfo.skill_max_level_1 ||
		    targetInfo.skill_level_2 != targetInfo.skill_max_level_2)) {
			MessageBox.ShowOk( "Text_Inv_CannotLimitBreak03", (result) => {}, "Text_OK" );
			return;
		}
		
		invScript.SetLimitBreakMode( true, 0.1f );
	}
	
	/// <summary>
	/// Undoes the whole selection. It unmarks the target and each material in the inventory, clears
	/// every slot, hides the target slot, resets SelectedCharacterID and refreshes the inventory if
	/// any hero UIDs are disabled.
	/// </summary>
	public void OnFusionCancel()
	{
		var target	= targetSlot.GetCharacterInformation();
		if( target == null )
			return;
		
		invScript.heroInventory.SetSelectHeroStatus( target.id, false, false, false, false );

		foreach( var slot in mtlSlots )
		{
			var materialInfo	= slot.GetCharacterInformation();
			if( materialInfo != null )
			{
				invScript.heroInventory.SetSelectHeroStatus( materialInfo.id, false, true, false, false );
				slot.Initialize( null );
				slot.gameObject.SetActive( false );
			}
		}
		
		TargetSlotInitialize( null );
		targetSlot.gameObject.SetActive( false );
		UpdateNextStat();
		
		invScript.SelectedCharacterID	= 0;
		
		if( invScript.heroInventory.GetDisableHeroUIDs().Length > 0 )
			invScript.RefreshHeroInventory( invScript.GetFusionMaterial(), false, true, false );
		
		PromoteBtnActive( false );
		
		LimitBtnActive( false );
		
		UISoundManager.Instance().PlaySound( UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1.0f );
	}

	/// <summary>
	/// Relies on a UITweener on promoteOnBtn; turning the button on enables and plays that tween.
	/// </summary>
	protected void PromoteBtnActive( bool on )
	{	
		promoteOnBtn.SetActive(on);
		promoteOffBtn.SetActive(!on);
		
		if( on )
		{
			var tween	= promoteOnBtn.GetComponent<UITweener>();
			tween.enabled = true;
			tween.PlayForward();
		}
	}

	/// <summary>
	/// Same as PromoteBtnActive, for the limit break buttons.
	/// </summary>
	protected void LimitBtnActive( bool on )
	{	
		limitBreakOnBtn.SetActive(on);
		limitBreakOffBtn.SetActive(!on);
		
		if( on )
		{
			var tween	= limitBreakOnBtn.GetComponent<UITweener>();
			tween.enabled = true;
			tween.PlayForward();
		}
	}
}
