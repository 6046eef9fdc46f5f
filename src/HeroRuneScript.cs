/*
 * Runs a rune management screen for one hero. It shows the hero's three equipped rune slots, a
 * page of counts per rune type, and a list of unequipped runes of one chosen type. Clicks in that
 * list are handled by the Default, Sell or Enhance mode. Initialize resets every sub-panel, loads
 * the hero, preselects a slot and restores the saved sort labels. SetHeroStat previews stats from
 * the selected equipped slot index and the rune in SelectedRuneDetail. Equipping, unequipping,
 * selling, locking, opening slots and expanding the inventory run as coroutines: they confirm
 * through message boxes, call UserDataManager, then redraw from its RUNES dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only one equipped slot and one inventory rune are selected at a time. Closing either detail
/// panel clears that half of the selection and recomputes the stat preview.
/// </summary>
public class HeroRuneScript : MonoBehaviour
{
	public RuneSlot EquippedRuneSlot0;
	public RuneSlot EquippedRuneSlot1;
	public RuneSlot EquippedRuneSlot2;
	public GameObject LockSlot1;
	public GameObject LockSlot2;
	public UILabel Slot1UnlockCondition;
	public HeroRuneStatScript Stat;
	public UIToggle[] MainMenuToggles;
	public GameObject RuneTypePage;
	public GameObject RunePage;
	public RuneSlot EquippedRuneDetail;
	public RuneSlot SelectedRuneDetail;
	public UILabel Rune1Amount;
	public UILabel Rune2Amount;
	public UILabel Rune3Amount;
	public UILabel Rune4Amount;
	public UILabel Rune5Amount;
	public UILabel Rune6Amount;
	public UILabel Rune7Amount;
	public UILabel Rune8Amount;
	public UILabel Rune9Amount;
	public UILabel Rune10Amount;
	public UILabel Rune11Amount;
	public UILabel RuneInventorySize;
	public GameObject RuneAmount;
	public WarningPopupScript SaleWarningPopupScript;
	public RuneSlot MaterialInfo;
	public HeroRuneFusionScript RuneFusionScript;
	public HeroRuneSellScript RuneSellScript;
	public HeroRuneBatchSellScript RuneBatchSellScript;
	public HeroRunePromoteScript RunePromoteScript;
	public GameObject SortMenuBtnContainer;
	public GameObject SortMenu;
	public UILabel SortMenuLabel;
	public UIToggle OrderToggle;
	/// <summary>
	/// Returns runeContainer, which stays null until Initialize has run at least once.
	/// </summary>
	public InventoryRuneSplitContainer Inventory
	{
		get
		{
			return runeContainer;
		}
	}
	public GameObject SelectedEquipBtn;
	public GameObject SelectedSaleDiabled;
	public GameObject SelectedLockState;
	public GameObject SelectedUnlockState;
	public GameObject EquippedLockState;
	public GameObject EquippedUnlockState;
	public GameObject VisitModeContainer;
	public UIWidget UserRuneUnequipWidget;
	public UIButton UserRuneUnequipBtn;
	public UIWidget UserRuneEnhanceWidget;
	public UIButton UserRuneEnhanceBtn;
	public UIWidget UserRunePromoteWidget;
	public UIButton UserRunePromoteBtn;
	public UIWidget UserRuneLockWidget;
	public UIButton UserRuneLockBtn;
	public UIWidget UserRuneUnlockWidget;
	public UIButton UserRuneUnlockBtn;
	public RuneCheatScript RuneCheat;

	/// <summary>
	/// Fetched lazily from RunePage on the first Initialize and reused afterwards.
	/// </summary>
	private InventoryRuneSplitContainer runeContainer;
	private CharacterInformation targetHero;
	/// <summary>
	/// A value of -1 means no equipped slot is chosen, and 0, 1 and 2 map to EquippedRuneSlot0, 1
	/// and 2. SetHeroStat previews a change only when this is not -1, and EquipProcess uses it as
	/// the target slot.
	/// </summary>
	private int selectedEquippedSlotIndex = -1;
	/// <summary>
	/// Holds the rune ids queued in Sell mode, in click order. The last entry decides which rune
	/// the sell panel shows.
	/// </summary>
	private List<long> runeIdListToSell = new List<long>();
	/// <summary>
	/// Decides the filter and click callback that RefreshInventory uses, and what OnBack and
	/// OnMultipleSell do.
	/// </summary>
	private HeroRuneScript.Mode currentMode;
	/// <summary>
	/// Set by SelectRuneType. It filters the Default and Sell lists, but the Enhance list ignores
	/// it.
	/// </summary>
	private CSDataLibrary.RUNE_TYPE selectedType;
	/// <summary>
	/// Running total of SELL_PRICE for the queued runes. OnRuneSlotClickedInSaleMode adjusts it on
	/// each toggle, and it is reset to 0 on entering Sell mode and after a sale.
	/// </summary>
	public int totalSellPrice;
	/// <summary>
	/// Stops ExpandRuneSlotProcess from running twice at once. Every exit path after it is set
	/// clears it again.
	/// </summary>
	private bool bExpandRuneProcessing;

	public void Initialize(long initialSelectedHeroId)
	{
		if (runeContainer == null)
		{
			runeContainer = RunePage.GetComponent<InventoryRuneSplitContainer>();
		}
		// The handler is called explicitly in both branches, so the type page is shown whether or
		// not setting the toggle value triggers it.
		if (MainMenuToggles[0].value)
		{
			OnRuneMenuToggle(MainMenuToggles[0]);
		}
		else
		{
			MainMenuToggles[0].value = true;
			OnRuneMenuToggle(MainMenuToggles[0]);
		}

		// Both detail panels are cleared and every sub-panel is hidden before the hero loads, so
		// no selection survives from an earlier visit.
		OnEquippedRuneDetailClose();
		OnSelectedRuneDetailClose();
		MaterialInfo.gameObject.SetActive(false);
		RuneFusionScript.gameObject.SetActive(false);
		RuneBatchSellScript.gameObject.SetActive(false);
		RunePromoteScript.gameObject.SetActive(false);
		RuneSellScript.gameObject.SetActive(false);

		// Must run before InitialSelectEquippedSlot, which reads targetHero's slot values.
		SetTargetHero(initialSelectedHeroId);
		InitialSelectEquippedSlot();

		currentMode = HeroRuneScript.Mode.Default;

		SetRuneInventorySize();
		// A saved sort value X becomes the label key "Text_ItemSort_X_UP". With nothing saved, the
		// DEFAULT label is used.
		if (PlayerPrefsScript.HasKey("RuneSortType"))
			SortMenuLabel.text = Localization.Get("Text_ItemSort_" + PlayerPrefsScript.GetString("RuneSortType") + "_UP");
		else
			SortMenuLabel.text = Localization.Get("Text_ItemSort_DEFAULT_UP");
		// Only a stored "ASCENDING" gives the ascending look: toggle off and label shown. Any
		// other stored value, or none, gives the descending look. This matches what OnOrderSort
		// writes.
		if (PlayerPrefsScript.HasKey("RuneOrderType"))
		{
			if (string.Equals(PlayerPrefsScript.GetString("RuneOrderType"), "ASCENDING"))
			{
				OrderToggle.value = false;
				OrderToggle.gameObject.GetComponent<UILabel>().enabled = true;
			}
			else
			{
				OrderToggle.value = true;
				OrderToggle.gameObject.GetComponent<UILabel>().enabled = false;
			}
		}
		else
		{
			OrderToggle.value = true;
			OrderToggle.gameObject.GetComponent<UILabel>().enabled = false;
		}

		//방문모드에서의 밴처 제어
		if (WorldMapScript.bVisitOtherUserMode)
		{
			// Each menu toggle is dimmed to 0.35 alpha and disabled. Null entries are skipped.
			foreach (var v in MainMenuToggles)
			{
				if (v == null)
					continue;

				var ui = v.GetComponent<UIWidget>();
				ui.alpha = 0.35f;
				v.enabled = false;
			}

			RuneTypePage.SetActive(false);

			// Each action control that is assigned is dimmed to 0.7 alpha and disabled. The null
			// checks let a scene leave any of them unset.
			if (UserRuneUnequipWidget != null)
				UserRuneUnequipWidget.alpha = 0.7f;
			if (UserRuneUnequipBtn != null)
				UserRuneUnequipBtn.enabled = false;

			if (UserRuneEnhanceWidget != null)
				UserRuneEnhanceWidget.alpha = 0.7f;
			if (UserRuneEnhanceBtn != null)
				UserRuneEnhanceBtn.enabled = false;

			if (UserRunePromoteWidget != null)
				UserRunePromoteWidget.alpha = 0.7f;
			if (UserRunePromoteBtn != null)
				UserRunePromoteBtn.enabled = false;

			if (UserRuneLockWidget != null)
				UserRuneLockWidget.alpha = 0.7f;
			if (UserRuneLockBtn != null)
				UserRuneLockBtn.enabled = false;

			if (UserRuneUnlockWidget != null)
				UserRuneUnlockWidget.alpha = 0.7f;
			if (UserRuneUnlockBtn != null)
				UserRuneUnlockBtn.enabled = false;

			if (RuneAmount != null)
				RuneAmount.SetActive(false);
		}

		// Set on both paths, so the container is shown in visit mode and hidden otherwise.
		if (VisitModeContainer != null)
			VisitModeContainer.SetActive(WorldMapScript.bVisitOtherUserMode);

		// RuneCheat is optional; the Unity object test skips it when unassigned.
		if (RuneCheat)
		{
			RuneCheat.Initalize();
		}
	}

	public void OnRuneMenuToggle(UIToggle toggle)
	{
		// Only a toggle turning on switches pages. The type page replaces the list page, and its
		// counts are refreshed first.
		if (toggle.value)
		{
			RuneTypePage.SetActive(true);
			RefreshRuneTypePage();
			RunePage.SetActive(false);
		}
	}

	public void RefreshRuneTypePage()
	{
		Dictionary<long, RuneInformation> runes = UserDataManager.Instance().RUNES;

		// Each label counts only unequipped runes (equip_char_id 0) of one type, with one pass
		// over RUNES per type. Three Rune2 runes with one equipped show "2".
		Rune1Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune1 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune2Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune2 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune3Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune3 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune4Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune4 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune5Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune5 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune6Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune6 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune7Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune7 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune8Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune8 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune9Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune9 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune10Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune10 && (v.Value.equip_char_id == 0)).Count().ToString();
		Rune11Amount.text = runes.Where(v => v.Value.itemType == CSDataLibrary.RUNE_TYPE.Rune11 && (v.Value.equip_char_id == 0)).Count().ToString();

		SetRuneInventorySize();
	}

	public void SelectRuneType(GameObject obj)
	{
		currentMode = HeroRuneScript.Mode.Default;
		// The clicked button's GameObject name must exactly match a RUNE_TYPE member, such as
		// "Rune4"; otherwise Enum.Parse throws. Choosing a type always resets the mode to Default.
		selectedType = (CSDataLibrary.RUNE_TYPE)Enum.Parse(typeof(CSDataLibrary.RUNE_TYPE), obj.name);
		RuneTypePage.SetActive(false);
		RunePage.SetActive(true);
		RefreshInventory(false);
	}

	private void SetTargetHero(long heroId)
	{
		// Indexing charInfo and RUNES throws if the hero or an equipped rune id is missing.
		targetHero = UserDataManager.Instance().charInfo[heroId];

		RuneInformation runeValue0 = null;
		RuneInformation runeValue1 = null;
		RuneInformation runeValue2 = null;

		// For slot 0, only 0 means empty. Slots 1 and 2 also treat -1 as empty, so both 0 and -1
		// leave the slot showing no rune.
		if (targetHero.runeSlot0 != 0)
		{
			runeValue0 = UserDataManager.Instance().RUNES[targetHero.runeSlot0];
		}
		if ((targetHero.runeSlot1 != 0) && (targetHero.runeSlot1 != -1))
		{
			runeValue1 = UserDataManager.Instance().RUNES[targetHero.runeSlot1];
		}
		if ((targetHero.runeSlot2 != 0) && (targetHero.runeSlot2 != -1))
		{
			runeValue2 = UserDataManager.Instance().RUNES[targetHero.runeSlot2];
		}

		EquippedRuneSlot0.Initialize(runeValue0);
		EquippedRuneSlot1.Initialize(runeValue1);
		EquippedRuneSlot2.Initialize(runeValue2);
		// The lock overlays cover the second and third slots while they are not open.
		LockSlot1.SetActive(!targetHero.IS_SECOND_RUNE_SLOT_OPEN);
		LockSlot2.SetActive(!targetHero.IS_THIRD_RUNE_SLOT_OPEN);

		SetHeroStat();
	}

	private void InitialSelectEquippedSlot()
	{
		// Selects the first empty slot, checking 0, then 1, then 2, and skipping closed slots. For
		// example, slot 0 filled, slot 1 closed and slot 2 open and empty gives index 2. If no
		// slot qualifies, the index becomes -1 and the equip button is hidden.
		if (targetHero.runeSlot0 == 0)
		{
			selectedEquippedSlotIndex = 0;
			EquippedRuneSlot0.ShowSelectMarker(true);
			EquippedRuneSlot1.ShowSelectMarker(false);
			EquippedRuneSlot2.ShowSelectMarker(false);
			SelectedEquipBtn.SetActive(true);
		}
		else if (targetHero.IS_SECOND_RUNE_SLOT_OPEN && targetHero.runeSlot1 == 0)
		{
			selectedEquippedSlotIndex = 1;
			EquippedRuneSlot0.ShowSelectMarker(false);
			EquippedRuneSlot1.ShowSelectMarker(true);
			EquippedRuneSlot2.ShowSelectMarker(false);
			SelectedEquipBtn.SetActive(true);
		}
		else if (targetHero.IS_THIRD_RUNE_SLOT_OPEN && targetHero.runeSlot2 == 0)
		{
			selectedEquippedSlotIndex = 2;
			EquippedRuneSlot0.ShowSelectMarker(false);
			EquippedRuneSlot1.ShowSelectMarker(false);
			EquippedRuneSlot2.ShowSelectMarker(true);
			SelectedEquipBtn.SetActive(true);
		}
		else
		{
			selectedEquippedSlotIndex = -1;
			EquippedRuneSlot0.ShowSelectMarker(false);
			EquippedRuneSlot1.ShowSelectMarker(false);
			EquippedRuneSlot2.ShowSelectMarker(false);
			SelectedEquipBtn.SetActive(false);
		}
	}

	private long selectedRuneId
	{
		get
		{
			// A value of 0 is treated throughout as "no inventory rune selected".
			return SelectedRuneDetail.UID;
		}
	}

	private void SetHeroStat()
	{
		if (targetHero == null)
			return;
		long[] items = { targetHero.itemSlot0, targetHero.itemSlot1, targetHero.itemSlot2, targetHero.itemSlot3, targetHero.itemSlot4, targetHero.itemSlot5 };
		// With no selected slot or no selected rune, only the current stats are shown.
		if (selectedEquippedSlotIndex == -1 || selectedRuneId == 0)
		{
			Stat.Initialize(targetHero, targetHero.STAT, null);
		}
		else
		{
			// The selected rune replaces only the chosen slot's id. With index 1 and rune id 500,
			// the list is {runeSlot0, 500, runeSlot2}. GetStat computes the changed stats from
			// this list and the six item slots, and Stat shows them beside the current ones.
			long[] runeList = {
			selectedEquippedSlotIndex == 0 ? selectedRuneId : targetHero.runeSlot0,
			selectedEquippedSlotIndex == 1 ? selectedRuneId : targetHero.runeSlot1,
			selectedEquippedSlotIndex == 2 ? selectedRuneId : targetHero.runeSlot2 };
			CharacterStatInfo changedRuneStat = targetHero.GetStat(items, runeList, true);
			Stat.Initialize(targetHero, targetHero.STAT, changedRuneStat);
		}
	}

	private void OnRuneSlotClickedInDefaultMode(RuneSlot clicked)
	{
		// Clicks on empty list slots are ignored.
		if (clicked == null || clicked.CurrentInfo == null)
			return;

		// The previous list selection is unmarked in the container first, so only one list rune
		// shows a marker.
		if (selectedRuneId != 0 && selectedRuneId != clicked.UID)
		{
			runeContainer.SelectItem(selectedRuneId, false);
		}
		clicked.ShowSelectMarker(true);
		SelectedRuneDetail.Initialize(clicked.CurrentInfo);
		SelectedRuneDetail.gameObject.SetActive(true);
		SetSelectdRuneLock(clicked.CurrentInfo.is_lock);

		SetHeroStat();
	}

	public void SetSelectdRuneLock(bool bLocked)
	{
		// A locked rune shows the sale-disabled overlay and the locked icon, and hides the
		// unlocked icon.
		SelectedSaleDiabled.SetActive(bLocked);
		SelectedLockState.SetActive(bLocked);
		SelectedUnlockState.SetActive(!bLocked);
	}

	public void OnSelectedRuneDetailClose()
	{
		// The container deselect reads selectedRuneId, which comes from SelectedRuneDetail. It
		// must therefore run before the detail is cleared.
		if (selectedRuneId != 0)
		{
			runeContainer.SelectItem(selectedRuneId, false);
		}
		SelectedRuneDetail.Initialize(null);
		SelectedRuneDetail.gameObject.SetActive(false);
		SetHeroStat();
	}

	public void OnHero(long selectedHeroId)
	{
		// Switching heroes reloads the slots and the preselection. The mode and the list selection
		// stay as they were.
		SetTargetHero(selectedHeroId);
		InitialSelectEquippedSlot();
	}

	public void OnEquippedSlotSelected(RuneSlot clicked)
	{
		// Equipped slots ignore clicks while selling or enhancing.
		if (currentMode != Mode.Default)
			return;

		// Clicking a closed slot tries to open it instead of selecting it; visit mode skips even
		// that. Slot 1 needs a nonzero trans_level. Slot 2 needs trans_level exactly 5 and slot 1
		// already open. Either way the method returns without changing the selection.
		if (clicked == EquippedRuneSlot1)
		{
			if (targetHero.IS_SECOND_RUNE_SLOT_OPEN == false)
			{
				if (WorldMapScript.bVisitOtherUserMode == false)
				{
					if (targetHero.trans_level == 0)
					{
						MessageBox.ShowOk("Text_MustBeTranscendedToUnlockSecondRune", (b) => { });
					}
					else
					{
						StartCoroutine(OpenSecondRuneSlot());
					}
				}
				return;
			}
		}
		else if (clicked == EquippedRuneSlot2)
		{
			if (targetHero.IS_THIRD_RUNE_SLOT_OPEN == false)
			{
				if (WorldMapScript.bVisitOtherUserMode == false)
				{
					if (targetHero.trans_level != 5)
					{
						MessageBox.ShowOk("Text_MustBeTranscendedToUnlockThirdRune", (b) => { });
					}
					else
					{
						if (targetHero.IS_SECOND_RUNE_SLOT_OPEN == false)
						{
							MessageBox.ShowOk("Text_MustBeTranscendedToUnlockThirdRune2", (b) => { });
						}
						else
						{
							StartCoroutine(OpenThirdRuneSlot());
						}
					}
				}
				return;
			}
		}

		// 잠금 상태가 아닌 경우
		OnEquippedRuneDetailClose();

		// The close above already cleared the old marker and index. An empty slot is still
		// selected, so a rune can be equipped into it, but the detail panel stays hidden.
		if (clicked == EquippedRuneSlot0)
		{
			selectedEquippedSlotIndex = 0;
			EquippedRuneSlot0.ShowSelectMarker(true);
			if (EquippedRuneSlot0.CurrentInfo != null)
			{
				EquippedRuneDetail.gameObject.SetActive(true);
				EquippedRuneDetail.Initialize(EquippedRuneSlot0.CurrentInfo);
				SetEquippedRuneLock(EquippedRuneSlot0.CurrentInfo.is_lock);
			}
			SelectedEquipBtn.SetActive(true);
		}
		else if (clicked == EquippedRuneSlot1)
		{
			selectedEquippedSlotIndex = 1;
			EquippedRuneSlot1.ShowSelectMarker(true);
			if (EquippedRuneSlot1.CurrentInfo != null)
			{
				EquippedRuneDetail.gameObject.SetActive(true);
				EquippedRuneDetail.Initialize(EquippedRuneSlot1.CurrentInfo);
				SetEquippedRuneLock(EquippedRuneSlot1.CurrentInfo.is_lock);
			}
			SelectedEquipBtn.SetActive(true);
		}
		else if (clicked == EquippedRuneSlot2)
		{
			selectedEquippedSlotIndex = 2;
			EquippedRuneSlot2.ShowSelectMarker(true);
			if (EquippedRuneSlot2.CurrentInfo != null)
			{
				EquippedRuneDetail.gameObject.SetActive(true);
				EquippedRuneDetail.Initialize(EquippedRuneSlot2.CurrentInfo);
				SetEquippedRuneLock(EquippedRuneSlot2.CurrentInfo.is_lock);
			}
			SelectedEquipBtn.SetActive(true);
		}

		SetHeroStat();
	}

	public void SetEquippedRuneLock(bool bLocked)
	{
		EquippedLockState.SetActive(bLocked);
		EquippedUnlockState.SetActive(!bLocked);
	}

	private IEnumerator OpenSecondRuneSlot()
	{
		// bCancel starts true, so if the callback never sets it the flow counts as cancelled. The
		// callback's argument is true on cancel.
		bool bCancel = true;
		string message = Localization.Format("Text_Open_SecondRuneSlot", 100);
		yield return MessageBox.ShowYesNo(message, (cancel) => { bCancel = cancel; });
		if (bCancel)
			yield break;

		// Cash is checked locally after confirmation and before the server request, against the
		// same 100 shown in the message.
		if (UserDataManager.Instance().userinfo.cash < 100)
		{
			yield return MessageBox.ShowOk("Text_Rune_NotEnoughCashToUnlockSlot", (b) => { });
			yield break;
		}

		bool bOpenSuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().OpenRuneSlot(targetHero.id, 1, (response) => { bOpenSuccess = response; }));
		// On success the hero is reloaded so the lock overlay goes away. The slot click is then
		// replayed so the newly opened slot ends up selected.
		if (bOpenSuccess)
		{
			SetTargetHero(targetHero.id);
			OnEquippedSlotSelected(EquippedRuneSlot1);
		}
	}

	private IEnumerator OpenThirdRuneSlot()
	{
		bool bCancel = true;
		// Same flow as OpenSecondRuneSlot, with a price of 300 and slot index 2.
		string message = Localization.Format("Text_Open_ThirdRuneSlot", 300);
		yield return MessageBox.ShowYesNo(message, (cancel) => { bCancel = cancel; });
		if (bCancel)
			yield break;

		if (UserDataManager.Instance().userinfo.cash < 300)
		{
			yield return MessageBox.ShowOk("Text_Rune_NotEnoughCashToUnlockSlot", (b) => { });
			yield break;
		}

		bool bOpenSuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().OpenRuneSlot(targetHero.id, 2, (response) => { bOpenSuccess = response; }));
		if (bOpenSuccess)
		{
			SetTargetHero(targetHero.id);
			OnEquippedSlotSelected(EquippedRuneSlot2);
		}
	}

	public void OnEquippedRuneDetailClose()
	{
		// Clears the equipped half of the selection: marker off, index -1, detail emptied, equip
		// button hidden, and stats recomputed without a preview.
		if (selectedEquippedSlotIndex == 0)
		{
			EquippedRuneSlot0.ShowSelectMarker(false);
		}
		else if (selectedEquippedSlotIndex == 1)
		{
			EquippedRuneSlot1.ShowSelectMarker(false);
		}
		else if (selectedEquippedSlotIndex == 2)
		{
			EquippedRuneSlot2.ShowSelectMarker(false);
		}
		selectedEquippedSlotIndex = -1;
		EquippedRuneDetail.Initialize(null);
		EquippedRuneDetail.gameObject.SetActive(false);
		SelectedEquipBtn.SetActive(false);
		SetHeroStat();
	}

	public void OnBack()
	{
		// In Sell mode, OnMultipleSell acts as a toggle, so calling it here leaves Sell mode. In
		// Default mode the list is still rebuilt after being hidden, so it starts clean next time.
		switch (currentMode)
		{
			case HeroRuneScript.Mode.Sell:
				{
					OnMultipleSell();
					break;
				}
			case HeroRuneScript.Mode.Enhance:
				{
					OnCloseEnhancePopUp();
					break;
				}
			case HeroRuneScript.Mode.Default:
				{
					OnSelectedRuneDetailClose();
					RuneTypePage.SetActive(true);
					RefreshRuneTypePage();
					RunePage.SetActive(false);
					RefreshInventory(false);
					break;
				}
		}
	}

	public void OnMultipleSell()
	{
		// The second call leaves Sell mode. Each queued id is unmarked in the container; the list
		// itself is kept until the next entry clears it.
		if (currentMode == HeroRuneScript.Mode.Sell)
		{
			for (int i = 0; i < runeIdListToSell.Count; i++)
			{
				runeContainer.SelectItem(runeIdListToSell[i], false);
			}
			RuneSellScript.gameObject.SetActive(false);
			currentMode = HeroRuneScript.Mode.Default;
			RefreshInventory(false);
		}
		else
		{
			// Leaving Enhance first closes the fusion panel, so only one mode panel is open at a
			// time.
			if (currentMode == HeroRuneScript.Mode.Enhance)
			{
				OnCloseEnhancePopUp();
			}
			runeIdListToSell.Clear();
			totalSellPrice = 0;
			OnSelectedRuneDetailClose();
			RuneSellScript.Initialize(null, 0, 0);
			RuneSellScript.gameObject.SetActive(true);
			currentMode = HeroRuneScript.Mode.Sell;
			RefreshInventory(false);
		}
	}

	private void OnRuneSlotClickedInSaleMode(RuneSlot clicked)
	{
		// Toggles a rune in or out of the queue. Selecting A (price 100) then B (price 50) gives
		// 150 with B shown. Deselecting B then gives 100 with A shown. Removing the last rune
		// shows null with 0 and 0.
		int idx = runeIdListToSell.IndexOf(clicked.UID);
		if (idx == -1)
		{
			clicked.ShowSelectMarker(true);
			runeIdListToSell.Add(clicked.UID);
			totalSellPrice += clicked.CurrentInfo.SELL_PRICE;
			RuneSellScript.Initialize(clicked.CurrentInfo, totalSellPrice, runeIdListToSell.Count);
		}
		else
		{
			clicked.ShowSelectMarker(false);
			runeIdListToSell.RemoveAt(idx);
			totalSellPrice -= clicked.CurrentInfo.SELL_PRICE;

			RuneInformation lastRuneInfo = null;
			if (runeIdListToSell.Count > 0)
			{
				lastRuneInfo = UserDataManager.Instance().RUNES[runeIdListToSell.Last()];
			}
			RuneSellScript.Initialize(lastRuneInfo, totalSellPrice, runeIdListToSell.Count);
		}
	}

	public void OnConfirmToMultipleSell()
	{
		StartCoroutine(MultipleSellProcess());
	}

	private IEnumerator MultipleSellProcess()
	{
		// The total is recomputed from RUNES here rather than taken from totalSellPrice.
		Dictionary<long, RuneInformation> runes = UserDataManager.Instance().RUNES;
		int totalPrice = 0;
		bool bShowAnotherWarning = false;
		for (int i = 0; i < runeIdListToSell.Count; ++i)
		{
			RuneInformation runeToSell = runes[runeIdListToSell[i]];
			totalPrice += runeToSell.SELL_PRICE;
			// Once one rune qualifies, ShowSaleWarning is not called again, but prices keep adding
			// up.
			if (bShowAnotherWarning == false)
			{
				bShowAnotherWarning = ShowSaleWarning(runeToSell);
			}
		}

		if (bShowAnotherWarning == true)
		{
			SaleWarningPopupScript.Initialize("Text_Rune_Sell_Warning_0", totalPrice, "Text_Rune_Sell_Warning_Title");
			// The popup state is polled once per frame until it leaves None. Cancel then aborts
			// the whole sale.
			while (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.None)
			{
				yield return null;
			}
			if (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
				yield break;
		}

		// The final confirmation is always asked, whether or not the extra warning was shown.
		SaleWarningPopupScript.Initialize("Text_Rune_Sell_Warning_1", totalPrice, "Text_Rune_Sell_Warning_Title");
		while (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.None)
		{
			yield return null;
		}
		if (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
			yield break;

		yield return StartCoroutine(UserDataManager.Instance().SellRune(runeIdListToSell));

		// The mode stays Sell after a sale. Only the queue, the total and the panel are reset.
		runeIdListToSell.Clear();
		totalSellPrice = 0;
		RuneSellScript.Initialize(null, 0, 0);
		RefreshInventory(false);
	}

	public void OnCloseSellPopUp()
	{
		// Leaves Sell mode and rebuilds the list with the Default filter and callback.
		RuneSellScript.Initialize(null, 0, 0);
		RuneSellScript.gameObject.SetActive(false);
		currentMode = HeroRuneScript.Mode.Default;
		RefreshInventory(false);
	}

	public void OnBatchSell()
	{
		RuneBatchSellScript.gameObject.SetActive(true);
		RuneBatchSellScript.Initialize();
	}

	public void OnExpandInventory()
	{
		StartCoroutine(ExpandRuneSlotProcess());
	}

	IEnumerator ExpandRuneSlotProcess()
	{
		if (bExpandRuneProcessing)
			yield break;

		bExpandRuneProcessing = true;

		UserInfo userInfo = UserDataManager.Instance().userinfo;
		// Prices are looked up per purchase count: the next purchase is runeSlotBuyCount + 1. No
		// table row for that count means no more expansions are possible.
		var NextslotCnt = userInfo.runeSlotBuyCount + 1;
		SlotsData data = GameDataTable.Instance().GetSlotDatas(SLOT_TYPE.RUNE,NextslotCnt);

		

		if (data == null)
		{

			yield return MessageBox.ShowOk("Text_Expand_NotMore", (_) => { });

			bExpandRuneProcessing = false;

			yield break;
		}

		int CurrentSlotCnt = UserDataManager.Instance().userinfo.RUNE_SLOTS;
		string msg = Localization.Format("Text_Expand_RuneSlot", data.SellPrice, CurrentSlotCnt, data.OpenSlots);

		bool bOK = false;

		// The callback's argument is true on cancel, so bOK is its inverse.
		yield return MessageBox.ShowYesNo(msg, (r) => { bOK = !r; }, null, null, true);

		if (userInfo.cash < data.SellPrice)
		{

			yield return MessageBox.ShowOk("Text_NotEnoughCash", (r) => { });

			bOK = false;
		}

		if (bOK == false)
		{
			bExpandRuneProcessing = false;

			yield break;
		}

		// The loading indicator is destroyed after the request whether it succeeded or not. Only
		// success updates the size label.
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		bool bSucceed = false;
		yield return StartCoroutine(UserDataManager.Instance().BuySlots(SLOT_TYPE.RUNE, (isSuccess) => { bSucceed = isSuccess; }));
		if (bSucceed)
		{
			SetRuneInventorySize();
		}
		else
		{
			Debug.Log("Slot Buy fail!!!");
		}
		loading.SendMessage("SetDestroy");

		bExpandRuneProcessing = false;
	}

	public void OnEquip()
	{
		StartCoroutine(EquipProcess());
	}

	private IEnumerator EquipProcess()
	{
		bool bCheck = false;
		RuneInformation runeValue1 = null;
		RuneInformation runeValue2 = null;

		// For slot 0 or 1, the runes in the other two slots are collected, with 0 and -1 skipped,
		// to refuse a second rune of the same type. runeValue1 and runeValue2 name positions in
		// this check, not slot numbers; for index 1, runeValue1 holds slot 0. Slot 2 instead
		// requires Rune11 and skips the type check.
		if (selectedEquippedSlotIndex == 0)
		{
			if ((targetHero.runeSlot1 != 0) && (targetHero.runeSlot1 != -1))
			{
				runeValue1 = UserDataManager.Instance().RUNES[targetHero.runeSlot1];
			}
			if ((targetHero.runeSlot2 != 0) && (targetHero.runeSlot2 != -1))
			{
				runeValue2 = UserDataManager.Instance().RUNES[targetHero.runeSlot2];
			}
		}
		else if (selectedEquippedSlotIndex == 1)
		{
			if ((targetHero.runeSlot0 != 0) && (targetHero.runeSlot0 != -1))
			{
				runeValue1 = UserDataManager.Instance().RUNES[targetHero.runeSlot0];
			}
			if ((targetHero.runeSlot2 != 0) && (targetHero.runeSlot2 != -1))
			{
				runeValue2 = UserDataManager.Instance().RUNES[targetHero.runeSlot2];
			}
		}
		else if (selectedEquippedSlotIndex == 2)
		{
			if (SelectedRuneDetail.CurrentInfo.itemType != CSDataLibrary.RUNE_TYPE.Rune11)
			{
				// 3번 룬 슬롯에는 11번 룬만 장착할 수 있습니다.
				yield return MessageBox.ShowOk("Text_Rune_Slot3Error00", (b) => { });
				yield break;
			}
		}

		if (runeValue1 != null)
		{
			if (runeValue1.itemType == SelectedRuneDetail.CurrentInfo.itemType)
			{
				bCheck = true;
			}
		}
		if (runeValue2 != null)
		{
			if (runeValue2.itemType == SelectedRuneDetail.CurrentInfo.itemType)
			{
				bCheck = true;
			}
		}

		if (bCheck)
		{
			yield return MessageBox.ShowOk("Text_Rune_CannotEquipeSameTypeRune", (b) => { });
			yield break;
		}

		// Rune11 may go only into slot 2, and only once that slot is open.
		if (SelectedRuneDetail.CurrentInfo.itemType == CSDataLibrary.RUNE_TYPE.Rune11)
		{
			if (selectedEquippedSlotIndex != 2)
			{
				// 송월의 정수는 다른 슬롯에 장착할 수는 없습니다.
				yield return MessageBox.ShowOk("Text_TransceRun_CannotEquipeOtherSlot", (b) => { });
				yield break;
			}

			if (!targetHero.IS_THIRD_RUNE_SLOT_OPEN)
			{
				// 3번 룬 슬롯이 아직 열리지 않아 송월의 정수를 장착할 수 없다.
				yield return MessageBox.ShowOk("Text_TransceRun_ThirdSlot_NotOpen", (b) => { });
				yield break;
			}
		}

		bool bCancel = true;
		// The message shows the slot number counted from 1, so index 2 appears as 3.
		string message = Localization.Format("Text_ConfirmEquipRune", selectedEquippedSlotIndex + 1);
		yield return MessageBox.ShowYesNo(message, (cancel) => { bCancel = cancel; });
		if (bCancel)
			yield break;

		// 원래 있던 룬이 있는 경우 팝업 띄운다.
		if (EquippedRuneDetail.UID != 0)
		{
			// A rune already in the slot blocks equipping if it is locked. Otherwise the user must
			// accept a warning about replacing it before the request is sent.
			RuneInformation equippedRune = UserDataManager.Instance().RUNES[EquippedRuneDetail.UID];
			if (equippedRune.is_lock)
			{
				yield return MessageBox.ShowOk("Text_OriginalEquippedRuneIsLocked", (b) => { });
				yield break;
			}
			bCancel = true;
			yield return MessageBox.ShowYesNo("Text_OriginalEquippedRuneWillDisappearWarning", (cancel) => { bCancel = cancel; });
			if (bCancel)
				yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().EquipRuneTo(targetHero.id, SelectedRuneDetail.UID, selectedEquippedSlotIndex));

		// After equipping, the whole screen is rebuilt through Initialize. That returns to the
		// type page and reselects the first empty open slot.
		runeContainer.SelectItem(selectedRuneId, false);
		SelectedRuneDetail.gameObject.SetActive(false);
		RefreshAll();
	}

	public void OnUnequip()
	{
		StartCoroutine(UnequipProcess());
	}

	private IEnumerator UnequipProcess()
	{
		// Indexing RUNES by the equipped detail's UID throws if no equipped rune is shown.
		RuneInformation equippedRune = UserDataManager.Instance().RUNES[EquippedRuneDetail.UID];

		bool bCancel = true;
		string message = Localization.Format("Text_ConfirmUnequipRune", equippedRune.UNEQUIP_PRICE);
		yield return MessageBox.ShowYesNo(message, (cancel) => { bCancel = cancel; });
		if (bCancel)
			yield break;

		// The unequip price is paid in soulcoin and checked locally after confirmation.
		if (UserDataManager.Instance().userinfo.soulcoin < equippedRune.UNEQUIP_PRICE)
		{
			yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughSoulCoin", (b) => { });
			yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().UnequipRune(EquippedRuneDetail.UID));

		// The hero is reloaded and the counts and list refreshed, because the removed rune rejoins
		// the unequipped pool.
		SetTargetHero(targetHero.id);
		EquippedRuneDetail.Initialize(null);
		EquippedRuneDetail.gameObject.SetActive(false);
		RefreshRuneTypePage();
		RefreshInventory(false);
	}

	public void OnSingleSell()
	{
		StartCoroutine(SingleSellProcess());
	}

	private IEnumerator SingleSellProcess()
	{
		// Same two-step confirmation as MultipleSellProcess, for the one selected rune and its own
		// price.
		if (ShowSaleWarning(SelectedRuneDetail.CurrentInfo))
		{
			SaleWarningPopupScript.Initialize("Text_Rune_Sell_Warning_0", SelectedRuneDetail.CurrentInfo.SELL_PRICE, "Text_Rune_Sell_Warning_Title");
			while (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.None)
			{
				yield return null;
			}
			if (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
				yield break;
		}

		SaleWarningPopupScript.Initialize("Text_Rune_Sell_Warning_1", SelectedRuneDetail.CurrentInfo.SELL_PRICE, "Text_Rune_Sell_Warning_Title");
		while (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.None)
		{
			yield return null;
		}
		if (SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
			yield break;

		yield return StartCoroutine(UserDataManager.Instance().SellRune(new List<long>() { selectedRuneId }));

		runeContainer.SelectItem(selectedRuneId, false);
		SelectedRuneDetail.Initialize(null);
		SelectedRuneDetail.gameObject.SetActive(false);
		RefreshInventory(false);
	}

	/// <summary>
	/// Warns for grade RARE (3) and up or LEVEL 3 and up. For example, a grade 1 rune at LEVEL 3 still
	/// warns.
	/// </summary>
	public static bool ShowSaleWarning(RuneInformation runeInfo)
	{
		return ((runeInfo.grade >= CSDataLibrary.RUNE_GRADE.RARE) || (runeInfo.LEVEL >= 3));
	}

	public void OnEnhanceForEquipped()
	{
		// The fusion panel gets the rune before the detail panels are closed, because closing
		// re-initializes them with null.
		RuneFusionScript.gameObject.SetActive(true);
		RuneFusionScript.Initialize(EquippedRuneDetail.CurrentInfo);
		currentMode = HeroRuneScript.Mode.Enhance;
		// The Enhance list shows unlocked, unequipped runes of every type except the fusion
		// target.
		RuneTypePage.SetActive(false);
		RunePage.SetActive(true);
		OnEquippedRuneDetailClose();
		OnSelectedRuneDetailClose();
		RefreshInventory(false);
	}

	public void OnEnhanceForSelected()
	{
		RuneFusionScript.gameObject.SetActive(true);
		RuneFusionScript.Initialize(SelectedRuneDetail.CurrentInfo);
		currentMode = HeroRuneScript.Mode.Enhance;
		RuneTypePage.SetActive(false);
		RunePage.SetActive(true);
		OnEquippedRuneDetailClose();
		OnSelectedRuneDetailClose();
		RefreshInventory(false);
	}

	public void OnCloseEnhancePopUp()
	{
		MaterialInfo.gameObject.SetActive(false);
		RuneFusionScript.gameObject.SetActive(false);
		currentMode = HeroRuneScript.Mode.Default;
		RefreshInventory(false);
	}

	public void RefreshEquippedSlots()
	{
		// Reloads the slot views and redraws the equipped detail from its current info, for
		// example after a lock change.
		SetTargetHero(targetHero.id);
		EquippedRuneDetail.Initialize(EquippedRuneDetail.CurrentInfo);
	}

	public void OnPromoteForEquipped()
	{
		// The promote panel gets the rune before the detail is closed. The mode is not changed.
		RunePromoteScript.gameObject.SetActive(true);
		RunePromoteScript.Initialize(EquippedRuneDetail.CurrentInfo);
		OnEquippedRuneDetailClose();
	}

	public void OnPromoteForSelected()
	{
		RunePromoteScript.gameObject.SetActive(true);
		RunePromoteScript.Initialize(SelectedRuneDetail.CurrentInfo);
		OnSelectedRuneDetailClose();
	}

	public void OnLock(RuneSlot slot)
	{
		if (slot == null)
			return;

		StartCoroutine(LockProcess(slot));
	}

	private IEnumerator LockProcess(RuneSlot slot)
	{
		// Only unlocking asks for confirmation; locking goes straight to the request. The request
		// sends the opposite of the current state.
		bool isLock = slot.CurrentInfo.is_lock;
		if (isLock == true)
		{
			bool bCancel = false;
			yield return MessageBox.ShowYesNo("Text_ConfirmUnlockRune", (cancel) => { bCancel = cancel; });
			if (bCancel == true)
			{
				yield break;
			}
		}
		yield return StartCoroutine(UserDataManager.Instance().LockRune(slot.UID, !isLock));

		// The slot is redrawn from its CurrentInfo. A list rune then rebuilds the list, so
		// lock-based filters such as Sell and Enhance see the change. An equipped rune reloads the
		// slots instead.
		slot.Initialize(slot.CurrentInfo);
		if (slot == SelectedRuneDetail)
		{
			SetSelectdRuneLock(slot.CurrentInfo.is_lock);
			RefreshInventory(false);
		}
		else
		{
			SetEquippedRuneLock(slot.CurrentInfo.is_lock);
			RefreshEquippedSlots();
		}
	}

	public void ShowSortMenu()
	{
		if (!SortMenu.activeSelf)
			SortMenu.SetActive(true);
		else
			SortMenu.SetActive(false);
	}

	public void SelectSortMenu(GameObject obj)
	{
		// The button name must contain an underscore, and the part after the first one is stored.
		// A name like Sort_X stores X, and a name with no underscore makes data[1] throw.
		string[] data = obj.name.Split('_');
		PlayerPrefsScript.SetString("RuneSortType", data[1]);
		SortMenu.SetActive(false);

		string text = "Text_ItemSort_" + data[1];
		SortMenuLabel.text = Localization.Get(text + "_UP");

		// true keeps the current selection marked after re-sorting.
		RefreshInventory(true);
	}

	public void OnOrderSort(UIToggle toggle)
	{
		// Flips the stored order. Any stored value other than ASCENDING, including none, becomes
		// ASCENDING. The toggle's value and label visibility match the look that Initialize
		// restores.
		if (string.Equals(PlayerPrefsScript.GetString("RuneOrderType"), "ASCENDING"))
		{
			PlayerPrefsScript.SetString("RuneOrderType", "DESCENDING");
			toggle.value = true;
			toggle.gameObject.GetComponent<UILabel>().enabled = false;
		}
		else
		{
			PlayerPrefsScript.SetString("RuneOrderType", "ASCENDING");
			toggle.value = false;
			toggle.gameObject.GetComponent<UILabel>().enabled = true;
		}

		RefreshInventory(true);
	}

	public void RefreshInventory(bool preserveSelected = false)
	{
		Dictionary<long, RuneInformation> runes = UserDataManager.Instance().RUNES;

		List<long> selectedUIDs = null;
		switch (currentMode)
		{
			case Mode.Default:
				// Default: runes of the selected type that are unequipped. Only the single
				// selected rune is kept marked, and only when preserveSelected is set and a rune
				// is shown.
				List<RuneInformation> runeList = UserDataManager.Instance().RUNES.Values.Where(runeInfo => (runeInfo.itemType == selectedType) && (runeInfo.equip_char_id == 0)).ToList();
				if (preserveSelected && !SelectedRuneDetail.isEmpty)
				{
					selectedUIDs = new List<long>();
					selectedUIDs.Add(selectedRuneId);
				}
				runeContainer.Initialze(0, runeList, selectedUIDs, OnRuneSlotClickedInDefaultMode);
				break;
			case Mode.Sell:
				// Sell: the same filter with locked runes removed, and with the whole queue passed
				// back as marked when preserving.
				List<RuneInformation> listToSell = runes.Values.Where(runeInfo => ((runeInfo.itemType == selectedType) && (runeInfo.is_lock == false) && (runeInfo.equip_char_id == 0))).ToList();
				if (preserveSelected)
				{
					selectedUIDs = new List<long>(runeIdListToSell);
				}
				runeContainer.Initialze(0, listToSell, selectedUIDs, OnRuneSlotClickedInSaleMode);
				break;
			case Mode.Enhance:
				// Enhance: every unlocked, unequipped rune except the fusion target. The filled
				// material slots are kept marked, and clicks go straight to the fusion script.
				List<RuneInformation> materialList = runes.Values.Where(runeInfo => ((runeInfo.is_lock == false) && (runeInfo.equip_char_id == 0) && (runeInfo.id != RuneFusionScript.targetSlot.UID))).ToList();
				if (preserveSelected)
				{
					selectedUIDs = new List<long>();
					for (int i = 0; i < RuneFusionScript.mtlSlots.Length; ++i)
					{
						if (RuneFusionScript.mtlSlots[i].isEmpty == false)
						{
							selectedUIDs.Add(RuneFusionScript.mtlSlots[i].UID);
						}
					}
				}
				runeContainer.Initialze(0, materialList, selectedUIDs, RuneFusionScript.OnRune);
				break;
		}
		// Re-initializing with its own info redraws the selected detail after any data change.
		SelectedRuneDetail.Initialize(SelectedRuneDetail.CurrentInfo);
		SetRuneInventorySize();
	}

	private void SetRuneInventorySize()
	{
		// Shows unequipped runes against capacity. For example, 40 runes with 3 equipped and 50
		// slots display "37/50".
		int amount = 0;
		Dictionary<long, RuneInformation> runeItems = UserDataManager.Instance().RUNES;

		amount = runeItems.Count;

		foreach (var item in runeItems)
		{
			if (item.Value.equip_char_id != 0)
				amount--;
		}
		RuneInventorySize.text = string.Format("{0}/{1}", amount, UserDataManager.Instance().userinfo.RUNE_SLOTS);
	}

	public void RefreshAll()
	{
		// Reruns the full Initialize for the same hero, which resets the mode, both panels and the
		// page.
		Initialize(targetHero.id);
	}

	/// <summary>
	/// Default browses and equips, Sell queues runes for a batch sale, and Enhance feeds fusion
	/// materials.
	/// </summary>
	private enum Mode
	{
		Default,
		Sell,
		Enhance,
	}
}
