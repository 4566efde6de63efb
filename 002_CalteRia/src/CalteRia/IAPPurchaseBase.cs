/*
 * Holds one in-app item's name, identifier, type and bought flag. RequestBuy marks the item bought
 * at once, while TryAlreadyBought and Tick are empty hooks for subclasses.
 */
namespace CalteRia
{
    class IAPPurchaseBase
    {
        public IAPPurchaseBase(string i_sName, IAPType i_iapType, string i_sIdentifier)
        {
            name = i_sName;
            iapType = i_iapType;
            id = i_sIdentifier;
        }

        public string ID
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public IAPType IAPType
        {
            get { return iapType; }
        }

        public bool Bought
        {
            get
            {
                return bought;
            }
            // Only code in the same assembly can change the flag, as the manager's ForceBuy does.
            internal set
            {
                bought = value;
            }
        }

        public virtual void RequestBuy()
        {
            Bought = true;
        }

        public virtual void TryAlreadyBought()
        { }

        public virtual void Tick()
        { }

        /// <summary>
        /// Defaults to Entitlement, but the constructor always overwrites it.
        /// </summary>
        private IAPType iapType = IAPType.Entitlement;

        private string name = "";
        private string id = "";

        private bool bought = false;
    }
}
