/*
 * Refreshes the battle HUD once on the first Update after each enable, showing the quit button
 * only in VictoryPointControl matches and always showing the timer.
 */
using UnityEngine;

public class BattleHUD : MonoBehaviour
{
	public UITable	TopCenter;
	public GameObject	QuitButton;
	public GameObject	Timer;

	private bool refresh = true;
	
	private void OnEnable()
	{
		this.refresh = true;
	}

	private void Update () 
	{
		if(this.refresh)
		{
			this.refresh = false;
			NGUITools.SetActive(this.QuitButton, NGNetworkManager.instance._matchType == MatchType.VictoryPointControl);
			NGUITools.SetActive(this.Timer, true);
			
			// The table is skipped when unassigned and is repositioned after the toggles above.
			if(this.TopCenter)
			{
				this.TopCenter.Reposition();
			}
		}
	}
}
