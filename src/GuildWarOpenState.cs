/// <summary>
/// Phase of the guild war. Closing is 0, the same value as WarMenuState.CLOSED.
/// </summary>
public enum GuildWarOpenState
{
	Closing = 0,
	DefenceSettingTime,
	OffenceTime,
	InspectionTime,
}

/// <summary>
/// Guild war menu state, compared with GuildWarOpenState by value.
/// </summary>
public enum WarMenuState
{
	CLOSED = 0,
}
