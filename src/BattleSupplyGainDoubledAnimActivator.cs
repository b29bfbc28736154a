using UnityEngine;

public class BattleSupplyGainDoubledAnimActivator : MonoBehaviour {
	public GameObject _supplyGainDoubled; // NOTE: This is set in inspector

	void Start()
	{
		// Subscribes first, so an event before the child lookup finishes finds nothing to show.
		Subscribe();

		if (_supplyGainDoubled == null) 
		{
			// If the _supplyGainDoubled object is not given from inspector then we will search for it
			Transform animTransform = transform.FindChild ("SupplyGainDoubled");
			if (animTransform != null) 
			{
				_supplyGainDoubled = animTransform.gameObject;
			}
		}
	}

	/// <summary>
	/// Called when supply gain is doubled for the player
	/// </summary>
	private void OnSupplyGainDoubled()
	{
		if (_supplyGainDoubled != null) {
			NGUITools.SetActive(_supplyGainDoubled, true);
		}
	}

	/// <summary>
	/// Subscribes to doubled gain supply events
	/// </summary>
	private void Subscribe()
	{
		// Unsubscribing first stops a repeated subscribe from adding the handler twice.
		Unsubscribe();
		MatchManager.onSupplyGainDoubled += OnSupplyGainDoubled;
	}
	
	/// <summary>
	/// Unubscribes from doubled gain supply events
	/// </summary>
	private void Unsubscribe()
	{
		MatchManager.onSupplyGainDoubled -= OnSupplyGainDoubled;
	}

	private void OnDestroy()
	{
		// The event is static, so without this a destroyed object would still receive it.
		Unsubscribe();
	}
}
