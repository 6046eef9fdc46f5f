using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Costume package pop-up tied to CH_COSTUME_PACKAGE_6 only, shown at most once a day.
/// </summary>
public class CostumePackagePurchaseScript : MonoBehaviour
{
    #region PUBLIC_MEMBER

    public GameObject Container;

    public UITexture BgTexture;

    public BackBtnComponent BackButton;

    public UILabel ProductBuyButtonLabel;

    CProductData productData;

    #endregion PUBLIC_MEMBER

    #region PUBLIC_METHOD

    public CostumePackagePurchaseScript()
    {
    }

    public void Initialize(CProductData productData)
    {
        StartCoroutine(InitializeProcess(productData));
    }
    #endregion PUBLIC_METHOD

    #region PROTECTED_MEMBER

    protected static string popUpCheckKey = "LastCheckedCostumePackagePurchase";

    #endregion PROTECTED_MEMBER

    #region PROTECTED_METHOD

    IEnumerator InitializeProcess(CProductData productData)
    {
        if (null == productData)
        {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        // Price label shows only the Android price through the common package template.
        ProductBuyButtonLabel.text = string.Format(Localization.Get("Text_Common_Package_BuyButtonText_Android"), UtilFunctions.GetMoneyUnit(productData.moneyBuy_Android));

        // The banner name is fixed, so any other costume product still shows this image.
        string tex_name = "snowflower_package.jpg";

        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG(tex_name, (byte[] r) => { if (null != r)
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
    /// Returns false if the pop-up was already closed today, if the limited-goods entry disallows
    /// buying, or if no table entry is in its sale window.
    /// </summary>
    public static bool TryGetCurrentCostumePackageProductData(out CProductData productData)
    {
        productData = null;

        if (WasPopUpShownToday())
        {
            return false;
        }
        

        UserDataManager UDM = UserDataManager.Instance();

        BuyGoodsInfo target;
        if (UDM.limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6, out target))
        {
            if (!target.buy_enable)
            {
                return false;
            }
        }

        CProductData[] productDataArray = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);        
        foreach (CProductData _productData in productDataArray)
        {
            if (_productData.productType == CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6 && !UtilFunctions.CheckProductTime(_productData) && !UtilFunctions.CheckProductOpenDay(_productData))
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
            // Closing records today's date, so a bought package is not offered again today.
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
        // Declining closes and records today's date; accepting keeps the pop-up open and
        // re-enables the back button.
        string msgKey = "Text_CostumePackage_PopUpCloseWarning";
        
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
