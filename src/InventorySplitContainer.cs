/*
 * Splits items into pages of MaxCountPerPage, one cloned page object per page, each with an
 * ItemGridScript that receives its slice. Pages are created up front without slots; every frame
 * UpdateViews builds the slots of pages whose screen bounds overlap the screen height, shows them,
 * refreshes selection and equip markers from invScript, and hides pages that are off screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventorySplitContainer : MonoBehaviour
{
    public UIGrid PageGrid;
	public GameObject PageObject;
	public InventoryScript invScript;
    public int MaxCountPerPage = 10;

    protected List<NewItemInformation> itemInfos = new List<NewItemInformation>();
    protected List<GameObject> itemPages = new List<GameObject>();
    protected Dictionary<GameObject, ItemGridScript> itemGridScripts = new Dictionary<GameObject, ItemGridScript>();

	public void Initialize(NewItemInformation[] items)
	{
		itemInfos.Clear();
		itemInfos.AddRange(items);
		
		// Ceiling division: 23 items at 10 per page give 2 full pages plus 1, so 3 pages.
		int totalPage = itemInfos.Count / MaxCountPerPage;
		if (itemInfos.Count % MaxCountPerPage > 0) totalPage++;
		
		foreach (GameObject go in itemPages)
		{
			Destroy(go);
			go.SetActive(false);
			go.name = "Deleted";
		}
		itemPages.Clear();
		itemGridScripts.Clear();
		
		PageObject.SetActive(true);
		for (int i = 0; i < totalPage; i++)
		{
			// add clone
			GameObject page = UtilFunctions.MakeClone(PageObject);
			page.name = "Split" + i;
			page.transform.position = Vector3.zero;
			itemPages.Add(page);
			ItemGridScript script = page.GetComponentInChildren<ItemGridScript>();
			
			// load item icons
			int countItem = MaxCountPerPage;
			// Only the last page can be short; for 23 items the third page holds 23 - 20 = 3.
			if(itemInfos.Count < i * MaxCountPerPage + MaxCountPerPage)
			{
				countItem = itemInfos.Count - i * MaxCountPerPage;
			}
			
			itemGridScripts.Add(page, script);
			List<NewItemInformation> pageIds = itemInfos.GetRange(i * MaxCountPerPage, countItem);
			script.Initialize(pageIds.ToArray());
		}
		PageObject.SetActive(false);
		
		PageGrid.Reposition();
		PageGrid.repositionNow = true;
	}

	public void DeleteItem(long itemUID)
	{
		foreach (NewItemInformation info in itemInfos)
		{
			if(info.id == itemUID)
			{
				itemInfos.Remove(info);
				break;
			}
		}

		// Rebuilds all pages; ToArray copies the list before Initialize clears itemInfos.
		Initialize(itemInfos.ToArray());
	}

    void Update()
    {
       UpdateViews();
    }

    private void UpdateViews()
    {
        Camera camera = NGUITools.FindInParents<Camera>(gameObject);
        if (camera == null) return;

        float min_range = 0;
        float max_range = Screen.height;

        foreach (GameObject go in itemPages)
        {
            UIWidget widget = go.GetComponent<UIWidget>();
            Bounds b = widget.CalculateBounds();
            // Keeps the widget's bounds size but centres it on the page's screen position, then
            // tests vertical overlap with the range 0 to Screen.height.
            b.center = camera.WorldToScreenPoint(go.transform.position);

            if (b.min.y <= max_range && b.max.y >= min_range)
            {
                // UpdateGrid builds the slots only the first time after Initialize, so repeating
                // it each frame does no extra building.
                itemGridScripts[go].UpdateGrid();
                itemGridScripts[go].gameObject.SetActive(true);

				if(invScript != null)
				{
					ItemSlot[] itemSlots = itemGridScripts[go].GetComponentsInChildren<ItemSlot>();
					foreach(ItemSlot itemSlot in itemSlots)
					{
						bool primarySelect = invScript.IsSelected(itemSlot.UID);
						bool subSelect = invScript.IsSelected(itemSlot.UID, true);
						// Marker 0 is for primary selection and 1 for sub selection; primary wins
						// when both apply.
						if(primarySelect)
						{
							itemSlot.ShowSelectMarker(0, true);
						}
						else if(subSelect)
						{
							itemSlot.ShowSelectMarker(1, true);
						}
						else
						{
							itemSlot.ShowSelectMarker(0, false);
							itemSlot.ShowSelectMarker(1, false);
						}

						bool primaryEquiped = invScript.IsEquipped(itemSlot.UID);
						bool subEquiped = invScript.IsEquipped(itemSlot.UID, true);
						if(primaryEquiped || subEquiped)
						{
							itemSlot.SetEquip(true, subEquiped);
						}
					}
				}
            }
            else
            {
                itemGridScripts[go].gameObject.SetActive(false);
            }
        }
    }
}
