/*
 * Shows the supply cap as "/" plus the cap, refreshed every 0.1 seconds for the team in m_Team.
 */
using UnityEngine;
using System.Collections;

public class ManPowerMaxLabel : MonoBehaviour 
{
	public int m_Team;
	WaitForSeconds m_Wait = new WaitForSeconds(0.1f);
	public UILabel m_Label;
	
	void OnEnable()
	{
		if(!m_Label)
		{
			m_Label = GetComponent<UILabel>();
		}
		
		StartCoroutine(UpdateLabel());
	}
	
	IEnumerator UpdateLabel()
	{
		while(true)
		{
			if(m_Label && Squad.playerInstance && MatchManager.instance)
			{
				// Only teams 0 and 1 are handled; any other value leaves the text unchanged. The
				// cap is the base cap plus that team's increase, so an increase of 5 shows five
				// above the base.
				switch(m_Team)
				{
				case 0:
					m_Label.text = "/"+(GameConfig.BASE_SUPPLY_CAP+MatchManager.instance.team0scorecapincrease);
					
					break;
					
				case 1:
					m_Label.text = "/"+(GameConfig.BASE_SUPPLY_CAP+MatchManager.instance.team1scorecapincrease);
					
					break;
				}
			}
			
			yield return m_Wait;
		}
	}
}
