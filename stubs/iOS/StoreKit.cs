// Stand-in for the StoreKit framework of the iOS host. There is no App Store on this machine, so
// it answers unpaid: payments cannot be made, no product is on sale, nothing is purchased or
// restored. The review prompt shows nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace StoreKit
{
    public enum SKPaymentTransactionState : long
    {
        Purchasing,
        Purchased,
        Failed,
        Restored,
        Deferred,
    }

    public class SKProduct : NSObject
    {
        internal SKProduct(string productIdentifier, NSDecimalNumber price, NSLocale priceLocale)
        {
            ProductIdentifier = productIdentifier;
            Price = price;
            PriceLocale = priceLocale;
        }

        public string ProductIdentifier { get; }
        public NSDecimalNumber Price { get; }
        public NSLocale PriceLocale { get; }
    }

    public class SKPayment : NSObject
    {
        internal SKPayment(string productIdentifier)
        {
            ProductIdentifier = productIdentifier;
        }

        public string ProductIdentifier { get; }

        public static SKPayment CreateFrom(SKProduct product)
        {
            return new SKPayment(product.ProductIdentifier);
        }
    }

    public class SKPaymentTransaction : NSObject
    {
        internal SKPaymentTransaction(SKPayment payment, SKPaymentTransactionState state, NSError error)
        {
            Payment = payment;
            TransactionState = state;
            Error = error;
            TransactionIdentifier = state == SKPaymentTransactionState.Purchased || state == SKPaymentTransactionState.Restored ? Guid.NewGuid().ToString("N") : null;
        }

        public SKPayment Payment { get; }
        public SKPaymentTransactionState TransactionState { get; }
        public string TransactionIdentifier { get; }
        public NSError Error { get; }
    }

    public class SKDownload : NSObject
    {
    }

    public abstract class SKPaymentTransactionObserver : NSObject
    {
        protected SKPaymentTransactionObserver()
        {
        }

        public abstract void UpdatedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions);

        public virtual void RemovedTransactions(SKPaymentQueue queue, SKPaymentTransaction[] transactions)
        {
        }

        public virtual void RestoreCompletedTransactionsFailedWithError(SKPaymentQueue queue, NSError error)
        {
        }

        public virtual void RestoreCompletedTransactionsFinished(SKPaymentQueue queue)
        {
        }

        public virtual void UpdatedDownloads(SKPaymentQueue queue, SKDownload[] downloads)
        {
        }

        public virtual bool ShouldAddStorePayment(SKPaymentQueue queue, SKPayment payment, SKProduct product)
        {
            return false;
        }

        public virtual void DidChangeStorefront(SKPaymentQueue queue)
        {
        }

        public virtual void DidRevokeEntitlements(SKPaymentQueue queue, string[] productIdentifiers)
        {
        }
    }

    public class SKPaymentQueue : NSObject
    {
        static readonly SKPaymentQueue defaultQueue = new SKPaymentQueue();

        readonly List<SKPaymentTransactionObserver> observers = new List<SKPaymentTransactionObserver>();
        readonly List<SKPaymentTransaction> transactions = new List<SKPaymentTransaction>();

        SKPaymentQueue()
        {
        }

        public static SKPaymentQueue DefaultQueue => defaultQueue;

        /// <summary>No App Store account on this machine: payments are not allowed.</summary>
        public static bool CanMakePayments => false;

        /// <summary>The transactions not finished yet.</summary>
        public SKPaymentTransaction[] Transactions
        {
            get { lock (transactions) return transactions.ToArray(); }
        }

        public void AddTransactionObserver(SKPaymentTransactionObserver observer)
        {
            lock (observers)
            {
                if (!observers.Contains(observer))
                    observers.Add(observer);
            }
        }

        /// <summary>The payment is declined: the transaction goes from purchasing to failed.</summary>
        public void AddPayment(SKPayment payment)
        {
            // Observers hear of both transactions synchronously, before AddPayment returns.
            // StoreKit instead reports transactions to its observers asynchronously, later. The
            // failed transaction replaces the purchasing one for the same payment and stays in
            // Transactions until FinishTransaction is called.
            Update(new SKPaymentTransaction(payment, SKPaymentTransactionState.Purchasing, null));
            var error = new NSError("SKErrorDomain", 3, "Payments are not allowed on this device.");
            Update(new SKPaymentTransaction(payment, SKPaymentTransactionState.Failed, error));
        }

        /// <summary>Nothing was ever bought here, so the restore finds nothing and finishes.</summary>
        public void RestoreCompletedTransactions()
        {
            foreach (var observer in Observers())
                observer.RestoreCompletedTransactionsFinished(this);
        }

        public void FinishTransaction(SKPaymentTransaction transaction)
        {
            bool removed;
            lock (transactions)
                removed = transactions.Remove(transaction);
            if (removed)
                foreach (var observer in Observers())
                    observer.RemovedTransactions(this, new[] { transaction });
        }

        void Update(SKPaymentTransaction transaction)
        {
            lock (transactions)
            {
                transactions.RemoveAll(t => t.Payment == transaction.Payment);
                transactions.Add(transaction);
            }
            foreach (var observer in Observers())
                observer.UpdatedTransactions(this, new[] { transaction });
        }

        SKPaymentTransactionObserver[] Observers()
        {
            lock (observers)
                return observers.ToArray();
        }
    }

    public class SKProductsResponse : NSObject
    {
        internal SKProductsResponse(SKProduct[] products, string[] invalidProducts)
        {
            Products = products;
            InvalidProducts = invalidProducts;
        }

        public SKProduct[] Products { get; }
        public string[] InvalidProducts { get; }
    }

    public class SKProductsRequestResponseEventArgs : EventArgs
    {
        internal SKProductsRequestResponseEventArgs(SKProductsResponse response)
        {
            Response = response;
        }

        public SKProductsResponse Response { get; }
    }

    /// <summary>Asks the store about products: none is on sale here, so every identifier comes
    /// back invalid.</summary>
    public class SKProductsRequest : NSObject
    {
        readonly string[] productIdentifiers;

        public SKProductsRequest(NSSet productIdentifiers)
        {
            this.productIdentifiers = productIdentifiers.Items.Select(o => o.ToString()).ToArray();
        }

        public event EventHandler<SKProductsRequestResponseEventArgs> ReceivedResponse;

        public void Start()
        {
            // The response is raised synchronously inside Start, unlike StoreKit, which answers a
            // products request asynchronously once the store replies. A handler attached only
            // after Start therefore gets nothing here.
            ReceivedResponse?.Invoke(this, new SKProductsRequestResponseEventArgs(new SKProductsResponse(new SKProduct[0], productIdentifiers)));
        }
    }

    public class SKStoreReviewController : NSObject
    {
        /// <summary>The system decides whether to prompt; the stand-in never shows one and logs the request.</summary>
        public static void RequestReview()
        {
            Console.WriteLine("StoreKit: review requested");
        }
    }
}
