/*
 * Describes one guild war reward tier, which has a ranking range, a contribution percent range and
 * up to three reward slots. REWARD_INFOS packs the filled slots into RewardInfo entries, keeping
 * slot order.
 */
using CSDataLibrary;

public class CGuildWarReward
{
	// 보상 타입(일일/매주/시즌)
	public GuildWarRewardType rewardType;
	// 보상 조건 최소(랭킹)
	public int GuildWarRankMin;
	// 보상 조건 최대(랭킹)
	public int GuildWarRankMax;
	// 보상 조건 최소(기여도퍼센트)
	public int GuildWarPercentMin;
	// 보상 조건 최대(기여도퍼센트)
	public int GuildWarPercentMax;
	// 보상
	public REWARD_TYPE reward_0_type;
	public string reward_0_value_0;
	public string reward_0_value_1;
	// 보상 2
	public REWARD_TYPE reward_1_type;
	public string reward_1_value_0;
	public string reward_1_value_1;
	// 보상 3
	public REWARD_TYPE reward_2_type;
	public string reward_2_value_0;
	public string reward_2_value_1;

	/// <summary>
	/// True only when GuildWarRankMin is above zero; a minimum of 0 or less gives false.
	/// </summary>
	public bool IS_IN_RANK
	{
		get
		{
			return GuildWarRankMin > 0 ? true : false;
		}
	}

	public RewardInfo[] REWARD_INFOS
	{
		get
		{
            System.Collections.Generic.List<RewardInfo> rewardInfos = new System.Collections.Generic.List<RewardInfo>();
			REWARD_TYPE[] rewardTypes = { reward_0_type, reward_1_type, reward_2_type};
			string[] rewardValue0s = { reward_0_value_0, reward_1_value_0, reward_2_value_0 };
			string[] rewardValue1s = { reward_0_value_1, reward_1_value_1, reward_2_value_1 };
			for (int itr = 0; itr < 3; ++itr)
			{
				// Slots typed REWARD_TYPE.NONE are skipped. If slots 0 and 2 are filled, the array
				// has two elements. If all three are NONE, the result is an empty array, not null.
				if (rewardTypes[itr] == REWARD_TYPE.NONE) continue;
				RewardInfo info = new RewardInfo();
				info.reward = rewardTypes[itr];
				info.value0 = rewardValue0s[itr];
				info.value1 = rewardValue1s[itr];
				rewardInfos.Add(info);
			}
			return rewardInfos.ToArray();
		}
	}

	public enum GuildWarRewardType
	{
		DAILY,
		WEEKLY,
		SEASON
	}

}
