/*
 * A confirmation popup for one soul-stone shop product, opened by a shop slot. Initialize fills
 * the name, image and description from the product data. OnBuy runs BuyProcess, which checks the
 * player's soul-stone balances against the price. It then either summons heroes through
 * UserDataManager for the five scroll products or buys the resource for any other product.
 * Afterwards it rebuilds the owning shop list and hides itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulStoneShopBuyPopUp : MonoBehaviour
{
    public UILabel          ProductName;
    public UISprite         ProductImage;
    public UILabel          ProductDesc;
    public SoulStoneShopScript ShopScript;
    /// <summary>
    /// Kept by Initialize so that BuyProcess later buys the same product that the popup displayed.
    /// </summary>
    CProductData productData;
    public void Initialize(CProductData productData)
    {
        this.productData = productData;
        // Shares the slot's static helpers so the popup and the slot show the same name, including
        // the purchase count formatted into it, and the same sized icon.
        SoulStoneShopSlot.ProductNameInit(productData, ProductName);

        SoulStoneShopSlot.ProductImageSpriteInit(productData, ProductImage);
        ProductDesc.text = Localization.Get("Text_ShopProduct_P" + productData.id + "_Content");
    }
    /// <summary>
    /// Deactivating the GameObject also stops a BuyProcess coroutine that is still running on it,
    /// so cancelling mid-purchase abandons the steps that remain.
    /// </summary>
    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

    public void OnBuy()
    {
        StartCoroutine(BuyProcess());
    }

    /// <summary>
    /// The currency check runs entirely on the client. An early yield break leaves the popup open
    /// and the shop unchanged. Every other path ends by refreshing the shop and closing the popup.
    /// </summary>
    IEnumerator BuyProcess()
    {
        //재화 체크
        bool canBuy = true;
        string cannotBuyMessage = string.Empty;

        // Soul stones are indexed 0 to 4 as fire, water, forest, light and dark, the same order
        // SoulStoneShopScript uses for its amount labels.
        List<int> soulStoneInfo = UserDataManager.Instance().userSummonResourceInformation.soul_stones;
        BuyGoodsInfo buyInfo = null;
        UserDataManager.Instance().limitedGoodsInformation.TryGetValue(productData.productType, out buyInfo);
        // The price is asked for with the number of times this product type has been bought, or 0
        // when limitedGoodsInformation holds no entry for it.
        int price = productData.GetBuyPrice1(buyInfo == null ? 0 : buyInfo.buy_count);

        // A price type not listed here skips the check entirely, leaving canBuy true.
        switch (productData.priceType1)
        {
            case CProductData.PRICE_TYPE.fire_soulstone :
                if(price > soulStoneInfo[0])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughFireSoulStone");
                }
                break;
            case CProductData.PRICE_TYPE.water_soulstone:
                if (price > soulStoneInfo[1])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughWaterSoulStone");
                }
                break;
            case CProductData.PRICE_TYPE.forest_soulstone:
                if (price > soulStoneInfo[2])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughForestSoulStone");
                }
                break;
            case CProductData.PRICE_TYPE.light_soulstone:
                if (price > soulStoneInfo[3])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughLightSoulStone");
                }
                break;
            case CProductData.PRICE_TYPE.dark_soulstone:
                if (price > soulStoneInfo[4])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughDarkSoulStone");
                }
                break;
            // An all_soulstone price needs the full price in each of the five stones, and every
            // shortfall is reported on its own line. For example, price 100 with stones [150, 80,
            // 200, 50, 300] produces the water message, a newline, then the light message.
            case CProductData.PRICE_TYPE.all_soulstone:
                if (price > soulStoneInfo[0])
                {
                    canBuy = false;
                    cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughFireSoulStone");
                }
                if (price > soulStoneInfo[1])
                {
                    // The first shortfall replaces the empty message; later ones are appended so
                    // no newline leads the text.
                    if (canBuy)
                    {
                        canBuy = false;
                        cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughWaterSoulStone");
                    }
                    else
                        cannotBuyMessage = string.Format("{0}\n{1}", cannotBuyMessage, Localization.Get("Text_SoulStoneShop_NotEnoughWaterSoulStone"));
                }
                if (price > soulStoneInfo[2])
                {
                    if (canBuy)
                    {
                        canBuy = false;
                        cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughForestSoulStone");
                    }
                    else
                        cannotBuyMessage = string.Format("{0}\n{1}", cannotBuyMessage, Localization.Get("Text_SoulStoneShop_NotEnoughForestSoulStone"));
                }
                if (price > soulStoneInfo[3])
                {
                    if (canBuy)
                    {
                        canBuy = false;
                        cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughLightSoulStone");
                    }
                    else
                        cannotBuyMessage = string.Format("{0}\n{1}", cannotBuyMessage, Localization.Get("Text_SoulStoneShop_NotEnoughLightSoulStone"));
                }
                if (price > soulStoneInfo[4])
                {
                    if (canBuy)
                    {
                        canBuy = false;
                        cannotBuyMessage = Localization.Get("Text_SoulStoneShop_NotEnoughDarkSoulStone");
                    }
                    else
                        cannotBuyMessage = string.Format("{0}\n{1}", cannotBuyMessage, Localization.Get("Text_SoulStoneShop_NotEnoughDarkSoulStone"));
                }
                break;
        }

        if (!canBuy)
        {
            // Waits until the player dismisses the box, then stops without contacting the server.
            yield return MessageBox.ShowOk(cannotBuyMessage, (_bool) => { });
            yield break;
        }

        // SOUL_STONE is only a default. doSummon stays false unless the product type is one of the
        // five scrolls.
        SUMMON_TYPE summonType = SUMMON_TYPE.SOUL_STONE;
        bool doSummon = false;
        //뽑기 구매
        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
                summonType = SUMMON_TYPE.SOULSTONE_SCROLL_1;
                doSummon = true;
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
                summonType = SUMMON_TYPE.SOULSTONE_SCROLL_2;
                doSummon = true;
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
                summonType = SUMMON_TYPE.SOULSTONE_SCROLL_3;
                doSummon = true;
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
                summonType = SUMMON_TYPE.SOULSTONE_SCROLL_4;
                doSummon = true;
                break;
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
                summonType = SUMMON_TYPE.SOULSTONE_SCROLL_5;
                doSummon = true;
                break;
        }
        if (doSummon)
        {
            // The loading indicator stays up for the whole server request and is destroyed
            // whatever the result was.
            GameObject loading = UtilFunctions.GetLoadingProgress(0);

            CharacterInformation[] newHero = null;
            yield return StartCoroutine(UserDataManager.Instance().SummonHero(summonType, 0, (resultHero, resultItem, resultGold, resultCash) =>
            {
                // An empty or null hero result is only logged. newHero stays null, so no summon
                // animation plays, but the shop still refreshes below.
                if (resultHero == null || resultHero.Length == 0)
                {
                    Debug.LogError("SummonHero -> resultHero is empty.");
                    return;
                }
                newHero = resultHero;
            }, true));
            loading.SendMessage("SetDestroy");

            // The summon presentation is handed to the shop's SummonScript with the same summon
            // type that was requested.
            if(newHero != null)
                ShopScript.SummonScript.StartSummmonCard(newHero, summonType);
        }
        //소환 스크롤 아닌 애들
        else
        {
            GameObject loading = UtilFunctions.GetLoadingProgress(0);
            bool bSuccess = false;
            // The success flag from the callback is stored but not read. The success message below
            // is shown either way.
            yield return StartCoroutine(UserDataManager.Instance().BuyResource(productData.productType, (_bool) => { bSuccess = _bool; }));
            loading.SendMessage("SetDestroy");

            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (_bool) => { });
        }

        // Rebuilding the shop reloads limited-goods info, so prices and names that depend on buy
        // counts are updated before the popup hides.
        ShopScript.Initialize();
        gameObject.SetActive(false);
    }
}
