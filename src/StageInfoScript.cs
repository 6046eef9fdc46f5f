/*
 * Switches between the loot and monster views. OnMonsterInfo plays this object's tween and the
 * monster panel's child tween forward, and OnLootInfo plays both in reverse.
 */
using UnityEngine;

public class StageInfoScript : MonoBehaviour
{
	public GameObject[] LootInfo = new GameObject[3];
	public GameObject[] LootInfo_Gotten = new GameObject[3];
	public GameObject LootBig;
	public GameObject MonsterInfo;

	public void OnMonsterInfo()
	{
		GetComponent<UITweener>().enabled = true;
		GetComponent<UITweener>().PlayForward();
		MonsterInfo.SetActive(true);
		MonsterInfo.GetComponentInChildren<UITweener>().enabled = true;
		MonsterInfo.GetComponentInChildren<UITweener>().PlayForward();
	}

	public void OnLootInfo()
	{
		MonsterInfo.GetComponentInChildren<UITweener>().enabled = true;
		MonsterInfo.GetComponentInChildren<UITweener>().PlayReverse();
		gameObject.SetActive(true);
		GetComponent<UITweener>().PlayReverse();
	}
}
