/*
 * Fills one skill slot UI from a skill description and level values: level labels, type markers,
 * name, text, cooldown, icon and a list of per-level descriptions. Initialize stores the values it
 * receives so the read-only properties can pass them on. Pressing the slot opens a detail view
 * with those values, trying a linked detail SkillSlot, then an InvSkillScript, then a SendMessage
 * to msgTarget. Releasing hides the InvSkillScript or messages msgTarget. On a language change the
 * slot re-runs Initialize with its stored values.
 */
using UnityEngine;

public class SkillSlot : MonoBehaviour
{
    /// <summary>
    /// 胶懦狼 石酒 饭骇 钎矫 技飘 笛捞搁 '/' 绝澜.
    /// </summary>
    public UILabel levelLabel;
    /// <summary>
    /// 胶懦狼 石酒 饭骇 钎矫 技飘啊 乐阑傈快 吝扁 素阿.
    /// </summary>
    public UILabel limitLabel;
    public UILabel skillTypeLabel;
    public UILabel cooltimeLabel;
    public UITexture skillTexture;
    public GameObject activeSkill;
    public GameObject passiveSkill;
    public GameObject leaderSkill;
    public SkillSlot detailSkillSlot;
    public InvSkillScript skillScript;
    public GameObject msgTarget;


    /// <summary>
    /// 胶懦俊 措茄 沥焊
    /// </summary>
    protected GameDataTable.CSkillDesc skillDesc;
    /// <summary>
    /// 捞 胶懦狼 饭骇
    /// </summary>
    protected int level;
    /// <summary>
    /// 饭捞呈 肯按捞 富阑 锭污 滴 楷捞利栏肺 焊咯焙 唱 -> 
    /// </summary>
    protected int level_by_rune;

    /// <summary>
    /// Highest level of the skill; Initialize clamps level_by_rune to this value.
    /// </summary>
    protected int level_limit;

    /// <summary>
    /// 胶懦狼 鸥涝阑 唱鸥朝 单捞磐
    /// passive 父 内靛俊辑 侥喊档废 老窜 true甫 狼固
    /// </summary>
    protected bool passive;
    /// <summary>
    /// When both this and passive are false, the slot is shown as an active skill.
    /// </summary>
    protected bool leader;

    /// <summary>
    /// 胶懦贱肺 产扁 傅捞迫萨 内靛俊辑
    /// <param name="skillDesc"> passive惯积 : Desc啊 Empty </param>
    /// <param name="level"> passive父 0捞 酒聪绊 1~ </param>
    /// </summary>
    public UILabel skillName;
    public UILabel skillExplanation;
    public UIScrollView scrollView;
    public UIGrid skillLevelExplantionGrid;
    public GameObject levelDescObject;
    #region property
    public bool LEADER
    {
        get
        {
            return leader;
        }
    }
    public bool PASSIVE
    {
        get
        {
            return passive;
        }
    }
    public int LEVEL
    {
        get
        {
            return level;
        }
    }
    public int LEVEL_BY_RUNE
    {
        get
        {
            return level_by_rune;
        }
    }
    public int LEVEL_MAX
    {
        get
        {
            return level_limit;
        }
    }
    public GameDataTable.CSkillDesc DESC
    {
        get
        {
            return skillDesc;
        }
    }
    #endregion property
    /// <summary>
    /// Does nothing while this slot's own object is inactive.
    /// </summary>
    public void OnButtonPressed()
    {
        if (!gameObject.activeSelf)
            return;

        if (detailSkillSlot != null)
        {
            detailSkillSlot.gameObject.SetActive(true);
            // The detail slot is initialized with bLocalization false and the cooldown display
            // switched on.
            detailSkillSlot.Initialize(DESC, PASSIVE, LEADER, LEVEL, LEVEL_BY_RUNE, LEVEL_MAX, false, true);
        }
        else if(skillScript != null)
        {
            skillScript.gameObject.SetActive(true);
            skillScript.InitializeSkill(DESC, PASSIVE, LEADER, LEVEL, LEVEL_BY_RUNE, LEVEL_MAX);
        }
        else if (msgTarget != null)
            msgTarget.SendMessage("OpenSkillDesc", this);
    }

    public void OnButtonReleased()
    {
        // Handles only the InvSkillScript and msgTarget branches of OnButtonPressed: it hides the
        // InvSkillScript view, or else sends CloseSkillDesc to msgTarget.
        if (skillScript != null)
        {
            skillScript.gameObject.SetActive(false);
        }
        else if (msgTarget != null)
            msgTarget.SendMessage("CloseSkillDesc",this);
    }

    public void Initialize(GameDataTable.CSkillDesc skill, bool bPassive, bool bLeader, int level, int level_by_rune, int level_limit, bool bLocalization = false, bool bDisplayCoolTime = false)
    {
        skillDesc = skill;
        this.level = level;
        // Clamp example: a rune level of 12 with a limit of 10 is stored and shown as 10.
        if (level_by_rune > level_limit)
            level_by_rune = level_limit;
        this.level_by_rune = level_by_rune;
        this.level_limit = level_limit;

        passive = bPassive;
        leader = bLeader;

        // bLocalization is true only when called from OnLocalization. A language refresh therefore
        // keeps an open detail slot open, while a normal call hides it.
        if (detailSkillSlot != null && bLocalization == false)
        {
            detailSkillSlot.gameObject.SetActive(false);
        }

        if (levelLabel != null)
        {
            // No level text is shown for a level of 0 or less, for a transcendence skill, or for a
            // skill at level 1 of 1.
            if (level_by_rune <= 0 || skill.IsTranscendence() ||
                (level_by_rune == 1 && level_limit == 1)
                )
            {
                if (levelLabel)
                    levelLabel.gameObject.SetActive(false);
                if (limitLabel)
                    limitLabel.gameObject.SetActive(false);
            }
            else
            {
                if (levelLabel)
                    levelLabel.gameObject.SetActive(true);
                if (limitLabel)
                    limitLabel.gameObject.SetActive(true);
                
                // Without a separate limit label, both numbers go into levelLabel. The
                // [FF0000]...[-] tags are NGUI colour markup and turn the number red when the rune
                // level exceeds the base level. Example with level 3, rune level 5 and limit 10:
                // the result is "[FF0000]5[-]/10". With a limit label it is "Lv.[FF0000]5[-]" plus
                // "10".
                if (limitLabel == null)
                {
                    if (level < level_by_rune)
                        levelLabel.text = string.Format("[FF0000]{0}[-]/{1}", level_by_rune, level_limit);
                    else
                        levelLabel.text = string.Format("{0}/{1}", level_by_rune, level_limit);
                }
                else
                {
                    if (level < level_by_rune)
                        levelLabel.text = string.Format("Lv.[FF0000]{0}[-]", level_by_rune);
                    else
                        levelLabel.text = string.Format("Lv.{0}", level_by_rune);
                    limitLabel.text = level_limit.ToString();
                }
            }
        }

        if (passiveSkill != null)
        {
            passiveSkill.SetActive(bPassive);
        }

        if (leaderSkill != null)
        {
            leaderSkill.SetActive(bLeader);
        }

        // The active marker appears only when the skill is neither passive nor leader.
        if (bLeader == false && bPassive == false)
        {
            if (activeSkill != null)
            {
                activeSkill.SetActive(true);
            }
        }
        else
        {
            if (activeSkill != null)
            {
                activeSkill.SetActive(false);
            }
        }

        if (skillName != null)
        {
            skillName.text = skill.GetSkillName();
        }

        if (skillExplanation != null)
        {
            // A rune level of 0 falls back to the level 1 description; the cooldown below does the
            // same.
            if (level_by_rune == 0)
            {
                skillExplanation.text = skill.GetSkillDesc(1);
            }
            else
            {
                skillExplanation.text = skill.GetSkillDesc(level_by_rune);
            }
        }

        if (cooltimeLabel != null)
        {
            cooltimeLabel.enabled = false;

            // A cooldown is shown only for active skills and only when requested. A null cooldown
            // string leaves the label disabled.
            bool bCoolTime = bDisplayCoolTime;
            if (bPassive || bLeader)
                bCoolTime = false;

            if (bCoolTime)
            {
                string cooltime = null;

                if (level_by_rune == 0)
                {
                    cooltime = skill.GetSkillCoolTime(1);
                }
                else
                {
                    cooltime = skill.GetSkillCoolTime(level_by_rune);
                }

                if (cooltime != null)
                {
                    cooltimeLabel.enabled = true;
                    // The localized "Text_Skill_CoolTime" string is a format that takes the
                    // cooldown as {0}.
                    cooltimeLabel.text = string.Format(Localization.Get("Text_Skill_CoolTime"), cooltime);
                }
            }
        }
        
        if (skillTexture != null)
        {
            LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
            textureLoader.RequestIcon("Skill/" + skill.IconPath);
            Texture tex = textureLoader.GetIcon ("Skill/" + skill.IconPath);
            skillTexture.mainTexture = tex;
        }

        if (levelDescObject != null)
        {
            levelDescObject.SetActive(true);

            // Old level rows are cleared before rebuilding, skipping the template. Each row is
            // renamed and deactivated at once because Destroy removes it only at the end of the
            // frame.
            System.Collections.Generic.List<Transform> child = skillLevelExplantionGrid.GetChildList ();
            foreach (Transform Obj in child) {
                if (levelDescObject == Obj.gameObject)
                    continue;
                Obj.gameObject.name = "DELETED";
                Obj.gameObject.SetActive(false);
                GameObject.Destroy(Obj.gameObject);
            }


            if( skill.IsTranscendence() == false ) // 檬岸档 胶懦篮 饭骇荐纳何啊 鞘夸绝澜.
            {
                // Builds one row per level from 2 to level_limit; a limit of 5 gives rows Lv.2 to
                // Lv.5. Level 1 gets no row.
                for (int i = 2; i <= level_limit; i++)
                {
                    GameObject tempObj = UtilFunctions.MakeClone(levelDescObject);
                    tempObj.name = "Level";
                    UILabel[] labels = tempObj.GetComponentsInChildren<UILabel>();
                    foreach (UILabel label in labels)
                    {
                        if (label.name == "Level")
                        {
                            label.text = "Lv." + i.ToString();

                            // Levels reached only through level_by_rune, above the base level, are
                            // tinted yellow, and levels up to the base level are white. Levels
                            // above level_by_rune keep the template colour. Example with level 3
                            // and rune level 5: Lv.2 and Lv.3 are white, Lv.4 and Lv.5 are yellow,
                            // and Lv.6 and up are unchanged.
                            if (i <= level_by_rune)
                            {
                                if (i > level)
                                {
                                    label.color = new Color(0.95686275f, 0.95686275f, 0.20784314f);
                                }
                                else
                                {
                                    label.color = Color.white;
                                }
                            }
                        }
                        else if (label.name == "Desc")
                        {
                            label.text = skill.GetSkillLevelDesc(i);

                            if (i <= level_by_rune)
                            {
                                if (i > level)
                                {
                                    label.color = new Color(0.95686275f, 0.95686275f, 0.20784314f);
                                }
                                else
                                {
                                    label.color = Color.white;
                                }
                            }
                        }
                    }
                }
            }
            

            // The template stayed active during cloning so the clones start active. It is hidden
            // again before the grid lays out its rows and the scroll view resets.
            levelDescObject.SetActive(false);
            skillLevelExplantionGrid.Reposition();
            scrollView.ResetPosition();
        }
    }

    void Update () 
    {
        // Re-reads the icon every frame, so a texture that finishes loading after Initialize still
        // appears.
        if (skillDesc != null)
        {
            if (skillTexture != null)
            {
                LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
                Texture tex = textureLoader.GetIcon ("Skill/" + skillDesc.IconPath);
                skillTexture.mainTexture = tex;
            }
        }
    }
	
    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    public void OnDestroy() 
    {
        gameObject.SetActive(false);
        GameObject.Destroy(gameObject);
    }

    void OnLocalization()
    {
        // NGUI sends OnLocalization when the language changes, and the stored values are passed
        // back with bLocalization true. bDisplayCoolTime keeps its default of false, so the
        // cooldown label ends up disabled.
        Initialize(DESC, PASSIVE, LEADER, LEVEL, LEVEL_BY_RUNE, LEVEL_MAX, true);
    }
}
