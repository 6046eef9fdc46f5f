/*
 * Extends AI_Base so that, before firing the skill in slot Slot_Faraway, the owner walks the
 * battle's hexagon points in turn for Slot_FarawayTimeout seconds.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class AI_HexagonMove : AI_Base
{
    public int Slot_Faraway;
    public float Slot_FarawayTimeout = 5f;
    int curIndex = 0;

    protected override IEnumerator ReadySkill(int slotNo)
    {
        // 특정 슬롯 실행전 지정한 위치로 이동.
        if( Slot_Faraway != slotNo )
        {
            yield break;
        }

        Battle battle = UtilFunctions.GetBattleScript();
        if( battle != null)
        {
            curIndex = 0;
            // Always restarts from the first point.
            Vector3 goal = battle.hexagonPosList[ curIndex++ ]; // 첫번째 위치 지정.
            Owner.SelectTargetPos( goal );
            float timeout = Time.time + Slot_FarawayTimeout;

            // Only death ends the walk early; reaching points just moves on to the next, so the
            // full timeout is always spent.
            while (!Owner.IsDead && timeout > Time.time)
            {
                if( Vector3.Distance( goal, Owner.LandPosition ) < Owner.move_radius )
                {
                    // 위치 지정됨. 다음 위치를 구함.
                    goal = battle.hexagonPosList[ curIndex++ ];
                    Owner.SelectTargetPos( goal );

                    // Wraps to 0 after the last point, so the walk cycles around the list.
                    if( curIndex >= battle.hexagonPosList.Count ) curIndex = 0;
                }

                yield return null;
            }
        }
        
        yield return null;
    }
}
