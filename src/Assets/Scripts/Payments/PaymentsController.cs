/*
 * Wraps RuStore billing for Android builds: Init starts the billing client, and BuyProduct checks
 * whether purchases are available and, if so, asks RuStoreClient for the product list. Other
 * builds do nothing.
 */
using Logic;
using RuStore.BillingClient;

namespace Assets.Scripts.Payments {
    public class PaymentsController {
        public static void Init() {
            if (Main.BUILD_ANDROID) {
                RuStoreBillingClient.Instance.Init();
            }
        }

       public static void BuyProduct(string productId) {
            if (Main.BUILD_ANDROID) {
                RuStoreClient.onPurchasesAvailable((bool result) => {
                    //если включена оплата, то
                    if (result) {
                        RuStoreClient.getProducts();
                    }
                });
            }
        }

        
    }
}
