/*
 * Item popup that fills its own ItemSlot, then moves to the cursor through ResetPosition.
 */
using UnityEngine;

public class ItemInfoScript : BaseInfoScript 
{
	public	void	Open(NewItemInformation itemInfo)
	{
		gameObject.SetActive(true);
		
		ItemSlot	item = GetComponent<ItemSlot>();
		item.Initialize(itemInfo);
		
		ResetPosition();
	}
}
