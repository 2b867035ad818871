// Stand-in for Unity IAP: a store that initializes with each product unpaid (no receipt) and
// answers a purchase as unpaid (OnPurchaseFailed). Only a test's own call to
// StandardPurchasingModule.ApproveNextPurchase makes one purchase go through, with a receipt that
// the stand-in validator reads.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        Unknown
    }

    public enum Result
    {
        True,
        False
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            // Store-specific IDs are matched against the product ID here; Unity matches them
            // against each product's store-specific ID.
            return WithID(id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class PurchaseFailureDescription
    {
        public PurchaseFailureReason reason { get; internal set; }
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IDetailedStoreListener : IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error, string message);
        void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription);
    }

    public class StandardPurchasingModule
    {
        internal static string approvedPurchaseToken;

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }

        // A test's own call: the next purchase is paid, with this purchase token
        public static void ApproveNextPurchase(string purchaseToken)
        {
            approvedPurchaseToken = purchaseToken;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is ignored and every product gets the same fixed price and
            // currency, where Unity fills the metadata from the store.
            products.all.Add(new Product
            {
                definition = new ProductDefinition { id = id },
                metadata = new ProductMetadata { localizedPriceString = "$4.99", isoCurrencyCode = "USD" }
            });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        private class Store : IStoreController, IExtensionProvider
        {
            internal IDetailedStoreListener listener;
            public ProductCollection products { get; internal set; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                string token = StandardPurchasingModule.approvedPurchaseToken;
                StandardPurchasingModule.approvedPurchaseToken = null;
                if (token == null)
                {
                    Answer(() => listener.OnPurchaseFailed(product, new PurchaseFailureDescription { reason = PurchaseFailureReason.PurchasingUnavailable }));
                    return;
                }
                var purchase = new JObject
                {
                    ["orderId"] = Guid.NewGuid().ToString(),
                    ["packageName"] = Application.identifier,
                    ["productId"] = productId,
                    ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["purchaseToken"] = token
                };
                product.receipt = JsonConvert.SerializeObject(new { Store = "GooglePlay", TransactionID = (string)purchase["orderId"], Payload = purchase.ToString() });
                Answer(() => listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }));
            }
        }

        // The store answers on a later frame, on the main thread
        private static void Answer(Action answer)
        {
            Engine.mainThread.Post(state => answer(), null);
        }

        public static void Initialize(IDetailedStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener, products = builder.products };
            Answer(() => listener.OnInitialized(store, store));
        }
    }

    public class SubscriptionInfo
    {
        private readonly bool subscribed;

        internal SubscriptionInfo(bool subscribed)
        {
            this.subscribed = subscribed;
        }

        public Result isSubscribed()
        {
            return subscribed ? Result.True : Result.False;
        }
    }

    public class SubscriptionManager
    {
        private readonly Product product;

        public SubscriptionManager(Product product, string introPriceJson)
        {
            // The intro price JSON is ignored, so this stub holds no introductory-price data.
            this.product = product;
        }

        // Subscribed when the receipt holds a purchase of this product
        public SubscriptionInfo getSubscriptionInfo()
        {
            // Only the product ID decides the result; Unity's SubscriptionInfo also reports expiry
            // and cancellation dates, which this stub never reads.
            JObject payload = JObject.Parse((string)JObject.Parse(product.receipt)["Payload"]);
            return new SubscriptionInfo((string)payload["productId"] == product.definition.id);
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string transactionID { get; internal set; }
        public string purchaseToken { get; internal set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string transactionID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
        public DateTime cancellationDate { get; internal set; }
        public int quantity { get; internal set; }
    }

    // The obfuscated store keys that Unity generates; the stand-in store signs nothing
    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    // Reads a Google Play receipt and checks that it was made for this app
    public class CrossPlatformValidator
    {
        private readonly string appIdentifier;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            // Both keys are ignored and no signature is checked, unlike Unity, which verifies the
            // receipt's signature with them.
            appIdentifier = appBundleId;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (string.IsNullOrEmpty(unityIAPReceipt))
            {
                throw new IAPSecurityException("Receipt is empty");
            }
            JObject receipt = JObject.Parse(unityIAPReceipt);
            if ((string)receipt["Store"] != "GooglePlay")
            {
                // Any store but Google Play is refused here, while Unity also validates App Store
                // receipts.
                throw new IAPSecurityException("Unsupported store " + receipt["Store"]);
            }
            JObject payload = JObject.Parse((string)receipt["Payload"]);
            if ((string)payload["packageName"] != appIdentifier)
            {
                // The base exception is thrown here; Unity throws its InvalidBundleIdException
                // subclass for a package mismatch.
                throw new IAPSecurityException("Receipt is for another app");
            }
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt
                {
                    productID = (string)payload["productId"],
                    transactionID = (string)payload["orderId"],
                    purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds((long)payload["purchaseTime"]).UtcDateTime,
                    purchaseToken = (string)payload["purchaseToken"]
                }
            };
        }
    }
}
