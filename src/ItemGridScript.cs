/*
 * Keeps a list of items and builds one ItemSlot clone for each from a hidden template slot.
 * Initialize replaces the list and destroys the old clones. UpdateGrid then builds the clones once
 * and repositions the UIGrid, and does nothing more until Initialize runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemGridScript : MonoBehaviour 
{
	public List<NewItemInformation> itemInfos
		= new List<NewItemInformation>();

	public	ItemSlot	slotBase;

	protected	bool	bInitialized	= false;

	public	void	Initialize(NewItemInformation[] items)
	{
		itemInfos.Clear();
		itemInfos.AddRange(items);

		slotBase.gameObject.SetActive(false);
		
		foreach(ItemSlot item in GetComponentsInChildren<ItemSlot>())
		{
			if(item != slotBase)
			{
				// Destroy takes effect only at the end of the frame, so these slots are renamed
				// and hidden right away.
				item.gameObject.name = "Deleted";
				item.gameObject.SetActive(false);
				Destroy(item.gameObject);
			}
		}

		bInitialized	= false;
	}
	
	public	void	UpdateGrid()
	{
		if( bInitialized == true)
			return;
		
		int	index = 0;
		string	name = "Item";
		
		slotBase.gameObject.SetActive(true);
		foreach(NewItemInformation item in itemInfos)
		{
			GameObject	obj = UtilFunctions.MakeClone(slotBase.gameObject);
			ItemSlot	itemslot = obj.GetComponent<ItemSlot>();
			obj.SetActive(true);
			// Indices are padded to two digits; e.g. index 7 gives "Item07".
			obj.name = string.Format("{0}{1:D2}", name, index++);
			
			itemslot.Initialize(item);
		}
		slotBase.gameObject.SetActive(false);

		bInitialized	= true;
		
		GetComponent<UIGrid>().repositionNow = true;
		GetComponent<UIGrid>().Reposition();	
	}
}
