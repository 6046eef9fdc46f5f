//--------------------------------------------------------------------------
// 월드 보스
//--------------------------------------------------------------------------
using UnityEngine;

/// <summary>
/// Links a rank range and a percent range to up to three rewards. Each reward is stored as a type,
/// two string qualifiers and a string value.
/// </summary>
public class CWorldBossReward
{
    public int id;

    /// <summary>
    /// These are stored as plain ints. Nothing here checks that a Min is at or below its Max.
    /// </summary>
    public int RankMin;
    public int RankMax;
    public int PercentMin;
    public int PercentMax;

    public CSDataLibrary.REWARD_TYPE Reward_0_Type1;
    public string Reward_0_Type2;
    public string Reward_0_Type3;
    public string Reward_0_Value;

    public CSDataLibrary.REWARD_TYPE Reward_1_Type1;
    public string Reward_1_Type2;
    public string Reward_1_Type3;
    public string Reward_1_Value;

    public CSDataLibrary.REWARD_TYPE Reward_2_Type1;
    public string Reward_2_Type2;
    public string Reward_2_Type3;
    public string Reward_2_Value;
}
