/// <summary>
/// Why a battle was left; sent to the server by name.
/// </summary>
public enum DungeonLeaveReason
{
	CLEAR,
	DEFEATED,
	SURRENDER,
}
