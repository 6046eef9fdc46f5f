/*
 * Plain drop row: a reward type with two string qualifiers, a minimum and maximum amount, and a
 * PerValue.
 */
using UnityEngine;

public class CWorldDropData {

    public int id;

    public CSDataLibrary.REWARD_TYPE RewardType01;

    public string RewardType02;

    public string RewardType03;

    public int RewardMinValue;

    public int RewardMaxValue;

    public int PerValue;
}
