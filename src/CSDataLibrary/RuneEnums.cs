namespace CSDataLibrary
{
	/// <summary>
	/// Rune kind. Icon names take the value (hero_rune_img{n}), so Rune0..Rune11 are 0..11.
	/// </summary>
	public enum RUNE_TYPE
	{
		Rune0 = 0,
		Rune1,
		Rune2,
		Rune3,
		Rune4,
		Rune5,
		Rune6,
		Rune7,
		Rune8,
		Rune9,
		Rune10,
		Rune11,
		NONE,
	}

	/// <summary>
	/// Rune grade, NORMAL 1 to LEGEND 5 as CRunePerData counts them. The stat table walks every
	/// value from NORMAL to LEGENDARY by name, so each of them is named.
	/// </summary>
	public enum RUNE_GRADE
	{
		NONE = 0,
		NORMAL,
		MAGIC,
		RARE,
		HERO,
		LEGEND,
		LEGENDARY,
	}

	/// <summary>
	/// Rune stat of a main or option line; NONE, 0, marks an empty line.
	/// </summary>
	public enum RUNE_STAT
	{
		NONE = 0,
		AtkPoint,
		DefPoint,
		HpPoint,
		AtkPercent,
		DefPercent,
		HpPercent,
		CriRate,
		CriDmg,
		AccuracyRate,
		ResistRate,
		AtkSpeed,
		MoveSpeed,
		RecoveryRate,
		AtkPoint_T,
		AtkPercent_T,
		SkillLevelUp,
		CoolTimeDownRate,
		CoolTimeDownRate2,
		ReflectionRate,
		BloodsuckingRate,
		KEYDropRate,
		CASHDropRate,
		ITEMUpgrade,
	}

	/// <summary>
	/// What a level-up does to a rune line.
	/// </summary>
	public enum RUNE_ENHANCEMENT_TYPE
	{
		NONE = 0,
		MainRandom,
		MainAdd,
		OptionRandom,
	}

	/// <summary>
	/// How a rune stat value is shown.
	/// </summary>
	public enum RUNE_EXPRESSION
	{
		INTEGER,
		PERCENT,
	}
}
