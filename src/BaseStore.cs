/*
 * Base class for billing store back-ends. It keeps flags for initialization and product loading,
 * plus virtual hooks that mostly do nothing by default. Refresh calls Init while _initialized is
 * false, and destroying the component hides the purchase connecting dialog through GUIManager.
 */
using UnityEngine;

public class BaseStore : MonoBehaviour
{
	internal bool _initialized = false;
	internal bool storeProductsRequested = false;
	internal bool storeProductsLoaded = false;
	internal BillingStore _storeType = BillingStore.NONE;

	internal BillingStore StoreType
	{
		get { return _storeType; }
	}

	internal bool initialized
	{
		get { return _initialized; }
	}

	internal virtual void Init ()
	{
		storeProductsLoaded = false;
	}

	/// <summary>
	/// Returns right after Init, so a call that initializes does no other work.
	/// </summary>
	internal virtual void Refresh ()
	{
		if ( !_initialized )
		{
			Init ();
			return;
		}
	}

	internal virtual ProductDetails GetProductDetails ( string product )
	{
		return null;
	}

	internal virtual void DoEnable ()
	{

	}

	internal virtual void DoDisable ()
	{

	}

	/// <summary>
	/// By default every product ID is accepted.
	/// </summary>
	internal virtual bool IsProduct ( string productID )
	{
		return true;
	}

	internal virtual void OnDestroy ()
	{
		CloseConnectingDialog ();
	}

	internal virtual void RequestProductsFromStore ()
	{
		storeProductsRequested = true;
	}

	internal virtual void PurchaseProduct ( string productID )
	{
	}

	/// <summary>
	/// Skips hiding when no GUIManager instance exists.
	/// </summary>
	internal void CloseConnectingDialog ()
	{
		if ( GUIManager.instance )
			GUIManager.instance.HideDialog ( GUIManager.Dialog.PurchaseConnectingDialog );
	}

	internal virtual void OnRestart ()
	{
	}
}
