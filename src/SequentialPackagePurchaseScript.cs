/*
 * Shows a popup for a chain of four sequential packages, always offering the earliest stage the
 * user can still buy, and runs its purchase. TryGetCurrentSequentialPackageProductData picks the
 * stage and a sellable product for it; Initialize loads that stage's image and reveals Container.
 * After a completed purchase the user data is refreshed and CheckNextSequentialProduct looks up
 * the next stage, re-initializing the same popup with it or closing when none qualifies. Closing
 * by the user goes through a yes/no warning, and every close stamps the time under popUpCheckKey
 * for WasPopUpShownToday.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SequentialPackagePurchaseScript : MonoBehaviour {
    #region Const Variables
    protected static string popUpCheckKey = "LastCheckedSequentialPackagePurchase";
    #endregion

    #region Variables
    /// <summary>
    /// Replaced on each Initialize call, including re-initialization after a purchase; ProcessBuy
    /// buys whatever stage it holds.
    /// </summary>
    private CProductData productData;
    public UITexture ProductImage;
    public GameObject Container;
    public BackBtnComponent BackButton;
    #endregion

    #region Initialize
    public void Initialize(CProductData productData) {
        StartCoroutine(InitializeProcess(productData));
    }

    protected IEnumerator InitializeProcess(CProductData productData) {
        if(productData == null) {
            throw new Exception("Invalid access");
        }

        this.productData = productData;

        var tex_name = "";
        // Only the four sequential stage types pick an image file; any other type leaves tex_name
        // as initialized.
        switch (productData.productType)
        {
            default:
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1:
                tex_name = "sequential_package_1.jpg";
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2:
                tex_name = "sequential_package_2.jpg";
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3:
                tex_name = "sequential_package_3.jpg";
                break;
            case CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4:
                tex_name = "sequential_package_4.jpg";
                break;
        }
        var loading = UtilFunctions.GetLoadingProgress(0);
        // A null result leaves ProductImage unchanged, so on re-initialization the previous
        // stage's image stays until the new one decodes.
        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG(tex_name, r =>
        {
            if (r == null)
                return;

            Texture2D tex2d = new Texture2D(ProductImage.width, ProductImage.height, TextureFormat.ARGB32, false);
            if (tex2d && tex2d.LoadImage(r))
                ProductImage.mainTexture = tex2d;
        }));

        loading.SendMessage("SetDestroy");

        // When re-initialized after a purchase Container is already active, and setting it again
        // changes nothing.
        Container.SetActive(true);
        yield return null;
    }
    #endregion

    #region Getters/Setters
    private static bool WasPopUpShownToday() {
        return !UtilFunctions.CheckAnotherDay(popUpCheckKey);
    }
    /// <summary>
    /// Walks the stages in order and returns the first one that has no entry in
    /// limitedGoodsInformation or whose entry has buy_enable true. For example, with stage 1 and 2
    /// entries disabled and no stage 3 entry, it returns PACKAGE_SEQUENTIAL3; with all four entries
    /// disabled it sets NONE and returns false.
    /// </summary>
    private static bool TryGetCurrentSequentialPackageProductType(out CProductData.PRODUCT_TYPE productType) {
        BuyGoodsInfo buyInfo = null;
        var limitedGoods = UserDataManager.Instance().limitedGoodsInformation;

        productType = CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1;
        if (!limitedGoods.TryGetValue(productType, out buyInfo) || buyInfo.buy_enable)
        {
            return true;
        }

        productType = CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2;
        if (!limitedGoods.TryGetValue(productType, out buyInfo) || buyInfo.buy_enable)
        {
            return true;
        }


        productType = CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3;
        if (!limitedGoods.TryGetValue(productType, out buyInfo) || buyInfo.buy_enable)
        {
            return true;
        }

        productType = CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4;
        if (!limitedGoods.TryGetValue(productType, out buyInfo) || buyInfo.buy_enable)
        {
            return true;
        }

        productType = CProductData.PRODUCT_TYPE.NONE;
        return false;
    }
    private static bool CanSellThisProduct(CProductData productData) {
        return !UtilFunctions.CheckProductTime(productData) &&
               !UtilFunctions.CheckProductOpenDay(productData);
    }
    public static bool TryGetCurrentSequentialPackageProductData(out CProductData productData) {
        productData = null;

        // 팝업 창이 오늘 떴는지 검사
        if(WasPopUpShownToday()) {
            return false;
        }

        // 현재 살 수 있는 패키지 종류를 알아냄
        CProductData.PRODUCT_TYPE productType;
        // Only the chosen stage is searched below; if that stage has no sellable product the
        // method fails rather than trying a later stage.
        if(!TryGetCurrentSequentialPackageProductType(out productType)) {
            // 살 수 있는 패키지가 없음
            return false;
        }

        var productDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);

        // The first PACKAGE-shop entry of the chosen type that passes CanSellThisProduct is
        // returned.
        foreach (var temp in productDatas) {
            // 상품 데이터에서 현재 패키지를 찾음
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

        // Stays true unless the success box's callback passes true or the purchase failed; only a
        // true value moves on to the next stage.
        var bBuyComplete = true;

        if(bSucceed) {
            // Runs before CheckNextSequentialProduct, which reads limitedGoodsInformation to
            // choose the next stage.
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
            CheckNextSequentialProduct();
        }
    }
    IEnumerator RefreshMyInfo()
    {
        var loading = UtilFunctions.GetLoadingProgress(0);

        // Limited goods info is fetched before mail and the world map refresh; the map is updated
        // only if the UI root has a WorldMapScript.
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

    /// <summary>
    /// The lookup repeats the daily check, which reads a time stored only when the popup closes, so
    /// it sees the same stamp as when the popup was opened. With a next stage found the popup
    /// reloads in place; otherwise it closes without the warning.
    /// </summary>
    void CheckNextSequentialProduct() {
        CProductData productData;
        if(TryGetCurrentSequentialPackageProductData(out productData)) {
            Initialize(productData);
        } else {
            OnConfirmToClose();
        }
    }
    public void OnClose() {
        // A false answer closes the popup; a true answer keeps it open and sends OnEnable to
        // BackButton so its enable handling runs again.
        MessageBox.ShowYesNo("Text_SequentialPackage_PopUpCloseWarning", r => {
            if(!r) {
                OnConfirmToClose();
            } else {
                BackButton.SendMessage("OnEnable");
            }
        }, null);
    }
    /// <summary>
    /// Reached from both the warning dialog and the end of the purchase chain, so every close path
    /// stores the time under popUpCheckKey.
    /// </summary>
    void OnConfirmToClose() {
        UtilFunctions.StoreNowDateTime(popUpCheckKey);
        UILoadManager.Instance().Close(gameObject);
    }
    #endregion
}
