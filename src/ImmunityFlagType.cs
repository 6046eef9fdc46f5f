/// <summary>
/// ImmuneType bits as int, to combine into PlayerController.ImmuneFlags; Snare is the hold
/// (root) immunity.
/// </summary>
public static class ImmunityFlagType
{
	public const int Stun = (int)ImmuneType.Stun;
	public const int Snare = (int)ImmuneType.Hold;
}
