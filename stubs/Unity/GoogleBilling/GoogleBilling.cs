// Plain stand-in for Prime31 Google billing (Android in-app purchases): a store that knows no products and answers unpaid.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
    }

    public class GooglePurchase
    {
        public string productId;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;

        internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
        internal static void InventoryQueried(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
        internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
        internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
    }

    public static class GoogleIAB
    {
        private static bool logging, approveNext;

        private static void Log(string text) { if (logging) Debug.Log("GoogleIAB: " + text); }

        /// <summary>Test hook: the next purchase succeeds, as if paid.</summary>
        public static void ApproveNextPurchase() { approveNext = true; }

        /// <summary>
        /// Reports billing as supported at once, with no connection to Google Play; the public key
        /// is not used.
        /// </summary>
        public static void init(string publicKey) { Log("init"); GoogleIABManager.BillingSupported(); }
        public static void enableLogging(bool shouldEnable) { logging = shouldEnable; }
        public static void setAutoVerifySignatures(bool shouldVerify) { }
        /// <summary>
        /// A fixed false, whatever the device supports.
        /// </summary>
        public static bool areSubscriptionsSupported() { return false; }

        public static void queryInventory(string[] skus)
        {
            Log("queryInventory " + string.Join(",", skus));
            // Always answers with no purchases and no product details, whatever skus were asked
            // for.
            GoogleIABManager.InventoryQueried(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
        }

        public static void purchaseProduct(string sku)
        {
            Log("purchaseProduct " + sku);
            if (!approveNext) { GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid"); return; }
            approveNext = false;
            GoogleIABManager.PurchaseSucceeded(new GooglePurchase { productId = sku });
        }

        public static void consumeProduct(string sku) { Debug.Log("GoogleIAB: consumeProduct " + sku); }
    }

    public static class JsonExtensions
    {
        public static string toJson(this List<string> list) { return JsonSerializer.Serialize(list); }
    }
}
