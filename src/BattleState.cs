/// <summary>
/// Battle state recorded in a PlayerController aggro debug entry.
/// </summary>
public enum BattleState
{
	None,
}
