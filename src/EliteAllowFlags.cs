/// <summary>
/// Flags shown for EliteScript.AllowFlags (EliteScript is obsolete; no flag is defined).
/// </summary>
[System.Flags]
public enum EliteAllowFlags
{
	None = 0,
}
