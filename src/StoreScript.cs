/*
 * Runs the in-game item store screen: it fetches the shop package list from UserDataManager, fills
 * a pool of twelve cloned slot views, counts down to the next server refresh and reloads itself
 * when that moment passes. Purchases, paid refreshes and slot unlocks each run as coroutines that
 * confirm through MessageBox, check and deduct the local currency in CheckEnoughGoods, call
 * UserDataManager, then redraw the slots. The bInitializing flag lets Initialize_Goods,
 * RefreshGoodsList and Update skip starting a load while another is in progress. OnBuy must run
 * before Buy or SlotUnlockProcess, since both act on the currentShopItemInfo it stores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameDataEnum;

public class StoreScript : MonoBehaviour {

    #region GoodsList
    public UIScrollView goodsScrollView;
    public UIGrid goodsContainerGrid;
    /// <summary>
    /// Slot views cloned from goodsBase; null until the first InitGoodsList call, after which it
    /// always holds twelve entries.
    /// </summary>
    protected GoodsScript[] goods;
    /// <summary>
    /// Set to the number of packages last received, which can differ from the twelve slot views.
    /// </summary>
    protected int max_slot_count = 0;

    /// <summary>
    /// Template slot, made active only while InitGoodsList clones it and deactivated right after.
    /// </summary>
    public GameObject goodsBase;

    // 상품 리셋 시간 보여주는 텍스트
    public UILabel refreshTime;

    public CommonHeroPopup heroPopup;
    public CommonEtcPopup etcPopup;
    public CommonItemPopup itemPopup;
    public CommonRunePopup runePopUp;
    #endregion

    // 내가 가진 정보
    protected List<ShopItemInformation> goods_list;

    // 상품 변경 시간
    protected System.Nullable<System.DateTime> refreshDate = null;

    protected bool bInitializing = false;

    public void Initialize()
    {
        // Only starts the coroutine, so the goods list is filled later, after the server callback,
        // not before this method returns.
        this.StartCoroutine(Initialize_Goods());
        refreshDate = null;

        if (refreshDate != null)
        {
            PlayerPrefsScript.SetString("StoreRefreshDate", refreshDate.ToString());
        }
    }

    protected IEnumerator Initialize_Goods()
    {
        // A load already in progress makes this call a no-op, which also covers Update calling it
        // every frame once the refresh time has passed.
        if (bInitializing) yield break;

        bInitializing = true;
        
        GameObject loading = UtilFunctions.GetLoadingProgress();
        
        // After a purchase the grid stays visible during the reload; otherwise it is hidden until
        // InitGoodsList shows it again.
        if (bBuyAfterFixGrid == false)
        {
            goodsContainerGrid.gameObject.SetActive(false);
        }

        // Waits for the server call; the callback copies the packages into a new list, so
        // replacing entries in goods_list leaves the list passed in unchanged.
        yield return this.StartCoroutine(UserDataManager.Instance().GetShopPackageList((System.DateTime date, List<ShopItemInformation> goodsList) =>
        {
            refreshDate = date;

            goods_list = new List<ShopItemInformation>();
            goods_list.AddRange(goodsList);
        }));

        InitGoodsList();
        
        // The loading indicator is dismissed only after the slots are filled, and bInitializing is
        // cleared last so Update cannot start another load midway.
        loading.SendMessage("SetDestroy");
        bInitializing = false;

        yield return null;
    }

    void InitGoodsList()
    {
        goodsContainerGrid.gameObject.SetActive(true);
        // Slot views are created only once; later calls reuse them and only reinitialise their
        // contents.
        if (goods == null)
        {
            goodsBase.SetActive(true);

            goods = new GoodsScript[12];

            for (int i = 0; i < 12; ++i)
            {
                GameObject newGoods = UtilFunctions.MakeClone(goodsBase);
                goods[i] = newGoods.GetComponent<GoodsScript>();
            }

            goodsBase.SetActive(false);

            // A post-purchase first build keeps the grid's layout and scroll position and clears
            // the flag; any other first build asks the grid to reposition and resets the scroll
            // view.
            if (bBuyAfterFixGrid == true)
            {
                goodsContainerGrid.repositionNow = false;
                
                bBuyAfterFixGrid = false;
            }
            else
            {
                goodsContainerGrid.repositionNow = true;
                goodsScrollView.ResetPosition();
            }

        }

        // Only the first LOCKED package gets the plain Initialize call, and every later LOCKED one
        // gets the extra true argument. For statuses [open, LOCKED, LOCKED], slot 1 is set up
        // normally and slot 2 with true.
        bool bLockedStart = true;
        for (int i = 0; i < goods.Length; ++i)
        {
            // Slots past the end of goods_list keep whatever they showed before, and packages
            // beyond the twelfth have no slot to appear in.
            if (i < goods_list.Count)
            {
                if (goods_list[i].status == PACKAGE_STATUS_TYPE.LOCKED)
                {
                    if (bLockedStart == false)
                    {
                        goods[i].Initialize(goods_list[i], true);    
                    }
                    else
                    {
                        bLockedStart = false;
                        goods[i].Initialize(goods_list[i]);    
                    }
                }
                else
                {
                    goods[i].Initialize(goods_list[i]);
                }
            }
        }
        max_slot_count = goods_list.Count;
    }

    public void OnRefresh()
    {
        StartCoroutine(RefreshGoodsList());
    }

    /// <summary>
    /// bDriect true skips the confirmation and the cash check and holds bInitializing for an extra
    /// 1.5 seconds after the reload; OnRefresh always passes false.
    /// </summary>
    IEnumerator RefreshGoodsList(bool bDriect = false)
    {
        if (bInitializing) yield break;

        if (bDriect == false)
        {
            bool bCancel = false;

            string msg = Localization.Get("Text_Store_Refresh");

            // The refresh price of 5 is written into the localized message and used again for the
            // cash check below.
            msg = string.Format(msg, 5);

            // The dialog's bool result is stored in bCancel; a true result ends the coroutine
            // without refreshing.
            yield return MessageBox.ShowYesNo(msg, (bool bOK) =>
            {
                bCancel = bOK;
            }, "Text_Refresh", "Text_Cancel", true);

            if (bCancel)
                yield break;


            // Only the local cash value is compared here, nothing is deducted; the refresh itself
            // is left to RefreshShopItems.
            if (UserDataManager.Instance().userinfo.cash < 5)
            {
                yield return MessageBox.ShowOk("Text_Store_NotEnoughCASH", (bool _) =>
                {
                });

                yield break;
            }

        }

        bInitializing = true;
        GameObject loading = UtilFunctions.GetLoadingProgress();

        // Same flow as Initialize_Goods but through RefreshShopItems; the callback replaces both
        // the list and the refresh time.
        yield return this.StartCoroutine(UserDataManager.Instance().RefreshShopItems((System.DateTime date, List<ShopItemInformation> goodsList) =>
        {
            refreshDate = date;

            goods_list = new List<ShopItemInformation>();
            goods_list.AddRange(goodsList);
        }));

        InitGoodsList();
        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Refresh);
        
        loading.SendMessage("SetDestroy");
        
        if (bDriect == true)
            yield return new WaitForSeconds(1.5f);

        bInitializing = false;

        yield return null;
    }

    #region BUY & GOODS_BOX+

    /// <summary>
    /// Package chosen by the last OnBuy call; read later by Buy and SlotUnlockProcess.
    /// </summary>
    protected ShopItemInformation currentShopItemInfo;

    /// <summary>
    /// Popup opened by OnBuy, kept so CloseBuyPopup can hide whichever kind it was.
    /// </summary>
    protected GameObject currentBuyPopup = null;

    public void OnBuy(GoodsScript goods)
    {
        // Stored even for locked or empty slots, so SlotUnlockProcess can find which entry to
        // replace.
        currentShopItemInfo = goods.currentInfo;
        // A null or LOCKED package leads to the unlock flow instead of a purchase popup; with a
        // null package that flow stops after its dialog because currentShopItemInfo is null.
        if (goods.currentInfo != null && goods.currentInfo.status != PACKAGE_STATUS_TYPE.LOCKED)
        {
            switch (goods.currentInfo.package.type)
            {
                case CSDataLibrary.REWARD_TYPE.HERO:
                    {
                        // With a full inventory only the prompt is shown and no buy popup opens,
                        // so currentBuyPopup keeps its previous value.
                        if (UserDataManager.Instance().HasHeroFull == true)
                        {
                            StartCoroutine(CheckHeroInventory(true));
                            break;
                        }

                        heroPopup.gameObject.SetActive(true);
                        heroPopup.Initialize(goods.heroSlot.GetCharacterInformation(), true, true, false, false);
                        currentBuyPopup = heroPopup.gameObject;
                        break;
                    }

                case CSDataLibrary.REWARD_TYPE.ITEM:
                    {
                        if (UserDataManager.Instance().HasItemFull == true)
                        {
                            StartCoroutine(CheckHeroInventory(false));
                            break;
                        }

                        itemPopup.gameObject.SetActive(true);
                        itemPopup.Initialize(goods.currentInfo.package.info.ToItemInfo());
                        currentBuyPopup = itemPopup.gameObject;
                        break;
                    }

                case CSDataLibrary.REWARD_TYPE.RUNE:
                    {
                        if (UserDataManager.Instance().HasRuneFull == true)
                        {
                            StartCoroutine(CheckRuneInventory());
                            break;
                        }

                        runePopUp.gameObject.SetActive(true);
                        runePopUp.Initialize(goods.currentInfo.package.info.ToRuneInfo());
                        currentBuyPopup = runePopUp.gameObject;
                        break;
                    }
                // Any other reward type uses the generic popup, always with the amount string "1".
                default:
                    etcPopup.gameObject.SetActive(true);
                    etcPopup.Initialize(goods.currentInfo.package.type, "1");
                    currentBuyPopup = etcPopup.gameObject;
                    break;
            }
        }
        else
        {
            StartCoroutine(SlotUnlockProcess());
        }
    }

    /// <summary>
    /// bHeorCheck picks the hero or item wording. A false result from the dialog calls
    /// CloseStoreToInventroy on the WorldMapScript found on the UI root, if there is one; a true
    /// result only closes the dialog.
    /// </summary>
    IEnumerator CheckHeroInventory(bool bHeorCheck)
    {
        bool bSuccess = false;

        if( bHeorCheck == true )
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", (bool isSuccess) =>
                {
                    bSuccess = isSuccess;
                }, "Text_SlotSceenMove", "Text_Close");
        else
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", (bool isSuccess) =>
            {
                bSuccess = isSuccess;
            }, "Text_SlotSceenMove", "Text_Close");

        if (bSuccess == false)
        {
            WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            if (worldmapScript != null)
            {
                worldmapScript.CloseStoreToInventroy();
            }
        }
    }


    /// <summary>
    /// Rune counterpart of CheckHeroInventory: a false dialog result calls CloseStoreToInventroy,
    /// and a true one does nothing more.
    /// </summary>
    IEnumerator CheckRuneInventory()
    {
        bool bNo = false;

        yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Rune", (bool no) =>
        {
            bNo = no;
        }, "Text_SlotSceenMove", "Text_Close");

        if (bNo == false)
        {
            WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
            if (worldmapScript != null)
            {
                worldmapScript.CloseStoreToInventroy();
            }
        }
    }

    /// <summary>
    /// Buys by list index: a false dialog result continues, CheckEnoughGoods then deducts the price
    /// locally, and only after that are BuyShopItem and the store reload run.
    /// </summary>
    IEnumerator BuyGoodsTest(int package_index)
    {
        bool bConfirm = false;
        yield return MessageBox.ShowYesNo("Text_Shop_BuyReally", (bool r) =>
        {
            bConfirm = r;
        });

        if (bConfirm == false)
        {
            bool bCheckEnough = false;
            yield return StartCoroutine(CheckEnoughGoods(package_index, (bool r) =>
            {
                bCheckEnough = r;
            }));

            if (bCheckEnough == false)
            {
                yield return this.StartCoroutine(UserDataManager.Instance().BuyShopItem(package_index));
                Initialize();
            }
        }
        yield return null;
    }

    /// <param name="not_enough_goods">True: 재화 부족</param>
    IEnumerator CheckEnoughGoods(int package_index, System.Action<bool> not_enough_goods)
    {
        
        // package_index is used as a position in goods_list, so it must lie in 0..Count-1. For a
        // CASH price of 5, cash 8 becomes 3 and false is reported; with cash 3 nothing changes,
        // the CASH message is shown and true is reported.
        PACKAGE_PRICE_TYPE price_type = goods_list[package_index].package.price_type;
        int price = goods_list[package_index].package.price;
        string not_enough_str = string.Empty;

        bool bNotEnoughGoods = false;
        // A price type other than these three is neither checked nor charged and reports false.
        switch(price_type)
        {
            case PACKAGE_PRICE_TYPE.CASH:
                if (UserDataManager.Instance().userinfo.cash < price)
                    bNotEnoughGoods = true;
                else
                    UserDataManager.Instance().userinfo.cash -= price;
                not_enough_str = "Text_Store_NotEnoughCASH";
                break;
            case PACKAGE_PRICE_TYPE.FRIENDSHIP:
                if (UserDataManager.Instance().userinfo.friendshipScore < price)
                    bNotEnoughGoods = true;
                else
                    UserDataManager.Instance().userinfo.friendshipScore -= price;
                not_enough_str = "Text_Store_NotEnoughFRIENDSHIP";
                break;
            case PACKAGE_PRICE_TYPE.GOLD:
                if (UserDataManager.Instance().userinfo.gold < price)
                    bNotEnoughGoods = true;
                else
                    UserDataManager.Instance().userinfo.gold -= price;
                not_enough_str = "Text_Store_NotEnoughGOLD";
                break;
        }

        if (bNotEnoughGoods)
        {
            yield return MessageBox.ShowOk(not_enough_str, (bool _) =>
            {

            });
        }

        // Called only after any message box has closed; true means the player lacks the currency.
        not_enough_goods(bNotEnoughGoods);
    }

    /// <summary>
    /// Same dialog convention as RefreshGoodsList, where a true result ends the flow. The unlock
    /// price is charged locally by CheckEnoughGoods before the server call.
    /// </summary>
    IEnumerator SlotUnlockProcess()
    {
        bool bCancel = false;
        yield return MessageBox.ShowYesNo("Text_Store_UnlockSlot", (bool bOK) =>
        {
            bCancel = bOK;
        }, "Text_OK", "Text_Cancel");

        if (bCancel || currentShopItemInfo == null)
        {
            // Resets the shared guard on this exit path.
            bInitializing = false;
            yield break;
        }

        bool bNotEnoughGoods = false;
        yield return StartCoroutine(CheckEnoughGoods(currentShopItemInfo.package_index, (bool result)=>{
            bNotEnoughGoods = result;
        }));

        if (bNotEnoughGoods)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();

        ShopItemInformation info = null;
        yield return this.StartCoroutine(UserDataManager.Instance().ShopUnlockSlot((ShopItemInformation result) =>
        {
            info = result;
        }));

        // The entry is matched by reference to the object OnBuy stored and replaced with the
        // server's result; if nothing matches, goods_list stays as it was.
        for (int i = 0; i < goods_list.Count; i++)
        {
            ShopItemInformation shopInfo = goods_list[i];
            if (shopInfo == currentShopItemInfo)
            {
                goods_list[i] = info;
                break;
            }
        }

        // Redraws every slot, so the new entry shows and InitGoodsList's first-LOCKED rule is
        // applied again.
        InitGoodsList();

        loading.SendMessage("SetDestroy");

        yield return MessageBox.ShowOk("Text_Store_BuyComplete", (bool _) =>
        {
        });
    }

    public void CloseBuyPopup()
    {
        if (currentBuyPopup != null)
        {
            currentBuyPopup.SetActive(false);
        }
        // Cleared even when no popup was open.
        currentBuyPopup = null;
    }

    public void Buy()
    {
        // Does nothing if OnBuy has never run.
        if(currentShopItemInfo != null)
        {
            StartCoroutine(BuyProcess(currentShopItemInfo));
        }
    }

    /// <summary>
    /// Set by BuyProcess before reloading and read by Initialize_Goods; it is cleared only inside
    /// InitGoodsList's first-time slot creation.
    /// </summary>
    protected bool bBuyAfterFixGrid = false;
    IEnumerator BuyProcess(ShopItemInformation itemInfo)
    {
        bool bNotEnoughGoods = false;
        yield return StartCoroutine(CheckEnoughGoods(itemInfo.package_index, (bool result) =>
        {
            bNotEnoughGoods = result;
        }));

        if (bNotEnoughGoods)
        {
            yield break;
        }
        
        GameObject loading = UtilFunctions.GetLoadingProgress();
        // The price was already taken from the local balance by CheckEnoughGoods before this
        // server purchase starts.
        yield return this.StartCoroutine(UserDataManager.Instance().BuyShopItem(itemInfo.package_index));
        loading.SendMessage("SetDestroy");

        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopBuy);
        CloseBuyPopup();

        // Set before Initialize so the reload that follows keeps the grid shown.
        bBuyAfterFixGrid = true;
        Initialize();
        yield return null;
    }

    #endregion GOODS_BOX-



    void Update()
    {
        UpdateRefreshTime();
    }

    // 라벨 업데이트
    void UpdateRefreshTime()
    {
        // Remaining time until refreshDate, measured against UserDataManager's Now; a null
        // refreshDate gives zero.
        System.TimeSpan timeSpan = refreshDate == null ? new System.TimeSpan(0) : (System.TimeSpan)(refreshDate -UserDataManager.Instance().Now);
        // This value is in seconds. For 3725 s: sec = 3725 % 60 = 5, min = 125 / 60 ≈ 2.08, hor ≈
        // 1.03, and the int casts give 01:02:05.
        double milliDelta = timeSpan.TotalMilliseconds / 1000;
        double sec = milliDelta % 60;
        double min = (milliDelta % 3600) / 60;
        double hor = milliDelta / 3600;
        refreshTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)hor, (int)min, (int)sec);

        if (refreshDate != null)
        {
            // Once server time passes the refresh moment the store reloads itself, and
            // bInitializing keeps this per-frame check from starting a second load.
            if (refreshDate.Value.Ticks < UserDataManager.Instance().Now.Ticks && bInitializing == false)
            {
                this.StartCoroutine(Initialize_Goods());
            }
        }
    }

    // Lobby로 돌아가기
    public void ToLobby()
    {
        WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();

        if (refreshDate != null)
        {
            // Saves the refresh time through PlayerPrefsScript under StoreRefreshDate before the
            // store closes.
            PlayerPrefsScript.SetString("StoreRefreshDate", refreshDate.ToString());
        }

        // Uses Unity's object truth test; with no WorldMapScript on the UI root, closing is
        // skipped.
        if (worldmapScript)
        {
            worldmapScript.CloseStore();    
        }
    }
}
