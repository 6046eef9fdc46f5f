/*
 * Shows a purchase popup for the season 3 package and runs its purchase. A caller first asks
 * TryGetCurrentSeason3PackageProductData for a sellable product, then passes it to Initialize,
 * which loads the background image and reveals Container. OnBuy sends the purchase, refreshes the
 * user's limited goods, mail and world map on success, and closes the popup unless the result
 * box's callback says otherwise. Closing stamps the current time under popUpCheckKey, which
 * WasPopUpShownToday passes to CheckAnotherDay to decide whether the popup is offered again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Season3PackagePurchaseScript : MonoBehaviour {
    #region Const Variables
    /// <summary>
    /// Storage key written by OnClose and read by WasPopUpShownToday; both must use the same
    /// string.
    /// </summary>
    protected static string popUpCheckKey = "LastCheckedSeason3PackagePurchase";
    #endregion

    #region Variables
    /// <summary>
    /// Set by InitializeProcess and read by ProcessBuy, so Initialize must run before OnBuy.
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
        // Rejects a missing product before any state is stored or a loading indicator is created.
        if(productData == null) {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // Waits for the image load; on null bytes the callback returns and BgTexture keeps its
        // current texture. LoadImage resizes tex2d to the decoded image, so the widget size only
        // seeds the allocation.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG("season3_package.jpg", r =>
        {
            if (r == null)
                return;

            Texture2D tex2d = new Texture2D(BgTexture.width, BgTexture.height, TextureFormat.ARGB32, false);
            if (tex2d && tex2d.LoadImage(r))
                BgTexture.mainTexture = tex2d;
        }));



        // Container is shown only after the load finishes, whether or not the image was applied.
        loading.SendMessage("SetDestroy");

        Container.SetActive(true);
        yield return null;
    }
    #endregion

    #region Getters/Setters
    private static bool WasPopUpShownToday() {
        return !UtilFunctions.CheckAnotherDay(popUpCheckKey);
    }
    /// <summary>
    /// A product is sellable only when both the time check and the open-day check return false.
    /// </summary>
    private static bool CanSellThisProduct(CProductData productData) {
        return !UtilFunctions.CheckProductTime(productData) &&
               !UtilFunctions.CheckProductOpenDay(productData);
    }
    public static bool TryGetCurrentSeason3PackageProductData(out CProductData productData) {
        productData = null;

        // 팝업 창이 오늘 떴는지 검사
        if(WasPopUpShownToday()) {
            return false;
        }

        var userData = UserDataManager.Instance();
        BuyGoodsInfo buyInfo = null;
        CProductData.PRODUCT_TYPE productType = CProductData.PRODUCT_TYPE.SEASON3_PACKAGE;
        // A product type with no entry in limitedGoodsInformation is not blocked; only an entry
        // with buy_enable false stops the lookup.
        if (userData.limitedGoodsInformation.TryGetValue(productType, out buyInfo))
        {
            if (!buyInfo.buy_enable)
            {
                return false;
            }
        }

        var productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);

        // Returns the first PACKAGE-shop entry of this type that passes CanSellThisProduct; later
        // matches are ignored.
        foreach (var temp in productDatas) {
            // 상품 데이터에서 SEASON3_PACKAGE를 찾음
            if(temp.productType == productType && CanSellThisProduct(temp)) {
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

        // Defaults to closing; the success box's callback keeps the popup open by passing true,
        // and a failed purchase always keeps it open.
        var bBuyComplete = true;

        if(bSucceed) {
            // Runs before the success message so the refreshed user data is in place when the box
            // appears.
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
        // One loading indicator covers both server requests and the world map refresh; the map is
        // updated only when the UI root carries a WorldMapScript.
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
        // The time is stored only here, so WasPopUpShownToday sees a new stamp only after the
        // popup is closed by the user or after a completed purchase.
        UtilFunctions.StoreNowDateTime(popUpCheckKey);
        UILoadManager.Instance().Close(gameObject);
    }
    #endregion
}
