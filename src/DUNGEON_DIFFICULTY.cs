/// <summary>
/// Dungeon difficulty. EASY is 0 (the saved default), HARD the next one up (difficult + 1) and
/// HELL the third, matching the order of the difficulty labels; NORMAL is the extra tower level.
/// </summary>
public enum DUNGEON_DIFFICULTY
{
	EASY = 0,
	HARD,
	HELL,
	NORMAL,
}
