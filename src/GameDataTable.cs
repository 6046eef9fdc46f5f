/*
 * Holds the game's static data tables on one persistent Unity component and fills them from CSV
 * text. Instance() finds or creates the hosting GameObject and keeps it across scene loads.
 * InitializeAllAsync or InitializeAll then runs a fixed sequence of Initialize_ calls. After that,
 * every wave's condition checkers get PostInitialize with this table, and bInitialized is set. The
 * arena loaders read text through AssetBundleManager.LoadGameData, parse it with CSUtil or
 * CSVReader, and index the rows by tier, id or group; the Get methods read those dictionaries, so
 * each one needs its loader to have run first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using CSDataLibrary;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public partial class GameDataTable : MonoBehaviour	{

	/// <summary>
	/// Cached singleton, assigned only by Instance().
	/// </summary>
	private static GameDataTable instance;
	public static bool PreventInitialize;

	public List<EventInfoData> EventInfoDatas = new List<EventInfoData>();

	public bool		bRequestEventInfo	= true;

	private string[] downloadCSVArray = new string[] {
		"EventInfoData.csv.php",
		"EventTriggerData.csv.php",
		"EventRewardData.csv.php",
		"Localization_EVENT.csv.php",
	};
	public	Dictionary< string, string > downloadCSVMD5Key		= new Dictionary< string, string >();

	public	List< EventRewardData >											EventRewardDatas			= new List< EventRewardData >();
	private	Dictionary< int, List< EventRewardData > >	temporaryGroupRewardDatas	= new Dictionary< int, List< EventRewardData > >();

	public	List< EventTriggerData >	EventTriggerDatas	= new List< EventTriggerData >();

	private Dictionary< int, List< int > > lookupMixDataByMaterial = new Dictionary< int, List< int > >();

	protected List< SlotsData >	SlotsDatas	= new List< SlotsData >();

	private Dictionary< string, List< SWaveInfo > >	waveInfos	= new Dictionary< string, List< SWaveInfo > >();

    /// <summary>
    /// Gets a value indicating whether this <see cref="GameDataTable"/> is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool bInitialized { get; set; }

	/// <summary>
	/// Holds one entry per tier and is built by Initialize_ArenaDefine. It stays null until that
	/// loader receives non-empty text.
	/// </summary>
	protected Dictionary<ARENA_TIER, CArenaDefine>									arenaDefinesDict;
	/// <summary>
	/// Holds rewards grouped by tier, with each list in CSV row order. That order matters because
	/// GetCurrentArenaReward returns the first match.
	/// </summary>
	protected Dictionary<ARENA_TIER, List<CArenaReward>>							arenaRewardsDict;
	/// <summary>
	/// Holds victory rewards grouped by the grade column, in CSV order within each grade.
	/// </summary>
	protected Dictionary<ARENA_TIER, List<CArenaVictoryReward>>						arenaVictoryRewardsDict;

	/// <summary>
	/// Arena hero rows keyed by their ID column; when an ID repeats, the first row is kept and
	/// later ones are dropped.
	/// </summary>
	protected Dictionary<int, CArenaTwoHeroData>									ArenaTwoHeroDatas;
	protected Dictionary<int, CArenaTwoItemData>									ArenaTwoItemDatas;
	protected Dictionary<int, Dictionary<int, CAttendanceInfoProto>>				attendanceData;
	protected Dictionary<int, List<int>>											chapterInfos;
	protected Dictionary<int, DUNGEON_DIFFICULTY>									chapterLastDifficultInfos;
	protected Dictionary<string, CChapterRewardData>								chapterRewardDatas;
	protected List<CProductData>													productDatas;
	protected Dictionary<CProductData.PRODUCT_TYPE, List<CShopGachaData>>			shopGachaDatas;
	protected Dictionary<CProductData.PRODUCT_TYPE, List<CAttendancePackageData>>	attendancePackageDatas;
	protected Dictionary<CProductData.PRODUCT_TYPE, List<CShopProductRewardData>>	shopRewardDatas;
	
	protected List<CEventBingoData>													EventBingoDatas;
	protected	Dictionary< string, List< CEventBingoMissionData > >				EventBingoMissionDatas;
	protected List<CEventBingoRewardData>											EventBingoRewardDatas;	
	
	protected	Dictionary< int, List<CGuildRaidTotalRewardGroupData> >			guildRaidTotalRewardGroupDatas;
	protected	List< CGuildWarReward >											GuildWarRewardDatas;
	

	protected	Dictionary< int, CHeroCostumeData >									HeroCostumeDatas;
	protected Dictionary<int, CHeroData>									heroDataDict;
	protected Dictionary<int, CHeroAIData>									heroAIDataDict;
	protected Dictionary<JOB_TYPE, CHeroStateData>							heroStateDataDict;
	protected Dictionary<int, CHeroLevelStateData>							heroLevelStateDataDict;
	protected Dictionary<int, int>											heroImmuneDict;
	protected Dictionary<int, List<int>>									heroMaxExpPerLevel;
	
	protected Dictionary<int, SStarLevel>									starLevel;
	protected Dictionary<int, Dictionary<int, int>>							heroFusionExp;
	
	protected Dictionary<int, HeroItemExchange>								heroItemExchange;

	protected Dictionary<int, SSkillLevelInfo>								heroMaxSkills;
	protected Dictionary<int, CHeroMixData>									MixHeroDatas;
	protected Dictionary<int, HeroSellPrice>								heroSellPrice;
	protected Dictionary<int, TalkBoxData>									HeroTalkBoxTable;
	protected Dictionary<string, CHeroTranscendenceData>					HeroTranscendenceDatas;
	
	protected	Dictionary< string, CItemBuildData >								itemBuildDatas;
	protected	Dictionary< string, CItemInfos >									itemLevelInfos;
	protected	Dictionary< CSDataLibrary.ITEM_STAT, CItemStatInfo >				mainStatInfos;
	protected	Dictionary< CSDataLibrary.ITEM_STAT, CItemStatInfo >				optionStatInfos;
	protected	Dictionary< CSDataLibrary.ITEM_SET, CItemSetInfo >					itemSetInfos;
	protected	Dictionary< int, CItemPerData >										itemPerDatas;
	protected	Dictionary< int, CKaKaoInvitableReward >							invitableReward;
	
	protected	Dictionary< int, CMaxLevelRewardData >								maxLevelRewardDatas;
	
	protected	List< MileageData >													MileageDatas;
	
	protected Dictionary<int , List<SMonsterInfo>>							monsterInfos;
	
	protected	Dictionary< int, CQuestData >										questDatas;
	
	protected	Dictionary< string, CRuneBuildData >								runeBuildDatas;
	protected	Dictionary< string, CRuneInfos >									runeLevelInfos;
	protected	Dictionary< CSDataLibrary.RUNE_STAT, CRuneStatInfo >				mainRuneStatInfos;
	protected	Dictionary< CSDataLibrary.RUNE_STAT, CRuneStatInfo >				optionRuneStatInfos;
	protected	Dictionary< int, CRunePerData >										runePerDatas;
	protected	Dictionary< string, List< CScenarioClipData > >						scenarioClips;
	
	protected	Dictionary< int, CSelectHeroData >									SelectHeroDatas;
	protected	Dictionary< int, CShopCostumeData >									ShopCostumeDatas;
	
	protected Dictionary<int, CSkillContainer>								_skill_datas;
	protected	Dictionary< int, CSoulStoneProductData >							SoulStoneProductTable;
	
	protected	Dictionary< string, List< TutorialData > >							tutorialData;
	protected Dictionary<int, CScenarioHeroData>							scenarioHeroData;
	protected	Dictionary< int, CUserExpData >										userExpData;
	private		Dictionary< int, CUserExpRepeatData >								userExpRepeatData;
	
	protected	Dictionary< int, CWorldBossReward >									WorldBossRewardDatas;
	protected Dictionary<int, CWorldGachaData>								worldGachaDatas;
	
	public static bool isFirstLoadDownDataTable	= true;

	void Awake() {
	}

	/// <summary>
	/// Lazily resolves the singleton. It first looks for a scene object named "GameDataTable" so an
	/// existing component is reused, and only creates a new object when none exists.
	/// DontDestroyOnLoad keeps the object, and the tables loaded into it, alive across scene
	/// changes, so later calls return the same instance.
	/// </summary>
	public static GameDataTable Instance() {
		
		if( instance == null ) {
			GameObject goDataInst = GameObject.Find( "GameDataTable" );

			if( goDataInst == null ) {
				goDataInst = new GameObject();
				goDataInst.name = "GameDataTable";
				
				instance = goDataInst.AddComponent< GameDataTable >();
			}
			
			instance = goDataInst.GetComponent< GameDataTable >();
			DontDestroyOnLoad( goDataInst );
		}
		
		return instance;
	}

	//////////////////////////////////////////////////////////////////
	public IEnumerator InitializeAllAsync( System.Action< float > progress )
	{
		Debug.Log("GDT::InitializeAllAsync");
		
		
		Initialize_UserExpData();
		Initialize_UserExpRepeatData();
		
		progress( 0.01f );
		// yield return null hands control back to Unity until the next frame. This lets the
		// progress callback's effect become visible before the next batch of parsing.
		yield return null;
		
		
		Initialize_HeroDataTable();
		Initialize_SkillData();
		Initialize_HeroExpTable();
		Initialize_StarLevel();
		Initialize_HeroFusionExpTable();
		Initialize_HeroSkillSlotTable();
		Initialize_UsableNPCData();
		progress( 0.05f );
		yield return null;
		
		Initialize_ItemDatas();
		Initialize_ItemPerData();
		Initialize_HeroItemExchange();
		progress( 0.08f );
		yield return null;
		
		Initialize_RuneDatas();
		Initialize_RunePerData();
		progress( 0.1f );
		yield return null;
		
		Initialize_WaveDataTable();
		progress( 0.2f );
		yield return null;
		
		
		
		
		Initialize_MobDataTable();
		progress( 0.3f );
		yield return null;
		
		Initialize_WorldDungeonInfoTable();
		Initialize_WorldDropDatas();
		progress( 0.4f );
		yield return null;
		
		
		Initialize_ArenaDefine();
		Initialize_ArenaRewards();
		Initialize_ArenaVictoryRewards();
		
		Initialize_Scenario();
		
		Initialize_QuestDataTable();
		Initialize_ChapterRewardTable();
		
		Initialize_ProductDataTable();
		Initialize_ShopGachaDataTable();
		Initialize_AttendancePackageDataTable();
		Initialize_SlotsDataTable();
		progress( 0.5f );
		yield return null;
		
		
		Initialize_HeroTalkBoxTable();
		
		Initialize_Tutorial();	
		
		Initialize_MaxLevelRewardDataTable();
		
		Initialize_KaKaoInvitableRewardTable();
		
		Initialize_ChapterInfo();
		Initialize_AttendanceInfo();
		
		Initialize_SelectHeroDataTable();
		Initialize_MixHeroDataTable();
		Initialize_HeroSellPrice();
		progress( 0.6f );
		yield return null;
		
		
		Initialize_GuildCheckRewardTable();
		Initialize_GuildContributionBuffTable();
		Initialize_GuildContributionRankRewardTable();
		
		progress( 0.7f );
		yield return null;
		
		
		Initialize_GuildContributionRewardTable();
		Initialize_GuildEXPTable();
		Initialize_GuildMarkTable();
		
		Initialize_GuildRaidRewardTable();
		Initialize_MileageDatataTable();
		progress( 0.8f );
		yield return null;
		
		
		Initialize_HeroTranscendenceDataTable();
		Initialize_HeroCostumeDataTable();
		Initialize_ShopCostumeDataTable();
		
		Initialize_GuildWarRewardTable();
		Initialize_GuildRaidTotalRewardTable();
		Initialize_GuildRaidTotalRewardGroupDatas();
		
		progress( 0.9f );
		yield return null;
		
		
		Initialize_GrinderDatataTable();
		Initialize_GrinderStatusTaTable();
		Initialize_GrinderPerData();
		Initialize_WorldBossRewardTable();
		Initialize_SoulStoneProductDatas();
		Initialize_WorldGachaDatas();
		
		GetDownloadFileMD5();
		
		
		progress( 1.0f );
		yield return null;

		// wave condition checker 후처리
		int count = 0;
		// The wave post-pass runs only after every table is loaded. Each checker receives this
		// instance together with its wave's world type, difficulty, Act, Stage and Zone, and it
		// can look up other tables through that instance.
		foreach (KeyValuePair<string, List<SWaveInfo>> wavePair in waveInfos) {
			foreach (SWaveInfo waveinfo in wavePair.Value) {
				foreach (WaveConditionChecker checker in waveinfo.checkers) {
					checker.PostInitialize(
							this,
							waveinfo.world_type,
							waveinfo.difficulty,
							waveinfo.Act,
							waveinfo.Stage,
							waveinfo.Zone);
				}
			}

			// count tallies wave keys, not individual checkers, and the coroutine pauses one frame
			// after every tenth key. For example, 25 keys yield after the 10th and the 20th key,
			// and the last 5 are processed without a further pause.
			count++;
			if (count % 10 == 0) {
				// 10개 처리할 때마다 쉬어줌
				yield return null;
			}
		}
		
		// Forces a collection of the garbage left from parsing before the table is marked ready.
		System.GC.Collect();
		
		// Set only at the very end, so a true value means every loader and the checker post-pass
		// have completed.
		bInitialized = true;
		
		Debug.Log("GDT::InitializeAllAsync Done");

		
	}
	
	/// <summary>
	/// Synchronous version of InitializeAllAsync with the same call order. It has no progress
	/// reports, no yields and no final GC, so it blocks the calling frame until everything,
	/// including the wave post-pass, is done.
	/// </summary>
	public void InitializeAll() {
		Debug.Log("GDT::InitializeAll");

		
		Initialize_UserExpData();
		Initialize_UserExpRepeatData();

		
		Initialize_HeroDataTable();
		Initialize_SkillData();
		Initialize_HeroExpTable();
		Initialize_StarLevel();
		Initialize_HeroFusionExpTable();
		Initialize_HeroSkillSlotTable();
		Initialize_UsableNPCData();
	
		Initialize_ItemDatas();
		Initialize_ItemPerData();
		Initialize_HeroItemExchange();
	
		Initialize_RuneDatas();
		Initialize_RunePerData();
		
		Initialize_WaveDataTable();
		Initialize_MobDataTable();
		
		Initialize_WorldDungeonInfoTable();
		Initialize_WorldDropDatas();
		
		Initialize_ArenaDefine();
		Initialize_ArenaRewards();
		Initialize_ArenaVictoryRewards();
		
		Initialize_Scenario();
		
		Initialize_QuestDataTable();
		Initialize_ChapterRewardTable();
		
		Initialize_ProductDataTable();
		Initialize_ShopGachaDataTable();
		Initialize_AttendancePackageDataTable();
		Initialize_SlotsDataTable();
		
		Initialize_HeroTalkBoxTable();
		
		Initialize_Tutorial();	
		
		Initialize_MaxLevelRewardDataTable();
		
		Initialize_KaKaoInvitableRewardTable();
		
		Initialize_ChapterInfo();
		Initialize_AttendanceInfo();
		
		Initialize_SelectHeroDataTable();
		Initialize_MixHeroDataTable();
		Initialize_HeroSellPrice();
		
		
		Initialize_GuildCheckRewardTable();
		Initialize_GuildContributionBuffTable();
		Initialize_GuildContributionRankRewardTable();

		
		Initialize_GuildContributionRewardTable();
		Initialize_GuildEXPTable();
		Initialize_GuildMarkTable();
		
		Initialize_GuildRaidRewardTable();
		Initialize_MileageDatataTable();
		
		
		Initialize_HeroTranscendenceDataTable();
		Initialize_HeroCostumeDataTable();
		Initialize_ShopCostumeDataTable();
		
		Initialize_GuildWarRewardTable();
		Initialize_GuildRaidTotalRewardTable();
		Initialize_GuildRaidTotalRewardGroupDatas();
		
		
		Initialize_GrinderDatataTable();
		Initialize_GrinderStatusTaTable();
		Initialize_GrinderPerData();
		Initialize_WorldBossRewardTable();
		Initialize_SoulStoneProductDatas();
		Initialize_WorldGachaDatas();

		foreach (KeyValuePair<string, List<SWaveInfo>> wavePair in waveInfos) {
			foreach (SWaveInfo waveinfo in wavePair.Value) {
				foreach (WaveConditionChecker checker in waveinfo.checkers) {
					checker.PostInitialize(
							this,
							waveinfo.world_type,
							waveinfo.difficulty,
							waveinfo.Act,
							waveinfo.Stage,
							waveinfo.Zone);
				}
			}
		}

		bInitialized = true;

		Debug.Log("GDT::InitializeAll Done");
	}

	/**
	 * 데이터테이블을 가져옵니다.
	 */
	protected bool GetDataTableFromServer(string csvName, out string result) {

		// 데이터는 UserDataManager에 저장되어 있다.
		// UserDataManager.instance.csv_tables에 csv 파일들이 저장되어 있음...
		// UserDataManager.instance.csv_tables["파일명.csv"]; 파일명.csv의 string 얻음...
		if(UserDataManager.Instance().csv_tables != null && UserDataManager.Instance().csv_tables.ContainsKey(csvName)) {
			result = UserDataManager.Instance().csv_tables[csvName];
			return true;
		}
		result = string.Empty;
		return false;
	}
	/// <summary>
	/// Unconditionally returns true.
	/// </summary>
	protected bool IsSerializedCheck() {
		return true;
	}
	/// <summary>
	/// Reads the "arena_defines" game data and builds one dictionary entry per ArenaClass. When the
	/// text is null or empty nothing changes, so arenaDefinesDict keeps its previous value, which
	/// is null on first use. Dictionary.Add throws if two rows share a tier, so each tier must
	/// appear only once.
	/// </summary>
	public void Initialize_ArenaDefine() {
		System.GC.Collect();
		
		Debug.LogWarning("[Initialize_ArenaDefine] Load csv file");


		string downloadString;
		downloadString = AssetBundleManager.Instance().LoadGameData("arena_defines");
		
		if(string.IsNullOrEmpty(downloadString) == false) {
			List<CArenaDefine> arenaDefines = CSUtil.Instance().GetArenaDefines(downloadString);
			// The dictionary is sized to the row count, which is an upper bound on the number of
			// distinct tiers.
			arenaDefinesDict = new Dictionary<ARENA_TIER, CArenaDefine>(arenaDefines.Count);
			for(int i=0; i<arenaDefines.Count; ++i) {
				CArenaDefine arenaDefine = arenaDefines[i];
				ARENA_TIER key = arenaDefine.ArenaClass;
				arenaDefinesDict.Add(key, arenaDefine);
			}
		}	
	}
	/// <summary>
	/// Reads "arena_rewards" and appends each row to its tier's list, creating the list on first
	/// sight with capacity 20. Rows for one tier keep their CSV order, and duplicate rows are all
	/// kept. Empty text leaves arenaRewardsDict unchanged.
	/// </summary>
	public void Initialize_ArenaRewards() {
		Debug.LogWarning("[Initialize_ArenaRewards] Load csv file");
		
		string downloadString;
		downloadString = AssetBundleManager.Instance().LoadGameData("arena_rewards");
		
		if(string.IsNullOrEmpty(downloadString) == false) {
			List<CArenaReward> entries = CSUtil.Instance().GetArenaRewards(downloadString);
			arenaRewardsDict = new Dictionary<ARENA_TIER, List<CArenaReward>>(entries.Count);
			for(int i=0; i<entries.Count; ++i) {
				CArenaReward entryData = entries[i];
				ARENA_TIER key = entryData.ArenaClass;
				List<CArenaReward> list = null;
				if(arenaRewardsDict.ContainsKey(key)) {
					list = arenaRewardsDict[key];
				}
				else {
					list = new List<CArenaReward>(20);
					arenaRewardsDict.Add(key, list);
				}
				list.Add(entryData);
			}
		}
	}
	/// <summary>
	/// Same grouping pattern as Initialize_ArenaRewards, but it reads "arena_victory_reward" and
	/// keys by the grade column.
	/// </summary>
	public void Initialize_ArenaVictoryRewards() {
		Debug.LogWarning("[Initialize_ArenaVictoryRewards] Load csv file");

		string downloadString;
		downloadString = AssetBundleManager.Instance().LoadGameData("arena_victory_reward");
		
		if(string.IsNullOrEmpty(downloadString) == false) {
			List<CArenaVictoryReward> entries = CSUtil.Instance().GetArenaVictoryRewards(downloadString);
			// 7 is only an initial capacity, and the dictionary grows if more grades appear.
			arenaVictoryRewardsDict = new Dictionary<ARENA_TIER, List<CArenaVictoryReward>>(7);
			for(int i=0; i<entries.Count; ++i) {
				CArenaVictoryReward entryData = entries[i];
				ARENA_TIER key = entryData.grade;
				List<CArenaVictoryReward> list = null;
				if(arenaVictoryRewardsDict.ContainsKey(key)) {
					list = arenaVictoryRewardsDict[key];
				}
				else {
					list = new List<CArenaVictoryReward>(20);
					arenaVictoryRewardsDict.Add(key, list);
				}
				list.Add(entryData);
			}
		}
	}
	/// <summary>
	/// Returns a new array copied from the tier's list, so callers can reorder or edit the array
	/// without touching the stored list. It returns null for a tier that was never loaded.
	/// </summary>
	public CArenaReward[] GetArenaRewards(ARENA_TIER tier) {
		if(arenaRewardsDict.ContainsKey(tier)) {
			return arenaRewardsDict[tier].ToArray();
		}
		return null;
	}
	/// <summary>
	/// Direct tier lookup that returns null when the tier has no define.
	/// </summary>
	public CArenaDefine GetArenaInfo(ARENA_TIER tier) {
		if(arenaDefinesDict.ContainsKey(tier)) {
			return arenaDefinesDict[tier];
		}
		
		return null;
	}
	/// <summary>
	/// Picks a reward in two passes over the tier's rows, each taking the first match in CSV order.
	/// The first pass only considers IS_IN_RANK rows and tests rank against an inclusive min/max.
	/// The second pass only considers rows without IS_IN_RANK and tests rank_rate against an
	/// inclusive percent range. For example, with a rank row covering 1–10 and rank 7, that row
	/// wins even if a percent row also contains rank_rate. It returns null when neither pass
	/// matches.
	/// </summary>
	public CArenaReward GetCurrentArenaReward(ARENA_TIER tier, long rank, float rank_rate) {
		
		CArenaReward[] rewards = GetArenaRewards(tier);
		
		foreach(CArenaReward reward in rewards) {
			if(reward.IS_IN_RANK && reward.ArenaGradeRankMin <= rank && rank <= reward.ArenaGradeRankMax) {
				return reward;
			}
		}
		
		foreach(CArenaReward reward in rewards) {
			if(reward.IS_IN_RANK == false && reward.ArenaGradePercentMin <= rank_rate && rank_rate <= reward.ArenaGradePercentMax) {
				return reward;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Runs only the first, rank-range pass of GetCurrentArenaReward. It answers whether any
	/// IS_IN_RANK row of the tier covers rank, inclusive at both ends.
	/// </summary>
	public bool IsInRank(ARENA_TIER tier, long rank) {
		CArenaReward[] rewards = GetArenaRewards(tier);
		
		foreach(CArenaReward reward in rewards) {
			if(reward.IS_IN_RANK && reward.ArenaGradeRankMin <= rank && rank <= reward.ArenaGradeRankMax) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Scans the tier's list and stops at the first row whose victories equal the argument. If no
	/// row matches, entry ends up as the last row, and that row is returned only when its victories
	/// are not greater than the argument. With rows 1, 3, 5 in order, victories 7 returns the 5
	/// row, victories 4 returns null, and victories 3 returns the 3 row.
	/// </summary>
	public CArenaVictoryReward GetArenaVictoryReward(ARENA_TIER tier, int victories) {
		if(!arenaVictoryRewardsDict.ContainsKey(tier)) { return null; }
		
		List<CArenaVictoryReward> ary = arenaVictoryRewardsDict[tier];
		CArenaVictoryReward entry = null;
		
		for(int i=0;i<ary.Count;i++){
			entry = ary[i];
			if(entry.victories == victories) { break; }
		}
		
		if(entry.victories <= victories) {
			return entry;
		}
		
		return null;
	}
	/// <summary>
	/// Builds ArenaTwoHeroDatas from the "ArenaTwoHeroData" game data. Unlike the arena loaders
	/// above, it throws when the text is null or empty. Each row becomes one CArenaTwoHeroData,
	/// read column by column by header name.
	/// </summary>
	public void Initialize_ArenaTwoHeroDataTable() {
        System.GC.Collect();
        Debug.LogWarning("[Initialize_ArenaTwoHeroDataTable] Load csv file");

        string downloadString = AssetBundleManager.Instance().LoadGameData("ArenaTwoHeroData");

        if (string.IsNullOrEmpty(downloadString))
            throw new System.Exception("ArenaTwoHeroData.csv is null");

        CSVReader reader = CSVReader.LoadCSV(downloadString, true);

        // Sized to the row count, since at most one entry per row is stored.
        ArenaTwoHeroDatas = new Dictionary<int, CArenaTwoHeroData>(reader.ROWS);

        for (int i = 0; i < reader.ROWS; ++i) {
            // Only FormatException is caught, so a badly formatted row is logged and skipped while
            // loading continues. Any other exception ends the load.
            try {
                CArenaTwoHeroData csArenaHeroData = new CArenaTwoHeroData();
                csArenaHeroData.id = reader.GetDataInt(i, "ID");
                csArenaHeroData.group = reader.GetDataInt(i, "Group");
                csArenaHeroData.vnum = reader.GetDataInt(i, "HeroVnum");
                csArenaHeroData.star = reader.GetDataInt(i, "Star");
                csArenaHeroData.level = reader.GetDataInt(i, "Level");
                csArenaHeroData.skillLevel1 = reader.GetDataInt(i, "SkillLevel1");
                csArenaHeroData.skillLevel2 = reader.GetDataInt(i, "SkillLevel2");
                csArenaHeroData.partySlot = reader.GetDataInt(i, "PartySlot");
                csArenaHeroData.itemNumber = reader.GetDataInt(i, "ItemNumber");
                csArenaHeroData.bleader = reader.GetDataBool(i, "Leader");

                // On a duplicate ID the first row stays, and later rows are only logged.
                if (!ArenaTwoHeroDatas.ContainsKey(csArenaHeroData.id)) {
                    ArenaTwoHeroDatas.Add(csArenaHeroData.id, csArenaHeroData);
                } else {
                    Debug.Log("[Initialize_ArenaTwoHeroDataTable] Duplicate key (ArenaTwoHeroData ID:" + csArenaHeroData.id + ")");
                }

            } catch (System.FormatException e) {
                Debug.LogError(e.ToString());
            }
        }
    }

    /// <summary>
    /// Copies the dictionary values into a new array in the dictionary's enumeration order. The
    /// array is empty when no rows loaded.
    /// </summary>
    public CArenaTwoHeroData[] GetAllArenaHeroDatas()
    {
        CArenaTwoHeroData[] arr = new CArenaTwoHeroData[ArenaTwoHeroDatas.Values.Count];
        ArenaTwoHeroDatas.Values.CopyTo(arr, 0);
        return arr;
    }

    /// <summary>
    /// Linear filter over all arena heroes by group number. It returns an empty array when no hero
    /// has that group.
    /// </summary>
    public CArenaTwoHeroData[] GetArenaHeroDatas(int group)
    {
        CArenaTwoHeroData[] allData = GetAllArenaHeroDatas();
        List<CArenaTwoHeroData> retData = new List<CArenaTwoHeroData>();

        foreach (CArenaTwoHeroData data in allData)
        {
            if (data.group == group)
            {
                retData.Add(data);
            }
        }

        return retData.ToArray();
    }

    /// <summary>
    /// Builds one CharacterInformation per hero in the group, keyed by hero id. Each hero's
    /// equipment comes from GetArenaItemDatas(itemNumber). Every entry is turned into an item with
    /// CreateItemNew and added to ITEMS under its id, so two entries with the same item id make Add
    /// throw.
    /// </summary>
    public Dictionary<long, CharacterInformation> GetArenaHeroInfo(int group)
    {
        Dictionary<long, CharacterInformation> retData = new Dictionary<long, CharacterInformation>();
        CArenaTwoHeroData[] allHeroData = GetArenaHeroDatas(group);

        foreach (CArenaTwoHeroData heroData in allHeroData)
        {
            CharacterInformation newCharacter = new CharacterInformation();
            newCharacter.id = heroData.id;
            newCharacter.vnum = heroData.vnum;
            // The 1-based SkillLevel columns map onto the 0-based skill_level fields.
            newCharacter.skill_level_0 = heroData.skillLevel1;
            newCharacter.skill_level_1 = heroData.skillLevel2;
            newCharacter.star_rate = heroData.star;
            newCharacter.level = heroData.level;

            CArenaTwoItemData[] itemInfos = GetArenaItemDatas(heroData.itemNumber);
            Dictionary<long, NewItemInformation> items = new Dictionary<long, NewItemInformation>();

            // 한 영웅에 대한 장착 아이템 정보 (6개)
            foreach (CArenaTwoItemData itemData in itemInfos)
            {
                NewItemInformation item = GameDataTable.Instance().CreateItemNew(itemData);

                // Six item types fill itemSlot0 through itemSlot5. An item of any other type is
                // still added to ITEMS but fills no slot, and a second item of the same type
                // overwrites the earlier slot value.
                switch (itemData.item_type)
                {
                    case ITEM_TYPE.SWORD: newCharacter.itemSlot0 = item.id; break;
                    case ITEM_TYPE.PLATE: newCharacter.itemSlot1 = item.id; break;
                    case ITEM_TYPE.ROBE: newCharacter.itemSlot2 = item.id; break;
                    case ITEM_TYPE.EARRING: newCharacter.itemSlot3 = item.id; break;
                    case ITEM_TYPE.NECKLACE: newCharacter.itemSlot4 = item.id; break;
                    case ITEM_TYPE.RING: newCharacter.itemSlot5 = item.id; break;
                }

                items.Add(item.id, item);
            }

            newCharacter.ITEMS = items;
            // 영웅 정보에 대한 딕셔너리 저장
            retData.Add(newCharacter.id, newCharacter);
        }

        return retData;
    }

    /// <summary>
    /// Builds a Party for one group by placing each hero id at slot partySlot - 1. partySlot values
    /// 1 to 6 map to slot0 to slot5, and other values fill no slot. The leader index is the leader
    /// row's partySlot minus one; for example, a leader in partySlot 3 gives leader 2. When several
    /// rows are flagged as leader, the last one processed wins.
    /// </summary>
    public Party GetArenaPartyInfo(int value)
    {
        Party retParty = new Party();

        CArenaTwoHeroData[] heroData = GetArenaHeroDatas(value);
        foreach (CArenaTwoHeroData data in heroData)
        {
            if (data.partySlot == 1) { retParty.slot0 = data.id; }
            if (data.partySlot == 2) { retParty.slot1 = data.id; }
            if (data.partySlot == 3) { retParty.slot2 = data.id; }
            if (data.partySlot == 4) { retParty.slot3 = data.id; }
            if (data.partySlot == 5) { retParty.slot4 = data.id; }
            if (data.partySlot == 6) { retParty.slot5 = data.id; }
            if (data.bleader == true) { retParty.leader = data.partySlot-1; }
        }

        return retParty;
    }

    /// <summary>
    /// Returns the largest group number among all arena hero rows, or 0 when there are none or no
    /// group is positive. This equals the number of parties only when groups are numbered 1, 2, 3
    /// and so on without gaps.
    /// </summary>
    public int GetArenaPartyLength()
    {
        CArenaTwoHeroData[] data = GetAllArenaHeroDatas();
        int maxGroup = 0;

        foreach (CArenaTwoHeroData tempData in data)
        {
            if (maxGroup < tempData.group)
            {
                maxGroup = tempData.group;
            }
        }

        return maxGroup;
    }
}
