/*
 * Shows a badge counting the player's units flagged as new, hidden when there are none. It
 * refreshes on start, on enable and on the units manager's refresh event.
 */
using P31RestKit;
using UnityEngine;
using PlayerUnitsModule;

public class NewUnitsIndicator : MonoBehaviour {

	public UILabel newUnitsLabel;
	public UISprite newUnitsBackground;

	private void Start()
	{
		PlayerUnitsManager.RefreshNewUnitsIndicator += RefreshUnitsIndicator;
		RefreshUnitsIndicator();
	}

	private void OnEnable()
	{
		RefreshUnitsIndicator();
	}

	private void OnDestroy()
	{
		PlayerUnitsManager.RefreshNewUnitsIndicator -= RefreshUnitsIndicator;;
	}
	
	private void RefreshUnitsIndicator()
	{
		// The null check skips a destroyed component still subscribed to the static event.
		if (this == null)
			return;
		
		int amount = 0;
		
		foreach(PlayerUnitsModule.PlayerUnit _unit in PlayerUnitsManager._playerunits)
		   if(_unit._new)
		   	amount++;

			if(newUnitsLabel != null)
			{
				newUnitsLabel.enabled = amount > 0;
				newUnitsLabel.text = amount.ToString();
			}

			if(newUnitsBackground != null)
			{
				newUnitsBackground.enabled = amount > 0;
			}
	}
}
