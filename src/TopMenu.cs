/*
 * Mirrors the player's gold, silver keys and golden keys in the top bar, and opens the purchase
 * dialog for a currency when its button is clicked.
 */
using UnityEngine;

public class TopMenu : MonoBehaviour
{
	public UILabel m_GoldLabel;
	public UILabel m_SilverKeysLabel;
	public UILabel m_GoldenKeysLabel;

	void Start()
	{
		// Currency events update the labels while the menu is alive; the handler is removed in
		// OnDestroy.
		ProfileManager.OnCurrencyUpdate+=Refresh;
	}

	void OnDestroy()
	{
		ProfileManager.OnCurrencyUpdate-=Refresh;
	}
	
	void OnEnable()
	{
		Refresh();
	}
	
	void Refresh()
	{
		if(this == null)
			return;
		
		// Updates are skipped while the menu is hidden. OnEnable catches up with any changes
		// missed in that time.
		if(!gameObject || !gameObject.activeSelf)
			return;

		// The three labels are checked independently, so a missing one does not block the others.
		if(m_GoldLabel)
			m_GoldLabel.text = ProfileManager.m_PlayerGold.ToString();

			if(m_SilverKeysLabel)
				m_SilverKeysLabel.text = ProfileManager.m_PlayerSilverKeys.ToString();

				if(m_GoldenKeysLabel)
					m_GoldenKeysLabel.text = ProfileManager.m_PlayerGoldenKeys.ToString();		
	}


	public void GoldClick()
	{
		GUIManager.ShowIAPDialog(InGameCurrency.GOLD);
	}

	public void SilverKeyClick()
	{
		GUIManager.ShowIAPDialog(InGameCurrency.SILVER_KEYS);
	}

	public void GoldKeyClick()
	{
		GUIManager.ShowIAPDialog(InGameCurrency.GOLDEN_KEYS);
	}
}
