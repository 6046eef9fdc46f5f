using CSDataLibrary;

/// <summary>
/// Raid reward for one grade, with a single reward slot of three values.
/// </summary>
public class CGuildRaidReward
{
	public int		id;
	public GRADE	rewardGrade;				// 버프 총 등급

	public REWARD_TYPE reward_0_type;		// 보상 타입
	public string reward_0_value_0;			// 보상 값 0
	public string reward_0_value_1;			// 보상 값 1
	public string reward_0_value_2;			// 보상 값 2

	/// <summary>
	/// Declaration order gives EASY 0-3, HARD 4-7, HELL 8-11, each as BRONZE, SILVER, GOLD,
	/// COMPLETE; inserting a value shifts every later number.
	/// </summary>
	public enum GRADE
	{
		EASY_BRONZE,
		EASY_SILVER,
		EASY_GOLD,
        EASY_COMPLETE,
        HARD_BRONZE,
        HARD_SILVER,
        HARD_GOLD,
        HARD_COMPLETE,
        HELL_BRONZE,
        HELL_SILVER,
        HELL_GOLD,
        HELL_COMPLETE
    }
}
/// <summary>
/// Total raid reward by rank or percent band, with five slots of three values each.
/// </summary>
public class CGuildRaidTotalRewardData
{
	public enum GuilRaidTotalRewardType
    {
		EASY,
		HARD,
		NORMAL = EASY,
	}

	public GuilRaidTotalRewardType rewardType;		//< 쉬움, 어려움
	// 랭킹 최소
	public int GuildRaidTotalRankMin;
	// 랭킹 최대
	public int GuildRaidTotalRankMax;
	// 보상 최소
	public int GuildRaidTotalPercentMin;
	// 보상 최대
	public int GuildRaidTotalPercentMax;
	// 보상 1
	public REWARD_TYPE reward_0_type;
	public string reward_0_value_0;
	public string reward_0_value_1;
	public string reward_0_value_2;
	// 보상 2
	public REWARD_TYPE reward_1_type;
	public string reward_1_value_0;
	public string reward_1_value_1;
	public string reward_1_value_2;
	// 보상 3
	public REWARD_TYPE reward_2_type;
	public string reward_2_value_0;
	public string reward_2_value_1;
	public string reward_2_value_2;
	// 보상 4
	public REWARD_TYPE reward_3_type;
	public string reward_3_value_0;
	public string reward_3_value_1;
	public string reward_3_value_2;
	// 보상 5
	public REWARD_TYPE reward_4_type;
	public string reward_4_value_0;
	public string reward_4_value_1;
	public string reward_4_value_2;

	/// <summary>
	/// True only for a positive minimum rank; 0 or below marks a row not ranked by position.
	/// </summary>
	public bool IS_IN_RANK { get { return (GuildRaidTotalRankMin> 0) ? true : false; } }
}

public class CGuildRaidTotalRewardGroupData
{
    public int id;
    public REWARD_TYPE RewardType01;  //< 아이템타입
	public string RewardType02;       //< 아이템타입(필드3의 접두사)
	public string RewardType03;       //< 아이템타입(필드4의 내용물)
	public int RewardMinValue;        //< 아이템타입값 하한(아이템 종류 확정시)
	public int RewardMaxValue;        //< 아이템타입값 상한(아이템 종류 확정시)
	public int PerValue;              //< 보상 확률
}
