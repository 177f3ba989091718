/*
 * Declares the product contract, status values and callback signatures shared by in-app purchase
 * code. Each delegate is generic over a product type that implements that contract, so callbacks
 * receive the concrete product.
 */
using Prime31;

namespace pellaNo.IAP
{
	public delegate void GVSReceiptConsumedDelegate<T>(string productId, string transactionId) where T : gtIAPProduct;

	public enum Status
	{
		ProductListSuccess,
		Purchased,
		Restored,
		Failed,
		RestoreSuccess
	}

	public delegate void IAPDelegate<T>(Status status, T relatedProduct, StoreKitTransaction transaction) where T : gtIAPProduct;

	/// <summary>
	/// The transaction id and consumed flag are optional, so callers can pass only the validity
	/// flag, status and product.
	/// </summary>
	public delegate void ReceiptVerifyDelegate<T>(bool isValid, Status status, T relatedProduct, string transactionId = "", bool isConsumed = false) where T : gtIAPProduct;

	public interface gtIAPProduct
	{
		string ProductId { get; }

		bool IsConsumable { get; }
	}
}
