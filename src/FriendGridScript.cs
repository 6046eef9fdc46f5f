/*
 * Rebuilds a grid of friend slots from an array: earlier clones are destroyed, the hidden slotBase
 * template is cloned once per friend, and each clone is filled with the friend's data and, when it
 * has a CharacterSlot, the leader's.
 */
using UnityEngine;

public class FriendGridScript : MonoBehaviour {
    
    public FriendSlot slotBase;

    void UpdateGrid(FriendInformation[] items)
    {
        slotBase.gameObject.SetActive(false);

        foreach(FriendSlot item in GetComponentsInChildren<FriendSlot>())
        {
            if (item != slotBase)
            {
                // Destroy takes effect only at frame end, so the rename keeps dying slots apart
                // from the new FriendNN ones meanwhile.
                item.gameObject.name = "Deleted";
                Destroy(item.gameObject);
            }
        }

        int n = 0;

        foreach (FriendInformation info in items)
        {
            GameObject itemObj = UtilFunctions.MakeClone(slotBase.gameObject, false);
            FriendSlot slot = itemObj.GetComponent<FriendSlot>();
            itemObj.SetActive(true);
            itemObj.name = string.Format("Friend{0:D2}", n);
            slot.Initialize(info);

			var charSlot = itemObj.gameObject.GetComponent<CharacterSlot> ();
			if (charSlot != null) 
			{
				charSlot.Initialize((CharacterInformation)info.leaderInfo, false);
			}

            ++n;
        }

        GetComponent<UIGrid>().repositionNow = true;
    }
}
