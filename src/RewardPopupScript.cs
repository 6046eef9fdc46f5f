/*
 * Shows a popup listing rewards in a grid. RewardBase itself serves as the first reward entry, and
 * each further entry is a clone of it added to the grid and tracked in RewardList. Clones from the
 * previous call are destroyed at the start of the next one, so repeated Initialize calls do not
 * pile up entries. OnConfirm only hides the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class RewardPopupScript : MonoBehaviour 
{
	public UILabel title;
	public UILabel TopText;
	public UILabel BottomText;
	public UILabel RewardCount;
	
	public UIGrid RewardGrid;
	public GameObject RewardBase;
	
	protected List<GameObject> RewardList = new List<GameObject>();
	
	/// <summary>
	/// Short form that sets only the bottom text and count label and shows the popup. Title, top
	/// text and the reward grid keep their earlier contents.
	/// </summary>
	public void Initialize(string BottomMsg, string rewardCount)
	{
		this.BottomText.text = BottomMsg;
		this.RewardCount.text = rewardCount;
		this.gameObject.SetActive(true);
	}
	
	
	public struct RewardData
	{
		public CSDataLibrary.REWARD_TYPE type;
		public int count;
	}
	
	public void Initialize(string title, string topMsg, string bottomMsg, RewardData[] RewardArr)
	{
		// Only clones are in RewardList, so RewardBase survives and is reused. The rename marks
		// entries that are pending destruction, since Destroy takes effect at the end of the
		// frame.
		foreach(GameObject obj in RewardList)
		{
			obj.name = "Destory slot";
			Destroy(obj);
		}
		
		RewardList.Clear();
		
		this.title.text = title;
		
		TopText.text = topMsg;
		BottomText.text = bottomMsg;
		
		RewardBase.SetActive(true);
		
		for(int i = 0 ; i < RewardArr.Length ; i++)
		{
			// Entry 0 reuses RewardBase in place. Entries from 1 on are cloned from it after it
			// has already been set up, and each clone is then reinitialized with its own reward.
			if(i == 0)
			{
				RewardBase.name = "Reward : " + i;
				
				RewardSlot slot = RewardBase.GetComponentInChildren<RewardSlot>();
				if(slot)
				{
					slot.Initialize(RewardArr[i].type, RewardArr[i].count.ToString(), null, false);
				}
			}
			else
			{
				GameObject slotObj = Instantiate(RewardBase) as GameObject;
				
				slotObj.name = "Reward : " + i;
				
				RewardSlot slot = slotObj.GetComponentInChildren<RewardSlot>();
				if(slot)
				{
					slot.Initialize(RewardArr[i].type, RewardArr[i].count.ToString(), null, false);
				}
				
				RewardList.Add(slotObj);
				
				RewardGrid.AddChild(slotObj.transform);
			}
			
		}
		
		// Reposition lays out the grid immediately, and repositionNow asks for another layout pass
		// on the next update.
		RewardGrid.Reposition();
		RewardGrid.repositionNow = true;
		
		this.gameObject.SetActive(true);
	}
	
	public void OnConfirm()
	{
		this.gameObject.SetActive(false);
	}	
}
