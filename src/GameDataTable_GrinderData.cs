/*
 * Loads three grinder tables from CSV text fetched through AssetBundleManager and answers lookups
 * against them. Each Initialize method forces a garbage collection, parses one CSV into a new
 * dictionary and assigns it over the previous one, so the matching Initialize call must run before
 * the getters; until then the dictionaries are null and any lookup throws. Grinder rows are keyed
 * by ID, stat rows by ITEM_STAT and per-value rows by Id. The getters turn these rows into icon
 * paths, localized names and random grinding values. Most of them log a warning and return null or
 * 0 for a missing key, while GetGrinderPerData throws instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CSDataLibrary;

public partial class GameDataTable : MonoBehaviour
{
	//GrinderData
	protected Dictionary<int, CGrinder>			GrinderDatas;
	/// <summary>
	/// Keyed by the StatType column; the loader refuses a second row for the same stat, so each
	/// ITEM_STAT maps to at most one row.
	/// </summary>
	protected Dictionary<CSDataLibrary.ITEM_STAT, CGrinder_Stat>		GrinderStatInfos;
	/// <summary>
	/// Keyed by the Id column and filled by Initialize_GrinderPerData, which presizes it to the CSV
	/// row count.
	/// </summary>
	protected Dictionary<int, CGrinderPerData>	GrinderPerDatas;

	#region GrinderData
	/// <summary>
	/// Rebuilds GrinderDatas from the grinder_data table. A row that fails with a FormatException
	/// is logged and skipped. A duplicate ID throws a plain Exception that the FormatException
	/// handler does not catch, so it leaves the method and keeps only the rows added before it.
	/// </summary>
	public void Initialize_GrinderDatataTable()
	{
		GC.Collect();
		Debug.LogWarning( "[Initialize_GrinderDatataTable] Load csv file" );
		
		string csv = AssetBundleManager.Instance().LoadGameData("grinder_data");

		// Missing or empty text throws before GrinderDatas is reassigned, so a table loaded by an
		// earlier call stays in place.
		if( string.IsNullOrEmpty( csv ) == true )
		{
			throw new Exception("grinder_data.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV( csv, true );
		
		GrinderDatas = new Dictionary<int, CGrinder>();
		
		for( int nRow = 0; nRow < reader.ROWS; nRow++ )
		{
			try
			{
				CGrinder data		= new CGrinder();
				
				data.id				= reader.GetDataInt(nRow, "ID");

				data.setType		= reader.GetDataEnum<ITEM_SET>(nRow, "SetType");
				data.grade			= reader.GetDataEnum<ITEM_GRADE>(nRow, "Grade");
				data.GrinderGold	= reader.GetDataInt(nRow, "GrinderGold");
				data.buyGold		= reader.GetDataInt(nRow, "BuyGold");
				data.sellGold		= reader.GetDataInt(nRow, "SellGold");

				// Checked before Add so that the error message can name the row number instead of
				// surfacing Dictionary's own ArgumentException.
				if( GrinderDatas.ContainsKey( data.id ) == true )
				{
					throw new System.Exception ( "[GameDataTable_GrinderData : data] Duplicates Id (row:" + nRow+ ")");
				}
				
				GrinderDatas.Add( data.id, data );
			}
			catch(System.FormatException ex)
			{
				Debug.LogError( ex.ToString() );
			}
		}		
	}
	#endregion

	#region GrinderStatusData
	/// <summary>
	/// Same pattern as the grinder loader, keyed by stat type. Each row holds six equipment-type
	/// flags, an integer flag and a Min/Max pair per grade.
	/// </summary>
	public void Initialize_GrinderStatusTaTable()
	{
		GC.Collect();
		Debug.LogWarning( "[Initialize_GrinderStatusTaTable] Load csv file" );
		
		string csv = AssetBundleManager.Instance().LoadGameData("grinder_stat");
		
		if( string.IsNullOrEmpty( csv ) == true )
		{
			throw new Exception("grinder_data.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV( csv, true );
		
		GrinderStatInfos = new Dictionary<ITEM_STAT, CGrinder_Stat>();
		
		for( int nRow = 0; nRow < reader.ROWS; nRow++ )
		{
			try
			{
				CGrinder_Stat data	= new CGrinder_Stat();
				
				data.statType	= reader.GetDataEnum<ITEM_STAT>(nRow, "StatType");
				data.SWORD		= reader.GetDataBool(nRow, "SWORD");
				data.PLATE		= reader.GetDataBool(nRow, "PLATE");
				data.ROBE		= reader.GetDataBool(nRow, "ROBE");
				data.EARRING	= reader.GetDataBool(nRow, "EARRING");
				data.NECKLACE	= reader.GetDataBool(nRow, "NECKLACE");
				data.RING		= reader.GetDataBool(nRow, "RING");

				string Expression = reader.GetData(nRow, "Expression");
				// Only the exact text INTEGER sets IsInterger; blank text, other casing or any
				// other word leaves it false.
				if(Expression == "INTEGER")
				{
					data.IsInterger = true;
				}
				else
				{
					data.IsInterger = false;
				}

				// These per-grade bounds are what GetGrindingValue draws from, one pair for each
				// of RARE, HEROIC and LEGEND.
				data.RAREMin	= reader.GetDataInt(nRow, "RAREMin");
				data.RAREMax	= reader.GetDataInt(nRow, "RAREMax");

				data.HEROICMin	= reader.GetDataInt(nRow, "HEROICMin");
				data.HEROICMax	= reader.GetDataInt(nRow, "HEROICMax");

				data.LEGENDMin	= reader.GetDataInt(nRow, "LEGENDMin");
				data.LEGENDMax	= reader.GetDataInt(nRow, "LEGENDMax");
				
				if( GrinderStatInfos.ContainsKey( data.statType ) == true )
				{
					throw new Exception ( "[GameDataTable_GrinderData : stat] Duplicates StatType (row:" + nRow+ ")");
				}
				
				GrinderStatInfos.Add( data.statType, data );
			}
			catch(FormatException ex)
			{
				Debug.LogError( ex.ToString() );
			}
		}	
	}
	#endregion

	#region GrinderPerData
	/// <summary>
	/// Unlike the other two loaders, there is no try/catch here. A parse failure, or a repeated Id
	/// rejected by Dictionary.Add with an ArgumentException, ends the load at that row.
	/// </summary>
	protected void Initialize_GrinderPerData()
	{
		GC.Collect();
		Debug.LogWarning( "[Initialize_GrinderPerData] Load csv file" );
		
		string csv = AssetBundleManager.Instance().LoadGameData("GrinderPerData");
		
		if( string.IsNullOrEmpty( csv ) == true )
		{
			throw new Exception("GrinderPerData.csv is null");
		}
		
		CSVReader reader = CSVReader.LoadCSV( csv, true );
		
		GrinderPerDatas = new Dictionary<int, CGrinderPerData>(reader.ROWS);
		
		for( int nRow = 0; nRow < reader.ROWS; nRow++ )
		{
			CGrinderPerData data = new CGrinderPerData();
			
			data.id					= reader.GetDataInt(nRow, "Id");
			
			data.RAREPerValue		= reader.GetDataInt(nRow, "RAREPerValue");
			data.HEROICPerValue		= reader.GetDataInt(nRow, "HEROICPerValue");
			data.LEGENDPerValue		= reader.GetDataInt(nRow, "LEGENDPerValue");
			data.ATKPerValue		= reader.GetDataInt(nRow, "ATKPerValue");
			data.DEFPerValue		= reader.GetDataInt(nRow, "DEFPerValue");
			data.HPPerValue			= reader.GetDataInt(nRow, "HPPerValue");
			data.CriRatePerValue	= reader.GetDataInt(nRow, "CriRatePerValue");
			data.CriDmgPerValue		= reader.GetDataInt(nRow, "CriDmgPerValue");
			data.RecoveryPerValue	= reader.GetDataInt(nRow, "RecoveryPerValue");
			data.IgnoreDefPerValue	= reader.GetDataInt(nRow, "IgnoreDefPerValue");
			data.STUNPerValue		= reader.GetDataInt(nRow, "STUNPerValue");
			data.AtkSpeedPerValue	= reader.GetDataInt(nRow, "AtkSpeedPerValue");
			data.PropertyPerValue	= reader.GetDataInt(nRow, "PropertyPerValue");
	
			GrinderPerDatas.Add( data.id, data );
		}
	}
	#endregion

	#region GrinderDatas
	/// <summary>
	/// Key lookup that logs a warning and returns null for an unknown id, so callers must handle
	/// null.
	/// </summary>
	public CGrinder GetGrinderInfo_Id( int id )
	{
		if( GrinderDatas.ContainsKey(id) == false )
		{
			Debug.LogWarning("[GrinderData]Key Not Find");
			return null;
		}
		
		return GrinderDatas[id];
	}

	/// <summary>
	/// Linear scan that returns the first entry whose set type and grade both match, in the
	/// dictionary's enumeration order. If several rows share the pair, which one comes back is not
	/// fixed by the ID order. It returns null, with a warning, when none match.
	/// </summary>
	public CGrinder GetGrinderInfo_Typer( ITEM_SET setType, ITEM_GRADE grade )
	{
		CGrinder grinder = null;
		foreach( KeyValuePair<int, CGrinder> Entry in GrinderDatas )
		{
			if( ( Entry.Value.setType == setType) && ( Entry.Value.grade == grade ) ) {
				grinder = Entry.Value;
				break;
			}
		}
		
		if( grinder == null )
		{
			Debug.LogWarning("[GrinderData]grinder Not Find");
		}


		return grinder;
	}

	/// <summary>
	/// Returns null rather than an empty array for an empty table. Otherwise it builds a new array
	/// of all stored CGrinder objects, which are shared with the table and not copied.
	/// </summary>
	public CGrinder[] GetGrinderDatas()
	{
		if( GrinderDatas.Count == 0 )
		{	
			Debug.LogWarning("[GrinderData]GrinderData No Data");
			return null;
		}
		
		List<CGrinder> data = new List<CGrinder> ();
		foreach( KeyValuePair<int, CGrinder> Entry in GrinderDatas )
		{
			data.Add( Entry.Value );
		}
		
		return data.ToArray();
	}

	#endregion

	#region GrinderStatus 
	public CGrinder_Stat GetGrinderStatInfo_type( CSDataLibrary.ITEM_STAT type )
	{
		if( GrinderStatInfos.ContainsKey(type) == false )
		{
			Debug.LogWarning("[GrinderStatInfos]Key Not Find");
			return null;
		}
		
		return GrinderStatInfos[type];
	}

	/// <summary>
	/// Draws a random amount for one stat within the bounds of the given grinder grade. Unity's
	/// integer Random.Range excludes the upper bound, so RAREMin 5 and RAREMax 10 yields 5 to 9. An
	/// unknown stat returns 0 at once. Any grade other than the three leaves both bounds at 0,
	/// which gives 0.
	/// </summary>
	public int GetGrindingValue( CSDataLibrary.ITEM_STAT ItemStat, ITEM_GRADE GrinderGrade )
	{
		CGrinder_Stat Grinder_Stat = Instance().GetGrinderStatInfo_type( ItemStat );

		if( Grinder_Stat == null ) 
		{
			return 0;
		}

		int Min = 0;
		int Max = 0;

		if( GrinderGrade == ITEM_GRADE.RARE )
		{
			Min = Grinder_Stat.RAREMin;
			Max = Grinder_Stat.RAREMax;
		}
		else if( GrinderGrade == ITEM_GRADE.HEROIC )
		{
			Min = Grinder_Stat.HEROICMin;
			Max = Grinder_Stat.HEROICMax;
		}
		else if( GrinderGrade == ITEM_GRADE.LEGEND )
		{
			Min = Grinder_Stat.LEGENDMin;
			Max = Grinder_Stat.LEGENDMax;
		}

		return UnityEngine.Random.Range( Min , Max );
	}

	/// <summary>
	/// Builds a resource path as Grinder/stone_ plus a grade prefix plus a two-digit stone number.
	/// For example, a HEROIC row with SetHP gives hero_ and 2, which D2 formats as 02, giving
	/// Grinder/stone_hero_02. Id 0 gets the random stone path, but only when the table is not
	/// empty, because the count check runs first.
	/// </summary>
	public string GetGrinderIconPath( int id )
	{
		if( GrinderDatas.Count == 0 )
		{	
			Debug.LogWarning("[GrinderData]GrinderData No Data");
			return null;
		}
		
		if( id == 0	)
		{
			//stone_random
			return "Grinder/Stone_random";
		}

		if( GrinderDatas.ContainsKey( id ) == false )
		{
			Debug.LogWarning("[GrinderData]GrinderId no Data");
			return null;
		}

		CGrinder data = GrinderDatas[ id ];

		string iconName = "Grinder/stone_";
		string typeSt = string.Empty;
		// A grade other than these three leaves the prefix empty, e.g. Grinder/stone_01.
		switch( data.grade )
		{
			case ITEM_GRADE.RARE:	typeSt = "unique_";
				break;
			case ITEM_GRADE.HEROIC:	typeSt = "hero_";
				break;
			case ITEM_GRADE.LEGEND:	typeSt = "legend_";
				break;
		}

		int StoneType = 0;
		// Set types not listed keep 0, which formats as 00.
		switch( data.setType )
		{
			case ITEM_SET.SetATK: StoneType = 1;
				break;
			case ITEM_SET.SetDEF: StoneType = 6;
				break;
			case ITEM_SET.SetHP:  StoneType = 2;
				break;
			case ITEM_SET.SetCriRate: StoneType = 7;
				break;
			case ITEM_SET.SetCriDmg:  StoneType = 8;
				break;
			case ITEM_SET.SetRecovery: StoneType = 3;
				break;
			case ITEM_SET.SetIgnoreDef: StoneType = 5;
				break;
			case ITEM_SET.SetSTUN:  StoneType = 4;
				break;
			case ITEM_SET.SetProperty: StoneType = 9;
				break;
			case ITEM_SET.SetAtkSpeed:  StoneType = 10;
				break;
		}

		string valueSt = String.Format("{0:D2}" ,StoneType);
		return ( iconName + typeSt + valueSt );
	}

	/// <summary>
	/// Builds a display name from three localization keys, two of them made from enum names. For
	/// example, setType SetATK looks up Text_Item_ITEMSET_SetATK. The result reads set name, space,
	/// grinder word, then the grade in parentheses.
	/// </summary>
	public string GrinderName_Id( int id )
	{
		if( GrinderDatas.ContainsKey(id) == false )
		{
			Debug.LogWarning("[GrinderData]Key Not Find");
			return null;
		}

		CGrinder data = GrinderDatas[ id ];

		string setType = Localization.Get("Text_Item_ITEMSET_" + data.setType.ToString());
		string grade =  Localization.Get("Text_Item_ITEMGRADE_" + data.grade.ToString()); 
		string stone =  Localization.Get("Text_Grinder");

		return setType + " " + stone + "("+ grade + ")";
	}

	#endregion

	#region GrinderPerData
	/// <summary>
	/// Throws instead of returning null when the id is absent, so callers must pass an id that
	/// exists in the loaded table.
	/// </summary>
	public CGrinderPerData GetGrinderPerData(int id )
	{
		if( GrinderPerDatas.ContainsKey( id ) == true )
		{
			return GrinderPerDatas[id];
		}
		
		throw new Exception("[GetGrinderPerData] Not found id = " + id );
	}

	#endregion
}
