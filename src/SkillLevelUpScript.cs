/*
 * Plays a step-by-step skill level-up display for one hero. CaptureSkills must run before the
 * hero's levels change; it stores the old levels of the three active skills, the passive skill and
 * the leader skill in slot order 0 to 4. Each later ProcessSkillLevelUp call compares those stored
 * levels with the hero's current ones, shows the next single level gained and raises the stored
 * level by one. When all five slots have caught up, it hides the object. Update keeps retrying the
 * icon until a texture is available.
 */
using UnityEngine;

public class SkillLevelUpScript : MonoBehaviour
{
    /// <summary>
    /// 胶懦 酒捞能器 按眉
    /// </summary>
    public UITexture skill_icon;
    /// <summary>
    /// 酒赣绊 残继蜡阿 按眉
    /// </summary>
    public GameObject passive;
    /// <summary>
    /// 府歹俊 隔荐乐绰 胶懦 傍康
    /// </summary>
    public GameObject leader;
    /// <summary>
    /// 胶懦贱
    /// </summary>
    public UILabel skill_name;
    /// <summary>
    /// 胶懦 酒捞能 酒厚俺 饭骇
    /// </summary>
    public UILabel skill_icon_level;
    /// <summary>
    /// 饭骇诀 饭骇
    /// </summary>
    public UILabel levelup;
    /// <summary>
    /// 饭骇诀 抗 饭骇
    /// </summary>
    public UILabel levelup_before;

    /// <summary>
    /// 酒捞叼
    /// </summary>
    protected long heroUID;
    /// <summary>
    /// 饭骇诀 龋窍扁 傈俊 其 胶懦狼 饭骇肺 飘笼窍绰单 技何.
    /// </summary>
    protected int[] original_active_Levels;
    /// <summary>
    /// 利侩凳
    /// </summary>
    protected int current_process_idx;
    /// <summary>
    /// 流立 龋免窍绊 乐绰 胶懦 沥焊
    /// </summary>
    protected GameDataTable.CSkillDesc currentSkillDesc;

    /// <summary>
    /// 传饭骇 傈俊 胶懦 饭骇技傈
    /// </summary>
    /// <param name="heroUID"></param>
    public void CaptureSkills(long heroUID)
    {
        this.heroUID = heroUID;

        CharacterInformation charInfo = UserDataManager.Instance().charInfo[heroUID];

        original_active_Levels = new int[]
        {
            charInfo.skill_level_0,
            charInfo.skill_level_1,
            charInfo.skill_level_2,
            charInfo.passive_level,
            charInfo.leader_level,
        };

        current_process_idx = 0;

        // Cancels any Invoke calls still pending on this component before a new sequence starts.
        CancelInvoke();
    }

    /// <summary>
    /// 饭骇诀楷免 泪擦 -> 1.01檬扁
    /// </summary>
    public void ProcessSkillLevelUp()
    {
        // Slots that gained no level, or whose max level is 0, are skipped within the same call.
        // The loop stops only after showing one level or after reaching index 5.
        while (true)
        {
            // 5俺狼 胶懦贰俊 措茄 Check绰 场矩促.
            if (current_process_idx == 5)
            {
                gameObject.SetActive(false);
                break;
            }

            CharacterInformation charInfo = UserDataManager.Instance().charInfo[heroUID];

            // Current levels are re-read on every pass, so the comparison always uses the hero's
            // latest data.
            int[] curr_levels = new int[5]
            {
                charInfo.skill_level_0,
                charInfo.skill_level_1,
                charInfo.skill_level_2,
                charInfo.passive_level,
                charInfo.leader_level,
            };

            int[] max_levels = new int[5]
            {
                charInfo.skill_max_level_0,
                charInfo.skill_max_level_1,
                charInfo.skill_max_level_2,
                charInfo.passive_max_level,
                charInfo.leader_max_level,
            };

            int active_level = original_active_Levels[current_process_idx];
            int curr_level = curr_levels[current_process_idx];
            int max_level = max_levels[current_process_idx];

            // Example for slot 0 with stored 3 and current 5: the first call shows Lv. 4 over Lv.
            // 3. The second call shows Lv. 5, and because the levels are now equal it moves on to
            // slot 1.
            if (max_level > 0 && active_level < curr_level)
            {
                gameObject.SetActive(true);
                currentSkillDesc = null;

                // The stored level is advanced before display, so the labels show the new level
                // and the one below it.
                original_active_Levels[current_process_idx] += 1;
                active_level = original_active_Levels[current_process_idx];

                switch (current_process_idx)
                {
                    case 0:
                        currentSkillDesc = charInfo.SKILL_INFO.activeSkills[0];
                        break;
                    case 1:
                        currentSkillDesc = charInfo.SKILL_INFO.activeSkills[1];
                        break;
                    case 2:
                        currentSkillDesc = charInfo.SKILL_INFO.activeSkills[2];
                        break;
                    case 3:
                        currentSkillDesc = charInfo.SKILL_INFO.passiveSkill;
                        break;
                    case 4:
                        currentSkillDesc = charInfo.SKILL_INFO.leaderSkill;
                        break;
                }

                // A new level of 4 with max 10 gives "LV.4/10".
                skill_icon_level.text = "LV." + active_level + "/" + max_level;
                levelup.text = "Lv. " + active_level.ToString();
                levelup_before.text = "Lv. " + (active_level - 1).ToString();
                leader.SetActive(currentSkillDesc.SkillType == GameDataTable.CSkillDesc.ESkillType.Leader);
                passive.SetActive(currentSkillDesc.SkillType == GameDataTable.CSkillDesc.ESkillType.Passive);

                // RequestIcon starts the load, and GetIcon can still come back empty. In that case
                // Update fills the texture in later.
                LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
                textureLoader.RequestIcon("Skill/" + currentSkillDesc.IconPath);
                Texture tex = textureLoader.GetIcon ("Skill/" + currentSkillDesc.IconPath);
                skill_icon.mainTexture = tex;
                skill_name.text = currentSkillDesc.GetSkillName();

                // Switching the Anchor child off and on again makes its components receive
                // OnDisable and OnEnable once for each level shown.
                GameObject anchor_obj = UtilFunctions.FindChild(gameObject, "Anchor");
                anchor_obj.SetActive(false);
                anchor_obj.SetActive(true);

                // The slot is left only once its stored level reaches the current one; until then,
                // the next call shows its next level.
                if (active_level == curr_level)
                {
                    current_process_idx += 1;
                }

                break;
            }

            current_process_idx += 1;
        }
    }

    void Update () {
        // Polls every frame while the icon is empty, using the skill shown last.
        if(skill_icon.mainTexture == null)
        {
            LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
            Texture tex = textureLoader.GetIcon ("Skill/" + currentSkillDesc.IconPath);
            skill_icon.mainTexture = tex;
        }
    }
}
