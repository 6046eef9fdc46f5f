/// <summary>
/// Status an elite monster gives; Max is the "none" value.
/// </summary>
public enum EStatusType
{
	AttackPointUp,
	AttackSpeedUp,
	Invincibility,
	Max,
}

/// <summary>
/// Kind of elite monster; None, 0, is a plain monster.
/// </summary>
public enum EliteType
{
	None = 0,
	Grow_AttackPoint,
	Grow_AttackSpeed,
	Aura_Invincibility,
}
