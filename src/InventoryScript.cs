using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hero and item inventory used by the fusion and hero screens. It keeps which entries are picked
/// (primary: the fusion target, sub: the materials) and redraws the matching markers.
/// </summary>
public class InventoryScript : MonoBehaviour
{
	public InventoryHeroSplitContainer heroInventory;
	public InventorySplitContainer itemInventory;

	// Hero whose equipment counts as "equipped" rather than "equipped by another hero".
	public long ownerHeroID;

	protected HashSet<long> selected = new HashSet<long>();
	protected HashSet<long> subSelected = new HashSet<long>();

	// SendMessage from the fusion screens
	public void RefreshHeroInventory(CharacterInformation[] data)
	{
		if (heroInventory == null)
			return;

		heroInventory.Initialize(data);
		heroInventory.ClearSelectedInfo();
		foreach (long uid in selected)
			heroInventory.SetSelectHeroStatus(uid, true, false);
		foreach (long uid in subSelected)
			heroInventory.SetSelectHeroStatus(uid, true, true);
	}

	// SendMessage from the fusion screens; the item pages read the markers from IsSelected.
	public void RefreshItemInventory(NewItemInformation[] data)
	{
		if (itemInventory != null)
			itemInventory.Initialize(data);
	}

	/// <summary>
	/// Entering or leaving fusion for heroes or items; the picks are kept only when asked.
	/// </summary>
	public void SetFusionMode(bool bFusion, bool bItem, bool bKeepSelected)
	{
		if (!bKeepSelected)
		{
			selected.Clear();
			subSelected.Clear();
			if (heroInventory != null)
				heroInventory.ClearSelectedInfo();
			foreach (ItemSlot slot in GetComponentsInChildren<ItemSlot>())
			{
				slot.ShowSelectMarker(0, false);
				slot.ShowSelectMarker(1, false);
			}
		}
	}

	public bool IsSelected(long uid, bool bSub = false)
	{
		return bSub ? subSelected.Contains(uid) : selected.Contains(uid);
	}

	public bool IsEquipped(long uid, bool bOther = false)
	{
		NewItemInformation item;
		if (!UserDataManager.Instance().ITEMS.TryGetValue(uid, out item) || item.equip_char_id == 0)
			return false;

		return bOther ? item.equip_char_id != ownerHeroID : item.equip_char_id == ownerHeroID;
	}

	public void SetSelectStatus(long uid, bool bSelect, bool bSub)
	{
		HashSet<long> set = bSub ? subSelected : selected;
		if (bSelect)
			set.Add(uid);
		else
			set.Remove(uid);

		if (heroInventory != null)
			heroInventory.SetSelectHeroStatus(uid, bSelect, bSub);

		foreach (ItemSlot slot in GetComponentsInChildren<ItemSlot>())
		{
			if (slot.UID == uid)
				slot.ShowSelectMarker(bSub ? 1 : 0, bSelect);
		}
	}

	public void ShowItemSelectMarker(long uid, bool bShow)
	{
		SetSelectStatus(uid, bShow, false);
	}
}
