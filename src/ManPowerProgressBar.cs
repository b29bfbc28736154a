using UnityEngine;
using System.Collections;

/// <summary>
/// Per-squad refill bar; thisValue is that squad's supply cost, and value fills toward 1 as supply
/// builds.
/// </summary>
public class ManPowerProgressBar : MonoBehaviour
{
	public int m_Team;
	WaitForSeconds m_Wait = new WaitForSeconds(0.2f);
	public UIProgressBar m_ProBar;
	public UILabel _rateLabel;
	public float thisValue = 1.0f;
	float value;

	void Update()
	{
		if (!MatchManager.instance || !Squad.playerInstance)
			return;

		// Assumes TutorialManager.Instance exists whenever MatchManager.instance does.
		float mp = MatchManager.instance.GetManPower(Squad.playerInstance.team);
		float growthRate = MatchManager.instance._supplyDoubled ? 0.62f : 0.32f;

		if (TutorialManager.Instance.IsInTutorial()) // during the tutorial we'll make supply grow slower
			growthRate = 0.285f;

		// Supply sits within one unit below the cost, so the bar fills partially; a full bar first
		// restarts from the current share of the base cap.
		if (mp < thisValue && mp > thisValue-1) // percents react on current supply amount
		{
			if (value >= 1.0f)
				value = mp / GameConfig.BASE_SUPPLY_CAP;

			value += Time.deltaTime * growthRate; // partial update
		}
		else if (mp < thisValue) // further cost decrease bar to zero
			value = 0.0f;

		// Once supply covers the cost, the bar fills 2.5 times faster until it reaches 1.
		if (mp >= thisValue && value < 1.0f) // after decrease rerender to max and reapply percents
			value += Time.deltaTime * growthRate * 2.5f;	// full update

		// assign end result
		if (m_ProBar && Squad.playerInstance)
			m_ProBar.value = value;

		// if squad is too expensive give it transparancy
		if (m_ProBar)
			m_ProBar.alpha = mp >= thisValue ? 1.0f : 0.5f;
	}

	void OnEnable()
	{		
	}

	IEnumerator UpdateLabel()
	{
		while(true)
		{
			if(m_ProBar && Squad.playerInstance  && MatchManager.instance)
			{
				float manPower = MatchManager.instance.GetManPower(Squad.playerInstance.team);
				m_ProBar.value = manPower / GameConfig.BASE_SUPPLY_CAP;
			}
			yield return m_Wait;
		}
	}
}
