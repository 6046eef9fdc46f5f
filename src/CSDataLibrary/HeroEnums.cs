namespace CSDataLibrary
{
	/// <summary>
	/// Hero job, parsed by name from the hero tables. The five battle jobs are 1..5 (JobFlags
	/// position j is job j + 1) and Max follows them; NONE (also None) shows every job.
	/// </summary>
	public enum JOB_TYPE
	{
		NONE = 0,
		Healer,
		Support,
		Ranged,
		Melee,
		Tanker,
		Max,
		Exp,
		Skill,
		Trans,
		Etc,
		Boss,
		Totem_Heal,
		None = NONE,
	}

	/// <summary>
	/// Hero element. None is 0 and the elements follow in the row order of
	/// BattleConstants.PropertyBuff, which is indexed by value - 1. _NONE is the "every element"
	/// filter of the hero catalogue.
	/// </summary>
	public enum PROPERTY_TYPE
	{
		None = 0,
		Fire,
		Water,
		Forest,
		Light,
		Dark,
		_NONE,
	}
}
