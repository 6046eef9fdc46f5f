/// <summary>
/// Camp argument of GetGuildWarBattleInfo: 0 my guild, 1 the opponent, 2 the current war with
/// both sides (the only one that fills join_members).
/// </summary>
public static class GUILD_WAR_TYPES
{
	public const int GUILD_WAR_TYPES_CURRENT = 2;
}
