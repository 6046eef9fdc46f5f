/*
 * Drives one product slot in the crystal shop. Initialize takes a CProductData, looks up the
 * player's purchase record and daily bonus state in UserDataManager, and turns labels, buttons and
 * containers on or off to show price, sale, bonus text and the product icon. SetTypeContainer and
 * IconSpriteInit are called from Initialize and both read productData, so it must already be set
 * when they run. OnBuy checks level, period and group limits before it opens one of two buy
 * popups. OnReceiveFixedMonthly runs a monthly reward coroutine and then re-runs Initialize, so
 * the slot shows the new bonus state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrystalShopSlot : MonoBehaviour
{
    public UILabel productName;

    //Crystal
    public GameObject crystalBottomContainer;
    public UILabel crystalBonusLabel;

    //item, soul
    public UILabel bottomInfoLabel;

    //package
    public GameObject purchaseBeforeObj;
    /// <summary>
    /// Pre-purchase view used only for MONTHLYKEY; MONTHLY and MONTHLY_2 use purchaseBeforeObj
    /// instead.
    /// </summary>
    public GameObject purchaseBefore15Obj;
    /// <summary>
    /// After-purchase view shared by all three monthly product types.
    /// </summary>
    public GameObject purchaseAfterObj;

    public UILabel monthlyRemainLabel;                  //월정액 만료일.
    public GameObject monthlyReceiveButton;             //월정액 보상지급 버튼.
    public GameObject monthlyDisableButton;             //월정액 지급완료시 버튼.
    /// <summary>
    /// Shown in place of purchaseButton once a one-time limited package (buyLimit above 0, no limit
    /// period) can no longer be bought.
    /// </summary>
    public GameObject growthDisableButton;              //성장패키지 지급완료시 버튼.
    public UILabel packageTitleLabel;

    public GameObject crystal2XContainer;	//2배 판매 중일때 상품 타이틀 밑에 있는 2XCrystal 연출

    public GameObject purchaseButton;

    public UILabel crystalPrice;
    public UILabel goldPrice;
    public UILabel friendPointPrice;
    public UILabel cashPrice;
    public UILabel soulPrice;
    public UILabel honorPrice;
    public GameObject saleContainer;
    public UILabel saleValue;

    public UISprite productIcon;
    /// <summary>
    /// OnBuy opens this popup for products with a currency price, and for real-money products when
    /// IsIOSDev is true.
    /// </summary>
    public CrystalShopBuyPopup crystalShopBuyPopup;
    /// <summary>
    /// OnBuy opens this popup for real-money products when IsIOSDev is false.
    /// </summary>
    public CrystalShopBuyPopup crystalShopBuyPopup_Policy;

    /// <summary>
    /// Assigned by Initialize and read by every other method here, so it must be set before
    /// SetTypeContainer, IconSpriteInit or OnBuy run.
    /// </summary>
    public CProductData productData;

    public void Initialize( CProductData data )
    {
        // A null argument returns at once and leaves the slot, including any earlier productData,
        // as it was.
        if(data == null)
        {
            return;
        }
        productData = data;

        // SetTypeContainer reads productData, so it has to come after the assignment above.
        SetTypeContainer();

        // The raw localized string is kept because it is formatted again with the purchase count
        // further down.
        string tempProductName = Localization.Get("Text_ShopProduct_P" + productData.id.ToString() + "_Name");
        productName.text = tempProductName;

        // These currency labels are hidden first, so a label shown by an earlier Initialize call
        // does not stay visible.
        crystalPrice.gameObject.SetActive(false);
        goldPrice.gameObject.SetActive(false);
        friendPointPrice.gameObject.SetActive(false);
        cashPrice.gameObject.SetActive(false);
        soulPrice.gameObject.SetActive(false);

        //구매오브젝트를 설정한다.
        BuyGoodsInfo buyInfo = null;
        // When there is no record, buyInfo stays null. The code below treats that as zero
        // purchases and, for buy_enable, as still purchasable.
        UserDataManager.Instance().limitedGoodsInformation.TryGetValue(productData.productType, out buyInfo);

        int price = 0;
        // The purchase count is passed so the price can depend on it; with no record, 0 is passed.
        price = productData.GetBuyPrice1((buyInfo == null ? 0 : buyInfo.buy_count));

        // Only the label for the matching price type is shown. NONE and any unlisted type reach
        // default, so all the currency labels stay hidden.
        switch ( productData.priceType1 )
        {
            case CProductData.PRICE_TYPE.gold:
                goldPrice.gameObject.SetActive(true);
                goldPrice.text = price.ToString();
                break;
            case CProductData.PRICE_TYPE.friendshipScore:
                friendPointPrice.gameObject.SetActive(true);
                friendPointPrice.text = price.ToString();
                break;
            case CProductData.PRICE_TYPE.cash:
                crystalPrice.gameObject.SetActive( true );
                crystalPrice.text = price.ToString();
                break;
            case CProductData.PRICE_TYPE.soulcoin:
                soulPrice.gameObject.SetActive(true);
                soulPrice.text = price.ToString();
                break;
            case CProductData.PRICE_TYPE.honor:
                honorPrice.gameObject.SetActive(true);
                honorPrice.text = price.ToString();
                break;
            default:
                break;
        }

        // The localized name can hold a {0} placeholder, which receives the purchase count; for
        // example buy_count 3 shows 3, or 0 when there is no record.
        productName.text = string.Format(tempProductName, (buyInfo == null ? 0 : buyInfo.buy_count));

        // A product counts as real-money when either platform price is non-zero, but the label
        // always shows the Android price as formatted by GetMoneyUnit.
        if(productData.moneyBuy_Android != 0 || productData.moneyBuy_IOS != 0)
        {
            cashPrice.gameObject.SetActive(true);
            cashPrice.text = UtilFunctions.GetMoneyUnit(productData.moneyBuy_Android);

            bool bPurchaseTitle = false;
            // For CASH_1 to CASH_6, bPurchaseTitle becomes true only after at least one purchase.
            // So the 2X title and effect show while the count is zero or unknown, and every other
            // real-money product always hides them.
            switch (data.productType)
            {
                case CProductData.PRODUCT_TYPE.CASH_1:
                case CProductData.PRODUCT_TYPE.CASH_2:
                case CProductData.PRODUCT_TYPE.CASH_3:
                case CProductData.PRODUCT_TYPE.CASH_4:
                case CProductData.PRODUCT_TYPE.CASH_5:
                case CProductData.PRODUCT_TYPE.CASH_6:
                    bPurchaseTitle = (buyInfo == null ? false : buyInfo.buy_count > 0);
                    break;
                default:
                    bPurchaseTitle = true;
                    break;
            }

            if(bPurchaseTitle == true)
            {
                // packageTitleLabel and crystal2XContainer may be unassigned on some slots, so
                // each is null-checked before use.
                if(packageTitleLabel != null)
                {
                    packageTitleLabel.gameObject.SetActive(false);
                }
                if(crystal2XContainer != null)
                {
                    crystal2XContainer.SetActive(false);
                }
            }
            else
            {
                if(packageTitleLabel != null)
                {
                    packageTitleLabel.gameObject.SetActive(true);
                    packageTitleLabel.text = Localization.Get("Text_Crystal_2X");
                }
                if(crystal2XContainer != null)
                {
                    crystal2XContainer.SetActive(true);
                }
            }
        }

        // A saleValue of 0 hides the sale badge; any other value is shown as a percentage, so 20
        // becomes "20%".
        if (productData.saleValue == 0)
        {
            saleValue = null;
            saleContainer.SetActive(false);
        }
        else
        {
            saleContainer.SetActive( true );
            saleValue.text = productData.saleValue.ToString() + "%";
        }

        IconSpriteInit();
    }

    /// <summary>
    /// Shows the bottom area that matches the shop type. For packages it also chooses between the
    /// purchase, receive and completed states, using the purchase record and the daily bonus
    /// information.
    /// </summary>
    public void SetTypeContainer()
    {
        switch (productData.shopType)
        {
            case CProductData.SHOP_TYPE.CRYSTAL:
                // CASH_1 leaves crystalBottomContainer in whatever state it already had and sets
                // no bonus text.
                if(productData.productType == CProductData.PRODUCT_TYPE.CASH_1)
                {
                    break;
                }
                crystalBottomContainer.SetActive(true);

                crystalBonusLabel.text = Localization.Get("Text_ShopProduct_P" + productData.id.ToString() + "_GiveValueText");
                break;

            case CProductData.SHOP_TYPE.ITEM:
            case CProductData.SHOP_TYPE.SOUL:
            case CProductData.SHOP_TYPE.HONOR:
                bottomInfoLabel.gameObject.SetActive( true );
                bottomInfoLabel.text = Localization.Get("Text_ShopProduct_P" + productData.id.ToString() + "_GiveValueText");
                break;

            case CProductData.SHOP_TYPE.PACKAGE:
                bottomInfoLabel.gameObject.SetActive(true);
                bottomInfoLabel.text = Localization.Get("Text_ShopProduct_P" + productData.id.ToString() + "_GiveValueText");

                Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitInfo = UserDataManager.Instance().limitedGoodsInformation;
                string strPackageTitle = Localization.Get("Text_ShopProduct_P" + productData.id.ToString() + "_PackageTitle");
                BuyGoodsInfo buyGoodsInfo = null;
                limitInfo.TryGetValue(productData.productType, out buyGoodsInfo);

                // No purchase record counts as buyable.
                bool bEnable = (buyGoodsInfo == null ? true : buyGoodsInfo.buy_enable);

                DailyBonusInfo bonusInfo = null;
                UserDataManager.Instance().dailyBonusInformation.TryGetValue( productData.productType, out bonusInfo);

                // Monthly products replace bEnable with their own rule: they can be bought again
                // only when there is no bonus record or the bonus has expired.
                switch ( productData.productType )
                {
                    case CProductData.PRODUCT_TYPE.MONTHLY:
                    case CProductData.PRODUCT_TYPE.MONTHLY_2:
                        bEnable = (bonusInfo == null || bonusInfo.BONUS_EXPIRED == true);
                        if(bEnable == true)
                        {
                            purchaseBeforeObj.SetActive(true);
                            purchaseAfterObj.SetActive(false);
                            monthlyDisableButton.SetActive(false);
                            monthlyReceiveButton.SetActive(false);
                            monthlyRemainLabel.gameObject.SetActive(false);
                        }
                        else
                        {
                            // This branch runs only when bonusInfo exists and has not expired, so
                            // the bonusInfo reads below never see null.
                            purchaseBeforeObj.SetActive(false);
                            purchaseAfterObj.SetActive(true);
                            monthlyDisableButton.SetActive(false);
                            monthlyReceiveButton.SetActive(false);
                            purchaseButton.SetActive(false);

                            // While a subscription is active, the receive button shows until the
                            // reward has been taken, and then the disabled button replaces it.
                            if (bonusInfo.BONUS_RECIEVED)
                            {
                                monthlyDisableButton.SetActive(true);
                            }
                            else
                            {
                                monthlyReceiveButton.SetActive(true);
                            }
                            monthlyRemainLabel.gameObject.SetActive(true);
                            // The remaining day count fills the localized format; for example
                            // BONUS_REMAIN_DAY 12 puts 12 into the placeholder.
                            monthlyRemainLabel.text = string.Format(Localization.Get("Text_CrystalShop_RemainTime"), bonusInfo.BONUS_REMAIN_DAY);
                        }
                        // Clearing the title keeps the package title label from being set for
                        // monthly products.
                        strPackageTitle = null;
                        break;
                    // Same flow as the monthly case, except the pre-purchase view is
                    // purchaseBefore15Obj.
                    case CProductData.PRODUCT_TYPE.MONTHLYKEY:
                        bEnable = (bonusInfo == null || bonusInfo.BONUS_EXPIRED == true);
                        if (bEnable == true)
                        {
                            purchaseBefore15Obj.SetActive(true);
                            purchaseAfterObj.SetActive(false);
                            monthlyDisableButton.SetActive(false);
                            monthlyReceiveButton.SetActive(false);
                            monthlyRemainLabel.gameObject.SetActive(false);
                        }
                        else
                        {
                            purchaseBefore15Obj.SetActive(false);
                            purchaseAfterObj.SetActive(true);
                            monthlyDisableButton.SetActive(false);
                            monthlyReceiveButton.SetActive(false);
                            purchaseButton.SetActive(false);

                            if (bonusInfo.BONUS_RECIEVED)
                            {
                                monthlyDisableButton.SetActive(true);
                            }
                            else
                            {
                                monthlyReceiveButton.SetActive(true);
                            }
                            monthlyRemainLabel.gameObject.SetActive(true);
                            monthlyRemainLabel.text = string.Format(Localization.Get("Text_CrystalShop_RemainTime"), bonusInfo.BONUS_REMAIN_DAY);
                        }
                        strPackageTitle = null;
                        break;
                    default:
                       // Other packages fill the title's placeholder with the purchase count, or 0
                       // when there is no record.
                       strPackageTitle = string.Format( strPackageTitle ,( buyGoodsInfo == null ? 0 : buyGoodsInfo.buy_count ) );
                        break;
                }

                // Only one-time limited packages (positive buyLimit, period 0) swap purchaseButton
                // for growthDisableButton. For monthly types, bEnable here holds the bonus-expiry
                // result rather than buy_enable.
                if( productData.buyLimit > 0 && productData.buyLimitPeriod == 0 )
                {
                    purchaseButton.SetActive(bEnable);
                    growthDisableButton.SetActive(!bEnable);
                }

                // A null or empty title leaves packageTitleLabel as it was.
                if( string.IsNullOrEmpty( strPackageTitle ) == false )
                {
                    packageTitleLabel.gameObject.SetActive( true );
                    packageTitleLabel.text = strPackageTitle;
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Picks the icon sprite from iconName, or, when that is empty, from the product type and the
    /// atlas name; then it sizes the sprite.
    /// </summary>
    protected void IconSpriteInit()
    {
        string strIcon = string.IsNullOrEmpty(productData.iconName) == true ? UtilFunctions.GetRewardSpriteName(productData.productType, productIcon.atlas.ToString()) : productData.iconName;
        productIcon.spriteName = strIcon;
        productIcon.MakePixelPerfect();

        //이미지 조각 크기 지정초기화
        Vector2 size = UtilFunctions.GetSpriteResize(productIcon.localSize, 172);
        // The natural sprite size is scaled against 172. The switch below overrides this with
        // fixed dimensions for the listed product types, while PACKAGE_STARTER and unlisted types
        // keep the scaled size.
        productIcon.SetDimensions((int)size.x, (int)size.y);

        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.EXPX2_1440:    //정예 도전 메달 2배 24시간
            case CProductData.PRODUCT_TYPE.EXPX2_4320:  //정예 도전 메달 2배 3일 
            case CProductData.PRODUCT_TYPE.EXPX2_10080:    //정예 도전 메달 2배 1주일 
                {
                    productIcon.SetDimensions( 120, 164 );
                }
                break;
            case CProductData.PRODUCT_TYPE.SUMMON_4STAR: //4숟 소환권
            case CProductData.PRODUCT_TYPE.SUMMON_5STAR: //5숟 소환권
            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_4STAR: //4성 고르기 소환권
            case CProductData.PRODUCT_TYPE.SELECT_SUMMON_5STAR: // 5성 고르기 소환권
            case CProductData.PRODUCT_TYPE.ITEM_FRIEND_SUMMON: // 우적 아이템 소환 10회권
            case CProductData.PRODUCT_TYPE.HERO_FRIEND_SUMMON: // 우적 영웅 소환 10회권
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_1://레어 등급 확정 주문서 
            case CProductData.PRODUCT_TYPE.RARE_SCROLL_HONOR_1:
                {
                    productIcon.SetDimensions( 100, 160 );
                }
                break;
            case CProductData.PRODUCT_TYPE.MAXMON_1: // 지정 최대 레벨업권
            case CProductData.PRODUCT_TYPE.MAXMON_2: // 지정 최대 레벨업권
            case CProductData.PRODUCT_TYPE.MAXMON_3: // 지정 최대 레벨업권
            case CProductData.PRODUCT_TYPE.MAXMON_4: // 지정 최대 레벨업권
            case CProductData.PRODUCT_TYPE.MAXMON_5: // 지정 최대 레벨업권
            case CProductData.PRODUCT_TYPE.SKILLMON_1://지정 스킬업권
            case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
                {
                    productIcon.SetDimensions(116, 168);
                }
                break;
            case CProductData.PRODUCT_TYPE.SUMMON_4TRANSCEND:  //4숟 초월 소환권
            case CProductData.PRODUCT_TYPE.SUMMON_5TRANSCEND: //5숟 초월 소환권
            case CProductData.PRODUCT_TYPE.SUMMON_BLACKSKILLMON:
            case CProductData.PRODUCT_TYPE.SUMMON_BLACKTRANSCEND:
                {
                    productIcon.SetDimensions(126, 178);
                }
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH:
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2:
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3:
                {
                    productIcon.SetDimensions(148, 168);
                }
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_STARTER:
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4:
                {
                    productIcon.SetDimensions(197, 200);
                }
                break;
            case CProductData.PRODUCT_TYPE.GOLD_PACKAGE:
                {
                    productIcon.SetDimensions(200, 175);
                }
                break;
            case CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE:
                {
                    productIcon.SetDimensions(189, 172);
                }
                break;
            case CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE:
                {
                    productIcon.SetDimensions(212, 171);
                }
                break;
            case CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE:
                {
                    productIcon.SetDimensions(219, 204);
                }
                break;
            case CProductData.PRODUCT_TYPE.SEASON3_PACKAGE:
                {
                    productIcon.SetDimensions(205, 207);
                }
                break;
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3:
            case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4:
            {
                productIcon.SetDimensions(208, 208);
                }
                break;
            case CProductData.PRODUCT_TYPE.BLACKSKILLMON_HONOR_1:
            {
                productIcon.SetDimensions(126, 178);
            }
            break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs the purchase-limit checks in a fixed order and shows only the first failure as a
    /// message box. Only when every check passes is a buy popup activated and initialized with the
    /// slot.
    /// </summary>
    public void OnBuy( CrystalShopSlot slot )
    {
        bool bMonth = false;
        bool bWeek = false;
        bool bLevel = false;

        UserInfo userInfo = UserDataManager.Instance().userinfo;
        // The level check fails when the player is below buyLevel or above buyLimitLevel, each
        // limit applying only when it is positive; for example, buyLevel 20 blocks a level 15
        // player.
        if (slot.productData.buyLevel > 0 && userInfo.level < slot.productData.buyLevel)
        {
            bLevel = true;
        }

        if (slot.productData.buyLimitLevel > 0 && userInfo.level > slot.productData.buyLimitLevel)
        {
            bLevel = true;
        }
        Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo> limitInfo = UserDataManager.Instance().limitedGoodsInformation;
        BuyGoodsInfo buyGoodsInfo = null;
        // With no record, neither the period check nor the group check below can block the
        // purchase.
        limitInfo.TryGetValue(productData.productType, out buyGoodsInfo);

        // Limit periods of 7 and 30 block only when the record's buy_enable is false; any other
        // period skips this check.
        switch (slot.productData.buyLimitPeriod)
        {
            case 7:	//주 단위 판매시
                {
                    bWeek = buyGoodsInfo == null ? false : ( buyGoodsInfo.buy_enable == false );
                }
                break;
            case 30:	//월 단위 판매시 
                {
                    bMonth = buyGoodsInfo == null ? false : (buyGoodsInfo.buy_enable == false);
                }
                break;
            default:
                break;
        }

        // The week and month messages take priority over the level message, which in turn takes
        // priority over the group message.
        if (bWeek)
        {
            MessageBox.ShowOk("Text_CantBuyPackageWeekly", (x) => { }, null);
            return;
        }
        else if (bMonth)
        {
            MessageBox.ShowOk("Text_CantBuyPackageMonthly", (x) => { }, null);
            return;
        }

        if (bLevel)
        {
            MessageBox.ShowOk("Text_CantBuyPackageGrowth", (x) => { }, null);
            return;
        }

        //그룹구매체크
        if (!string.IsNullOrEmpty(slot.productData.buyLimitGroup) && (buyGoodsInfo != null && buyGoodsInfo.buy_enable == false))
        {
            // The message key is built from the group name; for example, group "A" gives
            // Text_CantBuyPackageA.
            MessageBox.ShowOk(string.Format("Text_CantBuyPackage{0}", slot.productData.buyLimitGroup), (x) => { }, null);
            return;
        }

        // A first price type of NONE is how real-money products are told apart here.
        if (slot.productData.priceType1 == CProductData.PRICE_TYPE.NONE)
        {
            //캐시템은 IOS 정책 체크
            if (AssetBundleManager.Instance().IsIOSDev == true)
            {
                // With IsIOSDev true the ordinary popup is used; otherwise the policy popup is
                // used.
                crystalShopBuyPopup.gameObject.SetActive(true);
                crystalShopBuyPopup.Initialize(slot);
            }
            else
            {
                crystalShopBuyPopup_Policy.gameObject.SetActive(true);
                crystalShopBuyPopup_Policy.Initialize(slot);
            }
        }
        else
        {
            //일반상품 구매
            crystalShopBuyPopup.gameObject.SetActive(true);
            crystalShopBuyPopup.Initialize(slot);
        }
    }

    public void OnReceiveFixedMonthly( CrystalShopSlot slot )
    {
        // Only MONTHLY, MONTHLY_2 and MONTHLYKEY start a reward coroutine; any other type does
        // nothing.
        if( slot.productData.productType == CProductData.PRODUCT_TYPE.MONTHLY || slot.productData.productType == CProductData.PRODUCT_TYPE.MONTHLY_2 )
        {
            StartCoroutine(RecieveFixedMonthlyProcess());
        }
        else if( slot.productData.productType == CProductData.PRODUCT_TYPE.MONTHLYKEY )
        {
            StartCoroutine(RecieveFixedMonthlyKeyProcess());
        }
    }

    private IEnumerator RecieveFixedMonthlyProcess()
    {
        // Waits for the receive process to finish, then re-runs Initialize so the buttons and
        // remaining days match the updated bonus record.
        yield return StartCoroutine(MiddleMenuScript.FixedMonthlyRecieveProcess(this));
        Initialize(productData);
    }

    private IEnumerator RecieveFixedMonthlyKeyProcess()
    {
        // Same as the monthly flow, but uses the key-specific receive process.
        yield return StartCoroutine(MiddleMenuScript.FixedMonthlyKeyRecieveProcess(this));
        Initialize(productData);
    }
}
