// Stand-in for the Prime31 Google IAB / IAP plug-in (and its P31RestKit namespace): a store for a user who did not pay.
// Billing is supported and the requested SKUs are listed, but a purchase fails as the store reports an unpaid one.
// Answers arrive on a later frame, as from the store app.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string title;
        public string price;
        public long priceAmountMicros;
        public string currencyCode;
    }

    public class GooglePurchase
    {
        public string productId;
        public string originalJson;
    }

    public static class IAP
    {
        public static void init(string androidPublicKey)
        {
            GoogleIABManager.Post(GoogleIABManager.BillingSupported);
        }

        // No catalogue is configured here: each requested SKU is listed under its own id, without a price.
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            List<IAPProduct> products = new List<IAPProduct>();
            foreach (string sku in androidSkus ?? new string[0]) products.Add(new IAPProduct { productId = sku, title = sku, price = "", currencyCode = "" });
            if (completionHandler != null) GoogleIABManager.Post(() => completionHandler(products));
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            const string error = "User canceled (response: 1)";
            GoogleIABManager.Post(() => GoogleIABManager.PurchaseFailed(error, 1));
            if (completionHandler != null) GoogleIABManager.Post(() => completionHandler(false, error));
        }
    }

    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;

        static GoogleIABManager instance;
        static readonly Queue<Action> pending = new Queue<Action>();

        static GoogleIABManager()
        {
            Host.onReset += () =>
            {
                pending.Clear();
                billingSupportedEvent = null;
                billingNotSupportedEvent = null;
                purchaseSucceededEvent = null;
                purchaseFailedEvent = null;
            };
        }

        internal static void Post(Action answer)
        {
            if (instance == null)
            {
                pending.Clear();
                GameObject go = new GameObject("GoogleIABManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GoogleIABManager>();
            }
            pending.Enqueue(answer);
        }

        void Update()
        {
            while (pending.Count > 0) pending.Dequeue()();
        }

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }

        internal static void PurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
    }
}

namespace P31RestKit
{
    internal class Marker
    {
    }
}
