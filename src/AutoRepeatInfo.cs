/*
 * Accumulates the results of repeated automatic battles in static counters and dictionaries, then
 * builds a summary panel from them when the component starts. Clear resets a session and the Add
 * methods feed it; because the state is static it outlives any single component instance until
 * Clear runs again. Each dictionary value pairs an order index, taken from the shared ItemIdx
 * counter, with an accumulated count. Start turns each entry into a cloned label under a grid,
 * names it from the inverted index, and restores whether the detail drop panel was left open.
 */
using UnityEngine; 
using System.Collections.Generic;
using System.Linq;
using System;
using CSDataLibrary;

public class AutoRepeatInfo : MonoBehaviour {
	/// <summary>
	/// Preference key that remembers whether the drop detail panel was open; 1 means open, any
	/// other value closed.
	/// </summary>
	private const string PREFS_SHOW_DETAIL_INFO = "AutoRepeatInfo_ShowDetailInfo";
	/// <summary>
	/// Completed runs and wins in the session; Start shows PlayRepeatCount+1 as the current run and
	/// PlayRepeatWin/PlayRepeatCount as the win ratio.
	/// </summary>
	public static int PlayRepeatCount = 0;
	public static int PlayRepeatWin = 0;
	/// <summary>
	/// Shared sequence counter for every reward dictionary; a new reward type and every hero, item,
	/// grinder, rune or gem addition take the next value, so a larger index means a more recent
	/// addition.
	/// </summary>
	public static int ItemIdx = 0;
	public static bool bHide = false;

	/// <summary>
	/// Per reward type: Key is the order index fixed on first insertion, Value the summed amount.
	/// </summary>
	public static Dictionary<REWARD_TYPE, KeyValuePair<int,int>> TotalRewardInfo 
		= new Dictionary<REWARD_TYPE, KeyValuePair<int,int>>();
	/// <summary>
	/// The string-keyed dictionaries use the keys built by the matching MakeKey overload; Start
	/// splits those keys back into their parts, so a key format and its parsing in Start must
	/// change together.
	/// </summary>
	public static Dictionary<string, KeyValuePair<int, int>> TotalHeroRewardInfo
		= new Dictionary<string, KeyValuePair<int, int>>();
	public static Dictionary<string, KeyValuePair<int, int>> TotalItemRewardInfo
		= new Dictionary<string, KeyValuePair<int, int>>();	
	public static Dictionary<string, KeyValuePair<int, int>> TotalGemRewardInfo
		= new Dictionary<string, KeyValuePair<int, int>>();	
	public static Dictionary<string, KeyValuePair<int, int>> TotalGrinderRewardInfo
		= new Dictionary<string, KeyValuePair<int, int>>();	
	public static Dictionary<string, KeyValuePair<int, int>> TotalRuneRewardInfo
		= new Dictionary<string, KeyValuePair<int, int>>();	

	/// <summary>
	/// Sorts by star rate descending: a higher star_rate returns -1 so it comes first. CompareGrade
	/// does the same for grade, using the enum's underlying order.
	/// </summary>
	protected int CompareStar(ItemReardInfo a, ItemReardInfo b) {
		if (a.star_rate > b.star_rate)		return -1;
		else if (a.star_rate < b.star_rate)	return 1;

		return 0;
	}
	protected int CompareGrade(ItemReardInfo a, ItemReardInfo b) {
		if (a.grade > b.grade)		return -1;
		else if (a.grade < b.grade)	return 1;

		return 0;
	}

	/// <summary>
	/// Resets counts, the index counter and every dictionary, so the next session's indices start
	/// again from 1.
	/// </summary>
	public static void Clear() {
		PlayRepeatCount = 0;
		PlayRepeatWin = 0;
		ItemIdx = 0;

		TotalRewardInfo.Clear();
		TotalHeroRewardInfo.Clear();
		TotalItemRewardInfo.Clear();
		TotalGemRewardInfo.Clear();
		TotalGrinderRewardInfo.Clear();
		TotalRuneRewardInfo.Clear();
	}

	/// <summary>
	/// Zero or negative amounts are dropped before anything is inserted, so this path never creates
	/// an entry with a count of 0. The index is fixed when the type first appears and later calls
	/// only add to the amount; adding 100 then 50 of one type leaves (index, 150).
	/// </summary>
	public static void AddReward(REWARD_TYPE type, int Count) {
		if( 0 < Count ) {
			if (!TotalRewardInfo.ContainsKey(type)) {
				++ItemIdx;
				TotalRewardInfo.Add(type, new KeyValuePair<int, int>(ItemIdx, 0));
			}
			// KeyValuePair is immutable, so the entry is replaced with a new pair holding the old
			// index and the new sum.
			TotalRewardInfo[type] = new KeyValuePair<int, int>(TotalRewardInfo[type].Key, TotalRewardInfo[type].Value+Count);
		}
	}

	/// <summary>
	/// Like AddReward but without the positive check, so any Count, including 0 or a negative
	/// value, creates the entry and is added to the guild point total.
	/// </summary>
	public static void AddGuildPoint(int Count) {
		if (!TotalRewardInfo.ContainsKey(REWARD_TYPE.GUILD_POINT)) {
			++ItemIdx;
			TotalRewardInfo.Add(REWARD_TYPE.GUILD_POINT, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalRewardInfo[REWARD_TYPE.GUILD_POINT] = new KeyValuePair<int, int>(TotalRewardInfo[REWARD_TYPE.GUILD_POINT].Key, TotalRewardInfo[REWARD_TYPE.GUILD_POINT].Value + Count);
	}

	/// <summary>
	/// Key format is vnum_star, e.g. vnum 1001 at 5 stars gives "1001_5"; Start parses both parts
	/// back with int.Parse.
	/// </summary>
	public static string MakeKey(CharacterInformation hero) {
		return string.Format("{0}_{1}", hero.vnum, hero.star_rate);
	}
	/// <summary>
	/// Unlike AddReward, every call advances ItemIdx and overwrites the stored index with it, so a
	/// hero entry's order reflects its latest drop; the count grows by one per call.
	/// </summary>
	public static void AddHeroReward(CharacterInformation hero) {
		++ItemIdx;

		string Key = MakeKey(hero);
		if (!TotalHeroRewardInfo.ContainsKey(Key)) {
			TotalHeroRewardInfo.Add(Key, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalHeroRewardInfo[Key] = new KeyValuePair<int, int>(ItemIdx, TotalHeroRewardInfo[Key].Value+1);
	}

	/// <summary>
	/// Key format is type_grade_star from the enum names, parsed back in Start with Enum.Parse and
	/// int.Parse.
	/// </summary>
	public static string MakeKey(NewItemInformation item) {
		return string.Format("{0}_{1}_{2}", item.itemType.ToString(), item.grade.ToString(), item.star_rate);
	}
	public static void AddItemReward(NewItemInformation item) {
		++ItemIdx;

		string Key = MakeKey(item);
		if (!TotalItemRewardInfo.ContainsKey(Key)) {
			TotalItemRewardInfo.Add(Key, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalItemRewardInfo[Key] = new KeyValuePair<int, int>(ItemIdx, TotalItemRewardInfo[Key].Value+1);
	}

	/// <summary>
	/// Grinder keys are type_grade, built from the set type and grade names.
	/// </summary>
	public static string MakeKey(GrinderInformation grinder) {
		return string.Format("{0}_{1}", grinder.SetType.ToString(), grinder.grade.ToString());
	}
	public static void AddGrinderReward(GrinderInformation grinder) {
		++ItemIdx;

		string Key = MakeKey(grinder);
		if (!TotalGrinderRewardInfo.ContainsKey(Key)) {
			TotalGrinderRewardInfo.Add(Key, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalGrinderRewardInfo[Key] = new KeyValuePair<int, int>(ItemIdx, TotalGrinderRewardInfo[Key].Value+1);
	}

	/// <summary>
	/// Rune keys are type_grade; Start parses them back as RUNE_TYPE and RUNE_GRADE.
	/// </summary>
	public static string MakeKey(RuneInformation rune) {
		return string.Format("{0}_{1}", rune.itemType.ToString(), rune.grade.ToString());
	}
	public static void AddRuneReward(RuneInformation rune) {
		++ItemIdx;

		string Key = MakeKey(rune);
		if (!TotalRuneRewardInfo.ContainsKey(Key)) {
			TotalRuneRewardInfo.Add(Key, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalRuneRewardInfo[Key] = new KeyValuePair<int, int>(ItemIdx, TotalRuneRewardInfo[Key].Value+1);
	}

	/// <summary>
	/// Gem keys use ':' as separator between the type name and the grade string, and Start splits
	/// them on ':'.
	/// </summary>
	public static string MakeKey(REWARD_TYPE type, string grade) {
		return string.Format("{0}:{1}", type.ToString(), grade);
	}
	/// <summary>
	/// Adds count rather than one per call and, like the other string-keyed adders, moves the
	/// entry's index to the newest ItemIdx.
	/// </summary>
	public static void AddGemReward(REWARD_TYPE type, string grade, int count) {
		++ItemIdx;

		string Key = MakeKey(type, grade);
		if (!TotalGemRewardInfo.ContainsKey(Key)) {
			TotalGemRewardInfo.Add(Key, new KeyValuePair<int, int>(ItemIdx, 0));
		}
		TotalGemRewardInfo[Key] = new KeyValuePair<int, int>(ItemIdx, TotalGemRewardInfo[Key].Value+count);
	}

	/// <summary>
	/// One parsed item entry used for sorting and display; id already holds the inverted index,
	/// 9999 minus the order index.
	/// </summary>
	public class ItemReardInfo	{
		public int id;
		public ITEM_TYPE type;
		public ITEM_GRADE grade;
		public int star_rate;
		public int count;

		public ItemReardInfo(int ID, ITEM_TYPE TYPE, ITEM_GRADE GRADE, int STAR, int COUNT) {
			id = ID;
			type = TYPE;
			grade = GRADE;
			star_rate = STAR;
			count = COUNT;
		}

		/**
		 * 로컬라이징 겟
		 */
		public string TypeLockey {
			get { return string.Format("Text_{0}", type.ToString()); }
		}
		public string GradeLocKey {
			get { return string.Format("Text_Item_ITEMGRADE_{0}", grade.ToString()); }
		}
	}

	public UILabel PlayInfo;
	public UILabel KeyInfo;
	public UILocalize stopLabel;
	public UIGrid GridObj;
	public GameObject InfoObj;
	/// <summary>
	/// Reused for the item section and cleared before each fill.
	/// </summary>
	protected List<ItemReardInfo> itemlist = new List<ItemReardInfo>();

	public GameObject DropWidgets;
	public GameObject OpenButtonObj;

	/// <summary>
	/// Builds the whole summary once: key balance line, run and win line, one label per reward
	/// entry, then the saved detail panel state.
	/// </summary>
	void Start () {
		if (KeyInfo != null) {
			// With no battle info, or a world not handled below, the key line is hidden.
			EnterBattleInfo TempBattleInfo = UtilFunctions.GetBattleInfo();

			if(TempBattleInfo){
				int Key = 0;
				string Text = null;
				// Each handled world picks its balance from user info and its localization key,
				// sets stopLabel's key and sends OnLocalize so the label refreshes at once; only
				// the arena worlds use a different stop key.
				switch (TempBattleInfo.world) {
				case WORLD_TYPE.ADVENT:
					Key = UserDataManager.Instance().userinfo.adventCost;
					Text = "TextCommonEtc_ADVENT_KEY";
					stopLabel.key = "Text_AutoBattle_Clear";
					stopLabel.SendMessage("OnLocalize");
					break;
					
				case WORLD_TYPE.ARENA_DEFENCE_DECK:
				case WORLD_TYPE.ARENA_OFFENSE:
					Key = UserDataManager.Instance().userinfo.arenaCost;
					Text = "TextCommonEtc_ARENA_KEY";
					stopLabel.key = "Text_ArenaAutoBattle_Clear";
					stopLabel.SendMessage("OnLocalize");
					break;
				case WORLD_TYPE.GOLDENCAT:
					Key = UserDataManager.Instance().userinfo.goldenticket;
					Text = "TextCommonEtc_GOLDEN_TICKET";
					stopLabel.key = "Text_AutoBattle_Clear";
					stopLabel.SendMessage("OnLocalize");
					break;

				case WORLD_TYPE.GUERILLA:
					// The shown balance is one less than the stored guerillaCost.
					Key = UserDataManager.Instance().userinfo.guerillaCost-1;
					Text = "TextCommonEtc_GUERILLA_TICKET";
					stopLabel.key = "Text_AutoBattle_Clear";
					stopLabel.SendMessage("OnLocalize");
					break;

				case WORLD_TYPE.DUNGEON:
				case WORLD_TYPE.PROP:
					Key = UserDataManager.Instance().userinfo.dungeonCost;
					Text = "TextCommonEtc_KEY";
					stopLabel.key = "Text_AutoBattle_Clear";
					stopLabel.SendMessage("OnLocalize");
					break;
				}
	
			
				if (!string.IsNullOrEmpty(Text)) {
					KeyInfo.text = string.Format(Localization.Get("Text_AutoRepeatInfo_KeyInfo"), Localization.Get(Text), Key);
				}
				else {
					KeyInfo.gameObject.SetActive(false);
				}

			} else {
				KeyInfo.gameObject.SetActive(false);
			}
		}

		if (PlayInfo != null) {
			// Run number is one past the completed count; the ratio is a double of wins over runs,
			// shown as 0 before any run so nothing divides by zero. Four runs with three wins
			// shows run 5 and 0.75.
			PlayInfo.text = string.Format(Localization.Get("Text_AutoRepeatInfo_Play"), PlayRepeatCount+1, PlayRepeatCount==0?0:(double)PlayRepeatWin/PlayRepeatCount);
		}

		// Each entry is cloned from the InfoObj template and named with 9999 minus its order
		// index, zero-padded to four digits, so a later entry gets a smaller prefix: index 1 gives
		// "9998_Reward", index 5 gives "9994_RewardHero".
		if(GridObj != null && InfoObj != null) {
			// Reward
			if (0 < TotalRewardInfo.Count) {
				foreach (KeyValuePair<REWARD_TYPE, KeyValuePair<int, int>> Data in TotalRewardInfo) {
					REWARD_TYPE type = Data.Key;
					int idx = 9999-Data.Value.Key;
					int count = Data.Value.Value;

					string TypeStr = string.Format("TextCommonEtc_{0}", type);
					GameObject resultItem = UtilFunctions.MakeClone(InfoObj, false);
					resultItem.SetActive(true);
					resultItem.name = string.Format("{0:D4}_Reward", idx);
					UILabel label = resultItem.GetComponent<UILabel>();
					label.text = string.Format(Localization.Get("Text_AutoRepeatInfo_RewardInfo"), Localization.Get(TypeStr), count);
				}
			}

			// Hero
			if (0 < TotalHeroRewardInfo.Count) {
				foreach (KeyValuePair<string, KeyValuePair<int, int>> Data in TotalHeroRewardInfo) {
					string key = Data.Key;
					int idx = 9999-Data.Value.Key;
					int count = Data.Value.Value;

					// The key is vnum_star as written by MakeKey(CharacterInformation); vnum is
					// zero-padded to six digits inside the name key.
					string [] param = key.Split('_');
					int vnum = int.Parse(param [0]);
					int star = int.Parse(param [1]);
					string Text = string.Format ("Text_CharacterName_H{0:D6}", vnum);

					GameObject resultItem = UtilFunctions.MakeClone(InfoObj, false);
					resultItem.SetActive(true);
					resultItem.name = string.Format("{0:D4}_RewardHero", idx);
					UILabel label = resultItem.GetComponent<UILabel>();
					label.text = string.Format(Localization.Get("Text_AutoRepeatInfo_RewardHero"), Localization.Get(Text), count, star);
				}
			}

			// Item
			if (0 < TotalItemRewardInfo.Count) {
				itemlist.Clear();

				foreach (KeyValuePair<string, KeyValuePair<int, int>> Data in TotalItemRewardInfo) {
					string key = Data.Key;
					int idx = 9999-Data.Value.Key;
					int count = Data.Value.Value;

					// Key parts are type, grade and star as written by
					// MakeKey(NewItemInformation); the enum names have to parse back to the same
					// values.
					string [] str = key.Split('_');
					ITEM_TYPE type = (ITEM_TYPE)System.Enum.Parse (typeof(ITEM_TYPE), str[0]);
					ITEM_GRADE grade = (ITEM_GRADE)System.Enum.Parse (typeof(ITEM_GRADE), str[1]);
					int star = int.Parse (str[2]);

					ItemReardInfo ItemInfo = new ItemReardInfo(idx, type, grade, star, count);
					itemlist.Add(ItemInfo);
				}
				// Star rate descending first; grade descending only breaks ties, so labels are
				// created from the highest star down.
				itemlist.Sort((a, b) => {
					int CompareValues = CompareStar(a, b);
					int CompareValues2 = CompareGrade(a, b);
					if (CompareValues != 0)	return CompareValues;

					return CompareValues2;
				});
				for (int i = 0; i < itemlist.Count; ++i) {
					GameObject resultItem = UtilFunctions.MakeClone(InfoObj, false);
					resultItem.SetActive(true);
					resultItem.name = string.Format("{0:D4}_RewardItem", itemlist [i].id);
					UILabel label = resultItem.GetComponent<UILabel>();
					label.text = string.Format(Localization.Get("Text_AutoRepeatInfo_RewardItem"), Localization.Get(itemlist [i].TypeLockey), itemlist [i].count, itemlist [i].star_rate, Localization.Get(itemlist [i].GradeLocKey));
				}
			}

			// Gem
			if (0 < TotalGemRewardInfo.Count) {
				foreach (KeyValuePair<string, KeyValuePair<int, int>> Data in TotalGemRewardInfo) {
					string key = Data.Key;
					int idx = 9999-Data.Value.Key;
					int count = Data.Value.Value;
					
					// Splitting on ':' recovers the reward type and the raw grade string, which
					// together form the localization key.
					string [] param = key.Split (':');
					REWARD_TYPE type = (REWARD_TYPE)System.Enum.Parse (typeof(REWARD_TYPE), param [0]);
					string grade = param [1];
					string Loc = string.Format("TextCommonEtc_{0}_{1}", type.ToString(), grade);

					GameObject resultItem = UtilFunctions.MakeClone(InfoObj, false);
					resultItem.SetActive(true);
					resultItem.name = string.Format("{0:D4}_RewardGem", idx);
					UILabel label = resultItem.GetComponent<UILabel>();
					label.text = string.Format(Localization.Get("Text_AutoRepeatInfo_RewardInfo"), Localization.Get(Loc), count);
				}
			}

			// Rune
			if (0 < TotalRuneRewardInfo.Count) {
				foreach (KeyValuePair<string, KeyValuePair<int, int>> Data in TotalRuneRewardInfo) {
					string key = Data.Key;
					int idx = 9999-Data.Value.Key;
					int count = Data.Value.Value;

					string [] str = key.Split('_');
					RUNE_TYPE type = (RUNE_TYPE)System.Enum.Parse (typeof(RUNE_TYPE), str[0]);
					RUNE_GRADE grade = (RUNE_GRADE)System.Enum.Parse (typeof(RUNE_GRADE), str[1]);

					string typeLoc = string.Format ("Text_{0}", type.ToString());
					string gradeLoc = string.Format ("Text_Rune_RUNEGRADE_{0}", grade.ToString());

					GameObject resultItem = UtilFunctions.MakeClone(InfoObj, false);
					resultItem.SetActive(true);
					resultItem.name = string.Format("{0:D4}_RewardRune", idx);
					UILabel label = resultItem.GetComponent<UILabel>();
					label.text = string.Format(Localization.Get("Text_AutoRepeatInfo_RewardRune"), Localization.Get(typeLoc), count, Localization.Get(gradeLoc));

				}
			}

			// The template is hidden after cloning so only the generated labels show; the grid is
			// then repositioned and flagged to reposition again.
			InfoObj.SetActive(false);

			GridObj.Reposition();
			GridObj.repositionNow = true;
		}
		
		// Restores the detail panel to its saved state; both handlers also write the preference
		// back.
		if (PlayerPrefsScript.GetInt (PREFS_SHOW_DETAIL_INFO, 0) == 1) {
			OnOpenButton ();
		} else {
			OnCloseButton ();
		}
	}

	/// <summary>
	/// Shows the drop widgets, hides the open button and saves 1 so the next summary opens
	/// expanded.
	/// </summary>
	public void OnOpenButton() {
		if (null != OpenButtonObj) {
			OpenButtonObj.SetActive (false);
		}
		if (null != DropWidgets) {
			DropWidgets.SetActive (true);
		}

		PlayerPrefsScript.SetInt (PREFS_SHOW_DETAIL_INFO, 1);
	}

	/// <summary>
	/// Reverse of OnOpenButton, saving 0.
	/// </summary>
	public void OnCloseButton() {
		if (null != DropWidgets) {
			DropWidgets.SetActive (false);
		}
		if (null != OpenButtonObj) {
			OpenButtonObj.SetActive (true);
		}
		
		PlayerPrefsScript.SetInt (PREFS_SHOW_DETAIL_INFO, 0);
	}
}
