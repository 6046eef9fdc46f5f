/*
 * Declares plain data rows for attendance packages, shop rewards, bingo boards, bingo missions and
 * rewards, event info, event rewards and event triggers. Only EventInfoData has logic. It parses
 * its start and end date strings on every IsValid call, and it also tells which side its button is
 * on and whether the event opens a web view.
 */
using System;
using UnityEngine;
using CSDataLibrary;

public class CAttendancePackageData
{
	public int Day;
	public string TextKey;
	public string IconName;
	public int Grade;
}

public class CShopProductRewardData
{
	public string RewardType;
}

public class CEventBingoData
{
	public int BingoID;
    public string EventID;
	public EventBingoClearType Clear_type;
	public int Count;
	public WORLD_TYPE World_type;
	public int Act;
	/// <summary>
	/// Stage is an array, so one bingo entry can name several stages.
	/// </summary>
	public int[] Stage;
	public DUNGEON_DIFFICULTY Difficulty;
	public DateTime StartDate;
}

public class CEventBingoMissionData
{
	public string Index;
	public EventType EventType;
	public string EventDescription;
	public int EventCount;
	public REWARD_TYPE Reward_0_Type1;
	public string Reward_0_Type2;
	public string Reward_0_Type3;
	public int Reward_0_Value;
	public REWARD_TYPE Reward_1_Type1;
	public string Reward_1_Type2;
	public string Reward_1_Type3;
	public int Reward_1_Value;
	public REWARD_TYPE Reward_2_Type1;
	public string Reward_2_Type2;
	public string Reward_2_Type3;
	public int Reward_2_Value;
	public QUEST_SHORTCUT Shortcut;
	public string Mail;
	public string GroupID;
	public int ID;
	public int Slot;
	public int Grade;
}

public class CEventBingoRewardData
{
	public string EventID;
	public int RewardID;
	public REWARD_TYPE RewardType01;
	public string RewardType02;
	public string RewardType03;
	public int RewardValue;
}


public class EventInfoData
{
	public string EventID;
	public string EventType;
	public string EventStartDate;
	public string EventEndDate;
	public string URL;
	public int ButtonPosition;
	public EVENT_KIND EventKind;

	/// <summary>
	/// Both bounds are inclusive, so a time exactly equal to the start or end counts as valid.
	/// Convert.ToDateTime uses the current culture and throws FormatException on text it cannot
	/// parse. A null string becomes DateTime.MinValue, so a null end date makes every later time
	/// invalid.
	/// </summary>
	public bool IsValid( DateTime nowDateTime )
	{
        DateTime startTime = Convert.ToDateTime( EventStartDate );
        DateTime endTime = Convert.ToDateTime( EventEndDate );

		if( nowDateTime < startTime )
			return false;

		if( nowDateTime > endTime )
			return false;

		return true;		
	}

	public bool IsLeftEvent()
	{
        // Only ButtonPosition 1 counts as left; every other value, 0 included, returns false.
        return ( ButtonPosition == 1 ) ? true : false;
	}

	public bool IsWebViewEvent()
	{
		// Any non-empty URL makes this a web view event, even one made only of spaces.
		return !System.String.IsNullOrEmpty( URL );
	}
}

public class EventRewardData
{
	public string EventID;
	public string RewardID;
	public int Group;
	public REWARD_TYPE RewardType;
	public string RewardValue0;
	public string RewardValue1;
	public string RewardValue2;
	public string MailText;
	public string RewardText;
	public string RewardIcon;
}

public class EventTriggerData
{
	public string EventID;
	public string TriggerID;
	public EVENT_START_TYPE StartType;
	public string StartVal;
	public string RepeatType;
	public int RepeatLimit;
	public EVENT_TYPE EventType;
	public int Goal;
	public string Opt1;
	public string Opt2;
	public string Val1;
	public string Val2;
	public QUEST_SHORTCUT Shortcut;
	public int Shortcut_DungeonMapID;

	public StageParseData CombinedStageParseData;
}
