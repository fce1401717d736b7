// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): the store behind IStoreController. Products
// carry no store price (an empty price string), and a purchase fails with PaymentDeclined unless
// StandardPurchasingModule.TestPays is set; a paid one gets a Google Play style receipt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
    {
        private static int s_transactionCount;

        private readonly IStoreListener m_listener;
        private readonly ProductCollection m_products;
        private bool m_purchasing;

        public StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            m_listener = listener;
            m_products = new ProductCollection(definitions.Select(d =>
                new Product(d, new ProductMetadata(string.Empty), true)));
        }

        public ProductCollection products
        {
            get { return m_products; }
        }

        public void Initialize()
        {
            if (m_products.all.Length == 0)
            {
                Debug.Log("[UnityIAP] initialize failed: no products");
                m_listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Debug.Log("[UnityIAP] initialized with " + m_products.all.Length + " products");
            m_listener.OnInitialized(this, this);
        }

        public void InitiatePurchase(Product product, string payload)
        {
            Product known = product != null ? m_products.WithID(product.definition.id) : null;
            if (known == null)
            {
                Answer(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (m_purchasing)
            {
                Answer(known, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }
            m_purchasing = true;
            PurchasingDispatcher.NextFrame(() => Complete(known));
        }

        public void InitiatePurchase(Product product)
        {
            InitiatePurchase(product, string.Empty);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            // A type this store does not implement gives default(T), which is null for an
            // interface, here, unlike Unity IAP, which throws when no extension is bound to the
            // type.
            return this is T ? (T)(object)this : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            // Nothing was ever bought from this store, so there is nothing to restore.
            if (callback != null)
            {
                PurchasingDispatcher.NextFrame(() => callback(true));
            }
        }

        private void Complete(Product product)
        {
            m_purchasing = false;
            if (!StandardPurchasingModule.TestPays)
            {
                Debug.Log("[UnityIAP] purchase " + product.definition.id + " unpaid");
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            s_transactionCount++;
            product.transactionID = "STANDIN." + s_transactionCount.ToString("D4");
            product.receipt = Receipt(product);
            Debug.Log("[UnityIAP] purchase " + product.definition.id + " paid, transaction " + product.transactionID);
            // The PurchaseProcessingResult the listener returns is ignored here; Unity IAP leaves
            // a purchase answered Pending unfinished until ConfirmPendingPurchase is called for
            // it.
            m_listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private void Answer(Product product, PurchaseFailureReason reason)
        {
            PurchasingDispatcher.NextFrame(() =>
            {
                Debug.Log("[UnityIAP] purchase " + (product != null ? product.definition.id : "(none)") + " failed: " + reason);
                m_listener.OnPurchaseFailed(product, reason);
            });
        }

        // The receipt as Unity IAP gives it for Google Play: Store, TransactionID, and a Payload
        // holding the purchase "json" and its "signature".
        private static string Receipt(Product product)
        {
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            string purchase = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "orderId", product.transactionID },
                { "productId", product.definition.storeSpecificId },
                { "purchaseState", 0 },
                { "purchaseToken", "token." + product.transactionID }
            }, options);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", purchase },
                { "signature", "stand-in" }
            }, options);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", GooglePlay.Name },
                { "TransactionID", product.transactionID },
                { "Payload", payload }
            }, options);
        }
    }
}
