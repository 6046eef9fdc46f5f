/*
 * Runs a package purchase popup from asset load to close. CreateAndShowPopup takes the prefab from
 * the load manager and applies the caller's settings. It drops the popup if CanShow or the
 * optional extra check fails. Otherwise it runs InitializeProcess, which loads the background and
 * opens the UI, and then WaitClosing, which polls nowClose. OnClose, a confirmed close dialog or a
 * finished single-purchase buy sets nowClose; the popup then records the "don't show today" key,
 * closes and destroys itself. Product slots call OnBuy, which runs ProcessBuy as a coroutine.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class PackagePurchasePopupScript : MonoBehaviour
{
    public UITexture BgTexture;
    public GameObject Container;

    public List<PackageProductSlot> ProductSlotList;
    public UILabel SalesPeriodLabel;

    public UIToggle DoNotShowAgainTodayToggle;

    /// <summary>
    /// When true, the popup is shown while any slot is still buyable and stays open after a
    /// purchase. When false, every slot must be buyable and a successful purchase closes it.
    /// </summary>
    public bool CanMultiplePurchase;

    public string TexName;

    public string BuyConfirmStr;

    public string DoNotShowConfirmStr;

    /// <summary>
    /// Day key used both to suppress the popup until another day and to record that it was
    /// dismissed. Empty disables both.
    /// </summary>
    public string PopupCheckKey;

    public string CloseConfirmStr;

    public GameObject policyLinkObj = null;

    /// <summary>
    /// Copied from the settings. It skips only the PopupCheckKey day check in CanShow.
    /// </summary>
    bool ignorePopupCheck = false;

    /// <summary>
    /// Polled every frame by WaitClosing. Setting it to true lets the close sequence run.
    /// </summary>
    private bool nowClose = false;
    private bool buyCompleted = false;

    /// <summary>
    /// Caller-supplied options for CreateAndShowPopup. Null or empty overwrite fields leave the
    /// prefab's own values in place.
    /// </summary>
    public class PackagePopupSettings
    {
        public string AssetName;

        public bool IgnorePopupCheck;
        public CProductData.PRODUCT_TYPE[] OverwriteProductTypes;

        public string OverwriteTexName;
        public string SalesPeriodText;

        public Func<bool> AdditionalOptionCheckFunction;
    }

    public static IEnumerator CreateAndShowPopup(PackagePurchasePopupScript.PackagePopupSettings settings)
    {
        if (settings == null)
            yield break;

        GameObject prefab = UtilFunctions.GetPrefabLoadManager().GetAsset(settings.AssetName);
        if (prefab)
        {
            PackagePurchasePopupScript TheScript = prefab.GetComponent<PackagePurchasePopupScript>();
            if (TheScript)
            {
                TheScript.ignorePopupCheck = settings.IgnorePopupCheck;

                // Overwrite types replace slot types by index, so the array must not be longer
                // than ProductSlotList. The prices are refreshed right away, before the
                // availability checks read the types.
                if (settings.OverwriteProductTypes != null)
                {
                    for (int i = 0; i < settings.OverwriteProductTypes.Length; ++i)
                    {
                        PackageProductSlot slot = TheScript.ProductSlotList[i];
                        slot.ProductType = settings.OverwriteProductTypes[i];
                        slot.AfterResetProductType();
                    }
                }

                if (!TheScript.CanShow())
                {
                    GameObject.Destroy(prefab);
                    yield break;
                }

                if (settings.AdditionalOptionCheckFunction != null && !settings.AdditionalOptionCheckFunction())
                {
                    GameObject.Destroy(prefab);
                    yield break;
                }

                if (string.IsNullOrEmpty(settings.OverwriteTexName) == false)
                    TheScript.TexName = settings.OverwriteTexName;

                if (string.IsNullOrEmpty(settings.SalesPeriodText) == false)
                    TheScript.SalesPeriodLabel.text = settings.SalesPeriodText;

                // The object is activated before InitializeProcess because StartCoroutine needs an
                // active GameObject.
                prefab.gameObject.SetActive(true);

                yield return TheScript.StartCoroutine(TheScript.InitializeProcess());

                yield return TheScript.StartCoroutine(TheScript.WaitClosing());
            }
        }
        else
        {
            yield break;
        }
    }

    protected bool CanShow()
    {
        // The day check is skipped when the settings ask for it or when no key is set.
        if (!ignorePopupCheck && !string.IsNullOrEmpty(PopupCheckKey))
        {
            if (UtilFunctions.CheckAnotherDay(PopupCheckKey) == false)
                return false;
        }

        BuyGoodsInfo info = null;

        // Multiple-purchase mode needs at least one slot with a buy_enable entry. Otherwise every
        // slot must have an entry with buy_enable set, and any missing entry rejects the popup.
        if (CanMultiplePurchase)
        {
            bool bSki = false;

            foreach (PackageProductSlot slot in ProductSlotList)
            {
                if (UserDataManager.Instance().limitedGoodsInformation.TryGetValue(slot.ProductType, out info) && info.buy_enable == true)
                {
                    bSki = true;
                    break;
                }
            }

            if (!bSki)
                return false;
        }
        else
        {
            foreach (PackageProductSlot slot in ProductSlotList)
            {
                if (!UserDataManager.Instance().limitedGoodsInformation.TryGetValue(slot.ProductType, out info) || info.buy_enable == false)
                    return false;
            }
        }

        return true;
    }

    IEnumerator InitializeProcess()
    {
		UnityEngine.Debug.Log("PakcagePurchasePopupScript.InitializeProcess start.");

        GameObject loading = UtilFunctions.GetLoadingProgress();

        // The container stays hidden while the background JPG loads. If the bytes are null or fail
        // to decode, BgTexture keeps its current texture.
        Container.gameObject.SetActive(false);
        
        yield return StartCoroutine(AssetBundleManager.Instance().LoadBytesJPG(TexName, r => 
                                    {
                                        if (r != null)
                                        {
                                            // The texture is created at the widget's size, and
                                            // LoadImage then resizes it to the image's real
                                            // dimensions.
                                            Texture2D tex = new Texture2D(BgTexture.width, BgTexture.height, TextureFormat.RGB24, false);
                                            if (tex)
                                            {
                                                if (tex.LoadImage(r))
                                                    BgTexture.mainTexture = tex;
                                            }
                                        }
                                    }));

        Container.gameObject.SetActive(true);

		if(null != policyLinkObj)
		{
			// The policy link is hidden on iOS dev builds and shown otherwise. Without a link
			// object this step does nothing.
			if( AssetBundleManager.Instance().IsIOSDev == true )
			{
				policyLinkObj.SetActive( false );
			}
			else
			{
				policyLinkObj.SetActive( true );
			}
		}

        loading.SendMessage("SetDestroy");

        UILoadManager.Instance().Open(this.gameObject, true);

		UnityEngine.Debug.Log("PakcagePurchasePopupScript.InitializeProcess finish.");
    }

    IEnumerator WaitClosing()
    {
		UnityEngine.Debug.Log("PakcagePurchasePopupScript.WaitClosing start.");

        nowClose = false;

        // Waits one frame per loop until a close path sets nowClose.
        while(nowClose == false)
            yield return null;

        if (!string.IsNullOrEmpty(PopupCheckKey))
        {
            // A missing toggle counts as checked, so the key is stored on every close. With a
            // toggle, only a checked one stores it.
            if (DoNotShowAgainTodayToggle == null || DoNotShowAgainTodayToggle.value == true)
            {
                UtilFunctions.StoreNowDateTime(PopupCheckKey);
            }
        }

        UILoadManager.Instance().Close(this.gameObject);
        GameObject.Destroy(this.gameObject);

		UnityEngine.Debug.Log("PakcagePurchasePopupScript.WaitClosing finish.");
    }

    public void OnBuy(CProductData.PRODUCT_TYPE productType)
    {
        StartCoroutine(ProcessBuy(productType));
    }

    IEnumerator ProcessBuy(CProductData.PRODUCT_TYPE productType)
    {
        if (!string.IsNullOrEmpty(BuyConfirmStr))
        {
            bool bCancel = true;
            // The dialog callback's argument is treated as "cancel" when true. bCancel starts
            // true, so if the callback never runs, nothing is bought.
            yield return MessageBox.ShowYesNo(BuyConfirmStr, (bool b) => { bCancel = b; }, null, null, false, string.Empty, string.Empty, false, 10000);
            if (bCancel == true)
                yield break;
        }

        // In multiple-purchase mode a product already marked not buyable is refused with a message
        // before any request is sent. A product with no entry goes on to the purchase.
        if (CanMultiplePurchase)
        {
            BuyGoodsInfo buyInfo = null;
            if (UserDataManager.Instance().limitedGoodsInformation.TryGetValue(productType, out buyInfo) && buyInfo.buy_enable == false)
            {
                yield return MessageBox.ShowOk("ERR_ALREADY_BUY_EVENT_PACKAGE", (bool b) => { }, null, 10000, false, string.Empty, string.Empty, false);
                yield break;
            }
        }

        bool bSucceed = false;

        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().BuyResource(productType, (bool isSuccess) => { bSucceed = isSuccess; }));

        loading.SendMessage("SetDestroy");

        bool bBuyComplete = true;

        if (bSucceed)
        {
            // After a successful buy, limited-goods and mail data are reloaded before the success
            // message, so CanShow-style checks and the world map see the new state.
            yield return StartCoroutine(RefreshMyInfo());

            // Dismissing the success box with a true result clears bBuyComplete and keeps the
            // popup open.
            yield return MessageBox.ShowOk("Text_CrystalShop_BuySuccess", (bool b) => { bBuyComplete = (!b); }, "Text_OK", 10001, false, string.Empty, string.Empty, false);
        }
        else
        {
            yield return MessageBox.ShowOk("Text_CrystalShop_BuyFail", (bool _) => { }, "Text_OK", 10001, false, string.Empty, string.Empty, false);
            bBuyComplete = false;
        }

        // Only single-purchase popups close themselves after a completed buy. Multiple-purchase
        // popups stay open for further slots.
        if (bBuyComplete == true && CanMultiplePurchase == false)
        {
            nowClose = true;
        }
    }

    public void OnClose()
    {
        if (string.IsNullOrEmpty(CloseConfirmStr))
        {
            nowClose = true;
        }
        else
        {
            bool bConfirm = true;
            // The dialog is not awaited. nowClose is set from the callback only when the result is
            // false, which is the confirm answer here.
            MessageBox.ShowYesNo(CloseConfirmStr, (bool r) =>
                                 {
                                    bConfirm = !r;

                                    if (bConfirm == true)
                                    {
                                        nowClose = true;
                                    }
                                 }, null, null, false, string.Empty, string.Empty, false, 10000);
        }
    }

    public void OnDoNotShowAgainToggle(UIToggle toggle)
    {
        // Checking the box with a confirm text asks first, and a true (cancel) answer unchecks it
        // again. Unchecking never asks.
        if (toggle.value == true && !string.IsNullOrEmpty(DoNotShowConfirmStr))
        {
            MessageBox.ShowYesNo(DoNotShowConfirmStr, (bool bCancel) =>
                                 {
                                    if (bCancel == true)
                                    {
                                        toggle.value = false;
                                    }
                                 }, null, null, false, string.Empty, string.Empty, false, 10000);
        }
    }

    protected IEnumerator RefreshMyInfo()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();

        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
        yield return StartCoroutine(UserDataManager.Instance().UpdateMailInfo());

        // The world map refresh only runs when the UI root carries a WorldMapScript.
        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldMapScript != null)
        {
            worldMapScript.RefreshMyInfo();
            worldMapScript.UpdateNotifies();
        }

        loading.SendMessage("SetDestroy");
    }

    public void OnLinkBtn()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldMapScript != null)
        {
            worldMapScript.OpenPolicy();
        }
    }
}
