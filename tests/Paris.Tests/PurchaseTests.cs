using Foundation;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// The full-game purchase goes through the game's iOSPurchaseManager (BuyIAP calls PurchaseSku
    /// and RestoreCompletedPurchases on iOSServices.PurchaseManager). With StoreKit answering unpaid,
    /// neither path may unlock the premium SKU. Runs in the "Game" collection, on the game's thread,
    /// because the payment queue is process-wide and the started game registers its own manager on it.
    /// </summary>
    [Collection("Game")]
    public class PurchaseTests
    {
        readonly GameFixture _game;

        public PurchaseTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void UnpaidStoreLeavesPremiumLockedThroughPurchaseAndRestore()
        {
            _game.Run(() =>
            {
                // A fresh install: no ownership remembered from an earlier run.
                NSUserDefaults.StandardUserDefaults.RemoveObject("owns-" + iOSPurchaseManager.SKU_PREMIUM);
                var manager = new iOSPurchaseManager();
                string[] completed = null;
                manager.OnPurchaseComplete = skus => completed = skus;
                Assert.False(manager.IsSkuPurchased(iOSPurchaseManager.SKU_PREMIUM));

                var result = manager.PurchaseSku(iOSPurchaseManager.SKU_PREMIUM);
                string[] restored = null;
                manager.RestoreCompletedPurchases(skus => restored = skus, error => { });

                Assert.Equal(iOSPurchaseManager.PurchaseFlowStartResult.CannotMakePayments, result);
                Assert.Null(completed);
                Assert.Empty(restored);
                Assert.False(manager.IsSkuPurchased(iOSPurchaseManager.SKU_PREMIUM));
                Assert.False(manager.IsSkuPurchasePending(iOSPurchaseManager.SKU_PREMIUM));
            });
        }
    }
}
