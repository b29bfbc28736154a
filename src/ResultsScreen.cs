/*
 * Fills the end-of-match panel each time it is enabled: the result title, the level, the XP reward
 * and, for each currency with a non-zero last result, a row with the pre-match total and the
 * signed reward. Medals appear only in ranked matches. The visible rows set the grid cell height
 * so they share the background's height. The static instance lets PlayerRank update the same
 * labels as it counts.
 */
using UnityEngine;
using System.Text;

public class ResultsScreen : MonoBehaviour
{
	public static ResultsScreen instance;

	[Header("Items")]
	public GameObject m_PlayerRank;
	public GameObject m_PlayerMedals;
	public GameObject m_PlayerGold;
	public GameObject m_PlayerSilverKeys;
	public GameObject m_PlayerGoldenKeys;

	[Header("Labels")]
	public UILabel m_ResultLabel;

	[Space]
	public UILabel m_PlayerRankLabel;
	public UILabel m_PlayerMedalsLabel;
	public UILabel m_PlayerGoldLabel;
	public UILabel m_PlayerSilverKeysLabel;
	public UILabel m_PlayerGoldenKeysLabel;

	[Space]
	public UILabel m_RewardXPLabel;
	public UILabel m_RewardMedalsLabel;
	public UILabel m_RewardGoldLabel;
	public UILabel m_RewardSilverKeysLabel;
	public UILabel m_RewardGoldenKeysLabel;

	[Header("Colors")]
	public Color m_ColorPositive = Color.green;
	public Color m_ColorNegative = Color.red;

    [Header("Grid")]
    public UIGrid m_Grid;
    public UIWidget m_GridBackground;

	void Awake()
	{
		// The most recently awakened screen becomes the instance; PlayerRank reads it to update
		// the same labels.
		instance = this;
	}

	void OnEnable()
	{
		Refresh();
        // Set on every enable; nothing here resets it.
        ResultsScreen.playedGame = true;
    }

    private StringBuilder sb = new StringBuilder();

    internal static bool playedGame = false;
    
	internal void SetRewardLabel(UILabel label, int value, string postfix, string postfixsingle = null)
	{
		if(label == false) return;

		// Clearing the shared builder keeps text from an earlier call out of this one.
		sb.Length = 0;

		// Zero gives an empty label coloured as positive. The singular postfix is used only for
		// exactly 1, e.g. 1 gives the Medal form, while 2 or -1 give the plural.
		if (value != 0)
		{
			sb.AppendNumber(value, true);
			
			if (postfixsingle != null && value == 1) { sb.Append(postfixsingle); }
			else { sb.Append(postfix); }
		}

		label.text = sb.ToString();
		label.color = (value >= 0) ? m_ColorPositive : m_ColorNegative;
	}
    
	void OnDisable()
	{
		// Stops the looping gain sound of a child PlayerRank when the panel closes.
		var playerRank = gameObject.GetComponentInChildren<PlayerRank>();
		if (playerRank && playerRank.gainXPAudioSource && playerRank.gainXPAudioSource.isPlaying)
        {
            AudioManager.instance.StopLooping(playerRank.gainXPAudioSource);
        }
	}

    void Refresh()
	{
		if (m_ResultLabel)
		{
			// Any panel other than VictoryScreen reads as defeat.
			m_ResultLabel.text = GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen ? "VICTORY" : "DEFEAT";
		}

		if (m_PlayerRankLabel)
		{
            sb.Length = 0;
            sb.Append("LEVEL ").AppendNumber(ProfileManager.m_PlayerRank);
			m_PlayerRankLabel.text = sb.ToString();
		}

        SetRewardLabel(m_RewardXPLabel, ProfileManager.m_LastResultXP, " XP");

		// The XP row is always counted, and each currency row shown adds one.
		int rowCount = 1;

		bool rankedMatch = NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch;
		if (rankedMatch  && ProfileManager.m_LastResultMedals != 0)
		{
			NGUITools.SetActive(m_PlayerMedals, true);
			rowCount ++;
			
			if (m_PlayerMedalsLabel)
			{
				// Totals show the value before this match; PlayerRank counts them up to the
				// current value.
				m_PlayerMedalsLabel.text = (ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals).ToString();
			}

            SetRewardLabel(m_RewardMedalsLabel, ProfileManager.m_LastResultMedals, " Medals"," Medal");
		}
        else
        {
            NGUITools.SetActive(m_PlayerMedals, false);
        }

		if (ProfileManager.m_LastResultGold != 0)
		{
			NGUITools.SetActive(m_PlayerGold, true);
			rowCount ++;
			
			if (m_PlayerGoldLabel)
			{
				m_PlayerGoldLabel.text = (ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold).ToString();
			}

            SetRewardLabel(m_RewardGoldLabel, ProfileManager.m_LastResultGold, " Gold");
		}
        else
        {
            NGUITools.SetActive(m_PlayerGold, false);
        }
		
		if (ProfileManager.m_LastResultSilverKeys != 0)
		{
			NGUITools.SetActive(m_PlayerSilverKeys, true);
			rowCount ++;
			
			if (m_PlayerSilverKeysLabel)
			{
				m_PlayerSilverKeysLabel.text = (ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys).ToString();
			}

            SetRewardLabel(m_RewardSilverKeysLabel, ProfileManager.m_LastResultSilverKeys, " Silver Keys", " Silver Key");
		}
        else
        {
            NGUITools.SetActive(m_PlayerSilverKeys, false);
        }
		
		if (ProfileManager.m_LastResultGoldenKeys != 0)
		{
			NGUITools.SetActive(m_PlayerGoldenKeys, true);
			rowCount ++;
			
			if (m_PlayerGoldenKeysLabel)
			{
				m_PlayerGoldenKeysLabel.text = (ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys).ToString();
			}

            SetRewardLabel(m_RewardGoldenKeysLabel, ProfileManager.m_LastResultGoldenKeys, " Golden Keys", " Golden Key");
		}
        else
        {
            NGUITools.SetActive(m_PlayerGoldenKeys, false);
        }

        if (m_Grid)
        {
            if (m_GridBackground)
            {
                // Rows share the background's height, e.g. a height of 300 with 3 rows gives 100
                // per cell.
                float height = m_GridBackground.height;
                float cellHeight = height / rowCount;

                m_Grid.cellHeight = cellHeight;
            }

            m_Grid.RepositionInstant();
        }
    }
}
