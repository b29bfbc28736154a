/*
 * Connects the game's store layer to Google Play billing through the Prime31 plugin, and turns
 * purchases into gold and key rewards. Init subscribes to the billing events and starts the
 * plugin. The billing-supported event clears the request flag, so the next Refresh asks for the
 * SKUs in google_SKUs. Once OnProductListReceived has filled storeProducts, a later Refresh marks
 * the store initialized. A purchase goes from PurchaseProduct through the plugin's success event
 * into ValidateReceipt, which posts the receipt to the game server and passes the reply to
 * OnBackendReceiptValidated. That handler credits the reward, sends an analytics event and closes
 * the flow through EndPurchasing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class GoogleStore : BaseStore
{
    /// <summary>
    /// Store listings keyed by product ID, rebuilt from scratch on each product list reply;
    /// IsProduct, GetProductDetails and the validation handler all look products up here.
    /// </summary>
    private Dictionary<string, IAPProduct> storeProducts = new Dictionary<string, IAPProduct>();
    private bool billingSupported;
    /// <summary>
    /// Guards AddCallbacks so that repeated Init calls don't subscribe the handlers twice, which
    /// would run each handler once per subscription.
    /// </summary>
    private bool callbacksAdded;
    private bool consumingOldPurchases;
    
        const string mowPublicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

        /// <summary>
        /// Set by Init on every full initialization and passed to the plugin's init.
        /// </summary>
        private static string googlePublicKey = string.Empty;

        internal override void Init()
        {
            // Callbacks are added before the early return, so they are in place even when billing
            // was already reported supported; in that case the plugin is not reinitialized.
            AddCallbacks();

            if (billingSupported)
                return;
                
            // Only builds with this bundle identifier get the license key; any other build passes
            // string.Empty.
            if(Application.bundleIdentifier == "com.dorribex.mow")
                googlePublicKey = mowPublicKey;
            else
                googlePublicKey = string.Empty;
           
            // Clears the flags so the store counts as uninitialized until the billing and product
            // events come back.
            ResetParams();
            
            //Init
            Prime31.IAP.init(googlePublicKey);
            // Set so that Refresh won't request products before billing support is confirmed;
            // BillingSupportedEvent clears it again.
            storeProductsRequested = true;
        }

        private void ResetParams()
        {
            _initialized            = false;
            storeProductsLoaded     = false;
            storeProductsRequested  = false;

            billingSupported        = false;
            consumingOldPurchases   = false;
        }

        internal override void Refresh()
        {
            base.Refresh();

            // Works in two stages per tick: it requests products while billing is supported and no
            // request is pending, and otherwise promotes the store to initialized once the product
            // list has arrived. Because of the else, initialization only happens on a tick where
            // no request is due.
            if (billingSupported && ! storeProductsRequested)
                RequestProductsFromStore();
            else if (! _initialized && storeProductsLoaded)
                _initialized = true;
        }

        // Request a list of those products from the store
        internal override void RequestProductsFromStore()
        {
            base.RequestProductsFromStore();

            List<string> products = new List<string>();
            
            // Requests every key of google_SKUs, so a product that is missing from that map is
            // never listed.
            foreach(var gSKU in google_SKUs)
                products.Add(gSKU.Key);

            if (products != null)
                Prime31.IAP.requestProductData(null, products.ToArray(), OnProductListReceived);
        }

        /// <summary>
        /// Maps each SKU to the currency its reward is credited to; this also decides which
        /// analytics branch a validated purchase takes.
        /// </summary>
        Dictionary<string, InGameCurrency> google_SKUs = new Dictionary<string, InGameCurrency>()
        {
            {"pack1_gold",          InGameCurrency.GOLD},
            {"pack2_gold",          InGameCurrency.GOLD},
            {"pack3_gold",          InGameCurrency.GOLD},

            {"pack1_silver_key",    InGameCurrency.SILVER_KEYS},
            {"pack2_silver_key",    InGameCurrency.SILVER_KEYS},
            {"pack3_silver_key",    InGameCurrency.SILVER_KEYS},

            {"pack1_gold_key",      InGameCurrency.GOLDEN_KEYS},
            {"pack2_gold_key",      InGameCurrency.GOLDEN_KEYS},
            {"pack3_gold_key",      InGameCurrency.GOLDEN_KEYS},
        };
        
        // Check if the specified product ID is one of our products in the cloud
        internal override bool IsProduct(string productID)
        {
            // Reports false before initialization, even if products have already loaded.
            if (! _initialized)
                return false;
            return storeProducts.ContainsKey(productID);
        }

        internal override ProductDetails GetProductDetails(string productID)
        {
            ProductDetails productDetails = new ProductDetails();
            // Returns null rather than an empty object when the store isn't initialized or the ID
            // wasn't in the last product list.
            if (initialized)
            {
                IAPProduct product = null;
                if (storeProducts.TryGetValue(productID, out product))
                {
                    productDetails.productId = productID;
                    productDetails.productTitle = product.title;
                    productDetails.formattedPrice = product.price;
                    return productDetails;
                }
            }
            return null;
        }

        #region IAP
        // Listen for fail and success events
        void AddCallbacks()
        {
            if (! callbacksAdded)
            {
                GoogleIABManager.billingSupportedEvent      += BillingSupportedEvent;
                GoogleIABManager.billingNotSupportedEvent   += BillingNotSupportedEvent;
                GoogleIABManager.purchaseSucceededEvent     += OnPaymentSuccess;
                GoogleIABManager.purchaseFailedEvent        += OnPaymentFailure;

                callbacksAdded = true;
            }
        }

        internal override void PurchaseProduct(string productID)
        {
            // Every product is bought as consumable; the result arrives through OnPaymentSuccess
            // or OnPaymentFailure, not through a return value.
            IAP.purchaseConsumableProduct(productID, null);
        }

        void BillingSupportedEvent()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // events that arrive after destruction are ignored.
            if (this == null) return;

            billingSupported = true;
            // Clearing the flag makes the next Refresh issue the product request.
            storeProductsRequested = false;
        }

        // Handle the billing is not suported event and mark the store as not available
        void BillingNotSupportedEvent(string error)
        {
            if (this == null) return;

            billingSupported = false;
        }


        // Build a storeProducts list
        void OnProductListReceived(List<IAPProduct> products)
        {
            if (this == null) return;

            // Fill our product lists
            storeProducts.Clear();
            
            // Dictionary.Add throws on a duplicate productId, so the reply is expected to list
            // each product once.
            foreach (IAPProduct product in products)
                storeProducts.Add(product.productId, product);

            storeProductsLoaded = true;
        }


        // Handle IAP success
        void OnPaymentSuccess(GooglePurchase purchase)
        {
            if (this == null) return;

            // A null purchase ends the flow as failed without contacting the server.
            if (purchase == null)
            {
                EndPurchasing(false);
                return;
            }
            // Validate the purchase with our server
            StartCoroutine(ValidateReceipt(purchase, OnBackendReceiptValidated));
         }

		protected IEnumerator ValidateReceipt(GooglePurchase transaction, Action<string, GooglePurchase> callback)
		{

			// Waits frame by frame until the profile is loaded, because the request URL needs the
			// player ID.
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

			// The posted body wraps the purchase's original JSON, with a store field added, under
			// a receipt field.
			JSONObject receipt = new JSONObject(transaction.originalJson, -2, false, false);
			receipt.AddField("store", (int)BillingStore.GOOGLE);
			json.AddField("receipt", receipt);
			
			string LogID = "IAP purchase";
			
			WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/iap/purchase/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json));
			yield return www;
			
			// On a network error only the log line is written; the callback is not invoked.
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError(LogID + " data returned error on saving: " + www.error);
			}
			
			else if (callback != null)
			{
				callback(www.text, transaction);
			}
		}
        
        #region Utils
        /// <summary>
        /// Joins every digit in order and parses the result. For example, "1,500 Gold" gives "1500"
        /// and so 1500. Text with no digits, or with more digits than fit in an int, fails TryParse
        /// and yields 0.
        /// </summary>
        protected int GetIntFromString(string description)
        {
            string resultString = string.Empty;
            int number = 0;
            foreach (char c in description)
            {
                if (Char.IsDigit(c))
                {
                    resultString = resultString + c;
                }
            }
            Int32.TryParse(resultString, out number);
            return number;
        }
        #endregion

        // Handle backend validation response callback
        // The data here is the response from our backed we get after the purchase was successfuly validated
        // If we don't get a response, or the purchase is not confirmed from our backend, then the purchase was not succesful

        void OnBackendReceiptValidated(string data, GooglePurchase purchase)
        {
            if (this == null) return;
            
            // An empty reply counts as failure.
            if(string.IsNullOrEmpty(data))
            {
                EndPurchasing(false);
                return;
            }
            
            JSONObject jo = new JSONObject(data, -2, false, false);
            
            if(jo == null)
            {
                EndPurchasing(false);
                return;
            }

            string message = jo.GetString("msg", string.Empty);
            int reward = jo.GetInt("reward", 0);

            // The server signals success by sending no msg; any message text means a rejected
            // purchase. The reward defaults to 0 when the field is absent.
            bool success = string.IsNullOrEmpty(message);

            InGameCurrency category = InGameCurrency.NONE;

            // Currency is credited even if the product is missing from storeProducts; only the
            // analytics below need the store listing.
            if (success && google_SKUs.TryGetValue(purchase.productId, out category))
            {
                PurchaseManager.UpdateCurrency(category, reward);
            }
            IAPProduct product = null;
            if (success && storeProducts.TryGetValue(purchase.productId, out product))
            {
                IAPTransaction iapPurchase = new IAPTransaction(purchase, product, reward);

                string currencyType = string.Empty;
                string currencyName = string.Empty;
                string productID = purchase.productId;
                // Dividing by 10,000 turns micros into hundredths, so 990000 micros gives 99; any
                // remainder is dropped.
                int purchasePrice = (int)((product.priceAmountMicros) / 10000); // micros to cents

                IAPProductCurrency rewardVc;

                // Each category puts its reward in a different argument slot of SendIAPEvent, with
                // the price in the last slot; the NONE category sends no event.
                if (category == InGameCurrency.GOLD) 
                {
                    currencyName = "Gold";
                    currencyType = "GOLD";
                     
                    rewardVc = new IAPProductCurrency(currencyType, currencyName, reward);
                    
                    AnalyticsEventSender.SendIAPEvent("IAP", "PURCHASE", productID, string.Empty, rewardVc, null, null, null, null, new IAPProductCurrency(iapPurchase.currencycode, string.Empty, purchasePrice));                                
                }
                else if (category == InGameCurrency.GOLDEN_KEYS) 
                    {
                        currencyName = "Gold key";
                        currencyType = "KEY";
                            
                        rewardVc = new IAPProductCurrency(currencyType, currencyName, reward);
                        IAPProductCurrency costVC = new IAPProductCurrency(iapPurchase.currencycode, string.Empty, purchasePrice);
                        AnalyticsEventSender.SendIAPEvent("IAP", "PURCHASE", productID, string.Empty, null, rewardVc, null, null, null, costVC);                                                      
                }
                else if (category == InGameCurrency.SILVER_KEYS) 
                    {
                        currencyName = "Silver key";
                        currencyType = "KEY";
                        
                        IAPProductCurrency rewardSilver = new IAPProductCurrency(currencyType, currencyName, reward);
                        IAPProductCurrency costVC = new IAPProductCurrency(iapPurchase.currencycode, string.Empty, purchasePrice);
                        
                        AnalyticsEventSender.SendIAPEvent("IAP", "PURCHASE", productID, string.Empty, null, null, rewardSilver, null, null, costVC);
                }         
            }
            // Reached whether or not analytics ran, so success reflects only the server's verdict.
            EndPurchasing(success);
        }



        void OnPaymentFailure(string error, int errorID)
        {
            // Only a non-null, non-empty error ends the flow; otherwise the event is ignored.
            if (this == null || string.IsNullOrEmpty(error)) return;
            EndPurchasing(false);
        }

        /// <summary>
        /// Common exit for purchase outcomes: it closes the connecting dialog, shows the result and
        /// clears the shared in-progress flag.
        /// </summary>
        void EndPurchasing(bool success)
        {
            CloseConnectingDialog();
            GUIManager.ShowPurchaseResultsDialog(success);
            PurchaseManager.purchaseInProgress = false;
        }

		#endregion

	}
