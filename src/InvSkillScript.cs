using UnityEngine;

/// <summary>
/// Skill description popup of the inventory, shown while a skill slot is pressed.
/// </summary>
public class InvSkillScript : MonoBehaviour
{
	public SkillSlot skillSlot;

	public void InitializeSkill(GameDataTable.CSkillDesc desc, bool bPassive, bool bLeader, int level, int level_by_rune, int level_max)
	{
		if (skillSlot != null)
			skillSlot.Initialize(desc, bPassive, bLeader, level, level_by_rune, level_max, false, true);
	}
}
