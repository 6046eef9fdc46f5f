/*
 * Shows either equipment items or grinders as slot clones in a scrolling grid. It keeps the data
 * list, a slot lookup by id, and the sort and order choices read from PlayerPrefsScript. Each
 * Initialize overload clears both kinds of slots, loads and sorts its list, clones the matching
 * template once per entry in sorted order, then repositions the view. Selection, lookup and
 * deletion go through the id-keyed dictionaries, so the slot set changes only by rebuilding
 * through Initialize.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InventoryItemSplitContainer : MonoBehaviour
{
    public ItemSlot slotBase;
	public GrinderSlot SlotBase_Grinder;
	public HeroEquipmentScript equipScript;
    public CSUIElementViewGrid elementViewScript;
    public SortType sortType;
    public EquipSortType equipSortType;

	/// <summary>
	/// Filled only by the item Initialize and emptied by Clear; the dictionary maps each item id to
	/// its clone, and the grinder fields below work the same way for grinders.
	/// </summary>
	protected List<NewItemInformation> itemInfos = new List<NewItemInformation>();
	protected Dictionary<long, ItemSlot> itemSlots = new Dictionary<long, ItemSlot>();

    protected List<GrinderInformation> GrinderInfos = new List<GrinderInformation>();
    protected Dictionary<long, GrinderSlot> grinderSlots = new Dictionary<long, GrinderSlot>();
	/// <summary>
	/// Every comparer below ranks the "better" item first, so ASCENDING reverses that order after
	/// sorting.
	/// </summary>
	public InventoryHeroSplitContanier_Fix.OrderType orderType = InventoryHeroSplitContanier_Fix.OrderType.DESCENDING;
    public enum SortType
    {
        DEFAULT,
        STAR,
		GRADE,
		LATEST,
    }

    public enum EquipSortType
    {
        ITEM_TYPE,
        SET_TYPE,
        FUSION_TYPE,
    }

	public void Initialize(NewItemInformation[] items, bool ScrollViewFix = false)
	{
		// Clear empties itemInfos too, so a caller passing a copy of that list, as DeleteItem
		// does, still rebuilds from its own array.
		Clear();

		itemInfos.AddRange(items);

		// Sort
		if(PlayerPrefsScript.HasKey("ItemSortType"))
			sortType = (SortType)Enum.Parse(typeof(SortType), PlayerPrefsScript.GetString("ItemSortType"));
		else
			sortType = SortType.DEFAULT;

		// Like the sort key above, the order is stored as an enum member name; Enum.Parse throws
		// if the stored string matches no member, and a missing key falls back to DESCENDING.
		if(PlayerPrefsScript.HasKey("ItemOrderType"))
			orderType = (InventoryHeroSplitContanier_Fix.OrderType)Enum.Parse(typeof(InventoryHeroSplitContanier_Fix.OrderType), PlayerPrefsScript.GetString("ItemOrderType"));
		else
			orderType = InventoryHeroSplitContanier_Fix.OrderType.DESCENDING;

		// Sorting happens before cloning, so slots are created in sorted order.
		ApplySort();

        // load table
        elementViewScript.Initialize();


        if (SlotBase_Grinder != null)
            SlotBase_Grinder.gameObject.SetActive(false);
        // The template is active only during cloning and hidden after it, so it never shows as a
        // slot itself.
        slotBase.gameObject.SetActive(true);
		foreach (NewItemInformation info in itemInfos)
		{
			GameObject itemSlotClone = UtilFunctions.MakeClone(slotBase.gameObject);
			ItemSlot itemSlot = itemSlotClone.GetComponent<ItemSlot>();
            itemSlot.Initialize(info);
			// Dictionary.Add throws on a repeated id, so every item in the list needs a distinct
			// id.
			itemSlots.Add(info.id, itemSlot);
			
			if(info.is_lock)
				itemSlot.SetItemLock(true);
		}
        slotBase.gameObject.SetActive(false);
		elementViewScript.Reposition();
		// When ScrollViewFix is true the current scroll position is kept; otherwise the view
		// returns to its start.
		if(!ScrollViewFix)
		{
			elementViewScript.scrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Same flow as the item overload, using the grinder template and the separate Grinder
	/// PlayerPrefs keys.
	/// </summary>
	public void Initialize(GrinderInformation[] grinders , bool ScrollViewFix = false)
	{
		Clear();

		GrinderInfos.AddRange (grinders);

		// Sort
		if(PlayerPrefsScript.HasKey("GrinderSortType"))
			sortType = (SortType)Enum.Parse(typeof(SortType), PlayerPrefsScript.GetString("GrinderSortType"));
		else
		sortType = SortType.DEFAULT;
		
		if(PlayerPrefsScript.HasKey("GrinderOrderType"))
			orderType = (InventoryHeroSplitContanier_Fix.OrderType)Enum.Parse(typeof(InventoryHeroSplitContanier_Fix.OrderType), PlayerPrefsScript.GetString("GrinderOrderType"));
		else
			orderType = InventoryHeroSplitContanier_Fix.OrderType.DESCENDING;
		
		ApplySort_Grinder();
		
		// load table
		elementViewScript.Initialize();

        slotBase.gameObject.SetActive(false);
        // Without a grinder template the grinders are still stored and sorted, but no slots are
        // built and the view is neither repositioned nor reset.
        if (SlotBase_Grinder == null)
            return;
        SlotBase_Grinder.gameObject.SetActive(true);

        foreach (GrinderInformation info in GrinderInfos)
        {
            GameObject itemSlotClone = UtilFunctions.MakeClone(SlotBase_Grinder.gameObject);
            GrinderSlot Grinder = itemSlotClone.GetComponent<GrinderSlot>();
            Grinder.Initialize(info);
            grinderSlots.Add(info.id, Grinder);

            if (info.is_lock)
                Grinder.SetItemLock(true);
        }
		SlotBase_Grinder.gameObject.SetActive(false);
        elementViewScript.Reposition();
        if (!ScrollViewFix)
        {
            elementViewScript.scrollView.ResetPosition();
        }
    }

	/// <summary>
	/// Ids without a slot are ignored.
	/// </summary>
	public void SelectItem(long itemUID, bool bSelect)
	{
		if (itemSlots.ContainsKey(itemUID))
			itemSlots[itemUID].ShowSelectMarker(bSelect);
	}

    public void SelectGrinder(long GrinderUID, bool bSelect)
    {
        if (grinderSlots.ContainsKey(GrinderUID))
            grinderSlots[GrinderUID].ShowSelectMarker(bSelect);
    }


    public void AllSelectMarkerDelete()
    {
		foreach (KeyValuePair<long, ItemSlot> pair in itemSlots)
		{
			pair.Value.ShowSelectMarker(false);
		}

		foreach (KeyValuePair<long, GrinderSlot> pair in grinderSlots)
		{
			pair.Value.ShowSelectMarker(false);
		}
    }

	/// <summary>
	/// Removes only the first entry with that id, then rebuilds every slot; ToArray copies the list
	/// before Initialize clears itemInfos, and with no ScrollViewFix argument the scroll position
	/// resets.
	/// </summary>
	public void DeleteItem(long itemUID)
	{
		foreach (NewItemInformation info in itemInfos)
		{
			if(info.id == itemUID)
			{
				itemInfos.Remove(info);
				break;
			}
		}

		Initialize(itemInfos.ToArray());
	}

	public void Clear()
	{
		// Destroy is deferred to the end of the frame, so the slot is also deactivated to vanish
		// at once.
		foreach (KeyValuePair<long, ItemSlot> pair in itemSlots)
		{
			Destroy(pair.Value.gameObject);
			pair.Value.gameObject.SetActive(false);
		}
		itemSlots.Clear();
		itemInfos.Clear();

		foreach (KeyValuePair<long, GrinderSlot> pair in grinderSlots)
		{
			Destroy(pair.Value.gameObject);
			pair.Value.gameObject.SetActive(false);
		}
		grinderSlots.Clear();
		GrinderInfos.Clear();
	}

    /// <summary>
    /// Scores set types for sorting, higher first: SetATK scores 8 and sorts ahead of SetHP at 7;
    /// any set not listed scores 0 and falls to the end of a descending sort.
    /// </summary>
    int ScoreForSetType(CSDataLibrary.ITEM_SET setType)
    {
        switch (setType)
        {
        case CSDataLibrary.ITEM_SET.SetATK: return 8;
        case CSDataLibrary.ITEM_SET.SetHP: return 7;
        case CSDataLibrary.ITEM_SET.SetRecovery: return 6;
        case CSDataLibrary.ITEM_SET.SetSTUN: return 5;
        case CSDataLibrary.ITEM_SET.SetDEF: return 4;
        case CSDataLibrary.ITEM_SET.SetCriRate: return 3;
        case CSDataLibrary.ITEM_SET.SetIgnoreDef: return 2;
        case CSDataLibrary.ITEM_SET.SetCriDmg: return 1;
        default: return 0;
        }
    }

    /// <summary>
    /// Same scoring for item types: SWORD 6 down to RING 1, anything else 0.
    /// </summary>
    int ScoreForItemType(CSDataLibrary.ITEM_TYPE itemType)
    {
        switch (itemType)
        {
        case CSDataLibrary.ITEM_TYPE.SWORD: return 6;
        case CSDataLibrary.ITEM_TYPE.PLATE: return 5;
        case CSDataLibrary.ITEM_TYPE.ROBE: return 4;
        case CSDataLibrary.ITEM_TYPE.EARRING: return 3;
        case CSDataLibrary.ITEM_TYPE.NECKLACE: return 2;
        case CSDataLibrary.ITEM_TYPE.RING: return 1;
        default: return 0;
        }
    }

    /// <summary>
    /// Returns -1 when a has the higher score so that List.Sort places a first; each Compare method
    /// below follows the same sign rule on its own field.
    /// </summary>
    int CompareItemSet(NewItemInformation a, NewItemInformation b)
    {
        int scoreA = ScoreForSetType(a.set_type);
        int scoreB = ScoreForSetType(b.set_type);

        if (scoreA > scoreB)
            return -1;
        else if (scoreA < scoreB)
            return 1;
        return 0;
    }

    int CompareItemType(NewItemInformation a, NewItemInformation b)
    {
        int scoreA = ScoreForItemType(a.itemType);
        int scoreB = ScoreForItemType(b.itemType);

        if (scoreA > scoreB)
            return -1;
        else if (scoreA < scoreB)
            return 1;
        return 0;
    }

    int CompareGrade(NewItemInformation a, NewItemInformation b)
    {
        if (a.grade > b.grade)
            return -1;
        else if (a.grade < b.grade)
            return 1;
        return 0;
    }

    int CompareStar(NewItemInformation a, NewItemInformation b)
    {
        if (a.star_rate > b.star_rate)
            return -1;
        else if (a.star_rate < b.star_rate)
            return 1;
        return 0;
    }

    int CompareLevel(NewItemInformation a, NewItemInformation b)
    {
        if (a.level > b.level)
            return -1;
        else if (a.level < b.level)
            return 1;
        return 0;
    }

	/// <summary>
	/// Larger id sorts first; LATEST uses it as its primary key and every mode uses it as the final
	/// tie-break.
	/// </summary>
	int CompareLatest(NewItemInformation a, NewItemInformation b)
	{
		if (a.id > b.id)
			return -1;
		else if (a.id < b.id)
			return 1;
		return 0;
	}

	protected void ApplySort()
	{
		itemInfos.Sort(delegate (NewItemInformation a, NewItemInformation b) 
		{
			int _itemSet = CompareItemSet(a, b);
			int _itemType = CompareItemType(a, b);
			int _grade = CompareGrade(a, b);
			int _star = CompareStar(a, b);
			int _level = CompareLevel(a, b);
			int _latest = CompareLatest(a,b);

            switch (sortType)
            {
			// In DEFAULT, equipSortType picks the leading keys: ITEM_TYPE compares set score
			// first, SET_TYPE compares item type score first, FUSION_TYPE compares set then item
			// type; star, grade, level and id follow. Example: two SetATK swords with 5 and 4
			// stars under FUSION_TYPE tie on set and type, so the 5-star comes first before any
			// reversal.
			case SortType.DEFAULT:
				if (equipSortType == EquipSortType.ITEM_TYPE || equipSortType == EquipSortType.FUSION_TYPE)
				{
					if (_itemSet != 0) return _itemSet;
				}
				if (equipSortType == EquipSortType.SET_TYPE || equipSortType == EquipSortType.FUSION_TYPE)
				{
					if (_itemType != 0) return _itemType;
				}
				if (_star != 0) return _star;
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				return _latest;
			case SortType.STAR:
				if (_star != 0) return _star;
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				return _latest;
            case SortType.GRADE:
				if (_grade != 0) return _grade;
				if (_star != 0) return _star;
                if (_level != 0) return _level;
                return _latest;
			// LATEST goes by id first; the later keys only matter when two entries share an id.
			case SortType.LATEST:
				if (_latest != 0) return _latest;
				if (_itemType != 0) return _itemType;
				if (_star != 0) return _star;
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				return _latest;
            // Any sortType outside the enum treats every pair as equal.
            default:
                return 0;
            }
        }
        );

		// Example: with GRADE and comparers yielding grades 5,4,3, ASCENDING turns this
		// into 3,4,5.
		if(orderType == InventoryHeroSplitContanier_Fix.OrderType.ASCENDING)
			itemInfos.Reverse();
	}
	

	int CompareGrinderSet(GrinderInformation a, GrinderInformation b)
    {
        int scoreA = ScoreForSetType(a.SetType);
        int scoreB = ScoreForSetType(b.SetType);

        if (scoreA > scoreB)
            return -1;
        else if (scoreA < scoreB)
            return 1;
        return 0;
	}
	
	int CompareGrinderGrade(GrinderInformation a, GrinderInformation b)
	{
		if (a.Grade > b.Grade)
			return -1;
		else if (a.Grade < b.Grade)
			return 1;
		return 0;
	}
	
	int CompareGrinderLatest(GrinderInformation a, GrinderInformation b)
	{
		if (a.id > b.id)
			return -1;
		else if (a.id < b.id)
			return 1;
		return 0;
	}
	
	/// <summary>
	/// Only grade, id and set score are compared: DEFAULT, STAR and GRADE all order by grade, then
	/// id, then set score, while LATEST puts id before grade.
	/// </summary>
	protected void ApplySort_Grinder()
	{
		GrinderInfos.Sort(delegate (GrinderInformation a, GrinderInformation b) 
		                  {
			int _GrinderType = CompareGrinderSet(a, b);
			int _grade = CompareGrinderGrade(a, b);
			int _latest = CompareGrinderLatest(a,b);
			
			switch (sortType)
			{
			case SortType.DEFAULT:
				if (_grade != 0) return _grade;
				if (_latest != 0) return _latest;
				return _GrinderType;
			case SortType.STAR:
				if (_grade != 0) return _grade;
				if (_latest != 0) return _latest;
				return _GrinderType;
			case SortType.GRADE:
				if (_grade != 0) return _grade;
				if (_latest != 0) return _latest;
				return _GrinderType;
			case SortType.LATEST:
				if (_latest != 0) return _latest;
				if (_grade != 0) return _grade;
				return _GrinderType;
			default:
				return 0;
			}
		}
		                  );
		
		// Reversal flips the whole sorted list, so ASCENDING also reverses the id tie-breaks.
		if(orderType == InventoryHeroSplitContanier_Fix.OrderType.ASCENDING)
			GrinderInfos.Reverse();
    }

    /// <summary>
    /// Returns null when no slot has that id; the grinder lookup below behaves the same.
    /// </summary>
    public ItemSlot GetSelectedItemSlot(long id)
    {
        ItemSlot slot = null;
        if (!itemSlots.TryGetValue(id, out slot))
        {
            return null;
        }

        return slot;
    }

    public GrinderSlot GetSelectedGrinderSlot(long id)
    {
        GrinderSlot slot = null;
        if (!grinderSlots.TryGetValue(id, out slot))
        {
            return null;
        }
        return slot;
    }

    /// <summary>
    /// Checked every frame: during a tutorial the scroll view refuses drags when its content fits,
    /// otherwise dragging stays allowed.
    /// </summary>
    void Update()
    {
        if (TutorialScript.IsPlayingTutorial == true)
        {
            elementViewScript.scrollView.disableDragIfFits = true;
        }
        else
        {
            elementViewScript.scrollView.disableDragIfFits = false;
        }
    }

	/// <summary>
	/// The parameter hides the field of the same name, so this clears and fills the caller's list,
	/// not the itemInfos field. Empty slots, locked items and items with star_rate 6 are skipped,
	/// and results follow dictionary enumeration order rather than the sorted display order.
	/// </summary>
	public void TryGetItemSlotItemInformations(ref List<NewItemInformation> itemInfos)
	{
		itemInfos.Clear();

		Dictionary<long, ItemSlot>.Enumerator it = itemSlots.GetEnumerator();
		while (it.MoveNext())
		{
			KeyValuePair<long, ItemSlot> pair = it.Current;
			if(pair.Value.isEmpty)
				continue;

			if(pair.Value.CurrentInfo.is_lock)
				continue;

			if(pair.Value.CurrentInfo.star_rate == 6)
				continue;

			itemInfos.Add(pair.Value.CurrentInfo);
		}
	}
}
