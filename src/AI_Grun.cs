/*
 * Before the skill in the Faraway slot fires, sends the owner toward the far side of the battle
 * ground and waits until it gets there.
 */
using UnityEngine;
using System.Collections;

public class AI_Grun : AI_Base
{
    public int Slot_Faraway;
    public float Slot_FarawayTimeout = 5.0f;

    protected override IEnumerator ReadySkill(int slotNo)
    {
        if (slotNo != Slot_Faraway)
            yield break;

        Battle battle = UtilFunctions.GetBattleScript();
        if (battle != null)
        {
            // Flips the owner's direction from the origin and scales it to GroundSize; at (3,0,4)
            // with GroundSize 10 the goal is (-6,0,-8).
            Vector3 goal = -Owner.LandPosition.normalized * battle.GroundSize;
            Owner.SelectTargetPos(goal, false);
            float timeout = Time.time + Slot_FarawayTimeout;
            // Checks every frame and stops once the owner is within move_radius of the goal, the
            // owner dies, or the timeout passes.
            while (Vector3.Distance(goal, Owner.LandPosition) > Owner.move_radius && !Owner.IsDead && timeout > Time.time)
                yield return null;
        }
        yield return null;
    }
}
