/*
 * Runs in-app purchases through a single persistent component that owns one static store
 * component. A loop runs every second and, while the device is online, creates the store the first
 * time and refreshes it afterwards. Purchases are rejected until that store reports itself
 * initialized. A purchase sets a static in-progress flag that blocks further purchases, shows the
 * connecting dialog and passes the product id to the store. Granted currency is added to the
 * profile through its change-notifying properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Public fields describing this product
public class ProductDetails
{
	public ProductDetails()
	{
	}
	
	public string productId;
	public string productTitle;
	public string formattedPrice;
}

public class PurchaseManager : MonoBehaviour
{
	private static PurchaseManager s_Instance;
	public static PurchaseManager Instance
	{
		get { return s_Instance; }
	}

	internal static Action<PurchaseInformation> OnPurchaseSucceeded;
	
	/// <summary>
	/// Only Init in this file clears this flag; PurchaseProduct refuses every request while it is
	/// set.
	/// </summary>
	internal static bool purchaseInProgress = false;

	public static float validateReceiptWait = 0f;
	public static bool validateReceiptInProgress = false;

	//   Create the instance of the script if not already existing
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			Destroy(gameObject);
			return false;
		}

		ToolKit.DontDestroyOnLoad(gameObject);

		s_Instance = this;

		return true;
	}

	protected static BaseStore store;

	
	internal static BillingStore currentStore
	{
		get
		{
			// Reports NONE until the update loop has created the store.
			if (store == null)
				return BillingStore.NONE;

			return store.StoreType;
		}
	}

	internal static bool initialized
	{
		get {
			return store != null && store.initialized;
		}
	}

	private void Awake()
	{
		if(!CreateSingleton())
		{
			return;
		}

		Init();
	}
	
	internal void Init()
	{
		purchaseInProgress = false;
		validateReceiptInProgress = false;
        
		StopCoroutine(UpdateLoop());
		StartCoroutine(UpdateLoop());
		
	   if (GUIManager.instance != null)
		   GUIManager.instance.HideDialog(GUIManager.Dialog.PurchaseConnectingDialog);

	}

	
	private void CreateStore()
	{
		// Does nothing while a store exists; the store is added as a component on this manager's
		// own game object.
		if (store != null)
			return;
		
		LogV("Creating store");
		
		store = gameObject.AddComponent<GoogleStore>();
		if (store != null)
			store.Init();
		else
			LogE("ERROR NO IAP STORE");
		
		LogV("Current store type: " + currentStore);
	}
		
	private void OnEnable()
	{
		if (store != null)
		{
			store.DoEnable();
		}
	}

	private void OnDisable()
	{
		if (store != null)
		{
			store.DoDisable();
		}
	}
	
	internal void OnRestart()
	{
		if (store != null)
			store.OnRestart();
	}

	void OnDestroy()
	{
		if (s_Instance == this)
		{
			StopCoroutine(UpdateLoop());
			
			if (store != null)
				Destroy(store);
			
			validateReceiptInProgress = false;
		}
	}
	
	private IEnumerator UpdateLoop()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			
			// With no connection the loop just waits another second, so the store may not exist
			// for a while after startup.
			if (NGNetworkManager.HasInternetConnection())
			{
				if (store == null)
					CreateStore();
				else
					store.Refresh();			
			}
		}
	}


	
	
	#region IAP Events
	
	internal ProductDetails GetProductDetails(string product)
	{
		// Needs the store to exist, and only the update loop creates it.
		return store.GetProductDetails(product);
	}

	internal static void Purchase(string productId, InGameCurrency currency, int amount)
	{
		// Calls made before the manager exists are dropped without any message.
		if (PurchaseManager.Instance != null)
			Instance.PurchaseProduct(productId, currency, amount);
	}

	// purchase the specified product (on store)
	private void PurchaseProduct(string productId, InGameCurrency currency, int amount)
	{
		// If we are already purchasing, there is no need to make another attempt
		if (purchaseInProgress)
		{
			LogV("Can't purchase " + productId + " at this time, purchase already in progress.");
			return;
		}

		if (!PurchaseManager.initialized)
		{
			LogE("purchasemanager not initialized");
			return;
		}
		
		// is it a valid product id?
		if (!store.IsProduct(productId))
		{
			GUIManager.ShowPurchaseResultsDialog(false);
			return;
		}
		
		// Starting purchase process...		
		purchaseInProgress = true;
		LogV("purchasing " + productId);
		
		//Set dialog to be visible
		if (GUIManager.instance != null)
		{
			GUIManager.instance.ShowDialog(GUIManager.Dialog.PurchaseConnectingDialog, true);
			
			// Initiate the purchase
			if(store != null)
			{
				store.PurchaseProduct(productId);
			}
		}
	}
	
	internal static void UpdateCurrency(InGameCurrency currencyType, int amount)
	{
		if (currencyType == InGameCurrency.GOLD)
		{
			// Assigning through the profile properties raises OnCurrencyUpdate whenever amount is
			// non-zero; a negative amount subtracts, so 100 gold plus -30 leaves 70.
			ProfileManager.m_PlayerGold = ProfileManager.m_PlayerGold + amount;
		}
		else if (currencyType == InGameCurrency.SILVER_KEYS)
		{
			ProfileManager.m_PlayerSilverKeys = ProfileManager.m_PlayerSilverKeys + amount;
		}
		else if (currencyType == InGameCurrency.GOLDEN_KEYS)
		{
			ProfileManager.m_PlayerGoldenKeys = ProfileManager.m_PlayerGoldenKeys + amount;
		}
	}
	
	#endregion

	#region Misc
	
	private void OnApplicationPause( bool pause )
	{
		if( pause )
		{
		}
	}

	#endregion

	#region Logging
	
	private static void LogV(string msg)
	{
	}

	private static void LogE(string msg)
	{
	}

	#endregion
}
