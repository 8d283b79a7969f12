// Stand-in for Unity IAP (UnityEngine.Purchasing) and its MiniJSON. The store is built from the products
// the game configures, with a price and no receipt. Every purchase answers unpaid (OnPurchaseFailed)
// unless a test's own call to Store.SetPaid marks that product paid; only then does ProcessPurchase run.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }
    public enum Result { True = 0, False = 1, Unsupported = 2 }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension
    {
        Dictionary<string, string> GetIntroductoryPriceDictionary();
        void RestoreTransactions(Action<bool> callback);
    }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules are ignored here; in Unity IAP the module passed in decides which store is
        /// used.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        /// <summary>
        /// Always the same as id in this stub, while Unity IAP gives a store-specific ID when one
        /// was configured for that store.
        /// </summary>
        public string storeSpecificId => id;
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }
    public class ProductMetadata
    {
        /// <summary>
        /// Every product costs 1.99 USD in this stub; Unity IAP fills in price and currency from
        /// the store's catalogue.
        /// </summary>
        public decimal localizedPrice { get; } = 1.99m;
        public string isoCurrencyCode { get; } = "USD";
    }
    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true here; in Unity IAP the store decides.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }
    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product[] all => list.ToArray();
        public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    /// <summary>The store behind the stand-in. Nothing is paid unless a test's own call says so.</summary>
    public static class Store
    {
        static readonly HashSet<string> paid = new HashSet<string>();
        static readonly HashSet<string> cancelled = new HashSet<string>();
        public static readonly List<string> Requests = new List<string>();
        /// <summary>For tests only: the next purchase of this product is paid (a subscription may be marked cancelled).</summary>
        public static void SetPaid(string productId, bool subscriptionCancelled = false)
        {
            paid.Add(productId);
            if (subscriptionCancelled) cancelled.Add(productId);
        }
        public static void Clear() { paid.Clear(); cancelled.Clear(); Requests.Clear(); }
        internal static bool IsPaid(string id) => paid.Contains(id);
        internal static bool IsCancelled(string id) => cancelled.Contains(id);
        internal static string ReceiptFor(Product p) => JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            ["Store"] = "GooglePlay",
            ["TransactionID"] = p.transactionID,
            ["Payload"] = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["json"] = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    ["productId"] = p.definition.id,
                    ["developerPayload"] = JsonConvert.SerializeObject(new Dictionary<string, object> { ["is_free_trial"] = false, ["has_introductory_price_trial"] = false })
                })
            })
        });
    }

    class Controller : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public ProductCollection products { get; } = new ProductCollection();
        public Controller(IStoreListener listener, ConfigurationBuilder builder)
        {
            this.listener = listener;
            foreach (var d in builder.products)
            {
                var p = new Product { definition = d };
                if (d.type == ProductType.Subscription && Store.IsPaid(d.id)) { p.transactionID = "T-" + d.id; p.receipt = Store.ReceiptFor(p); }
                products.list.Add(p);
            }
        }
        public void InitiatePurchase(Product product)
        {
            Store.Requests.Add(product.definition.id);
            Debug.Log("Store: purchase requested " + product.definition.id);
            Engine.EarlyTickers.Add(() =>
            {
                if (!Store.IsPaid(product.definition.id))
                {
                    Debug.Log("Store: unpaid " + product.definition.id);
                    // Every unpaid purchase fails with PaymentDeclined here, whatever reason a
                    // real store would give.
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "T-" + product.definition.id;
                product.receipt = Store.ReceiptFor(product);
                // The returned result is ignored, so Pending has no effect here; Unity IAP keeps a
                // pending purchase and delivers it again until ConfirmPendingPurchase is called.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            });
        }
        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
        public Dictionary<string, string> GetIntroductoryPriceDictionary() => new Dictionary<string, string>();
        /// <summary>
        /// Restores at once and always reports success here, while the real Apple extension asks
        /// the App Store and answers later.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (var p in products.list.Where(p => Store.IsPaid(p.definition.id)))
            {
                p.transactionID = "T-" + p.definition.id;
                p.receipt = Store.ReceiptFor(p);
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
            }
            callback(true);
        }
    }

    public abstract class UnityPurchasing
    {
        /// <summary>Initialises the store on the next frame, as the real store answers asynchronously.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var c = new Controller(listener, builder);
            // Initialisation always succeeds in this stub; Unity IAP may call OnInitializeFailed
            // instead.
            Engine.EarlyTickers.Add(() => listener.OnInitialized(c, c));
        }
    }

    public class SubscriptionInfo
    {
        readonly Product product;
        readonly bool cancelled;
        internal SubscriptionInfo(Product product, bool cancelled) { this.product = product; this.cancelled = cancelled; }
        public string getProductId() => product.definition.id;
        /// <summary>
        /// Purchase and expiry dates come from the clock here (now, and 30 days on), where Unity
        /// IAP reads them from the receipt.
        /// </summary>
        public DateTime getPurchaseDate() => DateTime.Now;
        public DateTime getExpireDate() => DateTime.Now.AddDays(30);
        public Result isSubscribed() => cancelled ? Result.False : Result.True;
        public Result isExpired() => Result.False;
        public Result isCancelled() => cancelled ? Result.True : Result.False;
        public Result isFreeTrial() => Result.False;
        public Result isAutoRenewing() => cancelled ? Result.False : Result.True;
        public TimeSpan getRemainingTime() => TimeSpan.FromDays(30);
        public Result isIntroductoryPricePeriod() => Result.False;
        public string getIntroductoryPrice() => "not available";
        public TimeSpan getIntroductoryPricePeriod() => TimeSpan.Zero;
        public long getIntroductoryPricePeriodCycles() => 0;
    }

    public class SubscriptionManager
    {
        readonly Product product;
        public SubscriptionManager(Product product, string intro_json) { this.product = product; }
        public SubscriptionInfo getSubscriptionInfo()
        {
            var receipt = (Dictionary<string, object>)MiniJson.JsonDecode(product.receipt);
            // Only the Payload key is checked and intro_json is ignored, while Unity IAP parses
            // the store receipt itself.
            if (receipt == null || !receipt.ContainsKey("Payload")) throw new InvalidOperationException("no receipt");
            return new SubscriptionInfo(product, Store.IsCancelled(product.definition.id));
        }
    }

    public static class MiniJson
    {
        public static object JsonDecode(string json) => MiniJSON.Json.Deserialize(json);
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Empty here; Unity IAP's validator takes the store keys and has a Validate method.
    /// </summary>
    public class CrossPlatformValidator { }
}

namespace UnityEngine.Purchasing.MiniJSON
{
    /// <summary>MiniJSON's shapes (Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool), on Json.NET.
    /// Serialize writes strings, numbers, bools, lists and dictionaries; any other object as its ToString text.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { return Convert(JToken.Parse(json)); }
            catch (JsonReaderException) { return null; }
        }
        static object Convert(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JTokenType.Array: return t.Select(Convert).ToList();
                case JTokenType.Integer: return t.Value<long>();
                case JTokenType.Float: return t.Value<double>();
                case JTokenType.Boolean: return t.Value<bool>();
                case JTokenType.Null: return null;
                default: return t.ToString();
            }
        }
        public static string Serialize(object obj) => JsonConvert.SerializeObject(Plain(obj));
        static object Plain(object o)
        {
            if (o == null || o is string || o is bool || (o is IConvertible && o.GetType().IsPrimitive) || o is decimal) return o;
            if (o is System.Collections.IDictionary d)
                return d.Keys.Cast<object>().ToDictionary(k => k.ToString(), k => Plain(d[k]));
            if (o is System.Collections.IList l) return l.Cast<object>().Select(Plain).ToList();
            return o.ToString();
        }
    }
}
