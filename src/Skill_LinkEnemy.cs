using UnityEngine;
using CSDataLibrary;

//-------------------------------------------------------------
// 공유 : 적 공격, 타겟팅시 첫 타겟 대상 중앙에 발생       
//-------------------------------------------------------------
public class Skill_LinkEnemy : Skill_LinkTeam
{
    public override TargetType Target
    {
        // Same link behaviour as Skill_LinkTeam but aimed at enemies.
        get { return TargetType.Enemy; }
    }
}
