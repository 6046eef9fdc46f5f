/*
 * Holds inspector settings for laying out stage doors: normal, special and premium templates,
 * spacings, a row limit, counts, special floor numbers, and tower and culvert roots. It has no
 * behaviour of its own.
 */
using UnityEngine;

public class TowerOfExam_StageDoor_Creater : MonoBehaviour {
	//inspector
	public DUNGEON_DIFFICULTY	Difficulty;

	public GameObject baseObj;
	public GameObject baseObj_Special;

	public Vector2 spacing;
	public Vector2 spacing_Special;
	public float turnYUP = 0f;
	public int totalCount = 0;
	public int maximum_hori_count;
	public TowerScript towerRoot = null;
	public TowerOfExamCulvertScript CulvetRoot = null;

	public float lastStageScale;
	public int[] specialFloorNumber;
	public int primeumStartFloor;
	public GameObject baseObj_primeum;
	public GameObject baseObj_primeum_Special;
}
