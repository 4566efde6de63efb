/*
 * Keeps a list of purchases and a lazily created shared manager; items are addressed by their
 * position in the list, in the order AddIAP was called.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace CalteRia
{
    public class InAppPurchaseManagerBase
    {
        public virtual string Key { get { return "IAP_KEY_PLACEHOLDER"; } }

        /// <summary>
        /// Declared on the base but typed as the derived InAppPurchaseManager, which Singleton
        /// creates.
        /// </summary>
        static InAppPurchaseManager singleton;

        internal List<IAPPurchase> iapPurchases = new List<IAPPurchase>();

        public static InAppPurchaseManager Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new InAppPurchaseManager();

                return singleton;
            }
        }

        public virtual void Init()
        {
        }

        public virtual void AddIAP(string i_sName, IAPType i_iapType, string i_sIdentifier)
        {
            iapPurchases.Add(new IAPPurchase(i_sName, i_iapType, i_sIdentifier));
        }

        public void Buy(int i_iapID)
        {
            // Indices follow AddIAP order, so the second item added is 1, and an out-of-range
            // index throws ArgumentOutOfRangeException. Buy goes through the overridable
            // RequestBuy, while ForceBuy sets the flag directly.
            iapPurchases[i_iapID].RequestBuy();
        }

        public void ForceBuy(int i_iapID)
        {
            iapPurchases[i_iapID].Bought = true;
        }

        public bool IsBought(int i_iapID)
        {
            return iapPurchases[i_iapID].Bought;
        }

        public virtual void Uninit()
        {
        }

        public virtual void Tick()
        {
            foreach (IAPPurchase i in iapPurchases)
            {
                i.Tick();
            }
        }
    }
}
