// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): starts the store; it answers on the next frame.
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.products);
            PurchasingDispatcher.NextFrame(store.Initialize);
        }
    }
}
