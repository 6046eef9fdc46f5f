/*
 * Shows a confirmation popup for one guild shop slot and runs its purchase. GuildShopSlotScript
 * activates the popup and passes itself to Initialize, which copies the slot's product data,
 * localized text and icon. OnBuy starts ProcessBuy, which checks free hero or item space and the
 * user's level, then asks UserDataManager to buy and reports the result. It then reloads the
 * limited-goods dictionary and re-initializes the originating slot so its title and price read the
 * new buy count. Closing only deactivates the GameObject, and the slot tests that active flag
 * before opening the popup again.
 */
using UnityEngine;
using System.Collections;

public class GuildShopBuyPopupScript : MonoBehaviour {
	
	
	
	/// <summary>
	/// Title Name
	/// </summary>
	public UILabel title;
	
	/// <summary>
	/// Content text
	/// </summary>
	public UILabel content;

    /// <summary>
    /// item iconSprite
    /// </summary>
    public UISprite productIcon;

    /// <summary>
    /// GuildShopScript class
    /// </summary>
    public GuildShopScript guildShopScript;



    /// <summary>
    /// Guild ShopSlot
    /// </summary>
    protected GuildShopSlotScript productSlot;
	
	/// <summary>
	/// Product data
	/// </summary>
	protected CProductData productData;
	
	
	/// <summary>
	/// initailize
	/// </summary>
	/// <param name="slot"></param>
	public void Initialize(GuildShopSlotScript slot) {
		// The slot is kept so ProcessBuy can re-initialize it after the purchase; productData is
		// read from it here, so the slot must already have been initialized.
		productSlot = slot;
		productData = slot.productData;

		if (guildShopScript == null) {
            guildShopScript = GetComponentInParent<GuildShopScript>();
		}
		
		// Localization keys are built from the product id, e.g. id 3 gives
		// "Text_ShopProduct_G3_Name".
		string titleLocaKey = "Text_ShopProduct_G" + productData.id + "_Name";
		string title = Localization.Get (titleLocaKey);

        System.Collections.Generic.Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedGoodsInformation = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo buyGoodsInfo = null;
        // TryGetValue leaves buyGoodsInfo null when the dictionary has no entry for this type, and
        // the format below then uses 0 as the buy count.
        limitedGoodsInformation.TryGetValue(productData.productType, out buyGoodsInfo);
        
        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
            case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
                // Only these three types have their title passed through string.Format with the
                // buy count; other titles are shown as stored.
                title = string.Format(title, (buyGoodsInfo == null) ? 0 : buyGoodsInfo.buy_count);
                break;
        }

		this.title.text = title;

		string contentTextKey = "Text_ShopProduct_G" + productData.id + "_Content";
		this.content.text = Localization.Get (contentTextKey);

		productIcon.spriteName = slot.iconSprite.spriteName;
		productIcon.MakePixelPerfect ();
		// The icon is first sized from its pixel-perfect size with 120 as the target; the switch
		// below then overrides the dimensions with fixed values for the listed types, and other
		// types keep the computed size.
		Vector2 vec = UtilFunctions.GetSpriteResize (productIcon.localSize, 120);
		productIcon.SetDimensions ((int)vec.x, (int)vec.y);

		switch (productData.productType) {
		case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
			{
				productIcon.SetDimensions (140, 140);
				break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
			{
				productIcon.SetDimensions (140, 140);
				break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
			{
				productIcon.SetDimensions (82, 120);
				break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
			{
				productIcon.SetDimensions (92, 132);
				break;
			}
		case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
		case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
			{
				productIcon.SetDimensions (102, 92);
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Buy callback
	/// </summary>
	public void OnBuy() {
		StartCoroutine (ProcessBuy(productData.productType));
	}
	
	
	/// <summary>
	/// Proccess buy
	/// </summary>
	private IEnumerator ProcessBuy(CProductData.PRODUCT_TYPE type) {
		
		
		//Slot
		switch(type){
		case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
		case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
		case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
		case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
		case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
		case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
		case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
		case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:{
			// For these types a full hero inventory stops the purchase with a yes/no box. When its
			// callback reports false, the popup and shop close and the world map moves to the
			// inventory. Either answer ends the coroutine without buying.
			bool bHasFull = UserDataManager.Instance().HasHeroFull;
			if(bHasFull == true){
				bool bSuccess = false;
				yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", delegate(bool isSuccess) {
					bSuccess = isSuccess;
				}, "Text_SlotSceenMove", "Text_Close");
				
				if(bSuccess == false){
					
					WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
					if(worldmapScript){
						UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopUIOnOff, Vector3.zero);
						this.OnClose();
						worldmapScript.CloseGuildShopToInventroy();
					}
				}
				
				yield break;
			}
			break;						
			}
		case CProductData.PRODUCT_TYPE.GUILD_ITEM00:{
			// GUILD_ITEM00 follows the same flow, checked against the item inventory and using the
			// item text key.
			bool bItemHasFull = UserDataManager.Instance().HasItemFull;
			if(bItemHasFull == true){
				bool bSuccess = false;
				yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", delegate(bool isSuccess) {
					bSuccess = isSuccess;
				}, "Text_SlotSceenMove", "Text_Close");
				
				if(bSuccess == false){
					
					WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
					if(worldmapScript){
						UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopUIOnOff, Vector3.zero);
						this.OnClose();
						worldmapScript.CloseGuildShopToInventroy();
					}
				}
				
				yield break;
			}
			break;			
			}
		}
		
		
		//level check
		if (UserDataManager.Instance ().userinfo.level < productData.buyLevel) {
			string msg = string.Format (Localization.Get ("Text_CrystalShop_BuyLevelLimit"), productData.buyLevel);
			yield return MessageBox.ShowOk (msg, delegate(bool _) {
			}, "Text_OK");
			yield break;
		} 


		
		//Success buy?
		bool bSucceed = false;
		// BuyResource runs to completion inside this coroutine and reports through the callback;
		// bSucceed stays false if the callback is never invoked.
		yield return StartCoroutine (UserDataManager.Instance ().BuyResource (type, delegate(bool isSuccess) {				
			bSucceed = isSuccess;
		}));
		
		// bBuyComplete decides at the end whether the popup closes. On success it becomes the
		// negation of the OK box's callback value; on failure it is false, so the popup stays
		// open.
		bool bBuyComplete = true;
		if (bSucceed == true) {
			RefreshMyInfo();
			
			switch (productData.productType) {
			case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
			case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
			case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
			case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
			case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
			case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
			case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
			case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
			case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
			case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
			case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:{
				yield return MessageBox.ShowOk ("Text_CrystalShop_BuySuccessToMail", delegate(bool b) {
					bBuyComplete = !b;
				}, "Text_OK", 10001);
				break;
				}
			default:{
				yield return MessageBox.ShowOk ("Text_CrystalShop_BuySuccess", delegate(bool b) {
					bBuyComplete = !b;
				}, "Text_OK", 10001);
				break;
				}
			}				
		} else {	
			yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", delegate(bool _) {}, "Text_OK", 10001);			
			bBuyComplete = false;
		}



        // The limited-goods dictionary is reloaded after both success and failure, behind a
        // loading overlay that is destroyed once the request coroutine finishes.
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
        loading.SendMessage("SetDestroy");

        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
            case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
            case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
            case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
            case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
                // Re-initializing the slot after the reload makes it read the updated buy count,
                // so its title, price and the guild point check match the next purchase; doing
                // this before GetLimitedGoodsInfo would show the old values.
                this.productSlot.Initialize(productData);
                break;
        }
		
		if (bBuyComplete)
        {
			OnClose();
		}

		yield return null;
	}
	
	private void RefreshMyInfo()
    {
        
		WorldMapScript worldScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(null != worldScript)
		{
            worldScript.RefreshMyInfo();
        }
	}

	
	/// <summary>
	/// Close Callback
	/// </summary>
	public void OnClose() {
		// Only hides the popup: the fields stay set until the next Initialize, and
		// GuildShopSlotScript.OnBuy treats an inactive popup as free to reopen.
		this.gameObject.SetActive(false);
	}
}
