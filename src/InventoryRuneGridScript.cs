/*
 * Shows runes in a grid by reusing a growing pool of cloned slot objects. Initialize clones only
 * as many extra copies as the new list needs, fills the first entries in list order, hides the
 * leftovers, and rebuilds the id-to-slot lookup that FindSlot and TryGetRuneSlotRuneInformations
 * read.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryRuneGridScript : MonoBehaviour
{
    public GameObject SlotBase;

	private CSUIElementViewGrid grid;
	private List<GameObject> objList = new List<GameObject>();
	private Dictionary<long, RuneSlot> runeSlots = new Dictionary<long, RuneSlot>();
	

	public void Initialize(List<RuneInformation> runeList, bool hideSelectMarker = true)
	{
		if (grid == null)
		{
			grid = GetComponent<CSUIElementViewGrid>();
		}
		int cnt1 = objList.Count;
		int cnt2 = runeList.Count;
		
		SlotBase.SetActive(true);
		// Example: 4 pooled objects and 6 runes clone 2 more; with 3 runes the fourth object is
		// hidden below.
		for (int i = cnt1; i < cnt2; ++i)
		{
			GameObject obj = UtilFunctions.MakeClone(SlotBase);
			objList.Add(obj);
		}
		SlotBase.SetActive(false);

		runeSlots.Clear();

		for (int i = 0; i < cnt2; ++i)
		{
			GameObject obj = objList[i];
			obj.SetActive(true);
			RuneSlot slot = obj.GetComponent<RuneSlot>();
			slot.Initialize(runeList[i]);
			if (hideSelectMarker)
			{
				slot.ShowSelectMarker(false);
			}
			// Dictionary.Add throws if two runes share an id.
			runeSlots.Add(slot.CurrentInfo.id, slot);
		}

		for (int i = cnt2; i < cnt1; ++i)
		{
			GameObject obj = objList[i];
			obj.SetActive(false);
		}

		grid.Clear();
		grid.Reposition();
		grid.scrollView.ResetPosition();
	}

	public RuneSlot FindSlot(long id)
	{
		RuneSlot slot = null;
		runeSlots.TryGetValue(id, out slot);
		return slot;
	}

	/// <summary>
	/// Skips empty slots and locked runes; order follows dictionary enumeration.
	/// </summary>
	public void TryGetRuneSlotRuneInformations(ref List<RuneInformation> runeInfos)
	{
		runeInfos.Clear();

		Dictionary<long, RuneSlot>.Enumerator it = runeSlots.GetEnumerator();
		while (it.MoveNext())
		{
			KeyValuePair<long, RuneSlot> pair = it.Current;
			if(pair.Value.isEmpty)
				continue;

			if(pair.Value.CurrentInfo.is_lock)
				continue;

			runeInfos.Add(pair.Value.CurrentInfo);
		}
	}
}
