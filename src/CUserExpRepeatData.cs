using UnityEngine;

/// <summary>
/// Repeating experience reward row. TurnNumber orders the repeats, and the reward is given by type,
/// status lookup keys and value.
/// </summary>
public class CUserExpRepeatData  {

    public int Level;

    public int TurnNumber;

    public int NeedExp;

    public CSDataLibrary.REWARD_TYPE reward_0_type;
    public string reward_0_type_1;                  // 문자열 -> 스태이터스 Description 타입 검색 타입
    public string reward_0_type_2;                  // 문자열 -> 스태이터스 id 값
    public string reward_0_value;                   // 문자열 -> Value 값
}
