/*
 * Fills the hero information page from the user's hero record with the given id: name, level, main
 * stats and skill slots, and closes the detail stat popup on request. Every label is null-checked,
 * so a layout may leave any of them unassigned.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Information page of a hero: name, level, main stats and skills of the user's hero with the
/// given id, and the detail stat popup.
/// </summary>
public class HeroInformationScript : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel hp;
	public UILabel atk;
	public UILabel def;
	public UILabel cri;
	public UILabel cri_dmg;
	public UILabel atk_speed;
	public UILabel move_speed;
	public SkillSlot[] skillSlots;
	public HeroDetailStatInfoScript detailStatInfo;

	public void ShowInformation(long heroId)
	{
		CharacterInformation info;
		if (!UserDataManager.Instance().charInfo.TryGetValue(heroId, out info))
			return;

		if (nameLabel != null)
			nameLabel.text = Localization.Get(info.proto.NAME);
		if (levelLabel != null)
			levelLabel.text = "Lv." + info.level.ToString();

		CharacterStatInfo stat = info.STAT;
		if (hp != null) hp.text = stat.HP.ToString();
		if (atk != null) atk.text = stat.ATK.ToString();
		if (def != null) def.text = stat.DEF.ToString();
		// Rates are shown as rounded percents.
		if (cri != null) cri.text = Mathf.RoundToInt(stat.CriRate * 100.0f).ToString() + '%';
		// A CriDmgRate of 1.5 is shown as "150%", and 0.255 as "26%".
		if (cri_dmg != null) cri_dmg.text = Mathf.RoundToInt(stat.CriDmgRate * 100.0f).ToString() + '%';
		if (atk_speed != null) atk_speed.text = stat.AtkSpeed.ToString();
		if (move_speed != null) move_speed.text = stat.MoveSpeed.ToString();

		if (skillSlots != null && info.SKILL_INFO != null)
		{
			List<GameDataTable.CSkillDesc> skills = info.SKILL_INFO.activeSkills;
			// Only three skill levels exist, so slots past the third, or past the hero's skill
			// count, are hidden.
			int[] LEVELs = new int[] { info.skill_level_0, info.skill_level_1, info.skill_level_2 };
			int skill_plus = info.SPECIAL_RUNE_STAT.SkillLevelUp;
			int[] MAX_LEVELs = new int[] { info.skill_max_level_0, info.skill_max_level_1, info.skill_max_level_2 };

			for (int i = 0; i < skillSlots.Length; ++i)
			{
				bool bShow = i < skills.Count && i < LEVELs.Length;
				skillSlots[i].gameObject.SetActive(bShow);
				if (bShow)
					skillSlots[i].Initialize(skills[i], false, false, LEVELs[i], LEVELs[i] + skill_plus, MAX_LEVELs[i]);
			}
		}
	}

	public void OnCloseDetailStatInfo()
	{
		// Closes only a popup that is open, so calling this with the popup hidden does nothing.
		if (detailStatInfo != null && detailStatInfo.gameObject.activeSelf)
			detailStatInfo.OnClose();
	}
}
