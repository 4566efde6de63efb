/*
 * Concrete purchase type that only passes its constructor arguments to IAPPurchaseBase.
 */
namespace CalteRia
{
    class IAPPurchase : IAPPurchaseBase
    {
        public IAPPurchase(string i_sName, IAPType i_iapType, string i_sIdentifier)
            : base(i_sName, i_iapType, i_sIdentifier)
        { }
    }
}
