/*
 * Shows guild war battle records in a grid by reusing a pool of cloned slot objects. Each record
 * fills one slot, surplus slots are hidden, and then the grid is laid out again and scrolled back
 * to the start.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.script.Guild.GuildWar;

public class GuildWarBattleRecordList : MonoBehaviour
{
	public CSUIElementViewGrid Grid;
	public GameObject BaseItem;

	List<GameObject> gridItemList = new List<GameObject>(100);
	
	public void Initialize(bool isDefenceInfo, BattleRecordInfo[] battleRecords)
	{
		if (battleRecords == null)
			battleRecords = new BattleRecordInfo[0];

		// The template is active only while slots are cloned from it. It is hidden again after the
		// loops.
		BaseItem.SetActive(true);
		for (int i = 0; i < battleRecords.Length; i++)
		{
			BattleRecordInfo info = battleRecords[i];
			if (i < gridItemList.Count)
			{
				var item = gridItemList[i];
				item.SetActive(true);
				var slot = item.GetComponent<GuildWarBattleRecordSlot>();
				slot.Initialize(isDefenceInfo, info);
			}
			else
			{
				var item = UtilFunctions.MakeClone(BaseItem);
				gridItemList.Add(item);

				var slot = item.GetComponent<GuildWarBattleRecordSlot>();
				slot.Initialize(isDefenceInfo, info);
			}
		}

		// Example: with 5 pooled slots and 3 records, slots 3 and 4 are hidden. With 7 records, 2
		// new clones are added instead. Null records count as empty, which hides every slot.
		for (int i = battleRecords.Length; i < gridItemList.Count; i++)
		{
			var item = gridItemList[i];
			item.SetActive(false);
		}
		BaseItem.SetActive(false);

		Grid.Clear();
		Grid.Reposition();

		Grid.scrollView.ResetPosition();
	}
}
