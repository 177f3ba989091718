// Stand-in for Zenmetor's Android in-app purchase bridge (Zenmetor.Plugins.AInAppPurchase).
// The store is reachable but nothing is ever paid: a purchase request answers "cancelled" unless
// a test has called AInAppPurchase.PayNextPurchase(), in which case that one purchase answers
// with a receipt. The store lists no item descriptions. Answers are raised at once, on the
// caller's thread. The receipts it holds are what receipt validation (the server stand-in, on
// its own thread) checks a receipt against.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
    [Flags]
    public enum ItemType
    {
        ManagedProduct = 1,
        Subscription = 2
    }

    public enum ResponseStatus
    {
        SUCCESS,
        FAILED
    }

    public enum ResponseOrigin
    {
        PURCHASE,
        REFRESH
    }

    public class Receipt
    {
        private static int nextOrder = 1;

        public Receipt(string sku, ItemType type, string data)
        {
            Sku = sku;
            Type = type;
            OrderId = "desktop-order-" + (nextOrder++);
            // As the store's receipt holds it: the purchase record (JSON) with the developer payload inside.
            Data = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "orderId", OrderId }, { "productId", sku }, { "purchaseToken", "desktop-token-" + OrderId }, { "developerPayload", data ?? string.Empty }
            });
        }

        public string Sku { get; private set; }

        public ItemType Type { get; private set; }

        public string Data { get; private set; }

        internal string OrderId { get; private set; }

        /// <summary>
        /// Marks the purchase as delivered: the store no longer holds the receipt.
        /// </summary>
        public void Confirm()
        {
            AInAppPurchase.ConfirmReceipt(this);
        }
    }

    public class ItemDescription
    {
        public string Sku;

        public string Price;

        public string PriceValue;

        public string CurrencyCode;
    }

    public class ConnectionStatusChangedEventArgs : EventArgs
    {
    }

    public class ReceiptReceivedEventArgs : EventArgs
    {
        public Receipt Receipt;

        public ResponseOrigin ResponseOrigin;
    }

    public class StoreItemsReceivedEventArgs : EventArgs
    {
        public ResponseStatus Status;

        public IList<ItemDescription> Items = new List<ItemDescription>();

        public string[] RequestedSkus;
    }

    public static class AInAppPurchase
    {
        private static readonly Dictionary<string, Receipt> ownedReceipts = new Dictionary<string, Receipt>();

        private static bool payNextPurchase;

        /// <summary>What a session paid for ends with it: the receipts and the pay-next flag are cleared when the game quits.</summary>
        static AInAppPurchase()
        {
            Application.quitting += () =>
            {
                lock (ownedReceipts) ownedReceipts.Clear();
                payNextPurchase = false;
            };
        }

        public static event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        public static event EventHandler<ReceiptReceivedEventArgs> PurchaseCancelled;

        public static event EventHandler<ReceiptReceivedEventArgs> PurchaseConfirmed;

        public static event EventHandler<ReceiptReceivedEventArgs> PurchaseFailed;

        public static event EventHandler<ReceiptReceivedEventArgs> ReceiptReceived;

        public static event EventHandler<StoreItemsReceivedEventArgs> StoreItemsReceived;

        public static bool Connected
        {
            get { return true; }
        }

        public static bool Initialized
        {
            get { return true; }
        }

        /// <summary>
        /// For tests only: the next purchase request is paid and answered with a receipt.
        /// </summary>
        public static void PayNextPurchase()
        {
            payNextPurchase = true;
        }

        /// <summary>
        /// Answers at once with a successful listing that holds no item descriptions.
        /// </summary>
        public static void QueryStoreItems(string[] skus)
        {
            StoreItemsReceivedEventArgs args = new StoreItemsReceivedEventArgs();
            args.Status = ResponseStatus.SUCCESS;
            args.RequestedSkus = skus;
            if (StoreItemsReceived != null)
            {
                StoreItemsReceived(null, args);
            }
        }

        /// <summary>
        /// The receipt of a paid purchase that has not been confirmed yet, or null.
        /// </summary>
        public static Receipt GetReceiptBySku(string sku)
        {
            Receipt receipt;
            lock (ownedReceipts)
            {
                if (sku != null && ownedReceipts.TryGetValue(sku, out receipt))
                {
                    return receipt;
                }
            }
            return null;
        }

        internal static void RequestPurchase(string sku, ItemType itemType, string developerPayload)
        {
            ReceiptReceivedEventArgs args = new ReceiptReceivedEventArgs();
            args.ResponseOrigin = ResponseOrigin.PURCHASE;
            if (!payNextPurchase)
            {
                Debug.Log("AInAppPurchase: purchase of " + sku + " not paid");
                if (PurchaseCancelled != null)
                {
                    PurchaseCancelled(null, args);
                }
                return;
            }
            payNextPurchase = false;
            Receipt receipt = new Receipt(sku, itemType, developerPayload ?? string.Empty);
            lock (ownedReceipts) ownedReceipts[sku] = receipt;
            args.Receipt = receipt;
            Debug.Log("AInAppPurchase: purchase of " + sku + " paid");
            if (ReceiptReceived != null)
            {
                ReceiptReceived(null, args);
            }
        }

        internal static void ConfirmReceipt(Receipt receipt)
        {
            Receipt owned;
            lock (ownedReceipts)
            {
                if (ownedReceipts.TryGetValue(receipt.Sku, out owned) && owned == receipt)
                {
                    ownedReceipts.Remove(receipt.Sku);
                }
            }
            ReceiptReceivedEventArgs args = new ReceiptReceivedEventArgs();
            args.Receipt = receipt;
            args.ResponseOrigin = ResponseOrigin.PURCHASE;
            if (PurchaseConfirmed != null)
            {
                PurchaseConfirmed(null, args);
            }
        }
    }
}
