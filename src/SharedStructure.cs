using UnityEngine;
using System.Collections.Generic;
using System;

//------------------------------------------------
//이벤트 빙고 진행 데이터 정보
//코드 상태(사용자가 보는 값이 아님)
//------------------------------------------------
#region Event Progress
public class EventProgressData
{
	public DateTime today_date;							// 오늘 날짜. 매일 새벽 5시
	public Dictionary<string, EventTriggerProgressData> trigger;		// 키: id, 값: EventTriggerProgressData
	public Dictionary<string, EventKeyData> key;		// 키: id, 값: EventKeyData
	public string[] reward;	// 달성한 목록.
	public Dictionary<string, string> reward_remap;	// 아이디 변경시 보상을 다시 받을 수 있게도와주는 맵.
	public bool reward_remap_rest;
}

public class EventKeyData
{
	public int count;		// 유효 카운트.
	public int used;		// 사용한 카운트.
}

/// <summary>
/// Progress of one trigger as sent by the server; the bingo screen reads count, finish and reward.
/// </summary>
public class EventTriggerProgressData
{
	public int count;		// 사용자 카운트
	public int repeat;		// 반복횟수
	public int clear;		// 과거 클리어 회수(repeat별 1회)
	public int goal;		// 목표.
	public bool finish;		// 이번에 성공했는지.
	public bool reward;		// 트리거 보상을 수령했는지.
}
#endregion

//------------------------------------------------
//서버 응답 데이터 결과
//------------------------------------------------
#region Response
public class EventProgressResult : DefaultResult
{
	/// <summary>
	/// Progress per event, keyed by event id.
	/// </summary>
	public Dictionary<string, EventProgressData> event_data;
}

#region am_store_activate_get_response
public class EventActivateInfoResult : DefaultResult
{
	public string[] event_list;
}
#endregion

#region am_event_total_get_response
public class EventTotalResult : DefaultResult
{
	public object event_resource;
}
#endregion

#endregion

#region Stage Data
public struct StageParseData
{
	public string Difficulty;
	public string WorldType;
	public string Act;
	public string Stage;
	public bool ActPlus;
	public bool StagePlus;

	/// <summary>
	/// Empty value for a stage that could not be parsed; the flags default to false.
	/// </summary>
	public static StageParseData Nothing = new StageParseData
	{
		Difficulty = string.Empty,
		WorldType = string.Empty,
		Act = string.Empty,
		Stage = string.Empty,
	};

	public static bool IsNothing(StageParseData data)
	{
		return string.IsNullOrEmpty(data.WorldType) && string.IsNullOrEmpty(data.WorldType);
	}
}
#endregion
