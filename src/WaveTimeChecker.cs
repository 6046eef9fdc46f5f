/*
 * Reports its wave condition as met once value seconds have passed. InMonster arms it for related
 * waves, and the first Check after arming restarts the clock, so elapsed time counts from that
 * Check. Clear resets first_check for reuse.
 */
using System;
using UnityEngine;

public class WaveTimeChecker : WaveConditionChecker {

	protected float startT;
	protected bool first_check = false;
	public WaveTimeChecker()
	{
	}

	public override CHECKER_TYPE checkType
	{
		get { return CHECKER_TYPE.TIME; }
	}
	
	public override void InMonster(int waveNo, PlayerController monster)
	{
		if (relatedWaveNo.Contains(waveNo))
		{
			bStart = true;
			startT = Time.time;
		}
	}

	public override void Clear()
	{
		base.Clear();
		first_check = false;
	}

	public override bool Check()
	{
		if (!bStart) return false;
		if (!first_check)
		{
			first_check = true;
			startT = Time.time;
		}
		if (Time.time - startT >= value) return true;
		return false;
	}

}
