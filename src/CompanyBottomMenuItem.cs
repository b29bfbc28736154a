/*
 * Opens a different company panel depending on where the player came from and whether they belong
 * to a clan. The item is highlighted first, then exactly one panel change is made.
 */
using UnityEngine;

public class CompanyBottomMenuItem : BottomMenuItem {

	public GUIManager.Panel m_CreatePanel;
	public GUIManager.Panel m_InfoPanel;
	public GUIManager.Panel m_LeaderboardPanel = GUIManager.Panel.LeaderBoards;

	public override void OnClick()
	{
		if(_bottomPanel)
		{
			_bottomPanel.SetItemActive(this);
		}

		// Returning from company info that was reached from the leaderboard goes back to the
		// leaderboard.
		if( GUIManager.CurrentPanel == GUIManager.Panel.CompanyInfoPanel && GUIManager.PreviousPanel == m_LeaderboardPanel)
		{
			GUIManager.instance.ChangeTo(m_LeaderboardPanel);
		}else
		if( string.IsNullOrEmpty(ProfileManager.m_clanId) )
		{
			// Without a clan id, the info panel leads to search and anywhere else to the create
			// panel.
			if( GUIManager.CurrentPanel == GUIManager.Panel.CompanyInfoPanel )
				GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
			else
				GUIManager.instance.ChangeTo(m_CreatePanel);
		}else
		{
			if(GUIManager.PreviousPanel == GUIManager.Panel.CompanySearchPanel && !string.IsNullOrEmpty(ProfileManager.m_clanId))
			{
				GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
			}else
			{
				GUIManager.instance.ChangeTo(m_InfoPanel);
			}

		}
	}
}
