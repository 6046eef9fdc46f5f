/*
 * Runs the item option reroll panel: the player may lock up to three options and pays cash, a base
 * price plus a per-lock price, both looked up by the item's star rate. ChangeOptionProcess checks
 * cash, confirms, sends the change with the four lock flags, and then fills a result popup. For
 * each unlocked option it shows enhance and grinder counts, and for each locked option a lock
 * icon.
 */
using UnityEngine;
using System.Collections;

public class HeroItemOptionChangeScript : MonoBehaviour {

	public ItemSlot Item;
	public UIToggle[] Locks;
	public UILabel Cost;
	public GameObject ResultPopUp;
	public ItemSlot ResultItem;
	public GameObject[] ResultLockIcons;
	public GameObject[] ResultEnhanceCounts;
	public GameObject[] ResultGrinderCounts;
	public UIGrid[] ResultOptionGrids;
	public HeroEquipmentScript EquipmentScript;

	/// <summary>
	/// Set by Initialize; used by Reinitialize and by the change request.
	/// </summary>
	private long targetItemId;
	private int exchangePay;
	private int lockPay;
	/// <summary>
	/// Number of locks currently on, counted through OnLockOption and reset to 0 by Initialize.
	/// </summary>
	private int lockCount;

	
	public void Initialize(long targetItemId)
	{
		this.targetItemId = targetItemId;

		NewItemInformation info = UserDataManager.Instance().ITEMS[targetItemId];

		Item.Initialize(info);

		for (int i = 0; i < Locks.Length; i++)
			Locks[i].value = false;

		lockCount = 0;

		// Both prices depend only on star rate; the cost shown starts at the base price with no
		// locks.
		exchangePay = GameDataTable.Instance().GetItemExchangePay(info.star_rate);
		lockPay = GameDataTable.Instance().GetItemExchangeLockPay(info.star_rate);

		Cost.text = exchangePay.ToString();

		ResultPopUp.SetActive(false);
	}

	public void Reinitialize()
	{
		long targetId = this.targetItemId;

		// Packs toggle states into bits so they survive Initialize, which clears them. Example:
		// locks 0 and 2 on gives 1 plus 4, which is 5.
		int lockValues = 0;
		for (int i = 0; i < Locks.Length; i++)
			lockValues |= (Locks[i].value ? 1 : 0) << i;

		Initialize(targetId);

		for (int i = 0; i < Locks.Length; i++)
			Locks[i].value = (lockValues & (1 << i)) != 0;
	}

	public void OnLockOption(UIToggle slot)
	{
		// Caps locks at three; turning on a fourth shows a message and switches it back off
		// without changing the count.
		if (slot.value)
		{
			if (lockCount >= 3)
			{
				MessageBox.ShowOk("Text_CanLockOptionMaximumThree", (b) => {}, null);
				slot.value = false;
				return;
			}

			lockCount++;
		}
		else
		{
			// The count never drops below zero.
			if (lockCount > 0)
				lockCount--;
		}

		// Cost equals base price plus lock price times lock count. Example: 100 plus 50 times 2 is
		// 200.
		Cost.text = (exchangePay + lockPay * lockCount).ToString();
	}

	public void OnChangeOption()
	{
		StartCoroutine(ChangeOptionProcess());
	}

	IEnumerator ChangeOptionProcess()
	{
		// Recomputed the same way as the displayed cost, so the check and the confirmation text
		// match the label.
		int changeRequireCash = exchangePay + lockPay * lockCount;

		// 보유량 부족한지 판별.
		if(UserDataManager.Instance().userinfo.cash < changeRequireCash)
		{
            bool bResult = true;
            yield return MessageBox.ShowYesNo("Text_NotEnoughCash_TryToGoToShop", (bool b) => { bResult = b; }, null, null);
            // A true result ends here; otherwise the crystal shop opens, if a world map is found,
            // and the process still ends.
            if (bResult)
			    yield break;

			var worldMap = UtilFunctions.GetWorldMapScript();
			if (worldMap != null)
				worldMap.OpenCrystalShop(CrystalShopScript.OpendCondition.ETC, CrystalShopScript.OpenPageType.CRYSTAL);
			yield break;
		}

		bool bCancel = true;
		string confirmMessageText = Localization.Format("Text_ConfirmChangeOptionFormat", new object[]{changeRequireCash});
		yield return MessageBox.ShowYesNo(confirmMessageText, (bool b) => bCancel = b, null, null);
		// True from the confirmation ends the process without sending the request.
		if (bCancel)
			yield break;

		// Sends exactly four lock flags, so Locks and the result arrays need at least four
		// entries.
		yield return StartCoroutine(UserDataManager.Instance().ChangeItemOption(targetItemId, Locks[0].value, Locks[1].value, Locks[2].value, Locks[3].value));

		NewItemInformation changedItemInfo = UserDataManager.Instance().ITEMS[targetItemId];

		// Passes whether the changed item is equipped, meaning equip_char_id is nonzero.
		EquipmentScript.RefreshAfterOptionChange(!(changedItemInfo.equip_char_id == 0));

		ResultPopUp.SetActive(true);
		ResultItem.Initialize(changedItemInfo);

		// Locked options show only the lock icon; unlocked ones show their counts.
		for (int i = 0; i < 4; i++)
		{
			if (Locks[i].value)
			{
				ResultLockIcons[i].SetActive(true);
				ResultEnhanceCounts[i].gameObject.SetActive(false);
				ResultGrinderCounts[i].gameObject.SetActive(false);
			}
			else
			{
				ResultLockIcons[i].SetActive(false);

				switch (i)
				{
					case 0 :
						// Enhance count is level minus one, so level 1 hides it; a grinder count
						// above 0 is shown.
						if (changedItemInfo.opt1_level > 1)
						{
							ResultEnhanceCounts[i].SetActive(true);
							ResultEnhanceCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_EnhanceCount", new object[]{changedItemInfo.opt1_level - 1});
						}
						else
						{
							ResultEnhanceCounts[i].SetActive(false);
						}

						if (changedItemInfo.opt1_level_01 > 0)
						{
							ResultGrinderCounts[i].SetActive(true);
							ResultGrinderCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_GrinderCount", new object[]{changedItemInfo.opt1_level_01});
						}
						else
						{
							ResultGrinderCounts[i].SetActive(false);
						}

						break;

					case 1 :
						if (changedItemInfo.opt2_level > 1)
						{
							ResultEnhanceCounts[i].SetActive(true);
							ResultEnhanceCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_EnhanceCount", new object[]{changedItemInfo.opt2_level - 1});
						}
						else
						{
							ResultEnhanceCounts[i].SetActive(false);
						}

						if (changedItemInfo.opt2_level_01 > 0)
						{
							ResultGrinderCounts[i].SetActive(true);
							ResultGrinderCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_GrinderCount", new object[]{changedItemInfo.opt2_level_01});
						}
						else
						{
							ResultGrinderCounts[i].SetActive(false);
						}

						break;

					case 2 :
						if (changedItemInfo.opt3_level > 1)
						{
							ResultEnhanceCounts[i].SetActive(true);
							ResultEnhanceCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_EnhanceCount", new object[]{changedItemInfo.opt3_level - 1});
						}
						else
						{
							ResultEnhanceCounts[i].SetActive(false);
						}

						if (changedItemInfo.opt3_level_01 > 0)
						{
							ResultGrinderCounts[i].SetActive(true);
							ResultGrinderCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_GrinderCount", new object[]{changedItemInfo.opt3_level_01});
						}
						else
						{
							ResultGrinderCounts[i].SetActive(false);
						}

						break;

					case 3 :
						if (changedItemInfo.opt4_level > 1)
						{
							ResultEnhanceCounts[i].SetActive(true);
							ResultEnhanceCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_EnhanceCount", new object[]{changedItemInfo.opt4_level - 1});
						}
						else
						{
							ResultEnhanceCounts[i].SetActive(false);
						}

						if (changedItemInfo.opt4_level_01 > 0)
						{
							ResultGrinderCounts[i].SetActive(true);
							ResultGrinderCounts[i].GetComponentInChildren<UILabel>().text = Localization.Format("Text_OptionChangeResult_GrinderCount", new object[]{changedItemInfo.opt4_level_01});
						}
						else
						{
							ResultGrinderCounts[i].SetActive(false);
						}

						break;
				}
			}

			// Repositions after children are shown or hidden so the grid closes any gaps.
			ResultOptionGrids[i].Reposition();
		}

		// Hides this panel once the result popup has been filled.
		OnClose();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}
}
