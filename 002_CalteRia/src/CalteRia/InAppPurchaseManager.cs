/*
 * Concrete manager that InAppPurchaseManagerBase.Singleton instantiates; it adds no behavior of
 * its own.
 */
namespace CalteRia
{
    public class InAppPurchaseManager : InAppPurchaseManagerBase
    {  
        
    }
}
