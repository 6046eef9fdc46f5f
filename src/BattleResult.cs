/// <summary>
/// Outcome of a guild war battle; parsed from its name.
/// </summary>
public enum BattleResult
{
	WIN,
	LOSE,
	DRAW,
}
