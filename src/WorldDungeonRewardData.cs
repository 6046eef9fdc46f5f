using System;
using System.Collections.Generic;

/// <summary>
/// One row of world_dungeon_proto: a stage's cost, slots, rewards, links and opening window.
/// A struct (GetDungeonMinMaxStageData returns it as Nullable); act 0 marks "no such stage".
/// </summary>
public struct WorldDungeonRewardData
{
	public int id;
	public WORLD_TYPE world;
	public int act;
	public int stage;
	public DUNGEON_DIFFICULTY difficulty;
	public int cost;
	public int slots;
	public int exp;
	public int gold;
	public int drop_item01;
	public int drop_item02;
	public int drop_item03;
	public int drop_item04;
	public int drop_item05;
	public string next_stage_id_1;
	public string next_stage_id_2;
	public string openflag_stage_desc;

	public string open_date_str;
	public string close_date_str;
	public string open_time01_str;
	public string open_time02_str;
	public string open_time03_str;
	public string open_time04_str;
	public string open_time05_str;
	public int open_min;
	public List<int> open_day;

	public int retake;
	public int limited_userlevel;
	public int winPoint;
	public int losePoint;
	public int open_week;

	// An empty open date means open since ever, an empty close date open for ever.
	public DateTime open_date { get { return string.IsNullOrEmpty(open_date_str) ? DateTime.MinValue : DateTime.Parse(open_date_str); } }
	public DateTime close_date { get { return string.IsNullOrEmpty(close_date_str) ? DateTime.MaxValue : DateTime.Parse(close_date_str); } }

	// Times of day; an empty cell gives zero (callers check the _str field first).
	public TimeSpan open_time01 { get { return ParseTime(open_time01_str); } }
	public TimeSpan open_time02 { get { return ParseTime(open_time02_str); } }
	public TimeSpan open_time03 { get { return ParseTime(open_time03_str); } }
	public TimeSpan open_time04 { get { return ParseTime(open_time04_str); } }
	public TimeSpan open_time05 { get { return ParseTime(open_time05_str); } }

	/// <summary>
	/// Hard level of an element (PROP) dungeon, which bans heroes of other elements like the culvert.
	/// </summary>
	public bool IS_PROPDUNGEON_HARD { get { return world == WORLD_TYPE.PROP && difficulty == DUNGEON_DIFFICULTY.HARD; } }

	static TimeSpan ParseTime(string value)
	{
		return string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value);
	}
}
