/*
 * Row for one level: the experience it needs, a key cap and one reward.
 */
using UnityEngine;

public class CUserExpData {

    public int Level;

    public int NeedExp;

    public int MaxKeyValue;

    public CSDataLibrary.REWARD_TYPE reward_0_type;
    public string reward_0_value_0;
    public string reward_0_value_1;
}
