/*
 * Fills one reward-bracket row from a CArenaReward. The rank text is either absolute rank bounds,
 * with ranks 1 to 3 showing only the upper bound, or a percentile range. Ranks 1, 2 and 3 also
 * switch on the gold, silver or bronze medal. The bracket's three rewards go into the first three
 * rewardSlots.
 */
using UnityEngine;
using CSDataLibrary;

public class ArenaRewardInfoSlot : MonoBehaviour
{
	public UILabel RankInfo = null;
	public UILabel ContentInfo = null;
    public GameObject gold = null;
    public GameObject silver = null;
    public GameObject bronze = null;

	protected REWARD_TYPE rewardType;
	protected string rewardValue0 = null;
	protected string rewardValue1 = null;
	
    public RewardSlot[] rewardSlots = null;

	public void Initialize( CArenaReward rewardInfo, int rewardRank )
	{
		string rankText = string.Empty;
		if ( rewardInfo.IS_IN_RANK )
		{
			// Top-three brackets use the single-rank text with ArenaGradeRankMax; other in-rank
			// brackets show both bounds.
			if( rewardRank == 1 || rewardRank == 2 || rewardRank == 3 )
			{
				rankText = string.Format( Localization.Get("Text_League_Rank_Ranker"), rewardInfo.ArenaGradeRankMax );
			}
			else
			{
				rankText = string.Format( Localization.Get("Text_League_Rank_Absoulte"), rewardInfo.ArenaGradeRankMin, rewardInfo.ArenaGradeRankMax);
			}
		}
		else
		{
			// The stored fractions are scaled to percentages; bounds of 0.05 and 0.1, for example,
			// are formatted as 5 and 10.
			rankText = string.Format( Localization.Get("Text_League_Rank_Percent"),
				( rewardInfo.ArenaGradePercentMin * 100f), ( rewardInfo.ArenaGradePercentMax * 100f) );
		}

		RankInfo.text = rankText;
        // Medals are only switched on here, never off, and ranks other than 1 to 3 leave all three
        // unchanged.
        switch (rewardRank)
        {
            case 1:
                gold.SetActive(true);
                break;
            case 2:
                silver.SetActive(true);
                break;
            case 3:
                bronze.SetActive(true);
                break;
        }

		// Rewards
		rewardSlots[0].Initialize( rewardInfo.reward_0_type, rewardInfo.reward_0_value_0.ToString(), rewardInfo.reward_0_value_1.ToString(), false);
		// rewardSlots must have at least three entries; each reward's two values are passed as
		// strings.
		rewardSlots[1].Initialize( rewardInfo.reward_1_type, rewardInfo.reward_1_value_0.ToString(), rewardInfo.reward_1_value_1.ToString(), false);
		rewardSlots[2].Initialize( rewardInfo.reward_2_type, rewardInfo.reward_2_value_0.ToString(), rewardInfo.reward_2_value_1.ToString(), false);
	}
}
