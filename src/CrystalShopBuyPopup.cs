/*
 * Shows a shop product's purchase popup and runs the purchase. Initialize must run first: it
 * stores the slot and its product data and fills the title, content and icon, and OnBuy and the
 * ProcessBuy coroutine read those stored fields. ProcessBuy runs a fixed chain of checks: resource
 * caps, hero slots, limited stock, level and price. Any check can show a message box and end the
 * coroutine before a server request. Otherwise it asks UserDataManager to buy, reports the result,
 * reloads limited-goods info and re-initializes the slot. When the purchase counts as complete, it
 * may show a growth-package reward message or refresh the shop list, then hides the popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// 패키지 구매 팝업
public class CrystalShopBuyPopup : MonoBehaviour
{
    public UILabel title;
    public UILabel content;
    public UISprite productIcon;
    public InputBoxScript inputBoxScript;
    /// <summary>
    /// Taken from the slot by Initialize. ProcessBuy reads it for the give value, level limit,
    /// price and the choice of success message.
    /// </summary>
    protected CProductData productData;
    /// <summary>
    /// Kept so ProcessBuy can call Initialize on the same slot with the same product data after the
    /// limited-goods info has been reloaded.
    /// </summary>
    protected CrystalShopSlot productSlot;

    public CrystalShopBuyPopup()
    {
    }

    // 초기화(이 함수를 가장 먼저 불러줘야된다)
    public void Initialize(CrystalShopSlot slot)
    {
        productSlot = slot;
        productData = slot.productData;

        // The localization key is built from the product id; for id 12 the key is
        // "Text_ShopProduct_P12_Name", and the content key below follows the same pattern.
        string goodsName = Localization.Get("Text_ShopProduct_P" + productData.id + "_Name");

        Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> buyInfo = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo curBuyGoodsInfo = null;
        // When the dictionary has no entry for this product type, TryGetValue leaves
        // curBuyGoodsInfo null.
        buyInfo.TryGetValue(productData.productType, out curBuyGoodsInfo);
        // Any {0} placeholder in the name is filled with the current purchase count, or 0 when
        // there is no entry. Both branches are cast to object so the conditional expression has
        // one type.
        goodsName = string.Format(goodsName, curBuyGoodsInfo == null ? (object)0 : (object)curBuyGoodsInfo.buy_count);

        title.text = goodsName;
        content.text = Localization.Get("Text_ShopProduct_P" + productData.id + "_Content");

        // The popup reuses the slot's sprite, so the icon matches the slot that was clicked.
        productIcon.spriteName = slot.productIcon.spriteName;
        // MakePixelPerfect gives the native size. That size and 120 go to
        // UtilFunctions.GetSpriteResize, and the result is truncated to whole pixels.
        productIcon.MakePixelPerfect();
        Vector2 spriteSize = UtilFunctions.GetSpriteResize(productIcon.localSize, 120.0f);
        productIcon.SetDimensions((int)spriteSize.x, (int)spriteSize.y);

        #region 특정 아이템에 대한 예외처리.
        // For the listed product types, fixed dimensions replace the size computed above. Any
        // other type keeps the resized size.
        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.EXPX2_1440:
            case CProductData.PRODUCT_TYPE.EXPX2_4320:
            case CProductData.PRODUCT_TYPE.EXPX2_10080:
                productIcon.SetDimensions(88, 120);
                break;
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_1:
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_HONOR_1:
            case CProductData.PRODUCT_TYPE.SUMMON_4STAR:
            case CProductData.PRODUCT_TYPE.SUMMON_5STAR:
            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_4STAR:
            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_5STAR:
            case CProductData.PRODUCT_TYPE.ITEM_FRIEND_SUMMON:
            case CProductData.PRODUCT_TYPE.HERO_FRIEND_SUMMON:
                productIcon.SetDimensions(82, 120);
                break;
            case CProductData.PRODUCT_TYPE.MAXMON_1:
            case CProductData.PRODUCT_TYPE.MAXMON_2:
            case CProductData.PRODUCT_TYPE.MAXMON_3:
            case CProductData.PRODUCT_TYPE.MAXMON_4:
            case CProductData.PRODUCT_TYPE.MAXMON_5:
            case CProductData.PRODUCT_TYPE.SKILLMON_1:
            case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
                productIcon.SetDimensions(92, 132);
                break;
            case CProductData.PRODUCT_TYPE.SUMMON_4TRANSCEND:
            case CProductData.PRODUCT_TYPE.SUMMON_5TRANSCEND:
            case CProductData.PRODUCT_TYPE.SUMMON_BLACKSKILLMON:
            case CProductData.PRODUCT_TYPE.SUMMON_BLACKTRANSCEND:
            case CProductData.PRODUCT_TYPE.BLACKSKILLMON_HONOR_1:
                productIcon.SetDimensions(99, 140);
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_1:
            case CProductData.PRODUCT_TYPE.PACKAGE_2:
            case CProductData.PRODUCT_TYPE.PACKAGE_3:
            case CProductData.PRODUCT_TYPE.PACKAGE_4:
            case CProductData.PRODUCT_TYPE.PACKAGE_5:
            case CProductData.PRODUCT_TYPE.PACKAGE_6:
                productIcon.SetDimensions(136, 136);
                break;
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4:
                productIcon.SetDimensions(140, 140);
                break;
            default:
                break;
        }
        #endregion
    }

    // 구매버튼
    public void OnBuy()
    {
        // The product type is read from the stored productData when the button is pressed, so
        // Initialize must already have run.
        StartCoroutine(ProcessBuy(productData.productType));
    }

    /// <summary>
    /// Each failed check yields a message box and then ends with yield break, so no purchase
    /// request is sent. A check that passes, or a type not listed, falls through to the next stage.
    /// </summary>
    private IEnumerator ProcessBuy(CProductData.PRODUCT_TYPE type)
    {
        // 골드가 199999999개 까지만 채워지도록 예외처리
        switch (type)
        {
            case CProductData.PRODUCT_TYPE.GOLD_70000:
            case CProductData.PRODUCT_TYPE.GOLD_150000:
            case CProductData.PRODUCT_TYPE.GOLD_505000:
            case CProductData.PRODUCT_TYPE.GOLD_1020000:
                // The gold after the purchase is current gold plus GiveValue. For example, with
                // 199,990,000 gold and a give value of 20,000 the sum is 200,010,000, which is
                // over 199,999,999, so the purchase is refused.
                int userGold = UserDataManager.Instance().userinfo.gold;
                userGold += productData.GiveValue;

                if (userGold > 199999999)
                {
                    string msg = Localization.Get("Text_Exceed_UserGold");
                    // The message box is yielded before the coroutine stops. The callback ignores
                    // the result.
                    yield return MessageBox.ShowOk(msg, (_) => { return; }, "Text_OK", 10000);
                    yield break;
                }

                break;

            case CProductData.PRODUCT_TYPE.KEY_100:
            case CProductData.PRODUCT_TYPE.KEY_FRIEND_10:
            case CProductData.PRODUCT_TYPE.KEY_FRIEND_50:
            case CProductData.PRODUCT_TYPE.KEY_HONOR_10:
            case CProductData.PRODUCT_TYPE.KEY_HONOR_100:
                // Same rule as the gold check, but for dungeon cost with a cap of 1999. For
                // example, 1950 plus a give value of 100 is 2050, so the purchase is refused.
                int userDungeonCost = UserDataManager.Instance().userinfo.dungeonCost;
                userDungeonCost += productData.GiveValue;

                if (userDungeonCost > 1999)
                {
                    string msg = Localization.Get("Text_Exceed_UserDGCost");
                    yield return MessageBox.ShowOk(msg, (_) => { return; }, "Text_OK", 10000);
                    yield break;
                }

                break;

            case CProductData.PRODUCT_TYPE.MAXMON_1:
            case CProductData.PRODUCT_TYPE.MAXMON_2:
            case CProductData.PRODUCT_TYPE.MAXMON_3:
            case CProductData.PRODUCT_TYPE.MAXMON_4:
            case CProductData.PRODUCT_TYPE.MAXMON_5:
            case CProductData.PRODUCT_TYPE.SKILLMON_1:
            case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
            case CProductData.PRODUCT_TYPE.SOULHERO:
                // Products in this group are blocked while HasHeroFull is true, whichever button
                // the player then presses.
                bool bHasFull = UserDataManager.Instance().HasHeroFull;
                if (bHasFull)
                {
                    bool bSuccess = false;
                    // The callback stores the Yes/No answer in bSuccess, and the coroutine reads
                    // it after the yield.
                    yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", (bool isSuccess) => { bSuccess = isSuccess; }, "Text_SlotSceenMove", "Text_Close", false, string.Empty, string.Empty, false, 10000);

                    // On a false answer, the shop sound plays and CloseSummonHeroToInventroy runs,
                    // but only if a WorldMapScript is found on the UI root. Both answers then end
                    // the coroutine.
                    if (!bSuccess)
                    {
                        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                        if (worldmapScript)
                        {
                            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopUIOnOff);
                            worldmapScript.CloseSummonHeroToInventroy();
                        }
                    }

                    yield break;
                }
                break;
            case CProductData.PRODUCT_TYPE.FIRE_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.WATER_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.FOREST_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.DARK_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.LIGHT_GHOSTNASSER:
                BuyGoodsInfo nasser = null;
                // A ghost product is blocked only when it has a limited-goods entry whose
                // buy_enable is false. With no entry, the purchase continues.
                if (UserDataManager.Instance().limitedGoodsInformation.TryGetValue(type, out nasser))
                {
                    if (nasser.buy_enable == false)
                    {
                        yield return MessageBox.ShowOk("Text_CantBuyGhostNasser", (_) => { return; }, "Text_OK", 10001);
                        yield break;
                    }
                }
                break;
        }

        // 구매 레벨 제한검사
        if (UserDataManager.Instance().userinfo.level < productData.buyLevel)
        {
            // The localized text is a format string, and the required level fills its placeholder.
            string format = Localization.Get("Text_CrystalShop_BuyLevelLimit");
            string msg = String.Format(format, productData.buyLevel);

            yield return MessageBox.ShowOk(msg, (_) => { return; }, "Text_OK", 10000);
            yield break;
        }

        // 필요자원 보유 검사
        BuyGoodsInfo buyInfo = null;
        // The price depends on how many times the product has been bought, and a missing entry
        // counts as 0 purchases. Only priceType1 is checked, against the matching balance. A price
        // type not listed here skips the balance check.
        UserDataManager.Instance().limitedGoodsInformation.TryGetValue(type, out buyInfo);
        int price = productData.GetBuyPrice1(buyInfo == null ? 0 : buyInfo.buy_count);
        switch (productData.priceType1)
        {
            case CProductData.PRICE_TYPE.cash:
                if (UserDataManager.Instance().userinfo.cash < price)
                {
                    yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughCrystal", (_) => { return; }, "Text_OK", 10001);
                    yield break;
                }
                break;

            case CProductData.PRICE_TYPE.soulcoin:
                if (UserDataManager.Instance().userinfo.soulcoin < price)
                {
                    yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughSoulCoin", (_) => { return; }, "Text_OK", 10001);
                    yield break;
                }
                break;

            case CProductData.PRICE_TYPE.friendshipScore:
                if (UserDataManager.Instance().userinfo.friendshipScore < price)
                {
                    yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughFriendship", (_) => { return; }, "Text_OK", 10001);
                    yield break;
                }
                break;
            case CProductData.PRICE_TYPE.honor:
                if (UserDataManager.Instance().userinfo.honor < price)
                {
                    yield return MessageBox.ShowOk("Text_CrystalShop_NotEnoughHonor", (_) => { return; }, "Text_OK", 10001);
                    yield break;
                }
                break;
        }

        // 서버에 요청
        bool bSucceed = false;

        // [exceptional case] nick name change
        if (type == CProductData.PRODUCT_TYPE.NICKNAMEEDIT)
        {
            // The nickname product needs the input box. Without it, an error is logged and nothing
            // is bought.
            if (inputBoxScript == null) { Debug.LogError("inputBox null"); yield break; }

            bool bOk = false;
            // The input box callback sets bOk, and a false value cancels the purchase.
            yield return inputBoxScript.Initialize((bool b) => { bOk = b; }, "Text_NickName_Title", "Text_NickName_Box", "Text_NickName_Middle");

            if (bOk == false) { yield break; }

            // When UtilFunctions.WordLimitChecker(value, 0, 8, true) returns true, the entered
            // name is treated as invalid and the coroutine stops.
            if (UtilFunctions.WordLimitChecker(inputBoxScript.Input.value, 0, 8, true) == true)
            {
                yield return MessageBox.ShowOk("Text_NickName_Error", (bool b) => { return; }, null, 15000);
                yield break;
            }

            string NameText = Localization.Format("Text_NickName_Change", new object[] { inputBoxScript.Input.value });
            // bOk is reused here to hold the answer from the Yes/No confirmation that shows the
            // new name.
            yield return MessageBox.ShowYesNo(NameText, (bool isSuccess) => { bOk = isSuccess; }, "Text_OK", "Text_Close", false, string.Empty, string.Empty, false, 10000);

            if (bOk) { yield break; }

            // The entered text is sent as the new name, and the callback's result lands in
            // bSucceed.
            yield return StartCoroutine(UserDataManager.Instance().BuyNickNameChange(inputBoxScript.Input.value, (bool isSuccess) => { bSucceed = isSuccess; }));
        }
        // [general case]
        else
        {
            // A loading indicator is created before the request and removed with the "SetDestroy"
            // message once the BuyResource coroutine finishes.
            GameObject buy_loading = UtilFunctions.GetLoadingProgress(0);

            yield return StartCoroutine(UserDataManager.Instance().BuyResource(type, (bool isSuccess) => { bSucceed = isSuccess; }, string.Empty));

            buy_loading.SendMessage("SetDestroy");  // 로딩 해제
        }

        // bBuyComplete starts true. Each success message callback sets it to the negation of the
        // value it receives, and a failure sets it to false. It decides whether the popup shows a
        // reward message, refreshes the shop and closes.
        bool bBuyComplete = true;
        if (bSucceed)
        {
            // After a successful purchase, the world map's player info is refreshed before any
            // message is shown.
            RefreshMyInfo();

            // The message is chosen by product type. Packages, select products and summons use the
            // "BuySuccessToMail" text, and other types use a general or product-specific success
            // text.
            switch (productData.productType)
            {
                case CProductData.PRODUCT_TYPE.PACKAGE_1:
                case CProductData.PRODUCT_TYPE.PACKAGE_2:
                case CProductData.PRODUCT_TYPE.PACKAGE_3:
                case CProductData.PRODUCT_TYPE.PACKAGE_4:
                case CProductData.PRODUCT_TYPE.PACKAGE_5:
                case CProductData.PRODUCT_TYPE.PACKAGE_6:
                case CProductData.PRODUCT_TYPE.SELECT_SUMMON_4STAR:
                case CProductData.PRODUCT_TYPE.SELECT_SUMMON_5STAR:
                case CProductData.PRODUCT_TYPE.SELECT_WEAPON_5:
                case CProductData.PRODUCT_TYPE.SELECT_ARMOR_5:
                case CProductData.PRODUCT_TYPE.SELECT_ROBE_5:
                case CProductData.PRODUCT_TYPE.SELECT_ORB_5:
                case CProductData.PRODUCT_TYPE.SELECT_NECKLACE_5:
                case CProductData.PRODUCT_TYPE.SELECT_RING_5:
                case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1:
                case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2:
                case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3:
                case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4:
                case CProductData.PRODUCT_TYPE.SUMMON_4STAR:
                case CProductData.PRODUCT_TYPE.SUMMON_5STAR:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccessToMail", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;

                case CProductData.PRODUCT_TYPE.SKILLMON_1:
                case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;

                case CProductData.PRODUCT_TYPE.MONTHLYKEY:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;
                case CProductData.PRODUCT_TYPE.MONTHLY:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    // Monthly products show two boxes in turn. The second callback runs last, so
                    // its result is the one that sets bBuyComplete.
                    yield return MessageBox.ShowOk("Text_Shop_Monthly_Completed", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;

                case CProductData.PRODUCT_TYPE.MONTHLY_2:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    yield return MessageBox.ShowOk("Text_Shop_Monthly_Completed2", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;
                case CProductData.PRODUCT_TYPE.NICKNAMEEDIT:
                    yield return MessageBox.ShowOk("Text_NickName_Success", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;
                default:
                    yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (b) => { bBuyComplete = !b; }, "Text_OK", 10001);
                    break;
            }
        }
        else
        {
            // After a failure bBuyComplete is false, so the reward message, the shop refresh and
            // the close below are all skipped.
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", (_) => { return; }, "Text_OK", 10001);
            bBuyComplete = false;
        }

        // Limited-goods info is reloaded after both success and failure, so buy counts, prices and
        // buy_enable are current for the re-initialized slot and the next purchase.
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
        loading.SendMessage("SetDestroy");

        // 보상 수령 체크
        this.productSlot.Initialize(this.productData);
        // The slot has just been re-initialized in both outcomes. Everything below runs only when
        // bBuyComplete is still true.
        if (bBuyComplete)
        {
            if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH || type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2 || type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3 || type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4)
            {
                // The player's level is turned into a reward tier, and the tier selects the
                // amount. For example, PACKAGE_GROWTH3 at level 45 gives tier 43 and amount 550.
                int achieveLevel = GetConvertAchieveLevel(UserDataManager.Instance().userinfo.level, type);
                int amount = GetGrowthPackageRewardAmount(achieveLevel, type);

                // Tier 0 shows the purchase-reward text. Tiers 50, 53 and 57 share the
                // ReachByLevel50 text, with 1, 2 and 5 as its third argument. Tier 60 uses
                // ReachByLevel60 with 5 and 1. Any other tier uses the generic text with the tier
                // and amount.
                if (achieveLevel == 0)
                {
                    yield return MessageBox.ShowOk("Text_GrowthPackage_PurchaseReward", (_) => { return; }, null, 10000);
                }
                else if (achieveLevel == 50)
                {
                    yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GrowthPackage_ReachByLevel50"), achieveLevel, amount, 1), (_) => { return; }, null, 10000, true);
                }
                else if (achieveLevel == 53)
                {
                    yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GrowthPackage_ReachByLevel50"), achieveLevel, amount, 2), (_) => { return; }, null, 10000, true);
                }
                else if (achieveLevel == 57)
                {
                    yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GrowthPackage_ReachByLevel50"), achieveLevel, amount, 5), (_) => { return; }, null, 10000, true);
                }
                else if (achieveLevel == 60)
                {
                    yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GrowthPackage_ReachByLevel60"), achieveLevel, amount, 5, 1), (_) => { return; }, null, 10000, true);
                }
                else
                {
                    yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_GrowthPackage_ReachByLevel"), achieveLevel, amount), (_) => { return; }, null, 10000, true);
                }
            }
            else if (type == CProductData.PRODUCT_TYPE.LEVEL_40 ||
                     type == CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1 || type == CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2 ||
                     type == CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3 || type == CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4)
            {
                // For the level-40 and character packages, the parent CrystalShopScript rebuilds
                // its product list, but only if one exists above this popup.
                CrystalShopScript crystalShopScript = this.GetComponentInParent<CrystalShopScript>();
                if (crystalShopScript != null)
                {
                    crystalShopScript.RefreshShopProducts();
                }
            }

            // Closing happens only on a complete purchase. After a failure the popup stays open.
            OnClose();
        }
    }

    /// <summary>
    /// First maps the level to the highest tier threshold at or below it, then applies each growth
    /// package's own range. For example, level 55 gives 53, and PACKAGE_GROWTH then caps it to 20.
    /// PACKAGE_GROWTH3 at level 40 drops to 0 because 40 is below 43.
    /// </summary>
    private int GetConvertAchieveLevel(int level, CProductData.PRODUCT_TYPE type)
    {
        int achieveLevel = 0;
        if (level < 10) { achieveLevel = 0; }
        else if (level >= 10 && level < 15) { achieveLevel = 10; }
        else if (level >= 15 && level < 20) { achieveLevel = 15; }
        else if (level >= 20 && level < 25) { achieveLevel = 20; }
        else if (level >= 30 && level < 35) { achieveLevel = 30; }
        else if (level >= 30 && level < 40) { achieveLevel = 35; }
        else if (level >= 40 && level < 43) { achieveLevel = 40; }
        else if (level >= 43 && level < 47) { achieveLevel = 43; }
        else if (level >= 47 && level < 50) { achieveLevel = 47; }
        else if (level >= 50 && level < 53) { achieveLevel = 50; }
        else if (level >= 53 && level < 57) { achieveLevel = 53; }
        else if (level >= 57 && level < 60) { achieveLevel = 57; }
        else if (level >= 60) { achieveLevel = 60; }

        // PACKAGE_GROWTH caps the tier at 20. GROWTH2, GROWTH3 and GROWTH4 reset it to 0 below 30,
        // 43 and 53, and cap it at 40, 50 and 60.
        if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH)
        {
            if (level > 20)
            {
                achieveLevel = 20;
            }

        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2)
        {
            if (level > 0 && level < 30)
            {
                achieveLevel = 0;
            }
            else if (level > 40)
            {
                achieveLevel = 40;
            }
        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3)
        {
            if (level > 0 && level < 43)
            {
                achieveLevel = 0;
            }
            else if (level > 50)
            {
                achieveLevel = 50;
            }
        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4)
        {
            if (level > 0 && level < 53)
            {
                achieveLevel = 0;
            }
            else if (level > 60)
            {
                achieveLevel = 60;
            }
        }

        return achieveLevel;
    }

    /// <summary>
    /// Looks up the reward for a tier returned by GetConvertAchieveLevel. A tier or type not listed
    /// gives 0. For example, PACKAGE_GROWTH2 at tier 35 gives 750, and PACKAGE_GROWTH4 gives 400 at
    /// each of its tiers.
    /// </summary>
    private int GetGrowthPackageRewardAmount(int level, CProductData.PRODUCT_TYPE type)
    {
        int amount = 0;
        if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH)
        {
            switch (level)
            {
                case 0:
                    amount = 100;
                    break;
                case 10:
                    amount = 300;
                    break;
                case 15:
                    amount = 600;
                    break;
                case 20:
                    amount = 1100;
                    break;
            }
        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2)
        {
            switch (level)
            {
                case 0:
                    amount = 100;
                    break;
                case 30:
                    amount = 400;
                    break;
                case 35:
                    amount = 750;
                    break;
                case 40:
                    amount = 1250;
                    break;
            }
        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3)
        {
            switch (level)
            {
                case 0:
                    amount = 250;
                    break;
                case 43:
                    amount = 550;
                    break;
                case 47:
                    amount = 900;
                    break;
                case 50:
                    amount = 900;
                    break;
            }
        }
        else if (type == CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4)
        {
            switch (level)
            {
                case 0:
                case 53:
                case 57:
                case 60:
                    amount = 400;
                    break;
            }
        }
        return amount;
    }

    // 내 정보 최신화
    private void RefreshMyInfo()
    {
        // RefreshMyInfo is skipped when the UI root has no WorldMapScript.
        WorldMapScript scr = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (scr != null)
            scr.RefreshMyInfo();
    }

    // 창닫기
    public void OnClose()
    {
        // The popup is deactivated, not destroyed, so its serialized references are kept and
        // Initialize can fill it again for the next product.
        gameObject.SetActive(false);
    }
}
