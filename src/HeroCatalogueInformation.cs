/*
 * Fills a hero stat panel and its skill slots from a character's stats and information.
 * SetStatInfo first runs Initializ once, which maps each stat name widget to the value label on
 * its first child. It then writes each formatted stat through SetAbilityValue, sets the level text
 * and calls SetSkills. SetSkills hides every slot, then shows the leader, passive and up to three
 * active skill slots that have data, and shows skillNotFound when none were shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroCatalogueInformation : MonoBehaviour
{
	public UILocalize HP;
	public UILocalize ATK;
	public UILocalize DEF;
	public UILocalize CRITICAL;
	public UILocalize CRITICAL_DMG;
	public UILocalize RESIST;
	public UILocalize ACCURACY;
	public UILocalize ATK_SPEED;
	public UILocalize RECOVERY;
	public UILocalize MOVE_SPEED;
	public UILabel LEVEL;

	public GameObject skillNotFound = null;
	public SkillSlot[] skillSlot;

	private bool bInit = false;

	/// <summary>
	/// Holds one value label per stat name widget, filled by Initializ.
	/// </summary>
	Dictionary<UILocalize, UILabel> values = new Dictionary<UILocalize, UILabel>();
	/// <summary>
	/// Slot layout: slot 0 is leader, slot 1 is passive, active skills start at slot 2.
	/// </summary>
	private const int ACTIVE_COUNT = 3;
	private const int PASSIVE_SLOT = 1;
	private const int LEADER_SLOT = 0;
	public void Initializ()
	{
		// Guard so the child lookups run only once per component.
		if (bInit)
			return;

		values[HP] = HP.transform.GetChild(0).GetComponent<UILabel>();
		values[ATK] = ATK.transform.GetChild(0).GetComponent<UILabel>();
		values[DEF] = DEF.transform.GetChild(0).GetComponent<UILabel>();
		values[CRITICAL] = CRITICAL.transform.GetChild(0).GetComponent<UILabel>();
		values[CRITICAL_DMG] = CRITICAL_DMG.transform.GetChild(0).GetComponent<UILabel>();
		values[RESIST] = RESIST.transform.GetChild(0).GetComponent<UILabel>();
		values[ACCURACY] = ACCURACY.transform.GetChild(0).GetComponent<UILabel>();
		values[ATK_SPEED] = ATK_SPEED.transform.GetChild(0).GetComponent<UILabel>();
		values[RECOVERY] = RECOVERY.transform.GetChild(0).GetComponent<UILabel>();
		values[MOVE_SPEED] = MOVE_SPEED.transform.GetChild(0).GetComponent<UILabel>();

		bInit = true;
	}

	public void SetStatInfo(CharacterStatInfo stat, CharacterInformation info)
	{
		if (!bInit)
			Initializ();

		SetAbilityValue<int>(HP, stat.HPMaximum, string.Empty);
		SetAbilityValue<int>(ATK, stat.ATK, string.Empty);
		SetAbilityValue<int>(DEF, stat.DEF, string.Empty);
		// Fractional rates become whole percentages, e.g. 0.254 becomes 25 and shows as +25%.
		SetAbilityValue<int>(CRITICAL, Mathf.RoundToInt(stat.CriRate * 100f), "+", "%");
		SetAbilityValue<int>(CRITICAL_DMG, Mathf.RoundToInt(stat.CriDmgRate * 100f), "+", "%");
		// Resist and accuracy are only rounded, with no scaling or prefix.
		SetAbilityValue<int>(RESIST, Mathf.RoundToInt(stat.ResistRate), string.Empty);
		SetAbilityValue<int>(ACCURACY, Mathf.RoundToInt(stat.AccuracyRate), string.Empty);
		SetAbilityValue<float>(ATK_SPEED, stat.AtkSpeed, string.Empty);
		SetAbilityValue<int>(RECOVERY, Mathf.RoundToInt(stat.RecoveryRate * 100f), "+", "%");
		SetAbilityValue<float>(MOVE_SPEED, stat.MoveSpeed, string.Empty);

		LEVEL.text = string.Format("Lv. {0}", stat.LEVEL);

		SetSkills(info);
	}


	public void SetAbilityValue<T>(UILocalize localLabel, T pure_stat, string pre_fix="", string post_fix = "")
	{
		if (localLabel == null)
			return;

		// Throws KeyNotFoundException for a widget that Initializ did not register.
		UILabel nameLabel = values[localLabel];
		nameLabel.text = pre_fix + pure_stat.ToString() + post_fix;
		values[localLabel] = nameLabel;
	}

	protected void SetSkills(CharacterInformation info)
	{
		if (skillSlot != null && skillSlot.Length > 0)
		{
			foreach (var slot in skillSlot)
			{
				if (slot != null)
					slot.gameObject.SetActive(false);
			}

			bool isFound = false;
			// On an inactive panel, all slots stay hidden and isFound stays false.
			if (this.gameObject.activeSelf)
			{
				if (info.SKILL_INFO != null)
				{
					// Level pairs are indexed by active skill position; there are only three,
					// which matches ACTIVE_COUNT.
					var skillInfos = new []
					{
						new {level = info.skill_level_0, max_level = info.skill_max_level_0},
						new {level = info.skill_level_1, max_level = info.skill_max_level_1},
						new {level = info.skill_level_2, max_level = info.skill_max_level_2},
					};
					
					if (info.SKILL_INFO.leaderSkill != null)
					{
						skillSlot[LEADER_SLOT].Initialize(info.SKILL_INFO.leaderSkill, false, true, info.leader_level, info.leader_level, info.leader_max_level); // 리더스킬 슬롯 지정해 주기
						skillSlot[LEADER_SLOT].gameObject.SetActive(true);
						isFound = true;
					}

					if (info.SKILL_INFO.passiveSkill != null)
					{
						skillSlot[PASSIVE_SLOT].Initialize(info.SKILL_INFO.passiveSkill, true, false, info.passive_level, info.passive_level, info.passive_max_level); // 패시브 스킬 슬롯 지정해 주기
						skillSlot[PASSIVE_SLOT].gameObject.SetActive(true);
						isFound = true;
					}

					for (int i = 0; i < info.SKILL_INFO.activeSkills.Count; i++)
					{
                        // Active skills past the third are ignored because they have no slot or
                        // level pair.
                        if (i >= ACTIVE_COUNT)
							continue;

						// Skips the leader and passive slots, so i=0 uses slot 2 and i=2 uses slot
						// 4; three actives need at least five slots.
						int j = i + 2;
						// The second level adds the rune's SkillLevelUp bonus to the base level.
						skillSlot[j].Initialize(info.SKILL_INFO.activeSkills[i], false, false, skillInfos[i].level, skillInfos[i].level + info.SPECIAL_RUNE_STAT.SkillLevelUp, skillInfos[i].max_level); // 액티브 스킬 슬롯 지정해 주기
						skillSlot[j].gameObject.SetActive(true);
						isFound = true;
                    }
				}
			}

			// Visible only when no slot was activated above.
			if (skillNotFound != null)
			{
				skillNotFound.SetActive(!isFound);
			}
		}
	}
}
