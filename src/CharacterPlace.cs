/*
 * Tags a scene object with a side (player, enemy, arena enemy) and an index.
 */
using UnityEngine;

public class CharacterPlace : MonoBehaviour {

	public enum EPLACE_TYPE : int {
		PLAYER,
		ENEMY,
		ARENA_ENEMY,
	}
	public EPLACE_TYPE PlaceType;
	public int PlaceIndex;

}
