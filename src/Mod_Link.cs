/*
 * Reshapes each hit taken by a character carrying this modifier, according to the owning skill's
 * LinkType. Uniform and ExceptOwner split the damage evenly across the skill's linked characters,
 * and OnlyOwner moves all of it onto the link target. The extra shares go to the other characters
 * as fresh OnHit messages, and the struck character keeps the reduced hit that is returned.
 * Forwarded hits are stamped with this type's hash code, so when they reach another carrier of
 * this modifier they pass through unchanged instead of being split again.
 */
using UnityEngine;
using CSUnitySystem;

// 연계 스킬 모디파이어
public class Mod_Link : Modifier
{
	/// <summary>
	/// LinkedInfos and LinkType are read from the skill on every hit, so a change to the linked
	/// list applies from the next hit on.
	/// </summary>
	protected Skill_LinkTeam Skill;	
	protected PlayerController Target;
	
	// 생성자
	public Mod_Link (Skill_LinkTeam inSkill, PlayerController inTarget)
    {
        Skill = inSkill;
        Target = inTarget;
    }
	
	public override HitInfo OnHit (PlayerController PC, HitInfo inHitInfo)
	{
        // A hit already forwarded by this modifier carries its hash in ExtraParam and is not
        // redistributed, which keeps linked characters from bouncing the same damage between each
        // other. With no linked characters, the hit is returned untouched.
        if (inHitInfo.ExtraParam != GetType().GetHashCode() && 0 < Skill.LinkedInfos.Count)
        {
            // 연계형 타입에 따라 데미지 분배
            switch (Skill.LinkType)
            {
                case Skill_LinkTeam.DamageLinkType.Uniform: // 균등
                case Skill_LinkTeam.DamageLinkType.ExceptOwner: // 제외
                    // 데미지 수치
                    int divIndex = Skill.LinkedInfos.Count;
                    // ExceptOwner leaves the link target out of the split. With 3 linked
                    // characters and 100 damage, Uniform gives 100 / 3 = 33 to each, while
                    // ExceptOwner gives 100 / 2 = 50 to each of the two others.
                    if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner)
                        --divIndex;

                    // An ExceptOwner link with only one entry yields no share, so the hit is
                    // returned as it came.
                    if (divIndex < 1) break;

                    // Integer division rounds down, and each share is at least 1.
                    inHitInfo.Damage = Mathf.Max(1, inHitInfo.Damage / divIndex);

                    if (inHitInfo.FixedDamage > 0) // 고정 수치 있으면 같이 균등처리
                    {
                        inHitInfo.FixedDamage = Mathf.Max(1, inHitInfo.FixedDamage / divIndex);
                    }                    

                    for (int i = 0; i < Skill.LinkedInfos.Count; ++i)
                    {
                        // Destroyed or missing characters are skipped. The struck character is
                        // skipped too, because it keeps its share through the returned hit.
                        if (Skill.LinkedInfos[i].PC)
                        {
                            // 제외는 대상자와 본인은 제외(이미 위에서 소진 완료)
                            if (Skill.LinkedInfos[i].PC != PC)
                            {
                                if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner)
                                {
                                    if (Skill.LinkedInfos[i].PC == Target)
                                        continue;
                                }

                                HitInfo hitInfo = new HitInfo(inHitInfo.Attacker, Skill.LinkedInfos[i].PC, inHitInfo.Damage);
                                hitInfo.bUseHitEffect = false;
                                hitInfo.bNoFreeze = true;
                                hitInfo.ExtraParam = GetType().GetHashCode();
                                hitInfo.IgnoreDefPoint = true; // 계산 안해줌
                                hitInfo.IgnoreDefPointAmount = 1.0f;
                                hitInfo.FixedDamage = inHitInfo.FixedDamage;
                                hitInfo.exInfo = inHitInfo.exInfo;
                                Skill.LinkedInfos[i].PC.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }

                    // 제외는 대상자는 데미지 0
                    if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner && PC == Target)
                    {
                        inHitInfo.Damage = 0;
                        inHitInfo.FixedDamage = 0;
                    }

                    break;
                
                // The full hit, not a share, goes to the link target, and the struck character
                // takes nothing. When the target itself is struck, the hit is returned as it came.
                case Skill_LinkTeam.DamageLinkType.OnlyOwner: // 집중
                    // 데미지 전송
                    // 따로 데미지 연산 안하기 때문에, 계수 없이 해당 PC에 데미지 전달
                    if (Target != PC)
                    {
                        HitInfo hitInfo = new HitInfo(inHitInfo.Attacker, Target, inHitInfo.Damage);
                        hitInfo.bUseHitEffect = false;
                        hitInfo.bNoFreeze = true;
                        hitInfo.ExtraParam = GetType().GetHashCode();
                        hitInfo.IgnoreDefPoint = true; // 계산 안해줌
                        hitInfo.IgnoreDefPointAmount = 1.0f;
                        hitInfo.FixedDamage = inHitInfo.FixedDamage;
                        hitInfo.exInfo = inHitInfo.exInfo;

                        Target.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);

                        // 대상자는 데미지 0
                        inHitInfo.Damage = 0;
                        inHitInfo.FixedDamage = 0;
                    }
                    break;
            }
		}
		
		return inHitInfo;
	}
	
	#region variable

    #endregion

    #region public method

    #endregion
}
