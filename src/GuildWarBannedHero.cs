/*
 * Shows the banned heroes as hero slots in a grid, reusing the item objects it made on earlier
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;
using CSProtocol;

public class GuildWarBannedHero : MonoBehaviour
{
    public UIGrid Grid;
    public GameObject BaseItem;

    List<GameObject> gridItemList = new List<GameObject>();

    public void Initialize(List<int> bannedVNums)
    {
        BaseItem.SetActive(true);
        // Item i is reused when it exists and cloned from BaseItem otherwise, so the list only
        // grows; BaseItem is active only during this loop, so the copies start active.
        for (int i = 0; i < bannedVNums.Count; ++i)
        {
            HeroSlot heroSlot = null;

            if (i < gridItemList.Count)
            {
                GameObject itemObj = gridItemList[i];
                itemObj.SetActive(true);
                heroSlot = itemObj.GetComponentInChildren<HeroSlot>();
            }
            else
            {
                GameObject itemObj = UtilFunctions.MakeClone(BaseItem, false);
                gridItemList.Add(itemObj);
                heroSlot = itemObj.GetComponentInChildren<HeroSlot>();
            }

            CSDataLibrary.CHeroData hero = GameDataTable.Instance().GetHeroInfo(bannedVNums[i]);
            // A vnum with no hero data hides its item but keeps its index, so later vnums stay
            // aligned with gridItemList.
            if (hero == null)
            {
                gridItemList[i].SetActive(false);
                continue;
            }
            heroSlot.Initialize(hero.vnum,
                0,
                0,
                false,
                false,
                false,
                false);
        }
        // Items left from earlier, longer lists are hidden; e.g. 5 items and 3 vnums hide items 3
        // and 4.
        for (int i = bannedVNums.Count; i < gridItemList.Count; ++i)
        {
            GameObject itemObj = gridItemList[i];
            itemObj.SetActive(false);
        }
        BaseItem.SetActive(false);
        Grid.Reposition();
    }
}
