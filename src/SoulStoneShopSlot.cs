/*
 * Shows one product in the soul-stone shop and starts its purchase. Initialize sets the name,
 * icon, description text, price icon and price. It also decides whether the buy button is disabled
 * and whether the gacha info button shows. Scroll products 1 to 5 rotate by week: scroll N can be
 * bought only while SoulStoneShopProperty equals N. OnBuy re-checks that rule and the weekly limit
 * on the skillmon products, then opens the shared buy popup. ProductNameInit and
 * ProductImageSpriteInit are static so the popup can reuse them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulStoneShopSlot : MonoBehaviour
{
    public UILabel ProductName;
    public UISprite ProductImage;
    public UILabel ProductDesc;

    //상품정보
    public GameObject FireStonePriceIcon;
    public GameObject WaterStonePriceIcon;
    public GameObject ForestStonePriceIcon;
    public GameObject LightStonePriceIcon;
    public GameObject DarkStonePriceIcon;
    public GameObject AllStonePriceIcon;
    public UILabel Price;

    public GameObject DisabledBuyButton;
    public UILabel DisabledPrice;

    /// <summary>
    /// Shown only for the five scroll products. For them it opens GachaInfoPopUp through
    /// OnGachaInfo.
    /// </summary>
    public GameObject GachaInfoButton;

    //Popup
    public SoulStoneShopBuyPopUp BuyPopUp;
    public SoulStoneGachaInfoPopUp GachaInfoPopUp;

    public SoulStoneShopScript ShopScript;

    CProductData productData;

    /// <summary>
    /// Called on each clone by SoulStoneShopScript.RefreshProducts after limited-goods info has
    /// been loaded.
    /// </summary>
    public void Initialize(CProductData productData)
    {
        this.productData = productData;

        ProductNameInit(productData, ProductName);
        ProductImageSpriteInit(productData, ProductImage);
        ProductGiveTextInit();

        // All price icons are cleared first because clones inherit the template's state. A price
        // type missing from the switch leaves none visible.
        FireStonePriceIcon.SetActive(false);
        WaterStonePriceIcon.SetActive(false);
        ForestStonePriceIcon.SetActive(false);
        LightStonePriceIcon.SetActive(false);
        DarkStonePriceIcon.SetActive(false);
        AllStonePriceIcon.SetActive(false);
        
        switch(productData.priceType1)
        {
            case CProductData.PRICE_TYPE.all_soulstone:
                AllStonePriceIcon.SetActive(true);
                break;
            case CProductData.PRICE_TYPE.fire_soulstone:
                FireStonePriceIcon.SetActive(true);
                break;
            case CProductData.PRICE_TYPE.water_soulstone:
                WaterStonePriceIcon.SetActive(true);
                break;
            case CProductData.PRICE_TYPE.forest_soulstone:
                ForestStonePriceIcon.SetActive(true);
                break;
            case CProductData.PRICE_TYPE.light_soulstone:
                LightStonePriceIcon.SetActive(true);
                break;
            case CProductData.PRICE_TYPE.dark_soulstone:
                DarkStonePriceIcon.SetActive(true);
                break;
        }

        BuyGoodsInfo buyInfo = null;
        UserDataManager.Instance().limitedGoodsInformation.TryGetValue(productData.productType, out buyInfo);
        // The price uses the same buy-count rule as the popup: the recorded buy_count, or 0 when
        // the product has no limited entry.
        Price.text = UtilFunctions.GetMoneyUnit(productData.GetBuyPrice1(buyInfo == null ? 0 : buyInfo.buy_count));
        DisabledPrice.text = Price.text;


        // For a scroll product, DisabledBuyButton is shown whenever the current week does not
        // match its number. For example, in week 3 only SOULSTONE_SCROLL_3 is left enabled. Other
        // products never show the disabled button or the gacha info button.
        int curPropertyWeek = UserDataManager.Instance().SoulStoneShopProperty;
        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
                DisabledBuyButton.SetActive(curPropertyWeek != 1);
                GachaInfoButton.SetActive(true);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
                DisabledBuyButton.SetActive(curPropertyWeek != 2);
                GachaInfoButton.SetActive(true);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
                DisabledBuyButton.SetActive(curPropertyWeek != 3);
                GachaInfoButton.SetActive(true);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
                DisabledBuyButton.SetActive(curPropertyWeek != 4);
                GachaInfoButton.SetActive(true);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
                DisabledBuyButton.SetActive(curPropertyWeek != 5);
                GachaInfoButton.SetActive(true);
                break;
            default :
                DisabledBuyButton.SetActive(false);
                GachaInfoButton.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Name keys are built from the product id. When the product has a limited-goods entry, the
    /// localized name is used as a format string with buy_count as argument {0}.
    /// </summary>
    public static void ProductNameInit(CProductData productData, UILabel productName)
    {
        string str = Localization.Get("Text_ShopProduct_P" + productData.id + "_Name");
        productName.text = str;

        //제한형 물건
        Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedData = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo buyInfo = null;
        if (limitedData.TryGetValue(productData.productType, out buyInfo))
        {
            productName.text = string.Format(str, buyInfo.buy_count);
        }
    }

    public static void ProductImageSpriteInit(CProductData productData, UISprite productImage)
    {
        // An icon name in the data takes priority; otherwise a sprite name is looked up from the
        // product type and the sprite's atlas.
        string strImage = string.IsNullOrEmpty(productData.iconName) ? UtilFunctions.GetRewardSpriteName(productData.productType, productImage.atlas.ToString()) : productData.iconName;
        productImage.spriteName = strImage;
        productImage.MakePixelPerfect();
        // The native sprite size is resized against 172. Scroll and skillmon products then have
        // fixed dimensions set below, which replace that result.
        Vector2 size = UtilFunctions.GetSpriteResize(productImage.localSize, 172f);
        productImage.SetDimensions((int)size.x, (int)size.y);

        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
                productImage.SetDimensions(92, 148);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SKILLMON:
                productImage.SetDimensions(110, 144);
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_BLACKSKILLMON:
                productImage.SetDimensions(110, 156);
                break;
        }
    }

    /// <summary>
    /// Fills the description line. Scroll products get a countdown to their week. Other products
    /// get their localized give-value text.
    /// </summary>
    private void ProductGiveTextInit()
    {
        int curPropertyWeek = UserDataManager.Instance().SoulStoneShopProperty;

        string giveText = string.Empty;

	    switch (productData.productType)
	    {
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
                {
                    // Weeks run in a cycle of five, so a negative difference wraps by adding 5.
                    // For scroll 2 in week 4, 2 - 4 = -2 becomes 3 weeks; for scroll 4 in week 1
                    // the result is 3 with no wrap. A difference of 0 leaves the text empty.
                    int remainingWeeks = 1 - curPropertyWeek;
                    if (remainingWeeks != 0)
                    {
                        if (remainingWeeks < 0) remainingWeeks += 5;
                        giveText = Localization.Format("Text_SoulStoneShop_CanBuyAfterNWeeks", remainingWeeks);
                    }
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
                {
                    int remainingWeeks = 2 - curPropertyWeek;
                    if (remainingWeeks != 0)
                    {
                        if (remainingWeeks < 0) remainingWeeks += 5;
                        giveText = Localization.Format("Text_SoulStoneShop_CanBuyAfterNWeeks", remainingWeeks);
                    }
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
                {
                    int remainingWeeks = 3 - curPropertyWeek;
                    if (remainingWeeks != 0)
                    {
                        if (remainingWeeks < 0) remainingWeeks += 5;
                        giveText = Localization.Format("Text_SoulStoneShop_CanBuyAfterNWeeks", remainingWeeks);
                    }
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
                {
                    int remainingWeeks = 4 - curPropertyWeek;
                    if (remainingWeeks != 0)
                    {
                        if (remainingWeeks < 0) remainingWeeks += 5;
                        giveText = Localization.Format("Text_SoulStoneShop_CanBuyAfterNWeeks", remainingWeeks);
                    }
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
                {
                    int remainingWeeks = 5 - curPropertyWeek;
                    if (remainingWeeks != 0)
                    {
                        if (remainingWeeks < 0) remainingWeeks += 5;
                        giveText = Localization.Format("Text_SoulStoneShop_CanBuyAfterNWeeks", remainingWeeks);
                    }
                }
                break;
            default :
                giveText = Localization.Get(string.Format("Text_ShopProduct_P{0}_GiveValueText", productData.id));
                break;
        }

        // An empty text hides the description label instead of showing a blank line.
        if (!string.IsNullOrEmpty(giveText))
        {
            ProductDesc.text = giveText;
            ProductDesc.gameObject.SetActive(true);
        }
        else
        {
            ProductDesc.text = string.Empty;
            ProductDesc.gameObject.SetActive(false);
        }
    }

    public void OnBuy()
    {
        StartCoroutine(BuyProcess());
    }

    /// <summary>
    /// The week and the limits are checked again at click time, because they may have changed since
    /// the slot was built. The currency check follows in the popup.
    /// </summary>
    IEnumerator BuyProcess()
    {
        int curPropertyWeek = UserDataManager.Instance().SoulStoneShopProperty;
        
        Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitedData = UserDataManager.Instance().limitedGoodsInformation;

        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
                if (curPropertyWeek != 1)
                {
                    // After the player dismisses the week-change message, the whole shop is
                    // rebuilt so the buttons reflect the new week. No popup opens.
                    yield return MessageBox.ShowOk("Text_SoulStoneShop_WeekChange", (_bool) => { });
                    ShopScript.Initialize();
                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
                if (curPropertyWeek != 2)
                {
                    yield return MessageBox.ShowOk("Text_SoulStoneShop_WeekChange", (_bool) => { });
                    ShopScript.Initialize();
                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
                if (curPropertyWeek != 3)
                {
                    yield return MessageBox.ShowOk("Text_SoulStoneShop_WeekChange", (_bool) => { });
                    ShopScript.Initialize();
                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
                if (curPropertyWeek != 4)
                {
                    yield return MessageBox.ShowOk("Text_SoulStoneShop_WeekChange", (_bool) => { });
                    ShopScript.Initialize();
                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
                if (curPropertyWeek != 5)
                {
                    yield return MessageBox.ShowOk("Text_SoulStoneShop_WeekChange", (_bool) => { });
                    ShopScript.Initialize();
                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_BLACKSKILLMON:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SKILLMON:
                BuyGoodsInfo buyInfo = null;
                // The purchase is refused only when an entry exists with buy_enable false. A
                // product with no limited entry proceeds to the popup.
                if (limitedData.TryGetValue(productData.productType, out buyInfo))
                {
                    if (!buyInfo.buy_enable)
                    {
                        yield return MessageBox.ShowOk("Text_CantBuyPackageWeekly", (_bool) => { });
                        yield break;
                    }
                }
                break;
        }



        // The popup is opened, then filled with this slot's product. Spending happens only when
        // the popup's own OnBuy runs.
        BuyPopUp.gameObject.SetActive(true);
        BuyPopUp.Initialize(productData);
    }

    public void OnGachaInfo()
    {
        GachaInfoPopUp.Initialize(productData.productType);
    }
}
