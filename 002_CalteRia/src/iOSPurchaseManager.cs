/*
 * Wraps StoreKit's default payment queue to sell and restore in-app products and to track which
 * ones this device owns. On construction it loads stored ownership flags from NSUserDefaults into
 * a per-SKU state map, starts an asynchronous product request that fills the product cache, and
 * then registers itself as the queue's transaction observer. PurchaseSku needs a cached product,
 * so purchases can only start once the FetchSkus response has arrived. StoreKit then calls
 * UpdatedTransactions, which caches each state, stores ownership for purchased or restored items,
 * finishes terminal transactions and reports the results through the public callbacks. A restore
 * stores one-shot callbacks, which the restore-finished or restore-failed handler invokes and then
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreFoundation;
using StoreKit;
using Foundation;
using UIKit;

public class iOSPurchaseManager : SKPaymentTransactionObserver
{
	/// <summary>
	/// Only Ok means a payment was queued; the other values say why nothing was sent.
	/// </summary>
	public enum PurchaseFlowStartResult
	{
		Ok = 0,
		CannotMakePayments,
		CannotPurchaseOffline,
		ErrorAlreadyInPurchaseFlow,
	};

	// When adding new IAP products to the app, register them here as well.
	public static readonly string SKU_PREMIUM = "com.bribetix.tmnt.premium";
	/// <summary>
	/// FetchSkus asks the store only about these identifiers, so a product missing here never
	/// enters the cache and PurchaseSku returns CannotPurchaseOffline for it.
	/// </summary>
	public static readonly string[] IAP_SKU_LIST = new []
	{
		SKU_PREMIUM
	};

	Dictionary<string, SKProduct> skProducts = new ();
	/// <summary>
	/// Holds the last known state per SKU, seeded from storage at start and overwritten by every
	/// transaction update or revocation.
	/// </summary>
	Dictionary<string, SKPaymentTransactionState> skuTransactionState = new ();

	/// <summary>
	/// Each RestoreCompletedPurchases call sets these, and they are cleared after the matching
	/// outcome, so each fires at most once per request.
	/// </summary>
	Action<string[]> OnRestoreComplete = null;
	Action<NSError> OnRestoreFailed = null;
	public Action<string[]> OnPurchaseFailed = null;
	public Action<string[]> OnPurchaseComplete = null;

	public iOSPurchaseManager()
        : base()
	{
		// Populate the states of each SKU based on past history if available
		InitSkuOwnership();

		// Query store to get latest metadata on available SKUs.
		FetchSkus();

    	// The observer is added last, so transactions delivered on registration find ownership
    	// state already seeded.
    	SKPaymentQueue.DefaultQueue.AddTransactionObserver(this);
    }

    string GetUserDefaultsKeyForSku(string sku)
    {
    	// For example, SKU "abc" is stored under "owns-abc"; purchase and restore set this key,
    	// and revocation removes it.
    	return "owns-" + sku;
    }

    void InitSkuOwnership()
    {
    	foreach (var id in IAP_SKU_LIST)
    	{
	    	// BoolForKey gives false for a missing key, so only SKUs marked as owned get an entry;
	    	// the rest are absent and read as Failed.
	    	if (NSUserDefaults.StandardUserDefaults.BoolForKey(GetUserDefaultsKeyForSku(id)))
	    	{
	    		skuTransactionState[id] = SKPaymentTransactionState.Purchased;
	    	}
	    }
    }

    public string GetSkuPrice(string sku)
    {
    	SKProduct p = null;
    	// Returns an empty string until the product request has answered, or when the store listed
    	// the SKU as invalid.
    	if (!skProducts.TryGetValue(sku, out p)) return string.Empty;

    	// Joins the raw decimal and the ISO code, for example 4.99 and USD give "4.99 USD", with
    	// no locale formatting.
    	return p.Price.ToString() + " " + p.PriceLocale.CurrencyCode;
    }

    public void FetchSkus()
    {
    	Console.WriteLine("Requesting info on SKUs: " + string.Join(",", IAP_SKU_LIST));
    	var skset = NSSet.MakeNSObjectSet<NSString>(IAP_SKU_LIST.Select(x => new NSString(x)).ToArray());
    	var productRequest = new SKProductsRequest(skset);
    	// This handler runs later, when the store responds, and it overwrites existing entries, so
    	// calling FetchSkus again refreshes prices.
    	productRequest.ReceivedResponse += (sender, e) =>
    	{
			var products = e.Response.Products;
			foreach(var product in products)
			{
				Console.WriteLine("Product identifier: " + product.ProductIdentifier);

				skProducts[product.ProductIdentifier] = product;
			}
			// Invalid identifiers are only logged and never cached, so PurchaseSku cannot buy
			// them.
			foreach (var p in e.Response.InvalidProducts)
			{
				Console.WriteLine("INVALID PRODUCT: " + p);
			}
		};
		productRequest.Start();
    }

    /// <summary>
    /// Returns as soon as the payment is queued; the real outcome arrives later through
    /// UpdatedTransactions.
    /// </summary>
    public PurchaseFlowStartResult PurchaseSku(string sku)
    {
    	if (!CanMakePayments())
    	{
    		return PurchaseFlowStartResult.CannotMakePayments;
    	}

    	SKProduct p;
    	if (!skProducts.TryGetValue(sku, out p))
    	{
    		return PurchaseFlowStartResult.CannotPurchaseOffline;
    	}

    	var pay = SKPayment.CreateFrom(p);
    	SKPaymentQueue.DefaultQueue.AddPayment(pay);

		return PurchaseFlowStartResult.Ok;
    }

    SKPaymentTransactionState GetSkuPurchaseState(string sku)
    {
    	SKPaymentTransactionState state = SKPaymentTransactionState.Failed;
    	// A SKU with no recorded state counts as Failed, meaning neither owned nor pending.
    	if (!skuTransactionState.TryGetValue(sku, out state)) return SKPaymentTransactionState.Failed;
    	return state;
    }

    public bool IsSkuPurchased(string sku)
    {
    	// This persistent preference is checked to avoid the expenses of requiring an Internet connection every
    	// boot time to query for the state of this purchase.
    	if (NSUserDefaults.StandardUserDefaults.BoolForKey(GetUserDefaultsKeyForSku(sku))) return true;

    	// Falls back to the in-memory state, which also covers Restored transactions seen in this
    	// session.
    	var state = GetSkuPurchaseState(sku);
    	return state == SKPaymentTransactionState.Purchased
    		|| state == SKPaymentTransactionState.Restored;
    }

    public bool IsSkuPurchasePending(string sku)
    {
    	return GetSkuPurchaseState(sku) == SKPaymentTransactionState.Purchasing;
    }

    public bool CanMakePayments()
    {
    	return SKPaymentQueue.CanMakePayments;
    }

    /// <summary>
    /// Replaces any earlier restore callbacks, so an unfinished earlier request reports to the new
    /// pair.
    /// </summary>
    public void RestoreCompletedPurchases(Action<string[]> onComplete, Action<NSError> onFailed)
    {
    	OnRestoreComplete = onComplete;
    	OnRestoreFailed = onFailed;
    	SKPaymentQueue.DefaultQueue.RestoreCompletedTransactions();
    }

    public override void UpdatedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions)
    {
		// skuToRestore gathers Purchased SKUs for OnPurchaseComplete and skuToFail gathers Failed
		// ones; Restored transactions go to neither list.
		var skuToRestore = new List<string>();
		var skuToFail = new List<string>();
    	foreach(var transaction in transactions)
    	{
    		var payment = transaction.Payment;
    		var productId = payment.ProductIdentifier;
    		Console.WriteLine("SKPaymentTransaction state: " + transaction.TransactionState.ToString() + " for product: " + productId + ", xact identifier: " + transaction.TransactionIdentifier);

    		// Cache transaction state
    		skuTransactionState[productId] = transaction.TransactionState;

    		// Only terminal states are finished; other states fall to default and stay on the
    		// queue, so StoreKit reports them again when they change.
    		switch(transaction.TransactionState)
    		{
    			case SKPaymentTransactionState.Failed:
    				Console.WriteLine("Transaction error: " + transaction.Error);
	    	        SKPaymentQueue.DefaultQueue.FinishTransaction(transaction);
					skuToFail.Add(productId);
    				break;
    			case SKPaymentTransactionState.Purchased:
    				// The flag is written before FinishTransaction, so it is already set once the
    				// transaction leaves the queue.
    				NSUserDefaults.StandardUserDefaults.SetBool(true, GetUserDefaultsKeyForSku(productId));
	    	        SKPaymentQueue.DefaultQueue.FinishTransaction(transaction);
					skuToRestore.Add(productId);
    				break;
    			case SKPaymentTransactionState.Restored:
    				NSUserDefaults.StandardUserDefaults.SetBool(true, GetUserDefaultsKeyForSku(productId));
	    	        SKPaymentQueue.DefaultQueue.FinishTransaction(transaction);
    				break;
    			default:
    				break;
    		}
	    }

	    // Each callback fires once per batch with all matching SKUs, after every transaction in
	    // the batch has been cached.
	    if (skuToRestore.Count > 0)
	    {
	    	if (OnPurchaseComplete != null) OnPurchaseComplete(skuToRestore.ToArray());
	    }

	    if (skuToFail.Count > 0)
	    {
	    	if (OnPurchaseFailed != null) OnPurchaseFailed(skuToFail.ToArray());
	    }
    }

    public override void RestoreCompletedTransactionsFailedWithError(SKPaymentQueue queue, NSError error)
    {
    	Console.WriteLine("SKPaymentTransactionObserver RestoreCompletedTransactionsFailedWithError " + error.LocalizedDescription);

    	// Clearing the callback after the call keeps a later failure from reaching a request that
    	// has already ended.
    	if (OnRestoreFailed != null) OnRestoreFailed(error);
    	OnRestoreFailed = null;
    }

    public override void DidChangeStorefront(SKPaymentQueue queue)
    {
    	Console.WriteLine("SKPaymentTransactionObserver DidChangeStoreFront");
    }

    public override void DidRevokeEntitlements(SKPaymentQueue queue, string[] productIdentifiers)
    {
    	Console.WriteLine("SKPaymentTransactionObserver DidRevokeEntitlements");
    	foreach(var sku in productIdentifiers)
    	{
	    	Console.WriteLine("Revoking entitlement for SKU: " + sku);
    		// Marking the SKU Failed and deleting its flag makes IsSkuPurchased return false from
    		// now on.
    		skuTransactionState[sku] = SKPaymentTransactionState.Failed;
    		NSUserDefaults.StandardUserDefaults.RemoveObject(GetUserDefaultsKeyForSku(sku));
    	}
    }

    public override void RemovedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions)
    {
    	Console.WriteLine("SKPaymentTransactionObserver RemovedTransactions");
    }

    public override void RestoreCompletedTransactionsFinished(SKPaymentQueue queue)
    {
    	Console.WriteLine("SKPaymentTransactionObserver RestoreCompletedTransactionsFinished");

    	var restored = new List<string>();
    	// Collects the product identifiers of whatever transactions are on the queue when the
    	// restore finishes.
    	foreach (SKPaymentTransaction transaction in queue.Transactions)
		{
			restored.Add(transaction.Payment.ProductIdentifier);
		}

		if (OnRestoreComplete != null) OnRestoreComplete(restored.ToArray());
    	OnRestoreComplete = null;
    }

    public override bool ShouldAddStorePayment(SKPaymentQueue queue, SKPayment payment, SKProduct product)
    {
    	Console.WriteLine("SKPaymentTransactionObserver ShouldAddStorePayment");

    	// Returning true lets purchases started from the App Store proceed on the queue just like
    	// ones from PurchaseSku.
    	return true;
	}

    public override void UpdatedDownloads(SKPaymentQueue queue, SKDownload[] downloads)
    {
    	Console.WriteLine("SKPaymentTransactionObserver UpdatedDownloads");
    }
}
