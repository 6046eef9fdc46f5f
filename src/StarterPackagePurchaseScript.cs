/*
 * Shows a purchase popup for the starter package, offered only to players within a level range,
 * and runs its purchase. A caller obtains the product from TryGetCurrentStarterPackageProductData
 * and passes it to Initialize, which loads the background image before revealing Container. OnBuy
 * purchases the product, refreshes limited goods, mail and the world map on success, then closes
 * unless the result box's callback says otherwise. OnClose stores the current time under
 * popUpCheckKey, the key WasPopUpShownToday checks before the popup is offered again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StarterPackagePurchaseScript : MonoBehaviour {
    #region Const Variables
    protected static string popUpCheckKey = "LastCheckedStarterPackagePurchase";
    #endregion

    #region Variables
    /// <summary>
    /// Assigned in InitializeProcess; ProcessBuy reads its productType, so OnBuy depends on a prior
    /// Initialize.
    /// </summary>
    private CProductData productData;
    public GameObject Container;
    public UITexture BgTexture;
    #endregion

    #region Initialize
    public void Initialize(CProductData productData) {
        StartCoroutine(InitializeProcess(productData));
    }

    protected IEnumerator InitializeProcess(CProductData productData) {
        // Throws before productData or the loading indicator is touched.
        if(productData == null) {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // Null bytes skip the texture; LoadImage resizes tex2d to the decoded image itself.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG("starter_package.jpg", r =>
        {
            if (r == null)
                return;

            Texture2D tex2d = new Texture2D(BgTexture.width, BgTexture.height, TextureFormat.ARGB32, false);
            if (tex2d && tex2d.LoadImage(r))
                BgTexture.mainTexture = tex2d;
        }));



        loading.SendMessage("SetDestroy");

        // The popup content appears only after loading ends, even when no texture was applied.
        Container.SetActive(true);
        yield return null;
    }
    #endregion

    #region Getters/Setters
    private static bool WasPopUpShownToday() {
        return !UtilFunctions.CheckAnotherDay(popUpCheckKey);
    }
    /// <summary>
    /// Both checks must return false for the product to be sellable.
    /// </summary>
    private static bool CanSellThisProduct(CProductData productData) {
        return !UtilFunctions.CheckProductTime(productData) &&
               !UtilFunctions.CheckProductOpenDay(productData);
    }
    public static bool TryGetCurrentStarterPackageProductData(out CProductData productData) {
        productData = null;

        // 팝업 창이 오늘 떴는지 검사
        if(WasPopUpShownToday()) {
            return false;
        }

        var userData = UserDataManager.Instance();

        BuyGoodsInfo buyInfo = null;
        CProductData.PRODUCT_TYPE productType = CProductData.PRODUCT_TYPE.PACKAGE_STARTER;
        // A missing entry does not block the product; only an entry with buy_enable false ends the
        // lookup.
        if (userData.limitedGoodsInformation.TryGetValue(productType, out buyInfo))
        {
            if (!buyInfo.buy_enable)
            {
                return false;
            }
        }

        // 레벨 2-40 플레이어에게만 노출
        int level = userData.userinfo.level;
        // Bounds are inclusive: level 1 and level 41 return false, while levels 2 and 40 continue
        // to the product search.
        if (level < 2)
            return false;
        if (level > 40)
            return false;

        var productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);

        // The first matching sellable entry is returned; the buy and level checks above have
        // already passed by this point.
        foreach (var temp in productDatas)
        {
            // 상품 데이터에서 STARTER를 찾음
            if (temp.productType == productType && CanSellThisProduct(temp))
            {
                productData = temp;
                return true;
            }
        }
        return false;
    }
    #endregion

    #region UI Button Event
    
    public void OnBuy() {
        StartCoroutine(ProcessBuy());
    }

    IEnumerator ProcessBuy()
    {
        bool bSucceed = false;

        var loading = UtilFunctions.GetLoadingProgress(0);
        yield return StartCoroutine(UserDataManager.Instance().BuyResource(productData.productType, isSuccess => {
            bSucceed = isSuccess;
        }));
        loading.SendMessage("SetDestroy");

        // Close by default; a true value from the success box's callback or any failed purchase
        // keeps the popup open.
        var bBuyComplete = true;

        if(bSucceed) {
            yield return StartCoroutine(RefreshMyInfo());

            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", b => {
                bBuyComplete = !b;
            });
        } else {
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", _ => {
            });
            bBuyComplete = false;
        }

        if(bBuyComplete) {
            OnClose();
        }
    }

    IEnumerator RefreshMyInfo()
    {
        // The loading indicator spans both requests and the optional WorldMapScript refresh, run
        // in that order.
        var loading = UtilFunctions.GetLoadingProgress(0);

        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());

        yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());

        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldMapScript != null)
        {
            worldMapScript.RefreshMyInfo();
            worldMapScript.UpdateNotifies();
        }

        loading.SendMessage("SetDestroy");
    }

    public void OnClose() {
        // The time is stored before the popup is closed, on both the button path and the
        // completed-purchase path.
        UtilFunctions.StoreNowDateTime(popUpCheckKey);
        UILoadManager.Instance().Close(gameObject);
    }
    #endregion
}
