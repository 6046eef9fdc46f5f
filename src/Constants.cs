using System.Linq;

/// <summary>
/// Game-wide constants: cost ceilings, gold prices, hero exclusion lists and PlayerPrefs keys.
/// </summary>
public static class Constants
{
	// Ceilings of the refilling entry costs (UserInfo starts advent and arena at 10).
	public const int MAX_ADVENT_COST = 10;
	public const int MAX_SOUL_COST = 5;

	public static int MAX_ARENA_COST(int level)
	{
		return 10;
	}

	// Gold to refine 10 gems of a grade into one of the next (grades 0 and 1), and to split one gem
	// of a grade into 10 of the grade below (grades 1 and 2).
	public static readonly int[] REFINE_GRADE_COSTS = { 10000, 30000, 0 };
	public static readonly int[] DECOMPOSITION_GRADE_COSTS = { 0, 5000, 15000 };

	// Hero vnums that may not be used as promotion or fusion material; the _VNUM_SHORT lists hold
	// the same heroes as vnum / 100, the key HeroInventoryDoc.SetDisableHeroesByCharacter compares.
	public static readonly int[] CANNOT_BE_PROMOTE_MATERIAL = { };
	public static readonly int[] CANNOT_BE_FUSION_MATERIAL_FOR_NAMED = { };
	public static readonly int[] CANNOT_BE_FUSION_MATERIAL_FOR_NON_NAMED = { };
	public static readonly int[] CANNOT_BE_FUSION_MATERIAL_FOR_NAMED_VNUM_SHORT = CANNOT_BE_FUSION_MATERIAL_FOR_NAMED.Select(v => v / 100).Distinct().ToArray();
	public static readonly int[] CANNOT_BE_FUSION_MATERIAL_FOR_NON_NAMED_VNUM_SHORT = CANNOT_BE_FUSION_MATERIAL_FOR_NON_NAMED.Select(v => v / 100).Distinct().ToArray();

	// Shaders of summoned heroes that keep their own look (no hero-choice highlight).
	public static readonly string[] HeroChoiceNotShaderList = { };

	// PlayerPrefs keys of stored timestamps.
	public const string LOGIN_TIMESTAMP_KEY = "LoginTimeStamp";
	public const string CHAR_PACK_CHECK_TIMESTAMP_KEY = "CharPackCheckTimeStamp";

	/// <summary>
	/// Gold a player must hold to start auto-repeat on a stage of this difficulty.
	/// </summary>
	public static int GetAutoBattleNeedGold(DUNGEON_DIFFICULTY difficulty)
	{
		switch (difficulty)
		{
			case DUNGEON_DIFFICULTY.HELL:
				return 5000;
			case DUNGEON_DIFFICULTY.HARD:
				return 3000;
			case DUNGEON_DIFFICULTY.NORMAL:
				return 2000;
			default:
				return 1000;
		}
	}

	/// <summary>
	/// Gold for the transcendence after transLevel (0 for the first), higher for heroes that start
	/// at more stars.
	/// </summary>
	public static int GetNextTranscendencePrice(int transLevel, int startStarRate)
	{
		return 100000 * (transLevel + 1) * System.Math.Max(1, startStarRate - 3);
	}
}
