/// <summary>
/// Account-wide buff; read by name from server JSON.
/// </summary>
public enum WORLD_BUFF_TYPE
{
	GUILD_GOLD,
	GUILD_EXP,
}
