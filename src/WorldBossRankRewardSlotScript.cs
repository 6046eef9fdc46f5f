using UnityEngine;

/// <summary>
/// Fills one reward row from a CWorldBossReward entry: a rank label, an optional top-rank marker
/// and three reward slots.
/// </summary>
public class WorldBossRankRewardSlotScript : MonoBehaviour {

	protected CWorldBossReward Info;
	public RewardSlot[] RewardSlots;

	public UILabel RankLabel;

	public GameObject[] RankingObjects;

	public void Initialize(CWorldBossReward info)
	{
		Info = info;
		if(Info == null)
		{
			Debug.LogWarning("WorldBossRankRewardSlot Info is null");
			return;
		}
		RankingObjectEnable(0);
		// A RankMin of 0 marks a row defined by a percent range instead of ranks.
		if(Info.RankMin != 0)
		{
			// Example: RankMin 2 gives the label "2위" and shows RankingObjects[1], while RankMin 5
			// with RankMax 10 gives "5 ~ 10위" and no marker.
			if(info.RankMin < 4)
			{
				RankLabel.text = string.Format("{0}위",info.RankMin);
				RankingObjectEnable(info.RankMin);
			}
			else
			{
				RankLabel.text = string.Format("{0} ~ {1}위",info.RankMin,info.RankMax);
			}
		}
		else
		{
			RankLabel.text = string.Format("{0}% ~ {1}%",info.PercentMin,info.PercentMax);
		}

		// The reward slots are filled only when exactly three are assigned.
		if(RewardSlots.Length == 3)
		{
			RewardSlots[0].Initialize(Info.Reward_0_Type1,Info.Reward_0_Type2,Info.Reward_0_Type3,Info.Reward_0_Value);
			RewardSlots[1].Initialize(Info.Reward_1_Type1,Info.Reward_1_Type2,Info.Reward_1_Type3,Info.Reward_1_Value);
			RewardSlots[2].Initialize(Info.Reward_2_Type1,Info.Reward_2_Type2,Info.Reward_2_Type3,Info.Reward_2_Value);
		}

	}

	/// <summary>
	/// All markers are hidden first, then the one at indx - 1 is shown, so indx 0 or an index past
	/// the array length shows none.
	/// </summary>
	protected void RankingObjectEnable(int indx = 0)
	{
		for(int i =0; i<RankingObjects.Length;i++)
		{
			RankingObjects[i].gameObject.SetActive(false);
		
		}
		if(indx == 0)
		{
			return;
		}
		int Nindx = indx-1;

		for(int i =0; i<RankingObjects.Length;i++)
		{
			if(Nindx == i)
			{
				RankingObjects[i].gameObject.SetActive(true);
			}
			else
			{
				RankingObjects[i].gameObject.SetActive(false);
			}
		}
	}
}
