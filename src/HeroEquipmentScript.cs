/*
 * Drives the hero equipment page. CurrentMode is set by the menu toggles and sale buttons, and it
 * decides what a tap on an inventory slot does in OnItem and OnGrinderSlot. A server request
 * starts only while bProcessing is false. It runs through Request, which holds that flag and a
 * loading mark until the call ends, and the lists are then rebuilt from UserDataManager. Item and
 * grinder sales share sellIds and sellPrice, which are cleared whenever a sale mode starts or the
 * page returns to the main menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;

/// <summary>
/// Equipment page of the hero inventory: the selected hero's six equipped items, the item and
/// grinder inventory, and the item sub screens (fusion, sale, grinding, option change). Inventory
/// slot taps are handled according to CurrentMode.
/// </summary>
public class HeroEquipmentScript : MonoBehaviour
{
	public enum MenuMode
	{
		ITEM,
		FUSION,
		SELL,
		GRINDER,
		GRINDER_SELL,
	}

	// 0: items, 1: fusion, 2: grinder
	public UIToggle[] mainMenuToggles;
	// Hero item slots 0 to 5: sword, plate, robe, earring, necklace, ring.
	public ItemSlot[] equipSlots;
	public ItemSlot selectedItemInfo;
	public ItemSlot materialInfo;
	public InventoryItemSplitContainer itemInventory;
	public UILabel amountLabel;
	public WarningPopupScript SaleWarningPopupScript;

	public HeroItemFusionScript itemFusionScript;
	public HeroItemSellScript itemSellScript;
	public GrinderScript grinderScript;
	public HeroEquipmentBatchSellScript batchSellScript;
	public HeroItemOptionChangeScript optionChangeScript;

	/// <summary>
	/// Read by OnItem and OnGrinderSlot on every tap, so it must be changed together with the
	/// panels it belongs to.
	/// </summary>
	public MenuMode CurrentMode = MenuMode.ITEM;

	/// <summary>
	/// Zero means no hero: OnEquip refuses to send a request, and RefreshEquipSlots finds no record
	/// and shows six empty slots.
	/// </summary>
	protected long heroId;
	/// <summary>
	/// Set only by a tap in ITEM mode and cleared by OnBackToMainMenu; fusion, equip, lock and
	/// option change all do nothing while it is null.
	/// </summary>
	protected NewItemInformation selectedItem;
	/// <summary>
	/// The last filters given to RefreshItem, reused by AccessRefreshItem and the refreshes after a
	/// request so the list keeps the view the user chose.
	/// </summary>
	protected ITEM_TYPE filterType = ITEM_TYPE.NONE;
	protected ITEM_SET filterSet = ITEM_SET.NONE;

	/// <summary>
	/// Item ids in SELL mode and grinder ids in GRINDER_SELL mode; sellPrice is always the sum of
	/// the prices of the ids in the list.
	/// </summary>
	protected List<long> sellIds = new List<long>();
	protected int sellPrice = 0;
	/// <summary>
	/// True while a request runs; the tap handlers and confirm buttons return early, so two
	/// requests never overlap.
	/// </summary>
	protected bool bProcessing = false;

	public void Initialize(long heroId)
	{
		OnHero(heroId);
		// OnBackToMainMenu also redraws the equip slots, so the hero must be set first.
		OnBackToMainMenu();
	}

	public void OnHero(long heroId)
	{
		this.heroId = heroId;
		RefreshEquipSlots();
	}

	public void RefreshEquipSlots()
	{
		CharacterInformation hero;
		if (!UserDataManager.Instance().charInfo.TryGetValue(heroId, out hero))
			hero = null;

		// Without a hero record, six zero ids give six empty slots instead of leaving stale items
		// shown.
		long[] ids = (hero != null)
			? new long[] { hero.itemSlot0, hero.itemSlot1, hero.itemSlot2, hero.itemSlot3, hero.itemSlot4, hero.itemSlot5 }
			: new long[6];

		// Bounded by both lengths, so fewer than six slot objects in the scene does not throw.
		for (int i = 0; i < equipSlots.Length && i < ids.Length; ++i)
		{
			NewItemInformation item = null;
			// Id 0 marks an empty hero slot; an id missing from ITEMS also leaves item null,
			// because TryGetValue sets its out value to null on a miss.
			if (ids[i] != 0)
				UserDataManager.Instance().ITEMS.TryGetValue(ids[i], out item);
			equipSlots[i].Initialize(item);
		}
	}

	/// <summary>
	/// Lists the items no hero wears; NONE for type or set means any.
	/// </summary>
	public void RefreshItem(ITEM_TYPE type, ITEM_SET set, bool bFixScroll)
	{
		filterType = type;
		filterSet = set;

		// equip_char_id 0 means no hero wears the item. With type SWORD and set NONE, every
		// unequipped sword of any set is listed.
		NewItemInformation[] items = UserDataManager.Instance().ITEMS.Values.Where(info =>
			info.equip_char_id == 0 &&
			(type == ITEM_TYPE.NONE || info.itemType == type) &&
			(set == ITEM_SET.NONE || info.set_type == set)).ToArray();
		// bFixScroll is passed through so a refresh after a request can keep the scroll position.
		itemInventory.Initialize(items, bFixScroll);

		RefreshAmount();
	}

	public void AccessRefreshItem()
	{
		RefreshItem(filterType, filterSet, false);
	}

	/// <summary>
	/// Lists the grinders; NONE for the set means any.
	/// </summary>
	public void RefreshGrinder(ITEM_SET set, bool bFixScroll)
	{
		// Unlike RefreshItem, the set filter is not stored, so later refreshes of the item list do
		// not reuse it.
		GrinderInformation[] grinders = UserDataManager.Instance().GRINDERS.Values.Where(info =>
			set == ITEM_SET.NONE || info.set_type == set).ToArray();
		itemInventory.Initialize(grinders, bFixScroll);
	}

	public void RefreshAfterOptionChange(bool bEquipped)
	{
		// An equipped item appears only in the hero slots, so only those are redrawn; otherwise
		// the inventory is rebuilt and keeps its scroll position.
		if (bEquipped)
			RefreshEquipSlots();
		else
			RefreshItem(filterType, filterSet, true);
	}

	protected void RefreshAmount()
	{
		if (amountLabel == null)
			return;

		// Only unequipped items count against the slot limit: 37 free items with ITEM_SLOTS of 50
		// show "37 / 50".
		int count = UserDataManager.Instance().ITEMS.Values.Count(info => info.equip_char_id == 0);
		amountLabel.text = string.Format("{0} / {1}", count, UserDataManager.Instance().userinfo.ITEM_SLOTS);
	}

	#region Menus
	public void OnBackToMainMenu()
	{
		CurrentMode = MenuMode.ITEM;
		selectedItem = null;
		// Drops any half-made sale selection, so it cannot carry over into a later sale.
		ClearSell();

		SetActive(itemFusionScript, false);
		SetActive(itemSellScript, false);
		SetActive(grinderScript, false);
		SetActive(batchSellScript, false);
		SetActive(optionChangeScript, false);
		SetActive(selectedItemInfo, false);
		SetActive(materialInfo, false);

		// Filters go back to NONE, so the full unequipped inventory is shown.
		RefreshItem(ITEM_TYPE.NONE, ITEM_SET.NONE, false);
		RefreshEquipSlots();
	}

	public void OnItemToggle(UIToggle toggle)
	{
		// Toggles report both turning on and turning off; only the one turning on acts.
		if (toggle.value)
			OnBackToMainMenu();
	}

	public void OnFusionToggle(UIToggle toggle)
	{
		// Without a selected item, turning on the toggle leaves the mode at ITEM.
		if (!toggle.value || selectedItem == null)
			return;

		CurrentMode = MenuMode.FUSION;
		SetActive(itemFusionScript, true);
		itemFusionScript.Initialize(selectedItem);
	}

	public void OnGrinderToggle(UIToggle toggle)
	{
		if (!toggle.value)
			return;

		CurrentMode = MenuMode.GRINDER;
		// Both panels are hidden until an item is tapped, which opens the grinder panel for that
		// item.
		SetActive(selectedItemInfo, false);
		SetActive(grinderScript, false);
		RefreshItem(ITEM_TYPE.NONE, ITEM_SET.NONE, false);
	}

	public void OnSellMode()
	{
		CurrentMode = MenuMode.SELL;
		ClearSell();
		SetActive(itemSellScript, true);
		// A null item and zero totals make the sale panel start empty.
		itemSellScript.Initialize(null, 0, 0);
	}

	public void OnGrinderSellMode()
	{
		CurrentMode = MenuMode.GRINDER_SELL;
		ClearSell();
		// The inventory switches to grinders before the panel opens, since taps in this mode go to
		// OnGrinderSlot.
		RefreshGrinder(ITEM_SET.NONE, false);
		SetActive(itemSellScript, true);
		itemSellScript.Initialize_Grinder(null, 0, 0);
	}

	public void OnBatchSell()
	{
		SetActive(batchSellScript, true);
		batchSellScript.Initialize();
	}

	public void OnOptionChange()
	{
		if (selectedItem == null)
			return;

		SetActive(optionChangeScript, true);
		optionChangeScript.Initialize(selectedItem.id);
	}
	#endregion

	#region Inventory slots
	public void OnItem(ItemSlot slot)
	{
		NewItemInformation info = slot.CurrentInfo;
		// Taps on empty slots are ignored in every mode.
		if (info == null)
			return;

		switch (CurrentMode)
		{
		case MenuMode.ITEM:
			selectedItem = info;
			SetActive(selectedItemInfo, true);
			selectedItemInfo.Initialize(info);
			break;
		case MenuMode.FUSION:
			itemFusionScript.OnItem(info);
			break;
		case MenuMode.SELL:
			{
				// Tapping the same item twice adds and then removes it: with a price of 100,
				// sellPrice goes to 100 and then back to 0, and the panel gets null on the second
				// tap.
				bool bSelect = ToggleSell(info.id, info.SELL_PRICE);
				itemInventory.SelectItem(info.id, bSelect);
				itemSellScript.Initialize(bSelect ? info : null, sellPrice, sellIds.Count);
			}
			break;
		case MenuMode.GRINDER:
			SetActive(grinderScript, true);
			grinderScript.Initialize(slot);
			// After the item tap, the grinder list narrows to the item's own set.
			RefreshGrinder(info.set_type, false);
			break;
		}
	}

	public void OnGrinderSlot(GrinderSlot slot)
	{
		GrinderInformation info = slot.CurrentInfo;
		if (info == null)
			return;

		if (CurrentMode == MenuMode.GRINDER_SELL)
		{
			bool bSelect = ToggleSell(info.id, info.SellGold);
			itemInventory.SelectGrinder(info.id, bSelect);
			itemSellScript.Initialize_Grinder(bSelect ? info : null, sellPrice, sellIds.Count);
		}
		else if (CurrentMode == MenuMode.GRINDER && grinderScript != null && grinderScript.gameObject.activeSelf)
		{
			// The previous grinder is unmarked first, so only one grinder shows as selected.
			itemInventory.SelectGrinder(grinderScript.SelectedGrinderUID, false);
			grinderScript.SetGrinder(slot);
			itemInventory.SelectGrinder(info.id, true);
		}
	}

	// Puts the id into the sale, or takes it out if it is in; true when it went in.
	protected bool ToggleSell(long id, int price)
	{
		// Remove returns true when the id was present, so a second call with the same id takes it
		// out and subtracts its price: a price of 50 gives +50 and then -50.
		bool bSelect = !sellIds.Remove(id);
		if (bSelect)
			sellIds.Add(id);
		sellPrice += bSelect ? price : -price;
		return bSelect;
	}

	// An equipped item was tapped: it goes back to the inventory.
	public void OnEquipSlot(ItemSlot slot)
	{
		// An empty slot has nothing to unequip, and a running request blocks a second one.
		if (slot.CurrentInfo == null || bProcessing)
			return;

		StartCoroutine(UnequipProcess(slot.CurrentInfo.id));
	}
	#endregion

	#region Requests
	public void OnEquip()
	{
		// Equipping needs both an item and a hero; heroId 0 means no hero is set.
		if (selectedItem == null || heroId == 0 || bProcessing)
			return;

		StartCoroutine(EquipProcess(selectedItem));
	}

	// Runs the request under the loading mark; no other request starts meanwhile.
	protected IEnumerator Request(IEnumerator request)
	{
		// Set before the loading mark appears, so taps during the request are dropped.
		bProcessing = true;
		GameObject loading = UtilFunctions.GetLoadingProgress();
		// Waits until the nested request coroutine finishes before the mark is removed and the
		// flag is cleared.
		yield return StartCoroutine(request);
		loading.SendMessage("SetDestroy");
		bProcessing = false;
	}

	protected IEnumerator EquipProcess(NewItemInformation item)
	{
		// GetSlotIndex maps the item type to the hero slot the server fills.
		yield return StartCoroutine(Request(UserDataManager.Instance().EquipItemTo(heroId, item.id, GetSlotIndex(item.itemType))));

		// Resets the page: mode ITEM, no selection, and both lists redrawn.
		OnBackToMainMenu();
	}

	protected IEnumerator UnequipProcess(long itemId)
	{
		// After the request both lists change, since the item leaves the hero and joins the
		// inventory.
		yield return StartCoroutine(Request(UserDataManager.Instance().UnequipItem(itemId)));

		RefreshItem(filterType, filterSet, true);
		RefreshEquipSlots();
	}

	public void OnLock()
	{
		if (selectedItem == null || bProcessing)
			return;

		StartCoroutine(LockProcess(selectedItem));
	}

	protected IEnumerator LockProcess(NewItemInformation item)
	{
		// Sends the opposite of the item's current lock state, so each tap flips it.
		yield return StartCoroutine(Request(UserDataManager.Instance().LockItem(item.id, !item.is_lock)));

		selectedItemInfo.Initialize(item);
		RefreshItem(filterType, filterSet, true);
	}

	public void SellConfirm()
	{
		if (sellIds.Count == 0 || bProcessing)
			return;

		StartCoroutine(SellProcess());
	}

	/// <summary>
	/// The warning popup is shown when an item of four stars or more, or of level five or more, is
	/// among those sold, as in the batch sale.
	/// </summary>
	protected IEnumerator SellProcess()
	{
		// Set here rather than only in Request, so no other request can start while the warning
		// popup waits.
		bProcessing = true;

		// Ids no longer in ITEMS are skipped. An item with star_rate 4 and level 1 triggers the
		// warning, and so does one with star_rate 1 and level 5.
		bool bExpensive = sellIds.Any(id => UserDataManager.Instance().ITEMS.ContainsKey(id) &&
			(UserDataManager.Instance().ITEMS[id].star_rate >= 4 || UserDataManager.Instance().ITEMS[id].level >= 5));
		if (bExpensive)
		{
			SaleWarningPopupScript.Initialize("Text_Itme_Sell_Warning_0", sellPrice);
			// Polls once per frame until the popup leaves its Wait state.
			while (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Wait)
				yield return null;

			if (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
			{
				// On cancel Request never runs, so the flag must be cleared here or every later
				// request would stay blocked.
				bProcessing = false;
				yield break;
			}
		}

		// A copy of the ids is sent, so ClearSell in OnBackToMainMenu afterwards cannot empty the
		// list the request holds.
		yield return StartCoroutine(Request(UserDataManager.Instance().SellItem(new List<long>(sellIds))));

		OnBackToMainMenu();
	}

	public void ItemSellInfoExit()
	{
		OnBackToMainMenu();
	}

	public void SellGrinderConfirm()
	{
		if (sellIds.Count == 0 || bProcessing)
			return;

		StartCoroutine(SellGrinderProcess());
	}

	protected IEnumerator SellGrinderProcess()
	{
		yield return StartCoroutine(Request(UserDataManager.Instance().SellGrinder(new List<long>(sellIds))));

		// The page stays in GRINDER_SELL mode with an empty selection, so the user can go on
		// selling.
		ClearSell();
		RefreshGrinder(ITEM_SET.NONE, false);
		itemSellScript.Initialize_Grinder(null, 0, 0);
	}

	public void GrinderSellInfoExit()
	{
		ClearSell();
		SetActive(itemSellScript, false);
		// Returns to grinding rather than the main menu, with the item list back in place of the
		// grinders.
		CurrentMode = MenuMode.GRINDER;
		RefreshItem(ITEM_TYPE.NONE, ITEM_SET.NONE, false);
	}
	#endregion

	protected void ClearSell()
	{
		sellIds.Clear();
		sellPrice = 0;
	}

	/// <summary>
	/// Hero item slot of an item type, in the order of CharacterInformation.itemSlot0 to 5.
	/// </summary>
	protected static int GetSlotIndex(ITEM_TYPE type)
	{
		// Values follow CharacterInformation.itemSlot0 to itemSlot5; any other type gives -1.
		switch (type)
		{
		case ITEM_TYPE.SWORD: return 0;
		case ITEM_TYPE.PLATE: return 1;
		case ITEM_TYPE.ROBE: return 2;
		case ITEM_TYPE.EARRING: return 3;
		case ITEM_TYPE.NECKLACE: return 4;
		case ITEM_TYPE.RING: return 5;
		}
		return -1;
	}

	protected static void SetActive(Component target, bool bActive)
	{
		// Null-tolerant, so panels not assigned in the scene are simply skipped.
		if (target != null)
			target.gameObject.SetActive(bActive);
	}
}
