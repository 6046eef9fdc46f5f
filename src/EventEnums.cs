/// <summary>
/// Kind of an event; NONE, 0, is a row whose kind names no member.
/// </summary>
public enum EVENT_KIND
{
	NONE = 0,
	BOARD,
	BOARD_REPEAT,
	CHALLENGE,
	BINGO,
}

/// <summary>
/// What completes an event step.
/// </summary>
public enum EVENT_TYPE
{
	NONE = 0,
	STAGE_CLEAR,
	EVENT_CLEAR,
	EVENT_REWARD,
	HERO_LEVELUP,
}

/// <summary>
/// What starts an event step.
/// </summary>
public enum EVENT_START_TYPE
{
	NONE = 0,
	REWARD,
}
