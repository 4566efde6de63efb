// Stand-in for the Epic Online Services C# SDK's Ecom interface (namespace Epic.OnlineServices.Ecom):
// ownership, offers, entitlements and checkout. There is no store here: every item queried is
// answered NotOwned, there are no offers or entitlements, and a checkout is canceled, so a
// purchase check stays in force. Callbacks arrive on a later PlatformInterface.Tick.
namespace Epic.OnlineServices.Ecom
{
    public enum OwnershipStatus
    {
        NotOwned,
        Owned
    }

    public struct ItemOwnership
    {
        public Utf8String Id { get; set; }
        public OwnershipStatus OwnershipStatus { get; set; }
    }

    public struct CatalogOffer
    {
    }

    public struct Entitlement
    {
    }

    public struct CheckoutEntry
    {
        public Utf8String OfferId { get; set; }
    }

    public struct CheckoutOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public CheckoutEntry[] Entries { get; set; }
    }

    public struct CheckoutCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct QueryOffersOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct QueryOffersCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct GetOfferCountOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct CopyOfferByIndexOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public uint OfferIndex { get; set; }
    }

    public struct QueryEntitlementsOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct QueryEntitlementsCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
    }

    public struct GetEntitlementsCountOptions
    {
        public EpicAccountId LocalUserId { get; set; }
    }

    public struct CopyEntitlementByIndexOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public uint EntitlementIndex { get; set; }
    }

    public struct QueryOwnershipOptions
    {
        public EpicAccountId LocalUserId { get; set; }
        public Utf8String[] CatalogItemIds { get; set; }
    }

    public struct QueryOwnershipCallbackInfo
    {
        public Result ResultCode { get; set; }
        public object ClientData { get; set; }
        public ItemOwnership[] ItemOwnership { get; set; }
    }

    public delegate void OnCheckoutCallback(ref CheckoutCallbackInfo data);
    public delegate void OnQueryOffersCallback(ref QueryOffersCallbackInfo data);
    public delegate void OnQueryEntitlementsCallback(ref QueryEntitlementsCallbackInfo data);
    public delegate void OnQueryOwnershipCallback(ref QueryOwnershipCallbackInfo data);

    public sealed class EcomInterface
    {
        private readonly Platform.PlatformInterface _platform;

        internal EcomInterface(Platform.PlatformInterface platform)
        {
            _platform = platform;
        }

        /// <summary>No store can take the purchase: the checkout completes Canceled.</summary>
        public void Checkout(ref CheckoutOptions options, object clientData, OnCheckoutCallback completionDelegate)
        {
            var info = new CheckoutCallbackInfo()
            {
                ClientData = clientData,
                ResultCode = options.Entries == null || options.Entries.Length == 0 ? Result.InvalidParameters : Result.Canceled
            };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        public void QueryOffers(ref QueryOffersOptions options, object clientData, OnQueryOffersCallback completionDelegate)
        {
            var info = new QueryOffersCallbackInfo() { ClientData = clientData, ResultCode = Result.Success };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        public uint GetOfferCount(ref GetOfferCountOptions options)
        {
            // Always 0, however QueryOffers ended. In the SDK this counts the offers that the last
            // completed QueryOffers cached for the user.
            return 0;
        }

        public Result CopyOfferByIndex(ref CopyOfferByIndexOptions options, ref CatalogOffer? outOffer)
        {
            outOffer = null;
            return Result.NotFound;
        }

        public void QueryEntitlements(ref QueryEntitlementsOptions options, object clientData, OnQueryEntitlementsCallback completionDelegate)
        {
            var info = new QueryEntitlementsCallbackInfo() { ClientData = clientData, ResultCode = Result.Success };
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }

        public uint GetEntitlementsCount(ref GetEntitlementsCountOptions options)
        {
            // Always 0. In the SDK this counts the entitlements cached by the last completed
            // QueryEntitlements for the user.
            return 0;
        }

        public Result CopyEntitlementByIndex(ref CopyEntitlementByIndexOptions options, ref Entitlement? outEntitlement)
        {
            outEntitlement = null;
            return Result.NotFound;
        }

        /// <summary>Every item id asked about is answered NotOwned.</summary>
        public void QueryOwnership(ref QueryOwnershipOptions options, object clientData, OnQueryOwnershipCallback completionDelegate)
        {
            var info = new QueryOwnershipCallbackInfo() { ClientData = clientData };
            if (options.CatalogItemIds == null || options.CatalogItemIds.Length == 0)
            {
                info.ResultCode = Result.InvalidParameters;
                info.ItemOwnership = new ItemOwnership[0];
            }
            else
            {
                var items = new ItemOwnership[options.CatalogItemIds.Length];
                for (int i = 0; i < items.Length; i++)
                    items[i] = new ItemOwnership() { Id = options.CatalogItemIds[i], OwnershipStatus = OwnershipStatus.NotOwned };
                info.ResultCode = Result.Success;
                info.ItemOwnership = items;
            }
            _platform.Post(() => completionDelegate?.Invoke(ref info));
        }
    }
}
