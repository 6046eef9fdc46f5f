/*
 * Holds a player's world boss standing, and a ranking entry with guild, user, leader and score
 * data whose protected face caches start empty.
 */
using UnityEngine;
using System;

public class WorldBossInfo
{
	public int boss_id = 0;
	public Int64 MyScore = 0;
	public Int64 MyRank = 0;
	public int EnterCount;
	public bool bReward;
}
public class WorldBossRankInfo
{
	public Int64 nfguid = 0;
	public string GuildName;
	public int GuildEmblem = 0;
	public string userName;
	public int userLevel = 0;
	public Int64 leader_vnum = 0;
	public Int64 leader_cnum = 0;
	protected string faceCache = string.Empty;
	protected string cfaceCache = string.Empty;

	public int Rank = 0;
	public double Rank_percent;
	public Int64 currentScore = 0;
	public Int64 MaxScore = 0;	
}
