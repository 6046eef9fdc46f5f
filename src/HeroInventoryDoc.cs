/*
 * Holds the hero slots behind a scrolling grid, built from character or friend records and ordered
 * by a sort choice saved in player preferences. Initialize copies the records into an object
 * array. InitializeSlots then reads the saved sort and order, applies the grid preset, and
 * rebuilds the slots with party, arena-defence, lock and leader flags. After syncing the sort
 * controls, it sorts the list or clears the view. heroInfos keeps display order, and heroInfosDict
 * maps each key to the same slot objects, so a flag set through either is seen by both. The sort
 * menu and order toggle save a new choice, call InitializeSlots with null records to re-sort the
 * existing list, and send OnRefreshHeroes to the listed notifiers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
public class HeroInventoryDoc : MonoBehaviour 
{	
	/// <summary>
	/// Members are stored by name under "HeroSortType" and read back with Enum.Parse. They are also
	/// joined into "Text_HeroSort_" label keys, so renaming one breaks saved values and label
	/// lookups.
	/// </summary>
	public enum SortType
	{
		DEFAULT = 0,
		ATK,
		HP,
		DEF,
		LATEST,
		GRADE,
		PROP,
		JOB,		
		KIND
	}

	/// <summary>
	/// Every comparer puts larger values first, so DESCENDING is the sort's natural result.
	/// ASCENDING is produced by reversing the sorted list afterwards.
	/// </summary>
	public enum OrderType
	{
		ASCENDING,
		DESCENDING
	}

	/// <summary>
	/// One grid layout preset. width and height become the cell size, columns becomes maxPerLine,
	/// and the offsets become the grid's local x and y.
	/// </summary>
	[System.Serializable]
	public struct CellWidthHeight
	{
		public int width;
		public int height;
		public int columns;
		public int offset_x;
		public int offset_y;
	}

	/// <summary>
	/// Wraps one record together with the per-slot UI flags. The record can be a
	/// CharacterInformation, a CharacterInformationScenario or a FriendInformation.
	/// </summary>
	public class HeroSlotInfo
	{
		public enum SelectType
		{
			NONE,
			SELECT_MAIN,
			SELECT_SUB,
		}

		public enum HeroType
		{
			NONE = 0,
			MY_CHARACTER,
			FRIEND,
			SCENARIO
		}

		/// <summary>
		/// Typed as object so a single slot class can hold any of the three record kinds; the
		/// properties below test the runtime type.
		/// </summary>
		public object heroInfo;
		public bool bDefenceJoin;
		public bool bDisabled;
		public bool bBanned;
		public bool bJoined;
		public bool bLocked;
		public bool alwaysUseForGuild;
		public bool bRepresentative;
		public SelectType selectType;

		public HeroSlotInfo(object info)	
		{
			this.heroInfo = info;
			this.bDefenceJoin = false;
			this.bDisabled = false;
			this.bBanned = false;
			this.bJoined = false;
			this.bLocked = false;
			this.alwaysUseForGuild = false;
			this.bRepresentative = false;
			this.selectType = SelectType.NONE;
		}

		public bool IsScenario
		{
			get { return heroInfo is CharacterInformationScenario; }
		}

		public bool IsFriend
		{
			get { return heroInfo is FriendInformation; }
		}

		/// <summary>
		/// For a friend this yields the friend's leader character, and for a scenario or plain
		/// character it yields the record itself. Any other object type gives null through the as
		/// casts.
		/// </summary>
		public CharacterInformation CHARINFO
		{
			get
			{
				if (IsFriend)
				{
					return FRIENDINFO.leaderInfo;
				}
				else
				{
					if(IsScenario)
						return heroInfo as CharacterInformationScenario;

					return heroInfo as CharacterInformation;
				}
			}
		}

		public FriendInformation FRIENDINFO
		{
			get { return heroInfo as FriendInformation; }
		}

		/// <summary>
		/// Friends are keyed by nfguid and everyone else by character id. A scenario hero gets its
		/// plain id here, not the negated key used in heroInfosDict.
		/// </summary>
		public long KEY_UID
		{
			get
			{
				if (IsFriend)
				{
					return FRIENDINFO.nfguid;
				}
				else
				{
					return CHARINFO.id;
				}
			}
		}
	}

	/// <summary>
	/// Dereferenced without a null check in InitializeSlots, so a view must be assigned before
	/// slots are initialized.
	/// </summary>
	public HeroInventoryView	view;
	public GameObject			sortMenu;
	public UILabel				sortMenuLabel;
	public UIToggle				orderToggle;
	protected bool				isInventory;
	
	public int					width;
	public int					height;
	public int					cols;
	public SortType 			sortType = SortType.DEFAULT;
	public OrderType			orderType = OrderType.DESCENDING;
	/// <summary>
	/// Each non-null object here receives OnRefreshHeroes after the sort menu or order toggle
	/// re-sorts the list.
	/// </summary>
	public GameObject[]			refreshNorifiers = null;
	public bool					bSortAsc = true;
	/// <summary>
	/// Layout presets; selected_grid indexes into this array inside ApplyGrid.
	/// </summary>
	public CellWidthHeight[]	cellSizes;

	/// <summary>
	/// Display order of the slots. ApplySort reorders this list, and the view is indexed by
	/// position in it.
	/// </summary>
	public List<HeroSlotInfo>				heroInfos = new List<HeroSlotInfo>();
	/// <summary>
	/// Holds the same slot objects as heroInfos. Friends are keyed by nfguid, scenario heroes by
	/// their negated id, and other characters by their id, so a scenario hero with id 7 uses key -7
	/// and does not collide with a normal hero 7.
	/// </summary>
	protected Dictionary<long, HeroSlotInfo> heroInfosDict = new Dictionary<long, HeroSlotInfo>();
	public int COUNT { get { return heroInfos.Count; } }

	/// <summary>
	/// An index at or past the end returns null, but a negative index still reaches the list
	/// indexer and throws.
	/// </summary>
	public CharacterInformation GetHeroInfo(int idx)
	{
		if (idx >= heroInfos.Count)
		{
			return null;
		}

		return heroInfos[idx].CHARINFO;
	}

	/// <summary>
	/// Makes two passes, first counting and then filling, so the array has exactly the needed
	/// length. Keys come out in display order, and an empty array is returned when no slot is
	/// disabled.
	/// </summary>
	public long[] GetDisableHeroUIDs()
	{
		int nNumDisabled = 0;
		for (int i = 0; i < heroInfos.Count; i++)
		{
			if (heroInfos[i].bDisabled)
			{
				nNumDisabled++;
			}
		}

		long[] disableUIDs = new long[nNumDisabled];
		int iIdx = 0;
		for (int i = 0; i < heroInfos.Count; i++)
		{
			if (heroInfos[i].bDisabled)
			{
				disableUIDs[iIdx++] = heroInfos[i].KEY_UID;
			}
		}

		return disableUIDs;
	}

	protected int selected_grid = 0;
	/// <summary>
	/// Only the upper bound is clamped: with three presets, setting 5 stores 2. Setting this does
	/// not relayout the grid; ApplyGrid must be called afterwards.
	/// </summary>
	public int SELECTED_GRID
	{
		get
		{
			return this.selected_grid;
		}
		set
		{
			if (this.selected_grid == value)
			{
				return;
			}
			if (cellSizes == null || cellSizes.Length == 0)
			{
				this.selected_grid = 0;
				return;
			}
			this.selected_grid = Mathf.Min(cellSizes.Length-1, value);
		}
	}
	
	/// <summary>
	/// Sizes the grid from the selected preset and then resets the scroll view unless
	/// bFixedScrollView is set.
	/// </summary>
	public void ApplyGrid(bool bFixedScrollView=false)
	{
		if (view != null && cellSizes != null && cellSizes.Length > 0)
		{
			CellWidthHeight	size	= cellSizes[selected_grid];
			// Only width, height and column count are compared, so a preset that differs only in
			// offset changes nothing here. This return leaves the whole method, so the scroll-view
			// reset below is skipped too.
			if (view.grid.cellWidth == size.width && view.grid.cellHeight == size.height && view.grid.maxPerLine == size.columns)
			{
				return;
			}

			view.grid.transform.localPosition = new Vector3(size.offset_x, size.offset_y, view.grid.transform.localPosition.z);
			view.grid.cellWidth = size.width;
			view.grid.cellHeight = size.height;
			view.grid.maxPerLine = size.columns;
			// Clears the view after the layout changes, before the grid position is reset.
			view.Clear(true);
			view.grid.ResetPosition();
		}
		
		if (view != null && !bFixedScrollView && view.ScrollView)
		{
			view.ScrollView.ResetPosition();
		}
	}

	/// <summary>
	/// The two typed overloads give callers a concrete array type and pass through to the generic
	/// helper.
	/// </summary>
	public void Initialize( CharacterInformation[] infos, bool bInventory = false, bool bFixedScrollView=false)
	{
		Initialize<CharacterInformation>(infos, bInventory, bFixedScrollView);
	}

	public void Initialize(FriendInformation[] infos, bool bInventory = false, bool bFixedScrollView = false)
	{
		Initialize<FriendInformation>(infos, bInventory, bFixedScrollView);
	}
	
    /// <summary>
    /// Matches on CHARINFO.id, so a friend slot matches by its leader's character id rather than by
    /// nfguid. Returns -1 when nothing matches.
    /// </summary>
    public int FindIndex(long UID)
    {
        return heroInfos.FindIndex(v => v.CHARINFO.id == UID);
    }

	/// <summary>
	/// Copies the typed array into an object array for InitializeSlots. A null array throws at
	/// infos.Length, so re-sorting without new records goes through InitializeSlots(null, ...)
	/// instead.
	/// </summary>
	protected void Initialize<T>(T[] infos, bool bInventory = false, bool bFixedScrollView=false) where T : class
	{
		List<object> copyList = new List<object>(infos.Length);
		copyList.AddRange(infos);
		InitializeSlots(copyList.ToArray(), bInventory, bFixedScrollView);
	}

	/// <summary>
	/// Rebuilds both collections from scratch. It first gathers every uid placed in any party, then
	/// the uids placed in arena-defence parties, and finally wraps each record and flags it against
	/// those sets.
	/// </summary>
	protected void BuildCharacerInformation(object[] infos)
	{
		int infos_length = infos.Length;
		heroInfos.Clear();
		heroInfosDict.Clear();
		// Slot whose character id equals this value is marked as the representative below.
		long leaderUID = UserDataManager.Instance().userinfo.leaderHeroID;
		HashSet<long> alreadJoinedHeroIndices = new HashSet<long>();
		HashSet<long> alreadJoinedArenaHeroIndices = new HashSet<long>();
        // partyInfo is keyed by party type; each entry holds parties whose eight slot fields carry
        // hero uids.
        foreach (var pair in UserDataManager.Instance().partyInfo)
        {
            if (pair.Value == null)
                continue;

            foreach (var pair2 in pair.Value)
            {
                long[] slots = { pair2.Value.slot0, pair2.Value.slot1, pair2.Value.slot2, pair2.Value.slot3, pair2.Value.slot4, pair2.Value.slot5, pair2.Value.slot6, pair2.Value.slot7 };
                for (int i = 0; i < slots.Length; ++i)
                {
                    long uid = slots[i];
                    // A zero uid marks an empty party slot and is never collected.
                    if (uid == 0)
                        continue;
					if (!alreadJoinedHeroIndices.Contains(uid))
					{
						alreadJoinedHeroIndices.Add(uid);
					}
				}
            }
        }

		foreach (var pair in UserDataManager.Instance().partyInfo)
		{
			if (pair.Value == null)
				continue;

			foreach (var pair2 in pair.Value)
			{
				long[] slots = { pair2.Value.slot0, pair2.Value.slot1, pair2.Value.slot2, pair2.Value.slot3, pair2.Value.slot4, pair2.Value.slot5, pair2.Value.slot6, pair2.Value.slot7 };
				// Only the guild arena and arena defence party types feed the defence-join set.
				if (pair.Key == PARTY_TYPE.GUILD_ARENA_DEFENCE ||
				   	pair.Key == PARTY_TYPE.ARENA_DEFENCE)
				{
					for (int i = 0; i < slots.Length; ++i)
					{
						long uid = slots[i];
						if (uid == 0)
							continue;
						if (!alreadJoinedArenaHeroIndices.Contains(uid))
						{
							alreadJoinedArenaHeroIndices.Add(uid);
						}
					}
				}
			}
		}

		for (int i = 0; i < infos_length; ++i)
		{
			HeroSlotInfo slotInfo = new HeroSlotInfo(infos[i]);
			heroInfos.Add(slotInfo);
			// Dictionary.Add throws on a duplicate key, so two records that map to the same key
			// (for example two copies of one character id) make the rebuild fail partway.
			if (slotInfo.IsFriend)
			{
				heroInfosDict.Add(slotInfo.FRIENDINFO.nfguid, slotInfo);
			}
			else
			{
				if(slotInfo.IsScenario)
					heroInfosDict.Add(-slotInfo.CHARINFO.id, slotInfo);
				else
					heroInfosDict.Add(slotInfo.CHARINFO.id, slotInfo);
			}

			// All three flags are read through CHARINFO, so for a friend slot the leader's
			// character id is what gets looked up in the party sets.
			slotInfo.bDefenceJoin = alreadJoinedArenaHeroIndices.Contains(slotInfo.CHARINFO.id);
			slotInfo.bJoined = alreadJoinedHeroIndices.Contains(slotInfo.CHARINFO.id);
			slotInfo.bLocked = slotInfo.CHARINFO.is_lock;
			// leaderUID로 bRepresentative 설정
			if(leaderUID == slotInfo.CHARINFO.id)
				slotInfo.bRepresentative = true;
		}
	}

	/// <summary>
	/// With non-null infos it lays out the grid, rebuilds the slots and syncs the sort controls.
	/// With null it only reloads the saved sort and order and re-sorts the current list.
	/// </summary>
	protected void InitializeSlots( object[] infos, bool bInventory, bool bFixedScrollView)
	{
		isInventory		= bInventory;
		// Enum.Parse throws if the stored string is not a SortType member name; the same holds for
		// OrderType below.
		if (PlayerPrefsScript.HasKey("HeroSortType"))
			sortType = (SortType)Enum.Parse(typeof(SortType), PlayerPrefsScript.GetString("HeroSortType"));
		else
			sortType = SortType.DEFAULT;

		if (PlayerPrefsScript.HasKey("HeroOrderType"))
			orderType = (OrderType)Enum.Parse(typeof(OrderType), PlayerPrefsScript.GetString("HeroOrderType"));
		else
			orderType = OrderType.DESCENDING;

		// The tutorial always forces newest-id sorting reversed, which puts the lowest ids first.
		// This overrides the saved choice without changing the stored preference.
		if (TutorialScript.IsPlayingTutorial)
		{
			sortType	= SortType.LATEST;
			orderType	= OrderType.ASCENDING;
		}
		
		if (infos != null)
		{
			ApplyGrid(bFixedScrollView);
			BuildCharacerInformation(infos);
			Initialize_HeroSort();
		}

		// In sell mode the view is cleared and the list is left in its current order; otherwise it
		// is sorted, which also clears the view.
		if (view.SelectSellMode)
		{
			view.Clear();
		}
		else
		{
			ApplySort();
		}
	}
	
	/// <summary>
	/// Shows the saved choice on the sort label and the order toggle. The toggle's GameObject must
	/// carry a UILabel, because GetComponent is dereferenced directly.
	/// </summary>
	public void Initialize_HeroSort()
	{
		if (sortMenuLabel != null)
		{
			if(PlayerPrefsScript.HasKey("HeroSortType"))
				sortMenuLabel.text = Localization.Get("Text_HeroSort_" + PlayerPrefsScript.GetString("HeroSortType"));
			else
				sortMenuLabel.text = Localization.Get("Text_HeroSort_DEFAULT");
		}

		if (orderToggle != null)
		{
			if (PlayerPrefsScript.HasKey("HeroOrderType"))
			{
				// ASCENDING maps to toggle off with the label shown, and anything else to toggle
				// on with the label hidden. OnOrderSort uses the same mapping.
				if (string.Equals(PlayerPrefsScript.GetString("HeroOrderType"), "ASCENDING"))
				{
					orderToggle.value = false;
					orderToggle.gameObject.GetComponent<UILabel>().enabled = true;
				}
				else
				{
					orderToggle.value = true;
					orderToggle.gameObject.GetComponent<UILabel>().enabled = false;
				}
			}
			else
			{
				orderToggle.value = true;
				orderToggle.gameObject.GetComponent<UILabel>().enabled = false;
			}
		}
	}

	public void Clear()
	{
		heroInfos.Clear();
		heroInfosDict.Clear();
		if (view != null)
		{
			view.Clear();
		}
	}
	
	public void ClearSelectedInfo()
	{
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			slotInfo.selectType	= HeroSlotInfo.SelectType.NONE;
		}
	}

	/// <summary>
	/// The bScenario flag negates the uid to match the scenario key form. With bFusionSelected it
	/// tests for SELECT_SUB, otherwise for SELECT_MAIN, and a missing key yields false.
	/// </summary>
	public bool IsSelectedHero(long heroUID, bool bFusionSelected = false, bool bFriend = false, bool bScenario = false)
	{
		heroUID = bScenario == true ? -1 * heroUID : heroUID;
		if (heroInfosDict.ContainsKey(heroUID))
		{
			HeroSlotInfo.SelectType select = heroInfosDict[heroUID].selectType;
			if (bFusionSelected)
				return (select == HeroSlotInfo.SelectType.SELECT_SUB);
			else
				return (select == HeroSlotInfo.SelectType.SELECT_MAIN);
		}

		return false;
	}

	/// <summary>
	/// Deselecting always resets to NONE. Selecting gives SELECT_SUB when bFusion is set and
	/// SELECT_MAIN otherwise, and unknown keys are ignored.
	/// </summary>
	public void SetSelectHeroStatus(long heroUID, bool bSelect = false, bool bFusion = false, bool bFriend = false, bool bScenario = false)
	{
		heroUID = bScenario == true ? -1 * heroUID : heroUID;
		if (heroInfosDict.ContainsKey(heroUID))
		{
			HeroSlotInfo.SelectType select = HeroSlotInfo.SelectType.NONE;
			if (bSelect)
			{
				if (bFusion)
					select = HeroSlotInfo.SelectType.SELECT_SUB;
				else
					select = HeroSlotInfo.SelectType.SELECT_MAIN;
			}
			heroInfosDict[heroUID].selectType = select;
		}
	}

	/// <summary>
	/// Ranks jobs from Healer (1) up to Exp (7); any other job scores 0.
	/// </summary>
	protected int GetScoreForTutorial(CSDataLibrary.JOB_TYPE job)
	{
		switch (job)
		{
			case CSDataLibrary.JOB_TYPE.Healer:
				return 1;
			case CSDataLibrary.JOB_TYPE.Support:
				return 2;
			case CSDataLibrary.JOB_TYPE.Ranged:
				return 3;
			case CSDataLibrary.JOB_TYPE.Melee:
				return 4;
			case CSDataLibrary.JOB_TYPE.Tanker:
				return 5;
			case CSDataLibrary.JOB_TYPE.Max:
				return 6;
			case CSDataLibrary.JOB_TYPE.Exp:
				return 7;
		}
		return 0;
	}

	/// <summary>
	/// Slots in any party sort ahead of slots in none, and two slots with the same join state
	/// compare equal.
	/// </summary>
	protected int CompareForPartyDeck(HeroSlotInfo a, HeroSlotInfo b)
	{
		if (a.bJoined == true && b.bJoined == false)
		{
			return -1;
		}
		else if(a.bJoined == false && b.bJoined == true)
		{
			return 1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// This comparer and those after it return -1 when a has the larger value, so List.Sort places
	/// the larger value first.
	/// </summary>
	protected int	CompareForTranslevel(CharacterInformation a, CharacterInformation b)
	{
		if (a.trans_level > b.trans_level)
			return -1;
		else if (a.trans_level < b.trans_level)
			return 1;

		return 0;
	}
	
	protected int	CompareForLevel(CharacterInformation a, CharacterInformation b)
	{
		if (a.level > b.level)
			return -1;
		else if (a.level < b.level)
			return 1;

		return 0;
	}
	
	protected int	CompareForStar(CharacterInformation a, CharacterInformation b)
	{
		if (a.star_rate > b.star_rate)
			return -1;
		else if (a.star_rate < b.star_rate)
			return 1;

		return 0;
	}

	protected int CompareForOrginStar(CharacterInformation a, CharacterInformation b)
	{
		if(a.proto.StartStarRate > b.proto.StartStarRate)
			return -1;
		else if(a.proto.StartStarRate < b.proto.StartStarRate)
			return 1;

		return 0;
	}

	/// <summary>
	/// Compares the ATK value from each character's STAT; the HP and DEF comparers below follow the
	/// same pattern.
	/// </summary>
	protected int	CompareForATK(CharacterInformation a, CharacterInformation b)
	{
		CharacterStatInfo	A = a.STAT;
		CharacterStatInfo	B = b.STAT;
		if (A.ATK > B.ATK)
			return -1;
		else if (A.ATK < B.ATK)
			return 1;
		
		return 0;
	}
	
	protected int	CompareForHP(CharacterInformation a, CharacterInformation b)
	{
		CharacterStatInfo	A = a.STAT;
		CharacterStatInfo	B = b.STAT;
		if (A.HP > B.HP)
			return -1;
		else if (A.HP < B.HP)
			return 1;

		return 0;
	}
	
	protected int	CompareForDEF(CharacterInformation a, CharacterInformation b)
	{
		CharacterStatInfo	A = a.STAT;
		CharacterStatInfo	B = b.STAT;
		if (A.DEF > B.DEF)
			return -1;
		else if (A.DEF < B.DEF)
			return 1;

		return 0;
	}

	/// <summary>
	/// A higher id sorts first, and because ids differ per character it ends every tie-break chain.
	/// </summary>
	protected int CompareForLatestHero(CharacterInformation a, CharacterInformation b)
	{
		if (a.id > b.id)
			return -1;
		else if (a.id < b.id)
			return 1;

		return 0;
	}

	protected int CompareForKindHero(CharacterInformation a, CharacterInformation b)
	{
		if(a.vnum > b.vnum)
			return -1;
		else if(a.vnum < b.vnum)
			return 1;

		return 0;
	}
	
	protected int CompareForProp(CharacterInformation a, CharacterInformation b)
	{
		int aProb = GetScoreForProp(a.proto.Prop);
		int bProb = GetScoreForProp(b.proto.Prop);
		
		if (aProb > bProb)
			return -1;
		else if (aProb < bProb)
			return 1;
		
		return 0;
	}

	/// <summary>
	/// Forest scores 5 down to Dark at 1, and any other property scores 0, so descending order
	/// lists Forest first and unlisted properties last.
	/// </summary>
	protected int GetScoreForProp(CSDataLibrary.PROPERTY_TYPE prop)
	{
		switch (prop)
		{
			case CSDataLibrary.PROPERTY_TYPE.Forest:
				return 5;
			case CSDataLibrary.PROPERTY_TYPE.Water:
				return 4;
			case CSDataLibrary.PROPERTY_TYPE.Fire:
				return 3;
			case CSDataLibrary.PROPERTY_TYPE.Light:
				return 2;
			case CSDataLibrary.PROPERTY_TYPE.Dark:
				return 1;
		}
		return 0;
	}
	
	protected int CompareForJob(CharacterInformation a, CharacterInformation b)
	{
		int aJob = GetScoreForJob(a.proto.Job);
		int bJob = GetScoreForJob(b.proto.Job);
		
		if (aJob > bJob)
			return -1;
		else if (aJob < bJob)
			return 1;
		
		return 0;
	}
	
	/// <summary>
	/// Tanker scores 5 down to Support at 1, and any other job scores 0.
	/// </summary>
	protected int GetScoreForJob(CSDataLibrary.JOB_TYPE job)
	{
		switch (job)
		{
			case CSDataLibrary.JOB_TYPE.Tanker:
				return 5;
			case CSDataLibrary.JOB_TYPE.Melee:
				return 4;
			case CSDataLibrary.JOB_TYPE.Ranged:
				return 3;
			case CSDataLibrary.JOB_TYPE.Healer:
				return 2;
			case CSDataLibrary.JOB_TYPE.Support:
				return 1;
		}
		return 0;
	}

	/// <summary>
	/// Sorts the slots in place by the current sortType, then reverses the list for ascending
	/// order. For example, under GRADE a 5-star hero precedes a 4-star one, and reversal for
	/// ASCENDING swaps them.
	/// </summary>
	protected void ApplySort()
	{
		heroInfos.Sort((HeroSlotInfo aObj, HeroSlotInfo bObj)=> 
		{
			CharacterInformation a = aObj.CHARINFO;
			CharacterInformation b = bObj.CHARINFO;

			// A slot without a character record compares equal to everything, so its final
			// position is not defined by these rules.
			if(a == null || b == null)
				return 0;

			// Scenario heroes come before all others before any key is applied, which after an
			// ascending reversal puts them last.
			bool isaScenario = a is CharacterInformationScenario;
			bool isbScenario = b is CharacterInformationScenario;
			if(isaScenario && !isbScenario)
				return -1;
			else if(!isaScenario && isbScenario)
				return 1;

			switch (sortType)
			{
				case SortType.DEFAULT:
					{
						// DEFAULT puts party members first, then orders by star, trans level,
						// level, ATK and finally id.
						int cmp = CompareForPartyDeck(aObj, bObj);
						if (cmp != 0) return cmp;
						
						cmp = CompareForStar(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.ATK:
					{
						int cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.HP:
					{
						int cmp = CompareForHP(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.DEF:
					{
						int cmp = CompareForDEF(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.LATEST:
					{
						return CompareForLatestHero(a, b);
					}
				case SortType.GRADE:
					{
						int cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.PROP:
					{
						int cmp = CompareForProp(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				// KIND groups heroes by base star rate and then by vnum before the property and
				// stat keys.
				case SortType.KIND:
					{
						int cmp = CompareForOrginStar(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForKindHero(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForProp(a, b);
						if(cmp != 0) return cmp;
						
						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;

						cmp = CompareForATK(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForHP(a, b);
						if (cmp != 0) return cmp;

						cmp = CompareForDEF(a, b);
						if (cmp != 0) return cmp;

						return CompareForLatestHero(a, b);
					}
				case SortType.JOB:
					{
						int cmp = CompareForJob(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForProp(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				default:
					break;
			}
			return 0;
		});

		// The reversal also flips the scenario-first grouping and the id tie-break.
		if (orderType == OrderType.ASCENDING)
		{
			heroInfos.Reverse();
		}
		
		if (view != null)
		{
			view.Clear();
		}
	}

	/// <summary>
	/// Sorts a caller's list in place with the same rules and the current sortType and orderType,
	/// without touching heroInfos or the view. Party membership is recomputed from partyInfo
	/// because plain records carry no join flag.
	/// </summary>
	public void ApplySort(List<CharacterInformation> heroList)
	{
		HashSet<long> alreadJoinedHeroIndices = new HashSet<long>();
		HashSet<long> alreadJoinedArenaHeroIndices = new HashSet<long>();
		foreach (var pair in UserDataManager.Instance().partyInfo)
		{
			if (pair.Value == null)
				continue;

			foreach (var pair2 in pair.Value)
			{
				long[] slots = { pair2.Value.slot0, pair2.Value.slot1, pair2.Value.slot2, pair2.Value.slot3, pair2.Value.slot4, pair2.Value.slot5, pair2.Value.slot6, pair2.Value.slot7 };
				for (int i = 0; i < slots.Length; ++i)
				{
					long uid = slots[i];
					if (uid == 0)
						continue;
					if (!alreadJoinedHeroIndices.Contains(uid))
					{
						alreadJoinedHeroIndices.Add(uid);
					}
				}
				if (pair.Key == PARTY_TYPE.GUILD_ARENA_DEFENCE ||
					pair.Key == PARTY_TYPE.ARENA_DEFENCE)
				{
					for (int i = 0; i < slots.Length; ++i)
					{
						long uid = slots[i];
						if (uid == 0)
							continue;
						if (!alreadJoinedArenaHeroIndices.Contains(uid))
						{
							alreadJoinedArenaHeroIndices.Add(uid);
						}
					}
				}
			}
		}

		heroList.Sort((CharacterInformation a, CharacterInformation b) =>
		{
			if(a == null || b == null)
				return 0;

			bool isaScenario = a is CharacterInformationScenario;
			bool isbScenario = b is CharacterInformationScenario;
			if(isaScenario && !isbScenario)
				return -1;
			else if(!isaScenario && isbScenario)
				return 1;

			switch (sortType)
			{
				case SortType.DEFAULT:
					{
						// Temporary slots exist only to reuse CompareForPartyDeck. They are
						// created on every DEFAULT comparison, so each party lookup repeats per
						// comparison.
						HeroSlotInfo ao = new HeroSlotInfo(a);
						ao.bJoined = alreadJoinedHeroIndices.Contains(a.id);
						HeroSlotInfo bo = new HeroSlotInfo(b);
						bo.bJoined = alreadJoinedHeroIndices.Contains(b.id);
						int cmp = CompareForPartyDeck(ao, bo);
						if (cmp != 0) return cmp;
						
						cmp = CompareForStar(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.ATK:
					{
						int cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.HP:
					{
						int cmp = CompareForHP(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.DEF:
					{
						int cmp = CompareForDEF(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.LATEST:
					{
						return CompareForLatestHero(a, b);
					}
				case SortType.GRADE:
					{
						int cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.PROP:
					{
						int cmp = CompareForProp(a, b);
						if (cmp != 0) return cmp;

						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForATK(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				case SortType.KIND:
					{
						int cmp = CompareForOrginStar(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForKindHero(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForProp(a, b);
						if(cmp != 0) return cmp;
						
						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;

						cmp = CompareForATK(a, b);
						if(cmp != 0) return cmp;

						cmp = CompareForHP(a, b);
						if (cmp != 0) return cmp;

						cmp = CompareForDEF(a, b);
						if (cmp != 0) return cmp;

						return CompareForLatestHero(a, b);
					}
				case SortType.JOB:
					{
						int cmp = CompareForJob(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForStar(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForTranslevel(a,b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForLevel(a, b);
						if (cmp != 0) return cmp;
						
						cmp = CompareForProp(a, b);
						if (cmp != 0) return cmp;
						
						return CompareForLatestHero(a, b);
					}
				default:
					break;
			}
			return 0;
		});

		if (orderType == OrderType.ASCENDING)
		{
			heroList.Reverse();
		}
	}

	/// <summary>
	/// Returns 0 for an empty list. For a friend slot the id returned is the leader character's.
	/// </summary>
	public long GetFirstHeroId()
	{
		if(heroInfos.Count == 0)
			return 0;

		HeroSlotInfo heroInfo = heroInfos.First();
		return heroInfo.CHARINFO.id;
	}

	/// <summary>
	/// These setters expect the dictionary key form, which is nfguid for friends and the negated id
	/// for scenario heroes; unknown keys are ignored.
	/// </summary>
	public void SetDisableHero(long heroUID, bool bDisable)
	{
		if(heroInfosDict.ContainsKey(heroUID))
			heroInfosDict[heroUID].bDisabled = bDisable;
	}

	public void SetArenaJoinHeroSlot(long heroUID, bool bJoin)
	{
		if(heroInfosDict.ContainsKey(heroUID))
			heroInfosDict[heroUID].bDefenceJoin = bJoin;
	}

	public void SetJoinHeroSlot(long heroUID, bool bJoin)
	{
		if(heroInfosDict.ContainsKey(heroUID))
			heroInfosDict[heroUID].bJoined = bJoin;
	}

	public void SetLockHeroSlot(long heroUID, bool bLock)
	{
		if(heroInfosDict.ContainsKey(heroUID))
			heroInfosDict[heroUID].bLocked = bLock;
	}
	
	/// <summary>
	/// Negates the uid when bScenario is set so scenario heroes can be found by their plain id.
	/// </summary>
	public bool HasHero(long heroUID, bool bScenario = false)
	{
		heroUID = bScenario ? -1 * heroUID : heroUID;
		return heroInfosDict.ContainsKey(heroUID);
	}

	/// <summary>
	/// Sorts the caller's array in place so BinarySearch can be used on it. A null array clears
	/// every disabled flag, and for example uids {42, 7} become {7, 42} and disable the slots keyed
	/// 7 and 42.
	/// </summary>
	public void SetDisableHeroes(long[] uids)
	{
		if(uids != null)
			Array.Sort<long>(uids);
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			slotInfo.bDisabled = (uids == null) ? false : (Array.BinarySearch<long>(uids, slotInfo.KEY_UID) >= 0);
		}
	}
	
	/// <summary>
	/// Compares vnum divided by 100 with integer division, so vnum 10305 is looked up as 103. The
	/// caller's array is sorted in place, and a null array clears all flags.
	/// </summary>
	public void SetDisableHeroesByCharacter(int[] vnums)
	{
		if (vnums != null)
			Array.Sort<int>(vnums);
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			int idx = slotInfo.CHARINFO.vnum / 100;
			slotInfo.bDisabled = vnums == null ? false : (Array.BinarySearch<int>(vnums, idx) >= 0);
		}
	}

	public void ClearDisableHeroes()
	{
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			heroInfos[i].bDisabled = false;
		}
	}
	
	/// <summary>
	/// Uses the same vnum / 100 rule as SetDisableHeroesByCharacter but sets the banned flag.
	/// </summary>
	public void SetBannedHeroesByCharacter(int[] vnums)
	{
		if (vnums != null)
			Array.Sort<int>(vnums);
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			int idx = slotInfo.CHARINFO.vnum / 100;
			slotInfo.bBanned = vnums == null ? false : (Array.BinarySearch<int>(vnums, idx) >= 0);
		}
	}
	
	/// <summary>
	/// Bans every slot whose property differs from the given one, leaving only that property
	/// usable.
	/// </summary>
	public void SetBannedHeroesByProp(CSDataLibrary.PROPERTY_TYPE SelectType)
	{
		for (int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			CSDataLibrary.PROPERTY_TYPE cmp = slotInfo.CHARINFO.proto.Prop;
			slotInfo.bBanned = !(cmp == SelectType);
		}
	}

	/// <summary>
	/// Marks defence membership by KEY_UID with the same sort-then-BinarySearch approach, and a
	/// null array clears all flags.
	/// </summary>
	public void SetDefenceHeroes(long[] uids)
	{
		if (uids != null)
			Array.Sort<long>(uids);

		for(int i = 0; i < heroInfos.Count; ++i)
		{
			HeroSlotInfo slotInfo = heroInfos[i];
			slotInfo.bDefenceJoin = (uids == null) ? false : (Array.BinarySearch<long>(uids, slotInfo.KEY_UID) >= 0);
		}
	}

	public void SetAlwaysUseForGuild(long uid, bool bAlways)
	{
		if(heroInfosDict.ContainsKey(uid))
			heroInfosDict[uid].alwaysUseForGuild = bAlways;
	}

	public void SetSortMenu(bool bActive)
	{
		if (sortMenu != null)
		{
			sortMenu.SetActive(bActive);
		}
	}

	/// <summary>
	/// Flips the menu's active state; unlike SetSortMenu, this reads sortMenu without a null check.
	/// </summary>
	public void ShowSortMenu()
	{
		if (sortMenu.activeSelf == false)
		{
			SetSortMenu(true);
		}
		else
		{
			SetSortMenu(false);
		}
	}

	/// <summary>
	/// Takes the text after the first underscore of the clicked object's name, so "Sort_ATK" stores
	/// "ATK". The name needs an underscore, and that part must be a SortType name for the later
	/// Enum.Parse.
	/// </summary>
	public void SelectSortMenu(GameObject obj)
	{
		string[] SortKeyWord = obj.name.Split('_');
		PlayerPrefsScript.SetString("HeroSortType", SortKeyWord[1]);
		sortMenu.SetActive(false);

		string keyForText = "Text_HeroSort_" + SortKeyWord[1];
		sortMenuLabel.text = Localization.Get(keyForText);

		// Null records make InitializeSlots reload the new preference and re-sort the existing
		// slots before listeners are told.
		InitializeSlots(null, isInventory, true);
		SendRefreshMessage();
	}

	/// <summary>
	/// Stores the opposite of the saved order: ASCENDING becomes DESCENDING, and any other stored
	/// value becomes ASCENDING.
	/// </summary>
	public void OnOrderSort(UIToggle toggle)
	{
		if (string.Equals(PlayerPrefsScript.GetString("HeroOrderType"), "ASCENDING"))
		{
			PlayerPrefsScript.SetString("HeroOrderType", "DESCENDING");
			toggle.value = true;
			toggle.gameObject.GetComponent<UILabel>().enabled = false;
		}
		else
		{
			PlayerPrefsScript.SetString("HeroOrderType", "ASCENDING");
			toggle.value = false;
			toggle.gameObject.GetComponent<UILabel>().enabled = true;
		}

		// The new order is saved even when the list is empty, but re-sorting and notifying only
		// happen when slots exist.
		if (heroInfos.Count == 0)
		{
			return;
		}
		else
		{
			InitializeSlots(null, isInventory, true);
			SendRefreshMessage();
		}
	}

	protected void SendRefreshMessage()
	{
		if (refreshNorifiers == null)
		{
			return;
		}

		for (int i = 0; i < refreshNorifiers.Length; ++i)
		{
			GameObject notifier = refreshNorifiers[i];
			if (notifier != null)
			{
				// DontRequireReceiver lets notifiers without an OnRefreshHeroes handler be listed
				// without an error.
				notifier.SendMessage("OnRefreshHeroes", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

	/// <summary>
	/// Hides the sort menu when this component is disabled, so the menu starts closed when it is
	/// shown again.
	/// </summary>
	private void OnDisable()
	{
		SetSortMenu(false);
	}

	public bool IsLock(long uid)
	{
		if (heroInfosDict.ContainsKey(uid))
			return heroInfosDict[uid].bLocked;

		return false;
	}

	/// <summary>
	/// Finds the slot's position in display order and asks the view for the slot at that position;
	/// returns null when there is no view or no match.
	/// </summary>
	public HeroSlot GetViewSlot(long uid)
	{
		if (view != null)
		{
			int index = FindHeroInfoIdx(uid);
			if (index != -1)
			{
				return view.GetHeroSlot(index);
			}
		}

		return null;
	}
	
	public void SetRefreshHeroSlot(long uid)
    {
		if (view != null)
		{
			int index = FindHeroInfoIdx(uid);
			if (index != -1)
			{
				view.RefreshInfo(index);
			}
		}
	}

	/// <summary>
	/// Looks up the key in the dictionary, then finds that exact slot object in heroInfos by
	/// reference, which is a linear scan. Returns -1 when the key is absent.
	/// </summary>
	private int FindHeroInfoIdx(long uid)
	{
		if (heroInfosDict.ContainsKey(uid))
		{
			HeroSlotInfo hero = heroInfosDict[uid];
			return heroInfos.FindIndex(v => (v == hero));
		}

		return -1;
	}
}
