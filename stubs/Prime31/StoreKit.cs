// Stand-in for Prime31's StoreKit billing plug-in: only the transaction record that the game's
// IAP code passes around. No purchase happens here; purchases go through the AInAppPurchase
// stand-in, which answers unpaid unless a test asks for the next purchase to be paid.
using Zenmetor.Plugins.AInAppPurchase;

namespace Prime31
{
    public class StoreKitTransaction
    {
        public string productIdentifier;

        public string transactionIdentifier;

        public string base64EncodedTransactionReceipt;

        /// <summary>
        /// Builds the transaction record for a store receipt: its sku, order id and data.
        /// </summary>
        public static StoreKitTransaction transactionFromAndroidReceipt(Receipt receipt)
        {
            if (receipt == null)
            {
                return null;
            }
            StoreKitTransaction transaction = new StoreKitTransaction();
            transaction.productIdentifier = receipt.Sku;
            transaction.transactionIdentifier = receipt.OrderId;
            transaction.base64EncodedTransactionReceipt = receipt.Data;
            return transaction;
        }
    }
}
