/*
 * Shows one guild shop product and gates its purchase. Initialize stores the product data and
 * fills the info text, title, price and icon. The title and price use the user's buy count for
 * this product type from UserDataManager's limited-goods dictionary, or 0 when it has no entry.
 * OnBuy checks guild points and weekly or monthly limits, then opens the shared buy popup, which
 * re-initializes this slot after a purchase.
 */
using UnityEngine;

/// <summary>
/// Slot
/// </summary>
public class GuildShopSlotScript : MonoBehaviour {
	
	/// <summary>
	/// Title Lalel
	/// </summary>
	public UILabel titleLabel;
	
	/// <summary>
	/// Icon sprite
	/// </summary>
	public UISprite iconSprite;
	
	
	public UILabel PriceLabel;
	
	/// <summary>
	/// Dead Lable
	/// </summary>
	public UILabel bottomInfoLabel;
	
	/// <summary>
	/// Product data
	/// </summary>
	public CProductData productData;
	
	/// <summary>
	/// Buy popup
	/// </summary>
	public GuildShopBuyPopupScript buyPopup;
	
	
	/// <summary>
	/// Initialize
	/// </summary>
	/// <param name="data"></param>
	public void Initialize(CProductData data) {
		
		productData = data;
       
		SetTypeContainer ();		
		
		// Set title
		string titleKey = "Text_ShopProduct_G" + productData.id + "_Name";			
		string title = Localization.Get (titleKey);
        
        System.Collections.Generic.Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedGoodsInformation = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo buyGoodsInfo = null;
        limitedGoodsInformation.TryGetValue(productData.productType, out buyGoodsInfo);
        int buyCount = (null == buyGoodsInfo) ? 0 : buyGoodsInfo.buy_count;
       
        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
            case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
                // For these three types the localized title carries a format slot filled with the
                // buy count; e.g. a count of 2 puts 2 into the title.
                title = string.Format(title, buyCount);
                break;
        }

		titleLabel.text = title;
        
		//Set price label
		PriceLabel.text = productData.GetBuyPrice1(buyCount).ToString();
		
	
		//Icon sprite
		IconSpriteInit();
		
	}
	
	/// <summary>
	/// Type에 따라 컨테이너 세팅.
	/// </summary>
	protected void SetTypeContainer () {
		//Dead label
		bottomInfoLabel.gameObject.SetActive (true);
		bottomInfoLabel.text = Localization.Get ("Text_ShopProduct_G" + productData.id + "_GiveValueText");	
	}
	
	
	/// <summary>
	/// Initialize item slot texture
	/// </summary>
	protected void IconSpriteInit() {
		// The sprite name comes from the product type and the atlas's ToString value; the size is
		// computed with 172 as the target and then overridden with fixed dimensions for the listed
		// types.
		string spriteName = UtilFunctions.GetRewardSpriteName(productData.productType, iconSprite.atlas.ToString());
		
		iconSprite.spriteName = spriteName;
		iconSprite.MakePixelPerfect ();
		
		Vector2 vec = UtilFunctions.GetSpriteResize (iconSprite.localSize, 172);
		iconSprite.SetDimensions ((int)vec.x, (int)vec.y);
		
		switch (productData.productType) {
		case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
		case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:{
			iconSprite.SetDimensions (250, 250);
			break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_ITEM00:{
			iconSprite.SetDimensions (100, 160);
			break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:{
			iconSprite.SetDimensions (116, 168);
			break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
		case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:{
			iconSprite.SetDimensions (148, 118);
			break;
			}
		}
	}
	
	
	/// <summary>
	/// Buy callback
	/// </summary>
	public void OnBuy() {
		
		//Is already open popup?
		if (buyPopup.gameObject.activeSelf == true) {
			// Returning while the popup is active keeps a second tap from re-initializing the open
			// popup with this or another slot.
			return;
		}
		
		// 가격에 비해 가진 길드포인트가 부족하면..작동 안함.		
		System.Collections.Generic.Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedGoodsInformation = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo buyGoodsInfo = null;
        limitedGoodsInformation.TryGetValue(productData.productType, out buyGoodsInfo);
		
		// Guild points below the price for the current buy count stop the purchase with a message;
		// points equal to the price are enough.
		if(UserDataManager.Instance().userinfo.guildPoint < productData.GetBuyPrice1((null == buyGoodsInfo) ? 0 : buyGoodsInfo.buy_count))
		{
			MessageBox.ShowOk ("Text_Guild_Point_Enough",delegate(bool _) {}
			);	
			return;
		}

		// 구매제한에 걸리면 작동 안함		
		bool bIsMonth = false;
		bool bIsWeek = false;
		
		// Only periods of 7 and 30 are checked here: with buy_enable false, a period of 7 shows
		// the weekly message and 30 the monthly one. A missing dictionary entry or any other
		// period passes.
		if(productData.buyLimitPeriod == 7){
			bIsWeek = buyGoodsInfo == null ? false : !buyGoodsInfo.buy_enable;
		}else if(productData.buyLimitPeriod == 30){
			bIsMonth = buyGoodsInfo == null ? false : !buyGoodsInfo.buy_enable;
		}
		
		if(bIsWeek){
			MessageBox.ShowOk ("Text_CantBuyPackageWeekly",delegate(bool _) {}
			);	
			return;	
		}		
		if(bIsMonth){
			MessageBox.ShowOk ("Text_CantBuyPackageMonthly",delegate(bool _) {}
			);	
			return;	
		}
		
		// The popup is activated first and then filled from this slot; its active flag is what the
		// check at the top of this method reads.
		buyPopup.gameObject.SetActive (true);
		buyPopup.Initialize (this);
	}
}
