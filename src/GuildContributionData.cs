/*
 * Declares guild reward and buff tables: attendance rewards keyed by level and check count,
 * contribution buffs, rank-based rewards and total-contribution rewards. The rank and
 * total-contribution reward classes share the same three-slot packing into RewardInfo arrays.
 * CGuildContributionReward also tests whether a contribution total falls inside its bounds.
 */
using CSDataLibrary;


public class CGuildAttendReward
{
	public int guildLevel;
	public int checkCount;
	public REWARD_TYPE rewardType01;
	public int GiveValue01;
	public REWARD_TYPE rewardType02;
	public int GiveValue02;
	public REWARD_TYPE rewardType03;
	public int GiveValue03;

	public string KEY
	{
		get
		{
			// KEY goes through GetKey, so it equals any key that GetKey builds from the same level
			// and count.
			return this.GetKey(this.guildLevel, this.checkCount);
		}
	}

	public string GetKey(int guildLevel, int checkCount)
	{
		// Level 3 with check count 10 gives "3_10". The char '_' is added as text because the left
		// operand is already a string.
		return guildLevel.ToString() + '_' + checkCount.ToString();
	}
}

public class CGuildContributionBuff
{
	public int buffClassId;
	public GUILD_BUFF guildBuffType01;
	public float guildBuffValue01;
	public GUILD_BUFF guildBuffType02;
	public float guildBuffValue02;
	public GUILD_BUFF guildBuffType03;
	public float guildBuffValue03;

	// 길드 버프(progress)
	public enum GUILD_BUFF
	{
		GOLD,				// 보상 획득 골드
		EXP,				// 보상 획득 경험치
	}
}

public class CGuildContributionRankReward
{
	// 랭킹 최소
	public int guildContributionRankMin;
	// 랭킹 최대
	public int guildContributionRankMax;
	// 보상 최소
	public int guildContributionPercentMin;
	// 보상 최대
	public int guildContributionPercentMax;
	// 보상 1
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
	/// True only when the minimum rank is above zero.
	/// </summary>
	public bool IS_IN_RANK { get { return guildContributionRankMin > 0 ? true : false; } }
	
	public RewardInfo[] REWARD_INFOS
	{
		get
		{
			System.Collections.Generic.List<RewardInfo> rewardInfos = new System.Collections.Generic.List<RewardInfo>();
			REWARD_TYPE[] rewardTypes = { reward_0_type, reward_1_type, reward_2_type };
			string[] rewardValue0s = { reward_0_value_0, reward_1_value_0, reward_2_value_0 };
			string[] rewardValue1s = { reward_0_value_1, reward_1_value_1, reward_2_value_1 };
			for (int itr = 0; itr < 3; ++itr)
			{
				// Compares against the enum's zero value rather than a named member. Every slot
				// whose type is that value is skipped, and if all three are skipped the result is
				// an empty array.
				if (rewardTypes[itr] == 0) continue;
				RewardInfo info = new RewardInfo();
				info.reward = rewardTypes[itr];
				info.value0 = rewardValue0s[itr];
				info.value1 = rewardValue1s[itr];
				rewardInfos.Add(info);
			}
			return rewardInfos.ToArray();
		}
	}
}

public class CGuildContributionReward
{
	// 총 길드기여도 초과
	public int totalConrtibutionExcess;
	// 총 길드기여도 이하
	public int totalConrtibutionUnder;	// 제한이 없으면 0을 넣어줌
	// 보상 1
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

	// 기여도 구간에 속하는가?
    public bool IsInContribution(int contrib)
    {
		// Both bounds are inclusive. With Excess 100 and Under 500, the values 100 and 500 match
		// but 99 and 501 do not. With Under set to 0, any contribution of 100 or more matches.
		return (totalConrtibutionExcess <= contrib && (totalConrtibutionUnder == 0 || contrib <= totalConrtibutionUnder)) ? true : false;
    }

	public RewardInfo[] REWARD_INFOS
	{
		get
		{
			System.Collections.Generic.List<RewardInfo> rewardInfos = new System.Collections.Generic.List<RewardInfo>();
			REWARD_TYPE[] rewardTypes = { reward_0_type, reward_1_type, reward_2_type };
			string[] rewardValue0s = { reward_0_value_0, reward_1_value_0, reward_2_value_0 };
			string[] rewardValue1s = { reward_0_value_1, reward_1_value_1, reward_2_value_1 };
			for (int itr = 0; itr < 3; ++itr)
			{
				// Same zero-type skip as the rank reward, so unset slots produce no RewardInfo
				// entries.
				if (rewardTypes[itr] == 0) continue;
				RewardInfo info = new RewardInfo();
				info.reward = rewardTypes[itr];
				info.value0 = rewardValue0s[itr];
				info.value1 = rewardValue1s[itr];
				rewardInfos.Add(info);
			}
			return rewardInfos.ToArray();
		}
	}
}
