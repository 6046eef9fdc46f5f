using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class UserDataManagerNetwork : UserDataManager
{
    /// <summary>
    /// Asks the billing platform for purchases that were paid but never finished with the server.
    /// onestore keeps them on the server as failed payloads; the other stores report them through
    /// IabPlatform. With bCheckOnly the answer only tells whether there are any; otherwise each one
    /// is finished through PaymentFinish. response gets whether any was found.
    /// </summary>
    public IEnumerator CheckPendingPayment(bool bCheckOnly, Action<bool> response)
    {
        bool bFound = false;

        if (BillingPlatformName == "onestore")
        {
            List<PayloadInfo> payloads = null;
            yield return StartCoroutine(RequestFailedPayloads(BillingPlatformName, (list) => { payloads = list; }));

            if (payloads != null && payloads.Count > 0)
            {
                bFound = true;
                if (!bCheckOnly)
                {
                    // An empty signature and receipt ask onestore's server to restore the payment.
                    foreach (PayloadInfo info in payloads)
                        yield return StartCoroutine(PaymentFinish(info.payload, string.Empty, string.Empty, (b) => { }));
                }
            }
        }
        else
        {
            List<string> SKUs = new List<string>();
            AddSKUListForCheckPendingPayment_Old(SKUs);

            // The platform reuses its list on the next query, so the purchases are copied out.
            List<IabPlatform.Purchase> purchases = new List<IabPlatform.Purchase>();
            yield return StartCoroutine(IabPlatform.Instance().QueryPurchaseItems(SKUs.ToArray(), (info) =>
            {
                if (info != null && info.items != null)
                    purchases.AddRange(info.items);
            }));

            if (purchases.Count > 0)
            {
                bFound = true;
                if (!bCheckOnly)
                {
                    foreach (IabPlatform.Purchase purchase in purchases)
                        yield return StartCoroutine(PaymentFinish(purchase.payload, purchase.signature, purchase.jsonPurchaseInfo, (b) => { }));
                }
            }
        }

        response(bFound);
    }
}
