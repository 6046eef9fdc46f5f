/*
 * Runs a minion that plays each of its skills once, choosing the one with the largest RemainTime
 * each time, and kills the minion when its lifetime runs out. AI sets the battle reference that
 * FixedUpdate needs, and OnlySkill only sets that reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AI_Minion : AI_Base
{
    public float LifeTIme;
    Battle battle;

    public override IEnumerator AI()
    {
        battle = UtilFunctions.GetBattleScript();
        CurrentSkillIndex = -1;
        SequenceIndex = -1;
        // A separate list, so removing played skills does not change Skills.
        List<Skill> skillList = new List<Skill>(Skills);

        while (!Owner.IsDead && battle != null)
        {
            yield return null;

            // Skips frames while the battle is paused, or while the owner is waiting for enemies
            // or in any state whose name contains GoInside.
            if (battle.IsPlaying == false || Owner.StateName == "WaitEnemies" || -1 < Owner.StateName.IndexOf("GoInside"))
                continue;
            if (Sequence == null || Sequence.Length == 0)
            {
                Skill skill = null;
                // The first entry is taken even if disabled; a later entry replaces it only if
                // that entry is enabled and has a larger RemainTime.
                for (int i = 0; i < skillList.Count; ++i)
                {
                    if (null == skill || (skillList[i].enabled && skill.RemainTime < skillList[i].RemainTime))
                        skill = skillList[i];
                }
                // Only an empty list leaves skill null, so the loop ends after every skill has
                // played once.
                if (skill == null)
                    break;
                yield return StartCoroutine(PlaySkill(skill.Slot, 0, AggroType.None));
                skillList.Remove(skill);
            }
        }
        yield return null;
    }

    public override IEnumerator OnlySkill()
    {
        battle = UtilFunctions.GetBattleScript();
        yield return null;
    }

    void FixedUpdate()
    {
        if (battle && battle.IsPlaying && !Owner.IsDead)
        {
            LifeTIme -= Time.deltaTime;
            if (LifeTIme <= 0)
            {
                // Sets HP to zero and then applies a zero-damage hit from the owner to itself,
                // putting the state that Hit returns in place.
                Owner.characterInfo.HP = 0;
                Owner.SetState(Owner.Hit(new HitInfo(Owner, Owner, 0)));
            }
        }
    }
}
