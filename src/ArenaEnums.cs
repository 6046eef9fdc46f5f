/// <summary>
/// Result or state of an arena match. The values run from 0 without gaps.
/// </summary>
public enum ARENA_BATTLE_STATUS
{
	NONE = 0,
	WIN,
	LOSE,
	DRAW,
	IN_WAITING,
	UNDER_ATTACK,
	REVENGE_FINISH,
}

/// <summary>
/// Arena ranking list; sent to the server by name.
/// </summary>
public enum ARENA_RANK_TYPE
{
	ARENA_RANK_ALL,
	ARENA_RANK_MY_FRIEND,
	ARENA_RANK_MY_LEAGUE,
	ARENA_RANK_MY_GUILD,
	ARENA_RANK_LINEN,
	ARENA_RANK_LEATHER,
	ARENA_RANK_IRON,
	ARENA_RANK_CHROME,
	ARENA_RANK_INOX,
	ARENA_RANK_TITANIUM,
}
