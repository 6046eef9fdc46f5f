/*
 * Condition that records no monsters and is always met, regardless of the started flag.
 */
using UnityEngine;

public class WaveFirstChecker : WaveConditionChecker {
	public override WaveConditionChecker.CHECKER_TYPE checkType
	{
		get
		{
			return WaveConditionChecker.CHECKER_TYPE.FIRST;
		}
	}
	
	public override void InMonster(int waveNo, PlayerController monster) {}
	
	public override bool Check() { return true; }
}
