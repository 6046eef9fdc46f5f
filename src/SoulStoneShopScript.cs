/*
 * Builds and maintains the soul-stone shop list. Initialize takes every SOULSTONE product, sorts
 * it by sortType and starts RefreshProducts. That coroutine clears the old slots, waits for fresh
 * limited-goods data from the server, and then clones the template slot once for each visible
 * product. The five soul-stone amount labels are rewritten every frame from UserDataManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulStoneShopScript : MonoBehaviour
{
    public UILabel RedAmount;
    public UILabel BlueAmount;
    public UILabel GreenAmount;
    public UILabel YellowAmount;
    public UILabel GrayAmount;
    public CSUIElementViewGrid  ElementViewScript;
    public SoulStoneShopSlot    BaseSlot;

    public TweenAlpha Tween;
    public SummonScript SummonScript;

    /// <summary>
    /// This is the entry point for building or rebuilding the list, and it is also called by the
    /// slot and the popup after purchase attempts. The amounts update at once, while the slots
    /// appear only after the server request finishes.
    /// </summary>
    public void Initialize()
    {
        if (Tween == null)
        {
            Tween = transform.GetComponentInChildren<TweenAlpha>();
        }
        Tween.enabled = false;

        CProductData[] products = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.SOULSTONE);
        CProductData[] sortedProducts = SortProduct(products);
        StartCoroutine(RefreshProducts(sortedProducts));
        UpdateSoulStoneAmounts();
    }

    /// <summary>
    /// Sorts the array in place by ascending sortType and returns the same array. Array.Sort is not
    /// stable, so products with equal sortType have no fixed order.
    /// </summary>
    private CProductData[] SortProduct(CProductData[] datas)
    {
        System.Array.Sort(datas, (CProductData x, CProductData y) =>
        {
            int leftSortType = x.sortType;
            int rightSortType = y.sortType;

            if (leftSortType == rightSortType)
            {
                return 0;
            }
            else if (leftSortType > rightSortType)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        });
        return datas;
    }

    /// <summary>
    /// Limited-goods info has to be loaded before slots are built, because each slot reads it for
    /// its price and name.
    /// </summary>
    private IEnumerator RefreshProducts(CProductData[] datas)
    {
        if (SummonScript.gameObject.activeSelf)
            SummonScript.gameObject.SetActive(false);

        DestroySlots();
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
        loading.SendMessage("SetDestroy");

        UserInfo userInfo = UserDataManager.Instance().userinfo;

        // The template is switched on only while cloning so the clones start active, and it is
        // hidden again afterwards.
        BaseSlot.gameObject.SetActive(true);
        foreach (CProductData data in datas)
        {
            // Products with visibleType false get no slot.
            if (!data.visibleType)
                continue;

            GameObject newSlot = UtilFunctions.MakeClone(BaseSlot.gameObject);
            SoulStoneShopSlot productSlot = newSlot.GetComponent<SoulStoneShopSlot>();
            productSlot.Initialize(data);
        }
        BaseSlot.gameObject.SetActive(false);

        ElementViewScript.Reposition();
        ElementViewScript.scrollView.ResetPosition();
    }

    private void DestroySlots()
    {
        // The template slot is skipped so it can be cloned again. Inactive slots are included in
        // the search so none are left behind.
        ElementViewScript.Initialize();
        SoulStoneShopSlot[] slots = ElementViewScript.GetComponentsInChildren<SoulStoneShopSlot>(true);
        foreach (SoulStoneShopSlot slot in slots)
        {
            if (slot == BaseSlot) continue;
            Destroy(slot.gameObject);
        }
    }

    private void UpdateSoulStoneAmounts()
    {
        List<int> res = UserDataManager.Instance().userSummonResourceInformation.soul_stones;
        RedAmount.text = res[0].ToString();
        BlueAmount.text = res[1].ToString();
        GreenAmount.text = res[2].ToString();
        YellowAmount.text = res[3].ToString();
        GrayAmount.text = res[4].ToString();
    }

    /// <summary>
    /// The labels are refreshed each frame, so balance changes from purchases show up without an
    /// explicit call.
    /// </summary>
    void Update()
    {
        UpdateSoulStoneAmounts();
    }
}
