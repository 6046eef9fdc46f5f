/*
 * Reports in-app purchases to analytics and builds the lists used to check for payments that did
 * not finish. MATEventPurchase uses the useShopProductDataForInAppBilling flag to pick a price
 * source: either a fixed table in this file or the game's product data table. Both paths convert
 * the product type with ConvertSKU and send a KRW price with quantity 1 to CSAnalyzer.Purchase.
 * RequestFailedPayloads is a coroutine that asks the server for failed payments on one billing
 * platform and passes the returned payloads to a callback. The last two methods return hard-coded
 * product types and SKUs for a pending-payment check.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class UserDataManagerNetwork : UserDataManager
{
    /// <summary>
    /// Reports a purchase using a price from the table built below. The payload argument is never
    /// read, and the dictionary is rebuilt on every call.
    /// </summary>
    void MATEventPurchase_Old(CProductData.PRODUCT_TYPE type, string payload)
    {
        // Prices are whole KRW amounts, matching the currency string sent below. For example,
        // CASH_3 maps to 11000 and is sent as 11000.0f. A product type missing from this table is
        // reported with a price of 0.
        Dictionary<CProductData.PRODUCT_TYPE, int> PurchaseMoneyMap = new Dictionary<CProductData.PRODUCT_TYPE, int>()
        {
            {CProductData.PRODUCT_TYPE.CASH_1,                  3300},
            {CProductData.PRODUCT_TYPE.CASH_2,                  5500},
            {CProductData.PRODUCT_TYPE.CASH_3,                 11000},
            {CProductData.PRODUCT_TYPE.CASH_4,                 33000},
            {CProductData.PRODUCT_TYPE.CASH_5,                 55000},
            {CProductData.PRODUCT_TYPE.CASH_6,                110000},
            {CProductData.PRODUCT_TYPE.PACKAGE_1,              33000},
            {CProductData.PRODUCT_TYPE.PACKAGE_2,              55000},
            {CProductData.PRODUCT_TYPE.PACKAGE_3,             110000},
            {CProductData.PRODUCT_TYPE.PACKAGE_4,             110000},
            {CProductData.PRODUCT_TYPE.PACKAGE_5,              55000},
            {CProductData.PRODUCT_TYPE.PACKAGE_6,             110000},
            {CProductData.PRODUCT_TYPE.PACKAGE_GROWTH,         11000},
            {CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2,        11000},
            {CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3,        11000},
            {CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4,        33000},
            {CProductData.PRODUCT_TYPE.MONTHLY,                 5500},
            {CProductData.PRODUCT_TYPE.MONTHLYKEY,              3300},
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1,    11000},
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2,    33000},
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3,    55000},
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4,   110000},
            {CProductData.PRODUCT_TYPE.PACKAGE_STARTER,        55000},
            {CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1,     11000},
            {CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2,     33000},
            {CProductData.PRODUCT_TYPE.EVENT_PACKAGE,          33000},
            {CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1,      11000},
            {CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2,      55000},
            {CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3,     110000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE,          110000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6,        110000},
            {CProductData.PRODUCT_TYPE.MONTHLY_2,                    11000},
			{CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE,       110000},
			{CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE,              55000},
            {CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE,            11000},
			{CProductData.PRODUCT_TYPE.GOLD_PACKAGE,                 11000},
            {CProductData.PRODUCT_TYPE.SEASON3_PACKAGE,             110000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1,       33000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2,       33000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3,       33000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4,       33000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_1,          110000},
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_2,          110000},
            {CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1,      33000},
            {CProductData.PRODUCT_TYPE.CH_GRINDER_PACKAGE,           55000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_1,         55000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_2,        110000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_1,          55000},
            {CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_2,         110000},
            {CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_1,    33000},
            {CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_2,    55000},
            {CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_3,   110000},
            {CProductData.PRODUCT_TYPE.CH_XMAS_PACKAGE,             110000},
            {CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_1,         33000},
            {CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_2,         55000},
            {CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_3,        110000},
            {CProductData.PRODUCT_TYPE.CH_2YEARS_PACKAGE,           110000},
            {CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_1,     33000},
            {CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_2,     55000},
            {CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_3,    110000},
        };
        
        // The same SKU string is passed twice to the analytics call below, in both of the first
        // two product-text slots.
        string productSKU = ConvertSKU(type);

        int money = 0;
        // The check avoids the KeyNotFoundException the indexer would throw for a type with no
        // entry, so an unlisted product falls through with money still 0.
        if (PurchaseMoneyMap.ContainsKey(type))
            money = PurchaseMoneyMap[type];

        string currency = "KRW";
        // The implicit int-to-float conversion is exact here, since every value in the table (at
        // most 110000) is far below float's exact integer limit.
        float price = money;

        // The user id comes from nfguid on the shared UserDataManager instance. The quantity is
        // always 1 and the last argument is always "InApp".
        CSAnalyzer.Purchase(UserDataManager.Instance().userinfo.nfguid.ToString(), productSKU, productSKU, price, 1, currency, "InApp");
    }

    /// <summary>
    /// Reports a purchase using the price stored in the product data table instead of a fixed
    /// table. The payload argument is never read.
    /// </summary>
    void MATEventPurchase_Data(CProductData.PRODUCT_TYPE type, string payload)
    {
        CProductData[] productData = GameDataTable.Instance().FindProductByProductType(type);
        string productSKU = ConvertSKU(type);

        int money = 0;
        // An empty result leaves money at 0. When several rows share the product type, only the
        // first row's price is used.
        if (productData.Length > 0)
        {
            CProductData pd = productData[0];
            // The price is always read from the moneyBuy_Android field, whatever billing platform
            // made the purchase.
            money = pd.moneyBuy_Android;
        }

        string currency = "KRW";
        float price = money;

        CSAnalyzer.Purchase(UserDataManager.Instance().userinfo.nfguid.ToString(), productSKU, productSKU, price, 1, currency, "InApp");
    }

    /// <summary>
    /// Both branches send the same fields to CSAnalyzer.Purchase and differ only in where the price
    /// comes from. Changing useShopProductDataForInAppBilling switches every reported purchase
    /// between the fixed table and the product data table.
    /// </summary>
    void MATEventPurchase(CProductData.PRODUCT_TYPE type, string payload)
    {
        if (useShopProductDataForInAppBilling)
            MATEventPurchase_Data(type, payload);
        else
            MATEventPurchase_Old(type, payload);
    }
    
    /// <summary>
    /// This coroutine must be run through StartCoroutine, because it yields on the server request.
    /// The callback receives the server's payload list only when the request succeeds and the
    /// result flag r is true.
    /// </summary>
    IEnumerator RequestFailedPayloads(string billingPlatform, Action<List<UserDataManagerNetwork.PayloadInfo>> response)
    {
        NetworkForm req = new NetworkForm();
        // The act field selects the server action, and billingPlatform limits the failed payments
        // returned to one store.
        req.AddField("act", "requestFailedPayments");
        req.AddField("billingPlatform", billingPlatform);
        // The string comparison is exact and case-sensitive. Only "onestore" sends the
        // OnestorePlatform DEV_MODE setting; any other platform string always sends devmode
        // "false".
        if (billingPlatform == "onestore")
            req.AddField("devmode", (OnestorePlatform.Instance().DEV_MODE == true) ? "true" : "false");
        else
            req.AddField("devmode", "false");

        NetworkResponse res = new NetworkResponse();
        // Waiting here ensures res is filled by ServerRequest before GetResultData parses it.
        yield return StartCoroutine(ServerRequest(req, res));

        FailedPayloadsResult result = GetResultData<FailedPayloadsResult>(res);
        // A result that cannot be parsed runs the NetworkFail coroutine with "NetworkUnknown" and
        // stops, so response is never invoked on this path.
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        // When r is false the coroutine ends without calling response and without reporting a
        // failure, so a caller waiting on the callback gets nothing.
        if (result.r == true)
            response.Invoke(result.payloads);
    }

    /// <summary>
    /// Returns a fixed list of product types for the pending-payment check. A new list is built on
    /// each call, so a caller can change it without affecting later calls.
    /// </summary>
    List<CProductData.PRODUCT_TYPE> GetProductTypeListForCheckPendingPayment_Old()
    {
        List<CProductData.PRODUCT_TYPE> productTypes = new List<CProductData.PRODUCT_TYPE>()
        {
		    CProductData.PRODUCT_TYPE.PACKAGE_1,
		    CProductData.PRODUCT_TYPE.PACKAGE_2,
		    CProductData.PRODUCT_TYPE.PACKAGE_3,
		    CProductData.PRODUCT_TYPE.PACKAGE_5,
		    CProductData.PRODUCT_TYPE.PACKAGE_6,
		    CProductData.PRODUCT_TYPE.PACKAGE_GROWTH,
		    CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2,
		    CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3,
		    CProductData.PRODUCT_TYPE.CASH_1,
		    CProductData.PRODUCT_TYPE.CASH_2,
		    CProductData.PRODUCT_TYPE.CASH_3,
		    CProductData.PRODUCT_TYPE.CASH_4,
		    CProductData.PRODUCT_TYPE.CASH_5,
		    CProductData.PRODUCT_TYPE.CASH_6,
		    CProductData.PRODUCT_TYPE.MONTHLY,
		    CProductData.PRODUCT_TYPE.MONTHLYKEY,
		    CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1,
		    CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2,
		    CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3,
		    CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4,
		    CProductData.PRODUCT_TYPE.PACKAGE_STARTER,
		    CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1,
		    CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2,
		    CProductData.PRODUCT_TYPE.EVENT_PACKAGE,
		    CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1,
		    CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2,
		    CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3,
		    CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE,
		    CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6,
		    CProductData.PRODUCT_TYPE.MONTHLY_2,
		    CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE,
		    CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE,
		    CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE,
		    CProductData.PRODUCT_TYPE.GOLD_PACKAGE,
		    CProductData.PRODUCT_TYPE.SEASON3_PACKAGE,
			CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1,
			CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2,
			CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3,
			CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4,
			CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1,
			CProductData.PRODUCT_TYPE.CH_GRINDER_PACKAGE,
			CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_1,
			CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_2,
			CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_1,
			CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_2,
			CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_1,
			CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_2,
			CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_3,
			CProductData.PRODUCT_TYPE.CH_XMAS_PACKAGE,
			CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_1,
			CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_2,
			CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_3,
			CProductData.PRODUCT_TYPE.CH_2YEARS_PACKAGE,
			CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_1,
			CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_2,
			CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_3,
	    };

        // The order follows the initializer: PACKAGE entries first, then the CASH entries, then
        // the rest.
        return productTypes;
    }

    /// <summary>
    /// Appends SKUs to the caller's list without clearing it first, so anything the caller already
    /// added is kept. No duplicate check is made: MONTHLY and MONTHLYKEY are each appended twice,
    /// once in this first group and again at the start of the third group.
    /// </summary>
    void AddSKUListForCheckPendingPayment_Old(List<string> SKUs)
    {
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.MONTHLY));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.MONTHLYKEY));
        
        // This group includes PACKAGE_4 and PACKAGE_GROWTH4, which
        // GetProductTypeListForCheckPendingPayment_Old does not return. The two lists therefore do
        // not cover the same products and cannot stand in for each other.
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_1));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_2));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_3));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_4));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_5));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_6));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4));
        
        // The CASH SKUs come after the packages here, while the product type list above puts them
        // after the PACKAGE_GROWTH entries. Any code that depends on position must allow for this
        // different order.
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_1));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_2));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_3));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_4));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_5));
        SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CASH_6));

            // This group repeats MONTHLY and MONTHLYKEY, so a list that starts empty ends up with
            // two copies of each of these SKUs.
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.MONTHLY));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.MONTHLYKEY));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_STARTER));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.EVENT_PACKAGE));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.MONTHLY_2));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE));
	    SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.GOLD_PACKAGE));
            SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.SEASON3_PACKAGE));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4));
			// The two CH_PACKAGE_HERO5 SKUs are added here and have prices in the fixed table, but
			// they are not in the product type list returned above.
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_GRINDER_PACKAGE));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_COSTUME_JANGSI_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_THANKSGIVING_PACKAGE_3));			
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_XMAS_PACKAGE));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_2));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_NEWYEAR_PACKAGE_3));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_2YEARS_PACKAGE));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_1));
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_2));
			// This is the last SKU appended. New products must be added here, to the product type
			// list and to the price table separately, because none of the three is derived from
			// another.
			SKUs.Add(ConvertSKU(CProductData.PRODUCT_TYPE.CH_2018NEWYEAR_PACKAGE_3));
	}
}
