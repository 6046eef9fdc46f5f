/*
 * When an attack event fires during the skill action, applies skill and status effects to the
 * owner first and then to each found target inside the radius. For each target it first spawns the
 * hit effect picked by impactIndex at the target's land position, then runs PostApplyAddStatus.
 */
using System.Collections.Generic;
using UnityEngine;

public class Skill_AddStatus : Skill
{
    public override TargetType Target { get { return TargetType.Enemy; } }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);
        if (inSkillAction)
        {
            AddSkillEffects(Owner);
            AddStatusEffects(Owner, false);

            List<PlayerController> targets = FindTargets(false, false, false);
            for (int i = 0; i < targets.Count; ++i)
            {
                if (!IsInRadius(targets[i]))
                    continue;

                // A negative impactIndex means no impact effect, and an index past the end of
                // hitEffects is skipped too.
                if (-1 < impactIndex)
                {
                    EffectController effectController = GetComponent<EffectController>();
                    if (effectController && impactIndex < effectController.hitEffects.Length)
                    {
                        GameObject impact = effectController.hitEffects[impactIndex];
                        if (impact != null)
                        {
                            GameObject tmp = Instantiate(impact, targets[i].LandPosition, targets[i].transform.rotation) as GameObject;
                            // The spawned effect is given its target and half the target's skin
                            // height as its size, and both receivers are optional.
                            tmp.SendMessage("SetTarget", targets[i].gameObject, SendMessageOptions.DontRequireReceiver);
                            tmp.SendMessage("SetSize", targets[i].skinHeight / 2f, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }

                AddSkillEffects(targets[i]);
                AddStatusEffects(targets[i], false);
                PostApplyAddStatus(targets[i]);
            }
        }
    }
}
