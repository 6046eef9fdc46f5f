/*
 * Per-stage progress and schedule: clear state and time, last and best play times, open and close
 * dates, and mode and reward flags.
 */
using UnityEngine;
using System;

public class StageInfo
{
	public bool clear;
	public DateTime clearTS;
	public int	lastPlayTime;
	public int 	bestPlayTime;

	public bool CLOSED
	{
		get
		{
			// Closed only strictly after closeDate, measured by the clock of UserDataManager.
			return UserDataManager.Instance().Now > closeDate;	
		}
	}
	
	public bool useRankMode;
	
	public bool useUserForum;
	
	public DateTime openDate;
	public DateTime closeDate;
	
	public bool bNewStage;
	public bool received_reward;
}
