/*
 * Builds a grid of item slots by cloning one hidden template slot per item, but lazily: Initialize
 * stores a copy of the items, deletes earlier clones and clears the built flag. The next
 * UpdateGrid() call then does the real build once, and later calls do nothing until Initialize
 * runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryItemGridScript : MonoBehaviour
{
    public ItemSlot slotBase;

	protected bool bInitialized;
	protected List<NewItemInformation> itemInfos = new List<NewItemInformation>();

	public void Initialize(NewItemInformation[] items)
	{
		itemInfos.Clear();
		itemInfos.AddRange(items);
		slotBase.gameObject.SetActive(false);
		foreach (ItemSlot obj in GetComponentsInChildren<ItemSlot>())
		{
			if (obj != slotBase)
			{
				// Renamed and hidden first because Destroy only takes effect at the end of the
				// frame.
				obj.gameObject.name = "Deleted";
				obj.gameObject.SetActive(false);
				Destroy(obj.gameObject);
			}
		}
		bInitialized = false;
	}

	public void UpdateGrid()
	{
		if (!bInitialized)
		{
			UpdateGrid(itemInfos.ToArray());
			bInitialized = true;
		}
	}

	public void Clear()
	{
		foreach (ItemSlot obj in GetComponentsInChildren<ItemSlot>())
		{
			if (obj != slotBase)
			{
				obj.gameObject.name = "Deleted";
				obj.gameObject.SetActive(false);
				Destroy(obj.gameObject);
			}
		}
	}

	public void UpdateGrid(NewItemInformation[] items)
	{
		slotBase.gameObject.SetActive(false);

		Clear();
		
		// add new clones
		int num = 0;
		if (items != null)
		{
			foreach (NewItemInformation item in items)
			{
				GameObject slot = UtilFunctions.MakeClone(slotBase.gameObject);
				ItemSlot ItemSlotScript = slot.GetComponent<ItemSlot>();
				slot.SetActive(true);
				// Zero-padded to two digits, so the third item gets Item02.
				slot.name = string.Format("Item{0:D2}", num++);
				ItemSlotScript.Initialize(item);
			}
		}
		GetComponent<UIGrid>().repositionNow = true;
		GetComponent<UIGrid>().Reposition();
	}
}
