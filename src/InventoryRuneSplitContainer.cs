/*
 * Sorts a caller-supplied rune list by saved PlayerPrefsScript choices, hands it to an
 * InventoryRuneGridScript for display, and marks a target rune and any preselected runes. The list
 * is kept by reference and sorted in place, so the caller's list ends up in display order. Slot
 * clicks are forwarded to the callback passed to Initialze.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InventoryRuneSplitContainer : MonoBehaviour
{
    public InventoryRuneGridScript RuneGrid;
	private List<RuneInformation> runeList;
	private Action<RuneSlot> onSlotClicked;
	/// <summary>
	/// Defaults used until Initialze reads the saved choices.
	/// </summary>
	private SortType sortType = SortType.DEFAULT;
	private InventoryHeroSplitContanier_Fix.OrderType orderType = InventoryHeroSplitContanier_Fix.OrderType.DESCENDING;

    public enum SortType
    {
		DEFAULT,
		GRADE,
		LATEST,
    }

	public void Initialze(long targetRuneId, List<RuneInformation> runeList, List<long> selectedList, Action<RuneSlot> onSlotClicked)
	{
		this.runeList = runeList;
		this.onSlotClicked = onSlotClicked;
		
		var allRunes = UserDataManager.Instance().RUNES.Values;

		// Sort
		if (PlayerPrefsScript.HasKey("RuneSortType"))
			sortType = (SortType)Enum.Parse(typeof(SortType), PlayerPrefsScript.GetString("RuneSortType"));
		else
			sortType = SortType.DEFAULT;
		
		if (PlayerPrefsScript.HasKey("RuneOrderType"))
			orderType = (InventoryHeroSplitContanier_Fix.OrderType)Enum.Parse(typeof(InventoryHeroSplitContanier_Fix.OrderType), PlayerPrefsScript.GetString("RuneOrderType"));
		else
			orderType = InventoryHeroSplitContanier_Fix.OrderType.DESCENDING;

		// Sorting before RuneGrid.Initialize makes slot i show rune i in sorted order.
		ApplySort();

		RuneGrid.Initialize(runeList);
		// An id of 0 means no target rune; an id with no slot is ignored.
		if (targetRuneId != 0)
		{
			RuneSlot slot = RuneGrid.FindSlot(targetRuneId);
			if (slot != null)
			{
				slot.ShowSelectMarker(true);
			}
		}
		if (selectedList != null)
		{
			foreach (long selectedItemId in selectedList)
			{
				SelectItem(selectedItemId, true);
			}
		}
	}
	
	/// <summary>
	/// Compares itemType by its underlying enum value, larger first.
	/// </summary>
	int CompareType(RuneInformation a, RuneInformation b)
	{
		if (a.itemType > b.itemType)
			return -1;
		else if (a.itemType < b.itemType)
			return 1;
		return 0;
	}
	
	int CompareGrade(RuneInformation a, RuneInformation b)
	{
		if (a.grade > b.grade)
			return -1;
		else if (a.grade < b.grade)
			return 1;
		return 0;
	}
	
	int CompareLevel(RuneInformation a, RuneInformation b)
	{
		if (a.level > b.level)
			return -1;
		else if (a.level < b.level)
			return 1;
		return 0;
	}
	
	int CompareLatest(RuneInformation a, RuneInformation b)
	{
		if (a.id > b.id)
			return -1;
		else if (a.id < b.id)
			return 1;
		return 0;
	}
	
	protected void ApplySort()
	{
		runeList.Sort(delegate (RuneInformation a, RuneInformation b)
        {
			int _itemType = CompareType(a, b);
			int _grade = CompareGrade(a, b);
			int _level = CompareLevel(a, b);
			int _latest = CompareLatest(a, b);
			
			switch (sortType)
			{
			// DEFAULT and GRADE give the same order: grade, level, type, then id.
			case SortType.DEFAULT:
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				if (_itemType != 0) return _itemType;
				return _latest;
			case SortType.GRADE:
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				if (_itemType != 0) return _itemType;
				return _latest;
			case SortType.LATEST:
				// LATEST orders by id first, so the remaining keys only decide between equal ids.
				if (_latest != 0) return _latest;
				if (_itemType != 0) return _itemType;
				if (_grade != 0) return _grade;
				if (_level != 0) return _level;
				return _latest;
			default:
				return 0;
			}
		}
		);
		
		// The comparers rank larger values first, so ASCENDING reverses that result.
		if(orderType == InventoryHeroSplitContanier_Fix.OrderType.ASCENDING)
			runeList.Reverse();
	}
	
	/// <summary>
	/// Does nothing when Initialze was given a null callback or has not run.
	/// </summary>
	public void OnRuneSlotClicked(RuneSlot slot)
	{
		if (onSlotClicked != null)
		{
			onSlotClicked(slot);
		}
	}

	/// <summary>
	/// Ids without a slot in the grid are ignored.
	/// </summary>
	public void SelectItem(long runeId, bool bSelect)
	{
		RuneSlot slot = RuneGrid.FindSlot(runeId);
		if (slot != null)
		{
			slot.ShowSelectMarker(bSelect);
		}
	}
}
