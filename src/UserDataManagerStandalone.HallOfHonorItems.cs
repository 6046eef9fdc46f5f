/*
 * Simulates, in memory, the server for hall-of-honor rankings, equipment and runes. Each coroutine
 * waits a random delay through WaitForRandom, then builds or edits collections such as
 * newItemInfo, ITEMS, charInfo, runeInfo and userinfo's gold and cash. Items start at level 1 from
 * the grade's level-1 build data, in CreateItemNew or its select-scroll variant. AddItemLevel then
 * raises them one level at a time, and FusionItem calls it too each time experience crosses the
 * current cap. Ids come from the ITEM_ID property, which advances itemIDGenerator on every read.
 * GetItems and GetRunes fill their collections only when they are empty, so the generated
 * inventory and any later edits persist across calls.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using CSDataLibrary;                
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public partial class UserDataManagerStandalone : UserDataManager
{

#region HallOfHonor

	/// <summary>
	/// Returns generated rankings in pages of limit rows, with a zero-based page index. It first
	/// loads the player's character info and an arena opponent party, and copies that party into
	/// every filled row. The response receives the page's rows and the total page count.
	/// </summary>
	public override IEnumerator GetHallOfHonor(HALL_OF_HONOR_MODE mode, int page, int limit, System.Action<HallOfHonorInformation[], int> response )
	{
		yield return WaitForRandom();

		List<HallOfHonorInformation> list = new List<HallOfHonorInformation>();

		// The generated ranking always has 3 × limit − 1 rows, so the last page is one row short;
		// limit 10 gives 29 rows.
		int totalCount = 3 * limit - 1;
		// Ceiling division: 29 rows at limit 10 is 2 full pages plus 1 for the remainder, so 3
		// pages. A limit of zero divides by zero here.
		int totalPage = ((totalCount) / limit) + ((totalCount) % limit == 0 ? 0 : 1);


		Party party = null;
		Dictionary<long, CharacterInformation> heroInfos = null;
		Dictionary<long, NewItemInformation> itemInfos = null;
		if (userinfo == null) userinfo = new UserInfo();
		yield return StartCoroutine(GetCharacterInfo(null));
		yield return StartCoroutine(GetArenaOpponentPartyInfo(0, (inParty, inHeroInfos) =>
		{
			party = inParty;
			heroInfos = inHeroInfos;
		}));

		// Seeds UnityEngine.Random with page + limit before the loop's Range draws, and the hero
		// shuffle gets a System.Random with the same seed; page 1 with limit 10 uses seed 11.
		UnityEngine.Random.seed = page + limit;
		var allHeroes = GameDataTable.Instance().GetHeroInfos();
		// Only heroes whose Appearance is true can be drawn as a row's leader.
		var shuffled_hero = allHeroes.Where(v => v.Appearance == true).Shuffle(new System.Random(page + limit)).ToArray();

		// Rows left for this page: pages 0 and 1 at limit 10 get 10 each and page 2 gets 29 − 20 =
		// 9. Any later page gives a negative count, so the loop adds nothing and the response is
		// an empty array.
		int count = Mathf.Min(limit, totalCount - page * limit);
		for (var i = 0; i < count; ++i)
		{
			var opponentInfo = new HallOfHonorInformation();

			// Rows that fail this draw get only a date; every other field is left as constructed.
			if (UtilFunctions.GetRand() > 0.3)
			{
				opponentInfo.name = "test" + (page * limit + i + 1);
				opponentInfo.nfguid = page * limit + i + 1;
				opponentInfo.score = UnityEngine.Random.Range(1000, 10000);
				opponentInfo.win = UnityEngine.Random.Range(0, 99);
				opponentInfo.draw = UnityEngine.Random.Range(0, 99);
				opponentInfo.lose = UnityEngine.Random.Range(0, 99);
				// When GetRand returns at least 0.5 the row gets a guild id from 1 to 99998 (the
				// int upper bound of Range is exclusive) and a guild record; id 0 means no guild.
				opponentInfo.guildId = (UtilFunctions.GetRand() >= 0.5f) ? UnityEngine.Random.Range(1, 99999) : 0;
				if (0 < opponentInfo.guildId)
				{
					opponentInfo.guildInfo = new FriendGuidlInfo();
					opponentInfo.guildInfo.emblem = UnityEngine.Random.Range(0, 20);
					opponentInfo.guildInfo.name = string.Format("테스트길드{0}", opponentInfo.guildId);
				}
				// Draws an integer from 1 up to the enum's member count minus 1 and casts it, so
				// underlying value 0 is never produced.
				opponentInfo.tier = (ARENA_TIER)UnityEngine.Random.Range(1, Enum.GetValues(typeof(ARENA_TIER)).Length);
				opponentInfo.leader_vnum = shuffled_hero[UnityEngine.Random.Range(0, shuffled_hero.Length)].vnum;
				opponentInfo.level = UnityEngine.Random.Range(1, 50);

				// Every filled row shares the party and hero set delivered by
				// GetArenaOpponentPartyInfo's callback, which must have set party and heroInfos
				// before this point.
				opponentInfo.partyLeader = party.leader;
				opponentInfo.party_slot0 = party.slot0;
				opponentInfo.party_slot1 = party.slot1;
				opponentInfo.party_slot2 = party.slot2;
				opponentInfo.party_slot3 = party.slot3;
				opponentInfo.heroInfo = heroInfos.Values.ToList();
				opponentInfo.itemInfo = (itemInfos != null) ? itemInfos.Values.ToList() : new List<NewItemInformation>();
			}

			// Rows are dated one week (168 hours) apart by overall rank, counting back from now:
			// overall row 12 is 2016 hours old.
			opponentInfo.date = DateTime.Now - new TimeSpan(168 * (page * limit + i), 0, 0);

			list.Add(opponentInfo);
		}

		response(list.ToArray(), totalPage);
	}

#endregion

	/// <summary>
	/// Each read increments itemIDGenerator before returning it, so every read gives a new id and
	/// simply reading the property uses one up.
	/// </summary>
	long ITEM_ID
	{
		get { return ++itemIDGenerator; }
	}

	/// <summary>
	/// Builds an item at level 1, then calls AddItemLevel level − 1 times, so level 10 applies nine
	/// level-ups. The item is returned without being stored; callers such as GetItems add it to
	/// newItemInfo.
	/// </summary>
	NewItemInformation CreateItemNew(ITEM_SET set_type, ITEM_TYPE itemType, ITEM_GRADE grade, int star_rate, int level= 1)
	{
		NewItemInformation itemInfo = new NewItemInformation();

		itemInfo.set_type = set_type;
		itemInfo.itemType = itemType;
		itemInfo.grade = grade;
		itemInfo.star_rate = star_rate;
		// Level starts at 1 whatever was passed; the loop at the end raises it.
		itemInfo.level = 1;
		itemInfo.set_type = set_type;

		itemInfo.id = ITEM_ID;
		
		// Only level-1 build data whose Main is MainRandom and whose options are NONE or
		// OptionRandom is accepted; anything else throws.
		var build_data = GameDataTable.Instance().GetItemBuildData(grade, 1);

		ITEM_STAT[] mainStats;
		int randomIdx;
		CItemStatInfo stat;
		switch (build_data.Main)
		{
		case ITEM_ENHANCEMENT_TYPE.MainRandom:
			{
				mainStats = GameDataTable.Instance().GetAvailableItemStatInfo((itemType), false);
				randomIdx = UnityEngine.Random.Range(0, mainStats.Length - 1);
				itemInfo.main_stat = mainStats[randomIdx];
				itemInfo.main_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.main_stat, false);
				// star_rate is 1-based: star 6 reads index 5 of the per-star tables. A new main
				// stat starts at the star's minimum.
				itemInfo.main_value = (int)stat.minValuesForStar[(itemInfo.star_rate - 1)];
			}
			break;
		default:
			throw new System.Exception("[CreateItemNew]Item create error Main value:" + build_data.Main.ToString() + " itemType:" + itemType + " grade" + grade);
		}

		var opts = new ITEM_ENHANCEMENT_TYPE[]{build_data.Option1, build_data.Option2, build_data.Option3, build_data.Option4};

		int ai = 1;
		foreach (var opt in opts)
		{
			// NONE entries are skipped without advancing ai, so used options fill slots from opt1
			// onward: if Option1 is NONE and Option2 is OptionRandom, the stat goes to opt1.
			if(opt == ITEM_ENHANCEMENT_TYPE.NONE) continue;

			ITEM_STAT selectedStat = ITEM_STAT.NONE;

			switch (opt)
			{
			case ITEM_ENHANCEMENT_TYPE.OptionRandom:
				{
					// The draw does not exclude the main stat or earlier options, so a stat can
					// appear twice on one item.
					var optionStats = GameDataTable.Instance().GetAvailableItemStatInfo(itemType, true);
					var randomOptionStatIdx = UnityEngine.Random.Range(0, optionStats.Length - 1);
					selectedStat = optionStats[randomOptionStatIdx];
				}
				break;
			default:
				throw new System.Exception("[CreateItemNew]Item create error Option value(" + ai + "):" + build_data.Main.ToString() + " itemType:" + itemType + " grade" + grade);
			}
			
			switch (ai)
			{
			case 1:
				itemInfo.opt1_stat = selectedStat;
				itemInfo.opt1_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt1_stat, true);
				// The option value is a random int from the star's minimum up to, but not
				// including, its maximum.
				itemInfo.opt1_value = UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
				break;
			case 2:
				itemInfo.opt2_stat = selectedStat;
				itemInfo.opt2_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt2_stat, true);
				itemInfo.opt2_value = UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
				break;
			case 3:
				itemInfo.opt3_stat = selectedStat;
				itemInfo.opt3_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt3_stat, true);
				itemInfo.opt3_value = UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
				break;
			case 4:
				itemInfo.opt4_stat = selectedStat;
				itemInfo.opt4_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt4_stat, true);
				itemInfo.opt4_value = UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
				break;
			}

			++ai;
		}

		// Each pass adds one level through AddItemLevel, which reads the build data for the next
		// level.
		for(var i = 1; i < level; ++i)
		{
			AddItemLevel(itemInfo);
		}
		 
		return itemInfo;
	}

	/// <summary>
	/// Works like CreateItemNew, but the chosen stat is forced onto the item and every starting
	/// value takes the star's maximum instead of a roll. The result is marked new and added to
	/// newItemInfo under its fresh id.
	/// </summary>
	NewItemInformation CreateItemNewWithEquipmentSelectScroll(ITEM_SET set_type, ITEM_TYPE itemType, ITEM_GRADE grade, int star_rate, ITEM_STAT selectedStat, int level= 1)
	{
		NewItemInformation itemInfo = new NewItemInformation();

		itemInfo.set_type = set_type;
		itemInfo.itemType = itemType;
		itemInfo.grade = grade;
		itemInfo.star_rate = star_rate;
		itemInfo.level = 1;
		itemInfo.set_type = set_type;
		
		itemInfo.id = ITEM_ID;
		
		var build_data = GameDataTable.Instance().GetItemBuildData(grade, 1);

		// Set when the item type cannot take the chosen stat as its main stat; the stat then goes
		// to the first option slot instead.
		bool offSelectedMain = false;
		ITEM_STAT[] mainStats;
		int randomIdx;
		CItemStatInfo stat;

		switch (build_data.Main)
		{
		case ITEM_ENHANCEMENT_TYPE.MainRandom:
			{
				switch (itemType)
				{
				case ITEM_TYPE.SWORD:
				case ITEM_TYPE.PLATE:
				case ITEM_TYPE.ROBE:
					{
						// For SWORD, PLATE and ROBE the main stat stays random at the star
						// minimum, and selectedStat is placed in opt1 below.
						offSelectedMain = true;
						mainStats = GameDataTable.Instance().GetAvailableItemStatInfo((itemType), false);
						randomIdx = UnityEngine.Random.Range(0, mainStats.Length - 1);
						itemInfo.main_stat = mainStats[randomIdx];
						itemInfo.main_level = 1;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.main_stat, false);
						itemInfo.main_value = (int)stat.minValuesForStar[(itemInfo.star_rate - 1)];
					}
					break;
				case ITEM_TYPE.EARRING:
				case ITEM_TYPE.NECKLACE:
				case ITEM_TYPE.RING:
					{
						mainStats = GameDataTable.Instance().GetAvailableItemStatInfo((itemType), false);
						// For EARRING, NECKLACE and RING the chosen stat must be one of the type's
						// main stats or creation throws; it becomes the main stat at the star's
						// maximum. Any other item type throws.
						if(!mainStats.Contains(selectedStat))
						{
							throw new System.Exception("invalid access");
						}
						itemInfo.main_stat = selectedStat;
						itemInfo.main_level = 1;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.main_stat, false);

						itemInfo.main_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
					}
					break;
				default:
					throw new System.Exception("[CreateItemNewWithEquipmentSelectScroll]Item create error Main value:" + build_data.Main.ToString() + " itemType:" + itemType + " grade" + grade);
				}
			}
			break;
		default:
			throw new System.Exception("[CreateItemNew]Item create error Main value:" + build_data.Main.ToString() + " itemType:" + itemType + " grade" + grade);
		}
		
		var opts = new ITEM_ENHANCEMENT_TYPE[]{build_data.Option1, build_data.Option2, build_data.Option3, build_data.Option4};
		
		int ai = 1;
		foreach (var opt in opts)
		{
			if(opt == ITEM_ENHANCEMENT_TYPE.NONE) continue;
			
			ITEM_STAT selectedStat2 = ITEM_STAT.NONE;
			
			switch (opt)
			{
			case ITEM_ENHANCEMENT_TYPE.OptionRandom:
				{
					var optionStats = GameDataTable.Instance().GetAvailableItemStatInfo(itemType, true);
					var randomOptionStatIdx = UnityEngine.Random.Range(0, optionStats.Length - 1);
					selectedStat2 = optionStats[randomOptionStatIdx];
				}
				break;
			default:
				throw new System.Exception("[CreateItemNew]Item create error Option value(" + ai + "):" + build_data.Main.ToString() + " itemType:" + itemType + " grade" + grade);
			}
			
			switch (ai)
			{
			case 1:
				{
					// The first used slot gets selectedStat for SWORD, PLATE and ROBE and a random
					// stat otherwise. Later slots are always random and may repeat selectedStat.
					// If the build data has no options, selectedStat is never placed.
					if(offSelectedMain == false)
					{
						itemInfo.opt1_stat = selectedStat2;
						itemInfo.opt1_level = 1;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt1_stat, true);
						itemInfo.opt1_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
					}
					else
					{
						itemInfo.opt1_stat = selectedStat;
						itemInfo.opt1_level = 1;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt1_stat, true);
						itemInfo.opt1_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
					}
				}
				break;
			case 2:
				itemInfo.opt2_stat = selectedStat2;
				itemInfo.opt2_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt2_stat, true);
				itemInfo.opt2_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
				break;
			case 3:
				itemInfo.opt3_stat = selectedStat2;
				itemInfo.opt3_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt3_stat, true);
				itemInfo.opt3_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
				break;
			case 4:
				itemInfo.opt4_stat = selectedStat2;
				itemInfo.opt4_level = 1;
				stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt4_stat, true);
				itemInfo.opt4_value = (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)];
				break;
			}
			
			++ai;
		}
		
		for(var i = 1; i < level; ++i)
		{
			AddItemLevel(itemInfo);
		}

		itemInfo.bNewItem = true;
		newItemInfo.Add(itemInfo.id, itemInfo);

		return itemInfo;		
	}

	/// <summary>
	/// Raises an item one level using the build data for its grade at level + 1. The main stat
	/// grows, each non-NONE option entry changes an option, and then level is incremented. At
	/// MAX_LEVEL it returns unchanged. An unsupported option type throws after the main stat has
	/// already grown.
	/// </summary>
	void AddItemLevel(NewItemInformation itemInfo)
	{
		if(itemInfo.level == itemInfo.MAX_LEVEL) return;
		
		ITEM_GRADE grade = itemInfo.grade;
		int level = itemInfo.level + 1;
		var build_data = GameDataTable.Instance().GetItemBuildData(grade, level);
		
		switch (build_data.Main)
		{
		// MainAdd adds the star's maximum for the main stat once more.
		case ITEM_ENHANCEMENT_TYPE.MainAdd:
			{
				CItemStatInfo stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.main_stat, false);
				itemInfo.main_value += (int)(stat.maxValuesForStar[itemInfo.star_rate - 1]);
				++itemInfo.main_level;
				break;
			}
		case ITEM_ENHANCEMENT_TYPE.MainMoreAdd:
			// Grows the value by 20 percent, truncated: 1000 becomes 1200, and 7 becomes 8 because
			// 7 × 0.2 = 1.4 truncates to 1.
			itemInfo.main_value += (int)(itemInfo.main_value * 0.2f);
			++itemInfo.main_level;
			break;
		default:
			throw new Exception("[AddItemLevel]Item level up error main value:" + build_data.Main + " itemType:" + itemInfo.itemType + " grade" + itemInfo.grade);
		}
		
		var opts = new ITEM_ENHANCEMENT_TYPE[]{build_data.Option1, build_data.Option2, build_data.Option3, build_data.Option4};

		int ai = 1;
		foreach (var opt in opts)
		{
			if(opt == ITEM_ENHANCEMENT_TYPE.NONE) continue;
			
			CItemStatInfo stat;
			switch (opt)
			{
			case ITEM_ENHANCEMENT_TYPE.OptionAdd:
				// OptionAdd only raises opt1's level and leaves its value; opt1 must already hold
				// a stat.
				if(itemInfo.opt1_stat == ITEM_STAT.NONE)
					throw new Exception("[AddItemLevel]Item level up error option value(" + ai + "):" + build_data.Main + " itemType:" + itemInfo.itemType + " grade:" + itemInfo.grade + " level:" + itemInfo.level);
				
				++itemInfo.opt1_level;
				break;
			case ITEM_ENHANCEMENT_TYPE.OptionAddRan:
				{
					// Collects the filled slots. The drawn position is then used directly as the
					// slot number, which matches a filled slot as long as slots fill contiguously
					// from opt1, as CreateItemNew and the OptionRandom branch do.
					List<int> idxs = new List<int>();
					if(itemInfo.opt1_stat != ITEM_STAT.NONE)
						idxs.Add(0);
					if(itemInfo.opt2_stat != ITEM_STAT.NONE)
						idxs.Add(1);
					if(itemInfo.opt3_stat != ITEM_STAT.NONE)
						idxs.Add(2);
					if(itemInfo.opt4_stat != ITEM_STAT.NONE)
						idxs.Add(3);
					
					if(idxs.Count == 0)
						throw new Exception("[AddItemLevel]Item level up error option value(" + ai + "):" + build_data.Main + " itemType:" + itemInfo.itemType + " grade:" + itemInfo.grade + " level:" + itemInfo.level);
					
					// The upper bound is exclusive, so with three filled slots the draw is 0, 1 or
					// 2; the chosen slot gains a level and one roll within the star's range.
					var randomIdx = UnityEngine.Random.Range(0, idxs.Count);
					switch (randomIdx)
					{
					case 0:
						++itemInfo.opt1_level;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt1_stat, true);
						itemInfo.opt1_value += UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
						break;
					case 1:
						++itemInfo.opt2_level;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt2_stat, true);
						itemInfo.opt2_value += UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
						break;
					case 2:
						++itemInfo.opt3_level;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt3_stat, true);
						itemInfo.opt3_value += UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
						break;
					case 3:
						++itemInfo.opt4_level;
						stat = GameDataTable.Instance().GetItemStatInfo(itemInfo.opt4_stat, true);
						itemInfo.opt4_value += UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
						break;
					}
				}
				break;
			case ITEM_ENHANCEMENT_TYPE.OptionRandom:
				{
					var optionStats = GameDataTable.Instance().GetAvailableItemStatInfo(itemInfo.itemType, true);

					// Candidates for a new option are the type's option stats minus the main stat
					// and any stat already in a slot.
					List<ITEM_STAT> options = new List<ITEM_STAT>();
					options.AddRange(optionStats);

					var itemID = new ITEM_STAT[]{itemInfo.main_stat, itemInfo.opt1_stat, itemInfo.opt2_stat, itemInfo.opt3_stat, itemInfo.opt4_stat};

					for(int i = 0; i < options.Count; ++i)
					{
						var optionItem = options[i];

						foreach(var item in itemID)
						{
							if(item == ITEM_STAT.NONE) continue;

							if (optionItem == item)
							{
								options.RemoveAt(i);
								// Stepping the index back makes the loop check the element that
								// shifted into position i.
								--i;
								break;
							}
						}
					}

					var randomIdx = UnityEngine.Random.Range(0, options.Count-1);
					
					stat = GameDataTable.Instance().GetItemStatInfo(options[randomIdx], true);
					var value = UnityEngine.Random.Range((int)stat.minValuesForStar[(itemInfo.star_rate - 1)], (int)stat.maxValuesForStar[(itemInfo.star_rate - 1)]);
					// The new stat fills the first empty slot; if all four are full, the rolled
					// value is discarded and no slot changes.
					if(itemInfo.opt1_stat == ITEM_STAT.NONE)
					{
						itemInfo.opt1_stat = options[randomIdx];
						itemInfo.opt1_value = value;
					}
					else if(itemInfo.opt2_stat == ITEM_STAT.NONE)
					{
						itemInfo.opt2_stat = options[randomIdx];
						itemInfo.opt2_value = value;
					}
					else if(itemInfo.opt3_stat == ITEM_STAT.NONE)
					{
						itemInfo.opt3_stat = options[randomIdx];
						itemInfo.opt3_value = value;
					}
					else if(itemInfo.opt4_stat == ITEM_STAT.NONE)
					{
						itemInfo.opt4_stat = options[randomIdx];
						itemInfo.opt4_value = value;
					}
				}
				break;
			default:
				throw new Exception("[AddItemLevel]Item level up error option value(" + ai + "):" + build_data.Main + " itemType:" + itemInfo.itemType + " grade:" + itemInfo.grade + " level:" + itemInfo.level);
			}

			++ai;
		}
		// Level rises only after the main stat and options were applied, so a throw above leaves
		// level unchanged.
		++itemInfo.level;
	}



#region Items


	/// <summary>
	/// Builds a fixed test inventory once: if newItemInfo already has entries the call returns, so
	/// later calls keep the existing items and their changes.
	/// </summary>
	public override IEnumerator GetItems()
	{
		yield return WaitForRandom();
		// After a visit, the first request of the download again (WorldMapScript.CloseOtherUserProcess).
		GiveBackOwnCollections();

		if(newItemInfo != null && 0 < newItemInfo.Count)
			yield break;
		newItemInfo.Clear();

		// Five rounds of eight star-6 LEGEND items, four types in each of two sets, give 40 items.
		// All are level 10 except the SetAtkSpeed sword, which stays at level 1.
		for(var i = 0; i < 5; ++i)
		{
			var itemInfo = CreateItemNew(ITEM_SET.SetProperty, ITEM_TYPE.SWORD, ITEM_GRADE.LEGEND, 6, 10);
			var itemInfoP = CreateItemNew(ITEM_SET.SetProperty, ITEM_TYPE.PLATE, ITEM_GRADE.LEGEND, 6, 10);
			var itemInfoR = CreateItemNew(ITEM_SET.SetProperty, ITEM_TYPE.ROBE, ITEM_GRADE.LEGEND, 6, 10);
			var itemInfoRI = CreateItemNew(ITEM_SET.SetProperty, ITEM_TYPE.RING, ITEM_GRADE.LEGEND, 6, 10);
			
			var itemInfoS = CreateItemNew(ITEM_SET.SetAtkSpeed, ITEM_TYPE.SWORD, ITEM_GRADE.LEGEND, 6, 1);
			var itemInfoPS = CreateItemNew(ITEM_SET.SetAtkSpeed, ITEM_TYPE.PLATE, ITEM_GRADE.LEGEND, 6, 10);
			var itemInfoRS = CreateItemNew(ITEM_SET.SetAtkSpeed, ITEM_TYPE.ROBE, ITEM_GRADE.LEGEND, 6, 10);
			var itemInfoRIS = CreateItemNew(ITEM_SET.SetAtkSpeed, ITEM_TYPE.RING, ITEM_GRADE.LEGEND, 6, 10);
			
			// These main stats and values are overwritten after creation, so they bypass the build
			// rules and the type's main stat list.
			itemInfoRI.main_stat = ITEM_STAT.AtkPercent;
			itemInfoRI.main_value = 51;
			itemInfoS.main_stat = ITEM_STAT.AtkPercent;
			itemInfoS.main_value = 51;
			itemInfoPS.main_stat = ITEM_STAT.AtkPercent;
			itemInfoPS.main_value = 51;
			itemInfoP.main_value = 6543;
			
			// Grinding bonuses are kept in the *_value_01 fields and also added onto the option
			// values; ChangeItemOption likewise starts a re-rolled value from the grind amount.
			itemInfo.GrinderCount = 2;
			itemInfo.opt1_value_01 = 26;
			itemInfo.opt1_value += itemInfo.opt1_value_01;
			itemInfo.opt3_value_01 = 194;
			itemInfo.opt3_value += itemInfo.opt3_value_01;
			itemInfo.opt4_value_01 = 4;
			itemInfo.opt4_value += itemInfo.opt4_value_01;

			itemInfoRI.GrinderCount = 3;
			itemInfoRI.opt2_value_01 = 100;
			itemInfoRI.opt2_value += itemInfoRI.opt2_value_01;
			
			newItemInfo.Add(itemInfo.id, itemInfo);
			newItemInfo.Add(itemInfoP.id, itemInfoP);
			newItemInfo.Add(itemInfoR.id, itemInfoR);
			newItemInfo.Add(itemInfoRI.id, itemInfoRI);
			newItemInfo.Add(itemInfoS.id, itemInfoS);
			newItemInfo.Add(itemInfoPS.id, itemInfoPS);
			newItemInfo.Add(itemInfoRS.id, itemInfoRS);
			newItemInfo.Add(itemInfoRIS.id, itemInfoRIS);
		}
	}

	/// <summary>
	/// Sells each listed item. An equipped item is first unequipped through UnequipItem, which
	/// charges UNEQUIP_PRICE. The item is then removed from ITEMS, and its SELL_PRICE is credited
	/// only if that removal succeeded.
	/// </summary>
	public override IEnumerator SellItem(List<long> ids)
	{
		yield return WaitForRandom();

		foreach(var id in ids)
		{
			// The item is read before removal so its SELL_PRICE is still available afterwards.
			var item = ITEMS[id];
			if(item.equip_char_id != 0)
				yield return StartCoroutine(UnequipItem(id));

			if(ITEMS.Remove(id))
			{
				userinfo.gold += item.SELL_PRICE;
			}
		}
	}

	/// <summary>
	/// Puts an item into one of the hero's six slots, 0 to 5. The item that filled that slot before
	/// is removed from ITEMS entirely instead of going back to the inventory. Any other slot index
	/// changes no slot but still marks the item as equipped to the hero.
	/// </summary>
	public override IEnumerator EquipItemTo(long heroID, long itemID, int slotIdx)
	{
		yield return WaitForRandom();

		CharacterInformation hero = charInfo[heroID];
		NewItemInformation item = ITEMS[itemID];
		
		if(hero == null || item == null) yield break;

		long removeIdx = 0;
		switch (slotIdx)
		{
		case 0:
			removeIdx = hero.itemSlot0;
			hero.itemSlot0 = itemID;
			break;
		case 1:
			removeIdx = hero.itemSlot1;
			hero.itemSlot1 = itemID;
			break;
		case 2:
			removeIdx = hero.itemSlot2;
			hero.itemSlot2 = itemID;
			break;
		case 3:
			removeIdx = hero.itemSlot3;
			hero.itemSlot3 = itemID;
			break;
		case 4:
			removeIdx = hero.itemSlot4;
			hero.itemSlot4 = itemID;
			break;
		case 5:
			removeIdx = hero.itemSlot5;
			hero.itemSlot5 = itemID;
			break;
		}
		
		// A slot value of 0 means the slot was empty, so nothing is removed.
		if(removeIdx != 0)
		{
			ITEMS.Remove(removeIdx);
		}
		
		item.equip_char_id = heroID;
	}
	
	/// <summary>
	/// Clears the slot named by the item's SLOT_IDX on the hero in equip_char_id, sets
	/// equip_char_id to 0 and deducts UNEQUIP_PRICE from gold. The charge applies even when
	/// SLOT_IDX matches no case.
	/// </summary>
	public override IEnumerator UnequipItem(long itemID)
	{
		yield return WaitForRandom();

		NewItemInformation item = ITEMS[itemID];
		CharacterInformation hero = charInfo[item.equip_char_id];
		
		switch (item.SLOT_IDX)
		{
		case 0:
			hero.itemSlot0 = 0;
			break;
		case 1:
			hero.itemSlot1 = 0;
			break;
		case 2:
			hero.itemSlot2 = 0;
			break;
		case 3:
			hero.itemSlot3 = 0;
			break;
		case 4:
			hero.itemSlot4 = 0;
			break;
		case 5:
			hero.itemSlot5 = 0;
			break;
		}
		item.equip_char_id = 0;
		userinfo.gold -= item.UNEQUIP_PRICE;
	}

	/// <summary>
	/// Feeds material items into a target item. Each nonzero material adds its FUSION_EXP to the
	/// target's exp and is removed from newItemInfo. The target then takes whole levels while its
	/// exp covers the current MAX_EXP.
	/// </summary>
	public override IEnumerator FusionItem(long target, long[] materials)
	{
		yield return WaitForRandom();

		var targetItem = ITEMS[target];
		// Gold is charged per material at the target's build price before the level-up, as the fusion screen shows it.
		userinfo.gold -= targetItem.BUILD_PRICE * materials.Length;

		foreach(var material in materials)
		{
		    // Id 0 marks an empty material slot and is skipped, though it still counts in the gold
		    // charge above.
		    if(material == 0) continue;
			
		    var materialItem = ITEMS[material];
		    var fusionExp = materialItem.FUSION_EXP;
		    targetItem.exp += fusionExp;
		    newItemInfo.Remove(material);
		}

		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_FillBar);
		
		var maxExp = targetItem.MAX_EXP;

		var bLevelup = false;
		
		// Example: MAX_EXP 100 and exp 250 give one level and exp 150. MAX_EXP is then re-read for
		// the new level; if it is 120 there is one more level, exp 30, and the loop stops.
		while(maxExp <= targetItem.exp)
		{
		    targetItem.exp = targetItem.exp - maxExp;
		    AddItemLevel(targetItem);
			bLevelup = true;
			
		    // Reaching MAX_LEVEL discards leftover exp. This also ends the loop when the target
		    // was already at MAX_LEVEL, since AddItemLevel then returns without raising the level.
		    if(targetItem.MAX_LEVEL <= targetItem.level)
		    {
		        targetItem.level = targetItem.MAX_LEVEL;
		        targetItem.exp = 0;
		        break;
		    }
		    
		    // Re-read because the cap can differ at the new level.
		    maxExp = targetItem.MAX_EXP;
		}

		if(bLevelup)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ItemBuildUp);
		}
	}

	public override IEnumerator LockItem(long target, bool is_lock)
	{
		yield return WaitForRandom();
		// Unknown ids are ignored.
		if(newItemInfo.ContainsKey(target))
			newItemInfo[target].is_lock = is_lock;
	}

	public override IEnumerator ChangeItemOption(long target, bool lockSlot1, bool lockSlot2, bool lockSlot3, bool lockSlot4)
	{
		yield return WaitForRandom();
		// The exchange table's cash is paid (base price plus one lock price per locked option); every unlocked option
		// takes a stat of the item type's options, neither the main stat nor a locked or already drawn one, its value
		// rolled once per option level within the star's range as a new option is; levels and grinding stay.
		var item = ITEMS[target];
		var locks = new bool[]{lockSlot1, lockSlot2, lockSlot3, lockSlot4};
		// The lock count is the number of true flags: two locked options cost the base price plus
		// two lock prices for the star rate.
		userinfo.cash -= GameDataTable.Instance().GetItemExchangePay(item.star_rate) + GameDataTable.Instance().GetItemExchangeLockPay(item.star_rate) * locks.Count(v => v);

		var stats = new ITEM_STAT[]{item.opt1_stat, item.opt2_stat, item.opt3_stat, item.opt4_stat};
		var levels = new int[]{item.opt1_level, item.opt2_level, item.opt3_level, item.opt4_level};
		var grinds = new int[]{item.opt1_value_01, item.opt2_value_01, item.opt3_value_01, item.opt4_value_01};
		// The pool starts as the type's option stats without the main stat. Locked stats are
		// removed so they cannot be duplicated, while each unlocked slot's current stat stays
		// eligible and can be drawn again.
		var pool = GameDataTable.Instance().GetAvailableItemStatInfo(item.itemType, true).Where(s => s != item.main_stat).ToList();
		for(int i = 0; i < 4; ++i)
			if(locks[i]) pool.Remove(stats[i]);

		for(int i = 0; i < 4; ++i)
		{
			// Empty slots stay empty. Once the pool runs out, any remaining unlocked slots keep
			// their old stat and value.
			if(locks[i] || stats[i] == ITEM_STAT.NONE || pool.Count == 0) continue;

			// Each drawn stat leaves the pool, so two re-rolled slots never receive the same stat.
			var newStat = pool[UnityEngine.Random.Range(0, pool.Count)];
			pool.Remove(newStat);
			CItemStatInfo stat = GameDataTable.Instance().GetItemStatInfo(newStat, true);
			// Example: an option at level 3 with grind bonus 26 gets 26 plus three rolls; a
			// level-0 option ends with only its grind bonus.
			int value = grinds[i];
			for(int l = 0; l < levels[i]; ++l)
				value += UnityEngine.Random.Range((int)stat.minValuesForStar[(item.star_rate - 1)], (int)stat.maxValuesForStar[(item.star_rate - 1)]);

			switch (i)
			{
			case 0: item.opt1_stat = newStat; item.opt1_value = value; break;
			case 1: item.opt2_stat = newStat; item.opt2_value = value; break;
			case 2: item.opt3_stat = newStat; item.opt3_value = value; break;
			case 3: item.opt4_stat = newStat; item.opt4_value = value; break;
			}
		}
    }

#endregion

#region Rune

// 룬
	public override IEnumerator GetRunes()
	{
		// Like GetItems, returns early when runeInfo already has entries. Otherwise it creates ten
		// rounds of the eleven rune types, all LEGEND, for 110 runes keyed by their ids.
		yield return WaitForRandom();

		if(runeInfo != null && 0 < runeInfo.Count)
			yield break;
		runeInfo.Clear();
		
		for(var i = 0; i < 10; ++i)
		{
			var rune1 = CreateNewRune(RUNE_TYPE.Rune1, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune1.id, rune1);

			var rune2 = CreateNewRune(RUNE_TYPE.Rune2, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune2.id, rune2);

			var rune3 = CreateNewRune(RUNE_TYPE.Rune3, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune3.id, rune3);

			var rune4 = CreateNewRune(RUNE_TYPE.Rune4, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune4.id, rune4);

			var rune5 = CreateNewRune(RUNE_TYPE.Rune5, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune5.id, rune5);

			var rune6 = CreateNewRune(RUNE_TYPE.Rune6, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune6.id, rune6);

			var rune7 = CreateNewRune(RUNE_TYPE.Rune7, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune7.id, rune7);

			var rune8 = CreateNewRune(RUNE_TYPE.Rune8, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune8.id, rune8);

			var rune9 = CreateNewRune(RUNE_TYPE.Rune9, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune9.id, rune9);

			var rune10 = CreateNewRune(RUNE_TYPE.Rune10, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune10.id, rune10);

			var rune11 = CreateNewRune(RUNE_TYPE.Rune11, RUNE_GRADE.LEGEND, 3);
			runeInfo.Add(rune11.id, rune11);
		}
	}
    #endregion
}
