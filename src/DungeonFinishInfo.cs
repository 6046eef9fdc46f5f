/*
 * Bundles a dungeon run's outcome: the first-defeat flag, the reward, the previous best time and
 * the rank data.
 */
using UnityEngine;

public class DungeonFinishInfo
{
	public bool bFirstDefeat;
	
	public RewardInformation reward;
	public int prevBestPlayTime;
	
	public DungeonRankInfo rankInfo;
}
