/*
 * Manages in-app purchases for a subclass-defined product type by forwarding every store operation
 * to one platform module and re-raising the module's replies as public events. During
 * OnPostLoadInit it creates the module, picks the product text asset, has the subclass parse it,
 * and hands the resulting list to the module. Every forwarding method dereferences the module, so
 * none of them may run before OnPostLoadInit. Replies go from the module into the three protected
 * Handle methods, which subclasses may override, and then out through the matching events. Two
 * further modules are defined here: one that rejects every request, and one that answers every
 * request at once with fixed results.
 */
using System.Collections.Generic;

using UnityEngine;

using pellaNo.Objects;
using pellaNo.Manager;

namespace pellaNo.IAP
{
    ///<summary>
    /// Manages, validates and restores in-app purchases through a platform specific module.
    /// </summary>
    public abstract class gtIAP<T> : gtComponent where T : gtIAPProduct
    {
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event IAPDelegate<T> OnIAPStatusChanged = delegate { };
        public event ReceiptVerifyDelegate<T> OnReceiptVerified = delegate { };
        public event GVSReceiptConsumedDelegate<T> OnGVSReceiptConsumed = delegate { };
        
        /// <summary>
        /// Assigned only in OnPostLoadInit and torn down in DestroyComponent.
        /// </summary>
        private gtIAPModule<T> activeModule;
        private bool isInIAPPurchaseMode;
        
        /// <summary>
        /// The serialized asset is the fallback product list, and its name is also used as the
        /// resource name for a replacement loaded at startup.
        /// </summary>
        [SerializeField]
        private TextAsset iapTextFile;
        
        public bool IsInIAPPurchaseMode
        {
            get { return isInIAPPurchaseMode; }
            // Awake resets the flag to false; only subclasses can set it afterwards.
            protected set { isInIAPPurchaseMode = value; }
        }
        /// <summary>
        /// Holds the list produced by ParseProducts. The module receives this same list reference,
        /// so FindIAPProduct searches it too.
        /// </summary>
        protected List<T> IapProducts { get; private set; }

        public override void Awake()
        {
            base.Awake();

            IsInIAPPurchaseMode = false;
        }

        /// <summary>
        /// The order matters: the module must exist before InitProducts, which forwards to it, and
        /// parsing must wait until the text asset has been chosen.
        /// </summary>
        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();

            // The module is always the Android one here, and its three callbacks are this class's
            // handlers.
            activeModule = new AndroidIAPModule<T>(HandleIapStatusChanged, HandleReceiptVerified, HandleGVSReceiptConsumed);

            // Loads a TextAsset by the serialized asset's name with empty path parts, so
            // iapTextFile must be assigned before this runs. If the load returns null, the
            // serialized asset is kept.
            TextAsset loadedFile = gtFileManager.LoadResource<TextAsset>(new AssetPath(string.Empty, iapTextFile.name, string.Empty));
            if (loadedFile != null)
            {
                iapTextFile = loadedFile;
            }

            IapProducts = ParseProducts(iapTextFile);

            InitProducts(IapProducts);
        }

        public override void DestroyComponent()
        {
            // If the component is destroyed before OnPostLoadInit, no module exists and teardown
            // is skipped.
            if (activeModule != null)
            {
                activeModule.TearDown();
            }

            base.DestroyComponent();
        }

        /// <summary>
        /// Subclasses turn the text into products. The result becomes IapProducts and the module's
        /// lookup list.
        /// </summary>
        protected abstract List<T> ParseProducts(TextAsset iapText);

        public bool CanMakePayments()
        {
            return activeModule.CanMakePayments();
        }

        public string GetFormattedPrice(T product)
        {
            return activeModule.GetFormattedPrice(product);
        }
        
        public double GetPriceValue(T product)
        {
            return activeModule.GetPriceValue(product);
        }

        public string GetCurrencyType(T product)
        {
            return activeModule.GetCurrencyType(product);
        }

        public void Purchase(T product)
        {
            activeModule.Purchase(product);
        }

        public virtual void RestorePurchases()
        {
            activeModule.RestorePurchases();
        }

        /// <summary>
        /// This method and ConfirmReceiptForSku reach members that only the Android module has,
        /// through a cast of activeModule.
        /// </summary>
        public virtual void SetupReferences()
        {
            (activeModule as AndroidIAPModule<T>).SetupReferences();
        }

        public virtual void ConfirmReceiptForSku(string sku)
        {
            (activeModule as AndroidIAPModule<T>).ConfirmReceiptForSku(sku);
        }
        
        public virtual void ValidateReceipt(string transactionId, string receipt, Status status)
        {
            activeModule.ValidateReceipt(transactionId, receipt, status);
        }

        public virtual void ConsumeGVSReceipt(string productId, string transactionId, string receipt)
        {
            activeModule.GVSConsume(productId, transactionId, receipt);
        }
        
        public virtual void ValidateGVS(string productId, string transactionId, string receipt, Status status)
        {
            activeModule.GVSValidate(productId, transactionId, receipt, status);
        }

        /// <summary>
        /// Subclasses can override this to react before subscribers hear of the change, and can
        /// call base to keep the event firing.
        /// </summary>
        protected virtual void HandleIapStatusChanged(Status status, T relatedProduct, Prime31.StoreKitTransaction transaction) 
        {
            OnIAPStatusChanged(status, relatedProduct, transaction);
        }

        protected virtual void HandleReceiptVerified(bool isValid, Status status, T relatedProduct, string transactionId, bool isConsumed) 
        {
            OnReceiptVerified(isValid, status, relatedProduct, transactionId, isConsumed);
        }

        protected virtual void HandleGVSReceiptConsumed(string productId, string transactionId)
        {
            OnGVSReceiptConsumed(productId, transactionId);
        }

        #region Private Functions

        private void InitProducts(List<T> products)
        {
            activeModule.InitProducts(products);
        }

        #endregion
    }

    /// <summary>
    /// Base for a platform backend. It holds the status callback and the product list that lookups
    /// search.
    /// </summary>
    public abstract class gtIAPModule<T> where T : gtIAPProduct
    {
        protected IAPDelegate<T> statusChangeCallback = delegate { };

        private List<T> iapProducts;

        /// <summary>
        /// The callback passed in replaces the empty default delegate.
        /// </summary>
        public gtIAPModule(IAPDelegate<T> statusChangeCallback)
        {
            this.statusChangeCallback = statusChangeCallback;
        }

        public abstract bool CanMakePayments();
        public virtual void InitProducts(List<T> products)
        {
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show up in FindIAPProduct.
            iapProducts = products;
        }
        public abstract void Purchase(T product);
        public abstract string GetFormattedPrice(T product);
        public abstract double GetPriceValue(T product);
        public abstract string GetCurrencyType(T product);
        public abstract void RestorePurchases();
        public abstract void TearDown();
        public abstract void ValidateReceipt(string transactionId, string receipt, Status status);
        public abstract void GVSConsume(string productId, string transactionId, string receipt);
        public abstract void GVSValidate(string productId, string transactionId, string receipt, Status status);

        /// <summary>
        /// Maps the products to their ProductIds in list order. For example, three products give a
        /// three-element array, and an empty list gives an empty array.
        /// </summary>
        protected string[] GetSkus(List<T> products)
        {
            string[] skus = new string[products.Count];

            for (int i = 0; i < skus.Length; ++i)
            {
                skus[i] = products[i].ProductId;
            }

            return skus;
        }

        protected T FindIAPProduct(string productId)
        {
            T foundObject = default(T);
            
            // A null or empty list logs a handled exception and leaves the result at default(T).
            if(iapProducts != null && iapProducts.Count > 0)
            {
                // Find returns the first product whose ProductId matches exactly, so among
                // duplicates the earliest one wins.
                foundObject = iapProducts.Find(product => product.ProductId == productId);
            }
            else
            {
                gtCrittercism.LogHandledException("Unable to find productID in IapProducts! IapProducts is null or empty!");
            }
            
            // This second log fires whenever the result is null, including after the empty-list
            // log above.
            if (foundObject == null)
            {
                gtCrittercism.LogHandledException("FoundObject was null or we did not find any object!");
            }
            
            return foundObject;
        }
    }

    /// <summary>
    /// Module that logs an error on every store call. Purchase, restore and the price and currency
    /// queries also report Status.Failed, with no product and no transaction. The validation and
    /// consume calls only log, and TearDown does nothing.
    /// </summary>
    public class gtInvalidIAPPlatform<T> : gtIAPModule<T> where T: gtIAPProduct
	{
		public gtInvalidIAPPlatform(IAPDelegate<T> statusChangeCallback)
			: base(statusChangeCallback)
		{
		}
		
		public override bool CanMakePayments()
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			return false;
		}
		
		public override void Purchase(T product)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			statusChangeCallback(Status.Failed, default(T), null);
		}
		
		public override string GetFormattedPrice(T product)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			statusChangeCallback(Status.Failed, default(T), null);
			// After reporting failure, the price and currency queries still return placeholder
			// values: "UNSUPPORTED" here, 0.00 for the price value.
			return "UNSUPPORTED";
		}
		
		public override double GetPriceValue(T product)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			statusChangeCallback(Status.Failed, default(T), null);
			return 0.00;
		}
		
		public override string GetCurrencyType(T product)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			statusChangeCallback(Status.Failed, default(T), null);
			return "UNSUPPORTED";
		}
		
		public override void RestorePurchases()
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
			statusChangeCallback(Status.Failed, default(T), null);
		}
		
		public override void ValidateReceipt(string transactionId, string receipt, Status status)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");
		}
		
		public override void GVSConsume(string productId, string transactionId, string receipt)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");			
		}
		
		public override void GVSValidate(string productId, string transactionId, string receipt, Status status)
		{
			gtLogger.LogError("iap", "Platform not supported by gtIAP. Please implement a platform specific gtIAPModule!");			
		}
		
		public override void TearDown()
		{
		}
	}

    /// <summary>
    /// Module that grants every request immediately: payments are always allowed and prices are
    /// fixed. Validation, consume and teardown do nothing.
    /// </summary>
    public class pellaNoMockIAP<T> : gtIAPModule<T> where T: gtIAPProduct
	{
		public pellaNoMockIAP(IAPDelegate<T> statusChangeCallback)
			: base(statusChangeCallback)
		{
		}
		
		public override bool CanMakePayments()
		{
			return true;
		}
		
		public override void InitProducts(List<T> products)
		{
			base.InitProducts(products);
		}
		
		public override void Purchase(T product)
		{
			// The status callback runs synchronously inside Purchase, with the given product and
			// no transaction.
			statusChangeCallback(Status.Purchased, product, null);
		}
		
		/// <summary>
		/// Every product gets the same price text, value (1.99) and currency ("USD").
		/// </summary>
		public override string GetFormattedPrice(T product)
		{
			return "$1.99";
		}

		public override double GetPriceValue(T product)
		{
			return 1.99;
		}
		
		public override string GetCurrencyType(T product)
		{
			return "USD";
		}

		public override void RestorePurchases()
		{
			// Restore reports success with no product attached.
			statusChangeCallback(Status.RestoreSuccess, default(T), null);
		}
		
		public override void ValidateReceipt(string transactionId, string receipt, Status status)
		{
		}
		
		public override void GVSConsume(string productId, string transactionId, string receipt)
		{
		}
		
		public override void GVSValidate(string productId, string transactionId, string receipt, Status status)
		{
		}
		
		public override void TearDown()
		{
		}
	}
}
