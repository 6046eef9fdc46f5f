/// <summary>
/// State of the running festival.
/// </summary>
public enum FestivalState
{
	Playing,
	WaitForNext,
	End,
}
