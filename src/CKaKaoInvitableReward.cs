/*
 * Holds one invitation reward row: a count, a reward type and two integer values.
 */
using CSDataLibrary;


public class CKaKaoInvitableReward
{
	public int count;
	public REWARD_TYPE rewardType;
	public int value0;
	public int value1;
}
