/*
 * Describes grinder items by set type and grade with gold values, gives per-stat roll ranges for
 * each equipment kind, and holds a weight row. CGrinderPerData turns its positive grade and set
 * weights into grinder ids. It pairs each positive grade with each positive set, maps both to
 * enums by position, looks the pair up through GameDataTable, and collects and sorts the ids it
 * finds.
 */
using CSDataLibrary;

public class CGrinder
{
    public int id;
	public ITEM_SET setType;
	public ITEM_GRADE grade;
	public int GrinderGold;
	public int buyGold;
	public int sellGold;
}

public class CGrinder_Stat
{
	public ITEM_STAT statType;
	public bool SWORD;
	public bool PLATE;
	public bool ROBE;
	public bool EARRING;
	public bool NECKLACE;
	public bool RING;
	public bool IsInterger;
	public int RAREMin;
	public int RAREMax;
	public int HEROICMin;
	public int HEROICMax;
	public int LEGENDMin;
	public int LEGENDMax;
}

public class CGrinderPerData
{
	public int id;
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
	/// Positions 0 to 2 follow the RARE, HEROIC, LEGEND order of the grades array in GetGrinderIDs;
	/// any other index gives ITEM_GRADE.NONE.
	/// </summary>
	protected ITEM_GRADE GetGrade(int indx)
	{
		ITEM_GRADE grade = ITEM_GRADE.NONE;

		switch (indx)
		{
			case 0: grade = ITEM_GRADE.RARE;	 break;
			case 1: grade = ITEM_GRADE.HEROIC; break;
			case 2: grade = ITEM_GRADE.LEGEND; break;
		}

		return grade;
	}

	/// <summary>
	/// Positions 0 to 9 must follow the order of the sets array in GetGrinderIDs. Reordering one
	/// without the other pairs weights with the wrong set.
	/// </summary>
	protected ITEM_SET GetSet(int indx)
	{
		ITEM_SET set = ITEM_SET.NONE;

		switch (indx)
		{
			case 0: set = ITEM_SET.SetATK; break;
			case 1: set = ITEM_SET.SetDEF; break;
			case 2: set = ITEM_SET.SetHP; break;
			case 3: set = ITEM_SET.SetCriRate; break;
			case 4: set = ITEM_SET.SetCriDmg; break;
			case 5: set = ITEM_SET.SetRecovery; break;
			case 6: set = ITEM_SET.SetIgnoreDef; break;
			case 7: set = ITEM_SET.SetSTUN; break;
			case 8: set = ITEM_SET.SetAtkSpeed; break;
			case 9: set = ITEM_SET.SetProperty; break;
		}

		return set;
	}

	protected int GetGrinderId(int SetIdx, int GradeIdx)
	{
		var target = GameDataTable.Instance().GetGrinderInfo_Typer(GetSet(SetIdx), GetGrade(GradeIdx));
		
		// A null lookup result becomes id 0, which GetGrinderIDs treats as not found and leaves
		// out.
		if (target == null) return 0;

		return target.id;
	}

	/// <summary>
	/// If HEROIC and LEGEND are positive along with ATK and HP, this makes four lookups. Found ids
	/// are sorted ascending and duplicates are kept. When nothing is found it returns null, not an
	/// empty array.
	/// </summary>
	public int[] GetGrinderIDs()
	{
		var ids = new System.Collections.Generic.List<int>();

		int[] grades = { RAREPerValue, HEROICPerValue, LEGENDPerValue };
		
		int[] sets = { ATKPerValue, DEFPerValue, HPPerValue, CriRatePerValue, CriDmgPerValue, RecoveryPerValue, IgnoreDefPerValue, STUNPerValue, AtkSpeedPerValue, PropertyPerValue };

		for (int itr0 = 0; itr0 < grades.Length; ++itr0)
		{
			if (grades[itr0] > 0)
			{
				for (int itr1 = 0; itr1 < sets.Length; ++itr1)
				{
					if (sets[itr1] > 0)
					{
						int id = GetGrinderId(itr1, itr0);
						if (id != 0) ids.Add(id);
					}
				}
			}
		}

		if (ids.Count == 0) return null;

		ids.Sort();
		return ids.ToArray();
	}

}
