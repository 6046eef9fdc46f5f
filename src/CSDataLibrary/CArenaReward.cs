namespace CSDataLibrary
{
	/// <summary>
	/// Weekly arena reward for a tier and a rank (or percentage) band, with three reward entries.
	/// </summary>
	[System.Serializable]
	public class CArenaReward
	{
		public CArenaDefine.ARENA_TIER ArenaClass;
		public int ArenaGradeRankMin;
		public int ArenaGradeRankMax;
		public float ArenaGradePercentMin;
		public float ArenaGradePercentMax;

		public REWARD_TYPE reward_0_type;
		public int reward_0_value_0;
		public int reward_0_value_1;
		public REWARD_TYPE reward_1_type;
		public int reward_1_value_0;
		public int reward_1_value_1;
		public REWARD_TYPE reward_2_type;
		public int reward_2_value_0;
		public int reward_2_value_1;

		/// <summary>
		/// True for a row banded by rank position (positive minimum rank) rather than by percentage.
		/// </summary>
		public bool IS_IN_RANK { get { return ArenaGradeRankMin > 0; } }
	}

	/// <summary>
	/// Reward for reaching a number of victories in a tier.
	/// </summary>
	[System.Serializable]
	public class CArenaVictoryReward
	{
		public CArenaDefine.ARENA_TIER grade;
		public int victories;
		public int score;
		public int honor;
	}

	/// <summary>
	/// Soul stone shop row: stones dropped and gold needed per grade.
	/// </summary>
	[System.Serializable]
	public class CSoulStoneProductData
	{
		public int Grade;
		public int SoulStoneDrop;
		public int NeedGold;
	}
}
