/*
 * Wraps three RuStore billing calls as static helpers: a purchase-availability check, a product
 * listing and a one-unit purchase. Each returns early with an info window when the billing client
 * is not initialized. Otherwise it passes failure and success lambdas to the client, so results
 * arrive through those callbacks rather than as return values. The availability check also stores
 * its outcome in a static flag that other code can read.
 */
using RuStore.BillingClient;
using RuStore;
using System;

public class RuStoreClient 
{
    public static bool PurchasesAvailable = false;
    /// <summary>
    /// The callback, if given, gets true only when the client reports purchases as available; a
    /// failed check and an unavailable answer both give false. When the client is not initialized,
    /// the callback is never called and PurchasesAvailable keeps its previous value.
    /// </summary>
    public static void onPurchasesAvailable(Action<bool> callback) 
    {
        if (!RuStoreBillingClient.Instance.IsInitialized)
        {
            WindowInfo.showInfo("RuStoreBillingClient", "not IsInitialized", "OK", "WindowInfo");
            return;
        }

        RuStoreBillingClient.Instance.CheckPurchasesAvailability(
                onFailure: error =>
                {
                    if (callback != null)
                        callback(false);

                    PurchasesAvailable = false;
                    WindowInfo.showInfo("RuStoreBillingClient", "PurchasesAvailable onFailure "+ error.name + " " + error.description, "OK", "WindowInfo");
                },
                onSuccess: (response) =>
                {
                    if (response.isAvailable)
                    {
                        if (callback != null)
                            callback(true);
                        PurchasesAvailable = true;
                        WindowInfo.showInfo("RuStoreBillingClient", "PurchasesAvailable onSuccess", "OK", "WindowInfo");
                    }
                    else
                    {
                        if (callback != null)
                            callback(false);
                        PurchasesAvailable = false;
                        WindowInfo.showInfo("RuStoreBillingClient", "PurchasesAvailable onSuccess Purchases NOT Available", "OK", "WindowInfo");
                    }
                        
                }
            );
    }

    public static void getProducts()
    {
        if (!RuStoreBillingClient.Instance.IsInitialized)
        {
            WindowInfo.showInfo("RuStoreBillingClient", "not IsInitialized", "OK", "WindowInfo");
            return;
        }

        // Only this one product id is requested; the success message lists each returned product
        // on its own line, with the id directly followed by the description.
        string[] productIds = { "premium_6" };

        RuStoreBillingClient.Instance.GetProducts(
                productIds,
                onFailure: error =>
                {
                    
                    WindowInfo.showInfo("RuStoreBillingClient", "getProducts onFailure"+ error.name + " " + error.description, "OK", "WindowInfo");

                },
                onSuccess: (response) =>
                {
                    string txt = "";

                    foreach(var x in response)
                    {
                        txt += "\n"+x.productId+ x.description;
                    }
                    WindowInfo.showInfo("RuStoreBillingClient", "getProducts onSuccess " + txt, "OK", "WindowInfo");
                }
            );
    }

    public static void BuyProduct(string productId)
    {
        if (!RuStoreBillingClient.Instance.IsInitialized)
        {
            WindowInfo.showInfo("RuStoreBillingClient", "not IsInitialized", "OK", "WindowInfo");
            return;
        }

        // Buys one unit with an empty developer payload; a failure shows an info window, while a
        // success response is only logged.
        RuStoreBillingClient.Instance.PurchaseProduct(
            productId,
            quantity: 1,
            developerPayload: "",
            onFailure: error =>
            {
                WindowInfo.showInfo("RuStoreBillingClient", "BuyProduct onFailure" + error.name + " " + error.description, "OK", "WindowInfo");
            },
            onSuccess: (response) =>
            {
                // The response is matched by its runtime type: only a success is logged, cancelled
                // and failed payments do nothing, and any other type falls through with no action.
                switch (response)
                {
                    case PaymentSuccess success:
                        UnityEngine.Debug.Log(success);                       
                        break;
                    case PaymentCancelled cancelled:
                        break;
                    case PaymentFailure failure:
                        break;
                }
            }
        );
    }
}
