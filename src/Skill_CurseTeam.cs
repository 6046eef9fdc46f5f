/*
 * Skill_Curse behaviour with its targeting type set to the team.
 */
using UnityEngine;

public class Skill_CurseTeam : Skill_Curse
{
	public override Skill.TargetType Target { get { return Skill.TargetType.Team; } }
}
