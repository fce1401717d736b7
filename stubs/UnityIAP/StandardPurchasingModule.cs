// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): the store module. Its store answers every
// purchase unpaid (PaymentDeclined) unless a test sets TestPays, which nothing in the game sets.
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static StandardPurchasingModule s_instance;

        /// <summary>Set only by a test's own call: purchases are then paid and reach ProcessPurchase.</summary>
        public static bool TestPays;

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (s_instance == null)
            {
                s_instance = new StandardPurchasingModule();
            }
            return s_instance;
        }
    }
}
