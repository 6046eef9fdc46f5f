/*
 * Builds and serves lookup tables from CSV text fetched through AssetBundleManager: arena reward
 * items, attendance rewards, chapter rewards, shop products, gacha contents, attendance packages
 * and event bingo data, plus a fixed chapter-to-act map. Each Initialize_ method loads one CSV and
 * throws if the text is null or empty. It then reads cells by column name row by row, logs and
 * skips any row that throws FormatException, and assigns a new collection to the field it fills.
 * The Get and Find methods only read those fields, so each table's initializer must run before its
 * getters are used. The product, gacha and attendance-package initializers return early when
 * IsSerializedCheck() holds and their collection already has entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class GameDataTable : MonoBehaviour
{
	#region ArenaTwoItemList
	/// <summary>
	/// Fills ArenaTwoItemDatas, keyed by ID, from the ArenaTwoItemData CSV. Each row maps
	/// one-to-one onto a CArenaTwoItemData with a main stat and four optional stat/value pairs,
	/// read as enums and ints.
	/// </summary>
	public void Initialize_ArenaTwoItemDataTable()
	{
		System.GC.Collect();
		Debug.LogWarning("[Initialize_ArenaTwoItemDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("ArenaTwoItemData");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("ArenaTwoItemData.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		this.ArenaTwoItemDatas = new Dictionary<int, CArenaTwoItemData>(reader.ROWS);

		for (int row = 0; row < reader.ROWS; row++)
		{
			// A row whose parsing throws FormatException is logged and dropped. Because the Add
			// comes last, a half-built item never reaches the table.
			try
			{
				CArenaTwoItemData arenaTwoItemData = new CArenaTwoItemData();

				arenaTwoItemData.id = reader.GetDataInt(row, "ID");
				arenaTwoItemData.group = reader.GetDataInt(row, "Group");
				arenaTwoItemData.item_type = reader.GetDataEnum<CSDataLibrary.ITEM_TYPE>(row, "ITEM_TYPE");
				arenaTwoItemData.item_set = reader.GetDataEnum<CSDataLibrary.ITEM_SET>(row, "ITEM_SET");
				arenaTwoItemData.item_grade = reader.GetDataEnum<CSDataLibrary.ITEM_GRADE>(row, "ITEM_GRADE");
				arenaTwoItemData.itemStarRate = reader.GetDataInt(row, "ItemStarRate");
				arenaTwoItemData.ItemLevel = reader.GetDataInt(row, "ItemLevel");
				arenaTwoItemData.item_MainStat = reader.GetDataEnum<CSDataLibrary.ITEM_STAT>(row, "Item_MainStat");
				arenaTwoItemData.item_MainValue = reader.GetDataInt(row, "Item_MainValue");
				arenaTwoItemData.item_OptStat1 = reader.GetDataEnum<CSDataLibrary.ITEM_STAT>(row, "Item_OptStat1");
				arenaTwoItemData.item_OptValue1 = reader.GetDataInt(row, "Item_OptValue1");
				arenaTwoItemData.item_OptStat2 = reader.GetDataEnum<CSDataLibrary.ITEM_STAT>(row, "Item_OptStat2");
				arenaTwoItemData.item_OptValue2 = reader.GetDataInt(row, "Item_OptValue2");
				arenaTwoItemData.item_OptStat3 = reader.GetDataEnum<CSDataLibrary.ITEM_STAT>(row, "Item_OptStat3");
				arenaTwoItemData.item_OptValue3 = reader.GetDataInt(row, "Item_OptValue3");
				arenaTwoItemData.item_OptStat4 = reader.GetDataEnum<CSDataLibrary.ITEM_STAT>(row, "Item_OptStat4");
				arenaTwoItemData.item_OptValue4 = reader.GetDataInt(row, "Item_OptValue4");

				// The first row with a given ID wins. Later rows with the same ID are only logged,
				// so duplicates never make the load throw.
				if (!this.ArenaTwoItemDatas.ContainsKey(arenaTwoItemData.id))
				{
					this.ArenaTwoItemDatas.Add(arenaTwoItemData.id, arenaTwoItemData);
				}
				else
				{
					Debug.Log("[Initialize_ArenaTwoItemDataTable] Duplicate key (ArenaTwoItemData ID:" + arenaTwoItemData.id + ")");
				}
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}
	
	/// <summary>
	/// Snapshots all arena items into an array, then keeps those whose group equals the argument,
	/// in dictionary enumeration order. An unknown group yields an empty array, never null.
	/// </summary>
	public CArenaTwoItemData[] GetArenaItemDatas(int group)
	{
		CArenaTwoItemData[] tmp = new CArenaTwoItemData[this.ArenaTwoItemDatas.Values.Count];
		this.ArenaTwoItemDatas.Values.CopyTo(tmp, 0);
		List<CArenaTwoItemData> list = new List<CArenaTwoItemData>();
		foreach (var data in tmp)
		{
			if (data.group == group)
			{
				list.Add(data);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Copies one table row into a fresh NewItemInformation field by field. Every copied value is
	/// an int or an enum, so later edits to the returned item do not alter the row in
	/// ArenaTwoItemDatas.
	/// </summary>
	public NewItemInformation CreateItemNew(CArenaTwoItemData itemData)
	{
		NewItemInformation rItem = new NewItemInformation();

		rItem.set_type = itemData.item_set;
		rItem.itemType = itemData.item_type;
		rItem.grade = itemData.item_grade;
		rItem.star_rate = itemData.itemStarRate;
		rItem.level = itemData.ItemLevel;
		rItem.id = itemData.id;
		
		rItem.main_stat = itemData.item_MainStat;
		rItem.main_value = itemData.item_MainValue;

		rItem.opt1_stat = itemData.item_OptStat1;
		rItem.opt1_value = itemData.item_OptValue1;
		rItem.opt2_stat = itemData.item_OptStat2;
		rItem.opt2_value = itemData.item_OptValue2;
		rItem.opt3_stat = itemData.item_OptStat3;
		rItem.opt3_value = itemData.item_OptValue3;
		rItem.opt4_stat = itemData.item_OptStat4;
		rItem.opt4_value = itemData.item_OptValue4;
		
		return rItem;
	}
	#endregion ArenaTwoItemList

	#region AttendanceData
	/// <summary>
	/// Indexes the parsed rows as book_id, then progression, then row. A book's inner dictionary is
	/// created on its first row. A repeated (book_id, progression) pair keeps the earlier row and
	/// logs a warning. The outer capacity uses the total row count, which is an upper bound on the
	/// number of books.
	/// </summary>
	void BuildAttandence(List<CAttendanceInfoProto> attendenceList)
	{
		attendanceData = new Dictionary<int, Dictionary<int, CAttendanceInfoProto>>(attendenceList.Count);

		foreach (CAttendanceInfoProto data in attendenceList)
		{
			if (!attendanceData.ContainsKey(data.book_id))
			{
				attendanceData.Add(data.book_id, new Dictionary<int, CAttendanceInfoProto>(30));
			}
			Dictionary<int, CAttendanceInfoProto> dataDic = attendanceData[data.book_id];
			if (!dataDic.ContainsKey(data.progression))
			{
				dataDic.Add(data.progression, data);
			}
			else
			{
				Debug.LogWarning("[Initialize_AttendanceInfo]Duplication data book_id = " + data.book_id + " progression = " + data.progression);
			}
		}
	}
	/// <summary>
	/// Parses AttendanceRewards rows into a flat list, keeping reward_value0 and reward_value1 as
	/// raw strings. It then hands the list to BuildAttandence, which replaces attendanceData.
	/// </summary>
	public void Initialize_AttendanceInfo()
	{
		System.GC.Collect();
		Debug.LogWarning("[Initialize_AttendanceInfo] Load csv file");
		string csvData = AssetBundleManager.Instance().LoadGameData("AttendanceRewards");
		if (string.IsNullOrEmpty(csvData))
		{
			throw new System.Exception("AttendanceRewards.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csvData, true);
		List<CAttendanceInfoProto> attendance_list = new List<CAttendanceInfoProto>(reader.ROWS);

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CAttendanceInfoProto attendance = new CAttendanceInfoProto();

				attendance.book_id = reader.GetDataInt(row, "book_id");
				attendance.progression = reader.GetDataInt(row, "progression");
				attendance.reward_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "reward_type");
				attendance.reward_value0 = reader.GetData(row, "reward_value0");
				attendance.reward_value1 = reader.GetData(row, "reward_value1");

				attendance_list.Add(attendance);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
		BuildAttandence(attendance_list);
	}
	#endregion
	/// <summary>
	/// Returns the row for one book and progression step, or null when either key is missing. Both
	/// checks are needed because an inner dictionary exists only for books present in the CSV.
	/// </summary>
	public CAttendanceInfoProto GetAttendanceProto(int book_id, int progression)
	{
		if (attendanceData.ContainsKey(book_id) && attendanceData[book_id].ContainsKey(progression))
		{
			return attendanceData[book_id][progression];
		}
		return null;
	}

	/// <summary>
	/// Returns every step of a book sorted by ascending progression; for example, progressions 3,
	/// 1, 2 come back as 1, 2, 3. An unknown book returns null rather than an empty array.
	/// </summary>
	public CAttendanceInfoProto[] GetAttendanceProtos(int book_id)
	{
		if (attendanceData.ContainsKey(book_id))
		{
			List<CAttendanceInfoProto> attendanceList = new List<CAttendanceInfoProto>(attendanceData[book_id].Count);
			attendanceList.AddRange(attendanceData[book_id].Values);
			attendanceList.Sort((a, b) =>
			{
				if (a.progression < b.progression) return -1;
				if (b.progression < a.progression) return 1;
				return 0;
			});
			return attendanceList.ToArray();
		}
		return null;
	}

	/// <summary>
	/// Builds the fixed chapter layout: chapter 1 holds acts 1 to 5, chapters 2 to 4 hold three
	/// acts each, and every chapter's final difficulty is HELL. No CSV is read here, so changing
	/// the layout means editing these literals.
	/// </summary>
	protected void Initialize_ChapterInfo()
	{
		chapterInfos =
			new Dictionary<int, List<int>>()
			{
				{1, new List<int> {1, 2, 3, 4, 5}},
				{2, new List<int> {6, 7, 8}},
				{3, new List<int> {9, 10, 11}},
				{4, new List<int> {12, 13, 14}}
			};
		chapterLastDifficultInfos =
			new Dictionary<int, DUNGEON_DIFFICULTY>()
			{
				{1, DUNGEON_DIFFICULTY.HELL},
				{2, DUNGEON_DIFFICULTY.HELL},
				{3, DUNGEON_DIFFICULTY.HELL},
				{4, DUNGEON_DIFFICULTY.HELL}
			};

		// Sorting each act list in ascending order makes First() and Last() in the start and end
		// getters return the lowest and highest act, even if a literal were written out of order.
		foreach (var key in chapterInfos)
		{
			key.Value.Sort();
		}
	}

	/// <summary>
	/// Linear search for the chapter whose act list contains the act; for example, act 7 maps to
	/// chapter 2. An act outside every list throws instead of returning a sentinel.
	/// </summary>
	public int GetChapterFromAct(int act)
	{
		foreach (var info in chapterInfos)
		{
			if (info.Value.Contains(act))
			{
				return info.Key;
			}
		}
		throw new System.Exception("[GetChapterFromAct]" + act + " is not found in chapterInfos(value)");
	}

	/// <summary>
	/// Returns the lowest act of the chapter (for example, chapter 3 gives 9), relying on the sort
	/// done at initialization. Unknown chapters throw.
	/// </summary>
	public int GetStartActFromChapter(int chapter)
	{
		if (chapterInfos.ContainsKey(chapter))
		{
			return chapterInfos[chapter].First();
		}
		throw new System.Exception("[GetStartActFromChapter]" + chapter + " is not found in chapterInfos(key)");
	}

	/// <summary>
	/// Returns the highest act of the chapter (for example, chapter 1 gives 5). Unknown chapters
	/// throw.
	/// </summary>
	public int GetEndActFromChapter(int chapter)
	{
		if (chapterInfos.ContainsKey(chapter))
		{
			return chapterInfos[chapter].Last();
		}
		throw new System.Exception("[GetEndActFromChapter]" + chapter + " is not found in chapterInfos(key)");
	}

	/// <summary>
	/// Returns the final difficulty for a chapter from chapterLastDifficultInfos. Throws when the
	/// chapter has no entry.
	/// </summary>
	public DUNGEON_DIFFICULTY GetLastDifficultFromChapter(int chapter)
	{
		if (chapterLastDifficultInfos.ContainsKey(chapter))
		{
			return chapterLastDifficultInfos[chapter];
		}
		throw new System.Exception("[GetLastDifficultFromChapter] Not found chapter : " + chapter);
	}

	/// <summary>
	/// Returns the key of the last HELL entry met while enumerating chapterLastDifficultInfos, or 0
	/// when no chapter ends on HELL. In the table built above every entry is HELL, so the result is
	/// whichever chapter the dictionary enumerates last.
	/// </summary>
	public int GetLastHellDifficultChapter()
	{
		int rChapter = 0;
		foreach (KeyValuePair<int, DUNGEON_DIFFICULTY> key in chapterLastDifficultInfos)
		{
			if (key.Value == DUNGEON_DIFFICULTY.HELL)
			{
				rChapter = key.Key;
			}
		}
		return rChapter;
	}

	/// <summary>
	/// Repeats the HELL scan above, then returns the last element of that chapter's sorted act
	/// list. For example, chapter 4 has {12, 13, 14}, Count 3, so index 2 gives act 14. At least
	/// one HELL chapter must exist, because chapter 0 has no act list and the lookup would throw.
	/// </summary>
	public int GetLastHellDifficultAct()
	{
		int rChapter = 0;
		foreach (KeyValuePair<int, DUNGEON_DIFFICULTY> key in chapterLastDifficultInfos)
		{
			if (key.Value == DUNGEON_DIFFICULTY.HELL)
			{
				rChapter = key.Key;
			}
		}

		int rLst = chapterInfos[rChapter].Count;
		return chapterInfos[rChapter][rLst - 1];
	}

	/// <summary>
	/// Returns the last key enumerated from chapterLastDifficultInfos regardless of difficulty, or
	/// 0 if the dictionary is empty.
	/// </summary>
	public int GetLastChapter()
	{
		int rChapter = 0;
		foreach (KeyValuePair<int, DUNGEON_DIFFICULTY> key in chapterLastDifficultInfos)
		{
			rChapter = key.Key;
		}
		return rChapter;
	}

	#region CHAPTER REWARD
	/// <summary>
	/// Loads chapter_reward rows keyed by CChapterRewardData.KEY. Each row carries four mission
	/// ints, a next_mission id and three reward slots, each a type plus two int values.
	/// </summary>
	public void Initialize_ChapterRewardTable()
	{
		System.GC.Collect();
		Debug.LogWarning("[Initialize_ChapterRewardTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("chapter_reward");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("quest_data.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		chapterRewardDatas = new Dictionary<string, CChapterRewardData>(reader.ROWS);

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CChapterRewardData chapterData = new CChapterRewardData();

				chapterData.id = reader.GetDataInt(row, "id");
				chapterData.difficulty = reader.GetDataEnum<DUNGEON_DIFFICULTY>(row, "difficulty");
				chapterData.Act = reader.GetDataInt(row, "act");
				chapterData.County = reader.GetDataInt(row, "county");
				chapterData.mission_0 = reader.GetDataInt(row, "mission_0");
				chapterData.mission_1 = reader.GetDataInt(row, "mission_1");
				chapterData.mission_2 = reader.GetDataInt(row, "mission_2");
				chapterData.mission_3 = reader.GetDataInt(row, "mission_3");
				chapterData.next_mission = reader.GetDataInt(row, "next_mission");

				chapterData.reward_0_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "reward_0_type");
				chapterData.reward_0_value_0 = reader.GetDataInt(row, "reward_0_value_0");
				chapterData.reward_0_value_1 = reader.GetDataInt(row, "reward_0_value_1");

				chapterData.reward_1_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "reward_1_type");
				chapterData.reward_1_value_0 = reader.GetDataInt(row, "reward_1_value_0");
				chapterData.reward_1_value_1 = reader.GetDataInt(row, "reward_1_value_1");

				chapterData.reward_2_type = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "reward_2_type");
				chapterData.reward_2_value_0 = reader.GetDataInt(row, "reward_2_value_0");
				chapterData.reward_2_value_1 = reader.GetDataInt(row, "reward_2_value_1");

				// Unlike the arena table, there is no duplicate check here. Dictionary.Add throws
				// ArgumentException for a repeated KEY, and the handler below catches only
				// FormatException, so every row must produce a distinct KEY.
				chapterRewardDatas.Add(chapterData.KEY, chapterData);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Returns a copy of all chapter reward rows in dictionary enumeration order. Modifying the
	/// array does not change the table.
	/// </summary>
	public CChapterRewardData[] GetAllChapterRewardData()
	{
		return chapterRewardDatas.Values.ToArray<CChapterRewardData>();
	}

	/// <summary>
	/// Searches by the numeric id rather than the string key, so it scans every entry. Returns the
	/// first match, or null if none matches.
	/// </summary>
	public CChapterRewardData GetChapterRewardData(int id)
	{
		foreach (KeyValuePair<string, CChapterRewardData> data in chapterRewardDatas)
		{
			if (data.Value.id == id)
			{
				return data.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Looks up a row directly by (difficulty, Act, County). GetKey must build the same string that
	/// each row's KEY holds for entries to be found. Missing combinations return null.
	/// </summary>
	public CChapterRewardData GetChapterRewardDataForAct(DUNGEON_DIFFICULTY difficulty, int Act, int County)
	{
		string key = CChapterRewardData.GetKey(difficulty, Act, County);
		if (chapterRewardDatas.ContainsKey(key))
		{
			return chapterRewardDatas[key];
		}
		return null;
	}
	#endregion

	/// <summary>
	/// Resolves a slot ID from the current user's characters to stats, using the character's
	/// star_rate, vnum and level. A slot absent from charInfo returns null.
	/// </summary>
	public CharacterStatInfo GetCharacterInfoFromSlotID(long slotId)
	{
		if (UserDataManager.Instance().charInfo.ContainsKey(slotId))
		{
			CharacterInformation monster = UserDataManager.Instance().charInfo[slotId];
			return GetCharacterInfo(monster.star_rate, monster.vnum, monster.level);
		}

		return null;
	}

	/// <summary>
	/// Builds a CharacterStatInfo from hero base data plus the level-table row for the hero's
	/// effective level. Returns null when GetHeroInfo finds no hero for no. When bBossMob is set,
	/// Job is forced to Boss instead of the hero's own job.
	/// </summary>
	public CharacterStatInfo GetCharacterInfo(int star, int no, int level, bool bBossMob = false)
	{
		CSDataLibrary.CHeroData heroData = GetHeroInfo(no);

		if (heroData == null)
		{
			return null;
		}

		// A star of 0 means the given level is absolute. The star is derived from it, and level
		// becomes the level within that star, clamped to at least 1. For example, if GetMinLevel
		// returned 21 for the derived star, level 25 becomes 5.
		if (star == 0)
		{
			star = GetStar(level);
			level = Mathf.Max(1, level - GetMinLevel(star) + 1);
		}

		// In the example above, 21 + 5 − 1 = 25 selects the stat row, while rInfo.LEVEL keeps the
		// star-relative 5.
		int calculateLv = GetMinLevel(star) + level - 1;			// 몹의 레벨을 실제 스탯 계산을 위한 multipile 값으로 변경한다.

		CharacterStatInfo rInfo = new CharacterStatInfo();
		{
			rInfo.No = heroData.vnum;
			rInfo.Description = heroData.Name;
			rInfo.Kinship = heroData.Kinship;
			rInfo.prefab_path = heroData.PREFAB;
			rInfo.face_path = heroData.FACE;
			rInfo.NAME = heroData.NAME;
			rInfo.STAR_RATE = star;
			rInfo.LEVEL = level;
			rInfo.Type = heroData.Prop;
			if (bBossMob)
			{
				rInfo.Job = CSDataLibrary.JOB_TYPE.Boss;
			}
			else
			{
				rInfo.Job = heroData.Job;
			}
			rInfo.AIPattern = heroData.AIPattern;
		}

		CSDataLibrary.CHeroLevelData heroLevelData = GetHeroLevelData(heroData.vnum, calculateLv);

		// HP and HPMaximum start equal, so the returned character is at full health.
		rInfo.HP = heroLevelData.HP;
		rInfo.HPMaximum = heroLevelData.HP;
		rInfo.ATK = heroLevelData.ATK;
		rInfo.DEF = heroLevelData.DEF;
		rInfo.CriRate = heroLevelData.CriRate;
		rInfo.CriDmgRate = heroLevelData.CriDmgRate;
		rInfo.AtkSpeed = heroLevelData.AtkSpeed;
		rInfo.AtkCount = heroLevelData.AtkCount;
		rInfo.MoveSpeed = heroLevelData.MoveSpeed;
		rInfo.AtkRange = heroLevelData.AtkRange;
		rInfo.AccuracyRate = heroLevelData.AccuracyRate;
		rInfo.ResistRate = heroLevelData.ResistRate;
		rInfo.RecoveryRate = heroLevelData.RecoveryRate;

		return rInfo;
	}

	#region PRODUCTDATA
	/// <summary>
	/// Loads shop products into a flat list in CSV order. Dates, open days, buy-limit groups,
	/// buy-limit prerequisites and bonus value stay raw strings. Prices, limits and levels are
	/// ints, and the iOS price is a float.
	/// </summary>
	public void Initialize_ProductDataTable()
	{
		System.GC.Collect();
		
		// When IsSerializedCheck() holds and products are already present, the existing list is
		// kept and the CSV is not read. With a null or empty list, the CSV is reloaded.
		if (IsSerializedCheck() && productDatas != null && productDatas.Count > 0)
		{
			return;
		}
		
		Debug.LogWarning("[Initialize_ProductDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("shopproductdata");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("shopproductdata.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		productDatas = new List<CProductData>(reader.ROWS);

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CProductData product = new CProductData();
				product.id = reader.GetDataInt(row, "id");
				product.iconName = reader.GetData(row, "product_icon");
				product.productType = reader.GetDataEnum<CProductData.PRODUCT_TYPE>(row, "product_type");
				product.shopType = reader.GetDataEnum<CProductData.SHOP_TYPE>(row, "shop_type");
				product.groupType = reader.GetDataInt(row, "group_type");
				product.sortType = reader.GetDataInt(row, "sort_type");
				product.openDate = reader.GetData(row, "opendate");
				product.closeDate = reader.GetData(row, "closedate");
				product.openDay = reader.GetData(row, "openday");
				product.buyLimit = reader.GetDataInt(row, "buy_limit");
				product.buyLimitPeriod = reader.GetDataInt(row, "buy_limit_period");
				product.buyLimitGroup = reader.GetData(row, "buy_limit_group");
				product.buyLimitPrev = reader.GetData(row, "buy_limit_prev");
				product.buyLevel = reader.GetDataInt(row, "buy_level");
				product.buyLimitLevel = reader.GetDataInt(row, "buy_limit_level");
				product.buyExposedLimitLevel = reader.GetDataInt(row, "buy_exposed_limit_level");
				product.square = reader.GetDataBool(row, "square");
				product.priceType1 = reader.GetDataEnum<CProductData.PRICE_TYPE>(row, "price_type1");
				product.priceValue1 = reader.GetDataInt(row, "price_value1");
				product.priceType2 = reader.GetDataEnum<CProductData.PRICE_TYPE>(row, "price_type2");
				product.priceValue2 = reader.GetDataInt(row, "price_value2");
				product.moneyBuy_Android = reader.GetDataInt(row, "moneybuy_android");
				product.moneyBuy_IOS = reader.GetDataFloat(row, "moneybuy_ios");
				product.saleValue = reader.GetDataInt(row, "sale_value");
				product.visibleType = reader.GetDataBool(row, "visible_type");
				product.storeKey_Google = reader.GetData(row, "storekey_google");
				product.storeKey_OneStore = reader.GetData(row, "storekey_onestore");
				product.storeKey_AppStore = reader.GetData(row, "storekey_appstore");
				product.GiveValue = reader.GetDataInt(row, "give_value");
				product.bonusValue = reader.GetData(row, "bonus_value");

				productDatas.Add(product);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Linear filter by shop type that preserves CSV order. Returns an empty array when nothing
	/// matches.
	/// </summary>
	public CProductData[] GetProductDatas(CProductData.SHOP_TYPE shopType)
	{
		List<CProductData> datas = new List<CProductData>();

		foreach (CProductData data in productDatas)
		{
			if (data.shopType == shopType)
			{
				datas.Add(data);
			}
		}

		return datas.ToArray();
	}

	/// <summary>
	/// Same filter as GetProductDatas, but on product type.
	/// </summary>
	public CProductData[] FindProductByProductType(CProductData.PRODUCT_TYPE type)
	{
		List<CProductData> datas = new List<CProductData>();

		foreach (CProductData data in productDatas)
		{
			if (data.productType == type)
			{
				datas.Add(data);
			}
		}

		return datas.ToArray();
	}
	#endregion

	#region SHOPGACHADATA
	/// <summary>
	/// Groups gacha rows from gachaProto by product type into lists that keep CSV order. The same
	/// early-return rule as the product table applies.
	/// </summary>
	public void Initialize_ShopGachaDataTable()
	{
		System.GC.Collect();

		if (IsSerializedCheck() && shopGachaDatas != null && shopGachaDatas.Count > 0)
		{
			return;
		}

		Debug.LogWarning("[Initialize_ShopGachaDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("gachaProto");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("gachaProto.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		shopGachaDatas = new Dictionary<CProductData.PRODUCT_TYPE, List<CShopGachaData>>();

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CShopGachaData gachaData = new CShopGachaData();
				gachaData.Type = reader.GetDataEnum<CProductData.PRODUCT_TYPE>(row, "type");
				gachaData.RewardType = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "reward_type");
				// reward_value is split on commas and double quotes, and empty pieces are dropped,
				// so a quoted cell like "10,20" yields [10, 20]. A non-numeric piece makes
				// int.Parse throw FormatException, and the row is skipped.
				gachaData.RewardValues =
					reader.GetData(row, "reward_value")
						  .Split(new char[] { ',', '\"' })
						  .Where(str => !string.IsNullOrEmpty(str))
						  .Select(str => int.Parse(str)).ToArray();

				List<CShopGachaData> gachaList = null;

				// TryGetValue either returns the existing list for this type or leaves gachaList
				// null. In the null case a new list is created and registered.
				if (shopGachaDatas.TryGetValue(gachaData.Type, out gachaList))
				{
					gachaList.Add(gachaData);
				}
				else
				{
					gachaList = new List<CShopGachaData>();
					gachaList.Add(gachaData);

					shopGachaDatas.Add(gachaData.Type, gachaList);
				}
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Returns the live list for the type, so a caller that modifies it changes the table. An
	/// unknown type returns null.
	/// </summary>
	public List<CShopGachaData> GetShopGachaDatas(CProductData.PRODUCT_TYPE productType)
	{
		List<CShopGachaData> gachaList = null;

		shopGachaDatas.TryGetValue(productType, out gachaList);
		
		return gachaList;
	}
	#endregion
	
	#region 출석부 상품 데이터
	/// <summary>
	/// 출석부 상품데이터 초기화
	/// </summary>
	public void Initialize_AttendancePackageDataTable()
	{
		// Groups attendance package rows from shopattendancedata by productType. The early return
		// below matches the product table's rule.
		System.GC.Collect();

		if (IsSerializedCheck() && attendancePackageDatas != null && attendancePackageDatas.Count > 0)
		{
			return;
		}

		Debug.LogWarning("[Initialize_AttendancePackageDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("shopattendancedata");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("shopattendancedata.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		attendancePackageDatas = new Dictionary<CProductData.PRODUCT_TYPE, List<CAttendancePackageData>>();

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CAttendancePackageData attendancePackage = new CAttendancePackageData();
				// productType goes into a local rather than onto the package, so a package's
				// product type is known only from the dictionary key it is stored under.
				CProductData.PRODUCT_TYPE packageType = reader.GetDataEnum<CProductData.PRODUCT_TYPE>(row, "productType");
				attendancePackage.Day = reader.GetDataInt(row, "day");
				attendancePackage.TextKey = reader.GetData(row, "textKey");
				attendancePackage.IconName = reader.GetData(row, "iconName");
				attendancePackage.Grade = reader.GetDataInt(row, "grade");
				List<CAttendancePackageData> attendancePackageList = null;

				if (attendancePackageDatas.TryGetValue(packageType, out attendancePackageList))
				{
					attendancePackageList.Add(attendancePackage);
				}
				else
				{
					attendancePackageList = new List<CAttendancePackageData>();
					attendancePackageList.Add(attendancePackage);

					attendancePackageDatas.Add(packageType, attendancePackageList);
				}
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}

		// After all rows are grouped, each list is sorted by ascending Day. List.Sort is not
		// stable, so rows sharing a Day may end up in any relative order.
		foreach (var itAttendancePackage in attendancePackageDatas)
		{
			itAttendancePackage.Value.Sort((a, b) =>
			{
				return a.Day.CompareTo(b.Day);
			});
		}
	}

	/// <summary>
	/// 출석부 상품데이터 가져오기
	/// </summary>
	public List<CAttendancePackageData> GetAttendancePackageDatas(CProductData.PRODUCT_TYPE productType)
	{
		// Returns the live, Day-sorted list for the product type, or null when the type has no
		// packages.
		List<CAttendancePackageData> attendancePackageList = null;

		attendancePackageDatas.TryGetValue(productType, out attendancePackageList);
		
		return attendancePackageList;
	}
	#endregion

	#region 이벤트 패스(EventBingoData.csv)
	/// <summary>
	/// Loads bingo definitions into a list in CSV order. Each row names its event, clear condition,
	/// required count, world, act, allowed stages and difficulty, and gets a start date derived
	/// from its EventID.
	/// </summary>
	public void Initialize_EventBingoDataTable()
	{
		System.GC.Collect();

		Debug.LogWarning("[Initialize_EventBingoDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("EventBingoData");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("HeroCostumeData.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		EventBingoDatas = new List<CEventBingoData>(reader.ROWS);
		
		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
                CEventBingoData data = new CEventBingoData();					

				data.BingoID = reader.GetDataInt(row, "BingoID");
                data.EventID = reader.GetData(row, "EventID");
				data.Clear_type = reader.GetDataEnum<EventBingoClearType>(row, "Clear_type");
				data.Count = reader.GetDataInt(row, "Count");
				data.World_type = reader.GetDataEnum<WORLD_TYPE>(row, "World_type");
                data.Act = reader.GetDataInt(row, "Act");
				string stageFilter = reader.GetData(row, "Stage");
                // Stage holds comma-separated stage numbers with empty entries removed; for
                // example, "3,,5" becomes [3, 5]. An empty cell yields an empty array.
                string[] Stages = stageFilter.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
                data.Stage = new int[Stages.Length];
				for (int i = 0; i < Stages.Length; ++i)
				{
					data.Stage[i] = int.Parse(Stages[i]);
				}				
                data.Difficulty = reader.GetDataEnum<DUNGEON_DIFFICULTY>(row, "Difficulty");

				// 이벤트 시작 ID를 데이트포맷으로 변경
				string tempDateString = data.EventID.Replace("EVENT_", string.Empty);
                // After every "EVENT_" occurrence is removed, the rest of EventID must be exactly
                // eight digits in yyyyMMdd form. Otherwise ParseExact throws FormatException and
                // the whole row is skipped.
                data.StartDate = System.DateTime.ParseExact(tempDateString, "yyyyMMdd", null);

				EventBingoDatas.Add(data);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<CEventBingoData> GetEventBingoDatas()
	{
		return EventBingoDatas;
	}
	#endregion	
		
	#region 이벤트 패스(EventBingoMissionData.csv)
	/// <summary>
	/// Loads bingo missions and groups them by a GroupID derived from each Index. Each group's list
	/// keeps CSV order.
	/// </summary>
	public void Initialize_EventBingoMissionDataTable()
	{
		System.GC.Collect();

		Debug.LogWarning("[Initialize_EventBingoMissionDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("EventBingoMissionData");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("HeroCostumeData.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		EventBingoMissionDatas = new Dictionary<string, List<CEventBingoMissionData>>();

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
				CEventBingoMissionData data = new CEventBingoMissionData();
				
				data.Index = reader.GetData(row, "Index");
				// The last five characters of Index become ID as a number, with Grade taken from
				// their second character and Slot from their fifth. GroupID is Index with every
				// occurrence of those five characters removed. For example, Index "GRP12345" gives
				// temp "12345", GroupID "GRP", ID 12345, Grade '2' and Slot '5'. Index must be at
				// least five characters long, or Substring throws ArgumentOutOfRangeException,
				// which the FormatException handler below does not catch.
				string temp = data.Index.Substring(data.Index.Length - 5, 5);
				data.GroupID = data.Index.Replace(temp, string.Empty);
				data.ID = int.Parse(temp);
				data.Grade = temp[1];
				data.Slot = temp[4];
				data.EventType = reader.GetDataEnum<UnityEngine.EventType>(row, "EventType");
				data.EventDescription = reader.GetData(row, "EventDescription");
				data.EventCount = reader.GetDataInt(row, "EventCount");
				data.Reward_0_Type1 = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "Reward_0_Type1");
				data.Reward_0_Type2 = reader.GetData(row, "Reward_0_Type2");
                data.Reward_0_Type3 = reader.GetData(row, "Reward_0_Type3");
                data.Reward_0_Value = reader.GetDataInt(row, "Reward_0_Value");
				data.Reward_1_Type1 = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "Reward_1_Type1");
				data.Reward_1_Type2 = reader.GetData(row, "Reward_1_Type2");
                data.Reward_1_Type3 = reader.GetData(row, "Reward_1_Type3");
				data.Reward_1_Value = reader.GetDataInt(row, "Reward_1_Value");
				data.Reward_2_Type1 = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "Reward_2_Type1");
				data.Reward_2_Type2 = reader.GetData(row, "Reward_2_Type2");
                data.Reward_2_Type3 = reader.GetData(row, "Reward_2_Type3");
				data.Reward_2_Value = reader.GetDataInt(row, "Reward_2_Value");
				data.Shortcut = reader.GetDataEnum<QUEST_SHORTCUT>(row, "Shortcut");
				data.Mail = reader.GetData(row, "mail");

				// A group's list is created on its first mission. No duplicate check is made, so
				// repeated IDs within a group are all kept, and GetEventBingoMissionData returns
				// the first of them.
				if (!EventBingoMissionDatas.ContainsKey(data.GroupID))
				{
					EventBingoMissionDatas.Add(data.GroupID, new List<CEventBingoMissionData>());
				}

				EventBingoMissionDatas[data.GroupID].Add(data);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// 전체 이벤트 미션 데이터
	/// </summary>
	public Dictionary<string, List<CEventBingoMissionData>> GetEventBingoAllMissions()
	{
		// Returns the live dictionary, so callers see and can alter the loaded groups.
		return EventBingoMissionDatas;
	}

	/// <summary>
	/// groupID(string) = 이벤트 아이디 + 미션구분 ex) 빙고_일반명령
	/// </summary>
	public List<CEventBingoMissionData> GetEventBingoMissions(string groupID)
	{
		// Indexes directly, so an unknown groupID throws KeyNotFoundException, unlike
		// GetEventBingoMissionData, which returns null.
		return EventBingoMissionDatas[groupID];
	}

	/// <summary>
	/// Finds a mission in one group by the numeric ID parsed from the last five characters of its
	/// Index. Returns null when the group or the ID is missing.
	/// </summary>
	public CEventBingoMissionData GetEventBingoMissionData(string groupID, int key)
	{
		if (!EventBingoMissionDatas.ContainsKey(groupID))
		{
			return null;
		}

		var missions = EventBingoMissionDatas[groupID];
		for(int i = 0; i < missions.Count; ++i)
		{
			if(missions[i].ID == key)
			{
				return missions[i];
			}
		}

		return null;
	}
	#endregion
	
	#region 이벤트 패스(EventBingoRewardData.csv)
	/// <summary>
	/// Loads bingo reward rows into a flat list in CSV order. RewardType02 and RewardType03 are
	/// kept as raw strings beside the enum RewardType01.
	/// </summary>
	public void Initialize_EventBingoRewardDataTable()
	{
		System.GC.Collect();

		Debug.LogWarning("[Initialize_EventBingoRewardDataTable] Load csv file");
		string csv = AssetBundleManager.Instance().LoadGameData("EventBingoRewardData");
		if (string.IsNullOrEmpty(csv))
		{
			throw new System.Exception("HeroCostumeData.csv is null");
		}
		CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(csv, true);

		EventBingoRewardDatas = new List<CEventBingoRewardData>(reader.ROWS);

		for (int row = 0; row < reader.ROWS; row++)
		{
			try
			{
                CEventBingoRewardData data = new CEventBingoRewardData();

				data.EventID = reader.GetData(row, "EventID");
				data.RewardID = reader.GetDataInt(row, "RewardID");
				data.RewardType01 = reader.GetDataEnum<CSDataLibrary.REWARD_TYPE>(row, "RewardType01");
                data.RewardType02 = reader.GetData(row, "RewardType02");
                data.RewardType03 = reader.GetData(row, "RewardType03");
                data.RewardValue = reader.GetDataInt(row, "RewardValue");					

				EventBingoRewardDatas.Add(data);
			}
			catch (System.FormatException e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<CEventBingoRewardData> GetEventBingoRewardDatas()
	{
		return EventBingoRewardDatas;
	}
	#endregion


}
