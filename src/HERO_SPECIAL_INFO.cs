/// <summary>
/// Bits of PlayerController.heroSpecialInfo. GUARD is 2, the flag the chocolate pet gets.
/// </summary>
public enum HERO_SPECIAL_INFO
{
	GUARD = 1 << 1,
}
