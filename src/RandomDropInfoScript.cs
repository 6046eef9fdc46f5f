/*
 * Popup for a random reward group. It shows the group's icon, adds one cloned slot per row of the
 * group's guild raid reward data, then resets the scroll view and grid. OnClose destroys it.
 */
using UnityEngine;
using System.Collections.Generic;
using CSDataLibrary;

public class RandomDropInfoScript : MonoBehaviour {
	public RandomTypeInfoSlot RandomTypeInfoBase;

	public UIScrollView TypeScrollView;
	public UIGrid TypeGrid;
	
	public UITexture icontex;

	public void Initialize(string groupID)
	{
		string path = GameDataTable.Instance().GetRewardIconPath(CSDataLibrary.REWARD_TYPE.RANDOM, string.Empty, groupID);
		icontex.mainTexture = UtilFunctions.GetTextureLoader().GetIcon(path);
		
		// groupID must be a decimal integer, since int.Parse throws FormatException otherwise.
		List<CGuildRaidTotalRewardGroupData> infolist = GameDataTable.Instance().GetGuildRaidTotalRewardGroupData(int.Parse(groupID));

		RandomTypeInfoBase.gameObject.SetActive(true);
		for(int i = 0; i < infolist.Count; i++)
		{
			GameObject newObject = UtilFunctions.MakeClone(RandomTypeInfoBase.gameObject, false);
			RandomTypeInfoSlot slot = newObject.GetComponent<RandomTypeInfoSlot>();
			slot.Initialize(infolist[i]);
		}

		RandomTypeInfoBase.gameObject.SetActive(false);

		TypeScrollView.ResetPosition();
		TypeGrid.repositionNow = true;
	}
	
	public void OnClose()
	{
		Destroy(gameObject);
	}
}
