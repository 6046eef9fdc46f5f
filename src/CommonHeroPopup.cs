/*
 * Fills a hero or monster detail popup: an Initialize overload turns its input into stat label
 * text, hands a CharacterInformation to heroSlot, lays out the skill slots from GameDataTable and
 * then restarts the tweens on this object. The int and CHeroData overloads build a
 * CharacterInformation and forward it to the CharacterInformation overload, while the
 * CharacterStatInfo overload shows raw stats without buff colouring. nVnum, isMob and
 * displaySkillDetail are set during Initialize and read later by the immune button and the skill
 * detail popup, so those handlers reflect the most recent Initialize. The CharacterStatInfo and
 * CharacterInformation overloads hide practiceButton, so SetExtraButton has to come afterwards for
 * that button to stay visible.
 */
using UnityEngine;
using CSDataLibrary;

public class CommonHeroPopup : MonoBehaviour {

	public HeroSlot heroSlot;
	public UILabel hp;
	public UILabel atk;
	public UILabel def;
	public UILabel atk_speed;
	public UILabel move_speed;
    public UILabel critical;
    public UILabel critical_dmg;
    public UILabel resist;
    public UILabel accuracy;
    public UILabel receive_heal;
	public SkillSlot[] skillSlots;

	public UILabel skill1LevelLabel; 
	public UILabel skill2LevelLabel;

	public GameObject skillPopup;
	public GameObject practiceButton;

	public ImmuneInfoPopupScript immuneInfoPopupScript;
	public GameObject ImmuneButton;

	/// <summary>
	/// Copied into each skill detail popup that OnSkillPopup opens; Initialize resets it from
	/// bDisplayCoolTime.
	/// </summary>
	protected bool displaySkillDetail = true;
	/// <summary>
	/// Character number from the last Initialize, read by the immune and special monster checks; it
	/// is 0 until the first call.
	/// </summary>
	protected int nVnum = 0;
	protected bool isMob = false;
    /// <summary>
    /// Set by IsSpecialMobChecker; when true, the HP label shows a localized text instead of the
    /// number.
    /// </summary>
    protected bool isSpecialMob = false;
	
    #region Public
	/// <summary>
	/// Builds a CharacterInformation from bare numbers and forwards it with skills and cool time
	/// shown. For numbers that isTransceHeroVnum accepts, even levels 40 to 48 map to trans_level 1
	/// to 5, so level 44 gives 3; any other level leaves trans_level at its default.
	/// </summary>
	public void Initialize( int vnum, int star, int level )
	{
		CharacterInformation info = new CharacterInformation();
		info.vnum = vnum;
        info.star_rate = star;
        info.level = level;
		if( UtilFunctions.isTransceHeroVnum( info.vnum.ToString() ) )
		{
			if( info.level == 40 )		info.trans_level = 1;
			else if( info.level == 42 )	info.trans_level = 2;
			else if( info.level == 44 )	info.trans_level = 3;
			else if( info.level == 46 )	info.trans_level = 4;
			else if( info.level == 48 )	info.trans_level = 5;
		}
		Initialize( info, true, true );
	}


    /// <summary>
    /// Shows stats straight from a CharacterStatInfo, so no label is coloured for buffs. Skills
    /// appear only when bShowSkill is true and are filtered by active_flags, passive and leader;
    /// bForceAwaken reaches heroSlot before heroSlot is initialized.
    /// </summary>
    public void Initialize(CharacterStatInfo statInfo, bool bShowSkill,
        bool[] active_flags, bool passive, bool leader,
        bool bDisplayCoolTime = true, bool bForceAwaken = false, bool bMob = false, int[] active_levels = null )
    {
		// UI Base를 만든 이력이 상이해서 그냥 함수를 전부 추가 합니다.
		// 몬스터는 별다른 버프가 없으니까 그냥 Base Setting
		CharacterInformation heroInfo = new CharacterInformation();
		heroInfo.vnum = statInfo.No;
		heroInfo.star_rate = statInfo.STAR_RATE;
		heroInfo.level = statInfo.LEVEL;
		// Stored before ImmuneButtonActive and IsSpecialMobChecker run, because both read nVnum
		// and isMob.
		nVnum = heroInfo.vnum;
		isMob = bMob;

		ImmuneButtonActive();
        IsSpecialMobChecker();

        displaySkillDetail = bDisplayCoolTime;

		if( practiceButton != null )
			practiceButton.SetActive( false );

		heroSlot.SetForceAwaken(bForceAwaken);

		

		// heroSlot receives only the number, star rate and level, not the stat values shown below.
		heroSlot.Initialize(heroInfo);
        
        if (hp != null)
        {
            hp.text = statInfo.HP.ToString();
            // Overwrites the number written just above, so a special monster never shows its HP
            // value.
            if(isSpecialMob)
                hp.text = Localization.Get("Text_SpecialMob_HpString");
        }
        
        if (atk != null)
        {
            atk.text = statInfo.ATK.ToString();
        }

        if (def != null)
        {
            def.text = statInfo.DEF.ToString();
        }

        if (atk_speed != null)
        {
            atk_speed.text = statInfo.AtkSpeed.ToString();
        }

        if (move_speed != null)
        {
            move_speed.text = statInfo.MoveSpeed.ToString();
        }

        if (critical != null)
        {
            // The cast truncates: CriRate 0.157 becomes 15.7 and shows 15%, where the
            // CharacterInformation overload rounds it to 16%.
            critical.text = ( (int)( statInfo.CriRate * 100f ) ).ToString() + "%";
        }

        if (critical_dmg != null)
        {
            critical_dmg.text = ( (int)( statInfo.CriDmgRate * 100f ) ).ToString() + "%";
        }

        if (resist != null)
        {
            // Resist and accuracy are shown as whole numbers without a percent sign; the cast
            // drops any fraction.
            resist.text = ( (int)( statInfo.ResistRate ) ).ToString();
        }


        if (accuracy != null)
        {
            accuracy.text = ( (int)( statInfo.AccuracyRate ) ).ToString();
        }

        if (receive_heal != null)
        {
            // Not rounded, so a fractional rate keeps its decimals: 0.125 shows 12.5%.
            receive_heal.text = ( statInfo.RecoveryRate * 100f ).ToString() + "%";
        }

        // Every slot is hidden first, so no slot stays visible from an earlier Initialize when
        // bShowSkill is false.
        foreach( SkillSlot skill in skillSlots )
        {
            skill.gameObject.SetActive( false );
        }
        if( bShowSkill )
        {
            InitializeSkills(statInfo.No, active_flags, passive, leader, active_levels );
        }

		PlayTweens();
    }

    /// <summary>
    /// Shows the buffed STAT values and colours each label light green when it differs from
    /// PureSTAT, higher or lower, and white otherwise. Skill slots are filled from baseInfo's own
    /// skill levels, and the two active skill level labels show level/max or are cleared.
    /// </summary>
    public void Initialize(CharacterInformation baseInfo, bool bShowSkill = true, bool bDisplayCoolTime = true, bool bShowActiveSkillLevel = false, bool bMob = false)
	{
		nVnum = baseInfo.vnum;

		ImmuneButtonActive();
        IsSpecialMobChecker();

		displaySkillDetail = bDisplayCoolTime;
		heroSlot.Initialize(baseInfo);

        if( practiceButton != null)
            practiceButton.SetActive(false);

        // Colours are set on every call, so a label that turned green for an earlier hero goes
        // back to white.
        Color colorUp = new Color(0.5f, 1f, 0.5f);
        Color colorNormal = Color.white;

        if (hp != null)
        {
            hp.text = baseInfo.STAT.HP.ToString();
            if (baseInfo.STAT.HP != baseInfo.PureSTAT.HP)
                hp.color = colorUp;
            else
                hp.color = colorNormal;

            if (isSpecialMob)
                hp.text = Localization.Get("Text_SpecialMob_HpString");
        }
        
        if (atk != null)
        {
            atk.text = baseInfo.STAT.ATK.ToString();
            if (baseInfo.STAT.ATK != baseInfo.PureSTAT.ATK)
                atk.color = colorUp;
            else
                atk.color = colorNormal;
        }

        if (def != null)
        {
            def.text = baseInfo.STAT.DEF.ToString();
            if (baseInfo.STAT.DEF != baseInfo.PureSTAT.DEF)
                def.color = colorUp;
            else
                def.color = colorNormal;
        }

        if (atk_speed != null)
        {
            atk_speed.text = baseInfo.STAT.AtkSpeed.ToString();
            if (baseInfo.STAT.AtkSpeed != baseInfo.PureSTAT.AtkSpeed)
                atk_speed.color = colorUp;
            else
                atk_speed.color = colorNormal;
        }

        if (move_speed != null)
        {
            move_speed.text = baseInfo.STAT.MoveSpeed.ToString();
            if (baseInfo.STAT.MoveSpeed != baseInfo.PureSTAT.MoveSpeed)
                move_speed.color = colorUp;
            else
                move_speed.color = colorNormal;
        }

        if (critical != null)
        {
            // Rounded rather than truncated: 0.157 becomes 15.7 and shows 16%.
            critical.text = ( Mathf.RoundToInt( baseInfo.STAT.CriRate * 100f ) ).ToString() + "%";
            if (baseInfo.STAT.CriRate != baseInfo.PureSTAT.CriRate)
                critical.color = colorUp;
            else
                critical.color = colorNormal;
        }

        if (critical_dmg != null)
        {
            critical_dmg.text = ( Mathf.RoundToInt( baseInfo.STAT.CriDmgRate * 100f ) ).ToString() + "%";
            if (baseInfo.STAT.CriDmgRate != baseInfo.PureSTAT.CriDmgRate)
                critical_dmg.color = colorUp;
            else
                critical_dmg.color = colorNormal;
        }

        if (resist != null)
        {
            resist.text = ( (int)( baseInfo.STAT.ResistRate ) ).ToString();
            if (baseInfo.STAT.ResistRate != baseInfo.PureSTAT.ResistRate)
                resist.color = colorUp;
            else
                resist.color = colorNormal;
        }


        if (accuracy != null)
        {
            accuracy.text = ( (int)( baseInfo.STAT.AccuracyRate ) ).ToString();
            if (baseInfo.STAT.AccuracyRate != baseInfo.PureSTAT.AccuracyRate)
                accuracy.color = colorUp;
            else
                accuracy.color = colorNormal;
        }

        if (receive_heal != null)
        {
            receive_heal.text = ( Mathf.RoundToInt( baseInfo.STAT.RecoveryRate * 100f ) ).ToString() + "%";
            if (baseInfo.STAT.RecoveryRate != baseInfo.PureSTAT.RecoveryRate)
                receive_heal.color = colorUp;
            else
                receive_heal.color = colorNormal;
        }
		
        if (bShowSkill) 
		{
            InitializeSkills(baseInfo);
		}
		else
		{
        	// With skills off every slot is hidden; with skills on, InitializeSkills hides them
        	// itself before filling them.
        	foreach( SkillSlot skill in skillSlots )
	            skill.gameObject.SetActive(false);
		}

        if (bShowActiveSkillLevel) 
		{
            if (skill1LevelLabel != null)
            {
                // Shows the base level against the maximum, for example 3/5; the rune bonus used
                // by the skill slots is not added here.
                skill1LevelLabel.text = baseInfo.skill_level_0.ToString() + "/" + baseInfo.skill_max_level_0.ToString();     
            }
            
            if (skill2LevelLabel != null)
            {
                skill2LevelLabel.text = baseInfo.skill_level_1.ToString() + "/" + baseInfo.skill_max_level_1.ToString();     
            }            
		}
		else
		{
            if (skill1LevelLabel != null)
            {
                // Cleared so that text from a previous hero does not remain.
                skill1LevelLabel.text = string.Empty;
            }

            if (skill2LevelLabel != null)
            {
                skill2LevelLabel.text = string.Empty;
            }  
		}

		PlayTweens();
	}

	public void Initialize(CHeroData baseInfo )
	{
		CharacterInformation hero = ConvertCHeroDataToCharacterInfo( baseInfo );
		// Initialize(hero) has already played the tweens; this call resets them to the start and
		// plays them once more.
		Initialize(hero);
		PlayTweens();
	}

	/// <summary>
	/// obj의 component중 UITweener를 찾아서 tween 활성화 시켜준다.
	/// </summary>
	protected void PlayTweens()
	{
		// Only tweens on this object are restarted, not those on children; resetting first makes a
		// reopened popup play them from the start again.
		UITweener[] tweens = GetComponents<UITweener> ();
		if (tweens != null) 
		{
			foreach( UITweener tween in tweens )
			{
                tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
	}
    #endregion

    #region Private
	/// <summary>
	/// Copies base data only: level, skill levels and PureSTAT keep their defaults, and HPMaximum
	/// is set equal to BaseHP.
	/// </summary>
	private CharacterInformation ConvertCHeroDataToCharacterInfo( CHeroData heroData )
	{
		return new CharacterInformation()
		{
			vnum = heroData.vnum,
			
			star_rate = heroData.StartStarRate,
			
			STAT = 
			{
				ATK = heroData.BaseATK,
				DEF = heroData.BaseDEF,
				HP = heroData.BaseHP,
				HPMaximum = heroData.BaseHP,
				
				CriRate = heroData.BaseCriRate,
                CriDmgRate = heroData.BaseCriDmgRate,
                AccuracyRate = heroData.BaseAccuracyRate,
                ResistRate = heroData.BaseResistRate,
				AtkSpeed = heroData.BaseAtkSpeed,
				MoveSpeed = heroData.BaseMoveSpeed,
				AtkRange = heroData.BaseAtkRange,
				RecoveryRate = heroData.BaseRecoveryRate
			}
		};
	}

	/// <summary>
	/// Packs the chosen skills into consecutive slots: up to the first three active skills whose
	/// active_flags entry is true, then the passive, then the leader, each only while a slot is
	/// free. With flags {true,false,true} and three active skills, skill 0 goes to slot 0, skill 2
	/// to slot 1, the passive to slot 2 and the leader to slot 3. active_flags is indexed by skill
	/// position, so it needs an entry for each of the first three active skills. When it is null no
	/// active skill is shown and the passive takes slot 0.
	/// </summary>
	protected void InitializeSkills(int vnum, bool[] active_flags, bool passive, bool leader, int[] active_levels = null )
	{
		GameDataTable.CSkillContainer skills = GameDataTable.Instance().GetSkills(vnum);

        foreach (SkillSlot skill in skillSlots)
        {
            skill.gameObject.SetActive(false);
        }
        
		if (skills == null) return;

		int index = 0;

		if (active_flags != null)
        {
            for (int i = 0; i < skills.activeSkills.Count; i++)
            {
                if (index < skillSlots.Length && i < 3)
                {
					if( active_flags[i] == false ) continue;
                    var skill = skills.activeSkills[i];
                    if (skill == null) continue;	

					// Without an active_levels entry the slot shows level 1 of 1; with one, the
					// maximum comes from GameDataTable for that skill position.
					int now_level = 1;
					int max_level = 1;
					if( active_levels != null && i < active_levels.Length )
					{
						now_level = active_levels[i];
						max_level = GameDataTable.Instance().GetSkillLevelMax(vnum, i);
					}
                    skillSlots[index].gameObject.SetActive(true);
					// The same level is passed twice because no rune bonus applies on this path.
					skillSlots[index].Initialize(skill, false, false, now_level, now_level, max_level);
                    ++index;
                }
            }
        }

        if (skills.passiveSkill != null && passive)
        {
            if (index < skillSlots.Length)
            {
                skillSlots[index].gameObject.SetActive(true);
                skillSlots[index].Initialize(skills.passiveSkill, true, false, 1, 1, 1);
                ++index;
            }
        }

        if (skills.leaderSkill != null && leader)
        {
            if (index < skillSlots.Length)
            {
                skillSlots[index].gameObject.SetActive(true);
                skillSlots[index].Initialize(skills.leaderSkill, false, true, 1, 1, 1);
                ++index;
            }
        }
	}

    /// <summary>
    /// Fills active skills into slots from 0 in table order, but puts the passive in slot 2 and the
    /// leader in slot 3, so skillSlots needs at least four entries when those skills exist.
    /// </summary>
    protected void InitializeSkills(CharacterInformation baseInfo)
    {
        GameDataTable.CSkillContainer skills = GameDataTable.Instance().GetSkills(baseInfo.vnum);

        foreach (SkillSlot skill in skillSlots)
        {
            skill.gameObject.SetActive(false);
        }
        if (skills == null) return;

        int index = 0;
		// Three values per active skill: the base level, the base plus the rune SkillLevelUp
		// bonus, and the maximum. Active skill k reads entries 3k to 3k+2; skill_level_1 of 4 with
		// a bonus of 1 and a maximum of 5 gives 4, 5, 5 for skill 1.
		int[] levels = new int[] {
			baseInfo.skill_level_0,
			baseInfo.skill_level_0 + baseInfo.SPECIAL_RUNE_STAT.SkillLevelUp,
			baseInfo.skill_max_level_0,
			baseInfo.skill_level_1,
			baseInfo.skill_level_1 + baseInfo.SPECIAL_RUNE_STAT.SkillLevelUp,
			baseInfo.skill_max_level_1,
			baseInfo.skill_level_2,
			baseInfo.skill_level_2 + baseInfo.SPECIAL_RUNE_STAT.SkillLevelUp,
			baseInfo.skill_max_level_2
		};

        foreach (var skill in skills.activeSkills)
        {
			if (index < skillSlots.Length && index * 2 < levels.Length)
            {
                skillSlots[index].gameObject.SetActive(true);
				skillSlots[index].Initialize(skill, false, false, levels[index * 3], levels[index * 3 + 1], levels[index * 3 + 2]);
                ++index;
            }
        }

        if (skills.passiveSkill != null && index < skillSlots.Length)
        {
            skillSlots[2].gameObject.SetActive(true);
			skillSlots[2].Initialize(skills.passiveSkill, true, false, baseInfo.passive_level, baseInfo.passive_level, baseInfo.passive_max_level );
        }

        if (skills.leaderSkill != null && index < skillSlots.Length)
        {
            skillSlots[3].gameObject.SetActive(true);
            skillSlots[3].Initialize(skills.leaderSkill, false, true, baseInfo.leader_level, baseInfo.leader_level, baseInfo.leader_max_level );
        }
    }

	/// <summary>
	/// Opens a detail view for the clicked skill slot by cloning the skillPopup template under this
	/// popup and copying the slot's values into the clone's SkillSlot. Each click makes a new
	/// clone, and the template itself stays as it was.
	/// </summary>
	public void OnSkillPopup(GameObject skill)
	{
        GameObject clone = UtilFunctions.MakeClone(skillPopup);
        clone.SetActive(true);
        // Reparenting keeps the world pose, so the template's local position, rotation and scale
        // are copied afterwards to put the clone where the template sits.
        clone.transform.parent = gameObject.transform;
        clone.transform.localPosition = skillPopup.transform.localPosition;
        clone.transform.localRotation = skillPopup.transform.localRotation;
        clone.transform.localScale = skillPopup.transform.localScale;

		// 값 복사
		SkillSlot skillSlot = skill.GetComponent<SkillSlot>();
		SkillSlot cloneSlot = clone.GetComponent<SkillSlot>();
		// The last argument is displaySkillDetail as set by the most recent Initialize; the one
		// before it is always false.
		cloneSlot.Initialize( skillSlot.DESC, skillSlot.PASSIVE, skillSlot.LEADER, 
                                skillSlot.LEVEL, skillSlot.LEVEL_BY_RUNE, skillSlot.LEVEL_MAX,
                                false, displaySkillDetail );
	}

    #endregion

    #region Delegate
    public delegate void ON_EXTRA_DELEGATE();
    public ON_EXTRA_DELEGATE extra_delegate_func = null;
    #endregion

    #region Button
	/// <summary>
	/// Hides this popup's GameObject and then destroys it, where OnClose only hides it so it can be
	/// reused.
	/// </summary>
	public void OnDestroy()
	{
		gameObject.SetActive(false);
		Destroy(gameObject);
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

    public void OnExtraButton()
    {
        if (extra_delegate_func != null)
            extra_delegate_func();
    }

    /// <summary>
    /// Stores the callback that OnExtraButton runs and shows practiceButton. Initialize hides that
    /// button again, so call this after Initialize. With null the button still shows, but
    /// OnExtraButton does nothing.
    /// </summary>
    public void SetExtraButton(ON_EXTRA_DELEGATE func)
    {
        extra_delegate_func = func;
        
        if( practiceButton != null)
            practiceButton.SetActive(true);
    }
	#endregion

	/// <summary>
	/// Shows ImmuneButton only when ImmuneInfo reports true for nVnum and the popup is for a
	/// monster; for a hero it ends up hidden. Does nothing when either reference is unset.
	/// </summary>
	protected void ImmuneButtonActive()
	{
		if (immuneInfoPopupScript == null || ImmuneButton == null) { return; }
		
		if (ImmuneButton)
		{
			ImmuneButton.SetActive(immuneInfoPopupScript.ImmuneInfo( nVnum ));

			if( isMob == false )
				ImmuneButton.SetActive(false);
		}
	}

    protected void IsSpecialMobChecker()
    {
        // With no number set, the flag keeps the value from the previous call.
        if (nVnum == 0)
            return;

        // Only these five numbers count as special monsters; any other number clears the flag.
        if (nVnum == 920100 || nVnum == 920200 || nVnum == 920300 || nVnum == 920400 || nVnum == 920500)
            isSpecialMob = true;
        else
            isSpecialMob = false;
    }

	public void OnImmunePopupButton()
	{	
		if (immuneInfoPopupScript)
		{
			immuneInfoPopupScript.gameObject.SetActive(true);
			// Passes the name shown in heroSlot, so heroSlot must already be initialized.
			immuneInfoPopupScript.Initialize(nVnum, heroSlot.displayName.text);
		}
	}
}
