using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Single-product event package pop-up, shown at most once a day.
/// </summary>
public class EventPackagePurchaseScript : MonoBehaviour
{
    #region PUBLIC_MEMBER

    public GameObject Container;

    public UITexture BgTexture;

    public BackBtnComponent BackButton;

    CProductData productData;

    #endregion PUBLIC_MEMBER

    #region PUBLIC_METHOD

    public EventPackagePurchaseScript()
    {
    }

    public void Initialize(CProductData productData)
    {
        StartCoroutine(InitializeProcess(productData));
    }
    #endregion PUBLIC_METHOD

    #region PROTECTED_MEMBER

    protected static string popUpCheckKey = "LastCheckedEventPackagePurchase";

    #endregion PROTECTED_MEMBER

    #region PROTECTED_METHOD

    /// <summary>
    /// Only EVENT_PACKAGE has a banner name; any other type leaves it empty and the banner load is
    /// expected to return nothing.
    /// </summary>
    IEnumerator InitializeProcess(CProductData productData)
    {
        if (null == productData)
        {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        string tex_name = string.Empty;

        switch (productData.productType)
        {
            case CProductData.PRODUCT_TYPE.EVENT_PACKAGE:
                tex_name = "Chuseok_package.jpg";
                break;
        }


        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG(tex_name, (byte[] r) => { if (null != r)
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

        // The pop-up is shown after the banner attempt whether or not the image loaded.
        Container.SetActive(true);
        loading.SendMessage("SetDestroy");

        yield return null;
    }

    #endregion PROTECTED_METHOD

    #region STATIC_PUBLIC_METHOD

    static bool WasPopUpShownToday()
    {
        return UtilFunctions.CheckAnotherDay(popUpCheckKey) == false;
    }

    /// <summary>
    /// Returns true with the first matching table entry that is within its sale time and open day.
    /// </summary>
    public static bool TryGetCurrentEventPackageProductData(out CProductData productData)
    {
        productData = null;

        if (WasPopUpShownToday()) return false;


        UserDataManager UDM = UserDataManager.Instance();
        const CProductData.PRODUCT_TYPE productType = CProductData.PRODUCT_TYPE.EVENT_PACKAGE;

        BuyGoodsInfo target;
        // A missing limited-goods entry means no purchase limit is known and the offer still
        // counts as buyable.
        if (UDM.limitedGoodsInformation.TryGetValue(productType, out target))
        {
            if(!target.buy_enable)
                return false;
        } 
        CProductData[] productDataArray = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
        foreach (CProductData _productData in productDataArray)
        {
            if (_productData.productType == productType && !UtilFunctions.CheckProductTime(_productData) && !UtilFunctions.CheckProductOpenDay(_productData))
            {
                productData = _productData;
                return true;
            }
        }
        
        return false;
    }

    #endregion STATIC_PUBLIC_METHOD

    #region EVENT_CALLBACK

    /// <summary>
    /// on click buy button
    /// </summary>
    public void OnBuy()
    {
        StartCoroutine(ProcessBuy());
    }

    /// <summary>
    /// process buy button click event
    /// </summary>
    /// <returns></returns>
    IEnumerator ProcessBuy()
    {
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
            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (bool b) => { bBuyComplete = false == b; });
        }
        else
        {
            //msg
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", (bool _) => { });
            // On failure the pop-up stays open and today's date is not stored.
            bBuyComplete = false;
        }

        if (bBuyComplete)
        {
            OnConfirmToClose();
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

    // On click close button
    public void OnClose()
    {
        // Any product type other than EVENT_PACKAGE leaves the message key empty.
        string msgKey = string.Empty;
        switch(productData.productType)
        {
            case CProductData.PRODUCT_TYPE.EVENT_PACKAGE:
                msgKey = "Text_ChuseokPackage_PopUpCloseWarning";
                break;
        }
        
        // Declining closes and records today's date; accepting keeps the pop-up and re-enables the
        // back button.
        MessageBox.ShowYesNo(msgKey, (bool r) =>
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
    #endregion EVENT_CALLBACK
}
