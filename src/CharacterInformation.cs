/*
 * Holds one hero's owned state (table id, level, star, transcendence, costume, equipped item and
 * rune ids, skill levels) and derives from it the hero's table rows, portrait name, level caps,
 * costs, eligibility checks and final combat stats. Table rows, portraits and parts of the stat
 * calculation are cached on the instance; the row caches are filled lazily, and only the costume
 * ones have a reset method. GetStat builds stats in a fixed order: table base, transcendence rows,
 * costume, flat equipment and rune bonuses, then percentage and set bonuses applied to that sum.
 * Item and rune ids are resolved through the instance's ITEMS and RUNES dictionaries, or through
 * the UserDataManager ones when those are null.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using CSDataLibrary;
//반드시 필요한 이유
using UserItem;

public class CharacterInformation : BaseInformation
{
	/// <summary>
	/// Table id of the hero, used by every row lookup here. proto and the face caches keep their
	/// first result after it changes, while GetStat's caches compare against it.
	/// </summary>
	public int vnum;
	/// <summary>
	/// Filled lazily by proto and costume. Clone and Equals only touch public fields, so they skip
	/// these protected caches.
	/// </summary>
	protected CHeroData protoCache = null;
	protected CHeroCostumeData costumeCache = null;
	/// <summary>
	/// Portrait names cached by FACE: faceCache for the plain hero and cfaceCache for the costume.
	/// An empty string means the name is not yet resolved.
	/// </summary>
	protected string faceCache = string.Empty;
	protected string cfaceCache = string.Empty;
	/// <summary>
	/// GetStat's bPlayer argument is derived from this being different from PROTO_ID.NONE.
	/// </summary>
	public long owner;

	/// <summary>
	/// Unique ids of equipped items, looked up in ITEMS or in the user's item dictionary.
	/// PROTO_ID.NONE means nothing is equipped, and GetStat resets an id it cannot find to NONE.
	/// </summary>
	public long itemSlot0;
	public long itemSlot1;
	public long itemSlot2;
	public long itemSlot3;
	public long itemSlot4;
	public long itemSlot5;

	/// <summary>
	/// Equipped rune ids. PROTO_ID.NONE means no rune; for slots 1 and 2, PROTO_ID.EMPTY is also
	/// treated as no rune and makes the IS_*_RUNE_SLOT_OPEN properties return false.
	/// </summary>
	public long runeSlot0;
	public long runeSlot1;
	public long runeSlot2;

	/// <summary>
	/// Copies every public instance field by reflection over src's runtime type, including public
	/// fields inherited from BaseInformation. Reference fields such as ITEMS and RUNES end up
	/// shared with src. Protected caches, including the stat cache, are not copied, so a proto or
	/// face cached before the copy stays in place even if vnum changed.
	/// </summary>
	public void Clone(CharacterInformation src)
	{
		System.Type type = src.GetType();
		foreach (System.Reflection.FieldInfo field in type.GetFields())
		{
			field.SetValue(this, field.GetValue(src));
		}
	}

	/// <summary>
	/// Compares the same public fields Clone copies, using object.Equals, so dictionaries such as
	/// ITEMS compare by reference and caches are ignored. This is an overload and does not replace
	/// object.Equals or GetHashCode.
	/// </summary>
	public bool Equals(CharacterInformation obj)
	{
		System.Type type = obj.GetType();
		foreach (System.Reflection.FieldInfo field in type.GetFields())
		{
			if (!object.Equals(field.GetValue(this), field.GetValue(obj)))
				return false;
		}
		return true;
	}

	/// <summary>
	/// A slot counts as open for any value other than PROTO_ID.EMPTY, so a slot holding
	/// PROTO_ID.NONE is open but has no rune.
	/// </summary>
	public bool IS_SECOND_RUNE_SLOT_OPEN {
		get {
			return runeSlot1 != PROTO_ID.EMPTY;
		}
	}

	public bool IS_THIRD_RUNE_SLOT_OPEN {
		get {
			return runeSlot2 != PROTO_ID.EMPTY;
		}
	}

	public bool is_lock;

	/// <summary>
	/// Current and maximum levels of the three active skills, the passive and the leader skill;
	/// MAX_ALL_SKILLLEVEL compares each pair.
	/// </summary>
	public int skill_level_0;
	public int skill_max_level_0;

	public int skill_level_1;
	public int skill_max_level_1;

	public int skill_level_2;
	public int skill_max_level_2;

	public int passive_level;
	public int passive_max_level;

	public int leader_level;
	public int leader_max_level;


	/// <summary>
	/// Transcendence step. It raises REAL_MAX_LEVEL and MAX_LEVEL, adds GetHeroTranscendenceDatas
	/// rows in GetStat, and CAN_LIMITBREAK requires it to be exactly 5.
	/// </summary>
	public int trans_level;

	/// <summary>
	/// Counted into MAX_LEVEL and LIMITBREAK_COST; CAN_LIMITBREAK returns false once it equals 10.
	/// </summary>
	public int trans_fusion_level;

	/// <summary>
	/// Costume table id. A value of 0 means no costume, which makes costume return null and skips
	/// the costume bonus in GetStat.
	/// </summary>
	public int cnum;

	/// <summary>
	/// Per-instance memo for GetStat. Each entry carries its own key fields, so a change to
	/// star_rate, vnum, level, trans_level or the set combination triggers a reload.
	/// </summary>
	protected CharacterInformation.CachedStatInfo _cached_stat_info = new CharacterInformation.CachedStatInfo();

	public bool bHideCostume;
	/// <summary>
	/// Chooses which portrait FACE returns.
	/// </summary>
	public CostumeState show_style;

	/// <summary>
	/// Throws when the table has no row for vnum instead of returning null, so callers such as
	/// FUSION_EXP and CAN_TRANSCENDENCE can dereference it directly.
	/// </summary>
	public CHeroData proto
	{
		get {
			if (protoCache != null)
				return protoCache;
		
			CHeroData heroProto = GameDataTable.Instance().GetHeroInfo(vnum);
			if (heroProto == null)
				throw new Exception("[CharacterInformation.proto]Not found heroProto = " + vnum);
		
			protoCache = heroProto;
			return heroProto;
		}
	}

	/// <summary>
	/// Returns null only when cnum is 0. Any other id yields a cached row or throws. The cache is
	/// not keyed on cnum, so call CostumeCacheRemove after changing it.
	/// </summary>
	public CHeroCostumeData costume
	{
		get {
			if (cnum == 0)
				return null;
			if (costumeCache != null)
				return costumeCache;

			CHeroCostumeData heroProto = GameDataTable.Instance().GetHeroCostumeData(cnum);
			if (heroProto == null)
				throw new Exception("[CharacterInformation.proto]Not found heroProto = " + vnum);

			costumeCache = heroProto;
			return heroProto;
		}
	}

	/// <summary>
	/// Clears the costume row and the costume portrait together, so the next costume or FACE read
	/// reloads both for the current cnum.
	/// </summary>
	public void CostumeCacheRemove()
	{
		costumeCache = null;
		cfaceCache = string.Empty;
	}

	/// <summary>
	/// Portraits for the three awaken forms, each cached on its own so that switching show_style
	/// back and forth needs no further table lookups.
	/// </summary>
	protected string a0faceCache = string.Empty;
	protected string a1faceCache = string.Empty;
	protected string a2faceCache = string.Empty;
	/// <summary>
	/// Resolves a portrait name for show_style and keeps one cached name per form. COSTUME with
	/// cnum 0, and any style not listed, fall through to the plain hero face at the end.
	/// </summary>
	public string FACE {
		get{
			switch(show_style)
			{
			case CostumeState.COSTUME:
				// 코스춤만 따로 캐시된 이미지
				if (cnum != 0)
				{
					if (!System.String.IsNullOrEmpty (cfaceCache))
						return cfaceCache;
					// When the costume row exists, its FACE is used. Otherwise the name is built
					// from the zero-padded six-digit cnum and the hero name, e.g. cnum 42 gives
					// "C000042_" followed by the name.
					if (costume != null)
						cfaceCache = costume.FACE;
					else
					{
						cfaceCache = String.Format ("C{0:D6}", cnum);
						cfaceCache += "_" + proto.Name;
					}
					return cfaceCache;
				}
				break;
			case CostumeState.NONE:
				if(!System.String.IsNullOrEmpty(faceCache))
					return faceCache;
				faceCache = proto.FACE;
				return faceCache;
			case CostumeState.AWAKEN_0: // 각성 ~ 초각 1 로 넘어간 형태
				if(!System.String.IsNullOrEmpty(a0faceCache))
					return a0faceCache;
				// Awaken forms use rows whose vnum differs only in the last digit: the id is
				// rounded down to a multiple of 10, then 0, 1 or 2 is added. For vnum 123457 this
				// gives 123450, 123451 and 123452.
				int a = vnum - (vnum % 10);
				CHeroData datas0 = GameDataTable.Instance().GetHeroInfo(a);
				a0faceCache = datas0.FACE;
				return a0faceCache;
			case CostumeState.AWAKEN_1: // 초각 1 ~ 2를 넘어간 형태
				if(!System.String.IsNullOrEmpty(a1faceCache))
					return a1faceCache;
				int b = vnum - (vnum % 10) + 1;
				CHeroData datas1 = GameDataTable.Instance().GetHeroInfo(b);
				a1faceCache = datas1.FACE;
				return a1faceCache;
			case CostumeState.AWAKEN_2:
				if(!System.String.IsNullOrEmpty(a2faceCache))
					return a2faceCache;
				int c = vnum - (vnum % 10) + 2;
				CHeroData datas2 = GameDataTable.Instance().GetHeroInfo(c);
				a2faceCache = datas2.FACE;
				return a2faceCache;
			}

			// 캐시된거가 있으면 이거 return
			if(!System.String.IsNullOrEmpty(faceCache))
				return faceCache;
			faceCache = proto.FACE;
			return faceCache;
		}
	}

	/// <summary>
	/// True only when all five skill levels have reached or passed their recorded maxima; a pair
	/// that is 0/0 counts as maxed.
	/// </summary>
	public bool MAX_ALL_SKILLLEVEL {
		get{
			if( skill_level_0 >= skill_max_level_0 &&
			    skill_level_1 >= skill_max_level_1 &&
			    skill_level_2 >= skill_max_level_2 && 
			    passive_level >= passive_max_level && 
			    leader_level >= leader_max_level)
			{
				return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Experience needed for the next level, looked up by star_rate and the current level. PushExp
	/// re-reads it after each level-up.
	/// </summary>
	public override int MAX_EXP {
		get {
			return GameDataTable.Instance().GetMaxExp(star_rate, level);
		}
	}

	public int REAL_LEVEL {
		get {
			// star_rate에 해당하는 레벨대 중에,
			// level에 해당하는 실제 레벨 값
			return GameDataTable.Instance().ConvertLevelToRealLevel(star_rate, level);
		}
	}

	/// <summary>
	/// Uses the star rate raised by the transcendence step, e.g. star_rate 5 with trans_level 2
	/// looks up the cap for 7.
	/// </summary>
	public int REAL_MAX_LEVEL {
		get {
			// star_rate에 해당하는 레벨대 중에,
			// 도달할 수 있는 최대 실제 조건 값
			return GameDataTable.Instance().GetMaxLevel (star_rate + trans_level );
		}
	}

	public override int LEVEL {
		get {
			return level;
		}
	}

	/// <summary>
	/// Combines the star, transcendence and fusion steps; PushExp and CAN_LIMITBREAK use it as the
	/// level ceiling.
	/// </summary>
	public override int MAX_LEVEL {
		get {
			return GameDataTable.Instance().GetStarMaxLevel (star_rate, trans_level, trans_fusion_level);
		}
	}

	/// <summary>
	/// Exp-type heroes look up fusion experience with star 0 whatever their own star, except the
	/// proto with vnum 817400, which uses row 7. Skill-type heroes give none. All other heroes use
	/// their own star_rate.
	/// </summary>
	public override int FUSION_EXP {
		get {
			if (proto.Job == JOB_TYPE.Exp) {
				if (proto.vnum == 817400)
					return GameDataTable.Instance ().GetFusionExp (7, LEVEL);
				
				return GameDataTable.Instance ().GetFusionExp (0, LEVEL);
			}
			else if (proto.Job == JOB_TYPE.Skill)
				return 0;
			
			return GameDataTable.Instance().GetFusionExp (star_rate, LEVEL);
		}
	}

	/// <summary>
	/// Table stats for star, vnum and level with no transcendence, costume, equipment or set
	/// bonuses, fetched directly without GetStat's cache.
	/// </summary>
	public CharacterStatInfo PureSTAT {
		get{
			return GameDataTable.Instance().GetCharacterInfo(star_rate, vnum, level, false);
		}
	}

	public int FUSION_COST {
		get {
			return GameDataTable.Instance().GetFusionCost(star_rate);
		}
	}

	public int PROMOTE_COST {
		get {
			return GameDataTable.Instance().GetPromoteCost(star_rate);
		}
	}

	/// <summary>
	/// Cost of the next break step, indexed by the star, transcendence and fusion steps plus one:
	/// star 5, trans 5 and fusion 2 read row 13.
	/// </summary>
	public int LIMITBREAK_COST {
		get {
			return GameDataTable.Instance().GetLimitBreakCost(star_rate + trans_level + trans_fusion_level + 1);
		}
	}

	/// <summary>
	/// Builds a new stats object. itemSlots must have at least six entries and, when a rune
	/// dictionary is available, runeSlots at least three. Invalid ids are logged and reset to NONE
	/// both in the passed arrays and in this instance's own slot fields.
	/// </summary>
	public CharacterStatInfo GetStat(long[] itemSlots, long[] runeSlots, bool bPlayer)
	{
		// 캐릭터 최소 수치
		CharacterStatInfo stat = null;
		// The cached base is cloned rather than returned because the rest of the method adds into
		// stat; handing out the cached object would stack bonuses on every call.
		if (_cached_stat_info.star == star_rate && _cached_stat_info.vnum == vnum && _cached_stat_info.level == level) {
			stat = CharacterStatInfo.Clone (_cached_stat_info.stat_info);
		} else {
			stat = GameDataTable.Instance ().GetCharacterInfo (star_rate, vnum, level, false);
			// Storing a separate clone keeps the cached base untouched by the additions below.
			_cached_stat_info.stat_info = CharacterStatInfo.Clone (stat);
			_cached_stat_info.star = star_rate;
			_cached_stat_info.vnum = vnum;
			_cached_stat_info.level = level;
		}

		// 초월 추가 수치
		if (trans_level != 0)
		{
			CHeroTranscendenceData[] transData = null;
			// This uses its own cached vnum, separate from the base row key, so a hero change
			// still causes a reload.
			if (_cached_stat_info.trans_vnum == vnum && _cached_stat_info.trans_level == trans_level) {
				transData = _cached_stat_info.trans_info;
			} else {
				transData = GameDataTable.Instance ().GetHeroTranscendenceDatas (vnum, trans_level);
				_cached_stat_info.trans_info = transData;
				_cached_stat_info.trans_vnum = vnum;
				_cached_stat_info.trans_level = trans_level;
			}
			if (transData != null)
			{
				// Every returned row is added, so the rows for the transcendence steps stack.
				// AtkRange and AtkCount are not part of these rows.
				for (int i = 0; i < transData.Length; ++i)
				{
					CHeroTranscendenceData data = transData [i];
					stat.ATK += data.ATK;
					stat.DEF += data.DEF;
					stat.HPMaximum += data.HP;
					stat.AtkSpeed += data.AtkSpeed;
					stat.MoveSpeed += data.MoveSpeed;
					stat.CriRate += data.CriRate;
					stat.CriDmgRate += data.CriDmgRate;
					stat.AccuracyRate += data.AccuracyRate;
					stat.ResistRate += data.ResistRate;
					stat.RecoveryRate += data.RecoveryRate;
				}
			}
		}

		// 코스튬 추가 수치
		if(cnum != 0)
		{
			// The costume row is added as flat amounts before the percentage step, so later ATK,
			// DEF and HP percentages also scale these amounts.
			stat.ATK += costume.ATK;
			stat.DEF += costume.DEF;
			stat.HPMaximum += costume.HP;
			stat.AtkSpeed += costume.AtkSpeed;
			stat.MoveSpeed += costume.MoveSpeed;
			stat.AtkRange += costume.AtkRange;
			stat.AtkCount += costume.AtkCount;
			stat.CriRate += costume.CriRate;
			stat.CriDmgRate += costume.CriDmgRate;
			stat.AccuracyRate += costume.AccuracyRate;
			stat.ResistRate += costume.ResistRate;
			stat.RecoveryRate += costume.RecoveryRate;
		}

		// The instance's ITEMS takes precedence; the user's dictionary is only the fallback.
		Dictionary<long, NewItemInformation> items = ITEMS;
		if (items == null)
			items = UserDataManager.Instance().ITEMS;

		// Validation must run before equippedItems and itemSets below, because those index the
		// dictionary directly and would throw on an unknown id.
		for (int i = 0; i < itemSlots.Length; ++i) {
			long itemId = itemSlots [i];
			if (itemId != PROTO_ID.NONE) {
				if (!items.ContainsKey (itemId)) {
					Debug.LogError ("[StatInfo] Invalid item id " + itemId);
					itemSlots [i] = PROTO_ID.NONE;
				}
			}
		}


		// The instance fields are checked separately because the caller's array may be a copy, as
		// STAT passes; this keeps the stored slots consistent too.
		if (itemSlot0 != PROTO_ID.NONE && !items.ContainsKey (itemSlot0)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot0");
			itemSlot0 = PROTO_ID.NONE;
		}
		if (itemSlot1 != PROTO_ID.NONE && !items.ContainsKey (itemSlot1)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot1");
			itemSlot1 = PROTO_ID.NONE;
		}
		if (itemSlot2 != PROTO_ID.NONE && !items.ContainsKey (itemSlot2)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot2");
			itemSlot2 = PROTO_ID.NONE;
		}
		if (itemSlot3 != PROTO_ID.NONE && !items.ContainsKey (itemSlot3)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot3");
			itemSlot3 = PROTO_ID.NONE;
		}
		if (itemSlot4 != PROTO_ID.NONE && !items.ContainsKey (itemSlot4)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot4");
			itemSlot4 = PROTO_ID.NONE;
		}
		if (itemSlot5 != PROTO_ID.NONE && !items.ContainsKey (itemSlot5)) {
			Debug.LogError ("[StatInfo] Invalid itemSlot5");
			itemSlot5 = PROTO_ID.NONE;
		}
	
		// Six fixed entries; a NONE slot becomes null and is skipped in the summing loops.
		NewItemInformation[] equippedItems = new NewItemInformation[]{
			(itemSlots[0] != PROTO_ID.NONE ? items [itemSlots[0]] : null),
			(itemSlots[1] != PROTO_ID.NONE ? items [itemSlots[1]] : null),
			(itemSlots[2] != PROTO_ID.NONE ? items [itemSlots[2]] : null),
			(itemSlots[3] != PROTO_ID.NONE ? items [itemSlots[3]] : null),
			(itemSlots[4] != PROTO_ID.NONE ? items [itemSlots[4]] : null),
			(itemSlots[5] != PROTO_ID.NONE ? items [itemSlots[5]] : null),
		};
		
		Dictionary<long, RuneInformation> runes = RUNES;
		if (runes == null)
			runes = UserDataManager.Instance().RUNES;
		// Starts as three nulls so that runes contribute nothing when no rune dictionary exists.
		RuneInformation[] equippedRunes = new RuneInformation[3];
		if (runes != null) {		
			for (int i = 0; i < runeSlots.Length; ++i) {
				long runeId = runeSlots [i];
				if (runeId != PROTO_ID.NONE && runeId != PROTO_ID.EMPTY) {
					if (!runes.ContainsKey (runeId)) {
						Debug.LogError ("[StatInfo] Invalid rune id " + runeId);
						runeSlots [i] = PROTO_ID.NONE;
					}
				}
			}
			
			if (runeSlot0 != PROTO_ID.NONE && !runes.ContainsKey (runeSlot0)) {
				Debug.LogError ("[StatInfo] Invalid v");
				runeSlot0 = PROTO_ID.NONE;
			}
			if (runeSlot1 != PROTO_ID.NONE && runeSlot1 != PROTO_ID.EMPTY && !runes.ContainsKey (runeSlot1)) {
				Debug.LogError ("[StatInfo] Invalid runeSlot1");
				runeSlot1 = PROTO_ID.NONE;
			}
			if (runeSlot2 != PROTO_ID.NONE && runeSlot2 != PROTO_ID.EMPTY && !runes.ContainsKey (runeSlot2)) {
				Debug.LogError ("[StatInfo] Invalid runeSlot1");
				runeSlot2 = PROTO_ID.NONE;
			}
			
			// Slots 1 and 2 treat both NONE and EMPTY as no rune; slot 0 only tests for NONE.
			equippedRunes = new RuneInformation[]{
				(runeSlots[0] != PROTO_ID.NONE ? runes [runeSlots[0]] : null),
				(runeSlots[1] != PROTO_ID.NONE && runeSlots[1] != PROTO_ID.EMPTY ? runes [runeSlots[1]] : null),
				(runeSlots[2] != PROTO_ID.NONE && runeSlots[2] != PROTO_ID.EMPTY ? runes [runeSlots[2]] : null),
			};
		}
		
		// Percent totals stay in whole percent until they are divided by 100 below, while flat
		// totals are integers.
		float AtkPercent = 0;
		float DefPercent = 0;
		float HPPercent = 0;
		
		int ATK = 0;
		int DEF = 0;
		int HP = 0;

		float CriRate = 0;
		float CriDmgRate = 0;
		float AccuracyRate = 0;
		float ResistRate = 0;
		float AtkSpeed = 0;
		float MoveSpeed = 0;
		float RecoveryRate = 0;
		float ignoreDefRate = 0;
		float stunRate = 0;
		float stunSecond = 0;
		float addPropValue1 = 0;
		float decPropValue2 = 0;

		// 장비로부터 오는 최종 수치계산
		for (int i = 0; i < equippedItems.Length; ++i) {
			NewItemInformation item = equippedItems[i];
			if (item == null)
				continue;

			ITEM_STAT[] statType = new ITEM_STAT[] {
				item.main_stat,
				item.opt1_stat,
				item.opt2_stat,
				item.opt3_stat,
				item.opt4_stat,
			};

			double[] statValue = new double[]{
				item.MAIN_VALUE,
				item.OPT1_VALUE,
				item.OPT2_VALUE,
				item.OPT3_VALUE,
				item.OPT4_VALUE
			};

			// The main stat has no minor part, hence the leading 0.
			double[] statMinorValue = new double[]{
				0,
				item.OPT1_VALUE_01,
				item.OPT2_VALUE_01,
				item.OPT3_VALUE_01,
				item.OPT4_VALUE_01
			};

			// Flat stats are summed first, and each part is truncated on its own: main 12.7 with
			// minor 3.9 adds 12 + 3 = 15, not 16.
			for (int j = 0; j < statType.Length; ++j) {
				if (statType [j] == ITEM_STAT.None)
					continue;

				switch (statType [j]) {
				case ITEM_STAT.AtkPoint:
					ATK += (int)statValue [j] + (int)statMinorValue [j];
					break;
				case ITEM_STAT.DefPoint:
					DEF += (int)statValue [j] + (int)statMinorValue [j];
					break;
				case ITEM_STAT.HpPoint:
					HP += (int)statValue [j] + (int)statMinorValue [j];
					break;
				default:
					break;
				}
			}

			// Percent and rate stats keep their fractions and go into the same totals the rune
			// loop adds to.
			for (int j = 0; j < statType.Length; ++j) {
				if (statType [j] == ITEM_STAT.None)
					continue;

				switch (statType [j]) {
				case ITEM_STAT.AtkPercent:
					AtkPercent += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.DefPercent:
					DefPercent += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.HpPercent:
					HPPercent += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.CriRate:
					CriRate += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.CriDmg:
					CriDmgRate += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.AccuracyRate:
					AccuracyRate += (float)statValue [j] + (float)statMinorValue [j];
					break;
				case ITEM_STAT.ResistRate:
					ResistRate += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.AtkSpeed:
					AtkSpeed += (float)statValue [j] + (float)statMinorValue [j]; 
					break;
				case ITEM_STAT.MoveSpeed:
					MoveSpeed += (float)statValue [j] + (float)statMinorValue [j];
					break;
				case ITEM_STAT.RecoveryRate:
					RecoveryRate += (float)statValue [j] + (float)statMinorValue [j];
					break;
				default:
					break;
				}
			}
		}

		// In this method, cooldown reductions come only from runes.
		float CoolTimeDownRate = 0;
		float CoolTimeDownRate2 = 0;

		// 장비로부터 오는 최종 수치계산
		for (int i = 0; i < equippedRunes.Length; ++i) {
			RuneInformation item = equippedRunes [i];
			if (item == null)
				continue;
			
			RUNE_STAT[] statType = new RUNE_STAT[] {
				item.main_stat,
				item.opt1_stat,
				item.opt2_stat,
				item.opt3_stat,
				item.opt4_stat,
			};
			
			double[] statValue = new double[]{
				item.MAIN_VALUE,
				item.OPT1_VALUE,
				item.OPT2_VALUE,
				item.OPT3_VALUE,
				item.OPT4_VALUE
			};
			
			// Rune stats have no minor value, and None or unlisted types fall to default. The _T
			// attack variants count the same as the plain ones.
			for (int j = 0; j < statType.Length; ++j) {
				switch (statType [j]) {
				case RUNE_STAT.AtkPoint_T:
				case RUNE_STAT.AtkPoint:
					ATK += (int)(statValue [j]);
					break;
				case RUNE_STAT.DefPoint:
					DEF += (int)(statValue [j]);
					break;
				case RUNE_STAT.HpPoint:
					HP += (int)(statValue [j]);
					break;
				default:
					break;
				}
			}
			
			for (int j = 0; j < statType.Length; ++j) {
				switch (statType [j]) {
				case RUNE_STAT.AtkPercent_T:
				case RUNE_STAT.AtkPercent:
					AtkPercent += (float)(statValue [j]); 
					break;
				case RUNE_STAT.DefPercent:
					DefPercent += (float)(statValue [j]); 
					break;
				case RUNE_STAT.HpPercent:
					HPPercent += (float)(statValue [j]); 
					break;
				case RUNE_STAT.CriRate:
					CriRate += (float)(statValue [j]); 
					break;
				case RUNE_STAT.CriDmg:
					CriDmgRate += (float)(statValue [j]); 
					break;
				case RUNE_STAT.AccuracyRate:
					AccuracyRate += (float)(statValue [j]);
					break;
				case RUNE_STAT.ResistRate:
					ResistRate += (float)(statValue [j]); 
					break;
				case RUNE_STAT.AtkSpeed:
					AtkSpeed += (float)(statValue [j]); 
					break;
				case RUNE_STAT.MoveSpeed:
					MoveSpeed += (float)(statValue [j]);
					break;
				case RUNE_STAT.RecoveryRate:
					RecoveryRate += (float)(statValue [j]);
					break;
				case RUNE_STAT.CoolTimeDownRate:
					CoolTimeDownRate += (float)(statValue [j]);
					break;
				case RUNE_STAT.CoolTimeDownRate2:
					CoolTimeDownRate2 += (float)(statValue [j]);
					break;
				default:
					break;
				}
			}
		}

		// Flat bonuses are added before the percentages are applied, so a percentage scales base,
		// transcendence, costume and flat equipment together.
		stat.ATK += ATK;
		stat.DEF += DEF;
		stat.HPMaximum += HP;
		
		// 최종 배율 관련 수치 조정
		AtkPercent /= 100f;
		DefPercent /= 100f;
		HPPercent /= 100f;
		
		CriRate /= 100f;
		CriDmgRate /= 100f;
		AtkSpeed /= 100f;
		MoveSpeed /= 100f;
		RecoveryRate /= 100f;
		CoolTimeDownRate /= 100f;
		CoolTimeDownRate2 /= 100f;

		// Set bonuses are gathered separately and added after the division, so their Value1 is
		// used as a fraction unchanged.
		float dyn_atk_rate = 0f;
		float dyn_def_rate = 0f;
		float dyn_hp_rate = 0f;

		float dyn_cri_rate = 0f;
		float dyn_cri_dmg_rate = 0f;
		float dyn_as_rate = 0f;
		float dyn_rr_rate = 0f;

		// item set 추가옵션
		CSDataLibrary.ITEM_SET[] itemSets = new ITEM_SET[]
		{
			itemSlots [0] != PROTO_ID.NONE ? items [itemSlots [0]].set_type : ITEM_SET.NONE,
			itemSlots [1] != PROTO_ID.NONE ? items [itemSlots [1]].set_type : ITEM_SET.NONE,
			itemSlots [2] != PROTO_ID.NONE ? items [itemSlots [2]].set_type : ITEM_SET.NONE,
			itemSlots [3] != PROTO_ID.NONE ? items [itemSlots [3]].set_type : ITEM_SET.NONE,
			itemSlots [4] != PROTO_ID.NONE ? items [itemSlots [4]].set_type : ITEM_SET.NONE,
			itemSlots [5] != PROTO_ID.NONE ? items [itemSlots [5]].set_type : ITEM_SET.NONE,
		}; 

		// Set lookups are cached on the exact sequence of six set types in slot order, so the same
		// sets in different slots form a different key.
		CSDataLibrary.CItemSetInfo[] setInfos = null;
		if (_cached_stat_info.item_sets != null &&
			_cached_stat_info.item_sets.SequenceEqual (itemSets)) {
			// cached data is same
			setInfos = _cached_stat_info.set_info;
		}
		if (setInfos == null) {
			setInfos = GameDataTable.Instance ().GetItemSetCompletes (itemSets);
			_cached_stat_info.item_sets = itemSets;
			_cached_stat_info.set_info = setInfos;
		}
		// stunRate and the property values accumulate, but stunSecond keeps only the Value2 of the
		// last SetSTUN entry.
		for (int i = 0; i < setInfos.Length; ++i) 
		{
			CSDataLibrary.CItemSetInfo info = setInfos [i];
			switch (info.SetType) {
			case ITEM_SET.SetATK:
				dyn_atk_rate += info.Value1;
				break;
			case ITEM_SET.SetDEF:
				dyn_def_rate += info.Value1;
				break;
			case ITEM_SET.SetHP:
				dyn_hp_rate += info.Value1;
				break;
			case ITEM_SET.SetCriRate:
				dyn_cri_rate += info.Value1;
				break;
			case ITEM_SET.SetCriDmg:
				dyn_cri_dmg_rate += info.Value1;
				break;
			case ITEM_SET.SetRecovery:
				dyn_rr_rate += info.Value1;
				break;
			case ITEM_SET.SetIgnoreDef:
				ignoreDefRate += info.Value1;
				break;
			case ITEM_SET.SetSTUN:
				stunRate += info.Value1;
				stunSecond = info.Value2;
				break;
			case ITEM_SET.SetProperty:
				addPropValue1 += info.Value1;
				decPropValue2 += info.Value2;
				break;
			case ITEM_SET.SetAtkSpeed:
				dyn_as_rate += info.Value1;
				break;
			default:
				break;
			}	
		}

		AtkPercent += dyn_atk_rate;
		DefPercent += dyn_def_rate;
		HPPercent += dyn_hp_rate;

		CriRate += dyn_cri_rate;
		CriDmgRate += dyn_cri_dmg_rate;
		RecoveryRate += dyn_rr_rate;
		AtkSpeed += dyn_as_rate;

		// For example, HPMaximum 2000 with 10 percent from items and 0.05 from sets gives 0.15, so
		// 2000 + 300 = 2300, and HP is filled to match.
		stat.HPMaximum += Mathf.RoundToInt (stat.HPMaximum * HPPercent);
		stat.HP = stat.HPMaximum;
		
		stat.ATK += Mathf.RoundToInt(stat.ATK * AtkPercent);
		stat.DEF += Mathf.RoundToInt(stat.DEF * DefPercent);
		// Speed increases are rounded to two decimals: AtkSpeed 1.2 with 15 percent adds 0.18.
		stat.AtkSpeed += (float)System.Math.Round((stat.AtkSpeed * AtkSpeed), 2);
		stat.MoveSpeed += (float)System.Math.Round((stat.MoveSpeed * MoveSpeed), 2);
		stat.CriRate += CriRate;
		stat.CriDmgRate += CriDmgRate;
		stat.AccuracyRate += AccuracyRate;
		stat.ResistRate += ResistRate;
		stat.RecoveryRate += RecoveryRate;
		stat.ignoreDefRate += ignoreDefRate;
		stat.stunRate += stunRate;
		// These values are assigned rather than added, so whatever the table base carried for stun
		// seconds and the property values is replaced.
		stat.stunSeconds = stunSecond;
		stat.addPropValue1 = addPropValue1;
		stat.decPropValue2 = decPropValue2;

		stat.firstSkillCoolTimeDownRate += CoolTimeDownRate;
		stat.secondSkillCoolTimeDownRate += CoolTimeDownRate2;

		// 최종 HP를 Max HP로 맞춘다.
		stat.HP = stat.HPMaximum;
		
		return stat;
	}

	/// <summary>
	/// Passes fresh arrays built from the slot fields, so GetStat's repairs reach the fields only
	/// through its own field checks. EXP, No and Id are then copied from this instance onto the
	/// result.
	/// </summary>
	public CharacterStatInfo STAT {
		get{
			long[] itemSlots = new long[]{
				itemSlot0,
				itemSlot1,
				itemSlot2,
				itemSlot3,
				itemSlot4,
				itemSlot5
			};

			long[] runeSlots = new long[] {
				runeSlot0,
				runeSlot1,
				runeSlot2,
			};

			CharacterStatInfo stat = GetStat(itemSlots, runeSlots, owner != PROTO_ID.NONE);
			stat.EXP = exp;
			stat.No = vnum;
			stat.Id = id;
			return stat;
		}
	}

	/// <summary>
	/// Sums only each rune's main stat, covering effects absent from GetStat's combat stats plus
	/// the two cooldown types, which here stay undivided. A missing dictionary falls back to an
	/// empty one, so every id is then logged as invalid.
	/// </summary>
	public CharacterSpecialRuneStatInfo GetSpecialRuneStat(long[] runeSlots)
	{
		Dictionary<long, RuneInformation> runes = RUNES;
		if (runes == null)
			runes = UserDataManager.Instance().RUNES;
		if (runes == null)
			runes = new Dictionary<long, RuneInformation> ();
				
		List<RuneInformation> equippedRunes = new List<RuneInformation> ();
		
		for (int i = 0; i < runeSlots.Length; ++i) {
			long runeId = runeSlots [i];
			// NONE and EMPTY are skipped entirely. An unknown id is logged, cleared in the array
			// and added as null, which the loop below skips.
			if (runeId != PROTO_ID.NONE && runeId != PROTO_ID.EMPTY) {
				RuneInformation runeInfo = null;
				if (!runes.TryGetValue (runeId, out runeInfo)) {
					Debug.LogError ("[StatInfo] Invalid rune id " + runeId);
					runeSlots [i] = PROTO_ID.NONE;
					equippedRunes.Add (null);
				} else {
					equippedRunes.Add (runeInfo);
				}
			}
		}

		int SkillLevelUp = 0;
		float CoolTimeDownRate1 = 0f;
		float CoolTimeDownRate2 = 0f;
		float ReflectionRate = 0f;
		float BloodsuckingRate = 0f;
		float KeyDropRate = 0f;
		float CashDropRate = 0f;
		float ItemUpgradeRate = 0f;

		foreach (var item in equippedRunes) 
		{
			if (item == null)
				continue;

			RUNE_STAT[] statType = new RUNE_STAT[] {
				item.main_stat,
			};
			
			double[] statValue = new double[]{
				item.MAIN_VALUE,
			};

			for (int i = 0; i < statType.Length; ++i) {
				switch (statType [i]) {
				case RUNE_STAT.SkillLevelUp:
					SkillLevelUp += (int)(statValue [i]);
					break;
				case RUNE_STAT.CoolTimeDownRate:
					CoolTimeDownRate1 += (float)(statValue [i]);;
					break;
				case RUNE_STAT.CoolTimeDownRate2:
					CoolTimeDownRate2 += (float)(statValue [i]);;
					break;
				case RUNE_STAT.ReflectionRate:
					ReflectionRate += (float)(statValue [i]);;
					break;
				case RUNE_STAT.BloodsuckingRate:
					BloodsuckingRate += (float)(statValue [i]);;
					break;
				case RUNE_STAT.KEYDropRate:
					KeyDropRate += (float)(statValue [i]);;
					break;
				case RUNE_STAT.CASHDropRate:
					CashDropRate += (float)(statValue [i]);;
					break;
				case RUNE_STAT.ITEMUpgrade:
					ItemUpgradeRate += (float)(statValue [i]);;
					break;
				default:
					break;
				}
			}
		}
		
		return new CharacterSpecialRuneStatInfo (){
			SkillLevelUp = SkillLevelUp,
			CoolTimeDownRate1 = CoolTimeDownRate1,
			CoolTimeDownRate2 = CoolTimeDownRate2,
			ReflectionRate = ReflectionRate,
			BloodsuckingRate = BloodsuckingRate,
			KeyDropRate = KeyDropRate,
			CashDropRate = CashDropRate,
			ItemUpgradeRate = ItemUpgradeRate
		};
	}

	/// <summary>
	/// Reads a copy of the rune fields, so an invalid id is cleared only in that copy, not in
	/// runeSlot0 to runeSlot2.
	/// </summary>
	public CharacterSpecialRuneStatInfo SPECIAL_RUNE_STAT {
		get {
			long[] runeSlots = new long[] {
				runeSlot0,
				runeSlot1,
				runeSlot2,
			};
			return GetSpecialRuneStat (runeSlots);
		}
	}

	public GameDataTable.CSkillContainer SKILL_INFO {
		get {
			return GameDataTable.Instance().GetSkills (vnum);
		}
	}

	/// <summary>
	/// Optional per-character item and rune maps; when null, GetStat and GetSpecialRuneStat use
	/// UserDataManager's collections.
	/// </summary>
	public Dictionary<long, NewItemInformation> ITEMS; 
	public Dictionary<long, RuneInformation> RUNES;
	/// <summary>
	/// Returns the slot index the item records for itself; it does not check which character holds
	/// the item.
	/// </summary>
	public int GetItemSlot(NewItemInformation item)
	{
		return item.SLOT_IDX;
	}

	/// <summary>
	/// Requires transcendence step 5, a current level equal to MAX_LEVEL, all skills maxed and a
	/// fusion level other than 10.
	/// </summary>
	public bool CAN_LIMITBREAK 
	{
		get {
			if (trans_level != 5)
				return false;

			if (LEVEL != MAX_LEVEL)
				return false;
			if (!MAX_ALL_SKILLLEVEL)
				return false;

			if (trans_fusion_level == 10)
				return false;

			return true;
		}
	}

	/// <summary>
	/// The hero's own row must have Appearance set. Vnums that isTransceHeroVnum accepts may
	/// advance while trans_level is below 5; any other vnum depends on whether GetFindTransHero
	/// returns a row with Appearance set.
	/// </summary>
	public bool CAN_TRANSCENDENCE
	{
		get {
			string vnumString = vnum.ToString ();

			if (!proto.Appearance)
				return false;
			
			if (UtilFunctions.isTransceHeroVnum (vnumString))
			{
				if (trans_level < 5)
					return true;
				else
					return false;
			}
			else
			{
				CHeroData data = GameDataTable.Instance ().GetFindTransHero (vnum);
				if(data == null)
					return false;
				
				if(data.Appearance)
					return true;
				else
					return false;
			}
		}
	}

	public bool CAN_AWAKE
	{
		get
		{
			// The formula list only gates the check; the gem requirements themselves come from
			// proto.awakeDatas.
			List<CHeroAwakeData> awakeFormular = GameDataTable.Instance().GetAwakeFormular(vnum);
			if (awakeFormular == null || awakeFormular.Count == 0)
				return false;
			
			foreach (CHeroAwakeData awakeData in proto.awakeDatas) 
			{
				if (awakeData.GemType == REWARD_TYPE.EMPTY)
					continue;
				GemInformation gemInfo = null;
				switch (awakeData.GemType) {
				case REWARD_TYPE.GEM_RED:
					gemInfo = UserDataManager.Instance ().userGemInfo.RedGems;
					break;
				case REWARD_TYPE.GEM_BLUE:
					gemInfo = UserDataManager.Instance().userGemInfo.BlueGems;
					break;
				case REWARD_TYPE.GEM_GREEN:
					gemInfo = UserDataManager.Instance().userGemInfo.GreenGems;
					break;
				case REWARD_TYPE.GEM_YELLOW:
					gemInfo = UserDataManager.Instance().userGemInfo.YellowGems;
					break;
				case REWARD_TYPE.GEM_GRAY:
					gemInfo = UserDataManager.Instance().userGemInfo.GrayGems;
					break;
				case REWARD_TYPE.GEM_RAINBOW:
					gemInfo = UserDataManager.Instance().userGemInfo.RainbowGems;
					break;
				default:
					break;
				}

				// Gem counts are indexed by grade minus one, so a grade 1 requirement reads
				// count[0]. A single unmet requirement makes the whole check false.
				if (gemInfo.count [awakeData.Grade -1] < awakeData.Amount) 
				{
					return false;
				}
			}
			
			return true;
		}
	}

	public bool IS_NAMED 
	{
		get {
			return proto.IS_NAMED;
		}
	}

	public PARTY_TYPE PartyType 
	{
		get {
			return UserDataManager.Instance ().GetHeroParty (this);
		}
	}

	/// <summary>
	/// Levels up while the total covers MAX_EXP, re-reading MAX_EXP each time because it depends on
	/// level. Example: exp 80 plus 50 with MAX_EXP 100 gains one level and keeps 30, stopping if
	/// the next MAX_EXP exceeds 30. Reaching MAX_LEVEL sets exp to 0 and discards the rest; at the
	/// cap, nothing changes.
	/// </summary>
	public void PushExp(int exp)
	{
		if (LEVEL >= MAX_LEVEL) {
			return;
		}

		int nowExp = this.exp + exp;
		
		while (nowExp >= MAX_EXP) {
			nowExp -= MAX_EXP;
			++level;

			if (LEVEL >= MAX_LEVEL) {
				nowExp = 0;
				break;
			}
		}

		this.exp = nowExp;
	}

	/// <summary>
	/// Memo for GetStat: star, vnum and level key stat_info, trans_vnum and trans_level key
	/// trans_info, and item_sets keys set_info.
	/// </summary>
	protected class CachedStatInfo
	{
		public CharacterStatInfo stat_info;
		public CHeroTranscendenceData[] trans_info;
		public CSDataLibrary.CItemSetInfo[] set_info;
		public int star;
		public int vnum;
		public int level;
		public int trans_level;
		public int trans_vnum;
		public CSDataLibrary.ITEM_SET[] item_sets;
	}
}
