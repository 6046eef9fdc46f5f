/*
 * Describes one ranking entry: current and previous rank, time, id, score, and the friend's
 * heroes, items and runes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DungeonRankInfo
{
	public int rank;
	public int oldRank;
	public Int64 timespan;
	
	public Int64 nfguid;
	public int score;
	
	public FriendInformation friendInfo;
	
	public List<CharacterInformationFriend> heroInfo;
	public List<NewItemInformation> itemInfo;
	public List<RuneInformation> runeInfo;
}
