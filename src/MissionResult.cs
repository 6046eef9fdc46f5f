/*
 * Flags for the three mission goals of a run, plus overall completion.
 */
using UnityEngine;

public class MissionResult
{
	public bool mission_clear_0;
	public bool mission_clear_1;
	public bool mission_clear_2;
	
	public bool mission_complete;
}
