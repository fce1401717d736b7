// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): products, their definitions and store data.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
            enabled = true;
        }

        public string id { get; private set; }

        public string storeSpecificId { get; private set; }

        public ProductType type { get; private set; }

        public bool enabled { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ProductDefinition;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Unity IAP's ProductMetadata also carries a title, a description, an ISO currency code
        /// and a decimal price; this stub keeps only the localized price string.
        /// </summary>
        public ProductMetadata(string priceString)
        {
            localizedPriceString = priceString;
        }

        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; internal set; }

        public bool availableToPurchase { get; internal set; }

        public string transactionID { get; internal set; }

        public string receipt { get; internal set; }

        public override bool Equals(object obj)
        {
            var other = obj as Product;
            return other != null && Equals(other.definition, definition);
        }

        public override int GetHashCode()
        {
            return definition.GetHashCode();
        }
    }

    public class ProductCollection
    {
        private readonly Product[] m_products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            m_products = products.ToArray();
        }

        public Product[] all
        {
            get { return m_products; }
        }

        public Product WithID(string id)
        {
            return m_products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }
}
