using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The campaign choice in the lobby: it offers the next campaign battle after the player's
/// progress (again once the profile loads), and a tap hosts that battle against the campaign's bot. MatchManager and
/// TimeLeftUpdater read the chosen battle from m_SelectedItem.
/// </summary>
public class CampaignItem : MonoBehaviour
{
    public static CampaignItem m_SelectedItem;

    public CampaignBattleData m_Data;
    public UILabel m_TitleLabel;
    public UILabel m_DescriptionLabel;

    void OnEnable()
    {
        ProfileManager.OnProfileLoaded -= Refresh;
        ProfileManager.OnProfileLoaded += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        ProfileManager.OnProfileLoaded -= Refresh;
    }

    void Refresh()
    {
        m_Data = ConfigData.GetCampaignConfig().GetNextBattle(ProfileManager.m_CampaignProgress);
        if (m_TitleLabel)
            m_TitleLabel.text = m_Data != null ? m_Data.BattleTitle + ": " + m_Data.BattleName : "CAMPAIGN COMPLETE";
        if (m_DescriptionLabel)
            m_DescriptionLabel.text = m_Data != null ? m_Data.BattleDescription : string.Empty;
    }

    void OnClick()
    {
        Refresh();
        NGNetworkManager network = NGNetworkManager.instance;
        if (m_Data == null || !network || NetworkServer.active)
            return;

        m_SelectedItem = this;
        GUIManager.instance.ShowConnectingScreen(MatchCategory.CampaignMatch);
        network.HostMatch(MatchCategory.CampaignMatch, m_Data.Type);
    }
}
