/*
 * A stationary PlayerController: it never moves or takes knockback, reacts to hits only once its
 * HP is gone, and turns every move order into its next AI step.
 */
using UnityEngine;
using System.Collections;

public class PlayerController_Tower : PlayerController
{
    protected override bool CanMove() { return false; }
    public override void SetPushPower(Vector3 pushPower, bool bLimit, eForceDirection _force) {}
    protected override void SetHitState(HitInfo info, bool forceHitMotion)
    {
        // Hits that leave HP above 0 change nothing here; the marker and floor indicator are
        // hidden only once the unit also reports IsDead.
        if (characterInfo.HP <= 0)
        {
            if (IsDead)
            {
                if (Marker) Marker.SetActive(false);
                if (floorCondition) floorCondition.SetActive(false);
            }
            SetState(Hit(info));
        }          
    }
    protected override IEnumerator MoveTargetPos(Vector3 Target, bool bRetainDirection)
    {
        // No path is walked; the coroutine hands control to the next AI state and ends after one
        // frame.
        SetState(DoNextAI());
        yield return null;
    }
}
