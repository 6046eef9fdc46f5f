/*
 * Turns CSV text tables into in-memory game-data objects for arenas, heroes, items and runes. Each
 * Get method loads its string with CSVReader.LoadCSV, walks the data rows by index, copies named
 * columns into a new object and stores it in a list or a dictionary. The class keeps no state
 * apart from the lazily created shared instance, so the loaders can be called in any order.
 * GetHeroDataFromGameTables is the one method that combines others: it calls three loaders and
 * joins their results by hero number. The hero, awake, skill, AI and immune loaders return null
 * when LoadCSV yields null, while the item and rune loaders throw on a NONE grade, a duplicate key
 * or an unknown option type.
 */
using System;
using System.Collections.Generic;
using Com.Glee.IO;

namespace CSDataLibrary
{
	public class CSUtil
	{
		/// <summary>
		/// Shared object created on the first Instance call and never replaced afterwards.
		/// </summary>
		static CSUtil _instance;

		/// <summary>
		/// Builds one CArenaDefine per data row, in file order, with no key and no duplicate check,
		/// so two rows for the same term or tier are both kept.
		/// </summary>
		public List<CArenaDefine> GetArenaDefines( string csv_string )
		{
			List<CArenaDefine> listArena = new List<CArenaDefine>();
			CSVReader csv = CSVReader.LoadCSV( csv_string, true );

			for ( int i = 0; i < csv.ROWS; ++i )
			{
				CArenaDefine arenaDefine = new CArenaDefine();
				arenaDefine.ArenaTerm = csv.GetDataInt( i, "ArenaTerm" );
				// The tier column is converted by name into CArenaDefine.ARENA_TIER, the same enum
				// that the reward and victory tables use.
				arenaDefine.ArenaClass = csv.GetDataEnum<CArenaDefine.ARENA_TIER>( i, "ArenaClass" ); 
				arenaDefine.UpPoint = csv.GetDataInt( i, "UpPoint" );
				arenaDefine.StayPoint = csv.GetDataInt( i, "StayPoint" );
				arenaDefine.ResetPoint = csv.GetDataInt( i, "ResetPoint" );
				arenaDefine.ResetPointPC = csv.GetDataInt( i, "ResetPointPC" );
				arenaDefine.ArenaETime = csv.GetDataInt( i, "ArenaETime" );
				arenaDefine.ResetTime = csv.GetDataInt( i, "ResetTime" );
				arenaDefine.ResetCash = csv.GetDataInt( i, "ResetCash" );
					
				listArena.Add( arenaDefine );
			}

			return listArena;
		}

		public List<CArenaReward> GetArenaRewards( string csv_string )
		{
			List<CArenaReward> listArenaRewards = new List<CArenaReward>();
			CSVReader csv = CSVReader.LoadCSV( csv_string, true );

			for ( int i = 0; i < csv.ROWS; ++i )
			{				
				CArenaReward arenaReward = new CArenaReward();
				arenaReward.ArenaClass = csv.GetDataEnum<CArenaDefine.ARENA_TIER>( i, "ArenaClass" );
				arenaReward.ArenaGradeRankMin = csv.GetDataInt( i, "ArenaGradeRankMin" );
				arenaReward.ArenaGradeRankMax = csv.GetDataInt( i, "ArenaGradeRankMax" );
				// The percent columns are whole numbers turned into fractions, so 25 in the sheet
				// becomes 0.25f and 100 becomes 1.0f.
				arenaReward.ArenaGradePercentMin = ((float)csv.GetDataInt( i, "ArenaGradePercentMin" )) / 100.0f;
				arenaReward.ArenaGradePercentMax = ((float)csv.GetDataInt( i, "ArenaGradePercentMax" )) / 100.0f;

				// Each row carries exactly three reward slots, 0 to 2, and each slot is one type
				// plus two integer values taken from fixed column names.
				arenaReward.reward_0_type = csv.GetDataEnum<REWARD_TYPE>( i, "ArenaReward0_Type" );
				arenaReward.reward_0_value_0 = csv.GetDataInt( i, "ArenaReward0_Value0" );
				arenaReward.reward_0_value_1 = csv.GetDataInt( i, "ArenaReward0_Value1" );

				arenaReward.reward_1_type = csv.GetDataEnum<REWARD_TYPE>( i, "ArenaReward1_Type" );
				arenaReward.reward_1_value_0 = csv.GetDataInt( i, "ArenaReward1_Value0" );
				arenaReward.reward_1_value_1 = csv.GetDataInt( i, "ArenaReward1_Value1" );

				arenaReward.reward_2_type = csv.GetDataEnum<REWARD_TYPE>( i, "ArenaReward2_Type" );
				arenaReward.reward_2_value_0 = csv.GetDataInt( i, "ArenaReward2_Value0" );
				arenaReward.reward_2_value_1 = csv.GetDataInt( i, "ArenaReward2_Value1" );

				listArenaRewards.Add( arenaReward );
			}
			return listArenaRewards;
		}

		/// <summary>
		/// Reads victory rewards into a list in row order; the grade, victory count, score and
		/// honor are copied straight across without validation.
		/// </summary>
		public List<CArenaVictoryReward> GetArenaVictoryRewards( string csv_string )
		{
			List<CArenaVictoryReward> listArenaVictoryRewards = new List<CArenaVictoryReward>();
			CSVReader csv = CSVReader.LoadCSV( csv_string, true );

			for ( int i = 0; i < csv.ROWS; ++i )
			{
				CArenaVictoryReward arenaVictoryReward = new CArenaVictoryReward();
				arenaVictoryReward.grade = csv.GetDataEnum<CArenaDefine.ARENA_TIER>( i, "grade" );
				arenaVictoryReward.victories = csv.GetDataInt( i, "victories" );
				arenaVictoryReward.score = csv.GetDataInt( i, "score" );
				arenaVictoryReward.honor = csv.GetDataInt( i, "honor" );

				listArenaVictoryRewards.Add( arenaVictoryReward );
			}
			return listArenaVictoryRewards;
		}

		/// <summary>
		/// Lazily creates the shared instance on first use and returns the same object on every
		/// later call.
		/// </summary>
		public static CSUtil Instance ()
		{
			if ( _instance == null ) {
				_instance = new CSUtil ();
			}

			return _instance;
		}

		/// <summary>
		/// Keys each hero by its vnum column and presizes the dictionary to the row count;
		/// Dictionary.Add throws ArgumentException when a vnum repeats.
		/// </summary>
		public Dictionary<int, CHeroData> GetHeroBaseData( string csv_hero )
		{
			CSVReader csv = CSVReader.LoadCSV( csv_hero, true );

			if (csv == null) return null;
			
			Dictionary<int, CHeroData> dicHeroData = new Dictionary<int, CHeroData>(csv.ROWS);
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CHeroData heroData = new CHeroData();
				heroData.vnum = csv.GetDataInt( i, "vnum" );
				// Enum.Parse reads the raw cell text, so an empty or unknown name throws; Job is
				// filled from the column titled TYPE, not Job.
				heroData.Grade = (GRADE)System.Enum.Parse(typeof( GRADE ), csv[i, "Grade"] );
				heroData.Name = csv[i, "Name"];
				heroData.Kind = csv.GetDataInt( i, "Kind" );
				heroData.Kinship = csv.GetDataInt( i, "Kinship" );
				heroData.Job = (JOB_TYPE)System.Enum.Parse( typeof( JOB_TYPE ), csv[i, "TYPE"] );
				heroData.Prop = (PROPERTY_TYPE)System.Enum.Parse( typeof( PROPERTY_TYPE ), csv[i, "Prop"] );

				heroData.Appearance = csv.GetDataBool( i, "APPEARANCE" );
				heroData.Awaken = csv.GetDataInt( i, "AWAKEN" );
				heroData.StartStarRate = csv.GetDataInt( i, "StartStarRate" );
				heroData.SkillEnable = csv.GetDataBool( i, "SkillEnable" );
	
				heroData.SoulStoneMin = csv.GetDataInt( i, "SoulStoneMin" );
				heroData.SoulStoneDelta = csv.GetDataInt( i, "SoulStoneDelta" );
				heroData.SoulStoneMax = csv.GetDataInt( i, "SoulStoneMax" );

				heroData.AwakeDest = csv.GetDataInt( i, "AwakeDest" );
				heroData.trans_to = csv.GetDataInt( i, "trans_to" );
				heroData.AIPattern = csv.GetDataInt( i, "AIPattern" );
				heroData.SellGold = csv.GetDataInt( i, "SellGold" );

				// The sheet headers Atk, Def and Hp feed the BaseATK, BaseDEF and BaseHP fields.
				heroData.BaseATK = csv.GetDataInt( i, "Atk" );
				heroData.BaseDEF = csv.GetDataInt( i, "Def" );
				heroData.BaseHP = csv.GetDataInt( i, "Hp" );

				heroData.BaseAtkSpeed = csv.GetDataFloat( i, "AtkSpeed" );
				heroData.BaseMoveSpeed = csv.GetDataFloat( i, "MoveSpeed" );
				heroData.BaseAtkRange = csv.GetDataFloat( i, "AtkRange" );
				heroData.BaseAtkCount = csv.GetDataInt( i, "AtkCount" );
				heroData.BaseCriRate = csv.GetDataFloat( i, "CriRate" );
				heroData.BaseCriDmgRate = csv.GetDataFloat( i, "CriDmgRate" );
				heroData.BaseAccuracyRate = csv.GetDataFloat( i, "AccuracyRate" );
				heroData.BaseResistRate = csv.GetDataFloat( i, "ResistRate" );
				heroData.BaseRecoveryRate = csv.GetDataFloat( i, "RecoveryRate" );
	

				dicHeroData.Add( heroData.vnum, heroData );
			}
	
			return dicHeroData;
		}

		/// <summary>
		/// Maps each level number to its attack, defense and health values; a repeated level makes
		/// Add throw.
		/// </summary>
		public Dictionary<int, CHeroLevelStateData> GetHeroLevelStateData( string csvLevelStates )
		{
			CSVReader csv = CSVReader.LoadCSV(csvLevelStates, true);
			
			if (csv == null) return null;
			
			Dictionary<int, CHeroLevelStateData> dicLevelState = new Dictionary<int, CHeroLevelStateData>(csv.ROWS);
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CHeroLevelStateData heroData = new CHeroLevelStateData();

				int level = csv.GetDataInt( i, "level" );
		
				heroData.AttackLevelState = csv.GetDataFloat( i, "AttackLevelState" );
				heroData.DefenseLevelState = csv.GetDataFloat( i, "DefenseLevelState" );
				heroData.HealthLevelState = csv.GetDataFloat( i, "HealthLevelState" );
				
				// Rounds each value to one decimal using Math.Round's default banker's rounding,
				// so 1.25f becomes 1.2 while 1.26f becomes 1.3.
				heroData.AttackLevelState = (float)Math.Round( heroData.AttackLevelState, 1 );
				heroData.DefenseLevelState = (float)Math.Round( heroData.DefenseLevelState , 1 );
				heroData.HealthLevelState = (float)Math.Round( heroData.HealthLevelState , 1 );
				
				dicLevelState.Add( level, heroData );
			}

			return dicLevelState;
		}

		/// <summary>
		/// Keys one CHeroStateData per JOB_TYPE; a second row for the same job makes Add throw.
		/// </summary>
		public Dictionary<JOB_TYPE, CHeroStateData> GetHeroStateData( string csvHeroStateData )
		{
			CSVReader csv = CSVReader.LoadCSV(csvHeroStateData, true);
			
			if (csv == null) return null;
			
			Dictionary<JOB_TYPE, CHeroStateData> dicLevelState = new Dictionary<JOB_TYPE, CHeroStateData>(csv.ROWS);
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CHeroStateData heroData = new CHeroStateData();
			
				heroData.job = csv.GetDataEnum<JOB_TYPE>( i, "Job" );
				heroData.AttackState = csv.GetDataFloat( i, "AttackState" );
				heroData.DefenseState = csv.GetDataFloat( i, "DefenseState" );
				heroData.HealthState = csv.GetDataFloat( i, "HealthState" );
				// WakeState always has three slots, and slot 0 is fixed at zero, while slots 1 and
				// 2 come from WakeState01 and WakeState02.
				heroData.WakeState = new float[3];
				heroData.WakeState[0] = 0;
				heroData.WakeState[1] = csv.GetDataFloat( i, "WakeState01" );
				heroData.WakeState[2] = csv.GetDataFloat( i, "WakeState02" );
				
				// Rounds to four decimals, so 0.123456 becomes 0.1235; rounding the fixed zero in
				// slot 0 leaves it unchanged.
				heroData.AttackState 	= (float)Math.Round( heroData.AttackState, 4 );
				heroData.DefenseState 	= (float)Math.Round( heroData.DefenseState , 4 );
				heroData.HealthState 	= (float)Math.Round( heroData.HealthState , 4 );

				heroData.WakeState[0] 	= (float)Math.Round( heroData.WakeState[0], 4 );
				heroData.WakeState[1] 	= (float)Math.Round( heroData.WakeState[1] , 4 );
				heroData.WakeState[2] 	= (float)Math.Round( heroData.WakeState[2] , 4 );
				
				dicLevelState.Add( heroData.job, heroData );
			}
			
			return dicLevelState;
		}


		/// <summary>
		/// Groups awake costs by baseHeroVnum, so several rows for one hero all append to the same
		/// list in row order.
		/// </summary>
		public Dictionary<int, List<CHeroAwakeData>> GetHeroAwakeData( string csv_awake )
		{
			Dictionary<int, List<CHeroAwakeData>> dicData = new Dictionary<int, List<CHeroAwakeData>>();
			
			CSVReader csv = CSVReader.LoadCSV(csv_awake, true);
			
			if (csv == null) {
				return null;
			}

			for( int i=0; i<csv.ROWS; ++i )
			{		
				int baseHeroVnum = csv.GetDataInt( i, "baseHeroVnum" );
				
				List<CHeroAwakeData> datas = null;
			
				if ( dicData.ContainsKey(baseHeroVnum) ) {					
					datas = dicData[baseHeroVnum];
				}
				else {
					// Five is only the starting capacity; several rows for the same hero can make
					// the list grow past it.
					datas = new List<CHeroAwakeData>(5);
					dicData.Add( baseHeroVnum, datas );
				}
				
				// Read Type, Grade, Amount
				for (int j = 0; j < 5; ++j) {
					string strRewardType = "type_"+j.ToString();
					string strGrade = "grade_"+j.ToString();
					string strAmount = "amount_"+j.ToString();
					
					string rewardType = csv[i, strRewardType];
					
					// An empty type cell skips just that slot and the loop moves on, so a row with
					// only type_0 and type_2 filled adds two entries.
					if (string.IsNullOrEmpty( rewardType )) {
						continue;
					}
					
					int grade = csv.GetDataInt( i, strGrade );
					int amount = csv.GetDataInt( i, strAmount );
					
					CHeroAwakeData heroData = new CHeroAwakeData();
					// The cell text must match a REWARD_TYPE name exactly, or Enum.Parse throws.
					heroData.GemType = (REWARD_TYPE)System.Enum.Parse( typeof( REWARD_TYPE ), rewardType );
					heroData.Grade = grade ;
					heroData.Amount = amount ;
					datas.Add(heroData);
				}
			}
			
			return dicData;	
		}
		
		// hero_id, slot_, list's row
		public Dictionary<int, Dictionary<int, List<CHeroSkillLevelData>>> GetHeroSkillLevelData( string csv_skill, string csv_skill2 )
		{
			// Builds a map from hero id to slot to the skill-level rows of that slot, kept in file
			// order. The same loop runs over csv_skill and then, if it is given, csv_skill2, and
			// rows from both tables merge into the same inner lists.
			Dictionary<int, Dictionary<int, List<CHeroSkillLevelData>>> dicData = new Dictionary<int, Dictionary<int, List<CHeroSkillLevelData>>>();
			CSVReader csv  = CSVReader.LoadCSV(csv_skill, true);
			if (csv == null) {
				return null;
			}
			
			// The flag starts true when there is no second table, meaning one pass is enough; if
			// it starts false, the end of the first pass sets it and loads csv_skill2 for exactly
			// one more pass.
			bool bLoadSkill2 = string.IsNullOrEmpty(csv_skill2);
			
			while ( true )
			{
				for( int i=0; i<csv.ROWS; ++i )
				{
					// ID, Slot, Level
					string strId = csv.GetData(i, "ID");
					// The hero id is the six characters after the first one of ID, so "X123456"
					// gives 123456; a shorter ID or non-digit text throws.
					int heroId = int.Parse( strId.Substring(1,6) );
					int Slot = int.Parse( csv.GetData(i, "Slot") );
					int Level = int.Parse( csv.GetData(i, "Level") );
					
					// Row
					CHeroSkillLevelData row = new CHeroSkillLevelData();
					row.Slot = Slot;
					row.Level = Level;
					// Every column except ID is kept as a name/value string pair, including Slot
					// and Level, which is why the array has COLS-1 entries; it needs exactly one
					// column titled ID.
					row.Params = new KeyValuePairString[csv.COLS-1]; // Except ID
					
					int paramIndex = 0;
					
					// Walks the columns by their header text, so the Params order follows the
					// column order of the sheet.
					for (int j = 0; j < csv.COLS; ++j) {
						string subtitle = csv.GetSubtitle(j);
						
						if (subtitle == "ID") continue;
						
						string param = csv.GetData(i, subtitle);

						row.Params[paramIndex] = new KeyValuePairString(subtitle, param);
						++paramIndex;
						
					}
					
					// Add
					if ( dicData.ContainsKey(heroId) ) {
						
						// Rows for a hero and slot that already exist are appended without a level
						// check, so a repeated level is stored twice.
						if ( dicData[heroId].ContainsKey( Slot ) ) {
							dicData[heroId][Slot].Add( row );
						}
						else {
							List<CHeroSkillLevelData> list = new List<CHeroSkillLevelData>();
							list.Add( row );
							dicData[heroId].Add( Slot, list );
						}
					}
					else {
						// The first row seen for a hero creates both its slot dictionary and the
						// list for that slot.
						Dictionary<int, List<CHeroSkillLevelData>> dicSlot = new Dictionary<int, List<CHeroSkillLevelData>>();
						
						List<CHeroSkillLevelData> list = new List<CHeroSkillLevelData>();
						list.Add( row );
						dicSlot.Add ( Slot, list );
						
						dicData.Add( heroId, dicSlot );
					}
					
					
				}
				

				// Ends after the first pass when there is no second table, or after the second
				// pass once it is done.
				if ( bLoadSkill2 )
				{
					break;
				}

				bLoadSkill2 = true;
				
				// The same reader variable is reused for the second table; if that load yields
				// null, all rows gathered so far are discarded and null is returned.
				csv  = CSVReader.LoadCSV(csv_skill2, true);
				
				if (csv == null) {
					return null;
				}
			}
			
			return dicData;
		}
				
		/// <summary>
		/// Gathers AI sequences per hero ID, appending one SequenceData per row in file order; No
		/// is stored but is not used to sort the rows or check for repeats.
		/// </summary>
		public Dictionary<int, CHeroAIData> GetHeroAIData( string csv_ai )
		{
			Dictionary<int, CHeroAIData> dicData = new Dictionary<int, CHeroAIData>();
			
			CSVReader csv = CSVReader.LoadCSV(csv_ai, true);
			
			if (csv == null) {
				return null;
			}
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				// ID, No
				int heroId = int.Parse(csv.GetData(i, "ID"));
				int No = int.Parse(csv.GetData(i, "No"));
				
				// Sequence
				CHeroAIData.SequenceData sequence;
				sequence = new CHeroAIData.SequenceData();
				sequence.No = No;
				// ID and No are left out of Params, so the array has COLS-2 entries and relies on
				// each of those headers appearing exactly once.
				sequence.Params = new KeyValuePairString[csv.COLS-2]; // Except ID, No
				
				int paramIndex = 0;
				
				for (int j = 0; j < csv.COLS; ++j) {
					string subtitle = csv.GetSubtitle(j);
					
					if (subtitle == "ID" || subtitle == "No") continue;
					
					string param = csv.GetData(i, subtitle);
					
					sequence.Params[paramIndex] = new KeyValuePairString(subtitle, param);
					++paramIndex;
				}
				
				// Add
				if ( dicData.ContainsKey(heroId) ) {
					// Later rows for a known hero append to its existing sequence list instead of
					// creating a new CHeroAIData.
					dicData[heroId].Sequence.Add( sequence );
				}
				else {
					CHeroAIData row = new CHeroAIData();
					row.Sequence.Add( sequence );
					
					dicData.Add( heroId, row );
				}
			}
			
			return dicData;
		}
		
		/// <summary>
		/// Loads the hero base, awake and skill tables, then joins them by vnum. Awake or skill
		/// entries whose vnum is not in the hero table are ignored, and if any loader returns null
		/// the dictionary access below throws NullReferenceException.
		/// </summary>
		public Dictionary<int, CHeroData> GetHeroDataFromGameTables( 
			string csv_hero, 
			string csv_awake,
			string csv_skill, 
			string csv_skill2 )
		{
			Dictionary<int, CHeroData> dicHeroData = GetHeroBaseData( csv_hero );
			Dictionary<int, List<CHeroAwakeData>> dicAwakeData = GetHeroAwakeData( csv_awake );
			Dictionary<int, Dictionary<int, List<CHeroSkillLevelData>>> dicSkillData
				= GetHeroSkillLevelData( csv_skill, csv_skill2 );
			
			foreach ( KeyValuePair<int, CHeroData> pair in dicHeroData ) {			
				if ( dicAwakeData.ContainsKey( pair.Key ) ) {
					// The hero takes the same list object held in the awake dictionary rather than
					// a copy.
					pair.Value.awakeDatas = dicAwakeData[pair.Key];
				}

				if ( dicSkillData.ContainsKey( pair.Key ) ) {
					Dictionary<int, List<CHeroSkillLevelData>> dicSkill = dicSkillData[pair.Key];
					
					// Flattens every slot's rows into one list, going slot by slot in dictionary
					// enumeration order, before BuildSkillLevelData runs; heroes with no skill
					// rows never have it called.
					foreach ( KeyValuePair<int, List<CHeroSkillLevelData>> subPair in dicSkill  ) {
						foreach ( CHeroSkillLevelData data in subPair.Value ) {
							pair.Value.skillLevelDataList.Add( data );
						}
					}
					pair.Value.BuildSkillLevelData();
				}
			}
			
			return dicHeroData;
		}


		/// <summary>
		/// Maps vnum to its Immune value; unlike the other loaders, a repeated vnum is silently
		/// ignored, so the first row wins.
		/// </summary>
		public Dictionary<int, int> GetHeroImmuneData( string csv_awake )
		{
			Dictionary<int, int> dicData = new Dictionary<int, int>();
			
			CSVReader csv = CSVReader.LoadCSV(csv_awake, true);
			
			if (csv == null) {
				return null;
			}

			for( int i=0; i<csv.ROWS; ++i )
			{		
				int nVnum = csv.GetDataInt( i, "vnum" );
				int nImmune = csv.GetDataInt( i, "Immune" );
										
				if ( false == dicData.ContainsKey(nVnum) )
				{
					dicData.Add( nVnum, nImmune );
				}
			}
			
			return dicData;	
		}

		/// <summary>
		/// Keys item build rows by GetKey; a row with grade NONE throws before the duplicate-key
		/// check runs.
		/// </summary>
		public Dictionary<string, CItemBuildData> GetItemBuildDatas( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);

			Dictionary<string, CItemBuildData> dic = new Dictionary<string, CItemBuildData>();

			for( int i=0; i<csv.ROWS; ++i )
			{
				CItemBuildData data = new CItemBuildData();

				data.Grade = csv.GetDataEnum<ITEM_GRADE>( i, "Grade" );
				data.Level = csv.GetDataInt( i, "Level" );
				data.Main = csv.GetDataEnum<ITEM_ENHANCEMENT_TYPE>( i, "Main" );
				data.Option1 = csv.GetDataEnum<ITEM_ENHANCEMENT_TYPE>( i, "Option1" );
				data.Option2 = csv.GetDataEnum<ITEM_ENHANCEMENT_TYPE>( i, "Option2" );
				data.Option3 = csv.GetDataEnum<ITEM_ENHANCEMENT_TYPE>( i, "Option3" );
				data.Option4 = csv.GetDataEnum<ITEM_ENHANCEMENT_TYPE>( i, "Option4" );

				if ( data.Grade == ITEM_GRADE.NONE )
				{
					throw new Exception("[GetItemBuildDatas] Wrong grade type (row:" + i + " grade:" + data.Grade + " level:" + data.Level);
				}
				if ( dic.ContainsKey( data.GetKey() ) )
				{
					throw new Exception("[GetItemBuildDatas] Duplicates data (row:" + i + " grade:" + data.Grade + " level:" + data.Level);
				}

				dic.Add( data.GetKey(), data );
			}

			return dic;
		}

		/// <summary>
		/// Keys item info rows by GetKey and throws on a duplicate key; grade is not checked here.
		/// </summary>
		public Dictionary<string, CItemInfos> GetItemInfoDatas( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);
			
			Dictionary<string, CItemInfos> dic = new Dictionary<string, CItemInfos>();
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CItemInfos data = new CItemInfos();
				
				data.Level = csv.GetDataInt( i, "Level" );
				data.StarRate = csv.GetDataInt( i, "StarRate" );
				data.Grade = csv.GetDataEnum<ITEM_GRADE>( i, "Grade" );
				data.NextEXP = csv.GetDataInt( i, "NextEXP" );
				data.FusionEXP = csv.GetDataInt( i, "FusionEXP" );
				data.BuildGold = csv.GetDataInt( i, "BuildGold" );
				data.SellGold = csv.GetDataInt( i, "SellGold" );
				data.LiftGold = csv.GetDataInt( i, "LiftGold" );
				
                if ( dic.ContainsKey( data.GetKey() ) )
                {
					throw new Exception("[GetItemInfoDatas] Duplicates data (row:" + i + " grade:" + data.Grade + " level:" + data.Level + " star rate:" + data.StarRate);
				}
				
				dic.Add( data.GetKey(), data );
			}
			
			return dic;
		}

		/// <summary>
		/// Keys item definitions by their numeric ID and throws on any repeat.
		/// </summary>
		public Dictionary<int, CItemDefine> GetItemDefines( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);
			Dictionary<int, CItemDefine> dic = new Dictionary<int, CItemDefine>();

			for( int i=0; i<csv.ROWS; ++i )
			{
				CItemDefine data = new CItemDefine();

				data.ID = csv.GetDataInt( i, "ID" );
				data.ItemType = csv.GetDataEnum<ITEM_TYPE>( i, "ItemType" );
				data.SetType = csv.GetDataEnum<ITEM_SET>( i, "SetType" );
				data.StarRate = csv.GetDataInt( i, "StarRate" );
				data.Grade = csv.GetDataEnum<ITEM_GRADE>( i, "Grade" );

				if ( dic.ContainsKey( data.ID ) )
				{
					throw new Exception("[GetItemDefines] Duplicates data (row:" + i + " ID:" + data.ID);
				}

				dic.Add( data.ID, data );
			}

			return dic;
		}

		/// <summary>
		/// Splits the stat rows into a "main" and an "option" bucket, each keyed by StatType.
		/// </summary>
		public Dictionary<string, Dictionary<ITEM_STAT, CItemStatInfo>> GetItemStatInfo( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);

			Dictionary<string, Dictionary<ITEM_STAT, CItemStatInfo>> dic = new Dictionary<string, Dictionary<ITEM_STAT, CItemStatInfo>>();

			// Both buckets are created up front, so both keys exist even when the table has no
			// rows.
			dic.Add( "main", new Dictionary<ITEM_STAT, CItemStatInfo>() );
			dic.Add( "option", new Dictionary<ITEM_STAT, CItemStatInfo>() );

			for( int i=0; i<csv.ROWS; ++i )
			{
				CItemStatInfo data = new CItemStatInfo();

				data.StatType = csv.GetDataEnum<ITEM_STAT>( i, "StatType" );

				string strOptionType = csv.GetData( i, "OptionType" );
				bool bSword = csv.GetDataBool( i, "SWORD" );
				bool bPlate = csv.GetDataBool( i, "PLATE" );
				bool bRobe = csv.GetDataBool( i, "ROBE" );
				bool bEarring = csv.GetDataBool( i, "EARRING" );
				bool bNecklace = csv.GetDataBool( i, "NECKLACE" );
				bool bRing = csv.GetDataBool( i, "RING" );
				// The item types allowed for a stat are added in a fixed SWORD-to-RING order, one
				// for each flag column that reads true.
				if ( bSword ) data.availType.Add( ITEM_TYPE.SWORD );
				if ( bPlate ) data.availType.Add( ITEM_TYPE.PLATE );
				if ( bRobe ) data.availType.Add( ITEM_TYPE.ROBE );
				if ( bEarring ) data.availType.Add( ITEM_TYPE.EARRING );
				if ( bNecklace ) data.availType.Add( ITEM_TYPE.NECKLACE );
				if ( bRing ) data.availType.Add( ITEM_TYPE.RING );

				data.Expression = csv.GetDataEnum<ITEM_EXPRESSION>( i, "Expression" );

				// Reads the columns 1StarMin to 6StarMax into the two lists, so the values for
				// star s sit at index s-1.
				for ( int j=1; j<=6; ++j )
				{
					string min = j.ToString() + "StarMin";
					string max = j.ToString() + "StarMax";

					float flMin = csv.GetDataFloat( i, min );
					float flMax = csv.GetDataFloat( i, max );

					data.minValuesForStar.Add( flMin );
					data.maxValuesForStar.Add( flMax );
				}

				Dictionary<ITEM_STAT, CItemStatInfo> dicType = null;
				// OptionType is compared in lower case, so "Main" and "MAIN" are both accepted;
				// any other text throws after the rest of the row has already been parsed.
				if ( strOptionType.ToLower() == "main" )
				{
					dicType = dic["main"];
				}
				else if ( strOptionType.ToLower() == "option" )
				{
					dicType = dic["option"];
				}
				else
				{
					throw new Exception("[GetItemDefines] Wrong OptionType (row:" + i + ")");
				}

				// Duplicates are checked only within a bucket, so the same stat may appear once as
				// main and once as option.
				if ( dicType.ContainsKey( data.StatType ) )
				{
					throw new Exception("[GetItemDefines] Duplicates StatType (row:" + i + ")");
				}

				dicType.Add( data.StatType, data );
			}

			return dic;
		}

		/// <summary>
		/// Keys set bonuses by SetType and keeps only rows whose UseType is true.
		/// </summary>
		public Dictionary<ITEM_SET, CItemSetInfo> GetItemSetInfo( string csv_data )
		{
			Dictionary<ITEM_SET, CItemSetInfo> dic = new Dictionary<ITEM_SET, CItemSetInfo>();

			CSVReader csv = CSVReader.LoadCSV(csv_data, true);

			for( int i=0; i<csv.ROWS; ++i )
			{
				CItemSetInfo data = new CItemSetInfo();

				data.SetType = csv.GetDataEnum<ITEM_SET>( i, "SetType" );
				data.UseType = csv.GetDataBool( i, "UseType" );
				data.SetForm = csv.GetDataInt( i, "SetForm" );
				data.Value1 = csv.GetDataFloat( i, "Value1" );
				data.Value2 = csv.GetDataFloat( i, "Value2" );

				// Disabled rows are skipped before the duplicate check, so they may repeat a
				// SetType without error and never appear in the result.
				if ( data.UseType == false )
				{
					continue;
				}

				if ( dic.ContainsKey( data.SetType ) )
				{
					throw new Exception("[GetItemDefines] Duplicates SetType (row:" + i + ")");
				}

				dic.Add( data.SetType, data );
			}

			return dic;
		}

		/// <summary>
		/// Works like GetItemBuildDatas, with rune enums and a fifth option column: it throws on
		/// grade NONE and on a duplicate GetKey.
		/// </summary>
		public Dictionary<string, CRuneBuildData> GetRuneBuildDatas( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);
			
			Dictionary<string, CRuneBuildData> dic = new Dictionary<string, CRuneBuildData>();
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CRuneBuildData data = new CRuneBuildData();
				
				data.Grade = csv.GetDataEnum<RUNE_GRADE>( i, "Grade" );
				data.Level = csv.GetDataInt( i, "Level" );
				data.Main = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Main" );
				data.Option1 = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Option1" );
				data.Option2 = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Option2" );
				data.Option3 = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Option3" );
				data.Option4 = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Option4" );
				data.Option5 = csv.GetDataEnum<RUNE_ENHANCEMENT_TYPE>( i, "Option5" );
				
				if ( data.Grade == RUNE_GRADE.NONE )
				{
					throw new Exception("[GetRuneBuildDatas] Wrong grade type (row:" + i + " grade:" + data.Grade + " level:" + data.Level);
				}
				if ( dic.ContainsKey( data.GetKey() ) )
				{
					throw new Exception("[GetRuneBuildDatas] Duplicates data (row:" + i + " grade:" + data.Grade + " level:" + data.Level);
				}
				
				dic.Add( data.GetKey(), data );
			}
			
			return dic;
		}

		/// <summary>
		/// Keys rune info rows by GetKey and throws on a duplicate; grade is not validated.
		/// </summary>
		public Dictionary<string, CRuneInfos> GetRuneInfoDatas( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);
			
			Dictionary<string, CRuneInfos> dic = new Dictionary<string, CRuneInfos>();
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CRuneInfos data = new CRuneInfos();
				
				data.Level = csv.GetDataInt( i, "Level" );
				data.Grade = csv.GetDataEnum<RUNE_GRADE>( i, "Grade" );
				data.NextEXP = csv.GetDataInt( i, "NextEXP" );
				data.FusionEXP = csv.GetDataInt( i, "FusionEXP" );
				data.BuildGold = csv.GetDataInt( i, "BuildGold" );
				data.PromotionGold = csv.GetDataInt( i, "PromotionGold" );
				data.PromotionSoulCoin = csv.GetDataInt( i, "PromotionSoulCoin" );
				data.BuyGold = csv.GetDataInt( i, "BuyGold" );
				data.SellGold = csv.GetDataInt( i, "SellGold" );
				data.LiftSoulCoin = csv.GetDataInt( i, "LiftSoulCoin" );

				
                if ( dic.ContainsKey( data.GetKey() ) )
                {
					throw new Exception("[GetRuneInfoDatas] Duplicates data (row:" + i + " grade:" + data.Grade + " level:" + data.Level);
				}
				
				dic.Add( data.GetKey(), data );
			}
			
			return dic;
		}

		/// <summary>
		/// Splits the rune stat rows into "main" and "option" buckets keyed by RUNE_STAT, with the
		/// same case-insensitive OptionType rule and per-bucket duplicate check as GetItemStatInfo.
		/// </summary>
		public Dictionary<string, Dictionary<RUNE_STAT, CRuneStatInfo>> GetRuneStatInfo( string csv_data )
		{
			CSVReader csv = CSVReader.LoadCSV(csv_data, true);
			
			Dictionary<string, Dictionary<RUNE_STAT, CRuneStatInfo>> dic = new Dictionary<string, Dictionary<RUNE_STAT, CRuneStatInfo>>();
			
			dic.Add( "main", new Dictionary<RUNE_STAT, CRuneStatInfo>() );
			dic.Add( "option", new Dictionary<RUNE_STAT, CRuneStatInfo>() );
			
			for( int i=0; i<csv.ROWS; ++i )
			{
				CRuneStatInfo data = new CRuneStatInfo();
				
				data.StatType = csv.GetDataEnum<RUNE_STAT>( i, "StatType" );
				
				string strOptionType = csv.GetData( i, "OptionType" );
				bool b1 = csv.GetDataBool( i, "Rune1" );
				bool b2 = csv.GetDataBool( i, "Rune2" );
				bool b3 = csv.GetDataBool( i, "Rune3" );
				bool b4 = csv.GetDataBool( i, "Rune4" );
				bool b5 = csv.GetDataBool( i, "Rune5" );
				bool b6 = csv.GetDataBool( i, "Rune6" );
				bool b7 = csv.GetDataBool( i, "Rune7" );
				bool b8 = csv.GetDataBool( i, "Rune8" );
				bool b9 = csv.GetDataBool( i, "Rune9" );
				bool b10 = csv.GetDataBool( i, "Rune10" );
				bool b11 = csv.GetDataBool( i, "Rune11" );
				// The allowed rune types are added in Rune1-to-Rune11 order, one for each flag
				// column that reads true.
				if ( b1 ) data.availType.Add( RUNE_TYPE.Rune1 );
				if ( b2 ) data.availType.Add( RUNE_TYPE.Rune2 );
				if ( b3 ) data.availType.Add( RUNE_TYPE.Rune3 );
				if ( b4 ) data.availType.Add( RUNE_TYPE.Rune4 );
				if ( b5 ) data.availType.Add( RUNE_TYPE.Rune5 );
				if ( b6 ) data.availType.Add( RUNE_TYPE.Rune6 );
				if ( b7 ) data.availType.Add( RUNE_TYPE.Rune7 );
				if ( b8 ) data.availType.Add( RUNE_TYPE.Rune8 );
				if ( b9 ) data.availType.Add( RUNE_TYPE.Rune9 );
				if ( b10 ) data.availType.Add( RUNE_TYPE.Rune10 );
				if ( b11 ) data.availType.Add( RUNE_TYPE.Rune11 );
				
				data.Expression = csv.GetDataEnum<RUNE_EXPRESSION>( i, "Expression" );
				
				// Steps through the enum from NORMAL to LEGENDARY by integer increment and builds
				// each column name from the member name, such as NORMALMin; a value between them
				// with no enum name would print as digits, such as "3Min".
				for ( RUNE_GRADE j=RUNE_GRADE.NORMAL; j<=RUNE_GRADE.LEGENDARY; ++j )
				{
					string min = string.Format("{0}Min", j.ToString());
					string max = string.Format("{0}Max", j.ToString());
					
					float flMin = csv.GetDataFloat( i, min );
					float flMax = csv.GetDataFloat( i, max );
					
					// Index 0 of each list holds NORMAL, and each later index holds the next grade
					// value.
					data.minValuesForGrade.Add( flMin );
					data.maxValuesForGrade.Add( flMax );
				}
				
				Dictionary<RUNE_STAT, CRuneStatInfo> dicType = null;
				if ( strOptionType.ToLower() == "main" )
				{
					dicType = dic["main"];
				}
				else if ( strOptionType.ToLower() == "option" )
				{
					dicType = dic["option"];
				}
				else
				{
					throw new Exception("[GetRuneStatInfo] Wrong OptionType (row:" + i + ")");
				}
				
				if ( dicType.ContainsKey( data.StatType ) )
				{
					throw new Exception("[GetRuneStatInfo] Duplicates StatType (row:" + i + ")");
				}
				
				dicType.Add( data.StatType, data );
			}
			
			return dic;
		}
	}// class

} // namespace CSDataLibrary
