/*
 * Extends AI_Base so that, before the skill in slot Slot_Faraway, the owner heads for the world
 * origin and the skill waits until it is within move_radius, dies, or Slot_FarawayTimeout seconds
 * pass.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class AI_MoveCenter : AI_Base
{
    public int Slot_Faraway;
    public float Slot_FarawayTimeout = 5f;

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
            Vector3 goal = Vector3.zero;
            Owner.SelectTargetPos( goal );
            float timeout = Time.time + Slot_FarawayTimeout;
            while( Vector3.Distance( goal, Owner.LandPosition ) > Owner.move_radius && !Owner.IsDead && timeout > Time.time )
            {
                yield return null;
            }

        }
        
        yield return null;
    }
}
