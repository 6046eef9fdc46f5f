/// <summary>
/// Resource cap the player can buy from the info panel.
/// </summary>
public enum UserResourceType
{
	DUNGEON_COST_MAX,
	ARENA_COST_MAX,
}
