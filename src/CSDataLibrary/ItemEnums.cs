namespace CSDataLibrary
{
	/// <summary>
	/// Equipment slot. NONE is 0 and the slot index is the value - 1.
	/// </summary>
	public enum ITEM_TYPE
	{
		NONE = 0,
		SWORD,
		PLATE,
		ROBE,
		EARRING,
		NECKLACE,
		RING,
	}

	/// <summary>
	/// Item grade, 1 (NORMAL) to 5 (LEGEND) as CItemPerData counts them; NONE, 0, is rejected by the
	/// item tables.
	/// </summary>
	public enum ITEM_GRADE
	{
		NONE = 0,
		NORMAL,
		MAGIC,
		RARE,
		HEROIC,
		LEGEND,
	}

	/// <summary>
	/// Item set. The sets are 1..10 in the column order of CItemPerData.GetDecidedItemSetType.
	/// </summary>
	public enum ITEM_SET
	{
		NONE = 0,
		SetATK,
		SetDEF,
		SetHP,
		SetCriRate,
		SetCriDmg,
		SetRecovery,
		SetIgnoreDef,
		SetSTUN,
		SetAtkSpeed,
		SetProperty,
		None = NONE,
	}

	/// <summary>
	/// Item stat of a main or option line; NONE, 0, marks an empty line.
	/// </summary>
	public enum ITEM_STAT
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
		None = NONE,
	}

	/// <summary>
	/// What a level-up does to an item line. The values run from 0 without gaps because FusionScript
	/// indexes an array by them and skips index 0 as NONE.
	/// </summary>
	public enum ITEM_ENHANCEMENT_TYPE
	{
		NONE = 0,
		MainRandom,
		MainAdd,
		MainMoreAdd,
		OptionRandom,
		OptionAdd,
		OptionAddRan,
	}

	/// <summary>
	/// How an item stat value is shown.
	/// </summary>
	public enum ITEM_EXPRESSION
	{
		INTEGER,
		PERCENT,
	}
}
