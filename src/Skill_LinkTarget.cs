/*
 * Links the owner and the characters returned by FindTargets through one shared Mod_LinkTarget
 * modifier. OnSkillAttack first ends any cinematic slow motion and blackout. When the skill is
 * running, it then clears old effects and puts the owner at the front of the list, so the owner
 * becomes both target and link centre. Finally it gives every live character the modifier, a line
 * effect and a LinkDuration entry in linkInfos.
 */
using UnityEngine;
using System.Collections.Generic;

//-------------------------------------------------------------
// 공유 : 파티우선 자동으로 타겟
//-------------------------------------------------------------
public class Skill_LinkTarget : Skill_LinkTeam
{
    public override TargetType Target
    {
        get { return TargetType.Enemy; }
    }

    /// <summary>
    /// Replaces the base OnSkillAttack without calling it.
    /// </summary>
    protected override void OnSkillAttack(int impactIndex)
    {
        if (UseCinematicSlomo && battle)
        {
            // Slomo reset
            if (cinematic)
            {
                battle.SetSlomo(1.0f, 0.1f);
            }

            if (battleUI)
            {
                battleUI.EndBlackout(this);
            }
            cinematic = false;
        }

        if (inSkillAction == true)
        {
        
            ClearEffects();

            // Add effects
            List<PlayerController> targets = FindTargets(false);
            // With the owner inserted at index 0 the list is never empty, so target is always the
            // owner here and the owner is the first entry added to linkInfos.
            targets.Insert(0, owner);

            if (0 < targets.Count)
            {
                target = targets[0];

                AddStatusEffects(target, false, 0);                
                AddSkillEffects(target);                
            }		
		
            if (target)
            {
                linkTarget = target;

                List<PlayerController> targetList = targets;
                // One modifier instance is shared by every linked character, so all of them read
                // the same skill state.
                mod = new Mod_LinkTarget(this, target);

                for (int i = 0; i < targetList.Count; ++i)
                {
                    PlayerController pc = targetList[i];
                    
                    if (pc == null || pc.IsDead == true)
                        continue;

                    GameObject pObj = null;
                    if (LinkEffect != null)
                    {
                        // 연결이펙트 생성
                        EffectController targetEC = target.GetComponent<EffectController>();
                        GameObject targetObject = targetEC ? targetEC.centerObject : null;
                        if (targetObject == null)
                            targetObject = target.gameObject;
                        // Each line starts at the link target's centre object, or its root object
                        // when there is none, and points at the linked character's centre.
                        GameObject pLinkEffect = Instantiate(LinkEffect, targetObject.transform.position, targetObject.transform.rotation) as GameObject;

                        LineEffect lineComp = pLinkEffect.GetComponent<LineEffect>();
                        if (lineComp)
                        {
                            EffectController pcEC = pc.GetComponent<EffectController>();

                            lineComp.SetParent(targetObject);
                            lineComp.SetTarget(pcEC && pcEC.centerObject ? pcEC.centerObject : pc.gameObject);
                        }

                        pObj = pLinkEffect;
                    }

                    pc.AddModifier(mod);
                    linkInfos.Add(new TargetInfo
					{ PC = pc, Effect = pObj, Duration = LinkDuration,
					} );
                }
            }
        }
    }

}
