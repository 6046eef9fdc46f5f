/*
 * Buys more hero slots when a locked slot is pressed. It looks up the price for the next purchase
 * and shows a confirmation popup, then waits for the player to answer. Next it checks the player's
 * gold or cash and asks the server to buy. On success it refreshes the inventory views and shows
 * the same popup again as a completion notice.
 */
using UnityEngine;
using System.Collections;

public class LockSlotScript : MonoBehaviour {
	
	public HeroInventoryDoc Inventory;
	public WorldInventoryScript WorldInventory;
	public SLOT_TYPE type;
	
	/// <summary>
	/// If either reference is missing, both are fetched again from the parent objects.
	/// </summary>
	public void Initialize()
	{
		if(Inventory == null || WorldInventory == null)
		{
			Inventory = transform.GetComponentInParent<HeroInventoryDoc>();
			WorldInventory = transform.GetComponentInParent<WorldInventoryScript>();
		}
	}
	
	public void OnBuy () 
	{
		// Purchases are blocked while viewing another user's world.
		if(WorldMapScript.bVisitOtherUserMode)
			return;
		
		StartCoroutine(ProcessBuy());
	}
	
	IEnumerator ProcessBuy()
	{
        // Prices are looked up by purchase index: after two earlier purchases, the third entry is
        // used.
        int NextslotCnt = UserDataManager.Instance().userinfo.heroSlotBuyCount + 1;
		SlotsData data = GameDataTable.Instance().GetSlotDatas(type,NextslotCnt);
		if(data == null)
		{
			Debug.LogError("SlotsData null");
			yield break;
		}
		
		SlotExtendPopupScript PopupScript = WorldInventory.SlotExpendPopup.GetComponent<SlotExtendPopupScript>();
		if (PopupScript == null)
		{
			Debug.LogError("SlotExpendPopup Script null");
			yield break;
		}
		
		bool isDataSellTypeCash = false;
		int CurrentSlotCnt = UserDataManager.Instance().userinfo.HERO_SLOTS;
		if(data.sellType == SlotsData.SELL_TYPE.GOLD)
		{
			isDataSellTypeCash = false;
			PopupScript.Initialize(SlotExtendPopupScript.POPUP_TYPE.QUESTION, isDataSellTypeCash,data.SellPrice, CurrentSlotCnt,data.OpenSlots);
		}
		else if(data.sellType == SlotsData.SELL_TYPE.CASH)
		{
			isDataSellTypeCash = true;
			PopupScript.Initialize(SlotExtendPopupScript.POPUP_TYPE.QUESTION, true,data.SellPrice,CurrentSlotCnt,data.OpenSlots);
		}
		
		// Polls once per frame until the popup leaves INIT, which means the player accepted or
		// cancelled.
		while (true)
		{	// 닫아받은 상태에서 창을 닫으면 실행한 코드가 남아서 계속 PopupScript.state 호출이 될 수 있다.
			if(PopupScript.state != SlotExtendPopupScript.POPUP_STATE.INIT)
				break;
			
			yield return null;
		}

		if (PopupScript.state == SlotExtendPopupScript.POPUP_STATE.Cancel)
		{		
			PopupScript.gameObject.SetActive(false);
			yield break;
		}
		
		// Stays true when the player has enough currency; otherwise it takes the message box
		// result, and only true lets the purchase continue.
		bool bCheck = true;
		if(data.sellType == SlotsData.SELL_TYPE.GOLD)
		{
			if(UserDataManager.Instance().userinfo.gold < data.SellPrice)
			{
				yield return MessageBox.ShowOk("Text_Store_NotEnoughGOLD", delegate(bool b){ bCheck = b; }, "Text_OK", 10000);
			}
		}
		else if(data.sellType == SlotsData.SELL_TYPE.CASH)
		{
			if(UserDataManager.Instance().userinfo.cash < data.SellPrice)
			{
				yield return MessageBox.ShowOk("Text_Store_NotEnoughCASH", delegate(bool b){ bCheck = b; }, "Text_OK", 10000);
			}
		}
		
		if (!bCheck)
		{
			PopupScript.gameObject.SetActive(false);
			yield break;
		}
        
        bool bSucceed = false;
		yield return StartCoroutine(UserDataManager.Instance().BuySlots(type, (isSuccess) => { bSucceed = isSuccess; } ));
		if(bSucceed)
		{
			if(Inventory.view != null)
			{
				Inventory.view.RefreshEmptyLockSlot();
			}
			WorldInventory.RefreshHeroAmount();
			// The popup is reused in COMPLETE mode, with the slot count read before the purchase.
			PopupScript.Initialize(SlotExtendPopupScript.POPUP_TYPE.COMPLETE, isDataSellTypeCash, data.SellPrice,CurrentSlotCnt,data.OpenSlots);
		}
		else 
		{
			PopupScript.gameObject.SetActive(false);
			Debug.Log("Slot Buy fail!!!");
			yield break;
		}
	}
}
