/*
 * HUD entry for one team that shows its current points, a bar of points against the team's initial
 * points, and its name. While enabled, a coroutine refreshes these every frame during a starting
 * or running match that is not in its result sequence. Name changes from MatchManager arrive
 * through an event that is subscribed only while enabled. The shown team is mirrored so the layout
 * follows the local player's side.
 */
using UnityEngine;

public class TeamPointsLabel : MonoBehaviour
{
    public int m_Team;
    private int m_OriginalTeam;
    public UIWidget widget;
    public UILabel m_Label;
    public UIProgressBar m_Bar;
    public UILabel m_PlayerNameLabel;

    bool needInit = true;

    void Awake()
    {
        // Keeps the team set in the editor so a mirrored label can be switched back.
        m_OriginalTeam = m_Team;
    }

    void OnEnable()
    {
        // Mirroring is re-evaluated once per enable, as soon as the player's team is known.
        needInit = true;

        if (!m_Label) m_Label = GetComponent<UILabel>();
        if (!m_Bar) m_Bar = (transform.parent == null) ? null : transform.parent.GetComponent<UIProgressBar>();
        if (m_PlayerNameLabel)
        {
            m_PlayerNameLabel.text = string.Empty;
        }

        if (m_Label) m_Label.text = string.Empty;

        if (m_Bar) m_Bar.value = 1.0f;
        

        InitTeam();

        if (NGNetworkManager.instance && NGNetworkManager.instance._matchType == MatchType.DestroyHQ)
        {
            // In DestroyHQ matches the whole widget is hidden but keeps updating.
            if (widget) widget.alpha = 0.0f;
        }
        else
        {
            if (widget) widget.alpha = 1.0f;
        }

		if (m_PlayerNameLabel)
		{
            m_PlayerNameLabel.color = MatchManager.GetTeamColor(m_Team);
		}

        MatchManager.onNamesChanged += OnNamesChanged;

        if (m_PlayerNameLabel)
        {
            m_PlayerNameLabel.text = MatchManager.instance == null ? (string.Empty) : MatchManager.instance.GetTeamName(m_Team);
        }

        StartCoroutine(UpdateLabel());
    }


    private void OnDisable()
    {
        MatchManager.onNamesChanged -= OnNamesChanged;
    }

    private void InitTeam()
    {
        // Team -1 means not yet assigned, so InitTeam keeps retrying from the coroutine until it
        // is.
        if (needInit && Squad.playerInstance && Squad.playerInstance.team != -1)
        {
            // For a player on team 1, a label set up for team 0 shows team 1 and the other way
            // round; a player on team 0 gets the editor team back.
            if (Squad.playerInstance.team > 0 && m_OriginalTeam == m_Team)
            {
                m_Team = (m_Team == 0) ? (1) : (0);
            }
            else if (Squad.playerInstance.team == 0 && m_OriginalTeam != m_Team)
            {
                m_Team = m_OriginalTeam;
            }
            needInit = false;

            if (m_PlayerNameLabel)
            {
                m_PlayerNameLabel.color = MatchManager.GetTeamColor(m_Team);
            }
        }
    }

    private void OnNamesChanged(string team0, string team1)
    {
        if (!m_PlayerNameLabel) return;
        m_PlayerNameLabel.text = m_Team == 0 ? team0 : team1;
    }


    System.Collections.IEnumerator UpdateLabel()
    {
        while (true)
        {
            if (MatchManager.instance && (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting) && !MatchManager.instance.resultSequence)
            {
                InitTeam();
                // The cast avoids integer division: 150 points out of an initial 300 gives a bar
                // value of 0.5.
                float pointsShare = (float) MatchManager.instance.GetTeamPoints(m_Team) / (m_Team == 0 ? MatchManager.instance.m_InitialTeam0Points : MatchManager.instance.m_InitialTeam1Points);
                if (m_Label)
                {
                    m_Label.text = MatchManager.instance.GetTeamPoints(m_Team).ToString();
                }
                if (m_Bar)
                {
                    m_Bar.value = pointsShare;
                }
                if (m_PlayerNameLabel)
                {
                    m_PlayerNameLabel.text = MatchManager.instance.GetTeamName(m_Team);
                }
            }
            yield return null;
        }
    }
}
