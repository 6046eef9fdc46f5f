/*
 * Serializable records for rune tables: the value range of each stat by grade, the enhancement
 * layout of a rune build, and the costs and experience of a rune at a level and grade. Both keyed
 * records join grade and level with an underscore, but in opposite orders, so a lookup must use
 * the GetKeyString of the class it reads.
 */
using System.Collections.Generic;

namespace CSDataLibrary
{
	[System.Serializable]
	public class CRuneStatInfo
	{
		public RUNE_STAT StatType;
		public RUNE_EXPRESSION Expression;

		public List<RUNE_TYPE> availType = new List<RUNE_TYPE>();              // 사용 가능한 룬 종류
		public List<float> minValuesForGrade = new List<float>();              // 등급에 따른 최소값
		public List<float> maxValuesForGrade = new List<float>();              // 등급에 따른 최대값
	}

	[System.Serializable]
	public class CRuneBuildData
	{
		public RUNE_GRADE Grade;
		public int Level;
		public RUNE_ENHANCEMENT_TYPE Main;
		public RUNE_ENHANCEMENT_TYPE Option1;
		public RUNE_ENHANCEMENT_TYPE Option2;
		public RUNE_ENHANCEMENT_TYPE Option3;
		public RUNE_ENHANCEMENT_TYPE Option4;
		public RUNE_ENHANCEMENT_TYPE Option5;

		public static string GetKeyString(RUNE_GRADE grade, int level)
		{
			// Grade first, then level: level 3 gives a key ending in "_3".
			return grade.ToString() + "_" + level.ToString();
		}

		public string GetKey()
		{
			return GetKeyString(this.Grade, Level);
		}
	}

	[System.Serializable]
	public class CRuneInfos
	{
		public int Level;
		public RUNE_GRADE Grade;
		public int NextEXP;
		public int FusionEXP;
		public int BuildGold;
		public int PromotionGold;
		public int PromotionSoulCoin;
		public int BuyGold;
		public int SellGold;
		public int LiftSoulCoin;

		public static string GetKeyString(int level, RUNE_GRADE grade)
		{
			// Level first, then grade: level 3 gives a key starting with "3_".
			return level.ToString() + "_" + grade.ToString();
		}

		public string GetKey()
		{
			return GetKeyString(this.Level, this.Grade);
		}
	}
}
