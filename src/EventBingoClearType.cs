/// <summary>
/// Clear condition of a bingo cell, parsed by name from the bingo table (Clear_type column):
/// clearing the cell's stage Count times.
/// </summary>
public enum EventBingoClearType
{
	NONE,
	STAGE_CLEAR,
}
