/*
 * Updates the current supply value, and optionally its income rate, every 0.1 seconds for the
 * local player's team.
 */
using UnityEngine;
using System.Collections;

public class ManPowerLabel : MonoBehaviour 
{
	public int m_Team;
	WaitForSeconds m_Wait = new WaitForSeconds(0.1f);
	public UILabel m_Label;
	public UILabel _rateLabel;
	// Use this for initialization
	void Start () 
	{
	
	}

	void OnEnable()
	{
		if(!m_Label)
		{
			m_Label = GetComponent<UILabel>();
		}

		// Started again on each enable.
		StartCoroutine(UpdateLabel());
	}

	IEnumerator UpdateLabel()
	{
		while(true)
		{
			if(m_Label && Squad.playerInstance && MatchManager.instance)
			{
				m_Label.text = ((int)MatchManager.instance.GetManPower(Squad.playerInstance.team)).ToString();
			}

			if(_rateLabel && Squad.playerInstance && MatchManager.instance)
			{
				// The rate is 10 plus 5 for each energy point the player's team owns; two such
				// points show "20/sec".
				int baseIncrease = 10;
				int team = Squad.playerInstance.team;
				for(int i = 0; i < CaptureAreaComponent.allInstances.Count; i++)
				{
					if(CaptureAreaComponent.allInstances[i].CurrentTeamOwner == team)
					{
						if(CaptureAreaComponent.allInstances[i].CurrentType == CaptureAreaComponent.PointType.Energy)
						{
							baseIncrease += 5;
						}
					}
				}
				_rateLabel.text = baseIncrease + "/sec";
			}

			yield return m_Wait;
		}
	}
}
