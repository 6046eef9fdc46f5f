/*
 * A sell confirmation popup for either an equipment item or a grinder. The two Initialize methods
 * set currentType and show either the target's slot or an empty message. They also set the title,
 * the formatted price and the count label. The sell and exit buttons call the HeroEquipmentScript
 * methods that match currentType. That script is found lazily among this object's parents when it
 * is not assigned.
 */
using UnityEngine;

public class HeroItemSellScript : MonoBehaviour 
{
	protected enum SellType { ITEM, GRINDER };

	/// <summary>
	/// Set by whichever Initialize ran last, and it decides which HeroEquipmentScript methods the
	/// buttons call.
	/// </summary>
	protected SellType currentType = SellType.ITEM;

	public ItemSlot itemSlot;
	public UILabel price;
	public UILabel SellCount;
	public HeroEquipmentScript heroEquipmetScript;
	public UILabel ItemEmptyLabel;
	public GameObject DisableSellBtn;
	public UILabel TitleLabel;	
	public GrinderSlot grinderSlot;

	public void Initialize(NewItemInformation target, int GoodsPrice, int GoodsCnt)
	{
		if(target == null)
		{
			ItemEmptyLabel.gameObject.SetActive(true);
			ItemEmptyLabel.text = Localization.Get("Text_Item_Sell_Empty");
			itemSlot.gameObject.SetActive(false);
		}
		else
		{
			ItemEmptyLabel.gameObject.SetActive(false);
			itemSlot.gameObject.SetActive(true);
			itemSlot.Initialize(target);
		}

		currentType = SellType.ITEM;

		// The grinder slot is hidden so that only the item slot or the empty message can show.
		grinderSlot.gameObject.SetActive(false);

		TitleLabel.text = Localization.Get("Text_Item_Sell_Title");
		
		// The disabled-sell overlay shows exactly when the empty label is active, which happens
		// when target was null.
		if(ItemEmptyLabel.gameObject.activeSelf)
		{
			DisableSellBtn.SetActive(true);
		}
		else
		{
			DisableSellBtn.SetActive(false);
		}
		
		// N0 groups thousands with the current culture's separator. Replacing '.' with ',' gives
		// "1,234,567" for 1234567 whether that culture uses dots or commas.
		price.text = string.Format("{0:N0}", GoodsPrice).Replace('.', ',');
		SellCount.text = Localization.Format("Text_Item_Sell_Count", GoodsCnt);
	}
	
	public void PressSaleBtn()
	{
		if(heroEquipmetScript == null)
		{
			// GetComponentInParent searches this object and then its ancestors. The result is kept
			// in the field so the search runs once.
			heroEquipmetScript = transform.GetComponentInParent<HeroEquipmentScript>();
			
			if(heroEquipmetScript == null)
			{
				Debug.LogError("PressSaleBtn : Not Find HeroEquipmentScrpt");
				return;
			}
		}

		switch(currentType)
		{
		case SellType.ITEM:
			heroEquipmetScript.SellConfirm();
			break;
		case SellType.GRINDER:
			heroEquipmetScript.SellGrinderConfirm();
			break;
		}
	}
	
	public void PressExitBtn()
	{
		if(heroEquipmetScript == null)
		{
			heroEquipmetScript = transform.GetComponentInParent<HeroEquipmentScript>();
			
			if(heroEquipmetScript == null)
			{
				Debug.LogError("PressSaleBtn : Not Find HeroEquipmentScrpt");
				return;
			}
		}

		switch(currentType)
		{
		case SellType.ITEM:
			heroEquipmetScript.ItemSellInfoExit();		
			break;
		case SellType.GRINDER:
			heroEquipmetScript.GrinderSellInfoExit();	
			break;
		}
	}

	public void Initialize_Grinder(GrinderInformation target, int GoodsPrice, int GoodsCnt)
	{
		if(target == null)
		{
			ItemEmptyLabel.gameObject.SetActive(true);
			ItemEmptyLabel.text = Localization.Get("Text_Grinder_Sell_Empty");
			grinderSlot.gameObject.SetActive(false);
		}
		else
		{
			ItemEmptyLabel.gameObject.SetActive(false);
			grinderSlot.gameObject.SetActive(true);
			grinderSlot.Initialize(target);
		}
		
		currentType = SellType.GRINDER;

		// The item slot is hidden for the same reason the grinder slot is hidden in Initialize.
		itemSlot.gameObject.SetActive(false);

		TitleLabel.text = Localization.Get("Text_Grinder_Sell_Title");
		
		if(ItemEmptyLabel.gameObject.activeSelf)
		{
			DisableSellBtn.SetActive(true);
		}
		else
		{
			DisableSellBtn.SetActive(false);
		}
		
		price.text = string.Format("{0:N0}", GoodsPrice).Replace('.', ',');
		SellCount.text = Localization.Format("Text_Grinder_Sell_Count", GoodsCnt);
	}

}
