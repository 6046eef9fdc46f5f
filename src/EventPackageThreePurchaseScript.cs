using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One of three buy buttons in the three-item event pop-up; it must be a child of
/// EventPackageThreePurchaseScript.
/// </summary>
public class EventPackageThreeProductSlot : MonoBehaviour
{
    public UILabel ProductBuyButtonLabel;

    CProductData productData;

    public EventPackageThreeProductSlot()
    {
        
    }

    public void Initialize(CProductData productData)
    {
        ProductBuyButtonLabel.text = string.Format(Localization.Get("Text_Common_Package_BuyButtonText_Android"), UtilFunctions.GetMoneyUnit(productData.moneyBuy_Android));

        this.productData = productData;
    }

    public void OnBuy()
    {
        StartCoroutine(ProcessBuy());
    }

    IEnumerator ProcessBuy()
    {
        // 한번 더 확인     
        bool bCancel = true;
        // A "yes" on this confirmation cancels the purchase, so no server call is made.
        yield return MessageBox.ShowYesNo("Text_EventPackageThree_PopUp", (bool b) => { bCancel = b; });
        if (bCancel)
        {
            yield break;
        }

        //purchase
        bool bSucceed = false;
        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().BuyResource(productData.productType, (bool isSuccess) => { bSucceed = isSuccess; }));
        loading.SendMessage("SetDestroy");

        bool bBuyComplete = true;

        if (bSucceed)
        {
            yield return StartCoroutine(RefreshMyInfo());

            //msg
            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (bool b) => { bBuyComplete = false == b; } );
        }
        else
        {
            //msg
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", (bool _) => { });
            bBuyComplete = false;
        }

        if (bBuyComplete)
        {
            // The private close method is reached through SendMessage; a slot without this parent
            // throws after a completed purchase.
            EventPackageThreePurchaseScript parentPopUpPanel = gameObject.GetComponentInParent<EventPackageThreePurchaseScript>();

            if (null != parentPopUpPanel)
            {
                parentPopUpPanel.SendMessage("OnConfirmToClose");
            }
            else
            {
                throw new Exception("invalid access");
            }
        }
    }

    IEnumerator RefreshMyInfo()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
        yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());
        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (null != worldMapScript)
        {
            worldMapScript.RefreshMyInfo();
            worldMapScript.UpdateNotifies();
        }
        loading.SendMessage("SetDestroy");
    }
}

public class EventPackageThreePurchaseScript : MonoBehaviour
{
    #region PUBLIC_MEMBER

    public List<EventPackageThreeProductSlot> ProductSlotList;
    public GameObject Container;

    public UITexture BgTexture;

    public BackBtnComponent BackButton;

    #endregion PUBLIC_MEMBER

    #region PUBLIC_METHOD

    public EventPackageThreePurchaseScript()
    {
    }

    public void Initialize(List<CProductData> productDataList)
    {
        StartCoroutine(InitializeProcess(productDataList));
    }
    #endregion PUBLIC_METHOD

    #region PROTECTED_MEMBER

    protected static string popUpCheckKey = "LastCheckedEventPackageThreePurchase";

    #endregion PROTECTED_MEMBER

    #region PROTECTED_METHOD

    /// <summary>
    /// Expects the three-entry list from TryGetEventPackageThreeProductData, in
    /// CH_EVENT_PACKAGE_THREE1..3 order.
    /// </summary>
    IEnumerator InitializeProcess(List<CProductData> productDataList)
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();

        int productDataListCount = productDataList.Count;
        // Fewer products than slots is rejected; a longer list would overrun the slot list.
        if (productDataListCount < ProductSlotList.Count)
        {
            throw new Exception("Invalid access");
        }

        for (int _i = 0; _i < productDataListCount; _i++)
        {
            CProductData productData = productDataList[_i];
            if (null == productData)
            {
                throw new Exception("Invalid access");
            }

            ProductSlotList[_i].Initialize(productData);
        }

        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG("christmas_package.jpg", (byte[] r) => { if (null != r)
                                                                                                        {
                                                                                                            //create new two dimensional image
                                                                                                            Texture2D new2DTexture = new Texture2D(BgTexture.width, BgTexture.height, TextureFormat.RGB24, false);

                                                                                                            //load image
                                                                                                            if (new2DTexture && new2DTexture.LoadImage(r))
                                                                                                            {
                                                                                                                //apply texture
                                                                                                                BgTexture.mainTexture = new2DTexture;
                                                                                                            }
                                                                                                        }
                                                                                }			
        ));

        Container.SetActive(true);
        loading.SendMessage("SetDestroy");

        yield return null;
    }

    #endregion PROTECTED_METHOD

    #region STATIC_PUBLIC_METHOD

    static bool WasPopUpShownToday()
    {
        return UtilFunctions.CheckAnotherDay(popUpCheckKey) ? false : true;
    }

    /// <summary>
    /// Any type outside the three event packages is never sellable here; inside, a disallowed
    /// buy_enable blocks it before the time checks.
    /// </summary>
    static bool CanSellThisProduct(CProductData productData)
    {
        switch(productData.productType)
        {    
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1:
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2:
            case CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3:
            {
                BuyGoodsInfo target;
                if (UserDataManager.Instance().limitedGoodsInformation.TryGetValue(productData.productType, out target))
                {
                    if (!target.buy_enable)
                    {
                        return false;
                    }
                }

                return !UtilFunctions.CheckProductTime(productData) && !UtilFunctions.CheckProductOpenDay(productData);

            }
            default:   
                return false;

        }
    }

    public static bool TryGetEventPackageThreeProductData(out List<CProductData> productDataList)
    {
        productDataList = null;

        if (WasPopUpShownToday())
        {
            return false;
        }

        UserDataManager UDM = UserDataManager.Instance();

        BuyGoodsInfo target ;
        // Stepping through the enum assumes THREE1..THREE3 are consecutive; if any one is not
        // buyable, the whole offer is hidden.
        for (CProductData.PRODUCT_TYPE _productType = CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1; _productType <= CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3; _productType++ )
        {
            if (UDM.limitedGoodsInformation.TryGetValue(_productType, out target))
            {
                if (!target.buy_enable)
                {
                    return false;
                }
            }
        }


        // Three slots, one per product type; each is filled at the index given by its offset from
        // THREE1, e.g. THREE3 goes to 2.
        const int productListCount = 3;

        productDataList = new List<CProductData>(productListCount);

        for (int i = 0; i < productListCount; i++)
        {
            productDataList.Add(null);
        }

        CProductData[] productDataArray = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
        foreach (CProductData _productData in productDataArray)
        {
            if (_productData.productType >= CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1 && _productData.productType <= CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3)
            {
                if (!CanSellThisProduct(_productData))
                    continue;

                int i = ((int)_productData.productType) - ((int)CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1);

                productDataList[i] = _productData;
            }
        }

        // If any of the three is not on sale, the pop-up is not offered.
        if (productDataList.Contains(null))
        {
            return false;
        }

        return true;
    }
    
    #endregion STATIC_PUBLIC_METHOD

  
    #region EVENT_CALLBACK   
    public void OnClose()
    {
        // Declining closes the pop-up and suppresses it for today; accepting keeps it open and
        // re-enables the back button.
        MessageBox.ShowYesNo("Text_EventPackageThree_PopUpCloseWarning", (bool r) =>
        {
            if (!r)
            {
                OnConfirmToClose();
            }
            else
            {
                BackButton.SendMessage("OnEnable");
            }
        });
    }

    // 확인버튼 
    private void OnConfirmToClose()
    {
        UtilFunctions.StoreNowDateTime(popUpCheckKey);

        UILoadManager.Instance().Close(gameObject);
    }
    #endregion EVENT_CALLBACK
}
