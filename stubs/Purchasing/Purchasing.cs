// Stand-in for Unity IAP: a billing that answers unpaid. Initialize hands the listener the products
// it was given; a purchase ends, on a later frame, in OnPurchaseFailed unless a test marked it paid
// through StandInBilling.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public interface IStoreConfiguration
    {
    }
}

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP's ProductType also has NonConsumable and Subscription; this stub keeps only
    /// Consumable.
    /// </summary>
    public enum ProductType
    {
        Consumable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        public ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }
    }

    // No store answers here, so a product knows only its id: the title is the id and there is no price.
    public class ProductMetadata
    {
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string localizedPriceString { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }

        internal ProductMetadata(string title)
        {
            localizedTitle = title;
            localizedDescription = string.Empty;
            localizedPriceString = string.Empty;
            localizedPrice = 0m;
            isoCurrencyCode = string.Empty;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Every product can be bought in this stub; in Unity IAP this flag comes from the store's
        /// answer.
        /// </summary>
        public bool availableToPurchase { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(definition.id);
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products) { _products = products.ToArray(); }

        public Product[] all { get { return _products; } }

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() { return _instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> _products = new List<ProductDefinition>();
        readonly AppleConfiguration _apple = new AppleConfiguration();

        ConfigurationBuilder() { }

        /// <summary>
        /// The modules passed are ignored in this stub; in Unity IAP they supply the store that the
        /// builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The product type is ignored in this stub; Unity IAP keeps it on the product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            _products.RemoveAll(p => p.id == id);
            _products.Add(new ProductDefinition(id));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            if (_apple is T found) return found;
            throw new ArgumentException("No store configuration of type " + typeof(T).Name);
        }

        // No app store here, so the app holds no store receipt.
        class AppleConfiguration : IAppleConfiguration
        {
            public string appReceipt { get { return string.Empty; } }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The listener is answered before Initialize returns here; Unity IAP answers only after
        /// the store has replied.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder._products.Count == 0)
            {
                Debug.Log("[Billing] initialise failed: no products");
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var controller = new StoreController(listener, builder._products.Select(d => new Product(d)));
            Debug.Log("[Billing] initialised with " + controller.products.all.Length + " products");
            listener.OnInitialized(controller, controller);
        }

        class StoreController : IStoreController, IExtensionProvider
        {
            readonly IStoreListener _listener;

            public ProductCollection products { get; private set; }

            public StoreController(IStoreListener listener, IEnumerable<Product> products)
            {
                _listener = listener;
                this.products = new ProductCollection(products);
            }

            // The store answers on a later frame, as a store's own purchase dialog does.
            public void InitiatePurchase(Product product) { Engine.Delay(0f, () => Answer(product)); }

            void Answer(Product product)
            {
                if (!StandInBilling.TakePaidMark(product.definition.id))
                {
                    Debug.Log("[Billing] purchase of " + product.definition.id + " unpaid");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                StandInBilling.IssueReceipt(product);
                Debug.Log("[Billing] purchase of " + product.definition.id + " paid (marked by a test), transaction " + product.transactionID);
                // The result is discarded in this stub; in Unity IAP a Pending result keeps the
                // transaction open until ConfirmPendingPurchase is called.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
