/// <summary>
/// Effect of the battle floor; NONE, 0, is a plain floor.
/// </summary>
public enum BATTLE_FLOOR_CONDITION
{
	NONE = 0,
}

/// <summary>
/// World boss floor condition, compared with BATTLE_FLOOR_CONDITION by value; WORLDBOSS_NONE is its
/// NONE.
/// </summary>
public enum FLOOR_CONDITION
{
	WORLDBOSS_NONE = 0,
}
