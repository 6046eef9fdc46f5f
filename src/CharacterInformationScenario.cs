/*
 * Adds a cooldown to a scenario hero. The next use time is the last use time plus the proto's cool
 * time, counted in minutes.
 */
using UnityEngine;

public class CharacterInformationScenario : CharacterInformation
{
	public ScenarioHeroInformation info;
	public System.DateTime lastUseTime;
	
	public System.DateTime NextUseTime
	{
		get
		{
			return new System.DateTime(new System.TimeSpan(0, info.proto.ScenarioHeroCoolTime, 0).Ticks + lastUseTime.Ticks);
		}	
	}

	public bool CAN_USE
	{
		get
		{
			// This is a strict comparison, so the hero is still unusable at the exact instant the
			// cooldown ends.
			return UserDataManager.Instance().Now.Ticks > NextUseTime.Ticks;
		}	
	}
}
