using LitJson;
using CSDataLibrary;
using UnityEngine;

/// <summary>
/// Chapter reward row: up to four missions, the next chapter's mission (0 on the last chapter) and
/// three reward entries.
/// </summary>
public class CChapterRewardData
{
    public int id; // 아이디
    public DUNGEON_DIFFICULTY difficulty; // 01 난이도
    public int Act; // 02 막
    public int County; // 03 국가
    public int mission_0; // 04 스테이지 챕터보상 수령 미션 (0)
    public int mission_1; // 05 스테이지 챕터보상 수령 미션 (1)
    public int mission_2; // 06 스테이지 챕터보상 수령 미션 (2)
    public int mission_3; // 07 스테이지 챕터보상 수령 미션 (3)
    public int next_mission; // 08 다음스테이지 챕터보상 수령 미션 (마지막챕터 0)
    public CSDataLibrary.REWARD_TYPE reward_0_type; // 09 일일 참여자상 보상 type(0)
    public int reward_0_value_0; // 10 일일 참여자상 보상 Value0(0)
    public int reward_0_value_1; // 11 일일 참여자상 보상 Value1(0)
    public CSDataLibrary.REWARD_TYPE reward_1_type; // 12 일일 참여자상 보상 type(1)
    public int reward_1_value_0; // 13 일일 참여자상 보상 Value0(1)
    public int reward_1_value_1; // 14 일일 참여자상 보상 Value1(1)
    public CSDataLibrary.REWARD_TYPE reward_2_type; // 15 일일 참여자상 보상 type(2)
    public int reward_2_value_0; // 16 일일 참여자상 보상 Value0(2)
    public int reward_2_value_1; // 17 일일 참여자상 보상 Value1(2)

    public string KEY { get { return GetKey(difficulty, Act, County); } }
    /// <summary>
    /// Key in the form difficulty_act_county; for example act 2 and county 5 give
    /// "&lt;difficulty&gt;_2_5", so any two of these three cannot identify a row on their own.
    /// </summary>
    public static string GetKey(DUNGEON_DIFFICULTY difficulty, int Act, int County)
    {
        return difficulty.ToString() + "_" + Act.ToString() + "_" + County.ToString();
    }
}
