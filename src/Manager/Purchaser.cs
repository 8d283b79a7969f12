/*
 * Sells the game's in-app products through Unity Purchasing and applies each completed purchase to
 * the game. Start calls InitializePurchasing while the shared static store controller is unset.
 * That method registers sixteen non-consumable products and one subscription, and Unity answers
 * through OnInitialized or OnInitializeFailed on this listener. The Buy methods funnel into
 * BuyProductID, which starts an asynchronous purchase answered by ProcessPurchase or
 * OnPurchaseFailed, and both of those hide the loading indicator. OnInitialized and the membership
 * branch of ProcessPurchase both read receipts through GetSubscriptionInfo to switch premium
 * membership on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

using UnityEngine;
using UnityEngine.Purchasing.Security;

namespace Manager
{
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static so the store connection outlives any single Purchaser instance; it is assigned
        /// only in OnInitialized, and IsInitialized requires both this field and
        /// m_StoreExtensionProvider to be non-null.
        /// </summary>
        private static IStoreController m_StoreController; // The Unity Purchasing system.
        /// <summary>
        /// Used to fetch the Apple extensions in RestorePurchases and GetSubscriptionInfo.
        /// </summary>
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// Each identifier below is both registered in InitializePurchasing and matched with
        /// ordinal, case-sensitive comparison in ProcessPurchase, so changing a value here changes
        /// the registration and the dispatch together.
        /// </summary>
        public static string BETTER_BARREL = "com.obvabex.gnomes.better.barrel";
        public static string BETTER_BARREL_2 = "com.obvabex.gnomes.better.barrels_two";
        public static string BETTER_BARREL_3 = "com.obvabex.gnomes.better.barrels_three";
        public static string BETTER_BARREL_4 = "com.obvabex.gnomes.better.barrels_four";
        public static string PERMANENT_2X = "com.obvabex.gnomes.permanent.double";
        public static string FASTER_BARREL = "com.obvabex.gnomes.faster.barrels";
        public static string TAP_TO_MERGE = "com.obvabex.gnomes.quick_merge";
        public static string AUTO_FAST_FORWARD = "com.obvabex.gnomes.hold_to_speed_up";
        public static string MORE_MYSTERY = "com.obvabex.gnomes.mystery_chest";
        public static string STARTER_PACKAGE = "com.obvabex.gnomes.starterpackage";
        public static string UNLIMITED_ENERGY = "com.obvabex.gnomes.unlimited_energy";
        public static string REMOVE_ADS = "com.obvabex.gnomes.remove_ads";
        public static string GET_ALL_ITEMS_WITH_ADS = "com.obvabex.gnomes.all_items_with_ads";
        public static string GET_ALL_ITEMS_WITH_ADS_2 = "com.obvabex.gnomes.all_items_with_ads_2";
        public static string LIMITED_TIME_OFFER_EXPENSIVE = "com.obvabex.gnomes.limited_time_offer_exp";
        public static string LIMITED_TIME_OFFER_CHEAP_WITH_ADS = "com.obvabex.gnomes.limited_time_offer_low_with_ads";

        /// <summary>
        /// The only product registered as ProductType.Subscription, so it is the only one
        /// GetSubscriptionInfo can build subscription info from.
        /// </summary>
        public static string PREMIUM_MEMBERSHIP = "com.obvabex.gnomes.membership";

        public static string kProductIDConsumable = "consumable";
        public static string kProductIDNonConsumable = "nonconsumable";
        public static string kProductIDSubscription = "subscription";

        // Apple App Store-specific product identifier for the subscription product.
        private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";

        // Google Play Store-specific product identifier subscription product.
        private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";


        /// <summary>
        /// Because the controller is static, a Purchaser started after a successful initialization
        /// skips setup and shares the existing connection; store callbacks keep going to the
        /// instance that was passed to UnityPurchasing.Initialize.
        /// </summary>
        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
        }

        /// <summary>
        /// Returns at once if already initialized; otherwise builds the product catalogue and
        /// starts the asynchronous initialization. Until OnInitialized runs, IsInitialized stays
        /// false, so BuyProductID and RestorePurchases take their failure paths.
        /// </summary>
        public void InitializePurchasing()
        {
            UnityEngine.Debug.Log("Init purchasing");

            if (IsInitialized())
            {
                return;
            }

            // StandardPurchasingModule supplies the store implementation for the current platform,
            // and the products added below are requested from that store during initialization.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


            // Each product registered here is granted in ProcessPurchase through its own branch,
            // so a new product needs a matching branch there or it falls into the
            // unrecognized-product branch.
            builder.AddProduct(BETTER_BARREL, ProductType.NonConsumable);
            builder.AddProduct(BETTER_BARREL_2, ProductType.NonConsumable);
            builder.AddProduct(BETTER_BARREL_3, ProductType.NonConsumable);
            builder.AddProduct(BETTER_BARREL_4, ProductType.NonConsumable);
            builder.AddProduct(PERMANENT_2X, ProductType.NonConsumable);
            builder.AddProduct(FASTER_BARREL, ProductType.NonConsumable);
            builder.AddProduct(TAP_TO_MERGE, ProductType.NonConsumable);
            builder.AddProduct(AUTO_FAST_FORWARD, ProductType.NonConsumable);
            builder.AddProduct(MORE_MYSTERY, ProductType.NonConsumable);
            builder.AddProduct(STARTER_PACKAGE, ProductType.NonConsumable);
            builder.AddProduct(UNLIMITED_ENERGY, ProductType.NonConsumable);
            builder.AddProduct(GET_ALL_ITEMS_WITH_ADS, ProductType.NonConsumable);
            builder.AddProduct(GET_ALL_ITEMS_WITH_ADS_2, ProductType.NonConsumable);
            builder.AddProduct(REMOVE_ADS, ProductType.NonConsumable);
            builder.AddProduct(LIMITED_TIME_OFFER_EXPENSIVE, ProductType.NonConsumable);
            builder.AddProduct(LIMITED_TIME_OFFER_CHEAP_WITH_ADS, ProductType.NonConsumable);


            builder.AddProduct(PREMIUM_MEMBERSHIP, ProductType.Subscription);

            // Passes this object as the IStoreListener; the outcome arrives later through
            // OnInitialized or OnInitializeFailed, not as a return value.
            UnityPurchasing.Initialize(this, builder);
        }


        /// <summary>
        /// True only after OnInitialized has stored both references; OnInitializeFailed leaves both
        /// null.
        /// </summary>
        public bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }


        public void BuyConsumable()
        {
            // Buy the consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDConsumable);
        }


        public void BuyNonConsumable()
        {
            // Buy the non-consumable product using its general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDNonConsumable);
        }

        public void BuySubscription()
        {
            // Buy the subscription product using its the general identifier. Expect a response either 
            // through ProcessPurchase or OnPurchaseFailed asynchronously.
            BuyProductID(kProductIDSubscription);
        }

        public void BuyPremiumMembershipSubscription()
        {
            BuyProductID(PREMIUM_MEMBERSHIP);
        }

        /// <summary>
        /// Levels 1 to 4 pick BETTER_BARREL through BETTER_BARREL_4; any other level matches no
        /// case and returns without starting a purchase or hiding the loading indicator.
        /// ProcessPurchase grants one level above the product number, e.g. level 2 buys
        /// BETTER_BARREL_2, which calls BetterBarrelsSuccess(3).
        /// </summary>
        public void BuyBetterBarrels(int level)
        {
            switch (level)
            {
                case 1:
                    BuyProductID(BETTER_BARREL);
                    break;
                case 2:
                    BuyProductID(BETTER_BARREL_2);
                    break;
                case 3:
                    BuyProductID(BETTER_BARREL_3);
                    break;
                case 4:
                    BuyProductID(BETTER_BARREL_4);
                    break;
            }
        }
        
        public void BuyFasterBarrels()
        {
            BuyProductID(FASTER_BARREL);
        }
        
        public void BuyPermanent2X()
        {
            BuyProductID(PERMANENT_2X);
        }
        
        public void BuyMoreChests()
        {
            BuyProductID(MORE_MYSTERY);
        }
        
        public void BuyStarterPack()
        {
            BuyProductID(STARTER_PACKAGE);
        }
        
        public void BuyUnlimitedEnergy()
        {
            BuyProductID(UNLIMITED_ENERGY);
        }
        
        public void BuyTapToMerge()
        {
            BuyProductID(TAP_TO_MERGE);
        }
        
        public void BuyAutoFastForward()
        {
            BuyProductID(AUTO_FAST_FORWARD);
        }

        public void BuyRemoveADS()
        {
            BuyProductID(REMOVE_ADS);
        }
        
        /// <summary>
        /// Payers get GET_ALL_ITEMS_WITH_ADS_2 and everyone else GET_ALL_ITEMS_WITH_ADS;
        /// ProcessPurchase applies both through GetAllItemsSuccess, so only the product, and
        /// whatever store price it carries, differs.
        /// </summary>
        public void BuyGetAllItems()
        {
            var payer = DataManager.instance.userData.IsUserPayer();
            if (payer)
            {
                BuyProductID(GET_ALL_ITEMS_WITH_ADS_2);
            }
            else
            {
                BuyProductID(GET_ALL_ITEMS_WITH_ADS);
            }
        }
        
        /// <summary>
        /// Payers are offered LIMITED_TIME_OFFER_EXPENSIVE and everyone else
        /// LIMITED_TIME_OFFER_CHEAP_WITH_ADS; unlike the all-items pair, each offer has its own
        /// success handler on SubscriptionPopup.
        /// </summary>
        public void BuyLimitedTimeOffer()
        {
            var payer = DataManager.instance.userData.IsUserPayer();
            
            if (payer)
            {
                BuyProductID(LIMITED_TIME_OFFER_EXPENSIVE);
            }
            else 
            {
                BuyProductID(LIMITED_TIME_OFFER_CHEAP_WITH_ADS);
            }
        }

        /// <summary>
        /// Returns the store's localized price when the product exists and can be bought, and 1.99
        /// otherwise, e.g. for an id that was never registered. m_StoreController is used here
        /// without the IsInitialized check, so call this only after OnInitialized.
        /// </summary>
        public decimal GetProductPriceById(string id)
        {
            var prod = m_StoreController.products.WithID(id);
            if (prod != null && prod.availableToPurchase)
            {
                return prod.metadata.localizedPrice;
            }
            
            return 1.99m;
        }


        /// <summary>
        /// Every failure path hides the loading indicator here because no ProcessPurchase or
        /// OnPurchaseFailed callback will follow to hide it; on the success path those callbacks
        /// hide it instead.
        /// </summary>
        void BuyProductID(string productId)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    UnityEngine.Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    GameController.instance.HideLoading();
                    // ... report the product look-up failure situation  
                    UnityEngine.Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                GameController.instance.HideLoading();
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                UnityEngine.Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        
        
        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                GameController.instance.HideLoading();
                UnityEngine.Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                UnityEngine.Debug.Log("RestorePurchases started ...");
                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) =>
                {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    UnityEngine.Debug.Log("RestorePurchases continuing: " + result +
                                            ". If no further messages, no purchases available to restore.");
                    // A successful restore leaves the indicator up for ProcessPurchase, which
                    // hides it as each restored product arrives; only a failed restore hides it
                    // here.
                    if (!result)
                    {
                        GameController.instance.HideLoading();
                    }
                });
            }
            // Otherwise ...
            else
            {
                // No restore is attempted on other platforms, so the indicator is hidden right
                // away.
                GameController.instance.HideLoading();
                // We are not running on an Apple device. No work is necessary to restore purchases.
                UnityEngine.Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }


        // 
        // IStoreListener
        //
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;

            
            // GetSubscriptionInfo reads m_StoreController and m_StoreExtensionProvider, so it must
            // run after the two assignments above.
            var subscriptionInfo = GetSubscriptionInfo();
            
            // GameController.OnPurchaserInitialized is called only on the else branch, when no
            // usable subscription receipt was found; when info exists, one of the three branches
            // below may run, or none of them.
            if (subscriptionInfo != null)
            {
                // Checked first: a cancelled subscription outside its introductory price period
                // opens the recreate popup once, and storing the "recreatePopupShow" flag makes
                // later launches skip this branch. On that first launch a cancelled premium member
                // is therefore not unsubscribed; the next branch handles it on a later launch.
                if(subscriptionInfo.isCancelled() == Result.True && subscriptionInfo.isIntroductoryPricePeriod() == Result.False && PlayerPrefs.GetInt("recreatePopupShow", 0) == 0)
                {
                    PlayerPrefs.SetInt("recreatePopupShow", 1);
                    GameController.instance.recreatePopup.OpenButtonOn();
                }
                else if (DataManager.instance.userData.IsPremiumMember && subscriptionInfo.isCancelled() == Result.True)
                {
                    // Cancelled on the store while local data still marks the user premium, so
                    // membership is removed.
                    PremiumMembershipController.Instance.UnsubscribeFromPremium();
                }
                else if (subscriptionInfo.isSubscribed() == Result.True && !DataManager.instance.userData.IsPremiumMember)
                {
                    // The store reports an active subscription but local data does not mark the
                    // user premium, so membership is granted and the top and bottom item positions
                    // are recomputed.
                    PremiumMembershipController.Instance.SubscribeToPremium();
                    GameController.instance.TopAndBottomItemsPossitionCalc();
                }
            }
            else
            {
                GameController.instance.OnPurchaserInitialized();
            }
        }
        
        /// <summary>
        /// Walks every registered product and returns SubscriptionInfo for the first one that has a
        /// receipt, is a subscription and passes checkIfProductIsAvailableForSubscriptionManager.
        /// It returns null when none qualifies, e.g. before any membership purchase, because
        /// products never bought have no receipt.
        /// </summary>
        private SubscriptionInfo GetSubscriptionInfo()
        {
            // The Apple extension's introductory price dictionary is keyed by store-specific
            // product id; it is fetched on every platform, and a null dictionary is handled below.
            var dictionary = m_StoreExtensionProvider.GetExtension<IAppleExtensions>().GetIntroductoryPriceDictionary();
            
            UnityEngine.Debug.Log("m_StoreController: " + m_StoreController.products.all);
            foreach (var item in m_StoreController.products.all)
            {
                UnityEngine.Debug.Log("item: " + item);
                if (item.receipt != null)
                {
                    UnityEngine.Debug.Log("item.receipt: " + item.receipt);
                    if (item.definition.type == ProductType.Subscription)
                    {
                        if (checkIfProductIsAvailableForSubscriptionManager(item.receipt))
                        {
                            // Null introductory JSON when the dictionary is missing or has no
                            // entry for this product; SubscriptionManager is then given null for
                            // it.
                            string intro_json = (dictionary == null || !dictionary.ContainsKey(item.definition.storeSpecificId)) ? null : dictionary[item.definition.storeSpecificId];
                            SubscriptionManager p = new SubscriptionManager(item, intro_json);
                            SubscriptionInfo info = p.getSubscriptionInfo();
                            UnityEngine.Debug.Log("product id is: " + info.getProductId());
                            UnityEngine.Debug.Log("purchase date is: " + info.getPurchaseDate());
                            UnityEngine.Debug.Log("subscription next billing date is: " + info.getExpireDate());
                            UnityEngine.Debug.Log("is subscribed? " + info.isSubscribed().ToString());
                            UnityEngine.Debug.Log("is expired? " + info.isExpired().ToString());
                            UnityEngine.Debug.Log("is cancelled? " + info.isCancelled());
                            UnityEngine.Debug.Log("product is in free trial peroid? " + info.isFreeTrial());
                            UnityEngine.Debug.Log("product is auto renewing? " + info.isAutoRenewing());
                            UnityEngine.Debug.Log("subscription remaining valid time until next billing date is: " + info.getRemainingTime());
                            UnityEngine.Debug.Log("is this product in introductory price period? " + info.isIntroductoryPricePeriod());
                            UnityEngine.Debug.Log("the product introductory localized price is: " + info.getIntroductoryPrice());
                            UnityEngine.Debug.Log("the product introductory price period is: " + info.getIntroductoryPricePeriod());
                            UnityEngine.Debug.Log("the number of product introductory price period cycles is: " + info.getIntroductoryPricePeriodCycles());
                            // Returns on the first match, so with PREMIUM_MEMBERSHIP as the only
                            // subscription product, its receipt alone decides the result.
                            return info;
                        }
                        else
                        {
                            UnityEngine.Debug.Log("This product is not available for SubscriptionManager class, only products that are purchase by 1.19+ SDK can use this class.");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("the product is not a subscription product");
                    }
                }
                else
                {
                    UnityEngine.Debug.Log("the product should have a valid receipt");
                }
            }
            return null;
        }


        /// <summary>
        /// Only logs. Both static references stay null, so later purchases and restores take the
        /// not-initialized paths and hide the loading indicator; nothing in this class retries
        /// initialization.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            UnityEngine.Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Decides whether a unified receipt carries what SubscriptionManager needs. The receipt
        /// must decode to a JSON object with "Store" and "Payload" fields, and Google Play receipts
        /// need further nested data. Any missing field or unlisted store returns false.
        /// </summary>
        private bool checkIfProductIsAvailableForSubscriptionManager(string receipt)
        {
            var receipt_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(receipt);
            if (!receipt_wrapper.ContainsKey("Store") || !receipt_wrapper.ContainsKey("Payload"))
            {
                UnityEngine.Debug.Log("The product receipt does not contain enough information");
                return false;
            }
            var store = (string)receipt_wrapper["Store"];
            var payload = (string)receipt_wrapper["Payload"];

            // A null payload, or a store not listed in the switch, yields false.
            if (payload != null)
            {
                switch (store)
                {
                    // Google Play needs three nested JSON decodes: Payload holds a "json" string,
                    // that string holds a "developerPayload" string, and that must contain both
                    // "is_free_trial" and "has_introductory_price_trial". A missing level at any
                    // step returns false.
                    case "GooglePlay":
                        var payload_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(payload);
                        if (!payload_wrapper.ContainsKey("json"))
                        {
                            UnityEngine.Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
                            return false;
                        }
                        var original_json_payload_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode((string)payload_wrapper["json"]);
                        if (original_json_payload_wrapper == null || !original_json_payload_wrapper.ContainsKey("developerPayload"))
                        {
                            UnityEngine.Debug.Log("The product receipt does not contain enough information, the 'developerPayload' field is missing");
                            return false;
                        }
                        var developerPayloadJSON = (string)original_json_payload_wrapper["developerPayload"];
                        var developerPayload_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(developerPayloadJSON);
                        if (developerPayload_wrapper == null || !developerPayload_wrapper.ContainsKey("is_free_trial") || !developerPayload_wrapper.ContainsKey("has_introductory_price_trial"))
                        {
                            UnityEngine.Debug.Log("The product receipt does not contain enough information, the product is not purchased using 1.19 or later");
                            return false;
                        }
                        return true;
                    // These stores are accepted without inspecting the payload.
                    case "AppleAppStore":
                    case "AmazonApps":
                    case "MacAppStore":
                        return true;
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports a completed purchase to DevToDev and AppsFlyer with the same transaction id,
        /// product id, localized price and ISO currency code. DevToDev gets the price as a float,
        /// and AppsFlyer gets it as text from decimal.ToString(), which follows the current
        /// culture.
        /// </summary>
        private static void TrackPurchase(PurchaseEventArgs args)
        {
            DevToDev.Analytics.RealPayment(
                args.purchasedProduct.transactionID,  (float) args.purchasedProduct.metadata.localizedPrice, 
                args.purchasedProduct.definition.id, args.purchasedProduct.metadata.isoCurrencyCode);
            var eventValue = new Dictionary<string, string>
            {
                { "productID", args.purchasedProduct.definition.id },
                { "af_revenue", args.purchasedProduct.metadata.localizedPrice.ToString() },
                { "currency", args.purchasedProduct.metadata.isoCurrencyCode },
                { "transactionID", args.purchasedProduct.transactionID }
            };
            AppsFlyer.trackRichEvent("af_purchase", eventValue);
            UnityEngine.Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        
        /// <summary>
        /// Dispatches on the product id with ordinal comparison: each listed product calls its Shop
        /// or SubscriptionPopup success handler and then TrackPurchase. Whatever branch runs, the
        /// method then shows the payment popup unless it was turned off, hides the loading
        /// indicator, saves progress to Firebase and returns Complete.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            UnityEngine.Debug.Log("args: " + args.purchasedProduct.definition.id);
            // Stays true for every branch except PREMIUM_MEMBERSHIP.
            var isShowPaymentSuccessfullPopup = true;
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
            {
                UnityEngine.Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
            else if (String.Equals(args.purchasedProduct.definition.id, BETTER_BARREL, StringComparison.Ordinal))
            {
                // The level granted is the product number plus one: BETTER_BARREL grants 2, and
                // BETTER_BARREL_4 grants 5.
                GameController.instance.Shop.BetterBarrelsSuccess(2);
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, BETTER_BARREL_2, StringComparison.Ordinal))
            {
                GameController.instance.Shop.BetterBarrelsSuccess(3);
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, BETTER_BARREL_3, StringComparison.Ordinal))
            {
                GameController.instance.Shop.BetterBarrelsSuccess(4);
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, BETTER_BARREL_4, StringComparison.Ordinal))
            {
                GameController.instance.Shop.BetterBarrelsSuccess(5);
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, PERMANENT_2X, StringComparison.Ordinal))
            {
                GameController.instance.Shop.Permanent2XSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, FASTER_BARREL, StringComparison.Ordinal))
            {
                GameController.instance.Shop.TwoXBarrelSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, TAP_TO_MERGE, StringComparison.Ordinal))
            {
                GameController.instance.Shop.TapToMergeSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, AUTO_FAST_FORWARD, StringComparison.Ordinal))
            {
                GameController.instance.Shop.AutoFastForwardSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, MORE_MYSTERY, StringComparison.Ordinal))
            {
                GameController.instance.Shop.MoreChestsSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, STARTER_PACKAGE, StringComparison.Ordinal))
            {
                // The starter pack and both limited-time offers are applied through
                // SubscriptionPopup rather than Shop.
                GameController.instance.SubscriptionPopup.StarterPackSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, UNLIMITED_ENERGY, StringComparison.Ordinal))
            {
                GameController.instance.Shop.UnlimitedEnergySuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id,GET_ALL_ITEMS_WITH_ADS, StringComparison.Ordinal))
            {
                GameController.instance.Shop.GetAllItemsSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id,GET_ALL_ITEMS_WITH_ADS_2, StringComparison.Ordinal))
            {
                // Both all-items variants grant the same result.
                GameController.instance.Shop.GetAllItemsSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, REMOVE_ADS, StringComparison.Ordinal))
            {
                GameController.instance.Shop.RemoveADSSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, LIMITED_TIME_OFFER_EXPENSIVE, StringComparison.Ordinal))
            {
                GameController.instance.SubscriptionPopup.ExpensiveLimitedTimeOfferSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, LIMITED_TIME_OFFER_CHEAP_WITH_ADS, StringComparison.Ordinal))
            {
                GameController.instance.SubscriptionPopup.CheapLimitedTimeOfferSuccess();
                TrackPurchase(args);
            }
            else if (String.Equals(args.purchasedProduct.definition.id, PREMIUM_MEMBERSHIP, StringComparison.Ordinal))
            {
                // The generic popup is suppressed for membership; SubscriptionSuccess is called
                // instead when membership is granted.
                isShowPaymentSuccessfullPopup = false;
                // Membership is granted from the receipt-based info only. When the store reports
                // the subscription active and the user is not yet premium, the purchase is
                // tracked, membership granted and SubscriptionSuccess called. A repeated delivery
                // for an existing member completes without granting anything again.
                var subscriptionInfo = GetSubscriptionInfo();   
                if (subscriptionInfo != null && subscriptionInfo.isSubscribed() == Result.True && !DataManager.instance.userData.IsPremiumMember)
                {
                    TrackPurchase(args);
                    PremiumMembershipController.Instance.SubscribeToPremium();
                    GameController.instance.SubscriptionPopup.SubscriptionSuccess();
                }
            }
            else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal))
            {
                UnityEngine.Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
            else
            {
                UnityEngine.Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }
            if (isShowPaymentSuccessfullPopup)
            {
                GameController.instance.ShowSuccessfullPayment();
            }
            GameController.instance.HideLoading();
            // Runs after every branch, including the unrecognized one, so progress changed by a
            // success handler is saved.
            DataManager.instance.SaveProgressToFirebase();
            // Complete tells Unity Purchasing the purchase is fully processed, so it is not
            // delivered again as pending.
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Nothing is granted. The log uses the store-specific id rather than definition.id, and
        /// the loading indicator is hidden because no ProcessPurchase call follows.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            UnityEngine.Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));
            GameController.instance.HideLoading();
        }
    }
}
