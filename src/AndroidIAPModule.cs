/*
 * Connects the game's purchase flow to an Android in-app purchase plugin and to a receipt
 * validation server. The constructor subscribes to the plugin's static events, and TearDown
 * removes those same handlers. SetupReferences must run before purchases, restores or receipts
 * arrive, because those paths use the IAPManager and Player it fetches. InitProducts asks the
 * store for item details, which are cached in ItemsRecieved and feed the price getters. A received
 * or restored receipt is reported through the status callback first; then, unless the kill switch
 * is set, it is posted to the validation server, and the reply is parsed and passed to the
 * verification callback.
 */
using Prime31;
using AJavaTools;
using pellaNo;
using pellaNo.Web;
using pellaNo.IAP;
using Zenmetor.Plugins.AInAppPurchase;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using SimpleJSON;
using Json = MiniJSON.Json;

/// <summary>
/// Android IAP module.
/// </summary>
public class AndroidIAPModule<T> : gtIAPModule<T> where T : gtIAPProduct
{
	// note important the game id in packages, cannot be changed after we've push to users

	public const string Environment 						= "YOUR_ANALYTICS_GAME_ID";
	/// <summary>
	/// Has three format slots, filled by GetGVSUrl in this order: action, store ID, GameID.
	/// </summary>
	public const string BaseURL 							= "http://receipts.example:80/gvs/v2/receipt/{0}/{1}/{2}";

	/// <summary>
	/// ShortGameID is not used by any code in this class.
	/// </summary>
	public const string ShortGameID							= "kandk";
	/// <summary>
	/// Only one of the three store IDs is used per request, chosen in GetGVSUrl from the build
	/// type.
	/// </summary>
	public const string GooglePlayStoreID					= "googleplay";
	public const string AmazonStoreID						= "amazon";
	public const string TStoreStoreID						= "tstore";
	/// <summary>
	/// Fills the last slot of BaseURL, so every validate and consume URL carries it.
	/// </summary>
	public const string GameID = "YOUR_GVS_GAME_ID";
	
	/// <summary>
	/// Receives the server's validation result. It may be null, and then the GVS reply is logged
	/// and dropped.
	/// </summary>
	private ReceiptVerifyDelegate<T> receiptVerifiedCallback;
	/// <summary>
	/// Optional constructor argument. When it is null, GVSHandleConsumeComplete logs a warning and
	/// reports nothing.
	/// </summary>
	private GVSReceiptConsumedDelegate<T> gvsReceiptConsumedCallback;
	
	/// <summary>
	/// Allows one automatic retry of a failed store item query for the whole life of the module. It
	/// is cleared before the retry, so a second failure is not retried.
	/// </summary>
	private bool retryQueryStoreItems = true;
	
	/// <summary>
	/// Maps SKU to store item description. It is filled only by OnStoreItemsReceived, and the first
	/// description for a SKU is kept.
	/// </summary>
	private Dictionary<string, ItemDescription> _itemsRecieved = new Dictionary<string, ItemDescription>();
	public Dictionary<string, ItemDescription> ItemsRecieved
	{
		get { return _itemsRecieved; }
	}
	
	/// <summary>
	/// These stay null until SetupReferences is called.
	/// </summary>
	private IAPManager iapMan;
	private Player player;
	private VariableTable varTable;

	/// <summary>
	/// Initializes a new instance of the <see cref="AndroidIAPModule"/> class. Registers callbacks for
	/// for player interaction with the app store.
	/// </summary>
	/// <param name='statusChangeCallback'>
	/// <c>IAPDelegate</c> used to communicate purchaesed/failed/restored events.
	/// </param>
	/// <param name='receiptVerifiedCallback'>
	/// <c>ReceiptVerifyDelegate</c> used to respond to verifiaction events.
	/// </param>
	public AndroidIAPModule(IAPDelegate<T> statusChangeCallback, ReceiptVerifyDelegate<T> receiptVerifiedCallback, GVSReceiptConsumedDelegate<T> gvsReceiptConsumedCallback = null) : base(statusChangeCallback)
	{
		// The status callback itself is stored by the base constructor; only the two verification
		// callbacks are kept here.
		this.receiptVerifiedCallback = receiptVerifiedCallback;
		this.gvsReceiptConsumedCallback = gvsReceiptConsumedCallback;
		
		// The plugin events are reached through the type name, so they are static. Every handler
		// added here must be removed in TearDown, or the plugin keeps calling a module that has
		// been torn down.
		AInAppPurchase.ConnectionStatusChanged 	+= ConnectionStatusChanged;
		AInAppPurchase.PurchaseCancelled 		+= OnPurchaseCancelled;
		AInAppPurchase.PurchaseConfirmed 		+= OnPurchaseConfirmed;
		AInAppPurchase.PurchaseFailed 			+= OnPurchaseFailed;
		AInAppPurchase.ReceiptReceived 			+= OnReceiptReceived;
		AInAppPurchase.StoreItemsReceived 		+= OnStoreItemsReceived;
	}
	
	public override void InitProducts(List<T> products)
	{
		// The base call runs first, so the base class holds the product list before the query. The
		// query answers asynchronously in OnStoreItemsReceived.
		base.InitProducts(products);
		
        // Prestart process - get list of skus
        AInAppPurchase.QueryStoreItems(GetSkus(products));
	}
	
	/// <inheritdoc />
	public override bool CanMakePayments()
	{
		// Both flags must hold: a connected but uninitialized plugin still reports false.
		return AInAppPurchase.Connected && AInAppPurchase.Initialized;
	}
	
	/// <inheritdoc />
	public override void Purchase(T product)
	{
		Log("Purchase("+product.ProductId+")");
		
		// The product ID is used directly as the store SKU. Every request is sent as a managed
		// product, whether or not it is consumable.
		string sku				= product.ProductId;
		ItemType itemType		= ItemType.ManagedProduct;
		string devPayload 	    = null;
		
		// Only non-consumables get a developer payload; consumables send null. Building the
		// payload reads player.PlayerId, so SetupReferences must have run.
		if (!product.IsConsumable)
		{
			JSONClass itemFormatJson = new JSONClass
			{
    			{ "managedContent", new JSONData(true) },
    			{ "userId", new JSONData(player.PlayerId) },
    			{ "deviceId", new JSONData(UnityEngine.SystemInfo.deviceUniqueIdentifier)},
    			{ "playerId", new JSONData(player.PlayerId)},
			};
			// Gives a JSON object string with the keys managedContent, userId, deviceId and
			// playerId; userId and playerId hold the same value.
			devPayload = itemFormatJson.ToString();
		}

		AIAP_Wrapper wrapper = AIAP_Wrapper.Instance;
		// When no wrapper instance exists, the purchase is dropped silently and no status callback
		// fires.
		if (wrapper != null)
		{
			wrapper.RequestPurchase(sku, itemType, devPayload);
		}
	}
	
	/// <inheritdoc />
	public override string GetFormattedPrice(T product)
	{
		ItemDescription itemDescription;
		// The lookup only succeeds after OnStoreItemsReceived has cached this SKU. Before that the
		// price is an empty string.
		_itemsRecieved.TryGetValue(product.ProductId, out itemDescription);

		var retVal = (itemDescription != null) ? itemDescription.Price : string.Empty;
		Log("GetFormattedPrice() retVal = " + retVal);
		return retVal;
    }

	/// <inheritdoc />
	public override double GetPriceValue(T product)
	{
		ItemDescription itemDescription;
		_itemsRecieved.TryGetValue(product.ProductId, out itemDescription);
		
		// Returns 0 when the SKU is not cached or has no PriceValue, so callers cannot tell a
		// missing price from a free item.
		var retVal = (itemDescription != null && itemDescription.PriceValue != null) ? Convert.ToDouble(itemDescription.PriceValue) : 0;
		Log("GetPriceValue() retVal = " + retVal);
		return retVal;
	}
	
	/// <inheritdoc />
	public override string GetCurrencyType(T product)
	{
		ItemDescription itemDescription;
		_itemsRecieved.TryGetValue(product.ProductId, out itemDescription);

		// Gives an empty string, not null, when the currency is unknown. GVSGetAnalyticsData
		// passes this on as localCurrencyCode.
		var retVal = (itemDescription != null && itemDescription.CurrencyCode != null) ? itemDescription.CurrencyCode : string.Empty;
		Log("GetCurrencyType() retVal = " + retVal);
		return retVal;
	}
	
	/// <inheritdoc />
	public override void RestorePurchases()
	{
		Log("RestorePurchases()");
		
		// Restores from the game's product list (IAPManager), not from a store query. iapMan must
		// therefore be set by SetupReferences.
		var purchasedItems = iapMan.GetIAPProducts();
        if (purchasedItems == null || purchasedItems.Count == 0)
        {
			// No products leads to a single Failed callback, and RestoreSuccess is not sent.
			statusChangeCallback(Status.Failed, default(T), null);
			return;
        }

        foreach (var iap in purchasedItems)
		{
			// Consumables are skipped, and so are non-consumables whose receipt lookup returns
			// null. Either way RestoreSuccess is still sent once after the loop.
			if (!iap.IsConsumable)
			{
                RestorePurchaseForReceipt(AInAppPurchase.GetReceiptBySku(iap.ProductId));
			}
		}
			
		statusChangeCallback(Status.RestoreSuccess, default(T), null);
	}
		
	public void RestorePurchaseForReceipt(Receipt receipt)
	{
		Log("RestorePurchaseForReceipt()");
		
		// A SKU with no stored receipt produces no callback and no validation.
		if (receipt == null)
			return;
		
		StoreKitTransaction transaction = StoreKitTransaction.transactionFromAndroidReceipt(receipt);
		// The game hears Restored before validation is even requested; the server verdict arrives
		// later through receiptVerifiedCallback.
		statusChangeCallback(Status.Restored, FindIAPProduct(transaction.productIdentifier), transaction);

		// When the server-validation kill switch is set, the restore stands without a server
		// check, and only a breadcrumb and a log entry record it.
		if (!KillSwitchManager.IsKilled("zenmetor_gvs"))
		{
			GVSValidate(transaction.productIdentifier, transaction.transactionIdentifier, transaction.base64EncodedTransactionReceipt, Status.Restored);
		}
		else
		{
			gtCrittercism.LeaveBreadcrumb("IAP RestorePurchaseForReciept - Did not call GVSValidate");
			gtLogger.LogSuccess("iap", "ZENMETOR_GVS killed: Restore Purchase Reciept without GVSValidate");
		}
	}

    /// <inheritdoc />
    public override void TearDown()
	{
		Log("TearDown()");
		
		// Removes exactly the handlers the constructor added, in the same order; += and -= must
		// stay paired.
		AInAppPurchase.ConnectionStatusChanged 	-= ConnectionStatusChanged;
		AInAppPurchase.PurchaseCancelled 		-= OnPurchaseCancelled;
		AInAppPurchase.PurchaseConfirmed 		-= OnPurchaseConfirmed;
		AInAppPurchase.PurchaseFailed 			-= OnPurchaseFailed;
		AInAppPurchase.ReceiptReceived 			-= OnReceiptReceived;
		AInAppPurchase.StoreItemsReceived 		-= OnStoreItemsReceived;
	}

    public void SetupReferences()
    {
        // Fetches the game components that Purchase, RestorePurchases and OnReceiptReceived
        // dereference; call this before any of them.
        iapMan = GameManager.Instance.GetGtComponent<IAPManager>();
        player = GameManager.Instance.GetGtComponent<Player>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
    }

    #region In-App Purchase Event Handlers
	
	#region ConnectionStatusChanged
	/// <summary>
	/// This is not used
	/// </summary>
	/// <param name='sender'>
	/// Sender.
	/// </param>
	/// <param name='e'>
	/// E.
	/// </param>
    public void ConnectionStatusChanged(object sender, global::Zenmetor.Plugins.AInAppPurchase.ConnectionStatusChangedEventArgs e) 
    {
		// Only logs; connection state is read on demand in CanMakePayments.
		Log("ConnectionStatusChanged()");
	}
	#endregion ConnectionStatusChanged
	
	#region OnPurchaseCancelled
	///<inheritdoc />
    public void OnPurchaseCancelled(object sender, ReceiptReceivedEventArgs e) 
    {
		Log("OnPurchaseCancelled()");
       
        // A cancel is reported to the game as Failed, with no product and no transaction.
        statusChangeCallback(Status.Failed, default(T), null);
    }
	#endregion OnPurchaseCancelled
	
	#region OnPurchaseConfirmed
	///<inheritdoc />
    public void OnPurchaseConfirmed(object sender, ReceiptReceivedEventArgs e)
    {
		// Logs only. Content and validation are driven by OnReceiptReceived.
		Log("OnPurchaseConfirmed()");
	}
	#endregion OnPurchaseConfirmed
	
	#region OnPurchaseFailed
	///<inheritdoc />
    public void OnPurchaseFailed(object sender, ReceiptReceivedEventArgs e)
    {
		Log("OnPurchaseFailed()");
		
        // Don't send the failed event if it is a refresh that failed
		if (e.ResponseOrigin == ResponseOrigin.REFRESH)
		{
			return;
		}
		
		statusChangeCallback(Status.Failed, default(T), null);
    }
	#endregion OnPurchaseFailed
	
	#region OnReceiptReceived
	///<inheritdoc />
    public void OnReceiptReceived(object sender, ReceiptReceivedEventArgs e) 
    {
		Log("OnReceiptReceived()");
		
        Receipt receipt = e.Receipt;
		
        string sku = receipt.Sku;
        ItemType itemType = receipt.Type;
				
		// IMPORTANT - App is supposed to provide content before confirming receipt.
		if ((itemType & ItemType.ManagedProduct) != 0)
		{
			var productIAP = iapMan.GetIAPProduct(sku);
			// A missing product is only logged. The status callback still fires, and
			// FindIAPProduct may then hand it a null product.
			if (productIAP == null)
			{
				Log("OnReceiptReceived - IAPManager could not find a product for this sku");
			}

			var transaction = StoreKitTransaction.transactionFromAndroidReceipt(receipt);
			// Purchased is sent before the server answers, so the game gets the purchase event
			// first and the validity result later through receiptVerifiedCallback.
			statusChangeCallback(Status.Purchased, FindIAPProduct(transaction.productIdentifier), transaction);

			if (!KillSwitchManager.IsKilled("zenmetor_gvs"))
			{
				// The status is captured so that the later verification callback tells a purchase
				// apart from a restore.
				GVSValidate(transaction.productIdentifier, transaction.transactionIdentifier, transaction.base64EncodedTransactionReceipt, Status.Purchased);
			}
			else
			{
				gtCrittercism.LeaveBreadcrumb("IAP OnRecieptRecieved - Did not call GVSValidate");
				gtLogger.LogSuccess("iap", "ZENMETOR_GVS killed: RecievedReciept without GVSValidate");
			}
		}
        else if (itemType == ItemType.Subscription)
        {
			// No subscriptions exist
			string unexpectedPayloadMessage = String.Format("{{\"nonce\":{0}, \"orders\":[{1}]}}", -100, receipt.Data);
		}
		else
		{
			// Any other type is only logged, and the purchase flow gets no callback.
			string multiMessage = String.Format("Unexpected item type (sku={0}, type={1})", sku, receipt.Type);
			Log(multiMessage);
		}
	}
	#endregion OnReceiptReceived
	
	#region OnStoreItemsReceived
	///<inheritdoc />
    public void OnStoreItemsReceived(object sender, StoreItemsReceivedEventArgs e)
    {
		if (e.Status == ResponseStatus.SUCCESS)
		{
			Log("OnStoreItemsReceived() success");
			
			IList<ItemDescription> items = e.Items;
			foreach (ItemDescription item in items)
			{
				// Duplicate SKUs are ignored, so a later query with new prices does not replace a
				// cached description.
				if (!_itemsRecieved.ContainsKey(item.Sku))
				{
					_itemsRecieved.Add(item.Sku, item);
				}
			}
			
			// The success callback fires even when the item list is empty.
			statusChangeCallback(Status.ProductListSuccess, default(T), null);
		}
		else
		{
			Log("OnStoreItemsReceived() failed " + ((retryQueryStoreItems) ? "trying again" : "will not try again"));
			
			// The retry re-queries the SKUs the store reported as requested. Failed is still sent
			// right after, so a failure can be followed by a later ProductListSuccess.
			if (retryQueryStoreItems)
			{
				retryQueryStoreItems = false;
				
            	AInAppPurchase.QueryStoreItems(e.RequestedSkus);
			}
			
			statusChangeCallback(Status.Failed, default(T), null);
		}

		Log("_itemsRecieved.Count = " + _itemsRecieved.Count);
	}
	#endregion OnStoreItemsReceived
	
	public void ConfirmReceiptForSku(string sku) 
    {
		// Null or empty SKUs are ignored without logging.
		if (string.IsNullOrEmpty(sku)) return;
		
		try 
        {
			// Any exception from looking up or confirming the receipt, including a missing
			// receipt, is logged and not rethrown.
			AInAppPurchase.GetReceiptBySku(sku).Confirm();
		}
        catch (Exception e) 
        {
			Log("Caught exception when confirming receipt:" + e.Message);
		}
	}
	
    #endregion In-App Purchase Event Handlers
	
	#region Verify Methods

    /// <summary>
    /// Logs the specified message. 
    /// </summary>
    /// <param name='message'>
    /// Message.
    /// </param>
    private static void Log(string message) 
    {
		// All module logging goes through this tag, so messages can be filtered by
		// "AndroidIAPModule".
		gtLogger.Log("AndroidIAPModule", message);
    }

	#region GVS 
	/// <summary>
	/// Gets the GVS URL.
	/// </summary>
	/// <returns>
	/// The GVS URL.
	/// </returns>
	private string GetGVSUrl(string action)
	{
		// Get what store we are running on
		string storeID = Properties.IsBuildGoogle() ? GooglePlayStoreID :
						(Properties.IsBuildAmazon() ? AmazonStoreID : TStoreStoreID);
		
		// For example, action "validate" on a build where neither build check holds fills the
		// slots with "validate", "tstore" and GameID.
		return String.Format(BaseURL, action, storeID, GameID);
	}
	#endregion GVS

	/// <summary>
	/// Does nothing here; receipt validation runs through GVSValidate, called from the receipt and
	/// restore handlers.
	/// </summary>
	public override void ValidateReceipt(string transactionId, string receipt, Status status) {}

	#region IAP VERIFICATION API

	#region GVS
	/// <summary>
	/// Do IAP GVS receipt verification.
	/// </summary>
	/// <returns>
	/// The GVS validation.
	/// </returns>
	/// <param name='productId'>
	/// Product identifier.
	/// </param>
	/// <param name='transactionId'>
	/// Transaction identifier.
	/// </param>
	/// <param name='receipt'>
	/// Receipt.
	/// </param>
	public override void GVSValidate(string productId, string transactionId, string receipt, Status status)
	{
		gtRequest request = gtRequest.GetRequestGameObject("verify_receipt");
		
		// Init runs before the method, headers and URL are set, following the same order as
		// GVSConsume.
		request.Init(-1, true, false);
		request.Method = gtRequest.RequestMethod.Post;
		request.AddHeader("Content-Type", "application/json");
		// The transaction ID is sent as a nonce header. The reply's nonce header is read back by
		// GetNonceFromHeaders and used as the transaction ID in the callback.
		request.AddHeader("nonce", transactionId);
		
		gtLogger.Log(String.Format("GVS Validating IAP. ProductId: {0} TransId: {1}", productId, transactionId));
		request.SetUrl(GetGVSUrl("validate"), false);
		
		// The closure captures status and the requested productId, so the handler can fall back to
		// that ID when the reply has no productId.
		request.CallOnComplete += (gtResponse response) => { GVSHandleVerificationComplete(status, response, productId); };
		// The body is the receipt's own JSON object with analytics and identifier objects added,
		// serialized by MiniJSON.
		request.BodyData = Json.Serialize(GVSGetVerificationData(productId, transactionId, receipt), false);

		// Sending is asynchronous; the handler runs when the request completes.
		request.Send(string.Empty);

		gtCrittercism.LeaveBreadcrumb(String.Format("Requesting IAP validation. ProductId: {0} TransId: {1}", productId, transactionId));
	}

	/// <summary>
	/// Do IAP GVS receipt consume.
	/// </summary>
	/// <returns>
	/// The GVS consume.
	/// </returns>
	/// <param name='productId'>
	/// Product identifier.
	/// </param>
	/// <param name='transactionId'>
	/// Transaction identifier.
	/// </param>
	/// <param name='receipt'>
	/// Receipt.
	/// </param>
	public override void GVSConsume(string productId, string transactionId, string receipt)
	{
		gtRequest request = gtRequest.GetRequestGameObject("consume_receipt");
		
		request.Init(-1, true, false);
		request.Method = gtRequest.RequestMethod.Post;
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("nonce", transactionId);
		
		gtLogger.Log(String.Format("GVS Consuming IAP. ProductId: {0} TransId: {1}", productId, transactionId));
		request.SetUrl(GetGVSUrl("consume"), false);
		
		// Only the response is passed on; the consume handler takes the product and transaction
		// IDs from the reply itself.
		request.CallOnComplete += (gtResponse response) => { GVSHandleConsumeComplete(response); };
		request.BodyData = Json.Serialize(GVSGetVerificationData(productId, transactionId, receipt), false);
		
		request.Send(string.Empty);
		
		gtCrittercism.LeaveBreadcrumb(String.Format("Requesting IAP receipt consume. ProductId: {0} TransId: {1}", productId, transactionId));
	}
	
	private Dictionary<string, object> GVSGetVerificationData(string productId, string transactionId, string receipt)
	{
		// The receipt must be a JSON object. The two keys are added to that parsed object, so they
		// sit next to the receipt's own fields at the top level of the request body.
		var dictionary = Json.Deserialize(receipt) as Dictionary<string, object>;

		dictionary.Add("analyticsData", GVSGetAnalyticsData(productId));
		dictionary.Add("identifier", GVSGetIdentifierData());
		return dictionary;
	}
		
	private Dictionary<string, object> GVSGetIdentifierData()
	{
		Dictionary<string, object> deviceIdentifier = new Dictionary<string, object>();
		// The device and player identifiers are each sent as an object with a type and a value,
		// under deviceAttribute and userAttribute.
		deviceIdentifier.Add("type", "s");
		deviceIdentifier.Add("value", GameManager.Instance.GetGtComponent<AnalyticsManager>().GetAnalyticsDeviceIdentifier());

		Dictionary<string, object> playerIdentifier = new Dictionary<string, object>();
		playerIdentifier.Add("type", "PlayerId");
		// The player ID is read from PlayerPrefs here, while Purchase uses Player.PlayerId.
		playerIdentifier.Add("value", PlayerPrefs.GetString("player_id"));

		Dictionary<string, object> returnValue = new Dictionary<string, object>();
		returnValue.Add("deviceAttribute", deviceIdentifier);
		returnValue.Add("userAttribute", playerIdentifier);
		return returnValue;
	}
		
	private Dictionary<string, object> GVSGetAnalyticsData(string productID, Dictionary<string, object> analyticsClientData = null)
	{
		Dictionary<string, object> returnValue = new Dictionary<string, object>();
		// Both environments are always sent as PROD, and the game ID comes from the Environment
		// constant.
		returnValue.Add("analyticsEnvironment", "PROD");
		returnValue.Add("receiptEnvironment", "PROD");
		returnValue.Add("analyticsGameId", Environment);
		
		IAPManager iapm = GameManager.Instance.GetGtComponent<IAPManager>();
		IAPProduct product = iapm.GetIAPProduct(productID);
		// The local currency fields are added only for a known product. Their values come from the
		// cached store prices, so before the item query succeeds they are an empty code and 0.
		if (product != null)
		{
			returnValue.Add("localCurrencyCode", iapm.GetCurrencyType(product));
			// The price is narrowed from double to float for serialization.
			returnValue.Add("localCurrencyAmount", (float)iapm.GetPriceValue(product));
		}
		
		if (analyticsClientData != null)
		{
			returnValue.Add("analyticsClientData", analyticsClientData);
		}
		return returnValue;
	}
	#endregion GVS

	/// <summary>
	/// Handles the verification complete.
	/// </summary>
	/// <returns>
	/// The verification complete.
	/// </returns>
	/// <param name='iapStatus'>
	/// Iap status.
	/// </param>
	/// <param name='response'>
	/// Response.
	/// </param>
	private void HandleVerificationComplete(Status iapStatus, gtResponse response)
	{				
		// We require that the receipt verification result callback is set
		if (receiptVerifiedCallback == null)
		{
			gtLogger.LogWarning("iap", "Receipt verified, but no callback set!");
			return;
		}

		// HTTP code was wrong, fail
		if (response.StatusCode != 200)
		{
			gtLogger.LogError("iap", "Failed to verify receipt! StatusCode: {0} Message: {1}", response.StatusCode, response.ResponseString);
			return;
		}
		
		string errorString = "IAP WWW failed to download!";
		if (response.WWWRequest.isDone)
		{
			errorString = "IAP WWW is done downloading";
			
			gtLogger.Log(errorString);
			gtCrittercism.LeaveBreadcrumb(errorString);
		}
		else
		{
			gtLogger.LogError(errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
			return;
		}
		
		if (string.IsNullOrEmpty(response.WWWRequest.text))
		{
			errorString = "IAP WWW text is empty!";
			
			gtLogger.LogError(errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
			return;
		}

		var verificationData = Json.Deserialize(response.WWWRequest.text) as Dictionary<string, object>;
		if (verificationData == null)
		{
			gtLogger.LogError("iap", "Verification data is not Dictionary<string, object>!");
			return;
		}



		if (!verificationData.ContainsKey("status"))
		{
			gtLogger.LogError("iap", "Unable to determine validity of receipt! Original text: " + response.WWWRequest.text);
			return;
		}

		// Convert status to bool, 0 equals valid
		bool isValid = Convert.ToInt32(verificationData["status"]) == 0;

		// Get IAP product by ProductId
		T product = default(T);
		// The product is looked up only for a valid reply that has a receipt object; otherwise the
		// callback gets a null product.
		if (isValid && verificationData.ContainsKey("receipt"))
		{
			var receiptData = verificationData["receipt"] as Dictionary<string, object>;
			if (receiptData == null)
			{
				gtLogger.LogError("iap", "Receipt data is not Dictionary<string, object>!");
				return;
			}
			
			// The as-cast yields null when product_id is not a string, and the lookup then fails
			// and is logged.
			string productId = receiptData["product_id"] as string;
			product = FindIAPProduct(productId);
			if (product == null)
			{
				gtLogger.LogError("iap", "Product with ProductId \"{0}\"not managed by gtStoreKit!", productId);
			}
		}

		// Get nonce from Zenmetor-Response from response headers
		string transactionId = GetNonceFromHeaders(response.WWWRequest.responseHeaders);

		// The last argument is always false, since this reply format carries no consumed flag.
		receiptVerifiedCallback(isValid, iapStatus, product, transactionId, false);

		string msg = string.Format("IAP VerificationComplete. ProductId: {0} TransId {1}", (product != null) ? product.ProductId : string.Empty, transactionId);
		gtLogger.LogSuccess(msg);
		gtCrittercism.LeaveBreadcrumb(msg);
	}
	

	/// <summary>
	/// Handles the verification complete.
	/// </summary>
	/// <returns>
	/// The verification complete.
	/// </returns>
	/// <param name='iapStatus'>
	/// Iap status.
	/// </param>
	/// <param name='response'>
	/// Response.
	/// </param>
	private void GVSHandleVerificationComplete(Status iapStatus, gtResponse response, string productId)
	{
		// Checks run in this order: null response, missing callback, unfinished download, empty
		// body. Each one returns before the status code is looked at.
		if (response == null)
		{
			string error = "GVSHandleVerificationComplete - response was null";
			gtLogger.LogError("iap", error);
			gtCrittercism.LogHandledException(new Exception(error));
			return;
		}
		
		// We require that the receipt verification result callback is set
		if (receiptVerifiedCallback == null)
		{
			string error = "Receipt verified, but no callback set!";
			gtLogger.LogWarning("iap", error);
			gtCrittercism.LogHandledException(new Exception(error));
			return;
		}

		// Check for errors with the WWW object
		string errorString = "IAP WWW failed to download!";
		if (response.WWWRequest.isDone)
		{
			errorString = "IAP WWW is done downloading";
			
			gtLogger.Log(errorString);
			gtCrittercism.LeaveBreadcrumb(errorString);
		}
		else
		{
			gtLogger.LogError(errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
			return;
		}
		
		if (string.IsNullOrEmpty(response.WWWRequest.text))
		{
			errorString = "IAP WWW text is empty!";
			
			gtLogger.LogError(errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
			return;
		}

		// Get nonce from Zenmetor-Response from response headers
		string transactionId = GetNonceFromHeaders(response.WWWRequest.responseHeaders);

		// HTTP code was wrong, fail
		if (response.StatusCode != 200)
		{
			gtLogger.LogError("iap", "Failed to verify receipt! StatusCode: {0} Message: {1}", response.StatusCode, response.ResponseString);
			// Status 0 is treated as a timeout and ends handling. Any other non-200 code is
			// logged, and handling then goes on to parse the body.
			if (response.StatusCode == 0)
			{
				gtCrittercism.LogHandledException(new Exception(string.Format("GVS IAP receipt validation timed out! TransId {0}", transactionId)));
				return;
			}
		}
		else
		{
			gtLogger.Log("GVSValidate Response Body = " + response.WWWRequest.text);
		}

		if (string.IsNullOrEmpty(response.WWWRequest.text))
		{
			return;
		}
		
		var verificationData = Json.Deserialize(response.WWWRequest.text) as Dictionary<string, object>;
		if (verificationData == null)
		{
			errorString = "Verification data is not Dictionary<string, object>!";

			gtLogger.LogError("iap", errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
			return;
		}

		// Check for errorCode from service error
		if (verificationData.ContainsKey("errorCode") && !String.IsNullOrEmpty(verificationData["errorCode"].ToString()))
		{
			var errorCode = verificationData["errorCode"].ToString();
			
			var errorText = String.Format("GVSHandleVerificationComplete got code 200 but had an error - errorCode = {0}", errorCode);
			
			// Get errorDescription as well
			if (verificationData.ContainsKey("errorDescription") && !String.IsNullOrEmpty(verificationData["errorDescription"].ToString()))
			{
				gtLogger.LogError("iap", errorText + String.Format(", errorDescription = {0}", verificationData["errorDescription"].ToString()));
			}
			else
			{
				gtLogger.LogError("iap", errorText);
			}
			
			gtCrittercism.LogHandledException(new Exception(errorText));
		}

		// Check, is the receipt valid ?
		var receiptValid = false;
		const string ReceiptValidKey = "receiptValid";
		if (verificationData.ContainsKey(ReceiptValidKey))
		{
			try
			{
				receiptValid = Convert.ToBoolean(verificationData[ReceiptValidKey]);
			}
			catch (Exception ex)
			{
				gtCrittercism.LogHandledException(ex);
			}
		}

		// Is it consumed or not
		// - Defaulting value to false (we will do this often, so having a valid value from the start is good!)
		var isConsumed = false;
		const string IsConsumedKey = "isConsumed";
		if (verificationData.ContainsKey(IsConsumedKey))
		{
			try
			{
				isConsumed = Convert.ToBoolean(verificationData[IsConsumedKey]);
			}
			catch (Exception ex)
			{
				gtLogger.Log("iap", " isConsumed couldn't be set accoring to the receipt; Default to False");
				gtCrittercism.LogHandledException(ex);
			}
		}

		const string ProductIdKey = "productId";
		if (verificationData.ContainsKey(ProductIdKey))
		{
			// A productId in the reply replaces the requested one, so the callback and the log use
			// the server's ID.
			productId = Convert.ToString(verificationData[ProductIdKey]);
		}
		// Get IAP product by ProductId using the passed in productId value
		T product = FindIAPProduct(productId);
		if (product == null)
		{
			errorString = String.Format("Product with ProductId \"{0}\"not managed by gtStoreKit!", productId);
			
			gtLogger.LogError("iap", errorString);
			gtCrittercism.LogHandledException(new Exception(errorString));
		}

		// The callback fires even when the product lookup failed, passing a null product along
		// with the validity and consumed flags.
		receiptVerifiedCallback(receiptValid, iapStatus, product, transactionId, isConsumed);
		string msg = string.Format("GVSHandleVerificationComplete. ProductId: {0} TransId {1}", productId, transactionId);

		gtLogger.LogSuccess(msg);
		gtCrittercism.LeaveBreadcrumb(msg);
	}


	/// <summary>
	/// Waits for WWW download.
	/// </summary>
	/// <returns>
	/// The www download.
	/// </returns>
	/// <param name='status'>
	/// Status.
	/// </param>
	/// <param name='response'>
	/// Response.
	/// </param>
	private IEnumerator WaitForWWWDownload(Status status, gtResponse response)
	{
		// Polls the download every 0.1 seconds and ends once the request is done; it produces no
		// result.
		while(!response.WWWRequest.isDone)
		{
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Handles the consume complete.
	/// </summary>
	/// <returns>
	/// The consume complete.
	/// </returns>
	/// <param name='response'>
	/// Response.
	/// </param>
	private void GVSHandleConsumeComplete(gtResponse response)
	{
		if (response == null)
		{
			string error = "GVSHandleConsumeComplete - response was null";
			gtLogger.LogError("iap", error);
			gtCrittercism.LogHandledException(new Exception(error));
			return;
		}
		
		// We require that the receipt consume result callback is set
		if (gvsReceiptConsumedCallback == null)
		{
			string error = "Receipt consumed, but no callback set!";
			gtLogger.LogWarning("iap", error);
			gtCrittercism.LogHandledException(new Exception(error));
			return;
		}
		
		// HTTP code was wrong, fail
		if (response.StatusCode != 200)
		{
			gtLogger.LogError("iap", "Failed to verify receipt! StatusCode: {0} Message: {1}", response.StatusCode, response.ResponseString);
			return;
		}

		var verificationData = Json.Deserialize(response.WWWRequest.text) as Dictionary<string, object>;
		if (verificationData == null)
		{
			string error = "Verification data is not Dictionary<string, object>!";
			gtLogger.LogError("iap", error);
			gtCrittercism.LogHandledException(new Exception(error));
			return;
		}

		// Check for errorCode from service error
		if (verificationData.ContainsKey("errorCode") && !String.IsNullOrEmpty(verificationData["errorCode"].ToString()))
		{
			var errorCode = verificationData["errorCode"].ToString();
			
			var errorText = String.Format("GVSHandleConsumeComplete got code 200 but had an error - errorCode = {0}", errorCode);
			
			// Get errorDescription as well
			if (verificationData.ContainsKey("errorDescription") && !String.IsNullOrEmpty(verificationData["errorDescription"].ToString()))
			{
				gtLogger.LogError("iap", errorText + String.Format(", errorDescription = {0}", verificationData["errorDescription"].ToString()));
			}
			else
			{
				gtLogger.LogError("iap", errorText);
			}
			
			gtCrittercism.LogHandledException(new Exception(errorText));
			return;
		}
		
		// Get nonce from Zenmetor-Response from response headers
		string transactionId = GetNonceFromHeaders(response.WWWRequest.responseHeaders);
		
		const string ProductIdKey = "productId";
		// The consume callback fires only when the reply names a productId. An exception thrown by
		// the callback is caught and reported, so it does not propagate.
		if (verificationData.ContainsKey(ProductIdKey))
		{
			try
			{
				gvsReceiptConsumedCallback(verificationData[ProductIdKey].ToString(), transactionId);

				string msg = string.Format("GVSHandleConsumeComplete. ProductId: {0} TransId {1}", verificationData[ProductIdKey].ToString(), transactionId);
				gtLogger.LogSuccess(msg);
				gtCrittercism.LeaveBreadcrumb(msg);

			}
			catch (Exception ex)
			{
				gtCrittercism.LogHandledException(ex);
			}
		}
	}
	
	// Get the mandatory "nonce" (transaction id) from response headers
	private string GetNonceFromHeaders(Dictionary<string, string> headers)
	{
		// Header names are compared in lower case, so "Nonce" and "NONCE" both match. The first
		// match wins, and an empty string is returned when there is none.
		foreach (KeyValuePair<string, string> kvp in headers)
		{
			if (kvp.Key.ToLower() == "nonce")
			{
				return kvp.Value;
			}
		}
		return string.Empty;
	}
	#endregion IAP VERIFICATION API
	#endregion Verify Methods
}
