/*
 * Holds per-item weights for star levels 1 to 6, for grades NORMAL to LEGEND and for set types,
 * and reads ranges from them. Each getter scans the weights for the first or last positive entry.
 * The int versions return a 1-based position, or 0 when none is positive. The GetItem string
 * versions return the position zero-padded to two digits and fall back to a fixed non-empty
 * string. GetDecidedItemSetType picks a set only when exactly one set weight is non-zero.
 */
using CSDataLibrary;
public class CItemPerData
{
	public int id;
	public int StarPerVelue1;
	public int StarPerVelue2;
	public int StarPerVelue3;
	public int StarPerVelue4;
	public int StarPerVelue5;
	public int StarPerVelue6;

	public int NORMALPerValue;
	public int MAGICPerValue;
	public int RAREPerValue;
	public int HEROICPerValue;
	public int LEGENDPerValue;
	public int ATKPerValue;
	public int DEFPerValue;
	public int HPPerValue;
	public int CriRatePerValue;
	public int CriDmgPerValue;
	public int RecoveryPerValue;
	public int IgnoreDefPerValue;
	public int STUNPerValue;
	public int AtkSpeedPerValue;
	public int PropertyPerValue;

	/// <summary>
	/// Returns the 1-based position of the lowest star with a positive weight. If only
	/// StarPerVelue3 and StarPerVelue5 are positive, the result is 3. If every weight is zero or
	/// negative, the result is 0.
	/// </summary>
	public int GetMinStar()
	{

		int[] StarDatas = new int[] { StarPerVelue1, StarPerVelue2, StarPerVelue3, StarPerVelue4, StarPerVelue5, StarPerVelue6 };
		
		for(int itr = 0; itr < StarDatas.Length; ++itr)
		{
			if (StarDatas[itr] > 0) return itr + 1;
		}
		
		return 0;
	}


    /// <summary>
    /// Scans from star 6 down, so position itr maps to star 6 - itr. If StarPerVelue5 is the
    /// highest positive weight, itr is 1 and the result is 5.
    /// </summary>
    public int GetMaxStar()
	{


		int[] StarDatas = new int[] { StarPerVelue6, StarPerVelue5, StarPerVelue4, StarPerVelue3, StarPerVelue2, StarPerVelue1 };
		
		for(int itr = 0; itr < StarDatas.Length; ++itr)
		{
			if (StarDatas[itr] > 0) return StarDatas.Length - itr;
		}
		
		return 0;
	}

	public int GetMinGrade()
	{

		int[] GradeDatas = new int[] {NORMALPerValue, MAGICPerValue, RAREPerValue, HEROICPerValue, LEGENDPerValue };
		
		for(int itr = 0; itr < GradeDatas.Length; ++itr)
		{
			if (GradeDatas[itr] > 0) return itr + 1;
		}
		
		return 0;
	}

	/// <summary>
	/// Same reverse scan over the five grades: LEGEND alone positive gives 5, NORMAL alone gives 1.
	/// </summary>
	public int GetMaxGrade()
	{
		int[] GradeDatas = new int[] { LEGENDPerValue, HEROICPerValue,  RAREPerValue, MAGICPerValue, NORMALPerValue  };
		
		for(int itr = 0; itr < GradeDatas.Length; ++itr)
		{
			if (GradeDatas[itr] > 0) return GradeDatas.Length - itr;
		}
		
		return 0;
	}

	/// <summary>
	/// The single "0" prefix gives two digits only because results run from 1 to 6. With no
	/// positive weight, this returns "06" rather than zero.
	/// </summary>
	public string GetItemMaxStar()
	{

		int[] Stars = new int[] { StarPerVelue6, StarPerVelue5, StarPerVelue4, StarPerVelue3, StarPerVelue2, StarPerVelue1 };
		string prefix = "0";
		for(int itr = 0; itr < Stars.Length; ++itr)
		{
			if( Stars[itr] > 0 ) return (prefix + (Stars.Length - itr).ToString());
		}
		
		return "06";
	}
	
	public string GetItemMaxGrade()
	{
		int[] Grades = new int[] { LEGENDPerValue, HEROICPerValue,  RAREPerValue, MAGICPerValue, NORMALPerValue  };
		string prefix = "0";
		for(int itr = 0; itr < Grades.Length; ++itr)
		{
			if( Grades[itr] > 0 ) return (prefix + (Grades.Length - itr).ToString());
		}
		
		return "05";			// default is legend
	}

	/// <summary>
	/// With no positive grade weight this returns "05", the same as the max fallback, while
	/// GetMinGrade returns 0 in that case.
	/// </summary>
	public string GetItemMinGrade()
	{
		int[] Grades = new int[] { NORMALPerValue, MAGICPerValue, RAREPerValue, HEROICPerValue,LEGENDPerValue  };
		string prefix = "0";
		for(int itr = 0; itr < Grades.Length; ++itr)
		{
			if( Grades[itr] > 0 ) return (prefix + (itr + 1).ToString());
		}
		
		return "05";			// default is legend
	}


	public string GetItemMinStar()
	{

		int[] StarDatas = new int[] { StarPerVelue1, StarPerVelue2, StarPerVelue3, StarPerVelue4, StarPerVelue5, StarPerVelue6 };
		string prefix = "0";
		for(int itr = 0; itr < StarDatas.Length; ++itr)
		{
			if (StarDatas[itr] > 0) return (prefix + (itr + 1).ToString());
		}
		
		return "01";
	}

	/// <summary>
	/// Index 0 is a zero placeholder, so the ten set weights sit at positions 1 to 10 and targetIdx
	/// 0 means none was found. If only DEFPerValue is non-zero, targetIdx becomes 2 and the method
	/// returns (ITEM_SET)2.
	/// </summary>
	public ITEM_SET GetDecidedItemSetType()
	{
		int[] sets = new int[] { 0, ATKPerValue, DEFPerValue, HPPerValue, CriRatePerValue, CriDmgPerValue, RecoveryPerValue, IgnoreDefPerValue, STUNPerValue, AtkSpeedPerValue, PropertyPerValue };

		int targetIdx = 0;

		for (int itr = 0; itr < sets.Length; ++itr)
		{
			int prob = sets[itr];
			
			// Any non-zero weight counts here, negative ones included, unlike the star and grade
			// getters, which need a value above zero.
			if (prob == 0) continue;

			if ( targetIdx == 0 )
			{
				 // A second non-zero weight returns ITEM_SET.NONE at once. When no weight is
				 // non-zero, the cast returns (ITEM_SET)0.
				 targetIdx = itr;
			}
			else return ITEM_SET.NONE;
		}

		return (ITEM_SET)targetIdx;
	}
}
