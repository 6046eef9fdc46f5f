/*
 * Redistributes hits among a link skill's characters much like its base class, but replaces OnHit
 * entirely without calling the base version. Uniform and ExceptOwner split the damage the same
 * way. Here each forwarded hit is built with different attacker and target slots depending on the
 * entry's position in the list. A DivisionOwner mode lets the first linked character keep a
 * Skill.Amount share of its own hits and spreads the rest over the other entries. Forwarded hits
 * carry this type's hash in ExtraParam, so another carrier of this modifier passes them through
 * unchanged.
 */
using UnityEngine;
using CSUnitySystem;

// 연계 스킬 모디파이어
public class Mod_LinkTarget : Mod_Link
{
	#region variable

    #endregion

    #region public method
	
	// 생성자
	public Mod_LinkTarget (Skill_LinkTeam inSkill, PlayerController inTarget)
		:base(inSkill, inTarget)
    {
    }
		
	public override HitInfo OnHit (PlayerController PC, HitInfo inHitInfo)
	{
        if (inHitInfo.ExtraParam != GetType().GetHashCode() && 0 < Skill.LinkedInfos.Count)
        {
            // 연계형 타입에 따라 데미지 분배
            switch (Skill.LinkType)
            {
                case Skill_LinkTeam.DamageLinkType.Uniform: // 균등
                case Skill_LinkTeam.DamageLinkType.ExceptOwner: // 제외
                    // 데미지 수치
                    int divIndex = Skill.LinkedInfos.Count;
                    if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner)
                        --divIndex;

					if( divIndex < 1 ) break;

                    inHitInfo.Damage = Mathf.Max(1, inHitInfo.Damage / divIndex);
                    if (inHitInfo.FixedDamage > 0) // 고정 수치 있으면 같이 균등처리
                    {
                        inHitInfo.FixedDamage = Mathf.Max(1, inHitInfo.FixedDamage / divIndex);
                    }

                    for (int i = 0; i < Skill.LinkedInfos.Count; ++i)
                    {
                        if (Skill.LinkedInfos[i].PC)
                        {
                            // The hit character already takes its share through inHitInfo.
                            if (Skill.LinkedInfos[i].PC == PC)
                                continue;

                            // 제외는 대상자는 무시
                            if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner)
                            {
                                if (Skill.LinkedInfos[i].PC == Target)
                                    continue;
                            }

                            // Entry 0 gets a hit built with the original attacker first and entry
                            // 0 second. Every other entry gets one built with entry 0 first and
                            // the original attacker second. The message itself always goes to
                            // entry i.
                            PlayerController attacker = i == 0 ? inHitInfo.Attacker : Skill.LinkedInfos[0].PC;
                            PlayerController target = i == 0 ? Skill.LinkedInfos[0].PC : inHitInfo.Attacker;
                            HitInfo hitInfo = new HitInfo(attacker, target, inHitInfo.Damage);
                            hitInfo.bUseHitEffect = false;
                            hitInfo.bNoFreeze = true;
                            hitInfo.ExtraParam = GetType().GetHashCode();
                            hitInfo.IgnoreDefPoint = true;
                            hitInfo.IgnoreDefPointAmount = 1.0f;
                            hitInfo.FixedDamage = inHitInfo.FixedDamage;
                            hitInfo.exInfo = inHitInfo.exInfo;
                            
                            Skill.LinkedInfos[i].PC.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    // 제외는 대상자는 데미지 0
                    if (Skill.LinkType == Skill_LinkTeam.DamageLinkType.ExceptOwner && PC == Target)
                    {
                        inHitInfo.Damage = 0;
                        inHitInfo.FixedDamage = 0;
                    }
                    break;

			// Only hits on the first linked character are shared out here; a hit on any other
			// linked character is returned unchanged.
			case Skill_LinkTeam.DamageLinkType.DivisionOwner: // 분배
                // 대미지 퍼센트 다른 타겟에게 전달
                if (Skill.LinkedInfos[0].PC == PC)
                {
					// Shares go to every entry after the first, so at least two entries are
					// needed; otherwise the hit is left alone.
					int linkedDivIndex = Skill.LinkedInfos.Count-1;
                    if (linkedDivIndex < 1) break;
                    
					// Example with 100 damage, Amount 0.4 and three entries: the first entry keeps
					// RoundToInt(40) = 40, and each of the other two gets (100 - 40) / 2 = 30.
					int OwnerDamage = Mathf.RoundToInt(inHitInfo.Damage * Skill.Amount);
                    int OwnerFixedDamage = 0;
                    if (inHitInfo.FixedDamage > 0) // 고정 수치 있으면 같이 균등처리
	                {
                        OwnerFixedDamage = Mathf.RoundToInt(inHitInfo.FixedDamage * Skill.Amount);
	                }

                    int inDamage = inHitInfo.Damage;
                    int inFixedDamage = inHitInfo.FixedDamage;


                    int LinkedDamage = inDamage - OwnerDamage;
                    int LinkedFixedDamage = 0;
                    // With Amount above 1 the kept share exceeds the hit, for example 150 of 100,
                    // so the other entries get 0 instead of a negative amount. Otherwise each of
                    // their shares is at least 1.
                    if (LinkedDamage < 0)
                    {
                        LinkedDamage = 0;
                    }
                    else
                    {
                        LinkedDamage = Mathf.Max(1, LinkedDamage / linkedDivIndex);
                    }

                    if (inFixedDamage > 0) // 고정 수치 있으면 같이 균등처리
	                {
                        int LinkedFixedTargetDamage = inFixedDamage - OwnerFixedDamage;
                        LinkedFixedDamage = Mathf.Max(1, LinkedFixedTargetDamage / linkedDivIndex);
	                }

                    for (int i = 0; i < Skill.LinkedInfos.Count; ++i)
                    {
						// Entry 0 is skipped because it takes OwnerDamage through the returned
						// hit.
						if(i != 0)
						{
                            PlayerController attacker = Skill.LinkedInfos[0].PC;
                            PlayerController target = Skill.LinkedInfos[i].PC;
							HitInfo hitInfo = new HitInfo(attacker, target, LinkedDamage);

							hitInfo.bUseHitEffect = false;
							hitInfo.bNoFreeze = true;
							hitInfo.ExtraParam = GetType().GetHashCode();
							hitInfo.IgnoreDefPoint = true;
							hitInfo.IgnoreDefPointAmount = 1.0f;
                            hitInfo.FixedDamage = LinkedFixedDamage;
							hitInfo.exInfo = inHitInfo.exInfo;
                            
							Skill.LinkedInfos[i].PC.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
						}
                    }
					
					// The struck first entry ends up with only its Amount share, both for normal
					// and for fixed damage.
					inHitInfo.Damage = OwnerDamage;
					inHitInfo.FixedDamage = OwnerFixedDamage;
                }                
                break;
            }
		}
		
		return inHitInfo;
	}
	
	#endregion
}
