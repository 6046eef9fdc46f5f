/*
 * Tower and culvert state: reset dates, progress numbers, friend clear records and used character
 * ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TowerInfo
{
	public int no;
	public DateTime resetDate;
	public FriendStageInfo[] friendStageInfos;

	public int act;
	
	public List<long> Used_Char_Infos;
}

/// <summary>
/// A rank entry extends a friend clear record with a rank, a world rank and a timespan.
/// </summary>
public class TowerRankInfo : FriendStageInfo
{
	public int rank;
	public int worldRank;
	public long timespan;
}

public class CulvertInfo
{
	public DateTime resetDate;
	public int openWeek;
	public bool IsReset = false;
}
