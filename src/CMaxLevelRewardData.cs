/*
 * Pairs a star rating with a cash reward amount, as plain data.
 */
using CSDataLibrary;

public class CMaxLevelRewardData
{
    public int starRate;
    public int rewardCash;
}
