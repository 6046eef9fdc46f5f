using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One buy button inside the equipment package pop-up; it must sit under an
/// EquipmentPackagePurchaseScript, because a completed purchase closes that parent.
/// </summary>
public class EquipmentPackageProductSlot : MonoBehaviour
{
    public UILabel ProductBuyButtonLabel;

    CProductData productData;

    public EquipmentPackageProductSlot()
    {
        
    }

    public void Initialize(CProductData productData)
    {
        // Only the Android price field is shown on the button label, formatted through the
        // localized template.
        ProductBuyButtonLabel.text = string.Format(Localization.Get("Text_EquipmentPackage_BuyButtonText_Android"), UtilFunctions.GetMoneyUnit(productData.moneyBuy_Android));

        this.productData = productData;
    }

    public void OnBuy()
    {
        StartCoroutine(ProcessBuy());
    }

    IEnumerator ProcessBuy()
    {
        //purchase
        bool bSucceed = false;
        GameObject loading = UtilFunctions.GetLoadingProgress();
        // The loading overlay stays up for the whole server purchase and is removed whatever the
        // result.
        yield return StartCoroutine(UserDataManager.Instance().BuyResource(productData.productType, (bool isSuccess) => { bSucceed = isSuccess; }));
        loading.SendMessage("SetDestroy");

        bool bBuyComplete = true;

        if (bSucceed)
        {
            // Limited-goods and mail info are refreshed before the success message, so the offer's
            // buy_enable state and any delivered items are current when the dialog appears.
            yield return StartCoroutine(RefreshMyInfo());

            //msg
            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (bool b) => { bBuyComplete = false == b; } );
        }
        else
        {
            //msg
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", (bool _) => { }); 
            // A failed purchase never closes the pop-up, so the player can retry.
            bBuyComplete = false;
        }

        if (bBuyComplete)
        {
            // SendMessage is used because OnConfirmToClose is private on the parent; closing also
            // records today's date so the offer is not shown again today.
            EquipmentPackagePurchaseScript parentPopUpPanel = gameObject.GetComponentInParent<EquipmentPackagePurchaseScript>();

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

    /// <summary>
    /// The world map may be absent from the UI root, in which case only the cached data is
    /// refreshed.
    /// </summary>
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

/// <summary>
/// Pop-up showing the two equipment packages side by side, shown at most once a day until closed or
/// bought.
/// </summary>
public class EquipmentPackagePurchaseScript : MonoBehaviour
{
    #region PUBLIC_MEMBER

    public List<EquipmentPackageProductSlot> ProductSlotList;
    public GameObject Container;

    public UITexture BgTexture;

    public BackBtnComponent BackButton;

    #endregion PUBLIC_MEMBER

    #region PUBLIC_METHOD

    public EquipmentPackagePurchaseScript()
    {
    }

    /// <summary>
    /// Expects the list produced by TryGetEquipmentPackageProductData, indexed in product-type
    /// order.
    /// </summary>
    public void Initialize(List<CProductData> productDataList)
    {
        StartCoroutine(InitializeProcess(productDataList));
    }
    #endregion PUBLIC_METHOD

    #region PROTECTED_MEMBER

    protected static string popUpCheckKey = "LastCheckedEquipmentPackagePurchase";

    #endregion PROTECTED_MEMBER

    #region PROTECTED_METHOD

    IEnumerator InitializeProcess(List<CProductData> productDataList)
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();

        int productDataListCount = productDataList.Count;
        // There must be at least one product per slot; a longer list would overrun the slot list
        // in the loop below.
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

        // If the banner download fails or cannot be decoded, the existing texture stays and the
        // pop-up still opens.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG("equipment_package.jpg", (byte[] r) => { if (null != r)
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

        // The container is activated only after slots and banner are ready, so the player never
        // sees a half-built pop-up.
        Container.SetActive(true);
        loading.SendMessage("SetDestroy");

        yield return null;
    }

    #endregion PROTECTED_METHOD

    #region STATIC_PUBLIC_METHOD

    /// <summary>
    /// True when the stored check date is still today, meaning the pop-up was already closed or
    /// bought today.
    /// </summary>
    static bool WasPopUpShownToday()
    {
        return UtilFunctions.CheckAnotherDay(popUpCheckKey) ? false : true;
    }

    static bool CanSellThisProduct(CProductData productData)
    {
        // Both checks return true when the product is outside its sale time or open day, so both
        // must be false to sell.
        return !UtilFunctions.CheckProductTime(productData) && !UtilFunctions.CheckProductOpenDay(productData);
    }

    public static bool TryGetEquipmentPackageProductData(out List<CProductData> productDataList)
    {
        // On every false return the out list is null or incomplete and must not be used.
        productDataList = null;

        if (WasPopUpShownToday())
        {
            return false;
        }
        

        UserDataManager UDM = UserDataManager.Instance();

        BuyGoodsInfo target;
        // Only the first equipment package's buy_enable is checked; a missing entry counts as
        // still buyable.
        if (UDM.limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1, out target))
        {
            if (!target.buy_enable)
            {
                return false;
            }
        }


        // Matches the range PACKAGE_EQUIPMENT1 to PACKAGE_EQUIPMENT2, which assumes those two enum
        // values are consecutive.
        const int productListCount = 2;

        productDataList = new List<CProductData>(productListCount);

        for (int i = 0; i < productListCount; i++)
        {
            productDataList.Add(null);
        }

        CProductData[] productDataArray = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
        foreach (CProductData _productData in productDataArray)
        {
            if (_productData.productType >= CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1 &&
                _productData.productType <= CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2)
            {
                if (!CanSellThisProduct(_productData))
                    continue;

                // Slot index comes from the enum offset, e.g. PACKAGE_EQUIPMENT1 goes to 0 and
                // PACKAGE_EQUIPMENT2 to 1.
                int i = ((int)_productData.productType) - ((int)CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1);

                productDataList[i] = _productData;
            }
        }

        // Both packages must be on sale; if either is missing, the pop-up is not offered at all.
        if (productDataList.Contains(null))
        {
            return false;
        }

        return true;
    }
    
    #endregion STATIC_PUBLIC_METHOD

    // On click close button
    public void OnClose()
    {
        // A "no" answer closes and suppresses the pop-up for today; "yes" keeps it open and
        // re-enables the back button, which the dialog had taken over.
        MessageBox.ShowYesNo("Text_EquipmentPackage_PopUpCloseWarning", (bool r) =>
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

    // on confirm button
    private void OnConfirmToClose()
    {
        UtilFunctions.StoreNowDateTime(popUpCheckKey);

        UILoadManager.Instance().Close(gameObject);
    }
}
