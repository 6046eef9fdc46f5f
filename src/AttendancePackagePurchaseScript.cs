using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Attendance package pop-up; unlike the others, closing it does not store the date, so callers
/// must call TodayPopUpShown.
/// </summary>
public class AttendancePackagePurchaseScript : MonoBehaviour
{
    #region PUBLIC_MEMBER

    CProductData productData;
    public GameObject Container;

    public UITexture BgTexture;

    public UILabel PurchaseDuration;

    #endregion PUBLIC_MEMBER

    #region PUBLIC_METHOD

    public AttendancePackagePurchaseScript()
    {
    }


    public void Initialize(CProductData productData)
    {
        StartCoroutine(InitializeProcess(productData));
    }

    #endregion PUBLIC_METHOD

    #region PROTECTED_MEMBER

    protected static string popUpCheckKey = "LastCheckedAttendancePackagePurchase";

    #endregion PROTECTED_MEMBER

    #region PROTECTED_METHOD

    protected IEnumerator InitializeProcess(CProductData productData)
    {
        if (null == productData)
        {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        GameObject loading = UtilFunctions.GetLoadingProgress();

        // The banner name uses the text after the last underscore of the enum name, e.g. a type
        // ending in "_3" loads attendance_package_3.jpg.
        string productTypeStr = productData.productType.ToString();

        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG(string.Format("attendance_package_{0}.jpg", productTypeStr.Substring(productTypeStr.LastIndexOf('_') + 1)), (byte[] r) => { if (null != r)
                                                                                                        {
                                                                                                            //create new two dimensional image
                                                                                                            Texture2D new2DTexture = new Texture2D((int)BgTexture.width, (int)BgTexture.height, TextureFormat.RGB24, false);

                                                                                                            //load image
                                                                                                            if (new2DTexture && new2DTexture.LoadImage(r))
                                                                                                            {
                                                                                                                //apply texture
                                                                                                                BgTexture.mainTexture = new2DTexture;
                                                                                                            }
                                                                                                        }
                                                                                }			
        ));

        // The indexer throws if the server sent no attendance info for this type, so that info
        // must be loaded before the pop-up opens.
        AttendancePackageInformation packageInfo = UserDataManager.Instance().attendancePackageInformation[productData.productType];
        // Hours are shown on a 12-hour clock: 0 shows as 12 AM, 12 as 12 PM, 15 as 3 PM. Minutes
        // are shown only for the close time.
        PurchaseDuration.text = Localization.Format("Text_DAY_ATTENDANCE_PACKAGE_1", packageInfo.opendate.Month, packageInfo.opendate.Day, Localization.Get(packageInfo.opendate.Hour < 12 ? "Text_GuerillaOpenCloseAM" : "Text_GuerillaOpenClosePM"),
            packageInfo.opendate.Hour < 12 ? (packageInfo.opendate.Hour == 0 ? 12 : packageInfo.opendate.Hour) : (packageInfo.opendate.Hour == 12 ? 12 : packageInfo.opendate.Hour - 12), packageInfo.closedate.Month, packageInfo.closedate.Day,
            Localization.Get(packageInfo.closedate.Hour < 12 ? "Text_GuerillaOpenCloseAM" : "Text_GuerillaOpenClosePM"), packageInfo.closedate.Hour < 12 ? (packageInfo.closedate.Hour == 0 ? 12 : packageInfo.closedate.Hour) : (packageInfo.closedate.Hour == 12 ? 12 : packageInfo.closedate.Hour - 12), packageInfo.closedate.Minute);

        // Here the loading overlay is removed before the container appears, the reverse of the
        // other pop-ups.
        loading.SendMessage("SetDestroy");

        Container.SetActive(true);

        yield return null;
    }

    #endregion PROTECTED_METHOD

    #region STATIC_PUBLIC_METHOD

    /// <summary>
    /// Public, because the daily check is made by the caller rather than inside
    /// TryGetPackageProductData.
    /// </summary>
    public static bool WasPopUpShownToday()
    {
        return UtilFunctions.CheckAnotherDay(popUpCheckKey) == false;
    }

    static bool CanSellThisProduct(CProductData productData)
    {
        return !UtilFunctions.CheckProductTime(productData) && !UtilFunctions.CheckProductOpenDay(productData);
    }

    /// <summary>
    /// Makes no once-a-day check; it only tests buy_enable and the product's sale window for the
    /// given type.
    /// </summary>
    public static bool TryGetPackageProductData(CProductData.PRODUCT_TYPE productType, out CProductData productData)
    {
        productData = null;

        UserDataManager UDM = UserDataManager.Instance();

        BuyGoodsInfo target;
        if (UDM.limitedGoodsInformation.TryGetValue(productType, out target))
        {
            if (!target.buy_enable)
                return false;
        }

        CProductData[] productDataArray = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
        foreach (CProductData _productData in productDataArray)
        {
            if (_productData.productType == productType && CanSellThisProduct(_productData))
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
            bBuyComplete = false;
        }

        if (bBuyComplete)
        {
            // After a purchase the pop-up just closes; nothing is recorded for the day.
            OnClose();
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

    public void OnClose()
    {
        UILoadManager.Instance().Close(gameObject);
    }
    #endregion EVENT_CALLBACK


    /// <summary>
    /// Stores today as the last shown day for every attendance package, since all of them share one
    /// key.
    /// </summary>
    public static void TodayPopUpShown()
    {
        UtilFunctions.StoreNowDateTime(popUpCheckKey);
    }
}
