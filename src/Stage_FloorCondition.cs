/*
 * Passes this stage's floor condition and effect object to the current Battle on Start.
 */
using UnityEngine;

public class Stage_FloorCondition : MonoBehaviour {

	public BATTLE_FLOOR_CONDITION	eFloorCondition;
	public GameObject				floorFX = null;

	void Start () {
		if (Battle.Current != null)
		{
			Battle.Current.SetBattleFloorCondition(eFloorCondition, floorFX);
		}
	}
	
}
